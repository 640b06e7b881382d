/*
 * Lets DataRow columns be read by an enum value, whose ToString name is the column name;
 * FieldConvert also turns DBNull into null.
 */
using System;
using System.Data;

namespace VelroRen.Core.Helpers;

public static class DataRowExtensions
{
    public static T Field<T>(this DataRow row, Enum columnName)
    {
        return row.Field<T>(columnName.ToString());
    }

    public static object Field(this DataRow row, Enum columnName)
    {
        return row[columnName.ToString()];
    }

    public static T? FieldConvert<T>(this DataRow row, Enum columnName)
        where T : struct
    {
        object obj = row[columnName.ToString()];

        if (obj == null || obj == DBNull.Value)
            return null;

        // ChangeType lets a stored long be read as int?, and it throws if the value cannot
        // convert.
        return (T)Convert.ChangeType(obj, typeof(T));
    }
}
