/*
 * Registers an invite for a mail that has exactly one recipient, sending the sender's address,
 * that recipient's SMTP address and the invite id to the API.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.Sender;
using OutlookAddIn1.Sys;

namespace OutlookAddIn1.Invite {
    class InviteRegistrar {
              
        public static Result<bool> Register(MailItem mailItem, string inviteId) {

            EventLogger.LogDebug("Registering Invite", "");

            // Outlook's Recipients collection is 1-based, so index 1 is the only recipient; zero
            // or several recipients both take the error branch.
            if (mailItem.Recipients.Count == 1) {
                string recipient = MailUtil.GetRecipientSMTPAddress(mailItem.Recipients[1]);
                return APIManager.RegisterInvite(Sender.Sender.Instance.GetEmailAddres(), recipient, inviteId).Result;
            } else {
                EventLogger.LogDebug("Too many recipients added for invite. Number of recipients added: " + mailItem.Recipients.Count, "");
                return Result<bool>.Error(Properties.Text.inviteTooManyRecipientsError);
            }

        }
    }
}
