using Microsoft.Win32;
using OutlookAddIn1.Settings;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.Globalization;

namespace OutlookAddIn1
{
    /// <summary>
    /// The local configuration: the values under Software\CaldeDor, read once, first from
    /// HKEY_LOCAL_MACHINE and then from HKEY_CURRENT_USER, so a user value wins. A setting that the
    /// server also gives is a SettingValue, which tells "not set" apart; see SettingValueManager.
    /// </summary>
    public class Config
    {
        private const string CALDEDOR_KEY = RegistryKeys.SOFTWARE + RegistryKeys.CALDEDOR;
        private const string IGNORE_VERSION = "IgnoreVersion";

        public static Config Instance { get; } = new Config();

        public string APIKey { get; private set; }
        /// <summary>The server's host and port, without "https://".</summary>
        public string Server { get; private set; }
        /// <summary>Null when no language is configured.</summary>
        public string Language { get; private set; }
        public bool AllowFailedConnection { get; private set; }
        public bool ForceUseCaldeDorForAttachments { get; private set; }
        public bool SetDefaultUseCaldeDorForAttachments { get; private set; }
        public bool ForceUseCaldeDorForMessageAndAttachments { get; private set; }
        /// <summary>In MiB; the registry value is named AttachmentSizeTreshold.</summary>
        public SettingValue<long> SymbolicLinkTreshold { get; private set; } = new SettingValue<long>();
        public bool RestoreOriginalMail { get; private set; }
        public bool ForceSafeSend { get; private set; }
        public SettingValue<bool> DlpContentEnabled { get; private set; } = new SettingValue<bool>();
        public SettingValue<bool> DlpRecipientEnabled { get; private set; } = new SettingValue<bool>();
        /// <summary>Turns on the debug entries in the event log.</summary>
        public bool DebugMode { get; private set; }
        /// <summary>How many times startup tries to reach the server; 0 when not configured.</summary>
        public int StartupConnectionRetryCount { get; private set; }
        public bool CheckForNewVersion { get; private set; }

        private string ignoreVersion;

        /// <summary>
        /// The add-in version the user chose to skip, or "". Read from the registry at each call,
        /// under Software\CaldeDor\Updates where "Skip this version" writes it, so a choice made
        /// in this session counts at once.
        /// </summary>
        public string IgnoreVersion
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CALDEDOR_KEY + RegistryKeys.UPDATES))
                    {
                        string skipped = key?.GetValue(IGNORE_VERSION) as string;
                        if (skipped != null)
                        {
                            return skipped;
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLogger.LogError("Could not read the version to skip: " + e.Message);
                }
                return ignoreVersion ?? "";
            }
        }

        private Config()
        {
            Read(Registry.LocalMachine);
            Read(Registry.CurrentUser);
        }

        private void Read(RegistryKey root)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(CALDEDOR_KEY))
                {
                    if (key == null)
                    {
                        return;
                    }
                    foreach (string name in key.GetValueNames())
                    {
                        Result<RegistrySetting> setting = RegistrySettingRetriever.Get(name);
                        if (setting.IsSuccess())
                        {
                            Apply(setting.GetValue(), Convert.ToString(key.GetValue(name), CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not read the configuration from " + root.Name + ": " + e.Message);
            }
        }

        private void Apply(RegistrySetting setting, string value)
        {
            try
            {
                switch (setting)
                {
                    case RegistrySetting.API_KEY: APIKey = value; break;
                    case RegistrySetting.SERVER: Server = value; break;
                    case RegistrySetting.LANGUAGE: Language = value; break;
                    case RegistrySetting.ALLOW_FAILED_CONNECTION: AllowFailedConnection = ToBool(value); break;
                    case RegistrySetting.FORCE_USE_CALDEDOR_FOR_ATTACHMENTS: ForceUseCaldeDorForAttachments = ToBool(value); break;
                    case RegistrySetting.SET_DEFAULT_USE_CALDEDOR_FOR_ATTACHMENTS: SetDefaultUseCaldeDorForAttachments = ToBool(value); break;
                    case RegistrySetting.FORCE_USE_CALDEDOR_FOR_MESSAGE_AND_ATTACHMENTS: ForceUseCaldeDorForMessageAndAttachments = ToBool(value); break;
                    case RegistrySetting.SYMBOLIC_LINK_TRESHOLD: SymbolicLinkTreshold = new SettingValue<long>(long.Parse(value, CultureInfo.InvariantCulture)); break;
                    case RegistrySetting.RESTORE_ORIGINAL_MAIL: RestoreOriginalMail = ToBool(value); break;
                    case RegistrySetting.FORCE_SAFE_SEND: ForceSafeSend = ToBool(value); break;
                    case RegistrySetting.DLP_CONTENT_ENABLED: DlpContentEnabled = new SettingValue<bool>(ToBool(value)); break;
                    case RegistrySetting.DLP_RECIPIENT_ENABLED: DlpRecipientEnabled = new SettingValue<bool>(ToBool(value)); break;
                    case RegistrySetting.DEBUG_MODE: DebugMode = ToBool(value); break;
                    case RegistrySetting.STARTUP_CONNECTION_RETRY_COUNT: StartupConnectionRetryCount = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case RegistrySetting.CHECK_FOR_NEW_VERSION: CheckForNewVersion = ToBool(value); break;
                    case RegistrySetting.IGNORE_VERSION: ignoreVersion = value; break;
                }
            }
            catch (Exception)
            {
                EventLogger.LogError("The registry value for " + setting + " is not valid: " + value);
            }
        }

        /// <summary>
        /// Accepts "true"/"false" in any case and the DWORD values 1 and 0.
        /// </summary>
        private static bool ToBool(string value)
        {
            return bool.TryParse(value, out bool result) ? result : value == "1";
        }
    }
}
