// Stands in for the enumerations of the Redemption library (Interop.Redemption) that the add-in
// uses. Their values are those of the matching Outlook enumerations.

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderSentMail = 5
    }

    public enum rdoAttachmentType
    {
        olByValue = 1
    }

    public enum rdoMailRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }
}
