/*
 * Builds and queries an in-memory nearest-neighbour cache of embeddings read from a SQLite file,
 * and deletes directory nodes from the main database. LoadVectorCache scans the embeddings table
 * once and stores each normalized vector either as int8 codes or as packed sign bits, depending on
 * which fits InMemoryCacheMaxBytes. While that scan runs, UpdateBinaryCacheIncremental and
 * RemoveFromBinaryCache buffer their changes under _vectorCachesMapLock; the loader replays them
 * before it publishes the cache into _vectorCaches. The search methods take a cheap approximate
 * scan over the cache under its own lock, then reread the exact half-precision blobs and rerank by
 * cosine after that lock is released. A false return from a search means no cache result was
 * produced. DeleteNode and RemoveNodes clear _cache only after their deletes succeed.
 */
using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using VelroRen.Core.Connectors;
using VelroRen.Core.Types;
using Prinotix.Extensions;
using Prinotix.Proxy;
using Prinotix;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Provides comprehensive database service functionality including data access, caching, and batch operations.
    /// </summary>
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Reads all (id, embedding) rows of the mirror's embeddings table and
        /// caches the normalized vectors, quantized to int8 when the corpus
        /// fits InMemoryCacheMaxBytes, else as binary sign codes when those
        /// fit; otherwise no cache is kept. Ops recorded while the scan ran
        /// are reapplied before the cache is published.
        /// </summary>
        private void LoadVectorCache(string sqlitePath, ref bool handedOff)
        {
            Stopwatch sw = Stopwatch.StartNew();

            // The mirror is opened read-only, because this method only reads the embeddings table.
            using (var conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;"))
            {
                conn.Open();

                long total;
                using (var cmd = conn.CreateCommand())
                {
                    // This count includes rows whose embedding is NULL, so the size estimate below
                    // can be larger than the number of vectors that end up cached.
                    cmd.CommandText = string.Format("SELECT COUNT(*) FROM {0};", Tables.filedata_embedding);
                    total = Convert.ToInt64(cmd.ExecuteScalar());
                }

                int dim = 0;
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} IS NOT NULL LIMIT 1;", Column.Embedding, Tables.filedata_embedding, Column.Embedding);
                    if (cmd.ExecuteScalar() is byte[] first)
                    {
                        // The blob holds two bytes per half-precision component, so a 1536-byte
                        // blob gives dim = 768. Only the first non-null row sets the dimension,
                        // and rows of any other length are skipped later.
                        dim = first.Length / 2;
                    }
                }
                // This return leaves handedOff false and does not touch _vectorCaches, unlike the
                // too-large branch below, which also removes any existing entry.
                if (dim == 0 || total == 0)
                {
                    Logging.Instance.Warn("LoadVectorCache: empty mirror, skipping cache for '" + sqlitePath + "'");
                    return;
                }

                int words = WordsPerVecFor(dim);

                // Total in-memory cost for this corpus: int8 needs `dim`
                // bytes per vector; binary needs `words` ulongs per vector.
                long int8Bytes = total * (long)dim;
                long binaryBytes = total * (long)words * (long)sizeof(ulong);

                VectorCacheKind kind;

                // Int8 is preferred whenever it fits. For example, 100,000 vectors of 768 dims
                // cost 76,800,000 bytes as int8. Binary is tried only when that exceeds the cap.
                if (int8Bytes <= InMemoryCacheMaxBytes)
                {
                    kind = VectorCacheKind.Int8;
                }
                else if (binaryBytes <= InMemoryCacheMaxBytes)
                {
                    kind = VectorCacheKind.Binary;
                }
                else
                {
                    Logging.Instance.Warn("LoadVectorCache: corpus too large for in-memory cache even as binary "
                        + $"({binaryBytes / 1024 / 1024}MB > {InMemoryCacheMaxBytes / 1024 / 1024}MB cap) — " +
                        "skipping, search will use vec0/SQLite path for '" + sqlitePath + "'");

                    // Removing the entry keeps an earlier cache for this path from going on
                    // serving searches once the corpus has outgrown the cap.
                    lock (_vectorCachesMapLock)
                    {
                        _vectorCaches.Remove(sqlitePath);
                    }

                    return;
                }

                // SourceIdentity is recorded here and compared against the live database's
                // identity before a MySQL-backed search may use this cache.
                var fv = new VectorCache
                {
                    Kind = kind,
                    Dim = dim,
                    WordsPerVec = words,
                    SourceIdentity = ReadMirrorSourceIdentity(conn),
                };

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT {0}, {1} FROM {2}", Column.FileDataId, Column.Embedding, Tables.filedata_embedding);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Null blobs and blobs of a different length are skipped, so every
                            // cached vector has exactly Dim components.
                            if (r.IsDBNull(1))
                            {
                                continue;
                            }
                            byte[] blob = (byte[])r.GetValue(1);
                            if (blob.Length / 2 != dim)
                            {
                                continue;
                            }
                            // Vectors are normalized before quantizing, so a dot product between
                            // cached codes and a normalized query approximates cosine similarity.
                            float[] vec = NormalizeCopy(DecodeHalfBlob(blob));
                            long id = r.GetInt64(0);
                            // Ids and the vector list of the chosen kind are appended together, so
                            // position i in Ids always pairs with position i in the vector list.
                            if (kind == VectorCacheKind.Int8)
                            {
                                fv.Ids.Add(id);
                                fv.Int8Vectors.Add(QuantizeInt8UnitSigned(vec));
                            }
                            else
                            {
                                fv.Ids.Add(id);
                                fv.BinaryVectors.Add(PackSignBits(vec, words));
                            }
                        }
                    }
                }

                // IndexById maps each id to its position. If the same id appeared twice, the later
                // position wins.
                for (int i = 0; i < fv.Ids.Count; i++)
                {
                    fv.IndexById[fv.Ids[i]] = i;
                }

                // Reapply any mutation recorded in _pendingDuringLoad while
                // the scan above was reading, until none are left and the
                // entry is published. The loop keeps an op that lands
                // between two checks from living only in the pending buffer.
                int reapplied = 0;

                while (true)
                {
                    List<PendingOp> ops = null;

                    lock (_vectorCachesMapLock)
                    {
                        // The pending list is detached under the lock, so a writer arriving
                        // afterwards starts a fresh list, which the next pass of the loop picks
                        // up.
                        if (_pendingDuringLoad.TryGetValue(sqlitePath, out ops) && ops.Count > 0)
                        {
                            _pendingDuringLoad.Remove(sqlitePath);
                        }
                        else
                        {
                            _pendingDuringLoad.Remove(sqlitePath);
                            // Publishing the cache and clearing the in-progress mark happen under
                            // the same lock that writers check. Any later upsert or delete
                            // therefore goes straight to the published cache instead of the
                            // pending buffer.
                            _vectorCaches[sqlitePath] = fv;
                            _vectorCacheLoadsInProgress.Remove(sqlitePath);
                            // handedOff is set true only here, after a successful publish; every
                            // earlier return leaves it as the caller passed it.
                            handedOff = true;
                            break;
                        }
                    }

                    // Replay runs without cache.Lock, because fv has not been published yet and no
                    // other thread can reach it.
                    ApplyOpsToCache(fv, ops);
                    reapplied += ops.Count;
                }

                sw.Stop();
                Logging.Instance.Debug($"LoadVectorCache: loaded {fv.Count} vectors as {kind} " +
                    $"({fv.EstimatedBytes / 1024 / 1024}MB) " +
                    $"in {sw.ElapsedMilliseconds}ms" +
                    (reapplied > 0 ? $", reapplied {reapplied} pending op(s)" : "") +
                    " for '" + sqlitePath + "'");
            }
        }

        /// <summary>
        /// Applies a writer-side incremental upsert to the VectorCache for
        /// `sqlitePath`. This allows fresh embeddings to be visible to cache
        /// searches without requiring a manual re-warm.
        /// </summary>
        public void UpdateBinaryCacheIncremental(
            string sqlitePath,
            IEnumerable<(long fileDataId, byte[] embedding)> rows)
        {
            // Null, empty or whitespace paths and null row sets are ignored without error.
            if (string.IsNullOrWhiteSpace(sqlitePath) || rows == null)
            {
                return;
            }

            // The rows are materialized once, because they are counted, then enumerated under the
            // lock or after it, and a lazy source could yield different rows each time.
            var list = rows as ICollection<(long, byte[])>
                ?? new List<(long, byte[])>(rows);
            if (list.Count == 0)
            {
                return;
            }

            VectorCache cache;
            bool deferred;

            lock (_vectorCachesMapLock)
            {
                // While a load for this path is running, the rows are only recorded as pending
                // upserts, in arrival order. LoadVectorCache replays them before publishing.
                if (_vectorCacheLoadsInProgress.Contains(sqlitePath))
                {
                    if (!_pendingDuringLoad.TryGetValue(sqlitePath, out var ops))
                    {
                        ops = new List<PendingOp>();
                        _pendingDuringLoad[sqlitePath] = ops;
                    }
                    foreach (var (fileDataId, embedding) in list)
                    {
                        ops.Add(new PendingOp
                        {
                            FileDataId = fileDataId,
                            Embedding = embedding,
                            IsDelete = false,
                        });
                    }
                    deferred = true;
                    cache = null;
                }
                else
                {
                    deferred = false;
                    // With no load running and no cache for the path, the rows are dropped and
                    // nothing is recorded.
                    if (!_vectorCaches.TryGetValue(sqlitePath, out cache) || cache == null)
                    {
                        return;
                    }
                }
            }

            if (deferred)
            {
                return;
            }

            // Upserts take the per-cache lock, which is the same lock searches hold while
            // scanning, so a search never sees a half-applied batch.
            lock (cache.Lock)
            {
                foreach (var (fileDataId, embedding) in list)
                {
                    ApplyUpsertToCache(cache, fileDataId, embedding);
                }
            }
        }

        /// <summary>
        /// Shared decode -> normalize -> quantize -> cache-insert step
        /// used by both the pending-op replay and the incremental update.
        /// </summary>
        private static void ApplyUpsertToCache(
            VectorCache cache, long fileDataId, byte[] embedding)
        {
            // Null or empty blobs are skipped rather than treated as deletes.
            if (embedding == null || embedding.Length == 0)
            {
                return;
            }
            float[] vec = NormalizeCopy(DecodeHalfBlob(embedding));
            // An embedding whose decoded length differs from the cache's dimension is ignored, so
            // a mixed-dimension writer cannot corrupt the vector lists.
            if (vec.Length != cache.Dim)
            {
                return;
            }
            // The vector is encoded in the form matching the cache kind; the other slot is passed
            // as null.
            if (cache.Kind == VectorCacheKind.Int8)
            {
                cache.Upsert(fileDataId, QuantizeInt8UnitSigned(vec), null);
            }
            else
            {
                cache.Upsert(fileDataId, null, PackSignBits(vec, cache.WordsPerVec));
            }
        }

        /// <summary>
        /// Replays ops that were recorded while a vector cache load
        /// scan was in flight, in their original order so an upsert
        /// that arrived after a delete still wins.
        /// </summary>
        private static void ApplyOpsToCache(VectorCache cache, List<PendingOp> ops)
        {
            foreach (var op in ops)
            {
                if (op.IsDelete)
                {
                    cache.Remove(op.FileDataId);
                }
                else
                {
                    ApplyUpsertToCache(cache, op.FileDataId, op.Embedding);
                }
            }
        }

        /// <summary>
        /// Drops the specified fileDataIds from the mirror's VectorCache,
        /// keeping the in-memory index in sync with the mirror.
        /// </summary>
        public void RemoveFromBinaryCache(string sqlitePath, IEnumerable<long> ids)
        {
            if (string.IsNullOrWhiteSpace(sqlitePath) || ids == null)
            {
                return;
            }

            // As with upserts, ids are materialized so a lazy sequence is enumerated exactly once.
            var list = ids as ICollection<long> ?? new List<long>(ids);
            if (list.Count == 0)
            {
                return;
            }

            VectorCache cache;
            bool deferred;

            lock (_vectorCachesMapLock)
            {
                // Deletes during a load become pending ops marked IsDelete, queued in the same
                // list as upserts so replay keeps their relative order.
                if (_vectorCacheLoadsInProgress.Contains(sqlitePath))
                {
                    if (!_pendingDuringLoad.TryGetValue(sqlitePath, out var ops))
                    {
                        ops = new List<PendingOp>();
                        _pendingDuringLoad[sqlitePath] = ops;
                    }
                    foreach (long fileDataId in list)
                    {
                        ops.Add(new PendingOp
                        {
                            FileDataId = fileDataId,
                            Embedding = null,
                            IsDelete = true,
                        });
                    }
                    deferred = true;
                    cache = null;
                }
                else
                {
                    deferred = false;
                    if (!_vectorCaches.TryGetValue(sqlitePath, out cache) || cache == null)
                    {
                        return;
                    }
                }
            }

            if (deferred)
            {
                return;
            }

            // Removal happens under the cache lock, so it cannot interleave with a running scan.
            lock (cache.Lock)
            {
                foreach (long fileDataId in list)
                {
                    cache.Remove(fileDataId);
                }
            }
        }

        /// <summary>
        /// The file the in-memory cache reads from: the embedding mirror
        /// when one is configured (MySQL), else the live database (SQLite).
        /// </summary>
        private string GetVectorCacheSourcePath()
        {
            if (DbConnector is Connectors.MySqlConnector)
            {
                return EmbeddingMirrorPath;
            }
            // Any connector other than the two checked yields null here, and so does a SQLite
            // connector whose path is null.
            return (DbConnector as SQLiteConnector)?.DatabasePath;
        }

        private bool TryFindSimilarByEmbeddingInMemory(
            string sqlitePath,
            float[] queryEmbedding,
            int topK,
            long excludeFileDataId,
            float minSimilarity,
            EmbeddingGate gate,
            out List<SimilarItem> result)
        {
            result = null;
            // Invalid input returns false with result left null, the same signal as a missing
            // cache.
            if (string.IsNullOrWhiteSpace(sqlitePath) || queryEmbedding == null || queryEmbedding.Length == 0 || topK <= 0)
            {
                return false;
            }

            // Snapshot the current cache under the map lock.
            VectorCache cache;
            ManualResetEventSlim loadSignal = null;
            // The cache and, if a load is running, its completion signal are looked up together
            // under the map lock, so the snapshot is consistent.
            lock (_vectorCachesMapLock)
            {
                _vectorCaches.TryGetValue(sqlitePath, out cache);
                if (cache == null || cache.Count == 0)
                {
                    // Initial load hasn't finished — wait for it before
                    // falling back.
                    if (_vectorCacheLoadsInProgress.Contains(sqlitePath))
                    {
                        _vectorCacheLoadSignals.TryGetValue(sqlitePath, out loadSignal);
                    }
                }
            }

            if (cache == null || cache.Count == 0)
            {
                if (loadSignal != null)
                {
                    // The wait happens outside the map lock, because the loader needs that lock to
                    // publish. Holding it here would block the loader until the timeout. On
                    // timeout the method still rechecks, in case the load has just published.
                    if (!loadSignal.Wait(VectorCacheLoadWaitTimeoutMs))
                    {
                        Logging.Instance.Warn($"TryFindSimilarByEmbeddingInMemory: cache warm-up wait timed out ({VectorCacheLoadWaitTimeoutMs}ms) for '{sqlitePath}', falling back");
                    }

                    lock (_vectorCachesMapLock)
                    {
                        _vectorCaches.TryGetValue(sqlitePath, out cache);
                    }
                }
            }

            if (cache == null || cache.Count == 0)
            {
                // No usable cache: none loaded, or the load outlasted the wait.
                return false;
            }

            if (gate != null && cache.Kind != VectorCacheKind.Int8)
            {
                // Binary sign codes cannot evaluate the noise gate as a
                // pre-filter, so gated scans on a binary cache fall back.
                Logging.Instance.Debug("TryFindSimilarByEmbeddingInMemory: binary cache cannot pre-filter the noise gate, falling back");
                return false;
            }

            if (DbConnector is Connectors.MySqlConnector)
            {
                // A cache loaded from another database must not serve this
                // one: bypass when the cache's source identity doesn't match
                // this database's.
                string dbIdentity = GetDatabaseIdentity(this);
                // A null database identity also bypasses the cache, since it cannot be matched to
                // the cache's source.
                if (dbIdentity == null || !StringComparer.Ordinal.Equals(cache.SourceIdentity, dbIdentity))
                {
                    Logging.Instance.Debug("TryFindSimilarByEmbeddingInMemory: cache of '" + sqlitePath +
                        "' was loaded from '" + cache.SourceIdentity + "', not '" + dbIdentity + "', falling back");
                    return false;
                }
            }

            // The query is normalized so its int8 and sign encodings are on the same scale as the
            // cached vectors.
            float[] q = NormalizeCopy(queryEmbedding);

            var sw = Stopwatch.StartNew();
            VectorCacheKind kind;
            List<long> selectedIds = null;
            // Gated candidates in ascending approximate-score order, with
            // their approximate similarities, for the chunked exact rerank.
            List<long> gatedIds = null;
            List<float> gatedApprox = null;

            lock (cache.Lock)
            {
                kind = cache.Kind;
                int n = cache.Count;
                // Each parallel iteration writes only its own slot of scores, so the array needs
                // no locking.
                var scores = new int[n];
                int k;

                var scanSw = Stopwatch.StartNew();

                if (kind == VectorCacheKind.Int8)
                {
                    sbyte[] q8 = QuantizeInt8UnitSigned(q);
                    var cachedVectors = cache.Int8Vectors;

                    if (gate == null)
                    {
                        Parallel.For(0, n, i =>
                        {
                            scores[i] = DotInt8(cachedVectors[i], q8);
                        });
                    }
                    else
                    {
                        // A row stays eligible only when both its query dot and
                        // its gate dot clear their thresholds, each lowered by
                        // its approximation margin; the rest get IneligibleScore.
                        sbyte[] gateQ8 = QuantizeInt8Scaled(gate.Vector, out float gateDt);
                        // Both thresholds are moved onto the integer dot scale. For example, with
                        // minSimilarity 0.8 and an ApproxSimilarityMargin of 0.05, minQuery = 0.75
                        // × 127 × 127 ≈ 12097.
                        float minQuery = (minSimilarity - ApproxSimilarityMargin) * 127f * 127f;
                        float minGate = (gate.Min - ApproxGateMargin) * 127f * gateDt;

                        Parallel.For(0, n, i =>
                        {
                            int score = DotInt8(cachedVectors[i], q8);
                            // The gate dot is computed only for rows whose query dot already
                            // clears minQuery, because the && short-circuits.
                            scores[i] = score >= minQuery && DotInt8(cachedVectors[i], gateQ8) >= minGate
                                ? score
                                : IneligibleScore;
                        });
                    }

                    // k is the overfetch size, which covers the inexact int8 scores. In the gated
                    // branch below it is only logged, and all eligible rows are kept.
                    k = Math.Min(topK * Int8OverfetchMultiplier, n);
                }
                else
                {
                    ulong[] qBits = PackSignBits(q, cache.WordsPerVec);
                    var cachedVectors = cache.BinaryVectors;

                    Parallel.For(0, n, i =>
                    {
                        // Hamming distance between sign codes is already lower-is-better, so the
                        // binary path needs no negation.
                        scores[i] = Hamming(cachedVectors[i], qBits);
                    });

                    k = Math.Min(topK * BinaryOverfetchMultiplier, n);
                }

                scanSw.Stop();

                if (kind == VectorCacheKind.Int8)
                {
                    // Negate the dots in place so lower is better, as with
                    // Hamming distance; IneligibleScore becomes int.MaxValue.
                    for (int i = 0; i < n; i++)
                    {
                        scores[i] = -scores[i];
                    }
                }

                var selectSw = Stopwatch.StartNew();

                // The gated path keeps every eligible row sorted by approximate score instead of a
                // fixed k. This lets the chunked rerank read as deep as it needs to fill topK rows
                // that pass the gate.
                if (gate != null)
                {
                    int candidateCount = 0;
                    for (int i = 0; i < n; i++)
                    {
                        if (scores[i] != int.MaxValue)
                        {
                            candidateCount++;
                        }
                    }

                    int[] order = new int[candidateCount];
                    int[] orderScores = new int[candidateCount];
                    int c = 0;
                    for (int i = 0; i < n; i++)
                    {
                        if (scores[i] != int.MaxValue)
                        {
                            orderScores[c] = scores[i];
                            order[c] = i;
                            c++;
                        }
                    }
                    // Ascending negated int8 dot = descending quantized cosine.
                    Array.Sort(orderScores, order);

                    gatedIds = new List<long>(candidateCount);
                    gatedApprox = new List<float>(candidateCount);
                    for (int j = 0; j < candidateCount; j++)
                    {
                        long id = cache.Ids[order[j]];
                        if (id != excludeFileDataId)
                        {
                            gatedIds.Add(id);
                            // 16129 is 127 × 127, the same scale minQuery uses, so dividing maps
                            // the int8 dot back to an approximate cosine. A negated score of
                            // -12700 becomes about 0.787.
                            gatedApprox.Add(-orderScores[j] / 16129f);
                        }
                    }
                }
                else
                {
                    // Scores are already lower-is-better for both kinds here: negated int8 dots or
                    // Hamming distances.
                    int[] selectedIdx = SelectSmallestIndices(scores, n, k);

                    selectedIds = new List<long>(selectedIdx.Length);
                    foreach (int idx in selectedIdx)
                    {
                        long id = cache.Ids[idx];
                        // The excluded id is dropped after selection, so the candidate list can
                        // hold one fewer than k.
                        if (id != excludeFileDataId)
                        {
                            selectedIds.Add(id);
                        }
                    }
                }

                selectSw.Stop();

                Logging.Instance.Info($"Search In Memory ({kind}): scan={scanSw.ElapsedMilliseconds}ms");

                Logging.Instance.Debug($"TryFindSimilarByEmbeddingInMemory ({kind}): scan={scanSw.ElapsedMilliseconds}ms/{n}, " +
                    $"select={selectSw.ElapsedMilliseconds}ms, overfetchK={k}, topK={topK}");
            }

            var rerankSw = Stopwatch.StartNew();

            List<SimilarItem> rerank;
            int checkedCount;

            if (gatedIds != null)
            {
                // Approx-order chunked early exit (see RerankGatedInChunks)
                rerank = RerankGatedInChunks(
                    batch => ReadEmbeddingsFromMirror(sqlitePath, batch),
                    q,
                    topK,
                    minSimilarity,
                    gate,
                    gatedIds,
                    gatedApprox,
                    out checkedCount);
            }
            else
            {
                // The exact blobs are read after the cache lock is released, so the database read
                // does not block cache updates or other scans.
                var embeddingMap = ReadEmbeddingsFromMirror(sqlitePath, selectedIds);

                rerank = new List<SimilarItem>(embeddingMap.Count);
                foreach (var kvp in embeddingMap)
                {
                    int dim = kvp.Value.Length / 2;
                    if (dim != q.Length)
                    {
                        continue;
                    }

                    // The exact cosine uses the full half-precision blob, so the final ranking and
                    // the minSimilarity cut do not depend on quantization error.
                    float sim = CosineFromHalfBlob(q, kvp.Value, dim);

                    if (sim < minSimilarity)
                    {
                        continue;
                    }

                    rerank.Add(new SimilarItem { FileDataId = kvp.Key, Similarity = sim });
                }
                rerank.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
                // Sorting by descending similarity and then trimming keeps only the topK best.
                if (rerank.Count > topK)
                {
                    rerank.RemoveRange(topK, rerank.Count - topK);
                }
                // checkedCount here is the number of candidates requested from the mirror, which
                // can exceed the number of blobs returned.
                checkedCount = selectedIds.Count;
            }

            // ResolvePaths runs on the trimmed list only, so it sees at most topK items.
            ResolvePaths(rerank);

            rerankSw.Stop();
            sw.Stop();

            Logging.Instance.Debug($"TryFindSimilarByEmbeddingInMemory ({kind}): total={sw.ElapsedMilliseconds}ms " +
                $"(rerank={rerankSw.ElapsedMilliseconds}ms/{checkedCount}), results={rerank.Count}");

            result = rerank;
            return true;
        }

        /// <summary>
        /// Multiple-query batch of TryFindSimilarByEmbeddingInMemory for
        /// the int8 path. One pass over the vector store scores and
        /// selects candidates for all queries, then the float reads and
        /// cosine rerank run per query.
        /// </summary>
        private bool TryFindNearestBatchInMemory(
            string sqlitePath,
            IReadOnlyList<float[]> queries,
            int topK,
            IReadOnlyList<long> excludeIds,
            out List<List<SimilarItem>> result)
        {
            result = null;

            if (string.IsNullOrWhiteSpace(sqlitePath) || queries == null || queries.Count == 0 || topK <= 0)
            {
                return false;
            }

            VectorCache cache;
            ManualResetEventSlim loadSignal = null;
            lock (_vectorCachesMapLock)
            {
                _vectorCaches.TryGetValue(sqlitePath, out cache);
                if (cache == null || cache.Count == 0)
                {
                    if (_vectorCacheLoadsInProgress.Contains(sqlitePath))
                    {
                        _vectorCacheLoadSignals.TryGetValue(sqlitePath, out loadSignal);
                    }
                }
            }

            if (cache == null || cache.Count == 0)
            {
                if (loadSignal != null)
                {
                    if (!loadSignal.Wait(VectorCacheLoadWaitTimeoutMs))
                    {
                        Logging.Instance.Warn($"TryFindNearestBatchInMemory: cache warm-up wait timed out ({VectorCacheLoadWaitTimeoutMs}ms) for '{sqlitePath}'");
                    }

                    lock (_vectorCachesMapLock)
                    {
                        _vectorCaches.TryGetValue(sqlitePath, out cache);
                    }
                }
            }

            // A binary cache, or no cache after the wait, makes the whole batch return false.
            if (cache == null || cache.Count == 0 || cache.Kind != VectorCacheKind.Int8)
            {
                // The batch path serves only the int8 cache.
                return false;
            }

            if (DbConnector is Connectors.MySqlConnector)
            {
                string dbIdentity = GetDatabaseIdentity(this);
                if (dbIdentity == null || !StringComparer.Ordinal.Equals(cache.SourceIdentity, dbIdentity))
                {
                    return false;
                }
            }

            int queryCount = queries.Count;
            float[][] normalized = new float[queryCount][];
            sbyte[][] quantized = new sbyte[queryCount][];
            for (int q = 0; q < queryCount; q++)
            {
                // A single null query or one with the wrong dimension fails the entire batch,
                // rather than skipping that query.
                if (queries[q] == null || queries[q].Length != cache.Dim)
                {
                    return false;
                }
                normalized[q] = NormalizeCopy(queries[q]);
                quantized[q] = QuantizeInt8UnitSigned(normalized[q]);
            }

            var selectedIds = new List<long>[queryCount];
            var sw = Stopwatch.StartNew();

            lock (cache.Lock)
            {
                int n = cache.Count;
                var cachedVectors = cache.Int8Vectors;

                // The score matrix takes queryCount × n ints. For example, 8 queries over
                // 1,000,000 vectors hold 8,000,000 ints, about 32 MB.
                var scores = new int[queryCount][];
                for (int q = 0; q < queryCount; q++)
                {
                    scores[q] = new int[n];
                }

                // Corpus-major: each cache vector is read once and its dot
                // computed for every query.
                Parallel.ForEach(
                    Partitioner.Create(0, n, 2048),
                    range =>
                {
                    // Each range of up to 2048 cache rows writes only column i of every query's
                    // array, so ranges never write the same slot.
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        sbyte[] v = cachedVectors[i];
                        for (int q = 0; q < queryCount; q++)
                        {
                            // The dot is negated here, at scoring time, so SelectSmallestIndices
                            // returns the highest-similarity rows.
                            scores[q][i] = -DotInt8(v, quantized[q]);
                        }
                    }
                });

                int k = Math.Min(topK * Int8OverfetchMultiplier, n);
                // Take the k smallest negated dots (highest int8 similarity)
                // per query, dropping that query's excluded id.
                for (int q = 0; q < queryCount; q++)
                {
                    // A missing or shorter excludeIds list gives -1 for the remaining queries.
                    long excludeId = excludeIds != null && q < excludeIds.Count ? excludeIds[q] : -1;
                    int[] selected = SelectSmallestIndices(scores[q], n, k);
                    var ids = new List<long>(selected.Length);
                    foreach (int idx in selected)
                    {
                        long id = cache.Ids[idx];
                        if (id != excludeId)
                        {
                            ids.Add(id);
                        }
                    }
                    selectedIds[q] = ids;
                }
            }
            sw.Stop();

            var rerankSw = Stopwatch.StartNew();
            var output = new List<List<SimilarItem>>(queryCount);
            for (int q = 0; q < queryCount; q++)
            {
                // The float-blob load and cosine rerank run after the cache
                // lock has been released.
                var embeddingMap = ReadEmbeddingsFromMirror(sqlitePath, selectedIds[q]);

                var rerank = new List<SimilarItem>(embeddingMap.Count);
                // Unlike the single-query path, the batch rerank applies no minSimilarity cut, so
                // every candidate of matching dimension is scored and kept until the topK trim.
                foreach (var kvp in embeddingMap)
                {
                    int dim = kvp.Value.Length / 2;
                    if (dim != normalized[q].Length)
                    {
                        continue;
                    }
                    rerank.Add(new SimilarItem
                    {
                        FileDataId = kvp.Key,
                        Similarity = CosineFromHalfBlob(normalized[q], kvp.Value, dim)
                    });
                }
                rerank.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
                if (rerank.Count > topK)
                {
                    rerank.RemoveRange(topK, rerank.Count - topK);
                }
                ResolvePaths(rerank);
                output.Add(rerank);
            }
            rerankSw.Stop();
            Logging.Instance.Info($"Search In Memory batch ({queryCount} queries): scan={sw.ElapsedMilliseconds}ms, rerank={rerankSw.ElapsedMilliseconds}ms");

            result = output;
            return true;
        }

        /// <summary>
        /// Exact float rerank over gate candidates given in descending
        /// approximate-similarity order: reads embeddings in chunks that
        /// double in size, keeps the topK best that reach minSimilarity and
        /// pass the gate, and stops once the next candidate's approximate
        /// similarity plus ApproxSimilarityMargin can no longer beat the
        /// current K-th best.
        /// </summary>
        internal static List<SimilarItem> RerankGatedInChunks(
            Func<List<long>, IDictionary<long, byte[]>> readEmbeddings,
            float[] q, int topK, float minSimilarity, EmbeddingGate gate,
            List<long> ids, List<float> approxSimilarity, out int checkedCount)
        {
            // heap holds at most topK items. worst tracks its lowest similarity once HeapOffer has
            // filled it, and stays at negative infinity before that.
            var heap = new List<SimilarItem>(topK + 1);
            float worst = float.NegativeInfinity;
            // Chunks start at twice topK and double each pass. With topK = 10, the reads are 20,
            // 40, 80, … ids, until the list ends or the exit test fires.
            int chunkSize = Math.Max(1, topK * 2);
            int position = 0;
            while (position < ids.Count)
            {
                // Candidates arrive in descending approximate order, so once the next one cannot
                // beat the current K-th best even with the margin added, none after it can either.
                if (heap.Count >= topK && approxSimilarity[position] + ApproxSimilarityMargin <= worst)
                {
                    break;
                }
                int count = Math.Min(chunkSize, ids.Count - position);
                var chunk = ids.GetRange(position, count);
                position += count;
                // Doubling keeps the number of mirror reads logarithmic in the candidate count
                // when many top candidates fail the gate.
                chunkSize *= 2;

                foreach (var kvp in readEmbeddings(chunk))
                {
                    int dim = kvp.Value.Length / 2;
                    if (dim != q.Length)
                    {
                        continue;
                    }
                    float sim = CosineFromHalfBlob(q, kvp.Value, dim);
                    if (sim < minSimilarity)
                    {
                        continue;
                    }

                    // A full heap cannot take a candidate that doesn't beat its
                    // worst entry, so skip the gate check for it.
                    if (heap.Count >= topK && sim <= worst)
                    {
                        continue;
                    }

                    // The gate is checked against the exact blob, so a candidate admitted by the
                    // approximate pre-filter can still be rejected here.
                    if (gate.Passes(kvp.Value, dim))
                    {
                        var item = new SimilarItem { FileDataId = kvp.Key, Similarity = sim };
                        HeapOffer(heap, topK, item, ref worst);
                    }
                }
            }
            // checkedCount is the number of ids sent to readEmbeddings, including any that
            // returned no blob or were filtered out. With an empty id list it is 0, and the result
            // is empty.
            checkedCount = position;
            heap.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
            return heap;
        }

        /// <summary>
        /// Returns the indices of the k smallest of the first
        /// <paramref name="n"/> entries of <paramref name="scores"/>, in
        /// ascending score order, using a bounded max-heap instead of a full
        /// sort. When k covers all entries, every index is returned sorted.
        /// </summary>
        private static int[] SelectSmallestIndices(int[] scores, int n, int k)
        {
            // This branch sorts the caller's scores array in place along with order, so afterwards
            // scores no longer lines up with cache indices.
            if (k >= n)
            {
                int[] order = new int[n];
                for (int i = 0; i < n; i++) order[i] = i;
                Array.Sort(scores, order);
                return order;
            }

            // The bounded heap keeps the current k smallest candidates, with the largest of them
            // at the root. Each later score is compared against that root alone. This branch reads
            // heap[0], so it needs k of at least 1.
            var heap = new int[k];
            int size = 0;

            for (int i = 0; i < n; i++)
            {
                // For example, with scores [5, 1, 4, 2] and k = 2, the heap takes 0 and 1, then 2
                // (4 < 5) replaces 0, then 3 (2 < 4) replaces 2, leaving indices 1 and 3.
                if (size < k)
                {
                    heap[size] = i;
                    HeapSiftUp(heap, size, scores);
                    size++;
                }
                else if (scores[i] < scores[heap[0]])
                {
                    // candidate beats the root: replace it and sift down
                    heap[0] = i;
                    HeapSiftDown(heap, 0, k, scores);
                }
            }

            // The heap order is not sorted, so the k survivors are copied and sorted by score. In
            // the example above this gives [1, 3].
            var selection = new int[k];
            System.Array.Copy(heap, selection, k);
            System.Array.Sort(selection, (a, b) => scores[a].CompareTo(scores[b]));

            return selection;
        }

        /// <summary>
        /// Max-heap sift-up: a newly added index rises while its score is greater than its
        /// parent's. Equal scores stop it, so the root is always the largest score.
        /// </summary>
        private static void HeapSiftUp(int[] heap, int pos, int[] scores)
        {
            while (pos > 0)
            {
                int parent = (pos - 1) / 2;
                // The parent of position p is (p - 1) / 2. For example, positions 3 and 4 both
                // have parent 1.
                if (scores[heap[pos]] <= scores[heap[parent]])
                {
                    break;
                }
                int swap = heap[pos];
                heap[pos] = heap[parent];
                heap[parent] = swap;
                pos = parent;
            }
        }

        /// <summary>
        /// Restores the max-heap after the root is replaced, by swapping downward with the larger
        /// child until neither child is larger.
        /// </summary>
        private static void HeapSiftDown(int[] heap, int pos, int size, int[] scores)
        {
            while (true)
            {
                int left = 2 * pos + 1;
                int right = 2 * pos + 2;
                int best = pos;

                // Root = worst = highest score = easiest to evict
                if (left < size && scores[heap[left]] > scores[heap[best]])
                {
                    best = left;
                }
                if (right < size && scores[heap[right]] > scores[heap[best]])
                {
                    best = right;
                }
                if (best == pos)
                {
                    break;
                }

                int swap = heap[pos];
                heap[pos] = heap[best];
                heap[best] = swap;
                pos = best;
            }
        }

        /// <summary>
        /// Removes the directory tree at <paramref name="targetPath"/>
        /// together with the file data and material libraries under it.
        /// </summary>
        /// <param name="targetPath"></param>
        public void DeleteNode(string targetPath)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            var fixedTargetPath = NormalizeDir(targetPath);
            // Two parameters are bound: the path exactly as given, and the normalized directory
            // path followed by "%" as a prefix pattern for everything under it.
            var parameters = new DbParameter[]
            {
                DbConnector.GetDbParameter($"@{Column.Path}", targetPath),
                DbConnector.GetDbParameter($"@fix{Column.Path}", fixedTargetPath + "%")
            };

            try
            {
                // do delete the matlib before directories, since some matslibs may be linked to file data ids that are in folders that the user is deleting
                DeleteMatLibUnderPath(parameters);
                DeleteDirectoriesUnderPath(parameters);
                DeleteFiledataUnderPath(parameters);
            }
            catch (Exception exception)
            {
                // Errors are logged and rethrown unchanged, so _cache is not cleared when a delete
                // fails.
                Logging.Instance.Error(exception);
                throw;
            }
            // _cache is cleared only after all three deletes succeed.
            _cache.Clear();
        }

        /// <summary>
        /// Method that deletes multiple nodes by their given IDs
        /// </summary>
        /// <param name="nodeIDs">Array of IDs</param>
        public void RemoveNodes(long[] nodeIDs, Tables table = Tables.directory)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            switch (table)
            {
                // Any table other than directory or directorydata is rejected before any id is
                // checked.
                default:
                    throw new ArgumentException(nameof(table) + $": Must be {Tables.directory} or {Tables.directorydata}");
                case Tables.directory:
                case Tables.directorydata:
                    var ids = nodeIDs.ToList();
                    // Ids of zero or below are dropped. A null nodeIDs array makes ToList throw
                    // ArgumentNullException before this point.
                    ids.RemoveAll(id => id <= 0);
                    if (ids.Count == 0)
                    {
                        // If no positive id remains, the call fails without touching the database
                        // or the cache.
                        throw new ArgumentOutOfRangeException(nameof(nodeIDs));
                    }

                    try
                    {
                        switch (table)
                        {
                            case Tables.directory:
                                RemoveDirectoryNodes(ids);
                                break;
                            case Tables.directorydata:
                                RemoveDirectorydataNodes(ids);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(table), table, null);
                        }
                    }
                    catch (Exception exception)
                    {
                        Logging.Instance.Error(exception);
                        throw;
                    }
                    break;
            }
            // As with DeleteNode, _cache is cleared only when the removal did not throw.
            _cache.Clear();
        }
    }
}
