/*
 * Saves the materials of a virtual library (scene materials, material editor slots, or materials
 * on selected objects) to a .mat file the user chooses. A MaxScript collects the distinct
 * materials into a temporary library and saves it to a temp path. After a 200 ms wait, the temp
 * file is copied over the destination, with any existing destination moved aside first and that
 * backup deleted afterwards. The tree is then refreshed: either the selected folder, or the node
 * of the destination's directory. IsEnable only shows the command in the Materials tree for
 * scene-material library nodes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using XTreeView = Prinotix.Manager.ShellControls.TreeviewAsset;

namespace Prinotix.Manager.Commands
{
    internal class SaveMatToLibrary : TreeViewCommand
    {
        public SaveMatToLibrary(Plugin plugin, XTreeView treeView, CommandNames name = CommandNames.SaveAsMaterialLibrary)
            : base(plugin, treeView, name)
        {
            Caption = Localization.Properties.Resources.TreeViewCommands_SaveAsCaption;
        }

        public override void Execute()
        {
            UpdateState(false);
            if (!Enabled)
            {
                return;
            }

            if (!(GetFocusedNode() is IMaterialLibrary focusedLibraryNode))
            {
                return;
            }

            var saveDialog = new SaveFileDialog
            {
                Filter = "Material Libraries (*.mat)|*.mat", FilterIndex = 0, RestoreDirectory = true
            };

            if (saveDialog.ShowDialog(MainForm) != DialogResult.OK || string.IsNullOrWhiteSpace(saveDialog.FileName))
            {
                return;
            }

            var destination = saveDialog.FileName;
            // The script writes to this name with ".mat" appended. The safe form is embedded in
            // the script, while the plain path is used for the file checks.
            var tmp = System.IO.Path.GetTempFileName() + ".mat";
            var tmpPath = MaxScript.GetSafePath(tmp);

            string maxScriptContent = null;
            // Each branch opens a parenthesised script block and fills matLibrary. The findItem
            // test skips materials already added, so each material appears once. If no branch
            // matches, the content starts out null.
            if (focusedLibraryNode is SceneMaterialLibrary)
            {
                maxScriptContent =
                    "(local matLibrary = materialLibrary();" +
                    "for mat in sceneMaterials where findItem matLibrary mat == 0 do append matLibrary mat;";
            }
            else if (focusedLibraryNode is MaterialEditorLibrary)
            {
                // The loop covers material editor slots 1 through 24.
                maxScriptContent =
                    "(local matLibrary = materialLibrary();" +
                    "for i in 1 to 24 where findItem matLibrary meditMaterials[i] == 0 do " +
                    "  append matLibrary meditMaterials[i];";
            }
            else if (focusedLibraryNode is SelectedMaterialsLibrary)
            {
                // Only objects that have a material property set to a defined value contribute.
                maxScriptContent =
                    "(local matLibrary = materialLibrary();" +
                    "for obj in selection where isProperty obj #material and obj.Material != undefined and " +
                    "findItem matLibrary obj.Material == 0 do append matLibrary obj.Material;";
            }

            // This closes the block: it saves the library to the temp path, clears the variable
            // and runs a light garbage collection.
            maxScriptContent +=
                $";saveTempMaterialLibrary matLibrary \"{tmpPath}\";" +
                $"matLibrary=undefined;gc light:true;)";
            MaxScript.OnExecuteMaxScript(maxScriptContent, default(Plugin));

            System.Threading.Thread.Sleep(200);
            // If the temp file is not there after the wait, the destination is left untouched, but
            // the tree refresh below still runs.
            if (System.IO.File.Exists(tmp))
            {
                // The backup name is the destination with a random name appended, for example
                // "a.mat" plus "x1k2q3w4.e5r" gives "a.matx1k2q3w4.e5r".
                var backupDestination = destination + System.IO.Path.GetRandomFileName();
                if (System.IO.File.Exists(destination))
                {
                    System.IO.File.Move(destination, backupDestination);
                }

                System.IO.File.Copy(tmp, destination, true);
                System.IO.File.Delete(tmp);

                if (System.IO.File.Exists(backupDestination))
                {
                    System.IO.File.Delete(backupDestination);
                }
            }

            var newMaterialLibrary = TreeView?.SelectedNode;
            // Node keys are full paths, so a selected node matching the destination means the
            // saved file is what is already shown.
            if (newMaterialLibrary is not null && AssetPath.IsPathEquals(newMaterialLibrary.Name, destination))
            {
                MainForm.RefreshFolder(false, false);
                return;
            }

            // The destination is searched for recursively. If it is not in the tree, its directory
            // node is found and reloaded so the new file appears.
            var destinationMatLibrary = TreeView?.Nodes.Find(destination, true);
            if (destinationMatLibrary is null || destinationMatLibrary.Length == 0)
            {
                var dir = AssetPath.GetDirectoryName(destination);
                destinationMatLibrary = TreeView?.Nodes.Find(dir, true);
                if (destinationMatLibrary is null || destinationMatLibrary.Length == 0)
                {
                    return;
                }

                var treeView = TreeView;
                // All matching directory nodes are reloaded between BeginUpdate and EndUpdate, and
                // each of those calls goes through InvokeIfNeeded.
                treeView?.InvokeIfNeeded(() => { TreeView?.BeginUpdate(); });

                foreach (var node in destinationMatLibrary)
                {
                    if (node is ShellTreeNode directoryNode)
                    {
                        directoryNode.UpdateNodes(true);
                    }
                }

                var t = TreeView;
                t?.InvokeIfNeeded(() => { TreeView?.EndUpdate(); });
            }
        }

        protected override bool IsEnable()
        {
            // The base checks run first, and this command's rules only narrow them.
            if (!base.IsEnable())
            {
                return false;
            }

            var focusedNode = GetFocusedNode();
            // The focused node must be both a SceneMaterialFolder and an IMaterialLibrary.
            Visible = TreeView.Type == AssetCategory.Materials && focusedNode is SceneMaterialFolder &&
                      focusedNode is IMaterialLibrary;

            if (!Visible)
            {
                return false;
            }

            // The selected-materials library is disabled when no objects are selected in the
            // scene, because it would have nothing to save.
            if (focusedNode is SelectedMaterialsLibrary && GetNumSelectedNodesFromScene() == 0)
            {
                return false;
            }

            if (IsSeveralTreeNodesProcessed())
            {
                return false;
            }

            return true;
        }
    }
}
