namespace Prinotix.Manager.Forms
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The trailing version/renderer the model rename appends. Matching is whole-word: the value counts
    /// only at the end or separated from other digits and letters.
    /// </summary>
    public static class ModelSuffix
    {
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(200);
        private static readonly Regex MaskTokenRegex = new Regex(@"\[(P|N|E|C|V|R)\]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private const string OptionalSeparator = @"[\s_\-.]?";
        /// <summary>Versions below this are tested at the ends; it also caps placing [V].</summary>
        private const int FirstYearVersion = 100;
        private static readonly ConcurrentDictionary<string, Regex> FormedVersionRegexes = new ConcurrentDictionary<string, Regex>(StringComparer.Ordinal);
        private static readonly ConcurrentDictionary<string, Regex> RendererRegexes = new ConcurrentDictionary<string, Regex>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The version and renderer to contribute for a file, already filtered against the name:
        /// a value that is already present contributes nothing.
        /// </summary>
        /// <param name="name">The file name (without extension).</param>
        /// <param name="item">Planned version and renderer, or null.</param>
        /// <param name="mask">Custom mask; when its version is already formed, that version contributes nothing.</param>
        public static void Resolve(string name, RenameItem item, out string version, out string renderer, string mask = null, string rendererFormat = null)
        {
            bool hasVersion = item != null && item.MaxVersion > 0;
            // A missing item or a version of zero or less contributes no version.
            version = hasVersion ? item.MaxVersion.ToString(CultureInfo.InvariantCulture) : string.Empty;
            renderer = item?.Renderer ?? string.Empty;
            if (renderer.Length > 0 && !string.IsNullOrWhiteSpace(rendererFormat))
            {
                // A set renderer format replaces the renderer text only when the item has a
                // renderer.
                renderer = rendererFormat.Trim();
            }
            // The raw renderer is tested, with the format added as an extra alternative to match.
            if (ContainsRenderer(name, item?.Renderer, rendererFormat))
            {
                version = string.Empty; // renderer already present; its number would be a duplicate
                renderer = string.Empty;
                return;
            }
            if (hasVersion && (ContainsVersion(name, item.MaxVersion) || ContainsFormedVersion(name, item.MaxVersion, item.Renderer, mask, rendererFormat)))
            {
                version = string.Empty;
            }
        }

        /// <summary>
        /// True when the renderer already appears in the name as a whole word, so appending it
        /// again would duplicate it.
        /// </summary>
        public static bool ContainsRenderer(string name, string renderer, string rendererFormat = null)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(renderer))
            {
                return false;
            }
            return GetRendererRegex(renderer, rendererFormat).IsMatch(name);
        }

        /// <summary>
        /// All positions of the renderer in a name, in order.
        /// </summary>
        public static IReadOnlyList<TextSpan> FindRendererSpans(string name, string renderer, string rendererFormat = null)
        {
            List<TextSpan> spans = new List<TextSpan>();
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(renderer))
            {
                return spans;
            }
            foreach (Match match in GetRendererRegex(renderer, rendererFormat).Matches(name))
            {
                spans.Add(new TextSpan(match.Index, match.Length));
            }
            return spans;
        }

        private static Regex GetRendererRegex(string renderer, string rendererFormat)
        {
            string trimmed = renderer.Trim();
            string format = rendererFormat?.Trim() ?? string.Empty;
            return RendererRegexes.GetOrAdd(trimmed + "\0" + format, _ => BuildRendererRegex(trimmed, format));
        }

        /// <summary>
        /// True when the number stands on its own in the name, as a whole token at the end or separated from
        /// other digits and letters. Values below three digits are tested only at the ends, the rest anywhere.
        /// </summary>
        public static bool ContainsVersion(string name, int version)
        {
            if (string.IsNullOrEmpty(name) || version <= 0)
            {
                return false;
            }
            string text = version.ToString(CultureInfo.InvariantCulture);
            if (version >= FirstYearVersion)
            {
                // Three digits or more match anywhere not touching other digits, e.g. 120 in
                // "box_120_hd" but not in "1205".
                return Regex.IsMatch(name, @"(?<!\d)" + text + @"(?!\d)");
            }
            // Short values only at the start or end, so 2 matches "chair_2" but not "chair_2b" or
            // "a2b".
            return Regex.IsMatch(name, "^" + text + @"(?!\d)|(?<!\d)" + text + "$");
        }

        /// <summary>
        /// True when the whole custom mask forms this version's exact name, so it contributes nothing again.
        /// N stands for anything and C for a count.
        /// </summary>
        /// <remarks>The pattern is entirely synthesized by the app: the file name participates only as the matched subject, never as a pattern or path.</remarks>
        public static bool ContainsFormedVersion(string name, int version, string renderer, string mask, string rendererFormat = null)
        {
            // Only versions from 1 to 99 are checked against a mask, the same range where [V] is
            // placed.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(mask) || version <= 0 || version >= FirstYearVersion)
            {
                return false;
            }
            // The cache key contains every input that shapes the pattern, each part split by a
            // NUL.
            string key = mask + "\0" + version.ToString(CultureInfo.InvariantCulture) + "\0" + (renderer ?? string.Empty).Trim() + "\0" + (rendererFormat ?? string.Empty).Trim();
            Regex pattern = FormedVersionRegexes.GetOrAdd(key, _ => BuildFormedVersionRegex(mask, version, renderer, rendererFormat));
            try
            {
                // A null cached pattern means the mask has no [V]; it stays cached, so later
                // lookups skip the build.
                return pattern != null && pattern.IsMatch(name);
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        private static Regex BuildFormedVersionRegex(string mask, int version, string renderer, string rendererFormat)
        {
            MatchCollection tokens = MaskTokenRegex.Matches(mask);
            // Without a [V] the mask cannot form a version, so null is returned.
            if (tokens.Cast<Match>().All(match => char.ToUpperInvariant(match.Groups[1].Value[0]) != 'V'))
            {
                return null;
            }
            StringBuilder source = new StringBuilder("^");
            // Everything after the first [V] goes into a tail, which may repeat when it holds a count.
            StringBuilder tail = new StringBuilder();
            StringBuilder target = source;
            bool tailing = false;
            bool hasCount = false;
            bool hasNumberPrefix = false;
            int position = 0;
            char previous = '\0';
            // The extra pass at tokens.Count appends the literal after the last token.
            for (int index = 0; index <= tokens.Count; index++)
            {
                int tokenIndex = index < tokens.Count ? tokens[index].Index : mask.Length;
                char token = index < tokens.Count ? char.ToUpperInvariant(tokens[index].Groups[1].Value[0]) : '\0';
                string literal = mask.Substring(position, tokenIndex - position);
                if (literal.Length > 0)
                {
                    // A separator next to [R] is optional, like the renderer itself.
                    bool special = literal.All(c => c == '-' || c == '_' || c == ' ') && (previous == 'R' || token == 'R');
                    target.Append(special ? "(?:" + Regex.Escape(literal) + ")?" : Regex.Escape(literal));
                }
                if (index == tokens.Count)
                {
                    break;
                }
                switch (token)
                {
                    case 'N':
                        target.Append(".*?");
                        hasNumberPrefix |= tailing;
                        break;
                    case 'C':
                        target.Append(@"\d+");
                        hasCount |= tailing;
                        break;
                    case 'V':
                        // Lookarounds stop 3 from matching inside 13 or 30.
                        target.Append(@"(?<!\d)").Append(version.ToString(CultureInfo.InvariantCulture)).Append(@"(?!\d)");
                        if (!tailing)
                        {
                            tailing = true;
                            target = tail;
                        }
                        break;
                    case 'R':
                        // The renderer is optional.
                        if (!string.IsNullOrWhiteSpace(renderer))
                        {
                            target.Append("(?:").Append(BuildRendererPattern(renderer.Trim(), rendererFormat)).Append(")?");
                        }
                        break;
                }
                previous = token;
                position = tokens[index].Index + tokens[index].Length;
            }
            // A count after [V] and no [N] there makes the tail repeat, so "_3_1_2" style chains
            // still match; with [N] the lazy any-text already covers them.
            string tailSource = hasCount && !hasNumberPrefix
                ? "(?:" + tail + ")+"
                : tail.ToString();
            // The timeout bounds matching of the built pattern against long names; a timeout is
            // read as "not formed".
            return new Regex(source + tailSource + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, RegexTimeout);
        }

        private static Regex BuildRendererRegex(string renderer, string rendererFormat)
        {
            // Only letters bound the renderer, so a digit may sit right next to it, as in "vray5".
            return new Regex(
                @"(?<![\p{L}])(?:" + BuildRendererPattern(renderer, rendererFormat) + @")(?![\p{L}])",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private static string BuildRendererPattern(string renderer, string rendererFormat)
        {
            List<string> alternatives = new List<string>
            {
                string.Join(
                    OptionalSeparator,
                    Regex.Split(renderer, @"[\s\-]+").Where(part => part.Length > 0).Select(Regex.Escape))
            };
            // Enum members whose description equals the renderer add their member name as another
            // spelling.
            foreach (Prinotix.AssetData.RenderNames name in Enum.GetValues(typeof(Prinotix.AssetData.RenderNames)))
            {
                if (string.Equals(Prinotix.Classes.Extensions.EnumExtensions.GetDescription(name), renderer, StringComparison.OrdinalIgnoreCase))
                {
                    alternatives.Add(Regex.Escape(name.ToString()));
                }
            }
            if (!string.IsNullOrWhiteSpace(rendererFormat))
            {
                alternatives.Add(Regex.Escape(rendererFormat.Trim()));
            }
            return string.Join("|", alternatives.Distinct());
        }
    }
}
