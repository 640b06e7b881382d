/*
 * Runs the preferences form's database maintenance actions: rewriting stored paths, switching the
 * database type, copying node tables between SQLite and MySQL, and reporting optimize results.
 * ConvertDataBasePaths picks a route by conversion type. Drive conversions and masks become
 * NameMapping lists that UpdatePathsInDatabase applies as ID-ranged SQL batches, while regex
 * conversion pages through stored paths and hands each page's changes to the database layer.
 * CopyNodeTables runs its copy through RunWithDatabaseProgress, which runs the work on a
 * background thread while the UI thread pumps messages. The two run-state flags and the
 * connector's DisableTriggers setting are shared across these calls, and FormClosing handlers are
 * swapped while work is running.
 */
namespace Prinotix.Manager.Forms
{
    using Prinotix;
    using Prinotix.Classes;
    using Prinotix.Classes.Extensions;
    using Prinotix.Configuration;
    using Prinotix.DataBase;
    using Prinotix.Extensions;
    using Prinotix.Forms;
    using Prinotix.IO;
    using Prinotix.IO.Shell;
    using Prinotix.Manager.Controls;
    using Prinotix.Manager.Database;
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.Settings;
    using static Prinotix.Product;
    using static Prinotix.Product.Plugin;
    using Prinotix.Proxy;
    using VelroRen.Core;
    using VelroRen.Core.Connectors;
    using VelroRen.Core.Contracts;
    using VelroRen.Core.Helpers;
    using VelroRen.Core.Services;
    using VelroRen.Core.Types;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using NameMapping = Prinotix.IO.Shell.NameMapping;
    using Tables = VelroRen.Core.Types.Tables;
    using MySqlConnector = VelroRen.Core.Connectors.MySqlConnector;

    /// <summary>
    /// Main form for configure all the settings
    /// </summary>
    public sealed partial class PreferencesForm : MetroForm
    {
        /// <summary>
        /// Update UI elements
        /// </summary>
        /// <param name="percent">
        ///     Percent progress or -1
        /// </param>
        /// <param name="text">
        ///     Display text
        /// </param>
        private void ApplyDatabaseProgress(int percent, string text)
        {
            // Returns early once the form is disposed, so late progress reports never touch the
            // child controls.
            if (IsDisposed)
            {
                return;
            }

            // Values above Maximum are ignored rather than clamped, so the bar keeps its previous
            // position.
            if (percent <= progressBarDatabase.Maximum)
            {
                progressBarDatabase.Value = percent;
            }

            // Null or blank text leaves the label unchanged, so a caller can move the bar alone.
            if (!string.IsNullOrWhiteSpace(text))
            {
                labelDatabaseProgress.Text = text;
            }
        }

        /// <summary>
        /// Completion handler for an OptimizeDatabase run: builds the result message, shows it, and
        /// restores the UI that was locked during the run.
        /// </summary>
        private void OptimizeDatabase_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // When raised off the UI thread, it re-posts itself through BeginInvoke and returns.
            // The disposed check avoids posting to a closed form.
            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    BeginInvoke(new Action(() => OptimizeDatabase_Complete(sender, e)));
                }

                return;
            }

            var optimizeDatabase = (OptimizeDatabase)sender;
            // Either a worker exception or the CleanupFailed flag counts as an error.
            var hasDatabaseErrors = e.Error != null || optimizeDatabase.CleanupFailed;
            // Message priority is errors, then cancelled, then started in background, then
            // complete. For example, a cancelled run whose cleanup failed still reports errors.
            var message = hasDatabaseErrors ? Resources.Preferences_DatabaseOperationErrorsMessage :
                          e.Cancelled       ? Resources.Preferences_DatabaseOperationCancelledMessage :
                          optimizeDatabase.OptimizeStartedInBackground
                                            ? Resources.Preferences_DatabaseOptimizeStartedMessage :
                                              Resources.Preferences_CompleteMessage;
            // The removed count is appended only for the two missing-item removal modes; any other
            // OptimizeType adds nothing even when MissingCount is positive.
            if (optimizeDatabase.MissingCount > 0)
            {
                switch (optimizeDatabase.OptimizeType)
                {
                    case OptimizeDatabase.OptimizeDb.RemoveMissingDirs:
                        message += Environment.NewLine +
                                   string.Format(Resources.Preferences_MissingDirsDeletedMessage,
                                                 optimizeDatabase
                                                     .MissingCount);
                        break;
                    case OptimizeDatabase.OptimizeDb.RemoveMissingDirsFiles:
                        message += Environment.NewLine + string.Format(
                                       Resources.Preferences_MissingFilesDirsDeletedMessage,
                                       optimizeDatabase
                                           .MissingCount);
                        break;
                }
            }

            // Error results go to a dialog that can open the log folder; other results get a plain
            // message box.
            if (hasDatabaseErrors)
            {
                ShowDatabaseOperationErrors(message);
            }
            else
            {
                MessageBox.Show(this, message,
                                Resources
                                    .Preferences_OptimizeDatabaseCaption);
            }

            // Re-enables every tab page, including any that were disabled before the run.
            foreach (Control control in tabControl.Controls)
            {
                control.Enabled = true;
            }

            panelDatabaseProgress.Visible = false;
            btnClose.Enabled              = true;
            // Removing before adding leaves PreferencesForm_FormClosing attached exactly once,
            // even if it was already attached. OnFormClosing is detached.
            FormClosing                  -= PreferencesForm_FormClosing;
            FormClosing                  += PreferencesForm_FormClosing;
            FormClosing                  -= OnFormClosing;
        }

        private void ShowDatabaseOperationErrors(string message)
        {
            // OK is relabelled to open the log summary and Cancel to close. Cancel is the default
            // button, so pressing Enter closes without opening the log.
            using (var dialog = new MessageBoxEx(MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)
            {
                Caption          = Resources.Preferences_OptimizeDatabaseCaption,
                Message          = message,
                DefaultButton    = MessageBoxDefaultButton.Button2,
                FitButtons       = true,
                OK               = Resources.ConvertImages_SummaryLog,
                Cancel           = Resources.Common_Close
            })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenPluginLogFolder();
                }
            }
        }

        /// <summary>
        /// Opens the plugin log directory in Windows Explorer.
        /// </summary>
        private static void OpenPluginLogFolder()
        {
            try
            {
                // Builds the explorer.exe path from the parent of the system directory, e.g.
                // C:\Windows\System32 gives C:\Windows\explorer.exe.
                string explorerPath = Path.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                string logDirectory = Logging.Instance.Directory;
                string logFile      = Path.Combine(logDirectory, "prinotix.log");
                // With the log file present, /select opens its folder with the file highlighted;
                // otherwise the folder itself is opened. Quotes keep paths with spaces intact.
                string arguments    = File.Exists(logFile)
                                          ? "/select,\"" + logFile + "\""
                                          : "\"" + logDirectory + "\"";
                System.Diagnostics.Process.Start(explorerPath, arguments);
            }
            catch (Exception exception)
            {
                // Failures are only logged, so the dialog that called this shows nothing further.
                Logging.Instance.Error(exception, "OpenPluginLogFolder failed");
            }
        }

        /// <summary>
        /// Entry point for path conversion. None, or a plugin without database support, does
        /// nothing; drive-based types, masks and regexes each take their own route below.
        /// </summary>
        private void ConvertDataBasePaths(ConvertPaths convertType, ref bool updateTreeView)
        {
            if (convertType == ConvertPaths.None || !Product.SupportDataBase(_properties.Plugin))
            {
                return;
            }

            if (convertType != ConvertPaths.ByMask && convertType != ConvertPaths.ByMaskRegex)
            {
                ConvertSharedPaths(convertType, ref updateTreeView);
                // The file and directory uniqueness passes run only when the shared-drive step
                // reported changes.
                if (updateTreeView)
                {
                    _properties.DataBase.GetDbService().MakeFilesUnique();
                    _properties.DataBase.GetDbService().MakeDirectoryUnique();
                }

                MessageBox.Show(this, Resources.Preferences_CompleteCaption,
                                Resources.Preferences_ConvertPaths);
                return;
            }

            // Mask and regex modes need a non-blank Find that differs from Replace; an equal pair
            // would rewrite nothing.
            if (string.IsNullOrWhiteSpace(Find))
            {
                return;
            }

            if (Find.Equals(Replace))
            {
                return;
            }

            if (convertType == ConvertPaths.ByMask)
            {
                // A mask made only of % wildcards, such as "%%", would match every path, so it is
                // rejected.
                if (string.IsNullOrWhiteSpace(Find.Replace("%", string.Empty)))
                {
                    return;
                }

                // A mask is a single mapping applied with isDirectory false, so its LIKE pattern
                // becomes a substring match.
                var paths = new List<NameMapping> { new NameMapping(Find, Replace) };
                // Set before the update runs, whether or not any rows change, so the uniqueness
                // passes always follow a mask conversion.
                updateTreeView = true;
                UpdatePathsInDatabase(paths, false);
                if (updateTreeView)
                {
                    _properties.DataBase.GetDbService().MakeFilesUnique();
                    _properties.DataBase.GetDbService().MakeDirectoryUnique();
                }

                return;
            }

            /*
            * ConvertPaths.ByMaskRegex 
            */
            try
            {
                var message = Resources.Preferences_LongTimeProcessMessage;
                // Regex conversion reads every stored path, so the user can back out first.
                if (MessageBox.Show(this, message, Resources.Preferences_LongTimeProcessCaption,
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
                    DialogResult.Cancel)
                {
                    return;
                }

                var startLimit  = 0;
                var continue1   = true;
                // Reset so that the first page with real changes in this run triggers exactly one
                // backup.
                _regexConvertBackupDone = false;
                var inputTypes = new List<DbItemType> { DbItemType.File };
                // Pages through file paths 3000 at a time until a page comes back empty, then
                // restarts at offset 0 for directories. The next empty page ends the loop, because
                // directories are then already in the list.
                while (continue1)
                {
                    continue1 = UpdatePathByRegex(inputTypes, ref startLimit, 3000);
                    if (continue1)
                    {
                        // Any page that returns true sets the flag, even a page in which nothing
                        // matched.
                        updateTreeView = true;
                    }
                    else if (!inputTypes.Contains(DbItemType.Directory))
                    {
                        inputTypes = new List<DbItemType> { DbItemType.Directory };
                        startLimit = 0;
                        continue1  = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure ends the paging, but the uniqueness passes and the completion message
                // below still run.
                MessageBox.Show(this, exception.Message, Resources.Common_Error);
            }

            if (updateTreeView)
            {
                _properties.DataBase.GetDbService().MakeFilesUnique();
                _properties.DataBase.GetDbService().MakeDirectoryUnique();
            }

            MessageBox.Show(this, Resources.Preferences_CompleteCaption,
                            Resources.Preferences_ConvertPaths);
        }

        /// <summary>
        /// Refreshes the share information, then merges shared and mapped drives into one
        /// dictionary. A key present in both collections makes Add throw ArgumentException.
        /// </summary>
        private void ConvertSharedPaths(ConvertPaths convertType, ref bool updateTreeView)
        {
            Shares.Update();
            var paths = new List<NameMapping>();
            var drives = new Dictionary<string, string>();
            foreach (var kv in Shares.Instance.SharedDrives)
            {
                drives.Add(kv.Key, kv.Value);
            }

            foreach (var kv in Shares.Instance.MappedDrives)
            {
                drives.Add(kv.Key, kv.Value);
            }

            // With no drives there is nothing to convert, and updateTreeView is left as it was.
            if (drives.Count == 0)
            {
                return;
            }

            // Each mode converts both the key and the value of every drive entry into its target
            // form (local, share or mapped). Any other enum value leaves the list empty.
            switch (convertType)
            {
                case ConvertPaths.Local:
                    foreach (var driveinfo in drives)
                    {
                        GetLocalPaths(driveinfo, paths);
                    }

                    break;
                case ConvertPaths.Network:
                    foreach (var driveinfo in drives)
                    {
                        GetSharedPaths(driveinfo, paths);
                    }

                    break;
                case ConvertPaths.Mapped:
                    foreach (var driveinfo in drives)
                    {
                        GetMappedPaths(driveinfo, paths);
                    }

                    break;
            }

            if (paths.Count == 0)
            {
                return;
            }

            updateTreeView = true;
            // Directory mode turns each mapping into a prefix pattern, so everything under an old
            // root is rewritten.
            UpdatePathsInDatabase(paths, true);

            void GetMappedPaths(KeyValuePair<string, string> driveinfo, ICollection<NameMapping> mappings)
            {
                AddPaths(Shares.Instance.PathToMapped(driveinfo.Key), driveinfo.Key, mappings);
                AddPaths(Shares.Instance.PathToMapped(driveinfo.Value), driveinfo.Value, mappings);
            }

            void GetSharedPaths(KeyValuePair<string, string> driveinfo, ICollection<NameMapping> mappings)
            {
                AddPaths(Shares.Instance.PathToShare(driveinfo.Key), driveinfo.Key, mappings);
                AddPaths(Shares.Instance.PathToShare(driveinfo.Value), driveinfo.Value, mappings);
            }

            void GetLocalPaths(KeyValuePair<string, string> driveinfo, List<NameMapping> mappings)
            {
                AddPaths(Shares.Instance.ShareToPath(driveinfo.Key), driveinfo.Key, mappings);
                AddPaths(Shares.Instance.ShareToPath(driveinfo.Value), driveinfo.Value, mappings);
            }

            // Adds a mapping only when conversion changes the path. Both sides are normalized as
            // directories, and the first mapping for an old path wins, compared
            // case-insensitively.
            void AddPaths(string mappedPath, string oldpath, ICollection<NameMapping> mappings)
            {
                if (AssetPath.IsPathEquals(oldpath, mappedPath))
                {
                    return;
                }

                oldpath    = AssetPath.NormalizeDir(oldpath);
                mappedPath = AssetPath.NormalizeDir(mappedPath);
                if (!mappings.Any(path => path.OldPath.EqualsIgnoreCase(oldpath)))
                {
                    mappings.Add(new NameMapping(oldpath, mappedPath));
                }
            }
        }

        /// <summary>
        /// Applies each mapping to directorydata and filedata, with triggers disabled on the
        /// connector for the whole loop.
        /// </summary>
        private void UpdatePathsInDatabase(List<NameMapping> mappingPaths, bool isDirectory)
        {
            var connector = _properties.DataBase.GetDbService().DbConnector;
            connector.DisableTriggers = true;
            var tables = new[] { Tables.directorydata, Tables.filedata };
            foreach (var namePath in mappingPaths)
            {
                foreach (var table in tables)
                {
                    string likePath;
                    // Directory mappings match by prefix: the normalized old directory followed by
                    // %.
                    if (isDirectory)
                    {
                        likePath = AssetPath.NormalizeDir(namePath.OldPath) + "%";
                    }
                    else
                    {
                        // Mask mappings have their outer % characters stripped and replaced by
                        // single ones, so "%foo" becomes "%foo%".
                        likePath = "%" + namePath.OldPath.TrimStart(new[] { '%' }).TrimEnd(new[] { '%' }) +
                                   "%";
                    }

                    // The batched pass rewrites every matching row whose path contains the old
                    // text anywhere, not only at the start.
                    UpdatePathInBatches(connector, table, namePath.OldPath, namePath.NewPath, likePath);

                    if (isDirectory)
                    {
                        // The batched pass rewrites the Path column through the database's
                        // replace function. This second statement matches on exact equality with
                        // the old path minus its trailing separator, which a pattern ending in "%"
                        // can miss when the stored directory lacks that separator.
                        var sqlQueryDir = $"UPDATE {table} " +
                                          $"SET {Column.Path} = {connector.GetReplaceQuery($"@{Column.Path}, @{Column.Path}, @{Column.Path}New")} " +
                                          $"WHERE {Column.Path}=@{Column.Path};";
                        // Both values drop their last separator, so a row that stores exactly the
                        // old directory without one is changed to the new directory.
                        var parametersDir = new DbParameter[]
                        {
                            connector.GetDbParameter($"@{Column.Path}", AssetPath.RemoveLastSeparator(namePath.OldPath)),
                            connector.GetDbParameter($"@{Column.Path}New", AssetPath.RemoveLastSeparator(namePath.NewPath))
                        };

                        connector.UpdateTable(sqlQueryDir, parametersDir, true, 600);
                    }
                }

                // Directory mappings also rewrite the texture exclusion entries; mask conversion
                // leaves them alone.
                if (isDirectory)
                {
                    _properties.Config.Extensions.TextureExcludes
                               .UpdateExtensions(namePath.OldPath, namePath.NewPath);
                }
            }

            connector.DisableTriggers = false;
        }

        /// <summary>
        /// Splits one UPDATE into ranges of row IDs so that no single statement touches the whole
        /// table.
        /// </summary>
        private void UpdatePathInBatches(SQLAbsConnector connector, Tables table, string oldPath,
                                         string newPath, string likePath)
        {
            const int batchSize = 20000;
            const int timeoutSec = 600;
            var likeParam = $"@{Column.Path}Like";
            var whereClause = connector.GetLikeQuery(Column.Path, likeParam, true);

            var queryMinMaxId = $"SELECT MIN({Column.ID}), MAX({Column.ID}) FROM {table}";
            long minId, maxId;
            using (var dtMinMax = connector.GetTable(queryMinMaxId))
            {
                // An empty table gives a null MIN, so there is nothing to update.
                if (dtMinMax == null || dtMinMax.Rows.Count == 0 || dtMinMax.Rows[0].IsNull(0))
                {
                    return;
                }

                minId = Convert.ToInt64(dtMinMax.Rows[0][0]);
                maxId = Convert.ToInt64(dtMinMax.Rows[0][1]);
            }

            // Ranges are half-open. With IDs 1 to 45000 the batches are [1,20001), [20001,40001)
            // and [40001,60001), so no row is touched twice, and gaps in the IDs only leave some
            // batches empty.
            for (long lo = minId; lo <= maxId; lo += batchSize)
            {
                var hi = lo + batchSize;
                // Within the matching rows, the replace call swaps occurrences of the old path in
                // the Path column for the new path.
                var sqlQuery = $"UPDATE {table} " +
                               $"SET {Column.Path} = {connector.GetReplaceQuery($"{Column.Path}, @{Column.Path}, @{Column.Path}New")} " +
                               $"WHERE {whereClause} AND {Column.ID} >= @loId AND {Column.ID} < @hiId";
                var parameters = new DbParameter[]
                {
                    connector.GetDbParameter($"@{Column.Path}", oldPath),
                    connector.GetDbParameter($"@{Column.Path}New", newPath),
                    connector.GetDbParameter(likeParam, likePath),
                    connector.GetDbParameter("@loId", lo),
                    connector.GetDbParameter("@hiId", hi)
                };
                connector.UpdateTable(sqlQuery, parameters, false, timeoutSec);
            }
        }

        /// <summary>
        /// Reads up to limitTotal paths from offset startLimit and applies the regex to each.
        /// Returns false only when the page is empty, which is the caller's signal to stop.
        /// </summary>
        private bool UpdatePathByRegex(ICollection<DbItemType> types, ref int startLimit, int limitTotal)
        {
            var paths = _properties.DataBase.GetPaths(types, startLimit, limitTotal);
            if (paths.Count == 0)
            {
                return false;
            }

            var realPaths = new List<NameMapping>(paths.Count);
            var find      = Find;
            Regex regex;
            try
            {
                // Find is used as a case-insensitive pattern. An invalid pattern, such as one with
                // an unbalanced "(", falls back to matching its text literally.
                regex = new Regex(find, RegexOptions.IgnoreCase);
            }
            catch (Exception)
            {
                regex = new Regex(Regex.Escape(find), RegexOptions.IgnoreCase);
            }

            foreach (var dataDir in paths)
            {
                if (string.IsNullOrWhiteSpace(dataDir) || !regex.IsMatch(dataDir))
                {
                    continue;
                }

                // Because this is Regex.Replace, Replace may use group references such as $1.
                var newPath = regex.Replace(dataDir, Replace);
                // A replacement that is blank or identical to the original path is skipped.
                if (string.IsNullOrWhiteSpace(newPath) || dataDir.Equals(newPath))
                {
                    continue;
                }

                realPaths.AddUnique(new NameMapping(dataDir, newPath));
            }

            // A page with no changes still advances the offset and returns true, so paging
            // continues.
            if (realPaths.Count == 0)
            {
                startLimit += paths.Count;
                return true;
            }

            // The current database is backed up once per regex run, just before its first write.
            if (!_regexConvertBackupDone)
            {
                _properties.BackUpCurrentDataBase(true);
                _regexConvertBackupDone = true;
            }

            // Maps item types to table flags: directories only give directory, files only give
            // file, and both give All. ConvertDataBasePaths passes one type at a time.
            var tables = Tables.None;
            if (types.Contains(DbItemType.Directory))
            {
                tables = Tables.directory;
            }

            if (types.Contains(DbItemType.File))
            {
                if (tables == Tables.directory)
                {
                    tables = Tables.All;
                }
                else
                {
                    tables = Tables.file;
                }
            }

            _properties.DataBase.UpdatePaths(realPaths, tables, false);
            foreach (var path in realPaths)
            {
                _properties.Config.Extensions.TextureExcludes.UpdateExtensions(path.OldPath,
                                                                               path.NewPath);
            }

            // The offset advances by the number of paths read, whether or not they changed.
            startLimit += paths.Count;
            return true;
        }

        /// <summary>
        /// Applies the database type from the settings and sets updateTreeView when the type or the
        /// SQLite location changed.
        /// </summary>
        private void ChangeDataBase(ref bool updateTreeView)
        {
            if (!Product.SupportDataBase(_properties.Plugin))
            {
                return;
            }

            var sqlType       = _properties.SQLType;
            // The directory of the current database file, captured before the switch so it can be
            // compared afterwards.
            var directoryName = AssetPath.GetDirectoryName(_properties.Paths.DataBasePath);
            var databaseFile  = SettingsMain.DataBase.SQLiteDirectory;
            // A blank SQLite directory setting falls back to the settings path.
            if (string.IsNullOrWhiteSpace(databaseFile))
            {
                databaseFile = _properties.Paths.Settings;
            }

            // The type name is parsed case-insensitively. An unparsable value defaults to SQLite.
            if (!Enum.TryParse(SettingsMain.DataBase.SQLType, true, out SQLType type))
            {
                type = SQLType.SQLite;
            }

            // The SQLite path is synced before the type change below.
            SyncSQLiteDataBasePathToContext(databaseFile);

            try
            {
                DataBaseSettings.ChangeDataBaseType(_properties, type);
            }
            catch (DatabaseMaintenanceLockException ex)
            {
                Logging.Instance.Warn(ex.Message);
                // A maintenance lock conflict is only reported; execution continues, so
                // updateTreeView may still be set below.
                MessageBox.Show(ex.Message,
                                Resources.Preferences_DatabaseCaption,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // A tree refresh is needed when the type changed, or when SQLite now points to a
            // different directory.
            if ((type == SQLType.SQLite && !AssetPath.IsPathEquals(databaseFile, directoryName)) ||
                sqlType != type)
            {
                updateTreeView = true;
            }
        }

        /// <summary>
        /// Runs the work on a background thread while the calling UI thread spins a message loop
        /// and animates the bar. Returns only when the work finishes, then rethrows any exception
        /// from the work on the calling thread.
        /// </summary>
        private void RunWithDatabaseProgress(string label, Action work)
        {
            Exception error = null;
            var done = false;

            // Disable UI while working
            foreach (Control ctrl in tabControl.Controls)
            {
                ctrl.Enabled = false;
            }

            btnClose.Enabled = false;
            // The cancel button is hidden because the work here offers no way to stop.
            buttonDatabaseProgressCancel.Visible = false;
            labelDatabaseProgress.Text = label;
            panelDatabaseProgress.Visible = true;
            progressBarDatabase.Minimum = 0;
            progressBarDatabase.Maximum = 100;
            progressBarDatabase.Value = 0;

            // While work runs, PreferencesForm_FormClosing is detached and OnFormClosing is
            // attached once (removed before it is added).
            FormClosing -= PreferencesForm_FormClosing;
            FormClosing -= OnFormClosing;
            FormClosing += OnFormClosing;

            var worker = new Thread(() =>
            {
                try
                {
                    work.Invoke();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done = true;
                }
            })
            {
                // A background thread does not keep the process alive on exit.
                IsBackground = true
            };

            worker.Start();

            // The animation adds 0.25 per tick and wraps at 101, so the bar value sweeps 0 to 100
            // over 404 ticks, at least 12 seconds at 30 ms per tick.
            var phase = 0.0;
            while (!done)
            {
                phase = (phase + 0.25) % 101.0;
                var step = (int)phase;
                // Each step is delivered through the optimize progress handler, as if it came from
                // a worker.
                OptimizeDatabase_ProgressChanged(this, new ProgressChangedEventArgs(step, null));
                progressBarDatabase.Invalidate();
                // DoEvents keeps the form painting and handling input while this loop blocks the
                // UI thread.
                Application.DoEvents();
                Thread.Sleep(30);
            }

            panelDatabaseProgress.Visible = false;
            buttonDatabaseProgressCancel.Visible = true;
            btnClose.Enabled = true;
            foreach (Control ctrl in tabControl.Controls)
            {
                ctrl.Enabled = true;
            }

            FormClosing -= OnFormClosing;
            FormClosing -= PreferencesForm_FormClosing;
            FormClosing += PreferencesForm_FormClosing;

            // The UI and closing handlers are restored before the work's exception is rethrown.
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Copies node tables from the type in the first dictionary key to its value type; any
        /// further entries are ignored. isupdate is set only after a successful copy.
        /// </summary>
        private void CopyNodeTables(ref bool isupdate, Dictionary<SQLType, SQLType> copyTables, bool displayMessage = true)
        {
            if (copyTables == null || copyTables.Keys.Count == 0 ||
                !Product.SupportDataBase(_properties.Plugin))
            {
                return;
            }

            SyncSQLiteDataBasePathToContext(SettingsMain.DataBase.SQLiteDirectory);

            var sqlType = copyTables.Keys.First();
            var newType = copyTables[sqlType];
            var dbSource = DataBaseSettings.GetDataBase(_properties, sqlType);
            var dbTarget = DataBaseSettings.GetDataBase(_properties, newType);
            if (dbSource == null || dbTarget == null)
            {
                return;
            }

            try
            {
                // The confirmation shows node counts for both databases, counted without the
                // options table.
                if (displayMessage)
                {
                    const Tables tables = Tables.All;
                    const Tables excludeTable = tables & ~Tables.options;
                    var numDirectory = dbSource.GetNumNodes(excludeTable);
                    var numDirectoryNew = dbTarget.GetNumNodes(excludeTable);
                    if (MessageBox.Show(
                            string.Format(Resources.Preferences_CopyDatabaseConfirmMessage,
                                          sqlType, newType, numDirectory, numDirectoryNew, _properties.SQLType),
                            Resources.Preferences_CopySqlDatabaseCaption, MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                }

                // preserve cache optimize option
                var cacheOption = dbTarget.GetOption(OptionId.cache);
                // A MySQL target must get its maintenance lock first. If the lock cannot be
                // acquired, the user is told the database is busy and nothing is copied.
                var mysqlTarget = dbTarget.GetDbService()?.DbConnector as MySqlConnector;
                if (mysqlTarget != null && !mysqlTarget.TryAcquireMaintenanceLock(60))
                {
                    MessageBox.Show(
                        Resources.Preferences_DatabaseBusyMessage,
                        Resources.Preferences_CopySqlDatabaseCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                bool copied = false;
                RunWithDatabaseProgress(
                    string.Format(Resources.Preferences_CopyFromToProgressLabel, sqlType, newType),
                    () =>
                    {
                        try
                        {
                            // The target is dropped and recreated before copying, so its existing
                            // data is gone even if the copy later fails.
                            dbTarget.DropTables(Tables.All);
                            dbTarget.CreateTables(Tables.All);

                            var connectorTarget = dbTarget.GetDbService()?.DbConnector;
                            // Without a target connector the work returns early and copied stays
                            // false, after the target has already been recreated empty.
                            if (connectorTarget == null)
                            {
                                return;
                            }
                            connectorTarget.DisableTriggers = true;
                            // The options, image and directoriescache tables are not copied. The
                            // cache option read earlier is written back after a successful copy.
                            var tablesDirectory = Tables.All & ~(Tables.options | Tables.image | Tables.directoriescache);
                            if (connectorTarget.CopyNodeTable(dbSource.GetDbService().DbConnector,
                                                              tablesDirectory))
                            {
                                dbTarget.UpdateOption(cacheOption, OptionId.cache);
                                dbTarget.UpdateDataBase(true);
                                copied = true;
                            }
                            connectorTarget.DisableTriggers = false;
                        }
                        finally
                        {
                            // The lock is released in the work's finally block, whether the copy
                            // succeeds or throws.
                            mysqlTarget?.ReleaseMaintenanceLock();
                        }
                    });

                if (copied)
                {
                    isupdate = true;
                    // A MySQL-to-SQLite copy raises NodeColorsSyncRequested with the MySQL
                    // connection settings and the SQLite file TreeNodesData-SQLite.db in the
                    // settings folder.
                    if (sqlType == SQLType.MySQL && newType == SQLType.SQLite)
                    {
                        var mysqlDb = SettingsMain.DataBase;
                        var mysqlSchema = Product.GetDatabaseName(_properties.Plugin);
                        var sqlitePath = Path.Combine(
                            _settingsPath,
                            "TreeNodesData-" + SQLType.SQLite + ".db");
                        NodeColorsSyncRequested?.Invoke(
                            this,
                            new NodeColorsSyncEventArgs(
                                mysqlDb.Host,
                                mysqlDb.Port,
                                mysqlDb.User,
                                mysqlDb.Password,
                                mysqlSchema,
                                sqlitePath));
                    }
                }
            }
            catch (IndexOutOfRangeException ex1)
            {
                Logging.Instance.Warn(ex1);
                // An IndexOutOfRangeException triggers one retry without the confirmation prompt.
                // The flag makes a second failure rethrow, and that is caught below, logged and
                // shown; the flag is then cleared.
                if (_copyNodeTablesRetrying)
                {
                    throw;
                }

                _copyNodeTablesRetrying = true;
                try
                {
                    CopyNodeTables(ref isupdate, copyTables, false);
                }
                catch (Exception exception)
                {
                    Logging.Instance.Error(exception);
                    MessageBox.Show(exception.Message, Resources.Preferences_CopySqlDatabaseCaption,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    _copyNodeTablesRetrying = false;
                }
            }
        }

        /// <summary>
        /// Offers to import SQLite node tables into MySQL, but only while MySQL is the current
        /// type. After the Yes answer the copy runs with no further confirmation.
        /// </summary>
        private void OfferImportToMySql()
        {
            if (_properties.SQLType != SQLType.MySQL)
            {
                return;
            }

            var question =
                string.Format(Resources.Preferences_ImportToMySqlQuestion, SQLType.SQLite, SQLType.MySQL);
            if (MessageBox.Show(this, question, Resources.Preferences_ImportDatabaseMenuCaption,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            var update = false;
            var copyTables = new Dictionary<SQLType, SQLType> { { SQLType.SQLite, SQLType.MySQL } };
            try
            {
                // IndexOutOfRangeException is retried inside CopyNodeTables; any other failure
                // reaches the catch below.
                CopyNodeTables(ref update, copyTables, false);
            }
            catch (Exception exception)
            {
                Logging.Instance.Error(exception, $"{Logging.GetCurrentMethod()}: {SQLType.SQLite} -> {SQLType.MySQL}");
                MessageBox.Show(this, exception.Message, Resources.Preferences_ImportDatabaseFailedCaption,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // update stays false when no copy happened, for example when the lock was busy or a
            // database or connector was missing.
            if (!update)
            {
                return;
            }

            // The tree refresh flag is set only after a successful import.
            UpdateTreeView = true;
            MessageBox.Show(this, Resources.Preferences_OperationCompletedMessage,
                            Resources.Preferences_ImportCompletedCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
