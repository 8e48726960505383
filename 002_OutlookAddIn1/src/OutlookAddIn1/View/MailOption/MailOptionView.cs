using OutlookAddIn1.NTA7516;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.View.MailOption
{
    /// <summary>
    /// Asks how a mail goes out when NTA 7516 is on: securely by the server (DEFAULT), as an
    /// encrypted message (SECURE) or as a mail whose attachments go through CaldeDor (NORMAL).
    /// OK keeps the choice in SendMailOption; closing the window keeps the earlier one.
    /// </summary>
    public class MailOptionView : Form
    {
        private readonly RadioButton defaultOption;
        private readonly RadioButton secureOption;
        private readonly RadioButton normalOption;

        public MailOptionView()
        {
            SuspendLayout();
            Text = Properties.Text.caldeDor;
            TableLayoutPanel layout = ChoiceDialog.MakeDialog(this);
            layout.MinimumSize = new Size(300, 0);

            defaultOption = NewOption(Properties.Text.sendSecure);
            secureOption = NewOption(Properties.Text.sendEncryptedButton);
            normalOption = NewOption(Properties.Text.sendWithCaldeDorLabel);
            var okButton = ChoiceDialog.NewButton(Properties.Text.ok);
            okButton.Anchor = AnchorStyles.Right;
            okButton.Margin = new Padding(0, 12, 0, 0);
            okButton.Click += OkButton_Click;

            layout.Controls.Add(defaultOption, 0, 0);
            layout.Controls.Add(secureOption, 0, 1);
            layout.Controls.Add(normalOption, 0, 2);
            layout.Controls.Add(okButton, 0, 3);
            AcceptButton = okButton;
            ResumeLayout();
        }

        public SendMailOption SendMailOption { get; private set; } = SendMailOption.DEFAULT;

        private static RadioButton NewOption(string text)
        {
            return new RadioButton
            {
                Text = text,
                AutoSize = true,
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 6)
            };
        }

        /// <summary>
        /// Each time the view opens it marks the option chosen last.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                defaultOption.Checked = SendMailOption == SendMailOption.DEFAULT;
                secureOption.Checked = SendMailOption == SendMailOption.SECURE;
                normalOption.Checked = SendMailOption == SendMailOption.NORMAL;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (secureOption.Checked)
            {
                SendMailOption = SendMailOption.SECURE;
            }
            else if (normalOption.Checked)
            {
                SendMailOption = SendMailOption.NORMAL;
            }
            else
            {
                SendMailOption = SendMailOption.DEFAULT;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
