/*
 * Removes the selected nodes from the asset tree and records them as excluded in
 * MainForm.TreeNodesData for the current tree type. Catalog nodes are excluded by database index.
 * Other nodes are excluded by a text key the user picks in a dialog: the node's Name, its
 * TreeNode.FullPath, or its display Text, which also hides every other node carrying that text.
 * After recording the exclusion, HideDirectories walks the whole tree and removes the matches, and
 * the list view navigates to the new selection if it changed. IsEnable sets the caption and
 * disables the command during label editing, while hidden directories are shown, or when a scene
 * material folder is selected.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using TreeView = System.Windows.Forms.TreeView;

namespace Prinotix.Manager.Commands;
using Prinotix.Manager.Localization.Properties;

internal class HideFolderFromTreeView : TreeViewCommand
{
    /// <summary>
    /// Chooses which node property forms the exclusion key. FullPath uses Name, RelativePath uses
    /// TreeNode.FullPath and ByName uses Text. Execute and HideDirectories switch on it in the same
    /// way, so both switches must stay in step.
    /// </summary>
    private enum ExcludeType
    {
        FullPath,
        RelativePath,
        ByName
    }

    public HideFolderFromTreeView(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.HideFolderFromTreeView)
        : base(plugin, treeView, name)
    {
    }

    public override void Execute()
    {
        UpdateState(fastLook: false);
        if (!base.Enabled)
        {
            return;
        }

        List<ShellTreeNode> processedTreeNodes = GetProcessedTreeNodes();
        // The selection is split into catalogs, which are excluded by database index, and all
        // other nodes, which are excluded by text.
        FolderBase[] virtualDirs = processedTreeNodes.Where((ShellTreeNode node) => node is Catalog).Cast<FolderBase>().ToArray();
        ShellTreeNode[] directories = processedTreeNodes.Where((ShellTreeNode node) => !Enumerable.Contains(virtualDirs, node)).ToArray();
        // The relative-path option is offered only when every selected node is below the root
        // level and none is a catalog.
        bool allowsRelativePath = processedTreeNodes.All((ShellTreeNode node) => node.Level > 0 && !(node is Catalog));
        // This default is used only when no non-catalog node is selected, because then the dialog
        // is skipped.
        ExcludeType excludeType = ExcludeType.FullPath;
        if (directories.Any())
        {
            string message = string.Format(Resources.TreeViewCommands_HideDirectoriesInFormat, TreeView.Type.GetLocalizedDescription()) + "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" + Environment.NewLine + Resources.TreeViewCommands_HideOnlyCurrentDirectoryQuestion + Environment.NewLine + Resources.TreeViewCommands_OrHideAllDirectories;
            // With a single node the question names it. With several nodes it refers to them
            // generically.
            if (processedTreeNodes.Count == 1)
            {
                message += string.Format(Resources.TreeViewCommands_ByNameFormat, processedTreeNodes[0].Text);
            }
            else
            {
                message += Resources.TreeViewCommands_BySuchNames;
            }

            CustomMessageForm customMessageForm = new CustomMessageForm
            {
                Caption = Resources.TreeViewCommands_HideDirectoryCaption,
                Message = message
            };
            // Each button carries a return value: an ExcludeType for the three hide options, or
            // DialogResult.Cancel.
            List<CustomMessageForm.Buttons> list = new List<CustomMessageForm.Buttons>();
            list.Add(new CustomMessageForm.Buttons(Resources.TreeViewCommands_HideByFullPath, ExcludeType.FullPath));
            if (allowsRelativePath)
            {
                list.Add(new CustomMessageForm.Buttons(Resources.TreeViewCommands_HideByRelativePath, ExcludeType.RelativePath));
            }

            list.Add(new CustomMessageForm.Buttons(Resources.TreeViewCommands_HideAllByName, ExcludeType.ByName));
            list.Add(new CustomMessageForm.Buttons(Resources.Common_Cancel, DialogResult.Cancel));
            customMessageForm.Show(MainForm, list.ToArray());
            // DialogResult comes back as a boxed object, so Cancel is tested with Equals before
            // the value is cast to ExcludeType.
            object dialogResult = customMessageForm.DialogResult;
            if (DialogResult.Cancel.Equals(dialogResult))
            {
                return;
            }

            excludeType = (ExcludeType)dialogResult;
        }

        if (virtualDirs.Any())
        {
            // Catalogs are recorded by database index and then removed from the tree directly,
            // without a tree walk.
            IEnumerable<long> dbIndexes = virtualDirs.Select((FolderBase node) => node.DbIndex);
            MainForm.TreeNodesData.ExcludeByDbIndex(TreeView.Type, dbIndexes);
            foreach (FolderBase item in virtualDirs)
            {
                item.Remove();
            }
        }

        if (directories.Any())
        {
            string[] hideText;
            switch (excludeType)
            {
                case ExcludeType.FullPath:
                    // The keys are built from the same property that HideDirectories later
                    // compares for the chosen mode.
                    hideText = Enumerable.ToArray(Enumerable.Select(directories, (ShellTreeNode node) => node.Name));
                    break;
                case ExcludeType.RelativePath:
                    hideText = Enumerable.ToArray(Enumerable.Select(directories, (ShellTreeNode node) => node.FullPath));
                    break;
                case ExcludeType.ByName:
                    hideText = Enumerable.ToArray(Enumerable.Select(directories, (ShellTreeNode node) => node.Text));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The exclusion is stored before the nodes are removed from the tree.
            MainForm.TreeNodesData.ExcludeByText(TreeView.Type, hideText);
            HideDirectories(TreeView.Nodes, hideText, excludeType);
        }

        // Removing nodes can change the tree selection. When it no longer matches the list view's
        // current node, the list view follows the selection.
        if (TreeView.ListView != null && TreeView.SelectedNode != TreeView.ListView.CurrentNode)
        {
            TreeView.ListView.Navigate((FolderBase)TreeView.SelectedNode, true, true);
        }
    }

    /// <summary>
    /// Walks the collection recursively and removes each node whose key matches,
    /// case-insensitively, so "Textures" also hides "textures". A matched node is removed together
    /// with its subtree, so its children are not searched. Matches are collected first and removed
    /// after the loop, so the collection is not modified while it is being enumerated.
    /// </summary>
    private static void HideDirectories(TreeNodeCollection treeViewNodes, string[] hideText, ExcludeType excludeType)
    {
        List<TreeNode> nodesToHide = new List<TreeNode>();
        foreach (TreeNode item in treeViewNodes)
        {
            if (item == null)
            {
                continue;
            }

            string value;
            switch (excludeType)
            {
                case ExcludeType.FullPath:
                    value = item.Name;
                    break;
                case ExcludeType.RelativePath:
                    value = item.FullPath;
                    break;
                case ExcludeType.ByName:
                    value = item.Text;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (Enumerable.Contains(hideText, value, StringComparer.OrdinalIgnoreCase))
            {
                nodesToHide.Add(item);
            }
            else
            {
                HideDirectories(item.Nodes, hideText, excludeType);
            }
        }

        foreach (TreeNode node in nodesToHide)
        {
            node.Remove();
        }
    }

    protected override bool IsEnable()
    {
        List<ShellTreeNode> processedTreeNodes = GetProcessedTreeNodes();
        // The caption is set before any check, so it reflects the current tree type even when the
        // command ends up disabled.
        base.Caption = string.Format(Resources.TreeViewCommands_HideFromCategoryCaptionFormat, TreeView.Type.GetLocalizedDescription());
        if (processedTreeNodes.Count < 1 || LabelEdit)
        {
            return false;
        }

        // While hidden directories are shown, hiding more would have no visible effect, so the
        // command is disabled.
        if (MainForm.TreeNodesData.IsShowHiddenDirectories(TreeView.Type))
        {
            return false;
        }

        if (processedTreeNodes.Any((ShellTreeNode n) => n is SceneMaterialFolder))
        {
            return false;
        }

        return true;
    }
}
