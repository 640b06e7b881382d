using Autodesk.Max;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Prinotix.Configuration;
using VelroRen.Core;
using Prinotix.DataBase;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Localization;
using Prinotix.Manager.ShellControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Prinotix.Manager.ToolStripStatus
{
	public partial class StatusData : UserControl
	{

		public enum ManageType
		{
			Assign,
			Remove,
			Filter,
			Dialog,
			Select,
			Navigate,
			Search,
			FindSimilarByColor,
			// The duplicate check of the colours panel.
			Include = FindSimilarByColor + 1,
		}

		public enum PathType
		{
			None,
			CopyClipBoard,
			ShowInExplorer,
			ShowInManager,
		}


		private enum SortColors
		{
			Lightness,
			Color,
			Percentage,
		}




#pragma warning disable IDE1006 // Naming Styles

		[Flags]

		public enum StatusPanel
		{
			Categories = 1 << 0,
			Materials = 1 << 1,
			ColorLabels = 1 << 2,
			Colors = 1 << 3,
			All = Categories | Materials | ColorLabels | Colors,
		}



		public async void UpdateManageData
		(
			ListItemBase[] listItems,
			bool selectionChanged = false,
			StatusPanel panels = StatusPanel.All
		)
		{
			if (_currentListView is null || _currentListView.IsDisposed || IsDisposed)
				return;

			// A null array is counted as zero items. Zero items skip the wait and go straight to
			// the clearing branch.
			var listItemsCount = listItems?.Length ?? 0;
			// Compare to store item number, to cancel unwanted panels updates.
			// For some cases there may be more then one UpdateMaterialsData for same items thats going to be a waste of resources.
			var itemsNumberChanged = _storeItemsNum != listItemsCount;

			// Any call, empty or not, stops an earlier call that is still waiting.
			_updateDataCts?.Cancel();

			if (listItemsCount > 0)
			{
				// Cancelling the previous source makes any earlier call still waiting in
				// Task.Delay throw and return. Only the newest non-empty call goes on to update
				// the panels.
				_updateDataCts?.Cancel();
				_updateDataCts?.Dispose();
				_updateDataCts = new CancellationTokenSource();
				var token = _updateDataCts.Token;

				int delay;
				if (selectionChanged || itemsNumberChanged)
				{
					// Selection or item-count changes wait 150 ms so that a burst of changes ends
					// in a single panel update.
					delay = 150;
				}
				else if (_forceImmediateUpdate)
				{
					// The immediate-update flag is consumed here, so it skips the delay for one
					// call only.
					_forceImmediateUpdate = false;
					delay = 0;
				}
				else
				{
					// Math.Abs keeps the gap positive even after Environment.TickCount wraps to
					// negative. A call within LOAD_DEBOUNCE_MS of the last applied update waits
					// the full debounce. Otherwise it runs at once.
					var timeSinceLastUpdate = Math.Abs(_lastUpdateStamp - Environment.TickCount);
					delay = timeSinceLastUpdate < LOAD_DEBOUNCE_MS ? LOAD_DEBOUNCE_MS : 0;
				}

				// The count is stored before the wait. A repeated call with the same number of
				// items then counts as unchanged and takes the timing branch instead of the 150 ms
				// path.
				_storeItemsNum = listItemsCount;

				if (delay > 0)
				{
					try
					{
						await Task.Delay(delay, token);
					}
					catch (TaskCanceledException)
					{
						return;
					}
				}
			}

			// Drawing is resumed in finally only when it was suspended, including when an update
			// throws.
			var drawingSuspended = false;

			try
			{
				if (listItems is null || listItems.Length == 0)
				{
					drawingSuspended = true;

					this.SuspendDrawing();
					this.Parent.Parent.SuspendDrawing();

					// Keep cached data visible if one of the items has been cut.
					// UpdateManageData is called AFTER items are actually removed and previously set to null or the ammount will be smaller.
					// In that case the cached data ill stay visible otherwise they will be reset.
					// We need to make sure to hide or clear last data that that wont stay visible in case they were excluded because of filtering.
					if (listItems is null || _cacheItemsNum > listItems.Length)
						ResetData(null, false, true, true);
					else
					{
						// The item count did not drop, so the lists are emptied but the cached
						// data is not reset.
						ClearItems(categoriesSectionPanel.CurrentList);
						ClearItems(materialsSectionPanel.CurrentList);
						ClearItems(colorsSectionPanel.CurrentList);

						UpdatePlaceHolders(StatusPanel.Colors);
						UpdatePlaceHolders(StatusPanel.ColorLabels);
					}

					ShowHideMaterialsPanels(false);
					ShowHideCategoriesPanels(false);

					// -1 marks the cached color counts as unknown, so they are not taken as valid
					// for the next non-empty list.
					_cachedColorsItemCount = -1;
					_cachedColorsTotalCount = -1;

					InvalidateCategoryAggregate();
				}
				else
				{
					var currentlyShellItems = _currentListView.SelectedShellItems.ToArray();
					_cacheItemsNum = listItems.Length;

					var focusItem = _currentListView.GetFocusedItem() as ListItemBase;

					var canAssingCategory = focusItem?.ItemData.Asset?.CanAssignCategory == true;

					// Compare to check if filter started.
					var filterText = categoriesSectionPanel.FilterText;
					// Stamp of this update, used by the next call to decide whether to debounce.
					_lastUpdateStamp = System.Environment.TickCount;


					GetCategoryAggregate(listItems, out var catsDataBags, out var colorLabelBags);

					List<CategoriesData> loadedCategories = new List<CategoriesData>();
					List<int> loadedColorLabels = new List<int>();

					foreach (var item in currentlyShellItems)
					{
						if (item.ItemData.IsInit)
						{
							var standartFiltered =
								from cat in item.ItemData.Categories
								where AssetFilters.IsStandartCategory(cat, false)
								select cat;

							loadedCategories.AddRange(standartFiltered);

							// A color label of 0 is skipped and not collected.
							if (item.ItemData.ColorLabel != 0)
								loadedColorLabels.Add(item.ItemData.ColorLabel);
						}
					}

					// Keeps one category per type and name pair, taking the first occurrence.
					loadedCategories = loadedCategories
						.GroupBy(x => new { x.Type, Name = x.GetName() })
						.Select(g => g.First())
						.ToList();


					// Make copy of cata banks to avoid modifying original data.

					var displayedCategories = catsDataBags;

					if (!string.IsNullOrEmpty(filterText))
					{
						// FilterCategories works on this copy, so catsDataBags keeps the
						// unfiltered categories.
						displayedCategories = new List<Prinotix.DataBase.CategoriesData>(catsDataBags);
						FilterCategories(displayedCategories, filterText);
					}

					// ------------------------------------------------------------
					// SUSPEND
					// ------------------------------------------------------------
					drawingSuspended = true;
					this.SuspendDrawing();
					// The grandparent is suspended only when the parent still exists and has a
					// parent of its own.
					if (!this.Parent.IsDisposed && this.Parent is Control parent &&
						parent.Parent is { } grandParent)
					{
						grandParent.SuspendDrawing();
					}




					ApplyUpdateData
					(
						displayedCategories,
						loadedCategories,
						colorLabelBags,
						loadedColorLabels,
						focusItem,
						canAssingCategory,
						panels,
						selectionChanged
					);
				}
			}
			catch
			{
				// When one of the panels fails to update, the rest will not update,
				// so to avoid updating attempt wen already running, we are catching errors and item changed exceptions.
			}
			finally
			{
				if (drawingSuspended)
				{
					this.ResumeDrawing(false);
					var grandParent = this.Parent?.Parent;
					grandParent.ResumeDrawing(false);


					// INVALIDATE
					this.Parent?.InvalidateDelay(invalidateChilds: true, FILTER_TEXT_DEBOUNCE_MS);
					this.InvalidateDelay(invalidateChilds: true, 750);
				}
			}
		}






	}
}
