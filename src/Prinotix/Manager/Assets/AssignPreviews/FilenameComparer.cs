using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    /// <summary>
    /// Orders preview files by the gallery's priority masks: names matching a high-priority mask come
    /// first (earlier masks first), names matching a low-priority mask last, the rest between them.
    /// Masks use * and ? and are compared with the file name, ignoring case.
    /// </summary>
    public sealed class FilenameComparer : IComparer<string>
    {
        private readonly Regex[] _high;
        private readonly Regex[] _low;

        public FilenameComparer(string[] sortingHigh, string[] sortingLow)
        {
            _high = Array.ConvertAll(sortingHigh ?? Array.Empty<string>(), ToRegex);
            _low = Array.ConvertAll(sortingLow ?? Array.Empty<string>(), ToRegex);
        }

        private static Regex ToRegex(string mask)
        {
            var pattern = "^" + Regex.Escape(mask.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>0 for the first high mask and upwards, then the unmatched, then the low masks.</summary>
        public int GetRank(string path)
        {
            var name = Path.GetFileName(path ?? string.Empty);
            for (int i = 0; i < _high.Length; i++)
                if (_high[i].IsMatch(name)) return i;
            for (int i = 0; i < _low.Length; i++)
                if (_low[i].IsMatch(name)) return _high.Length + 1 + i;
            return _high.Length;
        }

        public int Compare(string x, string y) => GetRank(x).CompareTo(GetRank(y));
    }
}
