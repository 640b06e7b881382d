/*
 * Merges the selected .max files as xref scenes by passing them to MaxScript.OnDragDropListItems,
 * as if they were dropped on the viewport with the MergeXRefScene action. UpdateState disables the
 * command when the current folder is an archive and the configured extraction path is a temporary
 * path. Otherwise it is enabled when any selected item is a .max file.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class MergeXref : ShellListItemCommand
    {
        public MergeXref(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
        }

        public override void Execute()
        {
            UpdateState();

            if (!this.Enabled)
            {
                return;
            }

            // Non-.max items in a mixed selection are left out here, so only scene files reach the
            // drop handler.
            var items = new List<ListViewItem>();
            foreach (int index in ListView.SelectedIndices)
            {
                ListViewItem item = ListView.Items[index];
                if (item.Name.EndsIgnoreCase(".max")) // Filter IES file
                {
                    items.Add(item);
                }
            }

            // Sent as the drop menu's "Merge as xRef Scene" is: the xref merge action marks it.
            MaxScript.OnDragDropListItems(ListView, new DragData(ListView.CurrentNode, items, true), Prinotix.Configuration.AssetCategory.Models,
                Prinotix.Manager.Target.ViewPort, 0, Keys.None, default, ModelDropAction.MergeXRefScene);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // A null CurrentNode counts as not archived.
            var isArchived = (ListView.CurrentNode?.IsArchive()) ?? false;
            if (isArchived && Paths.IsTempPath(this.PluginContext.Config.MergeOptions.ExtractArchivePath))
            {
                this.Enabled = false;
            }
            else
            {
                this.Enabled = ListView.SelectedShellItems.Any(itm => itm.Name.EndsIgnoreCase(".max"));
            }
        }
    }
}
