using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Extensions;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.SQLite;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Sealed SQLite implementation of DbService; every query it builds uses SQLite syntax and is
    /// sent through the inherited DbConnector.
    /// </summary>
    public sealed class SQLiteService : DbService
    {
        public SQLiteService(SQLAbsConnector dbConnector) : base(dbConnector)
        {
            // The check runs after the base constructor has already received the connector; any
            // other connector type ends construction with an ArgumentException.
            if (!(dbConnector is SQLiteConnector)) throw new ArgumentException("dbConnector have to be of type SQLiteConnector");

            // The result is a Tables flag set; a set with no tables, or with only changelog, needs
            // no schema creation here.
            var missingTables = GetMissingTableNames();
            switch (missingTables)
            {
                case Tables.None:
                case Tables.changelog:
                    break;
                default:
                    // When IsOldDataBase reports true, the constructor returns at once, so neither
                    // table creation nor the UpdateDataBase call below runs.
                    if (IsOldDataBase()) return;
                    // Full creation wins when the Updater allows it for this set and DbVersion;
                    // otherwise only databases with a version from 1 to 311 get just the missing
                    // tables added, and version 0 gets neither.
                    if (Updater.AllowCreateOnMissingTables(missingTables, DbVersion)) CreateDataBase();
                    else if (DbVersion > 0 && DbVersion < 312) CreateTables(missingTables);
                    break;
            }

            // Runs after any creation branch, so a freshly created or patched schema is still
            // brought forward whenever DbVersion is below 312.
            if (DbVersion < 312) UpdateDataBase();
        }

        /// <summary>
        /// Builds an SQL expression that puts a literal prefix in front of the column's text from
        /// position pathLength on (SUBSTR counts from 1); for example escapedPath "D:\New",
        /// pathLength 7 and Path give "D:\New" || SUBSTR(Path,7). The prefix is inserted between
        /// double quotes exactly as given, so the caller must pass it already escaped.
        /// </summary>
        protected override string ConcatString(string escapedPath, int pathLength, Column columnName = Column.Path)
        {
            return $"\"{escapedPath}\" || SUBSTR({columnName},{pathLength})";
        }

        protected override string GetConcatOfStringWithParamQuery(string paramName, int pathLength, Column columnName = Column.Path)
        {
            return $"@{paramName} || SUBSTR({columnName},{pathLength})";
        }

        protected override string Concat(string data1, string data2, string separator = ",")
        {
            // With an empty or null data2 the result ends in the separator, e.g. Concat("a", "")
            // gives a || ','; otherwise Concat("a", "b") gives a || ',' || b. The separator is
            // placed between single quotes without escaping.
            return string.IsNullOrEmpty(data2) ? $"{data1} || '{separator}'" : $"{data1} || '{separator}' || {data2}";
        }

        public override List<string> GetColumnNames(string table)
        {
            var res = new List<string>();
            // A blank table name returns an empty list without querying the database.
            if (string.IsNullOrWhiteSpace(table)) return res;
            using (var dataTable = DbConnector.GetTable($"PRAGMA table_info({table});"))
            {
                foreach (DataRow dataRow in dataTable.Rows) res.Add(dataRow.Field<string>("name"));
                return res;
            }
        }

        public override void CreateTables(Tables tables)
        {
            // changelog is not built by GetCreatingQuery, so a set holding only it, like None,
            // sends nothing.
            if (tables == Tables.None || tables == Tables.changelog) return;
            var queries = GetCreatingQuery(tables);
            if (!string.IsNullOrWhiteSpace(queries)) DbConnector.UpdateTable("PRAGMA encoding = \"UTF-8\"; PRAGMA foreign_keys = 1;" + queries, false);
        }

        public override string GetCreatingQuery(Tables tables)
        {
            if (tables == Tables.None) return string.Empty;
            // Every value declared in Tables is visited; the flag test below decides which of them
            // produce SQL.
            var names = Enum.GetValues(typeof(Tables));
            var createQueries = string.Empty;

            // These column objects are shared: the same instances go into several tables' column
            // lists and serve as the referenced column in their foreign keys.
            var cId = new DbColumn(Column.ID, ColumnType.BigInt, true, true, true, "", false, false);
            var cParentId = new DbColumn(Column.ParentId, ColumnType.BigInt);
            var cParentMaterialId = new DbColumn(Column.ParentMaterialId, ColumnType.BigInt);
            var cMaterialDataId = new DbColumn(Column.MaterialDataId, ColumnType.BigInt);
            var cImageId = new DbColumn(Column.ImageId, ColumnType.BigInt);

            foreach (Tables table in names)
            {
                switch (table)
                {
                    // The special values None and All are skipped, so only individual table flags
                    // can produce a creation query.
                    case Tables.None: continue;
                    case Tables.All: continue;
                }

                DbTable query = null;
                // A table is built only when all of its bits are set in the request; for example
                // directory | file yields SQL for just those two tables.
                if ((tables & table) == table)
                    switch (table)
                    {
                        // directorydata holds the path and hash data for directories and has only
                        // its ID index.
                        case Tables.directorydata:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                       cId,
                                       new DbColumn(Column.Path, ColumnType.LongText, false, false, true, "", true),
                                       new DbColumn(Column.HashData, ColumnType.LongText, false, false, false, "NULL")
                                },
                                Indexes = new List<DbIndex>()
                                {
                                        new SQLiteIndex(table, cId, true)
                                },
                            };
                            break;
                        case Tables.directory:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                       cId,
                                       new DbColumn(Column.ListIndex, ColumnType.BigInt, false, false, false, "0"),
                                       new DbColumn(Column.Category, ColumnType.BigInt, false, false, true),
                                       new DbColumn(Column.Timestamp, ColumnType.BigInt, false, false, true),
                                       new DbColumn(Column.DirectoryType, ColumnType.BigInt, false, false, true),
                                       cParentId,
                                       new DbColumn(Column.DirectoryDataId, ColumnType.BigInt),
                                },
                            };
                            // Indexes are assigned after the initializer because they look up
                            // columns through query.DbColumns, which exists only once the object
                            // is built.
                            query.Indexes = new List<DbIndex>()
                            {
                                    new SQLiteIndex(table, cId, true),
                                    new SQLiteIndex(table, query.DbColumns[Column.DirectoryType]),
                                    new SQLiteIndex(table, cParentId),
                                    new SQLiteIndex(table, query.DbColumns[Column.DirectoryDataId]),
                            };
                            // Both keys cascade on delete and update: ParentId links a directory
                            // to its parent directory in the same table, and DirectoryDataId links
                            // it to its directorydata row.
                            query.ForeignKeys = new List<DbForeignKey>()
                            {
                                    new SQLiteForeignKey(ForeignKeys.Directory_SubDirectories, cParentId, cId, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                    new SQLiteForeignKey(ForeignKeys.Directory_DirectoryData, query.DbColumns[Column.DirectoryDataId], cId, Tables.directorydata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                            };
                            break;
                        case Tables.filedata:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                       cId,
                                       new DbColumn(Column.Path, ColumnType.LongText, false, false, true, "", true),
                                       new DbColumn(Column.UserComment, ColumnType.LongText, false, false, false),
                                       new DbColumn(Column.Rating, ColumnType.BigInt, false, false, false, "NULL"),
                                },
                                Indexes = new List<DbIndex>()
                                {
                                       new SQLiteIndex(table, cId, true)
                                },
                            };
                            break;
                        case Tables.file:
                            // These two columns are used only by the file table, so they are
                            // created here rather than with the shared columns above.
                            var cParentFileId = new DbColumn(Column.ParentFileId, ColumnType.BigInt);
                            var cFileDataId = new DbColumn(Column.FileDataId, ColumnType.BigInt);
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                       cId,
                                       new DbColumn(Column.ListIndex, ColumnType.BigInt,false,false,false,"0"),
                                       new DbColumn(Column.Timestamp, ColumnType.BigInt, false, false, true),
                                       cParentId,
                                       cImageId,
                                       cParentFileId,
                                       cFileDataId,
                                       cParentMaterialId,
                                },
                                Indexes = new List<DbIndex>()
                                {
                                       new SQLiteIndex(table, cId, true),
                                       new SQLiteIndex(table, cParentId),
                                       new SQLiteIndex(table, cParentFileId),
                                       new SQLiteIndex(table, cFileDataId),
                                       new SQLiteIndex(table, cParentMaterialId),
                                },
                                ForeignKeys = new List<DbForeignKey>()
                                {
                                        new SQLiteForeignKey(ForeignKeys.Directory_Files, cParentId, cId, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                        new SQLiteForeignKey(ForeignKeys.Directory_Material_Files, cParentMaterialId, cId, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                        new SQLiteForeignKey(ForeignKeys.File_AttachedFiles, cParentFileId, cId, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                                        new SQLiteForeignKey(ForeignKeys.File_FileData, cFileDataId, cId, Tables.filedata) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE },
                                },
                            };
                            break;
                        // material has the same layout pattern as file, with MaterialDataId in
                        // place of the file-specific columns; all three of its keys cascade.
                        case Tables.material:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                       cId,
                                       new DbColumn(Column.ListIndex, ColumnType.BigInt,false,false,false,"0"),
                                       new DbColumn(Column.Timestamp, ColumnType.BigInt, false, false, true),
                                       cParentId,
                                       cImageId,
                                       cParentMaterialId,
                                       cMaterialDataId,
                                },
                                Indexes = new List<DbIndex>()
                                {
                                        new SQLiteIndex(table, cId, true),
                                        new SQLiteIndex(table, cParentId),
                                        new SQLiteIndex(table, cMaterialDataId),
                                        new SQLiteIndex(table, cParentMaterialId),
                                },
                                ForeignKeys = new List<DbForeignKey>()
                                {
                                        new SQLiteForeignKey(ForeignKeys.Directory_Files2, cParentId, cId, Tables.directory) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                        new SQLiteForeignKey(ForeignKeys.Material_Data, cMaterialDataId, cId, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                        new SQLiteForeignKey(ForeignKeys.Directory_Material_Files2, cParentMaterialId, cId, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                },
                            };
                            break;
                        // materialdata references no other table; other tables point at it through
                        // MaterialDataId and ParentMaterialId.
                        case Tables.materialdata:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList
                                {
                                        cId,
                                        new DbColumn(Column.Name, ColumnType.LongText, false, false, true, "", true),
                                        new DbColumn(Column.FullName, ColumnType.LongText, false, false, false, "", true),
                                        new DbColumn(Column.Class, ColumnType.LongText, false, false, false, "", true),
                                        new DbColumn(Column.Renderer, ColumnType.BigInt, false, false, false, "NULL"),
                                        new DbColumn(Column.LinksArray, ColumnType.LongText, false, false, false, "",true),
                                        new DbColumn(Column.HashData, ColumnType.BigInt, false, false, false, "",false,true),
                                        new DbColumn(Column.UserComment, ColumnType.LongText, false, false, false, "", true),
                                        new DbColumn(Column.Rating, ColumnType.BigInt,false,false,false,"NULL")
                                },
                            };
                            // The Renderer index is looked up by column name from the list just
                            // built, which is why it is set after the initializer.
                            query.Indexes = new List<DbIndex>()
                            {
                                    new SQLiteIndex(table, cId, true),
                                    new SQLiteIndex(table, query.DbColumns[Column.Renderer]),
                            };

                            break;
                        case Tables.matrenderimage:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                       cId,
                                       new DbColumn(Column.Timestamp, ColumnType.BigInt, false, false, true),
                                       new DbColumn(Column.Renderer, ColumnType.LongText, false, false, false, "", true),
                                       new DbColumn(Column.Image, ColumnType.Blob, false, false, false, "NULL"),
                                        cMaterialDataId,
                                },
                                ForeignKeys = new List<DbForeignKey>()
                                {
                                        new SQLiteForeignKey(ForeignKeys.Material_Data2, cMaterialDataId, cId, Tables.materialdata) { OnDelete = DeleteUpdateAction.CASCADE,OnUpdate = DeleteUpdateAction.CASCADE },
                                },
                            };
                            // The MaterialDataId lookup returns the shared cMaterialDataId
                            // instance placed in the column list above.
                            query.Indexes = new List<DbIndex>()
                            {
                                    new SQLiteIndex(table, cId, true),
                                    new SQLiteIndex(table, query.DbColumns[Column.Renderer]),
                                    new SQLiteIndex(table, query.DbColumns[Column.MaterialDataId]),
                            };
                            break;
                        // image stores the picture body as a blob together with its size, format
                        // and frame metadata, indexed only by ID.
                        case Tables.image:
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                        cId,
                                        new DbColumn(Column.Path, ColumnType.LongText, false, false, true, "", true),
                                        new DbColumn(Column.Body, ColumnType.Blob, false, false, true),
                                        new DbColumn(Column.FileSize, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.FormatDescription, ColumnType.LongText),
                                        new DbColumn(Column.Width, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.Height, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.BitsRgbCount, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.BitsAlphaCount, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.AspectRatio, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.Gamma, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.HasAlpha, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.FirstFrame, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.LastFrame, ColumnType.BigInt, false, false, true),
                                        new DbColumn(Column.Timestamp, ColumnType.BigInt, false, false, true),
                                },
                                Indexes = new List<DbIndex>()
                                {
                                        new SQLiteIndex(table, cId, true)
                                },
                            };
                            break;
                        case Tables.options:
                            // cId is reassigned, not shadowed, so any table handled after options
                            // in enum order gets this new column instance instead of the shared
                            // one.
                            cId = new DbColumn(Column.ID, ColumnType.BigInt, true, true, true, "", false, true);
                            query = new SQLiteTable
                            {
                                Name = table,
                                DbColumns = new DbColumnList()
                                {
                                        cId,
                                        new DbColumn(Column.DataName, ColumnType.LongText, false, false, true),
                                        new DbColumn(Column.Data, ColumnType.LongText, false, false, true),
                                        new DbColumn(Column.Updated, ColumnType.BigInt, false, false, true),
                                },
                                Indexes = new List<DbIndex>()
                                {
                                        new SQLiteIndex(table, cId, true),
                                },
                            };
                            break;
                    }

                // A null query (table not requested, or a value without a case) adds nothing; the
                // SQL of the tables built is appended in enum order.
                createQueries += query?.GetCreationQuery();
            }

            return createQueries;
        }

        public override List<string> GetDataTables()
        {
            // sqlite_master lists every table in the file, including SQLite's internal
            // sqlite_sequence.
            var table = DbConnector.GetTable("SELECT name FROM sqlite_master WHERE type='table'");
            var list = new List<string>();
            foreach (DataRow row in table.Rows)
            {
                // Rows without a usable first value are skipped so only non-empty names are
                // collected.
                if (row == null || row.ItemArray.Length < 1) continue;
                var str = row.ItemArray[0]?.ToString();
                if (string.IsNullOrEmpty(str)) continue;
                list.AddUnique(str);
            }

            return list;
        }

        public override void DropTables(Tables tables)
        {
            // OnBeforeUpdateDataBase is called before any table is dropped or emptied.
            OnBeforeUpdateDataBase();
            var list = new List<string>();

            // For All, every table found is dropped except sqlite_sequence, which SQLite does not
            // allow to be dropped; it is emptied instead, which resets AUTOINCREMENT counters.
            if (tables == Tables.All)
            {
                var dataTables = GetDataTables();
                foreach (var dataTable in dataTables)
                    if (!"sqlite_sequence".Equals(dataTable, StringComparison.OrdinalIgnoreCase))
                        list.Add(dataTable);
                    else DbConnector.UpdateTable($"DELETE FROM `{dataTable}`;", true);
            }
            else
            {
                // For a specific set, table names come from the enum value names, and the Contains
                // check keeps each name once in the list.
                var names = Enum.GetValues(typeof(Tables));
                foreach (Tables table in names)
                    switch (table)
                    {
                        case Tables.None: break;
                        case Tables.All: break;
                        default:
                            if ((tables & table) == table && !list.Contains(table.ToString())) list.Add(table.ToString());
                            break;
                    }
            }

            // The actual DROP statements are issued by the connector for the collected names.
            DbConnector.DropTables(list);
        }

        public override bool UpdateOption(string data, OptionId option)
        {
            // Null or empty data is rejected with false and nothing is written.
            if (string.IsNullOrEmpty(data)) return false;
            var unixTimestamp = GetNowUnixTimestamp(0);
            var p = new DbParameter[]
            {
                new SQLiteParameter($"@{Column.DataName}", data)
            };
            // INSERT OR REPLACE keyed on the numeric option value keeps one row per OptionId,
            // replaced on every call; for an option with value 3 named Foo and data "x" the row
            // becomes (3, 'Foo', 'x', now). The data is bound through the parameter named after
            // DataName but is stored in the Data column.
            var query = $"INSERT OR REPLACE INTO {Tables.options} (`{Column.ID}`, `{Column.DataName}`, `{Column.Data}`, `{Column.Updated}`) " +
                      $" VALUES({(int) option}, '{option}', @{Column.DataName} ,{unixTimestamp}) ";
            // The data value is passed as a bound parameter, while the ID, name and timestamp are
            // written into the SQL text.
            DbConnector.UpdateTable(query, p, true);
            return true;
        }

        public override string GetDbVersion()
        {
            using (var dataTable = DbConnector.GetTable("SELECT sqlite_version();"))
            {
                {
                    // Returns the first column of the single row from sqlite_version(), the SQLite
                    // engine version string, not the schema DbVersion used in the constructor.
                    return dataTable.Rows[0].Field<string>(0);
                }
            }
        }

        /// <summary>
        /// Reports a limit of one connection for this service.
        /// </summary>
        public override long GeMaxConnections() => 1;
    }
}
