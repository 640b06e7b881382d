/*
 * Builds the SQLite DDL for one table. It writes CREATE TABLE IF NOT EXISTS with bracket-quoted
 * column definitions, primary-key, UNIQUE and foreign-key clauses, then one CREATE INDEX statement
 * per index. With an empty column list, the CREATE TABLE header and the closing ");" are both left
 * out.
 */
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelroRen.Core.Entities.SQLite;

public class SQLiteTable : DbTable {
    public override string GetCreationQuery() {
        string retval = string.Empty;
        // The All and None members, or a missing column list, produce no SQL at all.
        if (Name.Equals(Core.Types.Tables.All) || Name.Equals(Core.Types.Tables.None) || DbColumns == null) {
            return retval;
        }

        var colStatement = new StringBuilder();
        if (DbColumns.Count > 0) {
            colStatement.AppendLine($"CREATE TABLE IF NOT EXISTS {Name} (");
        }

        var primaryKeys = new List<string>();

        // Collects the key columns so the next loop can choose between an inline key and a
        // composite one.
        foreach (var item in DbColumns) {
            if (item.IsPrimaryKey) {
                primaryKeys.Add($"[{item.ColumnName}]");
            }
        }

        foreach (var item in DbColumns) {
            if (!string.IsNullOrWhiteSpace(item.ColumnName)) {
                colStatement.Append($"[{item.ColumnName}] {SQLiteDataConstants.GetCorespondentType(item.ColDataType)} ");
                if (!string.IsNullOrWhiteSpace(item.VirtualColumn)) {
                    colStatement.AppendLine(item.VirtualColumn);
                }

                // With exactly one key column, PRIMARY KEY goes inline, followed by AUTOINCREMENT
                // when that flag is set.
                if (item.IsPrimaryKey && primaryKeys.Count < 2) {
                    colStatement.Append("PRIMARY KEY ");

                    if (item.AutoIncrement) {
                        colStatement.Append("AUTOINCREMENT ");
                    }
                }

                // A column with a default ends with "DEFAULT x, " and skips the nocase collation,
                // NOT NULL and line break below.
                if (!string.IsNullOrWhiteSpace(item.DefaultValue)) {
                    colStatement.Append($"DEFAULT {item.DefaultValue}, ");
                }
                else {
                    if (item.Nocase) {
                        colStatement.Append("collate nocase ");
                    }

                    if (item.NotNull) {
                        if (string.IsNullOrWhiteSpace(item.DefaultValue)) {
                            colStatement.Append("NOT NULL ");
                        }
                    }
                    colStatement.Append(", ");
                    colStatement.AppendLine();
                }
            }
        }

        // Two or more key columns give one table-level composite PRIMARY KEY clause instead.
        if (primaryKeys.Count > 1) {
            colStatement.Append(" PRIMARY KEY (" + string.Join(",", primaryKeys) + "),");
        }

        // Unique columns become table-level UNIQUE clauses; key columns are skipped because their
        // primary key constraint already applies.
        var uniqueColumns = DbColumns.Where(col => col.Unique).ToArray();
        if (uniqueColumns.Any()) {
            // will look for PK constraint so to avoid two constraint we avoid working on the PK
            foreach (var uniqueColumn in uniqueColumns) {
                if (!uniqueColumn.IsPrimaryKey) {
                    colStatement.Append($" UNIQUE ([{uniqueColumn.ColumnName}]),");
                }
            }
        }

        if (ForeignKeys is { Count: > 0 }) {
            foreach (var item in ForeignKeys) {
                colStatement.Append(item.GetCreationQuery());
                colStatement.AppendLine();
            }
        }

        // Every clause ends with a comma, so trailing whitespace and commas are removed before
        // ");" closes the table.
        retval = colStatement.ToString().TrimEnd().TrimEnd(',');

        if (DbColumns.Count > 0) {
            retval += ");";
        }

        // Indexes are separate statements after the table, so a fresh builder collects them.
        colStatement = new StringBuilder();
        if (Indexes is { Count: > 0 }) {
            colStatement.AppendLine();
            foreach (var item in Indexes) {
                colStatement.Append(item.GetCreationQuery());
                colStatement.AppendLine();
            }
        }

        retval += colStatement + Environment.NewLine;
        return retval;
    }
}
