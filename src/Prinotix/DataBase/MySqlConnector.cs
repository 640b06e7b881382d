/*
 * Connects to a MySQL server, runs statements and queries over short-lived connections, and writes
 * a SQL script backup of the current database. The constructor builds the connection string once
 * and opens a test connection. When that fails it shows a message box; for an unknown database it
 * first tries to create the schema and then rethrows. Every later call opens its own connection
 * from the stored string, so calls share no connection state. BackupDatabase is built entirely
 * from GetTable calls and writes the script file only at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace Prinotix.DataBase
{
    public class MySqlConnector : ISQLConnector
    {
        /// <summary>
        /// Set true only when the constructor's test connection reaches the Open state; it stays
        /// false whenever the constructor catches an error.
        /// </summary>
        public bool IsDatabaseAvalible { get; private set; }

        /// <summary>
        /// Built in the constructor; each method below opens a new connection from it.
        /// </summary>
        private readonly string _connectionString;

        public MySqlConnector(string host, string port, string user, string password, string database)
        {
            try
            {
                // An empty user or password throws here and is reported by the general catch at
                // the end, so no connection is tried.
                if(string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                {
                    throw new Exception("Invalid username/password");
                }

                // The database clause is added only when a name is given, so the server alone can
                // still be reached. The password goes through the builder's property, which quotes
                // it, rather than into the format string.
                var db                  = string.IsNullOrEmpty(database) ? string.Empty : $"database={database};";
                _connectionString = new MySqlConnectionStringBuilder($"{db}server={host};User Id={user};Port={port};charset=utf8;") {Password = password}.ConnectionString;

                // check if database is available
                using(var mySqlServer = new MySqlConnection(_connectionString))
                {
                    // Open throws on failure, so reaching the next line means the server accepted
                    // the login and the named database, if any.
                    mySqlServer.Open();
                    IsDatabaseAvalible = mySqlServer.State == ConnectionState.Open;
                }
            }
            catch(MySqlException mySqlException)
            {
                // Server error numbers are cast straight to the enum; any number other than the
                // listed ones reaches the default case.
                var errorCode = (MysqlServerErrorCodes) mySqlException.Number;

                // An outer number of 0 is looked through. If the inner MySqlException carries
                // 1049, the case becomes ER_BAD_DB_ERROR; for example, outer 0 with inner 1049 is
                // handled as an unknown database. Otherwise the code stays Unknown and gets the
                // default message.
                if(errorCode == MysqlServerErrorCodes.Unknown)
                {
                    var innerException = mySqlException.InnerException as MySqlException;
                    if(innerException != null && innerException.Number == (int) MysqlServerErrorCodes.ER_BAD_DB_ERROR)
                    {
                        errorCode = MysqlServerErrorCodes.ER_BAD_DB_ERROR;
                    }
                }

                switch(errorCode)
                {
                    case MysqlServerErrorCodes.ER_ACCESS_DENIED_ERROR:
                        if(!string.IsNullOrEmpty(host) || !string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(password))
                        {
                            MessageBox.Show("用户名/密码无效，请重试或\n与您的网络管理员联系", @"MySql连接错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case MysqlServerErrorCodes.ER_BAD_DB_ERROR:
                        try
                        {
                            // The string is rebuilt without the database clause so a connection
                            // can open against the server and create the missing schema.
                            _connectionString = new MySqlConnectionStringBuilder($"server={host};User Id={user};Port={port};charset=utf8;") {Password = password}.ConnectionString;
                            // Backticks in the name are doubled so it stays one quoted identifier;
                            // for example, a`b becomes `a``b`.
                            var query         = $"CREATE SCHEMA IF NOT EXISTS `{database?.Replace("`", "``")}` DEFAULT CHARACTER SET utf8;";
                            UpdateTable(query);
                        }
                        catch(Exception exception)
                        {
                            // A failure to create the schema is shown, but it does not replace the
                            // original exception.
                            MessageBox.Show($"{exception.Message}\n请联系您的网络管理员", @"MySql连接错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // The original MySqlException is rethrown whether or not the schema was
                        // created, so construction fails here. The general catch below does not
                        // see an exception rethrown from this catch clause.
                        throw;
                    default:
                        // For any other server error, the message and number are shown and the
                        // constructor completes with IsDatabaseAvalible false.
                        MessageBox.Show($"{mySqlException.Message}\n错误代码: {mySqlException.Number}\n请联系您的网络管理员", @"MySql连接错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }
            catch(Exception exception)
            {
                // Any non-MySQL error, including the empty-credential check above, is shown and
                // swallowed.
                MessageBox.Show($"{exception.Message}\n请联系您的网络管理员", @"MySql连接错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the statements in list order inside one transaction on one connection and commits
        /// only after all of them succeed. If one throws, the transaction is disposed uncommitted,
        /// which rolls back the earlier statements, and the exception reaches the caller. A null or
        /// empty list returns before any connection opens, and null or empty entries are skipped.
        /// </summary>
        public void UpdateTable(List<string> query)
        {
            if(query == null || query.Count == 0)
            {
                return;
            }

            using(var conn = new MySqlConnection(_connectionString))
            {
                conn.Open();

                using(var tra = conn.BeginTransaction())
                {
                    using(var comm = conn.CreateCommand())
                    {
                        // One command object is reused for every statement; binding it to the
                        // transaction makes each statement part of it.
                        comm.Transaction = tra;
                        foreach(string text in query)
                        {
                            if(!string.IsNullOrEmpty(text))
                            {
                                comm.CommandText = text;
                                comm.ExecuteNonQuery();
                            }
                        }
                    }
                    tra.Commit();
                }
            }
        }

        /// <summary>
        /// The single text runs as a one-item batch, so it gets the same transaction handling.
        /// </summary>
        public void UpdateTable(string query)
        {
            if(string.IsNullOrEmpty(query))
            {
                return;
            }

            UpdateTable(new List<string> {query});
        }

        /// <summary>
        /// A failed query is handed on to the caller, as in SqlLiteConnector, so that it is not
        /// taken for a query that returned no rows.
        /// </summary>
        public DataTable GetTable(string query)
        {
            // The table is created before the try so it can be disposed when Fill fails, before
            // the error is rethrown.
            var dataTable = new DataTable();

            try
            {
                using(var conn = new MySqlConnection(_connectionString))
                {
                    conn.Open();

                    using(var myData = new MySqlDataAdapter(query, conn))
                    {
                        myData.Fill(dataTable);
                    }
                }
            }
            catch(Exception)
            {
                dataTable.Dispose();
                throw;
            }
            return dataTable;
        }

        /// <summary>
        /// Builds a script holding the CREATE DATABASE statement, then for each table a DROP and
        /// CREATE pair and one INSERT with all of its rows. The script is held in memory and
        /// written only at the end, so no file is written if a query throws or if there are no
        /// tables.
        /// </summary>
        public void BackupDatabase(string backUpDbFile)
        {
            // DATABASE() reads NULL when the connection string names no database, and SHOW TABLES
            // then fails; like any failed query of the backup, its error reaches the caller.
            var result = GetTable("SELECT (DATABASE()) as db_name;");
            // No row for the name means nothing is backed up and no file is written.
            if(result == null || result.Rows.Count == 0)
            {
                return;
            }

            var tables = GetTable("SHOW TABLES");
            // A database with no tables also returns without writing a file.
            if(tables.Rows.Count == 0)
            {
                return;
            }

            var dbName = result.Rows[0].Field<string>("db_name");

            // SHOW CREATE SCHEMA puts the statement in its second column; IF NOT EXISTS is
            // inserted so that restoring over an existing database does not fail.
            result = GetTable($"SHOW CREATE SCHEMA `{dbName}`;");
            var sqlBuilder = new StringBuilder(InserExists(result.Rows[0].Field<string>(1), "CREATE DATABASE"));
            sqlBuilder.Append(";");
            sqlBuilder.AppendLine();
            // USE makes the table statements that follow apply to this database when the script is
            // run.
            sqlBuilder.AppendFormat("USE `{0}`;", dbName);
            sqlBuilder.AppendLine();

            foreach(DataRow table in tables.Rows)
            {
                if (table == null || table.ItemArray.Length < 1)
                {
                    continue;
                }

                // SHOW TABLES returns one column, holding each table's name.
                var tableName = table.ItemArray[0];
                // This quoted form, with backticks doubled, is used for the queries run against
                // the server.
                var quotedTableName = $"`{tableName.ToString().Replace("`", "``")}`";

                result = GetTable($"SHOW CREATE TABLE {quotedTableName}");

                // When SHOW CREATE TABLE gives no row, the script gets a marker comment and the
                // table is skipped.
                if (result.Rows.Count == 0)
                {
                    sqlBuilder.AppendLine($"-- Table Not exist {tableName}");
                    sqlBuilder.AppendLine();
                    continue;
                }
                
                sqlBuilder.AppendLine();
                sqlBuilder.AppendLine($"-- Table structure for table {tableName}");
                sqlBuilder.AppendLine();
                // DROP comes first, so a restore replaces the table; the CREATE after it then runs
                // even though it carries IF NOT EXISTS.
                sqlBuilder.AppendFormat("DROP TABLE IF EXISTS `{0}`;", tableName);
                sqlBuilder.AppendLine();

                // For example, "CREATE TABLE `node` (...)" becomes "CREATE TABLE IF NOT EXISTS
                // `node` (...)".
                sqlBuilder.AppendLine(InserExists(result.Rows[0].Field<string>(1), "CREATE TABLE"));
                sqlBuilder.Append(";");
                sqlBuilder.AppendLine();

                // An empty table keeps only its structure; no LOCK, INSERT or UNLOCK lines are
                // written for it.
                result = GetTable($"SELECT * FROM {quotedTableName}");
                if(result == null || result.Rows.Count <= 0)
                {
                    continue;
                }

                sqlBuilder.AppendFormat("LOCK TABLES `{0}` WRITE;", tableName);
                sqlBuilder.AppendLine();
                sqlBuilder.AppendFormat("/*!40000 ALTER TABLE `{0}` DISABLE KEYS */;", tableName);
                sqlBuilder.AppendLine();
                // All rows of a table go into this one INSERT statement.
                sqlBuilder.AppendFormat("INSERT INTO `{0}` VALUES ", tableName);

                foreach(DataRow dataRow in result.Rows)
                {
                    var data = new List<string>(dataRow.ItemArray.Length);
                    foreach(var obj in dataRow.ItemArray)
                    {
                        string info;
                        // Strings are quoted and escaped, binary data and dates written as
                        // MySQL literals; every other value is written in the invariant culture.
                        if(obj is string)
                        {
                            // EscapeString escapes quotes and backslashes before the value is
                            // wrapped in single quotes.
                            info = $"'{MySqlHelper.EscapeString(obj.ToString())}'";
                        }
                        else if(obj == null || obj is DBNull)
                        {
                            info = "NULL";
                        }
                        else if(obj is byte[] bytes)
                        {
                            // For example, bytes 0x0A and 0xFF give "0A-FF", which becomes X'0AFF'
                            // once the dashes are removed.
                            info = $"X'{BitConverter.ToString(bytes).Replace("-", string.Empty)}'";
                        }
                        else if(obj is DateTime dateTime)
                        {
                            // Dates are written to the second, so any fractional part is dropped.
                            info = $"'{dateTime:yyyy-MM-dd HH:mm:ss}'";
                        }
                        else
                        {
                            // The invariant culture keeps '.' as the decimal separator, so 3.5 is
                            // written as 3.5 on any machine.
                            info = Convert.ToString(obj, CultureInfo.InvariantCulture);
                        }

                        data.Add(info);
                    }

                    sqlBuilder.AppendFormat("({0}),", string.Join(",", data.ToArray()));
                    data.Clear();
                }
                // Removes the last row's trailing comma; at least one row exists because empty
                // tables were skipped above. For example, rows (1,'a') and (2,NULL) give VALUES
                // (1,'a'),(2,NULL);
                sqlBuilder.Length -= 1;
                sqlBuilder.Append(";");
                sqlBuilder.AppendLine();
                sqlBuilder.AppendFormat("/*!40000 ALTER TABLE `{0}` ENABLE KEYS */;", tableName);
                sqlBuilder.AppendLine();
                sqlBuilder.AppendLine("UNLOCK TABLES;");
            }
            // ".sql" is appended to the name, an existing file is overwritten, and the text is
            // written as UTF-8 without a byte-order mark.
            using (var sw = new StreamWriter(backUpDbFile + ".sql", false, new UTF8Encoding(false)))
            {
                sw.Write(sqlBuilder.ToString());
            }

            sqlBuilder.Length = 0;
            sqlBuilder.Capacity = 0;
        }

        /// <summary>
        /// Treats pattern as a regular expression and adds IF NOT EXISTS after every
        /// case-insensitive match. The input's own following space is kept, so two spaces result,
        /// which SQL ignores.
        /// </summary>
        private static string InserExists(string input, string pattern)
        {
            return Regex.Replace(input, pattern, $"{pattern} IF NOT EXISTS ", RegexOptions.IgnoreCase);
        }

        // ReSharper disable InconsistentNaming
        private enum MysqlServerErrorCodes
        {
            Unknown                 = 0,
            /// <summary>
            /// These are the server's error numbers for access denied and unknown database; they
            /// are the only two codes the constructor tells apart.
            /// </summary>
            ER_ACCESS_DENIED_ERROR  = 1045,
            ER_BAD_DB_ERROR         = 1049,
        }
        // ReSharper restore InconsistentNaming
    }
}
