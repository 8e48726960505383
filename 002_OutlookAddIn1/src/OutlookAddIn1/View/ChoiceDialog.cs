using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.View
{
    /// <summary>
    /// A small modal dialog: a heading, a message and a row of buttons, each of which closes the
    /// dialog with its own DialogResult. The option, registration and DLP dialogs build on it.
    /// </summary>
    public abstract class ChoiceDialog : Form
    {
        private const int ContentWidth = 440;

        private readonly Label headingLabel;
        private readonly Label messageLabel;
        private readonly FlowLayoutPanel buttonPanel;

        protected ChoiceDialog()
        {
            SuspendLayout();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(16);

            headingLabel = new Label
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
                Margin = new Padding(0, 0, 0, 16)
            };
            buttonPanel = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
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
            layout.Controls.Add(headingLabel, 0, 0);
            layout.Controls.Add(messageLabel, 0, 1);
            layout.Controls.Add(buttonPanel, 0, 2);
            Controls.Add(layout);
            ResumeLayout();
        }

        /// <summary>
        /// The title is both the window caption and the heading; an empty message hides the
        /// message line.
        /// </summary>
        protected void SetTexts(string title, string message)
        {
            Text = title;
            headingLabel.Text = title;
            messageLabel.Text = message;
            messageLabel.Visible = !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Adds a button to the right of the ones added before it.
        /// </summary>
        protected Button AddButton(string text, DialogResult result)
        {
            var button = new Button
            {
                Text = text,
                DialogResult = result,
                AutoSize = true,
                MinimumSize = new Size(100, 30),
                UseMnemonic = false,
                Margin = new Padding(8, 0, 0, 0)
            };
            buttonPanel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Adds a button as wide as the dialog whose text wraps over several lines, for texts that
        /// explain what pressing the button does.
        /// </summary>
        protected Button AddWideButton(string text, DialogResult result)
        {
            var button = new Button
            {
                Text = text,
                DialogResult = result,
                TextAlign = ContentAlignment.MiddleLeft,
                UseMnemonic = false,
                Margin = new Padding(0)
            };
            Size textSize = TextRenderer.MeasureText(text, button.Font, new Size(ContentWidth - 20, 0), TextFormatFlags.WordBreak);
            button.Size = new Size(ContentWidth, textSize.Height + 24);
            buttonPanel.Controls.Add(button);
            return button;
        }
    }
}
