using System;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using static Prinotix.Manager.Assets.Properties;
    using Prinotix.Manager.Localization.Properties;
    internal class SetPathMaterial : MaterialTreeViewCommand
    {
        public SetPathMaterial(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            this.Caption = Resources.Preferences_TooltipSetPath;
        }

        public override void Execute()
        {
            // The state is checked again on run, because the selection may have changed since the
            // button was last updated.
            this.UpdateState();
            if (!this.Enabled)
            {
                return;
            }

            MaterialNode node = this.TreeView.SelectedNode as MaterialNode;
            if (node == null)
            {
                return;
            }

            // The list selection may be null; the code further down handles a null item.
            MaterialListItem selectedListItem = (MaterialListItem)this.TreeView.ListView.GetSelectedItem(0);
            ListViewItem item = MaxScript.OnSetTexturePath(this.TreeView, selectedListItem, node.MaterialInfo.AnimHandle);
            if (item == null)
            {
                return;
            }

            // The node is recorded by level, index and name, because the list refresh below can
            // replace tree nodes and the old reference may be gone.
            int level = node.Level;
            int index = node.Index;
            string name = node.Name;
            this.TreeView.SuspendDrawing();

            if (this.TreeView.SelectedNode == node)
            {
                // The cached thumbnails for the node and its parent are removed so they are
                // redrawn with the new texture.
                this.TreeView.ImageList.Images.RemoveByKey(node.MaterialInfo.AnimHandle.ToString());
                if (node.Parent != null)
                {
                    this.TreeView.ImageList.Images.RemoveByKey(((MaterialNode)node.Parent).MaterialInfo.AnimHandle.ToString());
                }
            }

            this.SaveMaterialLibrary(null);
            this.TreeView.ListView.BeginUpdateRefresh();

            // The old row is swapped for the new item, with its position kept in the CustomNumeric
            // column.
            if (selectedListItem != null)
            {
                int selectedListIndex = selectedListItem.Index;
                selectedListItem.Remove();

                MaterialListItem materialItem = (MaterialListItem)item;
                string[] subitems = new string[this.TreeView.ListView.Columns.Count];
                // The first two columns are left empty; only Type and CustomNumeric are filled in.
                subitems[0] = string.Empty;
                subitems[1] = string.Empty;
                subitems[this.TreeView.ListView.Columns["Type"].Index] = materialItem.MaterialInfo.Localizedname;
                subitems[this.TreeView.ListView.Columns["CustomNumeric"].Index] = selectedListIndex.ToString();
                item.SubItems.AddRange(subitems);
            }

            item = this.TreeView.ListView.Items.Add(item);
            // The selection-changed command runs inside the update block so dependent views pick
            // up the new item.
            CommandManager.GetCommand(this.PluginContext.Plugin, CommandNames.SelectionChanged)?.Execute();

            this.TreeView.ListView.EndUpdateRefresh(true);
            item.Selected = true;

            // The node is found again by name and matched by level and index to restore the
            // selection on the rebuilt tree.
            foreach (TreeNode n in this.TreeView.Nodes.Find(name, true))
            {
                if (n.Level == level && n.Index == index)
                {
                    this.TreeView.SelectedNode = n;
                    break;
                }
            }

            this.TreeView.ResumeDrawing(true);
        }

        public override void UpdateState(bool fastLook = false)
        {
            // The command is hidden everywhere except the material tree.
            if (this.TreeView?.ListView?.TreeView?.Type != AssetCategory.Materials)
            {
                this.Enabled = false;
                this.Visible = false;
                return;
            }

            this.Visible = true;
            MaterialNode node = this.TreeView.SelectedNode as MaterialNode;
            if (node == null)
            {
                this.Enabled = false;
                return;
            }

            // Only bitmap materials that already have a path can be changed.
            this.Enabled = node.MaterialInfo.SuperClass == MaterialSuperClass.Bitmap && !string.IsNullOrWhiteSpace(node.MaterialInfo.BitmapPath);
        }
    }
}
