/*
 * Connects the program to a MySQL server through MySqlConnector and carries out its database work
 * there: queries, transactional updates, column additions, dumps for backup, restores, table
 * optimisation and removal of orphan rows from the file table. The constructor builds two
 * connection strings from the same parts: a pooled one for everyday queries and one without pool
 * options that dedicated connections extend. Every connection opened through OpenConnection is
 * tagged with the process-wide ClientId and given session settings worked out once per process.
 * Restore takes the maintenance lock table and loads into a temporary schema before swapping
 * tables into the live one. The orphan swap backs off while that table holds a recent row, and it
 * and optimisation run their heavy steps inside BeginMaintenance.
 */
using Prinotix.Classes.Extensions;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Proxy;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;

namespace VelroRen.Core.Connectors
{
    public class MySqlConnector : SQLAbsConnector
    {
        /// <summary>
        /// The pooled connection string used by ordinary queries; CreateDatabase points it at no
        /// schema while it creates one and then restores the schema form.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// The same server, credentials, schema and SSL settings without pool options, ending in
        /// ';' so that callers can append their own options, as the swap, the restore and
        /// timeout-bound updates do.
        /// </summary>
        private string _safeConnectionString;

        internal const string DB_CHARSET = "utf8mb4";
        internal const string DB_COLLATE = "utf8mb4_unicode_ci";

        /// <summary>
        /// Median round trip in milliseconds at or above which compression is turned on in auto
        /// mode: a 12 ms median compresses, a 4 ms one does not.
        /// </summary>
        private const double CompressRttThresholdMs = 10d;
        /// <summary>
        /// 1 MiB: the block read by the dump scan and the FileStream buffer size used when reading
        /// and rewriting dumps.
        /// </summary>
        private const int ScanBlockSize = 1048576;
        /// <summary>
        /// While a dump is rewritten, a line starting with U or u is held in memory only up to this
        /// many bytes; a longer line is copied out unchanged.
        /// </summary>
        private const int MaxUseLineLength = 512;

        /// <summary>
        /// One compression decision per host name, compared without case and kept for the life of
        /// the process; the port is not part of the key.
        /// </summary>
        private static readonly Dictionary<string, bool> _compressDecision = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _compressLock = new object();
        /// <summary>
        /// Random per process, 32 hex digits in the N format; OpenConnection sends it on each
        /// connection through the SQL from MySqlDataConstans.GetSetClientIdSql.
        /// </summary>
        public static readonly string ClientId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Data types whose values enter the row fingerprint as an MD5 digest instead of their full
        /// bytes, which keeps the concatenated row string short.
        /// </summary>
        private static readonly HashSet<string> FingerprintLargeTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "blob", "mediumblob", "longblob", "text", "mediumtext", "longtext", "json"
        };

        /// <summary>
        /// Opens a first connection to check the server and sets IsDatabaseAvalible. Failures are
        /// reported through a message box, or only through the log and console when silent, instead
        /// of being thrown. A blank database selects no schema and creates none.
        /// </summary>
        public MySqlConnector(string host, string port, string user, string password, string database, bool silent = false)
        {
            // Example: database "assets" gives "database=assets;", which BuildConnectionString
            // puts at the front of both connection strings.
            string schemaQuery = string.IsNullOrWhiteSpace(database) ? string.Empty : "database=" + database + ";";
            try
            {
                // Blank credentials fail before any network call; the general catch further down
                // turns this into the connection error message.
                if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password))
                {
                    throw new Exception("Invalid username/password");
                }
                _connectionString = BuildConnectionString(schemaQuery);
                // The schema is created after the using block so the probe connection is closed
                // first; CreateDatabase opens connections of its own.
                bool createSchema = false;
                using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString))
                {
                    conn.Open();
                    IsDatabaseAvalible = conn.State == ConnectionState.Open;
                    // A pooled session may still open after its schema was dropped, so the schema
                    // is looked up explicitly instead of trusting a successful Open.
                    if (IsDatabaseAvalible && !string.IsNullOrWhiteSpace(database) && !SchemaExists(conn, database))
                    {
                        Logging.Instance.Warn("MySQL schema '" + database + "' is missing on " + host + ":" + port +
                            ", but the connection opened (stale pooled session) - clearing the pool and creating the schema.");
                        // Clearing the pool discards the sessions bound to the vanished schema, so
                        // later opens start new sessions.
                        global::MySqlConnector.MySqlConnection.ClearPool(conn);
                        IsDatabaseAvalible = false;
                        createSchema = true;
                    }
                }
                if (createSchema)
                {
                    CreateDatabase();
                }
            }
            catch (global::MySqlConnector.MySqlException ex)
            {
                // Server error numbers map onto the enum by value; a number the enum does not name
                // stays a plain value and reaches the default branch of the switch.
                var code = (MysqlServerErrorCodes)ex.Number;
                // An outer error numbered 0 that wraps a 1049 error is also treated as a missing
                // schema.
                if (code == MysqlServerErrorCodes.Unknown && ex.InnerException is global::MySqlConnector.MySqlException inner && inner.Number == 1049)
                {
                    code = MysqlServerErrorCodes.ER_BAD_DB_ERROR;
                }
                // Every error other than a missing schema gets one retry with a freshly built
                // connection string; a retry that opens ends the constructor without any message.
                if (code != MysqlServerErrorCodes.ER_BAD_DB_ERROR)
                {
                    _connectionString = BuildConnectionString(schemaQuery);
                    try
                    {
                        using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString))
                        {
                            conn.Open();
                            IsDatabaseAvalible = conn.State == ConnectionState.Open;
                            if (IsDatabaseAvalible)
                            {
                                return;
                            }
                        }
                    }
                    catch (Exception retryEx)
                    {
                        // A failed retry is only logged; the first error still decides the message
                        // shown below.
                        Logging.Instance.Error(retryEx);
                    }
                }
                else
                {
                    Logging.Instance.Error(ex);
                }

                switch (code)
                {
                    case MysqlServerErrorCodes.ER_ACCESS_DENIED_ERROR:
                        // The credentials message is suppressed when silent, or when host, user
                        // and password are all blank.
                        if (!silent && (!string.IsNullOrWhiteSpace(host) || !string.IsNullOrWhiteSpace(user) || !string.IsNullOrWhiteSpace(password)))
                        {
                            MessageBox.Show(Resources.MySql_InvalidCredentialsMessage, Resources.MySql_ConnectionErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case MysqlServerErrorCodes.ER_BAD_DB_ERROR:
                        // A missing schema is created instead of reported.
                        CreateDatabase();
                        break;
                    default:
                        // Silent callers get host, port, message and error number in the log and
                        // on the console instead of a dialog.
                        if (silent)
                        {
                            string message = $"MySQL connection failed ({host}:{port}): {ex.Message} [code {ex.Number}]";
                            Logging.Instance.Error(message);
                            Console.WriteLine(message);
                        }
                        else
                        {
                            MessageBox.Show(ex.Message + "\n" + Resources.MySql_ErrorCodeLabel + " " + ex.Number.ToString() + "\n" + Resources.MySql_ContactAdminMessage,
                                Resources.MySql_ConnectionErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                if (silent)
                {
                    Console.WriteLine("MySQL connection failed (" + host + ":" + port + "): " + ex.Message);
                }
                else
                {
                    MessageBox.Show(ex.Message + "\n" + Resources.MySql_ContactAdminMessage, Resources.MySql_ConnectionErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Creates the schema in three steps: point _connectionString at no schema, because
            // connecting with database= naming a missing schema fails; run CREATE SCHEMA through
            // UpdateTable; then restore the schema form and open once to set IsDatabaseAvalible. A
            // failure is logged and shown, or logged and written to the console when silent.
            void CreateDatabase()
            {
                try
                {
                    _connectionString = BuildConnectionString(string.Empty);
                    // IF NOT EXISTS keeps a repeat harmless, for example when the schema appears
                    // between the check and this statement; the character set matches the utf8mb4
                    // charset named in the connection strings.
                    string query = "CREATE SCHEMA IF NOT EXISTS `" + database + "` DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;";
                    UpdateTable(query, null);
                    _connectionString = BuildConnectionString(schemaQuery);
                    using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString))
                    {
                        conn.Open();
                        IsDatabaseAvalible = conn.State == ConnectionState.Open;
                    }
                    Logging.Instance.Info("Creating database " + database);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "Can't create database " + database);
                    if (silent)
                    {
                        Console.WriteLine("Can't create database " + database + ": " + ex.Message);
                        return;
                    }
                    MessageBox.Show(ex.Message + "\n" + Resources.MySql_ContactAdminMessage, Resources.MySql_ConnectionErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Builds both strings from the captured host, port, user and password plus the given
            // schema fragment. The password goes through MySqlConnectionStringBuilder, so a value
            // holding characters such as ';' or quotes comes out quoted as a proper key/value
            // pair. _safeConnectionString is assigned as a side effect, so each call replaces that
            // field.
            string BuildConnectionString(string schema)
            {
                _safeConnectionString = schema + "server=" + host + ";User Id=" + user + ";" + new MySqlConnectionStringBuilder { Password = password }.ConnectionString + ";Port=" + port +
                    ";charset=utf8mb4;SslMode=Preferred;AllowPublicKeyRetrieval=True;Allow User Variables=True;";
                // Only the returned string carries pool settings: at least 1 and at most 80 pooled
                // connections, with a TCP keepalive every 300 s.
                string connectionString = _safeConnectionString + "Pooling=true;Minimum Pool Size=1;Maximum Pool Size=80;Keepalive=300;";
                // Compression is decided only when a schema is named, so the schema-less string
                // used while creating a schema never starts the RTT probe; when it is on, both
                // strings get Compress=true.
                if (!string.IsNullOrWhiteSpace(schema) && ResolveShouldCompress(host, port, user, password))
                {
                    _safeConnectionString += "Compress=true;";
                    connectionString += "Compress=true;";
                }
                return connectionString;
            }
        }

        /// <summary>
        /// The schema name is passed as a parameter, not spliced into the SQL; any count above zero
        /// means the schema exists.
        /// </summary>
        private static bool SchemaExists(global::MySqlConnector.MySqlConnection conn, string database)
        {
            using (var cmd = new global::MySqlConnector.MySqlCommand("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @schema", conn))
            {
                cmd.Parameters.AddWithValue("@schema", database);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Checks the server's buffer pool at most once per process. The flag is set before the
        /// attempt, so a failure such as missing privileges is logged and not retried. The flag is
        /// tested twice, outside and inside SessionInitLock, so concurrent first connections make
        /// one attempt between them.
        /// </summary>
        private static void TryApplyGlobalInit(global::MySqlConnector.MySqlConnection conn)
        {
            if (_globalInitAttempted)
            {
                return;
            }
            lock (SessionInitLock)
            {
                if (_globalInitAttempted)
                {
                    return;
                }
                _globalInitAttempted = true;
                try
                {
                    // innodb_buffer_pool_size has only a global value; SHOW SESSION VARIABLES
                    // lists the global value for such variables, so the shared reader can fetch
                    // it.
                    if (!ReadSessionVars(conn, "innodb_buffer_pool_size").TryGetValue("innodb_buffer_pool_size", out long current))
                    {
                        Logging.Instance.Info("MySQL innodb_buffer_pool_size: <unknown>, skipping bump.");
                        return;
                    }
                    // Example: a server at 128 MiB is raised to 512 MiB, while one already at 1
                    // GiB is left alone.
                    if (current >= DesiredInnodbBufferPoolSize)
                    {
                        Logging.Instance.Info($"MySQL innodb_buffer_pool_size already sufficient: {current} bytes.");
                        return;
                    }
                    using (var cmd = new global::MySqlConnector.MySqlCommand($"SET GLOBAL innodb_buffer_pool_size = {DesiredInnodbBufferPoolSize}", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    Logging.Instance.Info($"MySQL innodb_buffer_pool_size bumped {current} -> {DesiredInnodbBufferPoolSize} bytes (online resize, async).");
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "Failed to bump innodb_buffer_pool_size (check privileges or chunk_size).");
                }
            }
        }

        /// <summary>
        /// Builds once per process the SET SESSION statements that lift three variables to their
        /// desired minimums, reading the current values on the first connection that asks. The
        /// volatile field lets later callers read the cached string without taking the lock.
        /// </summary>
        private static string GetSessionInitSql(global::MySqlConnector.MySqlConnection conn)
        {
            string cached = _sessionInitSql;
            if (cached != null)
            {
                return cached;
            }
            lock (SessionInitLock)
            {
                if (_sessionInitSql != null)
                {
                    return _sessionInitSql;
                }
                try
                {
                    var vars = ReadSessionVars(conn, "tmp_table_size", "max_heap_table_size", "group_concat_max_len");
                    var statements = new List<string>();
                    // Each variable is raised only when the server's value was read as a number
                    // and is lower. Example: tmp_table_size and max_heap_table_size at 16777216
                    // with group_concat_max_len at 1048576 give two SET statements for the 256 MiB
                    // sizes and none for group_concat_max_len.
                    if (vars.TryGetValue("tmp_table_size", out long tmpTableSize) && tmpTableSize < DesiredTmpTableSize)
                    {
                        statements.Add($"SET SESSION tmp_table_size = {DesiredTmpTableSize}");
                    }
                    if (vars.TryGetValue("max_heap_table_size", out long maxHeapTableSize) && maxHeapTableSize < DesiredMaxHeapTableSize)
                    {
                        statements.Add($"SET SESSION max_heap_table_size = {DesiredMaxHeapTableSize}");
                    }
                    if (vars.TryGetValue("group_concat_max_len", out long groupConcatMaxLen) && groupConcatMaxLen < DesiredGroupConcatMaxLen)
                    {
                        statements.Add($"SET SESSION group_concat_max_len = {DesiredGroupConcatMaxLen}");
                    }
                    // The statements are joined with "; " and a trailing ';' into one batch that
                    // OpenConnection runs on every new connection.
                    _sessionInitSql = statements.Count > 0 ? string.Join("; ", statements) + ";" : string.Empty;
                    Logging.Instance.Info("MySQL session init SQL: " + (_sessionInitSql.Length == 0 ? "<none — globals already sufficient>" : _sessionInitSql));
                    return _sessionInitSql;
                }
                catch (Exception ex)
                {
                    // The cache stays null, so the next OpenConnection reads the variables again;
                    // this connection gets no session settings.
                    Logging.Instance.Error(ex, "Failed to read MySQL session variables; will retry on next connection.");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the named variables whose values parse as long integers. A value such as ON, or
        /// a name the server does not know, is simply absent, so callers test with TryGetValue. The
        /// names are placed in quotes into the IN list, so they must be fixed identifiers like the
        /// ones passed here.
        /// </summary>
        private static Dictionary<string, long> ReadSessionVars(global::MySqlConnector.MySqlConnection conn, params string[] names)
        {
            var result = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            if (names == null || names.Length == 0)
            {
                return result;
            }
            string list = string.Join(",", names.Select(n => "'" + n + "'"));
            using (var cmd = new global::MySqlConnector.MySqlCommand("SHOW SESSION VARIABLES WHERE Variable_name IN (" + list + ")", conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader.GetString(0);
                    if (long.TryParse(reader.GetString(1), out long value))
                    {
                        result[name] = value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// MySQL database address resolved from the active connection string.
        /// </summary>
        public (string Host, uint Port, string Database) DatabaseAddress
        {
            // Parsed afresh from _connectionString on each read, so it follows any change
            // CreateDatabase makes; Database comes back empty when no schema was given.
            get
            {
                var builder = new MySqlConnectionStringBuilder(_connectionString);
                return (builder.Server, builder.Port, builder.Database);
            }
        }

        /// <summary>
        /// When set, the dump export counts rows exactly and calls it with a percentage about once
        /// a second through Mb_ExportProgressChanged.
        /// </summary>
        public Action<int> BackupProgressCallback { get; set; }

        /// <summary>
        /// Serializes the one-time probes so two threads starting at once share a single attempt.
        /// </summary>
        private static readonly object SessionInitLock = new object();

        /// <summary>
        /// Server-side variables this process needs on every session. <see cref="_sessionInitSql"/>
        /// stays empty while the server already offers enough. The buffer pool is bumped once per process instead
        /// (<see cref="TryApplyGlobalInit"/>).
        /// </summary>
        private const long DesiredTmpTableSize = 256L << 20;
        /// <summary>
        /// 256 MiB as well; the server keeps an in-memory temporary table only up to the smaller of
        /// tmp_table_size and max_heap_table_size, so the two are raised together.
        /// </summary>
        private const long DesiredMaxHeapTableSize = 256L << 20;
        /// <summary>
        /// 1 MiB of GROUP_CONCAT output before the server truncates the result.
        /// </summary>
        private const long DesiredGroupConcatMaxLen = 1048576L;
        /// <summary>
        /// 512 MiB, set globally by TryApplyGlobalInit only when the server's pool is smaller,
        /// unlike the session values above.
        /// </summary>
        private const long DesiredInnodbBufferPoolSize = 512L << 20;

        /// <summary>
        /// null means not built yet, empty means nothing needs setting; assigned only while
        /// SessionInitLock is held.
        /// </summary>
        private static volatile string _sessionInitSql;
        /// <summary>
        /// Set to true under SessionInitLock before the buffer pool attempt, whatever the attempt's
        /// outcome.
        /// </summary>
        private static volatile bool _globalInitAttempted;

        /// <summary>
        /// Set while ImportDatabase is in progress, so a UI can surface live status.
        /// </summary>
        private Action<int> _importProgressCallback;

        /// <summary>
        /// Name of the table used by TryAcquireMaintenanceLock/ReleaseMaintenanceLock.
        /// Exposed as a public constant so callers can exclude the table from data exports.
        /// </summary>
        public const string LockTableName = "db_maintenance_lock";
        /// <summary>
        /// Table used by the file orphan swap. A leftover from an interrupted run is dropped by <see cref="RecoverFileSwap"/>.
        /// </summary>
        public const string FileSwapTableName = "file_swap";
        /// <summary>
        /// Name the original file table has between the rename and its drop.
        /// </summary>
        public const string FileSwapOldTableName = "file_swap_old";
        /// <summary>
        /// Default thresholds for the swap: at least this many orphan rows must exist, otherwise
        /// the swap is not started.
        /// </summary>
        public const long SwapMinOrphanRows = 500_000;
        /// <summary>
        /// Above this many live rows the swap is not tried, because each live row has to be copied
        /// into the new table.
        /// </summary>
        public const long SwapMaxLiveRows = 2_000_000;
        // 2 orphans per surviving row: below that the ranged delete is cheaper
        public const int SwapMinOrphansPerLiveRow = 2;

        // Appended to constraint names of the swap table, because constraint names must be unique within the schema.
        private const string SwapConstraintSuffix = "_swap";

        /// <summary>
        /// Per-statement timeout of ten minutes for the swap's counts, copies and DDL;
        /// OptimizeDatabase reuses it for each OPTIMIZE TABLE.
        /// </summary>
        private const int SwapStatementTimeoutSeconds = 600;
        /// <summary>
        /// Width of one copy window in ID values, not rows: IDs 1 to 50,000 form the first window
        /// whatever gaps they contain.
        /// </summary>
        private const int SwapCopyWindow = 50_000;
        /// <summary>
        /// lock_wait_timeout set on the swap session: a LOCK TABLES that waits longer fails with
        /// error 1205, which TryLockForSwap retries.
        /// </summary>
        private const int SwapLockWaitSeconds = 5;
        /// <summary>
        /// Total tries per LOCK TABLES, so a busy table costs at most three 5 s waits and two 2 s
        /// pauses before the error is thrown.
        /// </summary>
        private const int SwapLockAttempts = 3;

        /// <summary>
        /// Time budget for the statements run while the swap holds its write locks.
        /// </summary>
        private const int SwapLockedBudgetSeconds = 15;

        /// <summary>
        /// Outcome of <see cref="TryRemoveFileOrphansBySwap"/>. Informational: removal failure is never fatal,
        /// the caller logs a warning and leaves the orphan rows in place.
        /// </summary>
        public enum OrphanSwapResult
        {
            /// <summary>The swap was not started: not supported, too few orphans, another swap running, or maintenance seen at a check point.</summary>
            NotApplied,
            /// <summary>Cancelled between steps; the rename never ran.</summary>
            Cancelled,
            /// <summary>The file table now holds only the rows the swap copied.</summary>
            Completed,
        }

        /// <summary>
        /// Removes orphan rows from the file table, those whose FileDataId or ParentFileId no longer exists
        /// in filedata, by copying the live rows into a new table and renaming it over the original.
        /// </summary>
        public OrphanSwapResult TryRemoveFileOrphansBySwap(Func<bool> isCancelled = null, Action<double> reportProgress = null, long minOrphanRows = SwapMinOrphanRows, long maxLiveRows = SwapMaxLiveRows, int minOrphansPerLiveRow = SwapMinOrphansPerLiveRow, Action beforeFinalLock = null) {
            // Read-only connectors never change tables, so nothing is attempted.
            if (ReadOnly) return OrphanSwapResult.NotApplied;
            // renamed and swapTableCreated are written by RunFileSwap through ref so they survive
            // an exception: they decide whether a failure still counts as Completed and whether
            // file_swap must be dropped.
            var result = OrphanSwapResult.NotApplied;
            bool renamed = false;
            bool swapTableCreated = false;
            try {
                // This connection only holds the swap's named lock. GET_LOCK belongs to the
                // session, and the connection is unpooled, so the lock lasts until this connection
                // is disposed at the end of the outer try, after the cleanup below.
                using var conn = OpenConnection(GetSwapConnectionString());
                // A named lock refused at once means another connection is already swapping this
                // schema.
                if (!TryAcquireSwapLock(conn)) {
                    Logging.Instance.Info("File orphan swap: skipped, another swap is running");
                    return OrphanSwapResult.NotApplied;
                }
                try {
                    // The work runs on a second unpooled connection; disposing it when this try is
                    // left, also on an exception, ends its session and with it any LOCK TABLES
                    // still held.
                    using var swapConn = OpenConnection(GetSwapConnectionString());
                    result = RunFileSwap(swapConn, isCancelled, reportProgress, minOrphanRows, maxLiveRows, minOrphansPerLiveRow, beforeFinalLock, ref renamed, ref swapTableCreated);
                } catch (Exception ex) {
                    Logging.Instance.Warn($"File orphan swap: failed, renamed={renamed}: {ex.Message}");
                    // After the rename the file table already holds the cleaned copy, so an
                    // exception from a later step still reports Completed.
                    result = renamed ? OrphanSwapResult.Completed : OrphanSwapResult.NotApplied;
                }
                // Covers every exit after file_swap was created without a rename: cancellation,
                // NotApplied or an exception. The named lock is still held here, so no other swap
                // can be using the table.
                if (!renamed && swapTableCreated) DropSwapTableQuietly();
            } catch (Exception ex) {
                Logging.Instance.Warn("File orphan swap: lock connection failed: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Runs the swap in stages. It checks server support and state, counts live rows against
        /// the thresholds and creates file_swap with file's own definition. Live rows are then
        /// copied in ID windows without long locks. Under short write locks, changes made during
        /// the copy are reconciled and file_swap is renamed over file. Cancellation is checked
        /// between stages and windows; before the rename it leaves at most file_swap behind, which
        /// the caller drops.
        /// </summary>
        private OrphanSwapResult RunFileSwap(global::MySqlConnector.MySqlConnection conn, Func<bool> isCancelled, Action<double> reportProgress, long minOrphanRows, long maxLiveRows,
            int minOrphansPerLiveRow, Action beforeFinalLock, ref bool renamed, ref bool swapTableCreated) {
            const string table = nameof(VelroRen.Core.Types.Tables.file);
            const string filedataTable = nameof(VelroRen.Core.Types.Tables.filedata);
            if (!IsTableSwapSupported(conn)) return OrphanSwapResult.NotApplied;
            // Settings for this dedicated session only: no foreign key checks, 5 s waits for table
            // locks, information_schema statistics read fresh, and READ COMMITTED for the copy
            // statements.
            ExecuteSwapSql(conn, "SET SESSION foreign_key_checks=0");
            ExecuteSwapSql(conn, $"SET SESSION lock_wait_timeout={SwapLockWaitSeconds}");
            // With statistics caching off, the AUTO_INCREMENT read from information_schema.TABLES
            // just before the rename is the current value rather than a cached one.
            ExecuteSwapSql(conn, "SET SESSION information_schema_stats_expiry=0");
            ExecuteSwapSql(conn, "SET SESSION TRANSACTION ISOLATION LEVEL READ COMMITTED");
            // A recent row in the maintenance lock table, such as one written by a running
            // restore, stops the swap before anything is changed.
            if (IsMaintenanceActive(conn)) return OrphanSwapResult.NotApplied;
            // removes tables left behind by an interrupted swap
            RecoverFileSwap(conn);

            // checkpoint before any table is created
            if (isCancelled?.Invoke() == true) return OrphanSwapResult.Cancelled;
            // A trigger on file, or a foreign key in another table that references file, rules the
            // swap out: the new table is built only from file's own CREATE TABLE, which contains
            // neither.
            if (SwapScalarLong(conn, $"SELECT COUNT(*) FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = DATABASE() AND EVENT_OBJECT_TABLE = '{table}'", SwapStatementTimeoutSeconds) > 0
                || SwapScalarLong(conn, $"SELECT COUNT(*) FROM information_schema.REFERENTIAL_CONSTRAINTS WHERE UNIQUE_CONSTRAINT_SCHEMA = DATABASE() AND REFERENCED_TABLE_NAME = '{table}'", SwapStatementTimeoutSeconds) > 0) {
                return OrphanSwapResult.NotApplied;
            }

            // a row is live when each of its references is NULL or still exists
            string liveCheck = $"(`{table}`.`{Column.FileDataId}` IS NULL OR data.`{Column.ID}` IS NOT NULL) AND (`{table}`.`{Column.ParentFileId}` IS NULL OR parent.`{Column.ID}` IS NOT NULL)";
            // Two LEFT JOINs on filedata, aliased data and parent, supply the existence tests that
            // liveCheck reads; the same aliases must be locked in the write phase.
            string joins = $" LEFT JOIN {filedataTable} AS data ON data.`{Column.ID}` = `{table}`.`{Column.FileDataId}` LEFT JOIN {filedataTable} AS parent ON parent.`{Column.ID}` = `{table}`.`{Column.ParentFileId}`";
            long tableRows, liveRows;
            // One pass counts all rows and live rows: SUM over the boolean liveCheck adds 1 per
            // live row, and COALESCE turns the NULL sum of an empty table into 0.
            using (var countCmd = new global::MySqlConnector.MySqlCommand($"SELECT COUNT(*), COALESCE(SUM({liveCheck}), 0) FROM `{table}` FORCE INDEX (PRIMARY) " + joins, conn) { CommandTimeout = SwapStatementTimeoutSeconds })
            using (var reader = countCmd.ExecuteReader()) {
                reader.Read();
                tableRows = Convert.ToInt64(reader.GetValue(0));
                liveRows = Convert.ToInt64(reader.GetValue(1));
            }
            long orphans = tableRows - liveRows;
            Logging.Instance.Info($"File orphan swap: rows={tableRows}, live={liveRows}, orphans={orphans}");
            // Example with the defaults: 3,000,000 rows with 1,000,000 live leave 2,000,000
            // orphans. That is at least 500,000 and at least 2 per live row, so the swap goes
            // ahead. With 1,200,000 live, the 1,800,000 orphans fall short of 2,400,000 and
            // nothing is done.
            if (liveRows == 0 || liveRows > maxLiveRows || orphans < minOrphanRows || orphans < liveRows * minOrphansPerLiveRow) return OrphanSwapResult.NotApplied;

            var stopwatch = Stopwatch.StartNew();
            reportProgress?.Invoke(0.05);

            // The new table is created from file's own CREATE TABLE, so columns, indexes and
            // outgoing foreign keys match; the normalised text is kept to detect a layout change
            // before the rename.
            string createTable = GetFileCreateStatement(conn);
            string originalDefinition = NormalizeFileDefinition(createTable);
            createTable = createTable.Replace($"CREATE TABLE `{table}`", $"CREATE TABLE `{FileSwapTableName}`");
            // Example: CONSTRAINT `fk_data` becomes CONSTRAINT `fk_data_swap`;
            // RestoreFileForeignKeyNames gives it back its name after the rename.
            createTable = Regex.Replace(createTable, @"CONSTRAINT `([^`]+)`", $"CONSTRAINT `${{1}}{SwapConstraintSuffix}`");
            // set before the statement runs, so cleanup does not rely on the command succeeding
            swapTableCreated = true;
            ExecuteSwapSql(conn, createTable);
            // The ID range is fixed under a short read lock; rows inserted later with higher IDs
            // are picked up under the write lock.
            if (!TryLockForSwap(conn, $"LOCK TABLES `{table}` READ", isCancelled)) return OrphanSwapResult.Cancelled;
            long minId = SwapScalarLong(conn, $"SELECT MIN(`{Column.ID}`) FROM `{table}`");
            long maxId = SwapScalarLong(conn, $"SELECT MAX(`{Column.ID}`) FROM `{table}`");
            // The read lock is released at once, so the copy that follows does not block writers.
            ExecuteSwapSql(conn, "UNLOCK TABLES");

            // Windows are copied without table locks, each INSERT ... SELECT committing on its
            // own. Example: IDs 1 to 120,000 copy as 1-50,000, 50,001-100,000 and 100,001-120,000,
            // reporting about 0.43, 0.80 and 0.95.
            for (long from = minId; from <= maxId; from += SwapCopyWindow) {
                if (isCancelled?.Invoke() == true) return OrphanSwapResult.Cancelled;
                long to = Math.Min(maxId, from + SwapCopyWindow - 1);
                ExecuteSwapSql(conn, $"INSERT INTO `{FileSwapTableName}` SELECT `{table}`.* FROM `{table}` FORCE INDEX (PRIMARY) {joins} " +
                    $"WHERE `{table}`.`{Column.ID}` BETWEEN {from} AND {to} AND {liveCheck}");
                reportProgress?.Invoke(0.05 + 0.90 * (to - minId + 1) / (maxId - minId + 1));
            }

            // beforeFinalLock runs between the copy and the locked phase; cancellation and the
            // maintenance marker are checked again right after it.
            beforeFinalLock?.Invoke();
            if (isCancelled?.Invoke() == true) return OrphanSwapResult.Cancelled;
            if (IsMaintenanceActive(conn)) return OrphanSwapResult.NotApplied;

            // The reconcile step compares and assigns every column except ID, which is the join
            // key. <=> treats two NULLs as equal, so a column that stays NULL does not force a
            // rewrite, while a change to or from NULL does.
            List<string> columns = GetFileDataColumns(conn);
            string equal = string.Join(" AND ", columns.Select(c => $"{FileSwapTableName}.`{c}` <=> `{table}`.`{c}`"));
            string assignment = string.Join(", ", columns.Select(c => $"{FileSwapTableName}.`{c}` = `{table}`.`{c}`"));
            long copyMs = stopwatch.ElapsedMilliseconds;
            long lockedMs;

            // Everything that needs the write locks runs inside the maintenance scope, each
            // statement limited by GetLockedSecondsLeft, so the locked phase stays within
            // SwapLockedBudgetSeconds; running past it throws and abandons the swap unless the
            // rename has already run.
            using (BeginMaintenance()) {
                // LOCK TABLES must name every table and alias the locked statements use, hence
                // filedata is locked three times: plainly and as data and parent. The rename also
                // needs both file tables under WRITE.
                if (!TryLockForSwap(conn, $"LOCK TABLES `{table}` WRITE, `{FileSwapTableName}` WRITE, `{filedataTable}` READ, `{filedataTable}` AS data READ, `{filedataTable}` AS parent READ", isCancelled)) return OrphanSwapResult.Cancelled;
                var lockedStopwatch = Stopwatch.StartNew();

                // Definitions are compared without AUTO_INCREMENT, which moves with every insert;
                // any other difference means file_swap no longer matches file.
                if (NormalizeFileDefinition(GetFileCreateStatement(conn, GetLockedSecondsLeft(lockedStopwatch))) != originalDefinition) {
                    // table layout changed during the copy
                    ExecuteSwapSql(conn, "UNLOCK TABLES");
                    Logging.Instance.Info("File orphan swap: skipped, the file table definition changed during the copy");
                    return OrphanSwapResult.NotApplied;
                }

                // rows deleted or changed since they were copied
                ExecuteLockedSwapSql(conn, lockedStopwatch, $"DELETE {FileSwapTableName} FROM {FileSwapTableName} LEFT JOIN `{table}` ON `{table}`.`{Column.ID}` = {FileSwapTableName}.`{Column.ID}` " +
                    $"WHERE `{table}`.`{Column.ID}` IS NULL");
                ExecuteLockedSwapSql(conn, lockedStopwatch, $"UPDATE {FileSwapTableName} JOIN `{table}` ON `{table}`.`{Column.ID}` = {FileSwapTableName}.`{Column.ID}` " +
                    $"SET {assignment} WHERE NOT ({equal})");
                // rows inserted after the copy range was fixed
                ExecuteLockedSwapSql(conn, lockedStopwatch, $"INSERT INTO `{FileSwapTableName}` SELECT `{table}`.* FROM `{table}` {joins} " +
                    $"WHERE `{table}`.`{Column.ID}` > {maxId} AND {liveCheck}");

                // sanity check against a copy that lost most of the live rows
                long swapRows = SwapScalarLong(conn, $"SELECT COUNT(*) FROM `{FileSwapTableName}`", GetLockedSecondsLeft(lockedStopwatch));
                // Example: 1,000,000 live rows counted earlier but only 400,000 in the copy throws
                // here, so file stays as it was and file_swap is dropped.
                if (swapRows < liveRows / 2) throw new InvalidOperationException($"copy has {swapRows} rows, expected about {liveRows}");

                // keeps the AUTO_INCREMENT counter of the original table
                long nextId = SwapScalarLong(conn, $"SELECT AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{table}'", GetLockedSecondsLeft(lockedStopwatch));
                ExecuteLockedSwapSql(conn, lockedStopwatch, $"ALTER TABLE `{FileSwapTableName}` AUTO_INCREMENT = {nextId}");

                // Both renames run in one statement, so there is no moment at which file is
                // missing.
                ExecuteLockedSwapSql(conn, lockedStopwatch, $"RENAME TABLE `{table}` TO `{FileSwapOldTableName}`, `{FileSwapTableName}` TO `{table}`");
                // Set at once: from here a failure is reported as Completed, and file_swap, now
                // named file, must not be dropped.
                renamed = true;
                ExecuteSwapSql(conn, "UNLOCK TABLES");
                lockedMs = lockedStopwatch.ElapsedMilliseconds;
            }
            reportProgress?.Invoke(0.97);
            try {
                // Dropping the old table and restoring constraint names may fail without undoing
                // the result; RecoverFileSwap on the next run drops file_swap_old and retries the
                // names.
                ExecuteSwapSql(conn, $"DROP TABLE `{FileSwapOldTableName}`");
                RestoreFileForeignKeyNames(conn);
            } catch (Exception ex) {
                Logging.Instance.Warn("File orphan swap: cleanup after rename postponed: " + ex.Message);
            }
            reportProgress?.Invoke(1.0);
            Logging.Instance.Info($"File orphan swap: completed, removed about {orphans} rows, copy={copyMs}ms, " +
                $"write lock={lockedMs}ms, total={stopwatch.ElapsedMilliseconds}ms");
            return OrphanSwapResult.Completed;
        }

        // the swap's timeout settings never leave the connection: pooled connections would inherit them
        private string GetSwapConnectionString() =>
            $"{_safeConnectionString}Pooling=false;DefaultCommandTimeout={SwapStatementTimeoutSeconds};ConnectionTimeout=30;";

        /// <summary>
        /// The swap runs on MySQL 8.0.13 or later only, never on MariaDB.
        /// </summary>
        private static bool IsTableSwapSupported(global::MySqlConnector.MySqlConnection conn) {
            // RENAME TABLE on tables held with LOCK TABLES ... WRITE, which the final step uses,
            // is accepted by MySQL from 8.0.13 on. Example: "8.0.36" passes, while "5.7.44-log"
            // and "10.11.6-MariaDB" do not.
            using var cmd = new global::MySqlConnector.MySqlCommand("SELECT VERSION()", conn);
            string version = Convert.ToString(cmd.ExecuteScalar());
            if (version.IndexOf("MariaDB", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            var match = Regex.Match(version, @"^(\d+)\.(\d+)\.(\d+)");
            return match.Success && new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value)) >= new Version(8, 0, 13);
        }

        /// <summary>
        /// Cleans up after an interrupted swap: drops file_swap_old (only while file exists) and file_swap,
        /// then restores the foreign key names of file.
        /// </summary>
        private void RecoverFileSwap(global::MySqlConnector.MySqlConnection conn) {
            // If file_swap_old exists without file, it may hold the only copy of the rows, so
            // recovery stops with an exception instead of dropping it.
            if (SwapTableExists(conn, FileSwapOldTableName)) {
                if (!SwapTableExists(conn, nameof(VelroRen.Core.Types.Tables.file))) throw new InvalidOperationException($"{FileSwapOldTableName} exists but {nameof(VelroRen.Core.Types.Tables.file)} does not");
                Logging.Instance.Info("File orphan swap: removing the old table left by an interrupted run");
                ExecuteSwapSql(conn, $"DROP TABLE `{FileSwapOldTableName}`");
            }
            // A leftover file_swap from an interrupted copy is discarded; the next copy builds it
            // again from scratch.
            ExecuteSwapSql(conn, $"DROP TABLE IF EXISTS `{FileSwapTableName}`");
            // Runs even when nothing was dropped, so names left with the _swap suffix by an
            // earlier failed cleanup are restored.
            RestoreFileForeignKeyNames(conn);
        }

        /// <summary>
        /// Renames foreign keys that still carry the swap suffix back to their original names.
        /// </summary>
        private void RestoreFileForeignKeyNames(global::MySqlConnector.MySqlConnection conn) {
            // Finds each constraint in file's CREATE TABLE whose name ends in the swap suffix and
            // rebuilds it under the old name, one DROP FOREIGN KEY and one ADD CONSTRAINT per key,
            // in a single ALTER TABLE. Example: CONSTRAINT `fk_data_swap` FOREIGN KEY (...)
            // REFERENCES ... turns into DROP FOREIGN KEY `fk_data_swap`, ADD CONSTRAINT `fk_data`
            // FOREIGN KEY (...) REFERENCES ...
            var statements = new List<string>();
            foreach (Match foreignKey in Regex.Matches(GetFileCreateStatement(conn), $@"CONSTRAINT `([^`]+){SwapConstraintSuffix}` (FOREIGN KEY .+?),?\r?\n")) {
                statements.Add($"DROP FOREIGN KEY `{foreignKey.Groups[1].Value}{SwapConstraintSuffix}`");
                statements.Add($"ADD CONSTRAINT `{foreignKey.Groups[1].Value}` {foreignKey.Groups[2].Value}");
            }
            // INPLACE with LOCK=NONE keeps the table usable; MySQL adds a foreign key in place
            // only while foreign_key_checks is off, which the swap session has set.
            if (statements.Count > 0) ExecuteSwapSql(conn, $"ALTER TABLE `{nameof(VelroRen.Core.Types.Tables.file)}` {string.Join(", ", statements)}, ALGORITHM=INPLACE, LOCK=NONE");
        }

        /// <summary>
        /// CREATE TABLE statement without its AUTO_INCREMENT counter, for comparing table definitions.
        /// </summary>
        private static string NormalizeFileDefinition(string createTable) => Regex.Replace(createTable, @"\sAUTO_INCREMENT=\d+", string.Empty);

        /// <summary>
        /// Column 1 of SHOW CREATE TABLE holds the statement text; the timeout parameter lets the
        /// locked phase pass its remaining budget.
        /// </summary>
        private static string GetFileCreateStatement(global::MySqlConnector.MySqlConnection conn, int timeoutSeconds = SwapStatementTimeoutSeconds) {
            using var cmd = new global::MySqlConnector.MySqlCommand($"SHOW CREATE TABLE `{nameof(VelroRen.Core.Types.Tables.file)}`", conn) { CommandTimeout = timeoutSeconds };
            using var reader = cmd.ExecuteReader();
            reader.Read();
            return reader.GetString(1);
        }

        // Columns of the file table except its ID, in table order.
        private static List<string> GetFileDataColumns(global::MySqlConnector.MySqlConnection conn) {
            var columns = new List<string>();
            using var cmd = new global::MySqlConnector.MySqlCommand($"SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{nameof(VelroRen.Core.Types.Tables.file)}' " +
                "ORDER BY ORDINAL_POSITION", conn);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) {
                string name = reader.GetString(0);
                if (!string.Equals(name, nameof(VelroRen.Core.Types.Column.ID), StringComparison.OrdinalIgnoreCase)) columns.Add(name);
            }
            return columns;
        }

        /// <summary>
        /// Takes the table locks, retrying a few times on lock wait timeouts; false when cancelled.
        /// </summary>
        private static bool TryLockForSwap(global::MySqlConnector.MySqlConnection conn, string lockSql, Func<bool> isCancelled) {
            // Cancellation is checked before each attempt. A lock wait timeout (1205) on attempts
            // 1 and 2 pauses 2 s and tries again; on attempt 3 the filter is false and the
            // exception propagates, as any other error does at once.
            for (int attempt = 1; ; attempt++) {
                if (isCancelled?.Invoke() == true) return false;
                try {
                    // The 10 s command timeout leaves room for the 5 s lock wait set on the
                    // session.
                    ExecuteSwapSql(conn, lockSql, timeoutSeconds: 10);
                    return true;
                } catch (global::MySqlConnector.MySqlException ex) when (ex.Number == 1205 /*ER_LOCK_WAIT_TIMEOUT*/ && attempt < SwapLockAttempts) {
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Each statement of the locked phase gets as its timeout only the seconds left in the
        /// budget.
        /// </summary>
        private static void ExecuteLockedSwapSql(global::MySqlConnector.MySqlConnection conn, Stopwatch locked, string sql)
            => ExecuteSwapSql(conn, sql, GetLockedSecondsLeft(locked));

        private static int GetLockedSecondsLeft(Stopwatch locked) {
            // Example: 9.7 s into the locked phase leaves 15 - 9 = 6 s for the next statement; at
            // 15 s or more it throws TimeoutException, which ends the swap before the rename
            // unless the rename has already run.
            int secondsLeft = SwapLockedBudgetSeconds - (int)locked.Elapsed.TotalSeconds;
            if (secondsLeft <= 0) throw new TimeoutException($"write lock budget of {SwapLockedBudgetSeconds}s exceeded");
            return secondsLeft;
        }

        /// <summary>
        /// GET_LOCK with timeout 0 returns 1 only when the lock is free; 0 (taken) and NULL (error,
        /// read as 0) both mean no. The name holds a hash of the schema name, so swaps on different
        /// schemas of one server do not block each other, and it stays within MySQL's 64-character
        /// limit: 19 + 40 = 59.
        /// </summary>
        private static bool TryAcquireSwapLock(global::MySqlConnector.MySqlConnection conn) =>
            SwapScalarLong(conn, "SELECT GET_LOCK(CONCAT('prinotix_file_swap_', LEFT(SHA2(DATABASE(), 256), 40)), 0)") == 1;

        /// <summary>
        /// Only a row younger than 60 minutes counts; older rows are treated as abandoned, matching
        /// the default staleMinutes of TryAcquireMaintenanceLock.
        /// </summary>
        private static bool IsMaintenanceActive(global::MySqlConnector.MySqlConnection conn) =>
            SwapTableExists(conn, LockTableName) && SwapScalarLong(conn, $"SELECT COUNT(*) FROM `{LockTableName}` WHERE CreatedUTC > UTC_TIMESTAMP() - INTERVAL 60 MINUTE") > 0;

        private static void ExecuteSwapSql(global::MySqlConnector.MySqlConnection conn, string sql, int timeoutSeconds = SwapStatementTimeoutSeconds) {
            using var cmd = new global::MySqlConnector.MySqlCommand(sql, conn) { CommandTimeout = timeoutSeconds };
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// NULL and no-row results read as 0, which callers rely on for MIN/MAX of an empty table
        /// and for a failed GET_LOCK.
        /// </summary>
        private static long SwapScalarLong(global::MySqlConnector.MySqlConnection conn, string sql, int timeoutSeconds = SwapStatementTimeoutSeconds) {
            using var cmd = new global::MySqlConnector.MySqlCommand(sql, conn) { CommandTimeout = timeoutSeconds };
            object value = cmd.ExecuteScalar();
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// Looks only in the connection's current schema.
        /// </summary>
        private static bool SwapTableExists(global::MySqlConnector.MySqlConnection conn, string table) =>
            SwapScalarLong(conn, $"SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{table}'") > 0;

        /// <summary>
        /// Uses its own connection because the swap connection is already disposed when this runs;
        /// a failure is only logged, and RecoverFileSwap drops the table on the next run.
        /// </summary>
        private void DropSwapTableQuietly() {
            try {
                using var cleanupConn = OpenConnection(GetSwapConnectionString());
                // Foreign keys go unchecked for the drop, as on the swap connection.
                ExecuteSwapSql(cleanupConn, "SET SESSION foreign_key_checks=0");
                ExecuteSwapSql(cleanupConn, $"SET SESSION lock_wait_timeout={SwapLockWaitSeconds}");
                ExecuteSwapSql(cleanupConn, $"DROP TABLE IF EXISTS `{FileSwapTableName}`");
            } catch (Exception ex) {
                Logging.Instance.Warn($"File orphan swap: {FileSwapTableName} was not removed: {ex.Message}");
            }
        }
        /// <summary>
        /// Creates the backup.
        /// </summary>
        public override void BackupDatabase(string backUpDbFile)
            => BackupDatabaseIfChanged(backUpDbFile, null);

        /// <inheritdoc />
        public override BackupOutcome BackupDatabaseIfChanged(string backUpDbFile, Func<string, bool> isDuplicate)
        {
            // Writes the dump to backUpDbFile with .sql ensured, leaving out the tables from
            // GetNoBackupTableNames and the maintenance and swap tables. With isDuplicate given,
            // the content is fingerprinted first, inside the same snapshot as the export, and
            // Skipped is returned without writing when isDuplicate accepts the fingerprint.
            // Created carries the fingerprint, or null when none could be proven for the written
            // dump.
            LastError = null;
            // convertzerodatetime=true makes MySqlConnector return zero dates such as 0000-00-00
            // as DateTime.MinValue instead of failing while the export reads them.
            string constring = _connectionString + ";convertzerodatetime=true;";
            // Example: D:\bk\assets.SQL and D:\bk\assets both become D:\bk\assets.sql.
            string file = Regex.Replace(backUpDbFile, ".sql$", string.Empty, RegexOptions.IgnoreCase) + ".sql";
            string directory = Path.GetDirectoryName(file);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // The lock and swap tables are transient working tables; they join the one list both
            // the fingerprint and the export use, so the two cover the same tables.
            var excNames = GetNoBackupTableNames();
            excNames.Add(LockTableName);
            excNames.Add(FileSwapTableName);
            excNames.Add(FileSwapOldTableName);

            string fingerprint = null;
            using (var mconn = new global::MySqlConnector.MySqlConnection(constring))
            using (var cmd = new global::MySqlConnector.MySqlCommand())
            {
                cmd.Connection = mconn;
                // 0 means no command timeout, since a large export or fingerprint can run for a
                // long time.
                cmd.CommandTimeout = 0;
                mconn.Open();
                // Tracks whether a transaction was started, so the finally block commits only
                // then.
                bool snapshotOpen = false;
                try
                {
                    if (isDuplicate != null)
                    {
                        // One consistent snapshot drives both the fingerprint and the export,
                        // so a duplicate is detected before any dump is written.
                        cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL REPEATABLE READ";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "START TRANSACTION WITH CONSISTENT SNAPSHOT, READ ONLY";
                        cmd.ExecuteNonQuery();
                        snapshotOpen = true;
                        // The InnoDB transaction id before and after the export shows whether one
                        // transaction covered both the fingerprint and the dump.
                        string txBefore = GetSnapshotTransactionId(cmd);
                        fingerprint = ComputeContentFingerprint(cmd, excNames);
                        if (fingerprint != null && isDuplicate(fingerprint))
                        {
                            // Returning here still runs the COMMIT in finally; no dump file is
                            // written or changed.
                            return BackupOutcome.Skipped(fingerprint);
                        }
                        ExportDump(cmd, file, excNames);
                        string txAfter = GetSnapshotTransactionId(cmd);
                        // Example: ids 4211 before and 4211 after keep the fingerprint, while 4211
                        // and 4290 discard it; if either id could not be read, the fingerprint is
                        // kept.
                        if (fingerprint != null && txBefore != null && txAfter != null && !string.Equals(txBefore, txAfter, StringComparison.Ordinal))
                        {
                            // The snapshot ended mid-run; a fingerprint without proven snapshot coverage must not be recorded.
                            Logging.Instance.Warn("Backup: consistent snapshot was not held during the export — fingerprint discarded.");
                            fingerprint = null;
                        }
                    }
                    else
                    {
                        ExportDump(cmd, file, excNames);
                    }
                }
                finally
                {
                    if (snapshotOpen)
                    {
                        // The COMMIT only ends the read-only snapshot; nothing was written in it.
                        try { cmd.CommandText = "COMMIT"; cmd.ExecuteNonQuery(); }
                        catch (Exception ex) { Logging.Instance.Warn("Backup: failed to close snapshot transaction: " + ex.Message); }
                    }
                }
            }
            // Independent of the fingerprint: the backup must never hold a dump a restore cannot read.
            VerifyDumpBlobFormat(file, excNames);
            return BackupOutcome.Created(fingerprint);
        }

        private static string GetSnapshotTransactionId(global::MySqlConnector.MySqlCommand cmd)
        {
            try
            {
                // INNODB_TRX lists this connection's transaction once it has one; null comes back
                // when there is no row or the query is refused, and the caller then skips the
                // comparison.
                cmd.CommandText = "SELECT trx_id FROM information_schema.INNODB_TRX WHERE trx_mysql_thread_id = CONNECTION_ID()";
                return cmd.ExecuteScalar()?.ToString();
            }
            catch (Exception ex)
            {
                Logging.Instance.Info("Backup: snapshot check unavailable (" + ex.Message + ").");
                return null;
            }
        }

        private void ExportDump(global::MySqlConnector.MySqlCommand cmd, string file, List<string> excludeNames)
        {
            // Clears parameters the fingerprint step may have left on the shared command before
            // MySqlBackup takes it over.
            cmd.Parameters.Clear();
            using (var mb = new global::MySqlConnector.MySqlBackup(cmd))
            {
                // The same exclusion list as the fingerprint, so both see the same tables.
                mb.ExportInfo.ExcludeTables = excludeNames;
                // 5 MiB: the longest single statement the export writes, so large tables are
                // spread over several INSERT statements.
                mb.ExportInfo.MaxSqlLength = 5242880;
                // MySqlBackup writes BLOBs as hex literals, not quoted strings: quoted binary data does not survive the restore's charset conversion
                mb.ExportInfo.ResetAutoIncrement = true;
                // Exact row totals through SELECT COUNT only when progress is reported; otherwise
                // the cheaper information_schema estimate.
                mb.ExportInfo.GetTotalRowsMode = BackupProgressCallback != null ? GetTotalRowsMethod.SelectCount : GetTotalRowsMethod.InformationSchema;
                if (BackupProgressCallback != null)
                {
                    mb.ExportInfo.IntervalForProgressReport = 1000;
                    mb.ExportProgressChanged += Mb_ExportProgressChanged;
                }
                try
                {
                    mb.ExportToFile(file);
                }
                finally
                {
                    // Unsubscribing is harmless when no handler was added.
                    mb.ExportProgressChanged -= Mb_ExportProgressChanged;
                }
            }
        }

        /// <summary>
        /// Order-independent fingerprint of the exported content: every row of every backed-up table is hashed
        /// (MD5 over length-prefixed column values); a per-table row count and two 64-bit xor folds of the row
        /// hashes form the fingerprint.
        /// </summary>
        /// <returns>fingerprint, or null when it cannot be computed reliably</returns>
        private string ComputeContentFingerprint(global::MySqlConnector.MySqlCommand cmd, ICollection<string> excludeNames)
        {
            // Without a current schema there is nothing to fingerprint, and the caller then writes
            // the dump unconditionally.
            string schema = GetSchemaName();
            if (string.IsNullOrWhiteSpace(schema)) return null;
            try
            {
                var builder = new ContentFingerprintBuilder();
                var columnsByTable = new Dictionary<string, List<(string Name, string DataType)>>(StringComparer.OrdinalIgnoreCase);
                // Columns of base tables only, ordered by table and position, so views are left
                // out and each row hash lists columns in table order.
                cmd.CommandText = "SELECT COLUMNS.TABLE_NAME, COLUMNS.COLUMN_NAME, COLUMNS.DATA_TYPE FROM information_schema.COLUMNS " +
                    "JOIN information_schema.TABLES ON TABLES.TABLE_SCHEMA = COLUMNS.TABLE_SCHEMA AND TABLES.TABLE_NAME = COLUMNS.TABLE_NAME " +
                    "WHERE COLUMNS.TABLE_SCHEMA = @schema AND TABLES.TABLE_TYPE = 'BASE TABLE' ORDER BY COLUMNS.TABLE_NAME, COLUMNS.ORDINAL_POSITION";
                cmd.Parameters.AddWithValue("@schema", schema);
                using (global::MySqlConnector.MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string table = reader.GetString(0);
                        if (excludeNames.Contains(table, true)) continue; // same ExcludeTables the dump uses
                        string column = reader.GetString(1);
                        if (FingerprintIgnoredColumns.TryGetValue(table, out var ignored) && ignored.Contains(column, true)) continue;
                        if (!columnsByTable.TryGetValue(table, out var columns)) columnsByTable[table] = columns = new List<(string, string)>();
                        columns.Add((column, reader.GetString(2)));
                    }
                }
                cmd.Parameters.Clear();
                foreach (var table in columnsByTable)
                {
                    // Each column becomes a tagged part: N for NULL, H plus an MD5 for large
                    // types, otherwise V, the byte length, ':' and the raw bytes. The length keeps
                    // neighbouring values apart: ('a','bc') gives V1:aV2:bc and ('ab','c') gives
                    // V2:abV1:c. No part is NULL, so CONCAT never returns NULL.
                    string hash = "MD5(CONCAT(" + string.Join(", ", table.Value.Select(c =>
                        FingerprintLargeTypes.Contains(c.DataType) ? "IF(`" + c.Name + "` IS NULL, 'N', CONCAT('H', MD5(`" + c.Name + "`)))"
                                                                   : "IF(`" + c.Name + "` IS NULL, 'N', CONCAT('V', LENGTH(CAST(`" + c.Name + "` AS BINARY)), ':', CAST(`" + c.Name + "` AS BINARY)))")) + "))";
                    // The 32 hex digits of each row's MD5 are split into two 16-digit halves, each
                    // converted to an unsigned 64-bit number and folded with BIT_XOR over all
                    // rows. XOR does not depend on order, so rows read in any order give the same
                    // pair; IFNULL gives 0 for an empty table, and COUNT(*) is kept beside the
                    // folds.
                    cmd.CommandText = "SELECT COUNT(*), IFNULL(BIT_XOR(CAST(CONV(SUBSTRING(h, 1, 16), 16, 10) AS UNSIGNED)), 0), " +
                        "IFNULL(BIT_XOR(CAST(CONV(SUBSTRING(h, 17, 16), 16, 10) AS UNSIGNED)), 0) FROM (SELECT " + hash + " AS h FROM `" + table.Key + "`) AS rows_hash";
                    using (global::MySqlConnector.MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // A table that yields no result row makes the fingerprint unprovable, so
                        // none is returned.
                        if (!reader.Read()) return null;
                        // Each table contributes its name, column names, row count and both folds
                        // to the builder.
                        builder.AddTable(table.Key, table.Value.Select(c => c.Name), Convert.ToInt64(reader.GetValue(0)), Convert.ToUInt64(reader.GetValue(1)), Convert.ToUInt64(reader.GetValue(2)));
                    }
                }
                return builder.Build();
            }
            catch (Exception ex)
            {
                // A failure yields no fingerprint, so the dump is always created.
                cmd.Parameters.Clear();
                Logging.Instance.Error("ComputeContentFingerprint failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Checks that the finished dump wrote its blob columns as hex literals. A dump with quoted blob values
        /// is moved aside (or deleted) and the backup is aborted.
        /// </summary>
        private void VerifyDumpBlobFormat(string dumpFile, ICollection<string> excludedTables)
        {
            // Runs after every created backup. When the scan finds a quoted blob value, the dump
            // is moved to invalid-blob-format.dump in the same folder, replacing an earlier one.
            // If the move fails, the dump is deleted instead. The backup is then aborted with an
            // exception that states what happened to the file. A scan that fails to run only logs.
            string problem;
            try
            {
                problem = FindBlobFormatProblem(dumpFile, excludedTables, out bool verified);
                if (problem == null && !verified) Logging.Instance.Info("Blob format verification found no blob value to inspect in the dump.");
            }
            catch (Exception ex)
            {
                // A check that failed to run is inconclusive; the dump is kept.
                Logging.Instance.Error(ex, "Blob format verification of the dump failed to run.");
                return;
            }
            if (problem == null) return;

            string quarantined = Path.Combine(Path.GetDirectoryName(dumpFile) ?? string.Empty, "invalid-blob-format.dump");
            string result;
            try
            {
                if (File.Exists(quarantined)) File.Delete(quarantined);
                File.Move(dumpFile, quarantined);
                result = "The dump is unusable and was renamed to '" + Path.GetFileName(quarantined) + "'.";
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "Failed to quarantine the invalid dump: " + dumpFile);
                try
                {
                    File.Delete(dumpFile);
                    result = "The dump is unusable; renaming failed, so the file was deleted.";
                }
                catch (Exception deleteEx)
                {
                    Logging.Instance.Error(deleteEx, "Failed to delete the invalid dump: " + dumpFile);
                    result = "The dump is unusable but could NOT be renamed or deleted — '" + Path.GetFileName(dumpFile) + "' is still on disk and must never be restored.";
                }
            }
            throw new InvalidOperationException("Backup aborted: blob columns were exported as string literals, not as hex. " + problem +
                " Expected ExportInfo.BlobExportMode = BlobDataExportMode.HexString. " + result);
        }

        /// <returns>Why the first value found is unusable; null when every blob value that could be decoded is in hex form.</returns>
        private string FindBlobFormatProblem(string dumpFile, ICollection<string> excludedTables, out bool verified)
        {
            // Checks the first blob column of each candidate table in the dump until one value
            // decides: the first hex literal proves the format and ends the scan with null, and
            // the first other value except NULL and '' is the problem returned. verified tells
            // whether any value was actually judged.
            verified = false;
            if (!File.Exists(dumpFile)) return null;
            var blobColumns = GetBlobColumns();
            // Without column metadata there is no check; the result is null with verified false.
            if (blobColumns == null) return null;
            var excluded = new HashSet<string>(excludedTables ?? new string[0], StringComparer.OrdinalIgnoreCase);
            // Tables left out of the dump have no INSERT statements to inspect.
            var candidates = blobColumns.Where(column => !excluded.Contains(column.Key)).ToList();
            if (candidates.Count == 0)
            {
                verified = true; // no blob column to inspect
                return null;
            }
            // Headers are the prefix the scan expects before each statement's column list, as
            // ASCII bytes; a table named filedata gives INSERT INTO `filedata`(.
            var headers = candidates.Select(column => Encoding.ASCII.GetBytes("INSERT INTO `" + column.Key + "`(")).ToList();
            // Room for one 1 MiB block plus the longest header minus one byte, the tail carried
            // over from the previous block.
            byte[] buffer = new byte[ScanBlockSize + headers.Max(header => header.Length) - 1];
            using (var file = new FileStream(dumpFile, FileMode.Open, FileAccess.Read, FileShare.Read, ScanBlockSize, FileOptions.SequentialScan))
            {
                long scanFrom = 0;
                while (true)
                {
                    long statementStart = FindNextInsertHeader(file, headers, scanFrom, buffer, out int candidateIndex);
                    if (statementStart < 0) break;
                    var candidate = candidates[candidateIndex];
                    file.Position = statementStart + headers[candidateIndex].Length; // column list starts right after the header
                    var columnNames = ReadInsertColumnList(file);
                    // Names are compared exactly; -1 when the statement does not list the blob
                    // column, and the scan moves on to the next header.
                    int columnIndex = columnNames.IndexOf(candidate.Value);
                    // NULL and '' carry no data, so the next tuple is inspected instead.
                    if (columnIndex >= 0 && AdvanceToFirstTuple(file))
                    {
                        string prefix;
                        do
                        {
                            // Example: for (7,'a.max',0x89504E47) with the blob at index 2, two
                            // values are skipped and the prefix read is 0x.
                            prefix = ReadValuePrefix(file, columnIndex);
                            if (prefix == null) break; // truncated value, no proof
                            if (prefix.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) { verified = true; return null; }
                            if (prefix.StartsWith("NU", StringComparison.OrdinalIgnoreCase) || prefix == "''") continue;
                            verified = true;
                            return "Column `" + candidate.Key + "`.`" + candidate.Value + "` starts with \"" + prefix + "\".";
                        } while (AdvanceToNextTuple(file));
                    }
                    // The next header search starts right after the part of the statement just
                    // read.
                    scanFrom = file.Position;
                }
            }
            return null;
        }

        /// <summary>
        /// First blob-bearing column of each table in the database being backed up, largest tables first.
        /// </summary>
        private List<KeyValuePair<string, string>> GetBlobColumns()
        {
            // Lists for each table of the current schema only its first binary-typed column by
            // ORDINAL_POSITION, tables with the largest TABLE_ROWS estimate first; returns null
            // when the metadata cannot be read.
            const string sql = @"SELECT INFORMATION_SCHEMA.COLUMNS.TABLE_NAME, INFORMATION_SCHEMA.COLUMNS.COLUMN_NAME
                          FROM INFORMATION_SCHEMA.COLUMNS
                          JOIN INFORMATION_SCHEMA.TABLES
                            ON INFORMATION_SCHEMA.TABLES.TABLE_SCHEMA = INFORMATION_SCHEMA.COLUMNS.TABLE_SCHEMA
                           AND INFORMATION_SCHEMA.TABLES.TABLE_NAME = INFORMATION_SCHEMA.COLUMNS.TABLE_NAME
                          WHERE INFORMATION_SCHEMA.COLUMNS.TABLE_SCHEMA = DATABASE()
                            AND INFORMATION_SCHEMA.COLUMNS.DATA_TYPE
                                IN ('tinyblob','blob','mediumblob','longblob','binary','varbinary')
                          ORDER BY INFORMATION_SCHEMA.TABLES.TABLE_ROWS DESC,
                                   INFORMATION_SCHEMA.COLUMNS.TABLE_NAME,
                                   INFORMATION_SCHEMA.COLUMNS.ORDINAL_POSITION";
            try
            {
                var columns = new List<KeyValuePair<string, string>>();
                // A separate connection from _connectionString, outside the backup's snapshot
                // transaction.
                using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString))
                using (var cmd = new global::MySqlConnector.MySqlCommand(sql, conn))
                {
                    conn.Open();
                    var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string table = reader.GetString(0);
                            if (!reported.Add(table)) continue; // columns of an already listed table
                            columns.Add(new KeyValuePair<string, string>(table, reader.GetString(1)));
                        }
                    }
                }
                return columns;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "Failed to read blob column metadata.");
                return null;
            }
        }

        /// <summary>
        /// The column names between the current position and the ")" closing an INSERT statement's column list,
        /// backticks removed.
        /// </summary>
        private static List<string> ReadInsertColumnList(Stream stream)
        {
            // Example: `ID`,`Name`,`Data`) yields ID, Name and Data and leaves the stream just
            // past ')'; at end of file it returns what was read.
            var columns = new List<string>();
            var current = new StringBuilder();
            int next;
            while ((next = stream.ReadByte()) is >= 0 and not 0x29 /* ) */)
            {
                if (next == 0x60 /* ` */) continue;
                if (next == 0x2C /* , */) { columns.Add(current.ToString()); current.Clear(); continue; }
                current.Append((char)next);
            }
            if (current.Length > 0) columns.Add(current.ToString());
            return columns;
        }

        /// <summary>Advances past the first '(' - the start of the first row the statement carries.</summary>
        private static bool AdvanceToFirstTuple(Stream stream)
        {
            // Reads up to and including the next '(' from the current position; false when the
            // file ends first.
            int next;
            while ((next = stream.ReadByte()) >= 0)
            {
                if (next == 0x28 /* ( */) return true;
            }
            return false;
        }

        /// <summary>
        /// Advances past the current tuple and positions the stream at the start of the next one.
        /// Returns false when the statement ended or the data cannot be navigated reliably.
        /// </summary>
        private static bool AdvanceToNextTuple(Stream stream)
        {
            // Reads to the ')' that closes the current tuple, ignoring brackets inside quoted
            // strings and characters escaped with a backslash, then on to the next '(' or ';'.
            // Example: from inside (1,'a)b\'c'),(2,... it stops just after the '(' of the second
            // tuple; after (1,'x'); it returns false.
            int next;
            bool inString = false;
            bool afterTuple = false;
            while ((next = stream.ReadByte()) >= 0)
            {
                if (inString)
                {
                    if (next == 0x5C /* \ */) stream.ReadByte();
                    else if (next == 0x27 /* ' */) inString = false;
                    continue;
                }
                if (next == 0x27 /* ' */) { inString = true; continue; }
                if (!afterTuple) { if (next == 0x29 /* ) */) afterTuple = true; continue; }
                if (next == 0x28 /* ( */) return true;
                if (next == 0x3B /* ; */) return false;
            }
            return false;
        }

        /// <summary>
        /// First two non-space characters of the value at the given zero-based column index of the current tuple;
        /// null when the tuple or statement ended first.
        /// </summary>
        private static string ReadValuePrefix(Stream stream, int index)
        {
            // Skips index values with SkipValue, then collects two bytes, ignoring spaces.
            // Example: at index 1 of (5, NULL, ...) it skips 5 and returns NU.
            for (int skipped = 0; skipped < index; skipped++)
            {
                if (!SkipValue(stream)) return null;
            }
            var prefix = new StringBuilder(2);
            int next;
            while (prefix.Length < 2 && (next = stream.ReadByte()) >= 0)
            {
                if (next == 0x20 /* space */) continue;
                prefix.Append((char)next);
            }
            return prefix.Length == 2 ? prefix.ToString() : null;
        }

        /// <summary>Skips one value and the ',' that follows it; false when the tuple or statement ended.</summary>
        private static bool SkipValue(Stream stream)
        {
            // Example: 'a,b', is skipped as one value because the comma inside quotes is ignored;
            // a ')' outside quotes means the tuple holds fewer values than the index needs.
            int next;
            bool inString = false;
            while ((next = stream.ReadByte()) >= 0)
            {
                if (inString)
                {
                    if (next == 0x5C /* \ */) stream.ReadByte();
                    else if (next == 0x27 /* ' */) inString = false;
                    continue;
                }
                if (next == 0x27 /* ' */) { inString = true; continue; }
                if (next == 0x2C /* , */) return true;
                if (next == 0x29 /* ) */) return false;
            }
            return false;
        }

        /// <summary>First occurrence of any INSERT header, scanning in blocks with an overlap long enough for the longest one.</summary>
        private static long FindNextInsertHeader(Stream stream, IList<byte[]> patterns, long startOffset, byte[] buffer, out int matchedPattern)
        {
            // Returns the absolute offset of the first header at or after startOffset, with its
            // index in patterns, or -1 when none is found before the file ends.
            matchedPattern = -1;
            if (patterns.Count == 0) return -1;
            int max = patterns.Max(pattern => pattern.Length);
            int min = patterns.Min(pattern => pattern.Length);
            if (min == 0) return -1;
            // Example: headers of at most 25 bytes give an overlap of 24; a header starting 10
            // bytes before the end of a block sits in the 24 carried bytes and is completed by the
            // next read.
            int overlap = max - 1;
            int window = buffer.Length - overlap;
            if (window <= 0) return -1;
            long blockStart = startOffset;
            int carried = 0;
            stream.Position = startOffset;
            while (true)
            {
                // Reads fill the buffer after the carried bytes; window equals the block size
                // because the buffer was sized as block plus overlap.
                int read = stream.Read(buffer, carried, window);
                if (read <= 0) return -1;
                int filled = carried + read;
                for (int offset = 0; offset + min <= filled; offset++)
                {
                    if (buffer[offset] != patterns[0][0]) continue;
                    for (int pattern = 0; pattern < patterns.Count; pattern++)
                    {
                        var header = patterns[pattern];
                        if (offset + header.Length > filled) continue;
                        int matched = 0;
                        while (matched < header.Length && buffer[offset + matched] == header[matched]) matched++;
                        if (matched == header.Length) { matchedPattern = pattern; return blockStart + offset; }
                    }
                }
                // the tail could still start a match completed by the next block's bytes
                int carryLength = Math.Min(overlap, filled);
                Buffer.BlockCopy(buffer, filled - carryLength, buffer, 0, carryLength);
                // blockStart keeps buffer offset 0 mapped to its file position after the tail
                // moves to the front.
                blockStart += filled - carryLength;
                carried = carryLength;
            }
        }

        /// <summary>
        /// Reports export progress in percent, by rows when the total row count is known, otherwise by tables.
        /// </summary>
        private void Mb_ExportProgressChanged(object sender, ExportProgressArgs e)
        {
            // Example: row 2,500 of 10,000 gives 25; without a row total, table 3 of 12 gives 25
            // as well.
            int value = e.TotalRowsInAllTables > 0
                ? (int)((double)e.CurrentRowIndexInAllTables / e.TotalRowsInAllTables * 100.0)
                : (e.TotalTables > 0 ? (int)((double)e.CurrentTableIndex / e.TotalTables * 100.0) : 0);
            BackupProgressCallback(value);
        }
        /// <summary>
        /// Restores the database from a backup file.
        /// </summary>
        /// <param name="backUpDbFile">The back up database file.</param>
        public override bool ImportDatabase(string backUpDbFile)
        {
            // Restores by loading the dump into a fresh schema named after the live one plus
            // _restore_temp, checking that it received tables, and then swapping those tables into
            // the live schema; a failed load leaves the live schema untouched. Returns false for a
            // missing file, a held maintenance lock or a failed load, and rethrows other
            // exceptions after dropping the temporary schema.
            LastError = null;
            string file = Regex.Replace(backUpDbFile, ".sql$", string.Empty, RegexOptions.IgnoreCase) + ".sql";
            if (!File.Exists(file))
            {
                return false;
            }

            // Held until the finally block; 60 lets a lock row older than an hour be treated as
            // abandoned and removed.
            if (!TryAcquireMaintenanceLock(60))
            {
                LastError = new InvalidOperationException("The database is busy with another maintenance operation. Please try again later.");
                Logging.Instance.Error("ImportDatabase: maintenance lock is held by another client.");
                return false;
            }

            string bufferPoolRevert = null;
            string originalSchema = GetSchemaName();
            // Example: live schema assets loads into assets_restore_temp; SwapSchemas later uses
            // assets_swap_backup.
            string tempSchema = originalSchema + "_restore_temp";
            bool result = false;
            // One hour, used for connecting, for each command and for the session timeouts set in
            // ImportToSchema.
            int timeOut = 3600;
            // _safeConnectionString still names the live schema; the first line of the rewritten
            // dump switches the import to the temporary schema.
            string tresConstring = _safeConnectionString + $"convertzerodatetime=true;Keepalive=300;ConnectionTimeout={timeOut};DefaultCommandTimeout={timeOut};";
            // The rewritten copy sits next to the dump, e.g. assets_temp_restore.sql beside
            // assets.sql, and is deleted in finally.
            string tempSqlFile = Path.Combine(Path.GetDirectoryName(file) ?? Path.GetTempPath(),
                Path.GetFileNameWithoutExtension(file) + "_temp_restore.sql");

            try
            {
                // Raise max_allowed_packet to fit the backup (between 256 MiB and 1 GiB).
                // Never lower the value if it is already higher.
                long backupSize = new FileInfo(file).Length;
                // Example: a 100 MiB dump asks for 256 MiB, a 600 MiB dump for 600 MiB and a 3 GiB
                // dump for the 1 GiB cap; the global is set only when the server's value is lower.
                long desiredMaxAllowedPacket = Math.Min(Math.Max(256L * 1024L * 1024L, backupSize), 1024L * 1024L * 1024L);
                // The second column of SHOW VARIABLES holds the value.
                string maxAllowedCurrent = GetVar("show variables like 'max_allowed_packet';", 1)?.ToString();
                if (long.TryParse(maxAllowedCurrent, out long currentMaxAllowed) && currentMaxAllowed < desiredMaxAllowedPacket)
                {
                    UpdateTable($"SET GLOBAL max_allowed_packet={desiredMaxAllowedPacket};", null);
                }

                // Bump redo log capacity so the bulk write hits disk less aggressively (MySQL 8.0.30+ online param).
                // Fails on older versions or without SUPER privilege - imports still work, just slower.
                if (!UpdateTable("SET GLOBAL innodb_redo_log_capacity=4294967296;", null))
                {
                    Logging.Instance.Info($"innodb_redo_log_capacity not applied (requires MySQL 8.0.30+ and SUPER): {LastError?.Message}");
                }

                // Grow the InnoDB buffer pool to 8 GiB for the duration of the import so more of the working set
                // stays in memory. Online resize, async — does not block queries while resizing.
                // Reverted in finally. Fails on insufficient server memory or missing SUPER privilege.
                try
                {
                    var current = GetVar("SELECT @@GLOBAL.innodb_buffer_pool_size;", 0);
                    if (long.TryParse(current?.ToString(), out long currentPool) && currentPool < 8L * 1024 * 1024 * 1024)
                    {
                        if (UpdateTable($"SET GLOBAL innodb_buffer_pool_size={8L * 1024 * 1024 * 1024};", null))
                        {
                            // The revert statement is kept only when the raise succeeded, so
                            // finally never changes a pool size this method did not change.
                            bufferPoolRevert = $"SET GLOBAL innodb_buffer_pool_size={currentPool};";
                        }
                        else
                        {
                            Logging.Instance.Info($"innodb_buffer_pool_size not applied (requires SUPER): {LastError?.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Info($"innodb_buffer_pool_size check/apply skipped: {ex.Message}");
                }

                // Stream the dump into a temp copy with USE `originalSchema` swapped to USE `tempSchema`,
                // so MySqlBackup imports into temp while the live schema stays untouched.
                RewriteDumpForTempSchema(file, tempSqlFile, originalSchema, tempSchema);

                // Fresh temp schema every import — drop, recreate, import. Nothing touches
                // the original schema until the import is verified and we swap.
                using (var conn = new global::MySqlConnector.MySqlConnection(tresConstring))
                using (var cmd = new global::MySqlConnector.MySqlCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandTimeout = timeOut;
                    conn.Open();
                    // Dropping first discards a temporary schema left by an earlier failed import.
                    cmd.CommandText = $"DROP DATABASE IF EXISTS `{tempSchema}`; CREATE DATABASE `{tempSchema}` CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;";
                    cmd.ExecuteNonQuery();
                }

                // _importProgressCallback is set only through the ImportDatabase overload that
                // takes onProgress.
                result = ImportToSchema(tempSqlFile, tresConstring, timeOut, _importProgressCallback);

                // GetTableNames also returns an empty list when its own query fails, which counts
                // as a failed import too.
                if (result && GetTableNames(tempSchema, tresConstring).Count == 0)
                {
                    // An empty temp schema means the dump was not imported into it.
                    Logging.Instance.Error("Import completed but temp schema has no tables — treating as failure.");
                    result = false;
                }

                if (result)
                {
                    Logging.Instance.Info("Import to temp schema succeeded. Swapping schemas...");
                    // SwapSchemas throws on failure; the catch below drops the temporary schema
                    // and rethrows.
                    SwapSchemas(originalSchema, tempSchema, tresConstring, timeOut);
                    Logging.Instance.Info("Database restored successfully.");
                }
                else
                {
                    Logging.Instance.Error("Import to temp schema failed. Original database is unchanged.");
                    TryDropSchema(tempSchema, tresConstring, timeOut);
                }

                return result;
            }
            catch (Exception ex)
            {
                LastError = ex;
                Logging.Instance.Error("ImportDatabase failed: " + ex.Message);
                TryDropSchema(tempSchema, tresConstring, timeOut);
                throw;
            }
            finally
            {
                // Cleanup runs on every exit: the temporary dump copy is removed, a raised buffer
                // pool size is reverted and the maintenance lock is released.
                try { if (File.Exists(tempSqlFile)) File.Delete(tempSqlFile); } catch { }
                if (bufferPoolRevert != null && !UpdateTable(bufferPoolRevert, null))
                {
                    Logging.Instance.Error($"Failed to restore innodb_buffer_pool_size: {LastError?.Message}");
                }
                ReleaseMaintenanceLock();
            }
        }

        /// <summary>
        /// Copies the dump, starting it with a USE of tempSchema and replacing every 'USE `originalSchema`;' line
        /// with one pointing at tempSchema. Streams, so gigabyte files stay cheap.
        /// </summary>
        private static void RewriteDumpForTempSchema(string sourceFile, string destFile, string originalSchema, string tempSchema)
        {
            // Matches the whole start of a line: USE, the schema name with or without backticks,
            // optional spaces and ';'. Example: USE `assets`; matches, while USE `assets_archive`;
            // does not, since only a backtick, spaces or ';' may follow the name.
            var usePattern = new Regex(@"^USE\s+`?" + Regex.Escape(originalSchema) + @"`?\s*;", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // The replacement line is also written at the very start of the copy, so statements
            // that come before any USE in the dump go to the temporary schema.
            byte[] useLine = Encoding.ASCII.GetBytes($"USE `{tempSchema}`;\r\n");
            using (var src = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, ScanBlockSize, FileOptions.SequentialScan))
            using (var dst = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.None, ScanBlockSize, FileOptions.SequentialScan))
            {
                var preamble = new byte[3];
                // A UTF-8 byte order mark is copied first so it stays at the start of the file,
                // ahead of the inserted USE line.
                bool hasBom = src.Read(preamble, 0, preamble.Length) == 3 && preamble[0] == 0xEF && preamble[1] == 0xBB && preamble[2] == 0xBF;
                if (hasBom) dst.Write(preamble, 0, preamble.Length);
                dst.Write(useLine, 0, useLine.Length);
                // A file shorter than three bytes, or one without the mark, is copied from its
                // first byte.
                src.Position = hasBom ? 3 : 0;

                // Only lines starting with 'U'/'u' are buffered, all other lines pass through as bytes
                byte[] buffer = new byte[ScanBlockSize];
                var lineBuffer = new MemoryStream(MaxUseLineLength);
                bool atLineStart = true;
                bool bufferCandidate = false;
                int read;
                while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    int scan = 0;
                    while (scan < read)
                    {
                        if (atLineStart)
                        {
                            // Only a line whose first byte is U or u can be a USE statement; other
                            // lines are copied through unchanged without buffering.
                            bufferCandidate = buffer[scan] == 0x55 /* U */ || buffer[scan] == 0x75 /* u */;
                            atLineStart = false;
                        }
                        // A line may span several read blocks: a segment ends at the next newline
                        // or at the end of the block, and atLineStart carries the state across
                        // blocks.
                        int terminator = Array.IndexOf(buffer, (byte)0x0A, scan, read - scan);
                        int segmentEnd = terminator >= 0 ? terminator + 1 : read;
                        int segmentLength = segmentEnd - scan;
                        // Example: an UPDATE line of 2,000 bytes is written out unchanged as soon
                        // as its buffered bytes would pass 512, and its remaining segments go
                        // straight to the output.
                        if (bufferCandidate && lineBuffer.Length + segmentLength > MaxUseLineLength)
                        {
                            // A line this long is no USE statement.
                            lineBuffer.WriteTo(dst);
                            lineBuffer.SetLength(0);
                            bufferCandidate = false;
                        }
                        if (bufferCandidate)
                        {
                            // The candidate line is kept until its end is seen
                            lineBuffer.Write(buffer, scan, segmentLength);
                        }
                        else
                        {
                            dst.Write(buffer, scan, segmentLength);
                        }
                        if (terminator >= 0)
                        {
                            // The candidate line is complete
                            if (bufferCandidate) FlushCandidateLine(lineBuffer, dst, usePattern, useLine);
                            bufferCandidate = false;
                            atLineStart = true;
                        }
                        scan = segmentEnd;
                    }
                }
                // Unterminated last line
                if (bufferCandidate) FlushCandidateLine(lineBuffer, dst, usePattern, useLine);
            }
        }

        private static void FlushCandidateLine(MemoryStream lineBuffer, Stream dest, Regex usePattern, byte[] useLine)
        {
            // The line is decoded only to test the pattern: a match is replaced by the fixed
            // CRLF-terminated line, anything else is written back as its original bytes, newline
            // included, so non-ASCII content passes through unchanged.
            byte[] lineBytes = lineBuffer.ToArray();
            lineBuffer.SetLength(0);
            string line = Encoding.ASCII.GetString(lineBytes).TrimEnd('\r', '\n');
            if (usePattern.IsMatch(line))
            {
                dest.Write(useLine, 0, useLine.Length);
                return;
            }
            dest.Write(lineBytes, 0, lineBytes.Length);
        }

        private bool ImportToSchema(string sqlFile, string constring, int timeOut, Action<int> onProgress = null)
        {
            // Loads sqlFile with MySqlBackup on one connection whose session has checks relaxed
            // and triggers disabled. Returns false when the import reports errors or throws.
            // Exceptions from the session setup before the load propagate to the caller.
            using (var conn = new global::MySqlConnector.MySqlConnection(constring))
            using (var cmd = new global::MySqlConnector.MySqlCommand())
            {
                cmd.Connection = conn;
                cmd.CommandTimeout = timeOut;
                conn.Open();

                // Pin the import's own session timeouts to the import timeout.
                cmd.CommandText = $"SET SESSION wait_timeout={timeOut}; " +
                    $"SET SESSION net_read_timeout={timeOut}; " +
                    $"SET SESSION net_write_timeout={timeOut};";
                cmd.ExecuteNonQuery();

                // Per-session speed knobs. Only safe on the import connection we just opened.
                cmd.CommandText = "SET SESSION FOREIGN_KEY_CHECKS=0; SET SESSION UNIQUE_CHECKS=0; SET SESSION sql_notes=0;";
                // Foreign key and unique checks are off and notes are muted for this session only,
                // so the dump's tables and rows can load in any order.
                cmd.ExecuteNonQuery();
                // Binary logging off for this session; skipped without SUPER/BINLOG_ADMIN.
                try
                {
                    cmd.CommandText = "SET SESSION sql_log_bin=0;";
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logging.Instance.Info($"sql_log_bin not disabled (requires SUPER/BINLOG_ADMIN or binlog off): {ex.Message}");
                }

                // The trigger-disabling SQL from MySqlDataConstans runs on this session before the
                // load.
                cmd.CommandText = MySqlDataConstans.GetDisableTrigger();
                cmd.ExecuteNonQuery();

                bool hasErrors = false;
                var backup = new global::MySqlConnector.MySqlBackup(cmd);
                // With IgnoreSqlError on, failing statements do not stop the load; HasErrors in
                // ImportCompleted is the only sign, and it turns the result to false.
                backup.ImportCompleted += (object sender, ImportCompleteArgs e) =>
                {
                    Logging.Instance.Info($"Import start: {e.TimeStart}, elapsed: {e.TimeUsed}");
                    if (e.HasErrors)
                    {
                        hasErrors = true;
                        Logging.Instance.Error($"Import completed with errors: {e.LastError}");
                    }
                };
                if (onProgress != null)
                {
                    backup.ImportProgressChanged += (object sender, ImportProgressArgs e) => onProgress((int)e.PercentageCompleted);
                }

                try
                {
                    using (backup)
                    {
                        if (System.IO.Directory.Exists(Logging.Instance.Directory))
                        {
                            // The error log is named after the live schema and local time, as
                            // schema_yyyy-MM-dd_HH-mm.log, with characters not allowed in file
                            // names replaced by '_'.
                            string now = DateTime.Now.ToString("yyyy-MM-dd_HH-mm");
                            string schemaName = GetSchemaName();
                            foreach (char invalidChar in Path.GetInvalidFileNameChars())
                            {
                                schemaName = schemaName.Replace(invalidChar, '_');
                            }
                            backup.ImportInfo.ErrorLogFile = Path.Combine(Logging.Instance.Directory, schemaName + "_" + now + ".log");
                        }
                        backup.ImportInfo.IntervalForProgressReport = 1000;
                        backup.ImportInfo.IgnoreSqlError = true;
                        backup.ImportFromFile(sqlFile);
                    }
                    return !hasErrors;
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error("ImportToSchema exception: " + ex.Message);
                    if (!string.IsNullOrWhiteSpace(backup.LastErrorSQL))
                    {
                        Logging.Instance.Error("Last SQL error: " + backup.LastErrorSQL);
                    }
                    return false;
                }
                finally
                {
                    try
                    {
                        // Checks are switched back on before the connection closes; a failure is
                        // ignored because the session ends anyway.
                        cmd.CommandText = "SET SESSION FOREIGN_KEY_CHECKS=1; SET SESSION UNIQUE_CHECKS=1; SET SESSION sql_notes=1;";
                        cmd.ExecuteNonQuery();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Restores the database and reports import progress through onProgress.
        /// </summary>
        public bool ImportDatabase(string backUpDbFile, Action<int> onProgress)
        {
            LastError = null;
            // The field carries the callback into ImportDatabase(string), which passes it to
            // ImportToSchema; it is cleared on every exit so a later restore without progress does
            // not call it.
            _importProgressCallback = onProgress;
            try
            {
                return ImportDatabase(backUpDbFile);
            }
            finally
            {
                _importProgressCallback = null;
            }
        }

        private List<string> GetTableNames(string schema, string constring)
        {
            // Base tables of the named schema, read on a fresh connection; an error is logged and
            // yields an empty list, which callers treat as no tables.
            var result = new List<string>();
            try
            {
                using (var conn = new global::MySqlConnector.MySqlConnection(constring))
                using (var cmd = new global::MySqlConnector.MySqlCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = @schema AND table_type = 'BASE TABLE';", conn))
                {
                    cmd.Parameters.AddWithValue("@schema", schema);
                    conn.Open();
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error("GetTableNames failed for '" + schema + "': " + ex.Message);
            }
            return result;
        }

        private void SwapSchemas(string originalSchema, string tempSchema, string constring, int timeOut)
        {
            // The maintenance lock table is left out on both sides, so the live schema keeps the
            // lock table ImportDatabase holds instead of moving it to the backup or replacing it.
            var tempTables = GetTableNames(tempSchema, constring).Where(t => !t.Equals(LockTableName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (tempTables.Count == 0)
            {
                throw new InvalidOperationException($"Cannot swap: temp schema '{tempSchema}' has no tables.");
            }

            // Example: for assets this is assets_swap_backup, dropped once the swap has finished.
            string backupSchema = originalSchema + "_swap_backup";

            using (var conn = new global::MySqlConnector.MySqlConnection(constring))
            using (var cmd = new global::MySqlConnector.MySqlCommand())
            {
                cmd.Connection = conn;
                cmd.CommandTimeout = timeOut;
                conn.Open();

                // Foreign key checks stay off on this connection for the drops and the rename, and
                // are switched back on after the rename.
                cmd.CommandText = "SET FOREIGN_KEY_CHECKS=0;";
                cmd.ExecuteNonQuery();
                Logging.Instance.Info("SwapSchemas: FK checks disabled.");

                // Triggers and views do not move with RENAME TABLE, so they are dropped from both schemas up front.
                var tempTriggers = GetTriggerDefinitions(tempSchema, conn);
                var origTriggers = GetTriggerDefinitions(originalSchema, conn);
                var tempViewDefs = GetViewDefinitions(tempSchema, conn);
                var origViewDefs = GetViewDefinitions(originalSchema, conn);
                Logging.Instance.Info($"SwapSchemas: dropping triggers (temp={tempTriggers.Count}, original={origTriggers.Count}).");

                foreach (var trg in tempTriggers)
                {
                    cmd.CommandText = $"DROP TRIGGER IF EXISTS `{tempSchema}`.`{trg.Name}`;";
                    cmd.ExecuteNonQuery();
                }
                foreach (var trg in origTriggers)
                {
                    cmd.CommandText = $"DROP TRIGGER IF EXISTS `{originalSchema}`.`{trg.Name}`;";
                    cmd.ExecuteNonQuery();
                }

                var tempViews = GetViewNames(tempSchema, conn);
                foreach (var vw in tempViews)
                {
                    cmd.CommandText = $"DROP VIEW IF EXISTS `{tempSchema}`.`{vw}`;";
                    cmd.ExecuteNonQuery();
                }
                foreach (var vw in GetViewNames(originalSchema, conn))
                {
                    cmd.CommandText = $"DROP VIEW IF EXISTS `{originalSchema}`.`{vw}`;";
                    cmd.ExecuteNonQuery();
                }
                // A fresh backup schema receives the live tables, so the rename has somewhere to
                // put them.
                cmd.CommandText = $"DROP DATABASE IF EXISTS `{backupSchema}`; CREATE DATABASE `{backupSchema}` CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;";
                cmd.ExecuteNonQuery();

                var origTables = GetTableNames(originalSchema, constring).Where(t => !t.Equals(LockTableName, StringComparison.OrdinalIgnoreCase)).ToList();
                var renamePairs = new List<string>();
                // One RENAME TABLE carries both moves, live tables to the backup and temporary
                // tables to the live schema, so the live schema is never seen half swapped; live
                // tables the dump lacks go to the backup and are dropped with it.
                renamePairs.AddRange(origTables.Select(t => $"`{originalSchema}`.`{t}` TO `{backupSchema}`.`{t}`"));
                renamePairs.AddRange(tempTables.Select(t => $"`{tempSchema}`.`{t}` TO `{originalSchema}`.`{t}`"));

                try
                {
                    Logging.Instance.Info($"SwapSchemas: atomic RENAME — {origTables.Count} original table(s) -> backup, {tempTables.Count} temp table(s) -> original.");
                    cmd.CommandText = $"RENAME TABLE {string.Join(", ", renamePairs)};";
                    cmd.ExecuteNonQuery();
                    Logging.Instance.Info("SwapSchemas: rename completed.");
                }
                catch
                {
                    Logging.Instance.Error("SwapSchemas: atomic RENAME failed — original schema left intact; cleaning up backup schema.");
                    // The live schema still has its tables, so its own triggers and views are
                    // recreated before the error is rethrown.
                    RecreateTriggersAndViews(cmd, originalSchema, originalSchema, origTriggers, origViewDefs);
                    try
                    {
                        cmd.CommandText = $"DROP DATABASE IF EXISTS `{backupSchema}`;";
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error("SwapSchemas: backup cleanup failed: " + ex.Message);
                    }
                    throw;
                }

                try
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        cmd.CommandText = "SET FOREIGN_KEY_CHECKS=1;";
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error("SwapSchemas: failed to restore FOREIGN_KEY_CHECKS: " + ex.Message);
                }

                // Triggers and views of the restored schema are recreated after the swap.
                RecreateTriggersAndViews(cmd, originalSchema, tempSchema, tempTriggers, tempViewDefs);
                Logging.Instance.Info("SwapSchemas: done.");
            }

            // Both drops only log failures; the temporary schema has no tables left, and the
            // backup holds the replaced data.
            TryDropSchema(tempSchema, constring, timeOut);
            TryDropSchema(backupSchema, constring, timeOut);
        }

        private List<string> GetViewNames(string schema, global::MySqlConnector.MySqlConnection conn)
        {
            // An error is logged and gives the names read so far.
            var names = new List<string>();
            try
            {
                using (var cmd = new global::MySqlConnector.MySqlCommand("SELECT table_name FROM information_schema.views WHERE table_schema = @schema;", conn))
                {
                    cmd.Parameters.AddWithValue("@schema", schema);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) names.Add(reader.GetString(0));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error("GetViewNames failed for '" + schema + "': " + ex.Message);
            }
            return names;
        }

        private List<KeyValuePair<string, string>> GetViewDefinitions(string schema, global::MySqlConnector.MySqlConnection conn)
        {
            // Column 1 of SHOW CREATE VIEW is the CREATE statement, which names its own schema; a
            // view that cannot be read is left out.
            var defs = new List<KeyValuePair<string, string>>();
            foreach (var vw in GetViewNames(schema, conn))
            {
                try
                {
                    using (var cmd = new global::MySqlConnector.MySqlCommand($"SHOW CREATE VIEW `{schema}`.`{vw}`;", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read()) defs.Add(new KeyValuePair<string, string>(vw, reader.GetString(1)));
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error("GetViewDefinitions failed for '" + schema + "." + vw + "': " + ex.Message);
                }
            }
            return defs;
        }

        private static void RecreateTriggersAndViews(global::MySqlConnector.MySqlCommand cmd, string schema, string sourceSchema, List<TriggerDef> triggers, List<KeyValuePair<string, string>> views)
        {
            // Views come first, each run after a USE of the target schema; triggers are rebuilt
            // from their parts with schema-qualified names. In every statement `sourceSchema`.
            // becomes `schema`., e.g. `assets_restore_temp`.`item` turns into `assets`.`item`; a
            // failing statement is logged and skipped.
            var statements = views.Select(v => $"USE `{schema}`; " + v.Value)
                .Concat(triggers.Select(t => $"CREATE TRIGGER `{schema}`.`{t.Name}` {t.Timing} {t.Event} ON `{schema}`.`{t.Table}` FOR EACH ROW {t.Body}"));
            foreach (string sql in statements)
            {
                try
                {
                    cmd.CommandText = sql.Replace($"`{sourceSchema}`.", $"`{schema}`.");
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error("SwapSchemas: failed to recreate trigger or view: " + ex.Message);
                }
            }
        }

        private List<TriggerDef> GetTriggerDefinitions(string schema, global::MySqlConnector.MySqlConnection conn)
        {
            // Unlike the view helpers, errors here propagate, which aborts SwapSchemas before any
            // rename.
            var defs = new List<TriggerDef>();
            using (var cmd = new global::MySqlConnector.MySqlCommand(
                "SELECT TRIGGER_NAME, ACTION_TIMING, EVENT_MANIPULATION, EVENT_OBJECT_TABLE, ACTION_STATEMENT FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = @schema;", conn))
            {
                cmd.Parameters.AddWithValue("@schema", schema);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        defs.Add(new TriggerDef
                        {
                            Name = reader.GetString(0),
                            Timing = reader.GetString(1),
                            Event = reader.GetString(2),
                            Table = reader.GetString(3),
                            Body = reader.GetString(4),
                        });
                    }
                }
            }
            return defs;
        }

        private void TryDropSchema(string schema, string constring, int timeOut)
        {
            try
            {
                using (var conn = new global::MySqlConnector.MySqlConnection(constring))
                using (var cmd = new global::MySqlConnector.MySqlCommand($"DROP DATABASE IF EXISTS `{schema}`;", conn))
                {
                    conn.Open();
                    cmd.CommandTimeout = timeOut;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error("TryDropSchema '" + schema + "' failed: " + ex.Message);
            }
        }

        public override void AddNewColumn(Tables targetTable, DbColumn newColumn, bool index = false)
        {
            // The single-column case of AddNewColumns.
            LastError = null;
            AddNewColumns(targetTable, new[] { newColumn }, new[] { index });
        }

        /// <summary>
        /// Adds many new columns with ONE ALTER TABLE so the table is copied once.
        /// </summary>
        public override void AddNewColumns(Tables targetTable, DbColumn[] newColumns, bool[] indexes = null)
        {
            LastError = null;
            // Nothing happens for Tables.All, the default table value, an empty list or a table
            // that does not exist.
            if (targetTable == Tables.All || targetTable == default || newColumns == null || newColumns.Length == 0 || !IsTableExist(targetTable.ToString()))
            {
                return;
            }

            var pending = new System.Collections.Generic.List<(DbColumn col, bool idx)>();
            // WHERE 1 = 2 returns no rows but the full column set, used to skip columns that
            // already exist.
            using (var dtCol = GetTable($"SELECT * FROM `{targetTable}` WHERE 1 = 2;"))
            {
                for (int i = 0; i < newColumns.Length; i++)
                {
                    var col = newColumns[i];
                    if (col == null || dtCol.Columns.Contains(col.ColumnName))
                    {
                        continue;
                    }
                    // indexes pairs with newColumns by position; a null or shorter array means no
                    // index for the columns without a flag.
                    bool idx = indexes != null && i < indexes.Length && indexes[i];
                    pending.Add((col, idx));
                }
            }
            if (pending.Count == 0)
            {
                return;
            }

            var tokens = new System.Collections.Generic.List<string>();
            bool anyIndex = false;
            foreach (var (col, idx) in pending)
            {
                // Example: a column Size with NotNull and default 0 gives ADD COLUMN Size followed
                // by its mapped type, NOT NULL DEFAULT 0; with its index flag set, an ADD INDEX
                // `Size` (`Size`) clause follows it.
                string clause = $"ADD COLUMN {col.ColumnName} {MySqlDataConstans.GetCorespondentType(col.ColDataType)}";
                if (col.NotNull) clause += " NOT NULL";
                if (!string.IsNullOrWhiteSpace(col.DefaultValue)) clause += $" DEFAULT {col.DefaultValue}";
                tokens.Add(clause);

                if (idx)
                {
                    string unique = col.Unique ? "UNIQUE" : string.Empty;
                    tokens.Add($"ADD {unique} INDEX `{col.ColumnName}` (`{col.ColumnName}`)");
                    anyIndex = true;
                }
                if (col.FullText)
                {
                    tokens.Add($"ADD FULLTEXT `full_{col.ColumnName}` (`{col.ColumnName}`)");
                    anyIndex = true;
                }
            }
            string combined = $"ALTER TABLE {targetTable} {string.Join(", ", tokens)}";

            // Without new indexes the columns are first tried as an instant change.
            if (!anyIndex && UpdateTable(combined + ", ALGORITHM=INSTANT", null, foreignKeys: false, timeOut: 3600))
            {
                return;
            }
            // The retry without an algorithm clause lets the server choose, copying the table if
            // it must, with an hour's timeout.
            UpdateTable(combined, null, false, 3600);
        }

        public override bool IsTableExist(string tableName)
        {
            LastError = null;
            // SHOW TABLES LIKE with the name escaped for a string literal; a first cell that is
            // neither null nor DBNull means a table matched.
            object result = GetVar("SHOW TABLES LIKE '" + EscapeString(tableName ?? string.Empty) + "'; ", 0);
            return result != null && result != DBNull.Value;
        }

        public override bool IsColumnExist(Tables tableName, string column)
        {
            LastError = null;
            // Parameterised and limited to the current schema; a null column name is sent as an
            // empty string.
            string query = "SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table AND COLUMN_NAME = @column;";
            var parameters = new[] { GetDbParameter("@table", tableName.ToString()), GetDbParameter("@column", (object)column ?? string.Empty) };
            using (var dt = GetTable(query, parameters))
            {
                return dt != null && dt.Rows.Count > 0;
            }
        }

        public override string[] GetTables()
        {
            LastError = null;
            // The first column of each SHOW TABLES row; an empty array when the query failed,
            // since GetTable then returns an empty table.
            using (var dt = GetTable("SHOW TABLES"))
            {
                List<string> list = new List<string>();
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        list.Add(dr.ItemArray[0].ToString());
                    }
                }
                return list.ToArray();
            }
        }

        public override bool TryGetTable(string query, out DataTable table, out Exception error)
        {
            table = null;
            error = null;

            // Unlike GetTable, failure is reported through the return value and error; LastError
            // is set only when the fill fails and is not cleared first.
            if (string.IsNullOrWhiteSpace(query) || (ReadOnly && !IsValidQuery(query)))
            {
                error = new InvalidOperationException("The query is empty or not allowed.");
                return false;
            }

            var dt = new DataTable();
            try
            {
                using (var conn = OpenConnection())
                using (var adapter = new global::MySqlConnector.MySqlDataAdapter(query, conn))
                {
                    adapter.Fill(dt);
                }

                table = dt;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                error = ex;
                dt.Dispose();
                return false;
            }
        }

        public override DataTable GetTable(string query)
        {
            LastError = null;
            // Returns null for an empty query or one rejected in read-only mode. A failing query
            // returns the table as far as it was filled, usually empty, with LastError set, so
            // callers must check LastError rather than null.
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            if (ReadOnly && !IsValidQuery(query))
            {
                return null;
            }

            DataTable dt = new DataTable();
            try
            {
                using (var conn = OpenConnection())
                using (var adapter = new global::MySqlConnector.MySqlDataAdapter(query, conn))
                {
                    adapter.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }
            return dt;

        }

        /// <summary>
        /// Same contract as GetTable(string); the parameters are bound to the select command before
        /// the fill.
        /// </summary>
        public override DataTable GetTable(string query, IEnumerable<DbParameter> parameters)
        {
            LastError = null;
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            if (ReadOnly && !IsValidQuery(query))
            {
                return null;
            }

            DataTable dt = new DataTable();
            try
            {
                var p = parameters?.ToArray();
                using (var conn = OpenConnection())
                using (var adapter = new global::MySqlConnector.MySqlDataAdapter(query, conn))
                {
                    if (p != null && p.Any())
                    {
                        adapter.SelectCommand.Parameters.AddRange(p);
                    }
                    adapter.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }
            return dt;
        }

        /// <summary>
        /// Streams rows through the reader. Opens EXACTLY one connection and disposes it before returning,
        /// so callers can invoke this from tight loops without leaking pool slots.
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

            try
            {
                var p = parameters?.ToArray();
                using (var conn = OpenConnection())
                using (var cmd = new global::MySqlConnector.MySqlCommand(query, conn))
                {
                    if (p != null && p.Length > 0)
                    {
                        cmd.Parameters.AddRange(p);
                    }
                    // SequentialAccess streams each row, so readAction must read columns in
                    // ordinal order and cannot return to an earlier one.
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        readAction(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by readAction end up here as well and are only kept in
                // LastError.
                LastError = ex;
            }
        }

        public override UpdateTableData UpdateTable(List<string> queries, IList<DbParameter> dbParameters = default, bool foreignKeys = true, int timeOut = -1)
        {
            // Runs every non-blank query in one transaction on one connection and commits only if
            // all succeeded; the first failure stops the loop, rolls back and is returned in
            // Error. Read-only connectors and empty lists get an unsuccessful result without
            // touching the database.
            LastError = null;
            UpdateTableData updateTableData = new UpdateTableData();
            if (ReadOnly || queries == null || queries.Count == 0)
            {
                return updateTableData;
            }

            var affectedRows = 0;
            Exception ex = null;
            string connectionString;
            // A positive timeOut gets its own connection string carrying that command and connect
            // timeout; otherwise the pooled _connectionString is used.
            if (timeOut > 0)
            {
                // Inherit the caller's SSL mode / pooling settings; only override timeouts.
                connectionString = _safeConnectionString + $"DefaultCommandTimeout={timeOut};ConnectionTimeout={timeOut};";
            }
            else
            {
                connectionString = _connectionString;
            }

            using (var conn = OpenConnection(connectionString))
            using (var transaction = conn.BeginTransaction())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // The command timeout is only raised, never lowered below the connection's
                    // default.
                    if (timeOut != -1 && cmd.CommandTimeout < timeOut)
                    {
                        cmd.CommandTimeout = timeOut;
                    }
                    cmd.Transaction = transaction;

                    // FOREIGN_KEY_CHECKS is a session setting, so it is turned off on this
                    // connection and switched back on before the commit.
                    if (!foreignKeys)
                    {
                        cmd.CommandText = "SET FOREIGN_KEY_CHECKS=0; ";
                        cmd.ExecuteNonQuery();
                    }
                    if (DisableTriggers)
                    {
                        cmd.CommandText = MySqlDataConstans.GetDisableTrigger();
                        cmd.ExecuteNonQuery();
                    }
                    // The same parameters are bound once and shared by every query in the list.
                    if (dbParameters != null && dbParameters.Any())
                    {
                        cmd.Parameters.AddRange(dbParameters.ToArray());
                    }

                    foreach (var query in queries.Where(query => !string.IsNullOrWhiteSpace(query)))
                    {
                        try
                        {
                            cmd.CommandText = query;
                            affectedRows = cmd.ExecuteNonQuery();
                            updateTableData.AffectedRows += affectedRows;
                        }
                        catch (Exception commandEx)
                        {
                            LastError = commandEx;
                            Logging.Instance.Error(commandEx, query.Substring(0, Math.Min(500, query.Length - 1)));
                            if (dbParameters != null)
                            {
                                int count = 0;
                                foreach (var parameter in dbParameters)
                                {
                                    if (count > 500)
                                    {
                                        break;
                                    }

                                    Logging.Instance.Debug($"{parameter.ParameterName} {parameter.Value}");
                                    count++;
                                }
                            }

                            ex = commandEx;
                            break;
                        }
                    }

                    if (ex != null)
                    {
                        LastInsertedRowId = 0;
                    }
                    else if (cmd.LastInsertedId > 0 && affectedRows > 0)
                    {
                        // affectedRows holds only the last query's count, so LastInsertedRowId
                        // changes only when the last statement affected rows and produced an
                        // insert id; after a failure it is reset to 0.
                        LastInsertedRowId = cmd.LastInsertedId;
                    }

                    if (!foreignKeys)
                    {
                        try
                        {
                            if (conn.State == System.Data.ConnectionState.Open)
                            {
                                cmd.CommandText = "SET FOREIGN_KEY_CHECKS=1; ";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception fkEx)
                        {
                            LastError = fkEx;
                            Logging.Instance.Error("Failed to restore FOREIGN_KEY_CHECKS: " + fkEx.Message);
                        }
                    }
                }

                if (ex == null)
                {
                    try
                    {
                        transaction.Commit();
                    }
                    catch (Exception ext)
                    {
                        LastError = ext;
                        updateTableData.Error = ext;
                        Logging.Instance.Error(ext, "Transaction commit failed");
                        try
                        {
                            if (conn.State == System.Data.ConnectionState.Open)
                            {
                                transaction.Rollback();
                            }
                        }
                        catch (Exception ext2)
                        {
                            Logging.Instance.Error(ext2);
                        }

                        return updateTableData;
                    }
                }
                else
                {
                    try
                    {
                        updateTableData.Error = ex;
                        if (conn.State == System.Data.ConnectionState.Open)
                        {
                            transaction.Rollback();
                        }
                    }
                    catch (Exception ext)
                    {
                        LastError = ext;
                        Logging.Instance.Error(ext);
                    }

                    return updateTableData;
                }
            }

            // IsSuccess is set only after a successful commit.
            updateTableData.IsSuccess = true;
            return updateTableData;
        }

        public override void DropTables(List<string> tableNames)
        {
            LastError = null;
            if (ReadOnly || tableNames == null || !tableNames.Any())
            {
                return;
            }

            // The names are joined into one DROP TABLE IF EXISTS on a dedicated connection with
            // foreign key checks off, so tables referenced by others can be dropped;
            // DisableTriggers is raised for the duration and cleared in finally.
            DisableTriggers = true;
            try
            {
                string s = string.Join(",", tableNames);
                using (var conn = new global::MySqlConnector.MySqlConnection(_safeConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // At least 900 s, since dropping large tables can take a while.
                        cmd.CommandTimeout = Math.Max(cmd.CommandTimeout, 900);
                        cmd.CommandText = "SET FOREIGN_KEY_CHECKS=0;";
                        cmd.ExecuteNonQuery();
                        if (s.Length > 0)
                        {
                            cmd.CommandText = "DROP TABLE IF EXISTS " + s + ";";
                            cmd.ExecuteNonQuery();
                        }
                        try
                        {
                            if (conn.State == System.Data.ConnectionState.Open)
                            {
                                cmd.CommandText = "SET FOREIGN_KEY_CHECKS=1;";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            LastError = ex;
                            Logging.Instance.Error("DropTables: failed to restore FOREIGN_KEY_CHECKS: " + ex.Message);
                        }
                    }
                }
            }
            finally
            {
                DisableTriggers = false;
            }
        }

        public override void OptimizeDatabase(bool fast = true)
        {
            LastError = null;
            FixDirectories();

            string schemaName = GetSchemaName();
            string normalizedSchemaName = string.IsNullOrWhiteSpace(schemaName) ? string.Empty : schemaName;

            if (string.IsNullOrWhiteSpace(normalizedSchemaName))
            {
                return;
            }

            // These two tables are never optimised, however fragmented they are.
            var skippedTableNames = new List<string>
            {
                "changelog",
                "ai_directoriescache"
            };

            // OPTIMIZE TABLE rebuilds the whole table; only tables with more than 5 MB of free space that is
            // also more than 25% of their allocation are worth it.
            const long minReclaimBytes = 5L * 1024 * 1024;
            const double minFragmentation = 0.25;

            var tableNames = new List<string>();
            string tablesSql = "SELECT TABLE_NAME, DATA_FREE, DATA_LENGTH, INDEX_LENGTH " +
                $"FROM information_schema.TABLES WHERE TABLE_SCHEMA = @schema AND TABLE_TYPE = 'BASE TABLE'";
            var parameters = new[] { GetDbParameter("@schema", schemaName) };
            using (var tables = GetTable(tablesSql, parameters))
            {
                if (tables == null) return;
                foreach (DataRow row in tables.Rows)
                {
                    var tableName = row["TABLE_NAME"] as string;
                    if (string.IsNullOrWhiteSpace(tableName) || skippedTableNames.Contains(tableName, true))
                    {
                        continue;
                    }

                    // Example: 40 MB free with 80 MB of data and 20 MB of indexes is 40/140 = 29%
                    // and is rebuilt; 10 MB free of 100 MB allocated is 10% and is skipped; 4 MB
                    // free is skipped whatever the ratio.
                    long dataFree = row.IsNull("DATA_FREE") ? 0L : Convert.ToInt64(row["DATA_FREE"]);
                    if (dataFree <= minReclaimBytes)
                    {
                        continue;
                    }

                    long dataLength = row.IsNull("DATA_LENGTH") ? 0L : Convert.ToInt64(row["DATA_LENGTH"]);
                    long indexLength = row.IsNull("INDEX_LENGTH") ? 0L : Convert.ToInt64(row["INDEX_LENGTH"]);
                    long allocated = dataLength + indexLength + dataFree;
                    double fragmentation = allocated > 0 ? (double)dataFree / allocated : 0D;
                    if (fragmentation <= minFragmentation)
                    {
                        continue;
                    }

                    tableNames.Add(tableName);
                }
            }

            Logging.Instance.Info($"MySQL Optimize: {tableNames.Count} fragmented table(s) (DATA_FREE > {minReclaimBytes / (1024 * 1024)}MB AND > {minFragmentation:P0})");
            // The maintenance marker is held while tables are rebuilt.
            using (BeginMaintenance())
            {
                foreach (string tableName in tableNames)
                {
                    // Each rebuild runs through UpdateTable with the 600 s swap timeout; a failure
                    // is logged and the next table is tried.
                    if (!UpdateTable($"OPTIMIZE TABLE `{tableName}`;", null, timeOut: SwapStatementTimeoutSeconds))
                    {
                        Logging.Instance.Error($"OPTIMIZE TABLE `{tableName}` failed: {LastError?.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Removes trailing backslash from directories table.
        /// </summary>
        public override void FixDirectories()
        {
            LastError = null;
            // With '|' as the escape character the backslashes in the pattern are literal, so only
            // paths that end in a backslash and hold another one earlier match, and CHAR_LENGTH >
            // 3 leaves drive roots alone. Example: D:\Assets\ becomes D:\Assets, while C:\ stays.
            string query = $"UPDATE {Tables.directorydata} SET {Column.Path} = SUBSTRING({Column.Path}, 1, CHAR_LENGTH({Column.Path}) - 1) " +
                $"WHERE CHAR_LENGTH({Column.Path})>3 AND {Column.Path} LIKE '{@"%\%\\"}' ESCAPE '|'";
            UpdateTable(query, null);
        }

        /// <summary>
        /// Executes a non-query (e.g. maintenance statements) on the underlying MySQL connection.
        /// </summary>
        public void ExecuteNonQuery(string query, IList<DbParameter> dbParameters = default, bool foreignKeys = true)
        {
            LastError = null;
            // Unlike UpdateTable, it uses no transaction and lets exceptions reach the caller.
            // With foreignKeys false, trailing ';' are trimmed and the query is wrapped in one
            // batch: DELETE FROM t; becomes SET FOREIGN_KEY_CHECKS=0; DELETE FROM t;SET
            // FOREIGN_KEY_CHECKS=1;.
            using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString + ";Allow User Variables=True"))
            {
                conn.Open();
                if (!foreignKeys)
                {
                    query = "SET FOREIGN_KEY_CHECKS=0; " + query.Trim().TrimEnd(';') + ";SET FOREIGN_KEY_CHECKS=1; ";
                }
                using (var cmd = new global::MySqlConnector.MySqlCommand(query, conn))
                {
                    if (dbParameters != null && dbParameters.Any())
                    {
                        cmd.Parameters.AddRange(dbParameters.ToArray());
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public override DbParameter GetDbParameter(string name, object value)
        {
            return new global::MySqlConnector.MySqlParameter(name, value);
        }

        public override DbParameter GetDbParameter(string name, byte[] value)
        {
            // Byte arrays are bound as Blob, independent of how the value would otherwise be
            // inferred.
            return new global::MySqlConnector.MySqlParameter(name, MySqlDbType.Blob)
            {
                Value = value
            };
        }

        public override string GetCastAsInt64Query(Column column)
        {
            // SIGNED casts to a 64-bit integer in MySQL.
            return $"CAST({column} AS SIGNED)";
        }

        public override string GetFileNameQuery(string column)
        {
            // Yields the text after the last separator: with @SLASH_PARAM bound to a backslash,
            // D:\maps\wood.jpg gives wood.jpg; the caller must bind @SLASH_PARAM.
            return $" SUBSTRING_INDEX({column}, @SLASH_PARAM, -1) ";
        }

        public override string EscapeString(string data)
        {
            return MySqlHelper.EscapeString(data);
        }

        public override string GetReplaceQuery(string input, string pattern, string replace)
        {
            return $"REPLACE({input}, {pattern}, {replace})";
        }

        public override string GetReplaceQuery(string data)
        {
            return $"REPLACE({data})";
        }

        private static void ReleaseLock(global::MySqlConnector.MySqlConnection connection)
        {
            // Dropping the table removes the lock row with it; TryAcquireMaintenanceLock creates
            // the table again when needed.
            using (var dropCmd = new global::MySqlConnector.MySqlCommand($"DROP TABLE IF EXISTS {LockTableName};", connection))
            {
                dropCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Guards _maintenanceLockDepth and the create, insert and drop steps within this
        /// connector.
        /// </summary>
        private readonly object _maintenanceLockSync = new object();

        /// <summary>
        /// Nesting count of successful acquisitions on this connector; only the step from 0 to 1
        /// writes the lock row and only the step from 1 to 0 drops the table.
        /// </summary>
        private int _maintenanceLockDepth;

        /// <summary>
        /// Interprocess maintenance marker: creates the lock table row, reentrant within this connector.
        /// A lock older than staleMinutes is dropped first. Returns false when another client holds the lock.
        /// Every successful call must be paired with ReleaseMaintenanceLock().
        /// </summary>
        public bool TryAcquireMaintenanceLock(int staleMinutes = 60)
        {
            LastError = null;
            lock (_maintenanceLockSync)
            {
                // A nested call only counts. Example: acquire, acquire, release leaves depth 1
                // with the lock row in place until the second release.
                if (_maintenanceLockDepth > 0) { _maintenanceLockDepth++; return true; }

                // Abandoned locks from dead processes are dropped so the table cannot lock forever.
                IsTableLocked(staleMinutes);

                try
                {
                    using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString))
                    {
                        conn.Open();
                        using (var cmd = conn.CreateCommand())
                        {
                            // The lock is the row with id 1: a second client's INSERT of the same
                            // key fails with 1062 and gets false.
                            cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {LockTableName} (" +
                                "  id INT PRIMARY KEY," +
                                $"  {nameof(Column.CreatedUTC)} TIMESTAMP NOT NULL);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = $"INSERT INTO {LockTableName} (id, {nameof(Column.CreatedUTC)}) VALUES (1, UTC_TIMESTAMP());";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    _maintenanceLockDepth = 1;
                    return true;
                }
                catch (global::MySqlConnector.MySqlException mex) when (mex.Number == 1062 /*ER_DUP_ENTRY*/)
                {
                    return false;
                }
                catch (Exception ex)
                {
                    LastError = ex;
                    Logging.Instance.Error(ex, $"{nameof(TryAcquireMaintenanceLock)}");
                    return false;
                }
            }
        }

        // Idempotent — caller does not need to track acquire/skip state.
        public void ReleaseMaintenanceLock()
        {
            LastError = null;
            lock (_maintenanceLockSync)
            {
                // Extra calls at depth 0 do nothing.
                if (_maintenanceLockDepth == 0) return;
                _maintenanceLockDepth--;
                if (_maintenanceLockDepth > 0) return;

                try
                {
                    using (var conn = new global::MySqlConnector.MySqlConnection(_connectionString))
                    {
                        conn.Open();
                        ReleaseLock(conn);
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex;
                    Logging.Instance.Error(ex, $"{nameof(ReleaseMaintenanceLock)}");
                }
            }
        }

        private DateTime? GetTableCreationTime()
        {
            if (!IsTableExist(LockTableName))
            {
                return null;
            }

            // CreatedUTC is written with UTC_TIMESTAMP() to avoid timezone mismatch
            string query = $"SELECT {nameof(Column.CreatedUTC)} FROM {LockTableName} WHERE id = 1;";
            var result = GetVar(query, 0);
            if (result == null || result == DBNull.Value)
            {
                return null;
            }

            // The stored value is UTC, but the reader returns it without a kind, so the kind is
            // set before it is compared with DateTime.UtcNow.
            var creationTime = DateTime.SpecifyKind(Convert.ToDateTime(result), DateTimeKind.Utc);
            return creationTime;
        }

        public bool IsTableLocked(int minutesCheck = 20)
        {
            // Example with minutesCheck 20: a row written 25 minutes ago is stale, so the table is
            // dropped and false returned; one written 5 minutes ago gives true; no table or no row
            // gives false.
            var creationTime = GetTableCreationTime();
            if (creationTime.HasValue)
            {
                var threshold = TimeSpan.FromMinutes(minutesCheck);
                if (DateTime.UtcNow - creationTime.Value > threshold)
                {
                    DropTables(new List<string>() { LockTableName });
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public override bool IsTransientLockError(Exception error)
        {
            // Only MySQL deadlocks and lock wait timeouts count; every other error, including
            // non-MySQL ones, gives false.
            return error is global::MySqlConnector.MySqlException mysqlError
                && (mysqlError.Number == 1213 /*ER_LOCK_DEADLOCK*/
                    || mysqlError.Number == 1205 /*ER_LOCK_WAIT_TIMEOUT*/);
        }

        public string GetSchemaName()
        {
            string schemaQuery = string.Empty;
            // Returns empty when the query failed and null when the connection has no default
            // schema, since DATABASE() is NULL then.
            string query = "SELECT DATABASE() as DATABASE_NAME";
            using (var dt = GetTable(query))
            {
                if (dt == null || dt.Rows.Count < 1)
                {
                    return string.Empty;
                }

                schemaQuery = dt.Rows[0].Field<string>("DATABASE_NAME");
            }

            return schemaQuery;
        }

        private static string InsertExists(string input, string pattern)
        {
            string replacement = pattern + " IF NOT EXISTS ";
            return Regex.Replace(input, pattern, replacement, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Opens a connection tagged with this process's client id and applies the session settings.
        /// </summary>
        private global::MySqlConnector.MySqlConnection OpenConnection(string connectionString = null)
        {
            // The caller owns the returned open connection and must dispose it. Each open sends
            // the client id, then the cached session SQL, then the one-time global check; the
            // first connection in the process pays for reading the variables.
            var conn = new global::MySqlConnector.MySqlConnection(connectionString ?? _connectionString);
            conn.Open();
            using (var cmd = new global::MySqlConnector.MySqlCommand(MySqlDataConstans.GetSetClientIdSql(ClientId), conn))
            {
                cmd.ExecuteNonQuery();
            }
            string initSql = GetSessionInitSql(conn);
            if (!string.IsNullOrEmpty(initSql))
            {
                using (var cmd = new global::MySqlConnector.MySqlCommand(initSql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            TryApplyGlobalInit(conn);
            return conn;
        }

        /// <summary>
        /// mysql.cfg in the program's folder under the user's local application data.
        /// </summary>
        private static string MySqlCfgFile =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "mysql.cfg");

        private static string ReadCfgValue(string key)
        {
            // Plain key=value lines; lines starting with # or ; are comments, keys are compared
            // without case and the first matching line wins. Example: "Compression = Off" gives
            // Off. Null when the file or key is missing or reading fails.
            try
            {
                string cfgFile = MySqlCfgFile;
                if (!File.Exists(cfgFile))
                {
                    return null;
                }
                foreach (string rawLine in File.ReadAllLines(cfgFile))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line[0] == '#' || line[0] == ';')
                    {
                        continue;
                    }
                    int separator = line.IndexOf('=');
                    if (separator > 0 && line.Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(separator + 1).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "MySQL cfg read failed");
            }
            return null;
        }

        private static bool ResolveShouldCompress(string host, string port, string user, string password)
        {
            // The lock is held during the probe, so concurrent first connections to one host wait
            // and share one decision.
            string key = host ?? string.Empty;
            lock (_compressLock)
            {
                if (_compressDecision.TryGetValue(key, out bool cached))
                {
                    return cached;
                }
                bool compress = ComputeShouldCompress(host, port, user, password);
                _compressDecision[key] = compress;
                return compress;
            }
        }

        private static bool ComputeShouldCompress(string host, string port, string user, string password)
        {
            // Explicit on/off words in mysql.cfg decide; anything else, including no file or a
            // value of auto, falls through to the RTT probe.
            switch (ReadCfgValue("compression")?.ToLowerInvariant())
            {
                case "on":
                case "true":
                case "yes":
                case "1":
                    Logging.Instance.Info("MySQL compression: ON (mysql.cfg).");
                    return true;
                case "no":
                case "off":
                case "false":
                case "0":
                    Logging.Instance.Info("MySQL compression: OFF (mysql.cfg).");
                    return false;
                default:
                    // Without a file, one holding compression=auto is written so the setting can
                    // be edited later; write errors are ignored.
                    if (!File.Exists(MySqlCfgFile))
                    {
                        try
                        {
                            File.WriteAllText(MySqlCfgFile, "compression=auto");
                        }
                        catch
                        {
                        }
                    }
                    double? rtt = ProbeRttMs(host, port, user, password);
                    // A failed probe gives no RTT, and compression stays off.
                    bool compress = rtt.HasValue && rtt.Value >= CompressRttThresholdMs;
                    Logging.Instance.Info("MySQL compression: " + (compress ? "ON" : "OFF") + " (auto, RTT=" +
                        $"{(rtt.HasValue ? rtt.Value.ToString("F2") + "ms" : "n/a")}, threshold={CompressRttThresholdMs}ms).");
                    return compress;
            }
        }

        /// <summary>
        /// Median round trip of five trivial queries, or null when the probe failed.
        /// </summary>
        private static double? ProbeRttMs(string host, string port, string user, string password)
        {
            try
            {
                // A separate unpooled connection with 3 s connect and 5 s command timeouts;
                // opening it is not part of the timing.
                string connectionString = "server=" + host + ";Port=" + port + ";User Id=" + user + ";" + new MySqlConnectionStringBuilder { Password = password }.ConnectionString +
                    ";SslMode=Preferred;AllowPublicKeyRetrieval=True;Allow User Variables=True;Pooling=false;Connection Timeout=3;Default Command Timeout=5;";
                var samples = new List<double>(5);
                using (var conn = new global::MySqlConnector.MySqlConnection(connectionString))
                {
                    conn.Open();
                    for (int i = 0; i < 5; i++)
                    {
                        var stopwatch = Stopwatch.StartNew();
                        using (var cmd = new global::MySqlConnector.MySqlCommand("SELECT 1", conn))
                        {
                            cmd.ExecuteScalar();
                        }
                        stopwatch.Stop();
                        samples.Add(stopwatch.Elapsed.TotalMilliseconds);
                    }
                }
                samples.Sort();
                // The middle of five sorted samples: 0.4, 0.5, 9, 12 and 40 ms give 9 ms, which is
                // below the 10 ms threshold.
                return samples[samples.Count / 2];
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "MySQL compression: RTT probe failed for " + host);
                return null;
            }
        }

        /// <summary>
        /// The error numbers the constructor treats specially; Unknown is 0.
        /// </summary>
        private enum MysqlServerErrorCodes
        {
            Unknown = 0,
            ER_ACCESS_DENIED_ERROR = 1045,
            ER_BAD_DB_ERROR = 1049,
        }

        /// <summary>
        /// Parts read from information_schema.TRIGGERS, enough for RecreateTriggersAndViews to
        /// rebuild the CREATE TRIGGER statement.
        /// </summary>
        private struct TriggerDef
        {
            public string Name;
            public string Timing;
            public string Event;
            public string Table;
            public string Body;
        }
    }
}
