/*
 * Opens the scene XRef dialog by running a MaxScript command, and keeps the command shown and
 * enabled whatever is selected.
 */
using Autodesk.Max;
using Prinotix.Manager.Assets;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands;

internal class XRefScenesDialog(Plugin plugin, MaxTreeListView treeView) : SceneListItemCommand(plugin, treeView)
{
    public override void Execute()
    {
        this.Visible = true;
        this.Enabled = true;
        MaxScript.OnExecuteMaxScript("max file xref scene", Plugin.None, true);
    }

    /// <summary>
    /// Ignores fastLook and the selection, so this command is never disabled.
    /// </summary>
    public override void UpdateState(bool fastLook = false)
    {
        this.Visible = true;
        this.Enabled = true;
    }
}
