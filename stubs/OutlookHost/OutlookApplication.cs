// Stands in for Outlook's Application object: an in-memory Outlook with one mailbox, one main
// window (Explorer) and compose windows (Inspectors), raising the events an add-in hooks.

namespace OutlookHost
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class OutlookApplication : Outlook.Application
    {
        internal const int E_FAIL = unchecked((int)0x80004005);

        private readonly SynchronizationContext uiContext;
        private readonly Thread uiThread;
        private readonly OutlookNameSpace session;
        private readonly OutlookInspectors inspectors;
        private readonly OutlookExplorer explorer;

        /// <summary>
        /// Creates Outlook for the mailbox of <paramref name="userAddress"/>, on a thread that runs a
        /// Windows Forms message loop (its WindowsFormsSynchronizationContext installed): events that
        /// Outlook raises later (ItemAdd) are posted to that loop, and calls from other threads are
        /// carried out on it, as COM does for Outlook.
        /// </summary>
        public OutlookApplication(string userAddress = "user@example.com", string userName = "Outlook User")
        {
            uiContext = SynchronizationContext.Current as WindowsFormsSynchronizationContext;
            uiThread = Thread.CurrentThread;
            StorageFolder = Path.Combine(Path.GetTempPath(), "outlook-host-" + Guid.NewGuid().ToString("N"));
            session = new OutlookNameSpace(this, userAddress, userName);
            inspectors = new OutlookInspectors(this);
            explorer = new OutlookExplorer(this);
        }

        public event Outlook.ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>
        /// Raised after NewInspector, when the window shows; Office loads its ribbon then.
        /// </summary>
        public event Action<OutlookInspector> InspectorShown;

        /// <summary>
        /// Where Outlook reports what an add-in's event handler threw (Outlook itself carries on).
        /// </summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>
        /// The folder that holds the files of the attachments of all items.
        /// </summary>
        public string StorageFolder { get; }

        public OutlookNameSpace MailSession => session;

        public OutlookExplorer MainExplorer => explorer;

        public Outlook.Inspectors Inspectors => inspectors;

        public Outlook.NameSpace Session => session;

        public Outlook.Explorer ActiveExplorer()
        {
            return explorer;
        }

        public Outlook.Inspector ActiveInspector()
        {
            return inspectors.Active;
        }

        public Outlook.NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI")
            {
                throw new COMException("Could not complete the operation. One or more parameter values are not valid.", E_FAIL);
            }
            return session;
        }

        /// <summary>
        /// A new mail, not saved anywhere yet (Application.CreateItem(olMailItem)).
        /// </summary>
        public OutlookMailItem CreateMail()
        {
            return new OutlookMailItem(this);
        }

        /// <summary>
        /// Opens a compose window on a new mail, as the New Email button does.
        /// </summary>
        public OutlookInspector NewMail()
        {
            return OpenInspector(CreateMail());
        }

        /// <summary>
        /// Puts a received mail in the Inbox.
        /// </summary>
        public OutlookMailItem AddReceivedMail(string fromName, string fromAddress, string subject, string htmlBody)
        {
            var mail = CreateMail();
            mail.Subject = subject;
            mail.HTMLBody = htmlBody;
            mail.Recipients.Add(session.UserAddress).Resolve();
            mail.Sender = new OutlookAddressEntry(fromName, fromAddress);
            mail.MarkSent();
            session.Inbox.AddItem(mail);
            return mail;
        }

        internal OutlookInspector OpenInspector(OutlookMailItem item)
        {
            return OnUiThread(() =>
            {
                OutlookInspector inspector = inspectors.Find(item);
                if (inspector == null)
                {
                    inspector = new OutlookInspector(this, item);
                    inspectors.Add(inspector);
                    Raise(InspectorShown, "InspectorShown", h => h(inspector));
                }
                inspectors.Activate(inspector);
                return inspector;
            });
        }

        internal void RemoveInspector(OutlookInspector inspector)
        {
            inspectors.Remove(inspector);
        }

        /// <summary>
        /// Raises ItemSend; returns whether a handler cancelled the send.
        /// </summary>
        internal bool RaiseItemSend(object item)
        {
            bool cancel = false;
            Raise(ItemSend, "ItemSend", h => h(item, ref cancel));
            return cancel;
        }

        /// <summary>
        /// Calls each handler of an event in turn; what one throws is reported, as Outlook does, and
        /// the next one still runs.
        /// </summary>
        internal void Raise<T>(T handlers, string name, Action<T> call) where T : class
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in ((Delegate)(object)handlers).GetInvocationList())
            {
                try
                {
                    call((T)(object)handler);
                }
                catch (Exception e)
                {
                    Report(name, e);
                }
            }
        }

        internal void Report(string what, Exception e)
        {
            Log.WriteLine("[Outlook] " + what + " threw " + e);
        }

        /// <summary>
        /// Raises an event later, from the message loop, as Outlook raises ItemAdd.
        /// </summary>
        internal void Post(Action action)
        {
            uiContext.Post(_ => action(), null);
        }

        internal void OnUiThread(Action action)
        {
            OnUiThread<object>(() => { action(); return null; });
        }

        internal T OnUiThread<T>(Func<T> call)
        {
            if (Thread.CurrentThread == uiThread)
            {
                return call();
            }
            T result = default(T);
            Exception error = null;
            uiContext.Send(_ =>
            {
                try
                {
                    result = call();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }, null);
            if (error != null)
            {
                throw error;
            }
            return result;
        }
    }
}
