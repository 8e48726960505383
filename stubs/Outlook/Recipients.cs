// Stands in for Outlook's object-model declaration of Recipients (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("0006303B-0000-0000-C000-000000000046")]
    public interface Recipients : IEnumerable
    {
        int Count { get; }

        // One-based.
        Recipient this[object Index] { get; }

        // Adds a To recipient by name or address.
        Recipient Add(string Name);

        bool ResolveAll();
    }
}
