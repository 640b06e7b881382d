/*
 * Removes gallery shortcuts from the selected list items after a Yes/No confirmation, reusing the
 * auto-assign-previews command base for its subject and enablement. Execute wraps the work in
 * BeginUpdateRefresh/EndUpdateRefresh, then drops the cleared items from the list's cache and
 * repaints the whole list. Scene materials are cleared directly. For other categories, item data
 * is first refreshed from the database so that items known to have zero gallery files can be
 * skipped. Execute re-runs UpdateState and quits when it is disabled, so both must agree on what
 * counts as clearable.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Classes.Extensions;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.ShellControls;
using JetBrains.Annotations;

namespace Prinotix.Manager.Commands
{
  internal class ClearGallery : AutoAssignPreviews
  {
    public ClearGallery([NotNull] Product.Plugin plugin, Control control)
      : base(plugin, control, CommandNames.AssignPreviews_ClearGallery)
    {
      Caption = Localization.Properties.Resources.AssignPreviews_ClearGallery;
    }

    public override void Execute()
    {
      UpdateState();
      if (!Enabled)
        return;

      // Answering No leaves the list untouched and BeginUpdateRefresh is never called, so there is
      // no unbalanced refresh bracket.
      if (MessageBox.Show(Subject, Localization.Properties.Resources.EditCommand_ClearGalleryQuestion, Localization.Properties.Resources.AssignPreviews_ClearGallery, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
        return;

      var list = (ShellListView)Subject;
      list.BeginUpdateRefresh();
      var items = list.SelectedShellItems.ToList();

      // Scene material items need no database refresh; every selected item is cleared and its
      // GalleryCount reset to null so it is recomputed later.
      if (list.TreeView?.Type == Prinotix.Configuration.AssetCategory.SceneMaterials)
      {
        var dbItems = items.Cast<IDataBaseItem>().ToList();
        PluginContext.DataBase.RemoveGalleryShortCuts(dbItems);

        foreach (var item in items)
        {
          var data = item.ItemData;
          data.GalleryCount = null;
        }
      }
      else
      {
        // Names can repeat in the returned rows, so they are grouped case-insensitively and the
        // first row per name wins; an item whose name has no row keeps its current data.
        var dbitems = PluginContext.DataBase.GetFilesItemData(items, true);

        if (dbitems?.Any() == true)
        {
          var dataMap = dbitems
            .GroupBy(dt => dt.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

          foreach (var item in items)
          {
            if (dataMap.TryGetValue(item.Name, out var dbItem))
            {
              item.SetItemData(dbItem, false);
            }
          }
        }

        // Items with a known zero gallery count are removed here. They therefore skip both the
        // database call and the cache removal below.
        items.RemoveAll(item => item.ItemData.GalleryCount == 0);
        {
          var dbItems = items.Cast<IDataBaseItem>().ToList();
          PluginContext.DataBase.RemoveGalleryShortCuts(dbItems);

          foreach (var item in items)
          {
            var data = item.ItemData;
            data.GalleryCount = null;
          }
        }
      }
      list.CacheThread.RemoveFromCache(items);
      list.EndUpdateRefresh();
      list.Invalidate(list.Bounds);
    }

    public override void UpdateState(bool fastLook = false)
    {
      base.UpdateState(fastLook);

      if (Enabled)
      {
        var list = (ShellListView)Subject;
        if (list.SelectedIndices.Count == 0)
        {
          Enabled = false;
          return;
        }

        if (list.TreeView?.Type == Prinotix.Configuration.AssetCategory.SceneMaterials)
        {
          // Only the first chunk of 250 selected items is checked, so a large selection is enabled
          // only if one of its first 250 has gallery files.
          var selectedItems = list.SelectedShellItems.ToList().Chunk(250).ToList();
          Enabled = selectedItems[0].Any(item => item.ItemData.GalleryCount > 0);
        }
        else
        {
          var selectedItems = list.SelectedShellItems.ToList();
          // If no selected item is initialised, there is no reliable gallery count to test and the
          // command stays disabled.
          if (!selectedItems.Any(itm => itm.ItemData.IsInit))
          {
            Enabled = false;
            return;
          }

          Enabled = selectedItems.Any(item => item.ItemData.GalleryCount > 0);
          if (Enabled)
          {
            return;
          }

          // any galleries?
          var items = selectedItems.Chunk(250).ToList()[0].Where(itm => !itm.ItemData.IsInit).Select(itm => itm.Name).ToList();
          // Falls back to a database lookup of gallery file counts for uninitialised items, again
          // limited to the first 250 selected.
          var dbitems = PluginContext.DataBase.GetFilesItemData(items);
          Enabled = dbitems?.Any(item => item.NumGalleryFiles > 0) == true;
        }
      }
    }
  }
}
