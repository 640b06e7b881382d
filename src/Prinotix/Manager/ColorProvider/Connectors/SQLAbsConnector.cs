using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Prinotix.Manager.ColorProvider.Models.Enums;
using Column = ColorProvider.Models.Enums.Column;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;

namespace Prinotix.Manager.ColorProvider.Connectors;

/// <summary>
/// Base of the colour database's connectors; the single-query overloads forward to the list
/// overloads, so a connector implements only the list forms.
/// </summary>
public abstract class SQLAbsConnector
{
    public bool IsDatabaseAvalible { get; protected set; }

    /// <summary>The error of the last call, or null when it succeeded.</summary>
    public Exception LastError { get; protected set; }

    public abstract bool IsTableExist(Tables tableName);

    public abstract bool IsColumnExist(Tables tableName, Column column);

    public abstract void AddNewColumn(Tables targetTable, DbColumn newColumn, bool index = false);

    public bool UpdateTable(string query) =>
        !string.IsNullOrEmpty(query) && UpdateTable(new List<string> { query });

    public bool UpdateTable(string query, params DbParameter[] dbParameters) =>
        !string.IsNullOrEmpty(query) && UpdateTable(new List<string> { query }, dbParameters);

    /// <summary>Runs all queries as one unit; an empty list does nothing.</summary>
    public abstract bool UpdateTable(List<string> queries);

    public abstract bool UpdateTable(List<string> queries, params DbParameter[] dbParameters);

    public abstract DataTable GetTable(string query, params DbParameter[] parameters);

    public abstract long GetLastInsertedRowId();

    public abstract DbParameter GetDbParameter(string name, object value);

    /// <summary>The create statements of every table flag that is set.</summary>
    public abstract string GetCreatingQuery(Tables tables);

    /// <summary>Merges the icon fonts and icons of the default icons database into this one.</summary>
    public abstract void ImportDefaultIcons(string defaulticonsDb);

    /// <summary>An insert that replaces the row with the same key.</summary>
    protected internal abstract string GetInsertOrUpdate(Tables table, params Column[] columns);
}
