/*
 * Registers a SQLiteFunction instance on a connection, using the name, argument count and kind
 * from its class's SQLiteFunctionAttribute.
 */
using System;
using System.Data.SQLite;
using System.Linq;

namespace VelroRen.Core.Helpers
{
    public static class SqliteFunctions
    {
        public static void BindFunction(this SQLiteConnection connection, SQLiteFunction function)
        {
            var attributes = function.GetType()
                .GetCustomAttributes(typeof(SQLiteFunctionAttribute), true)
                .Cast<SQLiteFunctionAttribute>().ToArray();

            // A class without the attribute throws. Inherited attributes count, and only the first
            // one found is bound.
            if (attributes.Length == 0)
            {
                throw new InvalidOperationException("SQLiteFunction doesn't have SQLiteFunctionAttribute");
            }
            connection.BindFunction(attributes[0], function);
        }
    }
}
