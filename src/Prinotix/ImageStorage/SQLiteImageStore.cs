/*
 * Keeps a SQLite cache of JPEG thumbnails at up to three sizes, plus per-image metadata, keyed by
 * a SHA-256 hash of the normalized file path, behind one process-wide instance created lazily
 * after Initialize. Reads and writes share one connection, and the public write methods and
 * maintenance deletes take _writeSync. AddThumbs inserts or fills rows, and GetThumbs reads them
 * back while stamping LastAccessUtc, which age-based deletion keys on. Databases of at least 1 GiB
 * get a background pass per new install stamp and a time-boxed pass on close. A compacted copy
 * prepared by those passes is swapped in only at the next construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Prinotix.ImageStorage
{
    /// <summary>
    /// Only the private constructor creates an instance, reached through the Lazy that Initialize
    /// sets up, so one store is registered per process until Dispose clears it and Initialize runs
    /// again.
    /// </summary>
    public sealed class SQLiteImageStore : IDisposable
    {
        public enum OptionId
        {
            version
        }

        /// <summary>
        /// Cancelled by StopMaintenance; its token goes to the background install pass so deletes
        /// and compaction stop early when the store is disposed.
        /// </summary>
        private readonly CancellationTokenSource _maintenanceCts = new CancellationTokenSource();

        /// <summary>
        /// Size checks, free-space probing and the names of the compact copy, marker and lock files
        /// are all derived from this path.
        /// </summary>
        private string _dbPath;
        private Task _maintenanceTask;
        /// <summary>
        /// Set only while CompactInto runs VACUUM INTO, so StopMaintenance on another thread can
        /// cancel that long statement; volatile so that thread sees the current connection.
        /// </summary>
        private volatile SQLiteConnection _vacuumConn;
        /// <summary>
        /// A 0-or-1 gate switched with Interlocked and shared by the install pass and close
        /// maintenance, so at most one of them runs at a time and a second caller simply returns.
        /// </summary>
        private int _maintenanceRunning;

        /// <summary>
        /// Member names are used verbatim as SQL column names through interpolation and as reader
        /// ordinal lookups through nameof, so renaming one breaks existing database files.
        /// Declaration order matters too, because GetThumbs builds its SELECT list from it.
        /// </summary>
        private enum Column
        {
            PathHash,
            Path,
            Jpeg256,
            Jpeg512,
            Jpeg1024,
            LastSeenUtc,
            LastAccessUtc
        }

        /// <summary>
        /// Same rule as Column: the member names are the meta table's column names.
        /// </summary>
        private enum MetaColumn
        {
            PathHash,
            MetaName,
            MetaValue
        }

        /// <summary>
        /// Member names are the table names used in all SQL here.
        /// </summary>
        private enum Tables
        {
            thumbs,
            meta
        }

        /// <summary>
        /// Age limit in days, applied to LastAccessUtc by the automatic passes; 30 days is
        /// 2,592,000 seconds before now.
        /// </summary>
        private const int RetentionDays = 30;
        /// <summary>
        /// Close maintenance is skipped while the stored LastMaintenanceUtc is less than 3 × 86,400
        /// = 259,200 seconds old.
        /// </summary>
        private const int MaintenanceIntervalDays = 3;
        /// <summary>
        /// The install pass marks a compaction pending only when more than this many rows are past
        /// the retention age.
        /// </summary>
        private const int CompactMinRemoved = 100;
        /// <summary>
        /// Total wall-clock allowance for RunCloseMaintenance, shared by deletion, statistics and
        /// the final store_info write.
        /// </summary>
        private static readonly TimeSpan CloseDeleteBudget = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Rows selected and deleted per transaction in DeleteOldEntries; the write lock is
        /// released between batches.
        /// </summary>
        private const int DeleteBatchSize = 1000;
        /// <summary>
        /// Cap for one automatic pass; since it is checked before each 1000-row batch, a run stops
        /// after 50 full batches.
        /// </summary>
        private const int MaxAutoDeletePerRun = 50_000;
        /// <summary>
        /// 1 GiB. Smaller files skip automatic maintenance, and CompactInto also adds this amount
        /// as headroom to its free-space requirement.
        /// </summary>
        private const long MinDbSizeForMaintenance = 1024L * 1024L * 1024L;
        /// <summary>
        /// Busy timeout restored after close maintenance. The same value also sets the chunk size
        /// for hash lists in GetThumbs and the removal count above which CleanupMissingFiles
        /// vacuums.
        /// </summary>
        private const int DefaultBusyTimeoutMs = 5000;

        /// <summary>
        /// Key/value table for maintenance state; it is created on demand by EnsureStoreInfoTable
        /// or ApplyPendingCompact, not by the main schema.
        /// </summary>
        private const string StoreInfoTable = "store_info";
        private const string KeyLastMaintenanceUtc = "LastMaintenanceUtc";
        private const string KeyInstallStamp = "InstallStamp";
        private const string KeyCompactPending = "CompactPending";

        /// <summary>
        /// Side files next to the database: the VACUUM INTO copy, a marker written once that copy
        /// is complete, and a lock file opened with FileShare.None so preparing and swapping a copy
        /// never overlap, even across processes.
        /// </summary>
        private const string CompactSuffix = ".compact";
        private const string CompactReadySuffix = ".compact.ready";
        private const string CompactLockSuffix = ".compact.lock";

        /// <summary>
        /// Set by Initialize and cleared by Dispose; the Lazy defers opening the database until
        /// Instance is first read.
        /// </summary>
        private static Lazy<SQLiteImageStore> _instance;

        /// <summary>
        /// Null yields DateTime.MinValue; otherwise the text is parsed with the current culture and
        /// relabelled as UTC without shifting its clock value, and unparsable text also yields
        /// MinValue.
        /// </summary>
        private static DateTime TryParseUtc(IDataRecord rdr, int ordinal)
        {
            if (rdr.IsDBNull(ordinal))
                return DateTime.MinValue;

            string s = rdr.GetString(ordinal);
            return DateTime.TryParse(s, out var dt) ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : DateTime.MinValue;
        }

        /// <summary>
        /// Creates both tables and their indexes on a new file and stamps user_version with
        /// PluginDbVersion, so UpdateDatabase then finds nothing to migrate. A file that already
        /// has the thumbs table is left for UpdateDatabase.
        /// </summary>
        private void CreateSchemaIfNeeded(string dbPath)
        {
            if (File.Exists(dbPath) && IsTableExist($"{Tables.thumbs}"))
            {
                return;
            }

            // LastSeenUtc and LastAccessUtc hold Unix seconds; the LastAccessUtc index backs the
            // age scans in CountOldEntries and DeleteOldEntries.
            string schema = $@"
                    CREATE TABLE IF NOT EXISTS {Tables.thumbs} (
                        {Column.PathHash}    TEXT PRIMARY KEY,
                        {Column.Path}    TEXT NOT NULL,
                        {Column.Jpeg256}     BLOB NULL,         
                        {Column.Jpeg512}     BLOB NULL,
                        {Column.Jpeg1024}    BLOB NULL,
                        {Column.LastSeenUtc}  INTEGER NOT NULL,
                        {Column.LastAccessUtc} INTEGER NOT NULL DEFAULT 0   
                    );
                    CREATE INDEX IF NOT EXISTS ix_{Tables.thumbs}_path ON {Tables.thumbs}({Column.Path});
                    CREATE INDEX IF NOT EXISTS ix_{Tables.thumbs}_lastaccess ON {Tables.thumbs}({Column.LastAccessUtc});
                    ";

            schema += GetMetaSchema();

            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = schema;
                cmd.ExecuteNonQuery();
            }

            // Runs after the tables exist, because DbVersion reads user_version only once the meta
            // table is present.
            UpdateVersion();
        }

        /// <summary>
        /// Shared by CreateSchemaIfNeeded and both migrations. The composite key allows one value
        /// per name per image hash, which the ON CONFLICT upserts in SetMeta and AddOrUpdateMeta
        /// rely on.
        /// </summary>
        private static string GetMetaSchema()
        {
            string schema = $@"
                CREATE TABLE IF NOT EXISTS {Tables.meta} (
                    {MetaColumn.PathHash}   TEXT NOT NULL,
                    {MetaColumn.MetaName}   TEXT NOT NULL,
                    {MetaColumn.MetaValue}  TEXT NULL,
                    CONSTRAINT pk_{Tables.meta} PRIMARY KEY ({MetaColumn.PathHash}, {MetaColumn.MetaName})
                );

                CREATE INDEX IF NOT EXISTS ix_{Tables.meta}_name ON {Tables.meta}({MetaColumn.MetaName});
                CREATE INDEX IF NOT EXISTS ix_{Tables.meta}_hash ON {Tables.meta}({MetaColumn.PathHash});
            ";

            return schema;
        }

        /// <summary>
        /// Looks the name up in sqlite_master; GetTable returns an empty table when its query
        /// fails, so a failed lookup reads as a missing table.
        /// </summary>
        private bool IsTableExist(string tableName)
        {
            using (var dt = GetTable($"SELECT name FROM sqlite_master WHERE type='table' AND name LIKE '{tableName}';"))
            {
                return ((dt != null) && (dt.Rows.Count > 0));
            }
        }

        /// <summary>
        /// Returns null only for a blank query. Query errors are logged and swallowed, returning
        /// whatever rows were filled, usually none. Parameters are attached to the adapter's own
        /// select command, which is the one that runs.
        /// </summary>
        private DataTable GetTable(string query, IEnumerable<System.Data.Common.DbParameter> parameters = null)
        {
            if (string.IsNullOrWhiteSpace(query))
                return null;

            DataTable dt = new DataTable();
            try
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    using (SQLiteDataAdapter adap = new SQLiteDataAdapter(query, _conn))
                    {
                        if (parameters != null)
                            adap.SelectCommand.Parameters.AddRange(parameters.ToArray());
                        
                        adap.Fill(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, query);
            }
            return dt;
        }

        /// <summary>
        /// Serializes writes on the single shared connection; maintenance code takes it with
        /// TryEnter and a timeout, other writers block on it.
        /// </summary>
        private readonly object _writeSync = new();

        /// <summary>
        /// Blank input gives an empty string without hashing. Otherwise the normalized path is
        /// hashed with SHA-256 over its UTF-8 bytes and written as 64 lowercase hex characters, so
        /// paths that differ only in case, slash direction or doubled separators share one row.
        /// </summary>
        private static string GetPathHash(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            string normalized = NormalizePath(path);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(normalized);
                byte[] hash = sha.ComputeHash(bytes);

                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));

                return sb.ToString();
            }
        }

        /// <summary>
        /// Trims, turns / into \, collapses every run of backslashes to one, lowercases with the
        /// invariant culture and drops trailing spaces and dots. Example: "
        /// C:/Photos//Trip/IMG.JPG. " becomes "c:\photos\trip\img.jpg", and \\server\share becomes
        /// \server\share.
        /// </summary>
        private static string NormalizePath(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            string normalized = input.Trim();
            normalized = normalized.Replace('/', '\\');

            // Loops because a single Replace pass turns three backslashes into two.
            while (normalized.Contains(@"\\"))
                normalized = normalized.Replace(@"\\", @"\");

            normalized = normalized.ToLowerInvariant();
            normalized = normalized.TrimEnd(' ', '.');

            return normalized;
        }

        /// <summary>
        /// Cache for DbVersion; -1 means user_version has not been read yet.
        /// </summary>
        private long _dbVersion = -1L;

        /// <summary>
        /// Order matters: a prepared compact copy is swapped in before this instance opens its own
        /// connection, then the schema is created or migrated, and only then may background
        /// maintenance start.
        /// </summary>
        private SQLiteImageStore(string dbPath)
        {
            _dbPath = dbPath;

            ApplyPendingCompact(dbPath);
            const int DEFAULT_BUSY_TIMEOUT_MS = 5000;
            // WAL lets readers run alongside the single writer; a negative cache size is in KiB,
            // so -16384 asks for 16 MiB of page cache.
            var csb = new SQLiteConnectionStringBuilder
            {
                DataSource = dbPath,
                ForeignKeys = true,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SyncMode = SynchronizationModes.Normal,
                CacheSize = -16384,
                BusyTimeout = DEFAULT_BUSY_TIMEOUT_MS
            };

            _conn = new SQLiteConnection(csb.ToString());
            _conn.Open();
            using (var pre = _conn.CreateCommand())
            {
                // In-memory temp storage and a 268,435,456-byte (256 MiB) memory map apply to this
                // connection only.
                pre.CommandText = "PRAGMA foreign_keys=ON; PRAGMA temp_store=MEMORY; PRAGMA mmap_size=268435456;";
                pre.ExecuteNonQuery();
            }

            CreateSchemaIfNeeded(dbPath);
            UpdateDatabase();
            StartInstallMaintenanceIfNeeded();
        }

        /// <summary>
        /// Swaps in the copy only when the ready marker exists, the copy still matches the live
        /// data and the WAL is empty; otherwise it discards leftovers or leaves everything for a
        /// later start. Any failure is logged and the swap is postponed.
        /// </summary>
        private static void ApplyPendingCompact(string dbPath)
        {
            string compactPath = dbPath + CompactSuffix;
            string readyPath = dbPath + CompactReadySuffix;
            string lockPath = dbPath + CompactLockSuffix;

            FileStream guard;
            try
            {
                // If another process holds the lock, the swap is deferred instead of waiting for
                // it.
                guard = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Prinotix.Proxy.Logging.Instance.Info($"[ThumbsMaintenance] compact swap postponed: lock unavailable ({ex.Message})");
                return;
            }

            using (guard)
            {
                try
                {
                    // A copy without a ready marker was interrupted before completion and is
                    // deleted.
                    if (!File.Exists(readyPath))
                    {
                        if (File.Exists(compactPath))
                            TryDelete(compactPath);
                        return;
                    }

                    // A marker without its copy, or with no live database, cannot be applied, so
                    // both side files are cleared.
                    if (!File.Exists(compactPath) || !File.Exists(dbPath))
                    {
                        TryDelete(readyPath);
                        TryDelete(compactPath);
                        return;
                    }

                    string wal = dbPath + "-wal";
                    string shm = dbPath + "-shm";

                    // Short-lived connection with default journal settings, used only for the
                    // checkpoint and the staleness query.
                    var csb = new SQLiteConnectionStringBuilder
                    {
                        DataSource = dbPath,
                        BusyTimeout = 2000
                    };
                    bool stale;
                    using (var tmp = new SQLiteConnection(csb.ToString()))
                    {
                        tmp.Open();
                        using (var cmd = tmp.CreateCommand())
                        {
                            // Moves WAL content into the main file so the comparison and the later
                            // WAL size check see every committed write.
                            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                            cmd.ExecuteNonQuery();

                            // Thumbnails or metadata added or written after the copy was taken
                            // leave the live file with other counts or a later LastSeenUtc than the copy.
                            cmd.CommandText = "ATTACH DATABASE @copy AS copy;";
                            cmd.Parameters.AddWithValue("@copy", compactPath);
                            cmd.ExecuteNonQuery();
                            // EXCEPT leaves a row only when the live tuple of thumb count, newest
                            // LastSeenUtc and meta count differs from the copy's tuple, and EXISTS
                            // turns that into 1 or 0.
                            cmd.CommandText =
                                $"SELECT EXISTS (SELECT COUNT(*), MAX({Column.LastSeenUtc}), (SELECT COUNT(*) FROM main.{Tables.meta}) FROM main.{Tables.thumbs} " +
                                $"EXCEPT SELECT COUNT(*), MAX({Column.LastSeenUtc}), (SELECT COUNT(*) FROM copy.{Tables.meta}) FROM copy.{Tables.thumbs});";
                            stale = Convert.ToInt64(cmd.ExecuteScalar()) != 0;
                        }
                    }

                    // Swapping such a copy in would drop those rows, so it is discarded.
                    if (stale)
                    {
                        TryDelete(readyPath);
                        TryDelete(compactPath);
                        return;
                    }

                    // After the TRUNCATE checkpoint, a non-empty WAL means another connection
                    // wrote in the meantime.
                    if (File.Exists(wal) && new FileInfo(wal).Length > 0)
                    {
                        Prinotix.Proxy.Logging.Instance.Info("[ThumbsMaintenance] compact swap postponed: database is in use (WAL not empty)");
                        return;
                    }

                    // The WAL and shared-memory files belong to the file being replaced and are
                    // removed before the swap.
                    if (File.Exists(wal))
                        File.Delete(wal);
                    if (File.Exists(shm))
                        File.Delete(shm);

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    long before = new FileInfo(dbPath).Length;

                    // Replaces the live file with the copy in one file-system step; no backup file
                    // is kept.
                    File.Replace(compactPath, dbPath, null);
                    TryDelete(readyPath);

                    long after = new FileInfo(dbPath).Length;

                    // The copy holds the store_info values from when it was taken, with
                    // CompactPending still 1 and the old install stamp, so both are rewritten in
                    // the new file; otherwise the next start would compact again and repeat
                    // install maintenance.
                    using (var tmp = new SQLiteConnection(csb.ToString()))
                    {
                        tmp.Open();
                        using (var cmd = tmp.CreateCommand())
                        {
                            cmd.CommandText =
                                $"CREATE TABLE IF NOT EXISTS {StoreInfoTable} (Key TEXT PRIMARY KEY, Value TEXT NULL);" +
                                $"INSERT OR REPLACE INTO {StoreInfoTable} (Key, Value) VALUES (@pk, '0');" +
                                $"INSERT OR REPLACE INTO {StoreInfoTable} (Key, Value) VALUES (@sk, @sv);";
                            cmd.Parameters.AddWithValue("@pk", KeyCompactPending);
                            cmd.Parameters.AddWithValue("@sk", KeyInstallStamp);
                            // A null stamp is stored as SQL NULL.
                            cmd.Parameters.AddWithValue("@sv", (object)GetInstallStamp() ?? DBNull.Value);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[ThumbsMaintenance] compact applied: {before / (1024 * 1024)} MB -> {after / (1024 * 1024)} MB in {sw.ElapsedMilliseconds} ms");
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Info($"[ThumbsMaintenance] compact swap postponed: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Best-effort removal: a missing file and any deletion error are ignored.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Idempotent; callers run it before reading store_info because the main schema does not
        /// create that table.
        /// </summary>
        private void EnsureStoreInfoTable()
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {StoreInfoTable} (Key TEXT PRIMARY KEY, Value TEXT NULL);";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns null when the key is absent or the stored value is not text.
        /// </summary>
        private string GetStoreInfo(string key)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"SELECT Value FROM {StoreInfoTable} WHERE Key = @k;";
                cmd.Parameters.AddWithValue("@k", key);
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// With no timeout it waits for the write lock indefinitely; a zero or negative timeout
        /// returns false without trying, and a positive one waits that long. Returns false when the
        /// lock is not taken or the store is disposed, true once the row is upserted.
        /// </summary>
        private bool SetStoreInfo(string key, string value, TimeSpan? lockTimeout = null)
        {
            bool lockTaken = false;
            try
            {
                if (lockTimeout.HasValue)
                {
                    if (lockTimeout.Value > TimeSpan.Zero)
                        Monitor.TryEnter(_writeSync, lockTimeout.Value, ref lockTaken);
                    if (!lockTaken)
                        return false;
                }
                else
                {
                    Monitor.Enter(_writeSync, ref lockTaken);
                }

                if (_disposed)
                    return false;

                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText =
                        $"INSERT OR REPLACE INTO {StoreInfoTable} (Key, Value) VALUES (@k, @v);";
                    cmd.Parameters.AddWithValue("@k", key);
                    cmd.Parameters.AddWithValue("@v", value);
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_writeSync);
            }
        }

        /// <summary>
        /// Builds "assembly version|last-write ticks" for the assembly file, with ticks 0 when the
        /// assembly has no file location. Any failure gives null, which disables install
        /// maintenance.
        /// </summary>
        private static string GetInstallStamp()
        {
            try
            {
                var asm = typeof(SQLiteImageStore).Assembly;
                string path = asm.Location;
                long ticks = string.IsNullOrEmpty(path) ? 0L : File.GetLastWriteTimeUtc(path).Ticks;
                return asm.GetName().Version?.ToString() + "|" + ticks.ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs once per new install stamp on databases of at least MinDbSizeForMaintenance. A
        /// thread-pool task counts old rows, marks compaction if worthwhile, deletes up to
        /// MaxAutoDeletePerRun rows, refreshes statistics, prepares a compact copy if one is
        /// pending, then records the time and the stamp.
        /// </summary>
        private void StartInstallMaintenanceIfNeeded()
        {
            if (IsDbTooSmallForMaintenance())
                return;

            string stamp;
            try
            {
                EnsureStoreInfoTable();
                stamp = GetInstallStamp();
                // A stamp equal to the stored one means maintenance already ran for this build.
                if (stamp == null || string.Equals(GetStoreInfo(KeyInstallStamp), stamp, StringComparison.Ordinal))
                    return;
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error("[ThumbsMaintenance] install check failed: " + ex.Message);
                return;
            }

            // Returns when RunCloseMaintenance or an earlier pass already holds the gate.
            if (Interlocked.CompareExchange(ref _maintenanceRunning, 1, 0) != 0)
                return;

            CancellationToken ct = _maintenanceCts.Token;
            _maintenanceTask = Task.Run(() =>
            {
                try
                {
                    var all = System.Diagnostics.Stopwatch.StartNew();
                    long found = CountOldEntries(RetentionDays);
                    // The flag is stored before deleting, so a pass cancelled midway still
                    // compacts on a later run.
                    if (found > CompactMinRemoved)
                        SetStoreInfo(KeyCompactPending, "1");

                    // No time budget here; only cancellation, disposal and the row cap end it
                    // early.
                    int removed = DeleteOldEntries(
                        olderThanDays: RetentionDays,
                        budget: null,
                        ct: ct,
                        completed: out _,
                        maxRows: MaxAutoDeletePerRun);

                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[ThumbsMaintenance] install: removed {removed} of {found} entries older than {RetentionDays} days in {all.ElapsedMilliseconds} ms");

                    // Returning before the stamp is saved means the whole pass repeats on the next
                    // start.
                    if (ct.IsCancellationRequested)
                        return;

                    // Read back from store_info, so a pending flag left by an earlier run whose
                    // compaction failed is honored as well.
                    bool wantCompact = GetStoreInfo(KeyCompactPending) == "1";
                    AnalyzeStatistics();

                    // CompactPending is cleared only when a ready copy was produced.
                    if (wantCompact && CompactInto(ct))
                        SetStoreInfo(KeyCompactPending, "0");

                    if (ct.IsCancellationRequested)
                        return;

                    // Both values are written last, after every step finished without
                    // cancellation.
                    SetStoreInfo(KeyLastMaintenanceUtc,
                        DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture));
                    SetStoreInfo(KeyInstallStamp, stamp);
                }
                catch (Exception ex)
                {
                    // Errors caused by StopMaintenance cancelling the work are not logged.
                    if (!ct.IsCancellationRequested)
                        Prinotix.Proxy.Logging.Instance.Error($"[ThumbsMaintenance] install maintenance failed: {ex}");
                }
                finally
                {
                    // Reopens the gate on every exit, including after an exception.
                    Interlocked.Exchange(ref _maintenanceRunning, 0);
                }
            });
        }


        /// <summary>
        /// Writes a compacted copy of the live database beside it and marks it ready, returning
        /// true only then; ApplyPendingCompact swaps it in at the next start.
        /// </summary>
        private bool CompactInto(CancellationToken ct)
        {
            string compactPath = _dbPath + CompactSuffix;
            string readyPath = _dbPath + CompactReadySuffix;
            string lockPath = _dbPath + CompactLockSuffix;

            FileStream guard;
            try
            {
                guard = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Prinotix.Proxy.Logging.Instance.Info($"[ThumbsMaintenance] compact skipped: lock unavailable ({ex.Message})");
                return false;
            }

            using (guard)
            {
                // Leftovers from an earlier attempt are cleared before a new copy is started.
                TryDelete(readyPath);
                TryDelete(compactPath);

                try
                {
                    long pageSize;
                    long pageCount;
                    long freelist;
                    using (var cmd = _conn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA page_size;";
                        pageSize = Convert.ToInt64(cmd.ExecuteScalar());
                        cmd.CommandText = "PRAGMA page_count;";
                        pageCount = Convert.ToInt64(cmd.ExecuteScalar());
                        cmd.CommandText = "PRAGMA freelist_count;";
                        freelist = Convert.ToInt64(cmd.ExecuteScalar());
                    }

                    // Needed space is the used pages plus 10% plus 1 GiB. Example: page_size 4096,
                    // page_count 500,000 and freelist 100,000 give 400,000 × 4096 × 1.1 =
                    // 1,802,240,000 bytes, plus 1,073,741,824, about 2742 MB.
                    long needed = (long)((pageCount - freelist) * pageSize * 1.10) + MinDbSizeForMaintenance;
                    // Free space is measured on the drive that holds the database file.
                    long free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_dbPath))).AvailableFreeSpace;
                    if (free < needed)
                    {
                        Prinotix.Proxy.Logging.Instance.Info(
                            $"[ThumbsMaintenance] compact skipped: need {needed / (1024 * 1024)} MB, free {free / (1024 * 1024)} MB");
                        return false;
                    }

                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    var csb = new SQLiteConnectionStringBuilder
                    {
                        DataSource = _dbPath,
                        JournalMode = SQLiteJournalModeEnum.Wal,
                        BusyTimeout = DefaultBusyTimeoutMs
                    };

                    // A separate connection runs the VACUUM so StopMaintenance can cancel it
                    // without touching the main connection.
                    using (var vac = new SQLiteConnection(csb.ToString()))
                    {
                        vac.Open();
                        _vacuumConn = vac;
                        try
                        {
                            if (ct.IsCancellationRequested)
                                return false;
                            using (var cmd = vac.CreateCommand())
                            {
                                // Zero removes the command timeout, since the copy may run far
                                // past the default one.
                                cmd.CommandTimeout = 0;
                                // The target is written as a SQL string literal, so single quotes
                                // in the path are doubled.
                                cmd.CommandText = "VACUUM INTO '" + compactPath.Replace("'", "''") + "';";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        finally
                        {
                            _vacuumConn = null;
                        }
                    }

                    // A cancelled copy may be incomplete, so it is removed and no marker is
                    // written.
                    if (ct.IsCancellationRequested)
                    {
                        TryDelete(compactPath);
                        return false;
                    }

                    // The ready marker is written only after the copy is complete and the run was
                    // not cancelled. ApplyPendingCompact swaps the copy in only while the marker is
                    // there and the live file holds nothing written after the copy.
                    File.WriteAllText(readyPath, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));

                    Prinotix.Proxy.Logging.Instance.Info(
                        $"[ThumbsMaintenance] compact prepared: {new FileInfo(compactPath).Length / (1024 * 1024)} MB in {sw.ElapsedMilliseconds} ms (applied on next start)");
                    return true;
                }
                catch (Exception ex)
                {
                    // A partial copy is removed on any failure.
                    TryDelete(compactPath);
                    if (!ct.IsCancellationRequested)
                        Prinotix.Proxy.Logging.Instance.Error($"[ThumbsMaintenance] compact failed: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Only the first call takes effect until Dispose clears the instance; later paths are
        /// ignored. Nothing is opened here.
        /// </summary>
        public static void Initialize(string dbPath)
        {
            if (_instance == null)
                _instance = new Lazy<SQLiteImageStore>(() => new SQLiteImageStore(dbPath));
        }

        /// <summary>
        /// Returns the store only if it was already constructed, so reading it never opens the
        /// database.
        /// </summary>
        public static SQLiteImageStore InstanceIfCreated
        {
            get
            {
                Lazy<SQLiteImageStore> lazy = _instance;
                if (lazy == null || !lazy.IsValueCreated)
                    return null;
                return lazy.Value;
            }
        }

        /// <summary>
        /// Forces construction on first read and returns null before Initialize. A constructor
        /// exception is cached by Lazy and rethrown on later reads.
        /// </summary>
        public static SQLiteImageStore Instance =>
            _instance?.Value;

        /// <summary>
        /// True only while an instance is registered, not disposed, and its connection is open.
        /// </summary>
        public bool IsRunning
            => _instance != null && !_disposed && _conn != null && _conn.State == ConnectionState.Open;

        public long DbVersion
        {
            get
            {
                if (_dbVersion > -1L)
                    return _dbVersion;

                if (!IsTableExist($"{Tables.meta}"))
                {
                    _dbVersion = 0L;
                    return _dbVersion;
                }

                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA user_version;";
                    _dbVersion = Convert.ToInt32(cmd.ExecuteScalar());
                }

                return _dbVersion;
            }
        }

        /// <summary>
        /// Time-boxed shutdown maintenance for databases of at least 1 GiB, at most once every
        /// MaintenanceIntervalDays. Deletion, statistics and the timestamp write all draw on one
        /// CloseDeleteBudget; the timestamp is stored only when all of them finished, so an
        /// incomplete run is retried at the next close.
        /// </summary>
        public void RunCloseMaintenance()
        {
            if (_disposed || !IsRunning)
                return;

            if (IsDbTooSmallForMaintenance())
                return;

            if (Interlocked.CompareExchange(ref _maintenanceRunning, 1, 0) != 0)
                return;

            var sw = System.Diagnostics.Stopwatch.StartNew();
            bool busyTimeoutChanged = false;
            int prevDefaultTimeout = -1;
            try
            {
                // Ceiling keeps at least one whole second: a 3 s budget gives a 3 s command
                // timeout.
                int commandTimeoutSec = Math.Max(1, (int)Math.Ceiling(CloseDeleteBudget.TotalSeconds));
                prevDefaultTimeout = _conn.DefaultTimeout;
                _conn.DefaultTimeout = commandTimeoutSec;
                // The busy timeout is cut to the budget so a locked database does not hold
                // shutdown past it; the finally block restores both timeouts.
                SetBusyTimeout((int)CloseDeleteBudget.TotalMilliseconds);
                busyTimeoutChanged = true;

                EnsureStoreInfoTable();

                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // A missing or unparsable timestamp counts as never run.
                if (long.TryParse(GetStoreInfo(KeyLastMaintenanceUtc), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out long last) &&
                    now - last < MaintenanceIntervalDays * 86400L)
                    return;
                
                // Only the budget left after setup is passed on; no cancellation token is used
                // because this runs on the calling thread.
                int removed = DeleteOldEntries(
                    olderThanDays: RetentionDays,
                    budget: CloseDeleteBudget - sw.Elapsed,
                    ct: CancellationToken.None,
                    completed: out bool completed,
                    maxRows: MaxAutoDeletePerRun);

                TimeSpan left = CloseDeleteBudget - sw.Elapsed;
                // A passive checkpoint does not wait for readers, unlike the TRUNCATE used in the
                // other passes.
                if (left <= TimeSpan.Zero || !AnalyzeStatistics(lockTimeout: left, passiveCheckpoint: true))
                    completed = false;

                left = CloseDeleteBudget - sw.Elapsed;
                // The timestamp write gets only the time still left, and failing to take the lock
                // in time also marks the run incomplete.
                if (completed)
                    completed = SetStoreInfo(KeyLastMaintenanceUtc, now.ToString(CultureInfo.InvariantCulture), left);

                Prinotix.Proxy.Logging.Instance.Info(
                    $"[ThumbsMaintenance] close: removed {removed}, completed={completed}, {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error($"[ThumbsMaintenance] close maintenance failed: {ex.Message}");
            }
            finally
            {
                // Restored in finally so later queries get the normal timeouts even after an
                // exception or the early interval return.
                if (busyTimeoutChanged)
                {
                    try { SetBusyTimeout(DefaultBusyTimeoutMs); } catch { }
                }
                if (prevDefaultTimeout >= 0)
                {
                    try { _conn.DefaultTimeout = prevDefaultTimeout; } catch { }
                }

                Interlocked.Exchange(ref _maintenanceRunning, 0);
            }
        }

        private void SetBusyTimeout(int milliseconds)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout = " +
                                  milliseconds.ToString(CultureInfo.InvariantCulture) + ";";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when the file is missing or smaller than 1 GiB. If the size cannot be read it
        /// returns false, so maintenance still goes ahead.
        /// </summary>
        private bool IsDbTooSmallForMaintenance()
        {
            try
            {
                return !File.Exists(_dbPath) || new FileInfo(_dbPath).Length < MinDbSizeForMaintenance;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Counts rows whose LastAccessUtc is more than the given number of days before now; a row
        /// never read since creation carries its insert time there, because AddThumbs sets both
        /// stamps at insert.
        /// </summary>
        private long CountOldEntries(int olderThanDays)
        {
            long threshold = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (olderThanDays * 24L * 60L * 60L);
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText =
                    $"SELECT COUNT(*) FROM {Tables.thumbs} WHERE {Column.LastAccessUtc} < @th;";
                cmd.Parameters.AddWithValue("@th", threshold);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Deletes rows whose LastAccessUtc is older than the threshold, with their meta rows, in
        /// batches of DeleteBatchSize, each in its own transaction under _writeSync. Returns the
        /// number of thumbs rows deleted. completed becomes true only when a batch finds fewer than
        /// a full batch; budget, row cap, cancellation or disposal end the run with it false.
        /// </summary>
        private int DeleteOldEntries(int olderThanDays, TimeSpan? budget, CancellationToken ct, out bool completed,
            int? maxRows = default)
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            // The threshold is fixed at the start, so rows that age during the run are not chased.
            long threshold = now.ToUnixTimeSeconds() - (olderThanDays * 24L * 60L * 60L);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            int total = 0;
            completed = false;

            while (!ct.IsCancellationRequested && !_disposed)
            {
                // Budget and cap are checked before each batch, never inside one, so a started
                // batch always finishes.
                if (budget.HasValue && sw.Elapsed > budget.Value)
                {
                    return total;
                }

                if (maxRows.HasValue && total >= maxRows.Value)
                {
                    return total;
                }

                var hashes = new List<string>(DeleteBatchSize);
                bool lockTaken = false;
                try
                {
                    // With a budget, the lock wait is limited to what remains of it; without one,
                    // the call blocks.
                    if (budget.HasValue)
                    {
                        TimeSpan remaining = budget.Value - sw.Elapsed;
                        if (remaining <= TimeSpan.Zero)
                            return total;
                        Monitor.TryEnter(_writeSync, remaining, ref lockTaken);
                        if (!lockTaken)
                            return total;
                    }
                    else
                    {
                        Monitor.Enter(_writeSync, ref lockTaken);
                    }

                    // Checked again after the lock because Dispose may have run while this thread
                    // waited.
                    if (_disposed)
                        return total;

                    using (var tx = _conn.BeginTransaction())
                    {
                        using (var sel = _conn.CreateCommand())
                        {
                            sel.Transaction = tx;
                            sel.CommandText =
                                $"SELECT {Column.PathHash} FROM {Tables.thumbs} WHERE {Column.LastAccessUtc} < @th LIMIT {DeleteBatchSize};";
                            sel.Parameters.AddWithValue("@th", threshold);
                            using (var rdr = sel.ExecuteReader())
                            {
                                while (rdr.Read())
                                    hashes.Add(rdr.GetString(0));
                            }
                        }

                        // An empty batch means nothing old is left.
                        if (hashes.Count == 0)
                        {
                            tx.Commit();
                            completed = true;
                            return total;
                        }

                        // One named parameter per hash, from @h0 to at most @h999.
                        string[] ph = new string[hashes.Count];
                        for (int i = 0; i < ph.Length; i++)
                            ph[i] = "@h" + i;
                        string where = string.Join(",", ph);

                        using (var delMeta = _conn.CreateCommand())
                        using (var delThumbs = _conn.CreateCommand())
                        {
                            delMeta.Transaction = tx;
                            delThumbs.Transaction = tx;
                            delMeta.CommandText =
                                $"DELETE FROM {Tables.meta} WHERE {MetaColumn.PathHash} IN ({where});";
                            delThumbs.CommandText = $"DELETE FROM {Tables.thumbs} WHERE {Column.PathHash} IN ({where});";
                            for (int i = 0; i < ph.Length; i++)
                            {
                                delMeta.Parameters.AddWithValue(ph[i], hashes[i]);
                                delThumbs.Parameters.AddWithValue(ph[i], hashes[i]);
                            }

                            // Meta rows go first with the same hashes; only the thumbs count is
                            // added to the total.
                            delMeta.ExecuteNonQuery();
                            total += delThumbs.ExecuteNonQuery();
                        }

                        tx.Commit();
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_writeSync);
                }

                // A short batch was the last one, so no further query is needed.
                if (hashes.Count < DeleteBatchSize)
                {
                    completed = true;
                    return total;
                }
            }

            return total;
        }

        /// <summary>
        /// Refreshes query-planner statistics and checkpoints the WAL under _writeSync. A null
        /// timeout blocks for the lock and a zero or negative one returns false at once; otherwise
        /// false means the lock was not taken in time or the store is disposed.
        /// </summary>
        private bool AnalyzeStatistics(TimeSpan? lockTimeout = null, bool passiveCheckpoint = false)
        {
            bool lockTaken = false;
            try
            {
                if (lockTimeout.HasValue)
                {
                    if (lockTimeout.Value <= TimeSpan.Zero)
                        return false;
                    Monitor.TryEnter(_writeSync, lockTimeout.Value, ref lockTaken);
                    if (!lockTaken)
                        return false;
                }
                else
                {
                    Monitor.Enter(_writeSync, ref lockTaken);
                }

                if (_disposed)
                    return false;

                using (var cmd = _conn.CreateCommand())
                {
                    // analysis_limit bounds how many rows ANALYZE examines per index, which keeps
                    // it short on large tables.
                    cmd.CommandText = "PRAGMA analysis_limit=1000; ANALYZE; PRAGMA optimize;";
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = _conn.CreateCommand())
                {
                    // TRUNCATE also resets the WAL file to zero length; PASSIVE copies only what
                    // it can without waiting.
                    cmd.CommandText = passiveCheckpoint
                        ? "PRAGMA wal_checkpoint(PASSIVE);"
                        : "PRAGMA wal_checkpoint(TRUNCATE);";
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_writeSync);
            }
        }

        /// <summary>
        /// Cancels the background pass, interrupts a running VACUUM INTO through its connection and
        /// waits up to 10 seconds for the task; every failure is swallowed so Dispose can continue.
        /// </summary>
        private void StopMaintenance()
        {
            try
            {
                _maintenanceCts.Cancel();
                try
                {
                    _vacuumConn?.Cancel();
                }
                catch
                {
                }
                Task task = _maintenanceTask;
                if (task != null && !task.IsCompleted)
                    task.Wait(TimeSpan.FromSeconds(10));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores thumbnails for all items in one transaction under _writeSync. Each image is
        /// bucketed by its longest side and encoded at that bucket, and the smaller sizes the row
        /// lacks are derived from it. Existing blobs stay wherever no new one was made, and Path
        /// and LastSeenUtc are refreshed. dispose lets the call release the source images.
        /// </summary>
        public void AddThumbs(ImageData[] items, bool autoResize, bool dispose, long jpegQuality = 95,
            bool update = false)
        {
            if (items == null || items.Length == 0) return;

            lock (_writeSync)
            {
                using (var tx = _conn.BeginTransaction())
                {
                    // With update set, the rows for these paths are deleted first so every size is
                    // regenerated from this call's images; meta rows are left alone.
                    if (update)
                    {
                        // Distinct avoids repeating a hash when several items share a normalized
                        // path.
                        string[] pathHashes = [.. items.Select(x => "'" + GetPathHash(x.Path) + "'").Distinct()];
                        if (pathHashes.Length > 0)
                        {
                            using (var del = _conn.CreateCommand())
                            {
                                del.Transaction = tx;
                                del.CommandText = $@"
                                        DELETE FROM {Tables.thumbs}
                                        WHERE {Column.PathHash} IN ({string.Join(",", pathHashes)});
                                    ";
                                del.ExecuteNonQuery();
                            }
                        }
                    }

                    using (var checkCmd = _conn.CreateCommand())
                    using (var existCmd = _conn.CreateCommand())
                    using (var upCmd = _conn.CreateCommand())
                    using (var insCmd = _conn.CreateCommand())
                    {
                        checkCmd.Transaction = tx;
                        existCmd.Transaction = tx;
                        upCmd.Transaction = tx;
                        insCmd.Transaction = tx;

                        var p256 = upCmd.CreateParameter();
                        p256.ParameterName = "@jpg256";
                        p256.DbType = DbType.Binary;
                        upCmd.Parameters.Add(p256);
                        var p512 = upCmd.CreateParameter();
                        p512.ParameterName = "@jpg512";
                        p512.DbType = DbType.Binary;
                        upCmd.Parameters.Add(p512);
                        var p1024 = upCmd.CreateParameter();
                        p1024.ParameterName = "@jpg1024";
                        p1024.DbType = DbType.Binary;
                        upCmd.Parameters.Add(p1024);

                        // One parameter object is shared by the insert and the final update and
                        // given the normalized path before each.
                        var pPath = new SQLiteParameter(DbType.String) { ParameterName = "@path" };
                        checkCmd.Parameters.Add(pPath);
                        insCmd.Parameters.Add(pPath);

                        foreach (var e in items)
                        {
                            string normalized = NormalizePath(e.Path);
                            string pathHash = GetPathHash(e.Path);
                            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                            // Creates the row with both stamps set to now only if it does not
                            // exist; an existing row keeps its blobs and LastAccessUtc.
                            checkCmd.CommandText =
                                $@"
                                                INSERT OR IGNORE INTO {Tables.thumbs}
                                                ({Column.PathHash}, {Column.Path}, 
                                                 {Column.LastSeenUtc}, {Column.LastAccessUtc})
                                                    VALUES (
                                                        '{pathHash}',
                                                        {"@path"},
                                                        {now},
                                                        {now}
                                                    );
                                                ";

                            pPath.Value = normalized;
                            checkCmd.ExecuteNonQuery();

                            // Whether the 256 and 512 sizes already exist decides below whether
                            // they are regenerated.
                            bool hasJpeg256 = false, hasJpeg512 = false;

                            {
                                existCmd.CommandText =
                                    $@"
                                                            SELECT {Column.Jpeg256}, {Column.Jpeg512}, {Column.Jpeg1024}
                                                            FROM {Tables.thumbs}
                                                            WHERE {Column.PathHash} = '{pathHash}';
                                                        ";

                                using (var rdr =
                                       existCmd.ExecuteReader(CommandBehavior.SequentialAccess))
                                {
                                    if (rdr.Read())
                                    {
                                        hasJpeg256 = !rdr.IsDBNull(0);
                                        hasJpeg512 = !rdr.IsDBNull(1);

                                        rdr.IsDBNull(2);
                                    }
                                }
                            }

                            // Bucket by the longest side: up to Px256 goes to Px256, below Px1024
                            // to Px512, and Px1024 or more to Px1024.
                            int origMax = Math.Max(e.Image.Width, e.Image.Height);
                            ThumbSize baseSize;
                            if (origMax <= (int)ThumbSize.Px256)
                                baseSize = ThumbSize.Px256;
                            else if (origMax < (int)ThumbSize.Px1024)
                                baseSize = ThumbSize.Px512;
                            else
                                baseSize = ThumbSize.Px1024;
                            // Without autoResize the image is cloned at full size and stored in
                            // the bucket column as it is.
                            Image resized = autoResize ? DownscaleIfNeeded(e.Image, (int)baseSize) : (Image)e.Image.Clone();
                            // Keeps the description property on the stored image.
                            SetPropertyItems(e.Image, resized);

                            byte[] jpg256 = null;
                            byte[] jpg512 = null;
                            byte[] jpg1024 = null;

                            // The bucket size is always encoded; smaller sizes are filled only
                            // where the row has none.
                            switch (baseSize)
                            {
                                case ThumbSize.Px256:
                                    jpg256 = EncodeJpeg(resized, jpegQuality);
                                    break;

                                case ThumbSize.Px512:
                                    jpg512 = EncodeJpeg(resized, jpegQuality);
                                    if (!hasJpeg256)
                                    {
                                        using (var img256 = DownscaleIfNeeded(resized, 256))
                                            jpg256 = EncodeJpeg(img256, jpegQuality);
                                    }

                                    break;

                                case ThumbSize.Px1024:
                                    jpg1024 = EncodeJpeg(resized, jpegQuality);
                                    if (!hasJpeg512)
                                    {
                                        using (var img512 = DownscaleIfNeeded(resized, 512))
                                            jpg512 = EncodeJpeg(img512, jpegQuality);
                                    }

                                    if (!hasJpeg256)
                                    {
                                        // The 256 image is scaled from the decoded 512 JPEG when
                                        // one was just made; when a 512 was already stored, it is
                                        // scaled from the bucket image instead.
                                        if (jpg512 != null)
                                        {
                                            using (var ms = new MemoryStream(jpg512, writable: false))
                                            using (var srcImg = Image.FromStream(ms))
                                            using (var img256 = DownscaleIfNeeded(srcImg, 256))
                                                jpg256 = EncodeJpeg(img256, jpegQuality);
                                        }
                                        else
                                        {
                                            using (var img256 = DownscaleIfNeeded(resized, 256))
                                                jpg256 = EncodeJpeg(img256, jpegQuality);
                                        }
                                    }

                                    break;
                            }

                            // COALESCE keeps the stored blob for each size whose parameter is
                            // NULL, so a call never erases a size it did not produce.
                            upCmd.CommandText =
                                $@"
                                UPDATE {Tables.thumbs}
                                SET
                                    {Column.Jpeg256}  = COALESCE(@jpg256,  {Column.Jpeg256}),
                                    {Column.Jpeg512}  = COALESCE(@jpg512,  {Column.Jpeg512}),
                                    {Column.Jpeg1024} = COALESCE(@jpg1024, {Column.Jpeg1024})
                                WHERE {Column.PathHash} = '{pathHash}';
                            ";

                            p256.Value = (object)jpg256 ?? DBNull.Value;
                            p512.Value = (object)jpg512 ?? DBNull.Value;
                            p1024.Value = (object)jpg1024 ?? DBNull.Value;

                            upCmd.ExecuteNonQuery();


                            // Refreshes the normalized path and LastSeenUtc only; LastAccessUtc is
                            // left to reads.
                            insCmd.CommandText =
                                $@"
                                        UPDATE {Tables.thumbs}
                                        SET
                                            {Column.Path}        = {"@path"},
                                            {Column.LastSeenUtc} = {now}
                                        WHERE {Column.PathHash} = '{pathHash}';
                                    ";
                            pPath.Value = normalized;
                            insCmd.ExecuteNonQuery();

                            // resized can be the same object as e.Image when no downscale was
                            // needed, so it is disposed only when it is a separate image.
                            if (dispose)
                                e.Image?.Dispose();
                            if (!ReferenceEquals(resized, e.Image))
                                resized?.Dispose();
                        }
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Maps a pixel request to the smallest bucket that covers it: up to Px256 reads Px256, up
        /// to Px512 reads Px512, anything larger reads Px1024.
        /// </summary>
        public ImageData[] GetThumbs(string[] paths, int imageSize)
        {
            ThumbSize size;
            if (imageSize <= (int)ThumbSize.Px256)
                size = ThumbSize.Px256;
            else if (imageSize <= (int)ThumbSize.Px512)
                size = ThumbSize.Px512;
            else
                size = ThumbSize.Px1024;

            return GetThumbs(paths, size);
        }

        /// <summary>
        /// Upserts one meta value for a path; a null name or value is stored as an empty string.
        /// The hash is embedded as a literal while name and value are bound parameters.
        /// </summary>
        public void SetMeta(string path, string metaName, string metaValue)
        {
            var pathHash = GetPathHash(path);
            string sql = $@"
                INSERT INTO {Tables.meta} ({MetaColumn.PathHash}, {MetaColumn.MetaName}, {MetaColumn.MetaValue})
                VALUES ('{pathHash}', @{MetaColumn.MetaName}, @{MetaColumn.MetaValue})
                ON CONFLICT({MetaColumn.PathHash}, {MetaColumn.MetaName}) DO UPDATE SET
                    {MetaColumn.MetaValue} = excluded.{MetaColumn.MetaValue}
            ";

            lock (_writeSync)
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue($"@{MetaColumn.MetaName}", metaName ?? string.Empty);
                cmd.Parameters.AddWithValue($"@{MetaColumn.MetaValue}", metaValue ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upserts every Meta entry of every item in one transaction under _writeSync, reusing one
        /// command whose three parameters are reassigned per entry. Items without Meta are skipped;
        /// a value that converts to null is stored as an empty string.
        /// </summary>
        public void AddOrUpdateMeta(ImageData[] items)
        {
            if (items == null || items.Length == 0)
                return;

            string sql = $@"
                INSERT INTO {Tables.meta} ({MetaColumn.PathHash}, {MetaColumn.MetaName}, {MetaColumn.MetaValue})
                VALUES (@hash, @name, @value)
                ON CONFLICT({MetaColumn.PathHash}, {MetaColumn.MetaName}) DO UPDATE SET
                    {MetaColumn.MetaValue} = excluded.{MetaColumn.MetaValue};
            ";

            lock (_writeSync)
            {
                using (var tx = _conn.BeginTransaction())
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = sql;

                    var pHash = cmd.CreateParameter();
                    pHash.ParameterName = "@hash";
                    cmd.Parameters.Add(pHash);

                    var pName = cmd.CreateParameter();
                    pName.ParameterName = "@name";
                    cmd.Parameters.Add(pName);

                    var pValue = cmd.CreateParameter();
                    pValue.ParameterName = "@value";
                    cmd.Parameters.Add(pValue);

                    foreach (var e in items)
                    {
                        string pathHash = GetPathHash(e.Path);

                        if (e.Meta == null)
                            continue;

                        foreach ((Meta key, object val) in e.Meta)
                        {
                            Meta name = key;
                            object value = val;

                            pName.Value = name.ToString();

                            string stringValue = ConvertMetaValueToString(name, value);

                            pValue.Value = stringValue ?? string.Empty;

                            pHash.Value = pathHash;

                            cmd.ExecuteNonQuery();
                        }
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Converts a value to the text stored in meta, using the storage type GetInfo declares for
        /// the name when there is one; a value that does not fit that type falls through to a
        /// conversion by runtime type. Null gives null. Numbers are written with the invariant
        /// culture.
        /// </summary>
        private static string ConvertMetaValueToString(Meta name, object value)
        {
            // Local and unspecified times are converted to UTC first, and fractions of a second
            // are dropped. Example: 1970-01-02 00:00 UTC gives 86400.
            string ToUnixSeconds(DateTime dt)
            {
                DateTime utc = dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long seconds = (long)(utc - epoch).TotalSeconds;
                return seconds.ToString(CultureInfo.InvariantCulture);
            }

            if (value == null)
                return null;

            MetaType? t = name.GetInfo()?.StorageType;

            if (t != null)
            {
                switch (t)
                {
                    case MetaType.Int:
                        if (value is int i) return i.ToString(CultureInfo.InvariantCulture);
                        // A long is narrowed to int before formatting.
                        if (value is long l32) return ((int)l32).ToString(CultureInfo.InvariantCulture);
                        if (int.TryParse(value.ToString(), out var p32))
                            return p32.ToString(CultureInfo.InvariantCulture);
                        break;

                    case MetaType.Long:
                        if (value is long l) return l.ToString(CultureInfo.InvariantCulture);
                        if (value is int i2) return ((long)i2).ToString(CultureInfo.InvariantCulture);
                        if (long.TryParse(value.ToString(), out var p64))
                            return p64.ToString(CultureInfo.InvariantCulture);
                        break;

                    case MetaType.Bool:
                        if (value is bool b) return b ? "1" : "0";
                        // Only "true" in any letter case or "1" counts as true; any other string
                        // is stored as 0.
                        if (value is string s)
                        {
                            if (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1") return "1";
                            return "0";
                        }

                        break;

                    case MetaType.DateTime:
                        if (value is DateTime dtv) return ToUnixSeconds(dtv);
                        // A long is taken as Unix seconds already; text that parses as a whole
                        // number is treated the same way before date parsing is tried.
                        if (value is long secs) return secs.ToString(CultureInfo.InvariantCulture);
                        if (long.TryParse(value.ToString(), out var secs2))
                            return secs2.ToString(CultureInfo.InvariantCulture);
                        if (DateTime.TryParse(value.ToString(), out var p))
                            return ToUnixSeconds(p);
                        break;

                    case MetaType.String:
                        return value.ToString();
                }
            }

            {
                // Fallback by runtime type: bools become 1 or 0, integers invariant text, DateTime
                // Unix seconds, anything else its ToString.
                switch (value)
                {
                    case null: return string.Empty;
                    case bool b:
                        return b ? "1" : "0";
                    case int i:
                        return i.ToString(CultureInfo.InvariantCulture);
                    case long l:
                        return l.ToString(CultureInfo.InvariantCulture);
                    case DateTime dtv:
                        return ToUnixSeconds(dtv);
                    default:
                        return value.ToString();
                }
            }
        }

        /// <summary>
        /// Reads thumbnails for the given paths, preferring the largest stored size that does not
        /// exceed the requested bucket, then stamps LastAccessUtc on every row found. Results
        /// follow the order of paths, skip paths with no row, and carry the caller's original path
        /// strings.
        /// </summary>
        private ImageData[] GetThumbs(string[] paths, ThumbSize sizePx)
        {
            if (paths == null || paths.Length == 0)
                return Array.Empty<ImageData>();

            // Hashes line up index by index with paths for the final ordering pass.
            string[] hashes = [.. paths.Select(GetPathHash)];

            // Starts from every column in declaration order minus the blobs, then inserts the
            // wanted blob columns at index 1, right after PathHash.
            var cols = Enum.GetValues(typeof(Column)).Cast<Column>().ToList();

            cols.Remove(Column.Jpeg256);
            cols.Remove(Column.Jpeg512);
            cols.Remove(Column.Jpeg1024);

            bool need256 = false;
            bool need512 = false;
            bool need1024 = false;

            switch (sizePx)
            {
                case ThumbSize.Px256:
                    need256 = true;
                    break;
                case ThumbSize.Px512:
                    need512 = true;
                    need256 = true;
                    break;
                default:
                    need1024 = true;
                    need512 = true;
                    need256 = true;
                    break;
            }

            if (need256)
                cols.Insert(1, Column.Jpeg256);
            if (need512)
                cols.Insert(1, Column.Jpeg512);
            if (need1024)
                cols.Insert(1, Column.Jpeg1024);


            string selectList = string.Join(", ", cols);

            var map = new Dictionary<string, ImageData>(paths.Length);

            // Queries one slice of the hash array with one named parameter per hash and stores
            // each row in map under its hash, so duplicate requests collapse into one entry.
            void QueryChunk(int chunkStart, int chunkCount)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    string[] ph = new string[chunkCount];
                    for (int i = 0; i < chunkCount; i++)
                        ph[i] = "@p" + i;

                    cmd.CommandText = $@"
                                        SELECT {selectList}
                                        FROM {Tables.thumbs}
                                        WHERE {Column.PathHash} IN ({string.Join(",", ph)});
                                    ";
                    for (int i = 0; i < chunkCount; i++)
                    {
                        var p = cmd.CreateParameter();
                        p.ParameterName = ph[i];
                        p.Value = hashes[chunkStart + i];
                        cmd.Parameters.Add(p);
                    }

                    using (var rdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        int ordKey = rdr.GetOrdinal(nameof(Column.PathHash));
                        int ordPath = rdr.GetOrdinal(nameof(Column.Path));
                        int ordLastAccess = rdr.GetOrdinal(nameof(Column.LastAccessUtc));


                        int ordJpeg256 = need256 ? rdr.GetOrdinal(nameof(Column.Jpeg256)) : -1;
                        int ordJpeg512 = need512 ? rdr.GetOrdinal(nameof(Column.Jpeg512)) : -1;
                        int ordJpeg1024 = need1024 ? rdr.GetOrdinal(nameof(Column.Jpeg1024)) : -1;
                        while (rdr.Read())
                        {
                            string key = rdr.GetString(ordKey);

                            byte[] raw = null;

                            // Largest wanted size first: a Px1024 request falls back to 512 and
                            // then 256, while a smaller request never receives a bigger blob.
                            if (need1024 && ordJpeg1024 >= 0 && !rdr.IsDBNull(ordJpeg1024))
                                raw = (byte[])rdr.GetValue(ordJpeg1024);
                            else if (need512 && ordJpeg512 >= 0 && !rdr.IsDBNull(ordJpeg512))
                                raw = (byte[])rdr.GetValue(ordJpeg512);
                            else if (need256 && ordJpeg256 >= 0 && !rdr.IsDBNull(ordJpeg256))
                                raw = (byte[])rdr.GetValue(ordJpeg256);

                            Image img = null;
                            if (raw != null)
                            {
                                // The decoded image is copied into a new Bitmap so it no longer
                                // depends on the stream, which is disposed right after.
                                using (var ms = new MemoryStream(raw))
                                using (Image src = Image.FromStream(ms, validateImageData: false,
                                           useEmbeddedColorManagement: false))
                                {
                                    img = new Bitmap(src);
                                    SetPropertyItems(src, img);
                                }
                            }

                            // DbSavedUtc carries LastAccessUtc as it was before this read updates
                            // it.
                            var entry = new ImageData
                            {
                                Path = rdr.GetString(ordPath),
                                Image = img,
                                DbSavedUtc = rdr.IsDBNull(ordLastAccess) ? 0 : rdr.GetInt64(ordLastAccess)
                            };

                            map[key] = entry;
                        }
                    }
                }
            }

            // Slices of DefaultBusyTimeoutMs hashes per query; 12,000 paths run as 5000, 5000 and
            // 2000.
            for (int off = 0; off < hashes.Length; off += DefaultBusyTimeoutMs)
                QueryChunk(off, Math.Min(DefaultBusyTimeoutMs, hashes.Length - off));


            // Touching LastAccessUtc keeps read rows out of age-based deletion; any error here is
            // ignored so the read still returns.
            if (map.Count > 0)
            {
                try
                {
                    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    string[] keys = map.Keys.ToArray();

                    lock (_writeSync)
                    for (int off = 0; off < keys.Length; off += DefaultBusyTimeoutMs)
                    {
                        int chunk = Math.Min(DefaultBusyTimeoutMs, keys.Length - off);
                        var parms = new string[chunk];
                        for (int i = 0; i < chunk; i++)
                            parms[i] = "@u" + i;

                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.CommandText =
                                $"UPDATE {Tables.thumbs} SET {Column.LastAccessUtc} = @now " +
                                $" WHERE {Column.PathHash} IN ({string.Join(",", parms)})";
                            var pNow = cmd.CreateParameter();
                            pNow.ParameterName = "@now";
                            pNow.Value = now;
                            cmd.Parameters.Add(pNow);

                            for (int i = 0; i < chunk; i++)
                            {
                                var p = cmd.CreateParameter();
                                p.ParameterName = parms[i];
                                p.Value = keys[off + i];
                                cmd.Parameters.Add(p);
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch
                {
                }
            }

            // A path requested twice yields the same ImageData object twice, whose Path ends up as
            // the later string.
            var results = new List<ImageData>(paths.Length);
            for (int i = 0; i < paths.Length; i++)
            {
                string origPath = paths[i] ?? string.Empty;
                string hash = hashes[i];

                if (map.TryGetValue(hash, out ImageData entry))
                {
                    entry.Path = origPath;
                    results.Add(entry);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Clears one size column for the given paths and returns the number of rows matched; rows
        /// and other sizes stay. The column name is built from the integer value of sizePx.
        /// </summary>
        public int RemoveThumbs(string[] paths, ThumbSize sizePx)
        {
            if (paths == null || paths.Length == 0)
                return 0;

            // Hashes are hex strings embedded as quoted literals in the IN list.
            string[] pathHashes = [.. paths.Select(GetPathHash).Select(h => "'" + h + "'")];
            string whereIn = string.Join(",", pathHashes);
            lock (_writeSync)
            {
                using (var tx = _conn.BeginTransaction())
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    cmd.CommandText = $"UPDATE {Tables.thumbs} SET Jpeg{(int)sizePx} = NULL" +
                                      $" WHERE {Column.PathHash} IN ({whereIn})";
                    int affected = cmd.ExecuteNonQuery();

                    tx.Commit();
                    return affected;
                }
            }
        }

        /// <summary>
        /// Deletes the rows and meta entries for the given paths and returns the number of thumbs
        /// rows removed.
        /// </summary>
        public int RemoveThumbs(string[] paths)
        {
            if (paths == null || paths.Length == 0)
                return 0;

            string[] pathHashes = [.. paths.Select(GetPathHash).Select(h => "'" + h + "'")];
            string whereIn = string.Join(",", pathHashes);
            lock (_writeSync)
            {
                using (var tx = _conn.BeginTransaction())
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    // Meta rows go first; DeleteMetaByHashes takes the already quoted hashes.
                    DeleteMetaByHashes(pathHashes);

                    cmd.CommandText = $@"DELETE FROM {Tables.thumbs}
                       WHERE {Column.PathHash} IN ({whereIn})";
                    int affected = cmd.ExecuteNonQuery();

                    tx.Commit();
                    return affected;
                }
            }
        }

        /// <summary>
        /// Deletes rows whose source file no longer exists and returns the number of thumbs rows
        /// removed. Only rows with LastSeenUtc in the last 30 seconds and LastAccessUtc in the last
        /// 30 minutes are probed. Probes are grouped by directory so a missing directory settles
        /// all its files with one check. Removing more than DefaultBusyTimeoutMs rows triggers a
        /// checkpoint and full VACUUM.
        /// </summary>
        public int CleanupMissingFiles()
        {
            const int BATCH = 1000;
            int removed = 0;

            var probes = new List<(string Hash, string Path)>();
            using (var sel = _conn.CreateCommand())
            {
                // 30 seconds and 30 × 60 = 1800 seconds before now.
                long tSeen = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 30;
                long tAccess = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (30 * 60);
                sel.CommandText =
                    $"SELECT {Column.PathHash}, {Column.Path} FROM {Tables.thumbs} WHERE {Column.LastSeenUtc} > {tSeen} AND {Column.LastAccessUtc} > {tAccess};";
                using (var rdr = sel.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        string hash = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                        string path = rdr.IsDBNull(1) ? null : rdr.GetString(1);
                        if (!string.IsNullOrEmpty(hash) && !string.IsNullOrEmpty(path))
                            probes.Add((hash, path));
                    }
                }
            }

            if (probes.Count == 0)
                return 0;

            var missingHashes = new HashSet<string>(StringComparer.Ordinal);
            var byDir = new Dictionary<string, List<(string Hash, string Path)>>(StringComparer.OrdinalIgnoreCase);
            foreach ((string hash, string path) in probes)
            {
                string dir = Path.GetDirectoryName(path);
                // GetDirectoryName gives null for a root or null path; such rows count as missing
                // without a file check.
                if (dir == null)
                {
                    missingHashes.Add("'" + hash + "'");
                    continue;
                }

                if (!byDir.TryGetValue(dir, out var list))
                {
                    list = new List<(string Hash, string Path)>();
                    byDir[dir] = list;
                }

                list.Add((hash, path));
            }

            if (byDir.Count == 0)
                return 0;

            var dirMissing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string dir in byDir.Keys)
            {
                // An empty directory name skips the directory check and leaves its files to the
                // per-file check below.
                if (string.IsNullOrEmpty(dir))
                    continue;
                bool exists;
                // An exception while checking counts as missing, here and for the files below.
                try { exists = Directory.Exists(dir); }
                catch { exists = false; }
                if (!exists)
                    dirMissing.Add(dir);
            }

            foreach (var kv in byDir)
            {
                string dir = kv.Key;
                var items = kv.Value;
                if (!string.IsNullOrEmpty(dir) && dirMissing.Contains(dir))
                {
                    foreach ((string hash, _) in items)
                        missingHashes.Add("'" + hash + "'");
                    continue;
                }

                foreach ((string hash, string path) in items)
                {
                    bool exists;
                    try { exists = File.Exists(path); }
                    catch { exists = false; }
                    if (!exists)
                        missingHashes.Add("'" + hash + "'");
                }
            }

            if (missingHashes.Count == 0)
                return 0;

            var hashList = new List<string>(missingHashes);
            // All batches run in one transaction, so either every chosen row is removed or none.
            lock (_writeSync)
            {
                using (var tx = _conn.BeginTransaction())
                {
                    // Batches of 1000 keep each IN list short; 2500 missing hashes run as 1000,
                    // 1000 and 500.
                    for (int off = 0; off < hashList.Count; off += BATCH)
                    {
                        int take = Math.Min(BATCH, hashList.Count - off);
                        var batch = hashList.GetRange(off, take);
                        DeleteMetaByHashes(batch);

                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.CommandText =
                                $"DELETE FROM {Tables.thumbs} WHERE {Column.PathHash} IN ({string.Join(",", batch)});";
                            removed += cmd.ExecuteNonQuery();
                        }
                    }

                    tx.Commit();
                }

                // Still under the lock, so no write runs during the checkpoint and VACUUM.
                if (removed > DefaultBusyTimeoutMs)
                {
                    using (var cmd = _conn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = _conn.CreateCommand())
                    {
                        cmd.CommandTimeout = 0;
                        cmd.CommandText = "VACUUM;PRAGMA optimize;";
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// Negative days return 0. Zero wipes every meta and thumbs row; a positive value runs
        /// DeleteOldEntries with no budget or cap. More than 500 removed rows trigger a checkpoint,
        /// VACUUM and statistics refresh. Errors are logged and return 0, even when rows were
        /// already deleted.
        /// </summary>
        public int CleanupOldEntries(int olderThanDays)
        {
            if (olderThanDays < 0) return 0;

            try
            {
                int removed = 0;

                if (olderThanDays == 0)
                {
                    lock (_writeSync)
                    using (var tx = _conn.BeginTransaction())
                    {
                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.CommandText = $"DELETE FROM {Tables.meta};";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = $"DELETE FROM {Tables.thumbs};";
                            removed = cmd.ExecuteNonQuery();
                        }

                        tx.Commit();
                    }
                }
                else
                {
                    removed = DeleteOldEntries(
                        olderThanDays: olderThanDays,
                        budget: null,
                        ct: CancellationToken.None,
                        completed: out _);
                }

                if (removed > 500)
                {
                    lock (_writeSync)
                    {
                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                            cmd.ExecuteNonQuery();
                        }

                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.CommandTimeout = 0;
                            cmd.CommandText = "VACUUM;PRAGMA analysis_limit=1000; ANALYZE; PRAGMA optimize;";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                return removed;
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(
                    $"[ThumbsMaintenance] CleanupOldEntries({olderThanDays}) failed: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Takes hashes already wrapped in single quotes and deletes their meta rows, returning the
        /// count; null or empty input deletes nothing.
        /// </summary>
        private int DeleteMetaByHashes(IEnumerable<string> quotedHashes)
        {
            string[] hashes = quotedHashes?.ToArray() ?? Array.Empty<string>();
            if (hashes.Length == 0)
                return 0;

            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"DELETE FROM {Tables.meta} WHERE {MetaColumn.PathHash} IN ({string.Join(",", hashes)});";
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The one connection for the instance's lifetime; reads use it without the lock, writes go
        /// under _writeSync.
        /// </summary>
        private readonly SQLiteConnection _conn;
        /// <summary>
        /// Set at the start of Dispose; the batched loops and store_info writes check it after
        /// taking the lock.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed is set first so maintenance loops stop; background work is stopped before the
        /// connection closes under the write lock, so no write is in progress. Clearing _instance
        /// lets Initialize register a new store. The finalizer path only clears the instance.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            _disposed = true;

            if (disposing)
            {
                StopMaintenance();
                try
                {
                    lock (_writeSync)
                    {
                        _conn?.Close();
                        _conn?.Dispose();
                    }
                }
                catch
                {
                }
            }

            _instance = null;
        }

        ~SQLiteImageStore()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns src itself when its longest side already fits, so callers must compare
        /// references before disposing. Otherwise scales proportionally into a 32-bit ARGB bitmap;
        /// 1000×600 into a 256 box gives scale 0.256, so 256×154 after rounding 153.6.
        /// </summary>
        private static Image DownscaleIfNeeded(Image src, int boxPx)
        {
            int sw = src.Width;
            int sh = src.Height;

            int origMax = Math.Max(sw, sh);
            if (origMax <= boxPx)
                return src;

            double scale = (double)boxPx / origMax;
            int newW = Math.Max(1, (int)Math.Round(sw * scale));
            int newH = Math.Max(1, (int)Math.Round(sh * scale));

            var bmp = new Bitmap(newW, newH, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;

                g.DrawImage(src,
                    new Rectangle(0, 0, newW, newH),
                    0, 0, sw, sh,
                    GraphicsUnit.Pixel);
            }

            SetPropertyItems(src, bmp);

            return bmp;
        }

        private const int EXIF_DESCRIPTION = 0x010E;

        /// <summary>
        /// Copies only the property whose id is EXIF_DESCRIPTION; errors from images without
        /// property support are ignored.
        /// </summary>
        private static void SetPropertyItems(Image src, Image dst)
        {
            try
            {
                foreach (PropertyItem pi in src.PropertyItems)
                {
                    if (pi.Id == EXIF_DESCRIPTION)
                    {
                        dst.SetPropertyItem(pi);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Quality outside 0–100 falls back to 90. Returns the complete JPEG bytes from an
        /// in-memory stream.
        /// </summary>
        private static byte[] EncodeJpeg(Image image, long quality)
        {
            if (quality < 0 || quality > 100) quality = 90L;
            using (var ms = new MemoryStream())
            {
                using (var encParams = new EncoderParameters(1))
                {
                    encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                    image.Save(ms, jpgEncoder, encParams);
                }
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Schema version written to user_version; UpdateDatabase migrates anything lower.
        /// </summary>
        public const int PluginDbVersion = 1;

        /// <summary>
        /// Looked up once at type initialization; First throws if the system has no JPEG encoder.
        /// </summary>
        private static readonly ImageCodecInfo jpgEncoder = ImageCodecInfo.GetImageEncoders().First(encoder => encoder.FormatID == ImageFormat.Jpeg.Guid);

        /// <summary>
        /// Migrates an older file and stamps the current version. The cached DbVersion does not
        /// change during the steps, so a database below version 1 runs both UpdateToVersion1 and
        /// UpdateToVersion2 and ends with an empty meta table.
        /// </summary>
        private void UpdateDatabase()
        {
            if (DbVersion >= PluginDbVersion) return;


            if (DbVersion < 1L)
                UpdateToVersion1();

            if (DbVersion < 2L)
                UpdateToVersion2();

            UpdateVersion();
        }

        /// <summary>
        /// Drops old descriptive columns from thumbs one at a time, ignoring SQLite errors such as
        /// a column already gone, then makes sure the meta table exists.
        /// </summary>
        private void UpdateToVersion1()
        {
            string[] forRemove =
            {
                "Size",
                "Width",
                "Height",
                "Bits",
                "ColorMode",
                "HasAlpha",
                "CreatedAt",
                "ModifiedAt",
            };

            using (var tx = _conn.BeginTransaction())
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = tx;

                    cmd.CommandText = "PRAGMA foreign_keys = OFF;";
                    cmd.ExecuteNonQuery();

                    foreach (string item in forRemove)
                    {
                        try
                        {
                            cmd.CommandText = $"ALTER TABLE {Tables.thumbs} DROP COLUMN {item};";
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException)
                        {
                        }
                    }

                    cmd.CommandText = "PRAGMA foreign_keys = ON;";
                    cmd.ExecuteNonQuery();

                    tx.Commit();
                }
            }

            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = GetMetaSchema();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drops the meta table with its rows and recreates it from GetMetaSchema; DROP TABLE
        /// without IF EXISTS needs meta to exist, which the version 1 step ensures.
        /// </summary>
        private void UpdateToVersion2()
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"DROP TABLE {Tables.meta};";
                cmd.ExecuteNonQuery();
            }

            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = GetMetaSchema();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes PluginDbVersion to user_version and the cache unless they already match.
        /// </summary>
        private void UpdateVersion()
        {
            if (DbVersion == PluginDbVersion)
                return;

            _dbVersion = PluginDbVersion;
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"PRAGMA user_version = {PluginDbVersion};";
                cmd.ExecuteNonQuery();
            }
        }
    }
}
