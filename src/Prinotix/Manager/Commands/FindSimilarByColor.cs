/*
 * Starts a color search from the selected items' palettes instead of setting a filter, reusing the
 * parent command's constructor pattern and UpdateState. Execute builds up to five three-color sets
 * in the same way as FilterBySimilarColor. It drops any set that mutually matches an already kept
 * set. It then tightens the configured search parameters and hands the kept sets to
 * StartColorSearch. GetSearchColors, which the parent command also calls, reduces a palette by
 * percent and then by quantization. Each centroid is mapped back to its nearest original color, so
 * every returned color comes from the input palette.
 */
using Prinotix.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Controls;

using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;


namespace Prinotix.Manager.Commands
{
    class FindSimilarByColor : FilterBySimilarColor
    {
        public FindSimilarByColor(Product.Plugin plugin, ShellControls.ShellListView listView) : base(plugin, listView)
        {
            Name = CommandNames.FindSimilarByColor;
            Enabled = false;
            Visible = false;
        }

        public override void Execute()
        {
            UpdateState(false);

            if (!Enabled)
            {
                return;
            }

            if (MainForm == null || ListView == null || ListView.IsDisposed || ListView.TreeView == null)
            {
                return;
            }


            MainFormBase parent = MainForm;
            if (parent == null)
            {
                return;
            }

            var sets = new List<FileColorInfo[]>();
            var selected = ListView.SelectedShellItems;
            {
                var pending = ItemDataLoader.GetPrefillPending(selected);
                if (pending.Count > 0)
                {
                    var resolved = ItemDataLoader.FetchItemDataParallel(pending, PluginContext.DataBase, () => false);
                    ItemDataLoader.ApplyItemData(pending, resolved, () => false);
                }
            }

            foreach (var item in selected)
            {
                if (sets.Count >= 5) break;

                if (!item.ItemData.IsInit)
                    continue;

                var colors = item.ItemData.ColorsData;
                if (colors == null || colors.Length == 0)
                    continue;

                var set = GetSearchColors(colors, 3);
                if (set.Length > 0)
                    sets.Add(set);
            }

            if (sets.Count == 0)
            {
                return;
            }

            // These fixed parameters are used only for deduplication and are independent of user
            // configuration. Percentage 0 and ignored lightness leave hue similarity as the main
            // test.
            var dedupParams = new ColorSearcher.Parameters
            {
                Search       = ColorSearcher.SearchType.AND,
                Lightness    = ColorSearcher.Lightness.Ignore,
                Similarity   = 850,
                Percentage   = 0,
            };

            // The first set is always kept. Each later set is compared against all sets kept so
            // far.
            var uniqueSets = new List<FileColorInfo[]> { sets[0] };

            for (int i = 1; i < sets.Count; i++)
            {
                var candidate   = sets[i];
                // A candidate counts as a duplicate only when HasClosestColors succeeds in both
                // directions, so a one-sided match still keeps both sets.
                var isDuplicate = uniqueSets.Any(existing =>
                    ColorSearcher.HasClosestColors(candidate, existing, dedupParams) &&
                    ColorSearcher.HasClosestColors(existing,  candidate,  dedupParams));

                if (!isDuplicate) uniqueSets.Add(candidate);
            }

            // Every kept set is non-empty, so Min has input. For example, kept sets with percents
            // {40, 25, 12} and {30, 18} give 12.
            int minPercentage = uniqueSets
                .SelectMany(g => g)
                .Min(c => c.Percent);

            // Similarity is capped at 500: a configured 700 becomes 500, while 300 stays 300.
            // Percentage is capped by the smallest kept percent, so a configured 20 with a minimum
            // of 12 searches at 12.
            var parameters = new ColorSearcher.Parameters
            {
                Search       = ColorSearcher.SearchType.AND,
                Lightness    = PluginContext.Config.AssetFilters.ColorFilterParameters.Lightness,
                Similarity   = Math.Min(500, PluginContext.Config.AssetFilters.ColorFilterParameters.Similarity),
                Percentage   = Math.Min(minPercentage, PluginContext.Config.AssetFilters.ColorFilterParameters.Percentage),
            };

            parent.StartColorSearch(uniqueSets, parameters);
        }

        /// <summary>
        /// Selects up to <paramref name="maxCount"/> representative colors from a palette.
        /// Filters colors with Percent &lt; <paramref name="minPercent"/> first (falls back to all colors if none qualify).
        /// For large sets (> maxCount) applies color quantization and picks the nearest original color per centroid.
        /// For small sets (≤ maxCount) returns all colors as-is.
        /// </summary>
        internal static FileColorInfo[] GetSearchColors(FileColorInfo[] colors, int maxCount, int minPercent = 10)
        {
            var filtered = colors.Where(c => c.Percent >= minPercent).ToList();
            // If a palette is {8, 6, 4} percent, no color reaches 10, so all three are kept rather
            // than returning nothing.
            if (filtered.Count == 0) filtered = colors.ToList();

            // An empty input returns an empty array here, so the quantization path always has more
            // than maxCount colors.
            if (filtered.Count <= maxCount)
                return filtered.ToArray();

            // Falls back to top-N by Percent if quantization yields nothing.
            var quantized = FileColorInfo.ComputeQuantizedColors(filtered, maxCount);

            if (quantized == null || quantized.Count == 0)
                return filtered.OrderByDescending(c => c.Percent).Take(maxCount).ToArray();

            var result = new List<FileColorInfo>(quantized.Count);

            foreach (var centroid in quantized)
            {
                // Two centroids can map to the same original color. The check on L, A and B skips
                // repeats, so the result may hold fewer than maxCount colors.
                var nearest = FindNearestOriginal(centroid, filtered);
                if (!result.Any(r => r.L == nearest.L && r.A == nearest.A && r.B == nearest.B))
                    result.Add(nearest);
            }

            return result.ToArray();
        }

        /// <summary>
        /// The caller guarantees a non-empty list. The comparison uses squared Euclidean distance
        /// in L, A, B, because omitting the square root keeps the same ordering. On ties, the
        /// earliest original color wins, since only a strictly smaller distance replaces it.
        /// </summary>
        private static FileColorInfo FindNearestOriginal(FileColorInfo centroid, IReadOnlyList<FileColorInfo> originals)
        {
            var nearest = originals[0];
            double best = double.MaxValue;

            foreach (var original in originals)
            {
                double dl = centroid.L - original.L;
                double da = centroid.A - original.A;
                double db = centroid.B - original.B;
                double dist = dl * dl + da * da + db * db;
                if (dist < best) { best = dist; nearest = original; }
            }

            return nearest;
        }
    }
}
