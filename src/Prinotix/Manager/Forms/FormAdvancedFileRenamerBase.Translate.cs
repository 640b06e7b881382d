using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Forms.Properties;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Forms.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// The "Translate" mode of the renamer: translates file names between languages,
    /// optionally keeping numbers and renderer formats. In this mode the checkbox
    /// defines which files are renamed at all, and cells can be edited manually.
    /// </summary>
    public abstract partial class FormAdvancedFileRenamerBase
    {
        #region Lifecycle

        private void InitTranslateUi()
        {
            // Runs only once; a second call would add every handler again.
            if (_translateAvailable || assetListView == null)
            {
                return;
            }

            var provider = TranslationProvider;
            if (provider == null)
            {
                // Without a provider the tab simply does not exist.
                tabsMode.TabPages.Remove(tabPageTranslate);
                UpdateTabWidths();
                return;
            }

            // Suppresses name updates while the controls are filled and the settings loaded;
            // cleared at the end.
            _translateUiLoading = true;
            _translateAvailable = true;

            tabPageRename.Text = Resources.Renamer_TabRename;
            tabPageTranslate.Text = Resources.Renamer_TabTranslate;
            tabsMode.SelectedIndexChanged += (sender, args) => SetTranslateMode(IsTranslateMode);

            groupBoxTranslate.Text = Resources.Renamer_TabTranslate + ":";
            labelTranslateCase.Text = Resources.Renamer_UpperLowercase;

            foreach (var language in provider.Languages)
            {
                comboTranslateFrom.Items.Add(language);
            }

            comboTranslateCase.Items.AddRange(new object[]
            {
                Resources.Renamer_CaseNoChange, Resources.Renamer_CaseLower, Resources.Renamer_CaseUpper,
                Resources.Renamer_CaseFirstLetter, Resources.Renamer_CaseFirstWord
            });

            buttonTranslate.Text = Resources.Renamer_TranslateRun;
            labelTranslateEditHint.Text = "✎";
            buttonTranslateDownload.Text = string.Empty; // the drawn icon carries the meaning
            _downloadIcon = CreateDownloadIcon(buttonTranslateDownload.ForeColor);
            buttonTranslateDownload.Image = _downloadIcon;
            buttonTranslateDownload.ImageAlign = ContentAlignment.MiddleCenter;
            buttonTranslateStop.Text = string.Empty;
            labelTranslateRoute.AutoSize = false;
            labelTranslateRoute.AutoEllipsis = true;

            toolTip1.SetToolTip(buttonTranslate, Resources.Renamer_TranslateSuggestTip);
            toolTip1.SetToolTip(buttonTranslateStop, Resources.Renamer_TranslateStopTip);
            toolTip1.SetToolTip(buttonTranslateSwap, Resources.Renamer_TranslateSwapTip);
            toolTip1.SetToolTip(labelTranslateEditHint, Resources.Renamer_TranslateEditHint);

            checkTranslateKeepNumbers.Text = Resources.Renamer_TranslateKeepNumbers;
            checkTranslateKeepRenderer.Text = Resources.Renamer_TranslateKeepRenderer;
            checkTranslateSplitCamel.Text = Resources.Renamer_TranslateSplitCamel;

            buttonTranslateSwap.Click += (sender, args) => SwapLanguages();
            buttonTranslate.Click += async (sender, args) => await RunTranslationAsync();
            buttonTranslateStop.Click += (sender, args) => _translateCts?.Cancel();
            buttonTranslateDownload.Click += async (sender, args) => await DownloadTranslationModelAsync();

            if (ShowAssetTrackingOptions)
            {
                // One setting, two places: the checkbox of the primary mode is shown
                // a second time in this tab and kept in sync.
                checkTranslateRenameOnDrive.Text = Resources.Renamer_RenameOnDrive;
                checkTranslateRenameOnDrive.Checked = checkBoxRenameOnHdd.Checked;
                checkTranslateRenameOnDrive.Enabled = checkBoxRenameOnHdd.Enabled;

                // Compare first: both setters would fire the other CheckedChanged and recurse.
                checkTranslateRenameOnDrive.CheckedChanged += (sender, args) =>
                {
                    // Only follows while the primary checkbox is enabled, so a disabled setting
                    // cannot be changed from this tab.
                    if (checkBoxRenameOnHdd.Enabled &&
                        checkBoxRenameOnHdd.Checked != checkTranslateRenameOnDrive.Checked)
                    {
                        checkBoxRenameOnHdd.Checked = checkTranslateRenameOnDrive.Checked;
                    }
                };
                checkBoxRenameOnHdd.CheckedChanged += (sender, args) =>
                {
                    if (checkTranslateRenameOnDrive.Checked != checkBoxRenameOnHdd.Checked)
                    {
                        checkTranslateRenameOnDrive.Checked = checkBoxRenameOnHdd.Checked;
                    }
                };
                checkBoxRenameOnHdd.EnabledChanged += (sender, args) =>
                    checkTranslateRenameOnDrive.Enabled = checkBoxRenameOnHdd.Enabled;
            }
            else
            {
                checkTranslateRenameOnDrive.Visible = false;
            }

            LoadTranslateSettings(provider);

            comboTranslateFrom.SelectedIndexChanged += (sender, args) =>
            {
                RefillTargets(SelectedFlores(comboTranslateFrom));
                UpdateTranslateRoute();
            };
            comboTranslateTo.SelectedIndexChanged += (sender, args) => UpdateTranslateRoute();
            comboTranslateCase.SelectedIndexChanged += (sender, args) =>
            {
                if (!_translateUiLoading)
                {
                    UpdateNewFileName();
                }
            };

            InitTranslateEditing();
            FormClosing += (sender, args) => SaveTranslateSettings();
            _translateUiLoading = false;
            UpdateTranslateRoute();
        }

        #endregion

        #region Mode switching

        private void SetTranslateMode(bool translate)
        {
            CancelCellEdit();
            labelMessage.Text = string.Empty;
            ApplyTranslateChecks(translate);

            if (!translate)
            {
                ClearEditedMarks();
            }

            UpdateTranslateRoute();
            UpdateNewFileName();
        }

        #endregion

        #region Checks

        /// <summary>
        /// Switches the checkboxes for the mode: off outside the translate mode,
        /// on with the exclusion set applied inside it.
        /// </summary>
        private void ApplyTranslateChecks(bool translate)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            _translateChecksLoading = true;

            // Every checkbox toggled one at a time would redraw the list;
            // batched and redrawn once.
            this.assetListView.SuspendDrawing();
            try
            {
                if (!translate)
                {
                    assetListView.SetCheckBoxesFast(false);
                    return;
                }

                // The retrieve counter splits the virtual item fetches between the check loop and
                // the checkbox switch in the debug log.
                var retrievesBefore = assetListView.RetrieveVirtualItemCount;
                ApplyChecks(_translateExcluded);
                var retrievesOfLoop = assetListView.RetrieveVirtualItemCount - retrievesBefore;
                var loopMs = stopwatch.ElapsedMilliseconds;

                assetListView.SetCheckBoxesFast(true);
                Logging.Instance.Debug(
                    $"[Translate] ApplyTranslateChecks: {assetListView.Items.Count} items (virtual {assetListView.VirtualMode}), " +
                    $"loop {loopMs} ms ({retrievesOfLoop} retrieves), " +
                    $"CheckBoxes +{stopwatch.ElapsedMilliseconds - loopMs} ms " +
                    $"({assetListView.RetrieveVirtualItemCount - retrievesBefore - retrievesOfLoop} retrieves)");
            }
            finally
            {
                this.assetListView.ResumeDrawing(true);
                _translateChecksLoading = false;
            }
        }

        /// <summary>
        /// Sets the check state from an exclusion set. Everything is batched: changes
        /// made to a shown item would otherwise fire a redraw per item.
        /// </summary>
        private void ApplyChecks(System.Collections.Generic.ICollection<string> excluded)
        {
            // Diagnostics: reading and writing the checkbox states are timed separately.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            long readTicks = 0, writeTicks = 0;
            int changed = 0;

            assetListView.BeginUpdate();
            try
            {
                foreach (var item in assetListView.GetAllItems(true))
                {
                    // Items with no tag map to the empty path, the same key used everywhere else,
                    // so they can be excluded too.
                    var isChecked = !excluded.Contains(item.Tag?.ToString() ?? string.Empty);

                    var before = stopwatch.ElapsedTicks;
                    var current = item.Checked;
                    readTicks += stopwatch.ElapsedTicks - before;

                    if (current != isChecked)
                    {
                        before = stopwatch.ElapsedTicks;
                        item.Checked = isChecked;
                        writeTicks += stopwatch.ElapsedTicks - before;
                        changed++;
                    }
                }
            }
            finally
            {
                assetListView.EndUpdate();
            }

            var ticksPerMs = 1000d / System.Diagnostics.Stopwatch.Frequency;
            Logging.Instance.Debug(
                $"[AiName] ApplyChecks: {assetListView.Items.Count} items, {changed} changed, " +
                $"reading {readTicks * ticksPerMs:0} ms, writing {writeTicks * ticksPerMs:0} ms, " +
                $"EndUpdate+rest {stopwatch.ElapsedMilliseconds - (readTicks + writeTicks) * ticksPerMs:0} ms");
        }

        /// <summary>
        /// Header click: checks all (no item deselected) or unchecks all (none).
        /// </summary>
        private void SetAllTranslateChecks(bool isChecked)
        {
            var isTranslate = IsTranslateMode;
            var excluded = isTranslate ? _translateExcluded : _aiExcluded;

            // Outside the translate mode only the exclusion set changes and the list is just
            // repainted, since the native checkboxes are off there.
            _translateChecksLoading = isTranslate;
            this.assetListView.BeginUpdate();
            try
            {
                foreach (var item in assetListView.GetAllItems(true))
                {
                    // The AI mode keeps no native checks, only the exclusion set.
                    if (isTranslate) item.Checked = isChecked;

                    var path = item.Tag?.ToString() ?? string.Empty;
                    if (isChecked) excluded.Remove(path);
                    else excluded.Add(path);
                }
            }
            finally
            {
                this.assetListView.EndUpdate();
                _translateChecksLoading = false;
            }

            if (!isTranslate)
            {
                assetListView.Invalidate();
            }

            ReapplyEditableNames();
        }

        /// <summary>
        /// Checkbox click on an item of the translate mode: toggles the complete
        /// selection (the single-row behavior stays when nothing else is
        /// selected). The native state is applied after the click message.
        /// </summary>
        private void ToggleTranslateChecks(ListViewItem clicked)
        {
            var path = clicked.Tag?.ToString() ?? string.Empty;
            // An item that is excluded now becomes checked, so the new state is the inverse of the
            // current one, applied to every target alike rather than toggling each.
            var isChecked = _translateExcluded.Contains(path);

            var targets = clicked.Selected && this.assetListView.SelectedIndices.Count > 1
                ? this.assetListView.SelectedIndices.Cast<int>().Select(index => this.assetListView.Items[index]).ToList()
                : new[] { clicked }.ToList();

            // Cleared while the states are written so these programmatic changes are not treated
            // as user toggles; set again below once the batch is done.
            _suppressCheckToggle = false;

            _translateChecksLoading = true;
            assetListView.BeginUpdate();
            try
            {
                foreach (var target in targets)
                {
                    target.Checked = isChecked;
                    var targetPath = target.Tag?.ToString() ?? string.Empty;
                    if (isChecked)
                    {
                        _translateExcluded.Remove(targetPath);
                    }
                    else
                    {
                        _translateExcluded.Add(targetPath);
                    }
                }
            }
            finally
            {
                assetListView.EndUpdate();
                _translateChecksLoading = false;
            }

            _suppressCheckToggle = true;
            // Indices are queued for SyncNativeChecks, which writes the native state after the
            // click has been processed.
            _checkSyncIndices.AddRange(targets.Select(target => target.Index));
            assetListView.Invalidate();
            ReapplyEditableNames();
        }

        /// <summary>
        /// Applies the pending checkbox states as native list item state, so the
        /// drawn checkbox matches the exclusion set.
        /// </summary>
        private void SyncNativeChecks()
        {
            if (_checkSyncIndices.Count == 0)
            {
                return;
            }

            // Duplicates are dropped because the same row can be queued by several clicks before
            // the sync runs; the queue is cleared even outside the translate mode so stale indices
            // never carry over.
            var indices = _checkSyncIndices.Distinct().ToList();
            _checkSyncIndices.Clear();
            if (!IsTranslateMode)
            {
                return;
            }

            _translateChecksLoading = true;
            try
            {
                foreach (var index in indices)
                {
                    // Indices were captured earlier and the list can have changed since;
                    // out-of-range ones are skipped.
                    if (index < 0 || index >= assetListView.Items.Count)
                    {
                        continue;
                    }

                    var item = this.assetListView.Items[index];
                    var desired = !IsExcludedPath(item.Tag?.ToString());
                    if (item.Checked != desired)
                    {
                        item.Checked = desired;
                    }

                    // The mask selects the state-image bits and the value puts the image index in
                    // them: index 2 draws a checked box, 1 an unchecked one. Written here after
                    // the click message so the native state is not overwritten by the list's own
                    // toggle.
                    Prinotix.Forms.NativeMethods.SetItemState(this.assetListView.Handle, index, 0xF000,
                        (desired ? 2 : 1) << 12);
                }
            }
            finally
            {
                _translateChecksLoading = false;
            }

            assetListView.Invalidate();
        }

        #endregion

        #region Exclusion and manual edits

        /// <summary>True for both bulk modes because they share the plumbing
        /// (virtual retrieval, cell editing).</summary>
        private bool IsEditableMode => IsTranslateMode || IsAiNameMode;

        private bool IsExcludedPath(string path)
        {
            path = path ?? string.Empty;
            return IsTranslateMode ? _translateExcluded.Contains(path) : _aiExcluded.Contains(path);
        }

        private bool IsEditedPath(string path)
        {
            if (path == null) return false;
            return IsTranslateMode ? _translation.IsEdited(path) : _aiManual.ContainsKey(path);
        }

        private void ResetManualEdit(string path)
        {
            if (path == null) return;
            if (IsTranslateMode)
            {
                _translation.ResetManual(path);
            }
            else
            {
                _aiManual.Remove(path);
            }
        }

        /// <summary>Redraws every editable name: translation or AI suggestion.</summary>
        private void ReapplyEditableNames()
        {
            if (IsTranslateMode) ApplyTranslateModeNames();
            else if (IsAiNameMode) ApplyAiNames();
        }

        #endregion

        #region Settings

        private void LoadTranslateSettings(ITranslationProvider provider)
        {
            var settings = Settings.Default;

            var from = string.IsNullOrWhiteSpace(settings.TranslateFrom)
                ? provider.DefaultFromFlores
                : settings.TranslateFrom;
            // With no saved target, English is the default unless the source is English itself;
            // then null falls back to the first entry.
            var to = string.IsNullOrWhiteSpace(settings.TranslateTo)
                ? (string.Equals(from, EnglishFlores, StringComparison.OrdinalIgnoreCase)
                    ? null
                    : EnglishFlores)
                : settings.TranslateTo;

            SelectLanguage(comboTranslateFrom, from, 0);
            // Targets depend on the source, so the source must be selected and the target list
            // rebuilt before the target can be chosen.
            RefillTargets(SelectedFlores(comboTranslateFrom));
            SelectLanguage(comboTranslateTo, to, 0);

            checkTranslateKeepNumbers.Checked = settings.TranslateKeepNumbers;
            checkTranslateKeepRenderer.Checked = settings.TranslateKeepRenderer;
            checkTranslateSplitCamel.Checked = settings.TranslateSplitCamel;
            // Clamped because the saved index may lie outside the current list of case options.
            comboTranslateCase.SelectedIndex = Math.Max(0, Math.Min(comboTranslateCase.Items.Count - 1, settings.TranslateCase));
        }

        private void SaveTranslateSettings()
        {
            if (!_translateAvailable) return;

            var settings = Settings.Default;
            settings.TranslateFrom = SelectedFlores(comboTranslateFrom) ?? string.Empty;
            settings.TranslateTo = SelectedFlores(comboTranslateTo) ?? string.Empty;
            settings.TranslateKeepNumbers = checkTranslateKeepNumbers.Checked;
            settings.TranslateKeepRenderer = checkTranslateKeepRenderer.Checked;
            settings.TranslateSplitCamel = checkTranslateSplitCamel.Checked;
            // SelectedIndex is -1 with nothing selected; stored as 0.
            settings.TranslateCase = Math.Max(0, comboTranslateCase.SelectedIndex);
            settings.Save();
        }

        /// <summary>Back to the state of a fresh install, without restarting.</summary>
        private void ResetTranslateSettings()
        {
            // Ignored while a translation or download runs, so the languages are not changed under
            // it.
            if (_translateCts != null) return;

            var settings = Settings.Default;
            settings.TranslateFrom = string.Empty;
            settings.TranslateTo = string.Empty;
            settings.TranslateKeepNumbers = true;
            settings.TranslateKeepRenderer = true;
            settings.TranslateSplitCamel = true;
            settings.TranslateCase = 0;

            _translateUiLoading = true;
            LoadTranslateSettings(TranslationProvider);
            _translateUiLoading = false;

            UpdateTranslateRoute();
            UpdateNewFileName();
        }

        private static void SelectLanguage(ComboBox combo, string flores, int fallbackIndex)
        {
            for (var i = 0; i < combo.Items.Count; i++)
            {
                if (combo.Items[i] is TranslationLanguage language &&
                    string.Equals(language.Flores, flores, StringComparison.OrdinalIgnoreCase))
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }

            if (combo.Items.Count > 0)
            {
                combo.SelectedIndex = Math.Max(0, Math.Min(combo.Items.Count - 1, fallbackIndex));
            }
        }

        private static string SelectedFlores(ComboBox combo)
        {
            return (combo.SelectedItem as TranslationLanguage)?.Flores;
        }

        private void SwapLanguages()
        {
            // Ignored while a translation or download runs.
            if (_translateCts != null) return;
            var from = SelectedFlores(comboTranslateFrom);
            var to = SelectedFlores(comboTranslateTo);
            // The old source index is the fallback, so a target that is missing from the source
            // list leaves the source unchanged.
            SelectLanguage(comboTranslateFrom, to, comboTranslateFrom.SelectedIndex);
            SelectLanguage(comboTranslateTo, from, 0);
        }

        /// <summary>Fills "To" with exactly the targets the chosen source can reach.</summary>
        private void RefillTargets(string fromFlores)
        {
            var provider = TranslationProvider;
            if (provider == null || comboTranslateTo == null) return;

            // Clearing the items drops the selection, so the previous target is read first and
            // restored when the new source still reaches it.
            var previous = SelectedFlores(comboTranslateTo);
            comboTranslateTo.Items.Clear();
            foreach (var language in provider.TargetsFor(fromFlores))
            {
                comboTranslateTo.Items.Add(language);
            }
            SelectLanguage(comboTranslateTo, previous, 0);
        }

        private void UpdateTranslateRoute()
        {
            if (labelTranslateRoute == null || TranslationProvider == null) return;

            var from = SelectedFlores(comboTranslateFrom);
            var to = SelectedFlores(comboTranslateTo);
            // A missing or identical pair has no route; the download button is hidden so no model
            // is fetched for it.
            if (from == null || to == null || string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            {
                labelTranslateRoute.Text = Resources.Renamer_TranslateSameLanguage;
                toolTip1.SetToolTip(labelTranslateRoute, string.Empty);
                buttonTranslateDownload.Visible = false;
                return;
            }

            var route = TranslationProvider.DescribeRoute(from, to);
            var missing = route.Status == TranslationRouteStatus.NotInstalled;
            labelTranslateRoute.Text = route.Text;
            toolTip1.SetToolTip(labelTranslateRoute,
                !string.IsNullOrEmpty(route.Tip) ? route.Tip : route.Text ?? string.Empty);

            buttonTranslateDownload.Visible = missing;
            toolTip1.SetToolTip(buttonTranslateDownload, missing ? route.Tip : string.Empty);

            if (IsTranslateMode &&
                (route.Status == TranslationRouteStatus.Good || route.Status == TranslationRouteStatus.Review))
            {
                // Load the model in the background, so a click on "Translate names"
                // starts sooner.
                TranslationProvider.Preload(from, to);
            }
        }

        #endregion

        #region Commands

        private async Task RunTranslationAsync()
        {
            var provider = TranslationProvider;
            // A non-null token source means a run or download is in progress; a second one is
            // refused.
            if (provider == null || _translateCts != null) return;

            var from = SelectedFlores(comboTranslateFrom);
            var to = SelectedFlores(comboTranslateTo);
            if (from == null || to == null || string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            {
                labelMessage.Text = Resources.Renamer_TranslateSameLanguage;
                return;
            }

            var route = provider.DescribeRoute(from, to);
            if (route.Status == TranslationRouteStatus.NoRoute)
            {
                labelMessage.Text = Resources.Renamer_TranslateNoRoute;
                return;
            }

            if (route.Status == TranslationRouteStatus.NotInstalled)
            {
                var ask = string.Format(Resources.Renamer_TranslateDownloadAsk, route.LanguageName, route.DownloadMb);
                if (MessageBox.Show(this, ask, Resources.Renamer_TabTranslate, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    != DialogResult.Yes)
                {
                    return;
                }

                // A failed or cancelled download ends the run without a message here, as the
                // download reports its own result.
                if (!await DownloadTranslationModelAsync())
                {
                    return;
                }
            }

            // An open cell edit is closed first so its text is not lost or mixed with incoming
            // translations.
            CancelCellEdit();

            // Checked items only.
            var paths = assetListView.GetAllItems(true)
                .Select(item => item.Tag?.ToString() ?? string.Empty)
                .Where(path => !_translateExcluded.Contains(path))
                .ToList();
            if (paths.Count == 0)
            {
                labelMessage.Text = Resources.Renamer_TranslateNothingChecked;
                return;
            }

            var stems = new List<string>(paths.Count);
            foreach (var path in paths)
            {
                // Only the stem is translated; directory and extension are split off here and
                // reattached later by the names logic.
                TranslationNames.Split(path, NamesHaveExtension, NamesHaveDirectory, out _, out var stem, out _);
                stems.Add(stem);
            }

            var options = new NameProtectionOptions
            {
                ProtectNumbers = checkTranslateKeepNumbers.Checked,
                ProtectRenderers = checkTranslateKeepRenderer.Checked,
                SplitCamelCase = checkTranslateSplitCamel.Checked,
                RendererFormats = _rendererFormats
            };

            _translateCts = new System.Threading.CancellationTokenSource();
            var token = _translateCts.Token;
            SetTranslateBusy(true);
            labelMessage.Text = string.Empty;

            var display = new IncrementalDisplay();
            var unflushed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var resetEdits = 0;

            // Partial results cross into the UI thread and are shown in batches.
            bool finished = false;

            Action<IReadOnlyList<KeyValuePair<int, string>>> partial = ready =>
            {
                if (!this.IsHandleCreated || this.IsDisposed) return;
                BeginInvoke((MethodInvoker)(() =>
                {
                    // Batches can still arrive through BeginInvoke after the run ended; the
                    // finished flag keeps them from overwriting the final result.
                    if (finished || this.IsDisposed) return;
                    foreach (var item in ready) unflushed[paths[item.Key]] = item.Value;
                    // Results collect in unflushed until the display decides a batch is worth
                    // showing, so the list is not redrawn for every single name.
                    if (!display.Add(ready.Count)) return;

                    // Counts manual edits that a merged translation replaced; the sum is shown in
                    // the final message.
                    resetEdits += _translation.MergeTranslations(unflushed, _translateExcluded);
                    unflushed.Clear();
                    if (IsTranslateMode) ApplyTranslateModeNames();
                }));
            };

            NameTranslationReport report;
            try
            {
                // The translation runs off the UI thread; the token also cancels the task before
                // it starts.
                report = await Task.Run(() => NameTranslationService.Translate(
                    stems, options, batch => provider.TranslateBatch(batch, from, to),
                    (done, total) => ReportTranslateProgress(done, total), token, partial), token);
            }
            catch (OperationCanceledException)
            {
                report = null;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "Translate failed");
                labelMessage.Text = ex.Message;
                report = null;
            }
            finally
            {
                // Set before anything else so queued partial batches stop applying, and the token
                // source is cleared so Translate, Swap, Reset and Download are allowed again.
                finished = true;
                _translateCts.Dispose();
                _translateCts = null;
                SetTranslateBusy(false);
            }

            // A null report means cancellation or an exception already handled above, or the form
            // closed meanwhile.
            if (report == null || this.IsDisposed) return;
            if (report.Cancelled)
            {
                labelMessage.Text = Resources.Renamer_TranslateCancelled;
                return;
            }
            if (report.Error != null)
            {
                labelMessage.Text = TranslateErrorText(report.Error);
                return;
            }

            var translations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < paths.Count; i++)
            {
                TranslationNames.Split(paths[i], NamesHaveExtension, NamesHaveDirectory,
                    out var directory, out var stem, out var extension);
                var combined = report.Names[i];
                // Only names that actually changed are recorded, so the done message counts real
                // translations against all checked paths.
                if (!string.Equals(combined, stem, StringComparison.Ordinal))
                {
                    translations[paths[i]] = combined;
                }
            }

            resetEdits += _translation.ApplyTranslations(translations, _translateExcluded);
            // The user may have left the mode while the run was going; the results are stored but
            // not drawn.
            if (!IsTranslateMode) return;

            ApplyTranslateModeNames();
            var message = string.Format(Resources.Renamer_TranslateDone, translations.Count, paths.Count, resetEdits);
            labelMessage.Text = message + " " + Resources.Renamer_TranslateEditHint;
        }

        /// <summary>Downloads the model for the chosen language pair when it is
        /// not installed yet.</summary>
        private async Task<bool> DownloadTranslationModelAsync()
        {
            var provider = TranslationProvider;
            // Shares the token source with translation, so download and translation never run
            // together.
            if (provider == null || _translateCts != null) return false;

            var from = SelectedFlores(comboTranslateFrom);
            var to = SelectedFlores(comboTranslateTo);
            // The status is checked again because the button or prompt may be out of date; the
            // route label is refreshed instead.
            if (from == null || to == null ||
                provider.DescribeRoute(from, to).Status != TranslationRouteStatus.NotInstalled)
            {
                UpdateTranslateRoute();
                return false;
            }

            return await RunModelDownloadAsync(
                cts => _translateCts = cts,
                SetTranslateBusy,
                progressTranslate,
                Resources.Renamer_TranslateDownloading,
                Resources.Renamer_TranslateDownloadFailed,
                Resources.Renamer_TranslateDownloaded,
                "Translate model download failed",
                (progress, token) => provider.DownloadModelAsync(from, to, progress, token),
                UpdateTranslateRoute);
        }

        #endregion
    }
}
