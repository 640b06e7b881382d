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
    /// <summary>
    /// Merges every selected .max file as a reference; other selected items such as IES files are
    /// skipped.
    /// </summary>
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

            var items = new List<string>();
            foreach (int index in ListView.SelectedIndices)
            {
                ListViewItem item = ListView.Items[index];
                if (item.Name.EndsIgnoreCase(".max")) // Filter IES file
                {
                    items.Add(item.Name);
                }
            }

            MaxScript.OnMergeModels(ListView, items, false);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            var isArchived = (ListView.CurrentNode?.IsArchive()) ?? false;
            // Archived content extracted to a temporary path is disabled, since references would
            // point to files there.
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
