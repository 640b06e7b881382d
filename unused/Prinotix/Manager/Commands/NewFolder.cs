/*
 * Creates a new directory on disk under the focused shell folder and reloads that folder's
 * children so the directory appears as a node. It then selects the node, records it in the
 * database and opens it for renaming. IsEnable limits this to trees other than the material
 * libraries tree, and to folder nodes backed by a shell object.
 */
using System.IO;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands
{
	internal class NewFolder : TreeViewCommand
	{
		public NewFolder(Product.Plugin plugin, TreeviewAsset treeView)
			: base(plugin, treeView)
		{
			Name = CommandNames.NewFolder;
		}

		public override void Execute()
		{
			UpdateState();
			if (!Enabled)
				return;

			ShellTreeNode currentNode = GetFocusedNode();
			if (currentNode == null || currentNode.NodeShell == null)
				return;

			string newDirectoryName = DirectoryEx.MakeNewFolder(currentNode.NodeShell.ParsingName);
			if (!AssetPath.IsLegalPath(newDirectoryName) ||
				!Directory.Exists(newDirectoryName))
				return;

			// LabelEdit is turned on before the reload because BeginEdit at the end throws while
			// it is false. It is turned off again if the node cannot be found.
			TreeView.LabelEdit = true;
			currentNode.UpdateNodes(true);
			currentNode.Expand();
			
			// Matches only direct children whose Name equals the created directory's path.
			var findNodes = currentNode.Nodes.Find(newDirectoryName, false);
			if (findNodes.Length == 0)
			{
				TreeView.LabelEdit = false;
				return;
			}
			FolderBase newNode = (FolderBase) findNodes[0];

			TreeView.SelectedNode = newNode;
			newNode.EnsureVisibleFixScrolling();
			CommonProperties.DataBase.AddNode(newNode);
			if (newNode.NodeShell != null)
				findNodes[0].BeginEdit();
		}

		protected override bool IsEnable()
		{
			bool valid = base.IsEnable();
			if (!valid)
				return false;

			ShellTreeNode currentNode = GetFocusedNode();
			if (TreeView.Type == TreeViewType.MaterialLibraries || (currentNode == null ))
				return false;

			if (currentNode is Favorites)
				return false;
			if (currentNode is SceneMaterialFolder)
				return false;
			if (currentNode is MaterialFolder)
				return false;
			if (currentNode is MaterialLibrary)
				return false;
			if (currentNode.NodeShell == null)
				return false;
			return true;
		}
	}
}
