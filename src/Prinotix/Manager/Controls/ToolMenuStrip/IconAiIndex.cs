using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Prinotix.Manager.ColorProvider;
using Prinotix.Proxy;
using Prinotix.Shared;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    /// <summary>
    /// Lazily-loaded, thread-safe in-memory index over the active DB's icon embeddings.
    /// Powers the AI features of the toolbar icon picker. Read-only with respect to the DB.
    ///
    /// The snapshot (provider + vectors) is published in one volatile field, so concurrent
    /// callers always query the vectors of one provider, never a torn pair.
    /// </summary>
    internal static class IconAiIndex
    {
        /// <summary>
        /// Similarity floor applied to the dot product of two unit vectors, so it is a cosine; a
        /// match scoring exactly 0.10 is kept.
        /// </summary>
        public const float MinSimilarity = 0.10f;

        /// <summary>Pre-filter candidate count.</summary>
        public const int FilterTopK = 60;
        /// <summary>
        /// Default list length each name ranks to in Suggest before the rank-wise merge.
        /// </summary>
        public const int SuggestPerName = 30;
        /// <summary>
        /// At most this many distinct cleaned names are searched per Suggest call; later names are
        /// dropped, not queued.
        /// </summary>
        public const int SuggestMaxNames = 20;

        /// <summary>
        /// Max concurrent text encoder calls; bounds native memory and CPU.
        /// </summary>
        public const int MaxParallelQueries = 2;
        /// <summary>
        /// Shared by every search path, so Search, Top1, Top1ForNames and Suggest together never
        /// run more than two encoder calls at once.
        /// </summary>
        private static readonly SemaphoreSlim _querySlots = new SemaphoreSlim(MaxParallelQueries, MaxParallelQueries);

        /// <summary>
        /// Count of in-flight interactive searches (user queries and batched name lookups).
        /// </summary>
        private static int _interactiveQueries;
        /// <summary>
        /// Counts both user queries and RunInteractive batches; any value above zero reads as
        /// active.
        /// </summary>
        public static bool IsInteractiveQueryActive => Volatile.Read(ref _interactiveQueries) > 0;

        private static Func<ColorProvider.ColorProvider> _colorProviderGetter;
        /// <summary>
        /// The bool is the userQuery flag from Search; the batched name paths always pass false.
        /// </summary>
        private static Func<string, bool, float[]> _textEncoder; // (text, userQuery)

        /// <summary>
        /// Immutable pairing of provider and vectors, so replacing the pair is a single reference
        /// write and readers never see one provider's vectors under another.
        /// </summary>
        private sealed class Snapshot
        {
            public Snapshot(ColorProvider.ColorProvider provider, Dictionary<long, float[]> vectors)
            {
                Provider = provider;
                Vectors = vectors;
            }

            public ColorProvider.ColorProvider Provider { get; }
            public Dictionary<long, float[]> Vectors { get; }
        }

        /// <summary>Volatile snapshot — readers never block behind a DB load in progress.</summary>
        private static volatile Snapshot _snapshot;
        private static readonly object _loadLock = new object();

        /// <summary>Wire the provider getter and the text encoder.</summary>
        public static void Initialize(Func<ColorProvider.ColorProvider> colorProviderGetter,
                                      Func<string, bool, float[]> textEncoder)
        {
            _colorProviderGetter = colorProviderGetter;
            _textEncoder = textEncoder;
            // Rewiring may point at a different encoder or DB, so any snapshot built before it is
            // dropped.
            Invalidate();
        }

        /// <summary>True when the getters are wired and the model is installed.</summary>
        public static bool IsAvailable => _colorProviderGetter != null
                                          && _textEncoder != null
                                          && AssetAIQuery.IsInstalled();

        /// <summary>Drop the cached snapshot (next query reloads).</summary>
        public static void Invalidate()
        {
            // Taken under the load lock so it cannot interleave with a load or patch that is about
            // to publish.
            lock (_loadLock) { _snapshot = null; }
        }

        /// <summary>
        /// Patch a batch of freshly-written icon vectors into the loaded snapshot, so later
        /// queries see them immediately — no re-read. Only when the loaded snapshot belongs to
        /// the same provider; otherwise the next query rebuilds from the provider.
        /// </summary>
        public static void AddOrUpdate(ColorProvider.ColorProvider provider,
                                       IDictionary<long, float[]> vectors)
        {
            if (provider == null || vectors == null || vectors.Count == 0)
                return;

            lock (_loadLock)
            {
                var cur = _snapshot;
                // A patch for another provider, or one with nothing loaded, is dropped; the next
                // GetVectors loads that provider's rows from the DB, which is expected to include
                // the new vectors.
                if (cur == null || !ReferenceEquals(cur.Provider, provider))
                    return;
                // Copy-on-write: readers may be iterating the current dictionary without a lock,
                // so it is never mutated in place.
                var updated = new Dictionary<long, float[]>(cur.Vectors);
                foreach (var kv in vectors)
                    updated[kv.Key] = kv.Value;
                _snapshot = new Snapshot(provider, updated);
            }
        }

        /// <summary>
        /// What a node's text is reduced to for querying. Strips digits, `_`, `-`, `.` and
        /// square/round brackets, collapses whitespace and expands `&` to "and".
        /// Returns null when fewer than two characters remain.
        /// </summary>
        public static string CleanName(string nodeText)
        {
            if (string.IsNullOrWhiteSpace(nodeText))
                return null;
            // Example: "Wall_01 (copy)" becomes "Wall    copy " here, then "Wall copy".
            string t = Regex.Replace(nodeText, @"[\d_\-\.\[\]\(\)]+", " ");
            t = Regex.Replace(t, @"\s{2,}", " ").Trim();
            // Runs after whitespace collapsing, so "Nuts & Bolts" and "Nuts&&Bolts" both become
            // "Nuts and Bolts".
            t = Regex.Replace(t, @"\s*\&{1,}\s*", " and ").Trim();
            // A single remaining letter, like "A" from "A_12", is treated as having no usable
            // name.
            return t.Length >= 2 ? t : null;
        }

        /// <summary>
        /// Rank icons against a free-text query, descending. <paramref name="userQuery"/> true
        /// marks this as the user's own query text; it is passed on to the text encoder and
        /// counts as an interactive query while it runs.
        /// </summary>
        public static List<IconAiMatch> Search(ColorProvider.ColorProvider provider, string text, int topK, float minSimilarity = MinSimilarity, bool userQuery = false, CancellationToken cancellation = default)
        {
            if (!userQuery)
                return SearchCore(provider, text, topK, minSimilarity, false, cancellation);

            // Decremented in finally, so an encoder exception cannot leave
            // IsInteractiveQueryActive stuck true.
            Interlocked.Increment(ref _interactiveQueries);
            try
            {
                return SearchCore(provider, text, topK, minSimilarity, true, cancellation);
            }
            finally { Interlocked.Decrement(ref _interactiveQueries); }
        }

        private static List<IconAiMatch> SearchCore(ColorProvider.ColorProvider provider, string text, int topK, float minSimilarity, bool userQuery, CancellationToken cancellation)
        {
            var results = new List<IconAiMatch>();
            if (provider == null || string.IsNullOrWhiteSpace(text) || !IsAvailable)
                return results;

            // Loaded before taking a query slot, so a slow first DB load does not hold one of the
            // two encoder slots.
            var vectors = GetVectors(provider);
            if (vectors.Count == 0)
                return results;

            // Query slot: bounds concurrent encoder calls. Cancel-responsive.
            try { _querySlots.Wait(cancellation); }
            catch (OperationCanceledException) { return results; }

            float[] q;
            try
            {
                // Cancellation may arrive while waiting for the slot; checked again to skip the
                // expensive encoder call.
                if (cancellation.IsCancellationRequested)
                    return results;
                q = _textEncoder(text.Trim(), userQuery);
            }
            catch (Exception ex)
            {
                // Encoder failures are logged and reported as no matches rather than thrown to the
                // picker.
                Logging.Instance.Error(ex, "IconAiIndex.Search: text query failed");
                return results;
            }
            finally
            {
                // Released as soon as encoding ends; the scoring loop below runs outside the slot
                // and needs no encoder.
                _querySlots.Release();
            }

            if (q == null || q.Length == 0)
                return results;
            // Clone: normalize a private copy, never the encoder's array.
            q = (float[])q.Clone();
            Normalize(q);

            foreach (var kv in vectors)
            {
                var v = kv.Value;
                // Stored vectors of another dimension, such as from an earlier model, are skipped
                // instead of scored.
                if (v.Length != q.Length)
                    continue;
                float sim = 0f;
                // Both sides are unit length here, so this sum is the cosine, within roughly [-1,
                // 1].
                for (int i = 0; i < q.Length; i++) sim += q[i] * v[i];
                if (sim >= minSimilarity)
                    results.Add(new IconAiMatch { IconId = kv.Key, Score = sim });
            }

            results.Sort((a, b) => b.Score.CompareTo(a.Score));
            // A topK of zero or less leaves the full list; it is never trimmed below zero items.
            if (results.Count > topK)
                results.RemoveRange(topK, results.Count - topK);
            return results;
        }

        /// <summary>
        /// Best icon match for a node name (<see cref="CleanName"/> first, then the
        /// >= <see cref="MinSimilarity"/> floor). Null when the name can't be cleaned or
        /// nothing clears the floor.
        /// </summary>
        public static IconAiMatch? Top1(ColorProvider.ColorProvider provider, string nodeText)
        {
            string name = CleanName(nodeText);
            if (name == null)
                return null;
            var matches = Search(provider, name, topK: 1, minSimilarity: MinSimilarity);
            return matches.Count > 0 ? matches[0] : (IconAiMatch?)null;
        }

        /// <summary>
        /// One batched best-icon pass for a set of node names: cleaned-name dedup →
        /// bounded-parallel lookups → >= <see cref="MinSimilarity"/> floor. Keys are the
        /// cleaned names that got a match.
        /// </summary>
        public static Dictionary<string, IconAiMatch> Top1ForNames(ColorProvider.ColorProvider provider, IEnumerable<string> nodeTexts)
        {
            // Case-insensitive dedup, so "Door" and "door" cost one search and share one result
            // key.
            var names = nodeTexts
                .Select(CleanName)
                .Where(n => n != null)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Written from several worker threads at once, hence concurrent; copied to a plain
            // dictionary before returning.
            var result = new ConcurrentDictionary<string, IconAiMatch>(StringComparer.OrdinalIgnoreCase);

            RunInteractive(names.Count, CancellationToken.None, i =>
            {
                var matches = SearchCore(provider, names[i], topK: 1, minSimilarity: MinSimilarity,
                    userQuery: false, cancellation: CancellationToken.None);
                if (matches.Count > 0)
                    result[names[i]] = matches[0];
            });

            return new Dictionary<string, IconAiMatch>(result, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Icon suggestions for a set of node names: every name ranks in parallel (bounded),
        /// then the lists are merged by rank (position 0 of every name, then position 1, ...),
        /// de-duplicated, so no single name's icons monopolize the result. Ids only.
        /// </summary>
        public static List<long> Suggest(ColorProvider.ColorProvider provider, IEnumerable<string> nodeTexts, CancellationToken cancellation, int perNameCount = SuggestPerName)
        {
            var names = nodeTexts
                .Select(CleanName)
                .Where(n => n != null)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(SuggestMaxNames)
                .ToList();

            // One slot per name index, so each worker writes only its own element and no lock is
            // needed.
            var perName = new List<IconAiMatch>[names.Count];
            RunInteractive(names.Count, cancellation, i =>
            {
                perName[i] = SearchCore(provider, names[i], perNameCount, MinSimilarity, userQuery: false, cancellation: cancellation);
            });

            // A cancelled run may hold only some names' lists, so partial results are discarded in
            // favour of an empty list.
            if (cancellation.IsCancellationRequested)
                return new List<long>();

            var perNameResults = perName.Where(l => l != null && l.Count > 0).ToList();
            var merged = new List<long>();
            var seenIds = new HashSet<long>();
            // Example: lists [a,b] and [c,a,d] merge to a, c, b, d; the second a is already seen.
            for (int rank = 0; perNameResults.Any(l => rank < l.Count); rank++)
                foreach (var list in perNameResults)
                    if (rank < list.Count && seenIds.Add(list[rank].IconId))
                        merged.Add(list[rank].IconId);
            return merged;
        }

        /// <summary>
        /// Run action(i) for i in [0, count) on a bounded set of dedicated background threads
        /// and wait for them. The threads share one counter; cancellation stops dispensing
        /// further items.
        /// </summary>
        private static void RunInteractive(int count, CancellationToken cancellation, Action<int> action)
        {
            // Returns before touching the counter, so an empty name list never flags an
            // interactive query.
            if (count <= 0)
                return;
            Interlocked.Increment(ref _interactiveQueries);
            try
            {
                // Starts at -1 so the first Interlocked.Increment hands out index 0; each index
                // goes to exactly one thread.
                int next = -1;
                // No more threads than items; with one name a single thread is started.
                int threadCount = Math.Min(MaxParallelQueries, count);
                var threads = new Thread[threadCount];
                for (int t = 0; t < threadCount; t++)
                {
                    threads[t] = new Thread(() =>
                    {
                        try
                        {
                            int i;
                            while (!cancellation.IsCancellationRequested && (i = Interlocked.Increment(ref next)) < count)
                                action(i);
                        }
                        catch (Exception ex)
                        {
                            // An exception stops only the failing thread's loop; other threads
                            // keep taking indices, so its remaining items fall to them.
                            Logging.Instance.Error(ex, "IconAiIndex: interactive query failed");
                        }
                    }) { IsBackground = true, Priority = ThreadPriority.AboveNormal, Name = "IconAiQuery" };
                    threads[t].Start();
                }

                // Blocks the caller until every item is done or cancellation stops dispensing, so
                // per-name results are complete on return.
                foreach (var th in threads)
                    th.Join();
            }
            finally
            {
                Interlocked.Decrement(ref _interactiveQueries);
            }
        }

        /// <summary>
        /// In-place L2 normalization (dot product == cosine then); no-op on zero vectors.
        /// </summary>
        public static void Normalize(float[] v)
        {
            double sum = 0;
            // Summed in double to limit rounding over long vectors before the single float scale.
            for (int i = 0; i < v.Length; i++) sum += v[i] * v[i];
            // An all-zero vector stays zero and scores 0 against everything, below the default
            // floor.
            if (sum <= 0) return;
            float inv = (float)(1.0 / Math.Sqrt(sum));
            for (int i = 0; i < v.Length; i++) v[i] *= inv;
        }

        private static Dictionary<long, float[]> GetVectors(ColorProvider.ColorProvider provider)
        {
            var snap = _snapshot;
            // Lock-free fast path: the common case is one volatile read with no contention.
            if (snap != null && ReferenceEquals(snap.Provider, provider))
                return snap.Vectors;

            lock (_loadLock)
            {
                // Re-check under the lock: another thread may have just published this
                // provider's snapshot — reuse it instead of reloading all rows.
                snap = _snapshot;
                if (snap != null && ReferenceEquals(snap.Provider, provider))
                    return snap.Vectors;

                // Built locally; readers keep seeing the previous snapshot until the
                // complete build is published below.
                var vectors = new Dictionary<long, float[]>();
                bool dbAvailable = false;
                try
                {
                    if (provider.HasIconEmbeddingColumn())
                    {
                        using (var dt = provider.LoadIconEmbeddings())
                        {
                            // A non-null table with a recorded connector error is treated as a
                            // failed load, not an empty index.
                            if (dt != null && provider.Connector.LastError == null)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    var bytes = row["embedding"] as byte[];
                                    if (bytes == null)
                                        continue;
                                    var v = IconEmbeddingCodec.Decode(bytes);
                                    if (v == null)
                                        continue;
                                    // normalized once here, so Search never renormalizes
                                    // stored vectors per query
                                    Normalize(v);
                                    // A duplicate ID keeps the last row read.
                                    vectors[Convert.ToInt64(row["ID"])] = v;
                                }
                                dbAvailable = true;
                            }
                            else
                            {
                                Logging.Instance.Warn("IconAiIndex: can\'t load icon embeddings: " + provider.Connector.LastError?.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "IconAiIndex: can\'t load icon embeddings");
                }

                // Don't publish the index if this DB's load failed.
                if (!dbAvailable)
                    return vectors;
                else
                    Logging.Instance.Debug($"IconAiIndex: loaded {vectors.Count} icon embeddings");

                // Published only after the whole build, including an empty one from a DB that
                // loaded but had no rows.
                _snapshot = new Snapshot(provider, vectors);
                return vectors;
            }
        }
    }
}
