using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;

namespace Prinotix.Manager;

/// <summary>
/// The main window's members that its search, its filter pass and the drops of archives call.
/// </summary>
public sealed partial class MainForm
{
    /// <summary>Whether the item passes the filters; its catalogue data is read first when it has none yet.</summary>
    private bool ComputeFilterVisibleCached(Configuration config, TreeDataBase dataBase, FilterMetaCacheCollector metaCache, ShellTreeNode node, ListItemBase item)
    {
        if (item == null || IsClosing)
            return false;
        if (dataBase != null && item is IDataBaseItem && item.ItemDataIfCreated?.IsInit != true)
            PrepareItemsForFilter(new List<ListItemBase> { item });
        return metaCache.IsVisible(item).visible;
    }

    /// <summary>
    /// The list shows the folder's items except those the filters hide; the hidden ones stay with the
    /// folder and come back when the filters let them through.
    /// </summary>
    private void ApplyFilterColorsBatch(IEnumerable<ListViewItem> hidden)
    {
        var list = ExplorerFilesList;
        if (list == null || list.IsDisposed)
            return;
        var hide = new HashSet<ListViewItem>(hidden);
        list.BeginUpdate();
        try
        {
            foreach (var item in list.ListItemsAll.Where(hide.Contains))
                list.Items.Remove(item);
            list.AddItems(list.ListItemsImages.Where(item => !hide.Contains(item) && item.ListView == null).ToList(), false);
        }
        finally
        {
            list.EndUpdate();
        }
    }

    /// <summary>The status panel, which counts the list's items after a filter pass.</summary>
    private StatusData StatusImageCountPanel => StatusDataPanel;

    /// <summary>
    /// A search over the subfolders of the shown folder adds the files it finds to the folder's own, which the list
    /// keeps showing (a search's results would take their place, and its folder the address box's).
    /// </summary>
    private void DisplaySubdirectories_FoundItemsHandler(object sender, AddItemsEventArgs e)
    {
        var searchClass = (SearchTree)sender;
        this.InvokeIfNeeded(() =>
        {
            if (IsClosing || searchClass.Cancelled || _searchId != searchClass.SearchId || ExplorerFilesList != CurrentList)
                return;
            var shown = new HashSet<string>(ExplorerFilesList.GetAllItems(false).Select(item => item.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var item in e.FoundItems.Where(found => !shown.Contains((found as ListItemBase)?.Name ?? (found as string) ?? (found is IO.WinApi.FileFindData data ? data.Path : null))))
                ProcessItem(item);
            StartThumbnailsForListItems();
        });
    }

    /// <summary>The search over the subfolders ends: what it found last joins the list, which is no longer busy.</summary>
    private void FinishDisplaySubdirs(object sender, AddItemsEventArgs e)
    {
        DisplaySubdirectories_FoundItemsHandler(sender, e);
        _isSearchProcessing = false;
        UnfreezeListForSearch();
        StatusDataPanel.StopProgress();
    }

    /// <summary>The kind of asset the results are shown as: what the search found, else what it looked for.</summary>
    private static AssetCategory GetViewAssetType(AddItemsEventArgs e, SearchTree searchClass) =>
        e.Filter != 0 ? e.Filter : searchClass.Filter;

    /// <summary>Material tiles whose upscale did not come back may ask for it again.</summary>
    private void ReattachUpscaledPreviews()
    {
        foreach (var item in ExplorerFilesList?.GetAllItems(false).OfType<MaterialListItem>() ?? Enumerable.Empty<MaterialListItem>())
        {
            if (item.UpscaleRequested && item.OriginalPreviewJpeg == null)
                item.UpscaleRequested = false;
        }
    }

    /// <summary>Whether the list can take the results (it exists and has its window).</summary>
    private bool CanAssignItemsFromFoundEvent() =>
        ExplorerFilesList != null && !ExplorerFilesList.IsDisposed && ExplorerFilesList.IsHandleCreated;

    /// <summary>The address box names the folder the search looked in; false while the bar is not there yet.</summary>
    private bool SetupNavigationPanel(SearchTree searchClass)
    {
        if (ExplorerNavigationPanel == null || !ExplorerNavigationPanel.IsHandleCreated)
            return false;
        ExplorerNavigationPanel.BreadcrumbPath = searchClass.SearchParentPath ?? string.Empty;
        ExplorerNavigationPanel.SearchButton.Checked = true;
        return true;
    }

    /// <summary>The results of a search outside the catalogue keep only the files of the kind searched for.</summary>
    private static void RemoveFileByWinSearchFilter(ref object[] results, AssetCategory filter, NodeFlags flags)
    {
        if (results == null || filter == 0 || filter == AssetCategory.Scene)
            return;
        results = results.Where(result => !(result is ListViewItem item) || ItemsFilter.FilterItem(filter, item)).ToArray();
    }

    /// <summary>
    /// Materials of the results whose library is not where the catalogue has it are looked for by name
    /// under the folder the search looked in.
    /// </summary>
    private void FindEmbeddedMatOnDisk(SearchTree searchClass)
    {
        string root = searchClass?.SearchParentPath;
        if (string.IsNullOrEmpty(root) || !Directory.Exists(root) || ExplorerFilesList == null)
            return;
        foreach (var item in ExplorerFilesList.GetAllItems(false).OfType<MaterialListItem>().Where(item => !item.ExistFile && !string.IsNullOrEmpty(item.Name)).ToList())
        {
            string found = Directory.EnumerateFiles(root, Path.GetFileName(item.Name), SearchOption.AllDirectories).FirstOrDefault();
            if (found != null)
                item.SetShell(found);
        }
    }

    /// <summary>The results are sorted once the search has ended, unless sorting during searches is off.</summary>
    private void SortExplorerPathItems(SearchSort sortType)
    {
        if (sortType == SearchSort.Disabled || ExplorerFilesList?.ListViewItemSorter == null)
            return;
        ExplorerFilesList.Sort();
    }

    /// <summary>A buffered search result joins the list.</summary>
    private void ProcessItem(object item)
    {
        ListItemBase listItem = item switch
        {
            ListItemBase existing => existing,
            string path => ExplorerFilesList.CreateListItem(path),
            IO.WinApi.FileFindData data => ExplorerFilesList.CreateListItem(data.Path),
            _ => null
        };
        if (listItem != null && listItem.ListView == null)
            ExplorerFilesList.AddItems(new List<ListItemBase> { listItem }, false);
    }

    /// <summary>The shown items' previews are loaded.</summary>
    private void StartThumbnailsForListItems() => ExplorerFilesList?.CacheThread.StartCacheVisibleItems();

    /// <summary>
    /// The items of the list get their files' data (size, dates) and their catalogue data; the items of
    /// another kind than <paramref name="category"/> keep theirs unread. With <paramref name="filter"/> the
    /// filters run again afterwards.
    /// </summary>
    private void InitFilesList(AssetCategory category, AssetCategory treeType, bool clear, bool filter)
    {
        if (clear)
            ExplorerFilesList.ClearItems();
        var items = ExplorerFilesList.GetAllItems(false)
            .Where(item => category == 0 || category == treeType || ItemsFilter.FilterItem(category, item)).ToList();
        foreach (var item in items.Where(item => !item.HasShell()))
            item.SetShell();
        PrepareItemsForFilter(items);
        if (filter)
            ApplyFilters();
    }

    /// <summary>Whether the animated previews of videos are read from the preview cache (off unless chosen).</summary>
    private readonly CheckBox ChckBox_LoadCachedVideoCheckBox = new CheckBox { Checked = false };

    /// <summary>Loads the cached animated previews of the list's items.</summary>
    private ThumbnailExecutor ThumbnailExecutor => _thumbnailExecutor ??= new ThumbnailExecutor(() => ExplorerFilesList);

    private ThumbnailExecutor _thumbnailExecutor;

    /// <summary>
    /// A file of the archive stands in the target folder already: ArchiveExtractState asks whether to overwrite it
    /// (or only when the archive's is newer), to skip it, or to cancel, for this file or all the next ones.
    /// </summary>
    private void ProcessNextTempExtractFile(ArchiveHelper.ExtractionDecision decision) =>
        this.InvokeIfNeeded(() => (_archiveExtractState ??= new ArchiveExtractState { owner = this }).AskOverwrite(decision));

    /// <summary>The overwrite questions of the drop being extracted (it records whether the user cancelled).</summary>
    private ArchiveExtractState _archiveExtractState;
}
