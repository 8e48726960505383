/*
 * Supplies the ribbon for Outlook's mail compose window: it returns the embedded ribbon XML,
 * answers the label, image and state callbacks, and handles button clicks. Click handlers take the
 * mail item from an inspector and resolve its CaldeDorMailItem wrapper, first through
 * ApplicationManager and then through MailItemWrapperFactory when none is found. They then set
 * SendEncrypted, SendWithCaldeDor, InviteId or attachment data on that wrapper. The ribbon UI
 * reference and the observer list are static, so every Ribbon instance shares them, and
 * Ribbon_Load fills the first and notifies the second. AttachOverride replaces the attach-file
 * command: files under the size threshold are attached directly, and larger ones become empty
 * placeholder attachments whose real paths are recorded in the wrapper's AttachmentManager.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Mail;
using OutlookAddIn1.Observers;
using OutlookAddIn1.Restore;
using OutlookAddIn1.Settings;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using OutlookAddIn1.Properties;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn1 {
    [ComVisible (true)]
    public class Ribbon : IRibbonExtensibility, Subject {
        /// <summary>
        /// Shared by all instances and null until Ribbon_Load has run for the first time.
        /// </summary>
        public static IRibbonUI ribbon;

        // Observer pattern. List of observers that will be notified of changes to this Ribbon's state
        private static List<Observer> Observers { get; set; } = new List<Observer> ();
        /// <summary>
        /// Per instance and false until Ribbon_Load runs; NotifyObservers passes this value to each
        /// observer, while the list of observers itself is static.
        /// </summary>
        private bool RibbonLoaded { get; set; }

        public Ribbon () {
            EventLogger.LogDebug ("Constructed new Ribbon");
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Only the compose inspector ribbon id receives the XML. Any other id receives an empty
        /// string, and a resource that cannot be found yields null.
        /// </summary>
        public string GetCustomUI (string ribbonID) {
            EventLogger.LogInfo ("Getting custom UI for the ribbon.");
            if (ribbonID == "Microsoft.Outlook.Mail.Compose") {
                return GetResourceText ("OutlookAddIn1.Ribbon.xml");
            } 
            return "";
        }

        #endregion

        #region Ribbon Callbacks

        public void Ribbon_Load (IRibbonUI ribbonUI) {
            // The UI object is stored and the flag set before observers are notified, so an
            // observer that reads Ribbon.ribbon or reacts to the loaded state sees them already in
            // place.
            ribbon = ribbonUI;
            RibbonLoaded = true;
            NotifyObservers ();
            EventLogger.LogInfo ("Ribbon has loaded");
        }
        #endregion

        #region Helpers

        /// <summary>
        /// This and the following label callbacks return the strings from the Properties.Text
        /// resources and ignore which control is asking.
        /// </summary>
        public string GetSendWithCaldeDorLabel (IRibbonControl control) {
            return Properties.Text.sendWithCaldeDorLabel;
        }

        public string GetTransferOptionsLabel (IRibbonControl control) {
            return Properties.Text.transferOptionsLabel;
        }

        public string GetInviteLabel (IRibbonControl control) {
            return Properties.Text.inviteLabel;
        }

        public string GetEncryptMailLabel (IRibbonControl control) {
            return Properties.Text.mailEncryptionLabel;
        }

        public bool GetEncryptionEnabled (IRibbonControl control) {
            EventLogger.LogInfo ("Encryption button visibility determined: " + PluginSettings.Instance.MailEncryptionEnabled);
            // The setting is read afresh on every callback, so a change takes effect the next time
            // Outlook queries this control.
            return PluginSettings.Instance.MailEncryptionEnabled;
        }

        public bool GetRightRibbonHalfVisible (IRibbonControl control) {
            // Visibility is always true; CaldeDorLoaded is only logged.
            EventLogger.LogInfo ("Ribbon visibility determined: " + ApplicationManager.Instance.CaldeDorLoaded);
            return true;
        }

        public Bitmap GetImage(IRibbonControl control)
        {
            // The "invite" and "password" controls get the same logo, as a new Bitmap on each
            // call; any other id gets null.
            switch (control.Id)
            {
                case "invite":
                    return new Bitmap(Resources.logo733px);
                case "password":
                    return new Bitmap(Resources.logo733px);
                default:
                    return null;
            }
        }

        public Bitmap GetEncryptMailImage (IRibbonControl control) {
            return new Bitmap (Properties.Resources.FC_encrypted_email_send_64px);
        }


        #endregion

        #region Ribbon Infobox

        public void InfoBox (IRibbonControl control) {
            EventLogger.LogInfo ("Ribbon MailOptions has been clicked");
            // The item is taken from the application's active inspector rather than from
            // control.Context. A non-mail item leaves mailItem null, and that null is still passed
            // on to RetrieveCaldeDorMailItem.
            Outlook.Inspector inspector = ApplicationManager.Instance.Application.ActiveInspector ();

            Outlook.MailItem mailItem = null;
            if (inspector?.CurrentItem is Outlook.MailItem) mailItem = inspector.CurrentItem;
            
            var caldeDorMailItem = RetrieveCaldeDorMailItem (mailItem);
            EventLogger.LogDebug("Ribbon infobox tried to retrieve CaldeDorMailItem: " + caldeDorMailItem?.ToString());

            // RetrieveCaldeDorMailItem creates a wrapper when none exists, so the result is not
            // expected to be null here.
            SettingsView settingsView = caldeDorMailItem.SettingsView;

            if (settingsView != null) {

                // When the form belongs to another thread, Show and Focus are each marshalled to
                // that thread with a separate Invoke call, in the same order as in the direct
                // branch.
                if (settingsView.InvokeRequired) {
                    settingsView.Invoke (new System.Action (() => settingsView.Show ()));
                    settingsView.Invoke (new System.Action (() => settingsView.Focus ()));
                } else {
                    settingsView.Show ();
                    settingsView.Focus ();
                }
            }
        }
        #endregion

        #region RetrieveMailItem

        /// <summary>
        /// The lookup comes first and the factory is used only when the lookup returns null, so
        /// every ribbon callback that goes through here ends up with a wrapper object.
        /// </summary>
        internal static CaldeDorMailItem RetrieveCaldeDorMailItem (MailItem mailItem) {
            CaldeDorMailItem caldeDorMailItem = ApplicationManager.Instance.GetCorrespondingCaldeDorMailItemForMailItem (mailItem);

            if (caldeDorMailItem == null) {
                caldeDorMailItem = CreateNewMailItem (mailItem);
            }
            return caldeDorMailItem;
        }

        private static CaldeDorMailItem CreateNewMailItem (MailItem mailItem) {
            EventLogger.LogDebug ("No corresponding CaldeDorMailItem found for MailItem, instantiating a new CaldeDorMailItem");
            return MailItemWrapperFactory.Instance.CreateCaldeDorMailItemWrapper (mailItem);
            
        }

        #endregion

        #region Send Encrypted Functions

        /// <summary>
        /// The item comes from the control's inspector context; anything that is not a MailItem is
        /// logged and ignored. The outer catch logs any failure at info level only and shows
        /// nothing to the user.
        /// </summary>
        public void SendMailEncrypted (Microsoft.Office.Core.IRibbonControl control) {
            EventLogger.LogInfo ("Send encypted has been clicked.");

            try {
                var inspector = control.Context as Inspector;
                var mailItem = inspector?.CurrentItem as MailItem;

                if (mailItem == null) {
                    EventLogger.LogInfo ("The item which is being 'send encrypted' is not a MailItem.");
                    return;
                }

                // An unsaved draft has an empty EntryID; saving it first gives it one, which the
                // next lines then copy onto the wrapper.
                if (string.IsNullOrEmpty(mailItem.EntryID)) mailItem.Save();
                var caldeDorMailItem = RetrieveCaldeDorMailItem (mailItem);

                caldeDorMailItem.EntryID = mailItem.EntryID;
                EventLogger.LogDebug("Ribbon SendMailEncrypted tried to retrieve CaldeDorMailItem: " + caldeDorMailItem?.ToString());

                if (caldeDorMailItem != null) {
                    // With encryption disabled in the settings, an error dialog is shown and the
                    // mail is not sent.
                    if (!PluginSettings.Instance.MailEncryptionEnabled) {
                        caldeDorMailItem.ErrorDialog.Create (Properties.Text.error, Properties.Text.mailEncryptionDisabled).DialogShow ();
                        caldeDorMailItem.ErrorDialog.Dispose ();
                        return;
                    }

                    try {
                        // The flag is set before Send is called, so code that reacts to the send
                        // already sees SendEncrypted as true.
                        caldeDorMailItem.SendEncrypted = true;
                        EventLogger.LogInfo ("MailItem Send encrypted has been set to:  " + caldeDorMailItem.SendEncrypted);
                        caldeDorMailItem.MailItem.Send ();
                    } catch (System.Exception e) {
                        EventLogger.LogError (e.Message + e.StackTrace);

                        // Exceptions whose message contains "HRESULT" are only logged; any other
                        // send failure is reported to the user as missing recipients.
                        if (!e.Message.Contains ("HRESULT")) {
                            caldeDorMailItem.ErrorDialog.Create (Properties.Text.error, Properties.Text.atLeastOneRecipient).DialogShow ();
                            caldeDorMailItem.ErrorDialog.Dispose ();
                        }
                    }
                }
            } catch (System.Exception ex) {
                EventLogger.LogInfo ("Could not send mail encrypted because an exception occurred: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region Invite

#pragma warning disable 1998
        /// <summary>
        /// Because this is async void, no exception can reach Outlook, so everything is caught
        /// inside. The invite id comes from the API when that call succeeds and from
        /// RandomGenerator otherwise. If the local generator throws as well, an error dialog is
        /// shown and no link is inserted.
        /// </summary>
        public async void InviteMode (IRibbonControl control) {
            try {
                var inspector = control.Context as Inspector;

                Outlook.MailItem mailItem = null;
                if(inspector?.CurrentItem is Outlook.MailItem) mailItem = inspector.CurrentItem;
                
                var fMailItem = RetrieveCaldeDorMailItem (mailItem);
                EventLogger.LogDebug("Ribbon InviteMode tried to retrieve CaldeDorMailItem: " + fMailItem?.ToString());

                if (fMailItem != null) {
                    ApiResult getInviteIdResult = await APIManager.GetInviteId();

                    if (getInviteIdResult.Success) {
                        fMailItem.InviteId = getInviteIdResult.Value;

                    } else {
                        try {
                            fMailItem.InviteId = RandomGenerator.GenerateInviteId ();
                        } catch (System.Exception e) {
                            EventLogger.LogError (e.Message + e.StackTrace);
                            fMailItem.ErrorDialog.Create (Properties.Text.error, e.Message).DialogShow ();
                            fMailItem.ErrorDialog.Dispose ();
                            return;
                        }
                    }
                    CreateInviteLink (fMailItem);
                }
            } catch (System.Exception ex) {
                EventLogger.LogError ("Could not initialise invite since an exception occurred: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
#pragma warning restore 1998

        private static void CreateInviteLink (CaldeDorMailItem fMailItem) {
            // A null or empty InviteText setting falls back to the default text in
            // Properties.Text.
            string inviteText = PluginSettings.Instance.InviteText;

            if (inviteText == null || inviteText.Length == 0) inviteText = Properties.Text.inviteText;

            // The processed invite HTML is placed in front of the existing body, so each click
            // adds another invite block at the top of the mail.
            fMailItem.MailItem.HTMLBody = PlaceholderReplacer.ProcessInvite (inviteText, LinkCreator.CreateInviteLink (fMailItem.InviteId)) + fMailItem.MailItem.HTMLBody;
            EventLogger.LogDebug ("Invite link in html. InviteLink: " + inviteText);
        }
        #endregion

        #region Send With CaldeDor Callbacks

        public void SendWithCaldeDorToggle (IRibbonControl control, bool isPressed) {
            EventLogger.LogInfo ("Send with caldedor toggle has been clicked.");

            // The context is cast to Inspector and its item to MailItem without a check; the item
            // is saved when it has no EntryID yet, so the wrapper can record one.
            MailItem mailItem =(control.Context as Inspector).CurrentItem as MailItem;
            if (string.IsNullOrEmpty(mailItem.EntryID)) mailItem.Save();

            CaldeDorMailItem caldeDorMailItem = RetrieveCaldeDorMailItem (mailItem);

            caldeDorMailItem.EntryID = mailItem.EntryID;
            EventLogger.LogDebug("Ribbon SendWithCaldeDorToggle tried to retrieve CaldeDorMailItem: " + caldeDorMailItem?.ToString());

            // When either force option is configured, the pressed state is not stored, and the
            // wrapper keeps its current SendWithCaldeDor value.
            if (caldeDorMailItem != null && !Config.Instance.ForceUseCaldeDorForAttachments && !Config.Instance.ForceUseCaldeDorForMessageAndAttachments) {
                try {
                    caldeDorMailItem.SendWithCaldeDor = isPressed;
                    EventLogger.LogInfo ("Send with CaldeDor has been set to: " + caldeDorMailItem.SendWithCaldeDor.ToString ());
                } catch (System.Exception e) {
                    EventLogger.LogError (e.Message + e.StackTrace);
                }
            }
        }

        public bool SendWithCaldeDorToggle_isPressed (IRibbonControl control) {
            EventLogger.LogInfo ("SendWithCaldeDorToggle_isPressed has been called.");

            CaldeDorMailItem caldeDorMailItem = RetrieveCaldeDorMailItem ((control.Context as Inspector).CurrentItem as MailItem);

            EventLogger.LogDebug("Ribbon SendWithCaldeDorToggleIsPressed tried to retrieve CaldeDorMailItem: " + caldeDorMailItem?.ToString());

            // Outlook shows the toggle's state from the wrapper's flag. A newly created wrapper
            // reports whatever default it starts with.
            return (caldeDorMailItem != null ? caldeDorMailItem.SendWithCaldeDor : false);
        }
        /// <summary>
        /// Greys out the toggle under the same forced configuration that SendWithCaldeDorToggle
        /// ignores.
        /// </summary>
        public bool SendWithCaldeDorToggle_enabled (IRibbonControl control) {
            if (Config.Instance.ForceUseCaldeDorForAttachments || Config.Instance.ForceUseCaldeDorForMessageAndAttachments) return false;

            return true;
        }

        #endregion

        #region open resource

        private static string GetResourceText (string resourceName) {
            var asm = Assembly.GetExecutingAssembly ();
            string[] resourceNames = asm.GetManifestResourceNames ();
            // Names are compared ordinally and ignoring case, so "outlookaddin1.ribbon.xml" also
            // matches. The first match is read to its end, and no match returns null.
            for (int i = 0; i < resourceNames.Length; ++i) {
                if (string.Compare (resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0) {
                    using (StreamReader resourceReader = new StreamReader (asm.GetManifestResourceStream (resourceNames[i]))) {
                        if (resourceReader != null) {
                            return resourceReader.ReadToEnd ();
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region AttachOverride Callback

        public void AttachOverride (IRibbonControl control, bool cancelDefault) {
            // The dialog allows several files. Cancelling skips straight to the finally block,
            // which disposes the dialog.
            OpenFileDialog openFileDialog = new OpenFileDialog() { Multiselect = true };

            Inspector inspector = null;
            MailItem mailItem = null;
            AppointmentItem appointmentItem = null;
            Outlook.Attachments attachments = null;
            try {
                if (openFileDialog.ShowDialog () == DialogResult.OK) {
                    inspector = control.Context as Inspector; 

                    // Both casts are tried on the same item, so at most one of mailItem and
                    // appointmentItem is non-null. Only a mail item gets a wrapper and its
                    // Attachments collection.
                    mailItem = inspector.CurrentItem as MailItem;
                    appointmentItem = inspector.CurrentItem as AppointmentItem;

                    CaldeDorMailItem caldeDorMailItem = null;
                    if (mailItem != null) {
                        caldeDorMailItem = RetrieveCaldeDorMailItem (mailItem);

                        EventLogger.LogDebug("Ribbon AttachOverride tried to retrieve CaldeDorMailItem: " + caldeDorMailItem?.ToString());

                        attachments = caldeDorMailItem.MailItem.Attachments;
                    }

                    foreach (String fileName in openFileDialog.FileNames) {
                        // The flag starts true and is cleared only after a direct Add succeeds. A
                        // file over the threshold, a failed Add, or an item that is neither mail
                        // nor appointment therefore all take the placeholder path below.
                        bool isTooBigForOutlook = true;

                        try {
                            var file = new FileInfo (fileName);

                            // Files at or under the threshold are attached by value at position 1,
                            // with the file's short name as the display name.
                            if(!IsSymbolicLinkAttachment(file.Length)) {
                                if (caldeDorMailItem?.MailItem != null) {
                                    attachments.Add (fileName, OlAttachmentType.olByValue, 1, file.Name);
                                    isTooBigForOutlook = false;
                                } else if (appointmentItem != null) {
                                    appointmentItem.Attachments.Add (fileName, null, 1, file.Name);
                                    isTooBigForOutlook = false;
                                }
                            }
                        } catch (System.Exception e) {
                            // A failed Add is taken to mean stale COM references, so both are
                            // released (where they are COM objects) and fetched again from the inspector.
                            EventLogger.LogError (e.Message + e.StackTrace);

                            //Release attachments and mailItem (assuming they are in use)
                            if (attachments != null && Marshal.IsComObject (attachments))
                                Marshal.ReleaseComObject (attachments);

                            // The wrapper's MailItem is released too, before the next lines
                            // replace it with a new reference from the inspector.
                            if (caldeDorMailItem?.MailItem != null && Marshal.IsComObject (caldeDorMailItem.MailItem))
                                Marshal.ReleaseComObject (caldeDorMailItem.MailItem);

                            // And recreate: (should throw error again if it is still in use)
                            if (caldeDorMailItem != null) caldeDorMailItem.MailItem = inspector.CurrentItem as MailItem;
                            // Later files in the loop then use the new Attachments collection.
                            if (caldeDorMailItem?.MailItem != null) attachments = caldeDorMailItem.MailItem.Attachments;
                        }

                        if (isTooBigForOutlook) {
                            // The folder and the unique name are concatenated directly, so the
                            // resulting path depends on FC_FOLDER ending with a path separator.
                            string tempFolder = FileLocations.FC_FOLDER;
                            // A unique name keeps two selected files with the same name from
                            // overwriting each other's placeholder.
                            string newFileName = caldeDorMailItem.AttachmentManager.FilenameManager.GetUniqueFilename(fileName);
                            string path = tempFolder + newFileName;

                            //Make an empty attachment with the filename
                            try {
                                DirectoryInfo di = new DirectoryInfo (tempFolder);
                                if (!di.Exists) {
                                    di.Create ();
                                }

                                // The placeholder is zero bytes long. Attached with the full
                                // source path as its display name, it stands for the real file in
                                // the mail.
                                File.WriteAllText (path, string.Empty);
                            } catch (System.Exception e) {
                                EventLogger.LogError (e.Message + e.StackTrace);
                                var errorDialog = new View.Error.ErrorDialog();
                                errorDialog.Create (Properties.Text.error, e.Message).DialogShow ();
                                errorDialog.Dispose ();
                                // Without its placeholder the file is not attached; the next file
                                // is tried.
                                continue;
                            }

                            //Update rendered attachment size
                            var selectedFile = new FileInfo (fileName);
                            // The running total uses the real file's length. For example, a 30 MB
                            // file adds 31457280 bytes even though its attachment is empty.
                            caldeDorMailItem.AttachmentManager.TotalSizeRibbonAttachments += selectedFile.Length;

                            //Use the empty file to create a regular attachment
                            attachments.Add (path, OlAttachmentType.olByValue, 1, fileName);

                            //try to delete the empty file
                            try { File.Delete (path); } catch { }

                            // Add the file on the regular disk to the 'outgoing' list
                            caldeDorMailItem.AttachmentManager.RibbonFileNames.Add (fileName);
                        }
                    }
                }
            } finally {
                // Runs on every path, including a cancelled dialog. Each reference is released
                // only when it is non-null and a COM object.
                openFileDialog.Dispose ();

                if (attachments != null && Marshal.IsComObject (attachments))
                    Marshal.ReleaseComObject (attachments);

                if (appointmentItem != null && Marshal.IsComObject (appointmentItem))
                    Marshal.ReleaseComObject (appointmentItem);
                 
                if (mailItem != null && Marshal.IsComObject (mailItem))
                    Marshal.ReleaseComObject (mailItem);

                if (inspector != null && Marshal.IsComObject (inspector))
                    Marshal.ReleaseComObject (inspector);
            }
        }

        private static bool IsSymbolicLinkAttachment(long size) {
            // A setting of -1, together with no configured threshold, means no file ever takes the
            // placeholder path.
            if (PluginSettings.Instance.SymbolicLinkTreshold == -1 && !Config.Instance.SymbolicLinkTreshold.Configured) return false;

            // Since && binds tighter than ||, a file qualifies when local-domain sending is on and
            // it exceeds AttachmentSize megabytes, or when it exceeds the threshold resolved by
            // SettingValueManager. For example, with a threshold of 10, a 12 MB file (12582912
            // bytes) is over 10485760 and qualifies.
            return
                PluginSettings.Instance.SendToLocalDomains && size > 1048576 * PluginSettings.Instance.AttachmentSize ||
                (size > 1048576 * SettingValueManager<long>.GetValue(PluginSettings.Instance.SymbolicLinkTreshold, Config.Instance.SymbolicLinkTreshold));
        }
        #endregion

        #region Observer Pattern

        /// <summary>
        /// The list is static, so an observer registered through any Ribbon instance is notified by
        /// all of them. The same observer can be added twice, and Remove drops only its first
        /// entry.
        /// </summary>
        public void RegisterObserver (Observer o) {
            Observers.Add (o);
        }
        public void RemoveObserver (Observer o) {
            Observers.Remove (o);
        }
        public void NotifyObservers () {
            EventLogger.LogDebug ("Notifying observers");
            // The list is enumerated directly, so an observer that registers or removes an
            // observer inside Update makes the loop throw InvalidOperationException.
            foreach (Observer observer in Observers) {
                observer.Update (RibbonLoaded);
            }
        }
        #endregion
    }
}
