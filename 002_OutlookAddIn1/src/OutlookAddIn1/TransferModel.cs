/*
 * Holds one transfer's id and conversation id together with its recipients. The setters are
 * private, so the values are fixed at construction, and ToString renders them as text with one
 * recipient address per line.
 */
using OutlookAddIn1.Recipient;
using System;
using System.Collections.Generic;

namespace OutlookAddIn1 {
    public class TransferModel {
        public String TransferId { get; private set; }
        public string ConversationId { get; private set; }
        public List<TransferRecipient> TransferRecipients { get; private set; }

        public TransferModel (String transferId, List<TransferRecipient> transferRecipients, string conversationId) {
            TransferId = transferId;
            // The list reference is stored as given, so later changes made through the caller's
            // list also show up in the model.
            TransferRecipients = transferRecipients;
            ConversationId = conversationId;
        }

        public override string ToString () {
            string transferString = "Transfermodel, with TransferId: " + TransferId + " and ConversationId: " + ConversationId + Environment.NewLine;
            foreach (TransferRecipient tr in TransferRecipients) {
                transferString += tr.MailAddress + Environment.NewLine;
            }
            return transferString;
        }
    }
}
