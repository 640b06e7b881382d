using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Prinotix.Classes.Extensions;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.SQLite;
using VelroRen.Core.Types;
using System.Data.SQLite;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;
using SQLiteIndex = VelroRen.Core.Entities.SQLite.SQLiteIndex;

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

            // The missing-table flags decide everything that follows. None and changelog
            // both mean there is nothing to create.
            VelroRen.Core.Types.Tables missingTables = GetMissingTableNames();

            switch (missingTables)
            {
                case VelroRen.Core.Types.Tables.None:
                    break;
                case VelroRen.Core.Types.Tables.changelog:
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
            if (DbVersion < PluginDbVersion)
            {
                UpdateDataBase();
            }
        }

        public override DbTable GetDbTable(Tables table)
        {
            // The catalogue: each table's columns are the ones its statements read and write. The
            // key column is rebuilt on every call, so no two tables share one column object.
            DbColumn idColumn = new DbColumn(Column.ID, ColumnType.BigInt, true, true, true);
            DbTable result = null;
            switch (table)
            {
                case Tables.directory:
                    result = new SQLiteTable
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
                            new DbColumn(Column.SearchIndex, ColumnType.Text, defaultValue: "NULL"),
                            new DbColumn(Column.AiLevel, ColumnType.BigInt, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.DirectoryType),
                            new SQLiteIndex(table, Column.ParentId),
                            new SQLiteIndex(table, Column.DirectoryDataId),
                        },
                        // Deleting a directory removes its subtree, and with it the file and
                        // material rows under it; deleting its data row removes the directory.
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Directory_SubDirectories, Column.ParentId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new SQLiteForeignKey(ForeignKeys.Directory_DirectoryData, Column.DirectoryDataId, Column.ID, Tables.directorydata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.directorydata:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.HashData, ColumnType.LongVarChar, defaultValue: "NULL"),
                        },
                        Indexes = new List<DbIndex> { new SQLiteIndex(table, Column.Path) }
                    };
                    break;
                case Tables.filedata:
                    // The file name is computed from Path and kept on disk.
                    string fileNameQuery = " GENERATED ALWAYS AS (" + DbConnector.GetFileNameQuery(Column.Path.ToString()) + ") STORED";
                    // SQLite takes no parameters in a table definition, so the separator is written in.
                    fileNameQuery = fileNameQuery.Replace("@SLASH_PARAM", "'\\'");
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.UserComment, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Rating, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.ColorLabel, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.HasClassification, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.ClipVersion, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.AIPreviewID, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.FileVersion, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.FileRenderer, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.FileModified, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.Category, ColumnType.BigInt, defaultValue: "0"),
                            new DbColumn(Column.FileName, ColumnType.LongVarChar, virtualColumn: fileNameQuery),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.Path),
                            new SQLiteIndex(table, Column.ColorLabel),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.FileData_AIPreviewID, Column.AIPreviewID, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.SET_NULL, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.file:
                    result = new SQLiteTable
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
                            new SQLiteIndex(table, Column.ParentId),
                            new SQLiteIndex(table, Column.ParentFileId),
                            new SQLiteIndex(table, Column.FileDataId),
                            new SQLiteIndex(table, Column.ParentMaterialId),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Directory_Files, Column.ParentId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new SQLiteForeignKey(ForeignKeys.Directory_Material_Files, Column.ParentMaterialId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new SQLiteForeignKey(ForeignKeys.File_AttachedFiles, Column.ParentFileId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new SQLiteForeignKey(ForeignKeys.File_FileData, Column.FileDataId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.material:
                    result = new SQLiteTable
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
                            new SQLiteIndex(table, Column.ParentId),
                            new SQLiteIndex(table, Column.MaterialDataId),
                            new SQLiteIndex(table, Column.ParentMaterialId),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Directory_Files2, Column.ParentId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new SQLiteForeignKey(ForeignKeys.Material_Data, Column.MaterialDataId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            new SQLiteForeignKey(ForeignKeys.Directory_Material_Files2, Column.ParentMaterialId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.materialdata:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Name, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.FullName, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Class, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Renderer, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.LinksArray, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.HashData, ColumnType.BigInt, unique: true),
                            new DbColumn(Column.UserComment, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Rating, ColumnType.BigInt, defaultValue: "NULL"),
                            new DbColumn(Column.ColorLabel, ColumnType.BigInt, defaultValue: "0"),
                        },
                        Indexes = new List<DbIndex> { new SQLiteIndex(table, Column.Renderer) }
                    };
                    break;
                case Tables.matrenderimage:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Renderer, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Image, ColumnType.Blob, defaultValue: "NULL"),
                            new DbColumn(Column.MaterialDataId, ColumnType.BigInt),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new SQLiteIndex(table, Column.Renderer),
                            new SQLiteIndex(table, Column.MaterialDataId),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.Material_Data2, Column.MaterialDataId, Column.ID, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.changelog:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.ObjectName, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.ObjectId, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.State, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.ClientId, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.PropertyName, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.OriginalValue, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.CurrentValue, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Timestamp, ColumnType.BigInt, notNull: true),
                        }
                    };
                    break;
                case Tables.image:
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, notNull: true, nocase: true),
                            new DbColumn(Column.Body, ColumnType.Blob, notNull: true),
                            new DbColumn(Column.FileSize, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.FormatDescription, ColumnType.LongVarChar),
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
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.ID, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.DataName, ColumnType.LongVarChar, notNull: true),
                            new DbColumn(Column.Data, ColumnType.LongVarChar, notNull: true),
                            new DbColumn(Column.Updated, ColumnType.BigInt, notNull: true),
                        }
                    };
                    break;
                case Tables.directoriescache:
                    result = new SQLiteTable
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
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            idColumn,
                            new DbColumn(Column.Color, ColumnType.BigInt, notNull: true),
                            new DbColumn(Column.Name, ColumnType.LongVarChar, defaultValue: "NULL"),
                            new DbColumn(Column.Type, ColumnType.BigInt, defaultValue: "0"),
                        }
                    };
                    break;
                case Tables.keywords:
                    result = new SQLiteTable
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
                    result = new SQLiteTable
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
                            new SQLiteForeignKey(ForeignKeys.ImageColors_FileData, Column.FileDataId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.ai_directoriescache:
                    result = new SQLiteTable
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
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.FileDataId, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.Embedding, ColumnType.Blob, notNull: true),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.FileData_Embedding_FileData, Column.FileDataId, Column.ID, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
                    break;
                case Tables.smartcategory:
                    // One search query per smart category directory.
                    result = new SQLiteTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            new DbColumn(Column.DirectoryId, ColumnType.BigInt, primaryKey: true, notNull: true),
                            new DbColumn(Column.SearchQuery, ColumnType.LongVarChar, defaultValue: "NULL"),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new SQLiteForeignKey(ForeignKeys.SmartCategory_Directory, Column.DirectoryId, Column.ID, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                        }
                    };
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
            // None and changelog are the same values the constructor treats as nothing
            // missing, so they never produce DDL here.
            if (tables == Tables.None || tables == Tables.changelog) { return; }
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
            var query = $"INSERT OR REPLACE INTO {Tables.options} ({Column.ID}, {Column.DataName}, {Column.Data}, {Column.Updated}) " +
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
