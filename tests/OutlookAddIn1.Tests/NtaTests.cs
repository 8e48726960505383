/*
 * Exercises the add-in's NTA 7516 handling against the local test server through four checks.
 * These are a send where the server delivers the mail and a copy is filed in Sent Items, an upload
 * the server refuses, the mapping from the mail option window's choice to a mail action, and the
 * server's per-address compliance answer. EnableNta turns the server's flag on and reloads the
 * add-in's settings before a test sends. Tests that change server settings put them back with
 * ResetServerSettings in a finally block. Internal add-in types are reached by reflection on the
 * Ribbon's assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookAddIn1.Mail;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.Sys;
using OutlookAddIn1.View.MailOption;
using OutlookHost;
using Xunit;

namespace OutlookAddIn1.Tests
{
    [Collection("AddIn")]
    public class NtaTests
    {
        private readonly AddInFixture fixture;

        public NtaTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void DefaultOptionHasTheServerSendTheMailAndFilesTheSentCopy()
        {
            // The NTA flag is set and reloaded before the compose window is made and the mail
            // sent.
            EnableNta();
            OutlookInspector inspector = fixture.NewMail("someone@example.com", "Under NTA 7516");
            OutlookMailItem mail = inspector.Item;
            try
            {
                // The CC recipient is added with its type and resolved so it reaches the server in
                // the cc list.
                fixture.Ui(() =>
                {
                    ((OutlookRecipients)mail.Recipients).Add("another@other.org", OlMailRecipientType.olCC).Resolve();
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    mail.Attachments.Add(fixture.MakeFile("b.pdf", 200));
                });
                // Accepting the option window unchanged keeps its default option.
                fixture.Answer<MailOptionView>(view => ((Button)view.AcceptButton).PerformClick());
                fixture.Ui(() => mail.Send());

                // The draft window closes once the server has taken the mail.
                Assert.True(fixture.WaitFor(() => inspector.IsClosed), "the draft was not closed");
                // sent.json in this transfer's folder holds what the server sent: subject and the
                // to and cc lists.
                JObject sent = JObject.Parse(File.ReadAllText(Path.Combine(fixture.ServerData, "transfers", (string)fixture.Transfers().Last()["transferId"], "sent.json")));
                Assert.Equal("Under NTA 7516", (string)sent["subject"]);
                Assert.Equal(new[] { "someone@example.com" }, sent["to"].Values<string>());
                Assert.Equal(new[] { "another@other.org" }, sent["cc"].Values<string>());

                // Single fails unless exactly one copy with this subject was filed.
                OutlookMailItem copy = fixture.Ui(() => fixture.App.MailSession.SentItems.MailItems.Single(m => m.Subject == "Under NTA 7516"));
                fixture.Ui(() =>
                {
                    // The filed copy counts as sent, while the draft object itself did not go out
                    // through Outlook.
                    Assert.True(copy.Sent);
                    Assert.False(mail.Sent);
                    Assert.Contains("<p>Hello</p>", copy.HTMLBody);
                    // Sequence comparison is ordered: To first, then CC, each with its address.
                    Assert.Equal(new[] { "To someone@example.com", "CC another@other.org" }, copy.Recipients.Cast<OutlookRecipient>().Select(r => r.TypeName + " " + r.Address));
                    // Both files stay on the copy, in the order they were added.
                    Assert.Equal(new[] { "a.txt", "b.pdf" }, copy.Attachments.Cast<Microsoft.Office.Interop.Outlook.Attachment>().Select(a => a.FileName));
                });
            }
            finally
            {
                fixture.ResetServerSettings();
            }
        }

        [Fact]
        public void ServerErrorOnTheNtaUploadIsShownAndTheDraftStays()
        {
            // A limit of 0 MB makes the server refuse any upload; the extra edit is applied in the
            // same settings edit as the NTA flag.
            EnableNta(settings => settings["maxUploadSizeMb"] = 0);
            OutlookInspector inspector = fixture.NewMail("someone@example.com", "Refused under NTA 7516");
            OutlookMailItem mail = inspector.Item;
            try
            {
                fixture.Ui(() => mail.Attachments.Add(fixture.MakeFile("a.txt", 100)));
                fixture.Answer<MailOptionView>(view => ((Button)view.AcceptButton).PerformClick());
                Func<string> error = fixture.AnswerError();
                fixture.Ui(() => mail.Send());

                // The error can show while the send is still busy, so the test waits for the error
                // text and for BusySending to be false before checking the draft.
                Assert.True(fixture.WaitFor(() => error() != null && !fixture.CaldeDorMailItemOf(mail).BusySending), "no error was shown");
                // The message carries the server's limit, here 0.
                Assert.Contains("The files are too large: at most 0 MB can be sent.", error());
                fixture.Ui(() =>
                {
                    // After the refusal the window is still open, the mail is not sent and no copy
                    // was filed.
                    Assert.False(inspector.IsClosed);
                    Assert.False(mail.Sent);
                    Assert.DoesNotContain(fixture.App.MailSession.SentItems.MailItems, m => m.Subject == "Refused under NTA 7516");
                });
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// The option chosen in the MailOptionView gives exactly one mail action.
        /// </summary>
        [Theory]
        [InlineData(0, "SEND_NTA7516")]
        [InlineData(1, "ENCRYPT")]
        [InlineData(2, "SEND_ATTACHMENTS")]
        public void MailOptionGivesItsMailAction(int option, string expected)
        {
            OutlookInspector inspector = fixture.NewMail("someone@example.com", "Option");
            try
            {
                CaldeDorMailItem fMailItem = fixture.CaldeDorMailItemOf(inspector.Item);
                fixture.Answer<MailOptionView>(view =>
                {
                    // Checks the radio button at the given index among those in the window's first
                    // control; for example, index 1 is the second button and expects ENCRYPT.
                    view.Controls[0].Controls.OfType<RadioButton>().ElementAt(option).Checked = true;
                    ((Button)view.AcceptButton).PerformClick();
                });
                // ShowDialog is called directly, and the answer above accepts it, so it returns
                // OK.
                Assert.Equal(DialogResult.OK, fixture.Ui(() => fMailItem.MailOptionView.ShowDialog()));

                // The static method is invoked by reflection with a null target, passing the
                // wrapper as its only argument.
                fixture.Ui(() => typeof(Ribbon).Assembly.GetType("OutlookAddIn1.MailActionQualifier")
                    .GetMethod("AddMailActionFromNTAMailOptionView").Invoke(null, new object[] { fMailItem }));
                // Exactly one action must result, compared by its ToString name.
                Assert.Equal(new[] { expected }, fMailItem.MailActionManager.MailActions.Select(a => a.ToString()));
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        [Fact]
        public void RecipientsAreMarkedCompliantAsTheServerAnswers()
        {
            // The compliance check is expected to work only while the server has NTA enabled.
            fixture.EditServerSettings(settings => settings["mailSettings"]["NTA7516Enabled"] = "Yes");
            try
            {
                Result<List<TransferRecipient>> result = UpdateCompliancy("a@nta.example.org", "b@other.org", "c@example.com");
                Assert.True(result.IsSuccess());
                // Results come back in address order: the first and third addresses are compliant,
                // the second is not.
                Assert.Equal(new[] { true, false, true }, result.GetValue().Select(r => r.Nta7516Compliant));

                fixture.EditServerSettings(settings => settings["mailSettings"]["NTA7516Enabled"] = "No");
                // With NTA switched off on the server, the same call gives an error result.
                Assert.True(UpdateCompliancy("a@nta.example.org").IsError());
            }
            finally
            {
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// Makes one settings edit with the NTA flag and then any extra change, and afterwards
        /// reloads the add-in's copy so a following send sees both.
        /// </summary>
        private void EnableNta(Action<JObject> alsoEdit = null)
        {
            fixture.EditServerSettings(settings =>
            {
                settings["mailSettings"]["NTA7516Enabled"] = "Yes";
                alsoEdit?.Invoke(settings);
            });
            fixture.ReloadPluginSettings();
        }

        /// <summary>
        /// Asks the server, through the add-in's NtaProcessor, which of the addresses' domains are compliant.
        /// </summary>
        private static Result<List<TransferRecipient>> UpdateCompliancy(params string[] addresses)
        {
            // NtaProcessor is loaded by its full name from the Ribbon's assembly and created
            // through its parameterless constructor.
            Type type = typeof(Ribbon).Assembly.GetType("OutlookAddIn1.NTA7516.NtaProcessor");
            // One TransferRecipient per address, in the same order, so results line up with the
            // arguments.
            var recipients = addresses.Select(a => new TransferRecipient(a)).ToList();
            // The method returns a Task; GetAwaiter().GetResult() blocks for the result and
            // rethrows a failed task's exception itself, not an AggregateException.
            return ((Task<Result<List<TransferRecipient>>>)type.GetMethod("UpdateRecipientsNtaCompliancy")
                .Invoke(Activator.CreateInstance(type), new object[] { recipients })).GetAwaiter().GetResult();
        }
    }
}
