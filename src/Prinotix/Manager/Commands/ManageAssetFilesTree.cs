/*
 * Tree-side entry to the Manage Asset Files command. It looks up the list-view command registered
 * under the same name, makes the list view show the focused tree folder, and runs that command
 * inside a keyboard-invocation target scope. UpdateState enables it only in the materials
 * category, and only for a focused node whose name ends in "Mat", ignoring case.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Manager.ShellControls;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    internal class ManageAssetFilesTree : EditCommand
    {
        public ManageAssetFilesTree(Product.Plugin plugin, Control control)
            : base(plugin, control, CommandNames.Manage_Asset_Files)
        { }

        public override void Execute()
        {
            UpdateState();

            if (!Enabled)
            {
                return;
            }

            // The work is delegated to the registered list-view command, whose Subject gives the
            // list view to drive.
            var manageAssetFilesCommand = CommandManager.GetCommand(PluginContext.Plugin, CommandNames.Manage_Asset_Files);

            if (manageAssetFilesCommand == null)
            {
                Visible = false;
                return;
            }

            var listView = manageAssetFilesCommand.Subject as ShellListView;
            if (listView == null)
            {
                return;
            }

            // Selecting the folder in the tree is tried first; only if the list still is not
            // showing it is Navigate called explicitly.
            var folder = GetFocusedNode();
            if (!ReferenceEquals(listView.CurrentNode, folder))
            {
                listView.TreeView.SelectedNode = folder;
                if (!ReferenceEquals(listView.CurrentNode, folder))
                {
                    listView.Navigate(folder, true, true);
                }
            }

            // if we fail to navigate to the folder, the command will likely fail
            if (!ReferenceEquals(listView.CurrentNode, folder))
            {
                return;
            }

            // Inside the scope the list view is the command target, invoked as by keyboard, for
            // both the inner state check and Execute.
            using (TreeCommandTargetState.Scope(TreeCommandTarget.ForControl(listView, CommandInvocation.Keyboard)))
            {
                manageAssetFilesCommand.UpdateState();
                if (!manageAssetFilesCommand.Enabled)
                {
                    return;
                }
                manageAssetFilesCommand.Execute();
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            // Note that we check for DefaultTree and not the focused tree.
            // This is due to there being no way to force fire the MouseEnter event
            // when the user right clicks on a tree
            if (DefaultTree == null)
            {
                Enabled = false;
                return;
            }

            Visible = DefaultTree != null && MainForm.CurrentCategory == Prinotix.Configuration.AssetCategory.Materials;

            if (!Visible)
            {
                Enabled = false;
                return;
            }

            var node = GetFocusedNode();
            // For example, "WoodMat" or "woodmat" enables the command; "Materials" does not.
            Enabled = node != null && node.Name.EndsIgnoreCase("Mat");
        }
    }
}
