/*
 * Implements the SQLite side of the abstract SQL connector: the public query, update, schema,
 * backup, import and maintenance calls all run against one database file whose absolute path is
 * fixed at construction. Each operation opens its own short-lived connection, mostly through
 * GetSQLiteConnection, which reads two pieces of process-wide state: the journal mode that SetMode
 * recorded for that path, and the temporary sync mode. Backups and imports copy pages with the
 * online backup API and then verify the result with an integrity probe, while
 * BackupDatabaseIfChanged also hashes the decoded row content so a caller can discard duplicate
 * backups. The static copy helpers ATTACH a second database file to a connection, run one
 * statement across both files and DETACH again. A lock file next to the database coordinates
 * maintenance between processes, and stale or orphaned lock files are removed on the next check.
 */
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;

namespace VelroRen.Core.Connectors
{
    /// <summary>
    /// Most public members reset LastError to null on entry, so it describes only the most recent
    /// call; several of them report failures through LastError and the log instead of throwing.
    /// </summary>
    public class SQLiteConnector : SQLAbsConnector
    {
        /// <summary>
        /// Absolute path produced by Path.GetFullPath in the constructor; it is the key into
        /// _journalModes and the base name of the maintenance lock file, so instance methods always
        /// look up the same entry no matter how the caller spelled the path.
        /// </summary>
        private readonly string databasePath;
        /// <summary>
        /// Read twice: by the constructor before the first open, and by TryConnectOrCreateDb when
        /// an open fails on a missing file.
        /// </summary>
        private readonly bool createIfMissing;

        #region Properties

        public enum Modes { DELETE = 0, PERSIST = 1, WAL = 5 }
        /// <summary>
        /// Used for any path that has no entry in _journalModes, including paths passed to the
        /// static helpers in a different spelling than the full path SetMode stored.
        /// </summary>
        public const Modes DefaultMode = Modes.WAL;

        #endregion

        #region Fields

        /// <summary>
        /// Static, so a value set through any connector's TemporarySyncMode applies to the
        /// connections that every connector in the process opens; null makes GetSQLiteConnection
        /// fall back to the enum's default value.
        /// </summary>
        private static SynchronizationModes? _tempSyncMode;
        /// <summary>The journal mode that SetMode chose for a database file; others open in DefaultMode.</summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Modes> _journalModes = new System.Collections.Concurrent.ConcurrentDictionary<string, Modes>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards the one-time swap of the SQLite log handler in the constructor, together with the
        /// volatile flag below, which lets later constructors skip the lock once the handler is in
        /// place.
        /// </summary>
        private static readonly object _logLock = new object();
        private static volatile bool _logHandlerRegistered;
        /// <summary>
        /// Nesting count for this instance's maintenance lock: the lock file exists while the count
        /// is above zero and is deleted only when it returns to zero, so nested acquire/release
        /// pairs on the same instance are balanced.
        /// </summary>
        private int _maintenanceLockDepth;
        /// <summary>
        /// Per-instance monitor that serialises changes to _maintenanceLockDepth and to the lock
        /// file.
        /// </summary>
        private readonly object _maintenanceLockSync = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: the path is made absolute first so later lookups agree, the file is
        /// created if allowed, the open is tried at most twice, and only then is the log handler
        /// installed.
        /// </summary>
        public SQLiteConnector(string dbPath, bool createIfMissing = true)
        {
            // A relative dbPath is resolved against the current directory at construction time;
            // later changes to the current directory do not move this connector.
            databasePath = Path.GetFullPath(dbPath);
            this.createIfMissing = createIfMissing;

            if (!File.Exists(databasePath))
            {
                // With createIfMissing=false a missing file fails here, before any connection is
                // attempted, so no empty database is ever created in that mode.
                if (!createIfMissing)
                {
                    throw new FileNotFoundException("SQLite database file not found (createIfMissing=false).", databasePath);
                }

                SQLiteConnection.CreateFile(databasePath);
            }

            // TryConnectOrCreateDb creates the file when the first open fails and it is missing,
            // so the second call tries again against that fresh file. Only two failures in a row throw.
            if (!TryConnectOrCreateDb())
            {
                // The first call may have created the file in its catch block; this second call
                // then opens that new file. The constructor throws only if both attempts fail.
                if (!TryConnectOrCreateDb())
                {
                    throw new SQLiteException("Unable to create and establish connection to database.");
                }
            }

            if (!_logHandlerRegistered)
            {
                lock (_logLock)
                {
                    // Checked again inside the lock because another thread may have installed the
                    // handler between the unlocked check and taking the lock; without it the
                    // handler would be attached twice and every message logged twice.
                    if (!_logHandlerRegistered)
                    {
                        // The default handler is removed and the static one attached once for the
                        // whole process, so messages from every connector, including ones built
                        // later, go through SQLiteLog_Log_Static.
                        SQLiteLog.RemoveDefaultHandler();
                        SQLiteLog.Log += SQLiteLog_Log_Static;
                        _logHandlerRegistered = true;
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        public string DatabasePath => databasePath;
        /// <summary>
        /// Although it looks like an instance property, it reads and writes the static
        /// _tempSyncMode, so assigning it on one connector changes the sync mode of all connections
        /// opened afterwards in the process.
        /// </summary>
        public SynchronizationModes? TemporarySyncMode { get => _tempSyncMode; set => _tempSyncMode = value; }

        private const int SQLITE_WARNING_AUTOINDEX = 284;

        /// <summary>
        /// Filters the global SQLite log: the automatic-index warning and BUSY (5) or LOCKED (6)
        /// codes are dropped, and everything else becomes a warning. If the error code cannot be
        /// converted to an int, the exception is swallowed and the message is still logged.
        /// </summary>
        private static void SQLiteLog_Log_Static(object sender, LogEventArgs e)
        {
            try
            {
                if (e.ErrorCode != null)
                {
                    // ErrorCode arrives as an object, so it is converted before it is compared
                    // with the integer codes below.
                    int code = Convert.ToInt32(e.ErrorCode);

                    // AutoIndex warning - normal during write operations
                    if (code == SQLITE_WARNING_AUTOINDEX)
                    {
                        return;
                    }

                    // SQLITE_BUSY or SQLITE_LOCKED - normal in WAL mode during concurrent access
                    if (code == 5 || code == 6)
                    {
                        return;
                    }
                }
            }
            catch { }

            Logging.Instance.Warn(string.Format("SQLite error ({0}): {1}", e.ErrorCode, e.Message));
        }

        #region Backup operations

        /// <summary>
        /// Writes a copy of the live database to backUpDbFile with ".db" forced on the end, e.g.
        /// "nightly" and "nightly.DB" both become "nightly.db". If that file already exists the
        /// method returns without writing and without an error. Otherwise it makes up to five
        /// attempts and throws only when none of them produced a file that passes the quick check.
        /// </summary>
        public override void BackupDatabase(string backUpDbFile)
        {
            LastError = null;

            // Ensure trailing ".db"
            string fullPath = Regex.Replace(backUpDbFile, ".db$", string.Empty, RegexOptions.IgnoreCase) + ".db";
            // Returning silently here means an existing file is never overwritten;
            // BackupDatabaseIfChanged checks the same condition first and throws instead.
            if (File.Exists(fullPath))
            {
                return;
            }

            // Retry loop to handle WAL and page locks (e.g. BUSY, LOCKED)
            int attempts = 5;
            bool isValid = false;

            // An attempt that throws stores the exception and retries immediately, while an
            // attempt whose copy fails validation waits 250 ms first. After five attempts isValid
            // is still false and the exception below carries the most recent stored error, if
            // there was one.
            while (attempts > 0 && !isValid)
            {
                attempts--;
                try
                {
                    // Later attempts write into the same destination file again, and the backup
                    // API replaces the destination's content each time.
                    BackupDatabase(databasePath, fullPath);

                    // Validate backup using quick_check
                    isValid = CheckDatabase(fullPath, fastCheck: true);

                    if (!isValid)
                    {
                        Thread.Sleep(250);
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex;
                }
            }

            if (!isValid)
            {
                throw new InvalidOperationException(
                    "SQLite backup failed after all attempts: " +
                    fullPath,
                    LastError);
            }
        }

        /// <summary>
        /// Performs an online backup using native SQLite serialization.
        /// </summary>
        private static void BackupDatabase(string source, string destination)
        {
            // The destination folder is created on demand so the backup API can create the
            // destination file inside it.
            string dir = Path.GetDirectoryName(destination);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Both connections are built directly rather than through GetSQLiteConnection, so they
            // open without the per-path journal mode, sync mode or busy timeout that helper
            // applies.
            string sourceConnString = $"Data Source={source};foreign keys=True";
            string destConnString = $"Data Source={destination};foreign keys=True";

            using (SQLiteConnection sourceConn = new SQLiteConnection(sourceConnString))
            using (SQLiteConnection destConn = new SQLiteConnection(destConnString))
            {
                // Both files must be open before the page copy; the destination file is created by
                // this open if it does not exist yet.
                sourceConn.Open();
                destConn.Open();

                // Native SQLite Online Backup API
                // pages: -1 - Copies all pages in a single step; retries after 100 ms when busy.
                sourceConn.BackupDatabase(destConn, "main", "main", -1, null, 100);
            }
        }

        /// <summary>
        /// Creates a backup and then fingerprints it; the caller's isDuplicate callback decides
        /// whether an identical backup already exists. The new file is deleted and Skipped returned
        /// only when a fingerprint was computed, a callback was supplied and the callback returned
        /// true. In every other case, including a failed fingerprint, the file is kept and Created
        /// is returned.
        /// </summary>
        public override BackupOutcome BackupDatabaseIfChanged(string backUpDbFile, Func<string, bool> isDuplicate)
        {
            // Ensure trailing ".db"
            string fullPath = Regex.Replace(backUpDbFile, ".db$", string.Empty, RegexOptions.IgnoreCase) + ".db";

            // Unlike BackupDatabase(string), an existing target is an error here, so the backup
            // made below is always a new file and the fingerprint below always describes this
            // run's content.
            if (File.Exists(fullPath))
            {
                throw new IOException("Backup file already exists: " + fullPath);
            }

            // Create the backup file (or throws on failure via the existing retry path).
            BackupDatabase(fullPath);   // the existing 5-attempt online-backup-API call

            // Compute the fingerprint off the freshly created backup.
            string fingerprint = ComputeContentFingerprint(fullPath);

            // If we got a fingerprint AND the caller says it's a duplicate -> skip.
            if (fingerprint != null && isDuplicate != null && isDuplicate(fingerprint))
            {
                // The file created a moment ago is removed, so a skipped backup leaves nothing
                // behind; the fingerprint is still returned so the caller can record it.
                File.Delete(fullPath);
                return BackupOutcome.Skipped(fingerprint);
            }

            // Otherwise (committed, or fingerprint failed) keep the backup.
            return BackupOutcome.Created(fingerprint);
        }

        /// <summary>Deterministic whole-content fingerprint of a SQLite database file.
        /// Order-independent within a table (per-row digests are XOR-combined) and layout-independent
        /// (decodes stored values to canonical content, not raw pages). Returns null on failure.
        /// Tables returned by <see cref="GetNoBackupTableNames"/>, and any columns listed in
        /// <see cref="FingerprintIgnoredColumns"/>, are excluded.
        /// Opens a separate read connection to <paramref name="dbPath"/>.</summary>
        private static string ComputeContentFingerprint(string dbPath)
        {
            // Fetched outside the try block, so an exception from GetNoBackupTableNames propagates
            // to the caller instead of producing a null fingerprint.
            List<string> ignoredTables = GetNoBackupTableNames();

            try
            {
                ContentFingerprintBuilder builder = new ContentFingerprintBuilder();

                // The MD5 instance is reused for every row of every table; it is reset after each
                // row digest below.
                using (SQLiteConnection conn = new SQLiteConnection($"Data Source={dbPath};foreign keys=True"))
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    conn.Open();

                    List<string> tables = new List<string>();
                    // Table names come from sqlite_master, so the fingerprint covers every user
                    // table present in the backup file, not a fixed list.
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Skip SQLite's internal tables and virtual tables; every other table that
                        // isn't one of the excluded tables is fingerprinted.
                        cmd.CommandText =
                            "SELECT name FROM sqlite_master WHERE type = 'table'" +
                            " AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'" +
                            " AND sql NOT LIKE 'CREATE VIRTUAL%'";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string n = reader.GetString(0);
                                // Excluded tables never reach the builder, so rows in them cannot
                                // change the fingerprint.
                                if (ignoredTables.Contains(n, true/*ignoreCase*/))
                                {
                                    continue;
                                }
                                tables.Add(n);
                            }
                        }
                    }

                    // Digest tags: NULL, then a (4-byte length + bytes) pair for each non-NULL value.
                    byte[] tagNull = { 0x4E };
                    byte[] tagVal  = { 0x56 };

                    foreach (string tableName in tables)
                    {
                        // Discover the table's columns, dropping any excluded for fingerprinting.
                        string[] ignoredCols;
                        List<string> cols = new List<string>();
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            // The table name is wrapped in double quotes so names that need
                            // quoting still work; column 1 of table_info's result is the column
                            // name.
                            cmd.CommandText = $"PRAGMA table_info(\"{tableName}\")";
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    cols.Add(reader.GetString(1));
                                }
                            }
                        }

                        // Columns removed here are left out of the SELECT below and out of the
                        // column list passed to the builder.
                        if (FingerprintIgnoredColumns.TryGetValue(tableName, out ignoredCols))
                        {
                            cols.RemoveAll(c => ignoredCols.Contains(c, StringComparer.OrdinalIgnoreCase));
                        }

                        // A table whose columns are all ignored is skipped entirely and is not
                        // recorded in the builder at all.
                        if (cols.Count == 0)
                        {
                            continue;
                        }

                        // Per-table accumulators: the row count plus two 64-bit halves of the
                        // running XOR of all 128-bit row digests. A table with no rows keeps all
                        // three at zero.
                        long rowCount = 0L;
                        ulong xorHi = 0UL;
                        ulong xorLo = 0UL;

                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            // Each column is wrapped in CAST(... AS BLOB) so NULL/INTEGER/REAL/TEXT all come
                            // back as raw bytes - this is what makes the fingerprint layout-independent
                            // (raw pages aren't: insertion order yields different pages for the same logical rows).
                            string colList = string.Join(", ", cols.Select(c => $"CAST(\"{c}\" AS BLOB)"));
                            cmd.CommandText = $"SELECT {colList} FROM \"{tableName}\"";

                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // One 128-bit digest per row; folded with XOR so the result doesn't
                                    // depend on row order at all.
                                    for (int i = 0; i < cols.Count; i++)
                                    {
                                        // Columns are read by position, which matches cols because
                                        // the SELECT list was built from cols in the same order.
                                        if (reader.IsDBNull(i))
                                        {
                                            md5.TransformBlock(tagNull, 0, 1, null, 0);
                                        }
                                        else
                                        {
                                            // After the CAST every non-NULL value should come back
                                            // as a byte array; anything else is hashed as an empty
                                            // value so a row still produces a digest.
                                            byte[] bytes = reader.GetValue(i) as byte[] ?? Array.Empty<byte>();
                                            // BitConverter emits the int's 4 bytes in the
                                            // machine's byte order.
                                            byte[] len = BitConverter.GetBytes(bytes.Length);
                                            md5.TransformBlock(tagVal, 0, 1, null, 0);
                                            md5.TransformBlock(len, 0, len.Length, null, 0);
                                            md5.TransformBlock(bytes, 0, bytes.Length, null, 0);
                                        }
                                    }

                                    // Finishing with an empty final block closes this row's hash
                                    // so that Hash can be read.
                                    md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                                    byte[] rowDigest = md5.Hash;   // exactly 16 bytes (128 bits)
                                    // Resets the hash so the next row starts from a clean state
                                    // instead of continuing this row's data.
                                    md5.Initialize();

                                    unchecked
                                    {
                                        // XOR is commutative, so rows A then B give hA^hB, which
                                        // equals hB^hA; reordering rows inside a table leaves the
                                        // pair unchanged, while the separate rowCount still
                                        // records how many rows were folded in.
                                        xorHi ^= BitConverter.ToUInt64(rowDigest, 0);
                                        xorLo ^= BitConverter.ToUInt64(rowDigest, 8);
                                        rowCount++;
                                    }
                                }
                            }
                        }

                        // The builder receives the table name, surviving column names, row count
                        // and combined digest; Build below turns everything added into the final
                        // string.
                        builder.AddTable(tableName, cols, rowCount, xorHi, xorLo);
                    }
                }

                return builder.Build();
            }
            catch (Exception ex)
            {
                // A failure only logs and returns null, which BackupDatabaseIfChanged treats as
                // "keep the backup".
                Logging.Instance.Error("ComputeContentFingerprint failed: " + ex.Message);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Copies the backup file's pages over the live database at databasePath, then opens a
        /// fresh connector on it and quick-checks it. It returns true on a valid import, returns
        /// false at once if the reopened database reports it is unavailable, and repeats the copy
        /// after 250 ms while the check fails, up to five times. Exceptions are stored in LastError
        /// and rethrown.
        /// </summary>
        public override bool ImportDatabase(string backUpDbFile)
        {
            LastError = null;

            // Ensure ends with ".db"
            string sourcePath = Regex.Replace(backUpDbFile, ".db$", string.Empty, RegexOptions.IgnoreCase) + ".db";
            bool isValid = false;

            try
            {
                int attempts = 5;
                while (attempts > 0 && !isValid)
                {
                    attempts--;
                    // Source and destination are reversed relative to a backup: the backup file is
                    // read and the live database file is overwritten.
                    BackupDatabase(sourcePath, databasePath);

                    // Building a new connector runs the full constructor, which opens the file
                    // again and sets IsDatabaseAvalible from that open.
                    SQLiteConnector connector = new SQLiteConnector(databasePath);
                    if (connector.IsDatabaseAvalible)
                    {
                        isValid = CheckDatabase(connector, true);
                        if (!isValid)
                        {
                            Thread.Sleep(250);
                            continue;
                        }
                    }
                    // Reached with isValid true after a good check, or with false when the
                    // reopened database was not available; only a failed check loops again.
                    return isValid;
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
                throw;
            }

            return isValid;
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// Null is treated as "not valid" instead of throwing.
        /// </summary>
        public static bool CheckDatabase(SQLiteConnector connector, bool fastCheck = true)
        {
            if (connector == null)
            {
                return false;
            }
            return CheckDatabase(connector.databasePath, fastCheck);
        }

        /// <summary>
        /// Returns true only when a probe query reads back "ok" or a non-negative number. A missing
        /// file, a failed open, a NULL result, any other text such as an integrity error message,
        /// or any exception gives false.
        /// </summary>
        private static bool CheckDatabase(string dbPath, bool fastCheck = true)
        {
            if (!File.Exists(dbPath))
            {
                return false;
            }

            try
            {
                SQLiteConnectionStringBuilder errorConnection = new SQLiteConnectionStringBuilder();
                errorConnection.DataSource = dbPath;
                // FailIfMissing stops the open from creating an empty file that would then pass
                // the check.
                errorConnection.FailIfMissing = true;

                using (var conn = new SQLiteConnection(errorConnection.ConnectionString))
                {
                    conn.Open();

                    string cmdText;
                    FileInfo fi = new FileInfo(dbPath);
                    // 1024 * 1024 * 1024 = 1,073,741,824 bytes. A 500 MB file with fastCheck gets
                    // quick_check(1); a 2 GB file with fastCheck only counts the rows of
                    // sqlite_schema.
                    if (fi.Length < 1024 * 1024 * 1024) // less 1 G
                    {
                        // Normal mode: Perform either quick or full check
                        cmdText = fastCheck ? "PRAGMA quick_check(1);" : "PRAGMA integrity_check(1);";
                    }
                    else
                    {
                        // Large database mode: skip full traversal to avoid blocking
                        // - fastCheck=true: use metadata count as lightweight readability check
                        // - fastCheck=false: use PRAGMA quick_check (still faster than integrity_check)
                        cmdText = fastCheck ? "SELECT COUNT(*) FROM sqlite_schema;" : "PRAGMA quick_check(1);";
                    }

                    using (var cmd = new SQLiteCommand(cmdText, conn))
                    {
                        // quick_check(1) and integrity_check(1) return a single row that is either
                        // "ok" or the first problem found, and the COUNT query returns a number,
                        // so one scalar is enough.
                        object result = cmd.ExecuteScalar();

                        if (result == null || result == DBNull.Value)
                        {
                            return false;
                        }

                        string txt = result.ToString();

                        if (txt.Equals("OK", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }

                        // Logic for large database mode: If the schema count can be read, it's readable
                        if (long.TryParse(txt, out long count))
                        {
                            return count >= 0;
                        }

                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static string GetDatabaseInfo(SQLiteConnector connector)
        {
            StringBuilder sqlVersion = new StringBuilder();
            object version = connector.GetVar("SELECT sqlite_version();");
            sqlVersion.AppendLine("Version: " + (version?.ToString()));
            DataTable optionsTable = connector.GetTable("PRAGMA compile_options;");
            // The DataTable is disposed once its rows have been copied into the text.
            using (optionsTable)
            {
                foreach (DataRow r in optionsTable.Rows)
                {
                    sqlVersion.AppendLine(r[0].ToString());
                }
            }
            return sqlVersion.ToString();
        }

        /// <summary>
        /// Retries ExecuteCopyTables up to five times. BUSY (5) or LOCKED (6) waits 100, 200, 400
        /// and then 800 ms between attempts and rethrows after logging on the fifth failure. A
        /// schema-changed error (17) clears all connection pools and waits 50 ms before the next
        /// attempt. Any other exception ends the method at once.
        /// </summary>
        public static void CopyTables(string sourceDatabase, string targetDatabase, Enum table, Enum[] columns, Enum mainColumn = null)
        {
            int maxRetries = 5;
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    ExecuteCopyTables(sourceDatabase, targetDatabase, table, columns, mainColumn);
                    return;
                }
                catch (SQLiteException ex) when (ex.ErrorCode == 6 || ex.ErrorCode == 5)
                {
                    if (attempt < maxRetries - 1)
                    {
                        Logging.Instance.Warn($"Database locked (attempt {attempt + 1}/{maxRetries}), retrying...");
                        // 100 * 2^attempt: attempt 0 waits 100 ms and attempt 3 waits 800 ms;
                        // attempt 4 never sleeps because it is the last.
                        Thread.Sleep(100 * (int)Math.Pow(2, attempt)); // exponential backoff
                    }
                    else
                    {
                        Logging.Instance.Error(ex, $"Failed to copy tables after {maxRetries} retries - database locked");
                        throw; // no more retries
                    }
                }
                catch (SQLiteException ex) when (ex.ErrorCode == 17)
                {
                    // Schema changed - retry after clearing connection pools
                    if (attempt < maxRetries - 1)
                    {
                        Logging.Instance.Warn($"Schema changed (attempt {attempt + 1}/{maxRetries}), retrying...");
                        // Pooled connections may still hold the old schema, so the next attempt
                        // starts without them.
                        SQLiteConnection.ClearAllPools();
                        Thread.Sleep(50);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        private static void ExecuteCopyTables(string sourceDatabase, string targetDatabase, Enum table, Enum[] columns, Enum mainColumn)
        {
            // The target file is the main database of this connection, and the source file is
            // attached to it under the alias tempDatabase.
            SQLiteConnection connection = new SQLiteConnection(GetSQLiteConnection(targetDatabase));
            using (connection)
            {
                connection.Open();

                // Set only after ATTACH succeeds, so the finally block never tries to detach an
                // alias that was never attached.
                bool attached = false;
                try
                {
                    // Attach the temporary database
                    using (SQLiteCommand cmd = new SQLiteCommand("ATTACH DATABASE @path AS tempDatabase", connection))
                    {
                        // The source path is bound as a parameter, so quotes or other special
                        // characters in it need no escaping.
                        cmd.Parameters.AddWithValue("@path", sourceDatabase);
                        cmd.ExecuteNonQuery();
                        attached = true;
                    }

                    List<string> columnList = new List<string>();
                    // Enum names are used as column names, so the enum members must match the
                    // column names in both databases.
                    foreach (Enum column in columns)
                    {
                        columnList.Add(column.ToString());
                    }

                    // Check if the table exists in the attached database
                    using (SQLiteCommand tableCheckCmd = new SQLiteCommand($"SELECT COUNT(*) FROM {"tempDatabase"}.sqlite_master WHERE type='table' AND name LIKE '{table}';", connection))
                    {
                        // A missing source table is not an error; the early return still runs the
                        // finally block, so the source is detached.
                        if ((long)tableCheckCmd.ExecuteScalar() == 0)
                        {
                            // Table does not exist in the attached database, exit the method.
                            return;
                        }
                    }

                    string joinedColumns = string.Join(",", columnList);
                    // Example: table filedata, columns {Path, Size}, mainColumn Path builds INSERT
                    // INTO filedata(Path,Size) SELECT Path,Size FROM tempDatabase.filedata WHERE
                    // Path NOT IN (SELECT Path FROM filedata). Source rows whose Path already
                    // exists in the target are skipped.
                    StringBuilder query = new StringBuilder($"INSERT INTO {table}({joinedColumns})\r\n                                SELECT {joinedColumns} FROM {"tempDatabase"}.{table}");
                    if (mainColumn != null)
                    {
                        query.Append($" WHERE {mainColumn} NOT IN (SELECT {mainColumn} FROM {table})");
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(query.ToString(), connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    // Detach with retry logic
                    if (attached)
                    {
                        // Up to three DETACH attempts with 100 ms between them, retried only for
                        // errors whose message mentions "locked". After the third failure it only
                        // logs, so the caller does not see a failure at this point.
                        for (int i = 0; i < 3; i++)
                        {
                            try
                            {
                                using (SQLiteCommand cmd = new SQLiteCommand("DETACH DATABASE tempDatabase", connection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                break; // success
                            }
                            catch (SQLiteException ex) when (ex.ErrorCode == 1 && ex.Message.Contains("locked"))
                            {
                                if (i < 2)
                                {
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    Logging.Instance.Warn($"Failed to detach after 3 attempts: {ex.Message}");
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Single-column form of AddNewColumns; the index flag becomes a one-element array.
        /// </summary>
        public override void AddNewColumn(Tables targetTable, DbColumn newColumn, bool index = false)
        {
            LastError = null;
            AddNewColumns(targetTable, new[] { newColumn }, new[] { index });
        }

        /// <summary>
        /// Batched column migration: one schema probe for the whole batch, missing columns added in a
        /// single transaction (ALTER TABLE ... ADD COLUMN is a schema-only change - no table rebuild,
        /// no row rewrite - so this costs essentially nothing per table regardless of row count).
        /// Columns already present are skipped. Sets TemporarySyncMode=Off for the migration only.
        /// </summary>
        public override void AddNewColumns(Tables targetTable, DbColumn[] newColumns, bool[] indexes = null)
        {
            // Does nothing for the pseudo-tables, an empty batch or a table that does not exist,
            // so callers can run it on every start. Errors in the batch are not thrown; they are
            // left in LastError and the log by UpdateTable.
            LastError = null;

            // The pseudo-tables All and None, and an empty batch, are no-ops.
            if (targetTable == Tables.All || targetTable == Tables.None || newColumns == null || newColumns.Length == 0)
            {
                return;
            }

            if (!IsTableExist(targetTable.ToString()))
            {
                return;
            }

            // Pending = genuinely not present yet, paired with its index flag.
            List<(DbColumn Column, bool Index)> pending = new List<(DbColumn, bool)>();
            // WHERE 1 = 2 returns no rows but still fills the DataTable's column schema, which
            // makes this a cheap way to list the table's current columns.
            using (DataTable table = GetTable($"SELECT * FROM `{targetTable}` WHERE 1 = 2;"))
            {
                for (int i = 0; i < newColumns.Length; i++)
                {
                    DbColumn column = newColumns[i];
                    if (column != null && !table.Columns.Contains(column.ColumnName))
                    {
                        // A missing or short indexes array means "no index": with three columns
                        // and indexes = { true }, only the first column gets an index.
                        bool index = indexes != null && i < indexes.Length && indexes[i];
                        pending.Add((column, index));
                    }
                }
            }

            // When every requested column is already present, the sync mode is never touched and
            // no transaction is opened.
            if (pending.Count == 0)
            {
                return;
            }

            // SQLite DDL is transactional itself, so the whole batch commits/rolls back as one unit;
            // UpdateTable runs the statements in a single transaction. Scoped to just this migration -
            // the previous sync mode is restored afterwards.
            SynchronizationModes? previousSyncMode = TemporarySyncMode;
            // The static sync mode changes for the whole process, so connections opened by other
            // connectors during the migration also use Off until the finally block restores the
            // old value.
            TemporarySyncMode = SynchronizationModes.Off;
            try
            {
                List<string> queries = new List<string>();
                foreach ((DbColumn Column, bool Index) item in pending)
                {
                    // DEFAULT is appended verbatim, so DefaultValue must already be a valid SQL
                    // literal such as 0 or 'x'. SQLite refuses to add a NOT NULL column to an
                    // existing table unless it also has a non-NULL default.
                    string query = $"ALTER TABLE {targetTable} ADD COLUMN {item.Column.ColumnName} " + SQLiteDataConstants.GetCorespondentType(item.Column.ColDataType);
                    if (item.Column.NotNull)
                    {
                        query += " NOT NULL";
                    }
                    if (!String.IsNullOrWhiteSpace(item.Column.DefaultValue))
                    {
                        query += " DEFAULT " + item.Column.DefaultValue;
                    }
                    queries.Add(query);

                    if (item.Index)
                    {
                        string unique = item.Column.Unique ? "UNIQUE" : String.Empty;
                        // Example: column Size on filedata gives the index name filedata_Size; IF
                        // NOT EXISTS makes repeated runs harmless.
                        string indexName = $"{targetTable}_{item.Column.ColumnName}";
                        queries.Add($"CREATE {unique} INDEX IF NOT EXISTS {indexName} ON {targetTable} ({item.Column.ColumnName})");
                    }
                }
                // Foreign keys are off for the migration connection and the command timeout is
                // raised to 600 seconds; the returned result is not inspected here.
                UpdateTable(queries, null, false, 600);
            }
            finally
            {
                // Restored in finally, so an exception while building the statements cannot leave
                // the whole process running with Off.
                TemporarySyncMode = previousSyncMode;
            }
        }

        #region Public Methods
        public void SetMode(Modes mode)
        {
            // Reset temporary sync mode to default when switching to WAL
            if (mode == Modes.WAL)
            {
                _tempSyncMode = null;
            }
            _journalModes[databasePath] = mode;

            using (SQLiteConnection conn = GetSQLiteConnection(databasePath, false, true))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand($"PRAGMA journal_mode={mode};", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
        #region SQLAbsconnector implementation

        public override bool IsTableExist(string tableName)
        {
            LastError = null;
            // Single quotes are doubled for the SQL literal, e.g. o'brien becomes 'o''brien'. LIKE
            // makes the match ignore ASCII case, and a null name yields LIKE '', which matches no
            // table.
            string query = @"SELECT name FROM sqlite_master WHERE type='table' AND name LIKE '" + tableName?.Replace("'", "''") + "';";
            using (DataTable dataTable = GetTable(query))
            {
                return dataTable != null && dataTable.Rows.Count > 0;
            }
        }

        /// <summary>Single connection-level probe (PRAGMA table_info) instead of selecting from the table itself.</summary>
        public override bool IsColumnExist(Tables tableName, string column)
        {
            LastError = null;
            string query = $"SELECT 1 FROM pragma_table_info('{tableName}') WHERE name LIKE '{column?.Replace("'", "''")}';";
            using (DataTable dataTable = GetTable(query))
            {
                return dataTable != null && dataTable.Rows.Count > 0;
            }
        }

        public override string[] GetTables()
        {
            LastError = null;
            // Only sqlite_sequence is filtered out; every other table in sqlite_master is
            // returned.
            string query = @"SELECT name FROM sqlite_master WHERE type='table' AND name !='sqlite_sequence';";
            using (DataTable dataTable = GetTable(query))
            {
                List<string> list = new List<string>();
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        list.Add(dataRow.Field<string>("name"));
                    }
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// Non-throwing query: an empty query, no database path, or a query rejected by
        /// IsValidQuery in read-only mode returns false with an InvalidOperationException. Any
        /// failure while running the query returns false with the exception in both error and
        /// LastError.
        /// </summary>
        public override bool TryGetTable(string query, out DataTable table, out Exception error)
        {
            table = null;
            error = null;
            if (string.IsNullOrWhiteSpace(query) || string.IsNullOrWhiteSpace(databasePath) ||
                (ReadOnly && !IsValidQuery(query)))
            {
                error = new InvalidOperationException("The query is empty or not allowed.");
                return false;
            }

            // Created first so the error path can dispose whatever it had already filled; copied out only on success.
            DataTable result = new DataTable();

            try
            {
                // No pooling and foreign keys on; the connection is closed before the filled table
                // is returned.
                using (SQLiteConnection connection = GetSQLiteConnection(databasePath, false, true))
                {
                    connection.Open();
                    using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(query, connection))
                    {
                        dataAdapter.Fill(result);
                    }
                }

                table = result;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                error = ex;
                result.Dispose();

                // BUSY/LOCKED under concurrency with WAL - clear pool to give next query a fresh connection
                if (ex is SQLiteException sqlEx && (sqlEx.ResultCode == SQLiteErrorCode.Busy ||
                    sqlEx.ResultCode == SQLiteErrorCode.Locked))
                {
                    // Clearing every pool means the next query in the process opens a new
                    // connection instead of reusing one that was involved in the lock conflict.
                    SQLiteConnection.ClearAllPools();
                }

                return false;
            }
        }

        /// <inheritdoc />
        public override DataTable GetTable(string query)
        {
            // Returns null for an empty query, a query rejected in read-only mode, or no database
            // path. SQLite errors are logged and rethrown, and other exception types propagate
            // without logging, so this overload throws where TryGetTable returns false.
            LastError = null;
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            if (ReadOnly)
            {
                if (!IsValidQuery(query))
                {
                    return null;
                }
            }
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                return null;
            }

            DataTable dataTable = new DataTable();
            SQLiteConnection connection = GetSQLiteConnection(databasePath, false, true);
            try
            {
                using (connection)
                {
                    connection.Open();
                    using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(query, connection))
                    {
                        dataAdapter.Fill(dataTable);
                    }
                }
            }
            catch (SQLiteException ex)
            {
                LastError = ex;
                Logging.Instance.Error($"[SQLite] Error: {ex.Message}, ResultCode: {ex.ResultCode}");

                // BUSY=5, LOCKED=6 - clear pool to resolve concurrency issues with WAL mode
                if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                {
                    // The connections opened here are not pooled, but the pools are cleared for
                    // the whole process so other pooled connections are also rebuilt.
                    SQLiteConnection.ClearAllPools();
                    Logging.Instance.Info("[SQLite] Cleared all pools");
                }

                throw;
            }

            return dataTable;
        }

        /// <inheritdoc />
        public override DataTable GetTable(string query, IEnumerable<DbParameter> parameters)
        {
            // Same guards as the string-only overload, but every exception is caught and logged
            // with the query. The caller then gets an empty or partly filled table and must check
            // LastError to tell a failure from an empty result.
            LastError = null;
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            if (ReadOnly)
            {
                if (!IsValidQuery(query))
                {
                    return null;
                }
            }
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                return null;
            }

            DataTable dataTable = new DataTable();
            try
            {
                SQLiteConnection connection = GetSQLiteConnection(databasePath, false, true);
                using (connection)
                {
                    connection.Open();
                    using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(query, connection))
                    {
                        if (parameters != null && parameters.Any())
                        {
                            // The caller's parameter objects are added to this command's SELECT;
                            // their names must match the placeholders in the query text.
                            dataAdapter.SelectCommand.Parameters.AddRange(parameters.ToArray());
                        }
                        dataAdapter.Fill(dataTable);
                    }
                }
            }
            catch (Exception exception)
            {
                LastError = exception;
                Logging.Instance.Error(exception, query);
            }

            return dataTable;
        }

        /// <summary>
        /// Streams rows to readAction instead of buffering them in a DataTable. The reader exists
        /// only during the callback, and exceptions thrown by the callback are caught, logged and
        /// stored in LastError like query errors.
        /// </summary>
        public override void ExecuteReader(string query, IEnumerable<DbParameter> parameters, Action<DbDataReader> readAction)
        {
            LastError = null;

            if (string.IsNullOrWhiteSpace(query) || readAction == null)
            {
                return;
            }

            if (ReadOnly && !IsValidQuery(query))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(databasePath))
            {
                return;
            }

            try
            {
                using (SQLiteConnection connection = GetSQLiteConnection(databasePath, false, true))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        if (parameters != null && parameters.Any())
                        {
                            command.Parameters.AddRange(parameters.ToArray());
                        }

                        // SequentialAccess means readAction must read each row's columns in
                        // ascending order; going back to an earlier column is not supported.
                        using (SQLiteDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                        {
                            readAction(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
                Logging.Instance.Error(ex, query);
            }
        }

        /// <summary>
        /// Runs all queries in one transaction on one connection: the first failing statement stops
        /// the batch, logs the error and rolls everything back. The same parameter list is attached
        /// once and shared by every statement. In read-only mode, or with no queries or no path,
        /// nothing runs and the empty result is returned.
        /// </summary>
        public override UpdateTableData UpdateTable(List<string> queries, IList<DbParameter> dbParameters = null, bool foreignKeys = true, int timeOut = -1)
        {
            LastError = null;

            UpdateTableData result = new UpdateTableData();

            if (ReadOnly || queries == null || queries.Count == 0 || string.IsNullOrWhiteSpace(databasePath))
            {
                return result;
            }

            System.Diagnostics.Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            SQLiteConnection connection = GetSQLiteConnection(databasePath, false, foreignKeys);

            int affectedRows = 0;
            Exception runError = null;

            using (connection)
            {
                // Open runs before the try block, so a failure to open escapes to the caller
                // instead of being turned into a result object.
                connection.Open();

                try
                {
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        using (SQLiteCommand command = connection.CreateCommand())
                        {
                            // The timeout is only ever raised: with timeOut 600 and a current
                            // value of 30 it becomes 600, while a requested value below the
                            // current one is ignored; -1 means "leave it".
                            if (timeOut != -1 && command.CommandTimeout < timeOut)
                            {
                                command.CommandTimeout = timeOut;
                            }

                            command.Transaction = transaction;

                            if (dbParameters != null)
                            {
                                DbParameter[] arr = dbParameters.ToArray();
                                if (arr.Any())
                                {
                                    command.Parameters.AddRange(arr);
                                }
                            }

                            foreach (string query in queries)
                            {
                                // Blank entries are skipped without counting as statements, so a
                                // list of only blank queries commits an empty transaction.
                                if (string.IsNullOrWhiteSpace(query)) continue;

                                try
                                {
                                    command.CommandText = query;
                                    affectedRows += command.ExecuteNonQuery();
                                }
                                catch (Exception exception)
                                {
                                    LastError = exception;
                                    Logging.Instance.Error(exception, query);
                                    runError = exception;
                                    break;
                                }
                            }
                        }

                        if (runError == null)
                        {
                            transaction.Commit();
                            // The connection's last row id is copied only when it is positive and
                            // the batch changed rows, so a batch of pure schema or no-op
                            // statements leaves LastInsertedRowId as it was.
                            if (connection.LastInsertRowId > 0 && affectedRows > 0)
                            {
                                LastInsertedRowId = connection.LastInsertRowId;
                            }
                        }
                        else
                        {
                            // The id is cleared on rollback because any row it referred to was
                            // removed by the rollback.
                            LastInsertedRowId = 0;
                            transaction.Rollback();
                        }
                    }
                }
                catch (Exception ex)
                {
                    runError = ex;
                    LastInsertedRowId = 0;
                    LastError = ex;
                    Logging.Instance.Error(ex, Logging.GetCallerInfo() +
                        Environment.NewLine + string.Join(Environment.NewLine, queries));
                }
            }

            stopwatch.Stop();

            // AffectedRows is the sum reported by the statements that ran, including those before
            // a failure.
            result.IsSuccess = runError == null;
            result.Error = runError;
            result.AffectedRows = affectedRows;

            return result;
        }

        /// <summary>
        /// Drops each named table on one connection opened with foreign keys off; names are
        /// inserted verbatim, and IF EXISTS makes already-missing tables a no-op. Does nothing in
        /// read-only mode or when the list is empty.
        /// </summary>
        public override void DropTables(List<string> tableNames)
        {
            LastError = null;

            if (ReadOnly || tableNames == null || !tableNames.Any() || string.IsNullOrWhiteSpace(databasePath))
            {
                return;
            }

            using (SQLiteConnection connection = GetSQLiteConnection(databasePath, false))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    foreach (string table in tableNames)
                    {
                        command.CommandText = "DROP TABLE IF EXISTS " + table + ";";
                        command.ExecuteNonQuery();
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Always trims directory paths and refreshes planner statistics; only with fast=false does
        /// it also run VACUUM, which rewrites the whole file.
        /// </summary>
        public override void OptimizeDatabase(bool fast = true)
        {
            LastError = null;
            FixDirectories();

            // PRAGMA analysis_limit=1000 limits ANALYZE to only the first 1000 rows of each index/table,
            // providing statistics in milliseconds instead of potentially minutes. Statistics are still
            // generally accurate for common live databases, and PRAGMA optimize will improve cost calculations over time.
            string query = "PRAGMA analysis_limit=1000; ANALYZE; PRAGMA optimize;";
            // Runs through UpdateTable, so these statements share one transaction and errors only
            // reach LastError and the log.
            UpdateTable(query, null, true);

            if (fast)
            {
                return;
            }

            query = @"VACUUM";

            // VACUUM runs on its own connection rather than through UpdateTable because SQLite
            // does not allow VACUUM inside a transaction, and UpdateTable always opens one.
            using (SQLiteConnection connection = GetSQLiteConnection(databasePath, false, false))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void FixDirectories()
        {
            LastError = null;

            // Removes one trailing backslash from every stored path longer than three characters,
            // e.g. C:\Data\ (8 characters) becomes C:\Data, while a drive root such as C:\ (3
            // characters) keeps its backslash.
            string query = $"UPDATE {Tables.directorydata} SET {Column.Path} = SUBSTR({Column.Path}, 1, LENGTH({Column.Path}) - 1) "
                + $"WHERE LENGTH({Column.Path})>3 AND {Column.Path} LIKE '{"%\\"}'";

            UpdateTable(query, null, true);
        }

        #endregion

        #region Implements maintenance locks

        // Maintenance lock file path - located next to database file
        private string MaintenanceLockFile => databasePath + ".maintenance";

        /// <summary>
        /// Attempts to acquire an exclusive maintenance lock using file creation.
        /// Returns true if lock was acquired successfully, false if already locked.
        /// A lock file left behind by a crashed process is cleaned up as stale.
        /// </summary>
        public bool TryAcquireMaintenanceLock(int staleMinutes = 20)
        {
            // A second acquire on an instance that already holds the lock only increments the
            // depth and touches no file. Another instance, even in the same process, sees the
            // existing file and gets false.
            LastError = null;
            lock (_maintenanceLockSync)
            {
                if (_maintenanceLockDepth > 0)
                {
                    _maintenanceLockDepth++;
                    return true;
                }

                // A dead or expired owner's file is removed first so that the CreateNew below can
                // succeed.
                CleanupStaleMaintenanceLock(staleMinutes);

                try
                {
                    // Attempt exclusive file creation using Create + Write to ensure strict permissions
                    using (var fs = new FileStream(MaintenanceLockFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    using (var sw = new StreamWriter(fs))
                    {
                        using (var currentProcess = Process.GetCurrentProcess())
                        {
                            // Written as pid|machine|timestamp; IsLockOwnerDeadLocal reads the
                            // first two fields to decide whether the owner is gone.
                            sw.Write($"{currentProcess.Id}|{Environment.MachineName}|{DateTime.UtcNow:o}");
                        }
                    }

                    _maintenanceLockDepth = 1;
                    return true;
                }
                catch (IOException)
                {
                    // A lock held by someone else is the expected outcome, so no error is logged
                    // or stored; other IOException types such as a missing folder also end here.
                    return false;
                }
                catch (Exception ex)
                {
                    LastError = ex;
                    Logging.Instance.Error(ex, "SQLite TryAcquireMaintenanceLock");
                    return false;
                }
            }
        }

        /// <summary>
        /// Releases the maintenance lock by deleting the lock file.
        /// Safe to call even if lock was not acquired.
        /// </summary>
        public void ReleaseMaintenanceLock()
        {
            // Calls without a matching acquire are ignored. Each call undoes one acquire, and the
            // file is deleted only on the release that brings the depth back to zero.
            LastError = null;
            lock (_maintenanceLockSync)
            {
                if (_maintenanceLockDepth == 0)
                {
                    return;
                }

                _maintenanceLockDepth--;
                if (_maintenanceLockDepth > 0)
                {
                    return;
                }

                try
                {
                    if (File.Exists(MaintenanceLockFile))
                    {
                        File.Delete(MaintenanceLockFile);
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex;
                    Logging.Instance.Error(ex, "SQLite ReleaseMaintenanceLock");
                }
            }
        }

        /// <summary>
        /// Checks if maintenance lock file exists.
        /// Cleans up stale locks before check.
        /// </summary>
        public bool IsMaintenanceLocked(int staleMinutes = 20)
        {
            // Does not look at this instance's own depth, so the holder of the lock also sees
            // true. Any exception while checking counts as unlocked.
            try
            {
                if (!File.Exists(MaintenanceLockFile))
                {
                    return false;
                }

                // A file left by a process on this machine that no longer runs is removed and
                // treated as unlocked, whatever its age.
                if (IsLockOwnerDeadLocal())
                {
                    CleanupStaleMaintenanceLock(staleMinutes);
                    return false;
                }

                // The file is written only once when it is created, so its age is the time since
                // the lock was taken. With staleMinutes 20, a lock taken 25 minutes ago is removed
                // even if its owner still runs.
                var lastWriteUtc = File.GetLastWriteTimeUtc(MaintenanceLockFile);
                if (DateTime.UtcNow - lastWriteUtc > TimeSpan.FromMinutes(staleMinutes))
                {
                    CleanupStaleMaintenanceLock(staleMinutes);
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for maintenance lock to be released, with timeout.
        /// Returns true if lock was released, false if timeout occurred.
        /// Cleans up stale locks (older than staleMinutes) automatically.
        /// </summary>
        public bool WaitForMaintenanceUnlock(int timeoutSeconds = 15, int staleMinutes = 20)
        {
            // Returns at once when there is no lock; otherwise the first recheck comes only after
            // the first 500 ms sleep.
            if (!IsMaintenanceLocked(staleMinutes))
            {
                return true;
            }

            DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            // Polls every 500 ms, so the default 15-second timeout allows about 30 rechecks, each
            // of which can also clear a stale lock.
            while (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(500);
                if (!IsMaintenanceLocked(staleMinutes))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the lock file when its owner is a dead local process or the file is older than
        /// staleMinutes; a live, recent lock is left alone. Errors are logged and stored, not
        /// thrown.
        /// </summary>
        private void CleanupStaleMaintenanceLock(int staleMinutes)
        {
            try
            {
                if (!File.Exists(MaintenanceLockFile))
                {
                    return;
                }

                if (IsLockOwnerDeadLocal())
                {
                    File.Delete(MaintenanceLockFile);
                    return;
                }

                var lastWriteUtc = File.GetLastWriteTimeUtc(MaintenanceLockFile);
                if (DateTime.UtcNow - lastWriteUtc > TimeSpan.FromMinutes(staleMinutes))
                {
                    File.Delete(MaintenanceLockFile);
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
                Logging.Instance.Error(ex, "SQLite CleanupStaleMaintenanceLock");
            }
        }

        /// <summary>
        /// Returns true only when the file names this machine and a positive process id that no
        /// longer exists or has exited. An empty or malformed file, a different machine, or any
        /// read error gives false, which leaves the age rule as the only way to clear the lock.
        /// </summary>
        private bool IsLockOwnerDeadLocal()
        {
            try
            {
                if (!File.Exists(MaintenanceLockFile))
                {
                    return false;
                }

                string content = File.ReadAllText(MaintenanceLockFile)?.Trim();
                if (string.IsNullOrEmpty(content))
                {
                    return false;
                }

                var parts = content.Split('|');
                if (parts.Length < 2 || !int.TryParse(parts[0], out int pid) || pid <= 0)
                {
                    return false;
                }

                if (!string.Equals(parts[1], Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                try
                {
                    // GetProcessById throws ArgumentException when no process has that id, which
                    // the catch below treats as a dead owner.
                    using (Process process = Process.GetProcessById(pid))
                    {
                        return process.HasExited;
                    }
                }
                catch (ArgumentException)
                {
                    // Process with that PID doesn't exist anymore
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Single place where per-file settings are applied: the journal mode comes from
        /// _journalModes for this exact path string, else DefaultMode, and the sync mode from the
        /// static _tempSyncMode. FailIfMissing means the connection never creates the file. Pooling
        /// and foreign keys are off unless the caller asks for them.
        /// </summary>
        private static SQLiteConnection GetSQLiteConnection(string path, bool pooling = false, bool foreignKeys = false)
        {
            SQLiteConnectionStringBuilder errorConnection = new SQLiteConnectionStringBuilder()
            {
                DataSource = path,
                Pooling = pooling,
                ForeignKeys = foreignKeys,
                FailIfMissing = true,
                JournalMode = (SQLiteJournalModeEnum)(_journalModes.TryGetValue(path, out var mode) ? mode : DefaultMode),
                SyncMode = _tempSyncMode.GetValueOrDefault(),
                PageSize = 4096,
                CacheSize = 51200,
                ["temp_store"] = "MEMORY",
                ["wal_autocheckpoint"] = "2000"
            };

            var connection = new SQLiteConnection(errorConnection.ConnectionString);
            // BusyTimeout is in milliseconds: a connection waits up to 30 seconds on a locked
            // database before an operation fails with BUSY.
            connection.BusyTimeout = 30000;
            return connection;
        }


        #region Db2DirectoryConnector implementation

        public override DbParameter GetDbParameter(string name, object value)
        {
            return new SQLiteParameter(name, value);
        }

        public override DbParameter GetDbParameter(string name, byte[] value)
        {
            // The parameter size is set to the array length so the whole blob is bound as binary
            // data.
            return new SQLiteParameter(name, DbType.Binary, value.Length) { Value = value };
        }

        #endregion

        #region Advanced functions

        public override string GetCastAsInt64Query(Column column)
        {
            // Example: Column.FileVersion renders as CAST(FileVersion AS INTEGER), using the enum
            // member's name as the column.
            return $"CAST({column} AS INTEGER)";
        }

        public override string GetFileNameQuery(string column)
        {
            // Returns the file-name part of a path column; the caller must bind @SLASH_PARAM to
            // the separator. With separator \ and C:\a\b.txt, the inner REPLACE gives C:ab.txt,
            // RTRIM strips those characters from the right up to the last \ leaving C:\a\, and the
            // outer REPLACE removes that prefix, leaving b.txt.
            return " REPLACE(" + column + ", RTRIM(" + column + ", REPLACE(" + column + ", @SLASH_PARAM, '')), '') ";
        }

        public override string EscapeString(string data)
        {
            throw new NotImplementedException(data);
        }

        public override string GetReplaceQuery(string input, string pattern, string replace)
        {
            // Emits a call to a REPLACE_REGEX SQL function; the three arguments are inserted
            // verbatim, so each must already be a SQL expression, literal or parameter name.
            return "REPLACE_REGEX(" + input + ", " + pattern + ", " + replace + ")";
        }

        public override string GetReplaceQuery(string data)
        {
            return "REPLACE_REGEX(" + data + ")";
        }

        public override string GetLikeQuery(string column, string pattern, bool escape = true)
        {
            // SQLite's built-in LIKE folds case only for ASCII letters, so a pattern with any
            // character above 0x7F is sent to the PATH_LIKE function instead of the base class's
            // LIKE expression.
            if (ContainsNonAscii(pattern))
            {
                return " PATH_LIKE(" + column + "," + pattern + ") ";
            }
            return base.GetLikeQuery(column, pattern, escape);
        }
        #endregion

        /// <summary>
        /// Opens the file once to prove it is usable and records the outcome in IsDatabaseAvalible.
        /// Only SQLiteException is caught; any other exception escapes to the constructor. A failed
        /// open returns false even after creating the file, so the caller must try again.
        /// </summary>
        private bool TryConnectOrCreateDb()
        {
            try
            {
                SQLiteConnectionStringBuilder errorConnection = new SQLiteConnectionStringBuilder();
                errorConnection.DataSource = databasePath;
                errorConnection.ForeignKeys = true;
                errorConnection.FailIfMissing = true;

                using (SQLiteConnection conn = new SQLiteConnection(errorConnection.ConnectionString))
                {
                    conn.Open();
                    // The assignment and the return value are the same: true only when the
                    // connection reached the Open state.
                    return (this.IsDatabaseAvalible = (conn.State == ConnectionState.Open));
                }
            }
            catch (SQLiteException)
            {
                // SQLiteConnection.CreateFile makes a new empty file, so a database file that is
                // missing when the open fails is created when createIfMissing is set.
                if (createIfMissing && !File.Exists(databasePath))
                {
                    SQLiteConnection.CreateFile(databasePath);
                }
            }
            return false;
        }

        private static bool ContainsNonAscii(string text)
        {
            // Matches any character outside the range 0 to 127, so a single non-ASCII character
            // anywhere in the text returns true.
            return Regex.IsMatch(text, "[^\x00-\x7F]");
        }
        #endregion

        /// <summary>Copies the file metadata columns (file version, renderer and modified time) from the
        /// source database onto the rows with the same path in the target database, retrying while the
        /// database is busy or locked.</summary>
        public static void UpdateFileMetaFromSource(string sourceDatabase, string targetDatabase)
        {
            // Retries only on BUSY (5) and LOCKED (6), waiting 100, 200, 400 and 800 ms between
            // attempts, and rethrows on the fifth failure without logging. A schema-changed error
            // is not retried here, unlike in CopyTables.
            int maxRetries = 5;
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    ExecuteUpdateFileMeta(sourceDatabase, targetDatabase);
                    return;
                }
                catch (SQLiteException ex) when (ex.ErrorCode == 6 || ex.ErrorCode == 5)
                {
                    if (attempt < maxRetries - 1)
                    {
                        Thread.Sleep((int)Math.Pow(2, attempt) * 100);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        private static void ExecuteUpdateFileMeta(string sourceDatabase, string targetDatabase)
        {
            // The target database is the main database of this connection, and the source file is
            // attached to it as metaSrc.
            using (SQLiteConnection connection = new SQLiteConnection(GetSQLiteConnection(targetDatabase)))
            {
                connection.Open();

                bool attached = false;
                try
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ATTACH DATABASE @src AS metaSrc", connection))
                    {
                        cmd.Parameters.AddWithValue("@src", sourceDatabase);
                        cmd.ExecuteNonQuery();
                        // Set only after ATTACH succeeds so the finally block detaches only an
                        // alias that exists.
                        attached = true;
                    }

                    using (SQLiteCommand tblCheckCmd = new SQLiteCommand(
                        $"SELECT COUNT(*) FROM {"metaSrc"}.sqlite_master WHERE type='table' AND name LIKE '{Tables.filedata}';", connection))
                    {
                        // A source without the file table leaves the target unchanged; the finally
                        // block still detaches.
                        if ((long)tblCheckCmd.ExecuteScalar() == 0)
                        {
                            return;
                        }
                    }

                    // Guard file_version != 0: rows with an unset version are never propagated
                    // over real data. GROUP BY path picks one representative row per path in the source.
                    using (SQLiteCommand cmd = new SQLiteCommand(
                        $"UPDATE {Tables.filedata} SET\r\n" +
                        $"                            {Column.FileVersion} = s.{Column.FileVersion},\r\n" +
                        $"                            {Column.FileRenderer} = s.{Column.FileRenderer},\r\n" +
                        $"                            {Column.FileModified} = s.{Column.FileModified}\r\n" +
                        $"                        FROM (\r\n" +
                        $"                            SELECT {Column.Path}, {Column.FileVersion}, {Column.FileRenderer}, {Column.FileModified}\r\n" +
                        $"                            FROM {"metaSrc"}.{Tables.filedata}\r\n" +
                        $"                            WHERE {Column.FileVersion} != 0\r\n" +
                        $"                            GROUP BY {Column.Path}\r\n" +
                        $"                        ) AS s\r\n" +
                        $"                        WHERE {Tables.filedata}.{Column.Path} = s.{Column.Path}", connection))
                    {
                        // Only target rows whose Path has a source row with a non-zero version are
                        // changed; all other target rows keep their values.
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    if (attached)
                    {
                        // Up to three DETACH attempts with 100 ms between them, retried only for
                        // "locked" errors; if the third attempt also fails, the loop ends without
                        // logging or throwing.
                        for (int i = 0; i < 3; i++)
                        {
                            try
                            {
                                using (SQLiteCommand cmd = new SQLiteCommand("DETACH DATABASE metaSrc", connection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                break;
                            }
                            catch (SQLiteException ex) when (ex.ErrorCode == 1 && ex.Message.Contains("locked"))
                            {
                                if (i < 2)
                                {
                                    Thread.Sleep(100);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
