// Stands in for Outlook's object-model declaration of _NameSpace (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface _NameSpace
    {
        Accounts Accounts { get; }

        Recipient CurrentUser { get; }

        // The underlying MAPI session, handed to Redemption.
        object MAPIOBJECT { get; }

        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }
}
