using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Represent database service abstract class
    /// </summary>
    public abstract partial class DbService : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Find files by categories agains category string ss a  reolt of concatenation of all categories of file
        /// search with regex or search patterns.
        /// In mariadb database we can't use full text search of FILENAME and PARENT_PATH, so  we search for
        /// textual matches as well.
        /// </summary>
        /// <param name="settings">Search parameters</param>
        /// <param name="category">filter for category</param>
        /// <param name="rating">list of ratings</param>
        /// <param name="start">start index of search</param>
        /// <param name="limit">number of results to return</param>
        /// <returns></returns>
        public List<string> FindFilesByCategories(SearchSettings settings, DbCategory category,
              long? rating = null, int start = 0, int limit = 0)
        {
            List<string> results = new List<string>();
            string sql;
            if (settings.Regex)
            {
                // A catch-all ".*" pattern is treated as no regex at all. This changes the
                // caller's settings object, so later searches that reuse it run without regex.
                if (settings.RegexPattern == ".*")
                {
                    settings.Regex = false;
                    settings.RegexPattern = string.Empty;
                }
            }
            else
            {
                // Without a regex there is nothing to match unless SQL patterns exist, so an empty
                // pattern list gives an empty result and sends no query.
                if (settings.SQLPatterns.Count == 0)
                {
                    return results;
                }
            }
            //make inner join with paremt path file
            sql = $"SELECT {Column.Path} FROM ({Tables.filedata}, {Tables.file}) ";
            // The category filter is a join condition, not a WHERE term. The join then links
            // through the parent path rows in the WHERE clause below.
            sql += $" LEFT JOIN {Tables.directory} on {Tables.directory}.{Column.Category} = {(int)category} ";
            sql += $" WHERE ";
            sql += $"  {Tables.file}.{Column.ParentId} = {Tables.directory}.{Column.ID} ";
            sql += $" AND {Tables.file}.{Column.FileDataId} = {Tables.filedata}.{Column.ID} ";
            int level = 0;
            // Full text search is used only for the first page (start 0). Later pages go through
            // the non-full-text branch of GetSearchQuery.
            bool fulltextSearch = (start == 0);
            sql += GetSearchQuery(settings, "filedata", fulltextSearch, " AND ", level, true);
            string regexPattern = settings.RegexPattern;
            if (settings.Regex && DbConnector is Connectors.MySqlConnector)
            {
                if (settings.FileNames.Any(str => !string.IsNullOrWhiteSpace(str)))
                {
                    // On MySQL the regex parameter is rebuilt from the file names instead of being
                    // passed as written in RegexPattern.
                    regexPattern = PrepaireMysqlRegex(settings.FileNames);
                }
            }
            // "@SLASH_PARAM" is always added, even when no clause uses it, so every generated
            // query can refer to it.
            List<DbParameter> paramsList = new List<DbParameter>
            {
                DbConnector.GetDbParameter("@SLASH_PARAM", @"\")
            };
            //Add search parameters for pattern matching
            foreach (SQLQuery query in settings.SQLPatterns)
            {
                paramsList.Add(DbConnector.GetDbParameter(query.Parameter, query.Search));
            }
            if (settings.Regex)
            {
                paramsList.Add(DbConnector.GetDbParameter("@search", regexPattern));
            }
            //Add extra filters for category query
            if (null != rating)
            {
                // " AND " is only written when there are search columns. With no columns, the
                // rating term follows the clauses above directly.
                if (settings.Columns.Length > 0)
                {
                    sql += $" AND ";
                }
                sql += $" {Column.Rating}={rating} ";
            }
            sql += $" GROUP BY {Column.Path} ";
            // limit resaults
            if (limit > 0)
            {
                // MySQL/SQLite "LIMIT offset,count" form. For example, start 40 and limit 20
                // return rows 41 to 60 of the grouped result.
                sql += $" LIMIT {start},{limit}";
            }
            else if (settings.MaxResults > 0)
            {
                // MaxResults applies only when no explicit page size is given, and it always
                // starts from the first row.
                sql += $" LIMIT {settings.MaxResults}";
            }
            // execute query to database
            using (DataTable resultTable = DbConnector.GetTable(sql, paramsList))
            {
                //Build list of results
                if (null != resultTable && resultTable.Rows.Count > 0)
                {
                    foreach (DataRow row in resultTable.Rows)
                    {
                        string file = row.Field<string>(Column.Path);
                        results.Add(file);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Find files for search settings
        /// </summary>
        /// <param name="settings">Search parameters</param>
        /// <param name="start">start index</param>
        /// <param name="limit">limit the result</param>
        /// <param name="excludeHidden">exclude hidden results</param>
        /// <returns></returns>
        public List<string> FindFilesInSubFolders(SearchSettings settings, long start = 0, int limit = 0, bool excludeHidden = true)
        {
            List<string> results = new List<string>();
            // An empty pattern returns nothing. This check runs before the ".*" normalisation
            // below, so ".*" still reaches the query with an empty pattern.
            if (string.IsNullOrWhiteSpace(settings.RegexPattern))
            {
                return results;
            }
            if (settings.Regex)
            {
                if (settings.RegexPattern == ".*" || string.IsNullOrWhiteSpace(settings.RegexPattern))
                {
                    settings.Regex = false;
                    settings.RegexPattern = string.Empty;
                }
            }
            // Unless the whole database is searched, matching directories are first copied into a
            // temporary table, and files are then queried from that table.
            bool _useTempTable = !settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase);
            string sqlFile = string.Empty;
            // "filedata" is used as the table name only when no temporary table is built.
            // GetDirectoriesQuery replaces it with a generated name.
            string tempTableName = "filedata";
            string regexPattern = settings.RegexPattern;
            List<DbParameter> paramsList = new List<DbParameter>();
            List<string> paramRegexDirs = new List<string>();
            Regex checkRegex = null;
            if (settings.Regex || (settings.RegexPattern != ".*" && !string.IsNullOrWhiteSpace(settings.RegexPattern)))
            {
                if (DbConnector is Connectors.MySqlConnector)
                {
                    if (settings.FileNames.Any(str => !string.IsNullOrWhiteSpace(str)))
                    {
                        //In mysql we need to build argument regex different we put all substitution wildcards together
                        regexPattern = PrepaireMysqlRegex(settings.RegexPattern);
                        //mysql have no perl regex support.
                        checkRegex = new Regex(settings.RegexPattern, RegexOptions.IgnoreCase);
                    }
                }
            }


            paramsList.Add(DbConnector.GetDbParameter("@SLASH_PARAM", @"\"));
            //Add search parameters for pattern matching
            foreach (SQLQuery query in settings.SQLPatterns)
            {
                paramsList.Add(DbConnector.GetDbParameter(query.Parameter, query.Search));
            }
            // search for file names
            paramsList.Add(DbConnector.GetDbParameter("@search", regexPattern));


            if (!settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase))
            {
                //First query file results against dirs
                sqlFile = GetDirectoriesQuery(settings, start, limit, paramsList,
                    paramRegexDirs,
                    ref tempTableName, excludeHidden);
                // An empty directory query means no parent directories or IDs were given, so the
                // search ends with no results.
                if (string.IsNullOrWhiteSpace(sqlFile))
                {
                    return results;
                }
            }
            // Mariadb  not support wildchars for full text search in filename or PATH.
            // we need to search by query and full text search
            bool fullTextSearch = !_useTempTable &&
                                  start == 0;
            sqlFile += GetFilesQuery(settings, tempTableName,
                                     fullTextSearch,
                                     paramRegexDirs, excludeHidden);
            // limit resaults
            if (settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase))
            {
                if (limit > 0)
                {
                    sqlFile += $" LIMIT {start},{limit}";
                }
                else if (settings.MaxResults > 0)
                {
                    sqlFile += $" LIMIT {settings.MaxResults}";
                }
            }
            else
            {
                // With a temporary table, paging by start and limit is handled inside the
                // directory query. Here only MaxResults can cap the rows.
                if (limit <= 0 && settings.MaxResults > 0)
                {
                    sqlFile += $" LIMIT {settings.MaxResults}";
                }
            }
            //If we use temp tables we need to delete one that is used
            if (_useTempTable)
            {
                if (DbConnector is Connectors.MySqlConnector)
                {
                    // The drop is appended to the same batch, so the temporary table is removed
                    // after the final SELECT has produced its rows.
                    sqlFile = sqlFile + " ;" + Environment.NewLine + " DROP TEMPORARY TABLE IF EXISTS " + tempTableName + ";";
                }
                else
                {
                    //we keep table in temp but for sqlite since benchmark show that it is bit faster
                    sqlFile = sqlFile + " ;" + Environment.NewLine + " DROP TABLE IF EXISTS " + tempTableName + ";";
                }
            }
            // execute query to database
            DataTable resultTable = DbConnector.GetTable(sqlFile, paramsList);
            //Build list of results
            if (null == resultTable || resultTable.Rows.Count == 0)
            {
                return results;
            }
            //avoid duplicates
            foreach (DataRow row in resultTable.Rows)
            {
                // A row is kept only if at least one search column matches the .NET regex. Rows
                // whose columns are all empty are skipped.
                if (checkRegex != null)
                {
                    bool hasRegex = false;
                    //done manually for mysql; the folders' search index too, where the query joined and searched it
                    foreach (Column column in resultTable.Columns.Contains($"{Column.SearchIndex}") ? settings.Columns.Append(Column.SearchIndex) : settings.Columns)
                    {
                        string colVal = row.Field<string>(column);
                        if (!string.IsNullOrWhiteSpace(colVal) && checkRegex.IsMatch(colVal))
                        {
                            hasRegex = true;
                            break;
                        }
                    }
                    if (!hasRegex)
                    {
                        continue;
                    }
                }
                string file = row.Field<string>(Column.Path);
                // AddUnique keeps the first occurrence of a path. Joins with parent path rows and
                // UNION ALL branches can return the same file several times.
                results.AddUnique(file);
            }
            return results;
        }

        /// <summary>
        /// Prepares query to check if directory is result dir search setting
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="start">start number</param>
        /// <param name="limit">number of results to fetch</param>
        /// <param name="parameters"></param>
        /// <param name="paramRegexDirs"></param>
        /// <param name="tempTableName"></param>
        /// <param name="excludeHidden"></param>
        /// <returns></returns>
        private string GetDirectoriesQuery(SearchSettings settings,
                                           long start,
                                           int limit,
                                           List<DbParameter> parameters,
                                           List<string> paramRegexDirs, ref string tempTableName, bool excludeHidden)
        {

            // When a positive limit is given, no LIMIT clause is added here, and the page is
            // bounded by the id range filter instead.
            string GetLimitQuery()
            {
                if (limit > 0)
                {
                    return string.Empty;
                }
                else
                if (settings.MaxResults > 0)
                {
                    return $" LIMIT {settings.MaxResults}";
                }
                return string.Empty;
            }

            string sql = string.Empty;
            //Build select statement for directory search
            List<string> clauses = new List<string>();
            // At least one of Directories or IDs must be non-empty. Otherwise the error is logged
            // and an empty string is returned, which callers treat as no results.
            if (true != (settings.Parent.Directories?.Length > 0) &&
                true != (settings.Parent.IDs?.Length > 0))
            {
                Logging.Instance.Error($"{Logging.GetCurrentMethod()} searchDirectories:{settings.Parent.Directories?.Length > 0} searchIDs:{settings.Parent.IDs?.Length > 0}" +
                    $" ( search directories can't be zero)");
                return sql;
            }
            //In MySQL we use temporary table for searches ( currently solution is faster than UNION)
            tempTableName = ($"{Tables.filedata}{new Random(Environment.TickCount).Next()}");
            if (DbConnector is Connectors.MySqlConnector)
            {
                // The MariaDB check queries the server version once and caches the answer for
                // later calls.
                if (!_isMariaDb.HasValue)
                {
                    _isMariaDb = GetDbVersion().Contains("MariaDB", true);
                }
                // The regexp_time_limit setting is sent only to MySQL servers that are not
                // MariaDB.
                if (!_isMariaDb.Value)
                {
                    //REGEX_MATCH_TIMEOUT aroud 1.5 - 2 seconds fro long regular expressions
                    sql = "SET GLOBAL regexp_time_limit=1024;" + Environment.NewLine;
                }
            }
            sql += "CREATE TEMPORARY TABLE " + tempTableName + " AS " + Environment.NewLine;
            string selectSql = $" SELECT {Column.Path}, {Column.UserComment}, {Tables.filedata}.{Column.ID}, {Column.FileName},{Column.Rating},{Column.ColorLabel} {Environment.NewLine} ";
            selectSql += $" FROM {Tables.filedata} ";
            // The id range covers start up to, but not including, start plus limit. For example,
            // start 100 and limit 50 select ids 100 to 149.
            string paginationSql = UseIdRangePaging(settings, limit)
                 ? $" AND {Tables.filedata}.{Column.ID} >= {start} AND {Tables.filedata}.{Column.ID} < {start + limit} "
                 : string.Empty;

            string whereSql = selectSql;
            whereSql += " WHERE ";
            if (settings.Parent.IDs?.Length > 0)
            {
                string hiddenFilter = excludeHidden
                    ? $"AND {Tables.file}.{Column.IsExcluded} = 0 "
                    : string.Empty;

                // Files are selected by whether a parent path row exists in the given categories.
                // Hidden parent rows are ignored when excludeHidden is true.
                whereSql += $" EXISTS (SELECT 1 FROM {Tables.file} " +
                        $"WHERE {Tables.file}.{Column.FileDataId} = {Tables.filedata}.{Column.ID} " +
                        hiddenFilter +
                        $"AND {Tables.file}.{Column.ParentId} IN ({string.Join(",", settings.Parent.IDs)})) {paginationSql} {Environment.NewLine}";
                if (settings.Parent.Directories?.Length > 0)
                {
                    //For my SQL it is supoporeded working with UNION so when using ids from search directories It should be cleaner
                    if (DbConnector is Connectors.MySqlConnector)
                    {
                        // On MySQL each UNION branch is wrapped in parentheses so that its LIMIT
                        // applies to that branch alone. The matching closing parenthesis is added
                        // after the second branch's LIMIT.
                        whereSql = $"({whereSql} {GetLimitQuery()})";
                        whereSql += " UNION ALL ";
                        whereSql += $" ( {selectSql} WHERE ";
                    }
                    else
                    {
                        // On SQLite the branches are not wrapped, so the LIMIT written after the
                        // directory clauses applies to the whole union.
                        whereSql = $" {whereSql} ";
                        whereSql += " UNION ALL ";
                        whereSql += $" {selectSql} WHERE ";
                    }
                }
            }
            string regex = string.Empty;
            // A negative Level means any depth, so no regex clause is built.
            if (settings.Level >= 0)
            {
                //we construct substituion by increasing numer of concrete backspaces(\\)
                int deepLevel = settings.Level;
                List<string> regexModeSubstitutions = new List<string>();
                //First match final (last) name of directory
                while (deepLevel >= 0)
                {
                    deepLevel--;
                    regexModeSubstitutions.Add(@"[^\\]*");
                }
                regex = string.Join(@"\\*", regexModeSubstitutions.ToArray());
                //optionally ending character is used 
                regex += "$";
            }
            if (settings.Parent.Directories?.Length > 0)
            {
                for (int i = 0; i < settings.Parent.Directories.Length; i++)
                {
                    string dir = settings.Parent.Directories[i];
                    string clause = String.Empty;
                    string clauseRegex = string.Empty;
                    // A prefix LIKE on the escaped directory plus "%" selects every path under it,
                    // at any depth.
                    clause = " " + DbConnector.GetLikeQuery(Column.Path, "@dir" + i, true) + " ";
                    parameters.Add(DbConnector.GetDbParameter("@dir" + i, dir + "%"));
                    if (settings.Level >= 0)
                    {
                        if (DbConnector is Connectors.MySqlConnector)
                        {
                            clauseRegex = $" {Column.Path} REGEXP {"@dir"}X{i} ";
                            // The directory is passed through Regex.Escape so that backslashes and
                            // dots in the path match literally before the depth pattern.
                            parameters.Add(DbConnector.GetDbParameter("@dir" + "X" + i, Regex.Escape(dir) + regex));
                        }
                        else
                        {
                            // On SQLite both the column and the directory are lowercased so that
                            // the regex match ignores case.
                            clauseRegex = $" lower({Column.Path}) REGEXP {"@dir"}X{i} ";
                            parameters.Add(DbConnector.GetDbParameter("@dir" + "X" + i, Regex.Escape(dir.ToLowerInvariant()) + regex));
                        }
                    }
                    clauses.Add(clause);
                    if (!string.IsNullOrWhiteSpace(clauseRegex))
                    {
                        // Depth clauses are also passed back to the caller, and GetFilesQuery
                        // repeats them against the temporary table.
                        paramRegexDirs.Add(clauseRegex);
                    }
                }
            }
            sql += whereSql;
            //combine clauses for directories together
            if (clauses.Count > 0)
            {
                sql += "(";
                sql += string.Join(" OR ", clauses);
                sql += ")" + Environment.NewLine;
                if (paramRegexDirs.Count > 0)
                {
                    // The LIKE clauses pick the candidate directories, and the depth regex, when
                    // present, further restricts them to the allowed depth.
                    sql += " AND (" + string.Join(" OR ", paramRegexDirs) + ")" + Environment.NewLine;
                }
                sql += paginationSql;
            }
            sql += GetLimitQuery();
            if (settings.Parent.IDs?.Length > 0 && settings.Parent.Directories?.Length > 0)
            {
                if (DbConnector is Connectors.MySqlConnector)
                {
                    // This closes the second parenthesised MySQL UNION branch opened above.
                    sql = sql + ")";
                }
            }
            sql = sql + ";" + Environment.NewLine;
            return sql;
        }

        private string GetFilesQuery(SearchSettings settings, string tableName, bool fulltextSearch, List<string> paramRegexDirs, bool excludeHidden)
        {

            string sql = " SELECT * ";
            sql += " FROM " + tableName + " " + Environment.NewLine;
            // The parent path and category tables are joined only when a category or directory
            // name search is requested. Otherwise the query reads the file table alone.
            bool CategoryOrDirFlags =
                settings.SearchFlags.HasFlag(SearchFlags.Categories) ||
                 settings.SearchFlags.HasFlag(SearchFlags.DirectoryName);

            //If categories are used we need to concatenate join files with categories
            if (CategoryOrDirFlags)
            {
                sql += $" LEFT JOIN {Tables.file} ON {Column.FileDataId} = {tableName}.{Column.ID} {Environment.NewLine}";
            }
            //no parent directories searched ( meaning that  want everywhere)
            if (CategoryOrDirFlags)
            {
                string concatClause = $"{Tables.directory}.{Column.ID} = {Tables.file}.{Column.ParentId}";
                //Added categories
                if ((null == settings.Parent.IDs || settings.Parent.IDs.Length == 0))
                {
                    //if we want to search in categories in only filenames/patents we limit joins
                    if (settings.SearchFlags.HasFlag(SearchFlags.Categories) && !settings.SearchFlags.HasFlag(SearchFlags.DirectoryName))
                    {
                        // A category-only search joins only the favorites and AI category
                        // directories.
                        string catVals = $"{(int)DirectoryType.Favorites},{(int)DirectoryType.AiFavorites},{(int)DirectoryType.AiMaterialFavorites}";
                        concatClause += $" AND {Tables.directory}.{Column.DirectoryType} IN ({catVals})";
                    }
                    else
                    if (!settings.SearchFlags.HasFlag(SearchFlags.Categories))
                    {
                        // A directory-name-only search joins only plain directories.
                        concatClause += $" AND {Tables.directory}.{Column.DirectoryType} = {(int)DirectoryType.Directory}";
                    }
                }
                sql += $" LEFT JOIN {Tables.directory} ON {concatClause} {Environment.NewLine}";
            }
            sql += " WHERE " + Environment.NewLine;
            string andClause;
            if (paramRegexDirs.Count > 0)
            {
                sql += "(";
                sql += string.Join(" OR ", paramRegexDirs);
                sql += ")";
                andClause = " AND ";
            }
            else
            {
                // "1=1" keeps the WHERE valid, so the pattern clauses can always be prefixed with
                // " AND ".
                sql += " 1=1 ";
                andClause = " AND ";
            }
            int level = 0;
            string sqlPattern = GetSearchQuery(settings, tableName, fulltextSearch, andClause, level, CategoryOrDirFlags);
            sql += sqlPattern;
            //Final filters for files
            if (null != settings.Rating)
            {
                sql += $" AND ";
                sql += $" {tableName}.{Column.Rating}={settings.Rating} {Environment.NewLine}";
            }
            if (excludeHidden)
            {
                if (CategoryOrDirFlags)
                {
                    // A file with no parent path row gets NULL from the LEFT JOIN. COALESCE counts
                    // that as visible instead of dropping the file.
                    sql += $" AND COALESCE({Tables.file}.{Column.IsExcluded}, 0) = 0 {Environment.NewLine}";
                }
                else
                {
                    // Without the join, a file is kept if it has at least one visible parent path
                    // row, or if it has no parent path rows at all.
                    sql += $" AND ( EXISTS (SELECT 1 FROM {Tables.file} " +
                        $"WHERE {Tables.file}.{Column.FileDataId} = {tableName}.{Column.ID} " +
                        $"AND {Tables.file}.{Column.IsExcluded} = 0) " +
                        $"OR NOT EXISTS (SELECT 1 FROM {Tables.file} " +
                        $"WHERE {Tables.file}.{Column.FileDataId} = {tableName}.{Column.ID}) ) {Environment.NewLine}";
                }
            }
            return sql;
        }

        /// <summary>
        /// Find materials based on SearchParameters and  Render Engine
        /// </summary>
        /// <param name="settings">Search parameters</param>
        /// <param name="renderer">render engines by name, choice must be part of file name </param>
        /// <param name="rating">ratings restrictions , only file with these ratings will be returned</param>
        /// <returns></returns>
        public DataTable FindMaterials(SearchSettings settings, string renderer, long? rating = null)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            string sql = string.Empty;
            if (settings.Regex)
            {
                if (settings.RegexPattern == ".*")
                {
                    settings.Regex = false;
                    settings.RegexPattern = string.Empty;
                }
            }

            if (DbConnector is Connectors.MySqlConnector)
            {
                sql = MY_SQL_SET_MODE;
            }
            sql += $"SELECT {Tables.materialdata}.{Column.ID}";
            sql += $" FROM ({Tables.material},{Tables.materialdata} )";
            sql += $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID} ={Tables.material}.{Column.ParentId}";
            sql += " WHERE ";
            if (settings.Parent.IDs.Length > 0)
            {
                // Filters on the given parent category IDs. The IDs are written into the SQL text
                // as a joined list.
                sql += $"{Tables.directory}.{Column.ID} IN ({string.Join(",", settings.Parent.IDs)}) AND ";
            }
            sql += $"{Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId} ";
            //if id f is defined parents directory 
            if (settings.Parent.IDs.Length > 0)
            {
                sql += $" AND {Tables.directory}.{Column.ID} IN({string.Join(",", settings.Parent.IDs)})";
            }
            // Level -1 and no full text search are used for material searches.
            int level = -1;
            bool fulltextSearch = false;
            sql += GetSearchQuery(settings, "materialdata",
                    fulltextSearch, " AND ", level, false);
            List<DbParameter> paramsList = new List<DbParameter>();
            //Add parameters for indivdual search arguments
            //+ using wildcars at the end is good method but it make queries by columns slower.
            //+ Another solution could be to define concatanated string of all search options and search against that one in one query, however this make SQL more complex
            //+ this could be also combined USING full search and inertsec them, but seems unnecessary.
            foreach (SQLQuery query in settings.SQLPatterns)
            {
                paramsList.Add(DbConnector.GetDbParameter(query.Parameter, query.Search));
            }
            string searchPattern = settings.RegexPattern;
            if (settings.Regex)
            {
                //there is build inthe mysers regex with limited size, so implement own
                //the regex with categories is equal as regex with path, but we we used matching name we would need copy regex substitutuions
                //but it is easier to adjust path now and it will work the same
                if (DbConnector is Connectors.MySqlConnector)
                {
                    if (!string.IsNullOrWhiteSpace(searchPattern))
                    {
                        searchPattern = PrepaireMysqlRegex(settings.RegexPattern);
                    }
                }
            }
            if (settings.Regex)
            {
                paramsList.Add(DbConnector.GetDbParameter("@search", searchPattern));
            }

            if (settings.Columns.Length > 0)
            {
                if (settings.Regex || settings.SQLPatterns.Count > 0)
                {
                    // TrimEnd removes any trailing run of the characters 'O', 'R' and space, not
                    // only the word "OR", before the closing parenthesis is appended.
                    sql = sql.TrimEnd("OR ".ToCharArray());
                    sql += ")";
                }
            }
            if (null != rating)
            {
                if (settings.Columns.Length > 0)
                {
                    sql += $" AND ";
                }
                // An unqualified rating column must resolve to a single table in this join.
                sql += $" {Column.Rating}={rating} ";
            }
            sql += $" GROUP BY {Tables.materialdata}.{Column.ID}";
            if (settings.MaxResults > 0)
            {
                sql += $" LIMIT {settings.MaxResults}";
            }
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()}: search \n{sql}");
            // execute query to database
            List<long> fileIds = new List<long>();
            using (DataTable resultTable = DbConnector.GetTable(sql, paramsList))
            {
                //Build list of results
                if (null == resultTable || resultTable.Rows.Count == 0)
                {
                    // No match returns null rather than an empty table, and the metadata query is
                    // then not run.
                    return null;
                }
                foreach (DataRow row in resultTable.Rows)
                {
                    // Field<long> requires the id column to come back as a 64-bit integer.
                    long fileId = row.Field<long>(Column.ID);
                    fileIds.Add(fileId);
                }
            }
            // get metadata from DB
            //Note: we search for metdata by ids as this can take more information from cache  and therefor be faster
            sql = string.Empty;
            if (DbConnector is Connectors.MySqlConnector)
            {
                sql = MY_SQL_SET_MODE;
            }
            sql += $"SELECT {Tables.materialdata}.{Column.ID} as {Tables.materialdata}{Column.ID}, {Tables.material}.{Column.ID}, " +
                $" {Tables.material}.{Column.ListIndex}, {Column.Class},{Tables.materialdata}.{Column.Renderer}," +
                $" {Column.Name}, {Column.FullName}, {Column.Image}, {Tables.materialdata}.{Column.LinksArray}, ";
            sql += $" {Tables.materialdata}.{Column.HashData}, ";
            sql += $"{Tables.directorydata}.{Column.Path} as matlibNode{Column.Path}, ";
            sql += $"{Tables.directory}.{Column.ID} as {Tables.directory}{Column.ID}, ";
            sql += $" matlibNode.{Column.ID} as matlibNode{Column.ID}";
            sql += $" FROM ({Tables.material},{Tables.materialdata} )";
            sql += $" LEFT Join {Tables.matrenderimage} ON {Tables.materialdata}.{Column.ID} = {Tables.matrenderimage}.{Column.MaterialDataId} ";
            List<DbParameter> metadataParams = new List<DbParameter>();
            if (!string.IsNullOrWhiteSpace(renderer))
            {
                // The renderer condition is added to the matrenderimage join's ON clause, so it narrows
                // the joined rows rather than the materials returned.
                sql += $" AND {Tables.matrenderimage}.{Column.Renderer}=@renderer ";
                metadataParams.Add(DbConnector.GetDbParameter("@renderer", renderer));
            }
            // Every FavoritesType value is accepted as a category for the first category join.
            string itemsFav = string.Join(",", EnumExtensions.ToArray<FavoritesType, int>());
            sql += $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.DirectoryType} IN ({itemsFav}) " +
                $" AND {Tables.directory}.{Column.Category} = {(int)DirectoryType.MaterialLibrary}";
            sql += $" AND {Tables.material}.{Column.ParentId}={Tables.directory}.{Column.ID} ";
            sql += $" LEFT JOIN {Tables.directory} as matlibNode ON matlibNode.{Column.DirectoryType}=({(int)DirectoryType.MaterialLibrary})";
            sql += $" AND {Tables.material}.{Column.ParentId}=matlibNode.{Column.ID}";
            sql += $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}=matlibNode.{Column.DirectoryDataId}";
            // The ids come from the first query and are written inline into the SQL. Only
            // materials whose material library has a non-empty directorydata Path are kept.
            sql += $" WHERE " +
                $"  {Tables.materialdata}.{Column.ID} IN({string.Join(",", fileIds)}) AND " +
                $" {Tables.material}.{Column.MaterialDataId}={Tables.materialdata}.{Column.ID} AND" +
                $" IFNULL({Tables.directorydata}.{Column.Path},'')!='' " +
                $" GROUP BY {Tables.materialdata}.{Column.ID}" +
                $" ORDER BY {Tables.material}.{Column.ListIndex}";
            DataTable resultsMetadata = null;
            // Any failure in the metadata query is logged together with the SQL, and null is
            // returned.
            try
            {
                Logging.Instance.Debug($"{Logging.GetCurrentMethod()}\n{sql}");
                resultsMetadata = DbConnector.GetTable(sql, metadataParams);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, sql, null);
            }
            return resultsMetadata;
        }
        #endregion Public Methods
    }
}
