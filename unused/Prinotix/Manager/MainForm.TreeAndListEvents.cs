/*
 * Wires the category tree views and the explorer file list into the main form and reacts to their
 * events. InitTreeView builds one tree per category tab, hooks its rename, move, node-change, key
 * and menu events, and stores a CategoryInfo per tree type; those handlers push renames and
 * removals into CommonProperties.TreeNodesData. Navigation in the list passes through
 * ExplorerFilesListBeforeNavigate, which cancels while a search is running and re-navigates from
 * the search's Completed handler; OnNavigationComplete then updates the address box, icon and
 * notification callbacks. List label edits rename files or materials on disk with their dependent
 * files, then pass the new names to MaxScript.
 */
namespace Prinotix.Manager
{
    using Prinotix.Classes.Extensions;
    using Prinotix.Forms;
    using Prinotix.Forms.ShellControls;
    using Prinotix.IO;
    using Prinotix.IO.Shell;
    using Prinotix.Manager.Assets;
    using Prinotix.Manager.Assets.Dependents;
    using Prinotix.Manager.Commands;
    using Prinotix.Manager.Finder;
    using Prinotix.Manager.Settings.History;
    using Prinotix.Manager.ShellControls;
    using Prinotix.MaxBindings;
    using Prinotix.MaxBindings.Plugin;
    using Prinotix.MaxOps;
    using Prinotix.Proxy;
    using Prinotix.WinApi.Window;
    using Microsoft.WindowsAPICodePack.Shell;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    public sealed partial class MainForm : MainFormBase
    {
        #region Initialize Panes

        /// <summary>
        /// Builds the tree for one tab at most once: the tab's Tag holds its TreeViewType, and when
        /// CategoryInfoDictionary already contains that type the method returns, so repeated calls
        /// add no second tree or second set of event hooks.
        /// </summary>
        private void InitTreeView(int index, TreeViewType type, Controls.ManagerContextMenu.TreeViewMenu treeMenu)
        {
            if (CategoryInfoDictionary.ContainsKey((TreeViewType)_CategoryTabs.TabPages[index].Tag))
            {
                return;
            }

            // Every tree created here is given the same ExplorerFilesList as its ListView.
            TreeviewAsset treeview = new TreeviewAsset(Plugin, type)
            {
                // Configuration: Setting options for the Explorer window
                UseSystemIcons = CommonProperties.IniSetting.Preferences.UseSystemIcons,
                AutoCollapse = CommonProperties.IniSetting.Preferences.AutoCollapse,
                ExpandSingleClick = CommonProperties.IniSetting.Preferences.FolderSingleClickOpen,
                AllowDrop = true,
                ListView = ExplorerFilesList
            };

            treeview.KeyUp += TreeViewKeyUp;
            treeview.NodesChanged += treeView_NodesChanged;
            treeview.NodeMove += treeView_NodeMove;
            treeview.AfterLabelEdit += treeView_AfterLabelEdit;
            treeview.OnBeforeDisplayNodeMenu += TreeView_OnDisplayMenu;

            // The tab page takes the tree's Name, and the same Name prefixes the ini keys read
            // below.
            _CategoryTabs.TabPages[index].Controls.Add(treeview);
            _CategoryTabs.TabPages[index].Name = treeview.Name;

            CategoryInfo catInfo = new CategoryInfo(treeview);
            // Keys are the tree name plus a suffix in the "3dExplorer" section, so a tree named X
            // reads "XImageSize" (default 256) and "XViewType" (default Details).
            catInfo.ImageSize = CommonProperties.IniSetting.GetSettings("3dExplorer", treeview.Name + "ImageSize", 256);
            ListViewType listviewType = (ListViewType)CommonProperties.IniSetting.GetSettings("3dExplorer", treeview.Name + "ViewType", (int)ListViewType.Details);
            treeview.ContextMenuStrip = treeMenu.Menu;
            catInfo.ListViewType = listviewType;
            _categoryInfo.Add(treeview.Type, catInfo);
        }

        private void TreeView_NodeMenuClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Allows the node menu only for root nodes: a sender that is not a TreeNode, or a node
        /// with Level above 0, cancels it.
        /// </summary>
        private void TreeView_OnDisplayMenu(object sender, CancelEventArgs e)
        {
            TreeNode node = sender as TreeNode;
            e.Cancel = node == null || node.Level > 0;
        }

        /// <summary>
        /// Validates and commits a node rename. A null node or null label, meaning the edit ended
        /// without change, only switches LabelEdit off; every exit path switches it off.
        /// </summary>
        void treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            TreeView treeView = (TreeView)sender;
            // A plain set of characters not allowed in file names, used with IndexOfAny; it is not
            // a regex.
            const string urlRegexStr = @"\/:*?""<>|";
            if ((e.Node != null) && (e.Label != null))
            {
                if (e.Label.IndexOfAny(urlRegexStr.ToCharArray()) > -1)
                {
                    Rectangle bounds = e.Node.Bounds;
                    // The tooltip lists the rejected characters separated by spaces, below the
                    // node, for 3000 ms, and the edit is cancelled.
                    toolTip1.Show("文件名不能包含以下任何字符: '" + string.Join(" ", urlRegexStr.ToCharArray()) + "'", treeView, new Point(bounds.X, bounds.Bottom), 3000);
                    e.CancelEdit = true;
                    treeView.LabelEdit = false;
                    return;
                }
            }
            else
            {
                // Stop editing without any changes.
                treeView.LabelEdit = false;
                return;
            }

            if (e.CancelEdit || e.Node == null || e.Label == null)
            {
                treeView.LabelEdit = false;
                return;
            }
            // Old and new paths share the directory of the node's Name and differ only in the last
            // segment: Name C:\a\b with Text b and label c maps C:\a\b to C:\a\c.
            string oldPath = AssetPath.Combine(Path.GetDirectoryName(e.Node.Name), e.Node.Text);
            string newPath = AssetPath.Combine(Path.GetDirectoryName(e.Node.Name), e.Label);
            NameMapping mapping = new NameMapping(oldPath, newPath);
            CommonProperties.TreeNodesData.Rename(mapping);

            // The address box is rewritten only when the renamed node is a Catalog currently shown
            // in the list, as the node's type name, a colon and the new label.
            if (e.Node is Catalog && ExplorerFilesList != null && e.Node.Equals(ExplorerFilesList.CurrentNode))
            {
                ExplorerNavigationPanel.AddressComboBox.Text = string.Format("{0}: {1}", e.Node.GetType().Name, e.Label);
            }
        }

        private void treeView_NodeMove(object sender, NodeMoveEventArgs e)
        {
            // A move is recorded as a rename from the event's old path to the node's current Name.
            NameMapping mapping = new NameMapping(e.OldPath, e.Node.Name);
            CommonProperties.TreeNodesData.Rename(mapping);
        }

        /// <summary>
        /// Keeps TreeNodesData in step with the tree: New calls GetFlag for the single node or for
        /// each node of the collection, Delete calls Remove with the node, Remove calls Delete with
        /// its Name and ignores a null node; other actions do nothing.
        /// </summary>
        private void treeView_NodesChanged(object sender, NodeCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case Operation.New:
                    if (e.NewNodes == null)
                    {
                        // single node:
                        CommonProperties.TreeNodesData.GetFlag(e.NewNode);
                    }
                    else
                    {
                        // add node collection:
                        foreach (ShellTreeNode treeNode in e.NewNodes)
                        {
                            CommonProperties.TreeNodesData.GetFlag(treeNode);
                        }
                    }
                    break;

                case Operation.Delete:
                    CommonProperties.TreeNodesData.Remove(e.OldNode);
                    break;

                case Operation.Remove:
                    if (e.OldNode == null)
                    {
                        break;
                    }

                    CommonProperties.TreeNodesData.Delete(e.OldNode.Name);
                    break;
            }
        }

        /// <summary>
        /// For TreeView rename to use shortcut.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewKeyUp(object sender, KeyEventArgs e)
        {
            // Nothing happens without a current tree or context menu, or while a label is being
            // edited; Delete is ignored when DisableDeleteKey is set.
            if (CurrentTreeView == null || CurrentTreeView.ContextMenuStrip == null || CurrentTreeView.LabelEdit)
            {
                return;
            }

            if (e.KeyData == Keys.Delete && CommonProperties.IniSetting.FilePathFinder.DisableDeleteKey)
            {
                return;
            }

            // Each item visited is enabled, and so is the command of a
            // ToolStripMenuItemWithCommand, before its shortcut is compared; the first item whose
            // ShortcutKeys equals KeyData runs its command and marks the key handled, and items
            // after it are not touched.
            foreach (ToolStripItem displayItem in CurrentTreeView.ContextMenuStrip.Items)
            {
                displayItem.Enabled = true;
                ToolStripMenuItemWithCommand item = displayItem as ToolStripMenuItemWithCommand;
                if (item == null)
                {
                    continue;
                }

                item.Command.Enabled = true;
                if (e.KeyData != item.ShortcutKeys)
                {
                    continue;
                }

                item.Command.Execute();
                e.Handled = true;
                break;
            }
        }

        /// <summary>
        /// Shows the wait cursor while resolving the address. A node matching e.Node in the current
        /// tree is selected and scrolled into view; without one, and when the explorer list is the
        /// current list, the list navigates directly to the node's shell folder.
        /// </summary>
        private void addressComboBox_Navigate(object sender, Prinotix.Forms.NavigateEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            TreeNode treenode = null;
            if ((e.Node != null) && (e.Node.NodeShell != null))
            {
                if (CurrentTreeView != null)
                {
                    treenode = CurrentTreeView.FindNodeByName(CurrentTreeView.Nodes, e.Node);
                    // SelectedNode is assigned even when no match was found, which sets it to
                    // null.
                    CurrentTreeView.SelectedNode = treenode;
                }
            }

            if ((treenode == null) && (CurrentList == ExplorerFilesList) && (ExplorerFilesList != null))
            {
                if ((e.Node != null) && (e.Node.NodeShell != null))
                {
                    ExplorerFilesList.Navigate(new SystemFolder(e.Node.NodeShell), true);
                }
            }
            else if (treenode != null)
            {
                treenode.EnsureVisibleFixScrolling();
            }

            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        #endregion

        #region ExplorerListView

        /// <summary>
        /// ensure the last path(cancelled path) will be refreshed again
        /// </summary>
        private void ExplorerFilesListBeforeNavigate(object sender, ShellControls.NavigateEventArgs e)
        {
            // While a search is busy, it is stopped with the target node and the navigation
            // cancelled; the Completed handler is removed before being added so it is attached
            // once, and it later navigates to the node the search cancelled.
            if ((_explorerSearchClass != null) && (_explorerSearchClass.IsBusy))
            {
                _explorerSearchClass.Stop(e.NextNode as FolderBase);

                _explorerSearchClass.Completed -= explorerSearchClass_CompletedBeforeNavigate;
                _explorerSearchClass.Completed += explorerSearchClass_CompletedBeforeNavigate;
                e.Cancel = true;
            }

            // Filter mode must be checked when navigation goes ahead with no next node, or when
            // the next node is neither Favorites nor flagged Pinned.
            bool requireCheckFilterMode = ((!e.Cancel) && (e.NextNode == null)) ||
                                          ((e.NextNode != null) && (!(e.NextNode is Favorites)) && (!e.NextNode.AdditionalFlags.HasAnyEnum(NodeFlags.Pinned)));

            UpdateSearch(false, requireCheckFilterMode, true);

            // update navigation registry
            if ((!e.Cancel) && (CurrentTreeView != null) && (CurrentTreeView.History != null) && (e.NextNode != null))
            {
                // Paths count as the same root unless both nodes belong to trees and those trees
                // differ; a null previous node or a node without a tree counts as the same root.
                bool isSameRoot = (e.PrevNode == null) ||
                                  ((e.NextNode.TreeView == null) ||
                                   (e.PrevNode.TreeView == null) ||
                                   (e.NextNode.TreeView == e.PrevNode.TreeView));

                PathInfo path = new PathInfo(e.NextNode, isSameRoot);
                // History records only navigations that go ahead to a non-null node on a tree that
                // has a History.
                CurrentTreeView.History.HistoryNavigate(ExplorerFilesList, e.PrevNode, path, e.SelectedIndices);
            }

            ExplorerNavigationPanel.SearchButton.Checked = false;
        }

        /// <summary>
        /// Refreshes the UI after the list finishes navigating: scrolls to the first item, shows
        /// the items' size, and fills the address box with the folder's ParsingName or, without a
        /// folder, the node's tooltip text.
        /// </summary>
        private void OnNavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            // Stop navigation GIF.
            if (animator != null)
            {
                animator.Stop();
            }

            if (ExplorerFilesList == null)
            {
                return;
            }

            if (ExplorerFilesList.Items.Count > 0)
            {
                ExplorerFilesList.EnsureVisible(0);
            }

            StatusPanelSize.Text = FormatItemsSize(ExplorerFilesList);
            if (ExplorerFilesList.CurrentFolder == null)
            {
                ExplorerNavigationPanel.AddressComboBox.Text = (e.CurrentNode == null) ? string.Empty : e.CurrentNode.ToolTipText;
            }
            else
            {
                ExplorerNavigationPanel.AddressComboBox.Text = ExplorerFilesList.CurrentFolder.ParsingName;
            }

            if ((e.CurrentNode != null) && (ExplorerFilesList.TreeView != null))
            {
                // The address icon is the node's image by ImageKey, falling back to the tree's own
                // ImageKey image when the node has none.
                Image nodeImage = ExplorerFilesList.TreeView.ImageList.Images[e.CurrentNode.ImageKey];

                if (nodeImage == null)
                {
                    nodeImage = ExplorerFilesList.TreeView.ImageList.Images[ExplorerFilesList.TreeView.ImageKey];
                }

                ExplorerNavigationPanel.AddressComboBox.PanelAddressIcon.BackgroundImage = nodeImage;
            }

            // Both list interaction callbacks are stopped on every navigation and restarted only
            // for material folders: TrackViewListViewInteraction for SceneMaterialLibrary and
            // MaterialEditorLibrary, ModPanelListViewInteraction for SelectedMaterialsLibrary.
            MaxNotifications.Instance.StopCallBack(NotificationCode.ModPanelListViewInteraction);
            MaxNotifications.Instance.StopCallBack(NotificationCode.TrackViewListViewInteraction);

            if (e.CurrentNode is SceneMaterialFolder)
            {
                if (e.CurrentNode is SceneMaterialLibrary)
                {
                    MaxNotifications.Instance.StartCallBack(NotificationCode.TrackViewListViewInteraction);
                }

                if (e.CurrentNode is MaterialEditorLibrary)
                {
                    MaxNotifications.Instance.StartCallBack(NotificationCode.TrackViewListViewInteraction);
                }

                if (e.CurrentNode is SelectedMaterialsLibrary)
                {
                    MaxNotifications.Instance.StartCallBack(NotificationCode.ModPanelListViewInteraction);
                }
            }

            ExplorerFilesList.Invalidate();
            ExplorerFilesList.Update();

            // check Filter Mode
            if ((e.CurrentNode != null) &&
                (e.CurrentNode.AdditionalFlags.HasFlag(NodeFlags.Pinned)) &&
                (CurrentTreeView != null) &&
                (CurrentTreeView.Type != TreeViewType.MaterialLibrary) &&
                (!e.FilterMode))
            {
                // A Pinned node reached without filter mode, outside the MaterialLibrary tree,
                // shows its subdirectories.
                DisplaySubdirectories();
            }

            Logging.Instance.Info(string.Format("导航完成 {0} 过滤模式:{1} {2}", e.CurrentNode, e.FilterMode, sender));
        }

        /// <summary>
        /// Runs once per cancelled navigation because it detaches itself first; if the list is
        /// still present and visible it is cleared and navigated to the node the search recorded as
        /// cancelled.
        /// </summary>
        private void explorerSearchClass_CompletedBeforeNavigate(object sender, AddFilesEventArgs e)
        {
            _explorerSearchClass.Completed -= explorerSearchClass_CompletedBeforeNavigate;
            if ((ExplorerFilesList == null) || (!ExplorerFilesList.Visible))
            {
                return;
            }

            ExplorerFilesList.ClearItems();
            ExplorerFilesList.Navigate(_explorerSearchClass.CancelledNode, true);
        }

        /// <summary>
        /// Acts only on a single selection. Map files are inserted as a model, material and XRef
        /// files run the AssignMatIES command, and anything else goes to ViewImage, falling back to
        /// the OpenFile command when ViewImage is disabled after executing.
        /// </summary>
        private void ExplorerFilesList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShellListView listView = sender as ShellListView;

            if ((listView == null) || (listView.SelectedIndices.Count != 1))
            {
                return;
            }

            // For an odd selected index, a positive result from GetWindowInfoEx at the mouse
            // position ends the handler before any action.
            if (listView.SelectedIndices[0] % 2 == 1)
            {
                if (DragDropTarget.GetWindowInfoEx(Plugin, MousePosition.X, MousePosition.Y, true) > 0)
                {
                    return;
                }
            }

            ListItemBase item = listView.GetSelectedItem(0) as ListItemBase;
            if (ItemsFilter.FilterItem(FilterType.MapFile, item))
            {
                DragData data = new DragData(listView.CurrentNode, item, true);
                MaxScript.OnInsertModel(listView, data);
            }
            else if (ItemsFilter.FilterItem(FilterType.MaterialFile, item) || ItemsFilter.FilterItem(FilterType.XRef, item))
            {
                AbstractCommand command = CommandManager.GetCommand(Plugin, CommandNames.AssignMatIES);
                command.Execute();
            }
            else
            {
                ViewImage viewImage = new ViewImage(Plugin, listView);
                viewImage.Execute();

                // External link outside assetBrowser.
                if (!viewImage.Enabled)
                {
                    OpenInDefaultApplication command = CommandManager.GetCommand(Plugin, CommandNames.OpenFile) as OpenInDefaultApplication;
                    if (command != null)
                    {
                        command.Execute(true);
                    }
                }
            }
        }

        #endregion ExplorerListView

        /// <summary>
        /// Adds to favourites only when the button is enabled, the explorer list is the current
        /// list and at least one item is selected.
        /// </summary>
        private void btnFavorities_Click(object sender, EventArgs e)
        {
            if (!btnFavorities.Enabled || (CurrentList != ExplorerFilesList) || (CurrentList == null) || (CurrentList.SelectedIndices.Count < 1))
            {
                return;
            }

            AbstractCommand command = CommandManager.GetCommand(Plugin, CommandNames.AddToFavorities);
            if (command != null)
            {
                command.Execute();
            }
        }

        #region AfterLabelEdit

        /// <summary>
        /// Dispatches a committed list rename by item type; items that are neither MaterialListItem
        /// nor ShellListItem are ignored.
        /// </summary>
        private void ExplorerFilesList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if ((e.CancelEdit) || (ExplorerFilesList == null))
            {
                return;
            }

            ListViewItem item = ExplorerFilesList.Items[e.Item];
            if (item is MaterialListItem)
            {
                RenameMaterialItem(ExplorerFilesList, item as MaterialListItem, e.Label);
            }
            else if (item is ShellListItem)
            {
                RenameShellItem(ExplorerFilesList, item as ShellListItem, e.Label);
            }
        }

        /// <summary>
        /// Skips empty new names and names equal to the current one ignoring case. Dependents are
        /// collected for the new name, flattened across every DependentsType and renamed on disk
        /// before the material rename is sent to MaxScript.
        /// </summary>
        private void RenameMaterialItem(ShellListView listView, MaterialListItem item, string newName)
        {
            if (item == null || item.Name == null || string.IsNullOrEmpty(newName) || item.MaterialInfo == null)
            {
                return;
            }

            if (item.Name.Equals(newName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            FolderBase parentFolder = listView.CurrentNode as FolderBase;
            Dictionary<DependentsType, List<NameMapping>> dependents = new Dictionary<DependentsType, List<NameMapping>>();
            var mapsDependents = new ArrayList();
            item.DependentFiles.GetAllDependents(ref dependents, ref mapsDependents, newName, parentFolder);

            if (dependents.Count > 0)
            {
                List<NameMapping> temp = new List<NameMapping>();
                foreach (List<NameMapping> list in dependents.Values)
                {
                    temp.AddRange(list);
                }

                // Rename materials first, so if the operation fails, the XRefs and thumbnails won't be affected.
                new FileOperation(temp.ToArray()).DoOperation(FileOperationType.Rename, false);
            }

            // Call rename to MaxScript.
            List<MatDictionary> setting = new List<MatDictionary> { new MatDictionary(item, newName) };
            // Used maps are captured before the script call and Reset, and restored with
            // SetUsedMaps afterwards.
            AssetItem[] items = item.DependentFiles.UsedMaps.ToArray();

            MaxScript.OnMaterialsOperation(listView, ref setting, parentFolder, Operation.Rename);
            // The display text is read before Reset and given to the data pane node afterwards.
            string displayText = item.DisplayText;

            item.Reset();

            // Rename MaterialLibrary in Datapane as well.
            if (item.MaterialNode != null)
            {
                item.MaterialNode.Name = newName;
                item.MaterialNode.Text = displayText;
            }

            item.DependentFiles.SetUsedMaps(items);
            setting.Clear();
        }

        /// <summary>
        /// Renames the file on disk first and stops when the path is unchanged or the rename fails;
        /// only then are dependents renamed, matching list items repointed, the item's shell
        /// replaced, shortcuts in the database renamed and MaxScript given the mapped names.
        /// </summary>
        private void RenameShellItem(ShellListView listView, ListItemBase item, string newName)
        {
            if ((item == null) || string.IsNullOrEmpty(item.Name) || string.IsNullOrEmpty(newName) || item.Shell == null)
            {
                return;
            }

            // Label returns the old name. correct
            item.Text = newName;

            // The .lnk test reads Text, which now holds the new name; such items use the
            // shortcut's ParsingName, others item.Name. The new path keeps the directory and swaps
            // the file name: C:\maps\a.png renamed to b.png gives C:\maps\b.png.
            string currentPath = item.Text.EndsIgnoreCase(".lnk") ? item.Shell.ParsingName : item.Name; // item.Name is the path
            string newPath = AssetPath.Combine(AssetPath.GetDirectoryName(currentPath), AssetPath.GetFileName(newName));
            if (currentPath.Equals(newPath))
            {
                return;
            }

            FolderBase parentFolder = listView.CurrentNode as FolderBase;

            FileOperation renameAction = new FileOperation(new[] { currentPath }, new[] { newPath });
            if (!renameAction.DoOperation(FileOperationType.Rename, false))
            {
                return;
            }

            Dictionary<DependentsType, List<NameMapping>> dependents = new Dictionary<DependentsType, List<NameMapping>>();

            var mapsDependents = new ArrayList();
            // Dependents are resolved against the path the rename actually produced,
            // OperationResult[0].NewPath.
            item.DependentFiles.GetAllDependents(ref dependents, ref mapsDependents, renameAction.OperationResult[0].NewPath, parentFolder);

            if (dependents.Count > 0)
            {
                List<NameMapping> temp = new List<NameMapping>();
                foreach (List<NameMapping> list in dependents.Values)
                {
                    temp.AddRange(list);
                }

                // Rename materials /XRef first, so if the operation fails, the thumbnails won't be affected.
                FileOperation depAction = new FileOperation(temp.ToArray());
                if (depAction.DoOperation(FileOperationType.Rename, false))
                {
                    foreach (NameMapping mapping in temp)
                    {
                        // Each renamed dependent is looked up in the list with its old path as
                        // key; only the first match is updated, and dependents not listed or
                        // without a shell are skipped.
                        ListViewItem[] results = listView.Items.Find(mapping.OldPath, false);
                        if ((results.Length == 0) || !(results[0] is ListItemBase))
                        {
                            continue;
                        }

                        ListItemBase depItem = (ListItemBase)results[0];
                        if ((depItem == null) || (depItem.Shell == null))
                        {
                            continue;
                        }

                        string depName = AssetPath.GetFileName(mapping.NewPath);
                        depItem.Text = depName;
                        string depCurrentPath = depItem.Text.EndsIgnoreCase(".lnk") ? depItem.Shell.ParsingName : depItem.Name;
                        string depNewPath = AssetPath.Combine(AssetPath.GetDirectoryName(depCurrentPath), AssetPath.GetFileName(mapping.NewPath));
                        if (depCurrentPath.Equals(depNewPath))
                        {
                            continue;
                        }

                        depItem.SetShell(depNewPath);
                        depItem.Invalidate();
                    }
                }
            }

            // The item's shell is rebuilt from the resulting path so it points at the renamed
            // file.
            item.SetShell(ShellObject.FromParsingName(renameAction.OperationResult[0].NewPath));
            CommonProperties.DataBase.RenameShortCuts(renameAction.OperationResult.ToList());

            UpdateAssets(renameAction.OperationResult);
        }

        private void UpdateAssets(NameMapping[] mappedFiles)
        {
            MaxScript.OnMaxScriptCommand(CurrentList, MaxScriptCommands.RenameMapped, mappedFiles);
        }

        #endregion AfterLabelEdit

        /// <summary>
        /// Sets the Copy effect only when the current tree is the MaterialLibrary type, the list
        /// shows a MaterialLibrary, scanned material support is reported and the folder's drop
        /// handler accepts the data; otherwise the effect is left as it was.
        /// </summary>
        private void ExplorerFilesList_DragOver(object sender, DragEventArgs e)
        {
            if (CurrentTreeView == null || CurrentTreeView.Type != TreeViewType.MaterialLibrary || ExplorerFilesList.CurrentNode is MaterialLibrary == false)
            {
                return;
            }

            if (!PluginManager.Material.IsVRayScannedMtlSupport())
            {
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                DragDropHandler handler = DragDropHandler.GetDragDropHandler(CurrentTreeView, (FolderBase)ExplorerFilesList.CurrentNode);
                if (handler == null)
                {
                    return;
                }

                if (handler.IsValidDropTarget(e.Data))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        private void ExplorerFilesList_DragDrop(object sender, DragEventArgs e)
        {
            // Same checks as in DragOver before the data is handed to the folder's drop handler.
            if (CurrentTreeView == null || CurrentTreeView.Type != TreeViewType.MaterialLibrary || ExplorerFilesList.CurrentNode is MaterialLibrary == false)
            {
                return;
            }

            if (!PluginManager.Material.IsVRayScannedMtlSupport())
            {
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                DragDropHandler handler = DragDropHandler.GetDragDropHandler(CurrentTreeView, (FolderBase)ExplorerFilesList.CurrentNode);
                if (handler == null)
                {
                    return;
                }

                handler.HandleDrop(e.Data);
            }
        }

        /// <summary>
        /// Builds Help\{Plugin}_en{extension} under the root path; a missing .chm is retried once
        /// as .pdf, and the .pdf path is returned whether or not that file exists.
        /// </summary>
        private string GetHelpFile(string extension = ".chm")
        {
            string hlpFile = AssetPath.Combine(CommonProperties.Paths.Root, string.Format(@"Help\{0}_{1}{2}", Plugin, "en", extension));
            if (!File.Exists(hlpFile) && extension == ".chm")
            {
                return GetHelpFile(".pdf");
            }
            return hlpFile;
        }
    }
}
