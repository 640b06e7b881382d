using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    // The shortcut (file link) members the browser's catalogue calls (034's TreeDataBase and its drag and drop),
    // in the forms those callers use; their statements are 019's older copies of them.
    public abstract partial class DbService
    {
        /// <summary>The gallery of a file (or material): the paths linked to it, in their gallery order.</summary>
        public IEnumerable<string> GetGalleryShortCuts(long parentId, Column parentColumn = Column.ParentFileId, bool useCache = true)
        {
            var cacheKey = $"gallery{parentColumn}{parentId}";
            if (useCache && _cache.Contains(cacheKey))
            {
                return _cache.Get<List<string>>(cacheKey) ?? new List<string>();
            }

            var selectQuery = DbConnector is Connectors.MySqlConnector ? MY_SQL_SET_MODE : string.Empty;
            selectQuery += $"SELECT {Tables.filedata}.{Column.Path}";
            // A material's gallery hangs on its materialdata row, reached from the material row.
            if (parentColumn == Column.ParentMaterialId)
                selectQuery += $" FROM ({Tables.materialdata}, {Tables.file}) " +
                               $" LEFT Join {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                               $" LEFT Join {Tables.material} ON {Tables.material}.{Column.ID}={parentId} " +
                               $" WHERE {Tables.file}.{parentColumn}={Tables.materialdata}.{Column.ID}" +
                               $" AND {Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId}";
            else
                selectQuery += $" FROM {Tables.file} " +
                               $" LEFT Join {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                               $" WHERE {Tables.file}.{parentColumn}={parentId}";
            selectQuery += $" GROUP BY {Tables.filedata}.{Column.Path} ORDER BY MIN({Tables.file}.{Column.ListIndex})";

            try
            {
                using (var table = DbConnector.GetTable(selectQuery))
                {
                    var paths = table?.AsEnumerable().Select(row => row.Field<string>(Column.Path)).ToList() ?? new List<string>();
                    _cache.Set(cacheKey, paths);
                    return paths;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
            }
            return new List<string>();
        }

        /// <summary>Sets the gallery order: each linked file (by filedata id) gets its new list index.</summary>
        public void ReorderShortCuts(long? parentFileId, Dictionary<long, int> itemsData, Column parentColumn = Column.ParentFileId)
        {
            if (itemsData == null || itemsData.Count < 2 || !parentFileId.HasValue)
                return;

            if (parentColumn == Column.ParentMaterialId)
            {
                var dataId = GetValue<long?>($"SELECT {Column.MaterialDataId} FROM {Tables.material} WHERE {Column.ID}={parentFileId.Value}", Column.MaterialDataId);
                if (!dataId.HasValue)
                    return;
                parentFileId = dataId;
            }

            var queries = itemsData.Select(item =>
                $"UPDATE {Tables.file} SET {Column.ListIndex}={item.Value} WHERE {parentColumn}={parentFileId} AND {Column.FileDataId}={item.Key};").ToList();
            DbConnector.UpdateTable(queries, null, true);
            _cache.Clear();
        }

        /// <summary>Renames paths (a folder's path renames all below it); <paramref name="makeUnique"/> merges rows that then share a path.</summary>
        public void RenameShortCuts(List<NameMapping> fileList, bool makeUnique = true)
        {
            if (fileList == null || fileList.Count < 1)
                return;

            var queries = new List<string>(fileList.Count * 2);
            var parameters = new List<DbParameter>();
            var index = 0;
            foreach (var item in fileList)
            {
                if (string.IsNullOrEmpty(item.OldPath))
                    continue;
                parameters.Add(DbConnector.GetDbParameter($"@newPath{index}", item.NewPath));
                parameters.Add(DbConnector.GetDbParameter($"@oldPath{index}", item.OldPath));
                queries.Add($"UPDATE {Tables.filedata} SET {Column.Path}=@newPath{index} WHERE {Column.Path}=@oldPath{index};");
                index++;
            }
            if (queries.Count == 0)
                return;

            DbConnector.UpdateTable(queries, parameters, true);
            _cache.Clear();
            if (makeUnique)
                MakeFilesUnique(fileList.Select(item => item.NewPath).ToList());
        }

        /// <summary>Links the files of one directory (or only those paths) to another as well.</summary>
        public void CopyShortCuts(long oldParentId, long newParentId, List<string> shortcutPaths = null)
        {
            var now = UnixTime.GetNowUnixTimestamp();
            var insert = $"INSERT INTO {Tables.file} ({Column.Timestamp}, {Column.ParentId}, {Column.ImageId}, {Column.ParentFileId}, {Column.FileDataId}) " +
                         $"SELECT {now}, {newParentId}, {Column.ImageId}, {Column.ParentFileId}, {Column.FileDataId} " +
                         $"FROM {Tables.file} WHERE {Column.ParentId}={oldParentId}";
            RunForPaths(insert, shortcutPaths, false);
        }

        /// <summary>
        /// Moves the links of one directory (or only those paths) to another. Links an AI category holds are made
        /// anew in the target and kept, excluded, in the AI category, so the classifier does not link them again.
        /// </summary>
        public void MoveShortCuts(long newParentId, long oldParentId, List<string> shortcutPaths = null, bool fromAiCategory = false)
        {
            if (fromAiCategory)
            {
                CopyShortCuts(oldParentId, newParentId, shortcutPaths);
                RunForPaths($"UPDATE {Tables.file} SET {Column.IsExcluded}=1 WHERE {Column.ParentId}={oldParentId}", shortcutPaths, true);
                return;
            }
            RunForPaths($"UPDATE {Tables.file} SET {Column.ParentId}={newParentId} WHERE {Column.ParentId}={oldParentId}", shortcutPaths, true);
        }

        /// <summary>
        /// Takes the paths out of a directory; without one, out of the catalogue. Links an AI category holds are
        /// excluded rather than deleted, so the classifier does not link them again.
        /// </summary>
        public void RemoveShortCuts(List<string> shortcutPaths, long? parentId = null, bool fromAiCategory = false)
        {
            if (shortcutPaths == null || shortcutPaths.Count < 1)
                return;

            var files = GetFilesQuery(ref shortcutPaths);
            string query;
            if (parentId.HasValue)
            {
                var action = fromAiCategory ? $"UPDATE {Tables.file} SET {Column.IsExcluded}=1" : $"DELETE FROM {Tables.file}";
                query = $"{action} WHERE {Column.ParentId}={parentId.Value} AND {Column.FileDataId} IN " +
                        $"(SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} IN({files.Item1}))";
            }
            else
            {
                query = $"DELETE FROM {Tables.filedata} WHERE {Column.Path} IN({files.Item1})";
            }
            DbConnector.UpdateTable(query, files.Item2, true);
            _cache.Clear();
        }

        /// <summary>Runs the statement for the whole directory, or once for each path (as a condition on the link's file).</summary>
        private void RunForPaths(string statement, List<string> shortcutPaths, bool rethrow)
        {
            try
            {
                if (shortcutPaths != null && shortcutPaths.Count > 0)
                {
                    var conditions = GetFilesQuery(ref shortcutPaths, " AND ");
                    DbConnector.UpdateTable(conditions.Item1.Select(condition => statement + condition).ToList(), conditions.Item2, true);
                }
                else
                {
                    DbConnector.UpdateTable(new List<string> { statement }, null, true);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, statement);
                if (rethrow)
                    throw;
            }
            _cache.Clear();
        }
    }
}
