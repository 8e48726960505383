/*
 * Keeps, per transfer id, what is needed to restore a sent mail. SaveMailItemForRestore saves each
 * attachment to its own folder on disk and stores a MailRestoreItem in a static dictionary.
 * Restore later builds a copy of the sent item through MailCopyCreator, saves it, may move it to a
 * restore folder, deletes the original and removes the files. RemoveRestoreItem drops an entry and
 * its files without restoring. The two Is… helpers recognise restored mails by the download marker
 * and the bold labels that MailCopyCreator writes.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Mail;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace OutlookAddIn1.Restore
{
    public class MailRestoreManager
    {
        private static readonly Dictionary<string, MailRestoreItem> mailRestoreDictionary = new Dictionary<string, MailRestoreItem>();

        /// <summary>
        /// Marker text that a body must contain, together with one of the labels, to count as
        /// restored.
        /// </summary>
        public static readonly string IDENTIFIER = "download?id=";

        /// <summary>
        /// The setter is internal, and the value is null until it is assigned.
        /// </summary>
        public static string RestoreFolderName { get; internal set; }

        public static bool IsRestoredAttachmentMailItem(string mailBody)
        {
            // This overload takes a raw body string, while IsRestoredEncryptedMailItem reads the
            // item itself. Both need the marker plus label text exactly as MailCopyCreator builds
            // it, for example "<b>" + label + ": </b>".
            return mailBody.Contains(IDENTIFIER) && ( mailBody.Contains("<b>" + Text.mailRestoreRestoredAttachments + ": </b>")
                || mailBody.Contains("<b>" + Text.mailRestoreInterceptedRestoredAttachments + ": </b>"));
        }

        public static bool IsRestoredEncryptedMailItem(MailItem mailItem)
        {
            return mailItem.HTMLBody.Contains(IDENTIFIER) && mailItem.HTMLBody.Contains("<b>" + Text.mailRestoreSentSubject + ": </b>") && mailItem.Subject.Contains("[Encrypted]");
        }

        public static void SaveMailItemForRestore(string transferId, CaldeDorMailItem fMailItem, List<string> interceptedAttachments, bool encryptedMessage)
        {
            try
            {
                EventLogger.LogInfo("Trying to save mailtime with transferID " + transferId + " for restore.", transferId);
                if (!Directory.Exists(FileLocations.RESTORE_FOLDER))
                {
                    Directory.CreateDirectory(FileLocations.RESTORE_FOLDER);
                }
                // The .msg copy goes into FC_TEMP_FOLDER, which must already exist because this
                // method does not create it. The copy is deleted only when every step before that
                // succeeds.
                string mailItemCopyPath = FileLocations.FC_TEMP_FOLDER + "CaldeDor_message_copy.msg";
                fMailItem.MailItem.SaveAs(mailItemCopyPath, OlSaveAsType.olMSG);

                var attachmentInfoList = new List<AttachmentInfo>();
                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in fMailItem.MailItem.Attachments)
                {
                    // Each file keeps its name in a folder of its own within the transfer's folder,
                    // so neither two attachments with the same name nor other restores meet it.
                    string folder = FileLocations.RESTORE_FOLDER + transferId + "\\" + attachmentInfoList.Count + "\\";
                    Directory.CreateDirectory(folder);
                    string path = folder + attachment.FileName;
                    attachment.SaveAsFile(path);

                    // An attachment that is not inline has no content id, and may have no flags.
                    string cid = "";
                    int flags = 0;
                    try
                    {
                        cid = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");
                        flags = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003");
                    }
                    catch (COMException)
                    {
                    }
                    // The intercepted mark matches by display name, so every attachment whose name
                    // is in interceptedAttachments is marked, including attachments that share a
                    // name.
                    var attachmentInfo = new AttachmentInfo(path, cid, flags, interceptedAttachments.Contains(attachment.DisplayName), attachment.Size, attachment.DisplayName);
                    attachmentInfoList.Add(attachmentInfo);
                }
                // Add throws on a transfer id that is already stored. The catch then logs it, and
                // the files just saved stay on disk until Restore or RemoveRestoreItem clears that
                // transfer's folder. EncryptedMessage is true when the item's actions include
                // ENCRYPT.
                mailRestoreDictionary.Add(transferId, new MailRestoreItem(fMailItem.MailItem.Subject, fMailItem.MailItem.HTMLBody, attachmentInfoList, fMailItem.MailActionManager.MailActions.Contains(MailAction.ENCRYPT)));
                File.Delete(mailItemCopyPath);
                EventLogger.LogDebug("Successfully saved mailitem for restore.", "");
            }
            catch (Exception e)
            {
                EventLogger.LogError(e.Message + e.StackTrace, transferId);
            }

        }

        public static void Restore(MailItem mailItem, string sentItemRestoreId)
        {
            try
            {
                EventLogger.LogInfo("Trying to restore: " + sentItemRestoreId, sentItemRestoreId);
                if (mailRestoreDictionary.ContainsKey(sentItemRestoreId))
                {
                    MailRestoreItem mailRestoreItem = GetRestoreItem(sentItemRestoreId);
                    // The entry is removed before the copy is built, so if copying fails it cannot
                    // be tried again with the same id.
                    mailRestoreDictionary.Remove(sentItemRestoreId);
                    try
                    {
                        MailItem mailItemCopy = new MailCopyCreator(mailItem, mailRestoreItem).CreateRestoreCopy();
                        // The copy is saved first and then optionally moved. Move returns the item
                        // in its new folder, and that returned item is the one released below.
                        mailItemCopy.Save();
                        if (PluginSettings.Instance.RestoreUseSeparateFolder)
                        {
                            mailItemCopy = mailItemCopy.Move(GetRestoreFolder());
                        }
                        //Delete original mail item from sent items
                        mailItem.Delete();
                        // Releases the items that are COM objects, so Outlook does not keep the
                        // deleted item or the copy alive.
                        if (Marshal.IsComObject(mailItem)) Marshal.FinalReleaseComObject(mailItem);
                        if (Marshal.IsComObject(mailItemCopy)) Marshal.FinalReleaseComObject(mailItemCopy);
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("Could not save mail copy as restore: " + e.Message + e.StackTrace, "");
                    }
                }
                // Runs even when no entry matched the id. It empties only this transfer's folder.
                CleanRestoreFiles(sentItemRestoreId);
                EventLogger.LogDebug("Successfully restored mailItem.", "");
            }
            catch (Exception exception)
            {
                EventLogger.LogError(exception.StackTrace + exception.Message, sentItemRestoreId);
            }
        }


        /// <summary>
        /// The folder named RestoreFolderName, inside Sent Items or beside it, made when missing.
        /// </summary>
        private static MAPIFolder GetRestoreFolder()
        {
            MAPIFolder sentItems = ApplicationManager.Instance.Application.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            // With RestoreFolderInsideSentItems false, the folder is looked up and created under
            // Sent Items' parent, next to Sent Items.
            MAPIFolder parent = PluginSettings.Instance.RestoreFolderInsideSentItems ? sentItems : (MAPIFolder)sentItems.Parent;
            foreach (MAPIFolder folder in parent.Folders)
            {
                // The name match ignores case, so an existing folder whose name differs only in
                // case is reused. Only when no name matches is a new folder added under the
                // parent.
                if (string.Equals(folder.Name, RestoreFolderName, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }
            return parent.Folders.Add(RestoreFolderName);
        }

        private static void CleanRestoreFiles(string transferId)
        {
            DirectoryInfo restoreFolder = new DirectoryInfo(FileLocations.RESTORE_FOLDER + transferId);
            if (restoreFolder.Exists)
            {
                // Files are deleted and logged one at a time. Delete(true) then removes the
                // remaining numbered per-attachment subfolders.
                foreach (FileInfo file in restoreFolder.GetFiles("*", SearchOption.AllDirectories))
                {
                    file.Delete();
                    EventLogger.LogInfo("Deleted file: " + file.Name + " from: " + restoreFolder.FullName, "");
                }
                restoreFolder.Delete(true);
            }
        }

        /// <summary>
        /// Drops the entry and the folder with the files of this transfer.
        /// </summary>
        public static void RemoveRestoreItem(string transferId)
        {
            try
            {
                // Remove on an id that was never saved returns false without throwing, so this
                // also works for unknown transfers.
                mailRestoreDictionary.Remove(transferId);
                CleanRestoreFiles(transferId);
            }
            catch (Exception exception)
            {
                EventLogger.LogError(exception.StackTrace + exception.Message, transferId);
            }
            EventLogger.LogDebug("Successfully removed restore item.", "");


        }

        private static MailRestoreItem GetRestoreItem(string sentItemRestoreId)
        {
            // Falls back to an empty item, which gives a copy with no attachments and no encrypted
            // rewrite. Restore calls this only after ContainsKey has found the id.
            if (mailRestoreDictionary.TryGetValue(sentItemRestoreId, out MailRestoreItem mailRestoreItem))
            {
                return mailRestoreItem;
            }
            return new MailRestoreItem(new List<AttachmentInfo>());
        }
    }

}
