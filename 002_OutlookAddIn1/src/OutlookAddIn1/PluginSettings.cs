using System.Linq;

namespace OutlookAddIn1
{
    /// <summary>
    /// The settings the server hands out in mailPluginSettings.jsp, filled by
    /// APIManager.RetrieveSettings. One instance serves the whole add-in. Sizes are in MiB.
    /// </summary>
    public class PluginSettings
    {
        public static PluginSettings Instance { get; } = new PluginSettings();

        public long AttachmentSize { get; set; }
        /// <summary>-1 turns placeholder attachments off.</summary>
        public long SymbolicLinkTreshold { get; set; } = -1;
        public int MaxDownloads { get; set; }
        public int MaxDaysToStore { get; set; }
        public bool MaxDownloadsEditable { get; set; }
        public bool MaxDaysToStoreEditable { get; set; }
        public bool SmsAuthenticationEnabled { get; set; }
        public bool SmsAuthenticationMandatory { get; set; }
        public bool PasswordMandatory { get; set; }
        public bool TransferProtectionMandatory { get; set; }
        public string HostName { get; set; }
        public bool SendToLocalDomains { get; set; }
        public string[] InternalDomains { get; set; } = new string[0];

        /// <summary>
        /// The texts may be fetched again in a recipient's language; the Original* copies keep the
        /// first load so ResetMailTexts can put them back.
        /// </summary>
        public string MailText { get; set; }
        public string OriginalMailText { get; set; }
        public string InviteText { get; set; }
        public string OriginalInviteText { get; set; }
        public string SummaryText { get; set; }
        public string OriginalSummaryText { get; set; }
        public string MailEncryptionSubject { get; set; }
        public string OriginalMailEncryptionSubject { get; set; }
        public string MailEncryptionBody { get; set; }
        public string OriginalMailEncryptionBody { get; set; }

        public bool MailEncryptionEnabled { get; set; }
        public bool RestoreOriginalMail { get; set; }
        public bool RestoreUseSeparateFolder { get; set; }
        public bool RestoreFolderInsideSentItems { get; set; }
        public string RestoreFolderName { get; set; }
        public bool Nta7516Enabled { get; set; }
        public bool RegistrationMandatory { get; set; }
        /// <summary>True once the server has sent registrationMandatory at all.</summary>
        public bool RegistrationSettingPresent { get; set; }
        /// <summary>The server's version.</summary>
        public string Version { get; set; }
        public bool DlpContentEnabled { get; set; }
        public bool DlpRecipientEnabled { get; set; }
        public CompatibilityState ServerCompatibilityState { get; set; }

        /// <summary>
        /// The default Outlook account, set at start; used when a mail does not tell its sender.
        /// </summary>
        public string AccountName { get; set; }
        public string AccountSmtpAddress { get; set; }

        public void ResetMailTexts()
        {
            MailText = OriginalMailText;
            InviteText = OriginalInviteText;
            SummaryText = OriginalSummaryText;
            MailEncryptionSubject = OriginalMailEncryptionSubject;
            MailEncryptionBody = OriginalMailEncryptionBody;
        }

        public override string ToString()
        {
            return "PluginSettings { " + string.Join(", ", GetType().GetProperties()
                .Where(property => property.Name != nameof(Instance))
                .Select(property => property.Name + ": " + Show(property.GetValue(this)))) + " }";
        }

        private static string Show(object value)
        {
            return value is string[] list ? "[" + string.Join(" ", list) + "]" : value?.ToString();
        }
    }
}
