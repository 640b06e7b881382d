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
using System.Security.Cryptography;
using System.Threading;
using Prinotix.Proxy;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Provides a service for interacting with the database, including data retrieval and manipulation operations.
    /// </summary>
    /// <remarks>The DbService class serves as a central point for executing database commands and queries,
    /// retrieving aggregated data based on various criteria, and performing targeted data deletions. This service
    /// is suitable for scenarios such as generating statistics, filtering data, and managing database cleanup tasks.</remarks>
    public abstract partial class DbService : IDisposable
    {
        #region mirror repair coordination

        /// <summary>
        /// Repairs mirror ids right after a failed incremental write or a busy deferred resync.
        /// Reads the rows back from the source database. Returns false when the mirror stays
        /// unfixed -- the caller then defers the whole set for the delayed resync.
        /// </summary>
        private bool SyncMirrorIdsFromSource(string sqlitePath, IReadOnlyCollection<long> ids, TimeSpan waitTimeout)
        {
            // An empty set has nothing to repair and counts as success, so the caller defers
            // nothing. A blank path or a missing connector cannot be repaired here and is reported
            // as a failure.
            if (ids == null || ids.Count == 0) return true;
            if (string.IsNullOrWhiteSpace(sqlitePath) || DbConnector == null) return false;
            using (Mutex mutex = CreateMirrorMutex(sqlitePath))
            {
                // A timeout returns false without touching the file. The caller then defers these
                // ids for the delayed resync instead of losing them.
                if (!TryAcquireMirrorMutex(mutex, waitTimeout, sqlitePath))
                {
                    Logging.Instance.Warn(
                        $"SyncMirrorIdsFromSource: timed out waiting for mirror '{sqlitePath}', {ids.Count} id(s) left to the mirror watchdog");
                    return false;
                }
                try
                {
                    // A mirror file that no longer exists, or one this database does not own, has
                    // nothing to keep in step. Reporting success stops the ids from being retried
                    // against it forever.
                    if (!File.Exists(sqlitePath)) return true;
                    if (!IsMirrorOwnedLocked(sqlitePath)) return true; // retired/foreign: nothing to repair

                    // The ids are split by the source read: those that still have an embedding get
                    // rewritten, and those with no row, or a null id or embedding, get deleted
                    // from the mirror.
                    Dictionary<long, byte[]> source = ReadSourceEmbeddings(ids);
                    List<(long FileDataId, byte[] Embedding)> present =
                        new List<(long, byte[])>(source.Count);
                    foreach (KeyValuePair<long, byte[]> kv in source)
                        present.Add((kv.Key, kv.Value));

                    List<long> vanished = new List<long>();
                    foreach (long id in ids)
                        if (!source.ContainsKey(id)) vanished.Add(id);

                    // Only a failed write of the surviving rows reports failure. The deletes below
                    // are not attempted in that case, so the whole set is retried together.
                    if (present.Count > 0 && !WriteIncrementalEmbeddingsLocked(sqlitePath, present))
                        return false;

                    if (vanished.Count > 0)
                    {
                        // Vanished ids are also dropped from the in-memory binary cache, so
                        // searches stop returning rows the mirror no longer holds.
                        DeleteMirrorRows(sqlitePath, vanished);
                        RemoveFromBinaryCache(sqlitePath, vanished);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed source read, becomes false so the caller
                    // can defer the ids. The mutex is still released in the finally block.
                    Logging.Instance.Error(ex, $"SyncMirrorIdsFromSource failed: {sqlitePath}");
                    return false;
                }
                finally { mutex.ReleaseMutex(); }
            }
        }

        /// <summary>
        /// Reads the embedding blobs from the source database for the given ids.
        /// </summary>
        private Dictionary<long, byte[]> ReadSourceEmbeddings(IReadOnlyCollection<long> ids)
        {
            // The ids are read in chunks of filesSplitSize so that no single IN list grows with
            // the size of the set.
            const int chunk = filesSplitSize;
            Dictionary<long, byte[]> result = new Dictionary<long, byte[]>(ids.Count);
            List<long> all = new List<long>(ids);
            for (int offset = 0; offset < all.Count; offset += chunk)
            {
                List<long> part = all.GetRange(offset, Math.Min(chunk, all.Count - offset));
                string sql =
                    $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding} " +
                    $"WHERE {Column.FileDataId} IN ({string.Join(",", part)})";
                // The callback may never run, for example when the connector fails before opening
                // a reader. readerOpened tells that case apart from an empty result, which would
                // otherwise look like every id had vanished.
                bool readerOpened = false;
                Exception readError = null;
                DbConnector.ExecuteReader(sql, null, reader =>
                {
                    readerOpened = true;
                    try
                    {
                        while (reader.Read())
                        {
                            // A row with a null id or a null embedding is left out of the result.
                            // The caller therefore treats that id as vanished and deletes its
                            // mirror row.
                            if (reader.IsDBNull(0) || reader.IsDBNull(1)) continue;
                            result[reader.GetInt64(0)] = (byte[])reader.GetValue(1);
                        }
                    }
                    catch (Exception ex)
                    {
                        readError = ex;
                        throw;
                    }
                });
                // A failed or unopened read throws rather than returning a partial dictionary. A
                // partial result would make the caller delete mirror rows that still exist in the
                // source.
                if (readError != null || !readerOpened)
                {
                    throw new InvalidOperationException(
                        $"Reading {Tables.filedata_embedding} for {part.Count} id(s) failed", readError ?? DbConnector.LastError);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes mirror rows whose source row is gone. Loads vec0 so the rows of the vector
        /// table are deleted together with the metadata rows.
        /// </summary>
        private static void DeleteMirrorRows(string sqlitePath, IReadOnlyCollection<long> ids)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";"))
            {
                conn.Open();
                bool hasVecTable = TableExists(conn, VecItemsTable);
                if (hasVecTable)
                {
                    string vecDll = ResolveVecExtensionPath();
                    // Without the extension the vec0 virtual table cannot be written, so only the
                    // metadata rows are deleted.
                    if (vecDll == null) hasVecTable = false; // cannot manipulate the virtual table
                    else { conn.EnableExtensions(true); conn.LoadExtension(vecDll, "sqlite3_vec_init"); }
                }
                // Both deletes run in one transaction, so the metadata and vector rows of an id
                // disappear together or not at all.
                using (SQLiteTransaction tx = conn.BeginTransaction())
                {
                    using (SQLiteCommand meta = conn.CreateCommand())
                    using (SQLiteCommand vec = hasVecTable ? conn.CreateCommand() : null)
                    {
                        meta.Transaction = tx;
                        meta.CommandText = $"DELETE FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} = @id;";
                        SQLiteParameter pMeta = meta.CreateParameter(); pMeta.ParameterName = "@id"; meta.Parameters.Add(pMeta);
                        // Each prepared statement is reused for every id, with only its parameter
                        // value changing.
                        meta.Prepare();
                        DbParameter pVec = null;
                        if (hasVecTable)
                        {
                            vec.Transaction = tx;
                            vec.CommandText = $"DELETE FROM {VecItemsTable} WHERE {Column.ID} = @id;";
                            pVec = vec.CreateParameter(); pVec.ParameterName = "@id"; vec.Parameters.Add(pVec);
                            vec.Prepare();
                        }
                        foreach (long id in ids)
                        {
                            pMeta.Value = id;
                            meta.ExecuteNonQuery();
                            if (hasVecTable) { pVec.Value = id; vec.ExecuteNonQuery(); }
                        }
                        tx.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Registers ids whose incremental update could not reach the mirror and starts a background
        /// drain that resyncs them from the source. While a drain of the mirror is pending, new ids
        /// are only added to its set.
        /// </summary>
        private void DeferMirrorResync(string sqlitePath, IEnumerable<(long FileDataId, byte[] Embedding)> rows)
        {
            bool start;
            int pendingCount;
            lock (_deferredMirrorLock)
            {
                HashSet<long> set;
                // The first caller for a path creates the set and becomes responsible for starting
                // the drainer. Later callers only add ids to that set.
                start = !_deferredMirrorIds.TryGetValue(sqlitePath, out set);
                if (start)
                {
                    set = new HashSet<long>();
                    _deferredMirrorIds[sqlitePath] = set;
                }
                foreach ((long FileDataId, byte[] Embedding) row in rows)
                    set.Add(row.FileDataId);
                pendingCount = set.Count;
            }
            // Only one drainer runs per mirror. It keeps looping until the set is empty, so ids
            // added now are picked up by its next pass.
            if (!start) return; // a drain of this mirror is already pending

            Logging.Instance.Info(
                $"WriteIncrementalEmbeddings: mirror '{sqlitePath}' is busy or the write failed, {pendingCount} id(s) deferred for resync from source");

            Thread drainer = new Thread(() => DrainDeferredMirrorResync(sqlitePath))
                             { IsBackground = true, Name = "EmbeddingMirrorDeferredResync" };
            drainer.Start();
        }

        /// <summary>
        /// Re-reads the deferred ids from the source and rewrites their mirror rows. A busy or
        /// failed attempt is retried with the configured delays before the mirror is marked
        /// for a rebuild.
        /// </summary>
        private void DrainDeferredMirrorResync(string sqlitePath)
        {
            try
            {
                while (true)
                {
                    long[] ids;
                    lock (_deferredMirrorLock)
                    {
                        HashSet<long> set;
                        // The entry is removed under the same lock that DeferMirrorResync uses.
                        // Once it is gone, the next deferral starts a new drainer rather than
                        // adding to a set nobody reads.
                        if (!_deferredMirrorIds.TryGetValue(sqlitePath, out set) || set.Count == 0)
                        {
                            _deferredMirrorIds.Remove(sqlitePath);
                            return; // nothing left to do for this mirror
                        }
                        ids = new long[set.Count];
                        set.CopyTo(ids);
                        // Clearing the set, instead of removing it, lets ids that arrive during
                        // this attempt collect for the next pass while the entry still tells
                        // DeferMirrorResync that a drain is pending.
                        set.Clear();
                    }
                    bool synced = false;
                    for (int attempt = 0; ; attempt++)
                    {
                        try { synced = SyncMirrorIdsFromSource(sqlitePath, ids, MirrorRebuildWaitTimeout); }
                        catch (Exception ex)
                        {
                            Logging.Instance.Warn($"Deferred mirror resync attempt {attempt + 1} threw: {ex.Message}");
                            synced = false;
                        }
                        // This makes DeferredResyncRetryDelays.Length + 1 attempts in total. For
                        // example, three delays give four attempts and three sleeps, with no sleep
                        // after the last failure.
                        if (synced || attempt >= DeferredResyncRetryDelays.Length) break;
                        TimeSpan wait = DeferredResyncRetryDelays[attempt];
                        Logging.Instance.Warn(
                            $"Deferred mirror resync of {ids.Length} id(s) failed (attempt {attempt + 1}), retrying in {wait.TotalSeconds:F0} s: '{sqlitePath}'");
                        Thread.Sleep(wait);
                    }
                    if (synced)
                    {
                        Logging.Instance.Info(
                            $"WriteIncrementalEmbeddings: {ids.Length} deferred id(s) synced into mirror '{sqlitePath}'");
                    }
                    else
                    {
                        // Ids that still fail after every attempt are not re-queued. Marking the
                        // mirror for a rebuild is the only recovery left for them.
                        MarkMirrorNeedsRebuild(sqlitePath,
                            $"{ids.Length} deferred incremental update(s) failed after {DeferredResyncRetryDelays.Length + 1} attempts");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, $"Deferred mirror resync failed: {sqlitePath}");
                // After an unexpected error, every pending id for this mirror is dropped and a
                // rebuild is requested, so the mirror is not left silently stale.
                lock (_deferredMirrorLock) { _deferredMirrorIds.Remove(sqlitePath); }
                MarkMirrorNeedsRebuild(sqlitePath, "deferred incremental updates were dropped after an unexpected error");
            }
        }

        /// <summary>
        /// Reports whether the mirror was published incomplete, belongs to another database, or no
        /// longer matches the source. Legacy mirrors without a source identity must be adopted
        /// before they can stay.
        /// </summary>
        public bool MirrorNeedsRebuild(string sqlitePath, long sourceRowCount, out string reason)
        {
            reason = null;
            if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath))
            {
                reason = "mirror file missing";
                return true;
            }

            string markerReason;
            // A rebuild marker takes priority over every other check. The marker's own reason is
            // passed on to the caller.
            if (TryReadRebuildMarker(sqlitePath, out _, out markerReason))
            {
                reason = "forced rebuild requested: " + markerReason;
                return true;
            }

            string source;
            MirrorSourceState state = GetMirrorSourceState(sqlitePath, out source);
            if (state == MirrorSourceState.Foreign)
            {
                reason = "mirror was built from another database: " + source;
                return true;
            }
            if (state == MirrorSourceState.Unreadable)
            {
                reason = "mirror metadata unreadable";
                return true;
            }
            if (state == MirrorSourceState.Legacy)
            {
                string detail;
                // A legacy mirror may stay only when it can be adopted. After a successful
                // adoption the structural checks below still apply.
                if (!TryAdoptLegacyMirror(sqlitePath, out detail))
                {
                    reason = "legacy mirror without source identity: " + detail;
                    return true;
                }
            }

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;"))
                {
                    conn.Open();
                    // Column check: current mirrors have exactly FILE_DATA_ID + EMBEDDING.
                    int colCount = 0;
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = $"PRAGMA table_info({Tables.filedata_embedding});";
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            while (r.Read()) colCount++;
                        }
                    }
                    // A missing table gives a column count of 0, so it is also reported as a
                    // mismatch.
                    if (colCount != 2)
                    {
                        reason = $"column count mismatch: mirror={colCount} expected=2";
                        return true;
                    }
                    long mirrorRows;
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = $"SELECT COUNT(*) FROM {Tables.filedata_embedding};";
                        mirrorRows = Convert.ToInt64(cmd.ExecuteScalar());
                    }
                    // The row count must match the source exactly. Both missing rows and extra
                    // rows trigger a rebuild.
                    if (mirrorRows != sourceRowCount)
                    {
                        reason = $"row count mismatch: mirror={mirrorRows} source={sourceRowCount}";
                        return true;
                    }
                    if (VecItemsSchemaOutdated(conn))
                    {
                        reason = "vec_items outdated (pre-int8 float32 schema)";
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                reason = "check failed: " + ex.Message;
                return true;
            }
        }

        /// <summary>
        /// True when the mirror's vec_items table definition no longer mentions the int8 vector type.
        /// </summary>
        private static bool VecItemsSchemaOutdated(SQLiteConnection conn)
        {
            if (!TableExists(conn, VecItemsTable)) return false; // no virtual table: nothing outdated
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE name = @n;";
                SQLiteParameter p = cmd.CreateParameter();
                p.ParameterName = "@n"; p.Value = VecItemsTable;
                cmd.Parameters.Add(p);
                string sql = cmd.ExecuteScalar() as string;
                // The schema counts as outdated only when a definition exists and does not contain
                // "int8[". An empty or null definition counts as current.
                return !string.IsNullOrEmpty(sql) && sql.IndexOf("int8[", StringComparison.OrdinalIgnoreCase) < 0;
            }
        }

        /// <summary>
        /// Schema check for a mirror file: true when its vec_items table predates the int8 embedding
        /// optimisation (declares float32 instead of int8 vectors). A missing file or table counts as
        /// not outdated; any failure reading the schema counts as not outdated.
        /// </summary>
        public static bool VecItemsSchemaOutdated(string sqlitePath)
        {
            if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath)) return false;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;"))
                {
                    conn.Open();
                    return VecItemsSchemaOutdated(conn);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"VecItemsSchemaOutdated check failed for '{sqlitePath}': {ex.Message}");
                // Read failures are logged and reported as not outdated, so this check alone never
                // forces a rebuild.
                return false;
            }
        }

        #endregion

        #region search

        /// <summary>
        /// Finds the <paramref name="topK"/> most similar <see cref="Tables.filedata_embedding"/> rows of a standalone
        /// embedding mirror file, using the vec0 index to pick the candidates.
        /// The query embedding is L2-normalized first, matching the stored rows.
        /// </summary>
        public List<SimilarItem> FindSimilarInEmbeddingMirror(string sqlitePath,
            float[] queryEmbedding, int topK = 100, long excludeFileDataId = -1)
        {
            bool coversAll;
            return FindSimilarInEmbeddingMirror(
                sqlitePath, queryEmbedding, topK, excludeFileDataId,
                float.NegativeInfinity, null, out coversAll);
        }

        /// <summary>
        /// Gated variant: the vec0 scan overfetches up to the maximum k, and only re-ranked rows that
        /// reach <paramref name="minSimilarity"/> and pass <paramref name="gate"/> are returned.
        /// <paramref name="coversAll"/> is false when rows beyond the limited scan may still match.
        /// </summary>
        private List<SimilarItem> FindSimilarInEmbeddingMirror(string sqlitePath, float[] queryEmbedding,
            int topK, long excludeFileDataId, float minSimilarity, EmbeddingGate gate, out bool coversAll)
        {
            coversAll = true;
            List<SimilarItem> results = new List<SimilarItem>(topK);
            if (queryEmbedding == null || queryEmbedding.Length == 0 || topK <= 0
                || string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath))
                return results;

            string vecDll = ResolveVecExtensionPath();
            if (vecDll == null) throw new InvalidOperationException("vec0 extension (vec0.dll) not available");

            // The query is normalized into a copy, so the caller's array is left unchanged. The
            // int8 query is built from the normalized values to match the quantized index.
            float[] q = NormalizeCopy(queryEmbedding);
            byte[] qQ = QuantizeInt8Unit(q);

            // Without a gate the scan overfetches so re-ranking has room to reorder results. For
            // example, topK 10 gives k = (10+1)*2 = 22, capped at VecMaxK; the +1 covers the
            // excluded id. With a gate, many rows may be filtered out, so the scan uses the full
            // VecMaxK.
            int effectiveK = gate != null ? VecMaxK : Math.Min((topK + 1) * 2, VecMaxK);
            Stopwatch swTotal = Stopwatch.StartNew();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;"))
            {
                Stopwatch swOpen = Stopwatch.StartNew();
                conn.Open();
                swOpen.Stop();

                if (!TableExists(conn, VecItemsTable))
                    throw new InvalidOperationException($"{VecItemsTable} table not found in mirror '{sqlitePath}'");

                Stopwatch swExt = Stopwatch.StartNew();
                conn.EnableExtensions(true);
                conn.LoadExtension(vecDll, "sqlite3_vec_init");
                swExt.Stop();

                long vecScanMs, rerankMs;
                List<long> candidateIds = new List<long>(effectiveK);
                // The excluded id still counts toward kRowCount. The count must be compared with
                // the k the scan was asked for, not with the number of candidates kept.
                int kRowCount = 0; // total vec0 rows the overfetch returned, including the excluded one
                Stopwatch swScan = Stopwatch.StartNew();

                // Phase 1: match the query (int8) against the int8 vector index.
                using (SQLiteCommand vecCmd = conn.CreateCommand())
                {
                    vecCmd.CommandText =
                        $"SELECT {Column.ID}, distance FROM {VecItemsTable} " +
                        $"WHERE {Column.Embedding} MATCH vec_int8(@q) AND k = @k ORDER BY distance;";
                    SQLiteParameter p1 = vecCmd.CreateParameter();
                    p1.ParameterName = "@q"; p1.Value = qQ;
                    vecCmd.Parameters.Add(p1);
                    SQLiteParameter p2 = vecCmd.CreateParameter();
                    p2.ParameterName = "@k"; p2.Value = effectiveK;
                    vecCmd.Parameters.Add(p2);

                    using (SQLiteDataReader reader = vecCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            kRowCount++;
                            long id = reader.GetInt64(0);
                            if (id == excludeFileDataId) continue;
                            candidateIds.Add(id);
                        }
                    }
                }
                swScan.Stop();
                vecScanMs = swScan.ElapsedMilliseconds;

                // Phase 2: re-rank candidates against the stored half-precision embeddings.
                Stopwatch swRerank = Stopwatch.StartNew();
                // rawMax starts at +infinity and keeps the lowest re-ranked score. If there are no
                // candidates it stays at +infinity, and only the row-count test can then set
                // coversAll.
                float rawMax = float.PositiveInfinity; // weakest re-ranked score among the candidates
                for (int offset = 0; offset < candidateIds.Count; offset += filesSplitSize)
                {
                    List<long> chunk = candidateIds.GetRange(offset, Math.Min(filesSplitSize, candidateIds.Count - offset));
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText =
                            $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding} " +
                            $"WHERE {Column.FileDataId} IN ({string.Join(",", chunk)})";
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(1)) continue;
                                byte[] blob = (byte[])reader.GetValue(1);
                                // A blob whose dimension differs from the query's is skipped
                                // rather than compared element by element.
                                int dim = blob.Length / 2; // two bytes per half-precision dimension
                                if (dim != q.Length) continue; // defensive: skip incompatible dimension
                                float sim = CosineFromHalfBlob(q, blob, dim);
                                // The weakest score is tracked before filtering. The coverage test
                                // below needs the score of the whole scanned set, not only of the
                                // rows that were kept.
                                if (sim < rawMax) rawMax = sim;
                                // Prefilter point: rows below the threshold or failing the gate are dropped.
                                if (gate != null && (sim < minSimilarity || !gate.Passes(blob, dim))) continue;
                                results.Add(new SimilarItem { FileDataId = reader.GetInt64(0), Similarity = sim });
                            }
                        }
                    }
                }

                // Candidates come back in chunk order, so the full list is sorted by similarity,
                // highest first, before it is cut to topK.
                results.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
                if (results.Count > topK) results.RemoveRange(topK, results.Count - topK);
                swRerank.Stop();
                rerankMs = swRerank.ElapsedMilliseconds;

                // The limited scan covers everything when it returned fewer than k rows, or when its
                // weakest re-ranked score stays clearly below the threshold.
                coversAll = kRowCount < effectiveK || rawMax < minSimilarity - ApproxSimilarityMargin;
                swTotal.Stop();
                Logging.Instance.Info(
                    $"FindSimilarInEmbeddingMirror (int8+rerank): total={swTotal.ElapsedMilliseconds}ms " +
                    $"(open={swOpen.ElapsedMilliseconds}ms, loadExt={swExt.ElapsedMilliseconds}ms, scan={vecScanMs}ms, " +
                    $"rerank={rerankMs}ms/{candidateIds.Count}), overfetchK={effectiveK}, topK={topK}, results={results.Count}" +
                    (gate != null ? $", gated, coversAll={coversAll}" : string.Empty));
            }
            return results;
        }

        /// <summary>
        /// Exact cosine top-K scan directly on the standalone mirror FastContent table.
        /// This skips the vec0 index and the source database.
        /// </summary>
        private List<SimilarItem> FindSimilarByEmbeddingExactScanOfMirror(string sqlitePath, float[] q,
            int topK, long excludeFileDataId, float minSimilarity, EmbeddingGate gate)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The list holds at most topK items and is sorted only at the end. heapMin holds the
            // score a new row must beat once the list is full.
            List<SimilarItem> heap = new List<SimilarItem>(topK + 1);
            float heapMin = float.NegativeInfinity;
            int scannedRows = 0;

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding}";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            scannedRows++;
                            if (reader.IsDBNull(1)) continue;
                            long fileDataId = reader.GetInt64(0);
                            if (fileDataId == excludeFileDataId) continue;

                            byte[] blob = (byte[])reader.GetValue(1);
                            int dim = blob.Length / 2;
                            if (dim != q.Length) continue;

                            // Cosine from the half-precision blob, then the prefilter gate.
                            float sim = CosineFromHalfBlob(q, blob, dim);
                            // The threshold test and the heap-minimum test come before the gate,
                            // so gate.Passes runs only for rows that could actually enter the
                            // result.
                            if (sim < minSimilarity) continue; // prefilter point
                            if (heap.Count >= topK && sim <= heapMin) continue;
                            if (gate != null && !gate.Passes(blob, dim)) continue;

                            HeapOffer(heap, topK, new SimilarItem { FileDataId = fileDataId, Similarity = sim }, ref heapMin);
                        }
                    }
                }
            }

            heap.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
            Logging.Instance.Info(
                $"FindSimilarByEmbeddingExactScanOfMirror: total={sw.ElapsedMilliseconds}ms, scanned={scannedRows}, results={heap.Count}");
            return heap;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Returns true when a table with the given name exists in the current database.
        /// </summary>
        private static bool TableExists(SQLiteConnection conn, string tableName)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @n;";
                SQLiteParameter p = cmd.CreateParameter();
                p.ParameterName = "@n"; p.Value = tableName;
                cmd.Parameters.Add(p);
                // sqlite_master is filtered by type 'table'. A vec0 virtual table is listed there
                // with that type.
                return cmd.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Quantizes an L2-normalized float32 vector to int8 symmetric (scale 127, values clamped to
        /// [-1, 1]) as raw bytes, for the query side of the int8 vector index.
        /// </summary>
        private static byte[] QuantizeInt8Unit(float[] normalized)
        {
            byte[] q = new byte[normalized.Length];
            for (int i = 0; i < normalized.Length; i++)
            {
                float v = Math.Max(-1f, Math.Min(1f, normalized[i]));
                // The value is rounded first and then cast through sbyte to get its
                // two's-complement byte. For example, 1.0 becomes 127 (0x7F) and -1.0 becomes
                // -127, stored as 0x81. The clamp keeps the result within -127..127.
                q[i] = (byte)(sbyte)Math.Round(v * 127f);
            }
            return q;
        }

        /// <summary>Runs a statement on the connection with a throwaway command.</summary>
        private static void Exec(SQLiteConnection conn, string sql)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns (creating if needed) the per-path signal that gates concurrent searches on a still
        /// loading vector cache.
        /// </summary>
        private static ManualResetEventSlim GetOrResetLoadSignal(string sqlitePath)
        {
            // This method takes no lock itself. The shown caller invokes it while holding
            // _vectorCachesMapLock.
            ManualResetEventSlim signal;
            if (!_vectorCacheLoadSignals.TryGetValue(sqlitePath, out signal))
            {
                signal = new ManualResetEventSlim(false);
                _vectorCacheLoadSignals[sqlitePath] = signal;
            }
            else
            {
                // Fresh generation: queued searches wait for THIS load, never inherit a past one.
                signal.Reset();
            }
            return signal;
        }

        /// <summary>Wakes every search queued on the load of this mirror.</summary>
        private static void SignalVectorCacheLoadDone(string sqlitePath)
        {
            ManualResetEventSlim signal;
            lock (_vectorCachesMapLock)
                _vectorCacheLoadSignals.TryGetValue(sqlitePath, out signal);
            // A path with no registered signal is simply skipped.
            if (signal != null) signal.Set();
        }

        /// <summary>Number of 64-bit words used by a <paramref name="dim"/>-dim sign bit vector.</summary>
        private static int WordsPerVecFor(int dim) { return (dim + 63) / 64; }

        /// <summary>Packs the sign bits of an L2-normalized vector into 64-bit words (bit = 1 when value &gt;= 0).</summary>
        private static ulong[] PackSignBits(float[] normalized, int wordsPerVec)
        {
            ulong[] bits = new ulong[wordsPerVec];
            for (int i = 0; i < normalized.Length; i++)
            {
                // Zero counts as a set bit, so an all-zero vector packs to all ones across its
                // used bits.
                if (normalized[i] >= 0)
                    bits[i / 64] |= 1UL << (i % 64);
            }
            return bits;
        }

        /// <summary>Population count of a 64-bit word (number of set bits).</summary>
        private static int PopCount(ulong x)
        {
            // This counts bits in parallel: first per 2-bit field, then per 4-bit field, then per
            // byte. The final multiply sums the eight byte counts into the top byte, and the shift
            // by 56 reads it out.
            x -= (x >> 1) & 0x5555555555555555UL;
            x = (x & 0x3333333333333333UL) + ((x >> 2) & 0x3333333333333333UL);
            x = (x + (x >> 4)) & 0x0F0F0F0F0F0F0F0FUL;
            return (int)((x * 0x0101010101010101UL) >> 56);
        }

        /// <summary>Hamming distance (count of differing bits) between two packed bit vectors of equal length.</summary>
        private static int Hamming(ulong[] a, ulong[] b)
        {
            int d = 0;
            // Only a.Length words are compared, so b must have at least as many words as a.
            for (int i = 0; i < a.Length; i++)
                d += PopCount(a[i] ^ b[i]);
            return d;
        }

        /// <summary>
        /// int8 dot product: widens the sbytes to 32 bit lanes and multiply-accumulates over SIMD
        /// vectors, falling back to a scalar loop without hardware acceleration.
        /// </summary>
        private static int DotInt8(sbyte[] a, sbyte[] b)
        {
            int sum = 0;
            int i = 0;
            int step = Vector<sbyte>.Count;
            // The SIMD path loads whole Vector<sbyte> blocks. It runs only when at least one full
            // block fits, and end = Length - step keeps every load in bounds.
            if (Vector.IsHardwareAccelerated && a.Length >= step)
            {
                Vector<int> acc = Vector<int>.Zero;
                int end = a.Length - step;
                while (i <= end)
                {
                    Vector.Widen(new Vector<sbyte>(a, i), out Vector<short> a0, out Vector<short> a1);
                    Vector.Widen(new Vector<sbyte>(b, i), out Vector<short> b0, out Vector<short> b1);
                    // The products are computed in 16-bit lanes, where the largest is 128*128 =
                    // 16384 and cannot overflow. They are then widened to 32 bits before
                    // accumulating, so long vectors do not overflow the sum.
                    Vector.Widen(a0 * b0, out Vector<int> p0, out Vector<int> p1);
                    Vector.Widen(a1 * b1, out Vector<int> p2, out Vector<int> p3);
                    acc += p0 + p1 + p2 + p3;
                    i += step;
                }
                // The dot product with a vector of ones sums all 32-bit accumulator lanes.
                sum = Vector.Dot(acc, Vector<int>.One);
            }
            for (; i < a.Length; i++) sum += a[i] * b[i]; // scalar tail / no-SIMD fallback
            return sum;
        }

        /// <summary>
        /// Quantizes a vector to int8 symmetric, scaled so its largest magnitude maps to 127.
        /// The scale is returned so that dot(u,v) ~ dot(qu,qv) / (scaleU * scaleV).
        /// </summary>
        private static sbyte[] QuantizeInt8Scaled(float[] vector, out float scale)
        {
            float max = 0f;
            foreach (float v in vector) max = Math.Max(max, Math.Abs(v));
            // The largest magnitude is mapped to 127. For example, a maximum of 0.5 gives scale
            // 254. A vector that is all zero, or nearly so, uses scale 1 to avoid dividing by
            // zero.
            scale = max > 1e-12f ? 127f / max : 1f;
            sbyte[] q = new sbyte[vector.Length];
            for (int i = 0; i < vector.Length; i++)
                q[i] = (sbyte)Math.Round(Math.Max(-127f, Math.Min(127f, vector[i] * scale)));
            return q;
        }

        /// <summary>
        /// This matches QuantizeInt8Unit but returns signed values for in-memory dot products
        /// instead of raw bytes for the index.
        /// </summary>
        private static sbyte[] QuantizeInt8UnitSigned(float[] normalized)
        {
            sbyte[] q = new sbyte[normalized.Length];
            for (int i = 0; i < normalized.Length; i++)
            {
                float v = Math.Max(-1f, Math.Min(1f, normalized[i]));
                q[i] = (sbyte)Math.Round(v * 127f);
            }
            return q;
        }

        /// <summary>
        /// Starts an asynchronous load of the given mirror's binary cache on the .NET thread pool, for
        /// callers that know in advance they will search on it. A no-op when a load of this path is
        /// already registered.
        /// </summary>
        public void EnsureBinaryCacheInBackground(string sqlitePath)
        {
            if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath)) return;

            lock (_vectorCachesMapLock)
            {
                // Add fails when a load of this path is already in progress, which makes repeated
                // calls no-ops.
                if (!_vectorCacheLoadsInProgress.Add(sqlitePath)) return;
                // Reset before the worker thread even starts, so a search can never grab an already
                // fired signal from a past load of this path and read a half-filled cache.
                GetOrResetLoadSignal(sqlitePath);
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    bool published = false;
                    try
                    {
                        // LoadVectorCache sets published once the cache is visible. After that
                        // point its in-progress state is no longer cleaned up here.
                        LoadVectorCache(sqlitePath, ref published);
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error(ex, $"EnsureBinaryCacheInBackground failed: {sqlitePath}");
                    }
                    finally
                    {
                        // An unpublished or failed load clears all state for the path, so a later
                        // call can start a fresh load instead of finding it still marked as in
                        // progress.
                        if (!published)
                        {
                            lock (_vectorCachesMapLock)
                            {
                                _vectorCacheLoadsInProgress.Remove(sqlitePath);
                                _pendingDuringLoad.Remove(sqlitePath);
                                _vectorCaches.Remove(sqlitePath);
                            }
                        }
                    }
                }
                finally
                {
                    // The signal fires in the outer finally block whether the load succeeds or
                    // fails, so waiting searches are always released.
                    SignalVectorCacheLoadDone(sqlitePath);
                }
            });
        }

        #endregion

    }
}
