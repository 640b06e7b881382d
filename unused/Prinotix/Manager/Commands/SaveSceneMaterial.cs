/*
 * Four list commands for the asset browser. SaveMatFromSelection and SaveMatFromMatEditor save
 * materials by wrapping a scene material node and items in DragData. They pass it to the drag-drop
 * handler of the current tree node, as if the user had dropped it there. SaveSelectionToFile has
 * MaxScript save the selected scene objects, stores the option flags returned in the merged ini
 * settings, and selects or inserts the saved file when it lands in the folder shown.
 * AddToFavorities moves items in and out of favorites. Selected items already marked as favorites
 * lose their shortcuts, and the others are added to the current Favorites node or the tree's first
 * node.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.IO;
using Prinotix.Manager.Controls;

namespace Prinotix.Manager.Commands
{
    internal class SaveMatFromSelection : ShellListItemCommand
    {
        public SaveMatFromSelection(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.SaveMatFromSelection;
        }

        public override void Execute()
        {
            if (!IsEnableCommand())
                return;
            // The source is the selected-materials library node; an empty or null item array means
            // there is nothing to save.
            var sceneMatNode = SceneMaterialFolder.GetSceneMaterialNode<SelectedMaterialsLibrary>(ListView.TreeView);
            var items = MaxScript.OnNavigateToMaterial(ListView, sceneMatNode);

            if (items == null || items.Length < 1)
                return;

            IDataObject iData = new DataObject();
            var dragData = new DragData(sceneMatNode, new System.Collections.Generic.List<ListViewItem>(items), true);
            iData.SetData(dragData);
            // Without a current node the data is built but never dropped.
            if (ListView.CurrentNode != null)
            {
                var handler = DragDropHandler.GetDragDropHandler(ListView.TreeView, ListView.CurrentNode);
                // The target's handler decides whether the drop is acceptable; nothing is saved
                // when it refuses.
                if (handler == null || !handler.IsValidDropTarget(iData))
                    return;
                handler.HandleDrop(iData);
            }
        }

        /// <summary>
        /// Sets Visible, Enabled and, when disabled, an explanatory Info message; Execute and
        /// UpdateState share it so the menu and the action apply the same rule.
        /// </summary>
        private bool IsEnableCommand()
        {
            Visible = ListView.TreeView != null
                      && ListView.TreeView.Type == TreeViewType.SceneMateril;
            if (!Visible)
                return false;
            bool enabled;
            var materialNode = ListView.CurrentNode as MaterialLibrary;
            // Enabling needs a current MaterialLibrary of type Library and a non-empty scene
            // selection before asking MaxScript anything.
            if (materialNode == null || materialNode.Type != MaterialLibrary.MatLIbType.Library
                      || GetNumSelectedNodesFromScene() == 0)
            {
                enabled = false;
            }
            else
            {
                // The script loop stops at the first selected object that has a Mat property whose
                // super class is Material and returns true; otherwise false.
                enabled =
                    MaxScript.OnExecuteMaxScript<bool>("(local objWithMats = false;for obj in selection where isProperty obj #Mat and superClassOf obj.Mat == Material do exit with objWithMats = true;objWithMats)");
            }

            if (!enabled)
            {
                var message = string.Empty;
                // Messages are checked in order: empty selection, then a current node that is not
                // a MaterialLibrary, and otherwise missing materials. For example, a
                // MaterialLibrary of another type with a non-empty selection gets the last
                // message.
                if (GetNumSelectedNodesFromScene() == 0)
                {
                    message += "选择集为空!\n" + "请选择对象(s).";
                }
                else if (!(ListView.CurrentNode is MaterialLibrary))
                {
                    message += "请选择材质库文件.";
                }
                else
                {
                    message += "选择没有材材质.";
                }
                Info = new Message("保存材质", message);
            }

            Enabled = enabled;
            return enabled;
        }

        public override void UpdateState()
        {
            IsEnableCommand();
        }
    }

    internal class SaveMatFromMatEditor : ShellListItemCommand
    {
        private readonly MaterialListItem item;
        public SaveMatFromMatEditor(Plugin plugin, ShellListView listView, MaterialListItem item)
            : base(plugin, listView)
        {
            Name = CommandNames.SaveMatFromMatEditor;
            this.item = item;
        }

        /// <summary>
        /// No state check is done here; the item given at construction is always the one saved.
        /// </summary>
        public override void Execute()
        {
            var sceneMatNode = SceneMaterialFolder.GetSceneMaterialNode<MaterialEditorLibrary>(ListView.TreeView);
            IDataObject iData = new DataObject();
            var dragData = new DragData(sceneMatNode, item, true);
            iData.SetData(dragData);
            if (ListView.CurrentNode != null)
            {
                var handler = DragDropHandler.GetDragDropHandler(ListView.TreeView, ListView.CurrentNode);
                if (handler == null || !handler.IsValidDropTarget(iData))
                    return;
                handler.HandleDrop(iData);
            }
        }
    }
    internal class SaveSelectionToFile : ShellListItemCommand
    {
        public SaveSelectionToFile(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.SaveSelectionToFile;
        }
        public override void Execute()
        {
            if (!IsEnableCommand())
                return;
            // Both flags are read before saving and passed by ref as a two-element object array.
            // The save call may change them, and the returned values are written back in the same
            // order: screenshot first, then material maps.
            var isCaptureView = CommonProperties.IniSetting.GetMergeSetting<bool>("MakeScreenshot");
            var isKeepSceneMatMaps = CommonProperties.IniSetting.GetMergeSetting<bool>("SaveObjectMaterialMaps");
            object tuple = new object[] { isCaptureView, isKeepSceneMatMaps };
            string path = MaxScript.OnSaveSelectionToFile(ListView, ref tuple);
            var iniValues = (object[])tuple;
            CommonProperties.IniSetting.SetMergeSetting<bool>("MakeScreenshot", (bool)iniValues[0]);
            CommonProperties.IniSetting.SetMergeSetting<bool>("SaveObjectMaterialMaps", (bool)iniValues[1]);
            // The list is updated only when the saved file exists and lies in the folder currently
            // shown.
            if (ListView.CurrentFolder != null && !String.IsNullOrEmpty(path)
                && AssetPath.IsPathEquals(ListView.CurrentFolder.ParsingName, System.IO.Path.GetDirectoryName(path))
                && FileEx.Exists(path))
            {
                ListView.BeginUpdate();
                ListView.SelectedIndices.Clear();
                ListItemBase item = null;
                if (ListView.Items.Count > 0)
                    item = ListView.FindItemWithText(AssetPath.GetFileName(path), false, 0) as ShellListItem;
                if (item == null)
                {
                    item = ListView.CreateListItem(path);
                    ListView.InsertItems(new ListViewItem[] { item }, true);
                    if (ListView.Items.Contains(item)) item.EnsureVisible();
                }
                else
                {
                    // For an overwritten file, the shell data is reset and the thumbnail cleared,
                    // so the item shows the new content.
                    item.SetShell(path);
                    item.Thumbnail = null;
                    item.HasThumbnail = ItemFlag.None;
                }
                item.Selected = true;
                // Updating resumes before scrolling and repainting, so the selected item is drawn
                // and brought into view.
                ListView.EndUpdate();
                item.EnsureVisible();
                item.Invalidate();
            }
        }

        private bool IsEnableCommand()
        {
            // Offered only in the Multi tree type, and enabled only while the scene selection is
            // non-empty.
            Visible = ListView.TreeView != null && ListView.TreeView.Type == TreeViewType.Multi;
            if (!Visible)
                return false;
            var enabled = GetNumSelectedNodesFromScene() > 0;
            if (!enabled)
            {
                Info = new Message("保存选择", "选择集是空的!\n" + "请选择对象(s).");
            }

            Enabled = enabled;
            return enabled;
        }

        public override void UpdateState()
        {
            IsEnableCommand();
        }
    }

    internal class AddToFavorities : ShellListItemCommand
    {
        public AddToFavorities(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.AddToFavorities;
        }
        public override void Execute()
        {
            if (ListView.SelectedIndices.Count <= 0)
                return;

            var fromFavortives = new System.Collections.Generic.List<ListItemBase>();//来自收藏夹的
            var notFromFavoritives = new System.Collections.Generic.List<ListItemBase>();

            foreach (int index in ListView.SelectedIndices)
            {
                // Items are split by their InFavorities flag: those already marked as favorites
                // are removed and the rest are added.
                var item = (ListItemBase)ListView.Items[index];
                if (item.ItemData.InFavorities == ItemFlag.Got)
                    fromFavortives.Add(item);
                else notFromFavoritives.Add(item);
            }
            FolderBase targetFolder = ListView.CurrentNode as Favorites;
            // If the current node is not a Favorites node, the tree's first root node is the
            // target.
            if (targetFolder == null && ListView.TreeView != null) targetFolder = ((FolderBase)ListView.TreeView.Nodes[0]);
             
            if (fromFavortives.Count > 0) {
                // Shortcuts are removed from the current node by item name.
                CommonProperties.DataBase.RemoveShortCuts(ListView.CurrentNode, fromFavortives.Select(item=>item.Name).ToList());
                //同一目录下，方便其他操作
                if (ListView.CurrentNode is Favorites)
                {
                    ListView.BeginUpdate();
                    foreach (var item in fromFavortives)
                    {
                        // In a Favorites view the removed items leave the list; elsewhere they
                        // stay and only their favorite flag is set to Invalid.
                        ListView.Remove(item);
                    }
                    ListView.EndUpdate();
                }
                else
                {
                    foreach (var item in fromFavortives)
                    {
                        item.ItemData.UpdateFlag(ItemControlType.Love, ItemFlag.Invalid);
                    }
                }
            }

            //添加到收藏夹
            if (notFromFavoritives.Count > 0 && targetFolder != null)
            {
                // Flags are switched to favorite only when AddShortCuts reports success.
                if (CommonProperties.DataBase.AddShortCuts(targetFolder, notFromFavoritives.Select(item => item.Name).ToList()))
                {
                    foreach (var item in notFromFavoritives)
                    {
                        item.ItemData.UpdateFlag(ItemControlType.Love, ItemFlag.Got);
                    }
                }
            }
             
            // The whole client area is repainted so every changed favorite flag is redrawn.
            ListView.InvokeIfNeeded(()=> ListView.Invalidate(ListView.ClientRectangle));
        }

        public override void UpdateState()
        {
            // Hidden in scene material trees and while a Favorites node is current; enabled
            // whenever anything is selected.
            Visible = ListView.TreeView != null && (ListView.TreeView.Type != TreeViewType.SceneMateril && !(ListView.CurrentNode is Favorites));
            if (!Visible) return;
            Enabled = ListView.SelectedIndices.Count > 0;
        }
    }
}
