/*
 * Drives the add-in inside a hosted Outlook through the shared fixture to check four parts of
 * draft handling. These are the save dialog with its registry-kept "don't show again" flag, the
 * wrapper swap when an inline reply is popped out, wrapper removal when a draft is closed or sent,
 * and the draft hash. Calls on Outlook objects and add-in state go through fixture.Ui. The Tracked
 * helper looks up a mail's wrapper in ApplicationManager.CaldeDorMailItems. Tests that leave a
 * compose window open close it with olDiscard in a finally block.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Mail;
using OutlookAddIn1.View.Saving;
using OutlookHost;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn1.Tests
{
    /// <summary>
    /// Tests in the "AddIn" collection share one fixture and xUnit runs them one after another, so
    /// registry values and windows a test changes must be put back before it ends.
    /// </summary>
    [Collection("AddIn")]
    public class DraftTests
    {
        /// <summary>
        /// Registry value name under AddInFixture.RegistryPath; it is deleted before and after the
        /// test so a tick left by another run cannot hide the dialog.
        /// </summary>
        private const string DontShowAgain = "DontShowSaveMessageAgain";

        private readonly AddInFixture fixture;

        public DraftTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Saving a draft with an empty attachment shows the save dialog; only a ticked "don't show
        /// again" is kept in the registry and stops the next one.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SavingADraftThatLostItsAttachmentsShowsTheSaveDialog(bool dontShowAgain)
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Draft");
            OutlookMailItem mail = inspector.Item;
            try
            {
                // Clearing the flag first means the first save must show the dialog; the zero-byte
                // file added next is the empty attachment that brings it up.
                fixture.DeleteRegistry(DontShowAgain);
                fixture.Ui(() => mail.Attachments.Add(fixture.MakeFile("empty.txt", 0)));

                Assert.True(SaveShowsDialog(mail, dontShowAgain));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInFixture.RegistryPath))
                {
                    // A ticked box stores the string "True"; an unticked one stores nothing, so
                    // GetValue gives null and the as-cast keeps it null.
                    Assert.Equal(dontShowAgain ? "True" : null, key.GetValue(DontShowAgain) as string);
                }
                // The second save answers unticked and expects the dialog again only if the first
                // answer did not suppress it: the ticked case expects false, the unticked case
                // true.
                Assert.Equal(!dontShowAgain, SaveShowsDialog(mail, false));
            }
            finally
            {
                fixture.DeleteRegistry(DontShowAgain);
                fixture.Ui(() => inspector.Close(Outlook.OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// A reply in the reading pane is tracked; popped out, its window's wrapper takes its place
        /// with its choices.
        /// </summary>
        [Fact]
        public void AnInlineReplyBecomesANormalMailWhenPoppedOut()
        {
            OutlookMailItem original = fixture.Ui(() => fixture.App.AddReceivedMail("Ann Example", "ann@example.org", "Project files", "<html><body><p>Could you send them?</p></body></html>"));
            // Replying inline in the main window's reading pane makes the add-in track the reply
            // with the inline wrapper type, which the next line checks exactly.
            OutlookMailItem reply = fixture.Ui(() => fixture.App.MainExplorer.ReplyInline(original));
            var inline = Assert.IsType<InlineMailItemWrapper>(Tracked(reply));
            // The option is set on the inline wrapper so the checks after pop-out can see whether
            // it moved to the new wrapper.
            fixture.Ui(() => inline.SendWithCaldeDor = true);

            OutlookInspector inspector = fixture.Ui(() => fixture.App.MainExplorer.PopOut());
            try
            {
                // After pop-out the newest wrapper for the same mail item must be the ordinary
                // type.
                Assert.IsType<MailItemWrapper>(Tracked(reply));
                // The inline wrapper must be gone from the list, not just hidden behind the newer
                // entry that Tracked picks.
                Assert.False(fixture.Ui(() => ApplicationManager.CaldeDorMailItems.Any(w => ReferenceEquals(w, inline))));
                // The popped-out window's ribbon toggle shows pressed, which proves the inline
                // wrapper's choice carried over.
                Assert.True(fixture.Ui(() => fixture.Host.GetComposeControls(inspector).Single(c => c.Id == "sendWithCaldeDor").Pressed));
            }
            finally
            {
                fixture.Ui(() => inspector.Close(Outlook.OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Closing an empty draft deletes it; a draft sent with CaldeDor closes once the transfer is
        /// done. Either way its wrapper goes.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClosingAnEmptyOrSentDraftEndsItsWrapper(bool send)
        {
            OutlookInspector inspector = fixture.Ui(() => fixture.App.NewMail());
            OutlookMailItem mail = inspector.Item;
            // A new compose window is tracked at once, before anything is put in it.
            Assert.NotNull(Tracked(mail));
            fixture.Ui(() =>
            {
                if (send)
                {
                    mail.Recipients.Add("someone@other.org");
                    mail.Subject = "Sent draft";
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    // Pressing the ribbon toggle, with true as the pressed state, sends the mail
                    // through the add-in's transfer path.
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Send();
                }
                else
                {
                    // With nothing in it, the draft is expected to be deleted on close rather than
                    // saved.
                    inspector.Close(Outlook.OlInspectorClose.olPromptForSave);
                }
            });

            // Closing and wrapper removal can finish after the call returns, so the test polls
            // until both hold.
            Assert.True(fixture.WaitFor(() => inspector.IsClosed && Tracked(mail) == null), "the wrapper is still tracked");
            // A sent draft ends in Sent Items and a deleted one has no folder, so Folder is null;
            // Assert.Same compares references.
            Assert.Same(send ? fixture.App.MailSession.SentItems : null, fixture.Ui(() => mail.Folder));
        }

        /// <summary>
        /// The draft hash tells a change of recipients, subject or body.
        /// </summary>
        [Fact]
        public void TheDraftHashChangesWithTheContent()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Hash", "<html><body><p>One</p></body></html>");
            OutlookMailItem mail = inspector.Item;
            try
            {
                CaldeDorMailItem wrapper = Tracked(mail);
                // A local function, so each call computes the hash afresh from the mail's current
                // state through the add-in's static method.
                string Hash() => fixture.Ui(() => CaldeDorMailItemWrapperFactory.GetCurrentMailHash(wrapper, mail));
                string first = Hash();

                // Two calls with no change in between must agree, so the hash is repeatable.
                Assert.Equal(first, Hash());
                fixture.Ui(() => mail.Recipients.Add("other@other.org"));
                string second = Hash();
                fixture.Ui(() => mail.Subject = "Hash 2");
                string third = Hash();
                fixture.Ui(() => mail.HTMLBody = "<html><body><p>Two</p></body></html>");

                // Four distinct values show that each of the three edits (recipient, subject,
                // body) changed the hash on its own.
                Assert.Equal(4, new[] { first, second, third, Hash() }.Distinct().Count());
            }
            finally
            {
                fixture.Ui(() => inspector.Close(Outlook.OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Returns the last wrapper whose MailItem equals the mail, or null; taking the last lets a
        /// newer wrapper for the same item win, as after a pop-out.
        /// </summary>
        private CaldeDorMailItem Tracked(OutlookMailItem mail)
        {
            return fixture.Ui(() => ApplicationManager.CaldeDorMailItems.LastOrDefault(w => w.MailItem == mail));
        }

        /// <summary>
        /// Saves the mail and answers the save dialog, if one shows, as the user would. Returns
        /// whether it showed.
        /// </summary>
        private bool SaveShowsDialog(OutlookMailItem mail, bool dontShowAgain)
        {
            return fixture.Ui(() =>
            {
                bool shown = false;
                // The WinForms timer ticks on this thread only while messages are pumped, which a
                // modal save dialog's loop does; with no dialog, Save returns before any tick and
                // shown stays false.
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // ToList takes a snapshot because answering a dialog closes it, which
                        // changes OpenForms during the loop.
                        foreach (CaldeDorSaveDialog dialog in Application.OpenForms.OfType<CaldeDorSaveDialog>().Where(d => d.Visible).ToList())
                        {
                            shown = true;
                            dialog.remindCheckbox.Checked = dontShowAgain;
                            // Setting DialogResult on a modal form closes it, which lets Save
                            // return.
                            dialog.DialogResult = DialogResult.OK;
                        }
                    };
                    timer.Start();
                    mail.Save();
                }
                return shown;
            });
        }
    }
}
