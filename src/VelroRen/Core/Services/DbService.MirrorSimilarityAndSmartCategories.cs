using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;
using VelroRen.Core.Types;
using Prinotix;
using Prinotix.DataBase;
using Prinotix.Manager;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Helpers;
using VelroRen.Core.Contracts;
using Tables = VelroRen.Core.Types.Tables;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Base class for Services
    /// </summary>
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Given a list of expected categories with their score, returns a SQL query string to get all expected file IDs
        /// </summary>
        /// <param name="aiGroup">The AI category group to convert to a SQL query</param>
        private string BuildTargetFilesCte(AiCategoryGroup aiGroup)
        {
            // Repeated entries of the same category are merged into one score range per category.
            Dictionary<long, (long MinScore, long MaxScore, bool ProbabilityOnly)> byCategory = new Dictionary<long, (long MinScore, long MaxScore, bool ProbabilityOnly)>();
            foreach (CategoriesData category in aiGroup.AiCategories)
            {
                // Without a positive score or a positive score margin, the category only has to reach the score floor.
                bool probabilityOnly = category.Score <= 0 || aiGroup.ScoreMargin <= 0;
                if (byCategory.TryGetValue(category.ID, out var known))
                {
                    // Repeated entries widen the range. For example, scores 300 and 500 for the
                    // same category give MinScore 300 and MaxScore 500. Once any entry is
                    // probability-only, the merged entry stays probability-only.
                    byCategory[category.ID] = (Math.Min(known.MinScore, category.Score), Math.Max(known.MaxScore, category.Score), known.ProbabilityOnly || probabilityOnly);
                }
                else
                {
                    byCategory[category.ID] = (category.Score, category.Score, probabilityOnly);
                }
            }

            IEnumerable<KeyValuePair<long, (long MinScore, long MaxScore, bool ProbabilityOnly)>> distinctByCategory = byCategory;

            // With more than three distinct categories, only the three with the highest MaxScore
            // go into the UNION. Ties keep dictionary order.
            if (byCategory.Count > 3)
            {
                const int historicalCap = 3;
                distinctByCategory = byCategory.OrderByDescending(kv => kv.Value.MaxScore).Take(historicalCap);
            }

            // Throws if AiCategories is empty, because Max has no value for an empty sequence.
            long maxQueryScore = aiGroup.AiCategories.Max(e => e.Score);
            // The floor depends on the highest query score across all entries, including
            // categories dropped by the cap. For example, a highest score of 800 gives a floor of
            // 50, and 1200 gives 500.
            long scoreFloor = maxQueryScore < 1000 ? 50 : 500;

            var rawUnionQueries = distinctByCategory.Select(kv =>
            {
                if (kv.Value.ProbabilityOnly)
                    return $"SELECT {Column.FileDataId} FROM {Tables.file} WHERE {Column.IsExcluded} = 0 AND {Column.ParentId} = {kv.Key} AND {Column.Score} >= {scoreFloor}";

                // Example: MinScore and MaxScore 600, margin 100, highest query score 900 gives floor max(50,
                // min(900, 500)) = 500 and ceiling 700. The floor is never below 50, and never
                // above the highest query score.
                long floor = Math.Max(50, Math.Min(maxQueryScore, kv.Value.MinScore - aiGroup.ScoreMargin));
                long ceiling = kv.Value.MaxScore + aiGroup.ScoreMargin;
                return $"SELECT {Column.FileDataId} FROM {Tables.file} WHERE {Column.IsExcluded} = 0 AND {Column.ParentId} = {kv.Key} AND {Column.Score} BETWEEN {floor} AND {ceiling}";
            });

            // UNION removes duplicate path ids when a file matches more than one category.
            return string.Join("\n                        UNION\n                        ", rawUnionQueries);
        }

        /// <summary>
        /// Semantic "more like this" search over the embedding vectors of a filtered candidate set, ranked by cosine similarity.
        /// </summary>
        /// <param name="q">Normalized query vector</param>
        /// <param name="dim">Expected vector dimension</param>
        /// <param name="aiGroup">Category filter that selects the candidate files</param>
        /// <param name="topK">Maximum number of similar files to return</param>
        /// <param name="excludeFileDataId">Path_id that should not appear in the results (usually the query file itself)</param>
        /// <param name="minSimilarity">Only return results with at least this cosine similarity</param>
        /// <param name="gate">Optional per-row filter applied before a row enters the result set</param>
        /// <returns>Most similar files, ordered from most to least similar</returns>
        private List<SimilarItem> FindSimilarByEmbeddingGatedViaMirror(
            float[] q, int dim, AiCategoryGroup aiGroup, int topK, long excludeFileDataId, float minSimilarity, EmbeddingGate gate)
        {
            Stopwatch watch = Stopwatch.StartNew();

            // 1) Candidate IDs from the source DB.
            var candidateIds = new List<long>();
            Stopwatch candidatesWatch = Stopwatch.StartNew();
            DbConnector.ExecuteReader(BuildCandidateIdsQuery(aiGroup), null, reader =>
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        candidateIds.Add(reader.GetInt64(0));
                }
            });
            candidatesWatch.Stop();

            // Returning early also avoids building an empty IN list for the mirror read and path
            // lookup.
            if (candidateIds.Count == 0)
                return new List<SimilarItem>();

            // 2) Top-K heap over the candidates' vectors, read from the mirror.
            var heap = new List<SimilarItem>(topK + 1);
            // Similarity of the weakest item kept in the heap, updated by HeapOffer; it starts at
            // negative infinity so the first items are always accepted.
            var floor = float.NegativeInfinity;
            Stopwatch vectorsWatch = Stopwatch.StartNew();
            var vectorById = ReadEmbeddingsFromMirror(EmbeddingMirrorPath, candidateIds);
            vectorsWatch.Stop();
            foreach (var kv in vectorById)
            {
                // Also skips candidates with no stored vector in the mirror, so such ids never
                // reach the results.
                if (kv.Key == excludeFileDataId || kv.Value == null)
                    continue;
                // Each float16 component takes two bytes, so a 768-dimension vector is a 1536-byte
                // blob; blobs of any other size are skipped instead of compared.
                int length = kv.Value.Length / 2;
                if (length != dim)
                    continue;

                float sim = CosineFromHalfBlob(q, kv.Value, length);
                if (sim < minSimilarity)
                    continue;

                // Rows rejected by the gate never enter the bounded top-K heap.
                if (gate != null && !gate.Passes(kv.Value, length))
                    continue;

                HeapOffer(heap, topK, new SimilarItem { FileDataId = kv.Key, Similarity = sim }, ref floor);
            }

            // The heap holds the top K in heap order, not ranked order, so it is sorted descending
            // before returning.
            heap.Sort((a, b) => b.Similarity.CompareTo(a.Similarity));
            Stopwatch pathsWatch = Stopwatch.StartNew();
            ResolvePaths(heap);
            pathsWatch.Stop();
            watch.Stop();
            Logging.Instance.Info(
                $"FindSimilarByEmbeddingGatedViaMirror: total={watch.ElapsedMilliseconds}ms " +
                $"(candidateIds={candidatesWatch.ElapsedMilliseconds}ms/{candidateIds.Count}, " +
                $"mirrorRead={vectorsWatch.ElapsedMilliseconds}ms/{vectorById.Count}, " +
                $"resolvePaths={pathsWatch.ElapsedMilliseconds}ms), topK={topK}, results={heap.Count}");
            return heap;
        }

        /// <summary>
        /// Same semantic "more like this" search as <see cref="FindSimilarByEmbeddingGatedViaMirror"/>, but without a
        /// candidate filter: every vector is read from the embedding mirror.
        /// </summary>
        private List<SimilarItem> FindSimilarByEmbeddingFullScanViaMirror(
            float[] q, int topK, long excludeFileDataId, float minSimilarity, EmbeddingGate gate)
        {
            List<SimilarItem> results = FindSimilarInEmbeddingMirror(
                EmbeddingMirrorPath, q, topK, excludeFileDataId, minSimilarity, gate, out bool mirrorWasComplete);
            // Removes anything under the threshold from the mirror scan results; with a threshold
            // of 0 or less nothing is filtered.
            if (minSimilarity > 0)
                results = results.Where(i => i.Similarity >= minSimilarity).ToList();

            // An incomplete gated read that came up short falls back to an exact scan of the mirror.
            if (gate != null && !mirrorWasComplete && results.Count < topK)
                results = FindSimilarByEmbeddingExactScanOfMirror(EmbeddingMirrorPath, q, topK, excludeFileDataId, minSimilarity, gate);

            Stopwatch pathsWatch = Stopwatch.StartNew();
            ResolvePaths(results);
            pathsWatch.Stop();
            Logging.Instance.Info(
                $"FindSimilarByEmbeddingFullScanViaMirror: resolvePaths={pathsWatch.ElapsedMilliseconds}ms, results={results.Count}");
            return results;
        }

        /// <summary>
        /// Fills in <see cref="SimilarItem.Path"/> for each item with one query against the source DB.
        /// </summary>
        private void ResolvePaths(List<SimilarItem> items)
        {
            if (items == null || items.Count == 0)
                return;

            // Ids are longs joined by commas, so only numbers reach the IN list. Items are not
            // empty here, because an empty list returned early above.
            string ids = string.Join(",", items.Select(i => i.FileDataId));
            string query = $"SELECT {Column.ID}, {Column.Path} FROM {Tables.filedata} WHERE {Column.ID} IN ({ids})";
            var pathById = new Dictionary<long, string>(items.Count);
            DbConnector.ExecuteReader(query, null, reader =>
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        pathById[reader.GetInt64(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            });

            for (int i = 0; i < items.Count; i++)
            {
                // Items with no matching row keep their earlier Path value.
                if (pathById.TryGetValue(items[i].FileDataId, out string path))
                {
                    // SimilarItem is copied out, changed and written back, because changing a
                    // struct read from a list element would only change a copy.
                    SimilarItem item = items[i];
                    item.Path = path;
                    items[i] = item;
                }
            }
        }

        /// <summary>
        /// Returns a unit-length (L2-normalized) copy of the vector, or an all-zero copy if its norm is
        /// effectively 0.
        /// </summary>
        private static float[] NormalizeCopy(float[] vec)
        {
            double magnitude = 0;
            for (int i = 0; i < vec.Length; i++)
                magnitude += (double)vec[i] * vec[i];
            magnitude = Math.Sqrt(magnitude);

            var normalized = new float[vec.Length];
            // A zero or near-zero vector has no direction, so the all-zero result gives a
            // similarity of 0 with any query instead of NaN from dividing by zero.
            if (magnitude < 1e-12)
                return normalized;

            float factor = (float)(1.0 / magnitude);
            for (int i = 0; i < vec.Length; i++)
                normalized[i] = vec[i] * factor;
            return normalized;
        }

        // ---- Half-precision (float16) vector helpers ----
        // Vectors are stored as little-endian float16 in the BLOB.

        /// <summary>
        /// Dot product (cosine similarity, since both inputs are unit-length) of a float32 query vector
        /// against a stored float16 blob, using System.Numerics.Vector&lt;float&gt;'s SIMD lanes.
        /// </summary>
        private static float CosineFromHalfBlob(float[] q, byte[] blob, int n)
        {
            int lanes = Vector<float>.Count;
            Vector<float> acc = Vector<float>.Zero;
            var tmp = new float[lanes];

            int i = 0;
            // Processes whole SIMD blocks only; a remainder shorter than one block is handled by
            // the scalar loop below, so n does not need to be a multiple of the lane count.
            for (; i + lanes <= n; i += lanes)
            {
                for (int j = 0; j < lanes; j++)
                {
                    int bo = (i + j) * 2;
                    // Assembles one float16 from two bytes, low byte first, matching the
                    // little-endian blob layout.
                    ushort bits = (ushort)(blob[bo] | (blob[bo + 1] << 8));
                    tmp[j] = HalfToFloat(bits);
                }
                // Reads lanes values of q starting at i, so q must hold at least n elements; a
                // shorter query vector throws here.
                var qv = new Vector<float>(q, i);
                var bv = new Vector<float>(tmp);
                acc += qv * bv;
            }

            float sum = 0f;
            // Horizontal sum of the lane accumulators must come before the scalar tail is added,
            // since the tail adds straight into sum.
            for (int j = 0; j < lanes; j++)
                sum += acc[j];
            for (; i < n; i++)
            {
                int bo = i * 2;
                ushort bits = (ushort)(blob[bo] | (blob[bo + 1] << 8));
                sum += q[i] * HalfToFloat(bits);
            }
            // This is a plain dot product; it equals cosine similarity only when q and the decoded
            // blob are both unit-length.
            return sum;
        }

        /// <summary>float16 blob → float32 vector.</summary>
        private static float[] DecodeHalfBlob(byte[] blob)
        {
            if (blob == null || blob.Length < 2)
                return null;
            int n = blob.Length / 2;
            var v = new float[n];
            for (int i = 0; i < n; i++)
            {
                ushort bits = (ushort)(blob[i * 2] | (blob[i * 2 + 1] << 8));
                v[i] = HalfToFloat(bits);
            }
            return v;
        }

        /// <summary>IEEE 754 half (binary16) bits → float (binary32).</summary>
        private static float HalfToFloat(ushort h)
        {
            uint sign = (uint)(h & 0x8000) << 16;
            uint exp = (uint)((h >> 10) & 0x1F);
            uint mant = h & 0x3FFu;
            uint f;

            if (exp == 0)
            {
                if (mant == 0)
                {
                    f = sign;
                }
                else
                {
                    // Denormal half: normalize into a float.
                    exp = 1;
                    // Shifts the mantissa left until its implicit leading bit (0x400) appears,
                    // lowering the exponent once per shift. Example: mant=0x001 needs 10 shifts,
                    // so exp ends at -9 (as uint, wrapping), and exp+112 wraps back to 103, giving
                    // 2^-24, the smallest half denormal.
                    while ((mant & 0x400) == 0) { mant <<= 1; exp--; }
                    mant &= 0x3FF;
                    // The rebias constant 112 is 127-15, the float32 bias minus the float16 bias;
                    // the mantissa moves from 10 to 23 bits, hence the shift by 13.
                    f = sign | ((exp + 112) << 23) | (mant << 13);
                }
            }
            else if (exp == 31)
            {
                // Half exponent 31 maps to float exponent 255, so infinities stay infinite and NaN
                // payloads keep their mantissa bits.
                f = sign | 0x7F800000u | (mant << 13);
            }
            else
            {
                // Example: 0x3C00 has exp=15, mant=0, giving (15+112)<<23 = 0x3F800000, which is
                // 1.0f.
                f = sign | ((exp + 112) << 23) | (mant << 13);
            }
            // Reinterprets the assembled binary32 bit pattern as a float without conversion; a
            // numeric cast would turn the bits into a large integer value instead.
            return Unsafe.As<uint, float>(ref f);
        }

        #region Categories Methods

        /// <summary>
        /// Creates a Smart Category directory in the categories tree together with its search query.
        /// A unique temporary token identifies the new category row until its id has been read back.
        /// </summary>
        public long? AddSmartCategory(
            string name,
            long? parentId,
            int nodeIndex,
            DbCategory treeType,
            string searchQuery)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            // The GUID makes the token unique to this call, so the later lookups by value find
            // only this row.
            string token = SmartCategoryTokenPrefix + Guid.NewGuid().ToString("N");

            try
            {
                var parameters = new List<DbParameter>
                {
                    DbConnector.GetDbParameter($"@{Column.Path}", name),
                    DbConnector.GetDbParameter($"@{Column.HashData}", token),
                    DbConnector.GetDbParameter($"@{Column.ParentId}", parentId),
                    DbConnector.GetDbParameter($"@{Column.Timestamp}", UnixTime.GetNowUnixTimestamp()),
                    DbConnector.GetDbParameter($"@{Column.SearchIndex}", BuildDirectorySearchIndex(name, parentId)),
                    DbConnector.GetDbParameter($"@{Column.SearchQuery}", searchQuery),
                };
                // SQL "= NULL" never matches, so root-level siblings need IS NULL.
                string parentClause = parentId.HasValue
                    ? $"= @{Column.ParentId}"
                    : "IS NULL";
                var updateRequest = new List<string>
                {
                    // Shift right-hand node indexes before the new row is inserted.
                    $"UPDATE {Tables.directory} SET {Column.ListIndex} = {Column.ListIndex} + 1 " +
                    $"WHERE {Column.ParentId} {parentClause} AND {Column.ListIndex} >= {nodeIndex} " +
                    $"AND {Column.Category} = {(int)treeType};",
                    $"INSERT INTO {Tables.directorydata} ({Column.Path}, {Column.HashData}) " +
                    $"VALUES (@{Column.Path}, @{Column.HashData});",
                    $"INSERT INTO {Tables.directory} " +
                    $"({Column.ListIndex}, {Column.DirectoryType}, {Column.Category}, {Column.ParentId}, " +
                    $"{Column.DirectoryDataId}, {Column.Timestamp}, {Column.SearchIndex}) " +
                    $"SELECT {nodeIndex}, 12, {(int)treeType}, @{Column.ParentId}, " +
                    $"{Tables.directorydata}.{Column.ID}, @{Column.Timestamp}, @{Column.SearchIndex} " +
                    $"FROM {Tables.directorydata} WHERE {Tables.directorydata}.{Column.HashData} = @{Column.HashData};",
                    $"INSERT INTO {Tables.smartcategory} " +
                    $"({Column.DirectoryId}, {Column.SearchQuery}) " +
                    $"SELECT {Tables.directory}.{Column.ID}, @{Column.SearchQuery} " +
                    $"FROM {Tables.directory} " +
                    $"JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId} " +
                    $"WHERE {Tables.directorydata}.{Column.HashData} = @{Column.HashData};"
                };

                // All four statements are sent as one list; the true flag goes with a
                // multi-statement write.
                if (!DbConnector.UpdateTable(updateRequest, parameters, true).IsSuccess)
                {
                    Logging.Instance.Error(
                        DbConnector.LastError,
                        $"AddSmartCategory: '{name}' was not created");
                    return null;
                }

                // The cache is cleared only after a successful write, so reads do not see stale
                // trees.
                _cache.Clear();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, $"AddSmartCategory: '{name}' was not created");
                return null;
            }

            // Runs after the try block, so the id is read even though the token is only cleared
            // afterward; a failure here still leaves the category created.
            return ResolveSmartCategoryToken(token, name);
        }

        private long? ResolveSmartCategoryToken(string token, string name)
        {
            long? directoryId = ReadSmartCategoryIdByToken(token, name);
            // Runs whether or not the id was read, so the token does not stay in the value column.
            ClearSmartCategoryToken(token, name);
            return directoryId;
        }

        private long? ReadSmartCategoryIdByToken(string token, string name)
        {
            try
            {
                var parameters = new[] { DbConnector.GetDbParameter($"@{Column.HashData}", token) };
                string query = $"SELECT {Tables.directory}.{Column.ID} FROM {Tables.directory} " +
                    $"JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId} " +
                    $"WHERE {Tables.directorydata}.{Column.HashData} = @{Column.HashData};";
                using (DataTable table = DbConnector.GetTable(query, parameters))
                {
                    // Only the first row is used; the unique token makes more than one row
                    // unexpected.
                    if (table != null && table.Rows.Count > 0)
                        return table.Rows[0].Field<long>(Column.ID);
                }

                Logging.Instance.Error(
                    DbConnector.LastError,
                    $"AddSmartCategory: '{name}' was created, but its ID was not read");
                return null;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, $"AddSmartCategory: '{name}' was created, but its ID was not read");
                return null;
            }
        }

        private void ClearSmartCategoryToken(string token, string name)
        {
            try
            {
                var parameters = new List<DbParameter> { DbConnector.GetDbParameter($"@{Column.HashData}", token) };
                string request = $"UPDATE {Tables.directorydata} SET {Column.HashData} = '' " +
                    $"WHERE {Column.HashData} = @{Column.HashData};";
                if (!DbConnector.UpdateTable(request, parameters, true))
                {
                    Logging.Instance.Error(
                        DbConnector.LastError,
                        $"AddSmartCategory: token of '{name}' was not cleared");
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, $"AddSmartCategory: token of '{name}' was not cleared");
            }
        }

        /// <summary>
        /// Replaces (or sets for the first time) the search query of an already-existing Smart Category
        /// directory. Returns true if a row was actually updated.
        /// </summary>
        /// <param name="directoryId">The directory's id in the category tree</param>
        /// <param name="searchQuery">The new search query string</param>
        public bool SetSmartCategoryQuery(long directoryId, string searchQuery)
        {
            try
            {
                var parameters = new List<DbParameter>
                {
                    DbConnector.GetDbParameter($"@{Column.DirectoryId}", directoryId),
                    DbConnector.GetDbParameter($"@{Column.SearchQuery}", searchQuery),
                    DbConnector.GetDbParameter($"@{Column.Timestamp}", UnixTime.GetNowUnixTimestamp())
                };
                string joinClause =
                    $"{Tables.directory}.{Column.ID} = @{Column.DirectoryId} " +
                    $"AND {Tables.directory}.{Column.DirectoryType} = 12";
                var updateRequest = new List<string>
                {
                    $"REPLACE INTO {Tables.smartcategory} " +
                        $"({Column.DirectoryId}, {Column.SearchQuery}) " +
                        $"SELECT {Tables.directory}.{Column.ID}, @{Column.SearchQuery} " +
                        $"FROM {Tables.directory} WHERE {joinClause};",
                    $"UPDATE {Tables.directory} SET {Column.Timestamp} = @{Column.Timestamp} " +
                        $"WHERE {joinClause};"
                };
                var result = DbConnector.UpdateTable(updateRequest, parameters, true);
                if (!result.IsSuccess)
                {
                    Logging.Instance.Error(DbConnector.LastError, $"{nameof(SetSmartCategoryQuery)}: directory {directoryId}");
                    return false;
                }
                _cache.Clear();
                // Reports true only when the statements changed at least one row; a missing
                // directory returns false without an error.
                return result.AffectedRows > 0;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, $"{nameof(SetSmartCategoryQuery)}: directory {directoryId}");
                return false;
            }
        }

        /// <summary>
        /// Gets a single Smart Category's search query by its directory id, or null if it has none.
        /// </summary>
        public string GetSmartCategoryQuery(long directoryId)
        {
            var parameters = new[] { DbConnector.GetDbParameter($"@{Column.DirectoryId}", directoryId) };
            var request = $"SELECT {Column.SearchQuery} FROM {Tables.smartcategory} " +
                $"WHERE {Column.DirectoryId} = @{Column.DirectoryId};";
            using (var table = DbConnector.GetTable(request, parameters))
            {
                // Checks LastError as well as the table, because a failed read logs the error and
                // still returns null.
                if (DbConnector.LastError != null)
                    Logging.Instance.Error(DbConnector.LastError, $"{nameof(GetSmartCategoryQuery)}: directory {directoryId}");
                if (table == null || table.Rows.Count == 0)
                    return null;
                return table.Rows[0].Field<string>(Column.SearchQuery);
            }
        }

        /// <summary>
        /// Gets every Smart Category's search query, keyed by its directory id, for a given tree.
        /// </summary>
        public Dictionary<long, string> GetSmartCategoryQueries(DbCategory treeType)
        {
            var result = new Dictionary<long, string>();
            var request = $"SELECT {Tables.smartcategory}.{Column.DirectoryId}, {Tables.smartcategory}.{Column.SearchQuery} " +
                $"FROM {Tables.smartcategory} " +
                $"JOIN {Tables.directory} ON {Tables.directory}.{Column.ID} = {Tables.smartcategory}.{Column.DirectoryId} " +
                $"WHERE {Tables.directory}.{Column.Category} = {(int)treeType};";
            using (var table = DbConnector.GetTable(request))
            {
                if (DbConnector.LastError != null)
                    Logging.Instance.Error(DbConnector.LastError, $"{nameof(GetSmartCategoryQueries)}: {treeType}");
                if (table == null)
                    return result;
                foreach (DataRow row in table.Rows)
                {
                    // A NULL SearchQuery is stored as a null value under its directory id.
                    result[row.Field<long>(Column.DirectoryId)] = row.Field<string>(Column.SearchQuery);
                }
            }
            return result;
        }

        private void RemoveSmartCategoryQueries(string directoryIds)
        {
            // Only numeric ids are placed into the query.
            string safeIds = string.Join(",", (directoryIds ?? string.Empty)
                .Split(',')
                .Select(id => long.TryParse(id.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? (long?)value : null)
                .Where(id => id.HasValue)
                .Select(id => id.Value));
            // If no id survives, the list is empty and this becomes "IN ()".
            var request = $"DELETE FROM {Tables.smartcategory} WHERE {Column.DirectoryId} IN ({safeIds});";
            var result = DbConnector.UpdateTable(request, null, false);
            if (!result)
            {
                Logging.Instance.Error(DbConnector.LastError, $"{nameof(RemoveSmartCategoryQueries)}: {directoryIds}");
            }
        }
        #endregion
    }
}
