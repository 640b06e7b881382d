using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Prinotix.Categories.Parser
{
    /// <summary>
    /// Word handling of the category matcher: file names and paths split into lower-case words,
    /// doubled letters folded, and a keyword compared with words by their stem.
    /// </summary>
    public static class LexicalHelper
    {
        private static readonly Regex Separators = new Regex(@"[^\p{L}\p{N}\-]+", RegexOptions.Compiled);
        private static readonly Regex CamelCase = new Regex(@"(?<=\p{Ll})(?=\p{Lu})|(?<=\p{L})(?=\p{N})|(?<=\p{N})(?=\p{L})", RegexOptions.Compiled);

        /// <summary>
        /// The lower-case words of a name or path: "ModernSofa_02" gives "modern", "sofa", "02". A
        /// hyphenated word is kept whole and also given in its parts ("wall-lamp", "wall", "lamp").
        /// </summary>
        public static IEnumerable<string> SplitIntoParts(string text)
        {
            var parts = new List<string>();
            if (string.IsNullOrWhiteSpace(text))
                return parts;
            foreach (string token in Separators.Split(text))
            {
                string word = token.Trim('-');
                if (word.Length == 0)
                    continue;
                if (word.Contains('-'))
                    parts.Add(word.ToLowerInvariant());
                foreach (string piece in word.Split('-'))
                    parts.AddRange(CamelCase.Split(piece).Where(p => p.Length > 0).Select(p => p.ToLowerInvariant()));
            }
            return parts.Distinct();
        }

        /// <summary>Runs of one letter fold to one: "coffee" gives "cofe".</summary>
        public static string NormalizeDoubleLetters(string word)
        {
            if (string.IsNullOrEmpty(word))
                return word;
            var result = new StringBuilder(word.Length);
            foreach (char c in word)
            {
                if (result.Length == 0 || result[result.Length - 1] != c || !char.IsLetter(c))
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Whether one of the words is the keyword up to a plural ending and doubled letters:
        /// "chairs" and "chair", "glasses" and "glass".
        /// </summary>
        public static bool MatchesAny(IEnumerable<string> words, string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
                return false;
            string stem = Stem(keyword);
            return words.Any(word => !string.IsNullOrEmpty(word) && Stem(word) == stem);
        }

        private static string Stem(string word)
        {
            string lower = word.ToLowerInvariant();
            if (lower.Length > 4 && lower.EndsWith("es"))
                lower = lower.Substring(0, lower.Length - 2);
            else if (lower.Length > 3 && lower.EndsWith("s"))
                lower = lower.Substring(0, lower.Length - 1);
            return NormalizeDoubleLetters(lower);
        }
    }
}
