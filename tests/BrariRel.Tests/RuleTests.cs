/*
 * Checks, without showing a form, how the ini is parsed into packages and country lists, which
 * malformed ini files are refused, and two string helpers. Read from Installer writes each ini
 * into its own folder before parsing it, so each case parses its own file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static BrariRel.Tests.Installer;

namespace BrariRel.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Read_FillsPackagesAndCountries()
        {
            var settings = Read(Ini);
            Assert.Equal("7.1", settings.iniVersion);
            // Package7 follows a gap after Package5, so it is not read
            Assert.Equal(new[] { "NVDA", "NVDA beta", "Magnifier", "Future tool", "USA" }, settings.section.Select(s => s.name));
            var nvda = settings.section[0];
            Assert.Equal(Url + "/nvda.exe", nvda.url);
            Assert.Equal("nvda.exe", nvda.programName);
            // group and winVersion are 0 where the key is missing.
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, settings.section.Select(s => s.group));
            Assert.Equal(new[] { 0, 0, 0, 99, 0 }, settings.section.Select(s => s.winVersion));
            Assert.All(settings.section, s => Assert.Equal(-1, s.hasMandatory));
            // only "-1" is false; a missing key or 0 is true
            Assert.Equal(new[] { false, true, true, true, true }, settings.section.Select(s => s.isHidden));
            Assert.Equal(new[] { true, true, true, true, false }, settings.section.Select(s => s.isMandatory));
            // Country codes keep the file's order and spelling, Unknown included.
            Assert.Equal(new[] { "NL", "DE", "Unknown" }, settings.PackagesPerCountry.Keys);
            Assert.Equal(new[] { 1, 2, 3, 4 }, settings.PackagesPerCountry["NL"]);
            Assert.Equal(new[] { 1, 3, 5 }, settings.PackagesPerCountry["DE"]);
        }

        [Fact]
        public void Read_RefusesBadPackagesAndCountryLists()
        {
            var error = Assert.Throws<Exception>(() => Read("[Default]\nVersion = 1\n[Package1]\nName = A\nHasMandatory = -1\n[Package2]\nName = B\n[Country]\nNL = 1\n"));
            // Package2 lacks HasMandatory, and the error names that package's number.
            Assert.Equal("Error in ini file for package 2", error.Message);
            // An empty item in a country list, as between the two commas of 1,,2, fails as a
            // number format.
            Assert.Throws<FormatException>(() => Read("[Default]\nVersion = 1\n[Package1]\nName = A\nHasMandatory = -1\n[Country]\nNL = 1,,2\n"));
        }

        [Fact]
        public void AddOnName_ComesOnlyFromANameEqualsLine()
        {
            string manifest = Path.Combine(Work, "manifest.ini");
            var settings = new BrariRel.Model.IniSettings(new string[0]);
            // Only a line that begins exactly with "name = " counts, so the unspaced, indented and
            // cut lines are skipped; the first match wins, and its quotes and backslash are
            // removed.
            File.WriteAllLines(manifest, new[] { "name=unspaced", " name = indented", "nam", "name = \"my\\Addon\"", "name = second" });
            Assert.Equal("myAddon", settings.GetNameForAddOn(manifest));
            File.WriteAllLines(manifest, new[] { "name=unspaced", "summary = x" });
            // With no matching line the result is empty, not null.
            Assert.Equal(string.Empty, settings.GetNameForAddOn(manifest));
        }

        [Fact]
        public void FileExtension_IsTheTextAfterTheLastDot()
        {
            Assert.Equal("nvda-addon", MethodLib.GetFileExtension("usa.1.0.nvda-addon"));
            Assert.Equal("INI", MethodLib.GetFileExtension("license.INI"));
            // Case is kept, and a name with no dot comes back whole.
            Assert.Equal("license", MethodLib.GetFileExtension("license"));
        }
    }
}
