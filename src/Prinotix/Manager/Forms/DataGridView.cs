/*
 * Grid subclass with fixed defaults: no user row adding, resizing or reordering, full-row
 * selection, hidden headers and vertical scrolling. Row height comes from DefaultRowHeight, which
 * new rows receive on RowsAdded. When a removal leaves fewer rows than the inherited RowsMinimum,
 * the grid is padded back up and every row's height reset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Manager.Controls;
using Prinotix.Forms.ScrollControls;

namespace Prinotix.Manager.Forms
{
    public class DataGridView:ScrollDataGridView
    {
        private bool isInit = false;

        private DataGridViewRow _beginingRow;

        private int _beginingRowIndex;

        private bool _allowSort = false;

        /// <summary>
        /// Default height in pixels for rows and the column header.
        /// </summary>
        private const int ROW_HEIGHT = 19;

        public DataGridView()
        {
            if (DesignMode)
            {
                return;
            }
            AllowUserToAddRows = false;
            AllowUserToResizeColumns = false;
            AllowUserToResizeRows = false;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            BackgroundColor = SystemColors.Window;
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            ColumnHeadersHeight = ROW_HEIGHT;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            ColumnHeadersVisible = false;
            AllowUserToOrderColumns = false;
            EditMode = DataGridViewEditMode.EditOnF2;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            ScrollBars = ScrollBars.Vertical;
            DefaultRowHeight = ROW_HEIGHT;
            RowsAdded += gridView_RowsAdded;
            RowsRemoved += gridView_RowsRemoved;
        }

        public int DefaultRowHeight 
        {
            // Falls back to 19 while no row template exists.
            get => RowTemplate?.Height ?? ROW_HEIGHT;
            set
            {
                if (RowTemplate == null)
                {
                    RowTemplate = new DataGridViewRow { Height = value };
                }
                else
                {
                    RowTemplate.Height = value;
                }
            }
        }

        private void gridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Reads the cell in column 1, so the grid must have at least two columns when rows are
            // added; only the row at e.RowIndex is adjusted.
            this[1, e.RowIndex].OwningRow.Height = DefaultRowHeight;
        }

        private void gridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            if (RowCount < RowsMinimum)
            {
                // Raising RowCount appends empty rows, and the loop then gives every row, old and
                // new, the default height.
                RowCount = RowsMinimum;
                foreach (DataGridViewRow row in Rows)
                {
                    row.Height = DefaultRowHeight;
                }
            }
        }
    }
}
