/*
 * Adds the selected folders or renderable files to a batch list file kept beside the plugin's
 * batch ini file, then passes the same paths to MaxScript. Execute first calls UpdateState, so
 * nothing runs unless the batch ini exists and HasSelection finds a usable tree node or list item.
 * Execute gathers paths from the subject control. AddFilestoBatch then writes each path under a
 * group named from a tree view type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Finder;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Settings;
using Microsoft.WindowsAPICodePack.Shell;
using Prop = Prinotix.Manager.CommonProperties;

namespace Prinotix.Manager.Commands
{
    internal class AddtoBatchRenderRelink : EditCommand
    {
        public AddtoBatchRenderRelink(
            Plugin plugin, Control control)
            : base(plugin, control, CommandNames.Unknown)
        {
            Name = CommandNames.AddtoBatchRenderRelink;
        }

        public override void Execute()
        {
            UpdateState();

            if (!Enabled)
            {
                return;
            }


            // Stays Default for list-view subjects; AddFilestoBatch ignores it there and picks a
            // type for each file.
            TreeViewType type = TreeViewType.Default;

            List<string> files = new List<string>();
            if (Subject is TreeviewAsset)
            {
                var treeview = (TreeviewAsset)Subject;

                var node = GetFocusedNode();

                type = treeview.Type;

                // A catalog contributes the names of its top-level subfolders instead of its own
                // name, and it is expanded before the subfolder search walks its children.
                if (node is Catalog)
                {
                    node.Expand();

                    var folders = new List<ShellTreeNode>();
                    SearchTree.GetNodeTopSubfolders(node, ref folders);

                    files.AddRange(from folder in folders
                                   select folder.Name);
                }
                else
                {
                    // The node is non-null here because Enabled required HasSelection to find a
                    // focused node. A node without a shell item adds nothing and ends the command.
                    if (node.NodeShell == null)
                    {
                        return;
                    }

                    files.Add(node.NodeShell.ParsingName);
                }
            }
            else if (Subject is ShellListView)
            {
                var listview = (ShellListView)Subject;
                foreach (int index in listview.SelectedIndices)
                {
                    var item = listview.Items[index];
                    // Material items are skipped even when renderable, and every other selected
                    // item must pass RenderThumbnail.IsRenderableItem.
                    if (!(item is MaterialListItem)
                        && RenderThumbnail.IsRenderableItem((ListItemBase)item))
                    {
                        files.Add(item.Name);
                    }
                }
            }

            // The list is empty when no selected item qualified or a catalog had no subfolders;
            // then nothing is written and MaxScript is not notified.
            if (files.Count == 0)
            {
                return;
            }

            AddFilestoBatch(Subject, files, type);

            MaxScript.OnAddtoBatchRenderRelink(Subject, files);
        }

        public override void UpdateState()
        {
            ShellTreeNode node;
            ListViewItem item;

            string iniFile = Prop.Paths.GetBatchIniFile(Prop.Plugin);
            // HasSelection runs only when the ini file exists, and it then overwrites Visible with
            // its own subject check, so the command shows only when both hold.
            Visible = FileEx.Exists(iniFile);
            Enabled = Visible && HasSelection(out node, out item);
        }

        protected override bool HasSelection(out ShellTreeNode node,
            out ListViewItem item)
        {
            node = null;
            item = null;

            if (Subject is TreeviewAsset)
            {
                var treeview = (TreeviewAsset)Subject;
                node = GetFocusedNode();
                // Visible for Files and Search trees, and for product library trees unless the
                // focused node is a scene material folder.
                Visible = treeview.Type == TreeViewType.Files 
                    || (treeview.Type == TreeViewType.ProductLibarary && !(node is SceneMaterialFolder))
                    || treeview.Type == TreeViewType.Search;

                return Visible && node != null;
            }

            if (Subject is ShellListView)
            {
                var list = (ShellListView)Subject;
                // List views with no tree, or bound to a product library tree, hide the command.
                Visible = list.TreeView != null
                          && list.TreeView.Type != TreeViewType.ProductLibarary;
                if (Visible == false)
                {
                    return false;
                }

                if (list.SelectedIndices.Count > 0)
                {
                    int index = list.SelectedIndices.Cast<int>().FirstOrDefault(
                        itm => RenderThumbnail.IsRenderableItem(list.Items[itm] as ListItemBase));
                    item = list.Items[index];
                }

                return item != null;
            }

            return false;
        }

        private void AddFilestoBatch(Control sender, 
            IEnumerable<string> files, TreeViewType type)
        {
            // The batch list is written in the same folder as the batch ini file.
            var batchFilePath = Path.Combine(Path.GetDirectoryName(
                Prop.Paths.GetBatchIniFile(Prop.Plugin)), "BatchFilesList.ini");
            if (sender is TreeviewAsset)
            {
                // Every tree path goes under one group named from the tree type plus "Folders"; a
                // Files tree, for example, writes to FilesFolders.
                foreach (var file in files)
                {
                    //给如批量文件列表
                    IniSettings.SetIniSetting(
                        batchFilePath, type + "Folders", file, true, false);
                }
            }
            else if (sender is ShellListView)
            {
                foreach (var file in files)
                {
                    // Each list file picks its own group. The MaterialLibrary filter is checked
                    // first, so a file matching both filters goes to SearchFolders. Files matching
                    // only MaterialGeneral go to FilesFolders, and files matching neither stay
                    // Default and are not written.
                    var type2 = TreeViewType.Default;
                    if (ItemsFilter.FilterItem(FilterType.MaterialLibrary, file))
                    {
                        //开发组材质库
                        type2 = TreeViewType.Search;
                    }
                    else if (ItemsFilter.FilterItem(FilterType.MaterialGeneral, file))
                    {
                        //通用材质库
                        type2 = TreeViewType.Files;
                    }

                    if (type2 != TreeViewType.Default)
                    {
                        //给如批量文件列表
                        IniSettings.SetIniSetting(
                            batchFilePath, type2 + "Folders", file, true, false);
                    }
                }
            }
        }
    }
}
