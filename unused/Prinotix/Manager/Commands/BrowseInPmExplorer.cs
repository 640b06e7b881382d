/*
 * Jumps from a favorites, dependency or recent-file node to the selected file's folder in the main
 * explorer tab, then selects the file there. UpdateState decides visibility and caption from the
 * current node's flags, and enables the command only for one selected file that exists. Execute
 * checks this again, switches tabs through SwithTab and then finds the item by file name. SwithTab
 * and GetCategoryTabIndex are protected so derived commands can reuse the tab switch with their
 * own path and tab choice.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class BrowseInPmExplorer : ListItemCommand
    {
        #region constructor

        public BrowseInPmExplorer(Plugin plugin, ListView listView) : base(plugin, listView)
        {
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            // UpdateState runs first so the selection is validated again at the moment the command
            // executes.
            UpdateState();
            if (!Enabled)
                return;

            if (MainForm == null)
                return;

            if (shellList == null)
                return;

            ListViewItem item = ListView.GetSelectedItem(0);
            if (item == null)
                return;

            // item.Name holds the item's full path here; SwithTab returns false for an empty one.
            if (!SwithTab(MainForm, item, item.Name, shellList))
                return;

            if (shellList.CurrentFolder != null && ListView.Items.Count > 0 && item.Name != null)
            {
                // The search is by file name only, starts at index 0, skips subitems and is not a
                // prefix search, so the first item whose text matches exactly is selected.
                ListViewItem I = ListView.FindItemWithText(AssetPath.GetFileName(item.Name), false, 0, false);
                if (I == null)
                    return;
                I.EnsureVisible();
                I.Selected = true;
            }

            ListView.EndUpdate();
        }

        public override void UpdateState()
        {
            if (shellList == null || shellList.CurrentNode == null)
            {
                Visible = false;
                return;
            }
            // Visible only under Favorites or under a node flagged Dependency or RecentFile.
            // Otherwise the command is hidden and Enabled keeps its previous value.
            Visible = shellList.CurrentNode is Favorites || shellList.CurrentNode.AdditionalFlags.HasAnyFlag(NodeFlags.Dependency | NodeFlags.RecentFile);
            if (!Visible)
                return;

            // Requires exactly one selected item whose Name is an existing file.
            Enabled = ListView.SelectedIndices.Count == 1 && FileEx.Exists(ListView.GetSelectedItem(0).Name);
            if (shellList.CurrentNode.AdditionalFlags.HasAnyFlag(NodeFlags.Dependency | NodeFlags.RecentFile))
            {
                Caption = "在PM资源管理器中打开文件位置";
                // Under a dependency node the command is disabled when the item's parent shell
                // equals the node's shell, that is, when the file already sits in the folder being
                // shown.
                if (Enabled && shellList.CurrentNode.NodeShell != null)
                    if (shellList.CurrentNode.AdditionalFlags.HasFlag(NodeFlags.Dependency))
                    {
                        var item = ListView.GetSelectedItem(0) as ShellListItem;
                        Enabled = item != null && item.Shell != null && !shellList.CurrentNode.NodeShell.Equals(item.Shell.Parent);
                    }
            }
            else
                Caption = "在PM资源管理器中浏览";
        }

        #endregion

        #region protected method

        /// <summary>
        /// Returns false only for an empty path. A missing PanelSwichTab or CategoryTabs control
        /// throws. It finds both tab controls anywhere under the form and resets the target
        /// category's current node when the folder differs. It then shows the first page and the
        /// chosen category, and selects the folder in that category's tree, falling back to
        /// Navigate when no tree node matches.
        /// </summary>
        protected bool SwithTab(MainFormBase parentForm, ListViewItem item, string itemPath, ShellListView listView)
        {
            if (string.IsNullOrEmpty(itemPath))
                return false;

            int index = GetCategoryTabIndex(item);


            Control[] pages = parentForm.Controls.Find("PanelSwichTab", true);
            if (pages.Length == 0)
            {
                throw new NullReferenceException("Not Find the PanelSwichTab");
            }
            Control[] tabs = parentForm.Controls.Find("CategoryTabs", true);
            if (tabs.Length == 0)
            {
                throw new NullReferenceException("Not Find the CategoryTabs");
            }

            var pageTab = (TabControl)pages[0];
            var categoryTab = (TabControl)tabs[0];

            // The target folder is the item's directory; for example, C:\maps\wood.jpg gives
            // C:\maps.
            FolderBase node = new SystemFolder(Path.GetDirectoryName(itemPath));
            if (!node.Equals(listView.CurrentNode))
            {
                // The category tab's Tag must be a TreeViewType present in CategoryInfoDictionary,
                // or the cast or the lookup throws.
                parentForm.CategoryInfoDictionary[(TreeViewType)categoryTab.TabPages[index].Tag].UpdateCurrentNode(null);
            }
            pageTab.SelectedTab = pageTab.TabPages[0];
            categoryTab.SelectedTab = categoryTab.TabPages[index];

            if (!node.Equals(listView.CurrentNode))
            {
                var treeView = listView.TreeView;

                if (treeView == null)
                    throw new NullReferenceException("SwithTab");

                // A dependency or recent-file node is refreshed before the list leaves it.
                if (listView.CurrentNode != null && listView.CurrentNode.AdditionalFlags.HasAnyFlag(NodeFlags.Dependency | NodeFlags.RecentFile))
                    listView.CurrentNode.UpdateNodes(true);

                ShellTreeNode node2 = treeView.FindNodeByName(treeView.Nodes, node);
                if (node2 != null && node2.Parent != null)
                    node2.Parent.Expand();
                treeView.SelectedNode = node2;

                // When FindNodeByName finds no tree node, the selection stays null and the list
                // navigates to the folder directly.
                if (treeView.SelectedNode == null)
                    listView.Navigate(node, true);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Walks the FilterType values from SceneItem down to index 0 and returns the first one the
        /// item passes. The result is used as a CategoryTabs index, so the enum order must match
        /// the tab order. For example, if SceneItem is at 3 and the item matches only the value at
        /// 2, it returns 2. If nothing matches, it returns 1.
        /// </summary>
        protected virtual int GetCategoryTabIndex(ListViewItem item)
        {
            var list = Enum.GetValues(typeof(FilterType)).Cast<FilterType>().ToList();
            int curIndex = -1;
            for (int i = list.IndexOf(FilterType.SceneItem); i >= 0; --i)
            {
                if (ItemsFilter.FilterItem(list[i], item as ListItemBase))
                {
                    curIndex = i;
                    break;
                }
            }
            if (curIndex == -1)
                curIndex = 1;
            return curIndex;
        }
    }
}
