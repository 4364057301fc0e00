/*
 * Holds the lookup table behind MethodLib._: translated text keyed first by the English label and
 * then by an upper-case country code.
 */
using System.Collections.Generic;
namespace BrariRel.Model
{
    public static class Translation
    {
        /// <summary>
        /// Outer keys must match the label passed to _ character for character, including &amp;
        /// markers, spacing and \n. So " Installing, please wait..." with its leading space and
        /// "Installing, please wait..." are separate entries. Inner keys such as NL and DE are
        /// compared case-sensitively, so a code must be upper case to match. A label with no entry
        /// for the current code, such as "Error" under DE, comes back untranslated.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> TranslationData = new Dictionary<string, Dictionary<string, string>>
        {

            {"Error", new Dictionary<string, string> { {"NL","Fout"} }  },

            {"Welcome!", new Dictionary<string, string> { {"NL", "Welkom!"}, {"DE", "Wilkommen"} } },
            {"NVDA is already installed", new Dictionary<string, string> { {"NL", "NVDA is reeds geinstalleerd"}, {"DE", "NVDA ist schon installiert" } } },
            { "Re-install", new Dictionary<string, string> { {"NL", "Opnieuw installeren" }, {"DE", "Noch einmal installieren" } } },

            {"Welcome to the Garvinix Software Installer. \nThis will download and install available packages.", new Dictionary<string, string> { {"NL","Welkom bij de Garvinix Software Installer. \nHiermee installeert u beschikbare programma's."} ,
            {"DE", "Herzlich wilkommen bei der Garvinix Software Installer.\nInstallieren Sie ihren gewunschten programmen." } } },
            { "Optionally, select license file for Vocalizer driver:", new Dictionary<string, string> { {"NL", "U kunt optioneel een licentie bestand kiezen voor de vocalizer driver." } } },
            {"&Continue", new Dictionary<string, string> { {"NL", "&Doorgaan"} } },
            { "Please select packages you want to install.", new Dictionary<string, string> { {"NL","Selecteer programma's die u wilt installeren."} } },

            {"Nothing selected for download", new Dictionary<string, string> { {"NL","Er is niets geselecteerd."} } },
            {"No selection", new Dictionary<string, string> { {"NL","Geen selectie"} } },

            {"Downloading...", new Dictionary<string, string> { {"NL","Downloaden..."} } },
            {"Start &install", new Dictionary<string, string> { {"NL","&Installeren"} } },

            {"USB stick ready. All files downloaded.", new Dictionary<string, string> { {"NL","USB stick is klaar. Alles is erop gezet."} } },
            { "Download complete.", new Dictionary<string, string> { {"NL","Download gereed."} } },
            { " Installing, please wait...", new Dictionary<string, string> { {"NL","Installeren, even geduld..."} } },
            {"(Re)starting NVDA", new Dictionary<string, string> { {"NL","NVDA herstarten"} } },
            { "Installation complete.", new Dictionary<string, string> { {"NL","Installatie gereed."} } },

            {"&About", new Dictionary<string, string> { {"NL", "&Over..."} } },

            {"Installing, please wait...", new Dictionary<string, string> { {"NL", "Installeren, even geduld..."} } },


            {"interneterror", new Dictionary<string, string> { { "NL", "Internet is niet beschikbaar." } } }

    };
    }
}
