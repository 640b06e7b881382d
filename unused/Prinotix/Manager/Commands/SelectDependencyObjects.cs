/*
 * Asks MaxScript to select the scene objects that depend on the chosen list items. Eligibility
 * follows one rule shared by UpdateState and GetAllowedItems: when the current node's parent is a
 * SceneMaterialFolder every selected item counts, and otherwise only items flagged ExistFile
 * count. Execute gathers the eligible items and passes them as an array.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.ShellControls;

using ListViewItem = System.Windows.Forms.ListViewItem;

namespace Prinotix.Manager.Commands {
	class SelectDependencyObjects : ShellListItemCommand {
		public SelectDependencyObjects(Plugin plugin, ShellControls.ShellListView listView)
			: base(plugin, listView) {
			Name = CommandNames.SelectDependencyObjects;
		}
		public override void Execute() {
			UpdateState();
			if (!Enabled)
				return;

			List<ListViewItem> items = GetAllowedItems();

			MaxScript.OnSelectDependencyObjects(ListView, items.ToArray());
		}

		public override void UpdateState() {
			// Hidden in the file-system tree. Enabled is still recomputed whether or not the
			// command is visible.
			Visible = (ListView.TreeView != null && ListView.TreeView.Type != Prinotix.Forms.ShellControls.TreeViewType.FileSystem);
			Enabled = (ListView.CurrentNode != null && ListView.CurrentNode.Parent is SceneMaterialFolder) 
					  || ListView.SelectedShellItems.Any(itm => itm.ExistFile);
		}

		protected List<ListViewItem> GetAllowedItems() {
			// Capacity is preset to the selection count, the largest number of items that can pass
			// the filter.
			List<ListViewItem> items = new List<ListViewItem>(ListView.SelectedIndices.Count);
			bool sceneMtlType = ListView.CurrentNode != null && ListView.CurrentNode.Parent is SceneMaterialFolder;

			foreach (int index in ListView.SelectedIndices) {
				ListItemBase item = ListView.Items[index] as ListItemBase;
				if (item == null)
					continue;

				if (sceneMtlType || item.ExistFile)
					items.Add(item);
			}
			return items;
		}
	}
}
