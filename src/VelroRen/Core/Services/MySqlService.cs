using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.MySql;
using VelroRen.Core.Types;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.TimeUtils;
using MySqlConnector;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;
using MySqlTable = VelroRen.Core.Entities.MySql.MySqlTable;

namespace VelroRen.Core.Services
{
    public sealed class MySqlService : DbService
    {
        public MySqlService(SQLAbsConnector dbConnector) : base(dbConnector)
        {
            // The cast is taken before the type check; mySqlConnector is only used after the check
            // below has thrown for any other connector type.
            var mySqlConnector = dbConnector as Connectors.MySqlConnector;
            if (!(dbConnector is Connectors.MySqlConnector))
            {
                throw new ArgumentException("dbConnector have to be of type MySqlConnector");
            }

            // The maintenance check runs before any schema work, so a restore or upgrade in
            // progress makes construction throw and no tables are touched. The 20 passed here is
            // handed to IsTableLocked unchanged.
            if (mySqlConnector.IsTableLocked(20))
            {
                throw new InvalidOperationException(
                    "The database is in maintenance mode (backup restore or upgrade in progress). " +
                    "Please wait a few minutes and start again.");
            }

            var missingTables = GetMissingTableNames();

            // GetMissingTableNames returns a Tables flag set; zero means every known table is
            // present and nothing is created.
            if (missingTables != 0)
            {
                // An old database returns before any table is created and before the version
                // update, so the constructor leaves it unchanged.
                if (IsOldDataBase()) return;

                // When the updater does not allow a full rebuild, only the missing tables are
                // created, and only for a database that already has a version above zero. When it
                // does allow one, the whole database is built instead.
                if (!Updater.AllowCreateOnMissingTables(missingTables, DbVersion))
                {
                    if (DbVersion > 0) CreateTables(missingTables);
                }
                else CreateDataBase();

            }

            // Runs on every start while DbVersion is below 350, even right after tables were
            // created just above; the update step has to cope with freshly created tables.
            if (DbVersion < PluginDbVersion) UpdateDataBase(false);
        }

        //Creation of tables
        /// <summary>
        /// Retreive the way the table is created.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override DbTable GetDbTable(Tables table)
        {
            // The catalogue: each table's columns are the ones its statements read and write. The
            // key column is rebuilt on every call, so no two tables share one column object.
            DbColumn idColumn = new DbColumn(Column.ID, ColumnType.BigInt, true, true, true);
            DbTable result = null;
            switch (table)
            {
                case Tables.directory:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.ListIndex, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.Category, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.DirectoryType, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.ParentId, ColumnType.BigInt),
                            new DbColumn(Column.DirectoryDataId, ColumnType.BigInt),
                            new DbColumn(Column.SearchIndex, ColumnType.Text, fulltext: true),
                            new DbColumn(Column.AiLevel, ColumnType.BigInt, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.DirectoryType),
                            new MySqlIndex(table, Column.ParentId),
                            new MySqlIndex(table, Column.DirectoryDataId),
                        },
                        // Deleting a directory removes its subtree, and with it the file and
                        // material rows under it; deleting its data row removes the directory.
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Directory_SubDirectories, Column.ParentId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new MySqlForeignKey(ForeignKeys.Directory_DirectoryData, Column.DirectoryDataId, Column.ID, Tables.directorydata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.directorydata:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.HashData, ColumnType.Text, defaultValue: "NULL"),
                        },
                        Indexes = new List<DbIndex> { new MySqlIndex(table, Column.Path, false, "(255)") }
                    };
                    break;
                case Tables.filedata:
                    // The file name is computed from Path and kept on disk.
                    string fileNameQuery = " GENERATED ALWAYS AS (" + DbConnector.GetFileNameQuery(Column.Path.ToString()) + ") STORED";
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.UserComment, ColumnType.Text, fulltext: true),
                            new DbColumn(Column.Rating, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.ColorLabel, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.HasClassification, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.ClipVersion, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.AIPreviewID, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.FileVersion, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.FileRenderer, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.FileModified, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.Category, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.FileName, ColumnType.Text, fulltext: true, virtualColumn: fileNameQuery),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.Path, false, "(255)"),
                            new MySqlIndex(table, Column.ColorLabel),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.FileData_AIPreviewID, Column.AIPreviewID, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.SET_NULL, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.file:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.ListIndex, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.ParentId, ColumnType.BigInt),
                            new DbColumn(Column.ImageId, ColumnType.BigInt),
                            new DbColumn(Column.ParentFileId, ColumnType.BigInt),
                            new DbColumn(Column.FileDataId, ColumnType.BigInt),
                            new DbColumn(Column.ParentMaterialId, ColumnType.BigInt),
                            new DbColumn(Column.Score, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.KeywordId, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.IsExcluded, ColumnType.BigInt, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.ParentId),
                            new MySqlIndex(table, Column.ParentFileId),
                            new MySqlIndex(table, Column.FileDataId),
                            new MySqlIndex(table, Column.ParentMaterialId),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Directory_Files, Column.ParentId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new MySqlForeignKey(ForeignKeys.Directory_Material_Files, Column.ParentMaterialId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new MySqlForeignKey(ForeignKeys.File_AttachedFiles, Column.ParentFileId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new MySqlForeignKey(ForeignKeys.File_FileData, Column.FileDataId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.material:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.ListIndex, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.ParentId, ColumnType.BigInt),
                            new DbColumn(Column.ImageId, ColumnType.BigInt),
                            new DbColumn(Column.ParentMaterialId, ColumnType.BigInt),
                            new DbColumn(Column.MaterialDataId, ColumnType.BigInt),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.ParentId),
                            new MySqlIndex(table, Column.MaterialDataId),
                            new MySqlIndex(table, Column.ParentMaterialId),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Directory_Files2, Column.ParentId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new MySqlForeignKey(ForeignKeys.Material_Data, Column.MaterialDataId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new MySqlForeignKey(ForeignKeys.Directory_Material_Files2, Column.ParentMaterialId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.materialdata:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Name, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.FullName, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.Class, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.Renderer, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.LinksArray, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.HashData, ColumnType.BigInt, unique: true),
                            new DbColumn(Column.UserComment, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.Rating, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.ColorLabel, ColumnType.BigInt, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex> { new MySqlIndex(table, Column.Renderer) }
                    };
                    break;
                case Tables.matrenderimage:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Renderer, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.Image, ColumnType.MediumBlob, defaultValue: "NULL"),
                            new DbColumn(Column.MaterialDataId, ColumnType.BigInt),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.Renderer),
                            new MySqlIndex(table, Column.MaterialDataId),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Material_Data2, Column.MaterialDataId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.changelog:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.ObjectName, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.ObjectId, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.State, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.ClientId, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.PropertyName, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.OriginalValue, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.CurrentValue, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                        }
                    };
                    break;
                case Tables.image:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.Body, ColumnType.MediumBlob, notNull: true),
                            new DbColumn(Column.FileSize, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.FormatDescription, ColumnType.Text),
                            new DbColumn(Column.Width, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Height, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.BitsRgbCount, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.BitsAlphaCount, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.AspectRatio, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Gamma, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.HasAlpha, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.FirstFrame, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.LastFrame, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                        }
                    };
                    break;
                case Tables.options:
                    // The row id is the option's number, given by the writer.
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.ID, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.DataName, ColumnType.Text, notNull: true),
                            new DbColumn(Column.Data, ColumnType.Text, notNull: true),
                            new DbColumn(Column.Updated, ColumnType.BigInt, notNull: true),
                        }
                    };
                    break;
                case Tables.directoriescache:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true, unique: true),
                            new DbColumn(Column.CacheState, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, defaultValue: "0"),
                        }
                    };
                    break;
                case Tables.customColors:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Color, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Name, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.Type, ColumnType.BigInt, defaultValue: "0"),
                        }
                    };
                    break;
                case Tables.keywords:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Keyword, ColumnType.LongVarChar, notNull: true, nocase: true, unique: true),
                        }
                    };
                    break;
                case Tables.imageColors:
                    // One row per colour of a file's palette, numbered by ColorIndex.
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.FileDataId, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.ColorIndex, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.L, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.A, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.B, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Percent, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.SqrLab, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.IsChromatic, ColumnType.BigInt, defaultValue: "0"),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.ImageColors_FileData, Column.FileDataId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.ai_directoriescache:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true, unique: true),
                            new DbColumn(Column.StateModels, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.StateTextures, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.UpdatedModels, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.UpdatedTextures, ColumnType.BigInt, defaultValue: "0"),
                        }
                    };
                    break;
                case Tables.filedata_embedding:
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.FileDataId, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.Embedding, ColumnType.MediumBlob, notNull: true),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.FileData_Embedding_FileData, Column.FileDataId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.smartcategory:
                    // One search query per smart category directory.
                    result = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.DirectoryId, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.SearchQuery, ColumnType.Text, defaultValue: "NULL"),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.SmartCategory_Directory, Column.DirectoryId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
            }
            return result;
        }


        [SuppressMessage("ReSharper", "SwitchStatementMissingSomeEnumCasesNoDefault")]
        protected override string ConcatString(string escapedPath, int pathLength,
            Column columnName = Column.Path) =>
            string.Format("CONCAT(\"{0}\", SUBSTR({1},{2}))", escapedPath, columnName, pathLength);

        /// <summary>
        /// Concat two data.
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        protected override string Concat(string data1, string data2, string separator = ",") =>
            string.IsNullOrWhiteSpace(data2) ? "CONCAT(" + data1 + ",'" + separator + "')" :
            "CONCAT(" + data1 + ",'" + separator + "'," + data2 + ")";

        public override List<string> GetColumnNames(string table)
        {
            var columnNames = new List<string>();

            if (string.IsNullOrWhiteSpace(table)) return columnNames;

            // Backticks in the name are doubled so the name stays one quoted identifier. A blank
            // name returns an empty list before any query runs.
            using (var databaseTable = DbConnector.GetTable("SHOW COLUMNS FROM `" + table.Replace("`", "``") + "`;"))
            {
                // Get all the column names for a table
                foreach (DataRow row in databaseTable.Rows)
                    columnNames.Add(row.Field<string>("Field"));

                return columnNames;
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public override void CreateTables(Tables tables)
        {
            Prinotix.Proxy.Logging.Instance.Info(
                $"{nameof(CreateTables)}: creating tables [{tables}] (CREATE TABLE IF NOT EXISTS).");
            var query = GetCreatingQuery(tables);
            if (!string.IsNullOrWhiteSpace(query))
            {
                var par = new List<DbParameter>
                {
                    DbConnector.GetDbParameter("@SLASH_PARAM", @"\")
                };

                // Foreign key checks are off while creating: the tables come in the enum's order,
                // and directory refers to directorydata, which follows it.
                ((Connectors.MySqlConnector) DbConnector).ExecuteNonQuery(query, par, false);

                // The SQL mode is applied only after tables were actually created; when the query
                // is empty neither statement runs.
                query = MY_SQL_SET_MODE;
                DbConnector.UpdateTable(query);
            }

            // The server limits are checked even when no table was created. foreignKeys: true passes to
            // UpdateTable; these SET GLOBAL statements change the server for every client, not
            // just this connection.
            if (GeMaxConnections() < 100)
            {
                DbConnector.UpdateTable("SET GLOBAL max_connections = 200;", foreignKeys: true);
            }

            if (GeWaitTimeout() < 150)
            {
                //Normally, all transactions should take less than 500ms. A default value of 150s would be a good start.
                DbConnector.UpdateTable("SET GLOBAL innodb_lock_wait_timeout = 150;", foreignKeys: true);
            }
        }

        public override string GetCreatingQuery(Tables tables)
        {
            // None yields an empty query, so CreateTables runs no creation statement for it.
            if (tables == Tables.None) return string.Empty;

            var types = Enum.GetValues(typeof(Tables)).Cast<Tables>();
            var query = string.Empty;

            // Walks every single enum value and skips None and All, so a combined flag value
            // creates each included table once, in the enum's order. Foreign keys only work if
            // referenced tables come earlier in that order or already exist.
            foreach (var tbl in types)
                switch (tbl)
                {
                    case Tables.None:
                    case Tables.All:
                        break;
                    default:
                        DbTable dbTable = null;

                        if (tables.HasFlag(tbl))
                            dbTable = GetDbTable(tbl);

                        query += dbTable?.GetCreationQuery();
                        break;
                }

            return query;
        }

        /// <summary>
        /// Returns all tables of a database.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDataTables()
        {
            var tablesName = new List<string>();
            using (var table = DbConnector.GetTable("SHOW TABLES"))
                foreach (DataRow dtRow in table.Rows)
                    if (dtRow != null && dtRow.ItemArray.Length >= 1)
                    {
                        var tableName = dtRow.ItemArray[0]?.ToString();
                        // AddUnique keeps a name that appears twice only once. Null or blank names
                        // are skipped.
                        if (!string.IsNullOrWhiteSpace(tableName)) tablesName.AddUnique(tableName);
                    }

            return tablesName;
        }

        /// <summary>
        /// Drops tables.
        /// </summary>
        /// <param name="tables"></param>
        public override void DropTables(Tables tables)
        {
            if (tables == Tables.All)
            {
                Prinotix.Proxy.Logging.Instance.Warn($"{nameof(DropTables)}(All): dropping ALL data tables. " +
                                                    $"Call stack:\n{new System.Diagnostics.StackTrace(1, true)}");
            }
            else
            {
                Prinotix.Proxy.Logging.Instance.Info($"{nameof(DropTables)}: dropping [{tables}].");
            }

            // Called before the drop list is built and before any table is dropped.
            OnBeforeUpdateDataBase();
            var tablesToDrop = new List<string>();

            if (tables == Tables.All)
            {
                // For All, the server's actual table list is dropped rather than the enum's, which
                // includes tables this class does not define. The maintenance lock table is always
                // kept, so the lock check in the constructor still works afterwards.
                tablesToDrop = GetDataTables();
                tablesToDrop.RemoveAll(t => string.Equals(t, "db_maintenance_lock", StringComparison.OrdinalIgnoreCase));
            }
            else
                foreach (var tbl in Enum.GetValues(typeof(Tables)).Cast<Tables>())
                    switch (tbl)
                    {
                        case Tables.None:
                        case Tables.All:
                            break;
                        default:
                            // A table is dropped only when all of its bits are present in the
                            // requested flags. Table names are the enum member names.
                            if ((tables & tbl) == tbl && !tablesToDrop.Contains(tbl.ToString()))
                                tablesToDrop.Add(tbl.ToString());

                            break;
                    }

            DbConnector.DropTables(tablesToDrop);
        }

        /// <summary>
        /// Updates an option in the database.
        /// </summary>
        public override bool UpdateOption(string data, OptionId option)
        {
            // Blank data returns false and nothing is written, so an option cannot be cleared
            // through this method.
            if (string.IsNullOrWhiteSpace(data)) return false;

            var currentTimestamp = UnixTime.GetNowUnixTimestamp();
            var dbParams = new DbParameter[]
            {
                new MySqlParameter($"@{Column.OptionValue}", data)
            };

            // The row key is the option's integer value and the option value is passed as a
            // parameter. On a duplicate key, DataName is set to the option's name, Data to the
            // parameter, and Updated receives the current Unix time.
            var qry = string.Format("INSERT INTO {0} (`{1}`, `{2}`, `{3}`, `{4}`) ",
                Tables.options, Column.ID, Column.DataName, Column.Data, Column.Updated) +
                      string.Format("VALUES({0}, '{1}', @{2} ,{3}) ON DUPLICATE KEY UPDATE `{4}`='{5}', `{6}`= @{7}, {8}={9};",
                          (int) option, option,
                          Column.OptionValue, currentTimestamp, Column.DataName, option, Column.Data,
                          Column.OptionValue,
                          Column.Updated, currentTimestamp);
            DbConnector.UpdateTable(qry, dbParams, foreignKeys: true);
            return true;
        }

        public override string GetDbVersion()
        {

            using (var databaseTable = DbConnector.GetTable("SELECT version();"))
                return databaseTable.Rows.Count > 0 ? databaseTable.Rows[0].Field<string>(0) : string.Empty;
        }

        public override long GeMaxConnections() =>
            GetVariablesValue("SHOW VARIABLES LIKE 'max_connections';");

        public override long GeWaitTimeout() =>
            GetVariablesValue("SHOW VARIABLES LIKE 'innodb_lock_wait_timeout';");

        private long GetVariablesValue(string maxConnectionsQuery)
        {
            using (var table = DbConnector.GetTable(maxConnectionsQuery))
            {
                // A missing or empty result reads as 1, so the callers' thresholds (fewer than 100
                // connections, under 150 seconds) treat an unreadable variable as too low and set
                // it.
                if (table == null || table.Rows.Count == 0) return 1;

                // Reads the first row's "Value" column as text and parses it as a whole number; a
                // non-numeric value throws FormatException.
                return long.Parse(table.Rows[0].Field<string>("Value"));
            }
        }
    }
}
