/*
 * Replaces the materials selected in a scene material list with one dragged material by running
 * generated MaxScript for each target. Execute reads DragData from the shared
 * CommonProperties.DataObject. It keeps selected material items that are not the dragged item and
 * have the same super class. It then calls replaceInstances with either the dragged material or a
 * copy of it. If at least one script reports success, it locates the dragged material's entry
 * (unless the source node is a SceneMaterialFolder) and refreshes the folder. UpdateState shows
 * the command only under a scene material folder and enables it through CanReplaceMatMaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;

namespace Prinotix.Manager.Commands
{
    internal class ReplaceMat : ShellListItemCommand
    {
        public ReplaceMat(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            // State is evaluated again here, so a menu state computed earlier cannot run the
            // command once the drag data no longer qualifies.
            if (!Enabled)
                return;

            var iData = CommonProperties.DataObject;
            if (iData == null)
                return;
            DragData dragData;
            try
            {
                // Any exception while reading or casting the drag data, or touching its Node, is
                // logged as a warning and the command does nothing.
                dragData = (DragData)iData.GetData(typeof(DragData));
                if (dragData.Node == null)
                    return;
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn(ex);
                return;
            }

            // Only the first dragged item is used; an AnimHandle of 0 is treated as having no
            // material to look up.
            var dragItem = dragData.ListItems[0] as MaterialListItem;
            if (dragItem == null || dragItem.MaterialInfo == null || dragItem.MaterialInfo.AnimHandle == 0)
                return;

            //目标MAT项目
            var selectItems = new List<MaterialListItem>();
            foreach (var index in ListView.SelectedIndices)
            {
                var item = ListView.Items[(int)index] as MaterialListItem;
                // Targets must differ from the dragged item and share its super class; mismatched
                // selections are skipped silently.
                if (item?.MaterialInfo != null && !Equals(item, dragItem) && item.MaterialInfo.SuperClass == dragItem.MaterialInfo.SuperClass)
                    selectItems.Add(item);
            }

            //用拖动的子材质替换目标材质的子材质，默认替换为复制材质
            bool result = false;
            foreach (var item in selectItems)
            {
                // If the drag comes from the node being shown, or both ends are scene material
                // libraries, targets get the dragged material instance itself. Otherwise each
                // target gets its own copy.
                bool isProps = Equals(dragData.Node, ListView.CurrentNode)
                                || (dragData.Node is SceneMaterialLibrary && ListView.CurrentNode is SceneMaterialLibrary);
                // The script finds both materials by anim handle, replaces only when both exist,
                // and evaluates to true. On an exception it prints the error and evaluates to
                // false.
                string scriptStr = "try(";
                scriptStr += string.Format("local dragMat = GetAnimByHandle {0};\n", dragItem.MaterialInfo.AnimHandle);
                scriptStr += string.Format("local mat = GetAnimByHandle {0};\n", item.MaterialInfo.AnimHandle);
                scriptStr += "if mat != undefined and dragMat != undefined do(\n";
                if (isProps)
                    scriptStr += string.Format("replaceInstances mat dragMat;\n");
                else
                    scriptStr += string.Format("replaceInstances mat (copy dragMat);\n");
                scriptStr += "format \"Material % replaced to %\n\" (mat as string) (dragMat as string));\n";
                scriptStr += "true";
                scriptStr += ")catch(print(getCurrentException());false)";
                // result becomes true if any target succeeded; for example, outcomes false, true,
                // false leave result true.
                result = MaxScript.OnExecuteMaxScript<bool>(scriptStr) | result;
            }

            if (!result)
                return;

            // The locate command gets the source node's name and the dragged material's handle.
            if (!(dragData.Node is SceneMaterialFolder))
                MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.LocateMaterialEntry,
                                             dragData.Node.Name, dragItem.MaterialInfo.AnimHandle);
            if (MainForm != null)
                MainForm.RefreshFolder(false);
        }

        public override void UpdateState()
        {
            // Visible only when the list belongs to a scene material tree and its current node
            // sits directly under a SceneMaterialFolder.
            Visible = ListView.TreeView != null
                && ListView.TreeView.Type == TreeViewType.SceneMateril
                && ListView.CurrentNode != null
                && ListView.CurrentNode.Parent is SceneMaterialFolder;

            if (!Visible) return;

            var iData = CommonProperties.DataObject;
            if (iData == null || !iData.GetDataPresent(typeof(DragData)))
            {
                Enabled = false;
                return;
            }

            var dragData = (DragData)iData.GetData(typeof(DragData));
            // Enablement depends on both the drag payload and the current selection.
            Enabled = CanReplaceMatMaps(dragData, ListView.SelectedShellItems);
        }

        /// <summary>
        /// Requires a copy drag of exactly one MaterialListItem and at least one selected item with
        /// material info. The dragged material must not be among the selection, and at least one
        /// selected material must share its super class. For example, dragging A onto a selection
        /// {A, B} returns false even if B matches, because A is selected.
        /// </summary>
        private static bool CanReplaceMatMaps(DragData dragData, IEnumerable<ListItemBase> selectedListItems)
        {
            if (!dragData.IsCopyListItems || dragData.ListItems.Count > 1
                || !(dragData.ListItems[0] is MaterialListItem))
                return false;
            var sItems = selectedListItems.Cast<MaterialListItem>().Where(item => item != null && item.MaterialInfo != null).ToList();
            if (sItems.Count == 0)
                return false;
            var dragMatItem = (MaterialListItem)dragData.ListItems[0];
            if (dragMatItem.MaterialInfo == null)
                return false;
            if (sItems.FirstOrDefault(itm => dragMatItem.MaterialInfo.Equals(itm.MaterialInfo)) != null)
                return false;
            if (sItems.FirstOrDefault(itm => itm.MaterialInfo.SuperClass == dragMatItem.MaterialInfo.SuperClass) == null)
                return false;
            return true;
        }
    }
}
