/*
 * Declares the connector contract each provider implements: schema checks, query and update
 * execution, parameter creation, backup and import, and SQL fragment builders. It also holds state
 * shared by the partial class's methods: LastError, ReadOnly, DisableTriggers and a counted
 * maintenance flag. BeginMaintenance increments a counter and returns a scope whose Dispose
 * decrements it once, so nested or concurrent scopes keep IsMaintenanceRunning true until the last
 * one is disposed.
 */
using Prinotix.Classes.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using Prinotix.Proxy;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Types;
using System.Threading;
using System.Data.Common;
using System.Linq.Expressions;
using VelroRen.Core.Connectors;

namespace VelroRen.Core.Contracts
{
    public abstract partial class SQLAbsConnector
    {
        /// <summary>
        /// Result of the list-based UpdateTable; the single-statement overload reads only
        /// IsSuccess.
        /// </summary>
        public struct UpdateTableData
        {
            public bool IsSuccess;
            public int AffectedRows;
            public Exception Error;
        }

        public const string SLASH_PARAM = "@SLASH_PARAM";

        private int _maintenanceCount;
        /// <summary>
        /// Rows per INSERT used by the copy methods when a table has byte[] or object columns.
        /// </summary>
        private const int BlobInsertStep = 25;

        protected SQLAbsConnector()
        {
        }

        public abstract void AddNewColumn(Tables targetTable, Entities.Common.DbColumn newColumn, bool index = false);

        public abstract void AddNewColumns(Tables targetTable, Entities.Common.DbColumn[] newColumns, bool[] indexes = null);

        public abstract bool IsTableExist(string tableName);

        public abstract bool IsColumnExist(Tables tableName, string column);

        public abstract string[] GetTables();

        public abstract UpdateTableData UpdateTable(List<string> queries, IList<DbParameter> dbParameters = null, bool foreignKeys = true, int timeOut = -1);

        public abstract DataTable GetTable(string query);

        public abstract DataTable GetTable(string query, IEnumerable<DbParameter> dbParameters);

        public abstract bool TryGetTable(string query, out DataTable table, out Exception error);

        public abstract void ExecuteReader(string query, IEnumerable<DbParameter> parameters, Action<DbDataReader> readAction);

        public abstract void DropTables(List<string> tableNames);

        public abstract void BackupDatabase(string backUpDbFile);
        public abstract bool ImportDatabase(string backUpDbFile);

        public abstract void OptimizeDatabase(bool fast = true);

        public abstract void FixDirectories();

        public abstract DbParameter GetDbParameter(string name, object value);

        public abstract DbParameter GetDbParameter(string name, byte[] value);

        public abstract string GetCastAsInt64Query(Types.Column column);

        public abstract string GetFileNameQuery(string column);

        public abstract string GetReplaceQuery(string input, string pattern, string replace);

        public abstract string GetReplaceQuery(string data);

        public abstract string EscapeString(string data);

        public bool IsDatabaseAvalible { get; protected set; } = false;
        /// <summary>
        /// The shown methods clear it at start and set it on caught failures; it is one value for
        /// the connector, shared by all threads and workers.
        /// </summary>
        public Exception LastError { get; protected set; }
        public bool ReadOnly { get; set; }

        public bool DisableTriggers { get; set; }

        /// <summary>
        /// Volatile read so a count changed by Interlocked on another thread is seen.
        /// </summary>
        public bool IsMaintenanceRunning => Volatile.Read(ref _maintenanceCount) > 0;

        public IDisposable BeginMaintenance()
        {
            Interlocked.Increment(ref _maintenanceCount);
            return new MaintenanceScope(this);
        }

        private sealed class MaintenanceScope : IDisposable
        {
            private SQLAbsConnector _owner;

            public MaintenanceScope(SQLAbsConnector owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // Exchanging to null makes Dispose idempotent: a second call finds null and leaves
                // the counter unchanged.
                SQLAbsConnector owner = Interlocked.Exchange(ref _owner, null);
                if (owner != null)
                    Interlocked.Decrement(ref owner._maintenanceCount);
            }
        }

    }
}
