// Stands in for Outlook's object-model declaration of _Application (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063001-0000-0000-C000-000000000046")]
    public interface _Application
    {
        Inspectors Inspectors { get; }

        NameSpace Session { get; }

        Explorer ActiveExplorer();

        Inspector ActiveInspector();

        NameSpace GetNamespace(string Type);
    }
}
