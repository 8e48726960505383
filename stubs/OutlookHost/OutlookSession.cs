// Stands in for Outlook's session (NameSpace) with one mailbox: its folders (Inbox, Drafts,
// Outbox, Sent Items, Deleted Items and any the add-in creates), their items, and the account.

namespace OutlookHost
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class OutlookNameSpace : Outlook.NameSpace
    {
        private readonly OutlookFolders stores;
        private readonly Dictionary<Outlook.OlDefaultFolders, OutlookFolder> defaultFolders = new Dictionary<Outlook.OlDefaultFolders, OutlookFolder>();

        internal OutlookNameSpace(OutlookApplication app, string userAddress, string userName)
        {
            UserAddress = userAddress;
            UserName = userName;
            var account = new OutlookAccount(this);
            DefaultAccount = account;
            Accounts = new OutlookAccounts(account);
            stores = new OutlookFolders(app, this);
            var mailbox = (OutlookFolder)stores.Add(userAddress);
            defaultFolders[Outlook.OlDefaultFolders.olFolderInbox] = (OutlookFolder)mailbox.Folders.Add("Inbox");
            defaultFolders[Outlook.OlDefaultFolders.olFolderDrafts] = (OutlookFolder)mailbox.Folders.Add("Drafts");
            defaultFolders[Outlook.OlDefaultFolders.olFolderOutbox] = (OutlookFolder)mailbox.Folders.Add("Outbox");
            defaultFolders[Outlook.OlDefaultFolders.olFolderSentMail] = (OutlookFolder)mailbox.Folders.Add("Sent Items");
            defaultFolders[Outlook.OlDefaultFolders.olFolderDeletedItems] = (OutlookFolder)mailbox.Folders.Add("Deleted Items");
        }

        public string UserAddress { get; }

        public string UserName { get; }

        public OutlookFolder Inbox => defaultFolders[Outlook.OlDefaultFolders.olFolderInbox];

        public OutlookFolder Drafts => defaultFolders[Outlook.OlDefaultFolders.olFolderDrafts];

        public OutlookFolder SentItems => defaultFolders[Outlook.OlDefaultFolders.olFolderSentMail];

        public OutlookFolder DeletedItems => defaultFolders[Outlook.OlDefaultFolders.olFolderDeletedItems];

        public Outlook.Accounts Accounts { get; }

        internal OutlookAccount DefaultAccount { get; }

        public Outlook.Recipient CurrentUser => new OutlookRecipient(null, UserAddress, UserName);

        /// <summary>
        /// The session itself, which is what Redemption's stand-in logs on to.
        /// </summary>
        public object MAPIOBJECT => this;

        /// <summary>
        /// Only the five folders made in the constructor can be found here, so asking for any other
        /// default folder, such as the calendar or contacts, throws a COMException. Outlook returns
        /// that folder instead.
        /// </summary>
        public Outlook.MAPIFolder GetDefaultFolder(Outlook.OlDefaultFolders FolderType)
        {
            if (!defaultFolders.TryGetValue(FolderType, out OutlookFolder folder))
            {
                throw new COMException("The attempted operation failed.  An object could not be found.", OutlookApplication.E_FAIL);
            }
            return folder;
        }

        /// <summary>
        /// Finds a folder by name or by path below the mailbox (e.g. "Sent Items/CaldeDor restored").
        /// </summary>
        public OutlookFolder FindFolder(string name)
        {
            return AllFolders().FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? AllFolders().FirstOrDefault(f => f.FolderPath.Replace('\\', '/').EndsWith("/" + name.Trim('/'), StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<OutlookFolder> AllFolders()
        {
            return stores.Cast<OutlookFolder>().SelectMany(f => f.WithSubfolders());
        }
    }

    public class OutlookFolder : Outlook.Folder
    {
        private readonly OutlookApplication app;
        private readonly OutlookItems items;
        private readonly OutlookFolders folders;

        internal OutlookFolder(OutlookApplication app, object parent, string name)
        {
            this.app = app;
            Parent = parent;
            Name = name;
            items = new OutlookItems(app, this);
            folders = new OutlookFolders(app, this);
        }

        public object Parent { get; }

        public Outlook.Folders Folders => folders;

        public Outlook.Items Items => items;

        public string Name { get; set; }

        public string FolderPath => (Parent is OutlookFolder parent ? parent.FolderPath : "\\") + "\\" + Name;

        public string FullFolderPath => FolderPath;

        public IReadOnlyList<OutlookMailItem> MailItems => items.List;

        internal IEnumerable<OutlookFolder> WithSubfolders()
        {
            return new[] { this }.Concat(folders.Cast<OutlookFolder>().SelectMany(f => f.WithSubfolders()));
        }

        /// <summary>
        /// Stores an item here under a new EntryID and raises ItemAdd later, as Outlook does.
        /// </summary>
        internal void AddItem(OutlookMailItem item)
        {
            item.Folder?.RemoveItem(item);
            item.Folder = this;
            item.EntryID = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            items.List.Add(item);
            app.Post(() => items.RaiseItemAdd(item));
        }

        internal void RemoveItem(OutlookMailItem item)
        {
            items.List.Remove(item);
            item.Folder = null;
        }
    }

    public class OutlookFolders : Outlook.Folders
    {
        private readonly OutlookApplication app;
        private readonly object parent;
        private readonly List<OutlookFolder> list = new List<OutlookFolder>();

        internal OutlookFolders(OutlookApplication app, object parent)
        {
            this.app = app;
            this.parent = parent;
        }

        /// <summary>
        /// Type is ignored, so every folder made here holds mail. Outlook uses Type to choose the
        /// new folder's item type, for example a calendar or contacts folder.
        /// </summary>
        public Outlook.MAPIFolder Add(string Name, [Optional] object Type)
        {
            if (string.IsNullOrEmpty(Name) || list.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("Cannot create the folder.", OutlookApplication.E_FAIL);
            }
            var folder = new OutlookFolder(app, parent, Name);
            list.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }
    }

    public class OutlookItems : Outlook.Items
    {
        private readonly OutlookApplication app;
        private readonly OutlookFolder folder;

        internal OutlookItems(OutlookApplication app, OutlookFolder folder)
        {
            this.app = app;
            this.folder = folder;
        }

        public event Outlook.ItemsEvents_ItemAddEventHandler ItemAdd;

        internal List<OutlookMailItem> List { get; } = new List<OutlookMailItem>();

        /// <summary>
        /// A new mail (Type "IPM.Note" or olMailItem) that goes into this folder when saved.
        /// </summary>
        public dynamic Add([Optional] object Type)
        {
            // Outlook's Items.Add can create appointments, contacts and other item types. Here
            // only a message class that is a string starting with IPM.Note passes the check. Any
            // other value, including an OlItemType number such as olAppointmentItem, is not
            // checked and still yields a mail item.
            if (Type is string messageClass && !messageClass.StartsWith("IPM.Note", StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("This stand-in makes mail items only.", OutlookApplication.E_FAIL);
            }
            return new OutlookMailItem(app) { SaveFolder = folder };
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }

        internal void RaiseItemAdd(OutlookMailItem item)
        {
            app.Raise(ItemAdd, "ItemAdd", h => h(item));
        }
    }

    public class OutlookAccount : Outlook.Account
    {
        private readonly OutlookNameSpace session;

        internal OutlookAccount(OutlookNameSpace session)
        {
            this.session = session;
        }

        public Outlook.Recipient CurrentUser => session.CurrentUser;

        public string DisplayName => session.UserAddress;

        public string SmtpAddress => session.UserAddress;
    }

    public class OutlookAccounts : Outlook.Accounts
    {
        private readonly OutlookAccount account;

        internal OutlookAccounts(OutlookAccount account)
        {
            this.account = account;
        }

        public int Count => 1;

        public Outlook.Account this[object Index] => Index.Equals(1) ? account : throw new COMException("Array index out of bounds.", OutlookApplication.E_FAIL);

        public IEnumerator GetEnumerator()
        {
            return new[] { account }.GetEnumerator();
        }
    }
}
