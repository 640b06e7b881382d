namespace Prinotix.DataBase
{
    /// <summary>
    /// 数据库存储方式
    /// </summary>
    public enum SQLType
    {
        /// <summary>
        /// Unknown is the default value of an SQLType that was never set.
        /// </summary>
        Unknown                 = 0,
        SQLite                  = 1,    /// 使用内置数据库 SqlLite
        MySQL                   = 2,    /// 使用MySQL
        XML                     = 3     /// 使用XML Legacy
    }
}
