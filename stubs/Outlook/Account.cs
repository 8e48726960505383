// Stands in for Outlook's object-model declaration of Account (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public interface Account
    {
        // The user of the account, where the account type knows it.
        Recipient CurrentUser { get; }

        string DisplayName { get; }

        string SmtpAddress { get; }
    }
}
