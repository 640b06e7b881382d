using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Prinotix.Classes.Extensions
{
    /// <summary>
    /// Case-insensitive string tests and the path and mask helpers the library calls on strings.
    /// </summary>
    public static partial class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string text, string value)
            => string.Equals(text, value, StringComparison.OrdinalIgnoreCase);

        public static bool StartIgnoreCase(this string text, string value)
            => text != null && value != null && text.StartsWith(value, StringComparison.OrdinalIgnoreCase);

        public static bool EndsIgnoreCase(this string text, string value)
            => text != null && value != null && text.EndsWith(value, StringComparison.OrdinalIgnoreCase);

        public static bool Contains(this string text, string value, bool ignoreCase)
        {
            if (text == null || value == null)
                return false;

            return text.IndexOf(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Replaces every occurrence of <paramref name="from"/>, matched without regard to case.
        /// </summary>
        public static string ReplaceIgnoreCase(this string text, string from, string to)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(from))
                return text;

            var result = new StringBuilder();
            int start = 0, index;
            while ((index = text.IndexOf(from, start, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                result.Append(text, start, index - start).Append(to);
                start = index + from.Length;
            }

            return result.Append(text, start, text.Length - start).ToString();
        }

        public static string ToTitleCase(this string text)
            => string.IsNullOrEmpty(text) ? text : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());

        /// <summary>
        /// Matches an SQL LIKE mask (% any run, _ one character) anywhere in the text, ignoring case.
        /// </summary>
        public static bool ContainsLikeMask(string text, string mask)
        {
            if (text == null || string.IsNullOrEmpty(mask))
                return false;

            var pattern = Regex.Escape(mask).Replace("%", ".*").Replace("_", ".");
            return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// The part of <paramref name="path"/> below the folder it shares with <paramref name="folder"/>;
        /// the whole path when they share none.
        /// </summary>
        public static string GetPathBelowCommonFolder(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
                return path ?? string.Empty;

            var separators = new[] { '\\', '/' };
            var folderParts = folder.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var pathParts = path.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int common = 0;
            while (common < folderParts.Length && common < pathParts.Length - 1
                   && folderParts[common].Equals(pathParts[common], StringComparison.OrdinalIgnoreCase))
                common++;

            if (common == 0)
                return path;

            return string.Join("\\", pathParts, common, pathParts.Length - common);
        }
    }
}
