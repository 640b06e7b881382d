/*
 * Context menu commands for the main form: ExitApplication closes it, and HideApplication reuses
 * the same constructor and visibility rule but only makes the form invisible. Both are visible
 * only when the form is a MainFormBase and the owning menu's Tag equals 1.
 */
using System.Windows.Forms;
using Prinotix.Manager.Controls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    public class ExitApplication : AbstractCommand
    {
        private const int MENU_ITEM_FILE_DISPLAY_EXIT_TAG = 1;
        private readonly ContextMenuStrip _parent;

        protected MainFormBase MainForm { get; private set; }

        public ExitApplication(Plugin plugin, Form form, ContextMenuStrip parent)
            : base(plugin)
        {
            // `as` yields null for any other form type, which makes UpdateState hide the command.
            MainForm = form as MainFormBase;
            _parent = parent;
            Name = CommandNames.CloseForm;
        }

        public override void Execute()
        {
            MainForm.FormHide = false;
            MainForm.Visible = false;
            MainForm.Close();
        }

        public override void UpdateState()
        {
            // Equals(object, object) compares the boxed values, so the Tag must hold an int 1; a
            // long or string 1 does not match.
            Visible = MainForm != null && _parent != null &&
                      Equals(_parent.Tag, MENU_ITEM_FILE_DISPLAY_EXIT_TAG);
        }

    }

    public class HideApplication : ExitApplication
    {
        public HideApplication(Plugin plugin, Form form, ContextMenuStrip parent)
            : base(plugin, form, parent)
        {
            Name = CommandNames.HideForm;
        }

        public override void Execute()
        {
            MainForm.Visible = false;
        }
    }


}
