/*
 * Runs the "assign to selection" command, which applies the one selected list item to the objects
 * currently selected in the 3ds Max scene. UpdateState sets visibility and enablement and builds
 * the explanatory Info message, and Execute calls it first so it never runs in a disabled state.
 * An IES item is sent as a web file. Material items go through the same drag-and-drop handler used
 * for list drops, with the scene selection's node handles as the target.
 */
using System;
using System.Linq;

using Prinotix.Forms.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

using ListViewItem = System.Windows.Forms.ListViewItem;
using Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Scene;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands {
	/// <summary>
	/// Command over a ShellListView that works on its current selection; Name ties it to the
	/// AssignMatIES command entry.
	/// </summary>
	internal class AssignToSelection : ShellListItemCommand {
		public AssignToSelection(Plugin plugin, ShellListView listView) : base(plugin, listView) {
			Name = CommandNames.AssignMatIES;
		}
		public override void Execute() {
			UpdateState();
			if (!Enabled)
				return;

			// IES files take priority: the single selected item is checked first and assigned by
			// its file path.
			if (ItemsFilter.FilterItem(FilterType.EIES, ListView.GetSelectedItem() as ListItemBase)) {
				MaxScript.OnAssignWebFile(ListView, ListView.GetSelectedItem().Name);
			}
			else if (!ListView.SelectedShellItems.Cast<MaterialListItem>().All(itm => !itm.MaterialInfo.SuperClass.HasFlag(MaterialSuperClass.Material))) {
				// Apply Materials
				DragData dragData = new DragData(ListView.CurrentNode, ListView.SelectedShellItems.Cast<ListViewItem>().ToList(), true);
				if (MainForm == null || ListView.TreeView == null)
					return;

				ListViewDragDropHandler dropHandler = ListViewDragDropHandler.GetDragDropHandler(MainForm, ListView, ListView.TreeView.Type, dragData);
				if (dropHandler == null)
					return;

				// Collects the animation handle of each scene-selected object. If the script
				// fails, the catch returns an array holding a single 0 instead of throwing.
				ulong[] handles = MaxScript.OnExecuteMaxScript<ulong[]>("try(for obj in selection collect (getHandleByAnim obj))catch(#(0))");
				MaxScript.OnDragDropMaterialsItems(ListView, dropHandler.DragData, dropHandler.Type, Target.Selection, handles);
			}
		}
		public override void UpdateState() {
			bool enabled;

			// Without a tree view there is no context to judge the selection by, so the command is
			// hidden and Enabled is left unchanged.
			if (ListView.TreeView == null) {
				Visible = false;
				return;
			}

			if (ListView.TreeView.Type == Prinotix.Forms.ShellControls.TreeViewType.Materials) {
				Visible = true;
			}
			else if (ListView.SelectedShellItems.Any(item => ItemsFilter.FilterItem(FilterType.EIES, item))) {
				Visible = true;
			}
			else {
				Visible = false;
			}

			if (!Visible)
				return;

			// Enabling needs exactly one selected list item and at least one selected scene node.
			// For example, two selected materials disable the command even when the scene
			// selection is non-empty.
			if (ListView.SelectedIndices.Count != 1 || AbstractCommand.GetNumSelectedNodesFromScene() < 1) {
				enabled = false;
			}
			else if (ItemsFilter.FilterItem(FilterType.EIES, ListView.GetSelectedItem() as ListItemBase)) {
				// An IES file can only be assigned if the scene selection contains at least one
				// object whose superclass is light. The script evaluates that count and returns a
				// boolean.
				enabled = MaxScript.OnExecuteMaxScript<bool>("(local iesObjects = for obj in selection where superClassOf obj == light collect obj;iesObjects.Count > 0)");
			}
			else {
				enabled = ListView.SelectedShellItems.Cast<MaterialListItem>().Any(itm => itm.MaterialInfo.SuperClass == MaterialSuperClass.Material);
			}
			if (!enabled) {
				string info = string.Empty;
				// The message is built from parts: a "pick one item" line when the list selection
				// count is wrong, then an "empty selection" line when no scene nodes are selected.
				// Either part can be empty.
				if (ListView.SelectedIndices.Count != 1 && ListView.TreeView != null) {
					info = string.Format("请选择一个{0}.\n", (ListView.TreeView.Type == Prinotix.Forms.ShellControls.TreeViewType.Materials) ? "材质" : "IES文件");
				}

				if (AbstractCommand.GetNumSelectedNodesFromScene() == 0) {
					info += "选择集是空的!\n请选择对象(s).";
				}

				Info = new AbstractCommand.Message("分配给选择", info);
			}

			Enabled = enabled;
		}
	}
}
