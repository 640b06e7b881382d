/*
 * The base definition of an index, built from enum values. Its name joins the table name, an
 * underscore and the column names with nothing between the columns; for example, table T with
 * columns A and B gives T_AB.
 */
using System;
using System.Linq;

namespace VelroRen.Core.Entities.Common;

public abstract class DbIndex {
    protected DbIndex(Enum tableName, Enum[] columns, bool isUnique = false, string options = "") {
        TableName = tableName.ToString();
        Name = $"{tableName}_{string.Join("", columns.Select(s => s.ToString()))}";
        Columns = columns;
        IsUnique = isUnique;
        Options = options;
    }

    public abstract string GetCreationQuery();

    public string TableName { get; }

    public string Name { get; }

    public Enum[] Columns { get; }
    public string Options { get; }

    protected bool IsUnique { get; }
}
