using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Finder;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// The matcher of assets (high-poly models) and preview images
    /// </summary>
    public abstract partial class BasePreviewMatcher : IDisposable
    {
        protected readonly string _filterDirNames;
        protected readonly AssignPreviews.DirectoryFilter _filterType;
        private readonly string[] Exclusions;
        #region Sorting
        protected readonly List<string> _sortingHighRules;
        protected readonly List<string> _sortingLowRules;
        protected readonly List<string> _exclusionRules;
        #endregion


        private const string DIR_NAME_FILE_NAME = "FileName";

        // Minimum length of a common substring to be considered
        private const int MinMatchLength = 5;

        // Score multiplier for a common directory
        private const int SameFolderBonus = 50;

        // Score for an image the PDF converter rendered of the model's own PDF
        // - above SameFolderBonus, which it partly lost because it sits inside
        //   a pdf-images subfolder instead of next to the PDF.
        private const int PdfCatalogImageScore = 1100;

        // Weights for different match types
        // Maximum score is 3000
        private const int ExactPartMatchWeight = 10;       // Exact match of the part
        private const int PartialMatchWeight = 5;         // Partial string match
        private const int LongestSubstringWeight = 2;      // long common substring

        protected readonly HashSet<string> _assetHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _previewHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        protected readonly List<ParentItem> _assets = new List<ParentItem>();
        private readonly List<PreviewFile> _previews = new List<PreviewFile>();
        private readonly Dictionary<string, List<PreviewFile>> _previewsByDirectory = new Dictionary<string, List<PreviewFile>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// No comparer is needed, because every part is already lower-cased by NormalizeNumber.
        /// </summary>
        private readonly Dictionary<string, List<PreviewFile>> _previewsByPart = new Dictionary<string, List<PreviewFile>>();
        /// <summary>
        /// Written concurrently by BuildMatchDatabase. The other collections are only read during
        /// that phase.
        /// </summary>
        private readonly ConcurrentDictionary<ParentItem, List<AssetPreviewMatch>> _matchesCache = new ConcurrentDictionary<ParentItem, List<AssetPreviewMatch>>();
        private readonly ConcurrentDictionary<string, bool> _excludedCache = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private bool _disposed;
        protected int numProcessedDirs;
        private volatile bool Stopped;
        private static int _lastProgressTick;
        private const int ProgressIntervalMs = 50;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Sink for scan/topology diagnostics; writes via the shared writer. Null in tests - then no-op.
        /// </summary>
        public Action<string> Log { get; set; }

        /// <summary>
        /// Cached filesystem snapshot; only injected by the GUI. Null - direct reads.
        /// </summary>
        public PreviewScanCache ScanCache { get; set; }

        private List<string> GetSubdirectories(string root, int level)
            => (ScanCache != null
                ? ScanCache.GetDirectories(root, level)
                : SystemSearch.GetDirectories(root, "*", level, true)).ToList();

        /// <summary>
        /// Full key prefix for the preview cache: class + exclusion rules + '|' + thumb pattern.
        /// Built once, reused as the base for Concat. Different matchers - distinct keys/snapshots.
        /// </summary>
        private string _previewCacheKeyPrefix;
        private string PreviewCacheKeyPrefix
            => _previewCacheKeyPrefix
                ?? (_previewCacheKeyPrefix = GetType().Name + "|" + string.Join("\u0001", Exclusions ?? Array.Empty<string>()) + "|");

        #region Sorting
        /// <summary>
        /// Sorting rules comparer
        /// </summary>
        public AssignPreviews.FilenameComparer Sorting { get; }

        protected BasePreviewMatcher(string dirsFilter, AssignPreviews.DirectoryFilter filterType, List<string> sortingHigh, List<string> sortingLow, List<string> exclusions)
        {
            // Sorting stays null when both lists are empty. sortingHigh and sortingLow must be
            // non-null, while exclusions may be null.
            if (sortingHigh.Count > 0 || sortingLow.Count > 0)
                Sorting = new AssignPreviews.FilenameComparer(sortingHigh.ToArray(), sortingLow.ToArray());

            _filterDirNames = dirsFilter;
            _filterType = filterType;
            Exclusions = exclusions?.ToArray();
            _sortingHighRules = sortingHigh;
            _sortingLowRules = sortingLow;
            _exclusionRules = exclusions;
        }


        /// <summary>
        /// A filter of "*" counts as no filter.
        /// </summary>
        internal bool HasDirsFilter
            => !string.IsNullOrWhiteSpace(_filterDirNames) && _filterDirNames.Trim() != "*";


        /// <summary>
        /// Filter the preview's directory when the filter rules refer to the file name
        /// </summary>
        /// <param name="asset">The asset</param>
        /// <param name="preview">The preview whose directory is checked</param>
        /// <returns></returns>
        private bool FilterDirectoryByFileName(ParentItem asset, PreviewFile preview)
        {
            // Only a non-regex filter containing the <FileName> token restricts previews per
            // model. Any other setting accepts every preview here, because folders were already
            // filtered during the scan.
            if (string.IsNullOrWhiteSpace(_filterDirNames) || _filterType == AssignPreviews.DirectoryFilter.Regex)
                return true;

            if (!_filterDirNames.Contains("<" + DIR_NAME_FILE_NAME + ">", true))
                return true;

            var directory = Path.GetDirectoryName(preview.FullPath);
            var modelName = Regex.Escape(Path.GetFileNameWithoutExtension(asset.FileName ?? string.Empty));
            var filter = Regex.Replace(_filterDirNames, Regex.Escape("<" + DIR_NAME_FILE_NAME + ">"), m => "<" + modelName + ">", RegexOptions.IgnoreCase);
            return FilterDirectory(directory, filter, _filterType);
        }

        private bool FilterDirectory(string directory, string dirsFilter, AssignPreviews.DirectoryFilter filter)
        {
            // An empty filter or "*" lets every folder through, whatever the filter type.
            if (string.IsNullOrWhiteSpace(_filterDirNames) || _filterDirNames.Trim() == "*")
                return true;

            var trimed = dirsFilter.Trim();
            if (filter == AssignPreviews.DirectoryFilter.Regex)
            {
                var regFilter = new Regex(dirsFilter, RegexOptions.IgnoreCase);
                return regFilter.IsMatch(directory);
            }

            var dirNames = new List<string>();
            if (!string.IsNullOrWhiteSpace(trimed) && filter != AssignPreviews.DirectoryFilter.Regex)
            {
                // The capturing group makes Regex.Split keep the "<...>" tokens in its output.
                // Only bracketed tokens become folder names, and text outside brackets is dropped.
                string pattern = @"(\<(?:\<??[^\<]*?\>))";
                var tok = new Regex(pattern);
                var tokens = tok.Split(trimed);
                if (tokens.Length == 0)
                {
                    dirNames.Add(trimed.Trim());
                }
                else
                {
                    foreach (string token in tokens)
                    {
                        if (token.StartsWith("<") && token.EndsWith(">"))
                        {
                            string name = token.TrimStart('<').TrimEnd('>').Trim();
                            if (!string.IsNullOrWhiteSpace(name))
                            {
                                if (filter != AssignPreviews.DirectoryFilter.Regex)
                                    name = name.Replace(".*", "*");
                                if (!dirNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                                    dirNames.Add(name);
                            }
                        }
                    }
                }
            }

            // A single Include name is matched against the last folder name only, anchored at its
            // end. "<Previews>" accepts "C:\m\000_Previews".
            if (dirNames.Count == 1 && filter == AssignPreviews.DirectoryFilter.Include)
            {
                var dirName = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar));
                var regDirName = new Regex($"({dirNames[0].Replace(".*", "*").Replace("*", ".*")})$", RegexOptions.IgnoreCase);
                return regDirName.IsMatch(dirName);
            }

            if (dirNames.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < dirNames.Count; i++)
            {
                var name = dirNames[i];
                name = name.Replace(".*", "*");
                name = name.Replace("*", ".*");
                dirNames[i] = name;
            }

            var word = string.Empty;
            word = string.Join("|", dirNames);

            // Several names form one alternation anchored at the end of the full path. Exclude
            // accepts any path that does not end in one of them.
            var regFilter2 = new Regex($"({word})$", RegexOptions.IgnoreCase);
            switch (filter)
            {
                case AssignPreviews.DirectoryFilter.Include:
                    return regFilter2.IsMatch(directory);
                case AssignPreviews.DirectoryFilter.Exclude:
                    return !regFilter2.IsMatch(directory);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Split the preview into parts
        /// </summary>
        protected static List<string> SplitIntoParts(string fileName)
        {
            var withoutExt = Path.GetFileNameWithoutExtension(fileName);
            var parts = Regex.Split(withoutExt, @"[\s_\-.\(\)]+");
            return parts
                .Where(p => p.Length >= 2)
                .Select(NormalizeNumber)
                .ToList();
        }

        /// <summary>
        /// Normalize the number
        /// </summary>
        private static string NormalizeNumber(string part)
        {
            var p = part.ToLowerInvariant();
            // if this is a digit
            if (p.Length >= 2 && p.All(c => c >= '0' && c <= '9'))
            {
                // Numeric parts compare equal whatever their zero padding, up to three digits.
                // "01" and "001" both become "001", "12" becomes "012", "1234" stays as is, and
                // "00" becomes "000". Every numeric part reaching here is at least 3 characters
                // long, so it always passes the length >= 3 filters of the part index and of
                // common parts.
                return p.TrimStart('0').PadLeft(3, '0');
            }
            return p;
        }

        /// <summary>
        /// Create a part for the normalized name
        /// </summary>
        protected static string CreateNormalizedName(IEnumerable<string> parts)
            => string.Join("_", parts);

        /// <summary>
        /// Match for a longest common substring
        /// </summary>
        private static string LongestCommonSubstring(string str1, string str2, int minLength = MinMatchLength)
        {
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                return string.Empty;

            if (str1.Length < minLength || str2.Length < minLength)
                return string.Empty;

            int maxLength = 0;
            int endIndex = 0;

            // Two DP rows of length str2.Length + 1 replace the full table. current[j + 1] is the
            // length of the common run ending at str1[i] and str2[j]. "oak_table_001" and
            // "table_002" yield "table_00" (8 characters, worth 16 points).
            var prev = new int[str2.Length + 1];
            var current = new int[str2.Length + 1];

            for (int i = 0; i < str1.Length; i++)
            {
                for (int j = 0; j < str2.Length; j++)
                {
                    if (str1[i] == str2[j])
                    {
                        current[j + 1] = prev[j] + 1;

                        if (current[j + 1] > maxLength)
                        {
                            maxLength = current[j + 1];
                            // endIndex is the start of the best run in str1, as Substring below
                            // needs it.
                            endIndex = i - maxLength + 1;
                        }
                    }
                    else
                    {
                        current[j + 1] = 0;
                    }
                }

                (prev, current) = (current, prev);
                // After the swap, "current" holds the row from two steps back, so it must be
                // zeroed before reuse.
                Array.Clear(current, 0, current.Length);
            }

            // Return nothing if the match length is too short
            if (maxLength < minLength)
                return string.Empty;

            return str1.Substring(endIndex, maxLength);
        }

        protected void UpdateProgress()
        {
            var ticks = Environment.TickCount;
            // Casting the difference to uint keeps the throttle working when Environment.TickCount
            // wraps from int.MaxValue to negative values. For example, last = int.MaxValue - 10
            // and now = int.MinValue + 39 give a difference of 50, so the event still fires.
            // _lastProgressTick is static, so all matcher instances share one 50 ms throttle.
            if (unchecked((uint)(ticks - _lastProgressTick)) < ProgressIntervalMs)
                return;
            _lastProgressTick = ticks;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));
        }

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="directory"></param>
        protected void UpdateProgressLabel(string directory)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, directory));
        }

        /// <summary>
        /// Stop the scan process if it was requested by the user
        /// </summary>
        public void Stop() => Stopped = true;

        public bool IsStopped => Stopped;

        /// <summary>
        /// The matcher's own notion of a bare texture/map file name (see UvToPreviewMatcher);
        /// the preview indexer turns such files' parts into a damping "texture set" score.
        /// </summary>
        protected virtual bool IsTextureName(string fileName) => false;

        /// <summary>
        /// True for a preview that is itself another model's representation (a model in its
        /// own folder with a shared name): such a preview is only a candidate when its asset
        /// sits in that preview's own folder.
        /// </summary>
        protected virtual bool HasOwnModel(PreviewFile preview) => false;

        /// <summary>
        /// True when a folder holds exactly one model (the UV-to-preview pairing guarantee:
        /// every .max there serves the same picture, e.g. a cabinet with target/open variants).
        /// Single-model folders qualify as "own folder" when they are siblings.
        /// </summary>
        protected virtual bool IsSingleModelFolder(string directory) => false;

        /// <summary>
        /// True when neither folder contains the other's path (so they are siblings).
        /// </summary>
        private static bool IsSiblingFolder(string assetDirectory, string previewDirectory)
        {
            if (string.IsNullOrEmpty(assetDirectory) || string.IsNullOrEmpty(previewDirectory))
                return false;
            // The trailing separator keeps "C:\a\bc" from being taken as inside "C:\a\b".
            var asset = assetDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var preview = previewDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return !asset.StartsWith(preview, StringComparison.OrdinalIgnoreCase) && !preview.StartsWith(asset, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reset of the matcher
        /// </summary>
        public void Clear()
        {
            _assets.Clear();
            _previews.Clear();
            _matchesCache.Clear();
            _previewsByDirectory.Clear();
            _previewsByPart.Clear();
            _assetHash.Clear();
            _previewHash.Clear();
            _excludedCache.Clear();
            numProcessedDirs = 0;
        }

        /// <summary>
        /// The matcher has not been scanned yet: no models and no previews to pair.
        /// </summary>
        public bool IsEmpty() => _assets.Count == 0 && _previews.Count == 0;

        /// <summary>
        /// Get the count of the processed items
        /// </summary>
        public (int processedDirectories, int assets, int previews, int matches) GetCounts()
        {
            // Counts models that still hold at least one match after conflict resolution.
            var matches = _matchesCache.Count(kvp => kvp.Value.Count > 0);
            return (numProcessedDirs, _assets.Count, _previews.Count, matches);
        }

        #region Scan
        /// <summary>
        /// Processing of thumbnails in depending on search criteria
        /// </summary>
        internal void ScanPreviews(List<string> directories, List<string> thumbExtensions, AssignPreviews.SearchSettings searchSettings)
        {
            // Insert the directories with previews ('C:\model-3d\000_Previews') and with the third-party images ('C:\model-3d\000_Model-merged\pdf-images')
            var allowedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            thumbExtensions = thumbExtensions.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            for (int i = 0; i < thumbExtensions.Count; i++)
            {
                var ext = thumbExtensions[i];
                // Remove all leading '*' and add a single '*' Ex.: '*.png'
                thumbExtensions[i] = '*' + ext.TrimStart('*');
            }

            foreach (var root in directories)
            {
                if (!Directory.Exists(root))
                {
                    Console.WriteLine($"Warning: Directory not found - {root}");
                    continue;
                }

                UpdateProgress();
                UpdateProgressLabel(root);


                // The images our converter rendered from the asset's own PDF
                // sit in a pdf-images subfolder no matter which search mode is
                // active - index it whenever it exists (guarded against a
                // search that already covered it as a subdirectory).
                var pdfImages = Path.Combine(root, "pdf-images");
                // HashSet.Add returns false for a folder already indexed, so pdf-images is scanned
                // at most once per ScanPreviews call, whichever mode reaches it first.
                if (Directory.Exists(pdfImages) && allowedDirectories.Add(pdfImages))
                    AddPreviews(pdfImages);

                void scanSameDirectory()
                {
                    AddPreviews(root);
                    allowedDirectories.Add(root);
                }

                // Find in the same directory only
                if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.SameDirectory) && 
                    !searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.NearestDirectories))
                {
                    scanSameDirectory();
                }

                // Recursive scan of subdirectories (all or custom)
                if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.SubDirectories))
                {
                    if (FilterDirectory(root, _filterDirNames, _filterType))
                    {
                        var subDirs = GetSubdirectories(root, searchSettings.SubDirectoriesLevel);
                        subDirs.RemoveAll(dir => !FilterDirectory(dir, _filterDirNames, _filterType));
                        subDirs.AddUnique(root, true);
                        foreach (var sub in subDirs)
                        {
                            // allowedDirectories spans all roots. A shared folder is indexed and
                            // counted in numProcessedDirs only once.
                            if (!allowedDirectories.Contains(sub))
                            {
                                allowedDirectories.Add(sub);
                                UpdateProgressLabel(sub);
                                numProcessedDirs++;
                                // Stop leaves the previews indexed so far in place and ends the
                                // whole scan, not just this root.
                                if (Stopped) return;
                                AddPreviews(sub);
                            }
                        }
                    }
                    else if (!searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.ParentDirectory))
                    {
                        // A root that fails the directory filter skips the custom, parent and
                        // nearest modes, unless the parent mode is on.
                        continue;
                    }
                }

                // Find in selected directories
                if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.CustomDirectories))
                {
                    if (searchSettings.Directories.Length != 0)
                    {
                        if (FilterDirectory(root, _filterDirNames, _filterType))
                        {
                            foreach (var dir in searchSettings.Directories)
                            {
                                var subDirs = new List<string>();
                                if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.SubDirectories))
                                {
                                    if (!FilterDirectory(dir, _filterDirNames, _filterType))
                                        continue;

                                    subDirs = GetSubdirectories(dir, searchSettings.SubDirectoriesLevel);

                                    subDirs.RemoveAll(dir => !FilterDirectory(dir, _filterDirNames, _filterType));
                                }
                                // Insert the directory
                                if (!subDirs.Contains(dir))
                                    subDirs.Insert(0, dir);

                                UpdateProgressLabel(dir);
                                foreach (var sub in subDirs)
                                {
                                    if (!allowedDirectories.Contains(sub))
                                    {
                                        allowedDirectories.Add(sub);
                                        UpdateProgressLabel(sub);
                                        numProcessedDirs++;
                                        if (Stopped) return;
                                        AddPreviews(sub);
                                    }
                                }
                            }
                        }
                        else if (!searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.ParentDirectory))
                        {
                            continue;
                        }
                    }
                }
                // Find in the parent directory
                // (notes: subfolders in the target folder are replaced by 
                // _sub files in the parent folder when importing)
                if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.ParentDirectory))
                {
                    var parentLevel = searchSettings.ParentDirectoryLevel;
                    var parentDir = root;
                    // The loop runs ParentDirectoryLevel + 1 times. Level 0 indexes the parent,
                    // and level 1 indexes the parent and the grandparent.
                    while (parentLevel >= 0 && !string.IsNullOrWhiteSpace(parentDir))
                    {
                        parentDir = AssetPath.GetDirectoryName(parentDir);
                        parentLevel--;
                        if (Stopped)
                            return;
                        if (!string.IsNullOrWhiteSpace(parentDir) && allowedDirectories.Add(parentDir))
                        {
                            AddPreviews(parentDir);
                        }
                    }
                    if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.SubDirectories))
                    {
                        // Subdirectories are taken from the topmost parent reached, not from each
                        // intermediate level.
                        var parentDirs = GetSubdirectories(parentDir, searchSettings.SubDirectoriesLevel);
                        parentDirs.RemoveAll(dir => !FilterDirectory(dir, _filterDirNames, _filterType));
                        foreach (var sub in parentDirs)
                        {
                            if (!allowedDirectories.Contains(sub))
                            {
                                allowedDirectories.Add(sub);
                                UpdateProgressLabel(sub);
                                numProcessedDirs++;
                                if (Stopped) return;
                                AddPreviews(sub);
                            }
                        }
                    }
                }
                // Find in the nearest directories
                if (searchSettings.SearchFlags.HasFlag(AssignPreviews.SearchDirs.NearestDirectories))
                {
                    // Get the counter directory ('C:\Models\SEARCH\000_merged' -> 'C:\Models\SEARCH')
                    // 000_merged
                    //    └─◼ SortingCabinets
                    //    └─◼ Organizers
                    //    └─◼ Holders
                    var parentDir = AssetPath.GetDirectoryName(root);
                    var sameParentDirs = GetSubdirectories(parentDir, searchSettings.SubDirectoriesLevel);

                    sameParentDirs.RemoveAll(dir => !FilterDirectory(dir, _filterDirNames, _filterType));

                    sameParentDirs.AddUnique(root, true);

                    // Get the folders from the 'parentDir'
                    foreach (var sub in sameParentDirs)
                    {
                        if (!allowedDirectories.Contains(sub))
                        {
                            allowedDirectories.Add(sub);
                            UpdateProgressLabel(sub);
                            numProcessedDirs++;
                            if (Stopped) return;
                            AddPreviews(sub);
                        }
                    }
                }
            }

            Console.WriteLine($"Found {_previews.Count} previews");

            void AddPreviews(string directory, SearchOption searchOption = SearchOption.TopDirectoryOnly)
            {
                // Only top-level folders are stable across scans (subfolder
                // counts feed the topology check) - cache just those
                var scan = searchOption == SearchOption.TopDirectoryOnly ? ScanCache : null;
                foreach (var extension in thumbExtensions)
                {
                    List<string> files;
                    if (scan == null || !scan.TryGetFiles(directory, extension, out files))
                    {
                        try
                        {
                            files = SystemSearch.EnumerateFiles(directory, extension, searchOption).ToList();
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException or ArgumentException)
                        {
                            // Path defeats Directory.EnumerateFiles or cannot be read - skip it.
                            // A missing preview is non-destructive, and that folder's models
                            // simply get no preview image rather than aborting the scan.
                            Log?.Invoke($"[Scan] {directory}: skipped, folder cannot be read for previews (path length {directory.Length}): {ex.GetType().Name}: {ex.Message}");
                            // A null entry marks the folder as unreadable for this pattern, so a
                            // later scan through the cache skips it without retrying. The return
                            // also skips the remaining extensions for this folder and the progress
                            // tick.
                            scan?.SetFiles(directory, extension, null);
                            return;
                        }

                        scan?.SetFiles(directory, extension, files);
                    }
                    // A null from an earlier failed read, cached or not, ends this folder's
                    // indexing.
                    if (files == null)
                        return;

                    // The cached preview list depends on the matcher type, the exclusion rules and
                    // the extension pattern. A list built by another subclass, with different
                    // texture flags, or by other rules is never reused.
                    var cacheKey = string.Concat(PreviewCacheKeyPrefix, extension);
                    List<PreviewFile> previews;
                    if (scan == null || !scan.TryGetPreviews(directory, cacheKey, out previews))
                    {
                        previews = BuildPreviews(files);
                        scan?.SetPreviews(directory, cacheKey, previews);
                    }

                    foreach (var preview in previews)
                    {
                        // A path already indexed is skipped (case-insensitive), so a folder
                        // reached through several search modes or roots never duplicates previews
                        // or index entries.
                        if (!_previewHash.Add(preview.FullPath))
                            continue;

                        _previews.Add(preview);

                        if (!_previewsByDirectory.ContainsKey(preview.Directory))
                            _previewsByDirectory[preview.Directory] = new List<PreviewFile>();
                        _previewsByDirectory[preview.Directory].Add(preview);

                        foreach (var part in preview.Parts)
                        {
                            // The length rule must match the one in GetCandidatePreviews. A part
                            // indexed here but skipped there, or the reverse, would silently lose
                            // candidates.
                            if (part.Length < 3) continue;
                            if (!_previewsByPart.ContainsKey(part))
                                _previewsByPart[part] = new List<PreviewFile>();
                            _previewsByPart[part].Add(preview);
                        }
                    }
                }

                UpdateProgress();
            }
        }

        private List<PreviewFile> BuildPreviews(IEnumerable<string> files)
        {
            var result = new List<PreviewFile>();
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var parts = SplitIntoParts(fileName);
                result.Add(new PreviewFile
                {
                    FullPath = file,
                    FileName = fileName,
                    Directory = Path.GetDirectoryName(file),
                    Parts = parts,
                    NormalizedName = CreateNormalizedName(parts),
                    PartsSet = new HashSet<string>(parts),
                    IsTextureName = IsTextureName(fileName),
                });
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Number of folder steps between the directories of two files (0 for the same folder)
        /// </summary>
        private static int GetDirectoryDistance(string path1, string path2)
        {
            var dir1 = Path.GetDirectoryName(path1);
            var dir2 = Path.GetDirectoryName(path2);
            if (string.Equals(dir1, dir2, StringComparison.OrdinalIgnoreCase))
                return 0;

            var parts1 = dir1.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var parts2 = dir2.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            int common = 0;
            int count = Math.Min(parts1.Length, parts2.Length);
            for (int i = 0; i < count; i++)
            {
                if (!string.Equals(parts1[i], parts2[i], StringComparison.OrdinalIgnoreCase))
                    break;
                common++;
            }

            // Steps up from the first folder to the common ancestor plus steps down to the second.
            // "C:\a\b" and "C:\a\c\d" share "C:" and "a", so the distance is 1 + 2 = 3.
            return parts1.Length - common + (parts2.Length - common);
        }

        /// <summary>
        /// Check the previews for conflicts
        /// </summary>
        public void ResolvePreviewConflicts()
        {
            Dictionary<string, List<(ParentItem, AssetPreviewMatch, int)>> previewToAssets;
            previewToAssets = new Dictionary<string, List<(ParentItem, AssetPreviewMatch, int)>>();
            foreach (var kvp in _matchesCache)
            {
                var asset = kvp.Key;
                var matches = kvp.Value;
                // Every candidate of a model takes part, not only its best one. A model can
                // therefore lose a lower-ranked candidate, and its list stays sorted, so First()
                // remains its best surviving image.
                foreach (var match in matches)
                {
                    var previewPath = match.Preview.FullPath;
                    if (!previewToAssets.ContainsKey(previewPath))
                    {
                        previewToAssets[previewPath] = new List<(ParentItem, AssetPreviewMatch, int)>();
                    }
                    // Calculate the distance from the asset to the preview (closer is better)
                    int distance = GetDirectoryDistance(asset.FullPath, previewPath);
                    previewToAssets[previewPath].Add((asset, match, distance));
                }
            }

            int conflictsFound = 0;
            int conflictsResolved = 0;

            foreach (var kvp in previewToAssets)
            {
                string previewPath = kvp.Key;
                List<(ParentItem Asset, AssetPreviewMatch Match, int Distance)> assetsForPreview = kvp.Value;

                // If there are rejections, we are looking for a conflict
                if (assetsForPreview.Count > 1)
                {
                    conflictsFound++;

                    // We group by extension
                    var groupedByExtension = assetsForPreview.GroupBy(x => x.Item1.Extension).ToList();
                    foreach (var extGroup in groupedByExtension)
                    {
                        if (extGroup.Count() > 1)
                        {
                            // The nearest folder wins first, then the higher score, then the
                            // shorter model file name. A full tie keeps the order of the
                            // enumeration.
                            var sorted = extGroup
                                .OrderBy(m => m.Item3)  // sort by distance (closer is better)
                                .ThenByDescending(m => m.Item2.Score)     // then by the Rank (more is better)
                                .ThenBy(m => m.Item1.FileName.Length)       // then by the full file name (shorter is better)
                                .ToList();

                            // The first one (the best) keeps the preview,
                            // all the others lose it
                            for (int i = 1; i < sorted.Count; i++)
                            {
                                var loser = sorted[i];
                                // Removal of preview
                                if (_matchesCache.ContainsKey(loser.Item1))
                                {
                                    // If there are no previews left, we just leave the list empty
                                    _matchesCache[loser.Item1]
                                        .RemoveAll(m => string.Equals(m.Preview.FullPath, previewPath, StringComparison.OrdinalIgnoreCase));
                                }
                            }

                            // This counts contested extension groups, not removed links.
                            conflictsResolved++;
                        }
                    }
                }
            }

            Console.WriteLine($"\nConflicts found: {conflictsFound}");
            Console.WriteLine($"Conflicts resolved (one extension): {conflictsResolved}");
        }

        /// <summary>
        /// When a preview carries the model's own name in its folder, the model's
        /// candidates are limited to that folder
        /// </summary>
        protected virtual bool SameNameNeighborLimitsSearch => false;

        /// <summary>
        /// Lookups for this model's own PDF renders are allowed below its
        /// directory (UV-to-preview: only specially named models own one;
        /// system asset formats render their PDF into a per-model folder
        /// even without the marker).
        /// </summary>
        protected virtual bool UsesPdfCatalog(ParentItem asset) => true;

        private static string GetStemKey(string directory, string fileName)
            => (directory ?? string.Empty) + "\\" + Path.GetFileNameWithoutExtension(fileName ?? string.Empty);

        /// <summary>
        /// Forced best candidates for a model that owns a PDF: every image the
        /// PDF converter rendered from that exact PDF (media-pdf-{stem})
        /// becomes a maximal match, with score above SameFolderBonus.
        /// </summary>
        private List<AssetPreviewMatch> GetCatalogMatches(ParentItem asset, bool includeDetails)
        {
            var result = new List<AssetPreviewMatch>();
            var catalogFolder = Path.Combine(asset.Directory ?? string.Empty, "pdf-images");
            // Catalog matches require the model's own pdf-images folder to have been indexed by
            // the scan and to be current. An unscanned folder yields none, even if it exists on
            // disk.
            if (!UsesPdfCatalog(asset)
                || !_previewsByDirectory.TryGetValue(catalogFolder, out var candidates)
                || !PdfCatalogPreviewResolver.IsCatalogFolderCurrent(catalogFolder))
                return result;

            foreach (var preview in candidates
                .Where(p => PdfCatalogPreviewResolver.IsCatalogImageOf(asset.FullPath, p.FullPath))
                .Where(p => !IsExcludedFor(asset.Directory, p))
                .OrderBy(p => PdfCatalogPreviewResolver.GetCatalogImageIndex(p.FullPath))
                .ThenBy(p => p.FileName, StringComparer.OrdinalIgnoreCase))
            {
                var match = new AssetPreviewMatch { Asset = asset, Preview = preview, Score = PdfCatalogImageScore };
                if (includeDetails)
                    match.MatchDetails.Add($"PDF CATALOG IMAGE OF THE MODEL: +{PdfCatalogImageScore}");
                result.Add(match);
            }
            return result;
        }

        /// <summary>
        /// Get a list of candidate previews
        /// </summary>
        /// <returns>List of candidates</returns>
        private HashSet<PreviewFile> GetCandidatePreviews(ParentItem asset, bool sameFolderOnly = false)
        {
            var candidates = new HashSet<PreviewFile>();

            // Previews in the model's own folder are always candidates. Others qualify only
            // through a shared part of 3 or more characters, matching the indexing rule in
            // AddPreviews.
            if (_previewsByDirectory.TryGetValue(asset.Directory, out var sameDirPreviews))
            {
                foreach (var p in sameDirPreviews)
                    if (!IsExcludedFor(asset.Directory, p))
                        candidates.Add(p);
            }
            // Only the previews of the asset's own folder when requested
            if (sameFolderOnly)
                return candidates;

            foreach (var part in asset.Parts)
            {
                if (part.Length < 3) continue;
                if (!_previewsByPart.ContainsKey(part)) continue;
                foreach (var p in _previewsByPart[part])
                    if (!IsExcludedFor(asset.Directory, p))
                        candidates.Add(p);
            }
            return candidates;
        }

        /// <summary>
        /// Upper bound on the match score between an asset and a preview: a match requires a shared part (10 per char)
        /// or a shared 5+ char substring (2 per char), and a same-folder pair then has a 50 bonus on top.
        /// </summary>
        private static bool CanReachScore(ParentItem asset, PreviewFile preview, int minScore)
        {
            // Any shared part, or an identical name, may score high, so such a pair is always
            // scored. Otherwise only the same-folder bonus plus 2 per character of the shorter
            // name is reachable. With minScore 100 and a 20-character shorter name, 50 + 40 = 90,
            // so the pair is skipped. With the default minScore 20 the bound always passes.
            if (asset.NormalizedName == preview.NormalizedName || asset.PartsSet.Overlaps(preview.PartsSet))
                return true;

            var sharedLen = Math.Min(asset.NormalizedName.Length, preview.NormalizedName.Length);
            return SameFolderBonus + sharedLen * 2 >= minScore;
        }

        /// <summary>
        /// Quick check for match
        /// </summary>
        private static bool QuickCheck(ParentItem asset, PreviewFile preview)
        {
            // At least some matches of the parts
            if (!asset.PartsSet.Overlaps(preview.PartsSet))
            {
                // Or a general fragment
                if (asset.NormalizedName.Length < 5 || preview.NormalizedName.Length < 5)
                    return false;

                // Check for some matching characters
                bool hasCommonChars = false;
                foreach (char c in asset.NormalizedName)
                {
                    if (preview.NormalizedName.Contains(c))
                    {
                        hasCommonChars = true;
                        break;
                    }
                }
                if (!hasCommonChars)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// CONTINUITY CHECK
        /// </summary>
        private static bool CheckSequenceContinuity(
            List<string> assetParts,
            List<string> previewParts,
            List<string> commonParts)
        {
            if (commonParts.Count <= 1)
                return true;

            // Get the items of common parts
            List<int> assetPositions = new List<int>();
            List<int> previewPositions = new List<int>();

            foreach (var part in commonParts)
            {
                int assetPos = assetParts.IndexOf(part);
                int previewPos = previewParts.IndexOf(part);

                if (assetPos >= 0 && previewPos >= 0)
                {
                    assetPositions.Add(assetPos);
                    previewPositions.Add(previewPos);
                }
            }

            if (assetPositions.Count <= 1)
                return true;

            // Sort by assetPos from smallest to largest items
            var indexes = Enumerable.Range(0, assetPositions.Count)
                .OrderBy(i => assetPositions[i])
                .ToList();

            // Checking the continuity of the sequence
            for (int i = 0; i < indexes.Count - 1; i++)
            {
                int idx1 = indexes[i];
                int idx2 = indexes[i + 1];

                // For the same example, the asset gap between oak and 001 is 2 while the preview
                // gap is 0, so the pair fails the continuity check. Gaps of 2 and 3 pass, while
                // gaps of 1 and 3 fail.
                int assetGap = assetPositions[idx2] - assetPositions[idx1] - 1;
                int previewGap = previewPositions[idx2] - previewPositions[idx1] - 1;

                // case 1: Break on the one side - exit
                if (assetGap > 0 && previewGap == 0)
                    return false;

                // case 2: Break on the other side - exit
                if (assetGap == 0 && previewGap > 0)
                    return false;

                // case 3: Breaks on both sides are allowed, but they must not differ too much
                if (assetGap > 0 && previewGap > 0)
                {
                    // The difference between gaps should not be more than 1
                    if (Math.Abs(assetGap - previewGap) > 1)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculate the quality of the sequence (number of breaks)
        /// </summary>
        private static int CalculateSequenceQuality(
            List<string> assetParts,
            List<string> previewParts,
            List<string> commonParts)
        {
            if (commonParts.Count <= 1)
                return 0;

            // Positions of the common parts
            List<int> assetPositions = new List<int>();
            List<int> previewPositions = new List<int>();

            foreach (var part in commonParts)
            {
                int assetPos = assetParts.IndexOf(part);
                int previewPos = previewParts.IndexOf(part);

                if (assetPos >= 0 && previewPos >= 0)
                {
                    assetPositions.Add(assetPos);
                    previewPositions.Add(previewPos);
                }
            }

            // Measure the distances between them
            if (assetPositions.Count <= 1)
                return 0;

            // Calculation of the scatter
            int assetSpread = assetPositions.Max() - assetPositions.Min() - (assetPositions.Count - 1);
            int previewSpread = previewPositions.Max() - previewPositions.Min() - (previewPositions.Count - 1);

            // The higher the scatter, the higher the penalty
            return (assetSpread + previewSpread) / 2 * 5;
        }

        /// <summary>
        /// Match calculation
        /// </summary>
        /// <param name="includeDetails">Gather details or not</param>
        private AssetPreviewMatch CalculateMatch(ParentItem asset, PreviewFile preview, bool includeDetails = false)
        {
            var result = new AssetPreviewMatch();
            result.Asset = asset;
            result.Preview = preview;
            result.Score = 0;

            // An image with the very same file name, extension included, is never a candidate
            // (ordinal, case-sensitive comparison). The same goes for an image whose folder fails
            // a <FileName> directory rule.
            if (asset.FileName == preview.FileName || !FilterDirectoryByFileName(asset, preview))
            {
                result.Score = -1_000_000;
                return result;
            }

            // Our own PDF renders are unconditional best candidates
            if (PdfCatalogPreviewResolver.IsInCatalogFolder(preview.FullPath))
            {
                // Any image inside a catalog folder is scored here and nowhere else. It gets 1100
                // only for its own model when the folder is current. For every other model it gets
                // -1,000,000, so a render of one PDF never pairs with another model by name.
                result.Score = UsesPdfCatalog(asset) && PdfCatalogPreviewResolver.IsCatalogFolderCurrent(preview.Directory)
                               && PdfCatalogPreviewResolver.IsCatalogImageOf(asset.FullPath, preview.FullPath)
                    ? PdfCatalogImageScore
                    : -1_000_000;
                if (includeDetails && result.Score > 0)
                    result.MatchDetails.Add($"PDF CATALOG IMAGE OF THE MODEL: +{PdfCatalogImageScore}");
                return result;
            }

            // A texture/map file (shared part damped to a weak texture-set score) must match exactly - never as a model preview
            if (preview.IsTextureName && asset.NormalizedName != preview.NormalizedName)
            {
                result.Score = -1_000_000;
                return result;
            }

            // Top priority - name match
            if (asset.NormalizedName == preview.NormalizedName)
            {
                result.Score = 1000;
                if (includeDetails)
                    result.MatchDetails.Add("ПОВНЕ СПІВПАДІННЯ ІМЕНІ: +1000");

                // A score for the same directory
                if (string.Equals(asset.Directory, preview.Directory, StringComparison.OrdinalIgnoreCase))
                {
                    result.Score += SameFolderBonus;
                    if (includeDetails)
                        result.MatchDetails.Add($"Та сама тека: +{SameFolderBonus}");
                }

                return result;
            }

            // Same-named model in its own folder (outside a texture folder): a shared part/prefix must not pair it
            // with a preview that is itself that other model's render - unless the asset sits in that preview's own folder.
            var sameFolder = string.Equals(asset.Directory, preview.Directory, StringComparison.OrdinalIgnoreCase);
            if (!sameFolder && HasOwnModel(preview))
            {
                result.Score = -1_000_000;
                if (includeDetails)
                    result.MatchDetails.Add("Preview belongs to a model with the same name in its own folder");
                return result;
            }

            // UV-to-preview pairing guarantee: sibling folders with a single model
            // each (one official preview of a model with target/open variants) -
            // parts are patched by a prefix/suffix naming rename (target-open.png ->
            // target.png), so the prefix check is skipped for them
            var patched = !sameFolder && IsSiblingFolder(asset.Directory, preview.Directory)
                && (IsSingleModelFolder(asset.Directory) || IsSingleModelFolder(preview.Directory));

            // A check of the prefix
            if (!patched && preview.Parts.Count > 0 && (sameFolder || preview.Parts.Count * 2 >= asset.Parts.Count)
                && preview.Parts.All(p => asset.Parts.Contains(p)))
            {
                var indices = preview.Parts.Select(p => asset.Parts.IndexOf(p)).ToList();
                bool isOrdered = true;
                for (int i = 0; i < indices.Count - 1; i++)
                {
                    if (indices[i] >= indices[i + 1])
                    {
                        isOrdered = false;
                        break;
                    }
                }
                if (isOrdered)
                {
                    // The asset contains all parts of the preview - this is a good match
                    result.Score = 800;
                    if (includeDetails)
                        result.MatchDetails.Add("ALL PARTS OF THE PREVIEW ARE FOUND IN THE ASSET (correct order): +800");

                    // A score for the same directory
                    if (string.Equals(asset.Directory, preview.Directory, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Score += SameFolderBonus;
                        if (includeDetails)
                            result.MatchDetails.Add($"The same folder: +{SameFolderBonus}");
                    }

                    return result;
                }
            }

            // Match from the preview side
            if (asset.Parts.Count > 0 && (sameFolder || asset.Parts.Count * 2 >= preview.Parts.Count)
                && asset.Parts.All(p => preview.Parts.Contains(p)))
            {
                var indices = asset.Parts.Select(p => preview.Parts.IndexOf(p)).ToList();
                bool isOrdered = true;
                for (int i = 0; i < indices.Count - 1; i++)
                {
                    if (indices[i] >= indices[i + 1])
                    {
                        isOrdered = false;
                        break;
                    }
                }
                if (isOrdered)
                {
                    // The preview contains all parts of the asset - also a good match
                    result.Score = 800;
                    if (includeDetails)
                        result.MatchDetails.Add("ALL PARTS OF THE ASSET ARE FOUND IN THE PREVIEW (correct order): +800");

                    // A score for the same directory
                    if (string.Equals(asset.Directory, preview.Directory, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Score += SameFolderBonus;
                        if (includeDetails)
                            result.MatchDetails.Add($"The same folder: +{SameFolderBonus}");
                    }

                    return result;
                }
            }
            
            // Quick check
            if (!QuickCheck(asset, preview))
                return result;

            // A score for the same directory
            if (string.Equals(asset.Directory, preview.Directory, StringComparison.OrdinalIgnoreCase))
            {
                result.Score += SameFolderBonus;
                if (includeDetails)
                    result.MatchDetails.Add($"The same folder: +{SameFolderBonus}");
            }

            // Crossing the parts
            HashSet<string> intersection = new HashSet<string>(asset.PartsSet);
            intersection.IntersectWith(preview.PartsSet);
            // Parts of 2 characters count for the prefix checks above but not here. They are never
            // common parts and never index entries.
            List<string> commonParts = intersection.Where(p => p.Length >= 3).ToList();

            // If there are no common parts, we are looking for a long common substring (search for minor matches)
            if (commonParts.Count == 0)
            {
                // We are looking for a compound match
                var subStr = LongestCommonSubstring(asset.NormalizedName, preview.NormalizedName, MinMatchLength);
                if (subStr.Length >= MinMatchLength)
                {
                    int subStrScore = subStr.Length * LongestSubstringWeight;
                    result.Score += subStrScore;
                    if (includeDetails)
                        result.MatchDetails.Add($"Longest sequence '{subStr}': +{subStrScore}");
                }
                return result;
            }

            // CHECK THE CORRECTNESS OF THE SEQUENCE
            if (commonParts.Count > 1)
            {
                // ORDER CHECK
                if (!ArePartsInCorrectOrder(asset.Parts, preview.Parts, commonParts))
                {
                    if (includeDetails)
                        result.MatchDetails.Add("SEQUENCE VIOLATION: parts are not in the correct sequence");

                    // An order violation resets the whole score, including the same-folder bonus
                    // already added, and returns before the floor below.
                    result.Score = 0;
                    return result;
                }

                // CHECK THE CONTINUITY OF THE SEQUENCE
                if (!CheckSequenceContinuity(asset.Parts, preview.Parts, commonParts))
                {
                    if (includeDetails)
                        result.MatchDetails.Add("CONTINUITY DISRUPTION: there are gaps between common parts");

                    // Holes are allowed ONLY if there are long parts.
                    int longestCommonPart = commonParts.Max(p => p.Length);

                    // If there is at least one long part (8+ characters), it's okay to have gaps,
                    if (longestCommonPart >= 8)
                    {
                        // Add a reduced penalty for the gaps
                        int gapPenalty = 30;
                        result.Score -= gapPenalty;

                        if (includeDetails)
                            result.MatchDetails.Add($"There is a long common part ('{commonParts.First(p => p.Length == longestCommonPart)}'), therefore the gap is permissible, but the penalty -{gapPenalty}");
                    }
                    else
                    {
                        // No long parts and there are gaps - disqualification
                        result.Score = 0;
                        return result;
                    }
                }
                else
                {
                    // BONUS FOR THE CONTINUITY OF THE SEQUENCE
                    if (includeDetails)
                        result.MatchDetails.Add("Continuous sequence (+bonus)");
                    result.Score += 30;
                }

                // Measure the quality of the sequence (smaller scatter = higher quality)
                // Counting the overall score of the commonParts
                int sequenceQuality = CalculateSequenceQuality(asset.Parts, preview.Parts, commonParts);
                if (sequenceQuality > 0)
                {
                    result.Score -= sequenceQuality;
                    if (includeDetails)
                        result.MatchDetails.Add($"Sparse sequence penalty: -{sequenceQuality}");
                }
            }

            // COUNTING A SCORE ON THE PARTS
            foreach (var part in commonParts)
            {
                int partScore = part.Length * ExactPartMatchWeight; // The longer the string, the higher the rank
                result.Score += partScore;
                if (includeDetails)
                    result.MatchDetails.Add($"Exact match of the part '{part}': +{partScore}");
            }

            // We're looking for broken matches, but ONLY if the score < 50
            // otherwise, a long substring will be far more valuable
            // and then the partial matches ALSO work on the 'score'
            if (result.Score > 0 && result.Score < SameFolderBonus)
            {
                // A set of broken matches
                var partialMatches = new List<(string assetPart, string previewPart, int assetPos, int previewPos)>();

                // We are looking for partial matches (who contains who)
                for (int i = 0; i < asset.Parts.Count; i++)
                {
                    var assetPart = asset.Parts[i];
                    if (assetPart.Length < 3) continue;

                    for (int j = 0; j < preview.Parts.Count; j++)
                    {
                        var previewPart = preview.Parts[j];
                        if (previewPart.Length < 3) continue;
                        // The skip tests the asset part against the common parts, so a preview
                        // part that is itself common can still be counted in a partial match
                        // against a different asset part.
                        if (commonParts.Contains(assetPart)) continue; // Already counted by the full match

                        // Check the containment
                        if (assetPart.Contains(previewPart))
                        {
                            partialMatches.Add((assetPart, previewPart, i, j));
                        }
                        else if (previewPart.Contains(assetPart))
                        {
                            partialMatches.Add((assetPart, previewPart, i, j));
                        }
                    }
                }

                var order = true;
                if (partialMatches.Count > 1)
                {
                    for (int i = 0; i < partialMatches.Count - 1; i++)
                    {
                        for (int j = i + 1; j < partialMatches.Count; j++)
                        {
                            // Check the order by positions in the asset and in the preview
                            bool orderInAsset = partialMatches[i].assetPos < partialMatches[j].assetPos;
                            bool orderInPreview = partialMatches[i].previewPos < partialMatches[j].previewPos;
                            
                            if (orderInAsset != orderInPreview)
                            {
                                order = false;
                                break;
                            }
                        }
                        if (!order) break;
                    }

                    if (!order)
                    {
                        if (includeDetails)
                            result.MatchDetails.Add("Partial matches: out of order");
                    }
                    else
                    {
                        // We count the score for broken matches with a small coefficient
                        foreach (var (assetPart, previewPart, assetPos, previewPos) in partialMatches)
                        {
                            int partialScore = Math.Min(assetPart.Length, previewPart.Length) * PartialMatchWeight;
                            result.Score += partialScore; // A small bonus for a broken match
                            if (includeDetails)
                                result.MatchDetails.Add($"Partial match '{assetPart}' <-> '{previewPart}': +{partialScore}");
                        }
                    }

                    // No order check — if only one partial match, it's automatically consistent
                }
                else if (partialMatches.Count == 1)
                {
                    var (assetPart, previewPart, _, _) = partialMatches[0];
                    int partialScore = Math.Min(assetPart.Length, previewPart.Length) * PartialMatchWeight;
                    result.Score += partialScore;
                    if (includeDetails)
                        result.MatchDetails.Add($"Partial match '{assetPart}' <-> '{previewPart}': +{partialScore}");
                }
            }

            // A bonus for a multi-character substring
            if (result.Score < (SameFolderBonus + (SameFolderBonus * 0.6)))
            {
                var subStr = LongestCommonSubstring(asset.NormalizedName, preview.NormalizedName, MinMatchLength);
                if (subStr.Length >= MinMatchLength)
                {
                    int subStrScore = subStr.Length * LongestSubstringWeight;
                    result.Score += subStrScore;
                    if (includeDetails)
                        result.MatchDetails.Add($"Longest sequence '{subStr}': +{subStrScore}");
                }
            }

            // The minimum score is 0
            if (result.Score < 0)
                result.Score = 0;

            return result;
        }

        // The auxiliary method of checking the SEQUENCE
        private static bool ArePartsInCorrectOrder(List<string> assetParts, List<string> previewParts, List<string> commonParts)
        {
            if (commonParts.Count <= 1)
                return true;

            // Positions of the common parts in both names
            List<int> assetPositions = new List<int>();
            List<int> previewPositions = new List<int>();

            foreach (var part in commonParts)
            {
                int assetPos = assetParts.IndexOf(part);
                int previewPos = previewParts.IndexOf(part);

                if (assetPos >= 0 && previewPos >= 0)
                {
                    assetPositions.Add(assetPos);
                    previewPositions.Add(previewPos);
                }
            }

            // Check the sequence in both names
            for (int i = 0; i < assetPositions.Count - 1; i++)
            {
                for (int j = i + 1; j < assetPositions.Count; j++)
                {
                    // Every pair of common parts must keep the same relative order in both names,
                    // not just neighbours. Positions come from IndexOf, so only the first
                    // occurrence of a repeated part counts.
                    bool orderInAsset = assetPositions[i] < assetPositions[j];
                    bool orderInPreview = previewPositions[i] < previewPositions[j];

                    if (orderInAsset != orderInPreview)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Build a database of correspondences between assets and previews
        /// </summary>
        public void BuildMatchDatabase(int minScore = 20, bool includeDetails = false, bool resolveConflicts = true, Func<bool> isCancelled = null)
        {
            Console.WriteLine("\nBuilding a correspondence database ...");
            var sw = DateTime.Now;

            // We are cleaning the cache before building it
            _matchesCache.Clear();

            // Stems of the previews, used to limit a model with a same-named preview to its own folder
            var previewStems = SameNameNeighborLimitsSearch
                ? new HashSet<string>(_previews.Where(p => !IsExcludedFor(p.Directory, p)).Select(p => GetStemKey(p.Directory, p.FileName)), StringComparer.OrdinalIgnoreCase)
                : null;

            int processedCount = 0;
            object lockObj = new object();

            // The assets are matched in parallel
            Parallel.ForEach(_assets, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, (asset, state) =>
            {
                if (isCancelled != null && isCancelled())
                {
                    // Stop prevents new iterations. Models not yet reached get no entry, and
                    // conflict resolution below is skipped.
                    state.Stop();
                    return;
                }
                
                var matches = GetCatalogMatches(asset, includeDetails);

                // Scoring by name runs only when the model has no catalog images. A single PDF
                // render therefore replaces all name-based candidates instead of ranking above
                // them.
                if (matches.Count == 0)
                {
                    // All the main things are to get the candidates, the count will be only for them
                    var sameStem = previewStems != null
                        && (previewStems.Contains(GetStemKey(asset.Directory, asset.FileName)) || previewStems.Contains((asset.Directory ?? string.Empty) + "\\" + asset.FileName));
                    var candidates = GetCandidatePreviews(asset, sameStem);

                    foreach (var preview in candidates)
                    {
                        if (!CanReachScore(asset, preview, minScore))
                            continue;

                        var match = CalculateMatch(asset, preview, false);

                        if (match.Preview != null && match.Score >= minScore)
                        {
                            // Detail strings are built in a second pass only for pairs that
                            // passed, so the mass of rejected candidates is scored without
                            // allocating them.
                            matches.Add(includeDetails ? CalculateMatch(asset, preview, true) : match);
                        }
                    }

                    // GetBestPreview and GetAllMatches rely on this descending order.
                    matches = matches.OrderByDescending(m => m.Score).ToList();
                }
                // We write only MATCHES >= minScore
                _matchesCache[asset] = matches;

                // We are updating the progress
                lock (lockObj)
                {
                    processedCount++;
                    if (processedCount % 1000 == 0)
                    {
                        Console.WriteLine($"Processed {processedCount}/{_assets.Count} assets...");
                    }
                }
            });

            var elapsed = DateTime.Now - sw;
            Console.WriteLine($"Database built in {elapsed.TotalSeconds:F2} seconds.");
            Console.WriteLine($"Rate: {(_assets.Count / elapsed.TotalSeconds):F0} assets/sec");

            if (isCancelled != null && isCancelled())
                return;
            if (resolveConflicts)
                ResolvePreviewConflicts();
        }

        /// <summary>
        /// Get the best preview for the asset
        /// </summary>
        public AssetPreviewMatch GetBestPreview(ParentItem asset)
        {
            if (_matchesCache.ContainsKey(asset) && _matchesCache[asset].Count > 0)
            {
                return _matchesCache[asset].First();
            }
            return null;
        }

        /// <summary>
        /// Get all previews for the target
        /// </summary>
        /// <param name="minScore">A minimum score limit</param>
        public List<AssetPreviewMatch> GetAllPreviews(ParentItem asset, int minScore = 0)
        {
            if (_matchesCache.TryGetValue(asset, out var matches))
            {
                return matches.Where(m => m.Score >= minScore).ToList();
            }
            return new List<AssetPreviewMatch>();
        }

        /// <summary>
        /// Get dictionary pair --> item<preview>
        /// </summary>
        public Dictionary<ParentItem, List<string>> GetAssetsPreviewsDictionary(int minScore = 0)
        {
            var dic = new Dictionary<ParentItem, List<string>>();
            foreach (var asset in _assets)
            {
                var previews = GetAllPreviews(asset, minScore);
                if (previews.Count > 0)
                    dic[asset] = previews.Select(p => p.Preview.FullPath).ToList();
            }
            return dic;
        }

        /// <summary>
        /// Get all matches as objects
        /// </summary>
        public List<AssetPreviewMatch> GetAllMatches(ParentItem asset, int maxResults = 5)
        {
            if (_matchesCache.ContainsKey(asset))
            {
                return _matchesCache[asset].Take(maxResults).ToList();
            }
            return new List<AssetPreviewMatch>();
        }

        /// <summary>
        /// Export the results to the file
        /// </summary>
        public void ExportResults(string outputPath, bool includeDetails = false, int minScore = 0)
        {
            // The report is appended to an existing file, not written over it.
            using (StreamWriter writer = new StreamWriter(outputPath, true, Encoding.UTF8))
            {
                writer.WriteLine("Asset and Preview Matching Report");
                writer.WriteLine($"Date: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                writer.WriteLine($"Total Assets: {_assets.Count}");
                writer.WriteLine($"Total Previews: {_previews.Count}");
                writer.WriteLine($"Minimum Score: {minScore}");
                writer.WriteLine(new string('=', 80));
                writer.WriteLine();

                // Counters
                int assetsWithPreview = 0;
                int totalLinks = 0;
                int assetsWithoutPreview = 0;

                foreach (var asset in _assets)
                {
                    var previews = GetAllPreviews(asset, minScore);
                    if (previews.Count > 0)
                    {
                        assetsWithPreview++;
                        totalLinks += previews.Count;
                        writer.WriteLine($"Asset: {asset.FileName}");
                        writer.WriteLine($"  Path: {asset.FullPath}");
                        writer.WriteLine($"  Previews ({previews.Count}):");

                        foreach (var match in previews)
                        {
                            writer.WriteLine($"    [Score: {match.Score}] {match.Preview.FileName}");
                            writer.WriteLine($"        Path: {match.Preview.FullPath}");

                            if (includeDetails && match.MatchDetails.Count > 0)
                            {
                                writer.WriteLine($"        Details:");
                                foreach (var detail in match.MatchDetails)
                                {
                                    writer.WriteLine($"          - {detail}");
                                }
                            }
                        }
                        writer.WriteLine();
                    }
                    else
                    {
                        assetsWithoutPreview++;
                        writer.WriteLine($"Asset WITHOUT preview: {asset.FileName}");
                        writer.WriteLine($"  Path: {asset.FullPath}");
                        writer.WriteLine();
                    }
                }

                writer.WriteLine(new string('=', 80));
                writer.WriteLine("Summary:");
                writer.WriteLine($"  Assets with previews: {assetsWithPreview}");
                writer.WriteLine($"  Assets without previews: {assetsWithoutPreview}");
                writer.WriteLine($"  Total asset → preview links: {totalLinks}");
                double avgPerAsset = assetsWithPreview > 0 ? (double)totalLinks / assetsWithPreview : 0;
                writer.WriteLine($"  Average previews per asset: {avgPerAsset:F2}");
            }

            Console.WriteLine($"Export completed: {outputPath}");
        }

        /// <summary>
        /// Get all previews for the target path
        /// </summary>
        public List<string> GetPreviews(string assetPath, int minScore = 0)
        {
            // A linear search over all models, comparing paths case-insensitively.
            var asset = _assets.FirstOrDefault(m => string.Equals(m.FullPath, assetPath, StringComparison.OrdinalIgnoreCase));
            if (asset == null) return new List<string>();
            var matches = GetAllPreviews(asset, minScore);
            return matches.Select(p => p.Preview.FullPath).ToList();
        }

        public string GetBestPreviewPath(string assetPath)
        {
            var asset = _assets.FirstOrDefault(m => string.Equals(m.FullPath, assetPath, StringComparison.OrdinalIgnoreCase));
            if (asset == null) return null;
            return GetBestPreview(asset)?.Preview.FullPath;
        }

        /// <summary>
        /// The live list is returned, so changes made by the caller affect the matcher.
        /// </summary>
        public List<ParentItem> GetAssets() => _assets;

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Clean up the data from the heap
                    Clear();

                    // Dropping the handlers lets subscribers be collected along with the matcher.
                    ProgressChanged = null;

                    ScanCache = null;
                }
                
                _disposed = true;
            }
        }

        ~BasePreviewMatcher()
        {
            // The finalizer only sets the flag, because managed collections must not be touched
            // during finalization.
            Dispose(false);
        }

        #endregion
    }
}
