// Stands in for RDOAttachments and RDOAttachment of the Redemption library (Interop.Redemption),
// worked on through the Outlook attachments they wrap.

namespace Redemption
{
    public class RDOAttachments
    {
        private readonly object attachments;

        internal RDOAttachments(object attachments)
        {
            this.attachments = attachments;
        }

        /// <summary>
        /// Attaches the file at Source; Type, Position and DisplayName as for Outlook's
        /// Attachments.Add (Type.Missing where not given).
        /// </summary>
        public RDOAttachment Add(object Source, object Type, object Position, object DisplayName)
        {
            return new RDOAttachment(OutlookObject.Call(attachments, "Add", Source, Type, Position, DisplayName));
        }
    }

    public class RDOAttachment
    {
        private readonly object attachment;

        internal RDOAttachment(object attachment)
        {
            this.attachment = attachment;
        }

        /// <summary>
        /// Sets a MAPI property of the attachment by its schema name
        /// (e.g. http://schemas.microsoft.com/mapi/proptag/0x3712001F, the content id).
        /// </summary>
        public object this[string PropTag]
        {
            set { OutlookObject.Call(OutlookObject.Get(attachment, "PropertyAccessor"), "SetProperty", PropTag, value); }
        }
    }
}
