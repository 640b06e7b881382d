using System.IO;
using VelroRen.Core.Connectors;
using Xunit;

namespace Prinotix.Tests.Database
{
    public class ConnectorTests
    {
        [Fact]
        public void SqliteBackupIsWrittenAndRestored()
        {
            var dir = TestFiles.NewFolder("backup");
            var connector = new SQLiteConnector(Path.Combine(dir, "catalogue.db"));
            connector.UpdateTable("CREATE TABLE note (ID INTEGER PRIMARY KEY, Text TEXT); INSERT INTO note (Text) VALUES ('kept');");

            var backup = Path.Combine(dir, "saved");
            connector.BackupDatabase(backup);
            connector.UpdateTable("UPDATE note SET Text = 'changed';");

            Assert.True(connector.ImportDatabase(backup));
            using (var table = connector.GetTable("SELECT Text FROM note"))
                Assert.Equal("kept", Assert.Single(table.Select())["Text"]);
        }

        [Fact]
        public void MySqlConnectorCreatesAMissingDatabase()
        {
            var name = MariaDb.NewDatabaseName("catalogue");
            var connector = new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name, silent: true);

            Assert.True(connector.IsDatabaseAvalible);
            using (var table = connector.GetTable("SELECT DATABASE()"))
                Assert.Equal(name, table.Rows[0][0]);
            connector.UpdateTable($"DROP DATABASE `{name}`");
        }

        [Fact]
        public void WrongPasswordLeavesTheDatabaseUnavailable()
        {
            var connector = new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password + "x", "unused", silent: true);

            Assert.False(connector.IsDatabaseAvalible);
        }
    }
}
