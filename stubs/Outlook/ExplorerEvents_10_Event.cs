// Stands in for Outlook's object-model declaration of ExplorerEvents_10_Event (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public interface ExplorerEvents_10_Event
    {
        // Raised when a reply or forward starts in the reading pane.
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        // Raised when that reply is sent, discarded or popped out into its own window.
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }
}
