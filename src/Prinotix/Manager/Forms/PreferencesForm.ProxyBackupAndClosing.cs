/*
 * Edits per-renderer proxy preview settings, runs backup-folder and utility actions, and copies
 * the form's choices into the settings objects when it closes. Choosing a renderer fills the
 * preview combo. Choosing a preview sets the face-count spinner's range and value. Each of these
 * changes writes a ProxyData record into MergeOptions.Proxy, keyed by the renderer's flags. The
 * shared valChanging flag stops these handlers from reacting while the combos are being refilled.
 * Closing saves everything once unless a reset was requested; once the form has closed,
 * AfterPreferencesClose is raised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Localization;

namespace Prinotix.Manager.Forms
{
	using Configuration = Prinotix.Configuration;

	public sealed partial class PreferencesForm : Prinotix.Forms.MetroForm
	{
		/// <summary>
		/// Selects the closing branch: AssetManager stores only backup and bitmap-proxy options,
		/// and the proxy handlers ignore input for it.
		/// </summary>
		public Prinotix.Product.Plugin ParentPlugin { get; private set; }

		/// <summary>
		/// Set only by the reset button; the closing handler then skips copying and saving the
		/// form's values.
		/// </summary>
		public bool ResetSettings { get; private set; }

		/// <summary>
		/// Set on closing when the database type or connection differs from the one captured at
		/// start.
		/// </summary>
		public bool UpdateTreeView { get; private set; }

		/// <summary>
		/// True after closing when either a reset was requested or the database type or connection
		/// changed.
		/// </summary>
		public bool DatabaseChanged { get; private set; }

		public bool UpdateAssetCache { get; private set; }

		public bool ClearAssetCache { get; private set; }

		public bool RemoveMissingDatabaseCache { get; private set; }

		private Dictionary<Prinotix.DataBase.SQLType, Prinotix.DataBase.SQLType> CopyNodeTable { get; set; }

		private ConvertPaths DataBasePathsConvert { get; set; }

		private string Find { get; set; }

		private string Replace { get; set; }

		private void PreferencesForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Detaches itself, so AfterPreferencesClose is raised at most once through this
			// handler.
			this.FormClosed -= new FormClosedEventHandler(this.PreferencesForm_FormClosed);
			if (AfterPreferencesClose != null)
			{
				AfterPreferencesClose(this, EventArgs.Empty);
			}
		}

		private void numericUpDownProxyFaces_ValueChanged(object sender, EventArgs e)
		{
			// The spinner is written to while the combos are being rebuilt, so those programmatic
			// changes must not be stored.
			if (valChanging || ParentPlugin == Prinotix.Product.Plugin.AssetManager)
			{
				return;
			}
			var rb = comboBoxProxyRenderer.SelectedData as Prinotix.MaxBindings.Plugin.RendererBase;
			if (rb == null || ParentPlugin == Prinotix.Product.Plugin.AssetManager)
			{
				return;
			}
			if (rb?.Proxy == null)
			{
				return;
			}
			Prinotix.MaxBindings.Plugin.ProxyView.Display selectedData;

			if (!comboBoxProxyPreview.SelectedData.TryAs(out selectedData))
			{
				return;
			}
			if (!rb.Proxy.ProxyView.ViewType.ContainsKey(selectedData))
			{
				return;
			}
			var s = (Prinotix.Configuration.Settings)_settings;
			// When the renderer has no stored record, dt stays default and IsDefault selects the
			// branch that builds a full record.
			s.MergeOptions.Proxy.TryGetValue((Configuration.Renderer)rb.RenderFlags, out Configuration.Settings.ProxyData dt);
			if (dt.IsDefault)
			{
				dt = new Configuration.Settings.ProxyData()
				{
					Name = rb.Proxy.LocalizedName,
					Index = rb.Proxy.ProxyView.ViewType[selectedData],
					NumElements = (int)numericUpDownProxyFaces.Value,
					PreviewType = comboBoxProxyPreview.SelectedIndex
				};
			}
			else
			{
				dt.NumElements = (int)numericUpDownProxyFaces.Value;
				dt.Index = rb.Proxy.ProxyView.ViewType[selectedData];
				dt.PreviewType = comboBoxProxyPreview.SelectedIndex;
			}
			// Writes the record back under the renderer key, so the change survives until the form
			// saves on closing.
			s.MergeOptions.Proxy.AddUnique((Configuration.Renderer)rb.RenderFlags, dt, true);

		}

		private void comboBoxProxyPreview_IndexChanged(object sender, EventArgs e)
		{
			if (valChanging)
			{
				return;
			}
			// Disabled first, so every early return below leaves the spinner unusable for an
			// unsupported selection.
			numericUpDownProxyFaces.Enabled = false;
			var rb = comboBoxProxyRenderer.SelectedData as Prinotix.MaxBindings.Plugin.RendererBase;
			if (rb == null || ParentPlugin == Prinotix.Product.Plugin.AssetManager)
			{
				return;
			}
			if (rb?.Proxy == null)
			{
				return;
			}
			Prinotix.MaxBindings.Plugin.ProxyView.Display selectedData;

			if (!comboBoxProxyPreview.SelectedData.TryAs(out selectedData))
			{
				return;
			}
			if (!rb.Proxy.ProxyView.ViewType.ContainsKey(selectedData))
			{
				return;
			}
			var s = (Prinotix.Configuration.Settings)_settings;
			s.MergeOptions.Proxy.TryGetValue((Configuration.Renderer)rb.RenderFlags, out Configuration.Settings.ProxyData dt);
			Prinotix.MaxBindings.Plugin.ProxyView.Preview pw = null;
			// Limits for the chosen display win; the Any entry is the fallback that covers
			// displays without their own limits.
			if (rb.Proxy.ProxyView.NumElements.ContainsKey(selectedData))
			{
				pw = rb.Proxy.ProxyView.NumElements[selectedData];
			}
			else if (rb.Proxy.ProxyView.NumElements.ContainsKey(Prinotix.MaxBindings.Plugin.ProxyView.Display.Any))
			{
				pw = rb.Proxy.ProxyView.NumElements[Prinotix.MaxBindings.Plugin.ProxyView.Display.Any];
			}
			if (pw != null)
			{
				numericUpDownProxyFaces.Enabled = true;
				numericUpDownProxyFaces.Maximum = pw.MaxValue;
				numericUpDownProxyFaces.Minimum = pw.MinValue;
				// A renderer with no stored record starts at the proxy's default face count.
				if (dt.IsDefault)
				{
					numericUpDownProxyFaces.Value = pw.DefaultValue;
					dt = new Configuration.Settings.ProxyData()
					{
						Name = rb.Proxy.LocalizedName,
						NumElements = pw.DefaultValue
					};
				}
				else
				{
					// Clamped before assigning Value, because NumericUpDown throws when Value lies
					// outside Minimum..Maximum; for example, a stored 5000 with MaxValue 1000
					// becomes 1000.
					if (dt.NumElements > pw.MaxValue)
					{
						dt.NumElements = pw.MaxValue;
					}
					if (dt.NumElements < pw.MinValue)
					{
						dt.NumElements = pw.MinValue;
					}
					// Setting Value can raise numericUpDownProxyFaces_ValueChanged, which stores
					// its own copy of the record.
					numericUpDownProxyFaces.Value = dt.NumElements;
				}
			}
			else
			{
				// With no limits for this display the spinner stays off, but a new record still
				// takes its default from the first known limits entry.
				numericUpDownProxyFaces.Enabled = false;
				if (rb.Proxy.ProxyView.NumElements.Count > 0 && dt.IsDefault)
				{
					pw = rb.Proxy.ProxyView.NumElements.Values.FirstOrDefault();
					if (pw != null)
					{
						numericUpDownProxyFaces.Maximum = pw.MaxValue;
						numericUpDownProxyFaces.Minimum = pw.MinValue;
						numericUpDownProxyFaces.Value = pw.DefaultValue;
						dt.NumElements = pw.DefaultValue;
					}
				}
			}
			// Safe to index directly: the ContainsKey check above already returned when the
			// display was missing.
			dt.Index = rb.Proxy.ProxyView.ViewType[selectedData];
			dt.PreviewType = comboBoxProxyPreview.SelectedIndex;
			s.MergeOptions.Proxy.AddUnique((Configuration.Renderer)rb.RenderFlags, dt, true);
		}

		private void comboBoxProxyRenderer_IndexChanged(object sender, EventArgs e)
		{
			// Suppresses the preview and spinner handlers while the preview combo is cleared and
			// refilled.
			valChanging = true;
			numericUpDownProxyFaces.Enabled = comboBoxProxyRenderer.SelectedItem != null;
			comboBoxProxyPreview.Items.Clear();
			comboBoxProxyPreview.Enabled = false;
			numericUpDownProxyFaces.Enabled = false;

			var rb = comboBoxProxyRenderer.SelectedData as Prinotix.MaxBindings.Plugin.RendererBase;
			if (rb == null || ParentPlugin == Prinotix.Product.Plugin.AssetManager)
			{
				valChanging = false;
				return;
			}
			if (rb?.Proxy == null)
			{
				valChanging = false;
				return;
			}
			if (rb.Proxy.ProxyView.ViewType.Count == 0)
			{
				valChanging = false;
				return;
			}
			comboBoxProxyPreview.Enabled = true;
			var selectedIndex = 0;
			var selected = 0;
			// Items are added in ViewType order, and the position of the proxy's Default is
			// remembered; with keys A, B, C and Default B, selected becomes 1.
			foreach (var v in rb.Proxy.ProxyView.ViewType)
			{
				comboBoxProxyPreview.AddItem(v.Key.GetLocalizedDescription(), v.Key);
				if (rb.Proxy.ProxyView.Default == v.Key)
				{
					selected = selectedIndex;
				}

				selectedIndex++;
			}

			var s = (Prinotix.Configuration.Settings)_settings;
			// A stored PreviewType for this renderer overrides the proxy default.
			if (s.MergeOptions.Proxy.TryGetValue((Configuration.Renderer)rb.RenderFlags, out Configuration.Settings.ProxyData dt))
			{
				selected = dt.PreviewType;
			}
			// Cleared before SelectedIndex is set, so comboBoxProxyPreview_IndexChanged runs and
			// configures the spinner for the chosen preview.
			valChanging = false;
			comboBoxProxyPreview.SelectedIndex = selected;
		}

		private void comboBoxProxyPath_IndexChanged(object sender, EventArgs e)
		{
			var cb = (Prinotix.Forms.ComboBoxEx)sender;
			// An item's data string is shown below the combo as a tooltip for five seconds.
			if (cb.SelectedIndex >= 0)
			{
				var tooltiptext = cb.SelectedData as string;
				if (tooltiptext != null)
				{
					_toolTip1.SetToolTip(cb, tooltiptext);
					_toolTip1.Show(tooltiptext, cb, new Point(0, cb.Height), 5000);
				}
			}
			// The combo text is stored even when no item is selected, so typed paths are kept as
			// well.
			SettingsMain.MergeOptions.ProxyPath = comboBoxProxyPath.Text;
		}

		/// <summary>
		/// One handler serves several buttons and dispatches on which control raised the click.
		/// </summary>
		private void ButtonClick(object sender, EventArgs e)
		{
			var b = (Button)sender;
			if (b == null)
			{
				return;
			}
			// Resolved before dispatch for every button; resolving can replace
			// RelinkSettings.Backup.Path with the default path as a side effect.
			string dir = GetFullBackupPath(RelinkSettings.Backup);
			if (b == BackupExplore)
			{
				try
				{
					// Explorer is taken from the parent of the system directory, and the backup
					// folder is passed as its argument.
					var file = AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
					if (Directory.Exists(dir))
					{
						var ps = new ProcessStartInfo(file, dir);
						Process.Start(ps);
					}
					else
					{
						MessageBox.Show(this, b.Text, Prinotix.Manager.Localization.Properties.Resources.Preferences_DirectoryNotExist);
					}
				}
				catch (Exception)
				{
				}

				return;
			}

			if (b == BackupDelete)
			{
				try
				{
					if (System.IO.Directory.Exists(dir))
					{
						// Deletes the whole backup folder recursively; both buttons are then
						// disabled because there is nothing left to open or delete.
						System.IO.Directory.Delete(dir, true);
					}
					BackupExplore.Enabled = BackupDelete.Enabled = false;
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, b.Text, ex.Message);
				}
				return;
			}


			if (b == MaterialClear)
			{
				Prinotix.MaxOps.MaxScript.OnUtilityCommand(Prinotix.MaxOps.UtilityCommands.ClearMaterials, null);
				return;
			}



			if (b == CheckNetworkPaths)
			{
				Prinotix.MaxOps.MaxScript.OnUtilityCommand(Prinotix.MaxOps.UtilityCommands.CheckNetworkPaths, null);
				return;
			}

			if (b == ConfigurePaths)
			{
				Prinotix.MaxOps.MaxScript.OnUtilityCommand(Prinotix.MaxOps.UtilityCommands.ConfigurePaths, null);
				return;
			}

			if (b == resetSettingsButton)
			{
				// After confirmation, the flag is set and the database path reset is triggered.
				// Closing then runs PreferencesForm_FormClosing, which sees ResetSettings and
				// saves nothing.
				if (MessageBox.Show(Prinotix.Manager.Localization.Properties.Resources.Preferences_ResetSettingsConfirmMessage, Prinotix.Manager.Localization.Properties.Resources.Preferences_ResetSettings, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				{
					ResetSettings = true;
					buttonDataBasePathReset.PerformClick();
					this.Close();
				}
				return;
			}
		}



		/// <summary>
		/// Turns the backup setting into a usable folder path. If the result is unusable, it resets
		/// the setting to the default and tries once more; repeat stops the second attempt from
		/// recursing and returns an empty string instead.
		/// </summary>
		private static string GetFullBackupPath(Prinotix.Configuration.RelinkSettings.BackupClass backup, bool repeat = false)
		{
			// Extracts the text between the first angle brackets, for example "temp" from
			// "<temp>\bak". Without brackets the pattern does not match, and the whole full path
			// is kept.
			string path = Regex.Replace(backup.GetFullPath(), ".*?<([^>]*)>.*", "$1");
			try
			{
				// A blank token is only a problem when the full path itself is not legal;
				// otherwise the checks below handle it.
				if (string.IsNullOrWhiteSpace(path) && !AssetPath.IsLegalPath(backup.GetFullPath()))
				{
					backup.Path = Prinotix.Configuration.RelinkSettings.BackupClass.GetDefaultPath();
					if (repeat)
						return string.Empty;
					return GetFullBackupPath(backup, true);
				}

				// A stored path that is already legal is returned as is, with no placeholder
				// expansion.
				if (AssetPath.IsLegalPath(backup.Path))
				{
					return backup.Path;
				}

				// Only a token made of word characters is resolved through a MaxScript getDir
				// query; any other token is replaced by an empty string. If the query returned
				// "D:\t", then "<temp>\bak" would become "D:\t\bak".
				var dir = Regex.IsMatch(path, @"^\w+$")
					? Prinotix.MaxLayers.Maxscript.ExecuteStringMaxscriptQuery($"try (Getdir #{path})catch(\"\")")
					: string.Empty;
				path = Regex.Replace(backup.Path, "<" + path + ">", dir);
			}
			catch (Exception)
			{
				backup.Path = Prinotix.Configuration.RelinkSettings.BackupClass.GetDefaultPath();
				if (repeat)
					return string.Empty;
				return GetFullBackupPath(backup, true);
			}
			if (string.IsNullOrWhiteSpace(path) || !AssetPath.IsLegalPath(path))
			{
				backup.Path = Prinotix.Configuration.RelinkSettings.BackupClass.GetDefaultPath();
				if (repeat)
				{
					return string.Empty;
				}
				return GetFullBackupPath(backup, true);
			}
			return path;
		}
		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void chkUseBackUp_CheckedChanged(object sender, EventArgs e)
		{
			// Incremental backup can only be chosen while backups are enabled.
			chkIncrementalBackup.Enabled = chkUseBackUp.Checked;
		}

		private void chkRemoveMaterials_CheckedChanged(object sender, EventArgs e)
		{
			// The xRef variant of material removal only applies while material removal is on.
			chkRemoveMaterials_inxRef.Enabled = chkRemoveMaterials.Checked;
		}

		private void PreferencesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A close that was already cancelled, for example by OnFormClosing, must not save
			// anything.
			if (e.Cancel)
				return;
			// Detached, so a later close attempt cannot copy and save the values a second time.
			this.FormClosing -= new FormClosingEventHandler(this.PreferencesForm_FormClosing);
			try
			{
				if (radioButtonMySQL.Checked)
				{
					DatabaseChange(true);
				}
				(Prinotix.DataBase.SQLType sqlType, string connection) = GetSqlType();
				// Compares against the database type and connection captured at start; the
				// connection strings are compared ignoring case.
				var isDataBaseChanged = sqlType != _sqlTypeAtStart.sqlType || !connection.EqualsIgnoreCase(_sqlTypeAtStart.connection);
				DatabaseChanged = ResetSettings || isDataBaseChanged;

				if (isDataBaseChanged)
				{
					UpdateTreeView = true;
				}
				if (ResetSettings)
				{
					// Returning here still runs the finally block, so the tooltip and folder
					// dialog are disposed even on reset.
					return;
				}

				var iprefs = (Prinotix.Configuration.IPreferences)_settings;

				// Every control in this group must be a RadioButton for the cast to succeed. The
				// first checked button's Tag supplies the enum value, and a missing Tag throws out
				// of the handler.
				foreach (RadioButton rb in groupBoxDuplicate.Controls)
				{
					if (rb != null && rb.Checked)
					{
						if (rb.Tag == null)
						{
							throw new NullReferenceException(nameof(RelinkSettings.DuplicateFileCollect));
						}
						RelinkSettings.DuplicateFileCollect = (Prinotix.Settings.DuplicateFileCollect)rb.Tag;
						break;
					}
				}
				iprefs.Preferences.AddSetting(Prinotix.Configuration.PrefNames.MakeLog, chkMakeLog.Checked);
				iprefs.Preferences.AddSetting(Prinotix.Configuration.PrefNames.RemoveMaterials, chkRemoveMaterials.Checked);

				// AssetManager keeps only the backup options and stores the bitmap proxy flag as
				// text in BatchSettings.
				if (ParentPlugin == Prinotix.Product.Plugin.AssetManager)
				{
					RelinkSettings.Backup.Enable = chkUseBackUp.Checked;
					RelinkSettings.Backup.IncBackup = chkIncrementalBackup.Checked;
					RelinkSettings.Backup.MaxBackups = (int)numBackupFiles.Value;
					RelinkSettings.Backup.Path = textBoxBackupPath.Text;
					RelinkSettings.Backup.GetFullPath();
					BatchSettings.Preferences.AddSetting(Prinotix.Configuration.PrefNames.BitmapProxyDisable, chkBitmapProxyMgr.Checked.ToString());
				}
				else
				{
					if (radioButtonMySQL.Checked && !SettingsMain.DataBase.SQLType.EqualsIgnoreCase(nameof(Prinotix.DataBase.SQLType.MySQL)))
					{
						DatabaseChange(true);
					}

					RelinkSettings.Backup.Enable = chkUseBackUp.Checked;
					RelinkSettings.Backup.IncBackup = chkIncrementalBackup.Checked;
					RelinkSettings.Backup.MaxBackups = (int)numBackupFiles.Value;
					RelinkSettings.Backup.Path = textBoxBackupPath.Text;
					RelinkSettings.Backup.GetFullPath();
					SettingsMain.DataBase.AllowAssetCacheUseForRelink = checkBoxUseForRelink.Checked;
					RelinkSettings.AllowAssetCacheUseForRelink = checkBoxUseForRelink.Checked;

					// Index 0 turns interactive material previews off; any other index picks the
					// window size from MaterialPreviewItemSizes.
					var idx = comboBoxMaterialPreview.SelectedIndex;
					SettingsMain.Explorer.DisableMatInteractiveRendering = idx == 0;
					if (idx > 0)
					{
						SettingsMain.Preferences.AddSetting(Prinotix.Configuration.PrefNames.MaterialPreviewWindowSize, MaterialPreviewItemSizes[idx]);
					}

					SettingsMain.Explorer.Disable3dInteractiveRendering = checkBoxDisable3dInteractiveRendering.Checked;

					SettingsMain.Interface.ShowListViewToolTips = checkBoxShowListViewToolTips.Checked;
					SettingsMain.Explorer.RestoreExpandedFolders = checkBoxRestoreExpandedDirectories.Checked;
					SettingsMain.Explorer.RestoreLastFolder = checkBoxRestoreLastFolder.Checked;
					SettingsMain.MergeOptions.PauseInteractiveMaterial = checkBoxPauseInteractiveForMaterial.Checked;

					SettingsMain.MergeOptions.PauseInteractiveModel = checkBoxPauseInteractiveForModel.Checked;

					SettingsMain.MergeOptions.PauseInteractiveIes = checkBoxPauseInteractiveForIes.Checked;
					SettingsMain.Preferences.AddSetting(Prinotix.Configuration.PrefNames.RefreshTreeOnStart, chkRefreshStart.Checked);
					SettingsMain.Preferences.AddSetting(Prinotix.Configuration.PrefNames.RemoveMaterials_inxRef, chkRemoveMaterials_inxRef.Checked);

					// Options for scene opening, SQL login and delete shortcuts are written only
					// for project, brief and movement managers.
					if (Prinotix.Product.IsProjectManager(ParentPlugin) || ParentPlugin.HasAnyEnum(Prinotix.Product.Plugin.BriefManager, Prinotix.Product.Plugin.MovementManager))
					{
						_properties.Config.MergeOptions.HideFormAfterMerge = chkHideFormAfterMerge.Checked;
						_properties.Config.FormSettings.DisableDeleteFromMenu = checkBoxDisableDeleteFromMenu.Checked;
						UpdateDeleteKeys();

						// Tags here hold ints. If several buttons were checked, the last one in
						// control order would win.
						foreach (RadioButton rb in groupBoxOpenScene.Controls)
						{
							if (rb.Checked)
							{
								_properties.Config.MergeOptions.OpenFileInCurrent = (int)rb.Tag;
							}
						}

						_properties.Config.DataBase.Host = textBoxSqlHost.Text;
						_properties.Config.DataBase.Port = textBoxSqlPort.Text;
						_properties.Config.DataBase.User = textBoxSqlUsername.Text;
						_properties.Config.DataBase.Password = textBoxSqlPassword.Text;

						_properties.Config.Explorer.UseTeamWorkCachePath = checkBoxTeamWorkCachePath.Checked;

						if (Prinotix.Product.IsProjectManager(ParentPlugin) || ParentPlugin.HasAnyEnum(Prinotix.Product.Plugin.BriefManager))
						{
							_properties.Config.MergeOptions.Texture.HdriMapClass = comboBoxHdriMapClass.SelectedData.ToString();
						}
					}

					SettingsMain.MergeOptions.Exclude.ExcludEmptyGeometry = checkBoxMergeExcludEmptyGeometry.Checked;
					_properties.Config.MergeOptions.FixTransformation = checkBoxMergeFixTransformation.Checked;
					_properties.Config.MergeOptions.MergeActiveLayer = checkBoxMergeActiveLayer.Checked;
					_properties.Config.MergeOptions.MergeInstance = checkBoxMergeInstance.Checked;
					_properties.Config.MergeOptions.MergeRelinkModels = checkBoxRelinkMissingModels.Checked;
					_properties.Config.MergeOptions.MergeRelinkMaterials = checkBoxRelinkMissingMaterials.Checked;
					_properties.Config.Properties.Preferences.BitmapProxyDisable = chkBitmapProxyMgr.Checked;
				}

				// The drag-and-drop directory and drop-menu choices are written for every plugin,
				// AssetManager included.
				_properties.Config.Explorer.DragDropDirectory = (Prinotix.Configuration.DragDropDir)comboBoxDragDropDirectory.SelectedData;
				_properties.Config.Explorer.DragDropApplyToCategories = checkBoxDragDropApplyToCategories.Checked;

				var sd = comboBoxDropMenu.SelectedData;
				// The drop-menu options are only written when the selected item actually carries a
				// DropMenuMode.
				if (sd is Prinotix.Configuration.DropMenuMode dropMenuMode)
				{
					_properties.Config.MergeOptions.DropMenu.Mode = dropMenuMode;
					_properties.Config.MergeOptions.DropMenu.ShowPlacePaintDialog = chkUsePlacePaintDialog.Checked;
				}

				// The auto-update flag lives in the shared ini file rather than in _settings.
				Prinotix.Settings.IniSettings.SetIniSetting(_properties.Paths.CommonSettingsIniFile, "Update", nameof(Prinotix.Update.Settings.Version2Setting.FilePathfinder.AutoCheckUpdates), chkAutoCheckUpdates.Checked);

				// A single save persists everything copied above.
				_settings.Save();
			}
			finally
			{
				_toolTip1?.Dispose();
				_folderBrowserDialog?.Dispose();
			}

			// Runs only when the disable-delete option is on; it turns off the customizable
			// shortcuts for deleting from the drive and deleting a node.
			void UpdateDeleteKeys()
			{
				if (_properties.Config.FormSettings.DisableDeleteFromMenu)
				{
					var shortcut = Prinotix.Manager.Commands.CommandManager.Shortcuts.FirstOrDefault(sh => sh.Customizable && sh.Name == nameof(Prinotix.Manager.Commands.CommandNames.DeleteFromDrive));
					shortcut.Enabled = false;
					Prinotix.Manager.Commands.CommandManager.UpdateShortcut(shortcut);
					shortcut = Prinotix.Manager.Commands.CommandManager.Shortcuts.FirstOrDefault(sh => sh.Customizable && sh.Name == nameof(Prinotix.Manager.Commands.CommandNames.DeleteNode));
					shortcut.Enabled = false;
					Prinotix.Manager.Commands.CommandManager.UpdateShortcut(shortcut);
				}
			}
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// prevent closing the form in any way
			e.Cancel = true;
		}

		private void numericBackupDbTime_ValueChanged(object sender, EventArgs e)
		{
			// Changes made while another tab is selected are not written to the database settings.
			if (tabControl.SelectedTab == tabPageDataBase) SettingsMain.DataBase.BackupDbTime = (int)numericBackupDbTime.Value;
		}

		private void numericBackupDbStore_ValueChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == tabPageDataBase) SettingsMain.DataBase.BackupDbStore = (int)numericBackupDbStore.Value;
		}
	}
}
