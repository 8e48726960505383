namespace OutlookAddIn1.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using OutlookAddIn1.ApplicationManagement;
    using OutlookAddIn1.Dlp;
    using OutlookAddIn1.GeneratorFile;
    using OutlookAddIn1.Mail;
    using OutlookAddIn1.NTA7516;
    using OutlookAddIn1.Progress;
    using OutlookAddIn1.Properties;
    using OutlookAddIn1.Recipient;
    using OutlookAddIn1.Restore;
    using OutlookAddIn1.Sys;
    using OutlookAddIn1.UserRegistration;
    using OutlookAddIn1.Utilities;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Outlook's ItemSend for the add-in. It works out what CaldeDor does with an outgoing mail and
    /// runs the checks; then it lets Outlook send the mail as it is, stops the send, or cancels
    /// Outlook's send and sends the mail through CaldeDor.
    /// </summary>
    public static class ItemSendController
    {
        public static void Application_ItemSend(object Item, ref bool Cancel)
        {
            Outlook.MailItem mailItem = Item as Outlook.MailItem;
            if (mailItem == null)
            {
                return;
            }

            CaldeDorMailItem fMailItem = null;
            try
            {
                fMailItem = Ribbon.RetrieveCaldeDorMailItem(mailItem);

                // CaldeDor has processed this mail and now sends it; it goes as it is.
                if (fMailItem.Sent)
                {
                    fMailItem.BusySending = false;
                    return;
                }

                // The mail is on its way through CaldeDor already.
                if (fMailItem.BusySending)
                {
                    Cancel = true;
                    return;
                }

                fMailItem.BusySending = true;
                Cancel = Process(fMailItem);
            }
            catch (Exception exception)
            {
                EventLogger.LogError("The mail could not be sent: " + exception.Message + exception.StackTrace);
                Cancel = true;
                if (fMailItem != null)
                {
                    fMailItem.BusySending = false;
                    CaldeDor.ShowError(Text.error, Text.errorSendingFailed);
                }
            }
        }

        /// <summary>
        /// Returns true when Outlook's own send is cancelled: the send stops, or CaldeDor sends the
        /// mail. Each way out that does not hand the mail to CaldeDor clears BusySending; the
        /// checks that stop a send themselves tell the user and clear it.
        /// </summary>
        private static bool Process(CaldeDorMailItem fMailItem)
        {
            if (!ApplicationManager.Instance.CaldeDorLoaded)
            {
                ApplicationManager.Instance.CaldeDor?.LoadCaldeDorPlugin().Wait();
            }

            List<MailAction> mailActions = fMailItem.MailActionManager.MailActions;
            fMailItem.MailActionManager.ClearMailActions();
            if (PluginSettings.Instance.Nta7516Enabled)
            {
                if (fMailItem.MailOptionView.ShowDialog() != DialogResult.OK)
                {
                    return Stop(fMailItem);
                }
                MailActionQualifier.AddMailActionFromNTAMailOptionView(fMailItem);
            }
            else
            {
                MailActionQualifier.AddMailActions(fMailItem);
            }

            if (DlpRegistry.DlpCheckActions(fMailItem))
            {
                return true;
            }

            if (!NeedsTransfer(fMailItem) && Config.Instance.ForceSafeSend && fMailItem.SendSecureOptionDialog.ShowDialog() == DialogResult.OK)
            {
                SendSecure(fMailItem);
            }
            if (mailActions.Count == 0)
            {
                return SendAsItIs(fMailItem);
            }

            if (!APIManager.IsServerAvailable())
            {
                // Sending without CaldeDor (OK) is offered only where AllowFailedConnection is set.
                return fMailItem.NoConnectionDialog.ShowDialog() == DialogResult.OK ? SendAsItIs(fMailItem) : Stop(fMailItem);
            }
            if (NeedsTransfer(fMailItem) && !RegistrationLetsSendGoOn(fMailItem))
            {
                return Stop(fMailItem);
            }

            if (EmailActions.MailInviteActions(fMailItem) || EmailActions.CheckMailAttachments(fMailItem))
            {
                return true;
            }
            // A mail whose only action is its invite goes out as it is once the invite is registered.
            if (!NeedsTransfer(fMailItem))
            {
                return SendAsItIs(fMailItem);
            }

            List<TransferRecipient> recipients = GetTransferRecipients(fMailItem.MailItem);
            if (mailActions.Contains(MailAction.SEND_NTA7516))
            {
                Result<List<TransferRecipient>> compliancy = Task.Run(() => new NtaProcessor().UpdateRecipientsNtaCompliancy(recipients)).Result;
                if (compliancy.IsError())
                {
                    return ShowErrorAndStop(fMailItem, compliancy.GetErrorMessage());
                }
                recipients = compliancy.GetValue();
            }

            Result<List<TransferRecipient>> userInput = UserInputManager.ValidatePasswordForm(recipients, mailActions, fMailItem);
            if (userInput.IsError())
            {
                return ShowErrorAndStop(fMailItem, userInput.GetErrorMessage());
            }
            recipients = userInput.GetValue();

            // When no transfer id can be made, Generator has told the user.
            string transferId = Generator.GenerateTransferId(fMailItem);
            if (string.IsNullOrEmpty(transferId))
            {
                return Stop(fMailItem);
            }

            if (PluginSettings.Instance.RestoreOriginalMail || Config.Instance.RestoreOriginalMail)
            {
                MailRestoreManager.SaveMailItemForRestore(transferId, fMailItem, fMailItem.AttachmentManager.RibbonFileNames, mailActions.Contains(MailAction.ENCRYPT));
            }

            string conversationId = fMailItem.MailItem.ConversationID;
            if (mailActions.Count == 1 && mailActions.Contains(MailAction.SEND_NTA7516))
            {
                new NtaMailProcessorAsync(transferId, fMailItem, conversationId, recipients).Process();
            }
            else
            {
                SendThroughCaldeDor(transferId, conversationId, fMailItem, recipients);
            }
            return true;
        }

        /// <summary>
        /// True when the mail needs CaldeDor for more than registering its invite.
        /// </summary>
        private static bool NeedsTransfer(CaldeDorMailItem fMailItem)
        {
            return fMailItem.MailActionManager.MailActions.Exists(mailAction => mailAction != MailAction.INVITE);
        }

        /// <summary>
        /// "Send secure": the attachments go through CaldeDor, or, when the mail has none that can,
        /// the message goes encrypted.
        /// </summary>
        private static void SendSecure(CaldeDorMailItem fMailItem)
        {
            fMailItem.SendWithCaldeDor = true;
            MailActionQualifier.AddMailActions(fMailItem);
            if (!NeedsTransfer(fMailItem))
            {
                fMailItem.SendEncrypted = true;
                MailActionQualifier.AddMailActions(fMailItem);
            }
        }

        /// <summary>
        /// Where the server requires or offers user registration and the sender has no user API
        /// key, the matching dialog is shown. Only a required registration that the user does not
        /// go on with stops the send; the mail is then kept in the drafts folder.
        /// </summary>
        private static bool RegistrationLetsSendGoOn(CaldeDorMailItem fMailItem)
        {
            if (!PluginSettings.Instance.RegistrationSettingPresent
                || UserRegistrationController.GetUserApiKeyForSender(Sender.Sender.Instance.GetEmailAddres()) != null)
            {
                return true;
            }

            if (!PluginSettings.Instance.RegistrationMandatory)
            {
                fMailItem.UserRegistrationRegisterOptionalDialog.ShowDialog();
                return true;
            }

            if (fMailItem.UserRegistrationRegisterDialog.ShowDialog() == DialogResult.OK)
            {
                return true;
            }
            fMailItem.UserRegistrationSaveConceptDialog.ShowDialog();
            fMailItem.MailItem.Save();
            return false;
        }

        private static List<TransferRecipient> GetTransferRecipients(Outlook.MailItem mailItem)
        {
            var transferRecipients = new List<TransferRecipient>();
            foreach (Outlook.Recipient recipient in mailItem.Recipients)
            {
                transferRecipients.Add(new TransferRecipient(MailUtil.GetRecipientSMTPAddress(recipient) ?? recipient.Address)
                {
                    Name = recipient.Name,
                    IsReceiver = recipient.Type == (int)Outlook.OlMailRecipientType.olTo,
                    IsCc = recipient.Type == (int)Outlook.OlMailRecipientType.olCC,
                    IsBcc = recipient.Type == (int)Outlook.OlMailRecipientType.olBCC
                });
            }
            return transferRecipients;
        }

        /// <summary>
        /// Shows the progress view and runs the send. When the mail has not gone out at the end,
        /// BusySending is cleared so the user can send again.
        /// </summary>
        private static async void SendThroughCaldeDor(string transferId, string conversationId, CaldeDorMailItem fMailItem, List<TransferRecipient> recipients)
        {
            try
            {
                ProgressView progressView = fMailItem.ProgressView;
                var progressReporter = new ProgressReporter(progressView);
                progressView.Show();
                await new MailProcessorAsync(transferId, conversationId, fMailItem, recipients, fMailItem.MailActionManager.MailActions, progressReporter, progressReporter).Process();
            }
            catch (Exception exception)
            {
                EventLogger.LogError("Sending through CaldeDor failed: " + exception.Message + exception.StackTrace, transferId);
                CaldeDor.ShowError(Text.error, Text.errorSendingFailed);
            }
            finally
            {
                if (!fMailItem.Sent)
                {
                    fMailItem.BusySending = false;
                }
            }
        }

        private static bool Stop(CaldeDorMailItem fMailItem)
        {
            fMailItem.BusySending = false;
            return true;
        }

        private static bool SendAsItIs(CaldeDorMailItem fMailItem)
        {
            fMailItem.BusySending = false;
            return false;
        }

        /// <summary>
        /// An empty message means the user has stopped the send, so there is nothing to tell.
        /// </summary>
        private static bool ShowErrorAndStop(CaldeDorMailItem fMailItem, string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                CaldeDor.ShowError(Text.error, message);
            }
            return Stop(fMailItem);
        }
    }
}
