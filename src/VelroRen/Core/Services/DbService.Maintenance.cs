using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Prinotix.DataBase;
using Prinotix.Proxy;
using VelroRen.Core;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Tables = VelroRen.Core.Types.Tables;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Serves as the base class for database services, providing common functionality
    /// and extension points for derived database service classes. This class encapsulates
    /// essential operations and utilities related to database interactions, including
    /// path handling, transactional updates, caching mechanisms, and disposal logic.
    /// </summary>
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Builds a search index string by extracting tokens from the specified file path,
        /// optionally appending a keyword to the index.
        /// </summary>
        /// <param name="fullPath">The full file path from which to extract search tokens.</param>
        /// <param name="keyword">An optional keyword to append to the search index. Only
        /// keywords with two or more characters are included.</param>
        /// <returns>
        /// A space-separated string of unique tokens extracted from the path and keyword,
        /// where each token has two or more characters.
        /// </returns>
        public static string BuildSearchIndex(string fullPath, string keyword = null)
        {
            if (string.IsNullOrWhiteSpace(fullPath)) return string.Empty;

            // Both separator kinds become spaces so each path segment becomes a token. Colons are
            // stripped, so a drive "C:" turns into "C" and is then dropped for being shorter than
            // two characters. Example: "C:\Photos\2021\a.jpg" gives "Photos 2021 a.jpg".
            string source = fullPath.Replace('\\', ' ').Replace('/', ' ');
            source = source.Replace(":", string.Empty);

            if (!string.IsNullOrWhiteSpace(keyword) && keyword.Length >= 2) source = $"{source} {keyword}";

            // The set ignores case, so the first spelling of a token wins and later case variants
            // are dropped.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // seen.Add runs inside the lazy Where, so duplicates are filtered only while
            // string.Join enumerates the sequence once. Enumerating it a second time would yield
            // nothing, because every token is already in the set.
            var uniqueTokens = Regex.Split(source, @"\s+").Where(token => token.Length >= 2 && seen.Add(token));

            return string.Join(" ", uniqueTokens);
        }

        /// <summary>
        /// Builds a search index string for a directory node by tracing its full ancestor
        /// path, appending the supplied node path, and extracting unique tokens.
        /// </summary>
        /// <param name="nodePath">The path of the node to include at the end of the search index.</param>
        /// <param name="parentId">The identifier of the parent node that the resolution ascends from, or
        /// <c>null</c> if the path is a root, in which case the tokens come from the path alone.</param>
        /// <returns>
        /// A space-separated string of unique tokens representing the full search index
        /// for the directory node and its ancestor chain.
        /// </returns>
        private string BuildDirectorySearchIndex(string nodePath, long? parentId)
        {
            // A root node has no ancestors, so only its own path is tokenized.
            if (!parentId.HasValue) return BuildSearchIndex(nodePath);

            var ordinatedPath = new List<string>();
            var nodeId = parentId;

            // Walks from the parent up to the root, one query per level. A missing row ends the
            // walk early, and the index then holds only the ancestors found so far.
            while (nodeId.HasValue)
            {
                string sqlString = string.Format($"SELECT {Tables.directory}.{Column.ParentId}, " +
                                                 $"       {Tables.directorydata}.{Column.Path} " +
                                                 $"FROM {Tables.directory} " +
                                                 $"JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId} " +
                                                 $"WHERE {Tables.directory}.{Column.ID} = {nodeId.Value} LIMIT 1");
                using (DataTable resultTable = DbConnector.GetTable(sqlString))
                {
                    if (resultTable is null || resultTable.Rows.Count == 0) break;

                    var row = resultTable.Rows[0];
                    ordinatedPath.Add(row.Field<string>(Column.Path));
                    nodeId = row.Field<long?>(Column.ParentId);
                }
            }

            // Ancestors are collected nearest-first, so the list is reversed to run root-first
            // before the node's own path is appended.
            ordinatedPath.Reverse();
            ordinatedPath.Add(nodePath);

            return BuildSearchIndex(string.Join(@"\", ordinatedPath));
        }

        /// <summary>
        /// Stores the plugin database version if the current version does not exceed it
        /// and resets the internal version state.
        /// </summary>
        protected void UpdateDbVersion()
        {
            // The stored version is only ever raised or rewritten, never lowered below what the
            // database already reports.
            if (DbVersion > PluginDbVersion) return;

            UpdateOption(PluginDbVersion.ToString(), OptionId.version);
            _dbVersion = -1;
        }

        /// <summary>
        /// Raises the <see cref="BeforeUpdateDataBase"/> event, providing a mechanism
        /// to notify subscribers before a critical database operation is performed.
        /// This ensures external listeners are informed of an imminent database update.
        /// </summary>
        protected void OnBeforeUpdateDataBase()
        {
            BeforeUpdateDataBase?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Retrieves a list of paths from the database based on the specified item types.
        /// </summary>
        /// <param name="types">A collection of DbItemType values indicating the types of items to retrieve.</param>
        /// <param name="startLimit">An optional parameter specifying the starting offset for the query results.</param>
        /// <param name="limitTotal">An optional parameter specifying the maximum number of results to retrieve, where
        /// -1 indicates no limit.</param>
        /// <returns>
        /// A list of paths corresponding to the specified item types. Returns an empty list if no paths are found.
        /// </returns>
        public List<string> GetPaths(IEnumerable<DbItemType> types, int startLimit = 0, int limitTotal = -1)
        {
            string otherTypes = string.Empty;
            var filedataTypeValues = new StringBuilder();

            // Distinct keeps a repeated type from appearing twice in the IN list.
            foreach (var dbType in types.Distinct())
            {
                switch (dbType)
                {
                    case DbItemType.File:
                    {
                        // File selects every filedata path, whatever its type. Types not listed in
                        // this switch are ignored.
                        otherTypes = $"SELECT {Column.Path} FROM {Tables.filedata}";
                        break;
                    }
                    case DbItemType.CameraRaw:
                    case DbItemType.Image:
                    case DbItemType.Item360:
                    case DbItemType.Video:
                    case DbItemType.Zip:
                    {
                        filedataTypeValues.Append((int)dbType);
                        filedataTypeValues.Append(",");
                        break;
                    }
                }
            }

            var outerQuery = new StringBuilder();

            if (filedataTypeValues.Length > 0)
            {
                // Drops the trailing comma left by the append loop.
                filedataTypeValues.Remove(filedataTypeValues.Length - 1, 1);

                outerQuery.Append(string.Format($"SELECT {Column.Path} FROM {Tables.directorydata} " +
                                                $"WHERE EXISTS (SELECT 1 FROM {Tables.directory} " +
                                                $"WHERE {Tables.directory}.{Column.DirectoryDataId}={Tables.directorydata}.{Column.ID} " +
                                                $"AND {Tables.directory}.{Column.DirectoryType} IN({filedataTypeValues}))"));

                // UNION, not UNION ALL, so a path found in both tables is returned once.
                if (!string.IsNullOrWhiteSpace(otherTypes)) outerQuery.Append(" UNION ").Append(otherTypes);
            }
            else outerQuery.Append(otherTypes);

            // The window applies only for a positive total; startLimit alone has no effect. "LIMIT
            // offset,count" is accepted by both SQLite and MySQL.
            if (limitTotal > 0) outerQuery.Append($" LIMIT {startLimit},{limitTotal}");

            using (var dataTable = DbConnector.GetTable(outerQuery.ToString()))
            {
                return dataTable == null ? [] : dataTable.AsEnumerable().Select(row => row.Field<string>(Column.Path)).ToList();
            }
        }

        /// <summary>
        /// Merges filedata records that share the same path, keeping the record with the lowest id
        /// and moving metadata and media references to it.
        /// </summary>
        /// <param name="paths">
        /// A collection of file paths representing the files to be checked for uniqueness.
        /// If null, all files in the database are checked.
        /// </param>
        public void MakeFilesUnique(IList<string> paths = null)
        {
            IList<string> localPaths = paths;

            if (localPaths != null)
            {
                // Blank entries are removed and paths that differ only in case collapse into one,
                // so the IN list has no repeats.
                var uniqueLocalPaths = localPaths
                                       .Where(path => !string.IsNullOrWhiteSpace(path))
                                       .Distinct(StringComparer.OrdinalIgnoreCase)
                                       .ToList();

                if (uniqueLocalPaths.Count == 0) return;

                // Large inputs are processed in batches of filesSplitSize to bound the number of
                // SQL parameters per statement. Each batch is at most that size, so the recursive
                // call never splits again.
                if (uniqueLocalPaths.Count > filesSplitSize)
                {
                    for (int index = 0; index < uniqueLocalPaths.Count; index += filesSplitSize)
                    {
                        MakeFilesUnique(uniqueLocalPaths.GetRange(index, Math.Min(filesSplitSize, uniqueLocalPaths.Count - index)));
                    }

                    return;
                }

                localPaths = uniqueLocalPaths;
            }

            // A null list means the whole table is checked. The @uniquePath{index} names must
            // match the ones GetPathTable creates.
            var filepathClauses = localPaths == null
                                  ? string.Empty
                                  : $" WHERE {Column.Path} IN " +
                                    $"({string.Join(",", localPaths.Select((path, index) => $"@uniquePath{index}"))})";
            string sqlString = "SELECT 1 " +
                               $" FROM {Tables.filedata} {filepathClauses}" +
                               $" GROUP BY {Column.Path} HAVING COUNT({Column.ID}) > 1 LIMIT 1";

            // A cheap existence probe that stops early when no path has two or more records,
            // before the heavier grouping query runs.
            using (var hasDuplicateTable = GetPathTable(sqlString))
            {
                if (hasDuplicateTable is null || hasDuplicateTable.Rows.Count == 0) return;
            }

            sqlString =
                $" WITH duplicate_paths AS ({string.Format($" SELECT {Column.Path}")}" +
                $" FROM {Tables.filedata} {filepathClauses}" +
                $" GROUP BY {Column.Path}" +
                $" HAVING COUNT({Column.ID}) > 1)";

            var uniqueQueries = new List<string>();
            var metadataQueries = new List<string>();

            // Ids come back as one comma-separated text per path. Descriptions are concatenated
            // with commas, and the numeric fields take the highest value across the duplicates.
            sqlString +=
                $" SELECT {string.Format($" GROUP_CONCAT(f.{Column.ID}) as {Column.ID}, ")}" +
                $" f.{Column.Path}, " +
                $"{string.Format($" GROUP_CONCAT(f.{Column.UserComment}) as {Column.UserComment}, ")}" +
                $"{string.Format($" MAX(f.{Column.Rating}) as {Column.Rating}, ")}" +
                $"{string.Format($" MAX(f.{Column.ColorLabel}) as {Column.ColorLabel}, ")}" +
                $"{string.Format($" MAX(f.{Column.HasClassification}) as {Column.HasClassification}, ")}" +
                $"{string.Format($" MAX(f.{Column.ClipVersion}) as {Column.ClipVersion}")}" +
                $" FROM {string.Format($" {Tables.filedata} f")}" +
                $" JOIN duplicate_paths dp ON" +
                $"{string.Format($" f.{Column.Path} = dp.{Column.Path}")}" +
                " GROUP BY" +
                $"{string.Format($" f.{Column.Path}; ")}";

            using (var resultsTable = GetPathTable(sqlString))
            {
                if (resultsTable is null || resultsTable.Rows.Count == 0) return;

                var sqlParameters = new List<DbParameter>();
                int parameterIndex = 0;
                var duplicateFiledataIds = new List<long>();
                var duplicateCascadeGroups = new List<KeyValuePair<long, List<long>>>();

                foreach (DataRow row in resultsTable.Rows)
                {
                    string filedataIdsText = row.Field(Column.ID) as string;

                    if (filedataIdsText is not { } filedataIds) continue;

                    var idSplit = filedataIds.Split(',');

                    // long.Parse throws on a non-numeric fragment. Distinct guards against an id
                    // being listed twice.
                    var rows = idSplit.Select(long.Parse).Distinct().ToList();

                    if (rows.Count < 2) continue;

                    // The lowest id survives, so the oldest record keeps its identity.
                    var keepId = rows.Min();
                    var removeIds = rows.Where(rowId => rowId != keepId).ToList();

                    duplicateFiledataIds.AddRange(removeIds);
                    duplicateCascadeGroups.Add(new KeyValuePair<long, List<long>>(keepId, removeIds));

                    string description = row.Field<string>(Column.UserComment);
                    long? rating = row.FieldConvert<long>(Column.Rating);
                    long? colorLabel = row.FieldConvert<long>(Column.ColorLabel);
                    long? hasClassification = row.FieldConvert<long>(Column.HasClassification);
                    long? clipVersion = row.FieldConvert<long>(Column.ClipVersion);

                    // When every aggregated field is empty or zero there is nothing to merge, so
                    // no metadata update is queued for this group.
                    bool hasOnlyIdenticalMetadata =
                        string.IsNullOrWhiteSpace(description) &&
                        rating == null &&
                        colorLabel == null &&
                        !(hasClassification > 0) &&
                        !(clipVersion > 0);

                    if (!hasOnlyIdenticalMetadata)
                    {
                        object safeDescription = description ?? (object)DBNull.Value;
                        sqlParameters.Add(DbConnector.GetDbParameter($"@description{parameterIndex}", safeDescription));
                        sqlParameters.Add(DbConnector.GetDbParameter($"@rating{parameterIndex}", rating));
                        // Missing label, classification and clip values are written as 0, while a
                        // missing rating stays null.
                        sqlParameters.Add(DbConnector.GetDbParameter($"@colorLabel{parameterIndex}", colorLabel ?? 0L));
                        sqlParameters.Add(DbConnector.GetDbParameter($"@hasClassification{parameterIndex}", hasClassification ?? 0L));
                        sqlParameters.Add(DbConnector.GetDbParameter($"@clipVersion{parameterIndex}", clipVersion ?? 0L));
                        string sqlUpdate =
                            $"UPDATE {Tables.filedata} SET " +
                            $"{Column.UserComment}=@description{parameterIndex}, " +
                            $"{Column.Rating}=@rating{parameterIndex}, " +
                            $"{Column.ColorLabel}=@colorLabel{parameterIndex}, " +
                            $"{Column.HasClassification}=@hasClassification{parameterIndex}, " +
                            $"{Column.ClipVersion}=@clipVersion{parameterIndex} " +
                            $"WHERE {Column.ID}={keepId}";
                        metadataQueries.Add(sqlUpdate);
                    }

                    // Media references are moved to the kept record before the duplicates are
                    // deleted. Otherwise they would point to rows that no longer exist.
                    string updateMediaSql =
                        $"UPDATE {Tables.file} SET {Column.FileDataId}={keepId} " +
                        $"WHERE {Column.FileDataId} IN ({string.Join(",", removeIds)})";
                    uniqueQueries.Add(updateMediaSql);

                    string updateUploadsSql =
                        $"UPDATE {Tables.file} SET {Column.ParentFileId}={keepId} " +
                        $"WHERE {Column.ParentFileId} IN ({string.Join(",", removeIds)})";
                    uniqueQueries.Add(updateUploadsSql);

                    // The counter advances for every merged group, not only for groups with a
                    // metadata update, so each group keeps a unique parameter suffix.
                    parameterIndex += 1;
                }

                // Reached when no row produced at least two distinct ids, so nothing was queued.
                if (parameterIndex <= 0) return;

                // The preview and thumbnail moves go after the media updates and before the
                // delete, because they read the rows that are about to be removed.
                uniqueQueries.AddRange(BuildDuplicateMetadataQueries(duplicateCascadeGroups));

                string deleteStatement =
                    $"DELETE FROM {Tables.filedata} WHERE {Column.ID} IN({string.Join(",", duplicateFiledataIds)})";
                uniqueQueries.Add(deleteStatement);

                // Triggers are off for both batches. The metadata updates run after the deletes
                // and target only the kept ids.
                DbConnector.DisableTriggers = true;
                DbConnector.UpdateTable(uniqueQueries, timeOut: 600);
                DbConnector.UpdateTable(metadataQueries, sqlParameters, timeOut: 600);
                DbConnector.DisableTriggers = false;

                // Logs only the first and last statement of the batch, not the whole batch.
                Logging.Instance.Info(Logging.GetCurrentMethod() + ":\n" + uniqueQueries.First() + "\n" + uniqueQueries.Last());
            }

            DataTable GetPathTable(string query)
            {
                if (localPaths == null) return DbConnector.GetTable(query);

                var pathParameters = localPaths
                                     .Select((path, index) => DbConnector.GetDbParameter($"@uniquePath{index}", path))
                                     .ToList();
                return DbConnector.GetTable(query, pathParameters);
            }
        }

        /// <summary>
        /// Builds SQL statements that move preview and thumbnail data of removed duplicate files to their retained file.
        /// </summary>
        /// <param name="groups">Groups of retained file ids and the ids of their removed duplicates.</param>
        /// <returns>A list of SQL statements ready to be executed as one batch.</returns>
        private List<string> BuildDuplicateMetadataQueries(List<KeyValuePair<long, List<long>>> groups)
        {
            var queries = new List<string>();

            if (groups == null || groups.Count == 0) return queries;

            var trashCleanupQueries = new List<string>();

            foreach (var group in groups)
            {
                long keepId = group.Key;
                string removedIds = string.Join(",", group.Value);

                // Take a preview from a removed duplicate when the retained file has none.
                queries.Add(
                    $"UPDATE {Tables.filedata} SET {Column.AIPreviewID}=(" +
                    $"SELECT src.preview FROM (SELECT MIN({Column.AIPreviewID}) AS preview FROM {Tables.filedata} " +
                    $"WHERE {Column.ID} IN ({removedIds}) AND {Column.AIPreviewID} IS NOT NULL " +
                    $"AND {Column.AIPreviewID}<>{keepId} AND {Column.AIPreviewID} NOT IN ({removedIds})) AS src) " +
                    $"WHERE {Column.ID}={keepId} AND {Column.AIPreviewID} IS NULL;");

                // Move one thumbnail of the removed duplicates to the retained file when it has none.
                queries.Add(
                    $"UPDATE {Tables.filedata_embedding} SET {Column.FileDataId}={keepId} " +
                    $"WHERE {Column.FileDataId}=(SELECT src.id FROM (SELECT MIN({Column.FileDataId}) AS id FROM {Tables.filedata_embedding} " +
                    $"WHERE {Column.FileDataId} IN ({removedIds})) AS src) " +
                    $"AND (SELECT kc.cnt FROM (SELECT COUNT(*) AS cnt FROM {Tables.filedata_embedding} WHERE {Column.FileDataId}={keepId}) AS kc)=0;");

                // Thumbnails of the removed records that were not moved are deleted with them.
                queries.Add(
                    $"DELETE FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} IN ({removedIds});");

                // Other records whose preview points to a removed id are repointed to the kept id.
                // These statements are collected across all groups and appended last.
                trashCleanupQueries.Add(
                    $"UPDATE {Tables.filedata} SET {Column.AIPreviewID}={keepId} " +
                    $"WHERE {Column.AIPreviewID} IN ({removedIds}) AND {Column.ID}<>{keepId} AND {Column.ID} NOT IN ({removedIds});");
            }

            queries.AddRange(trashCleanupQueries);
            return queries;
        }

        /// <summary>
        /// Makes the directory structure unique by merging duplicate directorydata records and removing duplicate nodes.
        /// </summary>
        /// <remarks>
        /// directorydata records that share a path (excluding directories and favorites) are merged into one record,
        /// and nodes that share both parent and directorydata on the same tree level are removed.
        /// </remarks>
        public void MakeDirectoryUnique()
        {
            // Favorites of every kind and directories are excluded from the path merge, so only
            // the remaining item types are merged.
            var badStatuses = Enum.GetValues(typeof(FavoritesType)).Cast<int>().ToList();
            badStatuses.Add((int)DbItemType.Directory);

            string dbItemTypes = string.Join(",", badStatuses);

            string sqlString = string.Format($"SELECT {Tables.directorydata}.{Column.Path}, COUNT({Tables.directorydata}.{Column.ID}) dublicates, GROUP_CONCAT({Tables.directorydata}.{Column.ID}) as origID") +
                               string.Format($" FROM {Tables.directorydata} ") +
                               string.Format($" WHERE EXISTS (SELECT 1 FROM {Tables.directory} ") +
                               $"   WHERE {Tables.directory}.{Column.DirectoryDataId}={Tables.directorydata}.{Column.ID} " +
                               $"   AND {Tables.directory}.{Column.DirectoryType} NOT IN({dbItemTypes}))" +
                               string.Format($" GROUP BY {Column.Path} HAVING dublicates > 1;");

            using (DataTable dataTable = DbConnector.GetTable(sqlString))
            {
                if (dataTable is not null)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        string duplicateIds = SplitOriginalIds(dataRow, out long keepId);

                        if (!string.IsNullOrWhiteSpace(duplicateIds))
                        {
                            // Nodes are repointed before their nodeinfo is deleted, so no node is
                            // left referencing a removed record.
                            sqlString = string.Format($"UPDATE {Tables.directory} SET {Column.DirectoryDataId} = {keepId} WHERE {Column.DirectoryDataId} IN({duplicateIds});");
                            DbConnector.UpdateTable(sqlString, timeOut: 600);

                            DbConnector.UpdateTable(
                                string.Format($"DELETE FROM {Tables.directorydata} WHERE {Column.ID} IN({duplicateIds}) "), timeOut: 600);

                            Logging.Instance.Info(Logging.GetCurrentMethod() + " " + dataRow.Field<string>(Column.Path));
                        }
                    }
                }
            }

            // Runs after the nodeinfo merge, because repointing can leave two nodes with the same
            // parent and nodeinfo.
            RemoveDuplicateOnSameTreeLevel();

            void RemoveDuplicateOnSameTreeLevel()
            {
                sqlString = string.Format($"SELECT GROUP_CONCAT({Tables.directory}.{Column.ID}) as origID") +
                            string.Format($" FROM {Tables.directory}") +
                            string.Format($" GROUP BY {Column.ParentId}, {Column.DirectoryDataId}") +
                            string.Format($" HAVING COUNT(*) > 1");

                using (DataTable table = DbConnector.GetTable(sqlString))
                {
                    if (table is not null && table.Rows.Count > 0)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            string duplicateIds = SplitOriginalIds(row, out long keepId);

                            if (!string.IsNullOrWhiteSpace(duplicateIds))
                            {
                                DbConnector.UpdateTable(
                                    $"DELETE FROM {Tables.directory} WHERE {Column.ID} IN({duplicateIds}) ", timeOut: 600);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the total number of entries in the specified database table or tables.
        /// </summary>
        /// <param name="tables">
        /// The table(s) to count entries in.
        /// This parameter accepts a bitwise flags value of <see cref="Tables"/> and supports
        /// counting entries in multiple tables at once.
        /// </param>
        /// <returns>
        /// The total count of rows in the specified table(s). If no valid table is specified, returns 0.
        /// </returns>
        public int GetNumNodes(Tables tables = Tables.directory)
        {
            var usingTables = Enum.GetValues(typeof(Tables)).Cast<Tables>().ToList();

            // Zero is treated as directory. All and the zero member are removed, so only single flags
            // contained in the argument are counted.
            tables = tables == 0 ? Tables.directory : tables;
            usingTables.RemoveAll(table => table == Tables.All || table == 0 || !tables.HasFlag(table));

            if (usingTables.Count < 1) return 0;

            string sqlString = string.Empty;

            if (DbConnector is Connectors.MySqlConnector)
            {
                string tableNamesList = string.Join(", ", usingTables.Select(t => $"'{t}'"));
                // On MySQL the count comes from information_schema TABLE_ROWS, which for InnoDB
                // tables is an estimate rather than an exact count.
                sqlString = $@"
                    SELECT SUM(TABLE_ROWS) 
                    FROM information_schema.TABLES 
                    WHERE TABLE_SCHEMA = DATABASE() 
                      AND TABLE_NAME IN ({tableNamesList})";
            }
            else
            {
                if (usingTables.Count == 1)
                {
                    sqlString = string.Format($"SELECT COUNT(*) AS {Column.ID} FROM {usingTables[0]}");
                }
                else
                {
                    IEnumerable<string> tablesQueries = usingTables
                                                        .Select(tableName => string.Format($"SELECT COUNT(*) AS c FROM {tableName}"));

                    // Per-table counts are added up in one round trip. UNION ALL keeps equal
                    // counts from being merged together.
                    sqlString = $"SELECT SUM(c) FROM ({string.Join(" UNION ALL ", tablesQueries)}) AS Result";
                }
            }

            using (DataTable dataTable = DbConnector.GetTable(sqlString))
            {
                if (dataTable is not null && dataTable.Rows.Count > 0 && dataTable.Rows[0].ItemArray.Length > 0)
                {
                    // A null value, unparsable text or a sum beyond the int range all yield 0.
                    _ = int.TryParse(dataTable.Rows[0].ItemArray[0]?.ToString(), out int result);
                    return result;
                }

                return 0;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_isDisposed) return;

            _isDisposed = true;
            _cache?.Dispose();
        }

        /// <summary>
        /// Deletes filedata records that are not referenced by any media and carry no description,
        /// color label, classification, tracking data or rating.
        /// </summary>
        public void ClearOrphanedFiledata()
        {
            // A record counts as orphaned only when no media references it and every user field is
            // empty: no description, label, classification, tracking id, or a rating of 0 or null.
            string sqlString = string.Format($"SELECT {Column.ID} FROM {Tables.filedata} ") +
                               string.Format($"WHERE {Column.ID} NOT IN (SELECT {Column.FileDataId} FROM {Tables.file} ") +
                               string.Format($"WHERE {Column.FileDataId} IS NOT NULL) ") +
                               string.Format($"AND {Column.ID} NOT IN (SELECT {Column.ParentFileId} FROM {Tables.file} ") +
                               string.Format($"WHERE {Column.ParentFileId} IS NOT NULL) ") +
                               string.Format($"AND ({Column.UserComment} IS NULL OR {Column.UserComment} = '') ") +
                               string.Format($"AND ({Column.ColorLabel}=0) ") +
                               string.Format($"AND ({Column.HasClassification}=0) ") +
                               string.Format($"AND ({Column.AIPreviewID} IS NULL) ") +
                               string.Format($"AND ({Column.Rating} IS NULL OR {Column.Rating} = 0)");

            var orphanedIds = new List<long>();

            using (DataTable dataTable = DbConnector.GetTable(sqlString))
            {
                if (dataTable is not null)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        orphanedIds.Add(dataRow.Field<long>(Column.ID));
                    }
                }
            }

            if (orphanedIds.Count == 0) return;

            DeleteFiledataWithCascades(orphanedIds);
        }

        /// <summary>
        /// Normalize the directory. For example, on the input, 'c:\photos\directory' on the output will be 'c:\photos\directory\'. For the root: 'c:\' or '\' will be the same on the input and the output
        /// </summary>
        /// <param name="directory">Directory path</param>
        /// <returns>Return the normalized directory path.</returns>
        private static string NormalizeDir(string directory)
        {
            // Appending a separator before GetFullPath forces a trailing separator. A root such as
            // "c:\" stays unchanged because the doubled separator is collapsed.
            return Path.GetFullPath(directory + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Removes the last directory separator character from the end of the specified path.
        /// </summary>
        /// <param name="path">The path from which to remove the last directory separator character, if present.</param>
        /// <returns>
        /// The modified path with the last separator removed, unless the path is the root directory (e.g., "/" or "C:\").
        /// Returns the exact argument string if it is null, empty, or consists only of whitespace characters.
        /// </returns>
        /// <remarks>
        /// This method ensures the root directory path retains its separator exactly as provided.
        /// </remarks>
        private static string RemoveLastSeparator(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return path;

            char separator = Path.DirectorySeparatorChar;
            path = Path.GetFullPath(path);

            int separatorsCount = path.Count(c => c == separator);

            // Paths with a leading separator are network-style. "\\server\share" has three
            // separators and is returned as is. Fewer than three means a bare server part, which
            // gets a trailing separator.
            if (path[0] == separator)
            {
                if (separatorsCount == 3) return path;
                if (separatorsCount < 3) return path + separator;
            }
            else
            {
                // A drive root such as "C:\" has one separator and keeps it. A path with none gets
                // one appended.
                if (separatorsCount == 1) return path;
                if (separatorsCount == 0) return path + separator;
            }

            return path.TrimEnd(separator);
        }

        private bool GetFromCache(long filedataId, out ItemData item)
        {
            item = default;

            // Ids below 1 are never cached, so they are not looked up.
            if (filedataId < 1) return false;

            string key = $"fid:{filedataId}";

            if (_cache.Contains(key))
            {
                item = _cache.Get<ItemData>(key);
                // An entry whose Id is not positive is treated as a miss.
                return item.Id > 0;
            }

            return false;
        }

        private bool GetFromCache(string filePath, out long dbIndex)
        {
            dbIndex = 0;

            if (string.IsNullOrWhiteSpace(filePath)) return false;

            // Upper-casing makes paths that differ only in case share one entry. The hash keeps
            // keys short. The "fpIndex:" prefix keeps this key apart from the "fp:" item entries
            // for the same path.
            string key = $"fpIndex:{filePath.ToUpperInvariant().GetMD5Hash()}";

            if (_cache.Contains(key))
            {
                dbIndex = _cache.Get<long>(key);
                // A stored index of 0 or less is treated as a miss.
                return dbIndex > 0;
            }

            return false;
        }

        private bool GetFromCache(string filePath, out ItemData item)
        {
            item = default;

            if (string.IsNullOrWhiteSpace(filePath)) return false;

            string key = $"fp:{filePath.ToUpperInvariant().GetMD5Hash()}";

            if (_cache.Contains(key))
            {
                item = _cache.Get<ItemData>(key);
                return item.Id > 0;
            }

            return false;
        }
    }
}
