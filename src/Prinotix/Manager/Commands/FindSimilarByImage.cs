/*
 * Lets the user pick or drop query images in a dialog, gets a colour or embedding analysis for
 * each one, and starts a colour search or an embedding search on the main form. Execute reads the
 * dialog's choices and reuses cached analyses. It sends only the images that still lack one to
 * AnalyzeImagesAsync, which runs the analyzer on a thread-pool thread and posts the results back
 * to the UI thread. ApplyResults then keeps the successful analyses, builds the search parameters
 * and reports each empty outcome in a message box. A static flag allows only one analysis at a
 * time, including analyses started by FindSimilarObjects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using static Prinotix.Manager.Configuration;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Shared;
using Prinotix.Thumbnail;
using VelroRen.Core;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.Localization.Properties;

/// <summary>
/// Context-menu command: find objects similar to user-supplied images, either
/// by their dominant colors or by their embeddings.
/// </summary>
internal class FindSimilarByImage : ShellListItemCommand
{
    /// <summary>
    /// Analyzes the given image files on a worker thread, then invokes
    /// <paramref name="onCompleted"/> on the UI thread with the results
    /// (null array if the whole call failed). Returns false without running
    /// when a query is already in flight.
    /// </summary>
    internal static bool AnalyzeImagesAsync(
        MainFormBase                 form,
        IList<string>                imagePaths,
        Action<AssetAIQuery.ExternalImageAnalysis[]> onCompleted)
    {
        // CompareExchange sets the flag to 1 only if it was 0. A second caller arriving while a
        // query runs sees 1 and gets false, nothing is queued, and its callback never runs.
        if (System.Threading.Interlocked.CompareExchange(ref _queryRunning, 1, 0) != 0)
            return false;

        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            // If the analyzer throws, this stays null, and the callback receives null to mean the
            // whole call failed.
            AssetAIQuery.ExternalImageAnalysis[] results = null;

            try
            {
                results = AssetAIQuery.QueryAnalyzeImages(imagePaths, 1000);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "AnalyzeImagesAsync: query failed");
            }
            finally
            {
                // The flag is released in finally so that an exception cannot leave it stuck. It
                // is released before the callback is posted, so the callback can start another
                // query.
                System.Threading.Interlocked.Exchange(ref _queryRunning, 0);

                try
                {
                    // When the form is disposed or has no handle, the callback is not invoked at
                    // all. BeginInvoke queues it on the UI thread without making this worker wait.
                    if (!form.IsDisposed && form.IsHandleCreated)
                        form.BeginInvoke((Action)(() => onCompleted?.Invoke(results)));
                }
                catch (Exception ex)
                {
                    Logging.Instance.Warn(ex);
                }
            }
        });

        return true;
    }

    /// <summary>
    /// Static, so it is shared by every instance and by both commands that call AnalyzeImagesAsync.
    /// </summary>
    private static int _queryRunning; // 0/1 — one AssetAI query at a time

    /// <summary>
    /// Images handed over by ExecuteWithDroppedImages. Execute reads them and clears them, so they
    /// apply to exactly one run.
    /// </summary>
    private IList<FindSimilarByImageForm.DroppedImage> _droppedImages;

    public FindSimilarByImage(Plugin plugin, ShellListView listView) : base(plugin, listView)
    {
        Name    = CommandNames.FindSimilarByImage;
        Enabled = false;
        Visible = false;
    }

    public void ExecuteWithDroppedImages(IList<FindSimilarByImageForm.DroppedImage> images)
    {
        // An empty list becomes null, so the dialog behaves as if nothing was dropped.
        _droppedImages = images != null && images.Count > 0 ? images : null;
        Execute();
    }

    public override void Execute()
    {
        IList<FindSimilarByImageForm.DroppedImage> droppedImages = _droppedImages;

        // Cleared before any early return, so a later Execute from the menu never reuses stale
        // drops.
        _droppedImages = null;

        // Refreshes Enabled from the current tree type before it is checked.
        UpdateState(false);

        if (!Enabled)
            return;

        if (MainForm == null || ListView == null || ListView.IsDisposed || ListView.TreeView == null)
            return;

        MainFormBase? form = MainForm;

        if (form == null)
            return;

        bool fontsMode = ListView.TreeView.Type == AssetCategory.Unknown;

        string tempCaptureDir = Path.Combine(Prinotix.Shared.AssetAI.Constants.RootPath, "SearchByImage");

        string settingsDirectory = PluginContext.Get(MainForm.Plugin).Paths.Settings;

        List<string> imagePaths;
        bool         byColor;
        Dictionary<string, string> originalNames;
        Dictionary<string, AssetAIQuery.ExternalImageAnalysis> cachedAnalysis;
        int         numImages;
        int         similarityPercent;

        using (FindSimilarByImageForm form2 = new FindSimilarByImageForm(fontsMode, tempCaptureDir, settingsDirectory, PluginContext.Config.AssetFilters.FindSimilarByImageTopK, droppedImages))
        {
            if (form2.ShowDialog(form) != System.Windows.Forms.DialogResult.OK)
                return;

            imagePaths        = form2.ImagePaths;
            byColor           = form2.SearchByColor;
            originalNames     = form2.OriginalNames;
            cachedAnalysis    = form2.CachedAnalysis;
            similarityPercent = form2.SimilarityPercent;

            numImages = form2.NumImages;
            // The chosen count is saved as the new default. ApplyResults later reads it as topK
            // when there is more than one query image.
            PluginContext.Config.AssetFilters.FindSimilarByImageTopK = numImages;
        }

        if (imagePaths.Count == 0)
            return;

        // Images without a usable cached analysis go through the analyzer.
        List<string> uncached = byColor
            ? imagePaths.Where(p => !cachedAnalysis.TryGetValue(p, out var c) || c?.Colors == null || c.Colors.Length == 0).ToList()
            : imagePaths.Where(p => !cachedAnalysis.TryGetValue(p, out var c) || c?.Embedding == null || c.Embedding.Length == 0).ToList();

        form.StatusDataPanel?.StartProgress("Searching by image…");

        // Everything is cached, so results are built synchronously in imagePaths order. A path
        // with no entry becomes null and is dropped later by the Success check.
        if (uncached.Count == 0)
        {
            var results = imagePaths.Select(p => cachedAnalysis.TryGetValue(p, out var c) ? c : null).ToArray();
            ApplyResults(form, results, byColor, originalNames, similarityPercent);
            return;
        }

        // Each item gets a colour signature (colour search) or an embedding
        // (image search). Images that fail to analyze are skipped; the rest
        // proceed.
        bool queued = AnalyzeImagesAsync(form, uncached, freshResults =>
        {
            // A null freshResults means the analyzer call failed. The empty map then falls back to
            // cached entries, so ApplyResults shows the could-not-analyze message rather than the
            // service message, unless some cached entries succeed.
            var byPath = freshResults != null
                ? freshResults
                    .Where(r => r?.Path != null)
                    .ToDictionary(r => r.Path, r => r, StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, AssetAIQuery.ExternalImageAnalysis>(StringComparer.OrdinalIgnoreCase);

            // A fresh result wins over a cached one for the same path. Example: paths [a, b] with
            // only a cached gives [cached a, fresh b].
            var results = imagePaths.Select(p =>
                byPath.TryGetValue(p, out var fresh) ? fresh :
                    cachedAnalysis.TryGetValue(p, out var cached) ? cached : null).ToArray();

            ApplyResults(form, results, byColor, originalNames, similarityPercent);
        });

        // False means another analysis is running, so the progress bar is reset and no search
        // starts. Otherwise the busy cursor stays until ApplyResults resets it.
        if (!queued)
            form.StatusDataPanel?.ResetProgress();
        else
            form.Cursor = System.Windows.Forms.Cursors.AppStarting;
    }

    /// <summary>
    /// Builds the search from analysis results and starts it. Runs on the UI
    /// thread.
    /// </summary>
    private void ApplyResults(MainFormBase form,
                              AssetAIQuery.ExternalImageAnalysis[] results,
                              bool byColor,
                              Dictionary<string, string> originalNames,
                              int similarityPercent)
    {
        // Reset first, so every exit path below leaves the default cursor.
        form.Cursor = System.Windows.Forms.Cursors.Default;

        try
        {
            if (results == null)
            {
                form.StatusDataPanel?.ResetProgress();
                System.Windows.Forms.MessageBox.Show(form, Resources.ExplorerCommands_AiServiceNotRunningMessage, Resources.ExplorerCommands_FindSimilarByImageCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // Null entries and failed analyses are both removed here.
            var successful = results.Where(r => r?.Success == true).ToList();

            if (successful.Count == 0)
            {
                form.StatusDataPanel?.ResetProgress();
                System.Windows.Forms.MessageBox.Show(form, Resources.ExplorerCommands_CouldNotAnalyzeImagesMessage, Resources.ExplorerCommands_FindSimilarByImageCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            if (byColor)
            {
                var searchColors = new List<FileColorInfo[]>();

                foreach (var r in successful)
                {
                    if (r.Colors == null || r.Colors.Length == 0)
                        continue;

                    var mapped = r.Colors.Select(c => new FileColorInfo
                    {
                        L       = c.L,
                        A       = c.A,
                        B       = c.B,
                        Percent = c.Percent
                    }).ToArray();

                    // Each image contributes one colour group. An image with no colours left after
                    // filtering adds no group.
                    var filtered = FindSimilarByColor.GetSearchColors(mapped, 3, 10);

                    if (filtered.Length > 0)
                        searchColors.Add(filtered);
                }

                if (searchColors.Count == 0)
                {
                    form.StatusDataPanel?.ResetProgress();
                    System.Windows.Forms.MessageBox.Show(form, Resources.ExplorerCommands_NoDominantColorsMessage, Resources.ExplorerCommands_FindSimilarByImageCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                // Percentage is capped by the weakest dominant color across
                // the query images.
                int minPercent = searchColors.SelectMany(g => g).Min(c => c.Percent);

                // Similarity is capped at 500. Percentage takes the lower of the weakest query
                // colour and the configured value. Example: weakest colour 12 and configured 20
                // gives 12.
                ColorSearcher.Parameters searchParam = new ColorSearcher.Parameters
                {
                    Search     = ColorSearcher.SearchType.OR,
                    Lightness  = PluginContext.Config.AssetFilters.ColorFilterParameters.Lightness,
                    Similarity = Math.Min(500, PluginContext.Config.AssetFilters.ColorFilterParameters.Similarity),
                    Percentage = Math.Min(minPercent, PluginContext.Config.AssetFilters.ColorFilterParameters.Percentage)
                };

                // A single query image always gets 100 results. Several images use the count saved
                // from the dialog.
                int topK = searchColors.Count > 1
                    ? PluginContext.Config.AssetFilters.FindSimilarByImageTopK
                    : 100;

                form.StartColorSearch(searchColors, searchParam, topK);
            }
            else
            {
                // Analyses that succeeded but carry no embedding are skipped, so groupNames and
                // queryCategories line up with embeddingVectors.
                var embeddings = successful.Where(r => r.Embedding != null && r.Embedding.Length > 0).ToList();

                if (embeddings.Count == 0)
                {
                    form.StatusDataPanel?.ResetProgress();
                    System.Windows.Forms.MessageBox.Show(form, Resources.ExplorerCommands_CouldNotComputeFeaturesMessage, Resources.ExplorerCommands_FindSimilarByImageCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                List<float[]> embeddingVectors = embeddings.Select(r => r.Embedding).ToList();

                List<string> groupNames = embeddings.Select(r => BuildGroupName(r, originalNames)).ToList();

                // Font categories the analysis assigned to the query images.
                List<CategoriesData> queryCategories = new List<CategoriesData>();
                // Query categories are tagged with the same directory type that FindSimilarObjects
                // keeps when it collects categories from selected items.
                DirectoryType        fontType        = DirectoryType.RemoveFonts;

                foreach (var r in embeddings)
                {
                    if (r.Categories == null)
                        continue;

                    foreach (var c in r.Categories)
                        queryCategories.Add(new CategoriesData(c.ID, c.Name, fontType, null, null, c.Score));
                }

                int topK = embeddingVectors.Count > 1
                    ? PluginContext.Config.AssetFilters.FindSimilarByImageTopK
                    : 100;

                // Converts the dialog percentage to a 0–1 score. For example, 75 becomes 0.75.
                float minScore = similarityPercent / 100f;

                // Passes null rather than an empty list when no query image had categories.
                form.StartEmbeddingSearchByVectors(embeddingVectors, groupNames, queryCategories.Count > 0 ? queryCategories : null, topK, minScore);
            }
        }
        catch (Exception ex)
        {
            // Any failure while building the search is logged and the progress bar is cleared. No
            // message is shown.
            Logging.Instance.Error(ex, "FindSimilarByImage.ApplyResults");
            form.StatusDataPanel?.ResetProgress();
        }
    }

    /// <summary>
    /// Builds a label for a query image: its original file name plus the top
    /// two categories the analysis assigned it (e.g. "teapot (ceramic, porcelain)").
    /// </summary>
    private static string BuildGroupName(AssetAIQuery.ExternalImageAnalysis analysis, Dictionary<string, string> originalNames)
    {
        // Prefers the name recorded in originalNames for this path and falls back to the analysed
        // file's own name. Example: path x.png mapped to teapot.jpg gives the stem teapot.
        string stem = originalNames != null && originalNames.TryGetValue(analysis.Path, out var orig) && !string.IsNullOrWhiteSpace(orig)
            ? Path.GetFileNameWithoutExtension(orig)
            : Path.GetFileNameWithoutExtension(analysis.Path);

        string catText = AssetAIQuery.BuildTopCategoriesText(analysis.Categories, 2);

        // When no category text is produced, the label is just the stem.
        return catText != null ? stem + " (" + catText + ")" : stem;
    }

    public override void UpdateState(bool fastLook = false)
    {
        if (ListView == null)
        {
            Enabled = false;
            return;
        }

        // Visible and enabled only for the Unknown and Map tree types. fastLook is not used.
        bool isAiBrowser = ListView.TreeView != null && (ListView.TreeView.Type == AssetCategory.Unknown || ListView.TreeView.Type == AssetCategory.Map);

        Visible = isAiBrowser;
        Enabled = isAiBrowser;
    }
}
