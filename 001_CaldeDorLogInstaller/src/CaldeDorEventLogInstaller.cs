using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace CaldeDorLogInstaller
{
    // This class installs the custom event log for CaldeDor.

    [RunInstaller(true)]
    public class CaldeDorEventLogInstaller : Installer
    {
        private EventLogInstaller myEventLogInstaller;

        public CaldeDorEventLogInstaller()
        {
            // Create Event Log installer
            myEventLogInstaller = new EventLogInstaller();

            // Set the custom log's attributes
            myEventLogInstaller.Source = "CaldeDor";
            // The source is bound to its own "CaldeDor" log.
            myEventLogInstaller.Log = "CaldeDor";

            // Add the Event Log installer to the installation
            Installers.Add(myEventLogInstaller);
        }

        // Ensures the event source exists and writes an initialization entry
        public static void Main()
        {
            // Constructing the installer only configures it; the source check below creates the source.
            CaldeDorEventLogInstaller installer = new CaldeDorEventLogInstaller();
            WriteEventLogEntry("CaldeDor log source has been initialized");
        }

        private static void WriteEventLogEntry(string message)
        {
            EventLog myLog = new EventLog();

            // Check if the event source exists, create it if it doesn't
            if (!EventLog.SourceExists("CaldeDor"))
            {
                // Created in the same CaldeDor log that the installer declares.
                EventLog.CreateEventSource("CaldeDor", "CaldeDor");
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
