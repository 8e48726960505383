// Stands in for RDOFolder and RDOItems of the Redemption library (Interop.Redemption): a folder
// and its items, worked on through the Outlook folder they wrap.

namespace Redemption
{
    public class RDOFolder
    {
        private readonly object folder;

        internal RDOFolder(object folder)
        {
            this.folder = folder;
        }

        public RDOItems Items
        {
            get { return new RDOItems(OutlookObject.Get(folder, "Items")); }
        }
    }

    public class RDOItems
    {
        private readonly object items;

        internal RDOItems(object items)
        {
            this.items = items;
        }

        /// <summary>
        /// Makes a new message of the given class (a mail by default) in the folder; it is stored
        /// there when saved.
        /// </summary>
        public RDOMail Add(object Type = null)
        {
            return new RDOMail(OutlookObject.Call(items, "Add", Type ?? "IPM.Note"));
        }
    }
}
