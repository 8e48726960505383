using System.Windows.Forms;

namespace OutlookAddIn1.View.Saving
{
    /// <summary>
    /// Tells the user that the draft was saved without its attachments. The caller reads
    /// remindCheckbox afterwards to stop showing the message.
    /// </summary>
    public class CaldeDorSaveDialog : ChoiceDialog
    {
        public CheckBox remindCheckbox;

        public CaldeDorSaveDialog()
        {
            remindCheckbox = new CheckBox
            {
                Text = Properties.Text.seeSaveMessageAgain,
                AutoSize = true,
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 16)
            };
            AddContent(remindCheckbox);
            Button okButton = AddButton(Properties.Text.ok, DialogResult.OK);
            AcceptButton = okButton;
            CancelButton = okButton;
        }

        /// <summary>
        /// The window caption stays CaldeDor; the title is the heading.
        /// </summary>
        public CaldeDorSaveDialog Create(string title, string message)
        {
            SetTexts(title, message);
            Text = Properties.Text.caldeDor;
            return this;
        }
    }
}
