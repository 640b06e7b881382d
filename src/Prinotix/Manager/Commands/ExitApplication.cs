/*
 * Context-menu command that closes the main form, offered only when the menu was opened on that
 * form; Execute clears FormHide and hides the form before calling Close.
 */
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    public class ExitApplication : AbstractCommand
    {
        private readonly ContextMenuStrip _parent;

        protected MainFormBase MainForm { get; }

        public ExitApplication(Product.Plugin plugin, Form form, ContextMenuStrip parent)
            : base(plugin)
        {
            MainForm = form as MainFormBase;
            _parent = parent;
        }

        public override void Execute()
        {
            MainForm.FormHide = false;
            MainForm.Visible = false;
            MainForm.Close();
        }

        public override void UpdateState(bool fastLook = false)
        {
            // A null parent, a form that is not a MainFormBase, or a menu opened on another
            // control all hide the command.
            Visible = MainForm != null && _parent?.SourceControl == MainForm;
        }
    }
}
