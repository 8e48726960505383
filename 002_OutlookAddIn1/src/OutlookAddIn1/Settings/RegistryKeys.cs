/*
 * Registry subkey paths held as compile-time constants. The DLP entries are complete paths with no
 * trailing backslash, and CALDEDOR_OUTLOOK_PLUGIN already begins with the Software prefix.
 */
namespace OutlookAddIn1.Settings
{
    /// <summary>
    /// Registry path pieces. The constants ending in a backslash are meant to be joined, for
    /// example SOFTWARE + CALDEDOR + USERS gives Software\CaldeDor\Users\.
    /// </summary>
    class RegistryKeys
    {
        /// <summary>
        /// The DLP paths lack both the Software prefix and a trailing backslash, so anything
        /// appended to them needs its own separator.
        /// </summary>
        public const string CONTENT_REGEX = @"CaldeDor\DLP\ContentRegex";
        public const string SOFTWARE = @"Software\";
        public const string DLP_ACTIONS = @"CaldeDor\DLP\DLPActions";
        public const string DLP_MESSAGES = @"CaldeDor\DLP\DLPMessages";
        public const string DLP_RECIPIENT_MESSAGES = @"CaldeDor\DLP\DLPRecipientMessages";
        public const string DLP_MESSAGE_TITLES = @"CaldeDor\DLP\DLPMessageTitles";
        public const string DLP_RECIPIENT_MESSAGE_TITLES = @"CaldeDor\DLP\DLPRecipientMessageTitles";
        public const string RECIPIENT_REGEX = @"CaldeDor\DLP\RecipientRegex";
        public const string CALDEDOR = @"CaldeDor\";
        public const string USERS = @"Users\" ;
        public const string UPDATES = @"Updates\";
        public const string USER_REGISTRATION_COMPLETED = @"RegistrationCompleted\";
        public const string USER_REGISTRATION_PREFERENCE = @"RegistrationPreference\";
        /// <summary>
        /// Already starts with Software\, so adding SOFTWARE in front would double that segment.
        /// </summary>
        public const string CALDEDOR_OUTLOOK_PLUGIN = @"Software\CaldeDor\CaldeDor Outlook Plugin";
    }
}
