/*
 * Connects to a MySQL server and implements the connector operations over it: existence checks,
 * read queries into DataTables, transactional batches of write statements, table creation scripts
 * and column additions. The constructor builds the connection string once and tests it, creating
 * the database when the server reports it missing. Every later call opens its own short-lived
 * connection from that stored string. Reads go through GetTable, which only runs text containing
 * SELECT or SHOW, while writes go through UpdateTable, which runs the statements in one
 * transaction and records the last generated key for GetLastInsertedRowId. The query methods reset
 * LastError on entry and set it on failure, so callers should read it right after the call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ColorProvider;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.MySql;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using MySqlConnector;
using Prinotix.Manager.ColorProvider.Models.Enums;
using Tables = Prinotix.Manager.ColorProvider.Models.Enums.Tables;
using Column = ColorProvider.Models.Enums.Column;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;

namespace Prinotix.Manager.ColorProvider.Connectors
{
    using Proxy = Prinotix.Proxy.Logging;
    using MySqlTable = VelroRen.Core.Entities.MySql.MySqlTable;

    /// <summary>
    /// MySql DbConnector
    /// </summary>
    public sealed class MySqlConnector : SQLAbsConnector
    {
        /// <summary>
        /// Connection string
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Default database charset
        /// </summary>
        internal const string DB_CHARSET = "utf8mb4";

        /// <summary>
        /// Default database collate
        /// </summary>
        private const string DB_COLLATE = "utf8mb4_unicode_ci";

        /// <summary>
        /// Last inserted Id
        /// </summary>
        private long lastInsertedId;


        /// <summary>
        /// Constructor for connection
        /// </summary>
        public MySqlConnector
            (string host, string port, string user, string password, string database, bool silent = false)
        {
            // BuildConnectionString takes these copies by ref but never assigns them, so they
            // still hold the caller's arguments when the retry and the access-denied branch use
            // them.
            var host1 = host;
            var user1 = user;
            var password1 = password;
            var port1 = port;
            // A blank database name gives an empty prefix, so the connection reaches the server
            // without selecting a schema; for example "colors" gives "database=colors;".
            var schema = string.IsNullOrWhiteSpace(database) ? string.Empty : $"database={database};";
            try
            {
                // This throws a plain Exception, which skips the MySqlException handler and is
                // only logged by the last catch; _connectionString then stays null.
                if (string.IsNullOrWhiteSpace(user1) || string.IsNullOrWhiteSpace(password1))
                {
                    throw new Exception("Invalid username/password");
                }

                // The string is stored before the test open, so it is kept even if the open below
                // fails.
                _connectionString = BuildConnectionString(schema, ref host1, ref user1, ref password1, ref port1);

                using (var conn = new MySqlConnection(_connectionString))
                {
                    
                    // Opening once only tests the settings; the connection is disposed at once
                    // because every other method opens its own.
                    conn.Open();
                    IsDatabaseAvalible = conn.State == ConnectionState.Open;
                }
            }
            catch (MySqlException e)
            {
                // The server error number is cast straight to the private enum, so any number
                // other than 1045 or 1049 reaches the default branch.
                MysqlServerErrorCodes errorCode = (MysqlServerErrorCodes)e.Number;
                if (errorCode == MysqlServerErrorCodes.Unknown)
                {
                    // When the outer number is 0, an inner MySqlException numbered 1049 is also
                    // taken to mean the database is missing.
                    var exception = e.InnerException as MySqlException;
                    if (exception != null && exception.Number == 1049)
                    {
                        errorCode = MysqlServerErrorCodes.ER_BAD_DB_ERROR;
                    }
                }

                // A missing database is handled below by creating it, so that case is not logged
                // as an error.
                if (errorCode != MysqlServerErrorCodes.ER_BAD_DB_ERROR)
                {
                    Proxy.Instance.Error(e);
                }

                switch (errorCode)
                {
                    case MysqlServerErrorCodes.ER_ACCESS_DENIED_ERROR:
                        if (!silent)
                        {
                            // User and password were already checked as non-blank before the
                            // connection attempt, so when silent is false this condition holds and
                            // the message is logged.
                            if
                            (!string.IsNullOrWhiteSpace(host1) ||
                             !string.IsNullOrWhiteSpace(user1) ||
                             !string.IsNullOrWhiteSpace(password1))
                            {
                                Proxy.Instance.Error("Invalid username/password, please try again or\n contact with administrator of your network");
                            }
                        }
                        break;

                    case MysqlServerErrorCodes.ER_BAD_DB_ERROR:
                        try
                        {
                            // The connection string is rebuilt without a schema so CREATE SCHEMA
                            // can run on a server that lacks the database. Backticks in the name
                            // are doubled so it stays one quoted identifier; for example a`b
                            // becomes `a``b`.
                            _connectionString = BuildConnectionString(string.Empty, ref host1, ref user1, ref password1, ref port1);
                            var createdb = $"CREATE SCHEMA IF NOT EXISTS `{database?.Replace("`", "``")}` DEFAULT CHARACTER SET {DB_CHARSET} COLLATE {DB_COLLATE};";
                            // The bool result is discarded; success is judged by the reopen below,
                            // which throws into the catch if the schema still cannot be selected.
                            _ = UpdateTable(createdb);
                            // Rebuilt with the schema prefix, which also adds Compress=true, so
                            // every later call targets the new database.
                            _connectionString = BuildConnectionString(schema, ref host1, ref user1, ref password1, ref port1);
                            using (var conn = new MySqlConnection(_connectionString))
                            {
                                conn.Open();
                                IsDatabaseAvalible = conn.State == ConnectionState.Open;
                            }
                            Proxy.Instance.Info($"Creating database {database}");
                        }
                        catch (Exception)
                        {
                            // Any failure while creating or reopening logs the original
                            // MySqlException together with the database name.
                            Proxy.Instance.Error(e, $"Can't create database {database}");
                        }
                        break;

                    default:
                        Proxy.Instance.Error($"{e.Message}\nError code: {e.Number}\nPlease contact with administrator of your network");
                        break;
                }
            }
            catch (Exception exception)
            {
                Proxy.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Check If tables are exist
        /// </summary>
        public override bool IsTableExist(Tables tableName)
        {
            this.LastError = null;
            // The table name is the enum value's name. A null result or zero rows both count as
            // absent.
            using (var result = GetTable($"SHOW TABLES LIKE '{tableName}'; "))
            {
                // GetTable returns an empty table when the query fails, so a failure reads as
                // "does not exist"; LastError is what tells the two cases apart.
                return result != null && result.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Check if column  is exist
        /// </summary>
        public override bool IsColumnExist(Tables tableName, global::ColorProvider.Models.Enums.Column column)
        {
            this.LastError = null;
            // The query filters on TABLE_SCHEMA, so only a column of this table in the current
            // database counts.
            var query =
                $"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME ='{tableName}' AND COLUMN_NAME = '{column}';";

            // As with IsTableExist, a failed query also yields false, with the cause left in
            // LastError.
            using (var result = GetTable(query))
            {
                return result != null && result.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Get data from database by query
        /// </summary>
        public override DataTable GetTable(string query, params DbParameter[] parameters)
        {
            this.LastError = null;
            if (string.IsNullOrWhiteSpace(query))
            {
                // Blank text returns null without opening a connection, which callers must handle
                // apart from an empty table.
                return null;
            }
            // The text passes if SELECT or SHOW appears anywhere as a whole word followed by
            // whitespace, not only at the start. For example "SHOW TABLES" passes, while "DESCRIBE
            // x" returns null without touching the database.
            if (!Regex.IsMatch(query, @"\b(SELECT|SHOW)\s", RegexOptions.IgnoreCase))
            {
                return null;
            }
            var dtbl = new DataTable();
            try
            {
                // The array is copied before its items are attached to the command.
                var @params = parameters != null ? parameters.ToArray() : null;

                using (var connection = new MySqlConnection(this._connectionString))
                {
                    connection.Open();
                    using (var command = new MySqlDataAdapter(query, connection))
                    {
                        if (@params != null && @params.Any())
                        {
                            // Parameters are attached to the adapter's SelectCommand, and their
                            // names must match the placeholders in the query text.
                            command.SelectCommand.Parameters.AddRange(@params);
                        }
                        // Fill runs the SELECT and loads every returned row and the result's
                        // columns into dtbl.
                        _ = command.Fill(dtbl);
                    }
                }
            }
            catch (Exception e)
            {
                // The base exception is stored and the table, empty or partly filled, is still
                // returned rather than null.
                this.LastError = e.GetBaseException();
            }
            return dtbl;
        }

        /// <summary>
        /// Update table
        /// </summary>
        public override bool UpdateTable(List<string> queries)
        {
            this.LastError = null;
            // Forwards to the parameterised overload with no parameters.
            return this.UpdateTable(queries, null);
        }

        /// <summary>
        /// Adds the column only when the table does not already have it, and can add an index in
        /// the same statement.
        /// </summary>
        public override void AddNewColumn(Tables targetTable, DbColumn newColumn, bool index = false)
        {
            this.LastError = null;
            // The condition 1 = 2 returns no rows but still returns the column schema, so Columns
            // lists the table's current column names. If the select fails the table has no
            // columns, so the ALTER is attempted anyway.
            using (var result = GetTable($"SELECT * FROM `{targetTable}` where 1 = 2;"))
            {
                if (!result.Columns.Contains(newColumn.ColumnName))
                {
                    // The SQL type text comes from MySqlDataConstans.GetCorespondentType for the
                    // column's ColDataType.
                    var alterQuery = $"ALTER TABLE {targetTable} ADD COLUMN {newColumn.ColumnName} " +
                               " " + MySqlDataConstans.GetCorespondentType(newColumn.ColDataType);

                    if (newColumn.NotNull)
                    {
                        alterQuery += " NOT NULL ";
                    }

                    if (!string.IsNullOrWhiteSpace(newColumn.DefaultValue))
                    {
                        // DefaultValue is placed into the SQL verbatim, so a string default must
                        // carry its own quotes, while values such as "0" or "-1" go in as they
                        // are.
                        alterQuery += $" DEFAULT {newColumn.DefaultValue} ";
                    }

                    if (index)
                    {
                        var uq = newColumn.Unique ? " UNIQUE " : string.Empty;
                        // The index takes the column's name and is added in the same ALTER
                        // statement; Unique inserts the UNIQUE keyword before INDEX.
                        alterQuery += $", ADD {uq} INDEX `{newColumn.ColumnName}` (`{newColumn.ColumnName}`)";
                    }

                    // The result is discarded, so a failure shows only in LastError and the log.
                    _ = UpdateTable(alterQuery);
                }
            }
        }

        protected internal override string GetInsertOrUpdate(Tables table, params global::ColorProvider.Models.Enums.Column[] columns)
        {
            var parInsert = string.Join(", ", columns.Select(col => col.ToString()));
            var parValue = string.Join(", ", columns.Select(col => $"@{col}"));
            var parvalueU = string.Join(", ", columns.Select(col => $"{col} = @{col}"));
            var query = $"INSERT INTO {table} ({parInsert}) " +
                        $"VALUES({parValue}) ON DUPLICATE KEY UPDATE " + parvalueU;

            return query;
        }

        public override bool UpdateTable(List<string> queries, params DbParameter[] dbParameters)
        {
            this.LastError = null;
            // A null or empty list returns false without opening a connection and with LastError
            // left null.
            if (queries == null || queries.Count == 0)
            {
                return false;
            }

            Exception exception = null;

            using (var connection = new MySqlConnection(this._connectionString))
            {
                // Open is outside any try, so a connection failure propagates to the caller
                // instead of returning false.
                connection.Open();
                using (var transact = connection.BeginTransaction())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transact;
                        if (dbParameters != null && dbParameters.Any())
                        {
                            // The same parameter set is attached once and shared by every
                            // statement in the batch.
                            command.Parameters.AddRange(dbParameters.ToArray());
                        }
                        // Blank entries are skipped; they neither run nor change the last inserted
                        // id.
                        foreach (var query in queries.Where(query => !string.IsNullOrWhiteSpace(query)))
                        {
                            try
                            {
                                command.CommandText = query;
                                // This stores the generated key of the last query, and that key
                                // is what GetLastInsertedRowId returns.
                                _ = command.ExecuteNonQuery();
                                // The field is updated before the commit, so after a failed batch
                                // it can hold a key from a statement that was rolled back.
                                this.lastInsertedId = command.LastInsertedId;
                            }
                            catch (Exception ex)
                            {
                                this.LastError = ex;
                                // The log gets the exception and a prefix of the failing statement
                                // of at most 500 characters.
                                Proxy.Instance.Error(ex, query.Substring(0, Math.Min(500, query.Length - 1)));
                                if (dbParameters != null)
                                {
                                    var cnt = 0;
                                    foreach (var value in dbParameters.ToList())
                                    {
                                        // The check runs before logging with cnt starting at 0, so
                                        // at most 501 parameters are logged.
                                        if (cnt > 500)
                                        {
                                            break;
                                        }
                                        Proxy.Instance.Debug($"{value.ParameterName} {value.Value}");
                                        cnt++;
                                    }
                                }

                                exception = ex;
                                // The first failing statement stops the batch; the later
                                // statements do not run.
                                break;
                            }
                        }
                        //end forech
                    }

                    // The batch is all or nothing: it commits only when every statement succeeded.
                    if (exception == null)
                    {
                        transact.Commit();
                    }
                    else
                    {
                        try
                        {
                            // Rollback is tried only while the connection is open; an error from
                            // it replaces the statement's error in LastError.
                            if (connection.State != ConnectionState.Closed)
                            {
                                transact.Rollback();
                            }
                        }
                        catch (Exception ex)
                        {
                            this.LastError = ex;
                            Proxy.Instance.Error(ex);
                        }
                        // A failed batch returns false after the rollback attempt.
                        return false;
                    }
                }
            }

            return true;
        }

        public override long GetLastInsertedRowId()
        {
            // Returns the key from the last statement UpdateTable ran, or 0 before any statement
            // has run.
            return this.lastInsertedId;
        }

        public override DbParameter GetDbParameter(string name, object value)
        {
            // Creates the provider's parameter type so shared code can build parameters without
            // referencing the MySQL library.
            return new MySqlParameter(name, value);
        }

        public override string GetCreatingQuery(Tables tables)
        {
            if (tables == Tables.None)
            {
                // None produces an empty script.
                return string.Empty;
            }

            // Walks every value of the enum and appends a creation query for each one set in
            // tables. None, All and Options never produce one here, even when flagged.
            var tablearr = Enum.GetValues(typeof(Tables));
            var query = string.Empty;
            //DbColumn template
            var idColumn = new DbColumn(global::ColorProvider.Models.Enums.Column.ID, ColumnType.INTEGER, true, true, true, unique: true);
            foreach (Tables tab in tablearr)
            {
                switch (tab)
                {
                    case Tables.None:
                        break;
                    case Tables.All:
                        break;
                    default:
                        if (tab == Tables.Options)
                        {
                            continue;
                        }

                        DbTable tbl = null;

                        // For example, NodeIconData | NodeIconFonts yields two creation queries
                        // joined in enum order. A flagged value with no case below leaves tbl null
                        // and adds nothing.
                        if (tables.HasFlag(tab))
                        {
                            switch (tab)
                            {
                                case Tables.NodeColorData:
                                    // The "(500)" passed for the Path index goes with a TEXT
                                    // column; MySQL needs a prefix length to index TEXT columns.
                                    tbl = new MySqlTable()
                                    {
                                        Name = tab,
                                        DbColumns = new DbColumnList()
                                        {
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.DbIndex,
                                                ColumnType.INTEGER, true),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.Path, ColumnType.TEXT,
                                                true, false,
                                                true),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.ColorIndex, ColumnType.INTEGER,
                                                false, false, true, "0"),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.IsOverrideColor,
                                                ColumnType.BOOLEAN, false, false, true, "0"),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.AreFilesInSubDirs,
                                                ColumnType.BOOLEAN, false, false, true, "0"),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.ImageKey, ColumnType.INTEGER, false,
                                                false,
                                                true, "-1"),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.TreeType, ColumnType.INTEGER, false,
                                                false,
                                                true),
                                        },
                                        Indexes = new List<DbIndex>()
                                        {
                                            new MySqlIndex(tab, global::ColorProvider.Models.Enums.Column.Path, false, "(500)")
                                        }
                                    };
                                    break;
                                case Tables.NodeIconData:
                                    tbl = new MySqlTable()
                                    {
                                        Name = tab,
                                        DbColumns = new DbColumnList()
                                        {
                                            idColumn,
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.data_svg, ColumnType.LONGTEXT,
                                                notNull: false),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.data_char, ColumnType.BIGINT,
                                                notNull: true, defaultValue: "0"),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.font_id, ColumnType.INTEGER),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.Name, ColumnType.VARCHAR,
                                                notNull: false,
                                                defaultValue: "NULL"),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.data_svg_hash, ColumnType.VARCHAR,
                                                notNull: false,
                                                unique: true),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.embedding, ColumnType.BLOB,
                                                notNull: false)
                                        },
                                        Indexes = new List<DbIndex>()
                                        {
                                            new MySqlIndex(tab, global::ColorProvider.Models.Enums.Column.font_id, false)
                                        }
                                    };
                                    break;
                                case Tables.NodeIconFonts:
                                    tbl = new MySqlTable()
                                    {
                                        Name = tab,
                                        DbColumns = new DbColumnList()
                                        {
                                            idColumn,
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.Name, ColumnType.VARCHAR,
                                                notNull: false),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.font_data, ColumnType.LONGBLOB,
                                                notNull: false),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.font_data_hash, ColumnType.VARCHAR,
                                                notNull: false),
                                            new DbColumn(global::ColorProvider.Models.Enums.Column.source, ColumnType.VARCHAR,
                                                notNull: false)
                                        },
                                        Indexes = new List<DbIndex>()
                                        {
                                            new MySqlIndex(tab, global::ColorProvider.Models.Enums.Column.Name, true)
                                        }
                                    };
                                    break;
                            }

                            // The null-conditional call appends nothing when tbl is null.
                            query += tbl?.GetCreationQuery();
                        }
                        break;
                }
                //end switch
            }
            //end foreach
            return query;
        }

        public override void ImportDefaultIcons(string defaulticonsDb)
        {
            // When the file does not exist, nothing is imported and nothing is reported.
            if (File.Exists(defaulticonsDb))
            {
                // The given file is opened with SQLiteConnector, and both icon tables are copied
                // from it into this MySQL database.
                var sourceConnector = new SQLiteConnector(defaulticonsDb);
                Tables toImport = Tables.NodeIconData | Tables.NodeIconFonts;
                ColorProvider.CopyFromLocalDatabase(sourceConnector, this, toImport, false);
            }
        }

        private static string BuildConnectionString(string schema, ref string host, ref string user, ref string password, ref string port)
        {
            // The password goes through MySqlConnectionStringBuilder, which quotes it when needed
            // so characters such as ';' cannot split the string. Host, user and port are inserted
            // as they are.
            var connectionString = string.Concat(schema,
                        "server=",
                        host,
                        ";User Id=",
                        user,
                        ";",
                        new MySqlConnectionStringBuilder { Password = password }.ConnectionString,
                        ";Port=",
                        port,
                        ";charset=utf8mb4;SslMode=Preferred;AllowPublicKeyRetrieval=True;Allow User Variables=True;");

            // Compression is added only when a schema is selected, so the schema-less string used
            // for CREATE SCHEMA has no Compress setting.
            if (!string.IsNullOrWhiteSpace(schema))
            {
                connectionString += "Compress=true;";
            }
            return connectionString;
        }

        /// <summary>
        /// Mysql common error codes
        /// </summary>
        private enum MysqlServerErrorCodes
        {
            /// <summary>
            /// Unknown error during query execution
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Access denied
            /// </summary>
            ER_ACCESS_DENIED_ERROR = 1045,

            /// <summary>
            /// Database does not exist
            /// </summary>
            ER_BAD_DB_ERROR = 1049
        }
    }
}
