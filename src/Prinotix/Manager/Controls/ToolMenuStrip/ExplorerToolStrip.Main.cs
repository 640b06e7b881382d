using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using static Prinotix.Configuration.FilterSettings;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    /// <summary>
    /// The filter strip's buttons: each carries its filter in its Tag (GetItemByFlag finds it there),
    /// checks while its filter is on, and lists its choices in its drop-down.
    /// </summary>
    public partial class ExplorerToolStrip
    {
        /// <summary>A filter button with a drop-down of choices, added to the filter strip.</summary>
        private ToolStripSplitButtonEx CreateFilterMenuItem(AssetFilter filter, Image image, int margin)
        {
            // The filter in Tag is what GetItemByFlag matches on, so every filter button must set
            // it.
            var button = new ToolStripSplitButtonEx
            {
                Tag = filter,
                Image = image,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Margin = new Padding(margin, 1, margin, 2),
                CheckOnClick = true,
                AdditionalArrowMode = true,
                ToolTipText = "Filter by " + filter.GetDescription()
            };
            // Only split buttons get the choice and check handlers; plain filter buttons are added
            // without them.
            button.DropDownItemClicked += FilterAdditional_DropDownItemClicked;
            button.CheckedChanged += ButtonFilter_CheckedChanged;
            FilterModelsMenuStrip.Items.Add(button);
            return button;
        }

        /// <summary>A filter button without choices, added to the filter strip.</summary>
        private ToolStripButtonEx CreateFilterMenuItemEx(AssetFilter filter, Image image, int margin)
        {
            var button = new ToolStripButtonEx
            {
                Tag = filter,
                Image = image,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Margin = new Padding(margin, 1, margin, 2),
                CheckOnClick = true,
                ToolTipText = "Filter by " + filter.GetDescription()
            };
            FilterModelsMenuStrip.Items.Add(button);
            return button;
        }

        /// <summary>
        /// One choice of the Preview or Description filter: all items, with it, or without it. The
        /// other states have no menu item.
        /// </summary>
        private RadioToolStripMenuItem CreateFilterMenuItem(AssetFilter filter, FilterHas filterHas, string text)
        {
            string caption;
            switch (filterHas)
            {
                case FilterHas.Ignore:
                    caption = "All";
                    break;
                case FilterHas.Yes:
                    caption = "With " + text;
                    break;
                case FilterHas.No:
                    caption = "Without " + text;
                    break;
                default:
                    // Any other state yields null, which callers must not add to a menu.
                    return null;
            }

            // Yes is tested before No, so Yes wins if both are set.
            var current = _properties.Config.AssetFilters.HasFlag(filter, FilterHas.Yes) ? FilterHas.Yes
                : _properties.Config.AssetFilters.HasFlag(filter, FilterHas.No) ? FilterHas.No
                : FilterHas.Ignore;
            return new RadioToolStripMenuItem(caption) { Tag = filterHas, Checked = current == filterHas };
        }

        private void filterColorLabelButton_Click(object sender, EventArgs e)
        {
            // The new state comes from the saved setting, not from the menu check, and Disable
            // takes its opposite.
            bool enable = !_properties.Config.AssetFilters.EnableFilterColorLabels;
            _properties.Config.AssetFilters.Disable(AssetFilter.ColorLabel, !enable);
            colorLabelMenuItem.Checked = enable;
            ApplyFilters();
        }

        private void filterCategoryButton_Click(object sender, EventArgs e)
        {
            bool enable = !_properties.Config.AssetFilters.IsFilterEnabled(AssetFilter.Categories);
            _properties.Config.AssetFilters.Disable(AssetFilter.Categories, !enable);
            categoryMenuItem.Checked = enable;
            ApplyFilters();
        }

        private void colorButton_Click(object sender, EventArgs e)
        {
            bool enable = !_properties.Config.AssetFilters.EnableFilterColors;
            _properties.Config.AssetFilters.EnableFilterColors = enable;
            colorsMenuItem.Checked = enable;
            ApplyFilters();
        }

        /// <summary>The similar-objects button: on, it filters by the selection; off, it drops that filter.</summary>
        private void filterSimilarObjectsMenuItem_Click(object sender, EventArgs e)
        {
            // While the filter is on, a click turns it off instead of filtering again.
            if (_properties.Config.AssetFilters.FilterSimilarObjects)
            {
                ClearSimilarityFilter();
                return;
            }

            // Without a registered command, one bound to the current file list is made.
            var command = CommandManager.GetCommand(_plugin, CommandNames.FilterSimilarObjects)
                          ?? new FilterSimilarObjects(_plugin, MainForm.ExplorerFilesList);
            command.Execute();
            // The check follows the setting after the command has run, not the click.
            similarObjectsMenuItem.Checked = _properties.Config.AssetFilters.FilterSimilarObjects;
        }

        /// <summary>The similar-objects drop-down: its first item clears the filter.</summary>
        private void FilterDropDown_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Moving the track bar in the drop-down leaves the filter alone; any other item clears
            // it.
            if (e.ClickedItem is ToolStripTrackBar)
                return;
            ClearSimilarityFilter();
        }

        private void ClearSimilarityFilter()
        {
            FindSimilarObjects.ClearImageEmbeddingFilter(_properties.Config.AssetFilters, MainForm?.ExplorerFilesList);
            similarObjectsMenuItem.Checked = false;
            MainForm?.ApplyFilters();
        }

        private void SimilarityThreshold_ValueCommitted(object sender, EventArgs e)
        {
            // The track bar counts in percent: 85 becomes a minimum similarity of 0.85.
            FilterSimilarObjects.FilterMinSimilarity = ((ToolStripTrackBar)sender).Value / 100f;
            // While the filter is off, the threshold is only stored and applies at the next
            // similarity filter.
            if (_properties.Config.AssetFilters.FilterSimilarObjects)
                MainForm?.ApplyFilters();
        }

        /// <summary>A right click puts the threshold back to its default.</summary>
        private void SimilarityThreshold_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var trackBar = (ToolStripTrackBar)sender;
            // The default is scaled to percent and cut to a whole number. The commit handler is
            // called directly so the reset takes effect.
            trackBar.SetValueSilently((int)(Finder.SearchTree.EmbeddingMinSimilarity * 100f));
            SimilarityThreshold_ValueCommitted(trackBar, EventArgs.Empty);
        }

        /// <summary>The Preview button shows the state of its filter.</summary>
        private void UpdateDimensionsFilterButton()
        {
            if (GetItemByFlag(AssetFilter.Preview) is ToolStripSplitButtonEx button)
                UpdateFilterButton(button, CurrentFilterHas(AssetFilter.Preview));
        }

        /// <summary>The Preview and Description buttons' tooltips name the active choice.</summary>
        private void UpdateSizeFilterTooltip()
        {
            foreach (AssetFilter filter in new[] { AssetFilter.Preview, AssetFilter.Description })
            {
                if (GetItemByFlag(filter) is ToolStripSplitButtonEx button)
                    UpdateButtonTooltipAndImage(button, CurrentFilterHas(filter));
            }
        }

        private FilterHas CurrentFilterHas(AssetFilter filter)
        {
            AssetFilters filters = _properties.Config.AssetFilters;
            // No is tested before Yes here, and the fallback is Any rather than Ignore.
            return filters.HasFlag(filter, FilterHas.No) ? FilterHas.No
                : filters.HasFlag(filter, FilterHas.Yes) ? FilterHas.Yes
                : FilterHas.Any;
        }
    }
}
