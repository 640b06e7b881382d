using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO.WinApi;
using static Prinotix.Manager.Configuration;
using Prinotix.Manager.Finder;
using static Prinotix.Manager.Forms.PivotPointPanel;
using Prinotix.Manager.ShellControls;
using static Prinotix.Proxy.Logging;
using Prinotix.Proxy;

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        // ReSharper disable UnusedParameter.Local
        private async void OnSearchFileSystemItemsCompleted(object sender, AddItemsEventArgs e)
        {
            try
            {
                var searchClass = (SearchTree)sender;

                // Any stale or cancelled search lands here; the list is unfrozen and verification
                // restarted only when this handler still belongs to the current search, so a newer
                // search's frozen list is left alone.
                if (IsClosing
                    || ExplorerFilesList == null
                    || e.Cancel
                    || _explorerSearchClass == null
                    || searchClass.Cancelled
                    || _searchId != searchClass.SearchId)
                {
                    _isSearchProcessing = false;
                    if (!IsClosing && _searchId == searchClass.SearchId)
                    {
                        UnfreezeListForSearch();
                        StartShownFilesVerification();
                    }

                    return;
                }

                bool isFinished = false;
                if (itemsPortion.Count > 0)
                {
                    var assetCategory = CurrentTreeView.Type;

                    while (true)
                    {
                        // A newer search may have started during the previous await; returning
                        // here leaves that search's state and _isSearchProcessing untouched so the
                        // stale handler cannot disturb it.
                        if (_searchId != searchClass.SearchId)
                        {
                            return;
                        }

                        if (IsClosing
                            || ExplorerFilesList == null
                            || ExplorerFilesList.IsDisposed || searchClass.Cancelled)
                        {
                            _isSearchProcessing = false;
                            return;
                        }


                        // Flush empties the shared buffer; anything past FINISH_PORTION_SIZE is
                        // pushed back so each pass adds at most one bounded chunk and the loop
                        // drains the remainder on later passes.
                        object[] portion = itemsPortion.Flush();
                        var safeItems = portion.Take(FINISH_PORTION_SIZE).ToArray();
                        var rest = portion.Skip(FINISH_PORTION_SIZE).ToArray();
                        if (rest.Length > 0)
                            itemsPortion.AddRange(rest);

                        var items = await AddSearchItemsOffUiAsync(safeItems, assetCategory, searchClass);

                        if (IsClosing || _searchId != searchClass.SearchId)
                        {
                            return;
                        }

                        // A null result from AddSearchItemsOffUiAsync is treated as the end
                        // signal: the loop stops and AfterSearchComplete is skipped, only the
                        // processing flag is cleared.
                        isFinished = items == null;
                        if (!isFinished && items.Count > 0 && _searchId == searchClass.SearchId)
                        {
                            // isListView is true only for the chunk that empties the buffer, so
                            // only the last insert of the drain is flagged that way.
                            AddItemsToListView(items, searchClass, itemsPortion.Count == 0, true);
                        }

                        if (itemsPortion.Count > 0)
                        {
                            // The short delay yields back to the message loop between chunks so
                            // the list keeps repainting and handling input while a large remainder
                            // drains.
                            await Task.Delay(FINISH_PORTION_DELAY_MS);
                        }

                        if (itemsPortion.Count <= 0)
                        {
                            break;
                        }

                        if (isFinished)
                        {
                            break;
                        }
                    }
                }
                else if (!isFinished) 
                {
                    var items = await AddSearchItemsOffUiAsync(Array.Empty<object>(), CurrentTreeView.Type, searchClass);

                    if (IsClosing || _searchId != searchClass.SearchId)
                    {
                        return;
                    }

                    isFinished = items == null;
                    if (!isFinished && items.Count > 0 && _searchId == searchClass.SearchId)
                    {
                        AddItemsToListView(items, searchClass, true, true);
                    }
                }

                // Batches queued by OnSearchItemsCompleted may still be waiting on BeginInvoke;
                // completion and unfreezing wait for them so late inserts do not land after the
                // list is re-enabled.
                await WaitForSearchBatchesAsync(searchClass);

                if (IsClosing || _searchId != searchClass.SearchId)
                    return;

                if (!isFinished)
                {
                    AfterSearchComplete();
                }
                else
                {
                    _isSearchProcessing = false;
                }

                // The list is unfrozen only when no batch for this search is still in flight; a
                // pending batch would otherwise insert into a list already marked as done.
                if (_searchId == searchClass.SearchId && !HasSearchBatchesInFlight(searchClass.SearchId))
                {
                    this.InvokeIfNeeded(() =>
                    {
                        UnfreezeListForSearch();
                    });
                }
            }
            catch (Exception exception)
            {
                _isSearchProcessing = false;
                Logging.Instance.Error(exception);

                this.InvokeIfNeeded(() =>
                {
                    UnfreezeListForSearch();
                });
            }
        }

        private async void OnSearchItemsCompleted(object sender, AddItemsEventArgs e)
        {
            try
            {
                var searchClass = (SearchTree)sender;

                if (IsClosing || e.Cancel)
                {
                    searchClass?.Stop();
                    itemsPortion.Clear();
                    return;
                }

                if (IsDisposed
                    || Disposing
                    || !Visible
                    || ExplorerFilesList == null
                    || ExplorerFilesList != CurrentList)
                {
                    lock (_lockObject)
                    {
                        searchClass?.Stop();
                    }

                    return;
                }

                if (_searchId != searchClass.SearchId || e.Cancel)
                {
                    searchClass.Dispose();
                    return;
                }

                if (e.FoundItems != null && e.FoundItems.Length != 0)
                {
                    itemsPortion.AddRange(e.FoundItems);
                }

                if (itemsPortion.Count == 0) return;

                // Materials bypass the timed chunking: the whole buffer is flushed, expanded into
                // sub-items and inserted at once.
                if (e.Filter == AssetCategory.Materials)
                {
                    var flattenedMats = itemsPortion.Flush()
                        .Cast<ListItemBase>()
                        .ToList();

                    SetupMatSubItems(flattenedMats);

                    if (flattenedMats.Count > 0
                        && !IsDisposed
                        && !Disposing
                        && !IsClosing
                        && !ExplorerFilesList.IsDisposed)
                    {
                        InsertToListView(flattenedMats, searchClass);
                    }

                    return;
                }

                if (CurrentTreeView == null) return;

                var listCount = ExplorerFilesList.Items.Count;
                // TickCount wraps, but the int subtraction still gives the right interval across
                // the wrap as long as less than about 24.8 days pass between inserts.
                int nowTick = Environment.TickCount;
                int sinceLast = nowTick - _lastInsertTick;

                int requiredDelay;
                int portionSize;

                if (listCount < 50)
                // ReSharper disable once BadIndent
                {
                    // Items.Count can lag behind the full item set, for example while filtering;
                    // the larger total from GetAllItems is used so a populated list is not treated
                    // as nearly empty.
                    if (listCount < 10 && ExplorerFilesList.GetAllItems(false).ToArray().Length > 10)
                    {
                        listCount = ExplorerFilesList.GetAllItems(false).ToArray().Length;
                    }

                    // With under 10 items everything buffered goes in, capped at
                    // ADD_FILES_PORTION; from 50 items on, inserts come at most once per 1000 ms
                    // in chunks of 1000.
                    if (listCount < 10)
                    {
                        requiredDelay = 250;
                        portionSize = itemsPortion.Count;
                    }
                    else
                    {
                        requiredDelay = FILTER_RESTORE_SCROLL_MIN_POS;
                        portionSize = 25;
                    }

                    // add portion size
                    if (portionSize < itemsPortion.Count) portionSize = itemsPortion.Count;

                    if (portionSize > ADD_FILES_PORTION) portionSize = ADD_FILES_PORTION;
                }
                else
                {
                    requiredDelay = 1000;
                    portionSize = 1000;
                }

                // Rather than dropping items that arrive too early, the debounce timer is armed so
                // the buffered items are inserted on a later tick.
                if (sinceLast < requiredDelay)
                {
                    // too soon to insert another screen‑busting chunk
                    if (itemsPortion.Count > 0)
                    {
                        InitDebounceTimer();
                        _debounceTimer?.Start();
                    }

                    return;
                }

                _lastInsertTick = nowTick;

                // 2) choose what to insert
                var flushed = itemsPortion.Flush()
                    .Distinct(new FilePathEqualityComparer())
                    .ToArray();

                var portion = flushed.Take(portionSize).ToArray();

                var rest = flushed.Skip(portionSize).ToArray();
                if (rest.Length > 0)
                {
                    itemsPortion.AddRange(rest);
                    InitDebounceTimer();
                    _debounceTimer?.Start();
                }
                else
                {
                    _debounceTimer?.Stop();     // cancel the extra safety tick
                }

                if (portion.Length == 0)
                {
                    return;
                }

                var assetCategory = CurrentTreeView.Type;

                var batchSearchId = searchClass.SearchId;
                // The batch is registered before the await so WaitForSearchBatchesAsync counts it;
                // every path must pair it with exactly one SearchBatchFinished.
                SearchBatchStarted(batchSearchId);

                var insertedAccepted = false;
                try
                {
                    var items = await AddSearchItemsOffUiAsync(portion, assetCategory, searchClass);

                    if (items == null || items.Count == 0)
                    {
                        return;
                    }

                    if (IsDisposed || Disposing || IsClosing || ExplorerFilesList.IsDisposed || searchClass.Cancelled || _searchId != searchClass.SearchId)
                    {
                        return;
                    }

                    await Task.Delay(10);

                    // ReSharper disable once AccessToDisposedClosure
                    BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (!IsDisposed && !IsClosing && ExplorerFilesList != null && _searchId == searchClass.SearchId && !searchClass.Cancelled)
                            {
                                InsertToListView(items, searchClass);

                                // The reset-filters label appears only when the search is done,
                                // filtering is on and nothing matched, so an empty list can be
                                // explained.
                                if (!searchClass.IsBusy && _isFilterItems && ExplorerFilesList.Items.Count == 0)
                                {
                                    resetFiltersLabel.Show();
                                }
                            }
                        }
                        finally
                        {
                            SearchBatchFinished(batchSearchId);
                        }
                    }));

                    // Once BeginInvoke has queued the delegate, that delegate owns
                    // SearchBatchFinished; the outer finally releases the batch only on paths that
                    // return or throw before queueing.
                    insertedAccepted = true;
                }
                finally
                {
                    if (!insertedAccepted)
                    {
                        SearchBatchFinished(batchSearchId);
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.Instance.Error(exception);
            }
        }

        // ReSharper restore UnusedParameter.Local

        [SuppressMessage("ReSharper", "RedundantIfElseBlock")]
        private async void OnSearchItemsStarted(object sender, Manager.Finder.AddItemsEventArgs e)
        {
            try
            {
                var searchClass = (Manager.Finder.SearchTree)sender;

                // Runs before the cancel check, so missing-file cleanup happens even for a
                // cancelled search.
                RemoveEmbeddingMissingFiles(searchClass);

                if (IsClosing || e.Cancel)
                {
                    itemsPortion.Clear();
                    _isSearchProcessing = false;
                    if (!IsClosing && searchClass != null && _searchId == searchClass.SearchId)
                    {
                        this.InvokeIfNeeded(() =>
                        {
                            ExplorerNavigationPanel.SearchButton.Checked = false;
                            StatusDataPanel.ResetProgress();
                            UnfreezeListForSearch();
                        });

                        StartShownFilesVerification();
                    }

                    return;
                }

                // Not reached with e.Cancel set, since the branch above already returned for that
                // case.
                if (e.Cancel)
                {
                    if (_searchId != searchClass.SearchId)
                    {
                        this.InvokeIfNeeded(
                            () =>
                            {
                                ExplorerFilesList.ClearItems();
                            }
                        );
                    }

                    itemsPortion.Clear();
                    _isSearchProcessing = false;
                    return;
                }

                this.InvokeIfNeeded(() =>
                {
                    ExplorerNavigationPanel.SearchButton.Checked = false;
                    StatusDataPanel.ResetProgress();
                });

                var isFinished = false;
                if (itemsPortion.Count > 0)
                {
                    var assetCategory = CurrentTreeView.Type;

                    while (true)
                    {
                        if (_searchId != searchClass.SearchId)
                        {
                            return;
                        }

                        if (IsClosing
                            || ExplorerFilesList == null
                            || ExplorerFilesList.IsDisposed || searchClass.Cancelled)
                        {
                            _isSearchProcessing = false;
                            return;
                        }


                        object[] portion = itemsPortion.Flush();
                        var safeItems = portion.Take(FINISH_PORTION_SIZE).ToArray();
                        var rest = portion.Skip(FINISH_PORTION_SIZE).ToArray();
                        if (rest.Length > 0)
                            itemsPortion.AddRange(rest);

                        var items = await AddSearchItemsOffUiAsync(safeItems, assetCategory, searchClass);

                        if (IsClosing || _searchId != searchClass.SearchId)
                        {
                            return;
                        }

                        isFinished = items == null;
                        if (!isFinished && items.Count > 0 && !searchClass.Cancelled)
                        {
                            AddItemsToListView(items, searchClass, false, true);
                        }

                        if (itemsPortion.Count > 0)
                        {
                            await Task.Delay(FINISH_PORTION_DELAY_MS);
                        }

                        if (itemsPortion.Count <= 0)
                        {
                            break;
                        }

                        if (isFinished)
                        {
                            break;
                        }
                    }
                }
                else if (!isFinished) // add empty item for search finished
                {
                    var items = await AddSearchItemsOffUiAsync(Array.Empty<object>(), CurrentTreeView.Type, searchClass);

                    if (IsClosing || _searchId != searchClass.SearchId)
                    {
                        return;
                    }

                    isFinished = items == null;
                    if (!isFinished && items.Count > 0 && !searchClass.Cancelled)
                    {
                        AddItemsToListView(items, searchClass, false, true);
                    }
                }

                // An end signal from the add path stops here without sorting or status updates,
                // only unfreezing the list.
                if (isFinished)
                {
                    _isSearchProcessing = false;
                    this.InvokeIfNeeded(() =>
                    {
                        UnfreezeListForSearch();
                    });

                    return;
                }

                if (e.FoldersCount > 0 && ExplorerFilesList.Visible)
                {
                    // Only minutes and seconds of the elapsed time are shown, so 1 h 2 min 5 s
                    // prints as [02:05].
                    var message = string.Format("Find {0} files in {1} directories [{2:00}:{3:00}]", searchClass.FoundFiles.Count, e.FoldersCount, e.ElapsedTime.Minutes, e.ElapsedTime.Seconds);
                    this.InvokeIfNeeded(() =>
                    {
                        StatusDataPanel.UpdateSearchBoost(message);
                    });
                }

                await WaitForSearchBatchesAsync(searchClass);

                if (IsClosing || _searchId != searchClass.SearchId)
                {
                    return;
                }

                // Sorting, the count update and unfreezing run together on the UI thread after all
                // batches finish, so the sort sees the complete result set.
                this.InvokeIfNeeded(() =>
                {
                    // ReSharper disable once AccessToDisposedClosure
                    SortExplorerPathItems(searchClass.SortType);
                    // ReSharper disable once AccessToDisposedClosure
                    StatusDataPanel.UpdateObjectCountGridStatus(CurrentList);
                    UnfreezeListForSearch();
                });
            }
            catch (Exception exception)
            {
                _isSearchProcessing = false;
                Logging.Instance.Error(exception);
                this.InvokeIfNeeded(() =>
                {
                    UnfreezeListForSearch();
                });
            }
        }

        private struct SearchAsset
        {
            public string Path;
            public FileFindData? Data;
        }
    }
}
