/*
 * Copies chosen tables from one connector into another, and finds the enum values tied to a parent
 * table. CopyNodeTable walks every Tables value in declaration order and copies each selected one
 * through CopyTableFromSource. It logs each failure and the final outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Types;
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;

namespace VelroRen.Core.Helpers;

public static class DbServiceExtensions
{
    public static bool CopyNodeTable(this SQLAbsConnector target, SQLAbsConnector source, Tables tables)
    {
        if (source == null || target == null)
            return false;

        // Choosing file pulls in filedata as well; e.g. tables = file (0x10) becomes file|filedata
        // (0x18).
        if ((tables & Tables.file) == Tables.file)
            if ((tables & Tables.filedata) != Tables.filedata)
                tables |= Tables.filedata;

        if (tables == Tables.None)
            return false;

        bool result = true;

        // A failed table is logged and the loop goes on, so the other tables are still copied, but
        // one failure makes the result false.
        foreach (Tables a in Enum.GetValues(typeof(Tables)))
        {
            if (a == Tables.None || a == Tables.All)
                continue;

            if ((tables & a) != a)
                continue;

            bool r = target.CopyTableFromSource(a, source, 2500);

            if (!r)
            {
                result = false;
                Logging.Instance.Error($"CopyNodeTable: failed to copy table {a}");
            }
        }

        // Only an SQLite target is optimized after the copy.
        if (target is SQLiteConnector)
            target.OptimizeDatabase(true);

        Logging.Instance.Info($"{Logging.GetCurrentMethod()} {tables} success={result}");

        return result;
    }

    /// <summary>
    /// Returns each C value whose GetDefaultValue&lt;T&gt;() result, split into flags by
    /// GetFlags&lt;T&gt;(), contains parentTable.
    /// </summary>
    public static List<C> GetParentTables<C, T>(T parentTable)
        where C : Enum
        where T : Enum
    {
        List<C> result = new List<C>();

        foreach (C a in Enum.GetValues(typeof(C)))
        {
            var ff = a.GetDefaultValue<T>().GetFlags<T>().Contains(parentTable);

            if (ff)
                result.Add(a);
        }
        return result;
    }
}
