/*
 * Deletes either the focused tree node or the selected list items, and adjusts the caption,
 * shortcut and visibility from settings and the kind of node. Execute calls UpdateState and then
 * HasSelection. Tree nodes go through DeleteTreeNode, which can also remove a material library's
 * thumbnail folder. List items are handed to the DragDropHandler of the list's tree and current
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets.Dependents;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prop = Prinotix.Manager.CommonProperties;

namespace Prinotix.Manager.Commands
{
    public class Delete : EditCommand
    {
        public Delete(Plugin plugin, Control control, CommandNames name = CommandNames.Unknown)
            : base(plugin, control, name)
        {
            if (name == CommandNames.Unknown)
            {
                Name = CommandNames.Delete;
            }

            // This sets only the initial shortcut; UpdateState may reassign it through
            // ConfigDisableDeleteKey.
            if (Prop.IniSetting.FilePathFinder.DisableDeleteKey)
            {
                ShortcutKeys = Keys.None;
            }
            else
            {
                ShortcutKeys = Keys.Delete; //删除键
            }

        }

        public override void Execute()
        {
            UpdateState();

            ShellTreeNode node;
            ListViewItem item;
            // HasSelection supplies the node used for tree deletion; list deletion reads the
            // list's selected shell items instead.
            if (!Enabled || !HasSelection(out node, out item))
            {
                return;
            }

            if (Subject is TreeviewAsset)
            {
                DeleteTreeNode(node);
            }
            else if (Subject is ShellListView)
            {
                var list = (ShellListView) Subject;
                // The shell items are read before SelectedIndices is cleared. The deletion is
                // bracketed by BeginUpdateRefresh and EndUpdateRefresh.
                var items = list.SelectedShellItems;
                list.BeginUpdateRefresh();
                list.SelectedIndices.Clear();
                var handler = DragDropHandler.GetDragDropHandler(list.TreeView, (FolderBase)list.CurrentNode);
                handler.DeleteItems(items);
                list.EndUpdateRefresh();
            }
        }

        public override void UpdateState()
        {
            ShellTreeNode node;
            TreeviewAsset treeview = null;

            if (Subject is TreeviewAsset)
            {
                // Sets Visible. When deletion from the menu is disabled, it also forces Enabled to
                // false, and the Visible check below leaves it that way.
                ConfigDisableDeleteKey();
                treeview = (TreeviewAsset)Subject;
                node = GetFocusedNode();
                //目录树
               if (Visible)
               {
                   // Catalog nodes and nodes whose CanDelete is false cannot be deleted.
                   Enabled = node != null && !(node is Catalog)
                                        && node.CanDelete;
               }

                Caption = "从硬盘删除";
            }
            else if (Subject is ShellListView)
            {
                //项目列表
                var list = (ShellListView) Subject;
                treeview = list.TreeView;
                node = list.CurrentNode;
                //是否支持批量删除
                Enabled = list.SelectedIndices.Count > 0 && !(node is SceneMaterialFolder);
                //根据节点不同改名称
                if (node is Favorites)
                {
                    // The caption uses the runtime type name of the favorites node.
                    Caption = "从中删除" + node.GetType().Name;
                }
                else if (treeview != null && treeview.Type == TreeViewType.ProductLibarary)
                {
                    Caption = "从材质库中删除";

                    // In product library lists only favorites libraries allow deletion; any other
                    // library disables it.
                    var library = node as MaterialLibrary;
                    if (library != null 
                        && library.Type != MaterialLibrary.MatLIbType.Favorites)
                    {
                        //开发组材质库也不准删除
                        Enabled = false;
                    }
                }
                else
                {
                    // When menu deletion is disabled, the method returns before the caption is set
                    // and before the tree view check.
                    if (ConfigDisableDeleteKey())
                    {
                        return;
                    }

                    Caption = "从硬盘删除";
                }
            }

            // Throws when no tree view was found, including when the subject is neither a
            // TreeviewAsset nor a ShellListView.
            if (treeview == null)
            {
                throw new NullReferenceException("TreeView");
            }
        }


        /// <summary>
        /// 禁用硬盘删除菜单
        /// </summary>
        private bool ConfigDisableDeleteKey()
        {
            if (Prop.IniSetting.FilePathFinder.DisableDeleteKey)
            {
                ShortcutKeys = Keys.None;
            }
            else
            {
                ShortcutKeys = Keys.Delete; //删除键
            }

            if (Prop.IniSetting.FilePathFinder.DisableDeleteFromMenu)
            {
                Visible = false;    //隐藏菜单
                Enabled = false;
                return true;
            }

            Visible = true;
            return false;
        }

        private void DeleteTreeNode(ShellTreeNode node)
        {
            if (node == null)
            {
                return;
            }

            ShellSystemDialogManager mgr = null;
            string thumbSource = null;

            // Thumbnails are looked for in a folder named like the library file without its
            // extension, e.g. Wood.mat maps to a folder Wood beside it. The dialog manager is
            // started before the deletion, and only when that folder exists.
            if (node is MaterialLibrary)
            {
                thumbSource = System.IO.Path.ChangeExtension(node.Name, null);
                if (System.IO.Directory.Exists(thumbSource))
                {
                    var hwnd = MaxScript.GetMaxHWND();
                    var files = new List<string>();
                    files.Add(thumbSource);
                    var controls = new List<Control>();
                    ShellSystemDialogManager.AddControls(files, controls);
                    mgr = new ShellSystemDialogManager(hwnd, controls);
                    mgr.Start();
                }
            }

            // History is cleaned only for folder nodes whose Delete returned true.
            var ret = node.Delete();
            if (ret && node is FolderBase)
            {
                HistoryRemove(node);
            }

            // The thumbnail folder is removed only when the dialog was started and the node
            // deletion succeeded.
            if (mgr != null && ret)
            {
                var dependentFiles =
                    new Dictionary<DependentsType, List<string>>();

                var thumbFiles = new List<string> { thumbSource };
                dependentFiles.Add(DependentsType.None, thumbFiles);
                DeleteDependFiles(mgr, dependentFiles);
            }
        }

        private void HistoryRemove(ShellTreeNode node)
        {
            if (node is FolderBase)
            {
                MainForm?.CurrentTreeView?.History?.RemoveTreeNode(node);
            }
        }

        private static void DeleteDependFiles(
            ShellSystemDialogManager windowManager,
            Dictionary<DependentsType, List<string>> dependentFiles)
        {
            if (windowManager != null)
            {
                // Each unchecked box removes the dependent group named by its tag, so unchecking
                // the None box leaves nothing to delete.
                var chklst = windowManager.GetCheckBoxes();
                chklst = chklst.Where(chk => chk.Checked == false).ToList();
                if (chklst.Count > 0)
                {
                    foreach (var chk in chklst)
                    {
                        var key = (DependentsType)chk.Tag;
                        dependentFiles.Remove(key);
                    }
                }
            }

            var items = new List<string>();
            foreach (var value in dependentFiles.Values)
            {
                items.AddRange(value);
            }

            // The remaining paths are deleted through FileOperation; an empty dictionary skips the
            // call.
            if (dependentFiles.Count > 0)
            {
                //转回系统删除
                var ope = new FileOperation();
                ope.Delete(items);
            }
        }
    }
}
