/*
 * Commands for merging .max scene files from the list view. MergeMenuItem has an empty Execute and
 * only decides whether its menu entry shows, so it acts as a container whose state comes from the
 * selection. Merge sends a single selected .max file with a true flag, and MergeXref sends every
 * selected .max file with a false flag, both through MaxScript.OnMergeModels.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Prinotix.Forms;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands {
	internal class MergeMenuItem : ShellListItemCommand {
		public MergeMenuItem(Plugin plugin, ShellListView listView) : base(plugin, listView) { }

		public override void Execute() { }

		public override void UpdateState() {
			// Hidden in the Materials tree. When hidden, Enabled keeps whatever value it had
			// before.
			Visible = (ListView.TreeView != null && ListView.TreeView.Type != Prinotix.Forms.ShellControls.TreeViewType.Materials);
			if (!Visible)
				return;

			Enabled = ListView.SelectedShellItems.Any(itm => itm.Name.EndsIgnoreCase(".max"));
		}
	}

	internal class Merge : ShellListItemCommand {
		public Merge(Plugin plugin, ShellListView listView) : base(plugin, listView) { }
		public override void Execute() {
			UpdateState();
			if (!Enabled)
				return;

			// When the first selected index is odd, the window under the mouse cursor is queried,
			// and a positive window ID cancels the merge.
			if (ListView.SelectedIndices[0] % 2 == 1) {
				int windowID = WinApi.Window.DragDropTarget.GetWindowInfoEx(ListView.Plugin, System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y, true);
				if (windowID > 0) {
					return;
				}
			}

			MaxScript.OnMergeModels(ListView, new List<string>(new string[] { ListView.GetSelectedItem().Name }), true);
		}
		public override void UpdateState() {
			// Requires exactly one selected item whose name ends in ".max", compared
			// case-insensitively by EndsIgnoreCase.
			Enabled = ListView.SelectedIndices.Count == 1 && ListView.GetSelectedItem().Name.EndsIgnoreCase(".max");
		}
	}

	internal class MergeXref : ShellListItemCommand {
		public MergeXref(Plugin plugin, ShellListView listView) : base(plugin, listView) { }
		public override void Execute() {
			UpdateState();

			if (!Enabled)
				return;

			List<string> files = new List<string>();
			// Non-.max items in a mixed selection are dropped, so only scene files reach the merge
			// call.
			foreach (int index in ListView.SelectedIndices) {
				System.Windows.Forms.ListViewItem item = ListView.Items[index];
				if (item.Name.EndsIgnoreCase(".max")) {
					files.Add(item.Name);
				}
			}
			MaxScript.OnMergeModels(ListView, files, false);
		}
		public override void UpdateState() {
			Enabled = ListView.SelectedShellItems.Any(itm => itm.Name.EndsIgnoreCase(".max"));
		}
	}
}
