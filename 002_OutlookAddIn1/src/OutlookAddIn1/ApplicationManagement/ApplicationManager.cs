namespace OutlookAddIn1.ApplicationManagement
{
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.Mail;
    using OutlookAddIn1.Utilities;

    /// <summary>
    /// The add-in's shared state: the Outlook Application, the add-in itself, whether the server
    /// settings are loaded, and the drafts the add-in tracks.
    /// </summary>
    public class ApplicationManager
    {
        private static readonly ApplicationManager instance = new ApplicationManager();

        public static ApplicationManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// The wrappers of the drafts being written, in compose windows and in the reading pane.
        /// </summary>
        public static List<CaldeDorMailItem> CaldeDorMailItems { get; } = new List<CaldeDorMailItem>();

        public Application Application { get; set; }

        public CaldeDor CaldeDor { get; set; }

        /// <summary>
        /// True once the server settings have been loaded.
        /// </summary>
        public bool CaldeDorLoaded { get; set; }

        /// <summary>
        /// EntryIDs of existing mails that are open in a window of their own.
        /// </summary>
        public ICollection<string> OpenedEmailIds { get; } = new HashSet<string>();

        private ApplicationManager()
        {
        }

        /// <summary>
        /// Finds the wrapper of the item itself, or else of a tracked item with the same EntryID.
        /// Drafts that were never saved have no EntryID, so they are only found by the first way.
        /// Returns null when the item is not tracked or there is no item.
        /// </summary>
        public CaldeDorMailItem GetCorrespondingCaldeDorMailItemForMailItem(MailItem mailItem)
        {
            if (mailItem == null)
            {
                return null;
            }

            CaldeDorMailItem wrapper = CaldeDorMailItems.FindLast(tracked => tracked.MailItem == mailItem);
            string entryId = mailItem.EntryID;
            if (wrapper == null && !string.IsNullOrEmpty(entryId))
            {
                wrapper = CaldeDorMailItems.FindLast(tracked => entryId.Equals(tracked.EntryID));
            }
            return wrapper;
        }

        /// <summary>
        /// Stops tracking a draft whose window is gone.
        /// </summary>
        public static void RemoveMailItem(CaldeDorMailItem caldeDorMailItem)
        {
            Remove(caldeDorMailItem);
            if (!string.IsNullOrEmpty(caldeDorMailItem.EntryID))
            {
                Instance.OpenedEmailIds.Remove(caldeDorMailItem.EntryID);
            }
        }

        /// <summary>
        /// Stops tracking a response in the reading pane whose mail is still open in a window of
        /// its own, so that mail stays in OpenedEmailIds.
        /// </summary>
        public static void RemoveInlineMailItem(CaldeDorMailItem caldeDorMailItem)
        {
            Remove(caldeDorMailItem);
        }

        /// <summary>
        /// Removes this very wrapper, not another one with an equal EntryID, and ends its
        /// registration with the ribbon.
        /// </summary>
        private static void Remove(CaldeDorMailItem caldeDorMailItem)
        {
            CaldeDorMailItems.RemoveAll(tracked => ReferenceEquals(tracked, caldeDorMailItem));
            Ribbon ribbon = caldeDorMailItem.Ribbon ?? Instance.CaldeDor?.Ribbon;
            ribbon?.RemoveObserver(caldeDorMailItem);
            EventLogger.LogDebug("Stopped tracking mail item with EntryID: " + caldeDorMailItem.EntryID);
        }
    }
}
