namespace OutlookAddIn1 {
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.ApplicationManagement;
    using OutlookAddIn1.Attachment;
    using OutlookAddIn1.Mail;
    using OutlookAddIn1.MailActions;
    using OutlookAddIn1.NTA7516;
    using OutlookAddIn1.Properties;
    using OutlookAddIn1.Recipient;
    using OutlookAddIn1.RedemptionManagement;
    using OutlookAddIn1.Utilities;
    using Redemption;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class that handles the process of sending an mail item.
    /// </summary>
    public class NtaMailProcessorAsync {
        // for NTA purposes
        private string TransferId { get; set; }
        /// <summary>
        /// Stored only to be handed to the attachment processor; never read anywhere else in this
        /// class.
        /// </summary>
        private string ConversationId { get; set; }
        private CaldeDorMailItem FMailItem { get; set; }
        private List<TransferRecipient> TransferRecipients { get; set; }
        /// <summary>
        /// Stays null unless the mail actions contain SEND_NTA7516; SaveMail checks for null before
        /// saving it.
        /// </summary>
        private RDOMail SentItem { get; set; }
        /// <summary>
        /// These three fields hold a snapshot of the draft, taken before it is closed, so the copy
        /// in Drafts can still be found afterwards.
        /// </summary>
        private string MailItemBodyToRemove { get; set; }
        private string MailItemSubjectToRemove { get; set; }
        private string MailItemRecipientsToRemove { get; set; }

        /// <summary>
        /// Constructs and sets the NtaMailProcsessor properties.
        /// </summary>
        /// <param name="transferId"></param>
        /// <param name="fMailItem"></param>
        public NtaMailProcessorAsync(string transferId, CaldeDorMailItem fMailItem, string conversationId, List<TransferRecipient> transferRecipients) {
            this.TransferId = transferId;
            this.ConversationId = conversationId;
            this.FMailItem = fMailItem;
            this.TransferRecipients = transferRecipients;
        }

        /// <summary>
        /// Process the mail, which means uploading files, creating the sent item
        /// and then either sending the inline response or just saving the mail.
        /// </summary>
        public async void Process() {
            // The method is async void, so nothing can await it or catch from outside; every
            // failure must be handled here.
            try {
                //
                // Create sent item
                //

                if (this.FMailItem.mailActionManager.MailActions.Contains(MailAction.SEND_NTA7516))
                    this.SentItem = new SentMailCreator(FMailItem.MailItem, TransferRecipients, TransferId).CreateSentItem();

                //
                // Process and upload attachments
                //
                var attachmentProcessor = new NtaAttachmentProcessor(TransferId, ConversationId, FMailItem, FMailItem.AttachmentManager.RibbonFileNames, TransferRecipients);
                // The sent item is created before the upload, so a failed upload still leaves it
                // built but never saved.
                var result = await attachmentProcessor.Process();

                if (result.IsSuccess()) {
                    FMailItem.Sent = true;
                    var explorer = ApplicationManager.Instance.Application.ActiveExplorer();
                    // An inline response in the reading pane is sent through Redemption's
                    // SafeExplorer; otherwise the mail is only saved and its draft removed.
                    if (explorer.ActiveInlineResponse != null) {
                        var rSend = new SafeExplorer();
                        rSend.Item = explorer;
                        rSend.ActiveInlineResponseSend();
                    } else {
                        SaveMail();
                    }


                } else {
                    // An empty or null error message means no dialog is shown and the failure goes
                    // unnoticed by the user.
                    if (result.GetErrorMessage() != null && result.GetErrorMessage().Length > 0) {
                        FMailItem.ErrorDialog.Create(Text.error, result.GetErrorMessage())
                            .DialogShow();

                        FMailItem.ErrorDialog.Dispose();
                    }
                }
            } catch (System.Exception ex) {
                // Any exception, including one from creating the sent item, ends with the generic
                // "sending failed" dialog instead of a detailed one.
                EventLogger.LogError(ex.StackTrace + ex.Message, this.TransferId);

                FMailItem.ErrorDialog.Create(Text.error, Text.errorSendingFailed)
                    .DialogShow();

                FMailItem.ErrorDialog.Dispose();
            } finally {
                // Remove temporary files
                FileUtilities.CleanUpTempFiles();
                // Runs on every path, success or failure, so the per-mail download settings never
                // carry over to the next send.
                FMailItem.DownloadSettings.ResetUserSettings();
                FMailItem.BusySending = false;

                // This debug line is written from finally, so it is also logged when sending
                // failed.
                EventLogger.LogDebug("Successfully sent MailItem", "");
            }
        }

        /// <summary>
        /// Uses Redemption to just save the mail in the Sent Items folder. It will remove the
        /// original mail that's still in the drafts folder.
        /// </summary>
        private void SaveMail() {
            try {
                // Both conditions are needed: the sent copy only exists for SEND_NTA7516, and the
                // draft removal goes through Redemption.
                if (this.FMailItem.mailActionManager.MailActions.Contains(MailAction.SEND_NTA7516) && RedemptionManager.Instance.RedemptionInitialized) {
                    // Save the sent item in the Sent Items folder
                    if (SentItem != null) {
                        SentItem.Save();
                    }

                    // Prepare the original mail for removal
                    PrepareMailItemForRemoval(FMailItem.MailItem);

                    // Remove the original mail, if still in Draftsfolder
                    ((_MailItem)FMailItem.MailItem).Close(OlInspectorClose.olDiscard);
                    // The draft can still sit in Drafts after a discard, so it is looked up by
                    // content and deleted.
                    this.RemoveMailFromDrafts();
                } else {
                    EventLogger.LogError("Could not use Redemption to save mailitem in 'Sent Items'. Either Redemption was not loaded or the MailActions did not contain SEND_NTA7516", this.TransferId);
                }
            } catch (System.Exception ex) {
                // Only the message is logged, twice; no stack trace is kept here.
                EventLogger.LogError(ex.Message + ex.Message, this.TransferId);
            }

            // This runs again when called from Process, whose finally clause also cleans up
            // temporary files.
            FileUtilities.CleanUpTempFiles();
        }

        /// <summary>
        /// This method is used to maintain a references to the original mail which should be removed from the
        /// Drafts folder.
        /// </summary>
        /// <param name="mailItem">mailItem which will have its body, subject 
        /// and recpients saved for later retrieval</param>
        private void PrepareMailItemForRemoval(MailItem mailItem) {
            MailItemBodyToRemove = mailItem.HTMLBody;
            MailItemSubjectToRemove = mailItem.Subject;
            // Addresses are joined with no separator, so the text only serves as a comparison key
            // and is matched against one built the same way.
            MailItemRecipientsToRemove = "";

            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mailItem.Recipients) {
                MailItemRecipientsToRemove = MailItemRecipientsToRemove + recipient.Address;
            }
        }

        /// <summary>
        /// Searches for a specific MailItem in the Drafts folder based on BodyHtml, Subject and Recipients
        /// and deletes it.
        /// </summary>
        private void RemoveMailFromDrafts() {
            MailItem doubleMail = null;
            Folder drafts = ApplicationManager.Instance.Application.GetNamespace("MAPI").
                            GetDefaultFolder(OlDefaultFolders.olFolderDrafts) as Folder;

            // Only the first matching draft is deleted; an identical older draft could be matched
            // instead of this one.
            foreach (Object eMail in drafts.Items) {
                if (eMail is MailItem) {
                    MailItem mail = (MailItem)eMail;

                    if (this.IsMailItemEqual(mail)) {
                        doubleMail = mail;
                        break;
                    }
                }
            }

            if (doubleMail != null) {
                doubleMail.Delete();
            }
        }

        /// <summary>
        /// Determines wether the current MailItem has the same HTMLBody, subject and recpients.
        /// </summary>
        /// <param name="mail">The mailItem to check</param>
        /// <returns>True if the given mailItem is equal to the one to be removed from the drafts folder</returns>
        private bool IsMailItemEqual(MailItem mail) {
            var recipients = "";
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mail.Recipients) {
                recipients = recipients + recipient.Address;
            }

            // A draft without a body or subject compares as null.
            return string.Equals(mail.HTMLBody, this.MailItemBodyToRemove) && string.Equals(mail.Subject, this.MailItemSubjectToRemove) && recipients.Equals(this.MailItemRecipientsToRemove);
        }
    }
}
