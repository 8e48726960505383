// Stands in for Outlook's object-model declaration of ExchangeUser (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public interface ExchangeUser
    {
        string Name { get; }

        string PrimarySmtpAddress { get; }
    }
}
