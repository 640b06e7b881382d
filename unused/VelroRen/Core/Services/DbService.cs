using JetBrains.Annotations;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Proxy;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using static VelroRen.Core.Services.DbService;

// ReSharper disable InlineOutVariableDeclaration
// ReSharper disable ConditionIsAlwaysTrueOrFalse

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Base for the database dialects: it keeps the connector and a short-lived cache and builds
    /// most queries itself, while the abstract members give the SQL that differs per engine.
    /// Dispose releases the cache and, only for a MySqlConnector, the connector as well.
    /// </summary>
    public abstract class DbService
    {
        /// <summary>
        ///    Don't forget to change the DB version in DbInfo.rc2 !!!
        /// </summary>
        public const int PluginDbVersion = 312;

        /// <summary>
        /// Put in front of grouped SELECTs when the connector is MySQL, so that for this session
        /// non-aggregated columns may be selected next to a GROUP BY. It ends with a semicolon, so
        /// the SELECT appended after it runs as a second statement in the same command text.
        /// </summary>
        protected const string MY_SQL_SET_MODE = "SET sql_mode=(SELECT REPLACE(@@sql_mode, 'ONLY_FULL_GROUP_BY', ''));";

        /// <summary>
        /// Holds gallery path lists keyed by the parent id as text, and ItemData lists keyed by the
        /// file count plus the category name; every entry is set with a ten-second absolute expiry.
        /// </summary>
        private readonly MemoryCache _cache;

        /// <summary>
        /// Lets Dispose release the cache and connector only on its first call.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// -1 means the version has not been read yet; DbVersion fills it on first use, and
        /// UpdateDbVersion sets it back to -1 so the next read queries the options table again.
        /// </summary>
        private long _dbVersion = -1;

        protected DbService(SQLAbsConnector dbConnector)
        {
            // The connector is assigned before the cache is built, because the cache name below
            // comes from GetOption, which queries through DbConnector.
            DbConnector = dbConnector;
            //set up
            var config = new NameValueCollection(3);
            // Caps the cache at 20 megabytes.
            config.Add("cacheMemoryLimitMegabytes", Convert.ToString(20));
            // Checks the memory limit every ten seconds, the same span as the expiry given to each
            // cached item.
            config.Add("pollingInterval", TimeSpan.FromSeconds(10.0).ToString());
            // The cache name is the Updated column of the version option turned into text; when
            // the options table does not exist, GetOption returns 0 and the name is "0".
            _cache = new MemoryCache(GetOption<long>(OptionId.version, Column.Updated).ToString(), config);
        }

        /// <summary>
        /// Raised by OnBeforeUpdateDataBase just before Updater runs, and only when the stored
        /// version is below PluginDbVersion.
        /// </summary>
        public event EventHandler BeforeUpdateDataBase;

        /// <summary>
        /// Lazily parsed from the Data column of the version option. If the option is missing or
        /// does not parse, TryParse leaves 0, and that 0 is kept because it is above -1: a stored
        /// "311" gives 311, while no options row gives 0 on every later read.
        /// </summary>
        public long DbVersion
        {
            get
            {
                // Once loaded, the cached value is returned without another query.
                if (_dbVersion > -1) return _dbVersion;
                //initialize version
                long.TryParse(GetOption<string>(OptionId.version, Column.Data), out _dbVersion);
                return _dbVersion;
            }
        }

        /// <summary>
        /// Passes straight through to the connector's own availability flag.
        /// </summary>
        public bool IsDatabaseAvalible => DbConnector.IsDatabaseAvalible;

        /// <summary>
        /// Subclasses may replace the connector after construction through the protected setter.
        /// </summary>
        public SQLAbsConnector DbConnector { get; protected set; }

        protected abstract string ConcatString(string escapedPath, int pathLength, Column columnName = Column.Path);

        /// <summary>
        /// UpdateNodeRename calls this with a parameter name and the length of the old path prefix
        /// to get the SQL expression that becomes the new Path value; each dialect writes its own
        /// form.
        /// </summary>
        protected abstract string GetConcatOfStringWithParamQuery(string paramName, int pathLength,
            Column columnName = Column.Path);

        /// <summary>
        /// Gives the dialect's SQL for joining two expressions with a separator; the item-data
        /// queries use it with "$" to build "directoryId$path" pieces for GROUP_CONCAT.
        /// </summary>
        protected abstract string Concat(string data1, string data2, string separator = ",");

        /// <summary>
        /// Each dialect lists the column names of a table its own way.
        /// </summary>
        public abstract List<string> GetColumnNames(string table);

        /// <summary>
        /// Creates the tables whose flags are set in the Tables value; CreateDataBase calls it with
        /// Tables.All.
        /// </summary>
        public abstract void CreateTables(Tables tables);

        /// <summary>
        /// Returns the SQL that would create the flagged tables, in the dialect of the subclass.
        /// </summary>
        public abstract string GetCreatingQuery(Tables tables);

        /// <summary>
        /// Lists the table names present in the database, as the dialect reads them.
        /// </summary>
        public abstract List<string> GetDataTables();

        /// <summary>
        /// Drops the flagged tables; CreateDataBase calls it with Tables.All before recreating
        /// them.
        /// </summary>
        public abstract void DropTables(Tables tables);

        /// <summary>
        /// Writes data into the options row for the given id; UpdateDbVersion stores the plugin
        /// version through it.
        /// </summary>
        public abstract bool UpdateOption(string data, OptionId option);

        /// <summary>
        /// Each dialect reports its own connection limit.
        /// </summary>
        public abstract long GeMaxConnections();

        /// <summary>
        ///     Unique key 'UniFileLib' For items which are just made only by library items or favorite items like my tag.
        /// </summary>
        /// <param name="settings">Search settings</param>
        /// <param name="category">Category which is going to be selected</param>
        /// <param name="rating">Rating filter, Default: is null</param>
        /// <param name="start">Start point, Default: 0</param>
        /// <param name="limit">Limit, Default: 0 (means just give all search)</param>
        /// <returns>unique files path list</returns>
        public List<string> FindFilesByCategories(SearchSettings settings, DbCategory category,
            long? rating = null, int start = 0, int limit = 0)
        {
            // An empty list is also what a non-regex search with no SQL patterns returns.
            var files = new List<string>();
            // A ".*" pattern matches every path, so regex filtering is switched off.
            // SearchSettings is a struct passed by value, so the change only affects this call's
            // copy, not the caller's settings.
            if (settings.Regex)
            {
                if (settings.RegexPattern == ".*")
                {
                    settings.Regex = false;
                    settings.RegexPattern = string.Empty;
                }
            }
            else if (settings.SQLPatterns.Count == 0)
            {
                // Without a regex and without SQL patterns there is no filter at all, so nothing
                // is searched.
                return files;
            }

            // filedata and file are cross-joined here; the WHERE conditions below pair each file
            // row with its filedata row.
            var selectQuery = $"SELECT {Column.Path} FROM ({Tables.filedata}, {Tables.file}) ";

            // Only directories of the requested category are joined, with the category written as
            // an integer literal. Because the WHERE then needs file.ParentId to equal a joined
            // directory id, files outside that category drop out.
            selectQuery += $" LEFT JOIN {Tables.directory} on {Tables.directory}.{Column.Category} = {(int) category} ";
            selectQuery += " WHERE ";
            selectQuery += $"  {Tables.file}.{Column.ParentId} = {Tables.directory}.{Column.ID} ";
            selectQuery += $" AND {Tables.file}.{Column.FileDataId} = {Tables.filedata}.{Column.ID} ";
            // Zero means GetSearchQuery closes only the parenthesis it opens itself, since this
            // query has no open parenthesis of its own.
            var parenthesisWhere = 0;
            // Appends " AND (...)" with one condition per search column when a regex or SQL
            // patterns are present.
            GetSearchQuery(settings, ref selectQuery, parenthesisWhere);
            //REGEXP: Valid only when field is "Path" or "User_Comment"
            // */\\(ss\\)/png(s(ss)/png     /(s(ss)/png   /(ssss)/png   /ss/png   /(s(s)/png
            var regex = settings.RegexPattern;
            // On MySQL with at least one non-blank file name, @search becomes the file names
            // turned into a MySQL alternation by PrepaireMysqlRegex, in place of RegexPattern.
            if (settings.Regex && DbConnector is MySqlConnector)
                if (settings.FileNames.Any(str => !string.IsNullOrWhiteSpace(str)))
                    regex = PrepaireMysqlRegex(settings.FileNames);

            // @SLASH_PARAM is bound to a single backslash ahead of the pattern parameters.
            var parameters = new List<DbParameter>
            {
                DbConnector.GetDbParameter("@SLASH_PARAM", @"\")
            };
            // Each SQLQuery brings its own placeholder name and value, matching the placeholder
            // written in its Query format string.
            foreach (var sql in settings.SQLPatterns)
            {
                parameters.Add(DbConnector.GetDbParameter(sql.Parameter, sql.Search));
            }

            // @search is bound only when the regex branch of GetSearchQuery wrote "REGEXP @search"
            // into the text.
            if (settings.Regex) parameters.Add(DbConnector.GetDbParameter("@search", regex));

            if (rating != null)
            {
                if (settings.Columns.Length > 0) selectQuery += " AND ";
                selectQuery += $" {Column.Rating}={rating} ";
            }

            // Several file rows can point to the same filedata path, so grouping by Path returns
            // each path once.
            selectQuery += $" GROUP BY {Column.Path} ";

            // An explicit limit wins over MaxResults: start 40 and limit 20 give " LIMIT 40,20";
            // otherwise MaxResults (50000 from the SearchSettings constructor) caps the rows, and
            // 0 adds no LIMIT.
            if (limit > 0)
                selectQuery += $" LIMIT {start},{limit}";
            else if (settings.MaxResults > 0) selectQuery += $" LIMIT {settings.MaxResults}";

            // settings.Regex is handed to the connector with the query; what the connector does
            // with it is up to the connector.
            using (var tbl = DbConnector.GetTable(selectQuery, parameters, settings.Regex))
            {
                // A null table or an empty result leaves the list empty.
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    foreach (var row in tbl.Rows)
                    {
                        var path = ((DataRow) row).Field<string>(Column.Path);
                        files.Add(path);
                    }
                }
            }

            return files;
        }

        /// <summary>
        ///     Find files under the directory
        /// </summary>
        /// <param name="settings">Search settings</param>
        /// <param name="start">Start point</param>
        /// <param name="limit">Limit</param>
        /// <returns>find file path list</returns>
        public List<string> FindFiles(SearchSettings settings, int start = 0, int limit = 0)
        {
            var files = new List<string>();
            // A blank pattern returns no files, even when SQL patterns are set.
            if (string.IsNullOrWhiteSpace(settings.RegexPattern)) return files;

            // ".*" matches everything, so the pattern is cleared and regex turned off for this
            // copy of the settings.
            if (settings.Regex && settings.RegexPattern == ".*")
            {
                settings.Regex = false;
                settings.RegexPattern = string.Empty;
            }

            // A search needs root directories, parent ids, or both; directories are matched by
            // path prefix and ids by file.ParentId.
            var hasDir = settings.Parent.Directories != null && settings.Parent.Directories.Length > 0;
            var hasIDs = settings.Parent.IDs != null && settings.Parent.IDs.Length > 0;

            // With neither there is nothing to scope the search, so it is logged and an empty list
            // returned.
            if (!hasDir && !hasIDs)
            {
                Logging.Instance.Error(
                    $"{Logging.GetCurrentMethod()} searchDirectories:{hasDir} searchIDs:{hasIDs} ( search directories can't be zero)");

                return files;
            }

            // Columns is copied into a new list so the caller's array stays as it is, and Path is
            // put in the select list because every row's path is read at the end.
            var columns = new List<Column>(settings.Columns);
            columns.AddUnique(Column.Path);
            var selectQuery =
                $"SELECT {string.Join<Column>(",", columns)} ";

            selectQuery += $" FROM {Tables.filedata} ";
            selectQuery += $" LEFT JOIN {Tables.file} ON {Column.FileDataId} = {Tables.filedata}.{Column.ID} ";

            // Opens the parenthesis that groups the id and directory conditions; parenthesisWhere
            // counts it so it gets closed later.
            selectQuery += " WHERE (";
            var parenthesisWhere = 1;
            if (hasIDs)
            {
                // Parent ids go into the text as a literal comma-separated list.
                selectQuery += $" {Tables.file}.{Column.ParentId} IN( {string.Join(",", settings.Parent.IDs)} ) ";
                if (hasDir) selectQuery += " OR ";
            }

            var parameters = new List<DbParameter>();
            // Each root directory becomes "Path LIKE @dirN", optionally narrowed by a depth regex;
            // the conditions are joined with OR.
            if (hasDir)
            {
                var fullpaths = new List<string>();
                var pathRegex = string.Empty;
                // Level limits how deep below each root a path may go. Level 0 gives one segment,
                // so pathRegex is [^\\]*$ (no backslash up to the end); Level 1 gives
                // [^\\]*\\*[^\\]*$. A negative Level (SEARCH_ALL_SUBFOLDERS) adds no depth test.
                if (settings.Level >= 0)
                {
                    var subdirlevel = settings.Level;
                    var stringlist = new List<string>();
                    while (subdirlevel >= 0)
                    {
                        subdirlevel--;
                        stringlist.Add("[^\\\\]*");
                    }

                    pathRegex = string.Join("\\\\*", stringlist);
                    pathRegex += "$";
                }

                for (var i = 0; i < settings.Parent.Directories.Length; i++)
                {
                    var dir = settings.Parent.Directories[i];
                    var fullpath = string.Empty;

                    // The root directory plus "%" matches every path that starts with it; '|' is
                    // the LIKE escape character.
                    fullpath = $" {Column.Path} LIKE {"@dir"}{i} ESCAPE '|' ";
                    parameters.Add(DbConnector.GetDbParameter("@dir" + i, dir + "%"));
                    if (settings.Level >= 0)
                    {
                        // MySQL compares the stored path as it is against the escaped root plus
                        // pathRegex, so "C:\Maps" becomes C:\\Maps followed by the depth pattern.
                        if (DbConnector is MySqlConnector)
                        {
                            fullpath += $" AND ({Column.Path} REGEXP {"@dir"}X{i}) ";
                            parameters.Add(DbConnector.GetDbParameter(string.Format("{0}X{1}", "@dir", i),
                                Regex.Escape(dir) + pathRegex));
                        }
                        else
                        {
                            // Other connectors lower-case both the stored path and the root, so
                            // the match does not depend on letter case.
                            fullpath += $" AND (lower({Column.Path}) REGEXP {"@dir"}X{i}) ";
                            parameters.Add(DbConnector.GetDbParameter(string.Format("{0}X{1}", "@dir", i),
                                Regex.Escape(dir.ToLower()) + pathRegex));
                        }

                        // Wrapping keeps the LIKE and REGEXP tests of one root together, so the
                        // ORs between roots don't split them.
                        fullpath = "(" + fullpath + ")";
                    }

                    fullpaths.Add(fullpath);
                }

                // The root conditions are joined with OR in their own parentheses, and the extra "
                // ) " closes the WHERE parenthesis opened above.
                selectQuery += "(";
                selectQuery += string.Join(" OR ", fullpaths );
                selectQuery += ")";
                selectQuery += " ) ";
                // The WHERE parenthesis is now closed, so the counter returns to zero. With ids
                // only it stays at 1, and GetSearchQuery closes it.
                parenthesisWhere--;
                // With root directories and a real pattern, regex filtering is switched on even
                // when the caller left Regex off.
                if (settings.RegexPattern != ".*" && !string.IsNullOrWhiteSpace(settings.RegexPattern))
                    settings.Regex = true;
            }

            //REGEXP: Valid only when field is "Path" or "User_Comment"
            // */\\(ss\\)/png(s(ss)/png     /(s(ss)/png   /(ssss)/png   /ss/png   /(s(s)/png
            var regex = settings.RegexPattern;
            // Set only on MySQL with file names. The database then filters by the file-name
            // alternation, and every returned row is checked again in .NET against the full
            // RegexPattern, ignoring case.
            Regex regexPattern = null;
            if (settings.Regex && DbConnector is MySqlConnector)
                if (settings.FileNames.Any(str => !string.IsNullOrWhiteSpace(str)))
                {
                    regex = PrepaireMysqlRegex(settings.FileNames);
                    regexPattern = new Regex(settings.RegexPattern, RegexOptions.IgnoreCase);
                }

            // The backslash parameter is added after any @dirN parameters and before the SQL
            // pattern parameters.
            parameters.Add(DbConnector.GetDbParameter("@SLASH_PARAM", @"\"));
            foreach (var sql in settings.SQLPatterns)
            {
                parameters.Add(DbConnector.GetDbParameter(sql.Parameter, sql.Search));
            }

            // @search carries either RegexPattern or, on MySQL with file names, the alternation
            // built from FileNames.
            if (settings.Regex) parameters.Add(DbConnector.GetDbParameter("@search", regex));

            // Runs after the directory block, so its " AND (...)" follows the WHERE group; it also
            // closes whatever the WHERE group left open.
            GetSearchQuery(settings, ref selectQuery, parenthesisWhere);

            // This method takes the rating from settings.Rating, whereas FindFilesByCategories
            // takes it as an argument.
            if (settings.Rating != null)
            {
                if (settings.Columns.Length > 0) selectQuery += " AND ";
                selectQuery += $" {Column.Rating}={settings.Rating} ";
            }
            
            selectQuery += $" GROUP BY {Column.Path} ";

            if (limit > 0)
                selectQuery += $" LIMIT {start},{limit}";
            else if (settings.MaxResults > 0) selectQuery += $" LIMIT {settings.MaxResults}";

            // The full query text is written to the debug log before it runs.
            Logging.Instance.Debug(Logging.GetCurrentMethod() + "\n" + selectQuery);
            using (var tbl = DbConnector.GetTable(selectQuery, parameters, settings.Regex))
            {
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    foreach (var row in tbl.Rows)
                    {
                        // When the .NET pattern exists, a row is kept only if at least one of the
                        // caller's search columns holds a non-empty string that matches it; Path
                        // is checked only if the caller listed it.
                        if (regexPattern != null)
                        {
                            var matched = false;
                            foreach (var column in settings.Columns)
                            {
                                var col = ((DataRow)row).Field<string>(column);
                                if (!string.IsNullOrEmpty(col) && regexPattern.IsMatch(col))
                                {
                                    matched = true;
                                    break;
                                }
                            }

                            // Rows where no column matched are skipped before their path is read.
                            if (!matched) continue;
                        }

                        var path = ((DataRow)row).Field<string>(Column.Path);
                        files.Add(path);
                    }
                }
            }

            return files;
        }

        /// <summary>
        ///     Find materials
        /// </summary>
        /// <param name="settings">Search settings</param>
        /// <param name="renderer">Renderer</param>
        /// <param name="rating">Rating filter</param>
        /// <returns></returns>
        public DataTable FindMaterials(SearchSettings settings, string renderer, long? rating = null)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            var selectQuery = string.Empty;
            // A ".*" pattern clears regex filtering for this call, as in the other searches.
            if (settings.Regex && settings.RegexPattern == ".*")
            {
                settings.Regex = false;
                settings.RegexPattern = string.Empty;
            }

            // Phase one groups by materialdata ID, so MySQL gets the mode prefix first.
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;

            // Phase one only gathers matching materialdata ids; their details are read in the
            // second query below.
            selectQuery += $"SELECT {Tables.materialdata}.{Column.ID}";
            selectQuery += $" FROM ({Tables.material},{Tables.materialdata} )" +
                           $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID} ={Tables.material}.{Column.ParentId}";
            selectQuery += " WHERE ";
            // Parent.IDs is read without a null check, so callers must set it (an empty array is
            // fine); when it has ids, the IN filter is written both before and after the material
            // join condition.
            if (settings.Parent.IDs.Length > 0)
                selectQuery += $"{Tables.directory}.{Column.ID} IN ({string.Join(",", settings.Parent.IDs)}) AND ";

            selectQuery += $"{Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId} ";

            if (settings.Parent.IDs.Length > 0)
                selectQuery +=
                    $" AND {Tables.directory}.{Column.ID} IN({string.Join(",", settings.Parent.IDs)})";

            // -1 makes GetSearchQuery count its own " AND (" up to zero, so it adds no closing
            // parenthesis; this method closes it itself after the parameters are built.
            var parenthesisWhere = -1;
            GetSearchQuery(settings, ref selectQuery, parenthesisWhere);

            var parameters = new List<DbParameter>();
            foreach (var sql in settings.SQLPatterns)
            {
                parameters.Add(DbConnector.GetDbParameter(sql.Parameter, sql.Search));
            }

            var regex = settings.RegexPattern;
            // Here the regex pattern itself is passed to the single-string PrepaireMysqlRegex; the
            // file names are not used.
            if (settings.Regex && DbConnector is MySqlConnector && !string.IsNullOrWhiteSpace(regex))
                regex = PrepaireMysqlRegex(settings.RegexPattern);

            if (settings.Regex) parameters.Add(DbConnector.GetDbParameter("@search", regex));

            // Closes the parenthesis that GetSearchQuery opened; the TrimEnd first strips trailing
            // 'O', 'R' and space characters left at the end.
            if (settings.Columns.Length > 0)
                if (settings.Regex || settings.SQLPatterns.Count > 0)
                {
                    selectQuery = selectQuery.TrimEnd("OR ".ToCharArray());
                    selectQuery += ")";
                }

            // With no search columns the rating test follows the previous condition with no AND in
            // front.
            if (rating != null)
            {
                if (settings.Columns.Length > 0) selectQuery += " AND ";
                selectQuery += $" {Column.Rating}={rating} ";
            }

            // One row per materialdata id, even when several material rows share it.
            selectQuery += $" GROUP BY {Tables.materialdata}.{Column.ID}";

            if (settings.MaxResults > 0)
                selectQuery += $" LIMIT {settings.MaxResults}";

            Logging.Instance.Debug(Logging.GetCurrentMethod() + ": search \n" + selectQuery);

            // The ids from phase one become a literal IN list in phase two.
            var matlibIds = new List<long>();
            using (var tbl = DbConnector.GetTable(selectQuery, parameters, settings.Regex))
            {
                // No match in phase one returns null rather than an empty table.
                if (tbl == null || tbl.Rows.Count == 0) return null;
                foreach (var row in tbl.Rows)
                {
                    var id = ((DataRow)row).Field<long>(Column.ID);
                    matlibIds.Add(id);
                }

            }

            // Phase 2
            //to get all materials, now to get needed materials info
            selectQuery = string.Empty;
            // The detail query also groups while selecting ungrouped columns, so MySQL again gets
            // the mode prefix.
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;
            selectQuery += $"SELECT {Tables.materialdata}.{Column.ID}"
                           + $" as {Tables.materialdata}" + $"{Column.ID}"
                           + $", {Tables.material}.{Column.ID}, "
                           + $" {Tables.material}.{Column.ListIndex}"
                           + $", {Column.Class}"
                           + $",{Tables.materialdata}.{Column.Renderer},"
                           + $" {Column.Name}"
                           + $", {Column.FullName}"
                           + $", {Column.Image}"
                           + $", {Tables.materialdata}.{Column.LinksArray}, "
                           + $" {Tables.materialdata}.{Column.HashData}, "
                           // to get materiallibrary nodepath
                           + $"{Tables.directorydata}.{Column.Path} as matlibNode{Column.Path}, "
                           //to get favorites id
                           + $"{Tables.directory}.{Column.ID} as {Tables.directory}{Column.ID}, "
                           // to get materiallibrary node id
                           + $" " + "matlibNode" + $".{Column.ID} as matlibNode{Column.ID}"
                           + $" FROM ({Tables.material},{Tables.materialdata} )"
                           + $" LEFT Join {Tables.matrenderimage} ON {Tables.materialdata}.{Column.ID} = {Tables.matrenderimage}.{Column.MaterialDataId} ";
            // The renderer parameter goes in a separate list, since phase two binds only this one.
            var rendererParameters = new List<DbParameter>();
            if (!string.IsNullOrEmpty(renderer))
            {
                // This condition lands inside the ON clause of the matrenderimage LEFT JOIN, so
                // materials with no image for that renderer still come back, with empty image
                // columns.
                selectQuery += $" AND {Tables.matrenderimage}.{Column.Renderer}=@renderer ";
                rendererParameters.Add(DbConnector.GetDbParameter("@renderer", renderer));
            }

            // get favorites
            selectQuery += $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.DirectoryType}=({(int)DirectoryType.Favorites}) "
                           + $" AND {Tables.directory}.{Column.Category} = {(int)DbCategory.Library}"
                           + $" AND {Tables.material}.{Column.ParentId}={Tables.directory}.{Column.ID} "
                           //to get  materiallibrary's noadpath
                           + $" LEFT JOIN {Tables.directory} as matlibNode ON matlibNode.{Column.DirectoryType}=({(int)DirectoryType.MaterialLibrary})"
                           + $" AND {Tables.material}.{Column.ParentId}=matlibNode.{Column.ID}"
                           // to get materiallibrary node path
                           + $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}=matlibNode.{Column.DirectoryDataId}";
            // The joins before this add the favorites directory (Favorites type, Library category)
            // that holds each material, and the MaterialLibrary node that holds it along with its
            // directorydata path. The WHERE keeps the phase-one ids (never empty here, because
            // phase one returned early otherwise) and only materials whose library node has a
            // non-empty path; rows come out in ListIndex order.
            selectQuery += " WHERE "
                + $"  {Tables.materialdata}.{Column.ID} IN({string.Join(",", matlibIds)}) AND "
                + $" {Tables.material}.{Column.MaterialDataId}={Tables.materialdata}.{Column.ID} AND"
                + $" IFNULL({Tables.directorydata}.{Column.Path},'')!='' "
                + $" GROUP BY {Tables.materialdata}.{Column.ID}"
                + $" ORDER BY {Tables.material}.{Column.ListIndex}";

            DataTable table = null;
            try
            {
                // The query is logged before running; a failure is logged with the query text, and
                // the method then returns null.
                Logging.Instance.Debug(Logging.GetCurrentMethod() + "\n" + selectQuery);
                table = DbConnector.GetTable(selectQuery, rendererParameters, false);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
            }

            return table;
        }


        /// <summary>
        ///     Set WHERE filter.
        /// </summary>
        /// <param name="settings">Search settings</param>
        /// <param name="query">Query</param>
        /// <param name="parenthesisWhere"> -1: only 1, 0: lal where, 1: always </param>
        private void GetSearchQuery(SearchSettings settings, ref string query, int parenthesisWhere)
        {
            // The " AND (" opens only when there are columns and some filter, and it raises the
            // counter so the loop at the end closes it.
            if (settings.Columns.Length > 0)
                if (settings.Regex || settings.SQLPatterns.Count > 0)
                {
                    query += " AND ";
                    query += "(";
                    parenthesisWhere++;
                }

            // Each search column adds one condition, joined with OR.
            foreach (var column in settings.Columns)
            {
                // Column names go into the SQL text as their enum names.
                var columnName = column.ToString();
                // Path is replaced by the expression DbConnector.GetFileNameQuery returns for it,
                // so the test runs on that expression and not on the raw column.
                if (column == Column.Path) columnName = DbConnector.GetFileNameQuery(Column.Path);

                if (settings.Regex)
                {
                    // Every column ends with " OR ", and the trailing one is cut off after the
                    // loop.
                    query += " " + columnName + " REGEXP @search OR ";
                }
                else if (settings.SQLPatterns.Count > 0)
                {
                    // Each SQLQuery.Query is a format string whose {0} becomes the column name.
                    // The pieces are joined with spaces, so each Query carries its own AND or OR:
                    // "{0} LIKE @p0" and "AND {0} LIKE @p1" on Name give "(Name LIKE @p0 AND Name
                    // LIKE @p1) ".
                    query += "(";
                    var conditions = new List<string>();
                    foreach (var sql in settings.SQLPatterns)
                    {
                        conditions.Add(string.Format(sql.Query, columnName));
                    }

                    query += string.Join(" ", conditions); // read the union between OR and AND
                    query += ") ";
                    // Adds " OR " after every column except the last one in the array.
                    if (!(Array.IndexOf(settings.Columns, column) >= settings.Columns.Length - 1)) query += " OR ";
                }
            }

            // Trims whitespace, then any trailing 'O' and 'R' characters, which drops the dangling
            // OR from the regex branch: "Name REGEXP @search OR" becomes "Name REGEXP @search ".
            if (settings.Columns.Length > 0 && (settings.Regex || settings.SQLPatterns.Count > 0)) query = query.Trim().TrimEnd("OR".ToCharArray());

            // Adds one ")" per open parenthesis: the caller's starting count plus the one opened
            // here. FindFiles with roots starts at 0 and ends with one ")"; with ids only it
            // starts at 1 and ends with two.
            while (parenthesisWhere > 0)
            {
                query += ")"; // parenthesis
                parenthesisWhere--;
            }
        }

        /// <summary>
        ///     Makes mysql safe Regex
        /// </summary>
        /// <param name="searches">search list</param>
        /// <returns>string[]</returns>
        private static string PrepaireMysqlRegex(ICollection<string> searches)
        {
            var search = string.Empty;
            // A null or empty collection gives an empty pattern.
            if (searches == null || searches.Count == 0) return search;

            var trimedRegexes = new List<string>(searches);
            for (var i = 0; i < trimedRegexes.Count; i++)
            {
                // Each entry is converted on its own and then trimmed of leading and trailing '|',
                // so joining them adds no empty alternatives.
                var regexStr = PrepaireMysqlRegex(trimedRegexes[i]);
                trimedRegexes[i] = regexStr.Trim(new char[] { '|' });
            }

            // The converted entries become one alternation: "^img_\d+\.png$" alone ends as
            // img_[0-9]|\.png, and a second entry would follow after another '|'.
            search = string.Join("|", trimedRegexes);
            return search;
        }

        /// <summary>
        ///     Replaces regex in searches to mysql safe regex.
        /// </summary>
        /// <param name="search">Search text</param>
        /// <returns>string[]</returns>
        private static string PrepaireMysqlRegex(string search)
        {
            // A blank search gives an empty string.
            if (string.IsNullOrWhiteSpace(search)) return string.Empty;

            // Groups, the "?=", "?!" and "?:" prefixes (commas as well, since they sit in the
            // character class), \w, ^, $, \b, a doubled backslash before g, and + are each
            // replaced by '|', which splits the pattern into plain pieces. "^img_\d+\.png$"
            // becomes |img_\d|\.png|.
            search = Regex.Replace(search,
                @"\(|\)|\?[\=,\!,\:]*|\\w|\^|\$|\\b|\\\\g|\+",
                "|", RegexOptions.IgnoreCase);
            // ".*" and "\*" also become separators, since the pieces around them are matched on
            // their own.
            search = Regex.Replace(search, Regex.Escape(".*"), "|");
            search = Regex.Replace(search, Regex.Escape("\\*"), "|");
            // \d and \D become [0-9] and [^0-9], so "|img_\d|" turns into "|img_[0-9]|".
            search = Regex.Replace(search, Regex.Escape("\\d"), "[0-9]");
            search = Regex.Replace(search, Regex.Escape("\\D"), "[^0-9]");
            // \s and \S become bracket classes of space, form feed, newline, carriage return, tab
            // and vertical tab; the C# escapes put those literal characters into the SQL pattern.
            search = Regex.Replace(search, Regex.Escape("\\s"), "[ \f\n\r\t\v]");
            search = Regex.Replace(search, Regex.Escape("\\S"), "[^ \f\n\r\t\v]");
            // Runs of '|' from neighbouring replacements collapse into one, so no empty
            // alternatives are left between them.
            search = Regex.Replace(search, @"\|{2,}", "|");
            return search;
        }

        /// <summary>
        ///     Get file paths by their parent ids
        /// </summary>
        /// <param name="parentIds">Parent ids</param>
        /// <returns>unique file paths</returns>
        public IEnumerable<string> GetFavoriteItems(IEnumerable<long> parentIds)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // Parent ids are written into the query as a literal comma-separated list.
            var sIDs = string.Join(",", parentIds.Select(x => x.ToString()).ToArray());
            var srcQuery = $"SELECT {Column.Path} FROM {Tables.filedata} " +
                           $"LEFT JOIN {Tables.file} ON {Tables.file}.{Column.FileDataId}={Tables.filedata}.{Column.ID} " +
                           $"WHERE {Column.ParentId} IN ({sIDs}) GROUP BY {Column.Path}";
            try
            {
                using (var table = DbConnector.GetTable(srcQuery))
                {
                    // The result is a deferred LINQ query over the table's rows; rows are read
                    // only when the caller enumerates it. Query errors are logged with the query
                    // text and rethrown.
                    return table.AsEnumerable().Select(row => row.Field<string>(Column.Path));
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, srcQuery);
                throw;
            }
        }

        /// <summary>
        ///     Gives unique paths which are under the parent id. It has caching system and remove caching after 10sec
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="parentColumn"></param>
        /// <returns></returns>
        public IEnumerable<string> GetGalleryShortCuts(long parentId,
            Column parentColumn = Column.ParentFileId)
        {
            // The parent id as text is the cache key. A cached value of another type falls through
            // to a fresh query.
            if (_cache.Contains(parentId.ToString()))
            {
                var result = _cache.Get(parentId.ToString()) as IEnumerable<string>;
                if (result != null) return result;
            }

            var selectQuery = string.Empty;
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;
            selectQuery += $"SELECT {Tables.filedata}.{Column.Path}";

            // For materials the parent id is a material id: the joins find its materialdata row
            // and the file rows whose ParentMaterialId equals that materialdata id. For any other
            // column, file rows are matched on parentColumn = parentId directly.
            if (parentColumn == Column.ParentMaterialId)
                selectQuery += $" FROM ({Tables.materialdata}, {Tables.file}) " +
                               $" LEFT Join {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                               $" LEFT Join {Tables.material} ON {Tables.material}.{Column.ID}={parentId} " +
                               $" WHERE {Tables.file}.{parentColumn}={Tables.materialdata}.{Column.ID}" +
                               $" AND {Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId}";
            else
                selectQuery += $" FROM {Tables.file} " +
                               $" LEFT Join {Tables.filedata} ON {Tables.filedata}.{Column.ID}={Tables.file}.{Column.FileDataId} " +
                               $" WHERE {Tables.file}.{parentColumn}={parentId}";

            // Grouping by path drops duplicate links, and the rows follow the gallery's ListIndex
            // order.
            selectQuery += $" GROUP BY {Tables.filedata}.{Column.Path} " +
                           $" ORDER BY {Tables.file}.{Column.ListIndex}";
            try
            {
                using (var table = DbConnector.GetTable(selectQuery))
                {
                    // The deferred path query is stored for ten seconds under the parent id;
                    // RemoveCache or a full Trim removes it sooner.
                    var paths = table.AsEnumerable().Select(row => row.Field<string>(Column.Path));
                    var policy = new CacheItemPolicy
                    {
                        AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(10.0)
                    };
                    _cache.Set(parentId.ToString(), paths, policy);
                    return paths;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
            }

            // On a query error the caller gets an empty array, not an exception.
            return Array.Empty<string>();
        }

        /// <summary>
        ///     Add short cut
        /// </summary>
        /// <param name="parentId">Parent id</param>
        /// <param name="shortcutPaths">list of paths</param>
        public bool AddShortCuts(long parentId, List<string> shortcutPaths)
        {
            // Null or empty input adds nothing and returns false.
            if (shortcutPaths == null || shortcutPaths.Count < 1) return false;

            // More than 250 paths are handed in chunks to recursive calls; the returned flag is
            // the one from the last chunk.
            if (shortcutPaths.Count > 250)
            {
                var lists = shortcutPaths.Split(250);
                var added = false;
                foreach (var lst in lists) added = AddShortCuts(parentId, lst.ToList());
                return added;
            }

            // Removes duplicate paths, ignoring case, and names them @path0, @path1 and so on.
            // Item1 holds the names joined by commas and Item2 the parameters. The ref only
            // reassigns this method's own parameter variable.
            var f = GetFilesQuery(ref shortcutPaths);
            // Every path must have a filedata row before its id can be looked up below.
            AddUniqueFileDataPaths(f.Item1, f.Item2);
            var selectQuery = string.Empty;
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;

            // One row per filedata id, together with the ParentId of one of its file rows (or null
            // if it has none); that sampled ParentId decides whether a link is added.
            selectQuery += $"SELECT {Tables.filedata}.{Column.ID},{Column.Path}, {Tables.file}.{Column.ParentId} " +
                   $"FROM {Tables.filedata} " +
                   $"LEFT JOIN {Tables.file} ON {Tables.file}.{Column.FileDataId}={Tables.filedata}.{Column.ID} " +
                   $"WHERE {Column.Path} IN ({f.Item1})" +
                   $"GROUP BY {Tables.filedata}.{Column.ID}";

            // The same @pathN parameters are bound again for the IN list.
            var tbl = DbConnector.GetTable(selectQuery, f.Item2, false);
            var rowss = tbl?.Rows;
            var queries = new List<string>(shortcutPaths.Count);
            if (rowss != null && rowss.Count > 0)
            {
                // One timestamp is shared by all links added in this call.
                var action = GetNowUnixTimestamp();
                // A link is added only when the sampled ParentId differs from the target, so a
                // path whose sampled link already points at this parent is skipped.
                foreach (DataRow dtRow in rowss)
                    if (!dtRow.HasErrors && dtRow.Field<long?>(Column.ParentId) != parentId)
                    {
                        selectQuery =
                            $"INSERT INTO {Tables.file} ({Column.Timestamp}, {Column.ParentId},{Column.FileDataId}) " +
                            $"VALUES ({action},{parentId},{dtRow.Field<long>(Column.ID)})";
                        queries.Add(selectQuery);
                    }

                // The rows are cleared once the INSERT texts are built.
                rowss.Clear();
            }

            try
            {
                // All inserts run as one batch. A failure is logged with the first insert and
                // rethrown; links inserted before the failure stay in place.
                DbConnector.UpdateTable(queries, null, false);
            }
            catch (Exception ex)
            {
                //some favorites are inserted as unique before the progress canceled.
                if (queries.Count > 0)
                    Logging.Instance.Error(ex, queries[0]);
                else
                    Logging.Instance.Error(ex);

                throw;
            }

            // Drops this parent's cached gallery list so the next read sees the new links.
            RemoveCache(parentId);
            // True when at least one link was queued, which is not the same as counting the rows
            // written.
            return queries.Count > 0;
        }

        private void AddUniqueFileDataPaths(string paramNames, List<DbParameter> parameters)
        {
            // Finds which of the given paths already have a filedata row.
            var selectQuery =
                $"SELECT {Column.ID},{Column.Path} FROM {Tables.filedata} WHERE {Column.Path} IN ({paramNames});";
            var tbl = DbConnector.GetTable(selectQuery, parameters, false);
            var rows = tbl?.Rows;
            // Starts from all parameter names; each path already in filedata takes its name out of
            // the list.
            var parametersName = new List<string>(parameters.Select(p => p.ParameterName));
            if (rows != null && rows.Count > 0)
            {
                foreach (DataRow dataRow in rows)
                {
                    // The parameter whose value equals the existing path, compared as exact
                    // ordinal strings, is the one removed: with @path0="a", @path1="b" and "a"
                    // already stored, only @path1 is left.
                    var pathToRemove = dataRow.Field<string>(Column.Path);
                    var name = parameters
                        .Where(p => string.Equals(p.Value.ToString(), pathToRemove))
                        .Select(p => p.ParameterName)
                        .FirstOrDefault();
                    parametersName.Remove(name);
                }

                rows.Clear();
            }

            // The remaining names become INSERT values, since AddToFileData writes each name
            // itself into VALUES(...); all parameters are passed so every name can be bound.
            AddToFileData(parametersName, parameters);
        }

        public bool AddAttachShortCuts(long parentItemId, List<string> shortcutPaths,
            Column parentColumn = Column.ParentFileId, bool insertAtFirst = false)
        {
            // Null or empty input adds nothing and returns false.
            if (shortcutPaths == null || shortcutPaths.Count < 1) return false;

            // More than 250 paths go in chunks; the result is the last chunk's flag.
            if (shortcutPaths.Count > 250)
            {
                var lists = shortcutPaths.Split(250);
                var added = false;
                foreach (var paths in lists)
                    added = AddAttachShortCuts(parentItemId, paths.ToList(), parentColumn, insertAtFirst);

                return added;
            }

            // Same preparation as AddShortCuts: remove duplicate paths, name them, and insert any
            // paths that are new.
            var f = GetFilesQuery(ref shortcutPaths);
            AddUniqueFileDataPaths(f.Item1, f.Item2);

            // Collects one INSERT per path that gets attached.
            var querySrcIds = new List<string>(shortcutPaths.Count);

            //Gallery always checks for existence
            var time = GetNowUnixTimestamp();
            //HACK: MySql 8.0 - Otherwise it gives error "SELECT list is not in GROUP BY clause and contains nonaggregated column" due to ONLY_FULL_GROUP_BY
            var selectQuery = string.Empty;
            // The grouped select below reads ungrouped columns, so MySQL needs the mode prefix.
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;
            // parentColumn picks which link column (parent file or parent material) is read, one
            // row per filedata id.
            selectQuery += $"SELECT {Tables.filedata}.{Column.ID},{Column.Path}, {Tables.file}.{parentColumn} " +
                           $"FROM {Tables.filedata} " +
                           $"LEFT JOIN {Tables.file} ON {Tables.file}.{Column.FileDataId}={Tables.filedata}.{Column.ID} " +
                           $"WHERE {Column.Path} IN ({f.Item1})" +
                           $"GROUP BY {Tables.filedata}.{Column.ID}";

            var tbl = DbConnector.GetTable(selectQuery, f.Item2, false);
            var rows = tbl?.Rows;
            if (rows != null && rows.Count > 0)
            {
                // Holds the ListIndex given to the next inserted link; it is raised by one before
                // each insert.
                long minMAxPosition;
                if (insertAtFirst)
                {
                    // When inserting first, the start sits below the current minimum by the row
                    // count plus one. With minimum 5 and 3 rows it starts at 1, and the links get
                    // 2, 3 and 4, all ahead of 5.
                    minMAxPosition = GetMinMaxPosition(parentItemId, GalleryPosition.MIN);
                    minMAxPosition -= rows.Count + 1;
                }
                else
                {
                    // When appending, numbering continues after the current maximum: a maximum of
                    // 7 gives 8, 9, 10. With no existing links the maximum reads as 0 and the new
                    // links get 1, 2, 3.
                    minMAxPosition = GetMinMaxPosition(parentItemId);
                }

                // The rows are copied to an array once so each requested path can be looked up in
                // them.
                var dataRows = rows.Cast<DataRow>().ToArray();
                // Walking the requested paths, not the rows, gives new links ListIndex values in
                // the caller's order.
                foreach (var path in shortcutPaths)
                {
                    // A row qualifies when it has no errors, its sampled link is not already this
                    // parent, and its path equals the requested path ignoring case.
                    var row = dataRows.FirstOrDefault(dtRow =>
                    {
                        if (!dtRow.HasErrors && dtRow.Field<long?>(parentColumn) != parentItemId)
                            return path.Equals(dtRow.Field<string>(Column.Path),
                                StringComparison.OrdinalIgnoreCase);

                        return false;
                    });

                    if (row != null)
                    {
                        minMAxPosition += 1;
                        selectQuery =
                            $"INSERT INTO {Tables.file} ({Column.Timestamp},{Column.ListIndex}, {parentColumn}, {Column.FileDataId}) " +
                            $"VALUES ({time},{minMAxPosition},{parentItemId},{row.Field<long>(Column.ID)})";
                        querySrcIds.Add(selectQuery);
                    }
                }

                rows.Clear();
            }

            try
            {
                // The inserts carry their values as literals; the path parameters are passed along
                // with them.
                DbConnector.UpdateTable(querySrcIds, f.Item2, false);
                // Trim(100) asks the cache to drop all of its entries, so no stale gallery or item
                // list stays cached.
                _cache.Trim(100);
            }
            catch (Exception ex)
            {
                // The error log gets the last statement text held in selectQuery.
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }

            // True when at least one link was queued.
            return querySrcIds.Count > 0;

            // Emits MAX or MIN from the enum name as an SQL aggregate over ListIndex for the
            // parent, using parentColumn from the enclosing method. No rows or a NULL aggregate
            // read as 0.
            long GetMinMaxPosition(long parentFileId, GalleryPosition position = GalleryPosition.MAX)
            {
                var positionQuery = $"SELECT {position}({Column.ListIndex}) as {Column.ListIndex} " +
                                    $"FROM {Tables.file} " +
                                    $"WHERE {parentColumn}={parentFileId}";
                return GetValue<long?>(positionQuery, Column.ListIndex).GetValueOrDefault();
            }
        }

        /// <summary>
        ///     Reorder gallery items
        /// </summary>
        /// <param name="parentFileId">Parent id</param>
        /// <param name="itemsData">Dictionary list {fileItemId, new listIndex}</param>
        /// <param name="parentColumn">set to MaterialDataId If it is from material</param>
        public void ReorderShortCuts(long? parentFileId, Dictionary<long, int> itemsData, Column parentColumn = Column.ParentFileId)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // Reordering needs a parent and at least two entries; anything less is ignored.
            if (itemsData == null || itemsData.Count < 2 || !parentFileId.HasValue) return;

            // For materials the caller passes a material id, while file rows point to the
            // materialdata id, so the id is translated first.
            if (parentColumn == Column.ParentMaterialId)
            {
                var selectQuery = $" SELECT {Tables.materialdata}.{Column.ID} " +
                                  $" FROM ({Tables.material}, {Tables.materialdata})" +
                                  $" WHERE {Tables.material}.{Column.ID}={parentFileId.Value}" +
                                  $" AND {Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId}";
                using (var tbl = DbConnector.GetTable(selectQuery))
                {
                    var result = tbl.Rows.Cast<DataRow>()
                        .Select(row => row.Field<long?>(Column.ID)).Where(id => id.HasValue).ToArray();
                    if (!result.Any()) return;

                    // The cache entry under the material id is dropped before the id variable is
                    // replaced, since GetGalleryShortCuts caches under the id it was given.
                    RemoveCache(parentFileId);
                    parentFileId = result[0];
                }
            }

            var querySrcIds = new List<string>(itemsData.Count);
            // Each key is matched against file.FileDataId and its value becomes the new ListIndex,
            // limited to links under the parent.
            foreach (var item in itemsData)
            {
                querySrcIds.Add(
                    $"UPDATE {Tables.file} SET {Column.ListIndex}={item.Value} " +
                    $" WHERE {parentColumn}={parentFileId} AND {Column.FileDataId} IN ({item.Key});");
            }

            try
            {
                // The entry under the resolved parent id is also dropped before the updates run.
                RemoveCache(parentFileId);
                DbConnector.UpdateTable(querySrcIds, null, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, querySrcIds.FirstOrDefault());
                throw;
            }
        }

        private void RemoveCache(long? parentFileId)
        {
            // Removes only the entry keyed by this parent id, if one exists.
            if (_cache.Contains(parentFileId.ToString()))
                _cache.Remove(parentFileId.ToString());
        }

        /// <summary>
        ///     Renames paths
        /// </summary>
        /// <param name="fileList">file list</param>
        public void RenameShortCuts(List<NameMapping> fileList)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            if (fileList == null || fileList.Count < 1) return;

            // Every cached list is dropped, since any of them may hold a renamed path.
            _cache.Trim(100);
            // More than 100 mappings are renamed in chunks of 100 by recursive calls; each chunk
            // merges duplicates on its own.
            if (fileList.Count > 100)
            {
                foreach (var bucket in fileList.Split(100))
                {
                    RenameShortCuts(bucket.ToList());
                }

                return;
            }

            var querySrcIds = new List<string>(fileList.Count);
            var parameters = new List<DbParameter>();
            var index = 0;
            foreach (var item in fileList)
            {
                // Entries without an old path are skipped. The index advances only for kept
                // entries, so the parameter names stay numbered without gaps.
                if (string.IsNullOrEmpty(item.OldPath)) continue;

                parameters.Add(DbConnector.GetDbParameter($"@newPath{index}", item.NewPath));
                parameters.Add(DbConnector.GetDbParameter($"@oldPath{index}", item.OldPath));
                // The old path is used as a LIKE pattern with '|' as escape character, so a % or _
                // in it acts as a wildcard unless escaped.
                var selectQuery = $"Update {Tables.filedata} SET {Column.Path}=@newPath{index} " +
                                  $"WHERE {Column.Path} LIKE @oldPath{index} ESCAPE '|';";
                index++;
                querySrcIds.Add(selectQuery);
            }

            try
            {
                DbConnector.UpdateTable(querySrcIds, parameters, true);
                // A rename can give two filedata rows the same path; MakeFilesUnique merges them
                // into one row.
                MakeFilesUnique();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, querySrcIds.FirstOrDefault());
                throw;
            }
        }

        /// <summary>
        ///     Copy old hash paths and adds to new hash by their paths. If the paths are null, than it copy all files.
        /// </summary>
        /// <param name="oldParentId">Old materialDataId</param>
        /// <param name="newParentId">New materialDataId</param>
        /// <param name="shortcutPaths">List of paths which are going to be copied</param>
        public void CopyShortCuts(long oldParentId, long newParentId, List<string> shortcutPaths = null)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            var now = GetNowUnixTimestamp();
            // INSERT...SELECT copies the old parent's file rows to the new parent, keeping image,
            // parent file and filedata references and stamping them with the current time;
            // ListIndex is not copied.
            var selectQuery = "INSERT INTO " +
                              $"{Tables.file} ({Column.Timestamp}, {Column.ParentId}, {Column.ImageId}, {Column.ParentFileId}, {Column.FileDataId}) " +
                              $"SELECT {now}, {newParentId}, {Column.ImageId}, {Column.ParentFileId}, {Column.FileDataId} " +
                              $"FROM {Tables.file} WHERE {Column.ParentId}={oldParentId}";
            // All cached lists are dropped before copying.
            _cache.Trim(100);
            // With paths given, each path becomes its own statement: the copy text, then " AND ",
            // then a test that FileDataId belongs to a filedata row whose Path is LIKE @pathN.
            if (shortcutPaths != null && shortcutPaths.Count > 0)
            {
                // This overload skips empty paths and numbers the parameters only for the paths it
                // keeps.
                var query = GetFilesQuery(ref shortcutPaths, selectQuery + " AND ");
                try
                {
                    DbConnector.UpdateTable(query.Item1, query.Item2, false);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }
            else
            {
                try
                {
                    // Without paths, every file row of the old parent is copied. Copy errors in
                    // both branches are logged and not rethrown.
                    DbConnector.UpdateTable(selectQuery, true);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, selectQuery);
                }
            }
        }

        /// <summary>
        ///     Move all files or paths from old parent id to new parent id
        /// </summary>
        /// <param name="newParentId">New parent id</param>
        /// <param name="oldParentId">Old parent id</param>
        /// <param name="shortcutPaths">Which paths are going to be moved</param>
        public void MoveShortCuts(long newParentId,long oldParentId,List<string> shortcutPaths = null)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // Moving changes the parent of existing file rows instead of adding new ones.
            var Sqlquery = $"UPDATE {Tables.file} SET {Column.ParentId} = {newParentId} WHERE {Column.ParentId} = {oldParentId}";
            _cache.Trim(100);
            if (shortcutPaths != null && shortcutPaths.Count > 0)
            {
                // As in CopyShortCuts, each path gets a full UPDATE statement limited by a LIKE
                // test on its filedata path.
                var strInq = GetFilesQuery(ref shortcutPaths, Sqlquery + " AND ");
                try
                {
                    // Unlike CopyShortCuts, move errors are logged and rethrown.
                    DbConnector.UpdateTable(strInq.Item1, strInq.Item2, true);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                    throw;
                }
            }
            else
            {
                try
                {
                    DbConnector.UpdateTable(Sqlquery, true);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, Sqlquery);
                    throw;
                }
            }
        }

        /// <summary>
        ///     Remove File records
        /// </summary>
        /// <param name="shortcutPaths">records to be deleted</param>
        /// <param name="parentId">parent id (If set null it removes records every where in DB</param>
        public void RemoveShortCuts(List<string> shortcutPaths, long? parentId = null)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            if (shortcutPaths == null || shortcutPaths.Count < 1) return;

            // Removes duplicate paths and names them @pathN for the IN lists below.
            var strInq = GetFilesQuery(ref shortcutPaths);
            _cache.Trim(100);
            string selectQuery;
            // With a parent, only that parent's links to the paths are deleted. Without one, the
            // filedata rows for the paths are deleted themselves.
            if (parentId.HasValue)
            {
                selectQuery =
                    $"DELETE FROM {Tables.file} WHERE " +
                    $"{Column.ParentId}={parentId.Value} AND " +
                    $"{Column.FileDataId} IN " +
                    $"(SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} IN({strInq.Item1}) )";
            }
            else
            {
                selectQuery =
                    $"DELETE FROM {Tables.filedata} WHERE {Column.Path} IN({strInq.Item1})";
            }

            try
            {
                DbConnector.UpdateTable(selectQuery, strInq.Item2, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }
        }

        /// <summary>
        ///     Remove gallery files
        /// </summary>
        /// <param name="parentItemId">mataItem Id</param>
        /// <param name="parentColumn">Parent column</param>
        /// <param name="shortcutPaths">paths</param>
        public void RemoveGalleryShortCuts(long? parentItemId, Column parentColumn, List<string> shortcutPaths)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // A null parent id removes nothing.
            if (!parentItemId.HasValue) return;

            _cache.Trim(100);
            // The paths become the @pathN list matched against filedata.
            var strInq = GetFilesQuery(ref shortcutPaths);
            var selectQuery = $"DELETE FROM {Tables.file} ";
            // For materials, the material id is mapped through a subquery to its materialdata id,
            // which is what ParentMaterialId holds.
            if (parentColumn == Column.ParentMaterialId)
                selectQuery += $" WHERE {parentColumn}" +
                               $" IN ( SELECT {Column.MaterialDataId} FROM {Tables.material} WHERE {Tables.material}.{Column.ID}={parentItemId.Value} ) ";
            else
                selectQuery += $" WHERE {parentColumn}={parentItemId.Value} ";

            // Only links whose filedata path is in the given list are deleted.
            selectQuery +=
                $" AND {Tables.file}.{Column.FileDataId} IN " +
                $" (SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} IN({strInq.Item1}) )";
            try
            {
                DbConnector.UpdateTable(selectQuery, strInq.Item2, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }
        }

        /// <summary>
        ///     Remove gallery paths by masks
        /// </summary>
        /// <param name="maskList">Masks</param>
        /// <param name="parentItemIds">Parent ids</param>
        /// <param name="parentColumn">Parent column</param>
        public void RemoveGalleryShortCutsByMask(List<string> maskList, List<long> parentItemIds = null,
            Column parentColumn = Column.ParentFileId)
        {
            if (maskList == null || maskList.Count < 1) return;

            for (var i = 0; i < maskList.Count; i++)
            {
                // Spaces and '%' are trimmed from both ends so each mask is wrapped in exactly one
                // pair of '%' below: " %tmp% " becomes "tmp". The caller's list is edited in place
                // by this loop and by RemoveAll.
                var mask = maskList[i].Trim().Trim('%').Trim();
                maskList[i] = mask;
            }

            maskList.RemoveAll(str => { return string.IsNullOrWhiteSpace(str); });
            // Duplicates that differ only in case are removed, and the result is a new list.
            maskList = maskList.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (maskList.Count < 1) return;

            var conditions = new List<string>(maskList.Count);
            var parameters = new List<DbParameter>();
            var index = 0;
            foreach (var fileName in maskList)
            {
                // Each mask matches anywhere in the path: "tmp" is bound as "%tmp%".
                parameters.Add(DbConnector.GetDbParameter($"@path{index}", '%' + fileName + '%'));
                var queryRow = $" {Column.Path} LIKE @path{index} ";
                index++;
                conditions.Add(queryRow);
            }

            var selectQuery = string.Empty;
            // With no parents given, every gallery link (a file row with a parent file or parent
            // material) whose path matches a mask is deleted. The join puts " ESCAPE '|' OR"
            // between conditions, so two masks read "Path LIKE @path0  ESCAPE '|' OR Path LIKE
            // @path1 ".
            if (parentItemIds == null || parentItemIds.Count < 1)
                selectQuery = $"DELETE FROM {Tables.file} WHERE " +
                              $"({Column.ParentFileId} IS NOT NULL OR {Column.ParentMaterialId} IS NOT NULL )" +
                              $" AND " +
                              $"{Column.FileDataId} IN (SELECT {Column.ID} FROM {Tables.filedata} WHERE ( {string.Join(" ESCAPE '|' OR", conditions)} ) )";
            else
                selectQuery = $"DELETE FROM {Tables.file} WHERE {parentColumn} IN ({string.Join(",", parentItemIds)}) " +
                              $" AND " +
                              $"{Column.FileDataId} IN " +
                              $"(SELECT {Column.ID} FROM {Tables.filedata} WHERE ( {string.Join(" ESCAPE '|' OR", conditions)} ) )";

            try
            {
                DbConnector.UpdateTable(selectQuery, parameters, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }

            // The cache is trimmed only after the delete succeeds.
            _cache.Trim(100);
        }

        /// <summary>
        ///     Remove all GalleryFiles
        /// </summary>
        /// <param name="parentItemIds">parentIds</param>
        /// <param name="parentColumn">parent column</param>
        public void RemoveAllGalleryShortCuts(List<long> parentItemIds, Column parentColumn = Column.ParentFileId)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // Null or empty parent lists delete nothing.
            if (parentItemIds == null || parentItemIds.Count < 1) return;

            _cache.Trim(100);
            var selectQuery = $"DELETE FROM {Tables.file} ";

            // Deletes every link whose parentColumn holds one of the ids, whatever its path.
            selectQuery += $" WHERE {parentColumn} IN ({string.Join(",", parentItemIds)})";
            try
            {
                DbConnector.UpdateTable(selectQuery, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }
        }

        /// <summary>
        ///     Get an item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query">Query</param>
        /// <param name="column">Select item column name</param>
        /// <returns></returns>
        public T GetValue<T>(string query, Column column)
        {
            // Reads the column from the first row only; no rows give default(T), and a null cell
            // comes back as null when T is nullable.
            using (var dtTable = DbConnector.GetTable(query))
            {
                var rows = dtTable?.Rows;
                if (rows == null || rows.Count < 1) return default;

                return rows[0].Field<T>(column);
            }
        }

        public T GetValue<T>(string query, Column column, IEnumerable<DbParameter> parameters)
        {
            // Same as the overload above, with parameters bound to the query.
            using (var dtTable = DbConnector.GetTable(query, parameters, false))
            {
                var rows = dtTable?.Rows;
                if (rows == null || rows.Count < 1) return default;

                return rows[0].Field<T>(column);
            }
        }

        /// <summary>
        ///     Get unique db files path
        /// </summary>
        /// <param name="enumerable"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private Tuple<List<string>, List<DbParameter>> GetFilesQuery(ref List<string> enumerable, string prefix)
        {
            // A null list gives empty conditions and no parameters.
            if (enumerable == null)
                return new Tuple<List<string>, List<DbParameter>>(new List<string>(), new List<DbParameter>());

            // Duplicates that differ only in case are removed, and the caller's variable is set to
            // the new list.
            enumerable = enumerable.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var conditions = new List<string>(enumerable.Count);
            var parameters = new List<DbParameter>();
            var index = 0;
            foreach (var filePath in enumerable)
            {
                // Empty paths are skipped, and the index counts only kept paths.
                if (string.IsNullOrEmpty(filePath)) continue;

                parameters.Add(DbConnector.GetDbParameter($"@path{index}", filePath));
                // Each element is a complete condition that starts with the prefix, so a caller
                // can run each one as its own statement.
                var queryRow =
                    $" {prefix} {Tables.file}.{Column.FileDataId} " +
                    $"IN( SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.Path} LIKE @path{index} ESCAPE '|')";
                index++;
                conditions.Add(queryRow);
            }

            return new Tuple<List<string>, List<DbParameter>>(conditions, parameters);
        }

        private Tuple<string, List<DbParameter>> GetFilesQuery(ref List<string> files)
        {
            // Null or empty gives an empty name list and no parameters.
            if (files == null || files.Count == 0) return new Tuple<string, List<DbParameter>>(string.Empty, new List<DbParameter>());

            // Duplicates that differ only in case are removed before numbering. Empty strings are
            // not skipped here, unlike the other overload.
            files = files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var parameters = new List<DbParameter>();
            var index = 0;
            foreach (var file in files)
            {
                parameters.Add(DbConnector.GetDbParameter($"@path{index}", file));
                index++;
            }

            // Item1 is the comma-joined names, such as "@path0,@path1,@path2", ready to sit inside
            // IN (...).
            return new Tuple<string, List<DbParameter>>(string.Join(",", parameters.Select(e => e.ParameterName)),
                parameters);
        }

        /// <summary>
        ///     Add items to file data table
        /// </summary>
        /// <param name="fileDataPaths">paths</param>
        /// <param name="parameters">params</param>
        private void AddToFileData(List<string> fileDataPaths, IEnumerable<DbParameter> parameters)
        {
            // Each entry is a parameter name, not a path.
            var queries = new List<string>(fileDataPaths.Count);
            foreach (var path in fileDataPaths)
            {
                if (string.IsNullOrEmpty(path)) continue;

                // The name itself becomes the inserted value, giving "INSERT INTO filedata (Path)
                // VALUES (@path1)", and it is bound from the parameters passed in.
                var cmdtxuery = $"INSERT INTO {Tables.filedata} ({Column.Path}) " + "VALUES (" + path + ")";
                queries.Add(cmdtxuery);
            }

            try
            {
                // All inserts run as one batch. A failure is logged with the first statement and
                // rethrown.
                DbConnector.UpdateTable(queries, parameters, false);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, queries.FirstOrDefault());
                throw;
            }
        }

        public bool IsOldDataBase()
        {
            // True when either named table exists.
            return DbConnector.IsTableExist("db_version") || DbConnector.IsTableExist("node_type");
        }

        /// <summary>
        ///    Get rid of unused systemFiles
        /// </summary>
        public void UpdateCache()
        {
            // Drops all cached entries; the null check covers a cache that was never built.
            _cache?.Trim(100);
        }

        /// <summary>
        ///    Removes Material Library
        /// </summary>
        /// <param name="dbIndexes">ids</param>
        /// <param name="parentId">Parent id</param>
        public void RemoveMaterials(List<long> dbIndexes, long? parentId = null)
        {
            if (dbIndexes == null || dbIndexes.Count < 1) return;

            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");

            string selectQuery;
            // dbIndexes are material ids, written into the SQL as a literal list.
            var inq = string.Join(",", dbIndexes);
            // With a parent, the material rows under it whose ids are listed are deleted. Without
            // one, the materialdata rows those material ids point to are deleted instead.
            if (parentId.HasValue)
                selectQuery =
                    $"DELETE FROM {Tables.material} WHERE " +
                    $" {Tables.material}.{Column.ParentId}={parentId.Value} AND " +
                    $" {Tables.material}.{Column.MaterialDataId} IN " +
                    $" (SELECT {Tables.materialdata}.{Column.ID} FROM {Tables.materialdata} " +
                    $" WHERE {Tables.material}.{Column.ID} IN({inq}) " +
                    $"  AND {Tables.material}.{Column.MaterialDataId} = {Tables.materialdata}.{Column.ID} )";
            else
                selectQuery =
                    $"DELETE FROM {Tables.materialdata} WHERE {Column.ID} IN" +
                    $" (SELECT {Tables.material}.{Column.MaterialDataId} FROM {Tables.material} " +
                    $" WHERE {Tables.material}.{Column.ID} IN({inq}) )";
            try
            {
                DbConnector.UpdateTable(selectQuery, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }
        }

        /// <summary>
        /// Returns data itemID. If it is directory, it uses parent id to make a match. Otherwise, returns saved files only.
        /// </summary>
        /// <param name="path">full path</param>
        /// <param name="table">tables which has items</param>
        /// <param name="parentId">Material ids for directories so far</param>
        /// <returns>Item id</returns>
        [CanBeNull]
        public long? GetDataItemID(string path, Tables table = Tables.filedata, long? parentId = null)
        {
            // A blank path has no id.
            if (string.IsNullOrWhiteSpace(path)) return null;

            var parameters = new List<DbParameter>()
            {
                DbConnector.GetDbParameter($"@{Column.Path}", path)
            };

            string selectQuery;
            // Directory nodes are looked up by path under a given parent.
            if (table == Tables.directory)
            {
                // A missing parent is allowed but logged, along with the name of the calling
                // method.
                if (!parentId.HasValue)
                {
                    var trace = new StackTrace();
                    Logging.Instance.Warn(
                        $"{Logging.GetCurrentMethod()} parentId is null\n{trace.GetFrame(1)?.GetMethod()?.Name}");
                }

                // A null parent binds a null value, and under standard SQL "ParentId = NULL"
                // matches no row, so the lookup returns null.
                parameters.Add(DbConnector.GetDbParameter("@" + Column.ParentId.ToString(), parentId));

                selectQuery = $"SELECT {Tables.directory}.{Column.ID} FROM {Tables.directory} " +
                              $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                              $" WHERE IFNULL(true, {Tables.directory}.{Column.DirectoryType} NOT IN({(int)DirectoryType.Favorites},{(int)DirectoryType.Catalog}))" +
                              $" AND {Tables.directory}.{Column.ParentId}=@{Column.ParentId} " +
                              $" AND {Tables.directorydata}.{Column.Path} LIKE @{Column.Path} ESCAPE '|';";
                return GetValue<long?>(selectQuery, Column.ID, parameters);
            }

            // Directory data is looked up by path alone. Rows linked to a Favorites or Catalog
            // directory are excluded, while rows with no directory give NULL, which IFNULL turns
            // into true, so those are kept.
            if (table == Tables.directorydata)
            {
                selectQuery = $"SELECT {table}.{Column.ID} FROM {table} " +
                              $" LEFT JOIN {Tables.directory} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                              $" WHERE IFNULL({Tables.directory}.{Column.DirectoryType} NOT IN({(int)DirectoryType.Favorites},{(int)DirectoryType.Catalog}), true)" +
                              $" AND {Tables.directorydata}.{Column.Path} LIKE @{Column.Path} ESCAPE '|';";
                // When the join gives several rows, GetValue reads only the first id.
                return GetValue<long?>(selectQuery, Column.ID, parameters);
            }


            // Any other table is looked up by Path LIKE the given value, first match only.
            selectQuery =
                $"SELECT {Column.ID} FROM {table} WHERE {Column.Path} LIKE @{Column.Path} ESCAPE '|' LIMIT 1;";
            return GetValue<long?>(selectQuery, Column.ID, parameters);
        }

        /// <summary>
        ///    Gets file datas with their ids
        /// </summary>
        /// <param name="files">file entries</param>
        /// <returns>DataTable with file ids and paths</returns>
        public DataTable GetDataItemIDs(List<string> files)
        {
            // Null or empty input returns null.
            if (files == null || files.Count == 0) return null;
            var parameters = new List<DbParameter>(files.Count);
            var index = 0;
            foreach (var path in files)
            {
                var parameter = DbConnector.GetDbParameter($"@{Column.Path}{index}", path);
                parameters.Add(parameter);
                index++;
            }

            // The placeholder names are rebuilt by index and match the parameters made above one
            // for one.
            var psNamesList = new List<string>();
            for (var i = 0; i < files.Count; i++)
                psNamesList.Add($"@{Column.Path}" + i);

            var psNames = string.Join(",", psNamesList);
            var selectQuery =
                $"SELECT {Column.Path},{Column.ID} FROM {Tables.filedata} WHERE {Column.Path} IN ({psNames})";
            // Paths with no filedata row are simply absent from the table. The caller owns the
            // returned table.
            return DbConnector.GetTable(selectQuery, parameters, false);
        }

        /// <summary>
        /// Gets Materiallibrary itemID based on their hashed_files and parentIDs
        /// </summary>
        /// <param name="matAttrib">HashOfFile</param>
        /// <param name="parentId">MaterialLibrary or Favorites id</param>
        /// <returns></returns>
        [CanBeNull]
        public long? GetMaterialItemID(long matAttrib, long parentId)
        {
            // Ids below 1 are taken as unset and return null.
            if (matAttrib < 1 || parentId < 1) return null;

            // Finds the material row under the parent whose materialdata has this HashData value.
            var selectQuery =
                $"SELECT {Tables.material}.{Column.ID} FROM {Tables.material} " +
                $" LEFT JOIN {Tables.materialdata} ON {Tables.materialdata}.{Column.HashData}={matAttrib} " +
                $" WHERE  {Tables.material}.{Column.MaterialDataId}={Tables.materialdata}.{Column.ID}" +
                $" AND {Tables.material}.{Column.ParentId}={parentId};";
            var result = GetValue<long?>(selectQuery, Column.ID);
            return result;
        }

        /// <summary>
        ///    Gets material data id based on its Hashed_File ID
        /// </summary>
        /// <param name="matAttrib">HashOfFile</param>
        /// <returns></returns>
        [CanBeNull]
        public long? GetMaterialDataItemID(long matAttrib)
        {
            // A hash below 1 is taken as unset.
            if (matAttrib < 1) return null;

            var selectQuery =
                $"SELECT {Column.ID} FROM {Tables.materialdata} " +
                $" WHERE {Column.HashData}={matAttrib} ";
            var result = GetValue<long?>(selectQuery, Column.ID);
            return result;
        }

        /// <summary>
        /// Get item with thumbnail and short paths
        /// </summary>
        /// <param name="files">full paths</param>
        /// <param name="treeCategory">Result item lost its category but not so much memory jump</param>
        /// <returns>Item data</returns>
        public List<ItemData> GetFilesItemData(List<string> files,DbCategory treeCategory)
        {
            // Null or empty input gives an empty list.
            if (files == null  || files.Count < 1) return new List<ItemData>();
            
            // The key combines the number of files with the category. A cached list is reused only
            // if it holds one item per requested file and every cached name is among them.
            var exportKey = files.Count + treeCategory.ToString();
            // A cached list is checked against the request before being reused.
            if (_cache.Contains(exportKey))
            {
                if (_cache.Get(exportKey) is IEnumerable<ItemData> result)
                {
                    var  resultItmes =result.ToList();
                    // Names are compared ignoring case.
                    if (resultItmes.Count == files.Count && resultItmes.All(itm => files.Contains(itm.Name, StringComparer.OrdinalIgnoreCase)))
                        // This  table is recent too it has same file numbers
                        return resultItmes;
                }
            }


            var selectQuery = string.Empty;
            // The mode prefix is prepared before the size check; the chunked branch below does not
            // use it.
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;

            var itemsData = new List<ItemData>();
            // it makes performance issuses Otherwise
            if (files.Count > 500)
            {
                // More than 500 files go in chunks of 500 by recursive calls. Each chunk caches
                // its own list under its own key, and the combined list is not cached.
                foreach (var items in files.Split(500))
                {
                    var itemData = GetFilesItemData(items.ToList(), treeCategory);
                    itemsData.AddRange(itemData);
                }

                return itemsData;
            }

            // One parameter per path, named @Path0, @Path1 and so on.
            var parameters = new List<DbParameter>(files.Count);
            var index = 0;
            foreach (var file in files)
            {
                var name = $"@{Column.Path}{index}";
                var parameter = DbConnector.GetDbParameter(name, file);
                parameters.Add(parameter);
                index++;
            }

            var psNamesList = new List<string>();
            for (var i = 0; i < files.Count; i++)
                psNamesList.Add($"@{Column.Path}" + i);

            var psNames = string.Join(",", psNamesList);
            // Builds "directoryId$directoryPath" per directory; GROUP_CONCAT joins them with
            // commas into the CategoryData column that ItemData parses into FavoritesData entries.
            var dirIdPath = Concat($"{Tables.directory}.{Column.ID}",
                $"{Tables.directorydata}.{Column.Path}",
                "$"
            );
            // One row per filedata id. The parentFile join reaches the directories that link the
            // file, and the childFile join reaches its gallery entries and their paths. NumGallery
            // counts the gallery entries in a subquery. Ungrouped child columns come from one of
            // the child rows, which is why MySQL gets the mode prefix.
            selectQuery += $"SELECT {Tables.filedata}.{Column.ID} as {"Parent_FileID"},"
                           + $" {Tables.filedata}.{Column.Path},"
                           + $" GROUP_CONCAT(DISTINCT({dirIdPath})) as {Column.Category}Data,"
                           + $"{"childFileData"}.{Column.ID} as FileData_ThumbID,"
                           + $" {"childFile"}.{Column.ID} as ThumbnailID,"
                           + $" {"childFile"}.{Column.ListIndex} as GalleryIndex,"
                           + $" {"childFileData"}.{Column.Path},"
                           + $" {Tables.filedata}.{Column.Rating},"
                           + $" {Tables.filedata}.{Column.UserComment},"
                           + $" (SELECT COUNT({Column.ID}) AS the_count FROM {Tables.file}"
                           + $" WHERE {Tables.file}.{Column.ParentFileId} = {Tables.filedata}.{Column.ID}"
                           + $" GROUP BY {Tables.file}.{Column.ParentFileId}) as NumGallery"
                           + $" FROM {Tables.filedata} "
                           + $" LEFT JOIN {Tables.file} as {"parentFile"} ON {"parentFile"}.{Column.FileDataId}={Tables.filedata}.{Column.ID} "
                           + $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID}={"parentFile"}.{Column.ParentId} "
                           + $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} "
                           + $" LEFT JOIN {Tables.file} as {"childFile"} ON {"childFile"}.{Column.ParentFileId} = {Tables.filedata}.{Column.ID} "
                           + $" LEFT JOIN {Tables.filedata} as {"childFileData"} ON {"childFileData"}.{Column.ID} = {"childFile"}.{Column.FileDataId} "
                           + $" WHERE {Tables.filedata}.{Column.Path} IN ({psNames}) "
                           + "  GROUP BY  Parent_FileID "
                           + $" ORDER BY {"childFile"}.{Column.ListIndex} ";
            // Each row becomes an ItemData named by its Path column, in the order the query
            // returned.
            using (var tbl = DbConnector.GetTable(selectQuery, parameters, false))
            {
                foreach (var row in tbl.Rows)
                {
                    var path = ((DataRow)row).Field<string>(Column.Path);
                    var itemData = new ItemData((DataRow)row, path);
                    itemsData.Add(itemData);
                }

                // Stored for ten seconds under the count-plus-category key, so repeated requests
                // for the same files skip the query.
                var now = DateTimeOffset.Now.AddSeconds(10.0);
                var policy = new CacheItemPolicy
                {
                    AbsoluteExpiration = now
                };
                _cache.Set(exportKey, itemsData.AsEnumerable(), policy);
            }

            return itemsData;
        }

        /// <summary>
        /// Get an single file
        /// </summary>
        /// <param name="filedataId">filedataId</param>
        /// <param name="parsingName">search text</param>
        /// <returns></returns>
        private ItemData GetFileItemData(long filedataId, string parsingName)
        {
            // Without a path and without a positive id, there is nothing to look up.
            if (string.IsNullOrEmpty(parsingName) && filedataId < 1) return default;

            var selectQuery = string.Empty;
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;
            // The path parameter is always bound, even when the lookup goes by id.
            var parameters = new[]
            {
                DbConnector.GetDbParameter($"@{Column.Path}", parsingName)
            };

            var dirIdPath = Concat($"{Tables.directory}.{Column.ID}",
                $"{Tables.directorydata}.{Column.Path}",
                "$"
            );

            // GalleryIndex is the lowest child ListIndex, and the Path column is the path of the
            // child at that index, which serves as the thumbnail.
            selectQuery += $"SELECT {Tables.filedata}.{Column.ID} as {"Parent_FileID"},"
                           + $" GROUP_CONCAT(DISTINCT({dirIdPath})) as {Column.Category}Data,"
                           + $"{"childFileData"}.{Column.ID} as FileData_ThumbID,"
                           + $" {"childFile"}.{Column.ID} as ThumbnailID,"
                           + $" MIN({"childFile"}.{Column.ListIndex}) as GalleryIndex,"
                           + $" (SELECT {Tables.filedata}.{Column.Path} " +
                           $" FROM {Tables.filedata} " +
                           $" WHERE {Tables.filedata}.{Column.ID}={"childFile"}.{Column.FileDataId} " +
                           $" AND {"childFile"}.{Column.ListIndex}=MIN({"childFile"}.{Column.ListIndex}) " +
                           $" GROUP BY {Tables.filedata}.{Column.ID}) as {Column.Path},"
                           + $" {Tables.filedata}.{Column.Rating},"
                           + $" {Tables.filedata}.{Column.UserComment},"
                           + $" (SELECT COUNT({Column.ID}) AS the_count FROM {Tables.file}"
                           + $" WHERE {Tables.file}.{Column.ParentFileId} = {Tables.filedata}.{Column.ID}"
                           + $" GROUP BY {Tables.file}.{Column.ParentFileId}) as NumGallery"
                           + $" FROM {Tables.filedata} "
                           + $" LEFT JOIN {Tables.file} as {"parentFile"} ON {"parentFile"}.{Column.FileDataId}={Tables.filedata}.{Column.ID} "
                           + $" LEFT JOIN {Tables.file} as {"childFile"} ON {"childFile"}.{Column.ParentFileId} = {Tables.filedata}.{Column.ID} "
                           + $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID}={"parentFile"}.{Column.ParentId} "
                           + $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} "
                           + $" LEFT JOIN {Tables.filedata} as {"childFileData"} ON {"childFileData"}.{Column.ID} = {"childFile"}.{Column.FileDataId} ";
            // A positive id wins; otherwise the path is matched with LIKE.
            if (filedataId > 0)
                selectQuery += $" WHERE {Tables.filedata}.{Column.ID}={filedataId}";
            else
                selectQuery += $" WHERE {Tables.filedata}.{Column.Path} LIKE @{Column.Path} ESCAPE '|' ";

            // Grouping per child row, ordering by ListIndex and taking LIMIT 1 yields the first
            // gallery entry.
            selectQuery +=
                $" GROUP BY {"childFile"}.{Column.ID} "
                + $" ORDER BY {"childFile"}.{Column.ListIndex} "
                + " LIMIT 1";

            using (var tbl = DbConnector.GetTable(selectQuery, parameters, false))
            {
                if (tbl.Rows.Count > 0)
                {
                    // The name is left empty, since this constructor call passes no item name.
                    var result = new ItemData(tbl.Rows[0]);
                    return result;
                }
            }

            // Not found returns default(ItemData), whose Id is 0 and FavoriteData null, unlike the
            // constructor's -1 and empty array.
            return default;
        }

        /// <summary>
        ///   Gets file item data based on its parsing name
        /// </summary>
        /// <param name="parsingName">search text</param>
        /// <returns></returns>
        public ItemData GetFileItemData(string parsingName)
        {
            // Id 0 sends the lookup through the path branch.
            return GetFileItemData(0, parsingName);
        }

        /// <summary>
        ///    Gets file data based on its id
        /// </summary>
        /// <param name="filedataId">fileid</param>
        /// <returns></returns>
        public ItemData GetFileItemData(long filedataId)
        {
            // An empty path with a positive id sends the lookup through the id branch.
            return GetFileItemData(filedataId, string.Empty);
        }

        /// <summary>
        /// Get Materiallibrary details
        /// </summary>
        /// <param name="materialId">materialId</param>
        /// <returns></returns>
        public ItemData GetMaterialItemData(long materialId)
        {
            // Ids below 1 return default(ItemData).
            if (materialId < 1) return default;

            var selectQuery = string.Empty;
            if (DbConnector is MySqlConnector) selectQuery = MY_SQL_SET_MODE;

            var dirIdPath = Concat($"{Tables.directory}.{Column.ID}",
                $"{Tables.directorydata}.{Column.Path}",
                "$"
            );

            // matJoin gathers every material row that shares the requested material's
            // materialdata, and the favorites directories holding those rows feed CategoryData.
            // Gallery entries are read through ParentMaterialId; grouping and LIMIT 1 return one
            // row, ordered by gallery index.
            selectQuery += $"SELECT {Tables.materialdata}.{Column.ID} as {"Parent_FileID"},"
                           + $" GROUP_CONCAT(DISTINCT({dirIdPath})) as {Column.Category}Data,"
                           + $" {"childFileData"}.{Column.ID} as FileData_ThumbID,"
                           + $" {"childFile"}.{Column.ID} as ThumbnailID,"
                           + $" {"childFile"}.{Column.ListIndex} as GalleryIndex,"
                           + $" {"childFileData"}.{Column.Path},"
                           + $" {Tables.materialdata}.{Column.Rating},"
                           + $" {Tables.materialdata}.{Column.UserComment},"
                           + $" (SELECT COUNT({Column.ID}) AS the_count FROM {Tables.file}"
                           + $" WHERE {Tables.file}.{Column.ParentMaterialId} = {Tables.materialdata}.{Column.ID}"
                           + $" GROUP BY {Tables.file}.{Column.ParentMaterialId}) as NumGallery"
                           + $" FROM {Tables.material} "
                           + $" LEFT JOIN {Tables.materialdata} ON {Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId}"
                           //for joining material ids
                           + $" LEFT JOIN {Tables.material} as {"matJoin"} ON {Tables.materialdata}.{Column.ID}={"matJoin"}.{Column.MaterialDataId}"
                           // for getting favorites ids
                           +
                           $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID}={Tables.material}.{Column.ParentId} AND {Tables.directory}.{Column.DirectoryType}={(int)DirectoryType.Favorites}"
                           + $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} "
                           + $" LEFT JOIN {Tables.file} as {"childFile"} ON {"childFile"}.{Column.ParentMaterialId} = {Tables.materialdata}.{Column.ID} "
                           + $" LEFT JOIN {Tables.filedata} as {"childFileData"} ON {"childFileData"}.{Column.ID} = {"childFile"}.{Column.FileDataId} "
                           + $" WHERE {"matJoin"}.{Column.ID}={materialId} "
                           + "  GROUP BY  Parent_FileID "
                           + $" ORDER BY {"childFile"}.{Column.ListIndex} "
                           + " LIMIT 1";
            // A row with no materialdata id gives an ItemData with Id -1.
            using (var tbl = DbConnector.GetTable(selectQuery))
            {
                if (tbl.Rows.Count > 0)
                {
                    var result = new ItemData(tbl.Rows[0]);
                    return result;
                }
            }

            return default;
        }

        /// <summary>
        /// Inserts file data and returns its ItemId. Adds to file table if it has parentID as well
        /// </summary>
        /// <param name="path">full file path</param>
        /// <param name="parentId">parent node id (Material or Basic node)</param>
        /// <param name="listIndex">The order number of the file in gallery</param>
        /// <returns></returns>
        public long? AddFile(string path, long? parentId, long listIndex = 0)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // The existing id is found with a LIKE match on the path.
            var fileDataItemId = GetDataItemID(path);
            // An existing path with no parent needs nothing more.
            if (fileDataItemId.HasValue && parentId == null) return fileDataItemId;

            // New paths are inserted, and their id is taken from the connector's last inserted row
            // id.
            if (fileDataItemId == null)
            {
                var selectQuery = $"INSERT INTO {Tables.filedata} ({Column.Path}) VALUES (@{Column.Path});";
                var parameters = new[]
                {
                    DbConnector.GetDbParameter($"@{Column.Path}", path)
                };
                try
                {
                    DbConnector.UpdateTable(selectQuery, parameters, false);
                    fileDataItemId = DbConnector.LastInsertedRowId;
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, selectQuery);
                    throw;
                }
            }

            // Without a parent, only the filedata id is returned.
            if (!parentId.HasValue) return fileDataItemId;

            if (fileDataItemId != null)
            {
                // An existing link between this file and parent is kept as it is, and the id
                // returned.
                var selectQuery =
                    $"SELECT {Column.ID} FROM {Tables.file} WHERE {Column.FileDataId}={fileDataItemId.Value} AND {Column.ParentId}={parentId.Value}";
                using (var tbl = DbConnector.GetTable(selectQuery))
                {
                    if (tbl != null && tbl.Rows.Count > 0) return fileDataItemId;
                }

                // The new link gets the given gallery index and the current Unix time.
                selectQuery = $"INSERT INTO {Tables.file} ({Column.ListIndex}, {Column.Timestamp}, {Column.ParentId}, {Column.FileDataId}) " +
                              $"VALUES ({listIndex}, {GetNowUnixTimestamp()}, {parentId.Value}, {fileDataItemId.Value});";
                try
                {
                    DbConnector.UpdateTable(selectQuery, false);
                }
                catch (Exception ex)
                {
                    // A failed link insert is only logged; the filedata id is still returned.
                    Logging.Instance.Error(ex, selectQuery);
                }

            }

            return fileDataItemId;
        }

        /// <summary>
        /// Adds non existing files to db
        /// </summary>
        /// <param name="files">file list</param>
        public void AddFiles(List<string> files)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            if (files == null || files.Count < 1) return;

            // Removes duplicate paths, ignoring case, then inserts only the paths filedata doesn't
            // have yet.
            var query = GetFilesQuery(ref files);
            AddUniqueFileDataPaths(query.Item1, query.Item2);
        }

        /// <summary>
        /// Sets file data item by its id
        /// </summary>
        /// <typeparam name="T">Potential type of value. A valid type string convertible</typeparam>
        /// <param name="fileId">FileId ( path Id)</param>
        /// <param name="table">Table name</param>
        /// <param name="column">Column in table, option to update</param>
        /// <param name="data">Value, option to update</param>
        /// <returns>updated True, didn't update False</returns>
        public bool AddItemData<T>(long? fileId, Tables table, Column column, T data)
        {
            // Only the two data tables can be updated; any other table throws ArgumentException.
            switch (table)
            {
                case Tables.filedata:
                case Tables.materialdata:
                    // Null, zero or negative ids update nothing and return false.
                    if (fileId == null || fileId <= 0) return false;

                    var value = (object)data;
                    // A blank string is stored as NULL rather than as whitespace.
                    if (typeof(T) == typeof(string))
                        if (value is string val && string.IsNullOrWhiteSpace(val))
                            value = null;

                    var parameters = new[]
                    {
                        DbConnector.GetDbParameter("@" + column, value ?? DBNull.Value)
                    };

                    // The column name is used both as the SET target and as the parameter name,
                    // for example "@Rating".
                    var safeData = $"UPDATE {table} SET {column}=@{column} WHERE {Column.ID}={fileId};";
                    DbConnector.UpdateTable(safeData, parameters, true);
                    // Returns true once the update has run, whether or not a row matched the id.
                    return true;
                default:
                    throw new ArgumentException("table" +
                                                $": Must be {Tables.filedata} or {Tables.materialdata}");
            }
        }

        /// <summary>
        /// Gets value from an item
        /// </summary>
        /// <typeparam name="T">Potential type of file. Any form typical type</typeparam>
        /// <param name="itemId">Item Id</param>
        /// <param name="table">Table which is going to select value from</param>
        /// <param name="column">Column which has its value in</param>
        /// <returns></returns>
        public T GetItemData<T>(long? itemId, Tables table, Column column)
        {
            switch (table)
            {
                case Tables.filedata:
                case Tables.materialdata:
                    // Null, zero or negative ids return default(T).
                    if (itemId == null || itemId <= 0) return default;

                    // Column and table go into the text as enum names, and the id as a literal.
                    var selectQuery = $"SELECT {column} FROM {table} WHERE {Column.ID}={itemId};";
                    using (var tbl = DbConnector.GetTable(selectQuery))
                    {
                        // Reads only the first row; a null cell gives null for nullable T.
                        if (tbl != null && tbl.Rows.Count > 0) return tbl.Rows[0].Field<T>(column);
                    }

                    return default;
                default:
                    throw new ArgumentException("table" +
                                                $": Must be {Tables.filedata} or {Tables.materialdata}");
            }
        }

        /// <summary>
        ///    Delete a node from db
        /// </summary>
        /// <param name="targetPath">path</param>
        public void DeleteNode(string targetPath)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // Normalises the path and adds a trailing separator so the "%" pattern matches only
            // entries below the node: "C:\Lib" gives "C:\Lib\%".
            var fullPath = Path.GetFullPath(targetPath + Path.DirectorySeparatorChar);
            var parameters = new[]
            {
                DbConnector.GetDbParameter($"@{Column.Path}", targetPath),
                DbConnector.GetDbParameter($"@fix{Column.Path}", fullPath + "%")
            };

            // SQL gives AND precedence over OR, so the test reads: the exact path, or (a path
            // under it on a MaterialLibrary directory).
            var selectQuery = $"SELECT {Tables.directory}.{Column.ID} FROM {Tables.directory} " +
                              $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                              $" WHERE {Tables.directorydata}.{Column.Path} LIKE @{Column.Path} ESCAPE '|' " +
                              $"OR {Tables.directorydata}.{Column.Path} LIKE @fix{Column.Path} ESCAPE '|'" +
                              $" AND {Column.DirectoryType}={(int)DirectoryType.MaterialLibrary};";
            using (var table = DbConnector.GetTable(selectQuery, parameters, false))
            {
                var rows = table?.Rows;
                if (rows?.Count > 0)
                {
                    // Ids of the matched directory nodes; null ids are dropped.
                    var ids = rows.Cast<DataRow>()
                        .Select(row =>
                        {
                            return row.Field<long?>(Column.ID);
                        }).Where(id => id.HasValue).ToArray();
                    if (ids.Any())
                    {
                        var strId = string.Join(",", ids);
                        // Deletes the materialdata of every material held by the matched
                        // directories.
                        selectQuery =
                            $"DELETE FROM {Tables.materialdata} WHERE {Tables.materialdata}.{Column.ID} " +
                            $" IN ( SELECT {Column.MaterialDataId} FROM {Tables.material} " +
                            $" WHERE {Tables.material}.{Column.ParentId} IN({strId})  );";
                        DbConnector.UpdateTable(selectQuery, true);
                    }
                }
            }

            // Two statements in one command delete the directory data and file data for the node's
            // path and for everything below it.
            selectQuery =
                $"DELETE FROM {Tables.directorydata} WHERE {Column.Path} LIKE @{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @fix{Column.Path} ESCAPE '|';" +
                $"DELETE FROM {Tables.filedata} WHERE {Column.Path} LIKE @{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @fix{Column.Path} ESCAPE '|';";
            try
            {
                DbConnector.UpdateTable(selectQuery, parameters, true);

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                Logging.Instance.Error(ex, selectQuery);
            }
        }

        /// <summary>
        /// Remove node from node or directorydata and its children
        /// </summary>
        /// <param name="nodeID">nodeId</param>
        /// <param name="table">Tbale name</param>
        public void RemoveNode(long nodeID, Tables table = Tables.directory)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            switch (table)
            {
                case Tables.directory:
                case Tables.directorydata:
                    // Ids of zero or below throw before any SQL is built.
                    if (nodeID <= 0) throw new ArgumentOutOfRangeException(nameof(nodeID));
                    string selectQuery;
                    switch (table)
                    {
                        case Tables.directory:
                            // Deletes only the directory row itself.
                            selectQuery = $"DELETE FROM {table} WHERE {Column.ID} IN ({nodeID});";
                            break;
                        case Tables.directorydata:
                            // Deletes the directorydata row that the node points to. The inner
                            // select is wrapped in the derived table "temp" because MySQL refuses
                            // a DELETE whose subquery reads the table being deleted unless it is
                            // materialised this way.
                            selectQuery =
                                $"DELETE FROM {Tables.directorydata}" +
                                $" WHERE {Tables.directorydata}.{Column.ID} IN (" +
                                $" SELECT {Column.DirectoryDataId} FROM (" +
                                $" SELECT DISTINCT {Tables.directory}.{Column.DirectoryDataId} FROM {Tables.directory}" +
                                $" INNER JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId}" +
                                $" WHERE {Tables.directory}.{Column.ID} = {nodeID}" +
                                ") as temp);";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(table), table, null);
                    }

                    try
                    {
                        DbConnector.UpdateTable(selectQuery, true);
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error(ex, selectQuery);
                        throw;
                    }

                    return;
                default:
                    throw new ArgumentException("table" +
                                                $": Must be {Tables.directory} or {Tables.directorydata}");
            }
        }

        /// <summary>
        /// Move node directories
        /// </summary>
        /// <param name="targetId">node id which is going to be moved</param>
        /// <param name="newParentId">new parent id if it has one</param>
        /// <param name="newTreeType">new tree type</param>
        /// <param name="newIndex">its index order</param>
        public void MoveNode(long targetId, long? newParentId, DbCategory newTreeType, int newIndex)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            var parameters = new[]
            {
                DbConnector.GetDbParameter("@" + Column.ParentId.ToString(), newParentId),
                DbConnector.GetDbParameter("@" + Column.Timestamp.ToString(), GetNowUnixTimestamp())
            };
            // Moves one node to a new parent, index and category, and sets its timestamp; sibling
            // indexes are not shifted here.
            var selectQuery =
                $"UPDATE {Tables.directory} SET {Column.ParentId}=@{Column.ParentId}, {Column.ListIndex}={newIndex}, " +
                $"{Column.Category}={(int)newTreeType}, {Column.Timestamp} = @{Column.Timestamp} WHERE {Column.ID}={targetId};";
            try
            {
                DbConnector.UpdateTable(selectQuery, parameters, true);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown.
                Logging.Instance.Error(e);
            }
        }

        /// <summary>
        /// Change node item orders within parents
        /// </summary>
        /// <param name="nodesData"> Node itemId, new Index</param>
        public void UpdateNodesIndex(Dictionary<long, int> nodesData)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            if (nodesData == null || nodesData.Count < 1) return;

            var querySrcIds = new List<string>(nodesData.Count);
            foreach (var item in nodesData)
            {
                // Keys are directory ids and values their new ListIndex; all updates run as one
                // batch.
                querySrcIds.Add(
                    $"UPDATE {Tables.directory} SET {Column.ListIndex}={item.Value} WHERE {Column.ID}={item.Key};");
            }

            try
            {
                DbConnector.UpdateTable(querySrcIds, null, true);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, querySrcIds.FirstOrDefault());
                throw;
            }
        }

        /// <summary>
        /// Renames nodes
        /// </summary>
        /// <param name="targetId">node Id</param>
        /// <param name="newPath">new path</param>
        /// <param name="oldPath">old path for child nodes</param>
        public void UpdateNodeRename(long targetId, string newPath, string oldPath = null)
        {
            Logging.Instance.Debug(Logging.GetCurrentMethod() + " has been invoked");
            // An empty new path changes nothing.
            if (string.IsNullOrEmpty(newPath)) return;

            var querySrcIds = new List<string>();
            var parameters = new List<DbParameter>();
            // Without an old path, only the node's own directorydata path is replaced, and only
            // when the target id is positive.
            if (string.IsNullOrEmpty(oldPath))
            {
                if (targetId > 0)
                {
                    querySrcIds.Add(
                        $"Update {Tables.directorydata} SET {Column.Path}=@{Column.Path}" +
                        $" WHERE {Tables.directorydata}.{Column.ID}=" +
                        $"(SELECT {Column.DirectoryDataId} FROM {Tables.directory} WHERE {Tables.directory}.{Column.ID}={targetId} LIMIT 1 );");
                    parameters.Add(DbConnector.GetDbParameter($"@{Column.Path}", newPath));
                }
            }
            else
            {
                // The old path with a trailing separator is the prefix that children share; its
                // length is what the dialect expression cuts off. "C:\A" gives "C:\A\", length 5.
                var fixOldPath = Path.GetFullPath(oldPath + Path.DirectorySeparatorChar);
                // The new prefix carries no trailing separator: "C:\B\" becomes "C:\B".
                var fixNewPath = Path.GetFullPath(newPath.TrimEnd(Path.DirectorySeparatorChar));
                //just keep it
                parameters.Add(DbConnector.GetDbParameter($"@fixNew{Column.Path}", fixNewPath));
                //escaping char before like
                parameters.Add(DbConnector.GetDbParameter($"@fixOldExtended{Column.Path}", fixOldPath + "%"));
                // The old path without a separator matches the renamed node itself, while the "%"
                // form matches its children.
                parameters.Add(DbConnector.GetDbParameter($"@fixOld{Column.Path}",
                    Path.GetFullPath(oldPath.TrimEnd(Path.DirectorySeparatorChar))));
                // The name "fixNewPath" matches the bound "@fixNewPath", because Column.Path
                // prints as Path. The same prefix rewrite runs on directorydata and filedata.
                querySrcIds.Add(
                    $"Update {Tables.directorydata} SET {Column.Path}={GetConcatOfStringWithParamQuery("fixNewPath", fixOldPath.Length, Column.Path)} " +
                    $"WHERE {Column.Path} LIKE @fixOldExtended{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @fixOld{Column.Path} ESCAPE '|';");

                querySrcIds.Add(
                    $"Update {Tables.filedata} SET {Column.Path}= {GetConcatOfStringWithParamQuery("fixNewPath", fixOldPath.Length, Column.Path)} " +
                    $"WHERE {Column.Path} LIKE @fixOldExtended{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @fixOld{Column.Path} ESCAPE '|';");
            }

            try
            {
                DbConnector.UpdateTable(querySrcIds, parameters, true);
                // A rename can make two rows share a path, so both data tables are merged
                // afterwards. Errors are logged only.
                MakeDirectoryUnique();
                MakeFilesUnique();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, querySrcIds.FirstOrDefault());
            }
        }

        /// <summary>
        /// Get all items again in order to update tree again
        /// </summary>
        /// <param name="treeType">directory, catalog or tag page</param>
        /// <returns>table which has all stuffs</returns>
        public DataTable GetAllDirectories(DbCategory treeType)
        {
            // Favorites nodes are left out of the directory tree.
            var filterTags = $" AND {Column.DirectoryType}!={(int)DirectoryType.Favorites}";
            // Ordering by parent, then index, groups each parent's children in their display
            // order.
            var selectQuery =
                $" SELECT * FROM {Tables.directory} " +
                $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                $" WHERE {Tables.directory}.{Column.Category} = {(byte)treeType} {filterTags} " +
                $" ORDER BY {Tables.directory}.{Column.ParentId} ASC, {Tables.directory}.{Column.ListIndex} ASC";
            try
            {
                return DbConnector.GetTable(selectQuery);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }
        }

        /// <summary>
        ///   Gets all tags and its parents
        /// </summary>
        /// <param name="treeType">Tag category type</param>
        /// <returns>Table</returns>
        public DataTable GetAllFavorites(DbCategory treeType)
        {
            // Returns the category's Favorites nodes plus the direct children of any Favorites
            // node, ordered by parent and index.
            var selectQuery = $"SELECT * FROM {Tables.directory} " +
                              $" LEFT JOIN {Tables.directory} AS CatDir" +
                              $" ON {Tables.directory}.{Column.ParentId}=CatDir.{Column.ID}" +
                              $" AND CatDir.{Column.DirectoryType}={(int)DirectoryType.Favorites}" +
                              $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                              $" WHERE {Tables.directory}.{Column.Category} = {(byte)treeType} " +
                              $" AND ( {Tables.directory}.{Column.DirectoryType}={(int)DirectoryType.Favorites} OR {Tables.directory}.{Column.ParentId}=CatDir.{Column.ID} )" +
                              $" ORDER BY {Tables.directory}.{Column.ParentId} ASC, {Tables.directory}.{Column.ListIndex} ASC";

            try
            {
                return DbConnector.GetTable(selectQuery);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, selectQuery);
                throw;
            }
        }

        /// <summary>
        /// Adds directory, including catalog, tags and Material libraries
        /// 
        /// </summary>
        /// <param name="folderType">updates id's relevant data</param>
        /// <param name="path">path of items data</param>
        /// <param name="parentId">Tag id or catalog Id</param>
        /// <param name="nodeIndex">DirectoryNode</param>
        /// <param name="treeType">dirId or catalogId or TagsId (Page)</param>
        /// <returns></returns>
        public long? AddDirectory(DirectoryType folderType, string path, long? parentId, int nodeIndex,
            DbCategory treeType)
        {
            // Root nodes are not stored.
            if (folderType == DirectoryType.Root) return null;

            long? dirDataId = null;
            // Catalog and Favorites nodes never reuse a directorydata row, so each call inserts a
            // new one; other types reuse a row with the same path.
            if (folderType != DirectoryType.Catalog && folderType != DirectoryType.Favorites)
                dirDataId = GetDataItemID(path, Tables.directorydata);

            long? nodeId;
            string fileAttrib;
            // A missing or zero data id means a new directorydata row is needed.
            if (dirDataId == null || dirDataId == 0)
            {
                fileAttrib = string.Empty;
                // Material libraries store the hash code of the file's last write time as their
                // HashData.
                if (folderType == DirectoryType.MaterialLibrary)
                {
                    var matInfo = new FileInfo(path);
                    fileAttrib = matInfo.LastWriteTime.GetHashCode().ToString();
                }

                var parameters = new[]
                {
                    DbConnector.GetDbParameter($"@{Column.Path}", path)
                };
                var selectQuery = $"INSERT INTO {Tables.directorydata} " +
                                  $"({Column.Path}, {Column.HashData}) " +
                                  $"VALUES (@{Column.Path}, '{fileAttrib}');";
                try
                {
                    // A false result from the connector returns null without adding a node.
                    if (!DbConnector.UpdateTable(selectQuery, parameters, false)) return null;

                    dirDataId = DbConnector.LastInsertedRowId;
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, selectQuery);
                    throw;
                }
            }

            // A zero data id after the insert returns null.
            if (dirDataId == 0) return default;

            string parentIdExp;
            // A missing parent is compared with "IS NULL", since "= NULL" matches nothing in SQL.
            if (parentId != null)
                parentIdExp = "=" + parentId.Value.ToString();
            else
                // Root directory
                parentIdExp = " IS NULL";

            // A node with the same data row and parent already existing is returned instead of a
            // duplicate.
            var selectQue = $"SELECT {Column.ID} FROM {Tables.directory} WHERE {Column.DirectoryDataId}={dirDataId.Value}" +
                $" AND {Column.ParentId}{parentIdExp}";
            using (var tbl = DbConnector.GetTable(selectQue))
            {
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    nodeId = tbl.Rows[0].Field<long>(Column.ID);
                    return nodeId;
                }
                
                // The same two parameters are bound to both the insert and the sibling update that
                // follows.
                var action = GetNowUnixTimestamp() ;
                var parameters = new[]
                {
                    DbConnector.GetDbParameter("@" + Column.ParentId.ToString(), parentId),
                    DbConnector.GetDbParameter("@" + Column.Timestamp.ToString(), action)
                };
                var selectQuer = $"INSERT INTO {Tables.directory} " +
                                 $"({Column.ListIndex}, {Column.DirectoryType}, {Column.Category}, {Column.ParentId}," +
                                 $"{Column.DirectoryDataId}, {Column.Timestamp}) " +
                                 $" VALUES ({nodeIndex}, {(int)folderType}, {(int)treeType}, @{Column.ParentId}, {dirDataId}, @{Column.Timestamp});";
                DbConnector.UpdateTable(selectQuer, parameters, false);
                // The new node's id comes from the connector's last inserted row id.
                nodeId = DbConnector.LastInsertedRowId;
                // Siblings at or after the new index move down by one, the new node excluded:
                // siblings at 0, 1, 2 with an insert at 1 end as 0, new, 2, 3.
                selectQuer = $"UPDATE {Tables.directory} SET {Column.ListIndex} = {Column.ListIndex} + 1 " +
                             $" WHERE {Column.ParentId}=@{Column.ParentId} AND {Column.ListIndex} >= {nodeIndex}" +
                             $" AND {Column.Category}={(int)treeType} AND {Column.ID} != {nodeId};";
                try
                {
                    DbConnector.UpdateTable(selectQuer, parameters, true);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, selectQuer);
                    throw;
                }
            }


            return nodeId;
        }

        /// <summary>
        /// Missing tables from the read db.
        /// </summary>
        /// <returns>returns missing table name from database</returns>
        public virtual Tables GetMissingTableNames()
        {
            // Starts from Tables.None; each table missing from the database has its flag OR'ed in.
            var result = Tables.None;
            var tableNames = Enum.GetValues(typeof(Tables)).Cast<Tables>().ToList();
            tableNames.Remove(Tables.None);
            tableNames.Remove(Tables.All);
            // The SQLite layout has no changelog table, so it is never reported missing there.
            if (DbConnector is SQLiteConnector)
                tableNames.Remove(Tables.changelog);

            var databaseTables = DbConnector.GetTables();
            // Names are compared ignoring case.
            foreach (var tableName in tableNames)
                if (!databaseTables.Contains(tableName.ToString(), StringComparer.OrdinalIgnoreCase))
                    result |= tableName;

            if (result != 0) result ^= Tables.None;
            return result;
        }

        /// <summary>
        /// Drops and recreates every table, losing all existing data, and then runs the version
        /// updates.
        /// </summary>
        public virtual void CreateDataBase()
        {
            DropTables(Tables.All);
            CreateTables(Tables.All);
            UpdateDataBase();
        }

        public void BackupDatabase(string backUpDbFile)
        {
            // An empty backup path does nothing.
            if (string.IsNullOrEmpty(backUpDbFile)) return;
            DbConnector.BackupDatabase(backUpDbFile);
        }

        protected bool IsTableExist(Tables tableName)
        {
            // None names no table.
            if (tableName == Tables.None)
                return false;
            return DbConnector.IsTableExist(tableName.ToString());
        }

        public void UpdateTable(string query)
        {
            // Runs raw SQL; a null connector makes this a no-op.
            DbConnector?.UpdateTable(query, true);
        }

        /// <summary>
        ///     Updates db path. Please Don't forget to update Tables.rc2
        /// </summary>
        public void UpdateDataBase()
        {
            // The version is captured before the event and passed to Updater, so handlers see the
            // upgrade still ahead.
            var version = DbVersion;
            // The event fires only when the stored version is behind the plugin.
            if (DbVersion < PluginDbVersion) OnBeforeUpdateDataBase();

            // Updater gets the version read before the update, and the stored version is written
            // afterwards.
            Updater.UpdateDataBase(this, version);
            UpdateDbVersion();
        }

        /// <summary>
        ///     Update plugin version after the update
        /// </summary>
        private void UpdateDbVersion()
        {
            // A database newer than the plugin keeps its stored version.
            if (DbVersion > PluginDbVersion) return;

            // Stores the plugin version, then clears the cached value so DbVersion reads it back
            // from the options table.
            UpdateOption(PluginDbVersion.ToString(), OptionId.version);
            _dbVersion = -1;
        }

        protected void OnBeforeUpdateDataBase()
        {
            // Nothing happens when no handler is attached.
            BeforeUpdateDataBase?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Returns file paths for some db items
        /// </summary>
        /// <param name="types">Desired types</param>
        /// <param name="startLimit">query LIMIT X_Start,X_OffSet</param>
        /// <param name="limitTotal">Try to give all things if it is negative. Units are set by types param</param>
        /// <returns>file and directory paths arranged by desired types</returns>
        public List<string> GetPaths(IEnumerable<DbItemType> types, int startLimit = 0, int limitTotal = -1)
        {
            var fileQuery = string.Empty;
            var directoryTypes = new StringBuilder();
            // Duplicate types are ignored.
            foreach (var type in types.Distinct())
            {
                var typeValue = (int)type;
                // Value 0 selects every filedata path.
                if (typeValue == 0)
                {
                    fileQuery = $"SELECT {Column.Path} FROM {Tables.filedata}";
                    continue;
                }

                // Values 1 to 5 are used directly as DirectoryType numbers; other values are
                // ignored.
                if (typeValue >= 1 && typeValue <= 5)
                {
                    directoryTypes.Append(typeValue);
                    directoryTypes.Append(",");
                }
            }

            var query = new StringBuilder();
            if (directoryTypes.Length > 0)
            {
                // Removes the trailing comma: types 2 and 3 give "IN(2,3)".
                directoryTypes.Remove(directoryTypes.Length - 1, 1);
                query.Append($"SELECT {Column.Path} FROM {Tables.directorydata}" +
                             $" LEFT JOIN {Tables.directory} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                             $" WHERE {Column.DirectoryType} IN({directoryTypes})");
                // UNION merges directory and file paths and removes duplicates.
                if (!string.IsNullOrEmpty(fileQuery))
                    query.Append(" UNION ").Append(fileQuery);
            }
            else
            {
                query.Append(fileQuery);
            }

            // The LIMIT applies to the whole union, starting at startLimit.
            if (limitTotal > 0)
                query.Append($" LIMIT {startLimit},{limitTotal}");

            using (var table = DbConnector.GetTable(query.ToString()))
            {
                if (table == null) return new List<string>();

                // The paths come back in the order the query returns them.
                return table.AsEnumerable().Select(row => row.Field<string>(Column.Path)).ToList();
            }
        }

        /// <summary>
        /// Renames paths in directorydata, filedata or both, depending on the table value:
        /// directory, file or All.
        /// </summary>
        public void UpdatePaths(List<NameMapping> paths, Tables table, bool makeUnique)
        {
            if (paths == null || paths.Count == 0) return;

            var queries = new List<string>(paths.Count);
            var parameters = new List<DbParameter>();
            var index = 0;
            var batch = new StringBuilder();
            foreach (var mapping in paths)
            {
                // Entries with no old path are skipped, and the index counts only kept entries.
                if (string.IsNullOrEmpty(mapping.OldPath)) continue;

                // The old path is used as a LIKE pattern with '|' as escape character.
                if (table == Tables.directory || table == Tables.All)
                    batch.Append($"UPDATE {Tables.directorydata} SET {Column.Path}= @newPath{index} WHERE {Column.Path} LIKE @oldPath{index} ESCAPE '|';");

                if (table == Tables.file || table == Tables.All)
                    batch.Append($"UPDATE {Tables.filedata} SET {Column.Path}= @newPath{index} WHERE {Column.Path} LIKE @oldPath{index} ESCAPE '|';");

                // Statements pile up in one text until it reaches 50000 characters, then a new
                // batch starts.
                if (batch.Length >= 50000)
                {
                    queries.Add(batch.ToString());
                    batch.Clear();
                }

                // All batches share one parameter list, so each @newPathN/@oldPathN pair is
                // numbered across the whole call.
                parameters.Add(DbConnector.GetDbParameter("@newPath" + index, mapping.NewPath));
                parameters.Add(DbConnector.GetDbParameter("@oldPath" + index, mapping.OldPath));
                index++;
            }

            if (batch.Length > 0)
            {
                queries.Add(batch.ToString());
                batch.Clear();
            }

            DbConnector.UpdateTable(queries, parameters, true);
            // Optionally merges rows that now share a path.
            if (makeUnique)
            {
                MakeFilesUnique();
                MakeDirectoryUnique();
            }
        }

        /// <summary>
        /// Returns the engine's own version text, as the dialect reports it.
        /// </summary>
        public abstract string GetDbVersion();

        /// <summary>
        /// Remove duplicated items
        /// </summary>
        public void MakeFilesUnique()
        {
            //duplicated files
            var query = $"SELECT GROUP_CONCAT({Column.ID}) as {Column.ID}, {Column.Path}, " +
                             $"GROUP_CONCAT({Column.UserComment}) as {Column.UserComment}, MAX({Column.Rating}) as {Column.Rating} " +
                             $"FROM {Tables.filedata} " +
                             $"GROUP BY {Column.Path} HAVING COUNT({Column.ID}) > 1";

            // Each result row is one duplicated path, with its ids and comments comma-joined and
            // its highest rating.
            using (var table = DbConnector.GetTable(query))
            {
                if (table == null || table.Rows.Count == 0) return;

                var parameters = new List<DbParameter>();
                var count = 0;
                var updateFiles = new List<string>();
                var updateUnique = new List<string>();
                foreach (DataRow row in table.Rows)
                {
                    // Repeated ids are removed; a group left with fewer than two ids is skipped.
                    var idList = row.Field<string>(Column.ID).Split(',');
                    idList = idList.Distinct().ToArray();
                    if (idList.Length < 2) continue;

                    // The first listed id becomes the master. Ids "4,9,12" keep 4 and merge 9 and
                    // 12 into it.
                    var masterId = long.Parse(idList[0]);
                    var dubIds = new List<long>();
                    for (var i = 1; i < idList.Length; i++)
                    {
                        var dubId = long.Parse(idList[i]);
                        dubIds.Add(dubId);
                    }

                    // The master gets the comma-joined comments of the whole group and the highest
                    // rating.
                    var comment = row.Field<string>(Column.UserComment);
                    var rating = row.Field<long?>(Column.Rating);
                    var descriptionParamName = $"@description{count}";
                    var ratingParamName = $"@rating{count}";
                    parameters.Add(DbConnector.GetDbParameter(descriptionParamName,
                        comment ?? (object)DBNull.Value));
                    parameters.Add(DbConnector.GetDbParameter(ratingParamName, rating));

                    // Links to the duplicates are pointed at the master before the duplicates are
                    // deleted, so no file row keeps a reference to a removed filedata row.
                    var updateFileData = $"UPDATE {Tables.file} SET {Column.FileDataId}={masterId} " +
                                         $"WHERE {Column.FileDataId} IN ({string.Join(",", dubIds)})";

                    var updateUniqueFile = $"UPDATE {Tables.filedata} SET {Column.UserComment}={descriptionParamName}," +
                                           $"{Column.Rating}={ratingParamName} " +
                                           $"WHERE {Column.ID}={masterId}";

                    // Ids go in as literals; the comment and rating go in as parameters.
                    var deleteUnique = $"DELETE FROM {Tables.filedata} WHERE {Column.ID} IN({string.Join(",", dubIds)})";
                    updateFiles.Add(updateFileData);
                    updateFiles.Add(deleteUnique);
                    updateUnique.Add(updateUniqueFile);
                    count++;
                }

                // The repoint-and-delete batch runs first; the master updates follow with their
                // parameters.
                if (count > 0)//at least one
                {
                    DbConnector.UpdateTable(updateFiles, null, true);
                    DbConnector.UpdateTable(updateUnique, parameters, true);
                    Logging.Instance.Info(Logging.GetCurrentMethod() + ":\n" + string.Join("\n", updateFiles));
                }
            }
        }

        /// <summary>
        /// Remove duplicated items
        /// </summary>
        public void MakeDirectoryUnique()
        {
            //duplicated Directory data
            var query = $"SELECT {Tables.directorydata}.{Column.Path}, COUNT(*) dublicates, GROUP_CONCAT({Tables.directorydata}.{Column.ID}) as {"origID"}" +
                        $" FROM {Tables.directorydata} ";
            // to prevent people in the wrong tags from deleting
            query += $" LEFT JOIN {Tables.directory}" +
                     $" ON {Tables.directory}.{Column.DirectoryDataId}={Tables.directorydata}.{Column.ID}" +
                     $" WHERE {Column.DirectoryType} NOT IN({(int)DirectoryType.Favorites},{(int)DirectoryType.Catalog})";
            // directorydata rows with no directory row drop out, because NOT IN on a NULL type is
            // not true. COUNT(*) counts joined rows, so one data row used by two nodes also counts
            // as 2.
            query += $" GROUP BY {Column.Path} HAVING dublicates > 1;";

            using (var table = DbConnector.GetTable(query))
            {
                if (table == null || table.Rows.Count == 0) return;
                // Each group is merged right away: its nodes are repointed to the master, then the
                // other data rows are deleted.
                foreach (DataRow row in table.Rows)
                {
                    var origID = row.Field<string>("origID");
                    // Removing repeated ids lets a group whose count came only from several nodes
                    // sharing one data row end with one id, and it is skipped.
                    var idList = origID.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    idList = idList.Distinct().ToList();
                    if (idList.Count >= 2)
                    {
                        // The first listed id stays and the rest are merged into it.
                        var masterId = long.Parse(idList[0]);
                        idList.RemoveAt(0);
                        origID = string.Join(",", idList);
                        query = $"UPDATE {Tables.directory} SET {Column.DirectoryDataId} = {masterId}" +
                                $" WHERE {Column.DirectoryDataId} IN({origID});";
                        DbConnector.UpdateTable(query, false);
                        DbConnector.UpdateTable($"DELETE FROM {Tables.directorydata} WHERE {Column.ID} IN({origID}) ", false);
                        Logging.Instance.Info(Logging.GetCurrentMethod() + " " + row.Field<string>(Column.Path));
                    }
                }
            }
        }

        /// <summary>
        ///     Returns #. of Nodes in tables.
        /// </summary>
        /// <param name="tables">X (File and Directories)</param>
        /// <returns>#. of Nodes in Directory table</returns>
        public int GetNumNodes(Tables tables = Tables.directory)
        {
            // Tables is a flags enum; the argument picks which tables are counted.
            var tableLists = Enum.GetValues(typeof(Tables)).Cast<Tables>().ToList();
            // None is treated as directory.
            tables = tables == Tables.None ? Tables.directory : tables;
            // Keeps every table whose flag is set, dropping None and All.
            tableLists.RemoveAll(table => table == Tables.All || table == Tables.None || !tables.HasFlag(table));
            if (tableLists.Count < 1) return 0;

            var selectQuery = string.Empty;
            // One table gives a plain COUNT. Several are summed: file and directory give "SELECT
            // SUM(ID) as Total FROM( SELECT COUNT(*) AS ID FROM ... UNION ALL SELECT COUNT(*) AS
            // ID FROM ...) AS Result".
            if (tableLists.Count == 1)
                selectQuery = $"SELECT COUNT(*) AS {Column.ID} FROM {tableLists[0]}";
            else
            {
                selectQuery = $"SELECT SUM({Column.ID}) as Total FROM(";
                for (var i = 0; i < tableLists.Count; i++)
                {
                    var table = tableLists[i];
                    selectQuery += $" SELECT COUNT(*) AS {Column.ID} FROM {table}";
                    if (i == tableLists.Count - 1)
                        selectQuery += ") AS Result";
                    else
                        selectQuery += " UNION ALL ";
                }
            }

            using (var table = DbConnector.GetTable(selectQuery))
            {
                // Reads the first cell of the first row; text that doesn't parse gives 0.
                int.TryParse(table.Rows[0].ItemArray[0].ToString(), out var num);
                return num;
            }
        }

        /// <summary>
        /// Releases the cache and, for MySQL only, the connector; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                _cache?.Dispose();
                if (DbConnector is MySqlConnector sqlConnector)
                    sqlConnector.Dispose();
            }

        }

        /// <summary>
        ///     Converts .Net time to Unix timing
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private static long ConvertToUnixTimestamp(DateTime time)
        {
            // The origin has no DateTimeKind, and subtracting DateTimes ignores kind, so the
            // caller's time is treated as UTC.
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Seconds are rounded down: 1970-01-01 00:01:30.7 gives 90.
            return Convert.ToInt64(Math.Floor((time - origin).TotalSeconds));
        }

        /// <summary>
        /// Current UTC time in Unix seconds, shifted by whole days: -1 gives 86400 less.
        /// </summary>
        public static long GetNowUnixTimestamp(int addDays = 0)
        {
            var dt = DateTime.UtcNow;
            if (addDays != 0)
                dt = dt.AddDays(addDays);

            return ConvertToUnixTimestamp(dt);
        }

        /// <summary>
        ///     get pathList from some db tables
        /// </summary>
        /// <param name="tableName">table name</param>
        /// <returns>file and directory paths arranged by desired types</returns>
        private DataTable GetTable(Tables tableName)
        {
            // All, None and tables that don't exist return null.
            if (tableName == Tables.All || tableName == Tables.None || !DbConnector.IsTableExist(tableName.ToString()))
            {
                return null;
            }

            return DbConnector.GetTable($"SELECT * FROM {tableName};");
        }

        /// <summary>
        ///     get pathList from some db tables
        /// </summary>
        /// <param name="tableName">table name</param>
        /// <returns>file and directory paths arranged by desired types</returns>
        private DataTable GetTable(string tableName)
        {
            // Blank names and tables that don't exist return null.
            if (string.IsNullOrWhiteSpace(tableName) || !DbConnector.IsTableExist(tableName))
            {
                return null;
            }

            return DbConnector.GetTable("SELECT * FROM " + tableName + ";");
        }

        /// <summary>
        ///    gets tables by name
        /// </summary>
        /// <param name="tables">tables</param>
        /// <returns></returns>
        internal IDictionary<Tables, DataTable> GetTables(Tables tables)
        {
            // None returns null, not an empty dictionary.
            if (tables == Tables.None) return null;
            var arrTablesList = Enum.GetValues(typeof(Tables));
            var tablesData = new Dictionary<Tables, DataTable>();
            foreach (var item in arrTablesList)
                switch ((Tables)item)
                {
                    case Tables.None:
                    case Tables.All:
                        break;
                    default:
                        // A table is read when all of its bits are set in the request; tables that
                        // don't exist are left out of the result.
                        if ((tables & ((Tables)item)) == ((Tables)item))
                        {
                            var table = GetTable((Tables)item);
                            if (table != null)
                                tablesData.Add((Tables)item, table);
                        }

                        break;
                }

            return tablesData;
        }

        /// <summary>
        ///   Gets value by a spesific option id
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="option">Option which is going to read</param>
        /// <param name="column">Column for result item</param>
        /// <returns></returns>
        public T GetOption<T>(OptionId option, Column column = Column.Data)
        {
            // With no options table every option reads as default(T).
            if (!IsTableExist(Tables.options)) return default;

            // The option id goes in as a quoted literal, so the version option is read with
            // ID='2'. Both Data and Updated are selected, and column picks which one is returned.
            var selectQuery =
                $"SELECT {Column.Data}, {Column.Updated} FROM {Tables.options} WHERE {Column.ID}='{(int)option}';";
            using (var dt = DbConnector.GetTable(selectQuery))
            {
                var dataRows = dt.AsEnumerable();
                if (!dataRows.Any()) return default;

                // Only the first matching row is read.
                return dataRows.Select(row => { return row.Field<T>(column); }).First();
            }
        }

        /// <summary>
        /// Values are the ID keys of rows in the options table.
        /// </summary>
        public enum OptionId
        {
            cache = 1,
            version = 2
        }

        /// <summary>
        /// One custom filter for GetSearchQuery: Query is a format string with {0} for the column
        /// name, and Parameter and Search are the placeholder and the value bound to it.
        /// </summary>
        public struct SQLQuery
        {
            public string Query;
            public string Parameter;
            public string Search;
        }

        /// <summary>
        /// A value type, so the search methods change only their own copy; Clone is a shallow copy,
        /// and arrays such as Columns and FileNames are shared with the original.
        /// </summary>
        public struct SearchSettings : ICloneable
        {
            /// <summary>
            /// A negative Level means FindFiles adds no depth limit.
            /// </summary>
            private const int SEARCH_ALL_SUBFOLDERS = -1;

            /// <summary>
            /// Scopes a search by root directory paths, by parent ids, or both.
            /// </summary>
            public struct ParentData
            {
                /// <summary>
                ///     Root folders
                /// </summary>
                public string[] Directories;

                /// <summary>
                ///     Section Ids
                /// </summary>
                public long[] IDs;

                /// <summary>
                ///     For filters such as folder, material category
                /// </summary>
                public DirectoryType[] DirectoryTypes;
            }

            /// <summary>
            /// Trimmed on construction; null becomes empty.
            /// </summary>
            public string RegexPattern;
            /// <summary>
            /// Starts false; the search methods may switch it on or off in their own copy.
            /// </summary>
            public bool Regex;
            /// <summary>
            /// Only FindFiles reads this; the other searches take a rating argument.
            /// </summary>
            public long? Rating;
            /// <summary>
            /// The constructor sets 50000; a default struct leaves it 0, which adds no LIMIT.
            /// </summary>
            public readonly int MaxResults;
            /// <summary>
            /// Starts null and must be set before searching, since the search methods read its
            /// Length.
            /// </summary>
            public Column[] Columns;

            /// <summary>
            /// fileNames and sQLPatterns must be non-null, because both are converted without a
            /// check.
            /// </summary>
            public SearchSettings(string searchPattern, List<string> fileNames, List<SQLQuery> sQLPatterns, int level = SEARCH_ALL_SUBFOLDERS)
            {
                // FileNames gets an array copy of the caller's list.
                FileNames = fileNames.ToArray();
                if (searchPattern == null)
                    RegexPattern = string.Empty;
                else
                    RegexPattern = searchPattern.Trim();
                Regex = false;
                Rating = null;
                MaxResults = 50000;
                Columns = null;
                // A read-only view over the caller's list, so later changes to that list still
                // show through.
                SQLPatterns = sQLPatterns.AsReadOnly();
                Parent = new ParentData();
                // -1, the default, searches all subfolders.
                Level = level;
            }

            public string[] FileNames { get; }
            public ParentData Parent;

            public ReadOnlyCollection<SQLQuery> SQLPatterns { get; }
            public int Level { get; }
            /// <summary>
            /// MemberwiseClone gives a shallow copy.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
        }

        /// <summary>
        /// A directory id and path parsed from an item's CategoryData.
        /// </summary>
        public struct FavoritesData
        {
            public FavoritesData(long id, string name)
            {
                ID = id;
                Name = name;
            }

            public string Name { get; set; }

            public long ID { get; set; }
        }

        /// <summary>
        /// Item details built from the rows of the item-data queries.
        /// </summary>
        public struct ItemData
        {
            /// <summary>
            /// Every property gets a default first, so an empty row or one with no Parent_FileID
            /// still gives an item, with Id -1.
            /// </summary>
            public ItemData(DataRow dataRow, string itemName = "")
            {
                Id = -1;
                Name = itemName;
                IsFavorite = false;
                Thumbnail = string.Empty;
                UserComment = string.Empty;
                FavoriteData = Array.Empty<FavoritesData>();
                Rating = 0;
                NumGalleryFiles = 0;
                if (dataRow == null || dataRow.ItemArray.Length == 0) return;

                // Rows without Parent_FileID keep the defaults.
                var itemId = dataRow.Field<long?>("Parent_FileID");
                if (!itemId.HasValue) return;

                Id = itemId.Value;
                // CategoryData holds comma-joined "id$path" pieces from GROUP_CONCAT.
                var favorites = dataRow.Field<string>($"{Column.Category}Data");
                if (!string.IsNullOrWhiteSpace(favorites))
                {
                    var fileNames = favorites.Split(',');
                    var favoritesData = new List<FavoritesData>();
                    // Digits, then any one separator character, then the rest. Split returns the
                    // captured groups, so "12$C:\Lib" gives "", "12", "C:\Lib", "" and keeps id 12
                    // with path C:\Lib once the blanks are removed.
                    var regexFav = new Regex("(\\d*).{1,1}(.*)");
                    foreach (var fileName in fileNames)
                    {
                        if (string.IsNullOrWhiteSpace(fileName)) continue;

                        var data = regexFav.Split(fileName).ToList();
                        data.RemoveAll(str => { return string.IsNullOrWhiteSpace(str); });

                        // Pieces that don't give exactly an id and a path are logged and skipped.
                        if (data.Count == 2 && long.TryParse(data[0], out var id))
                        {
                            var favData = new FavoritesData(id, data[1]);
                            favoritesData.Add(favData);
                        }
                        else
                        {
                            Logging.Instance.Error("Fill ItemData" + fileName);
                        }
                    }

                    FavoriteData = favoritesData.ToArray();
                }

                // A null rating stays 0.
                var rating = dataRow.Field<long?>(Column.Rating);
                if (rating != null)
                    Rating = rating.Value;

                UserComment = dataRow.Field<string>(Column.UserComment);
                Thumbnail = dataRow.Field<string>(Column.Path);
                // A null gallery count stays 0.
                var galleryFiles = dataRow.Field<long?>("NumGallery");
                if (galleryFiles != null) NumGalleryFiles = (int)galleryFiles.Value;

                // An item counts as a favorite when at least one directory entry was parsed.
                if (FavoriteData.Length > 0) IsFavorite = true;
            }

            public string Name { get; set; }
            public long Rating { get; private set; }
            public long Id { get; private set; }
            public string Thumbnail { get; private set; }
            public string UserComment { get; private set; }
            public int NumGalleryFiles { get; private set; }
            public bool IsFavorite { get; private set; }
            public FavoritesData[] FavoriteData { get; private set; }
        }

        /// <summary>
        /// The member names are written into SQL as the aggregate names MAX and MIN.
        /// </summary>
        private enum GalleryPosition
        {
            MAX,
            MIN
        }
    }
}
