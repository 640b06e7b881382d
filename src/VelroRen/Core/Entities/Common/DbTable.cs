/*
 * The base definition of a table: its enum name, its column list, its foreign keys and its
 * indexes. GetCreationQuery is left to the dialect subclasses. ForeignKeys and Indexes start as
 * empty lists, and the constructors replace them only with non-empty lists, so callers can loop
 * over them without a null check.
 */
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;

namespace VelroRen.Core.Entities.Common;

public abstract class DbTable {
    protected DbTable() { }

    protected DbTable(Tables tableType, List<DbForeignKey> foreignKeys, List<DbIndex> indexes = null) {
        Name = tableType;
        if (foreignKeys is { Count: > 0 }) {
            ForeignKeys = foreignKeys;
        }
        if (indexes is { Count: > 0 }) {
            Indexes = indexes;
        }
    }

    /// <summary>
    /// Same as the other constructor with the list parameters swapped, so either list can be
    /// omitted.
    /// </summary>
    protected DbTable(Tables tableType, List<DbIndex> indexes, List<DbForeignKey> foreignKeys = null) {
        Name = tableType;

        if (indexes is { Count: > 0 }) {
            Indexes = indexes;
        }

        if (foreignKeys is { Count: > 0 }) {
            ForeignKeys = foreignKeys;
        }
    }

    public abstract string GetCreationQuery();

    /// <summary>
    /// Starts out null; the builders return an empty string until it is set.
    /// </summary>
    public DbColumnList DbColumns { get; set; }
    public Enum Name { get; set; }
    public List<DbForeignKey> ForeignKeys { get; set; } = new List<DbForeignKey>();
    public List<DbIndex> Indexes { get; set; } = new List<DbIndex>();
}
