// Stands in for Outlook's object-model declaration of ExchangeDistributionList (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    // Named by AddressEntry.GetExchangeDistributionList; no member of it is called.
    public interface ExchangeDistributionList
    {
    }
}
