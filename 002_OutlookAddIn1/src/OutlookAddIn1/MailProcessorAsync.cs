using Redemption;
using OutlookAddIn1.Attachment;
using OutlookAddIn1.Mail;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.NTA7516;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.Restore;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.View.Error;
using OutlookAddIn1.Progress;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.RedemptionManagement;

namespace OutlookAddIn1
{
    /**
     * Main class to process mail item.
     */
    public class MailProcessorAsync
    {
        // Properties and fields.
        private Outlook.Explorer explorer;
        private string TransferId { get; set; }
        private string ConversationId { get; set; }

        // The current mail item to process.
        private CaldeDorMailItem FMailItem { get; set; }

        // Recipients that are in the To, CC and BCC fields.
        private List<TransferRecipient> TransferRecipients { get; set; }

        private List<MailAction> MailActions { get;  set; }
        private ProgressReporter ProgressReporter { get; set; }
        private IProgress<ProgressModel> Progress { get; set; }


        Redemption.RDOMail SentItem { get; set; }

        private AttachmentProcessor AttachmentProcessor { get; set; }

        /**
         * Constructs the MailProcessor object with required params.
         * 
         * @transferId Desired transferId to be used.
         * @fMailItem The mail item to process.
         */
        public MailProcessorAsync(string transferId, string conversationId, CaldeDorMailItem fMailItem, List<TransferRecipient> transferRecipients,
            List<MailAction> mailActions, ProgressReporter progressReporter, IProgress<ProgressModel> progress)
        {
            TransferId = transferId;
            ConversationId = conversationId;
            FMailItem = fMailItem;
            TransferRecipients = transferRecipients;
            MailActions = mailActions;
            ProgressReporter = progressReporter;
            Progress = progress;
        }

        /**
         * Handles all mail sending. This includes:
         *  - Sending the attachments to the API.
         *  - Modifying the HTML to contain the correct link(s).
         *  - Removing current attachments.
         */
        public async Task Process()
        {
            EventLogger.LogInfo("Processing mail item","");
             try
            {
                LinkUtil.Instance.GenerateCaldeDorLink(PluginSettings.Instance.HostName, TransferId, TransferRecipients);
                EventLogger.LogInfo("CaldeDor link has been generated successfully for transfer: " + TransferId, TransferId);
            

                // Forward the fMailItem to the AttachmentProcessor.
                AttachmentProcessor = new AttachmentProcessor(TransferId, ConversationId,
                    FMailItem, FMailItem.AttachmentManager.RibbonFileNames, TransferRecipients, ProgressReporter, Progress);

                // Wait for results on the Process.
                Result<TransferModel> result = await AttachmentProcessor.Process();
                // Checked again after the upload so that a cancel during the upload stops here,
                // before any attachment is removed or the body changed.
                ProgressReporter.GetCancellationToken().ThrowIfCancellationRequested();

                if (result.IsSuccess())
                {
                    // Log that the upload was successfull.
                    EventLogger.LogInfo("Attachments have been processed succesfully. Response from server: " + result.IsSuccess().ToString() + " for transfer: " + TransferId, TransferId);

                    // Clear the attachment list.
                    RemoveAttachments();

                    // Update the mail content with the corresponding CaldeDor link.
                    await ContentEditor.EditMailContentAsync(result, FMailItem);

                    // Short pause after the content edit before the progress view is hidden and
                    // sending begins.
                    await Task.Delay(2000);
                    // Notify the observers that the Email has been sent.
                    Progress.Report(ProgressModel.Hide());
                    // This is the last cancel point; once sending has started there is no way
                    // back.
                    ProgressReporter.GetCancellationToken().ThrowIfCancellationRequested();
                    try
                    {
                        // Setting Sent before either send path starts marks the item as handled by
                        // this processor.
                        FMailItem.Sent = true;
                        // The explorer is captured here, on the calling thread, because both send
                        // paths later read it to decide whether the item is an inline response.
                        explorer = ApplicationManager.Instance.Application.ActiveExplorer();
                        // The server sends the message only when the item asks for NTA 7516 and
                        // Redemption is initialized; if either is missing, the item falls back to
                        // a normal client send even when NTA 7516 was requested.
                        if(FMailItem.MailActionManager != null && FMailItem.MailActionManager.MailActions.Contains(MailAction.SEND_NTA7516) && RedemptionManager.Instance.RedemptionInitialized)
                        {
                            EventLogger.LogDebug("Trying to save 'Sent Item' with redemption. The email will be sent by the server.",TransferId);
                            SentMailCreator sentMailCreator = new SentMailCreator(FMailItem.MailItem, TransferRecipients, TransferId);
                            // The local sent copy is made and saved before the server send starts,
                            // so it exists even if that send later fails; a null result just skips
                            // the save.
                            SentItem = sentMailCreator.CreateSentItem();
                            if (SentItem != null)
                            {
                                SentItem.Save();
                                EventLogger.LogDebug("Saved 'Sent Item' with redemption.", TransferId);
                            }                         
                            // The server-send path runs on its own STA thread so the interop calls
                            // inside it have a single-threaded apartment; the thread waits for the
                            // upload, so what follows it runs on this thread too.
                            Thread sendMailThread = new Thread(SendMailNTA);
                            sendMailThread.SetApartmentState(ApartmentState.STA);
                            sendMailThread.Start();
                        }
                        else
                        {
                            // The client send also runs on a new STA thread, so Process returns
                            // before the message is actually sent; a failure there is shown to the
                            // user from that thread.
                            Thread sendMailThread = new Thread(Send);
                            sendMailThread.SetApartmentState(ApartmentState.STA);
                            sendMailThread.Start();
                        }
                        // Clears the intercepted attachment state for the next message; it runs
                        // right after the send thread is started, not after it finishes.
                        FMailItem.AttachmentManager.ResetInterceptedAttachments();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("Exception occurred in mailprocessor. " + ex.Message + ex.StackTrace, TransferId);
                        ErrorDialog errorDialog = FMailItem.ErrorDialog.Create(Text.error, Text.errorSendingFailed);
                        errorDialog.DialogShow();
                        errorDialog.Dispose();
                    }
                    finally
                    {
                        // Download settings are reset whether or not starting the send threw.
                        FMailItem.DownloadSettings.ResetUserSettings();
                    }
                }
                else
                {
                    // A failed transfer drops the stored restore copy only when restoring is
                    // enabled by either setting.
                    if (PluginSettings.Instance.RestoreOriginalMail || Config.Instance.RestoreOriginalMail)
                    {
                        MailRestoreManager.RemoveRestoreItem(TransferId);
                    }
                    // The dialog is shown only for a non-empty server message; otherwise the
                    // failure is silent apart from hiding the progress.
                    if (result.GetErrorMessage() != null && result.GetErrorMessage().Length > 0)
                    {
                        ErrorDialog errorDialog = FMailItem.ErrorDialog.Create(Text.error, result.GetErrorMessage());
                        errorDialog.DialogShow();
                        errorDialog.Dispose();
                    }
                    // Notify the observers that the Email has not been sent, therfore the progress must be hidden.
                    Progress.Report(ProgressModel.Hide());
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a cancellation from the token checks, ends here: the
                // restore copy is dropped and a generic send-failure dialog is shown.
                EventLogger.LogError("Exception occurred at mailprocessor line 126" + ex.StackTrace + ex.Message, TransferId);
                if (PluginSettings.Instance.RestoreOriginalMail || Config.Instance.RestoreOriginalMail)
                {
                    MailRestoreManager.RemoveRestoreItem(TransferId);
                }
                Progress.Report(ProgressModel.Hide());
                ErrorDialog errorDialog = FMailItem.ErrorDialog.Create(Text.error, Text.errorSendingFailed);
                errorDialog.DialogShow();
                errorDialog.Dispose();
            }
        }

        private void SendMailNTA()
        {
            try
            {
                NtaAttachmentProcessor ntaAttachmentProcessor = new NtaAttachmentProcessor(TransferId, ConversationId, FMailItem, FMailItem.AttachmentManager.RibbonFileNames, TransferRecipients);
                Sys.Result<string> ntaResult = ntaAttachmentProcessor.Process().GetAwaiter().GetResult();

                if (ntaResult.IsSuccess())
                {
                    // When the message is an inline response it is deleted on a separate STA
                    // thread instead of being closed as an inspector; otherwise the inspector is
                    // closed with its changes discarded, since the server has already sent the
                    // message.
                    if (FMailItem is InlineMailItemWrapper && explorer != null && explorer.ActiveInlineResponse != null)
                    {
                        EventLogger.LogDebug("MailItem is Inline Response, since MailItem is sent through NTA, close and remove this InlineMailItem", "");
                        Thread closeResponseThread = new Thread(() => 
                        {
                            FMailItem.MailItem.Delete();                     
                        });
                        closeResponseThread.SetApartmentState(ApartmentState.STA);
                        closeResponseThread.Start();
                    }
                    else
                    {
                        ((Outlook._MailItem)FMailItem.MailItem).Close(Outlook.OlInspectorClose.olDiscard);
                    }

                    // Texts and temp files are cleaned up only on success or exception; on a
                    // server error result they are kept and only the dialog is shown.
                    PluginSettings.Instance.ResetMailTexts();
                    FileUtilities.CleanUpTempFiles();
                }
                else
                {
                    ErrorDialog errorDialog = FMailItem.ErrorDialog.Create(Text.error, ntaResult.GetErrorMessage());
                    errorDialog.DialogShow();
                    errorDialog.Dispose();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Could not save RDO MailItem and close original mail, because an exception occurred." + ex.Message + ex.StackTrace, TransferId);
                ErrorDialog errorDialog = FMailItem.ErrorDialog.Create(Text.error, Text.errorSendingFailed);
                errorDialog.DialogShow();
                errorDialog.Dispose();
                PluginSettings.Instance.ResetMailTexts();
                FileUtilities.CleanUpTempFiles();
            }
        }

        private void Send()
        {
            try
            {
                // Inline responses are sent through the Redemption SafeExplorer, not through
                // MailItem.Send; a mail in its own window is sent itself, whatever reply is open
                // in the reading pane.
                if (FMailItem is InlineMailItemWrapper && explorer != null && explorer.ActiveInlineResponse != null)
                {
                    EventLogger.LogDebug("MailItem is Inline Response", "");
                    SafeExplorer sfExpl = RedemptionLoader.new_SafeExplorer();
                    sfExpl.Item = explorer;
                    sfExpl.ActiveInlineResponseSend();
                    EventLogger.LogInfo("Inline response sent.", "");
                }
                else
                {
                    EventLogger.LogDebug("Trying to Send Email Message", "");
                    SendMail();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("An exception occurred while sending message: " + ex.Message + ex.StackTrace, "");
            }

            // Cleanup runs after either branch, even if sending threw.
            PluginSettings.Instance.ResetMailTexts();
            FileUtilities.CleanUpTempFiles();
        }

        /**
         * Remove the current attachemnts from the email.
         */
        private void RemoveAttachments()
        {
            try
            {
                // Using S/MIME Encryption, check if adjusted.
                if (MailActions.Contains(MailAction.ENCRYPT))
                {
                    // Remove the attachment if encrypt (s/mime) is being used.
                    for (int j = FMailItem.MailItem.Attachments.Count; j >= 1; j--)
                    {
                        FMailItem.MailItem.Attachments[j].Delete();
                    }
                }
                else
                {
                    // Let the API handle emails that are not using S/MIME.
                    // Remove the attachment.
                    for (int i = FMailItem.MailItem.Attachments.Count; i >= 1; i--)
                    {
                        // Check if attachment was an Inline image.
                        if (!MailUtil.IsInDefaultSkipList(FMailItem.MailItem.HTMLBody, FMailItem.MailItem.Attachments[i]))
                        {
                            // Attachment is no inline image, delete it.
                            FMailItem.MailItem.Attachments[i].Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here stops the send, so the mail does not go with its attachments
                // beside the link.
                EventLogger.LogError("Exception at mailprocessor line 169. " + ex.Message + ex.StackTrace, "");
                throw;
            }
            EventLogger.LogDebug("SuccessFully removed Attachments", "");
        }
        private void SendMail()
        {
            EventLogger.LogList<MailAction>("The following MailActions are associated with this message: ", FMailItem.MailActionManager.MailActions);
            foreach (MailAction mailAction in FMailItem.MailActionManager.MailActions)
            {
                EventLogger.LogDebug("The following MailActions is associated with this message: " + mailAction.ToString(), "");
            }
            EventLogger.LogDebug("Trying to send email message.",TransferId);
            try
            {
                // When the item is null nothing is sent and only a debug line is logged.
                if (FMailItem != null && FMailItem.MailItem != null)
                {
                    FMailItem.MailItem.Send();
                    EventLogger.LogDebug("MailItem is sent.", TransferId);
                    EventLogger.LogDebug("SuccessFully sent mailItem Attachments", TransferId);
                }
                else
                {
                    EventLogger.LogDebug("CaldeDorMailItem is null while sending.", TransferId);
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Could not send MailItem: " + ex.Message + ex.StackTrace, "");
                // Possible fix is resolving recipients.
                try
                {
                    // One retry is made after the recipients are rebuilt; a second failure is shown
                    // to the user.
                    RenewRecipients(FMailItem.MailItem);
                    EventLogger.LogDebug("Trying to re-send mailitem", "");
                    FMailItem.MailItem.Send();
                }
                catch (Exception resendEx)
                {
                    EventLogger.LogError("Tried to re-send MailItem, but failed: " + resendEx.Message + resendEx.StackTrace, "");
                    ErrorDialog errorDialog = FMailItem.ErrorDialog.Create(Text.error, Text.errorSendingFailed);
                    errorDialog.DialogShow();
                    errorDialog.Dispose();
                }
            }
            FileUtilities.CleanUpTempFiles();
        }

        private void RenewRecipients(Outlook.MailItem mailItem)
        {
            EventLogger.LogDebug("Renewing recipients", "");
            List<KeyValuePair<string, int>> recipients = new List<KeyValuePair<string, int>>();
            // Deleted from the last one back, so no recipient is skipped; each is resolved again by
            // address and put back in its own To, CC or BCC field.
            for (int i = mailItem.Recipients.Count; i >= 1; i--)
            {
                Microsoft.Office.Interop.Outlook.Recipient recipient = mailItem.Recipients[i];
                recipients.Insert(0, new KeyValuePair<string, int>(recipient.Address, recipient.Type));
                recipient.Delete();
            }
            foreach (KeyValuePair<string, int> recipient in recipients)
            {
                mailItem.Recipients.Add(recipient.Key).Type = recipient.Value;
            }
            EventLogger.LogDebug("Successfully renewed recipients", "");
        }
    } // End class MailProcessorAsync.
} // End namespace OutlookAddIn1.
