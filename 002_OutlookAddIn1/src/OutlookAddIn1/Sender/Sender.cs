using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Utilities;
using System;

namespace OutlookAddIn1.Sender
{
    /// <summary>
    /// The Outlook user as the sender of transfers: mail address, mobile number and mail domain.
    /// </summary>
    public class Sender
    {
        private static readonly Sender instance = new Sender();

        public static Sender Instance
        {
            get
            {
                return instance;
            }
        }

        private Sender()
        {
        }

        /// <summary>
        /// The SMTP address of the session's current user; when Outlook gives none, or one that is
        /// not an SMTP address, the address of the default account from the settings is used.
        /// </summary>
        public string GetEmailAddres()
        {
            string address = null;
            try
            {
                var currentUser = ApplicationManager.Instance.Application?.Session?.CurrentUser;
                if (currentUser != null)
                {
                    address = MailUtil.GetRecipientSMTPAddress(currentUser);
                    if (string.IsNullOrEmpty(address))
                    {
                        address = currentUser.Address;
                    }
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not read the address of the current user: " + e.Message + e.StackTrace);
            }

            if (string.IsNullOrEmpty(address) || !address.Contains("@"))
            {
                address = PluginSettings.Instance.AccountSmtpAddress;
            }
            EventLogger.LogDebug("Retrieved sender email address: " + address);
            return address;
        }

        public string GetMobilePhoneNumber()
        {
            return new SenderManager().GetSenderMobilePhoneNumber();
        }

        /// <summary>
        /// The part of the sender's address after '@', or an empty string when there is no
        /// address.
        /// </summary>
        public string GetDomain()
        {
            string address = GetEmailAddres();
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }
            return MailUtil.GetEmailDomain(address);
        }
    }
}
