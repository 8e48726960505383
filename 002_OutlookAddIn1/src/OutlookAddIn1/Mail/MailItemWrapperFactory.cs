namespace OutlookAddIn1.Mail
{
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn1.ApplicationManagement;
    using OutlookAddIn1.Utilities;

    /// <summary>
    /// Builds the wrapper for a draft: an InlineMailItemWrapper for a response in the reading pane
    /// of an explorer, otherwise a MailItemWrapper.
    /// </summary>
    public class MailItemWrapperFactory : CaldeDorMailItemWrapperFactory
    {
        private static readonly MailItemWrapperFactory instance = new MailItemWrapperFactory();

        public static MailItemWrapperFactory Instance
        {
            get
            {
                return instance;
            }
        }

        private MailItemWrapperFactory()
        {
        }

        /// <summary>
        /// For a ribbon callback on a draft that is not tracked yet: the new wrapper is also added
        /// to ApplicationManager.CaldeDorMailItems, so later callbacks find the same one. Returns
        /// null when there is no mail item.
        /// </summary>
        public CaldeDorMailItem CreateCaldeDorMailItemWrapper(MailItem item)
        {
            CaldeDorMailItem wrapper = this.CreateCaldeDorMailItemWrapper(item, null, null);
            if (wrapper != null)
            {
                ApplicationManager.CaldeDorMailItems.Add(wrapper);
            }
            return wrapper;
        }

        /// <summary>
        /// Builds the wrapper, restores the choices saved on the draft, applies the server's SMS
        /// setting, stores the initial content hash, hooks the item's events and registers the
        /// wrapper with the ribbon. The caller decides whether it is tracked. Returns null when
        /// there is no mail item.
        /// </summary>
        public override CaldeDorMailItem CreateCaldeDorMailItemWrapper(MailItem item, Ribbon ribbon, Explorer explorer)
        {
            if (item == null)
            {
                EventLogger.LogDebug("No mail item to wrap.");
                return null;
            }

            CaldeDorMailItem wrapper;
            if (explorer == null)
            {
                var mailItemWrapper = new MailItemWrapper(item, ribbon, item.EntryID);
                wrapper = mailItemWrapper;
                this.Setup(wrapper, mailItemWrapper.SetDownLoadSettingsBasedOnServerSettings);
            }
            else
            {
                var inlineMailItemWrapper = new InlineMailItemWrapper(item, ribbon, item.EntryID, explorer);
                wrapper = inlineMailItemWrapper;
                this.Setup(wrapper, inlineMailItemWrapper.SetDownLoadSettingsBasedOnServerSettings);
            }

            if (ribbon != null)
            {
                ribbon.RegisterObserver(wrapper);
            }

            EventLogger.LogDebug("Created wrapper " + wrapper.GetType().Name + " for mail item with EntryID: " + wrapper.EntryID);
            return wrapper;
        }

        private void Setup(CaldeDorMailItem wrapper, System.Action setDownloadSettingsBasedOnServerSettings)
        {
            try
            {
                wrapper.ApplySavedSettings();
            }
            catch (System.Exception e)
            {
                EventLogger.LogError("Could not apply the saved settings of the mail item: " + e.Message + e.StackTrace);
            }

            try
            {
                setDownloadSettingsBasedOnServerSettings();
                SetInitialMailItemHash(wrapper);
                wrapper.AddEventHandlers();
            }
            catch (System.Exception e)
            {
                EventLogger.LogError("Could not set up the wrapper of the mail item: " + e.Message + e.StackTrace);
            }
        }
    }
}
