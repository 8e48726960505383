using System.Windows.Forms;

namespace OutlookAddIn1.View.Registration
{
    /// <summary>
    /// Shown when the server offers user registration and the sender has none. Its button closes
    /// with DialogResult.OK (the user goes on sending securely); closing the window gives
    /// DialogResult.Cancel (registration skipped).
    /// </summary>
    public class UserRegistrationRegisterOptionalDialog : ChoiceDialog
    {
        public UserRegistrationRegisterOptionalDialog()
        {
            SetTexts(Properties.Text.UserRegistrationOptionalTitle, null);
            AcceptButton = AddWideButton(Properties.Text.UserRegistrationOptional, DialogResult.OK);
        }
    }
}
