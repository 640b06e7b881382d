/*
 * Turns each rename item's path into a new name. The path is split into directory, stem and
 * extension, and the mask tokens are substituted. Then only the final name segment, with its
 * extension left out when extensions are ignored, goes through find and replace, Cyrillic
 * transliteration, diacritic removal and case change. Compute compiles the find pattern once per
 * call and processes the items in order, checking the cancellation token before each one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Builds the new names of the renamer: the mask ([P] path, [N] name, [E] extension, [C] counter,
    /// [V] version, [R] renderer), then find and replace, character conversion and letter case.
    /// </summary>
    public static class NameComposer
    {
        private static readonly Regex MaskTokenRegex = new Regex(@"\[(P|N|E|C|V|R)\]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Dictionary<char, string> Cyrillic = BuildCyrillic();

        /// <summary>One new name per item, in the same order; a file name, or a full path when the path is not ignored.</summary>
        public static string[] Compute(IReadOnlyList<RenameItem> items, RenameSettings settings, CancellationToken ct)
        {
            var result = new string[items.Count];
            Regex find = null;
            if (!string.IsNullOrEmpty(settings.Find))
            {
                var options = settings.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
                find = new Regex(settings.UseRegex ? settings.Find : Regex.Escape(settings.Find), options);
            }
            // Outside regex mode "$" is doubled so the replacement stays literal: a Replace of
            // "a$1" becomes "a$$1", which Regex.Replace writes out as "a$1". A null Replace
            // deletes every match.
            string replace = settings.UseRegex ? settings.Replace ?? string.Empty : (settings.Replace ?? string.Empty).Replace("$", "$$");

            for (int index = 0; index < items.Count; index++)
            {
                ct.ThrowIfCancellationRequested();
                result[index] = Compose(items[index], index, settings, find, replace);
            }
            return result;
        }

        private static string Compose(RenameItem item, int index, RenameSettings settings, Regex find, string replace)
        {
            string path = item?.Path ?? string.Empty;
            // For "C:\a\chair.max" the directory is "C:\a\" with its trailing separator kept, the
            // stem is "chair" and the extension is ".max". Folders get no extension, and because
            // dot must be above 0, a name with a leading dot such as ".cfg" stays whole as the
            // stem.
            int separator = path.LastIndexOfAny(new[] { '\\', '/' });
            string directory = separator >= 0 ? path.Substring(0, separator + 1) : string.Empty;
            string fileName = path.Substring(separator + 1);
            int dot = item != null && item.IsFolder ? -1 : fileName.LastIndexOf('.');
            string stem = dot > 0 ? fileName.Substring(0, dot) : fileName;
            string extension = dot > 0 ? fileName.Substring(dot) : string.Empty;

            string version = string.Empty, renderer = string.Empty;
            if (settings.ModelTokens && item != null)
            {
                string format = null;
                if (item.Renderer != null && settings.RendererFormats != null)
                    settings.RendererFormats.TryGetValue(item.Renderer, out format);
                ModelSuffix.Resolve(stem, item, out version, out renderer, settings.Mask, format);
            }

            // The counter is computed in long so large starts or steps do not overflow int. With
            // start 1, step 2 and index 3 it is 7, which prints as "007" when CounterDigits is 3;
            // a digit count below 1 is treated as 1.
            long counter = settings.CounterStart + (long)index * settings.CounterStep;
            string mask = string.IsNullOrEmpty(settings.Mask) ? "[N][E]" : settings.Mask;
            string name = MaskTokenRegex.Replace(mask, match =>
            {
                switch (char.ToUpperInvariant(match.Groups[1].Value[0]))
                {
                    case 'P': return directory;
                    case 'N': return stem;
                    case 'E': return extension;
                    case 'C': return counter.ToString("D" + Math.Max(1, settings.CounterDigits), CultureInfo.InvariantCulture);
                    case 'V': return version;
                    default: return renderer;
                }
            });

            // The extension of the composed name stays out of replace, conversion and case when
            // extensions are ignored.
            string head = name, tail = string.Empty;
            // nameStart is the index just after the composed name's last separator, or 0 if there
            // is none. The extension is split off only when the source had one and the dot lies
            // inside that final segment after its first character, so "chair_007.max" gives head
            // "chair_007" and tail ".max".
            int nameStart = name.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            int nameDot = name.LastIndexOf('.');
            if (settings.IgnoreExtensions && extension.Length > 0 && nameDot > nameStart)
            {
                head = name.Substring(0, nameDot);
                tail = name.Substring(nameDot);
            }
            // Directory text that comes from [P] or from separators in the mask is set aside, so
            // replace, conversion and case touch only the file name.
            string prefix = head.Substring(0, Math.Min(nameStart, head.Length));
            head = head.Substring(prefix.Length);

            if (find != null)
                head = find.Replace(head, replace);
            // Transliteration runs before diacritic removal because decomposition splits "ё" into
            // "е" plus a mark and "й" into "и" plus a mark. Stripping the marks first would give
            // "e" and "i" instead of "yo" and "y".
            if (settings.TransliterateCyrillic)
                head = TransliterateCyrillic(head);
            if (settings.ReplaceDiacritic)
                head = RemoveDiacritics(head);
            head = ChangeCase(head, settings.Case);

            name = prefix + head + tail;
            // A name that already holds a separator, from [P] or the mask, is returned as
            // composed. Otherwise the source directory is put back in front, unless IgnorePath
            // asks for the bare name.
            return settings.IgnorePath || name.IndexOfAny(new[] { '\\', '/' }) >= 0 ? name : directory + name;
        }

        public static string ChangeCase(string text, CaseMode mode)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;

            switch (mode)
            {
                case CaseMode.Lower:
                    return text.ToLowerInvariant();
                case CaseMode.Upper:
                    return text.ToUpperInvariant();
                // The whole text is lowercased, then its very first character is capitalized: "MY
                // Chair" becomes "My chair".
                case CaseMode.FirstLetter:
                    string lower = text.ToLowerInvariant();
                    return char.ToUpperInvariant(lower[0]) + lower.Substring(1);
                // Any character that is not a letter or digit starts a new word, so "red_CHAIR-01"
                // becomes "Red_Chair-01".
                case CaseMode.FirstWord:
                    var builder = new StringBuilder(text.Length);
                    bool wordStart = true;
                    foreach (char ch in text)
                    {
                        builder.Append(wordStart ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch));
                        wordStart = !char.IsLetterOrDigit(ch);
                    }
                    return builder.ToString();
                default:
                    return text;
            }
        }

        private static string RemoveDiacritics(string text)
        {
            var builder = new StringBuilder(text.Length);
            // FormD splits a letter such as "é" into its base letter plus a combining mark;
            // dropping the NonSpacingMark characters and recomposing gives "e". Letters with no
            // decomposition, such as "ø", are kept.
            foreach (char ch in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    builder.Append(ch);
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        private static string TransliterateCyrillic(string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (char ch in text)
            {
                if (Cyrillic.TryGetValue(char.ToLowerInvariant(ch), out string latin))
                {
                    // An uppercase source capitalizes only the first Latin letter, so "Щ" gives
                    // "Shch". The length check covers the empty mappings of the hard and soft
                    // signs, which drop the character entirely.
                    if (char.IsUpper(ch) && latin.Length > 0)
                        latin = char.ToUpperInvariant(latin[0]) + latin.Substring(1);
                    builder.Append(latin);
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        private static Dictionary<char, string> BuildCyrillic()
        {
            const string letters = "абвгдеёжзийклмнопрстуфхцчшщъыьэюяіїєґў";
            string[] latin =
            {
                "a", "b", "v", "g", "d", "e", "yo", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t",
                "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya", "i", "yi", "ye", "g", "w"
            };
            // letters[i] maps to latin[i], so the two must keep the same length and order;
            // ToDictionary would also throw on a repeated letter.
            return letters.Select((ch, i) => new { ch, i }).ToDictionary(x => x.ch, x => latin[x.i]);
        }
    }
}
