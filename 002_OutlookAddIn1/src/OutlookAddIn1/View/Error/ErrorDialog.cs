using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.View.Error
{
    /// <summary>
    /// Modal error box: a title, a message, an optional list of words (for example the names of
    /// the files at fault) and OK. A draft keeps one instance and fills it again with Create for
    /// each error.
    /// </summary>
    public class ErrorDialog : Form
    {
        private const int ContentWidth = 420;

        private readonly Label titleLabel;
        private readonly Label messageLabel;
        private readonly ListBox wordList;

        public ErrorDialog()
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
            wordList = new ListBox
            {
                Size = new Size(ContentWidth, 100),
                IntegralHeight = false,
                Visible = false,
                Margin = new Padding(0, 0, 0, 10)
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
            layout.Controls.Add(wordList, 0, 2);
            layout.Controls.Add(okButton, 0, 3);
            Controls.Add(layout);
            AcceptButton = okButton;
            CancelButton = okButton;
            ResumeLayout();
        }

        /// <summary>
        /// Fills this dialog with a new title and message and empties the word list.
        /// </summary>
        public ErrorDialog Create(string title, string message)
        {
            titleLabel.Text = title;
            messageLabel.Text = message;
            wordList.Items.Clear();
            wordList.Visible = false;
            return this;
        }

        /// <summary>
        /// Adds the words under the message, one a line.
        /// </summary>
        public ErrorDialog AddWord(List<string> words)
        {
            foreach (string word in words)
            {
                wordList.Items.Add(word);
            }
            wordList.Visible = wordList.Items.Count > 0;
            return this;
        }

        /// <summary>
        /// Shows the dialog modally, on the thread that owns it when called from another thread.
        /// </summary>
        public void DialogShow()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => ShowDialog()));
            }
            else
            {
                ShowDialog();
            }
        }
    }
}
