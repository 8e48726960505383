using System.Windows.Forms;

namespace OutlookAddIn1.View.Registration
{
    /// <summary>
    /// Shown when the server requires user registration and the sender has none. Its button
    /// closes with DialogResult.OK (the user goes on sending securely); closing the window gives
    /// DialogResult.Cancel.
    /// </summary>
    public class UserRegistrationRegisterDialog : ChoiceDialog
    {
        public UserRegistrationRegisterDialog()
        {
            SetTexts(Properties.Text.UserRegistrationRequiredTitle, null);
            AcceptButton = AddWideButton(Properties.Text.ReceiveRegistrationEmail, DialogResult.OK);
        }
    }
}
