// Stands in for Outlook's object-model declaration of Inspector (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063005-0000-0000-C000-000000000046")]
    public interface Inspector
    {
        // The item shown in the window: a MailItem, AppointmentItem or another item type.
        dynamic CurrentItem { get; }
    }
}
