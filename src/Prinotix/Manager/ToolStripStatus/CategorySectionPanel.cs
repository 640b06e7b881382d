/*
 * A WinForms user control for a category section: a top bar with a title, a filter-state dot and a
 * filter text box, and below it a scrollable column holding a Selection row, a Selection checkbox
 * list, a Filters row, and Current and General checkbox lists. Callers call Configure first; the
 * Update methods then choose how each row is shown (a text label, a colored-swatch overlay or a
 * list). Each Update method ends with RecalculateHeight, so the scroll content height matches the
 * rows left visible. Clicks on row labels and overlays, list check changes and filter typing are
 * re-raised as this control's own events.
 */
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Label = Prinotix.Forms.Label;

namespace Prinotix.Manager.ToolStripStatus
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Selected category lists are kept as copies in the Tag of labelSelection and labelFilters;
    /// swatch items live in the two public tuple lists.
    /// </summary>
    public class CategorySectionPanel : UserControl
    {
        /// <summary>
        /// Set only by Configure and false by default, so until Configure enables it every
        /// Selection update hides the Selection row.
        /// </summary>
        private bool _showSelectionRow;
        private bool _showFiltersRow;
        /// <summary>
        /// Optional; every tooltip call uses a null-conditional, so with no tooltip the truncation
        /// checks still run but nothing is shown.
        /// </summary>
        private ToolTipAdvanced _toolTip;
        /// <summary>
        /// Pixels taken off the outer panel's client width when sizing the scroll content; see
        /// UpdateScrollContentWidth.
        /// </summary>
        private int _scrollMargin;
        /// <summary>
        /// Starts true and is updated by the Selection row methods; UpdateTheme reads it to choose
        /// the default or the highlight color for labelSelection.
        /// </summary>
        private bool _selectionEmpty = true;

        /// <summary>List of categories to show as colored swatches in the Filters row ([item name, color]).</summary>
        public List<(string Name, Color Color)> FiltersRowColorItems { get; } = [];

        /// <summary>List of categories to show as colored swatches in the Selection row ([item name, color]).</summary>
        public List<(string Name, Color Color)> SelectionRowColorItems { get; } = [];

        public CategorySectionPanel()
        {
            // Localization runs right after the designer setup, so the designer's English texts
            // are replaced before the control is shown.
            InitializeComponent();
            ApplyLocalization();
            // In the designer, the constructor returns here, so the swatch overlays and event
            // forwarding are created only at run time.
            if (CustomControls.IsInDesignMode())
            {
                return;
            }
            // The top bar is at least 17 pixels tall (its designer height) or the title's
            // preferred height plus 4; for example, a preferred height of 15 gives 19.
            this.panelTop.Height = Math.Max(17, this.labelApply.PreferredHeight + 4);
            // Keeps the designer's left, top and right padding but sets the bottom padding from 2
            // to 0.
            this.panelTop.Padding = new Padding(this.panelTop.Padding.Left, this.panelTop.Padding.Top, this.panelTop.Padding.Right, 0);

            // The name, value and dropdown labels of a row all raise the same row event, so a
            // click anywhere on the row is handled the same way; the sender tells which label was
            // hit.
            this.labelSelectionName.MouseClick += (s, e) => SelectionRowClicked?.Invoke(s, e);
            this.labelSelection.MouseClick += (s, e) => SelectionRowClicked?.Invoke(s, e);
            this.labelSelectionDropdown.MouseClick += (s, e) => SelectionRowClicked?.Invoke(s, e);
            this.labelFiltersName.MouseClick += (s, e) => FiltersRowClicked?.Invoke(s, e);
            this.labelFilters.MouseClick += (s, e) => FiltersRowClicked?.Invoke(s, e);
            this.labelFiltersDropdown.MouseClick += (s, e) => FiltersRowClicked?.Invoke(s, e);
            // The three lists share one CheckedChanged event; the sender is the list whose item
            // changed.
            this.panelCurrentList.CheckedChanged += (s, item) => CheckedChanged?.Invoke(s, item);
            this.panelSelectionList.CheckedChanged += (s, item) => CheckedChanged?.Invoke(s, item);
            this.panelGeneralList.CheckedChanged += (s, item) => CheckedChanged?.Invoke(s, item);

            // Overlay panel for interactive color swatches in the Filters row.
            _colorSwatchesPanel = new Panel { Visible = false, Cursor = Cursors.Hand, BackColor = Color.Transparent, Dock = DockStyle.Fill };
            // Brought to the front above labelFilters so it gets the clicks while visible; it
            // raises the same FiltersRowClicked event as the labels.
            _colorSwatchesPanel.MouseClick += (s, e) => FiltersRowClicked?.Invoke(s, e);
            this.panelFilters.Controls.Add(_colorSwatchesPanel);
            _colorSwatchesPanel.BringToFront();
            // Swatch count depends on row width, so a resize rebuilds the swatches, but only while
            // the row is in swatch mode.
            this.panelFilters.SizeChanged += (s, e) =>
            {
                if (_colorSwatchMode)
                {
                    UpdateSwatchLayout();
                }
            };

            // Overlay panel for interactive color swatches in the Selection row; same behavior as Filters.
            _colorSwatchesSelectionPanel = new Panel { Visible = false, Cursor = Cursors.Hand, BackColor = Color.Transparent, Dock = DockStyle.Fill };
            _colorSwatchesSelectionPanel.MouseClick += (s, e) => SelectionRowClicked?.Invoke(s, e);
            this.panelSelection.Controls.Add(_colorSwatchesSelectionPanel);
            _colorSwatchesSelectionPanel.BringToFront();
            this.panelSelection.SizeChanged += (s, e) =>
            {
                if (_colorSwatchModeSelection)
                {
                    UpdateSwatchLayoutSelection();
                }
            };

            // The sender is the text box rather than this control, and the argument is the new
            // text.
            this.textBoxFilter.TextChanged += (s, e) => FilterTextChanged?.Invoke(this.textBoxFilter, this.textBoxFilter.Text);
            // On a locale change the row captions are reset to resource text, so text set through
            // TitleSelection or FiltersRowLabelText is replaced.
            Resources.LocaleChanged += (_, _) => ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            this.labelFiltersName.Text = Resources.Common_FiltersColon;
            this.labelSelectionName.Text = Resources.CategorySectionPanel_SelectionColon;
            this.textBoxFilter.Placeholder = Resources.StatusData_FilterEllipsis;
            panelGeneralList.HeaderText = Resources.Common_GeneralColon;
            panelCurrentList.HeaderText = Resources.Common_CurrentColon;
            panelCurrentList.EmptyText = Resources.Common_EmptyBracket;
        }

        /// <summary>
        /// Must run before the Update methods, which read the two row flags it stores; the filter
        /// options arrow is shown or hidden together with the text box.
        /// </summary>
        public void Configure(string title, bool showFilterTextBox, bool showSelectionRow, bool showFiltersRow, ToolTipAdvanced toolTip = null)
        {
            this.labelApply.Text = title;
            this._toolTip = toolTip;
            this._showSelectionRow = showSelectionRow;
            this._showFiltersRow = showFiltersRow;
            this.textBoxFilter.Visible = showFilterTextBox;
            this.labelFilterOptions.Visible = showFilterTextBox;
        }

        // === Properties ===

        public string FilterText => this.textBoxFilter.Text;
        public bool IsFilterTextFocused => this.textBoxFilter.Focused;

        /// <summary>Show or hide the modified dot indicator on the filter label row.</summary>
        public bool FilterDotVisible
        {
            get => this.labelFilterDot.Visible;
            set => this.labelFilterDot.Visible = value;
        }

        public VirtualCheckBoxPanel CurrentList => panelCurrentList;
        public VirtualCheckBoxPanel GeneralList => panelGeneralList;
        public VirtualCheckBoxPanel SelectionList => panelSelectionList;
        public Panel ScrollContentPanel => this.panelScrollContent;
        public Label TitleLabel => this.labelApply;

        /// <summary>Initialize or change the "Selection:" title text.</summary>
        public string TitleSelection
        {
            get => this.labelSelectionName.Text;
            // The chained assignment gives the Selection list header the same text as the row
            // caption.
            set => this.panelSelectionList.HeaderText = this.labelSelectionName.Text = value;
        }
        public Label FilterOptionsLabel => this.labelFilterOptions;
        public Label SelectionDropdownAnchor => this.labelSelectionDropdown;
        public Label FiltersDropdownAnchor => this.labelFiltersDropdown;
        /// <summary>
        /// Returns the copy stored by the last category-based Selection update, or a new empty list
        /// when Tag holds nothing of that type.
        /// </summary>
        public List<CategoriesData> SelectionRowItems => this.labelSelection.Tag as List<CategoriesData> ?? [];
        /// <summary>
        /// The swatch-based Filters update does not touch this Tag, so in swatch mode this returns
        /// whatever the last text-mode update left.
        /// </summary>
        public List<AssetFilters.Category> FiltersRowItems => this.labelFilters.Tag as List<AssetFilters.Category> ?? [];

        // === Events ===

        public event EventHandler<MouseEventArgs> SelectionRowClicked;
        public event EventHandler<MouseEventArgs> FiltersRowClicked;
        public event EventHandler<VirtualCheckItem> CheckedChanged;
        public event EventHandler<string> FilterTextChanged;

        // === Methods ===

        /// <summary>Update the Selection row with current category names.</summary>
        public void UpdateSelectionRow(IList<CategoriesData> categories)
        {
            try
            {
                // Each call first returns the Selection area to text mode: the list and the swatch
                // overlay are hidden and the label is shown.
                this.panelSelectionList.Visible = false;
                _colorSwatchModeSelection = false;
                _colorSwatchesSelectionPanel.Visible = false;
                this.labelSelection.Visible = true;
                if (!_showSelectionRow)
                {
                    this.panelSelection.Visible = false;
                    return;
                }

                // A null list hides the row, while an empty list shows it with the empty
                // placeholder.
                if (categories == null)
                {
                    this.panelSelection.Visible = false;
                    return;
                }

                this.panelSelection.Visible = true;
                // A copy is stored, so later changes to the caller's list do not reach
                // SelectionRowItems.
                this.labelSelection.Tag = categories.ToList();
                if (categories.Count == 0) // empty selection
                {
                    this._selectionEmpty = true;
                    this.labelSelectionDropdown.Visible = false;
                    this.labelSelection.Text = Resources.Common_EmptyBracket;
                    this.labelSelection.ForeColor = this.ForeColor;
                    // The tooltip is cleared on both labels so a full-text tooltip from an earlier
                    // selection does not remain.
                    this._toolTip?.SetToolTip(this.labelSelection, string.Empty);
                    this._toolTip?.SetToolTip(this.labelSelectionName, string.Empty);
                    return;
                }

                this._selectionEmpty = false;
                this.labelSelection.ForeColor = ColorTheme.HighlightFore;
                this.labelSelectionDropdown.Visible = true;

                // Compute text and check truncation
                string text = string.Join(", ", categories.Select(CategoriesDataLocalization.GetName));
                // Width left for the text after the caption and dropdown arrow; with the designer
                // sizes, 185 - 57 - 18 = 110. It never goes below 0.
                int availableWidth = Math.Max(0, this.panelSelection.Width - this.labelSelectionName.Width - this.labelSelectionDropdown.Width);
                this.labelSelection.Text = text;
                using Graphics g = this.CreateGraphics();
                // The label uses AutoEllipsis, so when the measured text is wider than the space
                // it is cut; the full text then goes into both labels' tooltips.
                bool isTruncated = TextRenderer.MeasureText(g, text, this.labelSelection.Font).Width > availableWidth;
                if (isTruncated)
                {
                    this._toolTip?.SetToolTip(this.labelSelection, text);
                    this._toolTip?.SetToolTip(this.labelSelectionName, text);
                }
                else
                {
                    this._toolTip?.SetToolTip(this.labelSelection, string.Empty);
                    this._toolTip?.SetToolTip(this.labelSelectionName, string.Empty);
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so the scroll height always
                // follows the row's new visibility.
                RecalculateHeight();
            }
        }

        /// <summary>
        /// True only while the Filters row shows swatches; the resize handler uses it to decide
        /// whether to rebuild them.
        /// </summary>
        private bool _colorSwatchMode;
        private Panel _colorSwatchesPanel;

        /// <summary>Update the Filters row with category color labels. Uses centered text only when empty; otherwise colored swatches.</summary>
        public void UpdateFiltersRow(IList<(string Name, Color Color)> colorLabels, bool active)
        {
            try
            {
                // The dot follows active even when Configure has turned the Filters row off.
                FilterDotVisible = active;
                if (!_showFiltersRow)
                {
                    this.panelFilters.Visible = false;
                    // The swatch list is cleared on every path, so stale items never stay after a
                    // hide.
                    FiltersRowColorItems.Clear();
                    return;
                }

                // The whole row is visible only while active, so the empty branch below fills a
                // row that is already hidden when active is false.
                this.panelFilters.Visible = active;
                FiltersRowColorItems.Clear();
                if (!active || colorLabels == null || colorLabels.Count == 0)
                {
                    _colorSwatchMode = false;
                    _colorSwatchesPanel.Visible = false;
                    this.labelFilters.Visible = true;
                    this.labelFilters.Text = Resources.Common_EmptyBracket;
                    // An empty Tag makes FiltersRowItems return no categories after this reset.
                    this.labelFilters.Tag = new List<AssetFilters.Category>();
                    this.labelFiltersDropdown.Visible = false;
                    return;
                }

                // Items are copied before the layout runs, because UpdateSwatchLayout reads
                // FiltersRowColorItems rather than the argument.
                FiltersRowColorItems.AddRange(colorLabels);
                _colorSwatchMode = true;
                this.labelFilters.Visible = false;
                _colorSwatchesPanel.Visible = true;
                UpdateSwatchLayout();
            }
            finally
            {
                RecalculateHeight();
            }
        }

        // Swatch geometry constants.
        private const int SwatchSize = 10;
        /// <summary>
        /// Used by the Filters layout to enlarge the swatch beyond half the row height.
        /// </summary>
        private const int SwatchGap = 2;
        private const int SwatchStep = SwatchSize + SwatchGap;

        /// <summary>Layout color swatches in the overlay panel: each cell has fixed step so rectangles are not cut off.</summary>
        private void UpdateSwatchLayout()
        {
            // With no items the overlay is emptied and the dropdown arrow keeps its current
            // visibility.
            if (!FiltersRowColorItems.Any())
            {
                _colorSwatchesPanel.Controls.Clear();
                return;
            }

            // Swatch size derives from row height minus padding.
            int rowHeight = panelFilters.Height - panelFilters.Padding.Vertical;
            // With the designer sizes, rowHeight is 20 - 2 = 18, swatchDim is 9 + 2 = 11 and each
            // step (gapH) is 13.
            int swatchDim = (rowHeight / 2) + SwatchGap;
            int gapH = swatchDim + 2;
            // Example: 185 - 0 - 41 - 2 = 142 pixels, less the 18-pixel dropdown gives a swatch
            // area of 124.
            int availableWidth = panelFilters.Width - panelFilters.Padding.Horizontal
                                 - labelFiltersName.Width - 2;
            bool hasColoredItems = FiltersRowColorItems.Count > 0;
            int swatchArea = hasColoredItems ? availableWidth - labelFiltersDropdown.Width : availableWidth;
            // At least 1 plus one extra; with a 124 area and step 13, 124 / 13 = 9, so up to 10
            // swatches are built and later ones are dropped.
            int maxCount = Math.Max(1, swatchArea / gapH) + 1;

            labelFiltersDropdown.Visible = true;

            int x = 0;
            var newControls = new List<Control>();
            for (int i = 0; i < Math.Min(FiltersRowColorItems.Count, maxCount); i++)
            {
                (string Name, Color Color) item = FiltersRowColorItems[i];
                // Each swatch is a disabled, non-auto-checking ColorCheckBox that only displays a
                // color; Tag keeps its (Name, Color) tuple and Dock Left lines them up from the
                // left edge.
                ColorCheckBox cb = new()
                {
                    Color = item.Color, SquareSize = swatchDim,
                    Text = string.Empty, Size = new Size(swatchDim, swatchDim),
                    Location = new Point(x, 0), Checked = false,
                    AutoCheck = false, Enabled = false, Tag = item, Dock = DockStyle.Left
                };
                newControls.Add(cb);
                x += gapH;
            }

            // The new swatches are built first and then swapped in between a suspend and resume of
            // drawing, so the overlay is redrawn once.
            _colorSwatchesPanel.SuspendDrawing();
            _colorSwatchesPanel.Controls.Clear();
            _colorSwatchesPanel.Controls.AddRange(newControls.ToArray());
            _colorSwatchesPanel.ResumeDrawing(true);
        }

        /// <summary>Update the Filters row with text from filter summary.</summary>
        public void UpdateFiltersRow(IList<AssetFilters.Category> activeFilters, bool isActive)
        {
            try
            {
                // This overload always leaves swatch mode, even when the row is turned off, so a
                // later resize does not rebuild swatches.
                _colorSwatchMode = false;
                _colorSwatchesPanel.Visible = false;
                this.labelFilters.Visible = true;
                FilterDotVisible = isActive;
                if (!_showFiltersRow)
                {
                    this.panelFilters.Visible = false;
                    return;
                }

                this.panelFilters.Visible = isActive;
                // Inactive, null or empty input all show the placeholder with no dropdown, no
                // tooltip and an empty Tag.
                if (!isActive || activeFilters == null || activeFilters.Count == 0)
                {
                    this.labelFilters.Tag = new List<AssetFilters.Category>();
                    this.labelFiltersDropdown.Visible = false;

                    this.labelFilters.Text = Resources.Common_EmptyBracket;
                    this._toolTip?.SetToolTip(this.labelFilters, string.Empty);
                    this._toolTip?.SetToolTip(this.labelFiltersName, string.Empty);
                    return;
                }

                // A copy is stored for FiltersRowItems, and the arrow that opens the list is
                // shown.
                this.labelFilters.Tag = activeFilters.ToList();
                this.labelFiltersDropdown.Visible = true;

                // Compute text and check truncation
                string text = string.Join(", ", activeFilters.Select(CategoriesDataLocalization.GetName));
                // Same space calculation as the Selection row: 185 - 41 - 18 = 126 with the
                // designer sizes.
                int availableWidth = Math.Max(0, this.panelFilters.Width - this.labelFiltersName.Width - this.labelFiltersDropdown.Width);
                this.labelFilters.Text = text;
                using Graphics g = this.CreateGraphics();
                // A tooltip with the full text is set only when the measured width is greater than
                // the space left.
                bool isTruncated = TextRenderer.MeasureText(g, text, this.labelFilters.Font).Width > availableWidth;
                if (isTruncated)
                {
                    this._toolTip?.SetToolTip(this.labelFilters, text);
                    this._toolTip?.SetToolTip(this.labelFiltersName, text);
                }
                else
                {
                    this._toolTip?.SetToolTip(this.labelFilters, string.Empty);
                    this._toolTip?.SetToolTip(this.labelFiltersName, string.Empty);
                }
            }
            finally
            {
                RecalculateHeight();
            }
        }

        /// <summary>Update the Filters row with a plain text label.</summary>
        public void UpdateFiltersRow(string label, bool isActive)
        {
            try
            {
                // Switches to text mode before checking the row flag, as the category overload
                // does.
                _colorSwatchMode = false;
                _colorSwatchesPanel.Visible = false;
                this.labelFilters.Visible = true;
                FilterDotVisible = isActive;
                if (!_showFiltersRow)
                {
                    this.panelFilters.Visible = false;
                    return;
                }

                this.panelFilters.Visible = isActive;
                // A plain label has no categories behind it, so Tag is emptied, the dropdown is
                // hidden and tooltips are cleared whatever the text length.
                this.labelFilters.Tag = new List<AssetFilters.Category>();
                this.labelFiltersDropdown.Visible = false;
                // Null is shown as an empty label rather than the placeholder.
                this.labelFilters.Text = label ?? string.Empty;
                this._toolTip?.SetToolTip(this.labelFilters, string.Empty);
                this._toolTip?.SetToolTip(this.labelFiltersName, string.Empty);
            }
            finally
            {
                RecalculateHeight();
            }
        }

        /// <summary>Update the Selection row with category color labels. Uses centered text only when empty; otherwise colored swatches when isActive.</summary>
        public void UpdateSelectionRow(IList<(string Name, Color Color)> colorLabels, bool isActive)
        {
            try
            {
                // Cleared first so a hidden row keeps no swatch items.
                SelectionRowColorItems.Clear();
                this.panelSelectionList.Visible = false;
                // Unlike the category overload, this one also hides the row when isActive is
                // false.
                if (!_showSelectionRow || !isActive || colorLabels == null)
                {
                    this.panelSelection.Visible = false;
                    return;
                }

                this.panelSelection.Visible = true;
                // An empty list shows the placeholder in the default color and resets the Tag, as
                // the category overload does.
                if (colorLabels.Count == 0)
                {
                    this._selectionEmpty = true;
                    _colorSwatchModeSelection = false;
                    _colorSwatchesSelectionPanel.Visible = false;
                    this.labelSelection.Visible = true;
                    this.labelSelection.Text = Resources.Common_EmptyBracket;
                    this.labelSelection.ForeColor = this.ForeColor;
                    this.labelSelection.Tag = new List<CategoriesData>();
                    this.labelSelectionDropdown.Visible = false;
                    return;
                }

                this._selectionEmpty = false;
                SelectionRowColorItems.AddRange(colorLabels);
                _colorSwatchModeSelection = true;
                this.labelSelection.Visible = false;
                _colorSwatchesSelectionPanel.Visible = true;
                // Items are copied before the layout, which reads SelectionRowColorItems.
                UpdateSwatchLayoutSelection();
            }
            finally
            {
                RecalculateHeight();
            }
        }

        /// <summary>
        /// True only while the Selection row shows swatches; the Selection resize handler checks
        /// it.
        /// </summary>
        private bool _colorSwatchModeSelection;
        private Panel _colorSwatchesSelectionPanel;

        /// <summary>Layout color swatches in the Selection overlay: same adaptive-step grid as Filters row.</summary>
        private void UpdateSwatchLayoutSelection()
        {
            if (!SelectionRowColorItems.Any())
            {
                _colorSwatchesSelectionPanel.Controls.Clear();
                return;
            }

            // Swatch size derives from row height minus padding.
            int rowHeight = panelSelection.Height - panelSelection.Padding.Vertical;
            // Smaller than the Filters swatches: with an 18-pixel row, swatchDim is 9, the step is
            // 11 and the drawn square is 9 - 2 = 7.
            int swatchDim = rowHeight / 2;
            int gapH = swatchDim + 2;
            // Example: 185 - 0 - 57 - 4 = 124, less the 18-pixel dropdown gives 106; 106 / 11 = 9
            // swatches at most, with no extra one added as the Filters row does.
            int availableWidth = panelSelection.Width - panelSelection.Padding.Horizontal
                                 - labelSelectionName.Width - 4;
            int swatchArea = availableWidth - labelSelectionDropdown.Width;
            int maxCount = Math.Max(1, swatchArea / gapH);

            labelSelectionDropdown.Visible = true;

            // Unlike the Filters layout, swatches are added one at a time without suspending
            // drawing.
            _colorSwatchesSelectionPanel.Controls.Clear();
            for (int i = 0; i < Math.Min(SelectionRowColorItems.Count, maxCount); i++)
            {
                (string Name, Color Color) item = SelectionRowColorItems[i];
                ColorCheckBox cb = new()
                {
                    Color = item.Color, SquareSize = swatchDim - 2,
                    Text = string.Empty, Size = new Size(swatchDim, swatchDim), Checked = false,
                    AutoCheck = false, Enabled = false, Tag = item, Dock = DockStyle.Left
                };
                _colorSwatchesSelectionPanel.Controls.Add(cb);
            }
        }

        /// <summary>Show or hide the General list based on filter visibility.</summary>
        public void SetGeneralListVisible(bool visible)
        {
            // The scroll height is recalculated at once because a hidden list no longer counts
            // toward it.
            this.panelGeneralList.Visible = visible;
            RecalculateHeight();
        }

        /// <summary>Add items to the Selection list and show it.</summary>
        public void UpdateSelectionList(IEnumerable<VirtualCheckItem> items, bool isActive)
        {
            try
            {
                // Flag off, inactive or null input hides both the list and the Selection row.
                if (!_showSelectionRow || !isActive || items == null)
                {
                    this.panelSelectionList.Visible = false;
                    this.panelSelection.Visible = false;
                    return;
                }

                _colorSwatchModeSelection = false;
                _colorSwatchesSelectionPanel.Visible = false;
                this.labelSelection.Visible = false;
                this.labelSelectionDropdown.Visible = false;
                this.panelSelectionList.Visible = true;
                // The checkbox list takes the place of the one-line Selection row, so the row and
                // all its label and overlay parts are hidden.
                this.panelSelection.Visible = false;
                this.panelSelectionList.SetItems(items.ToList(), 0);
            }
            finally
            {
                RecalculateHeight();
            }
        }

        /// <summary>
        /// Sums the heights of the visible rows in the scroll column; a list counts only if its
        /// height is above zero. Example: Selection row 20, Filters row 20, Current 30 and General
        /// 30 give 100.
        /// </summary>
        public void RecalculateHeight()
        {
            int totalHeight = 0;
            // Control.Visible reads false while this control or a parent is hidden, so a call made
            // then counts nothing and falls back to 30.
            if (this.panelSelection.Visible)
            {
                totalHeight += this.panelSelection.Height;
            }

            if (this.panelSelectionList.Visible && this.panelSelectionList.Height > 0)
            {
                totalHeight += this.panelSelectionList.Height;
            }

            if (this.panelFilters.Visible)
            {
                totalHeight += this.panelFilters.Height;
            }

            if (this.panelCurrentList.Visible && this.panelCurrentList.Height > 0)
            {
                totalHeight += this.panelCurrentList.Height;
            }

            if (this.panelGeneralList.Visible && this.panelGeneralList.Height > 0)
            {
                totalHeight += this.panelGeneralList.Height;
            }

            // Fall back to a default height when no row is visible.
            if (totalHeight == 0)
            {
                totalHeight = 30;
            }

            // Only the height is set here; the width comes from UpdateScrollContentWidth.
            this.panelScrollContent.Height = totalHeight;
        }

        /// <summary>
        /// Control.Update paints regions that are already invalidated right away; it does not
        /// invalidate anything itself. Lists that are hidden or have no handle are skipped.
        /// </summary>
        public void ForceRepaintLists()
        {
            if (this.panelCurrentList.Visible && this.panelCurrentList.IsHandleCreated)
            {
                this.panelCurrentList.Update();
            }
            if (this.panelGeneralList.Visible && this.panelGeneralList.IsHandleCreated)
            {
                this.panelGeneralList.Update();
            }
            if (this.panelSelectionList.Visible && this.panelSelectionList.IsHandleCreated)
            {
                this.panelSelectionList.Update();
            }
        }

        /// <summary>
        /// Collects items from the Current and General lists only; the Selection list is not
        /// included, unlike GetCheckboxes.
        /// </summary>
        public IEnumerable<VirtualCheckItem> GetCheckedItems(CheckState state = CheckState.Checked)
        {
            List<VirtualCheckItem> checkedItems = [];

            // The Current list may include menu-style VirtualCheckItem rows with nested MenuItems;
            // walk menu subitems where the real checked state lives.
            foreach (VirtualCheckItem parent in this.panelCurrentList.GetCheckboxes(CheckState.Indeterminate))
            {
                if (parent.ViewType == CheckItemViewType.Menu && parent.MenuItems != null)
                {
                    foreach (VirtualCheckItem sub in parent.MenuItems)
                    {
                        // Indeterminate matches every item; Checked matches items whose Checked is
                        // true, and Unchecked those whose Checked is false.
                        bool matches = state == CheckState.Indeterminate
                            || sub.Checked == (state == CheckState.Checked);
                        if (matches)
                        {
                            checkedItems.Add(sub);
                        }
                    }

                    continue;
                }

                bool matches2 = state == CheckState.Indeterminate || parent.Checked == (state == CheckState.Checked);
                if (matches2)
                {
                    checkedItems.Add(parent);
                }
            }

            // The General list applies the requested state itself, so its items are not filtered
            // again here.
            checkedItems.AddRange(this.panelGeneralList.GetCheckboxes(state));

            return checkedItems;
        }

        public void UncheckAll()
        {
            // The Selection list is left unchanged.
            this.panelCurrentList.UncheckAll();
            this.panelGeneralList.UncheckAll();
        }

        /// <summary>
        /// Each call subscribes another ClientSizeChanged handler; every handler reads the current
        /// margin, so they all set the same width.
        /// </summary>
        public void SetScrollMargin(int margin)
        {
            this._scrollMargin = margin;
            this.panelScrollOuter.ClientSizeChanged += (s, e) => UpdateScrollContentWidth();
            UpdateScrollContentWidth();
        }

        private void UpdateScrollContentWidth()
        {
            // Example: a client width of 194 with a margin of 9 sets the content width to 185.
            // When the client width is not larger than the margin, the width is left unchanged.
            if (this.panelScrollOuter.ClientSize.Width > this._scrollMargin)
            {
                this.panelScrollContent.Width = this.panelScrollOuter.ClientSize.Width - this._scrollMargin;
            }
        }

        // --- Filter row label name ---

        public string FiltersRowLabelText
        {
            // ApplyLocalization writes the same label on a locale change, so a value set here
            // lasts only until then.
            get => this.labelFiltersName.Text;
            set => this.labelFiltersName.Text = value;
        }

        public void UpdateTheme(Color backColor)
        {
            this.labelFilterDot.ForeColor = ColorTheme.GetLinkColor();
            this.labelSelectionName.ForeColor = ColorTheme.ForeColor;
            // Uses the same color choice as the Selection updates, keyed on whether the last
            // selection was empty.
            this.labelSelection.ForeColor = this._selectionEmpty ? this.ForeColor : ColorTheme.HighlightFore;
            this.labelFiltersName.ForeColor = ColorTheme.ForeColor;
            // Only the text box background takes the passed color; label colors come from
            // ColorTheme.
            this.textBoxFilter.SetTextBackColor(backColor);
        }

        /// <summary>Combine items from panelSelectionList, CurrentList and panelGeneralList.</summary>
        public IEnumerable<VirtualCheckItem> GetCheckboxes(CheckState state)
        {
            List<VirtualCheckItem> items = [];
            if (this.panelSelectionList != null && this.panelSelectionList.Visible)
            {
                items.AddRange(this.panelSelectionList.GetCheckboxes(state));
            }

            if (this.CurrentList != null && this.CurrentList.Visible)
            {
                items.AddRange(this.CurrentList.GetCheckboxes(state));
            }

            if (this.panelGeneralList != null && this.panelGeneralList.Visible)
            {
                items.AddRange(this.panelGeneralList.GetCheckboxes(state));
            }

            return items;
        }

        // === Designer ===

        private System.ComponentModel.IContainer components;
        private Panel panelTop;
        private Label labelFilterDot;
        private Label labelApply;
        private TextBoxEx textBoxFilter;
        private Label labelFilterOptions;
        private Panel panelScrollOuter;
        /// <summary>
        /// Docked left inside panelScrollOuter; RecalculateHeight sets its height and
        /// UpdateScrollContentWidth sets its width.
        /// </summary>
        private Panel panelScrollContent;
        /// <summary>
        /// A one-line row: caption on the left, arrow on the right and the value label filling the
        /// rest; panelFilters has the same layout.
        /// </summary>
        private Panel panelSelection;
        private Label labelSelectionName;
        private Label labelSelection;
        private Label labelSelectionDropdown;
        private Panel panelFilters;
        private Label labelFiltersName;
        private Label labelFilters;
        private Label labelFiltersDropdown;
        /// <summary>
        /// The three checkbox lists share the same look; only the Current list shows "[empty]" text
        /// when it has no items.
        /// </summary>
        private VirtualCheckBoxPanel panelCurrentList;
        private VirtualCheckBoxPanel panelSelectionList;
        private VirtualCheckBoxPanel panelGeneralList;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls docked to the same edge are laid out last-added first, so the scroll column
        /// runs top to bottom as Selection row, Selection list, Filters row, Current list, General
        /// list.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTop = new Panel();
            this.textBoxFilter = new TextBoxEx();
            this.labelApply = new Label();
            this.labelFilterDot = new Label();
            this.labelFilterOptions = new Label();
            this.panelScrollOuter = new Panel();
            this.panelScrollContent = new Panel();
            this.panelFilters = new Panel();
            this.labelFilters = new Label();
            this.labelFiltersDropdown = new Label();
            this.labelFiltersName = new Label();
            this.panelSelection = new Panel();
            this.labelSelection = new Label();
            this.labelSelectionDropdown = new Label();
            this.labelSelectionName = new Label();
            this.panelGeneralList = new VirtualCheckBoxPanel();
            this.panelCurrentList = new VirtualCheckBoxPanel();
            this.panelSelectionList = new VirtualCheckBoxPanel();
            this.panelTop.SuspendLayout();
            this.panelScrollOuter.SuspendLayout();
            this.panelScrollContent.SuspendLayout();
            this.panelFilters.SuspendLayout();
            this.panelSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.textBoxFilter);
            this.panelTop.Controls.Add(this.labelApply);
            this.panelTop.Controls.Add(this.labelFilterDot);
            this.panelTop.Controls.Add(this.labelFilterOptions);
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Location = new Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Padding = new Padding(0, 0, 4, 2);
            this.panelTop.Size = new Size(194, 17);
            this.panelTop.TabIndex = 0;
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.BorderStyle = BorderStyle.None;
            this.textBoxFilter.Dock = DockStyle.Fill;
            this.textBoxFilter.Location = new Point(98, 0);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Placeholder = "Filter...";
            this.textBoxFilter.Size = new Size(74, 13);
            this.textBoxFilter.TabIndex = 0;
            // 
            // labelApply
            // 
            this.labelApply.AutoSize = true;
            this.labelApply.Cursor = Cursors.Hand;
            this.labelApply.Dock = DockStyle.Left;
            this.labelApply.Font = new Font("Segoe UI", 8.25F);
            this.labelApply.Location = new Point(14, 0);
            this.labelApply.Margin = new Padding(0);
            this.labelApply.Name = "labelApply";
            this.labelApply.Padding = new Padding(0, 0, 0, 4);
            this.labelApply.Size = new Size(84, 15);
            this.labelApply.TabIndex = 7;
            this.labelApply.Text = "CATEGORIES ⏷";
            // 
            // labelFilterDot
            // 
            this.labelFilterDot.Dock = DockStyle.Left;
            this.labelFilterDot.Font = new Font("Segoe UI", 8F);
            this.labelFilterDot.Location = new Point(0, 0);
            this.labelFilterDot.Name = "labelFilterDot";
            this.labelFilterDot.Padding = new Padding(0, 0, 0, 4);
            this.labelFilterDot.Size = new Size(14, 15);
            this.labelFilterDot.TabIndex = 9;
            this.labelFilterDot.Text = "■";
            this.labelFilterDot.TextAlign = ContentAlignment.MiddleCenter;
            this.labelFilterDot.Visible = false;
            // 
            // labelFilterOptions
            // 
            this.labelFilterOptions.AutoSize = true;
            this.labelFilterOptions.Cursor = Cursors.Hand;
            this.labelFilterOptions.Dock = DockStyle.Right;
            this.labelFilterOptions.Font = new Font("Segoe UI", 8.25F);
            this.labelFilterOptions.Location = new Point(172, 0);
            this.labelFilterOptions.Margin = new Padding(0);
            this.labelFilterOptions.Name = "labelFilterOptions";
            this.labelFilterOptions.Padding = new Padding(0, 0, 0, 4);
            this.labelFilterOptions.Size = new Size(18, 15);
            this.labelFilterOptions.TabIndex = 8;
            this.labelFilterOptions.Text = "⏷";
            // 
            // panelScrollOuter
            // 
            this.panelScrollOuter.Controls.Add(this.panelScrollContent);
            this.panelScrollOuter.Dock = DockStyle.Fill;
            this.panelScrollOuter.Location = new Point(0, 17);
            this.panelScrollOuter.Name = "panelScrollOuter";
            this.panelScrollOuter.Size = new Size(194, 133);
            this.panelScrollOuter.TabIndex = 1;
            // 
            // panelScrollContent
            // 
            this.panelScrollContent.Controls.Add(this.panelGeneralList);
            this.panelScrollContent.Controls.Add(this.panelCurrentList);
            this.panelScrollContent.Controls.Add(this.panelFilters);
            this.panelScrollContent.Controls.Add(this.panelSelectionList);
            this.panelScrollContent.Controls.Add(this.panelSelection);
            this.panelScrollContent.Dock = DockStyle.Left;
            this.panelScrollContent.Location = new Point(0, 0);
            this.panelScrollContent.Name = "panelScrollContent";
            this.panelScrollContent.Size = new Size(185, 133);
            this.panelScrollContent.TabIndex = 6;
            // 
            // panelFilters
            // 
            this.panelFilters.Controls.Add(this.labelFilters);
            this.panelFilters.Controls.Add(this.labelFiltersDropdown);
            this.panelFilters.Controls.Add(this.labelFiltersName);
            this.panelFilters.Dock = DockStyle.Top;
            this.panelFilters.Location = new Point(0, 50);
            this.panelFilters.Name = "panelFilters";
            this.panelFilters.Padding = new Padding(0, 0, 0, 2);
            this.panelFilters.Size = new Size(185, 20);
            this.panelFilters.TabIndex = 2;
            this.panelFilters.Visible = false;
            // 
            // labelFilters
            // 
            this.labelFilters.AutoEllipsis = true;
            this.labelFilters.Dock = DockStyle.Fill;
            this.labelFilters.Font = new Font("Segoe UI", 8.25F);
            this.labelFilters.Location = new Point(41, 0);
            this.labelFilters.Margin = new Padding(0);
            this.labelFilters.Name = "labelFilters";
            this.labelFilters.Size = new Size(126, 18);
            this.labelFilters.TabIndex = 12;
            this.labelFilters.Text = "[empty]";
            this.labelFilters.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelFiltersDropdown
            // 
            this.labelFiltersDropdown.AutoSize = true;
            this.labelFiltersDropdown.Cursor = Cursors.Hand;
            this.labelFiltersDropdown.Dock = DockStyle.Right;
            this.labelFiltersDropdown.Font = new Font("Segoe UI", 8.25F);
            this.labelFiltersDropdown.Location = new Point(167, 0);
            this.labelFiltersDropdown.Margin = new Padding(0);
            this.labelFiltersDropdown.Name = "labelFiltersDropdown";
            this.labelFiltersDropdown.Size = new Size(18, 18);
            this.labelFiltersDropdown.TabIndex = 11;
            this.labelFiltersDropdown.Text = "⏷";
            // 
            // labelFiltersName
            // 
            this.labelFiltersName.AutoSize = true;
            this.labelFiltersName.Dock = DockStyle.Left;
            this.labelFiltersName.Font = new Font("Segoe UI", 8.25F);
            this.labelFiltersName.Location = new Point(0, 0);
            this.labelFiltersName.Margin = new Padding(0);
            this.labelFiltersName.Name = "labelFiltersName";
            this.labelFiltersName.Size = new Size(41, 18);
            this.labelFiltersName.TabIndex = 0;
            this.labelFiltersName.Text = "Filters:";
            this.labelFiltersName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panelSelection
            // 
            this.panelSelection.Controls.Add(this.labelSelection);
            this.panelSelection.Controls.Add(this.labelSelectionDropdown);
            this.panelSelection.Controls.Add(this.labelSelectionName);
            this.panelSelection.Dock = DockStyle.Top;
            this.panelSelection.Location = new Point(0, 0);
            this.panelSelection.Name = "panelSelection";
            this.panelSelection.Padding = new Padding(0, 0, 0, 2);
            this.panelSelection.Size = new Size(185, 20);
            this.panelSelection.TabIndex = 3;
            this.panelSelection.Visible = false;
            // 
            // labelSelection
            // 
            this.labelSelection.AutoEllipsis = true;
            this.labelSelection.Dock = DockStyle.Fill;
            this.labelSelection.Font = new Font("Segoe UI", 8.25F);
            this.labelSelection.Location = new Point(57, 0);
            this.labelSelection.Margin = new Padding(0);
            this.labelSelection.Name = "labelSelection";
            this.labelSelection.Size = new Size(110, 18);
            this.labelSelection.TabIndex = 10;
            this.labelSelection.Text = "[empty]";
            this.labelSelection.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelSelectionDropdown
            // 
            this.labelSelectionDropdown.AutoSize = true;
            this.labelSelectionDropdown.Cursor = Cursors.Hand;
            this.labelSelectionDropdown.Dock = DockStyle.Right;
            this.labelSelectionDropdown.Font = new Font("Segoe UI", 8.25F);
            this.labelSelectionDropdown.Location = new Point(167, 0);
            this.labelSelectionDropdown.Margin = new Padding(0);
            this.labelSelectionDropdown.Name = "labelSelectionDropdown";
            this.labelSelectionDropdown.Size = new Size(18, 18);
            this.labelSelectionDropdown.TabIndex = 9;
            this.labelSelectionDropdown.Text = "⏷";
            // 
            // labelSelectionName
            // 
            this.labelSelectionName.AutoSize = true;
            this.labelSelectionName.Dock = DockStyle.Left;
            this.labelSelectionName.Font = new Font("Segoe UI", 8.25F);
            this.labelSelectionName.Location = new Point(0, 0);
            this.labelSelectionName.Margin = new Padding(0);
            this.labelSelectionName.Name = "labelSelectionName";
            this.labelSelectionName.Size = new Size(57, 18);
            this.labelSelectionName.TabIndex = 0;
            this.labelSelectionName.Text = "Selection:";
            this.labelSelectionName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panelGeneralList
            // 
            this.panelGeneralList.BottomSeparator = false;
            this.panelGeneralList.CheckboxSize = 0;
            this.panelGeneralList.CheckedBackColor = Color.FromArgb(58, 74, 104);
            this.panelGeneralList.Cursor = Cursors.Hand;
            this.panelGeneralList.Dock = DockStyle.Top;
            this.panelGeneralList.EmptyText = "";
            this.panelGeneralList.FillLine = false;
            this.panelGeneralList.FillWidth = true;
            this.panelGeneralList.HeaderInline = false;
            this.panelGeneralList.HeaderText = "General:";
            this.panelGeneralList.ItemContextMenu = null;
            this.panelGeneralList.Location = new Point(0, 100);
            this.panelGeneralList.Name = "panelGeneralList";
            this.panelGeneralList.SimpleCheckbox = false;
            this.panelGeneralList.Size = new Size(185, 30);
            this.panelGeneralList.TabIndex = 0;
            this.panelGeneralList.TextAlign = HorizontalAlignment.Left;
            // 
            // panelCurrentList
            // 
            this.panelCurrentList.BottomSeparator = true;
            this.panelCurrentList.CheckboxSize = 0;
            this.panelCurrentList.CheckedBackColor = Color.FromArgb(58, 74, 104);
            this.panelCurrentList.Cursor = Cursors.Hand;
            this.panelCurrentList.Dock = DockStyle.Top;
            this.panelCurrentList.EmptyText = "[empty]";
            this.panelCurrentList.FillLine = false;
            this.panelCurrentList.FillWidth = true;
            this.panelCurrentList.HeaderInline = false;
            this.panelCurrentList.HeaderText = "Current:";
            this.panelCurrentList.ItemContextMenu = null;
            this.panelCurrentList.Location = new Point(0, 70);
            this.panelCurrentList.Name = "panelCurrentList";
            this.panelCurrentList.SimpleCheckbox = false;
            this.panelCurrentList.Size = new Size(185, 30);
            this.panelCurrentList.TabIndex = 1;
            this.panelCurrentList.TextAlign = HorizontalAlignment.Left;
            // 
            // panelSelectionList
            // 
            this.panelSelectionList.BottomSeparator = true;
            this.panelSelectionList.CheckboxSize = 0;
            this.panelSelectionList.CheckedBackColor = Color.FromArgb(58, 74, 104);
            this.panelSelectionList.Cursor = Cursors.Hand;
            this.panelSelectionList.Dock = DockStyle.Top;
            this.panelSelectionList.EmptyText = "";
            this.panelSelectionList.FillLine = false;
            this.panelSelectionList.FillWidth = true;
            this.panelSelectionList.HeaderInline = false;
            this.panelSelectionList.HeaderText = "Selection:";
            this.panelSelectionList.ItemContextMenu = null;
            this.panelSelectionList.Location = new Point(0, 20);
            this.panelSelectionList.Name = "panelSelectionList";
            this.panelSelectionList.Padding = new Padding(0, 0, 0, 2);
            this.panelSelectionList.SimpleCheckbox = false;
            this.panelSelectionList.Size = new Size(185, 30);
            this.panelSelectionList.TabIndex = 4;
            this.panelSelectionList.TextAlign = HorizontalAlignment.Left;
            this.panelSelectionList.Visible = false;
            // 
            // CategorySectionPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panelScrollOuter);
            this.Controls.Add(this.panelTop);
            this.Name = "CategorySectionPanel";
            this.Size = new Size(194, 150);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.panelScrollOuter.ResumeLayout(false);
            this.panelScrollContent.ResumeLayout(false);
            this.panelFilters.ResumeLayout(false);
            this.panelFilters.PerformLayout();
            this.panelSelection.ResumeLayout(false);
            this.panelSelection.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
