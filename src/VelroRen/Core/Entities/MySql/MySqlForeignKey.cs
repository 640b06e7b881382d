/*
 * Defines a MySQL foreign key from enum names and renders it as a named CONSTRAINT clause inside a
 * CREATE TABLE body.
 */
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Types;
using System.Collections.Generic;

namespace VelroRen.Core.Entities.MySql;

public class MySqlForeignKey : DbForeignKey {
    public MySqlForeignKey(ForeignKeys name, List<string> keys, List<string> references, Tables tableName) :
        base(name.ToString(), keys, references, tableName.ToString()) { }

    public MySqlForeignKey(ForeignKeys name, Column key, Column reference, Tables tableName) : base(name.ToString(), key.ToString(), reference.ToString(), tableName.ToString()) { }

    /// <summary>
    /// Returns empty unless the name and table are set and keys and references are non-empty lists
    /// of the same length. In action names underscores become spaces, so NO_ACTION becomes NO
    /// ACTION. ON UPDATE is left out for NO_ACTION. The trailing ", " separates this clause from
    /// the next one, and MySqlTable trims the last one.
    /// </summary>
    public override string GetCreationQuery() {
        if (!string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(TableName) && Keys is { Count: > 0 } && References is { Count: > 0 } && Keys.Count == References.Count) {
            var baseKeyString = $"CONSTRAINT `{Name}` FOREIGN KEY ({PrintKeys()}) REFERENCES `{TableName}` ({PrintReferences()}) ";
            baseKeyString += $" ON DELETE {OnDelete.ToString().Replace('_', ' ')} ";

            if (OnUpdate != DeleteUpdateAction.NO_ACTION)
                baseKeyString += $" ON UPDATE {OnUpdate.ToString().Replace('_', ' ')} ";

            return baseKeyString + ", ";
        }
        return string.Empty;
    }
}
