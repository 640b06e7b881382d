/*
 * Finds preview images for a batch of model files and registers them through MaxScript.
 * StartSearch takes each parent file in turn and builds a file glob from its name and the suffix
 * settings, plus an optional regex. It then scans the directory sets chosen by SearchFlags,
 * passing each listing through GetThumbnails and AddThumbnail into one candidate list per file.
 * Directories already scanned for that file are recorded so that later passes skip them.
 * Candidates are filtered by exclusions, ordered and written, and each file's outcome is recorded
 * in the counters, UnmatchedFiles, NewFirstPreviewFiles and WriteFailure.
 */
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Configuration;
using Prinotix.Manager.Finder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Prinotix.Configuration.UI;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using Resources = Prinotix.Configuration.UI.Resources;

    class AssignPreviewFiles : AssignPreviewBase<string, string>
    {
        /// <summary>
        /// Keep track of any unmatched files during the process.
        /// </summary>
        public List<string> UnmatchedFiles { get; } = new List<string>();

        public AssignPreviewFiles(string filterDirNames, DirectoryFilter filter, List<string> sortingHigh, List<string> sortingLow, List<string> exclusions) : base(filterDirNames, filter, sortingHigh, sortingLow, exclusions)
        { }

        /// <summary>
        /// Optional sink for the paths each database write reports as new first previews; when it
        /// is null, those results are dropped.
        /// </summary>
        public ISet<string> NewFirstPreviewFiles { get; set; }

        /// <summary>
        /// Passed unchanged to every OnAddGalleryToDatabase call.
        /// </summary>
        public bool InsertAtFirst { get; set; }

        /// <summary>
        /// Gets the first write failure exception observed, if any.
        /// </summary>
        public Exception WriteFailure { get; private set; }

        /// <summary>
        /// Processes parentFiles in order and returns as soon as Processing is false. The
        /// directories count grows for each directory scanned in the subdirectory, custom,
        /// parent-subdirectory and nearest passes, but not for the same directory or the ancestors
        /// walked in the parent pass.
        /// </summary>
        public override void StartSearch(string parentDir, string[] parentFiles, List<string> thumbExtensions, ref int directories, SearchSettings searchSettings)
        {
            UpdateProgress();
            UpdateProgressLabel(parentDir);
            Processing = true;
            // Reset on each call, so the list only reports files from this call.
            UnmatchedFiles.Clear();

            // Built once for all files and used only in the Exclude case, which first checks that
            // the suffix is not blank.
            Regex exclusionRegex = null;
            if (searchSettings.Suffix != null && searchSettings.SuffixMethod == Suffix.Exclude)
                exclusionRegex = new Regex(searchSettings.Suffix, RegexOptions.IgnoreCase);

            // Matching images for each parent file.
            foreach (var file in parentFiles)
            {
                if (!Processing)
                    return;

                var candidates = new List<string>();
                Regex suffixRegex = null;
                var fileName = Path.GetFileNameWithoutExtension(file);
                var fileFullName = Path.GetFileName(file);
                
                // Only the Exclude case with a blank suffix leaves this as the bare name, e.g.
                // chair for chair.max, giving the glob chair.* below.
                var levelPattern = fileName;
                var parentDirectoriesMatched = new List<string>();
                switch (searchSettings.SuffixMethod)
                {
                    case Suffix.Exclude:
                        if (!string.IsNullOrWhiteSpace(searchSettings.Suffix))
                        {
                            // Example: suffix _v\d+ on chair_v2.max gives chair.max, then
                            // chair.max* and the glob chair.max*.*. If nothing was removed, the
                            // full name chair.max stays as it is and gives chair.max.* with no
                            // wildcard.
                            levelPattern = exclusionRegex.Replace(fileFullName, string.Empty);
                            // A suffix that consumes the whole name leaves nothing to search by,
                            // so the file is reported unmatched without scanning any directory.
                            if (string.IsNullOrWhiteSpace(levelPattern))
                            {
                                UnmatchedFiles.Add(file);
                                continue;
                            }
                            else if (levelPattern != fileFullName)
                                levelPattern += "*";
                        }
                        break;

                    case Suffix.Fuzzy:
                        if (!string.IsNullOrWhiteSpace(searchSettings.Suffix))
                            suffixRegex = new Regex(searchSettings.Suffix ?? string.Empty, RegexOptions.IgnoreCase);
                        // Fuzzy lists every file in each directory (*.*) and leaves the narrowing
                        // to the suffix regex passed to AddThumbnail; with a blank suffix that
                        // regex is null.
                        levelPattern = "*";
                        break;

                    default:
                        if (!string.IsNullOrWhiteSpace(searchSettings.Suffix))
                            suffixRegex = new Regex($"^({Regex.Escape(fileName)}|{Regex.Escape(fileFullName)})" + searchSettings.Suffix, RegexOptions.IgnoreCase);
                        levelPattern += "*";
                        break;

                }

                #region Standard Options

                // When NearestDirectories is on, that pass scans the parent directory instead, so
                // it is skipped here and not marked as matched.
                if (searchSettings.SearchFlags.HasFlag(SearchDirs.SameDirectory) && !searchSettings.SearchFlags.HasFlag(SearchDirs.NearestDirectories))
                {
                    var sameDirFound = GetThumbnails(parentDir, levelPattern + ".*", parentFiles);
                    AddThumbnail(fileName, suffixRegex, sameDirFound, thumbExtensions, candidates, searchSettings);
                    parentDirectoriesMatched.AddUnique(parentDir);
                }
                if (searchSettings.SearchFlags.HasFlag(SearchDirs.SubDirectories))
                {
                    // This pass does not consult parentDirectoriesMatched, but it adds its
                    // directories to it for the later passes.
                    var previewDirectories = GetPreviewDirectories(parentDir, fileName, _filterDirNames, _filterType, searchSettings.SubDirectoriesLevel);
                    foreach (var directory in previewDirectories)
                    {
                        UpdateProgressLabel(directory);
                        directories++;

                        if (!Processing)
                            return;
                        var subDirFound = GetThumbnails(directory, levelPattern + ".*", parentFiles);
                        AddThumbnail(fileName, suffixRegex, subDirFound, thumbExtensions, candidates, searchSettings);
                    }
                    parentDirectoriesMatched.AddUnique(previewDirectories);
                }

                #endregion Standard Options

                if (searchSettings.SearchFlags.HasFlag(SearchDirs.CustomDirectories) && searchSettings.Directories.Length > 0)
                {
                    foreach (var item in searchSettings.Directories)
                    {
                        var previewDirectories = new List<string>();

                        if (searchSettings.SearchFlags.HasFlag(SearchDirs.SubDirectories))
                            previewDirectories = GetPreviewDirectories(item, fileName, _filterDirNames, _filterType, searchSettings.SubDirectoriesLevel);

                        // Each custom directory is scanned itself, and first, even when
                        // SubDirectories is off.
                        if (!previewDirectories.Contains(item, true))
                            previewDirectories.Insert(0, item);

                        foreach (var directory in previewDirectories)
                        {
                            // Skips directories already scanned for this file, so overlapping
                            // custom entries, or an entry equal to the parent, are not searched
                            // twice.
                            if (!parentDirectoriesMatched.Contains(directory, true))
                            {
                                parentDirectoriesMatched.Add(directory);

                                UpdateProgressLabel(directory);
                                directories++;

                                if (!Processing)
                                    return;

                                var subDirFound = GetThumbnails(directory, levelPattern + ".*", parentFiles);
                                AddThumbnail(fileName, suffixRegex, subDirFound, thumbExtensions, candidates, searchSettings);
                            }
                        }
                    }
                }

                if (searchSettings.SearchFlags.HasFlag(SearchDirs.ParentDirectory))
                {
                    // The walk moves up ParentDirectoryLevel + 1 times: with level 1 and parentDir
                    // C:\a\b\c it scans C:\a\b, then C:\a, then stops. It ends early once the
                    // returned path is blank.
                    var parentLevel = searchSettings.ParentDirectoryLevel;
                    var parentDirectory = parentDir;
                    while (parentLevel >= 0 && !string.IsNullOrWhiteSpace(parentDirectory))
                    {
                        parentDirectory = AssetPath.GetDirectoryName(parentDirectory);
                        parentLevel--;
                        if (!Processing)
                            return;

                        if (!string.IsNullOrWhiteSpace(parentDirectory))
                        {
                            var parentDirFound = GetThumbnails(parentDirectory, levelPattern + ".*", parentFiles);
                            AddThumbnail(fileName, suffixRegex, parentDirFound, thumbExtensions, candidates, searchSettings);
                        }
                        parentDirectoriesMatched.AddUnique(parentDirectory);
                    }
                    // Only the topmost directory the walk reached has its subdirectories scanned,
                    // skipping ones already matched.
                    if (searchSettings.SearchFlags.HasFlag(SearchDirs.SubDirectories))
                    {
                        var previewDirectories = GetPreviewDirectories(parentDirectory, fileName, _filterDirNames, _filterType, searchSettings.SubDirectoriesLevel);
                        foreach (var directory in previewDirectories)
                        {
                            if (!parentDirectoriesMatched.Contains(directory))
                            {
                                parentDirectoriesMatched.Add(directory);

                                UpdateProgressLabel(directory);
                                directories++;

                                if (!Processing)
                                    return;
                                var subDirFound = GetThumbnails(directory, levelPattern + ".*", parentFiles);
                                AddThumbnail(fileName, suffixRegex, subDirFound, thumbExtensions, candidates, searchSettings);
                            }
                        }

                    }
                }

                // Covers the siblings of parentDir (its parent's immediate subdirectories, level
                // 0) plus parentDir itself, skipping any directory already matched.
                if (searchSettings.SearchFlags.HasFlag(SearchDirs.NearestDirectories))
                {
                    // Get nearest folders.
                    var nearestDirectories = GetPreviewDirectories(AssetPath.GetDirectoryName(parentDir), fileName, _filterDirNames, _filterType, 0);
                    nearestDirectories.AddUnique(parentDir);
                    foreach (var item in nearestDirectories)
                    {
                        if (!parentDirectoriesMatched.Contains(item))
                        {
                            #region Standard Code

                            UpdateProgressLabel(item);
                            directories++;

                            if (!Processing)
                                return;
                            var subDirFound = GetThumbnails(item, levelPattern + ".*", parentFiles);
                            AddThumbnail(fileName, suffixRegex, subDirFound, thumbExtensions, candidates, searchSettings);

                            #endregion Standard Code
                        }
                    }
                }

                // Exclusions are tested against the image's file name only, using the rule set
                // chosen by the current ExclusionMode.
                if (candidates.Count > 0 && Exclusions.Length > 0)
                    candidates.RemoveAll(imgFile => JudgeExclusions.Exclusion(Resources.ExclusionSources[ColorThumbnailsOptions.ExclusionMode].ToArray(), Path.GetFileName(imgFile), Exclusions));

                if (candidates.Count > 0)
                {
                    // Reverse so that the search method is reporting its first match last.
                    candidates.Reverse();

                    PreviewOrder.Sort(candidates, Sorting);
                    // Each parent file is written on its own, as a one-entry dictionary keyed by
                    // its path, which is the key WrittenFiles is looked up by below.
                    var result = MaxScript.OnAddGalleryToDatabase(
                        new Dictionary<string, List<string>>(
                            StringComparer.OrdinalIgnoreCase
                        ) { [file] = candidates.ToList() },
                        AssetCategory.Models,
                        true,
                        InsertAtFirst,
                        null);
                    if (result != null)
                        NewFirstPreviewFiles?.UnionWith(result.NewFirstPreviewFiles);
                    // Only the first error is kept. The run stops at this file, so later files are
                    // neither written nor added to UnmatchedFiles.
                    if (result?.Error != null)
                    {
                        WriteFailure = WriteFailure ?? result.Error;
                        Stop();
                        return;
                    }

                    // A file counts as assigned only when at least one preview was written for it;
                    // AssignedPreviews grows by the written count.
                    if (result != null && result.WrittenFiles.TryGetValue(file, out int write) && write > 0)
                    {
                        AssignedFiles++;
                        AssignedPreviews += write;
                    }
                    // Logged whenever there were candidates and no error, even if the write added
                    // nothing.
                    WriteLog(fileName, file, candidates);
                }
                else
                {
                    // No candidates remained after all passes and exclusion filtering.
                    UnmatchedFiles.Add(file);
                }
            }
        }

        /// <summary>
        /// Lists the directory with the glob (top level only by default) and drops any path that is
        /// itself one of the parent files, compared case-insensitively. For example, chair.max
        /// matched by chair*.* in its own folder is not offered as its own preview.
        /// </summary>
        private static List<string> GetThumbnails(string directory, string pattern, string[] parentFiles, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            var processFiles = SystemSearch.GetFiles(directory, pattern, searchOption, true).ToList();
            if (parentFiles != null && parentFiles.Length > 0)
                processFiles.RemoveAll(imgFile => parentFiles.Contains(imgFile, StringComparer.OrdinalIgnoreCase));
            return processFiles;
        }
    }
}
