using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookAddIn1.View.Update;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    /// <summary>
    /// The update check asks the server stand-in's plain-http port (the fixture points
    /// Constants.UPDATE_URL there) for the latest add-in version.
    /// </summary>
    [Collection("AddIn")]
    public class UpdateTests
    {
        // Spelled as the add-in spells it: within one process Mono's registry keeps the key with
        // and without the final backslash apart.
        private const string UpdatesKey = @"Software\CaldeDor\Updates\";

        private readonly AddInFixture fixture;

        public UpdateTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ANewerVersionIsOfferedUntilTheUserSkipsIt()
        {
            string current = typeof(Ribbon).Assembly.GetName().Version.ToString();
            try
            {
                string[] texts = CheckForUpdates("1.0.1", true);

                Assert.NotNull(texts);
                Assert.Contains(texts, text => text.Contains(current) && text.Contains("1.0.1"));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UpdatesKey))
                {
                    Assert.Equal("1.0.1", key.GetValue("IgnoreVersion"));
                }
                Assert.Null(CheckForUpdates("1.0.1", false));
            }
            finally
            {
                ForgetSkippedVersion();
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// The add-in is version 1.0.0.0 (the csproj's Version); a part the server leaves out counts as 0.
        /// </summary>
        [Theory]
        [InlineData("1.0.0.0", null, false)]
        [InlineData("1.0.0", null, false)]
        [InlineData("0.9.9", null, false)]
        [InlineData("1.0.0.1", null, true)]
        [InlineData("1.2", "1.1", true)]
        public void OnlyANewerVersionThatIsNotSkippedIsOffered(string latest, string skipped, bool offered)
        {
            try
            {
                if (skipped != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UpdatesKey))
                    {
                        key.SetValue("IgnoreVersion", skipped);
                    }
                }

                Assert.Equal(offered, CheckForUpdates(latest, false) != null);
            }
            finally
            {
                ForgetSkippedVersion();
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// Runs the add-in's update check with <paramref name="latestVersion"/> at the server. An
        /// UpdateDialog that shows is answered with "Skip this version" or OK; returns the dialog's
        /// texts, or null when no update was offered.
        /// </summary>
        private string[] CheckForUpdates(string latestVersion, bool skip)
        {
            fixture.EditServerSettings(settings => settings["latestPluginVersion"] = latestVersion);
            Type provider = typeof(Ribbon).Assembly.GetType("OutlookAddIn1.Utilities.VersionNumberProvider");
            // Off this thread: when the server answers at once, the dialog shows before the call returns.
            Task check = Task.Run(() => fixture.Ui(() => (Task)provider.GetMethod("CheckForUpdates").Invoke(Activator.CreateInstance(provider), null)));

            string[] texts = null;
            Assert.True(fixture.WaitFor(() =>
            {
                UpdateDialog dialog = Application.OpenForms.OfType<UpdateDialog>().FirstOrDefault(form => form.Visible);
                if (dialog != null && texts == null)
                {
                    texts = AllControls(dialog).Select(control => control.Text).ToArray();
                    string button = Text.GetString(skip ? "updateSkipThisVersion" : "ok");
                    AllControls(dialog).OfType<Button>().Single(b => b.Text == button).PerformClick();
                }
                return check.IsCompleted;
            }), "the update check did not end");
            check.GetAwaiter().GetResult();
            return texts;
        }

        private static void ForgetSkippedVersion()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UpdatesKey))
            {
                key.DeleteValue("IgnoreVersion", false);
            }
        }
    }
}
