/*
 * Tracks, for each password rule display name, whether the last checked password matched that
 * rule's regex. Every rule from the global rule set starts at false.
 */
namespace OutlookAddIn1 {

    using OutlookAddIn1.Password;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class PasswordValidator {
        public PasswordValidator() {
            this.passwordRules = CaldeDor.PasswordRules.Rules;
            this.SetPasswordDictionary(CaldeDor.PasswordRules);
        }

        public Dictionary<string, bool> rulesDictionary { get; set; } = new Dictionary<string, bool>();
        public bool validPassword { get; set; }

        public IList<PasswordRule> passwordRules { get; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two rules share a DisplayName.
        /// </summary>
        private void SetPasswordDictionary(PasswordRules passwordRules) {
            foreach (PasswordRule rule in passwordRules.Rules) {
                this.rulesDictionary.Add(rule.DisplayName, false);
            }
        }

        /// <summary>
        /// When rules are disabled, the result is false and the dictionary stays unchanged.
        /// Otherwise the regex match sets both the result and the rule's entry. A null password
        /// makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public bool Validate(PasswordRule rule, string password) {
            bool valid = false;

            if (CaldeDor.PasswordRules.Enabled) {
                if (System.Text.RegularExpressions.Regex.IsMatch(password, rule.Regex)) {
                    valid = true;
                    AddToDictionary(rule.DisplayName, true);
                }

                else {
                    valid = false;
                    AddToDictionary(rule.DisplayName, false);
                }
            }

            return valid;
        }

        /// <summary>
        /// Replaces an existing entry or inserts a new one, so a rule missing from the initial set
        /// is added the first time it is validated.
        /// </summary>
        private void AddToDictionary(string rule, bool validRule) {
            if (rulesDictionary.ContainsKey(rule)) {
                this.rulesDictionary.Remove(rule);
                this.rulesDictionary.Add(rule, validRule);
            } 
            else { 
                this.rulesDictionary.Add(rule, validRule);
            }
        }
    }
}
