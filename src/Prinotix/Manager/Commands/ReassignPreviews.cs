/*
 * Re-runs preview assignment for the selected list items after confirmation. It first strips
 * gallery files that MaxScript reports it can import as bitmaps, then calls the base auto-assign
 * Execute. RemoveGalleryImages resets gallery counts and thumbnail files, updates the database
 * cache and invalidates thumbnails only for the items it changed. ConfigureForm puts new previews
 * first in the assign dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.IO;
using Prinotix.Manager.Assets.AssignPreviews;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Thumbnail;
using JetBrains.Annotations;

namespace Prinotix.Manager.Commands
{
  internal class ReassignPreviews : AutoAssignPreviews
  {
    /// <summary>
    /// With 19 items the form starts automatically; with 20 or more the user must start it.
    /// </summary>
    private const int DialogThreshold = 20;

    public ReassignPreviews([NotNull] Product.Plugin plugin, Control control)
      : base(plugin, control, CommandNames.AssignPreviews_Reassign)
    {
      Caption = Localization.Properties.Resources.AssignPreviews_Reassign;
    }

    public override void Execute()
    {
      UpdateState();
      if (!Enabled)
        return;

      if (MessageBox.Show(Subject, Localization.Properties.Resources.EditCommand_ReassignPreviewsQuestion, Localization.Properties.Resources.AssignPreviews_Reassign, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;

      var list = (ShellListView)Subject;
      var items = list.SelectedShellItems.ToList();

      // Must run before base.Execute, so the new assignment does not see the old images.
      RemoveGalleryImages(list, items);
      base.Execute();
    }

    protected override void ConfigureForm(
      AutoAssignPreviewForm form, int itemsCount)
    {
      form.SetAutoStart(itemsCount < DialogThreshold);
      form.SetInsertPreviewsFirst(true);
    }

    private void RemoveGalleryImages(ShellListView list, IEnumerable<ListItemBase> items)
    {
      var db = PluginContext.DataBase;
      if (db == null)
        return;

      var updatedItems = new List<ListItemBase>();
      var category = list.TreeView?.Type ?? AssetCategory.None;
      var allowedExtensions = new HashSet<string>(GetDefaultProcessExtensions(category), StringComparer.OrdinalIgnoreCase);
      foreach (var item in items)
      {
        // Items without a positive database index have no stored gallery to clear.
        if (item is not IDataBaseItem dataBaseItem || dataBaseItem.DbIndex <= 0)
          continue;

        // Material items are not files, so they skip the existence and extension checks.
        if (item is not MaterialListItem && !FileEx.Exists(item.Name))
          continue;

        // An empty extension set for the category means any extension is accepted.
        if (item is not MaterialListItem && allowedExtensions.Count > 0 && !allowedExtensions.Contains(AssetPath.GetExtension(item.Name)))
          continue;

        item.ItemData.GalleryCount = null;
        var galleryFiles = item.ItemData.GetGallery();
        // Only gallery files accepted by OnCanImportBitmap are removed; other gallery entries
        // stay, and items without any such files are left unchanged.
        var filesToRemove = galleryFiles?.Where(@file => MaxScript.OnCanImportBitmap(@file)).ToList();
        if (filesToRemove is not { Count: > 0 })
          continue;

        db.RemoveGalleryShortCuts([dataBaseItem], filesToRemove);
        item.ItemData.GalleryCount = null;
        item.ItemData.ThumbFile = string.Empty;
        updatedItems.Add(item);
      }

      if (updatedItems.Count == 0)
        return;

      // The cache update and thumbnail invalidation happen once for all changed items, and are
      // skipped entirely when nothing changed.
      db.GetDbService()?.UpdateCache();
      list.CacheThread?.InvalidateThumbnails(updatedItems);
    }

    public override void UpdateState(bool fastLook = false)
    {
      base.UpdateState(fastLook);

      if (Enabled && Subject is ShellListView list && list.SelectedIndices.Count == 0)
      {
        Enabled = false;
      }
    }
  }
}
