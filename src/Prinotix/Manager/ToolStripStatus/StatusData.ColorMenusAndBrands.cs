/*
 * Handles the context menus of the color-label and color sections and builds the nested brand menu
 * item. Each click handler first picks its target checkboxes: the hovered item alone if it is
 * unchecked, otherwise every checked item. It then suspends drawing on the host and list-view
 * parents and dispatches one action through OnFilterUpdate or the FilterColors event. A finally
 * block re-checks the hovered color and resumes drawing with a debounced invalidate. The flags
 * _isSearchColors and _isSearchColorLabels are shared, so starting a search in one section ends
 * the search in the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using static Prinotix.Drawing.Colors;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Services;
using Timer = System.Windows.Forms.Timer;

namespace Prinotix.Manager.ToolStripStatus;
using Prinotix.Manager.Localization.Properties;

public partial class StatusData : UserControl
{
	/// <summary>
	/// Applies the color-label menu action. clearWhenEmpty becomes false when the menu opened over
	/// a hovered panel item, which skips the ColorLabelClearCheck prompt for assign, remove and
	/// select.
	/// </summary>
	private void MenuColorLabels_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
	{
		ContextMenuStrip menu = (ContextMenuStrip)sender;
		VirtualCheckItem customItem = null;
		bool clearWhenEmpty = true;
		var allCheckBoxes = colorLabelsSectionPanel.GetCheckboxes(CheckState.Indeterminate);
		List<VirtualCheckItem> activeCheckBoxes = colorLabelsSectionPanel.GetCheckboxes(CheckState.Checked).ToList();
		Color customLabel = Color.Empty;
		bool captureLabel = false;
		bool checkboxClicked = false;
		if (menu.SourceControl is VirtualCheckBoxPanel panel && panel.HotItem != null)
		{
			customItem = panel.HotItem;

			// A hovered item that is already checked leaves activeCheckBoxes as the full checked
			// set, so the action covers every checked label and no highlight is captured
			// afterwards.
			if (!customItem.Checked)
			{
				activeCheckBoxes = new List<VirtualCheckItem>() { customItem };
				customLabel = customItem.CheckboxColor;
				captureLabel = true;
			}

			// checkboxClicked makes the Filter item switch the filter on rather than toggle it.
			checkboxClicked = true;
			clearWhenEmpty = false;
		}

		menu.Close();

		// WHY: Control activates/focuses the new ListView immediately after
		// SelectItems, so we must suspend before SelectItems and resume after.
		_currentListView.Parent.SuspendDrawing();
		Parent.SuspendDrawing();

		// Distinct collapses checked items that share a color, so two red labels send one red
		// entry.
		var colors = activeCheckBoxes.Select(item => item.CheckboxColor).Distinct().ToList();

		try
		{
			if (e.ClickedItem == itemColorLabelsAssign)
			{
				// An early return still runs the finally block, so drawing is always resumed.
				if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordColorLabels) || (clearWhenEmpty && !ColorLabelClearCheck(e.ClickedItem.Text)))
					return;

				OnFilterUpdate(sender, colors, ManageType.Assign);
			}
			else if (e.ClickedItem == itemColorLabelsRemove)
			{
				if (!HasSelectionItems(e.ClickedItem.Text, Resources.StatusData_WordColorLabels) || (clearWhenEmpty && !ColorLabelClearCheck(e.ClickedItem.Text)))
					return;

				// Clearing customLabel stops the finally block from re-checking the hovered label
				// after a remove.
				customLabel = Color.Empty;
				OnFilterUpdate(sender, colors, ManageType.Remove);
			}
			else if (e.ClickedItem == itemColorLabelsFilter)
			{
				// ItemsChanged is detached while the filter is applied and reset, and reattached
				// below.
				_currentListView.ItemsChanged -= _currentListView_ItemsChanged;
				// From a hovered item the filter is always turned on. From anywhere else it flips
				// its current state.
				itemColorLabelsFilter.Checked = checkboxClicked || !itemColorLabelsFilter.Checked;
				GetConfig().AssetFilters.EnableFilterColorLabels = itemColorLabelsFilter.Checked;

				if (GetConfig().AssetFilters.EnableFilterColorLabels)
				{
					_isSearchColorLabels = false;
					OnFilterUpdate(menu, colors, ManageType.Filter);
				}
				else
				{
					_isSearchColorLabels = false;
					// A disabled filter is applied with an empty color list.
					OnFilterUpdate(menu, Array.Empty<Color>(), ManageType.Filter);
				}

				this.InvokeIfNeeded(() => { OnResetColorLabelsFilter(null); });
				UpdateColorLabelsFilterDot(activeCheckBoxes);

				_currentListView.ItemsChanged += _currentListView_ItemsChanged;
			}
			else if (e.ClickedItem == itemColorLabelsSelect)
			{
				if (clearWhenEmpty && !ColorLabelClearCheck(e.ClickedItem.Text))
					return;

				OnFilterUpdate(menu, colors, ManageType.Select);
			}
			else if (e.ClickedItem == itemColorLabelsSearch)
			{
				// WHY: SelectLabels has special handling for Empty (null = "no label"), but SearchLabels receives colors directly
				int removedCount = colors.RemoveAll(c => c.ToArgb() == 0);
				// activeCheckBoxes is trimmed the same way so the dot and the stored search list
				// also skip the zero color.
				if (removedCount > 0)
					activeCheckBoxes.RemoveAll(c => c.CheckboxColor.ToArgb() == 0);

				// Unlike the other actions, this check runs even when a panel item was hovered.
				if (!ColorLabelClearCheck(e.ClickedItem.Text))
					return;

				// Search and the label filter are not kept on together, so an enabled label filter
				// is switched off and reset while both controls are suspended.
				if (GetConfig().AssetFilters.EnableFilterColorLabels)
				{
					colorLabelsSectionPanel.Parent.SuspendDrawing();
					_currentListView.SuspendDrawing();

					GetConfig().AssetFilters.EnableFilterColorLabels = false;
					this.InvokeIfNeeded(() => { OnResetColorLabelsFilter(null); });

					colorLabelsSectionPanel.Parent.ResumeDrawing(false);
					_currentListView.ResumeDrawing(false);
				}

				// Only one section can be searching, so an active color search is ended and its
				// dot cleared.
				if (_isSearchColors)
				{
					_isSearchColors = false;
					UpdateColorsFilterDot(null);
				}

				GetConfig().AssetFilters.ClearFilters(AssetFilter.ColorLabel);
				// Stores the searched labels as text and color pairs. The zero-ARGB color is
				// excluded again.
				_activeSearchColorLabels = activeCheckBoxes
					.Where(item => item.CheckboxColor.ToArgb() != 0)
					.Select(item => (item.Text, item.CheckboxColor)).ToList();
				_isSearchColorLabels = true;
				OnFilterUpdate(menu, colors, ManageType.Search);
				UpdateColorLabelsFilterDot(activeCheckBoxes);
			}
			else if (e.ClickedItem == itemColorLabelsEdit)
			{
				// The label cache is dropped and any drawing freeze released before the dialog
				// action runs.
				InvalidateColorLabelCache();
				ReleaseMenuDrawingFreeze();
				OnFilterUpdate(sender, colors, ManageType.Dialog);
			}
			else if (e.ClickedItem == itemColorLabelsUncheck)
			{
				// _checkboxUpdating stays raised while Checked is changed from code, then is
				// lowered.
				_checkboxUpdating = true;
				customLabel = Color.Empty;
				foreach (var item in activeCheckBoxes)
				{
					item.Checked = false;
					// Each unchecked color is also written as false into the stored color-label
					// filter.
					GetConfig().AssetFilters.Update(AssetFilter.ColorLabel, item.CheckboxColor.ToArgb(), false);
				}
				
				colorLabelsSectionPanel.CurrentList.Invalidate();
				colorLabelsSectionPanel.GeneralList.Invalidate();
				_checkboxUpdating = false;

				// The filter is re-applied with an empty list only when it is enabled.
				if (GetConfig().AssetFilters.EnableFilterColorLabels)
				{
					colors.Clear();
					OnFilterUpdate(menu, colors, ManageType.Filter);
				}
			}
		}
		finally
		{
			_checkboxUpdating = true;

			// Runs only when an unchecked item was hovered and the action kept customLabel. The
			// checkboxes are fetched again and only those with the hovered color stay checked. For
			// example, hovering unchecked Red while Blue is checked leaves only Red checked.
			if (captureLabel && !customLabel.IsEmpty)
			{
				allCheckBoxes = colorLabelsSectionPanel.GetCheckboxes(CheckState.Indeterminate);
				foreach (var checkBox in allCheckBoxes)
					checkBox.Checked = checkBox.CheckboxColor == customLabel;

				colorLabelsSectionPanel.SelectionList.Invalidate();
				colorLabelsSectionPanel.CurrentList.Invalidate();
				colorLabelsSectionPanel.GeneralList.Invalidate();
			}

			_checkboxUpdating = false;

			// WHY: Resume/invalidate after menu and SelectItems are done,
			// otherwise IdleInvalidate → PositionColumns → ColumnResize → SelectItems deadlock
			Parent.ResumeDrawing(false);
			// The repaint is delayed by FILTER_TEXT_DEBOUNCE_MS instead of happening at once.
			Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);

			_currentListView.Parent.ResumeDrawing(false);
			_currentListView.Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
		}
	}

	/// <summary>
	/// Syncs the label menu's items with the stored filter state and the source control before it
	/// shows.
	/// </summary>
	private void MenuColorLabelsOnOpening(object sender, CancelEventArgs e)
	{
		itemColorLabelsFilter.Checked = GetConfig().AssetFilters.EnableFilterColorLabels;

		ContextMenuStrip menu = (ContextMenuStrip)sender;
		bool generalListClicked = menu.SourceControl == colorLabelsSectionPanel.GeneralList;
		// Select, Sort and Remove are hidden when the menu opened over the general list.
		itemColorLabelsSelect.Visible = itemColorLabelsSort.Visible = itemColorLabelsRemove.Visible = !generalListClicked;
		// Search is hidden when the tree already shows color labels.
		_ = itemColorLabelsSearch.Visible = _treeType != AssetCategory.ColorLabels;
		VirtualCheckItem[] activeCheckBoxes = colorLabelsSectionPanel.GetCheckboxes(CheckState.Checked).ToArray();
		itemColorLabelsUncheck.Enabled = activeCheckBoxes.Any();

		if (menu.SourceControl == colorLabelsSectionPanel.GeneralList || menu.SourceControl == colorLabelsSectionPanel.CurrentList)
		{
			// The current list's hovered item takes precedence over the general list's.
			VirtualCheckItem hotItem = colorLabelsSectionPanel.CurrentList.HotItem ?? colorLabelsSectionPanel.GeneralList.HotItem;
			itemColorLabelsSearch.Enabled = hotItem != null && hotItem.CheckboxColor.ToArgb() != 0;
		}
		else
		{
			// Only the first checked item decides: if its color has ARGB 0, Search is disabled
			// even when later checked items have colors.
			itemColorLabelsSearch.Enabled = activeCheckBoxes.Length != 0 && activeCheckBoxes.First().CheckboxColor.ToArgb() != 0;
		}
	}

	
	/// <summary>
	/// Applies the colors menu action with the same hover-targeting, suspend and resume pattern as
	/// the label menu. The colors are sent through the FilterColors event as FileColorInfo values.
	/// </summary>
	private void MenuColors_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
	{
		ContextMenuStrip menu = (ContextMenuStrip)sender;
		VirtualCheckItem customItem = null;
		bool clearWhenEmpty = true;
		var allCheckBoxes = colorsSectionPanel.GetCheckboxes(CheckState.Indeterminate).ToList();
		List<VirtualCheckItem> activeCheckBoxes = colorsSectionPanel.GetCheckboxes(CheckState.Checked).ToList();
		bool captureColor = false;
		bool checkboxClicked = false;
		if (menu.SourceControl is VirtualCheckBoxPanel panel && panel.HotItem != null)
		{
			customItem = panel.HotItem;

			if (!customItem.Checked)
			{
				activeCheckBoxes = new List<VirtualCheckItem>() { customItem };
				captureColor = true;
			}

			checkboxClicked = true;
			clearWhenEmpty = false;
		}

		menu.Close();

		// WHY: Control activates/focuses the new ListView immediately after SelectItems
		_currentListView.Parent.SuspendDrawing();
		Parent.SuspendDrawing();

		// _activeColors is rebuilt on each click. Items without a FileColorInfo tag are skipped,
		// and entries whose ToRgb ARGB matches an earlier one are dropped, so two tags resolving
		// to the same RGB yield one entry.
		_activeColors = new List<FileColorInfo>();
		foreach (var item in activeCheckBoxes)
		{
			if (item.Tag is not FileColorInfo colorInfo)
				continue;

			if (_activeColors.Any(c => c.ToRgb().ToArgb() == colorInfo.ToRgb().ToArgb()))
				continue;

			_activeColors.Add(colorInfo);
		}

		try
		{
			if (e.ClickedItem == itemColorsFilter)
			{
				_currentListView.ItemsChanged -= _currentListView_ItemsChanged;

				// A click that arrives while the reset below is running leaves the check state as
				// it is.
				if (!_suppressFilterChanged)
				{
					itemColorsFilter.Checked = checkboxClicked || !itemColorsFilter.Checked;
				}

				GetConfig().AssetFilters.EnableFilterColors = itemColorsFilter.Checked;
				FilterColors?.Invoke(menu, _activeColors, ManageType.Filter);

				// WHY: Sets _suppressFilterChanged so the synchronous ItemsChanged event
				// fired during ApplyFilter SelectItems doesn't overwrite the user's checkbox state
				_suppressFilterChanged = true;
				try
				{
					this.InvokeIfNeeded(() => { OnResetColorsFilter(null); });
				}
				finally
				{
					_suppressFilterChanged = false;
				}

				_currentListView.ItemsChanged += _currentListView_ItemsChanged;

				UpdateColorsFilterDot(activeCheckBoxes);
			}
			else if (e.ClickedItem == itemColorsSelect)
			{
				if (clearWhenEmpty && !ColorsClearCheck(e.ClickedItem.Text))
					return;

				FilterColors?.Invoke(menu, _activeColors, ManageType.Select);
			}
			else if (e.ClickedItem == itemColorsSearch)
			{
				if (clearWhenEmpty && !ColorsClearCheck(e.ClickedItem.Text))
					return;

				// Search disables the colors filter, clears its stored colors and ends any label
				// search.
				GetConfig().AssetFilters.EnableFilterColors = false;
				GetConfig().AssetFilters.UpdateColorsFilter(Array.Empty<FileColorInfo>());

				if (_isSearchColorLabels)
				{
					_isSearchColorLabels = false;
					UpdateColorLabelsFilterDot(null);
				}

				_isSearchColors = true;
				FilterColors?.Invoke(menu, _activeColors, ManageType.Search);

				UpdateColorsFilterDot(activeCheckBoxes);
			}
			else if (e.ClickedItem == itemColorsUncheck)
			{
				// Uncheck clears every checkbox, not only the checked ones, and returns when there
				// are none.
				if (allCheckBoxes.Count < 1)
					return;

				_checkboxUpdating = true;

				foreach (var item in allCheckBoxes)
					item.Checked = false;

				colorsSectionPanel.SelectionList.Invalidate();
				colorsSectionPanel.CurrentList.Invalidate();
				colorsSectionPanel.GeneralList.Invalidate();
				_checkboxUpdating = false;

				_activeColors.Clear();
				FilterColors?.Invoke(menu, Array.Empty<FileColorInfo>(), ManageType.Filter);

				UpdateColorsFilterDot(null);
			}
			else if (e.ClickedItem == itemColorsFindBySimilar)
			{
				// WHY: FindSimilarByColor uses CurrentFileColor, not _activeColors; uses menu SourceControl to ensure correct panel dispatch
				if (colorsSectionPanel.CurrentList.Items.Count == 0)
					return;

				FilterColors?.Invoke(menu, Array.Empty<FileColorInfo>(), ManageType.FindSimilarByColor);
			}
		}
		finally
		{
			_checkboxUpdating = true;

			// WHY: panel is stale after menu.Close() — highlight must target current panel
			if (captureColor)
			{
				allCheckBoxes = colorsSectionPanel.GetCheckboxes(CheckState.Indeterminate).ToList();
				foreach (var checkBox in allCheckBoxes)
					checkBox.Checked = checkBox.CheckboxColor == customItem.CheckboxColor;

				colorsSectionPanel.SelectionList.Invalidate();
				colorsSectionPanel.CurrentList.Invalidate();
				colorsSectionPanel.GeneralList.Invalidate();
			}

			_checkboxUpdating = false;

			// WHY: Resume/invalidate after menu and SelectItems — deadlock otherwise
			Parent.ResumeDrawing(false);
			Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);

			_currentListView.Parent.ResumeDrawing(false);
			_currentListView.Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
		}
	}

	/// <summary>
	/// Returns the Brands menu item with one child per brand category. The item is cached under the
	/// exact ordered array of category IDs, so a cache hit only refreshes each child's Checked
	/// state from shouldSetFull. The parent counts as checked when any child is checked.
	/// </summary>
	private VirtualCheckItem BuildBrandVirtualItem(DataBase.CategoriesData[] brandCats, HashSet<AssetFilters.Category> shouldSetFull, VirtualCheckBoxPanel panel)
	{
		// The key is order-sensitive: the same IDs in a different order miss the cache and
		// rebuild.
		var cacheKey = brandCats.Select(c => c.ID).ToArray();

		if (_cachedBrandItem?.MenuStrip is { IsDisposed: false } && _cachedBrandItemIds != null
			&& _cachedBrandItemIds.Length == cacheKey.Length
			&& _cachedBrandItemIds.SequenceEqual(cacheKey)
			&& _brandItemMap != null)
		{
			// WHY: cached item may be stale if user toggled "Clear When Empty" — update per-item Checked state
			foreach (var cat in brandCats)
			{
				// IDs that are not in the map are skipped.
				if (!_brandItemMap.TryGetValue(cat.ID, out var pair))
					continue;

				bool shouldCheck = shouldSetFull.Contains((AssetFilters.Category)cat);
				pair.VItem.Checked = shouldCheck;
				pair.TsItem.Checked = shouldCheck;
			}

			// Recalculate parent Checked from child items
			_cachedBrandItem.Checked = _cachedBrandItem.MenuItems?.Any(mi => mi.Checked) ?? false;

			return _cachedBrandItem;
		}

		// Cache miss — dispose old menu strip and rebuild
		_cachedBrandItem?.MenuStrip?.Dispose();
		_cachedBrandItem = null;
		_cachedBrandItemIds = null;
		_brandItemMap = new Dictionary<long, (VirtualCheckItem, ToolStripMenuItem)>();

		var brandMenuItems = new List<VirtualCheckItem>();
		var brandMenuStrip = new DelayedContextMenuStrip();
		brandMenuStrip.CloseDelay = 500;
		brandMenuStrip.ShowImageMargin = false;

		var brandVirtualItem = new VirtualCheckItem(Resources.StatusData_Brands)
		{
			ViewType = CheckItemViewType.Menu
		};

		// With more than 20 brands the menu is grouped into submenus. The key is the first
		// character after runs of non-letters become one space, so "Acme" goes under "A" and "3M"
		// under " ". Grouping is case-sensitive.
		if (brandCats.Length > 20)
		{
			var groups = brandCats
				.OrderBy(cat => cat.GetDisplayName())
				.GroupBy(cat => System.Text.RegularExpressions.Regex.Replace(cat.GetDisplayName(), "[^\\p{L}]+", " ").Substring(0, 1))
				.OrderBy(g => g.Key);

			foreach (var group in groups)
			{
				var parentItem = new ToolStripMenuItem(group.Key);
				brandMenuStrip.Items.Add(parentItem);
				foreach (var cat in group)
				{
					// WHY: capture VirtualCheckItem reference directly to avoid stale closure capture in lambda
					bool shouldCheck = shouldSetFull.Contains((AssetFilters.Category)cat);
					var virtualChild = new VirtualCheckItem(cat.GetDisplayName())
					{
						Tag = new[] { cat }, Checked = shouldCheck
					};
					brandMenuItems.Add(virtualChild);

					var tsItem = new ToolStripMenuItem(cat.GetDisplayName())
					{
						Checked = shouldCheck, CheckOnClick = true
					};

					var capturedChild = virtualChild;
					// The click forwards the captured child to the panel's hot-item handler,
					// passing the item's current parent as a ContextMenuStrip.
					tsItem.Click += (sender, args) =>
					{
						var menu = tsItem.GetCurrentParent() as ContextMenuStrip;
						panel.OnHotItemClick(capturedChild, menu, EventArgs.Empty);
					};

					parentItem.DropDownItems.Add(tsItem);
					_brandItemMap[cat.ID] = (virtualChild, tsItem);
				}
			}
		}
		else
		{
			foreach (var cat in brandCats.OrderBy(cat => cat.GetDisplayName()))
			{
				// WHY: capture VirtualCheckItem reference directly to avoid stale closure capture in lambda
				bool shouldCheck = shouldSetFull.Contains((AssetFilters.Category)cat);
				var virtualChild = new VirtualCheckItem(cat.GetDisplayName())
				{
					Tag = new[] { cat }, Checked = shouldCheck
				};
				brandMenuItems.Add(virtualChild);

				var tsItem = new ToolStripMenuItem(cat.GetDisplayName())
				{
					Checked = shouldCheck, CheckOnClick = true
				};

				var capturedChild = virtualChild;
				tsItem.Click += (sender, args) =>
				{
					var menu = tsItem.GetCurrentParent() as ContextMenuStrip;
					panel.OnHotItemClick(capturedChild, menu, EventArgs.Empty);
				};

				brandMenuStrip.Items.Add(tsItem);
				_brandItemMap[cat.ID] = (virtualChild, tsItem);
			}
		}

		// The theme is applied once the strip is fully populated.
		ColorTheme.SetColor(brandMenuStrip, false);

		brandVirtualItem.MenuItems = brandMenuItems;
		brandVirtualItem.MenuStrip = brandMenuStrip;
		// The parent shows as checked when at least one brand is checked.
		brandVirtualItem.Checked = brandMenuItems.Any(mi => mi.Checked);

		_cachedBrandItem = brandVirtualItem;
		_cachedBrandItemIds = cacheKey;
		return brandVirtualItem;
	}

	/// <summary>
	/// Sets the tooltip of each entry in _tooltipItems. When the menu opened over an unchecked
	/// hovered item, the second string is used as a format with the item's text. Otherwise the
	/// first string is used as is.
	/// </summary>
	private void UpdateTooltips(ContextMenuStrip menu)
	{
		bool isCurrentList = true;
		if (menu.SourceControl is VirtualCheckBoxPanel panel && panel.HotItem != null && !panel.HotItem.Checked)
		{
			foreach (var item in _tooltipItems)
			{
				string text = panel.HotItem.Text;
				string tooltip = string.Format(item.Value[1], text);
				_toolTip.SetToolTip(item.Key, tooltip);
			}

			isCurrentList = false;
		}

		if (isCurrentList)
		{
			foreach (var item in _tooltipItems)
			{
				_toolTip.SetToolTip(item.Key, item.Value[0]);
			}
		}
	}

	/// <summary>
	/// Selects every list item that has a standard category in selectedCategories. The first match
	/// is scrolled into view after drawing resumes, and an empty set selects nothing.
	/// </summary>
	private void SelectItemsByCategory(IEnumerable<AssetFilters.Category> selectedCategories)
	{
		_currentListView.Parent.SuspendDrawing();

		List<ListItemBase> listViewItems = new List<ListItemBase>();
		var items = _currentListView.GetAllItems();
		foreach (ListItemBase item in items)
		{
			if (item.ItemData.Categories.Any(cat => AssetFilters.IsStandartCategory(cat) && selectedCategories.Any(c => c == (AssetFilters.Category)cat)))
			{
				listViewItems.Add(item);
			}
		}

		_currentListView.SelectItems(listViewItems, true);
		_currentListView.Parent.ResumeDrawing(false);
		_currentListView.Parent.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);
		listViewItems.FirstOrDefault()?.EnsureVisible();
	}

	/// <summary>
	/// WHY: ResumeDrawing in menu handlers runs before SelectItems (inside OnHotItemClick).
	/// If SelectItems triggers DrawItem, UserControl.WndProc handles it despite _isDrawingSuspended,
	/// drawing into PrintWindow's HDC (same HWND) without WM_PRINTCLIENT.
	/// Free ListView HDC resources before returning to outer OnHotItemClick for SelectItems.
	/// </summary>
	private void ReleaseMenuDrawingFreeze()
	{
		// Only controls that are currently suspended are resumed and invalidated along with their
		// children.
		void Release(Control control)
		{
			if (!control.IsDrawingSuspended())
			{
				return;
			}

			control.ResumeDrawing(false);
			control.Invalidate(true);
		}

		Release(Parent);
		Release(_currentListView?.Parent);
	}
}
