using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Controller
{
    /// <summary>
    /// Checks a mail with an invite before the invite is registered at the server: it needs at
    /// least one recipient and no more than MAX_RECIPIENTS.
    /// </summary>
    public class InviteValidator
    {
        private const int MAX_RECIPIENTS = 10;

        private static readonly InviteValidator instance = new InviteValidator();

        public static InviteValidator Instance
        {
            get
            {
                return instance;
            }
        }

        private InviteValidator()
        {
        }

        public ValidationResult Validate(MailItem mailItem)
        {
            int recipientCount = mailItem.Recipients.Count;
            EventLogger.LogDebug("Validating invite mail with " + recipientCount + " recipients.");
            if (recipientCount == 0)
            {
                return ValidationResult.Error(Text.inviteNoRecipientsError);
            }
            if (recipientCount > MAX_RECIPIENTS)
            {
                return ValidationResult.Error(Text.inviteTooManyRecipientsError);
            }
            return ValidationResult.Success();
        }
    }
}
