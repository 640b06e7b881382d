/*
 * MySQL-specific database service built on DbService, where every query goes through the inherited
 * DbConnector. The constructor checks which tables are missing and then either leaves an old
 * database alone, creates the whole database, creates only the missing tables, or moves on to an
 * update when DbVersion is below 312. The other members produce MySQL SQL: CONCAT/SUBSTR
 * expressions for rewriting path prefixes, SHOW-based schema queries, CREATE scripts built from
 * MySqlTable descriptions, table drops, an option upsert, and server variable reads. CreateTables
 * depends on GetCreatingQuery for its script and on GeMaxConnections for the connection limit
 * check.
 */
#region Using Directives
using Prinotix.Classes.Extensions;

using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.MySql;
using VelroRen.Core.Types;

using MySql.Data.MySqlClient;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
#endregion Using Directives

namespace VelroRen.Core.Services
{
	/// <summary>
	/// Sealed MySQL implementation of DbService. It holds no fields of its own, so all state lives
	/// in the base class and on the server reached through DbConnector.
	/// </summary>
	public sealed class MySqlService : DbService
	{
        /// <summary>
        /// The base constructor runs with the connector before the type check below. Anything the
        /// base constructor does therefore happens even when this constructor then throws.
        /// </summary>
        public MySqlService(SQLAbsConnector dbConnector)
			: base(dbConnector)
		{
            // `is not` is also true for null, so a null connector ends here with an
            // ArgumentException, unless the base constructor has already rejected it.
            if (dbConnector is not MySqlConnector)
			{
				throw new ArgumentException("dbConnector have to be of type MySqlConnector");
			}

            // Tables is tested with `&` elsewhere in this class, so it works as a flags value and
            // the result can name several missing tables at once. Tables.None means nothing is
            // missing, and the code skips directly to the version check.
            Tables questionTables = GetMissingTableNames();
            if (questionTables != Tables.None)
            {
                // For an old database the constructor returns at once. Both table creation and the
                // update step are skipped.
                if (IsOldDataBase())
                {
                    return;
                }

                // Updater decides from the missing set and DbVersion whether the whole database
                // should be rebuilt. Otherwise only the missing tables are created, and only for
                // versions 1 through 311. At version 0 or 312 and above, missing tables are left
                // as they are.
                if (Updater.AllowCreateOnMissingTables(questionTables, DbVersion))
                {
                    CreateDataBase();
                }
                else if ((DbVersion > 0) && (312 > DbVersion))
                {
                    // For example, when DbVersion is 200 and only the file flag is missing, just
                    // the file table is created here. The update below then still runs because 200
                    // is below 312.
                    CreateTables(questionTables);
                }
            }

            // Update database required.
            if (DbVersion < 312)
            {
                // This step runs whether or not the missing-tables branch ran. The IsOldDataBase
                // return above is the only way to skip it.
                UpdateDataBase();
            }
		}

        /// <summary>
        /// Builds a MySQL expression that replaces the start of a column value with a literal
        /// prefix. SUBSTR positions are 1-based, so pathLength is the position where the kept tail
        /// begins. Example: escapedPath "D:/new/", pathLength 8 and Column.Path give
        /// CONCAT("D:/new/", SUBSTR(Path,8)), which keeps characters 8 onward. The prefix is pasted
        /// inside double quotes exactly as passed, so the caller must supply it already escaped.
        /// MySQL reads double quotes as string quotes unless ANSI_QUOTES mode is on.
        /// </summary>
        protected override string ConcatString(
            string escapedPath,
            int pathLength,
            Column columnName = Column.Path)
        {
            return string.Format(
                "CONCAT(\"{0}\", SUBSTR({1},{2}))",
                escapedPath, columnName, pathLength);
        }

        protected override string GetConcatOfStringWithParamQuery(
            string paramName,
            int pathLength,
            Column columnName = Column.Path)
        {
            return string.Format(
                "CONCAT(@{0}, SUBSTR({1},{2}))",
                paramName, columnName, pathLength);
        }

        /// <summary>
        /// data1 and data2 are inserted as raw SQL expressions, not literals, and the separator is
        /// wrapped in single quotes as given. Example: Concat("a", "b") gives CONCAT(a,',',b).
        /// Concat("a", null) gives CONCAT(a,','), which leaves a trailing separator.
        /// </summary>
        protected override string Concat(string data1, string data2, string separator = ",")
        {
            if (string.IsNullOrEmpty(data2))
            {
                return "CONCAT(" + data1 + ",'" + separator + "')";
            }

            return "CONCAT(" + data1 + ",'" + separator + "'," + data2 + ")";
        }

        /// <summary>
        /// A null, empty or whitespace table name returns an empty list without querying the
        /// server.
        /// </summary>
        public override List<string> GetColumnNames(string table)
        {
            var columnNames = new List<string>();

            if (string.IsNullOrWhiteSpace(table))
            {
                return columnNames;
            }

            // Each backtick in the name is doubled so the name stays one quoted identifier. For
            // example, a`b becomes `a``b`. The `using` declaration disposes the result table when
            // the method returns.
            using var cols = DbConnector.GetTable("SHOW COLUMNS FROM `" + table.Replace("`", "``") + "`;");
            foreach (DataRow row in cols.Rows)
            {
                // In the SHOW COLUMNS result, the "Field" column holds the column name, and the
                // rows come back in table column order.
                columnNames.Add(row.Field<string>("Field"));
            }

            return columnNames;
        }

        /// <summary>
        /// Creation runs only when GetCreatingQuery returns some SQL. The SQL mode statement runs
        /// only after that creation. The max_connections check below runs on every call, even when
        /// nothing was created.
        /// </summary>
        public override void CreateTables(Tables tables)
        {
            var query = GetCreatingQuery(tables);
            if (!string.IsNullOrEmpty(query))
            {
                DbConnector.UpdateTable(query, false);

                // MY_SQL_SET_MODE is defined outside this class. It is sent as its own statement,
                // after the creation script.
                query = MY_SQL_SET_MODE;

                DbConnector.UpdateTable(query, false);
            }

            // If the server reports fewer than 100 connections, the global limit is raised to 200.
            // GeMaxConnections returns 1 when the variable query yields no rows, so that case also
            // triggers the raise.
            if (GeMaxConnections() < 100)
            {
                DbConnector.UpdateTable("set global max_connections = 200;", true);
            }
        }

        /// <summary>
        /// Concatenates the CREATE SQL of each table whose flag is set in `tables` into one script.
        /// Tables are emitted in the order Enum.GetValues returns them, which is sorted by numeric
        /// value. Several tables declare foreign keys to others, so the numeric values of the
        /// Tables members decide whether a referenced table is created earlier or later in the
        /// script.
        /// </summary>
        public override string GetCreatingQuery(Tables tables)
        {
            // An empty string tells CreateTables that there is nothing to execute.
            if (tables == Tables.None)
            {
                return string.Empty;
            }

            var allTables = (Tables[])Enum.GetValues(typeof(Tables));

            var query = string.Empty;

            // One column instance is shared by every table. It serves both as each table's own ID
            // column and as the referenced column in each foreign key. The options case reassigns
            // this variable, so any table visited after options in the loop receives that
            // reassigned definition.
            var idColumn = new DbColumn(
                Column.ID, ColumnType.BigInt, true, true, true);

            var parentIdColumn = new DbColumn(
                Column.ParentId, ColumnType.BigInt);

            var parentMaterialIdColumn = new DbColumn(
                Column.ParentMaterialId, ColumnType.BigInt);

            var materialDataIdColumn = new DbColumn(
                Column.MaterialDataId, ColumnType.BigInt);

            var imageIdColumn = new DbColumn(
                Column.ImageId, ColumnType.BigInt);

            // tableObject is reset to null on each pass, so a flag with no matching case adds
            // nothing to the script.
            foreach (var table in allTables)
            {
                DbTable tableObject = null;

                switch (table)
                {
                    // None is skipped because its flag test would always pass: any value & 0
                    // equals 0.
                    case Tables.None:
                        continue;

                    // All is skipped because it is not a single table. Its flag test would pass
                    // only when every bit of All is requested.
                    case Tables.All:
                        continue;
                }

                // Example: with tables = directory | file, only those two iterations reach the
                // switch below. Every other member fails this test.
                if ((tables & table) == table)
                {
                    switch (table)
                    {
                        case Tables.directorydata:
                            // The directorydata table holds the encrypted path and hash for
                            // directory rows. It has only the primary ID index and no foreign
                            // keys.
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (
                                        Column.Path, ColumnType.LongText,
                                        encrypted:true, unique:true),
                                    new(Column.HashData, ColumnType.LongText, defaultValue: "NULL")
                                ],
                                Indexes =
                                [
                                    new MySqlIndex(idColumn, true)
                                ]
                            };
                            break;

                        case Tables.directory:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (Column.ListIndex, ColumnType.BigInt, defaultValue: "0"),
                                    new (
                                        Column.Category, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.Timestamp, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.DirectoryType, ColumnType.BigInt, unique:true),
                                    parentIdColumn,
                                    new (Column.DirectoryDataId, ColumnType.BigInt)
                                ]
                            };
                            // The indexes are assigned after the initializer because they look up
                            // columns through tableObject.DbColumns[...]. That lookup needs the
                            // constructed object and returns the same instances that appear in the
                            // column list.
                            tableObject.Indexes = [
                                new MySqlIndex(idColumn, true),
                                new MySqlIndex(tableObject.DbColumns[Column.DirectoryType]),
                                new MySqlIndex(parentIdColumn),
                                new MySqlIndex(tableObject.DbColumns[Column.DirectoryDataId]),
                                ];
                            // ParentId refers back to this table's own ID, which forms a tree of
                            // directories. DirectoryDataId links each row to its directorydata
                            // row.
                            tableObject.ForeignKeys = [
                                new MySqlForeignKey(
                                    ForeignKeys.Directory_SubDirectories,
                                    parentIdColumn,
                                    idColumn,
                                    Tables.directory)
                                {
                                    // CASCADE removes child rows with the referenced row. Deleting
                                    // a directory therefore deletes its subdirectories, and
                                    // deleting a directorydata row deletes the directories that
                                    // point to it.
                                    OnDelete = DeleteUpdateAction.CASCADE,
                                    OnUpdate = DeleteUpdateAction.CASCADE
                                },
                                new MySqlForeignKey(
                                    ForeignKeys.Directory_DirectoryData,
                                    tableObject.DbColumns[Column.DirectoryDataId],
                                    idColumn,
                                    Tables.directorydata)
                                {
                                    OnDelete = DeleteUpdateAction.CASCADE,
                                    OnUpdate = DeleteUpdateAction.CASCADE
                                }
                                ];
                            break;

                        // The filedata table holds the encrypted path, the user comment and the
                        // rating for file rows. Its only index is the ID index.
                        case Tables.filedata:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (
                                        Column.Path, ColumnType.LongText,
                                        encrypted:true, unique:true),
                                    new (
                                        Column.UserComment, ColumnType.LongText,
                                        encrypted:true, defaultValue: ""),
                                    new (Column.Rating, ColumnType.BigInt, defaultValue: "NULL")
                                ],
                                Indexes = [
                                    new MySqlIndex(idColumn, true)
                                ]
                            };
                            break;

                        case Tables.file:
                            // These two columns exist only for the file table. They are created
                            // once here so the same instances serve the column list, the indexes
                            // and the foreign keys.
                            var parentFileIdColumn = new DbColumn(
                                Column.ParentFileId, ColumnType.BigInt);

                            var fileDataIdColumn = new DbColumn(
                                Column.FileDataId, ColumnType.BigInt);

                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (Column.ListIndex, ColumnType.BigInt, defaultValue: "0"),
                                    new (
                                        Column.Timestamp, ColumnType.BigInt, unique:true),
                                    parentIdColumn,
                                    imageIdColumn,
                                    parentFileIdColumn,
                                    fileDataIdColumn,
                                    parentMaterialIdColumn,
                                ],
                                Indexes = [
                                    new MySqlIndex(idColumn, true),
                                    new MySqlIndex(parentIdColumn),
                                    new MySqlIndex(parentFileIdColumn),
                                    new MySqlIndex(fileDataIdColumn),
                                    new MySqlIndex(parentMaterialIdColumn)
                                ],
                                ForeignKeys = [
                                    new MySqlForeignKey(
                                        ForeignKeys.Directory_Files,
                                        parentIdColumn,
                                        idColumn,
                                        Tables.directory)
                                    {
                                        // The file table has four cascading foreign keys. ParentId
                                        // points to directory, ParentMaterialId to materialdata,
                                        // and both ParentFileId and FileDataId to filedata.
                                        // Deleting any of those referenced rows deletes the file
                                        // rows that point to it.
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    },
                                    new MySqlForeignKey(
                                        ForeignKeys.Directory_Material_Files,
                                        parentMaterialIdColumn,
                                        idColumn,
                                        Tables.materialdata)
                                    {
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    },
                                    new MySqlForeignKey(
                                        ForeignKeys.File_AttachedFiles,
                                        parentFileIdColumn,
                                        idColumn,
                                        Tables.filedata)
                                    {
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    },
                                    new MySqlForeignKey(
                                        ForeignKeys.File_FileData,
                                        fileDataIdColumn,
                                        idColumn,
                                        Tables.filedata)
                                    {
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    }
                                ]
                            };
                            break;

                        // The material table reuses the shared parent, image, parent material and
                        // material data columns. Its foreign keys point to directory and twice to
                        // materialdata.
                        case Tables.material:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (Column.ListIndex, ColumnType.BigInt, defaultValue: "0"),
                                    new (
                                        Column.Timestamp, ColumnType.BigInt, unique:true),
                                    parentIdColumn,
                                    imageIdColumn,
                                    parentMaterialIdColumn,
                                    materialDataIdColumn
                                ],
                                Indexes = [
                                    new MySqlIndex(idColumn, true),
                                    new MySqlIndex(parentIdColumn),
                                    new MySqlIndex(materialDataIdColumn),
                                    new MySqlIndex(parentMaterialIdColumn)
                                ],
                                ForeignKeys = [
                                    new MySqlForeignKey(
                                        ForeignKeys.Directory_Files2,
                                        parentIdColumn,
                                        idColumn,
                                        Tables.directory)
                                    {
                                        // With CASCADE, deleting the parent directory or the
                                        // referenced materialdata row also removes the material
                                        // row.
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    },
                                    new MySqlForeignKey(
                                        ForeignKeys.Material_Data,
                                        materialDataIdColumn,
                                        idColumn,
                                        Tables.materialdata)
                                    {
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    },
                                    new MySqlForeignKey(
                                        ForeignKeys.Directory_Material_Files2,
                                        parentMaterialIdColumn,
                                        idColumn,
                                        Tables.materialdata)
                                    {
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    }
                                ]
                            };
                            break;

                        // The materialdata table declares no foreign keys of its own. The file,
                        // material and matrenderimage tables all refer to it.
                        case Tables.materialdata:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                // Material data
                                DbColumns = [
                                    idColumn,
                                    new (
                                        Column.Name, ColumnType.LongText, unique:true, encrypted:true),
                                    new (
                                        Column.FullName, ColumnType.LongText, encrypted: true,
                                        defaultValue:""),
                                    new (
                                        Column.Class, ColumnType.LongText, encrypted: true,
                                        defaultValue:""),
                                    new (
                                        Column.Renderer, ColumnType.BigInt,
                                        defaultValue: "NULL"),
                                    new (
                                        Column.LinksArray, ColumnType.LongText,
                                        encrypted:true, defaultValue: ""),
                                    new (
                                        Column.HashData, ColumnType.BigInt,
                                        false, false, false, "", false, true),
                                    new (
                                        Column.UserComment, ColumnType.LongText, encrypted: true,
                                        defaultValue:""),
                                    new (Column.Rating, ColumnType.BigInt, defaultValue: "NULL")
                                ],
                            };

                            // The indexes are assigned after the initializer so that the Renderer
                            // column can be fetched from the constructed column list.
                            tableObject.Indexes = [
                                new MySqlIndex(idColumn, true),
                                new MySqlIndex(tableObject.DbColumns[Column.Renderer])
                            ];
                            break;

                        // The matrenderimage table stores render images per material data row. It
                        // has a cascading foreign key from MaterialDataId to materialdata.
                        case Tables.matrenderimage:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (Column.Timestamp, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.Renderer, ColumnType.LongText,
                                        encrypted:true, defaultValue:""),
                                    new (
                                        Column.Image, ColumnType.MediumBlob,
                                        defaultValue: "NULL"),
                                    materialDataIdColumn
                                ],
                                ForeignKeys = [
                                    new MySqlForeignKey(
                                        ForeignKeys.Material_Data2,
                                        materialDataIdColumn,
                                        idColumn,
                                        Tables.materialdata)
                                    {
                                        OnDelete = DeleteUpdateAction.CASCADE,
                                        OnUpdate = DeleteUpdateAction.CASCADE
                                    }
                                ]
                            };
                            // The MaterialDataId index is built with the same second argument,
                            // true, that every ID index in this method receives.
                            tableObject.Indexes = [
                                new MySqlIndex(idColumn, true),
                                new MySqlIndex(materialDataIdColumn, true)
                            ];
                            break;

                        // The image table stores the image body together with its size,
                        // dimensions, bit depths, gamma, alpha and frame range. Its only index is
                        // the ID index, and it has no foreign keys.
                        case Tables.image:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (
                                        Column.Path, ColumnType.LongText,
                                        encrypted:true, unique:true),
                                    new (Column.Body, ColumnType.MediumBlob, unique:true),
                                    new (
                                        Column.FileSize, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.FormatDescription, ColumnType.LongText,
                                        encrypted: true, defaultValue:""),
                                    new (Column.Width, ColumnType.BigInt, unique:true),
                                    new (Column.Height, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.BitsRgbCount, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.BitsAlphaCount, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.AspectRatio, ColumnType.BigInt, unique:true),
                                    new (Column.Gamma, ColumnType.BigInt, unique:true),
                                    new (Column.HasAlpha, ColumnType.BigInt, unique:true),
                                    new (Column.FirstFrame, ColumnType.BigInt, unique:true),
                                    new (Column.LastFrame, ColumnType.BigInt, unique:true),
                                    new (Column.Timestamp, ColumnType.BigInt, unique:true)
                                ],
                                Indexes = [
                                    new MySqlIndex(idColumn, true)
                                ]
                            };
                            break;

                        case Tables.options:
                            // The shared idColumn variable is replaced here with a definition that
                            // has three extra positional arguments. Options rows are keyed by the
                            // OptionId value that UpdateOption writes into this column.
                            idColumn = new DbColumn(
                                Column.ID, ColumnType.BigInt, true, true, true, "", false, true);

                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (
                                        Column.DataName, ColumnType.LongText, unique:true,
                                        encrypted:true),
                                    new (
                                        Column.Data, ColumnType.LongText, unique:true,
                                        encrypted:true),
                                    new (Column.Updated, ColumnType.BigInt, unique:true)
                                ],
                                Indexes =
                                [
                                    new MySqlIndex(idColumn, true)
                                ]
                            };
                            break;

                        // The changelog table records an object name and ID, a state, a property
                        // name with its original and current values, and a timestamp. Its only
                        // index is the ID index.
                        case Tables.changelog:
                            tableObject = new MySqlTable
                            {
                                Name = table,
                                DbColumns = [
                                    idColumn,
                                    new (
                                        Column.ObjectName, ColumnType.LongText,
                                        defaultValue:"", encrypted:true),
                                    new (Column.ObjectId, ColumnType.BigInt, unique:true),
                                    new (Column.State, ColumnType.BigInt, unique:true),
                                    new (
                                        Column.PropertyName, ColumnType.LongText,
                                        encrypted:true, defaultValue:""),
                                    new (
                                        Column.OriginalValue, ColumnType.LongText,
                                        encrypted:true, defaultValue:""),
                                    new (
                                        Column.CurrentValue, ColumnType.LongText,
                                        encrypted:true, defaultValue:""),
                                    new (Column.Timestamp, ColumnType.BigInt, unique:true)
                                ],
                                Indexes =
                                [
                                    new MySqlIndex(idColumn, true)
                                ]
                            };
                            break;
                    }
                }

                // When tableObject is null, `+=` appends nothing, because concatenating null with
                // a string behaves like concatenating an empty string.
                query += tableObject == null ? null : tableObject.GetCreationQuery();
            }

            return query;
        }

        /// <summary>
        /// Lists every table the server reports for the current database, including tables that are
        /// not members of Tables. Each name comes from the first column of a SHOW TABLES row.
        /// </summary>
        public override List<string> GetDataTables()
        {
            var table = DbConnector.GetTable("SHOW TABLES");
            var dataTables = new List<string>();
            foreach (DataRow row in table.Rows)
            {
                // Null rows, rows without columns and empty names are skipped, so they never reach
                // the result.
                if (row == null || row.ItemArray.Length < 1)
                {
                    continue;
                }

                var value = row.ItemArray[0]?.ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    dataTables.AddUnique(value);
                }
            }
            return dataTables;
        }

        public override void DropTables(Tables tables)
        {
            // OnBeforeUpdateDataBase runs before any table name is collected or dropped.
            OnBeforeUpdateDataBase();

            // Getting all control tables.
            List<string> tableNames = [];
            // Only the exact value Tables.All takes the server listing. Any other combination of
            // flags is resolved to enum member names below.
            switch (tables)
            {
                case Tables.All:
                    // For All, the names come from the server rather than from the enum, so tables
                    // not represented in Tables are dropped too.
                    tableNames = GetDataTables();
                    break;

                default:
                {
                    var allTables = (Tables[])Enum.GetValues(typeof(Tables));
                    foreach (var table in allTables)
                    {
                        switch (table)
                        {
                            case Tables.None:
                                continue;

                            case Tables.All:
                                continue;
                        }

                        // The flag test works as in GetCreatingQuery. The table name is the enum
                        // member's name. Contains prevents the same name being added twice when
                        // two members share a value.
                        if (((tables & table) == table) && !tableNames.Contains(table.ToString()))
                        {
                            tableNames.Add(table.ToString());
                        }
                    }
                }
                    break;
            }

            // Dropping all control tables.
            DbConnector.DropTables(tableNames);
        }

        /// <summary>
        /// Inserts or overwrites one row in options, keyed by the numeric value of the option. Null
        /// or empty data returns false without touching the database. Otherwise the method returns
        /// true once UpdateTable has been called.
        /// </summary>
        public override bool UpdateOption(
            string data,
            DbService.OptionId option)
        {
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            // One timestamp is computed and used in both the insert and the update branch, so
            // Updated gets the same value either way.
            long timestamp = DbService.GetNowUnixTimestamp(0);

            // The parameter is named after the DataName column but carries the data value, and
            // that value is stored in the Data column. DataName itself receives the option's name
            // as a literal.
            var parameters = new[]
            {
                new MySqlParameter(
                    string.Format("@{0}", Column.DataName), data)
            };

            // Example for an option with value 3 and name X at time T. The SQL is INSERT INTO
            // options (`ID`, `DataName`, `Data`, `Updated`) VALUES(3, 'X', @DataName ,T) ON
            // DUPLICATE KEY UPDATE `DataName`='X', `Data`= @DataName, Updated=T. On a second call
            // with the same option, the existing ID 3 row is updated instead of a new row being
            // inserted.
            var query = string.Format(
                "INSERT INTO {0} (`{1}`, `{2}`, `{3}`, `{4}`) ",
                Tables.options, Column.ID, Column.DataName, Column.Data, Column.Updated);
            query += string.Format(
                "VALUES({0}, '{1}', @{2} ,{3}) ON DUPLICATE KEY UPDATE `{4}`='{5}', `{6}`= @{7}, {8}={9};",
                (int)option, option, Column.DataName, timestamp,
                Column.DataName, option, Column.Data, Column.DataName,
                Column.Updated, timestamp);

            // The upsert is sent together with the data parameter. Its outcome is not checked
            // before true is returned.
            DbConnector.UpdateTable(query, parameters, true);

            return true;
        }

        /// <summary>
        /// SELECT version() returns a single row holding the server version string. The first cell
        /// of that row is returned as is.
        /// </summary>
        public override string GetDbVersion()
        {
            using var version = DbConnector.GetTable("SELECT version();");
            // ReSharper disable once InconsistentNaming
            var MySqlVersion = version.Rows[0].Field<string>(0);

            return MySqlVersion;
        }

        /// <summary>
        /// Returns 1 when the query gives no result or no rows. That value is below the threshold
        /// in CreateTables, so it leads to the limit being raised. long.Parse throws if the Value
        /// cell is not a whole number.
        /// </summary>
        public override long GeMaxConnections()
        {
            using var table = DbConnector.GetTable("show variables like 'max_connections';");
            if (table == null || table.Rows.Count == 0)
            {
                return 1;
            }

            // ReSharper disable once InconsistentNaming
            var MySqlMaxConnections = long.Parse(table.Rows[0].Field<string>("Value"));

            return MySqlMaxConnections;
        }
	}
}
