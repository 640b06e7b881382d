/*
 * Defines a MySQL index and renders it as a [UNIQUE] KEY clause. MySqlTable puts that clause
 * inside CREATE TABLE, or after ALTER TABLE … ADD when the table has no columns.
 */
using VelroRen.Core.Entities.Common;
using System;
using System.Linq;

namespace VelroRen.Core.Entities.MySql;

public sealed class MySqlIndex : DbIndex {
    public MySqlIndex(Enum tableName, Enum column, bool isUnique = false, string options = "") : base(tableName, new[] { column }, isUnique, options) { }

    public MySqlIndex(Enum tableName, Enum[] columns, bool isUnique = false) : base(tableName, columns, isUnique) { }

    public override string GetCreationQuery() {
        var retval = string.Empty;
        if (!string.IsNullOrWhiteSpace(Name)) {
            if (IsUnique) {
                retval += "UNIQUE ";
            }

            // Several columns are listed without backquotes and cannot be combined with Options,
            // which throws. A single column is backquoted, and the raw Options text is placed
            // right after it inside the parentheses.
            if (Columns.Length > 1) {
                var columnNames = Columns.Select(s => s.ToString());
                retval += "KEY `" + Name + "` ( " + string.Join(",", columnNames) + " ), ";
                if (!string.IsNullOrWhiteSpace(Options)) {
                    throw new Exception("Options with multicolumn");
                }
            }
            else {
                retval += $"KEY `{Name}` (`{Columns.First()}`{Options}), ";
            }

            return retval;
        }

        return retval;
    }
}
