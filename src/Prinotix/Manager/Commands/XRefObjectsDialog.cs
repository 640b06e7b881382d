/*
 * Opens the object XRef dialog by running a MaxScript command, and reuses the scene dialog's
 * constructor and its always-enabled state.
 */
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands;

internal class XRefObjectsDialog : XRefScenesDialog
{
  public XRefObjectsDialog(Product.Plugin plugin, Assets.MaxTreeListView treeView) : base(plugin, treeView)
  {
  }

  public override void Execute()
  {
    this.Visible = true;
    this.Enabled = true;
    MaxScript.OnExecuteMaxScript("max file xref object", Product.Plugin.None, true);
  }
}
