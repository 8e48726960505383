// Stands in for Outlook's object-model declaration of _Items (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063041-0000-0000-C000-000000000046")]
    public interface _Items : IEnumerable
    {
        dynamic Add([Optional] object Type);
    }
}
