/*
 * Turns a download language name into a two-letter code. When the name matches no entry, it falls
 * back to the UI culture's language captured at creation.
 */
using OutlookAddIn1.Properties;
using System.Collections.Generic;
using System.Globalization;

namespace OutlookAddIn1.Settings
{
    public class LanguageSettings
    {
        /// <summary>
        /// Captured once when the object is created, e.g. nl under a Dutch UI; used as the fallback
        /// when no name matches.
        /// </summary>
        public string InitialLanguageCode { get; set; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        //Dictionary of languages available for Download
        public static Dictionary<string, string> languageDictionary = new Dictionary<string, string>()
        {
            { Text.Dutch, "nl" }, { Text.English, "en" }, { Text.Finnish, "fi" }, { Text.Swedish, "sv" }, { Text.French, "fr" }, { Text.German, "de" }, { Text.Italian, "it" }, { Text.Spanish, "es" }, { Text.Norwegian, "no" }
        };

        public string DownloadLanguage { get; set; }

        /// <summary>
        /// Compares names case-insensitively against the localized Text keys and returns the first
        /// match's code, e.g. en for Text.English. An unknown name returns InitialLanguageCode, and
        /// a null argument throws on ToLower.
        /// </summary>
        internal string GetSelectedLanguageCode(string downloadLanguage)
        {
            string selectedLanguage = this.InitialLanguageCode;
            foreach (KeyValuePair<string, string> kvp in languageDictionary)
            {
                if (kvp.Key.ToLower().Equals(downloadLanguage.ToLower()))
                {
                    selectedLanguage = kvp.Value;
                    break;
                }
            }
            return selectedLanguage;
        }
    }

}
