/*
 * Sets a new path for the selected bitmap and replaces the list item with the one MaxScript
 * returns. It drops the cached tree images for the node and its parent, saves the library, and
 * swaps the list item while keeping its row index. It then reselects the tree node with the same
 * name, level and index. Tree drawing is suspended from the image removal to the reselection.
 */
using System;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using ControlExtensions = Prinotix.Forms.Extensions.ControlExtensions;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class SetPathMaterial : MaterialTreeViewCommand
    {
        #region constructor

        public SetPathMaterial(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            Caption = "Set Path";
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!this.Enabled)
                return;

            var node = TreeView.SelectedNode as MaterialNode;
            if (node == null)
                return;

            // Assumes a selected MaterialListItem, since its Index and Remove are used later.
            var currentItem = (MaterialListItem) TreeView.ListView.GetSelectedItem(0);


            // A null result ends the command before any image, library or list change.
            ListViewItem setPathItem = MaxScript.OnSetTexturePath(TreeView, currentItem, node.MaterialInfo.AnimHandle);
            if (setPathItem == null)
                return;

            // Level, Index and Name are kept so that the tree can be searched by them after the
            // list swap, instead of reusing node.
            int index = node.Level;
            int curI = node.Index;
            string name = node.Name;
            ControlExtensions.SuspendDrawing(TreeView);
            if (TreeView.SelectedNode == node)
            {
                // Remove the key value cache
                TreeView.ImageList.Images.RemoveByKey(node.MaterialInfo.AnimHandle.ToString());
                // The parent's image is dropped under its own handle key; the cast assumes the
                // parent is a MaterialNode.
                if (node.Parent != null)
                {
                    TreeView.ImageList.Images.RemoveByKey(
                        ((MaterialNode) node.Parent).MaterialInfo.AnimHandle.ToString());
                }
            }

            SaveMaterialLibrary();

            TreeView.ListView.BeginUpdateRefresh();
            int oldIndex = currentItem.Index;
            currentItem.Remove();

            var newItem = (MaterialListItem) setPathItem;
            // The new row gets one string per column: the first two are blank, the Material column
            // gets the material name and the RowIndex column gets the old position. For example,
            // replacing the item at index 4 writes "4".
            var subItemStrings = new string[TreeView.ListView.Columns.Count];
            subItemStrings[0] = string.Empty;
            subItemStrings[1] = string.Empty;
            subItemStrings[TreeView.ListView.Columns[ListColumnType.Material.ToString()].Index] =
                newItem.MaterialInfo.Localizedname;
            subItemStrings[TreeView.ListView.Columns[ListColumnType.RowIndex.ToString()].Index] =
                oldIndex.ToString();
            setPathItem.SubItems.AddRange(subItemStrings);

            // Items.Add returns the added item, which is then selected.
            setPathItem = TreeView.ListView.Items.Add(setPathItem);
            setPathItem.Selected = true;

            TreeView.ListView.EndUpdateRefresh();
            // Find searches all levels by key. The first match at the saved level and index is
            // selected; if none matches, the selection is left as it is.
            foreach (TreeNode i in TreeView.Nodes.Find(name, true))
            {
                if (i.Level == index && i.Index == curI)
                {
                    TreeView.SelectedNode = i;
                    break;
                }
            }

            ControlExtensions.ResumeDrawing(TreeView);
        }

        public override void UpdateState()
        {
            var node = TreeView.SelectedNode as MaterialNode;
            if (node == null)
            {
                Enabled = false;
                return;
            }

            // Only Bitmap nodes with a non-empty BitmapPath qualify.
            if (node.MaterialInfo.SuperClass == MaterialSuperClass.Bitmap &&
                !String.IsNullOrEmpty(node.MaterialInfo.BitmapPath))
            {
                Enabled = true;
                return;
            }
            Enabled = false;
        }

        #endregion
    }
}
