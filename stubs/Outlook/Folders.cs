// Stands in for Outlook's object-model declaration of Folders (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063040-0000-0000-C000-000000000046")]
    public interface Folders : IEnumerable
    {
        MAPIFolder Add(string Name, [Optional] object Type);
    }
}
