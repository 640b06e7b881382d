/*
 * Applies a theme to the status control when the colour theme changes, then adds custom drawing on
 * top of the standard layout. The theme handler recolours labels, filter lines, the status strip
 * and the section panels, and then calls UpdateDarkStyleDecorations. That method attaches paint
 * handlers only once, but it can safely run again, because it recomputes column margins from
 * cached originals. The handlers draw column dividers in the grid and a rounded border around the
 * description panel, and the filter menu handler saves its option and re-applies any active
 * filter.
 */
namespace Prinotix.Manager.ToolStripStatus
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Prinotix.Forms;
    using Prinotix.Forms.VisualStyles;
    using Prinotix.Manager.Localization;
    using Prinotix.Forms.Extensions;

    public partial class StatusData : UserControl
    {
        #region "VisualStyles"

        void ColorTheme_ThemeChanged(object sender, EventArgs e)
        {
            // The handler removes itself first, so each subscription restyles the control only
            // once.
            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;

            // The control gets the theme fore colour shifted by -70, while the labels below get
            // the unshifted theme colour.
            ColorTheme.SetForeColor(this, Prinotix.Drawing.Colors.GetOffsetColor(ColorTheme.ForeColor, -70));

            labelFileProps.ForeColor = labelAssetProp.ForeColor =
                categoriesSectionPanel.TitleLabel.ForeColor = materialsSectionPanel.TitleLabel.ForeColor =
                ColorTheme.ForeColor;

            Color arrowBackColor = ThemeColors.DarkColor;
            FilterLine2.BackColor = FilterLine.BackColor = arrowBackColor;
            FilterLine2.Height = FilterLine.Height = 3;

            this.Padding = new Padding(0, 0, 0, 0);

            LabelProgress.BackColor = ThemeColors.InspectorPanelColor;

            StatusStripExplorer.BackColor = ThemeColors.InspectorPanelColor;

            // Items are recoloured one by one so that they match the strip's background.
            foreach (ToolStripItem item in StatusStripExplorer.Items)
            {
                item.BackColor = ThemeColors.InspectorPanelColor;
            }

            UpdateDarkStyleDecorations();

            categoriesSectionPanel.UpdateTheme(this.BackColor);
            materialsSectionPanel.UpdateTheme(this.BackColor);
            colorLabelsSectionPanel.UpdateTheme(this.BackColor);
            colorsSectionPanel.UpdateTheme(this.BackColor);
        }
        #endregion

        #region "Styling"

        /// <summary>
        /// Draws vertical dividers for the inner columns of the grid, a rounded
        /// border around the description panel, and adds a small left offset
        /// to the controls in the inner columns.
        /// </summary>
        private void UpdateDarkStyleDecorations()
        {
            // The flag stops repeat calls from adding duplicate handlers, which would make each
            // divider and border draw several times.
            if (!_decorationsHooked)
            {
                _decorationsHooked = true;
                LayoutPanelParent.CellPaint += LayoutPanelParent_CellPaint;
                panelDescriptionTextBox.Paint += PanelDescriptionTextBox_Paint;
                // The border path is built from the panel's current size, so a resize must trigger
                // a repaint.
                panelDescriptionTextBox.Resize += (s, e) => panelDescriptionTextBox.Invalidate();
            }

            panelDescriptionTextBox.BorderStyle = BorderStyle.None;
            panelDescriptionTextBox.Padding = new Padding(8, 3, 3, 3);

            // Shift controls in the inner columns away from the divider.
            foreach (Control c in LayoutPanelParent.Controls)
            {
                int col = LayoutPanelParent.GetColumn(c);
                // Only inner columns are shifted; the first and last columns get no divider, so
                // they keep their margins.
                if (col >= 1 && col < LayoutPanelParent.ColumnCount - 1)
                {
                    // Each control's original margin is cached on first sight, so repeat calls
                    // don't stack offsets: a left margin of 3 becomes 11 every time, never 19 or
                    // 27.
                    if (!_columnMargins.TryGetValue(c, out Padding m)) { m = c.Margin; _columnMargins[c] = m; }
                    c.Margin = new Padding(m.Left + 8, m.Top, m.Right, m.Bottom);
                }
            }

            LayoutPanelParent.Invalidate();
            panelDescriptionTextBox.Invalidate();
        }

        private void LayoutPanelParent_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
        {
            // This matches the column rule in UpdateDarkStyleDecorations; with four columns, only
            // columns 1 and 2 get a divider.
            if (e.Column == 0 || e.Column == LayoutPanelParent.ColumnCount - 1)
                return;

            Rectangle r = e.CellBounds;
            using (Pen pen = new Pen(ThemeColors.SplitterColor))
            {
                // The divider runs down the cell's left edge, inset 6 px at the top and bottom so
                // it doesn't touch the row borders.
                e.Graphics.DrawLine(pen, r.Left, r.Top + 6, r.Left, r.Bottom - 6);
            }
        }

        private void PanelDescriptionTextBox_Paint(object sender, PaintEventArgs e)
        {
            Control c = (Control)sender;
            // The half-pixel offset keeps 1 px lines crisp, and subtracting 2 keeps the right and
            // bottom strokes inside the client area.
            RectangleF box = new RectangleF(0.5f, 0.5f, c.Width - 2, c.Height - 2);
            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                // The four 8×8 arcs give rounded corners with a 4 px radius, traced clockwise from
                // top-left through top-right, bottom-right and bottom-left.
                path.AddArc(box.X, box.Y, 8, 8, 180, 90);
                path.AddArc(box.Right - 8, box.Y, 8, 8, 270, 90);
                path.AddArc(box.Right - 8, box.Bottom - 8, 8, 8, 0, 90);
                path.AddArc(box.X, box.Bottom - 8, 8, 8, 90, 90);
                path.CloseFigure();

                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen pen = new Pen(ThemeColors.GroupBorderColor))
                {
                    e.Graphics.DrawPath(pen, path);
                }
            }
        }

        private void StatusData_VisibleChanged(object sender, EventArgs e)
        {
            // The repaint is delayed by the same interval as the filter text debounce.
            this.ResumeDrawing(false);
            this.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
        }

        private void menuFilterOptions_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == menuItemFilterFullPath)
            {
                // The menu item's check state is flipped here by hand, and the new value is then
                // saved to the explorer configuration.
                menuItemFilterFullPath.Checked = !menuItemFilterFullPath.Checked;
                GetConfig().Explorer.FilterCategoriesByFullPath = menuItemFilterFullPath.Checked;

                // The filter is only re-run when there is filter text, since an empty filter
                // doesn't depend on the full-path option.
                if (!string.IsNullOrEmpty(categoriesSectionPanel.FilterText))
                {
                    TextBoxFilterObjCats_TextChanged(null, EventArgs.Empty);
                }
            }
        }
        #endregion
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose, not when called
            // from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
