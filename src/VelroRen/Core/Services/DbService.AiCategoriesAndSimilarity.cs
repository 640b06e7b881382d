using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.IO;
using Prinotix.Extensions;
using VelroRen.Core.Types;
using MySqlConnector;
using Prinotix.Manager;
using VelroRen.Core.Helpers;
using VelroRen.Core.Connectors;
using Prinotix.Proxy;
using Prinotix.Classes.Extensions;
using System.Numerics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Read the AI category rows of the current embedding version, each with the
        /// path of its linked entry (empty when there is none).
        /// </summary>
        public List<AiCategoryRow> GetAiCategoryRows()
        {
            // The LEFT JOIN keeps categories with no linked entry. Their FilePath comes back null
            // and becomes an empty string below.
            string query = string.Format("SELECT {0}.{1}, {2}.{3}, {4}.{5} ",
                Tables.directory, Column.ID,
                Tables.directory, Column.ParentId,
                Tables.directorydata, Column.Path)
                + string.Format("FROM {0} ", Tables.directory)
                + string.Format("LEFT JOIN {0} ON {1}.{2} = {3}.{4} ",
                    Tables.directorydata, Tables.directorydata, Column.ID,
                    Tables.directory, Column.DirectoryDataId)
                + string.Format("WHERE {0}.{1} = {2}",
                    Tables.directory, Column.DirectoryType, 7);

            var list = new List<AiCategoryRow>();

            using (DataTable table = DbConnector.GetTable(query))
            {
                // A failed read is reported through LastError even when a table is returned, so
                // both are checked.
                if (DbConnector.LastError != null || table == null)
                    throw new InvalidOperationException("Cannot read the AI categories", DbConnector.LastError);

                foreach (DataRow row in table.Rows)
                {
                    // Null ids become 0.
                    list.Add(new AiCategoryRow(
                        row.FieldConvert<long>(Column.ID) ?? 0L,
                        row.FieldConvert<long>(Column.ParentId) ?? 0L,
                        row.Field<string>(Column.Path) ?? string.Empty));
                }
            }

            return list;
        }

        /// <summary>
        /// Return up to <paramref name="limit"/> files stored under <paramref name="folderPath"/>,
        /// taken in turn from each first-level sub-folder (inside a sub-folder, files with a
        /// AIPreviewID come first, then by id). An optional <paramref name="accept"/> filter can
        /// drop files.
        /// </summary>
        public List<FolderSampleFile> GetFolderSampleFiles(string folderPath, int limit,
            DbCategory category, Func<string, bool> accept = null)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || limit <= 0)
                return new List<FolderSampleFile>();

            char separator = Path.DirectorySeparatorChar;
            // Trailing separators of both kinds are trimmed and exactly one is added back. "C:\a"
            // and "C:\a\" both become "C:\a\", so a sibling such as "C:\ab" never matches.
            string normalized = folderPath.TrimEnd(separator, '/') + separator;

            // `%` and `_` are LIKE wildcards and `|` is the escape character — escape them all.
            string pattern = normalized
                .Replace("|", "||")
                .Replace("%", "|%")
                .Replace("_", "|_") + "%";

            // FolderSampleScanLimit caps the rows read before the accept filter and the
            // round-robin, so fewer than limit files can come back even when the folder holds
            // more.
            string query = string.Format("SELECT {0}.{1}, {2}.{3}, {4}.{5} ",
                Tables.filedata, Column.ID,
                Tables.filedata, Column.Path,
                Tables.filedata, Column.AIPreviewID)
                + string.Format("FROM {0} ", Tables.filedata)
                + string.Format("WHERE {0}.{1} LIKE @pattern ESCAPE '|' ",
                    Tables.filedata, Column.Path)
                + FolderFilesFilter(category)
                + string.Format("ORDER BY {0}.{1} LIMIT {2}",
                    Tables.filedata, Column.ID, FolderSampleScanLimit);

            // Candidate files with their first sub-folder and rank
            var candidates = new List<(long id, string path, string folder, int rank)>();

            using (DataTable table = DbConnector.GetTable(query, new[] {
                DbConnector.GetDbParameter("@pattern", pattern)
            }))
            {
                if (DbConnector.LastError != null || table == null)
                    throw new InvalidOperationException("Cannot read the folder sample", DbConnector.LastError);

                foreach (DataRow row in table.Rows)
                {
                    string path = row.Field<string>(Column.Path) ?? string.Empty;
                    // The filter runs before grouping, so rejected files take no round-robin slot.
                    if (accept != null && !accept(path))
                        continue;

                    // The path relative to the folder. Its first segment names the sub-folder.
                    string rest = path.Length > normalized.Length
                        ? path.Substring(normalized.Length) : string.Empty;
                    // Both separator kinds are checked because stored paths may use either.
                    int sep = rest.IndexOfAny(new[] { '\\', '/' });
                    // Files with a non-null AIPreviewID get rank 0 and come first inside their
                    // folder.
                    bool hasImage = row.FieldConvert<long>(Column.AIPreviewID) != null;
                    candidates.Add((
                        row.FieldConvert<long>(Column.ID) ?? 0L,
                        path,
                        sep < 0 ? string.Empty : rest.Substring(0, sep).ToLowerInvariant(),
                        hasImage ? 0 : 1 // positive signal first, uncertain rows after
                    ));
                }
            }

            // Round-robin across sub-folders: first one row of each folder,
            // then the 2nd row of each folder, and so on.
            var ordered = new List<(FolderSampleFile file, int position, string folder)>();
            foreach (var group in candidates.GroupBy(r => r.folder))
            {
                int position = 0;
                foreach (var r in group.OrderBy(r => r.rank).ThenBy(r => r.id))
                    ordered.Add((new FolderSampleFile(r.id, r.path), position++, group.Key));
            }

            // For example, with folder a holding a1, a2, a3 and folder b holding b1, the order is
            // a1, b1, a2, a3. Ordinal key order breaks ties inside a round, and the limit is
            // applied after ordering.
            return ordered
                .OrderBy(r => r.position)
                .ThenBy(r => r.folder, StringComparer.Ordinal)
                .Select(r => r.file)
                .Take(limit)
                .ToList();
        }

        /// <summary>
        /// Same filter as GetFolderSampleFiles but returns only the accepted file paths
        /// (ungrouped, query order), sampling at most <paramref name="scanLimit"/> candidates.
        /// </summary>
        public List<string> GetFolderPreviewCandidates(string folderPath, int scanLimit,
            DbCategory category, Func<string, bool> accept = null)
        {
            var result = new List<string>();

            if (string.IsNullOrWhiteSpace(folderPath) || scanLimit <= 0)
                return result;

            char separator = Path.DirectorySeparatorChar;
            string normalized = folderPath.TrimEnd(separator, '/') + separator;
            // The same escaping as in GetFolderSampleFiles. The escape character must be replaced
            // first.
            string pattern = normalized
                .Replace("|", "||")
                .Replace("%", "|%")
                .Replace("_", "|_") + "%";

            // scanLimit caps the rows read. Files refused afterwards by accept are not replaced,
            // so the result can be shorter.
            string query = string.Format("SELECT {0}.{1} ", Tables.filedata, Column.Path)
                + string.Format("FROM {0} ", Tables.filedata)
                + string.Format("WHERE {0}.{1} LIKE @pattern ESCAPE '|' ",
                    Tables.filedata, Column.Path)
                + FolderFilesFilter(category)
                + string.Format("ORDER BY {0}.{1} LIMIT {2}",
                    Tables.filedata, Column.ID, scanLimit);

            using (DataTable table = DbConnector.GetTable(query, new[] {
                DbConnector.GetDbParameter("@pattern", pattern)
            }))
            {
                if (DbConnector.LastError != null || table == null)
                    throw new InvalidOperationException("Cannot read the folder files", DbConnector.LastError);

                foreach (DataRow row in table.Rows)
                {
                    string path = row.Field<string>(Column.Path);
                    // Rows with a null or empty path are dropped before accept is called.
                    if (string.IsNullOrEmpty(path))
                        continue;

                    if (accept != null && !accept(path))
                        continue;

                    result.Add(path);
                }
            }

            return result;
        }

        /// <summary>
        /// For categories other than StoryImages, files of Category 0 or of the given category are
        /// kept. For StoryImages, the three story audio, movie and multimedia categories are
        /// excluded, along with paths ending in any listed image extension.
        /// </summary>
        private static string FolderFilesFilter(DbCategory category)
        {
            if (category != DbCategory.StoryImages)
                return string.Format("AND {0}.{1} IN (0, {2}) ", Tables.filedata, Column.Category, (int)category);

            string[] blockedExtensions = new[]
            {
                "jpg", "jpeg", "png", "tif", "tiff", "gif", "bmp", "tga", "exr", "hdr", "dds", "psd", "webp"
            };
            string extensionsFilter = string.Join(" AND ", blockedExtensions.Select(extension =>
                string.Format("{0}.{1} NOT LIKE '%.{2}'", Tables.filedata, Column.Path, extension)));

            return string.Format("AND {0}.{1} NOT IN ({2}, {3}, {4}) ",
                    Tables.filedata, Column.Category,
                    (int)DbCategory.StoryAudio, (int)DbCategory.StoryMovies, (int)DbCategory.Multimedia)
                + "AND " + extensionsFilter + " ";
        }

        /// <summary>
        /// Batch-read the AI category ids linked to the given files.
        /// Result: fileDataId -> category ids the file is linked to.
        /// </summary>
        public Dictionary<long, List<long>> GetAiCategoryIdsOfFiles(IReadOnlyCollection<long> fileDataIds)
        {
            var result = new Dictionary<long, List<long>>();

            if (fileDataIds == null || fileDataIds.Count == 0)
                return result;

            // Ids are deduplicated and queried in chunks to keep each IN list bounded. The values
            // are longs, so they are joined into the SQL as text.
            foreach (var chunk in fileDataIds.Distinct().ToList().Chunk(GalleryDeleteBatchSize))
            {
                string query = string.Format("SELECT {0}.{1}, {2}.{3} ",
                    Tables.file, Column.FileDataId,
                    Tables.file, Column.ParentId)
                    + string.Format("FROM {0} ", Tables.file)
                    + string.Format("INNER JOIN {0} ON {1}.{2} = {3}.{4} ",
                        Tables.directory, Tables.directory, Column.ID,
                        Tables.file, Column.ParentId)
                    + string.Format("WHERE {0}.{1} = {2} ",
                        Tables.directory, Column.DirectoryType, 7)
                    + string.Format("AND {0}.{1} = 0 ",
                        Tables.file, Column.IsExcluded)
                    + string.Format("AND {0}.{1} IN ({2})",
                        Tables.file, Column.FileDataId, string.Join(",", chunk));

                using (DataTable table = DbConnector.GetTable(query))
                {
                    if (DbConnector.LastError != null || table == null)
                        throw new InvalidOperationException("Cannot read the AI categories of files", DbConnector.LastError);

                    foreach (DataRow row in table.Rows)
                    {
                        long? fileDataId = row.FieldConvert<long>(Column.FileDataId);
                        long? aiCategoryId = row.FieldConvert<long>(Column.ParentId);

                        // Rows missing either id are skipped rather than mapped to 0.
                        if (!fileDataId.HasValue || !aiCategoryId.HasValue)
                            continue;

                        if (!result.TryGetValue(fileDataId.Value, out var catIds))
                        {
                            catIds = new List<long>();
                            result[fileDataId.Value] = catIds;
                        }

                        catIds.Add(aiCategoryId.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Find pictures whose embedding is most similar to the given one, through the
        /// in-memory vector cache, the local mirror or a direct scan of the database.
        /// </summary>
        /// <param name="queryEmbedding">The embedding of the query picture</param>
        /// <param name="aiGroup">
        /// The AI category group to search in. Invalid groups search all the files that have
        /// an embedding (only when <paramref name="allowFullScan"/> is set).
        /// </param>
        /// <param name="topK">Number of results to return</param>
        /// <param name="excludeFileDataId">Optional file id to leave out (e.g. the picture itself)</param>
        /// <param name="minSimilarity">Cosine similarity threshold (embeddings are L2-normalized, so cosine = dot product)</param>
        /// <param name="allowFullScan">
        /// When true, lets invalid groups do a full scan. Callers must opt in explicitly.
        /// </param>
        /// <param name="gateVector">Optional coarse descriptor of the query; candidates whose descriptor similarity is below <paramref name="minGate"/> are skipped.</param>
        /// <param name="minGate">Gate threshold: candidates whose coarse descriptor similarity is below this are skipped.</param>
        /// <returns>List of results ordered by similarity (descending), up to <paramref name="topK"/></returns>
        public List<SimilarItem> FindSimilarByEmbedding(float[] queryEmbedding, AiCategoryGroup aiGroup = default,
            int topK = 20, long excludeFileDataId = -1, float minSimilarity = 0f,
            bool allowFullScan = false, float[] gateVector = null, float minGate = 0f)
        {
            var results = new List<SimilarItem>();

            if (queryEmbedding == null || queryEmbedding.Length == 0 || topK <= 0)
                return results;

            // Invalid groups mean a full scan, which callers must ask for explicitly
            if (!aiGroup.IsValid && !allowFullScan)
                return results;

            // Works on a normalized copy: the caller's array is left unchanged, and a dot product
            // with stored normalized vectors gives the cosine similarity.
            var q = NormalizeCopy(queryEmbedding);
            int dim = q.Length;
            // The gate is built for the query's dimension.
            var gate = EmbeddingGate.Create(gateVector, minGate, dim);

            // Fast path: full-gallery search answered by the in-memory vector cache
            // when its source file exists.
            if (!aiGroup.IsValid)
            {
                string cachePath = GetVectorCacheSourcePath();
                if (!string.IsNullOrWhiteSpace(cachePath) && File.Exists(cachePath)
                    && TryFindSimilarByEmbeddingInMemory(cachePath, q, topK, excludeFileDataId,
                        minSimilarity, gate, out var memItems))
                    return memItems;
            }

            // Mirror path: when the local mirror matches the current MySQL database, search it
            // instead; any failure falls back to the direct scan below.
            var mirrorSourceState = MirrorSourceState.Missing;
            string mirrorSourceReason = null;
            // The mirror is considered only on the MySQL connector and only when a mirror path is
            // configured.
            if (DbConnector is Connectors.MySqlConnector
                && !string.IsNullOrWhiteSpace(EmbeddingMirrorPath))
            {
                mirrorSourceState = GetMirrorSourceState(EmbeddingMirrorPath, out mirrorSourceReason);
                // Unknown is not logged, but like every state other than Matches it still leads to
                // the direct scan.
                if (mirrorSourceState != MirrorSourceState.Matches && mirrorSourceState != MirrorSourceState.Unknown)
                    Logging.Instance.Info($"FindSimilarByEmbedding: mirror '{EmbeddingMirrorPath}' is {mirrorSourceState} ({mirrorSourceReason}), using direct MySQL scan");
            }

            if (mirrorSourceState == MirrorSourceState.Matches)
            {
                try
                {
                    if (aiGroup.IsValid)
                        return FindSimilarByEmbeddingGatedViaMirror(q, dim, aiGroup, topK, excludeFileDataId, minSimilarity, gate);

                    return FindSimilarByEmbeddingFullScanViaMirror(q, topK, excludeFileDataId, minSimilarity, gate);
                }
                catch (Exception fallbackEx)
                {
                    Logging.Instance.Warn($"FindSimilarByEmbedding: mirror path failed, falling back to direct MySQL scan: {fallbackEx.Message}");
                }
            }

            return FindSimilarByEmbeddingDirectScan(q, dim, aiGroup, topK, excludeFileDataId,
                minSimilarity, gate);
        }

        /// <summary>
        /// Nearest neighbours of the query in the in-memory vector cache only.
        /// Returns false when the cache can't answer.
        /// </summary>
        public bool TryFindNearestInMemory(float[] queryEmbedding, int topK, long excludeFileDataId,
            out List<SimilarItem> items)
        {
            items = null;

            if (queryEmbedding == null || queryEmbedding.Length == 0 || topK <= 0)
                return false;

            string cachePath = GetVectorCacheSourcePath();
            if (string.IsNullOrWhiteSpace(cachePath) || !File.Exists(cachePath))
                return false;

            // Nearest neighbours with no threshold and no gate.
            return TryFindSimilarByEmbeddingInMemory(cachePath, NormalizeCopy(queryEmbedding), topK,
                excludeFileDataId, 0f, null, out items);
        }

        /// <summary>
        /// Nearest neighbours of several queries at once in the in-memory vector cache only.
        /// Returns false when the cache can't answer.
        /// </summary>
        public bool TryFindNearestInMemoryBatch(IReadOnlyList<float[]> queryEmbeddings, int topK,
            IReadOnlyList<long> excludeFileDataIds, out List<List<SimilarItem>> items)
        {
            items = null;

            if (queryEmbeddings == null || queryEmbeddings.Count == 0 || topK <= 0)
                return false;

            string cachePath = GetVectorCacheSourcePath();
            if (string.IsNullOrWhiteSpace(cachePath) || !File.Exists(cachePath))
                return false;

            return TryFindNearestBatchInMemory(cachePath, queryEmbeddings, topK, excludeFileDataIds, out items);
        }

        private List<SimilarItem> FindSimilarByEmbeddingDirectScan(float[] q, int dim,
            AiCategoryGroup aiGroup, int topK, long excludeFileDataId, float minSimilarity,
            EmbeddingGate gate)
        {
            // Categorized searches join the vectors with the target files of the group;
            // full-gallery searches read the vector table directly.
            string query = aiGroup.IsValid
                ? BuildCandidateQuery(aiGroup)
                : string.Format("SELECT {0}, {1} FROM {2}",
                    Column.FileDataId, Column.Embedding, Tables.filedata_embedding);

            // Capacity of topK + 1 because the list never holds more than topK items.
            var heap = new List<SimilarItem>(topK + 1);
            // Negative infinity until topK items are held, so that every early match is accepted.
            float worstInHeap = float.NegativeInfinity;

            // When nothing reaches the threshold, the best matches slightly below it
            // (down to this fallback similarity) are returned instead of nothing.
            float fallbackSimilarity = System.Math.Min(minSimilarity - 0.05f, 0.65f);
            List<SimilarItem> fallbackBuffer = null; // allocated only if needed
            bool isFirstPass = true;

            bool Scan(float similarityThreshold)
            {
                // The reader streams the rows, so the whole vector table is never held in memory
                // at once.
                DbConnector.ExecuteReader(query, null, reader =>
                {
                    while (reader.Read())

                    {
                        long nativeFileId = Convert.ToInt64(reader[0]);
                        // The excluded id is skipped, and so are rows with no stored embedding.
                        if (nativeFileId == excludeFileDataId || reader.IsDBNull(1))
                            continue;

                        byte[] raw = (byte[])reader[1];
                        if (!TryScoreEmbeddingRow(raw, dim, q, gate, out float similarity))
                        {
                            // The gate-rejection counter is bumped only during the first pass, so
                            // a repeated scan would not count the same rows twice.
                            if (isFirstPass)
                                Interlocked.Increment(ref _gateRejected);
                            continue;
                        }

                        if (similarity >= similarityThreshold)
                        {
                            HeapOffer(heap, topK, new SimilarItem
                            {
                                FileDataId = nativeFileId,
                                Similarity = similarity
                            }, ref worstInHeap);
                        }
                        else if (heap.Count == 0 && similarity > fallbackSimilarity)
                        {
                            // No match over the chosen threshold: buffer the best below-threshold
                            // ones to fall back on them instead of returning nothing.
                            if (fallbackBuffer == null)
                                fallbackBuffer = new List<SimilarItem>();
                            fallbackBuffer.Add(new SimilarItem
                            {
                                FileDataId = nativeFileId,
                                Similarity = similarity
                            });
                        }
                    }
                });
                return true;
            }

            Scan(minSimilarity);
            isFirstPass = false;

            // Only when the main pass kept nothing, and only if the fallback bar is really lower.
            // For example, with minSimilarity 0.8 the bar is min(0.75, 0.65) = 0.65, so buffered
            // rows scored between 0.65 and 0.8 become the result.
            if (heap.Count == 0 && minSimilarity > fallbackSimilarity && fallbackBuffer != null)
            {
                // The heap is empty here, so the worst-score marker starts over before the
                // buffered items are offered.
                worstInHeap = float.NegativeInfinity;
                // Sorted descending so that once HeapOffer refuses an item, every later item is no
                // better, and the loop can stop at the first refusal.
                fallbackBuffer.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
                foreach (var item in fallbackBuffer)
                {
                    if (!HeapOffer(heap, topK, item, ref worstInHeap))
                        break;
                }
            }

            // HeapOffer keeps the list ascending, so it is flipped here to return best first.
            heap.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
            ResolvePaths(heap);

            return heap;
        }

        /// <summary>
        /// Batch-load the stored embeddings of files, through the in-memory cache.
        /// Result: fileDataId -> decoded vector; the arrays are shared with the cache.
        /// </summary>
        public Dictionary<long, float[]> GetEmbeddings(IEnumerable<long> fileDataIds)
        {
            var result = new Dictionary<long, float[]>();

            // Non-positive ids and duplicates are dropped before the cache is consulted.
            var ids = fileDataIds?.Where(id => id > 0).Distinct().ToList();
            if (ids == null || ids.Count == 0)
                return result;

            var missing = new List<long>(ids.Count);
            // The lock covers only the cache lookup. The database read below runs unlocked, so
            // concurrent calls may fetch the same ids.
            lock (_embeddingCacheLock)
            {
                foreach (long id in ids)
                {
                    if (_embeddingCache.TryGetValue(id, out var cached))
                        result[id] = cached;
                    else
                        missing.Add(id);
                }
            }

            if (missing.Count == 0)
                return result;

            for (int i = 0; i < missing.Count; i += filesSplitSize)
            {
                var chunk = missing.GetRange(i, System.Math.Min(filesSplitSize, missing.Count - i));
                string query = $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding} " +
                               $"WHERE {Column.FileDataId} IN ({string.Join(",", chunk)})";

                using (var table = DbConnector.GetTable(query))
                {
                    // A failed chunk is skipped, and its ids are simply absent from the result.
                    if (table == null) continue;

                    foreach (DataRow row in table.Rows)
                    {
                        if (row.IsNull("Embedding")) continue;

                        var vec = DecodeHalfBlob(row.Field<byte[]>(Column.Embedding));
                        if (vec != null && vec.Length > 0)
                            result[row.Field<long>(Column.FileDataId)] = vec;
                    }
                }
            }

            lock (_embeddingCacheLock)
            {
                // When the cache would grow past EmbeddingCacheMaxSize it is emptied entirely,
                // then refilled with this call's results, cache hits included.
                if (_embeddingCache.Count + missing.Count > EmbeddingCacheMaxSize)
                    _embeddingCache.Clear();

                foreach (var kvp in result)
                    _embeddingCache[kvp.Key] = kvp.Value;
            }

            return result;
        }

        /// <summary>
        /// Flat search: rank the given files by embedding similarity with the query (no AI group, no gate),
        /// keeping only the best <paramref name="topK"/>.
        /// </summary>
        public List<SimilarItem> FindSimilarAmongIds(float[] queryEmbedding,
            IList<long> fileDataIds, int topK = 20, float minSimilarity = 0f)
        {
            var results = new List<SimilarItem>();

            if (queryEmbedding == null || fileDataIds == null || fileDataIds.Count == 0 || topK <= 0)
                return results;

            var q = NormalizeCopy(queryEmbedding);
            var embeddings = GetEmbeddings(fileDataIds);
            if (embeddings.Count == 0)
                return results;

            var heap = new List<SimilarItem>(topK + 1);
            float worstInHeap = float.NegativeInfinity;

            foreach (var kvp in embeddings)
            {
                var v = kvp.Value;
                // Vectors whose length differs from the query are skipped, since Dot assumes equal
                // lengths.
                if (v == null || v.Length != q.Length) continue;

                float s = Dot(q, v);
                if (s < minSimilarity) continue;

                HeapOffer(heap, topK, new SimilarItem
                {
                    FileDataId = kvp.Key,
                    Similarity = s
                }, ref worstInHeap);
            }

            heap.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
            return heap;

            // simd dot
            float Dot(float[] a, float[] b)
            {
                // The lane count depends on the hardware. With 10 floats and 8 lanes, 8 are summed
                // in vector form and the remaining 2 in the scalar tail loop.
                int n = Vector<float>.Count;
                int len = a.Length;
                var acc = Vector<float>.Zero;
                int i = 0;

                for (; i + n <= len; i += n)
                    acc += new Vector<float>(a, i) * new Vector<float>(b, i);

                float s = 0;
                for (int k = 0; k < n; k++)
                    s += acc[k];

                for (; i < len; i++)
                    s += a[i] * b[i];

                return s;
            }
        }

        /// <summary>
        /// Read the stored embedding of a single file
        /// </summary>
        public float[] GetEmbedding(long fileDataId)
        {
            // The id is a long, so it is interpolated directly. A missing row or a null embedding
            // yields null.
            string query = $"SELECT {Column.Embedding} FROM {Tables.filedata_embedding} " +
                           $"WHERE {Column.FileDataId} = {fileDataId}";

            using (var table = DbConnector.GetTable(query))
            {
                if (table == null || table.Rows.Count == 0)
                    return null;

                var row = table.Rows[0];
                if (row.IsNull("Embedding"))
                    return null;

                return DecodeHalfBlob(row.Field<byte[]>(Column.Embedding));
            }
        }

        /// <summary>
        /// Keeps at most topK items. Until the list is full every item is accepted and worstInHeap
        /// stays at negative infinity. Once full, the list is kept sorted ascending, so index 0 is
        /// the weakest entry and worstInHeap mirrors it. An item must be strictly better than that
        /// entry to replace it, so ties are rejected. Returns false only on rejection.
        /// </summary>
        private static bool HeapOffer(List<SimilarItem> heap, int topK, SimilarItem item, ref float worstInHeap)
        {
            if (heap.Count < topK)
            {
                heap.Add(item);
                if (heap.Count == topK)
                {
                    heap.Sort((a, b) => a.Similarity.CompareTo(b.Similarity));
                    worstInHeap = heap[0].Similarity;
                }
                return true;
            }

            if (item.Similarity > worstInHeap)
            {
                heap[0] = item;
                heap.Sort((a, b) => a.Similarity.CompareTo(b.Similarity));
                worstInHeap = heap[0].Similarity;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Build the query listing FileDataId + Embedding of the target files of an AI category group.
        /// </summary>
        // On MySQL, STRAIGHT_JOIN makes the join run in the written order: target files first,
        // then the matching vector rows.
        private string BuildCandidateQuery(AiCategoryGroup aiGroup)
        {
            // STRAIGHT_JOIN is MySQL-only. Other connectors get a plain JOIN.
            string straightJoin = DbConnector is Connectors.MySqlConnector
                ? "STRAIGHT_JOIN"
                : "JOIN";

            string targetFilesCte = BuildTargetFilesCte(aiGroup);

            return $@"
                    WITH TargetFiles AS (
                        {targetFilesCte}
                    )
                    SELECT {Tables.filedata_embedding}.{Column.FileDataId}, {Tables.filedata_embedding}.{Column.Embedding}
                    FROM TargetFiles
                    {straightJoin} {Tables.filedata_embedding} ON {Tables.filedata_embedding}.{Column.FileDataId} = TargetFiles.{Column.FileDataId}";
        }

        /// <summary>
        /// Uses the same target-file CTE as BuildCandidateQuery but returns only the ids, without
        /// the embeddings.
        /// </summary>
        private string BuildCandidateIdsQuery(AiCategoryGroup aiGroup)
        {
            string targetFilesCte = BuildTargetFilesCte(aiGroup);

            return $@"
                    WITH TargetFiles AS (
                        {targetFilesCte}
                    )
                    SELECT {Column.FileDataId} FROM TargetFiles";
        }
    }
}
