/*
 * Decides which mail actions an outgoing mail item needs and records them on its
 * MailActionManager. One entry point checks the invite id, the attachments and the encryption
 * flags; the other maps the option chosen in the NTA mail option view to one action. Attachments
 * qualify in two stages: the mail must first hold an attachment outside the default skip list, and
 * then user input, company policy, a restored mail or a forced configuration must ask for it.
 * Company policy combines the ribbon attachment size, the recipient domains and a size threshold
 * in megabytes.
 */
namespace OutlookAddIn1 {

    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.Mail;
    using OutlookAddIn1.MailActions;
    using OutlookAddIn1.Restore;
    using OutlookAddIn1.Utilities;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using Res = Properties.Resources;

    /// <summary>
    /// Evaluates the outgoing email to determine what mail actions
    /// are related to the given email. Checking Outlook attachments,
    /// downloaded Outlook attachments, default settings, 
    /// recipients to decided 
    /// </summary>
    internal class MailActionQualifier {
        /// <summary>
        /// The three checks are independent, so one mail can collect INVITE, SEND_ATTACHMENTS and
        /// ENCRYPT together. ForceUseCaldeDorForMessageAndAttachments alone yields ENCRYPT, and it
        /// also yields SEND_ATTACHMENTS when valid attachments exist.
        /// </summary>
        public static void AddMailActions(CaldeDorMailItem fMailItem) {
            MailActionManager mailActionManager = fMailItem.MailActionManager;

            if (MailHasInvite(fMailItem.MailItem.HTMLBody, fMailItem.InviteId)) {
                mailActionManager.AddMailAction(MailAction.INVITE);
            }

            if (MailHasCaldeDorAttachments(fMailItem)) {
                mailActionManager.AddMailAction(MailAction.SEND_ATTACHMENTS);
            }

            if (fMailItem.SendEncrypted || Config.Instance.ForceUseCaldeDorForMessageAndAttachments || MailRestoreManager.IsRestoredEncryptedMailItem(fMailItem.MailItem)) {
                mailActionManager.AddMailAction(MailAction.ENCRYPT);
            }

            EventLogger.LogList("The following mail action are related to this mail item: ", mailActionManager.MailActions);
        }

        public static void AddMailActionFromNTAMailOptionView(CaldeDorMailItem fMailItem) {
            MailActionManager mailActionManager = fMailItem.MailActionManager;

            // At most one action is added per call; an option other than these three adds nothing,
            // and the log still lists any actions added earlier.
            if (fMailItem.MailOptionView.SendMailOption == NTA7516.SendMailOption.DEFAULT) {
                mailActionManager.AddMailAction(MailAction.SEND_NTA7516);
            } else if (fMailItem.MailOptionView.SendMailOption == NTA7516.SendMailOption.SECURE) {
                mailActionManager.AddMailAction(MailAction.ENCRYPT);
            } else if (fMailItem.MailOptionView.SendMailOption == NTA7516.SendMailOption.NORMAL) {
                mailActionManager.AddMailAction(MailAction.SEND_ATTACHMENTS);
            }

            EventLogger.LogList("The following mail action are related to this NTA mail item: ", mailActionManager.MailActions);
        }

        private static bool MailHasInvite(string content, string inviteId) {
            // Short-circuiting keeps Contains from running on a null id, and an id of ten
            // characters or fewer never counts as an invite.
            bool invite = inviteId != null && inviteId.Length > 10 && content.Contains(inviteId);
            EventLogger.LogDebug("Determine if MailItem has Invite: " + invite.ToString(), "");
            return invite;
        }

        private static bool MailHasCaldeDorAttachments(CaldeDorMailItem fMailItem) {
            EventLogger.LogInfo("Determine if MailItem needs SEND_ATTACHMENTS", "");
            if (!HasValidAttachments(fMailItem)) {
                EventLogger.LogDebug("Determine if MailItem has CaldeDor attachments: " + false.ToString(), "");
                return false;
            }

            else if (UserWantsToSendWithCaldeDor(fMailItem) || CompanyWantsToSendWithCaldeDor(fMailItem) || MailRestoreManager.IsRestoredAttachmentMailItem(fMailItem.MailItem.HTMLBody) || Config.Instance.ForceUseCaldeDorForAttachments || Config.Instance.ForceUseCaldeDorForMessageAndAttachments) {
                EventLogger.LogDebug("Determine if MailItem has CaldeDor attachments: " + true.ToString(), "");
                return true;
            }

            EventLogger.LogDebug("Determine if MailItem has CaldeDor attachments: " + false.ToString(), "");
            return false;
        }

        /// <summary>
        /// Both conditions reject a mail with no attachments: the count is zero, and the skip-list
        /// helper then compares 0 == 0 and reports that all attachments are skipped.
        /// </summary>
        private static bool HasValidAttachments(CaldeDorMailItem fMailItem) {
            bool moreThanOneAttachment = fMailItem.MailItem.Attachments.Count > 0;
            bool attachmentsNotInDefaultSkipList = !AllAttachmentsInSkipList(fMailItem.MailItem);

            EventLogger.LogDebug("Determine if MailItem has CaldeDor attachments. MoreThanOneAttachment is: " + moreThanOneAttachment.ToString() + " and  attachmentsNotInDefaulSkipList is: " + attachmentsNotInDefaultSkipList.ToString(), "");
            return moreThanOneAttachment && attachmentsNotInDefaultSkipList;
        }

        /// <summary>
        /// Counts the attachments the skip list matches, using the HTML body as context, and
        /// compares that with the total. For example, 3 attachments with 2 matched gives 2 != 3, so
        /// not all are skipped.
        /// </summary>
        private static bool AllAttachmentsInSkipList(MailItem mailItem) {
            int counter = 0;

            foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mailItem.Attachments) {
                if (MailUtil.IsInDefaultSkipList(mailItem.HTMLBody, attachment)) {
                    counter = counter + 1;
                }
            }

            return mailItem.Attachments.Count == counter;
        }

        /// <summary>
        /// If SendWithCaldeDor or SendEncrypted is already set, the result is true. Otherwise a
        /// non-empty password in the settings view, or two-factor enabled while SMS authentication
        /// is not mandatory, gives true. A null settings view gives false.
        /// </summary>
        private static bool UserWantsToSendWithCaldeDor(CaldeDorMailItem fMailItem) {
            if (!fMailItem.SendWithCaldeDor && !fMailItem.SendEncrypted) {
                if (fMailItem.SettingsView != null && fMailItem.SettingsView.GetPassword().Length > 0) {
                    return true;
                }

                else if (fMailItem.SettingsView != null && fMailItem.SettingsView.GetTwoFactorStatus() && !PluginSettings.Instance.SmsAuthenticationMandatory) {
                    return true;
                }

                else {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Any ribbon attachment size above zero decides at once. Otherwise the size threshold is
        /// checked only when internal domains are included or some recipient is outside them.
        /// </summary>
        private static bool CompanyWantsToSendWithCaldeDor(CaldeDorMailItem fMailItem) {
            if (fMailItem.AttachmentManager.TotalSizeRibbonAttachments > 0) {
                return true;
            }

            else if (UseCaldeDorForInternalDomains() || MailItemHasExternalRecipients(fMailItem.MailItem)) {
                if (AttachmentSizeThresholdReached(fMailItem)) {
                    return true;
                }
            }

            return false;
        }

        private static bool UseCaldeDorForInternalDomains() {
            return PluginSettings.Instance.SendToLocalDomains;
        }

        /// <summary>
        /// Returns on the first external recipient. An address that cannot be parsed into a
        /// MailAddress, or whose lookup throws, also counts as external. Domains compare
        /// case-insensitively, so Example.com matches example.com.
        /// </summary>
        private static bool MailItemHasExternalRecipients(MailItem mailItem) {
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mailItem.Recipients) {
                try {
                    MailAddress emailAddress = new MailAddress(MailUtil.GetRecipientSMTPAddress(recipient));
                    string emailDomain = emailAddress.Host;

                    if (!PluginSettings.Instance.InternalDomains.Contains(emailDomain, StringComparer.OrdinalIgnoreCase)) {
                        EventLogger.LogDebug("Determine if MailItem has external domains: " + true.ToString(), "");
                        return true;
                    }
                }
                catch (System.Exception e) {
                    {
                        EventLogger.LogError(e.StackTrace + e.Message, "");
                        EventLogger.LogDebug("Determine if MailItem has external domains: " + true.ToString(), "");
                        return true;
                    }
                }
            }

            EventLogger.LogDebug("Determine if MailItem has external domains: " + false.ToString(), "");
            return false;
        }

        private static bool AttachmentSizeThresholdReached(CaldeDorMailItem fMailItem) {
            // Converts the megabyte setting to bytes: a setting of 10 gives 10 * 1024 * 1024 =
            // 10,485,760. The L literals keep the product in long.
            long attachmentSizeThreshold = PluginSettings.Instance.AttachmentSize * 1024L * 1024L;
            long totalAttachmentSize = fMailItem.AttachmentManager.TotalSizeRibbonAttachments;

            // Ribbon attachments are counted first, so they alone can cross the threshold before
            // any Outlook attachment is read.
            if (totalAttachmentSize > attachmentSizeThreshold) {
                return true;
            }

            foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in fMailItem.MailItem.Attachments) {
                long attachmentSize = 0;

                // An attachment that reports size 0 is measured by saving it to the temp folder,
                // reading the file length and deleting the copy. If any of that fails, the
                // attachment adds 0 and the loop continues.
                if (attachment.Size != 0) {
                    attachmentSize = attachment.Size;

                } else {
                    try {
                        string path = FileLocations.FC_TEMP_FOLDER + attachment.FileName;
                        attachment.SaveAsFile(path);
                        attachmentSize = new FileInfo(path).Length;
                        File.Delete(path);

                    } catch (System.Exception e) {
                        EventLogger.LogError(e.StackTrace + e.Message, "");
                    }
                }

                totalAttachmentSize = totalAttachmentSize + attachmentSize;

                // The check runs after each attachment, so the loop stops as soon as the running
                // total exceeds the threshold; a total equal to the threshold is not enough.
                if (totalAttachmentSize > attachmentSizeThreshold) {
                    return true;
                }
            }

            return false;
        }
    }
}
