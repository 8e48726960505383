using Xunit;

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
            Assert.Equal("localhost:" + fixture.ServerPort, PluginSettings.Instance.HostName);
            Assert.Equal(10, PluginSettings.Instance.AttachmentSize);
            Assert.Equal(2, CaldeDor.PasswordRules.Rules.Count);
        }
    }
}
