using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace OutlookAddIn1
{
    /// <summary>
    /// Static helpers that read sender and recipient details from Outlook items; each address
    /// lookup falls back step by step and logs which source answered.
    /// </summary>
    internal class MailUtil
    {
        public static string GetRecipientSMTPAddress(Microsoft.Office.Interop.Outlook.Recipient recipient)
        {
            // An unresolved recipient returns null rather than throwing; only a null recipient
            // throws.
            if (recipient != null && recipient.Resolved)
            {
                PropertyAccessor pa = recipient.PropertyAccessor; //Get PropertyAccessor from the recipient
                // Reading PR_SMTP_ADDRESS can throw when the property is absent, so the catch
                // falls back to the address entry's own address, which need not be in SMTP form.
                try
                {
                    //PR_SMTP_ADDRESS
                    return pa.GetProperty(@"http://schemas.microsoft.com/mapi/proptag/0x39FE001E").ToString();
                }
                catch (System.Exception ex)
                {
                    EventLogger.LogError(ex.StackTrace + ex.Message);
                    var mailAddress = recipient.AddressEntry.Address;

                    if (!string.IsNullOrEmpty(mailAddress))
                    {
                        EventLogger.LogInfo("SmtpAddress of recipient is: " + mailAddress);
                        return mailAddress;
                    }
                    else
                    {
                        EventLogger.LogInfo("SmtpAddress of recipient is: empty");
                        return null;
                    }
                }
            }
            else if(recipient == null)
            {
                throw new ArgumentNullException("Recipient can't be null");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves the SMTP address for the sender of the email.
        /// </summary>
        /// <param name="mail">The MailItem in question.</param>
        /// <returns></returns>
        public static string GetSenderSMTPAddress(MailItem mail)
        {
            // The same property tag as in GetRecipientSMTPAddress, read here through the sender's
            // PropertyAccessor.
            string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

            if (mail == null)
            {
                throw new ArgumentNullException();
            }

            var sender = mail.Sender;

            if (sender != null)
            {
                // GetExchangeUser is called only for Exchange user entry types; for other types
                // the code goes straight to the property read below.
                if (sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                    || sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                {
                    // Only use GetExchangeUser from https://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.addressentry.getexchangeuser if the Sender has this type. Otherwise an exception can be thrown.
                    //GetExchagneUser can potentially return null.

                    ExchangeUser exchangeSender = sender.GetExchangeUser();

                    if (exchangeSender != null)
                    {
                        EventLogger.LogDebug("Retrieved sender SMTP address: " + exchangeSender.PrimarySmtpAddress);

                        return exchangeSender.PrimarySmtpAddress;
                    }
                }

                // Reached for non-Exchange senders and for Exchange senders whose GetExchangeUser
                // returned null. A value without "@" is ignored and the method falls through to
                // the settings value.
                try
                {
                    string fromAddress = sender.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS);
                    if (fromAddress.Contains("@")) // Sanity check
                    {
                        EventLogger.LogDebug("Retrieved from address: " + fromAddress);
                        return fromAddress;
                    }
                }
                catch (System.Exception ex)
                {
                    OutlookAddIn1.Utilities.EventLogger.LogError(ex.StackTrace + ex.Message);
                }
            }

            else if (mail.SendUsingAccount != null)
            {
                Account mailAccount = mail.SendUsingAccount;

                // We in some cases need values that are only present on the main Exchange protocol type of account object, where as non-Exchange based email address does not necessarily have all details in the SendUsingAccount object.
                if (mailAccount.SmtpAddress != null)
                {
                    OutlookAddIn1.Utilities.EventLogger.LogDebug("Retrieved SMPT address: " + mailAccount.SmtpAddress);
                    return mailAccount.SmtpAddress;
                }

                // CurrentUser is usually only present on Exchange accounts, where as non-Exchange based mail may not contain the https://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.account.smtpaddress, and thereby we fallback to account.currentuser.address.
                if (mailAccount.CurrentUser != null && mailAccount.CurrentUser.Address != null)
                {
                    OutlookAddIn1.Utilities.EventLogger.LogDebug("Retrieved CurrentUser address: " + mailAccount.CurrentUser.Address);
                    return mailAccount.CurrentUser.Address;
                }
            }
            // Final fallback for every path that found nothing, so the result may be whatever
            // PluginSettings holds.
            OutlookAddIn1.Utilities.EventLogger.LogDebug("Retrieved Account Smtp address: " + PluginSettings.Instance.AccountSmtpAddress);
            return PluginSettings.Instance.AccountSmtpAddress;
        }

        /// <summary>
        /// Despite the name, a non-Exchange sender yields the SMTP address rather than a display
        /// name; only the Exchange and account paths return a name.
        /// </summary>
        public static string GetSenderName(MailItem mail)
        {
            string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

            if (mail == null)
            {
                throw new ArgumentNullException();
            }

            var sender = mail.Sender;

            if (sender != null)
            {
                if (sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                    || sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                {
                    // Only use GetExchangeUser from https://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.addressentry.getexchangeuser if the Sender has this type. Otherwise an exception can be thrown.
                    //GetExchagneUser can potentially return null.
                    ExchangeUser exchangeSender = sender.GetExchangeUser();

                    if (exchangeSender != null)
                    {
                        return exchangeSender.Name;
                    }
                }
                else
                {
                    try
                    {
                        string fromAddress = sender.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS);
                        if (!string.IsNullOrEmpty(fromAddress))
                        {
                            return fromAddress;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        EventLogger.LogError(ex.StackTrace + ex.Message);
                    }
                }
            }

            else if (mail.SendUsingAccount != null)
            {
                Account mailAccount = mail.SendUsingAccount;

                // CurrentUser is usually only present on Exchange accounts, where as non-Exchange based mail may not contain the https://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.account.smtpaddress, and thereby we fallback to account.currentuser.name.
                if (mailAccount.CurrentUser != null && mailAccount.CurrentUser.Name != null)
                {
                    return mailAccount.CurrentUser.Name;
                }
            }
            EventLogger.LogDebug("Retrieved Accountname: " + PluginSettings.Instance.AccountName);

            return PluginSettings.Instance.AccountName;
        }

        public static string GetEmailDomain(string emailAddress)
        {
            int indexOfAt = emailAddress.IndexOf("@");
            var emailDomain = emailAddress.Remove(0, indexOfAt + 1);
            EventLogger.LogDebug("Retrieved emailaddress domain: " + emailDomain);
            return emailDomain;
        }

        /// <summary>
        /// Any exception from the check is swallowed and the attachment is treated as not skipped.
        /// </summary>
        public static bool IsInDefaultSkipList(string htmlBody, Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            try
            {
                if (IsInlineImage(htmlBody, attachment))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static bool IsInlineImage(string htmlBody, Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            try
            {
                // An attachment counts as inline when its content ID is referenced as "cid:<id>"
                // in the HTML body, or when the attach method property equals 4; either property
                // read failing yields false.
                string cid = attachment.PropertyAccessor.GetProperty(@"http://schemas.microsoft.com/mapi/proptag/0x3712001E");
                int attachmentMethod = attachment.PropertyAccessor.GetProperty(@"http://schemas.microsoft.com/mapi/proptag/0x37140003");
                return (!string.IsNullOrEmpty(cid) && htmlBody.Contains("cid:" + cid)) || attachmentMethod == 4;
            }
            catch
            {
                return false;
            }
        }

        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            // Keeps digits, the letters 'A'..'Z' and 'a'..'z', and . _ - ( ) and space. Non-ASCII
            // letters are dropped, so "résumé.pdf" becomes "rsum.pdf", and an all-dropped name
            // becomes "".
            for (int i = 0; i < str.Length; i++)
            {
                if ((str[i] >= '0' && str[i] <= '9') || ((str[i] >= 'A' && str[i] <= 'Z') || (str[i] >= 'a' && str[i] <= 'z') || (str[i] == '.' || str[i] == '_' || str[i] == '-' || str[i] == '(' || str[i] == ')' || str[i] == ' ')))
                {
                    sb.Append(str[i]);
                }
            }

            return sb.ToString();
        }
    }
}
