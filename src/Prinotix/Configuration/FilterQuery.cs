/*
 * Turns search text into optional half-open date and byte ranges plus leftover free text, then
 * tests file times and sizes against those ranges. ScanTokens finds each "size:", "modified:" or
 * "datemodified:" key that starts a word. ReadValue decides how far the value reaches, and
 * TryParseSize or TryParseDate turns it into bounds. Parse intersects all bounds of each kind and
 * strips the recognized conditions from the text. SetCondition and GetConditionValue use the same
 * scan to edit or read a single condition in raw text. Relative keywords are resolved against a
 * supplied time and first day of week.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Prinotix.Configuration
{
    /// <summary>
    /// Instances are immutable and come only from Parse or the Empty field, because the constructor
    /// is private.
    /// </summary>
    public sealed class FilterQuery
    {
        private const long KB = 1024;
        private const long MB = 1024 * 1024;
        private const long GB = 1024 * 1024 * 1024;
        /// <summary>
        /// The L suffix makes the product a long; as an int, 1024 to the fourth power overflows,
        /// and that constant expression fails to compile.
        /// </summary>
        private const long TB = 1024L * 1024 * 1024 * 1024;

        /// <summary>
        /// The lookbehind lets a key count only at the start of the text or after whitespace, so
        /// "xsize:1k" is plain text. Matching ignores case, and "modified" and "datemodified" both
        /// give date conditions.
        /// </summary>
        private static readonly Regex KeyRegex = new Regex(
            @"(?<![^\s])(?<key>datemodified|modified|size):",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Allows at most 12 integer digits and 6 fraction digits, with '.' or ',' as the mark.
        /// This limit keeps the product in TryParseBytes inside the decimal range.
        /// </summary>
        private static readonly Regex SizeValueRegex = new Regex(
            @"^(?<num>[0-9]{1,12}(?:[.,][0-9]{1,6})?)\s*(?<unit>tb|gb|mb|kb|b|t|g|m|k)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex YearRegex = new Regex(
            @"^(?<y>[0-9]{4})$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex YearMonthRegex = new Regex(
            @"^(?<y>[0-9]{4})[-/.](?<m>[0-9]{1,2})$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches a time word that ReadValue may join to a preceding date, such as "9:05" or
        /// "14:30:00".
        /// </summary>
        private static readonly Regex TimeWordRegex = new Regex(
            @"^\d{1,2}:\d{2}(?::\d{2})?$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// These two-word keywords are read as one value by ReadValue; otherwise the value would
        /// end at the space.
        /// </summary>
        private static readonly string[] DatePhrases =
        {
            "this week", "last week", "this month", "last month", "this year", "last year"
        };
        /// <summary>
        /// Tried exactly with the invariant culture. Dotted forms with the year first are
        /// year-month-day, and forms with the year last are day-month-year.
        /// </summary>
        private static readonly string[] DayFormats =
        {
            "yyyy-MM-dd", "yyyy-M-d", "yyyy/MM/dd", "yyyy/M/d",
            "yyyy.MM.dd", "dd.MM.yyyy", "d.M.yyyy"
        };
        /// <summary>
        /// Static initializers run in textual order, so DayFormats must stay above these two fields
        /// or BuildTimeFormats would see null. Each array pairs every day format with a space form
        /// and an ISO 'T' form, giving 14 entries.
        /// </summary>
        private static readonly string[] MinuteFormats = BuildTimeFormats(" HH:mm", "THH:mm");
        private static readonly string[] SecondFormats = BuildTimeFormats(" HH:mm:ss", "THH:mm:ss");

        /// <summary>
        /// Has no ranges, so both Matches methods return true for every input.
        /// </summary>
        public static readonly FilterQuery Empty =
            new FilterQuery(string.Empty, null, null, null, null);

        /// <summary>
        /// One recognized condition. Start and End mark its span in the scanned text, from the key
        /// up to just past the value. The ranges are half-open, either bound may be null, and only
        /// the pair that fits IsSize is filled.
        /// </summary>
        private sealed class Token
        {
            public bool IsSize;
            public int Start;
            public int End;
            public string Value;
            public DateTime? RangeStart;
            public DateTime? RangeEnd;
            public long? Min;
            public long? Max;
        }

        private FilterQuery(string text, DateTime? modifiedFrom, DateTime? modifiedTo,
                            long? sizeMin, long? sizeMax)
        {
            Text = text ?? string.Empty;
            ModifiedFrom = modifiedFrom;
            ModifiedTo = modifiedTo;
            SizeMin = sizeMin;
            SizeMax = sizeMax;
        }

        public string Text { get; }

        /// <summary>
        /// The lower bound is inclusive and ModifiedTo is exclusive; null means unbounded on that
        /// side.
        /// </summary>
        public DateTime? ModifiedFrom { get; }

        public DateTime? ModifiedTo { get; }

        /// <summary>
        /// Byte bounds: SizeMin is inclusive and SizeMax is exclusive; null means unbounded.
        /// </summary>
        public long? SizeMin { get; }

        public long? SizeMax { get; }

        public bool HasModified => ModifiedFrom != null || ModifiedTo != null;

        public bool HasSize => SizeMin != null || SizeMax != null;

        public bool HasRanges => HasModified || HasSize;

        /// <summary>
        /// Only Utc values are converted to local time; Local and Unspecified values are compared
        /// as they are. For example, with bounds 2024-05-01 and 2024-05-02, 23:59 on May 1 matches
        /// but midnight on May 2 does not.
        /// </summary>
        public bool MatchesModified(DateTime modified)
        {
            if (!HasModified)
                return true;
            if (modified.Kind == DateTimeKind.Utc)
                modified = modified.ToLocalTime();
            if (ModifiedFrom != null && modified < ModifiedFrom.Value)
                return false;
            if (ModifiedTo != null && modified >= ModifiedTo.Value)
                return false;
            return true;
        }

        public bool MatchesSize(ulong size)
        {
            if (!HasSize)
                return true;
            // Sizes above long.MaxValue are clamped rather than cast, so they cannot wrap to a
            // negative number; they compare as the largest possible size.
            long value = size > long.MaxValue ? long.MaxValue : (long)size;
            if (SizeMin != null && value < SizeMin.Value)
                return false;
            // SizeMax is exclusive. "size:<=1k" stores 1025, so 1024 bytes pass and 1025 bytes
            // fail.
            if (SizeMax != null && value >= SizeMax.Value)
                return false;
            return true;
        }

        public static FilterQuery Parse(string text)
        {
            // Resolves keywords such as "this week" against the current local time and the current
            // culture's first day of the week.
            return Parse(text, DateTime.Now, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// Taking now and firstDayOfWeek as parameters makes relative keywords resolve to fixed
        /// dates.
        /// </summary>
        public static FilterQuery Parse(string text, DateTime now, DayOfWeek firstDayOfWeek)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Empty;
            var tokens = ScanTokens(text, now, firstDayOfWeek);
            // When nothing is recognized, the text is kept exactly as given, without trimming.
            if (tokens.Count == 0)
                return new FilterQuery(text, null, null, null, null);

            DateTime? modifiedFrom = null;
            DateTime? modifiedTo = null;
            long? sizeMin = null;
            long? sizeMax = null;
            // Several conditions of one kind intersect. For example, "size:>1k size:<1m" gives
            // SizeMin 1025 and SizeMax 1048576. Conflicting conditions can leave From at or after
            // To, and then nothing matches.
            foreach (var token in tokens)
            {
                if (token.IsSize)
                {
                    sizeMin = Max(sizeMin, token.Min);
                    sizeMax = Min(sizeMax, token.Max);
                }
                else
                {
                    modifiedFrom = Max(modifiedFrom, token.RangeStart);
                    modifiedTo = Min(modifiedTo, token.RangeEnd);
                }
            }
            // Only recognized conditions are removed; a key whose value failed to parse stays in
            // Text.
            return new FilterQuery(RemoveTokens(text, tokens, null), modifiedFrom, modifiedTo,
                                   sizeMin, sizeMax);
        }

        public enum ConditionKind
        {
            Modified,
            Size
        }

        /// <summary>
        /// Returns the raw value of the first parsed condition of that kind, with any quotes
        /// already removed, or null when there is none. The current time is used only to decide
        /// whether a value parses.
        /// </summary>
        public static string GetConditionValue(string text, ConditionKind kind)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var tokens = ScanTokens(text, DateTime.Now, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
            foreach (var token in tokens)
            {
                if (token.IsSize == (kind == ConditionKind.Size))
                    return token.Value;
            }
            return null;
        }

        public static string SetCondition(string text, ConditionKind kind, string value)
        {
            text = text ?? string.Empty;
            var tokens = ScanTokens(text, DateTime.Now, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
            // Every condition of this kind is removed, so the result holds at most one of them.
            string result = RemoveTokens(text, tokens, kind);
            if (!string.IsNullOrEmpty(value))
            {
                string key = kind == ConditionKind.Size ? "size:" : "datemodified:";
                // A value that would not be read back whole, such as one with a space, is quoted.
                ReadValue(value, 0, out int valueEnd);
                // For example, "2024-05-01 14:30" is read whole because a date and a following
                // time are joined, so it stays unquoted. "a b" is read only up to "a", so it gets
                // quoted.
                if (valueEnd < value.Length)
                    value = "\"" + value + "\"";
                // An empty or null value only removes the existing conditions.
                result = (result.Length > 0 ? result + " " : string.Empty) + key + value;
            }
            return result;
        }

        /// <summary>
        /// Expects the tokens in ascending, non-overlapping order, as ScanTokens builds them.
        /// onlyKind null removes all of them.
        /// </summary>
        private static string RemoveTokens(string text, IEnumerable<Token> tokens, ConditionKind? onlyKind)
        {
            var remaining = new StringBuilder(text.Length);
            int position = 0;
            foreach (var token in tokens)
            {
                if (onlyKind != null && token.IsSize != (onlyKind.Value == ConditionKind.Size))
                    continue;
                remaining.Append(text, position, token.Start - position);
                int length = remaining.Length;
                // Whitespace before each removed token is dropped, and the whitespace after it is
                // kept, so the gap shrinks to one run. For example, "foo size:>1k bar" becomes
                // "foo" plus " bar", giving "foo bar".
                while (length > 0 && char.IsWhiteSpace(remaining[length - 1]))
                    length--;
                remaining.Length = length;
                position = token.End;
            }
            remaining.Append(text, position, text.Length - position);
            // The final trim removes whitespace left at the edges when a condition starts or ends
            // the text.
            return remaining.ToString().Trim();
        }

        private static List<Token> ScanTokens(string text, DateTime now, DayOfWeek firstDayOfWeek)
        {
            var tokens = new List<Token>();
            int cursor = 0;
            while (cursor < text.Length)
            {
                var match = KeyRegex.Match(text, cursor);
                if (!match.Success)
                    break;
                // The value must begin right after the colon. "size: 1k" reads an empty value and
                // is not a condition.
                int valueStart = match.Index + match.Length;
                string value = ReadValue(text, valueStart, out int valueEnd);
                var token = new Token
                {
                    IsSize = string.Equals(match.Groups["key"].Value, "size", StringComparison.OrdinalIgnoreCase),
                    Start = match.Index,
                    End = valueEnd,
                    Value = value
                };
                bool parsed = value.Length > 0 &&
                              (token.IsSize
                                  ? TryParseSize(value, out token.Min, out token.Max)
                                  : TryParseDate(value, now, firstDayOfWeek,
                                                 out token.RangeStart, out token.RangeEnd));
                if (parsed)
                {
                    tokens.Add(token);
                    // Moving past the value keeps text inside a parsed value from being scanned
                    // again.
                    cursor = valueEnd;
                }
                else
                {
                    // On failure the search resumes just after the colon, and the failed text
                    // stays in the query. A key later inside it that follows whitespace can still
                    // match. The loop always advances, because valueStart lies beyond the match
                    // start.
                    cursor = valueStart;
                }
            }
            return tokens;
        }

        /// <summary>
        /// Returns the value and sets end just past what it consumed. SetCondition also uses it to
        /// test whether a value would be read back whole.
        /// </summary>
        private static string ReadValue(string text, int start, out int end)
        {
            int i = start;
            if (i >= text.Length)
            {
                end = i;
                return string.Empty;
            }
            if (text[i] == '"')
            {
                // A quote with no closing quote runs to the end of the text.
                int close = text.IndexOf('"', i + 1);
                if (close < 0)
                {
                    end = text.Length;
                    return text.Substring(i + 1).Trim();
                }
                end = close + 1;
                return text.Substring(i + 1, close - i - 1).Trim();
            }

            foreach (string phrase in DatePhrases)
            {
                // The phrase must be followed by the end of the text or by whitespace, so "this
                // weekend" is not read as "this week". The phrase is returned in its lowercase
                // form.
                if (string.Compare(text, i, phrase, 0, phrase.Length, StringComparison.OrdinalIgnoreCase) == 0 &&
                    (i + phrase.Length == text.Length || char.IsWhiteSpace(text[i + phrase.Length])))
                {
                    end = i + phrase.Length;
                    return phrase;
                }
            }

            string word = ReadWord(text, ref i);
            // A word made only of <, > and = joins the next word, so "size:>= 10mb" yields
            // ">=10mb".
            if (word.Length > 0 && IsOperatorOnly(word))
            {
                int j = i;
                SkipWhitespace(text, ref j);
                string rest = ReadWord(text, ref j);
                if (rest.Length > 0)
                {
                    word += rest;
                    i = j;
                }
            }
            // A word that ends in a digit and contains '-', '/' or '.' takes a following time
            // word. "modified:2024-05-01 14:30" becomes one value, while a bare year like "2024"
            // is never joined.
            if (word.Length > 0 && char.IsDigit(word[word.Length - 1]) && LooksLikeDate(word))
            {
                int j = i;
                SkipWhitespace(text, ref j);
                int timeStart = j;
                string timeWord = ReadWord(text, ref j);
                if (j > timeStart && TimeWordRegex.IsMatch(timeWord))
                {
                    word += " " + timeWord;
                    i = j;
                }
            }
            end = i;
            return word;
        }

        private static string ReadWord(string text, ref int i)
        {
            int start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]))
                i++;
            return text.Substring(start, i - start);
        }

        private static void SkipWhitespace(string text, ref int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
                i++;
        }

        private static bool IsOperatorOnly(string word)
        {
            foreach (char ch in word)
            {
                if (ch != '<' && ch != '>' && ch != '=')
                    return false;
            }
            return true;
        }

        private static bool LooksLikeDate(string word)
        {
            return word.IndexOf('-') >= 0 || word.IndexOf('/') >= 0 || word.IndexOf('.') >= 0;
        }

        /// <summary>
        /// Produces a half-open range in which either end may be null. Keywords are tried before
        /// operators, so "&lt;today" is not a keyword; it then fails in TryParseDateValue.
        /// </summary>
        private static bool TryParseDate(string value, DateTime now, DayOfWeek firstDayOfWeek,
                                         out DateTime? rangeStart, out DateTime? rangeEnd)
        {
            rangeStart = null;
            rangeEnd = null;
            string input = value.Trim();

            if (TryParseDateKeyword(input, now, firstDayOfWeek, out var keywordFrom, out var keywordTo))
            {
                rangeStart = keywordFrom;
                rangeEnd = keywordTo;
                return true;
            }

            string op = ReadOperator(ref input);
            int dots = input.IndexOf("..", StringComparison.Ordinal);
            // An operator cannot be combined with "..". Either side may be empty, but not both.
            // "2023..2024" gives [2023-01-01, 2025-01-01), because the right end is pushed past
            // its whole period.
            if (dots >= 0)
            {
                if (op.Length > 0)
                    return false;
                string left = input.Substring(0, dots).Trim();
                string right = input.Substring(dots + 2).Trim();
                if (left.Length == 0 && right.Length == 0)
                    return false;
                if (left.Length > 0)
                {
                    if (!TryParseDateValue(left, out var leftValue, out _))
                        return false;
                    rangeStart = leftValue;
                }
                if (right.Length > 0)
                {
                    if (!TryParseDateValue(right, out var rightValue, out var precision))
                        return false;
                    rangeEnd = Next(rightValue, precision);
                }
                return true;
            }

            if (!TryParseDateValue(input, out var point, out var pointPrecision))
                return false;
            var after = Next(point, pointPrecision);
            // With point 2024-05-01: ">" starts on May 2, "<=" ends before May 2, and no operator
            // or "=" covers that whole day.
            switch (op)
            {
                case ">":
                    rangeStart = after;
                    break;
                case ">=":
                    rangeStart = point;
                    break;
                case "<":
                    rangeEnd = point;
                    break;
                case "<=":
                    rangeEnd = after;
                    break;
                default:
                    rangeStart = point;
                    rangeEnd = after;
                    break;
            }
            return true;
        }

        private static bool TryParseDateKeyword(string text, DateTime now, DayOfWeek firstDayOfWeek,
                                                out DateTime rangeStart, out DateTime rangeEnd)
        {
            var today = now.Date;
            // Counts the days back to the start of the week. If today is Wednesday and Monday
            // starts the week, the result is (3 - 1 + 7) % 7 = 2. If today is Sunday, it is 6,
            // which goes back to the previous Monday.
            int offset = ((int)today.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
            var weekStart = today.AddDays(-offset);
            var monthStart = new DateTime(today.Year, today.Month, 1);
            var yearStart = new DateTime(today.Year, 1, 1);
            // The match ignores case but must be exact.
            switch (text.ToLowerInvariant())
            {
                case "today":
                    rangeStart = today; rangeEnd = today.AddDays(1); return true;
                case "yesterday":
                    rangeStart = today.AddDays(-1); rangeEnd = today; return true;
                case "this week":
                    rangeStart = weekStart; rangeEnd = weekStart.AddDays(7); return true;
                case "last week":
                    rangeStart = weekStart.AddDays(-7); rangeEnd = weekStart; return true;
                case "this month":
                    rangeStart = monthStart; rangeEnd = monthStart.AddMonths(1); return true;
                case "last month":
                    rangeStart = monthStart.AddMonths(-1); rangeEnd = monthStart; return true;
                case "this year":
                    rangeStart = yearStart; rangeEnd = yearStart.AddYears(1); return true;
                case "last year":
                    rangeStart = yearStart.AddYears(-1); rangeEnd = yearStart; return true;
                default:
                    rangeStart = default;
                    rangeEnd = default;
                    return false;
            }
        }

        private enum Precision
        {
            Year,
            Month,
            Day,
            Minute,
            Second
        }

        /// <summary>
        /// Tries the most precise forms first, and the precision found tells Next how long the
        /// period is. The values built here carry Unspecified kind.
        /// </summary>
        private static bool TryParseDateValue(string text, out DateTime value, out Precision precision)
        {
            value = default;
            precision = Precision.Day;
            text = text.Trim();

            if (DateTime.TryParseExact(text, SecondFormats, CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out value))
            {
                precision = Precision.Second;
                return true;
            }
            if (DateTime.TryParseExact(text, MinuteFormats, CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out value))
            {
                precision = Precision.Minute;
                return true;
            }
            if (DateTime.TryParseExact(text, DayFormats, CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out value))
            {
                precision = Precision.Day;
                return true;
            }
            var ym = YearMonthRegex.Match(text);
            if (ym.Success)
            {
                // The month is checked before the constructor, which would throw for a value like
                // 13. Years below 1601 are rejected.
                if (!int.TryParse(ym.Groups["y"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int y) ||
                    !int.TryParse(ym.Groups["m"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int m) ||
                    y < 1601 || m < 1 || m > 12)
                {
                    return false;
                }
                value = new DateTime(y, m, 1);
                precision = Precision.Month;
                return true;
            }
            var year = YearRegex.Match(text);
            if (year.Success)
            {
                if (!int.TryParse(year.Groups["y"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int y) || y < 1601)
                    return false;
                value = new DateTime(y, 1, 1);
                precision = Precision.Year;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the start of the next period, which becomes an exclusive end. Past year 9999 the
        /// Add call throws, so "9999" or "9999-12-31" ends at DateTime.MaxValue.
        /// </summary>
        private static DateTime Next(DateTime value, Precision precision)
        {
            try
            {
                switch (precision)
                {
                    case Precision.Year: return value.AddYears(1);
                    case Precision.Month: return value.AddMonths(1);
                    case Precision.Day: return value.AddDays(1);
                    case Precision.Minute: return value.AddMinutes(1);
                    default: return value.AddSeconds(1);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// The 'T' is quoted so the format treats it as a literal, as in "yyyy-MM-dd'T'HH:mm".
        /// </summary>
        private static string[] BuildTimeFormats(params string[] timeSuffixes)
        {
            var result = new string[DayFormats.Length * timeSuffixes.Length];
            int index = 0;
            foreach (string day in DayFormats)
            {
                foreach (string suffix in timeSuffixes)
                    result[index++] = day + suffix.Replace("T", "'T'");
            }
            return result;
        }

        private static bool TryParseSize(string value, out long? min, out long? max)
        {
            min = null;
            max = null;
            string input = value.Trim();

            // Each named category stores an exclusive maximum one above its top. tiny is therefore
            // 1 to 16384 bytes, small runs up to 1 MB, and so on. empty is exactly 0 bytes, and
            // gigantic has no upper bound.
            switch (input.ToLowerInvariant())
            {
                case "empty": min = 0; max = 1; return true;
                case "tiny": min = 1; max = 16 * KB + 1; return true;
                case "small": min = 16 * KB + 1; max = MB + 1; return true;
                case "medium": min = MB + 1; max = 128 * MB + 1; return true;
                case "large": min = 128 * MB + 1; max = GB + 1; return true;
                case "huge": min = GB + 1; max = 4L * GB + 1; return true;
                case "gigantic": min = 4L * GB + 1; return true;
            }

            string op = ReadOperator(ref input);
            int dots = input.IndexOf("..", StringComparison.Ordinal);
            // Both ends of a size range are inclusive; "1k..2k" gives [1024, 2049).
            if (dots >= 0)
            {
                if (op.Length > 0)
                    return false;
                string left = input.Substring(0, dots).Trim();
                string right = input.Substring(dots + 2).Trim();
                if (left.Length == 0 && right.Length == 0)
                    return false;
                if (left.Length > 0)
                {
                    if (!TryParseBytes(left, out long v))
                        return false;
                    min = v;
                }
                if (right.Length > 0)
                {
                    if (!TryParseBytes(right, out long v))
                        return false;
                    max = v + 1;
                }
                return true;
            }

            if (!TryParseBytes(input, out long bytes))
                return false;
            // Each operator maps to bounds; for example, ">1k" gives min 1025 and "<1k" gives max
            // 1024.
            switch (op)
            {
                case ">":
                    min = bytes + 1;
                    break;
                case ">=":
                    min = bytes;
                    break;
                case "<":
                    max = bytes;
                    break;
                case "<=":
                    max = bytes + 1;
                    break;
                default:
                    min = bytes;
                    max = bytes + 1;
                    break;
            }
            return true;
        }

        private static bool TryParseBytes(string text, out long bytes)
        {
            bytes = 0;
            var match = SizeValueRegex.Match(text.Trim());
            if (!match.Success)
                return false;
            // Replacing the comma lets "1,5" and "1.5" both parse with the invariant culture. No
            // sign is accepted, so the result is never negative.
            if (!decimal.TryParse(match.Groups["num"].Value.Replace(',', '.'),
                                  NumberStyles.AllowDecimalPoint,
                                  CultureInfo.InvariantCulture,
                                  out decimal number))
            {
                return false;
            }
            long multiplier;
            switch (match.Groups["unit"].Value.ToLowerInvariant())
            {
                case "kb":
                case "k":
                    multiplier = KB;
                    break;
                case "mb":
                case "m":
                    multiplier = MB;
                    break;
                case "gb":
                case "g":
                    multiplier = GB;
                    break;
                case "tb":
                case "t":
                    multiplier = TB;
                    break;
                default:
                    multiplier = 1;
                    break;
            }
            // The largest product, about 1e12 times 2^40, or roughly 1.1e24, fits in decimal.
            // Rounding is away from zero: "1.5k" gives 1536 and "0.5b" gives 1.
            decimal result = Math.Round(number * multiplier, MidpointRounding.AwayFromZero);
            // Leaves room for the "+ 1" that TryParseSize adds for ">", "<=", ranges and exact
            // sizes.
            if (result > long.MaxValue - 2)
                return false;
            bytes = (long)result;
            return true;
        }

        /// <summary>
        /// Two-character operators are tested first, so "&gt;=5" is not read as "&gt;" with "=5"
        /// left over. "=" is returned but is treated like no operator. Whitespace is trimmed on
        /// both sides.
        /// </summary>
        private static string ReadOperator(ref string text)
        {
            text = text.TrimStart();
            string op = string.Empty;
            if (text.StartsWith(">=", StringComparison.Ordinal))
                op = ">=";
            else if (text.StartsWith("<=", StringComparison.Ordinal))
                op = "<=";
            else if (text.StartsWith(">", StringComparison.Ordinal))
                op = ">";
            else if (text.StartsWith("<", StringComparison.Ordinal))
                op = "<";
            else if (text.StartsWith("=", StringComparison.Ordinal))
                op = "=";
            if (op.Length > 0)
                text = text.Substring(op.Length).TrimStart();
            return op;
        }

        /// <summary>
        /// A null bound means unbounded, so the other one is returned; Parse uses Max on lower
        /// bounds and Min on upper bounds to intersect conditions.
        /// </summary>
        private static DateTime? Max(DateTime? a, DateTime? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return a.Value >= b.Value ? a : b;
        }

        private static DateTime? Min(DateTime? a, DateTime? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return a.Value <= b.Value ? a : b;
        }

        private static long? Max(long? a, long? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return Math.Max(a.Value, b.Value);
        }

        private static long? Min(long? a, long? b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return Math.Min(a.Value, b.Value);
        }
    }
}
