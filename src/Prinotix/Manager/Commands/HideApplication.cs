/*
 * Variant of the exit command that keeps the inherited visibility rule but only hides the main
 * form instead of closing it.
 */
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    public class HideApplication : ExitApplication
    {
        public HideApplication(Product.Plugin plugin, Form form, ContextMenuStrip parent)
            : base(plugin, form, parent)
        { }

        public override void Execute()
        {
            MainForm.Visible = false;
        }
    }
}
