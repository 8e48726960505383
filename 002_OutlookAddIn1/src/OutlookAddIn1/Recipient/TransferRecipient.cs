/*
 * Describes one transfer recipient and formats it for API calls. Two recipients count as equal
 * when their mail addresses are equal, and GetHashCode agrees with this.
 */
using System;
using System.Collections.Generic;
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Recipient {
    public class TransferRecipient {
        public TransferRecipient(string mailAddress) {
            MailAddress = mailAddress;
        }

        public TransferRecipient(string mailAddress, string mobileNumber) {
            MailAddress = mailAddress;
            MobileNumber = mobileNumber;
        }

        public string MailAddress { get; private set; }

        /// <summary>
        /// Domain is not set by either constructor; it is filled only through SetDomain.
        /// </summary>
        public string Domain { get; private set; }

        public string MobileNumber { get; set; }

        public string Name { get; set; }

        public bool IsCc { get; set; }

        public bool IsBcc { get; set; }

        public bool IsReceiver { get; set; }

        public bool Nta7516Compliant { get; set; }

        public string GetApiString(bool smsVerification) {

            string recipientString = "";
            if (!smsVerification) {
                recipientString = MailAddress;

            } else {
                recipientString = MailAddress + "|" + MobileNumber;
            }
            EventLogger.LogDebug("Retrieved Api string for recipient: " + recipientString, "");
            return recipientString;
        }

        public override bool Equals(object obj) {
            // An exact type match is required, so an instance of a subclass never equals a
            // TransferRecipient.
            if (obj == null || !this.GetType().Equals(obj.GetType())) {
                return false;
            }
            TransferRecipient tr = obj as TransferRecipient;
            if (tr == null) {
                return false;
            } else {
                // The comparison is ordinal and case-sensitive, and ignores every other property.
                return MailAddress == tr.MailAddress;
            }
        }

        public string GetDomain() {
            return Domain;
        }

        public void SetDomain(string domain) {
            this.Domain = domain;
        }

        public override int GetHashCode() {
            // Only MailAddress feeds the hash, so equal recipients hash alike; a null address
            // contributes 0.
            return (826360918) + EqualityComparer<string>.Default.GetHashCode(MailAddress);
        }

        public override string ToString() {
            return MailAddress + " NTACOMPLIANT: " + Nta7516Compliant.ToString();
        }
    }
}
