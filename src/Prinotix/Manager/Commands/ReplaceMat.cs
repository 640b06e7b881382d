/*
 * Drop-driven command that replaces the selected materials in a scene material library with one
 * dragged material. UpdateState reads DragData from the shared PluginContext data object.
 * CanReplaceMatMaps accepts it only for a single copied MaterialListItem that is not already among
 * the targets and shares a superclass with at least one target. Execute rebuilds the target list,
 * hands it to MaxScript with the dragged item first, and refreshes the folder only when MaxScript
 * changed the list's count.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    internal class ReplaceMat : ShellListItemCommand
    {

        public ReplaceMat(Product.Plugin plugin, ShellListView listView) : base(plugin, listView) { }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }
            // Execute re-reads the drag payload instead of reusing what UpdateState saw; a failed
            // extraction is logged as a warning and ends the command.
            var dataObject = PluginContext.DataObject;
            if (dataObject == null)
            {
                return;
            }
            DragData dragData;

            try
            {
                dragData = (DragData)dataObject.GetData(typeof(DragData));
                if (dragData.Node == null)
                {
                    return;
                }
            }
            catch (Exception innerException)
            {
                Proxy.Logging.Instance.Warn(innerException);
                return;
            }

            var draggedItem = dragData.ListItems[0] as MaterialListItem;
            // An AnimHandle of 0 is taken to mean there is no scene material to replace with.
            if (draggedItem?.MaterialInfo == null || draggedItem.MaterialInfo.AnimHandle == 0)
            {
                return;
            }
            var updateTargets = new List<MaterialListItem>();
            foreach (int index in ListView.SelectedIndices)
            {
                MaterialListItem targetListItem = ListView.Items[index] as MaterialListItem;
                // The dragged item itself and items of a different SuperClass are skipped: with
                // three selected items where one is the dragged item and one has another
                // superclass, one target remains.
                if (targetListItem?.MaterialInfo != null && !object.Equals(targetListItem, draggedItem) && targetListItem.MaterialInfo.SuperClass == draggedItem.MaterialInfo.SuperClass)
                {
                    updateTargets.Add(targetListItem);
                }
            }

            var values = updateTargets.Select(item => new MatDictionary(item, item.Name)).ToList();
            // The dragged item is placed at index 0, ahead of the targets; MaxScript receives the
            // list by ref and may change it.
            values.Insert(0, new MatDictionary(draggedItem, draggedItem.Name));

            // An unchanged count after the call is treated as nothing replaced, so the command
            // ends without a refresh.
            var oldCount = values.Count;
            var operation = Operation.Replace;

            // Dragging within the same folder, or between two SceneMaterialLibrary nodes, adds
            // Move to Replace.
            if (dragData.Node.Equals(ListView.CurrentNode) || (dragData.Node is SceneMaterialLibrary && ListView.CurrentNode is SceneMaterialLibrary))
            {
                operation = Operation.Replace | Operation.Move;
            }
            MaxScript.OnMaterialsOperation(ListView, ref values, ListView.CurrentNode, operation);
            if (values.Count == oldCount)
            {
                return;
            }
            // For sources other than a SceneMaterialFolder, a GetAll MaxScript command is sent
            // with the source node's name and the dragged material's handle.
            if (!(dragData.Node is SceneMaterialFolder))
            {
                MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAll, new object[] { dragData.Node.Name, draggedItem.MaterialInfo.AnimHandle });
            }
            MainFormBase mainForm = MainForm;
            if (mainForm == null)
            {
                return;
            }
            mainForm.RefreshFolder(false, false);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }

            // Visible only when the current node sits directly under a SceneMaterialFolder in the
            // materials tree.
            Visible = ListView.TreeView != null && ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials && (ListView.CurrentNode?.Parent is SceneMaterialFolder);
            if (!Visible)
            {
                Enabled = false;
                return;
            }
            var dataObject = PluginContext.DataObject;
            if (dataObject == null || !dataObject.GetDataPresent(typeof(DragData)))
            {
                Enabled = false;
                return;
            }
            var dragData = (DragData)dataObject.GetData(typeof(DragData));
            // Enabled therefore changes while a drag is in progress, following whatever data
            // object the plugin context holds.
            Enabled = CanReplaceMatMaps(dragData, ListView.SelectedShellItems);
        }

        private static bool CanReplaceMatMaps(DragData dragData, IEnumerable<ListItemBase> selectedListItems)
        {
            // Only a copy drag of exactly one MaterialListItem qualifies; a move drag or a drag of
            // two items returns false.
            if (!dragData.IsCopyListItems || dragData.ListItems.Count > 1 || !(dragData.ListItems[0] is MaterialListItem))
            {
                return false;
            }

            // Selected items without MaterialInfo are dropped before the checks below.
            var targetMatItems = selectedListItems.Cast<MaterialListItem>().Where(item => item?.MaterialInfo != null).ToList();
            if (targetMatItems.Count == 0)
            {
                return false;
            }

            var dragMatItem = (MaterialListItem)dragData.ListItems[0];
            if (dragMatItem.MaterialInfo == null)
            {
                return false;
            }

            // Refused if the dragged material equals any target's MaterialInfo, so a material
            // cannot replace itself.
            if (targetMatItems.FirstOrDefault(itm => dragMatItem.MaterialInfo.Equals(itm.MaterialInfo)) != null)
            {
                return false;
            }

            // At least one target must share the dragged material's SuperClass; Execute later
            // drops the targets that do not.
            if (targetMatItems.FirstOrDefault(itm => itm.MaterialInfo.SuperClass == dragMatItem.MaterialInfo.SuperClass) == null)
            {
                return false;
            }
            return true;
        }
    }
}
