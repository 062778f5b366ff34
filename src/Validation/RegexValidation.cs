/*
 * Validates a bound value against Pattern, which is compiled case-insensitively when it is set and
 * must be set before Validate runs.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace S4Launcher.Validation
{
    internal class RegexValidation : ValidationRule
    {
        private Regex regex;
        public string Pattern
        {
            get { return regex.ToString(); }
            set { regex = new Regex(value, RegexOptions.IgnoreCase); }
        }
        public string ErrorMessage { get; set; }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // null counts as valid. Any other value is matched through ToString, and because
            // IsMatch searches anywhere in the text, only anchors in Pattern force a whole-text
            // match.
            bool isValid = value is null || regex.IsMatch(value.ToString());
            return new ValidationResult(isValid, isValid ? null : ErrorMessage);
        }
    }
}
