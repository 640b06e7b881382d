using Prinotix.DataBase;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.TreeViewData
{
    public class SQLiteDataBase : DataBaseAbstract
    {
        public SQLiteDataBase(ISQLConnector dbProvider)
        {
            DbProvider = dbProvider;
            dbVersion = -1;
        }

        protected override string Autoincrement
        {
            get { return "AUTOINCREMENT"; }
        }

        protected override string LongText
        {
            get { return "TEXT"; }
        }

        protected override string Blob
        {
            get { return "BLOB"; }
        }

        /// <summary>
        /// Always "INTEGER", whatever num is.
        /// </summary>
        protected override string GetBIgInteger(int num = 11)
        {
            return "INTEGER";
        }

        protected override string LastInsertRowid
        {
            get { return ("LAST_INSERT_ROWID"); }
        }

        protected override string EscapeString(string query)
        {
            // Returns the text unchanged, so the text goes into the SQL as given.
            return query;
        }

        protected override string ConcatString(string escapedPath, int pathLength, string columnName = "path")
        {
            // Example: "D:/x", "path" and 5 give "D:/x" || SUBSTR(path,5), the same result as
            // MySQL's CONCAT form.
            return string.Format("\"{0}\" || SUBSTR({1},{2})", escapedPath, columnName, pathLength);
        }

        protected override bool IsTableExist(Tables table)
        {
            // Looks the table name up in sqlite_master, where every table in the database is
            // listed.
            var res = DbProvider.GetTable(string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name='{0}';", table));

            var exist = res != null && res.Rows.Count > 0;

            if (res != null) { res.Dispose(); }

            return exist;
        }

        public override void CreateDataBase(string query = null)
        {
            if (query == null) { query = string.Empty; }
            query += "PRAGMA encoding = \"UTF-8\";";
            query += "PRAGMA foreign_keys = 1;";

            base.CreateDataBase(query);
        }
    }
}
