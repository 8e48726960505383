/*
 * Reads and writes named custom properties on Outlook mail items. UserPropertyName is a closed set
 * of names, each adding itself to a shared list when built, and RemoveAll walks that list to
 * delete each one present. Writes go in as text or yes/no through one private method that adds a
 * missing property or overwrites an existing one. Lookups go through a helper that logs any
 * exception and reports null.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Utilities;
using System;

namespace OutlookAddIn1.Mail
{
    public class UserPropertyName
    {
        /// <summary>
        /// Private, so the static fields below are the only instances and the list holds exactly
        /// these 13 names.
        /// </summary>
        private UserPropertyName(string value)
        {
            Value = value;
            collection.Add(this);
        }
        public string Value { get; private set; }
        
        /// <summary>
        /// Must stay above the instances: static initializers run in text order, so the list exists
        /// before each constructor adds to it.
        /// </summary>
        public static readonly System.Collections.Generic.List<UserPropertyName> collection = new System.Collections.Generic.List<UserPropertyName>();

        public static readonly UserPropertyName MAIL_HASH = new UserPropertyName("MailHash");
        /// <summary>
        /// Stored under the name ConversationTopic.
        /// </summary>
        public static readonly UserPropertyName SUBJECT = new UserPropertyName("ConversationTopic");
        public static readonly UserPropertyName SEND_WITH_CALDEDOR = new UserPropertyName("SendWithCaldeDor");
        public static readonly UserPropertyName SEND_ENCRYPTED = new UserPropertyName("SendEncrypted");
        public static readonly UserPropertyName MAIL_SENT = new UserPropertyName("MailSent");
        public static readonly UserPropertyName DOWNLOAD_LANGUAGE = new UserPropertyName("DownloadLanguage");
        public static readonly UserPropertyName INITIAL_LANG_CODE = new UserPropertyName("InitialLanguageCode");
        public static readonly UserPropertyName PASSWORD = new UserPropertyName("Password");
        public static readonly UserPropertyName NR_OF_DAYS_TO_STORE = new UserPropertyName("NumberOfDaysToStore");
        public static readonly UserPropertyName NR_OF_TIMES_TO_DOWNLOAD = new UserPropertyName("NumberOfTimeToDownload");
        public static readonly UserPropertyName SMS_VERIFICATION = new UserPropertyName("SmsVerification");
        public static readonly UserPropertyName SENT = new UserPropertyName("Sent");
        public static readonly UserPropertyName BUSY_SENDING = new UserPropertyName("BusySending");
    }

    public class UserPropertyUtil
    {
        /// <summary>
        /// Returns the value's string form, such as "True" for a yes/no property. A missing
        /// property or a failed lookup gives an empty string, which looks the same as stored empty
        /// text.
        /// </summary>
        public static string GetValue(MailItem mailItem, UserPropertyName propertyName)
        {
            EventLogger.LogDebug("Searching for Property: " + propertyName.Value + " in MailItem");
            UserProperty property = GetUserProperty(mailItem, propertyName.Value);
            if (property != null)
            {
                string value = property.Value.ToString();
                EventLogger.LogDebug("Property: " + propertyName.Value + " found, with value: " + value +", in mailItem");
                return value;
            }
            return "";
        }

        /// <summary>
        /// Text values become olText properties and bool values olYesNo; both go through the
        /// private CreateOrUpdate.
        /// </summary>
        public static void CreateOrUpdate(MailItem mailItem, UserPropertyName propertyName, string propertyValue)
        {
            CreateOrUpdate(OlUserPropertyType.olText, mailItem, propertyName.Value, propertyValue);
        }

        public static void CreateOrUpdate(MailItem mailItem, UserPropertyName propertyName, bool propertyValue)
        {
            CreateOrUpdate(OlUserPropertyType.olYesNo, mailItem, propertyName.Value, propertyValue);
        }

        public static void RemoveAll(MailItem mailItem)
        {
            EventLogger.LogDebug("Removing custom CaldeDor user properties from mail item");
            try
            {
                foreach (UserPropertyName userPropertyName in UserPropertyName.collection)
                {
                    // The second argument, true, searches custom properties.
                    UserProperty property = mailItem.UserProperties.Find(userPropertyName.Value, true);
                    if (property != null)
                    {
                        EventLogger.LogDebug("Removing " + userPropertyName.Value + " from mail item");
                        property.Delete();
                    }
                }
            }
            catch (System.Exception exception)
            {
                EventLogger.LogError("Could not remove property from mailItem. An exception has occurred: " + Environment.NewLine + exception.Message);
            }
        }

        private static void CreateOrUpdate(Microsoft.Office.Interop.Outlook.OlUserPropertyType type, MailItem mailItem, string propertyName, object propertyValue)
        {
            UserProperty property = GetUserProperty(mailItem, propertyName);
            if (property == null)
            {
                // false keeps the new field out of the folder's fields; the value is set after
                // creation.
                property = mailItem.UserProperties.Add(propertyName, type, false, 1);
                property.Value = propertyValue;
                EventLogger.LogDebug("MailItem user property created: " + propertyName + ".");
            }
            else if ((object)property.Value != propertyValue)
            {
                property.Value = propertyValue;
                EventLogger.LogDebug("MailItem user property updated: " + propertyName + ".");
            }
        }
        /// <summary>
        /// Any exception turns into null, so callers treat a failed lookup as an absent property,
        /// and CreateOrUpdate then tries to add it.
        /// </summary>
        private static UserProperty GetUserProperty(MailItem mailItem, string propertyName)
        {
            UserProperty result;
            try
            {
                result = mailItem.UserProperties.Find(propertyName, true);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                EventLogger.LogError("Could not retrieve property: " + propertyName + ", for mailItem. A COM exception has occurred: " + Environment.NewLine + ex.Message);
                result = null;
            }
            catch (System.Exception ex)
            {
                EventLogger.LogError("Could not retrieve property: " + propertyName + ", for mailItem. An exception has occurred: " + Environment.NewLine + ex.Message);
                result = null;
            }
            return result;
        }
    }
}
