// Stands in for RDORecipients, RDORecipient and RDOAddressEntry of the Redemption library
// (Interop.Redemption); recipients are worked on through the Outlook recipients they wrap.

namespace Redemption
{
    public class RDORecipients
    {
        private readonly object recipients;

        internal RDORecipients(object recipients)
        {
            this.recipients = recipients;
        }

        /// <summary>
        /// Adds a resolved recipient with the given address, of the given type (To, CC or BCC).
        /// </summary>
        public RDORecipient AddEx(string Name, string Address, string AddressType, rdoMailRecipientType Type)
        {
            object recipient = OutlookObject.Call(recipients, "Add", Address);
            OutlookObject.Set(recipient, "Type", (int)Type);
            OutlookObject.Call(recipient, "Resolve");
            return new RDORecipient(recipient);
        }
    }

    public class RDORecipient
    {
        private readonly object recipient;

        internal RDORecipient(object recipient)
        {
            this.recipient = recipient;
        }

        public string Name
        {
            get { return (string)OutlookObject.Get(recipient, "Name"); }
        }

        public string Address
        {
            get { return (string)OutlookObject.Get(recipient, "Address"); }
        }
    }

    public class RDOAddressEntry
    {
        internal RDOAddressEntry(string name, string address, string type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Name { get; }

        public string Address { get; }

        public string Type { get; }
    }
}
