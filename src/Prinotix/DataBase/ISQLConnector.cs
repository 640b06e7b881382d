/*
 * Contract shared by the MySQL and SQLite connectors for running statements, queries and backups.
 */
using System.Collections.Generic;
using System.Data;

namespace Prinotix.DataBase
{
    public interface ISQLConnector
    {
        void UpdateTable(List<string> query);
        void UpdateTable(string query);
        DataTable GetTable(string query);
        void BackupDatabase(string backUpDbFile);
    }
}
