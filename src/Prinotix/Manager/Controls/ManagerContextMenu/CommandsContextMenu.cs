using System.ComponentModel;
using System.Windows.Forms;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// A context menu for commands; the menus built on it put their own strip in Menu.
    /// </summary>
    public class CommandsContextMenu : CommandsContextMenuBase
    {
        public CommandsContextMenu()
        {
            Menu = new ContextMenuStrip();
        }

        public CommandsContextMenu(IContainer container) : this()
        {
            container?.Add(this);
        }

        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            PluginContext = PluginContext.Get(plugin);
        }
    }

}
