// Stands in for Outlook's object-model declaration of UserProperties (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("0006303D-0000-0000-C000-000000000046")]
    public interface UserProperties : IEnumerable
    {
        UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);

        // Null when the item has no property of that name.
        UserProperty Find(string Name, [Optional] object Custom);
    }
}
