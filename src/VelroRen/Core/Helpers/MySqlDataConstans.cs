/*
 * Maps column types to MySQL type names and builds SET statements for two session user variables,
 * client_id and disable_trigger. The statements are only returned as text, not run.
 */
using System;
using VelroRen.Core.Types;

namespace VelroRen.Core.Helpers;

public static class MySqlDataConstans
{
    internal const string CLIENT_ID = "client_id";
    internal const string DISABLE_TRIGGER = "disable_trigger";

    private static string Text => "TEXT";
    private static string SmallVarChar => "VARCHAR(250)";
    private static string BigVarChar => "VARCHAR(750)";
    private static string MedVarChar => "VARCHAR(1000)";
    private static string LongVarChar => "VARCHAR(12000)";
    private static string Integer => "INT(11)";
    private static string Blob => "BLOB";
    private static string MediumBlob => "MEDIUMBLOB";
    private static string BIgInteger => "BIGINT(20)";

    /// <summary>
    /// Aliases share values, so ColumnType.INTEGER is BigInt and gives BIGINT(20). A type with no
    /// case falls back to its enum name, e.g. Int gives "Int".
    /// </summary>
    public static string GetCorespondentType(ColumnType columnType)
    {
        switch (columnType)
        {
        case ColumnType.BigInt:
            return BIgInteger;

        case ColumnType.MedVarChar:
            return MedVarChar;

        case ColumnType.LongVarChar:
            return LongVarChar;

        case ColumnType.SmallVarChar:
            return SmallVarChar;

        case ColumnType.BigVarChar:
            return BigVarChar;

        case ColumnType.Blob:
            return Blob;

        case ColumnType.MediumBlob:
            return MediumBlob;
        }

        return columnType.ToString();
    }

    /// <summary>
    /// Builds SET @`disable_trigger`=1; for the caller to run.
    /// </summary>
    internal static string GetDisableTrigger()
    {
        return $"SET @`{DISABLE_TRIGGER}`=1;";
    }

    /// <summary>
    /// Backslashes are doubled and then quotes are doubled, so the value stays inside the quoted
    /// literal; e.g. a'b\c becomes SET @`client_id`='a''b\\c';. A null clientId yields the empty
    /// literal ''.
    /// </summary>
    internal static string GetSetClientIdSql(string clientId)
    {
        string escaped = clientId?.Replace("\\", "\\\\").Replace("'", "''");
        return $"SET @`{CLIENT_ID}`='{escaped}';";
    }
}
