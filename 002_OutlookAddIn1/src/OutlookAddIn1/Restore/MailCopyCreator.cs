/*
 * Builds a restored copy of a sent mail. It copies the sent Outlook item, re-attaches the saved
 * files that a MailRestoreItem describes, then rewrites the body and subject. While attaching, it
 * sorts attachment names into two lists, and UpdateSubjectAndBody reads those lists, so
 * CreateRestoreCopy must run the two steps in that order. The lists are never cleared, so one
 * instance serves one copy. A failure on one attachment, or while editing the body, is logged and
 * skipped, and the result is a partial copy rather than an exception.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;

namespace OutlookAddIn1.Restore
{
    class MailCopyCreator
    {
        private readonly MailItem originalSentMailItem;
        private readonly MailRestoreItem mailRestoreItem;

        /// <summary>
        /// Names of attachments marked as intercepted. These are not re-attached, only named in the
        /// body.
        /// </summary>
        private readonly List<string> interceptedRestoredAttachments = new List<string>();
        private readonly List<string> restoredAttachments = new List<string>();

        public MailCopyCreator(MailItem originalSentMailItem, MailRestoreItem mailRestoreItem)
        {
            this.originalSentMailItem = originalSentMailItem;
            this.mailRestoreItem = mailRestoreItem;
        }

        public MailItem CreateRestoreCopy()
        {
            MailItem mailItemCopy = originalSentMailItem.Copy();
            AddRestoreAttachments(mailItemCopy);
            UpdateSubjectAndBody(mailItemCopy);
            return mailItemCopy;
        }

        private void AddRestoreAttachments(MailItem mailItemCopy)
        {
            foreach (var attachmentInfo in mailRestoreItem.AttachmentInfoList)
            {
                try
                {
                    if (attachmentInfo.InterceptedAttachment)
                    {
                        interceptedRestoredAttachments.Add(attachmentInfo.FileName);
                    }
                    else
                    {
                        // Adds the saved temp file by value at position 1 and gives it the
                        // original display name.
                        var attachmentCopy = mailItemCopy.Attachments.Add(attachmentInfo.TempPath, OlAttachmentType.olByValue, 1, attachmentInfo.FileName);
                        // Only plain attachments, with no content id and zero flags, are listed in
                        // the body. Inline images are re-attached silently.
                        if (string.IsNullOrEmpty(attachmentInfo.Cid) && attachmentInfo.Flags == 0)
                        {
                            restoredAttachments.Add(attachmentCopy.FileName);
                        }

                        // Puts the saved content id back so that HTML referring to the image by
                        // cid still finds this attachment.
                        if (!string.IsNullOrEmpty(attachmentInfo.Cid))
                        {
                            attachmentCopy.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F", attachmentInfo.Cid);
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLogger.LogError(e.StackTrace + e.Message, "");
                }
            }
        }

        private void UpdateSubjectAndBody(MailItem mailItemCopy)
        {
            try
            {
                // For an encrypted message, the body becomes the sent subject and sent body,
                // followed by the saved original HTML. The subject becomes the saved original
                // subject with an [Encrypted] prefix, and
                // MailRestoreManager.IsRestoredEncryptedMailItem looks for that prefix and the
                // bold subject label.
                if (mailRestoreItem.EncryptedMessage)
                {
                    mailItemCopy.HTMLBody = "<b>" + Text.mailRestoreSentSubject + ": </b>" + mailItemCopy.Subject + "<br/><b>" + Text.mailRestoreSentContent + ":</b>" + mailItemCopy.HTMLBody + "<br/><br/><b>" + Text.mailRestoreRestoredContent + ":</b><br/>" + mailRestoreItem.HTMLBody;

                    mailItemCopy.Subject = "[Encrypted] " + mailRestoreItem.Subject;
                }
                // These labels are appended after any encrypted rewrite, so they end up last in
                // the body. IsRestoredAttachmentMailItem searches for these exact label strings,
                // spacing included.
                if (restoredAttachments.Count > 0)
                {
                    mailItemCopy.HTMLBody = mailItemCopy.HTMLBody + "<br/><b>" + Text.mailRestoreRestoredAttachments + ": </b>" + string.Join("; ", restoredAttachments);
                }

                if (interceptedRestoredAttachments.Count > 0)
                {
                    mailItemCopy.HTMLBody = mailItemCopy.HTMLBody + "<br/><b>" + Text.mailRestoreInterceptedRestoredAttachments + ": </b>" + string.Join("; ", interceptedRestoredAttachments);
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("An exception occurred while updating HTML body and Subject:" + e.Message + e.StackTrace, "");
            }
        }
    }
}
