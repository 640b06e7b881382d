/*
 * Opens the single selected list item in the main form's 3D viewport window. UpdateState allows
 * exactly one selected item whose status is Ok. If that item cannot be imported as a bitmap, it
 * must also have a thumbnail. Execute recomputes this state before opening.
 */
using System.Collections.Generic;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// Define open preview command.
    /// </summary>
    class OpenPreview : ListItemCommand
    {
        /// <summary>
        /// Initializes a new instance of the OpenPreview class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        public OpenPreview(Plugin plugin, ListViewBase listView)
            : base(plugin, listView)
        {
            this.Caption = Resources.EditCommand_OpenPreview;
        }

        public override void Execute()
        {
            this.UpdateState(false);
            if (this.Enabled == false)
            {
                return;
            }

            // If the main form is not a MainFormBase, the cast yields null and the call is
            // skipped.
            var form = this.MainForm as MainFormBase;
            form?.OpenViewport3DWindow(this.ListView.GetSelectedItem(0), false);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // With zero or several items selected, the command is disabled before any item is
            // inspected.
            this.Enabled = this.ListView.SelectedIndices.Count == 1;
            if (!this.Enabled)
            {
                return;
            }

            ListItemBase item = this.ListView.GetSelectedItem(0);
            if (item == null || item.ItemStatus != Prinotix.Manager.Assets.Status.Ok)
            {
                this.Enabled = false;
                return;
            }

            // Importable bitmaps keep the Enabled value set above, while a non-image item with a
            // null Thumbnail ends up disabled.
            if (!MaxScript.OnCanImportBitmap(item.Name, false))
            {
                this.Enabled = item.Thumbnail != null;
            }
        }
    }
}
