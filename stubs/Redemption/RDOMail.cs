// Stands in for RDOMail of the Redemption library (Interop.Redemption): a message, worked on
// through the Outlook mail item it wraps.

using System;

namespace Redemption
{
    public class RDOMail
    {
        private readonly object item;
        private bool sent;
        private DateTime sentOn;
        private DateTime receivedTime;
        private RDOAddressEntry sentOnBehalfOf;

        internal RDOMail(object item)
        {
            this.item = item;
        }

        public string Subject
        {
            get { return (string)OutlookObject.Get(item, "Subject"); }
            set { OutlookObject.Set(item, "Subject", value); }
        }

        public string HTMLBody
        {
            get { return (string)OutlookObject.Get(item, "HTMLBody"); }
            set { OutlookObject.Set(item, "HTMLBody", value); }
        }

        // Outlook makes the following read-only on its items, while Redemption may set them before
        // the first save: the message keeps them, and hands them on where the item takes them.

        public bool Sent
        {
            get { return sent; }
            set
            {
                sent = value;
                OutlookObject.TrySet(item, "Sent", value);
            }
        }

        public DateTime SentOn
        {
            get { return sentOn; }
            set
            {
                sentOn = value;
                OutlookObject.TrySet(item, "SentOn", value);
            }
        }

        public DateTime ReceivedTime
        {
            get { return receivedTime; }
            set
            {
                receivedTime = value;
                OutlookObject.TrySet(item, "ReceivedTime", value);
            }
        }

        public RDOAddressEntry Sender { get; set; }

        public RDOAddressEntry SentOnBehalfOf
        {
            get { return sentOnBehalfOf; }
            set
            {
                sentOnBehalfOf = value;
                OutlookObject.TrySet(item, "SentOnBehalfOfName", value?.Name);
            }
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
