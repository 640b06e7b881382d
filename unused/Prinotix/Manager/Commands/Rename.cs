/*
 * Starts in-place renaming of the focused tree node or the selected list item. UpdateState uses
 * HasSelection to enable the command, and Execute runs it again first, then turns on LabelEdit for
 * the subject control and calls BeginEdit on the node or item.
 */
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prop = Prinotix.Manager.CommonProperties;

namespace Prinotix.Manager.Commands
{
    public class Rename : EditCommand
    {
        public Rename(Plugin plugin, Control control, CommandNames name = CommandNames.Unknown)
            : base(plugin, control, name)
        {
            // The base keeps any name passed in, and only the default Unknown is replaced with
            // Rename.
            if (name == CommandNames.Unknown)
            {
                Name = CommandNames.Rename;
            }
        }

        public override void Execute()
        {
            UpdateState();

            ShellTreeNode node;
            ListViewItem item;
            // HasSelection is called again here because Execute needs the node and item it
            // returns, not just the Enabled flag.
            if (!Enabled || !HasSelection(out node, out item))
            {
                return;
            }

            // Label editing is turned on just for this edit. Paste checks the flag to avoid taking
            // Ctrl+V.
            if (Subject is TreeviewAsset)
            {
                ((TreeviewAsset)Subject).LabelEdit = true;
                node.BeginEdit();
            }
            else if (Subject is ListView)
            {
                var list = (ListView)Subject;
                item.Selected = true;
                list.LabelEdit = true;
                item.BeginEdit();
            }
        }

        public override void UpdateState()
        {
            ShellTreeNode node;
            ListViewItem item;
            if (!HasSelection(out node, out item))
            {
                Enabled = false;
                return;
            }

            // Scene-material folders cannot be renamed themselves, but their items can be renamed
            // from the list.
            Enabled = node != null && (
                node.CanRename || item != null && node is SceneMaterialFolder);
            // This check runs only for list items, so renaming a library's tree node is not
            // affected; a Favorites-type library keeps its items renamable.
            if (Enabled && item != null && Subject is ListView)
            {
                //材质库和手动存储的材质，都不能重命名
                var library = node as MaterialLibrary;
                if (library != null && library.Type != MaterialLibrary.MatLIbType.Favorites)
                {
                    Enabled = false;
                }
            }
        }
    }
}
