using Prinotix.Configuration;
using Prinotix.Manager.Assets.AssignPreviews;
using Prinotix.Manager.ShellControls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix.Manager.Assets
{
    public class AssetPreviewMatcher : BasePreviewMatcher
    {
        /// <summary>
        /// Only CreateFor sets this to true. When it is true, SameNameNeighborLimitsSearch returns
        /// false.
        /// </summary>
        private bool _ignoreSameNameNeighbor;
        // Whether a preview has a model of its own, keyed by the preview's full path. When ScanCache is supplied,
        // its dictionary is shared instead of this per-instance one.
        private readonly ConcurrentDictionary<string, bool> _ownModelCache = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        // Keyed by DIRECTORY: whether it holds exactly one model group.
        private readonly ConcurrentDictionary<string, bool> _singleModelFolderCache = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public AssetPreviewMatcher(string dirsFilter, DirectoryFilter filterType, List<string> sortingHigh, List<string> sortingLow, List<string> exclusions) :
            base(dirsFilter, filterType, sortingHigh, sortingLow, exclusions)
        {
        }

        protected override bool IsTextureName(string fileName)
        {
            // _diff / _col / _basecolor etc. anywhere, even with a variant suffix after ("Wood_diff_2.jpg", "Wood_basecolor_var1.png")
            return TextureImageFilter.HasTextureSuffix(fileName);
        }

        // A fresh matcher over the given files, taking this matcher's settings unless the arguments override them
        internal AssetPreviewMatcher CreateFor(IEnumerable<string> files, string dirsFilter = null, DirectoryFilter? filterType = null)
        {
            // ScanCache is passed through, so this matcher and the new one share its cached folder
            // answers.
            var matcher = new AssetPreviewMatcher(dirsFilter ?? _filterDirNames, filterType ?? _filterType, _sortingHighRules, _sortingLowRules, _exclusionRules)
            {
                Log = Log,
                ScanCache = ScanCache,
                _ignoreSameNameNeighbor = true,
            };
            matcher.AddAssets(files);
            return matcher;
        }

        protected override bool SameNameNeighborLimitsSearch => !_ignoreSameNameNeighbor;

        protected override bool UsesPdfCatalog(ParentItem asset) =>
            ItemsFilter.FilterItem(AssetCategory.Models, asset.FullPath);

        protected override bool HasOwnModel(PreviewFile preview)
        {
            // Missing paths return false without adding a cache entry.
            if (string.IsNullOrEmpty(preview?.FullPath) || string.IsNullOrEmpty(preview.Directory)) return false;

            // The answer is cached per preview path for the lifetime of the cache. A model added
            // to the folder later is not seen.
            return (ScanCache?.OwnModels ?? _ownModelCache).GetOrAdd(preview.FullPath, _ => FindOwnModel(preview.Directory, preview.FileName));
        }

        // Keyed by DIRECTORY: previews from one folder share the answer.
        protected override bool IsSingleModelFolder(string directory)
        {
            if (string.IsNullOrEmpty(directory)) return false;

            // An unreadable folder caches false, and that answer is kept as well.
            return (ScanCache?.SingleModelFolders ?? _singleModelFolderCache).GetOrAdd(directory, CountModelGroupsIsOne);
        }

        // Models are counted by group key, so variations of one model count once. Returns false as soon as a
        // second group appears, and on an unreadable folder.
        private static bool CountModelGroupsIsOne(string directory)
        {
            try
            {
                var models = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var file in System.IO.Directory.EnumerateFiles(directory))
                {
                    // Archives are skipped even when the model filter would accept them.
                    if (FreeImagePreviewResolver.IsArchive(file)) continue;
                    if (!ItemsFilter.FilterItem(AssetCategory.Models, file)) continue;

                    models.Add(FreeImagePreviewResolver.GetModelGroupKey(System.IO.Path.GetFileName(file)));
                    // Once a second group appears, the result can only be false, so the scan stops
                    // early.
                    if (models.Count > 1) return false;
                }

                // A folder with no models returns false.
                return models.Count == 1;
            }
            catch (Exception ex) when (ex is System.IO.IOException
                or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                return false;
            }
        }

        // A model sibling named exactly after the PREVIEW, with or without an extension of its own
        private static bool FindOwnModel(string directory, string previewFileName)
        {
            string baseName = System.IO.Path.GetFileNameWithoutExtension(previewFileName);
            // A name like ".jpg" has an empty base name, and no model can match it.
            if (string.IsNullOrEmpty(baseName)) return false;

            try
            {
                // "rock.jpg" looks for a model file named plain "rock", with no extension.
                string exact = System.IO.Path.Combine(directory, baseName);
                if (System.IO.File.Exists(exact) && ItemsFilter.FilterItem(AssetCategory.Models, exact)) return true;

                // The pattern "rock.*" also returns "rock.v2.obj", whose stem "rock.v2" is
                // rejected by the check below.
                foreach (var file in Prinotix.Manager.Finder.SystemSearch.EnumerateFiles(directory, baseName + ".*", System.IO.SearchOption.TopDirectoryOnly))
                {
                    // The wildcard also matches longer stems; only the exact base name counts.
                    if (!string.Equals(System.IO.Path.GetFileNameWithoutExtension(file), baseName, StringComparison.OrdinalIgnoreCase)) continue;

                    if (ItemsFilter.FilterItem(AssetCategory.Models, file)) return true;
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException
                or ArgumentException or NotSupportedException)
            {
                // Inconclusive
            }

            return false;
        }

        // Scan all asset files from a directory
        public void ScanAssets(string directory, string searchPattern, bool recursive = true)
        {
            ScanAssets(directory, new List<string> { searchPattern }, recursive);
        }

        // Scan all asset files from a directory
        public void ScanAssets(string directory, IEnumerable<string> assetExtensions, bool recursive = true)
        {
            if (!System.IO.Directory.Exists(directory))
            {
                Console.WriteLine($"Warning: Directory not found - {directory}");
                return;
            }

            // Only directories that exist are counted.
            numProcessedDirs++;

            SearchOption searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Extensions that differ only in case are scanned once.
            var extensions = assetExtensions.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            // GetFiles takes wildcard patterns like "*.jpg"; prefix each entry with a single '*'
            for (int i = 0; i < extensions.Count; i++)
            {
                var ext = extensions[i];
                // "jpg" becomes "*jpg", and both "*.jpg" and "**.jpg" become "*.jpg".
                extensions[i] = "*" + ext.TrimStart('*');
            }

            foreach (var ext in extensions)
            {
                string[] files;
                try
                {
                    files = Prinotix.Manager.Finder.SystemSearch.EnumerateFiles(directory, ext, searchOption).ToArray();
                }
                catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException
                    or NotSupportedException or ArgumentException)
                {
                    Console.WriteLine($"Warning: Directory not accessible - {directory}: {ex.Message}");
                    Log?.Invoke($"[Scan] {directory}: skipped, folder cannot be read for models (path length {directory.Length}): {ex.GetType().Name}: {ex.Message}");
                    // The first pattern that fails ends the scan of this directory. Assets found
                    // by earlier patterns stay added.
                    return;
                }

                // Track unique assets only
                AddAssets(files);
            }
            // The count covers every asset collected so far, not just this directory.
            Console.WriteLine($"Found {_assets.Count} assets");
        }

        // Scan asset files from multiple directories
        public void ScanAssets(IEnumerable<string> directories, IEnumerable<string> assetExtensions, bool recursive = true)
        {
            foreach (var dir in directories)
            {
                ScanAssets(dir, assetExtensions, recursive);
            }
        }

        /// <summary>
        /// A path already in _assetHash is skipped, so scanning the same files twice adds nothing.
        /// </summary>
        public void AddAssets(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                // Skip if already processed
                if (!_assetHash.Add(file)) continue;

                var parts = SplitIntoParts(Path.GetFileName(file));

                _assets.Add(new ParentItem
                {
                    FullPath = file,
                    FileName = Path.GetFileName(file),
                    Directory = Path.GetDirectoryName(file),
                    Extension = Path.GetExtension(file).ToLowerInvariant(),
                    Parts = parts,
                    NormalizedName = CreateNormalizedName(parts),
                    PartsSet = new HashSet<string>(parts),
                });
            }
        }
    }
}
