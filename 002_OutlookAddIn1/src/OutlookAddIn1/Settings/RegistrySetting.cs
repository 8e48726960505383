namespace OutlookAddIn1.Settings
{
    /// <summary>
    /// The known values under Software\CaldeDor; RegistrySettingRetriever maps each registry value
    /// name to one of these.
    /// </summary>
    public enum RegistrySetting
    {
        API_KEY,
        USER_API_KEY,
        SERVER,
        LANGUAGE,
        ALLOW_FAILED_CONNECTION,
        FORCE_USE_CALDEDOR_FOR_ATTACHMENTS,
        SET_DEFAULT_USE_CALDEDOR_FOR_ATTACHMENTS,
        FORCE_USE_CALDEDOR_FOR_MESSAGE_AND_ATTACHMENTS,
        SYMBOLIC_LINK_TRESHOLD,
        STARTUP_CONNECTION_RETRY_COUNT,
        RESTORE_ORIGINAL_MAIL,
        RESTORE_USE_SEPARATE_FOLDER,
        RESTORE_FOLDER_INSIDE_SENT_ITEMS,
        RESTORE_FOLDER_NAME,
        FORCE_SAFE_SEND,
        DLP_CONTENT_ENABLED,
        DLP_RECIPIENT_ENABLED,
        DEBUG_MODE,
        APPDIR,
        SENDER_MOBILE_PHONE_NUMBER,
        CHECK_FOR_NEW_VERSION,
        IGNORE_VERSION
    }
}
