using OutlookAddIn1.Mail;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.View;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1
{
    /// <summary>
    /// Asks the mobile number of each recipient for SMS authentication. It shows the draft's
    /// ContactManager.ContactControls, made afresh for each send and disposed with the view; the
    /// rows keep the numbers entered, so GetUpdatedRecipients still answers after the view is
    /// disposed or from a new view of the same draft.
    /// </summary>
    public class RecipientsView : Form
    {
        private const int ContentWidth = 480;
        private const int MaxRowsHeight = 200;

        private readonly CaldeDorMailItem mailItem;
        private readonly Panel rowsPanel;
        private readonly Label errorLabel;
        private readonly contactRow senderRow;

        public RecipientsView(CaldeDorMailItem mailItem)
        {
            this.mailItem = mailItem;

            SuspendLayout();
            Text = Properties.Text.mobileAuthentication;
            TableLayoutPanel layout = ChoiceDialog.MakeDialog(this);

            var introLabel = new Label
            {
                Text = Properties.Text.pleaseEnterMobileNrText,
                AutoSize = true,
                MaximumSize = new Size(ContentWidth, 0),
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            rowsPanel = new Panel
            {
                AutoScroll = true,
                Width = ContentWidth,
                Margin = new Padding(0, 0, 0, 10)
            };
            errorLabel = new Label
            {
                Text = Properties.Text.msisdnWrong,
                AutoSize = true,
                MaximumSize = new Size(ContentWidth, 0),
                ForeColor = Color.Firebrick,
                UseMnemonic = false,
                Visible = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            var senderLabel = new Label
            {
                Text = Properties.Text.senderMobileNumber,
                AutoSize = true,
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 4)
            };
            senderRow = new contactRow(Sender.Sender.Instance.GetEmailAddres(), Sender.Sender.Instance.GetMobilePhoneNumber())
            {
                Width = ContentWidth,
                Margin = new Padding(0, 0, 0, 10)
            };
            var buttonPanel = ChoiceDialog.NewButtonRow();
            var cancelButton = ChoiceDialog.NewButton(Properties.Text.cancel);
            cancelButton.DialogResult = DialogResult.Cancel;
            var okButton = ChoiceDialog.NewButton(Properties.Text.ok);
            okButton.Click += OkButton_Click;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);

            layout.Controls.Add(introLabel, 0, 0);
            layout.Controls.Add(rowsPanel, 0, 1);
            layout.Controls.Add(errorLabel, 0, 2);
            layout.Controls.Add(senderLabel, 0, 3);
            layout.Controls.Add(senderRow, 0, 4);
            layout.Controls.Add(buttonPanel, 0, 5);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ResumeLayout();
        }

        public bool IsCancelled()
        {
            return DialogResult != DialogResult.OK;
        }

        /// <summary>
        /// Gives each recipient the number entered in its row; a recipient without a row keeps
        /// its number.
        /// </summary>
        public List<TransferRecipient> GetUpdatedRecipients(List<TransferRecipient> recipients)
        {
            foreach (TransferRecipient recipient in recipients)
            {
                foreach (contactRow row in mailItem.ContactManager.ContactControls)
                {
                    if (row.mailAddress.Equals(recipient.MailAddress))
                    {
                        recipient.MobileNumber = row.MobileNumber.Trim();
                    }
                }
            }
            return recipients;
        }

        /// <summary>
        /// Each time the view opens it shows the draft's current rows, at the places their maker
        /// gave them; the list scrolls when there are more than fit.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                errorLabel.Visible = false;
                rowsPanel.Controls.Clear();
                int bottom = 0;
                foreach (contactRow row in mailItem.ContactManager.ContactControls)
                {
                    row.Width = ContentWidth - SystemInformation.VerticalScrollBarWidth - 4;
                    rowsPanel.Controls.Add(row);
                    bottom = Math.Max(bottom, row.Bottom);
                }
                rowsPanel.Height = Math.Min(bottom, MaxRowsHeight);
            }
            base.OnVisibleChanged(e);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            foreach (contactRow row in mailItem.ContactManager.ContactControls)
            {
                if (string.IsNullOrWhiteSpace(row.MobileNumber))
                {
                    errorLabel.Visible = true;
                    return;
                }
            }
            // A sender number other than the saved one may be kept as the trusted number.
            string senderNumber = senderRow.MobileNumber.Trim();
            if (senderNumber.Length > 0 && senderNumber != Sender.Sender.Instance.GetMobilePhoneNumber())
            {
                mailItem.SaveMobileNumberOptionDialog.Create(senderNumber).ShowDialog(this);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
