using System.IO;
using System.Linq;
using VelroRen.Core.Connectors;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.Database
{
    /// <summary>
    /// The catalogue jobs of DbService, each on a SQLite catalogue and on a MariaDB one that the
    /// test makes through the code's own create path.
    /// </summary>
    public class CatalogueTests
    {
        internal static DbService NewSqlite(string name) =>
            new SQLiteService(new SQLiteConnector(Path.Combine(TestFiles.NewFolder(name), "catalogue.db")));

        internal static DbService NewMariaDb(string name) =>
            new MySqlService(new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password,
                MariaDb.NewDatabaseName(name), silent: true));

        public static TheoryData<string> Engines => new TheoryData<string> { "sqlite", "mariadb" };

        internal static DbService New(string engine, string name) => engine == "sqlite" ? NewSqlite(name) : NewMariaDb(name);

        [Theory, MemberData(nameof(Engines))]
        public void CreatePathMakesACatalogueAtTheCurrentVersion(string engine)
        {
            var db = New(engine, "create");

            Assert.Equal(DbService.PluginDbVersion, db.DbVersion);
            Assert.Equal(Tables.None, db.GetMissingTableNames() & ~Tables.changelog);
            var tables = db.DbConnector.GetTables();
            Assert.Contains("smartcategory", tables, System.StringComparer.OrdinalIgnoreCase);
        }
    }
}
