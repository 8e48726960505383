/*
 * Plain data containers for a set of password rules and for the result of fetching that set; they
 * contain no logic, so the meaning of Enabled, Value and Regex is decided entirely by the code
 * that reads them.
 */
using System.Collections.Generic;

namespace OutlookAddIn1.Password
{
    public class PasswordRule {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int Value { get; set; }
        public string Regex { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class PasswordRules {
        public bool Enabled { get; set; }
        public string Title { get; set; }
        public IList<PasswordRule> Rules { get; set; }
    }

    public class PasswordRulesResult {
        public bool Success { get; set; }
        public PasswordRules Value { get; set; }
        public string ErrorMessage { get; set; }
    }
}
