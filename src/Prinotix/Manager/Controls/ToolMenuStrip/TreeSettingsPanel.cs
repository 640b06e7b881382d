/*
 * A settings panel for the main form's folder trees. Each time the panel is shown, it copies
 * configuration values into its controls and loads the hidden-directory list for the current tree
 * view type. Each time it is hidden, it saves the sub-level combo choices and pushes the tree
 * options to every category's tree views. Checkbox edits write to configuration at once.
 * Hidden-directory edits go through FormParent.TreeNodesData and are followed by UpdateTree. The
 * plugin context is picked up on the first visibility change, because FindForm only finds a form
 * once the panel is parented.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.ColorProvider.Connectors;
using Prinotix.Manager.ColorProvider.Models.Enums;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Localization.Properties;
using CheckBox = Prinotix.Forms.CheckBox;
using Label = Prinotix.Forms.Label;
using ListView = System.Windows.Forms.ListView;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    using Settings = Prinotix.Configuration.Settings;
    using MySqlConnector = Prinotix.Manager.ColorProvider.Connectors.MySqlConnector;
    using Prinotix.Manager.Localization.Properties;
    using Tables = Prinotix.Manager.ColorProvider.Models.Enums.Tables;
	public partial class TreeSettingsPanel : UserControl
	{
		/// <summary>
		/// Null until the first VisibleChanged with a created handle. It doubles as the flag for
		/// one-time wiring, and UpdateTree and the checkbox handlers dereference it, so they need
		/// it set first.
		/// </summary>
		private PluginContext _properties;
		public int SplitterWidth;
		public int SplitterHeight;

		/// <summary>
		/// Texts are localized even in design mode, while the event handlers are attached only at
		/// run time. A locale change reapplies every text.
		/// </summary>
		public TreeSettingsPanel()
		{
			InitializeComponent();
			ApplyLocalization();

			if (DesignMode) return;

			hideDirectoriesListView.SizeChanged += hideDirectoriesListView_ClientSizeChanged;
			VisibleChanged += TreeSettingsPanel_VisibleChanged;
			buttonRemove.Click += ButtonRemove_Click;
			buttonAddHiddentToList.Click += ButtonAddHiddentToList_Click;
			hideDirectoriesListView.AfterLabelEdit += HideDirectoriesListView_AfterLabelEdit;
			Resources.LocaleChanged += (s, e) => ApplyLocalization();
		}

		private void ApplyLocalization()
		{
			groupBoxTreeView.Text = Resources.TreeSettingsPanel_CommonSettingsColon;
			checkBoxTreeViewSingleClickOpen.Text = Resources.TreeSettingsPanel_CloseOpenFolderBySingleClick;
			checkBoxAutoCollapseFolders.Text = Resources.TreeSettingsPanel_AutoCollapseFolders;
			checkBoxUseSharedColorsIcons.Text = Resources.TreeSettingsPanel_UseSharedColors;
			buttonImportFromLocalColors.Text = Resources.TreeSettingsPanel_ImportFromLocal;
			labelShowFiles.Text = Resources.TreeSettingsPanel_ShowAssetsInSubfoldersColon;
			checkBoxUseSystemIcons.Text = Resources.TreeSettingsPanel_UseSystemIcons;
			buttonRemove.Text = Resources.Common_Remove;
			buttonAddHiddentToList.Text = Resources.Common_Add;
			checkBoxExcludeSearch.Text = Resources.TreeSettingsPanel_ExcludeFromSearch;
			checkBoxShowHiddenDirectories.Text = Resources.TreeSettingsPanel_ShowHiddenDirectories;
			groupBoxHiddenDirectories.Text = Resources.TreeSettingsPanel_HiddenDirectoriesColon;
			groupBoxCategories.Text = Resources.TreeSettingsPanel_CategoriesColon;
			label1.Text = Resources.TreeSettingsPanel_ShowAssetsInSubcategoriesColon;
			buttonClose.Text = Resources.Common_Close;
		}

		/// <summary>
		/// Removal goes by item.Name, the key set by UpdateItem, not by the shown text. Items are
		/// collected first and removed in a second loop so that SelectedItems is not changed while
		/// it is being enumerated. Only the last selected item passes true; with three items
		/// selected, just the third call gets true.
		/// </summary>
		private void ButtonRemove_Click(object sender, EventArgs e)
		{
			if (hideDirectoriesListView.SelectedItems.Count < 1) return;

			if (FormParent != null)
			{
				var listToRemove = new List<ListViewItem>();
				ListViewItem lastSelectedItem = hideDirectoriesListView.SelectedItems[hideDirectoriesListView.SelectedItems.Count - 1];
				foreach (ListViewItem item in hideDirectoriesListView.SelectedItems)
				{
					listToRemove.Add(item);
					var text = item.Name;
					FormParent.TreeNodesData.RemoveFromExcludes(text, item == lastSelectedItem);
				}

				foreach (ListViewItem item in listToRemove)
				{
					item.Remove();
				}

				hideDirectoriesListView.Refresh();
				UpdateTree();
			}
		}

		/// <summary>
		/// Only a blank placeholder is added here. The exclusion itself is recorded in
		/// HideDirectoriesListView_AfterLabelEdit, which turns LabelEdit off again so existing
		/// entries cannot be renamed.
		/// </summary>
		private void ButtonAddHiddentToList_Click(object sender, EventArgs e)
		{
			hideDirectoriesListView.SelectedIndices.Clear();
			ListViewItem item = hideDirectoriesListView.Items.Add(string.Empty);
			item.Selected = true;
			hideDirectoriesListView.LabelEdit = true;
			item.BeginEdit();
		}

		private void HideDirectoriesListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A cancelled, blank or already-present label discards the placeholder item. The
			// duplicate test looks up the upper-cased label among item keys.
			if (e.CancelEdit || string.IsNullOrWhiteSpace(e.Label) || hideDirectoriesListView.Items.ContainsKey(e.Label.ToUpperInvariant()))
			{
				ListViewItem item = hideDirectoriesListView.Items[e.Item];
				e.CancelEdit = true;
				item.Remove();
				hideDirectoriesListView.LabelEdit = false;
				return;
			}

			if (FormParent != null)
			{
				ListViewItem item = hideDirectoriesListView.Items[e.Item];
				// The label is trimmed both for the exclusion and for the item key, so "  bin " is
				// stored as "bin".
				FormParent.TreeNodesData.ExcludeByText(FormParent.CurrentTreeView.Type, e.Label.Trim());
				UpdateItem(item, e.Label.Trim());
			}

			hideDirectoriesListView.LabelEdit = false;
			UpdateTree();
		}

		/// <summary>
		/// The tooltip is set only for names longer than 15 characters: a 16-character name gets
		/// one, a 15-character name does not. Name becomes the key that removal and the duplicate
		/// check use.
		/// </summary>
		private static void UpdateItem(ListViewItem item, string text)
		{
			if (text.Length > 15) item.ToolTipText = text;
			item.Name = text;
		}

		/// <summary>
		/// Runs the plugin's Refresh command and then RefreshCategoryAssignments. Each runs only if
		/// it resolves to a TreeViewCommand and the panel sits in a MainFormBase.
		/// </summary>
		private void UpdateTree()
		{
			var command = CommandManager.GetCommand(_properties.Plugin, CommandNames.Refresh) as TreeViewCommand;
			if (command != null && FormParent != null) command.Execute();

			command = CommandManager.GetCommand(_properties.Plugin, CommandNames.RefreshCategoryAssignments) as TreeViewCommand;
			if (command != null && FormParent != null) command.Execute();
		}

		private void TreeSettingsPanel_VisibleChanged(object sender, EventArgs e)
		{
			// Throws when shown or hidden outside a MainFormBase after the handle exists.
			if (!IsHandleCreated || DesignMode) return;
			if (FormParent == null) throw new NullReferenceException("FormParent");
			// The combo items are appended, so filling them must happen only once; this block runs
			// only while _properties is still null.
			if (_properties == null)
			{
				_properties = FormParent.PluginContext;
				checkBoxAutoCollapseFolders.CheckedChanged += CheckBox_CheckedChanged;
				checkBoxTreeViewSingleClickOpen.CheckedChanged += CheckBox_CheckedChanged;
				checkBoxUseSystemIcons.CheckedChanged += CheckBox_CheckedChanged;
				checkBoxUseSharedColorsIcons.CheckedChanged += CheckBox_CheckedChanged;
				UpdateShowSubDirectoriesLevel(comboBoxSubDirectoriesLevel, _properties.Config.Explorer.ShowSubDirectoriesLevel);
				UpdateShowSubDirectoriesLevel(comboBoxCategoriesSubDirectoriesLevel, _properties.Config.Explorer.ShowSubCategoriesLevel);
			}

			if (Visible)
			{
				// Each showing shrinks the panel by one pixel, which raises a resize and its
				// layout pass.
				Width -= 1;

				// These two handlers are detached so that the programmatic Checked assignments in
				// UpdateTreeviewSettings do not write back to TreeNodesData or refresh the tree.
				// The other four checkboxes stay attached, but they receive the configuration's
				// own values.
				checkBoxShowHiddenDirectories.CheckedChanged -= CheckBoxShowHiddenDirectories_CheckedChanged;
				checkBoxExcludeSearch.CheckedChanged -= CheckBoxExcludeSearch_CheckedChanged;
				checkBoxAutoCollapseFolders.Checked = _properties.Config.Explorer.AutoCollapse;
				checkBoxTreeViewSingleClickOpen.Checked = _properties.Config.Explorer.FolderSingleClickOpen;
				checkBoxUseSystemIcons.Checked = _properties.Config.Explorer.UseSystemIcons;
				checkBoxUseSharedColorsIcons.Checked = _properties.Config.Explorer.UseSharedColorsIcons;
				// Shared colors can be changed only with a MySQL database.
				panelSharedColors.Enabled = _properties.SQLType == SQLType.MySQL;
				// Removing before adding keeps exactly one Click subscription across repeated
				// showings.
				buttonImportFromLocalColors.Click -= ButtonImportFromLocalColors_Click;
				buttonImportFromLocalColors.Click += ButtonImportFromLocalColors_Click;

				UpdateTreeviewSettings(FormParent);

				checkBoxShowHiddenDirectories.CheckedChanged += CheckBoxShowHiddenDirectories_CheckedChanged;
				checkBoxExcludeSearch.CheckedChanged += CheckBoxExcludeSearch_CheckedChanged;

				labelShowFiles.Enabled = comboBoxSubDirectoriesLevel.Enabled = !(FormParent.CurrentCategoryInfo.CatTreeView.Type == AssetCategory.None);
			}
			else
			{
				// Only project-manager plugins and the Moi plugin save the combo choices.
				bool isProjectManager = Product.IsProjectManager(_properties.Plugin);
				if (isProjectManager || _properties.Plugin == Product.Plugin.Moi)
				{
					// SelectedData is -1 for all levels or 0 to 4, as filled in by
					// UpdateShowSubDirectoriesLevel. The folder is reloaded only if the value
					// changed and the selected shell node is already loaded.
					int selectedIndex = (int)comboBoxSubDirectoriesLevel.SelectedData;
					bool changed = _properties.Config.Explorer.ShowSubDirectoriesLevel != selectedIndex;
					_properties.Config.Explorer.ShowSubDirectoriesLevel = selectedIndex;
					if (changed)
					{
						if (FormParent.CurrentTreeView?.SelectedNode is ShellTreeNode selectedNode && selectedNode.Flags.HasFlag(NodeFlags.IsLoaded))
						{
							FormParent.RefreshFolder(false, false);
						}
					}

					selectedIndex = (int)comboBoxCategoriesSubDirectoriesLevel.SelectedData;
					changed = _properties.Config.Explorer.ShowSubCategoriesLevel != selectedIndex;
					_properties.Config.Explorer.ShowSubCategoriesLevel = selectedIndex;
					if (changed)
					{
						// A category level change reloads only when exactly one node is selected
						// and it is a Favorites node.
						if (FormParent.ActiveTreeView?.SelectedNodes.Length == 1)
						{
							if (FormParent.ActiveTreeView?.SelectedNode is Manager.ShellControls.Favorites)
							{
								FormParent.RefreshFolder(false, false);
							}
						}
					}
				}

				// Category trees receive single-click and auto-collapse but not system icons. An
				// entry without a TreeView is skipped, and its CatTreeView with it.
				foreach (KeyValuePair<AssetCategory, CategoryInfo> pair in FormParent.CategoryInfoDictionary)
				{
					if (pair.Value?.TreeView == null) continue;
					pair.Value.TreeView.ExpandSingleClick = _properties.Config.Explorer.FolderSingleClickOpen;
					pair.Value.TreeView.AutoCollapse = _properties.Config.Explorer.AutoCollapse;
					pair.Value.TreeView.UseSystemIcons = _properties.Config.Explorer.UseSystemIcons;
					if (pair.Value.CatTreeView == null) continue;
					pair.Value.CatTreeView.ExpandSingleClick = _properties.Config.Explorer.FolderSingleClickOpen;
					pair.Value.CatTreeView.AutoCollapse = _properties.Config.Explorer.AutoCollapse;
				}
			}

			// The current trees stay disabled while the panel is open and are enabled again when
			// it hides.
			FormParent.CurrentCategoryInfo.TreeView.Enabled = !Visible;
			FormParent.CurrentCategoryInfo.CatTreeView.Enabled = !Visible;
		}

		/// <summary>
		/// The user picks a TreeNodesData*.db file from the settings folder; cancelling returns
		/// before anything changes. The shared MySQL connector is then built from the configured
		/// host, port, user and password. The NodeColorData table is copied from the local file to
		/// that database, the cached node data is cleared and rebound to the color provider, and
		/// the root nodes of both current trees are updated.
		/// </summary>
		private void ButtonImportFromLocalColors_Click(object sender, EventArgs e)
		{
			SQLAbsConnector GetConnector(bool local)
			{
				if (local)
				{
					string path = _properties.Paths.Settings;
					string filter = "TreeNodesData";
					var openFileDialog = new OpenFileDialog
					{
						InitialDirectory = path,
						Filter = $@"Color Database ({filter}*.db)|{filter}*.db",
						FilterIndex = 1,
						RestoreDirectory = true,
						Title = @"Select Database File"
					};
					if (openFileDialog.ShowDialog() == DialogResult.OK)
						return new SQLiteConnector(openFileDialog.FileName);
					return null;
				}
				string dbName = Product.GetDatabaseName(_properties.Plugin, "prinotix_");
				Settings.DataBaseClass dataBase = _properties.Config.DataBase;
				return new MySqlConnector(dataBase.Host, dataBase.Port, dataBase.User, dataBase.Password, dbName, true);
			}

			var localConnector = (SQLiteConnector)GetConnector(true);
			if (localConnector == null) return;

			var connector = (MySqlConnector)GetConnector(false);

			// Two different setters are used here: the Explorer value is set to false, and the
			// Properties setter is given true.
			_properties.Config.Explorer.UseSharedColorsIcons = false;
			_properties.Config.Properties.Explorer.SetUseSharedColorsIcons(true);
			ColorProvider.ColorProvider.CopyFromLocalDatabase(localConnector, connector, Tables.NodeColorData, true);
			FormParent.TreeNodesData.Clear();
			FormParent.TreeNodesData.UpdateColorProvider(FormParent.PluginContext);

			FormParent.TreeNodesData.UpdateChildNodesOf(FormParent.CurrentCategoryInfo.TreeView.Nodes.Cast<ShellTreeNode>());
			FormParent.TreeNodesData.UpdateChildNodesOf(FormParent.CurrentCategoryInfo.CatTreeView.Nodes.Cast<ShellTreeNode>());
		}


		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The sender's identity selects the setting. Auto-collapse and single-click are only
			// stored here and reach the trees when the panel hides. System icons are applied at
			// once to the current tree, with drawing suspended during the change.
			var checkBox = (CheckBox)sender;
			if (checkBox == checkBoxAutoCollapseFolders)
				_properties.Config.Explorer.AutoCollapse = checkBox.Checked;
			if (checkBox == checkBoxTreeViewSingleClickOpen)
				_properties.Config.Explorer.FolderSingleClickOpen = checkBox.Checked;
			if (checkBox == checkBoxUseSystemIcons)
			{
				_properties.Config.Properties.Explorer.SetUseSystemIcons(checkBox.Checked);
				if (FormParent != null)
				{
					FormParent.CurrentCategoryInfo.TreeView.SuspendDrawing();
					FormParent.CurrentCategoryInfo.TreeView.UseSystemIcons = checkBox.Checked;
					FormParent.CurrentCategoryInfo.TreeView.Invalidate();
					FormParent.CurrentCategoryInfo.TreeView.ResumeDrawing(true);
				}
			}

			if (checkBox == checkBoxUseSharedColorsIcons)
			{
				_properties.Config.Properties.Explorer.SetUseSharedColorsIcons(checkBox.Checked);
			}
		}

		/// <summary>
		/// Looked up again on every access, and null when the panel is not inside a MainFormBase.
		/// </summary>
		private MainFormBase FormParent => FindForm() as MainFormBase;

		private static void UpdateShowSubDirectoriesLevel(ComboBoxEx combobox, int level)
		{
			// Item 0 is "all levels" with data -1, and items 1 to 5 carry data 0 to 4, so the data
			// at index i is i-1. With level 2, i=3 matches and index 3 is selected. With level -1,
			// index 0 is selected. A level outside -1 to 4 leaves the selection unchanged.
			int maxLevels = 5;
			combobox.AddItem(Resources.TreeSettings_ShowAllLevels, -1);
			for (int i = 1; i <= maxLevels; i++)
			{
				combobox.AddItem(string.Format(Resources.TreeSettings_NumberOfLevelsFormat, i), i - 1);
				if (level == i - 1)
					combobox.SelectedIndex = i;
			}

			if (level == -1) combobox.SelectedIndex = 0;
		}

		private void UpdateTreeviewSettings(MainFormBase parentForm)
		{
			hideDirectoriesListView.Items.Clear();
			if (parentForm != null)
			{
				// The list, both checkboxes and the exclude-search state all come from
				// TreeNodesData for the current tree view type. Exclude-from-search is disabled
				// while hidden directories are shown.
				ListViewItem[] items = parentForm.TreeNodesData.GetHiddenDirectories(parentForm.CurrentTreeView.Type, _properties.DataBase);
				if (items.Length > 0)
					hideDirectoriesListView.Items.AddRange(items);

				checkBoxShowHiddenDirectories.Checked = parentForm.TreeNodesData.IsShowHiddenDirectories(parentForm.CurrentTreeView.Type);
				checkBoxExcludeSearch.Checked = parentForm.TreeNodesData.IsExcludeFromSearch(parentForm.CurrentTreeView.Type);
				checkBoxExcludeSearch.Enabled = !checkBoxShowHiddenDirectories.Checked;
			}

			// Widening the list by one raises SizeChanged, which reruns the column-width handler.
			hideDirectoriesListView.Width += 1;
		}

		private void CheckBoxShowHiddenDirectories_CheckedChanged(object sender, EventArgs e)
		{
			if (FormParent != null)
			{
				FormParent.TreeNodesData.UpdateShowHiddenDirectories(FormParent.CurrentTreeView.Type, checkBoxShowHiddenDirectories.Checked);
				checkBoxExcludeSearch.Enabled = !checkBoxShowHiddenDirectories.Checked;
				// The tree is refreshed only when there are hidden entries that the change could
				// affect.
				if (hideDirectoriesListView.Items.Count > 0)
				{
					UpdateTree();
				}
			}
		}

		private void CheckBoxExcludeSearch_CheckedChanged(object sender, EventArgs e)
		{
			// The exclude-from-search setting is stored without a tree refresh.
			FormParent?.TreeNodesData.UpdateExcludeFromSearch(FormParent.CurrentTreeView.Type, checkBoxExcludeSearch.Checked);
		}

		public override void Refresh()
		{
			// The panel loses one pixel of height before each repaint.
			Height -= 1;
			base.Refresh();
		}

		private void hideDirectoriesListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			buttonRemove.Enabled = hideDirectoriesListView.SelectedIndices.Count > 0;
		}

		private void hideDirectoriesListView_ClientSizeChanged(object sender, EventArgs e)
		{
			// The column fills the client width minus the vertical scroll bar width and 5, then
			// one pixel less. With a client width of 284 and a 17-pixel scroll bar, the column is
			// 262, then 261.
			hideDirectoriesListView.Columns[0].Width = hideDirectoriesListView.ClientSize.Width - (SystemInformation.VerticalScrollBarWidth + 5);
			hideDirectoriesListView.Columns[0].Width -= 1;
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			// Hiding the panel triggers the save path in TreeSettingsPanel_VisibleChanged.
			Visible = false;
		}
	}
}
