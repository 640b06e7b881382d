/*
 * Runs the automatic preview assignment that the Start button launches and stops, and then reports
 * its result. A click either resets the counters and runs a pass, or, after confirmation, clears
 * _processing and stops the running search objects, which the passes check between folders. A pass
 * reads the suffix and search settings and validates any pattern. It then takes the smart route,
 * with a fresh matcher per folder or material library sharing one scan cache, or the legacy route,
 * with one AssignPreviewFiles and one AssignPreviewMatlibraries object for the whole run. Counts
 * kept on the form are added to those of the legacy objects to build the progress and summary
 * text, and when files are left without previews the result label links to a sorted, capped list
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using Prinotix.Manager.Localization.Properties;
    public partial class AutoAssignPreviewForm : Prinotix.Forms.MetroForm
    {
        /// <summary>
        /// Toggles between starting and stopping a run, with the button text switching between
        /// Start and Stop. A start runs the whole pass inside this handler and returns only after
        /// the summary is shown, except on the early returns for no extensions or an invalid
        /// pattern.
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            // Settings are saved on every click, a Stop click included.
            SaveSettings();
            // The log is set up on every click, but the start time goes into it only after the
            // pattern check below passes.
            var logger = new AutoLogger();
            logger.Initialize(Prinotix.Proxy.Logging.Instance.Directory, null, "Auto-Assign", "Auto-Assign Previews",
                GalleryWriteFiles, 30);
            var timeStarted = DateTime.Now;

            // Extensions are upper-cased once here, so every extension handed to the matchers has
            // one casing; e.g. "jpg" and "JPG" both become "JPG".
            var thumbExtensions =
                GetThumbExtensions().Select((string ext) => ext.ToUpperInvariant()).ToList();

            if (!_processing)
            {
                // With no preview extensions nothing can be searched, so the click leaves the form
                // idle.
                if (thumbExtensions.Count == 0) return;

                // From here the run counts as active: the button turns into Stop, Close is
                // disabled and the settings stay locked until the finally block below releases
                // them.
                _processing = true;
                buttonStart.Text = Resources.Common_Stop;
                buttonStart.Refresh();
                buttonClose.Enabled = false;
                SetSettingsLocked(true);
                // Counters, the without-preview list and the legacy objects from the last run are
                // reset, so the Get* totals start from zero.
                _assignedFiles = 0;
                _assignedPreviews = 0;
                _shownAssignedFiles = 0;
                _withoutPreview = 0;
                _withoutPreviewFiles.Clear();
                FilesWithoutPreviews = null;
                _writeFailure = null;
                SetResultText(string.Empty);
                _processClassFiles = null;
                _processClassMatlibraries = null;
            }
            else
            {
                // Button2 makes No the default, so pressing Enter does not stop the run.
                if (MessageBox.Show(this, Resources.AssignPreviews_StopConfirm, Resources.Common_Stop,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

                // Clearing _processing is what the pass loops check between folders, and the Stop
                // calls reach the search objects of whichever route exists. The UI is fully
                // restored by the start click's finally block once its pass unwinds.
                _processing = false;
                buttonClose.Enabled = true;
                buttonStart.Text = Resources.Common_Start;
                SetSettingsLocked(false);
                _processClassFiles?.Stop();
                _processClassMatlibraries?.Stop();
                _matcher?.Stop();
                return;
            }

            string suffix = null;
            var suffixType = GetComboboxValue(comboBoxSuffixMethod, Suffix.Smart);

            switch (suffixType)
            {
                // Include and Exclude build a pattern from the suffix text, its separators and the
                // asset extensions. A failure is shown, but the run goes on with a null suffix,
                // which skips the regex check below.
                case Suffix.Include:
                case Suffix.Exclude:
                    try
                    {
                        suffix = GetSuffix(textBoxSuffix.Text, textBoxSuffixSeparators.Text, _assetExtensions);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(this, exception.Message, Resources.Common_Error);
                    }

                    break;
                // Fuzzy uses the smart text as separators, with no suffix text and no extensions.
                case Suffix.Fuzzy:
                    try
                    {
                        suffix = GetSuffix(string.Empty, textBoxSmart.Text, Array.Empty<string>());
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(this, exception.Message, Resources.Common_Error);
                    }

                    break;
                // Smart and Default carry no suffix.
                case Suffix.Smart:
                case Suffix.Default:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Every value the first switch accepts is listed here, so the run body is reached for
            // each valid method.
            switch (suffixType)
            {
                case Suffix.Smart:
                case Suffix.Default:
                case Suffix.Include:
                case Suffix.Exclude:
                case Suffix.Fuzzy:
                    // The directory flags are rebuilt from the checked boxes, each box holding its
                    // flag in Tag; e.g. two checked boxes with flags A and B give A | B.
                    searchDirsData = SearchDirs.None;
                    foreach (CheckBox control in checkBoxSearchDirectories)
                    {
                        if (control.Checked)
                            searchDirsData |= (SearchDirs) control.Tag;
                    }

                    var fuzzyDifference = GetComboboxValue(comboBoxFuzzyDifference, FuzzyDifference.VeryDifferent);
                    // The pattern is compiled only to validate it. An invalid one puts the form
                    // back to idle before anything is logged or searched. Smart and Default never
                    // carry a pattern, so they skip the check.
                    if (!string.IsNullOrWhiteSpace(suffix) && suffixType != Suffix.Default &&
                        suffixType != Suffix.Smart)
                        try
                        {
                            new Regex(suffix);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, Resources.Common_Error, MessageBoxButtons.OK,
                                MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0,
                                "https://en.wikipedia.org/wiki/Regular_expression", Resources.Common_Help);
                            _processing = false;
                            buttonClose.Enabled = true;
                            buttonStart.Text = Resources.Common_Start;
                            SetSettingsLocked(false);
                            return;
                        }

                    // A missing setting gives null rather than an empty array.
                    var customDirectories = Properties.Settings.Default.CustomDirectories?.Cast<string>()?.ToArray();
                    var searchSettings = new SearchSettings(searchDirsData, customDirectories,
                        (int) SubDirectoriesLevel.Value, (int) ParentDirectoryLevel.Value, suffix, suffixType,
                        fuzzyDifference, Properties.Settings.Default.SmartComparsion);

                    logger.WriteTime(timeStarted);

                    var filterType = (DirectoryFilter) comboBoxDirectoryFilter.SelectedItem;
                    var numProcessedDirs = 0;

                    // Null means no directory filter; the legacy material pass reads the check box
                    // and text itself.
                    var dirsFilter = checkBoxFilterDirs.Checked ? textBoxFilterDirs.Text : null;
                    Exception runException = null;
                    // Sleep is blocked for the run and released in the finally block, whatever
                    // happens.
                    BlockSleep(true);
                    try
                    {
                        // Both routes clear the preview resolver caches first, so no cached data
                        // from an earlier run is used.
                        if (suffixType == Suffix.Smart)
                        {
                            FreeImagePreviewResolver.ResetCaches();
                            MatchPreviewsSmart(dirsFilter, filterType, thumbExtensions, searchSettings, logger,
                                ref numProcessedDirs);
                        }
                        else
                        {
                            FreeImagePreviewResolver.ResetCaches();
                            MatchPreviewsLegacy(dirsFilter, filterType, thumbExtensions, searchSettings, logger,
                                ref numProcessedDirs);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The exception is kept rather than rethrown, so the UI reset and the
                        // summary still happen and the error becomes the shown result.
                        runException = exception;
                        logger.Write(
                            $"{Environment.NewLine}Processing failed: {exception}", false);
                        Prinotix.Proxy.Logging.Instance.Error(exception, "[AssignPreviews] Processing failed");
                    }
                    finally
                    {
                        // Previews still buffered for the gallery are written even after a failure
                        // or a stop. A write error becomes the result only when no earlier error
                        // was recorded.
                        try
                        {
                            FlushGalleryWrite();
                        }
                        catch (Exception exception)
                        {
                            runException = runException ?? exception;
                            logger.Write("Failed to write the last batch of previews: " + exception.Message,
                                false);
                        }
                        // Models that got a new first preview are sent to reclassification only in
                        // a models run. The list is copied and cleared before the call, so a
                        // failure does not carry them into the next run, and that failure is only
                        // logged.
                        if (_reclassifyFiles.Count > 0 && IsModelsRun)
                        {
                            var reclassifyList = _reclassifyFiles.ToList();
                            _reclassifyFiles.Clear();
                            try
                            {
                                logger.Write(
                                    $"Sending {reclassifyList.Count} models with a new first preview to AI reclassification",
                                    false);
                                MaxScript.OnReclassifyFiles(reclassifyList, AssetCategory.Models);
                            }
                            catch (Exception exception)
                            {
                                logger.Write("Failed to send models to AI reclassification: " + exception.Message,
                                    false);
                            }
                        }
                        // A write failure recorded during the run counts as the run's error only
                        // when nothing failed before it.
                        if (runException == null && _writeFailure != null)
                        {
                            runException = _writeFailure;
                            logger.Write(
                                string.Format("{0}Failed to write previews to the database: {1}",
                                    Environment.NewLine, _writeFailure),
                                false);
                        }
                        // Caches are cleared again and the UI is released; this is also where a
                        // run stopped by the Stop click ends.
                        FreeImagePreviewResolver.ResetCaches();
                        SetSettingsLocked(false);
                        _processing = false;
                        buttonClose.Enabled = true;
                        buttonStart.Text = Resources.Common_Start;
                        BlockSleep(false);
                    }

                    // The log text adds the Hours and Minutes parts only when they are non-zero;
                    // e.g. 1 h 0 min 5 s gives "for 1 hours 5 seconds". Whole days are not part of
                    // it.
                    var timeProcessed = DateTime.Now - timeStarted;
                    var processedTime = "";
                    if (timeProcessed.Hours > 0)
                        processedTime += $" {timeProcessed.Hours} hours";
                    if (timeProcessed.Minutes > 0)
                        processedTime += $" {timeProcessed.Minutes} minutes";

                    // Totals include the legacy objects' counts, which count as zero when those
                    // objects are null, as in a smart run.
                    var assignedFiles = GetAssignedFiles();
                    var assignedPreviews = GetAssignedPreviews();
                    var processingSummary =
                        $"Processing {numProcessedDirs} directories for{processedTime} {timeProcessed.Seconds} seconds";
                    var withoutPreview = GetWithoutPreview();
                    var summary = assignedPreviews == 0
                        ? "No matches found"
                        : $"Assigned {assignedPreviews} previews to {assignedFiles} files, {withoutPreview} files left without previews";
                    logger.Write(Environment.NewLine + processingSummary + ". " + summary, false);

                    // The run counts as failed if any exception or write failure was recorded.
                    _lastRunFailed = runException != null;
                    var resultLinkStart = -1;
                    // The error message comes first, then no matches, then the assigned summary,
                    // which is the only case that yields a link position.
                    var resultText = runException != null
                        ? Resources.Common_Error + ": " + runException.Message
                        : assignedPreviews == 0
                            ? Resources.AssignPreviews_NoMatchesFound
                            : FormatAssignedResult(assignedPreviews, assignedFiles, withoutPreview,
                                out resultLinkStart);
                    // The link to files without previews is dropped after an error, with no
                    // matches, in a materials run, or when no such files were recorded.
                    if (runException != null || assignedPreviews == 0 || _processMaterials ||
                        _withoutPreviewFiles.Count == 0)
                        resultLinkStart = -1;

                    // TotalHours keeps runs over a day readable; e.g. 25 h 3 min 7 s gives
                    // "25:03:07".
                    var timeSpent = string.Format("{0}:{1:00}:{2:00}", (int) timeProcessed.TotalHours,
                        timeProcessed.Minutes, timeProcessed.Seconds);
                    var progressText = string.Format(Resources.AssignPreviews_ProcessedSummary,
                        numProcessedDirs, timeSpent);
                    // The progress bar and label are reset before the final summary replaces the
                    // label text.
                    progressBar1.Value = 0;
                    UpdateProgressLabel(string.Empty);

                    labelProgress.Text = progressText;
                    labelProgress.Refresh();
                    SetResultText(resultText, resultLinkStart);
                    buttonClose.Focus();
                    break;
            }
        }

        /// <summary>
        /// Set only by a click on the result link, just before the form closes, and reset to null
        /// at each start.
        /// </summary>
        public IList<string> FilesWithoutPreviews { get; private set; }

        /// <summary>
        /// Builds the assigned summary and finds where the without-preview count begins, so the
        /// link can run from there to the end.
        /// </summary>
        private static string FormatAssignedResult(int assignedPreviews, int assignedFiles, int withoutPreview,
            out int linkStart)
        {
            // A control character takes the count's place during formatting, so its position can
            // be found whatever word order the localized text uses.
            const string charSentinel = "\u0001";
            var sentinelText = string.Format(Resources.AssignPreviews_AssignedResult, assignedPreviews,
                assignedFiles, charSentinel);

            var sentinelPos = sentinelText.IndexOf(charSentinel, StringComparison.Ordinal);
            // Before the sentinel both strings are equal, so positions found in sentinelText hold
            // in text too.
            var text = sentinelText.Replace(charSentinel, withoutPreview.ToString());
            linkStart = -1;
            // A resource without the third placeholder gives no link.
            if (sentinelPos < 0) return text;

            // The link starts after the last clause break before the count, in Latin or CJK
            // punctuation, and then skips spaces. E.g. in "Assigned 5 previews to 3 files, N files
            // left" the comma is found, start lands on the space after it, and the loop moves it
            // onto N.
            var linkBoundary = new[] {',', '，', '、', '。', ';', '；'};
            // When no break is found, -1 + 1 gives 0, so the link starts at the first non-space
            // character.
            var start = (sentinelPos > 0 ? sentinelText.LastIndexOfAny(linkBoundary, sentinelPos - 1) : -1) + 1;
            while (start < sentinelPos && char.IsWhiteSpace(text[start])) start++;

            linkStart = start;
            return text;
        }

        /// <summary>
        /// Shows the text and, when linkStart lies inside it, one link from there to the end; any
        /// other value shows plain text.
        /// </summary>
        private void SetResultText(string text, int linkStart = -1)
        {
            labelResult.Text = text;
            labelResult.Links.Clear();
            if (linkStart >= 0 && linkStart < text.Length) labelResult.Links.Add(linkStart, text.Length - linkStart);

            labelResult.Refresh();
        }

        private void labelResult_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Ignored during a run or a gallery operation, and when no file was recorded.
            if (_processing || _galleryOperationRunning || _withoutPreviewFiles.Count == 0) return;

            // The list is sorted case-insensitively and capped at MaxShownFilesWithoutPreviews
            // before the form closes.
            FilesWithoutPreviews = _withoutPreviewFiles
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .Take(MaxShownFilesWithoutPreviews).ToList();
            Close();
        }

        /// <summary>
        /// Records each file of the batch that is not among the written files as left without a
        /// preview.
        /// </summary>
        private void AddNotWrittenFiles(IEnumerable<string> files, ICollection<string> writtenFiles)
        {
            foreach (var file in files)
                if (!writtenFiles.Contains(file))
                    _withoutPreviewFiles.Add(file);
        }

        /// <summary>
        /// Each non-empty list counts one file and all of its previews; e.g. lists of 2, 0 and 3
        /// previews add 2 files and 5 previews.
        /// </summary>
        private void CountAssigned(IEnumerable<List<string>> previewLists)
        {
            foreach (var previews in previewLists)
            {
                if (previews.Count == 0) continue;

                _assignedFiles++;
                _assignedPreviews += previews.Count;
            }

            UpdateAssignedLabel();
        }

        /// <summary>
        /// Form counters plus those of the legacy file and material objects, either of which is
        /// null until the legacy route creates it.
        /// </summary>
        private int GetAssignedFiles()
        {
            return _assignedFiles + (_processClassFiles?.AssignedFiles ?? 0) +
                   (_processClassMatlibraries?.AssignedFiles ?? 0);
        }

        private int GetAssignedPreviews()
        {
            return _assignedPreviews + (_processClassFiles?.AssignedPreviews ?? 0) +
                   (_processClassMatlibraries?.AssignedPreviews ?? 0);
        }

        /// <summary>
        /// Only the material object's without-preview count is added to the form's own count.
        /// </summary>
        private int GetWithoutPreview()
        {
            return _withoutPreview + (_processClassMatlibraries?.WithoutPreview ?? 0);
        }

        /// <summary>
        /// Refreshes the running summary only after at least AssignedLabelStep more files; e.g.
        /// with a step of 10 and 12 shown, 20 is skipped and 22 refreshes. The link position is
        /// discarded, so no link shows during a run.
        /// </summary>
        private void UpdateAssignedLabel()
        {
            var assignedFiles = GetAssignedFiles();
            if (assignedFiles - _shownAssignedFiles < AssignedLabelStep) return;

            _shownAssignedFiles = assignedFiles;
            SetResultText(FormatAssignedResult(GetAssignedPreviews(), assignedFiles, GetWithoutPreview(),
                out _));
        }

        /// <summary>
        /// Legacy route: one AssignPreviewFiles object serves every model folder and one
        /// AssignPreviewMatlibraries object every material library, so their totals cover the run.
        /// scannedDirs is shared by every StartSearch call.
        /// </summary>
        private void MatchPreviewsLegacy(string dirsFilter, DirectoryFilter filterType,
            List<string> thumbExtensions, SearchSettings searchSettings, AutoLogger logger, ref int numProcessedDirs)
        {
            GetSortingExclusions(out var sortingHigh, out var sortingLow, out var exclusions);
            var scannedDirs = 0;
            // The form's _reclassifyFiles collection is handed over as NewFirstPreviewFiles, and
            // the finally block in the click handler sends what it holds to reclassification.
            _processClassFiles = new AssignPreviewFiles(dirsFilter, filterType, sortingHigh, sortingLow,
                exclusions)
            {
                Logger = logger,
                NewFirstPreviewFiles = _reclassifyFiles, 
                InsertAtFirst = _insertPreviewsFirst
            };
            // Progress events from the search go to the form's handler.
            _processClassFiles.ProgressChanged += ProgressChanged;

            if (_directories.Count > 0)
            {
                foreach (var directory in _directories)
                {
                    if (!_processing) break;
                    HandleDirectory(directory, ref numProcessedDirs);
                }
            }

            void HandleDirectory(string directory, ref int processedDirs)
            {
                // A selected directory counts once, however many subfolders it holds.
                processedDirs++;
                // The folder's models, and with subdirectory processing those below it, are searched
                // folder by folder, as StartSearch takes the files' own folder; the file pass below
                // does the same with the selected files.
                var folders = Prinotix.Manager.Finder.SystemSearch.GetFiles(directory, "*",
                        _processSubdirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly, true)
                    .Where(file => IsAssetExtensionFile(file, _assetExtensions))
                    .GroupBy(file => AssetPath.GetDirectoryName(file), StringComparer.OrdinalIgnoreCase);
                foreach (var folder in folders)
                {
                    if (!_processing) return;
                    _processClassFiles.StartSearch(folder.Key, folder.ToArray(), thumbExtensions, ref scannedDirs, searchSettings);
                    // After a write failure the remaining folders of this directory are skipped;
                    // the outer loop still checks _processing before the next directory.
                    if (TakeLegacyWriteFailure()) return;
                    // Files this folder's search left unmatched get the fallback attempt, read
                    // right after the search and before the next folder is searched.
                    ApplyFreeImagesFallbackLegacy(folder.Key, _processClassFiles.UnmatchedFiles, thumbExtensions,
                        exclusions, sortingHigh, sortingLow, logger);
                }
            }

            if (_files.Count > 0 && _processing)
            {
                // Selected files are grouped by folder case-insensitively, so each folder is
                // searched once.
                var directoryGroups = _files.Select(file => AssetPath.GetDirectoryName(file))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                foreach (var directory in directoryGroups)
                {
                    // StartSearch starts each group afresh, so a stop is checked here.
                    if (!_processing) break;
                    var directoryFiles = _files.Where(file =>
                            AssetPath.GetDirectoryName(file).Equals(directory, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    // Only files with an asset extension stay in the list of files to match.
                    if (_assetExtensions.Any())
                        directoryFiles.RemoveAll(file => !IsAssetExtensionFile(file, _assetExtensions));
                    // Each file group counts as one processed directory.
                    numProcessedDirs++;
                    _processClassFiles.StartSearch(directory, directoryFiles.ToArray(), thumbExtensions, ref scannedDirs,
                        searchSettings);
                    // A write failure ends the file pass, while the material passes below still
                    // run.
                    if (TakeLegacyWriteFailure()) break;
                    ApplyFreeImagesFallbackLegacy(directory, _processClassFiles.UnmatchedFiles, thumbExtensions,
                        exclusions, sortingHigh, sortingLow, logger);
                }
            }

            // Created even without material selections, so its counters exist after every legacy
            // run.
            _processClassMatlibraries = new AssignPreviewMatlibraries(checkBoxFilterDirs.Checked,
                textBoxFilterDirs.Text, filterType, sortingHigh, sortingLow, exclusions)
            {
                Logger = logger
            };
            _processClassMatlibraries.ProgressChanged += ProgressChanged;
            // Shared by both material passes, so a library picked both directly and through its
            // items is searched once; missing library files are skipped.
            var handledMatlibraries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (_matLibraries.Count > 0)
                foreach (var matLibrary in _matLibraries)
                    if (_processing && FileEx.Exists(matLibrary.Name) && handledMatlibraries.Add(matLibrary.Name))
                    {
                        var items = MaxScript.OnNavigateToMaterial(this, matLibrary).Cast<MaterialListItem>().ToArray();
                        numProcessedDirs++;
                        _processClassMatlibraries.StartSearch(matLibrary, items, thumbExtensions, ref scannedDirs,
                            searchSettings);
                    }

            // Material items are grouped by their parent tree node, whose Name is the library path
            // compared with each item's MatLibFile.
            if (_matItems.Count > 0)
                foreach (var matFolder in _matItems.Select(item => item.ParentNode).Distinct().Cast<TreeNode>()
                             .ToList())
                    if (_processing && FileEx.Exists(matFolder.Name) && handledMatlibraries.Add(matFolder.Name))
                    {
                        var items = _matItems
                            .Where(item => item.DependentFiles.MatLibFile.Equals(matFolder.Name,
                                StringComparison.OrdinalIgnoreCase)).ToArray();
                        numProcessedDirs++;
                        _processClassMatlibraries.StartSearch(matFolder, items, thumbExtensions, ref scannedDirs,
                            searchSettings);
                    }
        }

        /// <summary>
        /// Smart route: a new matcher per directory, file folder or material library, each disposed
        /// after its results are stored. All of them share one PreviewScanCache, and _matcher
        /// always holds the current one so the Stop click can reach it.
        /// </summary>
        private void MatchPreviewsSmart(string dirsFilter, DirectoryFilter filterType, List<string> thumbExtensions,
            SearchSettings searchSettings, AutoLogger logger, ref int numProcessedDirs)
        {
            GetSortingExclusions(out var sortingHigh, out var sortingLow, out var exclusions);
            var scanCache = new PreviewScanCache();

            if (_directories.Count > 0)
            {
                foreach (var directory in _directories)
                {
                    // Stop ends the whole smart pass, not only the current matcher.
                    if (!_processing) return;
                    HandleDirectory(directory, ref numProcessedDirs);
                }
            }

            void HandleDirectory(string directory, ref int processedDirs)
            {
                // _matcher is set before scanning, so a Stop click can stop this matcher while it
                // works.
                _matcher = new AssetPreviewMatcher(dirsFilter, filterType, sortingHigh, sortingLow, exclusions)
                {
                    Log = message => logger.Write(message),
                    ScanCache = scanCache
                };
                _matcher.ProgressChanged += ProgressChanged;
                var matcher = (AssetPreviewMatcher)_matcher;
                // The folder's models, and with subdirectory processing those below it.
                matcher.ScanAssets(directory, _assetExtensions, _processSubdirectories);
                processedDirs++;
                // Previews are looked up from this directory only, with the search settings
                // deciding how far around it to look.
                _matcher.ScanPreviews(new List<string> { directory }, thumbExtensions, searchSettings);
                // A failed store ends only this directory. The loop over the remaining directories
                // goes on, unless the run was stopped.
                if (!StoreSmartMatcherToDatabase(matcher, searchSettings, logger, directory, thumbExtensions))
                {
                    _matcher.Dispose();
                    return;
                }
                _matcher.Dispose();
            }

            if (_files.Count > 0)
            {
                // Selected files are grouped by folder, each group getting its own matcher fed
                // with the files directly.
                var directoryGroups = _files.Select(file => AssetPath.GetDirectoryName(file))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                foreach (var directory in directoryGroups)
                {
                    if (!_processing) return;
                    var directoryFiles = _files.Where(file =>
                            AssetPath.GetDirectoryName(file)
                                .Equals(directory, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    if (_assetExtensions.Any())
                        directoryFiles.RemoveAll(file => !IsAssetExtensionFile(file, _assetExtensions));
                    _matcher = new AssetPreviewMatcher(dirsFilter, filterType, sortingHigh, sortingLow, exclusions)
                    {
                        Log = message => logger.Write(message),
                        ScanCache = scanCache
                    };
                    _matcher.ProgressChanged += ProgressChanged;
                    var matcher = (AssetPreviewMatcher)_matcher;
                    matcher.AddAssets(directoryFiles);
                    numProcessedDirs++;
                    _matcher.ScanPreviews(new List<string> { directory }, thumbExtensions, searchSettings);
                    // Unlike the directory pass, a failed store here ends the whole smart pass,
                    // material passes included.
                    if (!StoreSmartMatcherToDatabase(matcher, searchSettings, logger, directory, thumbExtensions))
                    {
                        _matcher.Dispose();
                        return;
                    }
                    _matcher.Dispose();
                }
            }

            // Deduplicates libraries across both material passes, case-insensitively.
            var handledMatlibraries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (_matLibraries.Count > 0)
                foreach (var matLibrary in _matLibraries)
                {
                    if (!_processing) return;
                    if (!FileEx.Exists(matLibrary.Name) || !handledMatlibraries.Add(matLibrary.Name)) continue;

                    // Items are read through MaxScript and matched against previews around the
                    // library file's folder.
                    var items = MaxScript.OnNavigateToMaterial(this, matLibrary).Cast<MaterialListItem>().ToArray();
                    _matcher = new MaterialPreviewMatcher(dirsFilter, filterType, sortingHigh, sortingLow, exclusions)
                    {
                        Log = message => logger.Write(message),
                        ScanCache = scanCache
                    };
                    _matcher.ProgressChanged += ProgressChanged;
                    var matcher = (MaterialPreviewMatcher)_matcher;
                    matcher.AddMaterials(matLibrary, items);
                    var matFolderPath = AssetPath.GetDirectoryName(matLibrary.Name);
                    numProcessedDirs++;
                    _matcher.ScanPreviews(new List<string> { matFolderPath }, thumbExtensions, searchSettings);
                    // A failed store ends the rest of the smart pass.
                    if (!StoreMaterialsSmartMatcherToDatabase(matcher, searchSettings, logger))
                    {
                        matcher.Dispose();
                        return;
                    }
                    matcher.Dispose();
                }

            if (_matItems.Count > 0)
                foreach (var matFolder in _matItems.Select(item => item.ParentNode).Distinct().Cast<TreeNode>()
                             .ToList())
                {
                    if (!_processing) return;
                    if (!FileEx.Exists(matFolder.Name) || !handledMatlibraries.Add(matFolder.Name)) continue;

                    // Items belong to this node when their MatLibFile equals its Name, ignoring
                    // case.
                    var items = _matItems.Where(item =>
                        item.DependentFiles.MatLibFile.Equals(matFolder.Name,
                            StringComparison.OrdinalIgnoreCase)).ToArray();
                    _matcher = new MaterialPreviewMatcher(dirsFilter, filterType, sortingHigh, sortingLow, exclusions)
                    {
                        Log = message => logger.Write(message),
                        ScanCache = scanCache
                    };
                    _matcher.ProgressChanged += ProgressChanged;
                    var matcher = (MaterialPreviewMatcher)_matcher;
                    matcher.AddMaterials(matFolder, items);
                    var matFolderPath = AssetPath.GetDirectoryName(matFolder.Name);
                    numProcessedDirs++;
                    _matcher.ScanPreviews(new List<string> { matFolderPath }, thumbExtensions, searchSettings);
                    if (!StoreMaterialsSmartMatcherToDatabase(matcher, searchSettings, logger))
                    {
                        matcher.Dispose();
                        return;
                    }
                    matcher.Dispose();
                }
        }
    }
}
