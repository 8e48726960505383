/*
 * Checks what the add-in loaded at startup from the fixture's server and registry, and how a
 * registry value or a missing API key changes that. Tests that edit the registry or server
 * settings call ReloadConfig and ReloadPluginSettings so the add-in reads them again, and restore
 * the registry and server defaults in finally.
 */
using System.Diagnostics;
using System.Linq;
using OutlookAddIn1.Settings;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    [Collection("AddIn")]
    public class StartupTests
    {
        private readonly AddInFixture fixture;

        public StartupTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartupLoadsTheServerSettingsAndPasswordRules()
        {
            // The expected values are the server defaults the fixture serves: attachment size 10,
            // threshold 20, encryption on, two password rules.
            Assert.Equal("localhost:" + fixture.ServerPort, PluginSettings.Instance.HostName);
            Assert.Equal(10, PluginSettings.Instance.AttachmentSize);
            Assert.Equal(20, PluginSettings.Instance.SymbolicLinkTreshold);
            Assert.True(PluginSettings.Instance.MailEncryptionEnabled);
            Assert.StartsWith("<p>Files have been sent to you through CaldeDor.", PluginSettings.Instance.MailText);
            Assert.Equal(2, CaldeDor.PasswordRules.Rules.Count);
            using (var log = new EventLog(EventLog.LogNameFromSourceName("CaldeDor", ".")))
            {
                // Startup has to have logged under the "CaldeDor" source that it loaded the server
                // settings.
                Assert.Contains(log.Entries.Cast<EventLogEntry>(), e => e.Source == "CaldeDor" && e.Message.Contains("CaldeDor has loaded the server settings."));
            }
        }

        /// <summary>
        /// A registry value counts once it is set, even to false, and then wins over the server's.
        /// </summary>
        [Theory]
        [InlineData(null, "Yes", true)]
        [InlineData("false", "Yes", false)]
        [InlineData("1", "No", true)]
        public void ARegistrySettingWinsOverTheServers(string registryValue, string serverValue, bool expected)
        {
            try
            {
                // The null row sets no registry value, so the server's "Yes" decides; "false"
                // overrides a "Yes" and "1" counts as true over a "No".
                if (registryValue != null)
                {
                    fixture.SetRegistry("DlpContentEnabled", registryValue);
                }
                fixture.ReloadConfig();
                fixture.EditServerSettings(settings => settings["mailSettings"]["dlpContentEnabled"] = serverValue);
                fixture.ReloadPluginSettings();

                // GetValue is given the server value and the registry value and returns whichever
                // counts.
                Assert.Equal(expected, SettingValueManager<bool>.GetValue(PluginSettings.Instance.DlpContentEnabled, Config.Instance.DlpContentEnabled));
            }
            finally
            {
                // Deleting runs even when no value was set, so every row ends with no registry
                // value.
                fixture.DeleteRegistry("DlpContentEnabled");
                fixture.ReloadConfig();
                fixture.ResetServerSettings();
            }
        }

        [Fact]
        public void WithoutAnApiKeyTheServerIsNotAskedAndTheUserIsTold()
        {
            // The server answer is changed to 99 so that if the server were asked, AttachmentSize
            // would change from 10.
            fixture.EditServerSettings(settings => settings["mailSettings"]["attachmentSize"] = "99");
            fixture.DeleteRegistry("APIKey");
            fixture.ReloadConfig();
            try
            {
                // The async call is run to completion synchronously with GetAwaiter().GetResult().
                var result = APIManager.RetrieveInitialSettings("en").GetAwaiter().GetResult();

                Assert.True(result.IsError());
                Assert.Equal(Text.GetString("noAPIKeyError"), result.GetErrorMessage());
                // Still 10, so no settings were fetched without a key.
                Assert.Equal(10, PluginSettings.Instance.AttachmentSize);
            }
            finally
            {
                // Puts the fixture's key back so later tests can reach the server.
                fixture.SetRegistry("APIKey", AddInFixture.ApiKey);
                fixture.ReloadConfig();
                fixture.ResetServerSettings();
            }
        }
    }
}
