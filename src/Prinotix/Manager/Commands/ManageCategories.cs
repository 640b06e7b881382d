/*
 * Opens the category manager dialog on the main form from the list view. Execute first runs
 * UpdateState, so the dialog opens only when the list has a tree, the database is writable and
 * list items are selected.
 */
using static Prinotix.Manager.AssetFilters;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using static Prinotix.Manager.ToolStripStatus.StatusData;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    internal class ManageCategories : ShellListItemCommand
    {
        public ManageCategories(Product.Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.Manage_Categories;
            Caption = Resources.StatusData_ManageCategories;
        }

        public override void Execute()
        {
            // Enabled is recomputed here so that a stale value from an earlier state update does
            // not decide whether the dialog opens.
            UpdateState();

            if (!Enabled || MainForm == null)
            {
                return;
            }

            // An empty category array with ManageType.Dialog opens the manager without preselected
            // categories.
            MainForm.ManageCategories(new Category[0], ManageType.Dialog);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                // With no list view, Visible keeps its previous value and only Enabled is cleared.
                Enabled = false;
                return;
            }

            Visible = ListView.TreeView != null;
            // Requires a writable database and at least one selected list item.
            Enabled = Visible && !PluginContext.DataBase.ReadOnly && ListView.SelectedIndices.Count > 0;
        }
    }
}
