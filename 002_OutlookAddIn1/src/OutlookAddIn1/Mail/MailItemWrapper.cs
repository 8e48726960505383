/*
 * Wraps one Outlook mail item for the add-in: the constructor stores the item, ribbon and entry
 * id, applies the send defaults and creates a fresh set of managers. AddEventHandlers and
 * RemoveEventHandlers attach and detach the item's property-change, attachment-save, after-write
 * and close events as a pair. A zero-size attachment seen during attachment save sets a flag, and
 * a later write then shows a saved-mail notice unless the user chose in the registry not to see it
 * again. On close the draft is discarded or its choices saved, or nothing is done while a send
 * runs.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Attachment;
using OutlookAddIn1.Dlp;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.Settings;
using System;
using Microsoft.Win32;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Sys;
using OutlookAddIn1.View.Saving;
using Redemption;
using OutlookAddIn1.ApplicationManagement;

namespace OutlookAddIn1.Mail
{
    public class MailItemWrapper : CaldeDorMailItem
    {
        /// <summary>
        /// Name of the registry value under HKCU Software\CaldeDor; only the stored text "True"
        /// hides the saved-mail dialog.
        /// </summary>
        private const string USERSAVEDOPTION = "DontShowSaveMessageAgain";

        /// <summary>
        /// Set when any attachment of size 0 passes through attachment save; once set it stays set
        /// in this class, so every later qualifying write shows the dialog check.
        /// </summary>
        private bool _0kb = false;
        public MailItemWrapper(MailItem mailItem, Ribbon ribbon, string entryId)
        {
            // Any exception is logged and swallowed, so a failure part way leaves later steps
            // undone, such as managers not yet created.
            try
            {
                EntryID = entryId;
                EventLogger.LogDebug("Constructing new MailItemWrapper for mail item with EntryID: " + EntryID);

                MailItem = mailItem;
                EventLogger.LogDebug("Added ID property to CaldeDorMailItem: " + EntryID);

                this.Ribbon = ribbon;

                SetSendWithCaldeDorDefaults();
                EventLogger.LogInfo("Ribbon settings for this new email. SendWithCaldeDor: " + SendWithCaldeDor + ". SendEncrypted: " + SendEncrypted);

                MailActionManager = new MailActions.MailActionManager();
                RecipientManager = new RecipientManager();
                LanguageSettings = new LanguageSettings();
                ContactManager = new ContactManager();
                DownloadSettings = new DownloadSettings();
                PasswordValidator = new PasswordValidator();
                AttachmentManager = new RibbonAttachmentManager();

                EventLogger.LogInfo("Initialised all managers for CaldeDorMailItem. ");
                EventLogger.LogDebug("New CaldeDorMailItem constructed with ID: " + EntryID);
            }
            catch (System.Exception exc)
            {
                EventLogger.LogError("An Exception occurred while constructing a new MailItemWrapper: " + exc.Message + exc.StackTrace);
            }
        }

        internal void SetDownLoadSettingsBasedOnServerSettings()
        {
            // The server flag overwrites whatever SMS setting the download settings held:
            // mandatory forces it on, and otherwise it is turned off.
            if (PluginSettings.Instance.SmsAuthenticationMandatory)
            {
                DownloadSettings.SmsVerification = true;
            }
            else
            {
                DownloadSettings.SmsVerification = false;
            }
        }

        private void MailItem_BeforeSave(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref bool Cancel)
        {
            // Cancel is left untouched, so the save goes ahead; the handler only records the empty
            // file.
            if(Attachment.Size == 0)
            {
                _0kb = true;
            }
        }

        private void ShowCaldeDorSavedMailDialog()
        {
            EventLogger.LogDebug("Determine if the Save dialog has to be shown");
            // Defaults to showing: a missing key or value, empty text, any text but "True", or a
            // read error all leave it true.
            var showMessage = true;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CaldeDor\\", true))
                {
                    if (key != null)
                    {
                        EventLogger.LogDebug("Looking in key " + key.Name + " if the USERSAVEDOPTION is set.");
                        var storedValue = key.GetValue(USERSAVEDOPTION);
                        if (storedValue != null)
                        {
                            var storedText = storedValue.ToString();
                            if (!string.IsNullOrEmpty(storedText))
                            {
                                if (storedText.Equals("True"))
                                {
                                    showMessage = false;
                                } else
                                {
                                    showMessage = true;
                                }
                            }
                        }
                    } else
                    {
                        EventLogger.LogError("Key could not be read");
                    }
                }
            } catch (System.Exception e)
            {
                EventLogger.LogError("Could not read from registry key, if the user wants to see the save message again: " + e.Message + e.StackTrace);
            }
            EventLogger.LogDebug("Show save message is set to: " + showMessage);

            if (showMessage)
            {
                var dialog = new CaldeDorSaveDialog().Create(Text.CaldeDorSavedMessageTitle, Text.CaldeDorSavedMessage);
                dialog.ShowDialog();
                // The modal dialog's checkbox is read only after the dialog closes.
                var userSaved = dialog.remindCheckbox.Checked;
                // Only a checked box is written, so the stored value is never "False".
                if (userSaved)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CaldeDor\\", true))
                        {
                            if (key != null)
                            {
                                EventLogger.LogDebug("Writing user choice: " + userSaved + " to key " + key.Name);
                                // SetValue stores a bool as its string form, "True", which is what
                                // the read above compares with.
                                key.SetValue(USERSAVEDOPTION, userSaved);
                            } else
                            {
                                // With no CaldeDor key, it is created under Software and reopened
                                // writable; the key that CreateSubKey returns is disposed at once.
                                using (RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software\\", true))
                                {
                                    EventLogger.LogDebug("Trying to create Software/CaldeDor key in CurrentUser");
                                    if (softwareKey != null)
                                    {
                                        softwareKey.CreateSubKey("CaldeDor\\").Dispose();
                                    }
                                }

                                using (RegistryKey caldeDorKey = Registry.CurrentUser.OpenSubKey("Software\\CaldeDor\\", true))
                                {
                                    EventLogger.LogDebug("Trying to write UserSavedOption to CaldeDor key");
                                    if (caldeDorKey != null)
                                    {
                                        caldeDorKey.SetValue(USERSAVEDOPTION, userSaved);
                                    }
                                }
                            }
                        }
                    } catch(System.Exception e)
                    {
                        EventLogger.LogError("Could not write user choice to registery: " + e.Message + e.StackTrace);
                    }
                }
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Each call adds one subscription per event and must be paired with one
        /// RemoveEventHandlers call. Close is reached through ItemEvents_10_Event because MailItem
        /// also has a Close method of that name.
        /// </summary>
        public override void AddEventHandlers()
        {
            MailItem.PropertyChange += MailItem_PropertyChanged;
            MailItem.BeforeAttachmentSave += MailItem_BeforeSave;
            MailItem.AfterWrite += MailItem_AfterWrite;
            ((ItemEvents_10_Event)MailItem).Close += MailItem_Close;
        }

        public override void RemoveEventHandlers()
        {
            MailItem.PropertyChange -= MailItem_PropertyChanged;
            MailItem.BeforeAttachmentSave -= MailItem_BeforeSave;
            MailItem.AfterWrite -= MailItem_AfterWrite;
            ((ItemEvents_10_Event)MailItem).Close -= MailItem_Close;
        }

        /// <summary>
        /// A draft saved while it holds an empty attachment no longer has that file's content.
        /// </summary>
        private void MailItem_AfterWrite()
        {
            // Shown only for an item that is neither sent nor being sent.
            if (_0kb && !Sent && !BusySending)
            {
                ShowCaldeDorSavedMailDialog();
            }
        }

        /// <summary>
        /// Closing the window ends the wrapper. A mail that the server has sent, or an empty one, is
        /// closed without saving and its draft removed from the drafts folder; a draft that stays
        /// keeps its choices in its user properties. A send still in progress keeps the wrapper.
        /// </summary>
        private void MailItem_Close(ref bool Cancel)
        {
            // While a send runs, the handlers stay attached and nothing is cleaned up or removed.
            if (BusySending && !Sent)
            {
                return;
            }
            try
            {
                // Handlers are detached before the item is closed or written below, so those steps
                // cannot reach these handlers.
                RemoveEventHandlers();
                // The draft is discarded when the mail was sent with IsSentThroughNTA set, or when
                // MailItemEmpty says so. Otherwise an item that neither the wrapper nor Outlook
                // marks as sent keeps its choices via SaveMailItemProperties, and any other sent
                // mail gets neither.
                if ((Sent && IsSentThroughNTA) || MailItemEmpty(MailItem))
                {
                    CloseAndDeleteDraft();
                }
                else if (!Sent && !MailItem.Sent)
                {
                    SaveMailItemProperties(false);
                }
                DisposeCaldeDorMailItem();
            }
            catch (System.Exception e)
            {
                EventLogger.LogError("Could not clean up after closing mail item " + EntryID + ": " + e.Message + e.StackTrace);
            }
            // Outside the try, so the wrapper leaves the application manager even when cleanup
            // throws.
            ApplicationManager.RemoveMailItem(this);
        }

        /// <summary>
        /// An exception from any one Dispose call skips the rest; MailItem_Close catches and logs
        /// it.
        /// </summary>
        private void DisposeCaldeDorMailItem()
        {
            EventLogger.LogInfo("Disposing CaldeDor MailItem: " + EntryID);
            MailOptionView.Dispose();
            ProgressView.Dispose();
            RecipientsView.Dispose();
            SettingsView.Dispose();
            SaveMobileNumberOptionDialog.Dispose();
            ErrorDialog.Dispose();
            NoConnectionDialog.Dispose();
            SaveMobileNumberOptionDialog.Dispose();
            SendSecureOptionDialog.Dispose();
        }
        
        /// <summary>
        /// True loads the plugin first if needed, blocking on Wait, then invalidates the ribbon so
        /// Outlook queries its controls again; false does nothing.
        /// </summary>
        public override void Update(bool value)
        {
            if(value)
            {
                if(!ApplicationManager.Instance.CaldeDorLoaded)
                {
                    EventLogger.LogDebug("CaldeDor plugin has not loaded yet. Tyring to load now.");
                    ApplicationManager.Instance.CaldeDor.LoadCaldeDorPlugin().Wait();
                }
                Ribbon.ribbon.Invalidate();
                EventLogger.LogInfo("Invalidated ribbon!");
            }
        }

        /// <summary>
        /// The open item is discarded first; then its stored copy in the default drafts folder is
        /// found by matching body and subject, and deleted.
        /// </summary>
        private void CloseAndDeleteDraft()
        {
            ((_MailItem)MailItem).Close(OlInspectorClose.olDiscard);
            Items draftItems = ApplicationManager.Instance.Application.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items;
            MailItem matchingDraft = null;
            // When several drafts match, the last one in folder order is deleted; when none match,
            // nothing is deleted. Items other than mails are passed over, and a missing body or
            // subject compares as null.
            foreach (object item in draftItems) {
                if (item is MailItem draft && string.Equals(draft.HTMLBody, MailItem.HTMLBody) && string.Equals(draft.Subject, MailItem.Subject)) {
                    matchingDraft = draft;
                }
            }
            if(matchingDraft != null)
            {
                matchingDraft.Delete();
            }
        }
    }
}
