using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Prinotix;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Extensions;
using Prinotix.Proxy;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Tables = VelroRen.Core.Types.Tables;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        public const int PluginDbVersion = 350;
        public const string MY_SQL_SET_MODE = "SET sql_mode=(SELECT REPLACE(@@sql_mode, 'ONLY_FULL_GROUP_BY', ''));" +
                                              "SET group_concat_max_len = 1000000;";
        #region Private Fields
        private readonly CacheMemory _cache;
        private const int memoryMb = 64;
        private const int cacheTimeSeconds = 15;
        private const int splitSize = 2000;
        private const int filesSplitSize = 500;
        private bool _isDisposed;
        private const string VecExtensionFileName = "vec0.dll";
        private const string VecItemsTable = "vec_items";
        private const string MirrorMetaTable = "mirror_meta";
        private const string MirrorSourceIdentityKey = "source_identity";
        private const string MirrorRebuildMarkerInfix = ".needs-rebuild-";
        private const int VecMaxK = 4096;
        private const long InMemoryCacheMaxBytes = 536870912L;
        private const int Int8OverfetchMultiplier = 2;
        private const int BinaryOverfetchMultiplier = 20;
        internal const float ApproxSimilarityMargin = 0.016f;
        internal const float ApproxGateMargin = 0.012f;
        private const int IneligibleScore = -2147483647;
        private const int VectorCacheLoadWaitTimeoutMs = 30000;
        private const int MirrorPointDeleteLimit = 5000;
        private const long OrphanCleanupRangeSize = 50000L;
        private const int OrphanDeleteWorkers = 4;
        private const int OrphanDeleteRetries = 3;
        private const int FolderSampleScanLimit = 20000;
        private const int EmbeddingCacheMaxSize = 50000;
        private const string SmartCategoryTokenPrefix = "smartcategory:";
        private bool? _isMariaDb;
        private const int GalleryDeleteBatchSize = 1000;
        private bool _excludeHidden = true;
        private long _dbVersion = -1;

        #endregion

        #region Abstract members
        protected abstract string ConcatString(string escapedPath, int pathLength, Column columnName = Column.Path);
        protected abstract string Concat(string data1, string data2, string separator = ",");
        public abstract List<string> GetColumnNames(string table);
        public abstract void CreateTables(Tables tables);
        public abstract string GetCreatingQuery(Tables tables);
        public abstract DbTable GetDbTable(Tables table);
        public abstract List<string> GetDataTables();
        public abstract void DropTables(Tables tables);
        public abstract bool UpdateOption(string data, OptionId option);
        public abstract string GetDbVersion();
        public abstract long GeMaxConnections();
        public abstract long GeWaitTimeout();

        #endregion

        #region Events
        public event EventHandler BeforeUpdateDataBase;

        #endregion

        #region Public Properties
        public long DbVersion
        {
            get
            {
                if (this._dbVersion > -1)
                    return this._dbVersion;
                            
                // A missing or non-numeric option leaves the version at 0 after TryParse, and 0 is
                // cached for the life of the service, so the option is not read again.
                long.TryParse(this.GetOption<string>(OptionId.Db, Column.Data), out this._dbVersion);
                return this._dbVersion;
            }
        }

        public bool IsDatabaseAvalible => DbConnector.IsDatabaseAvalible;
        public SQLAbsConnector DbConnector { get; protected set; }

        #endregion

        #region Static methods
        /// <summary>
        /// Two services count as one database when they share a connector or resolve to the same
        /// identity string; a null identity on the first side never matches, so in-memory or
        /// unnamed databases are only equal through a shared connector.
        /// </summary>
        public static bool IsSameDatabase(DbService first, DbService second)
        {
            if (first?.DbConnector == null || second?.DbConnector == null)
            {
                return false;
            }

            if (ReferenceEquals(first.DbConnector, second.DbConnector))
            {
                return true;
            }

            var identity = GetDatabaseIdentity(first);
            return identity != null && StringComparer.Ordinal.Equals(identity, GetDatabaseIdentity(second));
        }

        /// <summary>
        /// Returns null for unknown connectors, in-memory or blank SQLite paths, invalid paths and
        /// MySQL addresses with an empty third part.
        /// </summary>
        public static string GetDatabaseIdentity(DbService service)
        {
            var connector = service?.DbConnector;
            if (connector is SQLiteConnector sqliteConnector)
            {
                var databasePath = sqliteConnector.DatabasePath;
                if (string.IsNullOrWhiteSpace(databasePath) || databasePath == ":memory:")
                {
                    return null;
                }

                try
                {
                    // The full path is upper-cased so that relative paths and case variants of one
                    // Windows file give the same identity.
                    return "sqlite|" + Path.GetFullPath(databasePath).ToUpperInvariant();
                }
                catch (ArgumentException)
                {
                    return null;
                }
                catch (NotSupportedException)
                {
                    return null;
                }
                catch (PathTooLongException)
                {
                    return null;
                }
            }

            if (connector is VelroRen.Core.Connectors.MySqlConnector mySqlConnector)
            {
                var address = mySqlConnector.DatabaseAddress;
                if (string.IsNullOrWhiteSpace(address.Item3))
                {
                    return null;
                }

                // Only the host part is upper-cased; the port and the third part of the address
                // are used exactly as given.
                return $"mysql|{(address.Item1 ?? string.Empty).ToUpperInvariant()}:{address.Item2}|{address.Item3}";
            }

            return null;
        }

        #endregion

        #region Ctors
        /// <summary>
        /// The cache is created with the current DbVersion as its key, so constructing the service
        /// reads the version option from the database once.
        /// </summary>
        protected DbService(SQLAbsConnector dbConnector)
        {
            this.DbConnector = dbConnector;
            this._cache = new CacheMemory(this.DbVersion.ToString(), memoryMb, cacheTimeSeconds);
        }

        #endregion

        #region Public methods
        public bool IsOldDataBase()
        {
            return DbConnector.IsTableExist("db_version") ||
                   DbConnector.IsTableExist("node_type");
        }

        public void UpdateCache()
        {
            this._cache?.Clear();
        }

        /// <summary>
        /// Empty or null input does nothing; the ids are node ids, not material ids.
        /// </summary>
        public void RemoveMaterials(List<long> dbIndexes, long? parentId = null)
        {
            if (dbIndexes == null || dbIndexes.Count <1)
            {
                return;
            }

            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");

            var conditions = string.Join(",", dbIndexes);
            string query;
            // With a parent only the link rows under that parent are deleted and the materials
            // remain; without one the materials reachable through the given node rows are deleted.
            if (parentId != null)
            {

                query = $"DELETE FROM {Tables.material} WHERE " +
                        $" {Tables.material}.{Column.ParentId}={parentId.Value} AND " +
                        $" {Tables.material}.{Column.MaterialDataId} IN " +
                        $" (SELECT {Tables.materialdata}.{Column.Id} FROM {Tables.materialdata} " +
                        $" WHERE {Tables.material}.{Column.Id} IN({conditions}) " +
                        $"  AND {Tables.material}.{Column.MaterialDataId} = {Tables.materialdata}.{Column.Id} )";


            }
            else
            {
                query = $"DELETE FROM {Tables.materialdata} WHERE {Column.Id} IN" +
                        $" (SELECT {Tables.material}.{Column.MaterialDataId} FROM {Tables.material} " +
                        $" WHERE {Tables.material}.{Column.Id} IN({conditions}) )";
            }

            try
            {
                this.DbConnector.UpdateTable(query, null);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, query);
                // The error is logged with the query and rethrown, so the cache is cleared only
                // after a successful delete.
                throw;
            }

            // The whole cache is cleared, because cached path-to-id entries may refer to rows that
            // were just removed.
            this._cache.Clear();
        }

        public long? GetDataItemID(string path, Tables table = Tables.filedata, long? parentId = null)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var results = this.GetDataItemIDs(new[] { path }, table, parentId);
            // Id 0 from the batch lookup means "not found" and is mapped to null here.
            if (results.Count > 0 && results[0].id > 0)
            {
                return results[0].id;
            }

            return null;
        }

        public List<(long id, string path)> GetDataItemIDs(IEnumerable<string> paths, Tables table, long? parentId = null)
        {
            var result = new List<(long id, string path)>();
            if (paths == null || !paths.Any())

                return result;

            var uncachedPaths = new List<string>();
            // Keys ignore case, so a path returned by the database in different casing still
            // matches the caller's spelling when results are assembled; the cache key itself is
            // the raw path plus the table name and stays case-sensitive.
            var fetchedDbIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

            foreach (var p in paths)
            {
                if (string.IsNullOrWhiteSpace(p))
                {
                    continue;
                }

                if (this.GetFromCache(p + table, out long cachedId))
                {
                    fetchedDbIds[p] = cachedId;
                }
                else
                {
                    uncachedPaths.Add(p);
                }
            }

            if (uncachedPaths.Count > 0)
            {
                // The hidden set is every FavoritesType value plus 2; a list row whose favourites
                // type is in that set is skipped by the IFNULL filter below.
                var hiddenTypes = Enum.GetValues(typeof(FavoritesType)).Cast<int>().ToList();
                hiddenTypes.Add(2);
                var hiddenTypesString = string.Join(",", hiddenTypes);

                // Paths are queried in batches of filesSplitSize (500), each path bound as its own
                // parameter; for 1,200 uncached paths this runs three queries of 500, 500 and 200.
                for (int i = 0; i < uncachedPaths.Count; i += filesSplitSize)
                {
                    var batchPaths = uncachedPaths.Skip(i).Take(filesSplitSize).ToList();

                    var parameters = new List<DbParameter>(batchPaths.Count);
                    var placeholders = new List<string>(batchPaths.Count);
                    for (int j = 0; j < batchPaths.Count; j++)
                    {
                        var paramName = $"@{Column.Path.ToString()}{j}";
                        parameters.Add(DbConnector.GetDbParameter(paramName, batchPaths[j]));
                        placeholders.Add(paramName);
                    }
                    var conditions = string.Join(",", placeholders);

                    string query;
                    switch (table)
                    {
                        case Tables.directory:
                            // A null parent only logs a warning with the caller's method name; the
                            // query still runs, and comparing ParentId with a NULL parameter
                            // matches no rows, so every path comes back with id 0.
                            if (parentId == null)
                            {
                                var st = new StackTrace();

                                Logging.Instance.Warn($"{Logging.GetCurrentMethod()} parentId is null" +
                                                      $"\n{st.GetFrame(1)?.GetMethod()?.Name}");
                            }

                            parameters.Add(DbConnector.GetDbParameter("@" + Column.ParentId.ToString(), parentId));
                            query = $"SELECT {Tables.directory}.{Column.Id}, {Tables.directorydata}.{Column.Path} " +
                                    $"FROM {Tables.directory} " +
                                    $"LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.Id}={Tables.directory}.{Column.DirectoryDataId} " +
                                    $"WHERE IFNULL({$"  {Tables.directory}.{Column.DirectoryType} NOT IN({hiddenTypesString})"}, true) " +
                                    $"AND {Tables.directory}.{Column.ParentId}=@{Column.ParentId} " +
                                    $"AND {Tables.directorydata}.{Column.Path} IN ({conditions})";

                            break;

                        case Tables.directorydata:
                            query = $"SELECT {Tables.directorydata}.{Column.Id}, {Tables.directorydata}.{Column.Path} " +
                                    $"FROM {Tables.directorydata} " +
                                    $"LEFT JOIN {Tables.directory} ON {Tables.directorydata}.{Column.Id}={Tables.directory}.{Column.DirectoryDataId} " +
                                    $"WHERE IFNULL({$"  {Tables.directory}.{Column.DirectoryType} NOT IN({hiddenTypesString})"}, true) " +
                                    $"AND {Tables.directorydata}.{Column.Path} IN ({conditions})";
                            break;

                        default:
                            query = $"SELECT {Column.Id}, {Column.Path} FROM {table} WHERE {Column.Path} IN ({conditions})";
                            break;
                    }

                    using (var table1 = DbConnector.GetTable(query, parameters))
                    {
                        foreach (DataRow row in table1.Rows)
                        {
                            var path = row.Field<string>(Column.Path);
                            var dbid = row.Field<long>(Column.Id);
                            // Rows with an empty path are neither cached nor returned, so their
                            // lookup falls back to id 0.
                            if (string.IsNullOrEmpty(path))
                            {
                                continue;
                            }

                            // Each found id is cached under path plus table name, so the same path
                            // in different tables gets separate entries; entries expire after
                            // cacheTimeSeconds (15).
                            this.UpdateCache(dbid, path + table);
                            fetchedDbIds[path] = dbid;
                        }
                    }
                }
            }

            // Results follow the caller's order and keep duplicates; blank entries are dropped and
            // every path not found gets id 0, so callers must treat 0 as "no record".
            foreach (var id in paths)
            {
                if (!string.IsNullOrWhiteSpace(id))
                {
                    if (fetchedDbIds.TryGetValue(id, out long dbid))
                    {
                        result.Add((dbid, id));
                    }
                    else
                    {
                        result.Add((0, id));
                    }
                }
            }

            return result;
        }

        public List<(long id, string path)> GetDataItemIDs(IEnumerable<string> files, bool includeEmpty = false)
        {
            var ids = this.GetDataItemIDs(files, Tables.filedata);
            // Without includeEmpty, paths not found are dropped, so the result can be shorter than
            // the input and no longer lines up with it by position.
            return includeEmpty ? ids : ids.Where(x => x.id > 0).ToList();
        }

        public long? GetMaterialItemID(long matAttrib, long parentId)
        {
            if (matAttrib < 1 || parentId < 1)
            {
                return null;
            }

            var query = $"SELECT {Tables.material}.{Column.Id} FROM {Tables.material} " +
                        $" INNER JOIN {Tables.materialdata} ON {Tables.materialdata}.{Column.HashData}={matAttrib} " +
                        $" WHERE  {Tables.material}.{Column.MaterialDataId}={Tables.materialdata}.{Column.Id} " +
                        $"AND {Tables.material}.{Column.ParentId}={parentId};";

            // Returns the value from the Id column of the query result, which may be null when no
            // material under that parent has the attribute.
            return this.GetValue<long?>(query, Column.Id);
        }

        public long? GetMaterialDataItemID(long matAttrib)
        {
            if (matAttrib < 1)
            {
                return null;
            }

            var query = $"SELECT {Column.Id} FROM {Tables.materialdata} " +
                        $" WHERE {Column.HashData}={matAttrib} ";

            return this.GetValue<long?>(query, Column.Id);
        }

        /// <summary>
        /// Duplicate material ids are collapsed, keeping the order they were first read in; no rows
        /// gives an empty array.
        /// </summary>
        public long[] GetMaterialDataID(IEnumerable<long> materialIds)
        {
            var query = $"SELECT {Column.MaterialDataId} FROM {Tables.material} " +
                        $" WHERE {Column.Id} IN({string.Join(",", materialIds)} )";

            using (var t = this.DbConnector.GetTable(query))
            {
                var rows = t?.Rows;
                if (rows == null || rows.Count < 1)
                {
                    return Array.Empty<long>();
                }

                var ids = new List<long>();
                foreach (var row in rows)
                {
                    var id = ((DataRow)row).Field<long>(Column.MaterialDataId);
                    ids.AddUnique(id);
                }

                return ids.ToArray();
            }
        }

        public List<ItemData> GetFilesItemData(List<string> files, bool excludeHidden = true)
        {
            if (files == null || files.Count < 1)
            {
                return new List<ItemData>();
            }

            // Paths not found are already dropped here, so only known ids are passed on.
            var ids = this.GetDataItemIDs(files).Select(id => id.id).ToList();
            return this.GetFilesItemData(ids, excludeHidden);
        }

        /// <summary>
        /// A file counts as visible when it has a node of type 0, or no node at all; ids of zero or
        /// less are ignored and duplicates removed before querying.
        /// </summary>
        public HashSet<long> GetVisibleFileDataIds(IEnumerable<long> filedataIds)
        {
            var result = new HashSet<long>();
            var ids = filedataIds?.Where(id => id > 0).Distinct().ToList();
            if (ids == null || ids.Count == 0)
            {
                return result;
            }

            for (int i = 0; i < ids.Count; i += filesSplitSize)
            {
                var batchIds = string.Join(",", ids.Skip(i).Take(filesSplitSize));
                var query = $"SELECT {Tables.filedata}.{Column.Id} FROM {Tables.filedata} " +
                            $"WHERE {Tables.filedata}.{Column.Id} IN ({batchIds}) " +
                            $"  AND (EXISTS (SELECT 1 FROM {Tables.file} WHERE {Tables.file}.{Column.FileDataId} = {Tables.filedata}.{Column.Id} AND {Tables.file}.{Column.IsExcluded} = 0) " +
                            $"    OR NOT EXISTS (SELECT 1 FROM {Tables.file} WHERE {Tables.file}.{Column.FileDataId} = {Tables.filedata}.{Column.Id}))";

                // A failing batch is logged and skipped, so the result can silently lack the ids
                // of that batch while the other batches still count.
                try
                {
                    using (var table = DbConnector.GetTable(query))
                    {
                        if (table == null)
                        {
                            continue;
                        }

                        foreach (DataRow row in table.Rows)
                        {
                            result.Add(Convert.ToInt64(row[Column.Id.ToString()]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, query);
                }
            }

            return result;
        }
        #endregion
    }
}
