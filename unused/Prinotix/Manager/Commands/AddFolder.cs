/*
 * Lets the user add folders to the tree by picking them in a folder dialog and then handing them
 * to the same drop handling used for drag and drop onto the focused node. The picked paths are
 * wrapped in a file-drop DataObject, so the drop handler decides where and how they are added.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using System.Windows.Forms;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.IO;

namespace Prinotix.Manager.Commands
{
    class AddFolder : TreeViewCommand
    {
        public AddFolder(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView)
        {
            Name = CommandNames.AddFolder;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            ShellTreeNode node = GetFocusedNode();
            using (var folderBrowser = new FolderBrowser(string.Empty, true))
            {
                // Stops without change when the dialog is cancelled or the selected path is not an
                // existing directory.
                if (folderBrowser.ShowDialog(MainForm) != DialogResult.OK || !System.IO.Directory.Exists(folderBrowser.SelectedPath)) { folderBrowser.Dispose(); return; }
                var dataObj = new DataObject();
                // The FileDrop format carries a string array of paths, so FileNames is turned into
                // an array here.
                dataObj.SetData(DataFormats.FileDrop, folderBrowser.FileNames.ToArray());
                folderBrowser.Dispose();
                // The focused node may not be a FolderBase, in which case null is passed. If no
                // handler comes back, or the handler refuses the data, nothing is added.
                var dragDropHandler = DragDropHandler.GetDragDropHandler(TreeView, node as FolderBase);
                if (dragDropHandler == null || !dragDropHandler.IsValidDropTarget(dataObj)) return;
                dragDropHandler.HandleDrop(dataObj);
            }
        }

        /// <summary>
        /// Disabled while a label is being edited and for the material folder, material library and
        /// system folder node kinds.
        /// </summary>
        protected override bool IsEnable()
        {
            if (TreeView.LabelEdit) return false;
            var node = GetFocusedNode();
            if (node is SceneMaterialFolder) return false;
            if (node is MaterialFolder) return false;
            if (node is MaterialLibrary) return false;
            if (node is SystemFolder) return false;
            return true;
        }
    }
}
