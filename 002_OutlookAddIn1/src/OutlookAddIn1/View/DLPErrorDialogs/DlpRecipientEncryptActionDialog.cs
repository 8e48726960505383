using System.Collections.Generic;
using System.Windows.Forms;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Recipients match a recipient rule: continue with encryption added (OK) or return to the
    /// message (Cancel). The found recipients fill the message's recipient placeholder.
    /// </summary>
    public class DlpRecipientEncryptActionDialog : DlpActionDialog
    {
        public DlpRecipientEncryptActionDialog(string title, string message, Dictionary<string, DlpRegex> foundRecipients)
        {
            SetTexts(title, FillRecipients(message, foundRecipients));
            CancelButton = AddButton(Properties.Text.DLPRecipientEncryptReturn, DialogResult.Cancel);
            AddButton(Properties.Text.DLPRecipientEncryptContinue, DialogResult.OK);
        }
    }
}
