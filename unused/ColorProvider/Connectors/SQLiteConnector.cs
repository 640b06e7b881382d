/*
 * Implements the connector for a SQLite database file given by path. The constructor resolves the
 * path to an absolute one and makes up to two connection attempts, creating the file when it is
 * missing. Each read and update then opens its own short-lived connection with foreign keys
 * enabled. Updates run all non-empty queries in one transaction and record the last inserted row
 * id, which GetLastInsertedRowId returns until the next update.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Prinotix.Manager.ColorProvider.Models.Enums;

namespace ColorProvider.Connectors
{
    public sealed class SQLiteConnector : SQLAbsConnector
    {
        private readonly string dbPath;

        /// <summary>
        /// Set only after a committed update; stays zero until then.
        /// </summary>
        private long lastInsertedId;

        public SQLiteConnector(string dbPath)
        {
            this.dbPath = Path.GetFullPath(dbPath);
            // On a missing file the first call only creates it and returns false, so the second
            // call is the one that opens and checks the new file; the exception is thrown only if
            // both calls fail.
            if (!TryConnectOrCreateDb())
            {
                if (!TryConnectOrCreateDb())
                {
                    throw new SQLiteException("Unable to create and establish connection to database.");
                }
            }
        }

        internal override void BackupDatabase(string backUpDbFile)
        {
            // The .db extension is always appended, so a name already ending in .db becomes
            // name.db.db; if that backup file already exists, no backup is taken.
            backUpDbFile = $"{backUpDbFile}.db";
            if (File.Exists(backUpDbFile))
            {
                return;
            }

            var dbCnnStr = $"Data Source={dbPath};foreign keys=True";
            var backupDbCnnStr = $"Data Source={backUpDbFile};foreign keys=True";

            var dbCnn = new SQLiteConnection(dbCnnStr);
            var backupCnn = new SQLiteConnection(backupDbCnnStr);

            dbCnn.Open();
            backupCnn.Open();

            // Copies the main database into the backup's main database; -1 as the page count
            // copies all pages in one step, and no progress callback is given.
            dbCnn.BackupDatabase(backupCnn, "main", "main", -1, null, -1);
            dbCnn.Close();
            backupCnn.Close();
        }

        public override bool IsTableExist(Table tableName)
        {
            // The enum value's text is passed as a parameter, so the table name must match exactly
            // as the enum prints it.
            var tableQuery = "SELECT name FROM sqlite_master WHERE type='table' AND name=@tableName;";
            var tableCheckDataTable = GetTable(tableQuery, GetDbParameter("@tableName", tableName.ToString()));
            var tableExist = tableCheckDataTable != null && tableCheckDataTable.Rows.Count > 0;
            tableCheckDataTable?.Dispose();
            return tableExist;
        }

        public override DataTable GetTable(string query, params DbParameter[] parameters)
        {
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }

            if (string.IsNullOrEmpty(dbPath))
            {
                return null;
            }

            var dataTable = new DataTable();
            var cnStrBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = dbPath,
                ForeignKeys = true
            };
            var fileConnString = cnStrBuilder.ConnectionString;
            using (var adapter = new SQLiteDataAdapter(query, fileConnString))
            {
                // Parameters are bound to the select command only when some are given.
                if (parameters.Length > 0)
                {
                    adapter.SelectCommand.Parameters.AddRange(parameters);
                }

                // Fill opens and closes the connection itself from the connection string, so no
                // explicit Open is needed.
                adapter.Fill(dataTable);
            }

            return dataTable;
        }

        public override void UpdateTable(List<string> queries)
        {
            if (queries == null || queries.Count == 0 || string.IsNullOrEmpty(dbPath))
            {
                return;
            }

            var cnStrBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = dbPath,
                ForeignKeys = true
            };
            using (var connection = new SQLiteConnection
            {
                ConnectionString = cnStrBuilder.ConnectionString
            })
            {
                connection.Open();
                // All statements share one transaction and are committed together; an exception
                // before Commit leaves the transaction uncommitted, and disposal then rolls it
                // back.
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        foreach (var query in queries)
                        {
                            // Null or empty entries are skipped instead of executed.
                            if (string.IsNullOrEmpty(query))
                                continue;

                            command.CommandText = query;
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                    // Read after commit on the same connection, since the value is per connection;
                    // it is zero if this batch inserted no rows.
                    lastInsertedId = connection.LastInsertRowId;
                }
            }
        }

        public override void UpdateTable(List<string> queries, params DbParameter[] dbParameters)
        {
            if (queries == null || queries.Count == 0 || string.IsNullOrEmpty(dbPath))
            {
                return;
            }

            var cnStrBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = dbPath,
                ForeignKeys = true
            };
            using (var connection = new SQLiteConnection
            {
                ConnectionString = cnStrBuilder.ConnectionString
            })
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        // The same parameter set is attached once and reused for every query in
                        // the batch, so each statement can reference any of them.
                        command.Parameters.AddRange(dbParameters);
                        foreach (var query in queries)
                        {
                            if (string.IsNullOrEmpty(query))
                                continue;

                            command.CommandText = query;
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                    lastInsertedId = connection.LastInsertRowId;
                }
            }
        }

        public override long GetLastInsertedRowId()
        {
            return lastInsertedId;
        }

        public override DbParameter GetDbParameter(string name, object value)
        {
            return new SQLiteParameter(name, value);
        }

        #region private functions

        /// <summary>
        /// Returns true only when an existing file opens. Creating a missing file returns false so
        /// that the constructor retries. FailIfMissing stops the open from creating a file
        /// silently.
        /// </summary>
        private bool TryConnectOrCreateDb()
        {
            try
            {
                if (!File.Exists(dbPath))
                {
                    SQLiteConnection.CreateFile(dbPath);
                }
                else
                {
                    var cnStrBuilder = new SQLiteConnectionStringBuilder
                    {
                        DataSource = dbPath,
                        ForeignKeys = true,
                        FailIfMissing = true
                    };
                    using (var connection = new SQLiteConnection(cnStrBuilder.ConnectionString))
                    {
                        connection.Open();
                        // Also records availability in the base property.
                        return (IsDatabaseAvalible = connection.State == ConnectionState.Open);
                    }
                }
            }
            catch (SQLiteException)
            {
                // An open failure creates the file only when it is missing; an existing database
                // is kept.
                if (!File.Exists(dbPath))
                {
                    SQLiteConnection.CreateFile(dbPath);
                }
            }

            return false;
        }

        #endregion
    }
}
