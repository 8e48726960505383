/*
 * Builds a copy of an outgoing Outlook message in the Sent Items folder through Redemption. The
 * copy is marked as sent and carries the same recipients, subject, HTML body and attachments. The
 * constructor captures the Outlook item, the recipient list and a transfer id used in log entries.
 * CreateSentItem does the work, and AddRecipients places each recipient in To, CC or BCC.
 * Attachments reach the copy through a temporary folder on disk, which is deleted afterwards
 * whether or not creation succeeded. The returned item is not saved here.
 */
using System;
using System.Collections.Generic;
using OutlookAddIn1.RedemptionManagement;
using Redemption;
using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.Utilities;

using Outlook = Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Restore;
using System.IO;

namespace OutlookAddIn1.NTA7516
{
    public class SentMailCreator
    {
        private readonly Outlook.MailItem mailItem;
        private readonly List<TransferRecipient> transferRecipients;
        private readonly string transferId;

        public SentMailCreator(Outlook.MailItem mailItem, List<TransferRecipient> transferRecipients, string transferId)
        {
            this.mailItem = mailItem;
            this.transferRecipients = transferRecipients;
            this.transferId = transferId;
        }

        /// <summary>
        /// Returns null when Redemption is not initialized or when an exception is raised.
        /// </summary>
        public RDOMail CreateSentItem()
        {
            EventLogger.LogDebug("Creating sent item: ", "");
            RDOMail msg = null;
            if (RedemptionManager.Instance.RedemptionInitialized)
            {
                try
                {
                    msg = RedemptionManager.Instance.session.GetRDOObjectFromOutlookObject(mailItem);
                    // Points the Redemption session at Outlook's own MAPI session, so the Sent
                    // Items folder used belongs to the running Outlook profile.
                    RedemptionManager.Instance.session.MAPIOBJECT = ApplicationManager.Instance.Application.Session.MAPIOBJECT;
                    // Creates a new standard mail item. Sent is set at once, while the item is
                    // still unsaved, because MAPI accepts that flag only before the first save.
                    msg = RedemptionManager.Instance.session.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail).Items.Add("IPM.Note");
                    msg.Sent = true;
                    msg = AddRecipients(msg);
                    // Both sender fields are set to the current session user, whoever sent the
                    // original item.
                    msg.Sender = RedemptionManager.Instance.session.CurrentUser;
                    msg.SentOnBehalfOf = RedemptionManager.Instance.session.CurrentUser;
                    msg.Subject = this.mailItem.Subject;
                    msg.HTMLBody = this.mailItem.HTMLBody;
                    // Both timestamps record the moment the copy is created, not the original send
                    // time.
                    msg.SentOn = DateTime.Now;
                    msg.ReceivedTime = DateTime.Now;
                    //Initialize temporary folder.
                    if (!Directory.Exists(FileLocations.FC_TEMP_FOLDER_SENT_ITEM_COPY))
                    {
                        Directory.CreateDirectory(FileLocations.FC_TEMP_FOLDER_SENT_ITEM_COPY);
                    }
                    //Attachment restore.

                    EventLogger.LogInfo("Trying to save attachments for e-mail with transferID " + transferId + " for restore.", "");
                    //Save the message.
                    mailItem.SaveAs(FileLocations.FC_TEMP_FOLDER_SENT_ITEM_COPY + "CaldeDor_message_copy.msg", Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSG);
                    //Save all of the attachments.
                    foreach (Outlook.Attachment currAttachment in mailItem.Attachments)
                    {
                        // Each attachment is written to the temp folder under its file name and
                        // then added by value with its display name, so the copy holds the file
                        // data itself rather than a link to the temp file.
                        string currentSavedAttachment = FileLocations.FC_TEMP_FOLDER_SENT_ITEM_COPY + currAttachment.FileName;
                        currAttachment.SaveAsFile(currentSavedAttachment);
                        RDOAttachment redemptionAttachment = msg.Attachments.Add(currentSavedAttachment, rdoAttachmentType.olByValue, Type.Missing, currAttachment.DisplayName);
                        // Copies the attachment content ID so inline images referenced from
                        // HTMLBody still resolve in the copy. An attachment that is not inline has
                        // no content ID.
                        string contentIdValue = null;
                        try
                        {
                            // Reading a property the attachment does not have throws COMException.
                            // The empty catch leaves contentIdValue null, so the attachment is
                            // still copied, just without a content ID.
                            contentIdValue = (string)currAttachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                        }
                        if (!string.IsNullOrEmpty(contentIdValue))
                        {
                            redemptionAttachment["http://schemas.microsoft.com/mapi/proptag/0x3712001F"] = contentIdValue;
                        }
                    }
                    EventLogger.LogDebug("Initialised sent item.","");
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(ex.StackTrace + ex.Message, transferId);
                    // A partly filled item is not handed on to be saved.
                    msg = null;
                }
                finally
                {
                    // Runs after both success and failure, so the saved message copy and
                    // attachment files do not stay on disk; the next call creates the folder
                    // again.
                    FileUtilities.RecursiveDelete(new DirectoryInfo(FileLocations.FC_TEMP_FOLDER_SENT_ITEM_COPY));
                }
            }
            else
            {
                EventLogger.LogError("Failed to create sent mail item: redemption not initialized.","");
            }
            return msg;
        }

        /// <summary>
        /// Adds each transfer recipient by SMTP address and uses that address as the display name
        /// too. IsReceiver takes precedence over IsCc, and a recipient with neither flag goes to
        /// BCC. Returns the same item it was given.
        /// </summary>
        private RDOMail AddRecipients(RDOMail msg)
        {
            foreach (TransferRecipient transferRecipient in transferRecipients)
            {
                rdoMailRecipientType recipientType;
                if (transferRecipient.IsReceiver)
                {
                    recipientType = rdoMailRecipientType.olTo;
                }
                else if (transferRecipient.IsCc)
                {
                    recipientType = rdoMailRecipientType.olCC;
                }
                else
                {
                    recipientType = rdoMailRecipientType.olBCC;

                }
                msg.Recipients.AddEx(transferRecipient.MailAddress, transferRecipient.MailAddress, "SMTP", recipientType);
            }
            return msg;
        }

    }
}
