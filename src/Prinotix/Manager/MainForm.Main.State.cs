using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;
using Prinotix.Proxy;
using VelroRen.Core.Types;

namespace Prinotix.Manager;

/// <summary>
/// The main window's members that its catalogue listener, category trees and navigation bar call:
/// removing what other clients deleted, refreshing categories and the recent node, the window's
/// busy state.
/// </summary>
public sealed partial class MainForm
{
    /// <summary>Whether the window waits for nothing (no search, no filter pass, no list refill).</summary>
    private enum UIState
    {
        Idle,
        Busy
    }

    private readonly struct UiStatus
    {
        public UiStatus(UIState globalState) => GlobalState = globalState;

        public UIState GlobalState { get; }
    }

    /// <summary>The window's state as the catalogue listener sees it.</summary>
    private UiStatus UI_State => new UiStatus(IsBusy ? UIState.Busy : UIState.Idle);

    /// <summary>A search, a filter pass or a list refill is running.</summary>
    private bool IsBusy => IsSearching || IsApplyingFilters || (ExplorerFilesList?.InUpdateMode ?? false);

    /// <summary>Whether the window was busy when the listener last asked (its changes then wait for the next report).</summary>
    private bool IS_Busy;

    /// <summary>The window leaves its busy look: the progress ends and the list paints again.</summary>
    private void SetUI_Ready(string message)
    {
        StatusDataPanel?.ResetProgress();
        if (message != null)
            StatusDataPanel?.SetStatusText(message);
        ExplorerFilesList?.ResumeDrawing(false);
    }

    /// <summary>The AI categories read from the catalogue go into the category trees that are not being edited.</summary>
    private void TreeSelect(Dictionary<DbCategory, DataTable> relations)
    {
        using var args = new DataBaseListener.AiCategoriesChangedEventArgs();
        foreach (var relation in relations)
            args.Categories[relation.Key] = relation.Value;
        var state = new AiCategoriesState { owner = this, sender = PluginContext.DataBase?.DbListener, e = args };
        state.ApplyAiCategories();
    }

    /// <summary>Folders and favourites another client deleted leave the trees and the list (DbChangesState's removals).</summary>
    private void UnStageDeleted(HashSet<long> deletedDirectories, HashSet<long> deletedIndexes)
    {
        var changes = new DbChangesState { owner = this, deletedDirectories = deletedDirectories, deletedIndexes = deletedIndexes };
        if (deletedDirectories != null)
            changes.RemoveDeletedDirectories();
        if (deletedIndexes != null)
            changes.RemoveDeletedFiles();
    }

    /// <summary>Materials another client deleted leave the shown favourites (DbChangesState's removal).</summary>
    private void DeleteFavoriteMaterialItems(HashSet<long> deletedMaterials) =>
        new DbChangesState { owner = this, deletedMaterials = deletedMaterials }.RemoveDeletedMaterials();

    /// <summary>The category tree of the kind of asset is read again (DbChangesState's reset of the tree).</summary>
    private void UpdateCategory(AssetCategory category)
    {
        if (CategoryInfoDictionary.ContainsKey(category))
            new DbChangesState { owner = this }.ResetCategoryTree(category);
    }

    /// <summary>The category tree's recent assets node shows what was used last.</summary>
    private void InitRecentAssetsNode()
    {
        var tree = CurrentCategoryInfo?.CatTreeView;
        if (tree != null && !tree.IsDisposed)
            RefreshRecentNode(tree);
    }

    /// <summary>
    /// The status panel's category section is built again from the shown items; with
    /// <paramref name="updateFilterData"/> the category filters are applied anew.
    /// </summary>
    private void UpdateFilterCategories(bool updateFilterData)
    {
        var items = ExplorerFilesList?.GetAllItems(true).ToArray();
        if (items != null)
            StatusDataPanel?.UpdateData(items, StatusData.StatusPanel.Categories, false);
        if (updateFilterData && PluginContext.Config.AssetFilters.IsFilterCategories())
            ApplyFilters();
    }

    /// <summary>The address box shows the list's folder again (after it was renamed or moved).</summary>
    private void RefreshNavigationPanel()
    {
        ExplorerNavigationPanel?.AddressComboBox.UpdateNode(ExplorerFilesList?.CurrentNode);
        ExplorerNavigationPanel?.UpdateSearchPlaceholder();
    }

    /// <summary>The bars follow the list after a search: the search button, the placeholder, the counts.</summary>
    private void UpdateControlsAppearance()
    {
        if (ExplorerNavigationPanel == null || ExplorerFilesList == null)
            return;
        ExplorerNavigationPanel.SearchButton.Checked = ExplorerFilesList.CurrentNode?.Flags.HasFlag(NodeFlags.SearchResults) == true;
        ExplorerNavigationPanel.UpdateSearchPlaceholder();
        StatusDataPanel?.UpdateObjectCountGridStatus(ExplorerFilesList);
    }

    /// <summary>The navigation bar keeps its height, and the tree settings panel its place, after the window was laid out anew.</summary>
    private void FixUiElementsSize()
    {
        if (ExplorerNavigationPanel == null || ExplorerNavigationPanel.IsDisposed)
            return;
        ExplorerNavigationPanel.PerformLayout();
        ExplorerNavigationPanel.Height = Math.Max(ExplorerNavigationPanel.AddressComboBox.Height, ExplorerNavigationPanel.SearchButton.Height) + 4;
        treeSettingsPanel?.PerformLayout();
    }

    private void ExplorerNavigationPanel_SizeChanged(object sender, EventArgs e) => FixUiElementsSize();

    /// <summary>
    /// The tree's "add folder" link: the tree's Add folder command (a new catalogue in the category trees) runs on
    /// that tree.
    /// </summary>
    private void NewFolderCreateHandling(FolderBase selectedNode, AssetCategory treeType)
    {
        var tree = CategoryInfoDictionary.TryGetValue(treeType, out var info) ? info.ActiveTreeView : CurrentTreeView;
        if (tree != null && selectedNode != null && selectedNode.TreeView == tree)
            tree.SelectedNode = selectedNode;
        var name = tree == CurrentCategoryInfo?.CatTreeView ? CommandNames.NewCategory : CommandNames.AddRootFolder;
        using (TreeCommandTargetState.Scope(TreeCommandTarget.Resolve(tree)))
            CommandManager.GetCommand(Plugin, name)?.Execute();
    }

    /// <summary>The number of items on the list, in the status panel.</summary>
    private void UpdateItemCounter(int count)
    {
        StatusDataPanel?.UpdateObjectCountGridStatus(ExplorerFilesList);
        lblIndexing.Tag = count;
    }

    /// <summary>The label of the list's item count ("item"/"items"); its text is the status panel's line.</summary>
    private readonly Prinotix.Forms.Label lblIndexing = new Prinotix.Forms.Label { AutoSize = true };

    /// <summary>The label shows the text, in the warning colour while filters hide some of the items.</summary>
    private void SetLabelWithWarning(Prinotix.Forms.Label label, string text)
    {
        label.Text = text;
        label.ForeColor = _isFilterItems ? Color.Orange : ColorTheme.ForeColor;
        if (label.Tag is int count && StatusDataPanel != null)
            StatusDataPanel.InfoPanelLabelText = $"{count} {text}";
    }

    /// <summary>The changes other clients made reach the window as the listener's changes do.</summary>
    private void DataBase_DataBaseChanged(object sender, DataBaseListener.DataBaseChangeEventArgs e) => DbListener_DataBaseChanged(sender, e);

    /// <summary>Every node under the nodes, depth first, the nodes themselves included.</summary>
    internal static List<ShellTreeNode> GetAllNodes(TreeNodeCollection nodes)
    {
        var all = new List<ShellTreeNode>();
        foreach (TreeNode node in nodes)
        {
            if (node is ShellTreeNode shellNode)
                all.Add(shellNode);
            all.AddRange(GetAllNodes(node.Nodes));
        }
        return all;
    }

    /// <summary>Whether the item is one of the changed rows, by its catalogue index or its path.</summary>
    internal static bool IsItemAffected(ListItemBase item, HashSet<long> updatedIds, HashSet<string> updatedPaths)
    {
        if (item is IDataBaseItem data && updatedIds != null && updatedIds.Contains(data.DbIndex))
            return true;
        return updatedPaths != null && item?.Name != null && updatedPaths.Contains(item.Name);
    }

    /// <summary>The category tree's recent node and the items the command worked on.</summary>
    private struct RecentItemsContext
    {
        public ShellTreeNode recentNode;
        public List<ListItemBase> selItems;
    }

    /// <summary>The items a command worked on.</summary>
    private struct SelectedItemsContext
    {
        public List<ListItemBase> selItems;
    }

    /// <summary>The materials filed under the node, in their order.</summary>
    private List<MatItemData> GetMaterialItems(ShellTreeNode node)
    {
        var result = new List<MatItemData>();
        if (!(node is FolderBase folder) || folder.DbIndex <= 0)
            return result;
        var connector = PluginContext.DataBase.GetDbService().DbConnector;
        var parameters = new List<System.Data.Common.DbParameter> { connector.GetDbParameter("@parent", folder.DbIndex) };
        using var table = connector.GetTable(
            $"SELECT {Column.ID}, {Column.MaterialDataId}, {Column.ParentMaterialId}, {Column.ListIndex} FROM {Tables.material} " +
            $"WHERE {Column.ParentId}=@parent ORDER BY {Column.ListIndex}", parameters);
        if (table == null)
            return result;
        foreach (DataRow row in table.Rows)
        {
            long id = Convert.ToInt64(row[0]);
            result.Add(new MatItemData
            {
                MatID = id,
                MatDbIndex = id,
                MaterialDataId = row[1] is DBNull ? 0 : Convert.ToInt64(row[1]),
                ParentDbIndex = row[2] is DBNull ? 0 : Convert.ToInt64(row[2]),
                ListIndex = row[3] is DBNull ? 0 : Convert.ToInt64(row[3]),
            });
        }
        return result;
    }
}
