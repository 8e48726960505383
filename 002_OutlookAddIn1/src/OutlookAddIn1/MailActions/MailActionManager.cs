/*
 * Keeps a list of mail actions, adding each one at most once and logging every add, removal and
 * clear at debug level. Add and remove return the same list object the property holds, not a copy.
 */
using OutlookAddIn1.Utilities;
using System.Collections.Generic;

namespace OutlookAddIn1.MailActions
{
    public class MailActionManager
    {
        public List<MailAction> MailActions { get; set; } = new List<MailAction>();

        public List<MailAction> AddMailAction(MailAction mailAction)
        {
            // Contains uses MailAction's equality, so adding a duplicate leaves the list unchanged
            // and still returns it.
            if (!MailActions.Contains(mailAction))
            {
                MailActions.Add(mailAction);
                EventLogger.LogDebug("Added mailAction: " + mailAction.ToString(), "");
            }
            return MailActions;
        }
        public List<MailAction> RemoveMailAction(MailAction mailAction)
        {
            MailActions.Remove(mailAction);
            EventLogger.LogDebug("Removed mailAction: " + mailAction.ToString(), "");
            return MailActions;
        }

        internal void ClearMailActions()
        {
            MailActions.Clear();
            EventLogger.LogDebug("Cleared mailActions.", "");
        }
    }
}
