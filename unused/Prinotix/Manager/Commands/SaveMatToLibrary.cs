/*
 * Saves the materials of a virtual library node to a .mat file chosen in a save dialog. The node
 * can hold scene materials, material editor slots or the current selection's materials. Execute
 * builds a MAXScript snippet that collects the materials into a temporary materialLibrary, saves
 * it and releases it. It then refreshes the tree so that the new file shows up.
 */
using System;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
	internal class SaveMatToLibrary : TreeViewCommand
	{
		public SaveMatToLibrary(Product.Plugin plugin, TreeviewAsset treeView) : base(plugin, treeView)
		{
			Name = CommandNames.SaveMatToLibrary;
			Caption = "另存为";
		}

		public override void Execute()
		{
			UpdateState();
			if (!Enabled)
				return;
			var matLib = GetFocusedNode() as IMaterialLibrary;
			if (matLib == null)
				return;

			var sfd = new SaveFileDialog
			          	{
			          		Filter =
			          			"材质库 (*.mat)|*.mat",
			          		FilterIndex = 0,
			          		RestoreDirectory = true
			          	};
			if (sfd.ShowDialog(MainForm) == DialogResult.OK &&
				!String.IsNullOrEmpty(sfd.FileName))
			{
				string filename = sfd.FileName;
				string matLibFile = MaxScript.GetSafePath(filename);
				string getter = null;
				// Each snippet opens a block and appends a material only when findItem returns 0,
				// so a shared material is stored once. The format string below closes the block,
				// saves the library and runs a light garbage collection.
				if (matLib is SceneMaterialLibrary)
					getter =
						"(local matLibrary = materialLibrary();for mat in sceneMaterials where findItem matLibrary mat == 0 do append matLibrary mat;";
				else if (matLib is MaterialEditorLibrary)
					getter =
						"(local matLibrary = materialLibrary();for i in 1 to 24 where findItem matLibrary meditMaterials[i] == 0 do " +
						"  append matLibrary meditMaterials[i];";
				else if (matLib is SelectedMaterialsLibrary)
					getter =
						"(local matLibrary = materialLibrary();for obj in selection where isProperty obj #material " +
						"and obj.Material != undefined and findItem matLibrary obj.Material == 0 do " +
						"append matLibrary obj.Material;";
				MaxScript.OnExecuteMaxScript(string.Format(
					"{0};saveTempMaterialLibrary matLibrary \"{1}\";matLibrary=undefined;gc light:true;)",
					getter, matLibFile));
				// If the selected node is the saved file, its folder is refreshed. Otherwise, when
				// no node for the file exists yet, every node matching the parent directory
				// reloads its children.
				if (AssetPath.IsPathEquals(TreeView.SelectedNode.Name, filename))
				{
					MainForm.RefreshFolder();
				}
				else if (TreeView.Nodes.Find(filename, true).Length == 0)
				{
					string parent = System.IO.Path.GetDirectoryName(filename);
					foreach (var node in TreeView.Nodes.Find(parent, true))
					{
						var shellNode = node as ShellTreeNode;
						if (shellNode != null)
							shellNode.UpdateNodes(true);
					}
				}
			}
		}

		protected override bool IsEnable()
		{
			bool valid = base.IsEnable();
			if (!valid)
				return false;

			var focusedNode = GetFocusedNode();
			// The command is shown only in the material libraries tree, on a node that is both a
			// SceneMaterialFolder and an IMaterialLibrary.
			Visible = TreeView.Type == TreeViewType.MaterialLibraries &&
				focusedNode is SceneMaterialFolder &&
				focusedNode is IMaterialLibrary;
			if (!Visible)
				return false;
			// If this is a Selection, ensure it has something selected.
			if (focusedNode is SelectedMaterialsLibrary && GetNumSelectedNodesFromScene() == 0)
				return false;
			return true;
		}
	}
}
