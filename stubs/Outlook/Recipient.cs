// Stands in for Outlook's object-model declaration of Recipient (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063045-0000-0000-C000-000000000046")]
    public interface Recipient
    {
        string Address { get; }

        AddressEntry AddressEntry { get; }

        string Name { get; }

        PropertyAccessor PropertyAccessor { get; }

        bool Resolved { get; }

        // An OlMailRecipientType value.
        int Type { get; set; }

        void Delete();

        bool Resolve();
    }
}
