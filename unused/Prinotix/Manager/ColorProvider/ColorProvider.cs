using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using ColorProvider.Connectors;
using Prinotix.Manager.ColorProvider.Models;
using global::ColorProvider.Models.Enums;
using Prinotix.Manager.ColorProvider.Contracts;
using Prinotix.Manager.ColorProvider.Models.Dto;
using Prinotix.Manager.ColorProvider.Models.Enums;
using Prinotix.Proxy;

namespace Prinotix.Manager.ColorProvider
{

    /// <summary>
    ///     This class manage a database of ColorProvider
    /// </summary>
    public class ColorProvider : IColorProvider
    {
        /// <summary>
        ///     The OptionId enumeration
        /// </summary>
        private enum OptionId
        {
            /// <summary>
            ///     The Cache Option Id
            /// </summary>
            cache = 1,

            /// <summary>
            ///     The DbVersion Option Id
            /// </summary>
            version = 2
        }

        /// <summary>
        ///     The ColorProvider connector object
        /// </summary>
        private readonly SQLAbsConnector _connector;
        /// <summary>
        /// The database version of sqlite.
        /// </summary>
        public long DbVersion
        {
            get
            {
                if (_dbVersion > -1)
                {
                    return _dbVersion;
                }
                // A stored option "3" gives 3. After this first read, later calls return the
                // cached value without querying.
                long.TryParse(GetOption(OptionId.version), out _dbVersion);
                return _dbVersion;
            }
        }
        private long _dbVersion = -1;

        #region Singleton

        /// <summary>
        /// ColorProvider method.
        /// </summary>
        /// <param name="connector">
        /// The connector sqlAbsConnector type database object.
        /// </param>
        /// <param name="currentDbVersion">
        /// The current database version, of deal DataBase upgrade problem.
        /// </param>
        public ColorProvider(SQLAbsConnector connector, long currentDbVersion)
        {
            _connector = connector;
            // The tag table must exist before anything else, because every public method queries
            // it.
            if (!IsDataBaseInitialized())
            {
                InitializeDataBase();
            }
            // The options table is created only when it is missing, and the version is written
            // only then. An existing database therefore keeps its stored version rather than being
            // stamped with currentDbVersion.
            if (!_connector.IsTableExist(Models.Enums.Table.Options))
            {
                CreateOptionTable();
                // Here the cached version is still -1, so any version of 0 or more passes the
                // check in UpdateDbVersion and is written.
                UpdateDbVersion(currentDbVersion);
            }
        }
        #endregion

        #region Public accessors 

        /// <summary>
        ///     Gets the node color data by path.
        /// </summary>
        /// <param name="path">The path of the node as string</param>
        /// <param name="dbIndex"></param>
        /// <returns>
        ///     The <see cref="NodeColorDataDto" />.
        /// </returns>
        public NodeColorDataDto GetByPath(string path, long dbIndex)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            NodeColorDataDto nodeColor = null;
            string fullPath;
            // Paths are stored either with or without a trailing separator, so both spellings are
            // tried. "C:\a" is looked up as "C:\a" and "C:\a\". "C:\a/" is looked up as "C:\a" and
            // "C:\a/".
            if (path[path.Length - 1] != Path.DirectorySeparatorChar
                && path[path.Length - 1] != '/')
            {
                fullPath = path + Path.DirectorySeparatorChar;
            }
            else
            {
                fullPath = path;
                path = path.Substring(0, path.Length - 1);
            }
            var param = new[] {
                _connector.GetDbParameter($"@{Column.Path}", path),
                _connector.GetDbParameter($"@full{Column.Path}", fullPath),
                _connector.GetDbParameter($"@{Column.DbIndex}", dbIndex)
            };
            // The Path column is declared nocase and compared with LIKE, so the match ignores
            // case. With ESCAPE '|', a '|' in a path makes the character after it literal.
            string query = $"SELECT  `{Column.DbIndex}`, `{Column.ColorIndex}`, `{Column.AreFilesInSubDirs}`, `{Column.IsOverrideColor}`, `{Column.Path}`, `{Column.TreeType}` "
                + $"FROM `{Table.NodeColorData}` "
                + $"WHERE (`{Column.Path}` LIKE @{Column.Path} ESCAPE '|' OR `{Column.Path}` LIKE @full{Column.Path} ESCAPE '|') "
                + $"AND `{Column.DbIndex}` = @{Column.DbIndex}";
            try
            {
                DataTable nodeData = _connector.GetTable(query, param);
                // If both spellings are stored, only the first row returned is used.
                if (nodeData.Rows.Count > 0)
                {
                    DataRow colorNode = nodeData.Rows[0];
                    nodeColor = new NodeColorDataDto
                    {
                        DbIndex = colorNode.Field<long>(Column.DbIndex.ToString()),
                        ColorIndex = colorNode.Field<long>(Column.ColorIndex.ToString()),
                        AreFilesInSubDirs = Convert.ToBoolean(colorNode.Field<object>(Column.AreFilesInSubDirs.ToString())),
                        IsOverrideColor = Convert.ToBoolean(colorNode.Field<object>(Column.IsOverrideColor.ToString())),
                        Path = colorNode.Field<string>(Column.Path.ToString()),
                        TreeType = (TreeViewType)colorNode.Field<long>(Column.TreeType.ToString())
                    };
                }
            }
            catch (Exception)
            {
                /* This method assumes that database connection
                 * is actually connity estabilished.
                 * If not, it's just gonna return null*/
            }
            return nodeColor;
        }

        /// <summary>
        ///     Gets the node subs by path.
        /// </summary>
        /// <param name="path">The path of the node as string</param>
        /// <param name="dbIndex"></param>
        /// <returns>
        ///     An <see cref="IEnumerable{NodeColorDataDto}" />
        /// </returns>
        public IEnumerable<NodeColorDataDto> GetSubdirs(string path, long dbIndex)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var nodesColor = new List<NodeColorDataDto>();
            // Only the platform separator is checked here, not '/'. "C:\a" becomes the pattern
            // "C:\a\%". That pattern matches every descendant at any depth, but not the node
            // itself.
            if (path[path.Length - 1] != Path.DirectorySeparatorChar)
            {
                path = path + Path.DirectorySeparatorChar;
            }
            var param = new[] {
                _connector.GetDbParameter($"@{Column.Path}", path + "%"),
                _connector.GetDbParameter($"@{Column.DbIndex}", dbIndex)
            };
            string query = $"SELECT `{Column.DbIndex}`, `{Column.ColorIndex}`, `{Column.AreFilesInSubDirs}`, `{Column.IsOverrideColor}`, `{Column.Path}`, `{Column.TreeType}` "
                + $"FROM `{Table.NodeColorData}` "
                + $"WHERE `{Column.Path}` LIKE @{Column.Path} ESCAPE '|' "
                + $" AND `{Column.DbIndex}` = @{Column.DbIndex}";
            try
            {
                DataTable nodesData = _connector.GetTable(query, param);
                foreach (DataRow row in nodesData.Rows)
                {
                    nodesColor.Add(new NodeColorDataDto
                    {
                        DbIndex = row.Field<long>(Column.DbIndex.ToString()),
                        ColorIndex = row.Field<long>(Column.ColorIndex.ToString()),
                        AreFilesInSubDirs = Convert.ToBoolean(row.Field<object>(Column.AreFilesInSubDirs.ToString())),
                        IsOverrideColor = Convert.ToBoolean(row.Field<object>(Column.IsOverrideColor.ToString())),
                        Path = row.Field<string>(Column.Path.ToString()),
                        TreeType = (TreeViewType)row.Field<long>(Column.TreeType.ToString())
                    });
                }
            }
            catch (Exception)
            {
                /* This method assumes that database connection
                 * is actually connity estabilished.
                 * If not, it's just gonna return empty list. */
            }
            return nodesColor;
        }

        #endregion

        #region Public mutators

        /// <summary>
        /// Change the color of a colorful color node
        /// </summary>
        /// <param name="path">path of colorful color node</param>
        /// <param name="dbIndex"></param>
        /// <param name="newColor">colorIndex of new color</param>
        public void OverrideColors(string path, long dbIndex, int newColor)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string subPath;
            // The node itself is matched by exact path, and its descendants by the "path\%"
            // pattern. "C:\a" gives "C:\a" and "C:\a\%".
            if (path[path.Length - 1] != Path.DirectorySeparatorChar
                && path[path.Length - 1] != '/')
            {
                subPath = path + Path.DirectorySeparatorChar + "%";
            }
            else
            {
                subPath = path + "%";
                path = path.Substring(0, path.Length - 1);
            }
            var param = new[]
            {
                _connector.GetDbParameter($"@{Column.Path}", path),
                _connector.GetDbParameter($"@sub{Column.Path}", subPath),
                _connector.GetDbParameter($"@{Column.ColorIndex}", newColor),
                _connector.GetDbParameter($"@{Column.DbIndex}", dbIndex)
            };

            // The second statement removes rows left with colour 0 that do not carry
            // AreFilesInSubDirs, so setting newColor to 0 clears those tags. That DELETE has no
            // DbIndex condition, so it acts on every index.
            string query = $"UPDATE {Table.NodeColorData} "
                           + $"SET `{Column.ColorIndex}` = @{Column.ColorIndex} "
                           + $"WHERE (`{Column.Path}` LIKE @{Column.Path} ESCAPE '|' "
                           + $"OR `{Column.Path}` LIKE @sub{Column.Path} ESCAPE '|') "
                           + $"AND `{Column.DbIndex}` = @{Column.DbIndex} ; "
                           + $"DELETE FROM `{Table.NodeColorData}` "
                           + $"WHERE `{Column.ColorIndex}` = 0 AND `{Column.AreFilesInSubDirs}` = 0 ";
            // Failures are swallowed. The caller cannot tell whether the colour changed.
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                // do nothing            
            }
        }

        /// <summary>
        ///     Add a color tag.
        /// </summary>
        /// <param name="colorData">
        ///     The color data.
        /// </param>
        public void Add(NodeColorDataDto colorData)
        {
            if (colorData == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(colorData.Path))
            {
                return;
            }
            // The flags are sent as 0 or 1 to match the Bit columns. The tree type is sent as its
            // numeric value.
            var param = new[] {
                _connector.GetDbParameter($"@{Column.Path}", colorData.Path),
                _connector.GetDbParameter($"@{Column.DbIndex}", colorData.DbIndex),
                _connector.GetDbParameter($"@{Column.ColorIndex}", colorData.ColorIndex),
                _connector.GetDbParameter($"@{Column.AreFilesInSubDirs}", Convert.ToInt32(colorData.AreFilesInSubDirs)),
                _connector.GetDbParameter($"@{Column.IsOverrideColor}", Convert.ToInt32(colorData.IsOverrideColor)),
                _connector.GetDbParameter($"@{Column.TreeType}", (int)colorData.TreeType)
            };
            // (Path, DbIndex) is the primary key. Adding a second tag for the same path and index
            // raises an error, which the catch below swallows, so the existing row stays
            // unchanged.
            string query = $"INSERT INTO {Table.NodeColorData} " +
                           $"({Column.DbIndex}, {Column.ColorIndex}, {Column.AreFilesInSubDirs}, {Column.IsOverrideColor}, {Column.Path}, {Column.TreeType}) " +
                           $"VALUES(@{Column.DbIndex}, @{Column.ColorIndex}, @{Column.AreFilesInSubDirs}, @{Column.IsOverrideColor}, @{Column.Path}, @{Column.TreeType})";
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                /* Tihs method assumes that there is no problem in database connection.
                 * If not, it's just not going to executed correctly. 
                 * It gives no harmful way of crash stuff. so just doing nothing */
            }
        }

        /// <summary>
        ///     Remove a color tag by path and DB Index.
        /// </summary>
        /// <param name="path">The path a colorful node.</param>
        /// <param name="dbIndex"></param>
        public void Remove(string path, long dbIndex)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string fullPath;
            // Unlike RemoveCascade, this removes only the node's own row, under either spelling of
            // its path. Descendant tags are kept.
            if (path[path.Length - 1] != Path.DirectorySeparatorChar
                && path[path.Length - 1] != '/')
            {
                fullPath = path + Path.DirectorySeparatorChar;
            }
            else
            {
                fullPath = path;
                path = path.Substring(0, path.Length - 1);
            }

            var param = new[] {
                _connector.GetDbParameter($"@{Column.Path}", path),
                _connector.GetDbParameter($"@full{Column.Path}", fullPath),
                _connector.GetDbParameter($"@{Column.DbIndex}", dbIndex)
            };
            string query = $"DELETE FROM {Table.NodeColorData} "
                + $"WHERE ({Column.Path} LIKE @{Column.Path} ESCAPE '|' " +
                $"OR `{Column.Path}` LIKE @full{Column.Path} ESCAPE '|') " +
                $"AND `{Column.DbIndex}` = @{Column.DbIndex}";
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                /* This method asumes all database connection is working propery.
                   If not, it's just gonna failed. not crashing the app. just doing nothing */
            }
        }

        /// <summary>
        /// Copies a color tags of a node and all his subnodes to another new node.
        /// </summary>
        /// <param name="oldPath">The old path.</param>
        /// <param name="newPath">The new path.</param>
        /// <param name="oldDbIndex">The old database index.</param>
        /// <param name="newDbIndex">The new database index.</param>
        public void Copy(string oldPath, string newPath, long oldDbIndex, long newDbIndex)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                return;
            }

            if (string.IsNullOrEmpty(newPath))
            {
                return;
            }

            // oldSubPath selects descendants only. The trailing separator is stripped from oldPath
            // so the first INSERT can match the node row exactly.
            string oldSubPath;
            if (oldPath[oldPath.Length - 1] != Path.DirectorySeparatorChar
                && oldPath[oldPath.Length - 1] != '/')
            {
                oldSubPath = oldPath + Path.DirectorySeparatorChar + "%";
            }
            else
            {
                oldSubPath = oldPath + "%";
                oldPath = oldPath.Substring(0, oldPath.Length - 1);
            }

            DbParameter[] param = {
                _connector.GetDbParameter($"@full{Column.Path}", oldSubPath),
                _connector.GetDbParameter($"@old{Column.Path}", oldPath),
                _connector.GetDbParameter($"@new{Column.Path}", newPath),
                _connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex),
                _connector.GetDbParameter($"@new{Column.DbIndex}", newDbIndex)
            };

            // copy color node items
            string query = $"INSERT INTO `{Table.NodeColorData}` (`{Column.DbIndex}`, `{Column.ColorIndex}`, `{Column.AreFilesInSubDirs}`, `{Column.IsOverrideColor}`, `{Column.Path}`, `{Column.TreeType}`) " +
                          $"SELECT @new{Column.DbIndex}, `{Column.ColorIndex}`, `{Column.AreFilesInSubDirs}`, `{Column.IsOverrideColor}`, @new{Column.Path}, `{Column.TreeType}` FROM `{Table.NodeColorData}` " +
                          $"WHERE `{Column.Path}` LIKE @old{Column.Path} ESCAPE '|' " +
                          $"AND `{Column.DbIndex}` = @old{Column.DbIndex}; " +
                //copy all it's subnodes color node items
                          $"INSERT INTO `{Table.NodeColorData}` (`{Column.DbIndex}`, `{Column.ColorIndex}`, `{Column.AreFilesInSubDirs}`, `{Column.IsOverrideColor}`, `{Column.Path}`, `{Column.TreeType}`) " +
                          $"SELECT @new{Column.DbIndex}, `{Column.ColorIndex}`, `{Column.AreFilesInSubDirs}`, `{Column.IsOverrideColor}`,  @new{Column.Path} || REPLACE(`{Column.Path}`, @old{Column.Path}, '') , `{Column.TreeType}` FROM `{Table.NodeColorData}` " +
                          $"WHERE `{Column.Path}` LIKE @full{Column.Path} ESCAPE '|' " +
                          $"AND `{Column.DbIndex}` = @old{Column.DbIndex}; ";
            // If a copied (Path, DbIndex) already exists in the target index, the primary key
            // rejects it and the error is swallowed here. The source rows are never changed.
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                /* This method asumes all database connection is working propery.
                 * If not, it's just gonna failed. not crashing the app. just doing nothing */
            }
        }

        /// <summary>
        ///     Remove a color tag by path and DB Index and dependant items.
        /// </summary>
        /// <param name="path">
        ///     The path a colorful node.
        /// </param>
        /// <param name="dbIndex"></param>
        public void RemoveCascade(string path, long dbIndex)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // The separator is appended before "%", so this deletes every descendant of the node
            // but not the node's own row. Call Remove as well to clear the node.
            if (path[path.Length - 1] != Path.DirectorySeparatorChar)
            {
                path = path + Path.DirectorySeparatorChar;
            }
            var param = new[] {
                _connector.GetDbParameter($"@{Column.Path}", path + "%"),
                _connector.GetDbParameter($"@{Column.DbIndex}", dbIndex)
            };
            string query = $"DELETE FROM `{Table.NodeColorData}` "
                           + $"WHERE `{Column.Path}` LIKE @{Column.Path} ESCAPE '|' "
                           + $"AND `{Column.DbIndex}` = @{Column.DbIndex}";
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                /* This method asumes all database connection is working propery.
                             If not, it's just gonna failed. not crashing the app. just doing nothing */
            }
        }

        /// <summary>
        /// Change DbIndex of a colorful node and all his subnodes to another DbIndex.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="oldDbIndex">The old database index.</param>
        /// <param name="newDbIndex">The new database index.</param>
        public void UpdateDbIndex(string path, long oldDbIndex, long newDbIndex)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string subPath;
            // The pattern is built the same way as in OverrideColors: it matches the node plus all
            // of its descendants.
            if (path[path.Length - 1] != Path.DirectorySeparatorChar
                && path[path.Length - 1] != '/')
            {
                subPath = path + Path.DirectorySeparatorChar + "%";
            }
            else
            {
                subPath = path + "%";
                path = path.Substring(0, path.Length - 1);
            }
            var param = new[] {
                _connector.GetDbParameter($"@{Column.Path}", path),
                _connector.GetDbParameter($"@full{Column.Path}", subPath),
                _connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex),
                _connector.GetDbParameter($"@{Column.DbIndex}", newDbIndex)
            };

            // Rows are moved only out of oldDbIndex. Moving a row onto a (Path, DbIndex) pair that
            // already exists violates the primary key, and the whole UPDATE fails silently.
            string query = $"UPDATE {Table.NodeColorData} "
                           + $"SET `{Column.DbIndex}` = @{Column.DbIndex} "
                           + $"WHERE (`{Column.Path}` LIKE @{Column.Path} ESCAPE '|' "
                           + $"OR `{Column.Path}` LIKE @full{Column.Path} ESCAPE '|') "
                           + $"AND `{Column.DbIndex}` = @old{Column.DbIndex}";
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                // do nothing            
            }
        }

        /// <summary>
        ///     Update color tag.
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="oldDbIndex"></param>
        /// <param name="newNode">The new node.</param>
        public void Update(string oldPath, long oldDbIndex, NodeColorDataDto newNode)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                return;
            }
            if (newNode == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(newNode.Path))
            {
                return;
            }

            // Unlike Add, the flags and tree type are passed as they are, without conversion to 0
            // or 1 or to a number.
            var param = new[] {
                _connector.GetDbParameter($"@old{Column.Path}", oldPath),
                _connector.GetDbParameter($"@{Column.Path}", newNode.Path),
                _connector.GetDbParameter($"@{Column.TreeType}", newNode.TreeType),
                _connector.GetDbParameter($"@{Column.ColorIndex}", newNode.ColorIndex),
                _connector.GetDbParameter($"@{Column.AreFilesInSubDirs}", newNode.AreFilesInSubDirs),
                _connector.GetDbParameter($"@{Column.IsOverrideColor}", newNode.IsOverrideColor),
                _connector.GetDbParameter($"@{Column.DbIndex}", newNode.DbIndex),
                _connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex)
            };
            // Only the row keyed by oldPath and oldDbIndex is rewritten, and every column is
            // replaced from newNode. Descendant rows keep their old paths. oldPath is used as
            // given, without trailing-separator handling.
            string query =
                $"UPDATE {Table.NodeColorData} " +
                $"SET `{Column.DbIndex}` = @{Column.DbIndex}, `{Column.ColorIndex}` = @{Column.ColorIndex}, `{Column.AreFilesInSubDirs}` = @{Column.AreFilesInSubDirs}, " +
                $"`{Column.IsOverrideColor}` = @{Column.IsOverrideColor},`{Column.TreeType}` = @{Column.TreeType},`{Column.Path}` = @{Column.Path} " +
                $"WHERE {Column.Path} LIKE @old{Column.Path} ESCAPE '|' " +
                $"AND `{Column.DbIndex}` = @old{Column.DbIndex}";

            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                /* Tihs method assumes that there is no problem in database connection.
                 * If not, it's just not going to executed correctly. 
                 * It gives no harmful way of crash stuff. so just doing nothing */
            }
        }

        /// <summary>
        ///     Renames the node color.
        /// </summary>
        /// <param name="oldPath">
        ///     The old path.
        /// </param>
        /// <param name="oldDbIndex"></param>
        /// <param name="newPath">
        ///     The new path.
        /// </param>
        /// <param name="newDbIndex"></param>
        public void Rename(string oldPath, long oldDbIndex, string newPath, long newDbIndex)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                return;
            }
            if (string.IsNullOrEmpty(newPath))
            {
                return;
            }
            var param = new[] {
                _connector.GetDbParameter($"@old{Column.DbIndex}", oldDbIndex),
                _connector.GetDbParameter($"@{Column.DbIndex}", newDbIndex),
                _connector.GetDbParameter($"@old{Column.Path}", oldPath),
                _connector.GetDbParameter($"@{Column.Path}", newPath),
                _connector.GetDbParameter($"@match{Column.Path}", oldPath.TrimEnd(Path.DirectorySeparatorChar, '/')),
                _connector.GetDbParameter($"@sub{Column.Path}", oldPath.TrimEnd(Path.DirectorySeparatorChar, '/') + Path.DirectorySeparatorChar + "%")
            };
            // Only the node and its descendants in oldDbIndex have oldPath replaced. Renaming
            // "C:\a" to "C:\b" turns "C:\a\x" into "C:\b\x" and leaves "C:\ab" alone. DbIndex
            // itself is not changed by this statement.
            string query =
                $"UPDATE {Table.NodeColorData} " +
                $"SET `{Column.Path}` = REPLACE(`{Column.Path}`, @old{Column.Path}, @{Column.Path}) " +
                $"WHERE (`{Column.Path}` LIKE @match{Column.Path} ESCAPE '|' OR `{Column.Path}` LIKE @sub{Column.Path} ESCAPE '|') " +
                $"AND `{Column.DbIndex}` = @old{Column.DbIndex}";
            try
            {
                _connector.UpdateTable(query, param);
            }
            catch (Exception)
            {
                /* This method asumes all database connection is working propery.
                 * If not, it's just gonna failed. not crashing the app. just doing nothing */
            }
        }

        #endregion

        /// <summary>
        ///     Determine is data base initialized.
        /// </summary>
        /// <returns>
        ///     The boolean value indiciates that data base initialized.
        /// </returns>
        private bool IsDataBaseInitialized()
        {
            try
            {
                // Any error, including a connection that cannot be opened, is treated as "not
                // initialized". Table creation is then attempted anyway.
                return _connector.IsTableExist(Table.NodeColorData);
            }
            catch (Exception)
            {
                /* This method assumes that database connection
                 * is actually connity estabilished.
                 * If not, it's just gonna return false, and 
                 * The data base will be initialized if it calls
                 * InitializeDataBase method */
                return (false);
            }
        }

        /// <summary>
        ///     Initialize Data base.
        /// </summary>
        private void InitializeDataBase()
        {
            var ddl = new StringBuilder();
            ddl.Append("PRAGMA encoding = \"UTF-8\";").Append("PRAGMA foreign_keys = 1;");
            // IF NOT EXISTS makes this a no-op when the table is already there, so a false
            // negative from the check above does no harm.
            ddl.Append($"CREATE TABLE IF NOT EXISTS `{Table.NodeColorData}` (");
            ddl.Append($"[{Column.DbIndex}] BigInt DEFAULT 0,");
            ddl.Append($"[{Column.IsOverrideColor}] Bit DEFAULT 0,");
            // Because of nocase collation, the primary key treats "C:\A" and "c:\a" as the same
            // path within one index.
            ddl.Append($"[{Column.Path}] LongText collate nocase,");
            ddl.Append($"[{Column.TreeType}] BigInt NOT NULL,");
            ddl.Append($"[{Column.AreFilesInSubDirs}] Bit DEFAULT 0,");
            ddl.Append($"[{Column.ColorIndex}] BigInt DEFAULT 0,");
            // The key is (Path, DbIndex), so the same path can carry a separate tag in each
            // storage index.
            ddl.Append($"PRIMARY KEY({Column.Path}, {Column.DbIndex}));");
            try
            {
                // Failures are only logged. Later queries on the table then fail and are
                // swallowed, so reads return null or an empty list.
                _connector.UpdateTable(ddl.ToString());
            }
            catch (Exception ex)
            {
                /* Most likely there will be an sqlException here.
                 * but it doesn't matter because there is nothing
                 * we can do here after all.
                 * wrap it in try-catch to prevent the crash of app.      */
                Logging.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Create Option table.
        /// </summary>
        private void CreateOptionTable()
        {
            var ddl = new StringBuilder();
            ddl.Append("PRAGMA encoding = \"UTF-8\";").Append("PRAGMA foreign_keys = 1;");
            ddl.Append($"CREATE TABLE IF NOT EXISTS `{Table.Options}` (");
            ddl.Append($"[{Column.ID}] BigInt DEFAULT 0,");
            ddl.Append($"[{Column.DataName}] TEXT NOT NULL,");
            ddl.Append($"[{Column.Data}] TEXT NOT NULL,");
            ddl.Append($"[{Column.Updated}] BigInt NOT NULL,");
            // The UNIQUE constraint on ID is what makes INSERT OR REPLACE in UpdateOption
            // overwrite the one row per option instead of adding another.
            ddl.Append($"UNIQUE ({Column.ID}));");
            try
            {
                _connector.UpdateTable(ddl.ToString());
            }
            catch (Exception ex)
            {
                /* Most likely there will be an sqlException here.
                 * but it doesn't matter because there is nothing
                 * we can do here after all.
                 * wrap it in try-catch to prevent the crash of app.      */
                Logging.Instance.Error(ex);
            }
        }

        #region Cache

        /// <summary>
        /// The update database version method.
        /// </summary>
        /// <param name="newDbVersion">
        /// The new database version of ColorProvider.db.
        /// </param>
        public void UpdateDbVersion(long newDbVersion)
        {
            // The check compares against the cached field, not the stored value. While the cache
            // is -1 (never read), any version of 0 or more is written.
            if (_dbVersion >= newDbVersion)
            {
                return;
            }
            UpdateOption(newDbVersion.ToString(), OptionId.version);
            // Resetting the cache to -1 makes the next DbVersion read reload the value just
            // stored.
            _dbVersion = -1;
        }

        /// <summary>
        /// UpdateOption method.
        /// </summary>
        /// <param name="data">
        /// The option value to store.
        /// </param>
        /// <param name="option">
        /// The target opiton.
        /// </param>
        /// <returns>
        /// DataBase update result.
        /// </returns>
        private bool UpdateOption(string data, OptionId option)
        {
            // Nothing is written for empty data, and false is returned.
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            long updated = GetNowUnixTimestamp();
            var param = new[] {
                _connector.GetDbParameter($"@{Column.DataName}", data)
            };
            // The numeric enum value becomes the row ID, and the enum name becomes DataName. The
            // version option is stored as ID 2, named "version". The parameter named after
            // DataName carries the value that goes into the Data column.
            string query = $"INSERT OR REPLACE INTO {Table.Options} (`{Column.ID}`, `{Column.DataName}`, `{Column.Data}`, `{Column.Updated}`) "
                         + $" VALUES({(int)option}, '{option}', @{Column.DataName} ,{updated}) ";
            // There is no try here: errors propagate to the caller, which is the constructor or
            // UpdateDbVersion.
            _connector.UpdateTable(query, param);
            return true;
        }

        #region Accessors

        /// <summary>
        /// Gets database version.
        /// </summary>
        /// <returns>
        /// Database version as string.
        /// </returns>
        private string GetDbVersion()
        {
            // This returns the SQLite engine's version string, not the schema version kept in the
            // options table.
            using (var tempTable = _connector.GetTable("SELECT sqlite_version();"))
            {
                return tempTable.Rows[0].Field<string>(0);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        ///     Get now unix timestamp.
        /// </summary>
        /// <returns>
        ///     The now unix timestamp value.
        /// </returns>
        private static long GetNowUnixTimestamp()
        {
            return ConvertToUnixTimestamp(DateTime.UtcNow);
        }

        /// <summary>
        ///     Convert To unix timestamp.
        /// </summary>
        /// <param name="time">
        ///     The target time.
        /// </param>
        /// <returns>
        ///     The long type timestamp.
        /// </returns>
        private static long ConvertToUnixTimestamp(DateTime time)
        {
            // The origin has an unspecified kind, and DateTime subtraction ignores kind. Callers
            // must therefore pass UTC, as GetNowUnixTimestamp does.
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            var diff = time - origin;
            // Fractions are floored. 1970-01-01 00:01:30.5 gives 90.
            return Convert.ToInt64(Math.Floor(diff.TotalSeconds));
        }

        /// <summary>
        ///     Get option data as string.
        /// </summary>
        /// <param name="option">
        ///     The target option.
        /// </param>
        /// <returns>
        ///     The string data of option.
        /// </returns>
        private string GetOption(OptionId option)
        {
            // A missing options table reads as an empty string, which DbVersion parses as 0.
            if (!_connector.IsTableExist(Table.Options))
            {
                return string.Empty;
            }
            // Only the Data column is used. Updated is selected but not read.
            string query = $"SELECT {Column.Data}, {Column.Updated} FROM {Table.Options} WHERE {Column.ID}='{(int)option}';";
            using (var tempTable = _connector.GetTable(query))
            {
                var temp = tempTable.AsEnumerable();
                // No row for the option also yields an empty string, not null.
                return temp.Any()
                    ? temp.Select(row => row.Field<string>(Column.Data.ToString())).First()
                    : string.Empty;
            }
        }

        #endregion
        #endregion
    }
}
