using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Finder;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using Prinotix.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager
{
  using Resources = Prinotix.Manager.Localization.Properties.Resources;

  public sealed partial class MainForm
  {
    #region Search
    private void AfterSearchComplete()
    {
      this.InvokeIfNeeded(() =>
      {
        if (ExplorerFilesList.SortColumn != null)
        {
          // Remember the visible selected item before sorting
          ListViewItem selectedItem = null;
          if (ExplorerFilesList.SelectedIndices.Count > 0)
          {
            var visible = ExplorerFilesList.GetVisibleItems();
            selectedItem = visible?.FirstOrDefault(item => item.Selected);
          }

          var sortColumn = ExplorerFilesList.SortColumn;

          var sortColumnForComparer = sortColumn;
          // At 20000 or more results (found or already listed), a Name, Extension or Size sort is
          // handed to the first SizeInt or Type column found, and the remembered SortColumn stays
          // as the user chose it; without such a column the chosen one is used.
          if (_totalSearchResult >= 20000
              || ExplorerFilesList.Items.Count >= 20000)
          {
            switch (sortColumn.ColumnType)
            {
              case ListColumnType.Name:
              case ListColumnType.Extension:
              case ListColumnType.Size:
                foreach (ListViewColumn column in ExplorerFilesList.Columns)
                {
                  if (column.ColumnType == ListColumnType.SizeInt || column.ColumnType == ListColumnType.Type)
                  {
                    sortColumnForComparer = column;
                    break;
                  }
                }
                break;
              default:
                break;
            }
          }
          // Cleared before Items.Sort so that ExplorerFilesList_BeforeSortItems does not cancel
          // this final sort as a search still in progress.
          _isSearchProcessing = false;
          ExplorerFilesList.ListViewItemSorter = new ShellControls.ListViewComparer(sortColumnForComparer, ExplorerFilesList.Sorting);
          // The item captured above is scrolled back into view after the sort, so the user keeps
          // sight of the selection; it is read from the visible items only, so an off-screen
          // selection is not restored.
          ExplorerFilesList.Items.Sort(true);
          if (selectedItem != null)
            selectedItem.EnsureVisible();
        }

        // Cleared again because the sort block is skipped when no sort column is set.
        _isSearchProcessing = false;
        if (_isFilterItems && ExplorerFilesList.Items.Count == 0)
          resetFiltersLabel.Show();
        else
          resetFiltersLabel.Hide();

        RefreshEmbeddingFiltersForCurrentItems();
        Proxy.Logging.Instance.Debug($"AfterSearchComplete: calling RefreshSimilaritySort (Items={ExplorerFilesList.Items.Count})");
        Commands.FilterSimilarObjects.RefreshSimilaritySort(ExplorerFilesList);
        ExplorerFilesList.InvalidateDelay(false, 250);

        // Defer heavy post-search work so the ListView can start painting immediately.
        if (ExplorerFilesList.Items.Count > 0)
        {
          // Posted to the message queue so this delegate returns and the list paints first; status
          // data and classification only run when there is at least one item.
          this.BeginInvoke(new Action(() =>
          {
            StatusDataPanel.UpdateData();

            StartClassification();
          }));
        }
      });

      //  After the search is complete, check the selection of files
      //  and try to find the latest versions
      StartShownFilesVerification();
    }
    #endregion

    #region SubItems
    /// <summary>
    /// Only runs for the materials category, or when no tree view is set, and not while closing.
    /// Each item gets a full row of empty subitems: Type holds the localized material name and
    /// CustomNumeric holds the position i, so sorting on that column restores insertion order.
    /// </summary>
    private void SetupMatSubItems(IList<ListItemBase> items)
    {
      // Every item is cast to MaterialListItem, so the list must contain only material items when
      // this passes.
      if ((CurrentTreeView != null &&
           CurrentTreeView.Type != AssetCategory.Materials) ||
           IsClosing) return;
      for (var i = 0; i < items.Count; i++)
      {
        var item = items[i];
        var array = new string[ExplorerFilesList.Columns.Count];
        array[0] = string.Empty;
        array[1] = string.Empty;
        array[ExplorerFilesList.Columns["Type"].Index] = ((MaterialListItem)item).MaterialInfo.Localizedname;
        array[ExplorerFilesList.Columns["CustomNumeric"].Index] = i.ToString();
        item.SubItems.AddRange(array);
      }
    }
    #endregion

    #region ExplorerFilesList
    /// <summary>
    /// Adds a batch from one search. A batch whose SearchId no longer matches the current search,
    /// or whose search was cancelled, is not inserted.
    /// </summary>
    private void InsertToListView(List<ListItemBase> items, SearchTree searchClass)
    {
      if (items.Count == 0 || IsClosing || _searchId == Guid.Empty) return;
      if (_searchId == searchClass.SearchId && _searchId != Guid.Empty && !searchClass.Cancelled)
      {
        try
        {
          var existingItems = ExplorerFilesList.InsertItems(items, false, true, false);

          if (IsClosing)
            return;

          // The search may be replaced while InsertItems runs; items that were just added for the
          // old search are then removed again so results from two searches never mix.
          if (_searchId != searchClass.SearchId)
          {
            if (existingItems.Count > 0)
            {
              //remove concurrented items
              ExplorerFilesList.BeginUpdate();
              ExplorerFilesList.SuspendDrawing();

              foreach (var itemBase in existingItems)
                itemBase.Remove();

              existingItems.Clear();

              ExplorerFilesList.ResumeDrawing(false);
              ExplorerFilesList.EndUpdate();
            }
            return;
          }

          // RestoreSelection itself skips when the list already holds more than ADD_FILES_PORTION
          // items, so only early batches can restore the earlier selection.
          RestoreSelection();
          //При большом количестве в результат поиска, ограничиваем его до 50к
          if (ExplorerFilesList.Items.Count >= 50000)
          {
            // The search is stopped once 50000 items are listed; the lock keeps
            // _explorerSearchClass from being swapped while Stop is called.
            lock (_lockObject)
            {
              _explorerSearchClass?.Stop();
            }
          }

          // Columns are fitted once per search, on the first non-thumbnail batch; _fitColumns
          // stops later batches from refitting and moving columns the user is viewing.
          if ((ExplorerFilesList.View != ListViewType.Thumbnail) && !_fitColumns && ExplorerFilesList.Items.Count > 0)
          {
            _fitColumns = true;
            ExplorerFilesList.FitColumns(false);
          }

          if (existingItems.Count > 0)
            ExplorerFilesList.StartCacheItems(existingItems);
          // Don't freeze list during search — user needs to see/scroll results.
          if (ExplorerFilesList.Items.Count > 0)
          {
            UnfreezeListForSearch();
          }
        }
        finally
        {
          // Repaint is delayed in the finally block so the list is refreshed even if insertion
          // throws or returns early.
          ExplorerFilesList.InvalidateDelay(false, ADD_FILES_PORTION);
        }
      }

      if (ExplorerFilesList.Items.Count > 0)
      {
        UpdateResetFilters();
      }
    }

    private void RestoreSelection()
    {
      if (ExplorerFilesList == null || CurrentCategoryInfo == null || ExplorerFilesList.CurrentNode == null)
        return;
      // The earlier selection is not reapplied while a label is being edited, when the user has
      // already selected something, or once the list is large.
      if (ExplorerFilesList.LabelEdit || ExplorerFilesList.SelectedIndices.Count > 0 || ExplorerFilesList.Items.Count > ADD_FILES_PORTION)
        return;
      var history = CurrentCategoryInfo.History;
      if (history?.LastPath.SelectedNames == null || history.LastPath.SelectedNames.Length == 0)
        return;
      // History is only applied when the list still shows the same path it was saved for.
      if (AssetPath.IsPathEquals(ExplorerFilesList.CurrentNode.Name, history.LastPath.ShellPath))
      {
        History.RestoreSelection(ExplorerFilesList, history.LastPath, true);
      }
    }

    /// <summary>
    /// Decides whether a sort may run while search results are still arriving. ForceSort, set only
    /// around a sort menu click, always lets the sort through; DisableSort otherwise blocks every
    /// sort.
    /// </summary>
    private void ExplorerFilesList_BeforeSortItems(object sender, BeforeSortItemsEventArgs e)
    {
      // --- ForceSort / DisableSort: manual column click overrides everything ---
      if (Commands.FindSimilarObjects.ForceSort)
      {
        Proxy.Logging.Instance.Debug($"BeforeSortItems: ForceSort pass-through");
        e.Cancel = false;
        return;
      }
      if (Commands.FindSimilarObjects.DisableSort)
      {
        e.Cancel = true;
        return;
      }

      var isSearchBusy = false;
      if (_explorerSearchClass != null)
      {
        lock (_lockObject)
        {
          e.Cancel = _explorerSearchClass.IsBusy || _isSearchProcessing;
          isSearchBusy = _explorerSearchClass.IsBusy || _isSearchProcessing;
          // When the search reports idle but fewer items are listed than were found, batches may
          // still be on their way, so the search counts as busy while all items, filtered ones
          // included, are short of the total.
          if (!isSearchBusy && ExplorerFilesList.Items.Count < _totalSearchResult && !SearchResultsArrived())
          {
            isSearchBusy = ExplorerFilesList.GetAllItems(false).Count() < _totalSearchResult;
          }
          if (!e.RestoreSelection)
          {
            e.RestoreSelection = isSearchBusy;
          }
        }
      }
      // With Result mode a cancelled sort still falls through to the checks below, which can allow
      // it again for search and library nodes; the other two modes keep the cancel.
      if (e.Cancel || ExplorerFilesList.SortColumn == null || ExplorerFilesList.ListViewItemSorter == null)
      {
        lastSortUpdate = Environment.TickCount;
        switch (PluginContext.Config.Explorer.SearchSortMode)
        {
          case SearchSort.Result:
            break;
          case SearchSort.SearchContinuous:
            return;
          case SearchSort.Disabled:
            return;
        }
      }

      var sortElapsed = Environment.TickCount - lastSortUpdate;
      if (_totalSearchResult > 0)
      {
        var count = ExplorerFilesList.Items.Count;
        if (count < _totalSearchResult)
          count = ExplorerFilesList.GetAllItems(false).Count();

        // While results are incomplete, sorts are throttled to one per TIME_SORT interval measured
        // from lastSortUpdate.
        if (count < _totalSearchResult && !SearchResultsArrived())
        {
          if (sortElapsed < TIME_SORT)
          {
            e.Cancel = true;
            return; // Throttle window still active — bail.
          }
        }
        else
        {
          // A sort that comes soon after the previous one keeps the selection, so a quick repeat
          // does not lose it.
          if (!e.RestoreSelection && sortElapsed < FILTER_REDRAW_MS)
          {
            e.RestoreSelection = true;
          }
        }
      }
      if (ExplorerFilesList.CurrentNode != null)
      {
        if (ExplorerFilesList.CurrentNode.Flags.HasFlag(NodeFlags.Search) || ExplorerFilesList.CurrentNode.Flags.HasFlag(NodeFlags.AssetLibrary))
        {
          switch (PluginContext.Config.Explorer.SearchSortMode)
          {
            case SearchSort.Result:
              e.Cancel = false;
              break;
            case SearchSort.SearchContinuous:
              var items = ExplorerFilesList.GetAllItems(false);
              // Continuous mode allows the sort only once every found item is listed or nothing
              // more is arriving.
              e.Cancel = items.Count() < _totalSearchResult && !SearchResultsArrived();
              break;
            case SearchSort.Disabled:
              e.Cancel = isSearchBusy || sortElapsed < TIME_SORT;
              break;
          }
        }
      }

      if (!e.Cancel)
      {
        // Log foreign sorter assignments (semantic search comparer)
        if (Commands.FilterSimilarObjects.TextQueryVector != null
            || Commands.FilterSimilarObjects.QuerySources != null)
        {
          Proxy.Logging.Instance.Debug($"BeforeSortItems: FOREIGN sort allowed, sorter={ExplorerFilesList.ListViewItemSorter?.GetType().Name ?? "null"}");
        }
      }

      ExplorerFilesList.LabelEdit = false;
      var sortColumn = ExplorerFilesList.SortColumn?.ColumnType;
      // Only these column types move the throttle timestamp, so other sorts do not delay the next
      // throttled one.
      if (sortColumn == ListColumnType.Name ||
          sortColumn == ListColumnType.Extension ||
          sortColumn == ListColumnType.Size)
      {
        lastSortUpdate = Environment.TickCount;
      }
    }

    /// <summary>
    /// True only when search processing has ended, the searcher is missing, disposed or idle, and
    /// no batch for the current search id is still in flight.
    /// </summary>
    private bool SearchResultsArrived()
    {
      if (_isSearchProcessing)
        return false;
      lock (_lockObject)
      {
        if (_explorerSearchClass != null
            && !_explorerSearchClass.Disposed
            && _explorerSearchClass.IsBusy) return false;
      }
      return !HasSearchBatchesInFlight(_searchId);
    }
    #endregion

    #region Controls

    internal override ToolStripTrackBar ImageSizeSlider
    {
      get
      {
        if (_imageSizeSlider != null)
          return _imageSizeSlider;
        // Range 128 to 512 with steps of 16 and 32; the value is written straight to ImageSize, so
        // it is used as the thumbnail size.
        var trackBarWidth = 110;
        _imageSizeSlider = new ToolStripTrackBar
        {
          AutoSize = false,
          Name = @"ImageSizeSlider",
          Overflow = ToolStripItemOverflow.Never,
          Size = new Size(trackBarWidth, 18),
          LargeChange = 32,
          Maximum = 512,
          Minimum = 128,
          SmallChange = 16,
          TickFrequency = 64,
          TickStyle = TickStyle.None,
          Alignment = ToolStripItemAlignment.Right
        };
        _imageSizeSlider.ValueChanged += ImageSizeSlider_ValueCompleteChanged;
        return _imageSizeSlider;
      }
    }

    private void ImageSizeSlider_ValueCompleteChanged(object sender, EventArgs e)
    {
      // Details view has no thumbnails, so the size is left alone there; the slider is also
      // disabled for that view.
      if (CurrentList.View != ListViewType.Details)
        CurrentList.ImageSize = ImageSizeSlider.Value;
    }

    internal override ToolStripDropDownButton SortItemsButton => sortToolStripItemsButton;

    internal override ToolStripSplitButton ViewStyleButton
    {
      get
      {
        if (_viewStyleButton == null)
          _viewStyleButton = MakeViewStyleButton();
        return _viewStyleButton;
      }
    }

    private ToolStripItem[] ViewStyleButtons
    {
      get
      {
        // Building the button also fills _viewStyleButtons, which is why this getter calls
        // MakeViewStyleButton; it returns null if _viewStyleButton already exists while the array
        // was never built.
        if (_viewStyleButtons == null)
          _viewStyleButton = MakeViewStyleButton();
        return _viewStyleButtons;
      }
    }

    private ToolStripSplitButtonEx MakeViewStyleButton()
    {
      if (_viewStyleButton != null)
        return _viewStyleButton;
      var toolStripMenuThumbnail = new ToolStripMenuItem();
      var toolStripMenuDetails = new ToolStripMenuItem();
      var toolStripMenuThumbnailDetails = new ToolStripMenuItem();
      // The array order, Details, ThumbnailsDetails, Thumbnail, matches the drop-down order, which
      // ViewStyle_Click cycles through.
      _viewStyleButtons = new ToolStripItem[]{toolStripMenuDetails, toolStripMenuThumbnailDetails, toolStripMenuThumbnail};
      toolStripMenuThumbnail.CheckOnClick = false;
      toolStripMenuThumbnail.Image = ImageResources.view_thumb;
      toolStripMenuThumbnail.ImageScaling = ToolStripItemImageScaling.None;
      toolStripMenuThumbnail.Name = @"ThumbnailsButton";
      toolStripMenuThumbnail.ShortcutKeys = Keys.F12;
      toolStripMenuThumbnail.Size = new Size(212, 28);
      toolStripMenuThumbnail.Text = Resources.InitCommonControls_Thumbnails;
      toolStripMenuThumbnail.Tag = ListViewType.Thumbnail;
      //
      // toolStripMenuDetails
      //
      toolStripMenuDetails.CheckOnClick = false;
      toolStripMenuDetails.Image = ImageResources.view_details;
      toolStripMenuDetails.ImageScaling = ToolStripItemImageScaling.None;
      toolStripMenuDetails.Name = @"DetailsButton";
      toolStripMenuDetails.ShortcutKeys = Keys.F10;
      toolStripMenuDetails.Size = new Size(212, 28);
      toolStripMenuDetails.Text = Resources.InitCommonControls_Details;
      toolStripMenuDetails.Tag = ListViewType.Details;
      //
      // ToolStripMenuThumbnailDetails
      //
      toolStripMenuThumbnailDetails.CheckOnClick = false;
      toolStripMenuThumbnailDetails.Image = ImageResources.view_details_thumb;
      toolStripMenuThumbnailDetails.ImageScaling = ToolStripItemImageScaling.None;
      toolStripMenuThumbnailDetails.Name = @"ThumbnailsDetailsButton";
      toolStripMenuThumbnailDetails.ShortcutKeys = Keys.F11;
      toolStripMenuThumbnailDetails.Size = new Size(212, 28);
      toolStripMenuThumbnailDetails.Text = Resources.InitCommonControls_ThumbnailsDetails;
      toolStripMenuThumbnailDetails.Tag = ListViewType.ThumbnailsDetails;

      var toolStripSplitButtonAlignItemsStyle = new ToolStripSplitButtonEx
      {
        DefaultItem = toolStripMenuThumbnail,
        DisplayStyle = ToolStripItemDisplayStyle.Image,
        Image = ImageResources.view_thumb,
        ImageScaling = ToolStripItemImageScaling.None,
        ImageTransparentColor = Color.Magenta,
        Name = @"ViewStyle",
        Size = new Size(37, 28),
        Margin = new Padding(4, 2, 1, 2),
        Text = @"Change View",
        Alignment = ToolStripItemAlignment.Right
      };
      toolStripSplitButtonAlignItemsStyle.DropDownItems.AddRange(new ToolStripItem[] {
        toolStripMenuDetails,
        toolStripMenuThumbnailDetails,
        toolStripMenuThumbnail});
      toolTip1.SetToolTip(toolStripSplitButtonAlignItemsStyle);
      toolStripSplitButtonAlignItemsStyle.ButtonClick += ViewStyle_Click;
      toolStripSplitButtonAlignItemsStyle.DropDownItemClicked += ViewItemItemClicked;
      toolStripSplitButtonAlignItemsStyle.DropDownOpening += ViewStyle_DropDownOpening;
      return toolStripSplitButtonAlignItemsStyle;
    }

    private void ViewItemItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      CurrentList.BeginUpdate();
      CurrentList.ShowItemToolTips = !Equals(e.ClickedItem.Tag, ListViewType.ThumbnailsDetails) && PluginContext.Config.Interface.ShowListViewToolTips;
      // Each item's Tag must hold a ListViewType; the cast fails for any other value. Tooltips are
      // turned off in the combined view whatever the setting says.
      CurrentList.View = (ListViewType)e.ClickedItem.Tag;
      CurrentList.EndUpdate();
      CurrentList.FitColumns(false);
      CurrentList.Select();
      CurrentList.Refresh();
      ImageSizeSlider.Enabled = CurrentList.View != ListViewType.Details;
      ViewStyleButton.DefaultItem = e.ClickedItem;
      ViewStyleButton.Image = e.ClickedItem.Image;
    }

    private void ViewStyle_Click(object sender, EventArgs e)
    {
      if (Plugin == Product.Plugin.Navigator)
        return;
      // The items are added again first, so the drop-down is complete before the next view is
      // chosen; after the last entry the cycle returns to the first.
      ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
      var currentIndex = ViewStyleButton.DropDownItems.IndexOf(ViewStyleButton.DefaultItem);
      var index = (currentIndex == ViewStyleButton.DropDownItems.Count - 1) ? 0 : currentIndex + 1;
      ViewStyleButton.DropDownItems[index].PerformClick();
    }

    private void ViewStyle_DropDownOpening(object sender, EventArgs e)
    {
      if (Plugin != Product.Plugin.Navigator)
        ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
    }

    private void SortItemsButton_DropDownOpening(object sender, EventArgs e)
    {
      if (CurrentList == ExplorerFilesList)
      {
        if (CurrentTreeView == null || ExplorerFilesList == null) return;

        // Materials have no size, date or folder sort; the folder sort appears only for
        // favourites, search and library nodes.
        sortBySizeToolStripMenuItem.Visible = CurrentTreeView.Type != AssetCategory.Materials;
        if (CurrentTreeView.Type == AssetCategory.Materials)
          sortByDateModifiedToolStripMenuItem.Visible = sortByFolderToolStripMenuItem.Visible = false;
        else
        {
          if (ExplorerFilesList.CurrentNode != null && (ExplorerFilesList.CurrentNode is Favorites || ExplorerFilesList.CurrentNode.Flags
                .HasAnyEnum(NodeFlags.Search, NodeFlags.AssetLibrary)))
            sortByFolderToolStripMenuItem.Visible = true;
          else
            sortByFolderToolStripMenuItem.Visible = false;
        }
        if (CurrentTreeView.Type == AssetCategory.Materials)
        {
          sortByTypeToolStripMenuItem.Text = Resources.InitCommonControls_MaterialType;
          sortMaterialsByDefaultToolStripMenuItem.Visible = true;
        }
        else
        {
          sortByDateModifiedToolStripMenuItem.Visible =
            sortByTypeToolStripMenuItem.Visible =
            sortByNameToolStripMenuItem.Visible = true;
          sortMaterialsByDefaultToolStripMenuItem.Visible = false;
          sortByTypeToolStripMenuItem.Text = Resources.InitCommonControls_FileType;
        }
      }
      else
      {
        sortBySizeToolStripMenuItem.Visible =
          sortByTypeToolStripMenuItem.Visible =
            sortByNameToolStripMenuItem.Visible = true;
        sortByDateModifiedToolStripMenuItem.Visible =
        sortMaterialsByDefaultToolStripMenuItem.Visible = false;
      }
      // The search sort modes apply only to file search in non-material categories.
      sortSearchSeparator.Visible =
        sortSearchResult.Visible =
        sortSearchContinuous.Visible =
          sortSearchFinalOnly.Visible =
            sortSearchDisabled.Visible =
              CurrentList == ExplorerFilesList && CurrentTreeView != null && CurrentTreeView.Type != AssetCategory.Materials;
      var sortColumnType = CurrentList.SortColumn?.ColumnType;
      foreach (var item in SortItemsButton.DropDownItems)
      {
        if (item is ToolStripMenuItem button)
        {
          if (button.Tag is ListColumnType listColumnType)
          {
            if (CurrentList.SortColumn != null)
            {
              // Only the entry for the active column gets an arrow showing the direction; the
              // materials default entry uses a check mark instead.
              var equals = button.Tag.Equals(sortColumnType);
              if (button == sortMaterialsByDefaultToolStripMenuItem)
              {
                button.Checked = equals;
              }
              else if (equals)
              {
                if (CurrentList.Sorting == SortOrder.Ascending)
                  button.Image = ImageResources.sort_asc;
                else
                  button.Image = ImageResources.sort_desc;
              }
              else
              {
                button.Image = null;
              }
            }
          }
          else if (button.Tag is SearchSort searchSort)
          {
            var searchMode = PluginContext.Config.Explorer.SearchSortMode;
            button.Checked = button.Tag.Equals(searchMode);
          }
        }
      }
    }

    private void SortItemsButton_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      if (e.ClickedItem.Tag == null) return;

      // Reset DisableSort — manual sort click overrides "Disable during search"
      Prinotix.Manager.Commands.FindSimilarObjects.DisableSort = false;

      if (e.ClickedItem.Tag is ListColumnType columnType)
      {
        SortOrder sortOrder;
        // Clicking the active column reverses the direction; another column keeps the current
        // direction, and None becomes Ascending.
        if (CurrentList.SortColumn != null && CurrentList.SortColumn.ColumnType.Equals(columnType))
        {
          if (CurrentList.Sorting == SortOrder.Descending)
            sortOrder = SortOrder.Ascending;
          else
            sortOrder = SortOrder.Descending;
        }
        else
        {
          sortOrder = CurrentList.Sorting;
        }

        if (sortOrder == SortOrder.None)
          sortOrder = SortOrder.Ascending;

        if (columnType != ListColumnType.None)
        {
          // Bypass SearchContinuous cancel guard (SearchResultsArrived → cancel → revert)
          Commands.FindSimilarObjects.ForceSort = true;
          try
          {
            CurrentList.SortByColumnType(columnType, sortOrder);
          }
          finally
          {
            // Reset in finally so a throwing sort cannot leave every later sort forced through.
            Commands.FindSimilarObjects.ForceSort = false;
          }
        }

        var text = $"Sort ({e.ClickedItem.Text}/{sortOrder})";
        SortItemsButton.ToolTipText = text;
      }
      else if (e.ClickedItem.Tag is SearchSort searchSort)
      {
        PluginContext.Config.Explorer.SearchSortMode = searchSort;
      }
    }

    private void SortItemsButton_MouseEnter(object sender, EventArgs e)
    {
      if (CurrentList.SortColumn == null) return;

      var sortColumnType = CurrentList.SortColumn.ColumnType;

      string sortColumnText;
      switch (sortColumnType)
      {
        // SizeInt is shown as Name because large result lists sort by name through that column.
        case ListColumnType.SizeInt:
          sortColumnText = "Name";
          break;
        case ListColumnType.Material:
          sortColumnText = "Default";
          break;
        default:
          sortColumnText = sortColumnType.ToString();
          break;
      }
      var text = $"Sort ({sortColumnText}/{CurrentList.Sorting})";
      // The tooltip is only reshown when its text changes, so moving the mouse over the button
      // does not make it flicker.
      if (text.Equals(SortItemsButton.Tag))
        return;
      SortItemsButton.ToolTipText = text;
      SortItemsButton.Tag = text;
      toolTip1.SetToolTip(SortItemsButton);
      toolTip1.Hide();
      toolTip1.Show(SortItemsButton);
    }

    private void UpdateViewStyleButton()
    {
      ImageSizeSlider.Enabled = CurrentList.View != ListViewType.Details;
      if (ViewStyleButton == null) return;
      // First throws when no entry's Tag equals the current view, so every ListViewType in use
      // needs a matching entry.
      var viewItem = ViewStyleButtons.First(item => item.Tag.Equals(CurrentList.View));
      ViewStyleButton.DefaultItem = viewItem;
      ViewStyleButton.Image = viewItem.Image;
    }

    internal override void SetAssetViewerList(ListViewBase list)
    {
      _assetViewerList = list;
    }

    internal override void ResetAssetViewerList()
    {
      if (_assetViewerList == null)
        return;

      _assetViewerList = null;
      // The viewer is told to clear only when its process is still running.
      if (_assetViewerProcess != null && !_assetViewerProcess.HasExited)
        SendImage(null, string.Empty, AssetViewerShow.Unstatable);
    }

    #endregion Controls
  }
}
