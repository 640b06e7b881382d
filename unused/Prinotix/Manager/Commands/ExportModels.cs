/*
 * Exports the selected model files to a folder chosen by the user. UpdateState limits the command
 * to the file-system tree and enables it when at least one selected item passes the Models filter
 * and is not a proxy extension. Execute applies the same test to each selected index and hands the
 * resulting list, the chosen folder and a caller-supplied identity to MaxScript.OnExportModels.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Forms;
using Prinotix.MaxBindings.Plugin;

using ListViewItem = System.Windows.Forms.ListViewItem;

namespace Prinotix.Manager.Commands {
	internal class ExportModels : ShellListItemCommand {
		public ExportModels(Plugin plugin, ShellControls.ShellListView listView) : base(plugin, listView) {
			Name = CommandNames.ExportModels;
		}
		/// <summary>
		/// The parameterless override does nothing; the export only runs through the overload that
		/// supplies an export identity.
		/// </summary>
		public override void Execute() { }
		public void Execute(object exportIdentity) {
			UpdateState();
			if (!Enabled)
				return;

			List<string> asFileNames = new List<string>();
			foreach (int index in ListView.SelectedIndices) {
				ListItemBase item = ListView.Items[index] as ListItemBase;
				// Only ListItemBase items count; other item types in the list are skipped
				// silently.
				if (item != null && ItemsFilter.FilterItem(FilterType.Models, item) 
					&& !PluginManager.Proxy.IsProxyExtension(item.Name)) {
					asFileNames.Add(item.Name);
				}
			}
			if (asFileNames.Count == 0)
				return;

			// The folder dialog starts in the directory of the first collected file, which is why
			// an empty list returns before this point.
			FolderBrowser foldBrowser = new FolderBrowser(System.IO.Path.GetDirectoryName(asFileNames[0]), false);
			// The dialog is disposed on both the cancel path and the success path, and
			// SelectedPath is read before disposal.
			if (foldBrowser.ShowDialog(ListView) == DialogResult.Cancel) {
				foldBrowser.Dispose();
				return;
			}
			
			string path = foldBrowser.SelectedPath;
			foldBrowser.Dispose();
			MaxScript.OnExportModels(ListView, path, exportIdentity, asFileNames);
		}
		public override void UpdateState() {
			Visible = (ListView.TreeView != null && ListView.TreeView.Type == Prinotix.Forms.ShellControls.TreeViewType.FileSystem);
			Enabled = Visible && ListView.SelectedShellItems.Any(item => ItemsFilter.FilterItem(FilterType.Models, item) 
								&& !PluginManager.Proxy.IsProxyExtension(item.Name));
		}
	}
}
