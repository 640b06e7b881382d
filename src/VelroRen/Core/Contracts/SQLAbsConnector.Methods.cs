/*
 * Moves table contents between connectors and builds bulk INSERT statements. TryReplaceTableData
 * and CopyTableFromSource empty the destination and read its generated columns from schema
 * queries. They then hand rows to InsertBatches, which slices them into chunks that BulkInsert
 * turns into one parameterized multi-row INSERT each, run through UpdateTable. Copying pages the
 * source by keyset on the primary key when one exists, otherwise by LIMIT/OFFSET. Both methods set
 * DisableTriggers, and for SQLite TemporarySyncMode, for the duration and restore the prior values
 * in finally blocks.
 */
using Prinotix.Classes.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Prinotix.Proxy;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Types;
using System.Text;
using System.Data.Common;
using System.Globalization;
using VelroRen.Core.Connectors;
using System.Threading.Tasks;
using System.Data.SQLite;

namespace VelroRen.Core.Contracts
{
    public abstract partial class SQLAbsConnector
    {
        /// <summary>
        /// Wraps one statement in a list for the list-based UpdateTable; a blank query returns
        /// false without touching the database, after LastError has been cleared.
        /// </summary>
        public bool UpdateTable(string query, IList<DbParameter> dbParameters = null, bool foreignKeys = true, int timeOut = -1)
        {
            LastError = null;
            if (string.IsNullOrWhiteSpace(query))
                return false;

            return UpdateTable(new List<string>() { query }, dbParameters, foreignKeys, timeOut).IsSuccess;
        }

        /// <summary>
        /// Returns the set of columns that the provider generates itself
        /// (GENERATED / computed columns). These must be excluded from bulk INSERT
        /// statements.
        /// </summary>
        internal HashSet<string> GetGeneratedColumnNames(string tableName)
        {
            // Case-insensitive, so BulkInsert's Contains check matches column names whatever case
            // the provider reports.
            HashSet<string> generatedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                string sql = string.Empty;
                List<DbParameter> parameters = new List<DbParameter>();

                // Any connector that is not a MySqlConnector takes the SQLite branch here and
                // again in the row loop below.
                if (this is Connectors.MySqlConnector)
                {
                    sql = @"
                SELECT COLUMN_NAME
                FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_NAME = @tableName
                  AND TABLE_SCHEMA = DATABASE()
                  AND EXTRA LIKE '%GENERATED%'";
                    parameters.Add(GetDbParameter("@tableName", (object)tableName ?? DBNull.Value));
                }
                else // SQLite
                {
                    // The table name is inlined rather than bound, with each single quote doubled
                    // so it stays inside the string literal.
                    sql = $"PRAGMA table_xinfo('{tableName?.Replace("'", "''")}');";
                }

                using (DataTable info = GetTable(sql, parameters))
                {
                    // A null result yields an empty set, so callers insert every non-expression
                    // column.
                    if (info == null) return generatedColumns;

                    foreach (DataRow row in info.Rows)
                    {
                        if (this is Connectors.MySqlConnector)
                        {
                            string colName = row["COLUMN_NAME"]?.ToString();
                            if (!string.IsNullOrEmpty(colName))
                                generatedColumns.Add(colName);
                        }
                        else // SQLite: hidden = 2 (virtual) or 3 (stored)
                        {
                            var hidden = row["hidden"];
                            if (hidden != DBNull.Value)
                            {
                                int hiddenValue = Convert.ToInt32(hidden);
                                if (hiddenValue == 2 || hiddenValue == 3)
                                {
                                    string colName = row["name"]?.ToString();
                                    if (!string.IsNullOrEmpty(colName))
                                        generatedColumns.Add(colName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and stored in LastError, not thrown; the caller gets
                // whatever names were collected before the error, possibly none.
                LastError = ex;
                Logging.Instance.Error(ex, $"Failed to retrieve generated columns for table: {tableName}");
            }

            return generatedColumns;
        }

        public bool TryReplaceTableData(Tables destinationTable, DataTable source, int step = 2500)
        {
            LastError = null;

            // Returns false only when the destination table is missing; otherwise the result is
            // the outcome of InsertBatches.
            if (!IsTableExist(destinationTable.ToString()))
                return false;

            // The DELETE runs with foreign keys off (third argument false) and its result is
            // discarded.
            _ = UpdateTable($"DELETE FROM `{destinationTable}`;", null, false);

            HashSet<string> generatedColumns = GetGeneratedColumnNames(destinationTable.ToString());
            // Tables with byte[] or object columns are inserted BlobInsertStep (25) rows per
            // statement instead of step.
            int effectiveStep = HasBinaryColumns(source) ? BlobInsertStep : step;

            // The previous flag is saved and restored in finally, so an exception from
            // InsertBatches cannot leave DisableTriggers set.
            bool previousDisableTriggers = DisableTriggers;
            DisableTriggers = true;
            try
            {
                return InsertBatches(destinationTable, source, effectiveStep, generatedColumns);
            }
            finally
            {
                DisableTriggers = previousDisableTriggers;
            }
        }

        public bool CopyTableFromSource(Tables destinationTable, SQLAbsConnector source, int step = 2500)
        {
            LastError = null;
            string table = destinationTable.ToString();

            // Returns true without copying when source is null or either side lacks the table.
            if (source == null || !IsTableExist(table) || !source.IsTableExist(table))
                return true;

            // The destination is emptied before the source count is read, so a source with zero
            // rows leaves the destination empty.
            _ = UpdateTable($"DELETE FROM `{destinationTable}`;", null, false);

            long totalRows = 0;
            // A null or unparsable count leaves totalRows at 0, which ends the copy as successful.
            object countResult = source.GetVar($"SELECT COUNT(*) FROM `{destinationTable}`;");
            if (countResult != null)
                long.TryParse(countResult.ToString(), out totalRows);
            if (totalRows == 0)
                return true;

            HashSet<string> generatedColumns = GetGeneratedColumnNames(table);
            string orderBy = BuildPrimaryKeyOrderBy(source, table);
            bool binary = HasBinaryColumns(source, destinationTable);
            int effectiveStep = binary ? BlobInsertStep : step;
            // bigBatch is the number of rows read per source query: with step 2500 it is 20000,
            // which InsertBatches splits into 8 INSERTs of 2500; binary tables read 200 rows, also
            // 8 INSERTs of 25.
            int bigBatch = binary ? 200 : 8 * step;

            // sqlite is null for other providers, so the sync-mode save and restore are skipped
            // for them.
            SQLiteConnector sqlite = this as SQLiteConnector;
            SynchronizationModes? previousSyncMode = null;
            bool previousDisableTriggers = DisableTriggers;
            bool success = true;
            try
            {
                // Per-batch syncing is switched off for the copy and restored afterwards.
                if (sqlite != null)
                {
                    previousSyncMode = sqlite.TemporarySyncMode;
                    sqlite.TemporarySyncMode = SynchronizationModes.Off;
                }
                DisableTriggers = true;

                // With a primary key, each page selects rows whose key sorts after the last row of
                // the previous page, under the same ORDER BY built above.
                List<string> keyColumns = source.GetPrimaryKeyColumns(table);
                if (keyColumns != null && keyColumns.Count > 0)
                {
                    // A null cursor marks the first page, which is read without a WHERE clause.
                    object[] cursor = null;
                    while (true)
                    {
                        List<DbParameter> parameters = new List<DbParameter>();
                        string where = cursor == null
                            ? string.Empty
                            : " WHERE " + BuildKeysetWhere(source, keyColumns, cursor, parameters);
                        string sql = $"SELECT * FROM `{table}`{where}{orderBy} LIMIT {bigBatch}";

                        using (DataTable batch = source.GetTable(sql, parameters))
                        {
                            // A read failure stops the loop and marks the copy failed; rows
                            // already inserted stay in the destination.
                            if (source.LastError != null)
                            {
                                Logging.Instance.Error(source.LastError, $"CopyTableFromSource: read failed for {destinationTable} (keyset)");
                                success = false;
                                break;
                            }
                            if (batch == null || batch.Rows.Count == 0)
                                break;

                            // The &= keeps any earlier failure; later pages are still read and
                            // inserted after an insert failure.
                            success &= InsertBatches(destinationTable, batch, effectiveStep, generatedColumns);

                            DataRow lastRow = batch.Rows[batch.Rows.Count - 1];
                            // Cursor values follow keyColumns order, which is the order
                            // BuildKeysetWhere indexes them in.
                            cursor = keyColumns.Select(c => lastRow[c]).ToArray();

                            // A page shorter than bigBatch means the source is exhausted, saving
                            // one empty query.
                            if (batch.Rows.Count < bigBatch)
                                break;
                        }
                    }
                }
                else
                {
                    // Without a primary key, pages are read by OFFSET up to the earlier count;
                    // orderBy is empty in this branch, so rows come in whatever order the source
                    // returns.
                    for (long offset = 0; offset < totalRows; offset += bigBatch)
                    {
                        string sql = $"SELECT * FROM `{destinationTable}`{orderBy} LIMIT {bigBatch} OFFSET {offset}";
                        using (DataTable batch = source.GetTable(sql))
                        {
                            if (source.LastError != null)
                            {
                                Logging.Instance.Error(source.LastError, $"CopyTableFromSource: read failed for {destinationTable} at offset {offset}");
                                success = false;
                                break;
                            }
                            if (batch == null || batch.Rows.Count == 0)
                                break;

                            success &= InsertBatches(destinationTable, batch, effectiveStep, generatedColumns);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when an exception escapes, returning the trigger flag and SQLite sync
                // mode to their earlier values; previousSyncMode may be null.
                DisableTriggers = previousDisableTriggers;
                if (sqlite != null)
                    sqlite.TemporarySyncMode = previousSyncMode;
            }

            return success;
        }

        /// <summary>
        /// Splits a source table into batches and inserts them across parallel workers, then
        /// reports whether every batch succeeded.
        /// </summary>
        /// <remarks>
        /// <para>SQLite is forced to a single worker because it has no real multi-writer concurrency.</para>
        /// <para>The batches are independent transactions, so a failed batch leaves the destination table
        /// partially written; returning false lets callers treat the copy as failed.</para>
        /// </remarks>
        private bool InsertBatches(Tables destinationTable, DataTable source, int step, HashSet<string> generatedCols)
        {
            if (source == null || source.Rows.Count == 0)
                return true;

            // count is rows over step rounded up, e.g. 5001 rows with step 2500 gives 3 batches:
            // rows 0-2499, 2500-4999 and 5000.
            int count = (int)Math.Ceiling((decimal)source.Rows.Count / step);
            // Up to 8 batches run at once for other providers; each worker writes only its own
            // results slot, so the array needs no lock.
            int workers = this is SQLiteConnector ? 1 : 8;
            bool[] results = new bool[count];

            Parallel.For(0, count, new ParallelOptions() { MaxDegreeOfParallelism = workers }, index =>
            {
                try
                {
                    List<DbParameter> parameters = new List<DbParameter>();

                    int skiping = index * step;
                    // limit is exclusive and capped at the row count, so the last batch may be
                    // shorter than step.
                    int limit = Math.Min((index + 1) * step, source.Rows.Count);

                    string query = BulkInsert(source, parameters, destinationTable, generatedCols, skiping, limit);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        // Each batch runs with foreign keys off and a timeout argument of 3200.
                        results[index] = UpdateTable(query, parameters, false, 3200);
                    }
                    else
                    {
                        // An empty statement counts as a successful batch.
                        results[index] = true;
                    }
                }
                catch (Exception ex)
                {
                    // LastError is shared by all workers; the lock serializes writes, and the last
                    // failing batch to write it is what remains.
                    lock (_copyErrorLock)
                    {
                        LastError = ex;
                    }
                    Logging.Instance.Error($"Error in batch {index} of {destinationTable}: {ex.Message}");
                    results[index] = false;
                }
            });

            // Succeeds only if every batch reported true.
            return results.All(r => r);
        }

        private static bool HasBinaryColumns(DataTable table)
        {
            // Columns typed object count as binary too, since BulkInsert may bind byte arrays from
            // them.
            return table != null && table.Columns.Cast<DataColumn>().Any(c => c.DataType == typeof(byte[]) || c.DataType == typeof(object));
        }

        private static bool HasBinaryColumns(SQLAbsConnector source, Tables table)
        {
            // LIMIT 0 returns the column schema without reading any rows.
            using (DataTable schema = source.GetTable($"SELECT * FROM `{table}` LIMIT 0"))
                return HasBinaryColumns(schema);
        }

        private static string BuildKeysetWhere(SQLAbsConnector source, List<string> pkCols, object[] cursor, List<DbParameter> parameters)
        {
            // OR-expanded keyset predicate: (k1>a) OR (k1=a AND k2>b) OR (k1=a AND k2=b AND k3>c) ...
            List<string> clauses = new List<string>();

            for (int i = 0; i < pkCols.Count; i++)
            {
                List<string> parts = new List<string>();

                for (int j = 0; j < i; j++)
                {
                    string prevParameter = $"@ks_{j}_{i}";
                    parts.Add($"`{pkCols[j]}` = {prevParameter}");
                    parameters.Add(source.GetDbParameter(prevParameter, cursor[j] ?? DBNull.Value));
                }

                string parameter = $"@ks_{i}_{i}";
                parts.Add($"`{pkCols[i]}` > {parameter}");
                parameters.Add(source.GetDbParameter(parameter, cursor[i] ?? DBNull.Value));

                clauses.Add("(" + string.Join(" AND ", parts) + ")");
            }

            return "(" + string.Join(" OR ", clauses) + ")";
        }

        /// <summary>
        /// An empty string when there is no primary key, which CopyTableFromSource appends
        /// unchanged.
        /// </summary>
        private static string BuildPrimaryKeyOrderBy(SQLAbsConnector source, string tableName)
        {
            List<string> pk = source.GetPrimaryKeyColumns(tableName);
            if (pk == null || pk.Count == 0)
                return string.Empty;

            return " ORDER BY " + string.Join(", ", pk.Select(c => $"`{c}`"));
        }

        /// <summary>
        /// Retrieves the primary key columns of a table in key order.
        /// </summary>
        internal List<string> GetPrimaryKeyColumns(string tableName)
        {
            // Never null: errors or an unknown table give an empty list, or the names collected
            // before the error.
            List<string> result = new List<string>();

            try
            {
                if (this is Connectors.MySqlConnector)
                {
                    string sql = @"SELECT COLUMN_NAME
                                   FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE
                                   WHERE TABLE_SCHEMA = DATABASE()
                                     AND TABLE_NAME = @tableName
                                     AND CONSTRAINT_NAME = 'PRIMARY'
                                   ORDER BY ORDINAL_POSITION";
                    // The table name is bound as a parameter; DATABASE() limits the lookup to the
                    // current schema.
                    List<DbParameter> parameters = new List<DbParameter> { GetDbParameter("@tableName", (object)tableName ?? DBNull.Value) };

                    using (DataTable info = GetTable(sql, parameters))
                    {
                        if (info != null)
                        {
                            foreach (DataRow row in info.Rows)
                                result.Add(row[0].ToString());
                        }
                    }
                }
                else // SQLite
                {
                    using (DataTable info = GetTable($"PRAGMA table_info('{tableName?.Replace("'", "''")}');"))
                    {
                        if (info != null)
                        {
                            // table_info reports pk 0 for non-key columns and the 1-based key
                            // position otherwise, so filtering and sorting on it gives composite
                            // keys in declared order.
                            foreach (DataRow row in info.Rows.Cast<DataRow>()
                                .Where(r => r["pk"] != DBNull.Value && Convert.ToInt32(r["pk"]) > 0)
                                .OrderBy(r => Convert.ToInt32(r["pk"])))
                            {
                                result.Add(row["name"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
                Logging.Instance.Error(ex, $"GetPrimaryKeyColumns failed for table: {tableName}");
            }

            return result;
        }

        /// <summary>
        /// Builds one INSERT for rows startLimit up to endtLimit (exclusive), adding its parameters
        /// to the caller's collection; an empty source gives an empty string.
        /// </summary>
        private string BulkInsert(DataTable source, ICollection<DbParameter> parameters, Tables table, HashSet<string> excludedColumns, int startLimit, int endtLimit)
        {
            if (source.Rows.Count == 0)
                return string.Empty;

            try
            {
                StringBuilder query = new StringBuilder();
                // A single parameter stands for every NULL value in the statement.
                parameters.Add(GetDbParameter("@nullValue", DBNull.Value));

                // Filter source columns to the writable (non-expression, non-generated) ones;
                // the column list and every row use the same projection in the same order,
                // so generated columns can never shift the bound values into the wrong columns.
                List<DataColumn> filteredCols = source.Columns.Cast<DataColumn>()
                    .Where(c => string.IsNullOrEmpty(c.Expression) && !excludedColumns.Contains(c.ColumnName))
                    .ToList();

                query.AppendFormat("INSERT INTO `{0}` (", table);
                query.Append(string.Join(", ", filteredCols.Select(c => $"`{c.ColumnName}`")));
                query.Append(") VALUES ");

                // index runs across all rows of the statement, not per row, so parameter suffixes
                // never repeat.
                int index = 0;
                for (int i = startLimit; i < source.Rows.Count && i < endtLimit; i++)
                {
                    DataRow sourceRow = source.Rows[i];
                    query.Append(" (");

                    for (int c = 0; c < filteredCols.Count; c++)
                    {
                        if (c > 0)
                            query.Append(",");

                        DataColumn sourceColumn = filteredCols[c];
                        string colName = sourceColumn.ColumnName;
                        object value = sourceRow[colName];

                        // Null and DBNull map to @nullValue and skip the index increment below.
                        if (value == null || value == DBNull.Value)
                        {
                            query.Append("@nullValue");
                            continue;
                        }

                        if (sourceColumn.DataType == typeof(string))
                        {
                            // Parameter names are column name, an underscore and a running counter,
                            // unique within the statement, e.g. @Name_0, @Name_7.
                            query.AppendFormat(" @{0}_{1}", colName, index);
                            parameters.Add(GetDbParameter($"@{colName}_{index}", (string)value));
                        }
                        else if (sourceColumn.DataType == typeof(DateTime))
                        {
                            string key = $"@{colName}_{index}";
                            query.AppendFormat(" {0}", key);
                            parameters.Add(GetDbParameter(key, (DateTime)value));
                        }
                        else if (sourceColumn.DataType == typeof(int))
                            query.AppendFormat(" {0}", sourceRow.Field<int?>(colName).GetValueOrDefault());
                        else if (sourceColumn.DataType == typeof(long))
                            query.AppendFormat(" {0}", sourceRow.Field<long?>(colName).GetValueOrDefault());
                        else if (sourceColumn.DataType == typeof(byte[]) || sourceColumn.DataType == typeof(object))
                        {
                            // byte[] values use the byte[] overload of GetDbParameter; other
                            // values in object-typed columns use the object overload.
                            query.AppendFormat("@{0}_{1}", colName, index);
                            parameters.Add(value is byte[]
                                ? GetDbParameter($"@{colName}_{index}", (byte[])value)
                                : GetDbParameter($"@{colName}_{index}", value));
                        }
                        else
                            query.AppendFormat(CultureInfo.InvariantCulture, "{0}", value);

                        // Only non-null values reach here, literals included.
                        index++;
                    }

                    query.Append("),");
                }

                // Every row ends in "),", so trimming the last comma yields e.g. INSERT INTO `t`
                // (`A`) VALUES  ( 1), ( 2).
                return query.ToString().Trim().TrimEnd(',');
            }
            catch (Exception ex)
            {
                // Records and logs the error before rethrowing, so InsertBatches' own catch also
                // sees it.
                LastError = ex;
                Logging.Instance.Error(ex);
                // The exception is passed on so the caller counts the batch as failed.
                throw;
            }
        }

        /// <summary>
        /// Returns the given column of the first row, or null when there are no rows, the index is
        /// out of range, or the value is DBNull.
        /// </summary>
        public object GetVar(string query, int column = 0, IList<DbParameter> dbParameters = null)
        {
            LastError = null;
            using (DataTable result = GetTable(query, dbParameters))
            {
                if (result.Rows.Count > 0 && result.Rows[0].ItemArray.Length > column)
                {
                    object returnValue = result.Rows[0].ItemArray[column];
                    return returnValue == DBNull.Value || returnValue == null ? null : returnValue;
                }

                return null;
            }
        }

        public static List<string> GetNoBackupTableNames()
        {
            // Lists, by enum name, the Tables members whose GetDescription text contains NoBackup.
            return Enum.GetValues(typeof(Tables))
                .Cast<Tables>()
                .Where(enm => enm.GetDescription().Contains("NoBackup", true))
                .Select(enm => enm.ToString())
                .ToList();
        }

        /// <summary>
        /// isDuplicate is ignored here and the backup is always taken; overrides may decide
        /// otherwise.
        /// </summary>
        public virtual BackupOutcome BackupDatabaseIfChanged(string backUpDbFile, Func<string, bool> isDuplicate)
        {
            // Default: unconditional backup
            BackupDatabase(backUpDbFile);
            // Created receives null in this base version.
            return BackupOutcome.Created(null);
        }
    }
}
