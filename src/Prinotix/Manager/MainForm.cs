/*
 * Runs the main form's AI semantic search and handles several list and scene events. A search text
 * goes through QueryAiText, which checks a cache, then the service, then the language settings.
 * StartAiTextSearch turns the resulting embedding into an embedding search, while
 * ScheduleAiTextFilter turns it into a catalog filter on a background task. Stale background
 * results are dropped by comparing a per-request Guid (_searchId) or a filter generation number
 * kept by FilterSimilarObjects; ClearAiTextFilter moves that generation on so pending work
 * discards itself. UI work goes through InvokeIfNeeded, and errors end in ShowAiSearchError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using static Prinotix.Manager.Assets.Tracking.Utility;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using static Prinotix.Manager.ToolStripStatus.StatusData;
using Prinotix.Manager.TreeViewData;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Shared;

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        #region AI Semantic search
        /// <summary>
        /// Gates the AI text search: it is offered only when a tree view is current and that tree
        /// shows the Models category; with no tree view it returns false.
        /// </summary>
        internal bool CanUseAiTextSearch()
        {
            Prinotix.Manager.ShellControls.TreeviewAsset tree = this.CurrentTreeView;
            if (tree == null)
                return false;
            return tree.Type == AssetCategory.Models;
        }

        /// <summary>
        /// Runs in background: gets a query text vector from AI Server Service and asks for the current
        /// catalog filters to filter items for this vector. Shows errors in a message box.
        /// </summary>
        internal void StartAiTextSearch(string text, string langSetting, float minSimilarity, string fallbackEnglishText = null)
        {
            // Trimming first means a text of only spaces returns here without starting progress or
            // a task, and without replacing _searchId.
            text = text?.Trim();
            if (string.IsNullOrWhiteSpace(text))
                return;

            // capture ID from the main thread
            Guid requestId = System.Guid.NewGuid();
            // Each call overwrites _searchId, so only the newest request's response is used when
            // it reaches the UI thread; an older task sees a different Guid and drops its result.
            _searchId = requestId;
            // The owner token returned here is used only on the stale path below, so that path
            // resets progress for this search's owner. The other paths call the parameterless
            // reset through ShowAiSearchError or the embedding search.
            object progressOwner = this.StatusDataPanel?.StartProgress(Localization.Properties.Resources.AiSearch_SearchingProgress);
            // The service query can block for up to the 30 s timeout set in QueryAiText, so it
            // runs on a pool thread; everything after it that touches controls is marshalled back
            // with InvokeIfNeeded.
            System.Threading.Tasks.Task.Run(() =>
            {
                string errorMessage;
                Prinotix.Shared.AssetAIQuery.TextQueryResult result = null;
                try
                {
                    Prinotix.Proxy.Logging.Instance.Debug("Start QueryAiText: lang:" + langSetting + " | text: " + text);
                    bool hasFallback = !string.IsNullOrWhiteSpace(fallbackEnglishText);
                    // When a fallback text exists, the language warning is suppressed here,
                    // because the fallback may still give a usable result and the user should not
                    // be warned for nothing.
                    result = this.QueryAiText(text, langSetting, out errorMessage, notifyLanguageWarning: !hasFallback);
                    Prinotix.Proxy.Logging.Instance.Debug("Result:  lang:" + result?.UsedLanguage + " TranslatedText:" + result?.TranslatedText + " errorMessage:" + errorMessage + " ");
                    // The fallback is tried when the first query failed outright or the service
                    // reports that the source language is not installed. Example: a non-English
                    // text whose language model is missing returns Warning
                    // "LANGUAGE_NOT_INSTALLED", so the saved fallback text is queried with the
                    // fixed setting eng_Latn.
                    if (hasFallback && (result == null || result.Warning == "LANGUAGE_NOT_INSTALLED"))
                    {
                        Prinotix.Proxy.Logging.Instance.Info($"StartAiTextSearch: '{text}' [{langSetting}] is not translatable here ({result?.Warning ?? errorMessage}) — using the saved English '{fallbackEnglishText}'");
                        string noOwnedError;
                        var fallback = this.QueryAiText(fallbackEnglishText, "eng_Latn", out noOwnedError, notifyLanguageWarning: false);
                        // A successful fallback replaces the first result and clears its error. If
                        // the fallback also fails but the first query gave a result, that result
                        // is kept and the suppressed warning is shown now. If both fail,
                        // errorMessage still holds the first query's error.
                        if (fallback != null)
                        {
                            result = fallback;
                            errorMessage = null;
                        }
                        else if (result != null)
                        {
                            // fallback unavailable too: at least inform the user once
                            this.NotifyAiLanguageWarning(result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex, nameof(this.StartAiTextSearch));
                    // An exception from either query leaves result null or holding the first
                    // result. The message is set here so the UI step can show a generic failure
                    // when result is null.
                    errorMessage = Localization.Properties.Resources.AiSearch_QueryFailedMessage;
                }

                this.InvokeIfNeeded(() =>
                {
                    try
                    {
                        // The Guid is read on the UI thread, where StartAiTextSearch also writes
                        // it, so the comparison sees the latest request.
                        if (_searchId != requestId)
                        {
                            // A newer (re)search started while this one was in flight - drop this stale response.
                            Prinotix.Proxy.Logging.Instance.Debug($"StartAiTextSearch: stale response for '{text}' dropped");
                            this.StatusDataPanel?.ResetProgress(progressOwner);
                            return;
                        }
                        if (result == null)
                        {
                            // resetSearchButton unchecks the navigation panel's search button, so
                            // a failed search does not leave it looking active.
                            this.ShowAiSearchError(errorMessage, resetSearchButton: true);
                            return;
                        }

                        string progressCaption;
                        // The caption shows the translation only when it differs from the typed
                        // text, ignoring case. Example: text "stuhl" translated to "chair" gives
                        // "stuhl → chair"; a translation of "Chair" for text "chair" gives just
                        // "chair".
                        if (!string.IsNullOrWhiteSpace(result.TranslatedText) &&
                            !string.Equals(result.TranslatedText, text, StringComparison.OrdinalIgnoreCase))
                            progressCaption = $"{text} → {result.TranslatedText}";
                        else
                            progressCaption = text;

                        // These two fields are set just before StartEmbeddingSearch, so that call
                        // sees a full-scan request and the gate vector built from this query
                        // result.
                        this.NextEmbeddingSearchFullScan = true;
                        this.NextEmbeddingSearchGate = result.BuildGateVector();
                        // A single embedding and a single caption are passed as one-element
                        // arrays, with the default category group and TIME_RESET.
                        this.StartEmbeddingSearch(new[] { result.Embedding }, new[] { progressCaption }, default(AiCategoryGroup), TIME_RESET, minSimilarity);
                    }
                    catch (Exception ex)
                    {
                        Prinotix.Proxy.Logging.Instance.Error(ex, nameof(this.StartAiTextSearch));
                        this.ShowAiSearchError(Localization.Properties.Resources.AiSearch_QueryFailedMessage, resetSearchButton: true);
                    }
                });
            });
        }

        /// <summary>
        /// Full AI text query path used by both the search icon and Similar Objects:
        /// service availability first (separate unavailable message), then the selected
        /// UI language is normalized against the common setting fallback. The service is
        /// also told which language that display is currently using. 
        /// </summary>
        internal Prinotix.Shared.AssetAIQuery.TextQueryResult QueryAiText(string text, string langSetting, out string errorMessage, bool notifyLanguageWarning = true)
        {
            errorMessage = null;
            // The cache key is built from both the text and the language setting, so the same text
            // searched under two language settings is queried and cached separately.
            string queryKey = AiTextQueryCache.MakeKey(text, langSetting);
            if (AiTextQueryCache.TryGet(queryKey, out var cachedResult))
            {
                // A cached result still raises its language warning when asked to.
                // NotifyAiLanguageWarning reports each missing language only once, so repeated
                // cache hits do not repeat the box.
                if (notifyLanguageWarning)
                {
                    NotifyAiLanguageWarning(cachedResult);
                }
                return cachedResult;
            }
            // Service availability is checked before any language resolution, so a stopped service
            // gives its own message rather than a generic failure.
            if (!Prinotix.Shared.AssetAIQuery.IsServiceRunning())
            {
                errorMessage = Localization.Properties.Resources.AiSearch_ServiceNotRunningMessage;
                return null;
            }
            string commonIniPath = this.PluginContext.Paths.CommonSettingsIniFile;
            // Two settings are resolved from the common settings INI: the one for the requested
            // language and the one currently in use. Both go to the service.
            string outputLanguageSetting = AiSearchLanguages.ResolveSetting(langSetting, commonIniPath);
            string currentLanguageSetting = AiSearchLanguages.ResolveCurrent(commonIniPath);
            // Up to 15000 results are requested, with a 30000 ms (30 s) timeout.
            var result = Prinotix.Shared.AssetAIQuery.QueryTextSearch(
                text,
                limit: 15000,
                timeoutMs: 30000,
                languageSetting: outputLanguageSetting,
                currentLanguageSetting: currentLanguageSetting);
            // A null result from the query call is treated as the engine-outdated case, separate
            // from a result that reports Success false.
            if (result == null)
            {
                // An old service instance running from a previous version is now blocking the current plugin: report it explicitly.
                errorMessage = Localization.Properties.Resources.AiSearch_EngineOutdatedMessage;
                return null;
            }
            if (!result.Success)
            {
                // Only the service error codes "MODELS_MISSING" and "SERVICE_BUSY" get their own
                // messages; any other code, including null, maps to the generic failure message.
                switch (result.Error)
                {
                    case "MODELS_MISSING":
                        errorMessage = Localization.Properties.Resources.AiSearch_ModelsMissingMessage;
                        break;
                    case "SERVICE_BUSY":
                        errorMessage = Localization.Properties.Resources.AiSearch_ServiceBusyMessage;
                        break;
                    default:
                        errorMessage = Localization.Properties.Resources.AiSearch_QueryFailedMessage;
                        break;
                }
                return null;
            }
            // A successful reply without an embedding cannot be used for similarity, so it fails
            // here and is never cached.
            if (result.Embedding == null || result.Embedding.Length == 0)
            {
                errorMessage = Localization.Properties.Resources.AiSearch_QueryFailedMessage;
                return null;
            }

            // Only results that passed every check above are cached; failures are retried on the
            // next call.
            AiTextQueryCache.Put(queryKey, result);

            if (notifyLanguageWarning)
            {
                NotifyAiLanguageWarning(result);
            }

            return result;
        }

        /// <summary>
        /// Key and generation of the last filter request, used to skip a request that repeats the
        /// last one while nothing has changed the filter generation. They are reset to null and 0
        /// on failure so the same text can be retried.
        /// </summary>
        private string _lastScheduledAiFilterKey;
        private int _lastScheduledAiFilterGeneration;

        /// <summary>
        /// Applies the search box text as an AI text filter. The query embedding gives the similarity score,
        /// while the gate vector of the query result is passed along with it.
        /// </summary>
        /// <param name="text">The search box text; an empty text clears the filter.</param>
        internal void ScheduleAiTextFilter(string text)
        {
            text = text?.Trim();
            // The language comes from the SearchLanguage preference, so changing that preference
            // yields a different key and re-runs the filter for the same text.
            string langSetting = this.PluginContext.Config.Preferences.GetSetting<string>(PrefNames.SearchLanguage);
            string wantedKey = string.IsNullOrWhiteSpace(text) ? null : AiTextQueryCache.MakeKey(text, langSetting);
            int searchId = FilterSimilarObjects.CurrentTextApplyGeneration;
            
            // A repeat is skipped only when both the key and the generation match. If something
            // else has since moved the current generation, for example a clear, the same text is
            // scheduled again.
            if (string.Equals(wantedKey, this._lastScheduledAiFilterKey, StringComparison.Ordinal) &&
                this._lastScheduledAiFilterGeneration == searchId)
                return;

            // An empty or whitespace-only text clears the filter and reapplies filters instead of
            // querying.
            if (wantedKey == null)
            {
                ClearAiTextFilter(reapply: true);
                return;
            }

            // New filter generation BEFORE each cycle
            int applyGen = FilterSimilarObjects.NextTextApplyGeneration();
            this._lastScheduledAiFilterKey = wantedKey;
            this._lastScheduledAiFilterGeneration = applyGen;
            this.StatusDataPanel?.StartProgress(Localization.Properties.Resources.AiSearch_SearchingProgress);
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var result = this.QueryAiText(text, langSetting, out var errorMessage);
                    // The result is discarded when the current generation has moved on from
                    // applyGen during the query; no error is shown for a superseded request.
                    if (applyGen != FilterSimilarObjects.CurrentTextApplyGeneration)
                        return;
                    if (result == null)
                    {
                        this._lastScheduledAiFilterKey = null;
                        this._lastScheduledAiFilterGeneration = 0;
                        ShowAiSearchError(errorMessage, resetSearchButton: false);
                        return;
                    }

                    float[] gate = result.BuildGateVector();
                    // The ready state is published as one immutable object with Volatile.Write, so
                    // RefreshEmbeddingFiltersForCurrentItems on another thread reads vector, gate
                    // and generation together.
                    Volatile.Write(ref this._readyAiFilterState,
                        new ReadyAiFilterState(result.Embedding, gate, applyGen));
                    // The filter is applied from the pool thread with the generation passed along,
                    // so FilterSimilarObjects can tell which request this is.
                    FilterSimilarObjects.ApplyTextVectorFilter(this, result.Embedding, gate, applyGen);

                    this.InvokeIfNeeded(() =>
                    {
                        // Progress is reset only if no newer request has started meanwhile, so a
                        // newer search's progress is not cleared by an older one.
                        if (applyGen == FilterSimilarObjects.CurrentTextApplyGeneration)
                            this.StatusDataPanel?.ResetProgress();
                    });
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex, nameof(ScheduleAiTextFilter));
                    // Errors of a superseded request are only logged; the key reset and the
                    // message happen only for the current generation.
                    if (applyGen == FilterSimilarObjects.CurrentTextApplyGeneration)
                    {
                        this._lastScheduledAiFilterKey = null;
                        this._lastScheduledAiFilterGeneration = 0;
                        this.ShowAiSearchError(Localization.Properties.Resources.AiSearch_QueryFailedMessage, resetSearchButton: false);
                    }
                }
            });
        }

        private readonly object _lockObject = new object();
        private ReadyAiFilterState _readyAiFilterState;

        /// <summary>
        /// Immutable snapshot of a finished AI filter query: query embedding, gate vector and the
        /// filter generation it was built for. It is replaced or nulled as a whole, never changed
        /// in place.
        /// </summary>
        private sealed class ReadyAiFilterState
        {
            public float[] Vector { get; }
            public float[] Gate { get; }
            public int Generation { get; }

            public ReadyAiFilterState(float[] vector, float[] gate, int generation)
            {
                this.Vector = vector;
                this.Gate = gate;
                this.Generation = generation;
            }
        }

        /// <summary>
        /// Clears the AI text filter (whole app) if it was set: no-op otherwise.
        /// Should be used when the search box is emptied or similar triggers.
        /// </summary>
        internal void ClearAiTextFilter(bool reapply)
        {
            AssetFilters filters = this.PluginContext.Config.AssetFilters;
            // "had" means a text filter was scheduled through ScheduleAiTextFilter;
            // FilterByTextVector means a text vector filter is active in the asset filters. When
            // neither holds, the call does nothing.
            bool had = this._lastScheduledAiFilterKey != null;
            if (!had && !filters.FilterByTextVector)
                return;
            this._lastScheduledAiFilterKey = null;
            // Taking a new generation makes every query still in flight stale, so its result is
            // neither applied nor reported.
            this._lastScheduledAiFilterGeneration = FilterSimilarObjects.NextTextApplyGeneration();
            // Nulling the ready state stops RefreshEmbeddingFiltersForCurrentItems from reapplying
            // the filter that was just cleared.
            Volatile.Write(ref this._readyAiFilterState, null);
            if (had)
                this.InvokeIfNeeded(() => this.StatusDataPanel?.ResetProgress());
            if (filters.FilterByTextVector)
            {
                // Clearing the filter and raising the Embedding filter change touch the file list,
                // so they run through InvokeIfNeeded.
                this.InvokeIfNeeded(() =>
                {
                    FindSimilarObjects.ClearTextVectorFilter(filters, this.ExplorerFilesList);
                    AssetFilters.RaiseFiltersChanged(this, AssetFilter.Embedding);
                });
                // With reapply false the caller takes care of reapplying the filters itself.
                if (reapply)
                    this.ApplyFilters();
            }
        }

        /// <summary>
        /// Re-applies the ready AI text filter when it belongs to the current filter generation
        /// and its query vector is not the one currently applied.
        /// </summary>
        private void RefreshEmbeddingFiltersForCurrentItems()
        {
            ReadyAiFilterState state = Volatile.Read(ref this._readyAiFilterState);
            // Generation 0 is never used for a ready state here, so it counts as no filter.
            if (state == null || state.Generation == 0)
                return;

            // The filter is reapplied only for the current generation. != on float[] compares
            // references, so it is skipped only when the very same array instance is already the
            // applied query vector.
            if (state.Generation == FilterSimilarObjects.CurrentTextApplyGeneration
                && FilterSimilarObjects.TextQueryVector != state.Vector)
            {
                FilterSimilarObjects.ApplyTextVectorFilter(this, state.Vector, state.Gate, state.Generation);
            }
        }

        private void NotifyAiLanguageWarning(Prinotix.Shared.AssetAIQuery.TextQueryResult result)
        {
            // Only the "LANGUAGE_NOT_INSTALLED" warning is reported; a null result or any other
            // warning returns without a message.
            if (result?.Warning != "LANGUAGE_NOT_INSTALLED")
                return;
            var language = result.WarningLanguage;
            if (string.IsNullOrWhiteSpace(language))
                return;
            // The set is shared by the UI thread and pool threads, so it is locked. Add returns
            // false for a language already reported, which keeps the message to once per language.
            lock (_reportedMissingLanguages)
            {
                if (!_reportedMissingLanguages.Add(language))
                    return;
            }
            string displayName = AiSearchLanguages.DisplayNameFor(language);
            Prinotix.Proxy.Logging.Instance.Info(
                $"AI search: language {language} is not installed, used {result.UsedLanguage}");
            // The English format text is used only when the localized resource is null; {0}
            // receives the language's display name.
            this.ShowAiSearchError(string.Format(
                Localization.Properties.Resources.AiSearch_LanguageNotInstalledMessage
                    ?? "Language model for {0} is not installed. The search was performed without translating from that language.",
                displayName));
        }

        /// <summary>
        /// Shows an AI-search error in the status-bar progress and, optionally, as a modeless popup box. Always posts to the UI thread.
        /// </summary>
        private void ShowAiSearchError(string message, bool resetSearchButton = false)
        {
            // Every path marshals to the UI thread and resets progress, even when the message is
            // empty, so the call also works as a "stop progress" helper.
            this.InvokeIfNeeded(() =>
            {
                this.StatusDataPanel?.ResetProgress();
                if (resetSearchButton && this.ExplorerNavigationPanel != null)
                    this.ExplorerNavigationPanel.SearchButton.Checked = false;
                // An empty or whitespace message shows no box, only the progress reset and
                // optional button reset.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    MessageBox.Show(this, message, Localization.Properties.Resources.SearchToolStrip_AiSearch,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            });
        }
        #endregion // AI Semantic search

        private void AssetFilesList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // On a cancelled edit, an empty label or an index outside the list, the item's Tag is
            // cleared when the index is valid, so a pending SetPath option from a previous rename
            // does not carry over.
            ListViewBase listView = sender as ListViewBase;
            if (listView == null || e.CancelEdit || string.IsNullOrWhiteSpace(e.Label) || listView.Items.Count <= e.Item)
            {
                if (listView != null && listView.Items.Count>e.Item)
                    listView.Items[e.Item].Tag = null;
                return;
            }

            AssetListItem item = listView.Items[e.Item] as AssetListItem;
            // Items that are not AssetListItem, or whose file has no parent, are not renamed.
            if (item?.AssetFile?.Parent == null)
                return;

            // The new name is built by combining the file's resolved path with the edited label,
            // not only from the label.
            string newName = Prinotix.IO.AssetPath.Combine(item.AssetFile.ResolvedPath, e.Label);
            SetPath option = SetPath.Default;

            // A SetPath value stored in the item's Tag overrides the default rename option.
            if (item.Tag is SetPath tag)
            {
                option = tag;
            }

            // The database cache is updated and the list's image cache cleared before renaming, so
            // cached entries keyed by the old name are not reused.
            this.PluginContext.DataBase?.GetDbService()?.UpdateCache();
            listView.CacheThread?.ImageCache?.ClearCache();
            
            // On success a refresh is requested with the FilePostSave notification code; on
            // failure only the status panel is updated.
            if (item.AssetFile.SetAssetFileName(newName, false, true, option))
            {
                AssetUtility.Refresh(false, NotificationCode.FilePostSave);
            }
            else
            {
                this.InvokeIfNeeded(() =>
                {
                    // With several items selected the status panel shows all of them. With one
                    // item, it is updated only if the edited item is still the first selected
                    // item.
                    if (listView.SelectedIndices.Count == 0)
                        return;

                    var items = listView.SelectedShellItems.ToArray();
                    if (listView.SelectedIndices.Count > 1)
                    {
                        this.StatusDataPanel.UpdateData(items, StatusPanel.All);
                    }
                    else if (item == listView.GetSelectedItem(0))
                    {
                        this.StatusDataPanel.UpdateData(items, StatusPanel.All);
                        this.StatusDataPanel.UpdateStatusDataPanel();
                    }
                });
            }
        }

        // When an xref is merged into the scene: mark the assets as loaded and refresh the asset list if it is shown.
        private void Instance_XrefPostMerge(object sender, EventArgs e)
        {
            // The full-refresh state is set even when another list is shown; the immediate refresh
            // happens only while the asset files list is current.
            AssetUtility.RefreshState = AssetsRefresh.FullRefresh;
            if (CurrentList == this.AssetFilesList)
                AssetUtility.Refresh(true, NotificationCode.XrefPostMerge);
        }

        private void Instance_FilePreOpen(object sender, EventArgs e)
        {
            // Runs a MaxScript statement that sets collectPath to undefined before the scene file
            // opens.
            MaxScript.OnExecuteMaxScript("(collectPath=undefined)");
            // The window is minimized only if visible, and its state is saved so
            // Instance_FilePostOpen can restore it.
            if (this.Visible)
            {
                _saveState = this.WindowState;
                this.WindowState = FormWindowState.Minimized;
            }

            // Notifications are paused during the open; Instance_FilePostOpen resumes them, so the
            // two handlers must stay paired.
            MaxNotifications.Instance.Pause();
            MaxNotifications.Instance.StartCallBack(NotificationCode.FileLoad);
        }

        private void Instance_FilePostOpen(object sender, EventArgs e)
        {
            AssetUtility.RefreshState = AssetsRefresh.FullRefresh;
            // After an open, the asset list does a full refresh. If instead a scene-materials tree
            // shows a scene material folder, that folder is refreshed.
            if (CurrentList == this.AssetFilesList)
                AssetUtility.Refresh(true, NotificationCode.FileLoad);
            else if (this.CurrentTreeView != null && this.CurrentTreeView.Type == AssetCategory.SceneMaterials && CurrentTreeView.SelectedNode is SceneMaterialFolder)
                this.RefreshFolder(true);

            // Restores the state saved in Instance_FilePreOpen; a window that is not visible keeps
            // its state.
            if (this.Visible)
                this.WindowState = _saveState;

            MaxNotifications.Instance.Resume();
        }

        private void Instance_FilePostSave(object sender, EventArgs e)
        {
            string scenePath = Prinotix.MaxOps.Scene.MaxFileName;
            if (scenePath == null)
                return;
            if (this.AssetFilesList == null)
                return;

            // The refresh is skipped when the first scene entry already matches the saved path,
            // ignoring case. Example: "Save As" to a new file name gives a different path and
            // triggers a full refresh; saving under the same name does not.
            var treeList = this.AssetFilesList.ScenesListView.Items;
            if (treeList.Length == 0 || !treeList[0].File.ResolvedFile.Equals(scenePath, StringComparison.OrdinalIgnoreCase))
            {
                AssetUtility.RefreshState = AssetsRefresh.FullRefresh;
                if (CurrentList == this.AssetFilesList)
                    AssetUtility.Refresh(true, NotificationCode.FilePostSave);
            }
        }

        private void AssetFilesList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking the asset list runs the CollectSceneAssets command, when that
            // command exists.
            CommandManager.GetCommand(Plugin, CommandNames.CollectSceneAssets)?.Execute();
        }

        private void Instance_SceneNodeChanged(object sender, EventArgs e)
        {
            // Scene node changes only matter while the asset files list is shown; they then send
            // RestoreAssetsPath through MaxScript.
            if (CurrentList == this.AssetFilesList)
                MaxScript.OnMaxScriptCommand(this.AssetFilesList, MaxScriptCommands.RestoreAssetsPath, null);
        }

        public void SetupDemoCatalogs(TreeviewAsset treeView)
        {
            // Demo catalog handling is set up only for Models trees; other categories return at
            // once.
            if (treeView.Type != AssetCategory.Models)
                return;
            //Force TreeView Node Filter to change Demo NODE text and Icon
            MaxScript.BeforeMergeItems -= MaxScript_BeforeMergeItems;
            // Each handler is removed before it is added, so repeated calls for the same tree or
            // event leave one subscription instead of several.
            MaxScript.BeforeMergeItems += this.MaxScript_BeforeMergeItems;

            treeView.NodesFilter -= TreeView_Demo_NodesFilter;
            treeView.NodesFilter += this.TreeView_Demo_NodesFilter;
        }

        private void TreeView_Demo_NodesFilter(object sender, FilterNodeEventArgs e)
        {
            if (e.Node is DemoCatalog)
            {
                // The by-ref argument required by GetDemoAssetsData is not needed here, so a
                // throwaway local is passed.
                string _ = null;
                DemoAssets data = GetDemoAssetsData(e.Node, ref _);
                if (data != null)
                {
                    // When demo data is found, the node's text and both image keys are set to the
                    // data's name; nodes without data keep their text and icon.
                    e.Node.Text = data.Name;
                    e.Node.ImageKey = e.Node.SelectedImageKey = data.Name;
                }
            }
        }

        /// <summary>
        /// Renders SVG as image.
        /// </summary>
        /// <param name="svgIcon">SVG as XML string.</param>
        /// <param name="targetSize">Width and height of the rendered image.</param>
        /// <returns>The image or null.</returns>
        private static Image GetSVGImage(string svgIcon, int targetSize)
        {
            if (string.IsNullOrWhiteSpace(svgIcon))
                return null;
            // The requested size is targetSize on both sides, while 128 is passed as the maximum
            // size to SvgRender.
            int maxSize = 128;
            // The SVG text is trimmed before UTF-8 encoding, so surrounding whitespace is not
            // passed to the renderer.
            byte[] data = Encoding.UTF8.GetBytes(svgIcon.Trim());
            return SvgRender.GetImage(data, new Size(targetSize, targetSize), new Size(maxSize, maxSize), false, Prinotix.Forms.VisualStyles.ColorTheme.UseDarkTheme);
        }

        private const int SEARCH_ALL_SUBFOLDERS = -1;
        /// <summary>
        /// Id of the newest StartAiTextSearch request; written and compared on the UI thread.
        /// </summary>
        private Guid _searchId;
        private bool _isSearchProcessing;

        private bool _fitColumns;
        private bool _pendingNavigation;

        /// <summary>
        /// One-shot inputs for the next embedding search, set by StartAiTextSearch just before it
        /// calls StartEmbeddingSearch.
        /// </summary>
        internal bool NextEmbeddingSearchFullScan;
        internal float[] NextEmbeddingSearchGate;

        #region Fields
        private Prinotix.Forms.ToolStripTrackBar _imageSizeSlider;
        private ToolStripSplitButtonEx _viewStyleButton;
        private System.Windows.Forms.ToolStripItem[] _viewStyleButtons;
        private const string ASSET_VIEWER = "AssetViewer";

        private static System.Diagnostics.Process _assetViewerProcess;
        private static Prinotix.Manager.ShellControls.ListViewBase _assetViewerList;

        private const string DEMO_ASSETS = "Demo-Assets";
        private string demoIniFile;
        private readonly System.Collections.Generic.List<string> _loadedScripts;
        private const string DEMO_CATALOG_NAME = "Demo";
        private const string DEMO_ROOT_SECTION = "DemoRoot";
        private const string DEMO_MIGRATED_SECTION = "DemoRootMigrated";
        private int _lastInsertTick;
        private const bool FINISH_USE_PORTIONS = true;
        private const int FINISH_PORTION_SIZE = 1500;
        private const int FINISH_PORTION_DELAY_MS = 10;
        private bool isUpdateInProgress;
        private readonly System.Collections.Generic.List<System.Windows.Forms.ListViewItem> processedlistItems;
        private int lastScrollTicks;
        private System.Collections.Generic.List<System.Windows.Forms.Control> _centerGrayPanels;
        private const int DebounceDelayMs = 1000;
        private System.Threading.Timer _refreshDebounceTimer;
        private readonly System.Collections.Generic.List<System.Data.DataRow> _pendingDataRows;
        private readonly object _debounceLock;
        private volatile Prinotix.Forms.ImageAnimator animator;
        private volatile Prinotix.Drawing.MediaPlayer _mediaPlayer;
        private Prinotix.Drawing.Render3D render3D;
        private System.Threading.EventWaitHandle _waitHandleImage;
        private System.Threading.Thread _threadAnimateImagesRender;
        private System.Threading.Thread _thread3DFormatRender;
        private System.Threading.EventWaitHandle _waitHandle;
        private bool pause;
        private Prinotix.Forms.ListItemControl renderItem;
        private const double BVH_NUM_FRAMES = 200d;
        private const int MAX_RECENTS = 25;
        private System.Drawing.Image categories_include_active;
        private System.Drawing.Image categories_intersection_active;
        /// <summary>
        /// 10485760 equals 10 × 1024 × 1024.
        /// </summary>
        private const long LargeArchiveProgressThreshold = 10485760L;
        private const int ArchiveProgressStep = 10;
        private bool _isFilterItems;
        private System.Threading.CancellationTokenSource _applyFiltersCts;
        private const int FILTER_CHUNK = 4000;
        private const int FILTER_PAUSE_MS = 1;
        private const int FILTER_REDRAW_MS = 2500;
        private const int FILTER_RESTORE_SCROLL_MIN_POS = 150;
        private Prinotix.Forms.ShellControls.ShellTreeNode[] _selNodes;
        private int _archiveCheckGeneration;
        private readonly VelroRen.Core.Types.DirectoryType[] aitypes;
        private readonly System.Collections.Generic.HashSet<string> _lastClassifyFiles;
        private readonly Prinotix.Manager.Forms.DemoOffer _demoOffer;
        private System.Windows.Forms.Timer _formStatusMessageTimer;
        private const double SearchWidthFactor = 2.5;
        private const double SearchMaxWidthRatio = 0.3;
        private const int SearchMinWidth = 160;
        private bool _updatingSearchWidth;
        private Prinotix.Manager.Forms.UserCustomizeInterface _userCustomizeInterface;
        private readonly Prinotix.Forms.Label resetFiltersLabel;
        private readonly Prinotix.Forms.Label nothingFoundLabel;
        private readonly Prinotix.Forms.Label archiveProblemLabel;
        private Prinotix.Manager.Finder.SearchTree _explorerSearchClass;
        private const int ADD_FILES_PORTION = 500;
        private string _searchText;
        private readonly Prinotix.Classes.Extensions.ThreadSafeList<string> unverifiedFiles;
        private System.Collections.IComparer _embeddingGroupsSorter;
        private bool _embeddingGroupsActive;
        private const int SEARCH_FREEZE_MAX_MS = 1000;
        private System.Windows.Forms.Timer _searchFreezeTimer;
        private bool _searchFreezeActive;
        private readonly object _searchBatchLock;
        private System.Guid _searchBatchId;
        private int _searchBatchesInFlight;
        private const int WAIT_BATCHES_POLL_MS = 25;
        private const int WAIT_BATCHES_MAX_MS = 60000;
        private System.Windows.Forms.Timer _debounceTimer;
        private const int DEBOUNCEMS = 550;
        private bool _allowAddItems;
        private bool _flushingCompletedSearch;
        private const string EMBEDDING_GROUP_KEY_PREFIX = "EmbeddingQuery";
        /// <summary>
        /// Passed to StartEmbeddingSearch by StartAiTextSearch.
        /// </summary>
        private const int TIME_RESET = 1000;
        private const int TIME_SORT = 5000;
        private int lastProgressUpdate;
        private int lastSortUpdate;
        private readonly Prinotix.Classes.Extensions.ThreadSafeList<object> itemsPortion;
        private int _totalSearchResult;
        private string _programmName;
        private string _programmStatusText;
        private bool license;
        private bool enable_license_dialog;
        private bool _onlineVerified;
        private System.Windows.Forms.FormWindowState _saveState;
        private readonly Shell.ShellContextMenu _shelltMenu;
        private System.Collections.Generic.Dictionary<Prinotix.Configuration.AssetCategory, CategoryInfo> _categoryInfo;
        private bool _sceneMaterialsUpdated;
        private bool _inPaintMode;
        private Prinotix.Forms.HeaderMenuItem fileHeaderItem;
        private Prinotix.Forms.HeaderMenuItem toolsHeaderItem;
        private Prinotix.Forms.HeaderMenuItem customizeHeaderItem;
        private Prinotix.Forms.HeaderMenuItem helpHeaderItem;
        private Prinotix.Manager.TreeViewData.TreeNodesData _treeNodesData;
        private ShellWatcher shellWather;
        private bool isSuspended;
        private bool _tabSwitchFrozen;
        /// <summary>
        /// Win32 clipboard-chain message ids: 776 is 0x308 (WM_DRAWCLIPBOARD) and 781 is 0x30D
        /// (WM_CHANGECBCHAIN).
        /// </summary>
        private const int WM_DRAWCLIPBOARD = 776;
        private const int WM_CHANGECBCHAIN = 781;

        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.SplitContainerAdvanced Explorer3dSplit;
        private Prinotix.Forms.SplitContainerAdvanced StatusSplit;
        private Prinotix.Manager.Controls.ExplorerPanel ExplorerPanel;
        private Prinotix.Forms.ContextMenuStripEx Menu_Item_File;
        private Prinotix.Forms.ContextMenuStripEx Menu_Item_Help;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private Prinotix.Manager.Controls.AssetTabPage AssetTabPage;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem WhatNewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VideoTutorsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HotKeysMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ActivateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BackupSettings;
        private System.Windows.Forms.ToolStripMenuItem SupportRequestMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ChekUpdateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.ColumnHeader columnSceneType;
        private System.Windows.Forms.ColumnHeader columnSceneName;
        private System.Windows.Forms.ColumnHeader columnScenePath;
        private System.Windows.Forms.ColumnHeader columnSceneStatus;
        private System.Windows.Forms.TabPage _Tab3DExplorer;
        private System.Windows.Forms.TabPage _TabAssetFiles;
        private System.Windows.Forms.TabPage _Models;
        private System.Windows.Forms.TabPage _Materials;
        private System.Windows.Forms.TabPage _Textures;
        private System.Windows.Forms.TabPage _IES;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private System.Windows.Forms.ToolStripDropDownButton sortToolStripItemsButton;
        private System.Windows.Forms.ToolStripMenuItem sortMaterialsByDefaultToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByDateModifiedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByTypeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortBySizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator sortSearchSeparator;
        private System.Windows.Forms.ToolStripMenuItem sortSearchResult;
        private System.Windows.Forms.ToolStripMenuItem sortSearchContinuous;
        private System.Windows.Forms.ToolStripMenuItem sortSearchFinalOnly;
        private System.Windows.Forms.ToolStripMenuItem sortSearchDisabled;
        private Prinotix.Forms.ContextMenuStripEx ToolsMenu;
        private Prinotix.Manager.Controls.ManagerContextMenu.ToolsContextMenu toolsContextMenu;
        private Prinotix.Manager.Controls.ManagerContextMenu.CustomizeContextMenu customizeContextMenu;
        private Prinotix.Manager.Controls.ToolMenuStrip.TreeSettings treeSettingsPanel;
        private Prinotix.Forms.CheckBox checkBoxRelationOR;
        private Prinotix.Forms.CheckBox checkBoxRelationAnd;

        #endregion

        /// <summary>
        /// User32 SetClipboardViewer adds a window to the clipboard viewer chain and returns the
        /// handle of the next window in that chain.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SetClipboardViewer")]
        private static extern int SetClipboardViewer(int hWndNewViewer);

        /// <summary>
        /// User32 ChangeClipboardChain removes a window from the clipboard viewer chain and links
        /// the next handle in its place.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "ChangeClipboardChain")]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        /// <summary>
        /// User32 SendMessage delivers a message to a window and waits for it to be processed; in a
        /// clipboard chain it is the usual way to pass messages on to the next viewer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
