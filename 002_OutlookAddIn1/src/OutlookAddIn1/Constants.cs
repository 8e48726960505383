/*
 * Shared strings: the plugin download link, the update-check URL that GetLatestPluginVersion
 * fetches, and a retry label.
 */
namespace OutlookAddIn1
{
    public static class Constants
    {
        public static string LINK = "https://updates.vendor.example/downloads/plugin/outlook_plugin_latest.zip";
        public static string UPDATE_URL = "http://updates.vendor.example/downloads/plugin/latest";
        public static string TRY_AGAIN = "Try again";
    }
}
