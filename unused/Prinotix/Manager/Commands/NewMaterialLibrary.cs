/*
 * Creates a new .mat library inside the focused material folder by copying the file behind
 * CommonProperties.MaterialShell under a free name. It then reloads the folder, selects the new
 * library node and starts renaming it. The command is shown only in the material libraries tree.
 * It is enabled only on a MaterialFolder that has a shell object.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Properties;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Properties;
	internal class NewMaterialLibrary : TreeViewCommand
	{
		public NewMaterialLibrary(Product.Plugin plugin, TreeviewAsset treeView)
			: base(plugin, treeView)
		{
			Name = CommandNames.NewMaterialLibrary;
			Caption = "新材质库";
		}

		public override void Execute()
		{
			UpdateState();
			if (!Enabled)
				return;
			ShellTreeNode currentNode = GetFocusedNode();
			if (currentNode == null || currentNode.NodeShell == null)
				return;

			TreeView.SelectedNode = currentNode;
			// An empty result, or a path with no file behind it, ends the command here.
			string newLibPath = MakeNewMaterialLibrary(currentNode.NodeShell.ParsingName);
			if (!AssetPath.IsLegalPath(newLibPath) ||
				!File.Exists(newLibPath))
				return;

			TreeView.LabelEdit = true;
			currentNode.UpdateNodes(true);
			currentNode.Expand();

			var findNodes = currentNode.Nodes.Find(newLibPath, false);
			if (findNodes.Length == 0)
			{
				TreeView.LabelEdit = false;
				return;
			}
			MaterialLibrary newNode = (MaterialLibrary) findNodes[0];

			TreeView.SelectedNode = newNode;
			newNode.EnsureVisibleFixScrolling();	// Show the node in the view.
			TreeView.LabelEdit = true;
			TreeView.Select();
			newNode.BeginEdit();
		}

		private string MakeNewMaterialLibrary(string parentDirectory)
		{
			if (!AssetPath.IsLegalPath(parentDirectory))
				return string.Empty;
			// Create the shell object.
			string defaultFilename = AssetPath.Combine(parentDirectory,
				Caption + ".mat");
			try
			{
				// Caption.mat is tried first, then Caption (1).mat, Caption (2).mat and so on. For
				// example, with Caption.mat and Caption (1).mat taken, the check at no = 3 finds
				// Caption (2).mat free and breaks. After 10000 candidates the method gives up with
				// an empty string.
				for (int no = 1; no <= 10000; ++no)
				{
					if (!FileEx.Exists(defaultFilename))
						break;
					defaultFilename = AssetPath.Combine(parentDirectory,
						Caption + " (" + no + ").mat");
					if (no == 10000)
						return string.Empty;
				}

				if (!FileEx.Exists(defaultFilename))
				{
					FileOperation operation = new FileOperation(
						new[] { CommonProperties.MaterialShell.ParsingName },
						new[] { defaultFilename });
					// The path reported by the copy operation is returned; this is the key the
					// caller then searches for in the tree.
					if (operation.DoOperation(FileOperationType.Copy))
						return operation.OperationResult[0].NewPath;
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and shown in a message box, and the method then falls through
				// to the empty result.
				Logging.Instance.Warn(ex);
				MessageBox.Show(ex.Message, Resources._Error,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return string.Empty;
		}

		protected override bool IsEnable()
		{
			bool valid = base.IsEnable();
			if (!valid)
				return false;

			// Visibility depends only on the tree type, while being enabled also needs a
			// MaterialFolder focus.
			Visible = TreeView.Type == TreeViewType.MaterialLibraries;

			ShellTreeNode currentNode = GetFocusedNode();
			if (TreeView.Type != TreeViewType.MaterialLibraries || !(currentNode is MaterialFolder))
				return false;

			if (currentNode.NodeShell == null)
				return false;
			return true;
		}
	}
}
