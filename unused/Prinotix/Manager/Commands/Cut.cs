/*
 * Cut reuses Copy's data building but passes false to Execute(bool), so both objects get the other
 * drop-effect bytes. Its UpdateState is stricter than Copy's.
 */
using System;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prop = Prinotix.Manager.CommonProperties;

namespace Prinotix.Manager.Commands
{
    public class Cut : Copy
    {
        public Cut(Plugin plugin, Control control, CommandNames name = CommandNames.Unknown)
            : base(plugin, control, name)
        {
            Caption = "剪切";
            if (name == CommandNames.Unknown)
            {
                Name = CommandNames.Cut;
            }

            ShortcutKeys = Keys.Control | Keys.X;   //快捷键Ctrl+X
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            Execute(false);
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

            // Scene material folders are excluded in both the tree and the list. In the list, any
            // material library other than favorites also disables cutting.
            Enabled = node != null && !(node is SceneMaterialFolder);
            if (Enabled && item != null && Subject is ShellListView)
            {
                //材质库和手动存储的材质，不能复制
                var library = node as MaterialLibrary;
                if (library != null && library.Type != MaterialLibrary.MatLIbType.Favorites)
                {
                    Enabled = false;
                }
            }
        }
    }
}
