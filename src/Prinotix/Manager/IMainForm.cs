/*
 * Exposes the current list view and the plugin to code that needs the main form.
 */
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager
{
    public interface IMainForm
    {
        ListViewBase CurrentList { get; }
        Plugin Plugin { get; }
    }
}
