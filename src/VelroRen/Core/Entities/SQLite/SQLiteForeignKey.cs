/*
 * Defines an SQLite foreign key from enum names and renders it as an unnamed FOREIGN KEY clause
 * inside a CREATE TABLE body.
 */
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Types;
using System.Collections.Generic;

namespace VelroRen.Core.Entities.SQLite;

public class SQLiteForeignKey : DbForeignKey {
    public SQLiteForeignKey(ForeignKeys name, List<string> keys, List<string> references, Tables tableName) :
        base(name.ToString(), keys, references, tableName.ToString()) { }

    public SQLiteForeignKey(ForeignKeys name, Column key, Column reference, Tables tableName) : base(name.ToString(), key.ToString(), reference.ToString(), tableName.ToString()) { }

    /// <summary>
    /// Returns empty unless the table is set and keys and references are non-empty lists of the
    /// same length; Name is not checked. Underscores in action names become spaces. The trailing ",
    /// " separator is written only together with an ON UPDATE clause.
    /// </summary>
    public override string GetCreationQuery() {
        if (!string.IsNullOrWhiteSpace(TableName) && Keys is { Count: > 0 } && References is { Count: > 0 } && Keys.Count == References.Count) {
            var baseKeyString = $"FOREIGN KEY ({PrintKeys()}) REFERENCES `{TableName}`({PrintReferences()}) ";
            baseKeyString += $" ON DELETE {OnDelete.ToString().Replace('_', ' ')} ";

            if (OnUpdate != DeleteUpdateAction.NO_ACTION)
                baseKeyString += $" ON UPDATE {OnUpdate.ToString().Replace('_', ' ')}, ";

            return baseKeyString;
        }
        return string.Empty;
    }
}
