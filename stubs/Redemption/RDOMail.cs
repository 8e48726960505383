// Stands in for RDOMail of the Redemption library (Interop.Redemption): a message, worked on
// through the Outlook mail item it wraps.

using System;

namespace Redemption
{
    public class RDOMail
    {
        private readonly object item;

        internal RDOMail(object item)
        {
            this.item = item;
        }

        public string Subject
        {
            set { OutlookObject.Set(item, "Subject", value); }
        }

        public string HTMLBody
        {
            set { OutlookObject.Set(item, "HTMLBody", value); }
        }

        // Outlook makes the following read-only on its items, while Redemption may set them before
        // the first save: they are handed on where the item takes them.

        public bool Sent
        {
            set { OutlookObject.TrySet(item, "Sent", value); }
        }

        public DateTime SentOn
        {
            set { OutlookObject.TrySet(item, "SentOn", value); }
        }

        public DateTime ReceivedTime
        {
            set { OutlookObject.TrySet(item, "ReceivedTime", value); }
        }

        public RDOAddressEntry Sender { get; set; }

        public RDOAddressEntry SentOnBehalfOf
        {
            set { OutlookObject.TrySet(item, "SentOnBehalfOfName", value?.Name); }
        }

        public RDOAttachments Attachments
        {
            get { return new RDOAttachments(OutlookObject.Get(item, "Attachments")); }
        }

        public RDORecipients Recipients
        {
            get { return new RDORecipients(OutlookObject.Get(item, "Recipients")); }
        }

        /// <summary>
        /// Saves the message in the folder it was made in.
        /// </summary>
        public void Save()
        {
            OutlookObject.Call(item, "Save");
        }
    }
}
