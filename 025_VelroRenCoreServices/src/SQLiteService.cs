using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Prinotix.Classes.Extensions;
using VelroRen.Core.Classes;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.SQLite;
using VelroRen.Core.Types;
using System.Data.SQLite;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// SQLite implementation of the schema service. Building it waits for maintenance, creates
    /// missing tables and updates old schemas before any other member is used.
    /// </summary>
    public sealed class SQLiteService : DbService
    {
        public SQLiteService(SQLAbsConnector dbConnector) :
            base(dbConnector)
        {
            var concreteDbConnector = dbConnector as SQLiteConnector;
            if (!(dbConnector is SQLiteConnector))
            {
                throw new ArgumentException("dbConnector have to be of type " + nameof(SQLiteConnector));
            }

            // Construction stops here with an exception if the maintenance lock is not released,
            // so no schema check, creation or update runs while a background update holds the
            // database.
            if (!concreteDbConnector.WaitForMaintenanceUnlock(15, 20))
            {
                throw new DatabaseMaintenanceLockException(
                    "The database is being updated in the background. Please wait a few minutes and reopen Project Manager."
                );
            }

            // The missing-table flags decide everything that follows. None and ReservedBigTable1
            // both mean there is nothing to create.
            VelroRen.Core.Types.Tables missingTables = GetMissingTableNames();

            switch (missingTables)
            {
                case VelroRen.Core.Types.Tables.None:
                    break;
                case VelroRen.Core.Types.Tables.ReservedBigTable1:
                    break;
                default:
                    // An old database is left untouched. The early return also skips the version
                    // update below, so such a file keeps its existing schema and version.
                    if (IsOldDataBase())
                    {
                        // Old database with no history and dont allow to create tables
                        return;
                    }
                    // The updater decides whether a gap in the schema means the whole database
                    // should be rebuilt. Otherwise only the missing tables are added, and only
                    // when a version is already recorded. With DbVersion at 0 and creation not
                    // allowed, nothing is created.
                    if (Updater.AllowCreateOnMissingTables(missingTables, DbVersion))
                    {
                        CreateDataBase();
                    }
                    else if (DbVersion > 0)
                    {
                        CreateTables(missingTables);
                    }
                    break;
            }

            // This runs after any creation above, so a freshly created or patched database is
            // still brought up to version 350.
            if (DbVersion < 350)
            {
                UpdateDataBase();
            }
        }

        public override DbTable GetDbTable(Tables table)
        {
            // These column objects are built again on every call, and the same instances are
            // shared by several tables built in one call. Changing one of them inside a case also
            // changes it for any other table that uses it in that call.
            DbColumn idColumn = new DbColumn(Column.ID, ColumnType.Int, isPrimary: true, isUnique: true, isRequired: true, isAutoIncrement: true);
            DbColumn nameColumn = new DbColumn(Column.Name, ColumnType.Int);
            DbColumn innerPathColumn = new DbColumn(Column.InnerPath, ColumnType.Int);
            DbColumn penultimateInnerPathColumn = new DbColumn(Column.PenultimateInnerPath, ColumnType.Int);
            DbColumn timestampColumn = new DbColumn(Column.Timestamp, ColumnType.Int);
            DbTable result = null;
            switch (table)
            {
                case Tables.DataString:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.Text, false, false, true, "", true, false, true),
                            new DbColumn(Column.Type, ColumnType.String, defaultValue: "NULL"),
                            new DbColumn(Column.UsageCount, ColumnType.Int, defaultValue: "0")
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.Path)
                        }
                    };
                    break;
                case Tables.DataBoolean:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Value, ColumnType.Int, defaultValue: "0"),
                            new DbColumn(Column.Serial, ColumnType.String, defaultValue: ""),
                            new DbColumn(Column.IsSoftDeleted, ColumnType.Int, isRequired: true, defaultValue: "0")
                        }
                    };
                    break;
                case Tables.DataInteger:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.Text, false, false, true, "", true, true, true),
                            new DbColumn(Column.Updated, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.DataType, ColumnType.Int, isRequired: true),
                        },
                        Indexes = new List<DbIndex>()
                    };
                    break;
                case Tables.DataStatistics:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.Text, false, false, true, "", true, true),
                            new DbColumn(Column.MinSize, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.MaxSize, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.FileCount, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.FolderCount, ColumnType.Int, isRequired: true, defaultValue: "0")
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.FileCount),
                            new SQLiteIndex(table, Column.FolderCount)
                        }
                    };
                    break;
                case Tables.Names:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Count, ColumnType.Int, defaultValue: "0"),
                            new DbColumn(Column.IsSoftDeleted, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Size, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Depth, ColumnType.Int, isRequired: true),
                            nameColumn,
                            new DbColumn(Column.Status, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.DataId, ColumnType.Int),
                            new DbColumn(Column.Alias, ColumnType.ShortString, false, false, false, "", true)
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.Depth),
                            new SQLiteIndex(table, Column.DataId),
                            new SQLiteIndex(table, new Enum[] { Column.Name, Column.DataId })
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Names_Names_Name, Column.Name, Column.ID, Tables.Names) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                            new SQLiteForeignKey(ForeignKeys.Names_Data_String, Column.DataId, Column.ID, Tables.DataString) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade }
                        }
                    };
                    break;
                case Tables.Files:
                    // The file name column is computed by SQLite from Path. STORED means the value
                    // is computed on every insert or update and kept on disk, so Path must be
                    // written for FileName to be filled.
                    string generatedAlwaysQuery = " GENERATED ALWAYS AS (" + DbConnector.GetFileNameQuery("Path") + ") STORED";
                    // The expression becomes part of the table definition rather than a bound
                    // statement, so the placeholder is replaced with a quoted backslash literal.
                    // If the text from GetFileNameQuery no longer uses this placeholder, the
                    // replacement does nothing.
                    generatedAlwaysQuery = generatedAlwaysQuery.Replace("@SLASH_PARAM", "'\\'");

                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.Text, false, false, true, "", true, false, true),
                            new DbColumn(Column.ShortName, ColumnType.ShortString, false, false, false, "", true, false, true),
                            new DbColumn(Column.Extension, ColumnType.Int, defaultValue: "NULL"),
                            new DbColumn(Column.Value, ColumnType.Int, defaultValue: "0"),
                            new DbColumn(Column.Priority, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.Attributes, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.ReferenceFileId, ColumnType.Int, defaultValue: "NULL"),
                            new DbColumn(Column.IsSoftDeleted, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.BackupStatus, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.EditStatus, ColumnType.String, defaultValue: "NULL"),
                            new DbColumn(Column.IsDeleted, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.FileName, ColumnType.String, generatedAlways: generatedAlwaysQuery),
                        },
                        Indexes = new List<DbIndex>()
                        {
                            new SQLiteIndex(table, Column.Path),
                            new SQLiteIndex(table, Column.FileName),
                            new SQLiteIndex(table, Column.ShortName),
                            new SQLiteIndex(table, Column.Priority),
                            new SQLiteIndex(table, Column.ReferenceFileId),
                            new SQLiteIndex(table, Column.BackupStatus),
                            new SQLiteIndex(table, Column.EditStatus),
                            new SQLiteIndex(table, Column.IsSoftDeleted),
                            new SQLiteIndex(table, Column.Attributes),
                            new SQLiteIndex(table, Column.Value),
                            new SQLiteIndex(table, Column.IsDeleted),
                            new SQLiteIndex(table, Column.Extension),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Files_Files_ReferenceFile, Column.ReferenceFileId, Column.ID, Tables.Files) {OnDelete = DeleteUpdateAction.SetNull},
                        }
                    };
                    break;
                case Tables.MatchingFilesHistory:
                    DbColumn matchFileIdColumn = new DbColumn(Column.MatchFileId, ColumnType.Int);
                    DbColumn fileIdColumn = new DbColumn(Column.FileId, ColumnType.Int);

                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Count, ColumnType.Int, defaultValue: "0"),
                            new DbColumn(Column.Size, ColumnType.Int, isRequired: true),
                            nameColumn,
                            timestampColumn,
                            matchFileIdColumn,
                            fileIdColumn,
                            innerPathColumn,
                            new DbColumn(Column.MatchStatus, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.Method, ColumnType.Int, isRequired: true, defaultValue: "0"),
                            new DbColumn(Column.Percent, ColumnType.Int, isRequired: true, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.MatchFileId),
                            new SQLiteIndex(table, Column.InnerPath),
                            new SQLiteIndex(table, Column.Method),
                            new SQLiteIndex(table, Column.Percent),
                            new SQLiteIndex(table, new Enum[] { Column.FileId, Column.Name }),
                            new SQLiteIndex(table, new Enum[] { Column.MatchStatus, Column.Name, Column.Method, Column.FileId }),
                            new SQLiteIndex(table, new Enum[] { Column.Name, Column.Percent })
                        },
                        ForeignKeys = new List<DbForeignKey>()
                        {
                            new SQLiteForeignKey(ForeignKeys.MatchingFilesHistory_Names, Column.Name, Column.ID, Tables.Names) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                            new SQLiteForeignKey(ForeignKeys.MatchingFilesHistory_Devices_InnerPath, Column.InnerPath, Column.ID, Tables.Devices) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                            new SQLiteForeignKey(ForeignKeys.MatchingFilesHistory_Files_MatchFile, Column.MatchFileId, Column.ID, Tables.Files) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                            new SQLiteForeignKey(ForeignKeys.MatchingFilesHistory_Files_File, Column.FileId, Column.ID, Tables.Files) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade }
                        }
                    };
                    break;
                case Tables.FilesHistory:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Count, ColumnType.Int, defaultValue: "0"),
                            new DbColumn(Column.Size, ColumnType.Int, isRequired: true),
                            nameColumn,
                            timestampColumn,
                            innerPathColumn,
                            penultimateInnerPathColumn
                        },
                        Indexes = new List<DbIndex>()
                        {
                            new SQLiteIndex(table, Column.Name),
                            new SQLiteIndex(table, Column.PenultimateInnerPath),
                            new SQLiteIndex(table, Column.InnerPath),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.FilesHistory_Names, Column.Name, Column.ID, Tables.Names) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                            new SQLiteForeignKey(ForeignKeys.FilesHistory_Devices_PenultimateInnerPath, Column.PenultimateInnerPath, Column.ID, Tables.Devices) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                            new SQLiteForeignKey(ForeignKeys.FilesHistory_Devices_InnerPath, Column.InnerPath, Column.ID, Tables.Devices) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                        }
                    };
                    break;
                case Tables.Devices:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Serial, ColumnType.String, false, false, true, "", true, false, true),
                            new DbColumn(Column.Label, ColumnType.String, false, false, false, "", true),
                            new DbColumn(Column.Brand, ColumnType.String, false, false, false, "", true),
                            new DbColumn(Column.DeviceType, ColumnType.Int, defaultValue: "NULL"),
                            new DbColumn(Column.TotalSize, ColumnType.Double, false, false, false, "", true),
                            new DbColumn(Column.Type, ColumnType.Int, false, false, false, "", false, true),
                            new DbColumn(Column.ShortName, ColumnType.ShortString, false, false, false, "", true),
                            new DbColumn(Column.Extension, ColumnType.Int, defaultValue: "NULL"),
                            new DbColumn(Column.Value, ColumnType.Int, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.DeviceType),
                            new SQLiteIndex(table, Column.ShortName),
                        }
                    };
                    break;
                case Tables.Drives:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Size, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.DeviceType, ColumnType.String, false, false, false, "", true),
                            new DbColumn(Column.Icon, ColumnType.Blob, defaultValue: "NULL"),
                            penultimateInnerPathColumn
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Drives_Devices_PenultimateInnerPath, Column.PenultimateInnerPath, Column.ID, Tables.Devices) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade },
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.DeviceType),
                            new SQLiteIndex(table, Column.PenultimateInnerPath, true),
                        }
                    };
                    break;
                case Tables.DataListIndex:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.Text, false, false, true, "", true, false, true),
                            new DbColumn(Column.Reference1, ColumnType.Blob, isRequired: true),
                            new DbColumn(Column.Reference2, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference3, ColumnType.Text, false, false, false, "", true),
                            new DbColumn(Column.Reference4, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference5, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference6, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference7, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference8, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference9, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference10, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference11, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Reference12, ColumnType.Int, isRequired: true),
                            new DbColumn(Column.Size, ColumnType.Int, isRequired: true)
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.Path),
                        }
                    };
                    break;
                case Tables.Options:
                    result = new SQLiteTable()
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.OptionKey, ColumnType.String, false, false, true, "", true),
                            new DbColumn(Column.OptionValue, ColumnType.String, false, false, true, "", true),
                            new DbColumn(Column.Updated, ColumnType.Int, isRequired: true)
                        },
                        Indexes = new List<DbIndex>()
                    };
                    break;
                case Tables.HashDataV1:
                    result = new SQLiteTable()
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Signature, ColumnType.String, false, false, true, "", true, true)
                        },
                        Indexes = new List<DbIndex>()
                    };
                    break;
                case Tables.HashIndex:
                    // FileId and Hash1 together form a composite primary key. A file can hold
                    // several Hash1 values, but each pair can appear only once.
                    DbColumn hashFileIdColumn = new DbColumn(Column.FileId, ColumnType.Int, isPrimary: true, isRequired: true);
                    DbColumn hash1Column = new DbColumn(Column.Hash1, ColumnType.BigInt, isPrimary: true, isRequired: true);
                    result = new SQLiteTable()
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            hashFileIdColumn,
                            hash1Column,
                            new DbColumn(Column.Hash2, ColumnType.BigInt, isRequired: true),
                            new DbColumn(Column.Hash3, ColumnType.BigInt, isRequired: true),
                            new DbColumn(Column.Hash4, ColumnType.BigInt, isRequired: true),
                            new DbColumn(Column.Hash5, ColumnType.BigInt, isRequired: true),
                            new DbColumn(Column.Hash6, ColumnType.BigInt, isRequired: true),
                            new DbColumn(Column.Hash7, ColumnType.BigInt, isRequired: true)
                        },
                        Indexes = new List<DbIndex>()
                        {
                            new SQLiteIndex(table, new Enum[] { Column.Hash7, Column.Hash5, Column.Hash6, Column.Hash2, Column.Hash3, Column.Hash4, Column.FileId }),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.HashIndex_Files, Column.FileId, Column.ID, Tables.Files) {OnDelete = DeleteUpdateAction.Cascade, OnUpdate = DeleteUpdateAction.Cascade }
                        }
                    };
                    break;
                case Tables.Thumbnails:
                    // FileId is the primary key, so each file has at most one thumbnail row.
                    // Deleting the file removes the thumbnail, but there is no cascade on update.
                    DbColumn thumbnailFileIdColumn = new DbColumn(Column.FileId, ColumnType.Int, isPrimary: true, isRequired: true);
                    result = new SQLiteTable()
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            thumbnailFileIdColumn,
                            new DbColumn(Column.Thumbnail, ColumnType.Blob, defaultValue: "NULL")
                        },
                        Indexes = new List<DbIndex>(),
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Thumbnails_Files, Column.FileId, Column.ID, Tables.Files) {OnDelete = DeleteUpdateAction.Cascade }
                        }
                    };
                    break;
                case Tables.NameScores:
                    // Each name has at most one score. Deleting the name removes its score.
                    DbColumn nameIdColumn = new DbColumn(Column.NameId, ColumnType.Int, isPrimary: true, isRequired: true);
                    result = new SQLiteTable()
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameIdColumn,
                            new DbColumn(Column.Score, ColumnType.Double)
                        },
                        Indexes = new List<DbIndex>(),
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.NameScores_Names, Column.NameId, Column.ID, Tables.Names) {OnDelete = DeleteUpdateAction.Cascade }
                        }
                    };
                    break;
                default:
                    break;
            }
            return result;
        }

        protected override string ConcatString(string escapedPath, int pathLength, Column columnName = Column.Path)
        {
            // SUBSTR in SQLite counts from 1. With escapedPath C:\new and pathLength 5, the result
            // is "C:\new" || SUBSTR(Path,5), which keeps Path from its fifth character onward
            // after the new prefix.
            return string.Format("\"{0}\" || SUBSTR({1},{2})", escapedPath, columnName, pathLength);
        }

        protected override string Concat(string data1, string data2, string separator = ",")
        {
            // When data2 is empty, the separator is still appended. For example, Concat("Name",
            // "") gives Name || ','.
            if (string.IsNullOrWhiteSpace(data2))
            {
                return $"{data1} || '{separator}'";
            }
            return $"{data1} || '{separator}' || {data2}";
        }

        public override List<string> GetColumnNames(string table)
        {
            List<string> columns = new List<string>();
            // A blank table name returns an empty list without querying the database.
            if (string.IsNullOrWhiteSpace(table))
            {
                return columns;
            }

            // Double quotes inside the name are doubled so the identifier stays one token. For
            // example, my"t becomes "my""t".
            string quotedTable = "\"" + table.Replace("\"", "\"\"") + "\"";
            using (DataTable returnTable = DbConnector.GetTable($"PRAGMA table_info({quotedTable});"))
            {
                foreach (DataRow row in returnTable.Rows)
                {
                    columns.Add(row.Field<string>("name"));
                }
                return columns;
            }

        }

        #region Create

        public override void CreateTables(Types.Tables tables)
        {
            // None and ReservedBigTable1 are the same values the constructor treats as nothing
            // missing, so they never produce DDL here.
            if (tables == Tables.None || tables == Tables.ReservedBigTable1) { return; }
            var creatingQuery = GetCreatingQuery(tables);
            if (!string.IsNullOrWhiteSpace(creatingQuery))
            {
                // The creation text may still contain @SLASH_PARAM from column expressions, so the
                // parameter is bound with a single backslash.
                var myParams = new List<DbParameter>() { DbConnector.GetDbParameter("@SLASH_PARAM", "\\") };

                // as long as i dont know how to execute only one instruction at time
                // the field "encoding" has to be set in a single call due to this at 
                // certain point will not be updated.
                DbConnector.UpdateTable("PRAGMA encoding = \"UTF-8\"; PRAGMA foreign_keys = 1;" + creatingQuery, myParams, false);
            }
        }

        /// <summary>
        /// Concatenates the CREATE statements for every table flag that is set. Returns an empty
        /// string for None.
        /// </summary>
        public override string GetCreatingQuery(Types.Tables tables)
        {
            if (tables == Tables.None) { return string.Empty; }

            // Every single enum value is tested against the flag set. None and All are skipped so
            // composite values do not add tables twice.
            var vals = Enum.GetValues(typeof(Types.Tables));
            string result = string.Empty;

            foreach (Types.Tables en in vals)
            {
                switch (en)
                {
                    case Tables.None:
                    case Tables.All:
                        break;
                    default:
                        DbTable dbTable = null;
                        if (tables.HasFlag(en))
                        {
                            dbTable = GetDbTable(en);
                        }
                        // Tables that GetDbTable does not describe return null, and concatenating
                        // null adds nothing, so such flags are silently ignored.
                        result += dbTable?.GetCreationQuery();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieve the names of all tables in the database
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDataTables()
        {
            List<string> tables = new List<string>();

            using (DataTable returnTable = DbConnector.GetTable($"SELECT name FROM sqlite_master WHERE type='table'"))
            {
                foreach (DataRow row in returnTable.Rows)
                {
                    if (row != null && row.ItemArray.Length >= 1)
                    {
                        string tableName = row.ItemArray[0]?.ToString();
                        if (!string.IsNullOrWhiteSpace(tableName))
                        {
                            // AddUnique keeps each table name once even if the catalog query
                            // returns duplicates.
                            tables.AddUnique(tableName);
                        }
                    }
                }
            }
            return tables;
        }

        #endregion

        #region Drop

        /// <summary>
        /// With All, drops every existing table. Otherwise, drops only the tables whose flags are
        /// set.
        /// </summary>
        public override void DropTables(VelroRen.Core.Types.Tables tables)
        {
            // This must run before any table is removed.
            OnBeforeUpdateDataBase();

            List<string> list2Drop = new List<string>();

            if (tables == VelroRen.Core.Types.Tables.All)
            {

                foreach (string tableName in this.GetDataTables())
                {
                    // SQLite does not allow sqlite_sequence to be dropped. Emptying it resets the
                    // AUTOINCREMENT counters instead, so recreated tables start their IDs again.
                    if ("sqlite_sequence".Equals(tableName, StringComparison.OrdinalIgnoreCase))
                    {
                        // This table is protected by the scheme
                        DbConnector.UpdateTable($"DELETE FROM `{tableName}`;");
                        continue;
                    }

                    list2Drop.Add(tableName);
                }
            }
            else
            {
                foreach (Types.Tables value in Enum.GetValues(typeof(Types.Tables)))
                {
                    switch (value)
                    {
                        case VelroRen.Core.Types.Tables.None:
                        case VelroRen.Core.Types.Tables.All:
                            break;
                        default:
                            // Flag containment test. The enum name is used directly as the table
                            // name, so each enum member must match its table name exactly.
                            if ((tables & value) == value && !list2Drop.Contains(value.ToString()))
                            {
                                list2Drop.Add(value.ToString());
                            }
                            break;
                    }
                }
            }
            // With All, every table in the file is dropped, including tables that are not
            // described by this service.
            DbConnector.DropTables(list2Drop);
        }

        #endregion

        /// <summary>
        /// Stores one option value, replacing any earlier value.
        /// </summary>
        public override bool UpdateOption(string data, OptionId option)
        {
            // Blank data returns false and writes nothing.
            if (string.IsNullOrWhiteSpace(data)) { return false; }

            long timestamp = Prinotix.TimeUtils.UnixTime.GetNowUnixTimestamp();

            // The row ID is the option's integer value, so each option occupies exactly one row.
            // INSERT OR REPLACE overwrites that row, and Updated records the write time as Unix
            // seconds.
            var query = $"INSERT OR REPLACE INTO {Tables.Options} ({Column.ID}, {Column.OptionKey}, {Column.OptionValue}, {Column.Updated}) " +
                            $" VALUES({(int)option}, '{option}', @{Column.OptionKey} ,{timestamp}) ";

            // Only the value is bound as a parameter. The key and ID come from the enum.
            var myParams = new DbParameter[] { new SQLiteParameter($"@{Column.OptionKey}", data) };

            DbConnector.UpdateTable(query, myParams);
            return true;
        }

        public override string GetDbVersion()
        {
            // sqlite_version() always returns exactly one row. The result is the SQLite library
            // version, not the schema DbVersion.
            using (DataTable returnTable = DbConnector.GetTable("SELECT sqlite_version();"))
            {
                return returnTable.Rows[0].Field<string>(0);
            }
        }

        /// <summary>
        /// Returns a fixed value of 1.
        /// </summary>
        public override long GeMaxConnections()
        {
            return 1;
        }

        /// <summary>
        /// Returns a fixed value of 1.
        /// </summary>
        public override long GeWaitTimeout()
        {
            return 1;
        }
    }
}
