/*
 * Moves DLP rules between a server-supplied controller, the current user's registry and in-memory
 * lookups used while scanning. ClientToRegistryRegexController writes each regex as a
 * 'Type:Pattern' value under a generated name, plus a type-to-action map and per-action message
 * texts and titles; it fills a key completely on first creation and afterwards only adds entries
 * that are absent. RegistryToClientRegexController reads the same keys back, and it has to load
 * the actions before the regexes so that each parsed regex gets its action at load time.
 * GetRegexActionsToPerform turns the type names in FoundRegexTypes into the actions to apply, and
 * ClearFoundRexes empties that set again. The message lookups return an empty string for any
 * action that has no stored text.
 */
using Microsoft.Win32;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace OutlookAddIn1.Dlp
{
    /// <summary>
    /// Reads the DLP rules written under HKCU\Software\CaldeDor\DLP into memory and answers which
    /// action, message and title apply to the regex types a scan has found. The Get*FromRegistry
    /// methods add to the collections and never clear them.
    /// </summary>
    public class RegistryToClientRegexController
    {
        /// <summary>
        /// Regexes parsed from the ContentRegex key. Each one carries the action resolved for its
        /// type when it was read, and it does not follow later changes to RegexActions.
        /// </summary>
        public List<DlpRegex> RegistryContentDlpRegexes { get; set; } = new List<DlpRegex>();
        public List<DlpRegex> RegistryRecipientDlpRegexes { get; set; } = new List<DlpRegex>();
        /// <summary>
        /// Maps a regex type to its action. Keys keep the registry value name's spelling and the
        /// dictionary is case-sensitive, so type lookups scan and compare lowercased keys. The
        /// "DEFAULT" fallback is read through the indexer, so that key must be spelled exactly
        /// "DEFAULT".
        /// </summary>
        public Dictionary<string, DLPAction> RegexActions { get; set; } = new Dictionary<string, DLPAction>();
        /// <summary>
        /// Type names that GetRegexActionsToPerform turns into actions. Because this is a set, a
        /// type added several times still yields only one action per call.
        /// </summary>
        public HashSet<string> FoundRegexTypes { get; set; } = new HashSet<string>();
        /// <summary>
        /// Content texts keyed by action, filled from DLPMessages. Value names pass through
        /// GetAction, so any name it does not recognise is stored under LOG.
        /// </summary>
        public Dictionary<DLPAction, string> DlpMessages { get; set; } = new Dictionary<DLPAction, string>();
        /// <summary>
        /// Recipient texts keyed by action, filled from DLPRecipientMessages with the same name
        /// mapping as DlpMessages.
        /// </summary>
        public Dictionary<DLPAction, string> DlpRecipientMessages { get; set; } = new Dictionary<DLPAction, string>();
        public Dictionary<DLPAction, string> DlpMessageTitles { get; set; } = new Dictionary<DLPAction, string>();
        public Dictionary<DLPAction, string> DlpRecipientMessageTitles { get; set; } = new Dictionary<DLPAction, string>();

        /// <summary>
        /// Result list reused by GetRegexActionsToPerform. Each call clears it and returns this
        /// same instance, so a list that a caller keeps changes on the next call.
        /// </summary>
        private List<DLPAction> Actions { get; set; } = new List<DLPAction>();
        public List<string> regexTypes = new List<string>();

        public RegistryToClientRegexController() {}

        internal void GetContentRegexesFromRegistry()
        {
            // Loads RegexActions first because GetRegexTypeForRegex resolves each regex's action
            // through it. If DLPActions has no "DEFAULT" value, the indexer in GetActionForType
            // throws KeyNotFoundException on the first regex read. That exception is not caught
            // here.
            GetRegexActionsFromRegistry();
            // When the key is absent, the list stays as it was and only the log line runs.
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\ContentRegex", true))
            {
                if (dlpKey != null)
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    foreach (string regValue in valueNames)
                    {
                        // A value without a colon comes back null and is skipped. An invalid
                        // pattern makes the Regex constructor throw ArgumentException; nothing
                        // catches it here, so the remaining values of the key are not read.
                        DlpRegex newDlpRegex = GetRegexTypeForRegex(dlpKey, regValue);
                        if (newDlpRegex != null)
                        {
                            RegistryContentDlpRegexes.Add(newDlpRegex);
                        }
                    }
                }
            }
            EventLogger.LogList("Read the following Regexes for content scanning from registry: ", RegistryContentDlpRegexes);
        }

        internal void GetRecipientRegexesFromRegistry()
        {
            // Same ordering rule as for content: actions are loaded first. When both readers run
            // on one instance, this second load of DLPActions reaches a name already in
            // RegexActions. Add then throws, the catch in GetRegexActionsFromRegistry logs the
            // error, and the entries from the first load stay in use.
            GetRegexActionsFromRegistry();

            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\RecipientRegex", true))
            {
                if (dlpKey != null)
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    foreach (string regValue in valueNames)
                    {
                        // Parsed the same way as content values: 'Type:Pattern', split at the
                        // first colon, with the action fixed at this point.
                        DlpRegex newDlpRegex = GetRegexTypeForRegex(dlpKey, regValue);

                        if (newDlpRegex != null)
                        {
                            RegistryRecipientDlpRegexes.Add(newDlpRegex);
                        }
                    }
                }
            }
            EventLogger.LogList("Read the following Regexes for recipient scanning from registry: ", RegistryRecipientDlpRegexes);
        }


        /// <summary>
        /// Runs two independent passes, first the texts from DLPMessages and then the titles from
        /// DLPMessageTitles. A missing key skips only its own pass.
        /// </summary>
        internal void GetDlpMessagesFromRegistry()
        {
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPMessages", true))
            {
                if (dlpKey != null)
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    foreach (string dlpAction in valueNames)
                    {
                        // Value names are action names such as "BLOCK", as
                        // ClientToRegistryRegexController writes them with DLPAction.ToString().
                        // The value data is the text shown for that action.
                        string dlpMessage = dlpKey.GetValue(dlpAction).ToString();

                        // Lowercasing lets "BLOCK", "Block" and "block" all reach GetAction's
                        // cases. Any other name becomes LOG.
                        DLPAction action = GetAction(dlpAction.ToLower());
                        // Dictionary.Add throws ArgumentException when the action is already
                        // present. That happens when two names map to the same action, for example
                        // two unknown names that both become LOG, or on a second call on the same
                        // instance. Nothing in this method catches it.
                        DlpMessages.Add(action, dlpMessage);
                    }
                }
            }
            EventLogger.LogDictionary("Read the following Dlp content Messages from registry: ", DlpMessages);


            // Titles are read separately from the texts, so an action can have a text without a
            // title or a title without a text. The lookups then return an empty string for the
            // missing side.
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPMessageTitles", true))
            {
                if (dlpKey != null)
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    foreach (string dlpAction in valueNames)
                    {
                        string dlpTitle = dlpKey.GetValue(dlpAction).ToString();

                        DLPAction action = GetAction(dlpAction.ToLower());
                        DlpMessageTitles.Add(action, dlpTitle);
                    }
                }
            }
            EventLogger.LogDictionary("Read the following Dlp content Message titles from registry: ", DlpMessageTitles);
        }

        /// <summary>
        /// Mirrors GetDlpMessagesFromRegistry for the recipient keys. It fills DlpRecipientMessages
        /// and DlpRecipientMessageTitles with the same name-to-action mapping and the same
        /// behaviour on duplicate keys.
        /// </summary>
        internal void GetDlpRecipientMessagesFromRegistry()
        {
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPRecipientMessages", true))
            {
                if (dlpKey != null)
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    foreach (string dlpAction in valueNames)
                    {
                        string dlpMessage = dlpKey.GetValue(dlpAction).ToString();

                        DLPAction action = GetAction(dlpAction.ToLower());
                        DlpRecipientMessages.Add(action, dlpMessage);
                    }
                }
            }
            EventLogger.LogDictionary("Read the following Dlp recpient Messages from registry: ", DlpRecipientMessages);

            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPRecipientMessageTitles", true))
            {
                if (dlpKey != null)
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    foreach (string dlpAction in valueNames)
                    {
                        string dlpTitle = dlpKey.GetValue(dlpAction).ToString();

                        DLPAction action = GetAction(dlpAction.ToLower());
                        DlpRecipientMessageTitles.Add(action, dlpTitle);
                    }
                }
            }
            EventLogger.LogDictionary("Read the following Dlp recpient Message titles from registry: ", DlpRecipientMessageTitles);
        }

        /// <summary>
        /// Maps every type in FoundRegexTypes to an action, falling back to the "DEFAULT" entry,
        /// and keeps only BLOCK results when sendEncrypted is true. Example: types {"iban",
        /// "email"} with actions {DEFAULT: LOG, IBAN: BLOCK} give [BLOCK, LOG] when sending
        /// unencrypted and [BLOCK] when sending encrypted, in the set's enumeration order. Equal
        /// actions are not merged, so two WARN types yield two WARN entries.
        /// </summary>
        internal List<DLPAction> GetRegexActionsToPerform(bool sendEncrypted)
        {
            Actions.Clear();
            foreach (string foundRegexType in FoundRegexTypes)
            {
                // This indexer runs once per found type. With an empty set nothing throws;
                // otherwise a missing key spelled exactly "DEFAULT" throws KeyNotFoundException.
                DLPAction action = RegexActions["DEFAULT"];
                foreach (KeyValuePair<string, DLPAction> regexAction in RegexActions)
                {
                    // The comparison is case-insensitive, so a found type "Iban" matches a key
                    // "IBAN". The first matching key wins.
                    if (regexAction.Key.ToLower().Equals(foundRegexType.ToLower()))
                    {
                        action = regexAction.Value;
                        break;
                    }
                }


                // Only send what has to be blocked when trying to send encrypted.
                if (action == DLPAction.BLOCK || !sendEncrypted)
                {
                    Actions.Add(action);
                }
            }
            EventLogger.LogList("Retrieved DLP actions to perform: ", Actions);
            return Actions;
        }

        /// <summary>
        /// Empties FoundRegexTypes so that the next GetRegexActionsToPerform call starts from no
        /// types. The Actions list is cleared separately, inside that method.
        /// </summary>
        internal void ClearFoundRexes()
        {
            FoundRegexTypes.Clear();
        }

        /// <summary>
        /// Scans DlpMessages for the action and returns its text. When the action has no entry, the
        /// result is an empty string rather than an exception, so callers can pass any DLPAction.
        /// </summary>
        internal string GetMessageForAction(DLPAction action)
        {
            string message = "";
            foreach (KeyValuePair<DLPAction, string> dlpMessage in DlpMessages)
            {
                if (dlpMessage.Key == action)
                {
                    message = dlpMessage.Value;
                    break;
                }
            }
            EventLogger.LogDebug("Retrieved message:" + message + ". for action: " + action.ToString());
            return message;
        }

        /// <summary>
        /// Same lookup over DlpMessageTitles. An action without a stored title yields "".
        /// </summary>
        internal string GetMessageTitleForAction(DLPAction action)
        {
            string title = "";
            foreach (KeyValuePair<DLPAction, string> dlpTitle in DlpMessageTitles)
            {
                if (dlpTitle.Key == action)
                {
                    title = dlpTitle.Value;
                    break;
                }
            }
            EventLogger.LogDebug("Retrieved message title:" + title + ". for action: " + action.ToString());
            return title;
        }

        /// <summary>
        /// Looks up the recipient text from DlpRecipientMessages. An action without an entry yields
        /// "".
        /// </summary>
        internal string GetRecipientMessageForAction(DLPAction action)
        {
            string message = "";
            foreach (KeyValuePair<DLPAction, string> dlpMessage in DlpRecipientMessages)
            {
                if (dlpMessage.Key == action)
                {
                    message = dlpMessage.Value;
                    break;
                }
            }
            EventLogger.LogDebug("Retrieved recipient message:" + message + ". for action: " + action.ToString());
            return message;
        }

        /// <summary>
        /// Looks up the recipient title from DlpRecipientMessageTitles, with the same empty-string
        /// result when the action is absent.
        /// </summary>
        internal string GetRecipientMessageTitleForAction(DLPAction action)
        {
            string title = "";
            foreach (KeyValuePair<DLPAction, string> dlpTitle in DlpRecipientMessageTitles)
            {
                if (dlpTitle.Key == action)
                {
                    title = dlpTitle.Value;
                    break;
                }
            }
            EventLogger.LogDebug("Retrieved recipient message title:" + title + ". for action: " + action.ToString());
            return title;
        }


        /// <summary>
        /// Resolves a regex type by a case-insensitive match against the RegexActions keys, falling
        /// back to the "DEFAULT" action. Example: with {DEFAULT: LOG, IBAN: WARN}, the type "Iban"
        /// returns WARN and "phone" returns LOG. The DEFAULT entry is read before the loop, so it
        /// must exist even when the type itself matches.
        /// </summary>
        private DLPAction GetActionForType(string type)
        {
            DLPAction action = RegexActions["DEFAULT"];
            foreach (KeyValuePair<string, DLPAction> matchedAction in RegexActions)
            {
                if (matchedAction.Key.ToString().ToLower().Equals(type.ToString().ToLower()))
                {
                    action = matchedAction.Value;
                    break;
                }
            }

            return action;
        }

        /// <summary>
        /// Parses one registry value of the form 'Type:Pattern' into a DlpRegex. Splitting at the
        /// first colon keeps any later colons inside the pattern: "IBAN:\d{2}:x" gives the type
        /// "IBAN" and the pattern "\d{2}:x".
        /// </summary>
        private DlpRegex GetRegexTypeForRegex(RegistryKey dlpKey, string regexTypeValue)
        {
            string regexType = "DEFAULT";
            string regexWithType = dlpKey.GetValue(regexTypeValue).ToString();
            int colonIndex = regexWithType.IndexOf(":");
            // A value with no colon cannot be split into type and pattern. It is logged and
            // returned as null, and both reader loops skip null.
            if (colonIndex < 0)
            {
                EventLogger.LogError("Regex with name: " + regexTypeValue + ", has not been specified correctly in the registry. Make sure the regex is specified as 'RegexType:Regex'");
                return null;
            }
            regexType = regexWithType.Substring(0, colonIndex);
            string regex = regexWithType.Substring(colonIndex + 1);
            DLPAction action = GetActionForType(regexType);
            // The Regex is built with default options, so matching is case-sensitive unless the
            // pattern itself says otherwise.
            return new DlpRegex(new System.Text.RegularExpressions.Regex(regex), regexType, action);
        }


        // Retrieves the actions that the client has to take upon detection of dlp and puts them in RegexActions.
        private void GetRegexActionsFromRegistry()
        {
            // Exceptions from reading the key, or from Add on a name already in RegexActions, are
            // logged and swallowed. Entries added before the failure remain in the dictionary.
            try
            {
                using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPActions", true))
                {
                    if (dlpKey != null)
                    {
                        string[] valueNames = dlpKey.GetValueNames();
                        foreach (string regexType in valueNames)
                        {
                            string regexAction = dlpKey.GetValue(regexType).ToString();
                            DLPAction dlpAction = GetRegexAction(regexAction);
                            // The value name is the regex type and the data is the action name.
                            // The key keeps the registry spelling, and the lookups compare it
                            // case-insensitively.
                            RegexActions.Add(regexType, dlpAction);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Maps an already lowercased action name to a DLPAction. Any other text, including a name
        /// that is not lowercased, gives LOG.
        /// </summary>
        private DLPAction GetAction(string dlpAction)
        {
            DLPAction action = DLPAction.LOG;
            switch (dlpAction)
            {
                case "block":
                    action = DLPAction.BLOCK;
                    break;
                case "warn":
                    action = DLPAction.WARN;
                    break;
                case "log":
                    action = DLPAction.LOG;
                    break;
                case "disabled":
                    action = DLPAction.DISABLED;
                    break;
                case "encrypt":
                    action = DLPAction.ENCRYPT;
                    break;
            }
            return action;
        }

        /// <summary>
        /// Compares the text case-insensitively against each DLPAction name, so "Block" and "BLOCK"
        /// both give BLOCK. This reads back the DLPAction.ToString() data written by
        /// ClientToRegistryRegexController; text that matches no name gives LOG.
        /// </summary>
        private DLPAction GetRegexAction(string regexAction)
        {
            DLPAction action = DLPAction.LOG;
            foreach (DLPAction candidate in Enum.GetValues(typeof(DLPAction)))
            {
                if (candidate.ToString().ToLower().Equals(regexAction.ToLower()))
                {
                    action = candidate;
                }
            }
            return action;
        }

        private string GetRegexType(string regexType)
        {
            string type = "DEFAULT";
            bool found = false;
            foreach (var item in regexTypes)
            {
                if (item.ToString().ToLower().Equals(regexType.ToLower()))
                {
                    found = true;
                    type = item;
                    break;
                }
                else
                {
                    found = false;
                }
            }

            if (found)
            {
                return type;
            }
            else
            {
                return "DEFAULT";
            }
        }
    }

    /// <summary>
    /// Writes server-supplied DLP rules into HKCU\Software\CaldeDor\DLP. Each key is filled
    /// completely only when it is created. When it already exists, only missing entries are added
    /// and existing values are never overwritten.
    /// </summary>
    class ClientToRegistryRegexController
    {
        private const string REGEX = "regex";

        public ClientToRegistryRegexController()
        {
            EventLogger.LogDebug("Constructing new ClientToRegistryRegexController");
        }

        // Enters the content DLP information in the registry
        public void CreateContentDlpEntryInRegister(ServerToClientRegexController serverToClientRegexController)
        {
            EventLogger.LogDebug("Creating DLP regexes for the content of the MailItem Body");
            // Adding dlp regexes for body to registry

            List<DlpRegex> dlpRegexes = serverToClientRegexController.DlpContentRegexes;
            // Content and recipient writing use the same action dictionary, and both write it to
            // the one DLPActions key.
            Dictionary<string, DLPAction> dlpRegexTypeActionDictionary = serverToClientRegexController.DlpRegexTypeActionDictionary;
            Dictionary<DLPAction, string> dlpMessages = serverToClientRegexController.DlpContentMessages;
            Dictionary<DLPAction, string> dlpMessageTitles = serverToClientRegexController.DlpContentTitles;


            // Opened writable because the else branch adds any missing values to this key.
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\ContentRegex", true))
            {
                // A missing key is created and filled with every regex. An existing key only
                // receives regexes whose pattern text is not already stored.
                if (dlpKey == null)
                {
                    EventLogger.LogDebug("Key: CaldeDor\\DLP\\ContentRegex is missing. Creating key.");
                    // CreateSubKey under Software creates CaldeDor and DLP too, if they are
                    // absent.
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        // When Software cannot be opened, ruleKey stays null and nothing is
                        // written for this key.
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\ContentRegex");
                            EventLogger.LogDebug("Key: CaldeDor\\DLP\\ContentRegex Created.");
                        }

                        if (ruleKey != null)
                        {
                            for (int i = 0; i < dlpRegexes.Count; ++i)
                            {
                                // Each regex is stored as 'Type:Pattern' under a generated name.
                                // CreateEntry logs a failed write and returns, so one failure does
                                // not stop the loop.
                                CreateEntry(dlpRegexes[i], ruleKey, i);
                            }
                            // ruleKey is outside any using block, so it is released here.
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    // Collects the pattern part of every stored value, so presence is judged by
                    // pattern text alone. A stored "IBAN:\d+" counts as present for an incoming
                    // "ACCOUNT:\d+", and the stored type is not updated.
                    List<string> regexNames = new List<string>();
                    foreach (string regValue in dlpKey.GetValueNames())
                    {
                        string regexWithType = dlpKey.GetValue(regValue).ToString();
                        int colonIndex = regexWithType.IndexOf(":");
                        if (colonIndex < 0)
                        {
                            EventLogger.LogError("The regex: " + regValue + ", does not have the correct format. Make sure the regex is specified in this format: 'RegexType:Regex'");
                            // A malformed value ends the whole method here. The DLPActions,
                            // DLPMessages and DLPMessageTitles sections below are therefore
                            // skipped as well.
                            return;
                        }
                        string regex = regexWithType.Substring(colonIndex + 1);
                        regexNames.Add(regex);
                    }

                    List<DlpRegex> missingRegexes = new List<DlpRegex>();
                    foreach (DlpRegex reg in dlpRegexes)
                    {
                        // Regex.ToString() returns the pattern text, which is compared exactly, so
                        // "\d+" and "[0-9]+" are treated as different entries.
                        if (!regexNames.Contains(reg.Regex.ToString()))
                        {
                            missingRegexes.Add(reg);
                        }
                    }

                    for (int i = 0; i < missingRegexes.Count; ++i)
                    {
                        try
                        {
                            // Each new value gets a freshly generated name. Readers use only the
                            // value data, so a name only has to differ from the others in this
                            // key, since SetValue on an existing name replaces it.
                            dlpKey.SetValue(RandomGenerator.GenerateRegexName(), missingRegexes[i].RegexType.ToString() + ":" + missingRegexes[i].Regex.ToString());
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogError("Trying to add regex to registry: " + missingRegexes[i].Regex.ToString() + e.Message);
                        }
                    }
                }
            }
            

            // Adding action for found content Regex to registry
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPActions", true))
            {
                // Same create-or-complete pattern for the type-to-action map. The value name is
                // the type and the data is DLPAction.ToString(), which GetRegexAction reads back
                // case-insensitively.
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\DLPActions");
                        }

                        if (ruleKey != null)
                        {
                            foreach (KeyValuePair<string, DLPAction> keyPair in dlpRegexTypeActionDictionary)
                            {
                                CreateEntry(keyPair, ruleKey);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    // Collects the server types that are not yet value names in the key.
                    string[] valueNames = dlpKey.GetValueNames();
                    Dictionary<string, DLPAction> missingActions = new Dictionary<string, DLPAction>();
                    foreach (KeyValuePair<string, DLPAction> keyPair in dlpRegexTypeActionDictionary)
                    {
                        bool found = false;
                        foreach (string regkeyName in valueNames)
                        {
                            // Both sides are lowercased because registry value names ignore case.
                            // A type that already exists keeps its stored action, even when the
                            // server's action differs.
                            if (regkeyName.ToLower().Equals(keyPair.Key.ToString().ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            missingActions.Add(keyPair.Key, keyPair.Value);
                        }
                    }

                    foreach (KeyValuePair<string, DLPAction> missingAction in missingActions)
                    {
                        dlpKey.SetValue(missingAction.Key.ToString(), missingAction.Value.ToString());
                    }
                }

            }


            //////////// For content DLP messages
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPMessages", true))
            {
                // Texts are written under the action's enum name, for example BLOCK. The reader
                // lowercases that name to "block" so it reaches GetAction.
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\DLPMessages");
                        }

                        if (ruleKey != null)
                        {
                            foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessages)
                            {
                                CreateEntry(keyPair, ruleKey);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    Dictionary<DLPAction, string> missingMessages = new Dictionary<DLPAction, string>();
                    foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessages)
                    {
                        bool found = false;
                        foreach (string regkeyName in valueNames)
                        {
                            if (regkeyName.ToLower().Equals(keyPair.Key.ToString().ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            missingMessages.Add(keyPair.Key, keyPair.Value);
                        }
                    }

                    foreach (KeyValuePair<DLPAction, string> missingMessage in missingMessages)
                    {
                        // Only actions with no stored text are added. A changed server text for an
                        // action that already has one therefore does not reach the registry.
                        dlpKey.SetValue(missingMessage.Key.ToString(), missingMessage.Value);
                    }
                }

            }

            //////////// For content title messages

            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPMessageTitles", true))
            {
                // Titles follow the same rules as the texts, in their own key, and
                // GetDlpMessagesFromRegistry reads them back.
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\DLPMessageTitles");
                        }

                        if (ruleKey != null)
                        {
                            foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessageTitles)
                            {
                                CreateEntry(keyPair, ruleKey);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    Dictionary<DLPAction, string> missingMessages = new Dictionary<DLPAction, string>();
                    foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessageTitles)
                    {
                        bool found = false;
                        foreach (string regkeyName in valueNames)
                        {
                            if (regkeyName.ToLower().Equals(keyPair.Key.ToString().ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            missingMessages.Add(keyPair.Key, keyPair.Value);
                        }
                    }

                    foreach (KeyValuePair<DLPAction, string> missingMessage in missingMessages)
                    {
                        dlpKey.SetValue(missingMessage.Key.ToString(), missingMessage.Value);
                    }
                }

            }
        }

        // Enters the recipient DLP information in the registry.
        public void CreateRecipientDlpEntryInRegister(ServerToClientRegexController serverToClientRegexController)
        {
            // Adding dlp regexes for recipients to registry

            List<DlpRegex> dlpRegexes = serverToClientRegexController.DlpRecipientRegexes;
            // Same action dictionary as the content writer. If that writer has already run,
            // DLPActions exists with every type present, so the actions section below writes
            // nothing new.
            Dictionary<string, DLPAction> dlpRegexTypeActionDictionary = serverToClientRegexController.DlpRegexTypeActionDictionary;
            Dictionary<DLPAction, string> dlpMessages = serverToClientRegexController.DlpRecipientMessages;
            Dictionary<DLPAction, string> dlpMessageTitles = serverToClientRegexController.DlpRecipientTitles;

            // Same create-or-complete logic as for the content regexes, applied to RecipientRegex.
            // Presence is checked only against patterns stored in this key, not against
            // ContentRegex.
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\RecipientRegex", true))
            {
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\RecipientRegex");
                        }

                        if (ruleKey != null)
                        {
                            for (int i = 0; i < dlpRegexes.Count; ++i)
                            {
                                CreateEntry(dlpRegexes[i], ruleKey, i);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    List<string> regexNames = new List<string>();
                    List<DlpRegex> missingRegexes = new List<DlpRegex>();
                    foreach (string regValue in dlpKey.GetValueNames())
                    {
                        string regexWithType = dlpKey.GetValue(regValue).ToString();
                        int colonIndex = regexWithType.IndexOf(":");
                        if (colonIndex < 0)
                        {
                            EventLogger.LogError("The regex: " + regValue + ", does not have the correct format. Make sure the regex is specified in this format: 'RegexType:Regex'");
                            // As for content, one malformed value returns from the method and
                            // skips the actions, messages and titles sections.
                            return;
                        }
                        string regex = regexWithType.Substring(colonIndex + 1);
                        regexNames.Add(regex);
                    }

                    foreach (DlpRegex reg in dlpRegexes)
                    {
                        if (!regexNames.Contains(reg.Regex.ToString()))
                        {
                            missingRegexes.Add(reg);
                        }
                    }
                   
                    // Each failed write is logged, and the loop continues with the next regex.
                    foreach (DlpRegex reg in missingRegexes)
                    {
                        try
                        {
                            dlpKey.SetValue(RandomGenerator.GenerateRegexName(), reg.RegexType.ToString() + ":" + reg.Regex.ToString());
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogError("Trying to add regex to registry: " + reg.Regex.ToString() + e.Message);
                        }
                    }
                }
            }


            // Adding action for found recipient Regex to registry
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPActions", true))
            {
                // Shares the DLPActions key with content writing. Types already stored keep their
                // action.
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\DLPActions");
                        }

                        if (ruleKey != null)
                        {
                            foreach (KeyValuePair<string, DLPAction> keyPair in dlpRegexTypeActionDictionary)
                            {
                                CreateEntry(keyPair, ruleKey);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    Dictionary<string, DLPAction> missingActions = new Dictionary<string, DLPAction>();
                    foreach (KeyValuePair<string, DLPAction> keyPair in dlpRegexTypeActionDictionary)
                    {
                        bool found = false;
                        foreach (string regkeyName in valueNames)
                        {
                            if (regkeyName.ToLower().Equals(keyPair.Key.ToString().ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            missingActions.Add(keyPair.Key, keyPair.Value);
                        }
                    }

                    foreach (KeyValuePair<string, DLPAction> missingAction in missingActions)
                    {
                        dlpKey.SetValue(missingAction.Key.ToString(), missingAction.Value.ToString());
                    }
                }

            }

            //// For recipient messages
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPRecipientMessages", true))
            {
                // Recipient texts use their own key, which GetDlpRecipientMessagesFromRegistry
                // reads back under the same enum-name convention.
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\DLPRecipientMessages");
                        }

                        if (ruleKey != null)
                        {
                            foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessages)
                            {
                                CreateEntry(keyPair, ruleKey);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    Dictionary<DLPAction, string> missingMessages = new Dictionary<DLPAction, string>();
                    foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessages)
                    {
                        bool found = false;
                        foreach (string regkeyName in valueNames)
                        {
                            if (regkeyName.ToLower().Equals(keyPair.Key.ToString().ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            missingMessages.Add(keyPair.Key, keyPair.Value);
                        }
                    }

                    foreach (KeyValuePair<DLPAction, string> missingMessage in missingMessages)
                    {
                        dlpKey.SetValue(missingMessage.Key.ToString(), missingMessage.Value);
                    }
                }

            }


            //// For recipient message titles
            using (RegistryKey dlpKey = Registry.CurrentUser.OpenSubKey(@"Software\CaldeDor\DLP\DLPRecipientMessageTitles", true))
            {
                // Recipient titles are stored apart from recipient texts, so either one may be
                // present without the other.
                if (dlpKey == null)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(@"Software\", true))
                    {
                        EventLogger.LogInfo("Checking for key: " + parentKey);
                        RegistryKey ruleKey = null;
                        if (parentKey != null)
                        {
                            ruleKey = parentKey.CreateSubKey(@"CaldeDor\DLP\DLPRecipientMessageTitles");
                        }

                        if (ruleKey != null)
                        {
                            foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessageTitles)
                            {
                                CreateEntry(keyPair, ruleKey);
                            }
                            ruleKey.Dispose();
                        }
                    }
                }
                else
                {
                    string[] valueNames = dlpKey.GetValueNames();
                    Dictionary<DLPAction, string> missingMessages = new Dictionary<DLPAction, string>();
                    foreach (KeyValuePair<DLPAction, string> keyPair in dlpMessageTitles)
                    {
                        bool found = false;
                        foreach (string regkeyName in valueNames)
                        {
                            if (regkeyName.ToLower().Equals(keyPair.Key.ToString().ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            missingMessages.Add(keyPair.Key, keyPair.Value);
                        }
                    }

                    foreach (KeyValuePair<DLPAction, string> missingMessage in missingMessages)
                    {
                        dlpKey.SetValue(missingMessage.Key.ToString(), missingMessage.Value);
                    }
                }

            }
        }

        /// <summary>
        /// Writes one regex as 'Type:Pattern' under a generated name. Any exception from naming or
        /// from SetValue is logged and swallowed, so one bad entry does not stop the caller's loop.
        /// </summary>
        private void CreateEntry(DlpRegex reg, RegistryKey key, int index)
        {
            EventLogger.LogDebug("Creating entry in Key: " + key.ToString());
            string name = "";
            string value = "";
            try
            {
                name = RandomGenerator.GenerateRegexName();
                value = reg.RegexType.ToString() + ":" + reg.Regex.ToString();
                key.SetValue(name, value);
                EventLogger.LogDebug("Creating entry in Key: " + key.ToString() + ". Name: " + name + ", Value: " + reg.Regex.ToString());
            }
            catch (Exception e)
            {
                EventLogger.LogError("Trying to add regex to registry: " + reg.Regex.ToString() + e.Message);
            }
        }

        /// <summary>
        /// Writes one type-to-action pair, with the type as the value name and the action's enum
        /// name as the data, for example "IBAN" = "BLOCK". Failures are logged, not thrown.
        /// </summary>
        private void CreateEntry(KeyValuePair<string, DLPAction> entry, RegistryKey key)
        {

            try
            {
                key.SetValue(entry.Key.ToString(), entry.Value.ToString());
                EventLogger.LogDebug("Creating entry in Key: " + key.ToString() + ". Name: " + entry.Key.ToString() + ", Value: " + entry.Value.ToString());
            }
            catch (Exception e)
            {
                EventLogger.LogError("Trying to add regexType and Action to registry: " + entry.Key.ToString() + e.Message);
            }
        }

        /// <summary>
        /// Writes one action's text under the action's enum name, for example "WARN" holding the
        /// warning text. SetValue replaces any value with that name, and failures are logged rather
        /// than thrown.
        /// </summary>
        private void CreateEntry(KeyValuePair<DLPAction, string> entry, RegistryKey key)
        {

            try
            {
                key.SetValue(entry.Key.ToString(), entry.Value.ToString());
                EventLogger.LogDebug("Creating entry in Key: " + key.ToString() + ". Name: " + entry.Key.ToString() + ", Value: " + entry.Value.ToString());
            }
            catch (Exception e)
            {
                EventLogger.LogError("Trying to add dlp message to registry: " + entry.Value.ToString() + e.Message);
            }
        }
    }
}
