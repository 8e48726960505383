using System;
using System.Configuration.Install;
using System.Diagnostics;

namespace CaldeDorLogInstaller
{
    // This class installs the custom event log for CaldeDor.

    public class CaldeDorEventLogInstaller : Installer
    {
        private EventLogInstaller myEventLogInstaller;

        public CaldeDorEventLogInstaller()
        {
            // Create Event Log installer
            myEventLogInstaller = new EventLogInstaller();

            // Set the custom log's attributes
            myEventLogInstaller.Source = "CaldeDor";
            // The source is bound to its own "CaldeDor" log here, so installer-based setup writes
            // entries there rather than to Application.
            myEventLogInstaller.Log = "CaldeDor";

            // Add the Event Log installer to the installation
            Installers.Add(myEventLogInstaller);
        }

        // Ensures the event source exists and writes an initialization entry
        public static void Main()
        {
            // Constructing the installer only configures it and registers nothing; the source
            // check below does the actual work.
            CaldeDorEventLogInstaller installer = new CaldeDorEventLogInstaller();
            WriteEventLogEntry("CaldeDor log source has been initialized");
        }

        private static void WriteEventLogEntry(string message)
        {
            EventLog myLog = new EventLog();

            // Check if the event source exists, create it if it doesn't
            if (!EventLog.SourceExists("CaldeDor"))
            {
                // A source created here goes to the Application log, not the CaldeDor log used by
                // the installer.
                EventLog.CreateEventSource("CaldeDor", "Application");
            }

            myLog.Source = "CaldeDor";

            // Only write failures are swallowed; errors from the source check or creation
            // propagate.
            try
            {
                myLog.WriteEntry(message, EventLogEntryType.Information);
            }
            catch (Exception)
            {
                // Ignore errors during install
            }

            myLog.Close();
        }
    }
}
