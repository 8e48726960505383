/*
 * Reads and writes the sender's mobile phone number under the Software\CaldeDor registry key.
 * Lookup checks the current-user hive first and falls back to the local-machine hive when that
 * yields an empty string. Within a key, each value name is resolved through
 * RegistrySettingRetriever, and the value whose setting equals SENDER_MOBILE_PHONE_NUMBER is read.
 * Saving writes only to the current-user hive under the fixed name SenderMobilePhoneNumber. Errors
 * are logged rather than thrown.
 */
using Microsoft.Win32;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.Net.Http;
using System.Windows.Forms;
using static OutlookAddIn1.Settings.RegistrySetting;
using OutlookAddIn1.Settings;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Windows;

namespace OutlookAddIn1.Sender
{
    class SenderManager
    {
        public String GetSenderMobilePhoneNumber()
        {
            string mobileNumber = "";
            using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey("Software\\CaldeDor\\"))
            {
                mobileNumber = GetMobileNumber(userKey);
            }
            // The machine-wide key is consulted when the user key is absent, has no matching
            // value, or holds an empty one.
            if (string.IsNullOrEmpty(mobileNumber))
            {
                using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey("Software\\CaldeDor\\"))
                {
                    mobileNumber = GetMobileNumber(machineKey);
                }
            }

            EventLogger.LogDebug($"Retrieved sender mobile phone number: {mobileNumber}", "");
            return mobileNumber;
        }

        private string GetMobileNumber(RegistryKey key)
        {
            string mobileNumber = "";
            // The null-conditional lets a missing key still be logged before the early return.
            EventLogger.LogInfo("Checking for key: " + key?.ToString(), "");
            if (key == null)
            {
                return mobileNumber;
            }

            // The loop never breaks, so if several names resolve to the phone-number setting, the
            // last one enumerated wins.
            foreach (string valueName in key.GetValueNames())
            {
                Result<RegistrySetting> setting = RegistrySettingRetriever.Get(valueName);
                if (!setting.IsSuccess())
                {
                    continue;
                }
                try
                {
                    if (setting.GetValue() == SENDER_MOBILE_PHONE_NUMBER)
                    {
                        // A null value makes ToString throw; the catch logs it and the previously
                        // found number is kept.
                        mobileNumber = key.GetValue(valueName).ToString();
                    }
                }
                catch (Exception e)
                {
                    EventLogger.LogError(e.StackTrace + e.Message, "");
                }
            }
            return mobileNumber;
        }

        internal static void SaveMobileNumberToRegistry(String mobileNumber)
        {
            EventLogger.LogDebug("Saving sender mobile number to registry.", "");
            try
            {
                // The key is opened writable because SetValue fails on a read-only handle.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CaldeDor\\", true))
                {
                    if (key != null)
                    {
                        key.SetValue("SenderMobilePhoneNumber", mobileNumber);
                    }
                    else
                    {
                        // Creates the subkey when it does not yet exist.
                        using (RegistryKey createdKey = Registry.CurrentUser.CreateSubKey("Software\\CaldeDor\\"))
                        {
                            createdKey.SetValue("SenderMobilePhoneNumber", mobileNumber);
                        }
                    }
                }
                EventLogger.LogDebug("Successfully saved sender mobile phone number to registry.", "");
            }
            catch (Exception e)
            {
                // Exceptions are swallowed, so callers get no signal that the save failed.
                EventLogger.LogError(e.Message + e.StackTrace, "");
            }
        }

    }
}
