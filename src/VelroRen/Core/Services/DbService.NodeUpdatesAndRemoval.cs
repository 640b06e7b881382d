using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Prinotix;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
#if UNITY_EDITOR || !WEB_API
    /// <summary>
    /// This class is a service for database operations. It is responsible for comunicating with the database
    /// </summary>
    public abstract partial class DbService : IDisposable
    {
        public void MoveNode(long targetId, long? newParentId, DbCategory newTreeType, int newIndex)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            string GetDirectoryPath(long directoryId)
            {
                string query = $"SELECT {Tables.directorydata}.{Column.Path} " +
                               $"FROM {Tables.directory} " +
                               $"JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id} = {Tables.directory}.{Column.DirectoryDataId} " +
                               $"WHERE {Tables.directory}.{Column.Id} = {directoryId} LIMIT 1";
                using (DataTable dt = DbConnector.GetTable(query))
                {
                    if (dt?.Rows.Count > 0)
                    {
                        return dt.Rows[0].Field<string>(Column.Path);
                    }
                }

                return string.Empty;
            }
            string path = GetDirectoryPath(targetId);
            string searchIndex = BuildDirectorySearchIndex(path, newParentId);
            var paramts = new[] {
                DbConnector.GetDbParameter($"@{Column.ParentId }", newParentId),
                DbConnector.GetDbParameter($"@{Column.Timestamp}", UnixTime.GetNowUnixTimestamp()),
                DbConnector.GetDbParameter($"@{Column.SearchIndex}", searchIndex),
            };
            string query0 = $"UPDATE {Tables.directory} SET {Column.ParentId}=@{Column.ParentId}, {Column.ListIndex}={newIndex}, " +
                           $"{Column.Category}={(int)newTreeType}, {Column.Timestamp}=@{Column.Timestamp}, " +
                           $"{Column.SearchIndex}=@{Column.SearchIndex} WHERE {Column.Id}={targetId};";
            try
            {
                DbConnector.UpdateTable(query0, paramts);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e);
            }

            _cache.Clear();
            return;
        }
        public void UpdateNodesIndex(Dictionary<long, int> nodesData)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            if (nodesData == null || nodesData.Count < 1) { return; }

            var queries = new List<string>(nodesData.Count);
            foreach (var node in nodesData)
            {
                queries.Add($"UPDATE {Tables.directory} SET {Column.ListIndex}={node.Value} WHERE {Column.Id}={node.Key};");
            }

            try
            {
                DbConnector.UpdateTable(queries);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, queries.FirstOrDefault());
                throw;
            }

            _cache.Clear();
        }

        public void UpdateNodeRename(long targetId, string newPath, string oldPath = null)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked. Target ID: {targetId}," +
                $" New Path: {newPath}, Old Path: {oldPath}");
            if (string.IsNullOrWhiteSpace(newPath)) { return; }

            bool isVirtualNode = string.IsNullOrWhiteSpace(oldPath);
            try
            {
                if (isVirtualNode)
                {
                    RenameVirtualNode(targetId, newPath);
                }
                else
                {
                    RenameSystemFolder(newPath, oldPath);
                    MakeFilesUniqueUnder(newPath);
                }
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e);
            }

            if (isVirtualNode)
            {
                _cache.Clear();
                return;
            }

            // On MySQL the directory uniqueness pass runs in the background.
            if (DbConnector is Connectors.MySqlConnector)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    MakeDirectoryUnique();
                }, null);
            }
            else
            {
                MakeDirectoryUnique();
            }

            _cache.Clear();
        }
        public void UpdatePaths(List<NameMapping> paths, Tables table, bool makeUnique)
        {
            if (paths == null || paths.Count == 0) { return; }
            bool? originalTriggerState = null;
            if (paths.Count > filesSplitSize)
            {
                originalTriggerState = DbConnector.DisableTriggers;
                DbConnector.DisableTriggers = true;
            }

            try
            {
                var queries = new List<string>(paths.Count);
                var parameters = new List<System.Data.Common.DbParameter>();
                int n = 0;
                var batchBuilder = new StringBuilder();
                foreach (var pathMap in paths)
                {
                    if (string.IsNullOrWhiteSpace(pathMap.OldPath)) continue;
                    if (table == Tables.directory || table == Tables.All)
                    {
                        string dirQuery = $"UPDATE {Tables.directorydata} SET {Column.Path}= @newPath{n} " +
                                       $"WHERE {Column.Path} LIKE @oldPath{n} ESCAPE '|'" +
                                       $" LIMIT {100};";
                        batchBuilder.Append(dirQuery);
                    }

                    if (table == Tables.file || table == Tables.All)
                    {
                        string fileQuery = $"UPDATE {Tables.filedata} SET {Column.Path}= @newPath{n} " +
                                       $"WHERE {Column.Path} LIKE @oldPath{n} ESCAPE '|'" +
                                       $" LIMIT {100};";
                        batchBuilder.Append(fileQuery);
                    }

                    if (batchBuilder.Length >= EmbeddingCacheMaxSize)
                    {
                        queries.Add(batchBuilder.ToString());
                        batchBuilder.Clear();
                    }
                    parameters.Add(DbConnector.GetDbParameter($"@newPath{n}", pathMap.NewPath));
                    parameters.Add(DbConnector.GetDbParameter($"@oldPath{n}", pathMap.OldPath));
                    n++;
                }
                if (batchBuilder.Length > 0) { queries.Add(batchBuilder.ToString()); }
                var result = DbConnector.UpdateTable(queries, parameters);
                // the query limit was reached, so run the queries again without it
                if (result.IsSuccess && result.AffectedRows >= 100)
                {
                    for (int i = 0; i < queries.Count; i++)
                    {
                        queries[i] = queries[i].Replace($" LIMIT {100}", string.Empty);
                    }

                    DbConnector.UpdateTable(queries, parameters);
                }
                if (makeUnique)
                {   // on MySQL the uniqueness passes run in the background
                    if (DbConnector is Connectors.MySqlConnector)
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                        {
                            MakeFilesUnique();
                            MakeDirectoryUnique();
                        }, null);
                    }
                    else
                    {
                        MakeFilesUnique();
                        MakeDirectoryUnique();
                    }
                }
            }
            finally
            {
                if (originalTriggerState.HasValue)
                {
                    DbConnector.DisableTriggers = originalTriggerState.Value;
                }
                _cache.Clear();
            }
        }
        private void DeleteMatLibUnderPath(DbParameter[] parameters)
        {
            // pick up material groups whose content matches the pattern or the fixed pattern
            string query = $"SELECT {Tables.directory}.{Column.Id} FROM {Tables.directory}" +
                $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id} = {Tables.directory}.{Column.DirectoryDataId}" +
                $" WHERE ({DbConnector.GetLikeQuery($"{Tables.directorydata}.{Column.Path}", $"@{Column.Path}", true)}" +
                $"     OR {DbConnector.GetLikeQuery($"{Tables.directorydata}.{Column.Path}", $"@fix{Column.Path}", true)})" +
                $" AND {Column.Category} = {(int)DbCategory.Materials};";
            using (DataTable groupData = DbConnector.GetTable(query, parameters))
            {
                long[] groupIds = groupData.Rows.Cast<DataRow>()
                    .Select(r => r.Field<long?>(Column.Id))
                    .Where(id => id.HasValue)
                    .Select(id => id.Value)
                    .ToArray();
                if (!groupIds.Any()) { return; }

                var matIds = new List<long>();
                query = $"SELECT DISTINCT {Column.MaterialDataId} FROM {Tables.material}" +
                        $" WHERE {Column.ParentId} IN ({string.Join(",", groupIds)})";
                using (DataTable data = DbConnector.GetTable(query))
                {
                    foreach (DataRow row in data.Rows)
                    {
                        matIds.Add(row.Field<long>(Column.MaterialDataId));
                    }
                }

                if (!matIds.Any()) { return; }

                RemoveMaterialdataCascades(matIds);
                query = $"DELETE FROM {Tables.materialdata} WHERE {Column.Id} IN ({string.Join(",", matIds)});";

                DbConnector.UpdateTable(query, null, false);
            }
        }
        private void DeleteDirectoriesUnderPath(DbParameter[] parameters)
        {
            var directoryIds = new List<long>();
            string query = $"SELECT {Column.Id} FROM {Tables.directorydata}" +
                $" WHERE {DbConnector.GetLikeQuery(Column.Path, $"@{Column.Path}", true)}" +
                $" OR {DbConnector.GetLikeQuery(Column.Path, $"@fix{Column.Path}", true)}";
            using (DataTable dt = DbConnector.GetTable(query, parameters))
            {
                foreach (DataRow r in dt.Rows)
                {
                    directoryIds.Add(r.Field<long>(Column.Id));
                }
            }

            if (!directoryIds.Any()) { return; }

            var fileQueryIds = new List<long>();
            query = $"SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.DirectoryDataId} IN ({string.Join(",", directoryIds)})";
            using (DataTable dt = DbConnector.GetTable(query))
            {
                foreach (DataRow r in dt.Rows)
                {
                    fileQueryIds.Add(r.Field<long>(Column.Id));
                }
            }

            var allDirectoryIds = GetAllDescendantDirectoryIds(fileQueryIds);
            RemoveDirectoryCascades(allDirectoryIds);
            var queries = new List<string>()
            {
                $"DELETE FROM {Tables.directory}" +
                    $"     WHERE {Column.Id}  IN ({string.Join(",", allDirectoryIds)});",
                $"DELETE FROM {Tables.directorydata} WHERE {Column.Id}  IN ({string.Join(",", directoryIds)});"
            };
            DbConnector.UpdateTable(queries, null, false);
        }
        private void DeleteFiledataUnderPath(DbParameter[] parameters)
        {
            var fileIds = new List<long>();
            string query = $"SELECT {Column.Id} FROM {Tables.filedata}" +
                $" WHERE {DbConnector.GetLikeQuery(Column.Path, $"@{Column.Path}", true)}" +
                $" OR {DbConnector.GetLikeQuery(Column.Path, $"@fix{Column.Path}", true)}";
            using (DataTable dt = DbConnector.GetTable(query, parameters))
            {
                foreach (DataRow r in dt.Rows)
                {
                    fileIds.Add(r.Field<long>(Column.Id));
                }
            }

            if (!fileIds.Any()) { return; }

            DeleteFiledataWithCascades(fileIds);
        }
        private void RemoveDirectoryNodes(List<long> nodes)
        {
            var allNodesToRemove = GetAllDescendantDirectoryIds(nodes);
            if (allNodesToRemove.Count == 0) { return; }

            RemoveDirectoryCascades(allNodesToRemove);
            string query = $"DELETE FROM {Tables.directory} WHERE {Column.Id} IN ({string.Join(",", allNodesToRemove)});";
            DbConnector.UpdateTable(query, null, false);
        }
        private void RemoveDirectorydataNodes(IEnumerable<long> nodes)
        {
            var dataIds = new List<long>();
            string query = $"SELECT DISTINCT {Column.DirectoryDataId} FROM {Tables.directory}" +
                    $" INNER JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id} = {Tables.directory}.{Column.DirectoryDataId}" +
                    $" WHERE {Tables.directory}.{Column.Id} IN ({string.Join(",", nodes)})";
            using (DataTable dt = DbConnector.GetTable(query))
            {
                foreach (DataRow r in dt.Rows)
                {
                    dataIds.Add(r.Field<long>(Column.DirectoryDataId));
                }
            }

            if (dataIds.Count == 0) { return; }

            var directoryIds = new List<long>();
            query = $"SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.DirectoryDataId} IN ({string.Join(",", dataIds)})";
            using (DataTable dt = DbConnector.GetTable(query))
            {
                foreach (DataRow r in dt.Rows)
                {
                    directoryIds.Add(r.Field<long>(Column.Id));
                }
            }

            var allDirectoryIds = GetAllDescendantDirectoryIds(directoryIds);
            RemoveDirectoryCascades(allDirectoryIds);
            query = $"DELETE FROM {Tables.directory} WHERE {Column.Id} IN ({string.Join(",", allDirectoryIds)});";
            DbConnector.UpdateTable(query, null, false);

            query = $"DELETE FROM {Tables.directorydata} WHERE {Column.Id} IN ({string.Join(",", dataIds)});";
            DbConnector.UpdateTable(query, null, false);
        }
        private List<long> GetAllDescendantDirectoryIds(IEnumerable<long> rootIds)
        {
            var rootList = rootIds.ToList();
            if (rootList.Count == 0) { return new List<long>(); }

            // the root nodes and every descendant directory
            string query = "WITH RECURSIVE descendants AS (" +
                $"  SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.Id} IN ({string.Join(",", rootList)})" +
                  "  UNION ALL" +
                $"  SELECT d.{Column.Id} FROM {Tables.directory} d" +
                $"  JOIN descendants ON d.{Column.ParentId} = descendants.{Column.Id}" +
                $") SELECT {Column.Id} FROM descendants";
            var result = new List<long>();
            using (DataTable dt = DbConnector.GetTable(query))
            {
                foreach (DataRow r in dt.Rows)
                {
                    result.Add(r.Field<long>(Column.Id));
                }
            }

            return result;
        }
        /// <summary>
        /// Deletes every row in the dependent tables that belongs to the given directory ids.
        /// </summary>
        private void RemoveDirectoryCascades(IEnumerable<long> directoryIds)
        {
            var ids = directoryIds.ToList();
            if (ids.Count == 0) { return; }

            string idList = string.Join(",", ids);
            var queries = new List<string>()
            {   // files in the directories
                $"DELETE FROM {Tables.file}     WHERE {Column.ParentId} IN ({idList});",
                // materials in the directories
                $"DELETE FROM {Tables.material} WHERE {Column.ParentId} IN ({idList});",
            };
            DbConnector.UpdateTable(queries, null, false);
            RemoveSmartCategoryQueries(idList);
        }
        /// <summary>
        /// Deletes filedata rows by id and every row in the dependent tables holding those ids.
        /// Large id sets are split into chunks.
        /// </summary>
        private void DeleteFiledataWithCascades(IEnumerable<long> filedataIds)
        {
            var ids = filedataIds.ToList();
            if (ids.Count == 0) { return; }

            var removedIds = new List<long>();
            try
            {
                for (int i = 0; i < ids.Count; i += filesSplitSize)
                {
                var chunk = ids.Skip(i).Take(filesSplitSize).ToList();
                string idList = string.Join(",", chunk);

                // embedding ids of the removed files; if they cannot be read the chunk is skipped
                if (!TrySelectIds($"SELECT {Column.FileDataId} FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} IN ({idList});",
                        Column.FileDataId, out List<long> embeddingIds))
                {
                    Logging.Instance.Warn($"DeleteFiledataWithCascades: chunk of {chunk.Count} skipped, filedata kept: embeddings could not be read");
                    continue;
                }

                bool deleted = DbConnector.UpdateTable(new List<string>()
                {   // clear references to the removed filedata
                    $"UPDATE {Tables.filedata} SET {Column.AIPreviewID} = NULL WHERE {Column.AIPreviewID} IN ({idList});",
                    // remove indexed file color rows
                    $"DELETE FROM {Tables.imageColors} WHERE {Column.FileDataId}  IN ({idList});",
                    // remove embedding rows
                    $"DELETE FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} IN ({idList});",
                    // remove file entries pointing at the removed filedata
                    $"DELETE FROM {Tables.file} WHERE {Column.FileDataId}  IN ({idList}) OR {Column.ParentFileId} IN ({idList});",
                    // remove the filedata rows
                    $"DELETE FROM {Tables.filedata} WHERE {Column.Id} IN ({idList});"
                }, null, false, 3600).IsSuccess;
                if (deleted)
                {
                    removedIds.AddRange(embeddingIds);
                }
                else
                {
                    Logging.Instance.Warn($"DeleteFiledataWithCascades: chunk of {chunk.Count} failed, filedata kept: " +
                        (DbConnector.LastError?.Message ?? string.Empty));
                }

                }
            }
            finally
            {
                PurgeDeletedEmbeddings(removedIds, "files removed from the database");
            }
        }
        /// <summary>
        /// Removes the embedding cache points of deleted rows from the local cache file and - on MySQL - from the
        /// mirror table (in the background).
        /// </summary>
        private void PurgeDeletedEmbeddings(List<long> ids, string reason)
        {
            if (ids == null || ids.Count == 0) { return; }

            List<long> snapshot;
            try
            {
                string cachePath = GetVectorCacheSourcePath();
                if (string.IsNullOrWhiteSpace(cachePath)) { return; }

                RemoveFromBinaryCache(cachePath, ids);
                if (!(DbConnector is Connectors.MySqlConnector)) { return; }

                if (ids.Count > MirrorPointDeleteLimit)
                {   // too many ids: mark the mirror for a rebuild instead of deleting them one by one
                    MarkMirrorNeedsRebuild(cachePath, $"{ids.Count} embedding(s) deleted: {reason}");
                    return;
                }

                snapshot = ids.ToList();
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { DeleteEmbeddingsFromMirror(cachePath, snapshot); }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error(ex, "PurgeDeletedEmbeddings: mirror delete failed");
                        MarkMirrorNeedsRebuild(cachePath, $"{snapshot.Count} embedding(s) could not be removed from the mirror: {reason}");
                    }
                }, null);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "PurgeDeletedEmbeddings failed");
            }
        }
        /// <summary>
        /// True-negative contract for select queries: exception = could not read (false), legitimately empty set = true.
        /// </summary>
        private bool TryGetTable(string query, out DataTable table)
        {
            if (DbConnector.TryGetTable(query, out table, out Exception ex)) { return true; }

            Logging.Instance.Warn("TryGetTable: read failed: " + ex?.Message);
            return false;
        }
        /// <summary>
        /// Reads a single id column, false when the query could not be executed (distinct from an empty set).
        /// </summary>
        private bool TrySelectIds(string query, Column column, out List<long> ids)
        {
            ids = new List<long>();
            if (!TryGetTable(query, out DataTable dt)) { return false; }

            using (dt)
            {
                string columnName = column.ToString();
                foreach (DataRow row in dt.Rows)
                {
                    object value = row[columnName];
                    if (value != null && value != DBNull.Value) { ids.Add(Convert.ToInt64(value)); }
                }
            }

            return true;
        }
        public bool RemoveFiledataOrphans(Func<bool> isCancelled = null, Action<int> reportPercent = null)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            long clearedCount = 0;
            bool success = false;
            var removedIds = new List<long>();
            try
            {
                success = RemoveFiledataOrphansCore(isCancelled, reportPercent, removedIds, ref clearedCount);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, "RemoveFiledataOrphans failed");
            }

            PurgeDeletedEmbeddings(removedIds, "orphaned embeddings removed");
            string state = !success ? "stopped on failure"
                : isCancelled != null && isCancelled() ? "cancelled" : "completed";
            Logging.Instance.Info($"RemoveFiledataOrphans: {state}, " +
                $"preview links + embeddings cleared={clearedCount} (file/imageColors rows not counted)");
            return success;
        }
    }
#endif
}
