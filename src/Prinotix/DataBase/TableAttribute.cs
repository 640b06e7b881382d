/*
 * Attribute holding the integer versions listed on each member of the Tables enum.
 */
using System;

namespace Prinotix.DataBase
{
    public class TableAttribute : Attribute
    {
        public int[] DbVersions { get; private set; }
        public TableAttribute(params int[] dbVersions)
        {
            DbVersions = dbVersions;
        }
    }
}
