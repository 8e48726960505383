using System.Collections.Generic;
using System.Windows.Forms;
using OutlookAddIn1.Dlp;

namespace OutlookAddIn1.View.DLPErrorDialogs
{
    /// <summary>
    /// Recipients match a recipient rule: continue (OK) or return to change the recipients
    /// (Cancel). The found recipients fill the message's recipient placeholder.
    /// </summary>
    public class DlpRecipientWarnActionDialog : DlpActionDialog
    {
        public DlpRecipientWarnActionDialog(string title, string message, Dictionary<string, DlpRegex> foundRecipients)
        {
            SetTexts(title, FillRecipients(message, foundRecipients));
            CancelButton = AddButton(Properties.Text.DLPRecipientWarnReturn, DialogResult.Cancel);
            AddButton(Properties.Text.DLPRecipientWarnContinue, DialogResult.OK);
        }
    }
}
