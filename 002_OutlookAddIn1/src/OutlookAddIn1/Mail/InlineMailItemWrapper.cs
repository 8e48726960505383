/*
 * Wraps a draft being answered inline in the explorer reading pane. The constructor applies the
 * send defaults and gives the wrapper fresh managers and settings. AddEventHandlers hooks the
 * subject change and the explorer's inline-close event. When the inline response closes, the
 * outcome depends on Sent and BusySending. An unsent draft gets its hash stored and is removed
 * from management. A sent one is deleted or saved, and is then removed unless original-mail
 * restore is on. ChangeType turns this wrapper into a MailItemWrapper, moving its state across and
 * replacing it in ApplicationManager.CaldeDorMailItems.
 */
namespace OutlookAddIn1.Mail
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.ApplicationManagement;
    using OutlookAddIn1.Attachment;
    using OutlookAddIn1.MailActions;
    using OutlookAddIn1.Settings;
    using OutlookAddIn1.Utilities;

    public class InlineMailItemWrapper : CaldeDorMailItem
    {
        /// <summary>
        /// The explorer whose InlineResponseClose event this wrapper listens to.
        /// </summary>
        private readonly Explorer explorer;

        /// <summary>
        /// Defaults are applied before the managers are created; SetSendWithCaldeDorDefaults
        /// touches only the flags and Config.
        /// </summary>
        public InlineMailItemWrapper(MailItem mailItem, Ribbon ribbon, string entryId, Explorer explorer)
        {
            this.MailItem = mailItem;
            this.EntryID = entryId;

            EventLogger.LogDebug("Constructing new InlineMailItemWrapper with EntryID: " + this.EntryID, string.Empty);
            this.explorer = explorer;
            this.Ribbon = ribbon;

            this.SetSendWithCaldeDorDefaults();
            EventLogger.LogInfo("Ribbon settings for this new InlineMailItemWrapper. SendWithCaldeDor: " + this.SendWithCaldeDor.ToString() + ". SendEncrypted: " + this.SendEncrypted.ToString(), string.Empty);

            this.MailActionManager = new MailActionManager();
            this.RecipientManager = new RecipientManager();
            this.LanguageSettings = new LanguageSettings();
            this.ContactManager = new ContactManager();
            this.DownloadSettings = new DownloadSettings();
            this.AttachmentManager = new RibbonAttachmentManager();
            this.PasswordValidator = new PasswordValidator();
        }

        /// <summary>
        /// Each call adds one more subscription, so it must be balanced by RemoveEventHandlers. The
        /// close handler and ChangeType both unhook.
        /// </summary>
        public override void AddEventHandlers()
        {
            MailItem.PropertyChange += MailItem_PropertyChanged;
            explorer.InlineResponseClose += Explorer_InlineResponseClose;
        }

        public override void RemoveEventHandlers()
        {
            MailItem.PropertyChange -= MailItem_PropertyChanged;
            explorer.InlineResponseClose -= Explorer_InlineResponseClose;
        }

        /// <summary>
        /// Has three outcomes. Unsent and idle: store the hash and remove the wrapper. Sent and
        /// idle: delete or save the item, then remove it. Busy sending: only unhook the events. The
        /// handlers are removed at the end in every case, so the wrapper reacts to a close only
        /// once.
        /// </summary>
        private void Explorer_InlineResponseClose()
        {
            if (!Sent && !BusySending)
            {
                // The hash is taken before the wrapper leaves management, while the MailItem is
                // still readable through it.
                string currentHash = CaldeDorMailItemWrapperFactory.GetCurrentMailHash(this, this.MailItem);
                if (ApplicationManager.Instance.OpenedEmailIds.Contains(this.EntryID))
                {
                    // An EntryID found in OpenedEmailIds goes to RemoveInlineMailItem, and no hash
                    // is stored on this path.
                    ApplicationManager.RemoveInlineMailItem(this);
                }
                else
                {
                    EventLogger.LogDebug("Explorer_InlineResponseClose event handler tried to retrieve the corresponding mailItem: " + this, string.Empty);

                    if (this != null)
                    {
                        string previousHash = UserPropertyUtil.GetValue(this.MailItem, UserPropertyName.MAIL_HASH);
                        UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.MAIL_HASH, currentHash);
                    }
                    ApplicationManager.RemoveMailItem(this);
                }
            }
            else if (Sent && !BusySending)
            {
                if (this.IsSentThroughNTA)
                {
                    // The delete runs on a separate thread set to STA, the apartment model
                    // Outlook's COM objects use. Any exception is swallowed, and the handler does
                    // not wait for the thread.
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            this.MailItem.Delete();
                        }
                        catch (System.Exception)
                        {
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
                else
                {
                    try
                    {
                        EventLogger.LogInfo("Saving mailitem since it was sent", string.Empty);
                        MailItem.Save();
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        EventLogger.LogError("Could not save the sent inline response: " + e.Message + e.StackTrace);
                    }
                }

                EventLogger.LogInfo("Trying to remove mailitem from management, from InlineMailItemWrapper close method, since 'Sent' is: " + this.Sent.ToString() + " and BusySending is: " + this.BusySending.ToString(), string.Empty);
                // With PluginSettings' RestoreOriginalMail on, the sent wrapper stays in
                // ApplicationManager's list.
                if (!PluginSettings.Instance.RestoreOriginalMail)
                {
                    ApplicationManager.RemoveMailItem(this);
                }
            }

            this.RemoveEventHandlers();
        }

        public MailItemWrapper ChangeType()
        {
            // The cast throws an InvalidCastException if the factory returns any other wrapper
            // type. The new wrapper is created with a null explorer.
            MailItemWrapper mailItemWrapper = (MailItemWrapper)MailItemWrapperFactory.Instance.CreateCaldeDorMailItemWrapper(this.MailItem, this.Ribbon, null);
            // The flags, settings, managers and views are handed over. Reading the view properties
            // here creates any view that does not exist yet, so the new wrapper always receives
            // live views. BusySending, InviteId, IsSentThroughNTA and PasswordValidator are not
            // assigned here.
            mailItemWrapper.SendWithCaldeDor = this.SendWithCaldeDor;
            mailItemWrapper.SendEncrypted = this.SendEncrypted;
            mailItemWrapper.Sent = this.Sent;
            mailItemWrapper.DownloadSettings = this.DownloadSettings;
            mailItemWrapper.LanguageSettings = this.LanguageSettings;
            mailItemWrapper.AttachmentManager = this.AttachmentManager;
            mailItemWrapper.ContactManager = this.ContactManager;
            mailItemWrapper.MailActionManager = this.MailActionManager;
            mailItemWrapper.RecipientManager = this.RecipientManager;
            mailItemWrapper.MailOptionView = this.MailOptionView;
            mailItemWrapper.ProgressView = this.ProgressView;
            mailItemWrapper.RecipientsView = this.RecipientsView;

            bool removeCaldeDorMailItem = false;
            int indexRemove = 0;
            // If several entries share the EntryID, only the last match is replaced. The new
            // wrapper is appended at the end of the list, not put back in the same position, and
            // it is not added at all when no entry matches.
            for (int i = 0; i < ApplicationManager.CaldeDorMailItems.Count; i++)
            {
                if (ApplicationManager.CaldeDorMailItems[i].EntryID.Equals(this.EntryID))
                {
                    removeCaldeDorMailItem = true;
                    indexRemove = i;
                }
            }

            if (removeCaldeDorMailItem)
            {
                ApplicationManager.CaldeDorMailItems.RemoveAt(indexRemove);
                ApplicationManager.CaldeDorMailItems.Add(mailItemWrapper);
            }

            // Unhooks the old wrapper so that only the new one reacts to events from the shared
            // MailItem.
            this.RemoveEventHandlers();

            return mailItemWrapper;
        }

        /// <summary>
        /// SmsVerification always follows the server's mandatory flag, which overwrites any value
        /// restored by ApplySavedSettings.
        /// </summary>
        internal void SetDownLoadSettingsBasedOnServerSettings()
        {
            if (PluginSettings.Instance.SmsAuthenticationMandatory)
            {
                DownloadSettings.SmsVerification = true;
            }
            else
            {
                DownloadSettings.SmsVerification = false;
            }
        }
    }
}
