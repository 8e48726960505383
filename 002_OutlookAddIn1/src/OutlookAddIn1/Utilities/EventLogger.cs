using OutlookAddIn1.Dlp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace OutlookAddIn1.Utilities
{
    /// <summary>
    /// Writes to the event log under the source "CaldeDor" (the log that CaldeDorLogInstaller
    /// sets up). The optional transferId tags the entries of one transfer. Debug entries are
    /// written only when the DebugMode setting is on. Logging never throws: it is called from
    /// catch blocks and worker threads.
    /// </summary>
    public static class EventLogger
    {
        private const string SOURCE = "CaldeDor";
        private const string LOG = "CaldeDor";
        // An event log entry holds at most 31839 characters.
        private const int MAX_LENGTH = 31000;

        private static readonly object writeLock = new object();
        private static bool sourceChecked = false;

        public static void LogDebug(string message, string transferId = "")
        {
            if (IsDebugMode())
            {
                Write("DEBUG: " + message, transferId, EventLogEntryType.Information);
            }
        }

        public static void LogInfo(string message, string transferId = "")
        {
            Write(message, transferId, EventLogEntryType.Information);
        }

        public static void LogError(string message, string transferId = "")
        {
            Write(message, transferId, EventLogEntryType.Error);
        }

        /// <summary>
        /// A debug entry with the message followed by the items.
        /// </summary>
        public static void LogList<T>(string message, IEnumerable<T> list)
        {
            if (IsDebugMode())
            {
                LogDebug(message + " [" + (list == null ? "" : string.Join(", ", list.Select(item => Describe(item)))) + "]");
            }
        }

        /// <summary>
        /// A debug entry with the message followed by the pairs as key: value.
        /// </summary>
        public static void LogDictionary<TKey, TValue>(string message, IDictionary<TKey, TValue> dictionary)
        {
            if (IsDebugMode())
            {
                LogDebug(message + Describe(dictionary));
            }
        }

        /// <summary>
        /// An information entry with the DLP findings (word, rule type and action). It is written
        /// whatever the debug setting, as it records what a DLP rule caught.
        /// </summary>
        internal static void LogDlpDictionary<TKey>(string message, Dictionary<TKey, OutlookAddIn1.Regex.RegexMatch> occurrences)
        {
            LogInfo(message + Describe(occurrences));
        }

        private static string Describe<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return " {" + (dictionary == null ? "" : string.Join(", ", dictionary.Select(pair => pair.Key + ": " + Describe(pair.Value)))) + "}";
        }

        private static string Describe(object item)
        {
            switch (item)
            {
                case OutlookAddIn1.Regex.RegexMatch match:
                    return match.word + " (" + Describe(match.dlpRegex) + ")";
                case DlpRegex regex:
                    return regex.RegexType + " " + regex.DlpAction;
                case KeyValuePair<string, DlpRegex> pair:
                    return pair.Key + ": " + Describe(pair.Value);
                default:
                    return item?.ToString();
            }
        }

        private static bool IsDebugMode()
        {
            try
            {
                return Config.Instance.DebugMode;
            }
            catch (Exception)
            {
                // Config is still being read (it logs while it reads) or could not be built.
                return false;
            }
        }

        private static void Write(string message, string transferId, EventLogEntryType type)
        {
            try
            {
                if (!string.IsNullOrEmpty(transferId))
                {
                    message = "[" + transferId + "] " + message;
                }
                if (message.Length > MAX_LENGTH)
                {
                    message = message.Substring(0, MAX_LENGTH);
                }
                lock (writeLock)
                {
                    EnsureSource();
                    EventLog.WriteEntry(SOURCE, message, type);
                }
            }
            catch (Exception)
            {
                // Nothing else to tell it to.
            }
        }

        /// <summary>
        /// The installer normally makes the source; if it is missing, it is made in the CaldeDor
        /// log when the rights allow it (otherwise WriteEntry puts it in the Application log).
        /// </summary>
        private static void EnsureSource()
        {
            if (sourceChecked)
            {
                return;
            }
            sourceChecked = true;
            try
            {
                if (!EventLog.SourceExists(SOURCE))
                {
                    EventLog.CreateEventSource(SOURCE, LOG);
                }
            }
            catch (Exception)
            {
                // No right to search or make sources; WriteEntry below still tries.
            }
        }
    }
}
