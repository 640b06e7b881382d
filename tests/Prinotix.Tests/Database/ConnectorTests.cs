using Xunit;

namespace Prinotix.Tests.Database
{
    public class ConnectorTests
    {
        [Fact]
        public void WrongPasswordLeavesTheDatabaseUnavailable()
        {
            var connector = new VelroRen.Core.Connectors.MySqlConnector(MariaDb.Host, MariaDb.Port, MariaDb.User, MariaDb.Password + "x", "unused", silent: true);

            Assert.False(connector.IsDatabaseAvalible);
        }
    }
}
