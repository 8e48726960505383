using System.Collections.Generic;
using System.Windows.Forms;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Sensitive terms were found in the message: continue with encryption added (OK) or return to
    /// the message (Cancel).
    /// </summary>
    public class DlpEncryptActionDialog : DlpActionDialog
    {
        public DlpEncryptActionDialog(string title, string message, Dictionary<string, DlpRegex> foundWords)
        {
            SetTexts(title, FillFoundWords(message, foundWords));
            CancelButton = AddButton(Properties.Text.DLPContentEncryptReturn, DialogResult.Cancel);
            AddButton(Properties.Text.DLPContentEncryptContinue, DialogResult.OK);
        }
    }
}
