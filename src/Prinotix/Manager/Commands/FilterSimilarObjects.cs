/*
 * Two scoring tracks share static state: an image track scored against the selected assets'
 * embeddings and a text track scored against an AI search vector. EnsureScoresFor fills either
 * score dictionary only for items that have not been tried yet. The predicates set on AssetFilters
 * read the dictionaries and thresholds each time filters run, so a new score or threshold takes
 * effect on the next ApplyFilters call. A generation counter drops text results from a search that
 * a newer one has replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prinotix.Configuration;
using Prinotix.Manager.Finder;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands;

/// <summary>
/// The similarity filter of the file list: the scores of the listed assets against the query
/// (the selected assets' embeddings, or the AI search's text vector), the filter that keeps those
/// above the threshold, and the order by score. Base of the "find similar objects" command.
/// </summary>
internal class FilterSimilarObjects : ShellListItemCommand
{
    /// <summary>
    /// Incremented with Interlocked and read with Volatile, so a text search on another thread can
    /// tell whether it is still the latest.
    /// </summary>
    private static int _textApplyGeneration;
    /// <summary>
    /// These sets hold ids already looked up per track, so an asset with no stored embedding is not
    /// requested again on every call until the set is reset.
    /// </summary>
    private static readonly HashSet<long> AttemptedImageIds = new();
    private static readonly HashSet<long> AttemptedTextIds = new();

    /// <summary>The image track: asset id to its best similarity with the query assets.</summary>
    public static Dictionary<long, float> EmbeddingScores { get; set; }

    /// <summary>The text track: asset id to its similarity with the text vector.</summary>
    public static Dictionary<long, float> TextScores { get; set; }

    public static List<string> QuerySources { get; set; }

    public static List<long> QuerySourceIds { get; set; }

    public static float[] TextQueryVector { get; set; }

    public static float[] TextGateVector { get; set; }

    public static bool TextFilterActive { get; set; }

    public static float FilterMinSimilarity { get; set; } = SearchTree.EmbeddingMinSimilarity;

    public static float TextFilterMinSimilarity { get; set; } = SearchTree.TextEmbeddingMinSimilarity;

    public static int CurrentTextApplyGeneration => Volatile.Read(ref _textApplyGeneration);

    public FilterSimilarObjects(Plugin plugin, ShellListView listView) : base(plugin, listView)
    {
        Name = CommandNames.FilterSimilarObjects;
    }

    /// <summary>Keeps the listed assets that are similar to the selected ones, best first.</summary>
    public override void Execute()
    {
        UpdateState(false);
        MainFormBase form = MainForm;
        ShellListView listView = ListView;
        if (!Enabled || form == null || listView == null)
            return;

        // Only items with a database index above 0 can have embeddings, so all others are left out
        // of the query.
        List<ListItemBase> selected = listView.SelectedShellItems.Where(item => (item as IDataBaseItem)?.DbIndex > 0).ToList();
        if (selected.Count == 0)
            return;

        QuerySourceIds = selected.Select(item => ((IDataBaseItem)item).DbIndex).ToList();
        QuerySources = selected.Select(item => item.Text).ToList();
        EmbeddingScores = new Dictionary<long, float>();
        // The image scores are refilled against the new selection, so the image ids must be tried
        // again. The text track is left alone.
        ResetAttemptedIds(image: true, text: false);
        EnsureScoresFor(form, listView.GetAllItems(false));

        AssetFilters filters = form.PluginContext.Config.AssetFilters;
        // An item with no score fails the predicate, so assets without embeddings are hidden while
        // this filter is on.
        filters.SetEmbeddingPredicate(id => EmbeddingScores != null && EmbeddingScores.TryGetValue(id, out float score) && score >= FilterMinSimilarity);
        filters.FilterSimilarObjects = true;
        SortBySimilarity(listView, EmbeddingScores);
        AssetFilters.RaiseFiltersChanged(listView, FilterSettings.AssetFilter.Embedding);
        form.ApplyFilters();
    }

    /// <summary>
    /// Each call makes every earlier generation stale for ApplyTextVectorFilter.
    /// </summary>
    public static int NextTextApplyGeneration() => Interlocked.Increment(ref _textApplyGeneration);

    public static void ResetAttemptedIds(bool image, bool text)
    {
        // One lock guards both sets; EnsureScoresFor takes the same lock.
        lock (AttemptedImageIds)
        {
            if (image) AttemptedImageIds.Clear();
            if (text) AttemptedTextIds.Clear();
        }
    }

    /// <summary>The threshold saved in the preferences (a percentage; below 0 means the default).</summary>
    public static void LoadPersistedTextSimilarity(PreferencesClass preferences)
    {
        int percent = preferences?.GetSetting(PrefNames.TextFilterMinSimilarity, -1) ?? -1;
        // A stored 35 becomes a threshold of 0.35; the stored -1 selects the default.
        TextFilterMinSimilarity = percent >= 0 ? percent / 100f : SearchTree.TextEmbeddingMinSimilarity;
    }

    public static void ResetTextSimilarity(PreferencesClass preferences)
    {
        // Storing -1 makes the next LoadPersistedTextSimilarity fall back to the default.
        preferences?.AddSetting(PrefNames.TextFilterMinSimilarity, -1);
        TextFilterMinSimilarity = SearchTree.TextEmbeddingMinSimilarity;
    }

    /// <summary>Keeps the assets whose similarity with the text vector reaches the threshold.</summary>
    public static void ApplyTextVectorFilter(MainFormBase form, float[] vector, float[] gate, int generation)
    {
        // A generation other than the current one means a newer search has started, so this vector
        // is dropped.
        if (form == null || vector == null || generation != CurrentTextApplyGeneration)
            return;

        TextQueryVector = vector;
        TextGateVector = gate;
        TextScores = new Dictionary<long, float>();
        TextFilterActive = true;
        ResetAttemptedIds(image: false, text: true);
        EnsureScoresFor(form, form.ExplorerFilesList?.GetAllItems(false) ?? Enumerable.Empty<ListItemBase>());

        AssetFilters filters = form.PluginContext.Config.AssetFilters;
        filters.SetTextVectorPredicate(id => TextScores != null && TextScores.TryGetValue(id, out float score) && score >= TextFilterMinSimilarity);
        filters.FilterByTextVector = true;
        form.ApplyFilters();
    }

    public static void RefilterByTextThreshold(MainFormBase form, float threshold)
    {
        // The predicate reads this threshold whenever filters run, so re-applying the filters is
        // enough and nothing is rescored.
        TextFilterMinSimilarity = threshold;
        if (form != null && TextFilterActive)
            form.ApplyFilters();
    }

    /// <summary>Scores the items that have none yet against the active tracks' queries.</summary>
    public static void EnsureScoresFor(MainFormBase form, IEnumerable<ListItemBase> items)
    {
        var dbService = form?.PluginContext?.DataBase?.GetDbService();
        // Nothing is scored while neither track is active.
        if (dbService == null || items == null || (EmbeddingScores == null && TextScores == null))
            return;

        List<long> ids = items.Select(item => (item as IDataBaseItem)?.DbIndex ?? 0).Where(id => id > 0).Distinct().ToList();
        List<long> missing;
        lock (AttemptedImageIds)
        {
            // The non-short-circuit | runs both Add calls, so an id missing from both tracks is
            // marked as tried in both. With || the text set would miss any id the image side had
            // already matched.
            missing = ids.Where(id => (EmbeddingScores != null && !EmbeddingScores.ContainsKey(id) && AttemptedImageIds.Add(id))
                                      | (TextScores != null && TextQueryVector != null && !TextScores.ContainsKey(id) && AttemptedTextIds.Add(id))).ToList();
        }
        if (missing.Count == 0)
            return;

        // One fetch of the missing ids serves both tracks.
        Dictionary<long, float[]> embeddings = dbService.GetEmbeddings(missing);
        // The query embeddings are read again on each call, and empty ones are dropped. If none
        // remain, no image scores are written.
        List<float[]> queries = EmbeddingScores != null && QuerySourceIds?.Count > 0
            ? dbService.GetEmbeddings(QuerySourceIds).Values.Where(v => v?.Length > 0).ToList()
            : new List<float[]>();
        foreach (KeyValuePair<long, float[]> pair in embeddings)
        {
            // An asset with no embedding gets no score, so it fails both predicates and sorts
            // last.
            if (pair.Value == null || pair.Value.Length == 0)
                continue;
            if (EmbeddingScores != null && queries.Count > 0)
                EmbeddingScores[pair.Key] = queries.Max(query => Cosine(query, pair.Value));
            if (TextScores != null && TextQueryVector != null)
                TextScores[pair.Key] = Cosine(TextQueryVector, pair.Value);
        }
    }

    /// <summary>Orders the items by score, best first; true when the order changed.</summary>
    public static bool SortItemsBySimilarity(List<ListItemBase> items)
    {
        // When both tracks are active, the image scores decide the order.
        Dictionary<long, float> scores = EmbeddingScores ?? TextScores;
        if (scores == null || items == null || items.Count < 2)
            return false;

        List<ListItemBase> sorted = items.OrderByDescending(item => Score(scores, item)).ToList();
        // OrderByDescending is stable, so items with equal scores keep their order, and an already
        // ordered list reports no change.
        bool changed = !sorted.SequenceEqual(items);
        // The caller's list is refilled in place, so every holder of that reference sees the new
        // order.
        items.Clear();
        items.AddRange(sorted);
        return changed;
    }

    public static IComparer CreateSimilaritySorter() => new SimilarityComparer(EmbeddingScores ?? TextScores);

    public static void RefreshSimilaritySort(ShellListView listView)
    {
        Dictionary<long, float> scores = EmbeddingScores ?? TextScores;
        if (scores != null)
            SortBySimilarity(listView, scores);
    }

    protected static void SortBySimilarity(ShellListView listView, Dictionary<long, float> scores)
    {
        if (listView == null || listView.IsDisposed || scores == null)
            return;

        FindSimilarObjects.DisableSort = true;
        listView.ListViewItemSorter = new SimilarityComparer(scores);
        listView.Sort();
    }

    private static float Score(Dictionary<long, float> scores, object item)
    {
        long id = (item as IDataBaseItem)?.DbIndex ?? 0;
        // Items without an id or a score get float.MinValue, which puts them after every scored
        // item.
        return scores != null && scores.TryGetValue(id, out float score) ? score : float.MinValue;
    }

    private static float Cosine(float[] a, float[] b)
    {
        // Vectors of different lengths are compared over their shared length. For a = (1,0) and b
        // = (1,1): dot 1, normA 1, normB 2, so 1/√2 ≈ 0.707. A zero vector gives 0 instead of NaN.
        int n = Math.Min(a.Length, b.Length);
        double dot = 0, normA = 0, normB = 0;
        for (int i = 0; i < n; i++)
        {
            dot += a[i] * b[i];
            normA += a[i] * a[i];
            normB += b[i] * b[i];
        }
        return normA > 0 && normB > 0 ? (float)(dot / Math.Sqrt(normA * normB)) : 0f;
    }

    private sealed class SimilarityComparer : IComparer
    {
        private readonly Dictionary<long, float> _scores;

        public SimilarityComparer(Dictionary<long, float> scores) => _scores = scores;

        /// <summary>
        /// y is compared with x, the reverse order, so higher scores come first.
        /// </summary>
        public int Compare(object x, object y) => Score(_scores, y).CompareTo(Score(_scores, x));
    }
}
