using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Prinotix.Classes.Extensions
{
    public static partial class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string text, string other) =>
            string.Equals(text, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Every occurrence of oldValue, in any case, becomes newValue.
        /// </summary>
        public static string ReplaceIgnoreCase(this string text, string oldValue, string newValue) =>
            string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue)
                ? text
                : Regex.Replace(text, Regex.Escape(oldValue), (newValue ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);

        public static string ToTitleCase(this string text) =>
            text == null ? null : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text);

        public static bool Contains(this string text, string value, bool ignoreCase) =>
            text != null && value != null
            && text.IndexOf(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
    }
}
