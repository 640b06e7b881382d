/*
 * Defines an abstract database connector contract: table existence checks, batched update
 * statements with optional parameters, table reads, backups, the last inserted row id and
 * parameter creation. The single-query update overloads ignore null or empty text and otherwise
 * wrap the query in a one-element list, so concrete classes implement only the list forms.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Prinotix.Manager.ColorProvider.Models.Enums;

namespace ColorProvider.Connectors
{
    public abstract class SQLAbsConnector
    {
        /// <summary>
        /// Assigned by derived classes; the base class never sets it.
        /// </summary>
        public bool IsDatabaseAvalible { get; protected set; }

        public abstract bool IsTableExist(Table tableName);

        public void UpdateTable(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            UpdateTable(new List<string> { query });
        }

        public void UpdateTable(string query, params DbParameter[] dbParameters)
        {
            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            UpdateTable(new List<string> { query }, dbParameters);
        }

        public abstract void UpdateTable(List<string> queries);

        public abstract void UpdateTable(List<string> queries, params DbParameter[] dbParameters);

        public abstract DataTable GetTable(string query, params DbParameter[] dbParameters);

        internal abstract void BackupDatabase(string backUpDbFile);

        public abstract long GetLastInsertedRowId();

        public abstract DbParameter GetDbParameter(string name, object value);
    }
}
