/*
 * Builds an HTML anchor to the sendFile page on the configured host, with the invite id as its id
 * query value, then logs and returns it.
 */
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Mail
{
    public class LinkCreator
    {
        public static string CreateInviteLink(string inviteId)
        {
            string link = string.Concat(new string[]
            {
                "<a href=\"https://",
                PluginSettings.Instance.HostName,
                "/CaldeDor/sendFile.jsp?id=",
                inviteId,
                "\">CaldeDor</a>"
            });
            EventLogger.LogDebug("Created InviteLink: " + link);
            return link;
        }
    }
}
