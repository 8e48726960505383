/*
 * Reads this assembly's version, asks the server for the latest plugin version, and compares
 * versions in two ways. One check tests whether the add-in is at least the server's version. The
 * other opens an update dialog when the server's version is newer and not the one marked as
 * ignored. The ignored version is written under the current user's registry key. Read failures
 * give an empty string or false.
 */
using Microsoft.Win32;
using OutlookAddIn1.View.Update;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace OutlookAddIn1.Utilities
{
    class VersionNumberProvider
    {
        public string GetVersion()
        {
            string version = "";

            try
            {
                version = "v " + this.GetVersionNumber();
            }
            catch { };

            return version;
        }

        public string GetVersionNumber()
        {
            string version = "";

            try
            {
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch(Exception exception)
            {
                EventLogger.LogError(exception.StackTrace);
            }

            return version;
        }

        public async Task<string> GetCaldeDorLatestPluginVersion()
        {
            // Strips newline characters from both ends of the server reply, so parsing and the
            // ignore comparison see the bare version text.
            return (await (APIManager.GetLatestPluginVersion())).Trim('\n'); 
        }

        internal bool IsServerVersionCompatible(string version)
        {
            if (string.IsNullOrEmpty(version)) return false;
            try
            {
                Version addinVersion = new Version(PluginSettings.Instance.Version);
                Version serverVersion = new Version(version);
                // The check is true when the add-in is equal or newer: with 2.1 against 2.0.5,
                // minor 1 beats 0, so it is compatible.
                return addinVersion.CompareTo(serverVersion) >= 0;
            }
            catch (Exception e)
            {
                EventLogger.LogError("Failed to determine if server version is compatible. Error: " + e.Message);
                return false;
            }
        }

        public async Task CheckForUpdates()
        {
            // The full four-part version: a part the server leaves out then never counts as newer.
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            string latestVersion = await GetCaldeDorLatestPluginVersion();
            // An unparseable reply throws here, and nothing in this method catches it.
            Version latestPluginVersion = new Version(latestVersion);

            EventLogger.LogInfo("LATEST VERSION " + latestPluginVersion.ToString());
            EventLogger.LogInfo("CURRENT VERSION " + currentVersion.ToString());

            if (latestPluginVersion.CompareTo(currentVersion) > 0 && !GetIgnoreVersion().Equals(latestVersion))
            {
                EventLogger.LogInfo("Update available");
                UpdateDialog updateDialog = new UpdateDialog(currentVersion.ToString(), latestVersion);
                updateDialog.ShowDialog();
            }
        }

        private string GetIgnoreVersion()
        {
            return Config.Instance.IgnoreVersion;
        }

        public void SetIgnoreVersion(string version)
        {
            // CreateSubKey opens the key or creates it, and the using block disposes the handle
            // after the write.
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(@"Software\CaldeDor\Updates\"))
            {
                registryKey.SetValue("IgnoreVersion", version);
            }
        }
    }
}
