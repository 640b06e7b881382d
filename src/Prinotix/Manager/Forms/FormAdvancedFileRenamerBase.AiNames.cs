/*
 * Drives AI-assisted renaming in the renamer form. It loads, saves and resets the AI naming
 * options, and GenerateAiNamesAsync collects the eligible paths, downloading a model first if
 * needed. Suggestions are then produced on a worker thread, either through a NameSuggestionService
 * or folder by folder in SuggestFolderNames. Each chunk is merged by StoreAiResults into a
 * per-source dictionary, and ApplyAiNames composes the displayed new names from those results,
 * manual edits and excluded paths. _aiCts doubles as the busy marker shared by generation and
 * model download; while it is non-null, a new generation and both resets return early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using P = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Forms
{
    using ProgressBar = Prinotix.Forms.ProgressBar;
    using Settings = Prinotix.Manager.Forms.Properties.Settings;

    public abstract partial class FormAdvancedFileRenamerBase : MetroForm
    {
        public ITranslationProvider TranslationProvider { get; set; }

        /// <summary>
        /// Defaults to true. Overrides change how ApplyAiNames and IsAiEligible split a path into
        /// directory, body and extension.
        /// </summary>
        protected virtual bool NamesHaveExtension
        {
            get { return true; }
        }
        /// <summary>
        /// Follows NamesHaveExtension unless overridden, so a subclass that turns off extensions
        /// also turns off directory splitting by default.
        /// </summary>
        protected virtual bool NamesHaveDirectory
        {
            get { return NamesHaveExtension; }
        }

        private bool IsTranslateMode
        {
            get { return _translateAvailable && ReferenceEquals(tabsMode.SelectedTab, tabPageTranslate); }
        }
        /// <summary>Раскладывает загруженные значения по контролам вкладки AI Folder.</summary>
        private void ApplyFolderAiValues()
        {
            // FolderAiValue supplies the stored value or the fallback (3 here), and FitToRange
            // adapts it before assignment, because NumericUpDown.Value throws outside
            // Minimum..Maximum.
            numericFolderMaxCategories.Value = FitToRange(numericFolderMaxCategories, FolderAiValue("AiMaxCategories", 3));
            // With nothing stored, the sample size falls back to PreviewCandidateCount.
            numericFolderSampleSize.Value = FitToRange(numericFolderSampleSize, FolderAiValue("AiSampleSize", PreviewCandidateCount));
            numericFolderMinShare.Value = FitToRange(numericFolderMinShare, FolderAiValue("AiMinShare", 20));
            // A stored index outside the combo's items, e.g. -1 or 7 with five items, falls back
            // to 0 instead of throwing on SelectedIndex.
            int caseIndex = FolderAiValue("AiCase", 0);
            comboFolderCase.SelectedIndex = caseIndex >= 0 && caseIndex < comboFolderCase.Items.Count ? caseIndex : 0;
        }
        /// <summary>Для единственной выделенной строки показывает детали предложенного имени.</summary>
        private void ShowFolderAiDetails()
        {
            // Details appear only for exactly one selected row; with none or several, the label
            // keeps its current text.
            if (!IsAiNameMode || assetListView.SelectedIndices.Count != 1)
            {
                return;
            }
            ListViewItem row = assetListView.GetSelectedItem();
            // The row tag holds the path. A missing row or tag becomes an empty string, which
            // finds no stored result.
            string path = row?.Tag?.ToString() ?? string.Empty;
            NameSuggestionResult result;
            // The label changes only when a stored suggestion carries details; otherwise the
            // previous message stays.
            if (_aiResults.TryGetValue(path, out result) && result.Suggestion?.Details != null)
            {
                labelMessage.Text = result.Suggestion.Details;
            }
        }
        private void LoadAiNameSettingsCore()
        {
            Settings settings = Settings.Default;
            // The flag stays raised while the controls are assigned, and the finally block clears
            // it even if an assignment throws.
            _aiChecksLoading = true;
            try
            {
                checkAiStyle.Checked = settings.AiNameStyle;
                checkAiColor.Checked = settings.AiNameColor;
                checkAiMaterial.Checked = settings.AiNameMaterial;
                // Clamps the stored case into 0..Count-1. For example, a stored 9 with five items
                // selects 4, and a negative value selects 0.
                comboAiCase.SelectedIndex = Math.Max(0, Math.Min(comboAiCase.Items.Count - 1, settings.AiNameCase));
                checkAiSmart.Checked = settings.AiNameSmart;
                // A stored integer that is not a defined NameSourceKind falls back to Clip.
                SelectAiSource(Enum.IsDefined(typeof(NameSourceKind), settings.AiNameSource)
                    ? (NameSourceKind)settings.AiNameSource
                    : NameSourceKind.Clip);
                UpdateAiSourceControls();
                // A blank or whitespace mask is replaced by DefaultAiMask.
                _aiMask = string.IsNullOrWhiteSpace(settings.AiNameMask) ? DefaultAiMask : settings.AiNameMask;
                // When the AI tab shares the mask text box, the loaded mask is shown there, with
                // _maskSwapping raised only around that assignment.
                if (_maskGroupsOnAiTab)
                {
                    _maskSwapping = true;
                    textBoxFileMask.Text = _aiMask;
                    _maskSwapping = false;
                }
            }
            finally
            {
                _aiChecksLoading = false;
            }
        }
        private void SaveAiNameSettings()
        {
            // In folder AI mode, nothing is written to Settings by this method.
            if (!IsFolderAiMode)
            {
                SaveAiNameSettingsCore();
            }
        }
        private void SaveAiNameSettingsCore()
        {
            // Nothing is persisted when AI naming is unavailable.
            if (!_aiNameAvailable)
            {
                return;
            }
            Settings settings = Settings.Default;
            settings.AiNameStyle = checkAiStyle.Checked;
            settings.AiNameColor = checkAiColor.Checked;
            settings.AiNameMaterial = checkAiMaterial.Checked;
            // A combo with no selection (-1) is stored as 0.
            settings.AiNameCase = Math.Max(0, comboAiCase.SelectedIndex);
            settings.AiNameSmart = checkAiSmart.Checked;
            settings.AiNameSource = (int)SelectedAiSource();
            // Takes the mask from the shared text box while it shows the AI mask, and otherwise
            // from the cached _aiMask.
            settings.AiNameMask = _maskGroupsOnAiTab ? textBoxFileMask.Text : _aiMask;
            settings.Save();
        }
        private void ResetAiNameSettings()
        {
            if (!IsFolderAiMode)
            {
                ResetAiNameSettingsCore();
                return;
            }
            // Ignored while a generation or model download is running.
            if (_aiCts != null)
            {
                return;
            }
            // A fresh ordinal-keyed dictionary discards the folder values. Defaults are then
            // loaded and the names recomposed.
            _folderAiValues = new Dictionary<string, string>(StringComparer.Ordinal);
            LoadFolderAiDefaults();
            ApplyAiNames();
        }
        private void ResetAiNameSettingsCore()
        {
            if (_aiCts != null)
            {
                return;
            }
            Settings settings = Settings.Default;
            // Defaults: all three parts, case index 4, smart filtering off, the Clip source and
            // the default mask. They are pushed back into the controls by LoadAiNameSettings and
            // the names are recomposed.
            settings.AiNameStyle = true;
            settings.AiNameColor = true;
            settings.AiNameMaterial = true;
            settings.AiNameCase = 4;
            settings.AiNameSmart = false;
            settings.AiNameSource = (int)NameSourceKind.Clip;
            settings.AiNameMask = DefaultAiMask;
            LoadAiNameSettings();
            ApplyAiNames();
        }
        /// <summary>Состав только из ИИ (объект всегда включён).</summary>
        private AiNameParts SelectedAiParts()
        {
            // Object is always present, and the checked boxes add flags. For example, Style and
            // Material checked give Object|Style|Material.
            AiNameParts parts = AiNameParts.Object;
            if (checkAiStyle.Checked)
            {
                parts |= AiNameParts.Style;
            }
            if (checkAiColor.Checked)
            {
                parts |= AiNameParts.Color;
            }
            if (checkAiMaterial.Checked)
            {
                parts |= AiNameParts.Material;
            }
            return parts;
        }
        private async Task GenerateAiNamesAsync()
        {
            IAiNameProvider provider = AiNameProvider;
            IFolderNameProvider folderProvider = FolderNameProvider;
            // Runs only when at least one provider exists and no other run holds _aiCts.
            if ((provider == null && folderProvider == null) || _aiCts != null)
            {
                return;
            }
            // Только выделенные (а без выделения, как у Apply, — все).
            List<string> paths = assetListView.GetAllItems(true)
                .Where(IsAiEligible)
                .Select(it => it.Tag?.ToString() ?? string.Empty)
                .ToList();
            // No eligible path: if non-excluded rows exist and smart mode is on, none of them had
            // a meaningless name; otherwise nothing was selected.
            if (paths.Count == 0)
            {
                if (assetListView.GetAllItems(true).Any(it => !_aiExcluded.Contains(it.Tag?.ToString() ?? string.Empty)) && checkAiSmart.Checked)
                {
                    labelMessage.Text = P.Renamer_AiNameNothingMeaningless;
                }
                else
                {
                    labelMessage.Text = P.Renamer_AiNameNothingChecked;
                }
                return;
            }
            NameSourceKind source = SelectedAiSource();
            // Only the image path (no folder provider, so provider is non-null here) checks the
            // model. A declined or failed download stops generation.
            if (folderProvider == null && !provider.IsSourceInstalled(source)
                && !await DownloadAiSourceAsync(provider, source))
            {
                return;
            }
            // The service resolves each path to its FileDataId, or 0 when the path has no rename
            // item.
            NameSuggestionService service = folderProvider == null
                ? provider.CreateService(path => GetRenameItem(path)?.FileDataId ?? 0, source)
                : null;
            // Folder options are read on the UI thread before the work moves to Task.Run.
            FolderNameOptions folderOptions = folderProvider != null ? ReadFolderNameOptions() : null;
            // Setting _aiCts marks the form busy until the finally block clears it.
            _aiCts = new CancellationTokenSource();
            CancellationToken token = _aiCts.Token;
            SetAiNameBusy(true);
            // One progress step per path, so the maximum equals the path count.
            AiProgressBar.Maximum = paths.Count;
            labelMessage.Text = string.Empty;
            // Progress<T> created here posts callbacks to the UI thread. The IsDisposed guard
            // covers a form closed mid-run, and the value is clamped to Maximum.
            var progress = new Progress<int>(done =>
            {
                if (IsDisposed)
                {
                    return;
                }
                AiProgressBar.Value = Math.Min(done, AiProgressBar.Maximum);
                labelMessage.Text = string.Format(P.Renamer_AiNameProgress, done, paths.Count);
            });
            // Florence sources keep their own dictionary, so switching source does not overwrite
            // the other source's results.
            Dictionary<string, NameSuggestionResult> store = source.IsFlorence() ? _florenceResults : _aiResults;
            // Результаты ИИ показываются по ходу: чанки складываются всегда, а список строк
            // обновляется, только когда это разрешит IncrementalDisplay.
            var display = new IncrementalDisplay();
            // Once the run ends, chunks still queued by Post are ignored; the full result list is
            // stored afterwards instead.
            bool closed = false;
            var partial = new Progress<IReadOnlyList<NameSuggestionResult>>(chunk =>
            {
                if (closed || IsDisposed)
                {
                    return;
                }
                StoreAiResults(store, chunk);
                // Every chunk is stored, but names are recomposed only when display.Add allows it
                // and the AI name mode is active.
                if (display.Add(chunk.Count) && IsAiNameMode)
                {
                    ApplyAiNames();
                }
            });
            IReadOnlyList<NameSuggestionResult> results = null;
            bool cancelled = false;
            try
            {
                // The token is also passed to Task.Run, so a cancellation before the delegate
                // starts cancels the task.
                results = await Task.Run(() => folderProvider != null
                    ? SuggestFolderNames(folderProvider, folderOptions, paths, progress, token, partial)
                    : service.Suggest(paths, progress, token, partial), token);
                // Cancellation that arrives after the worker returned still counts as cancelled,
                // and those results are discarded.
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                cancelled = true;
            }
            catch (Exception exception)
            {
                // Other failures are logged and shown. results stays null, so the method returns
                // before the summary.
                Proxy.Logging.Instance.Error(exception, "AI Name failed", null);
                labelMessage.Text = exception.Message;
            }
            finally
            {
                // Runs on every outcome: later chunks are ignored and _aiCts is disposed and
                // cleared, which ends the busy state.
                closed = true;
                _aiCts.Dispose();
                _aiCts = null;
            }
            // If the form closed during the await, no control is touched.
            if (IsDisposed)
            {
                return;
            }
            SetAiNameBusy(false);
            if (cancelled)
            {
                // On cancel, chunks already stored but not yet displayed are shown before the
                // cancel message.
                if (display.HasPending && IsAiNameMode)
                {
                    ApplyAiNames();
                }
                labelMessage.Text = P.Renamer_TranslateCancelled;
                return;
            }
            if (results == null)
            {
                return;
            }
            // Результат точно сверху: partial мог прийти через Post, гонку надо закрыть.
            StoreAiResults(store, results);
            // Success means a suggestion exists, and failures are the rest. For example, 10
            // results with 7 suggestions report 7 of 10 done and 3 failed.
            int succeeded = results.Count(result => result.Suggestion != null);
            int withoutPreview = results.Count(result => result.Status == SuggestionStatus.OkWithoutPreview);
            int failed = results.Count - succeeded;
            string message = string.Format(P.Renamer_AiNameDone, succeeded, results.Count);
            if (withoutPreview > 0)
            {
                message += " " + string.Format(P.Renamer_AiNameNoPreview, withoutPreview);
            }
            if (failed > 0)
            {
                // Folder mode reports its failures with the no-categories text.
                message += " " + string.Format(folderProvider != null
                    ? P.Renamer_FolderAiNoCategories : P.Renamer_AiNameFailed, failed);
            }
            // For Florence sources, zero successes plus any Failed status replace the whole
            // summary with the no-service text.
            if (source.IsFlorence() && succeeded == 0
                && results.Any(result => result.Status == SuggestionStatus.Failed))
            {
                message = P.Renamer_AiSourceNoService;
            }
            // If the user left the AI name mode, neither the list nor the label is changed.
            if (IsAiNameMode)
            {
                ApplyAiNames();
                labelMessage.Text = message;
            }
        }
        /// <summary>
        /// Runs on the worker thread, one folder at a time, producing one result per path in order.
        /// A null or empty name leaves NoPreview. A thrown exception other than cancellation is
        /// logged and marked Failed, so one bad folder does not stop the batch. After each path, it
        /// reports the count done and a one-item chunk.
        /// </summary>
        private static IReadOnlyList<NameSuggestionResult> SuggestFolderNames(
            IFolderNameProvider provider, FolderNameOptions options, IReadOnlyList<string> paths,
            IProgress<int> progress, CancellationToken token, IProgress<IReadOnlyList<NameSuggestionResult>> partial)
        {
            var results = new List<NameSuggestionResult>(paths.Count);
            foreach (string path in paths)
            {
                // Cancellation is checked before each folder, so a cancel stops the loop and
                // discards the list built so far.
                token.ThrowIfCancellationRequested();
                var result = new NameSuggestionResult { Path = path, Status = SuggestionStatus.NoPreview };
                try
                {
                    FolderNameResult name = provider.SuggestName(path, options, token);
                    if (name != null && !string.IsNullOrEmpty(name.Name))
                    {
                        result.Status = SuggestionStatus.Ok;
                        result.Suggestion = new NameSuggestion { Reason = "folder-categories", Object = name.Name, Details = name.Details };
                    }
                }
                catch (Exception exception) when (!(exception is OperationCanceledException))
                {
                    Proxy.Logging.Instance.Error(exception, "AI Name for folder failed: " + path, null);
                    result.Status = SuggestionStatus.Failed;
                }
                results.Add(result);
                if (progress != null)
                {
                    progress.Report(results.Count);
                }
                if (partial != null)
                {
                    partial.Report(new[] { result });
                }
            }
            // Also checked after the last folder, so a late cancel still throws instead of
            // returning results.
            token.ThrowIfCancellationRequested();
            return results;
        }
        /// <summary>
        /// Складывает результаты ИИ в вид текущего источника; ручная правка считается устаревшей.
        /// </summary>
        private void StoreAiResults(Dictionary<string, NameSuggestionResult> store,
            IEnumerable<NameSuggestionResult> results)
        {
            // A result with a suggestion replaces the stored one. A result without one removes the
            // old entry, so no stale name survives.
            foreach (NameSuggestionResult result in results)
            {
                if (result.Suggestion != null)
                {
                    store[result.Path] = result;
                }
                else
                {
                    store.Remove(result.Path);
                }
                // Any manual name for the path is dropped, even for failed results, so the new
                // result takes over.
                _aiManual.Remove(result.Path);
            }
        }
        /// <summary>
        /// The first row whose path matches case-insensitively receives the image. With no matching
        /// row, the image is disposed here.
        /// </summary>
        private void ApplyFolderPreview(string path, Image preview)
        {
            foreach (ListItemBase item in assetListView.GetAllItems(true))
            {
                if (!string.Equals(item.Tag?.ToString(), path, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                item.SetExternalThumbnail(preview);
                assetListView.Invalidate();
                return;
            }
            preview.Dispose();
        }
        /// <summary>
        /// Качает модель источника. askConsent: перед скачиванием спросить согласие.
        /// </summary>
        private async Task<bool> DownloadAiSourceAsync(IAiNameProvider provider, NameSourceKind source, bool askConsent = true)
        {
            // The dialog states the download size in megabytes, and any answer other than Yes
            // returns false without downloading.
            if (askConsent)
            {
                string question = string.Format(P.Renamer_AiSourceDownloadAsk, provider.SourceDownloadMegabytes(source));
                if (MessageBox.Show(this, question, P.Renamer_TabAiName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return false;
                }
            }
            // The download publishes its token source in _aiCts, so it blocks generation and
            // resets just as a generation run does. UpdateAiSourceTexts runs afterwards.
            return await RunModelDownloadAsync(
                cts => _aiCts = cts,
                SetAiNameBusy,
                progressAi,
                P.Renamer_AiSourceDownloading,
                P.Renamer_AiSourceDownloadFailed,
                P.Renamer_AiSourceDownloaded,
                "AI Name source download failed",
                (progress, token) => provider.DownloadSourceAsync(source, progress, token),
                UpdateAiSourceTexts);
        }
        /// <summary>
        /// Скачивание модели с прогрессом в прогресс-строке.
        /// </summary>
        private async Task<bool> RunModelDownloadAsync(
            Action<CancellationTokenSource> setCts, Action<bool> setBusy, ProgressBar bar,
            string downloadingFormat, string failedFormat, string downloadedText, string logTitle,
            Func<IProgress<int>, CancellationToken, Task<string>> download,
            Action afterwards)
        {
            var cts = new CancellationTokenSource();
            // The caller receives the token source now, and setCts(null) clears it in finally
            // after disposal.
            setCts(cts);
            CancellationToken token = cts.Token;
            setBusy(true);
            // Progress is a percentage; reported values are clamped, e.g. 130 shows 100 and -5
            // shows 0.
            bar.Maximum = 100;
            labelMessage.Text = string.Format(downloadingFormat, 0);
            var progress = new Progress<int>(percent =>
            {
                if (IsDisposed)
                {
                    return;
                }
                bar.Value = Math.Max(0, Math.Min(100, percent));
                labelMessage.Text = string.Format(downloadingFormat, percent);
            });
            string error = null;
            bool cancelled = false;
            try
            {
                // The download returns an error text, and null means success.
                error = await download(progress, token);
            }
            catch (OperationCanceledException)
            {
                cancelled = true;
            }
            catch (Exception exception)
            {
                Proxy.Logging.Instance.Error(exception, logTitle, null);
                error = exception.Message;
            }
            finally
            {
                cts.Dispose();
                setCts(null);
            }
            if (IsDisposed)
            {
                // A closed form yields false without touching controls.
                return false;
            }
            setBusy(false);
            // Runs after success, failure and cancellation alike.
            afterwards();
            if (cancelled)
            {
                labelMessage.Text = P.Renamer_TranslateCancelled;
            }
            else if (error != null)
            {
                labelMessage.Text = string.Format(failedFormat, error);
            }
            else
            {
                labelMessage.Text = downloadedText;
            }
            // True only when the download neither was cancelled nor produced an error.
            return !cancelled && error == null;
        }
        /// <summary>
        /// The case panel and progress panel swap visibility, and the progress value is reset to 0
        /// in both directions.
        /// </summary>
        private void SetAiNameBusy(bool busy)
        {
            AiGenerateButton.Enabled = !busy;
            radioAiClip.Enabled = radioAiFlorenceFull.Enabled = radioAiFlorenceShort.Enabled = !busy;
            buttonFlorenceDownload.Enabled = !busy;
            SetApplyEnabled(!busy);
            AiCasePanel.Visible = !busy;
            AiProgressPanel.Visible = busy;
            AiProgressBar.Value = 0;
            // The folder numeric inputs are toggled only in folder AI mode.
            if (IsFolderAiMode)
            {
                numericFolderMaxCategories.Enabled = !busy;
                numericFolderSampleSize.Enabled = !busy;
                numericFolderMinShare.Enabled = !busy;
            }
        }
        /// <summary>
        /// Собирает новое имя из ИИ-деталей выбранных композиций для каждой выделенной
        /// строки. Прочие строки (не выделенные, мусорные, без распознавания) не трогаются.
        /// </summary>
        private void ApplyAiNames()
        {
            AiNameParts parts = SelectedAiParts();
            NameSourceKind source = SelectedAiSource();
            Dictionary<string, NameSuggestionResult> store = source.IsFlorence() ? _florenceResults : _aiResults;
            // Each row starts from its current text and base item. Index positions in result,
            // items and fromAi stay aligned with rows throughout.
            List<ListItemBase> rows = assetListView.GetAllItems(true).ToList();
            string[] result = new string[rows.Count];
            RenameItem[] items = new RenameItem[rows.Count];
            // Строки со своим именем (ручная правка/мусорные) — в состав не входят.
            bool[] fromAi = new bool[rows.Count];
            Stopwatch timer = Stopwatch.StartNew();
            for (int index = 0; index < rows.Count; index++)
            {
                string path = rows[index].Tag?.ToString() ?? string.Empty;
                // A path with no rename item gets a placeholder with zero ids and no renderer.
                RenameItem baseItem = GetRenameItem(path) ?? new RenameItem(path, 0, 0, null);
                result[index] = rows[index].Text;
                items[index] = baseItem;
                // Excluded rows keep their current text.
                if (!_aiExcluded.Contains(path))
                {
                    string manual;
                    // A manual name wins over any stored AI suggestion.
                    if (_aiManual.TryGetValue(path, out manual))
                    {
                        result[index] = manual;
                    }
                    else
                    {
                        NameSuggestionResult entry;
                        // An AI name needs an eligible row and a stored entry that has a
                        // suggestion.
                        if (IsAiEligible(rows[index]) && store.TryGetValue(path, out entry) && entry.Suggestion != null)
                        {
                            // Описание image captioning — одна фраза без тегов: вместо
                            // тегового сборщика берётся сама фраза (см. NameSuggestionService).
                            NameSuggestion suggestion = source.IsFlorence() && !string.IsNullOrEmpty(entry.Suggestion.Caption)
                                ? NameSuggestionService.CaptionSuggestion(entry.Suggestion.Caption, source)
                                : entry.Suggestion;
                            string directory;
                            string body;
                            string fileExtension;
                            // Keeps the directory and extension of the path and replaces only the
                            // body with the suggestion's name for the chosen parts.
                            TranslationNames.Split(path, NamesHaveExtension, NamesHaveDirectory, out directory, out body, out fileExtension);
                            // The composed path carries over the base item's FileDataId,
                            // MaxVersion and Renderer.
                            items[index] = new RenameItem(
                                TranslationNames.Compose(directory, suggestion.ToName(parts), fileExtension, IsIgnorePath),
                                baseItem.FileDataId, baseItem.MaxVersion, baseItem.Renderer);
                            fromAi[index] = true;
                        }
                    }
                }
            }
            long prepared = timer.ElapsedMilliseconds;
            try
            {
                // All items, AI and others, are passed so the output lines up with rows by index;
                // only entries marked fromAi are taken from it.
                string[] composed = NameComposer.Compute(items, ReadAiSettings(), CancellationToken.None);
                for (int index = 0; index < rows.Count; index++)
                {
                    if (fromAi[index])
                    {
                        result[index] = composed[index];
                    }
                }
            }
            catch (ArgumentException exception)
            {
                labelMessage.Text = exception.Message;
                labelMessage.ForeColor = Color.Red;
                return;
            }
            long composedAt = timer.ElapsedMilliseconds;
            ApplyNewNamesToListView(result);
            for (int index = 0; index < rows.Count; index++)
            {
                if (rows[index] != null)
                {
                    // ExistFile records whether the row received an AI name.
                    rows[index].ExistFile = fromAi[index];
                }
            }
            long listDone = timer.ElapsedMilliseconds;
            MarkEditedRows(rows);
            SyncEditIcons();
            // Logs cumulative timings as deltas. For example, marks at 5, 12, 30 and 33 ms log
            // prepare 5, compose +7, list +18 and marks +3.
            Proxy.Logging.Instance.Debug(string.Format(
                "[AiName] ApplyAiNames: {0} rows, prepare {1} ms, compose +{2} ms, list +{3} ms, marks +{4} ms, from {5}",
                rows.Count, prepared, composedAt - prepared, listDone - composedAt,
                timer.ElapsedMilliseconds - listDone, CallerChain()));
        }
        /// <summary>Цепочка вызывающих методов (до пяти) для отладочного лога.</summary>
        private static string CallerChain()
        {
            // Skipping two frames drops CallerChain and its direct caller, so the chain starts at
            // the code that called ApplyAiNames.
            StackFrame[] frames = new StackTrace(2, false).GetFrames();
            var callers = new List<string>();
            // Collects at most five callers and tolerates a null frame array.
            for (int index = 0; frames != null && index < frames.Length && callers.Count < 5; index++)
            {
                MethodBase method = frames[index].GetMethod();
                // A method without a known declaring type is written as "?".
                string typeName = method?.DeclaringType?.Name ?? "?";
                callers.Add(typeName + "." + method?.Name);
            }
            return string.Join(" <- ", callers);
        }
        /// <summary>
        /// Правка ячейки New Name строки ИИ: если введённый текст отличается от имени,
        /// собранного ИИ, он запоминается как ручное имя этой строки.
        /// </summary>
        private void CommitAiEdit(string path, ListViewItem item, string text)
        {
            // Removes the old override and recomposes first, so the typed text is compared with a
            // fresh AI name. For example, typing the composed name stores nothing, while different
            // text is kept. Blank text simply clears the override.
            _aiManual.Remove(path);
            ApplyAiNames();
            int newColumn = columnHeaderNewName.Index;
            string applied = item.SubItems[newColumn].Text;
            if (!string.IsNullOrWhiteSpace(text) && !string.Equals(text, applied, StringComparison.Ordinal))
            {
                _aiManual[path] = text;
                ApplyAiNames();
            }
        }
        /// <summary>
        /// The case comes from AiCaseCombo, with no selection (-1) read as 0. Extensions are always
        /// ignored in the mask.
        /// </summary>
        private RenameSettings ReadAiSettings()
        {
            return new RenameSettings
            {
                Mask = textBoxFileMask.Text,
                Case = (CaseMode)Math.Max(0, AiCaseCombo.SelectedIndex),
                CounterStart = (int)numericUpDownCounter.Value,
                CounterStep = (int)numericUpDownStep.Value,
                CounterDigits = (int)numericUpDownDigits.Value,
                IgnoreExtensions = true,
                IgnorePath = IsIgnorePath,
                ModelTokens = AllowModelTokens,
                RendererFormats = _rendererFormats
            };
        }
        private bool IsAiEligible(ListViewItem row)
        {
            string path = row.Tag?.ToString() ?? string.Empty;
            // Excluded paths are never eligible.
            if (_aiExcluded.Contains(path))
            {
                return false;
            }
            // Without smart mode, every non-excluded row is eligible.
            if (!checkAiSmart.Checked)
            {
                return true;
            }
            string body;
            string directory;
            string fileExtension;
            // With smart mode on, only rows whose name body NameMeaning reports as meaningless are
            // eligible.
            TranslationNames.Split(path, NamesHaveExtension, NamesHaveDirectory, out directory, out body, out fileExtension);
            return NameMeaning.IsMeaningless(body);
        }
    }
}
