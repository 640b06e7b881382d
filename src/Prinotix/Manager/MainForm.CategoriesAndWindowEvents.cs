/*
 * Implements the parts of the main manager window that assign, remove, browse and filter asset
 * categories, plus a few window-level handlers. StatusDataPanel_ManageCategories is the entry
 * point: it detaches the list's change handlers, then runs one ManageType branch, restores the
 * selection by name and reattaches the handlers. The Dialog, Assign and Remove branches call
 * AddCategories and RemoveCategories, which write to the database either row by row or as
 * simulated drag-and-drop for materials. Each of these branches then refreshes the database cache,
 * the item data and the status panel. DrawControl, ApplayIni and the resize and activation
 * handlers cover window painting, restoring settings and focus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.Drawing;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using static Prinotix.Manager.Assets.Tracking.Utility;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;
using Prinotix.MaxBindings;
using Prinotix.Thumbnail.InteractiveRender;
using VelroRen.Core.Types;
using AssetFilters = Prinotix.Manager.AssetFilters;

namespace Prinotix.Manager
{

    public sealed partial class MainForm : MainFormBase
    {
        /// <summary>
        /// Dispatches on type to the dialog, assign, remove, navigate or filter branch for the
        /// selected list items. categories is read only by Assign, Remove, Navigate and Filter;
        /// Dialog builds its own set from the database.
        /// </summary>
        private void StatusDataPanel_ManageCategories(Control control, IEnumerable<AssetFilters.Category> categories, StatusData.ManageType type)
        {
            {
                CurrentCategoryInfo.FilterPanelCategory?.TextBoxFilter.Reset();
                var selItems = ExplorerFilesList.SelectedShellItems;
                // Names are captured before anything changes so the same items can be selected
                // again at the end, after the list may have been rebuilt.
                var selStrings = selItems.Select(item => item.Name).ToArray();
                
                // Dialog, Assign and Remove act on the selection, so with nothing selected they
                // return here, before the event handlers are detached.
                if (ExplorerFilesList.SelectedIndices.Count <= 0)
                {
                    if (type == StatusData.ManageType.Dialog || type == StatusData.ManageType.Assign || type == StatusData.ManageType.Remove)
                    {
                        return;
                    }
                }
                
                // Detached so the list's item and control updates made during the operation do not
                // fire these handlers; every path that gets past this point reattaches them.
                ExplorerFilesList.ItemsChanged -= ListView_ItemsChanged;
                ExplorerFilesList.InitItemControls -= ListView_InitItemControls;
                
                switch (type)
                {
                    case StatusData.ManageType.Dialog:
                    {
                        if (ExplorerFilesList.SelectedIndices.Count <= 0)
                            return;

                        // Builds a tri-state map of category ID to check state across all selected
                        // items, reading the database in chunks of ADD_FILES_PORTION items.
                        Dictionary<long, CheckState> favorDictionary = new Dictionary<long, CheckState>();
                        bool firstChunk = true;
                        foreach (var filesChunk in selItems.Chunk(ADD_FILES_PORTION))
                        {
                            var chunkDictionary = new Dictionary<long, CheckState>();
                            FillCategoriesData(filesChunk.ToList(), chunkDictionary);
                            // A category seen in earlier chunks but missing from this chunk does
                            // not cover every item, so it becomes Indeterminate.
                            foreach (var id in favorDictionary.Keys.Except(chunkDictionary.Keys).ToList())
                                favorDictionary[id] = CheckState.Indeterminate;
                            // A chunk's state is kept only on the first chunk or when the category
                            // was Checked so far. Example: category 5 is Checked in both chunks
                            // and stays Checked; 7 is Checked only in chunk one and becomes
                            // Indeterminate; 9 first appears in chunk two, finds no earlier entry
                            // and is Indeterminate.
                            foreach (var entry in chunkDictionary)
                                favorDictionary[entry.Key] = firstChunk || (favorDictionary.TryGetValue(entry.Key, out var state) && state == CheckState.Checked)
                                    ? entry.Value
                                    : CheckState.Indeterminate;
                            firstChunk = false;
                        }

                        // The tree's context menu is saved here and put back once the dialog
                        // closes, since the dialog is given the same tree view.
                        var contextMenu = CurrentCategoryInfo.CatTreeView.ContextMenuStrip;
                        CategoriesForm pluginsForm = new CategoriesForm(favorDictionary, CurrentCategoryInfo.CatTreeView);
                        
                        DialogResult result = pluginsForm.ShowModal(this);
                        this.SuspendDrawing();

                        CurrentCategoryInfo.CatTreeView.ContextMenuStrip = contextMenu;
                        // Cancelled, or confirmed with nothing to add or remove. A confirmed
                        // dialog still resets the items' data and refreshes the category filter.
                        // In both cases the handlers are reattached and the selection is
                        // reprocessed here, because this path returns early.
                        if (result != DialogResult.OK || (pluginsForm.RemoveCategories.Length == 0 && pluginsForm.AddCategories.Length == 0))
                        {
                            if (result == DialogResult.OK)
                            {
                                ExplorerFilesList.ResetItemsData(selItems);
                                UpdateFilterCategories(true);
                            }

                            ExplorerFilesList.ItemsChanged += ListView_ItemsChanged;
                            ExplorerFilesList.InitItemControls += ListView_InitItemControls;
                            ListView_SelectionComplete(ExplorerFilesList, EventArgs.Empty);
                            
                            InitRecentAssetsNode();
                            
                            this.ResumeDrawing(true);

                            return;
                        }

                        this.ResumeDrawing(false);
                        
                        // Additions run before removals. RemoveCategories may empty selItems, and
                        // AddCategories needs the full list.
                        if (pluginsForm.AddCategories.Length > 0)
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            Cursor.Show();
                            AddCategories(pluginsForm.AddCategories, selItems);
                        }

                        if (pluginsForm.RemoveCategories.Length > 0)
                            RemoveCategories(pluginsForm.RemoveCategories, selItems);

                        // The database cache is refreshed before the item data is reloaded, so
                        // RefreshSelectedItemsData reads the new assignments.
                        PluginContext.DataBase.GetDbService().UpdateCache();
                        RefreshSelectedItemsData(); 
                        
                        // Filter data is rebuilt only when something was removed. Filters are
                        // re-applied only when nothing was removed and category filtering is
                        // active.
                        var updateFilterData = pluginsForm.RemoveCategories.Length > 0;
                        UpdateFilterCategories(updateFilterData);
                        
                        var allItems = ExplorerFilesList.GetAllItems(true);
                        StatusDataPanel.UpdateData(allItems.ToArray(), StatusData.StatusPanel.All, false);
                        if (!updateFilterData && PluginContext.Config.AssetFilters.IsFilterCategories())
                            ApplyFilters();
                        break;
                    }
                    
                    case StatusData.ManageType.Assign:
                    {
                        if (ExplorerFilesList.SelectedIndices.Count <= 0)
                            return;

                        var categoryIds = categories.Select(cat => cat.ID).ToArray();
                        AddCategories(categoryIds, selItems);
                        PluginContext.DataBase.GetDbService().UpdateCache();
                        RefreshSelectedItemsData();
                        
                        var allItems = ExplorerFilesList.GetAllItems(true);
                        StatusDataPanel.UpdateData(allItems.ToArray(), StatusData.StatusPanel.All, false);
                        break;
                    }
                    
                    case StatusData.ManageType.Remove:
                    {
                        if (ExplorerFilesList.SelectedIndices.Count <= 0)
                            return;

                        ExplorerFilesList.SuspendDrawing();
                        this.SuspendDrawing();

                        // Drawing of both the list and the form is held off during the database
                        // writes and item removal, then resumed without a repaint; the handlers
                        // reattached below finish the refresh.
                        var categoryIds = categories.Select(cat => cat.ID).ToArray();
                        RemoveCategories(categoryIds, selItems);
                        PluginContext.DataBase.GetDbService().UpdateCache();
                        RefreshSelectedItemsData();

                        this.ResumeDrawing(false);
                        ExplorerFilesList.ResumeDrawing(false);
                        
                        var allItems = ExplorerFilesList.GetAllItems(true);
                        StatusDataPanel.UpdateData(allItems.ToArray(), StatusData.StatusPanel.All, false);
                        break;
                    }
                    
                    case StatusData.ManageType.Navigate:
                    {
                        // Each ID is looked up in the category tree. IDs with no node are skipped,
                        // and AddUnique keeps a node that occurs twice from being selected twice.
                        long[] categoryIds = categories.Select(cat => cat.ID).ToArray();
                        var folders = new List<ShellTreeNode>();

                        foreach (var id in categoryIds)
                        {
                            var folder = CurrentCategoryInfo.CatTreeView.FindNode(id);
                            if (folder != null)
                                folders.AddUnique(folder);
                        }

                        // The tree's list view refresh is wrapped around clearing and reselecting
                        // nodes so it updates once, not once per node change.
                        CurrentCategoryInfo.CatTreeView.ListView?.BeginUpdateRefresh();
                        CurrentCategoryInfo.CatTreeView.ClearSelectedNodes();
                        CurrentCategoryInfo.CatTreeView.SelectNodes(folders.ToArray(), true, TreeViewAction.ByKeyboard);
                        CurrentCategoryInfo.CatTreeView.ListView?.EndUpdateRefresh(false);
                        break;
                    }

                    case StatusData.ManageType.Filter:
                    {
                        // Material-library categories and the rest go into two separate filter
                        // sets.
                        AssetFilters.Category[] dirCategories = categories.Where(cat => cat.Type != DirectoryType.MaterialLibrary).Select(cat => cat).ToArray();
                        AssetFilters.Category[] matCategories = categories.Where(cat => cat.Type == DirectoryType.MaterialLibrary).Select(cat => cat).ToArray();
                        
                        // Existing opened-category filters of both kinds are cleared first, so the
                        // new selection replaces them instead of adding to them.
                        PluginContext.Config.AssetFilters.ClearFilters(AssetFilter.OpenedCategories | 
                                                                       AssetFilter.OpenedMaterialCategories);
                        PluginContext.Config.AssetFilters.SelectedCategories = dirCategories;
                        PluginContext.Config.AssetFilters.SelectedMaterials = matCategories; 
                        ApplyFilters();
                        break;
                    }
                }
                
                // Items are matched by name, so every list item sharing a captured name is
                // selected again.
                if (selStrings.Length > 0)
                {
                    foreach (ListItemBase item in ExplorerFilesList.GetAllItems(true).ToArray())
                    {
                        if (selStrings.Contains(item.Name))
                        {
                            item.Selected = true;
                        }
                    }
                }
                

                ExplorerFilesList.ItemsChanged += ListView_ItemsChanged;
                ExplorerFilesList.InitItemControls += ListView_InitItemControls;
                // Called directly so the selection-dependent UI catches up with the selection
                // rebuilt above.
                ListView_SelectionComplete(ExplorerFilesList, EventArgs.Empty);
                ExplorerFilesList.Invalidate();
            }
        }

        /// <summary>
        /// Unlinks the selected items from each category ID. If the shown category folder is among
        /// those IDs, the items are also taken out of the view.
        /// </summary>
        private void RemoveCategories(long[] categories, List<ListItemBase> selItems)
        {
            // The IDs are joined for the SQL IN list; for example [3, 8] becomes "3,8", giving
            // IN(3,8).
            var categoriesStr = string.Join(",", categories);
            
            if (CurrentCategoryInfo.CatTreeView.Type == AssetCategory.Materials)
            {
                foreach (var materialListItem in selItems.OfType<MaterialListItem>().ToArray())
                {
                    // For materials, one DELETE per item removes its rows under any of the given
                    // parent categories.
                    var dataItemId = PluginContext.DataBase.GetMaterialDataItemID(materialListItem);
                    var query = $"DELETE FROM {Tables.material} WHERE {Column.ParentId} IN({categoriesStr}) " +
                                $" AND {Column.MaterialDataId}={dataItemId}";
                    PluginContext.DataBase.UpdateTable(query);
                }
            }
            else
            {
                var names = selItems.Select(itm => itm.Name).ToList();
                
                foreach (long categoryId in categories)
                {
                    // Each category's directory type is read so that AiFavorites directories are
                    // passed to RemoveShortCuts as collections.
                    var dirType = PluginContext.DataBase.GetDbService().GetValue<long>(
                        string.Format("SELECT {0} FROM {1} WHERE {2}={3}", Column.DirectoryType, Tables.directory, Column.ID, categoryId), Column.DirectoryType);
                    var isCollection = dirType == (int)DirectoryType.AiFavorites;

                    PluginContext.DataBase.GetDbService().RemoveShortCuts(names, categoryId, isCollection);
                }
            }

            // Further work is done only when a Favorites node is among the selected tree nodes and
            // at least one category was removed.
            if (!ActiveTreeView.SelectedNodes.Any(node => node is Favorites) || categories.Length == 0)
                return;
            
            Favorites favoritesNode = ActiveTreeView.SelectedNode as Favorites;
            if (ActiveTreeView.SelectedNodes.Length == 1)
            {
                if ((favoritesNode != null && !favoritesNode.Flags.HasFlag(NodeFlags.RecentAssets)) || ActiveTreeView.SelectedNode.Nodes.Count == 0)
                {
                    // The items are taken off the list only when the single selected folder is
                    // itself one of the categories just removed, since they no longer belong to
                    // the folder on screen.
                    if (ActiveTreeView.SelectedNode is FolderBase node && categories.Contains(node.DbIndex) && selItems.Count > 0)
                    {
                        ListView listView = selItems.FirstOrDefault(item => item is not null && item.ListView is not null)?.ListView;
                        listView?.BeginUpdate();
                        if (listView is not null)
                        {
                            listView.SuspendDrawing();
                        }
                        try
                        {
                            // Every item in selItems is removed, so the RemoveAll below leaves the
                            // caller's list empty.
                            var removeItems = new List<ListItemBase>();
                            foreach (ListItemBase item in selItems)
                            {
                                removeItems.Add(item);
                                item.Remove();
                            }

                            // Remove items in "selItems" that were actually removed from the ListView.
                            selItems.RemoveAll(item => removeItems.Contains(item));
                        }
                        finally
                        {
                            if (listView is not null)
                            {
                                listView.ResumeDrawing(false);
                            }
                            // EndUpdate sits in finally, so list updates are resumed even if
                            // removing an item throws.
                            listView?.EndUpdate();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Links the selected items to each category ID: shortcuts by name for ordinary categories,
        /// simulated drops for materials.
        /// </summary>
        private void AddCategories(long[] categories, List<ListItemBase> selItems)
        {
            foreach (var categoryId in categories)
            {
                FolderBase folderNode = CurrentCategoryInfo.CatTreeView.FindNode(categoryId);
                if (CurrentCategoryInfo.CatTreeView.Type == AssetCategory.Materials)
                {
                    // For material trees, the target folder's drag-drop handler does the work, as
                    // if the items had been dropped on it.
                    var dragDropHandler = DragDropHandler.GetDragDropHandler(CurrentCategoryInfo.CatTreeView, folderNode);
                    var itemsByMaterialLibrary = new Dictionary<IMaterialLibrary, List<ListViewItem>>();
                    // The foreach casts each item to MaterialListItem and throws
                    // InvalidCastException for any other item. Items are grouped by their parent
                    // library because each DragData carries a single source node.
                    foreach (MaterialListItem item in selItems)
                    {
                        var libraryKey = item.ParentNode;
                        if (!itemsByMaterialLibrary.ContainsKey(libraryKey))
                        {
                            itemsByMaterialLibrary.Add(libraryKey, new List<ListViewItem>{item});
                            continue;
                        }

                        itemsByMaterialLibrary[libraryKey].Add(item);
                    }

                    foreach (var entry in itemsByMaterialLibrary)
                    {
                        var data = new DragData((ShellTreeNode)entry.Key, entry.Value, true);
                        var dragDataObject = new DataObject();
                        dragDataObject.SetData(data);
                        
                        // A group is dropped only if the handler accepts it as a drop target;
                        // otherwise it is skipped.
                        if (dragDropHandler.IsValidDropTarget(dragDataObject))
                            dragDropHandler.HandleDrop(dragDataObject);
                    }
                }
                else
                {
                    var names = selItems.Select(item => item.Name).ToList();
                    PluginContext.DataBase.GetDbService().AddShortCuts(categoryId, names);
                }
            }
        }

        /// <summary>
        /// Fills itemFavorsDictionary with one entry per category used by any of selItems. It is
        /// Checked when the category's count equals the number of items and Indeterminate when it
        /// is smaller.
        /// </summary>
        private void FillCategoriesData(List<ListItemBase> selItems, Dictionary<long, CheckState> itemFavorsDictionary)
        {
            using (DataTable dataTable = PluginContext.DataBase.GetCategoriesData(selItems, CurrentTreeView.Type, -1, true))
            {
                string idColumn = $"{Column.Category}{Column.ID}";
                if (dataTable == null || dataTable.Rows.Count <= 0)
                    return;

                foreach (DataRow dataTableRow in dataTable.Rows)
                {
                    // Rows with a null category ID are ignored.
                    long? categoryId = dataTableRow.Field<long?>(idColumn);
                    if (categoryId.HasValue)
                    {
                        var groupCount = dataTableRow.Field<long>($"{Tables.filedata}Count");
                        // An existing entry is never reset to Checked, but it can still be lowered
                        // to Indeterminate below.
                        if (!itemFavorsDictionary.ContainsKey(categoryId.Value))
                            itemFavorsDictionary[categoryId.Value] = CheckState.Checked;

                        // For example, with 10 items and a filedata count of 7, the category is on
                        // only some of them and becomes Indeterminate.
                        if (groupCount < selItems.Count)
                            itemFavorsDictionary[categoryId.Value] = CheckState.Indeterminate;
                    }
                }
            }
        }

        /// <summary>
        /// Paints a snapshot of control straight onto the whole window's device context, non-client
        /// area included.
        /// </summary>
        private void DrawControl(Control control)
        {
            IntPtr ptr = User32.GetWindowDC(Handle);
            if (ptr != IntPtr.Zero)
            {
                using (var g = Graphics.FromHdc(ptr))
                {
                    //create a new bitmap out of control pixels
                    var bitmap = new Bitmap(control.Width, control.Height);
                    Rectangle rect = control.Bounds;
                    rect.Location = new Point(0, 0);
                    control.DrawToBitmap(bitmap, rect);
                        
                    //compensate for the borders around the form
                    Rectangle rect1 = Bounds;
                    // The border offset is the distance from the window's outer corner to the
                    // client origin; a window at (100,100) with its client origin at (108,131)
                    // gives (8,31).
                    Point pt = PointToScreen(ClientRectangle.Location);
                    Point borders = new Point(pt.X - rect1.X, pt.Y - rect1.Y);
                        
                    //draw the bitmap on the form
                    Rectangle rect2 = control.Bounds;
                    // The control's location is mapped through screen coordinates into form client
                    // coordinates, then shifted by the borders into window coordinates.
                    Point pt2 = PointToClient(control.Parent.PointToScreen(control.Location));
                    rect2.Location = pt2;
                    rect2.Offset(borders.X, borders.Y);
                        
                    using(bitmap)
                        g.DrawImage(bitmap, rect2);
                }
                // The device context is released after the Graphics object using it has been
                // disposed.
                User32.ReleaseDC(Handle, ptr);
            }
        }

        /// <summary>
        /// Column widths are refitted once the resize ends; this is skipped while IsDragHeader is
        /// set.
        /// </summary>
        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
            if (IsDragHeader)
                return;

            CurrentList.FitColumns(false);
            CurrentList.Invalidate();
        }

        /// <summary>
        /// Restores size, location, selected tabs and rendering options from the configuration,
        /// then updates the tool strip and plugin customization.
        /// </summary>
        private void ApplayIni()
        {
            Size = PluginContext.Config.FormSettings.FormSize;
            Location = PluginContext.Config.FormSettings.FormLocation;
            _PanelSwichTab.SelectedIndex = PluginContext.Config.FormSettings.CurrentPage;
            _CategoryTabs.SelectedIndex = PluginContext.Config.Explorer.Explorer3DTab;
            if (PluginContext.Config.Preferences.HideHeaderLogo)
                HideHeaderPanel();

            if (Prinotix.Product.IsMaterialSupport(PluginContext.Plugin))
            {
                // The preview size falls back to 88 when Properties or Preferences is null.
                RenderMaterial.PreviewRenderSize = PluginContext.Config.Properties?.Preferences?.MaterialPreviewSize ?? 88;
                RenderMaterial.DisableRenderMaterial = PluginContext.Config.Explorer.DisableMatInteractiveRendering;
            }

            Render3D.Disable3dInteractiveRendering = PluginContext.Config.Explorer.Disable3dInteractiveRendering;

            AssetUtility.RefreshState = PluginContext.Config.Properties.Preferences.RefreshStart ? AssetsRefresh.FullRefresh : AssetsRefresh.None;
            FilterSimilarObjects.LoadPersistedTextSimilarity(PluginContext.Config.Preferences);

            UpdateToolStripItems();
            CustomizePlugin();
            // Dark theme is turned on in the saved preferences, the form and ColorTheme alike,
            // whatever was loaded.
            PluginContext.Config.Preferences.UseDarkTheme = UseDarkTheme = ColorTheme.UseDarkTheme = true;
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Notification callbacks are started again if MaxNotifications reports being disposed.
            if(MaxNotifications.IsDisposed)
                MaxNotifications.Instance.StartCallBacks();
            // Scene material changes are handled when _sceneMaterialsUpdated is set, before focus
            // returns to the current list.
            if (_sceneMaterialsUpdated)
                SceneMaterialsChanged();
            CurrentList.Select();
        }

        private void MainForm_Deactivate(object sender, EventArgs e)
        {
        }
    }
}
