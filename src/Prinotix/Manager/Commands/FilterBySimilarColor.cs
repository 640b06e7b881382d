/*
 * Applies a color filter built from the palettes of the selected list items. Execute first calls
 * UpdateState and then loads any pending item data for the whole selection. It turns up to five
 * selected items' stored colors into search sets of at most three colors each. If the
 * similar-objects filter is on, it clears it, then installs the sets as color filter groups and
 * turns color filtering on. Finally it raises a filters-changed event through the main form and
 * calls ApplyFilters. UpdateState shows the command only in File or ColorLabels views and enables
 * it when a sampled selected item has colors.
 */
using Prinotix.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Controls;

using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;


namespace Prinotix.Manager.Commands
{
    class FilterBySimilarColor : ShellListItemCommand
    {
        public FilterBySimilarColor(Product.Plugin plugin, ShellControls.ShellListView listView) : base(plugin, listView)
        {
            Name = CommandNames.QuickFilterBySimilarColor;
            Enabled = false;
            Visible = false;
        }

        public override void Execute()
        {
            // Execute relies on UpdateState to set Enabled. That check looks only at the first 50
            // selected items.
            UpdateState(false);

            if (!Enabled)
            {
                return;
            }

            if (MainForm == null || ListView == null || ListView.IsDisposed || ListView.TreeView == null)
            {
                return;
            }

            
            MainFormBase parent = MainForm;
            if (parent == null)
            {
                return;
            }

            var sets = new List<FileColorInfo[]>();
            var selected = ListView.SelectedShellItems;
            {
                // This loads every pending selected item, with no 50-item cap, so each item in the
                // loop below has had its data fetched. Both callbacks passed to the loader always
                // return false.
                var pending = ItemDataLoader.GetPrefillPending(selected);
                if (pending.Count > 0)
                {
                    var resolved = ItemDataLoader.FetchItemDataParallel(pending, PluginContext.DataBase, () => false);
                    ItemDataLoader.ApplyItemData(pending, resolved, () => false);
                }
            }

            foreach (var item in selected)
            {
                // Each item that yields colors adds one set, and collection stops after five. With
                // eight colored items selected, only the first five are used. Items without
                // initialized data or colors do not count toward the five.
                if (sets.Count >= 5) break;

                if (!item.ItemData.IsInit)
                    continue;


                var colors = item.ItemData.ColorsData;
                if (colors == null || colors.Length == 0)
                    continue;

                // With maxCount 3 and the default minPercent of 10, each palette shrinks to at
                // most three representative colors.
                var set = FindSimilarByColor.GetSearchColors(colors, 3);
                if (set.Length > 0)
                    sets.Add(set);
            }

            if (sets.Count == 0)
            {
                return;
            }

            // The similar-objects filter is cleared first, so the new color filter is not combined
            // with an image-embedding filter.
            if (PluginContext.Config.AssetFilters.FilterSimilarObjects)
            {
                FindSimilarObjects.ClearImageEmbeddingFilter(PluginContext.Config.AssetFilters, ListView);
            }

            PluginContext.Config.AssetFilters.UpdateColorsFilterGroups(sets);
            PluginContext.Config.AssetFilters.EnableFilterColors = true;

            parent.InvokeIfNeeded(delegate
            {
                Manager.AssetFilters.RaiseFiltersChanged(this, Prinotix.Configuration.FilterSettings.AssetFilter.Color);
            });

            parent.ApplyFilters();
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }

            Visible = ListView.TreeView != null && (ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.File || ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.ColorLabels);

            if (!Visible || ListView.SelectedIndices.Count == 0)
            {
                Enabled = false;
                return;
            }

            // Enabled stays false unless the sample below finds an initialized item with at least
            // one color.
            Enabled = false;

            bool IsEnabled(IEnumerable<ShellControls.ListItemBase> items) => items.Any(item =>
            {
                if (item.ItemData.IsInit)
                {
                    var colors = item.ItemData.ColorsData;
                    return colors != null && colors.Length > 0;
                }

                return false;
            });

            // With 200 items selected, only the first 50 are checked and at most 50 pending items
            // are loaded. A colored item at position 51 cannot enable the command on its own.
            const int sampleLimit = 50;
            var selected = ListView.SelectedShellItems;
            var pending = ItemDataLoader.GetPrefillPending(selected).Take(sampleLimit).ToList();
            if (pending.Count > 0)
            {
                var resolved = ItemDataLoader.FetchItemDataParallel(pending, PluginContext.DataBase, () => false);
                ItemDataLoader.ApplyItemData(pending, resolved, () => false);
                // The items just loaded and the sampled selected items are both checked here.
                Enabled = IsEnabled(pending) || IsEnabled(selected.Take(sampleLimit));
            }
            else
            {
                Enabled = IsEnabled(selected.Take(sampleLimit));
            }
        }
    }
}
