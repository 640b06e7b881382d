/*
 * Saves the materials of the scene selection into the current material library file by reusing the
 * drop path. IsEnableCommand serves both UpdateState and Execute. It requires the materials tree,
 * a current MaterialLibrary of type Mat, a non-empty scene selection, and a MaxScript check that
 * some selected object has a Material; when a check fails it fills Info with a message. Execute
 * then collects the selection's material items from the SelectedMaterialsLibrary node and drops
 * them as DragData on the current folder's handler.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    internal class SaveMatFromSelection : ShellListItemCommand
    {
        public SaveMatFromSelection(Product.Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.SaveMatFromSelection;
        }

        public override void Execute()
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }
            if (!IsEnableCommand())
                return;
            
            SelectedMaterialsLibrary selectedMaterials = SceneMaterialFolder.GetSceneMaterialNode<SelectedMaterialsLibrary>(ListView.TreeView);
            // MaxScript returns the list items for the selected materials; a null or empty result
            // ends the command.
            ListViewItem[] selectionItems = MaxScript.OnNavigateToMaterial(ListView, selectedMaterials);

            if (selectionItems == null || selectionItems.Length < 1)
            {
                return;
            }

            IDataObject dataObject = new DataObject();
            DragData dragData = new DragData(selectedMaterials, new List<ListViewItem>(selectionItems), true);
            dataObject.SetData(dragData);

            if (ListView.CurrentNode != null)
            {
                var ff = DragDropHandler.GetDragDropHandler(ListView.TreeView, ListView.CurrentNode as FolderBase);
                if (ff == null || !ff.IsValidDropTarget(dataObject))
                {
                    return;
                }
                ff.HandleDrop(dataObject);
            }
        }

        private bool IsEnableCommand()
        {
            if (ListView == null)
            {
                Enabled = false;
                return false;
            }

            Visible = ListView.TreeView != null && ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials;
            if (!Visible)
            {
                Enabled = false;
                return false;
            }

            // The MaxScript query runs only after the cheaper checks pass; it exits with true at
            // the first selected object whose Mat property has superclass Material, otherwise it
            // yields false.
            bool canSave = (ListView.CurrentNode as MaterialLibrary) != null && (ListView.CurrentNode as MaterialLibrary).Type == Extensions.MatLIbType.Mat && AbstractCommand.GetNumSelectedNodesFromScene() != 0 ? MaxScript.OnExecuteMaxScript<bool>("(local objWithMats = false;for obj in selection where isProperty obj #Mat and superClassOf obj.Mat == Material do exit with objWithMats = true;objWithMats)", 0) : false;
            if (!canSave)
            {
                string message = string.Empty;
                // The message gives the first failing reason in this order: empty selection, then
                // a current node that is not a MaterialLibrary, otherwise no materials in the
                // selection.
                if (AbstractCommand.GetNumSelectedNodesFromScene() == 0)
                    message += Resources.Commands_SelectionSetEmptyMessage;
                else if (!(ListView.CurrentNode is MaterialLibrary))
                    message += Resources.Commands_SelectMaterialLibraryFileMessage;
                else
                    message += Resources.Commands_SelectionHasNoMaterialsMessage;
                Info = new Message(Resources.Commands_SaveMaterialsCaption, message);
            }
            Enabled = canSave;
            return canSave;
        }

        public override void UpdateState(bool fastLook = false)
        {
            IsEnableCommand();
        }
    }
}
