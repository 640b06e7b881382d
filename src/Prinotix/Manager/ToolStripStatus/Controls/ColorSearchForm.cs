/*
 * Lets the user edit the colour-search settings held in a shared AssetFilters object and pick
 * custom colours, then passes the chosen colours to a caller-supplied callback. The sliders,
 * radios and colour boxes write their values straight into ColorFilterParameters and
 * CustomSearchColors, and SyncToSettings saves them. When interactive search is on, each change
 * restarts a 500 ms timer whose tick calls ApplyFilter. ApplyFilter merges the checked custom
 * colours with the optional status-bar colours and invokes filterAction. Custom colours appear as
 * ColorCheckBox squares that PopulatePanelWithColors rebuilds after every add, edit or reset. The
 * checked selection lives in activeColors and is matched back onto the rebuilt boxes by colour
 * value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.ToolStripStatus.Controls
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Dialog that edits the shared colour-search parameters and custom colours, then hands the
    /// combined colour set to filterAction.
    /// </summary>
    public class ColorSearchForm : MetroForm
    {
        /// <summary>
        /// Callback that runs the search. It receives this form, the merged colour list and
        /// ManageType.Search, and only ApplyFilter invokes it.
        /// </summary>
        private readonly Action<object, IEnumerable<FileColorInfo>, StatusData.ManageType> filterAction;
        /// <summary>
        /// Optional source of status-bar colours. It is called again on every use rather than
        /// cached, so each search sees the current set, and null means only custom colours are
        /// searched.
        /// </summary>
        private readonly Func<IEnumerable<FileColorInfo>> _getStatusBarColors;
        /// <summary>
        /// The colour box clicked last, which is the target of Edit. Every panel rebuild sets it
        /// back to null, so Edit needs a fresh click after any add, edit or reset.
        /// </summary>
        private ColorCheckBox _activeEditCheckBox;
        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.RadioButton radioMatchAny;
        private Prinotix.Forms.GroupBox groupMatchType;
        private Prinotix.Forms.RadioButton radioMatchAll;
        private Prinotix.Forms.TrackBar trackBarSimilarity;
        private Prinotix.Forms.Label labelSimilarity;
        private System.Windows.Forms.Panel panelSimilarity;
        private Prinotix.Forms.Label labelSimilarityValue;
        private System.Windows.Forms.Panel panelPercentage;
        private Prinotix.Forms.Label labelPercentageValue;
        private Prinotix.Forms.Label labelPercentage;
        private Prinotix.Forms.TrackBar trackBarPercentage;
        private Prinotix.Forms.GroupBox groupCustomColors;
        private Prinotix.Forms.Button buttonEditColor;
        private Prinotix.Forms.Button buttonAddColor;
        private System.Windows.Forms.FlowLayoutPanel customColorsPanel;
        private Prinotix.Forms.CheckBox checkBoxInteractive;
        private Prinotix.Forms.Button buttonSearch;
        private Prinotix.Forms.Button buttonReset;
        private Prinotix.Forms.Button buttonClose;
        /// <summary>
        /// Starts true and is then set only by checkbox changes, to whether any box is checked.
        /// Before any box is touched, slider changes in interactive mode still search with no
        /// custom colours. Once all boxes are unchecked and the status bar supplies none, debounced
        /// searches stop until a box is checked again.
        /// </summary>
        private bool _enableRefresh = true;
        /// <summary>
        /// FileColorInfo values of the checked boxes, in panel order. It is replaced as a whole on
        /// each check change and emptied by a full reset.
        /// </summary>
        private List<FileColorInfo> activeColors = new List<FileColorInfo>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the tick handler can touch controls
        /// directly.
        /// </summary>
        private readonly System.Windows.Forms.Timer _searchDebounceTimer = new System.Windows.Forms.Timer { Interval = 500 };
        /// <summary>
        /// Shared filter state that this form changes in place. Closing, adding, editing and
        /// searching each persist it through SyncToSettings.
        /// </summary>
        private AssetFilters _additionalFilters { get; }

        /// <summary>
        /// InitializeComponent must run before ApplyLocalization and before the timer handler is
        /// attached, because both use controls it creates.
        /// </summary>
        public ColorSearchForm(AssetFilters additionalFilters, Action<object, IEnumerable<FileColorInfo>, StatusData.ManageType> filterAction,
                            Func<IEnumerable<FileColorInfo>> getStatusBarColors = null)
        {
            this.filterAction = filterAction;
            _additionalFilters = additionalFilters;
            _getStatusBarColors = getStatusBarColors;
            InitializeComponent();
            // Replaces the designer's English texts with resource strings, so the designer text
            // values never show.
            ApplyLocalization();
            // The timer is stopped first so one pause yields exactly one search. If the last
            // colour was just unchecked and the status bar supplies none, the pending search is
            // skipped.
            _searchDebounceTimer.Tick += (s, e) =>
            {
                _searchDebounceTimer.Stop();
                if (HasAnyColors() || _enableRefresh)
                {
                    ApplyFilter();
                }
            };
            // Slider ranges, stored values, radio states and colour boxes are applied when the
            // form loads rather than here.
            Load += ColorSearchForm_Load;
        }

        /// <summary>
        /// Sets every visible caption, including the form title, from the localized resources.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Resources.ColorSearch_Title;
            radioMatchAny.Text = Resources.ColorSearch_MatchAnyOr;
            groupMatchType.Text = Resources.ColorSearch_MatchTypeGroup;
            radioMatchAll.Text = Resources.ColorSearch_MatchAllAnd;
            labelSimilarity.Text = Resources.ColorSearch_ColorSimilarity;
            labelPercentage.Text = Resources.ColorSearch_MinArea;
            groupCustomColors.Text = Resources.ColorSearch_CustomColorsGroup;
            buttonEditColor.Text = Resources.Common_Edit;
            buttonAddColor.Text = Resources.Common_Add;
            checkBoxInteractive.Text = Resources.ColorSearch_InteractiveSearch;
            buttonSearch.Text = Resources.Common_Search;
            buttonReset.Text = Resources.Common_Reset;
            buttonClose.Text = Resources.Common_Close;
        }

        /// <summary>
        /// Each Value assignment below raises ValueChanged when the value actually changes, and
        /// that handler writes the clamped value back into the filter. A stored Similarity of 1000
        /// therefore becomes 950 both on screen and in the settings.
        /// </summary>
        private void ColorSearchForm_Load(object sender, EventArgs e)
        {
            ColorTheme.SetColor(this, false);
            var filter = _additionalFilters.ColorFilterParameters;
            trackBarSimilarity.Minimum = 250;
            trackBarSimilarity.Maximum = 950;
            trackBarSimilarity.SmallChange = 10;
            trackBarSimilarity.LargeChange = 50;
            trackBarSimilarity.TickFrequency = 50;
            // TrackBar.Value throws outside Minimum..Maximum, so the stored value is clamped after
            // the range is set. These runtime ranges replace the designer's values.
            trackBarSimilarity.Value = Math.Max(trackBarSimilarity.Minimum, Math.Min(trackBarSimilarity.Maximum, filter.Similarity));
            // Values are tenths of a percent, and integer division truncates, so 755 shows as
            // "75%".
            labelSimilarityValue.Text = (trackBarSimilarity.Value / 10).ToString() + "%";

            // Minimum area ranges from 10 to 950 tenths, which the label shows as 1% to 95%.
            trackBarPercentage.Minimum = 10;
            trackBarPercentage.Maximum = 950;
            trackBarPercentage.SmallChange = 10;
            trackBarPercentage.LargeChange = 20;
            trackBarPercentage.TickFrequency = 50;
            trackBarPercentage.Value = Math.Max(trackBarPercentage.Minimum, Math.Min(trackBarPercentage.Maximum, filter.Percentage));
            labelPercentageValue.Text = (trackBarPercentage.Value / 10).ToString()+"%";

            // Setting Checked raises CheckedChanged, which writes the same Search value back. If
            // Search is neither OR nor AND, both radios end unchecked.
            radioMatchAny.Checked = filter.Search == Prinotix.Manager.ColorSearcher.SearchType.OR;
            radioMatchAll.Checked = filter.Search == Prinotix.Manager.ColorSearcher.SearchType.AND;

            // Manual search is offered only while interactive search is off.
            buttonSearch.Enabled = !checkBoxInteractive.Checked;
            // At first load activeColors is empty, so every box starts unchecked.
            PopulatePanelWithColors(customColorsPanel, _additionalFilters.CustomSearchColors);
        }

        /// <summary>
        /// The timer is stopped and disposed so no tick reaches a closing form.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _searchDebounceTimer.Stop();
            _searchDebounceTimer.Dispose();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Saves the settings and closes without running a search.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            _additionalFilters.SyncToSettings();
            Close();
        }

        private void buttonReset_Click(object sender, EventArgs e)
        {
            // One prompt chooses the scope of the reset: Yes also resets the custom colours, and
            // No resets only the parameters.
            var result = MessageBox.Show(Resources.ColorSearch_ResetColorsQuestion,
                Resources.ColorSearch_ResetColorsCaption, MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question);
            if (result == DialogResult.Cancel)
            {
                return;
            }

            // Yes resets parameters and custom colours, No resets parameters only, and Cancel has
            // already returned.
            _additionalFilters.ResetColorFilterParameters(result == DialogResult.Yes);
            // The parameters are read again after the reset so the controls show the reset values.
            var newParams = _additionalFilters.ColorFilterParameters;
            // Assigning Value raises ValueChanged, which writes the value back into the filter
            // parameters and may schedule a search.
            trackBarSimilarity.Value = Math.Max(0, Math.Min(1000, newParams.Similarity));
            trackBarPercentage.Value = Math.Max(0, Math.Min(1000, newParams.Percentage));
            radioMatchAny.Checked = newParams.Search == Prinotix.Manager.ColorSearcher.SearchType.OR;
            radioMatchAll.Checked = newParams.Search == Prinotix.Manager.ColorSearcher.SearchType.AND;
            // On No, the custom colours and the current selection are left as they were.
            if (result == DialogResult.Yes)
            {
                // The selection is cleared before rebuilding so no box comes back checked.
                activeColors.Clear();
                PopulatePanelWithColors(customColorsPanel, _additionalFilters.CustomSearchColors);
            }
        }

        /// <summary>
        /// The label shows whole percent, so 600 displays as "60%", while the filter stores 600.
        /// </summary>
        private void trackBarSimilarity_ValueChanged(object sender, EventArgs e)
        {
            labelSimilarityValue.Text = (trackBarSimilarity.Value / 10).ToString() + "%";
            _additionalFilters.ColorFilterParameters.Similarity = trackBarSimilarity.Value;
            TryInteractiveSearch();
        }

        /// <summary>
        /// Same flow as the similarity slider: 150 displays as "15%" and is stored as 150.
        /// </summary>
        private void trackBarPercentage_ValueChanged(object sender, EventArgs e)
        {
            labelPercentageValue.Text = (trackBarPercentage.Value / 10).ToString() + "%";
            _additionalFilters.ColorFilterParameters.Percentage = trackBarPercentage.Value;
            TryInteractiveSearch();
        }

        /// <summary>
        /// Switching the choice raises CheckedChanged on both radios. Only the newly checked one
        /// acts, so a single search is scheduled.
        /// </summary>
        private void radioMatchAny_CheckedChanged(object sender, EventArgs e)
        {
            if (!radioMatchAny.Checked)
            {
                return;
            }

            _additionalFilters.ColorFilterParameters.Search = Prinotix.Manager.ColorSearcher.SearchType.OR;
            TryInteractiveSearch();
        }

        private void radioMatchAll_CheckedChanged(object sender, EventArgs e)
        {
            if (!radioMatchAll.Checked)
            {
                return;
            }

            _additionalFilters.ColorFilterParameters.Search = Prinotix.Manager.ColorSearcher.SearchType.AND;
            TryInteractiveSearch();
        }

        /// <summary>
        /// Only checked custom colours count for the search run here; status-bar colours alone do
        /// not trigger one.
        /// </summary>
        private void checkBoxInteractive_CheckedChanged(object sender, EventArgs e)
        {
            buttonSearch.Enabled = !checkBoxInteractive.Checked;
            // Turning interactive search on runs a search only when a custom colour is checked.
            if (checkBoxInteractive.Checked && activeColors.Count > 0)
            {
                TryInteractiveSearch();
            }
        }

        /// <summary>
        /// A manual search runs at once, with no debounce and no _enableRefresh or HasAnyColors
        /// check.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// The new colour is converted to Lab tenths, appended, saved at once and shown in a
        /// rebuilt panel. It starts unchecked unless it equals a colour already in activeColors.
        /// </summary>
        private void buttonAddColor_Click(object sender, EventArgs e)
        {
            using (var colorDialog = new ColorDialog { FullOpen = true })
            {
                if (colorDialog.ShowDialog(this) != DialogResult.OK)
                    return;

                _additionalFilters.CustomSearchColors.Add(RgbToFileColorInfo(colorDialog.Color));
                _additionalFilters.SyncToSettings();
                _activeEditCheckBox = null;
                PopulatePanelWithColors(customColorsPanel, _additionalFilters.CustomSearchColors);
            }
        }

        /// <summary>
        /// Edit needs a box clicked since the last rebuild; otherwise it shows a prompt and changes
        /// nothing.
        /// </summary>
        private void buttonEditColor_Click(object sender, EventArgs e)
        {
            if (_activeEditCheckBox == null)
            {
                MessageBox.Show(Resources.ColorSearch_SelectColorToEditMessage, Resources.ColorSearch_EditColorCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Tag holds the FileColorInfo assigned when the panel was built.
            var colorInfo = (FileColorInfo)_activeEditCheckBox.Tag;

            // The dialog opens preset to the colour being edited, converted back to RGB.
            using (var colorDialog = new ColorDialog { Color = colorInfo.ToRgb(), FullOpen = true })
            {
                if (colorDialog.ShowDialog(this) != DialogResult.OK)
                    return;

                var customColors = _additionalFilters.CustomSearchColors;
                // The entry is found by colour value, not reference, so only the first equal
                // colour is replaced. If none matches, the list is unchanged but still saved.
                var index = customColors.FindIndex(c => c.EqualsColors(colorInfo));
                if (index >= 0)
                    customColors[index] = RgbToFileColorInfo(colorDialog.Color);

                _additionalFilters.SyncToSettings();
                _activeEditCheckBox = null;
                PopulatePanelWithColors(customColorsPanel, _additionalFilters.CustomSearchColors);
            }
        }

        /// <summary>
        /// Does nothing while interactive search is off, so slider, radio and checkbox changes then
        /// only update the stored parameters.
        /// </summary>
        private void TryInteractiveSearch()
        {
            if (!checkBoxInteractive.Checked)
                return;

            // Stop then Start restarts the 500 ms countdown, so each change inside the window
            // pushes the search back.
            _searchDebounceTimer.Stop();
            _searchDebounceTimer.Start();
        }

        /// <summary>
        /// Saves the shared parameters first, then passes the merged colours to the callback.
        /// </summary>
        private void ApplyFilter()
        {
            _additionalFilters.SyncToSettings();
            // If filterAction is null, this only saves the settings.
            filterAction?.Invoke(this, GetCombinedColors(), StatusData.ManageType.Search);
        }

        /// <summary>
        /// Checked custom colours come first. Status-bar colours follow, skipping any already
        /// present by EqualsColors, including repeats within the status-bar set.
        /// </summary>
        private List<FileColorInfo> GetCombinedColors()
        {
            // A copy is made so appending status-bar colours never changes activeColors.
            var result = new List<FileColorInfo>(activeColors);
            // The status-bar source is asked once per merge.
            var statusBarCentroids = _getStatusBarColors?.Invoke();
            if (statusBarCentroids != null)
            {
                foreach (var centroid in statusBarCentroids)
                {
                    // For example, checked [red] with status-bar [red, blue, blue] gives [red,
                    // blue].
                    if (!result.Any(c => c.EqualsColors(centroid)))
                        result.Add(centroid);
                }
            }
            return result;
        }

        private bool HasAnyColors()
        {
            // The status-bar source is called only when no custom colour is checked. A null source
            // or a null result counts as no colours.
            return activeColors.Count > 0 || (_getStatusBarColors?.Invoke()?.Any() ?? false);
        }

        /// <summary>
        /// Colours changed elsewhere search after the debounce in interactive mode, and immediately
        /// otherwise.
        /// </summary>
        public void NotifyStatusBarColorsChanged()
        {
            // Called from outside the form. With interactive search off, the search runs
            // immediately even though the Search button may be the user's usual trigger.
            if (checkBoxInteractive.Checked)
                TryInteractiveSearch();
            else
                ApplyFilter();
        }

        /// <summary>
        /// Square size spreads the colours across one panel width, halving the count above ten so
        /// they wrap onto two rows. With width 302: 4 colours give 75 px, 12 give 302/6 = 50 px,
        /// and 40 fall back to the 16 px floor. An empty list just clears the panel.
        /// </summary>
        private void PopulatePanelWithColors(Panel panel, List<FileColorInfo> centroids)
        {
            // A 16 px floor keeps squares usable when many colours share the width; the 1 px
            // margin goes on every side of each box.
            var minSize = 16;
            var margin = 1;
            var checkboxes = new List<Control>();
            int numberItems = centroids.Count;
            if (numberItems > 0)
            {
                if (numberItems > 10)
                {
                    numberItems /= 2;
                }

                // Integer division, so a width of 302 with 7 colours gives 43 px.
                var n = panel.ClientSize.Width / numberItems;
                minSize = Math.Max(minSize, n);
            }

            foreach (var colorInfo in centroids)
            {
                var color = colorInfo.ToRgb();
                // The drawn square is 4 px smaller than the box, so the box keeps a small border
                // around it.
                var colorCheckBox = new ColorCheckBox
                    { Size = new Size(minSize, minSize), SquareSize = minSize - 4, Color = color, Margin = new Padding(margin), Tag = colorInfo };
                // Checked state is restored by colour equality, so selections survive a rebuild.
                // It is set before the handlers are attached, so building the panel raises no
                // CheckedChanged.
                if (activeColors.Any(c => c.EqualsColors(colorInfo)))
                {
                    colorCheckBox.Checked = true;
                }

                // Handlers are attached only after Checked is restored, as noted above, and each
                // rebuild creates new boxes with their own subscriptions.
                colorCheckBox.CheckedChanged += ColorCheckBox_CheckedChanged;
                colorCheckBox.Click += ColorCheckBox_Click;
                checkboxes.Add(colorCheckBox);
            }

            // The edit target is dropped because the boxes it could point to are being replaced.
            _activeEditCheckBox = null;
            // The old boxes are removed from the panel, so their Parent becomes null and their
            // later events are ignored.
            panel.Controls.Clear();
            panel.Controls.AddRange(checkboxes.ToArray());
        }

        private void ColorCheckBox_Click(object sender, EventArgs e)
        {
            // A sender that is not a ColorCheckBox leaves no edit target.
            _activeEditCheckBox = sender as ColorCheckBox;
        }

        private void ColorCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var checkbox = (ColorCheckBox)sender;
            // Boxes no longer in the panel, such as those removed by a rebuild, are ignored.
            if (checkbox.Parent == null)
            {
                return;
            }

            if (activeColors.Count == 0)
            {
                _enableRefresh = false;
            }

            var ssColors = new List<ColorCheckBox>();
            // Collects every checked box now in the panel, including the one that just changed.
            FillCheckBoxes(customColorsPanel, ssColors);
            // The selection is rebuilt from every checked box in panel order rather than toggled
            // one at a time.
            activeColors = ssColors.Select(box => (FileColorInfo)box.Tag).ToList();
            // Becomes false when this change left nothing checked, which stops debounced searches
            // while the status bar has no colours.
            _enableRefresh = activeColors.Count > 0;
            TryInteractiveSearch();
        }

        /// <summary>
        /// Appends checked ColorCheckBox children to the caller's list in Controls order and skips
        /// any other control types.
        /// </summary>
        private void FillCheckBoxes(Panel parentPanel, List<ColorCheckBox> activeCheckBoxes)
        {
            foreach (var control in parentPanel.Controls)
            {
                var colorCheckBoxControl = control as ColorCheckBox;
                if (colorCheckBoxControl != null && colorCheckBoxControl.Checked)
                {
                    activeCheckBoxes.Add(colorCheckBoxControl);
                }
            }
        }

        /// <summary>
        /// Converts 0-255 sRGB to CIE Lab (D65 white) stored as tenths in integers. White maps to L
        /// 1000, A 0, B 0, and black to L 0, A 0, B 0.
        /// </summary>
        private static FileColorInfo RgbToFileColorInfo(Color color)
        {
            // sRGB -> linear
            double r = color.R / 255.0;
            double g = color.G / 255.0;
            double b = color.B / 255.0;

            // Piecewise sRGB transfer: a linear segment below 0.04045 and a 2.4 power curve above
            // it.
            r = r > 0.04045 ? Math.Pow((r + 0.055) / 1.055, 2.4) : r / 12.92;
            g = g > 0.04045 ? Math.Pow((g + 0.055) / 1.055, 2.4) : g / 12.92;
            b = b > 0.04045 ? Math.Pow((b + 0.055) / 1.055, 2.4) : b / 12.92;

            // linear RGB -> XYZ (D65)
            double x = (r * 0.4124 + g * 0.3576 + b * 0.1805) / 0.95047;
            double y = (r * 0.2126 + g * 0.7152 + b * 0.0722) / 1.00000;
            double z = (r * 0.0193 + g * 0.1192 + b * 0.9505) / 1.08883;

            // XYZ -> CIE Lab
            x = x > 0.008856 ? Math.Pow(x, 1.0 / 3.0) : (7.787 * x + 16.0 / 116.0);
            y = y > 0.008856 ? Math.Pow(y, 1.0 / 3.0) : (7.787 * y + 16.0 / 116.0);
            z = z > 0.008856 ? Math.Pow(z, 1.0 / 3.0) : (7.787 * z + 16.0 / 116.0);

            // Math.Round defaults to rounding halves to even, and the ×10 scaling keeps one
            // decimal place in each integer.
            return new FileColorInfo
            {
                L = (int)Math.Round((116.0 * y - 16.0) * 10),
                A = (int)Math.Round(500.0 * (x - y) * 10),
                B = (int)Math.Round(200.0 * (y - z) * 10)
            };
        }

        /// <summary>
        /// The debounce timer is not part of components; OnFormClosing disposes it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout and wires every event handler, so any later Value or Checked
        /// assignment runs those handlers. The slider ranges and texts set here are replaced in
        /// Load and ApplyLocalization.
        /// </summary>
        private void InitializeComponent()
        {
            radioMatchAny = new Prinotix.Forms.RadioButton();
            groupMatchType = new Prinotix.Forms.GroupBox();
            radioMatchAll = new Prinotix.Forms.RadioButton();
            trackBarSimilarity = new Prinotix.Forms.TrackBar();
            labelSimilarity = new Prinotix.Forms.Label();
            panelSimilarity = new System.Windows.Forms.Panel();
            labelSimilarityValue = new Prinotix.Forms.Label();
            panelPercentage = new System.Windows.Forms.Panel();
            labelPercentageValue = new Prinotix.Forms.Label();
            labelPercentage = new Prinotix.Forms.Label();
            trackBarPercentage = new Prinotix.Forms.TrackBar();
            groupCustomColors = new Prinotix.Forms.GroupBox();
            buttonEditColor = new Prinotix.Forms.Button();
            buttonAddColor = new Prinotix.Forms.Button();
            customColorsPanel = new System.Windows.Forms.FlowLayoutPanel();
            checkBoxInteractive = new Prinotix.Forms.CheckBox();
            buttonSearch = new Prinotix.Forms.Button();
            buttonReset = new Prinotix.Forms.Button();
            buttonClose = new Prinotix.Forms.Button();
            groupMatchType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarSimilarity).BeginInit();
            panelSimilarity.SuspendLayout();
            panelPercentage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarPercentage).BeginInit();
            groupCustomColors.SuspendLayout();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Location = new Point(6, 6);
            HeaderPanel.Size = new Size(311, 0);
            // 
            // radioMatchAny
            // 
            radioMatchAny.AutoSize = true;
            radioMatchAny.FlatAppearance.BorderColor = Color.Gray;
            radioMatchAny.Location = new Point(18, 30);
            radioMatchAny.Name = "radioMatchAny";
            radioMatchAny.Size = new Size(102, 18);
            radioMatchAny.TabIndex = 1;
            radioMatchAny.TabStop = true;
            radioMatchAny.Text = "Match Any (OR)";
            radioMatchAny.UseVisualStyleBackColor = true;
            radioMatchAny.CheckedChanged += radioMatchAny_CheckedChanged;
            // 
            // groupMatchType
            // 
            groupMatchType.Controls.Add(radioMatchAll);
            groupMatchType.Controls.Add(radioMatchAny);
            groupMatchType.Dock = DockStyle.Top;
            groupMatchType.Location = new Point(6, 6);
            groupMatchType.Name = "groupMatchType";
            groupMatchType.Size = new Size(311, 70);
            groupMatchType.TabIndex = 2;
            groupMatchType.TabStop = false;
            groupMatchType.Text = "Match Type:";
            // 
            // radioMatchAll
            // 
            radioMatchAll.AutoSize = true;
            radioMatchAll.FlatAppearance.BorderColor = Color.Gray;
            radioMatchAll.Location = new Point(171, 30);
            radioMatchAll.Name = "radioMatchAll";
            radioMatchAll.Size = new Size(102, 18);
            radioMatchAll.TabIndex = 2;
            radioMatchAll.TabStop = true;
            radioMatchAll.Text = "Match All (AND)";
            radioMatchAll.UseVisualStyleBackColor = true;
            radioMatchAll.CheckedChanged += radioMatchAll_CheckedChanged;
            // 
            // trackBarSimilarity
            // 
            trackBarSimilarity.Location = new Point(133, 12);
            trackBarSimilarity.Maximum = 950;
            trackBarSimilarity.MaximumSize = new Size(0, 30);
            trackBarSimilarity.Minimum = 20;
            trackBarSimilarity.MinimumSize = new Size(120, 30);
            trackBarSimilarity.Name = "trackBarSimilarity";
            trackBarSimilarity.Size = new Size(120, 30);
            trackBarSimilarity.SmallChange = 10;
            trackBarSimilarity.TabIndex = 3;
            trackBarSimilarity.TickFrequency = 100;
            trackBarSimilarity.Value = 20;
            trackBarSimilarity.ValueChanged += trackBarSimilarity_ValueChanged;
            // 
            // labelSimilarity
            // 
            labelSimilarity.AutoSize = true;
            labelSimilarity.Location = new Point(5, 13);
            labelSimilarity.Name = "labelSimilarity";
            labelSimilarity.Size = new Size(77, 13);
            labelSimilarity.TabIndex = 4;
            labelSimilarity.Text = "Color Similarity:";
            // 
            // panelSimilarity
            // 
            panelSimilarity.BorderStyle = BorderStyle.FixedSingle;
            panelSimilarity.Controls.Add(labelSimilarityValue);
            panelSimilarity.Controls.Add(labelSimilarity);
            panelSimilarity.Controls.Add(trackBarSimilarity);
            panelSimilarity.Location = new Point(6, 82);
            panelSimilarity.Name = "panelSimilarity";
            panelSimilarity.Size = new Size(308, 43);
            panelSimilarity.TabIndex = 5;
            // 
            // labelSimilarityValue
            // 
            labelSimilarityValue.AutoSize = true;
            labelSimilarityValue.Location = new Point(253, 14);
            labelSimilarityValue.Name = "labelSimilarityValue";
            labelSimilarityValue.Size = new Size(19, 13);
            labelSimilarityValue.TabIndex = 5;
            labelSimilarityValue.Text = "75";
            // 
            // panelPercentage
            // 
            panelPercentage.BorderStyle = BorderStyle.FixedSingle;
            panelPercentage.Controls.Add(labelPercentageValue);
            panelPercentage.Controls.Add(labelPercentage);
            panelPercentage.Controls.Add(trackBarPercentage);
            panelPercentage.Location = new Point(6, 131);
            panelPercentage.Name = "panelPercentage";
            panelPercentage.Size = new Size(308, 43);
            panelPercentage.TabIndex = 6;
            // 
            // labelPercentageValue
            // 
            labelPercentageValue.AutoSize = true;
            labelPercentageValue.Location = new Point(253, 10);
            labelPercentageValue.Name = "labelPercentageValue";
            labelPercentageValue.Size = new Size(19, 13);
            labelPercentageValue.TabIndex = 5;
            labelPercentageValue.Text = "75";
            // 
            // labelPercentage
            // 
            labelPercentage.AutoSize = true;
            labelPercentage.Location = new Point(5, 13);
            labelPercentage.Name = "labelPercentage";
            labelPercentage.Size = new Size(52, 13);
            labelPercentage.TabIndex = 4;
            labelPercentage.Text = "Min Area:";
            // 
            // trackBarPercentage
            // 
            trackBarPercentage.Location = new Point(133, 8);
            trackBarPercentage.Maximum = 950;
            trackBarPercentage.MaximumSize = new Size(0, 30);
            trackBarPercentage.Minimum = 10;
            trackBarPercentage.MinimumSize = new Size(120, 30);
            trackBarPercentage.Name = "trackBarPercentage";
            trackBarPercentage.Size = new Size(120, 30);
            trackBarPercentage.SmallChange = 10;
            trackBarPercentage.TabIndex = 3;
            trackBarPercentage.TickFrequency = 100;
            trackBarPercentage.Value = 10;
            trackBarPercentage.ValueChanged += trackBarPercentage_ValueChanged;
            // 
            // groupCustomColors
            // 
            groupCustomColors.Controls.Add(buttonEditColor);
            groupCustomColors.Controls.Add(buttonAddColor);
            groupCustomColors.Controls.Add(customColorsPanel);
            groupCustomColors.Location = new Point(6, 180);
            groupCustomColors.Name = "groupCustomColors";
            groupCustomColors.Padding = new Padding(3, 6, 3, 3);
            groupCustomColors.Size = new Size(308, 180);
            groupCustomColors.TabIndex = 9;
            groupCustomColors.TabStop = false;
            groupCustomColors.Text = "Custom Colors:";
            // 
            // buttonEditColor
            // 
            buttonEditColor.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonEditColor.FlatAppearance.BorderColor = Color.Gray;
            buttonEditColor.Location = new Point(196, 146);
            buttonEditColor.Name = "buttonEditColor";
            buttonEditColor.Size = new Size(106, 22);
            buttonEditColor.TabIndex = 13;
            buttonEditColor.Text = "Edit";
            buttonEditColor.UseVisualStyleBackColor = true;
            buttonEditColor.Click += buttonEditColor_Click;
            // 
            // buttonAddColor
            // 
            buttonAddColor.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonAddColor.FlatAppearance.BorderColor = Color.Gray;
            buttonAddColor.Location = new Point(82, 146);
            buttonAddColor.Name = "buttonAddColor";
            buttonAddColor.Size = new Size(106, 22);
            buttonAddColor.TabIndex = 12;
            buttonAddColor.Text = "Add";
            buttonAddColor.UseVisualStyleBackColor = true;
            buttonAddColor.Click += buttonAddColor_Click;
            // 
            // customColorsPanel
            // 
            customColorsPanel.Dock = DockStyle.Top;
            customColorsPanel.Location = new Point(3, 19);
            customColorsPanel.Name = "customColorsPanel";
            customColorsPanel.Size = new Size(302, 108);
            customColorsPanel.TabIndex = 11;
            // 
            // checkBoxInteractive
            // 
            checkBoxInteractive.AutoSize = true;
            checkBoxInteractive.Location = new Point(6, 366);
            checkBoxInteractive.Name = "checkBoxInteractive";
            checkBoxInteractive.Size = new Size(110, 18);
            checkBoxInteractive.TabIndex = 10;
            checkBoxInteractive.Text = "Interactive search";
            checkBoxInteractive.UseVisualStyleBackColor = true;
            checkBoxInteractive.CheckedChanged += checkBoxInteractive_CheckedChanged;
            // 
            // buttonSearch
            // 
            buttonSearch.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonSearch.FlatAppearance.BorderColor = Color.Gray;
            buttonSearch.Location = new Point(69, 390);
            buttonSearch.Name = "buttonSearch";
            buttonSearch.Size = new Size(79, 22);
            buttonSearch.TabIndex = 13;
            buttonSearch.Text = "Search";
            buttonSearch.UseVisualStyleBackColor = true;
            buttonSearch.Click += buttonSearch_Click;
            // 
            // buttonReset
            // 
            buttonReset.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonReset.FlatAppearance.BorderColor = Color.Gray;
            buttonReset.Location = new Point(151, 390);
            buttonReset.Name = "buttonReset";
            buttonReset.Size = new Size(79, 22);
            buttonReset.TabIndex = 14;
            buttonReset.Text = "Reset";
            buttonReset.UseVisualStyleBackColor = true;
            buttonReset.Click += buttonReset_Click;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.FlatAppearance.BorderColor = Color.Gray;
            buttonClose.Location = new Point(233, 390);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(79, 22);
            buttonClose.TabIndex = 15;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // ColorSearchForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(323, 424);
            Controls.Add(buttonClose);
            Controls.Add(buttonReset);
            Controls.Add(buttonSearch);
            Controls.Add(checkBoxInteractive);
            Controls.Add(groupCustomColors);
            Controls.Add(panelPercentage);
            Controls.Add(panelSimilarity);
            Controls.Add(groupMatchType);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ColorSearchForm";
            Padding = new Padding(6);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Color Search Settings";
            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(groupMatchType, 0);
            Controls.SetChildIndex(panelSimilarity, 0);
            Controls.SetChildIndex(panelPercentage, 0);
            Controls.SetChildIndex(groupCustomColors, 0);
            Controls.SetChildIndex(checkBoxInteractive, 0);
            Controls.SetChildIndex(buttonSearch, 0);
            Controls.SetChildIndex(buttonReset, 0);
            Controls.SetChildIndex(buttonClose, 0);
            groupMatchType.ResumeLayout(false);
            groupMatchType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarSimilarity).EndInit();
            panelSimilarity.ResumeLayout(false);
            panelSimilarity.PerformLayout();
            panelPercentage.ResumeLayout(false);
            panelPercentage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarPercentage).EndInit();
            groupCustomColors.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
