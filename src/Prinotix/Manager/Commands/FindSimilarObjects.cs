/*
 * Starts an embedding search from up to five selected list items, and provides static helpers that
 * clear the image-embedding track, the text-vector track, or both. Execute loads pending item
 * data, then collects database ids, thumbnail paths and font categories. It fetches stored
 * embeddings and file names, and reserves a null slot for each item whose thumbnail must first go
 * through FindSimilarByImage.AnalyzeImagesAsync. The analysis callback fills those slots and drops
 * the empty ones before starting the search. The clear helpers reset the shared static score and
 * query state, then re-sort by whichever track remains or hand back to the column sort.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.DataBase;
using static Prinotix.Manager.Configuration;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Shared;
using Prinotix.Thumbnail;
using VelroRen.Core;
using VelroRen.Core.Services;

namespace Prinotix.Manager.Commands;

/// <summary>
/// Context-menu command: find objects similar to the selected one(s), using
/// their stored embeddings. Thumbnails without a stored embedding are
/// analyzed first.
/// </summary>
internal class FindSimilarObjects : FilterSimilarObjects
{
    public static bool DisableSort { get; set; }
    public static bool ForceSort { get; set; }

    /// <summary>
    /// Drops the embedding and text-vector filters without re-sorting.
    /// </summary>
    public static void ClearEmbeddingFilter(AssetFilters filters)
    {
        // This overload leaves the list's sort alone. The two-argument overload below also
        // restores the column sort.
        DisableSort            = false;
        EmbeddingScores        = null;
        QuerySources           = null;
        QuerySourceIds         = null;
        TextScores             = null;
        TextQueryVector        = null;
        TextGateVector         = null;
        TextFilterActive       = false;

        ResetAttemptedIds(image: true, text: true);

        // The static state is reset even when filters is null.
        filters?.ClearFilters(AssetFilter.Embedding);
    }

    /// <summary>
    /// Drops the text-vector filter only (Search Similar by Text), leaving the
    /// image-image filter untouched. Re-sorts by the image track if it remains
    /// active, otherwise restores generic sorting.
    /// </summary>
    public static void ClearTextVectorFilter(AssetFilters filters, ShellListView? listView = null)
    {
        TextScores             = null;
        TextQueryVector        = null;
        TextGateVector         = null;

        ResetAttemptedIds(image: false, text: true);

        // Removes only the text filter, so an active image predicate keeps filtering.
        filters?.ClearTextVectorFilter();
        ResortAfterTrackCleared(filters, listView);
    }

    /// <summary>
    /// Drops the image-image embedding filter only, leaving the text-vector
    /// track untouched. Re-sorts by the text track if it remains active,
    /// otherwise restores generic sorting.
    /// </summary>
    public static void ClearImageEmbeddingFilter(AssetFilters filters, ShellListView? listView = null)
    {
        EmbeddingScores = null;
        QuerySources    = null;
        QuerySourceIds  = null;

        ResetAttemptedIds(image: true, text: false);

        // A null predicate together with FilterSimilarObjects set to false turns the image track
        // off. The text filter is left as it is.
        filters?.SetEmbeddingPredicate(null);

        if (filters != null)
            filters.FilterSimilarObjects = false;

        ResortAfterTrackCleared(filters, listView);
    }

    private static void ResortAfterTrackCleared(AssetFilters filters, ShellListView? listView)
    {
        // A track counts as active only when its flag is set and its scores exist. The image track
        // takes priority when both are active.
        bool imageActive = filters?.FilterSimilarObjects == true && EmbeddingScores != null;
        bool textActive  = filters?.FilterByTextVector    == true && TextScores      != null;

        if (imageActive)
            SortBySimilarity(listView, EmbeddingScores);
        else if (textActive)
            SortBySimilarity(listView, TextScores);
        else
        {
            // Neither track remains: hand back to the user's column sort.
            DisableSort = false;

            // Needs a live list view that has a sort column. Otherwise only DisableSort is
            // cleared.
            if (listView != null && !listView.IsDisposed && listView.SortColumn != null)
                listView.SetSortColumn(listView.SortColumn, ascending: false);
        }
    }

    /// <summary>
    /// Drops both search filters (embedding and text) and restores the
    /// column sort when one of them was active.
    /// </summary>
    public static void ClearEmbeddingFilter(AssetFilters filters, ShellListView listView)
    {
        DisableSort      = false;
        EmbeddingScores  = null;
        QuerySources     = null;
        QuerySourceIds   = null;
        TextScores       = null;
        TextQueryVector  = null;
        TextGateVector   = null;
        TextFilterActive = false;

        ResetAttemptedIds(image: true, text: true);

        // Only re-sort when a search filter was actually active.
        bool wasFiltering = filters?.FilterSimilarObjects == true || filters?.FilterByTextVector == true;

        // wasFiltering is read before this clear, so it reflects the filters as they were when the
        // call began.
        filters?.ClearFilters(AssetFilter.Embedding);

        if (wasFiltering && listView?.SortColumn != null)
            listView.SetSortColumn(listView.SortColumn, ascending: false);
    }

    public FindSimilarObjects(Plugin plugin, ShellListView listView) : base(plugin, listView)
    {
        Name    = CommandNames.FindSimilarObjects;
        Enabled = false;
        Visible = false;
    }

    public override void Execute()
    {
        UpdateState(false);

        if (!Enabled)
            return;

        if (MainForm == null || ListView == null || ListView.IsDisposed || ListView.TreeView == null)
            return;

        MainFormBase? form = MainForm;

        if (form == null)
            return;

        // Selected items beyond the fifth usable one are ignored, in selection order.
        const int MAX_QUERY_IMAGES = 5;

        List<long>     queryIds    = new();
        List<string>   queryPaths  = new();
        HashSet<CategoriesData> categories = new();

        List<ListItemBase> selectedItems = ListView.SelectedShellItems;

        // Selected items whose data has not loaded yet are fetched synchronously first, so that
        // IsInit and Categories are populated. The lambdas never cancel the fetch.
        var pendingBatch = ItemDataLoader.GetPrefillPending(selectedItems);

        if (pendingBatch.Count > 0)
        {
            var fresh = ItemDataLoader.FetchItemDataParallel(pendingBatch, PluginContext.DataBase, () => false);
            ItemDataLoader.ApplyItemData(pendingBatch, fresh, () => false);
        }

        foreach (ListItemBase item in selectedItems)
        {
            if (queryIds.Count >= MAX_QUERY_IMAGES)
                break;

            // Items that are still uninitialized are skipped and do not count toward the limit of
            // five.
            if (!item.ItemData.IsInit)
                continue;

            long assetId = (item as IDataBaseItem)?.DbIndex ?? 0;

            // Items that are not database items, or that have an id of 0 or less, are skipped.
            if (assetId <= 0)
                continue;

            var itemCategories = item.ItemData.Categories;

            // Keywords are deduplicated per item only. Across items, the categories set removes
            // duplicates by CategoriesData equality.
            HashSet<string> seenKeywords = new();

            if (itemCategories != null)
            {
                foreach (var cat in itemCategories)
                {
                    if (cat.Type != VelroRen.Core.Types.DirectoryType.RemoveFonts)
                        continue;

                    if (seenKeywords.Add(cat.Keyword))
                        categories.Add(cat);
                }
            }

            queryIds.Add(assetId);
            // queryPaths stays parallel to queryIds, so index i refers to the same item in both
            // lists.
            queryPaths.Add(item.ItemData.ThumbFile);
        }

        if (queryIds.Count == 0)
            return;

        // With no categories, the default group is passed.
        AiCategoryGroup group = categories.Count > 0
            ? new AiCategoryGroup(categories.ToArray(), null, SearchTree.EmbeddingScoreMargin)
            : default;

        DbService dbService = PluginContext.Get(MainForm.Plugin).DataBase.GetDbService();

        if (dbService == null)
            return;

        Dictionary<long, float[]> embeddings =
            dbService.GetEmbeddings(queryIds);

        // Maps each id to a bare file name, keeping the first record when an id appears more than
        // once.
        Dictionary<long, string> fileNames = dbService.GetFilesItemData(queryIds, true)
            .Where(d => d.Id > 0)
            .GroupBy(d => d.Id)
            .ToDictionary(
                g => g.Key,
                g => System.IO.Path.GetFileName(g.First().Name) ?? "");

        var queryEmbeddings = new List<float[]>(queryIds.Count);
        var queryNames      = new List<string>(queryIds.Count);

        var missingSlots = new List<int>();
        var missingPaths = new List<string>();

        // Each id gets either its stored vector, or a null placeholder plus its thumbnail path; an
        // id with neither is dropped. Example: ids [7, 8, 9], where 7 has a vector, 8 has only a
        // thumbnail and 9 has nothing, gives [v7, null], missingSlots [1] and missingPaths
        // [thumb8].
        for (int i = 0; i < queryIds.Count; i++)
        {
            long assetId = queryIds[i];

            if (!fileNames.TryGetValue(assetId, out string name))
                name = string.Empty;

            if (embeddings.TryGetValue(assetId, out float[] embedding) &&
                embedding != null && embedding.Length > 0)
            {
                queryEmbeddings.Add(embedding);
                queryNames.Add(name);
            }
            else
            {
                string thumbPath = i < queryPaths.Count ? queryPaths[i] : null;

                if (!string.IsNullOrWhiteSpace(thumbPath) && File.Exists(thumbPath))
                {
                    missingSlots.Add(queryEmbeddings.Count);
                    missingPaths.Add(thumbPath);
                    queryEmbeddings.Add(null);
                    queryNames.Add(name);
                }
            }
        }

        // A single query image gets 1000 results here, but 100 if it went through analysis below.
        int topK = queryEmbeddings.Count > 1
            ? PluginContext.Config.AssetFilters.FindSimilarByImageTopK
            : 1000;

        if (missingPaths.Count == 0)
        {
            // All vectors were stored, so the search starts at once without analysis.
            form.StartEmbeddingSearch(queryEmbeddings, queryNames, group, topK);
            return;
        }

        // Some thumbnails had no stored embedding. Analyze them first, then
        // continue with the vectors.
        bool queued = FindSimilarByImage.AnalyzeImagesAsync(form, missingPaths, results =>
        {
            // Keeps the first successful non-empty embedding for each path. A null results array
            // leaves the map empty, so every reserved slot stays null.
            var byPath = new Dictionary<string, float[]>(StringComparer.OrdinalIgnoreCase);

            if (results != null)
                foreach (var r in results)
                    if (r is { Success: true, Embedding: { Length: > 0 } } &&
                        !string.IsNullOrEmpty(r.Path) && !byPath.ContainsKey(r.Path))
                        byPath[r.Path] = r.Embedding;

            for (int i = 0; i < missingSlots.Count; i++)
            {
                byPath.TryGetValue(missingPaths[i], out float[] vector);
                // A path with no result writes null into its slot, and that slot is removed in the
                // next loop.
                queryEmbeddings[missingSlots[i]] = vector;
            }

            // Drop slots that still have no vector.
            for (int i = queryEmbeddings.Count - 1; i >= 0; i--)
            {
                // Walks backward so that RemoveAt does not shift slots not yet visited. Names are
                // removed in the same step to stay aligned with the vectors.
                if (queryEmbeddings[i] == null || queryEmbeddings[i].Length == 0)
                {
                    queryEmbeddings.RemoveAt(i);
                    queryNames.RemoveAt(i);
                }
            }

            // Recomputed because removing slots may have left only one vector.
            topK = queryEmbeddings.Count > 1
                ? PluginContext.Config.AssetFilters.FindSimilarByImageTopK
                : 100;

            form.StartEmbeddingSearch(queryEmbeddings, queryNames, group, topK);
        });

        // While another analysis runs, only a warning is logged and no search starts, even for
        // items that had stored vectors.
        if (!queued)
            Logging.Instance.Warn("FindSimilarObjects: AssetAI query already running — skipped");
    }
}
