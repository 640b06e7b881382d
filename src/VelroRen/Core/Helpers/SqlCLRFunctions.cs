/*
 * Defines three scalar functions for System.Data.SQLite. REGEXP tests a regular expression,
 * PATH_LIKE matches a LIKE-style pattern that uses only % wildcards, and REPLACE_REGEX replaces
 * matches. Each function reads its arguments through Convert.ToString and is known to SQL by the
 * name in its SQLiteFunction attribute.
 */
using System;
using System.Text.RegularExpressions;
using System.Data.SQLite;

namespace VelroRen.Core.Helpers
{
    [SQLiteFunction(Name = "REGEXP", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class RegExSQLiteFunction : SQLiteFunction
    {
        /// <summary>
        /// SQLite runs X REGEXP Y as REGEXP(Y, X), so args[0] is the pattern and args[1] the text.
        /// By default, case is ignored.
        /// </summary>
        public override object Invoke(object[] args)
        {
            return Regex.IsMatch(
                Convert.ToString(args[1]),
                Convert.ToString(args[0]),
                Options);
        }

        public RegexOptions Options { get; set; } = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    }


    [SQLiteFunction(Name = "PATH_LIKE", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class RegExNonASCIIFindSQLiteFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return IsMatch(Convert.ToString(args[0]), Convert.ToString(args[1]));
        }

        /// <summary>
        /// SQL LIKE with % wildcards, does not escape operators 
        /// </summary>
        public static bool IsMatch(string value, string pattern)
        {
            // A null value or a null pattern never matches.
            if (value == null || pattern == null)
                return false;

            var parts = pattern.Split('%');
            // A pattern with no % must equal the whole value, ignoring case.
            if (parts.Length == 1)
            {
                return string.Equals(value, pattern, StringComparison.OrdinalIgnoreCase);
            }

            // The first and last pieces anchor the ends; e.g. pattern a%b%c splits into a, b and
            // c, so the value aXbYc must start with a and end with c.
            var ends = value.StartsWith(parts[0], StringComparison.OrdinalIgnoreCase) &&
                       value.EndsWith(parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase);

            if (!ends)
                return false;

            // The middle pieces must lie between the prefix and the suffix; for aXbYc this gives
            // min=1 and max=4.
            var min = parts[0].Length;
            var max = value.Length - parts[parts.Length - 1].Length;

            if (max < min)
                return false;
            //other parts has to match inside boundaries
            for (var i = 1; i < parts.Length - 1; i++)
            {
                var part = parts[i];
                // Empty pieces come from %% or a leading or trailing %, and they are skipped.
                if (part.Length == 0)
                    continue;

                // Each piece is searched from the end of the previous match, so the pieces must
                // appear in order; for b the search covers positions 1 to 3, finds index 2, and
                // min becomes 3.
                var index = value.IndexOf(parts[i], min, max - min, StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                {
                    return false;
                }

                min = index + part.Length;
            }
            return true;
        }

    }


    [SQLiteFunction(Name = "REPLACE_REGEX", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class RegExReplaceSQLiteFunction : SQLiteFunction
    {
        /// <summary>
        /// With Escape true, which is the default, the pattern is literal, so a.b replaces only a.b
        /// and not axb. The replacement still treats $ as a substitution.
        /// </summary>
        public override object Invoke(object[] args)
        {
            var input = Convert.ToString(args[0]);
            var pattern =
                Escape ?
                Regex.Escape(Convert.ToString(args[1])) :
                Convert.ToString(args[1]);

            var replacement = Convert.ToString(args[2]);
            return Regex.Replace(input, pattern, replacement, Options);
        }

        public RegexOptions Options { get; set; } = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        public bool Escape { get; set; } = true;
    }

}
