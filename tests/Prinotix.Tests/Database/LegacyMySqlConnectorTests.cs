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

            var connector = new Prinotix.DataBase.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, name);
            Assert.True(connector.IsDatabaseAvalible);
            connector.UpdateTable("CREATE TABLE node (id INT AUTO_INCREMENT PRIMARY KEY, path TEXT)");
            connector.UpdateTable(new System.Collections.Generic.List<string> { "INSERT INTO node (path) VALUES ('a')", "UPDATE node SET path = 'b'" });

            using (var table = connector.GetTable("SELECT path FROM node"))
                Assert.Equal("b", Assert.Single(table.Select())["path"]);
            connector.UpdateTable($"DROP DATABASE `{name}`");
        }
    }
}
