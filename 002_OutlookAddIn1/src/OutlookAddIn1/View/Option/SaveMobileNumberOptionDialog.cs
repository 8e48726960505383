using System;
using System.Windows.Forms;
using OutlookAddIn1.Sender;

namespace OutlookAddIn1.View.Option
{
    /// <summary>
    /// Asks whether a newly entered sender phone-number should be kept as the trusted number.
    /// Yes saves it to the registry (SenderMobilePhoneNumber) and closes with DialogResult.Yes;
    /// No closes with DialogResult.No and saves nothing.
    /// </summary>
    public class SaveMobileNumberOptionDialog : ChoiceDialog
    {
        private string mobileNumber;

        public SaveMobileNumberOptionDialog()
        {
            Button yesButton = AddButton(Properties.Text.yes, DialogResult.Yes);
            Button noButton = AddButton(Properties.Text.no, DialogResult.No);
            AcceptButton = yesButton;
            CancelButton = noButton;
            yesButton.Click += (sender, e) => SenderManager.SaveMobileNumberToRegistry(mobileNumber);
        }

        /// <summary>
        /// Sets the number the dialog asks about and returns this dialog.
        /// </summary>
        public SaveMobileNumberOptionDialog Create(string mobileNumber)
        {
            this.mobileNumber = mobileNumber;
            SetTexts(Properties.Text.senderMobileNumber, Properties.Text.saveMobileNumber + Environment.NewLine + Environment.NewLine + Properties.Text.newMobileNumber + ": " + mobileNumber);
            return this;
        }
    }
}
