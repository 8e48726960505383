/*
 * Wraps one Outlook draft with the per-mail state of the CaldeDor add-in: the send flags, download
 * and language settings, the helper managers, and the dialogs and views shown for that draft. Each
 * view and dialog is created lazily and created again once it has been disposed, so callers can
 * always read the property and get a usable form. Subclasses set the managers and settings in
 * their constructors, and the getters and SaveMailItemProperties expect them to be there.
 * SaveMailItemProperties writes the flags and settings onto the MailItem as user properties, and
 * ApplySavedSettings reads them back. Sent and BusySending go through one lock because send code
 * and Outlook event handlers both read and write them.
 */
namespace OutlookAddIn1.Mail
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.ApplicationManagement;
    using OutlookAddIn1.Attachment;
    using OutlookAddIn1.MailActions;
    using OutlookAddIn1.Observers;
    using OutlookAddIn1.Settings;
    using OutlookAddIn1.Utilities;
    using OutlookAddIn1.View.Error;
    using OutlookAddIn1.View.MailOption;
    using OutlookAddIn1.View.Option;
    using OutlookAddIn1.View.Registration;
    using Properties;

    /// <summary>
    /// Equality and hashing use EntryID alone, so two wrappers for the same Outlook item count as
    /// the same entry in collections.
    /// </summary>
    public abstract class CaldeDorMailItem : Observer
    {
        /// <summary>
        /// These backing fields are public. Reading a view or dialog field directly skips the lazy
        /// creation in its getter, so the field can be null or hold a disposed form.
        /// </summary>
        public RecipientsView recipientsView;

        public MailOptionView mailOptionView;

        public ProgressView progressView;

        public SaveMobileNumberOptionDialog saveMobileNumberOptionDialog;

        public SendSecureOptionDialog sendSecureOptionDialog;

        public UserRegistrationRegisterDialog userRegistrationRegisterDialog;

        public UserRegistrationSaveConceptDialog userRegistrationSaveConceptDialog;

        public UserRegistrationRegisterOptionalDialog userRegistrationRegisterOptionalDialog;

        public ErrorDialog errorDialog;

        public NoConnectionDialog noConnectionDialog;

        /// <summary>
        /// The manager and settings fields have plain pass-through properties. They stay null until
        /// a subclass constructor or ChangeType assigns them.
        /// </summary>
        public MailActionManager mailActionManager;

        public RecipientManager recipientManager;

        public LanguageSettings languageSettings;

        public ContactManager contactManager;

        public DownloadSettings downloadSettings;

        public PasswordValidator passwordValidator;

        public RibbonAttachmentManager attachmentManager;

        /// <summary>
        /// The lock object is static, so every wrapper in the process takes this same lock for Sent
        /// and BusySending.
        /// </summary>
        private static readonly object _object = new object();

        /// <summary>
        /// Read and written only through the locked Sent property.
        /// </summary>
        private bool sent;

        /// <summary>
        /// Read and written only through the locked BusySending property.
        /// </summary>
        private bool busySending;

        /// <summary>
        /// Has no setter and is only reached through SettingsView, which creates it when needed.
        /// </summary>
        private SettingsView settingsView;

        /// <summary>
        /// Identity of the wrapper. Equals, GetHashCode, the mail hash and the lookups in
        /// ApplicationManager's lists all compare on this value.
        /// </summary>
        public string EntryID { get; set; }

        /// <summary>
        /// Used by EmailActions both to register the invite and to build the invite link placed in
        /// the body.
        /// </summary>
        public string InviteId { get; set; }

        public Ribbon Ribbon { get; set; }

        public MailItem MailItem { get; set; }

        /// <summary>
        /// When this is true and the inline response closes after sending, the item is deleted
        /// instead of saved.
        /// </summary>
        public bool IsSentThroughNTA { get; set; }

        /// <summary>
        /// Set by SetSendWithCaldeDorDefaults, saved as SEND_WITH_CALDEDOR and restored by
        /// ApplySavedSettings.
        /// </summary>
        public bool SendWithCaldeDor { get; set; }

        public bool SendEncrypted { get; set; }

        /// <summary>
        /// Made on first use and again once disposed; the view shows and keeps this draft's
        /// DownloadSettings and LanguageSettings, so a new one carries on where the old one left.
        /// </summary>
        public SettingsView SettingsView
        {
            get
            {
                if (this.settingsView == null || this.settingsView.IsDisposed)
                {
                    this.settingsView = new SettingsView(this);
                }

                return this.settingsView;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace the locked access.
        /// </summary>
        public virtual bool Sent
        {
            get
            {
                lock (_object)
                {
                    return this.sent;
                }
            }

            set
            {
                lock (_object)
                {
                    this.sent = value;
                }
            }
        }

        /// <summary>
        /// EmailActions sets this back to false whenever it stops a send. While it is true, the
        /// inline close handler does nothing but unhook its events.
        /// </summary>
        public virtual bool BusySending
        {
            get
            {
                lock (_object)
                {
                    return this.busySending;
                }
            }

            set
            {
                lock (_object)
                {
                    this.busySending = value;
                }
            }
        }

        public RecipientsView RecipientsView
        {
            get
            {
                // A null field or a form the user has already closed and disposed is replaced by a
                // new view bound to this item. Any earlier reference to the old view stays
                // disposed.
                if (this.recipientsView == null || this.recipientsView.IsDisposed)
                {
                    this.recipientsView = new RecipientsView(this);
                    return this.recipientsView;
                }
                else
                {
                    return this.recipientsView;
                }
            }

            // Lets ChangeType hand an existing view to the new wrapper, so a view that is already
            // open keeps showing.
            set
            {
                this.recipientsView = value;
            }
        }

        public MailOptionView MailOptionView
        {
            get
            {
                if (this.mailOptionView == null || this.mailOptionView.IsDisposed)
                {
                    // Unlike RecipientsView, this view is built without a reference to the item.
                    this.mailOptionView = new MailOptionView();
                    return this.mailOptionView;
                }
                else
                {
                    return this.mailOptionView;
                }
            }

            set
            {
                this.mailOptionView = value;
            }
        }

        public ProgressView ProgressView
        {
            get
            {
                if (this.progressView == null || this.progressView.IsDisposed)
                {
                    // Reads MailActionManager.MailActions, so MailActionManager must be set before
                    // the first read. Otherwise this line throws a NullReferenceException.
                    this.progressView = new ProgressView(this.MailActionManager.MailActions);
                    return this.progressView;
                }
                else
                {
                    return this.progressView;
                }
            }

            set
            {
                this.progressView = value;
            }
        }

        public SaveMobileNumberOptionDialog SaveMobileNumberOptionDialog
        {
            get
            {
                // The dialogs from here down follow the same pattern. None takes a constructor
                // argument, so a recreated dialog starts with no content.
                if (this.saveMobileNumberOptionDialog == null || this.saveMobileNumberOptionDialog.IsDisposed)
                {
                    this.saveMobileNumberOptionDialog = new SaveMobileNumberOptionDialog();
                    return this.saveMobileNumberOptionDialog;
                }
                else
                {
                    return this.saveMobileNumberOptionDialog;
                }
            }

            set
            {
                this.saveMobileNumberOptionDialog = value;
            }
        }

        public SendSecureOptionDialog SendSecureOptionDialog
        {
            get
            {
                if (this.sendSecureOptionDialog == null || this.sendSecureOptionDialog.IsDisposed)
                {
                    this.sendSecureOptionDialog = new SendSecureOptionDialog();
                    return this.sendSecureOptionDialog;
                }
                else
                {
                    return this.sendSecureOptionDialog;
                }
            }

            set
            {
                this.sendSecureOptionDialog = value;
            }
        }

        public UserRegistrationRegisterDialog UserRegistrationRegisterDialog
        {
            get
            {
                if (this.userRegistrationRegisterDialog == null || this.userRegistrationRegisterDialog.IsDisposed)
                {
                    this.userRegistrationRegisterDialog = new UserRegistrationRegisterDialog();
                    return this.userRegistrationRegisterDialog;
                }
                else
                {
                    return this.userRegistrationRegisterDialog;
                }
            }

            set
            {
                this.userRegistrationRegisterDialog = value;
            }
        }

        public UserRegistrationSaveConceptDialog UserRegistrationSaveConceptDialog
        {
            get
            {
                if (this.userRegistrationSaveConceptDialog == null || this.userRegistrationSaveConceptDialog.IsDisposed)
                {
                    this.userRegistrationSaveConceptDialog = new UserRegistrationSaveConceptDialog();
                    return this.userRegistrationSaveConceptDialog;
                }
                else
                {
                    return this.userRegistrationSaveConceptDialog;
                }
            }

            set
            {
                this.userRegistrationSaveConceptDialog = value;
            }
        }

        public UserRegistrationRegisterOptionalDialog UserRegistrationRegisterOptionalDialog
        {
            get
            {
                if (this.userRegistrationRegisterOptionalDialog == null || this.userRegistrationRegisterOptionalDialog.IsDisposed)
                {
                    this.userRegistrationRegisterOptionalDialog = new UserRegistrationRegisterOptionalDialog();
                    return this.userRegistrationRegisterOptionalDialog;
                }
                else
                {
                    return this.userRegistrationRegisterOptionalDialog;
                }
            }

            set
            {
                this.userRegistrationRegisterOptionalDialog = value;
            }
        }

        public ErrorDialog ErrorDialog
        {
            get
            {
                // EmailActions calls Create and DialogShow on this property, so a disposed error
                // dialog is replaced before it is shown again.
                if (this.errorDialog == null || this.errorDialog.IsDisposed)
                {
                    this.errorDialog = new ErrorDialog();
                    return this.errorDialog;
                }
                else
                {
                    return this.errorDialog;
                }
            }

            set
            {
                this.errorDialog = value;
            }
        }

        public NoConnectionDialog NoConnectionDialog
        {
            get
            {
                if (this.noConnectionDialog == null || this.noConnectionDialog.IsDisposed)
                {
                    this.noConnectionDialog = new NoConnectionDialog();
                    return this.noConnectionDialog;
                }
                else
                {
                    return this.noConnectionDialog;
                }
            }

            set
            {
                this.noConnectionDialog = value;
            }
        }

        public MailActionManager MailActionManager
        {
            get
            {
                return this.mailActionManager;
            }

            set
            {
                this.mailActionManager = value;
            }
        }

        public RecipientManager RecipientManager
        {
            get
            {
                return this.recipientManager;
            }

            set
            {
                this.recipientManager = value;
            }
        }

        public LanguageSettings LanguageSettings
        {
            get
            {
                return this.languageSettings;
            }

            set
            {
                this.languageSettings = value;
            }
        }

        public ContactManager ContactManager
        {
            get
            {
                return this.contactManager;
            }

            set
            {
                this.contactManager = value;
            }
        }

        public DownloadSettings DownloadSettings
        {
            get
            {
                return this.downloadSettings;
            }

            set
            {
                this.downloadSettings = value;
            }
        }

        public PasswordValidator PasswordValidator
        {
            get
            {
                return this.passwordValidator;
            }

            set
            {
                this.passwordValidator = value;
            }
        }

        public RibbonAttachmentManager AttachmentManager
        {
            get
            {
                return this.attachmentManager;
            }

            set
            {
                this.attachmentManager = value;
            }
        }

        /// <summary>
        /// Each call overwrites both flags. The order of the checks sets the precedence: forcing
        /// CaldeDor for both message and attachments gives encrypted sending. Otherwise either
        /// attachment setting gives CaldeDor without encryption, and if neither is set both flags
        /// are false. Calling this after ApplySavedSettings discards the restored flags.
        /// </summary>
        public void SetSendWithCaldeDorDefaults()
        {
            if (Config.Instance.ForceUseCaldeDorForMessageAndAttachments)
            {
                this.SendWithCaldeDor = true;
                this.SendEncrypted = true;
            }
            else if (Config.Instance.ForceUseCaldeDorForAttachments || Config.Instance.SetDefaultUseCaldeDorForAttachments)
            {
                this.SendWithCaldeDor = true;
                this.SendEncrypted = false;
            }
            else
            {
                this.SendWithCaldeDor = false;
                this.SendEncrypted = false;
            }

            EventLogger.LogInfo("Set CaldeDor defaults for the Ribbon. SendEncrypted: " + this.SendEncrypted.ToString() + " and SendWithCaldeDor: " + this.SendWithCaldeDor.ToString(), string.Empty);
        }

        /// <summary>
        /// Only a change to the subject property has an effect. If the subject is "Report", the
        /// settings window title becomes "Report -  " followed by the download-options text, with
        /// two spaces after the hyphen. An empty subject leaves the title unchanged. Reading
        /// SettingsView here creates the settings window if it does not exist yet.
        /// </summary>
        public void MailItem_PropertyChanged(string Name)
        {
            if (Name.Equals(UserPropertyName.SUBJECT.Value))
            {
                string subject = this.MailItem.Subject;
                if (!string.IsNullOrEmpty(subject))
                {
                    this.SettingsView.Text = subject + " -  " + Text.downloadOptions;
                }
            }
        }

        /// <summary>
        /// Writes ten values through UserPropertyUtil.CreateOrUpdate under the same
        /// UserPropertyName keys that ApplySavedSettings reads back. LanguageSettings and
        /// DownloadSettings must be non-null. When saveMailItem is false, the properties are only
        /// changed on the in-memory item, and persisting them is left to a later Save.
        /// </summary>
        public void SaveMailItemProperties(bool saveMailItem)
        {
            EventLogger.LogDebug("Generating Properties to save for this CaldeDorMailItem", string.Empty);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.SEND_WITH_CALDEDOR, this.SendWithCaldeDor);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.MAIL_SENT, this.Sent);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.SEND_ENCRYPTED, this.SendEncrypted);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.DOWNLOAD_LANGUAGE, this.LanguageSettings.DownloadLanguage);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.INITIAL_LANG_CODE, this.LanguageSettings.InitialLanguageCode);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.PASSWORD, this.DownloadSettings.Password);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.NR_OF_DAYS_TO_STORE, this.DownloadSettings.NumberOfDaysToStore);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.NR_OF_TIMES_TO_DOWNLOAD, this.DownloadSettings.NumberOfTimesToDownload);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.SMS_VERIFICATION, this.DownloadSettings.SmsVerification);
            UserPropertyUtil.CreateOrUpdate(this.MailItem, UserPropertyName.BUSY_SENDING, this.BusySending);
            if (saveMailItem)
            {
                EventLogger.LogDebug("User properties have been updated and the mail item will be saved.", string.Empty);
                // Saves the whole Outlook item, so other pending edits to the draft are stored
                // along with the properties.
                this.MailItem.Save();
            }
            else
            {
                EventLogger.LogDebug("User properties have been updated.", string.Empty);
            }
        }

        /// <summary>
        /// Goes through every name in UserPropertyName.collection and applies only the names it
        /// recognises. A missing or empty value leaves the current value as it is, so the
        /// constructor defaults stay in place.
        /// </summary>
        public void ApplySavedSettings()
        {
            EventLogger.LogDebug("This CaldeDorMailItem might have mail item user properties. Setting properties for this CaldeDorMailItem.", string.Empty);
            foreach (var userPropertyName in UserPropertyName.collection)
            {
                EventLogger.LogDebug("Looking for property: " + userPropertyName.Value, string.Empty);
                string userPropertyValue = UserPropertyUtil.GetValue(this.MailItem, userPropertyName);
                if (!string.IsNullOrEmpty(userPropertyValue))
                {
                    EventLogger.LogDebug("Property found: " + userPropertyName.Value, string.Empty);
                    if (userPropertyName == UserPropertyName.SEND_WITH_CALDEDOR)
                    {
                        // bool.Parse accepts only "true" or "false", in any case and with
                        // surrounding whitespace. Any other text throws a FormatException, which
                        // ends the loop before the remaining properties are applied.
                        this.SendWithCaldeDor = bool.Parse(userPropertyValue);
                        EventLogger.LogDebug("MailItem SendWithCaldeDor: " + this.SendWithCaldeDor.ToString(), string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.SEND_ENCRYPTED)
                    {
                        this.SendEncrypted = bool.Parse(userPropertyValue);
                        EventLogger.LogDebug("MailItem SendEncrypted: " + this.SendEncrypted.ToString(), string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.MAIL_SENT)
                    {
                        this.Sent = bool.Parse(userPropertyValue);
                        EventLogger.LogDebug("MailItem Sent: " + this.Sent.ToString(), string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.DOWNLOAD_LANGUAGE)
                    {
                        this.LanguageSettings.DownloadLanguage = userPropertyValue;
                        EventLogger.LogDebug("MailItem DownloadLanguage: " + this.LanguageSettings.DownloadLanguage, string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.INITIAL_LANG_CODE)
                    {
                        this.LanguageSettings.InitialLanguageCode = userPropertyValue;
                        EventLogger.LogDebug("MailItem InitialLanguageCode: " + this.LanguageSettings.InitialLanguageCode, string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.PASSWORD)
                    {
                        this.DownloadSettings.Password = userPropertyValue;
                        EventLogger.LogDebug("MailItem Password has been set.", string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.NR_OF_DAYS_TO_STORE)
                    {
                        // A stored "0" is replaced with the plugin maximum. For example, if
                        // MaxDaysToStore is 30, a stored "0" becomes "30", while a stored "7" is
                        // kept as "7".
                        this.DownloadSettings.NumberOfDaysToStore = userPropertyValue.Equals("0") ? PluginSettings.Instance.MaxDaysToStore.ToString() : userPropertyValue;
                        EventLogger.LogDebug("MailItem NumberOfDaysToStore: " + this.DownloadSettings.NumberOfDaysToStore, string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.NR_OF_TIMES_TO_DOWNLOAD)
                    {
                        // A stored "0" download count is replaced with the plugin's MaxDownloads.
                        this.DownloadSettings.NumberOfTimesToDownload = userPropertyValue.Equals("0") ? PluginSettings.Instance.MaxDownloads.ToString() : userPropertyValue;
                        EventLogger.LogDebug("MailItem NumberOfTimesToDownload: " + this.DownloadSettings.NumberOfTimesToDownload, string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.SMS_VERIFICATION)
                    {
                        this.DownloadSettings.SmsVerification = bool.Parse(userPropertyValue);
                        EventLogger.LogDebug("MailItem SmsVerification: " + this.DownloadSettings.SmsVerification.ToString(), string.Empty);
                    }
                    else if (userPropertyName == UserPropertyName.BUSY_SENDING)
                    {
                        this.BusySending = bool.Parse(userPropertyValue);
                        EventLogger.LogDebug("MailItem BUsySending: " + this.BusySending.ToString(), string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing in the base class. InlineMailItemWrapper overrides this and
        /// RemoveEventHandlers to hook and unhook the Outlook events.
        /// </summary>
        public virtual void AddEventHandlers()
        {
        }

        public virtual void RemoveEventHandlers()
        {
        }

        /// <summary>
        /// Returns true only when all three checks hold: no subject, a body that is empty or
        /// whitespace only, and no recipients. A body of spaces counts as empty, but a subject of
        /// one space does not.
        /// </summary>
        public static bool MailItemEmpty(MailItem mailItem)
        {
            var returnValue = false;
            var subject = mailItem.Subject;
            var body = mailItem.Body;
            var recipients = mailItem.Recipients;
            if (string.IsNullOrEmpty(subject) && string.IsNullOrWhiteSpace(body) && recipients.Count == 0)
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Any two wrappers with the same EntryID are equal, whatever their subclass. Two wrappers
        /// whose EntryIDs are both null are also equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var mailItem = obj as CaldeDorMailItem;
            return mailItem != null &&
                   this.EntryID == mailItem.EntryID;
        }

        /// <summary>
        /// Consistent with Equals because only EntryID feeds the hash. A null EntryID hashes to the
        /// bare constant.
        /// </summary>
        public override int GetHashCode()
        {
            return 1213502048 + EqualityComparer<string>.Default.GetHashCode(this.EntryID);
        }

        /// <summary>
        /// Does nothing here. Subclasses can override it to react to a notification.
        /// </summary>
        public virtual void Update(bool value)
        {
        }
    }
}
