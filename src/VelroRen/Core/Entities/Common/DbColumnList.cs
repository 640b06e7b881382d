using System;
using System.Collections.Generic;

namespace VelroRen.Core.Entities.Common;

/// <summary>
/// The columns of a table in their creation order; a column is also found by its name.
/// </summary>
public class DbColumnList : List<DbColumn>
{
    /// <summary>
    /// The column whose name is the given enum value's text, ignoring case; null when none is.
    /// </summary>
    public DbColumn this[Enum columnName] =>
        Find(column => string.Equals(column.ColumnName, columnName.ToString(), StringComparison.OrdinalIgnoreCase));
}
