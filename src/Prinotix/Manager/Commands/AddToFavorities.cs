using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Toggles favourites for the selection: items already flagged are unlinked, the rest are added
    /// as shortcuts in one pass.
    /// </summary>
    internal class AddToFavorities : ShellListItemCommand
    {
        #region [Public Methods]
        public AddToFavorities(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.AddToFavorities;
        }

        public override void Execute()
        {
            if (ListView.SelectedIndices.Count <= 0)
            {
                return;
            }

            var selectedRemoveItems = new List<ListItemBase>();
            var selectedAddedItems = new List<ListItemBase>();

            // Each item is sorted by its current flag, so a mixed selection both adds and removes
            // at once.
            foreach (int index in ListView.SelectedIndices)
            {
                var item = (ListItemBase)ListView.Items[index];
                if (item.ItemData.InFavorities == ItemFlag.True)
                {
                    selectedRemoveItems.Add(item);
                }
                else
                {
                    selectedAddedItems.Add(item);
                }
            }

            // New shortcuts go to the open Favorites node, or else to the tree's first root node;
            // with no tree, nothing is added.
            FolderBase selectedFolder = null;
            if (this.ListView.CurrentNode is Favorites)
            {
                selectedFolder = (FolderBase)this.ListView.CurrentNode;
            }
            else if (this.ListView.TreeView != null)
            {
                selectedFolder = (FolderBase)this.ListView.TreeView.Nodes[0];
            }

            if (selectedRemoveItems.Count > 0)
            {
                var itemNames = selectedRemoveItems.Select(item => item.Name).ToList();
                // Removal always uses the current node, even when it is not a Favorites folder.
                PluginContext.DataBase.RemoveShortCuts((FolderBase)this.ListView.CurrentNode, itemNames);

                // Inside Favorites the rows are the shortcuts, so they are removed from the list;
                // elsewhere only the flag is reset.
                if (this.ListView.CurrentNode is Favorites)
                {
                    this.ListView.BeginUpdate();
                    foreach (ListItemBase item in selectedRemoveItems)
                    {
                        ListView.Remove(item);
                    }
                    this.ListView.EndUpdate();
                }
                else
                {
                    foreach (ListItemBase item in selectedRemoveItems)
                    {
                        item.ItemData.UpdateFlag(Prinotix.Forms.ItemControlType.InFavorities, ItemFlag.No);
                    }
                }
            }

            if (selectedAddedItems.Count > 0 && selectedFolder != null)
            {
                // Flags are set only when the database reports success, so a failed add leaves the
                // items unmarked.
                if (PluginContext.DataBase.AddShortCuts(selectedFolder, selectedAddedItems.Select(item => item.Name).ToList()))
                {
                    foreach (ListItemBase item in selectedAddedItems)
                    {
                        item.ItemData.UpdateFlag(Prinotix.Forms.ItemControlType.InFavorities, ItemFlag.True);
                    }
                }
            }

            // The redraw is marshalled because Execute may run off the UI thread.
            ListView.InvokeIfNeeded(() => ListView.Invalidate(ListView.ClientRectangle));
        }

        public override void UpdateState(bool fastLook = false)
        {
            // Hidden in material libraries and inside Favorites itself; the selection count is
            // checked only when visible.
            Visible = this.ListView.TreeView != null &&
                this.ListView.TreeView.Type != Prinotix.Configuration.AssetCategory.Materials && !(this.ListView.CurrentNode is Favorites);

            if (!Visible) { return; }

            Enabled = ListView.SelectedIndices.Count > 0;
        }
        #endregion
    }
}
