/*
 * Replaces the objects selected in the 3ds Max scene with the single selected model file, or loads
 * a selected IES file, through MaxScript.OnReplaceSelection; F9 is bound as its shortcut.
 * UpdateState shows the command for Model and IES tree views and for a Materials list. It enables
 * the command only when exactly one item is selected, that item passes the Model or IES filter,
 * and the scene selection is not empty. When any of these fails, Info gets a message naming the
 * reason.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    class ReplaceSelection : ShellListItemCommand
    {
        public ReplaceSelection(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
            this.Name = CommandNames.ReplaceSelection;
            this.ShortcutKeys = Keys.F9;
        }

        public override void Execute()
        {
            UpdateState();

            if (!this.Enabled)
            {
                return;
            }

            // Replace Objects or load IES File
            MaxScript.OnReplaceSelection(this.ListView, ListView.GetSelectedItem(0)?.Name);

            // After the replace, every selected item is flagged ExistFile, and the whole list view
            // is invalidated so the change is redrawn.
            foreach (int index in ListView.SelectedIndices)
            {
                var item = ListView.Items[index] as ListItemBase;
                if (item != null)
                {
                    item.ExistFile = true;
                }
            }

            // Force Redraw
            this.ListView.Invalidate(this.ListView.Bounds);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            this.Visible = ListView.TreeView != null
                && (ListView.TreeView.Type == AssetCategory.Model || ListView.TreeView.Type == AssetCategory.IES || ListView.AssetCategory == AssetCategory.Materials);

            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            // The count is tested first, so GetSelectedItem(0) is only read when exactly one item
            // is selected.
            bool enableCommand = ListView.SelectedIndices.Count == 1 && (ItemsFilter.FilterItem(AssetCategory.Model, ListView.GetSelectedItem(0)) || ItemsFilter.FilterItem(AssetCategory.IES, ListView.GetSelectedItem(0))) &&
                AbstractCommand.GetNumSelectedNodesFromScene() > 0;
            if (!enableCommand)
            {
                string text;
                // Messages are chosen in this order: wrong item count, then an empty scene
                // selection, then an unsupported file type. For example, two selected files with
                // an empty scene selection report the item count.
                if (ListView.SelectedIndices.Count != 1)
                {
                    text = Resources.Commands_PleaseSelectFileMessage;
                }
                else if (AbstractCommand.GetNumSelectedNodesFromScene() == 0)
                {
                    text = Resources.Commands_SelectionSetEmptyForReplacingMessage;
                }
                else
                {
                    text = Resources.Commands_PleaseSelectModelOrIesFileMessage;
                }
                this.Info = new Message(Resources.ExplorerToolStrip_ReplaceSelectionCaption, text);
            }

            this.Enabled = enableCommand;
        }
    }
}
