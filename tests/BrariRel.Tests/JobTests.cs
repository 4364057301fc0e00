/*
 * Drives the installer end to end through Form1, plus some settings and library calls, with
 * packages fetched from the local server. Form tests start with Start or StartWith and click
 * through welcome, selection, download and install by control name. They use Until to poll for
 * work the form finishes later. Tests that change the registry or nvda.ini set that state up
 * first, and undo or overwrite it themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrariRel.Model;
using Microsoft.Win32;
using Xunit;
using static BrariRel.Tests.Installer;

namespace BrariRel.Tests
{
    public class JobTests
    {
        const string NvdaKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\NVDA";

        [Fact]
        public void CommandLine_FlagsAreParsedAndLogged()
        {
            // Flags are accepted with / or - and in either case, and the country value is
            // upper-cased, so nl becomes NL.
            var settings = new IniSettings(new[] { "BRARIREL.EXE", "/a", "-p", "-C", "nl", "-I", "STICK" });
            Assert.True(settings.skipAdmin);
            Assert.True(settings.Prepare);
            Assert.Equal("NL", settings.countryCode);
            Assert.True(settings.UseLocalIniFile);
            // -I turns on the local ini and names the folder that holds BrariRel.ini.
            Assert.Equal(Path.Combine("STICK", "BrariRel.ini"), settings.iniFullPath);
            // The last six log lines must all carry the timestamp prefix, and four of them are the
            // flag messages.
            var log = File.ReadAllLines("BrariRel.log").Reverse().Take(6).ToList();
            Assert.All(log, l => Assert.Matches(@"^\d{4}-\d\d-\d\d - \d\d:\d\d\.\d\d > ", l));
            Assert.Contains(log, l => l.EndsWith("> -P (prepare USB stick) parameter detected"));
            Assert.Contains(log, l => l.EndsWith("> -A (skip admin check) parameter detected"));
            Assert.Contains(log, l => l.EndsWith("> -C parameter sets countrycode to NL"));
            Assert.Contains(log, l => l.EndsWith("> -I parameter sets ini path " + settings.iniFullPath));

            settings = new IniSettings(new[] { "BRARIREL.EXE" });
            Assert.False(settings.skipAdmin || settings.Prepare || settings.UseLocalIniFile);
        }

        [Fact]
        public void Welcome_EnablesContinueAndAboutShowsTheAdminCheckAndSettings()
        {
            using (var form = Start("-C", "NL"))
            {
                Assert.Equal("Welkom!", Get<Label>(form, "lblWelcomeTitle").Text);
                // The About text reports the admin check, so the test waits until the log shows
                // that the check has run.
                Until(() => File.ReadAllText("BrariRel.log").Contains("> isAdmin: "));
                string about = MessageText(Get<Button>(form, "btnAbout").PerformClick);
                Assert.Contains("Version: 2.20 (211020)", about);
                Assert.Contains("ini version: 7.1", about);
                Assert.Contains("Countrycode: NL", about);
                Assert.Contains("Downloadpath: " + form.downloadPathName, about);
                Assert.Contains("ini path: " + form.iniFullPath, about);
                Assert.Contains("Current user: " + Environment.UserName, about);
                // root is in group 0, which the directory stand-in counts as BUILTIN\Administrators
                Assert.Contains("Run elevated: Yes", about);
                Assert.Contains("Administrator: Yes", about);
            }
        }

        [Fact]
        public void Country_PicksTheLanguageAndThePackages()
        {
            using (var form = Start("-C", "de"))
            {
                // DE lists packages 1, 3 and 5; NVDA is the only one in group 1, so its group box
                // holds just that entry, and Magnifier and USA, which have no group, appear as
                // check boxes.
                Assert.Equal("Wilkommen", Get<Label>(form, "lblWelcomeTitle").Text);
                Get<Button>(form, "btnContinue").PerformClick();
                var select = Get<Panel>(form, "PanelSelect");
                Assert.Equal(new[] { "NVDA" }, select.Controls.OfType<GroupBox>().Single().Controls.Cast<Control>().Select(c => c.Text));
                Assert.Equal(new[] { "Magnifier", "USA" }, select.Controls.OfType<CheckBox>().Select(c => c.Text));
            }
            using (var form = Start("-C", "FR"))
            {
                Get<Button>(form, "btnContinue").PerformClick();
                // FR has no entry in [Country], and the one package offered is the Unknown list's
                // Future tool, labelled with the Windows version it needs.
                Assert.Equal(new[] { "Future tool (Windows 99 only)" }, Get<Panel>(form, "PanelSelect").Controls.OfType<CheckBox>().Select(c => c.Text));
            }
        }

        [Fact]
        public void Translation_GivesTheCountryTextOrTheLabel()
        {
            MethodLib.ParseParameters(new[] { "-C", "NL" });
            // Labels are translated for the country parsed last, which is shared state, so the
            // second ParseParameters switches the same calls to German.
            Assert.Equal("Fout", MethodLib._("Error"));
            MethodLib.ParseParameters(new[] { "-C", "DE" });
            Assert.Equal("NVDA ist schon installiert", MethodLib._("NVDA is already installed"));
            // A label without German text, and text that is no label, both come back unchanged.
            Assert.Equal("&Continue", MethodLib._("&Continue"));
            Assert.Equal("Not a label", MethodLib._("Not a label"));
        }

        [Fact]
        public void Select_ShowsGroupsDisablesNewerWindowsAndOffersReinstall()
        {
            // An NVDA uninstall entry with a DisplayVersion makes the form report that version as
            // installed.
            using (var key = Registry.LocalMachine.CreateSubKey(NvdaKey)) key.SetValue("DisplayVersion", "2024.1");
            try
            {
                using (var form = Start("-C", "NL"))
                {
                    Get<Button>(form, "btnContinue").PerformClick();
                    Assert.Equal("NVDA is reeds geinstalleerd (2024.1).", Get<Label>(form, "lblNvdaIsInstalled").Text);
                    var group = Get<Panel>(form, "PanelSelect").Controls.OfType<GroupBox>().Single();
                    Assert.Equal(new[] { "NVDA", "NVDA beta" }, group.Controls.OfType<RadioButton>().Select(r => r.Text));
                    // With NVDA installed, reinstall starts unchecked, though the first radio
                    // button is still selected.
                    Assert.True(group.Controls.OfType<RadioButton>().First().Checked);
                    var reinstall = Get<CheckBox>(form, "do_install_nvda");
                    Assert.False(reinstall.Checked);
                    Assert.Equal("Opnieuw installeren", reinstall.AccessibleDescription);
                    // Check boxes are named by the package's zero-based position in the whole ini,
                    // so 3 is Future tool, disabled by WinVersion 99, and 2 is Magnifier.
                    Assert.False(Get<CheckBox>(form, "3").Enabled);
                    Assert.True(Get<CheckBox>(form, "2").Enabled);

                    Get<CheckBox>(form, "2").Checked = true;
                    Get<Button>(form, "btnNextToDownload").PerformClick();
                    Until(() => Get<Button>(form, "btnStartInstall").Enabled);
                    // Only the add-on arrives: the selected NVDA radio button brings no download
                    // while NVDA counts as installed and reinstall is unchecked.
                    Assert.Equal(new[] { "magnifier.nvda-addon" }, Downloaded(form));
                }
            }
            finally
            {
                // The key is removed even when an assert fails, so later tests see NVDA as not
                // installed.
                Registry.LocalMachine.DeleteSubKeyTree(NvdaKey);
            }
            // a radio button whose package has a mandatory one checks that package and locks its group
            using (var form = StartWith(Ini.Replace("nvda-beta.exe\nHasMandatory = -1\nGroup = 1", "nvda-beta.exe\nHasMandatory = 0\nGroup = 2"), "-C", "NL"))
            {
                Get<Button>(form, "btnContinue").PerformClick();
                // With NVDA beta moved to group 2, each group box holds one radio button, so both
                // buttons can be checked at once.
                Assert.True(Get<RadioButton>(form, "0").Checked && Get<RadioButton>(form, "1").Checked);
                Assert.False(Get<GroupBox>(form, "1").Enabled);
                Assert.True(Get<GroupBox>(form, "2").Enabled);
            }
        }

        [Fact]
        public void Download_FetchesTheSelectionAndEnablesInstall()
        {
            using (var form = Start("-C", "NL"))
            {
                Get<Button>(form, "btnContinue").PerformClick();
                // Radio button 1 is NVDA beta, so its 100000 zero bytes should be the only
                // download.
                Get<RadioButton>(form, "1").Checked = true;
                Get<Button>(form, "btnNextToDownload").PerformClick();
                Assert.Equal("Downloaden...", Get<Label>(form, "lblDownload").Text);
                Until(() => Get<Button>(form, "btnStartInstall").Enabled);
                Assert.Equal("Download gereed.", Get<Label>(form, "lblDownload").Text);
                Assert.Equal(new[] { "nvda-beta.exe" }, Downloaded(form));
                Assert.Equal(Files["nvda-beta.exe"], File.ReadAllBytes(Path.Combine(form.downloadPathName, "nvda-beta.exe")));
            }
        }

        [Fact]
        public void Install_RunsTheInstallerUnpacksAddOnsAndSetsUpUsa()
        {
            string nvdaIni = Path.Combine(AppData, "nvda", "nvda.ini");
            // nvda.ini starts with a [vision] section that already has a subsection, to check
            // where the USA settings are inserted.
            File.WriteAllLines(nvdaIni, new[] { "schemaVersion = 2", "[general]", "\tlanguage = Windows", "[vision]", "\t[[NVDAHighlighter]]", "\t\thighlightFocus = True", "[speech]", "\tsynth = espeak" });
            long length = new FileInfo(nvdaIni).Length;
            // Removed first, so that the file can only come from the compiled installer that this
            // test runs.
            File.Delete("nvda-ran.txt");
            using (var form = Start("-C", "DE"))
            {
                Get<Button>(form, "btnContinue").PerformClick();
                // Under DE, check boxes 2 and 4 are Magnifier and USA, and NVDA stays selected in
                // its group.
                Get<CheckBox>(form, "2").Checked = true;
                Get<CheckBox>(form, "4").Checked = true;
                Get<Button>(form, "btnNextToDownload").PerformClick();
                Until(() => Get<Button>(form, "btnStartInstall").Enabled);
                Get<Button>(form, "btnStartInstall").PerformClick();

                // Checked right after the click with no wait, so the click returns only after the
                // installer exits.
                Assert.True(File.Exists("nvda-ran.txt"));
                Assert.Equal("Installation complete.", Get<Label>(form, "lblInstall").Text);
                Assert.True(Get<Button>(form, "btnClose").Enabled);
                Assert.True(File.Exists(Path.Combine(AppData, "nvda", "addons", "magnifier", "manifest.ini")));
                Assert.True(File.Exists(Path.Combine(AppData, "nvda", "addons", "USA", "manifest.ini")));
                var lines = LinesOnceLonger(nvdaIni, length);
                // The USA settings go directly under [vision], ahead of the existing subsection,
                // and the last four lines stay as they were.
                Assert.Equal(new[] { "[vision]", "\t[[usa]]", "\t\tmagnificationLevel = 2.0" }, lines.Skip(3).Take(3));
                Assert.Equal(new[] { "\t[[NVDAHighlighter]]", "\t\thighlightFocus = True", "[speech]", "\tsynth = espeak" }, lines.Skip(lines.Length - 4));
            }
            // an add-on that is no archive is reported; an nvda.ini without [vision] gets one at its end
            var noVision = new[] { "schemaVersion = 2", "[general]", "\tlanguage = Windows", "\tsaveConfigurationOnExit = True", "[speech]", "\tsynth = espeak" };
            File.WriteAllLines(nvdaIni, noVision);
            length = new FileInfo(nvdaIni).Length;
            // Magnifier now downloads the zero bytes of future.exe, which is no archive.
            using (var form = StartWith(Ini.Replace("{0}/magnifier.nvda-addon", "{0}/future.exe"), "-C", "DE"))
            {
                Get<Button>(form, "btnContinue").PerformClick();
                Get<CheckBox>(form, "2").Checked = true;
                Get<CheckBox>(form, "4").Checked = true;
                Get<Button>(form, "btnNextToDownload").PerformClick();
                Until(() => Get<Button>(form, "btnStartInstall").Enabled);
                Assert.Contains("magnifier.nvda-addon", MessageText(Get<Button>(form, "btnStartInstall").PerformClick));
                var lines = LinesOnceLonger(nvdaIni, length);
                // [vision] and the USA lines are appended after the six original lines, and the
                // test expects 16 lines in all.
                Assert.Equal(noVision.Concat(new[] { "[vision]", "\t[[usa]]", "\t\tmagnificationLevel = 2.0" }), lines.Take(9));
                Assert.Equal(16, lines.Length);
            }
        }

        [Fact]
        public void VocalizerLicence_IsCopiedOnlyWithItsKeys()
        {
            string target = Path.Combine(AppData, "nvda", "vocalizer_license.ini");
            string licence = Path.Combine(Work, "licence.ini"), other = Path.Combine(Work, "licence.txt"), partial = Path.Combine(Work, "partial.ini");
            // The same content is refused in a .txt file, and so is an .ini without licenseid.
            File.WriteAllText(licence, "[info]\nuserid = 12\nlicenseid = 34\n");
            File.Copy(licence, other, true);
            File.WriteAllText(partial, "[info]\nuserid = 12\n");
            var settings = new IniSettings(new string[0]);
            File.Delete(target);

            Assert.False(settings.CheckAndCopyIniVocalizer(other));
            Assert.False(settings.CheckAndCopyIniVocalizer(partial));
            Assert.False(File.Exists(target));
            Assert.True(settings.CheckAndCopyIniVocalizer(licence));
            Assert.Equal(File.ReadAllText(licence), File.ReadAllText(target));
        }

        [Fact]
        public void Prepare_DownloadsEveryPackageAndOffersClose()
        {
            // -P skips the selection: the form downloads at once and reuses the install button as
            // Close.
            using (var form = Start("-P", "-C", "NL"))
            {
                Until(() => Get<Button>(form, "btnStartInstall").Enabled);
                Assert.Equal("&Close", Get<Button>(form, "btnStartInstall").Text);
                Assert.Equal("USB stick is klaar. Alles is erop gezet.", Get<Label>(form, "lblDownload").Text);
                // All five served packages arrive, even though NL lists only packages 1 to 4.
                Assert.Equal(Files.Keys.OrderBy(f => f), Downloaded(form));
            }
        }
    }
}
