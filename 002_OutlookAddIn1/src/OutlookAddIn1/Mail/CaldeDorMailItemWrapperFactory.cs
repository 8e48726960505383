/*
 * Builds a fingerprint of a draft's recipients, EntryID, subject and body, and stores it on the
 * item as the MAIL_HASH user property. Concrete subclasses supply the wrapper for a MailItem
 * through the abstract create method. InlineMailItemWrapper uses the same hash when its inline
 * response closes.
 */
namespace OutlookAddIn1.Mail
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.ApplicationManagement;
    using OutlookAddIn1.MailActions;
    using OutlookAddIn1.Utilities;

    public abstract class CaldeDorMailItemWrapperFactory
    {
        public abstract CaldeDorMailItem CreateCaldeDorMailItemWrapper(MailItem item, Ribbon ribbon, Explorer explorer);

        public static void SetInitialMailItemHash(CaldeDorMailItem fMailItem)
        {
            var currentMailHash = GetCurrentMailHash(fMailItem, fMailItem.MailItem).ToString().Trim();

            UserPropertyUtil.CreateOrUpdate(fMailItem.MailItem, UserPropertyName.MAIL_HASH, currentMailHash);
        }

        public static string GetCurrentMailHash(CaldeDorMailItem fMailItem, Microsoft.Office.Interop.Outlook.MailItem item)
        {
            string recipients = string.Empty;

            foreach (Microsoft.Office.Interop.Outlook.Recipient r in item.Recipients)
            {
                recipients += r.Address;
            }

            // Recipient addresses are joined with no separator, and Trim removes only the leading
            // and trailing whitespace of the whole string.
            string stringToHash = string.Format(
                "{0}{1}{2}{3}",
                recipients,
                fMailItem.EntryID,
                item.Subject,
                item.Body).Trim();

            try
            {
                using (var md5Hash = MD5.Create())
                {
                    // The 16-byte MD5 digest is formatted as uppercase hex pairs joined by
                    // hyphens, which is 47 characters.
                    return BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(stringToHash)));
                }
            }
            catch (System.Exception)
            {
                // If hashing fails, the unhashed input string is returned instead, so a value is
                // still stored in its place.
                return stringToHash;
            }
        }
    }
}
