// Stands in for Outlook's object-model declaration of Accounts (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;

    public interface Accounts : IEnumerable
    {
        int Count { get; }

        // One-based.
        Account this[object Index] { get; }
    }
}
