using Microsoft.Win32;
using OutlookAddIn1.Settings;
using OutlookAddIn1.Utilities;
using System;

namespace OutlookAddIn1.UserRegistration
{
    /// <summary>
    /// Reads the user API key that a registered sender received. Each sender has its own key
    /// under Software\CaldeDor\Users\{sender address in lower case}, value OutlookUserAPIKey.
    /// </summary>
    public static class UserRegistrationController
    {
        private const string USER_API_KEY_VALUE = "OutlookUserAPIKey";

        /// <summary>
        /// Returns null when the sender has no user API key.
        /// </summary>
        public static string GetUserApiKeyForSender(string senderEmail)
        {
            string apiKey = null;
            try
            {
                if (!string.IsNullOrEmpty(senderEmail))
                {
                    string senderKeyName = RegistryKeys.SOFTWARE + RegistryKeys.CALDEDOR + RegistryKeys.USERS + senderEmail.Trim().ToLowerInvariant();
                    using (RegistryKey senderKey = Registry.CurrentUser.OpenSubKey(senderKeyName))
                    {
                        apiKey = senderKey?.GetValue(USER_API_KEY_VALUE)?.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not read the user API key of sender " + senderEmail + ": " + e.Message + e.StackTrace);
            }

            EventLogger.LogDebug("User API key for sender " + senderEmail + (string.IsNullOrEmpty(apiKey) ? " not found." : " found."));
            return string.IsNullOrEmpty(apiKey) ? null : apiKey;
        }
    }
}
