/*
 * Stores and reads the color provider's data in one SQLite file whose full path is fixed when the
 * object is constructed. GetTable and both UpdateTable overloads each open a fresh connection with
 * foreign keys on. GetTable fills a DataTable through an adapter. UpdateTable runs a batch of
 * statements in one transaction and records the last inserted row id for GetLastInsertedRowId.
 * Schema helpers build CREATE, ALTER and INSERT OR REPLACE text from the Tables and Column enum
 * names. ImportDefaultIcons merges fonts and icons from a second SQLite file into this one.
 */
using ColorProvider.Models.Enums;
using Prinotix.Manager.ColorProvider.Models.Enums;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.SQLite;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Tables = Prinotix.Manager.ColorProvider.Models.Enums.Tables;
using Column = ColorProvider.Models.Enums.Column;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;
using SQLiteIndex = VelroRen.Core.Entities.SQLite.SQLiteIndex;

namespace Prinotix.Manager.ColorProvider.Connectors;

public sealed class SQLiteConnector : SQLAbsConnector
{
    private readonly string databasePath;
    private long lastInsertedId = 0;

    public SQLiteConnector(string dbPath) : base()
    {
        // GetFullPath resolves a relative path against the current directory at construction time,
        // so later changes of directory do not move the database.
        databasePath = Path.GetFullPath(dbPath);

        // Create new database file if not exists because this library does not supports this.
        if (!TryConnectOrCreateDb())
        {
            // IF not successfull create/connect to a file.
            if (!TryConnectOrCreateDb())
            {
                throw new SQLiteException("Unable to create and establish connection to database.");
            }
        }
    }

    protected internal override string GetInsertOrUpdate(Tables table, params Column[] columns)
    {
        string columnNames = string.Join(", ", columns.Select(col => col.ToString()));
        string parameterNames = string.Join(", ", columns.Select(col => $"@{col}"));

        // OR REPLACE makes SQLite delete a row that clashes on a unique or primary key and insert
        // the new one, so the same text serves as both insert and update.
        return $"INSERT OR REPLACE INTO {table} ({columnNames}) " +
                 $"VALUES({parameterNames})";
    }

    public override bool IsTableExist(Tables tableName)
    {
        LastError = null;
        // The table name is the enum name. GetTable returns null on a blank query or path, which
        // is then read as "table missing".
        DataTable? tableCount = GetTable(
        "SELECT name FROM sqlite_master WHERE type='table' " +
        $"AND name='{tableName}';");

        bool result = tableCount != null && tableCount.Rows.Count > 0;
        tableCount?.Dispose();
        return result;
    }

    public override bool IsColumnExist(Tables tableName, Column column)
    {
        LastError = null;
        string query = $"SELECT 1 FROM pragma_table_info('{tableName}') WHERE name LIKE '{column}';";
        using DataTable? tableColumnCount = GetTable(
        query
        );
        return tableColumnCount != null && tableColumnCount.Rows.Count > 0;
    }

    public override void AddNewColumn(Tables targetTable, DbColumn newColumn, bool index = false)
    {
        LastError = null;
        using DataTable dt = GetTable($"SELECT * FROM `{targetTable}` where 1 = 2;");
        // The WHERE 1 = 2 select above returns no rows but still fills the DataTable's column
        // schema. That schema is what this check reads, so an existing column is left untouched.
        if (!dt.Columns.Contains(newColumn.ColumnName))
        {
            string query = $"ALTER TABLE {targetTable} ADD COLUMN {newColumn.ColumnName} ";

            // The portable column type is mapped to SQLite's type name, and the pieces are
            // appended as "name type [NOT NULL] [DEFAULT x];".
            query += SQLiteDataConstants.GetCorespondentType(newColumn.ColDataType);

            query += newColumn.NotNull ? " NOT NULL " : "";

            // Default must be column default.
            if (!string.IsNullOrWhiteSpace(newColumn.DefaultValue))
            {
                // The default is pasted in as written, so a text default must carry its own
                // quotes. SQLite refuses to add a NOT NULL column to a table unless it has a
                // non-null default.
                query += " DEFAULT " + newColumn.DefaultValue + " ";
            }

            query += ";";

            if (index)
            {
                Random rnd = new();
                string Unique = newColumn.Unique ? " UNIQUE " : string.Empty;
                // The index name is the column name plus a random number from 0 to 99999, for
                // example "Foo4821". The CREATE INDEX runs in the same string as the ALTER TABLE,
                // so the column exists before it is indexed.
                query += " CREATE " + Unique + " INDEX IF NOT EXISTS  " + newColumn.ColumnName + rnd.Next(0, 100000).ToString() +
                " " + $" ON {targetTable} ({newColumn.ColumnName});";
            }

            // The ALTER TABLE and the optional CREATE INDEX are sent together as one string.
            UpdateTable(query);
        }
    }
    /// <summary>
    /// Returns null on a blank query or when no path is set. Otherwise it returns a new DataTable
    /// the caller owns and should dispose.
    /// </summary>
    public override DataTable? GetTable(string query, params DbParameter[] parameters)
    {
        LastError = null;
        if (string.IsNullOrWhiteSpace(query))
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(databasePath))
        {
            return null;
        }

        DataTable dt = new();
        // foreign_keys is a per-connection setting in SQLite, so it is set in the connection
        // string every time a connection is opened.
        string connectionString = new SQLiteConnectionStringBuilder
        {
            DataSource = databasePath,
            ForeignKeys = true
        }.ConnectionString;

        using SQLiteDataAdapter adapterInstance = new(query, connectionString);

        if (parameters.Length > 0)
        {
            // Parameters are bound only to the select command, so the query text must refer to
            // them by their names.
            adapterInstance.SelectCommand.Parameters.AddRange(parameters);
        }

        // Fill opens and closes the connection itself. A query with no matching rows still yields
        // a table with its columns and zero rows.
        adapterInstance.Fill(dt);
        return dt;
    }

    /// <summary>
    /// Returns false without touching the database on a null or empty list or a missing path.
    /// Otherwise it returns true once every statement has committed.
    /// </summary>
    public override bool UpdateTable(List<string> queries)
    {
        LastError = null;
        if (queries == null || queries.Count == 0 || string.IsNullOrWhiteSpace(databasePath))
        {
            return false;
        }

        using (SQLiteConnection sqliteDB = new()
        {
            ConnectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = databasePath,
                ForeignKeys = true
            }.ConnectionString
        })
        {
            // All statements share one connection and one transaction. If any statement throws,
            // the transaction is disposed without Commit, nothing in the batch is kept, and the
            // exception reaches the caller.
            sqliteDB.Open();
            using SQLiteTransaction transaction = sqliteDB.BeginTransaction();

            using (SQLiteCommand command = sqliteDB.CreateCommand())
            {
                command.Transaction = transaction;

                foreach (string query in queries)
                {
                    // Blank entries are skipped, so a list built with optional statements can hold
                    // empty strings.
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        command.CommandText = query;
                        _ = command.ExecuteNonQuery();
                    }
                }
            }//distroy command

            transaction.Commit();
            // This is read after the commit on the same connection. SQLite reports the rowid of
            // that connection's most recent successful INSERT, or 0 if the batch inserted nothing.
            lastInsertedId = sqliteDB.LastInsertRowId;
        }//dispose all

        return true;
    }

    public override bool UpdateTable(List<string> queries, params DbParameter[] dbParameters)
    {
        LastError = null;
        if (queries == null || queries.Count == 0 || string.IsNullOrWhiteSpace(databasePath))
        {
            return false;
        }

        using (SQLiteConnection sqliteDB = new()
        {
            ConnectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = databasePath,
                ForeignKeys = true
            }.ConnectionString
        })
        {
            sqliteDB.Open();
            using SQLiteTransaction transaction = sqliteDB.BeginTransaction();

            using (SQLiteCommand command = sqliteDB.CreateCommand())
            {
                command.Transaction = transaction;
                // One parameter set is attached once and stays on the command while its text
                // changes. Every query in the list can use any of these parameters by name.
                command.Parameters.AddRange(dbParameters);
                foreach (string query in queries)
                {
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        command.CommandText = query;
                        _ = command.ExecuteNonQuery();
                    }
                }
            }//distroy command

            transaction.Commit();
            lastInsertedId = sqliteDB.LastInsertRowId;
        }//dispose all

        return true;
    }

    /// <summary>
    /// Returns the value stored by the most recent UpdateTable call. GetTable does not change it.
    /// </summary>
    public override long GetLastInsertedRowId()
    {
        return lastInsertedId;
    }

    public override DbParameter GetDbParameter(string name, object value)
    {
        return new SQLiteParameter(name, value);
    }

    /// <summary>
    /// Returns true only when an existing file was opened. A newly created file and a failed open
    /// both return false, which is why the constructor calls this twice.
    /// </summary>
    private bool TryConnectOrCreateDb()
    {
        try
        {
            if (!File.Exists(databasePath))
            {
                // CreateFile writes an empty database file. Control then falls through to the
                // final return false, and the next call opens the file.
                SQLiteConnection.CreateFile(databasePath);
            }
            else
            {
                SQLiteConnectionStringBuilder strBuilder = new()
                {
                    DataSource = databasePath,
                    ForeignKeys = true,
                    FailIfMissing = true
                };
                using (SQLiteConnection conn = new(strBuilder.ConnectionString))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        string queries = "PRAGMA encoding = \"UTF-8\";" +
                                         "PRAGMA foreign_keys = 1;";
                        UpdateTable(queries);
                    }

                    return IsDatabaseAvalible = conn.State == ConnectionState.Open;
                }
            }
        }
        catch (SQLiteException)
        {
            // On an open failure the file is created only if it is still missing, and the
            // constructor then retries.
            if (!File.Exists(databasePath))
            {
                SQLiteConnection.CreateFile(databasePath);
            }
            return false;
        }

        // Reached only after a missing file was created in the try block.
        return false;
    }

    /// <summary>
    /// The result is the CREATE text of every selected table, concatenated in enum order. For
    /// example, NodeColorData | Options gives the NodeColorData text followed by the Options text.
    /// Tables.None gives an empty string.
    /// </summary>
    public override string GetCreatingQuery(Tables tables)
    {
        if (tables == Tables.None)
        {
            return string.Empty;
        }

        // Enum.GetValues returns None, NodeColorData, NodeIconData, NodeIconFonts, Options and
        // All, ordered by value (0, 2, 4, 8, 16, 30). The All and None entries are skipped below,
        // since they are not single tables.
        Array tableList = Enum.GetValues(typeof(Tables));
        string creationQueries = string.Empty;

        // A single ID column object is shared by the NodeIconData, NodeIconFonts and Options
        // definitions.
        DbColumn idColumn =
            new(Column.ID, ColumnType.Integer, true, true, true, string.Empty, false, true, false);

        foreach (Tables item in tableList)
        {
            if (item == Tables.All)
            {
                continue;
            }

            if (item == Tables.None)
            {
                continue;
            }

            DbTable? createTable = null;
            // Tables not included in the requested flags leave createTable null, so they add
            // nothing to the result.
            if (tables.HasFlag(item))
            {
                switch (item)
                {
                    case Tables.NodeColorData:
                        {
                            SQLiteTable ret = new()
                            {
                                Name = item,
                                DbColumns = new DbColumnList()
                                {
                                    new DbColumn(Column.DbIndex, ColumnType.Integer, true, false, true, string.Empty, false, false, false),
                                    new DbColumn(Column.Path, ColumnType.Text, true, false, true, string.Empty, true, false, false),
                                    new DbColumn(Column.ColorIndex, ColumnType.Integer, false, false, true, "0", false, false, false),
                                    new DbColumn(Column.IsOverrideColor, ColumnType.Boolean, false, false, true, "0", false, false, false),
                                    new DbColumn(Column.AreFilesInSubDirs, ColumnType.Boolean, false, false, true, "0", false, false, false),
                                    new DbColumn(Column.ImageKey, ColumnType.Integer, false, false, true, "-1", false, false, false),
                                    new DbColumn(Column.TreeType, ColumnType.Integer, false, false, true, string.Empty, false, false, false)
                                },
                                Indexes = new List<DbIndex>()
                                {
                                    new SQLiteIndex(item, Column.Path, false)
                                }
                            };

                            createTable = ret;
                            break;
                        }
                    case Tables.NodeIconData:
                        {
                            SQLiteTable ret = new()
                            {
                                Name = item,
                                DbColumns = new DbColumnList()
                                {
                                    idColumn,
                                    new DbColumn(Column.data_svg, ColumnType.Blob, false, false, false, string.Empty, true, false, true),
                                    new DbColumn(Column.data_char, ColumnType.Binary, false, false, true, "0", false, false, false),
                                    new DbColumn(Column.font_id, ColumnType.Integer, false, false, true, string.Empty, false, false, false),
                                    new DbColumn(Column.Name, ColumnType.String, false, false, false, "NULL", true, false, false),
                                    new DbColumn(Column.data_svg_hash, ColumnType.String, false, false, false, string.Empty, false, true, false),
                                    new DbColumn(Column.embedding, ColumnType.Vector, false, false, false, string.Empty, false, false, false)
                                },
                                Indexes = new List<DbIndex>()
                                {
                                    new SQLiteIndex(item, Column.font_id, false)
                                }
                            };

                            createTable = ret;
                            break;
                        }
                    case Tables.NodeIconFonts:
                        {
                            SQLiteTable ret = new()
                            {
                                Name = item,
                                DbColumns = new DbColumnList()
                                {
                                    idColumn,
                                    new DbColumn(Column.Name, ColumnType.String, false, false, false, string.Empty, true, false, false),
                                    new DbColumn(Column.font_data, ColumnType.LongBlob, false, false, false, string.Empty, false, false, false),
                                    new DbColumn(Column.font_data_hash, ColumnType.String, false, false, false, string.Empty, false, false, false),
                                    new DbColumn(Column.source, ColumnType.String, false, false, false, string.Empty, true, false, false)
                                },
                                Indexes = new List<DbIndex>()
                                {
                                    new SQLiteIndex(item, Column.Name, true)
                                }
                            };

                            createTable = ret;
                            break;
                        }
                    case Tables.Options:
                        // Options has the highest single flag, so this branch runs after both icon
                        // tables have already built their CREATE text with the shared idColumn.
                        // Changing its default and turning off AutoIncrement here only affects the
                        // Options table.
                        idColumn.DefaultValue = "0";
                        idColumn.AutoIncrement = false;
                        SQLiteTable OptionsRet = new()
                        {
                            Name = item,
                            DbColumns = new DbColumnList()
                            {
                                idColumn,
                                new DbColumn(Column.DataName, ColumnType.Text, false, false, true, string.Empty, false, false, false),
                                new DbColumn(Column.Data, ColumnType.Text, false, false, true, string.Empty, false, false, false),
                                new DbColumn(Column.Updated, ColumnType.Integer, false, false, true, string.Empty, false, false, false)
                            }
                        };
                        createTable = OptionsRet;
                        break;
                    default:
                        break;
                }

            }

            // Each table's text is generated straight away in its own iteration. Later changes to
            // shared column objects therefore cannot alter text that has already been produced.
            creationQueries = $"{creationQueries}{createTable?.GetCreationQuery()}";
        }

        return creationQueries;
    }

    /// <summary>
    /// Does nothing when the given file does not exist. Otherwise it merges that file's fonts and
    /// icons into this database.
    /// </summary>
    public override void ImportDefaultIcons(string defaulticonsDb)
    {
        // Merges by font Name. Source fonts whose Name already exists in the target are skipped
        // together with all their icons. New fonts get fresh target IDs, and their icons are
        // copied with font_id rewritten to those IDs.
        void MergeNodeIcons(string targetPath, string sourcePath)
        {
            // Open with safer pragmas for cross-process concurrency
            SQLiteConnectionStringBuilder connectionString = new()
            {
                DataSource = targetPath,
                ForeignKeys = false,
                JournalMode = SQLiteJournalModeEnum.Wal, SyncMode = SynchronizationModes.Normal,
            };

            using SQLiteConnection conn = new(connectionString.ConnectionString);
            // WAL journal mode is stored in the database file, so later connections to it also use
            // WAL. Foreign keys are off for this connection only.
            conn.Open();

            // ATTACH source DB (temp connection param)
            using (SQLiteCommand cmdAttach = new("ATTACH DATABASE @path AS tempDatabase", conn))
            {
                // The source path is bound as a parameter, so any characters in it reach ATTACH
                // unchanged.
                cmdAttach.Parameters.AddWithValue("@path", sourcePath);
                cmdAttach.ExecuteNonQuery();
            }

            // Remember the fonts already present in the target
            using (SQLiteCommand cmdTmp = new("CREATE TEMP TABLE IF NOT EXISTS existing_fonts (ID INTEGER PRIMARY KEY, Name TEXT);", conn))
            {
                cmdTmp.ExecuteNonQuery();
            }
            // The temp table is cleared before each use, so IDs from an earlier run on this
            // connection cannot mark a font as pre-existing.
            using (SQLiteCommand cmdDel = new("DELETE FROM existing_fonts;", conn))
            {
                cmdDel.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdInsertExisting = new("INSERT INTO existing_fonts(ID, Name) SELECT ID, Name FROM NodeIconFonts;", conn))
            {
                // This snapshot is taken before any source font is copied. It is how the icon step
                // later tells old fonts from new ones.
                cmdInsertExisting.ExecuteNonQuery();
            }

            //Ensure target NodeIconFonts has unique index on Name to support OR IGNORE
            using (SQLiteCommand cmdEnsureIdx = new("CREATE UNIQUE INDEX IF NOT EXISTS NodeIconFonts_Name ON NodeIconFonts(Name);", conn))
            {
                // The unique index makes the INSERT OR IGNORE below skip any source font whose
                // Name is already in the target.
                cmdEnsureIdx.ExecuteNonQuery();
            }

            // Copy the source fonts that the target does not have yet
            using (SQLiteCommand cmdMigrate = new(
            @"
                                                INSERT OR IGNORE INTO NodeIconFonts (Name, font_data, font_data_hash, source)
                                                SELECT Name, font_data, font_data_hash, source
                                                FROM tempDatabase.NodeIconFonts;", conn))
            {
                // ID is left out of the column list, so inserted fonts get new target IDs and
                // cannot collide with source IDs.
                cmdMigrate.ExecuteNonQuery();
            }

            // Map source font ids to target ids by Name
            using (SQLiteCommand cmdTmp2 = new("CREATE TEMP TABLE IF NOT EXISTS font_map (old_id INTEGER PRIMARY KEY, new_id INTEGER NOT NULL);", conn))
            {
                cmdTmp2.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdDelMap = new("DELETE FROM font_map;", conn))
            {
                cmdDelMap.ExecuteNonQuery();
            }
            using (SQLiteCommand cmdInsMap = new(
            @"
                                            INSERT INTO font_map(old_id, new_id)
                                            SELECT s.ID, m.ID
                                            FROM tempDatabase.NodeIconFonts s
                                            JOIN NodeIconFonts m ON m.Name = s.Name;", conn))
            {
                // Maps every source font ID to the target ID that has the same Name, whether that
                // font was just inserted or already existed.
                cmdInsMap.ExecuteNonQuery();
            }

            // Insert icons only if source font was actually inserted (not preexisting)
            using (SQLiteCommand cmdIcons = new(
            @"
                                                            INSERT INTO NodeIconData (data_svg, data_char, font_id, Name, data_svg_hash)
                                                            SELECT d.data_svg, d.data_char, fm.new_id, d.Name, d.data_svg_hash
                                                            FROM tempDatabase.NodeIconData d
                                                            JOIN font_map fm ON fm.old_id = d.font_id
                                                            LEFT JOIN existing_fonts ef ON ef.ID = fm.new_id
                                                            WHERE ef.ID IS NULL;", conn))
            {
                // The LEFT JOIN with IS NULL keeps only icons whose mapped font was not in the
                // snapshot, so a second import adds no duplicate icons. For example, with target
                // font A (ID 1) and source fonts A (1) and B (2), only B's icons are copied, using
                // B's new target ID. The embedding column is not copied.
                cmdIcons.ExecuteNonQuery();
            }

            using SQLiteCommand cmdDetach = new("DETACH DATABASE tempDatabase", conn);
            // If an earlier step throws, disposing the connection also ends the attachment,
            // because ATTACH lasts only as long as the connection.
            cmdDetach.ExecuteNonQuery();
        }

        if (File.Exists(defaulticonsDb))
        {
            MergeNodeIcons(databasePath, defaulticonsDb);
        }
    }
}
