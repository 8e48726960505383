/*
 * Checks a mail's recipients against the recipient rules read from the registry and records each
 * matching SMTP address with the first rule it matched. RecipientOccurrences is keyed by address.
 * It persists between calls, together with the controller's FoundRegexTypes, so DlpRegistry clears
 * both before each MatchRecipientContent. GetFoundWordsForAction then groups the matched addresses
 * by the action their rule calls for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OutlookAddIn1.Regex;
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Dlp
{
    public class RecipientRegexMatcher
    {
        private Dictionary<string, RegexMatch> RecipientOccurrences { get; set; } = new Dictionary<string, RegexMatch>();
        
        public RegistryToClientRegexController RegexController { get; set; }
        
        /// <summary>
        /// Reads the recipient rules and messages from the registry, so it must be built after they
        /// are written; DlpRegistry does both under one lock.
        /// </summary>
        public RecipientRegexMatcher()
        {
            EventLogger.LogDebug("Constructed new RecipientRegexMatcher", "");
            RegexController = new RegistryToClientRegexController();
            RegexController.GetRecipientRegexesFromRegistry();
            RegexController.GetDlpRecipientMessagesFromRegistry();
        }

        /// <summary>
        /// Addresses are collected before matching. The rules are matched against lower-case
        /// addresses, ignoring case.
        /// </summary>
        internal void MatchRecipientContent(MailItem mail)
        {
            List<string> recipients = new List<string>();
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mail.Recipients)
            {
                string smtpAddress = MailUtil.GetRecipientSMTPAddress(recipient);
                recipients.Add(smtpAddress);
            }
            // Each address stops at the first rule that matches, so rule order decides which
            // action it carries.
            foreach (string recipient in recipients)
            {
                foreach (DlpRegex regex in RegexController.RegistryRecipientDlpRegexes)
                {
                    // A new Regex is built from the pattern text for each recipient and rule.
                    // Options set on the stored Regex, such as flags, are lost here; case is
                    // ignored, and the pattern is not lower-cased, so an escape such as \S keeps
                    // its meaning.
                    var match = new System.Text.RegularExpressions.Regex(regex.Regex.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase).Match(recipient.ToLower());
                    if (match.Success)
                    {
                        // Dictionary.Add throws on a key already present. This check, which
                        // ignores case, skips an address listed twice and one that differs only in
                        // case.
                        if (RecipientOccurrencesContains(recipient))
                        {
                            break;
                        }
                        RegexMatch newMatch = new RegexMatch(recipient, regex);
                        RecipientOccurrences.Add(recipient, newMatch);
                        RegexController.FoundRegexTypes.Add(regex.RegexType);
                        break;
                    }
                }
            }
            EventLogger.LogDictionary("Found the following recipients, which match regexes.", RecipientOccurrences);
        }
        internal Dictionary<string, RegexMatch> GetRecipientOccurences()
        {
            return RecipientOccurrences;
        }

        /// <summary>
        /// Collects each distinct address, compared without case, whose rule carries the given
        /// action.
        /// </summary>
        internal Dictionary<string, DlpRegex> GetFoundWordsForAction(DLPAction action)
        {
            Dictionary<string, DlpRegex> foundWords = new Dictionary<string, DlpRegex>();
            foreach (var item in RecipientOccurrences)
            {
                if (item.Value.dlpRegex.DlpAction == action)
                {
                    if (!DictionaryContains(item.Value.word, foundWords))
                    {
                        foundWords.Add(item.Value.word, item.Value.dlpRegex);
                    }
                }
            }
            return foundWords;
        }

        internal void ClearFoundRecipientOccurrences()
        {
            RecipientOccurrences.Clear();
        }

        /// <summary>
        /// Lists distinct addresses, compared with case.
        /// </summary>
        internal List<string> GetAllFoundWords()
        {
            List<string> words = new List<string>();
            foreach (var item in RecipientOccurrences)
            {
                if (!words.Contains(item.Value.word))
                {
                    words.Add(item.Value.word);
                }
            }
            return words;
        }
        /// <summary>
        /// Scans every key, because the dictionary itself compares keys with case.
        /// </summary>
        private bool DictionaryContains(string word, Dictionary<string, DlpRegex> dictionary)
        {
            bool result = false;
            foreach (var item in dictionary)
            {
                if (item.Key.ToLower().Equals(word.ToLower()))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        private bool RecipientOccurrencesContains(string word)
        {
            bool result = false;
            foreach (var item in RecipientOccurrences)
            {
                if (item.Value.word.ToLower().Equals(word.ToLower()))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
