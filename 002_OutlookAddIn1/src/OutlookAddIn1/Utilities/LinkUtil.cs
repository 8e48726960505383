using OutlookAddIn1.Recipient;
using System.Collections.Generic;

namespace OutlookAddIn1.Utilities
{
    /// <summary>
    /// Builds and holds the download link of the transfer being sent, for the mail templates.
    /// </summary>
    public class LinkUtil
    {
        public static LinkUtil Instance { get; } = new LinkUtil();

        private string link = "";

        private LinkUtil() { }

        /// <summary>
        /// The link holds "download?id=" followed by the transfer id, which the restore of sent
        /// mails reads back. The recipients all get the same link.
        /// </summary>
        public string GenerateCaldeDorLink(string hostName, string transferId, List<TransferRecipient> recipients)
        {
            string url = "https://" + hostName + "/CaldeDor/" + Restore.MailRestoreManager.IDENTIFIER + transferId;
            link = "<a href=\"" + url + "\">" + url + "</a>";
            EventLogger.LogDebug("Created download link for " + (recipients?.Count ?? 0) + " recipient(s): " + link, transferId);
            return link;
        }

        /// <summary>
        /// The HTML link of the last transfer made.
        /// </summary>
        public string getLink()
        {
            return link;
        }
    }
}
