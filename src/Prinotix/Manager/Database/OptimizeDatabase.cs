/*
 * Cleans up the tree database: removes records for directories or files no longer on disk and
 * orphaned records, or rebuilds the database. Start picks the mode; the cleanup modes run on a
 * BackgroundWorker whose DoWork calls RemoveMissing, the orphan removal and
 * RemoveExcessiveDirectoryData in turn, reporting progress and checking for cancellation between
 * steps. When the worker ends, or at once for Optimize, OnComplete runs the rebuild if that mode
 * was chosen and raises Complete. The missing count and failure flag are written during the run
 * and read by callers after Complete; triggers on the connector are switched off around deletions
 * and restored afterward.
 */
namespace Prinotix.Manager.Database
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Threading;
    using Prinotix.Classes.Extensions;
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.Settings;
    using VelroRen.Core.Helpers;
    using VelroRen.Core.Types;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    class OptimizeDatabase
    {
        private readonly TreeDataBase _database;
        private readonly VelroRen.Core.Contracts.SQLAbsConnector _connector;
        /// <summary>
        /// Mode of the current run; OnComplete checks it to decide whether to run the rebuild.
        /// </summary>
        private OptimizeDb _optimizeDb;
        private int _missingCount;
        /// <summary>
        /// Written on the worker thread and read from others; true when a cleanup update reported
        /// failure.
        /// </summary>
        private volatile bool _cleanupFailed;
        /// <summary>
        /// True when the MySQL rebuild was queued to the thread pool, so it may still be running
        /// after Complete is raised.
        /// </summary>
        private bool _optimizeStartedInBackground;
        private BackgroundWorker worker;

        public enum OptimizeDb
        {
            [System.ComponentModel.Description("Optimize Database (rebuild, slow)")]
            Optimize,

            [System.ComponentModel.Description("Remove Missing Directories")]
            RemoveMissingDirs,

            [System.ComponentModel.Description("Remove Missing Directories & Files")]
            RemoveMissingDirsFiles,

            [System.ComponentModel.Description("Remove Orphaned Records")]
            RemoveOrphanedRecords
        }


        public OptimizeDatabase(TreeDataBase database)
        {
            _database = database;
            _connector = database.GetDbService().DbConnector;
        }

        #region EventHandlers

        public event EventHandler<RunWorkerCompletedEventArgs> Complete;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        #endregion

        public int MissingCount
        {
            get { return _missingCount; }
        }

        public OptimizeDb OptimizeType
        {
            get { return _optimizeDb; }
        }

        public bool CleanupFailed
        {
            get { return _cleanupFailed; }
        }

        public bool OptimizeStartedInBackground
        {
            get { return _optimizeStartedInBackground; }
        }

        #region Public Methods

        /// <summary>
        /// Start the Clean up
        /// </summary>
        public void Start(OptimizeDb optimizeDb)
        {
            _optimizeDb = optimizeDb;
            _missingCount = 0;
            _cleanupFailed = false;
            _optimizeStartedInBackground = false;

            // An idle previous worker is disposed; a busy one is not touched, and the field then
            // points only at the new worker.
            if (worker != null && !worker.IsBusy) {
                worker.Dispose();
            }

            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            // The cleanup modes do their work on the worker. Optimize takes the else branch, so
            // its rebuild runs synchronously inside OnComplete on the caller's thread, with empty
            // completion arguments.
            if (optimizeDb.HasAnyEnum(OptimizeDb.RemoveMissingDirs,
                OptimizeDb.RemoveMissingDirsFiles,
                OptimizeDb.RemoveOrphanedRecords)) {
                worker.DoWork += OptimizeDatabase_DoWork;
                worker.RunWorkerCompleted += OptimizeDatabase_RunWorkerCompleted;
                worker.ProgressChanged += Worker_ProgressChanged;
                worker.RunWorkerAsync();
            } else {
                OnComplete(new RunWorkerCompletedEventArgs(null, null, false));
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Stop the Clean up
        /// </summary>
        public void Stop()
        {
            // Only asks for cancellation; DoWork and RemoveMissing poll CancellationPending
            // between items and return early.
            if (worker != null && worker.IsBusy) {
                worker?.CancelAsync();
            }
        }

        #endregion

        #region Private Methods

        private void OnComplete(RunWorkerCompletedEventArgs e)
        {
            // Error is null on the synchronous Optimize path, so only failures from the worker get
            // logged here.
            if (e?.Error != null) {
                Proxy.Logging.Instance.Error(e.Error, "OptimizeDatabase: background work failed");
            }

            if (_optimizeDb == OptimizeDb.Optimize) {
                RunOptimize();
            }

            Complete?.Invoke(this, e);
        }

        private void RunOptimize()
        {
            // The outer maintenance scope covers the cleanup and the start of the rebuild. For
            // MySQL a second scope is opened and handed to the thread-pool item, which disposes it
            // in finally, so maintenance stays on until the background rebuild ends even though
            // the outer scope closes first.
            using (_connector.BeginMaintenance()) {
                // The rebuild goes ahead even when this cleanup fails; the result only sets
                // CleanupFailed.
                _cleanupFailed = !RemoveExcessiveDirectoryData();
                _connector.DisableTriggers = true;
                if (_connector is VelroRen.Core.Connectors.MySqlConnector) {
                    _optimizeStartedInBackground = true;
                    var optimizeScope = _connector.BeginMaintenance();
                    ThreadPool.QueueUserWorkItem(o => {
                        try {
                            _connector.OptimizeDatabase(true);
                        } catch (Exception optEx) {
                            Proxy.Logging.Instance.Error(optEx);
                        } finally {
                            optimizeScope.Dispose();
                        }
                    });
                } else {
                    _connector.OptimizeDatabase(true);
                }
                Thread.Sleep(1500);
                _connector.DisableTriggers = false;
            }
        }

        private void OptimizeDatabase_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try {
                OnComplete(e);
            } catch (Exception ex) {
                Proxy.Logging.Instance.Error(ex);
            }
        }

        /// <summary>
        /// For the directory modes, unreferenced directory paths are pruned before the missing
        /// scan. The orphan removal runs on each DoWork call unless cancellation is pending, and
        /// the final prune runs only if nothing failed and no cancel is pending. e.Cancel then lets
        /// RunWorkerCompleted see that the run was cancelled.
        /// </summary>
        private void OptimizeDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_optimizeDb.HasAnyEnum(OptimizeDb.RemoveMissingDirs,
                OptimizeDb.RemoveMissingDirsFiles)) {
                RemoveExcessiveDirectoryData();
                _missingCount = RemoveMissing(_optimizeDb);
            }

            if (!worker.CancellationPending) {
                worker.ReportProgress(0, Resources.Preferences_ProgressOrphanRecords);
                // The two callbacks let the orphan removal stop on cancellation and report its own
                // percentages through the worker.
                _cleanupFailed = !_database.GetDbService().RemoveFiledataOrphans(() => worker.CancellationPending,
                    percent => worker.ReportProgress(percent));
            }

            if (!worker.CancellationPending && !_cleanupFailed) {
                _cleanupFailed = !RemoveExcessiveDirectoryData();
            }

            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// Counts the missing directories and files as each batch of them is handled; on
        /// cancellation it returns the count reached so far.
        /// </summary>
        private int RemoveMissing(OptimizeDb optimizeDb)
        {
            int missingCount = 0;

            #region Local Function

            // Deletes files in batches of at most 850, one parameter per path, joined with OR,
            // each inside its own maintenance scope. The list is cleared at the end so the caller
            // can keep filling it; the caller flushes at 850 entries, which makes each of those
            // flushes a single batch.
            void RemoveMissingFiles(List<string> missingFiles)
            {
                if (missingFiles.Count <= 0) return;

                Proxy.Logging.Instance.Debug(
                    $"missingFiles ({missingFiles.Count}): {missingFiles.First()}\n{missingFiles.Last()}");

                foreach (var enumerable in missingFiles.Chunk(850)) {
                    var tempList = new List<string>();
                    var dbParameters = new List<DbParameter>();
                    var list = enumerable.ToList();
                    missingCount += list.Count;
                    if (worker.CancellationPending) return;


                    for (int j = 0; j < list.Count; j++) {
                        var filePath = list[j];
                        var dbParameter = _connector.GetDbParameter($"@{Column.Path}{j}", filePath);
                        dbParameters.Add(dbParameter);
                        
                        tempList.Add($"{Column.Path} = @{Column.Path}{j}");
                    }
                    
                    var deleteQuery = $"DELETE FROM {Tables.filedata} WHERE " + string.Join(" OR ", tempList);
                    using (_connector.BeginMaintenance()) {
                        _connector.UpdateTable(deleteQuery, dbParameters, timeOut: 600);
                    }
                }

                
                missingFiles.Clear();
            }

            // Removes color rows whose DbIndex matches no directory ID, and only when that table
            // exists.
            void ClearMissinNodeColorData()
            {
                if ( _connector.IsTableExist("nodeColordata")) {
                    var eachrowupdate = $"DELETE FROM {"nodeColordata"} WHERE DbIndex NOT IN (SELECT {Column.ID} FROM {Tables.directory})";
                    using (_connector.BeginMaintenance()) {
                        _connector.UpdateTable(eachrowupdate, null, true, timeOut: 600);
                    }
                }
            }

            #endregion

            if (worker.CancellationPending) return missingCount;

            // The pattern matches paths that contain a backslash; since '|' is the escape
            // character, the backslash is taken literally.
            var q = $"SELECT {Column.Path} FROM {Tables.directorydata} WHERE {Column.Path} LIKE '{"%\\%"}' ESCAPE '|' ORDER BY {Column.Path}";
            List<string> paths = new List<string>();
            using (var dt = _connector.GetTable(q)) {
                if (dt != null) {
                    paths = (from row in dt.AsEnumerable() select row.Field<string>(Column.Path)).ToList();
                }
            }
            // Case-insensitive ordinal order puts a directory before every path beneath it, since
            // a prefix sorts first, so once a directory is found missing its children are skipped
            // below.
            paths.Sort(StringComparer.OrdinalIgnoreCase);

            var missingDirs = new List<string>();
            int processedCount = 0;
            worker.ReportProgress(0, Resources.Preferences_ProgressMissingDirectories);
            _connector.DisableTriggers = true;
            try {
                foreach (string fileOrDirPath in paths) {
                    if (worker.CancellationPending) {
                        return missingCount;
                    }

                    // Only rooted paths are checked. The trailing backslash added before
                    // GetFullPath keeps a sibling such as C:\ab from counting as inside a missing
                    // C:\a.
                    if (IO.AssetPath.IsPathRooted(fileOrDirPath)) {
                        bool hasParent = false;
                        foreach (var missingDir in missingDirs) {
                            if (worker.CancellationPending) return missingCount;

                            if (IO.AssetPath.GetFullPath(fileOrDirPath + "\\").StartsWith(IO.AssetPath.GetFullPath(missingDir + "\\"))) {
                                hasParent = true;
                                break;
                            }
                        }

                        // Skipped children are not counted, so the percentage is checked paths
                        // over all paths: with 200 paths of which 50 are checked, the last report
                        // is 25.
                        if (!hasParent) {
                            if (!System.IO.Directory.Exists(fileOrDirPath) && !System.IO.File.Exists(fileOrDirPath)) {
                                Console.WriteLine("Missing: " + fileOrDirPath);
                                Proxy.Logging.Instance.Debug("Missing: " + fileOrDirPath);
                                missingDirs.Add(fileOrDirPath);
                            }

                            processedCount++;
                            var percent = 100 * processedCount / paths.Count;
                            worker.ReportProgress(percent);
                        }
                    }
                }

                if (missingDirs.Count > 0) {
                    // Batches of 100 missing directories, each adding two parameters, a LIKE
                    // prefix and an exact match, so one batch binds 200 parameters. The 'x' suffix
                    // keeps the two names apart, and '|', '%' and '_' are escaped with '|' so they
                    // match literally; for C:\a the LIKE value is the full form of C:\a\ followed
                    // by %.
                    foreach (var list in missingDirs.Chunk(100)) {
                        var tempList = new List<string>();
                        var dbParameters = new List<DbParameter>();
                        var lst = list.ToList();
                        missingCount += lst.Count;
                        DbParameter dbParameter;
                        for (int i = 0; i < lst.Count; i++) {
                            if (worker.CancellationPending)
                                return missingCount;

                            var path = lst[i];
                            // This value ends in "%" and is compared with LIKE, so it matches every
                            // stored path below the missing directory.
                            dbParameter = _connector.GetDbParameter($"@{Column.Path}{i}", Prinotix.IO.AssetPath.GetFullPath(path + "\\").Replace("|", "||").Replace("%", "|%").Replace("_", "|_") + "%");
                            dbParameters.Add(dbParameter);
                            tempList.Add($"{Column.Path} LIKE @{Column.Path}{i} ESCAPE '|'");

                            dbParameter = _connector.GetDbParameter($"@{Column.Path}{i}x", path);
                            dbParameters.Add(dbParameter);
                            tempList.Add($"{Column.Path} = @{Column.Path}{i}x");
                        }

                        // The matching directorydata IDs are fetched first; if none match, the
                        // batch is skipped and no filedata delete is issued for it either.
                        var deleteQuery =
                            $"SELECT {Column.ID} FROM {Tables.directorydata} WHERE " + string.Join(" OR ", tempList);
                        using (var dt = _connector.GetTable(deleteQuery, dbParameters)) {
                            if (dt == null || dt.Rows.Count <= 0) {
                                continue;
                            }

                            var intList = new List<long>();
                            foreach (DataRow row in dt.Rows) {
                                intList.Add(row.Field<long>(Column.ID));
                            }

                            using (_connector.BeginMaintenance()) {
                                if (intList.Count > 0) {
                                    deleteQuery =
                                        $"DELETE FROM {Tables.directorydata} WHERE {Column.ID} IN({string.Join(",", intList)})";
                                    _connector.UpdateTable(deleteQuery, timeOut: 600);
                                }

                                // The same OR conditions and parameters are reused against
                                // filedata, removing file rows at or under each missing directory.
                                deleteQuery = $"DELETE FROM {Tables.filedata} WHERE " + string.Join(" OR ", tempList);
                                _connector.UpdateTable(deleteQuery, dbParameters, timeOut: 600);
                            }
                        }
                    }
                }

                paths.Clear();
                missingDirs.Clear();
                // Only RemoveMissingDirsFiles goes on to check single files; Distinct drops
                // repeated paths so each is checked once.
                if (optimizeDb == OptimizeDb.RemoveMissingDirsFiles) {
                    worker.ReportProgress(0, Resources.Preferences_ProgressMissingFiles);
                    paths = _database.GetPaths(Prinotix.DataBase.DbItemType.File);
                    paths.Sort(StringComparer.OrdinalIgnoreCase);

                    var pathsArray = paths.Distinct().ToArray();
                    var missingFiles = new List<string>();
                    processedCount = 0;
                    foreach (var file in pathsArray) {
                        if (worker.CancellationPending)
                            return missingCount;
                        // An exception from the existence check is logged and the path is still
                        // counted as processed.
                        try {
                            if (!System.IO.File.Exists(file)) {
                                missingFiles.Add(file);
                                if (missingFiles.Count >= 850)
                                    RemoveMissingFiles(missingFiles);
                            }
                        } catch (Exception ex) {
                            Proxy.Logging.Instance.Error(ex);
                        }

                        processedCount++;
                        // Progress goes out every fifth file and only when above zero: with 1000
                        // files the fifth gives 0 and is skipped, the tenth gives 1.
                        if (processedCount % 5 == 0) {
                            var percent = 100 * processedCount / pathsArray.Length;
                            if (percent > 0)
                                worker.ReportProgress(percent);
                        }
                    }

                    // Flushes the files left below 850; an empty list returns at once.
                    RemoveMissingFiles(missingFiles);
                    ClearMissinNodeColorData();
                }
            }
            finally {
                // Triggers come back on for every exit from the try block, including the early
                // returns on cancellation.
                _connector.DisableTriggers = false;
            }

            return missingCount;
        }
        /// <summary>
        /// Deletes directory paths that no directory refers to. Returns false if the update fails.
        /// </summary>
        private bool RemoveExcessiveDirectoryData()
        {
            // The Temp names are aliases for the two tables inside the query, not separate tables.
            var t4t = $"{Tables.directorydata}Temp";
            var t2t = $"{Tables.directory}Temp";
            string query;
            // MySQL uses its multi-table DELETE with a LEFT JOIN; other databases delete by ID
            // through an IN subquery built on the same join.
            if (_connector is VelroRen.Core.Connectors.MySqlConnector) {
                query = $@"DELETE {t4t}
                                FROM {Tables.directorydata} {t4t}
                                LEFT JOIN {Tables.directory} {t2t} ON {t4t}.{Column.ID} = {t2t}.{Column.DirectoryDataId}
                                WHERE {t2t}.{Column.DirectoryDataId} IS NULL;";
            } else {
                query = $@"DELETE FROM {Tables.directorydata}
                                    WHERE {Column.ID} IN(
                                    SELECT {t4t}.{Column.ID}
                                    FROM {Tables.directorydata} {t4t}
                                    LEFT JOIN {Tables.directory} {t2t} ON {t4t}.{Column.ID} = {t2t}.{Column.DirectoryDataId}
                                    WHERE {t2t}.{Column.DirectoryDataId} IS NULL
                                    );";
            }
            // The caller's trigger state is saved and restored rather than forced to false, so the
            // delete leaves it as it found it.
            var prevIgnoreFileWatcherState = _connector.DisableTriggers;
            _connector.DisableTriggers = true;
            try {
                bool ok;
                using (_connector.BeginMaintenance()) {
                    ok = _connector.UpdateTable(query, timeOut: 600);
                }
                if (!ok) {
                    Proxy.Logging.Instance.Warn($"RemoveExcessiveDirectoryData failed: {_connector.LastError?.Message}");
                }
                return ok;
            }
            finally {
                _connector.DisableTriggers = prevIgnoreFileWatcherState;
            }
        }
        #endregion
    }
}
