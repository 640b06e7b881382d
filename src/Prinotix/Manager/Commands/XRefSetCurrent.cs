/*
 * Makes the file of the selected scene-list node the current max file, then refreshes assets with
 * a set-current notification; UpdateState gates both the menu state and Execute.
 */
using Autodesk.Max;
using Prinotix.Manager.Assets;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands;

internal class XRefSetCurrent(Plugin plugin, MaxTreeListView treeView) : SceneListItemCommand(plugin, treeView)
{
    public override void Execute()
    {
        // Re-checking here makes Execute do nothing when no eligible file is selected.
        this.UpdateState();
        if (!Enabled) return;

        var selectedItem = this.SceneListView.SelectedNode.File;
        this.SceneListView.ListView.SetCurrentMaxFile(selectedItem);
        this.MainForm.AssetUtility.Refresh(false, NotificationCode.FileLinkSetCurrent);
    }

    public override void UpdateState(bool fastLook = false)
    {
        this.Visible = true;
        // Enabled only for a selected node whose file exists, is not missing and is not already
        // current; a null node or file disables it.
        this.Enabled = this.SceneListView.SelectedNode?.File is not null 
                       && this.SceneListView.SelectedNode.File.FileStatus != Status.Missing
                       && !this.SceneListView.SelectedNode.File.IsCurrent;
    }
}
