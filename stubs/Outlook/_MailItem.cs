// Stands in for Outlook's object-model declaration of _MailItem (Microsoft.Office.Interop.Outlook),
// with only the members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface _MailItem
    {
        Attachments Attachments { get; }

        string Body { get; set; }

        // Shared by the mails of one conversation (a reply has its original's).
        string ConversationID { get; }

        // Empty until the item is saved for the first time.
        string EntryID { get; }

        string HTMLBody { get; set; }

        Recipients Recipients { get; }

        // Null on a draft; the account's address entry once the item is sent.
        AddressEntry Sender { get; }

        Account SendUsingAccount { get; }

        bool Sent { get; }

        string Subject { get; set; }

        UserProperties UserProperties { get; }

        void Close(OlInspectorClose SaveMode);

        // Makes a copy in the same folder.
        dynamic Copy();

        void Delete();

        dynamic Move(MAPIFolder DestFldr);

        void Save();

        void SaveAs(string Path, [Optional] object Type);

        void Send();
    }
}
