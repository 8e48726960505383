/*
 * Builds the flat string-to-string map sent with a transfer. It holds the subject and sender,
 * recipient addresses and names by role, download settings, keys, client details and, when there
 * are files, a JSON list of file names and sizes. The constructor sorts the given recipients into
 * to, cc and bcc lists once. Each call to CreateEncryptedMetadata then reads those lists, the mail
 * item's DownloadSettings, and the Sender and Config singletons. The chosen MailAction values
 * decide whether the mail HTML goes into the comment and whether the useEncryption flag is set.
 */
namespace OutlookAddIn1.Api
{
    using Attachment;
    using Mail;
    using MailActions;
    using Microsoft.Office.Interop.Outlook;
    using Newtonsoft.Json;
    using Recipient;
    using Sender;
    using System.Collections.Generic;
    using System.Linq;
    using Utilities;

    public class MetadataCreator
    {
        private CaldeDorMailItem fMailItem;
        private readonly string transferId;
        private readonly List<UploadFile> files;
        private readonly int fileCount;
        private List<TransferRecipient> transferReceiverRecipients;
        private List<TransferRecipient> transferCcRecipients;
        private List<TransferRecipient> transferBccRecipients;
        private readonly List<MailAction> mailActions;
        private readonly string mailHtml;
        private readonly string conversationId;
        /// <summary>
        /// Neither files nor transferRecipients may be null, because the constructor reads
        /// files.Count and enumerates transferRecipients straight away. When html is null, mailHtml
        /// stays null.
        /// </summary>
        public MetadataCreator(
            List<MailAction> mailActions,
            CaldeDorMailItem fMailItem,
            string transferId,
            string conversationId,
            List<UploadFile> files,
            List<TransferRecipient> transferRecipients,
            string html)
        {
            this.mailActions = mailActions;
            this.fMailItem = fMailItem;
            this.transferId = transferId;
            this.files = files;
            // The count is taken here. Later calls use this stored number both for
            // nrOfFilesInTransfer and to decide whether fileMetadata is written.
            this.fileCount = files.Count;
            if (html != null)
            {
                this.mailHtml = html;
            }
            this.transferReceiverRecipients = new List<TransferRecipient>();
            this.transferCcRecipients = new List<TransferRecipient>();
            this.transferBccRecipients = new List<TransferRecipient>();
            this.conversationId = conversationId;
            foreach (var tr in transferRecipients)
            {
                // IsCc is checked before IsBcc, so a recipient flagged as both goes to cc only. A
                // recipient with IsReceiver false and neither flag set lands in no list and is
                // left out of the metadata.
                switch (tr.IsReceiver)
                {
                    case true: this.transferReceiverRecipients.Add(tr); break;
                    case false: if(tr.IsCc)this.transferCcRecipients.Add(tr); else if(tr.IsBcc)this.transferBccRecipients.Add(tr); break;
                }
            }

            EventLogger.LogDebug("Constructed MetadataCreator.", "");
        }

        /// <summary>
        /// Any exception is logged and thrown on, so no partial map is sent. Key prefixes differ by
        /// role, so Add never meets a duplicate key within one call.
        /// </summary>
        public Dictionary<string, string> CreateEncryptedMetadata()
        {
            EventLogger.LogDebug("Creating Encrypted Metadata.", "");
            Dictionary<string, string> encryptedMetadata = new Dictionary<string, string>();

            // The version is read before the try block, so a failure here propagates without this
            // method's error log.
            var version = new VersionNumberProvider().GetVersionNumber();

            try
            {
                encryptedMetadata.Add("subject", fMailItem.MailItem.Subject);

                var senderName = MailUtil.GetSenderName(fMailItem.MailItem);
                encryptedMetadata.Add("fromName", senderName);

                string emailAddress;
                // With SMS verification on, the sender value joins the email address and the
                // mobile number with a pipe; for example, address A and number N give "A|N".
                if (fMailItem.DownloadSettings.SmsVerification)
                {
                    emailAddress = Sender.Instance.GetEmailAddres() + "|" + Sender.Instance.GetMobilePhoneNumber();
                    encryptedMetadata.Add("from", emailAddress);
                }
                else
                {
                    emailAddress = Sender.Instance.GetEmailAddres();
                    encryptedMetadata.Add("from", emailAddress);
                }
                // There are three cases. ENCRYPT together with SEND_NTA7516 flags encryption but
                // sends an empty comment. ENCRYPT alone sends the mail HTML as the comment, which
                // is null if no HTML was given. Any other combination sends an empty comment and
                // no useEncryption key at all.
                if (mailActions.Contains(MailAction.ENCRYPT) && mailActions.Contains(MailAction.SEND_NTA7516))
                {
                    // Empty comment field
                    encryptedMetadata.Add("comment", "");
                    encryptedMetadata.Add("useEncryption", "true");
                } else if (mailActions.Contains(MailAction.ENCRYPT))
                {
                    encryptedMetadata.Add("comment", mailHtml);
                    encryptedMetadata.Add("useEncryption", "true");
                } else
                {
                    // Empty comment field
                    encryptedMetadata.Add("comment", "");
                }
                // Each key carries the recipient's position in its list; for example, two
                // receivers and one cc give rec0, nameRec0, rec1, nameRec1, cc0 and nameCc0. The
                // address form depends on the SMS flag passed to GetApiString.
                for (int i = 0; i < transferReceiverRecipients.Count; ++i)
                {
                    encryptedMetadata.Add("rec" + i, transferReceiverRecipients[i].GetApiString(fMailItem.DownloadSettings.SmsVerification));
                    encryptedMetadata.Add("nameRec" + i, transferReceiverRecipients[i].Name);
                }
                for (int i = 0; i < transferCcRecipients.Count; ++i)
                {
                    encryptedMetadata.Add("cc" + i, transferCcRecipients[i].GetApiString(fMailItem.DownloadSettings.SmsVerification));
                    encryptedMetadata.Add("nameCc" + i, transferCcRecipients[i].Name);
                }
                for (int i = 0; i < transferBccRecipients.Count; ++i)
                {
                    encryptedMetadata.Add("bcc" + i, transferBccRecipients[i].GetApiString(fMailItem.DownloadSettings.SmsVerification));
                    encryptedMetadata.Add("nameBcc" + i, transferBccRecipients[i].Name);
                }

                encryptedMetadata.Add("ids", transferId);
                encryptedMetadata.Add("password", fMailItem.DownloadSettings.Password);

                encryptedMetadata.Add("dontNotify", "true");
                encryptedMetadata.Add("storeDays_value", fMailItem.DownloadSettings.NumberOfDaysToStore);
                encryptedMetadata.Add("downloadLoadable_value", fMailItem.DownloadSettings.NumberOfTimesToDownload);
                encryptedMetadata.Add("APIKey", Config.Instance.APIKey);
                // The device key is looked up by the sender's email address and added only when it
                // is non-empty, so this key may be missing from the map.
                var deviceKey = UserRegistration.UserRegistrationController.GetUserApiKeyForSender(Sender.Instance.GetEmailAddres());
                if (!string.IsNullOrEmpty(deviceKey))
                {
                    encryptedMetadata.Add("deviceApiKey", deviceKey);
                }
                encryptedMetadata.Add("nrOfFilesInTransfer", fileCount.ToString());
                encryptedMetadata.Add("version", version);
                encryptedMetadata.Add("conversationId", conversationId);
                encryptedMetadata.Add("userAgent", "outlookAddIn");
                // The lang key is written only when a language is configured; an empty string
                // still passes this check.
                if (Config.Instance.Language != null)
                {
                    encryptedMetadata.Add("lang", Config.Instance.Language);
                }
                // Add files metadata if there are files for the transfer
                if (fileCount > 0)
                {
                    // FileMetadata objects are built in the same order as the files and serialized
                    // together as one JSON array string under a single key.
                    string serializedFileMetaDataList = JsonConvert.SerializeObject(files.ConvertAll((UploadFile file) =>
                    {
                        return new FileMetadata(file.Filename, file.Size);
                    }));
                    encryptedMetadata.Add("fileMetadata", serializedFileMetaDataList);
                }
            }
            catch (System.Exception e)
            {
                // After logging, throw; rethrows the same exception with its stack trace intact,
                // so the caller sees the original error.
                EventLogger.LogError(e.StackTrace + e.Message + e?.InnerException, transferId);
                throw;
            }
            EventLogger.LogDebug("Constructed Encrypted Metadata.", "");
            return encryptedMetadata;
        }
    }
}
