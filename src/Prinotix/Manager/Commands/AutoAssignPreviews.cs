using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets.AssignPreviews;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Thumbnail;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;

namespace Prinotix.Manager.Commands
{
    internal class AutoAssignPreviews : EditCommand
    {
        private List<ListItemBase> _listItems;

        public AutoAssignPreviews(Product.Plugin plugin, Control control, CommandNames name)
            : base(plugin, control)
        {
            Name = name;
            Caption = Prinotix.Manager.Localization.Properties.Resources.AssignPreviews_Title;
        }

        /// <inheritdoc />
        public override void Execute()
        {
            UpdateState();

            if (!Enabled)
                return;

            AutoAssignPreviewForm autoAssignPrv = null;
            var hasFiles = false;

            var includeSubDir = true;
            var processExtensions = Array.Empty<string>();

            var treeType = AssetCategory.Unknown;

            IList<string> filesWithoutPrv = null;

            TreeviewAsset highlightedTree = null;
            ShellTreeNode highlightedNode = null;

            var mainForm = MainForm;

            mainForm.CurrentList.SuspendDrawing();
            mainForm.CurrentList.BeginUpdateRefresh();
            try
            {
                if (Subject is TreeviewAsset)
                {
                    //tree
                    var tg = TargetTree;
                    if (tg == null || !GetTreeNodes(out var nodes))
                        return;

                    treeType = tg.Type;

                    // A single target node that differs from the tree's selected node (for
                    // example, the node under a context menu) is highlighted so the user can see
                    // what will be processed.
                    if (nodes.Count == 1 && !ReferenceEquals(nodes[0], tg.SelectedNode))
                    {
                        highlightedTree = tg;
                        highlightedNode = nodes[0];
                        highlightedTree.HighlightNode(highlightedNode, Prinotix.Forms.VisualStyles.ColorTheme.HighlightBack);
                    }

                    // Materials has no options dialog, so includeSubDir stays true and
                    // processExtensions stays empty. The default extensions are filled in later.
                    switch (treeType)
                    {
                        case AssetCategory.Models:
                            var extGeom = PluginContext.Config.Extensions.GetExtensions(AssetCategory.Models)
                                .Keys;
                            using (var processOptsForm = new AssignPreviewOptionsForm(treeType, extGeom.ToArray()))
                            {
                                processOptsForm.ShowDialog(MainForm);

                                // Cancel returns from inside the try, so the finally block still
                                // restores drawing and the highlight.
                                if (processOptsForm.DialogResult == DialogResult.Cancel)
                                    return;

                                includeSubDir = processOptsForm.IncludeSubdirectories;
                                processExtensions = processOptsForm.ProcessExtensions.ToArray();
                            }

                            break;
                        case AssetCategory.IES:
                            using (var processOptsForm =
                                   new AssignPreviewOptionsForm(treeType, new[] { ".ies", ".ldt" }))
                            {
                                processOptsForm.ShowDialog(MainForm);

                                if (processOptsForm.DialogResult == DialogResult.Cancel)
                                    return;

                                includeSubDir = processOptsForm.IncludeSubdirectories;
                                processExtensions = processOptsForm.ProcessExtensions.ToArray();
                            }

                            break;
                        case AssetCategory.Textures:
                            var exts = ExtensionsManager.GetAdditionalTextureExtensions().ToList();
                            exts.AddUnique(".hdr");
                            exts.AddUnique(".exr");
                            using (var processOptsForm = new AssignPreviewOptionsForm(treeType, exts.ToArray()))
                            {
                                processOptsForm.ShowDialog(MainForm);

                                if (processOptsForm.DialogResult == DialogResult.Cancel)
                                    return;

                                includeSubDir = processOptsForm.IncludeSubdirectories;
                                processExtensions = processOptsForm.ProcessExtensions.ToArray();
                            }

                            break;
                    }

                    autoAssignPrv = new AutoAssignPreviewForm(tg.Plugin, GetProcessedItems, true);
                    autoAssignPrv.SetGalleryScope(treeType, AutoAssignPreviewForm.GalleryScope.WholeTree,
                        nodes.Count);

                    var foldersToScan = new List<string>();
                    var matLibsToScan = new List<MaterialLibrary>();

                    GetScanItems(nodes, foldersToScan, matLibsToScan);

                    // Material trees are scanned by library, and all other trees by folder.
                    if (treeType == AssetCategory.Materials)
                        autoAssignPrv.AddMatLibraries(matLibsToScan);
                    else
                        autoAssignPrv.AddDirectories(foldersToScan, includeSubDir);

                    // hasFiles only means that something was queued to scan. It does not mean that
                    // matching files exist.
                    hasFiles = foldersToScan.Count > 0 || matLibsToScan.Count > 0;
                }
                else if (Subject is ShellListView list)
                {
                    //list
                    treeType = list.TreeView.Type;
                    autoAssignPrv = new AutoAssignPreviewForm(list.Plugin, GetProcessedItems, false);

                    var items = GetListItems(list);

                    if (treeType == AssetCategory.Materials)
                    {
                        var items_ = new List<MaterialListItem>();
                        foreach (var item in items)
                        {
                            if (item is MaterialListItem mli)
                                items_.Add(mli);
                        }

                        // Kept so that GetProcessedItems and the finally block work on this exact
                        // filtered set instead of asking the list again.
                        _listItems = items_.Cast<ListItemBase>().ToList();
                        autoAssignPrv.AddMaterialItems(items_);
                        hasFiles = items_.Count > 0;
                    }
                    else
                    {
                        var fileItems = new List<string>();
                        var filteredItems = new List<ListItemBase>();

                        foreach (var item in items)
                        {
                            // Only entries that exist as files are passed on; other entries such
                            // as folders are dropped.
                            if (FileEx.Exists(item.Name))
                            {
                                fileItems.Add(item.Name);
                                filteredItems.Add(item);
                            }
                        }

                        _listItems = filteredItems;
                        autoAssignPrv.AddFiles(fileItems);
                        hasFiles = fileItems.Count > 0;
                    }

                    // The gallery scope defaults to the selection when there is one, and otherwise
                    // to the whole folder, matching how GetListItems picks its items.
                    var defScope = list.SelectedShellItems.Count > 0
                        ? AutoAssignPreviewForm.GalleryScope.Selected
                        : AutoAssignPreviewForm.GalleryScope.AllInFolder;

                    autoAssignPrv.SetGalleryScope(treeType, defScope, _listItems.Count);
                }

                if (hasFiles && autoAssignPrv != null)
                {
                    // Used when no options dialog ran, or when the dialog returned no extensions.
                    if (processExtensions.Length < 1)
                        processExtensions = GetDefaultProcessExtensions(treeType);

                    autoAssignPrv.AddAssetExtensions(processExtensions);

                    ConfigureForm(autoAssignPrv, _listItems?.Count ?? 0);

                    autoAssignPrv.ShowDialog(MainForm);

                    filesWithoutPrv = autoAssignPrv.FilesWithoutPreviews;
                }
                else
                    autoAssignPrv?.Dispose();
            }
            finally
            {
                // Removes the temporary highlight added for a single node that was not selected.
                // This runs even when the user cancels the options dialog.
                highlightedTree?.HighlightNode(highlightedNode, Color.Empty);

                if (Subject is ShellListView listView)
                {
                    listView.SuspendDrawing();

                    // Falls back to the current selection when _listItems was never set, for
                    // example when the command returned early. _listItems is cleared here so that
                    // the next run does not reuse items from this one.
                    var nodes = _listItems ?? listView.SelectedShellItems;
                    _listItems = null;

                    foreach (var node in nodes)
                    {
                        if (node is null)
                            continue;

                        // Material items are skipped here; every other item is re-read from its
                        // path so that its shell data picks up the new preview.
                        if (node is not MaterialListItem)
                            node.SetShell(node.Name);
                        // Marks each processed item's thumbnail as checked.
                        node.HasThumbnail = ThumbFlag.Checked;
                    }

                    listView.ResumeDrawing();
                }

                mainForm.CurrentList.ResumeDrawing();

                // The drawing and update-refresh calls are paired with the ones made before the
                // try block. EndUpdateRefresh is called only while the list is still in update
                // mode, and a plain repaint is done otherwise.
                if (mainForm.CurrentList.InUpdateMode)
                    mainForm.CurrentList.EndUpdateRefresh();
                else
                    mainForm.CurrentList.Invalidate();

                // Tree runs can touch many assets, so the database cache and the image cache are
                // rebuilt.
                if (Subject is TreeviewAsset)
                {
                    //cache update
                    PluginContext.DataBase?.GetDbService()?.UpdateCache();
                    mainForm.CurrentList.CacheThread?.ImageCache?.ClearCache();
                    // Refreshes the folder only when no list of missing files will be shown. When
                    // there is such a list, ShowFileList below takes over the current list
                    // instead.
                    if (filesWithoutPrv is not { Count: > 0 })
                        mainForm.RefreshFolder(false, false);
                }
            }

            if (filesWithoutPrv is { Count: > 0 })
                mainForm.ShowFileList(filesWithoutPrv);
        }

        /// <summary>
        /// Collects the folders and material libraries that the selected nodes cover. For a
        /// catalog, all of its top subfolders are added as scan folders, and the material libraries
        /// inside them are added as well.
        /// </summary>
        private static void GetScanItems(IEnumerable<ShellTreeNode> selectedNodes, List<string> scanFolders,
            List<MaterialLibrary> scanMatNodes)
        {
            foreach (var node in selectedNodes)
            {
                if (node is Catalog)
                {
                    // The catalog is expanded first so that its child nodes exist before the
                    // subfolders are searched.
                    node.Expand();
                    var matchNodes = new List<ShellTreeNode>();
                    SearchTree.GetNodeTopSubfolders(node, matchNodes);

                    scanFolders.AddRange(matchNodes.Select(folder => folder.Name));

                    TreeView treeView = null;
                    if (matchNodes.Count > 0)
                    {
                        treeView = matchNodes[0]?.TreeView;
                        // The tree update is suspended while material folders reload their
                        // children, and it is resumed after the loop.
                        treeView?.InvokeIfNeeded(() => { treeView?.BeginUpdate(); });
                    }

                    foreach (var folderNode in matchNodes)
                    {
                        if (folderNode is MaterialFolder)
                        {
                            folderNode.UpdateNodes(true, false);
                            // This cast assumes that every child of a material folder is a
                            // MaterialLibrary. Any other child would throw an
                            // InvalidCastException.
                            foreach (MaterialLibrary item in folderNode.Nodes)
                                scanMatNodes.AddUnique(item);
                        }
                        else if (folderNode is MaterialLibrary matNode)
                            scanMatNodes.AddUnique(matNode);
                    }

                    treeView?.InvokeIfNeeded(() => { treeView?.EndUpdate(); });
                }
                else if (node != null && node.NodeShell != null)
                {
                    if (node is MaterialFolder)
                    {
                        // The second argument differs from the catalog case above. That affects
                        // only how the children are reloaded.
                        node.UpdateNodes(true, true);
                        foreach (MaterialLibrary item in node.Nodes)
                            scanMatNodes.AddUnique(item);
                    }
                    else if (node is MaterialLibrary matNode)
                        scanMatNodes.AddUnique(matNode);
                    else
                        scanFolders.Add(node.NodeShell.ParsingName);
                }
            }
        }

        #region query

        /// <summary>
        /// Returns the database ids of the assets that the run covers. These are used as a callback
        /// by the preview form.
        /// </summary>
        private IEnumerable<long> GetProcessedItems()
        {
            if (Subject is ShellListView list)
                return (_listItems ?? GetListItems(list)).Select(item => ((IDataBaseItem)item).DbIndex)
                    .Where(index => index > 0)
                    .ToArray();

            var selectedNodes = new List<ShellTreeNode>();
            var indexArray = new HashSet<long>();

            var tree = TargetTree;
            if (tree != null && GetTreeNodes(out var nodes) && nodes.Count > 0)
            {
                // When several nodes are targeted, the tree's full selection is used instead of
                // the target list.
                if (nodes.Count > 1)
                    selectedNodes = new List<ShellTreeNode>(tree.SelectedNodes);
                else
                    selectedNodes = new List<ShellTreeNode> { nodes[0] };
            }
            else
                return indexArray;

            var favorites = new List<Favorites>();
            var folders = new List<ShellTreeNode>();

            var database = MainForm.PluginContext.DataBase.GetDbService().DbConnector;

            if (tree.Type == AssetCategory.Materials)
            {
                //material
                var matLibNodes = new List<MaterialLibrary>();

                foreach (var node in selectedNodes)
                {
                    if (node is Favorites fav)
                    {
                        favorites.Add(fav);
                        GetCategorySubNodes(node, favorites);
                    }
                    else if (node is Catalog)
                        GetSubNodes(node, folders);
                    else if (node.NodeShell != null)
                        folders.Add(node);
                }

                void GetCategorySubNodes(TreeNode treeNode, List<Favorites> matchNodes)
                {
                    foreach (TreeNode nd in treeNode.Nodes)
                    {
                        if (nd is Favorites li)
                            matchNodes.AddUnique(li);

                        GetCategorySubNodes(nd, matchNodes);
                    }
                }

                void GetSubNodes(TreeNode treeNode, List<ShellTreeNode> matchNodes)
                {
                    foreach (ShellTreeNode nd in treeNode.Nodes)
                    {
                        if (nd.NodeShell != null)
                            matchNodes.AddUnique(nd);
                        else if (nd is Catalog)
                            GetSubNodes(nd, matchNodes);
                    }
                }

                foreach (var node in folders)
                {
                    if (node is MaterialLibrary matLib)
                        matLibNodes.Add(matLib);
                    else
                    {
                        node.UpdateNodes();
                        // This assumes that the reloaded children are all material libraries.
                        matLibNodes.AddRange(node.Nodes.Cast<MaterialLibrary>());
                    }
                }

                if (matLibNodes.Count > 0 || favorites.Count > 0)
                {
                    var sql = $"SELECT {Column.Id} ";
                    sql += $" FROM {Tables.material} ";

                    var touchedParents = favorites.Select(node => node.DbIndex).Where(index => index > 0).ToList();

                    touchedParents.AddRange(matLibNodes.Select(node => node.DbIndex).Where(index => index > 0));

                    // touchedParents is built only from indices above zero. If every selected node
                    // has no database index, the IN list is empty.
                    sql += $" WHERE {Column.ParentId} IN ({string.Join(",", touchedParents)})";

                    using (var dt = database.GetTable(sql))
                    {
                        foreach (DataRow row in dt.Rows)
                            indexArray.Add(row.Field<long>(Column.Id));
                    }
                }
            }
            else
            {
                //toolbox
                foreach (var node in selectedNodes)
                {
                    if (node is Favorites fav)
                    {
                        favorites.Add(fav);
                        GetCategorySubNodes(node, favorites);
                    }
                    else if (node is Catalog)
                        GetSubNodes(node, folders);
                    else if (node.NodeShell != null)
                        folders.Add(node);
                }

                void GetCategorySubNodes(TreeNode treeNode, List<Favorites> matchNodes)
                {
                    foreach (TreeNode nd in treeNode.Nodes)
                    {
                        if (nd is Favorites li)
                            matchNodes.AddUnique(li);

                        GetCategorySubNodes(nd, matchNodes);
                    }
                }

                void GetSubNodes(TreeNode treeNode, List<ShellTreeNode> matchNodes)
                {
                    foreach (ShellTreeNode fd in treeNode.Nodes)
                    {
                        if (fd.NodeShell != null)
                            matchNodes.AddUnique(fd);
                        else if (fd is Catalog)
                            GetSubNodes(fd, matchNodes);
                    }
                }

                if (folders.Count > 0)
                {
                    var sql = $"SELECT {Column.Id} ";
                    sql += $" FROM {Tables.filedata} ";
                    sql += " WHERE ";

                    var pathParam = new List<string>();
                    var pResult = new List<System.Data.Common.DbParameter>();

                    for (var i = 0; i < folders.Count; i++)
                    {
                        // Escapes the LIKE wildcards with '|' as the escape character, so a folder
                        // name containing % or _ matches literally. The '|' must be doubled first,
                        // or the escapes added after it would be doubled too. For example, C:\a_b
                        // becomes C:\a|_b\% and matches everything below that folder.
                        var path = AssetPath.GetFullPath(folders[i]?.NodeShell?.ParsingName + "\\").Replace("|", "||")
                            .Replace("%", "|%").Replace("_", "|_") + "%";
                        // Parameters are added only when the condition text is new. Because the
                        // index i is in the name, every condition is unique, so each folder gets
                        // its own parameter.
                        if (pathParam.AddUnique($"{Column.Path} LIKE @{Column.Path}{i} ESCAPE '|'"))
                            pResult.Add(database.GetDbParameter($"@{Column.Path}{i}", path));
                    }

                    sql += "(" + string.Join(" OR ", pathParam) + ")";

                    string catParam = null;
                    switch (tree.Type)
                    {
                        case AssetCategory.Models:
                            // Scene geometry is the catalogue's model files. Other tree types add
                            // no category filter.
                            catParam = $"{(int)VelroRen.Core.Types.DbCategory.Models}";
                            break;
                        case AssetCategory.IES:
                        case AssetCategory.Textures:
                            catParam = $"{(int)Prinotix.Manager.Settings.TreeDataBase.ConvertToDbCategory(tree.Type)}";
                            break;
                    }

                    if (catParam != null)
                        sql += $" AND {Column.Category} IN ({catParam})";

                    using (var dt = database.GetTable(sql, pResult))
                    {
                        foreach (DataRow row in dt.Rows)
                            indexArray.Add(row.Field<long>(Column.Id));
                    }
                }

                if (favorites.Count > 0)
                {
                    var sql = $"SELECT {Column.FileDataId} ";
                    sql += $" FROM {Tables.file} ";

                    // The indices are joined straight into the SQL text. Only positive indices are
                    // used.
                    var pIndices = favorites.Select(node => node.DbIndex)
                        .Where(index => index > 0);

                    sql +=
                        $" WHERE {Column.ParentId} IN ({string.Join(",", pIndices)})";

                    using (var dt = database.GetTable(sql))
                    {
                        foreach (DataRow row in dt.Rows)
                            indexArray.Add(row.Field<long>(Column.FileDataId));
                    }
                }
            }

            return indexArray;
        }

        #endregion

        /// <summary>
        /// A tree is enabled when it has usable target nodes. A list is enabled only when it is
        /// visible, has items, and is not showing a scene material folder.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            if (Subject is TreeviewAsset)
                Enabled = GetTreeNodes(out _);
            else if (Subject is ShellListView shellList)
                Enabled = Visible && shellList.Items.Count > 0 &&
                          shellList.CurrentNode is not SceneMaterialFolder;
        }


        /// <summary>
        /// Uses the selected items, and falls back to all items (visible ones by default) when
        /// nothing is selected.
        /// </summary>
        protected static List<ListItemBase> GetListItems(ShellListView list, bool onlyVisible = true)
        {
            var items = list.SelectedShellItems;
            if (items.Count == 0)
                items = list.GetAllItems(onlyVisible).ToList();
            return items;
        }

        protected bool GetTreeNodes(out List<ShellTreeNode> selectedNodes)
        {
            selectedNodes = null;
            if (Subject is TreeviewAsset && !LabelEdit)
            {
                var target = Target;
                if (target?.Tree is not TreeviewAsset tree)
                    return false;

                selectedNodes = target.Nodes.ToList();
                // Null nodes and scene material folders are never processed.
                selectedNodes.RemoveAll(node => node == null || node is SceneMaterialFolder);

                switch (tree.Type)
                {
                    case AssetCategory.Models:
                    case AssetCategory.Materials:
                    case AssetCategory.IES:
                    case AssetCategory.Textures:
                        break;
                    default:
                        // For other tree types the command is hidden, which also makes this method
                        // return false.
                        Visible = false;
                        break;
                }

                return Visible && selectedNodes?.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// This does nothing here; derived commands can override it to adjust the form before it is
        /// shown.
        /// </summary>
        protected virtual void ConfigureForm(AutoAssignPreviewForm form, int itemsCount)
        {
        }

        /// <summary>
        /// These lists must match those offered in the options dialogs in Execute. Any other
        /// category gets an empty list.
        /// </summary>
        protected string[] GetDefaultProcessExtensions(AssetCategory treeType)
        {
            switch (treeType)
            {
                case AssetCategory.Models:
                    return PluginContext.Config.Extensions.GetExtensions(AssetCategory.Models).Keys.ToArray();
                case AssetCategory.IES:
                    return [".ies", ".ldt"];
                case AssetCategory.Textures:
                    var exts = ExtensionsManager.GetAdditionalTextureExtensions().ToList();
                    exts.AddUnique(".hdr");
                    exts.AddUnique(".exr");
                    return exts.ToArray();
                default:
                    return [];
            }
        }
    }
}
