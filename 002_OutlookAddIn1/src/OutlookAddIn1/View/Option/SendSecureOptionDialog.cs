using System.Windows.Forms;

namespace OutlookAddIn1.View.Option
{
    /// <summary>
    /// Offered when secure sending is enforced and the message would go out without CaldeDor:
    /// "Send secure" closes with DialogResult.OK (send with CaldeDor), "Send quickly" or closing
    /// the window with DialogResult.Cancel (send as it is).
    /// </summary>
    public class SendSecureOptionDialog : ChoiceDialog
    {
        public SendSecureOptionDialog()
        {
            SetTexts(Properties.Text.ForceSafeSend, Properties.Text.improveSecurity);
            Button quickButton = AddButton(Properties.Text.sendQuickly, DialogResult.Cancel);
            Button secureButton = AddButton(Properties.Text.sendSecure, DialogResult.OK);
            AcceptButton = secureButton;
            CancelButton = quickButton;
            ActiveControl = secureButton;
        }
    }
}
