using System.Collections.Generic;
using Prinotix.DataBase;
using VelroRen.Core.Services;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// A plug-in catalogue database and the installations that use it: a local SQLite file or a
    /// MySQL/MariaDB database that several installations can share.
    /// </summary>
    public sealed class DiscoveredDatabase
    {
        public DiscoveredDatabase(SQLType sqlType, string databasePath, string uniqueKey)
        {
            SqlType = sqlType;
            DatabasePath = databasePath;
            UniqueKey = uniqueKey;
        }

        public SQLType SqlType { get; }

        /// <summary>The SQLite file, or host:port/database for MySQL.</summary>
        public string DatabasePath { get; }

        /// <summary>Same database, same key: lower-case type and location.</summary>
        public string UniqueKey { get; }

        public List<PluginInstallation> Installations { get; } = new List<PluginInstallation>();

        /// <summary>The settings of the first installation, which name the database's connection.</summary>
        public Prinotix.Configuration.Settings PrimarySettings => Installations.Count > 0 ? Installations[0].Settings : null;

        /// <summary>Opened by PluginDatabaseDiscovery.CreateService; null until then.</summary>
        public DbService Service { get; set; }

        public override string ToString() => $"{SqlType} {DatabasePath} ({Installations.Count} installation(s))";
    }
}
