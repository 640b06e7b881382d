/*
 * Merges the single selected .max file into the current scene through MaxScript.OnMergeModels.
 * UpdateState enables the command only when exactly one item is selected and its name ends in
 * .max. Execute runs that check again before merging.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using System.Collections.Generic;

namespace Prinotix.Manager.Commands
{
    class Merge : ShellListItemCommand
    {
        public Merge(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
        }

        public override void Execute()
        {
            UpdateState();

            if (!this.Enabled)
            {
                return;
            }

            // The true flag asks for 3ds Max's merge dialog (a double-click merges without it).
            MaxScript.OnMergeModels(this.ListView, new List<string>() { ListView.GetSelectedItem(0)?.Name }, true);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // The count is tested first, so GetSelectedItem(0) is only read when exactly one item
            // is selected.
            this.Enabled = ListView.SelectedIndices.Count == 1 && ListView.GetSelectedItem(0).Name.EndsIgnoreCase(".max");
        }
    }
}
