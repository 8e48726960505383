/*
 * Shows the mail's settings dialog repeatedly until the entered options meet the plugin's rules
 * before a transfer. The stages run in a fixed order: a mandatory password, then a password or
 * two-factor choice when encryption is requested, then the same choice when transfer protection is
 * mandatory. Cancelling a stage disposes the view and returns an error result with an empty
 * message; cancelling the encryption stage also turns encryption off for the mail. When two-factor
 * is chosen, a recipients dialog collects mobile numbers, and its updated list becomes the result.
 */
using System.Windows.Forms;
using System.Drawing;

using OutlookAddIn1.Mail;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.Settings;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;

using static OutlookAddIn1.Properties.Text;

using System.Collections.Generic;

using System.Linq;

namespace OutlookAddIn1 {

    public static class UserInputManager {
        public static Result<List<TransferRecipient>> ValidatePasswordForm (List<TransferRecipient> recipients, List<MailAction> mailActions, CaldeDorMailItem fMailItem) {

            // res starts as OK, so at first each loop runs only on its own condition. Once a
            // dialog returns Retry, the "|| res == DialogResult.Retry" part keeps showing it
            // regardless of the password.
            DialogResult res = DialogResult.OK;
            var sView = fMailItem.SettingsView;

            //password
            while (PluginSettings.Instance.PasswordMandatory && (string.IsNullOrEmpty (sView.GetPassword ())) || res == DialogResult.Retry) {
                sView.passwordErrorLabel.Text = provideValidPassword;
                sView.passwordErrorLabel.Visible = true;
                res = sView.ShowDialog ();

                if (res == DialogResult.Cancel) {
                    sView.Dispose ();
                    EventLogger.LogInfo ("Dialogresult is cancel. Returning with error.");
                    return Result<List<TransferRecipient>>.Error ("");
                }
            }

            // If mail send is in UI Only mode, return here
            if (fMailItem.MailActionManager.MailActions.Contains (MailAction.SEND_NTA7516) && fMailItem.MailActionManager.MailActions.Count == 1) {
                // A mail whose only action is SEND_NTA7516 skips the encryption, protection and
                // mobile-number stages and returns the recipients unchanged.
                return Result<List<TransferRecipient>>.Success (recipients);
            }

            //Sendencrypted
            while (mailActions.Contains (MailAction.ENCRYPT) && string.IsNullOrEmpty (sView.GetPassword ()) &&  !sView.GetTwoFactorStatus ()  || res == DialogResult.Retry) {
                // When called off the UI thread, the dialog is marshalled to its owning thread and
                // its result is taken from there.
                if (sView.InvokeRequired) {
                    res = (DialogResult) sView.Invoke (new System.Func<DialogResult> (() => sView.ShowDialog ()));
                } else {
                    res = sView.ShowDialog ();
                }
                if (res == DialogResult.Cancel) {
                    // Encryption is switched off on both the flag and the action list before the
                    // view is disposed, so the mail does not stay marked for encryption.
                    fMailItem.SendEncrypted = false;
                    fMailItem.MailActionManager.RemoveMailAction (MailAction.ENCRYPT);
                    sView.Dispose ();
                    EventLogger.LogInfo ("Dialogresult is cancel. Returning with error.");
                    return Result<List<TransferRecipient>>.Error ("");
                }
            }

            // Regular Caldedor transfer
            while (PluginSettings.Instance.TransferProtectionMandatory && string.IsNullOrEmpty (sView.GetPassword ()) && !sView.GetTwoFactorStatus () || res == DialogResult.Retry) {
                sView.passwordErrorLabel.Text = providePasswordOrSmsAuthentication;
                sView.passwordErrorLabel.Visible = true;
                res = sView.ShowDialog ();

                // Unlike the earlier loops, any result other than OK here, including Retry, ends
                // with an error.
                if (res != DialogResult.OK) {
                    sView.Dispose ();
                    EventLogger.LogInfo ("Dialogresult is not OK. Returning with error.");
                    return Result<List<TransferRecipient>>.Error ("");
                }
            }

            // Mobile number entry screen
            if (sView.GetTwoFactorStatus ()) {
                // Existing contact rows are cleared first, so AskMobileNumbers rebuilds them from
                // scratch.
                fMailItem.ContactManager.RemoveContacts ();
                return AskMobileNumbers (recipients, fMailItem);
            }

            return Result<List<TransferRecipient>>.Success (recipients);
        }

        /// <summary>
        /// Recipients already found by Contains are skipped, and all others are appended to the
        /// ContactManager list. One row is then built for each entry, and the recipients dialog is
        /// shown modally.
        /// </summary>
        static Result<List<TransferRecipient>> AskMobileNumbers (List<TransferRecipient> transferRecipients, CaldeDorMailItem fMailItem) {
            ContactManager contactManager = fMailItem.ContactManager;

            foreach (TransferRecipient transferRecipient in transferRecipients) {
                if (!contactManager.RecipientList.Contains (transferRecipient)) {
                    contactManager.RecipientList.Add (transferRecipient);
                }
            }

            for (int i = 0; i < contactManager.RecipientList.Count; i++) {
                var contactRow = new contactRow (contactManager.RecipientList[i].MailAddress, contactManager.RecipientList[i].MobileNumber);
                // The index suffix keeps row names distinct. Rows are stacked at y = (Height + 8)
                // * i, so with a height of 30 they sit at 0, 38 and 76.
                contactRow.Name += i.ToString ();
                contactRow.Location = new Point (0, (contactRow.Height + 8) * i);
                contactManager.AddContactControl (contactRow);
            }
            fMailItem.RecipientsView.ShowDialog ();
            // A cancelled dialog yields an empty error message, while a failure while reading the
            // updated recipients yields sendingCancelled.
            if (fMailItem.RecipientsView.IsCancelled ()) {
                fMailItem.RecipientsView.Dispose ();
                return Result<List<TransferRecipient>>.Error ("");
            }
            try {
                fMailItem.RecipientsView.Dispose ();
                return Result<List<TransferRecipient>>.Success (fMailItem.RecipientsView.GetUpdatedRecipients (transferRecipients));
            } catch (System.Exception e) {
                fMailItem.RecipientsView.Dispose ();
                EventLogger.LogError (e.StackTrace + e.Message);
                return Result<List<TransferRecipient>>.Error (sendingCancelled);
            }
        }
    }
}
