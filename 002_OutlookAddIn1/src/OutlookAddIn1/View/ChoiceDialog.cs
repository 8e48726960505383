using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.View
{
    /// <summary>
    /// A small modal dialog: a heading, a message and a row of buttons, each of which closes the
    /// dialog with its own DialogResult. The option, registration, DLP, error and save dialogs
    /// build on it.
    /// </summary>
    public abstract class ChoiceDialog : Form
    {
        protected const int ContentWidth = 440;

        private readonly Label headingLabel;
        private readonly Label messageLabel;
        private readonly TableLayoutPanel layout;
        private readonly FlowLayoutPanel buttonPanel;

        protected ChoiceDialog()
        {
            SuspendLayout();
            layout = MakeDialog(this);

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
            buttonPanel = NewButtonRow();

            // Row 2 is left for the control AddContent puts between the message and the buttons.
            layout.Controls.Add(headingLabel, 0, 0);
            layout.Controls.Add(messageLabel, 0, 1);
            layout.Controls.Add(buttonPanel, 0, 3);
            ResumeLayout();
        }

        /// <summary>
        /// Makes the form a fixed dialog that stays on top, centred on the screen and as large as
        /// its content, and adds the one-column layout its rows go in, which it returns.
        /// </summary>
        internal static TableLayoutPanel MakeDialog(Form form)
        {
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.TopMost = true;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.Padding = new Padding(16);

            var layout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                Location = new Point(form.Padding.Left, form.Padding.Top),
                Margin = new Padding(0)
            };
            form.Controls.Add(layout);
            return layout;
        }

        /// <summary>
        /// A row of buttons, side by side, at the right of the dialog.
        /// </summary>
        internal static FlowLayoutPanel NewButtonRow()
        {
            return new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Anchor = AnchorStyles.Right,
                Margin = new Padding(0)
            };
        }

        internal static Button NewButton(string text)
        {
            return new Button
            {
                Text = text,
                AutoSize = true,
                MinimumSize = new Size(100, 30),
                UseMnemonic = false,
                Margin = new Padding(8, 0, 0, 0)
            };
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
        /// Puts a control (a list, a checkbox) between the message and the buttons.
        /// </summary>
        protected void AddContent(Control control)
        {
            layout.Controls.Add(control, 0, 2);
        }

        /// <summary>
        /// Adds a button to the right of the ones added before it.
        /// </summary>
        protected Button AddButton(string text, DialogResult result)
        {
            Button button = NewButton(text);
            button.DialogResult = result;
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
