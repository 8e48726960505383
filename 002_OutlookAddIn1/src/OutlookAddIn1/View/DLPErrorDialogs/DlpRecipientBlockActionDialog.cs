using System.Collections.Generic;
using System.Windows.Forms;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Recipients block the message: the only way on is back to the message (Cancel). The found
    /// recipients fill the message's recipient placeholder.
    /// </summary>
    public class DlpRecipientBlockActionDialog : DlpActionDialog
    {
        public DlpRecipientBlockActionDialog(string title, string message, Dictionary<string, DlpRegex> foundRecipients)
        {
            SetTexts(title, FillRecipients(message, foundRecipients));
            CancelButton = AddButton(Properties.Text.DLPRecipientBlockedReturn, DialogResult.Cancel);
        }
    }
}
