// Stands in for Outlook's object-model declaration of OlMailRecipientType (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3,
    }
}
