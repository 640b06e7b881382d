/*
 * Builds a right-docked search strip of a filter text box, a find-by-image button and a split
 * button whose drop-down holds search mode, search field and find-similar items, and draws a
 * rounded border around the visible items. The constructor runs the designer setup, then
 * localization, and only outside design mode turns on custom painting, registers tooltips and tags
 * the command items. Localization runs again on every locale change and overwrites the designer's
 * English strings. OnPaint draws after the base renderer, so the border and corner fill lie on top
 * of the items.
 */
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    public sealed partial class SearchToolStrip : ToolStripEx
    {

        public SearchToolStrip()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to the controls created there.
            ApplyLocalization();

            // In the designer this skips the paint styles, tooltip registration, command tags and
            // the locale subscription.
            if (DesignMode)
                return;

            // User painting with double buffering lets the OnPaint override draw the border over
            // the items without flicker.
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);

            SetupToolTips();

            // Tag ToolStripItemWithCommand
            findSimilarByColorMenuItem.Tag = CommandNames.FindSimilarByColor;
            findSimilarObjectsMenuItem.Tag = CommandNames.FindSimilarObjects;
            findSimilarByImageMenuItem.Tag = CommandNames.FindSimilarByImage;
            // Each locale change reruns ApplyLocalization; the handler is an anonymous lambda, so
            // this code keeps no reference with which to detach it.
            Manager.Localization.Properties.Resources.LocaleChanged += (s, e) => ApplyLocalization();
        }

        /// <summary>
        /// Copies current-locale resource strings onto every item. The AND and OR items share one
        /// example tooltip, Regex and AI Language get text only, and the image button's tip goes
        /// through toolTip1 rather than ToolTipText.
        /// </summary>
        private void ApplyLocalization()
        {
            TextBoxSearch.Placeholder = Manager.Localization.Properties.Resources.Common_Search;
            SearchButton.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_StartSearchTooltip;
            toolTip1.SetToolTip(FindByImageButton, Manager.Localization.Properties.Resources.SearchToolStrip_FindByImageDropTooltip);

            MenuItemSearch_AiSearch.Text = Manager.Localization.Properties.Resources.SearchToolStrip_AiSearch;
            MenuItemSearch_AiSearch.ToolTipText = Manager.Localization.Properties.Resources.AiSearch_Tooltip;
            MenuItemSearch_AiLanguage.Text = Manager.Localization.Properties.Resources.AiSearch_Language;
            MenuItemSearch_And.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_And;
            MenuItemSearch_And.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AndOrExampleTooltip;
            MenuItemSearch_Or.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_Or;
            MenuItemSearch_Or.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AndOrExampleTooltip;
            MenuItemSearch_SimpleRegex.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_Advanced;
            MenuItemSearch_SimpleRegex.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_AdvancedSearchTooltip;
            MenuItemSearch_Regex.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_Regex;

            findSimilarByColorMenuItem.Text = Manager.Localization.Properties.Resources.SearchToolStrip_FindBySimilarColor;
            findSimilarObjectsMenuItem.Text = Manager.Localization.Properties.Resources.SearchToolStrip_FindSimilarObjects;
            findSimilarByImageMenuItem.Text = Manager.Localization.Properties.Resources.SearchToolStrip_FindByImage;
            MenuItemSearchRecent.Text = Manager.Localization.Properties.Resources.SearchToolStrip_RecentSearches;

            MenuItemSearch_FileName.Text = Manager.Localization.Properties.Resources.Common_Name;
            MenuItemSearch_FileName.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_SearchByNameTooltip;
            MenuItemSearch_Directory.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_FullPath;
            MenuItemSearch_Directory.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_SearchByFullPathTooltip;
            MenuItemSearch_Comments.Text = Manager.Localization.Properties.Resources.Forms_ColumnDescription;
            MenuItemSearch_Comments.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_SearchByDescriptionTooltip;
            MenuItemSearch_Category.Text = Manager.Localization.Properties.Resources.TreeViewMethods_CategoriesSplitterTitle;
            MenuItemSearch_Category.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_SearchInCategoriesTooltip;
            MenuItemSearch_WholeDatabase.Text = Manager.Localization.Properties.Resources.SearchToolStrip_Everywhere;
            MenuItemSearch_WholeDatabase.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_SearchEverywhereTooltip;
            InteractiveSearch.Text = Manager.Localization.Properties.Resources.SearchToolStrip_InteractiveSearch;
            InteractiveSearch.ToolTipText = Manager.Localization.Properties.Resources.SearchToolStrip_InteractiveSearchTooltip;
        }

        /// <summary>
        /// Registers the split button and each drop-down item present at construction, separators
        /// included, with toolTip1; items added later are not registered by this method.
        /// </summary>
        private void SetupToolTips()
        {

            toolTip1.SetToolTip(SearchButton);

            foreach (ToolStripItem toolStripItem in SearchButton.DropDownItems)
            {
                toolTip1.SetToolTip(toolStripItem);
            }
        }

        #region base method overrides

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            /* Draw border around search tools */

            Rectangle rect = Rectangle.Empty;
            // Unions the bounds of the visible items into one rectangle, e.g. items spanning x
            // 4–204, 209–233 and 234–274 give one rect from 4 to 274.
            foreach (ToolStripItem item in Items)
            {
                if (item.Visible)
                {
                    if (rect == Rectangle.Empty) rect = item.Bounds;
                    else rect = Rectangle.Union(rect, item.Bounds); // expand rectangle bounds
                }
            }

            // no border drawing needed
            if (rect == Rectangle.Empty) return;

            // draw round border if rect is large enough
            if (rect.Width > 8 && rect.Height > 8)
            {
                // The half-pixel inset puts a 1-pixel pen on pixel centres, and shrinking by 1.5
                // keeps the right and bottom strokes inside rect; e.g. rect (4,0,270,26) becomes
                // (4.5,0.5,268.5,24.5).
                var drawingRectangle = new RectangleF(rect.X + 0.5f, rect.Y + 0.5f, rect.Width - 1.5f, rect.Height - 1.5f);
                using (GraphicsPath path = new GraphicsPath())
                {
                    // Four 6×6 arcs (radius 3) trace the corners clockwise from top-left, and
                    // CloseFigure joins them with straight edges.
                    path.AddArc(drawingRectangle.X, drawingRectangle.Y, 6, 6, 180, 90);
                    path.AddArc(drawingRectangle.Right - 6, drawingRectangle.Y, 6, 6, 270, 90);
                    path.AddArc(drawingRectangle.Right - 6, drawingRectangle.Bottom - 6, 6, 6, 0, 90);
                    path.AddArc(drawingRectangle.X, drawingRectangle.Bottom - 6, 6, 6, 90, 90);
                    path.CloseFigure();

                    // fill in the inside
                    using (Region region = new Region(rect))
                    using (SolidBrush brush = new SolidBrush(BackColor))
                    {
                        // Rect minus the rounded path leaves only the four corner slivers, which
                        // are painted in BackColor to hide square item corners outside the
                        // outline.
                        region.Exclude(path);
                        e.Graphics.FillRegion(brush, region);
                    }

                    // draw border
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    // The border colour is derived from BackColor, so it follows the current
                    // theme.
                    using (Pen pen = new Pen(Prinotix.Forms.VisualStyles.ColorTheme.GetBorderColor(BackColor)))
                    {
                        e.Graphics.DrawPath(pen, path);
                    }
                }
            }
            // its just too small for round stuff here, just draw the rectangle
            else
            {
                // draw border
                using (Pen pen = new Pen(Prinotix.Forms.VisualStyles.ColorTheme.GetBorderColor(BackColor)))
                {
                    // Subtracting 1 is needed because DrawRectangle with a 1-pixel pen covers
                    // Width+1 by Height+1 pixels.
                    e.Graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                }
            }
        }
        #endregion
    }
}
