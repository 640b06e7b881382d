/*
 * Pastes the data object stored by Copy or Cut into the focused tree node or the list's current
 * folder through a DragDropHandler. UpdateState enables the command only when stored data exists
 * and the handler accepts it. Execute repeats that validity check before dropping.
 */
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Settings;
using Prop = Prinotix.Manager.CommonProperties;

namespace Prinotix.Manager.Commands
{
    public sealed class Paste : EditCommand
    {
        public Paste(Plugin plugin, Control control, CommandNames name = CommandNames.Unknown)
            : base(plugin, control, name)
        {
            Caption = "粘贴";
            if (name == CommandNames.Unknown)
            {
                Name = CommandNames.Paste;
            }
            ShortcutKeys = Keys.Control | Keys.V;   //快捷键Ctrl+V
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            var data = Prop.DataObject;
            var handler = GetDragDropHandler();
            if (handler == null || !handler.IsValidDropTarget(data))
            {
                return;
            }

            var effect = handler.HandleDrop(data);
            // After a move the stored object is cleared, so UpdateState disables Paste until Copy
            // or Cut stores new data.
            if (effect == DragDropEffects.Move)
            {
                Prop.DataObject = null;
            }
        }

        /// <summary>
        /// Update the state of the command
        /// </summary>
        public override void UpdateState()
        {
            var data = Prop.DataObject;
            if (data == null)
            {
                Enabled = false;
                return;
            }
            
            var handler = GetDragDropHandler();
            Enabled = handler != null && handler.IsValidDropTarget(data);
        }

        private DragDropHandler GetDragDropHandler()
        {
            ShellTreeNode node = null;
            TreeviewAsset treeview = null;
            if (Subject is TreeviewAsset)
            {
                treeview = (TreeviewAsset)Subject;
                // No handler is returned while a label is being edited, which keeps the command
                // disabled during renaming.
                if (treeview.LabelEdit)
                {
                    return null;
                }

                node = GetFocusedNode();
            }
            else if (Subject is ShellListView)
            {
                var list = (ShellListView)Subject;
                if (list.LabelEdit)
                {
                    return null;
                }

                treeview = list.TreeView;
                node = list.CurrentNode;
            }

            // A list view without a tree, or a subject of another type, yields no handler.
            if (treeview == null)
            {
                return null;
            }

            return DragDropHandler.GetDragDropHandler(treeview, (FolderBase)node);
        }
    }
}
