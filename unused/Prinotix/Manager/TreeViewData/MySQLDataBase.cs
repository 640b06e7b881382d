/*
 * Supplies the MySQL spellings of the SQL fragments that DataBaseAbstract builds its queries from:
 * column types, the auto-increment keyword, the last-insert-id function, string escaping, string
 * concatenation and the table-exists check. Creating the database requires a MySqlConnector
 * provider.
 */
using MySql.Data.MySqlClient;
using Prinotix.DataBase;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.TreeViewData
{
    public class MySQLDataBase : DataBaseAbstract
    {
        public MySQLDataBase(ISQLConnector dbProvider)
        {
            DbProvider = dbProvider;
            // Starts at -1, the same value the SQLite class uses.
            dbVersion = -1;
        }

        protected override string Autoincrement
        {
            get { return "AUTO_INCREMENT"; }
        }

        protected override string LongText
        {
            get { return "LONGTEXT"; }
        }

        protected override string Blob
        {
            get { return "BLOB"; }
        }

        /// <summary>
        /// With the default this gives "BIGINT(11)".
        /// </summary>
        protected override string GetBIgInteger(int num = 11)
        {
            return string.Format("BIGINT({0})", num);
        }

        protected override string LastInsertRowid
        {
            get { return ("last_insert_id"); }
        }

        protected override string ConcatString(string escapedPath, int pathLength, string columnName = "path")
        {
            // Example: escapedPath "D:/x", column "path" and length 5 give CONCAT("D:/x",
            // SUBSTR(path,5)). SUBSTR counts from 1, so the column keeps its characters from
            // position 5 on behind the new prefix.
            return string.Format("CONCAT(\"{0}\", SUBSTR({1},{2}))", escapedPath, columnName, pathLength);
        }

        protected override string EscapeString(string query)
        {
            return MySqlHelper.EscapeString(query);
        }

        /// <summary>
        /// Throws if the provider is not a MySqlConnector. Any query passed in is replaced by an
        /// empty string.
        /// </summary>
        public override void CreateDataBase(string query = null)
        {
            var provider = DbProvider as MySqlConnector;
            if (provider == null) { throw new System.NullReferenceException("DbProvider"); }

            base.CreateDataBase(string.Empty);
        }

        protected override bool IsTableExist(Tables table)
        {
            // The table name is the enum value's text.
            var res = DbProvider.GetTable(string.Format("SHOW TABLES LIKE '{0}'; ", table));

            var exist = res != null && res.Rows.Count > 0;

            // The result is disposed after the row count is read, and only when a result came
            // back.
            if (res != null) { res.Dispose(); }

            return exist;
        }
    }
}
