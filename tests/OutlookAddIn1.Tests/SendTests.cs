using System.Linq;
using OutlookHost;
using Xunit;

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

            Assert.True(fixture.WaitFor(() => fixture.App.MailSession.SentItems.MailItems.Contains(mail)), "the mail was not sent");
            var transfer = fixture.Transfers().Last();
            string id = (string)transfer["ids"];
            Assert.Equal(new[] { "a.txt", "b.pdf" }, fixture.TransferFiles(id));
            Assert.Equal("Two files", (string)transfer["subject"]);
            Assert.Equal("someone@other.org", (string)transfer["rec0"]);
            Assert.Equal(0, fixture.Ui(() => mail.Attachments.Count));
            Assert.Contains("download?id=" + id, fixture.Ui(() => mail.HTMLBody));
        }
    }
}
