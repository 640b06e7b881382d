/*
 * Finds SQLite database files left by earlier plugin installations, imports one of them or a
 * user-picked file into the active SQLite database, and handles the Preferences form's other
 * database actions: table copy, path conversion, restore and optimization. Discovery gathers
 * candidate version years from folder names and environment variables, locates each version's
 * config file, and reads its SQLiteDirectory setting, falling back to the config's own folder.
 * Import checks the active backend, the source file and its validity, asks for confirmation, then
 * restores under a progress display and raises DatabaseRestored. The apply button runs database
 * change, path conversion and table copy in that order, then optimizes when the backend differs
 * from the one last optimized. Optimization progress arrives from another thread and is
 * deduplicated through _lastDatabaseProgress before being marshalled to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Prinotix;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Database;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Settings;
using Prinotix.Shared;
using VelroRen.Core.Connectors;

namespace Prinotix.Manager.Forms
{
	using Localization = Prinotix.Manager.Localization.Properties.Resources;
	using Logging = Prinotix.Proxy.Logging;
	using MySqlConnector = VelroRen.Core.Connectors.MySqlConnector;

	public sealed partial class PreferencesForm : MetroForm
	{
		/// <summary>
		/// ProjectManager_4 sources are collected before ProjectManager_3 ones, and the result
		/// keeps that order, because GroupBy yields groups in order of first appearance.
		/// </summary>
		private IEnumerable<SQLiteImportSource> FindSQLiteImportSources()
		{
			List<SQLiteImportSource> sources = new List<SQLiteImportSource>();
			FindProjectManager4ImportSources(sources);
			FindProjectManager3ImportSources(sources);

			// Duplicates are dropped only when plugin, version and normalized full path all match.
			// The tuple compares strings with default ordinal equality, so two paths differing
			// only in letter case stay separate entries.
			return sources
				.GroupBy(source => (Plugin: source.Plugin, source.MaxVersion, Database: Path.GetFullPath(source.DatabasePath)))
				.Select((group) => group.First());
		}

		/// <summary>
		/// Each ProjectManager_4 installation has its own year-named folder under the AppData root,
		/// and its config file comes from PluginPaths rather than being searched for.
		/// </summary>
		private void FindProjectManager4ImportSources(List<SQLiteImportSource> sources)
		{
			string pmm4Root = Path.Combine(PluginPaths.AppDataFolder, "ProjectManager_4");

			if (!Directory.Exists(pmm4Root))
			{
				return;
			}

			foreach (string installationPath in Directory.EnumerateDirectories(pmm4Root))
			{
				// The pattern is anchored at both ends, so a folder name with any extra prefix or
				// suffix is skipped. A name made of the fixed prefix and 2024 yields version 2024,
				// in any letter case.
				Match match = Regex.Match(Path.GetFileName(installationPath), @"^3ds Max (?<year>\d{4})$", RegexOptions.IgnoreCase);

				if (!match.Success || !int.TryParse(match.Groups["year"].Value, out int legacySQLite))
				{
					continue;
				}

				PluginPaths paths = new PluginPaths(Plugin.ProjectManager_4, legacySQLite);
				TryAddSQLiteImportSource(sources, paths, legacySQLite, paths.ConfigFile);
			}
		}

		/// <summary>
		/// ProjectManager_3 has no per-version folders of its own, so versions are guessed from
		/// elsewhere. When FindProjectManager3Config returns null, TryAddSQLiteImportSource adds
		/// nothing for that version.
		/// </summary>
		private void FindProjectManager3ImportSources(List<SQLiteImportSource> sources)
		{
			foreach (int legacySQLite in FindPotentialMaxVersions())
			{
				string configFile = FindProjectManager3Config(legacySQLite);
				PluginPaths paths = new PluginPaths(Plugin.ProjectManager_3, legacySQLite);
				TryAddSQLiteImportSource(sources, paths, legacySQLite, configFile);
			}
		}

		/// <summary>
		/// Unions three hints of installed versions: startup-script subfolders, per-user
		/// "&lt;year&gt; - 64bit" folders and environment variable names. The HashSet keeps each
		/// year once. Only the environment scan is guarded; directory enumeration errors propagate
		/// to the caller.
		/// </summary>
		private IEnumerable<int> FindPotentialMaxVersions()
		{
			HashSet<int> maxVersions = new HashSet<int>();
			// This pattern is unanchored, unlike the others. A folder named "v2023x" yields 2023,
			// and a name with two four-digit runs yields the first one.
			Regex yearRegex = new Regex(@"(?<year>\d{4})", RegexOptions.IgnoreCase);

			string startupScriptsRoot = Path.Combine(PluginPaths.AppDataFolder, "data", "startup");

			if (Directory.Exists(startupScriptsRoot))
			{
				foreach (string directory in Directory.EnumerateDirectories(startupScriptsRoot))
				{
					Match match = yearRegex.Match(Path.GetFileName(directory));

					if (match.Success && int.TryParse(match.Groups["year"].Value, out int maxVersion))
					{
						maxVersions.Add(maxVersion);
					}
				}
			}

			string maxRoot = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Autodesk", "3dsMax");

			if (Directory.Exists(maxRoot))
			{
				foreach (string installationPath in Directory.EnumerateDirectories(maxRoot))
				{
					// The \s* on both sides of the dash accepts both "2023 - 64bit" and
					// "2023-64bit".
					Match match = Regex.Match(Path.GetFileName(installationPath), @"^(?<year>\d{4})\s*-\s*64bit$", RegexOptions.IgnoreCase);

					if (match.Success && int.TryParse(match.Groups["year"].Value, out int maxVersion))
					{
						maxVersions.Add(maxVersion);
					}
				}
			}

			try
			{
				foreach (var variable in System.Environment.GetEnvironmentVariables().Keys)
				{
					Match match = Regex.Match(variable?.ToString() ?? string.Empty, @"^ADSK_3DSMAX_x64_(?<year>\d{4})$", RegexOptions.IgnoreCase);

					if (match.Success && int.TryParse(match.Groups["year"].Value, out int maxVersion))
					{
						maxVersions.Add(maxVersion);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
			}

			// Sorted ascending, so sources for older versions are added first.
			return maxVersions.OrderBy((version) => version);
		}

		/// <summary>
		/// Tries two plugin roots in turn: the one named in the version's install script, then the
		/// user's additional-scripts folder plus Prinotix\ProjectManager_3. Returns null when
		/// neither holds the config. A null root yields a null path, and File.Exists(null) is
		/// false, so it falls through.
		/// </summary>
		private string FindProjectManager3Config(int maxVersion)
		{
			string installScript = Path.Combine(PluginPaths.AppDataFolder, "data", "startup", maxVersion.ToString(), string.Format("PrinotixInstall-{0}.ms", Plugin.ProjectManager_3));
			string pluginRoot = ReadLegacyPluginRoot(installScript);
			string configFile = BuildPluginConfigPath(pluginRoot, Plugin.ProjectManager_3);

			if (File.Exists(configFile))
			{
				return configFile;
			}

			string userScriptsPath = GetLegacyUserScriptsPath(maxVersion);
			pluginRoot = string.IsNullOrWhiteSpace(userScriptsPath) ? null : Path.Combine(userScriptsPath, "Prinotix", "ProjectManager_3");
			configFile = BuildPluginConfigPath(pluginRoot, Plugin.ProjectManager_3);

			return File.Exists(configFile) ? configFile : null;
		}

		/// <summary>
		/// Reads only the first non-blank line and takes the text after its first '='. For example,
		/// root = @"D:\Tools\PM3"; becomes @"D:\Tools\PM3"; after the split, then loses the ';',
		/// spaces, '@' and quotes to give D:\Tools\PM3. The value is returned only if that
		/// directory exists.
		/// </summary>
		private string ReadLegacyPluginRoot(string installScript)
		{
			if (!File.Exists(installScript))
			{
				return null;
			}

			try
			{
				string script = File.ReadLines(installScript).FirstOrDefault((line) => !string.IsNullOrWhiteSpace(line));

				if (string.IsNullOrWhiteSpace(script))
				{
					return null;
				}

				int separatorIndex = script.IndexOf('=');

				// An '=' as the last character leaves nothing to parse.
				if (separatorIndex < 0 || separatorIndex == script.Length - 1)
				{
					return null;
				}

				string value = script.Substring(separatorIndex + 1).Trim().TrimEnd(';').Trim().Trim('@', '"');

				return Directory.Exists(value) ? value : null;
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex, installScript);
				return null;
			}
		}

		/// <summary>
		/// Chooses which ini holds the additional-scripts path. When InstallSettings.ini sets
		/// UseUserProfiles to anything but 1 (its default), the ini in the install folder is used;
		/// otherwise it is the per-user ini under LocalAppData for that year. Any failure is logged
		/// and yields null.
		/// </summary>
		private string GetLegacyUserScriptsPath(int maxVersion)
		{
			try
			{
				string installationPath = GetMaxInstallRoot(maxVersion);
				string iniFile = null;

				if (!string.IsNullOrWhiteSpace(installationPath))
				{
					int useUserProfiles = IniSettings.GetIniSettingType<int>(Path.Combine(installationPath, "InstallSettings.ini"), "Least User Privilege", "UseUserProfiles", 1);

					if (useUserProfiles != 1)
					{
						iniFile = Path.Combine(installationPath, "3dsmax.ini");
					}
				}

				if (string.IsNullOrWhiteSpace(iniFile))
				{
					iniFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Autodesk", "3dsMax", string.Format("{0} - 64bit", maxVersion), "ENU", "3dsmax.ini");
				}

				if (!File.Exists(iniFile))
				{
					return null;
				}

				return IniSettings.GetIniSetting(iniFile, "Directories", "Additional Scripts", "");
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Looks in the process environment first, then the user scope, then the machine scope.
		/// Returns null or an empty value when none is set, and GetLegacyUserScriptsPath treats
		/// that as absent.
		/// </summary>
		private string GetMaxInstallRoot(int maxVersion)
		{
			string environmentVariableName = string.Format("ADSK_3DSMAX_x64_{0}", maxVersion);
			string value = System.Environment.GetEnvironmentVariable(environmentVariableName);

			if (!string.IsNullOrWhiteSpace(value))
			{
				return value;
			}

			try
			{
				value = System.Environment.GetEnvironmentVariable(environmentVariableName, EnvironmentVariableTarget.User);

				if (string.IsNullOrWhiteSpace(value))
				{
					value = System.Environment.GetEnvironmentVariable(environmentVariableName, EnvironmentVariableTarget.Machine);
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
			}

			return value;
		}

		/// <summary>
		/// For root X and ProjectManager_3 this gives X\Settings\ProjectManager_3.config; a blank
		/// root gives null.
		/// </summary>
		private string BuildPluginConfigPath(string pluginRoot, Plugin plugin)
		{
			return string.IsNullOrWhiteSpace(pluginRoot) ? null : Path.Combine(pluginRoot, "Settings", plugin + ".config");
		}

		/// <summary>
		/// Adds a source only when a database file was actually found, so the caller never sees
		/// entries without a file.
		/// </summary>
		private void TryAddSQLiteImportSource(List<SQLiteImportSource> sources, PluginPaths paths, int maxVersion, string configFile)
		{
			string databasePath = ResolveSQLiteDatabasePath(configFile, paths);

			if (!string.IsNullOrWhiteSpace(databasePath))
			{
				sources.Add(new SQLiteImportSource
				{
					Plugin = paths.Plugin,
					MaxVersion = maxVersion,
					DatabasePath = databasePath
				});
			}
		}

		/// <summary>
		/// Tries the SQLiteDirectory named in the XML config first, keeping it only if the
		/// resulting database file exists. Otherwise, or when the XML fails to load, it points
		/// paths at the config's own folder. SetDataBasePath mutates the PluginPaths instance, so
		/// the final call overrides the first.
		/// </summary>
		private string ResolveSQLiteDatabasePath(string configFile, PluginPaths paths)
		{
			if (string.IsNullOrWhiteSpace(configFile) || !File.Exists(configFile))
			{
				return null;
			}

			string parentPath = Path.GetDirectoryName(configFile);

			try
			{
				XmlDocument document = new XmlDocument();
				document.Load(configFile);

				// The leading // finds the element at any depth; only the first match is used.
				string configuredDirectory = document.SelectSingleNode("//DataBase/SQLiteDirectory")?.InnerText?.Trim();

				if (!string.IsNullOrWhiteSpace(configuredDirectory))
				{
					paths.SetDataBasePath(configuredDirectory);

					if (File.Exists(paths.DataBasePath))
					{
						return paths.DataBasePath;
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex, configFile);
			}

			paths.SetDataBasePath(parentPath);

			return File.Exists(paths.DataBasePath) ? paths.DataBasePath : null;
		}

		/// <summary>
		/// Prefers the path of the live SQLite connector, falls back to the configured path, and
		/// may return null.
		/// </summary>
		private string GetActiveSQLiteDatabasePath()
		{
			if (_properties?.DataBase?.GetDbService()?.DbConnector is SQLiteConnector connector)
			{
				return connector.DatabasePath;
			}

			return _properties?.Paths?.DataBasePath;
		}

		/// <summary>
		/// Only picks the file; all checks happen in ImportSQLiteDatabase.
		/// </summary>
		private void ImportSQLiteFromFileMenuItem_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.CheckFileExists = true;
				dialog.Multiselect = false;
				dialog.Filter = Localization.Preferences_SQLiteDatabaseFilter;
				dialog.Title = Localization.Preferences_SelectSQLiteDatabaseTitle;

				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					ImportSQLiteDatabase(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// The Tag holds the discovered source; items without one are ignored.
		/// </summary>
		private void ImportSQLiteFromInstallationMenuItem_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem menuItem && menuItem.Tag is SQLiteImportSource source)
			{
				ImportSQLiteDatabase(source.DatabasePath);
			}
		}

		/// <summary>
		/// Checks run cheapest first: backend type, file existence, same-file guard, then opening
		/// and validating the source, all before the user is asked anything.
		/// </summary>
		private void ImportSQLiteDatabase(string sourceDatabasePath)
		{
			if (_properties.SQLType != SQLType.SQLite)
			{
				MessageBox.Show(this, Localization.Preferences_ActiveSQLiteRequiredMessage, Localization.Preferences_ImportDatabaseMenuCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			if (string.IsNullOrWhiteSpace(sourceDatabasePath) || !File.Exists(sourceDatabasePath))
			{
				MessageBox.Show(this, Localization.Preferences_SQLiteDatabaseNotFoundMessage, Localization.Preferences_ImportDatabaseFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			string currentDatabasePath = GetActiveSQLiteDatabasePath();

			// Stops a file from being imported over itself.
			if (AssetPath.IsPathEquals(sourceDatabasePath, currentDatabasePath))
			{
				MessageBox.Show(this, Localization.Preferences_SameDatabaseFileMessage, Localization.Preferences_ImportDatabaseMenuCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			SQLiteConnector sourceConnector = new SQLiteConnector(sourceDatabasePath, true);

			if (!sourceConnector.IsDatabaseAvalible || !SQLiteConnector.CheckDatabase(sourceConnector, true))
			{
				MessageBox.Show(this, Localization.Preferences_InvalidSQLiteDatabaseMessage, Localization.Preferences_ImportDatabaseFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Arguments in order: current database size, source path, source size.
			string message = string.Format(
				Localization.Preferences_ImportSQLiteConfirmMessage,
				GetDatabaseFileSize(currentDatabasePath),
				sourceDatabasePath,
				GetDatabaseFileSize(sourceDatabasePath));

			if (MessageBox.Show(this, message, Localization.Preferences_ImportDatabaseMenuCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}

			// Set inside the lambda below. If the restore throws, the catch returns before these
			// are read.
			bool isSuccess = false;
			string failureReason = null;

			try
			{
				RunWithDatabaseProgress(Localization.Preferences_ImportSQLiteProgressLabel, () => isSuccess = RestoreDataBaseForm.RestoreSQLiteDatabase(sourceDatabasePath, _properties, out failureReason));
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
				MessageBox.Show(this, ex.Message, Localization.Preferences_ImportDatabaseFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (!isSuccess)
			{
				MessageBox.Show(this, string.Format(Localization.Preferences_ImportSQLiteFailedMessage, failureReason), Localization.Preferences_ImportDatabaseFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The tree refresh flag and DatabaseRestored are raised only after a successful
			// restore.
			UpdateTreeView = true;
			DatabaseRestored?.Invoke(this, EventArgs.Empty);
			MessageBox.Show(this, string.Format(Localization.Forms_RestoreSuccess, SQLType.SQLite), Localization.Preferences_ImportDatabaseMenuCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// A missing or blank path reports size zero instead of throwing, so the confirmation text
		/// can always be built.
		/// </summary>
		private string GetDatabaseFileSize(string databasePath)
		{
			if (string.IsNullOrWhiteSpace(databasePath) || !File.Exists(databasePath))
			{
				return Strings.FormatSize(0);
			}

			return Strings.FormatSize((ulong)new FileInfo(databasePath).Length);
		}

		/// <summary>
		/// Both import items live in this menu but have their own Click handlers, so they are
		/// ignored here. Other items behave like radio buttons: every other item is unchecked
		/// first.
		/// </summary>
		private void contextMenuCopyDbTable_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == _importSQLiteFromFileMenuItem || e.ClickedItem == _importSQLiteFromInstallationsMenuItem)
			{
				return;
			}

			foreach (object item in contextMenuCopyDbTable.Items)
			{
				if (item is ToolStripMenuItem menuItem && menuItem != e.ClickedItem)
				{
					menuItem.Checked = false;
				}
			}

			if (!(e.ClickedItem is ToolStripMenuItem clickedItem))
			{
				return;
			}

			// The AdvancedDatabase item is an action, not a toggle. It stays unchecked, imports a
			// .dcdb or .sql dump, and on success clears all pending operations before offering a
			// MySQL import.
			if (clickedItem.Tag is AdvancedDatabase)
			{
				clickedItem.Checked = false;
				contextMenuCopyDbTable.Hide();

				using (OpenFileDialog dialog = new OpenFileDialog())
				{
					dialog.CheckFileExists = true;
					dialog.Multiselect = false;
					dialog.Filter = Localization.Preferences_DcdbDumpFilterName + " (*.dcdb;*.sql)|*.dcdb;*.sql";
					dialog.Title = Localization.Preferences_SelectDcdbFileTitle;

					if (dialog.ShowDialog(this) == DialogResult.OK && File.Exists(dialog.FileName))
					{
						Cursor.Current = Cursors.WaitCursor;
						Cursor.Show();

						bool isSuccess = ImportFromConnecter(dialog.FileName);

						Cursor.Current = Cursors.Default;
						Cursor.Show();

						if (isSuccess)
						{
							UpdateTreeView = true;

							CopyNodeTable = null;
							DataBasePathsConvert = ConvertPaths.None;
							Find = string.Empty;
							Replace = string.Empty;

							MessageBox.Show(this, Localization.Preferences_ImportToSQLiteCompletedMessage, Localization.Preferences_ImportCompletedCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
							OfferImportToMySql();
						}
					}
				}

				return;
			}

			// The Tag holds the source-to-target SQL type mapping; unchecking the item drops the
			// pending copy.
			clickedItem.Checked = !clickedItem.Checked;

			if (clickedItem.Checked == true)
			{
				CopyNodeTable = clickedItem.Tag as Dictionary<SQLType, SQLType>;
			}
			else
			{
				CopyNodeTable = null;
			}

			// Apply stays enabled while either a table copy or a path conversion is pending.
			buttonApplyDbOperations.Enabled = (CopyNodeTable != null) || (DataBasePathsConvert != ConvertPaths.None);
		}

		private void ButtonApplyDbOperations_Click(object sender, EventArgs e)
		{
			buttonApplyDbOperations.Enabled = false;

			Cursor.Current = Cursors.WaitCursor;
			Cursor.Show();

			foreach (object item in contextMenuCopyDbTable.Items)
			{
				if (item is ToolStripMenuItem menuItem)
				{
					menuItem.Checked = false;
				}
			}

			bool isIncorporateData = false;

			// isIncorporateData accumulates across steps by ref. After each step, a pending tree
			// refresh forces it true, so later steps see that data has already changed.
			ChangeDataBase(ref isIncorporateData);

			if (UpdateTreeView)
			{
				isIncorporateData = true;
			}

			ConvertDataBasePaths(DataBasePathsConvert, ref isIncorporateData);

			if (UpdateTreeView)
			{
				isIncorporateData = true;
			}

			CopyNodeTables(ref isIncorporateData, CopyNodeTable, true);

			if (isIncorporateData)
			{
				UpdateTreeView = true;
			}

			// Pending choices are cleared so the next Apply starts empty.
			CopyNodeTable = null;
			DataBasePathsConvert = ConvertPaths.None;
			Find = string.Empty;
			Replace = string.Empty;

			// databaseOptimized remembers the backend last optimized. Two Applies in a row on
			// SQLite optimize only the first time; switching to MySQL optimizes again.
			if (_properties.DataBase?.GetDbService()?.DbConnector is MySqlConnector)
			{
				if (databaseOptimized != SQLType.MySQL)
				{
					DatabaseOptimize(_properties.DataBase);
				}

				databaseOptimized = SQLType.MySQL;
			}
			else
			{
				if (databaseOptimized != SQLType.SQLite)
				{
					DatabaseOptimize(_properties.DataBase);
				}

				databaseOptimized = SQLType.SQLite;
			}

			Cursor.Current = Cursors.Default;
			Cursor.Show();

			MessageBox.Show(this, Localization.Preferences_OperationCompletedMessage, Localization.Preferences_OperationCompletedMessage);
		}

		/// <summary>
		/// Runs the plain Optimize mode with no progress or completion handlers attached.
		/// </summary>
		private static void DatabaseOptimize(TreeDataBase database)
		{
			OptimizeDatabase optimizeDatabase = new OptimizeDatabase(database);
			optimizeDatabase.Start(OptimizeDatabase.OptimizeDb.Optimize);
		}

		/// <summary>
		/// Disabled is shown as gray, enabled as the theme's hover color.
		/// </summary>
		private void ButtonApplyDbOperations_EnabledChanged(object sender, EventArgs e)
		{
			if (buttonApplyDbOperations.Enabled)
			{
				buttonApplyDbOperations.FlatAppearance.BorderColor = ThemeColors.CheckBoxMouseOverColor;
				buttonApplyDbOperations.BackColor = ThemeColors.CheckBoxMouseOverColor;
			}
			else
			{
				buttonApplyDbOperations.FlatAppearance.BorderColor = Color.Gray;
				buttonApplyDbOperations.BackColor = Color.Gray;
			}
		}

		/// <summary>
		/// On OK the tree is flagged for refresh and DatabaseRestored is raised, as after an
		/// import.
		/// </summary>
		private void ButtonRestoreDatabase_Click(object sender, EventArgs e)
		{
			RestoreDataBaseForm form = new RestoreDataBaseForm(SettingsMain.DataBase.BackupDbPath, _properties);

			if (form.ShowDialog(this) == DialogResult.OK)
			{
				UpdateTreeView = true;
				DatabaseRestored?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Item order follows Enum.GetValues, which sorts by underlying value; each item's text is
		/// the value's localized description.
		/// </summary>
		private void buttonOptimizeDatabase_Click(object sender, EventArgs e)
		{
			Control parent = (Control)sender;

			// Populate menu once
			if (contextMenuOptimizeDb.Items.Count == 0)
			{
				foreach (OptimizeDatabase.OptimizeDb value in Enum.GetValues(typeof(OptimizeDatabase.OptimizeDb)))
				{
					// Create menu item
					ToolStripMenuItem item = new ToolStripMenuItem(value.GetLocalizedDescription());
					item.CheckOnClick = false; // remove if you want checkboxes
					item.Tag = value;

					contextMenuOptimizeDb.Items.Add(item);
				}
			}

			// Show below the button
			contextMenuOptimizeDb.Show(parent, 0, parent.Height);
		}

		/// <summary>
		/// The three removing options need an OK confirmation, and Cancel returns before anything
		/// starts. Nothing runs when there is no connector.
		/// </summary>
		private void contextMenuOptimizeDb_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (!(e.ClickedItem is ToolStripMenuItem menuItem))
			{
				return;
			}

			//retrieve stored enum
			OptimizeDatabase.OptimizeDb option = (OptimizeDatabase.OptimizeDb)menuItem.Tag;

			if (_properties.DataBase?.GetDbService()?.DbConnector == null)
			{
				return;
			}

			//ask first for removing methods
			switch (option)
			{
				case OptimizeDatabase.OptimizeDb.RemoveMissingDirs:

					string removeDirsConfirmMessage = Localization.Preferences_RemoveMissingDirsConfirmMessage;
					if (MessageBox.Show(this, removeDirsConfirmMessage, Localization.Preferences_RemoveMissingOptimizeCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
					{
						return;
					}
					break;

				case OptimizeDatabase.OptimizeDb.RemoveMissingDirsFiles:

					string removeDirsFilesConfirmMessage = Localization.Preferences_RemoveMissingDirsFilesConfirmMessage;
					if (MessageBox.Show(this, removeDirsFilesConfirmMessage, Localization.Preferences_RemoveMissingOptimizeCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
					{
						return;
					}
					break;

				case OptimizeDatabase.OptimizeDb.RemoveOrphanedRecords:

					string removeOrphanedRecordsConfirmMessage = Localization.Preferences_RemoveOrphanedRecordsConfirmMessage;
					if (MessageBox.Show(this, removeOrphanedRecordsConfirmMessage, Localization.Preferences_OptimizeDatabaseCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
					{
						return;
					}
					break;
			}

			OptimizeDatabase optimizeDatabase = new OptimizeDatabase(_properties.DataBase);
			optimizeDatabase.Complete += OptimizeDatabase_Complete;
			optimizeDatabase.ProgressChanged += OptimizeDatabase_ProgressChanged;

			labelDatabaseProgress.Text = Localization.Preferences_OptimizeDatabaseLabel;

			//populate directly progress bar if method required is stated then
			if (option.HasAnyEnum(OptimizeDatabase.OptimizeDb.RemoveMissingDirs, OptimizeDatabase.OptimizeDb.RemoveMissingDirsFiles, OptimizeDatabase.OptimizeDb.RemoveOrphanedRecords))
			{
				foreach (Control control in tabControl.Controls)
				{
					control.Enabled = false;
				}

				btnClose.Enabled = false;

				panelDatabaseProgress.Visible = true;
				progressBarDatabase.Value = 0;
				// Starting at -1 lets the first report, even 0%, pass the duplicate check.
				Volatile.Write(ref _lastDatabaseProgress, -1);
				buttonDatabaseProgressCancel.Click += (a, b) => optimizeDatabase.Stop();

				// Removing OnFormClosing before adding it keeps it attached once across repeated
				// runs, since removing an absent handler does nothing.
				this.FormClosing -= PreferencesForm_FormClosing;
				this.FormClosing -= this.OnFormClosing;
				this.FormClosing += this.OnFormClosing;

				//remove orphaned records is better to be here in order to 
				//refresh tree directly
				UpdateTreeView = true;
			}

			optimizeDatabase.Start(option);
		}

		/// <summary>
		/// Interlocked.Exchange stores the new percent and returns the previous one. Repeated
		/// values without a message are dropped: reports of 42, 42, 43 update the UI twice.
		/// </summary>
		private void OptimizeDatabase_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			int percent = e.ProgressPercentage;
			string userState = e.UserState as string;
			bool hasMessage = !string.IsNullOrWhiteSpace(userState);

			if (Interlocked.Exchange(ref _lastDatabaseProgress, percent) == percent && !hasMessage)
			{
				return;
			}

			if (!InvokeRequired)
			{
				ApplyDatabaseProgress(percent, userState);
				return;
			}

			// BeginInvoke needs a live window handle, so reports arriving after disposal are
			// dropped.
			if (IsDisposed || !IsHandleCreated)
			{
				return;
			}

			try
			{
				BeginInvoke(new Action(() =>
				{
					ApplyDatabaseProgress(percent, userState);
				}));
			}
			catch (InvalidOperationException)
			{
				// Window handle can be released between the state check and BeginInvoke.
			}
		}
	}
}
