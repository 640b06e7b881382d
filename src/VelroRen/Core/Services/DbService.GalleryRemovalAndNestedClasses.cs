using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Prinotix.Classes.Extensions;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.Proxy;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        private static readonly TimeSpan[] DeferredResyncRetryDelays =
        {
            TimeSpan.FromSeconds(30),
            TimeSpan.FromMinutes(2),
            TimeSpan.FromMinutes(5),
        };

        private static readonly TimeSpan MirrorRebuildWaitTimeout = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan MirrorDeleteWaitTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// This set compares ordinally, so ids differing only in case are distinct. The path-keyed
        /// maps below ignore case.
        /// </summary>
        private static readonly HashSet<string> _mirrorRebuildIdsThisProcess = new HashSet<string>(StringComparer.Ordinal);
        private static readonly object _mirrorRebuildIdsLock = new object();

        private static readonly HashSet<string> _legacyAdoptionAttempted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _mirrorOwnershipLock = new object();
        private static readonly TimeSpan MirrorReplaceTimeout = TimeSpan.FromMinutes(3);

        private static readonly Dictionary<string, HashSet<long>> _deferredMirrorIds = new Dictionary<string, HashSet<long>>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _deferredMirrorLock = new object();

        private static readonly HashSet<string> _foreignMirrorWarnings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, VectorCache> _vectorCaches = new Dictionary<string, VectorCache>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _vectorCachesMapLock = new object();
        private static readonly HashSet<string> _vectorCacheLoadsInProgress = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, List<PendingOp>> _pendingDuringLoad = new Dictionary<string, List<PendingOp>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, ManualResetEventSlim> _vectorCacheLoadSignals = new Dictionary<string, ManualResetEventSlim>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<long, float[]> _embeddingCache = new Dictionary<long, float[]>();
        private static readonly object _embeddingCacheLock = new object();

        private sealed class VectorCache
        {
            public readonly object Lock = new object();
            /// <summary>
            /// Ids, Int8Vectors/BinaryVectors and IndexById must stay aligned: IndexById[Ids[i]] ==
            /// i for every row.
            /// </summary>
            public readonly List<long> Ids = new List<long>();                 // dense array; swap-with-last remove
            public readonly List<sbyte[]> Int8Vectors = new List<sbyte[]>();        // int8 rows, aligned to Ids
            public readonly List<ulong[]> BinaryVectors = new List<ulong[]>();       // packed bit rows, aligned to Ids
            public readonly Dictionary<long, int> IndexById = new Dictionary<long, int>();
            public VectorCacheKind Kind;          // which representation this cache holds
            public int Dim;
            public int WordsPerVec;               // ulongs per packed-bit vector; used by the Binary cache
            public string SourceIdentity;

            /// <summary>Byte footprint: Dim bytes per row (Int8) or WordsPerVec ulongs per row (Binary).</summary>
            public long EstimatedBytes => Kind == VectorCacheKind.Int8 ? (long)Count * Dim : (long)Count * WordsPerVec * 8L;

            public int Count => Ids.Count;

            public void Add(long id, sbyte[] int8Bits, ulong[] binaryBits)
            {
                // The index is taken before Ids.Add, so it equals the slot the new row lands in.
                // Calling Add twice for one id leaves an orphan row and repoints the map to the
                // newer one. Upsert avoids this.
                IndexById[id] = Ids.Count;
                Ids.Add(id);
                // Only the list matching Kind grows; the other stays empty.
                if (Kind == VectorCacheKind.Int8) Int8Vectors.Add(int8Bits); else BinaryVectors.Add(binaryBits);
            }

            // Replaces the row of an existing id, otherwise appends it.
            public void Upsert(long id, sbyte[] int8Bits, ulong[] binaryBits)
            {
                int columnIndex;
                // An existing id keeps its slot and only its vector is replaced, so the other ids'
                // indexes stay valid.
                if (IndexById.TryGetValue(id, out columnIndex))
                {
                    if (Kind == VectorCacheKind.Int8) Int8Vectors[columnIndex] = int8Bits; else BinaryVectors[columnIndex] = binaryBits;
                }
                else
                {
                    Add(id, int8Bits, binaryBits);
                }
            }

            // Swap-with-last at the list, dict, AND slab level (a plain List.RemoveAt(i) shifts the tail).
            public bool Remove(long id)
            {
                int removeIndex;
                if (!IndexById.TryGetValue(id, out removeIndex)) return false;
                int lastIndex = Ids.Count - 1;
                long lastId = Ids[lastIndex];
                Ids[removeIndex] = lastId;
                // Order matters here. The last row is moved into the hole before the tail is cut,
                // and IndexById[lastId] is written before IndexById.Remove(id). When the removed
                // id is itself the last row, both indexes are equal, the moves copy onto
                // themselves and the final Remove still drops the entry. Example: Ids [10,20,30],
                // remove 10 gives [30,20] with IndexById {30:0, 20:1}.
                if (Kind == VectorCacheKind.Int8) Int8Vectors[removeIndex] = Int8Vectors[lastIndex]; else BinaryVectors[removeIndex] = BinaryVectors[lastIndex];
                IndexById[lastId] = removeIndex;
                Ids.RemoveAt(lastIndex);
                if (Kind == VectorCacheKind.Int8) Int8Vectors.RemoveAt(lastIndex); else BinaryVectors.RemoveAt(lastIndex);
                IndexById.Remove(id);
                return true;
            }
        }

        public readonly struct AiCategoryRow
        {
            public AiCategoryRow(long id, long parentId, string name)
            {
                Id = id;
                ParentId = parentId;
                Name = name;
            }

            public long Id { get; }
            public long ParentId { get; }
            public string Name { get; }
        }

        public readonly struct FolderSampleFile
        {
            public FolderSampleFile(long id, string path)
            {
                Id = id;
                Path = path;
            }

            public long Id { get; }
            public string Path { get; }
        }

        public void RemoveGalleryShortCuts(long? parentItemId, Column parentColumn, List<string> shortcutPaths)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // Without a parent id nothing is removed. The path list is not normalised in that
            // case.
            if (!parentItemId.HasValue)
            {
                return;
            }
            // The list is passed by ref, so the caller gets back a de-duplicated list with blanks
            // removed.
            Tuple<string, List<DbParameter>> filesQuery = GetFilesQuery(ref shortcutPaths);
            string query = string.Format("DELETE FROM {0} ", Tables.file);
            if (parentColumn == Column.ParentMaterialId)
            {
                query += string.Format(" WHERE {0}", parentColumn)
                    + string.Format(" IN ( SELECT {0} FROM {1} WHERE {1}.{2}={3} ) ", Column.MaterialDataId, Tables.material, Column.Id, parentItemId.Value);
            }
            else
            {
                query += string.Format(" WHERE {0}={1} ", parentColumn, parentItemId.Value);
            }
            query += string.Format(" AND {0}.{1} IN ", Tables.file, Column.FileDataId)
                + string.Format(" (SELECT {0} FROM {1} WHERE {2} IN({3}) )", Column.Id, Tables.filedata, Column.Path, filesQuery.Item1);
            try
            {
                DbConnector.UpdateTable(query, filesQuery.Item2, true, -1);
                if (parentColumn == Column.ParentFileId)
                {
                    // Classification is removed only for file parents, and only after the delete
                    // succeeded.
                    RemoveAiClassifications(new long[] { parentItemId.Value });
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
                throw;
            }
            // This runs only on success, since the catch rethrows.
            _cache.Clear();
        }

        public void RemoveGalleryShortCutsByMask(List<string> maskList, IEnumerable<long> parentItemIds = null, Column parentColumn = Column.ParentFileId, DbCategory parentCategory = DbCategory.Empty)
        {
            if (maskList == null || maskList.Count < 1)
            {
                return;
            }
            for (int i = 0; i < maskList.Count; i++)
            {
                // This turns a regex-style mask into a LIKE mask. Example: " %foo.*bar% " becomes
                // "foo%bar". The caller's list is rewritten in place.
                string mask = maskList[i].Trim().Trim('%').Trim();
                mask = Regex.Replace(mask, "\\.\\*", "%");
                maskList[i] = mask;
            }
            // Masks that trimming leaves blank are dropped and duplicates are removed ignoring
            // case. If nothing remains, the method returns without touching the table.
            maskList.RemoveAll(string.IsNullOrWhiteSpace);
            maskList = maskList.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (maskList.Count < 1)
            {
                return;
            }

            string fileCondition = null;
            List<DbParameter> parameters = new List<DbParameter>();
            // A bare "%" matches every path, so no file condition is built and the whole parent
            // selection is deleted.
            if (!maskList.Contains("%"))
            {
                List<string> likeConditions = new List<string>(maskList.Count);
                int index = 0;
                foreach (string mask in maskList)
                {
                    parameters.Add(DbConnector.GetDbParameter(string.Format("@path{0}", index), "%" + mask + "%"));
                    likeConditions.Add(string.Format(" {0} LIKE @path{1} ", Column.Path, index));
                    index++;
                }
                fileCondition = string.Format(" AND {0} IN (SELECT {1} FROM {2} WHERE ( {3} ) )", Column.FileDataId, Column.Id, Tables.filedata, string.Join(" ESCAPE '|' OR", likeConditions));
            }

            bool noParents = parentItemIds == null || !parentItemIds.Any();
            // With no parent ids and no category, shortcuts under any file or collection parent
            // are targeted.
            bool allParents = noParents && parentCategory == DbCategory.Empty;
            string query;
            if (noParents)
            {
                if (allParents)
                {
                    query = string.Format("DELETE FROM {0} WHERE ({1} IS NOT NULL OR {2} IS NOT NULL )", Tables.file, Column.ParentFileId, Column.ParentMaterialId);
                }
                else
                {
                    query = string.Format("DELETE FROM {0} WHERE {0}.{1} IS NOT NULL", Tables.file, parentColumn);
                    string parentCondition = GetGalleryParentCondition(parentColumn, parentCategory);
                    if (parentCondition != null)
                    {
                        query += " AND " + parentCondition;
                    }
                }
            }
            else
            {
                query = string.Format("DELETE FROM {0} WHERE {1} IN ({2}) ", Tables.file, parentColumn, string.Join(",", parentItemIds));
            }

            try
            {
                try
                {
                    // Without a file condition the query runs as is. With one, only the
                    // collection-parent side is deleted in SQL here; the file-parent side is
                    // filtered row by row further down.
                    if (fileCondition == null)
                    {
                        DbConnector.UpdateTable(query, parameters, true, -1);
                    }
                    else if (parentColumn == Column.ParentMaterialId || allParents)
                    {
                        // This restricts the delete to collection-parented rows, so file-parented
                        // rows are left for the per-row path check.
                        query += string.Format(" AND {0}.{1} IS NOT NULL", Tables.file, Column.ParentMaterialId) + fileCondition;
                        DbConnector.UpdateTable(query, parameters, true, -1);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, query, null);
                    throw;
                }
                if (fileCondition != null && (parentColumn == Column.ParentFileId || allParents))
                {
                    // Explicit parent ids take precedence. The category is ignored when all
                    // parents are targeted.
                    RemoveFileGalleryShortCutsByMask(maskList, noParents ? null : parentItemIds, allParents ? DbCategory.Empty : parentCategory);
                }
            }
            finally
            {
                // The cache is cleared even when a delete throws, because earlier statements may
                // already have changed the table.
                _cache.Clear();
            }
        }

        private void RemoveFileGalleryShortCutsByMask(List<string> maskList, IEnumerable<long> parentItemIds, DbCategory parentCategory)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            List<string> likeConditions = new List<string>(maskList.Count);
            bool isSqlite = DbConnector is SQLiteConnector;
            for (int i = 0; i < maskList.Count; i++)
            {
                string mask = maskList[i];
                // On SQLite, a mask with any non-ASCII char goes through PATH_LIKE instead of
                // LIKE, because SQLite's built-in LIKE folds case only for ASCII letters.
                if (isSqlite && mask.Any(ch => ch > 127))
                {
                    parameters.Add(DbConnector.GetDbParameter(string.Format("@path{0}", i), "%" + mask + "%"));
                    likeConditions.Add(string.Format("PATH_LIKE({0}.{1}, @path{2})", Tables.filedata, Column.Path, i));
                    continue;
                }
                // Doubling "|" must come first; otherwise the "|" added before "_" would be
                // doubled too. Example: "a_b|c" becomes "a|_b||c". "%" is left alone so it still
                // acts as a wildcard.
                string escapedMask = mask.Replace("|", "||").Replace("_", "|_");
                parameters.Add(DbConnector.GetDbParameter(string.Format("@path{0}", i), "%" + escapedMask + "%"));
                likeConditions.Add(string.Format("{0}.{1} LIKE @path{2} ESCAPE '|'", Tables.filedata, Column.Path, i));
            }

            string query = string.Format("SELECT {0}.{1} AS {1}, {2}.{3} AS {3}, parentdata.{3} AS ParentPath", Tables.file, Column.Id, Tables.filedata, Column.Path)
                + string.Format(" FROM {0}", Tables.file)
                + string.Format(" INNER JOIN {0} ON {1}.{2} = {0}.{3}", Tables.filedata, Tables.file, Column.FileDataId, Column.Id)
                + string.Format(" INNER JOIN {0} AS parentdata ON {1}.{2} = parentdata.{3}", Tables.filedata, Tables.file, Column.ParentFileId, Column.Id)
                + " WHERE (" + string.Join(" OR ", likeConditions) + ")";
            if (parentItemIds != null)
            {
                query += string.Format(" AND {0}.{1} IN ({2})", Tables.file, Column.ParentFileId, string.Join(",", parentItemIds));
            }
            else
            {
                string parentCondition = GetGalleryParentCondition(Column.ParentFileId, parentCategory);
                if (parentCondition != null)
                {
                    query += " AND " + parentCondition;
                }
            }

            try
            {
                char[] separators = { '\\', '/' };
                List<long> idsToDelete = new List<long>();
                using (DataTable table = DbConnector.GetTable(query, parameters))
                {
                    IEnumerable<DataRow> rows = table != null ? table.Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();
                    foreach (DataRow row in rows)
                    {
                        string path = row[Column.Path.ToString()] as string;
                        if (string.IsNullOrEmpty(path))
                        {
                            continue;
                        }
                        string parentPath = row["ParentPath"] as string ?? string.Empty;
                        // Only a separator past position 0 counts. Example: "C:\pics\a.jpg" gives
                        // "C:\pics", while "\a.jpg" gives "".
                        int separatorIndex = parentPath.LastIndexOfAny(separators);
                        string parentFolder = separatorIndex > 0 ? parentPath.Substring(0, separatorIndex) : string.Empty;
                        string below = StringExtensions.GetPathBelowCommonFolder(parentFolder, path);
                        // The SQL LIKE may have matched text in the shared folder prefix. Only the
                        // part of the path below the common folder is tested again, and only those
                        // rows are deleted.
                        if (maskList.Any(mask => StringExtensions.ContainsLikeMask(below, mask)))
                        {
                            idsToDelete.Add(Convert.ToInt64(row[Column.Id.ToString()]));
                        }
                    }
                }
                // The deletes run in chunks of GalleryDeleteBatchSize ids so no single IN list
                // grows without bound. Example: 2500 ids with a size of 1000 make three DELETEs.
                // No ids means no statement.
                for (int offset = 0; offset < idsToDelete.Count; offset += GalleryDeleteBatchSize)
                {
                    query = string.Format("DELETE FROM {0} WHERE {1} IN ({2})", Tables.file, Column.Id, string.Join(",", idsToDelete.Skip(offset).Take(GalleryDeleteBatchSize)));
                    DbConnector.UpdateTable(query, null, true, -1);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
                throw;
            }
        }

        public string GetGalleryParentCondition(Column parentColumn, DbCategory category)
        {
            // A category filter applies only to file parents. Null tells the caller to add no
            // condition.
            if (parentColumn != Column.ParentFileId || category == DbCategory.Empty)
            {
                return null;
            }
            // For Image, parents stored with category None also count as images.
            string categories = category == DbCategory.Image
                ? string.Format("{0},{1}", (int)DbCategory.Image, (int)DbCategory.Empty)
                : string.Format("{0}", (int)category);
            return string.Format("EXISTS (SELECT 1 FROM {0} WHERE {0}.{1} = {2}.{3}", Tables.filedata, Column.Id, Tables.file, Column.ParentFileId)
                + string.Format(" AND {0}.{1} IN ({2}))", Tables.filedata, Column.Category, categories);
        }

        public void RemoveAllGalleryShortCuts(List<long> parentItemIds, Column parentColumn = Column.ParentFileId)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // A null or empty id list returns before any query, so "IN ()" is never built.
            if (parentItemIds == null || parentItemIds.Count < 1)
            {
                return;
            }
            string query = string.Format("DELETE FROM {0} ", Tables.file);
            if (parentColumn == Column.ParentMaterialId)
            {
                query += string.Format(" WHERE {0}", parentColumn)
                    + string.Format(" IN ( SELECT {0} FROM {1} WHERE {1}.{2}  IN ({3})) ", Column.MaterialDataId, Tables.material, Column.Id, string.Join(",", parentItemIds));
            }
            else
            {
                query += string.Format(" WHERE {0} IN ({1})", parentColumn, string.Join(",", parentItemIds));
            }
            try
            {
                DbConnector.UpdateTable(query, null, true, -1);
                if (parentColumn == Column.ParentFileId)
                {
                    // Classification is removed only for file parents, and only after the delete
                    // succeeded.
                    RemoveAiClassifications(parentItemIds);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
                throw;
            }
            _cache.Clear();
        }

        public T GetValue<T>(string query, Column column)
        {
            using (DataTable table = DbConnector.GetTable(query))
            {
                DataRowCollection rows = table?.Rows;
                if (rows == null || rows.Count < 1)
                {
                    // No table or no rows yields default(T), so 0, false or null can also mean
                    // "not found".
                    return default(T);
                }
                // Field<T> throws on DBNull when T is a non-nullable value type; use a nullable T
                // for columns that can be NULL.
                return rows[0].Field<T>(column);
            }
        }

        public T GetValue<T>(string query, Column column, IEnumerable<DbParameter> parameters)
        {
            using (DataTable table = DbConnector.GetTable(query, parameters))
            {
                DataRowCollection rows = table?.Rows;
                if (rows == null || rows.Count < 1)
                {
                    // No table or no rows yields default(T), so 0, false or null can also mean
                    // "not found".
                    return default(T);
                }
                return rows[0].Field<T>(column);
            }
        }

        private Tuple<List<string>, List<DbParameter>> GetFilesQuery(ref List<string> paths, string prefix)
        {
            if (paths == null)
            {
                return Tuple.Create(new List<string>(), new List<DbParameter>());
            }
            // Replaces the caller's list with a case-insensitive distinct copy.
            paths = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<string> conditions = new List<string>(paths.Count);
            List<DbParameter> parameters = new List<DbParameter>();
            int index = 0;
            foreach (string path in paths)
            {
                // The index grows only for non-blank paths, so parameter names stay dense and
                // match the conditions one to one.
                if (string.IsNullOrWhiteSpace(path))
                {
                    continue;
                }
                string parameterName = string.Format("@path{0}", index);
                parameters.Add(DbConnector.GetDbParameter(parameterName, path));
                conditions.Add(string.Format(" {0} {1}.{2} ", prefix, Tables.file, Column.FileDataId)
                    + string.Format("IN( SELECT {0} FROM {1} WHERE {2})", Column.Id, Tables.filedata, DbConnector.GetLikeQuery(Column.Path, parameterName, true)));
                index++;
            }
            return Tuple.Create(conditions, parameters);
        }

        private Tuple<string, List<DbParameter>> GetFilesQuery(ref List<string> files)
        {
            if (files == null || files.Count == 0)
            {
                return Tuple.Create(string.Empty, new List<DbParameter>());
            }
            // Blanks are removed from the caller's own list before it is replaced by a distinct
            // copy.
            files.RemoveAll(string.IsNullOrWhiteSpace);
            files = files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<DbParameter> parameters = new List<DbParameter>();
            int index = 0;
            foreach (string file in files)
            {
                parameters.Add(DbConnector.GetDbParameter(string.Format("@path{0}", index), file));
                index++;
            }
            // Returns a comma list of parameter names, for example "@path0,@path1", to fill an IN
            // (...) clause. A null or empty input gives an empty string.
            return Tuple.Create(string.Join(",", parameters.Select(p => p.ParameterName)), parameters);
        }

        private void AddToFileData(List<string> fileDataPaths, IList<DbParameter> parameters)
        {
            List<string> queries = new List<string>(fileDataPaths.Count);
            foreach (string value in fileDataPaths)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    queries.Add(string.Format("INSERT INTO {0} ({1}) ", Tables.filedata, Column.Path) + "VALUES (" + value + ")");
                }
            }
            try
            {
                DbConnector.UpdateTable(queries, parameters, false, -1);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, queries.FirstOrDefault(), null);
                throw;
            }
        }

        internal static string SplitOriginalIds(DataRow dataRow, out long key)
        {
            // Example: "5,7,5,9" gives key 5 and returns "7,9". Distinct keeps first-occurrence
            // order.
            List<string> values = dataRow.Field<string>("origID").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            values = values.Distinct().ToList();
            // Fewer than two distinct ids leaves nothing to merge, so key is 0 and the result is
            // empty.
            if (values.Count < 2)
            {
                key = 0;
                return string.Empty;
            }
            key = long.Parse(values[0]);
            values.RemoveAt(0);
            return string.Join(",", values);
        }

        private bool AddAttachShortCutsInBatches(ref bc request)
        {
            // Parents are grouped by their position in the enumeration, 166 per batch. Example:
            // 400 parents give batches of 166, 166 and 68.
            int batchSize = 166;
            foreach (Dictionary<long, List<long>> batch in request.parentFilesWithIds
                         .Select((pair, index) => new { Pair = pair, Index = index })
                         .GroupBy(item => item.Index / batchSize)
                         .Select(group => group.ToDictionary(item => item.Pair.Key, item => item.Pair.Value)))
            {
                if (!AddAttachShortCutsByIds(batch, request.insertAtFirst, request.newFirstPreviewParents))
                {
                    // The method stops at the first failing batch; batches already written stay
                    // written.
                    return false;
                }
            }
            return true;
        }

        internal sealed class EmbeddingGate
        {
            private EmbeddingGate(float[] vector, float min)
            {
                Vector = vector;
                Min = min;
            }

            public float[] Vector { get; }
            public float Min { get; }

            internal static EmbeddingGate Create(float[] vector, float min, int dim)
            {
                // A null vector or one whose length differs from dim yields no gate at all, so
                // callers must handle null.
                if (vector == null || vector.Length != dim)
                {
                    return null;
                }
                return new EmbeddingGate(vector, min);
            }

            public bool Passes(byte[] halfBlob, int n)
            {
                // The threshold is inclusive: a similarity exactly equal to Min passes.
                return CosineFromHalfBlob(Vector, halfBlob, n) >= Min;
            }
        }

        public sealed partial class SearchSettings : ICloneable
        {
            private const int SEARCH_ALL_SUBFOLDERS = -1;
            public string RegexPattern;
            public bool Regex;
            public long? Rating;
            public readonly int MaxResults;
            public Column[] Columns;
            public ParentData Parent;

            public SearchSettings(string searchPattern, IEnumerable<string> fileNames, List<SQLQuery> sQLPatterns, SearchFlags searchFlags, int level = SEARCH_ALL_SUBFOLDERS)
            {
                // fileNames and sQLPatterns must not be null; ToArray and AsReadOnly would throw.
                FileNames = fileNames.ToArray();
                RegexPattern = searchPattern == null ? string.Empty : searchPattern.Trim();
                // Regex matching is used only for a non-blank pattern with neither AND nor OR set;
                // those flags switch the pattern to term matching.
                Regex = !string.IsNullOrWhiteSpace(RegexPattern)
                    && !searchFlags.HasFlag(SearchFlags.AND)
                    && !searchFlags.HasFlag(SearchFlags.OR);
                Rating = null;
                MaxResults = EmbeddingCacheMaxSize;
                Columns = null;
                // AsReadOnly wraps the list rather than copying it, so later changes to the
                // caller's list show through.
                SQLPatterns = sQLPatterns.AsReadOnly();
                Parent = default(ParentData);
                this.SearchFlags = searchFlags;
                Level = level;
            }

            public string[] FileNames { get; private set; }

            public ReadOnlyCollection<SQLQuery> SQLPatterns { get; private set; }

            public SearchFlags SearchFlags { get; }

            public int Level { get; }

            public object Clone()
            {
                return DeepClone();
            }
        }
    }
}
