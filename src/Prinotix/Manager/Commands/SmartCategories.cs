/*
 * Defines three tree-view commands for categories: filtering assets by the selected categories,
 * assigning selected Favorites nodes as categories to the list-view selection, and editing a
 * focused smart category. Each Execute first reruns UpdateState, which stores the result of
 * IsEnable in Enabled, and does nothing if that result is false. Each IsEnable chains to the base
 * check and then adds its own selection rules. Work that touches the main form goes through
 * InvokeIfNeeded, and assigning and editing are refused when the database is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using static Prinotix.Manager.AssetViewer;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using static Prinotix.Configuration.FilterSettings;
using static Prinotix.Manager.AssetFilters;
using Category = Prinotix.Manager.AssetFilters.Category;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Filter the current category with its smart categories that are currently
    /// selected.
    /// </summary>
    /// <seealso cref="Prinotix.Manager.Commands.TreeViewCommand" />
    class FilterByCategory : TreeViewCommand
    {
        // Set an updated node when checking state.
        private ShellTreeNode _focusedNode;

        public FilterByCategory(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.FilterByCategory)
            : base(plugin, treeView, name)
        {
            Caption = Resources.TreeViewCategory_FilterByCategory;
        }

        public override void Execute()
        {
            UpdateState();

            if (!Enabled) return;

            var nodes = GetProcessedTreeNodes();
            var categories = new List<Category>();

            foreach (var node in nodes)
            {
                categories.Add(Category.FromTreeNode(node));
            }

            // The categories are stored in the configuration before the change event is raised, so
            // handlers that read SelectedCategories see the new set; the event itself is raised on
            // the form's thread.
            MainForm.PluginContext.Config.AssetFilters.SelectedCategories = categories.ToArray();

            MainForm.InvokeIfNeeded(() =>
            {
                AssetFilters.RaiseFiltersChanged(this,
                    AssetFilter.SmartNodes);
            });
        }

        public override void UpdateState(bool fastLook = false)
        {
            Enabled = IsEnable();
        }

        protected override bool IsEnable()
        {
            Visible = true;

            if (!Visible) return false;
            if (!base.IsEnable()) return false;

            _focusedNode = GetFocusedNode();

            // Don't enable if user select any "Smart categories".
            if (_focusedNode is SmartCategory || GetProcessedTreeNodes().Any(node => node is SmartCategory)) return false;

            // Only enable if a node has the focus.
            return _focusedNode != null;
        }
    }

    /// <summary>
    /// Assign the selected nodes, to the category selected.
    /// </summary>
    /// <seealso cref="Prinotix.Manager.Commands.TreeViewCommand" />
    class AssignCategoriesToSelection : TreeViewCommand
    {
        public AssignCategoriesToSelection(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.AssignCategoriesToSelection)
            : base(plugin, treeView, name)
        {
            Caption = Resources.Commands_AssignToSelectionCaption;
        }

        public override void Execute()
        {
            UpdateState();

            if (!Enabled) return;

            // Categories are rebuilt from the current selection and passed to ManageCategories in
            // Assign mode on the form's thread.
            var categories = GetAssignableNodes().Select(Category.FromTreeNode).ToArray();

            if (categories.Length == 0) return;

            MainForm.InvokeIfNeeded(() =>
            {
                MainForm.ManageCategories(categories, StatusData.ManageType.Assign);
            });
        }

        public override void UpdateState(bool fastLook = false)
        {
            Enabled = IsEnable();
        }

        protected override bool IsEnable()
        {
            Visible = true;
            // A writable database and at least one item selected in the attached list view are
            // needed before the tree selection is examined.
            if (!base.IsEnable() || PluginContext.DataBase.ReadOnly) return false;

            var listView = TreeView.ListView;

            if (listView == null || listView.SelectedIndices.Count == 0) return false;

            return GetAssignableNodes().Count > 0;
        }

        /// <summary>
        /// Get treeview selected nodes that can be assigned factoring Smart Category and Favorites
        /// </summary>
        /// <returns>List of tree nodes that can be assigned</returns>
        private List<ShellTreeNode> GetAssignableNodes()
        {
            var nodes = GetProcessedTreeNodes();

            // The whole selection is accepted or rejected together: it is returned only when every
            // node is Favorites and none is a SmartCategory or RecentAssets, so a single plain
            // folder among the selection makes the result empty.
            if (nodes.Any(node => !(node is Favorites) || node is SmartCategory || node is RecentAssets))
            {
                return new List<ShellTreeNode>();
            }

            return nodes;
        }
    }

    /// <summary>
    /// Edit the selected SmartCategory in the treeview.
    /// </summary>
    /// <seealso cref="Prinotix.Manager.Commands.TreeViewCommand" />
    class EditSmartCategory : TreeViewCommand
    {
        public EditSmartCategory(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.EditSmartCategory)
            : base(plugin, treeView, name)
        {
            Caption = Resources.SmartCategory_EditMenu;
        }

        public override void Execute()
        {
            UpdateState();

            if (!Enabled) return;

            // Only the focused node is edited, while IsEnable limits the processed selection to at
            // most one node.
            if (GetFocusedNode() is SmartCategory nodeSmartCategory)
            {
                MainForm.EditSmartCategory(nodeSmartCategory);
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            Enabled = IsEnable();
        }

        protected override bool IsEnable()
        {
            // The menu entry is shown only when the focused node is a smart category and the tree
            // view's asset category is known.
            Visible = GetFocusedNode() is SmartCategory && TreeView.Type != AssetCategory.Unknown;

            if (!Visible) return false;
            if (!base.IsEnable() || PluginContext.DataBase.ReadOnly) return false;

            // Shouldn't be able to save multiple categories.
            return GetProcessedTreeNodes().Count <= 1;
        }
    }
}
