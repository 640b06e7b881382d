/*
 * Removes the focused folder from the tree's category after the user confirms in a dialog. The
 * node is deleted from the database first and then from the tree, and the dialog text states the
 * folder on the hard drive is not affected. If the removal left the tree with no selection while
 * the list view was showing the previously selected node, the list view navigates to null so it no
 * longer displays it. IsEnable sets a category-specific caption and refuses children of system or
 * material folders, scene material folders and a root Favorites node.
 */
using System;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Controls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class RemoveFolderFromCategory : TreeViewCommand
    {
        #region [Public Methods]
        public RemoveFolderFromCategory(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView)
        {
            Name = CommandNames.RemoveFolderfromCategory;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) { return; }

            var focusedNode = GetFocusedNode();
            string itemGUIName = string.Format("Remove \"{0}\" from \"{1}\" category?",
                AssetPath.GetFileName(focusedNode.Name), TreeView.Type);

            // Any answer other than OK, including closing the dialog, returns before anything is
            // changed.
            if (MessageBox.Show(MainForm, itemGUIName + "\n(Won't be applied to the folder on Hard Drive)", Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }

            PluginContext.DataBase.RemoveNode(focusedNode);

            // The selection is captured before Remove because removing the node can clear
            // TreeView.SelectedNode, which the check below compares against.
            var prevSelectedNode = TreeView.SelectedNode;
            focusedNode.Remove();

            if (prevSelectedNode != null && TreeView.SelectedNode == null && TreeView.ListView != null && TreeView.ListView.CurrentNode == prevSelectedNode)
            {
                TreeView.ListView.Navigate(null, true);
            }
        }

        protected override bool IsEnable()
        {
            var focusedNode = GetFocusedNode();
            if (focusedNode == null)
            {
                // The caption is set even when disabled, without the word folder, so the menu text
                // still names the category.
                Caption = string.Format("Remove from \"{0}\" category", TreeView.Type);
                return false;
            }
            Caption = string.Format("Remove folder from \"{0}\" category", TreeView.Type);

            if (focusedNode.Parent is SystemFolder || focusedNode.Parent is MaterialFolder)
            {
                return false;
            }

            if (focusedNode is SceneMaterialFolder)
            {
                return false;
            }

            if (focusedNode.Level == 0 && focusedNode is Favorites)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
