/*
 * The base definition of a foreign-key constraint: a constraint name, the local key columns, the
 * referenced columns and table, and the ON DELETE and ON UPDATE actions. Dialect subclasses turn
 * it into SQL. Both protected constructors first chain to the private one, so Keys and References
 * always start as empty lists.
 */
using VelroRen.Core.Types;
using System.Collections.Generic;

namespace VelroRen.Core.Entities.Common;

public abstract class DbForeignKey {
    private DbForeignKey() {
        Keys = new List<string>();
        References = new List<string>();
    }

    /// <summary>
    /// A null argument keeps its default. A non-null list is stored by reference, so later changes
    /// to the caller's list show up here.
    /// </summary>
    protected DbForeignKey(string name, List<string> keys, List<string> references, string tableName) : this() {
        if (name != null) {
            Name = name;
        }

        if (keys != null) {
            Keys = keys;
        }

        if (references != null) {
            References = references;
        }

        if (tableName != null) {
            TableName = tableName;
        }

    }

    /// <summary>
    /// Joins the names with ", " and does not quote them; for example, keys a and b print as "a,
    /// b".
    /// </summary>
    public string PrintKeys() {
        return string.Join(", ", Keys);
    }

    public string PrintReferences() {
        return string.Join(", ", References);
    }

    /// <summary>
    /// Single-column form: a non-null key and a non-null reference are each added as one list
    /// element.
    /// </summary>
    protected DbForeignKey(string name, string key, string reference, string tableName) : this() {
        if (name != null) {
            Name = name;
        }

        if (key != null) {
            Keys.Add(key);
        }

        if (reference != null) {
            References.Add(reference);
        }

        if (tableName != null) {
            TableName = tableName;
        }
    }

    public abstract string GetCreationQuery();

    public string Name { get; set; }
    public List<string> Keys { get; set; }
    public List<string> References { get; set; }
    public string TableName { get; set; }
    public DeleteUpdateAction OnDelete { get; set; }
    public DeleteUpdateAction OnUpdate { get; set; }
}
