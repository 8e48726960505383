/*
 * Holds the client-side DLP rules: regexes for content and for recipients, the action for each
 * regex type, and the warning texts and titles per action for both content and recipients. Each
 * collection starts empty and is filled by its own method. Those methods use Dictionary.Add or
 * List.Add, so the dictionary fillers throw on a second call and the list fillers add duplicates.
 */
using OutlookAddIn1.Properties;
using OutlookAddIn1.Utilities;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace OutlookAddIn1.Dlp
{
    class ServerToClientRegexController
    {
        public List<DlpRegex> DlpContentRegexes { get; set;} = new List<DlpRegex>();
        public List<DlpRegex> DlpRecipientRegexes { get; set; } = new List<DlpRegex>();
        public Dictionary<string, DLPAction> DlpRegexTypeActionDictionary { get; set; } = new Dictionary<string, DLPAction>();

        public Dictionary<DLPAction, string> DlpContentMessages { get; set; } = new Dictionary<DLPAction, string>();
        public Dictionary<DLPAction, string> DlpRecipientMessages { get; set; } = new Dictionary<DLPAction, string>();
        public Dictionary<DLPAction, string> DlpContentTitles { get; set; } = new Dictionary<DLPAction, string>();
        public Dictionary<DLPAction, string> DlpRecipientTitles { get; set; } = new Dictionary<DLPAction, string>();

        public void GetRegexActions()
        {
            // Every type, including the DEFAULT fallback key, maps to LOG here.
            DlpRegexTypeActionDictionary.Add("BSN", DLPAction.LOG);
            DlpRegexTypeActionDictionary.Add("IBAN", DLPAction.LOG);
            DlpRegexTypeActionDictionary.Add("MOBILE_NUMBER", DLPAction.LOG);
            DlpRegexTypeActionDictionary.Add("EMAIL_DOMAIN", DLPAction.LOG);
            DlpRegexTypeActionDictionary.Add("DEFAULT", DLPAction.LOG);
        }

        public void AddContentRegexes()
        {
            // Each pattern is anchored with ^ and $, so it matches only a whole input string, not
            // a number inside longer text; (?i) makes the rest case-insensitive. The six IBAN
            // forms differ only in the layout after the two letters and two check digits.
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^(?i)[A-Z]{2}\d{2}(?i)[A-Z]{4}\d{10,24}$"), "IBAN", DLPAction.LOG));
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^(?i)[A-Z]{2}\d{2}[a-zA-Z0-9]{5,7}\d{9,24}$"), "IBAN", DLPAction.LOG));
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^(?i)[A-Z]{2}\d{2}\d{10,12}$"), "IBAN", DLPAction.LOG));
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^(?i)[A-Z]{2}\d{2}[a-zA-Z0-9]{17}$"), "IBAN", DLPAction.LOG));
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^(?i)[A-Z]{2}\d{2}(?i)[A-Z]{4}\d{12}(?i)[A-Z]{7}\d{3}(?i)[A-Z]{1}$"), "IBAN", DLPAction.LOG));
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^(?i)[A-Z]{2}\d{2}(?i)[A-Z]{4}\d{19}(?i)[A-Z]{3}$"), "IBAN", DLPAction.LOG));
            // Matches 0, 6, an optional hyphen, a digit from 1 to 9 and seven more digits; for
            // example 06-12345678 and 0612345678 match, while 0602345678 does not.
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^0[6]{1}(\-)?[^0\D]{1}\d{7}$"), "MOBILE_NUMBER", DLPAction.LOG));
            // Any string of exactly nine digits, such as 123456789, is tagged BSN; no further
            // check is applied.
            DlpContentRegexes.Add(new DlpRegex(new System.Text.RegularExpressions.Regex(@"^[0-9]{9}$"), "BSN", DLPAction.LOG));
        }

        public void AddRecipientRegexes()
        {
        }

        public void AddDLPContentText()
        {
            // Texts exist only for WARN, ENCRYPT and BLOCK; the LOG action used by every regex
            // above has no message or title.
            DlpContentMessages.Add(DLPAction.WARN, Text.sendingWarningMessage);
            DlpContentMessages.Add(DLPAction.ENCRYPT, Text.sendingEncryptedMessage);
            DlpContentMessages.Add(DLPAction.BLOCK, Text.sendingBlockedMessage);

            DlpContentTitles.Add(DLPAction.WARN, Text.sendingWarning);
            DlpContentTitles.Add(DLPAction.ENCRYPT, Text.sendingEncrypted);
            DlpContentTitles.Add(DLPAction.BLOCK, Text.sendingBlocked);
        }

        public void GetDLPRecipientText()
        {
            DlpRecipientMessages.Add(DLPAction.BLOCK, Text.sendingBlockRecipientMessage);
            DlpRecipientMessages.Add(DLPAction.WARN, Text.sendingWarnRecipientMessage);
            DlpRecipientMessages.Add(DLPAction.ENCRYPT, Text.sendingEncryptedRecipientMessage);

            DlpRecipientTitles.Add(DLPAction.WARN, Text.sendingWarnRecipient);
            DlpRecipientTitles.Add(DLPAction.ENCRYPT, Text.sendingEncryptedRecipient);
            DlpRecipientTitles.Add(DLPAction.BLOCK, Text.sendingBlockRecipient);
        }
    }
}
