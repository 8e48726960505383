using OutlookAddIn1.Recipient;
using System.Collections.Generic;

namespace OutlookAddIn1.Utilities
{
    /// <summary>
    /// Builds and holds the download link of the transfer being sent, for the mail templates. Each
    /// send holds its own, so mails sent one after the other keep their own links.
    /// </summary>
    public class LinkUtil
    {
        public static LinkUtil Instance { get; } = new LinkUtil();

        private readonly System.Threading.AsyncLocal<string> link = new System.Threading.AsyncLocal<string>();

        private LinkUtil() { }

        /// <summary>
        /// The link holds "download?id=" followed by the transfer id, which the restore of sent
        /// mails reads back. The recipients all get the same link.
        /// </summary>
        public string GenerateCaldeDorLink(string hostName, string transferId, List<TransferRecipient> recipients)
        {
            string url = "https://" + hostName + "/CaldeDor/" + Restore.MailRestoreManager.IDENTIFIER + transferId;
            link.Value = "<a href=\"" + url + "\">" + url + "</a>";
            EventLogger.LogDebug("Created download link for " + (recipients?.Count ?? 0) + " recipient(s): " + link.Value, transferId);
            return link.Value;
        }

        /// <summary>
        /// The HTML link of the transfer that this send made.
        /// </summary>
        public string getLink()
        {
            return link.Value ?? "";
        }
    }
}
