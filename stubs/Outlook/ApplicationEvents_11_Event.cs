// Stands in for Outlook's object-model declaration of ApplicationEvents_11_Event (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public interface ApplicationEvents_11_Event
    {
        // Raised before an item goes out; a handler that sets Cancel keeps the item open.
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }
}
