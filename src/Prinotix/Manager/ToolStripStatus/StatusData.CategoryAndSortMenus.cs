/*
 * Runs the context menus of the category and material checkbox panels and their sort submenus in
 * the status control. Each item-click handler first builds a working category list from the
 * checked boxes. If the menu was opened over a panel row whose hot item is unchecked, that row is
 * used instead. The handler then closes the menu, suspends drawing on both parents, acts on the
 * clicked item, and in finally resumes drawing with a delayed invalidate. Assign, remove, filter,
 * navigate and dialog actions go through OnManageCategories with a ManageType. Sort submenus check
 * the entry matching the Explorer config when opened, and SortMenuItemClicked writes the chosen
 * Tag back before the caller refreshes.
 */
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using static Prinotix.Configuration.Settings;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.ToolStripStatus
{
    using Prinotix.Manager.Localization.Properties;
	public partial class StatusData : UserControl
	{
		#region Variable Menu Categories

		/// <summary>
		/// Applies the chosen category action to the checked categories or to one right-clicked
		/// row. Example: with A and B checked and the menu opened over unchecked row X, list
		/// becomes only X and needRefresh is set; opened over a checked row, list stays A and B.
		/// </summary>
		private void MenuObjectCategories_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ContextMenuStrip menu = (ContextMenuStrip)sender;

			var panels = new VirtualCheckBoxPanel[] {
				categoriesSectionPanel.CurrentList,
				categoriesSectionPanel.GeneralList
				};

			#region Has Hot Item

			// hot and hasNoHotItem describe the row under the pointer; they stay null and true
			// when the menu came from the title label or any non-panel control.
			VirtualCheckItem hot = null;
			bool hasNoHotItem = true;
			// Default target is every category of every checked box in the categories section.
			var checkeds1 = categoriesSectionPanel.GetCheckboxes(CheckState.Checked);
			var list = AssetFilters.Category
				.FromCategoriesData(checkeds1.SelectMany(checkbox => GetCategories(checkbox)))
				.ToList();
			var needRefresh = false;
			var uncheckAll = false;

			// The title label has no rows, so only a VirtualCheckBoxPanel source can supply a hot
			// item.
			if (menu.SourceControl != categoriesSectionPanel.TitleLabel)
			{
				if (menu.SourceControl is VirtualCheckBoxPanel view)
				{
					hot = view.HotItem;
					var hotCategories = GetCategories(view.HotItem);

					// An unchecked hot row replaces the checked set, so the action covers that row
					// alone; needRefresh later makes the checkboxes match it.
					if (!hot.Checked)
					{
						list = AssetFilters.Category.FromCategoriesData(hotCategories).ToList();
						needRefresh = true;
					}

					// Any invocation from a row forces the filter toggle on instead of flipping
					// it.
					uncheckAll = true;
					hasNoHotItem = false;
				}
			}

			#endregion Has Hot Item

			menu.Close();

			// Both parents stay suspended for the whole action; the finally block resumes them,
			// the early returns included.
			_currentListView.Parent.SuspendDrawing();
			Parent.SuspendDrawing();
			try
			{
				#region Category Assign

				if (e.ClickedItem == assignCatsMenuItem)
				{
					// Needs a selection, and without a hot item the selected items must also pass
					// SelectedItemsIsInit.
					if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordCategories) || (hasNoHotItem && !SelectedItemsIsInit()))
					{
						return;
					}

					OnManageCategories(menu, list.ToArray(), ManageType.Assign);
				}

				#endregion Category Assign

				#region Category Remove

				else if (e.ClickedItem == removeCatsMenuItem)
				{
					if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordCategories) || (hasNoHotItem && !SelectedItemsIsInit()))
					{
						return;
					}

					OnManageCategories(menu, list.ToArray(), ManageType.Remove);
				}

				#endregion Category Remove

				#region Category Filter

				else if (e.ClickedItem == filterCatsMenuItem)
				{
					// ItemsChanged is detached while the filter is rebuilt and reattached at the
					// end of this branch, so the refresh does not run that handler.
					_currentListView.ItemsChanged -= _currentListView_ItemsChanged;
					// Example: from a row uncheckAll is true, so Checked ends true even if already
					// on; from the title label it simply toggles.
					filterCatsMenuItem.Checked = uncheckAll || !filterCatsMenuItem.Checked;

					//Show Filtered Items
					if (filterCatsMenuItem.Checked)
					{
						// _checkboxUpdating stays true through the bulk checkbox changes and until
						// the filter is applied.
						_checkboxUpdating = true;
						// Clearing both panels and checking only the hot row makes the panels show
						// the single-category filter.
						if (needRefresh)
						{
							foreach (var panel in panels)
							{
								//Uncheck All Category
								panel.UncheckAll();
							}
							// Check Hot Category
							hot.Checked = true;
						}

						// The list is rebuilt after the checkbox changes through
						// GetAllCheckBoxCategories rather than reusing the list from the menu
						// opening.
						var checkeds = GetAllCheckBoxCategories(CheckState.Checked);
						list = AssetFilters.Category
							.FromCategoriesData(checkeds.SelectMany(checkbox => GetCategories(checkbox))).ToList();
						GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.Yes, true);
						PreserveNonPanelFilters(list);
						OnManageCategories(menu, list.ToArray(), ManageType.Filter);
						_checkboxUpdating = false;
					}
					else
					{
						// Turning the filter off passes the SelectedCategories stored in the
						// config.
						GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.Yes, false);
						OnManageCategories(menu, GetConfig().AssetFilters.SelectedCategories.ToArray(), ManageType.Filter);
					}

					// _suppressFilterChanged is set only around UpdateData and reset in finally,
					// even if UpdateData throws.
					_suppressFilterChanged = true;
					try { InvokeIfNeeded(() => UpdateData()); } finally { _suppressFilterChanged = false; }
					_currentListView.ItemsChanged += _currentListView_ItemsChanged;
					ShowHideCategoriesPanels();
					ShowHideMaterialsPanels();
				}

				#endregion Category Filter

				#region Category Select

				else if (e.ClickedItem == selectMatchingCatsMenuItem)
				{
					if (hasNoHotItem && !SelectedItemsIsInit())
					{
						return;
					}

					SelectItemsByCategory(list);
				}

				#endregion Category Select

				#region Category Navigate

				else if (e.ClickedItem == navigateToCatsMenuItem)
				{
					if (hasNoHotItem && !SelectedItemsIsInit())
					{
						return;
					}

					OnManageCategories(menu, list.ToArray(), ManageType.Navigate);
				}

				#endregion Category Navigate

				#region Category User

				else if (e.ClickedItem == userCategoriesCatsMenuItem)
				{
					var show = !userCategoriesCatsMenuItem.Checked;

					// At least one of user and AI categories stays shown; unchecking the last one
					// re-checks its item and returns.
					if (!show && !aICategoriesCatsMenuItem.Checked)
					{
						userCategoriesCatsMenuItem.Checked = true;
						return;
					}

					// Every current list item is passed to UpdateData so the new visibility
					// applies to all of them.
					GetConfig().Explorer.ShowUserCategories = show;
					var itemsShell = _currentListView.GetAllItems();
					UpdateData(itemsShell.ToArray());
				}

				#endregion Category User

				#region Category AI

				else if (e.ClickedItem == aICategoriesCatsMenuItem)
				{
					var show = !aICategoriesCatsMenuItem.Checked;

					if (!show && !userCategoriesCatsMenuItem.Checked)
					{
						aICategoriesCatsMenuItem.Checked = true;
						return;
					}

					GetConfig().Explorer.ShowAiCategories = show;
					var itemsShell = _currentListView.GetAllItems();
					UpdateData(itemsShell.ToArray());
				}

				#endregion Category AI

				#region Category Manage

				else if (e.ClickedItem == manageCategoriesCatsMenuItem)
				{
					// The dialog needs only a selection, not initialized items.
					if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordCategories))
					{
						return;
					}

					var selecteds = _currentListView.SelectedShellItems.ToArray();
					var allCategories = new List<CategoriesData>();

					foreach (var item in selecteds)
					{
						// Uninitialized items add nothing, and a null Categories array is skipped.
						if (item.ItemData.IsInit)
						{
							CategoriesData[] cats = item.ItemData.Categories;
							var filteredCats = cats?.Where(cat => AssetFilters.IsStandartCategory(cat, false))
								.Distinct();

							if (filteredCats != null)
							{
								allCategories.AddRange(filteredCats);
							}
						}
					}

					// Removes duplicates across items by Type and GetName(), keeping the first;
					// two items both holding the same-type category "Wood" give one entry.
					allCategories = allCategories
						.GroupBy(x => new { x.Type, Name = x.GetName() })
						.Select(g => g.First())
						.ToList();

					ReleaseMenuDrawingFreeze();
					OnManageCategories(menu, AssetFilters.Category.FromCategoriesData(allCategories), ManageType.Dialog);
				}
				#endregion

				#region Category Uncheck All
				else if (e.ClickedItem == uncheckAllCatsMenuItem)
				{
					// The flag wraps the bulk uncheck, then CategoryCheckbox_CheckedChanged runs
					// once with null args to apply the result.
					_checkboxUpdating = true;
					foreach (var panel in panels)
						panel.UncheckAll();
					_checkboxUpdating = false;
					CategoryCheckbox_CheckedChanged(sender, null);
				}
			#endregion
		}
			finally
			{
				// Each parent is resumed, then invalidated after FILTER_TEXT_DEBOUNCE_MS.
				Parent.ResumeDrawing();
				Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
				_currentListView.Parent.ResumeDrawing();
				_currentListView.Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
			}
		}

		private void MenuMaterialCategories_Opening(object sender, CancelEventArgs e)
		{
			var menu = (ContextMenuStrip)sender;
			// Opened over the general list, remove, select, the separator and sort are hidden.
			var isCheckBoxGeneral = menu.SourceControl == materialsSectionPanel.GeneralList;

			removeMatsMenuItem.Visible
			= selectMatsMenuItem.Visible
			= toolStripSeparatorMats.Visible
			= sortMatsMenuItem.Visible
			= !isCheckBoxGeneral;

			// The filter check reflects EnableFilterCategories, the same config value the
			// categories menu sets.
			filterMatsMenuItem.Checked = GetConfig().AssetFilters.EnableFilterCategories == FilterHas.Yes;
			uncheckAllMatsMenuItem.Visible = true;
			// Uncheck All is enabled only when a material box is checked.
			uncheckAllMatsMenuItem.Enabled = materialsSectionPanel.GetCheckboxes(CheckState.Checked).Any();
			findInLibraryMatsMenuItem.Visible = false;
			UpdateTooltips(menu);
		}

		private void SortMatsMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			var menu = (ToolStripMenuItem)sender;
			// Data is refreshed only when SortMenuItemClicked reports a new choice.
			if (SortMenuItemClicked(menu, e.ClickedItem as ToolStripMenuItem))
			{
				UpdateData();
			}
		}

		/// <summary>
		/// Material counterpart of the category handler, with the same hot-item rules and a list
		/// built from the materials section.
		/// </summary>
		private void MenuMaterialCategories_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			var panels = new VirtualCheckBoxPanel[] {
				materialsSectionPanel.CurrentList,
				materialsSectionPanel.GeneralList
				};

			#region Has Hot Item

			var menu = (ContextMenuStrip)sender;
			VirtualCheckItem hot = null;
			bool hasNoHotItem = true;

			var checkeds1 = materialsSectionPanel.GetCheckboxes(CheckState.Checked);
			var list = AssetFilters.Category
				.FromCategoriesData(checkeds1.SelectMany(checkbox => GetCategories(checkbox)))
				.ToList();
			var needRefresh = false;
			var uncheckAll = false;

			if (menu.SourceControl != materialsSectionPanel.TitleLabel)
			{
				if (menu.SourceControl is VirtualCheckBoxPanel view)
				{
					hot = view.HotItem;
					var hotCategories = GetCategories(view.HotItem);

					if (!hot.Checked)
					{
						list = AssetFilters.Category.FromCategoriesData(hotCategories).ToList();
						needRefresh = true;
					}

					uncheckAll = true;
					hasNoHotItem = false;
				}
			}

			#endregion Has Hot Item

			menu.Close();

			_currentListView.Parent.SuspendDrawing();
			Parent.SuspendDrawing();
			try
			{
				#region MatLib Assign

				if (e.ClickedItem == assignMatsMenuItem)
				{
					if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordCategories) || (hasNoHotItem && !SelectedItemsIsInit()))
					{
						return;
					}

					OnManageCategories(menu, list.ToArray(), ManageType.Assign);
				}

				#endregion MatLib Assign

				#region MatLib Remove

				else if (e.ClickedItem == removeMatsMenuItem)
				{
					if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordCategories) || (hasNoHotItem && !SelectedItemsIsInit()))
					{
						return;
					}

					OnManageCategories(menu, list.ToArray(), ManageType.Remove);
				}

				#endregion MatLib Remove

				#region MatLib Filter

				else if (e.ClickedItem == filterMatsMenuItem)
				{
					_currentListView.ItemsChanged -= _currentListView_ItemsChanged;
					// As in the category menu, a row invocation forces the toggle on.
					filterMatsMenuItem.Checked = uncheckAll || !filterMatsMenuItem.Checked;

					//Show Filtered Items
					if (filterMatsMenuItem.Checked)
					{
						_checkboxUpdating = true;
						if (needRefresh)
						{
							foreach (var panel in panels)
							{
								//Uncheck All Category
								panel.UncheckAll();
							}
							// Check Hot Category
							hot.Checked = true;
						}

						var checkeds = GetAllCheckBoxCategories(CheckState.Checked);
						list = AssetFilters.Category
							.FromCategoriesData(checkeds.SelectMany(checkbox => GetCategories(checkbox))).ToList();
						PreserveNonPanelFilters(list);
						GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.Yes, true);
						OnManageCategories(menu, list.ToArray(), ManageType.Filter);
						_checkboxUpdating = false;
					}
					else
					{
						// Turning the material filter off passes an empty category list.
						GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.Yes, false);
						OnManageCategories(menu, Array.Empty<AssetFilters.Category>(),
								  ManageType.Filter);
					}
					// Reattached after the filter branch so later list changes reach the handler
					// again.
					_currentListView.ItemsChanged += _currentListView_ItemsChanged;
					ShowHideMaterialsPanels();
					ShowHideCategoriesPanels();
				}

				#endregion MatLib Filter

				#region MatLib Select

				else if (e.ClickedItem == selectMatsMenuItem)
				{
					if (hasNoHotItem && !SelectedItemsIsInit())
					{
						return;
					}

					SelectItemsByCategory(list);
				}

				#endregion MatLib Select

				#region MatLib Find In Library

				else if (e.ClickedItem == findInLibraryMatsMenuItem)
				{
					if (hasNoHotItem && !SelectedItemsIsInit())
					{
						return;
					}
				}
				#endregion

				#region MatLib Uncheck All
				else if (e.ClickedItem == uncheckAllMatsMenuItem)
				{
					_checkboxUpdating = true;
					foreach (var panel in panels)
						panel.UncheckAll();
					_checkboxUpdating = false;
					CategoryCheckbox_CheckedChanged(sender, null);
				}
				#endregion
			}
			finally
			{
				Parent.ResumeDrawing();
				Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
				_currentListView.Parent.ResumeDrawing();
				_currentListView.Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
			}
		}

		/// <summary>
		/// Checks the drop-down entry whose Tag equals the stored sort for this submenu; for any
		/// other submenu sort stays None.
		/// </summary>
		private void SortDropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem mainMenu = (ToolStripMenuItem)sender;
			var menus = mainMenu.DropDownItems.OfType<ToolStripMenuItem>();
			var sort = SortCategoriesType.None;

			if (mainMenu == itemColorLabelsSort)
			{
				sort = GetConfig().Explorer.SortColorLabels;
			}
			else if (mainMenu == sortMatsMenuItem)
			{
				sort = GetConfig().Explorer.SortMaterials;
			}
			else if (mainMenu == sortCatsMenuItem)
			{
				sort = GetConfig().Explorer.SortCategories;
			}

			foreach (var menu in menus)
			{
				// Equals(object, object) compares the boxed Tag with the enum value.
				menu.Checked = Equals(menu.Tag, sort);
			}
		}

		private void SortColorLabelsMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			var menu = (ToolStripMenuItem)sender;
			if (SortMenuItemClicked(menu, e.ClickedItem as ToolStripMenuItem))
			{
				UpdateColorLabels();
			}
		}

		/// <summary>
		/// Returns true only when an entry that was not already checked is picked. Example:
		/// clicking the checked entry, or a non-menu item that arrives as null, returns false and
		/// the caller skips its refresh.
		/// </summary>
		private bool SortMenuItemClicked(ToolStripMenuItem menu, ToolStripMenuItem menuItem)
		{
			if (menuItem == null)
			{
				return false;
			}

			if (menuItem.Checked)
			{
				return false;
			}

			// All siblings are unchecked so exactly one entry ends checked.
			var menus = menu.DropDownItems.OfType<ToolStripMenuItem>();
			foreach (ToolStripMenuItem child in menus)
			{
				child.Checked = false;
			}

			menuItem.Checked = true;

			// Each Tag is cast to SortCategoriesType below, so every submenu entry carries one.
			Explorer3dClass config = GetConfig().Explorer;

			// The value goes to the config setting for this submenu; any other submenu stores
			// nothing but still returns true.
			if (menu == itemColorLabelsSort)
			{
				config.SortColorLabels = (SortCategoriesType)menuItem.Tag;
			}
			else if (menu == sortMatsMenuItem)
			{
				config.SortMaterials = (SortCategoriesType)menuItem.Tag;
			}
			else if (menu == sortCatsMenuItem)
			{
				config.SortCategories = (SortCategoriesType)menuItem.Tag;
			}

			return true;
		}

		#endregion Variable Menu Categories
	}
}
