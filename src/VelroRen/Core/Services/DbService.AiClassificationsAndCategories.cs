using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        public T GetItemData<T>(long? itemId, Tables table, Column column)
        {
            switch (table)
            {                
                case Tables.filedata:
                case Tables.materialdata:
                    {
                        // A null, zero or negative id returns default(T) without a query. That
                        // means null for reference types and 0 or false for value types.
                        if (itemId == null || itemId <= 0) return default(T);

                        // Both parts of the filter are named from enums and the id is a positive
                        // long, so the statement is built by formatting rather than with
                        // parameters.
                        var sql = string.Format("SELECT {0} FROM {1} WHERE {2}={3};", column, table, Column.Id, itemId);
                        using (var dataTable = DbConnector.GetTable(sql))
                        {
                            // A missing row and a null-returning connector both give default(T),
                            // so the caller cannot tell them apart from a stored default value.
                            return dataTable != null && dataTable.Rows.Count > 0 ? dataTable.Rows[0].Field<T>(column) : default(T);
                        }
                    }
            }

            // Any table other than Files or Folders ends up here, so there is no silent fallback
            // to another table.
            throw new ArgumentException(nameof(table) + $": Must be {Tables.filedata} or {Tables.materialdata}");
        }

        public void RemoveAiClassifications(IEnumerable<long> fileDataIds, IEnumerable<string> directories = null, bool skipExcluded = false)
        {
            if (fileDataIds == null || !fileDataIds.Any()) return;

            var ids = fileDataIds.Where(id => id > 0).Distinct().ToArray();
            if (ids.Length == 0) return;

            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} invoked for {ids.Length} ids");

            var aiFavoriteTypes = Enum.GetValues(typeof(AIFavoritesType)).Cast<int>();
            var aiTypeList = string.Join(",", aiFavoriteTypes);

            // AI descriptions are deleted by path before any file rows are touched, and outside
            // the try, so errors here are not logged by this method.
            ClearAiDirectories(directories);

            try
            {
                var chunks = ids.Chunk(splitSize);
                foreach (var chunk in chunks)
                {
                    var chunkIdsList = string.Join(",", chunk);

                    var aiFilter =
                            $"  AND {Column.Score} > 0 " +
                            $"  AND {Column.IsExcluded} = 0 " +
                            $"  AND {Column.ParentId} IN (SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.DirectoryType} IN ({aiTypeList}));";

                    // This query keeps only files that still have a non-excluded AI link in an
                    // AI-typed directory. It is read before the DELETE below removes those links;
                    // run afterwards, it would find nothing.
                    var selectIdsSql =
                        $"SELECT DISTINCT {Column.FileDataId} FROM {Tables.file} " +
                        $"WHERE {Column.FileDataId} IN ({chunkIdsList}) " +
                        aiFilter;

                    var idsToProcess = chunk.ToList();
                    string filesIdsForUpdate = chunkIdsList;

                    // With skipExcluded, the file rows, embeddings and vector cache are reset only
                    // for files whose AI links are all being removed here. Files with excluded
                    // links keep their rating and description.
                    if (skipExcluded)
                    {
                        var filteredIds = new List<long>();
                        using (var dataTable = DbConnector.GetTable(selectIdsSql))
                        {
                            if (dataTable != null)
                            {
                                foreach (var r in dataTable.Rows)
                                {
                                    var id = ((DataRow)r).Field<long>(Column.FileDataId);
                                    if (id > 0) filteredIds.Add(id);
                                }
                            }
                        }

                        // null marks a chunk with nothing to reset, so the UPDATE, the embedding
                        // delete and the cache removal are all skipped for it.
                        filesIdsForUpdate = filteredIds.Count > 0 ? string.Join(",", filteredIds) : null;
                        idsToProcess = filteredIds;
                    }

                    // The link DELETE always covers the whole chunk. With skipExcluded it leaves
                    // excluded links in place, which is why the filtered ids were read first.
                    var cmds = new List<string>(2)
                        {
                        $"DELETE FROM {Tables.file} " +
                        $"WHERE {Column.FileDataId} IN ({chunkIdsList}) " +
                        $"  AND {Column.Score} > 0 " +
                        $"  AND {Column.ParentId} IN (SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.DirectoryType} IN ({aiTypeList}))" +
                        (skipExcluded ? $"  AND {Column.IsExcluded} = 0" : "") + ";",
                        };

                    if (filesIdsForUpdate != null)
                    {
                        cmds.Add(
                            $"UPDATE {Tables.filedata} SET " +
                            $"{Column.HasClassification} = 0, " +
                            $"{Column.Rating} = 0, " +
                            $"{Column.UserComment} = NULL " +
                            $"WHERE {Column.Id} IN ({filesIdsForUpdate});");

                        cmds.Add($"DELETE FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} IN ({filesIdsForUpdate});");
                    }

                    // All statements of a chunk are sent in one call, so their order stays DELETE
                    // links, reset files, delete embeddings.
                    DbConnector.UpdateTable(cmds);
                    // The on-disk vector cache is touched only after the database statements for
                    // the chunk have run. If they throw, the cache keeps its entries.
                    if (filesIdsForUpdate != null && idsToProcess.Count > 0)
                    {
                        string sourcePath = GetVectorCacheSourcePath();
                        if (!string.IsNullOrWhiteSpace(sourcePath))
                        {
                            RemoveFromBinaryCache(sourcePath, idsToProcess);
                            // The embedding mirror beside the source path is cleaned only when the
                            // connector is the MySQL one.
                            if (DbConnector is Connectors.MySqlConnector)
                            {
                                DeleteEmbeddingsFromMirror(sourcePath, idsToProcess);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                // The exception is rethrown after logging, so _cache.Clear below is reached only
                // if every chunk succeeded. Chunks already written stay written.
                throw;
            }

            // The cache is cleared once after all chunks rather than per chunk.
            _cache.Clear();
        }

        /// <summary>
        /// Deletes AiFileDescription rows for files under each given folder and its subfolders.
        /// Empty or whitespace entries are ignored, and paths differing only in case count once.
        /// </summary>
        private void ClearAiDirectories(IEnumerable<string> directories)
        {
            if (directories == null || !directories.Any()) return;

            var dbConnector = DbConnector;

            var directoryChunks = directories.ToList().Chunk(splitSize);
            foreach (var directoryChunk in directoryChunks)
            {
                var parameters = new List<DbParameter>();
                var conditions = new List<string>();
                var pathList = directoryChunk.ToList();
                var paramIndex = 0;

                foreach (var directoryPath in pathList
                    .Where(d => !string.IsNullOrWhiteSpace(d))
                    .Select(d => Path.GetFullPath(d).TrimEnd(Path.DirectorySeparatorChar))
                    .Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    // The separator is appended before the wildcard so that "C:\a" matches
                    // "C:\a\x.jpg" but not "C:\ab\x.jpg".
                    string dirPattern = directoryPath;
                    if (!dirPattern.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        dirPattern += Path.DirectorySeparatorChar;
                    dirPattern += "%";

                    // Parameter names restart at @p0 for every chunk; each chunk is a separate
                    // command, so they do not clash.
                    string paramName = $"@p{paramIndex}";
                    parameters.Add(dbConnector.GetDbParameter(paramName, dirPattern));
                    conditions.Add($"{Column.Path} LIKE {paramName} ESCAPE '|'");
                    paramIndex++;
                }

                if (conditions.Count > 0)
                {
                    string deleteQuery = $"DELETE FROM {Tables.ai_directoriescache} WHERE {string.Join(" OR ", conditions)};";
                    dbConnector.UpdateTable(deleteQuery, parameters.ToArray());
                }
            }
        }

        /// <summary>
        /// Walks each root category down through all descendant directories, collects the files
        /// linked to any of them, and removes their AI classifications.
        /// </summary>
        public void RemoveAiClassificationsByCategories(long[] categoryIds, bool skipExcluded = false)
        {
            if (categoryIds == null || categoryIds.Length == 0) return;

            var ids = categoryIds.Where(id => id > 0).Distinct().ToArray();
            if (ids.Length == 0) return;

            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} invoked for {ids.Length} root categories");

            try
            {
                var categoryIdsList = string.Join(",", ids);
                // The recursive part starts from the roots themselves, so a root with no children
                // still yields its own id.
                var recursiveDirsQuery = $@"
                                WITH RECURSIVE dirs AS (
                                    SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.Id} IN ({categoryIdsList})
                                  UNION ALL
                                    SELECT d.{Column.Id} FROM {Tables.directory} d
                                    JOIN dirs p ON d.{Column.ParentId} = p.{Column.Id}
                                )
                                SELECT {Column.Id} FROM dirs;
                                ";

                var directoriesInCategories = new List<long>();
                using (var dirTable = DbConnector.GetTable(recursiveDirsQuery))
                {
                    if (dirTable != null)
                    {
                        foreach (DataRow row in dirTable.Rows)
                        {
                            var id = row.Field<long>(Column.Id);
                            if (id > 0)
                                directoriesInCategories.AddUnique(id);
                        }
                    }
                }

                if (directoriesInCategories.Count == 0)
                {
                    Logging.Instance.Debug($"{Logging.GetCurrentMethod()}: no descendant directories found");
                    return;
                }

                var fileIdsToRemove = new HashSet<long>();
                foreach (var chunk in directoriesInCategories.Chunk(splitSize))
                {
                    var dirIdsList = string.Join(",", chunk);
                    var query = $@"
                                        SELECT DISTINCT {Column.FileDataId} FROM {Tables.file}
                                        WHERE {Column.ParentId} IN ({dirIdsList}) AND {Column.FileDataId} IS NOT NULL AND {Column.FileDataId} > 0;
                                        ";

                    using (var dt = DbConnector.GetTable(query))
                    {
                        if (dt == null) continue;
                        foreach (DataRow row in dt.Rows)
                        {
                            var fileId = row.Field<long>(Column.FileDataId);
                            if (fileId > 0) fileIdsToRemove.Add(fileId);
                        }
                    }
                }

                if (fileIdsToRemove.Count == 0)
                {
                    Logging.Instance.Debug($"{Logging.GetCurrentMethod()}: no filedata ids found in specified categories");
                    return;
                }

                foreach (var chunk in fileIdsToRemove.ToArray().Chunk(splitSize))
                {
                    // Each chunk runs as its own RemoveAiClassifications call, so a failure leaves
                    // earlier chunks already cleared.
                    RemoveAiClassifications(chunk, null, skipExcluded);
                }

            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the distinct folders that contain files linked to the given categories or their
        /// descendants. Folders are compared case-insensitively and have trailing separators
        /// trimmed.
        /// </summary>
        public string[] GetFileDirectoriesByCategories(long[] categoryIds)
        {
            if (categoryIds == null || categoryIds.Length == 0) return Array.Empty<string>();

            var ids = categoryIds.Where(id => id > 0).Distinct().ToArray();
            if (ids.Length == 0) return Array.Empty<string>();

            try
            {
                var categoryIdsList = string.Join(",", ids);
                var recursiveDirsQuery = $@"
                                WITH RECURSIVE dirs AS (
                                    SELECT {Column.Id} FROM {Tables.directory} WHERE {Column.Id} IN ({categoryIdsList})
                                  UNION ALL
                                    SELECT d.{Column.Id} FROM {Tables.directory} d
                                    JOIN dirs p ON d.{Column.ParentId} = p.{Column.Id}
                                )
                                SELECT DISTINCT fd.{Column.Path}
                                FROM {Tables.filedata} fd
                                JOIN {Tables.file} f ON f.{Column.FileDataId} = fd.{Column.Id}
                                WHERE f.{Column.ParentId} IN (SELECT {Column.Id} FROM dirs)
                                    AND fd.{Column.Path} IS NOT NULL AND fd.{Column.Path} <> '';
                                ";

                var uniqueDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var dt = DbConnector.GetTable(recursiveDirsQuery))
                {
                    if (dt == null) return Array.Empty<string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        string fd = row.Field<string>(Column.Path);
                        if (string.IsNullOrWhiteSpace(fd)) continue;
                        string dir;
                        // A stored path that Path.GetDirectoryName rejects is skipped rather than
                        // failing the whole result.
                        try
                        {
                            dir = Path.GetDirectoryName(fd);
                        }
                        catch
                        {
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(dir)) continue;
                        uniqueDirs.Add(dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    }
                }

                return uniqueDirs.ToArray();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                // Errors are logged and an empty array is returned, so callers cannot tell a
                // failure from "no folders".
                return Array.Empty<string>();
            }
        }

        public void RemoveAiClassificationsForDirectories(string[] directories, bool skipExcluded = false)
        {
            if (directories == null || directories.Length == 0) return;

            // Paths are normalised the same way ClearAiDirectories does, so "C:\a\" and "c:\A"
            // become one entry.
            var dirList = directories.Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(d => Path.GetFullPath(d).TrimEnd(Path.DirectorySeparatorChar))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (dirList.Count == 0) return;

            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} invoked for {dirList.Count} directories");

            var dbConnector = DbConnector;
            var fileIdsToRemove = new HashSet<long>();

            try
            {
                // The raw array is passed because ClearAiDirectories does its own filtering and
                // normalisation.
                ClearAiDirectories(directories);

                foreach (var chunk in dirList.Chunk(splitSize))
                {
                    var chunkList = chunk.ToList();

                    var parameters = new List<DbParameter>();
                    var conditions = new List<string>();
                    for (int i = 0; i < chunkList.Count; i++)
                    {
                        var dirPath = chunkList[i];
                        if (!dirPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            dirPath += Path.DirectorySeparatorChar;
                        dirPath += "%";
                        var paramName = $"@p{i}";
                        parameters.Add(dbConnector.GetDbParameter(paramName, dirPath));
                        conditions.Add($"{Column.Path} LIKE {paramName} ESCAPE '|'");
                    }

                    if (conditions.Count == 0) continue;
                    var selectFilesQuery = $"SELECT {Column.Id} FROM {Tables.filedata} WHERE {string.Join(" OR ", conditions)};";
                    using (var dt = dbConnector.GetTable(selectFilesQuery, parameters.ToArray()))
                    {
                        if (dt == null) continue;
                        foreach (DataRow row in dt.Rows)
                        {
                            var fileId = row.Field<long>(Column.Id);
                            if (fileId > 0) fileIdsToRemove.Add(fileId);
                        }
                    }
                }

                if (fileIdsToRemove.Count == 0)
                {
                    Logging.Instance.Debug($"{Logging.GetCurrentMethod()}: no filedata ids found for provided directories");
                    return;
                }

                // The second pass is chunked by filesSplitSize, not splitSize, and each chunk
                // clears the cache on its own.
                foreach (var chunk in fileIdsToRemove.ToArray().Chunk(filesSplitSize))
                {
                    RemoveAiClassifications(chunk, null, skipExcluded);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                throw;
            }
        }

        public DataTable GetAllDirectories(DbCategory treeType)
        {
            var aiTypes = EnumExtensions.ToArray<FavoritesType, int>().ToList();
            var aiTypeList = string.Join(",", aiTypes);
            // AI-typed directories are excluded, so this returns only the user's own folder tree
            // for the given tree type.
            var aiFilter = $" AND {Column.DirectoryType} NOT IN ({aiTypeList})";

            var queryParts = new[]
            {
                $" SELECT * FROM {Tables.directory} ",
                $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id}={Tables.directory}.{Column.DirectoryDataId} ",
                $" WHERE {Tables.directory}.{Column.Category} = {(byte)treeType} {aiFilter} ",
                $" ORDER BY {Tables.directory}.{Column.ParentId} ASC, {Tables.directory}.{Column.ListIndex} ASC"
            };

            var query = string.Concat(queryParts);
            try
            {
                return DbConnector.GetTable(query);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
                throw;
            }
        }

        public long GetLatestAiFileId()
        {
            // COALESCE makes an empty table return 0 instead of NULL, so the single row always
            // converts to a long.
            var query = $"SELECT COALESCE(MAX({Column.Id}), 0) AS LatestId FROM {Tables.file} WHERE {Column.Score} > 0";
            using (var result = DbConnector.GetTable(query))
            {
                // A connector error is thrown rather than returning 0, so a failed read is never
                // taken for "no AI links yet".
                if (DbConnector.LastError != null || result == null || result.Rows.Count != 1)
                {
                    throw new InvalidOperationException("Cannot read the AI classification marker", DbConnector.LastError);
                }

                return Convert.ToInt64(result.Rows[0]["LatestId"]);
            }
        }

        public DataTable GetAllCategories(DbCategory treeType, DirectoryType[] types = null)
        {
            string typeList;
            // With no types given, every FavoritesType value is used.
            if (types == null || types.Length == 0)
            {
                typeList = string.Join(",", EnumExtensions.ToArray<FavoritesType, int>());
            }
            else
            {
                typeList = string.Join(",", types.Select(t => (int)t));
            }

            var queryParts = new[]
            {
                $"SELECT * FROM {Tables.directory} " +
                $" LEFT JOIN {Tables.directory} AS CatDir" +
                $" ON {Tables.directory}.{Column.ParentId}=CatDir.{Column.Id}" +
                $" AND CatDir.{Column.DirectoryType} IN ({typeList})" +
                $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id}={Tables.directory}.{Column.DirectoryDataId} ",

                $" WHERE {Tables.directory}.{Column.Category} = {(byte)treeType} ",

                $" AND ( {Tables.directory}.{Column.DirectoryType} IN ({typeList})" +
                $" OR {Tables.directory}.{Column.ParentId}=CatDir.{Column.Id} )",

                $" ORDER BY {Tables.directory}.{Column.ParentId} ASC, {Tables.directory}.{Column.ListIndex} ASC"
            };

            var query = string.Concat(queryParts);
            try
            {
                return DbConnector.GetTable(query);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
                throw;
            }
        }

        /// <summary>
        /// Keywords with empty or whitespace names are skipped. Errors are logged and whatever was
        /// read so far is returned.
        /// </summary>
        public Dictionary<long, string> GetAllKeywords()
        {
            var keywords = new Dictionary<long, string>();
            var query = $"SELECT {Column.Id}, {Column.Keyword} FROM {Tables.keywords}";
            try
            {
                using (var dt = DbConnector.GetTable(query))
                {
                    if (dt == null) return keywords;
                    foreach (DataRow row in dt.Rows)
                    {
                        var id = row.Field<long>(Column.Id);
                        var name = row.Field<string>(Column.Keyword);
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            keywords[id] = name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
            }
            return keywords;
        }

        public Dictionary<long, long> GetTopKeywordIdsForCategories(IEnumerable<long> categoryIds)
        {
            var result = new Dictionary<long, long>();
            if (categoryIds == null) return result;
            // An empty sequence joins to "", which returns early instead of building "IN ()".
            var idsString = string.Join(",", categoryIds);
            if (string.IsNullOrEmpty(idsString)) return result;

            var query = $@"
                        SELECT {Column.ParentId}, {Column.KeywordId}, COUNT(*) AS Cnt
                        FROM {Tables.file}
                        WHERE {Column.IsExcluded} = 0 AND {Column.ParentId} IN ({idsString})
                          AND {Column.KeywordId} IS NOT NULL
                          AND {Column.KeywordId} > 0
                        GROUP BY {Column.ParentId}, {Column.KeywordId}
                        ORDER BY {Column.ParentId} ASC, Cnt DESC";
            try
            {
                using (var dt = DbConnector.GetTable(query))
                {
                    if (dt == null) return result;

                    foreach (DataRow row in dt.Rows)
                    {
                        var dirId = row.Field<long>(Column.ParentId);
                        if (!result.ContainsKey(dirId))
                        {
                            var kid = row.Field<long>(Column.KeywordId);
                            if (kid > 0)
                                result[dirId] = kid;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query, null);
            }
            return result;
        }

        /// <summary>
        /// Keeps the earlier behaviour of logging SQLite errors and returning whatever was
        /// collected.
        /// </summary>
        public HashSet<long> GetCategoriesWithFiles(IEnumerable<long> categoryIds) => GetCategoriesWithFiles(categoryIds, failOnError: false);

        /// <summary>
        /// Returns the given categories that hold at least one non-excluded file link. Ids not
        /// present in Directories never appear.
        /// </summary>
        public HashSet<long> GetCategoriesWithFiles(IEnumerable<long> categoryIds, bool failOnError)
        {
            var result = new HashSet<long>();
            var ids = categoryIds != null ? categoryIds.Distinct().ToList() : null;
            if (ids == null || ids.Count == 0) return result;
            var idsString = string.Join(",", ids);
            var query = $@"
                        SELECT {Tables.directory}.{Column.Id}
                        FROM {Tables.directory}
                        WHERE {Tables.directory}.{Column.Id} IN ({idsString})
                          AND EXISTS (SELECT 1 FROM {Tables.file}
                                      WHERE {Tables.file}.{Column.IsExcluded} = 0
                                        AND {Tables.file}.{Column.ParentId} = {Tables.directory}.{Column.Id})";
            try
            {
                using (var dt = DbConnector.GetTable(query))
                {
                    // With failOnError, a connector error or a null table throws, so an empty set
                    // means no category holds files.
                    if (failOnError && (DbConnector.LastError != null || dt == null))
                    {
                        throw new InvalidOperationException("Cannot read categories with files", DbConnector.LastError);
                    }

                    if (dt == null) return result;

                    foreach (DataRow row in dt.Rows)
                    {
                        result.Add(Convert.ToInt64(row[nameof(Column.Id)]));
                    }
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (failOnError)
                {
                    throw;
                }

                Logging.Instance.Error(ex);
            }

            return result;
        }
    }
}
