using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StringComparsions;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    /// <summary>
    /// The classic preview search (every mode but Smart): for each item of a parent (the files of
    /// a folder, the materials of a library) the images named after it are collected from the
    /// folders the search settings name and written to its gallery.
    /// </summary>
    /// <typeparam name="TParent">What the items are searched under (a folder, a material library).</typeparam>
    /// <typeparam name="TItem">An item that gets previews.</typeparam>
    public abstract class AssignPreviewBase<TParent, TItem>
    {
        private const string FileNameToken = "FileName";

        protected readonly string _filterDirNames;
        protected readonly DirectoryFilter _filterType;

        protected AssignPreviewBase(string filterDirNames, DirectoryFilter filterType, List<string> sortingHigh, List<string> sortingLow, List<string> exclusions)
        {
            _filterDirNames = filterDirNames;
            _filterType = filterType;
            Exclusions = exclusions?.Where(e => !string.IsNullOrWhiteSpace(e)).ToArray() ?? Array.Empty<string>();
            if ((sortingHigh?.Count ?? 0) > 0 || (sortingLow?.Count ?? 0) > 0)
                Sorting = new FilenameComparer(sortingHigh?.ToArray(), sortingLow?.ToArray());
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>Writes what was assigned; set by the dialog.</summary>
        public AutoLogger Logger { get; set; }

        /// <summary>The gallery's priority masks, or null without any.</summary>
        public FilenameComparer Sorting { get; }

        /// <summary>The gallery's exclusion words.</summary>
        protected string[] Exclusions { get; }

        /// <summary>Cleared by Stop; the search ends at its next check.</summary>
        protected bool Processing { get; set; }

        public int AssignedFiles { get; protected set; }

        public int AssignedPreviews { get; protected set; }

        public abstract void StartSearch(TParent parent, TItem[] items, List<string> thumbExtensions, ref int directories, SearchSettings searchSettings);

        public void Stop()
        {
            Processing = false;
        }

        protected void UpdateProgress()
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));
        }

        protected void UpdateProgressLabel(string directory)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, directory));
        }

        /// <summary>
        /// Adds the found images that are previews of the item: of a thumbnail type, fitting the
        /// suffix pattern, or (Fuzzy) with a name close enough to the item's.
        /// </summary>
        protected void AddThumbnail(string fileName, Regex suffixRegex, IEnumerable<string> found, List<string> thumbExtensions, List<string> candidates, SearchSettings searchSettings)
        {
            foreach (var file in found)
            {
                if (thumbExtensions != null && thumbExtensions.Count > 0 && !thumbExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                    continue;
                var name = Path.GetFileName(file);
                if (searchSettings.SuffixMethod == Suffix.Fuzzy)
                {
                    // The pattern strips what may follow the name (numbers, view words) before comparing.
                    var stem = Path.GetFileNameWithoutExtension(file);
                    if (suffixRegex != null) stem = suffixRegex.Replace(stem, string.Empty);
                    if (!IsSimilar(fileName, stem, searchSettings.FuzzyDifference)) continue;
                }
                else if (suffixRegex != null && !suffixRegex.IsMatch(name))
                {
                    continue;
                }
                if (!candidates.Contains(file, StringComparer.OrdinalIgnoreCase))
                    candidates.Add(file);
            }
        }

        private static bool IsSimilar(string name, string other, FuzzyDifference difference)
        {
            if (string.IsNullOrWhiteSpace(other)) return false;
            var longest = Math.Max(name.Length, other.Length);
            var allowed = difference == FuzzyDifference.VerySimilar ? 0.1
                : difference == FuzzyDifference.Similar ? 0.25
                : difference == FuzzyDifference.Different ? 0.4
                : 0.6;
            return Levenshtein.GetDistance(name, other) <= Math.Floor(longest * allowed);
        }

        /// <summary>
        /// The folders below <paramref name="directory"/>, <paramref name="level"/> levels deep
        /// beyond the first, whose path passes the folder filter; &lt;FileName&gt; in the filter
        /// stands for the item's name.
        /// </summary>
        protected List<string> GetPreviewDirectories(string directory, string fileName, string filterDirNames, DirectoryFilter filterType, int level)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory)) return result;
            var filter = string.IsNullOrWhiteSpace(filterDirNames)
                ? null
                : Regex.Replace(filterDirNames, "<" + FileNameToken + ">", "<" + fileName + ">", RegexOptions.IgnoreCase);
            var current = new List<string> { directory };
            for (var depth = 0; depth <= Math.Max(0, level) && current.Count > 0; depth++)
            {
                var next = new List<string>();
                foreach (var folder in current)
                {
                    try { next.AddRange(Directory.GetDirectories(folder)); }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
                }
                result.AddRange(next.Where(dir => PassesFilter(dir, filter, filterType)));
                current = next;
            }
            return result;
        }

        private static bool PassesFilter(string directory, string filter, DirectoryFilter filterType)
        {
            if (string.IsNullOrWhiteSpace(filter) || filter.Trim() == "*") return true;
            if (filterType == DirectoryFilter.Regex) return Regex.IsMatch(directory, filter, RegexOptions.IgnoreCase);
            var names = Regex.Matches(filter, @"<([^<>]*)>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).Where(n => n.Length > 0).ToList();
            if (names.Count == 0) names.Add(filter.Trim());
            var folderName = Path.GetFileName(directory.TrimEnd('\\', '/'));
            var match = names.Any(n => Regex.IsMatch(folderName, "^" + Regex.Escape(n.Replace(".*", "*")).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
            return filterType == DirectoryFilter.Exclude ? !match : match;
        }

        /// <summary>The item and the previews it got, in the log.</summary>
        protected void WriteLog(string fileName, string file, List<string> previews)
        {
            Logger?.Write(fileName + " (" + file + "): " + previews.Count + " preview(s)" + string.Concat(previews.Select(p => Environment.NewLine + "    " + p)));
        }
    }
}
