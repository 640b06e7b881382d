using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Prinotix;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using static Prinotix.IO.Shares;
using Prinotix.Manager.Forms.Preferences;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using Prinotix.Shared;
using VelroRen.Core;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using static Prinotix.Manager.Forms.Preferences.ConvertDatabasePathsForm;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    using MySqlConnector = VelroRen.Core.Connectors.MySqlConnector;
    using RadioButton = System.Windows.Forms.RadioButton;
	public sealed partial class PreferencesForm : MetroForm
	{
		#region Methods

		private void buttonSetPathCache_Click(object sender, EventArgs e)
		{
			if (!Product.SupportDataBase(_properties.Plugin))
			{
				throw new NotSupportedException($"Plugin Database");
			}

			if (Directory.Exists(textBoxCache.Text))
			{
				FolderBrowserDialog.SelectedPath = textBoxCache.Text;
			}

			if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK && Directory.Exists(FolderBrowserDialog.SelectedPath))
			{
				string FolderPath = FolderBrowserDialog.SelectedPath, OldPath = PluginPaths.Cache;
				if (_properties.Paths.SetPathToCache(ref FolderPath, false, false))
				{
					textBoxCache.Text = SettingsMain.Explorer.Cache = FolderPath;
					DataBaseSettings.UpdateDataBasePathToCache(_properties, OldPath, true, false);
					if (checkBoxTeamWorkCachePath.Checked && _properties.SQLType == SQLType.MySql)
					{
						// Detach the handler while setting Checked below; otherwise each
						// assignment would run CheckBoxTeamWorkCachePath_CheckedChanged and
						// rewrite the cache path that was just chosen.
						checkBoxTeamWorkCachePath.CheckedChanged -= CheckBoxTeamWorkCachePath_CheckedChanged;
						// A team cache must be on a remote or network drive. Local paths are
						// refused and the box is unticked.
						if (Drive.GetDriveType(FolderPath).HasAnyEnum(Drive.Type.Mapped, Drive.Type.Network))
						{
							DialogResult result = MessageBox.Show(this, Resources.Preferences_SetPathCommonTeamMessage, Resources.Preferences_PathToCacheCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
							if (result == DialogResult.Yes)
							{
								if (DataBaseSettings.UpdateDataBasePathToCache(_properties, OldPath, false, true))
								{
									checkBoxTeamWorkCachePath.Checked = true;
								}
							}
							else
							{
								checkBoxTeamWorkCachePath.Checked = false;
							}
						}
						else
						{
							labelPrefMessages.Text = Resources.Preferences_LocalPathCantBeTeamworkMessage;
							checkBoxTeamWorkCachePath.Checked = false;
						}
						// Reattach only after every Checked change in this block, so later user
						// clicks are handled again.
						checkBoxTeamWorkCachePath.CheckedChanged += CheckBoxTeamWorkCachePath_CheckedChanged;
					}
				}
				UpdateMessageText();
			}
		}

		private void CheckBoxTeamWorkCachePath_CheckedChanged(object sender, EventArgs e)
		{
			// Captured before the setting changes, so the database can be told which path it is
			// moving from.
			string OldPath = PluginPaths.Cache;
			SettingsMain.Explorer.UseTeamWorkCachePath = checkBoxTeamWorkCachePath.Checked;

			string FolderPath;
			// The shared team path is only used with MySQL. In every other case the local explorer
			// path applies.
			if (SettingsMain.Explorer.UseTeamWorkCachePath && _properties.SQLType == SQLType.MySql)
			{
				FolderPath = _properties.DataBase.GetOption(OptionId.Cache);
			}
			else
			{
				FolderPath = SettingsMain.Explorer.Cache;

				// An empty stored path, or a folder that cannot be created, falls back to the
				// default cache folder.
				if (string.IsNullOrWhiteSpace(FolderPath) || !DirectoryEx.CreateDirectory(FolderPath, true))
				{
					FolderPath = PluginPaths.DefaultCache;
				}
			}

			if (_properties.Paths.SetPathToCache(ref FolderPath, false, true))
			{
				PluginPaths.CreateCacheDirectory(false);
				textBoxCache.Text = SettingsMain.Explorer.Cache = FolderPath;
				DataBaseSettings.UpdateDataBasePathToCache(_properties, OldPath, true, true);
			}

			labelPrefMessages.Text = string.Empty;
		}

		private void buttonSetTeamWorkPath_Click(object sender, EventArgs e)
		{
			Control control = (Control)sender;
			if (_properties.SQLType != SQLType.MySql)
			{
				string message = Resources.Preferences_ChangeDbTypeToMySqlMessage;
				MessageBox.Show(this, message, control.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			if (MessageBox.Show(this, Resources.Preferences_AreYouSureMessage, control.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) { return; }

			if (!Product.SupportDataBase(_properties.Plugin))
			{
				throw new NotSupportedException($"Plugin Database {_properties.SQLType.ToString()}");
			}

			string FolderPath = textBoxCache.Text;
			if (_properties.Paths.SetPathToCache(ref FolderPath, false, false))
			{
				if (DataBaseSettings.UpdateDataBasePathToCache(_properties, FolderPath, false, true))
				{
					// Same detach and reattach as in buttonSetPathCache_Click, so ticking the box
					// here does not re-run the cache path switch.
					checkBoxTeamWorkCachePath.CheckedChanged -= CheckBoxTeamWorkCachePath_CheckedChanged;
					checkBoxTeamWorkCachePath.Checked = true;
					checkBoxTeamWorkCachePath.CheckedChanged += CheckBoxTeamWorkCachePath_CheckedChanged;
				}
				else if (!Drive.GetDriveType(FolderPath).HasAnyEnum(Drive.Type.Mapped, Drive.Type.Network))
				{
					MessageBox.Show(this, Resources.Preferences_LocalPathCantBeTeamworkMessage, Resources.Preferences_PathToCacheCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}

		private void buttonClearCache_Click(object sender, EventArgs e)
		{
			Control control = (Control)sender;
			if (MessageBox.Show(this, Resources.Preferences_AreYouSureMessage, control.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) { return; }
			control.Enabled = false;

			try
			{
				// The whole cache tree is deleted. Failures, such as locked files, are logged, and
				// the folder is recreated either way.
				Directory.Delete(PluginPaths.Cache, true);
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
			}
			PluginPaths.CreateCacheDirectory(false);
		}

		private void buttonSubstanceRender_Click(object sender, EventArgs e)
		{
			if (FileEx.Exists(textSbsrender.Text))
			{
				FolderBrowserDialog.SelectedPath = AssetPath.GetDirectoryName(textSbsrender.Text);
			}

			if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK && Directory.Exists(FolderBrowserDialog.SelectedPath))
			{
				// Only a folder that contains sbsrender.exe is accepted. Any other choice leaves
				// the setting unchanged, with no message.
				string FolderPath = FolderBrowserDialog.SelectedPath + @"\sbsrender.exe";
				if (FileEx.Exists(FolderPath))
				{
					textSbsrender.Text = SettingsMain.Explorer.SubstanceRender = FolderPath;
				}
			}
		}

		private void comboBoxCacheLocation_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The combo box item order must match the CacheType values, because the index is cast
			// directly.
			CacheType type = (CacheType)comboBoxCacheLocation.SelectedIndex;
			SettingsMain.Explorer.CacheType = type;

			switch (type)
			{
				case CacheType.Disk:
					labelCacheLocation.Text = Resources.Preferences_CacheStoresOnDisk;
					break;
				case CacheType.Database:
					labelCacheLocation.Text = Resources.Preferences_CacheStoresInDatabase;
					break;
			}

			// The path, team and clear-cache controls only apply to disk caching. Clearing the
			// database only applies to the database cache.
			labelCache.Enabled = textBoxCache.Enabled = buttonSetPathCache.Enabled = buttonSetTeamWorkPath.Enabled = buttonClearCache.Enabled = checkBoxTeamWorkCachePath.Enabled = type == CacheType.Disk;
			buttonClearDatabase.Enabled = type == CacheType.Database;
		}

		private string GetSQLiteDataBasePath()
		{
			string dbPath = SettingsMain.DataBase.SQLiteDirectory;
			// An empty or blank stored directory means the settings folder.
			return string.IsNullOrWhiteSpace(dbPath) ? _settingsPath : dbPath;
		}

		private void SyncSQLiteDataBasePathToContext(string dbPath)
		{
			// Does nothing until the configuration context exists.
			if (_properties?.Config?.DataBase == null)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(dbPath))
			{
				dbPath = _settingsPath;
			}

			_properties.Config.DataBase.SQLiteDirectory = dbPath;
		}

		private void GetDataBaseSettings()
		{
			textBoxDataBasePath.Text = GetSQLiteDataBasePath();

			// A missing or unparsable stored type is treated as SQLite.
			SQLType dbType = !Enum.TryParse(SettingsMain.DataBase.SQLType, true, out SQLType sqlTypeEnum) ? SQLType.SQLite : sqlTypeEnum;
			switch (dbType)
			{
				case SQLType.SQLite:
					radioButtonSqlLite.Checked = true;
					break;
				case SQLType.MySql:
					radioButtonMySQL.Checked = true;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			labelRecommendedVersion.Text = string.Format(Resources.Preferences_RecommendedVersionsFormat, "9.1.0", "11.6.2");

			// Cleared before the radio buttons' layout, so loading the settings does not mark the
			// tree for refresh.
			UpdateTreeView = false;
			panelSQLite.PerformLayout();
			panelMySQL.PerformLayout();

			string DataBaseHost = SettingsMain.DataBase.Host;
			string DataBasePort = SettingsMain.DataBase.Port;
			string DataBaseUsername = SettingsMain.DataBase.User;
			string DataBasePassword = SettingsMain.DataBase.Password;

			textBoxSqlHost.Text = DataBaseHost;
			textBoxSqlPort.Text = DataBasePort;
			textBoxSqlUsername.Text = DataBaseUsername;
			textBoxSqlPassword.Text = DataBasePassword;
		}

		private void buttonDataBasePathReset_Click(object sender, EventArgs e)
		{
			textBoxDataBasePath.Text = _settingsPath;
			UpdateSQLiteDataBasePath(textBoxDataBasePath.Text);
		}

		private void buttonSetDataBasePath_Click(object sender, EventArgs e)
		{
			if (Directory.Exists(textBoxDataBasePath.Text))
			{
				FolderBrowserDialog.SelectedPath = textBoxDataBasePath.Text;
			}

			if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK && Directory.Exists(FolderBrowserDialog.SelectedPath))
			{
				textBoxDataBasePath.Text = FolderBrowserDialog.SelectedPath;
				UpdateSQLiteDataBasePath(textBoxDataBasePath.Text);
			}
		}

		private void UpdateSQLiteDataBasePath(string newDbPath)
		{
			// Read before any setting changes, so it is the folder in effect when the method
			// starts. It falls back to _settingsPath when none is stored.
			string oldPath = GetSQLiteDataBasePath();
			if (string.IsNullOrWhiteSpace(newDbPath))
			{
				return;
			}

			// Same folder, so there is nothing to copy or move. The context is still synced,
			// because it may hold a different value.
			if (AssetPath.IsPathEquals(oldPath, newDbPath))
			{
				SyncSQLiteDataBasePathToContext(newDbPath);
				return;
			}

			// The file name comes from the parent plugin. Both folders use the same name, so only
			// the folder differs.
			string newDb = Path.Combine(newDbPath, $"{ParentPlugin}.db");
			string oldDb = Path.Combine(oldPath, $"{ParentPlugin}.db");

			// Defaults to Yes so that when no database file exists at the old location, the new
			// path is committed without asking anything.
			DialogResult result = DialogResult.Yes;
			if (AssetFile.Exists(oldDb))
			{
				try
				{
					if (AssetFile.Exists(newDb))
					{
						CustomMessageForm message = new CustomMessageForm()
						{
							Caption = Resources.Preferences_OverwriteDatabaseCaption,
							Message = Resources.Preferences_DatabaseFileExistsMessage
						};

						message.AddButton(Resources.TreeViewMethods_Overwrite, DialogResult.Yes);
						message.AddButton(Resources.Preferences_UseNewDatabaseButton, DialogResult.No);
						message.AddButton(Resources.Common_Cancel, DialogResult.Cancel);

						message.Show(this);
						// The chosen button's DialogResult decides the branch. Yes overwrites the
						// file at the new location, No keeps the file already there, and Cancel
						// restores the old path below.
						result = (DialogResult)message.DialogResult;
						if (result == DialogResult.Yes)
						{
							// Overwrite is true because newDb is known to exist here.
							AssetFile.Copy(oldDb, newDb, true);
						}
					}
					else
					{
						var messageCopy = new CustomMessageForm()
						{
							Caption = Resources.Preferences_MoveCopyOrCreateDatabaseCaption,
							Message = Resources.Preferences_MoveCopyCreateDatabaseMessage
						};
						var buttons = new List<CustomMessageForm.Buttons>();
						buttons.Add(new CustomMessageForm.Buttons(Resources.Common_Copy, DialogResult.Yes));
						buttons.Add(new CustomMessageForm.Buttons(Resources.Common_Move, DialogResult.OK));
						buttons.Add(new CustomMessageForm.Buttons(Resources.Preferences_CreateNewButton, DialogResult.No));
						buttons.Add(new CustomMessageForm.Buttons(Resources.Common_Cancel, DialogResult.Cancel));
						messageCopy.Show(this, buttons.ToArray());

						result = (DialogResult)messageCopy.DialogResult;
						// Yes copies and OK moves. No (create new) and Cancel touch no files here;
						// the switch below handles them.
						switch (result)
						{
							case DialogResult.Yes:
								AssetFile.Copy(oldDb, newDb);
								break;
							case DialogResult.OK:
								AssetFile.Move(oldDb, newDb);
								break;
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, Resources.Preferences_SetDatabaseCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
					// A failed copy or move falls back to Cancel, so the settings, context and
					// text box all return to oldPath.
					SettingsMain.DataBase.SQLiteDirectory = oldPath;
					result = DialogResult.Cancel;
				}
			}

			// OK, Yes and No all commit the new folder. Only Cancel, from the user or from the
			// catch above, reverts it.
			switch (result)
			{
				case DialogResult.OK:
				case DialogResult.Yes:
				case DialogResult.No:
					SettingsMain.DataBase.SQLiteDirectory = newDbPath;
					SyncSQLiteDataBasePathToContext(newDbPath);
					textBoxDataBasePath.Text = newDbPath;
					if (TryChangeDataBaseType(SQLType.SQLite))
					{
						UpdateTreeView = true;
					}
					break;
				case DialogResult.Cancel:
					SettingsMain.DataBase.SQLiteDirectory = oldPath;
					SyncSQLiteDataBasePathToContext(oldPath);
					textBoxDataBasePath.Text = oldPath;
					break;
			}
		}

		private bool TryChangeDataBaseType(SQLType dbType)
		{
			try
			{
				// Returns false, after a warning, when the database is locked for maintenance.
				// Callers then leave UpdateTreeView as it was.
				return DataBaseSettings.ChangeDataBaseType(_properties, dbType, true);
			}
			catch (DatabaseMaintenanceLockException ex)
			{
				Logging.Instance.Warn(ex.Message);
				MessageBox.Show(ex.Message, Resources.Preferences_DatabaseCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
		}

		private void buttonConvertPaths_Click(object sender, EventArgs e)
		{
			// Reset before the dialog, so a cancel or a None choice leaves no conversion pending.
			DataBasePathsConvert = ConvertPaths.None;
			Find = string.Empty;
			Replace = string.Empty;
			ConvertDatabasePathsForm dialog = new ConvertDatabasePathsForm();
			if (dialog.ShowDialog(this) != DialogResult.Cancel && dialog.DataBasePathsConvert != ConvertPaths.None)
			{
				DataBasePathsConvert = dialog.DataBasePathsConvert;
				Find = ConvertDatabasePathsForm.Find;
				Replace = ConvertDatabasePathsForm.Replace;
			}

			// Apply stays enabled while either a table copy or a path conversion is pending.
			buttonApplyDbOperations.Enabled = CopyNodeTable != null || DataBasePathsConvert != ConvertPaths.None;
		}

		private void radioSql_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			if (!rb.Checked)
			{
				return;
			}

			SQLType newDbType = SQLType.SQLite;
			if (rb == radioButtonSqlLite)
			{
				panelSQLite.Enabled = true;
				panelMySQL.Enabled = false;
				newDbType = SQLType.SQLite;
			}
			else if (rb == radioButtonMySQL)
			{
				panelSQLite.Enabled = false;
				panelMySQL.Enabled = true;
				newDbType = SQLType.MySql;
			}

			if (Visible)
			{
				if (newDbType == SQLType.MySql)
				{
					string Host = SettingsMain.DataBase.Host;
					string Username = SettingsMain.DataBase.User;
					string Password = SettingsMain.DataBase.Password;

					// The switch to MySQL is only attempted once some host, user or password is
					// stored. With all three blank, the radio button changes but the database type
					// stays the same.
					if ((!string.IsNullOrWhiteSpace(Host) || !string.IsNullOrWhiteSpace(Username) || !string.IsNullOrWhiteSpace(Password)) && TryChangeDataBaseType(newDbType))
					{
						UpdateDbVersionLabel(_properties.DataBase?.GetDbService());
					}
				}
				else if (TryChangeDataBaseType(newDbType))
				{
					UpdateTreeView = true;
				}

				textBoxCache.Text = SettingsMain.Explorer.Cache;
			}
		}

		private void buttonSqlConnectionTest_Click(object sender, EventArgs e) => DatabaseChange(false);

		private void DatabaseChange(bool silent)
		{
			string dbhost = textBoxSqlHost.Text;
			string dbport = textBoxSqlPort.Text;
			string dbuser = textBoxSqlUsername.Text;
			string dbpassword = textBoxSqlPassword.Text;

			try
			{
				// A failed connection or constructor throws and is only logged. The settings are
				// then left unchanged and no message is shown.
				var connection = new MySqlConnector(dbhost, dbport, dbuser, dbpassword, null, false);
				if (connection.IsDatabaseAvalible)
				{
					if (!silent)
					{
						MessageBox.Show(Resources.Preferences_MySqlConnectionSuccessMessage, Resources.Preferences_MySqlConnectionCaption, MessageBoxButtons.OK);
					}
					SettingsMain.DataBase.Host = dbhost;
					SettingsMain.DataBase.Port = dbport;
					SettingsMain.DataBase.User = dbuser;
					SettingsMain.DataBase.Password = dbpassword;
					_settings.Save();

					// Runs the radio handler directly so the saved credentials trigger the type
					// switch. It does nothing unless radioButtonMySQL is checked and the form is
					// visible.
					radioSql_CheckedChanged(radioButtonMySQL, EventArgs.Empty);
					using (var service = new MySqlService(connection))
					{
						UpdateDbVersionLabel(service);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
			}
		}

		private void buttonImportDatabase_Click(object sender, EventArgs e)
		{
			// The fixed source and target entries are built only on the first open. The SQLite
			// import entries are rebuilt on every open, because the active database can change
			// between openings.
			if (contextMenuCopyDbTable.Items.Count == 0)
			{
				// The kinds of database the menu copies between (SQLType also holds Unknown and other
				// names of these, which the pairing below would count as more kinds).
				Array array = new[] { SQLType.SQLite, SQLType.MySQL, SQLType.Advanced };
				List<Dictionary<SQLType, SQLType>> copyList = new List<Dictionary<SQLType, SQLType>>();
				for (int i = 0; i < array.Length; i++)
				{
					SQLType id = (SQLType)array.GetValue(i);
					if (id != SQLType.Advanced)
					{
						for (int j = 0; j < array.Length; j++)
						{
							if (j != i)
							{
								SQLType target = (SQLType)array.GetValue(j);
								if (!target.HasAnyEnum(SQLType.Advanced))
								{
									Dictionary<SQLType, SQLType> dictionary = new Dictionary<SQLType, SQLType>
									{
										{ id, target }
									};
									copyList.Add(dictionary);
								}
							}
						}
					}
				}

				int m = 0;
				foreach (SQLType id in array)
				{
					if (id != SQLType.Advanced)
					{
						ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(string.Format(Resources.Preferences_ImportFromToMenuItem, id, copyList[m][id]))
						{
							CheckOnClick = false,
							Tag = copyList[m]
						};
						contextMenuCopyDbTable.Items.Add(toolStripMenuItem);
						m++;
					}
				}

				if (ParentPlugin != Product.Plugin.Max)
				{
					ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(string.Format(Resources.Preferences_ImportFromConnecterMenuItem, AdvancedDatabase.Connecter))
					{
						CheckOnClick = false,
						Tag = AdvancedDatabase.Connecter
					};
					contextMenuCopyDbTable.Items.Add(toolStripMenuItem);
				}
			}

			RebuildSQLiteImportMenu();

			contextMenuCopyDbTable.Show(buttonImportDatabase, 0, buttonImportDatabase.Height);
		}

		private void RebuildSQLiteImportMenu()
		{
			// Remove the previous entries before disposing them, so the menu never holds disposed
			// items.
			if (_importSQLiteSeparator != null)
			{
				contextMenuCopyDbTable.Items.Remove(_importSQLiteSeparator);
			}

			if (_importSQLiteFromFileMenuItem != null)
			{
				contextMenuCopyDbTable.Items.Remove(_importSQLiteFromFileMenuItem);
			}

			if (_importSQLiteFromInstallationsMenuItem != null)
			{
				contextMenuCopyDbTable.Items.Remove(_importSQLiteFromInstallationsMenuItem);
			}

			_importSQLiteSeparator?.Dispose();
			_importSQLiteFromFileMenuItem?.Dispose();
			_importSQLiteFromInstallationsMenuItem?.Dispose();

			_importSQLiteSeparator = new ToolStripSeparator();
			_importSQLiteFromFileMenuItem = new ToolStripMenuItem(Resources.Preferences_ImportFromFileMenuItem);
			_importSQLiteFromInstallationsMenuItem = new ToolStripMenuItem(Resources.Preferences_ImportFromInstallationsMenuItem);

			_importSQLiteFromFileMenuItem.Click += ImportSQLiteFromFileMenuItem_Click;

			string activeDatabasePath = GetActiveSQLiteDatabasePath();

			// The active database is left out. The comparison ignores the file extension and case,
			// so the same file with a different extension still counts as active. Installation
			// roots come first, then entries sorted by display name.
			List<SQLiteImportSource> sourceList = FindSQLiteImportSources()
				.Where(x => !string.Equals(AssetPath.CleanFileExtension(x.DatabasePath), AssetPath.CleanFileExtension(activeDatabasePath), StringComparison.OrdinalIgnoreCase))
				.OrderBy(x => x.SourceType == SQLiteImportSourceType.InstallationRoot ? 0 : 1)
				.ThenBy(x => x.DisplayName)
				.ToList();

			foreach (SQLiteImportSource source in sourceList)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(source.DisplayName)
				{
					Tag = source
				};
				item.Click += ImportSQLiteFromInstallationMenuItem_Click;
				_importSQLiteFromInstallationsMenuItem.DropDownItems.Add(item);
			}

			// A disabled placeholder keeps the submenu from opening empty.
			if (_importSQLiteFromInstallationsMenuItem.DropDownItems.Count == 0)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(Resources.Preferences_NoOtherDatabasesMenuItem)
				{
					Enabled = false
				};
				_importSQLiteFromInstallationsMenuItem.DropDownItems.Add(item);
			}

			contextMenuCopyDbTable.Items.Add(_importSQLiteSeparator);
			contextMenuCopyDbTable.Items.Add(_importSQLiteFromFileMenuItem);
			contextMenuCopyDbTable.Items.Add(_importSQLiteFromInstallationsMenuItem);

			// Runs after the entries are added, so the theme also reaches the new items.
			ColorTheme.SetColor(contextMenuCopyDbTable, false);
		}

		#endregion
	}
}
