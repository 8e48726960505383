using System.Collections.Generic;
using System.Windows.Forms;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Sensitive terms block the message: the only way on is back to the message (Cancel).
    /// </summary>
    public class DlpBlockActionDialog : DlpActionDialog
    {
        public DlpBlockActionDialog(string title, string message, Dictionary<string, DlpRegex> foundWords)
        {
            SetTexts(title, FillFoundWords(message, foundWords));
            CancelButton = AddButton(Properties.Text.DLPContentBlockedReturn, DialogResult.Cancel);
        }
    }
}
