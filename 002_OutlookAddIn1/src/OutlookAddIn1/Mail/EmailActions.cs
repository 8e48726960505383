/*
 * Runs the checks and edits that happen around sending a CaldeDor mail: registering an invite,
 * refusing attachments of zero bytes, adding the invite link to the body, and handling a sent item
 * added to Sent Items that carries a restore marker. The two public checks return true when the
 * send must stop. In that case they have already shown an error and cleared BusySending on the
 * wrapper. The static richText flag ties the attachment scan to CheckMailAttachments: the scan
 * sets it, and the check reports it and clears it.
 */
namespace OutlookAddIn1.Mail
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.Attachment;
    using OutlookAddIn1.Controller;
    using OutlookAddIn1.Error;
    using OutlookAddIn1.Invite;
    using OutlookAddIn1.Progress;
    using OutlookAddIn1.Recipient;
    using OutlookAddIn1.Restore;
    using OutlookAddIn1.Sys;
    using OutlookAddIn1.Utilities;
    using OutlookAddIn1.View.Error;
    using Properties;
    using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
    using Timer = System.Windows.Forms.Timer;

    public class EmailActions
    {
        /// <summary>
        /// Static, so the flag is shared across all mails. Every path through CheckMailAttachments
        /// that finds it set also clears it.
        /// </summary>
        private static bool richText; 
        /// <summary>
        /// Returns false when the mail has no INVITE action or the invite succeeded. It returns
        /// true only after an invite error has been shown.
        /// </summary>
        public static bool MailInviteActions(CaldeDorMailItem fmail)
        {
            if (fmail.MailActionManager.MailActions.Contains(MailAction.INVITE))
            {
                Result<string> inviteResult = Process(fmail.MailItem, fmail.InviteId);
                if (inviteResult.IsError())
                {
                    fmail.ErrorDialog.Create(Text.error, inviteResult.GetErrorMessage()).DialogShow();
                    fmail.BusySending = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the zero-size scan only for mails with a SEND_ATTACHMENTS action. Zero-size files
        /// are reported before the rich-text problem, and only one error is shown per call.
        /// </summary>
        public static bool CheckMailAttachments(CaldeDorMailItem fMailItem)
        {
            if (fMailItem.MailActionManager.MailActions.Contains(MailAction.SEND_ATTACHMENTS))
            {
                EventLogger.LogInfo("MailItem contains SEND_ATTACHMENT action.", string.Empty);
                List<string> filesWith0Size = AttachmentsContain0kbFile(fMailItem);
                if (filesWith0Size.Count > 0)
                {
                    // The rich-text flag of this scan is dropped too, so it does not stop the next mail.
                    richText = false;
                    ErrorHelper.Show0KbError(filesWith0Size);
                    fMailItem.BusySending = false;
                    return true;
                }
            }
            // The scan sets this when reading an attachment's FileName throws a COMException. That
            // case is reported with the RichTextBodyFormat message instead of a file list.
            if (richText)
            {
                var errorDialog = new ErrorDialog();
                errorDialog.Create(Text.error, Text.RichTextBodyFormat);
                errorDialog.ShowDialog();
                richText = false;
                fMailItem.BusySending = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validation comes first, and registration runs only for a valid mail. Registration errors
        /// are prefixed with the invite server error text, while validation messages are passed on
        /// unchanged.
        /// </summary>
        private static Result<string> Process(MailItem mailItem, string inviteId)
        {
            ValidationResult validationResult = InviteValidator.Instance.Validate(mailItem);
            if (!validationResult.IsValid())
            {
                EventLogger.LogError("Mailitem is not validated correctly. " + validationResult.GetErrorMessage(), string.Empty);
                return Result<string>.Error(validationResult.GetErrorMessage());
            }

            Result<bool> registerResult = InviteRegistrar.Register(mailItem, inviteId);
            if (registerResult.IsError())
            {
                EventLogger.LogError("Mailitem is not registered correctly. " + registerResult.GetErrorMessage(), string.Empty);
                return Result<string>.Error(Text.inviteServerError + " " + registerResult.GetErrorMessage());
            }

            inviteId = null;
            EventLogger.LogDebug("Invite processed successfully.", string.Empty);
            return Result<string>.Success("Invite processed successfully");
        }

        /// <summary>
        /// Counts an attachment only if its size is 0, its DisplayName is not among the ribbon file
        /// names, and it is not an inline image in the HTML body. Each FileName is listed once, so
        /// two empty "a.txt" attachments give one entry.
        /// </summary>
        private static List<string> AttachmentsContain0kbFile(CaldeDorMailItem fMailItem)
        {
            EventLogger.LogInfo("MailItem contains " + fMailItem.MailItem.Attachments.Count.ToString() + " attachments.", string.Empty);
            List<string> ribbonAttachmentNames = fMailItem.AttachmentManager.RibbonFileNames;
            EventLogger.LogInfo("MailItem contains " + fMailItem.AttachmentManager.RibbonFileNames.Count.ToString() + " ribbon attachments.", string.Empty);
            List<string> returnValue = new List<string>();
            foreach (Attachment a in fMailItem.MailItem.Attachments)
            {
                if (a.Size == 0 && !ribbonAttachmentNames.Contains(a.DisplayName)
                    && !MailUtil.IsInlineImage(fMailItem.MailItem.HTMLBody, a))
                {
                    try
                    {
                        // EndsWith uses a case-sensitive, culture-aware match here, so ".msg" and
                        // ".oft" are skipped but ".MSG" is still listed.
                        if (!a.FileName.EndsWith(".msg") && !a.FileName.EndsWith(".oft") && !returnValue.Contains(a.FileName))
                        {
                            returnValue.Add(a.FileName);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                     richText = true;
                    }
                }
            }

            return returnValue;
        }

        public static void PlaceInviteLinkInMailBody(CaldeDorMailItem mi)
        {
            var inviteText = PluginSettings.Instance.InviteText;
            // When the configured invite text is null or empty, the built-in resource text is
            // used.
            if (inviteText == null || inviteText.Length == 0)
            {
                inviteText = Text.inviteText;
            }

            // Puts the invite text, with its placeholders filled from the invite link, in front of
            // the existing HTML body. InviteId must already be set for the link.
            mi.MailItem.HTMLBody = PlaceholderReplacer.ProcessInvite(inviteText, LinkCreator.CreateInviteLink(mi.InviteId)) + mi.MailItem.HTMLBody;
            EventLogger.LogDebug("Invite link in html. InviteLink: " + inviteText, string.Empty);
        }

        /// <summary>
        /// Handles items added to Sent Items. Only MailItems are handled, and only when restoring
        /// is enabled in either PluginSettings or Config.
        /// </summary>
        public static void SentItems_ItemAdd(object Item)
        {
            MailItem mailItem = Item as MailItem;
            if (mailItem != null && (PluginSettings.Instance.RestoreOriginalMail || Config.Instance.RestoreOriginalMail))
            {
                if (mailItem.HTMLBody.Contains(MailRestoreManager.IDENTIFIER))
                {
                    try
                    {
                        // The restore code is the 25 characters right after the first IDENTIFIER.
                        // If fewer than 25 characters follow, Substring throws, and the catch logs
                        // it without restoring.
                        string restoreCode = mailItem.HTMLBody.Substring(mailItem.HTMLBody.IndexOf(MailRestoreManager.IDENTIFIER) + MailRestoreManager.IDENTIFIER.Length, 25);
                        MailRestoreManager.Restore(mailItem, restoreCode);
                        // Runs only after Restore returns without an exception.
                        FileUtilities.CleanUpRestoreDirectory();
                    }
                    catch (System.Exception er)
                    {
                        EventLogger.LogError(er.StackTrace + er.StackTrace, string.Empty);
                    }
                }
                else
                {
                    EventLogger.LogInfo("No restore ID found in message in sent items", string.Empty);
                }
            }
        }
    }
}
