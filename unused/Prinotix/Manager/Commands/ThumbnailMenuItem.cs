/*
 * Controls whether the thumbnail menu entry is enabled. Execute does nothing, and Visible is never
 * set here.
 */
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands {
	internal class ThumbnailMenuItem : ShellListItemCommand {
		public ThumbnailMenuItem(Plugin plugin, ShellListView listView) : base(plugin, listView) { }
		public override void Execute() { }

		public override void UpdateState() {
			// Scene case: Materials tree, at least one selected item, and the focused node is not
			// a SceneMaterialFolder.
			bool fromScene = (ListView.TreeView != null 
							  && ListView.TreeView.Type == Prinotix.Forms.ShellControls.TreeViewType.Materials
							  && ListView.SelectedIndices.Count > 0 
							  && !(GetFocusedNode() is SceneMaterialFolder));

			// Media case: any other tree type, with at least one selected item passing the Models
			// or EIES filter.
			bool fromMedia = (ListView.TreeView != null && ListView.TreeView.Type != Prinotix.Forms.ShellControls.TreeViewType.Materials
							  && ListView.SelectedShellItems.Count(itm => ItemsFilter.FilterItem(FilterType.Models, itm) ||
																	ItemsFilter.FilterItem(FilterType.EIES, itm)) > 0);
            
			Enabled = fromScene || fromMedia;
		}
	}
}
