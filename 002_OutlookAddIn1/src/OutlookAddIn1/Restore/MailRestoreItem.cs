/*
 * Data holders for a restore. AttachmentInfo records where an attachment's file was saved and the
 * name, size, content id, flags and intercepted mark needed to re-attach it. MailRestoreItem holds
 * the original subject, HTML body, attachment list and encryption flag. Every property is set only
 * in a constructor.
 */
using System.Collections.Generic;

namespace OutlookAddIn1.Restore
{
    public class AttachmentInfo
    {
        public string TempPath { get; private set; }
        public string FileName { get; private set; }
        public int AttachmentSize { get; private set; }
        public string Cid { get; private set; }
        public int Flags { get; private set; }
        public bool InterceptedAttachment { get; private set; }
        public AttachmentInfo(string tempPath, string cid, int flags, bool interceptedAttachment, int attachmentSize, string fileName)
        {
            TempPath = tempPath;
            Cid = cid;
            Flags = flags;
            InterceptedAttachment = interceptedAttachment;
            AttachmentSize = attachmentSize;
            FileName = fileName;
        }
    }

    public class MailRestoreItem
    {
        public bool EncryptedMessage { get; private set; }
        public string Subject { get; private set; }
        public string HTMLBody { get; private set; }
        public List<AttachmentInfo> AttachmentInfoList { get; private set; }

        /// <summary>
        /// Leaves Subject and HTMLBody null and EncryptedMessage false. GetRestoreItem uses this
        /// constructor with an empty list as its fallback.
        /// </summary>
        public MailRestoreItem(List<AttachmentInfo> attachmentInfoList)
        {
            AttachmentInfoList = attachmentInfoList;
        }

        public MailRestoreItem(string subject, string htmlBody, List<AttachmentInfo> attachmentInfoList, bool encryptedMessage)
        {
            EncryptedMessage = encryptedMessage;
            Subject = subject;
            HTMLBody = htmlBody;
            AttachmentInfoList = attachmentInfoList;
        }
    }
}
