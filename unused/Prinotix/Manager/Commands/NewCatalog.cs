/*
 * Adds a new catalog or favorites node to the asset tree and immediately opens it for renaming.
 * UpdateState runs IsEnable, which also sets Caption; Caption becomes the new node's text. Execute
 * then inserts the node and records it in the database. It hooks AfterLabelEdit so that a
 * cancelled rename undoes both.
 */
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands
{
	internal class NewCatalog : TreeViewCommand
	{
		public NewCatalog(Product.Plugin plugin, TreeviewAsset treeView) : base(plugin, treeView)
		{
			Name = CommandNames.NewCatalog;
		}

		public override void Execute()
		{
			UpdateState();
			if (!Enabled)
				return;
			FolderBase focusedNode = GetFocusedNode();
			FolderBase newCatalog;
			// Only a Favorites focus produces another Favorites node; any other focus, including
			// none, produces a Catalog.
			if (focusedNode is Favorites)
				newCatalog = new Favorites(Caption);
			else 
				newCatalog = new Catalog(Caption);
			
			if (focusedNode == null)
			{
				TreeView.Nodes.Add(newCatalog);
			}
			else
			{
				focusedNode.Expand();
				// Index 0 places the new node first among the focused node's children.
				focusedNode.Nodes.Insert(0, newCatalog);
				focusedNode.Expand();
			}

			CommonProperties.DataBase.AddNode(newCatalog);

			// Removing before adding keeps this handler attached only once when Execute runs
			// again.
			TreeView.AfterLabelEdit -= TreeView_AfterLabelEdit;
			TreeView.AfterLabelEdit += TreeView_AfterLabelEdit;
			// TreeNode.BeginEdit throws while the tree's LabelEdit is false, so it is switched on
			// just before.
			TreeView.LabelEdit = true;
			newCatalog.BeginEdit();
		}

		protected void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.CancelEdit)
			{
				// A cancelled name edit throws the new node away, and its database record added in
				// Execute, so no unnamed catalog is left behind.
				CommonProperties.DataBase.RemoveNode(e.Node as FolderBase);
				e.Node.Remove();
				TreeView.LabelEdit = false;
			}
			// The handler detaches itself after one edit, whether it was confirmed or cancelled.
			TreeView.AfterLabelEdit -= TreeView_AfterLabelEdit;
		}

		/// <summary>
		/// The base check is not called, so a null focused node is allowed here; Execute then adds
		/// the catalog at the tree root.
		/// </summary>
		protected override bool IsEnable()
		{
			// don't execute when Label Edit is active
			if (TreeView.LabelEdit)
				return false;

			var focusedNode = GetFocusedNode();
			if (focusedNode is Favorites)
				Caption = "新收藏夹";
			else Caption = "新目录";

			if (focusedNode is SceneMaterialFolder)
				return false;
			if (focusedNode is MaterialFolder)
				return false;
			if (focusedNode is MaterialLibrary)
				return false;
			if (focusedNode is SystemFolder)
				return false;
			return true;
		}
	}
}
