// Stands in for Outlook's object-model declaration of UserProperty (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063042-0000-0000-C000-000000000046")]
    public interface UserProperty
    {
        dynamic Value { get; set; }

        void Delete();
    }
}
