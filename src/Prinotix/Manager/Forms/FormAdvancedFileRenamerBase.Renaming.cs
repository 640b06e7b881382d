/*
 * Builds and applies the rename plan for the advanced renamer dialog, and handles its control
 * events. Edits to the mask, find/replace and option controls go through UpdateNewFileName, which
 * restarts a debounce timer; when the timer fires, RebuildNamesAsync computes new names off the UI
 * thread and writes them into the list view. Apply either closes the dialog with OK or, in
 * immediate-apply mode, builds NameMapping pairs from the list and runs ApplyHandler through
 * RunHandler. RunHandler also runs UndoHandler, and it folds each result into _appliedMappings so
 * that chained renames collapse to one original-to-final pair.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using static Prinotix.Forms.VisualStyles.ColorTheme;
using io = System.IO;
using kf = Prinotix.Forms;

namespace Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using AssetFile = Prinotix.IO.AssetFile;

public abstract partial class FormAdvancedFileRenamerBase : kf.MetroForm
{
    /// <summary>
    /// Reads each list row into a ListItemRename, using the row Tag as the old path and the
    /// new-name column as the new path. A row that throws is set in a bold font, its text is added
    /// to errorItem with a trailing space, and the error is logged. exData keeps only the last
    /// exception caught, and failed rows are left out of the returned list.
    /// </summary>
    private List<ListItemRename> BuildRenameItems(out Exception exData, out string errorItem)
    {
        List<ListItemRename> list = new List<ListItemRename>();
        exData = null;
        errorItem = string.Empty;
        Font font = new Font(assetListView.Font, FontStyle.Bold);
        assetListView.BeginUpdate();
        int renamedCount = 0;
        foreach (ListItemBase allItem in assetListView.GetAllItems(true))
        {
            try
            {
                // Resets every row to the normal font, so bold marks from an earlier failed pass
                // are cleared.
                allItem.Font = assetListView.Font;
                string oldName = allItem.Tag.ToString();
                string newName = allItem.SubItems[columnHeaderNewName.Index].Text;
                if (!string.IsNullOrWhiteSpace(newName))
                {
                    // With ignore-path on, the typed name is taken as a bare name and joined to
                    // the old file's directory.
                    if (IsIgnorePath)
                    {
                        newName = AssetPath.Combine(AssetPath.GetDirectoryName(oldName), newName);
                    }
                    // A name that contains a directory or volume separator is normalized to a full
                    // path. Invalid path text is kept as typed rather than failing the row.
                    if (oldName != newName
                        && newName.IndexOfAny(new[] { io.Path.DirectorySeparatorChar, io.Path.AltDirectorySeparatorChar, io.Path.VolumeSeparatorChar }) >= 0)
                    {
                        try { newName = AssetPath.GetFullPath(newName); }
                        catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is io.PathTooLongException) { }
                    }

                }

                ListItemRename item = new ListItemRename(allItem, oldName, newName, allItem.Name);
                list.Add(item);
                renamedCount++;
            }
            catch (Exception ex)
            {
                exData = ex;
                allItem.Font = font;
                errorItem += allItem.Text + " ";
                global::Prinotix.Proxy.Logging.Instance.Error(ex, allItem.Text + " | " + (allItem.Tag ?? allItem.Name)?.ToString());
            }
        }
        assetListView.EndUpdate();
        return list;
    }
    /// <summary>
    /// Only in immediate-apply mode does Apply stop closing the dialog (DialogResult.None). In that
    /// mode Cancel becomes Close and Undo is shown, because renames happen while the dialog stays
    /// open.
    /// </summary>
    private void ArrangeApplyButtons()
    {
        if (!UsesImmediateApply)
        {
            return;
        }

        buttonApply.DialogResult = DialogResult.None;
        buttonCancel.Text = Resources.Renamer_Close;
        buttonUndo.Visible = true;
    }

    /// <summary>
    /// Applies the renames in place without closing the dialog. If any row could not be read, the
    /// whole apply is aborted.
    /// </summary>
    private void ApplyNow()
    {
        List<ListItemRename> items = BuildRenameItems(out Exception exData, out string errorItem);
        if (exData != null)
        {
            labelMessage.Text = exData.Message + " " + errorItem;
            MessageBox.Show(this, exData.Message, Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        // Only rows whose name really changes become mappings. The request still carries every
        // item along with those mappings.
        List<NameMapping> mappings = new List<NameMapping>();
        foreach (ListItemRename item in items)
        {
            if (item.OldFileName != item.NewFileName)
            {
                mappings.Add(new NameMapping(item.OldFileName, item.NewFileName));
            }
        }

        if (mappings.Count == 0)
        {
            labelMessage.Text = Resources.Renamer_NothingToRename;
            return;
        }

        RunHandler(() => ApplyHandler(new RenameRequest(items, AllowShellRename, mappings)), Resources.Renamer_AppliedMessage);
    }

    /// <summary>
    /// Runs an apply or undo handler with the buttons disabled and a wait cursor showing. The
    /// finally block turns them back on even when the handler throws and the method returns early.
    /// </summary>
    private void RunHandler(Func<RenameResult> run, string messageFormat)
    {
        RenameResult result;
        Stopwatch stopwatch = Stopwatch.StartNew();
        base.UseWaitCursor = true;
        buttonApply.Enabled = buttonUndo.Enabled = buttonCancel.Enabled = false;
        try
        {
            result = run();
        }
        catch (Exception ex)
        {
            Logging.Instance.Error(ex, "Rename failed");
            labelMessage.Text = ex.Message;
            MessageBox.Show(this, ex.Message, Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        finally
        {
            base.UseWaitCursor = false;
            buttonApply.Enabled = buttonUndo.Enabled = buttonCancel.Enabled = true;
        }

        // A null result is reported as nothing to undo. This applies to apply runs as well as undo
        // runs.
        if (result == null)
        {
            labelMessage.Text = Resources.Renamer_NothingToUndo;
            return;
        }
        if (result.Cancelled)
        {
            return;
        }

        // The elapsed time is taken before merging and refreshing, so the log line shows handler
        // time and list-refresh time separately.
        long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
        MergeApplied(result.Mappings);
        ApplyRenamedPaths(result.Mappings);
        // The format receives the mapping count, the numbered count and the skipped count as {0},
        // {1} and {2}.
        labelMessage.Text = string.Format(messageFormat, result.Mappings.Count, result.NumberedCount, result.SkippedCount);
        UpdateNewFileName();
        Logging.Instance.Info($"[Rename] dialog: handler={elapsedMilliseconds} ms, list refresh={stopwatch.ElapsedMilliseconds - elapsedMilliseconds} ms");
    }

    /// <summary>
    /// Folds new mappings into _appliedMappings so that chains collapse. For example, an existing
    /// A→B plus a new B→C becomes A→C, and a later C→A then removes the entry because it returns to
    /// its origin. Lookups use a snapshot taken before the loop, so a mapping added earlier in the
    /// same batch is never matched by a later one.
    /// </summary>
    private void MergeApplied(IReadOnlyList<NameMapping> mappings)
    {
        List<NameMapping> list = new List<NameMapping>(_appliedMappings);
        foreach (NameMapping mapping in mappings)
        {
            NameMapping existing = list.Find((NameMapping item) => string.Equals(item.NewPath, mapping.OldPath, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                _appliedMappings.Add(new NameMapping(mapping.OldPath, mapping.NewPath));

                continue;
            }

            _appliedMappings.Remove(existing);
            // Compared case-sensitively, so a rename that only changes letter case back is still
            // kept as an entry.
            if (!string.Equals(existing.OldPath, mapping.NewPath, StringComparison.Ordinal))
            {
                _appliedMappings.Add(new NameMapping(existing.OldPath, mapping.NewPath));
            }
        }
    }

    protected virtual void ApplyRenamedPaths(IReadOnlyList<NameMapping> mappings)
    {
    }

    /// <summary>
    /// Rewrites usedFiles and _renameItems so they point to the new paths. Old paths match
    /// case-insensitively, and if two mappings share an old path, the later one wins.
    /// </summary>
    protected void UpdateUsedPaths(IReadOnlyList<NameMapping> mappings)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (NameMapping mapping in mappings)
        {
            dictionary[mapping.OldPath] = mapping.NewPath;
        }

        for (int i = 0; i < usedFiles.Count; i++)
        {
            if (dictionary.TryGetValue(usedFiles[i].ResolvedFile ?? string.Empty, out string value))
            {
                // A renamed entry is replaced by a new AssetItem built from the new path. Other
                // fields of the old entry are not carried over.
                usedFiles[i] = new AssetItem(value, value, 1);
            }
        }

        // The new entries are collected into a list before the dictionary is cleared and refilled,
        // because a dictionary cannot be changed while it is being enumerated. If two keys map to
        // the same new key, the later one overwrites the earlier.
        List<KeyValuePair<string, RenameItem>> list = new List<KeyValuePair<string, RenameItem>>(_renameItems.Count);
        foreach (KeyValuePair<string, RenameItem> renameItem in _renameItems)
        {
            if (dictionary.TryGetValue(renameItem.Key, out string value2))
            {
                list.Add(new KeyValuePair<string, RenameItem>(value2, new RenameItem(value2, renameItem.Value.FileDataId, renameItem.Value.MaxVersion, renameItem.Value.Renderer, renameItem.Value.IsFolder)));
            }
            else
            {
                list.Add(renameItem);
            }
        }

        _renameItems.Clear();
        foreach (KeyValuePair<string, RenameItem> item in list)
        {
            _renameItems[item.Key] = item.Value;
        }
    }

    /// <summary>
    /// Sets up the dialog. IsPreLoading stays true while controls and settings are filled in. The
    /// call at the end of the method syncs the enabled state of ignore-path and starts the first
    /// name rebuild. ResetRenameSettings runs this method again.
    /// </summary>
    private void FormAdvancedFileRenamer_Load(object sender, EventArgs e)
    {
        IsPreLoading = true;
        OwnListColumns();
        var comboBoxItems = comboBoxUpper.Items;
        object[] items = new string[5]
        {
            Resources.Renamer_CaseNoChange,
            Resources.Renamer_CaseLower,
            Resources.Renamer_CaseUpper,
            Resources.Renamer_CaseFirstLetter,
            Resources.Renamer_CaseFirstWord
        };
        comboBoxItems.AddRange(items);
        LoadSettings();
        _rendererFormats = RendererFormatMap.Parse(Properties.Settings.Default.RendererFormats);
        ArrangeMaskControls();
        ArrangeApplyButtons();
        InitTranslateUi();
        InitAiNameUi();
        base.Size = Properties.Settings.Default.RenamerFormSize;
        // Adds the item count to the window title.
        Text += string.Format(Resources.Renamer_ItemsCountSuffix, usedFiles.Count);
        IsPreLoading = false;
        ColorTheme.UseDarkTheme = UseDarkTheme = true;
        SetColor(this, false);
        checkBoxRenameOnHdd_CheckedChanged(null, EventArgs.Empty);
    }

    /// <summary>
    /// Shows or hides the mask buttons by mode. When asset tracking options are shown, the layout
    /// from the designer is kept unchanged.
    /// </summary>
    private void ArrangeMaskControls()
    {
        bool showTracking = ShowAssetTrackingOptions;
        bool showModelTokens = AllowModelTokens;

        buttonPath.Visible = showTracking;
        checkBoxIgnorePath.Visible = showTracking;
        checkBoxRenameOnHdd.Visible = showTracking;
        buttonVersion.Visible = showModelTokens;
        buttonRenderer.Visible = showModelTokens;
        buttonRendererFormat.Visible = showModelTokens;
        if (showTracking)
        {
            return;
        }

        // Even positions go to the buttonPath column and odd positions to the buttonName column,
        // two per row. For example, i = 3 lands in the buttonName column at top = firstRowTop + 1 * stepY.
        int sharedTop = buttonPath.Left;
        int leftTop = buttonName.Left;
        int sharedHeight = buttonPath.Width;
        int leftHeight = buttonName.Width;
        int firstRowTop = textBoxFileMask.Bottom + 3;
        int stepY = buttonName.Height + 1;

        // Without the asset tracking row, reflow the remaining buttons in place
        // instead of leaving an empty column behind.
        Control[] reflow = showModelTokens
            ? new Control[] { buttonName, buttonExtension, buttonCounter, buttonVersion, buttonRenderer, buttonRendererFormat }
            : new Control[] { buttonName, buttonExtension, buttonCounter };
        // Each button is placed at the Left and Width of buttonPath or buttonName, depending on
        // whether its index is even or odd. The row is i / 2, so the six-button set fills three
        // rows and the three-button set fills two.
        for (int i = 0; i < reflow.Length; i++)
        {
            PlaceMaskControl(reflow[i], i % 2 == 0 ? sharedTop : leftTop, i % 2 == 0 ? sharedHeight : leftHeight, firstRowTop + (i / 2 * stepY));
        }
    }

    private static void PlaceMaskControl(Control control, int left, int width, int top)
    {
        control.Left = left;
        control.Top = top;
        control.Width = width;
    }

    /// <summary>
    /// Saves the edited renderer formats right away, but only on OK. The names are then rebuilt so
    /// they use the new formats.
    /// </summary>
    private void buttonRendererFormat_Click(object sender, EventArgs e)
    {
        using (RendererFormatsForm rendererFormatsForm = new RendererFormatsForm(_rendererFormats))
        {
            if (rendererFormatsForm.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            _rendererFormats = rendererFormatsForm.Formats;
            Properties.Settings.Default.RendererFormats = RendererFormatMap.Serialize(_rendererFormats);
            Properties.Settings.Default.Save();
        }

        UpdateNewFileName();
    }

    private void buttonFileMask_Click(object sender, EventArgs e)
    {
        // The regex removes everything from the first run of whitespace onward, so a button
        // labelled "[X] Something" inserts only "[X]".
        string token = Regex.Replace(((Button)sender).Text, "\\s{1,}.*", string.Empty).Trim();
        // The path token is always put at the start of the mask, not at the caret. Init then runs
        // again, because path handling changes.
        if (token == PATH)
        {
            textBoxFileMask.Text = PATH + textBoxFileMask.Text;
            Init();
            UpdateNewFileName();
        }
        else
        {
            textBoxFileMask.Paste(token);
        }
    }

    private void checkBoxIgnorePath_CheckedChanged(object sender, EventArgs e)
    {
        Init();
        UpdateNewFileName();
    }

    /// <summary>
    /// Renaming on disk disables ignore-path. It also shows a warning when shell renaming is
    /// allowed and any file has a non-zero FileStatus.
    /// </summary>
    private void checkBoxRenameOnHdd_CheckedChanged(object sender, EventArgs e)
    {
        checkBoxIgnorePath.Enabled = !checkBoxRenameOnHdd.Checked;
        Init();
        UpdateNewFileName();
        if (AllowShellRename && usedFiles.Any((AssetItem itm) => itm.FileStatus != 0))
        {
            labelMessage.Text = Resources.Renamer_OnlyStatusOk;
        }
    }

    private void textBoxFileMask_TextChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
        // Focus is not taken back while _maskSwapping is set.
        if (!_maskSwapping)
        {
            textBoxFileMask.Focus();
        }
    }

    private void textBoxFind_TextChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }

    private void textBoxReplace_TextChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }

    private void checkBoxRegEx_CheckedChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }

    private void checkBoxIgnoreCase_CheckedChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }
    private void checkBoxReplaceDiacritic_CheckedChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }
    private void checkBoxCyrillictoLatin_CheckedChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }
    private void checkBoxIgnoreExtensions_CheckedChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }

    /// <summary>
    /// Counter changes only matter when the mask contains the counter token. The check is
    /// case-insensitive because the mask is upper-cased first.
    /// </summary>
    private void Counter_ValueChanged(object sender, EventArgs e)
    {
        if (textBoxFileMask.Text.ToUpperInvariant().Contains(COUNTER))
        {
            UpdateNewFileName();
        }
    }

    private void ComboBoxUpper_TextChanged(object sender, EventArgs e)
    {
        UpdateNewFileName();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
        _dialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// In immediate-apply mode the renames run now. Otherwise the form closes with OK, leaving the
    /// renaming to the caller.
    /// </summary>
    private void buttonApply_Click(object sender, EventArgs e)
    {
        if (UsesImmediateApply)
        {
            ApplyNow();
            return;
        }

        _dialogResult = DialogResult.OK;
        Close();
    }

    private void buttonUndo_Click(object sender, EventArgs e)
    {
        if (UndoHandler != null)
        {
            RunHandler(() => UndoHandler(), Resources.Renamer_UndoMessage);
        }
    }

    /// <summary>
    /// Resets only the settings of the active mode: translate, AI naming or plain renaming.
    /// </summary>
    private void buttonResetSettings_Click(object sender, EventArgs e)
    {
        if (IsTranslateMode)
        {
            ResetTranslateSettings();
            return;
        }

        if (IsAiNameMode)
        {
            ResetAiNameSettings();
            return;
        }

        ResetRenameSettings();
    }

    /// <summary>
    /// Resets all user settings but keeps the renderer formats and the current window size, then
    /// runs the load routine again so the controls show the defaults.
    /// </summary>
    protected virtual void ResetRenameSettings()
    {
        string rendererFormats = Properties.Settings.Default.RendererFormats;
        Properties.Settings.Default.Reset();
        Properties.Settings.Default.RendererFormats = rendererFormats;
        Properties.Settings.Default.RenamerFormSize = Size;
        FormAdvancedFileRenamer_Load(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clicking a new column keeps the current sort direction, and clicking the sorted column again
    /// toggles it. None is treated as Ascending.
    /// </summary>
    private void ListViewColumnClick(object sender, ColumnClickEventArgs e)
    {
        ListViewColumn clickedColumn = (ListViewColumn)assetListView.Columns[e.Column];
        SortOrder sortingOrder = ((assetListView.SortColumn == null || assetListView.SortColumn != clickedColumn) ? assetListView.Sorting : ((assetListView.Sorting != SortOrder.Descending) ? SortOrder.Descending : SortOrder.Ascending));
        if (sortingOrder == SortOrder.None)
        {
            sortingOrder = SortOrder.Ascending;
        }

        assetListView.SortByColumn(clickedColumn, sortingOrder);
    }

    private void ButtonRegexWiki_Click(object sender, EventArgs e)
    {
        try
        {
            try
            {
                Helpers.OpenUrl("http://en.wikipedia.org/wiki/Regular_expression");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        catch (Exception ex2)
        {
            MessageBox.Show(this, ex2.Message, Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Reads the user configuration so that a corrupt config file surfaces as
    /// ConfigurationErrorsException. That file is then deleted before SettingsUpgrade runs.
    /// </summary>
    private static void CheckSettings()
    {
        try
        {
            _ = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            _ = Properties.Settings.Default.AssetFileMask;
            if (Properties.Settings.Default.FileMask != null)
            {
                Trace.Write(string.Empty);
            }
        }
        catch (ConfigurationErrorsException ex)
        {
            if (AssetFile.Exists(ex.Filename))
            {
                AssetFile.Delete(ex.Filename);
            }
        }

        SettingsUpgrade();
    }

    /// <summary>
    /// The tick handler stops the timer first, so each burst of changes triggers a single rebuild.
    /// The returned task is discarded, and RebuildNamesAsync reports its own errors.
    /// </summary>
    private void InitDebounce()
    {
        _debounceTimer = new System.Windows.Forms.Timer();
        _debounceTimer.Interval = DEBOUNCEMS;
        _debounceTimer.Tick += (s, e) =>
        {
            _debounceTimer.Stop();
            _ = RebuildNamesAsync();
        };
    }

    /// <summary>
    /// Restarting the timer on every change means the rebuild runs DEBOUNCEMS after the last
    /// change. Changes made while IsLoading is set are ignored.
    /// </summary>
    private void UpdateNewFileName()
    {
        if (IsLoading)
        {
            return;
        }

        _debounceTimer.Stop();
        _debounceTimer.Start();
    }

    /// <summary>
    /// Recomputes the new names. Translate and AI modes cancel any pending computation and fill in
    /// their own names. Otherwise the previous computation is cancelled and a new token is issued,
    /// so only the latest request can update the list.
    /// </summary>
    private async Task RebuildNamesAsync()
    {
        if (IsTranslateMode)
        {
            _cts?.Cancel();
            ApplyTranslateModeNames();
            return;
        }

        if (IsAiNameMode)
        {
            _cts?.Cancel();
            ApplyAiNames();
            return;
        }

        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        CancellationToken ct = _cts.Token;

        labelMessage.Text = string.Empty;
        labelMessage.ResetForeColor();
        textBoxFind.ForeColor = base.ForeColor;
        buttonPath.Enabled = !textBoxFileMask.Text.ToUpperInvariant().Contains(PATH);

        // The row data is captured on the UI thread before Task.Run. A row with no known
        // RenameItem gets a placeholder with zero id and version.
        RenameItem[] items = assetListView.GetAllItems(true)
            .Select(item =>
            {
                string oldFile = item.Tag?.ToString() ?? string.Empty;
                RenameItem renameItem = GetRenameItem(oldFile);
                return renameItem ?? new RenameItem(oldFile, 0L, 0, null, false);
            })
            .ToArray();

        string[] computed;
        try
        {
            RenameSettings settings = ReadSettings();
            computed = await Task.Run(() =>
                NameComposer.Compute(items, settings, ct), ct);
            // A computation that was superseded but still finished without throwing is thrown away
            // here.
            if (ct.IsCancellationRequested)
            {
                return;
            }

            ApplyNewNamesToListView(computed);
            MarkChangedRows(assetListView.GetAllItems(true).ToList(), computed);
        }
        catch (OperationCanceledException)
        {
            // Superseded by a newer rebuild.
        }
        catch (Exception ex)
        {
            labelMessage.Text = ex.Message;
            labelMessage.ForeColor = Color.Red;
        }
    }

    /// <summary>
    /// Writes the computed names into column 1. If at most 30 rows differ, only those cells are
    /// set. Otherwise every row is rewritten with drawing suspended. The scan stops once 31
    /// differences are found, so with 5 changes out of 1000 rows only 5 cells are touched.
    /// </summary>
    private void ApplyNewNamesToListView(string[] computed)
    {
        const int detailUpdateLimit = 30;
        List<int> rowsChanged = new List<int>();
        for (int i = 0; i < computed.Length && rowsChanged.Count <= detailUpdateLimit; i++)
        {
            if (!string.Equals(assetListView.Items[i].SubItems[1].Text, computed[i], StringComparison.Ordinal))
            {
                rowsChanged.Add(i);
            }
        }

        if (rowsChanged.Count <= detailUpdateLimit)
        {
            foreach (int index in rowsChanged)
            {
                ((ListItemBase)assetListView.Items[index]).SubItems[1].Text = computed[index];
            }

            OnUpdateNewFileName?.Invoke(this, EventArgs.Empty);
            InvalidateVirtualList();
            return;
        }

        assetListView.SuspendDrawing();
        assetListView.BeginUpdateRefresh();
        try
        {
            for (int i = 0; i < computed.Length; i++)
            {
                assetListView.Items[i].SubItems[1].Text = computed[i];
            }

            OnUpdateNewFileName?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            assetListView.ResumeDrawing(true);
            assetListView.EndUpdateRefresh(refresh: true);
        }

        InvalidateVirtualList();
        // Columns are auto-fitted only on the bulk path, and only when the list is no longer than
        // MaxItemsForAutoFit.
        if (computed.Length <= MaxItemsForAutoFit)
        {
            FitColumns();
        }
    }

    /// <summary>
    /// Only a virtual list needs an explicit Invalidate to redraw the new text.
    /// </summary>
    private void InvalidateVirtualList()
    {
        if (assetListView.VirtualMode)
        {
            assetListView.Invalidate();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

}
