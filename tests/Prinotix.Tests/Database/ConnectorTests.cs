/*
 * Checks that the MySQL and SQLite connectors open or refuse a database as their settings say. The
 * checks cover a wrong password, a password holding ';' and '=' (the separators of a connection
 * string), and a SQLite journal mode chosen with SetMode. Two MySqlConnector classes from
 * different namespaces face the same password case.
 */
using System.Collections.Generic;
using System.IO;
using VelroRen.Core.Connectors;
using Xunit;

namespace Prinotix.Tests.Database
{
    public class ConnectorTests
    {
        [Fact]
        public void WrongPasswordLeavesTheDatabaseUnavailable()
        {
            // The password is the right one plus "x"; with silent set, the connector reports the
            // database unavailable instead of throwing.
            var connector = new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password + "x", "unused", silent: true);

            Assert.False(connector.IsDatabaseAvalible);
        }

        [Fact]
        public void PasswordWithSemicolonAndEqualsSignOpensTheDatabase()
        {
            var user = MariaDb.NewDatabaseName("pw");
            var name = MariaDb.NewDatabaseName("pw");
            const string password = "a;b=c";
            var admin = new Manager.ColorProvider.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password, null, silent: true);
            // The password is bound as a parameter rather than spliced into the SQL. The grant
            // names the database by its name alone.
            Assert.True(admin.UpdateTable(new List<string> { $"CREATE USER '{user}'@'{MariaDb.Host}' IDENTIFIED BY @password", $"GRANT ALL ON `{name}`.* TO '{user}'@'{MariaDb.Host}'" },
                new global::MySqlConnector.MySqlParameter("@password", password)));
            // The finally block drops the user and database even when an assertion fails.
            try
            {
                // Each connector class must hand the password to the server unchanged to log in as
                // the new user.
                Assert.True(new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, user, password, name, silent: true).IsDatabaseAvalible);
                Assert.True(new Manager.ColorProvider.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, user, password, name, silent: true).IsDatabaseAvalible);
            }
            finally
            {
                admin.UpdateTable(new List<string> { $"DROP USER '{user}'@'{MariaDb.Host}'", $"DROP DATABASE IF EXISTS `{name}`" });
            }
        }

        [Fact]
        public void JournalModeChosenBySetModeStaysForLaterQueries()
        {
            var connector = new SQLiteConnector(Path.Combine(TestFiles.NewFolder("journal"), "catalogue.db"));
            connector.SetMode(SQLiteConnector.Modes.DELETE);

            Assert.Equal("delete", connector.GetTable("PRAGMA journal_mode;").Rows[0][0]);
        }
    }
}
