/*
 * Drives a one-window installer whose stages are Panels, with only one shown at a time: after the
 * form loads it fetches or reads an ini that describes the packages, lets the user pick packages
 * for the detected country, downloads each picked file on its own WebClient, and then installs the
 * completed files one by one. Button handlers move the user forward by hiding one panel and
 * showing the next: Welcome, Select, Download, Install, and License only when a vocalizer-driver
 * package was selected. Package state lives in the IniPackageSection list in _iniSettings.section.
 * The checkbox and radio handlers set the selection flags, the download callbacks set completed,
 * and DoInstall sets isInstalled. Download callbacks arrive off the UI thread, so they hand UI
 * work back with BeginInvoke. In Prepare mode every package is selected and downloaded, nothing is
 * installed, and the buttons close the program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using BrariRel.Model;
using System.IO.Compression;
using static System.Environment;
using static System.AppDomain;
using System.Security.AccessControl;
using System.Linq;
using System.DirectoryServices.AccountManagement;

namespace BrariRel
{
    /// <summary>
    /// The Names of controls carry data: each package checkbox or radio button is named with its
    /// zero-based section index, and RadCheckedChangedHandler parses that Name to find the section
    /// it changes.
    /// </summary>
    public class Form1 : MethodLib
    {
        private Label lblDownload;
        private ProgressBar progressBar1;
        private Button btnStartInstall;
        private Panel PanelDownload;
        private Panel PanelWelcome;
        private Button btnContinue;
        private Label lblWelcomeTitle;
        private Panel PanelSelect;
        private Button btnNextToDownload;
        private Panel PanelInstall;
        private Label lblInstall;
        private Button btnClose;
        private Label lblWelcomeText;
        private Label lblSelect;
        private PictureBox pctLogo;
        private Label lblNvdaIsInstalled;
        private Panel panelLicense;
        private Button btnCloseFromLicense;
        private TextBox txtFileBrowse;
        private Button btnBrowse;
        private Label lblSelectVDLic;
        private Button btnAbout;
        /// <summary>
        /// Built from the command-line arguments during field initialisation, before the
        /// constructor body runs, so the constructor can already log its version and its Prepare
        /// and skipAdmin flags.
        /// </summary>
        private BrariRel.Model.IniSettings _iniSettings
            = new Model.IniSettings(GetCommandLineArgs());

        /// <summary>
        /// Starts true. PanelSelectFill sets it to false when an installed version is found, and
        /// the re-install checkbox toggles it. While it is false, BtnNextToDownload_Click clears
        /// the selection of every group 1 package.
        /// </summary>
        private bool doInstallNvda = true;
        /// <summary>
        /// Filled in Form1_Load and compared against each section's winVersion when the select
        /// panel is built.
        /// </summary>
        private int osVersionMajor = 0;
        private int osVersionMinor = 0;
        /// <summary>
        /// DateTime tick count of the last progress bar update. All download progress events share
        /// it, which limits redraws to one every 500 ms across all files.
        /// </summary>
        private long progressTicks = 0;
        /// <summary>
        /// These three status strings keep "Check skipped" when skipAdmin is set. Their only reader
        /// here is the About message.
        /// </summary>
        private string isElevated = "Check skipped";
        private string username = "Check skipped";
        private string isAdmin = "Check skipped";




        public Form1()
        {
            WriteLog("BrariRel started, version " + _iniSettings.GetVersion());

            WriteLog(string.Format("RunFromUsbStick: {0}", RunFromUSBStick()));
            WriteLog(string.Format("Prepare: {0}", _iniSettings.Prepare));
            WriteLog(string.Format("skipAdmin: {0}", _iniSettings.skipAdmin));
            if (!_iniSettings.skipAdmin)
            {
                WriteLog("Checking rights");
                // isElevated tests the current token's role, while isAdmin (set below) tests the
                // user's group membership. A user can be an administrator without running
                // elevated, so the two values can differ.
                isElevated = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator) ? "Yes": "No";
                WriteLog("isElevated: " + isElevated);
                username = WindowsIdentity.GetCurrent().Name;
                WriteLog("username: " + username);
                isAdmin = "Checking... Please wait...";
                // The membership query runs on its own thread so the constructor does not wait on
                // it. Until it finishes, the About box shows "Checking... Please wait..." for
                // Administrator.
                Thread t = new Thread(() =>
                {
                    isAdmin = IsAdministratorNoCache(WindowsIdentity.GetCurrent().Name) ? "Yes" : "No";
                    WriteLog("isAdmin: " + isAdmin);
                });
                t.Start();

            }       
            InitializeComponent();
            WriteLog("Get country");
            // countryCode must be known before PanelSelectFill picks the package list. Any
            // exception here shows its message and ends the process with exit code 13.
            try
            {
                countryCode = GetCountryCode();
            }
            catch (Exception e)
            {
                WriteLog("Fatal error: No internet connection, exitcode 13");
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(13);
            }

            WriteLog("GetCountryCode: " + GetCountryCode());
            this.lblWelcomeTitle.Text = _("Welcome!");
            this.lblWelcomeText.Text = _("Welcome to the Garvinix Software Installer. \nThis will download and install available packages.");
            this.btnAbout.Text = _("&About");
            this.btnContinue.Text = _("&Continue");

            this.lblSelect.Text = _("Please select packages you want to install.");
            this.btnNextToDownload.Text = _("&Continue");
            pctLogo.Top = lblWelcomeTitle.Top;
            // Every panel is placed at (75, 10) and sized to the form. For example, a form Width
            // of 760 gives panels 760 - 75 - 50 = 635 pixels wide.
            int newLeft = 75, newTop = 10, newWidth = Width - newLeft - 50, newHeight = Bottom - newTop - 55;
            Point xy = new Point(newLeft, newTop);

            this.lblSelectVDLic.Text = _("Optionally, select license file for Vocalizer driver:");
            this.lblSelectVDLic.Location = new Point(5, 7);
            this.txtFileBrowse.Width = 250;
            this.txtFileBrowse.Location = new Point(5, 27);
            this.txtFileBrowse.AllowDrop = true;
            this.txtFileBrowse.DragEnter += this.txtFileBrowse_DragEnter;
            this.txtFileBrowse.DragDrop += this.txtFileBrowse_DragDrop;
            this.btnBrowse.Location = new Point(260, 27);

            //set layout

            WriteLog("Do panel layout");
            // Only direct children whose runtime type name is exactly "Panel" are resized. Inside
            // them, each Button except Browse and About is pinned 10 pixels from the bottom-right
            // corner; with a 635-wide panel, a 75-wide button lands at left 550.
            foreach (object o in Controls)
            {
                if (o.GetType().Name == "Panel")
                {

                    ((Panel)o).Location = xy;
                    ((Panel)o).Width = newWidth;
                    ((Panel)o).Height = newHeight;
                    ((Panel)o).AccessibleRole = AccessibleRole.Dialog;
                    foreach (object c in ((Panel)o).Controls)
                    {
                        if (c.GetType().Name == "Button")
                        {
                            Button btn = (Button)c;
                            if (btn.Name != "btnBrowse" && btn.Name != "btnAbout")
                            {
                                int newBtnLeft = newWidth - btn.Width - 10;
                                int newBtnTop = newHeight - btn.Height - 10;
                                btn.Location = new Point(newBtnLeft, newBtnTop);
                            }
                        }
                    }
                }

            }

            // In Prepare mode the panels keep their designer visibility here, and DoPrepare
            // arranges them later, once the ini has been read.
            if (!_iniSettings.Prepare)
            {
                this.PanelSelect.Hide();
                this.PanelDownload.Hide();
                this.PanelInstall.Hide();
                this.panelLicense.Hide();
                this.PanelWelcome.Show();
            }



        }

        /// <summary>
        /// Continue stays disabled from the designer until DownloadIniComplete enables it, so the
        /// user cannot reach the select panel before the ini has been read.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            WriteLog("Get windows version");
            Version v = Environment.OSVersion.Version;
            osVersionMajor = v.Major;
            osVersionMinor = v.Minor;
            WriteLog(string.Format("   version: {0} - {1}", osVersionMajor, osVersionMinor));
            DownloadIni();
        }

        /// <summary>
        /// The same button finishes both modes: it starts installing normally, and in Prepare mode
        /// it is labelled Close by DoDownload and exits.
        /// </summary>
        private void btnStartInstall_Click(object sender, EventArgs e)
        {
            if (!_iniSettings.Prepare) DoInstall();
            else Application.Exit();
        }

        private void btnContinue_Click_1(object sender, EventArgs e)
        {
            if (_iniSettings.Prepare) Application.Exit();
            //hide welcome, show select
            PanelWelcome.Hide();
            PanelSelectFill();
            PanelSelect.Show();
        }


        /// <summary>
        /// When re-installing is declined, group 1 selections are cleared before the
        /// empty-selection check, so a selection that held only group 1 packages counts as nothing
        /// selected. Only isSelected is cleared; the selected copy stays, so the re-install
        /// checkbox can restore it.
        /// </summary>
        private void BtnNextToDownload_Click(object sender, EventArgs e)
        {
            if (!doInstallNvda)
            {
                var selectedForDownload = _iniSettings.section.Where(f => f.isSelected && f.group == 1);
                foreach (IniPackageSection i in selectedForDownload)
                {
                    i.isSelected = false;
                }
            }
            if (!_iniSettings.section.Any(f => f.isSelected))
            {
                MessageBox.Show(_("Nothing selected for download"), _("No selection"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                PanelSelect.Hide();
                PanelDownload.Show();
                DoDownload();
            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Builds the select panel from the country's package list. Sections with group &lt;= 0
        /// become independent checkboxes stacked 20 pixels apart. Sections sharing a positive group
        /// become radio buttons in one GroupBox named after the group number, so only one of them
        /// can be picked.
        /// </summary>
        private void PanelSelectFill()
        {
            int newLeft = 25, newTop = 25;
            string nvdaInstalled = string.Empty;
            // When an installed version is found, the label takes the first row and the package
            // rows start 25 pixels lower.
            if (NvdaExists())
            {
                nvdaInstalled = GetNvdaVersion();
                lblNvdaIsInstalled.Text = _("NVDA is already installed") + " ("+ nvdaInstalled + ").";
                newTop += 25;
            }
            else
            {
                lblNvdaIsInstalled.Text = string.Empty;
            }

            
            //install the packages of my country, on a not listed country, install the unknownland packages

            List<int> allPackages = _iniSettings.PackagesPerCountry["Unknown"];
            // The "Unknown" entry is the fallback for countries with no list of their own, so that
            // key must be present in PackagesPerCountry.
            if (_iniSettings.PackagesPerCountry.ContainsKey(countryCode))
            {
                allPackages = _iniSettings.PackagesPerCountry[countryCode];
            }

            foreach (int packageNr in allPackages)
            {
                IniPackageSection section;
                try
                {
                    // The package numbers in the country lists are one-based: number 3 selects
                    // section[2]. A number outside the list is logged and skipped instead of
                    // stopping the build.
                    section = _iniSettings.section[packageNr - 1];
                }
                catch(Exception e)
                {
                    WriteLog(string.Format("WARNING: Invalid number in packagesByCountry {0}, continue...", packageNr));
                    continue;
                }                
                if (section.group <= 0)
                {
                    CheckBox chkBox = new CheckBox();
                    // The group branch moves newLeft 20 pixels right to make room for the
                    // re-install checkbox, so the later checkboxes go back to column 25.
                    if (nvdaInstalled != string.Empty)
                    {
                        newLeft = 25;
                    }

                    chkBox.Location = new Point(newLeft, newTop);
                    newTop += 20;
                    // The zero-based index in the Name is what RadCheckedChangedHandler converts
                    // back to find this section.
                    chkBox.Name = _iniSettings.section.IndexOf(section).ToString();
                    chkBox.Width = PanelSelect.Width;
                    chkBox.Text = section.name;
                    chkBox.Checked = false;
                    chkBox.CheckedChanged += new EventHandler(RadCheckedChangedHandler);
                    chkBox.CheckState = CheckState.Unchecked;
                    // A section that needs a newer Windows major version stays visible but
                    // disabled. For example, winVersion 10 on a system reporting major 6 shows "
                    // (Windows 10 only)".
                    if (section.winVersion > 0)
                    {
                        if (osVersionMajor < section.winVersion)
                        {
                            chkBox.Enabled = false;
                            chkBox.Text = chkBox.Text + string.Format(" (Windows {0} ", section.winVersion) + _("only)");
                        }
                    }

                    PanelSelect.Controls.Add(chkBox);
                }

                else
                {


                    // A later section of an existing group joins that group's box rather than
                    // getting a new one.
                    bool gbExists = (from g in PanelSelect.Controls.OfType<GroupBox>() where g.Name == section.@group.ToString() select g).Any();
                    if (gbExists)
                    {
                        GroupBox gb = (from g in PanelSelect.Controls.OfType<GroupBox>().ToList() where g.Name == section.@group.ToString() select g).First();
                        // The new radio's left edge is estimated from the text lengths of the
                        // radios already in the box, at 8 pixels per character plus 25. With one
                        // existing radio labelled "Basic", that is 5 × 8 + 25 = 65. It reuses the
                        // first radio's top.
                        int newGbWidthForRadio = (from w in gb.Controls.OfType<RadioButton>().ToList() select w.Text.Length * 8).Sum() + 25;
                        int newGbTopForRadio = (from r in gb.Controls.OfType<RadioButton>().ToList() select r.Top).First();
                        RadioButton radBtn = new RadioButton();
                        radBtn.Name = _iniSettings.section.IndexOf(section).ToString();

                        radBtn.Text = section.name;
                        radBtn.Width = section.name.Length * 12;
                        radBtn.Height = 20;
                        radBtn.Location = new Point(newGbWidthForRadio, newGbTopForRadio);
                        radBtn.CheckedChanged += new EventHandler(RadCheckedChangedHandler);
                        gb.Controls.Add(radBtn);
                        // The box is then widened to 16 pixels per character summed over all its
                        // radios, which includes the radio just added.
                        gb.Width = (from r in gb.Controls.OfType<RadioButton>().ToList() select r.Text.Length * 16).Sum();
                    }
                    else
                    {
                        // This branch runs only when the label was filled above, so the
                        // comparisons below are false. The re-install checkbox therefore starts
                        // unchecked and doInstallNvda becomes false.
                        if (nvdaInstalled != string.Empty)
                        {
                            CheckBox chkBox = new CheckBox();
                            chkBox.Location = new Point(newLeft, newTop+5);
                            chkBox.Name = "do_install_nvda";
                            chkBox.Width = 15;
                            newLeft += 20;
                            chkBox.Text = string.Empty;
                            chkBox.AccessibleDescription = _("Re-install");
                            chkBox.CheckedChanged += new EventHandler(RadCheckedChangedHandler);
                            chkBox.Checked = (lblNvdaIsInstalled.Text == string.Empty);
                            chkBox.CheckState = chkBox.Checked ? CheckState.Checked : CheckState.Unchecked;
                            this.doInstallNvda = (lblNvdaIsInstalled.Text == String.Empty);
                            PanelSelect.Controls.Add(chkBox);
                        }
                        
                        GroupBox gb = new GroupBox();
                        gb.Name = section.group.ToString();
                        gb.Height = 30;
                        gb.Width = 400;
                        gb.Location = new Point(newLeft, newTop);
                        RadioButton radBtn = new RadioButton();
                        radBtn.Name = section.group.ToString();
                        radBtn.Text = section.name;
                        // This assignment replaces the group number set two lines up, so the Name
                        // ends up as the section index the handler parses.
                        radBtn.Name = _iniSettings.section.IndexOf(section).ToString();
                        radBtn.CheckedChanged += new EventHandler(RadCheckedChangedHandler);
                        radBtn.Height = 20;
                        radBtn.Location = new Point(5, 7);
                        // The handler is attached before Checked is set, so the first radio of
                        // each new group raises CheckedChanged and marks its section selected by
                        // default.
                        radBtn.Checked = true;

                        gb.Controls.Add(radBtn);
                        PanelSelect.Controls.Add(gb);
                        gb.Width = (from r in gb.Controls.OfType<RadioButton>().ToList() select r.Text.Length * 8).Sum();
                        newTop += 25;

                    }
                }
            }
        }

        /// <summary>
        /// With a local ini file, the completion handler is called directly with no-error
        /// arguments. Both paths therefore go through DownloadIniComplete.
        /// </summary>
        private void DownloadIni()
        {
            if (_iniSettings.UseLocalIniFile)
            {
                WriteLog("Use local ini file, do not download");
                var e = new AsyncCompletedEventArgs(null, false, null);
                DownloadIniComplete(this, e);
                                
            }
            else
            {
                WriteLog("Download ini");
                Thread t = new Thread(() =>
                {
                    WebClient wcIni = new WebClient();
                    wcIni.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadIniComplete);
                    // The file is saved to iniFullPath, the same path that _iniSettings.Read and
                    // the USB fallback in DownloadIniComplete use.
                    wcIni.DownloadFileAsync(new Uri("https://www.garvinix.example/download/Tools/brarirel.ini"), _iniSettings.iniFullPath);
                });
                t.Start();

            }
        }

        /// <summary>
        /// Starts one download per selected section, each with its own thread and WebClient.
        /// Progress and completion come back through client_DownloadProgressChanged and
        /// client_DownloadFileCompleted.
        /// </summary>
        private void DoDownload()
        {
            WriteLog("Starting download");
            lblDownload.Text = _iniSettings.Prepare ? _("Preparing USB stick... Please wait...") : _("Downloading...");
            btnStartInstall.Text = _iniSettings.Prepare ? _("&Close") : _("Start &install");
            foreach (IniPackageSection file in _iniSettings.section.Where(f => f.isSelected))
            {
                // When running from the USB stick, a file already in the download folder is marked
                // completed and not fetched again. The completion check is queued with
                // BeginInvoke.
                if (RunFromUSBStick() && File.Exists(_iniSettings.downloadPathName + file.programName))
                {
                    file.completed = true;
                    this.BeginInvoke((MethodInvoker)delegate ()
                    {
                        CheckAllDownloaded();
                    });
                }
                else
                {
                    WriteLog("Creating download thread: " + file.url);
                    Thread t = new Thread(() =>
                    {
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        WebClient wc = new WebClient();
                        wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        wc.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                        // The WebClient's hash code is stored as a string on the section. The
                        // progress and completion handlers compare it with their sender's hash
                        // code to find the section a callback belongs to.
                        file.hash = wc.GetHashCode().ToString();
                        wc.DownloadFileAsync(new System.Uri(file.url), _iniSettings.downloadPathName + file.programName);
                    });
                    t.Start();
                }

            }
        }

        /// <summary>
        /// Returns true once every selected section is completed, then fills the bar and enables
        /// the install or close button. It is called after each finished file, so only the last one
        /// unlocks the button.
        /// </summary>
        bool CheckAllDownloaded()
        {
            //if none is false, all files are downloaded.
            if (!_iniSettings.section.Any(f => f.completed == false && f.isSelected == true))
            {
                WriteLog("All files downloaded");
                progressBar1.Value = 100;
                lblDownload.Text = _iniSettings.Prepare ? _("USB stick ready. All files downloaded.") : _("Download complete.");
                btnStartInstall.Enabled = true;
                btnStartInstall.Focus();
                return true;
            }
            return false;
        }

        private void client_DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            string hashCompletedFile = sender.GetHashCode().ToString();
            // The sender is the WebClient that finished, and its hash code matches the one stored
            // in DoDownload.
            IniPackageSection fileCompleted = _iniSettings.section.Find(f => f.hash == hashCompletedFile);
            if (e.Error == null)
            {
                fileCompleted.completed = true;
                WriteLog("Download complete: " + fileCompleted.url);
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    CheckAllDownloaded();
                });

            }
            else
            {
                WriteLog("Error downloading file: " + e.Error.Message + " for url " + fileCompleted.url + " ");
                MessageBox.Show(_("Error while downloading file:") + " \n " + e.Error.Message + " \n " + fileCompleted.url + " \n File does not exist or webiste may be blocked.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                try
                {
                    // On a failed download the user is sent back to the select panel. The other
                    // downloads are not stopped here.
                    this.BeginInvoke((MethodInvoker)delegate () { PanelDownload.Hide(); PanelSelect.Show(); });
                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// Installs every completed section. An nvda-addon file is unpacked into
        /// %AppData%\nvda\addons\&lt;name&gt;, and any other file is run as a command. Afterwards
        /// it shows the license panel or restarts.
        /// </summary>
        private void DoInstall()
        {

            WriteLog("Start installing");
            PanelDownload.Hide();
            PanelInstall.Show();
            lblInstall.Text = _("Installing, please wait...");
            PanelInstall.Refresh();
            // The loop is driven by completed, which only the download paths set, so packages that
            // were never downloaded are skipped.
            foreach (IniPackageSection file in _iniSettings.section.Where(f => f.completed))
            {

                // The lookup by programName returns the first matching section, so if two sections
                // share a programName each iteration acts on the first of them.
                IniPackageSection fileFound = _iniSettings.section.Find(inisetting => inisetting.programName == file.programName);

                string ext = GetFileExtension(fileFound.programName);
                WriteLog("Installing: "+ fileFound.programName);
                if (ext == "nvda-addon")
                {
                    WriteLog("is add-on");
                    // The nvda and addons folders are created one level at a time when missing.
                    string nvdaAddOnPath = ExpandEnvironmentVariables("%AppData%");
                    nvdaAddOnPath = System.IO.Path.Combine(nvdaAddOnPath, "nvda");

                    if (!Directory.Exists(nvdaAddOnPath))
                    {
                        Directory.CreateDirectory(nvdaAddOnPath);
                        WriteLog("Path created " + nvdaAddOnPath);
                    }
                    nvdaAddOnPath = Path.Combine(nvdaAddOnPath, "addons");

                    if (!Directory.Exists(nvdaAddOnPath))
                    {
                        Directory.CreateDirectory(nvdaAddOnPath);
                        WriteLog("Path created " + nvdaAddOnPath);
                    }

                    if (Directory.Exists(nvdaAddOnPath))
                    {
                        try
                        {
                            string nvdaAddOnFileToInstall = System.IO.Path.Combine(_iniSettings.downloadPathName, fileFound.programName);
                            string nvdaAddOnTempPath = System.IO.Path.Combine(_iniSettings.downloadPathName, fileFound.name);
                            string nvdaAddOnPathIni = Path.Combine(nvdaAddOnTempPath, "manifest.ini");

                            // ZipFile.ExtractToDirectory throws when a file it would write already
                            // exists, so any earlier temporary copy is removed first.
                            if (Directory.Exists(nvdaAddOnTempPath))
                            {
                                Directory.Delete(nvdaAddOnTempPath, true);
                                Thread.Sleep(1000);
                            }
                            // The first extraction goes to a temporary folder named after the
                            // section, only to read manifest.ini. The add-on folder name comes
                            // from that manifest, not from the file name.
                            ZipFile.ExtractToDirectory(nvdaAddOnFileToInstall, nvdaAddOnTempPath);
                            string nvdaAddOnName = GetNameForAddOn(nvdaAddOnPathIni);
                            string nvdaAddOnPathName = System.IO.Path.Combine(nvdaAddOnPath, nvdaAddOnName);

                            WriteLog("name: " + nvdaAddOnName);

                            // An existing add-on folder is deleted so the second extraction can
                            // run. A missing one is created, which ExtractToDirectory accepts as
                            // long as it is empty.
                            if (!Directory.Exists(nvdaAddOnPathName))
                            {
                                Directory.CreateDirectory(nvdaAddOnPathName);
                            }
                            else
                            {
                                Directory.Delete(nvdaAddOnPathName, true);
                            }
                            ZipFile.ExtractToDirectory(nvdaAddOnFileToInstall, nvdaAddOnPathName);
                            // An add-on whose manifest name contains "USA" also gets its settings
                            // written into nvda.ini. This runs on a separate thread because
                            // SetIniSettingsForUSA can wait up to 180 seconds.
                            if (nvdaAddOnName.IndexOf("USA")!=-1)
                            {
                                Thread t = new Thread(() =>
                                {
                                    SetIniSettingsForUSA();
                                });
                                t.Start();
                            }
                            Directory.Delete(nvdaAddOnTempPath, true);
                            fileFound.isInstalled = true;

                        }
                        catch (Exception e)
                        {
                            WriteLog("Error installing add-on " + fileFound.programName + ": " + e.Message);
                            MessageBox.Show(_("Error:") + " " + e.Message + " \n " + fileFound.programName, _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show(_("Path to NVDA not found.") + " \n " + nvdaAddOnPath, _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        PanelInstall.Hide();
                        PanelSelect.Show();
                    }
                }
                else
                {
                    WriteLog("not an add-on");
                    lblInstall.Text = _("Installing:") + " " + fileFound.name;
                    // The form is hidden while the command runs and shown again afterwards.
                    this.Visible = false;
                    RunCommand(_iniSettings.downloadPathName + fileFound.programName, true);
                    this.Visible = true;
                    //we don't know or it is no add-on
                    fileFound.isInstalled = true;
                    // Close is enabled once no selected section is left uninstalled. Selected
                    // add-ons that failed keep isInstalled false and therefore keep it disabled.
                    if (!_iniSettings.section.Any(ip => !ip.isInstalled && ip.isSelected))
                    {
                        btnClose.Enabled = true;
                        btnClose.Focus();
                    }
                }

            }

            //is there a license on the vocalizer package?
            if (_iniSettings.section.Any(s => s.isSelected && s.programName.StartsWith("vocalizer-driver")))
            {
                WriteLog("Everything installed. Show license for vocalizer");
                PanelInstall.Hide();
                panelLicense.Show();
            }
            else
            {
                WriteLog("Everything installed. Done.");
                btnClose.Enabled = true;
                lblInstall.Text = _("(Re)starting NVDA");
                // The label reads "(Re)starting" during the RestartNvda call and is replaced by
                // "Installation complete." after the call returns.
                RestartNvda();
                lblInstall.Text = _("Installation complete.");
            }
        }

        /// <summary>
        /// Shows the file name only when CheckAndCopyIniVocalizer reports success. A false result
        /// or an exception clears the text box, so the box only ever shows an accepted file.
        /// </summary>
        private void DoLicense(string fileName)
        {
            WriteLog("Do license");
            try
            {
                if (CheckAndCopyIniVocalizer(fileName))
                {
                    txtFileBrowse.Text = fileName;
                }
                else
                {
                    MessageBox.Show(_("Invalid license file"), _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtFileBrowse.Text = string.Empty;
                }
            }
            catch (Exception e)
            {
                WriteLog("Error in doLicense: " + e.Message);
                MessageBox.Show(e.Message, _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtFileBrowse.Text = string.Empty;

            }
        }

        /// <summary>
        /// Called on the WebClient's thread or, for a local ini, directly from Form1_Load. UI work
        /// on success is therefore queued with BeginInvoke.
        /// </summary>
        private void DownloadIniComplete(Object sender, AsyncCompletedEventArgs e)
        {
            WriteLog("DownloadIniFileCompleted");
            if (e.Error == null)
            {
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                try
                {
                    _iniSettings.Read();
                    // Prepare mode starts downloading everything right after the ini is read,
                    // before Continue is enabled.
                    if (_iniSettings.Prepare) DoPrepare();
                    // A /B argument, in any letter case, only shows the About information and then
                    // exits.
                    if (GetCommandLineArgs().Any(p => p.ToUpper().Equals("/B")))
                    {
                        ShowAboutMessage();
                        Application.Exit();
                    }
                    WriteLog("Ready to rumble");
                    btnContinue.Enabled = true;
                    btnContinue.Focus();

                }
                catch(Exception ex)
                {
                        WriteLog("Error " + ex.Message);
                        MessageBox.Show(ex.Message+" \n "+_("Unable to continue."), _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                }

            });
            }
            else
            {
                WriteLog("Error getting ini file: " + e.Error.Message);
                // A failed download is fatal unless the program runs from the USB stick and an
                // earlier ini is already at iniFullPath. In that case the old file is read
                // instead.
                if (!RunFromUSBStick() || !File.Exists(_iniSettings.iniFullPath))
                {
                    MessageBox.Show(_("Error while downloading ini file:") + " \n " + e.Error.Message, _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
                else
                {
                    WriteLog("Run from USB, ini already exists, take this one");
                    _iniSettings.Read();
                    this.BeginInvoke((MethodInvoker)delegate ()
                    {
                        btnContinue.Enabled = true;
                        btnContinue.Focus();
                    });
                }
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

            this.BeginInvoke((MethodInvoker)delegate ()
            {
                // The section's total size is updated on every event, but bytesRead and the bar
                // only every 500 ms.
                long ticks = DateTime.Now.Ticks;            
                string fileHash = sender.GetHashCode().ToString();
                IniPackageSection inipkgSection= _iniSettings.section.Find(f => f.hash == fileHash);
                inipkgSection.totalBytes = e.TotalBytesToReceive;                
                if (ticks - progressTicks >= 500 * TimeSpan.TicksPerMillisecond)
                {
                    progressTicks = ticks;
                    try
                    {
                        inipkgSection.bytesRead = e.BytesReceived;                    
                        // The percentage covers all sections together. For example, files of 40 MB
                        // and 60 MB with 20 MB and 30 MB received give 50 / 100 × 100 = 50.
                        // Truncation turns 49.9 into 49.
                        Double totalBytes = _iniSettings.section.Sum(t => Convert.ToInt64(t.totalBytes));
                        Double BytesReceivedFromFiles = _iniSettings.section.Sum(r => Convert.ToInt64(r.bytesRead));
                        Double p = BytesReceivedFromFiles / totalBytes * 100;
                        progressBar1.Value = int.Parse(Math.Truncate(p).ToString());
                    }
                    catch(Exception g)
                    {
                        MessageBox.Show(_("Error:") + (" " + g.Message), _("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        PanelDownload.Hide();
                        PanelSelect.Show();
                    }
                }
            });
        }


        /// <summary>
        /// Keeps the section flags in step with the controls. isSelected is what downloads use, and
        /// selected is a copy that survives the group 1 clearing in BtnNextToDownload_Click.
        /// </summary>
        void RadCheckedChangedHandler(object sender, EventArgs e)
        {
            int index = -1;
            if (sender.GetType().Name == "RadioButton")
            {
                index = Convert.ToInt32(((RadioButton)sender).Name);
                _iniSettings.section[index].isSelected = ((RadioButton)sender).Checked;
                _iniSettings.section[index].selected = ((RadioButton)sender).Checked;
            }
            if (sender.GetType().Name == "CheckBox")
            {
                // The re-install checkbox has no section index. It sets doInstallNvda and copies
                // selected back into isSelected for every section, undoing an earlier clearing.
                if (((CheckBox)sender).Name == "do_install_nvda")
                {
                    this.doInstallNvda = ((CheckBox)sender).Checked;
                    foreach(IniPackageSection p in _iniSettings.section)
                    {
                        p.isSelected = p.selected;
                    }
                }
                else
                {
                    index = Convert.ToInt32(((CheckBox)sender).Name);
                    _iniSettings.section[index].isSelected = ((CheckBox)sender).Checked;
                    _iniSettings.section[index].selected = ((CheckBox)sender).Checked;
                }
            }

            //if hasmandatory > -1 , the package that belongs to the mandatory package is selected, but not required anymore
            if (index != -1)
            {
                // The branch below runs only when the changed section has hasMandatory greater
                // than -1.
                if (_iniSettings.section[index].hasMandatory > -1)
                {

                    // Post-decrement: pkg takes the clicked index and index drops by one. After
                    // the read on the next line pkg drops too. For a click on index 4,
                    // hasMandatory is read from section[4], and both pkg and index are then 3.
                    int pkg = index--;
                    int hasMandatory = _iniSettings.section[pkg--].hasMandatory;
                    //is it a group box with 1 check box inside (sapi or not)?
                    CheckBox foundGroup = PanelSelect.Controls.OfType<CheckBox>().FirstOrDefault(p => p.Name == pkg.ToString());

                    if (foundGroup != null)
                    {
                        // The checkbox found is forced on only when the label does not mention
                        // NVDA, which is the case when no installed version was found. It stays
                        // disabled while the changing control is checked.
                        if (!(lblNvdaIsInstalled.Text.ToUpper().IndexOf("NVDA") > -1))
                        {
                            foundGroup.Checked = true;
                            // sender is either a CheckBox or a RadioButton. The as-cast yields
                            // null for a radio, so its Checked value is read instead.
                            foundGroup.Enabled = !((sender as CheckBox)?.Checked ?? ((RadioButton)sender).Checked);
                        }
                    }
                    else
                    {
                        // Without a matching checkbox, the radio named with the decremented index
                        // is searched for in every group box. It is checked, and its whole group
                        // is disabled while the changing control is checked.
                        var groups = PanelSelect.Controls.OfType<GroupBox>().ToList();

                        foreach (GroupBox g in groups)
                        {

                            foreach (object o in g.Controls)
                            {

                                if (o.GetType().Name == "RadioButton")
                                {
                                    RadioButton r = (RadioButton)o;
                                    if (r.Name == index.ToString())
                                    {
                                        r.Checked = true;
                                        g.Enabled = !((sender as CheckBox)?.Checked ?? ((RadioButton)sender).Checked);
                                    }
                                }
                            }

                        }

                    }
                }
            }
        }





        /// <summary>
        /// The dialog opens in %AppData%\nvda and accepts a single file, which DoLicense then
        /// checks.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "License files (*.ini)|*.ini|All Files (*.*)|*.*";
            string vocalizerLicPath = Environment.ExpandEnvironmentVariables("%AppData%");
            vocalizerLicPath = System.IO.Path.Combine(vocalizerLicPath, "nvda");

            ofd.InitialDirectory = vocalizerLicPath;
            ofd.Multiselect = false;
            if (ofd.ShowDialog() != DialogResult.OK) return;
            DoLicense(ofd.FileName);
        }

        private void txtFileBrowse_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor. Other data gets no drop effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;

        }

        private void txtFileBrowse_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            // Only the first of several dropped files is used.
            string filenames = files[0];
            txtFileBrowse.Text = filenames;
            DoLicense(filenames);         
        }

        /// <summary>
        /// The last step after the license panel: it returns to the install panel with Close
        /// enabled and restarts.
        /// </summary>
        private void BtnCloseFromLicense_Click(object sender, EventArgs e)
        {
            panelLicense.Hide();
            lblInstall.Text = _("Installation complete.");
            btnClose.Enabled = true;
            PanelInstall.Show();
            RestartNvda();
        }

        /// <summary>
        /// Marks every section selected, not just one per country or group, and jumps straight to
        /// the download panel.
        /// </summary>
        private void DoPrepare()
        {
            btnContinue.Text = _("Close");
            PanelSelect.Hide();
            PanelInstall.Hide();
            panelLicense.Hide();
            PanelWelcome.Hide();
            PanelDownload.Show();
            _iniSettings.section.ForEach(sc => sc.isSelected = true);
            DoDownload();
        }

        /// <summary>
        /// Looks up the user in the domain when the machine is domain-joined, and otherwise in the
        /// local machine store. It returns true if any authorization group is one of four
        /// well-known administrator SIDs. An unknown user gives false.
        /// </summary>
        private static bool IsAdministratorNoCache(string username)
        {
            PrincipalContext ctx;
            try
            {
                // This call throws ActiveDirectoryObjectNotFoundException when the machine is not
                // in a domain. The catch below then falls back to the machine context.
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                try
                {
                    ctx = new PrincipalContext(ContextType.Domain);
                }
                catch (PrincipalServerDownException)
                {
                    // can't access domain, check local machine instead 
                    ctx = new PrincipalContext(ContextType.Machine);
                }
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {

                ctx = new PrincipalContext(ContextType.Machine);
            }

            var userPrinc = UserPrincipal.FindByIdentity(ctx, username);
            if (userPrinc != null)
            {
                PrincipalSearchResult<System.DirectoryServices.AccountManagement.Principal> authGroups = userPrinc.GetAuthorizationGroups();

                return authGroups.Any(principal =>
                {
                    var sid = principal.Sid;
                    return sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid) ||
                           sid.IsWellKnown(WellKnownSidType.AccountDomainAdminsSid) ||
                           sid.IsWellKnown(WellKnownSidType.AccountAdministratorSid) ||
                           sid.IsWellKnown(WellKnownSidType.AccountEnterpriseAdminsSid);
                });
            }
            return false;
        }

        /// <summary>
        /// Shows version, country, paths and the three rights checks from the constructor. It is
        /// used by the logo, the About button and the /B argument.
        /// </summary>
        private void ShowAboutMessage()
        {
            string message = "Version: " + _iniSettings.GetVersion();
            message += " \n ini version: " +  _iniSettings.iniVersion;
            message += " \n Countrycode: " + countryCode;
            string runFromUsb = RunFromUSBStick() ? "Yes" : "No";
            message += " \n Run from USB: " + runFromUsb;
            message += " \n";
            message += " \n Downloadpath: " + _iniSettings.downloadPathName;
            message += " \n ini path: " + _iniSettings.iniFullPath;
            message += " \n";
            message += "\n Current user: " + username;
            message += "\n Run elevated: " + isElevated;
            message += "\n Administrator: " + isAdmin;
            MessageBox.Show(message, "About", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        private void pctLogo_Click(object sender, EventArgs e)
        {
            ShowAboutMessage();
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            ShowAboutMessage();
        }

        /// <summary>
        /// Waits for an nvda.ini larger than 80 bytes. It then inserts a [[usa]] block under
        /// [vision] when none exists, or fills an existing but empty [[usa]] block. After that it
        /// stops the nvda processes, writes the file and restarts.
        /// </summary>
        private void SetIniSettingsForUSA()
        {
            string nvdaConfig = Path.Combine(Environment.ExpandEnvironmentVariables("%AppData%"), "nvda", "nvda.ini");
            WriteLog("USA installed, update nvda.ini: "+nvdaConfig);
            //we need to change settings in nvda.ini for USA. Wait up to 3 minutes for nvda.ini to be present
            int timeoutSeconds = 180;
            var token = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)).Token;
            bool nvdaIniFound = false;
            // The loop polls again immediately with no pause, until the file appears or the
            // 180-second token is cancelled.
            while (!token.IsCancellationRequested)
            {
                if (File.Exists(nvdaConfig) && new FileInfo(nvdaConfig).Length > 80)
                {
                    nvdaIniFound = true;
                    break;
                }
            }
            WriteLog (string.Format("nvda.ini found: {0}", nvdaIniFound));
            if (nvdaIniFound)
            {
                List<string> currentNvdaIni = File.ReadAllLines(nvdaConfig).ToList();
                List<string> newNvdaIni = new List<string>();
                bool usaExists = false;
                int visionLine = 0, endLine=0;
                for (int i = 0; i < currentNvdaIni.Count(); i++)
                {
                    //look if [vision] exists
                    if (currentNvdaIni[i].IndexOf("[vision]") > -1)
                    {
                        // Before any [[usa]] is found, the insertion point is the [vision] line
                        // itself, with the copy resuming on the next line.
                        visionLine = i;
                        endLine = i + 1;                       
                    }

                    //look if [[usa]] exists
                    if (currentNvdaIni[i].IndexOf("[[usa]]") > -1)
                    {
                        // For an existing [[usa]], endLine is the next line containing '['. When
                        // that is the very next line, the block is empty and endLine - visionLine
                        // is 1.
                        usaExists = true;
                        visionLine = i;                        
                        for (int e = i+1; e < currentNvdaIni.Count(); e++)
                        {
                            
                            if (currentNvdaIni[e].IndexOf("[") > -1)
                            {
                                endLine = e;
                                break;
                            }
                        }
                        break;
                       
                    }
                }
                // endLine is still 0 only when neither header was found, so [vision] is appended
                // and the insertion goes at the end.
                if (!usaExists && endLine == 0)
                {
                    //no [vision] yet: add it at the end
                    visionLine = currentNvdaIni.Count();
                    endLine = visionLine + 1;
                    currentNvdaIni.Add("[vision]");
                }
                if ((endLine - visionLine) == 1 || !usaExists)
                {
                    //copy old ini file up to [vision]
                    for (int i = 0; i <= visionLine; i++)
                    {
                        newNvdaIni.Add(currentNvdaIni[i]);
                    }
                    if (!usaExists)
                    {
                        newNvdaIni.Add("\t[[usa]]");
                    }
                    newNvdaIni.Add("\t\tmagnificationLevel = 2.0");
                    newNvdaIni.Add("\t\tfocusBoundary = 35, 35, 65, 65");
                    newNvdaIni.Add("\t\tcaretBoundary = -1, -1, -1, -1");
                    newNvdaIni.Add("\t\ttrackToBrowseMode = False");
                    newNvdaIni.Add("\t\tbrowseModeBoundary = 50, 50, 50, 50");
                    newNvdaIni.Add("\t\tmouseBoundary = 40, 40, 60, 60");
                    newNvdaIni.Add("\t\tenabled = True");
                    newNvdaIni.Add("\t\tupdateCheckTime = 1616056336");
                    
                    //copy rest of old ini file after [[usa]]
                    for (int i = endLine; i < currentNvdaIni.Count(); i++)
                    {
                        newNvdaIni.Add(currentNvdaIni[i]);
                    }
                    //stop nvda
                    Process[] processList = Process.GetProcesses();
                    //a process that exits meanwhile throws on its name or kill, and ending this thread would end the installer
                    foreach (Process x in processList) try { if (x.ProcessName.ToLower().StartsWith("nvda")) x.Kill(); } catch (InvalidOperationException) { }
                    // The pauses separate stopping the processes, writing the file and calling
                    // RestartNvda.
                    Thread.Sleep(3000);
                    //write nvda.ini
                    File.WriteAllLines(nvdaConfig, newNvdaIni);
                    Thread.Sleep(1000);
                    RestartNvda();
                }
                else
                {
                    //We already have a [vision] lines, we do nothing. 
                }
            }

        }


        private IContainer components = null;

        /// <summary>
        /// Releases the component container when one has been set, then lets the base form dispose
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }




        /// <summary>
        /// Designer setup of controls, initial texts, sizes and event wiring. The constructor later
        /// replaces most texts with values from _ and redoes panel positions and button placement,
        /// so positions set here are mostly overridden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnAbout = new System.Windows.Forms.Button();
            this.lblDownload = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnStartInstall = new System.Windows.Forms.Button();
            this.PanelDownload = new System.Windows.Forms.Panel();
            this.PanelWelcome = new System.Windows.Forms.Panel();
            this.lblWelcomeText = new System.Windows.Forms.Label();
            this.lblWelcomeTitle = new System.Windows.Forms.Label();
            this.btnContinue = new System.Windows.Forms.Button();
            this.PanelSelect = new System.Windows.Forms.Panel();
            this.lblNvdaIsInstalled = new System.Windows.Forms.Label();
            this.lblSelect = new System.Windows.Forms.Label();
            this.btnNextToDownload = new System.Windows.Forms.Button();
            this.PanelInstall = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblInstall = new System.Windows.Forms.Label();
            this.pctLogo = new System.Windows.Forms.PictureBox();
            this.panelLicense = new System.Windows.Forms.Panel();
            this.lblSelectVDLic = new System.Windows.Forms.Label();
            this.txtFileBrowse = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnCloseFromLicense = new System.Windows.Forms.Button();
            this.PanelDownload.SuspendLayout();
            this.PanelWelcome.SuspendLayout();
            this.PanelSelect.SuspendLayout();
            this.PanelInstall.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctLogo)).BeginInit();
            this.panelLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnAbout
            // 
            this.btnAbout.Location = new System.Drawing.Point(11, 74);
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Size = new System.Drawing.Size(75, 23);
            this.btnAbout.TabIndex = 3;
            this.btnAbout.Text = "button1";
            this.btnAbout.UseVisualStyleBackColor = true;
            this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
            // 
            // lblDownload
            // 
            this.lblDownload.AutoSize = true;
            this.lblDownload.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblDownload.Location = new System.Drawing.Point(30, 83);
            this.lblDownload.Name = "lblDownload";
            this.lblDownload.Size = new System.Drawing.Size(0, 13);
            this.lblDownload.TabIndex = 0;
            // 
            // progressBar1
            // 
            this.progressBar1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar1.Location = new System.Drawing.Point(33, 57);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(405, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // btnStartInstall
            // 
            this.btnStartInstall.Enabled = false;
            this.btnStartInstall.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnStartInstall.Location = new System.Drawing.Point(222, 133);
            this.btnStartInstall.Name = "btnStartInstall";
            this.btnStartInstall.Size = new System.Drawing.Size(75, 23);
            this.btnStartInstall.TabIndex = 2;
            this.btnStartInstall.Text = "Start &install";
            this.btnStartInstall.UseVisualStyleBackColor = true;
            this.btnStartInstall.Click += new System.EventHandler(this.btnStartInstall_Click);
            // 
            // PanelDownload
            // 
            this.PanelDownload.Controls.Add(this.btnStartInstall);
            this.PanelDownload.Controls.Add(this.lblDownload);
            this.PanelDownload.Controls.Add(this.progressBar1);
            this.PanelDownload.Location = new System.Drawing.Point(96, 13);
            this.PanelDownload.Name = "PanelDownload";
            this.PanelDownload.Size = new System.Drawing.Size(289, 205);
            this.PanelDownload.TabIndex = 3;
            this.PanelDownload.Visible = false;
            // 
            // PanelWelcome
            // 
            this.PanelWelcome.AccessibleDescription = "";
            this.PanelWelcome.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.PanelWelcome.Controls.Add(this.btnAbout);
            this.PanelWelcome.Controls.Add(this.lblWelcomeText);
            this.PanelWelcome.Controls.Add(this.lblWelcomeTitle);
            this.PanelWelcome.Controls.Add(this.btnContinue);
            this.PanelWelcome.Location = new System.Drawing.Point(30, 99);
            this.PanelWelcome.Name = "PanelWelcome";
            this.PanelWelcome.Size = new System.Drawing.Size(387, 137);
            this.PanelWelcome.TabIndex = 3;
            // 
            // lblWelcomeText
            // 
            this.lblWelcomeText.AutoSize = true;
            this.lblWelcomeText.Location = new System.Drawing.Point(8, 33);
            this.lblWelcomeText.Name = "lblWelcomeText";
            this.lblWelcomeText.Size = new System.Drawing.Size(64, 13);
            this.lblWelcomeText.TabIndex = 1;
            this.lblWelcomeText.Text = "Welcome to";
            // 
            // lblWelcomeTitle
            // 
            this.lblWelcomeTitle.AccessibleDescription = "";
            this.lblWelcomeTitle.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.lblWelcomeTitle.AutoSize = true;
            this.lblWelcomeTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcomeTitle.Location = new System.Drawing.Point(3, 3);
            this.lblWelcomeTitle.Name = "lblWelcomeTitle";
            this.lblWelcomeTitle.Size = new System.Drawing.Size(104, 24);
            this.lblWelcomeTitle.TabIndex = 0;
            this.lblWelcomeTitle.Text = "Welcome!";
            // 
            // btnContinue
            // 
            this.btnContinue.Enabled = false;
            this.btnContinue.Location = new System.Drawing.Point(104, 96);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(75, 23);
            this.btnContinue.TabIndex = 2;
            this.btnContinue.Text = "&Continue";
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click_1);
            // 
            // PanelSelect
            // 
            this.PanelSelect.Controls.Add(this.lblNvdaIsInstalled);
            this.PanelSelect.Controls.Add(this.lblSelect);
            this.PanelSelect.Controls.Add(this.btnNextToDownload);
            this.PanelSelect.Location = new System.Drawing.Point(12, 107);
            this.PanelSelect.Name = "PanelSelect";
            this.PanelSelect.Size = new System.Drawing.Size(334, 210);
            this.PanelSelect.TabIndex = 4;
            // 
            // lblNvdaIsInstalled
            // 
            this.lblNvdaIsInstalled.AutoSize = true;
            this.lblNvdaIsInstalled.Location = new System.Drawing.Point(7, 20);
            this.lblNvdaIsInstalled.Name = "lblNvdaIsInstalled";
            this.lblNvdaIsInstalled.Size = new System.Drawing.Size(90, 13);
            this.lblNvdaIsInstalled.TabIndex = 0;
            this.lblNvdaIsInstalled.Text = "lblNvdaIsInstalled";
            // 
            // lblSelect
            // 
            this.lblSelect.AutoSize = true;
            this.lblSelect.Location = new System.Drawing.Point(4, 4);
            this.lblSelect.Name = "lblSelect";
            this.lblSelect.Size = new System.Drawing.Size(207, 13);
            this.lblSelect.TabIndex = 1;
            this.lblSelect.Text = "Please select packages you want to install";
            // 
            // btnNextToDownload
            // 
            this.btnNextToDownload.Location = new System.Drawing.Point(225, 25);
            this.btnNextToDownload.Name = "btnNextToDownload";
            this.btnNextToDownload.Size = new System.Drawing.Size(75, 23);
            this.btnNextToDownload.TabIndex = 50;
            this.btnNextToDownload.Text = "&Next";
            this.btnNextToDownload.UseVisualStyleBackColor = true;
            this.btnNextToDownload.Click += new System.EventHandler(this.BtnNextToDownload_Click);
            // 
            // PanelInstall
            // 
            this.PanelInstall.Controls.Add(this.btnClose);
            this.PanelInstall.Controls.Add(this.lblInstall);
            this.PanelInstall.Location = new System.Drawing.Point(83, 26);
            this.PanelInstall.Name = "PanelInstall";
            this.PanelInstall.Size = new System.Drawing.Size(331, 185);
            this.PanelInstall.TabIndex = 5;
            // 
            // btnClose
            // 
            this.btnClose.Enabled = false;
            this.btnClose.Location = new System.Drawing.Point(235, 156);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // lblInstall
            // 
            this.lblInstall.AutoSize = true;
            this.lblInstall.Location = new System.Drawing.Point(22, 11);
            this.lblInstall.Name = "lblInstall";
            this.lblInstall.Size = new System.Drawing.Size(116, 13);
            this.lblInstall.TabIndex = 0;
            this.lblInstall.Text = "Installing, please wait...";
            // 
            // pctLogo
            // 
            this.pctLogo.Image = ((System.Drawing.Image)(resources.GetObject("pctLogo.Image")));
            this.pctLogo.Location = new System.Drawing.Point(9, 13);
            this.pctLogo.Name = "pctLogo";
            this.pctLogo.Size = new System.Drawing.Size(65, 80);
            this.pctLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctLogo.TabIndex = 6;
            this.pctLogo.TabStop = false;
            this.pctLogo.Click += new System.EventHandler(this.pctLogo_Click);
            // 
            // panelLicense
            // 
            this.panelLicense.Controls.Add(this.lblSelectVDLic);
            this.panelLicense.Controls.Add(this.txtFileBrowse);
            this.panelLicense.Controls.Add(this.btnBrowse);
            this.panelLicense.Controls.Add(this.btnCloseFromLicense);
            this.panelLicense.Location = new System.Drawing.Point(391, 26);
            this.panelLicense.Name = "panelLicense";
            this.panelLicense.Size = new System.Drawing.Size(143, 260);
            this.panelLicense.TabIndex = 8;
            // 
            // lblSelectVDLic
            // 
            this.lblSelectVDLic.AutoSize = true;
            this.lblSelectVDLic.Location = new System.Drawing.Point(14, 86);
            this.lblSelectVDLic.Name = "lblSelectVDLic";
            this.lblSelectVDLic.Size = new System.Drawing.Size(0, 13);
            this.lblSelectVDLic.TabIndex = 3;
            // 
            // txtFileBrowse
            // 
            this.txtFileBrowse.AllowDrop = true;
            this.txtFileBrowse.Location = new System.Drawing.Point(14, 51);
            this.txtFileBrowse.Name = "txtFileBrowse";
            this.txtFileBrowse.Size = new System.Drawing.Size(100, 20);
            this.txtFileBrowse.TabIndex = 2;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(39, 15);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "&Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // btnCloseFromLicense
            // 
            this.btnCloseFromLicense.Location = new System.Drawing.Point(5, 234);
            this.btnCloseFromLicense.Name = "btnCloseFromLicense";
            this.btnCloseFromLicense.Size = new System.Drawing.Size(75, 23);
            this.btnCloseFromLicense.TabIndex = 0;
            this.btnCloseFromLicense.Text = "&Next";
            this.btnCloseFromLicense.UseVisualStyleBackColor = true;
            this.btnCloseFromLicense.Click += new System.EventHandler(this.BtnCloseFromLicense_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(742, 503);
            this.Controls.Add(this.PanelWelcome);
            this.Controls.Add(this.PanelInstall);
            this.Controls.Add(this.PanelSelect);
            this.Controls.Add(this.panelLicense);
            this.Controls.Add(this.pctLogo);
            this.Controls.Add(this.PanelDownload);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Garvinix Software Installer";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.PanelDownload.ResumeLayout(false);
            this.PanelDownload.PerformLayout();
            this.PanelWelcome.ResumeLayout(false);
            this.PanelWelcome.PerformLayout();
            this.PanelSelect.ResumeLayout(false);
            this.PanelSelect.PerformLayout();
            this.PanelInstall.ResumeLayout(false);
            this.PanelInstall.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctLogo)).EndInit();
            this.panelLicense.ResumeLayout(false);
            this.panelLicense.PerformLayout();
            this.ResumeLayout(false);

        }



    }
}
