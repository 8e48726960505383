// Stands in for Outlook's object-model declaration of InspectorsEvents_Event (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public interface InspectorsEvents_Event
    {
        // Raised when a window opens on an item, before it is shown.
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }
}
