/*
 * Runs statements, queries and file backups against a SQLite database file whose path is given at
 * construction. Each call opens its own connection from that path. When the path is null or empty,
 * UpdateTable does nothing and GetTable returns null. BackupDatabase copies the whole database
 * into a new .db file using SQLite's online backup.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Prinotix.DataBase
{
	public class SqlLiteConnector : ISQLConnector
	{
	    private string _dataBasePath;

        public SqlLiteConnector(string path)
        {
            UpdatePath(path);
        }

        private void UpdatePath(string path)
        {
            _dataBasePath = path;
        }

        public void UpdateTable(List<string> query)
        {
            if (query == null || query.Count == 0 || string.IsNullOrEmpty(_dataBasePath))
            {
                return;
            }

            // The using block disposes this connection even when a statement throws.
            using (var sqliteConnection = new SQLiteConnection("Data Source= " + _dataBasePath))
            {
                sqliteConnection.Open();

                // All non-empty statements run in one transaction and commit together; a statement
                // that throws leaves the transaction uncommitted, and disposing it rolls it back.
                using (var transaction = sqliteConnection.BeginTransaction())
                {
                    using (var command = sqliteConnection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        foreach (var text in query)
                        {
                            if (!string.IsNullOrEmpty(text))
                            {
                                command.CommandText = text;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                }

                sqliteConnection.Close();
            }
        }

        public void UpdateTable(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            UpdateTable(new List<string> { query });
        }

		public void BackupDatabase(string backUpDbFile)
		{
			// An existing backup file is left untouched: the method returns without copying.
			backUpDbFile += ".db";
			if(File.Exists(backUpDbFile))
			{
				return;
			}
			var sqliteConnectionString = $"Data Source={_dataBasePath};foreign keys=True";
			var backUpSqliteString = $"Data Source={backUpDbFile};foreign keys=True";
			var db = new SQLiteConnection(sqliteConnectionString);
			var backUpDb = new SQLiteConnection(backUpSqliteString);
			db.Open();
			backUpDb.Open();
			// Copies the source's main schema into the target's main schema; a page count of -1
			// copies all pages in one step.
			db.BackupDatabase(backUpDb, "main", "main", -1, null, -1);
            db.Close();
			backUpDb.Close();
		}

        /// <summary>
        /// Unlike the MySQL connector, an empty query returns null rather than a table; the adapter
        /// opens and closes its own connection from the string.
        /// </summary>
        public DataTable GetTable(string query)
        {
            if(string.IsNullOrEmpty(query))
            {
                return null;
            }

            if (string.IsNullOrEmpty(_dataBasePath))
            {
                return null;
            }

            var dataTable = new DataTable();
            string sqLiteDb = "Data Source= " + _dataBasePath;
            using (var adapter = new SQLiteDataAdapter(query, sqLiteDb))
            {
                adapter.Fill(dataTable);
            }
           
            return dataTable;
        }
    }
}
