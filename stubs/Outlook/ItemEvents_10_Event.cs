// Stands in for Outlook's object-model declaration of ItemEvents_10_Event (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public interface ItemEvents_10_Event
    {
        // Raised after the item has been saved.
        event ItemEvents_10_AfterWriteEventHandler AfterWrite;

        event ItemEvents_10_BeforeAttachmentSaveEventHandler BeforeAttachmentSave;

        // Raised when the item's window closes; a handler may cancel it.
        event ItemEvents_10_CloseEventHandler Close;

        // Raised with the name of a changed built-in property (e.g. "Subject", "To").
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
    }
}
