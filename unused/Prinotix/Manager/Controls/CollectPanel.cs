/*
 * A WinForms user control for collect settings: a target path with a folder picker, a subfolder
 * box, option checkboxes, a grid of search directories and a narrow grid of file types to include.
 * The constructor sizes the file-type grid in 18-pixel rows and wires the event handlers. The
 * search-directory grid adds a blank row whenever its last row is used, and ticks a row once a
 * path is entered in it. UpdateSearchDirs copies that grid into a dictionary the caller passes in.
 * Both browse buttons share one FolderBrowser, which is created on first use and disposed when the
 * handle is destroyed.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    internal sealed class CollectPanel : UserControl
    {
        /// <summary>
        /// Width of the file-type grid with no scrollbar; when the scrollbar is shown, the system
        /// scrollbar width is added so the columns keep this space.
        /// </summary>
        private const int DEFAULT_WIDTH = 74;

        #region Private Fields

        /// <summary>
        /// Backing field for FolderBrowserDialog; it stays null until first use and is replaced if
        /// it has been disposed.
        /// </summary>
        private FolderBrowser _folderBrowserDialog;
        private System.ComponentModel.IContainer components;
        internal GridSearchDirs gridView_search_dir;
        internal Prinotix.Forms.ScrollControls.ScrollDataGridView gridView_file_type_Include;
        private DataGridViewCheckBoxColumn CheckColumn;
        private DataGridViewTextBoxColumn ColumnType;
        internal TextBoxEx textBoxCollectPath;
        internal Prinotix.Forms.Button btnSetCollectPath;
        internal TextBoxEx textBoxCollectSubdirectory;
        private ToolTipAdvanced toolTip1;
        internal Prinotix.Forms.CheckBox chk_search;
        internal Prinotix.Forms.CheckBox chk_collect_files;
        internal Prinotix.Forms.CheckBox chk_subdirs;
        internal Prinotix.Forms.CheckBox chk_maps_in_xref;
        internal Prinotix.Forms.Button btnRunCollect;
        internal Prinotix.Forms.Label label_map_dir;
        internal Prinotix.Forms.Label collect_label;
        internal Prinotix.Forms.Label search_dir_label;
        internal Prinotix.Forms.GroupBox collect_group;
        private Prinotix.Forms.GroupBox xref_group;
        private Prinotix.Forms.Label labelInclude;
        internal Panel panelInclude;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Panel panelCollectCheckBoxes;
        internal Panel panelCollectTextBox;
        internal Panel panelCollectRight;
        internal Panel panelTextBoxBottom;

        #endregion Private Fields

        #region Public Constructors

        public CollectPanel()
        {
            InitializeComponent();
            // In the designer, only the InitializeComponent layout applies; the runtime sizing and
            // handlers below are skipped.
            if (DesignMode || CustomControls.IsInDesignMode()) { return; }

            panelTextBoxBottom.Height = textBoxCollectPath.Height;

            // Setting RowCount here does not raise gridView_file_type_RowsChanged, because that
            // handler is attached further down.
            gridView_file_type_Include.RowCount = 9;
            
            for (int i = 0; i < gridView_file_type_Include.RowCount; i++)
            {
                // The 18-pixel height must match the divisor in gridView_file_type_RowsChanged, or
                // the fit calculation goes wrong.
                gridView_file_type_Include[1, i].OwningRow.Height = 18;

                gridView_file_type_Include[1, i].Value = string.Empty;
            }

            // Rows in this grid are added only by code, never by the user.
            gridView_file_type_Include.AllowUserToAddRows = false;

            gridView_search_dir.Columns[0].Resizable = DataGridViewTriState.True;
            gridView_search_dir.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            gridView_search_dir.CellValueChanged += GridView_search_dir_CellValueChanged;
            
            gridView_file_type_Include.RowsAdded += gridView_file_type_RowsChanged;
            gridView_file_type_Include.RowsRemoved += gridView_file_type_RowsChanged;
            // ThemeChanged is a static event, so it is removed again in OnHandleDestroyed.
            Prinotix.Forms.VisualStyles.ColorTheme.ThemeChanged += ColorTheme_ThemeChanged;
        }

        /// <summary>
        /// After a theme change, copies the normal colors into the selection colors so selected
        /// cells look unselected; the designer style would otherwise show selection inverted.
        /// </summary>
        private void ColorTheme_ThemeChanged(object sender, EventArgs e)
        {
            if (gridView_file_type_Include.DefaultCellStyle != null)
            {
                gridView_file_type_Include.DefaultCellStyle.SelectionBackColor = gridView_file_type_Include.DefaultCellStyle.BackColor;
                gridView_file_type_Include.DefaultCellStyle.SelectionForeColor = gridView_file_type_Include.DefaultCellStyle.ForeColor;
            }
        }

        #endregion Public Constructors

        #region Internal Properties

        /// <summary>
        /// Creates the dialog on first use and again if it was disposed, so callers always get a
        /// usable instance.
        /// </summary>
        internal FolderBrowser FolderBrowserDialog
        {
            get
            {
                if (_folderBrowserDialog == null || _folderBrowserDialog.IsDisposed)
                {
                    _folderBrowserDialog = new FolderBrowser(string.Empty, false);
                }
                return _folderBrowserDialog;
            }
        }

        #endregion Internal Properties

        #region Internal Methods

        /// <summary>
        /// Commits any edit in progress so that text still being typed is read. Then clears the
        /// dictionary and refills it with each row's path and check state, skipping rows whose path
        /// text fails IsLegalPath.
        /// </summary>
        internal void UpdateSearchDirs(Dictionary<string, bool> searchDirs)
        {
            gridView_search_dir.EndEdit();
            searchDirs.Clear();
            for (int row = 0; row < gridView_search_dir.RowCount; row++)
            {
                var dir = DataGridViewExtensions.GetFormattedValue(gridView_search_dir, 1, row);
                if (Prinotix.IO.AssetPath.IsLegalPath(dir))
                {
                    searchDirs.AddUnique(dir, gridView_search_dir.GetCheckState(0, row));
                }
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Handles the end of the edit so that the text still held in the cell buffer is taken into account.
        /// </summary>
        private void GridView_search_dir_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Removing before adding keeps exactly one CellEndEdit subscription, however many
            // value changes come before the edit ends.
            gridView_search_dir.CellEndEdit -= GridView_search_dir_CellEndEdit;
            gridView_search_dir.CellEndEdit += GridView_search_dir_CellEndEdit;
        }

        private void GridView_search_dir_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Runs once: it detaches itself straight away and is re-armed by the next value
            // change.
            gridView_search_dir.CellEndEdit -= GridView_search_dir_CellEndEdit;

            // Only a non-blank path in column 1 ticks the row; edits to other columns leave the
            // check state alone.
            if (e.ColumnIndex != 1 || string.IsNullOrWhiteSpace(gridView_search_dir.GetFormattedValue(e.ColumnIndex, e.RowIndex)))
            {
                return;
            }

            gridView_search_dir[0, e.RowIndex].Value = true;
        }

        /// <summary>
        /// Pads the grid with blank rows to fill its visible height and switches the scrollbar.
        /// Example: client height 200 and header 20 give (200 - 20) / 18 - 1 = 9 rows that fit. The
        /// handlers are detached while this runs, because setting RowCount raises RowsAdded and
        /// would call this method again.
        /// </summary>
        private void gridView_file_type_RowsChanged(object sender, EventArgs e)
        {
            gridView_file_type_Include.RowsAdded -= gridView_file_type_RowsChanged;
            gridView_file_type_Include.RowsRemoved -= gridView_file_type_RowsChanged;
            int p = (gridView_file_type_Include.ClientSize.Height - gridView_file_type_Include.ColumnHeadersHeight) / 18 - 1;
            if (gridView_file_type_Include.RowCount < p)
                gridView_file_type_Include.RowCount = p;

            if (gridView_file_type_Include.RowCount > p)
            {
                // More rows than fit: show a vertical scrollbar, widen the grid to hold it, and
                // stop pinning the scroll position.
                gridView_file_type_Include.ScrollBars = ScrollBars.Vertical;
                gridView_file_type_Include.Scroll -= gridView_file_type_Scroll;
                gridView_file_type_Include.Width = DEFAULT_WIDTH + SystemInformation.VerticalScrollBarWidth;
            }
            else
            {
                // All rows fit: hide the scrollbar and pin scrolling at zero through
                // gridView_file_type_Scroll.
                gridView_file_type_Include.ScrollBars = ScrollBars.None;
                gridView_file_type_Include.Scroll -= gridView_file_type_Scroll;
                gridView_file_type_Include.Scroll += gridView_file_type_Scroll;
                gridView_file_type_Include.Width = DEFAULT_WIDTH;
            }
            gridView_file_type_Include.RowsAdded += gridView_file_type_RowsChanged;
            gridView_file_type_Include.RowsRemoved += gridView_file_type_RowsChanged;
        }

        private void gridView_file_type_Scroll(object sender, ScrollEventArgs e)
        {
            // Keeps the first row at the top, so scrolling cannot shift a grid whose rows all fit.
            e.NewValue = 0;
        }

        protected override Rectangle GetScaledBounds(Rectangle bounds, SizeF factor, BoundsSpecified specified)
        {
            // After scaling, the text box may change height, so the panel and the browse button
            // are set to match it again.
            panelTextBoxBottom.Height = btnSetCollectPath.Height = textBoxCollectPath.Height;

            return base.GetScaledBounds(bounds, factor, specified);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Removing the static handler stops the theme event from calling into this control
            // after its handle is gone.
            Prinotix.Forms.VisualStyles.ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
            base.OnHandleDestroyed(e);
            if (_folderBrowserDialog != null && !_folderBrowserDialog.IsDisposed)
            {
                _folderBrowserDialog?.Dispose();
            }
        }

        private void gridView_search_dir_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The built-in new-row feature is not used, so clicking the checkbox in the last row
            // appends a fresh row instead: unchecked, empty path, "..." button.
            if (e.ColumnIndex == 0)  // 响应checkbox
            {
                if (e.RowIndex == gridView_search_dir.RowCount - 1) // 响应newRow
                {
                    gridView_search_dir.Rows.Add(new object[] { false, string.Empty, "..." }); // can not use `AllowUserToAddRows = true`
                }
            }

            if (e.ColumnIndex == 2)
            {

                // Column 2 is the browse button; the dialog opens at the row's current path, or
                // with an empty path if the cell is blank.
                var cell = gridView_search_dir[1, e.RowIndex];
                var path = string.Empty;

                if (cell.FormattedValue != null && !string.IsNullOrWhiteSpace(cell.FormattedValue.ToString()))
                {
                    path = cell.Value.ToString();
                }

                FolderBrowserDialog.SelectedPath = path;
                // Only OK with a non-blank path changes anything: the path is stored, the row is
                // ticked, and a new row is added if this was the last one.
                if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrWhiteSpace(FolderBrowserDialog.SelectedPath))
                {
                    cell.Value = FolderBrowserDialog.SelectedPath;
                    gridView_search_dir[0, e.RowIndex].Value = true;

                    if (e.RowIndex == gridView_search_dir.RowCount - 1) // 响应newRow
                    {
                        gridView_search_dir.Rows.Add(new object[] { false, string.Empty, "..." }); // can not use `AllowUserToAddRows = true`
                    }
                }
            }
        }

        private void btn_set_path_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current collect path, and the text box is overwritten only
            // on OK with a non-blank selection.
            FolderBrowserDialog.SelectedPath = textBoxCollectPath.Text;

            if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrWhiteSpace(FolderBrowserDialog.SelectedPath))
            {
                textBoxCollectPath.Text = FolderBrowserDialog.SelectedPath;
            }
        }
        #endregion Private Methods

        /// <summary>
        /// Gives callers the left-docked panel that holds the path, search-directory and option
        /// controls.
        /// </summary>
        public Panel CollectRightPanel { get { return panelCollectRight; } }


        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes the designer's component container, which holds the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. One cell style object is given to both grids, and the search-directory
        /// grid's browse clicks go to gridView_search_dir_CellContentClick.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.components = new System.ComponentModel.Container();
            this.label_map_dir = new Prinotix.Forms.Label();
            this.labelInclude = new Prinotix.Forms.Label();
            this.collect_label = new Prinotix.Forms.Label();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.gridView_file_type_Include = new Prinotix.Forms.ScrollControls.ScrollDataGridView();
            this.CheckColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnSetCollectPath = new Prinotix.Forms.Button();
            this.search_dir_label = new Prinotix.Forms.Label();
            this.panelInclude = new System.Windows.Forms.Panel();
            this.panelTextBoxBottom = new System.Windows.Forms.Panel();
            this.textBoxCollectPath = new Prinotix.Forms.TextBoxEx();
            this.textBoxCollectSubdirectory = new Prinotix.Forms.TextBoxEx();
            this.panelCollectTextBox = new System.Windows.Forms.Panel();
            this.panelCollectRight = new System.Windows.Forms.Panel();
            this.gridView_search_dir = new GridSearchDirs();
            this.collect_group = new Prinotix.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRunCollect = new Prinotix.Forms.Button();
            this.xref_group = new Prinotix.Forms.GroupBox();
            this.chk_maps_in_xref = new Prinotix.Forms.CheckBox();
            this.panelCollectCheckBoxes = new System.Windows.Forms.Panel();
            this.chk_subdirs = new Prinotix.Forms.CheckBox();
            this.chk_search = new Prinotix.Forms.CheckBox();
            this.chk_collect_files = new Prinotix.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridView_file_type_Include)).BeginInit();
            this.panelInclude.SuspendLayout();
            this.panelTextBoxBottom.SuspendLayout();
            this.panelCollectTextBox.SuspendLayout();
            this.panelCollectRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridView_search_dir)).BeginInit();
            this.collect_group.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.xref_group.SuspendLayout();
            this.panelCollectCheckBoxes.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_map_dir
            // 
            this.label_map_dir.Location = new System.Drawing.Point(308, 2);
            this.label_map_dir.Margin = new System.Windows.Forms.Padding(0);
            this.label_map_dir.Name = "label_map_dir";
            this.label_map_dir.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.label_map_dir.Size = new System.Drawing.Size(66, 17);
            this.label_map_dir.TabIndex = 5;
            this.label_map_dir.Text = "Map folder:";
            // 
            // labelInclude
            // 
            this.labelInclude.AutoSize = false;
            this.labelInclude.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelInclude.Location = new System.Drawing.Point(4, 0);
            this.labelInclude.Name = "labelInclude";
            this.labelInclude.Padding = new System.Windows.Forms.Padding(0, 4, 0, 2);
            this.labelInclude.Size = new System.Drawing.Size(80, 20);
            this.labelInclude.TabIndex = 5;
            this.labelInclude.Text = "Include in collect:";
            // 
            // collect_label
            // 
            this.collect_label.Location = new System.Drawing.Point(0, 2);
            this.collect_label.Margin = new System.Windows.Forms.Padding(0);
            this.collect_label.Name = "collect_label";
            this.collect_label.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.collect_label.Size = new System.Drawing.Size(66, 17);
            this.collect_label.TabIndex = 2;
            this.collect_label.Text = "Collect path:";
            // 
            // gridView_file_type_Include
            // 
            this.gridView_file_type_Include.AllowUserToDeleteRows = false;
            this.gridView_file_type_Include.AllowUserToResizeColumns = false;
            this.gridView_file_type_Include.AllowUserToResizeRows = false;
            this.gridView_file_type_Include.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridView_file_type_Include.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.gridView_file_type_Include.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridView_file_type_Include.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.gridView_file_type_Include.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridView_file_type_Include.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.CheckColumn,
            this.ColumnType});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridView_file_type_Include.DefaultCellStyle = dataGridViewCellStyle1;
            this.gridView_file_type_Include.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridView_file_type_Include.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridView_file_type_Include.Location = new System.Drawing.Point(4, 23);
            this.gridView_file_type_Include.MultiSelect = false;
            this.gridView_file_type_Include.Name = "gridView_file_type_Include";
            this.gridView_file_type_Include.RowHeadersVisible = false;
            this.gridView_file_type_Include.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridView_file_type_Include.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridView_file_type_Include.Size = new System.Drawing.Size(80, 201);
            this.gridView_file_type_Include.TabIndex = 6;
            // 
            // CheckColumn
            // 
            this.CheckColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
            this.CheckColumn.FalseValue = false;
            this.CheckColumn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CheckColumn.HeaderText = "";
            this.CheckColumn.MinimumWidth = 20;
            this.CheckColumn.Name = "CheckColumn";
            this.CheckColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.CheckColumn.TrueValue = true;
            this.CheckColumn.Width = 21;
            // 
            // ColumnType
            // 
            this.ColumnType.HeaderText = "Type";
            this.ColumnType.Name = "ColumnType";
            this.ColumnType.ReadOnly = true;
            this.ColumnType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // btnSetCollectPath
            // 
            this.btnSetCollectPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetCollectPath.Location = new System.Drawing.Point(282, 0);
            this.btnSetCollectPath.Margin = new System.Windows.Forms.Padding(0);
            this.btnSetCollectPath.Name = "btnSetCollectPath";
            this.btnSetCollectPath.Size = new System.Drawing.Size(26, 22);
            this.btnSetCollectPath.TabIndex = 4;
            this.btnSetCollectPath.Text = "...";
            this.toolTip1.SetToolTip(this.btnSetCollectPath, "Set path");
            // 
            // search_dir_label
            // 
            this.search_dir_label.AutoSize = true;
            this.search_dir_label.Dock = System.Windows.Forms.DockStyle.Top;
            this.search_dir_label.Location = new System.Drawing.Point(0, 43);
            this.search_dir_label.Margin = new System.Windows.Forms.Padding(0);
            this.search_dir_label.Name = "search_dir_label";
            this.search_dir_label.Padding = new System.Windows.Forms.Padding(0, 2, 2, 2);
            this.search_dir_label.Size = new System.Drawing.Size(380, 17);
            this.search_dir_label.TabIndex = 7;
            this.search_dir_label.Text = "Search Directories: ";
            // 
            // panelInclude
            // 
            this.panelInclude.Controls.Add(this.gridView_file_type_Include);
            this.panelInclude.Controls.Add(this.labelInclude);
            this.panelInclude.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelInclude.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelInclude.Location = new System.Drawing.Point(380, 0);
            this.panelInclude.Name = "panelInclude";
            this.panelInclude.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.panelInclude.Size = new System.Drawing.Size(95, 224);
            this.panelInclude.TabIndex = 11;
            // 
            // panelTextBoxBottom
            // 
            this.panelTextBoxBottom.Controls.Add(this.textBoxCollectPath);
            this.panelTextBoxBottom.Controls.Add(this.btnSetCollectPath);
            this.panelTextBoxBottom.Controls.Add(this.textBoxCollectSubdirectory);
            this.panelTextBoxBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelTextBoxBottom.Location = new System.Drawing.Point(0, 19);
            this.panelTextBoxBottom.Name = "panelTextBoxBottom";
            this.panelTextBoxBottom.Size = new System.Drawing.Size(380, 22);
            this.panelTextBoxBottom.TabIndex = 1;
            // 
            // textBoxCollectPath
            // 
            this.textBoxCollectPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxCollectPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.textBoxCollectPath.Location = new System.Drawing.Point(0, 0);
            this.textBoxCollectPath.Name = "textBoxCollectPath";
            this.textBoxCollectPath.Padding = new System.Windows.Forms.Padding(2);
            this.textBoxCollectPath.Size = new System.Drawing.Size(282, 22);
            this.textBoxCollectPath.TabIndex = 3;
            // 
            // textBoxCollectSubdirectory
            // 
            this.textBoxCollectSubdirectory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxCollectSubdirectory.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxCollectSubdirectory.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.textBoxCollectSubdirectory.Location = new System.Drawing.Point(310, 0);
            this.textBoxCollectSubdirectory.Name = "textBoxCollectSubdirectory";
            this.textBoxCollectSubdirectory.Padding = new System.Windows.Forms.Padding(2);
            this.textBoxCollectSubdirectory.Size = new System.Drawing.Size(70, 22);
            this.textBoxCollectSubdirectory.TabIndex = 6;
            // 
            // panelCollectTextBox
            // 
            this.panelCollectTextBox.Controls.Add(this.collect_label);
            this.panelCollectTextBox.Controls.Add(this.label_map_dir);
            this.panelCollectTextBox.Controls.Add(this.panelTextBoxBottom);
            this.panelCollectTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelCollectTextBox.Location = new System.Drawing.Point(0, 0);
            this.panelCollectTextBox.Name = "panelCollectTextBox";
            this.panelCollectTextBox.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.panelCollectTextBox.Size = new System.Drawing.Size(380, 43);
            this.panelCollectTextBox.TabIndex = 13;
            // 
            // panelCollectRight
            // 
            this.panelCollectRight.Controls.Add(this.gridView_search_dir);
            this.panelCollectRight.Controls.Add(this.search_dir_label);
            this.panelCollectRight.Controls.Add(this.collect_group);
            this.panelCollectRight.Controls.Add(this.panelCollectTextBox);
            this.panelCollectRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelCollectRight.Location = new System.Drawing.Point(0, 0);
            this.panelCollectRight.Margin = new System.Windows.Forms.Padding(0);
            this.panelCollectRight.Name = "panelCollectRight";
            this.panelCollectRight.Size = new System.Drawing.Size(380, 224);
            this.panelCollectRight.TabIndex = 14;
            // 
            // gridView_search_dir
            // 
            this.gridView_search_dir.DefaultCellStyle = dataGridViewCellStyle1;
            this.gridView_search_dir.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridView_search_dir.Location = new System.Drawing.Point(0, 60);
            this.gridView_search_dir.Margin = new System.Windows.Forms.Padding(0);
            this.gridView_search_dir.Name = "gridView_search_dir";
            this.gridView_search_dir.Size = new System.Drawing.Size(380, 72);
            this.gridView_search_dir.TabIndex = 0;
            this.gridView_search_dir.CellContentClick += gridView_search_dir_CellContentClick;
            // 
            // collect_group
            // 
            this.collect_group.Controls.Add(this.tableLayoutPanel1);
            this.collect_group.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.collect_group.Location = new System.Drawing.Point(0, 132);
            this.collect_group.Margin = new System.Windows.Forms.Padding(0);
            this.collect_group.Name = "collect_group";
            this.collect_group.Padding = new System.Windows.Forms.Padding(4);
            this.collect_group.Size = new System.Drawing.Size(380, 92);
            this.collect_group.TabIndex = 9;
            this.collect_group.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35.94595F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 64.05405F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.panelCollectCheckBoxes, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(4, 17);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(372, 71);
            this.tableLayoutPanel1.TabIndex = 14;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnRunCollect);
            this.panel1.Controls.Add(this.xref_group);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(136, 3);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 6, 0, 14);
            this.panel1.Size = new System.Drawing.Size(233, 65);
            this.panel1.TabIndex = 14;
            // 
            // btnRunCollect
            // 
            this.btnRunCollect.Location = new System.Drawing.Point(141, 12);
            this.btnRunCollect.Name = "btnRunCollect";
            this.btnRunCollect.Size = new System.Drawing.Size(84, 39);
            this.btnRunCollect.TabIndex = 11;
            this.btnRunCollect.Text = "START";
            // 
            // xref_group
            // 
            this.xref_group.Controls.Add(this.chk_maps_in_xref);
            this.xref_group.Dock = System.Windows.Forms.DockStyle.Left;
            this.xref_group.ForeColor = System.Drawing.SystemColors.ControlText;
            this.xref_group.Location = new System.Drawing.Point(0, 6);
            this.xref_group.Name = "xref_group";
            this.xref_group.Size = new System.Drawing.Size(135, 45);
            this.xref_group.TabIndex = 10;
            this.xref_group.TabStop = false;
            this.xref_group.Text = "xRefs:";
            // 
            // chk_maps_in_xref
            // 
            this.chk_maps_in_xref.AutoSize = true;
            this.chk_maps_in_xref.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chk_maps_in_xref.Enabled = false;
            this.chk_maps_in_xref.Location = new System.Drawing.Point(3, 16);
            this.chk_maps_in_xref.Name = "chk_maps_in_xref";
            this.chk_maps_in_xref.Size = new System.Drawing.Size(129, 26);
            this.chk_maps_in_xref.TabIndex = 0;
            this.chk_maps_in_xref.Text = "Turn in process...";
            // 
            // panelCollectCheckBoxes
            // 
            this.panelCollectCheckBoxes.AutoSize = true;
            this.panelCollectCheckBoxes.Controls.Add(this.chk_subdirs);
            this.panelCollectCheckBoxes.Controls.Add(this.chk_search);
            this.panelCollectCheckBoxes.Controls.Add(this.chk_collect_files);
            this.panelCollectCheckBoxes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCollectCheckBoxes.Location = new System.Drawing.Point(3, 3);
            this.panelCollectCheckBoxes.Name = "panelCollectCheckBoxes";
            this.panelCollectCheckBoxes.Size = new System.Drawing.Size(127, 65);
            this.panelCollectCheckBoxes.TabIndex = 14;
            // 
            // chk_subdirs
            // 
            this.chk_subdirs.AutoSize = true;
            this.chk_subdirs.Dock = System.Windows.Forms.DockStyle.Top;
            this.chk_subdirs.Location = new System.Drawing.Point(0, 36);
            this.chk_subdirs.Name = "chk_subdirs";
            this.chk_subdirs.Size = new System.Drawing.Size(127, 18);
            this.chk_subdirs.TabIndex = 2;
            this.chk_subdirs.Text = "Recursive subfolders...";
            // 
            // chk_search
            // 
            this.chk_search.AutoSize = true;
            this.chk_search.Dock = System.Windows.Forms.DockStyle.Top;
            this.chk_search.Location = new System.Drawing.Point(0, 18);
            this.chk_search.Name = "chk_search";
            this.chk_search.Size = new System.Drawing.Size(127, 18);
            this.chk_search.TabIndex = 1;
            this.chk_search.Text = "Search&&Relink...";
            // 
            // chk_collect_files
            // 
            this.chk_collect_files.AutoSize = true;
            this.chk_collect_files.Dock = System.Windows.Forms.DockStyle.Top;
            this.chk_collect_files.Location = new System.Drawing.Point(0, 0);
            this.chk_collect_files.Name = "chk_collect_files";
            this.chk_collect_files.Size = new System.Drawing.Size(127, 18);
            this.chk_collect_files.TabIndex = 0;
            this.chk_collect_files.Text = "Collect files...";
            // 
            // CollectPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panelInclude);
            this.Controls.Add(this.panelCollectRight);
            this.Name = "CollectPanel";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.Size = new System.Drawing.Size(464, 228);
            ((System.ComponentModel.ISupportInitialize)(this.gridView_file_type_Include)).EndInit();
            this.panelInclude.ResumeLayout(false);
            this.panelInclude.PerformLayout();
            this.panelTextBoxBottom.ResumeLayout(false);
            this.panelCollectTextBox.ResumeLayout(false);
            this.panelCollectTextBox.PerformLayout();
            this.panelCollectRight.ResumeLayout(false);
            this.panelCollectRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridView_search_dir)).EndInit();
            this.collect_group.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.xref_group.ResumeLayout(false);
            this.xref_group.PerformLayout();
            this.panelCollectCheckBoxes.ResumeLayout(false);
            this.panelCollectCheckBoxes.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
