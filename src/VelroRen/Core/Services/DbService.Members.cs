using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Tables = VelroRen.Core.Types.Tables;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// The gallery and shortcut writers and the small helpers that the other parts of DbService
    /// call. A shortcut is a file row that links a filedata row to a directory (ParentId); a
    /// gallery entry is a file row that links a preview to the filedata row it belongs to
    /// (ParentFileId, or ParentMaterialId for a material).
    /// </summary>
    public abstract partial class DbService
    {
        /// <summary>Rows that a similarity scan skipped because the coarse gate refused them.</summary>
        private int _gateRejected;

        /// <summary>
        /// A request to attach previews to their parents by id, handed to AddAttachShortCutsInBatches:
        /// the preview filedata ids for each parent filedata id, whether they go first, and the
        /// parents whose first preview changed.
        /// </summary>
        private struct bc
        {
            public Dictionary<long, List<long>> parentFilesWithIds;
            public bool insertAtFirst;
            public HashSet<long> newFirstPreviewParents;
        }

        /// <summary>
        /// Links the given paths to a directory, adding the filedata rows that are missing. A path
        /// already linked to this directory is not linked twice. Lists longer than 250 go in
        /// chunks; the result tells whether the last chunk added a link.
        /// </summary>
        public bool AddShortCuts(long parentId, List<string> shortcutPaths)
        {
            if (shortcutPaths == null || shortcutPaths.Count < 1) return false;

            if (shortcutPaths.Count > 250)
            {
                var added = false;
                foreach (var chunk in shortcutPaths.Chunk(250)) added = AddShortCuts(parentId, chunk.ToList());
                return added;
            }

            var files = GetFilesQuery(ref shortcutPaths);
            AddUniqueFileDataPaths(files.Item1, files.Item2);

            var query = $"SELECT {Tables.filedata}.{Column.ID}, " +
                        $"MAX(CASE WHEN {Tables.file}.{Column.ParentId}={parentId} THEN 1 ELSE 0 END) AS Linked " +
                        $"FROM {Tables.filedata} " +
                        $"LEFT JOIN {Tables.file} ON {Tables.file}.{Column.FileDataId}={Tables.filedata}.{Column.ID} " +
                        $"WHERE {Tables.filedata}.{Column.Path} IN ({files.Item1}) " +
                        $"GROUP BY {Tables.filedata}.{Column.ID}";
            var queries = new List<string>(shortcutPaths.Count);
            using (var table = DbConnector.GetTable(query, files.Item2))
            {
                var time = UnixTime.GetNowUnixTimestamp();
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    if (Convert.ToInt64(row["Linked"]) != 0) continue;
                    queries.Add($"INSERT INTO {Tables.file} ({Column.Timestamp}, {Column.ParentId}, {Column.FileDataId}) " +
                                $"VALUES ({time}, {parentId}, {row.Field<long>(Column.ID)})");
                }
            }

            try
            {
                DbConnector.UpdateTable(queries, null, false);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, queries.FirstOrDefault());
                throw;
            }

            _cache.Clear();
            return queries.Count > 0;
        }

        /// <summary>
        /// Copies the links of the old parent (all of them, or those of the given paths) to the new
        /// parent. Errors are logged.
        /// </summary>
        public void CopyShortCuts(long oldParentId, long newParentId, List<string> shortcutPaths = null)
        {
            var query = $"INSERT INTO {Tables.file} ({Column.Timestamp}, {Column.ParentId}, {Column.ImageId}, {Column.ParentFileId}, {Column.FileDataId}) " +
                        $"SELECT {UnixTime.GetNowUnixTimestamp()}, {newParentId}, {Column.ImageId}, {Column.ParentFileId}, {Column.FileDataId} " +
                        $"FROM {Tables.file} WHERE {Column.ParentId}={oldParentId}";
            try
            {
                if (shortcutPaths != null && shortcutPaths.Count > 0)
                {
                    var queries = GetFilesQuery(ref shortcutPaths, query + " AND ");
                    DbConnector.UpdateTable(queries.Item1, queries.Item2, false);
                }
                else DbConnector.UpdateTable(query, null, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query);
            }
            _cache.Clear();
        }

        /// <summary>
        /// Moves the links of the old parent (all of them, or those of the given paths) to the new
        /// parent.
        /// </summary>
        public void MoveShortCuts(long newParentId, long oldParentId, List<string> shortcutPaths = null)
        {
            var query = $"UPDATE {Tables.file} SET {Column.ParentId} = {newParentId} WHERE {Column.ParentId} = {oldParentId}";
            try
            {
                if (shortcutPaths != null && shortcutPaths.Count > 0)
                {
                    var queries = GetFilesQuery(ref shortcutPaths, query + " AND ");
                    DbConnector.UpdateTable(queries.Item1, queries.Item2, true);
                }
                else DbConnector.UpdateTable(query, null, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query);
                throw;
            }
            _cache.Clear();
        }

        /// <summary>
        /// Removes the links of the given paths from one parent, or, without a parent, the paths'
        /// filedata rows everywhere. A link into an AI category (aiCategory) is kept as excluded,
        /// so the classifier does not put the file back into it.
        /// </summary>
        public void RemoveShortCuts(List<string> shortcutPaths, long? parentId = null, bool aiCategory = false)
        {
            if (shortcutPaths == null || shortcutPaths.Count < 1) return;

            var files = GetFilesQuery(ref shortcutPaths);
            var byPath = $"(SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} IN ({files.Item1}))";
            var parentCondition = parentId.HasValue ? $"{Column.ParentId}={parentId.Value} AND " : string.Empty;
            string query;
            if (aiCategory)
                query = $"UPDATE {Tables.file} SET {Column.IsExcluded}=1 WHERE {parentCondition}{Column.FileDataId} IN {byPath}";
            else if (parentId.HasValue)
                query = $"DELETE FROM {Tables.file} WHERE {parentCondition}{Column.FileDataId} IN {byPath}";
            else
                query = $"DELETE FROM {Tables.filedata} WHERE {Column.Path} IN ({files.Item1})";
            try
            {
                DbConnector.UpdateTable(query, files.Item2, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query);
                throw;
            }
            _cache.Clear();
        }

        /// <summary>
        /// Renames filedata paths by pattern (old path as a LIKE pattern); with makeUnique the rows
        /// that come to share a path are merged afterwards.
        /// </summary>
        public void RenameShortCuts(List<NameMapping> fileList, bool makeUnique = true)
        {
            if (fileList == null || fileList.Count < 1) return;

            var queries = new List<string>(fileList.Count);
            var parameters = new List<DbParameter>();
            var index = 0;
            foreach (var item in fileList.Where(item => !string.IsNullOrEmpty(item.OldPath)))
            {
                parameters.Add(DbConnector.GetDbParameter($"@newPath{index}", item.NewPath));
                parameters.Add(DbConnector.GetDbParameter($"@oldPath{index}", item.OldPath));
                queries.Add($"UPDATE {Tables.filedata} SET {Column.Path}=@newPath{index} WHERE {Column.Path} LIKE @oldPath{index} ESCAPE '|';");
                index++;
            }
            try
            {
                DbConnector.UpdateTable(queries, parameters, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, queries.FirstOrDefault());
                throw;
            }
            _cache.Clear();
            if (makeUnique) MakeFilesUnique(fileList.Select(item => item.NewPath).ToList());
        }

        /// <summary>
        /// Sets the gallery position of each preview (filedata id → index) under one parent; a
        /// material's gallery hangs on its materialdata row.
        /// </summary>
        public void ReorderShortCuts(long? parentFileId, Dictionary<long, int> itemsData, Column parentColumn = Column.ParentFileId)
        {
            if (itemsData == null || itemsData.Count < 2 || !parentFileId.HasValue) return;

            if (parentColumn == Column.ParentMaterialId)
            {
                parentFileId = GetValue<long?>($"SELECT {Column.MaterialDataId} FROM {Tables.material} WHERE {Column.ID}={parentFileId.Value}",
                    Column.MaterialDataId);
                if (!parentFileId.HasValue) return;
            }

            var queries = itemsData.Select(item =>
                $"UPDATE {Tables.file} SET {Column.ListIndex}={item.Value} WHERE {parentColumn}={parentFileId} AND {Column.FileDataId}={item.Key};").ToList();
            DbConnector.UpdateTable(queries, null, true);
            _cache.Clear();
        }

        /// <summary>
        /// The paths of a parent's gallery in gallery order; a material's gallery hangs on its
        /// materialdata row. With useCache a read of the last seconds is reused.
        /// </summary>
        public IEnumerable<string> GetGalleryShortCuts(long parentId, Column parentColumn = Column.ParentFileId, bool useCache = true)
        {
            var key = $"gallery:{parentColumn}:{parentId}";
            if (useCache && _cache.Contains(key) && _cache.Get<List<string>>(key) is List<string> cached) return cached;

            var parent = parentColumn == Column.ParentMaterialId
                ? $"(SELECT {Column.MaterialDataId} FROM {Tables.material} WHERE {Column.ID}={parentId})"
                : parentId.ToString();
            var query = $"SELECT {Tables.filedata}.{Column.Path} FROM {Tables.file} " +
                        $"JOIN {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                        $"WHERE {Tables.file}.{parentColumn}={parent} ORDER BY {Tables.file}.{Column.ListIndex}, {Tables.file}.{Column.ID}";
            var paths = new List<string>();
            using (var table = DbConnector.GetTable(query))
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                    paths.Add(row.Field<string>(Column.Path));
            }
            _cache.Set(key, paths);
            return paths;
        }

        /// <summary>The gallery paths of each of the given parents in one query, in gallery order.</summary>
        public Dictionary<long, List<string>> GetGalleryShortCutsBatch(IEnumerable<long> parentIds, Column parentColumn = Column.ParentFileId)
        {
            var result = new Dictionary<long, List<string>>();
            var ids = string.Join(",", parentIds ?? Enumerable.Empty<long>());
            if (ids.Length == 0) return result;

            var query = $"SELECT {Tables.file}.{parentColumn} AS Parent, {Tables.filedata}.{Column.Path} FROM {Tables.file} " +
                        $"JOIN {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                        $"WHERE {Tables.file}.{parentColumn} IN ({ids}) ORDER BY {Tables.file}.{Column.ListIndex}, {Tables.file}.{Column.ID}";
            using (var table = DbConnector.GetTable(query))
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    var parent = Convert.ToInt64(row["Parent"]);
                    if (!result.TryGetValue(parent, out var paths)) result[parent] = paths = new List<string>();
                    paths.Add(row.Field<string>(Column.Path));
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts the paths among the given parameters that filedata does not hold yet.
        /// </summary>
        private void AddUniqueFileDataPaths(string paramNames, List<DbParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(paramNames)) return;

            var query = $"SELECT {Column.ID}, {Column.Path} FROM {Tables.filedata} WHERE {Column.Path} IN ({paramNames});";
            var missing = parameters.Select(p => p.ParameterName).ToList();
            using (var table = DbConnector.GetTable(query, parameters))
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    var path = row.Field<string>(Column.Path);
                    missing.Remove(parameters.Where(p => string.Equals(p.Value?.ToString(), path, StringComparison.OrdinalIgnoreCase))
                                             .Select(p => p.ParameterName).FirstOrDefault());
                }
            }

            AddToFileData(missing, parameters);
        }

        /// <summary>
        /// Attaches the given paths as gallery entries of one parent, after the parent's existing
        /// entries or, with insertAtFirst, before them. A path already in this gallery is skipped.
        /// Previews that come from an imported catalogue (imported) are attached the same way.
        /// </summary>
        public bool AddAttachShortCuts(long parentItemId, List<string> shortcutPaths,
            Column parentColumn = Column.ParentFileId, bool insertAtFirst = false, bool imported = false)
        {
            if (shortcutPaths == null || shortcutPaths.Count < 1) return false;

            if (shortcutPaths.Count > 250)
            {
                var added = false;
                foreach (var chunk in shortcutPaths.Chunk(250))
                    added = AddAttachShortCuts(parentItemId, chunk.ToList(), parentColumn, insertAtFirst, imported);
                return added;
            }

            var files = GetFilesQuery(ref shortcutPaths);
            AddUniqueFileDataPaths(files.Item1, files.Item2);

            var ids = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            using (var table = DbConnector.GetTable(
                       $"SELECT {Column.ID}, {Column.Path} FROM {Tables.filedata} WHERE {Column.Path} IN ({files.Item1})", files.Item2))
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                    ids[row.Field<string>(Column.Path)] = row.Field<long>(Column.ID);
            }

            var previews = shortcutPaths.Where(ids.ContainsKey).Select(path => ids[path]).ToList();
            return AttachPreviews(parentItemId, previews, parentColumn, insertAtFirst, null);
        }

        /// <summary>
        /// Attaches preview filedata ids to each parent filedata id in one batch. Parents whose
        /// first preview changes (an empty gallery, or insertAtFirst) are added to
        /// newFirstPreviewParents before the write. Links that all stand already leave nothing to
        /// write, and that is no failure.
        /// </summary>
        public bool AddAttachShortCutsByIds(Dictionary<long, List<long>> parentFilesWithIds, bool insertAtFirst = false,
            HashSet<long> newFirstPreviewParents = null)
        {
            if (parentFilesWithIds == null || parentFilesWithIds.Count == 0) return false;

            var queries = new List<string>();
            foreach (var pair in parentFilesWithIds)
                queries.AddRange(GetAttachQueries(pair.Key, pair.Value, Column.ParentFileId, insertAtFirst, newFirstPreviewParents));
            return queries.Count == 0 || WriteAttachQueries(queries);
        }

        private bool AttachPreviews(long parentItemId, List<long> previewIds, Column parentColumn, bool insertAtFirst,
            HashSet<long> newFirstPreviewParents) =>
            WriteAttachQueries(GetAttachQueries(parentItemId, previewIds, parentColumn, insertAtFirst, newFirstPreviewParents));

        private List<string> GetAttachQueries(long parentItemId, List<long> previewIds, Column parentColumn, bool insertAtFirst,
            HashSet<long> newFirstPreviewParents)
        {
            var queries = new List<string>();
            if (previewIds == null || previewIds.Count == 0) return queries;

            var existing = new HashSet<long>();
            long? first = null, last = null;
            using (var table = DbConnector.GetTable(
                       $"SELECT {Column.FileDataId}, {Column.ListIndex} FROM {Tables.file} WHERE {parentColumn}={parentItemId}"))
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    var index = row.Field<long?>(Column.ListIndex) ?? 0;
                    existing.Add(row.Field<long?>(Column.FileDataId) ?? 0);
                    first = first == null ? index : Math.Min(first.Value, index);
                    last = last == null ? index : Math.Max(last.Value, index);
                }
            }

            var newIds = previewIds.Where(id => id > 0 && existing.Add(id)).ToList();
            if (newIds.Count == 0) return queries;

            // The new entries follow the last one, or end just before the first one.
            var position = insertAtFirst ? (first ?? 0) - newIds.Count - 1 : last ?? 0;
            var time = UnixTime.GetNowUnixTimestamp();
            foreach (var id in newIds)
            {
                position++;
                queries.Add($"INSERT INTO {Tables.file} ({Column.Timestamp}, {Column.ListIndex}, {parentColumn}, {Column.FileDataId}) " +
                            $"VALUES ({time}, {position}, {parentItemId}, {id})");
            }

            if (insertAtFirst || first == null) newFirstPreviewParents?.Add(parentItemId);
            return queries;
        }

        private bool WriteAttachQueries(List<string> queries)
        {
            if (queries.Count == 0) return false;
            try
            {
                var written = DbConnector.UpdateTable(queries, null, false).IsSuccess;
                _cache.Clear();
                return written;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, queries[0]);
                throw;
            }
        }

        /// <summary>
        /// The filedata id and path of the files linked to the given directories, each file once,
        /// in the order of the column given (the link's ListIndex by default).
        /// </summary>
        public IEnumerable<(long Id, string Path)> GetItemsByCategoriesWithId(IEnumerable<long> parentIds, Enum orderby = null,
            bool excludeHidden = true, int maxItems = 0)
        {
            var result = new List<(long Id, string Path)>();
            var ids = string.Join(",", parentIds ?? Enumerable.Empty<long>());
            if (ids.Length == 0) return result;

            var query = $"SELECT {Tables.filedata}.{Column.ID}, {Tables.filedata}.{Column.Path} FROM {Tables.file} " +
                        $"JOIN {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                        $"WHERE {Tables.file}.{Column.ParentId} IN ({ids})" +
                        (excludeHidden ? $" AND {Tables.file}.{Column.IsExcluded}=0" : "") +
                        $" GROUP BY {Tables.filedata}.{Column.ID}, {Tables.filedata}.{Column.Path}" +
                        $" ORDER BY MIN({Tables.file}.{orderby ?? Column.ListIndex})" +
                        (maxItems > 0 ? $" LIMIT {maxItems}" : "");
            using (var table = DbConnector.GetTable(query))
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                    result.Add((row.Field<long>(Column.ID), row.Field<string>(Column.Path)));
            }
            return result;
        }

        /// <summary>
        /// The similarity of a stored half-precision embedding to the query; false when its size
        /// differs from the query's or the gate refuses it.
        /// </summary>
        private static bool TryScoreEmbeddingRow(byte[] raw, int dim, float[] q, EmbeddingGate gate, out float similarity)
        {
            similarity = 0f;
            if (raw.Length / 2 != dim) return false;
            if (gate != null && !gate.Passes(raw, dim)) return false;
            similarity = CosineFromHalfBlob(q, raw, dim);
            return true;
        }

        /// <summary>An OR of the given categories as parents of the file rows under the alias.</summary>
        private static string jc(CategoriesData[] categories, string alias) =>
            string.Join(" OR ", categories.Select(category => $"{alias}.{Column.ParentId} = {category.ID}"));
    }
}
