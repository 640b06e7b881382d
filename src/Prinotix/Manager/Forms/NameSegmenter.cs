/*
 * Splits a name into an ordered list of segments: phrase segments hold translatable words, and
 * fixed segments hold everything kept verbatim. Split first asks FindProtectedSpans for renderer
 * tags, each widened by an adjacent year and fused with any it overlaps, and emits them as fixed
 * segments. AddText handles the text between those tags. It gets tokens from SplitWordsByScript,
 * which cuts regex word matches at script changes through Classify and NeedsSplit and, under
 * number protection, also cuts letters from digits. Tokens joined only by soft separators form one
 * phrase, numbers and punctuation stay fixed, and Merge finally fuses neighbouring fixed segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Forms
{
    public static class NameSegmenter
    {
        // Text is split into words at script changes that involve a continuous
        // script and between different letter scripts. With number protection, a run
        // of at least three letters also splits from the digits beside it, so short
        // joins (p1p5p7p) stay one word.
        private const int MinLettersToSplitFromDigits = 3;

        /// <summary>
        /// A word is a run of letters, marks, digits or surrogate pairs whose high half lies in
        /// D840–D88C, optionally followed by apostrophe groups, so "don't" or "l’eau" stays one
        /// match; apostrophes classify as None later and never cause a cut.
        /// </summary>
        private static readonly Regex WordRegex = new Regex(
            @"(?:[\p{L}\p{M}\p{N}]|[\uD840-\uD88C][\uDC00-\uDFFF])+(?:['’][\p{L}\p{M}]+)*",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Zero-width split points for SplitCamelCase: between a lowercase and an uppercase letter
        /// ("redChair" gives "red", "Chair") and before the last capital of an uppercase run that
        /// starts a capitalised word ("XMLParser" gives "XML", "Parser").
        /// </summary>
        private static readonly Regex CamelRegex = new Regex(
            @"(?<=\p{Ll})(?=\p{Lu})|(?<=\p{Lu})(?=\p{Lu}\p{Ll})",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// \p{N} covers the same three number categories that Classify maps to Digit, so AddText
        /// treats a token as a number when it holds such a character.
        /// </summary>
        private static readonly Regex DigitRegex = new Regex(
            @"\p{N}",
            RegexOptions.CultureInvariant);

        // A year right after or right before a renderer tag, with at most one
        // separator between them, is protected together with the tag.
        private static readonly Regex VersionAfterRegex = new Regex(
            @"\G[\s_\-.]?(?:19|20)\d{2}(?!\d)",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Applied only to the text before a tag, so $ anchors at the tag's start: a 19xx or 20xx
        /// year not preceded by another digit, plus one optional space, underscore, hyphen or dot;
        /// "2021_" directly before a tag widens the span back over those five characters.
        /// </summary>
        private static readonly Regex VersionBeforeRegex = new Regex(
            @"(?<!\d)(?:19|20)\d{2}[\s_\-.]?$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Index and Length locate the piece in the text given to AddText, and Value is that
        /// substring; Synthetic marks a piece that SplitWordsByScript cut from inside a match at a
        /// script change, which AddText then treats as preceded by a space.
        /// </summary>
        private struct WordToken
        {
            public WordToken(int index, int length, string value, bool synthetic)
            {
                Index = index;
                Length = length;
                Value = value;
                Synthetic = synthetic;
            }

            public int Index { get; }

            public int Length { get; }

            public string Value { get; }

            public bool Synthetic { get; }
        }

        // Continuous scripts (Han, kana, Hangul, Thai and the other SEA scripts) have
        // no word separator; the other scripts separate words by spaces or
        // punctuation.
        private enum CharScript
        {
            /// <summary>
            /// Characters with no script (marks, apostrophes, surrogate pairs outside the Cjk
            /// range) get None; they never start a run or cause a cut.
            /// </summary>
            None,
            /// <summary>
            /// Covers every Unicode number category, not only the digits 0–9.
            /// </summary>
            Digit,
            Latin,
            Cyrillic,
            Greek,
            Hebrew,
            Arabic,
            Cjk,
            Thai,
            Lao,
            Tibetan,
            Myanmar,
            Khmer,
            OtherLetter
        }

        /// <summary>
        /// Protected spans arrive sorted and non-overlapping from MergeSpans, so start only moves
        /// forward: text before each span goes through AddText, the span becomes one fixed segment,
        /// and text after the last span is handled after the loop. A null options becomes a fresh
        /// NameProtectionOptions; a null or empty name yields no segments.
        /// </summary>
        public static NameParts Split(string name, NameProtectionOptions options = null)
        {
            options = options ?? new NameProtectionOptions();

            if (string.IsNullOrEmpty(name))
            {
                return new NameParts(new NameSegment[0]);
            }

            var segments = new List<NameSegment>();
            var start = 0;

            foreach (var span in FindProtectedSpans(name, options))
            {
                if (span.Start > start)
                {
                    AddText(segments, name.Substring(start, span.Start - start), options);
                }

                segments.Add(Fixed(name.Substring(span.Start, span.Length)));
                start = span.End;
            }

            if (start < name.Length)
            {
                AddText(segments, name.Substring(start), options);
            }

            // Fixed segments from different sources can end up side by side, such as a verbatim
            // separator from AddText next to a renderer span, and Merge fuses them into one.
            return new NameParts(Merge(segments));
        }

        /// <summary>
        /// Runs translate through the NameParts that Split builds, so the options decide which
        /// parts are protected from it.
        /// </summary>
        public static string Translate(string name, Func<string, string> translate, NameProtectionOptions options = null)
        {
            return Split(name, options).Rebuild(translate);
        }

        /// <summary>
        /// Collects spans for every renderer in RendererFormatMap using its configured format, each
        /// widened by an adjacent year; with ProtectRenderers off the list is empty and the whole
        /// name goes to AddText.
        /// </summary>
        private static List<TextSpan> FindProtectedSpans(string name, NameProtectionOptions options)
        {
            var spans = new List<TextSpan>();

            if (options.ProtectRenderers)
            {
                foreach (var renderer in RendererFormatMap.Renderers)
                {
                    var format = RendererFormatMap.GetFormat(options.RendererFormats, renderer);

                    foreach (var span in ModelSuffix.FindRendererSpans(name, renderer, format))
                    {
                        spans.Add(ExtendWithVersion(name, span));
                    }
                }
            }

            return MergeSpans(spans);
        }

        /// <summary>
        /// Widens a tag span by at most one year on each side. Example: in "Lamp_Tag_2022" with the
        /// tag at 5–8, "_2022" matches at 8, so end becomes 13; nothing before qualifies, giving
        /// the span "Tag_2022".
        /// </summary>
        private static TextSpan ExtendWithVersion(string name, TextSpan span)
        {
            var start = span.Start;
            var end = span.End;

            var after = VersionAfterRegex.Match(name, end);
            // \G already pins the match to end, so a year further along is never taken; the Index
            // check holds the same rule.
            if (after.Success && after.Index == end)
            {
                end += after.Length;
            }

            var before = VersionBeforeRegex.Match(name.Substring(0, start));
            if (before.Success)
            {
                start = before.Index;
            }

            return new TextSpan(start, end - start);
        }

        /// <summary>
        /// Spans from different renderers may overlap or touch. Sorted by start with the longer
        /// first, each span either fuses with the last kept span when it starts at or before that
        /// span's end, or opens a new one. Example: 2–6 and 5–9 become 2–9, and 2–6 and 6–8 fuse
        /// into 2–8 because touching counts.
        /// </summary>
        private static List<TextSpan> MergeSpans(List<TextSpan> spans)
        {
            var merged = new List<TextSpan>();
            foreach (var span in spans.OrderBy(item => item.Start).ThenByDescending(item => item.Length))
            {
                if (merged.Count > 0 && span.Start <= merged[merged.Count - 1].End)
                {
                    var previous = merged[merged.Count - 1];
                    merged[merged.Count - 1] = new TextSpan(previous.Start, Math.Max(previous.End, span.End) - previous.Start);
                }
                else
                {
                    merged.Add(span);
                }
            }

            return merged;
        }

        /// <summary>
        /// A phrase grows while each next token is a word and the gap before it is soft; a number
        /// token or a hard gap flushes it. Example: "red_chair, big" gives phrase "red chair"
        /// (original "red_chair", join '_'), fixed ", " and phrase "big".
        /// </summary>
        private static void AddText(List<NameSegment> segments, string text, NameProtectionOptions options)
        {
            // A token cut out of a longer word by a script change reads as if a space
            // stood before it.
            var tokens = SplitWordsByScript(text, options.ProtectNumbers);
            var pos = 0;
            var words = new List<string>();
            var separators = new List<string>();
            // phraseStart and lastEnd bound the phrase's source slice; lastEnd moves only on word
            // tokens, so a trailing gap is not included.
            var phraseStart = -1;
            var lastEnd = 0;

            foreach (var token in tokens)
            {
                // A synthetic token starts exactly where the previous one ended, so no real gap
                // exists; the assumed space is soft and keeps the phrase going.
                var separator = token.Synthetic ? " " : text.Substring(pos, token.Index - pos);
                // Under number protection a token holding any number character is a number as a
                // whole, so "v2" stays one fixed token rather than a word.
                var isNumber = options.ProtectNumbers && DigitRegex.IsMatch(token.Value);

                // An empty gap is not soft, so two touching non-synthetic tokens also end the
                // phrase.
                if (words.Count > 0 && (isNumber || !IsSoftSeparator(separator)))
                {
                    FlushPhrase(segments, text, ref phraseStart, lastEnd, words, separators);
                }

                if (words.Count == 0)
                {
                    // A separator outside a phrase is kept verbatim.
                    if (separator.Length > 0 && !token.Synthetic)
                    {
                        segments.Add(Fixed(separator));
                    }
                }
                else
                {
                    // Every separator stored inside a phrase passed IsSoftSeparator and is
                    // therefore non-empty, which GetJoinSeparator relies on.
                    separators.Add(separator);
                }

                if (isNumber)
                {
                    segments.Add(Fixed(token.Value));
                }
                else
                {
                    if (words.Count == 0)
                    {
                        phraseStart = token.Index;
                    }

                    // With SplitCamelCase one token may add several words, while separators still
                    // get only one entry per token.
                    words.AddRange(options.SplitCamelCase
                        ? CamelRegex.Split(token.Value)
                        : new[] { token.Value });
                    lastEnd = token.Index + token.Length;
                }

                pos = token.Index + token.Length;
            }

            // Flushes the last phrase; it does nothing when the text ended on a number or held no
            // tokens.
            FlushPhrase(segments, text, ref phraseStart, lastEnd, words, separators);

            // Text after the last token, such as trailing punctuation, stays verbatim; text with
            // no tokens at all becomes this single fixed segment.
            if (pos < text.Length)
            {
                segments.Add(Fixed(text.Substring(pos)));
            }
        }

        // Each word match is cut where NeedsSplit sees a script change; when letters
        // are split from digits, the pieces are cut again by SplitLettersFromDigits.
        private static List<WordToken> SplitWordsByScript(string text, bool splitLettersFromDigits)
        {
            var tokens = new List<WordToken>();
            foreach (Match match in WordRegex.Matches(text))
            {
                var value = match.Value;
                var start = 0;
                // current keeps the last classified script; None characters such as combining
                // marks leave it unchanged, so they never split a word.
                CharScript current = CharScript.None;

                for (var i = 0; i < value.Length;)
                {
                    // A surrogate pair is classified as one code point; a lone surrogate is
                    // stepped over as a single char.
                    var codepointLength = char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1])
                        ? 2
                        : 1;

                    var script = Classify(value, i, codepointLength);
                    if (script != CharScript.None)
                    {
                        // Example: in "Tokyo東京" the Latin-to-Cjk change at index 5 emits "Tokyo"
                        // here, and the tail "東京" is added after the loop, marked synthetic
                        // because start > 0.
                        if (current != CharScript.None && NeedsSplit(current, script))
                        {
                            tokens.Add(new WordToken(match.Index + start, i - start, value.Substring(start, i - start), start > 0));
                            start = i;
                        }

                        current = script;
                    }

                    i += codepointLength;
                }

                tokens.Add(new WordToken(match.Index + start, value.Length - start, value.Substring(start), start > 0));
            }

            // AddText passes ProtectNumbers here, so letters are cut from digits only under number
            // protection.
            return splitLettersFromDigits ? SplitLettersFromDigits(tokens) : tokens;
        }

        // ABC22 -> ABC 22: a letter/digit boundary splits when the letter run beside
        // it holds at least MinLettersToSplitFromDigits letters, in either order.
        // Shorter joins (p1p5p7p, 1920s) stay one token.
        private static List<WordToken> SplitLettersFromDigits(List<WordToken> tokens)
        {
            var result = new List<WordToken>();
            foreach (var token in tokens)
            {
                var value = token.Value;
                // Each run is {start index, 1 if digits else 0, letter count}; None characters
                // join no run and are not counted.
                var runs = new List<int[]>();

                for (var i = 0; i < value.Length;)
                {
                    var codepointLength = char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1])
                        ? 2
                        : 1;

                    var script = Classify(value, i, codepointLength);
                    if (script != CharScript.None)
                    {
                        var isDigit = script == CharScript.Digit ? 1 : 0;
                        if (runs.Count == 0 || runs[runs.Count - 1][1] != isDigit)
                        {
                            runs.Add(new[] { i, isDigit, 0 });
                        }

                        if (isDigit == 0)
                        {
                            runs[runs.Count - 1][2]++;
                        }
                    }

                    i += codepointLength;
                }

                var start = 0;
                var synthetic = token.Synthetic;
                for (var i = 1; i < runs.Count; i++)
                {
                    // Of the two runs at a boundary exactly one holds letters, and its count
                    // decides. Example: "Model300X" has runs Model (5), 300 and X (1), so it cuts
                    // before 300 but not before X, giving "Model" and "300X".
                    var neighbourLetters = runs[i][1] == 0 ? runs[i] : runs[i - 1];
                    if (neighbourLetters[2] < MinLettersToSplitFromDigits)
                    {
                        continue;
                    }

                    var split = runs[i][0];
                    result.Add(new WordToken(token.Index + start, split - start, value.Substring(start, split - start), synthetic));
                    start = split;
                    // Only the first piece inherits Synthetic; later pieces keep their real empty
                    // gap, which is never soft, but one side of each cut is a number, which ends
                    // the phrase anyway.
                    synthetic = false;
                }

                result.Add(new WordToken(token.Index + start, value.Length - start, value.Substring(start), synthetic));
            }

            return result;
        }

        // Continuous scripts split at every script change; other letter scripts split
        // from each other, while digits stay with the letters here.
        private static bool NeedsSplit(CharScript a, CharScript b)
        {
            if (a == b)
            {
                return false;
            }

            if (IsContinuous(a) || IsContinuous(b))
            {
                return true;
            }

            // Two different spaced scripts split (Latin next to Cyrillic), while a spaced script
            // next to Digit does not, so "ABC22" stays whole at this stage.
            return a != CharScript.Digit && b != CharScript.Digit;
        }

        private static bool IsContinuous(CharScript script)
        {
            return script == CharScript.Cjk
                || script == CharScript.Thai
                || script == CharScript.Lao
                || script == CharScript.Tibetan
                || script == CharScript.Myanmar
                || script == CharScript.Khmer;
        }

        // Han, kana, Hangul and SEA letters never take a word separator; Arabic and
        // the other spaced scripts do. Letters not listed fall through to
        // OtherLetter (spaced).
        private static CharScript Classify(string value, int index, int length)
        {
            // Only surrogate pairs in 0x20000–0x323AF count as Cjk; any other pair gets None.
            if (length == 2)
            {
                var codePoint = char.ConvertToUtf32(value[index], value[index + 1]);
                if (codePoint >= 0x20000 && codePoint <= 0x323AF)
                {
                    return CharScript.Cjk;
                }

                return CharScript.None;
            }

            var c = value[index];
            switch (char.GetUnicodeCategory(c))
            {
                // Number categories are tested before the letter test, so letter-like numerals
                // classify as Digit.
                case System.Globalization.UnicodeCategory.DecimalDigitNumber:
                case System.Globalization.UnicodeCategory.OtherNumber:
                case System.Globalization.UnicodeCategory.LetterNumber:
                    return CharScript.Digit;
            }

            if (!char.IsLetter(c))
            {
                return CharScript.None;
            }

            if ((c >= 0x3040 && c <= 0x30FF)
                || (c >= 0x3400 && c <= 0x4DBF)
                || (c >= 0x4E00 && c <= 0x9FFF)
                || (c >= 0xF900 && c <= 0xFAFF)
                || (c >= 0xAC00 && c <= 0xD7AF)
                || (c >= 0x1100 && c <= 0x11FF)
                || (c >= 0x3130 && c <= 0x318F)
                || (c >= 0x31F0 && c <= 0x31FF)
                || (c >= 0xFF66 && c <= 0xFF9F))
            {
                return CharScript.Cjk;
            }

            if (c >= 0x0E00 && c <= 0x0E7F)
            {
                return CharScript.Thai;
            }

            if (c >= 0x0E80 && c <= 0x0EFF)
            {
                return CharScript.Lao;
            }

            if (c >= 0x0F00 && c <= 0x0FFF)
            {
                return CharScript.Tibetan;
            }

            if (c >= 0x1000 && c <= 0x109F)
            {
                return CharScript.Myanmar;
            }

            if (c >= 0x1780 && c <= 0x17FF)
            {
                return CharScript.Khmer;
            }

            if (c >= 0x0400 && c <= 0x052F)
            {
                return CharScript.Cyrillic;
            }

            if ((c >= 0x0370 && c <= 0x03FF) || (c >= 0x1F00 && c <= 0x1FFF))
            {
                return CharScript.Greek;
            }

            if (c >= 0x0590 && c <= 0x05FF)
            {
                return CharScript.Hebrew;
            }

            if ((c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F) || (c >= 0xFB50 && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF))
            {
                return CharScript.Arabic;
            }

            // Every letter below 0x0250 that no earlier range caught counts as Latin, as does
            // 0x1E00–0x1EFF; any remaining letter becomes OtherLetter.
            if (c < 0x0250 || c >= 0x1E00 && c <= 0x1EFF)
            {
                return CharScript.Latin;
            }

            return CharScript.OtherLetter;
        }

        /// <summary>
        /// Emits the pending words as one phrase: its text is the words joined by spaces, its
        /// original is the source slice from phraseStart to phraseEnd with the separators inside
        /// it, and its join character comes from GetJoinSeparator. Clearing the lists and resetting
        /// phraseStart starts the next phrase empty.
        /// </summary>
        private static void FlushPhrase(List<NameSegment> segments, string text, ref int phraseStart, int phraseEnd, List<string> words, List<string> separators)
        {
            if (words.Count == 0)
            {
                return;
            }

            var original = text.Substring(phraseStart, phraseEnd - phraseStart);
            segments.Add(new NameSegment(true, string.Join(" ", words), original, GetJoinSeparator(separators)));

            words.Clear();
            separators.Clear();
            phraseStart = -1;
        }

        // A new word begins at a word separator (space, underscore, hyphen, or a run
        // of spaces and underscores). Punctuation and symbols end a phrase and are
        // kept verbatim.
        private static bool IsSoftSeparator(string separator)
        {
            // An empty gap means the tokens touched, which counts as a hard break.
            if (separator.Length == 0)
            {
                return false;
            }

            if (separator.Length == 1)
            {
                return separator[0] == ' ' || separator[0] == '_' || separator[0] == '-';
            }

            // Longer gaps are soft only when made of spaces and underscores, so "  " or "__"
            // continue a phrase while "--" or " - " end it.
            return separator.All(c => c == ' ' || c == '_');
        }

        // When every separator of a phrase is made of the same underscore or hyphen,
        // that character joins the renamed words so the source's style stays;
        // anything else joins back as a space.
        private static char GetJoinSeparator(List<string> separators)
        {
            // A single-token phrase has no separators and joins with a space.
            if (separators.Count == 0)
            {
                return ' ';
            }

            var first = separators[0][0];
            // Example: ["_", "__"] keeps '_' because every character equals the first; ["_", "-"]
            // falls back to a space, as does any set whose first character is a space.
            if (!separators.All(item => item.Length > 0 && item.All(c => c == first)))
            {
                return ' ';
            }

            return first == '_' || first == '-' ? first : ' ';
        }

        /// <summary>
        /// A fixed segment is not a phrase, carries the same text as its original and has a space
        /// as its join character.
        /// </summary>
        private static NameSegment Fixed(string text)
        {
            return new NameSegment(false, text, text, ' ');
        }

        /// <summary>
        /// Adjacent fixed segments fuse into one, so no two fixed segments stay neighbours; phrase
        /// segments are never merged, even when adjacent.
        /// </summary>
        private static IReadOnlyList<NameSegment> Merge(List<NameSegment> segments)
        {
            var merged = new List<NameSegment>();
            foreach (var segment in segments)
            {
                if (!segment.IsPhrase && merged.Count > 0 && !merged[merged.Count - 1].IsPhrase)
                {
                    var previous = merged[merged.Count - 1];
                    merged[merged.Count - 1] = Fixed(previous.Text + segment.Text);
                }
                else
                {
                    merged.Add(segment);
                }
            }

            return merged;
        }
    }
}
