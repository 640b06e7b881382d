/*
 * Opens the plugin's tree database on either a local SQLite file or a MySQL/MariaDB server,
 * repairs its schema without dropping data, and switches the active database held in the
 * PluginContext. ChangeDataBaseType is the entry point. It first imports a previous database named
 * in the common settings INI, then opens the new database through GetDataBase, disposes the
 * replaced one, resolves the cache folder and triggers a background backup. GetDataBase always
 * runs EnsureSchemaSafe before constructing TreeDataBase, and for MySQL it also schedules the
 * embedding mirror check. Backups are written into a temp folder and compared by fingerprint with
 * the previous backup. They are published under a free name only when the data changed, and old
 * backups beyond the configured count are trimmed.
 */
namespace Prinotix.Manager.Settings
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Windows.Forms;

	using Prinotix.Classes.Extensions;
	using Prinotix.DataBase;
	using Prinotix.IO;
	using static Prinotix.IO.Shares;
	using Prinotix.IO.Shell;
	using Prinotix.Manager.Localization.Properties;
	using Prinotix.Proxy;
	using Prinotix.Settings;
	using Prinotix.Shared;

	using VelroRen.Core;
	using VelroRen.Core.Connectors;
	using VelroRen.Core.Contracts;
	using VelroRen.Core.Services;
	using VelroRen.Core.Types;
	using Tables = VelroRen.Core.Types.Tables;

	public static class DataBaseSettings
	{
		/// <summary>
		/// Subfolder of the backup directory where a backup is written before it is moved to its
		/// final name; leftovers older than one day are deleted by CleanupStaleTempBackups.
		/// </summary>
		private const string BackupTempFolder = "_incomplete";

		/// <summary>
		/// Returns null when the context, its paths or the settings directory are missing or blank;
		/// a null mirror path makes EnsureEmbeddingMirrorInBackground return without doing
		/// anything.
		/// </summary>
		public static string ResolveEmbeddingMirrorPath(PluginContext properties)
		{
			var settingsDirectory = properties?.Paths?.Settings;
			return !string.IsNullOrWhiteSpace(settingsDirectory)
				? Path.Combine(settingsDirectory, "embedding_mirror.db")
				: null;
		}

		/// <summary>
		/// Mirror paths whose rebuild is currently running in the background.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<string> _mirrorRebuildsInProgress =
			new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Guards _mirrorRebuildsInProgress, which is added to on the calling thread and cleared on
		/// a thread-pool thread.
		/// </summary>
		private static readonly object _mirrorRebuildsLock = new object();

		/// <summary>
		/// Classifies the mirror from its source state. A healthy mirror only gets its binary cache
		/// warmed; any other state queues at most one rebuild per mirror path on the thread pool.
		/// The method always returns at once, and failures of the background work are only logged.
		/// </summary>
		private static void EnsureEmbeddingMirrorInBackground(DbService dbService)
		{
			string mirrorPath = dbService?.EmbeddingMirrorPath;
			if (string.IsNullOrWhiteSpace(mirrorPath))
				return; // noch kein Mirror konfiguriert (z.B. kein Einstellungsverzeichnis)

			string mirrorIdentity;
			// mirrorIdentity is the identity found in the mirror; it is used only in the log line
			// for a foreign or unreadable mirror.
			DbService.MirrorSourceState sourceState = dbService.GetMirrorSourceState(mirrorPath, out mirrorIdentity);
			bool mirrorMissing = sourceState == DbService.MirrorSourceState.Missing; // frisch oder gelöscht
			// Both checks read the mirror file, so they are skipped when the file does not exist.
			bool rebuildRequested = !mirrorMissing && DbService.IsMirrorRebuildRequested(mirrorPath);
			bool schemaOutdated = !mirrorMissing && DbService.VecItemsSchemaOutdated(mirrorPath); // INT8-Migration
			// Mirror stammt nicht von dieser Hauptdatenbank oder ist nicht zuordenbar: Neuaufbau.
			bool foreignSource = sourceState == DbService.MirrorSourceState.Foreign
				|| sourceState == DbService.MirrorSourceState.Unreadable;
			// Altbestand-Mirror absegnen oder neu aufbauen (unten).
			bool legacySource = sourceState == DbService.MirrorSourceState.Legacy;
			if (!mirrorMissing && !rebuildRequested && !schemaOutdated && !foreignSource && !legacySource) {
				dbService.EnsureBinaryCacheInBackground(mirrorPath);
				return;
			}

			// The path is registered before queuing and removed in the finally block. A second
			// caller for the same path (compared case-insensitively) returns here while the first
			// rebuild is running; once it ends, a new call can queue again.
			lock (_mirrorRebuildsLock) {
				if (!_mirrorRebuildsInProgress.Add(mirrorPath))
					return; // bereits im Aufbau (z.B. parallele Verbindung)
			}

			ThreadPool.QueueUserWorkItem(_ => {
				try {
					// Altbestand-Mirror: erst absegnen, NICHT neu bauen. Nicht absegnbar → unten Neuaufbau.
					if (legacySource && !rebuildRequested && !schemaOutdated) {
						string adoptError;
						if (dbService.TryAdoptLegacyMirror(mirrorPath, out adoptError)) {
							dbService.EnsureBinaryCacheInBackground(mirrorPath);
							return;
						}
						Logging.Instance.Info("[EmbeddingMirror] legacy mirror not adopted, rebuilding: " + adoptError);
					}

					if (foreignSource) {
						Logging.Instance.Info($"[EmbeddingMirror] mirror '{mirrorPath}' is {sourceState} ({mirrorIdentity}), rebuilding from {DbService.GetDatabaseIdentity(dbService)}");
					}
					// When RebuildEmbeddingMirror returns false, nothing is logged here.
					if (dbService.RebuildEmbeddingMirror(mirrorPath, out long rows)) {
						// The first set flag in this order wins. For example, a legacy mirror with
						// a forced rebuild logs "forced", and a legacy mirror whose adoption
						// failed falls through to "legacy-mismatch".
						string reason = mirrorMissing ? "first-run"
							: rebuildRequested ? "forced"
							: schemaOutdated ? "int8-migration"
							: foreignSource ? "source-mismatch"
							: "legacy-mismatch";
						Logging.Instance.Info($"[EmbeddingMirror] {reason} rebuild: {rows} rows → {mirrorPath}");
					}
				} catch (Exception ex) {
					Logging.Instance.Error(ex, "[EmbeddingMirror] rebuild failed");
				} finally {
					lock (_mirrorRebuildsLock) {
						_mirrorRebuildsInProgress.Remove(mirrorPath);
					}
				}
			});
		}

		/// <summary>
		/// Returns null whenever the database cannot be opened. Silent suppresses the SQLite error
		/// dialog and the MySQL version dialog, and it is passed to the MySQL connector.
		/// </summary>
		public static TreeDataBase GetDataBase(PluginContext properties, SQLType sqlType, bool silent = false)
		{
			switch (sqlType) {
				case SQLType.SQLite: {
					string sqLiteDirectory = properties.Config.DataBase.SQLiteDirectory;
					// A blank configured directory is replaced by the settings directory, and that
					// value is also written back to the config.
					if (string.IsNullOrWhiteSpace(sqLiteDirectory))
						sqLiteDirectory = properties.Config.DataBase.SQLiteDirectory = properties.Paths.Settings;

					if (!Directory.Exists(sqLiteDirectory)) {
						try {
							Directory.CreateDirectory(sqLiteDirectory);
						}
						catch (Exception e) {
							// If the settings directory itself cannot be created, there is no
							// further fallback, so the error is logged and null is returned.
							// Otherwise the config is reset to the settings directory and the
							// method retries once, with silent at its default of false.
							if (AssetPath.IsPathEquals(sqLiteDirectory, properties.Paths.Settings)) {
								Logging.Instance.Error(e);
								return null;
							}

							properties.Config.DataBase.SQLiteDirectory = properties.Paths.Settings;
							return GetDataBase(properties, sqlType);
						}
					}

					// DataBasePath derives from this directory and is used by the connector, the
					// delete-and-recreate step and the binary cache.
					properties.Paths.SetDataBasePath(sqLiteDirectory);

					try {
						SQLAbsConnector connector = new SQLiteConnector(properties.Paths.DataBasePath, true);
						DbService dbService = new SQLiteService(connector);
						EnsureSchemaSafe(dbService);

						TreeDataBase dataBase;
						// An InvalidOperationException from the constructor goes to the outer
						// handler, which logs it and returns null. Any other construction failure
						// removes the file, lets CreateDataBase build an empty schema and
						// constructs again; exceptions from that second attempt reach the outer
						// handlers.
						try {
							dataBase = new TreeDataBase(dbService);
						}
						catch (InvalidOperationException) {
							throw;
						}
						catch {
							File.Delete(properties.Paths.DataBasePath);
							dbService.CreateDataBase();
							dataBase = new TreeDataBase(dbService);
						}

						dataBase.ReadOnly = properties.Config.DataBase.ReadOnly;
						dbService.EnsureBinaryCacheInBackground(properties.Paths.DataBasePath);
						return dataBase;
					}
					catch (DatabaseMaintenanceLockException) {
						throw;
					}
					catch (InvalidOperationException e) {
						Logging.Instance.Error(e);
						if (!silent)
							MessageBox.Show(e.Message, Resources.Common_Database, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}

					break;
				}

				case SQLType.MySQL: {
					string dbHost = properties.Config.DataBase.Host;
					string dbPort = properties.Config.DataBase.Port;
					string dbUser = properties.Config.DataBase.User;
					string dbPassword = properties.Config.DataBase.Password;
					string dbName = Product.GetDatabaseName(properties.Plugin, "prinotix_");

					try {
						SQLAbsConnector connector = new VelroRen.Core.Connectors.MySqlConnector(dbHost, dbPort, dbUser, dbPassword, dbName, silent);
						// An unreachable server returns null without a message here;
						// ChangeDataBaseType then falls back to SQLite.
						if (connector.IsDatabaseAvalible) {
							DbService dbService = new MySqlService(connector);
							// Only the MySQL branch sets a mirror path, so the embedding mirror is
							// maintained only for server databases.
							dbService.EmbeddingMirrorPath = ResolveEmbeddingMirrorPath(properties);
							EnsureSchemaSafe(dbService);
							EnsureEmbeddingMirrorInBackground(dbService);

							try {
								// Any exception while constructing the tree database or checking
								// the version is swallowed and yields null.
								var dataBase = new TreeDataBase(dbService) { ReadOnly = properties.Config.DataBase.ReadOnly };

								// MySQL-/MariaDB-Mindestversionsprüfung
								string version = dbService.GetDbVersion();
								if (!string.IsNullOrEmpty(version)) {
									Version versionNumber;
									string serverType;
									Version minimumVersion;

									// Takes the first "major.minor" or "major.minor.patch" number
									// in the version string. For example, "10.11.6-MariaDB-log"
									// yields 10.11.6, which is below the MariaDB minimum of 11.6.2
									// and triggers the warning. When nothing matches, 0.0.0 is
									// used, so the warning is shown.
									Match matchVersion = Regex.Match(version, @"(\d+\.\d+(\.\d+)?)");
									versionNumber = matchVersion.Success ? new Version(matchVersion.Value) : new Version(0, 0, 0);

									// A version string that mentions MariaDB is checked against
									// the MariaDB minimum; every other string is checked against
									// the MySQL minimum.
									if (version.Contains("MariaDB", true)) {
										serverType = "MariaDB";
										minimumVersion = new Version("11.6.2");
									} else {
										serverType = "MySQL";
										minimumVersion = new Version("9.1.0");
									}

									// The check only warns; the database is returned whether or
									// not the version is too old.
									if (versionNumber < minimumVersion) {
										var versionMessage = string.Format(Resources.DataBaseSettings_VersionWarningFormat, serverType, versionNumber, minimumVersion);

										if (silent)
											Logging.Instance.Error(versionMessage);
										else
											MessageBox.Show(versionMessage, string.Format(Resources.DataBaseSettings_VersionWarningCaptionFormat, serverType), MessageBoxButtons.OK, MessageBoxIcon.Warning);
									}
								}

								return dataBase;
							}
							catch {
								return null;
							}
						}

						return null;
					}
					catch (InvalidOperationException e) {
						MessageBox.Show(e.Message, Resources.Common_Database, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						MessageBox.Show(Resources.DataBaseSettings_SwitchingToLocalMessage, Resources.Common_Database, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						Logging.Instance.Error(e);
					}
					catch (Exception e) {
						Logging.Instance.Error(e);
					}

					break;
				}

				// Unknown returns null without touching the configuration; values outside the enum
				// throw.
				case SQLType.Unknown:
					return null;

				default:
					throw new ArgumentOutOfRangeException("type", sqlType, null);
			}

			// Reached through break after an error has been caught in either branch.
			return null;
		}

		/// <summary>
		/// Three-way schema safety (listing error ≠ empty schema ≠ missing tables): legacy databases are migrated,
		/// an empty schema is created, and a partial schema only gets its missing tables - never a DROP.
		/// </summary>
		private static void EnsureSchemaSafe(DbService dbService)
		{
			// Checks run in this order: complete schema, legacy migration, listing error, empty
			// schema, partial schema. Every uncertain answer returns without changing the
			// database.
			Tables missing;

			try {
				missing = dbService.GetMissingTableNames();
			}
			catch (Exception ex) {
				Logging.Instance.Error(ex, "EnsureSchemaSafe: could not determine missing tables — leaving database untouched.");
				return; // lieber fehlende Tabellen in Kauf nehmen als Daten zerstören
			}

			if (missing == Tables.None)
				return; // Schema bereits vollständig

			// Legacy databases: missing tables/columns -> UpdateDataBase(false).
			if (dbService.IsOldDataBase()) {
				Logging.Instance.Warn($"EnsureSchemaSafe: legacy database detected, missing [{missing}] → UpdateDataBase() (migrate).");
				dbService.UpdateDataBase(false);
				return;
			}

			string[] existing;

			try {
				existing = dbService.DbConnector.GetTables();
			}
			catch (Exception ex) {
				Logging.Instance.Error(ex, "EnsureSchemaSafe: could not list existing tables — leaving database untouched.");
				return; // Fehler beim Abfragen ist KEIN Anzeichen für eine leere Datenbank
			}

			// Read commands may report a failure through LastError and return an empty result - an "empty" listing can be a pure listing error.
			if (dbService.DbConnector.LastError != null) {
				Logging.Instance.Error(dbService.DbConnector.LastError, "EnsureSchemaSafe: error while listing tables — leaving database untouched.");
				return;
			}

			if (existing == null || existing.Length == 0) {
				Logging.Instance.Warn($"EnsureSchemaSafe: empty schema → CreateDataBase(). Missing=[{missing}].");
				dbService.CreateDataBase(); // Neuanlage: einzige Situation, in der CreateDataBase zulässig ist
				return;
			}

			// Partial schema: only the missing tables - NO DROP, NO data loss.
			Logging.Instance.Warn($"EnsureSchemaSafe: existing database ({existing.Length} tables) is missing [{missing}] → CreateTables(missing), no DROP.");
			// Only the reported missing tables are created; existing tables and their rows stay as
			// they are.
			dbService.CreateTables(missing);
		}

		/// <summary>
		/// Returns true when the requested type, or its SQLite fallback, is now active. For
		/// example, an unreachable MySQL server leads to a recursive call with SQLite and silent
		/// false, and that call's result is returned. Plugins without database support keep their
		/// current database.
		/// </summary>
		public static bool ChangeDataBaseType(PluginContext properties, SQLType dbType, bool silent = false)
		{
			if (!Product.SupportDataBase(properties.Plugin))
				return false;

			// Runs first, so that a pending import from a previous installation lands in the
			// database that is about to be opened.
			DatabaseAutoUpdateFromPrevious(properties);

			TreeDataBase previousDataBase = properties.DataBase;
			TreeDataBase dataBase;

			try {
				switch (dbType) {
					case SQLType.SQLite:
						dataBase = GetDataBase(properties, dbType);
						// For SQLite, a null result is a plain failure with no further fallback.
						if (dataBase?.GetDbService() == null)
							return false;

						break;

					case SQLType.MySQL:
						// If there was an exception to connect on the data base, use the default local database
						try {
							dataBase = GetDataBase(properties, dbType, silent);
						}
						catch {
							return ChangeDataBaseType(properties, SQLType.SQLite, silent);
						}

						if (dataBase?.GetDbService() == null)
							return ChangeDataBaseType(properties, SQLType.SQLite, false);

						if (!dataBase.IsDatabaseAvalible) {
							if (!silent) {
								string message = Resources.DataBaseSettings_MySqlConnectFailMessage;
								MessageBox.Show(message, Resources.DataBaseSettings_MySqlDatabaseCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}

							return ChangeDataBaseType(properties, SQLType.SQLite, false);
						}

						break;

					default:
						throw new ArgumentOutOfRangeException(nameof(dbType), dbType, null);
				}

				// The new database is published before the old one is disposed.
				properties.DataBase = dataBase;

				// Disposal is skipped when the same instance came back, which would otherwise
				// close the database that was just installed.
				if (!ReferenceEquals(previousDataBase, dataBase)) {
					// Dispose previous database - stop Listener to Release Event Handlers
					DisposeDataBase(previousDataBase);
				}

				properties.SQLType = dbType;
				properties.Config.DataBase.SQLType = properties.SQLType.ToString();
				properties.Config.Properties.Explorer.SetUseSharedColorsIcons(properties.Config.Explorer.UseSharedColorsIcons);

				string cachePath;
				// With MySQL and the TeamWork option on, the cache path stored in the shared
				// database wins and the local config is the fallback. Otherwise the local config
				// is used, with PluginPaths.DefaultCache as the fallback.
				if (properties.Config.Explorer.UseTeamWorkCachePath && properties.SQLType == SQLType.MySQL) {
					cachePath = properties.DataBase.GetOption(OptionId.cache);
					if (string.IsNullOrWhiteSpace(cachePath))
						cachePath = properties.Config.Properties.Explorer.GetCache();
				}
				else {
					cachePath = properties.Config.Properties.Explorer.GetCache();
					if (string.IsNullOrWhiteSpace(cachePath))
						cachePath = PluginPaths.DefaultCache;
				}

				// SetPathToCache may change cachePath through ref. On true, the resulting path is
				// stored in the config and UpdateDataBasePathToCache runs without copying, so only
				// the TeamWork option may be updated.
				if (properties.Paths.SetPathToCache(ref cachePath, checkIsEquals: false)) {
					PluginPaths.CreateCacheDirectory(true);
					properties.Config.Properties.Explorer.SetCache(cachePath);
					UpdateDataBasePathToCache(properties, cachePath, copy: false);
				}
				else {
					PluginPaths.CreateCacheDirectory(true);
				}

				// A listener is attached only when the database does not already have one.
				if (properties.DataBase != null && properties.DataBase.DbListener == null)
					properties.DataBase.DbListener = new DataBaseListener(properties, 10000);

				// With forceBackup true, a backup runs on every switch regardless of the enable
				// flag and the interval; it runs in the background, and unchanged data is still
				// skipped by fingerprint.
				BackUpDataBase(properties, properties.DataBase.GetDbService(), false, true);
			}
			catch (DatabaseMaintenanceLockException) {
				throw;
			}
			catch (Exception e) {
				MessageBox.Show(e.Message, Resources.DataBaseSettings_UpdateDatabaseCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

				if (dbType != SQLType.SQLite)
					return ChangeDataBaseType(properties, SQLType.SQLite, false);

				return false;
			}

			var changedDbService = properties.DataBase?.GetDbService();
			if (changedDbService != null) {
				// Removing the handler before adding it keeps a single subscription when the same
				// service is switched to again.
				changedDbService.BeforeUpdateDataBase -= properties.DataBase_BeforeUpdateDataBase;
				changedDbService.BeforeUpdateDataBase += properties.DataBase_BeforeUpdateDataBase;
			}

			return true;
		}

		/// <summary>
		/// Cleans up a replaced data base - stops its listener and releases the DbService connection(s).
		/// </summary>
		private static void DisposeDataBase(TreeDataBase dataBase)
		{
			// The listener is stopped first, then the file operations queue gets up to 30000 ms
			// before the service is disposed; an error in one step is logged and does not stop the
			// next.
			if (dataBase == null)
				return;

			try {
				dataBase.DbListener?.Dispose();
			}
			catch (Exception e) {
				Logging.Instance.Error(e, "DisposeDataBase: DbListener dispose failed.");
			}

			try {
				// File operations queue must drain before disposing the connection
				if (!dataBase.WaitFileOperations(30000))
					Logging.Instance.Warn("DisposeDataBase: file operations queue did not finish in time - some database updates may be incomplete.");

				dataBase.GetDbService()?.Dispose();
			}
			catch (Exception e) {
				Logging.Instance.Error(e, "DisposeDataBase: DbService dispose failed.");
			}
		}

		/// <summary>
		/// Imports once from a previous version. The INI key names an SQLite file, and the key is
		/// deleted before importing, so the import is not repeated even if it fails. Data is copied
		/// only into a target whose directory table has no nodes, and MySQL credentials from the
		/// INI fill only blank config fields.
		/// </summary>
		private static void DatabaseAutoUpdateFromPrevious(PluginContext properties)
		{
			string fileName = null;
			var settingsFile = properties.Paths.CommonSettingsIniFile;

			if (File.Exists(settingsFile))
				fileName = IniSettings.GetIniSetting(settingsFile, "Update", "SQLiteForUpdate", "");

			// File.Exists returns false for null or an empty string, so a missing INI file or an
			// empty key ends the method.
			if (File.Exists(fileName)) {
				IniSettings.DelIniSetting(settingsFile, "Update", "SQLiteForUpdate");
				TreeDataBase dataBase = GetDataBase(properties, SQLType.SQLite);

				// Only update if the table is empty
				if (dataBase != null && dataBase.GetNumNodes(Tables.directory) == 0) {
					var connector = new SQLiteConnector(fileName, createIfMissing: true);
					if (connector.IsDatabaseAvalible) {
						var dbServiceAux = new SQLiteService(connector);
						VelroRen.Core.Services.Updater.Version2.Update(dataBase.GetDbService(), dbServiceAux);
						dataBase.UpdateDataBase(false);
						dbServiceAux.Dispose();
					}
				}

				// Get MySql info if not empty
				if (string.IsNullOrWhiteSpace(properties.Config.DataBase.Host))
					properties.Config.DataBase.Host = IniSettings.GetIniSetting(settingsFile, "Update", "Host", "");
				if (string.IsNullOrWhiteSpace(properties.Config.DataBase.Port))
					properties.Config.DataBase.Port = IniSettings.GetIniSetting(settingsFile, "Update", "Port", "");
				if (string.IsNullOrWhiteSpace(properties.Config.DataBase.User))
					properties.Config.DataBase.User = IniSettings.GetIniSetting(settingsFile, "Update", "User", "");
				if (string.IsNullOrWhiteSpace(properties.Config.DataBase.Password))
					properties.Config.DataBase.Password = IniSettings.GetIniSetting(settingsFile, "Update", "Password", "");

				// Only update if the table is empty
				dataBase = GetDataBase(properties, SQLType.MySQL, true);

				if (dataBase != null && dataBase.GetNumNodes(Tables.directory) == 0) {
					string dbHost = IniSettings.GetIniSetting(settingsFile, "Update", "Host", "");
					string dbPort = IniSettings.GetIniSetting(settingsFile, "Update", "Port", "");
					string dbUser = IniSettings.GetIniSetting(settingsFile, "Update", "User", "");
					string dbPassword = IniSettings.GetIniSetting(settingsFile, "Update", "Password", "");
					string dbName = Product.GetDatabaseName(properties.Plugin, "prinotix_");
					// Every underscore, together with any digits right after it, is removed; for
					// example "prinotix_12" becomes "prinotix". The source is opened under this
					// reduced name, while the target keeps the full name.
					dbName = Regex.Replace(dbName, @"_\d*", string.Empty);

					MySqlService dbServiceAux = null;

					try {
						var connector = new VelroRen.Core.Connectors.MySqlConnector(dbHost, dbPort, dbUser, dbPassword, dbName, false);
						if (connector.IsDatabaseAvalible) {
							dbServiceAux = new MySqlService(connector);
						}
					}
					catch (Exception e) {
						Logging.Instance.Error(e);
					}

					if (dbServiceAux != null) {
						// Update
						VelroRen.Core.Services.Updater.Version2.Update(dataBase.GetDbService(), dbServiceAux);
						dataBase.UpdateDataBase(false);
						dbServiceAux.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Backs up the data base into the configured backup directory.
		/// forceBackup=true creates a backup even when backups are disabled or the last one is younger than the configured interval.
		/// </summary>
		public static void BackUpDataBase(PluginContext properties, DbService dataBase, bool forceBackup = false, bool inBackground = false)
		{
			// A null service or disabled backups without forceBackup return silently.
			if (!Product.SupportDataBase(properties.Plugin))
				return;

			bool backUpEnabled = forceBackup || properties.Config.DataBase.BackupDbEnable;
			if (!backUpEnabled || dataBase == null)
				return;

			string defaultBackupDirectory = properties.Paths.DbBackup;
			string dataBaseDirectory = defaultBackupDirectory;

			// A blank configured path, and later an illegal one, is replaced by the default
			// directory in both the local variable and the config.
			if (string.IsNullOrWhiteSpace(properties.Config.DataBase.BackupDbPath))
				properties.Config.DataBase.BackupDbPath = defaultBackupDirectory;
			else
				dataBaseDirectory = properties.Config.DataBase.BackupDbPath;

			if (!AssetPath.IsLegalPath(dataBaseDirectory)) {
				dataBaseDirectory = defaultBackupDirectory;
				properties.Config.DataBase.BackupDbPath = defaultBackupDirectory;
			}

			// timeInterval is compared in hours below; storedBackUpsNum is the number of old
			// backups kept when trimming.
			int timeInterval = properties.Config.DataBase.BackupDbTime;
			int storedBackUpsNum = properties.Config.DataBase.BackupDbStore;

			string dataBaseFileLastNameFix;

			// missing directory => default backup directory
			if (!Directory.Exists(dataBaseDirectory)) {
				try {
					DirectoryInfo directoryInfo = Directory.CreateDirectory(dataBaseDirectory);
					if (!directoryInfo.Exists) {
						directoryInfo = Directory.CreateDirectory(defaultBackupDirectory);
						dataBaseDirectory = defaultBackupDirectory;
					}

					if (!directoryInfo.Exists)
						return;
				}
				catch {
					DirectoryInfo defaultDirectoryInfo = Directory.CreateDirectory(defaultBackupDirectory);
					dataBaseDirectory = defaultBackupDirectory;
					properties.Config.DataBase.BackupDbPath = defaultBackupDirectory;
					if (!defaultDirectoryInfo.Exists)
						return;
				}
			}

			// MySQL services produce ".sql" backups and all other services ".db"; the name prefix
			// comes from DataBasePath in both cases.
			string backupExtension = dataBase is MySqlService ? ".sql" : ".db";
			dataBaseFileLastNameFix = Path.GetFileNameWithoutExtension(properties.Paths.DataBasePath);

			FileInfo lastBackupDbFile = null;
			FileInfo[] storedBackUps = new DirectoryInfo(dataBaseDirectory).GetFiles(dataBaseFileLastNameFix + "*.backup**" + backupExtension);

			if (storedBackUps.Length > 0) {
				// Sorting by creation time makes Last the newest backup and puts the oldest first,
				// which is the order RemoveOldBackUps relies on.
				List<FileInfo> dataBaseBackUpFiles = storedBackUps.OrderBy(x => x.CreationTime).ToList();
				lastBackupDbFile = dataBaseBackUpFiles.Last();

				// Default behaviour: skip if last backup is younger than the configured interval
				// Forced backup (forceBackup=true): skip this check and always create a new backup
				if (!forceBackup) {
					// The fingerprint file is touched on unchanged backups, so its time counts as well.
					DateTime referenceTime = lastBackupDbFile.CreationTime;
					var fingerprintAux = new FileInfo(GetBackupFingerprintFile(lastBackupDbFile.FullName));
					if (fingerprintAux.Exists && fingerprintAux.LastWriteTime > referenceTime)
						referenceTime = fingerprintAux.LastWriteTime;

					// Example: with an interval of 24, a reference time 10 hours back gives 10 <=
					// 24, so the method returns without a backup.
					if ((DateTime.Now - referenceTime).TotalHours <= timeInterval)
						return;

					// Trimming runs before the new file is added and only when the backup is not
					// forced, so storedBackUpsNum + 1 files can exist afterwards.
					RemoveOldBackUps(dataBaseBackUpFiles, storedBackUpsNum); // Trim OLD backup files
				}
			}

			string backupName = AssetPath.Combine(dataBaseDirectory, dataBaseFileLastNameFix);
			// The result has the form "<name>.backup.yyyy-MM-dd-HH-mm.db-version-<version>"; the
			// extension is appended by the callers below.
			backupName = backupName + DateTime.Now.ToString(".backup.yyyy-MM-dd-HH-mm") + ".db-version-" + dataBase.DbVersion;

			if (inBackground) {
				ThreadPool.QueueUserWorkItem( o => {
					try {
						BackUpDataBaseIfChanged(dataBase, backupName + backupExtension, lastBackupDbFile);
					}
					catch (Exception e) {
						Logging.Instance.Error(e);
					}
				});
			}
			else {
				try {
					BackUpDataBaseIfChanged(dataBase, backupName + backupExtension, lastBackupDbFile);
				}
				catch (Exception e) {
					Logging.Instance.Error(e);
				}
			}
		}

		/// <summary>
		/// Writes the backup into a temporary file and publishes it only when the data changed since the last backup.
		/// </summary>
		private static void BackUpDataBaseIfChanged(DbService dataBase, string backupFile, FileInfo lastBackupDbFile)
		{
			// The temp folder lies inside the backup directory, so the final move stays within the
			// same volume.
			string backupDirectory = Path.GetDirectoryName(backupFile) ?? string.Empty;
			string backupExtension = Path.GetExtension(backupFile);
			string tempDir = Path.Combine(backupDirectory, BackupTempFolder);
			Directory.CreateDirectory(tempDir);
			CleanupStaleTempBackups(tempDir);

			// The GUID keeps temp names unique when several backups run at the same time.
			string tempFile = Path.Combine(tempDir, Path.GetFileNameWithoutExtension(backupFile) + "." + Guid.NewGuid().ToString("N") + backupExtension);
			string lastFingerprint = null;
			// A fingerprint is read only for an existing, non-empty last backup; otherwise it
			// stays null, the callback answers false and the backup is written.
			if (lastBackupDbFile != null) {
				lastBackupDbFile.Refresh();
				if (lastBackupDbFile.Exists && lastBackupDbFile.Length > 0)
					lastFingerprint = TryReadFingerprint(GetBackupFingerprintFile(lastBackupDbFile.FullName));
			}

			BackupOutcome outcome;

			try {
				// The callback reports whether the connector's fingerprint equals the stored one,
				// using an exact ordinal comparison.
				outcome = dataBase.DbConnector.BackupDatabaseIfChanged(
					tempFile,
					fingerprint => lastFingerprint != null && string.Equals(lastFingerprint, fingerprint, StringComparison.Ordinal));
			}
			catch (Exception e) {
				Logging.Instance.Error(e);
				TryDeleteFile(tempFile);
				return;
			}

			// Touching the fingerprint makes the interval check in BackUpDataBase count this
			// skipped run as a fresh backup.
			if (outcome.IsSkipped) {
				TryDeleteFile(tempFile);

				// Unchanged data: refresh the fingerprint file timestamp (see BackUpDataBase).
				string fingerprintFileAux = GetBackupFingerprintFile(lastBackupDbFile.FullName);
				try {
					File.SetLastWriteTime(fingerprintFileAux, DateTime.Now);
				}
				catch (Exception e) {
					Logging.Instance.Warn("Failed to touch '" + fingerprintFileAux + "': " + e.Message);
				}

				Logging.Instance.Info("Database backup skipped: data unchanged since '" + lastBackupDbFile.Name + "'.");
				return;
			}

			// Validate before the file becomes visible as a backup.
			var tempFileInfo = new FileInfo(tempFile);
			// An empty or missing temp file never becomes a visible backup.
			if (!tempFileInfo.Exists || tempFileInfo.Length == 0) {
				Logging.Instance.Error("Database backup produced no data: '" + tempFile + "'.");
				TryDeleteFile(tempFile);
				return;
			}

			// MoveToFreeName logs its own failure; the temp file is then removed.
			string finalFile = MoveToFreeName(tempFile, backupFile);
			if (finalFile == null) {
				TryDeleteFile(tempFile);
				return;
			}

			// Fingerprint LAST - only on a valid backup.
			if (outcome.Fingerprint == null)
				return;

			// A backup without a fingerprint file cannot be matched next time, so the next run
			// writes a full backup.
			try {
				File.WriteAllText(GetBackupFingerprintFile(finalFile), outcome.Fingerprint);
			}
			catch (Exception e) {
				Logging.Instance.Warn("Failed to write backup fingerprint for '" + finalFile + "': " + e.Message);
			}
		}

		/// <summary>
		/// Moves the temporary backup to the first free name derived from the backup name.
		/// </summary>
		private static string MoveToFreeName(string tempFile, string backupFile)
		{
			// Candidate names are the exact name, then the name plus "-ss" (the current second),
			// then that name with suffixes -2 to -20: 21 names in all.
			string extension = Path.GetExtension(backupFile);
			string baseName = backupFile.Substring(0, backupFile.Length - extension.Length);
			string baseNameAlt = baseName + DateTime.Now.ToString("-ss");

			List<string> candidates = new List<string> { backupFile, baseNameAlt + extension };
			for (int number = 2; number <= 20; number++)
				candidates.Add($"{baseNameAlt}-{number}{extension}");

			foreach (string candidate in candidates) {
				if (File.Exists(candidate))
					continue;
				try {
					File.Move(tempFile, candidate);
					return candidate;
				}
				catch (IOException) when (File.Exists(candidate)) {
					// candidate created meanwhile
				}
				catch (Exception e) {
					Logging.Instance.Error("Failed to move backup '" + tempFile + "' to '" + candidate + "': " + e.Message);
					return null;
				}
			}

			Logging.Instance.Error("No free backup name for '" + backupFile + "'.");
			return null;
		}

		/// <summary>
		/// Removes stale temp backups (&gt; 1 day) left by killed processes. Fresh files of concurrently running plugins are left untouched.
		/// </summary>
		private static void CleanupStaleTempBackups(string tempDir)
		{
			try {
				foreach (FileInfo staleTemp in new DirectoryInfo(tempDir).GetFiles()) {
					if ((DateTime.Now - staleTemp.LastWriteTime).TotalDays > 1)
						TryDeleteFile(staleTemp.FullName);
				}
			}
			catch (Exception e) {
				Logging.Instance.Warn("Failed to clean up '" + tempDir + "': " + e.Message);
			}
		}

		/// <summary>
		/// Logs instead of throwing, so cleanup never breaks off the backup flow.
		/// </summary>
		private static void TryDeleteFile(string file)
		{
			try {
				if (File.Exists(file))
					File.Delete(file);
			}
			catch (Exception e) {
				Logging.Instance.Error("Failed to delete '" + file + "': " + e.Message);
			}
		}

		/// <summary>
		/// Trimming removes surrounding whitespace before the ordinal comparison; read errors count
		/// as having no fingerprint.
		/// </summary>
		private static string TryReadFingerprint(string fingerprintFile)
		{
			try {
				return File.Exists(fingerprintFile)
					? File.ReadAllText(fingerprintFile).Trim()
					: null;
			}
			catch (Exception e) {
				Logging.Instance.Warn("Failed to read backup fingerprint '" + fingerprintFile + "': " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// The ".fingerprint" suffix keeps the file out of the backup search pattern, which ends in
		/// the backup extension.
		/// </summary>
		private static string GetBackupFingerprintFile(string backupFile)
		{
			return backupFile + ".fingerprint";
		}

		/// <summary>
		/// Removes the oldest backups (and their fingerprints) beyond the configured number.
		/// </summary>
		private static void RemoveOldBackUps(IList<FileInfo> filesList, int maxBackupsNum)
		{
			// Example: with 7 files and a maximum of 5, indexes 0 and 1, the two oldest, are
			// deleted together with their fingerprints. With a maximum of 0, every listed file is
			// deleted.
			if (filesList.Count <= maxBackupsNum)
				return;

			int removeCount = filesList.Count - maxBackupsNum;
			for (int idx = 0; idx < removeCount; ++idx) {
				FileInfo fileInfo = filesList[idx];
				try {
					fileInfo.Delete();
					string fingerprintFile = GetBackupFingerprintFile(fileInfo.FullName);
					if (File.Exists(fingerprintFile))
						File.Delete(fingerprintFile);
				}
				catch (Exception) {
					// files that cannot be deleted are skipped
				}
			}
		}

		/// <summary>
		/// Resolve data base path to cache
		/// </summary>
		public static bool UpdateDataBasePathToCache(PluginContext properties, string previousCachePath, bool copy = true, bool updateTeamWorkPath = true)
		{
			// With copy set, the old cache contents are moved to the configured cache on a
			// foreground thread that is started and not awaited, so the return value does not
			// reflect whether the move finished.
			if (copy && !AssetPath.IsPathEquals(previousCachePath, properties.Config.Properties.Explorer.GetCache()) && Directory.Exists(previousCachePath)) {
				if (!DirectoryEx.CreateDirectory(properties.Config.Properties.Explorer.GetCache(), false))
					return false;

				var dataToProcess = new[] {
					new NameMapping(previousCachePath, properties.Config.Properties.Explorer.GetCache())
				};

				var processFiles = new FileProcess(dataToProcess, default(FileProcess.Options));

				var thread = new Thread(() => { processFiles.MoveDirectory(); }) { IsBackground = false, Priority = ThreadPriority.BelowNormal };
				thread.Start();
			}

			if (updateTeamWorkPath) {
				// Returns true only when the shared option already equals the local cache path, or
				// when UpdateOption succeeds for a mapped or network drive; local drives return
				// false.
				if (properties.SQLType != SQLType.MySQL)
					return false; // TeamWork settings are stored only in the shared database

				string teamWorkDataBase = properties.DataBase.GetOption(OptionId.cache);

				if (AssetPath.IsPathEquals(teamWorkDataBase, properties.Config.Properties.Explorer.GetCache()))
					return true;

				Drive.Type typeOfCachePath = Drive.GetDriveType(properties.Config.Properties.Explorer.GetCache());
				if (typeOfCachePath.HasAnyEnum(Drive.Type.Mapped, Drive.Type.Network))
					return properties.DataBase.UpdateOption(properties.Config.Properties.Explorer.GetCache(), OptionId.cache);
			}

			return false;
		}
	}
}
