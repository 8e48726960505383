/*
 * Loads the DLP rules on background threads and, when a mail is sent, checks its content and
 * recipients against them and applies the chosen action. CheckDlpSettings starts one load thread
 * per enabled check. Each thread gathers rules and texts, writes them to the registry under a
 * shared lock, and then builds its matcher from the registry. DlpCheckActions joins these threads
 * before use, runs the content check and then the recipient check, and returns true when sending
 * should stop or false to let it go on. The matchers are static and shared by every check.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using OutlookAddIn1.Regex;
using Microsoft.Office.Tools.Outlook;
using System.Threading;
using System.Globalization;
using OutlookAddIn1.Mail;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.View.DLPErrorDialogs;
using System.Windows.Forms;
using OutlookAddIn1.Settings;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Properties;

namespace OutlookAddIn1.Dlp
{
    public class DlpRegistry
    {
        /// <summary>
        /// This stays null until the background content load finishes; a send before then waits
        /// for the load thread.
        /// </summary>
        private static ContentRegexMatcher contentMatcher = null;
        /// <summary>
        /// Built by CreateDlpRecipientRegistry on its own thread, like contentMatcher;
        /// DlpCheckActions joins that thread before using it.
        /// </summary>
        private static RecipientRegexMatcher recipientMatcher = null;
        /// <summary>
        /// Kept so DlpCheckActions can wait on them; each stays null unless CheckDlpSettings
        /// started it.
        /// </summary>
        private static Thread ContentDlpFilterThread = null;
        private static Thread RecipientDlpFilterThread = null;
        /// <summary>
        /// The content and recipient loads write and read the same keys (DLPActions, Software) on
        /// their own threads. Under Mono's registry, closing a key also closes every other handle
        /// open on that path, so the two take turns.
        /// </summary>
        private static readonly object registryLock = new object();
        /// <summary>
        /// Each enabled check gets its own thread, so the two loads run alongside each other and
        /// the caller does not wait. Each log line follows Start, so it is written before loading
        /// has finished.
        /// </summary>
        public static void CheckDlpSettings()
        {
            if (SettingValueManager<bool>.GetValue(PluginSettings.Instance.DlpContentEnabled, Config.Instance.DlpContentEnabled))
            {
                ContentDlpFilterThread = new Thread(new ThreadStart(CreateDlpContentRegistry));
                ContentDlpFilterThread.Start();
                EventLogger.LogInfo("DLP - content regexes have been initialized successfully.", "");
            }
            if (SettingValueManager<bool>.GetValue(PluginSettings.Instance.DlpRecipientEnabled, Config.Instance.DlpRecipientEnabled))
            {
                RecipientDlpFilterThread = new Thread(new ThreadStart(CreateDlpRecipientRegistry));
                RecipientDlpFilterThread.Start();
                EventLogger.LogInfo("DLP - Recipient regexes have been initialized successfully.", "");
            }
        }
        /// <summary>
        /// Fetching rules and texts happens outside the lock; only the registry write and the
        /// matcher build, which reads the same keys, run one at a time. The matcher must be built
        /// after CreateContentDlpEntryInRegister, because its constructor reads what was just
        /// written.
        /// </summary>
        public static void CreateDlpContentRegistry()
        {
            // New threads do not take the UI culture, so it is set here so that messages loaded on
            // this thread use the configured language, when one is set.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(Config.Instance.Language ?? CultureInfo.CurrentCulture.Name);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Config.Instance.Language ?? CultureInfo.CurrentUICulture.Name);

            ServerToClientRegexController serverToClientDLP = new ServerToClientRegexController();
            serverToClientDLP.GetRegexActions();
            serverToClientDLP.AddContentRegexes();
            serverToClientDLP.AddDLPContentText();

            lock (registryLock)
            {
                ClientToRegistryRegexController clientToRegistryDLP = new ClientToRegistryRegexController();
                clientToRegistryDLP.CreateContentDlpEntryInRegister(serverToClientDLP);
                contentMatcher = new ContentRegexMatcher();
            }
        }
        /// <summary>
        /// Follows the same sequence as the content load, for recipient rules and texts.
        /// </summary>
        private static void CreateDlpRecipientRegistry()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(Config.Instance.Language ?? CultureInfo.CurrentCulture.Name);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Config.Instance.Language ?? CultureInfo.CurrentUICulture.Name);

            ServerToClientRegexController serverToClientDLP = new ServerToClientRegexController();
            serverToClientDLP.GetRegexActions();
            serverToClientDLP.GetDLPRecipientText();
            serverToClientDLP.AddRecipientRegexes();

            lock (registryLock)
            {
                ClientToRegistryRegexController clientToRegistryDLP = new ClientToRegistryRegexController();
                clientToRegistryDLP.CreateRecipientDlpEntryInRegister(serverToClientDLP);

                recipientMatcher = new RecipientRegexMatcher();
            }
        }

        /// <summary>
        /// Returns true when the send must stop: the user cancelled a warning or encryption prompt,
        /// or a block was shown. Every stopping path resets BusySending. An item that is already
        /// sent returns false at once. The content check runs fully before the recipient check, and
        /// a content step that does not stop the send falls through to it.
        /// </summary>
        public static bool DlpCheckActions(CaldeDorMailItem fMailItem)
        {
            if (fMailItem.Sent)
            {
                return false;
            }
            if (SettingValueManager<bool>.GetValue(PluginSettings.Instance.DlpContentEnabled, Config.Instance.DlpContentEnabled))
            {
                // Waits for the load thread so that contentMatcher is built before use; a null
                // thread is skipped.
                ContentDlpFilterThread?.Join();
                // Found types and positions persist in the static matcher between sends, so both
                // are cleared before matching.
                contentMatcher.RegexController.ClearFoundRexes();
                contentMatcher.ClearFoundOccurrences();
                var contentEditor = new ContentEditor();
                // The untouched HTML is saved before any coloring, so every dialog path can put it
                // back.
                contentEditor.SetOriginalHtml(fMailItem.MailItem.HTMLBody);
                contentMatcher.MatchMessageContent(fMailItem.MailItem);
                Dictionary<int, RegexMatch> regexOccurrences = contentMatcher.GetOccurences();
                if (regexOccurrences.Count != 0)
                {
                    // Passes whether encryption is already chosen for this mail; the returned list
                    // holds the actions the matched rules call for.
                    List<DLPAction> actions = contentMatcher.RegexController.GetRegexActionsToPerform(fMailItem.MailActionManager.MailActions.Contains(MailAction.ENCRYPT));
                    if (actions.Count > 0)
                    {
                        // Sorting orders the actions by the DLPAction enum's underlying values, so
                        // only the action with the lowest value is handled, once, for all matches.
                        actions.Sort();
                        DLPAction action = actions[0];
                        switch (action)
                        {
                            case DLPAction.DISABLED:
                                break;
                            case DLPAction.WARN:
                                // Colors the matched positions in the mail's HTML while the dialog
                                // is open; the saved HTML is restored right after it closes,
                                // whatever the user chose.
                                contentEditor.ColorMailContent(fMailItem.MailItem, regexOccurrences, DLPAction.WARN);
                                string warnMessage = contentMatcher.RegexController.GetMessageForAction(DLPAction.WARN);
                                string messageTitleWarn = contentMatcher.RegexController.GetMessageTitleForAction(DLPAction.WARN);
                                Dictionary<string, DlpRegex> foundWordsWarn = contentMatcher.GetFoundWordsForAction(DLPAction.WARN);
                                using (DlpWarnActionDialog dialog = new DlpWarnActionDialog(messageTitleWarn, warnMessage, foundWordsWarn))
                                {
                                    dialog.DialogShow();
                                    fMailItem.MailItem.HTMLBody = contentEditor.GetOriginalHtml();
                                    if (dialog.DialogResult == DialogResult.OK)
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPContentWarnContinue, regexOccurrences);
                                        // break leaves the switch, so the send goes on to the
                                        // recipient check.
                                        break;
                                    }
                                    else
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPContentWarnReturn, regexOccurrences);
                                        fMailItem.BusySending = false;
                                        return true;
                                    }
                                }
                            case DLPAction.LOG:
                                EventLogger.LogDlpDictionary(Text.DLPContentLog, regexOccurrences);
                                break;
                            case DLPAction.ENCRYPT:
                                contentEditor.ColorMailContent(fMailItem.MailItem, regexOccurrences, DLPAction.ENCRYPT);
                                string encryptMessage = contentMatcher.RegexController.GetMessageForAction(DLPAction.ENCRYPT);
                                string messageTitleEncrypt = contentMatcher.RegexController.GetMessageTitleForAction(DLPAction.ENCRYPT);
                                Dictionary<string, DlpRegex> foundWordsEncrypt = contentMatcher.GetFoundWordsForAction(DLPAction.ENCRYPT);
                                using (DlpEncryptActionDialog dialog = new DlpEncryptActionDialog(messageTitleEncrypt, encryptMessage, foundWordsEncrypt))
                                {
                                    dialog.DialogShow();
                                    fMailItem.MailItem.HTMLBody = contentEditor.GetOriginalHtml();
                                    if (dialog.DialogResult == DialogResult.OK)
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPContentEncryptContinue, regexOccurrences);
                                        // Marks the mail for encryption; the recipient check below
                                        // then finds ENCRYPT in MailActions when it asks for its
                                        // actions.
                                        fMailItem.MailActionManager.AddMailAction(MailAction.ENCRYPT);
                                        break;
                                    } 
                                    else
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPContentEncryptReturn, regexOccurrences);
                                        fMailItem.BusySending = false;
                                        return true;
                                    }    
                                }
                            case DLPAction.BLOCK:
                                // No choice is read from this dialog: a block always restores the
                                // HTML, logs and stops the send.
                                contentEditor.ColorMailContent(fMailItem.MailItem, regexOccurrences, DLPAction.BLOCK);
                                string blockMessage = contentMatcher.RegexController.GetMessageForAction(DLPAction.BLOCK);
                                string messageTitleBlock = contentMatcher.RegexController.GetMessageTitleForAction(DLPAction.BLOCK);
                                Dictionary<string, DlpRegex> foundWords = contentMatcher.GetFoundWordsForAction(DLPAction.BLOCK);
                                using (DlpBlockActionDialog dialog = new DlpBlockActionDialog(messageTitleBlock, blockMessage, foundWords))
                                {
                                    dialog.DialogShow();
                                }
                                fMailItem.MailItem.HTMLBody = contentEditor.GetOriginalHtml();
                                EventLogger.LogDlpDictionary(Text.DLPContentBlockedReturn, regexOccurrences);
                                fMailItem.BusySending = false;
                                return true;
                            default:
                                break;
                        }
                    }
                }
            }
            if (SettingValueManager<bool>.GetValue(PluginSettings.Instance.DlpRecipientEnabled, Config.Instance.DlpRecipientEnabled))
            {
                // Follows the same clear, match and handle order as the content check, but
                // recipients are not colored, so no HTML is saved or restored.
                RecipientDlpFilterThread?.Join();
                recipientMatcher.RegexController.ClearFoundRexes();
                recipientMatcher.ClearFoundRecipientOccurrences();
                recipientMatcher.MatchRecipientContent(fMailItem.MailItem);

                Dictionary<string, RegexMatch> recipientOccurrences = recipientMatcher.GetRecipientOccurences();
                if (recipientOccurrences.Count != 0)
                {
                    List<DLPAction> actions = recipientMatcher.RegexController.GetRegexActionsToPerform(fMailItem.MailActionManager.MailActions.Contains(MailAction.ENCRYPT));
                    if (actions.Count > 0)
                    {
                        actions.Sort();
                        DLPAction action = actions[0];
                        switch (action)
                        {
                            case DLPAction.DISABLED:
                                break;
                            case DLPAction.WARN:
                                string warnMessage = recipientMatcher.RegexController.GetRecipientMessageForAction(DLPAction.WARN);
                                string messageTitleWarn = recipientMatcher.RegexController.GetRecipientMessageTitleForAction(DLPAction.WARN);
                                using (DlpRecipientWarnActionDialog dialog = new DlpRecipientWarnActionDialog(messageTitleWarn, warnMessage, recipientMatcher.GetFoundWordsForAction(DLPAction.WARN)))
                                {
                                    dialog.DialogShow();
                                    if (dialog.DialogResult == DialogResult.OK)
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPRecipientWarnContinue, recipientOccurrences);
                                        break;
                                    } 
                                    else
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPRecipientWarnReturn, recipientOccurrences);
                                        fMailItem.BusySending = false;
                                        return true;
                                    }
                                        
                                }   
                            case DLPAction.ENCRYPT:
                                string encryptMessage = recipientMatcher.RegexController.GetRecipientMessageForAction(DLPAction.ENCRYPT);
                                string messageTitleEncrypt = recipientMatcher.RegexController.GetRecipientMessageTitleForAction(DLPAction.ENCRYPT);
                                using (DlpRecipientEncryptActionDialog dialog = new DlpRecipientEncryptActionDialog(messageTitleEncrypt, encryptMessage, recipientMatcher.GetFoundWordsForAction(DLPAction.ENCRYPT)))
                                {
                                    dialog.DialogShow();

                                    if (dialog.DialogResult == DialogResult.OK)
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPRecipientEncryptContinue, recipientOccurrences);
                                        fMailItem.MailActionManager.AddMailAction(MailAction.ENCRYPT);
                                        break;
                                    }
                                    else
                                    {
                                        EventLogger.LogDlpDictionary(Text.DLPRecipientEncryptReturn, recipientOccurrences);
                                        fMailItem.BusySending = false;
                                        return true;
                                    }
                                }
                                
                            // Returns inside the using block, so the dialog is disposed on the way
                            // out.
                            case DLPAction.BLOCK:
                                string blockMessage = recipientMatcher.RegexController.GetRecipientMessageForAction(DLPAction.BLOCK);
                                using (DlpRecipientBlockActionDialog dialog = new DlpRecipientBlockActionDialog(recipientMatcher.RegexController.GetRecipientMessageTitleForAction(DLPAction.BLOCK), blockMessage, recipientMatcher.GetFoundWordsForAction(DLPAction.BLOCK)))
                                {
                                    dialog.DialogShow();
                                    fMailItem.BusySending = false;
                                    return true;
                                }

                            case DLPAction.LOG:
                                EventLogger.LogDlpDictionary(Text.DLPRecipientLog, recipientOccurrences);
                                break;
                        }
                    }
                }
            }
            // Reached when no check stopped the send, including when nothing matched or the action
            // was DISABLED or LOG.
            return false;
        }
    }
}
