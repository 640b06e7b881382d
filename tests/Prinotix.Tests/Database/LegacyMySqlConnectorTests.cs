/*
 * Checks the legacy Prinotix.DataBase.MySqlConnector against MariaDB: creating a database, reading
 * and updating a table, and BackupDatabase writing a .sql dump. Each test first builds a connector
 * that throws MySqlException after creating the database, then builds a second one that connects.
 * Each test drops its database at the end.
 */
using MySql.Data.MySqlClient;
using Xunit;

namespace Prinotix.Tests.Database
{
    public class LegacyMySqlConnectorTests
    {
        [Fact]
        public void MissingDatabaseIsCreatedThenATableIsReadAndUpdated()
        {
            var name = MariaDb.NewDatabaseName("legacy");
            // The first connector finds no database: it creates it and hands the error on.
            Assert.Throws<MySqlException>(() => new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name));

            // Now the database exists, so this connector opens it.
            var connector = new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name);
            Assert.True(connector.IsDatabaseAvalible);
            connector.UpdateTable("CREATE TABLE node (id INT AUTO_INCREMENT PRIMARY KEY, path TEXT)");
            connector.UpdateTable(new System.Collections.Generic.List<string> { "INSERT INTO node (path) VALUES ('a')", "UPDATE node SET path = 'b'" });

            using (var table = connector.GetTable("SELECT path FROM node"))
                Assert.Equal("b", Assert.Single(table.Select())["path"]);
            connector.UpdateTable($"DROP DATABASE `{name}`");
        }

        [Fact]
        public void ABackupRestoresBinaryDateAndDecimalValues()
        {
            var name = MariaDb.NewDatabaseName("legacy");
            Assert.Throws<MySqlException>(() => new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name));
            var connector = new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name);
            // The table holds a blob, a datetime and a double, the three kinds of value the dump
            // must write back exactly.
            connector.UpdateTable(new System.Collections.Generic.List<string> { "CREATE TABLE icon (data BLOB, saved DATETIME, size DOUBLE)",
                "INSERT INTO icon VALUES (X'00FF', '2024-05-06 07:08:09', 1.5)" });
            string file = System.IO.Path.Combine(TestFiles.NewFolder("legacy-backup"), "backup");
            // A user whose numbers are written with a decimal comma.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.5 is formatted as "1,5"; the dump must still restore 1.5. The culture
            // is put back in the finally block.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { connector.BackupDatabase(file); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

            // The dump drops the table and puts it back with its rows.
            connector.UpdateTable(System.IO.File.ReadAllText(file + ".sql"));
            // HEX and the CAST to CHAR turn the blob and the datetime into strings, so they
            // compare whatever types the driver returns.
            using (var table = connector.GetTable("SELECT HEX(data), CAST(saved AS CHAR), size FROM icon"))
                Assert.Equal(new object[] { "00FF", "2024-05-06 07:08:09", 1.5 }, Assert.Single(table.Select()).ItemArray);
            connector.UpdateTable($"DROP DATABASE `{name}`");
        }

        [Fact]
        public void ABackupWhoseTableCannotBeReadFailsInsteadOfLeavingItsRowsOut()
        {
            var name = MariaDb.NewDatabaseName("legacy");
            Assert.Throws<MySqlException>(() => new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name));
            var admin = new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name);
            // The backup's account may write the second table but not read it, so its select fails.
            admin.UpdateTable(new System.Collections.Generic.List<string> { "CREATE TABLE a (id INT)", "CREATE TABLE b (id INT)", "INSERT INTO b VALUES (1)",
                $"CREATE USER '{name}'@'127.0.0.1' IDENTIFIED BY 'pw'", $"GRANT SELECT ON `{name}`.a TO '{name}'@'127.0.0.1'", $"GRANT INSERT ON `{name}`.b TO '{name}'@'127.0.0.1'" });
            string file = System.IO.Path.Combine(TestFiles.NewFolder("legacy-backup"), "backup");
            // The restricted account is named after the database and logs in with "pw". Reading
            // table b fails for it, so the backup must throw.
            Assert.Throws<MySqlException>(() => new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, name, "pw", name).BackupDatabase(file));
            // The failed backup leaves no .sql file behind.
            Assert.False(System.IO.File.Exists(file + ".sql"));
            admin.UpdateTable(new System.Collections.Generic.List<string> { $"DROP USER '{name}'@'127.0.0.1'", $"DROP DATABASE `{name}`" });
        }
    }
}
