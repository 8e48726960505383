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
    public class ErrorDialog : ChoiceDialog
    {
        private readonly ListBox wordList;

        public ErrorDialog()
        {
            wordList = new ListBox
            {
                Size = new Size(ContentWidth, 100),
                IntegralHeight = false,
                Visible = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            AddContent(wordList);
            Button okButton = AddButton(Properties.Text.ok, DialogResult.OK);
            AcceptButton = okButton;
            CancelButton = okButton;
        }

        /// <summary>
        /// Fills this dialog with a new title and message and empties the word list. The window
        /// caption stays CaldeDor.
        /// </summary>
        public ErrorDialog Create(string title, string message)
        {
            SetTexts(title, message);
            Text = Properties.Text.caldeDor;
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
