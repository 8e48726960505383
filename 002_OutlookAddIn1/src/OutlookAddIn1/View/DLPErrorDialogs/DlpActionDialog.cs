using System.Collections.Generic;
using System.Linq;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Common part of the DLP dialogs: the title and message of the rule's action, with the found
    /// terms or recipients put in place of their placeholders. Continue closes with OK, return
    /// with Cancel.
    /// </summary>
    public abstract class DlpActionDialog : ChoiceDialog
    {
        private const string FoundWordsPlaceholder = "[--DLP-FULL--]";
        private const string RecipientPlaceholder = "[--RECIPIENT--]";

        /// <summary>
        /// Shows the dialog modally; DialogResult then holds the user's choice.
        /// </summary>
        public void DialogShow()
        {
            ShowDialog();
        }

        /// <summary>
        /// Each found term is shown with the type of the rule it matched, e.g. "123456782 (BSN)".
        /// </summary>
        protected static string FillFoundWords(string message, Dictionary<string, DlpRegex> foundWords)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }
            string words = string.Join(", ", foundWords.Select(word => word.Key + " (" + word.Value.RegexType + ")"));
            return message.Replace(FoundWordsPlaceholder, words);
        }

        protected static string FillRecipients(string message, Dictionary<string, DlpRegex> foundRecipients)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }
            return message.Replace(RecipientPlaceholder, string.Join(", ", foundRecipients.Keys));
        }
    }
}
