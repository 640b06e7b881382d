using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;

namespace VelroRen.Core.Contracts
{
    public abstract partial class SQLAbsConnector
    {
        /// <summary>
        /// Per-thread storage so parallel inserts each read their own last row id rather than
        /// another thread's.
        /// </summary>
        private readonly ThreadLocal<long> _lastInsertedRowId = new ThreadLocal<long>();

        public long LastInsertedRowId
        {
            get { return _lastInsertedRowId.Value; }
            set { _lastInsertedRowId.Value = value; }
        }

        public DbParameter GetDbParameter(string name, long? value)
        {
            // A null long is sent as DBNull so the provider binds SQL NULL.
            return GetDbParameter(name, value.HasValue ? value : (object)DBNull.Value);
        }

        public virtual string GetInsertQuery()
        {
            return "INSERT";
        }

        public virtual string GetLikeQuery(string column, string pattern, bool escape = true)
        {
            // ESCAPE '|' means patterns must escape % and _ with a pipe when escape is true.
            return " " + column + " LIKE " + pattern + " " + (escape ? " ESCAPE '|' " : string.Empty);
        }

        public string GetLikeQuery(Types.Column column, string pattern, bool escape = true)
        {
            return GetLikeQuery(column.ToString(), pattern, escape);
        }

        /// <summary>
        /// Whether an error is a transient lock/busy or connection problem that justifies
        /// a connection reset and retry. Permanent failures (constraint, unknown column,
        /// syntax) must NOT match, so they fail fast. Default: never.
        /// </summary>
        public virtual bool IsTransientLockError(Exception error)
        {
            // Subclasses return true only for lock, busy or connection errors; anything else must
            // stay false so it is not retried.
            return false;
        }

        protected static bool IsValidQuery(string query)
        {
            // Matches SELECT or SHOW as a whole word followed by whitespace anywhere in the text,
            // not only at the start.
            return Regex.IsMatch(query, @"\b(SELECT|SHOW)\s", RegexOptions.IgnoreCase);
        }
    }
}
