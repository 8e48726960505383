/*
 * Pairs a compiled regular expression with its type name and the DLP action to take when text
 * matches it; the matchers read all three.
 */
using System.Text.RegularExpressions;

namespace OutlookAddIn1.Dlp
{
    public class DlpRegex
    {
        public System.Text.RegularExpressions.Regex Regex { get; set; }
        public string RegexType { get; set; }

        public DLPAction DlpAction { get; set; }
        public DlpRegex(System.Text.RegularExpressions.Regex regex, string regexType, DLPAction action)
        {
            this.Regex = regex;
            this.RegexType = regexType;
            this.DlpAction = action;
        }
    }
}
