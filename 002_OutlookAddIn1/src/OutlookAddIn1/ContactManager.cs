/*
 * Keeps transfer recipients and contact rows as two lists that are cleared together; a contact row
 * is added only if no stored row has an equal mailAddress.
 */
namespace OutlookAddIn1 {
    using OutlookAddIn1.Recipient;
    using OutlookAddIn1.Utilities;
    using System.Collections.Generic;

    public class ContactManager {
        public List<TransferRecipient> RecipientList { get; set; } = new List<TransferRecipient>();
        public List<contactRow> ContactControls { get; set; } = new List<contactRow>();

        /// <summary>
        /// Duplicate rows are dropped without notice, so callers may add the same address
        /// repeatedly without growing the list.
        /// </summary>
        internal void AddContactControl(contactRow contactRow) {
            if (!FindContactRow(contactRow)) {
                this.ContactControls.Add(contactRow);
            }
        }

        public void RemoveContacts() {
            EventLogger.LogDebug("Clearing contacts", "");
            this.RecipientList.Clear();
            this.ContactControls.Clear();
        }

        private bool FindContactRow(contactRow row) {
            bool foundRow = false;
            foreach (contactRow c in this.ContactControls) {
                if (c.mailAddress.Equals(row.mailAddress)) {
                    foundRow = true;
                }
            }
            return foundRow;
        }
    }
}
