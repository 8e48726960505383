/*
 * Tests the add-in's handling of attachments on a new mail, each through the test fixture's
 * Outlook host. Small files stay ordinary attachments, and files over the server's size settings
 * become empty placeholders that are uploaded when the mail is sent. Empty files, a rich-text body
 * or a file the server blocks stop the send with an error. Every test sets up its mail and server
 * settings, acts through the ribbon or Send, and in a finally block resets the server settings or
 * discards the inspector so the next test in the shared "AddIn" collection starts clean.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;
using static OutlookAddIn1.Tests.AddInFixture;

namespace OutlookAddIn1.Tests
{
    [Collection("AddIn")]
    public class AttachmentTests
    {
        /// <summary>
        /// One mebibyte (1024 × 1024 bytes); a file of MiB + 1 bytes is just over a 1 MB setting,
        /// and one of MiB bytes is not over it.
        /// </summary>
        private const int MiB = 1048576;

        private readonly AddInFixture fixture;

        public AttachmentTests(AddInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AttachFileAttachesASmallFileAndUploadsABigOneAtSend()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Large files");
            OutlookMailItem mail = inspector.Item;
            string small = fixture.MakeFile("small.txt", 1000);
            // One byte more than MiB, so above the 1 MB placeholder threshold set below, while the
            // 1000-byte file stays far below it.
            string big = fixture.MakeFile("big.bin", MiB + 1, (byte)'b');
            try
            {
                // Threshold 1 MB, attachment size 10, own domains off: only the big file crosses a
                // limit.
                EditPlaceholderSettings("1", "10", "No");

                AttachThroughRibbon(inspector, small, big);

                // The big file is an empty attachment named after its path.
                fixture.Ui(() => Assert.Equal(new[] { "small.txt 1000", big + " 0" }, Attachments(mail)));
                // The big file is open in another program, for reading, while it is sent.
                using (new FileStream(big, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fixture.Ui(() => mail.Send());
                    Assert.True(fixture.WaitFor(() => mail.Sent), "the mail was not sent");
                }
                // The last transfer the server lists is the one this send created, and its files
                // hold both the uploaded big file and the small attachment.
                string id = (string)fixture.Transfers().Last()["transferId"];
                Assert.Equal(new[] { "big.bin", "small.txt" }, fixture.TransferFiles(id));
                // The bytes stored by the server must equal the local file, so the placeholder's
                // upload carried the full content.
                Assert.Equal(File.ReadAllBytes(big), File.ReadAllBytes(Path.Combine(fixture.ServerData, "transfers", id, "files", "big.bin")));
            }
            finally
            {
                // Done in finally so that a failed assertion does not leave the changed
                // placeholder settings to later tests.
                fixture.ResetServerSettings();
            }
        }

        /// <summary>
        /// A file goes as a placeholder only when it is larger than the placeholder threshold (in MB),
        /// or, where the server sends to its own domains too, larger than the attachment size;
        /// a threshold of -1 turns placeholders off.
        /// </summary>
        [Theory]
        [InlineData("1", "10", "No", false)]
        [InlineData("-1", "10", "No", false)]
        [InlineData("20", "1", "Yes", true)]
        public void AttachFileMakesAPlaceholderOnlyAboveTheThreshold(string threshold, string attachmentSize, string ownDomains, bool placeholder)
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Threshold");
            // With threshold "1" the file is exactly MiB bytes, not larger than 1 MB, so it stays
            // an attachment; the other rows use MiB + 1. For "-1" placeholders are off. For "20",
            // "1", "Yes" the file is under 20 MB but over the 1 MB attachment size with own
            // domains on, so it becomes a placeholder.
            string file = fixture.MakeFile("file.bin", threshold == "1" ? MiB : MiB + 1);
            try
            {
                EditPlaceholderSettings(threshold, attachmentSize, ownDomains);

                AttachThroughRibbon(inspector, file);

                // A placeholder shows as its full path with size 0; an ordinary attachment shows
                // as its file name and its real length.
                string expected = placeholder ? file + " 0" : "file.bin " + new FileInfo(file).Length;
                fixture.Ui(() => Assert.Equal(new[] { expected }, Attachments(inspector.Item)));
            }
            finally
            {
                fixture.ResetServerSettings();
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// 0 KB attachments stop the send with their names listed; in a rich-text body the body
        /// format is refused instead.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { "empty.txt", "nothing.doc" })]
        [InlineData(true, new[] { "embedded.txt" })]
        public void ZeroKbAttachmentsOrARichTextBodyStopTheSend(bool richText, string[] emptyFiles)
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", richText ? "Rich text" : "Empty files");
            OutlookMailItem mail = inspector.Item;
            try
            {
                fixture.Ui(() =>
                {
                    mail.Save();
                    if (richText)
                    {
                        mail.BodyFormat = OlBodyFormat.olFormatRichText;
                    }
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    foreach (string name in emptyFiles)
                    {
                        // Each listed file is zero bytes; the 100-byte a.txt must not appear in
                        // the error.
                        mail.Attachments.Add(fixture.MakeFile(name, 0));
                    }
                });
                // Obtained before sending, so the error window raised by Send can be read
                // afterwards through error().
                Func<string> error = fixture.AnswerError();

                Send(inspector);

                if (richText)
                {
                    Assert.Contains(Text.GetString("RichTextBodyFormat"), error());
                }
                else
                {
                    // For the two empty files the expected text is the invalidAttachment message,
                    // a space, multiple0KbFiles formatted with the count 2, then the names in the
                    // order they were added.
                    Assert.Equal(Text.GetString("invalidAttachment") + " " + string.Format(Text.GetString("multiple0KbFiles"), 2) + " empty.txt nothing.doc", error());
                }
                fixture.Ui(() => Assert.False(mail.Sent));
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// The server checks each file by name and by the type sniffed from its first bytes: here a
        /// PDF named .exe.
        /// </summary>
        [Fact]
        public void AFileTheServerBlocksStopsTheSend()
        {
            OutlookInspector inspector = fixture.NewMail("someone@other.org", "Blocked file");
            OutlookMailItem mail = inspector.Item;
            // The file is created empty, then overwritten with a PDF header. It is therefore not 0
            // KB and not stopped by that check, and its content is sniffed as application/pdf
            // while its name ends in .exe.
            string blocked = fixture.MakeFile("notes.exe", 0);
            File.WriteAllText(blocked, "%PDF-1.4\n%notes\n");
            // Transfer count before the send; the final assertion requires that the blocked send
            // created no transfer.
            int transfers = fixture.Transfers().Count;
            try
            {
                fixture.Ui(() =>
                {
                    mail.Attachments.Add(fixture.MakeFile("a.txt", 100));
                    mail.Attachments.Add(blocked);
                });
                Func<string> error = fixture.AnswerError();

                Send(inspector);

                // Waits both for the error and for the item to stop sending, so the assertions
                // below see the finished attempt.
                Assert.True(fixture.WaitFor(() => error() != null && !fixture.CaldeDorMailItemOf(mail).BusySending), "no error was shown");
                Assert.Contains("notes.exe " + Text.GetString("fileExtentionBlockedError"), error());
                // The server log line shows the check used the sniffed MIME type, not the
                // extension alone.
                Assert.Contains("checkFile notes.exe mime application/pdf", string.Join("\n", fixture.ServerLog()));
                fixture.Ui(() => Assert.False(mail.Sent));
                Assert.Equal(transfers, fixture.Transfers().Count);
            }
            finally
            {
                fixture.Ui(() => inspector.Close(OlInspectorClose.olDiscard));
            }
        }

        /// <summary>
        /// Writes the three mailSettings values as strings on the server and reloads the add-in's
        /// settings. It must run before attaching, because the placeholder choice is made when the
        /// file is attached.
        /// </summary>
        private void EditPlaceholderSettings(string threshold, string attachmentSize, string ownDomains)
        {
            fixture.EditServerSettings(settings =>
            {
                settings["mailSettings"]["symbolicLinkTreshold"] = threshold;
                settings["mailSettings"]["attachmentSize"] = attachmentSize;
                settings["mailSettings"]["useCaldedorOwnDomains"] = ownDomains;
            });
            fixture.ReloadPluginSettings();
        }

        /// <summary>
        /// Clicks Attach File and picks <paramref name="paths"/> in its file dialog, which under Mono
        /// is a form of its own.
        /// </summary>
        private void AttachThroughRibbon(OutlookInspector inspector, params string[] paths)
        {
            // Length of the Outlook log before the click; at the end only the text added since is
            // compared with empty, so the attach step must log nothing.
            int logged = fixture.Ui(() => fixture.OutlookLog.ToString().Length);
            // The click runs on its own task because it does not complete while the file dialog is
            // open; waiting on that task afterwards shows the dialog closed.
            Task click = Task.Run(() => fixture.Ui(() => fixture.Host.Click("AttachFile", inspector)));
            Form dialog = null;
            // The dialog is found among the visible open forms by its runtime type name.
            Assert.True(fixture.WaitFor(() => (dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>()
                .FirstOrDefault(f => f.Visible && f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")) != null), "the file dialog did not open");
            fixture.Ui(() =>
            {
                // The file name box is the plain ComboBox with DropDown style. Each path is quoted
                // and the paths are joined with spaces, so several files, even with spaces in
                // their paths, are picked at once.
                ComboBox fileName = AllControls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                fileName.Text = string.Join(" ", paths.Select(p => "\"" + p + "\""));
                // The Open button is matched with its mnemonic '&' removed.
                AllControls(dialog).OfType<Button>().First(b => b.Text.Replace("&", string.Empty) == "Open").PerformClick();
            });
            Assert.True(click.Wait(30000), "the file dialog did not close");
            Assert.Equal(string.Empty, fixture.Ui(() => fixture.OutlookLog.ToString().Substring(logged)));
        }

        /// <summary>
        /// Turns Send with CaldeDor on and sends.
        /// </summary>
        private void Send(OutlookInspector inspector)
        {
            fixture.Ui(() =>
            {
                fixture.Host.Click("sendWithCaldeDor", inspector, true);
                inspector.Item.Send();
            });
        }

        /// <summary>
        /// One "DisplayName Size" string per attachment in collection order, for example "small.txt
        /// 1000" or a placeholder's "&lt;path&gt; 0".
        /// </summary>
        private static string[] Attachments(OutlookMailItem mail)
        {
            return mail.Attachments.Cast<OutlookAttachment>().Select(a => a.DisplayName + " " + a.Size).ToArray();
        }
    }
}
