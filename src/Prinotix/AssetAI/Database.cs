/*
 * Collects AI scan results in a local SQLite store and copies them into one or more plugin
 * databases, the first of which is the primary. Scan code writes files, links, colors and
 * embeddings into the store. SyncToMainDatabase then drains it in chunks of up to 2000 files,
 * sending each target only the files under its registered roots and mapping directory, keyword and
 * file ids into that target's ids before inserting rows. After every target is tried, the chunk is
 * deleted from the store. _syncLock serializes sync passes, primary switches and changes to the
 * target list, and a timer logs when it is held too long. The same class also keeps the
 * per-category directory cache, creates AI categories on every target, stores classifier version
 * options and maintains embedding mirror files for MySQL targets.
 */
using Prinotix;
using Prinotix.AssetData;
using Prinotix.DataBase;
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.ColorProvider.Models.Dto;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using VelroRen.Core;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.SQLite;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Microsoft.ML.OnnxRuntime;
using OpenMcdf;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static Prinotix.AssetData.MaxStreamData;
using Task = System.Threading.Tasks.Task;
using Tables = VelroRen.Core.Types.Tables;

namespace Prinotix.AssetAI
{
    using MySqlConnector = VelroRen.Core.Connectors.MySqlConnector;

    public sealed partial class Database
    {
        /// <summary>
        /// Only SkipSyncOrWaitIfInProgress sets this flag here. Once it is true, SyncToMainDatabase
        /// and SetPrimaryDatabase return without work. It is volatile because a thread that has
        /// just taken _syncLock reads it after another thread wrote it without locking.
        /// </summary>
        private volatile bool _syncShutdownRequested;
        /// <summary>
        /// Service for the local temp store (database.db in the config folder). Every temp read and
        /// delete in the sync path goes through it. GetConnection opens the same file for the
        /// scan-side writers.
        /// </summary>
        private SQLiteService Service { get; }

        /// <summary>
        /// The primary is always index 0 of _pluginDatabases, and this is null while the list is
        /// empty. Callers such as UpdateCompletedDirectories and GetDirectories check for null
        /// before use.
        /// </summary>
        public DbService PluginDatabase
        {
            get
            {
                return _pluginDatabases.Count > 0 ? _pluginDatabases[0].Service : null;
            }
        }
        /// <summary>
        /// This is the ColorProvider of the primary target. CreateCategories and
        /// ApplyMissingAiCategoryStyles add node color records through it, and it is null when no
        /// target is set.
        /// </summary>
        public Manager.ColorProvider.ColorProvider ColorProvider
        {
            get
            {
                return _pluginDatabases.Count > 0 ? _pluginDatabases[0].ColorProvider : null;
            }
        }
        /// <summary>
        /// Returns the live list, not a copy. SetDatabases replaces the list reference and
        /// SetPrimaryDatabase reorders it in place, both while holding _syncLock.
        /// </summary>
        internal IReadOnlyList<DatabaseTarget> AllDatabases
        {
            get { return _pluginDatabases; }
        }
        /// <summary>
        /// Caps the number of bound parameters in one statement. BatchInsertFileData divides it by
        /// the column count to size each INSERT: with 25 columns, 32766 / 25 = 1310 rows per
        /// statement.
        /// </summary>
        private const int SQLiteVariablesLimits = 32766;
        /// <summary>
        /// Row limit of the GetTempDatabaseFiles query, so one sync pass moves at most 2000 files.
        /// A larger backlog takes several passes.
        /// </summary>
        private const int SYNC_CHUNK_SIZE = 2000;
        /// <summary>
        /// Rows per CASE-based UPDATE on MySQL targets in BatchUpdateFileDataAiFields. For example,
        /// 450 rows go out as batches of 200, 200 and 50.
        /// </summary>
        private const int UPDATE_BATCH_SIZE = 200;
        /// <summary>
        /// Threshold on _syncedSinceAnalyze. Five passes that each sync 2000 files to the primary
        /// reach 10000 and trigger RefreshTargetStatistics.
        /// </summary>
        private const long ANALYZE_AFTER_SYNCED = 10000L;
        /// <summary>
        /// Incremental rows that one mirror file may receive before MaybeOptimizeEmbeddingMirror
        /// optimizes it. The count is kept per mirror path.
        /// </summary>
        private const long MirrorOptimizeAfterRows = 10000L;
        /// <summary>
        /// Sum of the primary's synced counts since the last ANALYZE. It is only changed inside
        /// SyncToMainDatabaseCore, which runs under _syncLock.
        /// </summary>
        private long _syncedSinceAnalyze;
        public DbCategory Categories { get; }
        /// <summary>
        /// Ordered target list: index 0 is the primary, and the rest are secondaries that receive
        /// the same batches. Sync, category creation and cache writes walk it in this order.
        /// </summary>
        private List<DatabaseTarget> _pluginDatabases = new List<DatabaseTarget>();
        /// <summary>
        /// Public so that scan writers outside this file can take the same lock.
        /// BatchDeleteFromTempDatabase holds it while it deletes processed rows from the temp
        /// store.
        /// </summary>
        public readonly object TempWriteLock = new object();
        /// <summary>
        /// Held by a sync pass, SetPrimaryDatabase, SetDatabases and the target snapshot in
        /// CheckEmbeddingMirrors. SyncToMainDatabase only tries it and skips when it is busy, while
        /// the others wait for it.
        /// </summary>
        private readonly object _syncLock = new object();
        private volatile string _syncStage = "idle"; // diagnostic: current sync stage (read by watchdog)

        // Watchdog: logs warning if _syncLock held too long (>20s)
        private const int WATCHDOG_WARN_SEC = 20;
        /// <summary>
        /// The value is written with Interlocked.Exchange and read with Interlocked.Read, so the
        /// 64-bit tick count is never read half-written while another thread stores it.
        /// </summary>
        private long _syncHeldSinceTicks; // DateTime.Ticks of lock acquisition, 0 if not held
        /// <summary>
        /// The field keeps the watchdog timer referenced, so it is not collected and keeps firing
        /// for the life of this instance.
        /// </summary>
        private Timer _syncWatchdog;

        /// <summary>
        /// The timer first fires 10 s after start and then every 10 s. A lock held since 25 s ago
        /// gives one warning with the current stage, and it warns again on each tick until
        /// MarkSyncReleased stores 0.
        /// </summary>
        private void StartSyncWatchdog()
        {
            if (_syncWatchdog != null) return;
            _syncWatchdog = new Timer(_ =>
            {
                long heldSince = Interlocked.Read(ref _syncHeldSinceTicks);
                if (heldSince == 0) return;
                // The stored ticks come from DateTime.UtcNow, so they are rebuilt as a UTC
                // DateTime before being compared with UtcNow.
                double heldSec = (DateTime.UtcNow - new DateTime(heldSince, DateTimeKind.Utc)).TotalSeconds;
                if (heldSec >= WATCHDOG_WARN_SEC)
                {
                    Prinotix.Proxy.Logging.Instance.Warn($"[Sync] WATCHDOG: _syncLock held {heldSec:F0}s, stage='{_syncStage}'");
                }
            }, null, 10000, 10000);
        }

        /// <summary>
        /// Called right after the lock is taken. It starts the watchdog's clock and names the
        /// holder, which later SetSyncStage calls replace without resetting the time.
        /// </summary>
        private void MarkSyncHeld(string holder)
        {
            Interlocked.Exchange(ref _syncHeldSinceTicks, DateTime.UtcNow.Ticks);
            _syncStage = holder;
        }

        /// <summary>
        /// Changes only the label. The hold time still counts from MarkSyncHeld, so a watchdog
        /// warning reports the whole hold together with the step that is running.
        /// </summary>
        private void SetSyncStage(string stage)
        {
            _syncStage = stage;
        }

        /// <summary>
        /// Must run before Monitor.Exit. If it ran after the exit, a thread that had just taken the
        /// lock and marked it could have its mark overwritten with 0, hiding a long hold from the
        /// watchdog.
        /// </summary>
        private void MarkSyncReleased()
        {
            Interlocked.Exchange(ref _syncHeldSinceTicks, 0);
            _syncStage = "idle";
        }

        /// <summary>
        /// Raised by SyncToMainDatabaseCore after it has performed a scan cache reset. An exception
        /// from a handler is logged and does not stop the pass.
        /// </summary>
        public event EventHandler ScanCacheReset;
        /// <summary>
        /// Returns the number of files written to the primary in this pass, or 0 when the pass was
        /// skipped, found nothing, or the primary failed. Directories of the batch are checked for
        /// completion before the lock is released.
        /// </summary>
        public int SyncToMainDatabase()
        {
            // Skipped when a sync or a primary switch already holds the lock.
            if (!Monitor.TryEnter(_syncLock))
            {
                Prinotix.Proxy.Logging.Instance.Debug(
                    "[Sync] SyncToMainDatabase skipped — sync already in progress or primary switch in progress");
                return 0;
            }
            try
            {
                // The flag is checked only after the lock is taken. A shutdown request that found
                // the lock free thus keeps any later pass from starting.
                if (_syncShutdownRequested)
                {
                    Prinotix.Proxy.Logging.Instance.Debug(
                       "[Sync] SyncToMainDatabase skipped because shutdown is in progress");
                    return 0;
                }
                MarkSyncHeld("SyncToMainDatabase");
                // Compared case-insensitively, so one directory written with different casing by
                // several temp rows is checked only once.
                var syncedDirsLocal = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                int synced = SyncToMainDatabaseCore(syncedDirsLocal);
                // Only directories touched by this batch are checked for completion.
                if (synced > 0 && syncedDirsLocal.Count > 0)
                    UpdateCompletedDirectories(Categories, syncedDirsLocal);
                return synced;
            }
            finally
            {
                MarkSyncReleased();
                Monitor.Exit(_syncLock);
            }
        }
        /// <summary>
        /// Called on exit. It sets the shutdown flag first so no new pass starts, then returns true
        /// at once if the lock is free. Otherwise it waits up to maxWaitMs (25 s by default) for
        /// the holder and returns false if the wait times out. The flag stays set in both cases.
        /// </summary>
        public bool SkipSyncOrWaitIfInProgress(int maxWaitMs = 25000)
        {
            _syncShutdownRequested = true;
            // A zero timeout only probes the lock. Any holder counts as an active sync, including
            // SetPrimaryDatabase and the CheckEmbeddingMirrors snapshot.
            if (Monitor.TryEnter(_syncLock, 0))
            {
                Monitor.Exit(_syncLock);
                Prinotix.Proxy.Logging.Instance.Info(
                    "[Sync] Install exit: no sync is active, final sync skipped");
                return true; // no active sync, skipping final sync is safe
            }
            Prinotix.Proxy.Logging.Instance.Info(
                "[Sync] Install exit: waiting for the active sync to finish safely");
            // The lock is taken only to learn that the holder is gone, so it is released again at
            // once.
            bool got = Monitor.TryEnter(_syncLock, maxWaitMs);
            if (got)
                Monitor.Exit(_syncLock);
            if (got)
                Prinotix.Proxy.Logging.Instance.Info(
                    "[Sync] Install exit: active sync completed");
            else
                Prinotix.Proxy.Logging.Instance.Warn(
                    "[Sync] Install exit: active sync did not finish within the timeout");
            return got;
        }

        /// <summary>
        /// Sync pass itself; the caller must hold _syncLock.
        /// </summary>
        private int SyncToMainDatabaseCore(
            ICollection<string> syncedDirsOut = null)
        {
            // Any exception reaching the outer catch is logged and returns 0. If it happens before
            // step 3, the temp rows stay in place and the next pass reads them again.
            try
            {
                // Check if cache reset is needed (from previous sync failures)
                if (NeedsCacheReset)
                {
                    // ResetScanCache empties the temp tables and the directory cache, so this pass
                    // returns 0 without syncing. The scanner then has to find the dropped files
                    // again.
                    Prinotix.Proxy.Logging.Instance.Warn(
                        "[Sync] NeedsCacheReset flag set — clearing scan cache before continuing");
                    ResetScanCache("ParentId mismatch threshold exceeded");
                    if (ScanCacheReset != null)
                    {
                        // Handler errors are caught here, so a failing subscriber does not turn a
                        // successful reset into the outer "Error syncing" log.
                        try { ScanCacheReset(this, EventArgs.Empty); }
                        catch (Exception eh) { Prinotix.Proxy.Logging.Instance.Error(eh, "[Sync] ScanCacheReset handler failed"); }
                    }
                    return 0;
                }

                // Captured once for the whole pass. Every target maps its directory and keyword
                // ids against this same primary.
                var primary = PluginDatabase;
                if (primary == null)
                {
                    Prinotix.Proxy.Logging.Instance.Warn(
                        "[Sync] No primary database available — skipping sync");
                    return 0;
                }

                var swSync = System.Diagnostics.Stopwatch.StartNew();

                // Step 1: Get all file records from temporary database
                SetSyncStage("Core:GetTempDatabaseFiles");
                // The chunk is ordered so that files used as another file's preview come last (see
                // GetTempDatabaseFiles).
                var tempFiles = GetTempDatabaseFiles();
                if (tempFiles.Count == 0)
                {
                    Logger.Print("No files to sync from temporary database",
                        Logger.LogType.Info);
                    return 0;
                }

                // Directories are collected from every temp file before any filtering by root.
                // Files that no target accepts therefore still cause their directory to be
                // checked.
                if (syncedDirsOut != null)
                {
                    foreach (var tf in tempFiles)
                    {
                        string dir = Path.GetDirectoryName(tf.Path);
                        if (!String.IsNullOrEmpty(dir)) syncedDirsOut.Add(dir);
                    }
                }

                // The list cannot change during the pass, because every method that replaces or
                // reorders it takes _syncLock.
                var databases = AllDatabases;
                var effectivePrimaryDb = databases.FirstOrDefault()?.ToString() ?? "Not found";
                Logger.Print(
                    $"Starting batch sync of {tempFiles.Count} files to {databases.Count} database(s). Primary DB: {effectivePrimaryDb}",
                    Logger.LogType.Info);

                // Step 2: Sync to each target
                int totalSynced = 0;
                int failedDatabases = 0;

                for (int i = 0; i < databases.Count; i++)
                {
                    var targetDb = databases[i];
                    try
                    {
                        long tMs = swSync.ElapsedMilliseconds;
                        SetSyncStage($"Core:SyncToTargetDatabase[{i}] {targetDb}");
                        // Each target gets its own copies of the temp file records (see
                        // SyncToTargetDatabase), so ids assigned for one target do not leak into
                        // the next.
                        int synced = SyncToTargetDatabase(
                            targetDb: targetDb,
                            tempFiles: tempFiles,
                            primary: primary);
                        Prinotix.Proxy.Logging.Instance.Info(
                            $"[Sync] SyncToTargetDatabase[{i}] ms={swSync.ElapsedMilliseconds - tMs} target={targetDb}");
                        // Only the primary's count is returned. For example, if the primary
                        // accepts 1800 of 2000 files and a secondary accepts all 2000, the result
                        // is 1800.
                        if (i == 0)
                            totalSynced = synced;
                    }
                    catch (Exception eh)
                    {
                        // One failing target does not stop the others. The temp rows are still
                        // deleted below, as the warning after the delete reports.
                        failedDatabases++;
                        Prinotix.Proxy.Logging.Instance.Error(eh,
                            $"Error syncing to database {targetDb} — continuing with other databases, batch will be retried");
                    }
                }

                // Periodic ANALYZE on SQLite targets keeps planner statistics current during long ingests.
                _syncedSinceAnalyze += totalSynced;
                // For example, a running total of 10400 starts an ANALYZE and resets to 0, while
                // 9600 just keeps counting.
                if (_syncedSinceAnalyze >= ANALYZE_AFTER_SYNCED)
                {
                    _syncedSinceAnalyze = 0;
                    SetSyncStage("Core:RefreshTargetStatistics(ANALYZE)");
                    RefreshTargetStatistics(databases);
                }

                // Step 3: Batch delete from temporary database
                var tempFileDataIds = tempFiles.Select(f => f.TempDbId).ToList();
                long tDel = swSync.ElapsedMilliseconds;
                SetSyncStage($"Core:BatchDeleteFromTempDatabase(ids={tempFileDataIds.Count})");
                // Runs after every target was tried, failed ones included, so a chunk is never
                // sent twice. The list also holds files that no target accepted, so those rows
                // leave the temp store as well.
                BatchDeleteFromTempDatabase(tempFileDataIds);
                Prinotix.Proxy.Logging.Instance.Info(
                    $"[Sync] BatchDelete ms={swSync.ElapsedMilliseconds - tDel} " +
                    $"CORE total={swSync.ElapsedMilliseconds}");

                if (failedDatabases > 0)
                    Prinotix.Proxy.Logging.Instance.Warn(
                        $"[Sync] {failedDatabases}/{databases.Count} database(s) failed — temp records dropped, missing files will be rescanned when DB recovers");

                // Uses local time for the console and log line. No timestamp is stored from it.
                string success = $"[{DateTime.Now:MM-dd HH:mm}] Successfully synced {totalSynced} files to {databases.Count - failedDatabases}/{databases.Count} database(s)";
                Prinotix.Proxy.Logging.Instance.Info(success);
                Console.WriteLine(success);
                return totalSynced;
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "Error syncing to main database");
                return 0;
            }
        }
        /// <summary>
        /// Writes one chunk into one target and returns how many files it wrote there, new plus
        /// existing. Preview rows are resolved first so that inserts and updates can carry the
        /// target's AIPreviewID. Target filedata ids are assigned before links, colors and
        /// embeddings are copied under those ids.
        /// </summary>
        private int SyncToTargetDatabase(
            DatabaseTarget targetDb,
            List<TempFileInfo> tempFiles,
            DbService primary)
        {
            var swt = System.Diagnostics.Stopwatch.StartNew();
            // Copy per target: each target assigns its own MainDbId/AIPreviewID.
            var scoped = tempFiles.Select(f => new TempFileInfo
            {
                TempDbId = f.TempDbId,
                Path = f.Path,
                Category = f.Category,
                PreviewPath = f.PreviewPath
            }).ToList();

            // Each target receives only files under its registered root directories.
            var registeredRoots = GetRegisteredDirectoryRoots(targetDb.Service);
            // For example, 2000 files with 150 outside every root leave 1850, and the skip is
            // logged as a warning when this target is the primary.
            int preSkipCount = scoped.Count;
            scoped.RemoveAll(f => !IsUnderAnyRoot(f, registeredRoots));
            if (scoped.Count < preSkipCount)
            {
                string skipMsg = $"[Sync] {targetDb}: skipped {preSkipCount - scoped.Count}/{preSkipCount} files outside registered directories";
                if (ReferenceEquals(targetDb.Service, primary))
                    Prinotix.Proxy.Logging.Instance.Warn(skipMsg + " (primary!)");
                else
                    Prinotix.Proxy.Logging.Instance.Info(skipMsg);
            }
            // When no file falls under this target's roots, nothing is written and the target
            // contributes 0.
            if (scoped.Count == 0) return 0;

            // Preview files must exist in target DB before file sync
            SetSyncStage($"{targetDb}:SyncPreviewFiles");
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] {targetDb} → SyncPreviewFiles (files={scoped.Count}) ms={swt.ElapsedMilliseconds}");
            // Fills AIPreviewID on the scoped copies with ids from this target. Files whose
            // preview cannot be resolved keep it null.
            SyncPreviewFiles(targetDb.Service, scoped);

            // Get IDs of files that already exist in target DB
            SetSyncStage($"{targetDb}:GetMainDatabaseFileIds");
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] {targetDb} → GetMainDatabaseFileIds ms={swt.ElapsedMilliseconds}");
            // The returned map is case-insensitive, so a temp path "D:\A\x.max" matches a target
            // row stored as "d:\a\X.MAX".
            var existingFileIds = GetMainDatabaseFileIds(targetDb.Service,
                scoped.Select(f => f.Path).ToList());
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] {targetDb} ← GetMainDatabaseFileIds matched={existingFileIds.Count} ms={swt.ElapsedMilliseconds}");

            var existingFiles = new List<TempFileInfo>();
            var newFiles = new List<TempFileInfo>();

            foreach (var file in scoped)
            {
                // A path already present in the target takes the update path below. A new path is
                // inserted, so the target ends up with at most one row per path from this sync.
                if (existingFileIds.TryGetValue(file.Path, out long existingId))
                {
                    file.MainDbId = existingId;
                    existingFiles.Add(file);
                }
                else
                {
                    newFiles.Add(file);
                }
            }

            int totalSynced = 0;

            // Handle new entries
            if (newFiles.Count > 0)
            {
                Prinotix.Proxy.Logging.Instance.Info($"[DB] Inserting {newFiles.Count} new files into {targetDb}");
                SetSyncStage($"{targetDb}:BatchInsertFileData(new={newFiles.Count})");
                // Returns one target id for each inserted row, read back by path after each batch.
                List<long> insertedIds = BatchInsertFileData(targetDb.Service, newFiles);

                // Ids are paired with newFiles by position. Every later copy step depends on
                // MainDbId being set here.
                for (int i = 0; i < newFiles.Count; i++)
                    newFiles[i].MainDbId = insertedIds[i];

                SetSyncStage($"{targetDb}:BatchCopyFileRecords(new)");
                // Copies the file's link rows, with directory ids and keyword ids remapped to this
                // target.
                BatchCopyFileRecords(
                    targetDb: targetDb,
                    files: newFiles, primary: primary);
                SetSyncStage($"{targetDb}:BatchCopyImageColors(new)");
                BatchCopyImageColors(targetDb, newFiles);
                SetSyncStage($"{targetDb}:BatchCopyEmbedding(new)");
                BatchCopyEmbedding(targetDb, newFiles);

                totalSynced += newFiles.Count;
                Prinotix.Proxy.Logging.Instance.Info($"[Sync] WROTE-new target={targetDb} count={newFiles.Count} ms={swt.ElapsedMilliseconds}");
            }

            // The existing-files branch is timed on its own, so its log line shows only the time
            // spent on updates.
            long tExisting = swt.ElapsedMilliseconds;
            // Handle duplicates
            if (existingFiles.Count > 0)
            {
                Prinotix.Proxy.Logging.Instance.Info($"[DB] Updating {existingFiles.Count} existing files in {targetDb}");
                SetSyncStage($"{targetDb}:BatchUpdateFileDataAiFields(exist={existingFiles.Count})");
                // For existing rows the order is: update the AI fields and scene meta, delete the
                // old AI links and colors, then copy the new ones. Copying without the delete
                // would add the new links next to the old ones.
                BatchUpdateFileDataAiFields(targetDb.Service, existingFiles);
                SetSyncStage($"{targetDb}:BatchSyncFileMeta");
                BatchSyncFileMeta(targetDb.Service, existingFiles);
                SetSyncStage($"{targetDb}:BatchDeleteAiClassificationsOnly");
                BatchDeleteAiClassificationsOnly(targetDb.Service, existingFiles);
                SetSyncStage($"{targetDb}:BatchCopyFileRecords(existing)");
                BatchCopyFileRecords(
                    targetDb: targetDb,
                    files: existingFiles, primary: primary);
                SetSyncStage($"{targetDb}:BatchCopyImageColors(existing)");
                BatchCopyImageColors(targetDb, existingFiles);
                SetSyncStage($"{targetDb}:BatchCopyEmbedding(existing)");
                BatchCopyEmbedding(targetDb, existingFiles);

                totalSynced += existingFiles.Count;
                Prinotix.Proxy.Logging.Instance.Info($"[Sync] WROTE-existing target={targetDb} count={existingFiles.Count} ms={swt.ElapsedMilliseconds - tExisting}");
            }

            Prinotix.Proxy.Logging.Instance.Info($"[Sync] WROTE target={targetDb} new={newFiles.Count} existing={existingFiles.Count} synced={totalSynced} totalMs={swt.ElapsedMilliseconds}");

            return totalSynced;
        }

        /// <summary>
        /// Root directories registered in the target DB: Item1 is the normalized path
        /// with a trailing separator, Item2 the directory's category.
        /// </summary>
        private static List<(string PathWithSep, int Category)> GetRegisteredDirectoryRoots(DbService db)
        {
            // A failed read throws instead of returning an empty list. An empty list would put
            // every file outside the roots and silently skip the whole target. The throw instead
            // counts the target as failed in SyncToMainDatabaseCore.
            var roots = new List<(string, int)>();

            string query = $@"
                SELECT {Tables.directorydata}.{Column.Path}, {Tables.directory}.{Column.Category}
                FROM {Tables.directory}
                INNER JOIN {Tables.directorydata} ON {Tables.directory}.{Column.DirectoryDataId} = {Tables.directorydata}.{Column.ID}
                WHERE {Tables.directory}.{Column.DirectoryType} = {(int)DirectoryType.Directory}";
            using (var dt = db.DbConnector.GetTable(query))
            {
                if (dt == null || db.DbConnector.LastError != null)
                {
                    throw new InvalidOperationException(
                        "Failed to read registered directories from target DB: " +
                        (db.DbConnector.LastError?.Message ?? "GetTable returned null"),
                        db.DbConnector.LastError);
                }

                foreach (DataRow row in dt.Rows)
                {
                    string rootPath = row.Field<string>(Column.Path);
                    if (string.IsNullOrWhiteSpace(rootPath))
                        continue;
                    // A missing category becomes 0. In IsUnderAnyRoot a root with category 0
                    // accepts only files that have no category.
                    int cat = (int)(row.FieldConvert<long>(Column.Category) ?? 0L);
                    // Slashes become backslashes and exactly one trailing separator is kept:
                    // "D:/Assets/" and "D:\Assets" both become "D:\Assets\". The separator keeps
                    // "D:\Assets2\x.max" from matching root "D:\Assets".
                    roots.Add((rootPath.Replace('/', '\\').TrimEnd('\\') + "\\", cat));
                }
            }

            return roots;
        }

        /// <summary>
        /// A file with category 0 may match any root. Otherwise only roots with the same category
        /// count. For example, a file "d:/assets/chairs/a.max" with category 3 passes root
        /// ("D:\Assets\", 3) but not ("D:\Assets\", 1). A file without a path never matches.
        /// </summary>
        private static bool IsUnderAnyRoot(TempFileInfo file,
            List<(string PathWithSep, int Category)> roots)
        {
            if (string.IsNullOrEmpty(file.Path)) return false;

            // Only the file path is normalized here. The roots were already normalized when
            // GetRegisteredDirectoryRoots read them.
            string normalized = file.Path.Replace('/', '\\');

            foreach (var (root, cat) in roots)
            {
                // A file with a category only matches roots of the same category.
                if (file.Category != 0 && cat != file.Category) continue;

                if (normalized.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Makes sure each distinct preview path has a filedata row in the target, inserting rows
        /// that hold only the path. It then stores the target's id for that row in each file's
        /// AIPreviewID. A file that is its own preview, or has none, is left alone.
        /// </summary>
        private void SyncPreviewFiles(DbService targetDb, List<TempFileInfo> tempFiles)
        {
            // Get all unique preview paths that are different from their main files
            var previewPaths = tempFiles
                .Where(f => !String.IsNullOrEmpty(f.PreviewPath) &&
                            !String.Equals(f.Path, f.PreviewPath, StringComparison.OrdinalIgnoreCase))
                .Select(f => f.PreviewPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (previewPaths.Count == 0)
            {
                Prinotix.Proxy.Logging.Instance.Debug("No preview files to sync");
                return;
            }

            Prinotix.Proxy.Logging.Instance.Info($"Syncing {previewPaths.Count} unique preview files");

            // Check which preview paths already exist in the target DB
            var existingPreviewIds = GetMainDatabaseFileIds(targetDb, previewPaths);

            // Insert preview files that don't exist
            var previewsToInsert = previewPaths.Where(p => !existingPreviewIds.ContainsKey(p)).ToList();

            if (previewsToInsert.Count > 0)
            {
                Prinotix.Proxy.Logging.Instance.Info($"Inserting {previewsToInsert.Count} new preview files into target DB");

                // All missing previews go into one multi-row INSERT, with one bound parameter per
                // path.
                var parameters = new List<DbParameter>();
                var valueParts = new List<string>();

                for (int i = 0; i < previewsToInsert.Count; i++)
                {
                    string paramName = $"@prevPath{i}";
                    parameters.Add(targetDb.DbConnector.GetDbParameter(paramName, previewsToInsert[i]));
                    valueParts.Add($"({paramName})");
                }

                string insertSql = $"INSERT INTO {Tables.filedata} ({Column.Path}) VALUES {string.Join(", ", valueParts)}";

                targetDb.DbConnector.UpdateTable(insertSql, parameters, false);

                // Re-fetch IDs after insertion
                existingPreviewIds = GetMainDatabaseFileIds(targetDb, previewPaths);
            }

            // Update temp file records with their AIPreviewID
            foreach (var file in tempFiles)
            {
                if (!String.IsNullOrEmpty(file.PreviewPath) &&
                    !String.Equals(file.Path, file.PreviewPath, StringComparison.OrdinalIgnoreCase))
                {
                    if (existingPreviewIds.TryGetValue(file.PreviewPath, out long previewId))
                    {
                        file.AIPreviewID = previewId;
                    }
                    else
                    {
                        // AIPreviewID stays null for this file. The insert or update that follows
                        // then writes NULL as its preview link.
                        Prinotix.Proxy.Logging.Instance.Warn($"Preview not found in target DB after sync: {file.PreviewPath}");
                    }
                }
            }
        }

        /// <summary>
        /// Copies FileVersion, FileRenderer and FileModified from temp rows into the matching
        /// target rows, one parameterized UPDATE per file. Temp rows with FileVersion 0 are not
        /// selected, so a target value is never replaced by an unparsed one.
        /// </summary>
        private void BatchSyncFileMeta(DbService targetDb, List<TempFileInfo> existingFiles)
        {
            if (existingFiles.Count == 0) return;

            // Grouping by TempDbId before ToDictionary keeps a repeated id from throwing a
            // duplicate-key exception. The first entry wins.
            var targetIdByTempId = existingFiles
                .GroupBy(f => f.TempDbId)
                .ToDictionary(g => g.Key, g => g.First().MainDbId);

            // The ids are longs, so the inlined IN list contains only digits and commas.
            string tempIds = string.Join(",", existingFiles.Select(f => f.TempDbId));
            string metaQueryStr =
                $"SELECT {Column.ID}, {Column.FileVersion}, {Column.FileRenderer}, {Column.FileModified} " +
                $"FROM {Tables.filedata} WHERE {Column.ID} IN ({tempIds}) AND {Column.FileVersion} != 0";

            using (var dt = Service.DbConnector.GetTable(metaQueryStr))
            {
                if (dt == null || dt.Rows.Count == 0) return;
                foreach (DataRow row in dt.Rows)
                {
                    long tempFileId = row.Field<long>(Column.ID);
                    // A temp row whose id is not in this batch's map is skipped.
                    if (!targetIdByTempId.TryGetValue(tempFileId, out long mainFileId)) continue;

                    long version = row.FieldConvert<long>(Column.FileVersion) ?? 0L;
                    long modified = row.FieldConvert<long>(Column.FileModified) ?? 0L;
                    // A NULL renderer is written as an empty string, so the target never gets NULL
                    // in FileRenderer from this path.
                    string renderer = row.IsNull("FileRenderer") ? string.Empty : row.Field<string>(Column.FileRenderer);

                    string updateSql = $"UPDATE {Tables.filedata} SET " +
                        $"{Column.FileVersion}=@v, {Column.FileRenderer}=@r, {Column.FileModified}=@m " +
                        $"WHERE {Column.ID}={mainFileId}";

                    var parameters = new List<DbParameter>
                    {
                        targetDb.DbConnector.GetDbParameter("@v", version),
                        targetDb.DbConnector.GetDbParameter("@r", renderer),
                        targetDb.DbConnector.GetDbParameter("@m", modified)
                    };

                    targetDb.DbConnector.UpdateTable(updateSql, parameters, false);
                }
            }
        }

        /// <summary>
        /// Copies AI category and preview id from temp rows into existing target rows. Category is
        /// merged instead of overwritten.
        /// </summary>
        private void BatchUpdateFileDataAiFields(DbService targetDb, List<TempFileInfo> existingFiles)
        {
            // The temp store supplies HasClassification, Category and the preview link. The
            // target's AIPreviewID is taken from the scoped records instead of the temp column,
            // because temp preview ids mean nothing in the target.
            if (existingFiles.Count == 0) return;

            var tempFileIds = string.Join(",", existingFiles.Select(f => f.TempDbId));

            string selectTempQuery = $@"
                            SELECT {Column.ID}, {Column.Path}, {Column.HasClassification},
                            {Column.AIPreviewID}, {Column.Category}
                            FROM {Tables.filedata}
                            WHERE {Column.ID} IN ({tempFileIds})";

            using (var tempDataTable = Service.DbConnector.GetTable(selectTempQuery))
            {
                // An empty result leaves the target rows untouched.
                if (tempDataTable.Rows.Count == 0) return;

                // temp ID → main ID
                var tempToMainIdMap = existingFiles
                    .GroupBy(f => f.TempDbId)
                    .ToDictionary(g => g.Key, g => g.First().MainDbId);

                // temp ID → preview ID in the target
                var previewIdMap = existingFiles
                    .GroupBy(f => f.TempDbId)
                    .ToDictionary(g => g.Key, g => g.First().AIPreviewID);

                // MySQL targets receive one UPDATE per batch with a CASE per column keyed on ID.
                // SQLite targets receive one UPDATE per row, sent as one list.
                if (targetDb is MySqlService)
                {
                    // MySQL: one CASE-based UPDATE per batch of rows.
                    var rows = tempDataTable.Rows.Cast<DataRow>().ToList();
                    for (int offset = 0; offset < rows.Count; offset += UPDATE_BATCH_SIZE)
                    {
                        var batch = rows.GetRange(offset, Math.Min(UPDATE_BATCH_SIZE, rows.Count - offset));
                        var aiCategoryValues = new List<string>();
                        var aiPreviewValues = new List<string>();
                        var itemCategoryValues = new List<string>();
                        var validMainIds = new List<long>();

                        foreach (DataRow row in batch)
                        {
                            long tempFileId = row.Field<long>(Column.ID);
                            // Rows that are not in this batch's id map are left out of the CASE
                            // lists and the IN list.
                            if (!tempToMainIdMap.TryGetValue(tempFileId, out long mainFileId))
                            {
                                continue;
                            }

                            long aiModelCategory = row.Field<long>(Column.HasClassification);
                            previewIdMap.TryGetValue(tempFileId, out long? aiPreviewId);
                            int itemCat = (int)row.Field<long>(Column.Category);

                            validMainIds.Add(mainFileId);
                            aiCategoryValues.Add($"WHEN {mainFileId} THEN {aiModelCategory}");
                            // A missing preview writes NULL, which clears any preview link the
                            // target row had.
                            aiPreviewValues.Add(aiPreviewId.HasValue
                                ? $"WHEN {mainFileId} THEN {aiPreviewId.Value}"
                                : $"WHEN {mainFileId} THEN NULL");
                            // Category 2 always wins; other categories only fill an empty one.
                            string catSql = itemCat == 2
                                ? $"WHEN {mainFileId} THEN {itemCat}"
                                : $"WHEN {mainFileId} THEN IF({Column.Category} = 0, {itemCat}, {Column.Category})";
                            // For example, a target row with Category 0 and an incoming category
                            // of 5 becomes 5. A target row that already has 3 keeps 3 unless the
                            // incoming value is 2.
                            itemCategoryValues.Add(catSql);
                        }

                        // When no row of this batch mapped to a target id, no statement is sent,
                        // which avoids an empty CASE.
                        if (validMainIds.Count == 0)
                        {
                            continue;
                        }

                        string caseColumn = Column.ID.ToString();
                        string idList = string.Join(",", validMainIds);
                        string updateQuery = $@"
                                UPDATE {Tables.filedata}
                                SET {Column.HasClassification} = CASE {caseColumn} {string.Join(" ", aiCategoryValues)} END,
                                    {Column.AIPreviewID} = CASE {caseColumn} {string.Join(" ", aiPreviewValues)} END,
                                    {Column.Category} = CASE {caseColumn} {string.Join(" ", itemCategoryValues)} END
                                WHERE {Column.ID} IN ({idList})";

                        targetDb.DbConnector.UpdateTable(updateQuery, null, false);
                    }
                }
                else
                {
                    // SQLite: one UPDATE per row, run together in one transaction
                    var updateQueries = new List<string>();

                    foreach (DataRow row in tempDataTable.Rows)
                    {
                        long tempFileId = row.Field<long>(Column.ID);
                        // Looked up directly with the indexer, because the query above selected
                        // only ids taken from existingFiles.
                        long mainFileId = tempToMainIdMap[tempFileId];
                        long aiModelCategory = row.Field<long>(Column.HasClassification);
                        previewIdMap.TryGetValue(tempFileId, out long? aiPreviewId);
                        int itemCat = (int)row.Field<long>(Column.Category);

                        // A missing preview id is written as the SQL literal NULL.
                        string previewIdValue = aiPreviewId.HasValue ? aiPreviewId.Value.ToString() : "NULL";
                        // Category 2 always wins; other categories only fill an empty one.
                        string catUpdate;
                        if (itemCat == 2)
                        {
                            catUpdate = $"{Column.Category} = {itemCat}";
                        }
                        else
                        {
                            catUpdate = $"{Column.Category} = CASE WHEN {Column.Category} = 0 THEN {itemCat} ELSE {Column.Category} END";
                        }

                        string query = $@"
                    UPDATE {Tables.filedata}
                    SET {Column.HasClassification} = {aiModelCategory},
                        {Column.AIPreviewID} = {previewIdValue},
                        {catUpdate}
                    WHERE {Column.ID} = {mainFileId}";

                        updateQueries.Add(query);
                    }

                    targetDb.DbConnector.UpdateTable(updateQueries, null, true);
                }
            }
        }
        /// <summary>
        /// Reads embedding blobs of these files from the temp store and upserts them into the
        /// target under the target's filedata ids, in flushes of 500 rows. Afterwards the target's
        /// embedding caches are patched with the same rows. Rows without an id mapping or with an
        /// empty blob are skipped.
        /// </summary>
        private void BatchCopyEmbedding(DatabaseTarget target, List<TempFileInfo> files)
        {
            if (files.Count == 0) return;
            var targetDb = target.Service;

            var targetIdByTempId = files
                .GroupBy(f => f.TempDbId)
                .ToDictionary(g => g.Key, g => g.First().MainDbId);

            var tempIds = string.Join(",", files.Select(f => f.TempDbId));
            string selectTempQuery = $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} IN ({tempIds})";

            // Decided once, because both the upsert syntax and the cache patched afterwards depend
            // on it.
            bool targetIsMySql = targetDb is MySqlService;

            // Written rows, used afterwards to patch the embedding caches incrementally.
            var embeddedRows = new List<(long, byte[])>(files.Count);

            using (var tempData = Service.DbConnector.GetTable(selectTempQuery))
            {
                if (tempData == null || tempData.Rows.Count == 0) return;

                var valueParts = new List<string>(500);
                var parameters = new List<DbParameter>(500);

                // Writes the queued rows and clears both lists. Parameter names then start again
                // at @emb0 in the next statement.
                void FlushEmbeddings()
                {
                    if (valueParts.Count == 0) return;

                    // On MySQL the row alias "new" refers to the incoming values, so an existing
                    // key gets the new blob. INSERT OR REPLACE on SQLite replaces the old row.
                    string sql = targetIsMySql
                        ? $"INSERT INTO {Tables.filedata_embedding} ({Column.FileDataId}, {Column.Embedding}) VALUES {string.Join(", ", valueParts)} " +
                          $"AS new ON DUPLICATE KEY UPDATE {Column.Embedding} = new.{Column.Embedding}"
                        : $"INSERT OR REPLACE INTO {Tables.filedata_embedding} ({Column.FileDataId}, {Column.Embedding}) VALUES {string.Join(", ", valueParts)}";

                    targetDb.DbConnector.UpdateTable(sql, parameters, false);
                    valueParts.Clear();
                    parameters.Clear();
                }

                foreach (DataRow row in tempData.Rows)
                {
                    long tempFileDataId = row.Field<long>(Column.FileDataId);
                    if (!targetIdByTempId.TryGetValue(tempFileDataId, out long mainFileDataId)) continue;
                    if (row.IsNull("Embedding")) continue;

                    byte[] embeddingBytes = row.Field<byte[]>(Column.Embedding);
                    if (embeddingBytes == null || embeddingBytes.Length == 0) continue;

                    // The name is taken from the queue size, so it is unique inside one flush.
                    string paramName = $"@emb{valueParts.Count}";
                    valueParts.Add($"({mainFileDataId}, {paramName})");
                    parameters.Add(targetDb.DbConnector.GetDbParameter(paramName, embeddingBytes));
                    embeddedRows.Add((mainFileDataId, embeddingBytes));

                    // For example, 1200 usable rows are written as 500 and 500 here, and the last
                    // 200 by the call after the loop.
                    if (valueParts.Count >= 500) FlushEmbeddings();
                }

                FlushEmbeddings();
            }

            // MySQL targets: patch existing embedding mirror files; SQLite targets: patch the binary cache.
            if (embeddedRows.Count == 0) return;
            if (targetIsMySql)
            {
                // Only mirror files that already exist are patched. Missing ones are left to the
                // rebuild in CheckEmbeddingMirrors.
                foreach (var mirrorPath in PluginDatabaseDiscovery.ResolveEmbeddingMirrorPaths(target.Discovery))
                {
                    if (File.Exists(mirrorPath))
                    {
                        targetDb.WriteIncrementalEmbeddings(mirrorPath, embeddedRows);
                        MaybeOptimizeEmbeddingMirror(targetDb, mirrorPath, embeddedRows.Count);
                    }
                }
            }
            else if (targetDb.DbConnector is SQLiteConnector sqlite)
            {
                // The binary cache is addressed by the SQLite file path of the target.
                targetDb.UpdateBinaryCacheIncremental(sqlite.DatabasePath, embeddedRows);
            }
        }

        // Per-mirror row counter; incremental rows accumulate until they pass the threshold.
        static readonly Dictionary<string, long> _mirrorRowsSinceOptimize =
            new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        // Optimizes a mirror once enough incremental rows have been written to it.
        private static void MaybeOptimizeEmbeddingMirror(
            DbService targetDb, string mirrorPath, int rowsJustWritten)
        {
            // The counter is static, so all Database instances share it, and it is read and
            // updated under its own lock. For example, a stored 9500 plus 400 new rows stores 9900
            // and returns, while 9500 plus 600 reaches 10100 and optimizes.
            long total;
            lock (_mirrorRowsSinceOptimize)
            {
                _mirrorRowsSinceOptimize.TryGetValue(mirrorPath, out long prev);
                total = prev + rowsJustWritten;
                if (total < MirrorOptimizeAfterRows)
                {
                    _mirrorRowsSinceOptimize[mirrorPath] = total;
                    return;
                }
                // The counter is reset before optimizing, so a failed optimize still waits for
                // another 10000 rows before trying again.
                _mirrorRowsSinceOptimize[mirrorPath] = 0;
            }
            // Optimizing happens outside the lock, so a slow optimize of one mirror does not block
            // counting for others.
            try
            {
                if (targetDb.OptimizeEmbeddingMirror(mirrorPath))
                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[EmbeddingMirror] optimized after {total} incremental rows: {mirrorPath}");
            }
            catch (Exception e)
            {
                Prinotix.Proxy.Logging.Instance.Warn(
                    "[EmbeddingMirror] optimize failed for " + mirrorPath + ": " + e.Message);
            }
        }

        /// <summary>
        /// For each group of up to 500 target ids it sends two deletes in one call: links with
        /// Score &gt; 0 whose parent directory has one of the listed AI types, and every
        /// imageColors row of those files. Links with Score 0 or less and links under other
        /// directory types stay. A failed group throws, which counts the whole target as failed.
        /// </summary>
        private void BatchDeleteAiClassificationsOnly(DbService targetDb, List<TempFileInfo> existingFiles)
        {
            if (existingFiles.Count == 0) return;

            // Delete only old AI links of existing files (AI directory types); user links stay.
            int[] aiParentIds = { 7, 8, 11, 10 };
            string aiParentList = string.Join(",", aiParentIds);
            // Distinct, so a target id that appears twice is deleted only once.
            var mainFileAssignmentIds = existingFiles.Select(f => f.MainDbId).Distinct().ToList();

            var swDel = System.Diagnostics.Stopwatch.StartNew();
            int totalDeleted = 0;
            for (int offset = 0; offset < mainFileAssignmentIds.Count; offset += 500)
            {
                var idBatch = mainFileAssignmentIds.GetRange(offset, Math.Min(500, mainFileAssignmentIds.Count - offset));
                string idBatchStr = string.Join(",", idBatch);
                string deleteQueryToRun;
                if (targetDb is MySqlService)
                {
                    // Join-based DELETE driven by the id list.
                    string idSource = string.Join(" UNION ALL ",
                        idBatch.Select((id, index) => index == 0 ? $"SELECT {id} AS {Column.FileDataId}" : $"SELECT {id}"));
                    deleteQueryToRun = $@"DELETE f
                       FROM ({idSource}) AS sync_ids
                       STRAIGHT_JOIN {Tables.file} AS f
                           ON f.{Column.FileDataId} = sync_ids.{Column.FileDataId}
                       STRAIGHT_JOIN {Tables.directory} AS d
                           ON d.{Column.ID} = f.{Column.ParentId}
                          AND d.{Column.DirectoryType} IN ({aiParentList})
                       WHERE f.{Column.Score} > 0";
                }
                else
                {
                    deleteQueryToRun = $@"DELETE FROM {Tables.file}
                       WHERE {Column.FileDataId} IN ({idBatchStr})
                       AND {Column.Score} > 0
                       AND {Column.ParentId} IN (
                           SELECT {Column.ID} FROM {Tables.directory}
                           WHERE {Column.DirectoryType} IN ({aiParentList})
                       )";
                }

                // The link delete and the color delete go into one UpdateTable call. Each group
                // therefore succeeds or throws as one unit for the check below.
                var queriesToRun = new List<string>
                {
                    deleteQueryToRun,
                    $"DELETE FROM {Tables.imageColors} WHERE {Column.FileDataId} IN ({idBatchStr})"
                };

                var deleteResult = targetDb.DbConnector.UpdateTable(
                    queriesToRun,
                    new List<DbParameter>(),
                    true);

                if (!deleteResult.IsSuccess)
                {
                    // The batch number in the message is offset / 500 + 1, so offset 1000 reports
                    // batch 3.
                    throw targetDb.DbConnector.LastError ?? new Exception($"Failed to delete AI classifications for batch {offset / 500 + 1}");
                }
                totalDeleted += deleteResult.AffectedRows;
            }
            // The log is written only when the whole delete took over 10 s.
            if (swDel.ElapsedMilliseconds > 10_000)
            {
                Prinotix.Proxy.Logging.Instance.Warn(
                    "[Sync] BatchDeleteAiClassificationsOnly slow target=" + targetDb.GetType().Name + " " +
                    $"ids={mainFileAssignmentIds.Count} affected={totalDeleted} ms={swDel.ElapsedMilliseconds}");
            }
        }

        /// <summary>
        /// Reads at most SYNC_CHUNK_SIZE (2000) temp files with their preview path. Larger backlogs
        /// are drained over several passes; a file that is another file's preview is taken only
        /// after the files that name it, so its row still gives their preview path.
        /// </summary>
        private List<TempFileInfo> GetTempDatabaseFiles()
        {
            // Files whose id is some row's AIPreviewID sort last (the IN test gives 0 or 1), then
            // rows sort by id. For example, with 3000 temp rows where id 5 is the preview of id
            // 2500, the first pass takes 2000 of the other rows. The second pass takes the rest,
            // including 2500, with id 5 at the end.
            var tempFiles = new List<TempFileInfo>();

            string getQuery = $@"
                            SELECT
                                {Tables.filedata}.{Column.ID} as {Column.FileDataId},
                                {Tables.filedata}.{Column.Path},
                                {Tables.filedata}.{Column.Category},
                                preview.{Column.Path} as PreviewPath
                            FROM {Tables.filedata}
                            LEFT JOIN {Tables.filedata} preview ON {Tables.filedata}.{Column.AIPreviewID} = preview.{Column.ID}
                            WHERE {Tables.filedata}.{Column.ID} IN (
                                SELECT {Column.ID} FROM {Tables.filedata}
                                ORDER BY {Column.ID} IN (SELECT {Column.AIPreviewID} FROM {Tables.filedata} WHERE {Column.AIPreviewID} IS NOT NULL), {Column.ID}
                                LIMIT {SYNC_CHUNK_SIZE})";

            // The self LEFT JOIN yields a null PreviewPath for files without a preview link, or
            // whose preview row is gone.
            using (var tempDataTable = Service.DbConnector.GetTable(getQuery))
            {
                foreach (DataRow row in tempDataTable.Rows)
                {
                    tempFiles.Add(new TempFileInfo
                    {
                        TempDbId = row.Field<long>(Column.FileDataId),
                        Path = row.Field<string>(Column.Path),
                        Category = (int)(row.FieldConvert<long>(Column.Category) ?? 0L),
                        PreviewPath = row[nameof(TempFileInfo.PreviewPath)] as string
                    });
                }
            }

            return tempFiles;
        }

        private Dictionary<string, long> GetMainDatabaseFileIds(DbService targetDb, List<string> paths)
        {
            var fileIdMap = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

            if (paths.Count == 0)
                return fileIdMap;

            const int BATCH_SIZE = 500;

            for (int offset = 0; offset < paths.Count; offset += BATCH_SIZE)
            {
                var batch = paths.GetRange(offset, Math.Min(BATCH_SIZE, paths.Count - offset));
                var parameters = new List<DbParameter>();
                var paramNames = new List<string>();

                for (int i = 0; i < batch.Count; i++)
                {
                    string paramName = $"@path{i}";
                    paramNames.Add(paramName);
                    parameters.Add(targetDb.DbConnector.GetDbParameter(paramName, batch[i]));
                }

                string query = $"SELECT {Column.ID}, {Column.Path} FROM {Tables.filedata} WHERE {Column.Path} IN ({string.Join(",", paramNames)})";

                using (var dataTable = targetDb.DbConnector.GetTable(query, parameters))
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        long mediaFileId = row.Field<long>(Column.ID);
                        string databasePath = row.Field<string>(Column.Path);
                        fileIdMap[databasePath] = mediaFileId;
                    }
                }
            }

            return fileIdMap;
        }

        /// <summary>
        /// Copies whole temp filedata rows into the target, leaving out ID and FileName, and puts
        /// the target's preview id in AIPreviewID. It then reads the new ids back by path for each
        /// batch. Ids come back in temp ID order. A path that cannot be read back throws, which
        /// counts the target as failed.
        /// </summary>
        private List<long> BatchInsertFileData(DbService targetDb, List<TempFileInfo> newFiles)
        {
            var insertedIds = new List<long>();

            if (newFiles.Count == 0)
                return insertedIds;

            var tempFileIds = string.Join(",", newFiles.Select(f => f.TempDbId));

            // SELECT * makes the column list follow the temp schema, so the target's filedata must
            // have the same column names.
            string selectAllQuery = $"SELECT * FROM {Tables.filedata} WHERE {Column.ID} IN ({tempFileIds}) ORDER BY {Column.ID}";

            using (var tempDataTable = Service.DbConnector.GetTable(selectAllQuery))
            {
                if (tempDataTable.Rows.Count == 0)
                    return insertedIds;

                var columnNames = new List<string>();

                foreach (DataColumn column in tempDataTable.Columns)
                {
                    // Skip the 'id' column – let the database generate a new one
                    string lowerCol = column.ColumnName.ToLowerInvariant();
                    // ID and FileName are left out of the column list, so neither value is copied.
                    if (lowerCol.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                        lowerCol.Equals("FileName", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    columnNames.Add(column.ColumnName);
                }

                // Rows per statement are limited by the SQLite variable limit.
                int BATCH_SIZE = Math.Max(1, SQLiteVariablesLimits / columnNames.Count);

                var allRows = tempDataTable.Rows.Cast<DataRow>().ToList();
                var tempFileIdToPreviewIdMap = newFiles
                    .GroupBy(f => f.TempDbId)
                    .ToDictionary(g => g.Key, g => g.First().AIPreviewID);

                for (int offset = 0; offset < allRows.Count; offset += BATCH_SIZE)
                {
                    var rowsBatch = allRows.GetRange(offset, Math.Min(BATCH_SIZE, allRows.Count - offset));
                    // Collect data for this batch
                    var valueParts = new List<string>();
                    var tempPaths = new List<string>();
                    var parameters = new List<DbParameter>();

                    int paramIndex = 0;
                    foreach (var row in rowsBatch)
                    {
                        var rowValueParts = new List<string>();

                        // Paths are collected per batch to read the new ids back after the INSERT.
                        tempPaths.Add(row.Field<string>(Column.Path));

                        foreach (string colName in columnNames)
                        {
                            // The counter runs across the whole batch, so names are unique in one
                            // statement. It starts again at @p0 for the next batch.
                            string paramName = $"@p{paramIndex++}";
                            rowValueParts.Add(paramName);
                            object value;
                            if (colName.Equals("AIPreviewID", StringComparison.OrdinalIgnoreCase))
                            {
                                // Use the preview ID of the target DB
                                long tempFileDataId = row.Field<long>(Column.ID);
                                // The map comes from SyncPreviewFiles. A file without a resolved
                                // preview writes NULL instead of its temp preview id.
                                if (tempFileIdToPreviewIdMap.TryGetValue(tempFileDataId, out long? previewTempId) && previewTempId.HasValue)
                                {
                                    value = previewTempId.Value;
                                }
                                else
                                {
                                    value = DBNull.Value;
                                }
                            }
                            else
                            {
                                value = row[colName];
                            }
                            // DBNull is passed as a null parameter value.
                            parameters.Add(targetDb.DbConnector.GetDbParameter(paramName, value == DBNull.Value ? null : value));
                        }

                        valueParts.Add($"({string.Join(", ", rowValueParts)})");
                    }

                    string sql = $"INSERT INTO {Tables.filedata} ({string.Join(", ", columnNames)}) VALUES {string.Join(", ", valueParts)}";
                    targetDb.DbConnector.UpdateTable(sql, parameters, false);

                    // Retrieve inserted IDs for the entire batch at once
                    var pathParamNames = new List<string>();
                    var pathParameters = new List<DbParameter>();

                    for (int i = 0; i < tempPaths.Count; i++)
                    {
                        string paramName = $"@path{i}";
                        pathParamNames.Add(paramName);
                        pathParameters.Add(targetDb.DbConnector.GetDbParameter(paramName, tempPaths[i]));
                    }

                    // Selects by path rather than relying on insertion order, so ids are found
                    // even if the target returns rows in another order.
                    string getIdsQuery = $"SELECT {Column.ID}, {Column.Path} FROM {Tables.filedata} WHERE {Column.Path} IN ({string.Join(",", pathParamNames)})";

                    using (var idTable = targetDb.DbConnector.GetTable(getIdsQuery, pathParameters))
                    {
                        var pathToIdMap = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
                        foreach (DataRow idRow in idTable.Rows)
                        {
                            long mediaFileId = idRow.Field<long>(Column.ID);
                            string path = idRow.Field<string>(Column.Path);
                            pathToIdMap[path] = mediaFileId;
                        }

                        // Keep the order of this batch
                        foreach (var pathField in tempPaths)
                        {
                            // Ids are appended in the order the batch was built, not in the order
                            // the SELECT returned them.
                            if (pathToIdMap.TryGetValue(pathField, out long targetId))
                            {
                                insertedIds.Add(targetId);
                            }
                            else
                            {
                                throw new Exception($"Failed to get inserted ID for path: {pathField}");
                            }
                        }
                    }
                }
            }

            return insertedIds;
        }

        // ID mappings per target, cached between batches; dropped on primary switch / cache reset.
        private readonly Dictionary<DatabaseTarget, Dictionary<long, long>> _parentIdMapCache =
            new Dictionary<DatabaseTarget, Dictionary<long, long>>();
        /// <summary>
        /// Same lifetime as the parent map: the keyword map is built once per target and primary,
        /// and cleared by InvalidateSyncIdMapCaches.
        /// </summary>
        private readonly Dictionary<DatabaseTarget, Dictionary<long, long>> _keywordIdMapCache =
            new Dictionary<DatabaseTarget, Dictionary<long, long>>();
        /// <summary>
        /// The primary service the cached maps were built for. It is compared by reference in
        /// EnsureSyncIdMapCachesFor.
        /// </summary>
        private DbService _syncIdMapCacheBuiltFor;

        /// <summary>
        /// Called when the primary changes, after SetDatabases, after a scan cache reset and after
        /// failed AI categories are removed. It logs only when something was cached.
        /// </summary>
        internal void InvalidateSyncIdMapCaches(string reason)
        {
            if (_parentIdMapCache.Count > 0 || _keywordIdMapCache.Count > 0)
                Prinotix.Proxy.Logging.Instance.Info($"[Sync] Invalidating parentIdMap/keywordIdMap caches: {reason}");
            _parentIdMapCache.Clear();
            _keywordIdMapCache.Clear();
            _syncIdMapCacheBuiltFor = null;
        }

        // Number of unmapped ParentIds in one batch that triggers a scan cache reset.
        private const int PARENT_ID_MISS_THRESHOLD = 10;

        /// <summary>
        /// Copies the temp link rows of these files into the target's file table. ParentId and
        /// KeywordId are translated through the cached maps, and rows whose parent has no mapping
        /// are dropped.
        /// </summary>
        private void BatchCopyFileRecords(
            DatabaseTarget targetDb,
            List<TempFileInfo> files, DbService primary)
        {
            var parentIdMap = GetOrBuildParentIdMap(targetDb, primary);
            var keywordIdMap = GetOrBuildKeywordIdMap(targetDb, primary);

            // Too many ParentIds without a target directory: reset the scan cache on the next cycle.
            int missesNow = CountMissedTempParentIds(files, parentIdMap);
            if (missesNow >= PARENT_ID_MISS_THRESHOLD)
            {
                Prinotix.Proxy.Logging.Instance.Warn(
                    $"[Sync] {missesNow} ParentId mismatches for {targetDb} (threshold={PARENT_ID_MISS_THRESHOLD}) — will reset scan cache on next cycle");
                NeedsCacheReset = true;
            }

            BatchCopyTableData(
                targetDb, files, Tables.file,
                useReplace: false, parentIdMap, keywordIdMap);
        }

        /// <summary>
        /// Cached maps are reused only while they were built for the current primary.
        /// </summary>
        private void EnsureSyncIdMapCachesFor(DbService primary)
        {
            // After an invalidation the field is null. The first call then only records the
            // primary.
            if (_syncIdMapCacheBuiltFor != null && !ReferenceEquals(_syncIdMapCacheBuiltFor, primary))
                InvalidateSyncIdMapCaches("primary changed");
            _syncIdMapCacheBuiltFor = primary;
        }

        /// <summary>
        /// Built on first use for each target and kept between passes. Directories added after that
        /// stay unmapped until an invalidation clears the cache. The miss count in
        /// BatchCopyFileRecords can force one through ResetScanCache.
        /// </summary>
        private Dictionary<long, long> GetOrBuildParentIdMap(
            DatabaseTarget targetDb, DbService primary)
        {
            EnsureSyncIdMapCachesFor(primary);
            if (_parentIdMapCache.TryGetValue(targetDb, out var cached))
                return cached;

            var map = BuildParentIdMap(targetDb, primary);
            _parentIdMapCache[targetDb] = map;
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] Built parentIdMap for {targetDb}: {map.Count} entries");
            return map;
        }

        /// <summary>
        /// Maps AI directory ids of the primary to those of the target by matching hash values.
        /// </summary>
        private Dictionary<long, long> BuildParentIdMap(DatabaseTarget targetDb, DbService primary)
        {
            // Matching is done on the HashData column of directorydata. Only AI directory
            // types with a non-empty value take part.
            string aiTypesList = string.Join(",", ((int[])Enum.GetValues(typeof(AIFavoritesType))));
            // The same query runs against the primary and the target, and rows are paired by
            // HashData text, case-insensitively on the target side. For example, primary directory
            // 40 and target directory 12 that share a hash give 40 → 12. Primary directories
            // without a partner are left out.
            string query = $@"
                SELECT d.{Column.ID} AS DirId, dd.{Column.HashData} AS HashData
                FROM {Tables.directory} d
                INNER JOIN {Tables.directorydata} dd ON d.{Column.DirectoryDataId} = dd.{Column.ID}
                WHERE d.{Column.DirectoryType} IN ({aiTypesList})
                  AND dd.{Column.HashData} IS NOT NULL
                  AND dd.{Column.HashData} <> ''";

            var primaryDirs = LoadDirIdHashMap(primary, query);
            var targetByHash = LoadDirHashIdMap(targetDb.Service, query);

            var map = new Dictionary<long, long>();
            foreach (var kvp in primaryDirs)
            {
                if (targetByHash.TryGetValue(kvp.Value, out var targetId))
                    map[kvp.Key] = targetId;
            }

            if (primaryDirs.Count == 0)
                Prinotix.Proxy.Logging.Instance.Warn("[Sync] Primary DB has 0 AI directories — parentIdMap will be empty");
            else if (map.Count == 0)
                Prinotix.Proxy.Logging.Instance.Warn($"[Sync] Primary has {primaryDirs.Count} AI dirs, target {targetDb} has {targetByHash.Count} — no HashData matches");

            return map;
        }

        /// <summary>
        /// Builds primary id → hash. Rows with a null or 0 id, or an empty hash, are skipped.
        /// </summary>
        private static Dictionary<long, string> LoadDirIdHashMap(DbService service, string query)
        {
            var map = new Dictionary<long, string>();
            using (var table = service.DbConnector.GetTable(query))
            {
                foreach (DataRow row in table.Rows)
                {
                    long id = row.Field<long?>("DirId") ?? 0;
                    string hashVal = row.Field<string>("HashData");
                    if (id != 0 && !String.IsNullOrEmpty(hashVal))
                        map[id] = hashVal;
                }
            }
            return map;
        }

        /// <summary>
        /// Builds hash → target id with case-insensitive keys, so hashes that differ only in case
        /// count as one.
        /// </summary>
        private static Dictionary<string, long> LoadDirHashIdMap(DbService service, string query)
        {
            var map = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            using (var table = service.DbConnector.GetTable(query))
            {
                foreach (DataRow row in table.Rows)
                {
                    long id = row.Field<long?>("DirId") ?? 0;
                    string hashVal = row.Field<string>("HashData");
                    // First wins, so a collision does not change the map.
                    if (id != 0 && !String.IsNullOrEmpty(hashVal) && !map.ContainsKey(hashVal))
                        map[hashVal] = id;
                }
            }
            return map;
        }

        /// <summary>
        /// Same caching as GetOrBuildParentIdMap. Keywords added to the primary after the map was
        /// built stay unmapped until an invalidation.
        /// </summary>
        private Dictionary<long, long> GetOrBuildKeywordIdMap(
            DatabaseTarget targetDb, DbService primary)
        {
            EnsureSyncIdMapCachesFor(primary);
            if (_keywordIdMapCache.TryGetValue(targetDb, out var cached))
                return cached;

            var map = BuildKeywordIdMap(targetDb, primary);
            _keywordIdMapCache[targetDb] = map;
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] Built keywordIdMap for {targetDb}: {map.Count} entries");
            return map;
        }

        /// <summary>
        /// Maps keyword ids of the primary to those of the target by keyword text,
        /// adding keywords the target lacks.
        /// </summary>
        private Dictionary<long, long> BuildKeywordIdMap(
            DatabaseTarget targetDb, DbService primary)
        {
            // The same query runs on both sides, and keywords are paired by text,
            // case-insensitively.
            string query = $"SELECT {Column.ID}, {Column.Keyword} FROM {Tables.keywords}";

            var primaryKeywords = LoadKeywordIdNameMap(primary, query);
            var targetKwByName = LoadKeywordNameIdMap(targetDb.Service, query);
            // Returns true only when rows were inserted. The target map is then read again so the
            // new target ids are known.
            if (InsertMissingKeywords(
                    targetDb,
                    primaryKeywords.Values,
                    targetKwByName))
            {
                targetKwByName = LoadKeywordNameIdMap(
                    targetDb.Service,
                    query);
                // Names still missing after the insert keep no mapping. BatchCopyTableData then
                // writes KeywordId 0 for their links.
                var stillMissing = primaryKeywords.Values
                    .Where(name => !targetKwByName.ContainsKey(name))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                if (stillMissing.Count > 0)
                    Prinotix.Proxy.Logging.Instance.Warn(
                        $"[Sync] {stillMissing.Count} keyword(s) still missing in {targetDb} after insert " +
                        $"(e.g. {string.Join(", ", stillMissing.Take(5))}) — their links stay with KeywordId = 0");
            }

            var map = new Dictionary<long, long>();
            foreach (var kvp in primaryKeywords)
            {
                if (targetKwByName.TryGetValue(kvp.Value, out var targetId))
                    map[kvp.Key] = targetId;
            }

            if (primaryKeywords.Count == 0)
                Prinotix.Proxy.Logging.Instance.Warn("[Sync] Primary DB has 0 keywords — keywordIdMap will be empty");
            else if (map.Count == 0)
                Prinotix.Proxy.Logging.Instance.Warn($"[Sync] Primary has {primaryKeywords.Count} keywords, target {targetDb} has {targetKwByName.Count} — no name matches");

            return map;
        }

        /// <summary>
        /// Inserts every primary keyword name the target lacks in one multi-row statement, skipping
        /// duplicates. Quotes are doubled, so O'Neil is sent as 'O''Neil'. The IGNORE form lets the
        /// insert pass when a name was added in the meantime. Any LastError afterwards throws.
        /// </summary>
        private static bool InsertMissingKeywords(
            DatabaseTarget targetDb,
            IEnumerable<string> primaryNames,
            Dictionary<string, long> targetNameToId)
        {
            var missing = primaryNames
                .Where(name => !targetNameToId.ContainsKey(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (missing.Count == 0) return false;

            string insertCmd = targetDb.Service.DbConnector is MySqlConnector
                ? "INSERT IGNORE"
                : "INSERT OR IGNORE";

            string values = string.Join(", ",
                missing.Select(name => "('" + name.Replace("'", "''") + "')"));

            targetDb.Service.DbConnector.UpdateTable(
                $"{insertCmd} INTO {Tables.keywords} " +
                $"({Column.Keyword})" +
                $" VALUES {values};",
                null,
                false);

            if (targetDb.Service.DbConnector.LastError != null)
                throw new InvalidOperationException(
                    "Cannot add missing keywords.",
                    targetDb.Service.DbConnector.LastError);

            Prinotix.Proxy.Logging.Instance.Info(
                $"[Sync] Added {missing.Count} missing keyword(s) " +
                $"to {targetDb}");

            return true;
        }

        /// <summary>
        /// Builds primary id → keyword text. A failed read throws instead of returning an empty
        /// map, which would leave every keyword unmapped and store 0 in all links. Rows with id 0
        /// or an empty keyword are skipped.
        /// </summary>
        private static Dictionary<long, string> LoadKeywordIdNameMap(DbService service, string query)
        {
            var map = new Dictionary<long, string>();
            using (var dataTable = service.DbConnector.GetTable(query))
            {
                if (service.DbConnector.LastError != null ||
                    dataTable == null)
                {
                    throw new InvalidOperationException(
                        "Cannot read keywords.",
                        service.DbConnector.LastError);
                }
                foreach (DataRow row in dataTable.Rows)
                {
                    long id = Convert.ToInt64(row["ID"]);
                    string kw = row["Keyword"] as string;
                    if (id != 0 && !String.IsNullOrEmpty(kw))
                        map[id] = kw;
                }
            }
            return map;
        }

        /// <summary>
        /// Builds target keyword text → id case-insensitively. The first id wins when names differ
        /// only by case. A failed read throws, as in LoadKeywordIdNameMap.
        /// </summary>
        private static Dictionary<string, long> LoadKeywordNameIdMap(DbService service, string query)
        {
            var map = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            using (var dataTable = service.DbConnector.GetTable(query))
            {
                if (service.DbConnector.LastError != null ||
                    dataTable == null)
                {
                    throw new InvalidOperationException(
                        "Cannot read keywords.",
                        service.DbConnector.LastError);
                }
                foreach (DataRow row in dataTable.Rows)
                {
                    long id = Convert.ToInt64(row["ID"]);
                    string kw = row["Keyword"] as string;
                    if (id != 0 && !String.IsNullOrEmpty(kw) && !map.ContainsKey(kw))
                        map[kw] = id;
                }
            }
            return map;
        }

        /// <summary>
        /// Counts the distinct ParentIds of the batch's temp links that have no target directory.
        /// </summary>
        private int CountMissedTempParentIds(
            List<TempFileInfo> files, Dictionary<long, long> parentIdMap)
        {
            // The temp links' ParentIds are compared with the map's keys, which are primary
            // directory ids. Null and 0 parents are not counted, and each distinct parent counts
            // once however many links use it.
            if (files.Count == 0) return 0;
            string tempIds = string.Join(",", files.Select(f => f.TempDbId));
            string query = $@"
                SELECT DISTINCT {Column.ParentId}
                FROM {Tables.file}
                WHERE {Column.FileDataId} IN ({tempIds}) AND {Column.ParentId} IS NOT NULL";
            int missed = 0;
            using (var dt = Service.DbConnector.GetTable(query))
            {
                foreach (DataRow row in dt.Rows)
                {
                    long? pid = row.FieldConvert<long>(Column.ParentId);
                    if (pid.HasValue && pid.Value != 0L && !parentIdMap.ContainsKey(pid.Value))
                        missed++;
                }
            }
            return missed;
        }

        /// <summary>
        /// Uses upsert mode and no id maps, so only FileDataId is translated and existing color
        /// rows with the same key are overwritten.
        /// </summary>
        private void BatchCopyImageColors(DatabaseTarget targetDb, List<TempFileInfo> files)
        {
            BatchCopyTableData(targetDb, files, Tables.imageColors, useReplace: true);
        }

        /// <summary>
        /// Generic copier for per-file child tables. It reads the temp rows of these files, drops
        /// the id column and writes every value as an integer literal in INSERTs of up to 500 rows.
        /// FileDataId always goes through the file id map, ParentId through parentIdMap (rows
        /// without a mapping are skipped) and KeywordId through keywordIdMap (0 when unmapped). All
        /// statements go to the target in one UpdateTable call.
        /// </summary>
        private void BatchCopyTableData(
            DatabaseTarget targetDb,
            List<TempFileInfo> files,
            Tables tableName,
            bool useReplace = false,
            Dictionary<long, long> parentIdMap = null,
            Dictionary<long, long> keywordIdMap = null)
        {
            if (files.Count == 0) return;

            var targetIdByTempId = files
                .GroupBy(f => f.TempDbId)
                .ToDictionary(g => g.Key, g => g.First().MainDbId);

            var tempIds = string.Join(",", files.Select(f => f.TempDbId));
            string selectTempQuery = $"SELECT * FROM {tableName} WHERE {Column.FileDataId} IN ({tempIds})";
            using (var tempData = Service.DbConnector.GetTable(selectTempQuery))
            {
                // With no temp rows for these files, nothing is written.
                if (tempData.Rows.Count == 0) return;

                // Column list without the auto-increment primary key
                var columnNames = new List<string>();
                foreach (DataColumn column in tempData.Columns)
                {
                    string lower = column.ColumnName.ToLowerInvariant();
                    if (lower.Equals("id", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    columnNames.Add(column.ColumnName);
                }

                var allRows = tempData.Rows.Cast<DataRow>().ToList();
                const int INSERT_BATCH_SIZE = 500;

                var allBatchQueries = new List<string>();
                int kwMiss = 0;

                for (int offset = 0; offset < allRows.Count; offset += INSERT_BATCH_SIZE)
                {
                    var rowsInBatch = allRows.GetRange(offset, Math.Min(INSERT_BATCH_SIZE, allRows.Count - offset));
                    var valueParts = new List<string>();

                    foreach (var dataRow in rowsInBatch)
                    {
                        var rowValueParts = new List<string>();
                        bool skipRow = false;

                        foreach (string colName in columnNames)
                        {
                            object value = dataRow[colName];

                            // NULL is copied as the literal NULL without any mapping.
                            if (value == DBNull.Value)
                            {
                                rowValueParts.Add("NULL");
                                continue;
                            }

                            // Substitute FileDataId through files mapping (temp ID → main ID)
                            if (colName.Equals(Column.FileDataId.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                long tempFileDataId = Convert.ToInt64(value);
                                // Indexed directly, because the temp rows were selected by exactly
                                // these ids.
                                long mappedMainId = targetIdByTempId[tempFileDataId];
                                rowValueParts.Add(mappedMainId.ToString());
                            }
                            // Substitute ParentId through the directory mapping; unmapped rows are skipped
                            else if (colName.Equals(Column.ParentId.ToString(), StringComparison.OrdinalIgnoreCase) && parentIdMap != null)
                            {
                                long primaryDirId = Convert.ToInt64(value);
                                if (parentIdMap.TryGetValue(primaryDirId, out long targetDirId))
                                {
                                    rowValueParts.Add(targetDirId.ToString());
                                }
                                else
                                {
                                    // The break leaves the column loop early, and skipRow keeps
                                    // the partial row out of the statement.
                                    skipRow = true;
                                    break;
                                }
                            }
                            // Substitute KeywordId through the keyword mapping; unmapped ones become 0
                            else if (colName.Equals(Column.KeywordId.ToString(), StringComparison.OrdinalIgnoreCase) && keywordIdMap != null)
                            {
                                long primaryKwId = Convert.ToInt64(value);
                                if (primaryKwId != 0 && keywordIdMap.TryGetValue(primaryKwId, out long targetKwId))
                                {
                                    rowValueParts.Add(targetKwId.ToString());
                                }
                                else
                                {
                                    // Only real keyword ids that could not be mapped are counted.
                                    // An id of 0 is written as 0 without a warning.
                                    if (primaryKwId != 0)
                                        kwMiss++;
                                    rowValueParts.Add("0");
                                }
                            }
                            else
                            {
                                // All other columns are written as Int64 literals, so this copier
                                // only handles integer-valued columns. Convert.ToInt64 throws on
                                // values it cannot convert, and the target then counts as failed.
                                rowValueParts.Add(Convert.ToInt64(value).ToString());
                            }
                        }

                        if (!skipRow)
                        {
                            valueParts.Add($"({string.Join(", ", rowValueParts)})");
                        }
                    }

                    if (valueParts.Count > 0)
                    {
                        string batchSql;
                        if (useReplace)
                        {
                            if (targetDb.Service is MySqlService)
                            {
                                // The first non-id column is left out of the ON DUPLICATE KEY
                                // UPDATE list. The remaining columns take the incoming values
                                // through VALUES().
                                var updateCols = columnNames
                                    .Skip(1)
                                    .Select(c => $"{c}=VALUES({c})");
                                batchSql = $"INSERT INTO {tableName} ({string.Join(", ", columnNames)}) VALUES {string.Join(", ", valueParts)} " +
                                           $"ON DUPLICATE KEY UPDATE " + string.Join(", ", updateCols);
                            }
                            else
                            {
                                batchSql = $"INSERT OR REPLACE INTO {tableName} ({string.Join(", ", columnNames)}) VALUES {string.Join(", ", valueParts)}";
                            }
                        }
                        else
                        {
                            batchSql = $"INSERT INTO {tableName} ({string.Join(", ", columnNames)}) VALUES {string.Join(", ", valueParts)}";
                        }
                        allBatchQueries.Add(batchSql);
                    }
                }

                if (allBatchQueries.Count > 0)
                {
                    // One call carries every batch statement. A failure is logged and rethrown, so
                    // SyncToMainDatabaseCore counts this target as failed.
                    var insertResult = targetDb.Service.DbConnector.UpdateTable(allBatchQueries, null, false);
                    if (!insertResult.IsSuccess)
                    {
                        var err = targetDb.Service.DbConnector.LastError ?? new Exception($"Unknown error inserting into {tableName}");
                        Prinotix.Proxy.Logging.Instance.Error(err, $"Error inserting {allBatchQueries.Count} batch(es) into {tableName}");
                        throw err;
                    }

                    Prinotix.Proxy.Logging.Instance.Debug($"Inserted {allBatchQueries.Count} batch(es) ({allRows.Count} rows) into {tableName}");
                    if (kwMiss > 0)
                        Prinotix.Proxy.Logging.Instance.Warn($"[Sync] {kwMiss} keyword(s) not found in {targetDb} — stored as 0");
                }
            }
        }

        /// <summary>
        /// Deletes the processed rows from the temp store: links, embeddings and colors first, then
        /// the filedata rows themselves, all selected by the temp ids in one call.
        /// </summary>
        private void BatchDeleteFromTempDatabase(List<long> tempFileDataIds)
        {
            if (tempFileDataIds.Count == 0) return;

            var idList = string.Join(",", tempFileDataIds);

            // Temp DB writes are serialized through TempWriteLock; the wait time is logged.
            int tid = Thread.CurrentThread.ManagedThreadId;
            var swLock = System.Diagnostics.Stopwatch.StartNew();
            // Lock waits by scan writers are visible in the log because the wait time is measured
            // before entering.
            lock (TempWriteLock)
            {
                Prinotix.Proxy.Logging.Instance.Info(
                    $"[TempWrite] BatchDelete ENTER tid={tid} " +
                    $"lockWaitMs={swLock.ElapsedMilliseconds} ids={tempFileDataIds.Count}");
                Service.DbConnector.UpdateTable(new List<string>
                {
                    $"DELETE FROM {Tables.file} WHERE {Column.FileDataId} IN ({idList});",
                    $"DELETE FROM {Tables.filedata_embedding} WHERE {Column.FileDataId} IN ({idList});",
                    $"DELETE FROM {Tables.imageColors} WHERE {Column.FileDataId} IN ({idList});",
                    $"DELETE FROM {Tables.filedata} WHERE {Column.ID} IN ({idList});"
                }, null, false);
            }
        }

        /// <summary>
        /// Runs a sampled ANALYZE on SQLite targets.
        /// </summary>
        private static void RefreshTargetStatistics(IReadOnlyList<DatabaseTarget> targets)
        {
            // Null targets and MySQL targets are skipped. analysis_limit makes SQLite sample at
            // most that many rows per index, which keeps ANALYZE short on large files. A failure
            // is logged and the next target is tried.
            foreach (var target in targets)
            {
                if (target?.Service == null || target.Service is MySqlService) continue;
                try
                {
                    target.Service.DbConnector.UpdateTable("PRAGMA analysis_limit=500; ANALYZE;");
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Warn($"[Sync] ANALYZE failed for {target}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Checks only the given directories, for example those touched by the last sync batch, and
        /// marks each fully classified one Completed. It returns at once while another completion
        /// check holds _completedDirsLock. Candidates do not need to be in Processed state first.
        /// </summary>
        public void UpdateCompletedDirectories(DbCategory assetType, IReadOnlyCollection<string> candidateDirs)
        {
            if (candidateDirs == null || candidateDirs.Count == 0) return;
            if (!Monitor.TryEnter(_completedDirsLock))
            {
                Prinotix.Proxy.Logging.Instance.Debug(
                    "[Sync] UpdateCompletedDirectories(scoped) вже біжить — пропускаю");
                return;
            }
            try
            {
                if (PluginDatabase == null) return;
                var candList = new List<string>();
                foreach (var d in candidateDirs)
                {
                    if (IsDirectoryFullyProcessed(d, assetType))
                        candList.Add(d);
                }
                if (candList.Count > 0)
                {
                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[Sync] Marking {candList.Count}/{candidateDirs.Count} synced-batch dirs Completed");
                    // Completed entries are written to every target's cache through
                    // AddCacheDirectories.
                    AddCacheDirectories(candList, assetType, CacheState.Completed);
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "[Sync] UpdateCompletedDirectories(scoped) failed");
            }
            finally
            {
                Monitor.Exit(_completedDirsLock);
            }
        }

        /// <summary>
        /// Full check over every directory in Processed state; skipped while a check is already
        /// running.
        /// </summary>
        public void UpdateCompletedDirectories(DbCategory assetType)
        {
            // The non-blocking TryEnter means a second caller skips this check instead of waiting,
            // so checks never queue up.
            if (!Monitor.TryEnter(_completedDirsLock))
            {
                Prinotix.Proxy.Logging.Instance.Debug(
                    "[Sync] UpdateCompletedDirectories вже біжить — пропускаю");
                return;
            }

            try
            {
                if (PluginDatabase == null)
                {
                    Prinotix.Proxy.Logging.Instance.Warn(
                        "[Sync] UpdateCompletedDirectories: primary недоступний — пропускаю перевірку завершених директорій");
                    return;
                }

                Prinotix.Proxy.Logging.Instance.Info("Checking for completed directories...");

                // With checkDate false, every Processed entry is checked, however recently it was
                // updated.
                string[] processingDirs = GetCacheDirectories(new[] { CacheState.Processed }, assetType, false);
                if (processingDirs.Length == 0)
                {
                    Prinotix.Proxy.Logging.Instance.Info("No processed directories to check");
                    return;
                }

                Prinotix.Proxy.Logging.Instance.Info($"Checking {processingDirs.Length} processed directories");

                var completedDirs = new List<string>();

                foreach (string dir in processingDirs)
                {
                    if (IsDirectoryFullyProcessed(dir, assetType))
                        completedDirs.Add(dir);
                }

                if (completedDirs.Count > 0)
                {
                    Prinotix.Proxy.Logging.Instance.Info($"Marking {completedDirs.Count} directories as Completed");
                    AddCacheDirectories(completedDirs, assetType, CacheState.Completed);
                }
                else
                {
                    Prinotix.Proxy.Logging.Instance.Info("No directories are fully processed yet");
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "Error updating completed directories");
            }
            finally
            {
                Monitor.Exit(_completedDirsLock);
            }
        }

        /// <summary>
        /// A directory counts as processed when all of its top-level files that pass the category
        /// filter are classified in the primary. For example, 40 matching files with 38 classified
        /// give false. A directory without matching files gives true. A missing directory or any
        /// exception gives false.
        /// </summary>
        private bool IsDirectoryFullyProcessed(string directory, DbCategory assetType)
        {
            try
            {
                if (!Directory.Exists(directory))
                    return false;

                List<string> allFiles = new List<string>();

                foreach (var file in EnumerateFilesFast(directory))
                {
                    if (AnalizeFiles.FilterItem(assetType, file))
                        allFiles.Add(file);
                }

                if (allFiles.Count == 0)
                    return true;

                // The directory is processed when every matching file is classified.
                int classifiedFiles = GetClassifiedFilesCount(allFiles, assetType);

                bool isProcessed = classifiedFiles == allFiles.Count;

                if (!isProcessed)
                {
                    Prinotix.Proxy.Logging.Instance.Info(
                        $"Directory not fully processed '{directory}': {classifiedFiles}/{allFiles.Count} classified (assetType={assetType})");
                }

                return isProcessed;
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, $"Error checking directory: {directory}");
                return false;
            }
        }

        /// <summary>
        /// Lists the files (not subdirectories) of a directory through the Win32 find API.
        /// </summary>
        private static List<string> EnumerateFilesFast(string directory)
        {
            // Lists only the files directly inside the directory, without recursion. Each result
            // is built from the trimmed directory path, so "D:\a\" yields "D:\a\x.max".
            var result = new List<string>();
            string normalized = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            IntPtr handle;
            NativeMethods.WIN32_FIND_DATA findData;
            string searchPath = normalized.Length >= 248
                ? NativeMethods.GetWin32LongPath(normalized)
                : normalized;
            handle = NativeMethods.FindFirstFileFast(searchPath + "\\*", out findData);
            // A zero handle or INVALID_HANDLE_VALUE (-1) means the search failed, for example on a
            // missing or unreadable directory, and an empty list is returned.
            if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                return result;
            try
            {
                do
                {
                    if ((findData.dwFileAttributes & FileAttributes.Directory) == 0)
                    {
                        string name = findData.cFileName;
                        if (!String.IsNullOrEmpty(name) && name != "." && name != "..")
                            result.Add(normalized + "\\" + name);
                    }
                } while (NativeMethods.FindNextFile(handle, out findData));
            }
            finally
            {
                // FindClose runs in finally, so the search handle is released even if building a
                // path throws.
                NativeMethods.FindClose(handle);
            }
            return result;
        }

        /// <summary>
        /// Returns the paths of the list that are already classified in the primary database.
        /// </summary>
        public HashSet<string> GetClassifiedFilePaths(IEnumerable<string> filePaths, DbCategory assetType)
        {
            // Returns the subset of the given paths that the primary holds with any classification
            // other than Unclassified, queried in batches of 500. With no primary or no paths the
            // set is empty.
            var classifiedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pathsInList = filePaths.ToList();

            if (pathsInList.Count == 0)
                return classifiedFiles;

            var svc = PluginDatabase;
            if (svc == null) return classifiedFiles;
            {
                const int BATCH_SIZE = 500;

                for (int offset = 0; offset < pathsInList.Count; offset += BATCH_SIZE)
                {
                    var batch = pathsInList.GetRange(offset, Math.Min(BATCH_SIZE, pathsInList.Count - offset));

                    var parameters = new List<DbParameter>();
                    var paramNames = new List<string>();

                    for (int i = 0; i < batch.Count; i++)
                    {
                        string paramName = $"@path{i}";
                        paramNames.Add(paramName);
                        parameters.Add(svc.DbConnector.GetDbParameter(paramName, batch[i]));
                    }

                    // Every Classification value except Unclassified counts as classified.
                    string validCategories = string.Join(",", AllClassified.Select(c => (int)c));
                    string query = $@"
                    SELECT {Tables.filedata}.{Column.Path}
                    FROM {Tables.filedata}
                    {EmbeddingJoin(assetType)}
                    WHERE {Tables.filedata}.{Column.Path} IN ({string.Join(",", paramNames)})
                    AND {Tables.filedata}.{Column.HasClassification} IN ({validCategories})
                    {EmbeddingCondition(assetType)}";

                    using (var dt = svc.DbConnector.GetTable(query, parameters))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            string path = row.Field<string>(Column.Path);
                            if (!string.IsNullOrEmpty(path))
                                classifiedFiles.Add(path);
                        }
                    }
                }
            }
            return classifiedFiles;
        }

        /// <summary>
        /// Sums COUNT(*) over batches of 500 paths against the primary. For example, 1200 paths run
        /// as 500, 500 and 200. With no primary it returns 0.
        /// </summary>
        private int GetClassifiedFilesCount(List<string> filePaths, DbCategory assetType)
        {
            if (filePaths.Count == 0)
                return 0;

            var svc = PluginDatabase;
            if (svc == null) return 0;
            {
                int classifiedCount = 0;
                const int BATCH_SIZE = 500;

                for (int offset = 0; offset < filePaths.Count; offset += BATCH_SIZE)
                {
                    var batch = filePaths.GetRange(offset, Math.Min(BATCH_SIZE, filePaths.Count - offset));

                    var parameters = new List<DbParameter>();
                    var paramNames = new List<string>();

                    for (int i = 0; i < batch.Count; i++)
                    {
                        string paramName = $"@path{i}";
                        paramNames.Add(paramName);
                        parameters.Add(svc.DbConnector.GetDbParameter(paramName, batch[i]));
                    }

                    string validCategories = string.Join(",", AllClassified.Select(c => (int)c));
                    string query = $@"
                                SELECT COUNT(*)
                                FROM {Tables.filedata}
                                {EmbeddingJoin(assetType)}
                                WHERE {Tables.filedata}.{Column.Path} IN ({string.Join(",", paramNames)})
                                AND {Tables.filedata}.{Column.HasClassification} IN ({validCategories})
                                {EmbeddingCondition(assetType)}";

                    using (var dt = svc.DbConnector.GetTable(query, parameters))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            classifiedCount += Convert.ToInt32(dt.Rows[0][0]);
                        }
                    }
                }

                return classifiedCount;
            }
        }

        /// <summary>
        /// LEFT JOIN on the embeddings table, used for the models category only.
        /// </summary>
        private static string EmbeddingJoin(DbCategory assetType)
        {
            // Without this join, EmbeddingCondition could not test whether an embedding row
            // exists. Other categories get an empty string, so their queries neither join nor
            // filter on embeddings.
            if (assetType != DbCategory.Models) return string.Empty;
            return $"LEFT JOIN {Tables.filedata_embedding} " +
                   $"ON {Tables.filedata_embedding}.{Column.FileDataId} = {Tables.filedata}.{Column.ID}";
        }

        /// <summary>
        /// For the models category, files whose classification needs an embedding
        /// count as classified only when the embedding exists.
        /// </summary>
        private static string EmbeddingCondition(DbCategory assetType)
        {
            // Only the Models category gets this extra filter. Other categories count every
            // classified file.
            if (assetType != DbCategory.Models) return string.Empty;
            string chunkRequired = string.Join(",", EmbeddingRequired.Select(c => (int)c));
            // Model files count when the category is ModelWithoutPreview or does not need
            // an embedding, or when the embedding row exists.
            return $"AND ({Tables.filedata}.{Column.HasClassification} = {(int)Classification.ModelWithoutPreview} " +
                   $"OR {Tables.filedata}.{Column.HasClassification} NOT IN ({chunkRequired}) " +
                   $"OR {Tables.filedata_embedding}.{Column.FileDataId} IS NOT NULL)";
        }

        /// <summary>
        /// Computed once from the enum, so a new Classification value counts as classified
        /// automatically.
        /// </summary>
        private static readonly Classification[] AllClassified = ((Classification[])Enum.GetValues(typeof(Classification)))
            .Where(n => n != Classification.Unclassified).ToArray();

        // Classifications that require a stored embedding.
        private static readonly Classification[] EmbeddingRequired = new[]
        {
            Classification.OnlyCategory,
            Classification.CategoryAndColor
        };

        // Periodic check of the embedding mirrors of MySQL targets.
        private static readonly TimeSpan EmbeddingMirrorCheckInterval = TimeSpan.FromHours(4);
        /// <summary>
        /// Keeps the mirror check timer referenced. StartEmbeddingMirrorWatchdog creates it only
        /// once.
        /// </summary>
        private Timer _embeddingMirrorTimer;
        /// <summary>
        /// 0 or 1, set with Interlocked, so overlapping timer ticks or a manual call never run two
        /// checks at once.
        /// </summary>
        private int _embeddingMirrorCheckRunning;

        /// <summary>
        /// The first check runs 30 s after start, then every 4 hours.
        /// </summary>
        private void StartEmbeddingMirrorWatchdog()
        {
            if (_embeddingMirrorTimer != null) return;
            _embeddingMirrorTimer = new Timer(
                _ => CheckEmbeddingMirrors(),
                null,
                TimeSpan.FromSeconds(30),
                EmbeddingMirrorCheckInterval);
        }

        /// <summary>
        /// Checks the embedding mirror files of every MySQL target, rebuilding stale
        /// ones and optimizing the others.
        /// </summary>
        public void CheckEmbeddingMirrors()
        {
            // CompareExchange claims the flag. A call that finds it already 1 returns without
            // doing anything.
            if (Interlocked.CompareExchange(ref _embeddingMirrorCheckRunning, 1, 0) != 0) return;
            try
            {
                DatabaseTarget[] targets;
                // The MySQL targets are copied while _syncLock is held, so the copy waits for a
                // running pass or primary switch. The slow checks then run outside the lock.
                lock (_syncLock)
                {
                    targets = _pluginDatabases.Where(t => t.Discovery?.SqlType == SQLType.MySQL).ToArray();
                }
                foreach (var target in targets)
                {
                    try { CheckAndRebuildMirror(target); }
                    catch (Exception ex)
                    {
                        Prinotix.Proxy.Logging.Instance.Error(ex,
                            $"[EmbeddingMirror] check failed for {target}");
                    }
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "[EmbeddingMirror] check failed");
            }
            finally
            {
                Interlocked.Exchange(ref _embeddingMirrorCheckRunning, 0);
            }
        }

        /// <summary>
        /// Counts the rows of the target's embedding table and gives that count to
        /// MirrorNeedsRebuild for each resolved mirror file. A mirror that needs a rebuild is
        /// rebuilt, and any other is optimized. If the count query returns no row, the count stays
        /// 0.
        /// </summary>
        private void CheckAndRebuildMirror(DatabaseTarget target)
        {
            var mirrorPaths = PluginDatabaseDiscovery.ResolveEmbeddingMirrorPaths(target.Discovery);
            if (mirrorPaths.Count == 0)
                return;
            long sourceCount = 0;
            target.Service.DbConnector.ExecuteReader(
                "SELECT COUNT(*) FROM " + Tables.filedata_embedding, null,
                reader => { if (reader.Read()) sourceCount = reader.GetInt64(0); });
            foreach (var mirrorPath in mirrorPaths)
            {
                if (target.Service.MirrorNeedsRebuild(mirrorPath, sourceCount, out string reason))
                {
                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[EmbeddingMirror] rebuild triggered for {target} ({mirrorPath}): {reason}");
                    if (target.Service.RebuildEmbeddingMirror(mirrorPath, out long written))
                        Prinotix.Proxy.Logging.Instance.Info(
                            $"[EmbeddingMirror] rebuilt {target}: {written} rows → {mirrorPath}");
                }
                else if (!target.Service.OptimizeEmbeddingMirror(mirrorPath))
                {
                    Prinotix.Proxy.Logging.Instance.Error(
                        "[EmbeddingMirror] periodic optimize failed: " + mirrorPath);
                }
            }
        }

        /// <summary>
        /// Adds plain file records to the temporary database for the paths the
        /// primary database does not know yet.
        /// </summary>
        public void IndexPlainFiles(IEnumerable<string> paths)
        {
            // Adds path-only filedata rows to the temp store for paths the primary does not have,
            // so a later sync copies them as plain files.
            if (paths == null) return;

            // Blank paths are skipped and duplicates differing only by case are kept once.
            var distinct = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var toInsert = new List<string>();
            foreach (var p in paths)
            {
                if (string.IsNullOrWhiteSpace(p)) continue;
                if (distinct.Add(p)) toInsert.Add(p);
            }
            if (toInsert.Count == 0) return;

            // The primary reports the paths it knows. Entries with id > 0 and a name are treated
            // as present. With no primary every path is inserted.
            var existing = PluginDatabase?.GetDataItemIDs(toInsert, false);
            if (existing != null)
            {
                var have = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var (id, name) in existing)
                    if (id > 0 && !string.IsNullOrEmpty(name)) have.Add(name);
                if (have.Count > 0)
                    toInsert.RemoveAll(have.Contains);
            }
            if (toInsert.Count == 0) return;

            try
            {
                // All inserts share one transaction. Any exception is logged and nothing from the
                // call is committed.
                using (var connection = GetConnection())
                {
                    connection.Open();
                    using (var tx = connection.BeginTransaction())
                    {
                        foreach (var path in toInsert)
                            InsertOrGetFileData(connection, path, String.Empty);
                        tx.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "IndexPlainFiles");
            }
        }

        #region MAX meta (RendererVersion)

        /// <summary>
        /// Parsing of a scene file is abandoned after this time.
        /// </summary>
        private const int MaxMetaParseTimeoutMs = 15000;

        /// <summary>
        /// Matches the .max and .maxc extensions case-insensitively. Null or empty paths never
        /// match.
        /// </summary>
        private static bool IsMaxScene(string path)
        {
            return !String.IsNullOrEmpty(path)
                && (path.EndsWith(".max", StringComparison.OrdinalIgnoreCase)
                    || path.EndsWith(".maxc", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads renderer version and name of scene files whose cached metadata is
        /// missing, has version 0 or an outdated modification time.
        /// </summary>
        public Dictionary<string, MaxFileMetaValue> ComputeMaxFileMetaBatch(IReadOnlyCollection<string> paths)
        {
            // Returns metadata only for existing .max/.maxc files that need it. Cached values are
            // reused when the primary has a non-zero version with the same modification time. The
            // result is meant for WriteMaxFileMeta.
            var result = new Dictionary<string, MaxFileMetaValue>(StringComparer.OrdinalIgnoreCase);
            if (paths == null || paths.Count == 0) return result;
            var meaningful = new List<string>();
            var scSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths)
            {
                // A path is kept once, and only if the file exists at this moment.
                if (IsMaxScene(path) && scSeen.Add(path) && File.Exists(path))
                    meaningful.Add(path);
            }
            if (meaningful.Count == 0) return result;
            try
            {
                // Item2 of a cached entry is compared as the version and Item3 as the modification
                // timestamp. With no primary, every file is parsed.
                var cached = PluginDatabase?.GetFilesCachedMeta(meaningful);
                foreach (var path in meaningful)
                {
                    long modified;
                    try
                    {
                        // A file whose write time cannot be read is skipped and gets no entry.
                        modified = TimeUtils.UnixTime.ConvertToUnixTimestamp(
                            File.GetLastWriteTimeUtc(path));
                    }
                    catch { continue; }
                    if (cached == null ||
                        !cached.TryGetValue(path, out var hit) ||
                        hit.Item2 == 0 ||
                        hit.Item3 != modified)
                    {
                        // The result of TryParseMaxMeta is not checked. A timeout or failure
                        // stores version 0 and an empty renderer, and version 0 marks the file to
                        // be read again later.
                        TryParseMaxMeta(path, MaxMetaParseTimeoutMs,
                            out int version, out string renderer);
                        result[path] = new MaxFileMetaValue(version, renderer, modified);
                    }
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, Prinotix.Proxy.Logging.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Parses the scene's summary information on a worker task and waits up to timeoutMs. It
        /// returns true with the read values, or false with version 0 and an empty renderer on a
        /// timeout or error.
        /// </summary>
        private static bool TryParseMaxMeta(string path, int timeoutMs,
            out int version, out string renderer)
        {
            version = 0;
            renderer = String.Empty;
            // Local results: an abandoned task may still write after the timeout.
            int v = 0;
            string r = String.Empty;
            try
            {
                var task = Task.Run(() =>
                {
                    using (CompoundFile cfile = GetCompoundFile(path, CFSUpdateMode.ReadOnly))
                    {
                        // A file that cannot be opened as a compound file leaves v at 0.
                        if (cfile == null) return;
                        var data = new MaxFileData();
                        GetSummaryInformation(data, cfile);
                        // When a saved-as version exists, the lower of the two is used. For
                        // example, Version 5 and SavedAsVersion 3 give 3, and SavedAsVersion 0
                        // keeps 5.
                        int actual = data.SavedAsVersion > 0
                            ? Math.Min(data.Version, data.SavedAsVersion)
                            : data.Version;
                        v = actual > 0 ? actual : -1; // -1: unsupported, 0: need to check again.
                        r = data.Renderer ?? String.Empty;
                    }
                });
                // After a timeout the task keeps running in the background. Its late writes go
                // only to v and r, which are no longer copied into the out parameters.
                if (!task.Wait(timeoutMs))
                {
                    // Attached before returning, so a later fault of the abandoned task is
                    // observed.
                    ObserveFault(task);
                    Prinotix.Proxy.Logging.Instance.Warn(
                        $"[MaxMeta] CompoundFile parse timeout {timeoutMs}ms — skipping: {path}");
                    return false;
                }
                version = v;
                renderer = r;
                return true;
            }
            catch (Exception ex)
            {
                // An exception thrown inside the task reaches here wrapped by Wait and returns
                // false.
                Prinotix.Proxy.Logging.Instance.Error(ex, "TryParseMaxMeta " + path);
                return false;
            }
        }

        /// <summary>
        /// Observes the exception of a task abandoned after a timeout.
        /// </summary>
        private static void ObserveFault(System.Threading.Tasks.Task task)
        {
            // The continuation runs only when the task faults. It reads Exception, which marks the
            // fault as observed, so it is not reported later as an unobserved task exception.
            task.ContinueWith(
                t => { var ex = t.Exception; },
                CancellationToken.None,
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Writes one file's scene meta inside the caller's connection and transaction. Version and
        /// modified time are inlined as numbers and the renderer is bound as a parameter. A null
        /// connection or an id ≤ 0 does nothing.
        /// </summary>
        public void WriteMaxFileMeta(SQLiteConnection connection,
            SQLiteTransaction transaction, long fileDataId, MaxFileMetaValue meta)
        {
            if (connection == null || fileDataId <= 0) return;
            using (var cmd = new SQLiteCommand(
                $"UPDATE {Tables.filedata} " +
                $"SET {Column.FileVersion}={meta.Version}, " +
                $"{Column.FileRenderer}=@renderer, {Column.FileModified}={meta.Modified} " +
                $"WHERE {Column.ID}={fileDataId}", connection, transaction))
            {
                cmd.Parameters.AddWithValue("@renderer", meta.Renderer ?? String.Empty);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Immutable triple produced by ComputeMaxFileMetaBatch. Version is positive when read, -1
        /// when unsupported and 0 when the file should be read again.
        /// </summary>
        public readonly struct MaxFileMetaValue
        {
            public readonly int Version;
            public readonly string Renderer;
            public readonly long Modified;

            public MaxFileMetaValue(int version, string renderer, long modified)
            {
                Version = version;
                Renderer = renderer;
                Modified = modified;
            }
        }

        #endregion
        #region Database initialization
        /// <summary>
        /// Cached keyword name → id map from the primary, compared case-insensitively. Null means
        /// it will be reloaded. It is cleared whenever the primary changes.
        /// </summary>
        private Dictionary<string, long> _keywords;
        /// <summary>
        /// Full path of the temp store file. GetConnection builds every scan-side connection string
        /// from it.
        /// </summary>
        private readonly string databasePath;

        /// <summary>
        /// Deletes the previous temp store files, opens a new store, starts both timers and
        /// recreates the scan tables. No temp rows from an earlier run survive a restart.
        /// </summary>
        public Database(string pathToConfig, DbCategory categories)
        {
            this.Categories = categories;
            databasePath = Path.Combine(pathToConfig, "database.db");
            // Deletes the database file and its -wal, -shm and -journal side files. A file that
            // cannot be deleted is logged and left in place.
            TryDeleteTempDatabaseFiles(databasePath);

            var connector = new SQLiteConnector(databasePath, true);
            Service = new SQLiteService(connector);
            StartSyncWatchdog();
            StartEmbeddingMirrorWatchdog();

            // Always rebuild temporary scan tables on startup.
            RecreateTable(Tables.file);
            RecreateTable(Tables.filedata);
            RecreateTable(Tables.filedata_embedding);
            RecreateTable(Tables.ai_directoriescache);

            // Drops the table and creates it again from its definition. The definition's foreign
            // keys are cleared before the CREATE statement is built, so these temp tables carry no
            // foreign-key constraints.
            void RecreateTable(Tables table)
            {
                Service.DbConnector.UpdateTable($"DROP TABLE IF EXISTS {table};");
                var t = Service.GetDbTable(table);
                t.ForeignKeys.Clear();
                string query = t.GetCreationQuery();
                Service.DbConnector.UpdateTable(query);
            }
        }

        /// <summary>
        /// Set by BatchCopyFileRecords when too many parents are unmapped, read at the start of
        /// each sync pass and cleared by ResetScanCache.
        /// </summary>
        internal volatile bool NeedsCacheReset;

        private static void TryDeleteTempDatabaseFiles(string path)
        {
            foreach (var file in new[]
            {
                path,
                path + "-wal",
                path + "-shm",
                path + "-journal"
            })
            {
                try
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Warn(
                        $"[Database] Не вдалося видалити temp-БД '{file}': {ex.Message}");
                }
            }
        }
        /// <summary>
        /// Wraps a single target without a temp store. Service is not assigned here and neither
        /// watchdog timer is started.
        /// </summary>
        internal Database(
            DatabaseTarget target,
            DbCategory categories)
        {
            this.Categories = categories;
            if (!_pluginDatabases.Contains(target))
                _pluginDatabases.Add(target);
        }
        /// <summary>
        /// Takes ownership of the given list, which SetPrimaryDatabase may later reorder in place.
        /// It waits for _syncLock so a running pass keeps its targets. Cached ids and keywords are
        /// dropped only when the new primary is a different database according to
        /// DbService.IsSameDatabase.
        /// </summary>
        public void SetDatabases(List<DatabaseTarget> databases)
        {
            if (databases == null || databases.Count == 0)
                throw new ArgumentException("At least one database target is required");
            lock (_syncLock)
            {
                var previousPrimary = _pluginDatabases != null && _pluginDatabases.Count > 0
                    ? _pluginDatabases[0].Service
                    : null;
                _pluginDatabases = databases;
                // Cached ids and keywords belong to the primary; drop them when it changes.
                if (!DbService.IsSameDatabase(previousPrimary, databases[0].Service))
                {
                    InvalidateSyncIdMapCaches("SetDatabases: primary changed");
                    _keywords = null;
                }
            }
            Prinotix.Proxy.Logging.Instance.Info(
                $"[Database] Set {databases.Count} database target(s). Primary: {databases[0]}");
        }
        /// <summary>
        /// Runs the action on each target in order. An exception is logged and the next target
        /// still runs. No lock is taken here.
        /// </summary>
        private void ForEachDatabase(Action<DatabaseTarget> action)
        {
            for (int i = 0; i < _pluginDatabases.Count; i++)
            {
                var target = _pluginDatabases[i];
                try
                {
                    action(target);
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex,
                        $"[Database] Error on database [{i}] {target}: {ex.Message}");
                }
            }
        }
        /// <summary>
        /// Raised after another target became the primary database.
        /// </summary>
        public event EventHandler PrimaryDatabaseChanged;

        /// <summary>
        /// Moves an existing target to index 0. Unlike SyncToMainDatabase, it waits for _syncLock
        /// instead of skipping. Before reordering it runs one sync pass against the old primary.
        /// That pass handles at most SYNC_CHUNK_SIZE files, and any remaining temp rows are synced
        /// later under the new primary.
        /// </summary>
        public void SetPrimaryDatabase(DatabaseTarget target)
        {
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] SetPrimaryDatabase ENTER target={target} (очікую _syncLock)");
            lock (_syncLock)
            {
                if (_syncShutdownRequested)
                {
                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[Sync] SetPrimaryDatabase skipped during shutdown: target={target}");
                    return;
                }
                Prinotix.Proxy.Logging.Instance.Info($"[Sync] SetPrimaryDatabase ВЗЯВ _syncLock target={target}");
                int index = _pluginDatabases.IndexOf(target);
                // An index of 0 means the target is already primary, and -1 means it is not in the
                // list. Both leave the order unchanged.
                if (index <= 0)
                {
                    Prinotix.Proxy.Logging.Instance.Info($"[Sync] SetPrimaryDatabase target вже primary/не знайдено (idx={index}) — вихід");
                    return;
                }

                // Sync pending temp rows against the current primary before reordering.
                MarkSyncHeld("SetPrimaryDatabase:preSwitchSync");
                try
                {
                    Prinotix.Proxy.Logging.Instance.Info(
                        "[Sync] SetPrimaryDatabase → pre-switch SyncToMainDatabaseCore");
                    SyncToMainDatabaseCore();
                    Prinotix.Proxy.Logging.Instance.Info(
                        "[Sync] SetPrimaryDatabase ← pre-switch sync завершено");
                }
                catch (Exception preSync)
                {
                    Prinotix.Proxy.Logging.Instance.Error(preSync,
                        "[SetPrimaryDatabase] Pre-switch sync failed");
                    // Switch anyway; the next sync can finish the batch.
                }

                // For example, [A, B, C] with target C becomes [C, A, B]. The other targets keep
                // their relative order.
                _pluginDatabases.RemoveAt(index);
                _pluginDatabases.Insert(0, target);
                // The id maps and the keyword cache belong to the old primary, so they are dropped
                // before any further use.
                InvalidateSyncIdMapCaches("SetPrimaryDatabase");
                _keywords = null;
                Prinotix.Proxy.Logging.Instance.Info(
                    $"[Database] Primary changed to: {target}");
                try
                {
                    // Raised while _syncLock is still held, so handlers run before the next sync
                    // pass can start.
                    PrimaryDatabaseChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex,
                        "[Database] PrimaryDatabaseChanged handler failed");
                }
                MarkSyncReleased();
            }
            Prinotix.Proxy.Logging.Instance.Info($"[Sync] SetPrimaryDatabase EXIT target={target} (_syncLock відпущено)");
        }

        /// <summary>
        /// Returns the paths of Directory-type entries with the given category from the primary. It
        /// returns an empty array when there is no primary.
        /// </summary>
        public string[] GetDirectories(DbCategory category)
        {
            if (PluginDatabase == null) return Array.Empty<string>();
            string whereQuery = $"SELECT {Column.DirectoryDataId} FROM {Tables.directory} WHERE {Column.DirectoryType}={(int)DirectoryType.Directory}"
                + $" AND {Column.Category} = {(int)category}";

            string query = $"SELECT {Column.Path} FROM {Tables.directorydata}"
                + $" WHERE {Tables.directorydata}.{Column.ID} IN ({whereQuery})";

            List<string> result = new List<string>();

            using (var dt = PluginDatabase.DbConnector.GetTable(query))
            {
                foreach (DataRow row in dt.Rows)
                {
                    string directoryPath = row.Field<string>(Column.Path);
                    result.Add(directoryPath);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the whole cached map, not only the requested names. It reloads from the primary
        /// when the cache is empty or lacks a requested name. Names still missing are inserted into
        /// every target with quotes doubled, then the map is loaded again. For example, asking for
        /// "wood" when only "metal" exists inserts "wood" everywhere and returns both.
        /// </summary>
        public Dictionary<string, long> GetKeywords(string[] keywords)
        {
            // Reload from DB when the cached map lacks any requested keyword.
            if (_keywords != null && _keywords.Any() &&
                keywords.All(k => _keywords.ContainsKey(k)))
                return _keywords;

            _keywords = LoadKeywordsFromDb();

            var newKeywords = keywords.Where(k => !_keywords.ContainsKey(k)).ToList();
            if (newKeywords.Any())
            {
                string keywordValues = string.Join(", ", newKeywords.Select(k => "('" + k.Replace("'", "''") + "')"));
                ForEachDatabase(target =>
                {
                    string ignoreCmd = target.Service.DbConnector is MySqlConnector ? "INSERT IGNORE" : "INSERT OR IGNORE";
                    string insertNew =
                        $"{ignoreCmd} INTO {Tables.keywords} ({Column.Keyword}) VALUES {keywordValues};";
                    target.Service.DbConnector.UpdateTable(insertNew, null, true);
                });

                _keywords = LoadKeywordsFromDb();
            }
            return _keywords;
        }

        /// <summary>
        /// Reads every keyword of the primary into a case-insensitive name → id map.
        /// </summary>
        private Dictionary<string, long> LoadKeywordsFromDb()
        {
            var map = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            string query = $"SELECT {Column.ID},{Column.Keyword} FROM {Tables.keywords}";
            using (var dt = PluginDatabase.DbConnector.GetTable(query))
            {
                // The first id wins when names differ only by case, as in LoadKeywordNameIdMap.
                foreach (DataRow row in dt.Rows)
                    if (!map.ContainsKey(row.Field<string>(Column.Keyword)))
                        map.Add(row.Field<string>(Column.Keyword), row.Field<long>(Column.ID));
            }
            return map;
        }

        /// <summary>
        /// Two instances are equal when Level and the category name match, ignoring case. Score and
        /// AssetType play no part. The hash is consistent with this: the case-insensitive name hash
        /// times 397, then XOR with Level, since * binds tighter than ^.
        /// </summary>
        public class CategoryData : IEquatable<CategoryData>
        {
            public Native.AssetType AssetType;

            public CategoryData(string aiCategory, float aiDataProb, int catLevel, Native.AssetType assetType)
            {
                AiCategoryName = aiCategory;
                Score = aiDataProb;
                Level = catLevel;
                AssetType = assetType;
            }

            public string AiCategoryName { get; }
            public float Score { get; set; }
            public int Level { get; }

            public override string ToString()
            {
                return $"AiName:{AiCategoryName} Level:{Level} Score:{Score}";
            }

            public bool Equals(CategoryData other)
            {
                return other != null && Level == other.Level &&
                       string.Equals(AiCategoryName, other.AiCategoryName, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object obj)
            {
                var other = obj as CategoryData;
                return other != null && Equals(other);
            }

            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(AiCategoryName) * 397 ^ Level;
            }
        }

        /// <summary>
        /// Plain holder filled by GetAllCategories. FullPath comes from directorydata.HashData.
        /// </summary>
        public class CategoryInfo
        {
            public long ID { get; set; }
            public string FullPath { get; set; }
            public DbItemType DirectoryType { get; set; }
            public int Level { get; set; }
            public override string ToString()
            {
                return "Id: " + ID + " | " + FullPath;
            }
        }

        /// <summary>
        /// One record per temp file for the current pass. TempDbId is the temp filedata id.
        /// MainDbId and AIPreviewID hold ids in the current target and are set on the per-target
        /// copies made in SyncToTargetDatabase.
        /// </summary>
        private class TempFileInfo
        {
            public long TempDbId { get; set; }
            public long MainDbId { get; set; }
            public string Path { get; set; }
            public string PreviewPath { get; set; }
            public long? AIPreviewID { get; set; }
            public int Category { get; set; }
        }

        /// <summary>
        /// Reads every directory with an AIFavoritesType type from the primary. Only
        /// SQLiteException is caught and logged, so other errors reach the caller.
        /// </summary>
        public List<CategoryInfo> GetAllCategories()
        {
            List<CategoryInfo> result = new List<CategoryInfo>();
            var types = ((int[])Enum.GetValues(typeof(AIFavoritesType))).ToArray();
            string query = $@"
                        SELECT 
                            {Tables.directory}.{Column.ID}, 
                            {Tables.directorydata}.{Column.Path}, 
                            {Tables.directorydata}.{Column.HashData} as FullPath, 
                            {Tables.directory}.{Column.DirectoryType}, 
                            {Tables.directory}.{Column.ParentId}, 
                            {Tables.directory}.{Column.ListIndex}, 
                            {Tables.directory}.{Column.AiLevel} 
                        FROM {Tables.directory} 
                        INNER JOIN {Tables.directorydata} ON {Tables.directory}.{Column.DirectoryDataId} = {Tables.directorydata}.{Column.ID} 
                        WHERE {Tables.directory}.{Column.DirectoryType} IN ({string.Join(",", types)})";

            try
            {
                using (var dt = PluginDatabase.DbConnector.GetTable(query))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        long id = row.Field<long>(Column.ID);
                        result.Add(new CategoryInfo
                        {
                            ID = id,
                            FullPath = row.Field<string>(nameof(CategoryInfo.FullPath)),
                            DirectoryType = (DbItemType)(int)row.Field<long>(Column.DirectoryType),
                            Level = (int)row.Field<long>(Column.AiLevel)
                        });
                    }
                }
            }
            catch (SQLiteException e)
            {
                Prinotix.Proxy.Logging.Instance.Error(e, "Error getting categories");
            }
            return result;
        }

        /// <summary>
        /// Returns a new, unopened connection to the temp store. Callers open and dispose it.
        /// Pooling allows at most 10 connections, WAL mode lets readers work beside the writer, and
        /// a busy timeout of 30 s makes writers wait instead of failing at once. Foreign keys are
        /// off unless requested.
        /// </summary>
        public SQLiteConnection GetConnection(bool foreignKeys = false)
        {
            return new SQLiteConnection($"Data Source={databasePath};Version=3;Pooling=True;Max Pool Size=10;Journal Mode=WAL;Synchronous=Normal;Foreign Keys={(foreignKeys ? "True" : "False")};Busy Timeout=30000")
            {
                BusyTimeout = 30000
            };
        }

        public static int GetDatabaseVersion(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("PRAGMA user_version;", connection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Reads the classifier option JSON from the primary and extracts the number after
        /// "version". For example, {"OnnxVersion":"x","version":3} gives 3. The match is
        /// case-sensitive and needs the quotes, so OnnxVersion is not matched. With no match it
        /// returns 1.
        /// </summary>
        public int GetClassifierVersion()
        {
            string json = PluginDatabase.GetOption<string>(OptionId.Classifier, Column.Data);
            var match = System.Text.RegularExpressions.Regex.Match(json, @"""version""\s*:\s*(\d+)");
            if (match.Success)
                return int.Parse(match.Groups[1].Value);
            return 1;
        }

        public void SetClassifierVersion(string onnxVersion, int version)
        {
            // Produces the JSON form that GetClassifierVersion parses.
            string json = $"{{\"OnnxVersion\":\"{onnxVersion}\",\"version\":{version}}}";
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Each target gets the same row under the fixed Classifier option id, updated in place
            // if it already exists.
            ForEachDatabase(target =>
            {
                string upsertSql = target.Service is MySqlService
                    ? $"INSERT INTO {Tables.options} ({Column.ID}, {Column.DataName}, {Column.Data}, {Column.Updated}) VALUES ({(int)OptionId.Classifier},'Classifier', @data, @timestamp) ON DUPLICATE KEY UPDATE {Column.DataName}='Classifier', {Column.Data}=@data, {Column.Updated}=@timestamp"
                    : $"INSERT OR REPLACE INTO {Tables.options} ({Column.ID}, {Column.DataName}, {Column.Data}, {Column.Updated}) VALUES ({(int)OptionId.Classifier},'Classifier', @data, @timestamp)";

                var parameters = new DbParameter[]
                {
                    target.Service.DbConnector.GetDbParameter("@data", json),
                    target.Service.DbConnector.GetDbParameter("@timestamp", timestamp)
                };

                target.Service.DbConnector.UpdateTable(upsertSql, parameters, true);
            });
        }
        #endregion

        /// <summary>
        /// Copies keywords and the two root directory types from the primary into the temp store.
        /// directorydata is copied last, because its id filter reads the directory rows
        /// copied just before.
        /// </summary>
        public void CopyTables()
        {
            // Loads the primary's keywords, its AiFavorites and Directory rows, and their
            // directorydata rows into the temp store.
            using (var keywordSrc = PluginDatabase.DbConnector.GetTable(
                $"SELECT * FROM  {Tables.keywords}"))
            {
                Service.DbConnector.TryReplaceTableData(Tables.keywords, keywordSrc, 2500);
            }

            var directoryTypes = new List<DirectoryType>
            {
                DirectoryType.AiFavorites,
                DirectoryType.Directory
            };
            string idsStr = string.Join(",", directoryTypes.Select(d => (int)d));
            using (var dirRelationSrc = PluginDatabase.DbConnector.GetTable(
                $"SELECT * FROM  {Tables.directory} WHERE {Column.DirectoryType} IN({idsStr})"))
            {
                Service.DbConnector.TryReplaceTableData(Tables.directory, dirRelationSrc, 2500);
            }

            string qIds = $"SELECT {Column.DirectoryDataId} FROM  {Tables.directory} GROUP BY {Column.DirectoryDataId}";
            using (var dirDataSrc = PluginDatabase.DbConnector.GetTable(
                $"SELECT * FROM  {Tables.directorydata} WHERE {Column.ID} IN({qIds})"))
            {
                Service.DbConnector.TryReplaceTableData(Tables.directorydata, dirDataSrc, 2500);
            }
        }

        /// <summary>
        /// Shared by both UpdateCompletedDirectories overloads, which only TryEnter it. At most one
        /// completion check runs at a time.
        /// </summary>
        readonly object _completedDirsLock = new object();

        /// <summary>
        /// Reads keyword ID from the cached map.
        /// </summary>
        private long GetKeywordId(string keyword)
        {
            // Empty or null keywords give 0 without a lookup.
            if (string.IsNullOrEmpty(keyword))
            {
                return 0;
            }

            // With no cache, GetKeywords is called with an empty array, which loads the full map
            // without inserting anything. A name missing from the map is logged and stored as 0.
            if ((_keywords ?? GetKeywords(Array.Empty<string>()))
                .TryGetValue(keyword, out long keywordId))
            {
                return keywordId;
            }

            Logger.Print("Keyword not found: " + keyword, Logger.LogType.Error);
            return 0;
        }

        /// <summary>
        /// Adds one link row to the temp store. The probability is stored in Score and the
        /// keyword as its cached id, or 0 when unknown. SQLite errors are printed and swallowed.
        /// </summary>
        public void InsertFileAssignment(
            SQLiteConnection connection, long fileDataId,
            long parentId, int listIndex, int probability, string keyword)
        {
            if (connection.State == ConnectionState.Open)
            {
                using (var pragma = new SQLiteCommand("PRAGMA foreign_keys = OFF", connection))
                {
                    pragma.ExecuteNonQuery();
                }
            }

            long keywordId = GetKeywordId(keyword);

            long unixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string query = $@"INSERT INTO {Tables.file} 
                    ({Column.FileDataId}, {Column.ParentId}, {Column.ListIndex}, {Column.Timestamp}, {Column.Score}, {Column.KeywordId}) 
                    VALUES ({fileDataId}, {parentId}, {listIndex}, {unixTime}, {probability}, {keywordId})";

            try
            {
                using (var command = new SQLiteCommand(query, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (SQLiteException sqlEx)
            {
                Console.WriteLine($"WARN: SQLite error inserting file assignment " +
                                 $"(FileDataId={fileDataId}, ParentId={parentId}, Keyword='{keyword ?? "NULL"}'): " +
                                 $"{sqlEx.Message} (Code: {sqlEx.ResultCode})");
            }
        }
        /// <summary>
        /// Returns the temp filedata id of the path together with its preview id, creating rows as
        /// needed. The preview gets a path-only row first. An existing file then has its preview
        /// link and category refreshed, and a new file is inserted with them. Ids are converted to
        /// int. A failed insert returns (-1, null).
        /// </summary>
        public static (int fileDataId, int? previewId) InsertOrGetFileData(SQLiteConnection connection, string path, string preview, DbCategory assetType = DbCategory.Empty)
        {
            int? previewId = null;

            if (!string.IsNullOrEmpty(preview) && !string.Equals(path, preview, StringComparison.OrdinalIgnoreCase))
            {
                string getPrevQuery = $"SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} = @previewPath";
                using (var prevCommand = new SQLiteCommand(getPrevQuery, connection))
                {
                    prevCommand.Parameters.AddWithValue("@previewPath", preview);
                    var prevResult = prevCommand.ExecuteScalar();
                    if (prevResult != null)
                    {
                        previewId = Convert.ToInt32(prevResult);
                    }
                    else
                    {
                        string insertPrev = $@"INSERT INTO {Tables.filedata} ({Column.Path})
                                            VALUES (@previewPath);
                                            SELECT last_insert_rowid();";
                        try
                        {
                            using (var insertPrevCmd = new SQLiteCommand(insertPrev, connection))
                            {
                                insertPrevCmd.Parameters.AddWithValue("@previewPath", preview);
                                var insertRes = insertPrevCmd.ExecuteScalar();
                                previewId = Convert.ToInt32(insertRes);
                            }
                        }
                        catch (SQLiteException sqlEx)
                        {
                            Console.WriteLine($"WARN: Error inserting preview filedata for path '{preview}': {sqlEx.Message}");
                            // A failed preview insert still lets the file itself be inserted or
                            // updated, just without a preview link.
                            previewId = null;
                        }
                    }
                }
            }

            // If the file exists, update it and return its ID
            string getFileQuery = $"SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} = @path";
            using (var command = new SQLiteCommand(getFileQuery, connection))
            {
                command.Parameters.AddWithValue("@path", path);
                var result = command.ExecuteScalar();

                if (result != null)
                {
                    int fileDataId = Convert.ToInt32(result);

                    // Refresh the preview link and the category.
                    var sets = new System.Collections.Generic.List<string>();
                    if (previewId != null)
                        sets.Add($"{Column.AIPreviewID} = @aiPreviewId");
                    if (assetType != DbCategory.Empty)
                    {
                        // Models always win; other categories only fill an empty one.
                        string catAssign = assetType == DbCategory.Models
                            ? $"{Column.Category} = {(int)assetType}"
                            : $"{Column.Category} = CASE WHEN {Column.Category} = 0 THEN {(int)assetType} ELSE {Column.Category} END";
                        // For example, a stored 0 takes the new category. A stored non-zero value
                        // stays unless the new category is Models.
                        sets.Add(catAssign);
                    }

                    // With no preview and an Empty category there is nothing to update, and the
                    // existing id is returned unchanged.
                    if (sets.Count > 0)
                    {
                        string updateQuery = $@"UPDATE {Tables.filedata} SET {string.Join(", ", sets)} WHERE {Column.ID} = @id";
                        try
                        {
                            using (var updateCmd = new SQLiteCommand(updateQuery, connection))
                            {
                                if (previewId != null)
                                    updateCmd.Parameters.AddWithValue("@aiPreviewId", previewId.Value);
                                updateCmd.Parameters.AddWithValue("@id", fileDataId);
                                updateCmd.ExecuteNonQuery();
                            }
                        }
                        catch (SQLiteException sqlEx)
                        {
                            Console.WriteLine($"WARN: Error updating filedata for path '{path}': {sqlEx.Message}");
                        }
                    }

                    return (fileDataId, previewId);
                }
            }

            // Create a new file if it doesn't exist yet
            var colNames = new System.Collections.Generic.List<string> { "Path" };
            var colValues = new System.Collections.Generic.List<string> { "@path" };

            if (previewId != null)
            {
                colNames.Add("AIPreviewID");
                colValues.Add("@aiPreviewId");
            }
            if (assetType != DbCategory.Empty)
            {
                colNames.Add("Category");
                // The category is inlined as its enum number, while path and preview id stay
                // parameters.
                colValues.Add(((int)assetType).ToString());
            }

            string insertQuery = $@"INSERT INTO {Tables.filedata} ({string.Join(", ", colNames)})
             VALUES ({string.Join(", ", colValues)});
             SELECT last_insert_rowid();";

            try
            {
                using (var insertCommand = new SQLiteCommand(insertQuery, connection))
                {
                    insertCommand.Parameters.AddWithValue("@path", path);
                    if (previewId != null)
                        insertCommand.Parameters.AddWithValue("@aiPreviewId", previewId.Value);
                    var insertResult = insertCommand.ExecuteScalar();
                    return (Convert.ToInt32(insertResult), previewId);
                }
            }
            catch (SQLiteException sqlEx)
            {
                Console.WriteLine($"ERROR: Error inserting filedata for path '{path}': {sqlEx.Message}");
                return (-1, null);
            }
        }

        /// <summary>
        /// Returns one id per input name in input order, plus the insert and skip counts.
        /// Categories already in the primary keep their ids and are counted as skipped. New ones
        /// are inserted through BulkInsertCategories on every target and get a color record from
        /// the entry at the same index in colors and fontIds.
        /// </summary>
        public (long[] categoryIds, int insertCount, int skipCount) CreateCategories(
            string[] categoryNames,
            string[] fullPaths,
            string[] colors,
            long[] fontIds,
            long? parentId,
            long? topParentId,
            int categoryLevel,
            DbCategory assetType,
            DbItemType dirType)
        {
            // Adds the color record only to the primary's ColorProvider. A null record, meaning no
            // color and no image, adds nothing.
            void AddAiNodeColor(long nodeId, string fullPath, string hexColor, long imageKey = 0)
            {
                var style = CreateAiNodeColorData(nodeId, fullPath, hexColor, imageKey, assetType);
                if (style == null)
                    return;
                if (_pluginDatabases.Count > 0)
                    _pluginDatabases[0].ColorProvider?.Add(style);
            }

            if (categoryNames == null || categoryNames.Length == 0)
                return (Array.Empty<long>(), 0, 0);

            if (fullPaths == null || fullPaths.Length != categoryNames.Length)
                throw new ArgumentException("fullPaths must have the same length as categoryNames");

            // Pre-check existing directories — skip duplicates
            var existing = GetExistingCategories(categoryNames, fullPaths, dirType);

            var newCategories = new List<(string name, string fullPath, int index)>();
            var categoryIds = new long[categoryNames.Length];
            int skipCount = 0;

            // Category name → classifier keyword
            var pathToKeywordExisting = new Dictionary<string, string>(
                StringComparer.OrdinalIgnoreCase);
            // Builds a name → keyword map from the classifier categories, where the first
            // classifier listing a name wins. BulkInsertCategoriesOnService looks entries up by
            // each category's full path.
            foreach (var clf in AnalizeFiles.AiComparison.GetExistingCategories())
                foreach (var name in clf.Value.Categories)
                    if (!pathToKeywordExisting.ContainsKey(name))
                        pathToKeywordExisting[name] = clf.Key;

            // Create list of new entries
            for (int i = 0; i < categoryNames.Length; i++)
            {
                string categoryName = categoryNames[i];
                string fullPath = fullPaths[i];
                string key = CreateCategoryKey(categoryName, fullPath, dirType);

                if (existing.TryGetValue(key, out long id))
                {
                    categoryIds[i] = id;
                    skipCount++;
                }
                else
                {
                    newCategories.Add((categoryName, fullPath, i));
                }
            }

            // If there is a new entry - insert it
            if (newCategories.Count > 0)
            {
                var insertedIds = BulkInsertCategories(
                    newCategories.Select(c => c.name).ToArray(),
                    newCategories.Select(c => c.fullPath).ToArray(),
                    pathToKeywordExisting,
                    parentId,
                    categoryLevel,
                    dirType
                );

                // Update the mapping and create the color
                for (int i = 0; i < newCategories.Count; i++)
                {
                    int originalIndex = newCategories[i].index;
                    categoryIds[originalIndex] = insertedIds[i];
                    // Without topParentId the new category becomes its own color root. For
                    // example, new id 57 with no top parent gives a color record with DbIndex 57.
                    long? topId = topParentId != null ? topParentId.Value : insertedIds[i] as long?;
                    AddAiNodeColor(topId.Value, newCategories[i].fullPath, colors[originalIndex], fontIds[originalIndex]);
                }
            }

            return (categoryIds, newCategories.Count, skipCount);
        }

        /// <summary>
        /// Builds the color record of an AI category node; returns null when there
        /// is neither a color nor an image.
        /// </summary>
        private static Manager.ColorProvider.Models.Dto.NodeColorDataDto CreateAiNodeColorData(
            long rootId, string fullPath, string hexColor, long imageKey, DbCategory assetType)
        {
            // An empty color string gives Color.Empty from ColorTranslator.FromHtml, so an entry
            // that has only an image gets ColorIndex 0.
            if (String.IsNullOrWhiteSpace(hexColor) && imageKey == 0)
                return null;
            var color = System.Drawing.ColorTranslator.FromHtml(hexColor);
            return new Manager.ColorProvider.Models.Dto.NodeColorDataDto
            {
                AreFilesInSubDirs = false,
                ColorIndex = color.ToArgb(),
                DbIndex = rootId,
                IsOverrideColor = true,
                Path = fullPath,
                TreeType = (Prinotix.Configuration.AssetCategory)assetType,
                ImageKey = imageKey
            };
        }

        /// <summary>
        /// AI category rows may exist in the directories while their color records
        /// are missing; applies the color metadata in that case.
        /// </summary>
        internal int ApplyMissingAiCategoryStyles(
            Dictionary<string, long> existing,
            string[] categoryNames,
            string[] fullPaths,
            string[] colors,
            Func<long[]> getFontIds,
            DbCategory assetType)
        {
            // Returns how many color records were added. It does nothing when the provider is
            // missing, the first category is not found, or the provider already lists that branch.
            if (categoryNames == null || categoryNames.Length == 0)
                return 0;
            if (existing == null || getFontIds == null ||
                fullPaths == null || colors == null ||
                fullPaths.Length != categoryNames.Length ||
                colors.Length != categoryNames.Length)
            {
                throw new ArgumentException(
                    "existing and getFontIds are required; categoryNames, fullPaths and colors must have the same length");
            }
            var provider = ColorProvider;
            if (provider == null) return 0;
            // NodeColorDataDto keeps the root directory id in DbIndex.
            string rootPath = fullPaths[0];
            if (!existing.TryGetValue(
                    CreateCategoryKey(categoryNames[0], rootPath, DbItemType.AiFavorites),
                    out long rootId))
                return 0;
            // ColorProvider already has this branch.
            var existingStyle = provider.GetSubdirs(rootPath, rootId, (int)assetType, true);
            if (existingStyle != null && existingStyle.Any())
                return 0;
            // Font ids are requested only after the early exits, so callers do not build them when
            // nothing will be styled.
            long[] fontIds = getFontIds();
            if (fontIds == null || fontIds.Length != categoryNames.Length)
                throw new ArgumentException(
                    "getFontIds must return one ID per category");
            int styled = 0;
            for (int i = 0; i < categoryNames.Length; i++)
            {
                if (!existing.ContainsKey(CreateCategoryKey(
                        categoryNames[i], fullPaths[i], DbItemType.AiFavorites)))
                    continue;
                var style = CreateAiNodeColorData(
                    rootId, fullPaths[i], colors[i], fontIds[i], assetType);
                if (style != null && provider.Add(style))
                    styled++;
            }
            return styled;
        }

        /// <summary>
        /// Lowercases the name and path and appends the type number. For example, "Chairs",
        /// "Furniture/Chairs" and type 4 give "chairs|furniture/chairs|4". A null name or path
        /// leaves its segment empty.
        /// </summary>
        private static string CreateCategoryKey(string categoryName, string fullPath, DbItemType dirType)
        {
            return $"{categoryName?.ToLowerInvariant()}|{fullPath?.ToLowerInvariant()}|{(int)dirType}";
        }

        private Dictionary<string, long> GetExistingCategories(string[] categoryNames, string[] fullPaths, DbItemType dirType)
        {
            return GetExistingCategoriesOnService(PluginDatabase, categoryNames, fullPaths, dirType);
        }

        /// <summary>
        /// Passing null arrays returns every category of the type in the primary.
        /// </summary>
        internal Dictionary<string, long> GetCategoryIdsByKey(DbItemType dirType)
        {
            return GetExistingCategoriesOnService(PluginDatabase, null, null, dirType);
        }

        private Dictionary<string, long> GetExistingCategoriesOnService(
            DbService service, string[] categoryNames, string[] fullPaths, DbItemType dirType)
        {
            var result = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

            // && binds tighter than ||, so this returns early for a non-null empty name array or a
            // null service. Null arrays mean "all".
            if (categoryNames != null && categoryNames.Length == 0 || service == null)
                return result;

            // Keys to look for; null means all
            HashSet<string> searchKeys = null;
            if (categoryNames != null)
            {
                searchKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < categoryNames.Length; i++)
                {
                    searchKeys.Add(CreateCategoryKey(categoryNames[i], fullPaths[i], dirType));
                }
            }
            // Query to retrieve all existing directories
            string query = $@"SELECT {Tables.directory}.{Column.ID}, {Tables.directorydata}.{Column.Path},
                    {Tables.directorydata}.{Column.HashData} as FullPath,
                    {Tables.directory}.{Column.DirectoryType}
                    FROM {Tables.directory}
                    INNER JOIN {Tables.directorydata} ON {Tables.directory}.{Column.DirectoryDataId} = {Tables.directorydata}.{Column.ID}
                    WHERE {Tables.directory}.{Column.DirectoryType} = {(int)dirType}";

            try
            {
                using (var dt = service.DbConnector.GetTable(query))
                {
                    // A failed read must not make existing categories look new.
                    if (service.DbConnector.LastError != null || dt == null)
                        throw new InvalidOperationException(
                            "Cannot read AI categories.",
                            service.DbConnector.LastError);
                    // The key is built from directorydata Path and HashData, the same way callers
                    // build theirs, and the first id wins when keys repeat.
                    foreach (DataRow row in dt.Rows)
                    {
                        long id = row.Field<long>(Column.ID);
                        string rowPath = row.Field<string>(Column.Path);
                        string fullPath = row.Field<string>("FullPath");
                        DbItemType type = (DbItemType)(int)row.Field<long>(Column.DirectoryType);
                        string key = CreateCategoryKey(rowPath, fullPath, type);

                        // Check if this category needs to be checked
                        if (searchKeys == null || searchKeys.Contains(key))
                        {
                            if (!result.ContainsKey(key))
                                result[key] = id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex,
                    $"[GetExistingCategoriesOnService] Error checking existing categories: {ex.Message}");
                throw;
            }

            return result;
        }

        /// <summary>
        /// Inserts into the primary first and returns its ids. Each secondary gets only the
        /// categories it lacks. A failure on a secondary is logged and does not affect the result,
        /// while a failure on the primary propagates.
        /// </summary>
        public long[] BulkInsertCategories(
            string[] categoryNames,
            string[] fullPaths,
            Dictionary<string, string> pathToKeyword,
            long? parentId,
            int categoryLevel,
            DbItemType dirType)
        {
            if (categoryNames == null || categoryNames.Length == 0)
                return Array.Empty<long>();
            // Insert into the primary, then add the missing ones to every other target.
            long[] categoryIds = BulkInsertCategoriesOnService(
                PluginDatabase, categoryNames, fullPaths,
                pathToKeyword, parentId, categoryLevel, dirType);

            for (int t = 1; t < _pluginDatabases.Count; t++)
            {
                var target = _pluginDatabases[t];
                try
                {
                    var existingOnTarget = GetExistingCategoriesOnService(
                        target.Service, categoryNames, fullPaths, dirType);
                    var insertNames = new List<string>();
                    var insertPaths = new List<string>();
                    for (int i = 0; i < categoryNames.Length; i++)
                    {
                        string key = CreateCategoryKey(
                            categoryNames[i], fullPaths[i], dirType);
                        if (!existingOnTarget.ContainsKey(key))
                        {
                            insertNames.Add(categoryNames[i]);
                            insertPaths.Add(fullPaths[i]);
                        }
                    }
                    if (insertNames.Count > 0)
                        BulkInsertCategoriesOnService(
                            target.Service, insertNames.ToArray(), insertPaths.ToArray(),
                            pathToKeyword, parentId, categoryLevel, dirType);
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex,
                        $"[Database] BulkInsertCategories failed on [{t}] {target}: {ex.Message}");
                }
            }

            return categoryIds;
        }

        /// <summary>
        /// Inserts AI categories into one database and returns their relation ids in
        /// input order; throws when any id is missing.
        /// </summary>
        private long[] BulkInsertCategoriesOnService(
            DbService service,
            string[] categoryNames,
            string[] fullPaths,
            Dictionary<string, string> pathToKeyword,
            long? parentId,
            int categoryLevel,
            DbItemType dirType)
        {
            // One timestamp is used for every relation row of this call. Step 4 uses it to pick
            // out the rows inserted now.
            long unixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string parentIdValue = parentId.HasValue ? parentId.Value.ToString() : "NULL";

            try
            {
                // 1. Insert the directory data rows
                var values = new List<string>();
                var parameters = new List<DbParameter>();

                for (int i = 0; i < categoryNames.Length; i++)
                {
                    // The full path goes into the HashData column.
                    values.Add($"(@path{i}, @fullPath{i})");
                    parameters.Add(service.DbConnector.GetDbParameter($"@path{i}", categoryNames[i]));
                    parameters.Add(service.DbConnector.GetDbParameter($"@fullPath{i}", fullPaths[i]));
                }

                string insertSql = $@"INSERT INTO {Tables.directorydata} ({Column.Path}, {Column.HashData})
                                  VALUES {string.Join(", ", values)}";

                service.DbConnector.UpdateTable(insertSql, parameters.ToArray());
                if (service.DbConnector.LastError != null)
                    throw new InvalidOperationException("Cannot insert AI categories.", service.DbConnector.LastError);

                // 2. Read back the ids of the directory data rows
                var selectParams = new List<DbParameter>();
                var selectConditions = new List<string>();

                for (int i = 0; i < categoryNames.Length; i++)
                {
                    selectConditions.Add($"({Column.Path} = @selPath{i} AND {Column.HashData} = @selFullPath{i})");
                    selectParams.Add(service.DbConnector.GetDbParameter($"@selPath{i}", categoryNames[i]));
                    selectParams.Add(service.DbConnector.GetDbParameter($"@selFullPath{i}", fullPaths[i]));
                }

                string getIdsSql = $@"SELECT {Column.ID}, {Column.Path}, {Column.HashData} as FullPath
                             FROM {Tables.directorydata}
                             WHERE {string.Join(" OR ", selectConditions)}";

                // Case-insensitive "name|fullPath" key. If the pair already existed before this
                // call, whichever matching row comes first keeps its id.
                var existingData = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
                using (var rows = service.DbConnector.GetTable(getIdsSql, selectParams.ToArray()))
                {
                    foreach (DataRow row in rows.Rows)
                    {
                        long id = row.Field<long>(Column.ID);
                        string path = row.Field<string>(Column.Path);
                        string fullPath = row.Field<string>("FullPath");
                        string mapKey = path + "|" + fullPath;
                        if (!existingData.ContainsKey(mapKey))
                        {
                            existingData[mapKey] = id;
                        }
                    }
                }

                var relationValues = new List<string>();
                var directoryIds = new long[categoryNames.Length];
                var relationParameters = new List<DbParameter>();

                // 3. Insert the directory relation rows
                for (int i = 0; i < categoryNames.Length; i++)
                {
                    // A missing keyword passes null to BuildSearchIndex.
                    string keyword = (pathToKeyword != null && pathToKeyword.TryGetValue(fullPaths[i], out var kw)) ? kw : null;
                    string checkKey = categoryNames[i] + "|" + fullPaths[i];
                    if (existingData.TryGetValue(checkKey, out long dataId))
                    {
                        string searchIndex = VelroRen.Core.Services.DbService.BuildSearchIndex(fullPaths[i], keyword);
                        // ListIndex holds the input position i. It is used below to return ids
                        // in input order.
                        relationValues.Add($"({i}, {categoryLevel}, {unixTime}, {(int)dirType}, {categoryLevel}, {parentIdValue}, {dataId}, @searchIndex{i})");
                        relationParameters.Add(service.DbConnector.GetDbParameter($"@searchIndex{i}", searchIndex));
                    }
                    else
                    {
                        // A category without a data id is left out of the relation insert. Its
                        // slot stays 0 and the check before the return throws.
                        System.Console.WriteLine("WARN: DirectoryDataId not found for " + categoryNames[i]);
                    }
                }

                if (relationValues.Count > 0)
                {
                    string relSql = $@"INSERT INTO {Tables.directory}
                                    ({Column.ListIndex}, {Column.Category}, {Column.Timestamp}, {Column.DirectoryType},
                                    {Column.AiLevel}, {Column.ParentId}, {Column.DirectoryDataId}, {Column.SearchIndex})
                                    VALUES {string.Join(", ", relationValues)}";

                    service.DbConnector.UpdateTable(relSql, relationParameters.ToArray());
                    if (service.DbConnector.LastError != null)
                        throw new InvalidOperationException("Cannot insert AI categories.", service.DbConnector.LastError);

                    // 4. Read back the relation ids in insertion order
                    string dataIds = string.Join(",", existingData.Values);
                    string getRelIdsSql = $@"SELECT {Column.ID}, {Column.DirectoryDataId}
                                    FROM {Tables.directory}
                                    WHERE {Column.DirectoryDataId} IN ({dataIds})
                                      AND {Column.DirectoryType} = {(int)dirType}
                                      AND {Column.Timestamp} = {unixTime}
                                    ORDER BY {Column.ListIndex}, {Column.ID}";

                    using (var rows = service.DbConnector.GetTable(getRelIdsSql))
                    {
                        int index = 0;
                        foreach (DataRow row in rows.Rows)
                        {
                            // Extra rows beyond the requested count are ignored.
                            if (index < directoryIds.Length)
                            {
                                directoryIds[index] = row.Field<long>(Column.ID);
                                index++;
                            }
                        }
                    }
                }

                // Every requested category must have received an id.
                if (service.DbConnector.LastError != null ||
                    directoryIds.Any(id => id <= 0))
                    throw new InvalidOperationException(
                        "AI category insertion did not return all IDs.",
                        service.DbConnector.LastError);

                return directoryIds;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ERROR: Bulk insert categories failed: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Writes the colors of a file. Uses the given transaction when one is passed;
        /// otherwise opens and commits its own.
        /// </summary>
        public static void InsertOrUpdateColors(
            SQLiteConnection connection,
            int fileDataId,
            List<(int R, int G, int B, int A)> colors,
            SQLiteTransaction externalTransaction = null)
        {
            // Writes one row per color, keyed by file id and list position, and replaces rows with
            // the same key. An empty list does nothing. A caller's transaction is left for the
            // caller to finish, while an own transaction is committed, or rolled back and rethrown
            // on error.
            if (colors == null || colors.Count == 0) return;

            bool ownTransaction = externalTransaction == null;
            var transaction = ownTransaction ? connection.BeginTransaction() : externalTransaction;

            try
            {
                using (var cmd = new SQLiteCommand(
                    $@"
                INSERT OR REPLACE INTO {Tables.imageColors} (
                    {Column.FileDataId}, {Column.ColorIndex}, {Column.L}, {Column.A}, {Column.B}, {Column.Percent}, {Column.SqrLab}, {Column.IsChromatic}
                )
                VALUES (@{Column.FileDataId}, @{Column.ColorIndex}, @{Column.L}, @{Column.A}, @{Column.B}, @{Column.Percent}, @{Column.SqrLab}, @{Column.IsChromatic});",
                    connection, transaction))
                {
                    // The parameters are declared once and only their values change per color, so
                    // the statement is reused for every row.
                    cmd.Parameters.Add($"@{Column.FileDataId}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.ColorIndex}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.L}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.A}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.B}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.Percent}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.SqrLab}", DbType.Int32);
                    cmd.Parameters.Add($"@{Column.IsChromatic}", DbType.Int32);

                    for (int i = 0; i < colors.Count; i++)
                    {
                        // The tuple's R, G, B and A values are stored in the L, A, B and Percent
                        // columns, and ColorIndex is the position in the list.
                        var (r, g, b, a) = colors[i];
                        // For example, (10, 20, 30) gives 100 + 400 + 900 = 1400.
                        int sum = r * r + g * g + b * b;
                        // 1 when g² + b² is at least 10000: g = 60, b = 80 gives 3600 + 6400 =
                        // 10000 and thus 1, while g = 0, b = 50 gives 2500 and thus 0.
                        int isGrayscale = (g * g + b * b >= 10000) ? 1 : 0;

                        cmd.Parameters[$"@{Column.FileDataId}"].Value = fileDataId;
                        cmd.Parameters[$"@{Column.ColorIndex}"].Value = i;
                        cmd.Parameters[$"@{Column.L}"].Value = r;
                        cmd.Parameters[$"@{Column.A}"].Value = g;
                        cmd.Parameters[$"@{Column.B}"].Value = b;
                        cmd.Parameters[$"@{Column.Percent}"].Value = a;
                        cmd.Parameters[$"@{Column.SqrLab}"].Value = sum;
                        cmd.Parameters[$"@{Column.IsChromatic}"].Value = isGrayscale;

                        cmd.ExecuteNonQuery();
                    }
                }

                if (ownTransaction)
                    transaction.Commit();
            }
            catch (Exception ex)
            {
                // Only a transaction opened here is rolled back. The exception is rethrown in
                // every case, so the caller can roll back its own.
                if (ownTransaction)
                    transaction.Rollback();

                Console.WriteLine($"WARN: Error inserting colors for FileDataId={fileDataId}: {ex.Message}");
                throw;
            }
            finally
            {
                if (ownTransaction)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Deletes every color row of one file, inside the caller's transaction when one is given.
        /// </summary>
        public static void DeleteColors(
            SQLiteConnection connection,
            int fileDataId,
            SQLiteTransaction transaction = null)
        {
            using (var cmd = new SQLiteCommand(
                $"DELETE FROM {Tables.imageColors} WHERE {Column.FileDataId} = @fileDataId",
                connection, transaction))
            {
                cmd.Parameters.AddWithValue("@fileDataId", fileDataId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds a preview image for each file id with one batch query.
        /// </summary>
        public Dictionary<string, string> GetPreviewsBatch(Dictionary<string, long> fileToIdMap, Column parentColumn = Column.ParentFileId)
        {
            // Fetches the gallery shortcuts of every id from the primary in one call and keeps,
            // per file, the first one with a known image extension. Files with id ≤ 0 or without
            // such a preview get no entry.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (fileToIdMap == null || fileToIdMap.Count == 0) return result;

            var fileIds = fileToIdMap.Values.Where(id => id > 0).Distinct().ToList();
            var allPreviews = PluginDatabase.GetGalleryShortCutsBatch(fileIds, parentColumn);

            var thumbExtensions = Formats.GetKnownImageFormats();
            foreach (var kvp in fileToIdMap)
            {
                var filePath = kvp.Key;
                var fileId = kvp.Value;

                if (fileId > 0 && allPreviews.TryGetValue(fileId, out var previews) && previews != null && previews.Any())
                {
                    var thumb = previews.FirstOrDefault(f => thumbExtensions.Any(ext => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)));
                    if (!string.IsNullOrEmpty(thumb))
                    {
                        result[filePath] = thumb;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Upserts the given directories with the state and the current time into the category's
        /// State and Updated columns, for example StateModels and UpdatedModels for Models. The
        /// list is normalized in place, which changes the caller's entries. MySQL targets write
        /// their own cache table, and each SQLite target writes the local temp store.
        /// </summary>
        public void AddCacheDirectories(List<string> directories, DbCategory assetType, CacheState state)
        {
            if (directories == null || directories.Count == 0) return;

            for (int i = 0; i < directories.Count; i++)
            {
                var path = directories[i];
                // Drive roots such as "C:\" stay as they are. Other paths become full paths
                // without a trailing separator, so "D:\a\b\" becomes "D:\a\b".
                if (Path.GetPathRoot(path) != path)
                    directories[i] = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            long updatedTime = TimeUtils.UnixTime.GetNowUnixTimestamp();
            string updatedColumn = "Updated" + assetType.ToString();
            string stateColumn = "State" + assetType.ToString();

            ForEachDatabase(target =>
            {
                // With two SQLite targets the local table receives the same upsert twice, which
                // leaves one row per path.
                var svc = GetDbConnectorForTarget(target);
                // One parameter list serves all chunks. Names are built from start + i, so they
                // stay unique across the queries sent together.
                var parameters = new List<DbParameter>(directories.Count);
                var queries = new List<string>();

                for (int start = 0; start < directories.Count; start += 500)
                {
                    int batchSize = Math.Min(500, directories.Count - start);
                    var valueParts = new List<string>(batchSize);

                    for (int i = 0; i < batchSize; i++)
                    {
                        string paramName = $"@{Column.Path}{start + i}";
                        parameters.Add(svc.DbConnector.GetDbParameter(paramName, directories[start + i]));
                        // The timestamp is written as a quoted literal, so only the path is a
                        // bound parameter.
                        valueParts.Add($"({paramName},'{updatedTime}',{(int)state})");
                    }

                    if (svc is MySqlService)
                    {
                        queries.Add(
                            $"INSERT INTO {Tables.ai_directoriescache} ({Column.Path},{updatedColumn},{stateColumn}) " +
                            $"VALUES {string.Join(",", valueParts)} " +
                            $"ON DUPLICATE KEY UPDATE {updatedColumn}='{updatedTime}',{stateColumn}={(int)state}");
                    }
                    else
                    {
                        queries.Add(
                            $"INSERT INTO {Tables.ai_directoriescache} ({Column.Path},{updatedColumn},{stateColumn}) " +
                            $"VALUES {string.Join(",", valueParts)} " +
                            $"ON CONFLICT({Column.Path}) DO UPDATE SET " +
                            $"{updatedColumn}=excluded.{updatedColumn}," +
                            $"{stateColumn}=excluded.{stateColumn}");
                    }
                }

                svc.DbConnector.UpdateTable(queries, parameters, true);
            });
        }

        /// <summary>
        /// Removes Completed cache entries, either all of them or those of the given directories.
        /// </summary>
        public void ResetCompletedDirectories(DbCategory assetType, List<string> directories = null)
        {
            // Deletes only Completed entries of this category in the store chosen by
            // GetDbConnector, either all of them or those of the given directories. The given list
            // is normalized in place, as in AddCacheDirectories.
            string stateColumn = $"State{assetType}";
            var svc = GetDbConnector();

            if (directories == null || directories.Count == 0)
            {
                svc.DbConnector.UpdateTable(
                    $"DELETE FROM {Tables.ai_directoriescache} WHERE {stateColumn} = {(int)CacheState.Completed};");
                return;
            }

            for (int i = 0; i < directories.Count; i++)
            {
                var path = directories[i];
                if (Path.GetPathRoot(path) != path)
                    directories[i] = Path.GetFullPath(path)
                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            var parameters = new List<DbParameter>();
            var paramNames = new List<string>();

            for (int i = 0; i < directories.Count; i++)
            {
                var paramName = $"@rp{i}";
                parameters.Add(svc.DbConnector.GetDbParameter(paramName, directories[i]));
                paramNames.Add(paramName);
            }

            var sql = $"DELETE FROM {Tables.ai_directoriescache} " +
                      $"WHERE {stateColumn} = {(int)CacheState.Completed} " +
                      $"AND {Column.Path} IN ({string.Join(",", paramNames)});";

            svc.DbConnector.UpdateTable(
                new List<string> { sql },
                parameters,
                true);
        }

        /// <summary>
        /// Removes the Processing and Completed cache entries of the category.
        /// </summary>
        public void ResetProcessingCache(DbCategory assetType)
        {
            // Clears both Processed and Completed entries of this category, but only in the store
            // chosen by GetDbConnector.
            string stateColumn = $"State{assetType}";
            var svc = GetDbConnector();
            svc.DbConnector.UpdateTable(
                $"DELETE FROM {Tables.ai_directoriescache} " +
                $"WHERE {stateColumn} IN ({(int)CacheState.Processed},{(int)CacheState.Completed});");
        }

        /// <summary>
        /// Records the given files in the temporary database as models without a preview.
        /// </summary>
        public void MarkModelsWithoutPreview(IReadOnlyCollection<string> paths)
        {
            // Stores the given files in the temp store with the Models category and the
            // ModelWithoutPreview classification. The next sync copies them to the targets. Any
            // error rolls the transaction back and is logged, and nothing is rethrown.
            if (paths == null || paths.Count == 0) return;
            using (var connection = GetConnection())
            {
                connection.Open();
                using (var tx = connection.BeginTransaction())
                {
                    try
                    {
                        foreach (var path in paths)
                        {
                            // Each file is stored with the Models category and then marked
                            // ModelWithoutPreview. Sync copies both values.
                            var tuple = InsertOrGetFileData(connection, path, String.Empty, DbCategory.Models);
                            // When InsertOrGetFileData failed and returned -1, this UPDATE matches
                            // no row.
                            using (var cmd = new SQLiteCommand(
                                $"UPDATE {Tables.filedata} " +
                                $"SET {Column.HasClassification} = {(int)Classification.ModelWithoutPreview} " +
                                $"WHERE {Column.ID} = {tuple.Item1}", connection))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        Prinotix.Proxy.Logging.Instance.Error(ex,
                            "[Database] MarkModelsWithoutPreview failed");
                        try { tx.Rollback(); } catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Cached directories in the given states, read from the State/Updated columns of the category.
        /// </summary>
        public string[] GetCacheDirectories(CacheState[] cacheStates, DbCategory assetType, bool checkDate)
        {
            // Reads the cache entries of the category whose state is in the given list. Without
            // checkDate every match is returned.
            if (cacheStates == null || cacheStates.Length == 0)
                return Array.Empty<string>();

            string updatedCol = "Updated" + assetType.ToString();
            string stateCol = "State" + assetType.ToString();
            string states = string.Join(",", cacheStates.Select(s => ((long)s).ToString()));

            string query = $@"
                    SELECT {Column.Path}, {stateCol}, {updatedCol}
                    FROM {Tables.ai_directoriescache}
                    WHERE {stateCol} IN ({states})";

            using (var dt = GetDbConnector().DbConnector.GetTable(query))
            {
                var directories = new List<string>();
                // With checkDate, Processing entries count only once they are older than an hour.
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600;
                foreach (DataRow row in dt.Rows)
                {
                    string path = row.Field<string>(Column.Path);
                    long state = row.Field<long>(stateCol);
                    long updatedRaw = row.Field<long>(updatedCol);

                    bool shouldInclude = !checkDate ||
                        (state != (long)CacheState.Processed || updatedRaw < now);

                    if (shouldInclude)
                    {
                        directories.Add(path);
                    }
                }
                return directories.ToArray();
            }
        }

        /// <summary>
        /// A MySQL primary keeps its own cache table, while a SQLite primary uses the temp store's
        /// table. That table is recreated at startup, so SQLite cache entries do not outlive the
        /// process.
        /// </summary>
        private DbService GetDbConnector()
        {
            return PluginDatabase is MySqlService ? PluginDatabase : Service;
        }

        /// <summary>
        /// Same rule as GetDbConnector, applied to one target instead of the primary.
        /// </summary>
        private DbService GetDbConnectorForTarget(DatabaseTarget target)
        {
            return target.Service is MySqlService ? target.Service : Service;
        }
        /// <summary>
        /// Disposes every target service and the temp store service, and empties the target list.
        /// </summary>
        public void Dispose()
        {
            foreach (var target in _pluginDatabases)
                target.Service?.Dispose();
            _pluginDatabases.Clear();
            Service?.Dispose();
        }

        /// <summary>
        /// Wipes <c>ai_directoriescache</c> on every AI store and the temporary
        /// <c>filedata</c>, <c>file</c> and <c>imageColors</c> tables.
        /// </summary>
        /// <param name="reason">Reason written to the log.</param>
        public void ResetScanCache(string reason = null)
        {
            // Clears the directory cache on each MySQL target and once in the local store, then
            // empties the temp file, color and filedata tables. The reset flag and the id maps are
            // cleared even if a delete failed.
            Prinotix.Proxy.Logging.Instance.Info(
                $"[Database] Resetting scan cache ({Tables.ai_directoriescache} + temp " +
                $"{Tables.filedata}/{Tables.file}/{Tables.imageColors}). Reason: {reason ?? "manual"}");

            bool sharedWipeDone = false;
            foreach (var target in _pluginDatabases)
            {
                // MySQL targets hold their own cache table, so each one is cleared separately. A
                // failure is logged and the loop continues.
                if (target.Service is MySqlService)
                {
                    try
                    {
                        target.Service.DbConnector.UpdateTable(
                            $"DELETE FROM {Tables.ai_directoriescache};");
                    }
                    catch (Exception ex)
                    {
                        Prinotix.Proxy.Logging.Instance.Error(ex,
                            $"[Database] Failed to clear {Tables.ai_directoriescache} on {target}");
                    }
                    continue;
                }
                // SQLite targets share the local cache table; clear it once.
                if (!sharedWipeDone)
                {
                    try
                    {
                        Service.DbConnector.UpdateTable(
                            $"DELETE FROM {Tables.ai_directoriescache};");
                        sharedWipeDone = true;
                    }
                    catch (Exception ex)
                    {
                        Prinotix.Proxy.Logging.Instance.Error(ex,
                            $"[Database] Failed to clear SQLite {Tables.ai_directoriescache}");
                    }
                }
            }
            // With no targets at all, the loop never cleared the local table, so it is cleared
            // here.
            if (!sharedWipeDone && _pluginDatabases.Count == 0)
            {
                try
                {
                    Service.DbConnector.UpdateTable(
                        $"DELETE FROM {Tables.ai_directoriescache};");
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex,
                        $"[Database] Failed to clear SQLite {Tables.ai_directoriescache} (fallback)");
                }
            }

            // Clear the temporary tables
            try
            {
                Service.DbConnector.UpdateTable(new List<string>
                {
                    $"DELETE FROM {Tables.file};",
                    $"DELETE FROM {Tables.imageColors};",
                    $"DELETE FROM {Tables.filedata};"
                }, new List<DbParameter>(), true);
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex,
                    $"[Database] Failed to clear temp {Tables.filedata}/{Tables.file}/{Tables.imageColors}");
            }

            // Clearing the flag stops the next sync pass from resetting again. Invalidating the
            // maps makes the next pass build them fresh.
            NeedsCacheReset = false;
            InvalidateSyncIdMapCaches(reason ?? "ResetScanCache");
        }

        /// <summary>
        /// Removes the cache entries of the given directories and their subdirectories
        /// so they are scanned again.
        /// </summary>
        public void ClearScanCacheForDirectories(List<string> directories)
        {
            // Deletes cache entries of each directory and every path below it, so those
            // directories are scanned again. Paths are normalized first, and unparsable or
            // duplicate ones are dropped.
            if (directories == null || directories.Count == 0) return;
            var paths = directories
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(d =>
                {
                    try
                    {
                        return Path.GetFullPath(d).TrimEnd(
                            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    }
                    catch { return null; }
                })
                .Where(d => !String.IsNullOrEmpty(d))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (paths.Count == 0) return;

            Prinotix.Proxy.Logging.Instance.Info(
                $"[Database] ClearScanCacheForDirectories: {paths.Count} dir(s)");

            // Every MySQL target plus the local SQLite cache once.
            var services = new List<DbService>();
            bool sharedDone = false;
            foreach (var t in _pluginDatabases)
            {
                if (t.Service is MySqlService)
                {
                    services.Add(t.Service);
                    continue;
                }
                if (!sharedDone)
                {
                    services.Add(Service);
                    sharedDone = true;
                }
            }
            // With no SQLite target the local table is still cleared, as ResetScanCache does.
            if (!sharedDone) services.Add(Service);

            foreach (var svc in services)
            {
                try
                {
                    // Chunks of 200 directories use two parameters each, 400 per statement.
                    for (int start = 0; start < paths.Count; start += 200)
                    {
                        var chunk = paths.GetRange(start, Math.Min(200, paths.Count - start));
                        var parameters = new List<DbParameter>(chunk.Count * 2);
                        var conditions = new List<string>(chunk.Count * 2);

                        for (int i = 0; i < chunk.Count; i++)
                        {
                            string rawPath = chunk[i];
                            // Exact match plus a LIKE prefix match for subdirectories, with '|' as escape character.
                            string escaped = rawPath
                                .Replace("|", "||")
                                .Replace("%", "|%")
                                .Replace("_", "|_");
                            string exactName = $"@cde{i}";
                            parameters.Add(svc.DbConnector.GetDbParameter(exactName, rawPath));
                            conditions.Add($"{Column.Path} = {exactName}");
                            string prefixName = $"@cdl{i}";
                            parameters.Add(svc.DbConnector.GetDbParameter(
                                prefixName, escaped + Path.DirectorySeparatorChar + "%"));
                            conditions.Add($"{Column.Path} LIKE {prefixName} ESCAPE '|'");
                        }

                        string sql = $"DELETE FROM {Tables.ai_directoriescache} WHERE {string.Join(" OR ", conditions)};";
                        svc.DbConnector.UpdateTable(
                            new List<string> { sql },
                            parameters,
                            true);
                    }
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex,
                        $"[Database] Failed to clear {Tables.ai_directoriescache} for directories on service");
                }
            }
        }

        /// <summary>
        /// Removes the AI category directories and their file links from a target
        /// after a failed import.
        /// </summary>
        internal void RemoveFailedAiCategories(DatabaseTarget target)
        {
            // Deletes all AI category directories of the target, with their file links and any
            // directorydata rows no longer used by a directory. It then refreshes the target's
            // cache and drops the id maps. A read or delete error throws.
            var connector = target.Service.DbConnector;
            int[] aiTypes = (int[])Enum.GetValues(typeof(AIFavoritesType));
            string aiTypesList = string.Join(",", aiTypes);

            using (var aiDirs = connector.GetTable(
                $"SELECT {Column.ID}, {Column.DirectoryDataId} FROM {Tables.directory} WHERE {Column.DirectoryType} IN ({aiTypesList})"))
            {
                if (connector.LastError != null || aiDirs == null)
                    throw new InvalidOperationException(
                        "Cannot read partial AI categories.",
                        connector.LastError);
                if (aiDirs.Rows.Count == 0)
                    return;

                string aiDirIds = string.Join(",",
                    aiDirs.Rows.Cast<DataRow>().Select(row => row.Field<long>(Column.ID)));
                string dataItemIds = string.Join(",",
                    aiDirs.Rows.Cast<DataRow>()
                        .Select(row => row.Field<long>(Column.DirectoryDataId))
                        .Distinct());

                // The order matters: links before directories, then data rows. The NOT IN test
                // keeps data rows that other directories still use.
                foreach (string cleanup in new[] {
                    $"DELETE FROM {Tables.file} WHERE {Column.ParentId} IN ({aiDirIds});",
                    $"DELETE FROM {Tables.directory} WHERE {Column.ID} IN ({aiDirIds});",
                    $"DELETE FROM {Tables.directorydata} WHERE {Column.ID} IN ({dataItemIds}) AND {Column.ID} NOT IN (SELECT {Column.DirectoryDataId} FROM {Tables.directory} WHERE {Column.DirectoryDataId} IS NOT NULL);"
                })
                {
                    connector.UpdateTable(cleanup);
                    if (connector.LastError != null)
                        throw new InvalidOperationException(
                            "Cannot remove partial AI categories.",
                            connector.LastError);
                }
            }

            // The maps may hold ids of the directories just deleted, so they are invalidated.
            target.Service.UpdateCache();
            InvalidateSyncIdMapCaches("failed AI category import");
        }

        /// <summary>
        /// Tells whether the target already holds AI category directories.
        /// </summary>
        public bool HasAiCategories(DatabaseTarget target)
        {
            // Counts directories with an AIFavoritesType type in the target. A null target or
            // service gives false.
            if (target?.Service == null) return false;

            int[] aiTypes = (int[])Enum.GetValues(typeof(AIFavoritesType));
            string aiTypesList = string.Join(",", aiTypes);
            string sql =
                $"SELECT COUNT(*) FROM {Tables.directory} " +
                $"WHERE {Column.DirectoryType} IN ({aiTypesList})";

            try
            {
                using (var dt = target.Service.DbConnector.GetTable(sql))
                {
                    if (target.Service.DbConnector.LastError != null || dt == null)
                        throw new InvalidOperationException(
                            "Cannot check existing AI categories.",
                            target.Service.DbConnector.LastError);
                    if (dt.Rows.Count == 0)
                        return false;
                    return Convert.ToInt64(dt.Rows[0][0]) > 0;
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex,
                    $"[Database] HasAiCategories check failed for {target}");
                // A failed check reports true, so callers treat an unreadable target as one that
                // already holds categories.
                return true;
            }
        }
    }
}
