// Stands in for Outlook's object-model declaration of Explorers (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("0006300A-0000-0000-C000-000000000046")]
    public interface Explorers : IEnumerable
    {
        int Count { get; }

        // One-based.
        Explorer this[object Index] { get; }
    }
}
