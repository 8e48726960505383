using System.Collections.Generic;
using System.Windows.Forms;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Sensitive terms were found in the message: continue unchanged (OK) or return to it (Cancel).
    /// </summary>
    public class DlpWarnActionDialog : DlpActionDialog
    {
        public DlpWarnActionDialog(string title, string message, Dictionary<string, DlpRegex> foundWords)
        {
            SetTexts(title, FillFoundWords(message, foundWords));
            CancelButton = AddButton(Properties.Text.DLPContentWarnReturn, DialogResult.Cancel);
            AddButton(Properties.Text.DLPContentWarnContinue, DialogResult.OK);
        }
    }
}
