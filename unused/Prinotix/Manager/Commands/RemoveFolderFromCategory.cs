/*
 * Removes the focused folder from the current category tree and from the database after the user
 * confirms. The folder on disk is left as it is. If the removed node was shown in the list view,
 * the list view is cleared.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class RemoveFolderFromCategory : TreeViewCommand
    {
        public RemoveFolderFromCategory(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView)
        {
            Name = CommandNames.RemoveFolderfromCategory;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            FolderBase node = GetFocusedNode();
            // Argument {0} is the folder's short name and {1} is the tree type, in that order in
            // the text.
            var Message = string.Format("是否从\"{1}\"类别中删除\"{0}\"?", AssetPath.GetFileName(node.Name), TreeView.Type);
            if (MessageBox.Show(MainForm, Message + "\n(将不会删除硬盘上的文件夹)",
                Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
            // Only the database entry and the tree node are removed. No file system call is made.
            CommonProperties.DataBase.RemoveNode(node);
            var selectedNode = TreeView.SelectedNode;
            node.Remove();
            // Clears the list view only when removing the node left the tree with no selection and
            // the list view was still showing that node.
            if (selectedNode != null && TreeView.SelectedNode == null && TreeView.ListView != null && TreeView.ListView.CurrentNode == selectedNode)
            {
                TreeView.ListView.Navigate(null, true);
            }
        }

        protected override bool IsEnable()
        {
            var node = GetFocusedNode();
            // The caption is set even when disabled, so the menu text always names the current
            // tree type.
            if (node == null) { Caption = string.Format("从\"{0}\"类别中删除", TreeView.Type); return false; }
            Caption = string.Format("从\"{0}\"类别中删除文件夹", TreeView.Type);
            // Children of system or material folders, scene material folders and a top-level
            // Favorites node cannot be removed.
            if (node.Parent is SystemFolder) return false;
            if (node.Parent is MaterialFolder) return false;
            if (node is SceneMaterialFolder) return false;
            if (node.Level == 0)
            {
                if (node is Favorites) return false;
            }
            return true;
        }
    }
}
