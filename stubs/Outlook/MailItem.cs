// Stands in for Outlook's object-model declaration of MailItem (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    // Close and Send are both a method (_MailItem) and an event (ItemEvents_10_Event); callers
    // cast to the one they mean.
    [ComImport]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }
}
