/*
 * Fills mail templates by replacing bracketed placeholders with a link, the first eight characters
 * of a conversation id, and the sender's address and name. In the invite and body methods, a
 * template without the link placeholder gets the link appended instead. Invite text is wrapped in
 * a div with a fixed class, so ContentEditor.RemoveInviteText can find and cut it.
 */
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Mail
{
    public class PlaceholderReplacer
    {
        public static string ProcessInvite(string template, string inviteLink)
        {
            if (template.Contains(MailPlaceholders.LINK))
            {
                template = template.Replace(MailPlaceholders.LINK, inviteLink);
            } else
            {
                template += inviteLink;
            }
            template = DIVCLASS + template + DIV;
            return template;
        }

        public static string ProcessBody(string template, string htmlLink)
        {
            if (template.Contains(MailPlaceholders.LINK))
            {
                template = template.Replace(MailPlaceholders.LINK, htmlLink);
            } else
            {
                // Without a placeholder, the link follows a line break and is followed by a
                // closing anchor tag and a dashed separator.
                template = template + "<br/>" + htmlLink + "</a><br/>---------------------------------------------------------------------------------------------------------<br/>";
            }
            return template;
        }

        public static string ProcessEncryptionSubject(string template, string cid, string senderEmailAddress)
        {
            // The id is cut to its first eight characters, so "1a2b3c4d5e" gives "1a2b3c4d"; a
            // null, empty or shorter id leaves [CID] in place.
            if (template.Contains(MailPlaceholders.CID) && !string.IsNullOrEmpty(cid) && cid.Length >= 8)
            {
                template = template.Replace(MailPlaceholders.CID, cid.Substring(0, 8));
            }
            template = template.Replace(MailPlaceholders.FROM, senderEmailAddress);
            return template;
        }

        public static string ProcessEncryptionBody(string template, string cid, string senderName, string senderEmailAddress)
        {
            string link = LinkUtil.Instance.getLink();
            if (template.Contains(MailPlaceholders.CID) && !string.IsNullOrEmpty(cid) && cid.Length >= 8)
            {
                template = template.Replace(MailPlaceholders.CID, cid.Substring(0, 8));
            }
            if (template.Contains(MailPlaceholders.LINK))
            {
                template = template.Replace(MailPlaceholders.LINK, link);
            } else
            {
                template = template + "<br/>" + link;
            }
            // Sender values go in after the link, so these placeholders are replaced inside the
            // link text too.
            template = template.Replace(MailPlaceholders.FROM, senderEmailAddress)
                .Replace(MailPlaceholders.SENDER_NAME, senderName);
            return template;
        }

        /// <summary>
        /// Shared with RemoveInviteText; changing either marker changes what that method finds and
        /// how much it cuts.
        /// </summary>
        public static string DIVCLASS = "<div class='InviteClass'>";
        public static string DIV = "</div>";
    }
    public class MailPlaceholders
    {
        /// <summary>
        /// Placeholders match by exact, case-sensitive text.
        /// </summary>
        public static readonly string FROM = "[FROM]";
        public static readonly string LINK = "[LINK]";
        public static readonly string CID = "[CID]";
        public static readonly string SENDER_NAME = "[SENDER_NAME]";
    }
}
