/*
 * Post-processes the results of a preview matcher and writes them to the gallery database. On a
 * models run it sorts each asset's previews and drops unusable files. When the fallback checkboxes
 * are set, it fills assets still without previews from free images, PDF catalogs and a forced
 * search of parent folders, then removes duplicate images. Results are queued and written in
 * batches once enough files are pending or enough time has passed. Matching runs on a background
 * task while the UI thread keeps polling, and the shared `_processing` flag stops every stage. The
 * first write error is kept in `_writeFailure` and also ends processing; a separate depth counter
 * holds off system sleep.
 */
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Finder;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    public partial class AutoAssignPreviewForm : MetroForm
    {
        /// <summary>
        /// Returns false when processing was stopped or a gallery write has failed. The matcher's
        /// results are exported before any sorting or filtering below, so the export holds the
        /// matcher's own lists.
        /// </summary>
        private bool StoreSmartMatcherToDatabase(BasePreviewMatcher matcher, SearchSettings searchSettings, AutoLogger logger, string directory, List<string> thumbExtensions)
        {
            if (!BuildMatchDatabasePumped(matcher, searchSettings)) { return false; }
            var assetsPreviews = matcher.GetAssetsPreviewsDictionary();
            matcher.ExportResults(logger.OutFilename);
            var batchData = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var assetPreviews in assetsPreviews)
            {
                var asset = assetPreviews.Key;
                var previews = assetPreviews.Value;
                // Sorting must come first: moving preview-folder images to the front afterwards
                // would be undone by a later sort.
                PreviewOrder.Sort(previews, matcher.Sorting);
                if (IsModelsRun) { MovePreviewFolderImagesFirst(previews, Path.GetDirectoryName(asset.FullPath)); }
                if (!_processing) { return false; }
                // ToList stores a copy, so the removals made by later steps do not change the
                // matcher's own lists.
                batchData[asset.FullPath] = previews.ToList();
            }
            // Entries left empty here are removed from batchData, so the free-images fallback
            // below treats those assets as orphans again.
            if (IsModelsRun) { RemoveTooSmallPreviews(batchData, logger); }
            if (checkBoxFallbackFreeImages.Checked || checkBoxFallbackPdf.Checked)
            {
                if (IsModelsRun)
                {
                    // Snapshot taken so a change made during the fallback steps can be detected;
                    // the matcher's scan cache is then cleared because its cached scans may no
                    // longer match the disk.
                    var resolvedRoots = PdfCatalogPreviewResolver.DiskChanges;
                    if (checkBoxFallbackFreeImages.Checked)
                    {
                        FreeImagePreviewResolver.RemoveTextureMatches(batchData, IsProcessingCancelled, message => logger.Write(message, false));
                        AddPreviewFoldersAboveSmartMatches(matcher, batchData, directory, thumbExtensions, logger);
                    }
                    ApplyFreeImagesFallback(matcher, batchData, directory, thumbExtensions, logger);
                    if (PdfCatalogPreviewResolver.DiskChanges != resolvedRoots) { matcher.ScanCache?.Clear(); }
                    // A false result from the forced parent search means it was stopped, and the
                    // whole store is abandoned.
                    if (checkBoxFallbackFreeImages.Checked && _processing && !ApplyForcedParentSearch(matcher as AssetPreviewMatcher, batchData, searchSettings, directory, thumbExtensions, logger)) { return false; }
                    if (!_processing) { return false; }
                }
            }
            foreach (var previews in batchData.Values)
            {
                // Duplicates are removed only after every fallback has added its previews, so
                // images that arrived from different sources are compared too.
                PreviewDuplicateFilter.RemoveSameImageDuplicates(previews, message => logger.Write(message, false), IsProcessingCancelled);
            if (!_processing) { return false; }
            }
            // Any asset with no entry counts as without preview, including one whose previews were
            // all removed above.
            foreach (var asset in matcher.GetAssets())
            {
                if (!batchData.ContainsKey(asset.FullPath))
                {
                    _withoutPreview++;
                    _withoutPreviewFiles.Add(asset.FullPath);
                }
            }
            QueueGalleryWrite(batchData);
            // The queue may not have been flushed yet, so this reports only failures from writes
            // that have already run.
            return _writeFailure == null;
        }

        private void BlockSleep(bool block)
        {
            // Nested calls are counted: block, block, release leaves depth 1 and sleep stays held.
            // The clamp keeps an extra release from driving the depth below zero.
            _sleepBlockDepth = Math.Max(0, _sleepBlockDepth + (block ? 1 : -1));
            UpdateSleepBlock();
        }

        private void UpdateSleepBlock()
        {
            _lastSleepCheckTick = Environment.TickCount;
            bool offBattery;
            // Mono's Windows Forms has no power status (it throws): the machine counts as on line power.
            try { offBattery = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline; }
            catch (NotImplementedException) { offBattery = false; }
            // On battery the hold is released even while a block is still requested.
            var block = _sleepBlockDepth > 0 && !offBattery;
            if (block == _sleepBlocked) { return; }
            // ES_CONTINUOUS keeps the state in force until the next call. Adding ES_SYSTEM_REQUIRED holds off
            // system sleep; passing ES_CONTINUOUS alone releases the hold. The call is made only when
            // the wanted state differs from _sleepBlocked.
            SetThreadExecutionState(block ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
            _sleepBlocked = block;
        }

        /// <summary>
        /// Adopts a write failure from the legacy processor, keeping any failure already recorded,
        /// and stops processing. Returns true only when there was one.
        /// </summary>
        private bool TakeLegacyWriteFailure()
        {
            var legacyFailure = _processClassFiles?.WriteFailure;
            if (legacyFailure == null) { return false; }
            if (_writeFailure == null) { _writeFailure = legacyFailure; }
            _processing = false;
            return true;
        }

        private void QueueGalleryWrite(Dictionary<string, List<string>> batchData)
        {
            // The interval is timed from the moment the first entry enters an empty queue.
            if (_pendingGalleryWrite.Count == 0) { _galleryWriteStarted = DateTime.UtcNow; }
            // A later batch for the same asset path replaces the earlier previews rather than
            // adding to them.
            foreach (var entry in batchData) { _pendingGalleryWrite[entry.Key] = entry.Value; }
            // The flush happens when the count reaches GalleryWriteFiles or when the interval has
            // run out. The time is checked only when a batch is queued, so a lone leftover batch
            // waits for the next call or for an explicit flush.
            if (_pendingGalleryWrite.Count >= GalleryWriteFiles
                || (_pendingGalleryWrite.Count > 0 && DateTime.UtcNow - _galleryWriteStarted >= GalleryWriteInterval))
            {
                FlushGalleryWrite();
            }
        }

        private void FlushGalleryWrite()
        {
            if (_pendingGalleryWrite.Count == 0) { return; }
            // Copy, then clear, so the queue is empty again even if this write fails.
            var batch = new Dictionary<string, List<string>>(_pendingGalleryWrite, StringComparer.OrdinalIgnoreCase);
            _pendingGalleryWrite.Clear();
            var writtenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var written = WriteGalleryBatch(batch, writtenKeys);
            if (written != null)
            {
                // Assets in the batch that were not written count as without preview: a batch of
                // 10 with 7 written adds 3. After a write error (null) nothing is counted.
                _withoutPreview += batch.Count - written.Value;
                AddNotWrittenFiles(batch.Keys, writtenKeys);
            }
        }

        private int? WriteGalleryBatch(Dictionary<string, List<string>> batch, ICollection<string> writtenKeys = null)
        {
            // Collects the distinct folders of previews that lie in catalog folders, with trailing
            // separators trimmed and compared case-insensitively, and passes them with the write.
            var directories = batch.Values
                .SelectMany(previews => previews)
                .Where(PdfCatalogPreviewResolver.IsInCatalogFolder)
                .Select(preview => (Path.GetDirectoryName(preview) ?? string.Empty).TrimEnd('\\', '/'))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            var args = MaxScript.OnAddGalleryToDatabase(batch, AssetCategory.Models, true, _insertPreviewsFirst, directories);
            // Files that got a new first preview are collected even when the write reports an
            // error.
            if (args != null) { _reclassifyFiles.UnionWith(args.NewFirstPreviewFiles); }
            if (args?.Error != null)
            {
                if (_writeFailure == null) { _writeFailure = args.Error; _processing = false; }
                return null;
            }
            // No result or an empty written list counts as zero assets written.
            if (args == null || args.WrittenFiles.Count == 0) { return 0; }
            var files = 0;
            foreach (var written in args.WrittenFiles)
            {
                // Only batch keys with at least one written preview are counted; the previews
                // total grows by that key's written count.
                if (written.Value > 0 && batch.ContainsKey(written.Key))
                {
                    files++;
                    _assignedFiles++;
                    _assignedPreviews += written.Value;
                    if (writtenKeys != null) { writtenKeys.Add(written.Key); }
                }
            }
            UpdateAssignedLabel();
            return files;
        }

        private void ApplyFreeImagesFallback(BasePreviewMatcher matcher, Dictionary<string, List<string>> batchData, string directory, List<string> thumbExtensions, AutoLogger logger)
        {
            // Orphans are matcher assets that have no entry in batchData at this point.
            var orphans = matcher.GetAssets().Select(asset => asset.FullPath).Where(path => !batchData.ContainsKey(path)).ToList();
            if (orphans.Count == 0) { return; }
            var resolved = FindFreeImages(directory, orphans, thumbExtensions, matcher.IsExcluded, logger);
            var appliedOrphans = new List<KeyValuePair<string, List<string>>>();
            foreach (var entry in resolved)
            {
                var previews = entry.Value;
                FreeImagePreviewResolver.RemoveUnusableFiles(previews, message => logger.Write(message, false));
                // An orphan whose fallback previews were all unusable gets no entry and stays
                // without preview.
                if (previews.Count == 0) { continue; }
                PreviewOrder.Sort(previews, matcher.Sorting);
                // Unlike the matcher results, whose move uses each asset's own folder, fallback
                // previews are moved relative to the scanned directory.
                MovePreviewFolderImagesFirst(previews, directory);
                batchData[entry.Key] = previews;
                appliedOrphans.Add(entry);
            }
            logger.Write(string.Format("[FreeImages] Report update: {0} of {1} assets without preview got previews from fallback, {2} still without", appliedOrphans.Count, orphans.Count, orphans.Count - appliedOrphans.Count), false);
            foreach (var entry in appliedOrphans)
            {
                logger.Write(string.Format("[FreeImages]   {0} ({1} previews)", entry.Key, entry.Value.Count), false);
            }
        }

        private Dictionary<string, List<string>> FindFreeImages(string directory, IList<string> orphans, List<string> thumbExtensions, Func<string, bool> isExcluded, AutoLogger logger)
        {
            // Candidate models are the folder's own model files plus the orphans being resolved.
            var modelFiles = GetFolderModelFiles(directory, orphans);
            return FreeImagePreviewResolver.Resolve(directory, modelFiles, orphans, thumbExtensions, textBoxFallbackMask.Text, isExcluded, IsProcessingCancelled, message => logger.Write(message, false), checkBoxFallbackFreeImages.Checked, checkBoxFallbackPdf.Checked, file => ItemsFilter.FilterItem(AssetCategory.Textures, file), checkBoxFallbackSharedProduct.Checked, IsPreferMaskFolders);
        }

        private List<string> GetFolderModelFiles(string directory, IEnumerable<string> assets)
        {
            // Only the top level is listed. When `_assetExtensions` is non-empty, other extensions
            // are dropped, but every requested asset is appended if it is missing. So an asset
            // with another extension or in another folder is still included.
            var modelFiles = SystemSearch.GetFiles(directory, "*", SearchOption.TopDirectoryOnly).ToList();
            if (_assetExtensions.Any()) { modelFiles.RemoveAll(file => !_assetExtensions.Contains(AssetPath.GetExtension(file), StringComparer.OrdinalIgnoreCase)); }
            foreach (var asset in assets)
            {
                if (!modelFiles.Contains(asset, StringComparer.OrdinalIgnoreCase)) { modelFiles.Add(asset); }
            }
            return modelFiles;
        }

        /// <summary>
        /// Converts the fallback mask into a directory filter. "&lt;maps&gt; &lt;prev?ew&gt;" gives
        /// "&lt;^maps&gt;&lt;^prev.ew&gt;", and "previews" with no angle brackets gives
        /// "&lt;^previews&gt;". Empty tokens and "*" are dropped, so "*" or "&lt;*&gt;" returns
        /// null.
        /// </summary>
        internal static string ToSmartDirsFilter(string mask)
        {
            if (string.IsNullOrWhiteSpace(mask)) { return null; }
            var tokens = Regex.Matches(mask, "<([^<>]+)>").Cast<Match>().Select(match => match.Groups[1].Value.Trim()).ToList();
            if (tokens.Count == 0) { tokens.Add(mask.Trim()); }
            tokens = tokens.Where(token => token.Length > 0 && token != "*").ToList();
            if (tokens.Count == 0) { return null; }
            return string.Concat(tokens.Select(token => "<^" + token.Replace("?", ".") + ">"));
        }

        private bool ApplyForcedParentSearch(AssetPreviewMatcher matcher, Dictionary<string, List<string>> batchData, SearchSettings searchSettings, string directory, List<string> thumbExtensions, AutoLogger logger)
        {
            // Skipped when the matcher is not an AssetPreviewMatcher (the cast gives null) or when
            // the settings already search the parent directory.
            if (matcher == null || searchSettings.SearchFlags.HasFlag(SearchDirs.ParentDirectory)) { return true; }
            var orphans = matcher.GetAssets().Select(asset => asset.FullPath).Where(path => !batchData.ContainsKey(path)).ToList();
            if (orphans.Count == 0) { return true; }
            string forcedDirsFilter = null;
            // When the matcher has its own directory filter, forcedDirsFilter stays null and the
            // parent matcher is created without a mask.
            if (!matcher.HasDirsFilter)
            {
                var mask = textBoxFallbackMask.Text?.Trim();
                if (string.IsNullOrEmpty(mask)) { return true; }
                forcedDirsFilter = ToSmartDirsFilter(mask);
                if (forcedDirsFilter == null) { return true; }
            }
            // Levels run from 1 to MaxForcedParentLevel and stop early once every orphan is
            // matched; the orphan list is rebuilt after each level.
            for (var formLevel = 1; formLevel <= MaxForcedParentLevel && orphans.Count > 0; formLevel++)
            {
                if (!SearchForcedParentLevel(matcher, batchData, searchSettings, directory, thumbExtensions, logger, orphans, forcedDirsFilter, formLevel)) { return false; }
                orphans = orphans.Where(path => !batchData.ContainsKey(path)).ToList();
            }
            return _processing;
        }

        private bool SearchForcedParentLevel(AssetPreviewMatcher matcher, Dictionary<string, List<string>> batchData, SearchSettings searchSettings, string directory, List<string> thumbExtensions, AutoLogger logger, List<string> orphans, string mask, int formLevel)
        {
            var modified = searchSettings.WithParentDirectory(formLevel);
            var searchDir = directory;
            // The loop climbs one more folder than ParentDirectoryLevel: with level 1 it goes from
            // C:\a\b\c to C:\a. Climbing past the root yields an empty name, and the level is then
            // skipped.
            for (var level = 0; level <= modified.ParentDirectoryLevel && !string.IsNullOrWhiteSpace(searchDir); level++) { searchDir = AssetPath.GetDirectoryName(searchDir); }
            if (string.IsNullOrWhiteSpace(searchDir)) { return true; }
            // Take(301) stops the enumeration as soon as the limit is exceeded; a parent with more
            // than 300 subfolders is not searched.
            if (SystemSearch.GetDirectories(searchDir, "*", SearchOption.TopDirectoryOnly).Take(301).Count() > 300)
            {
                logger.Write(string.Format("[Smart] {0}: {1} models without previews, parent folder not searched (more than {2} folders)", searchDir, orphans.Count, 300), false);
                return true;
            }
            logger.Write(string.Format("[Smart] {0}: {1} models without previews, searching parent folders (level {2})", directory, orphans.Count, formLevel), false);
            // The include filter is passed only when a forced mask exists.
            var parentMatcher = matcher.CreateFor(orphans, mask, mask == null ? (DirectoryFilter?)null : DirectoryFilter.Include);
            // While the scan runs, `_matcher` points at the parent matcher. The finally block
            // restores it and disposes the parent matcher, even on an early return or an
            // exception.
            var previousMatcher = _matcher;
            _matcher = parentMatcher;
            parentMatcher.ProgressChanged += ProgressChanged;
            try
            {
                parentMatcher.ScanPreviews(new List<string> { directory }, thumbExtensions, modified);
                if (!BuildMatchDatabasePumped(parentMatcher, modified)) { return false; }
                var parentResults = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var assetPreviews in parentMatcher.GetAssetsPreviewsDictionary())
                {
                    // The list is copied before unusable files are removed from it.
                    var previews = assetPreviews.Value.ToList();
                    FreeImagePreviewResolver.RemoveUnusableFiles(previews, message => logger.Write(message, false));
                    if (previews.Count == 0) { continue; }
                    PreviewOrder.Sort(previews, matcher.Sorting);
                    parentResults[assetPreviews.Key.FullPath] = previews;
                }
                // Removing texture matches can leave a list empty; those assets are skipped below
                // and stay orphans for the next level.
                FreeImagePreviewResolver.RemoveTextureMatches(parentResults, IsProcessingCancelled, message => logger.Write(message, false));
                foreach (var result in parentResults)
                {
                    if (result.Value.Count == 0) { continue; }
                    batchData[result.Key] = result.Value;
                    logger.Write(string.Format("[Smart] {0} <- {1} previews from parent folders", result.Key, result.Value.Count), false);
                }
                logger.Write(string.Format("[Smart] Parent search (level {0}): {1} of {2} models without previews got previews", formLevel, parentResults.Count(pair => pair.Value.Count > 0), orphans.Count), false);
            }
            finally
            {
                parentMatcher.ProgressChanged -= ProgressChanged;
                parentMatcher.Dispose();
                _matcher = previousMatcher;
            }
            return _processing;
        }

        private void AddPreviewFoldersAboveSmartMatches(BasePreviewMatcher matcher, Dictionary<string, List<string>> batchData, string directory, List<string> thumbExtensions, AutoLogger logger)
        {
            // Runs only when mask folders are preferred, and only for assets that already have
            // previews.
            if (!IsPreferMaskFolders || batchData.Count == 0) { return; }
            var matched = batchData.Where(entry => entry.Value.Count > 0).ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.OrdinalIgnoreCase);
            if (matched.Count == 0) { return; }
            var modelFiles = GetFolderModelFiles(directory, matched.Keys);
            var resolved = FreeImagePreviewResolver.FindPreviewFoldersAbove(directory, modelFiles, matched, thumbExtensions, textBoxFallbackMask.Text, matcher.IsExcluded, IsProcessingCancelled, message => logger.Write(message, false), file => ItemsFilter.FilterItem(AssetCategory.Textures, file), checkBoxFallbackSharedProduct.Checked);
            foreach (var entry in resolved)
            {
                List<string> previews;
                // Folders found for paths that are not in batchData are ignored.
                if (!batchData.TryGetValue(entry.Key, out previews)) { continue; }
                // Extra previews are those not already listed (compared case-insensitively). They
                // are filtered, sorted and inserted at the front, so they come before the smart
                // matches.
                var extra = entry.Value.Where(preview => !previews.Any(existing => existing.Equals(preview, StringComparison.OrdinalIgnoreCase))).ToList();
                FreeImagePreviewResolver.RemoveUnusableFiles(extra, message => logger.Write(message, false));
                if (extra.Count == 0) { continue; }
                PreviewOrder.Sort(extra, matcher.Sorting);
                previews.InsertRange(0, extra);
            }
        }

        private static void RemoveTooSmallPreviews(Dictionary<string, List<string>> batchData, AutoLogger logger)
        {
            var emptied = new List<string>();
            foreach (var entry in batchData)
            {
                FreeImagePreviewResolver.RemoveUnusableFiles(entry.Value, message => logger.Write(message, false));
                if (entry.Value.Count == 0) { emptied.Add(entry.Key); }
            }
            // Empty entries are removed after the loop because a dictionary cannot be changed
            // while it is being enumerated.
            foreach (var path in emptied) { batchData.Remove(path); }
        }

        private bool IsPreferMaskFolders { get { return checkBoxFallbackFreeImages.Checked && checkBoxFallbackPreferMaskFolders.Checked; } }

        private void MovePreviewFolderImagesFirst(List<string> previews, string directory)
        {
            if (IsPreferMaskFolders) { FreeImagePreviewResolver.MovePreviewFolderImagesFirst(previews, directory, textBoxFallbackMask.Text); }
        }

        private void ApplyFreeImagesFallbackLegacy(string directory, IList<string> unmatched, List<string> thumbExtensions, List<string> exclusions, List<string> sortingHigh, List<string> sortingLow, AutoLogger logger)
        {
            // Every unmatched file counts as without preview first, and files written later are
            // subtracted: 5 unmatched with 2 written leaves a net 3.
            _withoutPreview += unmatched.Count;
            foreach (var file in unmatched) { _withoutPreviewFiles.Add(file); }
            if (!checkBoxFallbackFreeImages.Checked && !checkBoxFallbackPdf.Checked) { return; }
            if (!IsModelsRun || !_processing || unmatched.Count == 0) { return; }
            // A file is excluded when any exclusion string occurs in its path, ignoring case.
            var resolved = FindFreeImages(directory, unmatched.ToList(), thumbExtensions, file => exclusions.Any(exclude => file.IndexOf(exclude, StringComparison.OrdinalIgnoreCase) != -1), logger);
            if (resolved.Count == 0 || !_processing) { return; }
            // With both sorting lists empty, no comparer is passed to PreviewOrder.Sort.
            var sorting = sortingHigh.Count > 0 || sortingLow.Count > 0 ? new FilenameComparer(sortingHigh.ToArray(), sortingLow.ToArray()) : null;
            var batchData = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in resolved)
            {
                var previews = entry.Value;
                FreeImagePreviewResolver.RemoveUnusableFiles(previews, message => logger.Write(message, false));
                if (previews.Count == 0) { continue; }
                PreviewOrder.Sort(previews, sorting);
                MovePreviewFolderImagesFirst(previews, directory);
                batchData[entry.Key] = previews;
            }
            var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A failed write returns null, which counts as zero written.
            _withoutPreview -= WriteGalleryBatch(batchData, written).GetValueOrDefault();
            _withoutPreviewFiles.ExceptWith(written);
        }

        /// <summary>
        /// Runs the match on a background task while the UI thread polls every 50 ms to update
        /// progress. Setting `stopped` is seen by the task through its isCancelled delegate.
        /// </summary>
        private bool BuildMatchDatabasePumped(BasePreviewMatcher matcher, SearchSettings searchSettings)
        {
            var minScore = searchSettings.MatchScore;
            var stopped = false;
            var task = Task.Run(() => matcher.BuildMatchDatabase(minScore, true, isCancelled: () => stopped || matcher.IsStopped || !_processing));
            try
            {
                while (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(50))
                {
                    UpdateProgress();
                    if (IsProcessingCancelled()) { stopped = true; }
                }
                // Rethrows any exception thrown by the background task on this thread.
                task.GetAwaiter().GetResult();
            }
            finally { if (task.IsCompleted) { task.Dispose(); } }
            // False when stopped by the user, by the matcher or by `_processing`.
            return !stopped && !matcher.IsStopped && _processing;
        }

        /// <summary>
        /// Materials are written one asset at a time with no batching. Here duplicates are removed
        /// before sorting, whereas the models path sorts first.
        /// </summary>
        private bool StoreMaterialsSmartMatcherToDatabase(BasePreviewMatcher matcher, SearchSettings searchSettings, AutoLogger logger)
        {
            if (!BuildMatchDatabasePumped(matcher, searchSettings)) { return false; }
            var assetsPreviews = matcher.GetAssetsPreviewsDictionary();
            matcher.ExportResults(logger.OutFilename);
            foreach (var assetPreviews in assetsPreviews)
            {
                var previews = assetPreviews.Value;
                PreviewDuplicateFilter.RemoveSameImageDuplicates(previews, message => logger.Write(message, false), IsProcessingCancelled);
                PreviewOrder.Sort(previews, matcher.Sorting);
                if (!_processing) { return false; }
                var parentNode = assetPreviews.Key.ParentNode;
                var parentItem = assetPreviews.Key.Item;
                MaxScript.OnAddToMaterialsGalleryToDatabase(parentNode, parentItem, previews.ToArray(), true);
                CountAssigned(new List <string>[] { previews });
            }
            // Assets the matcher returned no previews for count as without preview.
            _withoutPreview += matcher.GetAssets().Count - assetsPreviews.Count;
            return true;
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A non-blank UserState is shown as the progress text; otherwise the bar just
            // advances.
            if (e.UserState != null && !string.IsNullOrWhiteSpace(e.UserState.ToString())) { UpdateProgressLabel(e.UserState.ToString()); }
            else { UpdateProgress(); }
            UpdateAssignedLabel();
        }

        private void CheckBoxFilterDirs_CheckedChanged(object sender, EventArgs e)
        {
            // The directory filter combo box and text box are enabled only while the filter
            // checkbox is checked.
            comboBoxDirectoryFilter.Enabled = textBoxFilterDirs.Enabled = checkBoxFilterDirs.Checked;
        }

        private static T GetComboboxValue<T>(ComboBoxEx comboBox, T defaultValue) where T : struct, Enum
        {
            T value;
            // A null or differently typed SelectedData returns defaultValue.
            if (comboBox.SelectedData is T) { value = (T)comboBox.SelectedData; return value; }
            else { return defaultValue; }
        }

        private void UpdateProgress()
        {
            // The bar serves as an activity indicator: it steps by one and wraps to 0 after
            // passing GalleryWriteFiles.
            var iemProgress = progressBar1.Value + 1;
            if (iemProgress > GalleryWriteFiles) { iemProgress = 0; }
            progressBar1.Value = iemProgress;
        }
    }
}
