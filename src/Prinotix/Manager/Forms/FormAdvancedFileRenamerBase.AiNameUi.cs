/*
 * Runs the AI Name tab of the renamer form, which proposes names either for files through an AI
 * name provider or for folders through a folder name provider, with the folder provider taking
 * precedence when both are set. InitAiNameUi runs once: it decides whether the tab exists,
 * localizes and fills its controls, loads settings and subscribes every handler. Switching tabs
 * then calls SetAiNameMode, which moves the mask groups, changes the list view and, in folder
 * mode, starts background thumbnail loading. Shared state includes the availability flag, the set
 * of excluded item paths, the stashed masks and the cancellation sources that CancelRunningWork
 * stops when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    public abstract partial class FormAdvancedFileRenamerBase : MetroForm
    {
        /// <summary>
        /// Null leaves the AI Name tab hidden unless a folder name provider is set.
        /// </summary>
        public IAiNameProvider AiNameProvider { get; set; }

        /// <summary>
        /// When set, the AI Name tab names folders instead of files.
        /// </summary>
        public IFolderNameProvider FolderNameProvider { get; set; }

        /// <summary>
        /// Folder mode is chosen purely by a folder provider being present, so setting one switches
        /// every accessor below to the folder-side control.
        /// </summary>
        private bool IsFolderAiMode => FolderNameProvider != null;
        /// <summary>
        /// These accessors let shared code drive whichever generate button, case combo, panels and
        /// progress bar belong to the active mode without branching at each call site.
        /// </summary>
        private Prinotix.Forms.Button AiGenerateButton => IsFolderAiMode ? buttonFolderGenerate : buttonAiGenerate;
        private ComboBoxEx AiCaseCombo => IsFolderAiMode ? comboFolderCase : comboAiCase;
        private System.Windows.Forms.Panel AiCasePanel => IsFolderAiMode ? panelFolderCase : panelAiCase;
        private System.Windows.Forms.Panel AiProgressPanel => IsFolderAiMode ? panelFolderProgress : panelAiProgress;
        private Prinotix.Forms.ProgressBar AiProgressBar => IsFolderAiMode ? progressFolder : progressAi;

        protected void LoadFolderAiSettings(IReadOnlyDictionary<string, string> values)
        {
            // A fresh ordinal dictionary is built, so later changes to the caller's dictionary
            // have no effect here and keys differing only in letter case stay distinct.
            _folderAiValues = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in values)
            {
                _folderAiValues[pair.Key] = pair.Value;
            }
            // Before InitAiNameUi has made the tab available, or in file mode, the controls are
            // left alone; the values stay stashed and LoadFolderAiDefaults applies them later.
            if (_aiNameAvailable && IsFolderAiMode)
            {
                ApplyFolderAiValues();
            }
        }

        protected IReadOnlyDictionary<string, string> SaveFolderAiSettings()
        {
            // While the folder controls are not live, the values loaded earlier are handed back
            // unchanged, so a load-save round trip keeps them.
            if (!_aiNameAvailable || !IsFolderAiMode)
            {
                return _folderAiValues;
            }
            // The keys match those read back through FolderAiValue; a case combo with no selection
            // (index -1) is stored as 0.
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["AiMaxCategories"] = numericFolderMaxCategories.Value.ToString(),
                ["AiSampleSize"] = numericFolderSampleSize.Value.ToString(),
                ["AiMinShare"] = numericFolderMinShare.Value.ToString(),
                ["AiCase"] = Math.Max(0, comboFolderCase.SelectedIndex).ToString()
            };
        }

        private FolderNameOptions ReadFolderNameOptions()
        {
            // The min-share box holds a percentage that is turned into a fraction, e.g. 25 becomes
            // 0.25; the decimal-to-int casts drop any fractional part of the two counts.
            return new FolderNameOptions((int)numericFolderMaxCategories.Value, (int)numericFolderSampleSize.Value, (double)numericFolderMinShare.Value / 100d, FolderAssetCategory);
        }

        /// <summary>
        /// Fills the folder thumbnails in the background from each listed folder's
        /// preview candidates.
        /// </summary>
        private async void LoadFolderPreviewsAsync()
        {
            // The provider is read once, so the whole loop uses the same provider even if the
            // property changes while it runs.
            var provider = FolderNameProvider;
            if (provider == null || _folderPreviewsStarted)
            {
                return;
            }
            // The flag is set before the first await, so a second call, whether during loading or
            // after it, returns at once.
            _folderPreviewsStarted = true;
            // Paths are captured on the UI thread before any await; items whose Tag is null or
            // turns into an empty string are skipped.
            var paths = assetListView.GetAllItems(true)
                .Select(item => item.Tag?.ToString() ?? string.Empty)
                .Where(path => path.Length > 0)
                .ToList();
            // CancelRunningWork cancels this source when the form closes, which ends the loop
            // through the cancellation catch below.
            _folderPreviewCts = new CancellationTokenSource();
            var token = _folderPreviewCts.Token;
            var strip = EnsurePreviewStrip();
            var category = FolderAssetCategory;
            try
            {
                foreach (var path in paths)
                {
                    token.ThrowIfCancellationRequested();
                    Image image = null;
                    try
                    {
                        var folder = path;
                        // The candidate lookup runs on the thread pool; because of
                        // ConfigureAwait(false) the loop may continue off the UI thread, which is
                        // why the preview is applied through InvokeIfNeeded.
                        var candidates = await Task.Run(() => provider.GetPreviewCandidates(folder, category, PreviewCandidateCount, token), token).ConfigureAwait(false);
                        if (candidates.Count > 0)
                        {
                            image = await strip.PickAsync(candidates, token).ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Warn("AI Name: cannot load the preview of folder " + path + ": " + ex.Message);
                    }
                    // A folder with no candidates or a failed pick leaves the image null and is
                    // simply skipped.
                    if (image == null)
                    {
                        continue;
                    }
                    // If the form was disposed meanwhile, the picked image is not handed on; it is
                    // disposed here and loading stops.
                    if (IsDisposed)
                    {
                        image.Dispose();
                        return;
                    }
                    // Per-iteration copies are captured by the marshalled lambda so the UI
                    // callback sees this folder's path and image.
                    var ready = image;
                    var target = path;
                    this.InvokeIfNeeded(() =>
                    {
                        ApplyFolderPreview(target, ready);
                    });
                    image = null;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation ends loading silently; any other error escaping the per-folder
                // handling is logged and stops the remaining folders.
                Logging.Instance.Warn("AI Name: folder previews failed: " + ex.Message);
            }
        }

        private FolderPreviewStrip EnsurePreviewStrip()
        {
            // A single strip is created on first use and reused; SetAiNameMode later shows or
            // hides it with the tab.
            if (_previewStrip == null)
            {
                _previewStrip = new FolderPreviewStrip(assetListView.Plugin, assetListView.Parent);
            }
            return _previewStrip;
        }

        /// <summary>
        /// True only after InitAiNameUi has enabled the tab and while that tab is the selected one.
        /// </summary>
        private bool IsAiNameMode => _aiNameAvailable && tabsMode.SelectedTab == tabPageAiName;

        private void InitAiNameUi()
        {
            // Runs at most once: after a successful run the availability flag blocks re-entry, and
            // without a list view nothing is set up.
            if (_aiNameAvailable || assetListView == null)
            {
                return;
            }
            var provider = AiNameProvider;
            string unavailableReason;
            // CheckAvailability returning null means available, and any string hides the tab. With
            // no file provider, or with model tokens not allowed, the empty string hides the tab
            // without a log line, e.g. no providers at all gives an empty reason, the tab is
            // removed and nothing is logged.
            if (FolderNameProvider != null)
            {
                unavailableReason = FolderNameProvider.CheckAvailability();
            }
            else if (provider == null || !AllowModelTokens)
            {
                unavailableReason = string.Empty;
            }
            else
            {
                unavailableReason = provider.CheckAvailability();
            }
            // Folder availability is checked before the file provider and regardless of
            // AllowModelTokens.
            if (unavailableReason != null)
            {
                if (!string.IsNullOrEmpty(unavailableReason))
                {
                    Logging.Instance.Info("AI Name tab is hidden: " + unavailableReason);
                }
                tabsMode.TabPages.Remove(tabPageAiName);
                UpdateTabWidths();
                return;
            }
            _aiNameAvailable = true;

            assetListView.ManualItemText = true;
            tabPageAiName.Text = Resources.Renamer_TabAiName;
            groupBoxAiName.Text = Resources.Renamer_TabAiName + ":";
            groupBox2.Text = Resources.Renamer_AiSourceLabel;
            labelAiParts.Text = Resources.Renamer_AiNameParts;
            checkAiStyle.Text = Resources.Renamer_AiPartStyle;
            checkAiColor.Text = Resources.Renamer_AiPartColor;
            checkAiMaterial.Text = Resources.Renamer_AiPartMaterial;
            checkAiObject.Text = Resources.Renamer_AiPartObject;
            // The object part is always part of the name, so it is forced on and locked.
            checkAiObject.Checked = true;
            checkAiObject.Enabled = false;
            labelAiCase.Text = Resources.Renamer_UpperLowercase;
            groupBoxFolderAi.Text = Resources.Renamer_TabAiName + ":";
            labelFolderMaxCategories.Text = Resources.Renamer_FolderAiMaxCategories;
            labelFolderSampleSize.Text = Resources.Renamer_FolderAiSampleSize;
            labelFolderMinShare.Text = Resources.Renamer_FolderAiMinShare;
            labelFolderCase.Text = Resources.Renamer_UpperLowercase;
            buttonFolderGenerate.Text = Resources.Renamer_AiNameGenerate;
            buttonFolderStop.Text = string.Empty;
            panelFolderProgress.Visible = false;
            buttonAiGenerate.Text = Resources.Renamer_AiNameGenerate;
            buttonAiStop.Text = string.Empty;
            panelAiProgress.Visible = false;
            checkAiSmart.Text = Resources.Renamer_AiSmartRename;
            UpdateAiSourceTexts();
            // Both combos get the same five entries in the same order, so a stored case index
            // means the same rule in either mode.
            comboFolderCase.Items.AddRange(new object[]
            {
                Resources.Renamer_CaseNoChange,
                Resources.Renamer_CaseLower,
                Resources.Renamer_CaseUpper,
                Resources.Renamer_CaseFirstLetter,
                Resources.Renamer_CaseFirstWord,
            });
            comboAiCase.Items.AddRange(new object[]
            {
                Resources.Renamer_CaseNoChange,
                Resources.Renamer_CaseLower,
                Resources.Renamer_CaseUpper,
                Resources.Renamer_CaseFirstLetter,
                Resources.Renamer_CaseFirstWord,
            });
            // Settings are loaded only after the combos are filled, so restored selections have
            // items to point at.
            LoadAiNameSettings();

            toolTip1.SetToolTip(buttonAiGenerate, Resources.Renamer_AiNameGenerateTip);
            toolTip1.SetToolTip(buttonFolderGenerate, Resources.Renamer_AiNameGenerateTip);
            toolTip1.SetToolTip(buttonFolderStop, Resources.Renamer_TranslateStopTip);
            toolTip1.SetToolTip(numericFolderMaxCategories, Resources.Renamer_FolderAiMaxCategoriesTip);
            toolTip1.SetToolTip(numericFolderSampleSize, Resources.Renamer_FolderAiSampleSizeTip);
            toolTip1.SetToolTip(numericFolderMinShare, Resources.Renamer_FolderAiMinShareTip);
            toolTip1.SetToolTip(buttonAiStop, Resources.Renamer_TranslateStopTip);
            toolTip1.SetToolTip(checkAiStyle, Resources.Renamer_AiPartStyleTip);
            toolTip1.SetToolTip(checkAiColor, Resources.Renamer_AiPartColorTip);
            toolTip1.SetToolTip(checkAiMaterial, Resources.Renamer_AiPartMaterialTip);
            toolTip1.SetToolTip(checkAiSmart, Resources.Renamer_AiSmartRenameTip);
            toolTip1.SetToolTip(labelClipHelp, Resources.Renamer_AiSourceClipHelp);
            toolTip1.SetToolTip(labelFlorenceHelp, Resources.Renamer_AiSourceFlorenceFullHelp);
            toolTip1.SetToolTip(labelFlorenceShortHelp, Resources.Renamer_AiSourceFlorenceShortHelp);
            // The download icon is drawn in the button's fore color and disposed together with the
            // form by the Disposed handler below.
            _florenceDownloadIcon = CreateDownloadIcon(buttonFlorenceDownload.ForeColor);
            buttonFlorenceDownload.Text = string.Empty;
            buttonFlorenceDownload.Image = _florenceDownloadIcon;
            buttonFlorenceDownload.ImageAlign = ContentAlignment.MiddleCenter;
            buttonFlorenceDownload.Click += async (sender, args) =>
            {
                var current = AiNameProvider;
                var source = SelectedAiSource();
                // A download starts only for a file provider with a Florence source selected and
                // no AI run in progress, i.e. while _aiCts is null.
                if (current != null && source.IsFlorence() && _aiCts == null)
                {
                    await DownloadAiSourceAsync(current, source, false);
                }
            };
            Disposed += (sender, args) =>
            {
                _florenceDownloadIcon?.Dispose();
            };
            if (IsFolderAiMode)
            {
                // In folder mode a selection change also refreshes the folder details, in addition
                // to the viewer update subscribed further down.
                assetListView.ItemsSelectionCompleted += (sender, args) =>
                {
                    ShowFolderAiDetails();
                };
            }
            UpdateFlorenceDownloadButton();
            InitTranslateEditing();
            buttonAiGenerate.Click += async (sender, args) =>
            {
                await GenerateAiNamesAsync();
            };
            buttonAiStop.Click += (sender, args) => _aiCts?.Cancel();
            buttonFolderGenerate.Click += async (sender, args) =>
            {
                await GenerateAiNamesAsync();
            };
            buttonFolderStop.Click += (sender, args) => _aiCts?.Cancel();
            // Recomposition is skipped while defaults are being loaded, so programmatic check
            // changes don't trigger it, and also whenever the AI tab is not active.
            EventHandler recompose = (sender, args) =>
            {
                if (!_aiChecksLoading && IsAiNameMode)
                    ApplyAiNames();
            };
            checkAiStyle.CheckedChanged += recompose;
            checkAiColor.CheckedChanged += recompose;
            checkAiMaterial.CheckedChanged += recompose;
            checkAiSmart.CheckedChanged += recompose;
            comboAiCase.SelectedIndexChanged += recompose;
            comboFolderCase.SelectedIndexChanged += recompose;
            // CheckedChanged fires for the radio being unchecked as well as the one being checked;
            // only the newly checked radio acts, so the work runs once per switch.
            EventHandler sourceChanged = (sender, args) =>
            {
                if (!((System.Windows.Forms.RadioButton)sender).Checked)
                {
                    return;
                }
                UpdateAiSourceControls();
                recompose(sender, args);
            };
            radioAiClip.CheckedChanged += sourceChanged;
            radioAiFlorenceFull.CheckedChanged += sourceChanged;
            radioAiFlorenceShort.CheckedChanged += sourceChanged;
            assetListView.ItemsSelectionCompleted += (sender, args) =>
            {
                // The viewer is updated only in AI mode, only when a viewer callback is set and
                // only for exactly one selected item.
                if (!IsAiNameMode || UpdateAssetViewer == null || assetListView.SelectedIndices.Count != 1)
                {
                    return;
                }
                if (assetListView.GetSelectedItem(0) is ListItemBase item)
                {
                    UpdateAssetViewer(item);
                }
            };
            tabsMode.SelectedIndexChanged += (sender, args) =>
            {
                SetAiNameMode(IsAiNameMode);
                // A deferred repaint after the SetAiNameMode refresh handles the tab
                // headers overlapped by the view.
                BeginInvoke((Action)(() =>
                {
                    if (!IsDisposed)
                    {
                        tabsMode.Refresh();
                    }
                }));
            };
            // Drawn checkboxes in AI mode maintain the exclusion set keyed by item path:
            // unchecking adds the path and checking removes it, and IsAiRowChecked reads the set
            // back.
            assetListView.DrawnCheckToggled += (item, isChecked) =>
            {
                if (!IsAiNameMode)
                {
                    return;
                }
                var path = item.Tag?.ToString() ?? string.Empty;
                if (isChecked)
                {
                    _aiExcluded.Remove(path);
                }
                else
                {
                    _aiExcluded.Add(path);
                }
                // Bulk operations batch all their changes and refresh once afterwards.
                if (assetListView.IsBulkChecking)
                {
                    return;
                }
                ApplyAiNames();
            };
            // Settings are saved before the running work is cancelled.
            FormClosing += (sender, args) =>
            {
                SaveAiNameSettings();
                CancelRunningWork();
            };
            UpdateTabWidths();
        }

        private void CancelRunningWork()
        {
            // Any of the three sources may be null; an ObjectDisposedException from one is
            // swallowed so the remaining sources are still cancelled.
            foreach (var current in new[] { _aiCts, _translateCts, _folderPreviewCts })
            {
                try
                {
                    current?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void UpdateTabWidths()
        {
            // When every tab page has been removed there are no headers to update.
            if (tabsMode == null || tabsMode.TabCount == 0)
            {
                return;
            }
            tabsMode.UpdateHeaders();
        }

        private NameSourceKind SelectedAiSource()
        {
            // Full Florence wins if both Florence radios happen to be checked, and Clip is the
            // answer when neither is.
            if (radioAiFlorenceFull.Checked)
            {
                return NameSourceKind.FlorenceFull;
            }
            return radioAiFlorenceShort.Checked ? NameSourceKind.FlorenceShort : NameSourceKind.Clip;
        }

        private void SelectAiSource(NameSourceKind kind)
        {
            // All three radios are set explicitly, and Clip is checked for any non-Florence kind;
            // each change raises the sourceChanged handler.
            radioAiFlorenceFull.Checked = kind == NameSourceKind.FlorenceFull;
            radioAiFlorenceShort.Checked = kind == NameSourceKind.FlorenceShort;
            radioAiClip.Checked = !kind.IsFlorence();
        }

        private void UpdateAiSourceTexts()
        {
            radioAiClip.Text = Resources.Renamer_AiSourceClip;
            radioAiFlorenceFull.Text = Resources.Renamer_AiSourceFlorenceFull;
            radioAiFlorenceShort.Text = Resources.Renamer_AiSourceFlorenceShort;
            UpdateFlorenceDownloadButton();
        }

        private void UpdateFlorenceDownloadButton()
        {
            var provider = AiNameProvider;
            var source = SelectedAiSource();
            // The button appears only with a file provider, a Florence source selected and that
            // source not yet installed; it is disabled while an AI run holds _aiCts.
            var visible = provider != null && source.IsFlorence() && !provider.IsSourceInstalled(source);
            buttonFlorenceDownload.Visible = visible;
            buttonFlorenceDownload.Enabled = _aiCts == null;
            if (!visible)
            {
                toolTip1.SetToolTip(buttonFlorenceDownload, string.Empty);
                return;
            }
            var radio = source == NameSourceKind.FlorenceFull ? radioAiFlorenceFull : radioAiFlorenceShort;
            // The button is centred vertically on the matching radio, e.g. radio Top 40, Height 24
            // and button Height 20 give Top 40 + (24 - 20) / 2 = 42.
            buttonFlorenceDownload.Top = radio.Top + (radio.Height - buttonFlorenceDownload.Height) / 2;
            toolTip1.SetToolTip(buttonFlorenceDownload, string.Format(Resources.Renamer_AiSourceDownloadTip, provider.SourceDownloadMegabytes(source)));
        }

        private void UpdateAiSourceControls()
        {
            // The style, color and material parts apply only to the Clip source and are disabled
            // for either Florence source.
            var modelless = !SelectedAiSource().IsFlorence();
            if (IsAiNameMode)
            {
                // The source is preloaded only while the AI tab is active, so a radio change on
                // another tab costs nothing.
                AiNameProvider?.PreloadSource(SelectedAiSource());
            }
            checkAiStyle.Enabled = modelless;
            checkAiColor.Enabled = modelless;
            checkAiMaterial.Enabled = modelless;
            UpdateFlorenceDownloadButton();
        }

        private bool IsAiRowChecked(ListViewItem item)
        {
            // An item with no Tag maps to the empty path, and each row counts as checked unless
            // its path is in the exclusion set.
            var path = item.Tag?.ToString() ?? string.Empty;
            return !_aiExcluded.Contains(path);
        }

        private void SetAiNameMode(bool aiName)
        {
            labelMessage.Text = string.Empty;
            var stopwatch = Stopwatch.StartNew();
            // Any open cell edit is cancelled before the mask groups move and the view changes
            // under it.
            CancelCellEdit();
            MoveMaskGroups(aiName);
            long tMask = stopwatch.ElapsedMilliseconds;
            long tCheckbox;
            // Edited marks are cleared when entering the AI tab, or on any switch when translation
            // is not available.
            if (aiName || !_translateAvailable)
            {
                ClearEditedMarks();
            }
            assetListView.SetCheckBoxesFast(IsTranslateMode);
            // In AI mode the drawn checkboxes read their state from the exclusion set; null
            // removes that callback when leaving.
            assetListView.DrawnCheckSource = aiName ? IsAiRowChecked : null;
            if (aiName)
            {
                UpdateAiSourceControls();
                if (IsFolderAiMode)
                {
                    LoadFolderPreviewsAsync();
                }
            }
            if (_previewStrip != null)
            {
                _previewStrip.Visible = aiName;
            }
            tCheckbox = stopwatch.ElapsedMilliseconds;
            long tView = stopwatch.ElapsedMilliseconds;
            // A failed view switch of these two exception types is logged and the mode change
            // carries on with the name refresh.
            try
            {
            if (aiName)
            {
                assetListView.View = ListViewType.LargeIcon;
                assetListView.ImageSize = 128;
            }
            else
            {
                assetListView.View = ListViewType.Details;
            }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException)
            {
                Logging.Instance.Warn("AI Name: could not switch the list view: " + ex.Message);
            }
            var tLayout = stopwatch.ElapsedMilliseconds;
            UpdateNewFileName();
            // Columns are auto-fitted only for lists no longer than MaxItemsForAutoFit.
            if (assetListView.Items.Count <= MaxItemsForAutoFit)
            {
                RequestFitColumns();
            }
            Logging.Instance.Debug($"[AiName] SetAiNameMode({aiName}): {assetListView.Items.Count} items, masks {tMask} ms, CheckBoxes +{tCheckbox - tMask} ms, loop +{tView - tCheckbox} ms, view +{tLayout - tView} ms, total {stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// On entering the AI Name tab the file mask and counter groups are re-parented
        /// into the AI Name panel next to the compose group; each tab keeps its own mask
        /// text, and the original place is restored when leaving.
        /// </summary>
        private void MoveMaskGroups(bool toAiTab)
        {
            // Nothing happens when the groups already sit where requested or the tab is
            // unavailable; _maskSwapping stays raised during the swap and is reset in finally even
            // if a step throws.
            if (toAiTab == _maskGroupsOnAiTab || !_aiNameAvailable)
            {
                return;
            }
            _maskGroupsOnAiTab = toAiTab;
            _maskSwapping = true;
            try
            {
                if (toAiTab)
                {
                    _renameMask = textBoxFileMask.Text;
                    // The docked sizes are captured only on the first move, so later moves keep
                    // reusing the original widths.
                    if (_fileMaskSize.IsEmpty)
                    {
                        _fileMaskSize = groupBoxFileMask.Size;
                        _counterSize = groupBoxCounter.Size;
                    }
                    tableLayoutPanelEx1.Controls.Remove(groupBoxFileMask);
                    tableLayoutPanelEx1.Controls.Remove(groupBoxCounter);
                    groupBoxFileMask.Dock = DockStyle.None;
                    groupBoxCounter.Dock = DockStyle.None;
                    var compose = IsFolderAiMode ? (Control)groupBoxFolderAi : groupBoxAiName;
                    // Both groups take the compose group's height and sit to its right with
                    // 6-pixel gaps, e.g. compose Right 300 puts the file mask at x 306 and the
                    // counter at the file mask's Right plus 6.
                    groupBoxFileMask.Size = new Size(_fileMaskSize.Width, compose.Height);
                    groupBoxCounter.Size = new Size(_counterSize.Width, compose.Height);
                    groupBoxFileMask.Location = new Point(compose.Right + 6, compose.Top);
                    groupBoxCounter.Location = new Point(groupBoxFileMask.Right + 6, compose.Top);
                    panelAiName.Controls.Add(groupBoxFileMask);
                    panelAiName.Controls.Add(groupBoxCounter);
                    textBoxFileMask.Text = _aiMask;
                }
                else
                {
                    _aiMask = textBoxFileMask.Text;
                    panelAiName.Controls.Remove(groupBoxFileMask);
                    panelAiName.Controls.Remove(groupBoxCounter);
                    groupBoxFileMask.Dock = DockStyle.Fill;
                    groupBoxCounter.Dock = DockStyle.Left;
                    // The groups return to columns 3 and 4 of row 0 with their docking restored.
                    tableLayoutPanelEx1.Controls.Add(groupBoxFileMask, 3, 0);
                    tableLayoutPanelEx1.Controls.Add(groupBoxCounter, 4, 0);
                    // If no rename mask was ever stashed, the current text stays in the box.
                    textBoxFileMask.Text = _renameMask ?? textBoxFileMask.Text;
                }
            }
            finally
            {
                _maskSwapping = false;
            }
        }

        /// <summary>
        /// Puts the rename mask back into the mask box before saving; the AI Name
        /// mask being edited is stashed untouched.
        /// </summary>
        private void RestoreRenameMaskBeforeSave()
        {
            // Only the mask text is swapped and the flag cleared; the groups themselves are not
            // moved back to the table here.
            if (!_maskGroupsOnAiTab)
            {
                return;
            }
            _maskGroupsOnAiTab = false;
            _aiMask = textBoxFileMask.Text;
            _maskSwapping = true;
            try
            {
                textBoxFileMask.Text = _renameMask ?? textBoxFileMask.Text;
            }
            finally
            {
                _maskSwapping = false;
            }
        }

        private void LoadAiNameSettings()
        {
            // Folder mode ignores saved file settings and starts from defaults.
            if (IsFolderAiMode)
            {
                LoadFolderAiDefaults();
                return;
            }
            LoadAiNameSettingsCore();
        }

        /// <summary>
        /// Folder mode starts each session from fixed defaults and shows the folder
        /// naming group instead of the part checkboxes.
        /// </summary>
        private void LoadFolderAiDefaults()
        {
            _aiChecksLoading = true;
            try
            {
                checkAiStyle.Checked = false;
                checkAiColor.Checked = false;
                checkAiMaterial.Checked = false;
                checkAiSmart.Checked = false;
                ApplyFolderAiValues();
                SelectAiSource(NameSourceKind.Clip);
                // The default AI mask is written straight into the box only when the groups are
                // already on the AI tab; otherwise MoveMaskGroups puts it there on entry.
                _aiMask = "[N]";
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
            // The part-checkbox group is hidden and the folder group shown in its place.
            groupBoxAiName.Visible = false;
            groupBoxFolderAi.Visible = true;
        }

        private int FolderAiValue(string key, int fallback)
        {
            // A missing key or an unparsable value falls back, e.g. "7" gives 7 while "abc" gives
            // the fallback.
            return _folderAiValues.TryGetValue(key, out var raw) && int.TryParse(raw, out var value) ? value : fallback;
        }

        private static decimal FitToRange(NumericUpDown box, int value)
        {
            // Clamps into the box's range, e.g. Minimum 1 and Maximum 50 turn 80 into 50 and -3
            // into 1.
            return Math.Min(box.Maximum, Math.Max(box.Minimum, value));
        }
    }
}
