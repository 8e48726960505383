/*
 * Checks that running the installer's Main registers the CaldeDor source in the log of the
 * installer's first EventLogInstaller and writes the initialization message there.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CaldeDorLogInstaller;
using Xunit;

namespace CaldeDorLogInstaller.Tests
{
    public class EventLogSetupTest
    {
        [Fact]
        public void MainCreatesTheSourceInTheInstallersLogAndWritesTheEntry()
        {
            // Mono reads MONO_EVENTLOG_TYPE once; the test run sets it to a temporary folder.
            string type = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Assert.StartsWith("local:", type);

            CaldeDorEventLogInstaller.Main();

            string installerLog = ((EventLogInstaller)new CaldeDorEventLogInstaller().Installers[0]).Log;
            // LogNameFromSourceName looks up on the local machine (".") which log the source is
            // registered to, so equality shows Main registered it under the installer's log.
            Assert.Equal(installerLog, EventLog.LogNameFromSourceName("CaldeDor", "."));
            using (EventLog log = new EventLog(installerLog))
            {
                Assert.Contains(log.Entries.Cast<EventLogEntry>(), e => e.Message == "CaldeDor log source has been initialized");
            }
        }
    }
}
