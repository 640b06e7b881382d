/*
 * Publishes the selected material as DragData on CommonProperties.DataObject, together with a
 * Preferred DropEffect that marks it as a copy or a move. Execute(bool) is the shared path: this
 * class passes true, and CutMaterial passes false.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class CopyMaterial : MaterialTreeViewCommand
    {
        #region constructor

        public CopyMaterial(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            Caption = "复制";
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!this.Enabled)
                return;

            Execute(true);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Leaves an empty DataObject when there is no list view or current node. Otherwise it
        /// wraps the selected node's list item in DragData, with the current folder as source. It
        /// throws when the node has no list item, and the current node must be a FolderBase or the
        /// cast throws.
        /// </summary>
        protected void GetDataObjects(out DataObject dataObject)
        {
            dataObject = new DataObject();
            if (TreeView.ListView != null && TreeView.ListView.CurrentNode != null)
            {
                var node = TreeView.SelectedNode as MaterialNode;
                MaterialListItem item = TreeView.GetMaterialItem(node);
                if (item == null)
                {
                    throw new System.NullReferenceException();
                }

                var list = new List<ListViewItem> { item };
                var fNode = (FolderBase)TreeView.ListView.CurrentNode;
                var dragData = new DragData(fNode, list, true);

                dataObject.SetData(dragData);
            }
        }

        /// <summary>
        /// The four bytes are the drop-effect value as a little-endian 32-bit integer.
        /// </summary>
        protected static MemoryStream GetDropEffectStream(bool copyEffect)
        {
            byte[] bytes;
            // 5 = Copy, 2 = Move
            if (copyEffect)
                bytes = new byte[] { 5, 0, 0, 0 };
            else
                bytes = new byte[] { 2, 0, 0, 0 };

            var dropEffect = new MemoryStream();
            dropEffect.Write(bytes, 0, bytes.Length);

            return dropEffect;
        }

        protected void Execute(bool copyEffect)
        {
            DataObject dataObject;

            GetDataObjects(out dataObject);

            // a Preferred DropEffect of 5 indicates a copy operation, while a DropEffect of 2 indicates a move.
            MemoryStream dropEffect = GetDropEffectStream(copyEffect);

            if (dataObject == null)
                return;

            // The data object, carrying its drop effect, is stored as CommonProperties.DataObject,
            // where it is shared beyond this command.
            dataObject.SetData("Preferred DropEffect", dropEffect);
            CommonProperties.DataObject = dataObject;
            CommonProperties.DataObject.SetData("Preferred DropEffect", dropEffect);
        }

        #endregion
    }
}
