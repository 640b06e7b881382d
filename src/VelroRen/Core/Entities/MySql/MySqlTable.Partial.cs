/*
 * Builds the MySQL DDL script for one table from its DbColumn list, indexes and foreign keys, then
 * adds change-log triggers for certain tables. If there are no columns but there are indexes, it
 * writes only one ALTER TABLE … ADD statement per index. Otherwise it writes CREATE TABLE IF NOT
 * EXISTS with the column definitions, the primary, unique and full-text keys, and the index and
 * foreign-key clauses. It then trims the dangling comma and appends the utf8mb4 charset.
 */
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelroRen.Core.Entities.MySql;

public class MySqlTable : DbTable {
    public override string GetCreationQuery() {
        var retval = string.Empty;
        // The All and None members, or a missing column list, produce no SQL at all.
        if (Name.Equals(Core.Types.Tables.All) || Name.Equals(Core.Types.Tables.None) || DbColumns == null) {
            return retval;
        }

        if (DbColumns.Count <= 0) {
            if (Indexes is { Count: > 0 }) {
                var colStatement = new StringBuilder();
                foreach (var item in Indexes) {
                    // Each index clause ends with ", ", so trailing spaces and commas are trimmed
                    // before the semicolon; the result looks like ALTER TABLE `t` ADD KEY `t_A`
                    // (`A`);
                    colStatement.Append(@$"ALTER TABLE `{Name}` ADD " + item.GetCreationQuery().TrimEnd().TrimEnd(','));
                    colStatement.Append(";");
                    colStatement.AppendLine();
                }
                return colStatement.ToString();
            }
            return retval;
        }

        var colStatement1 = new StringBuilder();
        colStatement1.AppendLine($"CREATE TABLE IF NOT EXISTS {Name} (");
        var primaryKeys = new List<string>();
        var fullTextKeys = new List<string>();

        // This first pass collects the key and full-text column names so the second pass can tell
        // a single key from a composite one. LongVarChar keys get a 256-character prefix, so Name
        // becomes " Name(256) ".
        foreach (var item in DbColumns) {
            if (item.IsPrimaryKey) {
                var pkColumnName = item.ColumnName;
                if (item.ColDataType == ColumnType.LongVarChar) {
                    pkColumnName += "(256) ";
                }
                primaryKeys.Add($" {pkColumnName} ");
            }
            if (item.FullText) {
                fullTextKeys.Add(item.ColumnName ?? "");
            }
        }

        var uniqueKeys = string.Empty;
        foreach (var item in DbColumns) {
            if (!string.IsNullOrWhiteSpace(item.ColumnName)) {
                colStatement1.Append($"{item.ColumnName} {MySqlDataConstans.GetCorespondentType(item.ColDataType)} ");
                if (!string.IsNullOrWhiteSpace(item.VirtualColumn)) {
                    colStatement1.AppendLine(item.VirtualColumn);
                }

                // With exactly one key column, its PRIMARY KEY clause goes into the unique-keys
                // text. primaryKeys[0] is always present here because this column was collected in
                // the first pass.
                if (item.IsPrimaryKey && primaryKeys.Count < 2) {
                    uniqueKeys += $"PRIMARY KEY({primaryKeys[0]}),";
                    if (item.AutoIncrement) {
                        colStatement1.Append("AUTO_INCREMENT ");
                    }
                }
                //PRIMARY KEY(id) is already generating UNIQUE so we add it directly
                if (item.Unique && !item.IsPrimaryKey) {
                    // Unique columns that are not keys get their own named UNIQUE KEY. LongVarChar
                    // columns are indexed on a 256-character prefix, for example "UNIQUE KEY Code
                    // (Code(256)), ".
                    uniqueKeys += "UNIQUE KEY " + item.ColumnName + " ";
                    if (item.ColDataType == ColumnType.LongVarChar) {
                        uniqueKeys += " (" + item.ColumnName + "(256)), ";
                    }
                    else {
                        uniqueKeys += " (" + item.ColumnName + "), ";
                    }
                }
                // A column with a default ends with "DEFAULT x, " and skips the NOT NULL,
                // separator, inline full-text and line-break steps below.
                if (!string.IsNullOrWhiteSpace(item.DefaultValue)) {
                    colStatement1.Append($"DEFAULT {item.DefaultValue}, ");
                }
                else {
                    if (item.NotNull) {
                        if (string.IsNullOrWhiteSpace(item.DefaultValue)) {
                            colStatement1.Append("NOT NULL ");
                        }
                    }

                    colStatement1.Append(", ");

                    // Each full-text column also gets its own inline FULLTEXT index named full_
                    // followed by the column name.
                    if (item.FullText) {
                        var columnName = "full_" + item.ColumnName;
                        colStatement1.Append($" FULLTEXT {columnName} ({item.ColumnName}), ");
                    }
                    colStatement1.AppendLine();
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(uniqueKeys)) {
            colStatement1.Append(uniqueKeys);
            colStatement1.AppendLine();
        }
        // Two or more key columns replace the inline form with one composite PRIMARY KEY clause.
        if (primaryKeys.Count > 1) {
            colStatement1.Append(" PRIMARY KEY (" + string.Join(",", primaryKeys) + "),");
            colStatement1.AppendLine();
        }

        // With two or more full-text columns a combined index is added as well; for example, Title
        // and Body give FULLTEXT KEY full_Title_Body (Title,Body).
        if (fullTextKeys.Count > 1) {
            var name = "full_" + string.Join("_", fullTextKeys);
            colStatement1.Append($" FULLTEXT KEY {name} ({string.Join(",", fullTextKeys)}),");
            colStatement1.AppendLine();
        }

        if (Indexes is { Count: > 0 }) {
            colStatement1.AppendLine();
            foreach (var item in Indexes) {
                colStatement1.Append(item.GetCreationQuery());
                colStatement1.AppendLine();
            }
        }

        if (ForeignKeys is { Count: > 0 }) {
            foreach (var item in ForeignKeys) {
                colStatement1.Append(item.GetCreationQuery());
                colStatement1.AppendLine();
            }
        }

        var charset = " DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci";

        // Every clause ends with a comma, so trailing whitespace and commas are removed before the
        // closing parenthesis.
        retval = colStatement1.ToString().TrimEnd().TrimEnd(',') + ")" + charset + ";";

        // One trigger per state: insert, update and delete. Each call returns empty for tables
        // that are not logged.
        retval += GetTriggerStatment(Name, EntityState.Added);
        retval += GetTriggerStatment(Name, EntityState.Updated);
        retval += GetTriggerStatment(Name, EntityState.Deleted);
        retval += Environment.NewLine;
        return retval;
    }
    /// <summary>
    /// Only directory, directorydata, filedata, materialdata and options get triggers; every other
    /// table returns empty. The trigger name is the table, then the state, then Log, for example
    /// filedataAddedLog. It is dropped first so that re-running the script replaces it.
    /// </summary>
    public static string GetTriggerStatment(Enum table, EntityState state) {
        if (new Enum[] { Core.Types.Tables.directory, Core.Types.Tables.directorydata, Core.Types.Tables.filedata, Core.Types.Tables.materialdata, Core.Types.Tables.options }.Contains(table)) {
            var sb = new StringBuilder();
            sb.AppendLine().AppendLine($"DROP TRIGGER IF EXISTS {table}{state}Log; ").AppendLine().Append($"CREATE TRIGGER {table}{state}Log ");
            string timeStampVariable;
            // Inserts and updates log NEW.Id after the change; deletes log OLD.Id before the row
            // is removed. Any other state throws.
            switch (state) {
                case EntityState.Added:
                    sb.Append($"AFTER INSERT ON {table} ");
                    timeStampVariable = "NEW.Id";
                    break;
                case EntityState.Deleted:
                    sb.Append($"BEFORE DELETE ON {table} ");
                    timeStampVariable = "OLD.Id";
                    break;
                case EntityState.Updated:
                    sb.Append($"AFTER UPDATE ON {table} ");
                    timeStampVariable = "NEW.Id";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            sb.AppendLine("FOR EACH ROW ");
            sb.AppendLine("BEGIN ");
            // If the session variable @disable_trigger is set to any non-null value, logging is
            // skipped; @client_id supplies the client column.
            sb.AppendLine("IF @disable_trigger IS NULL ");
            sb.AppendLine("THEN ");
            sb.AppendLine($"INSERT INTO {Core.Types.Tables.changelog}({Core.Types.Column.ObjectName}, {Core.Types.Column.ObjectId}, {Core.Types.Column.State}, {Core.Types.Column.ClientId}, {Core.Types.Column.Timestamp}) ");
            // The state is stored as its byte value. If the insert hits an existing unique key in
            // the changelog, only the timestamp is refreshed.
            sb.AppendLine($"VALUES('{table}', {timeStampVariable}, {(byte)state} , @client_id, UNIX_TIMESTAMP()) ");
            sb.AppendLine($"ON DUPLICATE KEY UPDATE {Core.Types.Column.Timestamp} = UNIX_TIMESTAMP(); ");
            sb.AppendLine("END IF;");
            sb.AppendLine("END;");
            sb.AppendLine();
            return sb.ToString();
        }

        return string.Empty;
    }
}
