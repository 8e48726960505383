/*
 * Holds a word together with a DlpRegex, and both can be set again after construction.
 */
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.Regex
{
    class RegexMatch
    {
        public string word { get; set; }
        public DlpRegex dlpRegex { get; set; }

        public RegexMatch(string word, DlpRegex dlpRegex)
        {
            this.word = word;
            this.dlpRegex = dlpRegex;
        }
    }
}
