/*
 * Drives sending through the add-in on the fixture's Outlook host. It covers uploading to the
 * local server when the toggle is pressed or when size and recipient domain qualify a mail,
 * keeping the toggle with a saved draft, stopping the send on a server error, and building the
 * transfer metadata. Most tests act on Outlook's thread through fixture.Ui, then poll with
 * fixture.WaitFor or SpinUntil for results that arrive later, and compare them with the transfers
 * the fixture's server recorded. Tests that change server settings or open windows undo that in
 * finally, because the classes of the "AddIn" collection share one fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Api;
using OutlookAddIn1.Mail;
using OutlookAddIn1.Recipient;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    [Collection("AddIn")]
    public class SendTests
    {
        private readonly AddInFixture fixture;

        public SendTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SendWithCaldeDorUploadsTheAttachmentsAndSendsTheLink()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Two files");
            OutlookMailItem mail = inspector.Item;
            fixture.Ui(() =>
            {
                mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                mail.Attachments.Add(fixture.MakeFile("b.pdf", 200));
                fixture.Host.Click("sendWithCaldeDor", inspector, true);
                mail.Send();
            });

            // The send finishes later, so the test polls until the mail is in Sent Items.
            Assert.True(fixture.WaitFor(() => fixture.App.MailSession.SentItems.MailItems.Contains(mail)), "the mail was not sent");
            // The last recorded transfer is taken to be this mail's.
            var transfer = fixture.Transfers().Last();
            // The transfer's "ids" value names the uploaded files on the server, listed in
            // attachment order.
            string id = (string)transfer["ids"];
            Assert.Equal(new[] { "a.txt", "b.pdf" }, fixture.TransferFiles(id));
            Assert.Equal("Two files", (string)transfer["subject"]);
            // rec0 is the first To recipient.
            Assert.Equal("someone@other.org", (string)transfer["rec0"]);
            // The sent mail carries no attachments; the link to the transfer stands in their
            // place.
            Assert.Equal(0, fixture.Ui(() => mail.Attachments.Count));
            Assert.Contains("download?id=" + id, fixture.Ui(() => mail.HTMLBody));
        }

        /// <summary>
        /// A mail in its own window is sent itself while a reply waits in the reading pane.
        /// </summary>
        [Fact]
        public void AMailInItsWindowIsSentWhileAReplyWaitsInTheReadingPane()
        {
            // A received mail with an inline reply open in the main window sets up a second draft
            // besides the one in its own window.
            OutlookMailItem original = fixture.Ui(() => fixture.App.AddReceivedMail("Ann Example", "ann@example.org", "Waiting reply", "<html><body><p>Hi</p></body></html>"));
            OutlookMailItem reply = fixture.Ui(() => fixture.App.MainExplorer.ReplyInline(original));
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Own window");
            OutlookMailItem mail = inspector.Item;
            try
            {
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Send();
                });

                Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
                // Only the windowed mail goes out; the inline reply stays unsent.
                fixture.Ui(() => Assert.False(reply.Sent));
            }
            finally
            {
                // The reply is deleted even on failure so it is not left in the main window.
                fixture.Ui(() => reply.Delete());
            }
        }

        /// <summary>
        /// The toggle is kept in the draft's user properties: a saved, closed and reopened draft
        /// gets a new wrapper that has it pressed again.
        /// </summary>
        [Fact]
        public void TheToggleIsKeptWithTheDraft()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Kept toggle");
            OutlookMailItem mail = inspector.Item;
            OutlookInspector reopened = null;
            try
            {
                fixture.Ui(() =>
                {
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Save();
                    // Saving and closing drops the open window, which is where the add-in's
                    // wrapper for the mail lives.
                    inspector.Close(OlInspectorClose.olSave);
                });
                // No CaldeDorMailItem remains for the closed draft, so the toggle state can only
                // come from the mail.
                Assert.Null(fixture.CaldeDorMailItemOf(mail));
                // Convert.ToString of a null object gives an empty string, so a missing
                // SendWithCaldeDor property fails this check instead of throwing.
                Assert.Equal("True", fixture.Ui(() => (string)Convert.ToString(mail.UserProperties.Find("SendWithCaldeDor")?.Value)));

                reopened = fixture.Ui(() =>
                {
                    mail.Display();
                    // Display opens a new inspector, which the add-in wraps afresh.
                    return (OutlookInspector)mail.GetInspector;
                });
                Assert.True(fixture.Ui(() => fixture.Host.GetComposeControls(reopened).Single(c => c.Id == "sendWithCaldeDor").Pressed));
            }
            finally
            {
                // Closes the reopened window if one was opened, otherwise the first one.
                fixture.Ui(() => (reopened ?? inspector).Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Without the toggle, a small file to an internal recipient goes out with the mail as it is.
        /// </summary>
        [Fact]
        public void AMailThatDoesNotQualifyGoesOutUntouched()
        {
            const string body = "<html><body><p>Internal</p></body></html>";
            OutlookInspector inspector = fixture.NewMail("colleague@example.com", "Internal", body);
            OutlookMailItem mail = inspector.Item;
            // The transfer count before the send lets the last assertion show that no upload
            // happened.
            int transfers = fixture.Transfers().Count;
            fixture.Ui(() =>
            {
                mail.Attachments.Add(fixture.MakeFile("small.txt", 100));
                mail.Send();
            });

            fixture.Ui(() =>
            {
                Assert.Contains(mail, fixture.App.MailSession.SentItems.MailItems);
                // The file is still attached under its own name.
                Assert.Equal(new[] { "small.txt" }, mail.Attachments.Cast<Microsoft.Office.Interop.Outlook.Attachment>().Select(a => a.FileName));
                // The body is compared exactly, so any inserted link or text fails.
                Assert.Equal(body, mail.HTMLBody);
            });
            Assert.Equal(transfers, fixture.Transfers().Count);
        }

        /// <summary>
        /// Without the toggle the attachments qualify by themselves only when they are larger than
        /// the server's attachmentSize (MB) and a recipient is outside the server's domains, or the
        /// server uses CaldeDor for its own domains too.
        /// </summary>
        [Theory]
        [InlineData("someone@other.org", 1048577, "No", true)]
        [InlineData("someone@other.org", 1048576, "No", false)]
        [InlineData("colleague@example.com", 1048577, "No", false)]
        [InlineData("colleague@EXAMPLE.COM", 1048577, "No", false)]
        [InlineData("colleague@example.com", 1048577, "Yes", true)]
        public void AttachmentsQualifyBySizeAndRecipientDomain(string to, int size, string ownDomains, bool qualifies)
        {
            fixture.EditServerSettings(settings =>
            {
                // attachmentSize "1" sets the threshold at 1 MB = 1048576 bytes: 1048577 bytes
                // qualifies and 1048576 does not, as the first two rows expect. The upper-case
                // domain row shows the own-domain check ignores case.
                settings["mailSettings"]["attachmentSize"] = "1";
                settings["mailSettings"]["useCaldedorOwnDomains"] = ownDomains;
            });
            fixture.ReloadPluginSettings();
            OutlookInspector inspector = fixture.NewMail(to, "Threshold");
            try
            {
                CaldeDorMailItem fMailItem = fixture.CaldeDorMailItemOf(inspector.Item);
                fixture.Ui(() =>
                {
                    // The single recipient is resolved before the attachment is added and the
                    // qualifier runs.
                    inspector.Item.Recipients.Cast<OutlookRecipient>().Single().Resolve();
                    inspector.Item.Attachments.Add(fixture.MakeFile("file.bin", size));
                    // AddMailActions is found by name in Ribbon's assembly and invoked with a null
                    // target, i.e. as a static method; if the type or method is renamed, GetType
                    // or GetMethod returns null and this line throws.
                    typeof(Ribbon).Assembly.GetType("OutlookAddIn1.MailActionQualifier").GetMethod("AddMailActions").Invoke(null, new object[] { fMailItem });
                });
                // Qualifying shows as SEND_ATTACHMENTS in the wrapper's mail actions.
                Assert.Equal(qualifies, fixture.Ui(() => fMailItem.MailActionManager.MailActions.Contains(MailAction.SEND_ATTACHMENTS)));
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// A server that refuses the upload stops the send: the progress window takes the error and
        /// closes, the error dialog shows, and the draft keeps its attachments and text.
        /// </summary>
        [Fact]
        public void AServerErrorDuringTheUploadStopsTheSend()
        {
            const string body = "<html><body><p>Refused</p></body></html>";
            // A maximum upload size of 0 makes the server refuse the upload.
            fixture.EditServerSettings(settings => settings["maxUploadSizeMb"] = 0);
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Refused", body);
            OutlookMailItem mail = inspector.Item;
            int transfers = fixture.Transfers().Count;
            try
            {
                CaldeDorMailItem fMailItem = fixture.CaldeDorMailItemOf(mail);
                // The returned function gives null until an error dialog is shown, then the
                // dialog's text.
                Func<string> error = fixture.AnswerError();
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    mail.Attachments.Add(fixture.MakeFile("b.pdf", 200));
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Send();
                });

                // The window shows the error for a while on Outlook's thread; its text is read from here.
                Label progressLabel = (Label)typeof(ProgressView).GetField("progressLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fMailItem.progressView);
                // SpinUntil is used rather than WaitFor because the label text is set while
                // Outlook's thread is busy.
                Assert.True(SpinUntil(() => progressLabel.Text == Text.GetString("sendingCancelled")), "the progress window did not take the error");
                // The send has ended only once an error was shown and BusySending is false.
                Assert.True(fixture.WaitFor(() => error() != null && !fMailItem.BusySending), "no error was shown");
                fixture.Ui(() =>
                {
                    // The progress window is disposed, while the draft stays unsent with both
                    // attachments and its original body.
                    Assert.True(fMailItem.progressView.IsDisposed);
                    Assert.False(mail.Sent);
                    Assert.Equal(2, mail.Attachments.Count);
                    Assert.Equal(body, mail.HTMLBody);
                });
                // No transfer was recorded for the refused upload.
                Assert.Equal(transfers, fixture.Transfers().Count);
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Recipients are numbered per role (one without a role is left out), and without files
        /// there is no fileMetadata.
        /// </summary>
        [Fact]
        public void MetadataNumbersTheRecipientsPerRole()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Metadata");
            try
            {
                CaldeDorMailItem fMailItem = fixture.CaldeDorMailItemOf(inspector.Item);
                // The To recipients are split by a Cc one; the last one has no role at all.
                var recipients = new List<TransferRecipient>
                {
                    new TransferRecipient("to1@other.org") { Name = "To One", IsReceiver = true },
                    new TransferRecipient("cc@other.org") { Name = "Cc", IsCc = true },
                    new TransferRecipient("to2@other.org") { Name = "To Two", IsReceiver = true },
                    new TransferRecipient("bcc@other.org") { Name = "Bcc", IsBcc = true },
                    new TransferRecipient("none@other.org") { Name = "None" }
                };
                Dictionary<string, string> metadata = fixture.Ui(() =>
                {
                    // The download settings are strings, and the metadata should pass them on as
                    // they are.
                    fMailItem.DownloadSettings.NumberOfDaysToStore = "3";
                    fMailItem.DownloadSettings.NumberOfTimesToDownload = "2";
                    // No files, and null for the mail's HTML.
                    return new MetadataCreator(new List<MailAction> { MailAction.SEND_ATTACHMENTS }, fMailItem, "TRANSFERID", "CONVERSATION",
                        new List<OutlookAddIn1.Attachment.UploadFile>(), recipients, null).CreateEncryptedMetadata();
                });

                // The keys are compared as a sequence, so their order counts too; there is no
                // fileMetadata or useEncryption key, and no key for the recipient without a role.
                Assert.Equal(new[]
                {
                    "subject", "fromName", "from", "comment", "rec0", "nameRec0", "rec1", "nameRec1", "cc0", "nameCc0", "bcc0", "nameBcc0",
                    "ids", "password", "dontNotify", "storeDays_value", "downloadLoadable_value", "APIKey", "nrOfFilesInTransfer",
                    "version", "conversationId", "userAgent", "lang"
                }, metadata.Keys);
                // To recipients get rec0 and rec1 in list order despite the Cc between them; Cc
                // and Bcc each start at 0.
                Assert.Equal(new[] { "to1@other.org", "To One", "to2@other.org", "To Two", "cc@other.org", "bcc@other.org" },
                    new[] { metadata["rec0"], metadata["nameRec0"], metadata["rec1"], metadata["nameRec1"], metadata["cc0"], metadata["bcc0"] });
                // With an empty file list nrOfFilesInTransfer is "0", and with null HTML and no
                // ENCRYPT the comment is empty.
                Assert.Equal(new[] { "Metadata", "user@example.com", "TRANSFERID", "3", "2", "0", "" },
                    new[] { metadata["subject"], metadata["from"], metadata["ids"], metadata["storeDays_value"], metadata["downloadLoadable_value"], metadata["nrOfFilesInTransfer"], metadata["comment"] });
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// The mail's HTML goes to the server as the comment only for an encrypted mail that the
        /// server does not send itself.
        /// </summary>
        [Theory]
        [InlineData(new MailAction[0], "", null)]
        [InlineData(new[] { MailAction.ENCRYPT }, "<p>Html</p>", "true")]
        [InlineData(new[] { MailAction.ENCRYPT, MailAction.SEND_NTA7516 }, "", "true")]
        public void MetadataCarriesTheHtmlOnlyForEncryption(MailAction[] actions, string comment, string useEncryption)
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Comment");
            try
            {
                CaldeDorMailItem fMailItem = fixture.CaldeDorMailItemOf(inspector.Item);
                Dictionary<string, string> metadata = fixture.Ui(() => new MetadataCreator(actions.ToList(), fMailItem, "TRANSFERID", "CONVERSATION",
                    new List<OutlookAddIn1.Attachment.UploadFile>(), new List<TransferRecipient>(), "<p>Html</p>").CreateEncryptedMetadata());

                // Only the ENCRYPT row without SEND_NTA7516 carries the HTML as the comment.
                Assert.Equal(comment, metadata["comment"]);
                // A missing useEncryption key reads as null, as the first row expects; both
                // ENCRYPT rows carry "true" whether the HTML is sent or not.
                Assert.Equal(useEncryption, metadata.TryGetValue("useEncryption", out string value) ? value : null);
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Waits without Outlook's thread, for states that hold while that thread is busy.
        /// </summary>
        private static bool SpinUntil(Func<bool> condition)
        {
            // Gives up after 30000 ms and returns false then; each try sleeps 20 ms, so the
            // condition is read about 50 times a second without going through fixture.Ui.
            return SpinWait.SpinUntil(() =>
            {
                Thread.Sleep(20);
                return condition();
            }, 30000);
        }
    }
}
