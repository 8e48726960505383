/*
 * Exercises the restore of sent mails against the fixture's Outlook host and local server. Each
 * test first turns restore on in the server settings and reloads them into the plug-in through
 * EditRestoreSettings. It then drives Outlook on its own thread through fixture.Ui and resets the
 * server settings in a finally block, so later tests in the shared "AddIn" collection start from
 * the defaults. The checks either follow a sent mail into Deleted Items and look up its copy by
 * the id written after IDENTIFIER in the link, or confirm that a mail with no pending restore
 * stays where it is.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using OutlookAddIn1.Restore;
using OutlookHost;
using Xunit;

namespace OutlookAddIn1.Tests
{
    /// <summary>
    /// Shares one AddInFixture with the other classes of the "AddIn" collection; xUnit runs the
    /// classes of one collection one after another, so no other test sees the server settings while
    /// this one has them changed.
    /// </summary>
    [Collection("AddIn")]
    public class RestoreTests
    {
        private readonly AddInFixture fixture;

        public RestoreTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The mail sent with CaldeDor is replaced by a copy with the original attachments (two of
        /// one name too) and the restore notes, in Sent Items or in the restore folder the server
        /// names.
        /// </summary>
        [Theory]
        [InlineData("No", "No", @"\\user@example.com\Sent Items")]
        [InlineData("Yes", "No", @"\\user@example.com\CaldeDor restored")]
        [InlineData("Yes", "Yes", @"\\user@example.com\Sent Items\CaldeDor restored")]
        public void ASentMailIsReplacedByItsRestoredCopy(string separateFolder, string insideSentItems, string folderPath)
        {
            // The log is the one the "CaldeDor" source writes to on the local machine; its entry
            // count taken below lets the last assertion read only the entries added while this
            // test ran.
            using (var log = new EventLog(EventLog.LogNameFromSourceName("CaldeDor", ".")))
            try
            {
                int before = log.Entries.Count;
                // The settings go in before the mail exists so the plug-in already holds them when
                // the send happens.
                EditRestoreSettings(separateFolder, insideSentItems);
                OutlookInspector inspector = fixture.NewMail("someone@other.org", "Keep the files", "<html><body><p>The files</p></body></html>");
                OutlookMailItem mail = inspector.Item;
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    mail.Attachments.Add(fixture.MakeFile("b.pdf", 200));
                    // A second "a.txt" with a different size checks that two attachments of one
                    // name both come back, in their order.
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 300));
                    // Presses the sendWithCaldeDor toggle on this mail's compose ribbon before
                    // Send, all inside one Ui call.
                    fixture.Host.Click("sendWithCaldeDor", inspector, true);
                    mail.Send();
                });

                // The replacement shows as the original mail moving to Deleted Items; WaitFor
                // polls until then or fails the assertion.
                Assert.True(fixture.WaitFor(() => mail.Folder == fixture.App.MailSession.DeletedItems), "the sent mail was not replaced");
                string link = fixture.Ui(() => mail.HTMLBody);
                // The id is the 25 characters right after IDENTIFIER in the sent mail's link: if
                // IDENTIFIER starts at index p, the id runs from p + IDENTIFIER.Length for 25
                // characters.
                string id = link.Substring(link.IndexOf(MailRestoreManager.IDENTIFIER) + MailRestoreManager.IDENTIFIER.Length, 25);
                // Single on both the folder and the mail fails the test if the copy is missing, is
                // duplicated, or is in another folder than the one this data row expects.
                OutlookMailItem copy = fixture.Ui(() => fixture.App.MailSession.AllFolders().Single(f => f.FolderPath == folderPath)
                    .MailItems.Single(m => m.HTMLBody.Contains(MailRestoreManager.IDENTIFIER + id)));
                // Name plus size tells the two a.txt files apart (100 and 300), so the order and
                // the duplicate are both checked.
                Assert.Equal(new[] { "a.txt 100", "b.pdf 200", "a.txt 300" }, fixture.Ui(() => copy.Attachments.Cast<OutlookAttachment>().Select(a => a.DisplayName + " " + a.Size).ToArray()));
                string body = fixture.Ui(() => copy.HTMLBody);
                Assert.True(MailRestoreManager.IsRestoredAttachmentMailItem(body), body);
                // The restore notes end with every attachment name in order, joined by "; ", with
                // the duplicate listed twice.
                Assert.EndsWith(": </b>a.txt; b.pdf; a.txt", body);
                // The folder kept for this id under RESTORE_FOLDER has to be gone once the copy is
                // saved.
                Assert.False(Directory.Exists(FileLocations.RESTORE_FOLDER + id));
                // Reads entries from index before up to the current count, i.e. only those logged
                // during this test.
                Assert.DoesNotContain(Enumerable.Range(before, log.Entries.Count - before).Select(i => log.Entries[i].Message), m => m.Contains("Could not save mail copy as restore"));
            }
            finally
            {
                // Runs even when an assertion fails, so the restore settings do not leak into
                // other tests.
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// The restore of a mail leaves the files of the next one, sent before it was restored.
        /// </summary>
        [Fact]
        public void MailsSentOneAfterTheOtherEachGetTheirOwnFilesBack()
        {
            try
            {
                EditRestoreSettings("No", "No");
                // Both drafts exist before either is sent.
                OutlookInspector[] inspectors = { fixture.NewMail("someone@other.org", "Restore first"), fixture.NewMail("someone@other.org", "Restore second") };
                // Both sends happen inside one Ui call, so neither restore can start before both
                // mails are sent.
                fixture.Ui(() =>
                {
                    for (int i = 0; i < inspectors.Length; i++)
                    {
                        // file0.txt gets 100 bytes and file1.txt 200, so each copy's one
                        // attachment shows which mail's files it got back.
                        inspectors[i].Item.Attachments.Add(fixture.MakeFile("file" + i + ".txt", 100 * (i + 1)));
                        fixture.Host.Click("sendWithCaldeDor", inspectors[i], true);
                        inspectors[i].Item.Send();
                    }
                });

                // Both originals have to reach Deleted Items, meaning both restores finished.
                Assert.True(fixture.WaitFor(() => inspectors.All(i => i.Item.Folder == fixture.App.MailSession.DeletedItems)), "the sent mails were not replaced");
                fixture.Ui(() =>
                {
                    foreach (var expected in new[] { new[] { "Restore first", "file0.txt 100" }, new[] { "Restore second", "file1.txt 200" } })
                    {
                        // With ("No", "No") the copies land in Sent Items, as in the first test's
                        // first row; each is found by its subject.
                        OutlookMailItem copy = fixture.App.MailSession.SentItems.MailItems.Single(m => m.Subject == expected[0]);
                        // Exactly one attachment each: a copy holding the other mail's file, or
                        // both files, fails here.
                        Assert.Equal(new[] { expected[1] }, copy.Attachments.Cast<OutlookAttachment>().Select(a => a.DisplayName + " " + a.Size));
                    }
                });
            }
            finally
            {
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// Only a mail whose link id is a pending restore is replaced.
        /// </summary>
        [Theory]
        [InlineData("<p>No link</p>")]
        [InlineData("<p>https://localhost/CaldeDor/download?id=AAAAAAAAAAAAAAAAAAAAAAAAA</p>")]
        public void ASentMailWithoutAPendingRestoreStaysAsItIs(string body)
        {
            try
            {
                EditRestoreSettings("No", "No");
                // The two rows are a body with no link and a link whose id has no pending restore.
                OutlookMailItem mail = fixture.NewMail("someone@other.org", "Nothing to restore", "<html><body>" + body + "</body></html>").Item;
                // The count is taken before the send so the assertion below can tell whether a
                // copy was added.
                int count = fixture.Ui(() => fixture.App.MailSession.SentItems.MailItems.Count);
                fixture.Ui(() => mail.Send());
                // Sent Items' ItemAdd was posted by the send, so it has run before this call.
                fixture.Ui(() => { });

                // Same instance: the sent mail itself is still in Sent Items and was not moved to
                // Deleted Items.
                Assert.Same(fixture.App.MailSession.SentItems, fixture.Ui(() => mail.Folder));
                // Exactly one new item (the mail itself), so no restored copy was saved.
                Assert.Equal(count + 1, fixture.Ui(() => fixture.App.MailSession.SentItems.MailItems.Count));
            }
            finally
            {
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// Turns restore on and sets the two folder choices; in the first test ("No", "No") means
        /// Sent Items, ("Yes", "No") a restore folder at the mailbox root and ("Yes", "Yes") one
        /// inside Sent Items. ReloadPluginSettings follows so the plug-in holds the edited values
        /// before any mail is sent.
        /// </summary>
        private void EditRestoreSettings(string separateFolder, string insideSentItems)
        {
            fixture.EditServerSettings(settings =>
            {
                settings["mailSettings"]["restoreOriginalMail"] = "Yes";
                settings["mailSettings"]["restoreUseSeparateFolder"] = separateFolder;
                settings["mailSettings"]["restoreFolderInsideSentItems"] = insideSentItems;
            });
            fixture.ReloadPluginSettings();
        }
    }
}
