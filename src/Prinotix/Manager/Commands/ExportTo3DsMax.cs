/*
 * Sends the names of the selected model items that pass the inherited Filter to 3ds Max as a
 * single Export3DsMax MAXScript command. UpdateState shows the command only in model trees and
 * enables it when any selected item passes Filter. Execute recomputes that state first, then
 * collects names by walking SelectedIndices.
 */
using System.Collections.Generic;
using System.Linq;
using Prinotix.Configuration;
using Prinotix.MaxOps;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// Define the Export Models to 3DS Max command.
    /// </summary>
    internal class ExportTo3DsMax : ExportModels
    {
        #region / / / / / / / / / / Constructor / / / / / / / / /
        public ExportTo3DsMax(Plugin plugin, ShellListView listView) :
            base(plugin, listView)
        {
            this.Caption = Resources.Commands_3DsMaxVersionEllipsis;
        }
        #endregion Constructor

        public override void Execute()
        {
            this.UpdateState();
            if (this.Enabled == false)
            {
                return;
            }

            List<string> files = new List<string>();
            foreach (int selectedItem in this.ListView.SelectedIndices)
            {
                // Entries that are not ListItemBase or that Filter rejects are skipped; with three
                // items selected and one rejected, two names are sent.
                var item = this.ListView.Items[selectedItem] as ListItemBase;
                if (item == null || !Filter(item))
                {
                    continue;
                }

                files.Add(item.Name);
            }

            // An empty name list sends no command at all rather than an empty one.
            if (files.Count == 0)
            {
                return;
            }

            // All passing names travel in one command call, not one call per file.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.Export3DsMax, files.ToArray());
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            this.Visible = (this.ListView.TreeView != null) && this.ListView.TreeView.Type == AssetCategory.Model;
            this.Enabled = this.Visible && this.ListView.SelectedShellItems.Any(item => item != null && Filter(item));
        }
    }
}
