/*
 * Checks the compose ribbon that the add-in's Ribbon class serves to the test host: the labels,
 * state and images of its controls, that each callback named in its XML exists on Ribbon, that
 * Ribbon_Load invalidates the open mail, and that server and registry settings change what the
 * controls show. Each test opens a compose inspector through the fixture and discards it in
 * finally, after undoing any server or registry change it made.
 */
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    [Collection("AddIn")]
    public class RibbonTests
    {
        private readonly AddInFixture fixture;

        public RibbonTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The host's RibbonExtensibility is cast to Ribbon so the tests can call its callbacks and
        /// GetCustomUI directly.
        /// </summary>
        private Ribbon Ribbon => (Ribbon)fixture.Host.RibbonExtensibility;

        [Fact]
        public void ComposeRibbonShowsItsControlsAsTheServerAllows()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Ribbon");
            try
            {
                // Keys join kind and id, as in "toggleButton sendWithCaldeDor", so a control of
                // another kind than expected makes the lookups below throw.
                var controls = fixture.Ui(() => fixture.Host.GetComposeControls(inspector)).ToDictionary(c => c.Kind + " " + c.Id);
                Assert.Equal(Text.GetString("sendWithCaldeDorLabel"), controls["toggleButton sendWithCaldeDor"].Label);
                Assert.Equal(Text.GetString("transferOptionsLabel"), controls["button password"].Label);
                Assert.Equal(Text.GetString("mailEncryptionLabel"), controls["button sendEncrypted"].Label);
                Assert.Equal(Text.GetString("inviteLabel"), controls["button invite"].Label);
                Assert.True(controls["toggleButton sendWithCaldeDor"].Enabled);
                Assert.False(controls["toggleButton sendWithCaldeDor"].Pressed);
                Assert.True(controls["button sendEncrypted"].Visible);
                // Only the three buttons are checked for an image; the toggle is not.
                Assert.All(new[] { "password", "sendEncrypted", "invite" }, id => Assert.NotNull(controls["button " + id].Image));

                XDocument xml = XDocument.Parse(Ribbon.GetCustomUI(AddInHost.ComposeRibbonId));
                // Every attribute whose local name starts with "get" or "on" is taken as a
                // callback name, e.g. a getLabel or onAction value.
                var callbacks = xml.Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on")).Select(a => a.Value);
                // GetMethod finds only public methods, so each callback has to be public on
                // Ribbon.
                Assert.All(callbacks, name => Assert.NotNull(typeof(Ribbon).GetMethod(name)));

                int invalidations = fixture.Host.RibbonUI.Invalidations;
                fixture.Ui(() => Ribbon.Ribbon_Load(fixture.Host.RibbonUI));
                // Invalidations only has to grow, showing Ribbon_Load reached the already open
                // mail.
                Assert.True(fixture.Host.RibbonUI.Invalidations > invalidations, "Ribbon_Load did not reach the open mail");

                // Switching encryption off on the server and reloading must hide sendEncrypted on
                // the mail that is already open.
                fixture.EditServerSettings(settings => settings["mailSettings"]["mailEncryptionEnabled"] = "No");
                fixture.ReloadPluginSettings();
                Assert.False(fixture.Ui(() => fixture.Host.GetComposeControls(inspector)).Single(c => c.Id == "sendEncrypted").Visible);
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Under a forced configuration the toggle is on and cannot be switched off.
        /// </summary>
        [Theory]
        [InlineData("ForceUseCaldeDorForAttachments")]
        [InlineData("ForceUseCaldeDorForMessageAndAttachments")]
        public void ForcedModeKeepsTheToggleOn(string registryValue)
        {
            // The registry value is read only after ReloadConfig.
            fixture.SetRegistry(registryValue, "true");
            fixture.ReloadConfig();
            OutlookInspector inspector = null;
            try
            {
                inspector = fixture.NewMail("someone@other.org", "Forced");
                // Tries to switch the toggle off through its callback; in forced mode it stays
                // pressed.
                fixture.Ui(() => Ribbon.SendWithCaldeDorToggle(new HostRibbonControl("sendWithCaldeDor", inspector), false));

                RibbonControlState toggle = fixture.Ui(() => fixture.Host.GetComposeControls(inspector)).Single(c => c.Id == "sendWithCaldeDor");
                Assert.False(toggle.Enabled);
                Assert.True(toggle.Pressed);
            }
            finally
            {
                // Deleting and reloading stops the forced mode from reaching later tests.
                fixture.DeleteRegistry(registryValue);
                fixture.ReloadConfig();
                // NewMail may throw before inspector is assigned, so there may be nothing to
                // close.
                if (inspector != null)
                {
                    fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
                }
            }
        }
    }
}
