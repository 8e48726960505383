/*
 * Holds download options for a transfer, all starting unset: null strings and SMS verification
 * off. ResetUserSettings restores every property to those starting values.
 */
namespace OutlookAddIn1.Settings
{
    public class DownloadSettings
    {
        public string Password { get; set; } = null;

        public string NumberOfDaysToStore { get; set; } = null;

        public string NumberOfTimesToDownload { get; set; } = null;

        public string DownloadLanguage { get; set; } = null;

        public bool SmsVerification { get; set; } = false;

        public void ResetUserSettings()
        {
            this.Password = null;
            this.NumberOfDaysToStore = null;
            this.NumberOfTimesToDownload = null;
            this.DownloadLanguage = null;
            this.SmsVerification = false;
        }

    }
}
