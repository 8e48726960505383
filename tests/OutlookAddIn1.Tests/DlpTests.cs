/*
 * Tests the add-in's data-loss-prevention checks at send. Mails are sent through SendAndAnswer,
 * which answers the DLP window Send raises and returns which kind it was. Each test writes its
 * rules and actions under the DLP registry key with EnableDlp, which turns the checks on at the
 * server and waits until the static matchers in DlpRegistry are replaced by a fresh load. The
 * constructor snapshots the DLP registry keys. Dispose closes the unsent inspectors, restores that
 * snapshot and resets the server settings, so tests in the shared collection do not see each
 * other's rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookAddIn1.Dlp;
using OutlookAddIn1.View.DLPErrorDialogs;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    /// <summary>
    /// The DLP checks at send. Each test turns them on at the server with its own actions in the
    /// registry and has the add-in load its rules again; afterwards the DLP registry keys and the
    /// server settings are put back.
    /// </summary>
    [Collection("AddIn")]
    public class DlpTests : IDisposable
    {
        private const string DlpPath = @"Software\CaldeDor\DLP";
        /// <summary>
        /// Opening tag the add-in wraps around a finding while its warning is shown; it is asserted
        /// in the body only during the dialog.
        /// </summary>
        private const string Highlight = "<span style=\"background-color:#FFFF00;\">";

        private readonly AddInFixture fixture;
        /// <summary>
        /// Taken as each instance is built; xUnit builds one instance per test, so each Dispose
        /// restores the keys as they were before that test. Only the subkeys and their values are
        /// read.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> dlpBefore = ReadDlpKeys();
        /// <summary>
        /// Inspectors opened by this test, kept so Dispose can close them.
        /// </summary>
        private readonly List<OutlookInspector> inspectors = new List<OutlookInspector>();

        public DlpTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AWarnedBsnIsHighlightedReturnKeepsTheMailAndContinueSendsIt()
        {
            const string body = "<html><body><p>My number is 111222333.</p></body></html>";
            OutlookMailItem mail = NewMail("someone@other.org", "Details", body);
            EnableDlp(@"DLPActions\BSN=WARN");
            string shown = null;
            string highlighted = null;

            // The callback runs while the warning is open, so it captures the highlighted body
            // before Cancel answers it.
            DlpActionDialog warning = SendAndAnswer(mail, DialogResult.Cancel, dialog =>
            {
                shown = Texts(dialog);
                highlighted = mail.HTMLBody;
            });

            Assert.IsType<DlpWarnActionDialog>(warning);
            Assert.Contains("111222333 (BSN)", shown);
            Assert.Contains(Highlight + "111222333</span>", highlighted);
            fixture.Ui(() =>
            {
                Assert.False(mail.Sent);
                // After Return the body is back to the original, without the highlight span.
                Assert.Equal(body, mail.HTMLBody);
            });

            // The second send shows the warning again; answering OK lets the mail go, still with
            // the original body.
            Assert.IsType<DlpWarnActionDialog>(SendAndAnswer(mail, DialogResult.OK));
            Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
            fixture.Ui(() => Assert.Equal(body, mail.HTMLBody));
        }

        [Fact]
        public void ALoggedBsnIsLoggedAndTheMailSent()
        {
            OutlookMailItem mail = NewMail("someone@other.org", "Logged", "<html><body><p>BSN 123456782</p></body></html>");
            EnableDlp(@"DLPActions\BSN=LOG");
            using (var log = new EventLog(EventLog.LogNameFromSourceName("CaldeDor", ".")))
            {
                // Entry count before the send; only the entries after this index are searched.
                int before = log.Entries.Count;

                // LOG shows no window, so SendAndAnswer returns null.
                Assert.Null(SendAndAnswer(mail, DialogResult.Cancel));

                fixture.Ui(() => Assert.True(mail.Sent));
                // Only the entries written since; reading the whole log takes long.
                Assert.Contains(Enumerable.Range(before, log.Entries.Count - before), i => log.Entries[i].Message.Contains("123456782 (BSN LOG)"));
            }
        }

        [Fact]
        public void ContinuingPastAnEncryptRuleSendsTheMailEncrypted()
        {
            OutlookMailItem mail = NewMail("someone@other.org", "Account", "<html><body><p>IBAN NL91ABNA0417164300</p></body></html>");
            EnableDlp(@"DLPActions\IBAN=ENCRYPT");

            // An encrypted mail needs a password; the protection window that follows asks for it.
            Assert.IsType<DlpEncryptActionDialog>(SendAndAnswer(mail, DialogResult.OK, dialog => fixture.Answer<SettingsView>(view =>
            {
                // Assumes the accept button is a Button; it is clicked after the password is set,
                // as a user would confirm.
                SetPassword(view, "Secret123");
                ((Button)view.AcceptButton).PerformClick();
            })));

            Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
            JObject transfer = fixture.Transfers().Last();
            // The server records the transfer as encrypted, and the IBAN is no longer in the
            // mail's body.
            Assert.Equal("true", (string)transfer["useEncryption"]);
            fixture.Ui(() => Assert.DoesNotContain("NL91ABNA0417164300", mail.HTMLBody));
        }

        /// <summary>
        /// A number counts as a BSN only when it passes the eleven-test, an eight-digit one (from
        /// a rule of the registry's) too; an IBAN is found in the subject as well as in the body.
        /// </summary>
        [Theory]
        [InlineData("Hello", "My BSN is 111222333.", true)]
        [InlineData("Hello", "My BSN is 123456782", true)]
        [InlineData("Hello", "Order 111222334 is ready", false)]
        [InlineData("Hello", "My old BSN is 12345672", true)]
        [InlineData("Hello", "Old 12345672, new 123456721", true)]
        [InlineData("Hello", "Pay to NL91ABNA0417164300, thanks", true)]
        [InlineData("Pay to NL91ABNA0417164300", "Thanks", true)]
        public void BlockRulesStopTheSendOfAMailThatHoldsAValidBsnOrIban(string subject, string text, bool blocked)
        {
            string body = "<html><body><p>" + text + "</p></body></html>";
            OutlookMailItem mail = NewMail("someone@other.org", subject, body);
            // The third value adds an eight-digit pattern of type BSN, so the eight-digit rows are
            // checked as BSN too.
            EnableDlp(@"DLPActions\BSN=BLOCK", @"DLPActions\IBAN=BLOCK", @"ContentRegex\eight_digits=BSN:^[0-9]{8}$");

            DlpActionDialog dialog = SendAndAnswer(mail, DialogResult.Cancel);

            if (blocked)
            {
                Assert.IsType<DlpBlockActionDialog>(dialog);
                fixture.Ui(() =>
                {
                    Assert.False(mail.Sent);
                    Assert.Equal(body, mail.HTMLBody);
                });
            }
            else
            {
                // 111222334 fails the eleven-test: weights 9 down to 2 give 69, minus the last
                // digit 4 gives 65, not a multiple of 11, whereas 111222333 gives 66. So no window
                // shows and the mail is sent.
                Assert.Null(dialog);
                fixture.Ui(() => Assert.True(mail.Sent));
            }
        }

        [Fact]
        public void OfSeveralFindingsTheStrictestActionIsTaken()
        {
            OutlookMailItem mail = NewMail("someone@other.org", "Both", "<html><body><p>BSN 111222333 and IBAN NL91ABNA0417164300</p></body></html>");
            EnableDlp(@"DLPActions\BSN=WARN", @"DLPActions\IBAN=BLOCK");

            // WARN and BLOCK found together give the block window, not the warning.
            Assert.IsType<DlpBlockActionDialog>(SendAndAnswer(mail, DialogResult.Cancel));

            fixture.Ui(() => Assert.False(mail.Sent));
        }

        [Fact]
        public void ARecipientRuleFromTheRegistryBlocksTheMailToAMatchingAddressOnly()
        {
            OutlookMailItem outside = NewMail("Someone@Other.org", "Outside", "<html><body><p>Hi</p></body></html>");
            fixture.Ui(() => outside.Recipients.Add("colleague@example.com"));
            OutlookMailItem inside = NewMail("colleague@example.com", "Inside", "<html><body><p>Hi</p></body></html>");
            EnableDlp(@"RecipientRegex\regex_test=EMAIL_DOMAIN:^\S+@other\.org$", @"DLPActions\EMAIL_DOMAIN=BLOCK");
            string shown = null;

            Assert.IsType<DlpRecipientBlockActionDialog>(SendAndAnswer(outside, DialogResult.Cancel, dialog => shown = Texts(dialog)));
            Assert.Null(SendAndAnswer(inside, DialogResult.Cancel));

            // The message names only the matching address, even though the mail has two
            // recipients.
            Assert.Contains("Someone@Other.org does not meet DLP policy", shown);
            Assert.DoesNotContain("colleague@example.com", shown);
            fixture.Ui(() =>
            {
                Assert.False(outside.Sent);
                Assert.True(inside.Sent);
            });
        }

        /// <summary>
        /// A mail sent while the rules are still loading, as at the add-in's first start, waits
        /// for them.
        /// </summary>
        [Fact]
        public void AMailSentWhileTheRulesLoadIsCheckedOnceTheyAreLoaded()
        {
            OutlookMailItem mail = NewMail("someone@other.org", "Early", "<html><body><p>Hi</p></body></html>");
            EnableDlp(@"RecipientRegex\regex_test=EMAIL_DOMAIN:@other\.org$", @"DLPActions\EMAIL_DOMAIN=BLOCK");
            Task<DlpActionDialog> send;
            // Holding registryLock, the test clears both matchers, starts a load and starts the
            // send, then keeps the lock for a second. The send therefore begins with no rules set.
            lock (typeof(DlpRegistry).GetField("registryLock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
                foreach (string field in new[] { "contentMatcher", "recipientMatcher" })
                {
                    typeof(DlpRegistry).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
                DlpRegistry.CheckDlpSettings();
                send = Task.Run(() => SendAndAnswer(mail, DialogResult.Cancel));
                System.Threading.Thread.Sleep(1000);
            }

            // Result waits for the send; the block window shows the mail was checked against the
            // recipient rule after the load.
            Assert.IsType<DlpRecipientBlockActionDialog>(send.Result);
            fixture.Ui(() => Assert.False(mail.Sent));
        }

        /// <summary>
        /// The rules are written as "Type:Pattern" (read back up to the first colon) and the actions
        /// by type name; a second start adds no rule twice and keeps an action changed in the registry.
        /// </summary>
        [Fact]
        public void TheDefaultRulesAndActionsGoToTheRegistryAndBack()
        {
            // Removes the DLP key, so the first call writes only the defaults.
            Registry.CurrentUser.DeleteSubKeyTree(DlpPath, false);
            DlpRegistry.CreateDlpContentRegistry();
            // A lower-case "warn" set between the calls must survive the second call and read back
            // as DLPAction.WARN.
            SetDlp("DLPActions", "BSN", "warn");
            SetDlp("RecipientRegex", "regex_test", @"EMAIL_DOMAIN:(?:@other|@else)\.org$");
            DlpRegistry.CreateDlpContentRegistry();

            RegistryToClientRegexController content = new ContentRegexMatcher().RegexController;
            RegistryToClientRegexController recipient = new RecipientRegexMatcher().RegexController;

            // Still 8 rules after the second call, so no default was added twice.
            Assert.Equal(8, content.RegistryContentDlpRegexes.Count);
            Assert.Equal(new[] { "BSN", "IBAN", "MOBILE_NUMBER" }, content.RegistryContentDlpRegexes.Select(r => r.RegexType).Distinct().OrderBy(t => t));
            DlpRegex bsn = content.RegistryContentDlpRegexes.Single(r => r.RegexType == "BSN");
            Assert.Equal("^[0-9]{9}$", bsn.Regex.ToString());
            Assert.Equal(DLPAction.WARN, bsn.DlpAction);
            Assert.All(content.RegistryContentDlpRegexes.Where(r => r.RegexType != "BSN"), r => Assert.Equal(DLPAction.LOG, r.DlpAction));
            Assert.Equal("BLOCK ENCRYPT WARN", string.Join(" ", content.DlpMessageTitles.Keys.OrderBy(a => a)));
            DlpRegex rule = Assert.Single(recipient.RegistryRecipientDlpRegexes);
            Assert.Equal("EMAIL_DOMAIN", rule.RegexType);
            // The value "EMAIL_DOMAIN:(?:@other|@else)\.org$" is split at its first colon only, so
            // the pattern keeps the colon inside "(?:".
            Assert.Equal(@"(?:@other|@else)\.org$", rule.Regex.ToString());
            // No EMAIL_DOMAIN action is set in this test, so the rule reads back as LOG.
            Assert.Equal(DLPAction.LOG, rule.DlpAction);
        }

        public void Dispose()
        {
            foreach (OutlookInspector inspector in inspectors)
            {
                fixture.Ui(() =>
                {
                    // Sent or already closed inspectors are skipped; the others are discarded.
                    if (!inspector.Item.Sent && !inspector.IsClosed)
                    {
                        inspector.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                    }
                });
            }
            // The whole key is removed before the snapshot is written back, so values added by the
            // test do not remain.
            Registry.CurrentUser.DeleteSubKeyTree(DlpPath, false);
            foreach (KeyValuePair<string, Dictionary<string, object>> subKey in dlpBefore)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DlpPath + "\\" + subKey.Key))
                {
                    foreach (KeyValuePair<string, object> value in subKey.Value)
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
            }
            fixture.ResetServerSettings();
        }

        private OutlookMailItem NewMail(string to, string subject, string body)
        {
            OutlookInspector inspector = fixture.NewMail(to, subject, body);
            inspectors.Add(inspector);
            return inspector.Item;
        }

        /// <summary>
        /// Starts from no DLP keys, sets <paramref name="values"/> ("SubKey\Name=Value") under
        /// the DLP key, turns the DLP checks on at the server and has the add-in load the settings
        /// and its DLP rules again, as at its start.
        /// </summary>
        private void EnableDlp(params string[] values)
        {
            Registry.CurrentUser.DeleteSubKeyTree(DlpPath, false);
            foreach (string value in values)
            {
                int slash = value.IndexOf('\\');
                int equals = value.IndexOf('=');
                // For "DLPActions\BSN=WARN" the slash is at 10 and '=' at 14, giving subkey
                // "DLPActions", name "BSN" and value "WARN". Only the first backslash and the
                // first '=' split, so a value such as "EMAIL_DOMAIN:^\S+@other\.org$" keeps its
                // own backslashes.
                SetDlp(value.Substring(0, slash), value.Substring(slash + 1, equals - slash - 1), value.Substring(equals + 1));
            }
            fixture.EditServerSettings(settings =>
            {
                settings["mailSettings"]["dlpContentEnabled"] = "Yes";
                settings["mailSettings"]["dlpRecipientEnabled"] = "Yes";
            });
            fixture.ReloadPluginSettings();
            // The current matcher objects are kept, so the wait below ends only when both fields
            // hold new objects from this load.
            object content = Matcher("contentMatcher");
            object recipient = Matcher("recipientMatcher");
            DlpRegistry.CheckDlpSettings();
            Assert.True(fixture.WaitFor(() => Matcher("contentMatcher") != content && Matcher("recipientMatcher") != recipient), "the DLP rules were not loaded");
        }

        /// <summary>
        /// The matcher that a DLP load thread sets when it is done.
        /// </summary>
        private static object Matcher(string field)
        {
            // Reads a private static field of DlpRegistry by reflection.
            return typeof(DlpRegistry).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>
        /// CreateSubKey opens the subkey or creates it, and the value is stored as a string.
        /// </summary>
        private static void SetDlp(string subKey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DlpPath + "\\" + subKey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the DLP key does not exist.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> ReadDlpKeys()
        {
            var keys = new Dictionary<string, Dictionary<string, object>>();
            using (RegistryKey dlp = Registry.CurrentUser.OpenSubKey(DlpPath))
            {
                foreach (string name in dlp?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey key = dlp.OpenSubKey(name))
                    {
                        keys[name] = key.GetValueNames().ToDictionary(value => value, value => key.GetValue(value));
                    }
                }
            }
            return keys;
        }

        /// <summary>
        /// Sends the mail as the Send button does and answers the DLP window that shows with
        /// <paramref name="answer"/>, after <paramref name="look"/> has seen it; returns that window,
        /// or null when the send ends without one. A second DLP window is closed and fails the test.
        /// </summary>
        private DlpActionDialog SendAndAnswer(OutlookMailItem mail, DialogResult answer, Action<DlpActionDialog> look = null)
        {
            // Send runs on its own task, so this thread can poll for the DLP windows it opens and
            // answer them.
            Task send = Task.Run(() => fixture.Ui(() => mail.Send()));
            DlpActionDialog first = null;
            string second = null;
            bool ended = fixture.WaitFor(() =>
            {
                // The window already answered is excluded, in case it is still listed while it
                // closes.
                DlpActionDialog dialog = System.Windows.Forms.Application.OpenForms.OfType<DlpActionDialog>().FirstOrDefault(form => form.Visible && form != first);
                if (dialog != null && first == null)
                {
                    first = dialog;
                    look?.Invoke(dialog);
                    // Setting DialogResult on a modal form closes it with that result.
                    dialog.DialogResult = answer;
                }
                else if (dialog != null)
                {
                    // A second window's title is kept for the failing assertion and the window is
                    // cancelled so the send can end.
                    second = dialog.Text;
                    dialog.DialogResult = DialogResult.Cancel;
                }
                // Polling stops when Send returns.
                return send.IsCompleted;
            });
            Assert.True(ended, "the send did not end");
            Assert.Null(second);
            return first;
        }
    }
}
