/*
 * Builds the data for copying, and for cutting through its subclass, as two data objects. One goes
 * to the system clipboard with file paths as text and a file drop. The other is stored in
 * PluginContext.DataObject for in-app paste and carries DragData. Both get a "Preferred
 * DropEffect" stream built from the copy flag, so a later paste can tell a copy from a move. For
 * list selections it also records, per asset category, the first non-empty description and the
 * distinct categories of the copied items in the static Data map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;
using JetBrains.Annotations;

namespace Prinotix.Manager.Commands
{
  public class Copy : EditCommand
  {
    /// <summary>
    /// Metadata captured from the last list copy in a category, kept alongside the data object
    /// rather than inside it.
    /// </summary>
    public struct AdditionalData(string description, CategoriesData[] categories)
    {
        public string Description { get; } = description;
        public CategoriesData[] Categories { get; } = categories;
    }

    public Copy([NotNull] Product.Plugin plugin, ShellListView control, CommandNames name = 0)
      : base(plugin, control, name)
    {
      Caption = Localization.Properties.Resources.Common_Copy;
      if (name == 0)
      {
        Name = CommandNames.EditCommands_CopyCommand;
      }

      ShortcutKeys = Keys.C | Keys.Control;
    }

    /// <summary>
    /// Static and keyed by asset category, so each copy from a list overwrites the entry for that
    /// category for all instances.
    /// </summary>
    public static Dictionary<AssetCategory, AdditionalData> Data { get; } = new();

    public override void Execute()
    {
      UpdateState();
      if (!Enabled)
        return;

      Execute(true);
    }

    public override void UpdateState(bool fastLook = false)
    {
      if (!HasSelection(out var selectedItem, out var selectedListItem))
      {
        Enabled = false;
      }
      else
      {
        // A tree selection qualifies unless it is a scene material folder; in a list view, any
        // selected list item is enough.
        Enabled = selectedItem != null && selectedItem is not SceneMaterialFolder ||
          Subject is ShellListView && selectedListItem != null;

        // In a list view showing a VrMat material library, copying is disabled even with items
        // selected.
        if (Enabled && selectedListItem != null && Subject is ShellListView && selectedItem is MaterialLibrary matLib && matLib.Type == MatLIbType.VrMat)
          Enabled = false;
      }
    }

    private void GetDataObjects(
      out DataObject dataObject,
      out DataObject clipBoardDataObject)
    {
      dataObject = null;
      clipBoardDataObject = null;

      if (!HasSelection(out var selectedItem, out var selectedListItem))
        return;

      if (Subject is TreeviewAsset)
      {
        // Scene material folders produce no data at all, so Execute sets nothing and leaves the
        // clipboard alone.
        if (selectedItem == null || selectedItem is SceneMaterialFolder)
          return;

        dataObject = new DataObject();
        var dragData = new DragData(selectedItem, null, true);
        dataObject.SetData(dragData);

        // Only rooted paths are put on the system clipboard as a file drop; other tree items exist
        // only in the in-app data object.
        if (AssetPath.IsPathRooted(selectedItem.Name))
        {
          clipBoardDataObject = new DataObject();
          clipBoardDataObject.SetData(DataFormats.FileDrop, new[] { selectedItem.Name });
          dataObject.SetData(DataFormats.Text, selectedItem.Name);
          clipBoardDataObject.SetData(DataFormats.Text, selectedItem.Name);
        }
      }
      else if (Subject is ShellListView list)
      {
        dataObject = new DataObject();
        var items = list.SelectedShellItems.OfType<ListViewItem>().ToList();

        FolderBase folder = null;
        if (list.CurrentNode is FolderBase nodeFolder)
        {
          folder = nodeFolder;
        }
        else if (list.CurrentFolder != null)
        {
          // Without a folder node, the list's current file system folder is wrapped as the drag
          // source. With neither, no DragData is set.
          folder = new SystemFolder(list.CurrentFolder);
        }

        if (folder != null)
        {
          var dragData = new DragData(folder, items, true);
          dataObject.SetData(dragData);
        }

        var hdrops = items.Select(itm => itm.Name).ToArray();
        var text = string.Join(Environment.NewLine, hdrops);
        dataObject.SetData(DataFormats.Text, text);

        // Items inside a material library get text only, with no file drop and no clipboard
        // object, so they cannot be pasted outside the application.
        if (list.CurrentNode is not MaterialLibrary)
        {
          dataObject.SetData(DataFormats.FileDrop, hdrops);
          clipBoardDataObject = new DataObject();
          clipBoardDataObject.SetData(DataFormats.Text, text);
          clipBoardDataObject.SetData(DataFormats.FileDrop, hdrops);
        }

        if (list.TreeView?.Type is { } treeviewType)
        {
          var dbItems = items.Cast<ListItemBase>().ToArray();
          // For example, if items A and B have descriptions "" and "Oak", the description is
          // "Oak"; categories from all items are merged and duplicates removed.
          var description = dbItems.FirstOrDefault(itm => !string.IsNullOrEmpty(itm?.ItemData?.Description))?.ItemData?.Description ?? string.Empty;
          var categories = new List<CategoriesData>();
          foreach (var dbItem in dbItems)
          {
            if (dbItem?.ItemData?.Categories?.Length > 0)
              categories.AddRange(dbItem.ItemData.Categories);
          }

          categories = categories.Distinct().ToList();
          Data[treeviewType] = new AdditionalData(description, categories.ToArray());
        }
      }
    }

    protected void Execute(bool copyEffect)
    {
      GetDataObjects(out var dataObject, out var clipBoardDataObject);
      var stream = DragDropData.GetDropEffectStream(copyEffect);
      if (clipBoardDataObject != null)
      {
        try
        {
          // Clipboard access can throw when another process holds it; that failure is swallowed so
          // the in-app copy below still happens.
          Clipboard.Clear();
          clipBoardDataObject.SetData("Preferred DropEffect", stream);
          Clipboard.SetDataObject(clipBoardDataObject, true);
        }
        catch (Exception)
        {
          // ignored
        }
      }

      if (dataObject == null)
        return;

      dataObject.SetData("Preferred DropEffect", stream);
      // Paste reads this stored object rather than the system clipboard.
      PluginContext.DataObject = dataObject;
      PluginContext.DataObject.SetData("Preferred DropEffect", stream);
    }
  }
}
