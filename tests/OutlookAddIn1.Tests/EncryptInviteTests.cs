/*
 * Sends mail through the add-in's encrypted-send and invite buttons against the local test server,
 * then checks what the server recorded and what the mail became. Encrypted sends are checked
 * through the last transfer record and its stored files. Invites are checked through the id that
 * ClickInvite reads from the body's link and the lines that Invites reads from the server's
 * invites.jsonl. Tests that change server settings call ResetServerSettings in a finally block,
 * and tests that leave a compose window open close it there with olDiscard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    [Collection("AddIn")]
    public class EncryptInviteTests
    {
        /// <summary>
        /// Start of the block that Invite puts at the top of the HTML body; ClickInvite waits until
        /// the body begins with it.
        /// </summary>
        private const string InviteBlock = "<div class='InviteClass'>";

        private readonly AddInFixture fixture;

        public EncryptInviteTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SendEncryptedStoresTheMessageAtTheServerAndSendsTheEncryptionMail()
        {
            const string body = "<html><body><p>Meet at noon</p></body></html>";
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Secret plans", body);
            OutlookMailItem mail = inspector.Item;
            fixture.Ui(() => mail.Attachments.Add(fixture.MakeFile("plan.pdf", 300)));
            // An encrypted mail needs a password or SMS; the protection window asks for it.
            fixture.Answer<SettingsView>(view =>
            {
                // SetPassword comes from AddInFixture through the static using; the handler is
                // registered before the click so the window the send opens is filled and accepted.
                SetPassword(view, "Secret123");
                ((Button)view.AcceptButton).PerformClick();
            });
            // The click starts the encrypted send, which finishes later, so WaitFor polls for
            // Sent.
            fixture.Ui(() => fixture.Host.Click("sendEncrypted", inspector));

            Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
            // The last transfer record belongs to this send; its transferId names the stored files
            // and must appear in the download link.
            JObject transfer = fixture.Transfers().Last();
            string id = (string)transfer["transferId"];
            // Encryption is recorded as the string "true", and the original HTML body travels to
            // the server as the transfer's comment.
            Assert.Equal("true", (string)transfer["useEncryption"]);
            Assert.Equal(body, (string)transfer["comment"]);
            Assert.Equal(new[] { "plan.pdf" }, fixture.TransferFiles(id));
            // Only the first 8 characters of the conversation id label the message, in both the
            // subject and the notice text.
            string cid = ((string)transfer["conversationId"]).Substring(0, 8);
            fixture.Ui(() =>
            {
                Assert.Equal("Secure message " + cid + " from user@example.com", mail.Subject);
                // The mail that actually goes out is only a notice with a download link; the
                // original text and the file are gone from it.
                Assert.StartsWith("<p>Outlook User (user@example.com) has sent you a secure message (" + cid + "). Read it here: ", mail.HTMLBody);
                Assert.Contains("download?id=" + id, mail.HTMLBody);
                Assert.DoesNotContain("Meet at noon", mail.HTMLBody);
                Assert.Equal(0, mail.Attachments.Count);
            });
        }

        [Fact]
        public void SendEncryptedWhenTheServerDisablesEncryptionShowsTheErrorAndSendsNothing()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Not encrypted");
            OutlookMailItem mail = inspector.Item;
            // Transfer count before the attempt, so the last check proves nothing was uploaded.
            int transfers = fixture.Transfers().Count;
            try
            {
                // The server switches encryption off and the add-in reloads its settings before
                // the callback runs.
                fixture.EditServerSettings(settings => settings["mailSettings"]["mailEncryptionEnabled"] = "No");
                fixture.ReloadPluginSettings();
                // AnswerError is set up before the call so the error window gets answered; the
                // returned function gives its text afterwards.
                Func<string> error = fixture.AnswerError();

                // The window's ribbon showed the button before the server turned encryption off, so
                // Office still calls the button's callback.
                fixture.Ui(() => ((Ribbon)fixture.Host.RibbonExtensibility).SendMailEncrypted(new HostRibbonControl("sendEncrypted", inspector)));

                // Compared with the add-in's own localized text, so the check holds in any UI
                // language.
                Assert.Contains(Text.GetString("mailEncryptionDisabled"), error());
                fixture.Ui(() => Assert.False(mail.Sent));
                Assert.Equal(transfers, fixture.Transfers().Count);
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        [Fact]
        public void InvitePutsTheServersInviteLinkOnTopAndTheSendRegistersIt()
        {
            const string body = "<html><body><p>Hi</p></body></html>";
            OutlookInspector inspector = fixture.NewMail("friend@other.org", "Send me files", body);
            OutlookMailItem mail = inspector.Item;

            string inviteId = ClickInvite(inspector);

            // The server's invite id is 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", inviteId);
            // The body ends with the block's closing tag followed by the unchanged original body,
            // so the invite went on top and nothing else moved.
            fixture.Ui(() => Assert.EndsWith("</div>" + body, mail.HTMLBody));
            fixture.Ui(() => mail.Send());
            Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
            // Single fails if the send registered this id twice or not at all.
            JObject invite = Invites().Single(i => (string)i["id"] == inviteId);
            // The invited recipient is the one who will send files to the user.
            Assert.Equal("friend@other.org", (string)invite["senderEmail"]);
            // The user who sent the invite is recorded as the receiver of the files to come.
            Assert.Equal("user@example.com", (string)invite["receiverEmail"]);
        }

        [Fact]
        public void WhenTheServerGivesNoInviteIdTheAddInMakesOne()
        {
            OutlookInspector inspector = fixture.NewMail("friend@other.org", "Local invite");
            try
            {
                // With another api key in the server settings, the test expects no invite id from
                // the server.
                fixture.EditServerSettings(settings => settings["apiKey"] = "another-key");

                string inviteId = ClickInvite(inspector);

                // The add-in's own id is 20 letters or digits, unlike the server's 32 hex
                // characters.
                Assert.Matches("^[A-Za-z0-9]{20}$", inviteId);
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// An invite counts only while its id is in the body: once the user deletes the invite text
        /// the mail goes out as it is and nothing is registered.
        /// </summary>
        [Fact]
        public void AnInviteTakenOutOfTheBodyIsNotRegistered()
        {
            OutlookInspector inspector = fixture.NewMail("friend@other.org", "Changed my mind");
            OutlookMailItem mail = inspector.Item;
            string inviteId = ClickInvite(inspector);

            fixture.Ui(() =>
            {
                // Replacing the whole HTML body removes the link and, with it, the invite id.
                mail.HTMLBody = "<html><body><p>No invite after all</p></body></html>";
                mail.Send();
            });

            Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
            // The send still goes through, but no invite line carries this id.
            Assert.DoesNotContain(Invites(), i => (string)i["id"] == inviteId);
        }

        [Fact]
        public void AnInviteToTwoRecipientsStopsTheSendWithItsMessage()
        {
            OutlookInspector inspector = fixture.NewMail("friend@other.org", "Two friends");
            OutlookMailItem mail = inspector.Item;
            try
            {
                // The second recipient is added before Invite, so the block is built for a mail
                // that already has two.
                fixture.Ui(() => mail.Recipients.Add("other.friend@other.org"));
                string inviteId = ClickInvite(inspector);
                Func<string> error = fixture.AnswerError();

                // The send is refused with the error window, which the test then checks, together
                // with no send and no registration.
                fixture.Ui(() => mail.Send());

                Assert.Contains(Text.GetString("inviteTooManyRecipientsError"), error());
                fixture.Ui(() => Assert.False(mail.Sent));
                Assert.DoesNotContain(Invites(), i => (string)i["id"] == inviteId);
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Clicks Invite and returns the invite id of the link it puts on top of the body.
        /// </summary>
        private string ClickInvite(OutlookInspector inspector)
        {
            // The Invite click changes the body after it returns, so the next line polls for the
            // block.
            fixture.Ui(() => fixture.Host.Click("invite", inspector));
            Assert.True(fixture.WaitFor(() => inspector.Item.HTMLBody.StartsWith(InviteBlock)), "no invite was put in the body");
            string body = fixture.Ui(() => inspector.Item.HTMLBody);
            // Captures what follows "sendFile.jsp?id=" up to a quote, which must come directly
            // after the id; a link ending in ?id=abc" gives abc.
            return System.Text.RegularExpressions.Regex.Match(body, "/CaldeDor/sendFile\\.jsp\\?id=([^\"&]+)\"").Groups[1].Value;
        }

        private List<JObject> Invites()
        {
            string path = Path.Combine(fixture.ServerData, "invites.jsonl");
            // One JSON object per line, blank lines skipped; a missing file means no invites yet.
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).Select(JObject.Parse).ToList() : new List<JObject>();
        }
    }
}
