// Stands in for Outlook's object-model declaration of _Explorer (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063003-0000-0000-C000-000000000046")]
    public interface _Explorer
    {
        // The reply or forward being written in the reading pane, or null.
        dynamic ActiveInlineResponse { get; }
    }
}
