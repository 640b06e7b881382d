using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using static Prinotix.Product.Plugin;
using Prinotix.Proxy;
using static Prinotix.Proxy.Logging;
using static Prinotix.Resources.Images;
using Prinotix.Shared;
using ManagedServices;
using MaxCustomControls;
using Prinotix.Classes.Extensions;
using Prinotix.Thumbnail;
using Prinotix.Thumbnail.InteractiveRender;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    using SearchFlags = Prinotix.Configuration.SearchFlags;
	public sealed partial class MainForm : MainFormBase
	{
		/// <summary>
		/// Persists an upscaled gallery preview and hands it to its list item on the UI thread.
		/// The bitmap is disposed when it is not delivered.
		/// </summary>
		private void OnGalleryPreviewUpscaled(GalleryUpscaleTarget target,
		                                     UpscaleRequest request,
		                                     Bitmap upscaled)
		{
			if (upscaled == null)
				return;

			if (IsDisposed || IsClosing)
			{
				upscaled.Dispose();
				return;
			}

			byte[] originalJpeg = null;
			bool persisted = false;

			// A preview stamp that is no longer current means the source preview changed after the
			// request was queued; the stale result is discarded and the item is told so it can
			// request again.
			if (!TreeDataBase.IsPreviewStampCurrent(target.PreviewStamp))
			{
				upscaled.Dispose();
				OnGalleryUpscaleDropped(target.Item, request);
				return;
			}

			try
			{
				// The original is encoded only when no stored original exists and the preview did
				// not come from disk; disk-sourced previews keep only the cache file.
				if (target.StoredOriginalJpeg == null && !target.DiskSource && request.Source != null)
					originalJpeg = TreeDataBase.EncodeJpeg(request.Source);

				// The disk cache is written before the database, and a failure in either is only
				// logged, so the item still receives the bitmap with persisted left false.
				MaterialPreviewUpscaleHook.SaveUpscaledCacheFile(upscaled, target.OutputFile);

				if (!target.DiskSource)
					persisted = PersistGalleryPreview(target, originalJpeg, upscaled);
			}
			catch (Exception ex)
			{
				Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
			}

			MaterialListItem matItem = target.Item;
			bool delivered = false;
			try
			{
				InvokeIfNeeded(() =>
				{
					try
					{
						// The item may have dropped or replaced its preview for this renderer
						// while the upscale ran, so the result is handed back as dropped.
						if (!matItem.IsPreviewInCache(target.Renderer))
						{
							OnGalleryUpscaleDropped(matItem, request);
							return;
						}

						matItem.ApplyUpscaledPreview(upscaled, persisted);
						delivered = true;
					}
					catch (Exception ex)
					{
						Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
					}
				});

				// delivered is read after InvokeIfNeeded returns, which relies on the delegate
				// having run to completion; any path that skipped delivery leaves the bitmap to be
				// disposed here.
				if (!delivered)
					upscaled.Dispose();
			}
			catch (Exception ex)
			{
				// An exception from the marshalling itself still must not leak the bitmap.
				if (!delivered)
					upscaled.Dispose();

				Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
			}
		}

		/// <summary>
		/// Passes a dropped upscale request back to its list item on the UI thread.
		/// </summary>
		private void OnGalleryUpscaleDropped(MaterialListItem matItem, UpscaleRequest request)
		{
			if (matItem == null || request == null || IsDisposed || IsClosing)
				return;

			Action propagate = () =>
			{
				matItem.OnPreviewUpscaleDropped(request);
			};

			try
			{
				if (InvokeRequired)
				{
					// BeginInvoke: never block the calling thread. Skip when no handle exists.
					if (IsHandleCreated)
						BeginInvoke(propagate);
				}
				else
				{
					propagate();
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
			}
		}

		private bool PersistGalleryPreview(GalleryUpscaleTarget target,
		                                   byte[] originalJpeg,
		                                   Bitmap upscaled)
		{
			// A zero custom attribute id has no database row to write to.
			if (target.CustAttrib == 0)
				return false;

			// The database write needs either a freshly encoded original or the one already
			// stored.
			if (originalJpeg == null && target.StoredOriginalJpeg == null)
				return false;

			TreeDataBase treeDataBase = PluginContext.DataBase;
			if (treeDataBase == null || !treeDataBase.IsDatabaseAvalible)
				return false;

			// The preview stamp is passed so the database can reject a write for a preview that
			// changed meanwhile.
			return treeDataBase.WriteMaterialPreview(
				target.CustAttrib,
				target.Renderer,
				originalJpeg,
				TreeDataBase.EncodeJpeg(upscaled),
				target.StoredOriginalJpeg,
				target.PreviewStamp);
		}

		private bool IsGalleryUpscaleEnabled()
		{
			// Both hook switches are forced off on every call, so upscaling stays disabled
			// whatever the preferences say.
			MaterialPreviewUpscaleHook.ShowUpscaled = false;
			MaterialPreviewUpscaleHook.Enabled = false;

			return false;
		}

		private bool IsGalleryUpscaleEnabledLegacy()
		{
			try
			{
				Configuration.PropertiesClass.PreferencesClass pref = PluginContext.Config?.Properties?.Preferences;
				if (pref == null)
					return false;

				MaterialPreviewUpscaleHook.ShowUpscaled = pref.MaterialPreviewUpscale;
				MaterialPreviewUpscaleQueue.Instance.Configure(
					pref.MaterialPreviewUpscale,
					pref.MaterialPreviewUpscaleDevice,
					pref.MaterialPreviewUpscaleBatchSize,
					pref.MaterialPreviewUpscaleAntiRing);

				// Upscaling is enabled only when the preference is on and the queue reports itself
				// available after configuration.
				bool enabled = pref.MaterialPreviewUpscale &&
				               MaterialPreviewUpscaleQueue.Instance.IsAvailable;
				MaterialPreviewUpscaleHook.Enabled = enabled;
				return enabled;
			}
			catch (Exception ex)
			{
				// Any failure while reading preferences or configuring the queue leaves the hook
				// disabled.
				MaterialPreviewUpscaleHook.Enabled = false;
				Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
				return false;
			}
		}

		private void UpdateSearch(bool startSearch, bool removeColumn = false, bool clearItems = true)
		{
			// Clearing Rescan keeps the previous search root from being rescanned on its next
			// visit.
			if (_explorerSearchClass?.SearchParentNode != null)
				_explorerSearchClass.SearchParentNode.Flags &= ~NodeFlags.Rescan;

			if (startSearch && ExplorerFilesList != null)
			{
				if (clearItems)
				{
					FreezeListForSearch();
					ExplorerFilesList.ClearItems();
				}

				if (!ExplorerFilesList.Columns.ContainsKey("Folder"))
				{
					var folderColumnHeader = new ListViewColumn(ExplorerFilesList, ListColumnType.Folder);
					// The new column takes an equal share of the width counted before it is
					// inserted, e.g. 800 px with 4 columns gives 200 px.
					folderColumnHeader.Width = ExplorerFilesList.ClientSize.Width / ExplorerFilesList.Columns.Count;
					// Kept items need a folder sub-item at index 1 to line up with the column
					// inserted at index 1.
					if (!clearItems && ExplorerFilesList.Items.Count > 0)
					{
						for (int i = 0; i < ExplorerFilesList.Items.Count; i++)
						{
							if (ExplorerFilesList.Items[i] is ListItemBase item && item.Shell != null)
							{
								item.SubItems.Insert(1,
								                     new ListViewItem.ListViewSubItem(item,
								                                                      AssetPath.GetDirectoryName(item.Shell.ParsingName)));
							}
						}
					}

					ExplorerFilesList.Columns.Insert(1, folderColumnHeader);
					ExplorerFilesList.FitColumns();
				}
			}
			else if (removeColumn && CurrentList != null && CurrentList.Columns.ContainsKey("Folder"))
			{
				CurrentList?.Columns.RemoveByKey("Folder");
			}
		}

		/// <summary>
		/// Suppresses redraw of the results list and its parent while a search refills it.
		/// A one-second timer lifts the freeze again.
		/// </summary>
		private bool FreezeListForSearch()
		{
			// Parent drawing is suspended only when the list itself accepted the suspend, keeping
			// the two suspend and resume calls paired.
			if (ExplorerFilesList == null || !ExplorerFilesList.SuspendDrawing())
				return false;

			ExplorerFilesList.Parent.SuspendDrawing();
			_searchFreezeActive = true;

			if (_searchFreezeTimer == null)
			{
				_searchFreezeTimer = new System.Windows.Forms.Timer { Interval = SEARCH_FREEZE_MAX_MS };
				_searchFreezeTimer.Tick += (s, e) => UnfreezeListForSearch();
			}

			// Restarting the timer gives each new search a full second before drawing resumes.
			_searchFreezeTimer.Stop();
			_searchFreezeTimer.Start();
			return true;
		}

		private void UnfreezeListForSearch()
		{
			_searchFreezeTimer?.Stop();
			// The flag makes a repeated unfreeze a no-op, so the resume calls never run twice for
			// one freeze.
			if (!_searchFreezeActive)
				return;

			_searchFreezeActive = false;
			if (ExplorerFilesList == null || ExplorerFilesList.IsDisposed)
				return;

			// The parent resumes first without invalidation; the list resume then repaints.
			ExplorerFilesList.Parent.ResumeDrawing(false);
			ExplorerFilesList.ResumeDrawing(true);
		}

		#region Entities searching

		internal override void StartSearch(string text)
		{
			StartSearch(CreateSearchRequestFromSettings(text));
		}

		internal SearchRequest CreateSearchRequestFromSettings(string text)
		{
			return SearchRequest.Create(
				text,
				PluginContext.Config.Properties.Preferences.GetSearchFlag(),
				PluginContext.Config.Preferences.GetSetting<string>(PrefNames.SearchUseFolders)
#pragma warning disable KST001
				, SearchTree.TextEmbeddingMinSimilarity
			);
#pragma warning restore KST001
		}

		internal void StartSmartCategorySearch(SmartCategory node)
		{
			if (node == null)
				return;

			SearchRequest request = LoadSmartCategoryQuery(node);
			if (request == null || string.IsNullOrWhiteSpace(request.Text))
			{
				Logging.Instance.Warn(
					$"{nameof(StartSmartCategorySearch)}: Smart Category '{node.Text}' ({node.DbIndex}) has no valid query");
				// The list may still be frozen from a previous search, so it is released before
				// the empty result is shown.
				UnfreezeListForSearch();
				nothingFoundLabel.Show();
				return;
			}

			StartSearch(request.ForSmartCategoryRun());
		}

		internal SearchRequest LoadSmartCategoryQuery(SmartCategory node)
		{
			SearchRequest request = null;
			try
			{
				request = SearchRequest.FromJson(PluginContext.DataBase?.GetDbService()?.GetSmartCategoryQuery(node.DbIndex));
			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex,
					$"{nameof(LoadSmartCategoryQuery)}: query of '{node.Text}' ({node.DbIndex}) was not read");
			}

			if (request != null)
				node.Query = request;

			// A failed or empty database read falls back to the query cached on the node.
			return request ?? node.Query;
		}

		internal override void StartSearch(SearchRequest request)
		{
			if (request == null)
				return;

			string text = request.Text;

			// Clearing the id first makes batches and completion of the previous search fail their
			// id check.
			_searchId = Guid.Empty;

			if (!request.IsSmartCategory && !PluginContext.Config.Preferences.InteractiveSearch)
				ExplorerNavigationPanel.SearchButton.Checked = !ExplorerNavigationPanel.SearchButton.Checked;
			UpdateResetFilters();

			// Detached here so a previous subdirectory listing does not complete into the new
			// search.
			if (_explorerSearchClass != null)
				_explorerSearchClass.Completed -= ShowSubDirs_Completed;

			// Clearing the text of a running search reloads the folder contents.
			if (string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(_searchText))
				RefreshFolder(true);

			_searchText = text;
			_totalSearchResult = 0;

			if (ExplorerFilesList == null)
				return;

			SearchFlags searchFlags = SearchRequest.NormalizeFlags(request.Flags);

			if (request.IsAiSearch && !CanUseAiTextSearch())
			{
				// Log the silent fallback to the normal search.
				Logging.Instance.Warn(
					"[AiSearch] Flag set but CanUseAiTextSearch()=false → silent fallback to normal search. " +
					$"AssetCategory={ExplorerFilesList?.AssetCategory}, SQLType={PluginContext.SQLType}");
			}

			if (request.UsesAiTextSearch(CurrentTreeView?.Type ?? AssetCategory.Scene))
			{
				StartAiTextSearch(text, request.EffectiveAiLanguage,
				                  request.AiMinSimilarity ?? SearchTree.TextEmbeddingMinSimilarity,
				                  request.AiTranslatedText);
				return;
			}

			ShellTreeNode node = ExplorerFilesList.CurrentNode;

			if (node == null && request.RequiresSelectedDirectory)
			{
				MessageBox.Show(this, Resources.ExplorerSearch_SelectAtLeastOneDirectoryMessage,
				                Resources.Common_Search);
				ExplorerNavigationPanel.SearchButton.Checked = false;
				return;
			}

			// Subdirectory search without a selected folder: the first root node of the
			// current category is selected and used as the folder scope.
			if (node == null && searchFlags.HasFlag(SearchFlags.IsSubdirsSearch) &&
			    CurrentCategoryInfo.CatTreeView.Nodes.Count > 0)
			{
				CurrentCategoryInfo.CatTreeView.SelectedNode = CurrentCategoryInfo.CatTreeView.Nodes[0];
				node = CurrentCategoryInfo.CatTreeView.SelectedNode as ShellTreeNode;
			}

			if (_explorerSearchClass != null)
			{
				// NOTE: clear the buffered results of the previous search before stopping it.
				itemsPortion.Clear();
				// The lock keeps the result handler from stopping or reading this search while it
				// is torn down.
				lock (_lockObject)
				{
					_explorerSearchClass.FoundItems -= explorerSearchClass_FoundItemsHandler;
					_explorerSearchClass.Completed -= ExplorerSearchClass_Completed;
					_explorerSearchClass.Stop();
					// DoEvents lets pending UI messages from the stopping search drain before it
					// is disposed.
					if (_explorerSearchClass.IsBusy)
						Application.DoEvents();
					_explorerSearchClass.Dispose();
					// Cleared again because the handler may have buffered items while the search
					// was stopping.
					itemsPortion.Clear();
					_explorerSearchClass = null;
				}
			}

			// NOTE: reset the progress bar at every search start.
			StatusDataPanel.ResetProgress();

			// The search object has already been torn down, so returning here leaves no search
			// running.
			if (!request.ShouldStartTextSearch(PluginContext.Config.Preferences.InteractiveSearch,
			                                   ExplorerNavigationPanel.SearchButton.Checked))
				return;

			CancelApplyFilters();
			ResetSearchGroups();
			FreezeListForSearch();
			ExplorerFilesList.ClearItems();
			itemsPortion.Clear();

			ShellTreeNode[] asyncSearchNodes = Array.Empty<ShellTreeNode>();

			if (node != null)
			{

				// Search all selected nodes of the tree, otherwise only the current node.
				var tree = node.TreeView as TreeviewAsset;

				// A multi-selection in the tree widens the search to every selected node.
				if (tree != null && tree.SelectedNodes.Length > 0)
				{
					asyncSearchNodes = tree.SelectedNodes.ToArray();
				}
				else
				{
					asyncSearchNodes = new[] { node };
				}

			}
			lock (_lockObject)
			{
				_explorerSearchClass = new Finder.SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);
				_explorerSearchClass.FoundItems += explorerSearchClass_FoundItemsHandler;
				_explorerSearchClass.Completed += ExplorerSearchClass_Completed;
				// The new id is taken under the lock together with the handler wiring so no batch
				// sees a mismatched id.
				_searchId = _explorerSearchClass.SearchId;
			}
			var searchFileTypes = new[] { text?.Trim() ?? string.Empty };

			lock (_lockObject)
			{
				// NoRecurse is removed because the debounce flush picks the subdirectory handler
				// when it is set.
				_explorerSearchClass.Flags &= ~NodeFlags.NoRecurse;
				_explorerSearchClass.Flags |= NodeFlags.Rescan;

				_explorerSearchClass.Categories = CurrentCategoryInfo.CatTreeView.Nodes.Cast<TreeNode>().ToList();

				StatusDataPanel.StartProgress($"{Resources.Common_Search}…");
				_explorerSearchClass.StartSearch(Plugin, asyncSearchNodes, searchFileTypes, searchFlags);
			}
		}

		private void explorerSearchClass_FoundItemsHandler(object sender, AddItemsEventArgs e)
		{
			Finder.SearchTree searchClass = (Finder.SearchTree)sender;

			if (IsClosing)
			{
				searchClass?.Dispose();
				return;
			}

			// A hidden, closed or switched list stops the search instead of buffering results
			// nobody will see.
			if (IsDisposed || Disposing || !Visible || ExplorerFilesList == null || ExplorerFilesList != CurrentList)
			{
				lock (_lockObject)
					searchClass?.Stop();

				return;
			}

			if (!string.IsNullOrEmpty(e.Directory))
			{
				StatusDataPanel.StopFakeProgress();
			}

			StatusDataPanel.UpdateProgress((int)e.FoldersCount, e.Directory);

			// Nothing new and nothing buffered means this call only updated progress.
			if (e.FoundItems.Length == 0 && itemsPortion.Count == 0)
				return;

			if (searchClass.Cancelled)
			{
				itemsPortion.Clear();
				return;
			}

			// Results of an outdated search are never added; its search object is disposed here.
			if (_searchId != searchClass.SearchId)
			{
				searchClass.Dispose();
				return;
			}

			// Materials bypass the buffer and the debounce and are added as each batch arrives.
			if (e.Filter == AssetCategory.Materials)
			{
				List<ListItemBase> items =
					e.FoundItems.Cast<ListItemBase>().ToList();

#pragma warning disable KST001 // IsClosing is not relevant here
				SetupMatSubItems(items);
#pragma warning restore KST001

				items = items.ToList();
				if (items.Count > 0 && !IsClosing)
				{
					AddItemsToListView(items, searchClass);
					Application.DoEvents();
					return;
				}
			}
			else
			{
				if (e.FoundItems.Length != 0)
					itemsPortion.AddRange(e.FoundItems);

				// The completion's flush is the search's last: its hits are shown however soon after the last portion.
				if (!_flushingCompletedSearch && !IsAllowAddItems())
					return;

				_debounceTimer.Stop();
				// _allowAddItems is reset so the next small portion waits for the debounce timer
				// again.
				_allowAddItems = false;

				if (searchClass.Cancelled)
				{
					itemsPortion.Clear();
					return;
				}

				object[] foundItems = itemsPortion.Flush();
				lastProgressUpdate = Environment.TickCount;

				AssetCategory assetType = CurrentTreeView.Type;

				// Embedding groups are used only for an AI text search with more than one
				// query embedding; otherwise groups of a previous search are removed.
				IList<float[]> searchEmbeddings = searchClass.QueryEmbeddings;
				bool wantEmbeddingGroups = searchClass.SearchFlag.HasFlag(SearchFlags.AiSearch) &&
				                           searchEmbeddings != null && searchEmbeddings.Count > 1;
				if (wantEmbeddingGroups)
				{
					if (!_embeddingGroupsActive)
					{
						_embeddingGroupsActive = true;
						if (ExplorerFilesList.ListViewItemSorter != null)
						{
							// Groups need insertion order, so the active sorter is removed and
							// kept aside for restoring.
							_embeddingGroupsSorter = ExplorerFilesList.ListViewItemSorter;
							ExplorerFilesList.ListViewItemSorter = null;
						}

						ExplorerFilesList.GroupHeaderColor = ExplorerFilesList.ForeColor;
					}
				}
				else if (_embeddingGroupsActive)
				{
					ResetSearchGroups();
				}

				// The id is captured so the worker's finish is counted against this search even if
				// a newer one starts.
				Guid batchSearchId = searchClass.SearchId;
				SearchBatchStarted(batchSearchId);
				ThreadPool.QueueUserWorkItem(o =>
				{
					try
					{
						bool cancel = false;

						// Duplicate hits can reach the UI through multiple paths. One
						// final path dedupe avoids creating duplicate ListItemBase rows.
						foundItems = foundItems
							.Distinct(new FilePathEqualityComparer())
							.ToArray();

						// cancel is set by AddSearchItems and checked again before items reach the
						// list.
						List<ListItemBase> items = AddSearchItems(foundItems, assetType, searchClass, ref cancel);

						if (items.Count > 0)
						{
							try
							{
#pragma warning disable WFO5002
								InvokeIfNeeded(() =>
#pragma warning restore WFO5002
								{
									// Conditions are rechecked on the UI thread because the search
									// may have been cancelled or replaced while the worker ran.
									if (items.Count > 0 &&
									    !IsClosing &&
									    !searchClass.Cancelled &&
									    !cancel &&
									    _searchId == searchClass.SearchId)
									{
										AddItemsToListView(items, searchClass);
										Application.DoEvents();
									}
								});
							}
							catch (Exception ex)
							{
								Logging.Instance.Error(ex);
							}
						}
					}
					finally
					{
						// Runs in finally so the in-flight count always drops, otherwise
						// completion would wait the full timeout.
						SearchBatchFinished(batchSearchId);
					}
				});
			}
		}

 
		private void SearchBatchStarted(Guid searchId)
		{
			lock (_searchBatchLock)
			{
				// A new search id resets the count, discarding batches still running for an older
				// search.
				if (_searchBatchId != searchId)
				{
					_searchBatchId = searchId;
					_searchBatchesInFlight = 0;
				}

				_searchBatchesInFlight++;
			}
		}

		private void SearchBatchFinished(Guid searchId)
		{
			lock (_searchBatchLock)
			{
				// Finishes from an older search and underflow are both ignored.
				if (_searchBatchId == searchId && _searchBatchesInFlight > 0)
					_searchBatchesInFlight--;
			}
		}

		private bool HasSearchBatchesInFlight(Guid searchId)
		{
			lock (_searchBatchLock)
			{
				return _searchBatchId == searchId && _searchBatchesInFlight > 0;
			}
		}

		private async Task WaitForSearchBatchesAsync(Finder.SearchTree searchClass)
		{
			Stopwatch waitTime = Stopwatch.StartNew();

			// Waits at most 60 seconds, polling every 25 ms, and stops early on close, cancel or a
			// newer search.
			while (HasSearchBatchesInFlight(searchClass.SearchId) &&
			       !IsClosing &&
			       !searchClass.Cancelled &&
			       _searchId == searchClass.SearchId &&
			       waitTime.ElapsedMilliseconds < WAIT_BATCHES_MAX_MS)
			{
				await Task.Delay(WAIT_BATCHES_POLL_MS);
			}
		}


		private bool IsAllowAddItems()
		{
			if (itemsPortion.Count == 0 || IsDisposed || Disposing)
				return false;

			InitDebounceTimer();
			int time = Environment.TickCount - lastProgressUpdate;

			// Calls less than 10 ms after the last flush only arm the timer, merging bursts of
			// batches.
			if (time < 10)
			{
				_debounceTimer.Start();
				return false;
			}

			// Fewer than 10 buffered items wait for the timer unless it has already fired.
			if (itemsPortion.Count < 10 && !_allowAddItems)
			{
				_debounceTimer.Start();
				return false;
			}

			// While the list shows fewer than 10 items, any delay over 200 ms flushes at once so
			// the first results appear quickly.
			if (ExplorerFilesList.Items.Count < 10 && time > 200)
				return true;

			// Once the total passes TIME_SORT, the portion size and the wait both double, e.g.
			// 1000 ms becomes 2000 ms.
			int portion = _totalSearchResult < TIME_SORT ? 1 : 2;

			if (itemsPortion.Count >= ADD_FILES_PORTION * portion)
				return true;

			if (time > (1000 * portion))
				return true;

			return false;
		}

		private void InitDebounceTimer()
		{
			if (_debounceTimer != null)
				return;

			_debounceTimer = new System.Windows.Forms.Timer();
			_debounceTimer.Interval = DEBOUNCEMS;
			_debounceTimer.Tick += (s, e) =>
			{
				// Ticks after a stop or with an empty buffer do nothing.
				if (!_debounceTimer.Enabled || itemsPortion.Count == 0)
					return;

				if (_explorerSearchClass == null)
					return;

				_debounceTimer.Stop();
				_allowAddItems = true;

				// An empty batch is sent so the handler flushes what it has already buffered
				// without adding new items.
				object[] foundItems = Array.Empty<object>(); // the buffered portion is flushed by the handler
				var args = new AddItemsEventArgs(string.Empty, foundItems, 0L, new TimeSpan(0), AssetCategory.Scene, 0,
				                                 _explorerSearchClass.Cancelled);

				InvokeIfNeeded(() =>
				{
					// NOTE: a subdirectory search flushes through its own handler; the live
					// debounce flush must use it too.
					if (_explorerSearchClass.Flags.HasFlag(NodeFlags.NoRecurse))
					{
						DisplaySubdirectories_FoundItemsHandler(_explorerSearchClass, args);
					}
					else
					{
						explorerSearchClass_FoundItemsHandler(_explorerSearchClass, args);
					}
				});
			};

			_debounceTimer.Stop();
		}

		private async void ExplorerSearchClass_Completed(object sender, AddItemsEventArgs e)
		{
			Finder.SearchTree searchClass = (Finder.SearchTree)sender;

			try
			{
				if (IsClosing ||
				    IsDisposed ||
				    Disposing ||
				    searchClass == null ||
				    ExplorerFilesList == null ||
				    CurrentList == null ||
				    ExplorerFilesList != CurrentList ||
				    _searchId != searchClass.SearchId)
				{
					return;
				}

				// Completion can arrive while batch workers still run, so it waits for them before
				// the final merge.
				await WaitForSearchBatchesAsync(searchClass);
				// Hits that the debounce timer has not shown yet go through the found-items handler now, while
				// this search's id, which showing them needs, still holds.
				if (itemsPortion.Count > 0 && _searchId == searchClass.SearchId && !searchClass.Cancelled)
				{
					_flushingCompletedSearch = true;
					explorerSearchClass_FoundItemsHandler(searchClass, new AddItemsEventArgs(string.Empty, Array.Empty<object>(), 0L, TimeSpan.Zero, AssetCategory.Scene, 0, false));
					_flushingCompletedSearch = false;
					await WaitForSearchBatchesAsync(searchClass);
				}

				if (IsClosing ||
				    IsDisposed ||
				    Disposing ||
				    searchClass == null ||
				    ExplorerFilesList == null ||
				    CurrentList == null ||
				    ExplorerFilesList != CurrentList ||
				    _searchId != searchClass.SearchId)
				{
					return;
				}

				// Both counts matching means everything arrived only in the final event and
				// nothing was shown yet.
				bool startSearch = itemsPortion.Count == e.FoundItems.Length && itemsPortion.Count > 0;

				if (!startSearch && ExplorerFilesList.Items.Count == 0)
				{
					if (!searchClass.Stats.HasFlag(SearchStats.FolderContentShowed))
						ExplorerFilesList.AssetCategory = AssetCategory.Scene;

					if (searchClass.Cancelled || string.IsNullOrWhiteSpace(SearchText))
						ExplorerFilesList.ShowBrowseMode();

					// NOTE: a cancelled search that still holds buffered hits must flush them.
					if (IsSearching || (searchClass.Cancelled && itemsPortion.Count == 0))
						return;

					UnfreezeListForSearch();

					if (!searchClass.Cancelled)
						nothingFoundLabel.Show();
				}

				IsSearching = false;
				StatusDataPanel.StopProgress();
				searchClass.WaitHandle.Set();

				// Clearing the id makes any late batch of this search fail its id check.
				_searchId = Guid.Empty;

				if (PluginContext.DataBase.Database == null)
				{
					itemsPortion.Clear();
					searchClass.Dispose();
					return;
				}

				AssetCategory searchAssetTypeFilter = searchClass.Filter;
				AssetCategory viewAssetType = GetViewAssetType(e, searchClass);
					_totalSearchResult += itemsPortion.Count + e.FoundItems.Length;

					lastProgressUpdate = Environment.TickCount;

					// The final results merge the completion items with any still buffered, then
					// drop path duplicates.
					object[] finalResults = (e.FoundItems.Length + itemsPortion.Count) == 0
						? new object[itemsPortion.Count]
						: e.FoundItems.Concat(itemsPortion).ToArray();

					finalResults = finalResults
						.Distinct(new FilePathEqualityComparer())
						.ToArray();

					itemsPortion.Clear();

					var finishedEventArgs = new AddItemsEventArgs(
						searchClass.SearchParentPath,
						finalResults,
						e.Time,
						e.TotalTime,
						viewAssetType,
						searchClass.ItemsAccuracyCounter,
						searchClass.Cancelled);

					if (searchAssetTypeFilter != AssetCategory.Materials)
						StatusDataPanel.InfoPanelLabelText = string.Format(Resources.MainForm_ObjectsCount, ExplorerFilesList.Items.Count);

					if (finishedEventArgs.FoundItems.Length == 0)
					{
						if (startSearch && ExplorerFilesList.Items.Count == 0)
						{
							ExplorerFilesList.AssetCategory = AssetCategory.Scene;
							ExplorerFilesList.ShowBrowseMode();

							ReattachUpscaledPreviews();
						}

						ExplorerNavigationPanel.BreadcrumbPath = string.Empty;
						ExplorerNavigationPanel.ExplorerPathExpanded = false;
						UpdateControlsAppearance();

						return;
					}

#pragma warning disable KST001 //NOTE: IsClosing still not important in a while loop
					// Waits until the list can take items and the navigation panel is set up,
					// unless updates are paused or the form closes.
					while (ExplorerFilesList.AllowUpdates && (!CanAssignItemsFromFoundEvent() || !SetupNavigationPanel(searchClass)) && !IsClosing)
						await Task.Delay(10);
#pragma warning restore KST001

					RemoveFileByWinSearchFilter(ref finalResults, searchAssetTypeFilter, searchClass.Flags);

					// Paths among the hits were shown by the found-items handler; material hits arrive as list items.
					AddItemsToListView(finalResults.OfType<ListItemBase>().ToList(), searchClass, false);

					UpdateControlsAppearance();

					if (searchAssetTypeFilter == AssetCategory.Materials)
						FindEmbeddedMatOnDisk(searchClass);

			}
			catch (Exception ex)
			{
				Logging.Instance.Error(ex);
			}
			finally
			{
				// This cleanup runs on every exit, including early returns, so the list is never
				// left frozen or the progress bar left running.
				try
				{
					IsApplyingFilters = false;
					UnfreezeListForSearch();
					IsSearching = false;
					StatusDataPanel.StopProgress();
					StatusDataPanel.RestoreInfoPanel();
					searchClass?.WaitHandle.Set();
				}
				catch (Exception ex)
				{
					Logging.Instance.Error(ex);
				}
			}
		}

		#endregion
	}
}
