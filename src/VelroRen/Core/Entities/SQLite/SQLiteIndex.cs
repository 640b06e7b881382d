/*
 * Defines an SQLite index and renders it as a standalone CREATE [UNIQUE] INDEX IF NOT EXISTS
 * statement, placed after the table statement.
 */
using VelroRen.Core.Entities.Common;
using System;
using System.Linq;

namespace VelroRen.Core.Entities.SQLite;

public sealed class SQLiteIndex : DbIndex {
    public SQLiteIndex(Enum tableName, Enum column, bool isUnique = false) : base(tableName, new[] { column }, isUnique) { }

    public SQLiteIndex(Enum tableName, Enum[] columns, bool isUnique = false) : base(tableName, columns, isUnique) { }

    public override string GetCreationQuery() {
        if (!string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(TableName)) {
            string query = "CREATE ";
            if (IsUnique) {
                query += "UNIQUE ";
            }

            query += @" INDEX IF NOT EXISTS ";
            // Column names are not quoted; for example, table T with columns A and B gives `T_AB`
            // ON `T` (A,B);
            query += $" `{Name}` ON `{TableName}` ({string.Join(",", Columns.Select(s => s.ToString()))});";

            return query;
        }

        return string.Empty;
    }
}
