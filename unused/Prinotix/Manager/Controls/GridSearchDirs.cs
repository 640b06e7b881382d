using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;

namespace Prinotix.Manager.Controls
{
    [DesignTimeVisible(false)]
    internal sealed class GridSearchDirs : ScrollDataGridView
    {
        /// <summary>
        /// Source row and its index captured at mouse down; a null row means no drag is in
        /// progress.
        /// </summary>
        private DataGridViewRow _beginingRow;
        private int _beginingRowIndex;

        private IContainer components;
        private DataGridViewCheckBoxColumn CheckColumn;
        private DataGridViewTextBoxColumn TextBoxColumn;
        private DataGridViewButtonColumn ButtonColumn;

        public GridSearchDirs()
        {
            // In the designer the constructor returns before any columns or handlers exist.
            if (DesignMode || CustomControls.IsInDesignMode())
                return;
           
            InitializeComponent();
            
            ScrollBars = ScrollBars.Vertical;
            Columns.AddRange(CheckColumn, TextBoxColumn, ButtonColumn);
            this.CellMouseDown += gridView_search_dir_CellMouseDown;
            this.CellMouseMove += gridView_search_dir_CellMouseMove;
            this.CellMouseUp += gridView_search_dir_CellMouseUp;
            this.RowsAdded += gridView_search_dir_RowsAdded;

            this.RowsRemoved += gridView_search_dir_RowsRemoved;
            this.KeyUp += gridView_search_dir_KeyUp;
            this.MouseUp += gridView_search_dir_MouseUp;
        }

        private void gridView_search_dir_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // A row height of 19 matches ColumnHeadersHeight and the height restored in
            // RowsRemoved; the button cell also gets its caption and tooltip.
            this[1, e.RowIndex].OwningRow.Height = 19;
            this[2, e.RowIndex].Value = "...";
            this[2, e.RowIndex].ToolTipText = "路径设置";
        }

        private void gridView_search_dir_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Removing rows pads the grid back to four rows. Setting RowCount raises RowsAdded for
            // the new rows, and the loop then reapplies a height of 19 to every row.
            if (RowCount < 4)
            {
                RowCount = 4;
                //強制修正 批量界面的行高 
                foreach (DataGridViewRow row in Rows)
                    row.Height = 19;
            }
        }

        private void gridView_search_dir_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            Cursor = Cursors.Default;

            // The drag ends with no move for a non-left button, the header row, no recorded
            // source, or a release on the source row itself.
            if (e.Button != MouseButtons.Left || e.RowIndex < 0 ||
                _beginingRow == null || e.RowIndex == _beginingRowIndex ||
                ReferenceEquals(_beginingRow, Rows[e.RowIndex]))
            {
                _beginingRowIndex = -1;
                _beginingRow = null;
                return;
            }

            // Values are copied before Remove because the source row leaves the grid. With rows
            // A,B,C,D, dragging B (index 1) onto D (index 3) gives A,C,D,B, while dragging D onto
            // B gives A,D,B,C. A row moved down therefore lands after the target, and a row moved
            // up lands before it.
            var copy = new object[_beginingRow.Cells.Count];
            for (var i = 0; i < _beginingRow.Cells.Count; i++)
                copy[i] = Rows[_beginingRowIndex].Cells[i].Value;
            var newRowIndex = e.RowIndex;
            Rows.Remove(_beginingRow);
            Rows.Insert(newRowIndex, copy);
            _beginingRow = null;
            Rows[newRowIndex].Selected = true;
        }
        

        private void gridView_search_dir_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Double clicks, non-left buttons and header presses cancel any pending drag.
            if (e.Button != MouseButtons.Left || e.RowIndex < 0 || e.Clicks == 2)
            {
                //set cursor to default, because scrollbar remains otherwise
                if (Cursor == null || Cursor != Cursors.Default)
                    Cursor = Cursors.Default;
                _beginingRow = null;
                return;
            }
            _beginingRowIndex = e.RowIndex;
            _beginingRow = Rows[_beginingRowIndex];
            _beginingRow.DefaultCellStyle = Rows[_beginingRowIndex].DefaultCellStyle;
        }

        private void gridView_search_dir_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The Cursors.Default test makes the snapshot run once per drag. Once the custom
            // cursor is set, later moves return here until MouseUp or CellMouseUp restores the
            // default.
            if (e.Button != MouseButtons.Left || e.RowIndex < 0 || e.RowIndex == _beginingRowIndex
                || _beginingRow == null || e.Clicks == 2 || Cursor != Cursors.Default)
                return;
           
            // The rectangle covers only the visible part of the row, so a source row scrolled out
            // of view gives an empty rectangle and no cursor change.
            var rect = GetRowDisplayRectangle(_beginingRowIndex, true);
            if (rect.Width < 1 || rect.Height < 1)
                return;

            // The whole grid is drawn to a bitmap, and the source row's rectangle is cut from it
            // to make the cursor image, with its hotspot at 3,3.
            var source = new Bitmap(Width, Height);
            DrawToBitmap(source, new Rectangle(new Point(0, 0), Size));
            var image = source.Clone(rect, source.PixelFormat);

            Cursor = CustomCursor.CreateCursor(image, 3, 3);

            source.Dispose();
            image.Dispose();
        }

        private void gridView_search_dir_MouseUp(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Default;
            _beginingRow = null;
        }

        private void gridView_search_dir_KeyUp(object sender, KeyEventArgs e)
        {
            //快捷键 CTRL+A 
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
            {
                // EndEdit commits an open edit first, so FormattedValue reflects text that was
                // just typed.
                EndEdit();
                foreach (DataGridViewRow row in Rows)
                {
                    var dirStr = row.Cells[1].FormattedValue;
                    if (dirStr == null || string.IsNullOrEmpty(dirStr.ToString()))
                        continue;
                    // Ctrl+A checks and selects every row that has a path; empty rows keep their
                    // state.
                    row.Cells[0].Value = true;
                    row.Cells[0].Selected = true;
                    RefreshEdit();
                }
            }
            //快捷键 CTRL+I
            else if (e.KeyCode == Keys.I && e.Modifiers == Keys.Control)
            {
                EndEdit();
                foreach (DataGridViewRow row in Rows)
                {
                    var dirStr = row.Cells[1].FormattedValue;
                    if (dirStr != null && !string.IsNullOrEmpty(dirStr.ToString()))
                    {
                        row.Cells[0].Selected = false;
                        if (true.Equals(row.Cells[0].Value))
                            row.Cells[0].Value = false;
                        else
                        {
                            row.Cells[0].Value = true;
                            row.Cells[0].Selected = true;
                        }
                        RefreshEdit();
                    }
                    else //强制取消 选择 状态
                        row.Cells[0].Value = false;
                }
            }
            //复制单行到剪切板
            else if (e.KeyCode == Keys.C && e.Modifiers == Keys.Control)
            {
                // Copies only when exactly one row is selected. The grid's built-in clipboard copy
                // is disabled in InitializeComponent, so it does not run alongside this.
                if (SelectedRows.Count == 1)
                {
                    var dirStr = SelectedRows[0].Cells[1].FormattedValue;
                    if (dirStr != null && !string.IsNullOrEmpty(dirStr.ToString()))
                        Clipboard.SetText(dirStr.ToString(), TextDataFormat.UnicodeText);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Users cannot add rows, and cells enter edit mode only on F2, so single clicks select
        /// rows and start drags instead of editing.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            CheckColumn = new DataGridViewCheckBoxColumn();
            TextBoxColumn = new DataGridViewTextBoxColumn();
            ButtonColumn = new DataGridViewButtonColumn();
            AllowUserToAddRows = false;
            AllowUserToResizeColumns = false;
            AllowUserToResizeRows = false;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            BackgroundColor = SystemColors.Window;
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            ColumnHeadersHeight = 19;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            ColumnHeadersVisible = false;
            EditMode = DataGridViewEditMode.EditOnF2;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            // 
            // CheckColumn
            // 
            CheckColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
            CheckColumn.HeaderText = "";
            CheckColumn.MinimumWidth = 20;
            CheckColumn.Name = "CheckColumn";
            CheckColumn.ToolTipText = "包含\\排除搜索文件夹";
            CheckColumn.FlatStyle = FlatStyle.Flat;
            CheckColumn.Width = 20;
            // 
            // TextBoxColumn
            // 
            TextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            TextBoxColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            TextBoxColumn.HeaderText = "";
            TextBoxColumn.Name = "TextBoxColumn";
            // 
            // ButtonColumn
            // 
            ButtonColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ButtonColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            ButtonColumn.FillWeight = 10F;
            ButtonColumn.FlatStyle = FlatStyle.Popup;
            ButtonColumn.HeaderText = "...";
            ButtonColumn.MinimumWidth = 36;
            ButtonColumn.Name = "ButtonColumn";
            ButtonColumn.Resizable = DataGridViewTriState.False;
            ButtonColumn.Text = "...";
            ButtonColumn.ToolTipText = "路径设置...";
            ButtonColumn.UseColumnTextForButtonValue = true;
            ButtonColumn.Width = 36;
            ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
        }
    }
}
