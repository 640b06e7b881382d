/*
 * Saves a given material from the material editor into the current list folder by simulating a
 * drop. It wraps the item in DragData sourced from the MaterialEditorLibrary node of the tree and
 * passes it to the current folder's drag-drop handler.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    internal class SaveMatFromMatEditor : ShellListItemCommand
    {
        private readonly MaterialListItem item;

        public SaveMatFromMatEditor(Product.Plugin plugin, ShellListView listView, MaterialListItem item)
            : base(plugin, listView)
        {
			Name = CommandNames.SaveMatFromEditor;
			this.item = item;
        }

        public override void Execute()
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }

            var editorLIbrary = SceneMaterialFolder.GetSceneMaterialNode<MaterialEditorLibrary>(ListView.TreeView);
            IDataObject dataObject = new DataObject();
            DragData dragData = new DragData(editorLIbrary, item, true);
            // The data object carries the DragData exactly as a real drag would, so the handler's
            // usual validation and drop logic apply.
            dataObject.SetData(dragData);

            if (ListView.CurrentNode != null)
            {
                var ff = DragDropHandler.GetDragDropHandler(ListView.TreeView, ListView.CurrentNode as FolderBase);
                // The drop happens only when the handler accepts the payload; with no current node
                // nothing is done.
                if (ff == null || !ff.IsValidDropTarget(dataObject))
                {
                    return;
                }
                ff.HandleDrop(dataObject);
            }
        }
    }
}
