using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Controller;
using OutlookAddIn1.Dlp;
using OutlookAddIn1.GeneratorFile;
using OutlookAddIn1.Mail;
using OutlookAddIn1.Password;
using OutlookAddIn1.Properties;
using OutlookAddIn1.RedemptionManagement;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.View.Error;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn1
{
    /// <summary>
    /// The add-in that Outlook loads. Its startup reads the local configuration, loads the
    /// server's settings, hooks Outlook's events and hands Outlook the ribbon. What goes wrong is
    /// told to the user in the add-in's own dialogs and written to the event log; nothing is
    /// thrown back to Outlook.
    /// </summary>
    public partial class CaldeDor
    {
        private const int RETRY_DELAY_MILLISECONDS = 1000;

        /// <summary>
        /// The server's password rules: none, and switched off, until the server has given them.
        /// </summary>
        public static PasswordRules PasswordRules { get; private set; } = new PasswordRules { Rules = new List<PasswordRule>() };

        /// <summary>
        /// The ribbon handed to Outlook; the wrappers of the compose windows register with it.
        /// </summary>
        internal Ribbon Ribbon { get; private set; }

        // Outlook raises an object's events only as long as a reference to the object is held.
        private Outlook.Inspectors inspectors;
        private Outlook.Explorer explorer;
        private Outlook.Items sentItems;

        private Task loading;
        private string loadError;

        private async void CaldeDor_Startup(object sender, EventArgs e)
        {
            try
            {
                ApplicationManager.Instance.Application = Application;
                ApplicationManager.Instance.CaldeDor = this;
                EventLogger.LogInfo("CaldeDor is starting. Server: " + Config.Instance.Server);
                Generator.CreateTempDirectory();
                RedemptionManager.Instance.Initialize();
                SetDefaultAccount();
                HookEvents();

                await LoadCaldeDorPlugin();
                if (loadError != null)
                {
                    ShowError(Text.error, loadError);
                }
                else
                {
                    CheckServerCompatibility();
                }
            }
            catch (System.Exception exception)
            {
                EventLogger.LogError("CaldeDor could not start: " + exception.Message + exception.StackTrace);
                ShowError(Text.error, exception.Message);
            }

            if (Config.Instance.CheckForNewVersion)
            {
                try
                {
                    await new VersionNumberProvider().CheckForUpdates();
                }
                catch (System.Exception exception)
                {
                    EventLogger.LogError("Could not check for a new version: " + exception.Message + exception.StackTrace);
                }
            }
        }

        protected override object CreateRibbonExtensibilityObject()
        {
            Ribbon = new Ribbon();
            return Ribbon;
        }

        /// <summary>
        /// Loads the server's settings and password rules and starts the DLP rule sync, away from
        /// Outlook's thread, so a caller on that thread may wait for it. While a load runs, or once
        /// one has succeeded, that load is returned; after a failed one a new load starts.
        /// </summary>
        public Task LoadCaldeDorPlugin()
        {
            if (loading == null || (loading.IsCompleted && !ApplicationManager.Instance.CaldeDorLoaded))
            {
                loading = Task.Run(() => LoadServerSettings());
            }
            return loading;
        }

        /// <summary>
        /// Tries the server StartupConnectionRetryCount times (at least once). On failure the
        /// message for the user is kept in loadError.
        /// </summary>
        private async Task LoadServerSettings()
        {
            try
            {
                string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                int tries = Math.Max(1, Config.Instance.StartupConnectionRetryCount);
                Result<PluginSettings> settings = await APIManager.RetrieveInitialSettings(language).ConfigureAwait(false);
                for (int attempt = 2; attempt <= tries && settings.IsError(); attempt++)
                {
                    EventLogger.LogInfo("Server settings not loaded (" + settings.GetErrorMessage() + "), trying again: " + attempt + " of " + tries);
                    await Task.Delay(RETRY_DELAY_MILLISECONDS).ConfigureAwait(false);
                    settings = await APIManager.RetrieveInitialSettings(language).ConfigureAwait(false);
                }

                if (settings.IsError())
                {
                    loadError = settings.GetErrorMessage();
                    EventLogger.LogError("CaldeDor could not load the server settings: " + loadError);
                    return;
                }

                PasswordRulesResult passwordRules = await APIManager.GetPasswordRules(language).ConfigureAwait(false);
                if (passwordRules.Success && passwordRules.Value?.Rules != null)
                {
                    PasswordRules = passwordRules.Value;
                }

                DlpRegistry.CheckDlpSettings();
                loadError = null;
                ApplicationManager.Instance.CaldeDorLoaded = true;
                EventLogger.LogInfo("CaldeDor has loaded the server settings.");
            }
            catch (System.Exception exception)
            {
                loadError = exception.Message;
                EventLogger.LogError("CaldeDor could not load the server settings: " + exception.Message + exception.StackTrace);
            }
        }

        /// <summary>
        /// The server may ask for an update of the add-in; and a server older than the add-in
        /// cannot serve it.
        /// </summary>
        private static void CheckServerCompatibility()
        {
            var versionNumberProvider = new VersionNumberProvider();
            string addInVersion = versionNumberProvider.GetVersionNumber();
            string serverVersion = PluginSettings.Instance.Version;
            string versions = Text.versionInformationPlugin + ": " + addInVersion + Environment.NewLine
                + Text.versionInformationServer + ": " + serverVersion;

            if (PluginSettings.Instance.ServerCompatibilityState == CompatibilityState.UPDATE_REQUIRED)
            {
                ShowError(Text.updateRequired, Text.versionMismatch + Environment.NewLine + versions);
            }
            else if (PluginSettings.Instance.ServerCompatibilityState == CompatibilityState.UPDATE_RECOMMENDED)
            {
                ShowError(Text.updateRecommended, versions);
            }

            if (!string.IsNullOrEmpty(serverVersion) && !versionNumberProvider.IsServerVersionCompatible(addInVersion))
            {
                ShowError(Text.error, Text.versionInformationPlugin + ": " + addInVersion + Environment.NewLine
                    + Text.isNotCompatibleWith + Environment.NewLine
                    + Text.versionInformationServer + ": " + serverVersion + Environment.NewLine
                    + Text.oldServerVersion);
            }
        }

        /// <summary>
        /// The first account of the session is the sender to fall back on when a mail does not
        /// tell its sender.
        /// </summary>
        private void SetDefaultAccount()
        {
            Outlook.Accounts accounts = Application.Session.Accounts;
            if (accounts != null && accounts.Count > 0)
            {
                Outlook.Account account = accounts[1];
                PluginSettings.Instance.AccountSmtpAddress = account.SmtpAddress;
                PluginSettings.Instance.AccountName = account.CurrentUser?.Name ?? account.DisplayName;
            }
        }

        private void HookEvents()
        {
            Application.ItemSend += ItemSendController.Application_ItemSend;

            inspectors = Application.Inspectors;
            inspectors.NewInspector += Inspectors_NewInspector;

            explorer = Application.ActiveExplorer();
            if (explorer != null)
            {
                explorer.InlineResponse += Explorer_InlineResponse;
            }

            sentItems = Application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail).Items;
            sentItems.ItemAdd += EmailActions.SentItems_ItemAdd;
        }

        /// <summary>
        /// A window on a draft gets the draft's wrapper. A response that pops out of the reading
        /// pane opens such a window too; its wrapper then becomes one for a window.
        /// </summary>
        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            try
            {
                Outlook.MailItem mailItem = inspector.CurrentItem as Outlook.MailItem;
                if (mailItem == null || mailItem.Sent)
                {
                    return;
                }

                CaldeDorMailItem tracked = ApplicationManager.Instance.GetCorrespondingCaldeDorMailItemForMailItem(mailItem);
                if (tracked is InlineMailItemWrapper inlineMailItem)
                {
                    inlineMailItem.ChangeType();
                }
                else if (tracked == null)
                {
                    if (!string.IsNullOrEmpty(mailItem.EntryID))
                    {
                        ApplicationManager.Instance.OpenedEmailIds.Add(mailItem.EntryID);
                    }
                    ApplicationManager.CaldeDorMailItems.Add(MailItemWrapperFactory.Instance.CreateCaldeDorMailItemWrapper(mailItem, Ribbon, null));
                }
            }
            catch (System.Exception exception)
            {
                EventLogger.LogError("Could not track the mail of a new window: " + exception.Message + exception.StackTrace);
            }
        }

        private void Explorer_InlineResponse(object item)
        {
            try
            {
                if (item is Outlook.MailItem mailItem)
                {
                    ApplicationManager.CaldeDorMailItems.Add(MailItemWrapperFactory.Instance.CreateCaldeDorMailItemWrapper(mailItem, Ribbon, explorer));
                }
            }
            catch (System.Exception exception)
            {
                EventLogger.LogError("Could not track the response in the reading pane: " + exception.Message + exception.StackTrace);
            }
        }

        internal static void ShowError(string title, string message)
        {
            try
            {
                using (var errorDialog = new ErrorDialog())
                {
                    errorDialog.Create(title, message).DialogShow();
                }
            }
            catch (System.Exception exception)
            {
                EventLogger.LogError("Could not show the error \"" + message + "\": " + exception.Message + exception.StackTrace);
            }
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(CaldeDor_Startup);
        }

        #endregion
    }
}
