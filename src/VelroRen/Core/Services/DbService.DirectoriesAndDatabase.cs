using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Prinotix;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Service class containing all methods for accessing and updating data for the local database
    /// </summary>
    public abstract partial class DbService : IDisposable
    {
        public long? AddDirectory(DirectoryType folderType, string path, long? parentId, int nodeIndex, DbCategory treeType)
        {
            if (folderType == DirectoryType.Default)
                return null;

            // Favorites and catalogs are not looked up by path; a new directory row is
            // always created for them.
            long? dataItemId = null;

            // Every FavoritesType value plus Catalog counts as self-managed; these skip the
            // path lookup, so dataItemId stays null and a new directory row is always inserted.
            var selfManaged = Enum.GetValues(typeof(FavoritesType)).Cast<int>().ToList();
            selfManaged.Add((int)DirectoryType.Catalog);
            if (!selfManaged.Contains((int)folderType))
            {
                //Get the Dataitem id first
                dataItemId = GetDataItemID(path, Tables.directorydata);
            }
            // MaterialLibrary directories get a stamp in their labels; all other directories get an empty one.
            var stamp = string.Empty;

            // A lookup result of 0 is treated like "not found", so a new directory row is
            // inserted.
            if (dataItemId == null || dataItemId == 0)
            {
                if (folderType == DirectoryType.MaterialLibrary)
                    stamp = Prinotix.MatLibStamp.ForDatabase(path) ?? string.Empty;

                var parameters = new DbParameter[]
                {
                    DbConnector.GetDbParameter($"@{Column.Path}", path),
                    DbConnector.GetDbParameter($"@{Column.HashData}", stamp),
                };
                var insertQuery = $"INSERT INTO {Tables.directorydata} " +
                                  $"({Column.Path}, {Column.HashData}) " +
                                  $"VALUES (@{Column.Path}, @{Column.HashData});";
                try
                {
                    // A failed insert returns null without touching the tree table or clearing the
                    // cache.
                    if (DbConnector.UpdateTable(insertQuery, parameters))
                        dataItemId = DbConnector.LastInsertedRowId;
                    else
                        return null;
                }
                catch (Exception exception)
                {
                    Logging.Instance.Error(exception, insertQuery);
                    throw;
                }
            }
            // An insert reported as successful can still yield row id 0; no tree node is created
            // then.
            if (dataItemId.Value == 0)
                return null;

            // SQL needs "IS NULL" to match a null parent; "= NULL" would never match. For parentId
            // 7 the clause becomes "ParentID=7".
            var parentIdString = parentId == null ? " IS NULL" : "=" + parentId.Value.ToString();
            var query = $"SELECT {Column.ID} FROM {Tables.directory} " +
                        $" WHERE {Column.DirectoryDataId}={dataItemId.Value} " +
                        $" AND {Column.ParentId}{parentIdString}";
            long newid;
            using (DataTable dt = DbConnector.GetTable(query))
            {
                // An existing node with the same data item under the same parent is reused, so
                // repeated calls do not create duplicates; the cache is not cleared on this path.
                if (dt != null && dt.Rows.Count > 0)
                {
                    var id = dt.Rows[0].Field<long>(Column.ID);
                    return id;
                }
                else
                {
                    var parameters = new DbParameter[]
                    {
                        DbConnector.GetDbParameter($"@{Column.ParentId}", parentId),
                        DbConnector.GetDbParameter($"@{Column.Timestamp}", UnixTime.GetNowUnixTimestamp()),
                        DbConnector.GetDbParameter($"@{Column.SearchIndex}", BuildDirectorySearchIndex(path, parentId)),
                    };
                    query = $"INSERT INTO {Tables.directory} " +
                            $"({Column.ListIndex}, {Column.DirectoryType}, {Column.Category}, {Column.ParentId}," +
                            $"{Column.DirectoryDataId}, {Column.Timestamp}, {Column.SearchIndex}) " +
                            $" VALUES ({nodeIndex}, {(int)folderType}, {(int)treeType}, @{Column.ParentId}, " +
                            $" {dataItemId}, @{Column.Timestamp}, @{Column.SearchIndex});";

                    // A failed insert returns null, as the data insert above does.
                    if (!DbConnector.UpdateTable(query, parameters))
                        return null;
                    newid = DbConnector.LastInsertedRowId;
                    // Shifts later siblings of the same tree type down by one to make room at
                    // nodeIndex. For example, with siblings at 0,1,2 and an insert at 1, the old 1
                    // and 2 become 2 and 3. The new row is excluded so it keeps its index.
                    query = $"UPDATE {Tables.directory} SET {Column.ListIndex} = {Column.ListIndex} + 1 " +
                            $" WHERE {Column.ParentId}{parentIdString} AND {Column.ListIndex} >= {nodeIndex}" +
                            $" AND {Column.Category}={(int)treeType} AND {Column.ID} != {newid};";
                    try
                    {
                        DbConnector.UpdateTable(query, parameters, true);
                    }
                    catch (Exception exception)
                    {
                        Logging.Instance.Error(exception, query);
                        throw;
                    }
                }
            }
            // Cached reads may hold the old tree, so the cache is cleared after any insert.
            _cache.Clear();
            return newid;
        }

        /// <summary>
        /// Compare the database tables with the current list of expected tables. If the database tables
        /// don't match, return which tables are missing. 
        /// </summary>
        public virtual Tables GetMissingTableNames()
        {
            Tables result = Tables.None;
            List<Tables> tablesToCheck = Enum.GetValues(typeof(Tables)).Cast<Tables>().ToList();
            tablesToCheck.Remove(Tables.None);
            tablesToCheck.Remove(Tables.All);
            // The SQLite store is not expected to hold the changelog table, so it is never reported
            // missing there.
            if (DbConnector is SQLiteConnector)
                tablesToCheck.Remove(Tables.changelog);

            // MySQL guard: don't run any introspection until a schema (database) is chosen.
            if (DbConnector is Connectors.MySqlConnector noDb && string.IsNullOrWhiteSpace(noDb.GetSchemaName()))
                return Tables.None;

            // Listing errors are reported through LastError rather than an exception, so the check
            // below must run before the names are used.
            var dbTableNames = DbConnector.GetTables();
            if (DbConnector.LastError != null)
            {
                // A failure is NOT the same as "no tables"; abort instead of reporting every table as missing.
                Logging.Instance.Error(DbConnector.LastError,
                    $"GetMissingTableNames: failed to list tables — aborting (NOT treating the database as empty)");
                // If an empty list were treated as "no tables", every table would be reported
                // missing and a caller could drop and recreate a populated database; failing
                // loudly prevents that.
                throw new InvalidOperationException(
                    "Failed to enumerate database tables; aborting schema check to avoid destructive recreate.",
                    DbConnector.LastError);
            }

            foreach (var table in tablesToCheck)
            {
                // Table names are compared case-insensitively, because the server may report them
                // in a different case than the enum names.
                if (!dbTableNames.Contains(table.ToString(), StringComparer.OrdinalIgnoreCase))
                    result |= table;
            }
            // XOR with None (zero) leaves the value unchanged, so this step has no effect on the
            // result.
            if (result != Tables.None)
                result ^= Tables.None;
            return result;
        }

        public virtual void CreateDataBase()
        {
            // Full destructive recreate (DROP ALL + CREATE ALL + UpdateDataBase). When the database
            // already has tables, log a warning with the call stack before dropping them.
            int existingCount = -1;
            // A failure while counting is ignored; the count stays -1, no warning is logged and
            // the drop still goes ahead.
            try { existingCount = DbConnector.GetTables()?.Length ?? -1; } catch { }
            if (existingCount > 0)
                Logging.Instance.Warn($"CreateDataBase(): FULL database recreate — DropTables(All)+CreateTables(All). " +
                    $"Existing tables before DROP: {existingCount}. Call stack:\n{new StackTrace(1, true)}");
            // Order matters: tables are dropped before creation, and UpdateDataBase runs last so
            // the new schema is brought to the current version.
            DropTables(Tables.All);
            CreateTables(Tables.All);
            UpdateDataBase(false);
        }
        /// <summary>
        /// Backup the database in the background so that we don't interfere with normal operation
        /// </summary>
        public void BackupDatabase(string backUpDbFile, bool inBackground)
        {
            if (string.IsNullOrWhiteSpace(backUpDbFile))
                return;
            // In background mode errors are only logged and the caller gets no result; in both
            // modes backup exceptions never reach the caller.
            if (inBackground)
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        DbConnector.BackupDatabase(backUpDbFile);
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error(ex);
                    }
                });
            }
            else
            {
                try
                {
                    DbConnector.BackupDatabase(backUpDbFile);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }
        }


        /// <summary>
        /// Determines whether the specified database table exists.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>
        ///   <c>true</c> if the specified table exists; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsTableExist(Tables tableName)
        {
            if (tableName == Tables.None)
                return false;
            return DbConnector.IsTableExist(tableName.ToString());
        }

        /// <summary>
        /// Update a table using the specified query
        /// </summary>
        /// <param name="query">Query to be performed</param>
        public void UpdateTable(string query, int timeOut = -1)
        {
            // Route through the connector so it owns its own session/transaction for the write.
            DbConnector?.UpdateTable(query, null, true, timeOut);
            // The cache is cleared even if DbConnector is null and no query ran.
            _cache.Clear();
        }

        public void UpdateDataBase(bool afterUpdate = false)
        {
            Logging.Instance.Info($"UpdateDataBase(afterUpdate={afterUpdate}): ensuring schema/version is up to date (non-destructive migration).");

            // The server path and the single-file path below each take their own maintenance lock,
            // with different wait values (60 and 20).
            if (DbConnector is Connectors.MySqlConnector noDb)
            {
                // No schema chosen → nothing to migrate.
                if (string.IsNullOrWhiteSpace(noDb.GetSchemaName()))
                    return;
                // Force a fresh read of the version.
                if (afterUpdate)
                    _dbVersion = -1;

                // A migration from an older version runs exclusively under the maintenance lock;
                // an already-current database returns without taking a lock.
                long version = DbVersion;
                // Only versions strictly between 0 and 350 take the maintenance lock; 0 or a
                // negative value skips the locked path and goes straight to the unlocked migration
                // below.
                if (version > 0 && version < PluginDbVersion)
                {
                    if (!noDb.TryAcquireMaintenanceLock(60))
                        throw new InvalidOperationException(
                            "The database is being upgraded by another user. Please wait 5–10 minutes and start again.");
                    try
                    {
                        // The version read before the lock may be stale once another user has
                        // finished upgrading; resetting the cached value forces DbVersion to read
                        // it again under the lock.
                        _dbVersion = -1;       // re-read inside the lock
                        version = DbVersion;
                        // Returning inside the try still runs the finally block, so the lock is
                        // released on this early exit too.
                        if (version >= PluginDbVersion) return;   // another user finished while we waited

                        OnBeforeUpdateDataBase();
                        // The version is bumped only when the updater reports success, so a failed
                        // migration is retried from the same version on the next start instead of
                        // being skipped.
                        if (Updater.UpdateDataBase(this, version))
                            UpdateDbVersion();
                        else
                            Logging.Instance.Error("Database migration reported errors — DbVersion NOT bumped; will retry on next launch.");
                    }
                    finally
                    {
                        noDb.ReleaseMaintenanceLock();
                    }
                    return;
                }

                // A current version, or a version of 0 or less, migrates without the lock.
                if (Updater.UpdateDataBase(this, version))
                    UpdateDbVersion();
                return;
            }

            // SQLite (single-file): serialize migrations with the connector's maintenance lock.
            if (afterUpdate)
                _dbVersion = -1;
            long v = DbVersion;
            if (v > 0 && v < PluginDbVersion && DbConnector is SQLiteConnector sqliteMigrating)
            {
                // If the lock cannot be acquired the start-up is aborted with a message for the
                // user, rather than migrating alongside another process.
                if (!sqliteMigrating.TryAcquireMaintenanceLock(20))
                    throw new InvalidOperationException(
                        "The database is being updated by another process. Please wait a few minutes and reopen Project Manager.");
                try
                {
                    _dbVersion = -1; // re-read inside the lock so we see other sessions' committed changes
                    v = DbVersion;
                    if (v >= PluginDbVersion) return; // already satisfied (e.g. another session upgraded while we waited)
                    OnBeforeUpdateDataBase();
                    if (Updater.UpdateDataBase(this, v))
                        UpdateDbVersion();
                    else
                        Logging.Instance.Error("Database migration reported errors — DbVersion NOT bumped; will retry on next launch.");
                }
                finally
                {
                    sqliteMigrating.ReleaseMaintenanceLock();
                }
                return;
            }

            if (Updater.UpdateDataBase(this, v))
                UpdateDbVersion();
        }

        public void ImportConnectDatabase(string databasePath, string sourceDatabasePath, bool append = false)
        {
            try
            {
                ImportConnectDatabaseCore(databasePath, sourceDatabasePath, append);
            }
            catch (Exception e)
            {
                // The error is logged with both paths and then rethrown, so callers still see the
                // failure.
                Logging.Instance.Error(e, Logging.GetCurrentMethod() + $": {sourceDatabasePath} -> {databasePath}");
                throw;
            }
        }
    }
}
