/*
 * Stores per-path colour and icon settings for tree nodes, plus icon fonts, SVG icon sets, their
 * embedding vectors and a version record, in a SQL database reached through an SQLAbsConnector
 * that is either an SQLiteConnector or a MySqlConnector. The constructor must run first: it
 * creates missing tables, adds missing columns and, when the stored version is below the one
 * passed in, runs a one-time migration. After that, the query methods build SQL from the Tables
 * and Column enum names and bind values as DbParameters. Most path methods match a node with and
 * without a trailing separator and reach its descendants through LIKE prefixes escaped with '|'.
 * Static helpers replace whole tables between a SQLite and a MySQL connector with one batch of
 * DELETE and multi-row INSERT statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ColorProvider;
using Prinotix.Manager.ColorProvider.Models.Dto;
using VelroRen.Core;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using Column = ColorProvider.Models.Enums.Column;
using Tables = Prinotix.Manager.ColorProvider.Models.Enums.Tables;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;

namespace Prinotix.Manager.ColorProvider
{
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.ColorProvider.Connectors;

    /// <summary>
    /// Construction changes the schema as a side effect: it creates tables, adds columns and may
    /// rebuild the icon tables. The query members below run against the tables it prepares.
    /// Failures in those steps are logged or swallowed rather than thrown, so a constructed
    /// instance does not guarantee a complete schema.
    /// </summary>
    public class ColorProvider
    {
        /// <summary>
        /// -1 means the version has not been read yet. DbVersion loads it lazily from the options
        /// table, and UpdateDbVersion sets it back to -1 after writing, so the next read goes back
        /// to the database.
        /// </summary>
        private long _dbVersion = -1L;

        /// <summary>
        /// Число записів у межах однієї команди оновлення ембеддингів у БД
        /// (розмір пакету параметрів <c>@embedding0..</c>).
        /// </summary>
        private const int EmbeddingUpdateBatch = 100;

        public long DbVersion
        {
            get
            {
                if (_dbVersion > -1)
                {
                    return _dbVersion;
                }
                // GetOption returns an empty string when the options table or row is missing.
                // TryParse then writes 0, which passes the > -1 test, so 0 stays cached until
                // UpdateDbVersion resets the field.
                long.TryParse(GetOption(OptionId.colorprovider_version), out _dbVersion);
                return _dbVersion;
            }
        }

        /// <summary>
        /// Receives this instance at construction. ImportDefaultIcons and
        /// RestoreFontBlobsFromDefault call GetFonts(true) on it after writing font rows, so its
        /// font list is reloaded from the new data.
        /// </summary>
        public IconsLoader IconsLoader { get; }

        /// <summary>
        /// Every instance query goes through this connector. It also supplies the dialect-specific
        /// pieces: parameter objects, table-creation scripts, the insert-or-update text and the
        /// default-icon import.
        /// </summary>
        public SQLAbsConnector Connector { get; }

        public ColorProvider(SQLAbsConnector connector, long currentDbVersion)
        {
            Connector = connector;
            IconsLoader = new IconsLoader(Color.White, this);

            // A missing NodeColorData table, or an error while checking for it, is treated as a
            // fresh database. Every table is created and the current version is recorded, so that
            // when the write succeeds the migration block in UpdateDatabase finds DbVersion
            // already current and skips it.
            if (!IsDataBaseInitialized())
            {
                InitializeDataBase();
                UpdateDbVersion(currentDbVersion);
            }

            // Runs on every construction, not only on upgrades. It creates tables that are still
            // missing and adds the ImageKey and embedding columns where absent. Only then does it
            // compare DbVersion with currentDbVersion to decide on the migration.
            UpdateDatabase(currentDbVersion);

            // The version lives in the options table, so when that table is missing it is created
            // and the version is written into it at once. For a MySqlConnector, CreateOptionTable
            // returns without creating anything.
            if (!Connector.IsTableExist(Tables.Options))
            {
                CreateOptionTable();
                UpdateDbVersion(currentDbVersion);
            }
        }

        /// <summary>
        /// Finds one node in one DbIndex. A trailing separator on the stored path is ignored: for
        /// 'C:\A\' the query compares against both 'C:\A' and 'C:\A\'. The comparison is exact '=',
        /// so no LIKE escaping is needed. A blank path or no matching row gives null.
        /// </summary>
        public NodeColorDataDto GetByPath(string path, long dbIndex)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var fullPath = AddLastSeparator(path);
            path = RemoveLastSeparator(path);

            var dbParameters = new List<DbParameter>
            {
                Connector.GetDbParameter($"@{Column.Path}", path),
                Connector.GetDbParameter($"@full{Column.Path}", fullPath)
            };

            // dbIndex is a long, so splicing it into the SQL adds only digits and a sign; the
            // paths travel as parameters. LIMIT 1 returns a single row even when both spellings
            // are stored, and without an ORDER BY which one comes back is not fixed.
            var query = $@"SELECT * FROM {Tables.NodeColorData} "
                      + $@" WHERE ({Column.Path} = @{Column.Path} OR {Column.Path} = @full{Column.Path}) "
                      + $@" AND {Column.DbIndex} = {dbIndex}"
                      + " LIMIT 1";

            var nodes = GetNodeColorData(query, dbParameters);
            if (nodes == null)
            {
                return null;
            }

            return nodes.FirstOrDefault();
        }

        /// <summary>
        /// Returns every descendant of path at any depth within one DbIndex and tree type. Example:
        /// 'C:\A' becomes the pattern 'C:\A\%', which matches 'C:\A\B' and 'C:\A\B\C' but not
        /// 'C:\AB'. A row stored as 'C:\A\' matches too, because '%' may match nothing. A blank
        /// path gives null, and a failed query gives an empty list.
        /// </summary>
        public IEnumerable<NodeColorDataDto> GetSubdirs(string path, long dbIndex, int nodeType, bool includeParent = false)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var parent = path;
            path = AddLastSeparator(path);

            // EscapeLike turns '%', '_' and '|' into literals before the wildcard is appended, so
            // 'C:\my_dir\' becomes 'C:\my|_dir\%' and the underscore no longer matches any single
            // character. The parent value is compared with '=' exactly as the caller passed it,
            // without separator normalisation.
            var dbParameters = new List<DbParameter>
            {
                Connector.GetDbParameter($"@Parent{Column.Path}", parent ?? ""),
                Connector.GetDbParameter($"@{Column.Path}", EscapeLike(path) + "%")
            };

            var query = @"SELECT * "
                      + $@" FROM {Tables.NodeColorData} "
                      + " WHERE (" + $@" {Column.Path} LIKE @{Column.Path} ESCAPE '|' ";

            if (includeParent)
            {
                query += $@" OR {Column.Path} = @Parent{Column.Path} ";
            }
            // The closing parenthesis ends the OR group, so the spliced numeric DbIndex and
            // TreeType filters apply to the parent match as well as to the descendants.
            query += ")" + $@" AND {Column.DbIndex} = {dbIndex}" + $@" AND {Column.TreeType} = {nodeType}";


            return GetNodeColorData(query, dbParameters);
        }

        /// <summary>
        /// Batch form of the single-path GetSubdirs. Each path/index pair becomes its own
        /// parenthesised group, the groups are OR-ed together, and TreeType applies to all of them.
        /// A null array or arrays of different lengths give null. Unlike the single-path form, the
        /// DbIndex values are bound as parameters.
        /// </summary>
        public IEnumerable<NodeColorDataDto> GetSubdirs(string[] paths, long[] dbIndexes, int nodeType, bool includeParent = false)
        {
            if (paths == null || dbIndexes == null || paths.Length != dbIndexes.Length)
            {
                return null;
            }

            var parts = new List<string>();
            var dbParameters = new List<DbParameter>();
            // Parameter names carry the loop index so the groups do not collide: two paths use
            // @Path0/@DbIndex0 and @Path1/@DbIndex1, plus @ParentPath0/@ParentPath1 with
            // includeParent. A null or empty element makes AddLastSeparator throw, and that
            // exception is not caught here.
            for (var i = 0; i < paths.Length; i++)
            {
                var path = AddLastSeparator(paths[i]);
                var dbIndex = dbIndexes[i];

                var path_i = $"@{Column.Path}{i}";
                var parent_i = $"@Parent{Column.Path}{i}";
                var dbindex_i = $"@{Column.DbIndex}{i}";

                parts.Add($"({Column.Path} LIKE {path_i} ESCAPE '|' "
                        + (includeParent ? $@" OR {Column.Path} = {parent_i}" : "")
                        + ") "
                        + $@" AND {Column.DbIndex} = {dbindex_i}");

                dbParameters.Add(Connector.GetDbParameter(path_i, EscapeLike(path) + "%"));
                if (includeParent)
                {
                    // The parent is compared with '=' against paths[i] as given, so it is not
                    // escaped.
                    dbParameters.Add(Connector.GetDbParameter(parent_i, paths[i]));
                }
                dbParameters.Add(Connector.GetDbParameter(dbindex_i, dbIndex));
            }

            var query = @"SELECT * "
                      + $@" FROM {Tables.NodeColorData} "
                      + " WHERE (" + string.Join(" OR ", parts)
                      + $@") AND {Column.TreeType} = {nodeType}";

            return GetNodeColorData(query, dbParameters);
        }

        /// <summary>
        /// Maps each row to a NodeColorDataDto. Any exception, whether from the connector or from a
        /// column cast, ends the loop and is swallowed without logging. Callers therefore get the
        /// rows read so far, possibly none, and never null. The flag columns are read as objects
        /// through Convert.ToBoolean: any non-zero number reads as true, and a NULL, which
        /// Field&lt;object&gt; returns as null, reads as false.
        /// </summary>
        private List<NodeColorDataDto> GetNodeColorData(string searchQuery, List<DbParameter> parameters)
        {
            var nodes = new List<NodeColorDataDto>();
            try
            {
                using (var dt = Connector.GetTable(searchQuery, parameters.ToArray()))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var node = new NodeColorDataDto
                        {
                            DbIndex = row.Field<long>(Column.DbIndex),
                            ColorIndex = row.Field<long>(Column.ColorIndex),
                            AreFilesInSubDirs = Convert.ToBoolean(row.Field<object>(Column.AreFilesInSubDirs)),
                            IsOverrideColor = Convert.ToBoolean(row.Field<object>(Column.IsOverrideColor)),
                            Path = row.Field<string>(Column.Path),
                            TreeType = (AssetCategory)row.Field<long>(Column.TreeType),
                            ImageKey = row.Field<long>(Column.ImageKey)
                        };
                        nodes.Add(node);
                    }
                }
            }
            catch (Exception)
            {
            }

            return nodes;
        }

        /// <summary>
        /// Sets ColorIndex to newColor on the node and all its descendants within one DbIndex. The
        /// first pattern is the escaped path without a trailing separator and without a wildcard,
        /// so it matches only that exact text. The second pattern, e.g. 'C:\A\%', matches the
        /// descendants and also a row stored as 'C:\A\', because '%' may match nothing.
        /// </summary>
        public void OverrideColors(string path, long dbIndex, int newColor)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            var fullPath = EscapeLike(AddLastSeparator(path)) + "%";
            path = RemoveLastSeparator(path);

            var dbParameters = new[]
            {
                Connector.GetDbParameter($"@{Column.Path}", EscapeLike(path)),
                Connector.GetDbParameter($"@sub{Column.Path}", fullPath),
                Connector.GetDbParameter($"@{Column.ColorIndex}", newColor),
                Connector.GetDbParameter($"@{Column.DbIndex}", dbIndex)
            };

            // Both statements go in one command. The DELETE that follows is limited by neither
            // path nor DbIndex: it removes every row across the table whose colour is 0, whose
            // ImageKey is -1 and whose AreFilesInSubDirs flag is 0.
            var query = $@"UPDATE {Tables.NodeColorData} "
                      + $@"SET {Column.ColorIndex} = @{Column.ColorIndex} "
                      + $@"WHERE ({Column.Path} LIKE @{Column.Path} ESCAPE '|' "
                      + $@"OR {Column.Path} LIKE @sub{Column.Path} ESCAPE '|') "
                      + $@"AND {Column.DbIndex} = @{Column.DbIndex} ; "
                      + $@"DELETE FROM {Tables.NodeColorData} "
                      + $@"WHERE {Column.ColorIndex} = 0 AND {Column.ImageKey} = -1 AND {Column.AreFilesInSubDirs} = 0 ";
            // Exceptions are swallowed without logging, so the caller cannot tell whether the
            // update or the cleanup ran.
            try
            {
                Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inserts or updates one node row and returns UpdateTable's result. It returns false for a
        /// null node, a blank path or an exception. Booleans are bound as 0 or 1, and TreeType and
        /// ImageKey are cast to int, so ImageKey must fit in 32 bits.
        /// </summary>
        public bool Add(NodeColorDataDto colorData)
        {
            if (colorData is null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(colorData.Path))
            {
                return false;
            }

            var dbParameters = new[]
            {
                Connector.GetDbParameter($"@{Column.Path}", colorData.Path),
                Connector.GetDbParameter($"@{Column.DbIndex}", colorData.DbIndex),
                Connector.GetDbParameter($"@{Column.ColorIndex}", colorData.ColorIndex),
                Connector.GetDbParameter($"@{Column.AreFilesInSubDirs}", Convert.ToInt32(colorData.AreFilesInSubDirs)),
                Connector.GetDbParameter($"@{Column.IsOverrideColor}", Convert.ToInt32(colorData.IsOverrideColor)),
                Connector.GetDbParameter($"@{Column.TreeType}", (int)colorData.TreeType),
                Connector.GetDbParameter($"@{Column.ImageKey}", (int)colorData.ImageKey),

            };

            // The statement text comes from the connector for these seven columns; every parameter
            // above is named '@' plus the matching column name.
            var query = Connector.GetInsertOrUpdate(Tables.NodeColorData, new[] {
                Column.DbIndex,
                Column.ColorIndex,
                Column.AreFilesInSubDirs,
                Column.IsOverrideColor,
                Column.Path,
                Column.TreeType,
                Column.ImageKey
            });

            try
            {
                return Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Deletes only the node itself, stored with or without a trailing separator, in one
        /// DbIndex; descendants stay, and RemoveCascade is the method that removes them. Matching
        /// uses exact '=', so no escaping is needed. Returns false for a blank path or an
        /// exception.
        /// </summary>
        public bool Remove(string path, long dbIndex)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            var fullPath = AddLastSeparator(path);
            path = RemoveLastSeparator(path);

            var dbParameters = new[]
            {
                Connector.GetDbParameter($"@{Column.Path}", path),
                Connector.GetDbParameter($"@full{Column.Path}", fullPath),
                Connector.GetDbParameter($"@{Column.DbIndex}", dbIndex),
            };

            var query = $@"DELETE FROM {Tables.NodeColorData} "
                               + $@"WHERE ({Column.Path} = @{Column.Path} OR {Column.Path} = @full{Column.Path} ) "
                               + $@"AND {Column.DbIndex} = @{Column.DbIndex}";

            try
            {
                return Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Duplicates a node and its descendants from oldDbIndex under newPath in newDbIndex,
        /// keeping ImageKey, ColorIndex, both flags and TreeType; the source rows stay in place.
        /// Both INSERT … SELECT statements run as one command. The first copies the row whose path
        /// equals the old path without a trailing separator (escaped LIKE, no wildcard) and gives
        /// it newPath itself.
        /// </summary>
        public void Copy(string oldPath, string newPath, long oldDbIndex, long newDbIndex)
        {
            if (string.IsNullOrWhiteSpace(oldPath))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(newPath))
            {
                return;
            }

            var fullPath = EscapeLike(AddLastSeparator(oldPath)) + "%";
            oldPath = RemoveLastSeparator(oldPath);

            // @oldPath is left raw because it feeds REPLACE, which needs the literal text.
            // @matchPath and @fullPath are escaped because they feed LIKE … ESCAPE '|'. newPath is
            // used as given, with no separator normalisation.
            var dbParameters = new[]{
                Connector.GetDbParameter($"@full{Column.Path}", fullPath),
                Connector.GetDbParameter($"@old{Column.Path}", oldPath),
                Connector.GetDbParameter($"@match{Column.Path}", EscapeLike(oldPath)),
                Connector.GetDbParameter($"@new{Column.Path}", newPath),
                Connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex),
                Connector.GetDbParameter($"@new{Column.DbIndex}", newDbIndex)
            };

            // For descendants, the second statement removes the lower-cased old path from the
            // lower-cased stored path and prefixes newPath. Example: old 'C:\A', new 'D:\B',
            // stored 'C:\A\X\Y' gives 'c:\a\x\y' minus 'c:\a' = '\x\y', so the copy is 'D:\B\x\y'
            // with a lower-case suffix. A source row 'C:\A\' becomes 'D:\B\'. REPLACE removes
            // every occurrence of the old path, not only the leading one.
            var query = $@"INSERT INTO {Tables.NodeColorData} ({Column.DbIndex}, {Column.ImageKey}, {Column.ColorIndex}, {Column.AreFilesInSubDirs}, {Column.IsOverrideColor}, {Column.Path}, {Column.TreeType}) "
                      + $@"SELECT @new{Column.DbIndex}, {Column.ImageKey}, {Column.ColorIndex}, {Column.AreFilesInSubDirs}, {Column.IsOverrideColor}, @new{Column.Path}, {Column.TreeType} "
                      + $@"FROM {Tables.NodeColorData} "
                      + $@"WHERE {Column.Path} LIKE @match{Column.Path} ESCAPE '|' "
                      + $@"AND {Column.DbIndex} = @old{Column.DbIndex}; "

                      + $@"INSERT INTO {Tables.NodeColorData} ({Column.DbIndex}, {Column.ImageKey}, {Column.ColorIndex}, {Column.AreFilesInSubDirs}, {Column.IsOverrideColor}, {Column.Path}, {Column.TreeType}) "
                      + $@"SELECT @new{Column.DbIndex}, {Column.ImageKey}, {Column.ColorIndex}, {Column.AreFilesInSubDirs}, {Column.IsOverrideColor},  @new{Column.Path} "
                      + $@"|| REPLACE(LOWER({Column.Path}), LOWER(@old{Column.Path}), '') , {Column.TreeType} "
                      + $@"FROM {Tables.NodeColorData} "
                      + $@"WHERE {Column.Path} LIKE @full{Column.Path} ESCAPE '|' "
                      + $@"AND {Column.DbIndex} = @old{Column.DbIndex}; "
                      ;
            // Unlike most writers here, a failure is logged, though it is still not reported to
            // the caller.
            try
            {
                Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, nameof(ColorProvider) + "." + nameof(Copy));
            }
        }

        /// <summary>
        /// Deletes the descendants of path in one DbIndex through the pattern path + separator +
        /// '%'. A row stored as 'C:\A\' matches because '%' may match nothing, but one stored as
        /// 'C:\A' does not; Remove covers that form. Errors are swallowed.
        /// </summary>
        public void RemoveCascade(string path, long dbIndex)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            path = AddLastSeparator(path);

            var dbParameters = new[]
            {
                Connector.GetDbParameter($"@{Column.Path}", EscapeLike(path) + "%"),
                Connector.GetDbParameter($"@{Column.DbIndex}", dbIndex),
            };

            var query = $@"DELETE FROM {Tables.NodeColorData} "
                      + $@"WHERE {Column.Path} LIKE @{Column.Path} ESCAPE '|' "
                      + $@"AND {Column.DbIndex} = @{Column.DbIndex}";
            try
            {
                Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves a node and its descendants from oldDbIndex to newDbIndex without changing paths.
        /// Matching follows OverrideColors: the escaped path without a separator finds the node,
        /// and path + separator + '%' finds the descendants and the separator-ended spelling.
        /// </summary>
        public void UpdateDbIndex(string path, long oldDbIndex, long newDbIndex)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            var fullPath = EscapeLike(AddLastSeparator(path)) + "%";
            path = RemoveLastSeparator(path);

            var dbParameters = new[]
            {
                Connector.GetDbParameter($"@{Column.Path}", EscapeLike(path)),
                Connector.GetDbParameter($"@full{Column.Path}", fullPath),
                Connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex),
                Connector.GetDbParameter($"@{Column.DbIndex}", newDbIndex)
            };

            var query = $@"UPDATE {Tables.NodeColorData} "
                      + $@"SET {Column.DbIndex} = @{Column.DbIndex} "
                      + $@"WHERE ({Column.Path} LIKE @{Column.Path} ESCAPE '|' "
                      + $@"OR {Column.Path} LIKE @full{Column.Path} ESCAPE '|') "
                      + $@"AND {Column.DbIndex} = @old{Column.DbIndex}";
            try
            {
                Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Overwrites every column, the path included, of rows in oldDbIndex whose path is LIKE the
        /// escaped oldPath. With no wildcard this is an exact match on oldPath as written, so
        /// neither the other separator spelling nor any descendant is touched. The flags and
        /// TreeType are bound as their .NET values instead of the ints Add uses. Returns false for
        /// blank paths, a null node or an exception.
        /// </summary>
        public bool Update(string oldPath, long oldDbIndex, NodeColorDataDto newNode)
        {
            if (string.IsNullOrWhiteSpace(oldPath))
            {
                return false;
            }
            if (newNode == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(newNode.Path))
            {
                return false;
            }

            var dbParameters = new[]
            {
                Connector.GetDbParameter($"@old{Column.Path}", EscapeLike(oldPath)),
                Connector.GetDbParameter($"@{Column.Path}", newNode.Path),
                Connector.GetDbParameter($"@{Column.TreeType}", newNode.TreeType),
                Connector.GetDbParameter($"@{Column.ImageKey}", newNode.ImageKey),
                Connector.GetDbParameter($"@{Column.ColorIndex}", newNode.ColorIndex),
                Connector.GetDbParameter($"@{Column.AreFilesInSubDirs}", newNode.AreFilesInSubDirs),
                Connector.GetDbParameter($"@{Column.IsOverrideColor}", newNode.IsOverrideColor),
                Connector.GetDbParameter($"@{Column.DbIndex}", newNode.DbIndex),
                Connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex)
            };

            var query = $@"UPDATE {Tables.NodeColorData} "
                      + $@"SET {Column.DbIndex} = @{Column.DbIndex}, {Column.ImageKey} = @{Column.ImageKey}, {Column.ColorIndex} = @{Column.ColorIndex}, {Column.AreFilesInSubDirs} = @{Column.AreFilesInSubDirs}, "
                      + $@"{Column.IsOverrideColor} = @{Column.IsOverrideColor},{Column.TreeType} = @{Column.TreeType},{Column.Path} = @{Column.Path} "
                      + $@"WHERE {Column.Path} LIKE @old{Column.Path} ESCAPE '|' "
                      + $@"AND {Column.DbIndex} = @old{Column.DbIndex}";

            try
            {
                return Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rewrites paths through REPLACE on the lower-cased stored path, so every row touched is
        /// stored in lower case afterwards. Example: "C:\Old\Sub" with old "c:\old" and new
        /// "D:\New" gives "D:\New\sub". The WHERE clause selects the node and its descendants in
        /// the old DbIndex; callers move them to the new DbIndex through UpdateDbIndex.
        /// </summary>
        public void Rename(string oldPath, long oldDbIndex, string newPath, long newDbIndex)
        {
            if (string.IsNullOrWhiteSpace(oldPath))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(newPath))
            {
                return;
            }

            // @oldPath stays raw for REPLACE, while the two LIKE patterns are escaped. REPLACE
            // removes every occurrence of the lower-cased old path inside a stored path, not only
            // the leading one.
            var dbParameters = new[]
            {
                    Connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex),
                    Connector.GetDbParameter($"@{Column.DbIndex}", newDbIndex),
                    Connector.GetDbParameter($"@old{Column.Path}", oldPath),
                    Connector.GetDbParameter($"@{Column.Path}", newPath),
                    Connector.GetDbParameter($"@match{Column.Path}", EscapeLike(RemoveLastSeparator(oldPath))),
                    Connector.GetDbParameter($"@sub{Column.Path}", EscapeLike(AddLastSeparator(oldPath)) + "%")
            };

            var query = $"UPDATE {Tables.NodeColorData} "
                      + $"SET {Column.Path} = REPLACE(LOWER({Column.Path}), LOWER(@old{Column.Path}), @{Column.Path}) "
                      + $"WHERE ({Column.Path} LIKE @match{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @sub{Column.Path} ESCAPE '|') "
                      + $"AND {Column.DbIndex} = @old{Column.DbIndex}";
            // Errors are swallowed without logging.
            try
            {
                Connector.UpdateTable(query, dbParameters);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// The NodeColorData table serves as the marker of an initialised store. An exception while
        /// checking also counts as uninitialised, which sends the constructor into
        /// InitializeDataBase.
        /// </summary>
        private bool IsDataBaseInitialized()
        {
            try
            {
                return Connector.IsTableExist(Tables.NodeColorData);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the connector's creation script for Tables.All in one UpdateTable call; an empty
        /// script does nothing. Errors are logged, not rethrown, so construction carries on to
        /// UpdateDatabase, which tries again to create any node tables that are still missing.
        /// </summary>
        private void InitializeDataBase()
        {
            var query = Connector.GetCreatingQuery(Tables.All);
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }

            try
            {
                Connector.UpdateTable(query);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e);
            }
        }

        /// <summary>
        /// Does nothing for a MySqlConnector. For other connectors it runs the connector's creation
        /// script for the options table and logs any failure.
        /// </summary>
        private void CreateOptionTable()
        {
            if (Connector is MySqlConnector)
            {
                return;
            }

            var query = Connector.GetCreatingQuery(Tables.Options);
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }
            try
            {
                Connector.UpdateTable(query);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e);
            }
        }

        /// <summary>
        /// Fixes the direction as SQLite to MySQL and supplies the SQLType labels that the
        /// confirmation text shows.
        /// </summary>
        public static bool CopyFromLocalDatabase(SQLiteConnector dbSource,
                                                 MySqlConnector dbTarget,
                                                 Tables tables,
                                                 bool displayMessage = true)
        {
            return CopyDatabase(dbSource,
                                dbTarget,
                                tables,
                                SQLType.SQLite,
                                SQLType.MySQL,
                                displayMessage);
        }

        /// <summary>
        /// Fixes the direction as MySQL to SQLite; SyncFromSharedMySql calls it with displayMessage
        /// false.
        /// </summary>
        public static bool CopyToLocalDatabase(MySqlConnector dbSource,
                                               SQLiteConnector dbTarget,
                                               Tables tables,
                                               bool displayMessage = true)
        {
            return CopyDatabase(dbSource,
                                dbTarget,
                                tables,
                                SQLType.MySQL,
                                SQLType.SQLite,
                                displayMessage);
        }

        /// <summary>
        /// Replaces the selected tables in dbTarget with the content of dbSource. After an optional
        /// Yes/No confirmation it adds the embedding column to the target if needed. It then reads
        /// each selected table with SELECT *, queues a DELETE plus batched INSERTs per table, and
        /// sends the whole list to the target in one UpdateTable call. Returns false for null
        /// connectors, a declined dialog, a source read error, an exception or a failed write.
        /// </summary>
        private static bool CopyDatabase(SQLAbsConnector dbSource,
                                         SQLAbsConnector dbTarget,
                                         Tables tables,
                                         SQLType sourceType,
                                         SQLType targetType,
                                         bool displayMessage)
        {
            // Counts NodeColorData rows only, whatever tables are selected, and reads the count by
            // position, so the ID alias does not matter. An empty result or an unparsable value
            // gives 0.
            int GetNumNodes(SQLAbsConnector connector)
            {
                var query = $"SELECT COUNT(*) AS {Column.ID} "
                          + $"FROM {Tables.NodeColorData}";

                using (var dt = connector.GetTable(query))
                {
                    if (dt == null || dt.Rows.Count == 0 || dt.Rows[0].ItemArray.Length == 0)
                    {
                        return 0;
                    }

                    int.TryParse(dt.Rows[0].ItemArray[0].ToString(), out var count);
                    return count;
                }
            }
            if (dbSource is null || dbTarget is null)
            {
                return false;
            }

            var result = true;

            try
            {
                // Do copy
                if (displayMessage)
                {
                    var numNodesSourceDb = GetNumNodes(dbSource);
                    var numNodesTargetDb = GetNumNodes(dbTarget);
                    var mContinue = MessageBox.Show(string.Format(Resources.ColorProvider_CopyDatabaseConfirmFormat,
                                                                  sourceType,
                                                                  targetType,
                                                                  numNodesSourceDb,
                                                                  numNodesTargetDb),
                                                    Resources.Preferences_CopySqlDatabaseCaption,
                                                    MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question);
                    if (mContinue == DialogResult.No)
                    {
                        return false;
                    }
                }

                // Ensure the iconsloader table has the embedding column, so it is copied along
                // with the rest of the icon table (otherwise rows are written with the embedding
                // column missing and insert fails).
                if (tables.HasFlag(Tables.NodeIconData))
                {
                    EnsureIconEmbeddingColumn(dbTarget);
                }

                // Statements and parameters from all tables accumulate here. paramIndex is shared
                // across tables, so parameter names stay unique within the single batch.
                var queries = new List<string>();
                var parameters = new List<DbParameter>();
                var paramIndex = 0;
                // Tables is read as a set of flags: All, None and Options are skipped explicitly,
                // and every other value is copied when its bit is set in tables.
                foreach (Tables tb in Enum.GetValues(typeof(Tables)))
                {
                    if (tb == Tables.All || tb == Tables.None
                        || tb == Tables.Options)
                    {
                        continue;
                    }
                    if (!tables.HasFlag(tb))
                    {
                        continue;
                    }

                    using (var sourceQuery = dbSource.GetTable($"SELECT * FROM {tb}"))
                    {
                        // A source read failure shows up in LastError rather than as an exception.
                        // One failed table stops the loop and cancels the write, so the target is
                        // not touched.
                        if (dbSource.LastError != null)
                        {
                            result = false;
                            break;
                        }

                        AppendReplaceTableQueries(sourceQuery, dbTarget, tb, queries, parameters, ref paramIndex);
                    }
                }

                // No statements are sent when no table was selected or a read failed.
                if (result && queries.Count > 0)
                {
                    result = dbTarget.UpdateTable(queries, parameters.ToArray());
                }
            }
            catch (Exception e)
            {
                // This error box appears even when displayMessage is false, so a silent copy such
                // as SyncFromSharedMySql can still show a dialog when an exception occurs.
                result = false;
                Logging.Instance.Error(e);
                MessageBox.Show(e.Message, Resources.Preferences_CopySqlDatabaseCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (displayMessage)
            {
                MessageBox.Show(result ? Resources.ColorProvider_DatabaseUpdated : Resources.ColorProvider_DatabaseCopyFailed,
                    Resources.Preferences_CopySqlDatabaseCaption,
                    MessageBoxButtons.OK,
                    result ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }

            return result;
        }

        /// <summary>
        /// Read-only синк: MySQL як джерело істини для NodeColorData,
        /// локальний SQLite — кеш.
        /// </summary>
        public static bool SyncFromSharedMySql(string host, string port, string user,
                                               string password, string database,
                                               string sqliteDbPath)
        {
            if (string.IsNullOrWhiteSpace(sqliteDbPath))
            {
                return false;
            }

            var mysqlConnector = new MySqlConnector(host, port, user, password, database, true);
            // An unreachable server or a missing node table returns false before anything local is
            // touched.
            if (!mysqlConnector.IsDatabaseAvalible
                || !mysqlConnector.IsTableExist(Tables.NodeColorData))
            {
                return false;
            }

            // Порожнє джерело повертає false, інакше синк стирає валідний локальний кеш.
            using (var probe = mysqlConnector.GetTable(
                $"SELECT 1 FROM {Tables.NodeColorData} LIMIT 1"))
            {
                if (probe == null || probe.Rows.Count == 0)
                {
                    return false;
                }
            }

            // Copies the node table and both icon tables without dialogs. Options is never copied,
            // so the local version record stays. The emptiness probe above covers NodeColorData
            // only; the two icon tables are copied whatever their row count.
            var sqliteConnector = new SQLiteConnector(sqliteDbPath);
            return CopyToLocalDatabase(mysqlConnector, sqliteConnector,
                Tables.NodeColorData | Tables.NodeIconData | Tables.NodeIconFonts,
                false);
        }

        /// <summary>
        /// Generates a batch of SQL statements and parameters to delete existing data from
        /// the target table and insert data from the source DataTable.
        /// </summary>
        /// <param name="source">The source DataTable containing data to insert.</param>
        /// <param name="dbTarget">The target database connector.</param>
        /// <param name="table">The target table name.</param>
        /// <param name="queries">List to append the generated SQL queries to.</param>
        /// <param name="parameters">List to append the generated parameters to.</param>
        /// <param name="paramIndex">Current index for parameter generation.</param>
        /// <param name="step">Number of rows to process per SQL statement (default: 250).</param>
        private static void AppendReplaceTableQueries(DataTable source,
                                                      SQLAbsConnector dbTarget,
                                                      Tables table,
                                                      List<string> queries,
                                                      List<DbParameter> parameters,
                                                      ref int paramIndex,
                                                      int step = 250)
        {
            // Delete existing table contents
            queries.Add($"DELETE FROM {table}");

            // Even for an empty source the DELETE above stays queued, so the target table ends up
            // empty.
            if (source.Rows.Count == 0)
            {
                return;
            }

            // Rows are cut into INSERT statements of step rows each. With the default 250, 600
            // rows give the ranges 0–250, 250–500 and 500–600, which makes three statements.
            for (var i = 0; i < source.Rows.Count; i += step)
            {
                var endIndex = Math.Min(i + step, source.Rows.Count);
                var insertQuery = BulkInsert(source, parameters, dbTarget, table, i, endIndex, ref paramIndex);
                if (!string.IsNullOrWhiteSpace(insertQuery))
                {
                    queries.Add(insertQuery);
                }
            }
        }

        /// <summary>
        /// Constructs a bulk INSERT query for a subset of rows from a DataTable.
        /// </summary>
        /// <param name="source">The source DataTable.</param>
        /// <param name="parameters">Collection of DbParameters to populate.</param>
        /// <param name="dbTarget">The target database connector.</param>
        /// <param name="table">The target table name.</param>
        /// <param name="startLimit">Starting row index (inclusive).</param>
        /// <param name="endtLimit">Ending row index (exclusive).</param>
        /// <param name="paramIndex">Current index for parameter generation.</param>
        /// <returns>The constructed INSERT query string.</returns>
        private static string BulkInsert(DataTable source,
                                         ICollection<DbParameter> parameters,
                                         SQLAbsConnector dbTarget,
                                         Tables table,
                                         int startLimit,
                                         int endtLimit,
                                         ref int paramIndex)
        {
            // The column list is taken from the source DataTable, so the target must have columns
            // of the same names; this is why CopyDatabase adds the embedding column to the target
            // first. Names are quoted with backticks, which both MySQL and SQLite accept.
            var sb = new StringBuilder();
            sb.AppendFormat("INSERT INTO `{0}` (", table);
            sb.Append("`" + source.Columns[0].ColumnName + "`");

            for (var i = 1; i < source.Columns.Count; i++)
            {
                sb.AppendFormat(", `{0}` ", source.Columns[i].ColumnName);
            }

            sb.Append(") VALUES ");

            // endtLimit is exclusive and is also capped at the row count.
            for (var i = startLimit; i < source.Rows.Count && i < endtLimit; i++)
            {
                sb.Append(" (");
                var row = source.Rows[i];

                for (var j = 0; j < source.Columns.Count; j++)
                {
                    if (j > 0)
                    {
                        sb.Append(",");
                    }

                    var column = source.Columns[j];
                    var colName = column.ColumnName;
                    var value = row[colName];

                    // A NULL cell is written inline and, through continue, does not advance
                    // paramIndex.
                    if (value is null || value == DBNull.Value)
                    {
                        sb.Append("NULL");
                        continue;
                    }

                    // Strings are always bound as parameters named after the column plus
                    // paramIndex, e.g. @Name12, so their text is never spliced into the SQL.
                    if (column.DataType == typeof(string))
                    {
                        sb.AppendFormat(" @{0}{1}", colName, paramIndex);
                        parameters.Add(dbTarget.GetDbParameter($"@{colName}{paramIndex}", $"{value}"));
                    }
                    else if (column.DataType == typeof(DateTime))
                    {
                        // A DateTime is spliced in as a double-quoted literal in yyyy-MM-dd
                        // HH:mm:ss form, so fractions of a second are dropped.
                        var dateTime = (DateTime)value;
                        sb.AppendFormat(" \"{0:yyyy-MM-dd HH:mm:ss}\"", dateTime);
                    }
                    else if (column.DataType == typeof(int))
                    {
                        sb.AppendFormat(" {0}", row.Field<int?>(colName) ?? 0);
                    }
                    else if (column.DataType == typeof(long))
                    {
                        sb.AppendFormat(" {0}", row.Field<long?>(colName) ?? 0L);
                    }
                    else if (column.DataType == typeof(byte[]) || column.DataType == typeof(object))
                    {
                        // Persist binary columns (e.g. the embedding BLOB) as SQL parameters so
                        // they are round-tripped to the target DB.
                        sb.AppendFormat("@{0}{1}", colName, paramIndex);
                        // Field<byte[]> casts the value, so an object-typed column that holds
                        // something other than a byte array throws here. CopyDatabase's catch
                        // turns that into a failed copy.
                        parameters.Add(dbTarget.GetDbParameter($"@{colName}{paramIndex}", row.Field<byte[]>(colName)));
                    }
                    else
                    {
                        // Any other type is formatted with the current culture and spliced in
                        // unquoted.
                        sb.AppendFormat("{0}", value);
                    }

                    // paramIndex advances once per non-null cell, whether or not a parameter was
                    // made. Example: starting at 10, a row (ID long, Name string, data NULL)
                    // writes ID inline (10→11), binds @Name11 (→12) and writes data as NULL (still
                    // 12).
                    paramIndex++;
                }

                sb.Append("),");
            }

            // Trim, then TrimEnd(','), removes the comma left after the last row's closing
            // parenthesis.
            return sb.ToString().Trim().TrimEnd(',');
        }

        /// <summary>
        /// Оновлює db_version в БД.
        /// </summary>
        public void UpdateDbVersion(long newDbVersion)
        {
            // This test reads the field, not DbVersion. While the field is still -1 the option is
            // written without comparing against the stored value; once a version is cached, only a
            // higher one is written.
            if (_dbVersion >= newDbVersion)
            {
                return;
            }
            UpdateOption(newDbVersion.ToString(), OptionId.colorprovider_version);
            // Cleared rather than set to newDbVersion, so the next DbVersion read returns what
            // actually reached the table.
            _dbVersion = -1;
        }

        private void UpdateOption(string data, OptionId option)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }
            var timestamp = UnixTime.GetNowUnixTimestamp();
            var par = new[] {
                Connector.GetDbParameter($"@{Column.DataName}", data)
            };

            string query;

            if (Connector is MySqlConnector)
            {
                query = $@"INSERT INTO {Tables.Options} " +
                       $@"(`{Column.ID}`, `{Column.DataName}`, `{Column.Data}`, `{Column.Updated}`) " +
                       $@"VALUES({(int)option}, '{option}', @{Column.DataName} ,{timestamp}) " +
                       $@"ON DUPLICATE KEY UPDATE `{Column.DataName}`='{option}', " +
                       $@"`{Column.Data}`= @{Column.DataName}, {Column.Updated}={timestamp};";
            }
            else
            {
                query = $@"INSERT OR REPLACE INTO {Tables.Options} " +
                        $@"({Column.ID}, {Column.DataName}, {Column.Data}, {Column.Updated}) " +
                        $@" VALUES({(int)option}, '{option}', @{Column.DataName} ,{timestamp}) ";
             }
            Connector.UpdateTable(query, par);
        }

        /// <summary>
        /// Reads the Data field of the row whose ID is the option's number. A missing table or row
        /// gives an empty string, which DbVersion then fails to parse and caches as 0.
        /// </summary>
        private string GetOption(OptionId option)
        {
            if (!Connector.IsTableExist(Tables.Options))
            {
                return string.Empty;
            }

            var query = $@"SELECT {Column.Data}, {Column.Updated} " +
                        $@" FROM {Tables.Options} " +
                        $@" WHERE {Column.ID}='{(int)option}';";

            using (var dt = Connector.GetTable(query))
            {
                var result = dt.AsEnumerable();
                return result.Any() ?
                    result.Select((row) => row.Field<string>(Column.Data)).First() :
                    string.Empty;
            }

        }
        /// <summary>
        /// Needs a non-empty string, since the last character is read directly. Callers check for
        /// blank input first. Both '\' and '/' count as separators; '\', which joins the trees'
        /// stored paths on every platform, is the one added.
        /// </summary>
        private static string AddLastSeparator(string path)
        {
            // Example: 'C:\A' becomes 'C:\A\', while 'C:\A/' is returned unchanged.
            if (path[path.Length - 1] != '\\'
                && path[path.Length - 1] != '/')
            {
                return path + '\\';
            }
            return path;
        }

        /// <summary>
        /// Escapes LIKE wildcards with '|', matching the ESCAPE '|' clauses.
        /// </summary>
        private static string EscapeLike(string value)
        {
            // '|' is doubled first; doing it last would also double the escapes added for '%' and
            // '_'. Example: 'a_b%|' becomes 'a|_b|%||'.
            return value.Replace("|", "||").Replace("%", "|%").Replace("_", "|_");
        }

        /// <summary>
        /// Removes one trailing '\' or '/' only: 'C:\A\' gives 'C:\A', 'C:\A\\' gives 'C:\A\', and
        /// 'C:\' gives 'C:'. Like AddLastSeparator, it reads the last character directly and so
        /// needs a non-empty string.
        /// </summary>
        private static string RemoveLastSeparator(string path)
        {
            if (path[path.Length - 1] == '\\'
                || path[path.Length - 1] == '/')
            {
                return path.Substring(0, path.Length - 1);
            }
            return path;
        }

        /// <summary>
        /// Brings the schema up to date in two phases. Repairs for missing tables and for the
        /// ImageKey and embedding columns run on every start. Then, only when the stored DbVersion
        /// is below currentDbVersion, a dialect-specific step runs: SQLite rebuilds both icon
        /// tables, and MySQL adds indexes. The new version is recorded after that step.
        /// </summary>
        private void UpdateDatabase(long currentDbVersion)
        {
            // 1) Створення відсутніх таблиць.
            var missing = Tables.None;
            // Without NodeColorData, all three tables are created. Otherwise only a missing
            // NodeIconFonts triggers creating both icon tables; NodeIconData on its own is never
            // checked.
            if (!Connector.IsTableExist(Tables.NodeColorData))
            {
                missing = Tables.NodeColorData | Tables.NodeIconData | Tables.NodeIconFonts;
            }
            else
            {
                if (!Connector.IsTableExist(Tables.NodeIconFonts))
                {
                    missing = Tables.NodeIconData | Tables.NodeIconFonts;
                }
            }
            if (missing != Tables.None)
            {
                var createQuery = Connector.GetCreatingQuery(missing);
                if (!string.IsNullOrWhiteSpace(createQuery))
                {
                    try
                    {
                        Connector.UpdateTable(createQuery);
                    }
                    catch (Exception e)
                    {
                        Logging.Instance.Error(e);
                    }
                }
            }

            // 2) Колонки поточних таблиць.
            if (!Connector.IsColumnExist(Tables.NodeColorData, Column.ImageKey))
            {
                // Rows that existed before the column get -1, the same value RemoveFont writes
                // when it detaches nodes from deleted icons.
                var column = new DbColumn(Column.ImageKey, ColumnType.BigInt)
                {
                    DefaultValue = "-1",  // Default value.
                    NotNull = true           // Not nullable to match MySQL
                };

                Connector.AddNewColumn(Tables.NodeColorData, column);
            }
            // Runs on every start, before the version check, so older stores gain the column even
            // when no migration is due.
            EnsureIconEmbeddingColumn(Connector);

            // Everything below runs only while the stored version is below currentDbVersion.
            if (DbVersion >= currentDbVersion)
            {
                return;
            }

            // 2.1 Зміна назви таблиці, перезапис id(стало унікальним)
            if (Connector is SQLiteConnector)
            {
                try
                {
                    // One script recreates both icon tables through _tmp copies with AUTOINCREMENT
                    // IDs, a UNIQUE data_svg_hash and the Name and font_id indexes. Existing rows
                    // sharing a non-null data_svg_hash violate the UNIQUE constraint during the
                    // copy. The fonts copy uses SELECT *, so the old NodeIconFonts must have
                    // exactly these five columns in this order.
                    var query = $@"
                        DROP INDEX IF EXISTS {Tables.NodeIconData}_{Column.ID};
                        DROP INDEX IF EXISTS {Tables.NodeIconFonts}_{Column.ID};
                        DROP TABLE IF EXISTS {Tables.NodeIconData}_tmp;
                        DROP TABLE IF EXISTS {Tables.NodeIconFonts}_tmp;

                        CREATE TABLE `{Tables.NodeIconData}_tmp` (
                            [{Column.ID}] INTEGER PRIMARY KEY AUTOINCREMENT,
                            [{Column.data_svg}] TEXT collate nocase,
                            [{Column.data_char}] Int DEFAULT 0,
                            [{Column.font_id}] INTEGER NOT NULL,
                            [{Column.Name}] TEXT DEFAULT NULL,
                            [{Column.data_svg_hash}] TEXT,
                            [{Column.embedding}] BLOB,
                            UNIQUE ([{Column.data_svg_hash}])
                        );

                        -- Явний список колонок: embedding гарантовано існує (EnsureIconEmbeddingColumn
                        -- вище), копіюємо і його — інакше перебудова губила б пораховані вектори.
                        INSERT INTO {Tables.NodeIconData}_tmp ({Column.ID}, {Column.data_svg}, {Column.data_char}, {Column.font_id}, {Column.Name}, {Column.data_svg_hash}, {Column.embedding})
                            SELECT {Column.ID}, {Column.data_svg}, {Column.data_char}, {Column.font_id}, {Column.Name}, {Column.data_svg_hash}, {Column.embedding} FROM {Tables.NodeIconData};
                        DROP TABLE {Tables.NodeIconData};
                        ALTER TABLE {Tables.NodeIconData}_tmp RENAME TO {Tables.NodeIconData};

                        CREATE TABLE `{Tables.NodeIconFonts}_tmp` (
                            [{Column.ID}] INTEGER PRIMARY KEY AUTOINCREMENT,
                            [{Column.Name}] TEXT collate nocase,
                            [{Column.font_data}] MediumBlob,
                            [{Column.font_data_hash}] TEXT,
                            [{Column.source}] TEXT collate nocase
                        );


                        INSERT INTO {Tables.NodeIconFonts}_tmp SELECT * FROM {Tables.NodeIconFonts};
                        DROP TABLE {Tables.NodeIconFonts};
                        ALTER TABLE {Tables.NodeIconFonts}_tmp RENAME TO {Tables.NodeIconFonts};

                        CREATE UNIQUE INDEX {Tables.NodeIconFonts}_{Column.Name} ON {Tables.NodeIconFonts}({Column.Name});
                        CREATE INDEX {Tables.NodeIconData}_{Column.font_id} ON {Tables.NodeIconData}({Column.font_id});
                    ";
                    Connector.UpdateTable(query);
                    // Runs when UpdateTable returns without throwing, whatever bool it returns. An
                    // exception skips it, so the rebuild is tried again on the next start.
                    UpdateDbVersion(currentDbVersion);
                }
                catch (Exception e)
                {
                    Logging.Instance.Error(e);
                }
            }
            else if (Connector is MySqlConnector)
            {
                // Each index is added only when INFORMATION_SCHEMA has no index named
                // {table}_{column}, so repeated runs do not try to add it twice.
                if (!MySqlIndexExists(Tables.NodeIconData, Column.font_id))
                {
                    try
                    {
                        Connector.UpdateTable(
                            $"ALTER TABLE {Tables.NodeIconData} ADD INDEX {Tables.NodeIconData}_{Column.font_id} ({Column.font_id});");
                    }
                    catch (Exception e)
                    {
                        Logging.Instance.Error(e, "Can't create index " + Tables.NodeIconData + "_" + Column.font_id);
                    }
                }
                if (!MySqlIndexExists(Tables.NodeIconFonts, Column.Name))
                {
                    try
                    {
                        Connector.UpdateTable(
                            $"ALTER TABLE {Tables.NodeIconFonts} ADD UNIQUE INDEX {Tables.NodeIconFonts}_{Column.Name} ({Column.Name});");
                    }
                    catch (Exception e)
                    {
                        // Unique index creation fails if existing data has duplicate names
                        Logging.Instance.Error(e, "Can't create unique index " + Tables.NodeIconFonts + "_" + Column.Name + " (possible duplicates Name)");
                    }
                }
                // The version is recorded even when an index could not be created. From then on
                // the version check returns early, so this block does not retry the failed index.
                UpdateDbVersion(currentDbVersion);
            }
        }

        /// <summary>
        /// Ensures that the icon data table has the embedding column.
        /// </summary>
        internal static void EnsureIconEmbeddingColumn(SQLAbsConnector connector)
        {
            // Static so that CopyDatabase can apply it to a target connector as well as to this
            // instance's own. A null connector or a missing icon table makes it a no-op.
            // LoadIconsWithoutEmbedding and ImportIconEmbeddingsFromDefault both look for rows
            // where this column IS NULL.
            try
            {
                if (connector is null || !connector.IsTableExist(Tables.NodeIconData))
                {
                    return;
                }

                if (connector.IsColumnExist(Tables.NodeIconData, Column.embedding))
                {
                    return;
                }

                var column = new DbColumn(Column.embedding, ColumnType.Blob);
                connector.AddNewColumn(Tables.NodeIconData, column);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, "Can't add column " + Tables.NodeIconData + "." + Column.embedding);
            }
        }

        /// <summary>
        /// Looks the index up by name in INFORMATION_SCHEMA.STATISTICS for the current schema. The
        /// name follows the {table}_{column} convention of the ALTER statements, and a null result
        /// reads as absent.
        /// </summary>
        private bool MySqlIndexExists(Tables table, Column indexName)
        {
            var query = "SELECT 1 FROM INFORMATION_SCHEMA.STATISTICS " +
                        $"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{table}' " +
                        $"AND INDEX_NAME = '{table}_{indexName}';";
            using (var dt = Connector.GetTable(query))
            {
                return dt?.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Імпортує стандартні іконки та шрифти це потрібно для того щоб
        /// Програма могла завантажуватись
        /// </summary>
        /// <param name="database"></param>
        public void ImportDefaultIcons(string database)
        {
            // The loader's current font list decides between two paths. A full import runs when no
            // fonts are known or one of the three names below is missing. Otherwise a repair runs
            // when some non-SVG font has no loaded FontFamily.
            var fonts = IconsLoader?.GetFonts(false) ?? Array.Empty<IconsLoader.FontData>();
            var fontNames = fonts.Select(f => f.Name);
            var isNeedToInitialize = !fonts.Any();
            string[] defaultFonts = { // three main fonts
                "Scince and Tehnology",
                "Transportation",
                "Landmark"
            };

            // Contains compares names ordinally and exactly, so a stored name that differs only in
            // letter case counts as missing and triggers a full import.
            isNeedToInitialize |= defaultFonts.Any(f => !fontNames.Contains(f));

            // This is a deferred LINQ query, re-evaluated by each Any, foreach and Select below.
            // Because SetFontFamily changes FontFamily, the warning lists only the fonts still
            // without a family after the loop.
            var emptyLoadingFonts = from f in fonts
                                    where f.Type != IconsLoader.IconType.SVG
                                          && f.FontFamily is null
                                    select f;

            if (isNeedToInitialize)
            {
                // The connector imports from the given database, then the font list is reloaded.
                Connector.ImportDefaultIcons(database);
                IconsLoader?.GetFonts(true);
            }
            else
            if (emptyLoadingFonts.Any())
            {
                // Returns at the first font whose family loads. The warning and the blob restore
                // run only when none of the fonts tried could load.
                foreach (var font in emptyLoadingFonts)
                {
                    IconsLoader?.SetFontFamily(font);
                    if (font.FontFamily != null)
                    {
                        return;
                    }
                }

                Logging.Instance.Warn("Missing fonts: " + string.Join(",", emptyLoadingFonts.Select(f => f.Name)));

                // Copies font blobs from the default database by matching Name, then reloads the
                // font list.
                RestoreFontBlobsFromDefault(database);
            }
        }

        /// <summary>
        /// Відновлює font_data і font_data_hash у NodeIconFonts з bundled default icons DB,
        /// зіставляючи записи за Name.
        /// </summary>
        /// <param name="defaultIconsDb">Шлях до bundled default icons SQLite DB.</param>
        public void RestoreFontBlobsFromDefault(string defaultIconsDb)
        {
            if (Connector is null || string.IsNullOrWhiteSpace(defaultIconsDb) || !File.Exists(defaultIconsDb))
            {
                return;
            }
            if (!Connector.IsTableExist(Tables.NodeIconFonts))
            {
                return;
            }

            // The default file is opened as a second SQLite connector and only its rows with
            // font_data present are read. Each such row updates the local font of the same Name,
            // so local fonts missing from the default file are left alone and default fonts
            // missing locally add nothing.
            var sourceConnector = new SQLiteConnector(defaultIconsDb);
            using (var source = sourceConnector.GetTable($"SELECT {Column.Name}, {Column.font_data}, {Column.font_data_hash} " +
                                                         $"FROM {Tables.NodeIconFonts} WHERE {Column.font_data} IS NOT NULL"))
            {
                if (source is null || source.Rows.Count == 0)
                {
                    return;
                }

                foreach (DataRow row in source.Rows)
                {
                    var name = row["Name"] as string;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }
                    var data = row["font_data"] as byte[];
                    if (data is null || data.Length == 0)
                    {
                        continue;
                    }
                    var hash = row["font_data_hash"] as string;

                    var query = $"UPDATE {Tables.NodeIconFonts} " +
                                $"SET {Column.font_data}=@blob, {Column.font_data_hash}=@hash " +
                                $"WHERE {Column.Name}=@name";
                    // A null hash is bound as DBNull, which sets font_data_hash to NULL. A failed
                    // update is logged, and the loop goes on with the next font.
                    if (!Connector.UpdateTable(query, new[]
                        {
                            Connector.GetDbParameter("@blob", data),
                            Connector.GetDbParameter("@hash", hash ?? (object)DBNull.Value),
                            Connector.GetDbParameter("@name", name)
                        }))
                    {
                        Logging.Instance.Error("RestoreFontBlobsFromDefault failed for '" + name + "': " + Connector.LastError?.Message);
                    }
                }

                // Refresh the cached font table so FontExists and icon matches see the new data blobs.
                if (source.Rows.Count > 0)
                {
                    IconsLoader?.GetFonts(true);
                }

                Logging.Instance.Info($"RestoreFontBlobsFromDefault: processed {source.Rows.Count} default font(s).");
            }
        }

        /// <summary>
        /// Перевірка шрифта на його наявність у базі
        /// </summary>
        /// <param name="fontHash"></param>
        /// <returns></returns>
        public bool FontExists(string fontHash)
        {
            // A font counts as present when some NodeIconFonts row has font_data_hash equal to
            // fontHash; otherwise GetFonId returns -1.
            return GetFonId(fontHash) >= 0;
        }

        /// <summary>
        /// Отримати Id шрифту за його хэшем
        /// </summary>
        /// <param name="fontHash"></param>
        /// <returns></returns>
        internal long GetFonId(string fontHash)
        {
            // Returns the ID of the first row with this hash, or -1 when there is none; a null
            // hash is searched as an empty string. StoreSvgToDatabase passes a set name here,
            // because SVG sets store their name in font_data_hash. Without an ORDER BY, which of
            // several equal hashes wins is not fixed.
            var queryCheck = $"SELECT ID FROM {Tables.NodeIconFonts} WHERE {Column.font_data_hash}=@fontHash LIMIT 1";
            var par = new[] { Connector.GetDbParameter("@fontHash", fontHash ?? string.Empty) };
            using (var table = Connector.GetTable(queryCheck, par))
            {
                if (table.Rows.Count > 0)
                {
                    return table.Rows[0].Field<long>(Column.ID);
                }
            }
            return -1;
        }

        /// <summary>
        /// Збержанння шрифта до бази
        /// </summary>
        /// <param name="name"></param>
        /// <param name="source"></param>
        /// <param name="data"></param>
        /// <param name="icons"></param>
        /// <returns></returns>
        public bool StoreFontToDatabase(string name, string source, byte[] data, List<IconsLoader.IconData> icons)
        {
            // The MD5 hash of the font bytes identifies the font: it is spliced into the INSERT
            // and then used to look up the new row's ID for the icons.
            var hash = Crypto.GetMD5Hash(data);
            var query = $"INSERT INTO {Tables.NodeIconFonts} ({Column.Name}, {Column.font_data},{Column.font_data_hash},{Column.source}) " +
                        $"VALUES (@{Column.Name},@{Column.Data},'{hash}',@{Column.source})";

            var par = Connector.GetDbParameter($"@{Column.Data}", data);


            par.DbType = System.Data.DbType.Binary;

            var fontParameters = new[]
            {
                par,
                Connector.GetDbParameter($"@{Column.Name}", name ?? string.Empty),
                Connector.GetDbParameter($"@{Column.source}", source ?? string.Empty)
            };

            if (Connector.UpdateTable(query, fontParameters))
            {
                // Looked up by hash instead of by a last-insert id, so if the same bytes were
                // stored earlier, the ID returned may belong to that earlier row.
                var rowid = GetFonId(hash);

                // All icons go in one multi-row INSERT, with char code and font ID inline as
                // numbers and names bound as @Name0, @Name1 and so on. icons must hold at least
                // one entry for the VALUES list to contain a row.
                var sb = new StringBuilder($"INSERT INTO {Tables.NodeIconData} ({Column.data_char}, {Column.font_id}, {Column.Name}) VALUES ");
                var i = 0;
                var parameters = new List<DbParameter>();
                foreach (var icon in icons)
                {
                    var iconName = $"@{Column.Name}{i}";
                    sb.AppendLine($" ({icon.CharCode}, {rowid},{iconName}),");

                    // Ім'я іконки передається параметром (екранує одинарні лапки).
                    parameters.Add(Connector.GetDbParameter(iconName, icon.Name));
                    i++;
                }
                query = sb.ToString().Trim().TrimEnd(',');
                sb.Clear();

                // Returns the result of the icon insert; the font row stays even if that insert
                // fails.
                return Connector.UpdateTable(query, parameters.ToArray());
            }


            return false;
        }

        /// <summary>
        /// Stores a named set of SVG icons. First it inserts one NodeIconFonts row with no
        /// font_data, whose font_data_hash holds the set name so GetFonId(name) can find it. Then
        /// it inserts one NodeIconData row per SVG not yet stored, identified by the MD5 of its
        /// data. Returns false when every icon is already stored, the set row cannot be inserted,
        /// GetFonId gives 0 or nothing new is left; otherwise the icon insert's result.
        /// </summary>
        public bool StoreSvgToDatabase(string name, string source, List<IconsLoader.IconData> icons)
        {
            var existingHashes = GetExistingSvgHashes(icons);

            // Skip insert when every incoming icon is already stored — the source row already exists.
            if (existingHashes.Count == icons.Count)
            {
                return false;
            }

            var query = $"INSERT INTO {Tables.NodeIconFonts} ({Column.Name}, {Column.font_data_hash}, {Column.source}) VALUES (@{Column.Name}, @{Column.font_data_hash}, @{Column.source})";
            var fontParameters = new[]
            {
                Connector.GetDbParameter($"@{Column.Name}", name ?? string.Empty),
                Connector.GetDbParameter($"@{Column.font_data_hash}", name ?? string.Empty),
                Connector.GetDbParameter($"@{Column.source}", source ?? string.Empty)
            };

            if (!Connector.UpdateTable(query, fontParameters))
            {
                return false;
            }

            var rowid = GetFonId(name);
            if (rowid == 0)
            {
                return false;
            }

            var sb = new StringBuilder($"INSERT INTO {Tables.NodeIconData} ({Column.data_svg}, {Column.data_svg_hash}, {Column.font_id}, {Column.Name}) VALUES ");
            var parameters = new List<DbParameter>();
            var i = 0;

            foreach (var icon in icons)
            {
                // existingHashes also filters within the batch: once the first copy of an SVG is
                // queued, its hash is added, so a second identical SVG in icons is skipped and the
                // batch respects the UNIQUE data_svg_hash.
                var hash = Crypto.GetMD5Hash(icon.Data);
                if (existingHashes.Contains(hash))
                {
                    continue;
                }

                existingHashes.Add(hash);

                var dataName = $"@{Column.Data}{i}";
                var iconName = $"@{Column.Name}{i}";
                // The hash is spliced in as a literal, while data and name are bound as @Data{i}
                // and @Name{i}.
                sb.AppendLine($"({dataName}, '{hash}', {rowid}, {iconName}),");
                parameters.Add(Connector.GetDbParameter(dataName, icon.Data));
                parameters.Add(Connector.GetDbParameter(iconName, icon.Name ?? string.Empty));
                i++;
            }

            if (parameters.Any())
            {
                query = sb.ToString().Trim().TrimEnd(',');
                sb.Clear();
                return Connector.UpdateTable(query, parameters.ToArray());
            }

            return false;
        }

        private HashSet<string> GetExistingSvgHashes(IEnumerable<IconsLoader.IconData> icons)
        {
            var uniqueSvgData = icons.Select(icon => icon.Data).Distinct().ToList();
            if (!uniqueSvgData.Any())
            {
                return new HashSet<string>();
            }

            var query = new StringBuilder($"SELECT {Column.data_svg_hash} FROM {Tables.NodeIconData} WHERE {Column.data_svg_hash} IN (");
            var parameters = new List<DbParameter>();

            for (var i = 0; i < uniqueSvgData.Count; i++)
            {
                var hash = Crypto.GetMD5Hash(uniqueSvgData[i]);
                var paramName = $"@p{i}";
                query.Append(paramName).Append(",");
                parameters.Add(Connector.GetDbParameter(paramName, hash));
            }

            // Removes the comma after the last placeholder.
            query.Length--;
            query.Append(")");

            var existingHashes = new HashSet<string>();
            using (var dt = Connector.GetTable(query.ToString(), parameters.ToArray()))
            {
                foreach (var row in dt.Rows)
                {
                    var hash = ((DataRow)row).ItemArray[0].ToString();
                    existingHashes.Add(hash);
                }
            }

            return existingHashes;
        }

        /// <summary>
        /// Отримати список всіх шрифтів або їх вказану категорію
        /// </summary>
        /// <param name="fontIds">Id бажаних категорій</param>
        /// <returns></returns>
        public DataTable GetFontIcons(params long[] fontIds)
        {
            var query = $"SELECT * FROM {Tables.NodeIconFonts} ";
            // With no IDs every font is returned. The IDs are longs, joined into the IN list as
            // digits.
            if (fontIds.Length > 0)
            {
                query += $" WHERE {Column.ID} IN ({string.Join(",", fontIds)})";
            }
            return Connector.GetTable(query);
        }

        /// <summary>
        /// Deletes a font and its icons in one script and detaches the nodes that use them. Order
        /// matters: nodes whose ImageKey points at the font's icons are reset to -1 before those
        /// icons are deleted, because the subquery needs the icons. Afterwards, rows with colour 0,
        /// ImageKey -1 and no files flag are pruned across the whole table, as OverrideColors does.
        /// A font ID of 0 is ignored.
        /// </summary>
        public void RemoveFont(long fontId)
        {
            if (fontId == 0L)
            {
                return;
            }

            var query = $"DELETE FROM {Tables.NodeIconFonts} WHERE {Column.ID}={fontId};";
            var iconsToRemove = $"SELECT {Column.ID} FROM {Tables.NodeIconData} WHERE {Column.font_id}={fontId}";
            query += $"UPDATE {Tables.NodeColorData} SET {Column.ImageKey} = -1 WHERE {Column.ImageKey} IN({iconsToRemove});";
            query += $"DELETE FROM {Tables.NodeIconData} WHERE {Column.font_id}={fontId};";
            query += $"DELETE FROM {Tables.NodeColorData} WHERE {Column.ColorIndex}=0 AND {Column.ImageKey}=-1 AND {Column.AreFilesInSubDirs}=0;";
            Connector.UpdateTable(query);
        }

        /// <summary>
        /// Надає дані шрифта з бази. При необхідності повертає дані з завантаженого файла
        /// </summary>
        /// <param name="fontId"></param>
        /// <returns></returns>
        public byte[] LoadFontFromDatabase(long fontId)
        {
            var query = $"SELECT {Column.font_data} FROM {Tables.NodeIconFonts} WHERE {Column.ID} = {fontId} ";

            using (var dt = Connector.GetTable(query))
            {
                // No row, or a NULL font_data, gives null. Otherwise the single selected column is
                // returned as a byte array.
                if (dt.Rows.Count > 0 && !dt.Rows[0].IsNull(Column.font_data.ToString()))
                {
                    return (byte[])dt.Rows[0].ItemArray[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Column list shared by the LoadIcons overloads. It leaves out embedding, so these reads
        /// also work where that column is missing.
        /// </summary>
        private static readonly string IconColumns = $"{Column.ID}, {Column.data_svg}, {Column.data_char}, {Column.font_id}, {Column.Name}, {Column.data_svg_hash}";


        /// <summary>
        /// Завантаження вказаних іконок шрифту
        /// </summary>
        /// <param name="font_id">Id шрифта</param>
        /// <param name="iconids">Id іконок. При пустому значені поверне всі іконки</param>
        /// <returns></returns>
        public DataTable LoadIcons(long font_id, params long[] iconids)
        {
            // A font ID of 0 gives null. With no icon IDs, every icon of the font is returned.
            if (font_id == 0L)
            {
                return null;
            }

            var query = $"SELECT {IconColumns} FROM {Tables.NodeIconData} WHERE {Column.font_id} = {font_id} ";
            if (iconids.Length > 0)
            {
                query += $" AND {Column.ID} IN({string.Join(",", iconids)})";
            }

            return Connector.GetTable(query);
        }
        /// <summary>
        /// Завантаження вказаних іконок усіх шрифтів
        /// </summary>
        /// <param name="name">Назва іконок.</param>
        /// <returns></returns>
        public DataTable LoadIcons(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // '%' is removed so the input adds no wildcards of its own, then the name is wrapped
            // as '%name%' for a substring match, so 'car' also finds 'racecar'. '_' still matches
            // any single character, since no ESCAPE clause is given.
            name = name.Replace("%", string.Empty);
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var query = $"SELECT {IconColumns} FROM {Tables.NodeIconData} WHERE {Column.Name} LIKE @nameFilter";

            var par = Connector.GetDbParameter("@nameFilter", $"%{name}%");
            return Connector.GetTable(query, new[] { par });
        }

        public DataTable LoadIcons(string[] names, bool exact)
        {
            if (names is null || names.Length == 0)
            {
                return null;
            }

            var cleanedNames = names.Where(n => !string.IsNullOrWhiteSpace(n))
                                    .Select((n, i) => n.Replace("%", string.Empty))
                                    .ToList();
            if (cleanedNames.Count == 0)
            {
                return null;
            }

            string query;
            DbParameter[] parameters;
            if (exact)
            {
                var nameParameters = cleanedNames.Select((n, i) => Connector.GetDbParameter("@name" + i, n)).ToArray();
                var inClause = string.Join(", ", nameParameters.Select(p => p.ParameterName));
                query = $"SELECT {IconColumns} FROM {Tables.NodeIconData} WHERE {Column.Name} IN ({inClause})";
                parameters = nameParameters;
            }
            else
            {
                var nameParameters = cleanedNames.Select((n, i) => Connector.GetDbParameter("@nameFilter" + i, $"%{n}%")).ToArray();
                var whereClause = string.Join(" OR ", nameParameters.Select(p => Column.Name + " LIKE " + p.ParameterName));
                query = $"SELECT {IconColumns} FROM {Tables.NodeIconData} WHERE {whereClause}";
                parameters = nameParameters;
            }

            return Connector.GetTable(query, parameters);
        }

        /// <summary>
        /// Null or empty input gives null. The IDs are spliced into the IN list as digits.
        /// </summary>
        public DataTable LoadIcons(long[] iconids)
        {
            if (iconids is null || iconids.Length == 0)
            {
                return null;
            }

            var query = $"SELECT {IconColumns} FROM {Tables.NodeIconData} WHERE {Column.ID} IN({string.Join(",", iconids)}) ";
            return Connector.GetTable(query);
        }

        /// <summary>
        /// Reports whether the icon table has the embedding column.
        /// </summary>
        public bool HasIconEmbeddingColumn()
        {
            return Connector.IsColumnExist(Tables.NodeIconData, Column.embedding);
        }

        /// <summary>
        /// Returns a batch of icons that do not have an embedding yet.
        /// </summary>
        public DataTable LoadIconsWithoutEmbedding(int limit, ICollection<long> excludeIds)
        {
            // Pages through icons that lack an embedding, in ID order. The LEFT JOIN keeps icons
            // whose font row is missing, with FontName then null. IDs in excludeIds are left out;
            // without them, rows whose embedding stays NULL would come back first on every call.
            // limit and the IDs are numeric and spliced in.
            var iconTable = Tables.NodeIconData;
            var fontTable = Tables.NodeIconFonts;
            // FontName — назва шрифта (NodeIconFonts.Name), не NodeIconData.Name.
            var query = $"SELECT {iconTable}.{Column.ID}, {iconTable}.{Column.data_svg}, {iconTable}.{Column.data_char}, {iconTable}.{Column.font_id}, " +
                        $"{iconTable}.{Column.Name}, {iconTable}.{Column.data_svg_hash}, {fontTable}.{Column.Name} AS FontName " +
                        $"FROM {iconTable} LEFT JOIN {fontTable} ON {fontTable}.{Column.ID} = {iconTable}.{Column.font_id} " +
                        $"WHERE {iconTable}.{Column.embedding} IS NULL";

            if (excludeIds != null && excludeIds.Count > 0)
            {
                query += $" AND {iconTable}.{Column.ID} NOT IN({string.Join(",", excludeIds)})";
            }

            query += $" ORDER BY {iconTable}.{Column.ID} LIMIT {limit}";

            return Connector.GetTable(query);
        }

        /// <summary>
        /// Returns all icon embeddings that are stored as non-null.
        /// </summary>
        public DataTable LoadIconEmbeddings()
        {
            // Reads every stored vector in one query, without paging.
            var query = $"SELECT {Column.ID}, {Column.embedding} FROM {Tables.NodeIconData} WHERE {Column.embedding} IS NOT NULL";
            return Connector.GetTable(query);
        }

        /// <summary>
        /// Returns the ids of the icons whose stored embedding equals the given one.
        /// Returns null when the stored embeddings could not be read.
        /// </summary>
        public HashSet<long> GetStoredIconEmbeddings(IList<IconEmbeddingUpdate> updates)
        {
            // Null or empty input gives an empty set, not null; null is reserved for a failed
            // read.
            var stored = new HashSet<long>();
            if (updates is null || updates.Count == 0)
            {
                return stored;
            }

            var embeddingsById = new Dictionary<long, byte[]>();
            // Entries without an embedding are skipped, and a later entry for the same IconId
            // replaces an earlier one.
            foreach (var update in updates.Where(u => u?.Embedding != null))
            {
                embeddingsById[update.IconId] = update.Embedding;
            }

            if (embeddingsById.Count == 0)
            {
                return stored;
            }

            var query = $"SELECT {Column.ID}, {Column.embedding} FROM {Tables.NodeIconData} " +
                        $"WHERE {Column.ID} IN({string.Join(",", embeddingsById.Keys)}) AND {Column.embedding} IS NOT NULL";
            using (var dt = Connector.GetTable(query))
            {
                // A null table and an error recorded on the connector both count as a failed read.
                if (dt is null || Connector.LastError != null)
                {
                    return null;
                }

                foreach (DataRow row in dt.Rows)
                {
                    var iconId = Convert.ToInt64(row[Column.ID.ToString()]);
                    var storedEmbedding = row[Column.embedding.ToString()] as byte[];
                    // The comparison is byte-for-byte through SequenceEqual, so an icon whose
                    // stored vector differs from the update is not included.
                    if (storedEmbedding != null
                        && embeddingsById.TryGetValue(iconId, out var expectedEmbedding)
                        && storedEmbedding.SequenceEqual(expectedEmbedding))
                    {
                        stored.Add(iconId);
                    }
                }
            }
            return stored;
        }

        /// <summary>
        /// Batch-updates embeddings for multiple icons.
        /// </summary>
        public bool UpdateIconEmbeddings(IList<IconEmbeddingUpdate> updates)
        {
            // Null or empty input counts as success.
            if (updates is null || updates.Count == 0)
            {
                return true;
            }

            var iconTable = Tables.NodeIconData;
            var fontTable = Tables.NodeIconFonts;
            var allOk = true;

            // Only updates that can be matched are kept: each needs a non-empty embedding, plus a
            // font name for font icons (CharCode > 0) or a hash for SVG icons. Dropped entries
            // have no effect on the result.
            var validUpdates = updates.Where(u => u != null && u.Embedding != null && u.Embedding.Length > 0
                && (u.CharCode > 0 ? !string.IsNullOrWhiteSpace(u.FontName) : !string.IsNullOrWhiteSpace(u.SvgHash))).ToList();

            // Works in batches of EmbeddingUpdateBatch: 230 valid updates give batches of 100, 100
            // and 30, with one UPDATE each. Parameter names restart at 0 in every batch because
            // each batch is its own statement.
            for (var batchStart = 0; batchStart < validUpdates.Count; batchStart += EmbeddingUpdateBatch)
            {
                var batch = validUpdates.Skip(batchStart).Take(EmbeddingUpdateBatch).ToList();

                var sbWhen = new StringBuilder();
                var sbIds = new List<string>();
                var parameters = new List<DbParameter>();

                for (var i = 0; i < batch.Count; i++)
                {
                    var u = batch[i];
                    var paramName = $"@{Column.embedding}{i}";
                    sbWhen.Append($"WHEN {u.IconId} THEN {paramName} ");
                    var embParam = Connector.GetDbParameter(paramName, u.Embedding);
                    embParam.DbType = System.Data.DbType.Binary;
                    parameters.Add(embParam);
                    if (u.CharCode > 0)
                    {
                        // Font-based icon: match by char code + font id + font name
                        var fontParam = $"@font{i}";
                        sbIds.Add($"({Column.ID} = {u.IconId} AND {Column.data_char} = {u.CharCode} AND {Column.font_id} = {u.FontId} " +
                                  $"AND {Column.font_id} IN (SELECT {fontTable}.{Column.ID} FROM {fontTable} WHERE {fontTable}.{Column.Name} = {fontParam}))");
                        parameters.Add(Connector.GetDbParameter(fontParam, u.FontName));
                    }
                    else
                    {
                        // SVG icon: match by hash
                        var hashParam = $"@hash{i}";
                        sbIds.Add($"({Column.ID} = {u.IconId} AND {Column.data_svg_hash} = {hashParam})");
                        parameters.Add(Connector.GetDbParameter(hashParam, u.SvgHash));
                    }
                }

                // CASE ID picks each row's own parameter, and the WHERE admits only IDs that have
                // a WHEN, so the CASE, which has no ELSE, never meets an unlisted row. The extra
                // conditions write an embedding only if the row still has the expected char code,
                // font ID and font name, or SVG hash; a row that has changed is left as it is.
                var query = $"UPDATE {iconTable} SET {Column.embedding} = CASE {Column.ID} {sbWhen}END " +
                            $"WHERE {string.Join(" OR ", sbIds)}";

                // A failed batch makes the result false, but later batches still run and earlier
                // ones stay written.
                if (!Connector.UpdateTable(query, parameters.ToArray()))
                {
                    allOk = false;
                }
            }

            return allOk;
        }

        /// <summary>
        /// Carries one embedding together with the values UpdateIconEmbeddings uses to check that
        /// the target row is still the same icon. ImportIconEmbeddingsFromDefault builds these from
        /// local rows and fills Embedding from the default database.
        /// </summary>
        public sealed class IconEmbeddingUpdate
        {
            /// <summary>
            /// Selects the row both in the CASE and in its WHERE guard.
            /// </summary>
            public long IconId;
            public long FontId;
            public long CharCode; // >0 for font icons, 0 for SVG icons
            public string FontName; // font name for font icons
            public string SvgHash; // hash for SVG icons
            /// <summary>
            /// Written to the BLOB as-is, and only when non-empty.
            /// </summary>
            public byte[] Embedding;
        }

        /// <summary>
        /// Імпортує вбудовування (embedding) з bundled default icons DB у записи, що їх ще не мають.
        /// Зіставлення — за назвою шрифта і кодом символу, або за SVG-хешем.
        /// No-op, якщо немає default файла або колонки embedding.
        /// </summary>
        /// <param name="defaultIconsDb">Шлях до bundled default SQLite icons DB.</param>
        /// <returns>Кількість імпортованих embeddings; 0 — нічого не знайдено/не оновлено.</returns>
        public int ImportIconEmbeddingsFromDefault(string defaultIconsDb)
        {
            if (string.IsNullOrWhiteSpace(defaultIconsDb)
                || !File.Exists(defaultIconsDb)
                || !HasIconEmbeddingColumn())
            {
                return 0;
            }

            var iconTable = Tables.NodeIconData;
            var fontTable = Tables.NodeIconFonts;
            // The inner JOIN leaves out local icons whose font row is missing, so they never get a
            // match key.
            var query = $"SELECT {iconTable}.{Column.ID}, {iconTable}.{Column.data_char}, {iconTable}.{Column.font_id}, " +
                        $"{iconTable}.{Column.data_svg_hash}, {fontTable}.{Column.Name} AS FontName " +
                        $"FROM {iconTable} JOIN {fontTable} ON {fontTable}.{Column.ID} = {iconTable}.{Column.font_id} " +
                        $"WHERE {iconTable}.{Column.embedding} IS NULL";

            // Keys compare ignoring case, so font names or hashes that differ only in letter case
            // still match.
            var localIcons = new Dictionary<string, IconEmbeddingUpdate>(StringComparer.OrdinalIgnoreCase);
            var localFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            string GetIconMatchKey(string fontName, long charCode, string svgHash)
            {
                if (charCode > 0)
                {
                    return string.IsNullOrWhiteSpace(fontName)
                        ? null
                        : fontName + "\u0001" + charCode;
                }
                return string.IsNullOrWhiteSpace(svgHash) ? null : "svg\u0001" + svgHash;
            }

            using (var localTable = Connector.GetTable(query))
            {
                if (localTable is null)
                {
                    return 0;
                }

                foreach (DataRow row in localTable.Rows)
                {
                    var update = new IconEmbeddingUpdate
                    {
                        IconId = Convert.ToInt64(row["ID"]),
                        FontId = Convert.ToInt64(row["font_id"]),
                        CharCode = row["data_char"] is DBNull ? 0 : Convert.ToInt64(row["data_char"]),
                        FontName = row["FontName"] as string,
                        SvgHash = row["data_svg_hash"] as string
                    };

                    var key = GetIconMatchKey(update.FontName, update.CharCode, update.SvgHash);
                    if (key is null)
                    {
                        continue;
                    }

                    // When two local rows share a key the later one wins, so only that row can
                    // receive an embedding.
                    localIcons[key] = update;
                    if (!string.IsNullOrWhiteSpace(update.FontName))
                    {
                        localFamilies.Add(update.FontName);
                    }
                }
            }

            // The join gives every local row a FontName, so SVG set names are collected here as
            // well and narrow the default query in the same way.
            if (localIcons.Count == 0 || localFamilies.Count == 0)
            {
                return 0;
            }

            // The default file is opened as SQLite; if it has no embedding column, there is
            // nothing to import.
            var defaultConnector = new SQLiteConnector(defaultIconsDb);
            if (!defaultConnector.IsColumnExist(iconTable, Column.embedding))
            {
                return 0;
            }

            // Parameterize the family list.
            var families = localFamilies.ToList();
            var parameters = new List<DbParameter>();
            // One parameter per local family, @font0, @font1 and so on, so only default rows from
            // families that exist locally are read.
            for (var i = 0; i < families.Count; i++)
            {
                parameters.Add(defaultConnector.GetDbParameter($"@font{i}", families[i]));
            }

            var defaultQuery = $"SELECT {iconTable}.{Column.data_char}, {iconTable}.{Column.data_svg_hash}, " +
                               $"{iconTable}.{Column.embedding}, {fontTable}.{Column.Name} AS FontName " +
                               $"FROM {iconTable} JOIN {fontTable} ON {fontTable}.{Column.ID} = {iconTable}.{Column.font_id} " +
                               $"WHERE {iconTable}.{Column.embedding} IS NOT NULL " +
                               $"AND {fontTable}.{Column.Name} IN ({string.Join(",", parameters.Select(p => p.ParameterName))})";

            var matched = new List<IconEmbeddingUpdate>();
            using (var defaultTable = defaultConnector.GetTable(defaultQuery, parameters.ToArray()))
            {
                if (defaultTable is null)
                {
                    return 0;
                }

                foreach (DataRow row in defaultTable.Rows)
                {
                    var charCode = row["data_char"] is DBNull ? 0 : Convert.ToInt64(row["data_char"]);
                    var key = GetIconMatchKey(row["FontName"] as string, charCode, row["data_svg_hash"] as string);
                    // A default row counts only when its key matches a local icon still lacking an
                    // embedding and its vector is non-empty. The local object then takes the
                    // vector and joins the update list.
                    if (key != null && localIcons.TryGetValue(key, out var local))
                    {
                        var embedding = row["embedding"] as byte[];
                        if (embedding != null && embedding.Length > 0)
                        {
                            local.Embedding = embedding;
                            matched.Add(local);
                        }
                    }
                }
            }

            if (matched.Count == 0)
            {
                return 0;
            }

            // The value returned is the number of matches, not UpdateIconEmbeddings's bool result,
            // whose guards may still skip rows.
            UpdateIconEmbeddings(matched);
            return matched.Count;
        }

        /// <summary>
        /// Returns the distinct ImageKey values above 0, ordered by how many node rows use each,
        /// most used first; ties come back in no fixed order. ImageKey holds icon IDs, as
        /// RemoveFont's subquery against NodeIconData.ID shows, so the values returned are those
        /// icon IDs.
        /// </summary>
        public long[] GetMostUsedFonts()
        {
            long[] fonts;

            var query = $"SELECT {Column.ImageKey} FROM {Tables.NodeColorData} WHERE {Column.ImageKey}> 0" +
                        $" GROUP BY {Column.ImageKey} ORDER BY COUNT({Column.ImageKey}) DESC; ";
            var lst = new List<long>();
            using (var dt = Connector.GetTable(query))
            {
                foreach (DataRow row in dt.Rows)
                {
                    var imgKey = row.Field<long>(Column.ImageKey);
                    lst.Add(imgKey);
                }
                fonts = lst.ToArray();
                return fonts;
            }
        }
    }
}
