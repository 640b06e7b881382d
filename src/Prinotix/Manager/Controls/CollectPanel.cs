/*
 * Provides a WinForms panel for collect settings: a collect path box, a grid of search directories
 * where each row has an include checkbox, and option checkboxes for the batch run. Callers load
 * the grid with FillSearchGrid from a path-to-include dictionary and read it back with
 * GetSearchDirs, which clears and refills a dictionary they pass in. Between those calls the user
 * types paths, presses a row's picker button to open the folder browser, or ticks the last row to
 * grow the list. The constructor builds the controls before localizing them, and it wires grid
 * columns and events only outside the designer.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Manager.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Grid column 0 holds the include checkbox, column 1 the path text and column 2 the "..."
    /// picker button. The constructor adds them in that order, and every handler and fill method
    /// addresses cells by these indices, so reordering the AddColumn calls breaks all of them.
    /// </summary>
    internal sealed class CollectPanel : UserControl
    {
        #region constants

        private const int DEFAULT_WIDTH = 74;

        #endregion constants

        #region private members

        /// <summary>
        /// Backing field for FolderBrowserDialog. It starts null and is replaced by the getter
        /// whenever it is found disposed, so reads outside the getter and OnHandleDestroyed should
        /// go through the property.
        /// </summary>
        private Prinotix.Forms.FolderBrowser _folderBrowserDialog = null;
        /// <summary>
        /// Container created in InitializeComponent. The tooltip is constructed with it, and
        /// Dispose(bool) disposes it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion private members

        #region public methods

        public CollectPanel()
        {
            // This call must come first, because ApplyLocalization and the setup below dereference
            // the controls it creates and would throw NullReferenceException before it.
            InitializeComponent();
            ApplyLocalization();

            // Setup that builds columns and subscribes to events is skipped in the designer.
            // Localization above still runs so the designer shows text.
            if (DesignMode || this.IsInDesignMode()) return;

            // The bottom panel is sized to the text box so the text box is not clipped or padded
            // at the current font.
            panelTextBoxBottom.Height = TextBoxCollectPath.Height;
            // This overrides the AllowDrag = false set in InitializeComponent, so dragging is
            // enabled only at runtime.
            GridViewSearchDirs.AllowDrag = true;
            GridViewSearchDirs.AddColumn<DataGridViewCheckBoxColumn>(20, "", Resources.CollectPanel_IncludeExcludeDirectoryTooltip, false);
            // Column 1 holds the path text that GetSearchDirs, FillSearchGrid and the click
            // handler all read by index 1.
            GridViewSearchDirs.AddColumn<DataGridViewTextBoxColumn>(0, "", "", false);
            // Column 2 is the picker button, and clicks on it open the folder browser in
            // gridView_search_dir_CellContentClick.
            GridViewSearchDirs.AddColumn<DataGridViewButtonColumn>(36, "...", Resources.CustomizeInterface_SetPathEllipsis, false);
            // Assigning RowCount in FillSearchGrid and calling Rows.Add both raise RowsAdded, so
            // every new row gets the "..." caption through this handler.
            GridViewSearchDirs.RowsAdded += gridView_RowsAdded;
            // A column-level AutoSizeMode overrides the grid's Fill mode, so the checkbox column
            // is sized to its content while the other columns share the remaining width.
            GridViewSearchDirs.Columns[0].Resizable = DataGridViewTriState.True;
            GridViewSearchDirs.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            // Any value change, including a checkbox toggle, only arms the end-edit handler, and
            // that handler acts on edits in column 1 alone.
            GridViewSearchDirs.CellValueChanged += GridView_search_dir_CellValueChanged;
            // Texts and tooltips are set again when the locale changes at runtime.
            Resources.LocaleChanged += (s, args) => ApplyLocalization();
        }

        /// <summary>
        /// Called from the constructor and again on every LocaleChanged. It only assigns texts and
        /// tooltips, so repeated calls simply overwrite the English defaults set in
        /// InitializeComponent.
        /// </summary>
        private void ApplyLocalization() 
        {
            toolTip1.SetToolTip(SetRelativePath, Resources.CollectPanel_SetRelativePathsTooltip); 
            toolTip1.SetToolTip(btnSetArchivePath, Resources.Preferences_TooltipSetPath);
            LabelMapDir.Text = Resources.CollectPanel_MapFolderLabel;
            
            CollectLabel.Text = Resources.Common_CollectPath;
            toolTip1.SetToolTip(btnSetCollectPath, Resources.Preferences_TooltipSetPath);

            toolTip1.SetToolTip(labelRelocateLinksHelp, Resources.CollectPanel_RelocateLinksHelpTooltip);

            // Both exclude links show the same Forms_Exclude text and are told apart only by their
            // tooltips, set here and at linkLabelExcludeCollect below.
            linkLabelExcludeReplace.Text = Resources.Forms_Exclude;
            toolTip1.SetToolTip(linkLabelExcludeReplace, Resources.CollectPanel_ExcludeFromFindReplaceTooltip);

            linkLabelSort.Text = Resources.CollectPanel_SortSettings;
            toolTip1.SetToolTip(linkLabelSort, Resources.AssetControlsManage_AdjustSortingTooltip);

            linkLabelExcludeCollect.Text = Resources.Forms_Exclude;
            toolTip1.SetToolTip(linkLabelExcludeCollect, Resources.CollectPanel_ExcludeFromCollectingTooltip);

            search_dir_label.Text = Resources.CollectPanel_SearchDirectoriesLabel;

            CheckBoxSearchInSubDirs.Text = Resources.CollectPanel_RecursiveSubfolders;

            LabelSearchDirsFilter.Text = Resources.SearchFilter_Title;

            groupBoxBatchCollectSettings.Text = Resources.Preferences_TabAssetTracking;
            btnRunCollect.Text = Resources.CollectPanel_StartButton;

            CheckboxProcessxRefs.Text = Resources.CollectPanel_ProcessXRefs;

            checkBoxRelocateLinks.Text = Resources.CollectPanel_RelocateLinks;

            CheckBoxSearchRelink.Text = Resources.CollectPanel_SearchAndRelink;

            CheckBoxArchiveFiles.Text = Resources.CollectPanel_ArchiveFiles;

            CheckBoxCollectFiles.Text = Resources.CollectPanel_CollectFiles;

            CheckBoxFindReplace.Text = Resources.BatchRelink_FindReplaceGroup;
        }

        /// <summary>
        /// The folder browser is created lazily and created again if it was disposed, so callers
        /// always get a usable instance.
        /// </summary>
        internal Prinotix.Forms.FolderBrowser FolderBrowserDialog
        {
            get
            {
                if (_folderBrowserDialog == null || _folderBrowserDialog.IsDisposed)
                {
                    _folderBrowserDialog = new Prinotix.Forms.FolderBrowser(string.Empty, true);
                }
                return _folderBrowserDialog;
            }
        }

        /// <summary>
        /// Reads the grid back into the given dictionary, which is cleared first. EndEdit commits a
        /// cell still being edited so its text is included. Rows whose path fails IsLegalPath, such
        /// as blank rows, are skipped.
        /// </summary>
        internal void GetSearchDirs(Dictionary<string, bool> searchDirs)
        {
            GridViewSearchDirs.EndEdit();
            searchDirs.Clear();
            for (int i = 0; i < GridViewSearchDirs.RowCount; i++)
            {
                var path = GridViewSearchDirs.GetFormattedValue(1, i);
                if (IO.AssetPath.IsLegalPath(path))
                {
                    // Duplicate paths across rows collapse into one dictionary entry through
                    // AddUnique, so the dictionary can end up with fewer entries than the grid has
                    // legal rows.
                    searchDirs.AddUnique(path, GridViewSearchDirs.GetCheckState(0, i), true);
                }
            }
        }

        /// <summary>
        /// This is the counterpart of GetSearchDirs. Entries are written in the dictionary's
        /// enumeration order, with the key going into column 1 and the include flag into column 0.
        /// </summary>
        internal void FillSearchGrid(Dictionary<string, bool> searchDirs)
        {
            // The grid always shows at least four rows, and with four or more entries one spare
            // empty row is added. For example, 2 entries give 4 rows and 6 entries give 7 rows, so
            // there is always a blank row to pick into.
            int count = searchDirs.Count;
            if (count < 4)
            {
                count = 4;
            }
            else
            {
                count++;
            }
            // Assigning RowCount adds or drops rows to match the new count. Each added row raises
            // RowsAdded, which sets the same caption that the loop below writes again.
            GridViewSearchDirs.RowCount = count;
            for (int row = 0; row < GridViewSearchDirs.RowCount; row++)
            {
                // The row count set just before creates the rows, and this loop clears each one.
                // Stale paths and check states from an earlier fill would otherwise remain in rows
                // past the new entries.
                GridViewSearchDirs[1, row].OwningRow.Height = 19;
                GridViewSearchDirs[2, row].Value = "...";
                GridViewSearchDirs[2, row].ToolTipText = Resources.Preferences_TooltipSetPath;
                GridViewSearchDirs[1, row].Value = "";
                GridViewSearchDirs[0, row].Value = false;
            }

            // _row cannot run past RowCount, because RowCount is either 4 when there are fewer
            // than 4 entries or the entry count plus 1. For example, 3 entries fill rows 0 to 2 of
            // 4.
            int _row = 0;
            foreach (KeyValuePair<string, bool> dir in searchDirs)
            {
                GridViewSearchDirs[1, _row].Value = dir.Key;
                GridViewSearchDirs[0, _row].Value = dir.Value;
                _row++;
            }

            // Row 0 always exists because the count is never below four, so this call cannot go
            // out of range.
            GridViewSearchDirs.Rows[0].Selected = false;
        }

        #endregion public methods

        #region private methods

        #region DataGridView methods

        #region cell value
        /// <summary>
        /// Any value change arms a single CellEndEdit handler. Removing it before adding keeps only
        /// one subscription, however many changes happen before the edit ends.
        /// </summary>
        private void GridView_search_dir_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
          GridViewSearchDirs.CellEndEdit -= GridView_search_dir_CellEndEdit;
          GridViewSearchDirs.CellEndEdit += GridView_search_dir_CellEndEdit;
        }

        /// <summary>
        /// Rows added at runtime, such as through Rows.Add, get the same "..." caption and tooltip
        /// that FillSearchGrid gives its rows.
        /// </summary>
        private void gridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            GridViewSearchDirs[2, e.RowIndex].Value = "...";
            GridViewSearchDirs[2, e.RowIndex].ToolTipText = Resources.Preferences_TooltipSetPath;
        }

        /// <summary>
        /// The handler unsubscribes itself, so it runs once per armed edit. Typing a path that is
        /// not blank ticks the include box for that row.
        /// </summary>
        private void GridView_search_dir_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
          GridViewSearchDirs.CellEndEdit -= GridView_search_dir_CellEndEdit;
          // set check state to include
          if (e.ColumnIndex == 1 && !string.IsNullOrWhiteSpace(GridViewSearchDirs.GetFormattedValue(e.ColumnIndex, e.RowIndex)))
          {
            // Only column 1 edits tick the box. Ending an edit in the checkbox column leaves its
            // value exactly as the user set it.
            GridViewSearchDirs[0, e.RowIndex].Value = true;
          }
        }

        #endregion cell value

        /// <summary>
        /// On DPI or font scaling, the buttons and bottom panel are matched to the text box height.
        /// When the relative-path button is taller than the text box, bottom padding makes up the
        /// difference.
        /// </summary>
        protected override Rectangle GetScaledBounds(Rectangle bounds, SizeF factor, BoundsSpecified specified)
        {
            panelTextBoxBottom.Height = btnSetCollectPath.Height = SetRelativePath.Height = TextBoxCollectPath.Height;
            var paddingHeight = SetRelativePath.Height - TextBoxCollectPath.Height;
            if (paddingHeight > 0)
                panelTextBoxBottom.Padding = new Padding(0, 0, 0, paddingHeight);
            return base.GetScaledBounds(bounds, factor, specified);
        }
        #region cell content
        /// <summary>
        /// The folder browser is not added to components, so it is disposed here when the handle
        /// goes away. The getter creates a new one if it is needed again.
        /// </summary>
        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            // The base handler runs first, and the browser is disposed only if it exists and is
            // not already disposed.
            base.OnHandleDestroyed(e);
            if (_folderBrowserDialog != null && !_folderBrowserDialog.IsDisposed)
            {
                _folderBrowserDialog?.Dispose();
            }
        }

        /// <summary>
        /// Ticking the checkbox in the last row appends a new empty row, so the list can keep
        /// growing without a separate add button.
        /// </summary>
        private void gridView_search_dir_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // add a new row
            if (e.ColumnIndex == 0 && e.RowIndex == GridViewSearchDirs.RowCount - 1)
            {
                // Rows.Add takes values in column order: include false, an empty path and the
                // "..." caption. The new row also passes through gridView_RowsAdded.
                GridViewSearchDirs.Rows.Add(false, string.Empty, "...");
            }

            // set search directory
            if (e.ColumnIndex == 2)
            {
                // Commits any open cell edit before the path cell is read, so the browser starts
                // at the text just typed rather than the previously committed value.
                GridViewSearchDirs.EndEdit();
                System.Windows.Forms.DataGridViewCell cell = GridViewSearchDirs[1, e.RowIndex];
                string val = string.Empty;
                // The browser starts at the row's current path, or with an empty path when the
                // cell is blank.
                if (cell.FormattedValue != null && (!string.IsNullOrWhiteSpace(cell.FormattedValue.ToString())))
                {
                    val = cell.Value.ToString();
                }

                FolderBrowserDialog.SelectedPath = val;
                // A cancelled dialog or a blank selection leaves the row as it was.
                if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrWhiteSpace(FolderBrowserDialog.SelectedPath))
                {
                    // ToList makes a separate list, so RemoveAll below filters the copy and leaves
                    // the dialog's FileNames untouched.
                    var allPaths = FolderBrowserDialog.FileNames.ToList();
                    // Only paths that pass IsValidPath are kept. The count below is checked after
                    // filtering, so a multi-select that leaves one valid path takes the
                    // single-path branch, and that branch uses SelectedPath, not the filtered
                    // list.
                    allPaths.RemoveAll(path => !IO.AssetPath.IsValidPath(path));
                    if (allPaths.Count > 1)
                    {
                        // Multiple folders were picked: the first goes into the clicked row, and
                        // the rest are inserted just below it by rebuilding the whole grid from a
                        // fresh dictionary.
                        Dictionary<string, bool> searchDirs = new Dictionary<string, bool>();
                        // if more than one path was selected, set the first path to the first available path row
                        cell.Value = allPaths[0];
                        // The clicked row is ticked before the grid is read back, so the loop
                        // below records the first picked path as included.
                        GridViewSearchDirs[0, e.RowIndex].Value = true;
                        // remove the first path since it was used already
                        allPaths.RemoveAt(0);
                        // now re-build the search paths list to include the new ones and have the new paths where the current row was selected
                        int targetRow = e.RowIndex;
                        // add new paths below
                        for (int row = 0; row < GridViewSearchDirs.RowCount; row++)
                        {
                            // path list to re-build the search paths grid
                            var path = GridViewSearchDirs.GetFormattedValue(1, row);
                            if (IO.AssetPath.IsLegalPath(path))
                            {
                                // Example: the rows are A, B and two blanks, the button is clicked
                                // on row 1 and X, Y and Z are picked. Row 1 becomes X, and the
                                // loop collects A and X, appends Y and Z after X, and skips the
                                // blanks. FillSearchGrid then shows A, X, Y, Z plus one spare row,
                                // and B is replaced.
                                searchDirs.AddUnique(path, GridViewSearchDirs.GetCheckState(0, row), true);
                            }

                            // The extra paths are added right after the clicked row's own path, so
                            // dictionary insertion order puts them directly below it. Rows are
                            // read from the grid before FillSearchGrid resets it.
                            if (row == targetRow)
                            {
                                // the curret row re-hit, so we can go to next row
                                targetRow++;
                                // add new paths 
                                foreach (var p in allPaths)
                                {
                                    // AddUnique keeps a single entry per path, so a picked folder
                                    // that is already listed further down is not added a second
                                    // time.
                                    searchDirs.AddUnique(p, true, true);
                                }
                            }
                        }
                        // FillSearchGrid resets every row before refilling, so the rebuilt list
                        // fully replaces what was shown, including any empty rows that were there
                        // before.
                        FillSearchGrid(searchDirs);
                    }
                    else
                    {
                        // The filtered count here is 0 or 1, and both cases land in this branch,
                        // which writes the dialog's SelectedPath into the clicked row.
                        cell.Value = FolderBrowserDialog.SelectedPath;
                        GridViewSearchDirs[0, e.RowIndex].Value = true;
                        // Picking into the last row adds a fresh blank row below it, keeping a
                        // spare row available.
                        if (e.RowIndex == GridViewSearchDirs.RowCount - 1)
                        {
                            GridViewSearchDirs.Rows.Add(false, string.Empty, "...");
                        }
                    }
                }
            }
        }

        #endregion cell content

        #endregion GridView methods

        #endregion private methods

        #region Designer methods

        #region disposed
        /// <summary>
        /// Disposes the components container, and with it the tooltip built on it, before
        /// base.Dispose releases the child controls. The folder browser is not part of this
        /// container and is released in OnHandleDestroyed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion disposed



        #region initialize componnents
        /// <summary>
        /// Creates every child control, suspends layout on each container, sets the properties and
        /// parent links, and then resumes layout at the end. The English texts and tooltips set
        /// here are defaults that ApplyLocalization replaces right after this call. The grid's
        /// column setup is done in the constructor instead, so it is not part of this method.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.SetRelativePath = new Prinotix.Forms.Button();
            this.btnSetArchivePath = new Prinotix.Forms.Button();
            this.textBoxArchivePath = new Prinotix.Forms.ComboBoxEx();
            this.LabelMapDir = new Prinotix.Forms.Label();
            this.CollectLabel = new Prinotix.Forms.Label();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.btnSetCollectPath = new Prinotix.Forms.Button();
            this.labelRelocateLinksHelp = new Prinotix.Forms.Label();
            this.linkLabelExcludeReplace = new Prinotix.Forms.Label();
            this.linkLabelSort = new Prinotix.Forms.Label();
            this.linkLabelExcludeCollect = new Prinotix.Forms.Label();
            this.search_dir_label = new Prinotix.Forms.Label();
            this.panelTextBoxBottom = new System.Windows.Forms.Panel();
            this.CollectSubFolder = new Prinotix.Forms.TextBoxEx();
            this.TextBoxCollectPath = new Prinotix.Forms.TextBoxEx();
            this.panelCollectTextBox = new System.Windows.Forms.Panel();
            this.CollectRightPanel = new System.Windows.Forms.Panel();
            this.PanelSearch = new System.Windows.Forms.Panel();
            this.GridViewSearchDirs = new Prinotix.Manager.Forms.DataGridView();
            this.PanelRelinkSubdirectories = new System.Windows.Forms.Panel();
            this.CheckBoxSearchInSubDirs = new Prinotix.Forms.CheckBox();
            this.LabelSearchDirsFilter = new Prinotix.Forms.Label();
            this.PanelRelinkSettings = new System.Windows.Forms.Panel();
            this.groupBoxBatchCollectSettings = new Prinotix.Forms.GroupBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.btnRunCollect = new Prinotix.Forms.Button();
            this.panelAssetRelinkLeft = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.CheckboxProcessxRefs = new Prinotix.Forms.CheckBox();
            this.checkBoxRelocateLinks = new Prinotix.Forms.CheckBox();
            this.panelCollectArchive = new System.Windows.Forms.Panel();
            this.CheckBoxSearchRelink = new Prinotix.Forms.CheckBox();
            this.CheckBoxArchiveFiles = new Prinotix.Forms.CheckBox();
            this.panelRelink = new System.Windows.Forms.Panel();
            this.CheckBoxCollectFiles = new Prinotix.Forms.CheckBox();
            this.CheckBoxFindReplace = new Prinotix.Forms.CheckBox();
            this.panelCollectRightParent = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelTextBoxBottom.SuspendLayout();
            this.panelCollectTextBox.SuspendLayout();
            this.CollectRightPanel.SuspendLayout();
            this.PanelSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridViewSearchDirs)).BeginInit();
            this.PanelRelinkSubdirectories.SuspendLayout();
            this.PanelRelinkSettings.SuspendLayout();
            this.groupBoxBatchCollectSettings.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panelAssetRelinkLeft.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panelCollectArchive.SuspendLayout();
            this.panelRelink.SuspendLayout();
            this.panelCollectRightParent.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SetRelativePath
            // 
            this.SetRelativePath.AutoSize = true;
            this.SetRelativePath.Dock = System.Windows.Forms.DockStyle.Right;
            this.SetRelativePath.Location = new System.Drawing.Point(542, 0);
            this.SetRelativePath.MaximumSize = new System.Drawing.Size(0, 20);
            this.SetRelativePath.Name = "SetRelativePath";
            this.SetRelativePath.Size = new System.Drawing.Size(24, 20);
            this.SetRelativePath.TabIndex = 5;
            this.SetRelativePath.Text = "R";
            this.toolTip1.SetToolTip(this.SetRelativePath, "Set relative paths");
            // 
            // btnSetArchivePath
            // 
            this.btnSetArchivePath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSetArchivePath.Location = new System.Drawing.Point(475, 0);
            this.btnSetArchivePath.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.btnSetArchivePath.Name = "btnSetArchivePath";
            this.btnSetArchivePath.Size = new System.Drawing.Size(26, 20);
            this.btnSetArchivePath.TabIndex = 4;
            this.btnSetArchivePath.Text = "...";
            this.toolTip1.SetToolTip(this.btnSetArchivePath, "Set path");
            this.btnSetArchivePath.Visible = false;
            // 
            // textBoxArchivePath
            // 
            this.textBoxArchivePath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxArchivePath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.textBoxArchivePath.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.textBoxArchivePath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.textBoxArchivePath.Location = new System.Drawing.Point(0, 0);
            this.textBoxArchivePath.Name = "textBoxArchivePath";
            this.textBoxArchivePath.Size = new System.Drawing.Size(400, 21);
            this.textBoxArchivePath.TabIndex = 3;
            this.textBoxArchivePath.Visible = false;
            // 
            // LabelMapDir
            // 
            this.LabelMapDir.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.LabelMapDir.Location = new System.Drawing.Point(443, 3);
            this.LabelMapDir.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.LabelMapDir.Name = "LabelMapDir";
            this.LabelMapDir.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.LabelMapDir.Size = new System.Drawing.Size(96, 17);
            this.LabelMapDir.TabIndex = 5;
            this.LabelMapDir.Text = "Map folder:";
            // 
            // CollectLabel
            // 
            this.CollectLabel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.CollectLabel.Location = new System.Drawing.Point(0, 2);
            this.CollectLabel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.CollectLabel.Name = "CollectLabel";
            this.CollectLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.CollectLabel.Size = new System.Drawing.Size(178, 17);
            this.CollectLabel.TabIndex = 2;
            this.CollectLabel.Text = "Collect path:";
            // 
            // toolTip1
            // 
            this.toolTip1.OwnerDraw = true;
            // 
            // btnSetCollectPath
            // 
            this.btnSetCollectPath.AutoSize = true;
            this.btnSetCollectPath.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnSetCollectPath.Location = new System.Drawing.Point(417, 0);
            this.btnSetCollectPath.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.btnSetCollectPath.MaximumSize = new System.Drawing.Size(0, 20);
            this.btnSetCollectPath.Name = "btnSetCollectPath";
            this.btnSetCollectPath.Size = new System.Drawing.Size(26, 20);
            this.btnSetCollectPath.TabIndex = 4;
            this.btnSetCollectPath.Text = "...";
            this.toolTip1.SetToolTip(this.btnSetCollectPath, "Set path");
            // 
            // labelRelocateLinksHelp
            // 
            this.labelRelocateLinksHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelRelocateLinksHelp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelRelocateLinksHelp.Location = new System.Drawing.Point(124, 2);
            this.labelRelocateLinksHelp.Name = "labelRelocateLinksHelp";
            this.labelRelocateLinksHelp.Size = new System.Drawing.Size(18, 18);
            this.labelRelocateLinksHelp.TabIndex = 2;
            this.labelRelocateLinksHelp.Text = "?";
            this.labelRelocateLinksHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.labelRelocateLinksHelp, "Enable to relocate and re-link file paths, including those already correctly link" +
        "ed");
            // 
            // linkLabelExcludeReplace
            // 
            this.linkLabelExcludeReplace.AutoSize = true;
            this.linkLabelExcludeReplace.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.linkLabelExcludeReplace.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabelExcludeReplace.Location = new System.Drawing.Point(134, 5);
            this.linkLabelExcludeReplace.Name = "linkLabelExcludeReplace";
            this.linkLabelExcludeReplace.Size = new System.Drawing.Size(45, 13);
            this.linkLabelExcludeReplace.TabIndex = 6;
            this.linkLabelExcludeReplace.TabStop = true;
            this.linkLabelExcludeReplace.Text = "Exclude";
            this.toolTip1.SetToolTip(this.linkLabelExcludeReplace, "Exclude from find-replace operation");
            this.linkLabelExcludeReplace.Underline = true;
            this.linkLabelExcludeReplace.UnderlineOffset = -0.5F;
            // 
            // linkLabelSort
            // 
            this.linkLabelSort.AutoSize = true;
            this.linkLabelSort.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.linkLabelSort.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabelSort.Dock = System.Windows.Forms.DockStyle.Left;
            this.linkLabelSort.Location = new System.Drawing.Point(69, 2);
            this.linkLabelSort.Name = "linkLabelSort";
            this.linkLabelSort.Size = new System.Drawing.Size(67, 20);
            this.linkLabelSort.TabIndex = 12;
            this.linkLabelSort.TabStop = true;
            this.linkLabelSort.Text = "Sort Settings";
            this.toolTip1.SetToolTip(this.linkLabelSort, "Adjust sorting preferences to better organize your assets");
            this.linkLabelSort.Underline = true;
            this.linkLabelSort.UnderlineOffset = -0.5F;
            // 
            // linkLabelExcludeCollect
            // 
            this.linkLabelExcludeCollect.AutoSize = true;
            this.linkLabelExcludeCollect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.linkLabelExcludeCollect.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabelExcludeCollect.Dock = System.Windows.Forms.DockStyle.Left;
            this.linkLabelExcludeCollect.Location = new System.Drawing.Point(4, 2);
            this.linkLabelExcludeCollect.Name = "linkLabelExcludeCollect";
            this.linkLabelExcludeCollect.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            this.linkLabelExcludeCollect.Size = new System.Drawing.Size(65, 20);
            this.linkLabelExcludeCollect.TabIndex = 13;
            this.linkLabelExcludeCollect.TabStop = true;
            this.linkLabelExcludeCollect.Text = "Exclude";
            this.toolTip1.SetToolTip(this.linkLabelExcludeCollect, "Exclude from collecting operation");
            this.linkLabelExcludeCollect.Underline = true;
            this.linkLabelExcludeCollect.UnderlineOffset = -0.5F;
            // 
            // search_dir_label
            // 
            this.search_dir_label.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.search_dir_label.Dock = System.Windows.Forms.DockStyle.Top;
            this.search_dir_label.Location = new System.Drawing.Point(0, 0);
            this.search_dir_label.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.search_dir_label.Name = "search_dir_label";
            this.search_dir_label.Padding = new System.Windows.Forms.Padding(0, 2, 2, 2);
            this.search_dir_label.Size = new System.Drawing.Size(566, 17);
            this.search_dir_label.TabIndex = 7;
            this.search_dir_label.Text = "Search Directories: ";
            // 
            // panelTextBoxBottom
            // 
            this.panelTextBoxBottom.Controls.Add(this.CollectSubFolder);
            this.panelTextBoxBottom.Controls.Add(this.btnSetCollectPath);
            this.panelTextBoxBottom.Controls.Add(this.TextBoxCollectPath);
            this.panelTextBoxBottom.Controls.Add(this.SetRelativePath);
            this.panelTextBoxBottom.Controls.Add(this.textBoxArchivePath);
            this.panelTextBoxBottom.Controls.Add(this.btnSetArchivePath);
            this.panelTextBoxBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelTextBoxBottom.Location = new System.Drawing.Point(0, 20);
            this.panelTextBoxBottom.Name = "panelTextBoxBottom";
            this.panelTextBoxBottom.Size = new System.Drawing.Size(566, 22);
            this.panelTextBoxBottom.TabIndex = 1;
            // 
            // CollectSubFolder
            // 
            this.CollectSubFolder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.CollectSubFolder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.CollectSubFolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CollectSubFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CollectSubFolder.Location = new System.Drawing.Point(443, 0);
            this.CollectSubFolder.Name = "CollectSubFolder";
            this.CollectSubFolder.Size = new System.Drawing.Size(99, 20);
            this.CollectSubFolder.TabIndex = 6;
            // 
            // TextBoxCollectPath
            // 
            this.TextBoxCollectPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.TextBoxCollectPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.TextBoxCollectPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TextBoxCollectPath.Dock = System.Windows.Forms.DockStyle.Left;
            this.TextBoxCollectPath.Location = new System.Drawing.Point(0, 0);
            this.TextBoxCollectPath.Name = "TextBoxCollectPath";
            this.TextBoxCollectPath.Size = new System.Drawing.Size(417, 20);
            this.TextBoxCollectPath.TabIndex = 3;
            // 
            // panelCollectTextBox
            // 
            this.panelCollectTextBox.Controls.Add(this.CollectLabel);
            this.panelCollectTextBox.Controls.Add(this.LabelMapDir);
            this.panelCollectTextBox.Controls.Add(this.panelTextBoxBottom);
            this.panelCollectTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelCollectTextBox.Location = new System.Drawing.Point(3, 3);
            this.panelCollectTextBox.Name = "panelCollectTextBox";
            this.panelCollectTextBox.Padding = new System.Windows.Forms.Padding(0, 2, 0, 4);
            this.panelCollectTextBox.Size = new System.Drawing.Size(566, 46);
            this.panelCollectTextBox.TabIndex = 13;
            // 
            // CollectRightPanel
            // 
            this.CollectRightPanel.AutoSize = true;
            this.CollectRightPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CollectRightPanel.Controls.Add(this.PanelSearch);
            this.CollectRightPanel.Controls.Add(this.panelCollectTextBox);
            this.CollectRightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CollectRightPanel.Location = new System.Drawing.Point(3, 3);
            this.CollectRightPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.CollectRightPanel.Name = "CollectRightPanel";
            this.CollectRightPanel.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.CollectRightPanel.Size = new System.Drawing.Size(574, 170);
            this.CollectRightPanel.TabIndex = 14;
            // 
            // PanelSearch
            // 
            this.PanelSearch.Controls.Add(this.GridViewSearchDirs);
            this.PanelSearch.Controls.Add(this.search_dir_label);
            this.PanelSearch.Controls.Add(this.PanelRelinkSubdirectories);
            this.PanelSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelSearch.Location = new System.Drawing.Point(3, 49);
            this.PanelSearch.Name = "PanelSearch";
            this.PanelSearch.Size = new System.Drawing.Size(566, 116);
            this.PanelSearch.TabIndex = 14;
            // 
            // GridViewSearchDirs
            // 
            this.GridViewSearchDirs.AllowDrag = false;
            this.GridViewSearchDirs.AllowSort = false;
            this.GridViewSearchDirs.AllowUserToAddRows = false;
            this.GridViewSearchDirs.AllowUserToResizeColumns = false;
            this.GridViewSearchDirs.AllowUserToResizeRows = false;
            this.GridViewSearchDirs.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.GridViewSearchDirs.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.GridViewSearchDirs.BackgroundColor = System.Drawing.SystemColors.Window;
            this.GridViewSearchDirs.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.GridViewSearchDirs.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.GridViewSearchDirs.ColumnHeadersHeight = 19;
            this.GridViewSearchDirs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.GridViewSearchDirs.ColumnHeadersVisible = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.GridViewSearchDirs.DefaultCellStyle = dataGridViewCellStyle1;
            this.GridViewSearchDirs.DefaultRowHeight = 22;
            this.GridViewSearchDirs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridViewSearchDirs.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.GridViewSearchDirs.Location = new System.Drawing.Point(0, 17);
            this.GridViewSearchDirs.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.GridViewSearchDirs.Name = "GridViewSearchDirs";
            this.GridViewSearchDirs.RowHeadersVisible = false;
            this.GridViewSearchDirs.RowsMinimum = 4;
            this.GridViewSearchDirs.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.GridViewSearchDirs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.GridViewSearchDirs.ShortcutsEnable = true;
            this.GridViewSearchDirs.Size = new System.Drawing.Size(566, 75);
            this.GridViewSearchDirs.TabIndex = 0;
            this.GridViewSearchDirs.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridView_search_dir_CellContentClick);
            // 
            // PanelRelinkSubdirectories
            // 
            this.PanelRelinkSubdirectories.Controls.Add(this.CheckBoxSearchInSubDirs);
            this.PanelRelinkSubdirectories.Controls.Add(this.LabelSearchDirsFilter);
            this.PanelRelinkSubdirectories.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelRelinkSubdirectories.Location = new System.Drawing.Point(0, 92);
            this.PanelRelinkSubdirectories.Name = "PanelRelinkSubdirectories";
            this.PanelRelinkSubdirectories.Size = new System.Drawing.Size(566, 24);
            this.PanelRelinkSubdirectories.TabIndex = 8;
            // 
            // CheckBoxSearchInSubDirs
            // 
            this.CheckBoxSearchInSubDirs.AutoSize = true;
            this.CheckBoxSearchInSubDirs.Location = new System.Drawing.Point(4, 4);
            this.CheckBoxSearchInSubDirs.Name = "CheckBoxSearchInSubDirs";
            this.CheckBoxSearchInSubDirs.Size = new System.Drawing.Size(135, 18);
            this.CheckBoxSearchInSubDirs.TabIndex = 3;
            this.CheckBoxSearchInSubDirs.Text = "Recursive subfolders...";
            // 
            // LabelSearchDirsFilter
            // 
            this.LabelSearchDirsFilter.AutoSize = true;
            this.LabelSearchDirsFilter.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.LabelSearchDirsFilter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LabelSearchDirsFilter.Location = new System.Drawing.Point(216, 4);
            this.LabelSearchDirsFilter.Name = "LabelSearchDirsFilter";
            this.LabelSearchDirsFilter.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.LabelSearchDirsFilter.Size = new System.Drawing.Size(128, 13);
            this.LabelSearchDirsFilter.TabIndex = 0;
            this.LabelSearchDirsFilter.Text = "Search Directories Filters";
            this.LabelSearchDirsFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.LabelSearchDirsFilter.Underline = true;
            this.LabelSearchDirsFilter.UnderlineOffset = -0.5F;
            // 
            // PanelRelinkSettings
            // 
            this.PanelRelinkSettings.Controls.Add(this.groupBoxBatchCollectSettings);
            this.PanelRelinkSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelRelinkSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.PanelRelinkSettings.Location = new System.Drawing.Point(3, 173);
            this.PanelRelinkSettings.Name = "PanelRelinkSettings";
            this.PanelRelinkSettings.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.PanelRelinkSettings.Size = new System.Drawing.Size(574, 107);
            this.PanelRelinkSettings.TabIndex = 15;
            // 
            // groupBoxBatchCollectSettings
            // 
            this.groupBoxBatchCollectSettings.Controls.Add(this.panel5);
            this.groupBoxBatchCollectSettings.Controls.Add(this.panelAssetRelinkLeft);
            this.groupBoxBatchCollectSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxBatchCollectSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxBatchCollectSettings.Location = new System.Drawing.Point(0, 6);
            this.groupBoxBatchCollectSettings.Name = "groupBoxBatchCollectSettings";
            this.groupBoxBatchCollectSettings.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.groupBoxBatchCollectSettings.Size = new System.Drawing.Size(574, 101);
            this.groupBoxBatchCollectSettings.TabIndex = 0;
            this.groupBoxBatchCollectSettings.TabStop = false;
            this.groupBoxBatchCollectSettings.Text = "Asset Tracking";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.panel1);
            this.panel5.Controls.Add(this.btnRunCollect);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel5.Location = new System.Drawing.Point(349, 23);
            this.panel5.Name = "panel5";
            this.panel5.Padding = new System.Windows.Forms.Padding(3);
            this.panel5.Size = new System.Drawing.Size(222, 75);
            this.panel5.TabIndex = 6;
            // 
            // btnRunCollect
            // 
            this.btnRunCollect.Location = new System.Drawing.Point(8, 38);
            this.btnRunCollect.Name = "btnRunCollect";
            this.btnRunCollect.Size = new System.Drawing.Size(208, 30);
            this.btnRunCollect.TabIndex = 11;
            this.btnRunCollect.Text = "START";
            // 
            // panelAssetRelinkLeft
            // 
            this.panelAssetRelinkLeft.Controls.Add(this.panel4);
            this.panelAssetRelinkLeft.Controls.Add(this.panelCollectArchive);
            this.panelAssetRelinkLeft.Controls.Add(this.panelRelink);
            this.panelAssetRelinkLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAssetRelinkLeft.Location = new System.Drawing.Point(3, 23);
            this.panelAssetRelinkLeft.Name = "panelAssetRelinkLeft";
            this.panelAssetRelinkLeft.Size = new System.Drawing.Size(568, 75);
            this.panelAssetRelinkLeft.TabIndex = 7;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.CheckboxProcessxRefs);
            this.panel4.Controls.Add(this.labelRelocateLinksHelp);
            this.panel4.Controls.Add(this.checkBoxRelocateLinks);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 48);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(568, 22);
            this.panel4.TabIndex = 6;
            // 
            // CheckboxProcessxRefs
            // 
            this.CheckboxProcessxRefs.AutoSize = true;
            this.CheckboxProcessxRefs.Location = new System.Drawing.Point(220, 2);
            this.CheckboxProcessxRefs.Name = "CheckboxProcessxRefs";
            this.CheckboxProcessxRefs.Size = new System.Drawing.Size(93, 18);
            this.CheckboxProcessxRefs.TabIndex = 1;
            this.CheckboxProcessxRefs.Text = "Process xRefs";
            // 
            // checkBoxRelocateLinks
            // 
            this.checkBoxRelocateLinks.AutoSize = true;
            this.checkBoxRelocateLinks.Location = new System.Drawing.Point(18, 2);
            this.checkBoxRelocateLinks.Name = "checkBoxRelocateLinks";
            this.checkBoxRelocateLinks.Size = new System.Drawing.Size(94, 18);
            this.checkBoxRelocateLinks.TabIndex = 4;
            this.checkBoxRelocateLinks.Text = "Relocate Links";
            // 
            // panelCollectArchive
            // 
            this.panelCollectArchive.AutoSize = true;
            this.panelCollectArchive.Controls.Add(this.CheckBoxSearchRelink);
            this.panelCollectArchive.Controls.Add(this.CheckBoxArchiveFiles);
            this.panelCollectArchive.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelCollectArchive.Location = new System.Drawing.Point(0, 23);
            this.panelCollectArchive.Name = "panelCollectArchive";
            this.panelCollectArchive.Size = new System.Drawing.Size(568, 25);
            this.panelCollectArchive.TabIndex = 1;
            // 
            // CheckBoxSearchRelink
            // 
            this.CheckBoxSearchRelink.AutoSize = true;
            this.CheckBoxSearchRelink.Location = new System.Drawing.Point(6, 2);
            this.CheckBoxSearchRelink.Name = "CheckBoxSearchRelink";
            this.CheckBoxSearchRelink.Size = new System.Drawing.Size(95, 18);
            this.CheckBoxSearchRelink.TabIndex = 7;
            this.CheckBoxSearchRelink.Text = "Search&Relink";
            // 
            // CheckBoxArchiveFiles
            // 
            this.CheckBoxArchiveFiles.AutoSize = true;
            this.CheckBoxArchiveFiles.Location = new System.Drawing.Point(220, 4);
            this.CheckBoxArchiveFiles.Name = "CheckBoxArchiveFiles";
            this.CheckBoxArchiveFiles.Size = new System.Drawing.Size(91, 18);
            this.CheckBoxArchiveFiles.TabIndex = 1;
            this.CheckBoxArchiveFiles.Text = "Archive files...";
            // 
            // panelRelink
            // 
            this.panelRelink.AutoSize = true;
            this.panelRelink.Controls.Add(this.CheckBoxCollectFiles);
            this.panelRelink.Controls.Add(this.linkLabelExcludeReplace);
            this.panelRelink.Controls.Add(this.CheckBoxFindReplace);
            this.panelRelink.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelRelink.Location = new System.Drawing.Point(0, 0);
            this.panelRelink.Name = "panelRelink";
            this.panelRelink.Size = new System.Drawing.Size(568, 23);
            this.panelRelink.TabIndex = 0;
            // 
            // CheckBoxCollectFiles
            // 
            this.CheckBoxCollectFiles.AutoSize = true;
            this.CheckBoxCollectFiles.Location = new System.Drawing.Point(220, 2);
            this.CheckBoxCollectFiles.Name = "CheckBoxCollectFiles";
            this.CheckBoxCollectFiles.Size = new System.Drawing.Size(88, 18);
            this.CheckBoxCollectFiles.TabIndex = 1;
            this.CheckBoxCollectFiles.Text = "Collect files...";
            // 
            // CheckBoxFindReplace
            // 
            this.CheckBoxFindReplace.AutoSize = true;
            this.CheckBoxFindReplace.Location = new System.Drawing.Point(6, 2);
            this.CheckBoxFindReplace.Name = "CheckBoxFindReplace";
            this.CheckBoxFindReplace.Size = new System.Drawing.Size(91, 18);
            this.CheckBoxFindReplace.TabIndex = 3;
            this.CheckBoxFindReplace.Text = "Find&&Replace";
            // 
            // panelCollectRightParent
            // 
            this.panelCollectRightParent.Controls.Add(this.CollectRightPanel);
            this.panelCollectRightParent.Controls.Add(this.PanelRelinkSettings);
            this.panelCollectRightParent.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelCollectRightParent.Location = new System.Drawing.Point(3, 3);
            this.panelCollectRightParent.Name = "panelCollectRightParent";
            this.panelCollectRightParent.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.panelCollectRightParent.Size = new System.Drawing.Size(580, 283);
            this.panelCollectRightParent.TabIndex = 9;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.linkLabelSort);
            this.panel1.Controls.Add(this.linkLabelExcludeCollect);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(4, 2, 2, 2);
            this.panel1.Size = new System.Drawing.Size(216, 24);
            this.panel1.TabIndex = 14;
            // 
            // CollectPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panelCollectRightParent);
            this.Name = "CollectPanel";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 3, 4);
            this.Size = new System.Drawing.Size(580, 290);
            this.panelTextBoxBottom.ResumeLayout(false);
            this.panelTextBoxBottom.PerformLayout();
            this.panelCollectTextBox.ResumeLayout(false);
            this.CollectRightPanel.ResumeLayout(false);
            this.PanelSearch.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridViewSearchDirs)).EndInit();
            this.PanelRelinkSubdirectories.ResumeLayout(false);
            this.PanelRelinkSubdirectories.PerformLayout();
            this.PanelRelinkSettings.ResumeLayout(false);
            this.groupBoxBatchCollectSettings.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panelAssetRelinkLeft.ResumeLayout(false);
            this.panelAssetRelinkLeft.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panelCollectArchive.ResumeLayout(false);
            this.panelCollectArchive.PerformLayout();
            this.panelRelink.ResumeLayout(false);
            this.panelRelink.PerformLayout();
            this.panelCollectRightParent.ResumeLayout(false);
            this.panelCollectRightParent.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion initialize componnents

        #region components
        /// <summary>
        /// The grid is internal, so code elsewhere in the assembly can reach it directly as well as
        /// through GetSearchDirs and FillSearchGrid.
        /// </summary>
        internal Prinotix.Manager.Forms.DataGridView GridViewSearchDirs;
        /// <summary>
        /// Its height drives panelTextBoxBottom in the constructor and the button and panel heights
        /// in GetScaledBounds.
        /// </summary>
        internal TextBoxEx TextBoxCollectPath;
        internal Prinotix.Forms.Button btnSetCollectPath;
        internal TextBoxEx CollectSubFolder;
        private ToolTipAdvanced toolTip1;
        internal Prinotix.Forms.Label LabelMapDir;
        internal Prinotix.Forms.Label CollectLabel;
        internal Prinotix.Forms.Label search_dir_label;
        internal System.Windows.Forms.Panel panelCollectTextBox;
        public System.Windows.Forms.Panel CollectRightPanel;
        internal System.Windows.Forms.Panel panelTextBoxBottom;
        internal System.Windows.Forms.Panel PanelSearch;
        internal System.Windows.Forms.Panel PanelRelinkSubdirectories;
        internal Prinotix.Forms.Label LabelSearchDirsFilter;
        internal Prinotix.Forms.CheckBox CheckBoxSearchInSubDirs;
        internal System.Windows.Forms.Panel PanelRelinkSettings;
        internal Prinotix.Forms.GroupBox groupBoxBatchCollectSettings;
        private System.Windows.Forms.Panel panelAssetRelinkLeft;
        private System.Windows.Forms.Panel panel4;
        internal Prinotix.Forms.CheckBox CheckboxProcessxRefs;
        internal Prinotix.Forms.Label labelRelocateLinksHelp;
        internal Prinotix.Forms.CheckBox checkBoxRelocateLinks;
        private System.Windows.Forms.Panel panelCollectArchive;
        internal Prinotix.Forms.CheckBox CheckBoxSearchRelink;
        internal Prinotix.Forms.CheckBox CheckBoxArchiveFiles;
        private System.Windows.Forms.Panel panelRelink;
        internal Prinotix.Forms.CheckBox CheckBoxCollectFiles;
        internal Prinotix.Forms.Label linkLabelExcludeReplace;
        internal Prinotix.Forms.CheckBox CheckBoxFindReplace;
        /// <summary>
        /// Only its text is set in this class, and no Click handler is subscribed here.
        /// </summary>
        internal Prinotix.Forms.Button btnRunCollect;
        private System.Windows.Forms.Panel panel5;
        internal Prinotix.Forms.Label linkLabelExcludeCollect;
        internal Prinotix.Forms.Label linkLabelSort;
        internal System.Windows.Forms.Panel panelCollectRightParent;
        /// <summary>
        /// Its height is compared with TextBoxCollectPath in GetScaledBounds to decide the bottom
        /// padding of panelTextBoxBottom.
        /// </summary>
        internal Prinotix.Forms.Button SetRelativePath;
        /// <summary>
        /// Created with Visible set to false in InitializeComponent, as is btnSetArchivePath, and
        /// nothing in this class shows either of them.
        /// </summary>
        internal ComboBoxEx textBoxArchivePath;
        internal Prinotix.Forms.Button btnSetArchivePath;
        private System.Windows.Forms.Panel panel1;
        #endregion components

        #endregion Designer methods
    }
}
