// Stands in for Outlook's object-model declaration of ContactItem (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    // Named by AddressEntry.GetContact; no member of it is called.
    [ComImport]
    [Guid("00063021-0000-0000-C000-000000000046")]
    public interface ContactItem
    {
    }
}
