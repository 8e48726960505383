/*
 * Rewrites an outgoing mail's subject and body, and highlights sensitive words in its HTML.
 * EditMailContentAsync awaits the server mail text, then does one of two things: it replaces
 * subject and body with the encryption templates from the plugin settings, or it puts the link
 * text in front of the existing body. ColorMailContent wraps matched words in yellow spans at
 * their stored offsets, and an instance keeps a copy of the original HTML for callers to restore.
 * RemoveInviteText cuts out the block that PlaceholderReplacer.ProcessInvite wraps in its div
 * markers.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Api;
using OutlookAddIn1.Dlp;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Regex;
using OutlookAddIn1.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OutlookAddIn1.Mail
{
    internal class ContentEditor
    {


        private string originalHtml;

        public static async Task EditMailContentAsync(OutlookAddIn1.Sys.Result<TransferModel> result, CaldeDorMailItem fMailItem)
        {
            EventLogger.LogDebug("Editing mail content");
            TransferModel transferModel = result.GetValue();
            // Read up front but used only on the plain path; the encryption body gets its own
            // link.
            string link = LinkUtil.Instance.getLink();
            if (fMailItem.MailActionManager.MailActions.Contains(MailAction.ENCRYPT))
            {
                EventLogger.LogDebug("MailItem needs to be encrypted. Adding encryption content.");
                await APIManager.RetrieveMailTextFromServer(fMailItem);


                string senderName = MailUtil.GetSenderName(fMailItem.MailItem);
                string senderEmailAddress = Sender.Sender.Instance.GetEmailAddres();
                
                string processedSubject = PlaceholderReplacer.ProcessEncryptionSubject(PluginSettings.Instance.MailEncryptionSubject, transferModel.ConversationId, senderEmailAddress);
                // An empty result becomes a single space, so the subject is never set empty.
                fMailItem.MailItem.Subject = (string.IsNullOrEmpty(processedSubject) ? " " : processedSubject);

                string mailEncryptionBody = PluginSettings.Instance.MailEncryptionBody;

                fMailItem.MailItem.HTMLBody = PlaceholderReplacer.ProcessEncryptionBody(mailEncryptionBody, transferModel.ConversationId, senderName, senderEmailAddress);
                EventLogger.LogDebug("Encryption mailContent added.");
                // The encryption body replaces the whole original body rather than being prepended
                // to it.
                return;
            }
            EventLogger.LogDebug("MailItem does not need encryption. Adding mailtext from server.");
            await APIManager.RetrieveMailTextFromServer(fMailItem);
            string mailText = PluginSettings.Instance.MailText;

            fMailItem.MailItem.HTMLBody = PlaceholderReplacer.ProcessBody(mailText, link) + fMailItem.MailItem.HTMLBody;
            EventLogger.LogDebug("Mailcontent added");
        }
        

        public void ColorMailContent(MailItem mailItem, Dictionary<int, RegexMatch> sensitiveWords, DLPAction action)
        {
            EventLogger.LogDebug("Coloring mailContent, after Dlp content has been found.");
            List<int> positions = new List<int>();
            foreach (int key in sensitiveWords.Keys)
            {
                positions.Add(key);
            }
            // Descending order means each insertion lies after every offset still to be handled,
            // so those offsets stay valid: with matches at 10 and 40, spans go in at 40 first, and
            // 10 still points at its word.
            positions.Sort();
            positions.Reverse();
            try
            {
                mailItem.HTMLBody.ToLower();
                foreach (int start in positions)
                {
                    // A key of -1 is skipped, and only matches whose regex action equals the
                    // requested action are colored.
                    if (start != -1 && sensitiveWords[start].dlpRegex.DlpAction == action)
                    {
                        RegexMatch regexMatch;
                        sensitiveWords.TryGetValue(start, out regexMatch);
                        int end = start + regexMatch.word.Length;
                        // The closing tag goes in first at the end, so start still points at the
                        // word: start 10 and a 5-letter word give end 15, and then the opening
                        // span goes in at 10.
                        mailItem.HTMLBody = mailItem.HTMLBody.Insert(end, "</span>").Insert(start, "<span style=\"background-color:#FFFF00;\">");
                        mailItem.HTMLBody.ToLower();
                    }
                }
            }
            catch (System.Exception exc)
            {
                EventLogger.LogError(exc.Message + exc.StackTrace);
            }
            EventLogger.LogDebug("Colored all found matching regex words.");
        }

        public void SetOriginalHtml(string html)
        {
            this.originalHtml = html;
            EventLogger.LogDebug("Reset Html to original html");
        }

        public string GetOriginalHtml()
        {
            return this.originalHtml;
        }

        internal static MailItem RemoveInviteText(MailItem mi)
        {
            if (mi.HTMLBody.Contains(PlaceholderReplacer.DIVCLASS))
            {
                // The cut runs from the first marker through the first closing div after it: a
                // marker at 100 and a closing tag at 150 give a length of 150 + 6 - 100 = 56.
                int startIndexInviteText = mi.HTMLBody.IndexOf(PlaceholderReplacer.DIVCLASS);
                int lengthInviteText = mi.HTMLBody.IndexOf(PlaceholderReplacer.DIV, startIndexInviteText) + PlaceholderReplacer.DIV.Length - startIndexInviteText;
                mi.HTMLBody = mi.HTMLBody.Remove(startIndexInviteText, lengthInviteText);
                EventLogger.LogDebug("Removed InviteText from Html.");
            }
            return mi;
        }
    }
}
