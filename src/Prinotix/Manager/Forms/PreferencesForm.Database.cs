using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using VelroRen.Core;
using VelroRen.Core.Connectors;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    using FileProcess = Prinotix.IO.Shell.FileProcess;
	public sealed partial class PreferencesForm : MetroForm
	{
		/// <summary>
		/// Returns true only when the import completed. A .sql dump is first converted into a
		/// temporary SQLite file, and that file is deleted on every exit path.
		/// </summary>
		private bool ImportFromConnecter(string connecterPath)
		{
			string tempFileName = "";

			bool isSqlDump = false;

			if (connecterPath.EndsIgnoreCase(".sql"))
			{
				// GetTempFileName creates an empty file right away, so every failure path must
				// delete it.
				tempFileName = Path.GetTempFileName();

				try
				{
					PostgresDumpConverter converter = new PostgresDumpConverter(connecterPath, tempFileName);

					RunWithDatabaseProgress(Resources.Preferences_ConvertDumpProgressLabel, delegate()
					{
						converter.Convert();
					});

					// From here on connecterPath points to the temporary converted file, and the
					// cleanup code relies on isSqlDump to tell it apart from the user's file.
					connecterPath = tempFileName;

					isSqlDump = true;
				}
				catch (Exception e)
				{
					Logging.Instance.Error(e, Logging.GetCurrentMethod() + ": PostgresDumpConverter " + connecterPath, null);

					string message = e.Message;

					MessageBox.Show(this, message, Resources.Preferences_ImportDatabaseFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);

					if (File.Exists(tempFileName))
					{
						File.Delete(tempFileName);
					}

					// The conversion failed, stop the import here
					return false;
				}
			}

			// select one database only because the import mode does not match the VelroRen file only
			const SQLType dbType = SQLType.SQLite;

			VelroRen.Core.Types.Tables tbs;

			TreeDataBase dbTarget;

			int resCnt;

			{
				dbTarget = DataBaseSettings.GetDataBase(_properties, dbType, false);
				tbs = VelroRen.Core.Types.Tables.All;
				resCnt = dbTarget.GetNumNodes(tbs);
			}

			CustomMessageForm formQuestion = new CustomMessageForm
			{
				Caption = Resources.Preferences_ImportDatabaseMenuCaption,
				Message = String.Format(Resources.Preferences_ImportConnecterModeMessage, Path.GetFileName(connecterPath), dbType, resCnt)
			};

			formQuestion.AddButton(Resources.Preferences_ImportReplaceAllButton, DialogResult.Yes);
			formQuestion.AddButton(Resources.Preferences_ImportAddToExistingButton, DialogResult.No);
			formQuestion.AddButton(Resources.Common_Cancel, DialogResult.Cancel);
			formQuestion.Show(this);

			DialogResult dResult = (DialogResult)formQuestion.DialogResult;

			bool appendMode = dResult == DialogResult.No;

			// Any answer other than Replace or Add, including closing the dialog, cancels the
			// import without writing anything.
			if (dResult != DialogResult.Yes && dResult != DialogResult.No)
			{
				if (isSqlDump && File.Exists(connecterPath))
				{
					File.Delete(connecterPath);
				}

				return false;
			}

			try
			{
				RunWithDatabaseProgress(
					String.Format(Resources.Preferences_ImportFromConnecterProgressLabel, AdvancedDatabase.Connecter),
					delegate
					{
						// always backup the target DB before any write (drop tables or INSERT rows via append)
						DataBaseSettings.BackUpDataBase(_properties, dbTarget.GetDbService(), true, false);

						// save connection options
						string lastOptions = dbTarget.GetOption(OptionId.ConnectOptions);

						// get the DB path the Connecter DB will be attached to
						string connDBPath;

						// The import attaches the Connecter file to the database file the live
						// connector already uses. The configured path is used only when the
						// connector is not SQLite.
						if ((object)dbTarget.GetDbService().DbConnector is SQLiteConnector myConnector)
						{
							connDBPath = myConnector.DatabasePath;
						}
						else
						{
							connDBPath = _properties.Paths.DataBasePath;
						}

						// Replace mode drops every data table. The backup taken at the start of
						// the delegate is the only copy of the old data.
						if (!appendMode)
						{
							// replace mode: recreate all tables before the import
							dbTarget.DropTables(VelroRen.Core.Types.Tables.All);
							dbTarget.CreateTables(VelroRen.Core.Types.Tables.All);
						}

						// perform import via Database Service
						dbTarget.GetDbService().ImportConnectDatabase(connDBPath, connecterPath, appendMode);

						// restore connection options
						dbTarget.UpdateOption(lastOptions, OptionId.ConnectOptions);

						// Optimization errors are only logged, so a finished import still returns
						// true.
						dbTarget.UpdateDataBase(false);

						// Refresh the query planner statistics and rebuild the indexes so the
						// next regular database open does not have to pay for it. Best-effort.
						try
						{
							dbTarget.GetDbService().DbConnector.OptimizeDatabase(false);
						}
						catch (Exception optEx)
						{
							Logging.Instance.Error(optEx, Logging.GetCurrentMethod() + ": OptimizeDatabase after Connecter import", null);
						}
					}
				);
			}
			catch (Exception e)
			{
				Logging.Instance.Error(e, Logging.GetCurrentMethod() + ": " + connecterPath, null);

				string msg = e.Message;

				MessageBox.Show(this, msg, Resources.Preferences_ImportDatabaseFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);

				return false;
			}
			finally
			{
				// the converted (temp) dump is no longer needed after the import, success or failure
				if (isSqlDump && File.Exists(connecterPath))
				{
					File.Delete(connecterPath);
				}
			}

			return true;
		}

		private void SetupDataBaseBackup()
		{
			if (Product.SupportDataBase(ParentPlugin))
			{
				checkBoxBackupDbEnable.Checked = SettingsMain.DataBase.BackupDbEnable;
				checkBoxBackupDbEnable.CheckedChanged += checkBoxBackupDbEnable_CheckedChanged;
				// Runs the handler once so the other controls match the loaded state. It writes
				// nothing back, because the handler saves only while the database tab is selected.
				checkBoxBackupDbEnable_CheckedChanged(checkBoxBackupDbEnable, EventArgs.Empty);

				textBoxBackupDbPath.Text = SettingsMain.DataBase.BackupDbPath;
				numericBackupDbTime.Value = SettingsMain.DataBase.BackupDbTime;
				numericBackupDbStore.Value = SettingsMain.DataBase.BackupDbStore;
			}
		}

		private void checkBoxBackupDbEnable_CheckedChanged(object sender, EventArgs e)
		{
			foreach (Control con in groupBoxBackupDb.Controls)
			{
				// The checkbox itself is skipped so it stays clickable and backups can be turned
				// back on.
				if (!con.Equals(sender))
				{
					con.Enabled = checkBoxBackupDbEnable.Checked;
				}
			}

			// Saving only while the database tab is selected keeps the setup call from writing the
			// value back.
			if (tabControl.SelectedTab == tabPageDataBase)
			{
				SettingsMain.DataBase.BackupDbEnable = checkBoxBackupDbEnable.Checked;
			}
		}

		private void buttonSetDbBackupPath_Click(object sender, EventArgs e)
		{
			if (Directory.Exists(textBoxBackupDbPath.Text))
			{
				FolderBrowserDialog.SelectedPath = textBoxBackupDbPath.Text;
			}

			if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				if (DirectoryEx.CreateDirectory(FolderBrowserDialog.SelectedPath, false))
				{
					string oldPath = textBoxBackupDbPath.Text;
					string newPath = FolderBrowserDialog.SelectedPath;

					// Prefer to end in the database/backup folder name
					string folderName = Path.GetFileName(_properties.Paths.DbBackup.TrimEnd(Path.DirectorySeparatorChar));

					// For example, choosing D:\Data puts the backups in D:\Data\<backup folder
					// name>. A path that already ends with that name is used unchanged.
					if (!newPath.TrimEnd(Path.DirectorySeparatorChar).EndsWith(folderName, StringComparison.OrdinalIgnoreCase))
					{
						newPath = Path.Combine(newPath, folderName);
					}

					// Cancel if paths are equals
					if (AssetPath.IsPathEquals(oldPath, newPath))
					{
						return;
					}

					textBoxBackupDbPath.Text = newPath;
					SettingsMain.DataBase.BackupDbPath = textBoxBackupDbPath.Text;

					// Nothing to move when the previous folder is missing
					if (!Directory.Exists(oldPath))
					{
						return;
					}

					string[] filesSql = Directory.GetFiles(oldPath, "*.sql");
					// "*.db*" matches the database backups and their companion files, such as
					// journals, and the .sql dumps are added to the same move.
					List<string> filesScript = new List<string>(Directory.GetFiles(oldPath, "*.db*"));

					filesScript.AddRange(filesSql);

					FileProcess processFiles = new FileProcess(filesScript.ToArray(), SettingsMain.DataBase.BackupDbPath, FileProcess.Options.None);

					Thread thread = new Thread(delegate()
					{
						processFiles.Move();
					});

					// A foreground thread keeps the process alive until the move finishes, even if
					// the application closes first.
					thread.IsBackground = false;
					thread.Priority = ThreadPriority.BelowNormal;
					thread.Start();
				}
			}
		}

		private void buttonClearDatabase_Click(object sender, EventArgs e)
		{
			ClearDatabaseCache frm = new ClearDatabaseCache();

			if (frm.ShowDialog(this) == DialogResult.OK)
			{
				// The values are stored only when the dialog is confirmed with OK.
				this.ClearDatabaseCache = frm.Days;
				this.RemoveMissingDatabaseCache = frm.RemoveMissing;
			}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">Is disposing</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
