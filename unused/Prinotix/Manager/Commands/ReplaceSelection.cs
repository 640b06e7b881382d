/*
 * Replaces the objects selected in the 3ds Max scene with the single selected list file, either a
 * model or an IES photometric file, bound to F8. UpdateState decides visibility from the tree and
 * filter type, then enables the command only when one list item and at least one scene node are
 * selected, building an Info message that explains the first failed condition. Execute calls
 * MaxScript.OnReplaceSelection and then marks the selected items as existing files and redraws
 * them.
 */
using System;
using System.Windows.Forms;

using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.WinApi.Window;
using Prinotix.Manager.ShellControls;

using ListViewItem = System.Windows.Forms.ListViewItem;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Scene;

namespace Prinotix.Manager.Commands {
	internal class ReplaceSelection : ShellListItemCommand {
		public ReplaceSelection(Plugin plugin, ShellControls.ShellListView listView) : base(plugin, listView) {
			Name = CommandNames.ReplaceSelection;
			ShortcutKeys = Keys.F8;
		}
		public override void Execute() {
			UpdateState();
			if (!Enabled)
				return;

			// When the first selected index is odd, the command is dropped if the window under the
			// mouse cursor returns a positive ID.
			if (ListView.SelectedIndices[0] % 2 == 1) {
				int windowID = DragDropTarget.GetWindowInfoEx(ListView.Plugin, Control.MousePosition.X, Control.MousePosition.Y, true);
				if (windowID > 0) {
					return;
				}
			}

			MaxScript.OnReplaceSelection(ListView, ListView.GetSelectedItem().Name);

			foreach (int index in ListView.SelectedIndices) {
				ListItemBase item = ListView.Items[index] as ListItemBase;
				if (item != null) {
					// Each selected ListItemBase is flagged ExistFile and invalidated so its
					// drawing reflects the new state.
					item.ExistFile = true;
					item.Invalidate();
				}
			}
		}
		public override void UpdateState() {
			Visible = (ListView.TreeView != null && 
					(ListView.TreeView.Type == Prinotix.Forms.ShellControls.TreeViewType.FileSystem || 
					 ListView.TreeView.Type == Prinotix.Forms.ShellControls.TreeViewType.LocalDisk || (int)ListView.FilterType == 0x80));
			if (!Visible)
				return;

			bool enabled = false;
			enabled = ListView.SelectedIndices.Count == 1 && 
				( ItemsFilter.FilterItem(FilterType.Models, ListView.GetSelectedItem() as ListItemBase) || //Models
				  ItemsFilter.FilterItem(FilterType.EIES, ListView.GetSelectedItem() as ListItemBase) ) && //Photometric Lights
				  AbstractCommand.GetNumSelectedNodesFromScene() > 0; //Scene Selection Set

			if (!enabled) {
				string info;
				// Messages are checked in priority order: wrong list selection count, then empty
				// scene selection, then unsupported file type.
				if (ListView.SelectedIndices.Count != 1) {
					info = "请选择文件.\n";
				}
				else if (AbstractCommand.GetNumSelectedNodesFromScene() == 0) {
					info = "选择集是空的!\n请选择要替换的对象(s).";
				}
				else {
					info = "请选择模型或IES文件.\n";
				}

				Info = new AbstractCommand.Message("替换选择", info);
			}


			Enabled = enabled;
		}
	}
}
