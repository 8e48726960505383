/*
 * Drives the add-in through the shared fixture to check how password, SMS and limit choices reach
 * the server's transfer record, and how a cancelled or refused dialog stops a send. Each test
 * first queues an answer for the dialog it expects with Answer. It then adds a file and clicks or
 * sends on the UI thread through Ui, and polls with WaitFor. Last, it compares the mail, the
 * registry and the newest entry of Transfers. Server settings changed by a test are put back with
 * ResetServerSettings in a finally block, so later tests see the defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookAddIn1.ToggleSwitch;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    /// <summary>
    /// These tests change server settings and registry values, so they must not overlap other tests
    /// in this collection.
    /// </summary>
    [Collection("AddIn")]
    public class TransferOptionsTests
    {
        private readonly AddInFixture fixture;

        public TransferOptionsTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The Protection button opens the draft's SettingsView: a password that breaks the
        /// server's rules is refused, a good one and the days and downloads chosen go with the
        /// transfer (a password alone makes the mail go through CaldeDor).
        /// </summary>
        [Fact]
        public void ProtectionChoicesGoWithTheTransfer()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Protected");
            OutlookMailItem mail = inspector.Item;
            string refusal = null;
            bool done = false;
            // The answer is queued before the Protection click below, so it is ready when that
            // click opens the view.
            fixture.Answer<SettingsView>(view =>
            {
                SetPassword(view, "short");
                ((Button)view.AcceptButton).PerformClick();
                // The refusal text is kept only if the view stayed open with its error showing, so
                // a view that closed on the short password leaves null and fails the check against
                // provideValidPassword.
                refusal = view.Visible && view.passwordErrorLabel.Visible ? view.passwordErrorLabel.Text : null;

                SetPassword(view, "Secret123");
                // The first NumericUpDown found is taken as the store days and the second as the
                // downloads, matching the storeDays_value of 3 and downloadLoadable_value of 2
                // checked after the send.
                List<NumericUpDown> numbers = AllControls(view).OfType<NumericUpDown>().ToList();
                numbers[0].Value = 3;
                numbers[1].Value = 2;
                ((Button)view.AcceptButton).PerformClick();
                // The second OK counts as taken only if it closed the view.
                done = !view.Visible;
            });
            fixture.Ui(() =>
            {
                mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                // The file is added before the Protection button is clicked, so the draft has an
                // attachment when its SettingsView opens.
                fixture.Host.Click("password", inspector);
            });
            Assert.True(fixture.WaitFor(() => done), "the protection window did not take the password");
            Assert.Equal(Text.GetString("provideValidPassword"), refusal);

            fixture.Ui(() => mail.Send());
            Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
            // The newest recorded transfer is the one this send produced.
            JObject transfer = fixture.Transfers().Last();
            Assert.Equal("Protected", (string)transfer["subject"]);
            Assert.Equal(new[] { "Secret123", "3", "2" },
                new[] { (string)transfer["password"], (string)transfer["storeDays_value"], (string)transfer["downloadLoadable_value"] });
        }

        /// <summary>
        /// With a mandatory password or protection at the server, a send without one asks for it
        /// in the SettingsView; Cancel stops the send and the draft stays as it was.
        /// </summary>
        [Theory]
        [InlineData("passwordMandatory", "provideValidPassword")]
        [InlineData("transferProtectionMandatory", "providePasswordOrSmsAuthentication")]
        public void MandatoryProtectionAsksAndCancelStopsTheSend(string setting, string message)
        {
            // The changed setting reaches the add-in only after ReloadPluginSettings.
            fixture.EditServerSettings(settings => settings["mailSettings"][setting] = "Yes");
            fixture.ReloadPluginSettings();
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Unprotected");
            OutlookMailItem mail = inspector.Item;
            // The count before the send is compared at the end to prove that Cancel posted no
            // transfer.
            int transfers = fixture.Transfers().Count;
            string asked = null;
            try
            {
                fixture.Answer<SettingsView>(view =>
                {
                    // The label text is recorded only when the view was opened modally by the
                    // send.
                    asked = view.Modal ? view.passwordErrorLabel.Text : null;
                    ((Button)view.CancelButton).PerformClick();
                });
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Send();
                });

                // The label must show the message that matches the mandatory setting:
                // provideValidPassword for passwordMandatory, providePasswordOrSmsAuthentication
                // for transferProtectionMandatory.
                Assert.Equal(Text.GetString(message), asked);
                fixture.Ui(() =>
                {
                    Assert.False(mail.Sent);
                    // After Cancel the draft still holds its one file and is no longer marked as
                    // busy sending.
                    Assert.Equal(1, mail.Attachments.Count);
                    Assert.False(fixture.CaldeDorMailItemOf(mail).BusySending);
                });
                Assert.Equal(transfers, fixture.Transfers().Count);
            }
            finally
            {
                fixture.ResetServerSettings();
                // The unsent draft is discarded so it does not stay open for the tests that
                // follow.
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Mandatory protection asks again after an OK that gives none, until a password is given;
        /// that password goes with the transfer.
        /// </summary>
        [Fact]
        public void MandatoryProtectionAsksUntilItIsGiven()
        {
            fixture.EditServerSettings(settings => settings["mailSettings"]["transferProtectionMandatory"] = "Yes");
            fixture.ReloadPluginSettings();
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Asked twice");
            OutlookMailItem mail = inspector.Item;
            // Two answers are queued in order. The first view takes the empty OK and the view
            // asked again takes the password, so a count of 2 shows exactly one repeat.
            int asked = 0;
            try
            {
                fixture.Answer<SettingsView>(view =>
                {
                    asked++;
                    ((Button)view.AcceptButton).PerformClick();
                });
                fixture.Answer<SettingsView>(view =>
                {
                    asked++;
                    SetPassword(view, "Secret123");
                    ((Button)view.AcceptButton).PerformClick();
                });
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Send();
                });

                Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
                Assert.Equal(2, asked);
                Assert.Equal("Secret123", (string)fixture.Transfers().Last()["password"]);
            }
            finally
            {
                // No inspector is closed here, because the mail is expected to have been sent.
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// With SMS authentication chosen, the send asks a mobile number for each recipient (OK
        /// with one missing is refused); the numbers go with the transfer as "address|mobile",
        /// the sender's own as entered, kept in the registry when the user saves it.
        /// </summary>
        [Fact]
        public void SmsAuthenticationSendsEachRecipientsMobileNumber()
        {
            // A stored sender number is set first; after the send it must have been replaced by
            // the number entered for the sender.
            fixture.SetRegistry("SenderMobilePhoneNumber", "+31600000000");
            OutlookInspector inspector = NewSmsMail("SMS");
            OutlookMailItem mail = inspector.Item;
            var rows = new List<string>();
            bool refused = false;
            try
            {
                fixture.Answer<RecipientsView>(view =>
                {
                    ((Button)view.AcceptButton).PerformClick();
                    // The first OK has every number empty, so a DialogResult still at None shows
                    // the view refused to close.
                    refused = view.DialogResult == DialogResult.None;
                    int n = 0;
                    foreach (contactRow row in AllControls(view).OfType<contactRow>())
                    {
                        rows.Add(row.mailAddress);
                        AllControls(row).OfType<TextBox>().Single().Text = "+3161111111" + ++n;
                    }
                    // The save dialog's answer is queued before the second OK, which is expected
                    // to open that dialog.
                    fixture.Answer<View.Option.SaveMobileNumberOptionDialog>(dialog => ((Button)dialog.AcceptButton).PerformClick());
                    ((Button)view.AcceptButton).PerformClick();
                });
                fixture.Ui(() => mail.Send());

                Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
                Assert.True(refused, "a missing number was taken");
                Assert.Equal(new[] { "to@other.org", "cc@other.org", "bcc@example.com", "user@example.com" }, rows);
                JObject transfer = fixture.Transfers().Last();
                Assert.Equal("+31611111114", Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\CaldeDor", "SenderMobilePhoneNumber", null));
                // from carries the sender's pair; rec0, cc0 and bcc0 carry the first recipient of
                // each kind.
                Assert.Equal(new[] { "user@example.com|+31611111114", "to@other.org|+31611111111", "cc@other.org|+31611111112", "bcc@example.com|+31611111113" },
                    new[] { "from", "rec0", "cc0", "bcc0" }.Select(key => (string)transfer[key]));
            }
            finally
            {
                // The value is removed so other tests start without a stored sender number.
                fixture.DeleteRegistry("SenderMobilePhoneNumber");
            }
        }

        /// <summary>
        /// Cancel on the RecipientsView must leave the mail unsent with its file and post no
        /// transfer.
        /// </summary>
        [Fact]
        public void CancelOnTheMobileNumbersStopsTheSend()
        {
            OutlookInspector inspector = NewSmsMail("SMS cancelled");
            OutlookMailItem mail = inspector.Item;
            int transfers = fixture.Transfers().Count;
            bool asked = false;
            try
            {
                fixture.Answer<RecipientsView>(view =>
                {
                    asked = true;
                    ((Button)view.CancelButton).PerformClick();
                });
                fixture.Ui(() => mail.Send());

                Assert.True(asked, "the mobile numbers were not asked");
                fixture.Ui(() =>
                {
                    Assert.False(mail.Sent);
                    Assert.Equal(1, mail.Attachments.Count);
                });
                Assert.Equal(transfers, fixture.Transfers().Count);
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// A mail to, cc and bcc recipients with a file, SMS authentication switched on in its
        /// SettingsView (which alone makes it go through CaldeDor).
        /// </summary>
        private OutlookInspector NewSmsMail(string subject)
        {
            OutlookInspector inspector = fixture.NewMail("to@other.org", subject);
            OutlookMailItem mail = inspector.Item;
            bool done = false;
            fixture.Answer<SettingsView>(view =>
            {
                // The view holds a single toggle switch, and it is taken as the SMS authentication
                // switch.
                AllControls(view).OfType<ToggleSwitchButton>().Single().Checked = true;
                ((Button)view.AcceptButton).PerformClick();
                done = !view.Visible;
            });
            fixture.Ui(() =>
            {
                ((OutlookRecipients)mail.Recipients).Add("cc@other.org", OlMailRecipientType.olCC).Resolve();
                ((OutlookRecipients)mail.Recipients).Add("bcc@example.com", OlMailRecipientType.olBCC).Resolve();
                // The file and the extra cc and bcc recipients are added before the Protection
                // click, so the view and the later send see all three recipients.
                mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                fixture.Host.Click("password", inspector);
            });
            // Waiting here lets the SettingsView answer run before the caller queues its own
            // dialog answers.
            Assert.True(fixture.WaitFor(() => done), "SMS authentication was not switched on");
            return inspector;
        }
    }
}
