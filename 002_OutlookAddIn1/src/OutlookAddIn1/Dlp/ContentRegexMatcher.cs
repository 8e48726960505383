/*
 * Finds sensitive words in an outgoing mail's subject and body by testing each word against the
 * content rules loaded from the registry, and records each hit with the rule that matched.
 * MatchMessageContent fills Occurrences, keyed by a word's position in the lower-cased HTML body,
 * or by -1 for a subject word. The caller reads the results through GetOccurences and the
 * per-action queries. Occurrences and the controller's FoundRegexTypes persist between calls, so
 * each check must clear both first, as DlpRegistry does. A word matched by a rule of type BSN must
 * also pass a weighted 11 test before it is recorded.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OutlookAddIn1.Regex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.Settings;

namespace OutlookAddIn1.Dlp
{
    public class ContentRegexMatcher
    {
        /// <summary>
        /// Keys are start indexes into the lower-cased HTML body, and -1 holds a subject match;
        /// each value pairs the found word with its rule.
        /// </summary>
        private Dictionary<int, RegexMatch> Occurrences { get; set; } = new Dictionary<int, RegexMatch>();
        public RegistryToClientRegexController RegexController { get; set; }
        /// <summary>
        /// Reads the content rules and their messages from the registry, so those registry entries
        /// must be written before a matcher is built.
        /// </summary>
        public ContentRegexMatcher()
        {
            RegexController = new RegistryToClientRegexController();
            RegexController.GetContentRegexesFromRegistry();
            RegexController.GetDlpMessagesFromRegistry();
        }
        /// <summary>
        /// Each word is tried against the rules in list order, and only the first rule that matches
        /// counts, because every match path ends in break. For a BSN rule, a word that fails the 11
        /// test also stops there, so later rules are not tried for that word. Words come from the
        /// plain-text Body, but their positions are looked up in the HTML body.
        /// </summary>
        internal void MatchMessageContent(MailItem mail)
        {
            List<string> subjectWords = GetSubjectWordsList(mail);

            List<string> bodyWords = GetBodyWordsList(mail);

            // Lower-cased once here; AddFoundOccurrences searches this string for each hit, so the
            // recorded indexes are positions in the HTML, not in the plain-text Body.
            string body = mail.HTMLBody.ToLower();

            List<string> filteredBodyWords = GetFilteredBodyWords(bodyWords);
            List<string> filteredSubjectWords = GetFilteredSubjectWords(subjectWords);

            foreach (string bodyWord in filteredBodyWords)
            {
                foreach (DlpRegex regex in RegexController.RegistryContentDlpRegexes)
                {
                    var match = regex.Regex.Match(bodyWord.ToLower());
                    if (match.Success)
                    {
                        // Type names compare without case, so a type stored as bsn or Bsn also
                        // gets the 11 test.
                        if (regex.RegexType.ToLower().Equals("BSN".ToLower()))
                        {
                            if (!VerifyIfValidString(bodyWord))
                            {
                                break;
                            }
                            // A word already recorded at any position is skipped, because
                            // AddFoundOccurrences has already stored every place it appears.
                            if (OccurrencesContains(bodyWord))
                            {
                                break;
                            }
                            AddFoundOccurrences(bodyWord, body, regex);
                            RegexController.FoundRegexTypes.Add(regex.RegexType);
                            break;
                        }
                        else
                        {
                            if (OccurrencesContains(bodyWord))
                            {
                                break;
                            }
                            AddFoundOccurrences(bodyWord, body, regex);
                            RegexController.FoundRegexTypes.Add(regex.RegexType);
                            break;
                        }
                    }
                }
            }
            foreach (string subjectWord in filteredSubjectWords)
            {
                foreach (DlpRegex regex in RegexController.RegistryContentDlpRegexes)
                {
                    var match = regex.Regex.Match(subjectWord.ToLower());
                    if (match.Success)
                    {
                        // Every subject match uses key -1, so each later subject hit replaces the
                        // earlier one and at most one subject word is kept.
                        Occurrences[-1] = new RegexMatch(subjectWord, regex);
                        RegexController.FoundRegexTypes.Add(regex.RegexType);
                        break;
                    }
                }
            }
            EventLogger.LogList("Found content in body of MailItem: ", RegexController.FoundRegexTypes.ToList());
        }
        /// <summary>
        /// Records every place the word appears in the lower-cased body, keyed by its start index.
        /// A place where an earlier word was found, such as a longer number that begins with this
        /// word, stays with that word.
        /// </summary>
        internal void AddFoundOccurrences(String bodyWord, string body, DlpRegex regex)
        {
            int bodyIndex = -1;
            int counter = 0;
            int start = 0;
            do
            {
                bodyIndex = body.IndexOf(bodyWord.ToLower(), start);
                if (bodyIndex > -1)
                {
                    // Searching resumes after the end of this hit, so overlapping repeats are not
                    // counted: in "aaaa", "aa" is found at 0 and at 2 only.
                    start = bodyIndex + bodyWord.Length;
                    counter++;
                    RegexMatch regexMatch = new RegexMatch(bodyWord, regex);
                    if (!Occurrences.ContainsKey(bodyIndex))
                    {
                        Occurrences.Add(bodyIndex, regexMatch);
                    }
                }
            } while (bodyIndex > -1);
        }

        /// <summary>
        /// Returns the matcher's own dictionary, not a copy, so a later ClearFoundOccurrences also
        /// empties what the caller holds.
        /// </summary>
        internal Dictionary<int, RegexMatch> GetOccurences()
        {
            return Occurrences;
        }

        internal void ClearFoundOccurrences()
        {
            EventLogger.LogDebug("Clearing found content in MailItem ", "");
            Occurrences.Clear();
        }

        /// <summary>
        /// Collects each distinct word, compared without case, whose rule carries the given action;
        /// a word found at several positions appears only once.
        /// </summary>
        internal Dictionary<string, DlpRegex> GetFoundWordsForAction(DLPAction action)
        {
            Dictionary<string, DlpRegex> foundWords = new Dictionary<string, DlpRegex>();
            foreach (var item in Occurrences)
            {
                if (item.Value.dlpRegex.DlpAction == action)
                {
                    if (!DictionaryContains(item.Value.word, foundWords))
                    {
                        EventLogger.LogDebug("Retrieving all found words for Action: " + action.ToString(), "");
                        foundWords.Add(item.Value.word, item.Value.dlpRegex);
                    }
                }
            }

            EventLogger.LogList("Returning all found words for Action: " + action.ToString() + ".", foundWords.ToList());

            return foundWords;
        }

        /// <summary>
        /// Lists distinct words from all positions, compared with case, so "ABC" and "abc" would
        /// both be listed.
        /// </summary>
        internal List<string> GetAllFoundWords()
        {
            List<string> words = new List<string>();
            foreach (var item in Occurrences)
            {
                if (!words.Contains(item.Value.word))
                {
                    words.Add(item.Value.word);
                }
            }
            EventLogger.LogList("Retrieving all found words: ", words);
            return words;
        }

        /// <summary>
        /// Scans the recorded words, not the keys, comparing without case.
        /// </summary>
        private bool OccurrencesContains(string word)
        {
            bool result = false;
            foreach (var item in Occurrences)
            {
                if (item.Value.word.ToLower().Equals(word.ToLower()))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Subject words come from splitting on spaces only, so line breaks can stay inside a word
        /// and are removed here; "123\r\n456" becomes "123456".
        /// </summary>
        private List<string> GetFilteredSubjectWords(List<string> subjectWordsList)
        {
            List<string> filteredSubjectWordsList = new List<string>();
            foreach (string word in subjectWordsList)
            {
                string filteredWord = word;
                if (word.Contains("\n"))
                {
                    filteredWord = word.Replace("\n", "");
                }
                if (filteredWord.Contains("\r"))
                {
                    filteredWord = filteredWord.Replace("\r", "");
                }
                filteredSubjectWordsList.Add(filteredWord);
            }
            return filteredSubjectWordsList;
        }

        private List<string> GetFilteredBodyWords(List<string> bodyWordsList)
        {
            List<string> filteredBodyWordsList = new List<string>();
            foreach (string word in bodyWordsList)
            {
                string filteredWord = word;
                if (word.Contains("\n"))
                {
                    filteredWord = word.Replace("\n", "");
                }
                if (filteredWord.Contains("\r"))
                {
                    filteredWord = filteredWord.Replace("\r", "");
                }
                filteredBodyWordsList.Add(filteredWord);
            }
            return filteredBodyWordsList;
        }

        /// <summary>
        /// Splits on single spaces, and an empty or null subject gives an empty list. Runs of
        /// spaces produce empty words, which are kept.
        /// </summary>
        private List<string> GetSubjectWordsList(MailItem mail)
        {
            List<string> subjectWordsList = new List<string>();
            if (!string.IsNullOrEmpty(mail.Subject))
            {
                subjectWordsList = mail.Subject.Split(' ').ToList();
            }
            return subjectWordsList;
        }

        /// <summary>
        /// Splits on any whitespace. From both ends of each word it trims every punctuation
        /// character that appears anywhere in the body, and drops words left empty. For example,
        /// "BSN: 111222333." gives "BSN" and "111222333".
        /// </summary>
        private List<string> GetBodyWordsList(MailItem mail)
        {
            List<string> bodyWords = new List<string>();
            if (!string.IsNullOrEmpty(mail.Body))
            {
                var bodyText = mail.Body;
                var punctuation = bodyText.Where(char.IsPunctuation).Distinct().ToArray();
                var words = bodyText.Split().Select(x => x.Trim(punctuation));

                foreach (var word in words)
                {
                    if (!string.IsNullOrEmpty(word))
                    {
                        bodyWords.Add(word);
                    }
                }
            }
            return bodyWords;
        }

        //Perform 11 test on BSN (full BSN or last seven BSN)
        private bool VerifyIfValidString(string bodyWord)
        {
            // Passes false as the starting result, so only a weighted sum divisible by 11 returns
            // true.
            return Perform11Test(bodyWord, false);
        }

        /// <summary>
        /// Weights run from the word's length down, 9, 8, 7 … for nine digits, and the last digit
        /// gets -1. For 111222333: 9+8+7+12+10+8+9+6−3 = 66, and 66 % 11 = 0, so it is valid. An
        /// eight-digit word starts at 8.
        /// </summary>
        private bool Perform11Test(string bodyWord, bool valid)
        {
            // char.GetNumericValue gives -1 for a character that is not a digit, and that -1
            // enters the sum with its weight.
            List<double> bodyWordNumeric = new List<double>();
            foreach (var item in bodyWord.ToCharArray())
            {
                bodyWordNumeric.Add(char.GetNumericValue(item));
            }

            int multiplier = bodyWordNumeric.Count;
            int lastDigitWeight = -1;
            double valueCalculation = 0;

            for (int i = 0; i < bodyWordNumeric.Count; i++)
            {
                if (i == bodyWordNumeric.Count - 1)
                {
                    valueCalculation += bodyWordNumeric[i] * lastDigitWeight;
                }
                else
                {
                    valueCalculation += bodyWordNumeric[i] * multiplier;
                }
                multiplier--;
            }
            if (valueCalculation % 11 == 0)
            {
                valid = true;
            }
            EventLogger.LogDebug("Performed 11 test on word: " + bodyWord + ". Word is valid: " + valid.ToString(), "");
            return valid;
        }

        /// <summary>
        /// Looks up a key without case by scanning every entry, because the dictionary itself
        /// compares keys with case.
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
    }
}
