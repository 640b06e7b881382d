using System;

namespace Prinotix.Tests.Database
{
    /// <summary>
    /// The private MariaDB that .ci/run starts: its address and account come from PRINOTIX_MYSQL_*.
    /// </summary>
    internal static class MariaDb
    {
        public static string Host => Get("PRINOTIX_MYSQL_HOST");
        public static string Port => Get("PRINOTIX_MYSQL_PORT");
        public static string User => Get("PRINOTIX_MYSQL_USER");
        public static string Password => Get("PRINOTIX_MYSQL_PASSWORD");

        /// <summary>A database name no other test uses.</summary>
        public static string NewDatabaseName(string prefix) => prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 10);

        private static string Get(string name) =>
            Environment.GetEnvironmentVariable(name)
            ?? throw new InvalidOperationException(name + " is not set: run the tests through .ci/run, which starts MariaDB");
    }
}
