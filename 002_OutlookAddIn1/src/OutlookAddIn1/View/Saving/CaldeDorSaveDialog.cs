using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.View.Saving
{
    /// <summary>
    /// Tells the user that the draft was saved without its attachments. The caller reads
    /// remindCheckbox afterwards to stop showing the message.
    /// </summary>
    public class CaldeDorSaveDialog : Form
    {
        private const int ContentWidth = 420;

        public CheckBox remindCheckbox;

        private readonly Label titleLabel;
        private readonly Label messageLabel;

        public CaldeDorSaveDialog()
        {
            SuspendLayout();
            Text = Properties.Text.caldeDor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(16);

            titleLabel = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(ContentWidth, 0),
                Font = new Font(Font, FontStyle.Bold),
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            messageLabel = new Label
            {
                AutoSize = true,
                MinimumSize = new Size(ContentWidth, 0),
                MaximumSize = new Size(ContentWidth, 0),
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            remindCheckbox = new CheckBox
            {
                Text = Properties.Text.seeSaveMessageAgain,
                AutoSize = true,
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 16)
            };
            var okButton = new Button
            {
                Text = Properties.Text.ok,
                DialogResult = DialogResult.OK,
                AutoSize = true,
                MinimumSize = new Size(100, 30),
                Anchor = AnchorStyles.Right,
                Margin = new Padding(0)
            };

            var layout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                Location = new Point(Padding.Left, Padding.Top),
                Margin = new Padding(0)
            };
            layout.Controls.Add(titleLabel, 0, 0);
            layout.Controls.Add(messageLabel, 0, 1);
            layout.Controls.Add(remindCheckbox, 0, 2);
            layout.Controls.Add(okButton, 0, 3);
            Controls.Add(layout);
            AcceptButton = okButton;
            CancelButton = okButton;
            ResumeLayout();
        }

        public CaldeDorSaveDialog Create(string title, string message)
        {
            titleLabel.Text = title;
            messageLabel.Text = message;
            return this;
        }
    }
}
