/*
 * Builds the flat string dictionary of metadata sent with an NTA-only transfer. The constructor
 * keeps the mail item, HTML body and ids, and sorts the given recipients into receiver, CC and BCC
 * lists. CreateNTAOnlyMetadata then combines those lists with the Sender and Config singletons and
 * the user registration lookup to fill keys such as subject, from, comment and indexed recipient
 * entries. Any error while filling is logged against the transfer id and rethrown.
 */
using System;
using System.Collections.Generic;
using OutlookAddIn1.Mail;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.UserRegistration;
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Api
{
    public class NtaMetadataCreator
    {
        readonly int  fileCount;
        readonly string  mailHtml;
        readonly string conversationId;
        readonly string  transferId;
        CaldeDorMailItem FMailItem;
        readonly List<TransferRecipient>  transferReceiverRecipients;
        readonly List<TransferRecipient>  transferCcRecipients;
        readonly List<TransferRecipient>  transferBccRecipients;


        public NtaMetadataCreator(CaldeDorMailItem fMailItem, int fileCount,
            List<TransferRecipient> transferRecipients,string conversationId,
            string transferId, string html)
        {
            FMailItem            = fMailItem;
            this.fileCount       = fileCount;
            // When html is null, mailHtml stays null, and the "comment" key later gets a null
            // value, which Dictionary allows.
            if(html != null)
            {
                this.mailHtml        = html;
            }
            
            transferReceiverRecipients = new List<TransferRecipient>();
            transferCcRecipients       = new List<TransferRecipient>();
            transferBccRecipients      = new List<TransferRecipient>();
            this.conversationId        = conversationId;
            this.transferId            = transferId;

            // The flags are checked in the order receiver, CC, BCC. A recipient with several flags
            // goes only into the first matching list, and one with none is left out of the
            // metadata. A null transferRecipients list throws here.
            foreach (TransferRecipient tr in transferRecipients)
            {
                if (tr.IsReceiver)
                {
                    transferReceiverRecipients.Add(tr);
                }
                else if (tr.IsCc)
                {
                    transferCcRecipients.Add(tr);
                }
                else if (tr.IsBcc)
                {
                    transferBccRecipients.Add(tr);
                }

            }

            EventLogger.LogDebug("Constructed NTA Metadata creator.","");
        }

        /// <summary>
        /// Any exception in the try block is logged and thrown on, so no partial dictionary is
        /// sent.
        /// </summary>
        public Dictionary<string, string> CreateNTAOnlyMetadata()
        {
            EventLogger.LogDebug("Created NTA-only metadata.","");

            var metadata  = new Dictionary<string, string>();

            // This runs outside the try, so a failure here is not logged by the catch below.
            string versionNumber  = new VersionNumberProvider().GetVersionNumber();

            try
            {
                metadata.Add("subject"  , FMailItem.MailItem.Subject);
                string name = MailUtil.GetSenderName(this.FMailItem.MailItem);
                 metadata.Add("fromName", name);

                string from;
                // With SMS verification the "from" value is the sender address and mobile number
                // joined by "|", as in "address|number"; otherwise it is the address alone.
                if (FMailItem.DownloadSettings.SmsVerification)
                {
                    from = Sender.Sender.Instance.GetEmailAddres() + "|" + Sender.Sender.Instance.GetMobilePhoneNumber();
                    metadata.Add("from", from);
                }
                else
                {
                    from = Sender.Sender.Instance.GetEmailAddres();
                    metadata.Add("from", from);    
                }
                
                metadata.Add("comment"  , mailHtml);
                metadata.Add("APIKey"   , Config.Instance.APIKey);
                metadata.Add("version"  , versionNumber);
                metadata.Add("userAgent", "outlookAddIn");
                string deviceApiKey = UserRegistrationController.GetUserApiKeyForSender(Sender.Sender.Instance.GetEmailAddres());
                // The device key is sent only when the registration lookup finds a non-empty key
                // for the sender's address.
                if (!String.IsNullOrEmpty(deviceApiKey))
                {
                    metadata.Add("deviceApiKey", deviceApiKey);
                }

                // Keys are numbered from zero within each list. Two receivers and one CC give
                // rec0, nameRec0, rec1, nameRec1, cc0, nameCc0. The prefixes differ, so Add never
                // meets a duplicate key.
                for (int i = 0; i < transferReceiverRecipients.Count; i++)
                {
                    metadata.Add("rec" + i, transferReceiverRecipients[i].GetApiString(FMailItem.DownloadSettings.SmsVerification));
                    metadata.Add("nameRec" + i, transferReceiverRecipients[i].Name);
                }
                for (int i = 0; i < transferCcRecipients.Count; i++)
                {
                    metadata.Add("cc" + i, transferCcRecipients[i].GetApiString(FMailItem.DownloadSettings.SmsVerification));
                    metadata.Add("nameCc" + i, transferCcRecipients[i].Name);
                }
                for (int i = 0; i < transferBccRecipients.Count; i++)
                {
                    metadata.Add("bcc" + i, transferBccRecipients[i].GetApiString(FMailItem.DownloadSettings.SmsVerification));
                    metadata.Add("nameBcc" + i, transferBccRecipients[i].Name);
                }

            }
            catch(Exception ex)
            {
                // Logs the stack trace followed by the message, tagged with the transfer id. The
                // bare throw keeps the original stack, so callers never get a half-filled
                // dictionary.
                EventLogger.LogError(ex.StackTrace + ex.Message, transferId);
                throw;
            }
            EventLogger.LogDebug("Constructed NTA Metadata.","");
            return metadata;
        }
    }
}
