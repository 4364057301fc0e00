/*
 * Reads BrariRel.ini into a list of package sections and a map from country code to lists of
 * package numbers. The IniSettings constructor passes the command-line arguments to
 * ParseParameters, which sets the shared settings including the ini path, and then picks the
 * download folder. Read must then be called to parse the file, because the constructor does not
 * read it. Read walks the numbered package sections in order and then the Country section.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using IniParser.Model;
using IniParser;

namespace BrariRel.Model
{
    /// <summary>
    /// One [PackageN] section of BrariRel.ini. Read fills url, name, programName, isHidden,
    /// hasMandatory, isMandatory, group and winVersion, and the other fields keep their defaults.
    /// </summary>
    public class IniPackageSection
    {
        public string url { get; set; }
        public string name { get; set; }
        public string programName { get; set; }
        public bool isMandatory { get; set; }
        public int hasMandatory { get; set; }
        public bool isHidden { get; set; }
        public bool isSelected { get; set; }
        public int group { get; set; }
        public bool selected { get; set; }
        public string hash { get; set; }
        public double bytesRead { get; set; }
        public double totalBytes { get; set; }
        public bool completed { get; set; }
        public int winVersion { get; set; }
        public bool isInstalled { get; set; }
        public bool isAvailable { get; set; }
    }

    /// <summary>
    /// Holds the parsed BrariRel.ini and shares MethodLib's static state.
    /// </summary>
    public class IniSettings : MethodLib
    {
        /// <summary>
        /// Returned unchanged by GetVersion. It is separate from iniVersion, which comes from the
        /// ini file.
        /// </summary>
        private string _version = "2.20 (211020)";


        public IniSettings(string[] parms)
        {
            WriteLog("iniSettings started");
            ParseParameters(parms);


            //use Directory.GetCurrentDirectory if executed from USB stick, otherwise copy files to temp folder
            if (RunFromUSBStick()) downloadPathName = Directory.GetCurrentDirectory();
            else downloadPathName = System.IO.Path.GetTempPath();


            // Each instance gets fresh collections; Read only appends to them.
            section = new List<IniPackageSection>();
            PackagesPerCountry = new Dictionary<string, List<int>>();
            WriteLog("iniFullPath: " + iniFullPath);
            //don't read here, because ini path may not be set
        }


        private string _iniVersion { get; set; }
        private List<IniPackageSection> _section { get; set; }
        private Dictionary<string, List<int>> _packagesPerCountry { get; set; }


        public string iniVersion { get { return _iniVersion; } set { _iniVersion = value; } }
        public List<IniPackageSection> section { get { return _section; } set { _section = value; } }
        public Dictionary<string, List<int>> PackagesPerCountry { get { return _packagesPerCountry; } private set { _packagesPerCountry = value; } }


        public string GetVersion()
        {
            return _version;
        }

        public void Read()
        {
            WriteLog("Read ini settings");

            var parser = new IniParser.FileIniDataParser();
            // A missing or unreadable file throws from the parser and is not caught here.
            IniData data = parser.ReadFile(iniFullPath);

            //general settings - version of ini file
            var defaultSettings = data["Default"];
            iniVersion = defaultSettings["Version"];
            WriteLog("ini version: " + iniVersion);


            //settings per package
            WriteLog("Read packages");
            // Reads Package1, Package2 and so on, stopping at the first number whose section has
            // no keys. With Package1, Package2 and Package4 present, Package3 ends the loop and
            // Package4 is never read.
            bool packageFound = true;
            int i = 1;
            while (packageFound)
            {
                string packageIni = string.Format("Package{0}", i);
                KeyDataCollection packageSettings = data[packageIni];
                if (packageSettings.Count != 0)
                {
                    try
                    {
                        // Url falls back to an empty string, and Group and WinVersion fall back to
                        // 0 when absent, because Convert.ToInt32 maps null to 0. isHidden and
                        // isMandatory are true for any value other than "-1", including a missing
                        // key. HasMandatory is required: int.Parse throws on a missing or
                        // non-numeric value, and the catch rethrows naming the package number.
                        section.Add(new IniPackageSection()
                        {
                            url = packageSettings["Url"] ?? string.Empty,
                            programName = packageSettings["ProgramName"],
                            name = packageSettings["Name"],
                            isHidden = packageSettings["isHidden"] != "-1",
                            hasMandatory = int.Parse(packageSettings["HasMandatory"]),
                            isMandatory = packageSettings["isMandatory"] != "-1",
                            group = Convert.ToInt32(packageSettings["Group"]),
                            winVersion = Convert.ToInt32(packageSettings["WinVersion"])
                        });
                    }
                    catch
                    {
                        throw new Exception(string.Format("Error in ini file for package {0}", i));
                    }
                }
                packageFound = packageSettings.Count != 0;

                i++;
            }
            WriteLog(string.Format("Reading packages done, total {0}", section.Count));

            WriteLog("Read countries");
            //settings on packages per country
            KeyDataCollection countrySettings = data["Country"];

            // Each key is a country code and its value a comma-separated list, so NL=1,3 gives [1,
            // 3]. A non-numeric entry throws FormatException out of Read. Calling Read a second
            // time on the same instance makes Add throw on the repeated keys.
            foreach (var kvp in countrySettings)
            {
                List<int> packageList = new List<int>();
                foreach (var s in kvp.Value.Split(','))
                {
                    packageList.Add(Convert.ToInt32(s));
                }
                _packagesPerCountry.Add(kvp.KeyName, packageList);
            }

            WriteLog(string.Format("Reading countries done, total: {0}", _packagesPerCountry.Count));


        }
    }
}
