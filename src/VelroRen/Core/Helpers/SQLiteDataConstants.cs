/*
 * Maps column types to SQLite type names: BigInt to INTEGER, every VarChar size to TEXT, and Blob
 * to BLOB.
 */
using VelroRen.Core.Types;

namespace VelroRen.Core.Helpers;

public static class SQLiteDataConstants
{
    public static string Text => "TEXT";
    public static string Blob => "BLOB";
    public static string BIgInteger => "INTEGER";

    /// <summary>
    /// Unmatched types fall back to an enum name; e.g. Int, which has no alias, comes back as
    /// "Int".
    /// </summary>
    public static string GetCorespondentType(ColumnType columnType)
    {
        switch (columnType)
        {
        case ColumnType.BigInt:
            return BIgInteger;

        case ColumnType.SmallVarChar:
        case ColumnType.BigVarChar:
        case ColumnType.MedVarChar:
        case ColumnType.LongVarChar:
            return Text;

        case ColumnType.Blob:
            return Blob;
        }

        return columnType.ToString();
    }
}
