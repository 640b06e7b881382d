/*
 * Handles tree-view shortcuts, renames from label edits, drag moves, node-collection changes and
 * tree-node filtering, and runs item filtering for the file list. Renames and moves are written to
 * TreeNodesData under the DbIndex of the node's root. For SystemFolder nodes, the tree's shells
 * are also re-pointed through UpdateNodes and the TextureExcludes entries are moved to the new
 * path. ApplyFilters takes a snapshot of the list on the UI thread and tests item visibility in
 * background chunks. It applies the hides in batches and drops the pass when a newer call replaces
 * _applyFiltersCts or the current node changes.
 */
using Prinotix;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Services;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Manager.TreeViewData;
using Prinotix.MaxBindings;
using VelroRen.Core;
using SearchFlags = Prinotix.Configuration.SearchFlags;

namespace Prinotix.Manager;

public sealed partial class MainForm : MainFormBase
{
    #region Methods
    #region Event Handlers
    #region TreeView/ListView Functions
    /// <summary>
    /// Re-enables each context menu item as the loop walks the menu, then runs the first command
    /// whose shortcut equals the pressed keys. Items after a match are left in their previous
    /// enabled state because the method returns there.
    /// </summary>
    private void TreeViewKeyUp(object sender, KeyEventArgs e)
    {
        TreeView treeView = sender as TreeView;
        
        // Nothing runs while a label edit is active, so keys typed into a node name never trigger
        // a shortcut.
        if (treeView?.ContextMenuStrip == null || treeView.LabelEdit) return;

        
        foreach (ToolStripItem item in treeView.ContextMenuStrip.Items)
        {
            item.Enabled = true;

            if (item is ToolStripMenuItemWithCommand itemWithCommand)
            {
                itemWithCommand.Command.Enabled = true;
                
                // A command that does not match is still enabled, and the loop goes on to the next
                // item.
                if (e.KeyData != itemWithCommand.ShortcutKeys) continue;

                // The resolved tree is the command target only while Execute runs; the target
                // scope ends when the using block disposes it.
                using (TreeCommandTargetState.Scope(TreeCommandTarget.Resolve(treeView as TreeViewBase)))
                    itemWithCommand.Command.Execute();
                e.Handled = true;
            }
            else continue;

            return;
        }
    }

    private void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
        TreeView treeView = (TreeView)sender;

        // When the asset tree is already in update mode, this method neither suspends nor resumes
        // its drawing.
        bool inUpdateMode = treeView is TreeviewAsset assetTree && assetTree.InUpdateMode;

        try
        {
            // The invalid-character check comes before the cancel check. A bad name ends the edit
            // with a 3000 ms tooltip; the node keeps its old label, and nothing is renamed.
            if (e.Node != null && e.Label != null && e.Label.IndexOfAny("\\/:*?\"<>|".ToCharArray()) > -1)
            {
                Rectangle bounds = e.Node.Bounds;
                toolTip1.Show("A file name cannot contain any of the following characters: '" + string.Join(" ", "\\/:*?\"<>|".ToCharArray()) + "'", treeView, new Point(bounds.X, bounds.Bottom), 3000);

                e.CancelEdit = true;
                treeView.LabelEdit = false;
                return;
            }

            // WinForms passes a null Label when the user leaves the text unchanged or cancels, so
            // these cases only end edit mode.
            if (e.CancelEdit || e.Node == null || e.Label == null)
            {
                treeView.LabelEdit = false;
                return;
            }

            string oldName = e.Node.Text;
            string path = e.Node.FullPath;
            string newPath;

            // A root-level node has no separator before its name, so the label alone is its new
            // path.
            if (e.Node.Level == 0) newPath = e.Label;
            else
            {
                // Only the last segment is replaced, because of the $ anchor. Escaping stops the
                // separator or the name from acting as regex syntax. Example: path "Root\A\Old"
                // with label "New" gives "Root\A\New".
                newPath = Regex.Replace(path, Regex.Escape(treeView.PathSeparator + oldName) + "$", treeView.PathSeparator + e.Label);
            }

            // The node's folder (on disk and in the catalogue) or catalog takes the new name; a failed
            // rename keeps the old label.
            if (e.Node is ShellTreeNode renamedNode && treeView is TreeViewBase treeViewBase && !treeViewBase.RenameNode(renamedNode, e.Label))
            {
                e.CancelEdit = true;
                return;
            }

            // When the renamed node is the one shown in the file list, the list's node and the
            // address bar are updated at once.
            if (e.Node.Equals(ExplorerFilesList.CurrentNode))
            {
                ExplorerFilesList.CurrentNode.Text = e.Label; // To Show Changes In SubFolder Immediately
                ExplorerFilesList.CurrentNode.Name = e.Node.Name;
                ExplorerNavigationPanel.AddressComboBox.UpdateNode(e.Node as ShellTreeNode, true);
            }

            if (!inUpdateMode)
                treeView.SuspendDrawing();
            // The node's Name is used as a file-system path here. Example: Name "C:\Assets\Old"
            // renamed to "New" gives old "C:\Assets\Old" and new "C:\Assets\New". Folder nodes and
            // TextureExcludes entries under the old path are then moved to the new one.
            if (e.Node is SystemFolder)
            {
                string parentPath = AssetPath.GetDirectoryName(e.Node.Name);
                string oldDirectoryPath = AssetPath.Combine(parentPath, oldName);
                string newDirectoryPath = AssetPath.Combine(parentPath, e.Label);

                UpdateNodes(treeView.Nodes, oldDirectoryPath, newDirectoryPath);
                PluginContext.Config.Extensions.TextureExcludes.UpdateExtensions(oldDirectoryPath, newDirectoryPath);
            }

            // TreeNodesData stores entries under the root node's DbIndex, so the loop climbs the
            // Parent chain to the top.
            if (e.Node is FolderBase renamedFolderNode)
            {
                FolderBase parentNode = renamedFolderNode;
                while (parentNode.Parent != null)
                    parentNode = parentNode.Parent;

                TreeNodesData.Rename(renamedFolderNode, parentNode.DbIndex, newPath, path);
            }
        }
        finally
        {
            // Edit mode is switched off on every exit, including the invalid-name and
            // failed-rename returns.
            treeView.LabelEdit = false;

            if (!inUpdateMode)
                treeView.ResumeDrawing(true);
        }
    }

    /// <summary>
    /// Renames a category node. When the tree is filtered, the edited node is matched by DbIndex to
    /// the original unfiltered node, and that original's path and record are what get renamed.
    /// </summary>
    private void TreeViewCategories_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
        // Builds the path by recursing up the Parent links and appending on the way back down.
        // Unlike TreeNode.FullPath, it does not need the node to belong to a TreeView.
        void GetFullPath(TreeNode node, StringBuilder stringBuilder, string pathSeparator)
        {
            if (node.Parent == null)
            {
                if (stringBuilder.Length == 0) stringBuilder.Append(node.Text);
                return;
            }

            GetFullPath(node.Parent, stringBuilder, pathSeparator);
            if (node.Parent.Parent != null)
                stringBuilder.Append(pathSeparator);
            stringBuilder.Append(node.Text);
        }

        TreeviewAsset treeView = (TreeviewAsset)sender;

        if (e.CancelEdit || e.Node == null || e.Label == null)
        {
            treeView.LabelEdit = false;
            return;
        }

        string oldName = e.Node.Text;

        FolderBase renamedNode = (FolderBase)e.Node;
        if (treeView.IsFiltered)
        {
            // A filtered tree with no reachable original nodes cannot be mapped back, so the edit
            // is dropped.
            IReadOnlyCollection<TreeNode> originalNodes = CurrentCategoryInfo.FilterPanelCategory?.TextBoxFilter.GetOriginalNodes();
            if (originalNodes == null)
            {
                treeView.LabelEdit = false;
                return;
            }

            // If no original has the same DbIndex, renamedNode becomes null and the check below
            // ends the edit.
            renamedNode = (FolderBase)originalNodes.FirstOrDefault(node => ((FolderBase)node).DbIndex == renamedNode.DbIndex);
        }

        if (renamedNode == null)
        {
            treeView.LabelEdit = false;
            return;
        }


        StringBuilder stringBuilder = new StringBuilder();
        GetFullPath(renamedNode, stringBuilder, treeView.PathSeparator);

        string path = stringBuilder.ToString();
        string newPath;

        if (renamedNode.Level == 0) newPath = e.Label;
        else
        {
            newPath = Regex.Replace(path, Regex.Escape(treeView.PathSeparator + oldName) + "$", treeView.PathSeparator + e.Label);
        }

        // The root is found before the rename and gives the DbIndex that the database entry is
        // keyed by.
        FolderBase parentNode = renamedNode;
        while (parentNode.Parent != null)
            parentNode = parentNode.Parent;

        // The edited node's category takes the new name in the catalogue; a failed rename keeps the old label.
        if (!treeView.RenameNode((ShellTreeNode)e.Node, e.Label))
        {
            e.CancelEdit = true;
            treeView.LabelEdit = false;
            return;
        }

        if (treeView.IsFiltered)
        {
            renamedNode.Text = e.Label;
            renamedNode.Name = e.Node.Name;
        }

        // The file list is only updated when it is showing Favorites and that node is the one
        // renamed.
        if (ExplorerFilesList.CurrentNode is Favorites && renamedNode.Equals(ExplorerFilesList.CurrentNode))
        {
            ExplorerFilesList.CurrentNode.Text = e.Label; // To Show Changes In SubFolder Immediately
            ExplorerFilesList.CurrentNode.Name = e.Node.Name;
            ExplorerNavigationPanel.AddressComboBox.UpdateNode(renamedNode, true);
        }

        TreeNodesData.Rename(renamedNode, parentNode.DbIndex, newPath, path);
        treeView.LabelEdit = false;
    }

    /// <summary>
    /// Records a drag move in TreeNodesData. The node's old path is rebuilt from its previous
    /// parent and its current text. Example: previous parent "Root\A" and node "X" give "Root\A\X".
    /// With no previous parent, only the old file name is used.
    /// </summary>
    private void treeView_NodeMove(object sender, NodeMoveEventArgs e)
    {
        TreeView treeView = (TreeView)sender;

        string oldName = AssetPath.GetFileName(e.OldPath);
        string newName = e.Node.Text;

        string newParentPath;

        string newPath = e.Node.FullPath;

        if (e.PrevParent == null)
        {
            newParentPath = oldName;
        }
        else
        {
            newParentPath = e.PrevParent.FullPath + treeView.PathSeparator + newName;
        }

        
        // -1 means no database key was found, and then no rename is recorded; this happens when
        // neither the previous parent nor the node is a FolderBase.
        long parentDbIndex = -1;
        if (e.PrevParent is FolderBase parentNode)
        {
            while (parentNode.Parent != null)
                parentNode = parentNode.Parent;
            parentDbIndex = parentNode.DbIndex;
        }
        else if (e.Node is FolderBase node)
        {
            parentDbIndex = node.DbIndex;
        }

        if (parentDbIndex > -1)
        {
            TreeNodesData.Rename(e.Node as FolderBase, parentDbIndex, newPath, newParentPath);

            // After the rename, the child data of the root the node now sits under is refreshed.
            if (e.Node is FolderBase renamedNode)
            {
                parentNode = renamedNode;
                while (parentNode?.Parent != null)
                    parentNode = parentNode.Parent;

                TreeNodesData.UpdateChildNodesOf(parentNode, true);
            }
        }


        // In SystemFolder nodes the Name holds the disk path, so shells and TextureExcludes
        // entries move from e.OldPath to that new path.
        if (e.Node is SystemFolder)
        {
            UpdateNodes(treeView.Nodes, e.OldPath, e.Node.Name);
            PluginContext.Config.Extensions.TextureExcludes.UpdateExtensions(e.OldPath, e.Node.Name);
        }

        // The displayed node may lie under the moved one, so the address bar is refreshed for it.
        ExplorerNavigationPanel.AddressComboBox.UpdateNode(ExplorerFilesList.CurrentNode, true);
        treeView.Invalidate(treeView.ClientRectangle);
    }

    /// <summary>
    /// Walks the tree recursively and does nothing when the two paths are equal. A SystemFolder for
    /// which AssetPath.IsPathAncestorOf(folder.Name, oldPath) holds gets a shell for newPath, and
    /// the database moves its entry; its children are not visited.
    /// </summary>
    private void UpdateNodes(TreeNodeCollection nodes, string oldPath, string newPath)
    {
        if (AssetPath.IsPathEquals(oldPath, newPath)) return;

        foreach (TreeNode node in nodes)
        {
            if (node is SystemFolder folder)
            {
                // A folder without a shell is skipped together with its whole subtree, since
                // continue bypasses the recursion.
                if (folder.NodeShell == null) continue;
                if (AssetPath.IsPathAncestorOf(folder.Name, oldPath))
                {
                    folder.SetShell(ShellObject.FromParsingName(newPath));

                    PluginContext.DataBase.MoveNode(folder, oldPath);
                    continue;
                }
            }

            UpdateNodes(node.Nodes, oldPath, newPath);
        }
    }

    /// <summary>
    /// Setting e.Filter to false drops the node or path. Paths containing "\cache\" are dropped for
    /// every sender. The hidden-path checks apply only to a TreeviewAsset and only to entries still
    /// included.
    /// </summary>
    private void TreeView_NodesFilter(object sender, FilterNodeEventArgs e)
    {
        if (e.Node == null && e.Path == null) return;

        if (e.Path?.Contains("\\cache\\", true) == true)
        {
            e.Filter = false;
            return;
        }

        if (sender is not TreeviewAsset tv) return;
        if (!e.Filter) return;

        // With no node, only the path is tested against the hidden paths for this tree type.
        if (e.Node is null)
        {
            if (TreeNodesData.IsHiddenPath(tv.Type, e.Path))
                e.Filter = false;
            return;
        }
        
        if (TreeNodesData.IsNodeHidden(tv.Type, e.Node as ShellTreeNode, e.FullPath))
            e.Filter = false;
    }

    /// <summary>
    /// Keeps TreeNodesData, history, TextureExcludes and the views in step with changes to the
    /// tree's node collections.
    /// </summary>
    private void treeView_NodesChanged(object sender, NodeCollectionChangedEventArgs e)
    {
        TreeView treeview = (TreeView)sender;
        switch (e.Action)
        {
            case Operation.New:
                // A single new node only reads its stored flags. A batch refreshes the child data
                // of the parent's root instead.
                if (e.NewNodes == null)
                {
                    TreeNodesData.GetFlagAndUpdateNode(e.NewNode as FolderBase);

                    break;
                }
                if (e.Parent is FolderBase newParentNode)
                {
                    while (newParentNode.Parent != null)
                        newParentNode = newParentNode.Parent;

                    TreeNodesData.UpdateChildNodesOf(newParentNode, false);
                }
                treeview.Invalidate(treeview.ClientRectangle);
                break;
            // Delete and Part remove the node's data and history entry. A Catalog's texture
            // excludes are keyed by its DbIndex text, and other nodes are keyed by their Name.
            case Operation.Delete:
            case Operation.Part:
                if (e.OldNode == null)
                {
                    break;
                }

                TreeNodesData.Delete(e.OldNode as FolderBase);
                CurrentCategoryInfo?.History?.RemoveTreeNode(e.OldNode as ShellTreeNode);
                if (e.OldNode is Catalog catalog)
                {
                    PluginContext.Config.Extensions.TextureExcludes.ResetExtensions(catalog.DbIndex.ToString());
                }
                else
                {
                    PluginContext.Config.Extensions.TextureExcludes.ResetExtensions(e.OldNode.Name);
                }

                RefreshNavigationPanel();

                break;
            case Operation.Copy:
            case Operation.Cut:
            case Operation.Move:
                // Data is copied from the old root to the new root only while the source node is
                // still in a tree view.
                if (e.OldNode is FolderBase oldNode)
                {
                    while (oldNode.Parent != null)
                    {
                        oldNode = oldNode.Parent;
                    }

                    if (e.OldNode.TreeView != null)
                    {
                        if (e.NewNode is FolderBase newNode)
                        {
                            while (newNode.Parent != null)
                                newNode = newNode.Parent;

                            TreeNodesData.Copy(e.OldNode.FullPath, oldNode.DbIndex, e.NewNode.FullPath, newNode.DbIndex);
                            TreeNodesData.UpdateChildNodesOf(newNode, false);
                        }
                    }
                }

                // Cut and Catalog nodes keep their TextureExcludes entries here; for other nodes
                // the entries follow the node to its new Name.
                if (e.OldNode != null && e.OldNode is not Catalog && e.Action != Operation.Cut)
                {
                    PluginContext.Config.Extensions.TextureExcludes.UpdateExtensions(e.OldNode.Name, e.NewNode.Name);
                }

                RefreshNavigationPanel();
                if (e.Action != Operation.Cut)
                {
                    ExplorerNavigationPanel.AddressComboBox.UpdateNode(ExplorerFilesList?.CurrentNode, true);
                }

                // A move that touches the displayed folder's path, either at the source or at the
                // destination, reloads the file list.
                if (e.Action == Operation.Move)
                {
                    if (ExplorerFilesList?.CurrentNode is SystemFolder)
                    {
                        ShellTreeNode nodeDisplayed = ExplorerFilesList.CurrentNode;
                        ShellTreeNode nodeMoved = e.NewNode as ShellTreeNode;
                        ShellTreeNode nodeRemoved = e.OldNode as ShellTreeNode;

                        if (OverlapsPath(nodeDisplayed, nodeMoved) || OverlapsPath(nodeDisplayed, nodeRemoved))
                        {
                            RefreshFolder(false, false);
                        }
                    }
                }

                treeview.Invalidate(treeview.ClientRectangle);
                break;
            // Refresh changes nothing in the switch, but any new nodes still go through the filter
            // step below.
            case Operation.Refresh:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // For every action, newly added nodes that fail FilterNode are removed from the tree at
        // once.
        if (e.NewNodes != null)
        {
            if (treeview is TreeviewAsset tv)
            {
                var removedNodes = new List<ShellTreeNode>();
                foreach (ShellTreeNode node in e.NewNodes)
                {
                    if (!tv.FilterNode(node, ""))
                    {
                        removedNodes.Add(node);
                        node.Remove();
                    }
                }

                // For New only, a status message is shown for at most one removed node that
                // TreeNodesData reports as hidden.
                if (e.Action == Operation.New)
                {
                    if (ExplorerFilesList?.FindForm() is MainFormBase mainFormBase)
                    {
                        foreach (ShellTreeNode node in removedNodes)
                        {
                            // TreeNode.FullPath needs the node to be in a TreeView, and a removed
                            // node is not, so its Text is used instead.
                            string path = node.TreeView == null ? node.Text : node.FullPath;
                            if (TreeNodesData.IsNodeHidden(tv.Type, node, path))
                            {
                                string message = "Directory " + removedNodes.Last().Text + " is Hidden";
                                mainFormBase.PushStatusMessage(message, 2000, message);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels a running ApplyFilters pass, whose loop checks the token, and clears the progress
    /// bar; disposing the source is left to ApplyFilters.
    /// </summary>
    private void CancelApplyFilters()
    {
        _applyFiltersCts?.Cancel();
        StatusDataPanel?.ResetProgress();
    }

    /// <summary>
    /// A null array switches off every complex filter. The color filter is switched off only when
    /// it is driven by an image. Each change raises FiltersChanged on the UI thread.
    /// </summary>
    private void TurnOffComplexFilters(AssetFilter[] filters = null)
    {
        if (filters == null || filters.Contains(AssetFilter.Color))
        {
            if (PluginContext.Config.AssetFilters.EnableFilterColorsByImage)
            {
                PluginContext.Config.AssetFilters.EnableFilterColors = false;
                PluginContext.Config.AssetFilters.ClearFilters(AssetFilter.Color);
                this.InvokeIfNeeded(() => AssetFilters.RaiseFiltersChanged(this, AssetFilter.Color));
            }
        }

        if (filters == null || filters.Contains(AssetFilter.Embedding))
        {
            if (PluginContext.Config.AssetFilters.FilterSimilarObjects)
            {
                FindSimilarObjects.ClearImageEmbeddingFilter(PluginContext.Config.AssetFilters);
                this.InvokeIfNeeded(() => AssetFilters.RaiseFiltersChanged(this, AssetFilter.Embedding));
            }
        }
    }

    /// <summary>
    /// Because this is async void, every exception is caught inside the method. Each call cancels
    /// and disposes the previous source and keeps its own cts, so a later check can tell whether a
    /// newer pass has taken over.
    /// </summary>
    internal override async void ApplyFilters()
    {
        if (IsClosing || ExplorerFilesList == null || ExplorerFilesList.IsDisposed) return;

        _applyFiltersCts?.Cancel();
        _applyFiltersCts?.Dispose();
        var cts = _applyFiltersCts = new CancellationTokenSource();
        var token = cts.Token;
        try
        {
            // FilterFlagCurrent is the effective copy of FilterFlag for this pass. Example:
            // FilterFlag is only CurrentFolder and the node is a plain folder; the flag is
            // removed, leaving None, which becomes SelectedDb.
            PluginContext.Config.Preferences.FilterFlagCurrent = PluginContext.Config.Preferences.FilterFlag;

            if (PluginContext.Config.Preferences.FilterFlagCurrent.HasFlag(SearchFlags.AiSearch) &&
                CanUseAiTextSearch())
            {
                ScheduleAiTextFilter(PluginContext.Config.AssetFilters.FilterQuery.Text);
            }
            else
            {
                PluginContext.Config.Preferences.FilterFlagCurrent &= ~SearchFlags.AiSearch;
                ClearAiTextFilter(false);
            }

            if (PluginContext.Config.Preferences.FilterFlag.HasFlag(SearchFlags.CurrentFolder))
            {
                ShellTreeNode node = ExplorerFilesList.CurrentNode;
                if (!(node is Favorites ||
                      (node != null &&
                       (node.Flags.HasFlag(NodeFlags.ReplicationCatalog) || node.Flags.HasFlag(NodeFlags.ExportCatalog)))))
                {
                    PluginContext.Config.Preferences.FilterFlagCurrent &= ~SearchFlags.CurrentFolder;
                    if (PluginContext.Config.Preferences.FilterFlagCurrent == SearchFlags.None)
                        PluginContext.Config.Preferences.FilterFlagCurrent |= SearchFlags.SelectedDb;
                }
            }

            // Runs on the UI thread and returns the current node, copies of the image, element and
            // all-item lists with their counts, and the filtered items. Rest.Item1 is the
            // all-items copy.
            var data = this.InvokeIfNeeded(() =>
            {
                ShellTreeNode currentNode = ExplorerFilesList.CurrentNode;
                int imageCount = ExplorerFilesList.ListItemsImages.Count;
                int modelCount = ExplorerFilesList.ListItemsElements.Count;
                int allCount = ExplorerFilesList.ListItemsAll.Count;
                return (currentNode,
                    ExplorerFilesList.ListItemsImages.CopyRange(imageCount),
                    ExplorerFilesList.ListItemsElements.CopyRange(modelCount),
                    ExplorerFilesList.GetFilteredItems(),
                    imageCount, modelCount, allCount, ExplorerFilesList.ListItemsAll.CopyRange(allCount));
            });
            if (data.Item2 == null)
                return;

            // Holds the snapshot of all list items. With no filter enabled, any image item missing
            // from it is queued to be shown again.
            HashSet<ListViewItem> activeSet = new HashSet<ListViewItem>(data.Rest.Item1);
            FilterMetaCacheCollector metaCache = new FilterMetaCacheCollector(PluginContext, false);

            List<ListViewItem> showBatch = new List<ListViewItem>();
            Stopwatch swRedraw = Stopwatch.StartNew();
            List<ListViewItem> hideBatchTotal = new List<ListViewItem>();

            try
            {
                if (!PluginContext.Config.AssetFilters.IsAnyFilterEnabled())
                {
                    foreach (ListViewItem item in data.Item2)
                    {
                        if (!activeSet.Contains(item)) showBatch.Add(item);
                    }
                }
                else
                {
                    // Works in FILTER_CHUNK slices. Example: with 250 items and a chunk of 100,
                    // the slices are 0–99, 100–199 and 200–249, because Math.Min shortens the last
                    // one to 50.
                    for (int i = 0; i < data.Item2.Count; i += FILTER_CHUNK)
                    {
                        // The pass is abandoned when it is cancelled, when the form closes, or
                        // when the node changes. The check is repeated around each await because
                        // state can change meanwhile, and the metadata cache is flushed first.
                        if (token.IsCancellationRequested || IsClosing || ExplorerFilesList == null || ExplorerFilesList.IsDisposed || ExplorerFilesList.CurrentNode != data.Item1)
                        {
                            metaCache.Flush();
                            return;
                        }

                        var chunk = data.Item2.GetRange(i, Math.Min(FILTER_CHUNK, data.Item2.Count - i));

                        // Visibility is tested on the thread pool; the list that comes back holds
                        // the items to hide.
                        List<ListViewItem> hideBatch = await Task.Run(() =>
                        {
                            if (token.IsCancellationRequested || IsClosing || ExplorerFilesList == null || ExplorerFilesList.IsDisposed || ExplorerFilesList.CurrentNode != data.Item1)
                                return null;

                            List<ListViewItem> localHide = new List<ListViewItem>();

                            foreach (ListViewItem item in chunk)
                            {
                                if (!ComputeFilterVisibleCached(PluginContext.Config, PluginContext.DataBase, metaCache, data.Item1, (ListItemBase)item))
                                    localHide.Add(item);
                            }

                            return localHide;
                        });

                        if (hideBatch == null || token.IsCancellationRequested || IsClosing || ExplorerFilesList == null || ExplorerFilesList.IsDisposed || ExplorerFilesList.CurrentNode != data.Item1)
                        {
                            metaCache.Flush();
                            return;
                        }

                        // Hides pile up in hideBatchTotal. swRedraw is never restarted here, so
                        // once FILTER_REDRAW_MS has passed, every later chunk re-applies the whole
                        // pile.
                        if (hideBatch.Count > 0 || hideBatchTotal.Count > 0)
                        {
                            hideBatchTotal.AddRange(hideBatch);
                            if (swRedraw.ElapsedMilliseconds >= FILTER_REDRAW_MS)
                            {
                                this.InvokeIfNeeded(() => ApplyFilterColorsBatch(hideBatchTotal));
                            }
                        }

                        // The pause between chunks gives the UI thread time to handle other work.
                        await Task.Delay(FILTER_PAUSE_MS);
                    }
                }
            }
            finally
            {
                // The remaining hides are applied once, from a copy, and only while this pass is
                // still current. Drawing is resumed in every case.
                if (hideBatchTotal.Count > 0)
                {
                    ListViewItem[] hideCopy = hideBatchTotal.ToArray();
                    hideBatchTotal.Clear();

                    if (!(token.IsCancellationRequested || IsClosing || ExplorerFilesList == null || ExplorerFilesList.IsDisposed || ExplorerFilesList.CurrentNode != data.Item1))
                    {
                        this.InvokeIfNeeded(() =>
                        {
                            try
                            {
                                ApplyFilterColorsBatch(hideCopy);
                            }
                            finally
                            {
                                ExplorerFilesList?.ResumeDrawing(false);
                            }
                        });
                    }
                }

                if (ExplorerFilesList != null && !ExplorerFilesList.IsDisposed)
                    ExplorerFilesList.ResumeDrawing(false);
            }

            metaCache.Flush();

            if (showBatch.Count > 0)
            {
                // Items to show again are added only if the pass is still current, and then the
                // node's sort order is restored.
                if (token.IsCancellationRequested || IsClosing || ExplorerFilesList.IsDisposed || ExplorerFilesList.CurrentNode != data.Item1)
                    return;

                this.InvokeIfNeeded(() =>
                {
                    ExplorerFilesList.AddItems(showBatch, true);
                    ExplorerFilesList.SetOrder(data.Item1.ListOrder, data.Item1.SortColumn);
                });
            }

            // The _applyFiltersCts comparison stops the final UI update when a newer pass has
            // started.
            if (token.IsCancellationRequested || _applyFiltersCts != cts || IsClosing || ExplorerFilesList == null || ExplorerFilesList.IsDisposed || ExplorerFilesList.CurrentNode != data.Item1)
            {
                return;
            }

            this.InvokeIfNeeded(() =>
            {
                bool showEmpty = ExplorerFilesList.Items.Count == 0;

                PluginContext.Config.DialogMessage.ItemCount = ExplorerFilesList.Items.Count;

                ExplorerFilesList.SetEmptyMessage(showEmpty);

                StatusDataPanel.UpdateObjectCountGridStatus(ExplorerFilesList);

                CategoryInfo categoryInfo = CurrentCategoryInfo;
                // The category frame is shown when category filters are active or the list is
                // empty.
                if (PluginContext.Config.UISettings.AutoShowCategoryFrame && categoryInfo.FilterPanelCategory != null)
                {
                    categoryInfo.FilterPanelCategory.Visible = PluginContext.Config.AssetFilters.IsFilterCategories() || ExplorerFilesList.Items.Count == 0;
                }
            });
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            Prinotix.Proxy.Logging.Instance.Error(ex);
        }
        finally
        {
            // Only the pass that still owns the field disposes the source and clears it, so a
            // newer pass keeps its own source.
            if (_applyFiltersCts == cts)
            {
                cts.Dispose();
                _applyFiltersCts = null;
            }
            
            // Progress is reset on every exit.
            this.InvokeIfNeeded(() =>
            {
                StatusDataPanel?.ResetProgress();
            });
        }
    }
    #endregion
    #endregion
    #endregion
}
