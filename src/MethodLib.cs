/*
 * Shared helpers for the installer: finding the country code from a public IP lookup, reading
 * add-on and license ini files, querying a program's uninstall entry in the registry, starting
 * processes, logging and parsing the command line. Settings live in private static properties
 * exposed through instance accessors, so every MethodLib instance, including each IniSettings,
 * reads and changes the same values. ParseParameters runs first and fills the prepare, skip-admin,
 * country and ini-path values. GetCountryCode and _ both read the country code it may have set.
 * WriteLog is called throughout and ends the process with exit code 10 if the log cannot be
 * written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using IniParser;
using IniParser.Model;
using System.Linq;
using System.Collections.Generic;
using BrariRel.Model;

namespace BrariRel
{
    public class MethodLib: Form
    {

        /// <summary>
        /// Returns the text after the last dot, without the dot: "license.ini" gives "ini". A name
        /// with no dot gives the whole name, because LastIndexOf returns -1 and Substring then
        /// starts at 0. The case is kept as it is.
        /// </summary>
        public static string GetFileExtension(string fileName)
        {
            return fileName.Substring(fileName.LastIndexOf('.') + 1);
        }

        private string GetExternalIPAddress()
        {
            // Asks each public echo service in turn and keeps the first non-empty reply. Any
            // failure is swallowed and the next source is tried. If every source fails, the result
            // is an empty string.
            string externalIP = string.Empty;
            var datasources = new[]
            {
                "https://ipinfo.io/ip", 
                "https://checkip.amazonaws.com/", 
                "https://api.ipify.org", 
                "https://icanhazip.com", 
                "https://wtfismyip.com/text",
            };
            using (var httpClient = new WebClient())
            {
                // One WebClient with a fixed browser-style User-Agent header is reused for every
                // source in the list.
                httpClient.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) " +
                                                   "(compatible; MSIE 6.0; Windows NT 5.1; " +
                                                   ".NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                foreach (var datasource in datasources)
                {
                    try
                    {
                        externalIP = httpClient.DownloadString(datasource);
                    }
                    catch { }
                    if (!string.IsNullOrEmpty(externalIP))
                        break;
                }
            }
            // Removes a trailing newline and surrounding spaces, so a reply of "a.b.c.d\n" becomes
            // "a.b.c.d".
            return externalIP.Replace("\n","").Trim();
        }

        public string GetCountryCode()
        {
            // Returns the cached code whenever one is set, whether it came from -C,
            // SetCountryCode, the countryCode setter or an earlier lookup, so later calls skip the
            // network.
            if (!String.IsNullOrEmpty(_countryCode)) { return _countryCode; }
            String ipAddress = GetExternalIPAddress();
            String response = IPRequestHelper("http://ip-api.com/xml/" + ipAddress);
            // IPRequestHelper already throws on any request failure, so this check only catches a
            // reply whose body is empty.
            if (String.IsNullOrEmpty(response))
            {
                throw new Exception("Fatal error: No internet connection");
            }
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops the parser from fetching external resources named in the
            // reply.
            doc.XmlResolver = null;
            doc.LoadXml(response);
            XmlNodeList x = doc.GetElementsByTagName("query");
            // Takes the text of the third child of the first query element. A reply without that
            // element or child throws here, and the value is cached in the shared static field.
            _countryCode = x[0].ChildNodes[2].InnerText;
            return _countryCode;
        }
        
        public void SetCountryCode(string countryCode)
        {
            // Upper-cases the code so it matches the upper-case inner keys of
            // Translation.TranslationData, so "nl" becomes "NL". A null argument throws.
            _countryCode = countryCode.ToUpper();
        }

        private String IPRequestHelper(String url)
        {

            try
            {
                // Reads the whole response body as text. Any failure, including an HTTP error
                // status that GetResponse raises as WebException, is replaced by the same generic
                // exception.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                String responseString = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
                return responseString;

            }
            catch (Exception)
            {
                throw new Exception("Fatal error: No internet connection");
            }


        }

        /// <summary>
        /// Returns the value of the first line that begins exactly with "name =". The match is
        /// case-sensitive and needs one space on each side of the equals sign. Every double quote
        /// and backslash is removed, so name = "My Addon" gives My Addon. Returns an empty string
        /// when no line matches. A missing file throws from ReadAllLines.
        /// </summary>
        public string GetNameForAddOn(string iniAddOnPath)
        {
            //first read the ini and look for name:
            string[] lines = System.IO.File.ReadAllLines(iniAddOnPath);
            foreach (var line in lines)
            {
                // Lines shorter than six characters are compared whole and so can never equal the
                // six-character prefix.
                string lineStart = line.Length >= 6 ? line.Substring(0, 6) : line;
                if (lineStart == "name =")
                {
                    string name = line.Substring(6).Trim();
                    name = name.Replace("\"", "");
                    name = name.Replace("\\", "");
                    return name;
                }
            }
            return string.Empty;
        }

        public bool NvdaExists()
        {
            try
            {
                // True only when the uninstall key opens under the Wow6432Node branch of HKLM. Any
                // exception while opening it, such as denied access, also gives false.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\NVDA"))
                {
                    if (key != null)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetNvdaVersion()
        {
            // Has three outcomes: the DisplayVersion string; an empty string when the key or value
            // is missing; or null when opening or the cast throws, for example for a value that is
            // not a string.
            string returnString = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\NVDA"))
                {
                    if (key != null)
                    {
                        Object o = key.GetValue("DisplayVersion");
                        if (o != null)
                        {
                            returnString = (string)o;
                        }
                    }
                }

                return returnString;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetNvdaExecPath()
        {
            // Same lookup as GetNvdaVersion but for InstallDir, with the same empty-versus-null
            // results. It is static so RestartNvda can call it without an instance.
            string returnString = string.Empty;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\NVDA"))
                {
                    if (key != null)
                    {
                        object o = key.GetValue("InstallDir");
                        if (o != null)
                        {
                            returnString = (string)o;
                        }
                    }
                }

                return returnString;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool CheckAndCopyIniVocalizer(string licenseFile)
        {
            // Returns false before reading unless the extension is exactly lowercase "ini", so
            // LICENSE.INI is rejected.
            if (GetFileExtension(licenseFile) != "ini") return false;
            FileIniDataParser parser = new FileIniDataParser();
            //try parsing Vocalizer ini file
            IniData data = parser.ReadFile(licenseFile);
            // Parse errors from ReadFile are not caught here and reach the caller. The file must
            // have an [info] section holding userid and licenseid keys; otherwise the method
            // returns false and copies nothing.
            KeyDataCollection subData = data["info"];
            if (subData==null || subData["userid"] == null || subData["licenseid"] == null) return false;
            //if we got here, the file format probably is correct
            try
            {

                // Builds %AppData%\nvda\vocalizer_license.ini and overwrites any existing copy. A
                // missing target folder or any other copy failure is rethrown with the original
                // message appended.
                string vocalizerIni = System.Environment.ExpandEnvironmentVariables("%AppData%");
                vocalizerIni = Path.Combine(vocalizerIni, @"nvda"); 
                vocalizerIni = Path.Combine(vocalizerIni, "vocalizer_license.ini");
                File.Copy(licenseFile, vocalizerIni, true);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while copying license file \n " + ex.Message);
            }
        }

        public static void RestartNvda()
        {
            try
            {
                // Starts nvda.exe from the registered install folder with the -r argument. Any
                // failure to start is ignored, including when the registry lookup returned an
                // empty or null path.
                Process.Start(MethodLib.GetNvdaExecPath() + "\\nvda.exe", "-r");
                
            }
            catch { }
        }

        /// <summary>
        /// Process.Start returns null when no new process is started, and waiting then throws.
        /// </summary>
        public static void RunCommand(string command, bool waitforexit)
        {
            // The whole string is passed as the file name to start, with no separate arguments.
            var process = Process.Start(command);
            if (waitforexit)
            {
                process.WaitForExit();
            }
        }

        public static bool RunFromUSBStick()
        {
            // Checks the drive of the current working directory, not of the executable, so the
            // result depends on where the process was started from.
            DriveInfo dInfo = new DriveInfo(Directory.GetCurrentDirectory());
            var runFromUsb= (dInfo.DriveType == DriveType.Removable);
            return runFromUsb;
        }

        public static string _(string label)
        {
            var dataDict = Translation.TranslationData;

            // Both the label and the current code must be present in the table. Otherwise the
            // method writes an Untranslated line to the console and returns the label unchanged,
            // so with code DE, "&About" stays "&About".
            if (dataDict.ContainsKey(label) && dataDict[label].ContainsKey(_countryCode))
                return (dataDict[label][_countryCode]);
            else
            {
                Console.WriteLine("Untranslated: " + _countryCode + " - " + label);
                return label;
            }
        }

        /// <summary>
        /// A single static lock shared by every WriteLog call in the process, across all instances.
        /// </summary>
        private static readonly object _logLock = new object();

        /// <summary>
        /// Appends to BrariRel.log in the current directory with a "yyyy-MM-dd - HH:mm.ss &gt; "
        /// prefix on a 24-hour clock.
        /// </summary>
        public static void WriteLog(string logline)
        {
            try
            {
                // The path is rebuilt from the current working directory on each call.
                string path = Path.Combine(Directory.GetCurrentDirectory(), "BrariRel.log");
                // download threads log at the same time, and a second writer would fail to open the file
                lock (_logLock)
                using (StreamWriter sw = File.AppendText(path))
                {
                    // D2 pads month, day, hour, minute and second to two digits, so minute 5
                    // prints as 05. The year is not padded.
                    string logging = string.Format("{0}-{1:D2}-{2:D2} - {3:D2}:{4:D2}.{5:D2} > ", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    sw.WriteLine(logging + logline);
                }
            }
            catch(Exception)
            {
                // Any failure to open or write shows an error box and ends the whole process with
                // exit code 10, the same code ParseParameters uses for bad arguments.
                MessageBox.Show("Error writing log file", "Error, exitcode 10", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(10);
            }

        }

        public static bool UrlExists(string Url)
        {
            // Null or empty returns false at once. A malformed URL throws from WebRequest.Create
            // before the try block and reaches the caller.
            if (string.IsNullOrEmpty(Url)) return false;
            HttpWebResponse response = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // A HEAD request fetches no body. True means the server answered with a success
            // status. A WebException, which covers 404 and other error statuses as well as network
            // failures, gives false.
            request.Method = "HEAD";
            bool exists = false;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                exists = true;
            }
            catch (WebException)
            {
                //Url doesn't exist
                exists = false;
            }
            finally
            {
                // Closing the response frees its connection for later requests to the same host.
                if (response != null)
                {
                    response.Close();
                }
            }
            return exists;
        }


        //After parse parameters skipAdmin property is set
        private static bool _prepare { get; set; }
        /// <summary>
        /// Each private static property is paired with an instance accessor, so values set by the
        /// static ParseParameters are visible through any instance.
        /// </summary>
        public bool Prepare { get { return _prepare; } }

        private static bool _skipAdmin { get; set; }
        public bool skipAdmin { get { return _skipAdmin; } }

        private static string _countryCode { get; set; }
        /// <summary>
        /// Writing through this setter stores the code as given, without the upper-casing that
        /// SetCountryCode applies.
        /// </summary>
        public string countryCode { get { return _countryCode;} set {_countryCode = value; } }

        private static string _iniFullPath { get; set; } //path + /file
        public string iniFullPath { get { return _iniFullPath; } }

        private static string _downloadPathName { get; set; } // path + /
        public string downloadPathName { get { return _downloadPathName; } set { _downloadPathName = value; }  }

        private static bool _useLocalIniFile { get; set; }
        public bool UseLocalIniFile { get { return _useLocalIniFile; } set { _useLocalIniFile = value; } }


        public static void ParseParameters(string[] parms)
        {

            // Flags match whatever the case after the trimming below, so -p, /P and --p all set
            // prepare, and unknown arguments are ignored. Trim works on both ends and dashes are
            // stripped before slashes, so a trailing slash in a value is lost and "/-p" becomes
            // "-P", which matches nothing.
            List<string> args = parms.ToList();
            for (int i = 0; i < args.Count; i++)
            {
                //remove leading -
                args[i] = args[i].Trim(new char[] { '-' });
                //and /
                args[i] = args[i].Trim(new char[] { '/' });
                args[i] = (args[i]).ToUpper();
            }

            
            // Any is used, so repeating a flag has no further effect.
            _prepare = args.Any(p => p == "P");
            _skipAdmin = args.Any(p => p == "A");
            if (_prepare) WriteLog("-P (prepare USB stick) parameter detected");
            if (_skipAdmin) WriteLog("-A (skip admin check) parameter detected");


            if (args.Any(p => p == "C"))
            {
                try
                {
                    // Takes the argument after the first C, already upper-cased, so -c nl sets NL.
                    // When C is the last argument the index is out of range, and the catch shows
                    // an error and exits with code 10.
                    _countryCode = args[(args.IndexOf("C")) +1 ];
                    WriteLog("-C parameter sets countrycode to " + _countryCode);
                }
                catch (Exception)
                {
                    MessageBox.Show(@"Error: Incorrect -C value given.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    WriteLog(@"Incorrect value for -C parameter.");
                    Environment.Exit(10);
                }
            }

            if (args.Any(p => p == "I"))
            {
                
                _useLocalIniFile = true;
                try
                {
                    _iniFullPath = Path.Combine(args[(args.IndexOf("I")) + 1], "BrariRel.ini");
                }
                catch (Exception)
                {
                    MessageBox.Show(@"Error: Incorrect -I value given.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    WriteLog(@"Incorrect value for -I parameter.");
                    Environment.Exit(10);
                }
                WriteLog("-I parameter sets ini path " + _iniFullPath);

            }
            else
            {
                _useLocalIniFile = false;
                // Built from the download path as it stands when this runs. Concatenation treats a
                // null path as empty, giving just "BrariRel.ini".
                _iniFullPath = _downloadPathName + "BrariRel.ini";
            }


        }


    }
}
