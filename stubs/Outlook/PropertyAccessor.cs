// Stands in for Outlook's object-model declaration of PropertyAccessor (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("0006302D-0000-0000-C000-000000000046")]
    public interface PropertyAccessor
    {
        // SchemaName is e.g. "http://schemas.microsoft.com/mapi/proptag/0x39FE001E"; a property the
        // object does not have throws a COMException.
        dynamic GetProperty(string SchemaName);

        void SetProperty(string SchemaName, object Value);
    }
}
