/*
 * Extends the WinForms grid. The constructor paints it in the theme's colours, and three flags
 * turn on behaviour in the mouse and key handlers. RowsMinimum is enforced twice: when it is set,
 * and after every row removal, by raising RowCount with empty rows, but only for an unbound grid
 * outside virtual mode. A row drag spans two events: mouse-down records the pressed row in
 * _dragRow, and mouse-up moves that row to the released one and resets the marker. Shortcuts are
 * caught in ProcessCmdKey, before the grid's own key handling.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms.ScrollControls
{
    /// <summary>
    /// A grid in the theme's colours with a few helpers: columns added in one call, cell values read
    /// as text or check state, a minimum number of rows, rows reordered by dragging (AllowDrag),
    /// sorting switched off (AllowSort) and Ctrl+C / Ctrl+V / Delete on cells (ShortcutsEnable).
    /// </summary>
    public class ScrollDataGridView : DataGridView
    {
        private int _rowsMinimum;
        /// <summary>
        /// Index of the row pressed with the left button while AllowDrag was set, or -1 when no
        /// drag is under way.
        /// </summary>
        private int _dragRow = -1;

        public ScrollDataGridView()
        {
            BorderStyle = BorderStyle.FixedSingle;
            BackgroundColor = ColorTheme.GetTextBoxColor(ColorTheme.BackColor);
            GridColor = ColorTheme.GetGridLineColor(ColorTheme.BackColor);
            DefaultCellStyle.BackColor = ColorTheme.GetTextBoxColor(ColorTheme.BackColor);
            DefaultCellStyle.ForeColor = ColorTheme.ForeColor;
            DefaultCellStyle.SelectionBackColor = ColorTheme.HighlightBack;
            DefaultCellStyle.SelectionForeColor = ColorTheme.HighlightFore;
            EnableHeadersVisualStyles = false;
        }

        [DefaultValue(false)]
        public bool AllowDrag { get; set; }

        [DefaultValue(true)]
        public bool AllowSort { get; set; } = true;

        [DefaultValue(false)]
        public bool ShortcutsEnable { get; set; }

        /// <summary>
        /// The grid keeps at least this many rows (empty ones where there is no data) once it has columns.
        /// </summary>
        [DefaultValue(0)]
        public int RowsMinimum
        {
            get => _rowsMinimum;
            set
            {
                _rowsMinimum = value;
                // This only adds rows; a smaller minimum leaves existing rows alone. For example,
                // with 2 rows and a value of 5, RowCount becomes 5, adding three empty rows.
                if (value > 0 && ColumnCount > 0 && DataSource == null && !VirtualMode && RowCount < value)
                    RowCount = value;
            }
        }

        /// <summary>
        /// Adds a column of the given type; width 0 fills the space left.
        /// </summary>
        public T AddColumn<T>(int width, string headerText, string toolTipText, bool readOnly) where T : DataGridViewColumn, new()
        {
            var column = new T
            {
                HeaderText = headerText,
                ToolTipText = toolTipText,
                ReadOnly = readOnly,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
            // Any width of 0 or below fills. AutoSizeMode None stops the grid's autosizing from
            // changing a given width.
            if (width > 0)
            {
                column.Width = width;
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            }
            else
            {
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            if (column is DataGridViewButtonColumn button)
            {
                button.Text = headerText;
                // Every button in the column then shows the header text as its value.
                button.UseColumnTextForButtonValue = true;
                button.FlatStyle = FlatStyle.Flat;
            }
            Columns.Add(column);
            return column;
        }

        /// <summary>
        /// The cell's shown text; empty for an empty cell.
        /// </summary>
        public string GetFormattedValue(int column, int row)
        {
            if (row < 0 || row >= RowCount || column < 0 || column >= ColumnCount)
                return string.Empty;
            return this[column, row].FormattedValue?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Whether the check box cell is ticked.
        /// </summary>
        public bool GetCheckState(int column, int row)
        {
            if (row < 0 || row >= RowCount || column < 0 || column >= ColumnCount)
                return false;
            var value = this[column, row].Value;
            // A three-state cell holds a CheckState, so Indeterminate reads as false, as does any
            // value that is neither bool nor CheckState.
            return value is bool b ? b : value is CheckState state && state == CheckState.Checked;
        }

        protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
        {
            base.OnColumnAdded(e);
            // The flag is read as each column is added, so changing it later leaves existing
            // columns' sort modes unchanged.
            if (!AllowSort)
                e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        /// <summary>A grid going away keeps no minimum: Mono's grid removes its rows while it is disposed.</summary>
        protected override void Dispose(bool disposing)
        {
            _rowsMinimum = 0;
            base.Dispose(disposing);
        }

        protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
        {
            base.OnRowsRemoved(e);
            // Removal refills up to the minimum, so deleting all 5 rows with a minimum of 5 leaves
            // 5 empty rows.
            if (RowsMinimum > 0 && DataSource == null && !VirtualMode && RowCount < RowsMinimum)
                RowCount = RowsMinimum;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A press outside any row, such as on a header, gives RowIndex -1, so no drag starts.
            _dragRow = AllowDrag && e.Button == MouseButtons.Left ? HitTest(e.X, e.Y).RowIndex : -1;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int target = HitTest(e.X, e.Y).RowIndex;
            if (_dragRow >= 0 && target >= 0 && target != _dragRow && DataSource == null && !VirtualMode)
            {
                var row = Rows[_dragRow];
                // The new-row placeholder must stay last, so neither end of the drag may be it.
                if (!row.IsNewRow && !Rows[target].IsNewRow)
                {
                    // Removing first shifts the later rows up. Dragging row 1 to row 3 in
                    // A,B,C,D,E gives A,C,D,B,E, after the released row. Dragging upward places
                    // the row before it.
                    Rows.RemoveAt(_dragRow);
                    Rows.Insert(target, row);
                    ClearSelection();
                    row.Selected = true;
                }
            }
            // Cleared on every release, so a later click with no drag moves nothing.
            _dragRow = -1;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Outside edit mode only, so the editing control keeps its own copy, paste and delete.
            if (ShortcutsEnable && CurrentCell != null && !IsCurrentCellInEditMode)
            {
                switch (keyData)
                {
                    case Keys.Control | Keys.C:
                        var text = CurrentCell.FormattedValue?.ToString();
                        if (!string.IsNullOrEmpty(text))
                            Clipboard.SetText(text);
                        // Returning true marks the key as handled even when nothing was copied.
                        return true;
                    case Keys.Control | Keys.V:
                        if (!CurrentCell.ReadOnly && Clipboard.ContainsText())
                            CurrentCell.Value = Clipboard.GetText().Trim();
                        return true;
                    case Keys.Delete:
                        // Check box cells keep their value on Delete.
                        if (!CurrentCell.ReadOnly && CurrentCell.ValueType != typeof(bool))
                            CurrentCell.Value = null;
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
