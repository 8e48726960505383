// Stands in for Outlook's windows: the Inspectors (one per open item) and the main Explorer with
// its reading pane, where a reply can be written inline.

namespace OutlookHost
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class OutlookInspectors : Outlook.Inspectors
    {
        private readonly OutlookApplication app;
        private readonly List<OutlookInspector> open = new List<OutlookInspector>();

        internal OutlookInspectors(OutlookApplication app)
        {
            this.app = app;
        }

        public event Outlook.InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>
        /// The window last brought to the front that is still open.
        /// </summary>
        internal OutlookInspector Active { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return open.ToList().GetEnumerator();
        }

        internal OutlookInspector Find(OutlookMailItem item)
        {
            return open.FirstOrDefault(i => i.Item == item);
        }

        internal void Add(OutlookInspector inspector)
        {
            open.Add(inspector);
            app.Raise(NewInspector, "NewInspector", h => h(inspector));
        }

        internal void Activate(OutlookInspector inspector)
        {
            Active = inspector;
        }

        internal void Remove(OutlookInspector inspector)
        {
            open.Remove(inspector);
            if (Active == inspector)
            {
                Active = open.LastOrDefault();
            }
        }
    }

    public class OutlookInspector : Outlook.Inspector
    {
        private readonly OutlookApplication app;
        private bool closing;

        internal OutlookInspector(OutlookApplication app, OutlookMailItem item)
        {
            this.app = app;
            Item = item;
        }

        public OutlookMailItem Item { get; }

        public bool IsClosed { get; private set; }

        public dynamic CurrentItem => Item;

        public void Close(Outlook.OlInspectorClose SaveMode)
        {
            app.OnUiThread(() => CloseWindow(SaveMode, true));
        }

        /// <summary>
        /// Closes the window: raises the item's Close event (a handler may cancel, or close the
        /// window itself), then saves per <paramref name="mode"/>. Returns false when cancelled.
        /// olPromptForSave saves unsaved changes, as when the user answers Yes.
        /// </summary>
        internal bool CloseWindow(Outlook.OlInspectorClose mode, bool raiseClose)
        {
            if (IsClosed)
            {
                return true;
            }
            if (raiseClose && !closing)
            {
                closing = true;
                bool cancel = Item.RaiseClose();
                closing = false;
                if (IsClosed)
                {
                    return true;
                }
                if (cancel)
                {
                    return false;
                }
            }
            IsClosed = true;
            if (mode == Outlook.OlInspectorClose.olSave || (mode == Outlook.OlInspectorClose.olPromptForSave && !Item.Saved && !Item.Deleted))
            {
                Item.Save();
            }
            app.RemoveInspector(this);
            return true;
        }
    }

    public class OutlookExplorer : Outlook.Explorer
    {
        private readonly OutlookApplication app;
        private OutlookMailItem inlineResponse;

        internal OutlookExplorer(OutlookApplication app)
        {
            this.app = app;
        }

        public event Outlook.ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        public event Outlook.ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        public dynamic ActiveInlineResponse => inlineResponse;

        /// <summary>
        /// Starts a reply to <paramref name="original"/> in the reading pane.
        /// </summary>
        public OutlookMailItem ReplyInline(OutlookMailItem original)
        {
            return app.OnUiThread(() =>
            {
                if (inlineResponse != null)
                {
                    CloseInline();
                }
                inlineResponse = original.Reply();
                app.Raise(InlineResponse, "InlineResponse", h => h(inlineResponse));
                return inlineResponse;
            });
        }

        /// <summary>
        /// Moves the inline reply into its own window (Pop Out): the window opens first, then the
        /// reading pane closes the reply.
        /// </summary>
        public OutlookInspector PopOut()
        {
            return app.OnUiThread(() =>
            {
                OutlookMailItem item = inlineResponse ?? throw new COMException("There is no inline response to pop out.", OutlookApplication.E_FAIL);
                OutlookInspector inspector = app.OpenInspector(item);
                CloseInline();
                return inspector;
            });
        }

        /// <summary>
        /// Closes the inline reply (sent, discarded or popped out).
        /// </summary>
        internal void CloseInline()
        {
            if (inlineResponse != null)
            {
                inlineResponse = null;
                app.Raise(InlineResponseClose, "InlineResponseClose", h => h());
            }
        }

        internal bool IsInlineResponse(OutlookMailItem item)
        {
            return item != null && inlineResponse == item;
        }
    }
}
