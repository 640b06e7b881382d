/*
 * Keeps the view state of one explorer pairing (a main tree, a category tree, their filter panels
 * and a gallery splitter) and moves it between a list view, the explorer config and a per-tree
 * history XML file. SaveSettings copies view mode, image size, selection, gallery splitter and
 * sorting out of a list view, and RestoreSettings pushes them back before navigating. History is
 * loaded from disk on first access. Save writes back entries, forward entries, the last node and
 * expanded folders as a four-element jagged PathInfo array, and Load reads that same layout by
 * index. A label-edit handler rewrites history entries when a node in the main tree is renamed.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using VelroRen.Core.Types;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Prinotix.Manager.Controls;
using Prinotix.Forms.ShellControls;
using static Prinotix.Manager.Settings.History;

namespace Prinotix.Manager
{
    public class CategoryInfo
    {
        /// <summary>
        /// One encoding serves both Save and Load, so the file is written and read without a byte
        /// order mark.
        /// </summary>
        private readonly Encoding Utf8NoBom = new UTF8Encoding(false);

        /// <summary>
        /// These are positions in the list, not names, so reselecting them only lands on the
        /// intended items if the folder lists in the same order.
        /// </summary>
        private int[] selectedIndexes;

        private History _history;

        private readonly PluginContext _property;

        /// <summary>
        /// Expanded folders read by Load. They wait here until RestoreExpandedNodes applies them,
        /// and GetExpandedPaths hands them back unchanged if they never were applied.
        /// </summary>
        private PathInfo[] _expandedPaths = Array.Empty<PathInfo>();
        private TreeviewAsset _activeTreeView;
        /// <summary>
        /// Set on the first pass through RestoreExpandedNodes, so expansion is attempted at most
        /// once per instance.
        /// </summary>
        private bool _expandedRestored;

        public readonly TreeviewAsset TreeView;
        public readonly TreeviewAsset CatTreeView;

        /// <summary>
        /// Initial image size, gallery state and sort come from the explorer config for this tree's
        /// type. Only the main tree's label edits are hooked.
        /// </summary>
        public CategoryInfo(TreeviewAsset treeView, FolderFilterPanel filterPanel, TreeviewAsset catTreeView, CategoryPanel filterPanelCategory, Prinotix.Forms.SplitContainerAdvanced splitter)
        {
            TreeView = treeView;
            CatTreeView = catTreeView;
            NodeCurrent = null;
            ListViewType = Prinotix.Forms.ListViewType.Details;
            selectedIndexes = Array.Empty<int>();
            FilterPanel = filterPanel;
            FilterPanelCategory = filterPanelCategory;
            Splitter = splitter;

            _property = PluginContext.Get(treeView.Plugin);

            ImageSize = _property.Config.Properties.Explorer.GetListImageSize(treeView.Type);
            GalleryWidth = _property.Config.Properties.Explorer.GetGalleryWidth(treeView.Type);
            GalleryOpen = _property.Config.Properties.Explorer.GetOpenGallery(treeView.Type);
            SortColumn = _property.Config.Properties.Explorer.GetSortColumn(treeView.Type);
            SortOrder = _property.Config.Properties.Explorer.GetSortOrder(treeView.Type);

            treeView.AfterLabelEdit += TreeView_AfterLabelEdit;

            // Cancelled edits and a null label leave history alone. Otherwise the first entry in
            // Back and the first in Forward whose FullPath equals the edited node's path are
            // rebuilt with the new label.
            void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
            {
                if (e.CancelEdit || e.Node == null || e.Label == null)
                {
                    return;
                }
                // Reading History here can trigger the lazy Load from disk.
                ast(History.Back);
                ast(History.Forward);

                void ast(IList<PathInfo> historyList)
                {
                    // FirstOrDefault yields the default entry when nothing matches, and the
                    // FullPath null test below rejects that case.
                    var pathInfo = historyList.FirstOrDefault(node => node.FullPath.Equals(e.Node.FullPath));

                    if (pathInfo.FullPath != null)
                    {
                        if (e.Node is ShellTreeNode node)
                        {
                            int index = historyList.IndexOf(pathInfo);
                            // The label is applied to the node before the PathInfo is built from
                            // it, so the new entry carries the new text.
                            node.Text = e.Label;

                            PathInfo info = new PathInfo(node, (TreeViewBase)e.Node.TreeView);

                            string path = string.Empty;
                            // A root node's path is just its label.
                            if (e.Node.Level == 0)
                            {
                                path = e.Label;
                            }
                            else
                            {
                                // The trailing separator plus the node's current Text is replaced
                                // by separator plus label. The $ anchors the match to the end, and
                                // Escape keeps separator and name characters literal.
                                path = Regex.Replace(e.Node.FullPath, Regex.Escape(e.Node.TreeView.PathSeparator + e.Node.Text) + "$", e.Node.TreeView.PathSeparator + e.Label);
                            }

                            info.FullPath = path;

                            // The entry is written back at its own index, so the order of back and
                            // forward navigation is unchanged.
                            historyList[index] = info;
                        }
                    }
                }
            }
        }

        public int ImageSize { get; private set; }

        internal TreeviewAsset ActiveTreeView { get => _activeTreeView ?? TreeView; set => _activeTreeView = value; }

        public ListViewType ListViewType { get; set; }

        public FolderFilterPanel FilterPanel { get; }
        public CategoryPanel FilterPanelCategory { get; }
        public Prinotix.Forms.SplitContainerAdvanced Splitter { get; private set; }

        /// <summary>
        /// RestoreSettings consults only the Materials flag: without it, a Materials tree lists all
        /// asset types.
        /// </summary>
        public AssetCategory AssetFilter = AssetCategory.Materials | AssetCategory.MaterialEditorLibrary | AssetCategory.Plugin | AssetCategory.Scene;
        public bool GalleryOpen { get; private set; }

        public int GalleryWidth { get; private set; }

        public ListColumnType SortColumn { get; private set; }

        public SortOrder SortOrder { get; private set; }

        /// <summary>
        /// On first read, Load runs and its finally block always leaves _history set. Both trees
        /// are registered with the history on every read, not only the first.
        /// </summary>
        public History History
        {
            get
            {
                if (_history == null)
                {
                    Load(GetHistoryFile(_property.Paths.Settings, TreeView));
                }

                _history?.AddTreeView(TreeView);
                _history?.AddTreeView(CatTreeView);

                return _history;
            }
        }

        public ShellTreeNode NodeCurrent { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Nothing changes if the list view has no tree. Setting IsInitialized later stops
        /// RestoreSettings from reopening the last saved folder and from restoring expanded nodes.
        /// </summary>
        public void SaveSettings(ShellListView listView)
        {
            if (listView.TreeView == null)
            {
                return;
            }

            // The gallery counts as open when the second panel is not collapsed. Its width is
            // taken from DefaultDistance rather than the live splitter position.
            GalleryOpen = !Splitter.Panel2Closed;
            GalleryWidth = Splitter.DefaultDistance;

            // With an empty tree the earlier NodeCurrent is kept.
            if (listView.TreeView.Nodes.Count > 0)
            {
                NodeCurrent = listView.CurrentNode;
            }

            ListViewType = listView.View;
            ImageSize = listView.ImageSize;

            if (listView.SelectedIndices.Count > 0)
            {
                // The indices are copied into an array so later selection changes in the list do
                // not alter the saved set.
                selectedIndexes = listView.SelectedIndices.Cast<int>().ToArray();
            }
            else
            {
                selectedIndexes = Array.Empty<int>();
            }

            IsInitialized = true;

            SaveSorting(listView);
        }

        /// <summary>
        /// Saved indices belonged to the previous folder's items, so they are dropped along with
        /// the tree selection.
        /// </summary>
        public void UpdateCurrentNode(ShellTreeNode node)
        {
            TreeView.SelectedNode = null;

            NodeCurrent = node;
            selectedIndexes = Array.Empty<int>();
        }

        /// <summary>
        /// The order matters. The tree is bound and items cleared first, then view, columns, sort
        /// and category are set, then navigation runs. Selection comes last because the saved
        /// indices refer to the items of the folder just navigated to.
        /// </summary>
        public void RestoreSettings(ShellListView listView)
        {
            listView.SetTreeView(TreeView);
            listView.ClearItems();

            // Tooltips are never shown in gallery view, whatever the config says.
            listView.ShowItemToolTips = ListViewType != ListViewType.Gallery && _property.Config.Interface.ShowListViewToolTips;
            listView.View = ListViewType;
            listView.ImageSize = ImageSize;

            RestoreGallerySplitter();

            // The material lists keep each item's position in the hidden numeric column.
            if (TreeView.Type is AssetCategory.Materials or AssetCategory.MaterialEditorLibrary)
            {
                if (!listView.Columns.ContainsKey(nameof(ListColumnType.CustomNumeric)))
                {
                    ListViewColumn customNumeric = new ListViewColumn(listView)
                    {
                        ColumnType = ListColumnType.CustomNumeric,
                        Name = nameof(ListColumnType.CustomNumeric),
                        Visible = false,
                        Width = 0,
                    };

                    listView.Columns.Add(customNumeric);
                }

                // A material editor library node overrides any saved sort with ascending
                // custom-numeric. SaveSorting then stores that sort back as the saved one.
                if (TreeView.SelectedNode is MaterialEditorLibrary)
                {
                    SortColumn = ListColumnType.CustomNumeric;
                    SortOrder = SortOrder.Ascending;
                }
            }
            else if (listView.Columns.ContainsKey(nameof(ListColumnType.CustomNumeric)))
            {
                // Other tree types remove the column, so it does not stay on a list view that is
                // reused for another tree.
                listView.Columns.RemoveByKey(nameof(ListColumnType.CustomNumeric));
            }

            listView.SortByColumnType(SortColumn, SortOrder);

            // Only Authors and Comment change here, and they are hidden for the material editor
            // library. The other listed cases leave their columns as they are.
            foreach (ListViewColumn c in listView.Columns)
            {
                switch (c.ColumnType)
                {
                    case ListColumnType.Authors:
                    case ListColumnType.Comment:
                        {
                            c.Visible = TreeView.Type != AssetCategory.MaterialEditorLibrary;
                        }
                        break;
                    case ListColumnType.CustomString:
                        break;
                    case ListColumnType.Date:
                        break;
                    case ListColumnType.FullName:
                        break;
                    case ListColumnType.StretchedWidth:
                        break;
                }
            }

            // Only Materials depends on AssetFilter. Every other type, including unlisted ones,
            // passes its own type to the list.
            switch (TreeView.Type)
            {
                case AssetCategory.Materials:
                    {
                        if (AssetFilter.HasFlag(AssetCategory.Materials))
                        {
                            listView.AssetCategory = TreeView.Type;
                        }
                        else
                        {
                            listView.AssetCategory = AssetCategory.AllTypes;
                        }
                    }
                    break;
                case AssetCategory.Plugin:
                    listView.AssetCategory = TreeView.Type;
                    break;
                case AssetCategory.MaterialEditorLibrary:
                case AssetCategory.Scene:
                default:
                    listView.AssetCategory = TreeView.Type;
                    break;
            }

            RestoreExpandedNodes();

            // A remembered current node always wins. Otherwise the last saved folder is opened
            // only on the first restore, when the config asks for it, the previous session did not
            // crash and the last path is not blank.
            if (NodeCurrent != null)
            {
                listView.Navigate((FolderBase)NodeCurrent, true, true);
            }
            else if (!IsInitialized && _property.Config.Explorer.RestoreLastFolder && !SessionState.PreviousSessionCrashed && !string.IsNullOrWhiteSpace(History.LastPath.FullPath))
            {
                History.HistoryNavigate(listView, History.LastPath, false);
            }

            // Indices past the item count are skipped. The item equal to the final saved index is
            // also scrolled into view.
            foreach (int index in selectedIndexes)
            {
                if (listView.Items.Count > index)
                {
                    listView.Items[index].Selected = true;

                    if (index == selectedIndexes[selectedIndexes.Length - 1])
                    {
                        listView.Items[index].EnsureVisible();
                    }
                }
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Open: distance is width minus gallery width, for example 800 - 250 = 550, which leaves
        /// about 250 for the gallery panel. Closed: the splitter is pushed to width minus
        /// Panel2MinSize. Any exception from the splitter is swallowed and the layout stays as it
        /// was.
        /// </summary>
        private void RestoreGallerySplitter()
        {
            try
            {
                Splitter.DefaultDistance = GalleryWidth;

                if (GalleryOpen)
                {
                    Splitter.SplitterDistance = Math.Abs(Splitter.Width - GalleryWidth);
                }
                else
                {
                    Splitter.SplitterDistance = Splitter.Width - Splitter.Panel2MinSize;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The four arrays are written in the order back, forward, last node (zero or one entry),
        /// expanded. Load reads them by those indices, so the order must stay fixed. Material
        /// editor library saves carry no selected item names. Errors are logged, not thrown.
        /// </summary>
        public void Save(string settingsPath, ShellTreeNode lastNode)
        {
            try
            {
                string historyFile = GetHistoryFile(settingsPath, TreeView);

                PathInfo[] lastNodes;

                if (lastNode != null)
                {
                    string[] selectedItems;

                    if (TreeView.Type == AssetCategory.MaterialEditorLibrary)
                    {
                        selectedItems = Array.Empty<string>();
                    }
                    else
                    {
                        selectedItems = GetSelectedItems(TreeView.ListView);
                    }

                    lastNodes = new PathInfo[] { new PathInfo(lastNode, (TreeViewBase)lastNode.TreeView, selectedItems) };
                }
                else
                {
                    lastNodes = Array.Empty<PathInfo>();
                }

                PathInfo[][] paths =
                [
                    History.Back.ToArray(),
                    History.Forward.ToArray(),
                    lastNodes,
                    GetExpandedPaths()
                ];

                // With append set to false, an existing history file is overwritten.
                using (TextWriter writer = new StreamWriter(historyFile, false, Utf8NoBom))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(PathInfo[][]));
                    serializer.Serialize(writer, paths);
                }
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex);
            }
        }

        public override string ToString()
        {
            return string.Format("[{0}: {1}]", base.ToString(), TreeView.Type);
        }

        /// <summary>
        /// This runs only before the first save or restore completes. The flag is set before the
        /// config check, so a disabled setting still counts as done. Each stored path is sent to
        /// the tree that Load assigned it to.
        /// </summary>
        private void RestoreExpandedNodes()
        {
            if (_expandedRestored || IsInitialized)
            {
                return;
            }

            _expandedRestored = true;

            if (_property.Config.Explorer.RestoreExpandedFolders == false)
            {
                return;
            }

            // History is read first because its lazy Load is what fills _expandedPaths.
            if (History == null || _expandedPaths.Length == 0)
            {
                return;
            }

            foreach (var tree in new[] { TreeView, CatTreeView })
            {
                if (tree != null)
                {
                    RestoreExpandedPaths(tree, _expandedPaths.Where((path) => path.TreeView == tree).ToArray());
                }
            }
        }

        /// <summary>
        /// If the stored paths were never applied or the feature is off, they are returned as read,
        /// so the file keeps them. Otherwise the trees' current expansion is collected, main tree
        /// first. Past 300 entries the tail is cut, so category entries are dropped before main
        /// ones.
        /// </summary>
        private PathInfo[] GetExpandedPaths()
        {
            if (History == null)
            {
                return [];
            }

            if (!_expandedRestored || _property.Config.Explorer.RestoreExpandedFolders == false)
            {
                return _expandedPaths;
            }

            List<PathInfo> paths = [.. History.GetExpandedPaths(TreeView)];
            paths.AddRange(History.GetExpandedPaths(CatTreeView));

            const int MaxPaths = 300;
            if (paths.Count > MaxPaths)
            {
                paths.RemoveRange(MaxPaths, paths.Count - MaxPaths);
            }

            return paths.ToArray();
        }

        /// <summary>
        /// A missing file gives an empty history. Index 2 supplies the last node and index 3 the
        /// expanded folders. Entries whose NodeType appears in favs go to the category tree, the
        /// rest to the main tree. Any failure, including a DTD in the file, resets both history and
        /// expanded paths to empty.
        /// </summary>
        private void Load(string historyFile)
        {
            try
            {
                if (!File.Exists(historyFile))
                {
                    _history = new History();
                    return;
                }

                // These are the node types that belong to the category tree, checked for every
                // loaded entry.
                var favs = EnumExtensions.ToArray<FavoritesType, DirectoryType>();

                using (var reader = new StreamReader(historyFile, Utf8NoBom))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(PathInfo[][]));

                    using (XmlReader xml = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Prohibit })
                    {
                        PathInfo[][] pathInfo = (PathInfo[][])serializer.Deserialize(xml);

                        // The history is only seeded with a last node when the file holds a third,
                        // non-empty array.
                        if (pathInfo.Length > 2 && pathInfo[2].Length > 0)
                        {
                            PathInfo item = pathInfo[2][0];

                            if (favs.Contains(item.NodeType))
                            {
                                item.SetTreeView(CatTreeView);
                            }
                            else
                            {
                                item.SetTreeView(TreeView);
                            }

                            _history = new History(item);
                        }
                        else
                        {
                            _history = new History();
                        }

                        if (pathInfo.Length > 3)
                        {
                            PathInfo[] expanded = pathInfo[3];
                            for (int i = expanded.Length - 1; i >= 0; i--)
                            {
                                if (favs.Contains(expanded[i].NodeType))
                                {
                                    expanded[i].SetTreeView(CatTreeView);
                                }
                                else
                                {
                                    expanded[i].SetTreeView(TreeView);
                                }
                            }

                            _expandedPaths = expanded;
                        }
                        else
                        {
                            _expandedPaths = Array.Empty<PathInfo>();
                        }

                        PathInfo[] back = pathInfo[0];
                        PathInfo[] forth = pathInfo[1];

                        for (int i = back.Length - 1; i >= 0; i--)
                        {
                            if (favs.Contains(back[i].NodeType))
                            {
                                back[i].SetTreeView(CatTreeView);
                            }
                            else
                            {
                                back[i].SetTreeView(TreeView);
                            }
                        }

                        for (int i = forth.Length - 1; i >= 0; i--)
                        {
                            if (favs.Contains(forth[i].NodeType))
                            {
                                forth[i].SetTreeView(CatTreeView);
                            }
                            else
                            {
                                forth[i].SetTreeView(TreeView);
                            }
                        }

                        // Back and forward entries are added after the History is constructed, so
                        // they follow whatever that constructor set up.
                        _history.Back.AddRange(back);
                        _history.Forward.AddRange(forth);
                    }
                }
            }
            catch (Exception)
            {
                _history = new History();
                _expandedPaths = Array.Empty<PathInfo>();
            }
            finally
            {
                if (_history == null)
                {
                    _history = new History();
                }
            }
        }

        /// <summary>
        /// The column type is read from the main tree's list view, while the direction comes from
        /// the list passed in. With no sort column, the default is FullName ascending.
        /// </summary>
        private void SaveSorting(ShellListView listView)
        {
            if (listView == null)
            {
                return;
            }

            if (listView.SortColumn is not null)
            {
                SortColumn = TreeView.ListView.SortColumn.ColumnType;
                SortOrder = listView.Sorting;
            }
            else
            {
                SortColumn = ListColumnType.FullName;
                SortOrder = SortOrder.Ascending;
            }
        }

        /// <summary>
        /// Names are saved only for between 1 and 100 selected items; zero or more than 100 gives
        /// an empty array.
        /// </summary>
        private static string[] GetSelectedItems(ShellListView sender)
        {
            if (sender == null || sender.SelectedIndices.Count is 0 or > 100)
            {
                return Array.Empty<string>();
            }

            return sender.SelectedShellItems.Select(item => item.Name).ToArray();
        }

        /// <summary>
        /// The file name comes from the tree's Name, so a tree named "Assets" saves to
        /// "AssetsHistory.xml" in the settings folder.
        /// </summary>
        private static string GetHistoryFile(string settingsPath, TreeView treeView)
        {
            return IO.AssetPath.Combine(settingsPath, $"{treeView.Name}History.xml");
        }
    }
}
