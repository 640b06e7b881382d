/*
 * Shows a flat list of named colors as a grid of swatches, laid out row-major across a fixed
 * number of columns inside a vertically scrolling DataGridView. The grid cells hold no values:
 * _items is the only data, and each cell maps to a list index through row * _numColumns + col.
 * Every edit therefore changes _items first, then rebuilds the rows or invalidates cells so that
 * the custom painter redraws them. Selection is read from the grid's current cell and re-raised as
 * SelectedCellChanged. A left-button drag moves a swatch to a new position through drag-and-drop
 * keyed by a private data format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Prinotix.Forms.ScrollControls;

namespace Prinotix.Manager.Forms
{
    public class ColorGridControl : UserControl
    {
        /// <summary>
        /// Mutable name and color pair. SetColors copies each one into a new instance, but
        /// GetColors hands back the same instances, so changing them from outside alters the grid's
        /// items without a repaint.
        /// </summary>
        public class ColorData
        {
            public ColorData(string name, Color color)
            {
                Name = name;
                Color = color;
            }
            public string Name { get; set; }
            public Color Color { get; set; }
        }

        /// <summary>
        /// Raised from both CurrentCellChanged and CellClick, so a single click can raise it more
        /// than once.
        /// </summary>
        public event EventHandler SelectedCellChanged;

        /// <summary>
        /// Private data format name. DragOver and DragDrop accept only data that carries it, so
        /// drops from other sources are refused.
        /// </summary>
        private const string DataFormatIndex = "ColorGridControl.Index";
        private readonly ScrollDataGridView _grid;
        private bool _hideNames;
        private IContainer components;

        /// <summary>
        /// Index of the item under the last left-button press, or -1 when that press landed outside
        /// every item. MouseMove starts a drag only while it is valid.
        /// </summary>
        int _dragSourceIndex = -1;
        private bool _dragEnabled = true;
        private readonly List<ColorData> _items = new List<ColorData>();
        /// <summary>
        /// Divisor for all index-to-cell math. SetColors rejects zero and negative values.
        /// </summary>
        private int _numColumns = 4;


        public ColorGridControl()
        {
            _grid = new ScrollDataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                AllowUserToResizeColumns = false,
                MultiSelect = false,
                RowHeadersVisible = false,
                ColumnHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                BackgroundColor = Color.FromArgb(65, 65, 65),
                BorderStyle = BorderStyle.None,
                ScrollBars = ScrollBars.Vertical
            };

            _grid.CellPainting += Grid_CellPainting;

            _grid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            _grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(238, 238, 238);
            _grid.DefaultCellStyle.SelectionForeColor = Color.Black;

            _grid.CurrentCellChanged += (s, e) => SelectedCellChanged?.Invoke(this, EventArgs.Empty);
            _grid.CellClick += (s, e) => SelectedCellChanged?.Invoke(this, EventArgs.Empty);

            // A right-button press moves the current cell, so that the selection-based methods
            // called afterwards act on the swatch that was clicked.
            _grid.CellMouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    _grid.CurrentCell = _grid[e.ColumnIndex, e.RowIndex];
                }
            };

            this.Controls.Add(_grid);

            // Builds the starting layout: four columns and zero rows, since _items is still empty.
            RebuildColumns(_numColumns);
            RebuildRows(RowCountForItems(_items.Count));

            _grid.AllowDrop = true;

            _grid.MouseDown += Grid_MouseDown;
            _grid.MouseMove += Grid_MouseMove;
            _grid.DragOver += Grid_DragOver;
            _grid.DragDrop += Grid_DragDrop;
        }

        [DefaultValue(true)]
        public bool DragReorderEnabled
        {
            get { return _dragEnabled; }
            set { _dragEnabled = value; }
        }

        /// <summary>
        /// Replaces every item and the column count, then rebuilds columns and rows from scratch,
        /// which also drops the current selection.
        /// </summary>
        public void SetColors(List<ColorData> colors, int numColumns)
        {
            if (numColumns <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numColumns));
            }

            _numColumns = numColumns;
            _items.Clear();

            foreach (var c in colors)
            {
                _items.Add(new ColorData(c.Name, c.Color));
            }

            RebuildColumns(_numColumns);
            RebuildRows(RowCountForItems(_items.Count));
            _grid.Invalidate();
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected cell is a blank filler past
        /// the last item. For example, with 5 items in 4 columns, cell row 1, column 2 maps to
        /// index 6.
        /// </summary>
        public Color? GetColor()
        {
            int idx = GetSelectedIndex();
            if (idx < 0 || idx >= _items.Count)
            {
                return default;
            }
            return _items[idx].Color;
        }

        public string GetName()
        {
            int idx = GetSelectedIndex();
            if (idx < 0 || idx >= _items.Count)
            {
                return null;
            }
            return _items[idx].Name;
        }

        /// <summary>
        /// Copies the list but not the items, so the caller can reorder its copy without affecting
        /// the grid.
        /// </summary>
        public List<ColorData> GetColors()
        {
            return _items.ToList();
        }

        /// <summary>
        /// Returns false without any change if the dialog is cancelled. The new item takes its name
        /// from the chosen color's Name. Rows are rebuilt before SelectIndex runs, so the new cell
        /// already exists when it is selected.
        /// </summary>
        public bool AddColor()
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = Color.White;
                dlg.FullOpen = true;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }

                _items.Add(new ColorData(dlg.Color.Name ?? string.Empty, dlg.Color));
                EnsureRowsForCount(_items.Count);
                _grid.Invalidate();
                SelectIndex(_items.Count - 1);
            }
            return true;
        }

        /// <summary>
        /// After removal, selection stays at the same index, or moves to the new last item when the
        /// last one was removed. For example, removing index 4 of 5 items selects index 3.
        /// </summary>
        public void RemoveColor()
        {
            var idx = GetSelectedIndex();
            if (idx < 0 || idx >= _items.Count)
            {
                return;
            }

            _items.RemoveAt(idx);
            EnsureRowsForCount(_items.Count);
            _grid.Invalidate();
            if (_items.Count > 0)
            {
                SelectIndex(Math.Min(idx, _items.Count - 1));
            }
        }

        /// <summary>
        /// Rejects blank names and names that equal another item's name while ignoring case. The
        /// selected item itself may be renamed to a case variant of its own name, because its own
        /// index is skipped in the check.
        /// </summary>
        public bool SetName(string name)
        {
            int idx = GetSelectedIndex();
            if (idx < 0 || idx >= _items.Count)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                if (i != idx && _items[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            _items[idx].Name = name;
            // CellFromIndex yields (row, col), but InvalidateCell takes the column first, hence
            // the swapped order.
            var (row, col) = CellFromIndex(idx);
            _grid.InvalidateCell(col, row);
            return true;
        }

        public void SetColor(Color color)
        {
            int idx = GetSelectedIndex();
            if (idx < 0 || idx >= _items.Count)
            {
                return;
            }

            _items[idx].Color = color;
            _grid.InvalidateCell(GridCellFromIndex(idx));
        }

        /// <summary>
        /// Returns null for any index outside the item list, so blank filler cells cannot be
        /// fetched through it.
        /// </summary>
        public DataGridViewCell GridCellFromIndex(int index)
        {
            if (index < 0 || index >= _items.Count)
            {
                return null;
            }

            int r = index / _numColumns;
            int c = index % _numColumns;
            return _grid[c, r];
        }

        private int RowCountForItems(int count)
        {
            if (_numColumns <= 0)
            {
                return 0;
            }

            // Ceiling division. For example, 9 items in 4 columns gives (9 + 3) / 4 = 3 rows, with
            // the last row holding one item.
            return (count + _numColumns - 1) / _numColumns;
        }

        /// <summary>
        /// RebuildRows clears every row, which also clears the current cell, so callers reselect
        /// afterwards.
        /// </summary>
        private void EnsureRowsForCount(int count)
        {
            int rows = RowCountForItems(count);
            RebuildRows(rows);
        }

        [Browsable(false)]
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Only sets the flag and does not repaint, so the change shows at the next paint.
        /// </summary>
        public void HideNames()
        {
            _hideNames = true;
        }

        /// <summary>
        /// Fill auto-sizing splits the grid width equally among all columns.
        /// </summary>
        private void RebuildColumns(int numColumns)
        {
            _grid.Columns.Clear();
            for (int i = 0; i < numColumns; i++)
            {
                var col = new DataGridViewTextBoxColumn
                {
                    Name = $"col{i}",
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
                };
                _grid.Columns.Add(col);
            }
        }

        private void RebuildRows(int numRows)
        {
            _grid.Rows.Clear();

            // Splits the grid's current height among the rows, but never goes below 64 pixels. A
            // 300-pixel grid with 3 rows gets 100-pixel rows; with 10 rows it gets 64-pixel rows
            // and the vertical scrollbar takes over. The height is computed only here, at rebuild
            // time.
            int height = Math.Max(64, numRows > 0 ? _grid.Height / numRows : 0);
            for (int r = 0; r < numRows; r++)
            {
                int idxRow = _grid.Rows.Add();
                _grid.Rows[idxRow].Height = height;
            }
        }

        private int IndexFromCell(int row, int col)
        {
            if (row < 0 || col < 0)
            {
                return -1;
            }

            // Row-major mapping: row 2, column 1 in 4 columns gives 9. There is no upper bound
            // check, so callers compare the result with _items.Count.
            return row * _numColumns + col;
        }

        private (int row, int col) CellFromIndex(int index)
        {
            if (index < 0)
            {
                return (-1, -1);
            }

            int row = index / _numColumns;
            int col = index % _numColumns;
            return (row, col);
        }

        /// <summary>
        /// May return an index at or beyond Count when a blank filler cell is current.
        /// </summary>
        private int GetSelectedIndex()
        {
            if (_grid.CurrentCell == null)
            {
                return -1;
            }
            return IndexFromCell(_grid.CurrentCell.RowIndex, _grid.CurrentCell.ColumnIndex);
        }

        /// <summary>
        /// Does nothing for an index whose cell is not in the grid, including -1.
        /// </summary>
        private void SelectIndex(int index)
        {
            var (r, c) = CellFromIndex(index);
            if (r >= 0 && r < _grid.Rows.Count && c >= 0 && c < _grid.Columns.Count)
            {
                _grid.CurrentCell = _grid[c, r];
            }
        }

        /// <summary>
        /// Owner-draws every data cell. Each one gets a background and a border, and only cells
        /// backed by an item also get a swatch and a label, so filler cells stay blank. Setting
        /// Handled suppresses the grid's own text painting.
        /// </summary>
        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            e.Handled = true;

            using (var backBrush = new SolidBrush(e.State.HasFlag(DataGridViewElementStates.Selected) ? _grid.DefaultCellStyle.SelectionBackColor : _grid.DefaultCellStyle.BackColor))
            using (var borderPen = new Pen(_grid.GridColor))
            {
                e.Graphics.FillRectangle(backBrush, e.CellBounds);
                e.Graphics.DrawRectangle(borderPen, e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1);
            }

            int idx = IndexFromCell(e.RowIndex, e.ColumnIndex);
            if (idx < 0 || idx >= _items.Count)
            {
                return;
            }

            var item = _items[idx];
            var rect = e.CellBounds;

            // The bottom 18 pixels hold the name label unless names are hidden, and the swatch
            // fills the rest inside a 6-pixel margin. In a 100x100 cell the swatch is 88 wide and
            // 70 high, and the label is 92 wide and 14 high, starting 18 pixels above the bottom.
            int labelReserve = 18;
            if (_hideNames)
            {
                labelReserve = 0;
            }

            var swatchRect = new Rectangle(rect.X + 6, rect.Y + 6, rect.Width - 12, rect.Height - labelReserve - 12);
            var labelRect = new Rectangle(rect.X + 4, rect.Bottom - labelReserve, rect.Width - 8, labelReserve - 4);

            using (var b = new SolidBrush(item.Color))
            {
                e.Graphics.FillRectangle(b, swatchRect);
            }

            // A semi-transparent black outline keeps the swatch edge visible when its color is
            // close to the cell background.
            using (var p = new Pen(Color.FromArgb(120, 0, 0, 0)))
            {
                e.Graphics.DrawRectangle(p, swatchRect);
            }

            if (_hideNames)
            {
                return;
            }

            var flags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            Color textColor = e.State.HasFlag(DataGridViewElementStates.Selected) ? _grid.DefaultCellStyle.SelectionForeColor : _grid.DefaultCellStyle.ForeColor;
            TextRenderer.DrawText(e.Graphics, item.Name ?? string.Empty, _grid.Font, labelRect, textColor, flags);
        }

        /// <summary>
        /// Records the press position as a drag source and selects it. The drag itself starts in
        /// MouseMove as soon as the mouse moves with the left button still held.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseEventArgs e)
        {
            if (!_dragEnabled || e.Button != MouseButtons.Left)
            {
                return;
            }

            // IndexFromPoint returns Count for empty space, which fails the check below, so a
            // press outside the items resets the source to -1.
            int idx = IndexFromPoint(e.Location);

            if (idx >= 0 && idx < _items.Count)
            {
                _dragSourceIndex = idx;
                SelectIndex(idx);
                return;
            }

            _dragSourceIndex = -1;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragEnabled || e.Button != MouseButtons.Left)
            {
                return;
            }

            if (_dragSourceIndex >= 0 && _dragSourceIndex < _items.Count)
            {
                DataObject data = new DataObject();
                data.SetData(DataFormatIndex, _dragSourceIndex);
                _grid.DoDragDrop(data, DragDropEffects.Move);
            }
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            if (!_dragEnabled || !e.Data.GetDataPresent(DataFormatIndex))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Move;
        }

        private void Grid_DragDrop(object sender, DragEventArgs e)
        {
            if (!_dragEnabled || !e.Data.GetDataPresent(DataFormatIndex))
            {
                return;
            }

            // DragEventArgs gives screen coordinates, so they are converted to grid client
            // coordinates before the hit test.
            int source = (int)e.Data.GetData(DataFormatIndex);
            Point clientPoint = _grid.PointToClient(new Point(e.X, e.Y));
            int target = CoerceDropIndex(IndexFromPoint(clientPoint));

            if (source == -1 || target == -1 || source == target)
            {
                return;
            }

            MoveItem(source, target);
        }

        /// <summary>
        /// Maps a point to an insertion index from 0 to Count. Cells past the last item and empty
        /// space below the rows map to Count, which means append at the end.
        /// </summary>
        private int IndexFromPoint(Point clientPoint)
        {
            var hit = _grid.HitTest(clientPoint.X, clientPoint.Y);
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                int idx = IndexFromCell(hit.RowIndex, hit.ColumnIndex);
                if (idx >= _items.Count)
                {
                    return _items.Count;
                }
                return idx;
            }

            if (hit.Type == DataGridViewHitTestType.None || hit.RowIndex >= _grid.Rows.Count)
            {
                return _items.Count;
            }

            // For any other hit, such as a header or scrollbar region, the row is clamped into
            // range and the column whose middle is nearest horizontally is used.
            int row = Math.Max(0, Math.Min(hit.RowIndex, _grid.Rows.Count - 1));
            int col = ClosestColumn(clientPoint, row);
            int guess = IndexFromCell(row, col);
            return Math.Max(0, Math.Min(guess, _items.Count));
        }

        private int ClosestColumn(Point clientPoint, int row)
        {
            int best = 0;
            int bestDist = int.MaxValue;
            for (int c = 0; c < _grid.ColumnCount; c++)
            {
                var rect = _grid.GetCellDisplayRectangle(c, row, true);
                int mid = rect.Left + rect.Width / 2;
                int dist = Math.Abs(clientPoint.X - mid);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = c;
                }
            }
            return best;
        }

        /// <summary>
        /// Clamps into 0..Count. IndexFromPoint already stays in that range, so this only guards
        /// the bounds MoveItem relies on.
        /// </summary>
        private int CoerceDropIndex(int idx)
        {
            if (idx < 0)
            {
                return 0;
            }
            if (idx > _items.Count)
            {
                return _items.Count;
            }
            return idx;
        }

        /// <summary>
        /// The target index counts positions before removal. Once the source is removed, later
        /// items shift left by one, so a target past the source is decremented. Example: A B C D E,
        /// dragging B (1) onto D (3): after removal A C D E, the target becomes 2, giving A C B D
        /// E. Dropping at the end (target 5) becomes 4, which appends the item.
        /// </summary>
        private void MoveItem(int sourceIdx, int targetIdx)
        {
            var item = _items[sourceIdx];
            _items.RemoveAt(sourceIdx);

            if (targetIdx > sourceIdx)
            {
                targetIdx--;
            }
            targetIdx = Math.Max(0, Math.Min(targetIdx, _items.Count));

            _items.Insert(targetIdx, item);
            // Rebuilding the rows clears the current cell, so the moved item is selected again
            // afterwards.
            EnsureRowsForCount(_items.Count);
            _grid.Invalidate();
            SelectIndex(targetIdx);
        }

        /// <summary>
        /// Releases the components container when disposing. The grid is a child control and is
        /// left to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
