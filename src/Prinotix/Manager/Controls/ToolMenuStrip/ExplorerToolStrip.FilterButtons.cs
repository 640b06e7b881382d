/*
 * Runs the explorer toolbar's filter controls: it edits the custom model extension list, toggles
 * the extension filter for models or textures, keeps each asset-filter split button's checked
 * state, image and tooltip in step with the config's AssetFilters, and rebuilds the textures
 * extension menu when it opens. Click handlers write to _properties.Config first, then refresh the
 * button through UpdateFilterButton, then call ApplyFilters. ApplyFilters debounces by cancelling
 * any pending call and waiting 500 ms before MainForm.ApplyFilters. UpdateButtonsState shows or
 * enables each filter button for the current node, category and plugin, and makes the config
 * ignore filters whose buttons end up disabled.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using static Prinotix.Manager.Forms.ColorGridControl;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Prinotix.Resources;

#endregion

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
	public partial class ExplorerToolStrip : UserControl
	{
		#region Models extensions

		/// <summary>
		/// Custom extensions are the configured Models extensions that are not among the defaults.
		/// The dialog's lines are compared with that list, so deletions and additions can be
		/// applied as two separate passes.
		/// </summary>
		private void toolStripMenuItemEdit_Click(object sender, EventArgs e)
		{
			List<string> extensions = _properties.Config.Extensions.GetExtensions(AssetCategory.Models).Keys.ToList();
			List<string> defaultExtensions = ExtensionsManager.GetDefaultModelsExtensions(false);
			List<string> customExtensions = new List<string>();

			foreach (string extension in extensions)
			{
				if (!defaultExtensions.Contains(extension, true))
					customExtensions.Add(extension);
			}

			ExtensionForm form = new ExtensionForm(customExtensions, null);
			form.ShowDialog(this);

			// The text box lines are read whatever the dialog returned. Default extensions typed
			// into it are dropped, so a default can never become a custom entry.
			extensions = form.TextBoxExtension.Lines.ToList();
			extensions.RemoveAll(ext => defaultExtensions.Contains(ext, true));

			bool changed = false;

			// Removal pass: a custom extension missing from the edited lines leaves the config
			// only if a drop-down item named after it exists. It marks a change only when that
			// item was checked, since an unchecked extension was not shaping the list.
			foreach (string custom in customExtensions)
			{
				string extension = custom.ToLowerInvariant();
				if (extensions.Contains(extension, true))
					continue;

				ToolStripItem[] found = modelsByExtensionsFilter.DropDownItems.Find(extension, false);
				if (found.Length == 0)
					continue;

				ToolStripMenuItem menuItem = found[0] as ToolStripMenuItem;
				if (menuItem == null)
					continue;

				_properties.Config.Extensions.RemoveExtension(extension, AssetCategory.Models);
				if (menuItem.Checked)
					changed = true;
				modelsByExtensionsFilter.DropDownItems.Remove(menuItem);
			}

			// Addition pass: each entered extension that was not already custom is stored as
			// enabled and gets a checked menu item. The item is inserted at Count - 2, ahead of
			// the last two drop-down entries; with 6 items it lands at index 4.
			foreach (string entered in extensions)
			{
				string extension = entered.ToLowerInvariant();
				if (customExtensions.Contains(extension, true))
					continue;

				_properties.Config.Extensions.AddExtension(extension, true, AssetCategory.Models);
				ToolStripMenuItem menuItem = new ToolStripMenuItem(extension)
				{
					Checked = true,
					CheckOnClick = false,
					ShortcutKeyDisplayString = ItemDescription.GetFileDescription(extension),
					Name = extension
				};
				changed = true;
				modelsByExtensionsFilter.DropDownItems.Insert(modelsByExtensionsFilter.DropDownItems.Count - 2, menuItem);
			}

			// Saving and refreshing happen only when the visible result can differ, that is, when
			// a checked extension was removed or a new one was added.
			if (changed)
			{
				SaveModelsExtensions();
				MainForm.RefreshFolder(false, false);
			}
		}

		/// <summary>
		/// A failed save is logged and swallowed, so the menus and in-memory config keep the edit
		/// even if it was not written.
		/// </summary>
		private void SaveModelsExtensions()
		{
			try
			{
				_properties.Config.Save();
			}
			catch (Exception ex)
			{
				Proxy.Logging.Instance.Error(ex, "[ModelsFilter] Failed to save models extensions", null);
			}
		}

		/// <summary>
		/// One button serves two tree types. For Models it toggles the Models bit and switches the
		/// list between the tree's own category and AllTypes. For Textures it toggles the Textures
		/// bit and TexturesFilerEnabled. Other tree types only get the refresh.
		/// </summary>
		private void modelsByExtensionsFilter_Click(object sender, EventArgs e)
		{
			if (MainForm.ExplorerFilesList == null)
				throw new NullReferenceException("ExplorerFilesList");

			switch (CurrentTreeView.Type)
			{
				case AssetCategory.Models:
					if (modelsByExtensionsFilter.Checked)
					{
						MainForm.ExplorerFilesList.AssetCategory = MainForm.ExplorerFilesList.TreeView.Type;
						MainForm.CurrentCategoryInfo.AssetFilter |= AssetCategory.Models;
					}
					else
					{
						// Clearing with &= ~ removes just the Models bit, so other flags in
						// AssetFilter stay as they were.
						MainForm.CurrentCategoryInfo.AssetFilter &= ~AssetCategory.Models;
						MainForm.ExplorerFilesList.AssetCategory = AssetCategory.AllTypes;
					}
					break;
				case AssetCategory.Textures:
					if (modelsByExtensionsFilter.Checked)
					{
						MainForm.CurrentCategoryInfo.AssetFilter |= AssetCategory.Textures;
						ExtensionsManager.TexturesFilerEnabled = true;
					}
					else
					{
						MainForm.CurrentCategoryInfo.AssetFilter &= ~AssetCategory.Textures;
						ExtensionsManager.TexturesFilerEnabled = false;
					}
					break;
			}

			MainForm.RefreshFolder(false, false);
		}

		#endregion

		#region Filter buttons

		/// <summary>
		/// Renderer, Version and ColorLabel buttons mirror their own enable flags. Every other
		/// filter shows as checked only when neither its Disable flag nor its Any flag is set,
		/// meaning a specific choice is active.
		/// </summary>
		private void UpdateFilterButton(ToolStripSplitButtonEx button, FilterSettings.FilterHas filterActive = FilterSettings.FilterHas.Any)
		{
			FilterSettings.AssetFilter filter = (FilterSettings.AssetFilter)button.Tag;

			switch (filter)
			{
				case FilterSettings.AssetFilter.Renderer:
					button.Checked = _properties.Config.AssetFilters.EnableFilterRenderer;
					break;
				case FilterSettings.AssetFilter.Version:
					button.Checked = _properties.Config.AssetFilters.EnableFilterVersion;
					break;
				case FilterSettings.AssetFilter.ColorLabel:
					button.Checked = _properties.Config.AssetFilters.EnableFilterColorLabels;
					break;
				default:
					button.Checked = !(_properties.Config.AssetFilters.HasFlag(filter, FilterSettings.FilterHas.Disable)
					                   || _properties.Config.AssetFilters.HasFlag(filter, FilterSettings.FilterHas.Any));
					break;
			}

			UpdateButtonTooltipAndImage(button, filterActive);
		}

		/// <summary>
		/// Only Preview and Description swap images, using the "no" variant when filterActive is
		/// No. Other buttons keep whatever image they already had.
		/// </summary>
		private void UpdateButtonTooltipAndImage(ToolStripSplitButtonEx button, FilterSettings.FilterHas filterActive = FilterSettings.FilterHas.Any)
		{
			FilterSettings.AssetFilter filter = (FilterSettings.AssetFilter)button.Tag;
			Image image = null;

			switch (filter)
			{
				case FilterSettings.AssetFilter.Preview:
					image = filterActive == FilterSettings.FilterHas.No
						? ImageResources.filter_no_preview
						: ImageResources.filter_preview;
					break;
				case FilterSettings.AssetFilter.Description:
					image = filterActive == FilterSettings.FilterHas.No
						? ImageResources.filter_no_description
						: ImageResources.filter_description;
					break;
			}

			if (image != null)
				button.Image = image;

			string tooltip = "Filter by " + filter.GetDescription();
			bool onlyEnabled = filter == FilterSettings.AssetFilter.Version || filter == FilterSettings.AssetFilter.Renderer;
			// Version and Renderer ask for enabled entries only. The other filters get every
			// active entry GetActiveFilters returns for them.
			string[] activeFilters = _properties.Config.AssetFilters.GetActiveFilters(filter, onlyEnabled);

			switch (filter)
			{
				// Returning here skips SetToolTip, so IsolateSelection and Text keep their current
				// tooltip.
				case FilterSettings.AssetFilter.IsolateSelection:
				case FilterSettings.AssetFilter.Text:
					return;
				case FilterSettings.AssetFilter.Preview:
				case FilterSettings.AssetFilter.Description:
					string state;
					switch (filterActive)
					{
						case FilterSettings.FilterHas.No:
							state = "No";
							tooltip = tooltip + ":" + Environment.NewLine + "[" + state + " " + filter.GetDescription() + "]";
							break;
						case FilterSettings.FilterHas.Yes:
							state = "With";
							tooltip = tooltip + ":" + Environment.NewLine + "[" + state + " " + filter.GetDescription() + "]";
							break;
						case FilterSettings.FilterHas.Advanced:
							// For Advanced, the label comes from the drop-down item tagged with
							// that flag. If no such item exists, the tooltip stays plain "Filter
							// by …".
							ToolStripItem item = GetItemByFlag(button, filterActive);
							if (item != null)
								tooltip = tooltip + ":" + Environment.NewLine + "[" + item.Text + "]";
							break;
						default:
							state = "No active filters";
							tooltip = tooltip + ":" + Environment.NewLine + "[" + state + "]";
							break;
					}
					break;
				case FilterSettings.AssetFilter.Version:
				case FilterSettings.AssetFilter.Renderer:
					if (activeFilters.Length != 0)
					{
						// At most five entries are listed. With seven active versions, the first
						// five are joined with commas and ",..." is added before the closing
						// bracket.
						string[] shown = activeFilters.Take(5).ToArray();
						tooltip = tooltip + ".\nShow:" + Environment.NewLine + "[" + string.Join(",", shown) + (activeFilters.Length > 5 ? ",..." : "") + "]";
					}
					break;
				case FilterSettings.AssetFilter.ColorLabel:
					if (activeFilters.Length != 0)
					{
						string[] shown = activeFilters.Take(5).ToArray();
						// Color filters are stored as ARGB integers in string form and mapped back
						// to label names here. A value with no matching label becomes null, which
						// string.Join renders as an empty slot.
						List<ColorData> colorLabels = GetColorLabels(false);
						for (int i = 0; i < shown.Length; i++)
						{
							string color = activeFilters[i];
							shown[i] = colorLabels.FirstOrDefault(col => col.Color.ToArgb().ToString() == color)?.Name;
						}
						tooltip = tooltip + ":" + Environment.NewLine + "[" + string.Join(",", shown) + (activeFilters.Length > 5 ? ",..." : "") + "]";
					}
					break;
			}

			toolTip1.SetToolTip(button, tooltip);
		}

		/// <summary>
		/// Each call swaps in a new token source and cancels and disposes the previous one, so only
		/// the last call in a burst reaches MainForm.ApplyFilters. With three clicks 200 ms apart,
		/// the first two delays are cancelled and filtering runs once, 500 ms after the third. A
		/// cancelled delay ends quietly through the OperationCanceledException catch.
		/// </summary>
		public async void ApplyFilters()
		{
			CancellationTokenSource previous = _applyFiltersCts;
			_applyFiltersCts = new CancellationTokenSource();
			CancellationToken token = _applyFiltersCts.Token;

			if (previous != null)
			{
				try
				{
					previous.Cancel();
				}
				catch
				{
				}
				previous.Dispose();
			}

			// Isolation is cleared at once on every call, before the delay, so a re-filter never
			// keeps an isolated view.
			ResetIsolation();

			try
			{
				await Task.Delay(500, token);
				MainForm.ApplyFilters();
			}
			catch (OperationCanceledException)
			{
			}
		}

		internal void ResetIsolation()
		{
			// The found item is cast directly, so an IsolateSelection item that is not a
			// ToolStripButton would throw here; a missing item just skips the uncheck.
			ToolStripButton isolateButton = (ToolStripButton)GetItemByFlag(FilterSettings.AssetFilter.IsolateSelection);
			if (isolateButton != null)
				isolateButton.Checked = false;

			_properties.Config.AssetFilters.IsolateSelection = false;
		}

		/// <summary>
		/// Tags are boxed enums, and Equals matches only when both type and value agree. A tag of
		/// another enum type with the same number is therefore never returned.
		/// </summary>
		private ToolStripItem GetItemByFlag(FilterSettings.AssetFilter filter)
		{
			foreach (ToolStripItem item in FilterModelsMenuStrip.Items)
			{
				if (filter.Equals(item.Tag))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Searches a split button's drop-down for the item tagged with the given FilterHas value;
		/// returns null when none matches.
		/// </summary>
		private ToolStripItem GetItemByFlag(ToolStripSplitButtonEx button, FilterSettings.FilterHas filter)
		{
			foreach (ToolStripItem item in button.DropDownItems)
			{
				if (filter.Equals(item.Tag))
					return item;
			}
			return null;
		}

		private void FilterAdditional_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ToolStripDropDown dropDown = (ToolStripDropDown)e.ClickedItem.GetCurrentParent();
			MultiColumnDropDown multiColumnDropDown = dropDown as MultiColumnDropDown;
			ToolStripSplitButtonEx button = (ToolStripSplitButtonEx)dropDown.OwnerItem;
			FilterSettings.AssetFilter filter = (FilterSettings.AssetFilter)button.Tag;

			// In a multi-column drop-down only first-column clicks count; clicks in other columns
			// are ignored.
			if (multiColumnDropDown != null && multiColumnDropDown.GetItemColumnIndex(e.ClickedItem) != 0)
				return;

			if (e.ClickedItem.Text == CHECK_ALL
			    && filter.HasAnyEnum(new Enum[] { FilterSettings.AssetFilter.Version, FilterSettings.AssetFilter.Renderer, FilterSettings.AssetFilter.ColorLabel }))
			{
				// First pass: if any tagged item other than the check-all entry is unchecked,
				// checkAll becomes true. Default colors are left out of this test for ColorLabel.
				// So the click checks everything when something is off, and unchecks everything
				// when all are on.
				bool checkAll = false;
				IEnumerable<ToolStripItem> items = button.DropDownItems.Cast<ToolStripItem>();
				if (multiColumnDropDown != null)
					items = multiColumnDropDown.GetItemsByColumn(0);

				foreach (ToolStripItem item in items)
				{
					ToolStripMenuItem menuItem = item as ToolStripMenuItem;
					if (menuItem != null && menuItem.Tag != null && item != e.ClickedItem && !menuItem.Checked)
					{
						if (filter != FilterSettings.AssetFilter.ColorLabel || !IsDefaultColor(menuItem.Tag))
						{
							checkAll = true;
							break;
						}
					}
				}

				foreach (ToolStripItem item in items)
				{
					ToolStripMenuItem menuItem = item as ToolStripMenuItem;
					if (menuItem != null && menuItem.Tag != null && item != e.ClickedItem)
					{
						// When checking all colors, default colors are left unchanged; when
						// unchecking all, they are unchecked too. Each change is written to the
						// config item by item.
						if (filter != FilterSettings.AssetFilter.ColorLabel || !(IsDefaultColor(menuItem.Tag) & checkAll))
						{
							menuItem.Checked = checkAll;
							_properties.Config.AssetFilters.Update<object>(filter, menuItem.Tag, menuItem.Checked);
						}
					}
				}

				// For ColorLabel, the CheckedChanged handler is detached while UpdateFilterButton
				// sets Checked, so its Disable write does not run. It is then reattached, with a
				// -= before the += so it is never subscribed twice.
				if (filter == FilterSettings.AssetFilter.ColorLabel)
					button.CheckedChanged -= ButtonFilter_CheckedChanged;

				UpdateFilterButton(button, FilterSettings.FilterHas.Any);

				if (filter == FilterSettings.AssetFilter.ColorLabel)
				{
					button.CheckedChanged -= ButtonFilter_CheckedChanged;
					button.CheckedChanged += ButtonFilter_CheckedChanged;
				}

				ApplyFilters();
				return;
			}

			ToolStripMenuItem clicked = e.ClickedItem as ToolStripMenuItem;
			if (clicked == null)
				return;

			// Clicking an already checked radio entry does nothing, so the group always keeps one
			// choice.
			if (clicked is RadioToolStripMenuItem && clicked.Checked)
				return;

			clicked.Checked = !clicked.Checked;

			switch (filter)
			{
				case FilterSettings.AssetFilter.Version:
				case FilterSettings.AssetFilter.Renderer:
					_properties.Config.AssetFilters.Update<object>(filter, clicked.Tag, clicked.Checked);
					UpdateFilterButton(button, FilterSettings.FilterHas.Any);
					// If clearing an entry leaves the button unchecked, the filter's enable flag
					// and the button are forced on. Deselecting a value therefore switches the
					// filter on rather than leaving it off.
					if (!clicked.Checked && !button.Checked)
					{
						if (filter == FilterSettings.AssetFilter.Version)
							button.Checked = _properties.Config.AssetFilters.EnableFilterVersion = true;
						else if (filter == FilterSettings.AssetFilter.Renderer)
							button.Checked = _properties.Config.AssetFilters.EnableFilterRenderer = true;
					}
					break;
				case FilterSettings.AssetFilter.ColorLabel:
					// An untagged color entry cannot stay checked and changes no setting.
					if (clicked.Tag == null)
					{
						clicked.Checked = false;
					}
					else
					{
						_properties.Config.AssetFilters.Update<object>(filter, clicked.Tag, clicked.Checked);
						// Any change to a tagged color turns the color label filter on, whether
						// the entry was checked or cleared.
						button.Checked = _properties.Config.AssetFilters.EnableFilterColorLabels = true;
						UpdateFilterButton(button, FilterSettings.FilterHas.Any);
					}
					break;
				case FilterSettings.AssetFilter.Preview:
				case FilterSettings.AssetFilter.Description:
				{
					// Preview and Description entries carry a FilterHas tag. That value is stored
					// and also drives the button's image and tooltip, and the drop-down then
					// closes.
					FilterSettings.FilterHas filterHas = (FilterSettings.FilterHas)clicked.Tag;
					_properties.Config.AssetFilters.Update(filter, filterHas);
					UpdateFilterButton(button, filterHas);
					button.DropDown?.Close();
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}

			ApplyFilters();
		}

		/// <summary>
		/// Adds "and below" and/or "and above" sub-items to a version entry. Each lambda captures
		/// the button and version, so a click applies that range to the whole list.
		/// </summary>
		private void AddVersionRangeSubItems(ToolStripMenuItem item, int version, ToolStripSplitButtonEx button, bool addBelow, bool addAbove)
		{
			if (addBelow)
			{
				ToolStripMenuItem belowItem = new ToolStripMenuItem(string.Format("3ds Max {0} and below", version));
				belowItem.Click += (s, e) => ApplyVersionRange(button, version, true);
				item.DropDownItems.Add(belowItem);
			}

			if (addAbove)
			{
				ToolStripMenuItem aboveItem = new ToolStripMenuItem(string.Format("3ds Max {0} and above", version));
				aboveItem.Click += (s, e) => ApplyVersionRange(button, version, false);
				item.DropDownItems.Add(aboveItem);
			}
		}

		/// <summary>
		/// Only items tagged with an int version are touched. With versions 2020, 2022 and 2024,
		/// pivot 2022 and below set, 2020 and 2022 end checked and 2024 unchecked.
		/// </summary>
		private void ApplyVersionRange(ToolStripSplitButtonEx button, int pivotVersion, bool below)
		{
			foreach (ToolStripItem item in button.DropDownItems)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				if (menuItem != null && menuItem.Tag is int itemVersion)
				{
					menuItem.Checked = below ? itemVersion <= pivotVersion : itemVersion >= pivotVersion;
					_properties.Config.AssetFilters.Update<object>(FilterSettings.AssetFilter.Version, menuItem.Tag, menuItem.Checked);
				}
			}

			button.Checked = _properties.Config.AssetFilters.EnableFilterVersion = true;
			UpdateFilterButton(button, FilterSettings.FilterHas.Any);

			// The drop-down is captured before ApplyFilters and closed afterwards. ApplyFilters
			// returns at its first await, so the close follows straight away.
			ToolStripDropDown dropDown = button.DropDown;
			ApplyFilters();
			dropDown?.Close();
		}

		/// <summary>
		/// The handler detaches itself while it writes the disabled state, where an unchecked
		/// button means disabled. It then picks the first flag set in the order Any, No, Yes,
		/// Advanced to choose the image and tooltip.
		/// </summary>
		private void ButtonFilter_CheckedChanged(object sender, EventArgs e)
		{
			ToolStripSplitButtonEx button = (ToolStripSplitButtonEx)sender;
			FilterSettings.AssetFilter filter = (FilterSettings.AssetFilter)button.Tag;
			FilterSettings.FilterHas filterActive = FilterSettings.FilterHas.Any;

			button.CheckedChanged -= ButtonFilter_CheckedChanged;
			_properties.Config.AssetFilters.Disable(filter, !button.Checked);

			if (_properties.Config.AssetFilters.HasFlag(filter, FilterSettings.FilterHas.Any))
				filterActive = FilterSettings.FilterHas.Any;
			else if (_properties.Config.AssetFilters.HasFlag(filter, FilterSettings.FilterHas.No))
				filterActive = FilterSettings.FilterHas.No;
			else if (_properties.Config.AssetFilters.HasFlag(filter, FilterSettings.FilterHas.Yes))
				filterActive = FilterSettings.FilterHas.Yes;
			else if (_properties.Config.AssetFilters.HasFlag(filter, FilterSettings.FilterHas.Advanced))
				filterActive = FilterSettings.FilterHas.Advanced;

			UpdateButtonTooltipAndImage(button, filterActive);
			button.CheckedChanged += ButtonFilter_CheckedChanged;

			// Re-filtering runs only while the main form is visible, so state changes made while
			// it is hidden do not trigger a filter pass.
			if (MainForm.Visible)
				ApplyFilters();
		}

		/// <summary>
		/// Checking with nothing selected shows a message and reverts the button. Otherwise every
		/// unselected item is removed from the list and the remaining ones are selected. The
		/// handler is detached throughout, so its own writes to Checked do not re-enter it.
		/// </summary>
		private void ButtonIsolate_CheckedChanged(object sender, EventArgs e)
		{
			ToolStripButton button = (ToolStripButton)sender;
			button.CheckedChanged -= ButtonIsolate_CheckedChanged;

			if (button.Checked)
			{
				if (MainForm.ExplorerFilesList.SelectedIndices.Count == 0)
				{
					FilterSettings.AssetFilter filter = (FilterSettings.AssetFilter)button.Tag;
					MessageBox.Show(this, Localization.Properties.Resources.ExplorerToolStrip_SelectFewAssetsToIsolate, filter.GetLocalizedDescription());
					button.Checked = false;
				}
				else
				{
					List<ListViewItem> itemsToRemove = new List<ListViewItem>();
					// A HashSet gives constant-time membership tests while walking the whole list.
					HashSet<ListViewItem> selectedItems = new HashSet<ListViewItem>(MainForm.ExplorerFilesList.SelectedShellItems);

					for (int i = MainForm.ExplorerFilesList.Items.Count - 1; i >= 0; i--)
					{
						ListViewItem item = MainForm.ExplorerFilesList.Items[i];
						if (!selectedItems.Contains(item))
							itemsToRemove.Add(item);
					}

					MainForm.ExplorerFilesList.BeginUpdate();
					MainForm.ExplorerFilesList.Items.Remove(itemsToRemove.ToArray(), false, false);
					MainForm.ExplorerFilesList.SelectAllItems();
					MainForm.ExplorerFilesList.EndUpdate();
				}
			}
			else
			{
				// Unchecking selects everything and runs ApplyFilters. That clears
				// IsolateSelection, and the line below then confirms it as false.
				MainForm.ExplorerFilesList.SelectAllItems();
				ApplyFilters();
			}

			_properties.Config.AssetFilters.IsolateSelection = button.Checked;
			button.CheckedChanged += ButtonIsolate_CheckedChanged;
		}

		/// <summary>
		/// Buttons are shown or enabled per filter from the tree category, the plugin, and whether
		/// the node's parent is a SceneMaterialFolder. After each button is set, a disabled button
		/// makes its filter ignored. Filters not listed in the switch keep their earlier Enabled
		/// value, which still decides whether they are ignored.
		/// </summary>
		private void UpdateButtonsState(Prinotix.Forms.ShellControls.ShellTreeNode node, AssetCategory type)
		{
			Array filters = Enum.GetValues(typeof(FilterSettings.AssetFilter));
			bool isSceneMaterial = node?.Parent is SceneMaterialFolder;

			foreach (FilterSettings.AssetFilter filter in filters)
			{
				ToolStripItem item = GetItemByFlag(filter);
				if (item == null)
				{
					// A filter with no button of its own, such as the text box's, is ignored only
					// while the strip is hidden.
					_properties.Config.AssetFilters.IgnoreFilter(filter, false);
					continue;
				}

				switch (filter)
				{
					case FilterSettings.AssetFilter.Version:
					case FilterSettings.AssetFilter.Renderer:
						item.Enabled = type == AssetCategory.Models;
						item.Visible = _plugin == Plugin.Max3ds || _plugin == Plugin.Standalone || _plugin == Plugin.Browser;
						break;
					case FilterSettings.AssetFilter.Preview:
						item.Enabled = !isSceneMaterial && type.HasAnyEnum(new Enum[] { AssetCategory.Models, AssetCategory.Materials });
						item.Visible = _plugin.HasAnyEnum(new Enum[] { Plugin.Max3ds, Plugin.Max3dsDesign, Plugin.Standalone, Plugin.Browser });
						break;
					case FilterSettings.AssetFilter.IsolateSelection:
						item.Visible = true;
						item.Enabled = true;
						break;
					case FilterSettings.AssetFilter.Categories:
						item.Visible = true;
						item.Enabled = !isSceneMaterial;
						break;
					case FilterSettings.AssetFilter.Description:
					case FilterSettings.AssetFilter.ColorLabel:
						item.Visible = true;
						item.Enabled = !isSceneMaterial;
						break;
					case FilterSettings.AssetFilter.MissingFiles:
						// Missing-file and duplicate-file buttons follow the Visible state of
						// their command after UpdateState. If no command is found, the button
						// keeps its current state.
						AbstractCommand missingCommand = CommandManager.GetCommand(_plugin, CommandNames.FilterMissingFiles);
						if (missingCommand != null)
						{
							missingCommand.UpdateState(false);
							item.Visible = missingCommand.Visible;
							item.Enabled = missingCommand.Visible;
						}
						break;
					case FilterSettings.AssetFilter.DuplicateFiles:
						AbstractCommand duplicateCommand = CommandManager.GetCommand(_plugin, CommandNames.FilterDuplicateFiles);
						if (duplicateCommand != null)
						{
							duplicateCommand.UpdateState(false);
							item.Visible = duplicateCommand.Visible;
							item.Enabled = duplicateCommand.Visible;
						}
						break;
				}

				bool ignore = !item.Enabled;
				_properties.Config.AssetFilters.IgnoreFilter(filter, ignore);
			}
		}

		#endregion

		#region Textures filter

		/// <summary>
		/// The menu is rebuilt on every opening. It combines the lowercased extensions of all
		/// current list items with those in filteredTextures, and an entry starts unchecked only
		/// when its extension is in the filtered set. For example, a filtered "c.TGA" yields
		/// ".tga", shown as "tga" and unchecked.
		/// </summary>
		private void TexturesFilter_DropDownOpening(object sender, EventArgs e)
		{
			explorerTexturesFilter.DropDownItems.Clear();

			List<string> extensions = new List<string>();
			foreach (ListItemBase item in CurrentList.GetAllItems(false).ToArray())
			{
				if (item != null)
				{
					string extension = AssetPath.GetExtension(item.DisplayText).ToLowerInvariant();
					extensions.AddUnique(extension);
				}
			}

			List<string> filtered = new List<string>();
			foreach (string texture in filteredTextures)
				filtered.AddUnique(System.IO.Path.GetExtension(texture), true);

			extensions.AddUnique(filtered);

			foreach (string ext in extensions)
			{
				string extension = ext.ToLowerInvariant();
				// Items are named by their lowercased extension, so ContainsKey skips an extension
				// the lists yield twice.
				if (explorerTexturesFilter.DropDownItems.ContainsKey(extension))
					continue;

				ToolStripMenuItem menuItem = new ToolStripMenuItem(extension.TrimStart('.'))
				{
					Checked = !filtered.Contains(extension, true),
					CheckOnClick = false,
					Name = extension
				};
				explorerTexturesFilter.DropDownItems.Add(menuItem);
			}

			// The separator and Reset entry are added only when there are extension items and the
			// files list has a current node.
			if (explorerTexturesFilter.DropDownItems.Count > 0 && MainForm.ExplorerFilesList?.CurrentNode != null)
			{
				ToolStripMenuItem resetItem = new ToolStripMenuItem("Reset")
				{
					CheckOnClick = false,
					Name = "Reset"
				};
				explorerTexturesFilter.DropDownItems.Add(new ToolStripSeparator());
				explorerTexturesFilter.DropDownItems.Add(resetItem);
			}
		}

		#endregion
	}
}
