/*
 * Applies the single selected list item to the objects currently selected in the 3ds Max scene,
 * bound to F8. UpdateState sets visibility from the tree type: material trees always show the
 * command, while other trees show it only when an IES item is selected. It then enables the
 * command from the list and scene selections, and builds an explanatory Info message when it stays
 * disabled. Execute re-runs UpdateState. It then sends IES items through the web-file assignment,
 * and material items through the drag-and-drop handler aimed at the selected scene nodes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using static Prinotix.Manager.Assets.Properties;
    /// <summary>
    /// Define replace selection with object command.
    /// </summary>
    class AssignToSelection : ShellListItemCommand
    {
        /// <summary>
        /// Initializes a new instance of the AssignToSelection class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        public AssignToSelection(Plugin plugin, ShellListView listView) :
            base(plugin, listView)
        {
            this.Name = CommandNames.AssignToSelection;
            this.ShortcutKeys = Keys.F8;
        }

        public override void Execute()
        {
            // State is recomputed because Execute can be reached through the shortcut key, so the
            // scene selection must be checked again before anything is applied.
            this.UpdateState();
            if (this.Enabled == false)
            {
                return;
            }

            // Only the first selected item is used; UpdateState enables the command only when
            // exactly one list item is selected.
            var selectedItem = this.ListView.GetSelectedItem(0);
            // IES items take their own path and never reach the material checks or the drag
            // handler below.
            if (ItemsFilter.FilterItem(AssetCategory.IES, selectedItem))
            {
                //  Web files
                MaxScript.OnAssignWebFile(this.ListView, selectedItem.Name);
                return;
            }

            //  Check whether there is any valid material
            if (this.ListView.SelectedShellItems.Cast<MaterialListItem>().All(itm => (itm.MaterialInfo.SuperClass & MaterialSuperClass.Material) == 0))
            {
                return;
            }

            // The selected items are packaged as drag data from the current node, so the material
            // is applied through the drag-and-drop handler rather than a separate assignment path.
            DragData dragData = new DragData(this.ListView.CurrentNode, this.ListView.SelectedShellItems.Cast<ListViewItem>().ToList(), true);
            // Without a main form or a tree view no handler can be built, so the command does
            // nothing.
            if (this.MainForm == null || this.ListView.TreeView == null)
            {
                return;
            }

            // The handler is picked by the tree type; a null result means none fits and nothing is
            // applied.
            var data = ListViewDragDropHandler.GetDragDropHandler(MainForm, this.ListView, this.ListView.TreeView.Type, dragData);
            if (data == null)
            {
                return;
            }
                
            // MAXScript collects the animation handle of every selected scene object; if the
            // script fails, the catch yields #(0), so the array holds a single zero handle instead
            // of throwing.
            var selectionHandles = MaxScript.OnExecuteMaxScript<ulong[]>("try(for obj in selection collect (getHandleByAnim obj))catch(#(0))");
            // The drop is issued against Target.Node with the collected handles, no modifier keys
            // and a zero point, since no mouse drop took place.
            MaxScript.OnDragDropMaterialsItems(this.ListView, data.DragData, data.Type, Prinotix.Manager.Target.Node, selectionHandles, Keys.None, new Point());
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // A missing list only disables the command, while a missing tree view also hides it.
            if (this.ListView.TreeView == null)
            {
                this.Visible = false;
                this.Enabled = false;
                return;
            }

            if (this.ListView.TreeView.Type == AssetCategory.Materials)
            {
                this.Visible = true;
            }
            else   // IES menu
            {
                if (this.ListView.SelectedShellItems.Any(item => ItemsFilter.FilterItem(AssetCategory.IES, item)))
                {
                    this.Visible = true;
                }
                else
                {
                    this.Visible = false;
                }
            }

            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            bool selected;
            // Both selections are required; for example, one material selected with no scene
            // objects, or two materials selected with three objects, gives selected = false.
            if (this.ListView.SelectedIndices.Count != 1 || GetNumSelectedNodesFromScene() < 1)
            {
                selected = false;
            }
            else
            {
                var selectedItem = this.ListView.GetSelectedItem(0);
                if (ItemsFilter.FilterItem(AssetCategory.IES, selectedItem))
                {
                    //  Check whether there is any light selected in 3DSMax environment
                    selected = MaxScript.OnExecuteMaxScript<bool>("(local iesObjects = for obj in selection where superClassOf obj == light collect obj;iesObjects.Count > 0)");
                }
                else
                {
                    // Here SuperClass must equal Material exactly, whereas Execute accepts any
                    // item whose SuperClass has the Material flag among others.
                    selected = this.ListView.SelectedShellItems.Cast<MaterialListItem>().Any(itm => itm.MaterialInfo.SuperClass == MaterialSuperClass.Material);
                }
            }

            if (!selected)
            {
                // The message is built from two parts that can both apply: two items selected over
                // an empty scene selection gives the select-one text followed by the
                // empty-selection text, while one item over a scene with no lights gives an empty
                // message.
                var message = string.Empty;
                if (this.ListView.SelectedIndices.Count != 1 && this.ListView.TreeView != null)
                {
                    message = this.ListView.TreeView.Type == AssetCategory.Materials
                        ? Resources.Commands_PleaseSelectOneMaterialMessage
                        : Resources.Commands_PleaseSelectOneIesFileMessage;
                }

                //  No object selected in 3DSMax environment
                if (GetNumSelectedNodesFromScene() == 0)
                {
                    message += Resources.Commands_SelectionSetEmptyMessage;
                }

                this.Info = new Message(Resources.Commands_AssignToSelectionCaption, message);
            }

            this.Enabled = selected;
        }
    }
}
