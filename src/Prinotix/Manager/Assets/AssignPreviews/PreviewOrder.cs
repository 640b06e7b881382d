using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    /// <summary>
    /// The order of an asset's previews in its gallery: by the priority masks when there are any,
    /// then by name with digit runs compared as numbers ("img2" before "img10").
    /// </summary>
    public static class PreviewOrder
    {
        private static readonly Regex Digits = new Regex(@"\d+", RegexOptions.Compiled);

        /// <summary>Natural sort keys by file name; cleared by ResetCache between runs.</summary>
        private static readonly ConcurrentDictionary<string, string> NaturalKeys =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Sort(List<string> previews, FilenameComparer sorting)
        {
            if (previews == null || previews.Count < 2) return;

            // OrderBy is stable, so equal names keep the order they were found in.
            var ordered = previews
                .OrderBy(path => sorting?.GetRank(path) ?? 0)
                .ThenBy(NaturalKey, StringComparer.OrdinalIgnoreCase)
                .ToList();
            previews.Clear();
            previews.AddRange(ordered);
        }

        public static void ResetCache() => NaturalKeys.Clear();

        private static string NaturalKey(string path)
        {
            var name = Path.GetFileName(path ?? string.Empty);
            return NaturalKeys.GetOrAdd(name, key => Digits.Replace(key, match => match.Value.TrimStart('0').PadLeft(20, '0')));
        }
    }
}
