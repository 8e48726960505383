// Stands in for Outlook's object-model declaration of AppointmentItem (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063033-0000-0000-C000-000000000046")]
    public interface AppointmentItem
    {
        Attachments Attachments { get; }
    }
}
