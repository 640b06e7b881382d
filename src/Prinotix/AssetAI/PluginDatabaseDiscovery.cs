using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Prinotix.DataBase;
using Prinotix.Proxy;
using Prinotix.Shared;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Services;

namespace Prinotix.AssetAI
{
    using MySqlConnector = VelroRen.Core.Connectors.MySqlConnector;

    /// <summary>
    /// Finds the catalogue databases of the installed plug-ins: every plug-in that keeps a database
    /// has a settings file per 3ds Max version under the app data folder
    /// (&lt;Plugin&gt;\3ds Max &lt;version&gt;\Settings\&lt;Plugin&gt;.config); its database settings name a
    /// local SQLite file or a MySQL database. Installations that use the same database are grouped.
    /// </summary>
    public sealed class PluginDatabaseDiscovery : IDisposable
    {
        private static readonly Regex MaxVersionFolder = new Regex(@"^3ds Max (\d{4})$", RegexOptions.IgnoreCase);

        private List<DiscoveredDatabase> _databases = new List<DiscoveredDatabase>();

        public PluginDatabaseDiscovery(Product.Plugin plugin)
        {
            Plugin = plugin;
            _databases = Discover();
        }

        /// <summary>The product the indexer runs for.</summary>
        public Product.Plugin Plugin { get; }

        public IReadOnlyList<DiscoveredDatabase> Databases => _databases;

        public event EventHandler<DatabasesChangedEventArgs> DatabasesChanged;

        /// <summary>
        /// Scans again. Databases found before keep their open service; when the set of databases
        /// changed, DatabasesChanged is raised.
        /// </summary>
        public void Refresh()
        {
            List<DiscoveredDatabase> found = Discover();
            Dictionary<string, DiscoveredDatabase> previous = _databases.ToDictionary(d => d.UniqueKey);
            foreach (DiscoveredDatabase database in found)
            {
                if (previous.TryGetValue(database.UniqueKey, out DiscoveredDatabase known))
                    database.Service = known.Service;
            }
            foreach (DiscoveredDatabase gone in _databases.Where(d => found.All(f => f.UniqueKey != d.UniqueKey)))
                gone.Service?.Dispose();

            bool changed = found.Count != _databases.Count || found.Any(d => !previous.ContainsKey(d.UniqueKey));
            _databases = found;
            if (changed)
                DatabasesChanged?.Invoke(this, new DatabasesChangedEventArgs(found));
        }

        /// <summary>Opens the database's catalogue service; null when it cannot be opened.</summary>
        public DbService CreateService(DiscoveredDatabase database)
        {
            try
            {
                if (database.SqlType == SQLType.MySql)
                {
                    var db = database.PrimarySettings.DataBase;
                    SQLAbsConnector connector = new MySqlConnector(db.Host, db.Port, db.User, db.Password, GetMySqlDatabaseName(database), true);
                    if (!connector.IsDatabaseAvalible)
                        return null;
                    return new MySqlService(connector) { EmbeddingMirrorPath = ResolveEmbeddingMirrorPaths(database).FirstOrDefault() };
                }

                if (!File.Exists(database.DatabasePath))
                    throw new DatabaseNotFoundException("Database not found: " + database.DatabasePath);
                return new SQLiteService(new SQLiteConnector(database.DatabasePath, false));
            }
            catch (DatabaseNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[Discovery] cannot open " + database);
                return null;
            }
        }

        /// <summary>
        /// The SQLite mirrors of a MySQL database's embeddings: one per installation, in its settings
        /// folder. A SQLite catalogue has none.
        /// </summary>
        public static IReadOnlyList<string> ResolveEmbeddingMirrorPaths(DiscoveredDatabase database)
        {
            if (database == null || database.SqlType != SQLType.MySql)
                return new List<string>();
            return database.Installations
                           .Select(i => Path.Combine(i.SettingsPath, "embedding_mirror.db"))
                           .Distinct(StringComparer.OrdinalIgnoreCase)
                           .ToList();
        }

        public void Dispose()
        {
            foreach (DiscoveredDatabase database in _databases)
            {
                database.Service?.Dispose();
                database.Service = null;
            }
        }

        private static string GetMySqlDatabaseName(DiscoveredDatabase database) =>
            Product.GetDatabaseName(database.Installations[0].Plugin, "prinotix_");

        private List<DiscoveredDatabase> Discover()
        {
            var byKey = new Dictionary<string, DiscoveredDatabase>();
            foreach (PluginInstallation installation in FindInstallations())
            {
                DiscoveredDatabase database = Describe(installation);
                if (database == null)
                    continue;
                if (!byKey.TryGetValue(database.UniqueKey, out DiscoveredDatabase known))
                    byKey[database.UniqueKey] = known = database;
                known.Installations.Add(installation);
            }
            Logging.Instance.Info($"[Discovery] {byKey.Count} database(s): " + string.Join("; ", byKey.Values));
            return byKey.Values.ToList();
        }

        /// <summary>The installations whose settings file can be read, newest 3ds Max first.</summary>
        private static IEnumerable<PluginInstallation> FindInstallations()
        {
            var installations = new List<PluginInstallation>();
            foreach (Product.Plugin plugin in Enum.GetValues(typeof(Product.Plugin)).Cast<Product.Plugin>().Where(Product.SupportDataBase))
            {
                string pluginFolder = Path.Combine(PluginPaths.AppDataFolder, plugin.ToString());
                if (!Directory.Exists(pluginFolder))
                    continue;
                foreach (string folder in Directory.GetDirectories(pluginFolder))
                {
                    Match match = MaxVersionFolder.Match(Path.GetFileName(folder));
                    if (!match.Success)
                        continue;
                    int maxVersion = int.Parse(match.Groups[1].Value);
                    var paths = new PluginPaths(plugin, maxVersion);
                    if (!File.Exists(paths.ConfigFile))
                        continue;
                    try
                    {
                        installations.Add(new PluginInstallation(plugin, maxVersion, Prinotix.Configuration.Settings.Load(paths.ConfigFile)));
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Warn($"[Discovery] cannot read {paths.ConfigFile}: {ex.Message}");
                    }
                }
            }
            return installations.OrderByDescending(i => i.MaxVersion);
        }

        /// <summary>The database an installation uses; null when it has none or its SQLite file does not exist.</summary>
        private static DiscoveredDatabase Describe(PluginInstallation installation)
        {
            var db = installation.Settings?.DataBase;
            if (db == null || !Enum.TryParse(db.SQLType, true, out SQLType sqlType))
                sqlType = SQLType.SQLite;

            if (sqlType == SQLType.MySql)
            {
                string name = Product.GetDatabaseName(installation.Plugin, "prinotix_");
                string location = $"{db.Host}:{db.Port}/{name}";
                return new DiscoveredDatabase(SQLType.MySql, location, ("mysql|" + location).ToLowerInvariant());
            }
            if (sqlType != SQLType.SQLite)
                return null;

            string directory = string.IsNullOrWhiteSpace(db?.SQLiteDirectory) ? installation.SettingsPath : db.SQLiteDirectory;
            installation.Paths.SetDataBasePath(directory);
            string path = installation.Paths.DataBasePath;
            if (!File.Exists(path))
                return null;
            return new DiscoveredDatabase(SQLType.SQLite, path, ("sqlite|" + Path.GetFullPath(path)).ToLowerInvariant());
        }
    }
}
