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
            return new RDORecipient();
        }
    }

    // The recipient AddEx added; the add-in reads none of its members.
    public class RDORecipient
    {
    }

    public class RDOAddressEntry
    {
        internal RDOAddressEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
