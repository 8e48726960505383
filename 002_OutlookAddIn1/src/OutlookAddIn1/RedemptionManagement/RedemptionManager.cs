using OutlookAddIn1.ApplicationManagement;
using OutlookAddIn1.Utilities;
using Redemption;
using System;
using System.IO;

namespace OutlookAddIn1.RedemptionManagement
{
    /// <summary>
    /// Loads Redemption and keeps one RDOSession on Outlook's own MAPI session, used to file
    /// copies of mails that the server sends.
    /// </summary>
    public class RedemptionManager
    {
        private static readonly RedemptionManager instance = new RedemptionManager();

        public static RedemptionManager Instance
        {
            get
            {
                return instance;
            }
        }

        public RDOSession session { get; private set; }

        /// <summary>
        /// True only after Initialize has made the session; callers fall back to plain Outlook
        /// sending otherwise.
        /// </summary>
        public bool RedemptionInitialized { get; private set; }

        private RedemptionManager()
        {
        }

        /// <summary>
        /// Creates the session through RedemptionLoader from the Redemption DLLs next to the
        /// add-in and hands it Outlook's MAPI session. Call it on Outlook's thread after
        /// ApplicationManager holds the Application; a second call does nothing once it has
        /// succeeded, and a failure is logged and leaves Redemption off.
        /// </summary>
        public void Initialize()
        {
            if (RedemptionInitialized)
            {
                return;
            }

            try
            {
                string folder = Path.GetDirectoryName(new Uri(typeof(RedemptionManager).Assembly.CodeBase).LocalPath);
                RedemptionLoader.DllLocation64Bit = Path.Combine(folder, "Redemption64.dll");
                RedemptionLoader.DllLocation32Bit = Path.Combine(folder, "Redemption.dll");
                RDOSession rdoSession = RedemptionLoader.new_RDOSession();
                rdoSession.MAPIOBJECT = ApplicationManager.Instance.Application.Session.MAPIOBJECT;
                session = rdoSession;
                RedemptionInitialized = true;
                EventLogger.LogInfo("Redemption has been initialized.");
            }
            catch (Exception e)
            {
                EventLogger.LogError("Redemption could not be initialized: " + e.Message + e.StackTrace);
            }
        }
    }
}
