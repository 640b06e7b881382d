/*
 * Lists the .sql and .db backups found in one folder, newest first, and restores the selected one
 * into the live database. The restore button uses the file's extension to choose a path. The
 * SQLite path imports the file on a worker task while a timer moves the progress bar. The MySQL
 * path rewrites the dump to a temp file through ReplaceFile and imports it with real progress
 * callbacks. Both paths report through the shared isSucces flag, which the button handler reads
 * after the await and the closing handler turns into the dialog result. While a restore runs,
 * isProcessing and the visible progress bar each keep the form from closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Forms.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using VelroRen.Core.Connectors;
using VelroRen.Core.Services;
using static VelroRen.Core.Services.Updater;
using VelroRen.Core.Types;
using Timer = System.Windows.Forms.Timer;

namespace Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Forms.Properties;
using MySqlConnector = VelroRen.Core.Connectors.MySqlConnector;
using ProgressBar = System.Windows.Forms.ProgressBar;
using Resources = Prinotix.Manager.Localization.Properties.Resources;
using Tables = VelroRen.Core.Types.Tables;

public class RestoreDataBaseForm : WrapperForm
{
    /// <summary>
    /// Folder scanned for backups; it is replaced when the user picks a different folder, and the
    /// list is then refilled.
    /// </summary>
    private string _pathToBackup;

    private readonly PluginContext _properties;

    /// <summary>
    /// Written by the restore paths, then narrowed by the button handler;
    /// RestoreDataBaseForm_FormClosing maps it to DialogResult.OK or Cancel.
    /// </summary>
    private bool isSucces;

    /// <summary>
    /// True only while ButtonRestore_Click awaits a restore; OnClosing cancels any close while it
    /// is set.
    /// </summary>
    private bool isProcessing;

    /// <summary>
    /// Exists only during a SQLite restore; StartFakeProgress creates it and StopFakeProgress
    /// disposes it and sets it to null.
    /// </summary>
    private Timer _fakeProgressTimer;

    private IContainer components;

    private ListView listViewSQLRestore;

    private Prinotix.Forms.Button buttonRestore;

    private ColumnHeader columnHeader1;

    private Prinotix.Forms.Button buttonPathToBackup;

    private ColumnHeader columnHeaderDate;

    private ColumnHeader columnHeaderSize;

    private ProgressBar progressBar1;

    public RestoreDataBaseForm(string pathToBackup, PluginContext properties)
    {
        _pathToBackup = pathToBackup;
        _properties = properties;
        InitializeComponent();
        // Runs after InitializeComponent because the controls are created there; the localized
        // texts replace the designer's English defaults.
        Icon = ResourceImages.prinotix_main;
        Text = Resources.Forms_RestoreDatabase;
        columnHeaderDate.Text = Resources.Forms_ColumnDateCreated;
        columnHeaderSize.Text = Resources.Forms_ColumnSize;
        buttonRestore.Text = Resources.Forms_RestoreDatabase;
        buttonPathToBackup.Text = Resources.Forms_SetPath;
        base.Load += RestoreDataBaseForm_Load;
        // Cancel is the default; only a successful restore of the configured database type turns
        // it into OK on closing.
        DialogResult = DialogResult.Cancel;
        base.FormClosing += RestoreDataBaseForm_FormClosing;
        listViewSQLRestore.MouseDoubleClick += ListViewSQLRestore_MouseDoubleClick;
    }

    private void RestoreDataBaseForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Runs on every close, including the title bar button, so the result always reflects the
        // last restore.
        DialogResult = (isSucces ? DialogResult.OK : DialogResult.Cancel);
    }

    private void ListViewSQLRestore_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // FocusedItem is null when nothing has focus; Name holds the full path set in
        // FillListView, not the displayed file name.
        if (string.IsNullOrWhiteSpace(listViewSQLRestore.FocusedItem?.Name))
        {
            return;
        }
        ExploreFile(listViewSQLRestore.FocusedItem.Name);
    }

    private void ExploreFile(string fileName)
    {
        try
        {
            // explorer.exe is located in the directory AssetPath.GetDirectoryName returns for the
            // system folder, and the full path is started directly.
            string directoryName = AssetPath.GetDirectoryName(Environment.SystemDirectory);
            string path = Path.Combine(directoryName, "explorer.exe");
            // /select with the quoted path opens Explorer with that file highlighted; the quotes
            // keep a path with spaces as one argument.
            string arguments = string.Format("/e, /select, \"{0}\"", fileName);
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                Arguments = arguments,
                UseShellExecute = false
            });
        }
        catch (Exception ex)
        {
            // A failure to start Explorer is shown to the user, not logged.
            MessageBox.Show(this, ex.Message, Resources.Common_Error);
        }
    }

    private async void ButtonRestore_Click(object sender, EventArgs e)
    {
        try
        {
            // MultiSelect is off in the designer, so index 0 below is the only selected item.
            if (listViewSQLRestore.SelectedItems.Count == 0)
            {
                return;
            }
            // Disables the list and both buttons and shows the bar; the short await returns to the
            // message loop so these changes paint before the restore starts.
            StartProgressBarUpdate();
            await Task.Delay(100);
            ListViewItem listViewItem = listViewSQLRestore.SelectedItems[0];
            SQLType sqlType = GetSqlType(listViewItem.Name);
            // Reset for each run so a previous success cannot leak into this one.
            isSucces = false;
            isProcessing = true;
            // The original title is saved so it can be put back once the restore ends.
            string titlesave = Text;
            Text = Text + "\t\t\t" + Resources.RestoreDataBaseForm_PleaseWait;
            // SQLType.Unknown matches no case, so nothing is restored and isSucces stays false.
            switch (sqlType)
            {
                case SQLType.SQLite:
                    await RestoreSQLiteDatabaseAsync(listViewItem);
                    break;
                case SQLType.MySQL:
                    await RestoreMySQLDatabaseAsync(listViewItem);
                    break;
            }
            // Both restore methods catch their own exceptions, so this reset also runs after a
            // failed restore.
            Text = titlesave;
            progressBar1.Visible = false;
            isProcessing = false;
            if (isSucces)
            {
                // From here isSucces means the restored type is the configured one: restoring a
                // MySQL backup while SQLite is configured still shows the success message but
                // closes with Cancel.
                isSucces = sqlType == _properties.SQLType;
                if (sqlType == SQLType.MySQL)
                {
                    // Only a MySQL restore triggers the embedding mirror rebuild.
                    TriggerEmbeddingMirrorRebuildAfterRestore();
                }
                MessageBox.Show(this, string.Format(Resources.Forms_RestoreSuccess, sqlType), Resources.Forms_RestoreDatabase, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Closing is allowed now because isProcessing is false and the bar is hidden.
                Close();
            }
        }
        catch (Exception ex)
        {
            // An exception escaping an async void handler would be rethrown on the UI thread, so
            // everything is logged here instead.
            Logging.Instance.Error(ex);
        }
    }

    private void TriggerEmbeddingMirrorRebuildAfterRestore()
    {
        // Returns silently when there is no database, the connector is not a MySqlConnector, or no
        // mirror path resolves.
        DbService dbService = _properties.DataBase?.GetDbService();
        string mirrorPath = DataBaseSettings.ResolveEmbeddingMirrorPath(_properties);
        if (!(dbService?.DbConnector is MySqlConnector) || string.IsNullOrWhiteSpace(mirrorPath))
        {
            return;
        }

        // The rebuild runs on the thread pool so the success dialog and Close are not held up; it
        // uses only dbService and mirrorPath captured here, not the form.
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                // The row count is logged only when the rebuild returns true; a false return is
                // not logged.
                if (dbService.RebuildEmbeddingMirror(mirrorPath, out var rowCount, true))
                {
                    Logging.Instance.Info($"[EmbeddingMirror] rebuilt after restore: {rowCount} rows");
                }
            }
            catch (Exception ex)
            {
                // Catching here matters: an unhandled exception on a thread pool thread ends the
                // process.
                Logging.Instance.Error(ex, "[EmbeddingMirror] rebuild after restore failed");
            }
        });
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Works together with OnFormClosing, which cancels while the bar is visible; either
        // condition blocks closing during a restore.
        if (isProcessing)
        {
            e.Cancel = true;
        }
        base.OnClosing(e);
    }

    /// <summary>
    /// Copies the dump line by line to newFilePath, making three kinds of change. The regex
    /// replaces matches with newString in the first maxLineIndex + 1 lines (three with the
    /// default). Table statements in the schema section are lowercased for every known table.
    /// Trigger bodies that name known tables are lowercased the same way. SET FOREIGN_KEY_CHECKS =
    /// 0 is written first, but only if the source has at least one line.
    /// </summary>
    private static void ReplaceFile(string filePath, string newFilePath, Regex replace, string newString, int maxLineIndex = 2)
    {
        var tables = new List<string>
        {
            "DROP TABLE IF EXISTS `{0}`",
            "CREATE TABLE IF NOT EXISTS `{0}`",
            "REFERENCES `{0}`",
            "ALTER TABLE `{0}`",
            "INSERT INTO `{0}`",
            "ALTER TABLE `{0}` ENABLE KEYS"
        };
        // Trigger templates name tables without backticks, unlike the table templates above.
        var triggerStarts = new List<string>();
        triggerStarts.Add("INSERT ON {0} FOR EACH ROW");
        triggerStarts.Add("AFTER UPDATE ON {0} FOR EACH ROW");
        triggerStarts.Add("BEFORE DELETE ON {0} FOR EACH ROW");
        triggerStarts.Add("INSERT INTO {0}(");
        triggerStarts.Add("VALUES('{0}'");

        TableSet data;
        data.tables = Enum.GetValues(typeof(Tables)).Cast<Tables>().ToList();
        // All and None are excluded because they name no real table.
        data.tables.RemoveAll(tb => tb == Tables.All || tb == Tables.None);

        // A cheap prefix test that decides whether a line is worth scanning against the much
        // larger pair lists.
        static bool StartsWithAny(string line, string[] prefixes)
        {
            foreach (var prefix in prefixes)
            {
                if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Replaces only the first case-insensitive occurrence and keeps the rest of the source as
        // it is.
        static string ReplaceIgnoreCase(string source, string from, string to)
        {
            var index = source.IndexOf(from, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return source;
            }
            return source.Substring(0, index) + to + source.Substring(index + from.Length);
        }

        // Each pair lowercases the whole fragment, keywords included; with a table named Foo one
        // pair is ("CREATE TABLE IF NOT EXISTS `Foo`", "create table if not exists `foo`").
        var oldPairs = BuildReplacePairs(tables, ref data);
        var triggerPairs = BuildReplacePairs(triggerStarts, ref data);
        // Coarse prefixes that gate the pair loops; a template whose statement starts with none of
        // them would never be applied.
        var searchStarts = new[] { "DROP TABLE", "CREATE TABLE", "REFERENCES", "ALTER TABLE", "INSERT INTO" };
        var triggerBodyStarts = new[] { "INSERT ON", "AFTER UPDATE ON", "BEFORE DELETE ON", "INSERT INTO", "VALUES('" };
        var inSchema = false;
        var inTrigger = false;
        // The reader also detects byte order marks; the writer always produces UTF-8 and
        // overwrites any existing newFilePath.
        using var sr = new StreamReader(filePath, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 64 * 1024);
        using var sw = new StreamWriter(newFilePath, false, Encoding.UTF8, bufferSize: 64 * 1024);
        int lines = 0;
        // ReadLine returns null at the end of the file, which the { } pattern rejects, and the
        // loop ends.
        while (sr.ReadLine() is { } text)
        {
            if (lines == 0)
            {
                sw.WriteLine("SET FOREIGN_KEY_CHECKS = 0;");
            }
            // lines counts the source lines already written, so indices 0 to maxLineIndex are the
            // first maxLineIndex + 1 lines.
            if (lines <= maxLineIndex)
            {
                text = ReplaceLine(text, replace, newString);
            }
            if (!inSchema && text.StartsWith("DROP TABLE IF EXISTS", StringComparison.OrdinalIgnoreCase))
            {
                inSchema = true;
            }
            // Once the first DROP TRIGGER line is seen, trigger mode stays on until the end of the
            // file.
            if (!inTrigger && text.StartsWith("DROP TRIGGER", StringComparison.OrdinalIgnoreCase))
            {
                inTrigger = true;
            }
            if (inSchema && StartsWithAny(text, searchStarts))
            {
                foreach (var pair in oldPairs)
                {
                    var from = pair.from;
                    var to = pair.to;
                    if (text.IndexOf(from, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // A line that is exactly the fragment becomes its lowercase form;
                        // otherwise only the first occurrence is swapped, so several pairs can
                        // change one line in turn.
                        text = string.Compare(text, from, StringComparison.OrdinalIgnoreCase) == 0
                            ? to
                            : ReplaceIgnoreCase(text, from, to);
                    }
                }
                // Checked after rewriting, so the ENABLE KEYS line itself is still rewritten
                // before schema mode ends.
                if (text.IndexOf("ENABLE KEYS */;", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    inSchema = false;
                }
            }
            if (inTrigger && StartsWithAny(text, triggerBodyStarts))
            {
                foreach (var pair in triggerPairs)
                {
                    var from = pair.from;
                    var to = pair.to;
                    if (text.IndexOf(from, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Trigger lines have no whole-line case; only the first occurrence of each
                        // fragment is swapped.
                        text = ReplaceIgnoreCase(text, from, to);
                    }
                }
            }
            sw.WriteLine(text);
            lines++;
        }
    }

    /// <summary>
    /// A null regex leaves the line unchanged.
    /// </summary>
    private static string ReplaceLine(string line, Regex replace, string newString)
    {
        if (replace != null)
        {
            line = replace.Replace(line, newString);
        }
        return line;
    }

    private void RestoreDataBaseForm_Load(object sender, EventArgs e)
    {
        // The list is filled from the path passed to the constructor.
        FillListView();
    }

    private void buttonPathToBackup_Click(object sender, EventArgs e)
    {
        using FolderBrowser folderBrowser = new FolderBrowser("", false)
        {
            SelectedPath = _pathToBackup
        };
        // The list is refilled only when a folder was chosen and AssetPath.IsPathEquals finds it
        // different from the current one.
        if (folderBrowser.ShowDialog(this) == DialogResult.OK && !AssetPath.IsPathEquals(folderBrowser.SelectedPath, _pathToBackup))
        {
            _pathToBackup = folderBrowser.SelectedPath;
            FillListView();
        }
    }

    private void FillListView()
    {
        // A blank or missing folder leaves the current list as it is rather than clearing it.
        if (string.IsNullOrWhiteSpace(_pathToBackup) || !Directory.Exists(_pathToBackup))
        {
            return;
        }
        List<FileInfo> shellItems = GetShellItems();
        shellItems.RemoveAll((FileInfo file) => file == null);
        List<ListViewItem> list = new List<ListViewItem>();
        // These keys match the group Names set in InitializeComponent; any item that is not MySQL
        // goes to the SQLite group.
        ListViewGroup listViewGroup = listViewSQLRestore.Groups["MySQL"];
        ListViewGroup listViewGroup2 = listViewSQLRestore.Groups["SQLite"];
        foreach (FileInfo item in shellItems)
        {
            try
            {
                if (item != null)
                {
                    // Text shows only the file name, while Name keeps the full path that the
                    // double click, restore and selection handlers all use.
                    ListViewItem listViewItem = new ListViewItem(Path.GetFileName(item.FullName))
                    {
                        Name = item.FullName,
                        Group = (GetSqlType(item.FullName) == SQLType.MySQL) ? listViewGroup : listViewGroup2
                    };
                    DateTime dt = item.LastWriteTime;
                    listViewItem.SubItems.Add(dt.ToLongDateString() + " " + dt.ToLongTimeString());
                    listViewItem.SubItems.Add(Strings.FormatSize((ulong)item.Length));
                    list.Add(listViewItem);
                }
            }
            catch (Exception ex)
            {
                // A file that fails here, for example one deleted since enumeration, is logged and
                // skipped; the other files are still listed.
                Console.WriteLine(ex.Message);
                Logging.Instance.Error(ex, item?.ToString());
            }
        }
        listViewSQLRestore.Items.Clear();
        listViewSQLRestore.Items.AddRange(list.ToArray());
        listViewSQLRestore.Invalidate();
        columnHeaderDate.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
        columnHeaderSize.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
        // The name column takes the width left after the two content-sized columns, less 5 pixels:
        // a 624-pixel client area with a 200-pixel date column and a 60-pixel size column leaves
        // 359.
        columnHeader1.Width = listViewSQLRestore.ClientSize.Width - 5 - columnHeaderDate.Width - columnHeaderSize.Width;
    }

    private List<FileInfo> GetShellItems()
    {
        List<FileInfo> list = new List<FileInfo>();
        try
        {
            if (!string.IsNullOrWhiteSpace(_pathToBackup) && Directory.Exists(_pathToBackup))
            {
                // Only the top level of the folder is enumerated, and any file that is not .sql or
                // .db is dropped.
                list = new DirectoryInfo(_pathToBackup).EnumerateFiles().ToList();
                list.RemoveAll((FileInfo file) => GetSqlType(file.FullName) == SQLType.Unknown);
            }
        }
        catch (Exception ex)
        {
            // An enumeration error is logged, and the list, possibly empty, is still sorted and
            // returned.
            Console.WriteLine(ex.Message);
            Logging.Instance.Error(ex);
        }
        // Newest first by last write time, so the most recent backup heads its group.
        ShellDateComparer comparer = new ShellDateComparer(SortOrder.Descending);
        list.Sort(comparer);
        return list;
    }

    private void ListViewSQLRestore_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        // There is nothing to reconcile when no item is selected.
        if (listViewSQLRestore.SelectedIndices.Count < 1 || e.Item == null)
        {
            return;
        }
        // Looks for another selected item of the same backup type as the one just changed, so that
        // at most one item per type stays selected.
        ListViewItem listViewItem = listViewSQLRestore.SelectedItems.Cast<ListViewItem>().LastOrDefault((ListViewItem itm) => itm != e.Item && GetSqlType(e.Item.Name) == GetSqlType(itm.Name));
        if (listViewItem != null)
        {
            // The handler is detached while deselecting because removing the index raises
            // ItemSelectionChanged again.
            listViewSQLRestore.ItemSelectionChanged -= ListViewSQLRestore_ItemSelectionChanged;
            listViewSQLRestore.SelectedIndices.Remove(listViewItem.Index);
            listViewSQLRestore.ItemSelectionChanged += ListViewSQLRestore_ItemSelectionChanged;
        }
        buttonRestore.Enabled = listViewSQLRestore.SelectedIndices.Count > 0;
    }

    private static SQLType GetSqlType(string file)
    {
        // The type is decided by extension alone; the file contents are not inspected here.
        if (file.EndsIgnoreCase(".sql"))
        {
            return SQLType.MySQL;
        }
        if (file.EndsIgnoreCase(".db"))
        {
            return SQLType.SQLite;
        }
        return SQLType.Unknown;
    }

    private async Task RestoreSQLiteDatabaseAsync(ListViewItem item)
    {
        // The timer ticks on the UI thread while RestoreSQLiteDatabase blocks a worker, so the bar
        // keeps moving.
        StartFakeProgress();

        try
        {
            string failureReason = null;
            // failureReason is a captured local written through the out parameter on the worker;
            // it is read only after the await, when the worker has finished.
            isSucces = await Task.Run(() => RestoreSQLiteDatabase(item.Name, _properties, out failureReason));
            if (!isSucces)
            {
                MessageBox.Show(this, string.Format(Resources.Preferences_ImportSQLiteFailedMessage, failureReason), Resources.Forms_RestoreDatabase, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        catch (Exception ex)
        {
            // Precondition exceptions from RestoreSQLiteDatabase (missing file, same file, invalid
            // backup) land here and are shown with a restart hint.
            MessageBox.Show(this, ex.Message + "\n" + Resources.Forms_RestoreRestartHint, Resources.Forms_RestoreDatabase, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            // The bar jumps to 100 whether the restore succeeded or not.
            StopFakeProgress();
        }
    }

    /// <summary>
    /// Replaces the live SQLite database with the given backup file. The current database is
    /// backed up first, and the import is retried up to 5 times when it fails.
    /// </summary>
    /// <param name="sourceDatabasePath">Path to the .db backup file to restore from.</param>
    /// <param name="properties">Plugin context providing the live database path.</param>
    /// <param name="failureReason">Receives a short reason when the method returns false.</param>
    /// <returns>True when the restore completed.</returns>
    internal static bool RestoreSQLiteDatabase(string sourceDatabasePath, PluginContext properties, out string failureReason)
    {
        failureReason = null;

        if (properties == null)
        {
            throw new ArgumentNullException(nameof(properties));
        }

        if (string.IsNullOrWhiteSpace(sourceDatabasePath) || !File.Exists(sourceDatabasePath))
        {
            throw new FileNotFoundException(sourceDatabasePath);
        }

        var currentDatabasePath = properties.Paths.DataBasePath;
        // Restoring the live file onto itself is refused before either file is opened.
        if (AssetPath.IsPathEquals(sourceDatabasePath, currentDatabasePath))
        {
            throw new InvalidOperationException(Resources.Preferences_SameDatabaseFileMessage);
        }

        var sourceConnector = new SQLiteConnector(sourceDatabasePath, true);
        // The backup is validated before the live database is touched, so a bad file fails without
        // any backup being made.
        if (!sourceConnector.IsDatabaseAvalible || !SQLiteConnector.CheckDatabase(sourceConnector, true))
        {
            throw new InvalidDataException(Resources.Preferences_InvalidSQLiteDatabaseMessage);
        }

        // The current database is backed up only if the file exists and can be opened; otherwise
        // no backup is made.
        if (File.Exists(currentDatabasePath) && new SQLiteConnector(currentDatabasePath, true).IsDatabaseAvalible)
        {
            properties.BackUpCurrentDataBase(true);
        }

        // attempt-- > 0 tests before decrementing, so the body runs for 4, 3, 2, 1 and 0: five
        // tries, with each failure waiting 250 ms, about 1.25 s of waiting in all.
        for (var attempt = 5; attempt-- > 0; )
        {
            // When the live file is missing, the backup is copied in directly and true is returned
            // without the integrity check or schema update.
            if (!File.Exists(currentDatabasePath))
            {
                FileEx.Copy(sourceDatabasePath, currentDatabasePath, true);
                return true;
            }

            var targetConnector = new SQLiteConnector(currentDatabasePath, true);
            if (!targetConnector.IsDatabaseAvalible)
            {
                // A locked or unavailable target is treated as temporary and retried after the
                // wait.
                failureReason = "Target database is locked or unavailable: " + currentDatabasePath;
                Thread.Sleep(250);
            }
            else if (!targetConnector.ImportDatabase(sourceDatabasePath))
            {
                failureReason = targetConnector.LastError?.Message ?? "Import completed but the copied database failed the integrity check.";
                Thread.Sleep(250);
            }
            else
            {
                // The order matters: optimize, check integrity, update the schema, then check
                // again; a failure at any stage records its reason and repeats the whole import.
                targetConnector.OptimizeDatabase(true);
                if (!SQLiteConnector.CheckDatabase(targetConnector, true))
                {
                    failureReason = "Integrity check failed after import (before schema update).";
                    Thread.Sleep(250);
                }
                else
                {
                    var dataBase = new TreeDataBase(new SQLiteService(targetConnector));
                    dataBase.UpdateDataBase(true);
                    if (SQLiteConnector.CheckDatabase(targetConnector, true))
                    {
                        return true;
                    }
                    failureReason = "Integrity check failed after schema update.";
                    Thread.Sleep(250);
                }
            }
        }

        if (string.IsNullOrWhiteSpace(failureReason))
        {
            failureReason = $"All {5} attempts failed.";
        }

        // Only failures that outlast all five attempts are logged, with both paths.
        Logging.Instance.Error($"RestoreSQLiteDatabase failed: {failureReason} (source: {sourceDatabasePath}, target: {currentDatabasePath})");
        return false;
    }

    private async Task RestoreMySQLDatabaseAsync(ListViewItem item)
    {
        await Task.Run(() =>
        {
            try
            {
                // The MySQL database is requested explicitly, so the backup goes into MySQL even
                // when another type is configured.
                TreeDataBase dataBase = DataBaseSettings.GetDataBase(_properties, SQLType.MySQL, false);
                if (dataBase?.GetDbService() is MySqlService mySqlService)
                {
                    MySqlConnector dbConnector = (MySqlConnector)mySqlService.DbConnector;
                    // Route backup progress into the UI progress bar.
                    dbConnector.BackupProgressCallback = (int percent) =>
                    {
                        this.InvokeIfNeeded(() => progressBar1.Value = Math.Min(percent, 100));
                    };
                    try
                    {
                        // A backup of the current MySQL data is forced before anything is
                        // imported; its progress drives the bar, and the callback is cleared even
                        // if the backup throws.
                        _properties.BackUpCurrentDataBase(forceBackup: true);
                    }
                    finally
                    {
                        dbConnector.BackupProgressCallback = null;
                    }
                    // A locked table stops the restore after the backup has been made, leaving
                    // isSucces false.
                    if (dbConnector.IsTableLocked())
                    {
                        MessageBox.Show(Resources.Forms_RestoreRecoveryMode, Resources.Forms_RestoreDatabase, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    var databaseName = Product.GetDatabaseName(_properties.Plugin, "prinotix_");
                    // Normalizes the extension: .sql in any case is stripped and lowercase .sql
                    // appended, so BACKUP.SQL becomes BACKUP.sql.
                    var backupFileName = Regex.Replace(item.Name, ".sql$", string.Empty, RegexOptions.IgnoreCase) + ".sql";
                    // The rewritten dump goes to a fixed name in the temp folder, and a leftover
                    // from an earlier run is deleted first.
                    var tempfile = Path.Combine(Path.GetTempPath(), databaseName + ".sql");
                    if (FileEx.Exists(tempfile))
                    {
                        File.Delete(tempfile);
                    }
                    var dbprefix = "prinotix_";
                    var replaces = Enum.GetNames(typeof(Product.Plugin));
                    // Each plugin name except "Unknown" and the current database name becomes the
                    // prefix plus the lowercase name with any prefix removed. For example "Foo"
                    // becomes "prinotix_foo", so the regex matches every other product's database
                    // name in the header.
                    for (var i = 0; i < replaces.Length; i++)
                    {
                        if (!replaces[i].Equals("Unknown") && !replaces[i].Equals(databaseName, StringComparison.OrdinalIgnoreCase))
                        {
                            replaces[i] = dbprefix + replaces[i].ToLowerInvariant().Replace(dbprefix, string.Empty);
                        }
                    }
                    var replace = new Regex(string.Join("|", replaces), RegexOptions.IgnoreCase);
                    // GetRandomFileName returns 8 characters, a dot and 3 characters; without the
                    // dot this gives prinotix_ followed by 11 random characters.
                    var tempDatabase = dbprefix + Path.GetRandomFileName().Replace(".", string.Empty);
                    // In the first three lines every match of the product-name regex becomes the
                    // throwaway name.
                    ReplaceFile(backupFileName, tempfile, replace, tempDatabase);
                    var result = dbConnector.ImportDatabase(tempfile, (int percent) =>
                    {
                        this.InvokeIfNeeded(() => progressBar1.Value = Math.Min(percent, 100));
                    });
                    if (FileEx.Exists(tempfile))
                    {
                        File.Delete(tempfile);
                    }
                    // The throwaway database is dropped whether or not the import succeeded.
                    dataBase.UpdateTable("DROP DATABASE IF EXISTS `" + tempDatabase + "`");
                    if (result)
                    {
                        // On success the schema is migrated, CreateTables is called for Tables.All
                        // and the data is updated before isSucces is set; the flag is written here
                        // on the worker and read on the UI thread after the await.
                        Version2.Update(dataBase.GetDbService(), dataBase.GetDbService());
                        dataBase.GetDbService().CreateTables(Tables.All);
                        dataBase.UpdateDataBase(true);
                        isSucces = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown on the UI thread with the form as owner, and isSucces stays
                // false.
                this.InvokeIfNeeded(() =>
                {
                    MessageBox.Show(this, ex.Message, Resources.Forms_RestoreDatabase, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                });
            }
        });
    }

    private void StartProgressBarUpdate()
    {
        progressBar1.Value = 0;
        progressBar1.Visible = true;
        // The chained assignment disables the list and both buttons in one statement.
        buttonPathToBackup.Enabled = (buttonRestore.Enabled = (listViewSQLRestore.Enabled = false));
    }

    /// <summary>
    /// The SQLite import reports no progress, so the bar is driven by a timer that
    /// advances at a shrinking rate until the import finishes.
    /// </summary>
    private void StartFakeProgress()
    {
        progressBar1.Value = 0;
        _fakeProgressTimer?.Stop();
        _fakeProgressTimer?.Dispose();
        // Any earlier timer is stopped and disposed first, so only one timer ever ticks.
        _fakeProgressTimer = new Timer { Interval = 150 };
        _fakeProgressTimer.Tick += (s, e) =>
        {
            // Fast at the start, slower near the end, capped just short of 100% so the real completion snaps it to 100%.
            int current = progressBar1.Value;
            // From 0 the bar climbs 3 per 150 ms tick to 51 (17 ticks, about 2.6 s), then 1 per
            // tick to 80 (29 more ticks, about 4.4 s), and holds at 80 until StopFakeProgress.
            int step = current < 50 ? 3 : current < 80 ? 1 : 0;
            if (step > 0)
            {
                progressBar1.Value = Math.Min(current + step, 92);
            }
        };
        _fakeProgressTimer.Start();
    }

    private void StopFakeProgress()
    {
        // InvokeIfNeeded keeps access to the timer and the bar on the UI thread.
        this.InvokeIfNeeded(() =>
        {
            _fakeProgressTimer?.Stop();
            _fakeProgressTimer?.Dispose();
            _fakeProgressTimer = null;
            progressBar1.Value = 100;
        });
    }

    private void StopProgressBarUpdate()
    {
        progressBar1.Visible = false;
        // Re-enables the list and both buttons together.
        buttonPathToBackup.Enabled = (buttonRestore.Enabled = (listViewSQLRestore.Enabled = true));
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Closing is refused while the bar is visible, that is during a restore; otherwise the
        // controls are re-enabled before the base handler runs.
        if (progressBar1.Visible)
        {
            e.Cancel = true;
            return;
        }
        StopProgressBarUpdate();
        base.OnFormClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
        // Releases the designer's component container; the child controls are disposed by the base
        // form.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The group Names "SQLite" and "MySQL" are the keys FillListView looks up; if they were
    /// renamed, the lookup would return null and items would be ungrouped.
    /// </summary>
    private void InitializeComponent()
    {
        ListViewGroup listViewGroup = new ListViewGroup("SQLite Databases", HorizontalAlignment.Left);
        ListViewGroup listViewGroup2 = new ListViewGroup("MySQL Databases", HorizontalAlignment.Left);
        listViewSQLRestore = new System.Windows.Forms.ListView();
        columnHeader1 = new System.Windows.Forms.ColumnHeader();
        columnHeaderDate = new System.Windows.Forms.ColumnHeader();
        columnHeaderSize = new System.Windows.Forms.ColumnHeader();
        buttonRestore = new Prinotix.Forms.Button();
        buttonPathToBackup = new Prinotix.Forms.Button();
        progressBar1 = new System.Windows.Forms.ProgressBar();
        SuspendLayout();
        listViewSQLRestore.Columns.AddRange(new System.Windows.Forms.ColumnHeader[3] { columnHeader1, columnHeaderDate, columnHeaderSize });
        listViewSQLRestore.Dock = System.Windows.Forms.DockStyle.Top;
        listViewSQLRestore.FullRowSelect = true;
        listViewSQLRestore.GridLines = true;
        listViewGroup.Header = "SQLite Databases";
        listViewGroup.Name = "SQLite";
        listViewGroup2.Header = "MySQL Databases";
        listViewGroup2.Name = "MySQL";
        listViewSQLRestore.Groups.AddRange(new System.Windows.Forms.ListViewGroup[2] { listViewGroup, listViewGroup2 });
        listViewSQLRestore.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        listViewSQLRestore.HideSelection = false;
        listViewSQLRestore.Location = new System.Drawing.Point(6, 6);
        listViewSQLRestore.MultiSelect = false;
        listViewSQLRestore.Name = "listViewSQLRestore";
        listViewSQLRestore.Size = new System.Drawing.Size(628, 430);
        listViewSQLRestore.TabIndex = 0;
        listViewSQLRestore.UseCompatibleStateImageBehavior = false;
        listViewSQLRestore.View = System.Windows.Forms.View.Details;
        listViewSQLRestore.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(ListViewSQLRestore_ItemSelectionChanged);
        columnHeader1.Width = 416;
        columnHeaderDate.Text = "Date Created";
        columnHeaderSize.Text = "Size";
        buttonRestore.Enabled = false;
        buttonRestore.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
        buttonRestore.Location = new System.Drawing.Point(518, 442);
        buttonRestore.Name = "buttonRestore";
        buttonRestore.Size = new System.Drawing.Size(116, 29);
        buttonRestore.TabIndex = 1;
        buttonRestore.Text = "Restore Database";
        buttonRestore.UseVisualStyleBackColor = true;
        buttonRestore.Click += new System.EventHandler(ButtonRestore_Click);
        buttonPathToBackup.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
        buttonPathToBackup.Location = new System.Drawing.Point(396, 442);
        buttonPathToBackup.Name = "buttonPathToBackup";
        buttonPathToBackup.Size = new System.Drawing.Size(116, 29);
        buttonPathToBackup.TabIndex = 2;
        buttonPathToBackup.Text = "Set Path...";
        buttonPathToBackup.UseVisualStyleBackColor = true;
        buttonPathToBackup.Click += new System.EventHandler(buttonPathToBackup_Click);
        progressBar1.Location = new System.Drawing.Point(10, 447);
        progressBar1.Name = "progressBar1";
        progressBar1.Size = new System.Drawing.Size(380, 23);
        progressBar1.TabIndex = 3;
        progressBar1.Visible = false;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(640, 480);
        base.Controls.Add(progressBar1);
        base.Controls.Add(buttonPathToBackup);
        base.Controls.Add(buttonRestore);
        base.Controls.Add(listViewSQLRestore);
        base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        base.MaximizeBox = false;
        base.Name = "RestoreDataBaseForm";
        base.Padding = new System.Windows.Forms.Padding(6);
        base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Restore DataBase";
        ResumeLayout(false);
    }

    /// <summary>
    /// Builds every template and table combination, template by template: 6 templates and 10 tables
    /// give 60 pairs, the first 10 all DROP TABLE. data is passed by ref but only read.
    /// </summary>
    private static List<(string from, string to)> BuildReplacePairs(List<string> templates, ref TableSet data)
    {
        var list = new List<(string, string)>(templates.Count * data.tables.Count);
        foreach (var template in templates)
        {
            foreach (var table in data.tables)
            {
                var from = string.Format(template, table);
                list.Add((from, from.ToLowerInvariant()));
            }
        }
        return list;
    }

    /// <summary>
    /// Orders by LastWriteTime; Descending swaps the arguments so newer files come first. A null on
    /// either side counts as equal.
    /// </summary>
    private class ShellDateComparer : IComparer<FileInfo>
    {
        private readonly SortOrder sortOrder;

        public ShellDateComparer(SortOrder sortOrder)
        {
            this.sortOrder = sortOrder;
        }

        public int Compare(FileInfo itemX, FileInfo itemY)
        {
            if (itemX == null || itemY == null)
            {
                return 0;
            }
            if (itemY == itemX)
            {
                return 1;
            }
            try
            {
                if (sortOrder == SortOrder.Ascending)
                {
                    return DateTime.Compare(itemX.LastWriteTime, itemY.LastWriteTime);
                }
                return DateTime.Compare(itemY.LastWriteTime, itemX.LastWriteTime);
            }
            catch
            {
                // Any failure while comparing timestamps is rethrown as a plain Exception with a
                // fixed message.
                throw new Exception("Invalid Date Format.");
            }
        }
    }

    /// <summary>
    /// Wraps the table list for BuildReplacePairs; because its only field is a reference, copies of
    /// the struct share one list.
    /// </summary>
    private struct TableSet
    {
        public List<Tables> tables;
    }
}
