/*
 * Opens the resolved images inside 3ds Max instead of the default application, reusing the
 * inherited enable rule and per-item loop by passing true to the base Execute.
 */
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Define view image in 3ds Max command.
    /// </summary>
    class ViewImage3dMax : ViewImage
    {
        public ViewImage3dMax(Plugin plugin, ShellControls.ListViewBase listView)
            : base(plugin, listView)
        {
            this.Name = CommandNames.ViewImage3dMax;
        }

        #region / / / / / / / / / / / / / / / / / / Methods

        public override void Execute()
        {
            this.Execute(true);
        }
        #endregion / / / / / / / / / Methods
    }
}
