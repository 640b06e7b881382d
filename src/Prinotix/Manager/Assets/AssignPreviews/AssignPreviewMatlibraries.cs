/*
 * For one material library node, builds the set of folders to search: the library's own folder,
 * plus the subfolders and custom folders that the search settings switch on. It lists the files of
 * those folders once, then matches them against every material in turn. Each material's matches go
 * through AddThumbnail, the exclusion rules and PreviewOrder. They are then handed to the host
 * gallery, and the base counters and the log are updated. WithoutPreview counts the materials left
 * without a match. Clearing Processing stops the loop before the next material.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Configuration.UI;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using Resources = Prinotix.Configuration.UI.Resources;

    /// <summary>
    /// The classic preview search for the materials of a library: each material gets the images
    /// named after it from the library's folder (and the folders the search settings add).
    /// </summary>
    class AssignPreviewMatlibraries : AssignPreviewBase<TreeNode, MaterialListItem>
    {
        /// <summary>
        /// When filterDirs is false, the base gets null instead of the folder-name text, so the
        /// folder-name filter is given no names to filter by.
        /// </summary>
        public AssignPreviewMatlibraries(bool filterDirs, string filterDirNames, DirectoryFilter filterType, List<string> sortingHigh, List<string> sortingLow, List<string> exclusions)
            : base(filterDirs ? filterDirNames : null, filterType, sortingHigh, sortingLow, exclusions)
        { }

        /// <summary>Materials that got no preview.</summary>
        public int WithoutPreview { get; private set; }

        public override void StartSearch(TreeNode matLibrary, MaterialListItem[] items, List<string> thumbExtensions, ref int directories, SearchSettings searchSettings)
        {
            Processing = true;
            UpdateProgress();
            // The node's name is the library file.
            var libraryDir = Path.GetDirectoryName(matLibrary.Name) ?? string.Empty;
            UpdateProgressLabel(libraryDir);
            var folders = new List<string> { libraryDir };
            // Subfolders are collected under the library folder, with the library file's name
            // (without extension) passed along to GetPreviewDirectories.
            if (searchSettings.SearchFlags.HasFlag(SearchDirs.SubDirectories))
                folders.AddRange(GetPreviewDirectories(libraryDir, Path.GetFileNameWithoutExtension(matLibrary.Name), _filterDirNames, _filterType, searchSettings.SubDirectoriesLevel));
            if (searchSettings.SearchFlags.HasFlag(SearchDirs.CustomDirectories))
                folders.AddRange(searchSettings.Directories);
            // Missing folders are dropped, and repeats are dropped ignoring case. A custom folder
            // that equals the library folder is therefore read once and counted once in
            // directories.
            folders = folders.Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            directories += folders.Count;
            // Only the top level of each folder is listed, with every file type. This one list
            // serves every material of the library.
            var images = folders.SelectMany(folder => Directory.GetFiles(folder)).ToList();

            foreach (var item in items)
            {
                if (!Processing) return;
                var name = item.Text;
                Regex suffixRegex = null;
                // Fuzzy uses the suffix text itself as the pattern. The other methods anchor it
                // after the escaped material name, except Exclude, which gets no pattern. For
                // example, "Oak" with suffix "_\d+" gives "^Oak_\d+".
                if (searchSettings.SuffixMethod == Suffix.Fuzzy)
                {
                    if (!string.IsNullOrWhiteSpace(searchSettings.Suffix)) suffixRegex = new Regex(searchSettings.Suffix, RegexOptions.IgnoreCase);
                }
                else if (!string.IsNullOrWhiteSpace(searchSettings.Suffix) && searchSettings.SuffixMethod != Suffix.Exclude)
                {
                    suffixRegex = new Regex("^" + Regex.Escape(name) + searchSettings.Suffix, RegexOptions.IgnoreCase);
                }
                // Outside fuzzy mode, only files whose names start with the material name go on.
                // "Oak" keeps "Oak_1.jpg" and also "Oaken.png"; AddThumbnail then narrows them
                // further.
                var found = searchSettings.SuffixMethod == Suffix.Fuzzy
                    ? images
                    : images.Where(image => Path.GetFileName(image).StartsWith(name, StringComparison.OrdinalIgnoreCase));
                var candidates = new List<string>();
                AddThumbnail(name, suffixRegex, found, thumbExtensions, candidates, searchSettings);
                if (candidates.Count > 0 && Exclusions.Length > 0)
                    candidates.RemoveAll(image => JudgeExclusions.Exclusion(Resources.ExclusionSources[ColorThumbnailsOptions.ExclusionMode].ToArray(), Path.GetFileName(image), Exclusions));
                // A material with no remaining image is counted and skipped, so nothing is written
                // for it.
                if (candidates.Count == 0)
                {
                    WithoutPreview++;
                    continue;
                }
                PreviewOrder.Sort(candidates, Sorting);
                MaxScript.OnAddToMaterialsGalleryToDatabase(matLibrary, item, candidates.ToArray(), true);
                AssignedFiles++;
                AssignedPreviews += candidates.Count;
                WriteLog(name, matLibrary.Name, candidates);
            }
        }
    }
}
