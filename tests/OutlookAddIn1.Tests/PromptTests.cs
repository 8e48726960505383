using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;
using OlInspectorClose = Microsoft.Office.Interop.Outlook.OlInspectorClose;

namespace OutlookAddIn1.Tests
{
    /// <summary>
    /// The prompts of a send: no connection, user registration and secure send.
    /// </summary>
    [Collection("AddIn")]
    public class PromptTests
    {
        private const string UserKey = @"Software\CaldeDor\Users\user@example.com";

        private readonly AddInFixture fixture;

        public PromptTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Without the server the send stops at the no-connection dialog; where allowed, that dialog
        /// sends the mail without CaldeDor.
        /// </summary>
        [Theory]
        [InlineData(false, "backToMessage", false)]
        [InlineData(true, "sendWithoutCaldedor", true)]
        public void WithoutTheServerTheNoConnectionDialogAsks(bool allowFailedConnection, string button, bool sent)
        {
            OutlookInspector inspector = NewCaldeDorMail("No server");
            OutlookMailItem mail = inspector.Item;
            int transfers = fixture.Transfers().Count;
            try
            {
                if (allowFailedConnection)
                {
                    fixture.SetRegistry("AllowFailedConnection", "true");
                }
                UseServerPort(FreePort());

                List<string> shown = Send(mail, new Dictionary<string, string> { [T("sendingNotPossible")] = T(button) });

                Assert.Equal(new[] { T("sendingNotPossible") + ": " + (allowFailedConnection ? T("sendWithoutCaldedor") + ", " : "") + T("backToMessage") }, shown);
                Assert.Equal(sent, fixture.WaitFor(() => mail.Sent, sent ? 30000 : 1000));
                Assert.Equal(1, fixture.Ui(() => mail.Attachments.Count));
                Assert.Equal(transfers, fixture.Transfers().Count);
            }
            finally
            {
                fixture.DeleteRegistry("AllowFailedConnection");
                UseServerPort(fixture.ServerPort);
                Discard(inspector);
            }
        }

        /// <summary>
        /// The registration dialog's button goes on with the send; closing the required one stops
        /// it and keeps the mail in the drafts; closing the optional one goes on.
        /// </summary>
        [Theory]
        [InlineData("Yes", "ReceiveRegistrationEmail", new[] { "UserRegistrationRequiredTitle" }, true)]
        [InlineData("Yes", null, new[] { "UserRegistrationRequiredTitle", "SaveConceptTitle" }, false)]
        [InlineData("No", null, new[] { "UserRegistrationOptionalTitle" }, true)]
        public void WithoutAUserApiKeyTheServersRegistrationIsAskedFor(string mandatory, string button, string[] titles, bool sent)
        {
            OutlookInspector inspector = NewCaldeDorMail("Registration");
            OutlookMailItem mail = inspector.Item;
            int transfers = fixture.Transfers().Count;
            try
            {
                RequireRegistration(mandatory);

                List<string> shown = Send(mail, new Dictionary<string, string>
                {
                    [T("UserRegistrationRequiredTitle")] = button == null ? null : T(button),
                    [T("UserRegistrationOptionalTitle")] = button == null ? null : T(button),
                    [T("SaveConceptTitle")] = T("ok")
                });

                Assert.Equal(titles.Select(T), shown.Select(s => s.Substring(0, s.IndexOf(':'))));
                Assert.Equal(sent, fixture.WaitFor(() => mail.Sent, sent ? 30000 : 1000));
                Assert.Equal(transfers + (sent ? 1 : 0), fixture.Transfers().Count);
                if (!sent)
                {
                    fixture.Ui(() => Assert.Contains(mail, fixture.App.MailSession.Drafts.MailItems));
                }
            }
            finally
            {
                ResetRegistration();
                Discard(inspector);
            }
        }

        [Fact]
        public void ARegisteredSenderIsNotAskedAndSendsItsUserApiKey()
        {
            OutlookInspector inspector = NewCaldeDorMail("Registered");
            OutlookMailItem mail = inspector.Item;
            try
            {
                RequireRegistration("Yes");
                Registry.SetValue(@"HKEY_CURRENT_USER\" + UserKey, "OutlookUserAPIKey", "device-key-1");

                Assert.Empty(Send(mail, new Dictionary<string, string>()));
                Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
                JObject transfer = fixture.Transfers().Last();
                Assert.Equal("Registered", (string)transfer["subject"]);
                Assert.Equal("device-key-1", (string)transfer["deviceApiKey"]);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);
                ResetRegistration();
                Discard(inspector);
            }
        }

        /// <summary>
        /// With ForceSafeSend a mail that would go out without CaldeDor (here a small file to a
        /// colleague) gets the choice; one that goes through CaldeDor anyway does not.
        /// </summary>
        [Theory]
        [InlineData(false, "sendSecure", true, true)]
        [InlineData(false, "sendQuickly", true, false)]
        [InlineData(true, null, false, true)]
        public void ForceSafeSendOffersToSendSecurely(bool toggle, string button, bool asked, bool throughCaldeDor)
        {
            const string body = "<html><body><p>Safe?</p></body></html>";
            OutlookInspector inspector = fixture.NewMail("colleague@example.com", "Safe send", body);
            OutlookMailItem mail = inspector.Item;
            int transfers = fixture.Transfers().Count;
            try
            {
                fixture.SetRegistry("ForceSafeSend", "true");
                fixture.ReloadConfig();
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("small.txt", 100));
                    fixture.Host.Click("sendWithCaldeDor", inspector, toggle);
                });

                List<string> shown = Send(mail, new Dictionary<string, string> { [T("ForceSafeSend")] = button == null ? null : T(button) });

                Assert.Equal(asked ? new[] { T("ForceSafeSend") + ": " + T("sendQuickly") + ", " + T("sendSecure") } : new string[0], shown);
                Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
                Assert.Equal(transfers + (throughCaldeDor ? 1 : 0), fixture.Transfers().Count);
                fixture.Ui(() =>
                {
                    Assert.Equal(throughCaldeDor ? 0 : 1, mail.Attachments.Count);
                    Assert.Equal(!throughCaldeDor, mail.HTMLBody == body);
                });
            }
            finally
            {
                fixture.DeleteRegistry("ForceSafeSend");
                fixture.ReloadConfig();
                Discard(inspector);
            }
        }

        private static string T(string key)
        {
            return Text.GetString(key);
        }

        /// <summary>
        /// A compose window on a mail with a file and the ribbon's "send with CaldeDor" pressed.
        /// </summary>
        private OutlookInspector NewCaldeDorMail(string subject)
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", subject);
            fixture.Ui(() =>
            {
                inspector.Item.Attachments.Add(fixture.MakeFile("a.txt", 100));
                fixture.Host.Click("sendWithCaldeDor", inspector, true);
            });
            return inspector;
        }

        /// <summary>
        /// Sends the mail as Outlook does. Each modal window that shows is answered by clicking the
        /// button that <paramref name="answers"/> gives for its title, or by closing it (no entry,
        /// or null). Returns "title: button texts" of each window in the order they showed.
        /// </summary>
        private List<string> Send(OutlookMailItem mail, Dictionary<string, string> answers)
        {
            var shown = new List<string>();
            var answered = new HashSet<Form>();
            Task send = Task.Run(() => fixture.Ui(() => mail.Send()));
            Assert.True(fixture.WaitFor(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !answered.Contains(f)).ToList())
                {
                    answered.Add(form);
                    List<Button> buttons = AllControls(form).OfType<Button>().ToList();
                    shown.Add(form.Text + ": " + string.Join(", ", buttons.Select(b => b.Text)));
                    Button button = buttons.FirstOrDefault(b => answers.TryGetValue(form.Text, out string text) && b.Text == text);
                    if (button != null)
                    {
                        button.PerformClick();
                    }
                    else
                    {
                        form.Close();
                    }
                }
                return send.IsCompleted;
            }), "the send did not end");
            send.GetAwaiter().GetResult();
            return shown;
        }

        /// <summary>
        /// Points the add-in at another port of localhost, as a changed Server value at start would.
        /// </summary>
        private void UseServerPort(int port)
        {
            fixture.SetRegistry("Server", "localhost:" + port);
            fixture.ReloadConfig();
        }

        private void RequireRegistration(string mandatory)
        {
            fixture.EditServerSettings(settings => settings["mailSettings"]["registrationMandatory"] = mandatory);
            fixture.ReloadPluginSettings();
        }

        /// <summary>
        /// The default settings have no registrationMandatory, and a settings load leaves what it
        /// does not get as it was.
        /// </summary>
        private void ResetRegistration()
        {
            fixture.ResetServerSettings();
            PluginSettings.Instance.RegistrationMandatory = false;
            PluginSettings.Instance.RegistrationSettingPresent = false;
        }

        private void Discard(OutlookInspector inspector)
        {
            fixture.Ui(() =>
            {
                if (!inspector.Item.Sent)
                {
                    inspector.Close(OlInspectorClose.olDiscard);
                }
            });
        }
    }
}
