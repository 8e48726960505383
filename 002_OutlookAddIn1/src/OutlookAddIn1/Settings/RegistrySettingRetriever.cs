/*
 * Maps registry value names to RegistrySetting values through a fixed dictionary. It returns a
 * success Result for a known name and an error Result with a message for any other name, and logs
 * both outcomes at info level.
 */
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System.Collections.Generic;

namespace OutlookAddIn1.Settings
{
    public class RegistrySettingRetriever
    {
        /// <summary>
        /// Lookups use the default case-sensitive comparer, so "DebugMode" is found but "debugmode"
        /// is not. The key "AttachmentSizeTreshold" maps to SYMBOLIC_LINK_TRESHOLD.
        /// </summary>
        private static readonly Dictionary<string, RegistrySetting> registrySettingDictionary = new Dictionary<string, RegistrySetting>()
        {
            {"APIKey",RegistrySetting.API_KEY},
            {"OutlookUserAPIKey", RegistrySetting.USER_API_KEY },
            {"Server",RegistrySetting.SERVER},
            {"Language",RegistrySetting.LANGUAGE  },
            {"AllowFailedConnection",RegistrySetting.ALLOW_FAILED_CONNECTION  },
            {"ForceUseCaldeDorForAttachments",RegistrySetting.FORCE_USE_CALDEDOR_FOR_ATTACHMENTS  },
            {"SetDefaultUseCaldeDorForAttachments" ,RegistrySetting.SET_DEFAULT_USE_CALDEDOR_FOR_ATTACHMENTS },
            {"ForceUseCaldeDorForMessageAndAttachments" ,RegistrySetting.FORCE_USE_CALDEDOR_FOR_MESSAGE_AND_ATTACHMENTS },
            {"AttachmentSizeTreshold",RegistrySetting.SYMBOLIC_LINK_TRESHOLD  },
            {"StartupConnectionRetryCount" ,RegistrySetting.STARTUP_CONNECTION_RETRY_COUNT },
            {"RestoreOriginalMail",RegistrySetting.RESTORE_ORIGINAL_MAIL  },
            {"RestoreUseSeparateFolder",RegistrySetting.RESTORE_USE_SEPARATE_FOLDER  },
            {"RestoreFolderInsideSentItems",RegistrySetting.RESTORE_FOLDER_INSIDE_SENT_ITEMS  },
            {"RestoreFolderName",RegistrySetting.RESTORE_FOLDER_NAME  },
            {"ForceSafeSend",RegistrySetting.FORCE_SAFE_SEND   },
            {"DlpContentEnabled",RegistrySetting.DLP_CONTENT_ENABLED   },
            {"DlpRecipientEnabled",RegistrySetting.DLP_RECIPIENT_ENABLED   },
            {"DebugMode" ,RegistrySetting.DEBUG_MODE },
            {"APPDIR" ,RegistrySetting.APPDIR },
            {"SenderMobilePhoneNumber" ,RegistrySetting.SENDER_MOBILE_PHONE_NUMBER },
            {"CheckForNewVersion" ,RegistrySetting.CHECK_FOR_NEW_VERSION },
            {"IgnoreVersion", RegistrySetting.IGNORE_VERSION }
        };

        public static Result<RegistrySetting> Get(string valueName)
        {
            // A null valueName makes TryGetValue throw ArgumentNullException, and nothing here
            // catches it.
            if (registrySettingDictionary.TryGetValue(valueName, out RegistrySetting registrySetting))
            {
                EventLogger.LogInfo("Valid registry setting found for valueName: " + valueName, "");
                return Result<RegistrySetting>.Success(registrySetting);
            }

            // An unknown name does not raise an exception. The caller gets an error Result that
            // carries the same text as the log entry.
            EventLogger.LogInfo("The found registry value: " + valueName + ", is not a valid CaldeDor Registry setting.", "");
            return Result<RegistrySetting>.Error("The found registry value: " + valueName + ", is not a valid CaldeDor Registry setting.");
        }
    }
}
