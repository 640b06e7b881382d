/*
 * Copies the current selection into two data objects and gates the action through UpdateState. One
 * object is stored in CommonProperties.DataObject for the application's own paste and carries a
 * DragData of the source node, or of the folder and items. The other is placed on the Windows
 * clipboard with file-drop paths and text. GetDataObjects builds both, and Execute(bool) attaches
 * a Preferred DropEffect stream to each. Cut derives from this class and reuses Execute(bool) with
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Microsoft.WindowsAPICodePack.Shell;
using Prop = Prinotix.Manager.CommonProperties;

namespace Prinotix.Manager.Commands
{
    public class Copy : EditCommand
    {
        public Copy(Plugin plugin, Control control, CommandNames name = CommandNames.Unknown)
            : base(plugin, control, name)
        {
            Caption = "复制";
            if (name == CommandNames.Unknown)
            {
                Name = CommandNames.Copy;
            }

            ShortcutKeys = Keys.Control | Keys.C;  //快捷键Ctrl+C
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }
              
            Execute(true);
        }

        public override void UpdateState()
        {
            ShellTreeNode node;
            ListViewItem item;

            if (!HasSelection(out node, out item))
            {
                Enabled = false;
                return;
            }

            // In the tree, scene material folders cannot be copied; in the list they can, because
            // the check is waived for ShellListView subjects.
            Enabled = node != null && (
                !(node is SceneMaterialFolder) || Subject is ShellListView);
            // With an item selected in the list, a Material-type library as the node from
            // HasSelection disables copying, while other library types stay enabled.
            if (Enabled && item != null && Subject is ShellListView)
            {
                //材质库和手动存储的材质，只能复制到列表中，不能作为src
                var library = node as MaterialLibrary;
                if (library != null && library.Type == MaterialLibrary.MatLIbType.Material)
                {
                    Enabled = false;
                }
            }
        }


        /// <summary>
        /// 构造用于粘贴的文件列表
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="clipBoardDataObject"></param>
        private void GetDataObjects(out DataObject dataObject, out DataObject clipBoardDataObject)
        {
            dataObject = null;
            clipBoardDataObject = null;

            ShellTreeNode node;
            ListViewItem item;

            if (!HasSelection(out node, out item))
            {
                return;
            }

            // Tree copies carry the node itself. A clipboard object is built only for rooted
            // paths, so a node whose name is not a file system path reaches only the internal data
            // object.
            if (Subject is TreeviewAsset)
            {
                //存储库
                if (node == null || node is SceneMaterialFolder)
                {
                    return;
                }

                dataObject = new DataObject();
                var dragData = new DragData(node);
                dataObject.SetData(dragData);

                if (Path.IsPathRooted(node.Name))
                {
                    clipBoardDataObject = new DataObject();
                    clipBoardDataObject.SetData(DataFormats.FileDrop, new[] { node.Name });
                    dataObject.SetData(DataFormats.Text, node.Name);
                    clipBoardDataObject.SetData(DataFormats.Text, node.Name);
                }
            }
            else if (Subject is ListView)
            {
                //项目
                var listView = Subject as ShellListView;    //分辨是否材质列表

                // Items are collected from SelectedIndices and shared by the DragData, the text
                // and the file-drop data.
                dataObject = new DataObject();
                var items = new List<ListViewItem>();
                foreach (int index in ((ListView)Subject).SelectedIndices)
                {
                    ListViewItem lvi = ((ListView)Subject).Items[index];
                    items.Add(lvi);
                }

                // DragData is added only for a ShellListView that resolves a source folder: the
                // current node when it is a FolderBase, otherwise a SystemFolder wrapped around
                // CurrentFolder.
                if (listView != null)
                {
                    FolderBase folder = null;
                    if (listView.CurrentNode is FolderBase)
                    {
                        folder = (FolderBase)listView.CurrentNode;
                    }
                    else if (listView.CurrentFolder != null)
                    {
                        folder = new SystemFolder(listView.CurrentFolder);
                    }

                    if (folder != null)
                    {
                        var dragData = new DragData(folder, items);
                        dataObject.SetData(dragData);
                    }
                }

                var files = items.Select(itm => itm.Name).ToArray();
                // Names are joined one per line, so selecting two items yields two lines of text.
                var text = string.Join(Environment.NewLine, files);
                dataObject.SetData(DataFormats.Text, text);

                // Items shown under a material library get no file-drop data and no clipboard
                // object, so they paste only through the stored data object.
                if (listView == null || !(listView.CurrentNode is MaterialLibrary))
                {
                    dataObject.SetData(DataFormats.FileDrop, files);
                    clipBoardDataObject = new DataObject();
                    clipBoardDataObject.SetData(DataFormats.Text, text);   //Dir
                    clipBoardDataObject.SetData(DataFormats.FileDrop, files);
                }
            }
        }

        /// <summary>
        /// Get a MemoryStream with the
        /// Preferred DropEffect property.
        /// </summary>
        protected static MemoryStream GetDropEffectStream(bool copyEffect)
        {
            // Four bytes are chosen by copyEffect; Copy passes true and Cut passes false.
            byte[] bytes;
            if (copyEffect)
            {
                bytes = new byte[] { 5, 0, 0, 0 };
            }
            else
            {
                bytes = new byte[] { 2, 0, 0, 0 };
            }

            MemoryStream dropEffect = new MemoryStream();
            dropEffect.Write(bytes, 0, bytes.Length);
            return dropEffect;
        }

        /// <summary>
        /// Both data objects receive the same dropEffect stream instance.
        /// </summary>
        protected void Execute(bool copyEffect)
        {
            DataObject dataObject, clipBoardDataObject; 
            GetDataObjects(out dataObject, out clipBoardDataObject);

            var dropEffect = GetDropEffectStream(copyEffect);
            // The clipboard is cleared and replaced only when a clipboard object was built;
            // otherwise its previous contents remain.
            if (clipBoardDataObject != null)
            {
                Clipboard.Clear();
                clipBoardDataObject.SetData("Preferred DropEffect", dropEffect);
                Clipboard.SetDataObject(clipBoardDataObject);
            }

            // With no selection, or a tree node that cannot be copied, nothing is stored and the
            // previous internal data object is kept.
            if (dataObject == null)
            {
                return;
            }

            dataObject.SetData("Preferred DropEffect", dropEffect);
            Prop.DataObject = dataObject;   //储存到自定义剪切板，存储系统路径
            Prop.DataObject.SetData("Preferred DropEffect", dropEffect);    
        }
    }
}
