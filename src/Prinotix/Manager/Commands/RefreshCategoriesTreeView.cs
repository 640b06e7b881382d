/*
 * Refresh command that reloads category assignments from the database into the tree view, and is
 * shown and enabled only while a list view is attached.
 */
using System.Linq;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Refresh the categories from the database.
    /// </summary>
    /// <seealso cref="Prinotix.Manager.Commands.RefreshTreeView" />
    class RefreshCategoriesTreeView : RefreshTreeView
    {
        public RefreshCategoriesTreeView(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView, CommandNames.RefreshCategories)
        {
            // Change the command name.
            Name = CommandNames.RefreshCategoryAssignments;
        }

        public override void UpdateState(bool fastLook = false)
        {
            Enabled = Visible = TreeView.ListView != null;
        }

        protected override void FillTreeView(TreeviewAsset treeView)
        {
            var pnode = new TreeDataBase.SkipNodes(true);

            PluginContext.DataBase.FillCategories(treeView, pnode);
        }
    }
}
