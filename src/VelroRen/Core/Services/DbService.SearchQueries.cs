/*
 * Builds and runs the SQL for file searches and returns the matching file paths.
 * FindFilesInSubFoldersCTE collects the parameters, adds a directory-scoping query from
 * GetDirectoriesQuery for scoped searches, and appends a files query from GetFilesQueryCTE.
 * GetFilesQueryCTE either emits a MySQL FULLTEXT CTE (via BuildFTSAgainst, BuildFTSCTEQuery and
 * BuildCTETermConditions) or a plain SELECT whose search conditions come from GetSearchQuery.
 * Regex patterns are rewritten for MySQL REGEXP, and the rows are then re-checked in C# with the
 * .NET form of the pattern. Small helpers read filedata id bounds for id-range paging.
 */
using Prinotix.Classes.Extensions;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Builds the search part of a WHERE clause, starting with prefix. parenthesisWhere is a
        /// by-value count of open parentheses: each "(" opened here raises it, and the loop at the
        /// end closes that many, so a caller passing 0 gets a balanced fragment.
        /// </summary>
        private string GetSearchQuery(DbService.SearchSettings settings, string table, bool fullTextSearch, string prefix, int parenthesisWhere, bool includeSearchIndex = false)
        {
            string searchQuery = string.Empty;

            // The outer group is opened only when there is something to search in, meaning columns
            // or the search index, and a way to search it, meaning regex or at least one SQL
            // pattern.
            if ((settings.Columns.Length > 0 || includeSearchIndex) && (settings.Regex || settings.SQLPatterns.Count > 0))
            {
                searchQuery += prefix;
                searchQuery += "(";
                parenthesisWhere++;
            }

            if (!string.IsNullOrWhiteSpace(table))
            {
                // Normalizes the qualifier, so "filedata" and "filedata." both become "filedata."
                // before it is put in front of column names. A blank table leaves the columns
                // unqualified.
                table = table.TrimEnd('.') + ".";
            }

            //fulltext search for files
            if (settings.FileNames.Length > 0 && this.DbConnector is Connectors.MySqlConnector && !settings.SearchFlags.HasFlag(SearchFlags.Regex) && fullTextSearch)
            {
                // The FULLTEXT prefilter runs only on MySQL, with the Regex flag off, when the
                // caller asks for full-text and there are file names. With neither FileName nor
                // UserComment selected, it still applies if the directory search index is
                // included.
                bool hasFileColumns =
                    settings.Columns.Contains(Column.FileName) || settings.Columns.Contains(Column.UserComment);

                if (hasFileColumns || includeSearchIndex)
                {
                    List<string> terms = new List<string>();

                    foreach (string rawValue in settings.FileNames)
                    {
                        // Operator characters are stripped so each name becomes a plain term. A
                        // name made only of such characters, such as "+-", is dropped by the blank
                        // check.
                        string term = DbService.EscapeFullTextSearch(rawValue);

                        if (!string.IsNullOrWhiteSpace(term))
                        {
                            terms.AddUnique(term);
                        }
                    }

                    List<string> parts = new List<string>();

                    if (terms.Count > 0)
                    {
                        // FileName and UserComment share one MATCH list, for example
                        // "FileName,UserComment" or just one of them. MySQL requires a MATCH
                        // column list to correspond to a FULLTEXT index.
                        string queryColumns = string.Empty;
                        if (settings.Columns.Contains(Column.FileName))
                        {
                            queryColumns += Column.FileName.ToString() + ",";
                        }
                        if (settings.Columns.Contains(Column.UserComment))
                        {
                            queryColumns += "UserComment";
                        }
                        // Drops the comma that is left when FileName is selected without
                        // UserComment.
                        queryColumns = queryColumns.TrimEnd(',');

                        if (!string.IsNullOrWhiteSpace(queryColumns))
                        {
                            foreach (string searchTerm in terms)
                            {
                                // Each term becomes its own boolean-mode MATCH with wildcards on
                                // both sides, so the term "cat" gives AGAINST("*cat*" IN BOOLEAN
                                // MODE).
                                parts.Add($" MATCH({queryColumns}) AGAINST(\"*{searchTerm}*\" IN BOOLEAN MODE) ");
                            }
                        }

                        if (includeSearchIndex)
                        {
                            foreach (string searchTerm in terms)
                            {
                                parts.Add($" MATCH({Tables.directory}.{Column.SearchIndex}) AGAINST(\"*{searchTerm}*\" IN BOOLEAN MODE) ");
                            }
                        }
                    }

                    if (parts.Count > 0)
                    {
                        // The MATCH parts are ORed, so a row passes the prefilter if any term hits
                        // any index. The "(" that follows opens the group for the column
                        // conditions, which the loop at the end closes.
                        searchQuery += "(" + string.Join(" OR ", parts) + ") AND ";
                        searchQuery += "(";
                        parenthesisWhere++;
                    }
                }
            }
            //fulltext search for files end

            List<string> dbColumns = new List<string>();

            // Each selected column is qualified with table. The exception is FileName, which is
            // searched as the unqualified Path column unless the DirectoryName flag is set.
            foreach (Column column in settings.Columns)
            {
                //by directory name
                string name = $"{table}{column.ToString()}";

                if (column == Column.FileName && !settings.SearchFlags.HasFlag(SearchFlags.DirectoryName))
                {
                    name = $" {Column.Path.ToString()} "; //search by full path
                }

                dbColumns.Add(name);
            }

            // The directory search index is searched like any other column. It needs the directory
            // join, which the caller adds when it passes includeSearchIndex.
            if (includeSearchIndex)
            {
                dbColumns.Add($"{Tables.directory}.{Column.SearchIndex}");
            }

            // In regex mode each column gets its own group: the SQL pattern filters ANDed with
            // "col REGEXP @search". The groups are ORed, and the trailing " OR " is removed below.
            if (settings.Regex)
            {
                foreach (string col in dbColumns)
                {
                    searchQuery += "(";

                    //filters (e.g. !rounded corners)
                    if (settings.SQLPatterns.Count > 0)
                    {
                        searchQuery += "(";
                        List<string> sqlPatterns = new List<string>();
                        foreach (SQLQuery sqlFilter in settings.SQLPatterns)
                        {
                            // SQLQuery.Query is a format string whose {0} receives the column
                            // expression.
                            sqlPatterns.Add(string.Format(sqlFilter.Query, col));
                        }
                        searchQuery += string.Join(" ", sqlPatterns);
                        searchQuery += ") ";
                        searchQuery += " AND ";
                    }

                    searchQuery += $" {col} REGEXP @search )";

                    searchQuery += " OR ";
                }
            }
            else if (settings.SQLPatterns.Count > 0
                && dbColumns.Count > 0)
            {
                // Without regex, each SQL pattern must match in at least one column. The patterns
                // are combined with AND when the AND flag is set and with OR otherwise.
                string joinClause = settings.SearchFlags.HasFlag(SearchFlags.AND) ? " AND " : " OR ";

                List<string> sqlClauses = new List<string>();

                foreach (SQLQuery sqlFilter in settings.SQLPatterns)
                {
                    List<string> termConditions = new List<string>();

                    foreach (string col in dbColumns)
                    {
                        // A pattern may end in its own AND/OR connector, which is cut off so the
                        // pieces can be joined here. For example, "{0} LIKE @p0 AND" with column
                        // "filedata.UserComment" becomes "filedata.UserComment LIKE @p0".
                        string termCondition = string.Format(sqlFilter.Query, col).Trim();

                        if (termCondition.EndsWith(" AND", StringComparison.OrdinalIgnoreCase))
                        {
                            termCondition = termCondition.Substring(0, termCondition.Length - 4).TrimEnd();
                        }
                        else if (termCondition.EndsWith(" OR", StringComparison.OrdinalIgnoreCase))
                        {
                            termCondition = termCondition.Substring(0, termCondition.Length - 3).TrimEnd();
                        }

                        termConditions.Add(termCondition);
                    }

                    // Example with columns " Path " and "directory.SearchIndex" and two patterns
                    // in AND mode: "(Path  LIKE @p0 OR directory.SearchIndex LIKE @p0) AND (Path
                    // LIKE @p1 OR directory.SearchIndex LIKE @p1)".
                    sqlClauses.Add("(" + string.Join(" OR ", termConditions) + ")" + Environment.NewLine);
                }

                searchQuery += string.Join(joinClause, sqlClauses) + Environment.NewLine;

                searchQuery += " ";
            }

            if ((settings.Columns.Length > 0 || includeSearchIndex) && (settings.Regex || settings.SQLPatterns.Count > 0))
            {
                // TrimEnd with a char array removes every trailing 'O' and 'R' character, not the
                // word. After Trim, the regex branch ends in ") OR", which becomes ")", while the
                // pattern branch already ends in ")".
                searchQuery = searchQuery.Trim().TrimEnd("OR".ToCharArray());
            }

            // Closes each parenthesis opened above: at most one for the outer group and one for
            // the full-text group. Because parenthesisWhere is a copy, the caller's counter is
            // unchanged.
            while (parenthesisWhere-- > 0)
            {
                searchQuery += ")";
            }

            return searchQuery;
        }


        /// <summary>
        /// Strips the operator characters of boolean-mode FULLTEXT expressions from a raw search term
        /// (e.g. for MATCH(...) AGAINST("*{term}*" IN BOOLEAN MODE)).
        /// </summary>
        private static string EscapeFullTextSearch(string term)
        {
            // For example, "my-photo (1)" becomes "myphoto 1"; letters, digits, spaces and other
            // symbols are kept.
            return Regex.Replace(term, @"[+\-*@><~'""\[\]\)\(]", string.Empty);
        }

        /// <summary>
        /// Prepares user search expressions for MySQL REGEXP usage by converting
        /// backslash-shorthand character classes into equivalent bracket expressions.
        /// </summary>
        private static string PrepaireMysqlRegex(ICollection<string> searches)
        {
            string returnsearch = string.Empty;
            // A null or empty collection gives an empty pattern.
            if (searches == null || searches.Count == 0)
            {
                return returnsearch;
            }

            List<string> prepairedSearches = new List<string>(searches);
            for (int i = 0; i < prepairedSearches.Count; i++)
            {
                string prepairedSearch = PrepaireMysqlRegex(prepairedSearches[i]);
                // Leading and trailing '|' are trimmed so the join below makes no empty
                // alternatives. For example, ["a\d|", "b"] gives "a[0-9]|b".
                prepairedSearches[i] = prepairedSearch.Trim('|');
            }
            returnsearch = string.Join("|", prepairedSearches);
            return returnsearch;
        }

        /// <summary>
        /// Prepares a single user regex expression for MySQL REGEXP usage by
        /// converting backslash-shorthand character classes into equivalent bracket
        /// expressions.
        /// </summary>
        private static string PrepaireMysqlRegex(string search)
        {
            if (string.IsNullOrWhiteSpace(search))
            {
                return string.Empty;
            }

            // Regex.Escape makes each replacement match the literal backslash-letter pair, so
            // "\d+x\d+" becomes "[0-9]+x[0-9]+". The whitespace classes contain the actual space,
            // form feed, newline, carriage return, tab and vertical tab characters.
            search = Regex.Replace(search, Regex.Escape(@"\d"), "[0-9]");
            search = Regex.Replace(search, Regex.Escape(@"\D"), "[^0-9]");
            search = Regex.Replace(search, Regex.Escape(@"\s"), "[ \f\n\r\t\v]");
            search = Regex.Replace(search, Regex.Escape(@"\S"), "[^ \f\n\r\t\v]");
            return search;
        }


        /// <summary>
        /// Runs a file search and returns distinct file paths. start and limit page the results,
        /// and excludeHidden drops files marked excluded.
        /// </summary>
        public List<string> FindFilesInSubFoldersCTE(DbService.SearchSettings settings, long start = 0, int limit = 0, bool excludeHidden = true)
        {
            HashSet<string> returnfiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // With no pattern at all nothing is searched, and an empty list is returned.
            if (string.IsNullOrWhiteSpace(settings.RegexPattern))
            {
                return new List<string>(returnfiles);
            }
            if (settings.Regex)
            {
                // A ".*" regex matches everything, so regex mode is turned off and the pattern
                // cleared.
                if (settings.RegexPattern == ".*" || string.IsNullOrWhiteSpace(settings.RegexPattern))
                {
                    settings.Regex = false;
                    settings.RegexPattern = string.Empty;
                }
            }

            // isEverywhereDB is true when the EverywhereDatabase flag is not set. That is the
            // scoped case, in which a directories query is built and its table must be dropped at
            // the end.
            bool isEverywhereDB = !settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase);

            string query = string.Empty;
            string queryDirsName = "filedata";

            string strsearch = settings.RegexPattern;

            List<DbParameter> parameters = new List<DbParameter>();

            List<string> paramRegexDirs = new List<string>();

            Regex regPatternFilter = null;
            // On MySQL with at least one non-blank file name, @search gets the MySQL form of the
            // pattern, while regPatternFilter keeps the .NET form to re-check the returned rows.
            if (settings.Regex || (!settings.RegexPattern.Equals(".*") && !string.IsNullOrWhiteSpace(settings.RegexPattern)))
            {
                if (this.DbConnector is Connectors.MySqlConnector)
                {
                    if (settings.FileNames.Any(str => !string.IsNullOrWhiteSpace(str)))
                    {
                        //for server: MySql REGEXP PREPAIRE: "**s_T^4*\d+x\d+*"
                        strsearch = PrepaireMysqlRegex(settings.RegexPattern);

                        //for C#: "[^_]*s_T\^4.*\d+x\d+.*"
                        regPatternFilter = new Regex(settings.RegexPattern, RegexOptions.IgnoreCase);
                    }
                }
            }

            // Parameter order: the slash parameter, then one parameter per SQL pattern named by
            // that pattern, then @search, which the REGEXP conditions from GetSearchQuery refer
            // to.
            parameters.Add(DbConnector.GetDbParameter("@SLASH_PARAM", "\\"));

            foreach (DbService.SQLQuery sqlFilter in settings.SQLPatterns)
            {
                parameters.Add(this.DbConnector.GetDbParameter(sqlFilter.Parameter, sqlFilter.Search));
            }
            parameters.Add(this.DbConnector.GetDbParameter("@search", strsearch));

            //directories
            if (!settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase))
            {
                // A scoped search first gets a directories query from GetDirectoriesQuery, which
                // may rename queryDirsName by ref and fill paramRegexDirs. An empty query means
                // there is nothing to search, so an empty list is returned.
                query = GetDirectoriesQuery(settings, start, limit, parameters, paramRegexDirs, ref queryDirsName, excludeHidden);
                if (string.IsNullOrWhiteSpace(query))
                {
                    return new List<string>(returnfiles);
                }
            }

            //files
            bool paginateOutside = !isEverywhereDB && start == 0;
            // paginateOutside is true only when EverywhereDatabase is set and start is 0. It is
            // passed as GetFilesQueryCTE's fulltextSearch argument, so the FULLTEXT paths are
            // taken only on the first page of an unscoped search.
            query += GetFilesQueryCTE(settings, queryDirsName, paginateOutside, paramRegexDirs, excludeHidden, start: start, limit: limit);

            // An unscoped search pages here with "LIMIT start,limit"; start 100 and limit 50 give
            // " LIMIT 100,50". Without a limit, MaxResults caps it. A scoped search only gets the
            // MaxResults cap, and only when limit is not positive.
            if (settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase))
            {
                if (limit > 0)
                {
                    query += string.Format(" LIMIT {0},{1}", start, limit);
                }
                else if (settings.MaxResults > 0)
                {
                    query += string.Format(" LIMIT {0}", settings.MaxResults);
                }
            }
            else if (limit <= 0 && settings.MaxResults > 0)
            {
                query += string.Format(" LIMIT {0}", settings.MaxResults);
            }

            // The directories query's table is dropped after the files query, in the same batch.
            // MySQL uses DROP TEMPORARY TABLE, and other connectors a plain DROP TABLE.
            if (isEverywhereDB)
            {
                if (this.DbConnector is Connectors.MySqlConnector)
                {
                    query += " ;" + Environment.NewLine + " DROP TEMPORARY TABLE IF EXISTS " + queryDirsName + ";";
                }
                else
                {
                    query += " ;" + Environment.NewLine + " DROP TABLE IF EXISTS " + queryDirsName + ";";
                }
            }

            // A null or empty result table gives an empty list.
            DataTable result = this.DbConnector.GetTable(query, parameters);
            if (result == null || result.Rows.Count == 0)
            {
                return new List<string>(returnfiles);
            }

            foreach (DataRow row in result.Rows)
            {
                // Regex post-check: the row is kept only if the .NET pattern matches one of the
                // selected columns, or the SearchIndex column when the result has one. Blank
                // values never match.
                if (regPatternFilter != null)
                {
                    bool isFound = false;
                    // The folders' search index, where the query joined and searched it, is checked too.
                    foreach (Column column in result.Columns.Contains($"{Column.SearchIndex}") ? settings.Columns.Append(Column.SearchIndex) : settings.Columns)
                    {
                        string value = row.Field<string>(column);
                        if (!string.IsNullOrWhiteSpace(value) && regPatternFilter.IsMatch(value))
                        {
                            isFound = true;
                            break;
                        }
                    }
                    if (!isFound)
                    {
                        continue;
                    }
                }
                // Paths go into a case-insensitive set, so rows whose paths differ only in case
                // count once. The returned list follows the set's enumeration order, not
                // necessarily the row order.
                string file = row.Field<string>(Column.Path);
                returnfiles.Add(file);
            }

            return new List<string>(returnfiles);
        }

        /// <summary>
        /// For example, limit 50 without the EverywhereDatabase flag gives true; limit 0, or any
        /// limit with the flag set, gives false.
        /// </summary>
        public static bool UseIdRangePaging(DbService.SearchSettings settings, int limit)
        {
            return limit > 0 && !settings.SearchFlags.HasFlag(SearchFlags.EverywhereDatabase);
        }

        /// <summary>
        /// Returns the highest filedata id, or 0 when the table is empty (through COALESCE) or no
        /// value comes back.
        /// </summary>
        public long GetMaxFileDataId()
        {
            DataTable table = DbConnector.GetTable($"SELECT COALESCE(MAX({Column.ID}), 0) FROM {Tables.filedata}");
            if (table == null || table.Rows.Count == 0 || table.Rows[0][0] == DBNull.Value)
            {
                return 0;
            }
            return Convert.ToInt64(table.Rows[0][0]);
        }

        /// <summary>
        /// Returns the smallest filedata id at or above fromId, so gaps in the ids are skipped. For
        /// example, ids 5, 9 and 12 with fromId 6 give 9. Returns null when no id is that large.
        /// </summary>
        public long? GetNextFileDataId(long fromId)
        {
            DataTable table = DbConnector.GetTable($"SELECT MIN({Column.ID}) FROM {Tables.filedata} WHERE {Column.ID} >= {fromId}");
            if (table == null || table.Rows.Count == 0 || table.Rows[0][0] == DBNull.Value)
            {
                return null;
            }
            return Convert.ToInt64(table.Rows[0][0]);
        }

        /// <summary>
        /// Builds the files part of the search. tableName is the source of file rows: "filedata" or
        /// the directories query's table. The result is a SELECT with no paging LIMIT; the caller
        /// appends that.
        /// </summary>
        private string GetFilesQueryCTE(DbService.SearchSettings settings, string tableName, bool fulltextSearch, List<string> paramRegexDirs, bool excludeHidden, long start, int limit)
        {
            // Either flag brings in the file and directory joins, and with them the directory
            // search index as a searched column.
            var isFilesTableExists = settings.SearchFlags.HasFlag(SearchFlags.Categories)
                    | settings.SearchFlags.HasFlag(SearchFlags.DirectoryName);

            //FTS second-level
            if (fulltextSearch
                && isFilesTableExists
                && settings.SQLPatterns.Count > 0
                && !settings.Regex
                && this.DbConnector is Connectors.MySqlConnector
                && tableName == "filedata"
                && settings.FileNames.Length > 0)
            {

                // The FULLTEXT CTE is used only on MySQL, without regex, with SQL patterns and
                // file names, when rows come straight from filedata and the joins are in use. If
                // every name is stripped to nothing, the plain query below is built instead.
                string ftsAgainst = BuildFTSAgainst(
                    settings.FileNames,
                    settings.SearchFlags.HasFlag(SearchFlags.AND));
                if (!string.IsNullOrWhiteSpace(ftsAgainst))
                {
                    return BuildFTSCTEQuery(settings, paramRegexDirs, excludeHidden, ftsAgainst, start, limit);
                }

            }

            //directories
            string query = " SELECT * ";

            //files
            query += " FROM " + tableName + " " + Environment.NewLine;

            string prefix = string.Empty;

            // LEFT JOINs keep filedata rows that have no file row or no matching directory row.
            if (isFilesTableExists)
            {
                query += $" LEFT JOIN {Tables.file} ON {Column.FileDataId.ToString()} = {tableName.ToString()}.{Column.ID.ToString()} {Environment.NewLine}";

                string on = $"{Tables.directory.ToString()}.{Column.ID.ToString()} = {Tables.file.ToString()}.{Column.ParentId.ToString()}";

                // Without parent ids, the directory join is limited by type. Categories without
                // DirectoryName allows types 3, 7 and 8; no Categories allows type 1; both flags
                // add no type limit. Rows whose directory fails the limit keep NULL directory
                // columns instead of being dropped.
                if (settings.Parent.IDs == null || settings.Parent.IDs.Length == 0)
                {
                    if (settings.SearchFlags.HasFlag(SearchFlags.Categories) && !settings.SearchFlags.HasFlag(SearchFlags.DirectoryName))
                    {
                        string views = "3,7,8";
                        on = on + $" AND {Tables.directory.ToString()}.{Column.DirectoryType.ToString()} IN ({views})";
                    }
                    else if (!settings.SearchFlags.HasFlag(SearchFlags.Categories))
                    {
                        on = on + $" AND {Tables.directory.ToString()}.{Column.DirectoryType.ToString()} = 1";
                    }
                }

                query += $" LEFT JOIN {Tables.directory} ON {on} {Environment.NewLine}";
            }

            query += " WHERE " + Environment.NewLine;

            // The directory conditions from paramRegexDirs are ORed. Without them, "1=1" keeps the
            // WHERE valid, so each later clause can start with " AND ".
            if (paramRegexDirs.Count > 0)
            {
                query += "(";
                query += string.Join(" OR ", paramRegexDirs);
                query += ")";

                prefix = " AND ";
            }
            else
            {
                query += $" 1=1 ";
                prefix = " AND ";
            }

            int parenthesisWhere = 0;
            // parenthesisWhere stays 0 here, because GetSearchQuery balances its own parentheses
            // on a copy.
            query += GetSearchQuery(settings, tableName, fulltextSearch, prefix, parenthesisWhere, includeSearchIndex: isFilesTableExists);

            if (settings.Rating.HasValue)
            {
                // The text before always ends in a condition ("1=1", the directory filter or the
                // search block), so the rating clause is always ANDed.
                query += " AND ";

                query += $" {tableName}.{Column.Rating}={(settings.Rating.HasValue ? settings.Rating.Value : 0)} {Environment.NewLine}";
            }

            if (excludeHidden)
            {
                // With the file join, a filedata row with no file row has NULL IsExcluded, which
                // COALESCE counts as not excluded.
                if (isFilesTableExists)
                {
                    query += $" AND COALESCE({Tables.file}.{Column.IsExcluded}, 0) = 0 {Environment.NewLine}";
                }
                else
                {
                    // Without the join, a row is kept if it has some non-excluded file row or no
                    // file row at all. Only rows whose file rows are all excluded are dropped.
                    query += $" AND ( EXISTS (SELECT 1 FROM {Tables.file} " +
                        $"WHERE {Tables.file}.{Column.FileDataId} = {tableName}.{Column.ID} " +
                        $"AND {Tables.file}.{Column.IsExcluded} = 0) " +
                        $"OR NOT EXISTS (SELECT 1 FROM {Tables.file} " +
                        $"WHERE {Tables.file}.{Column.FileDataId} = {tableName}.{Column.ID}) ) {Environment.NewLine}";
                }
            }

            return query;
        }

        /// <summary>
        /// Builds the wildcard AGAINST expression used in boolean-mode FULLTEXT queries.
        /// AND mode uses a '+' required-prefix; OR mode (default) does not.
        ///</summary>
        private static string BuildFTSAgainst(IEnumerable<string> fileNames, bool andMode)
        {
            // Example: ["cat+dog", "photo"] in AND mode gives "+catdog* +photo*", and in OR mode
            // "catdog* photo*". Names that differ only in case after stripping appear once.
            string prefix = andMode ? "+" : "";
            List<string> fileNamesAgainst = fileNames
                .Select(DbService.EscapeFullTextSearch)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(t => prefix + t + "*")
                .ToList();
            // Returns null when nothing is left, which makes GetFilesQueryCTE fall back to the
            // plain query.
            if (fileNamesAgainst.Count == 0)
            {
                return null;
            }
            return string.Join(" ", fileNamesAgainst);
        }

        /// <summary>
        /// Builds per-term condition strings from SQLPatterns, each formatted for every column.
        /// Each pattern is joined with termJoin (" OR " or " AND ").
        /// Trailing AND/OR operators are stripped.
        /// </summary>
        private static string BuildCTETermConditions(IEnumerable<DbService.SQLQuery> patterns, List<string> columns, string termJoin)
        {
            // Uses the same per-column formatting and trailing-connector trimming as the non-regex
            // branch of GetSearchQuery, but adds no newlines.
            List<string> termExpressions = new List<string>();

            foreach (DbService.SQLQuery filter in patterns)
            {
                List<string> termConditions = new List<string>();

                foreach (string col in columns)
                {
                    string termCondition = string.Format(filter.Query, col).Trim();

                    if (termCondition.EndsWith(" AND", StringComparison.OrdinalIgnoreCase))
                    {
                        termCondition = termCondition.Substring(0, termCondition.Length - 4).TrimEnd();
                    }
                    else if (termCondition.EndsWith(" OR", StringComparison.OrdinalIgnoreCase))
                    {
                        termCondition = termCondition.Substring(0, termCondition.Length - 3).TrimEnd();
                    }

                    termConditions.Add(termCondition);
                }

                // Within a pattern the columns are ORed, so a term may match in any column;
                // termJoin then combines the patterns. An empty pattern list gives an empty
                // string.
                termExpressions.Add("(" + string.Join(" OR ", termConditions) + ")");
            }

            return string.Join(termJoin, termExpressions);
        }

        /// <summary>
        /// MySQL CTE:
        ///   FastFtsMatches — collects filedata ids matched by the FULLTEXT search on FileName/UserComment
        ///     and by the FULLTEXT SearchIndex of the files' directories; each branch is limited to an
        ///     overfetch window.
        ///   Final query — joins FastFtsMatches to filedata/file/directory so all term-pattern
        ///     conditions evaluate against resolved column values.
        /// </summary>
        private string BuildFTSCTEQuery(DbService.SearchSettings settings, List<string> paramRegexDirs, bool excludeHidden, string ftsAgainst, long start, int limit)
        {
            // andMode only affects how the term patterns are joined in the final WHERE; the
            // AGAINST text already carries '+' prefixes in AND mode.
            bool andMode = settings.SearchFlags.HasFlag(SearchFlags.AND);

            //FILESINVIEW scope (shared by both paths)
            string filesInViewScope = string.Empty;
            // This is the same directory type scope as the plain query's directory join. It is
            // kept as a fragment for the index branch and, rewritten to the alias d, for the final
            // join.
            if (settings.Parent.IDs == null || settings.Parent.IDs.Length == 0)
            {
                if (settings.SearchFlags.HasFlag(SearchFlags.Categories) && !settings.SearchFlags.HasFlag(SearchFlags.DirectoryName))
                {
                    string views = "3,7,8";
                    filesInViewScope = $" AND {Tables.directory}.{Column.DirectoryType} IN ({views})";
                }
                else if (!settings.SearchFlags.HasFlag(SearchFlags.Categories))
                {
                    filesInViewScope = $" AND {Tables.directory}.{Column.DirectoryType} = 1";
                }
            }

            // Each CTE branch is capped at twice the end of the requested page, but never below
            // 10000. For example, start 20000 and limit 500 give 41000, and start 0 with limit 50
            // gives 10000. Matches beyond the window never reach the final query.
            long windowOverfetch = Math.Max(10000, (start + limit) * 2);

            StringBuilder fastCte = new StringBuilder();
            fastCte.AppendLine("WITH FastFtsMatches AS (");

            // FileName and UserComment are matched with one MATCH over both columns.
            List<Column> filesColumns = new List<Column>();
            if (settings.Columns.Contains(Column.FileName))
            {
                filesColumns.Add(Column.FileName);
            }
            if (settings.Columns.Contains(Column.UserComment))
            {
                filesColumns.Add(Column.UserComment);
            }
            // The filename branch runs only when FileName or UserComment is selected. The
            // directory index branch always runs, so UNION is written only when there are two
            // branches.
            bool hasFilesBranch = filesColumns.Count > 0;

            //filedata window
            if (hasFilesBranch)
            {
                fastCte.AppendLine("  (");
                fastCte.AppendLine($"    SELECT {Column.ID}");
                fastCte.AppendLine($"    FROM {Tables.filedata}");
                fastCte.AppendLine($"    WHERE MATCH({string.Join(",", filesColumns)}) AGAINST(\"{ftsAgainst}\" IN BOOLEAN MODE)");
                fastCte.AppendLine($"    LIMIT {windowOverfetch}");
                fastCte.AppendLine("  )");
            }

            //files window
            if (hasFilesBranch)
            {
                // UNION, unlike UNION ALL, removes duplicate ids, so a file found by both branches
                // appears once in FastFtsMatches.
                fastCte.AppendLine("  UNION");
            }
            // Directory index branch: the ids of files whose parent directory's search index
            // matches the AGAINST text, within the type scope and the paramRegexDirs conditions.
            fastCte.AppendLine("  (");
            fastCte.AppendLine($"    SELECT {Tables.file}.{Column.FileDataId} AS {Column.ID}");
            fastCte.AppendLine($"    FROM {Tables.directory}");
            fastCte.AppendLine($"    JOIN {Tables.file} ON {Tables.file}.{Column.ParentId} = {Tables.directory}.{Column.ID}");
            fastCte.AppendLine($"    WHERE MATCH({Tables.directory}.{Column.SearchIndex}) AGAINST(\"{ftsAgainst}\" IN BOOLEAN MODE)");
            if (!string.IsNullOrEmpty(filesInViewScope))
                fastCte.AppendLine($"    {filesInViewScope}");
            if (paramRegexDirs.Count > 0)
            {
                fastCte.AppendLine($"    AND ({string.Join(" OR ", paramRegexDirs)})");
            }
            fastCte.AppendLine($"    LIMIT {windowOverfetch}");
            fastCte.AppendLine("  )");
            fastCte.AppendLine(")");

            //directory scope for the joined alias d
            string filesInViewJoinScope = filesInViewScope.Replace($"{Tables.directory}.", "d.");

            //Columns the term patterns are evaluated against
            List<string> patternColumns = new List<string>();
            // The term patterns are checked on the joined values. FileName becomes fd.FileName
            // with DirectoryName set and the unqualified Path otherwise, and UserComment becomes
            // fd.UserComment. Other selected columns are left out, and d.SearchIndex is always
            // added.
            foreach (Column column in settings.Columns)
            {
                if (column == Column.FileName)
                {
                    patternColumns.Add(settings.SearchFlags.HasFlag(SearchFlags.DirectoryName)
                        ? $"fd.{Column.FileName}"
                        : $" {Column.Path} ");
                }
                else if (column == Column.UserComment)
                {
                    patternColumns.Add($"fd.{Column.UserComment}");
                }
            }
            patternColumns.Add($"d.{Column.SearchIndex}");

            // Example: two patterns with columns " Path " and "d.SearchIndex" in OR mode give
            // "(Path  LIKE @p0 OR d.SearchIndex LIKE @p0) OR (Path  LIKE @p1 OR d.SearchIndex LIKE
            // @p1)". This path needs at least one SQL pattern, so the WHERE is never empty.
            var termConditions = BuildCTETermConditions(settings.SQLPatterns, patternColumns, andMode ? " AND " : " OR ");

            fastCte.AppendLine("SELECT fd.*");
            fastCte.AppendLine("FROM FastFtsMatches fm");
            fastCte.AppendLine($"JOIN {Tables.filedata} fd ON fd.{Column.ID} = fm.{Column.ID}");
            fastCte.AppendLine($"LEFT JOIN {Tables.file} f ON f.{Column.FileDataId} = fd.{Column.ID}");
            // The type scope is in the ON clause, so a file in an out-of-scope directory keeps its
            // row with NULL d columns, including a NULL d.SearchIndex.
            fastCte.AppendLine($"LEFT JOIN {Tables.directory} d ON d.{Column.ID} = f.{Column.ParentId}{filesInViewJoinScope}");
            fastCte.Append("WHERE " + termConditions);
            if (excludeHidden)
            {
                fastCte.Append($" AND COALESCE(f.{Column.IsExcluded}, 0) = 0");
            }
            // Rating has a value here, so the interpolated nullable prints it, for example " AND
            // fd.Rating = 4". Either branch ends the query with a newline.
            if (settings.Rating.HasValue)
            {
                fastCte.AppendLine($" AND fd.{Column.Rating} = {settings.Rating}");
            }
            else
            {
                fastCte.AppendLine();
            }

            return fastCte.ToString();
        }


        /// <summary>
        /// Keeps only the Path of each item from GetItemsByCategoriesWithId, in the same order.
        /// Select is deferred, so the paths are read only when the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetItemsByCategories(IEnumerable<long> parentIds, Enum orderby = null, bool excludeHidden = true, int maxItems = 0)
        {
            return GetItemsByCategoriesWithId(parentIds, orderby, excludeHidden, maxItems)
                .Select(x => x.Path);
        }
    }
}
