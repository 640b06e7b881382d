/*
 * Stores and shows per-folder decoration for folder nodes in tree views: a color index, an
 * optional custom icon and a show-files-in-subfolders flag. Records come from a ColorProvider
 * backed by a local SQLite file or a shared MySQL database, and are mirrored in the in-memory
 * _nodesData cache. UpdateChildNodesOf loads records into the cache, indexes them with
 * NodeDataLookup, and walks the visible expanded nodes to apply colors, with inheritance from
 * ancestors that pass their color down. Edits such as AddUpdate, Remove, Rename and Delete write
 * to the provider first and only then change the cache; a failed write resets the node from what
 * is stored. The hidden-directory members first call UpdateFiltersList, which loads the
 * per-category exclusion file into _hiddenNodes and _regexPatterns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.ColorProvider.Connectors;
using Prinotix.Manager.ColorProvider.Models.Dto;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Resources;
using Prinotix.Settings;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.Manager.TreeViewData;
using Prinotix.Manager.Localization.Properties;

public partial class TreeNodesData
{
    /// <summary>
    /// Holds icons loaded from the color provider, keyed by the icon id as a decimal string. It is
    /// sized once in the constructor from the screen DPI and emptied whenever the provider is
    /// replaced or icons are refreshed.
    /// </summary>
    private readonly ImageList _nodesCustomImageList = new ImageList();
    /// <summary>
    /// Settings folder taken from the plugin context; both the colors database file and the
    /// exclusion files are built under it.
    /// </summary>
    private string _rootPath;
    private Prinotix.Manager.ColorProvider.ColorProvider _colorProvider;
    /// <summary>
    /// Category whose exclusion file is currently loaded into _hiddenNodes; starts at AllTypes and
    /// is changed only by UpdateFiltersList.
    /// </summary>
    private AssetCategory _categoryFilter = AssetCategory.AllTypes;

    /// <summary>
    /// Schema version handed to every ColorProvider created in UpdateColorProvider.
    /// </summary>
    internal const long ColorProviderDbVersion = 2;
    
    /// <summary>
    /// Prefix of the local database file name: with SQLType SQLite the file is
    /// "TreeNodesData-SQLite.db" under the settings folder.
    /// </summary>
    internal const string SQL_PREFIX = "TreeNodesData-";
    
    public SQLType SQLType { get; private set; }

    public ColorProvider.ColorProvider ColorProvider => _colorProvider;
    
    /// <summary>
    /// Cache of decoration records loaded from the provider. Entries are matched by path
    /// (case-insensitive), root db index and tree type; edits write the database first and only
    /// then add, reassign or drop cache entries.
    /// </summary>
    List<NodeData> _nodesData = [];
    
    private const string DIRECTORIES_SECTION = "Exclude";
    private const string SETTINGS_SECTION = "Settings";
    /// <summary>
    /// Exclusion entries for _categoryFilter: plain names, full paths, ":&lt;db index&gt;" entries,
    /// or wildcard entries containing "*". Null until the first UpdateFiltersList call.
    /// </summary>
    private List<string> _hiddenNodes;
    /// <summary>
    /// Compiled by UpdateFilterRegex from the entries of _hiddenNodes that contain "*".
    /// </summary>
    private List<Regex> _regexPatterns;
    /// <summary>
    /// Cached copies of the two flags in the Settings section; these defaults match the ones used
    /// when the file lacks them.
    /// </summary>
    private bool _showHiddenDirectories = false,_excludeFromSearch = true;
    
    public TreeNodesData(PluginContext properties)
    {
        // The provider must exist before any other member is used; this call also sets SQLType and
        // _rootPath.
        UpdateColorProvider(properties);
        int size = GetImageSize();
        // FillImageList asks the icons loader for images of this width, so loaded icons always fit
        // this list.
        _nodesCustomImageList.ImageSize = new Size(size, size);
        _nodesCustomImageList.ColorDepth = ColorDepth.Depth32Bit;
    }

    private static int GetImageSize()
    {
        // Maps the DPI class to a pixel size: Small 16, Medium 20, Large 24. Any other value
        // throws, so construction fails for an unlisted DPI class.
        var currentDpi = Images.GetCurrentDpi();
        int size = currentDpi switch
        {
            Images.Dpi.Small => 16,
            Images.Dpi.Medium => 20,
            Images.Dpi.Large => 24,
            _ => throw new ArgumentOutOfRangeException()
        };
        return size;
    }

    /// <summary>
    /// Replaces the decoration backend. Records then come from a shared MySQL database when
    /// UseSharedColorsIcons is set and the SQL type is MySQL, or else from a local file whose name
    /// carries the SQL type. The _nodesData cache is not cleared here.
    /// </summary>
    public void UpdateColorProvider(PluginContext properties)
    {
        // The previous loader is released and its icons dropped, since image list keys refer to
        // icons of the old provider.
        _colorProvider?.IconsLoader?.Dispose();
        _nodesCustomImageList?.Images?.Clear();
        _rootPath = properties.Paths.Settings;
        SQLType = properties.SQLType;
        bool shareColors = properties.Config.Explorer.UseSharedColorsIcons && this.SQLType == SQLType.MySQL;
        string dbPath = Path.Combine(_rootPath, $"{SQL_PREFIX}{SQLType.ToString()}.db");
        // This local function captures shareColors and dbPath. It runs only after the seeding step
        // below, so the local file is already in place when a copy was possible.
        SQLAbsConnector GetConnector()
        {
            if (shareColors)
            {
                string sharedDbName = Product.GetDatabaseName(properties.Plugin);
                var db = properties.Config.DataBase;
                return new Prinotix.Manager.ColorProvider.Connectors.MySqlConnector(db.Host, db.Port, db.User, db.Password, sharedDbName);
            }
            return new SQLiteConnector(dbPath);
        }
        // When the local file for the current type is missing, it is seeded from the other type's
        // file. For example, a MySQL setup without "TreeNodesData-MySQL.db" copies
        // "TreeNodesData-SQLite.db" if that file exists.
        if (!shareColors && !File.Exists(dbPath))
        {
            string dbFileCopy = string.Empty;
            switch (properties.SQLType)
            {
                case SQLType.MySQL:
                    dbFileCopy = Path.Combine(_rootPath,$"{SQL_PREFIX}{SQLType.SQLite.ToString()}.db");
                    break;
                case SQLType.SQLite:
                    dbFileCopy = Path.Combine(_rootPath,$"{SQL_PREFIX}{SQLType.MySQL.ToString()}.db");
                    break;
                default:
                    break;
            }
            if (AssetFile.Exists(dbFileCopy))
            {
                AssetFile.Copy(dbFileCopy, dbPath);
            }
        }

        SQLAbsConnector connector = GetConnector();
        _colorProvider = new ColorProvider.ColorProvider(connector, ColorProviderDbVersion);
    }

    /// <summary>
    /// Refreshes the decoration of one folder and its expanded descendants. With update true, the
    /// cache is emptied and reloaded through the batch overload, starting at the tree root.
    /// Otherwise records are fetched only when the cache lacks them for this folder.
    /// </summary>
    public void UpdateChildNodesOf(ShellTreeNode treeNode, bool update)
    {
        if (treeNode is not FolderBase node) return;
        if (!IsValidNode(node)) return;
        if (string.IsNullOrWhiteSpace(node.CanonicalPath)) return;
        long parentDbIndex = node.RootDbIndex;
        // A reload happens when it is forced, when the cache is empty, or when no cached record
        // has this folder's root db index.
        bool refreshLocalNodesData = update || _nodesData.Count == 0 || _nodesData.All(nd => nd.DbIndex != parentDbIndex);
        // Even when records for the root are cached, a folder with its own db index whose path has
        // no cached record triggers a load of its subfolder records.
        if (!refreshLocalNodesData && node.DbIndex > 0 &&
            _nodesData.Any(nd => nd.DbIndex == parentDbIndex)
           )
        {
            refreshLocalNodesData = _nodesData.All(nd => !PathEquals(nd, node.CanonicalPath));
        }
        if (refreshLocalNodesData)
        {
            if (update)
            {
                // Only this node's shown color is reset here; the batch call on the root recolors
                // the root and its expanded descendants from the reloaded records.
                node.ColorIndex = 0;
                _nodesData.Clear();
                var root = GetRoot(node);
                if (root != null)
                {
                    UpdateChildNodesOf(new ShellTreeNode[] { root });
                }
            }
            else
            {
                AssetCategory treeType = GetTreeType(node);
                var data = _colorProvider.GetSubdirs(node.CanonicalPath, parentDbIndex, (int)treeType, true).ToList();
                List<long> iconIds = [];
                foreach (NodeColorDataDto dirData in data)
                {
                    // Records already cached for the same root index, path and type are skipped,
                    // so repeated loads do not duplicate entries.
                    if (_nodesData.Any(nd => nd.DbIndex == parentDbIndex && PathEquals(nd, dirData.Path) &&
                                             nd.TreeType == dirData.TreeType)) continue;
                    var nodeData = new NodeData(dirData);
                    _nodesData.Add(nodeData);
                    // Icon ids not yet in the image list are collected so they are fetched in a
                    // single loader call.
                    if (nodeData.ImageKey > 0 && !_nodesCustomImageList.Images.ContainsKey(nodeData.ImageKey.ToString()))
                    {
                        iconIds.AddUnique(nodeData.ImageKey);
                    }
                }

                FillImageList(iconIds);
            }
        }

        // The path index is built once, so the walk below does a dictionary hit per node instead
        // of scanning the list.
        var nodesLookup = new NodeDataLookup(_nodesData);
        // The folder's own record is applied first. If it has no color or does not pass it down,
        // the nearest ancestor record that does (searchParent true) becomes the inherited source.
        NodeData flag = GetFlagAndUpdateNode(node, nodesLookup);
        if (flag.ColorIndex == 0 || !flag.ColorToSubFolders)
        {
            if (node.Parent != null)
            {
                flag = FindNodeData(node.Parent, node.Parent.CanonicalPath, true, nodesLookup);
            }
        }

        // The node itself is updated only when the chosen record has a color, icon or subfolder
        // flag; its children are still walked below.
        if (!IsEmpty(flag))
        {
            UpdateTreeNodesColor(new List<ShellTreeNode> { treeNode }, flag, nodesLookup);
        }

        // The children of a collapsed node are left as they are.
        if (treeNode.IsExpanded)
        {
            UpdateTreeNodesColor(treeNode.Nodes, flag, nodesLookup);
        }
    }

    /// <summary>
    /// Fetches all missing icons at the current list width and stores each one under the key the
    /// loader returns.
    /// </summary>
    private void FillImageList(List<long> iconIds)
    {
        if (iconIds.Count > 0)
        {
            var images = _colorProvider.IconsLoader.GetImages(iconIds.ToArray(), _nodesCustomImageList.ImageSize.Width);
            foreach (KeyValuePair<string, Image> keyValuePair in images)
            {
                _nodesCustomImageList.Images.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }
    
    /// <summary>
    /// Custom icon keys are the icon id as text. The icon must also be in the tree view's own
    /// ImageList, because the node resolves ImageKey there. Ids below 1 mean no custom icon and
    /// leave the node image unchanged.
    /// </summary>
    private void ApplyNodeImage(FolderBase node, long imageKey)
    {
        if (imageKey < 1) return;
        string key = imageKey.ToString();
        if (!_nodesCustomImageList.Images.ContainsKey(key))
        {
            FillImageList([imageKey]);
        }
        var treeImageList = node.TreeView?.ImageList;
        if (treeImageList != null && !treeImageList.Images.ContainsKey(key) && _nodesCustomImageList.Images.ContainsKey(key))
        {
            treeImageList.Images.Add(key, _nodesCustomImageList.Images[key]);
        }
        node.ImageKey = node.SelectedImageKey = key;
    }

    /// <summary>
    /// Recursively clears the shown color and custom icons. A numeric ImageKey marks a custom icon
    /// and is replaced by the default key; other keys are kept. The cache and database are not
    /// touched.
    /// </summary>
    public void ResetDecoration(IEnumerable nodes)
    {
        foreach (TreeNode node in nodes)
        {
            if (node is FolderBase folder)
            {
                folder.ColorIndex = 0;
                if(long.TryParse(folder.ImageKey, out _))
                    folder.ImageKey = folder.SelectedImageKey = folder.DefaultImageKey;
            }

            ResetDecoration(node.Nodes);
        }
    }

    /// <summary>
    /// Batch load for several folders in one provider call. The tree type of the first folder
    /// applies to all of them, and records of other types are skipped. Every node must be a
    /// FolderBase, because Cast throws otherwise.
    /// </summary>
    public void UpdateChildNodesOf(IEnumerable<ShellTreeNode> nodes)
    {
        List<FolderBase> folders = nodes.Cast<FolderBase>().Where(treeNode => IsValidNode(treeNode) && !string.IsNullOrWhiteSpace(treeNode.CanonicalPath)).ToList();
        if (folders.Count == 0) return;
        List<string> paths = [];
        List<long> dbIndexes = [];
        foreach (FolderBase node in folders)
        {
            long parentDbIndex = node.RootDbIndex;
            paths.Add(node.CanonicalPath);
            dbIndexes.Add(parentDbIndex);
        }
        
        if (dbIndexes.Count == 0) return;
        
        AssetCategory treeType = GetTreeType(folders[0]);
        var data = _colorProvider.GetSubdirs(paths.ToArray(), dbIndexes.ToArray(), (int)treeType, true).ToList();
        List<long> iconIds = [];
        foreach (NodeColorDataDto dirData in data)
        {
            if (treeType != dirData.TreeType) continue;
            // A record counts as cached if any cached entry with one of the requested root indexes
            // has the same path and type.
            if (_nodesData.Any(nd => dbIndexes.Contains(nd.DbIndex) && PathEquals(nd, dirData.Path) &&
                                     nd.TreeType == dirData.TreeType)) continue;
            var nodeData = new NodeData(dirData);
            _nodesData.Add(nodeData);
            if (nodeData.ImageKey > 0 && !_nodesCustomImageList.Images.ContainsKey(nodeData.ImageKey.ToString()))
            {
                iconIds.AddUnique(nodeData.ImageKey);
            }
        }
        FillImageList(iconIds);
        // The same apply and inherit steps as in the single-node overload then run for each
        // folder.
        var nodesLookup = new NodeDataLookup(_nodesData);
        foreach (FolderBase node in folders)
        {
            NodeData flag = GetFlagAndUpdateNode(node, nodesLookup);
            if (flag.ColorIndex == 0 || !flag.ColorToSubFolders)
            {
                if (node.Parent != null)
                {
                    flag = FindNodeData(node.Parent, node.Parent.CanonicalPath, true, nodesLookup);
                }
            }
            if (!IsEmpty(flag))
            {
                UpdateTreeNodesColor(new List<ShellTreeNode> { node }, flag, nodesLookup);
            }
            if (node.IsExpanded)
            {
                UpdateTreeNodesColor(node.Nodes, flag, nodesLookup);
            }
        }
    }

    /// <summary>
    /// Applies a folder's own record to the node: it sets ColorIndex and sets or clears the
    /// ShowSubDirs flag. A DemoCatalog node gets the flag only when it has children. An empty
    /// record leaves the node unchanged and is returned as it is. Without a collection the search
    /// goes through the cache and then the database; with one, only that collection is searched.
    /// </summary>
    public NodeData GetFlagAndUpdateNode(FolderBase node, IReadOnlyCollection<NodeData> nodesData = null)
    {
        if (!IsValidNode(node)) return new NodeData();
        NodeData nodeData;
        if (nodesData == null)
        {
            nodeData = FindNodeData(node, node.CanonicalPath);
        }
        else
        {
            nodeData = FindNodeData(node, node.CanonicalPath, false,nodesData);
        }
        if (IsEmpty(nodeData)) return nodeData;
        if (nodeData.FilesInSubDirs)
        {
            if (node is not DemoCatalog || node.Nodes.Count > 0)
                node.Flags |= NodeFlags.ShowSubDirs;
        }
        else
        {
            node.Flags &= ~NodeFlags.ShowSubDirs;
        }
        node.ColorIndex = nodeData.ColorIndex;

        return nodeData;
    }

    /// <summary>
    /// Persists the state that the caller has already shown on the node: ColorIndex, a numeric
    /// ImageKey and the ShowSubDirs flag. toSubfolders stores the color as passed down to
    /// subfolders.
    /// </summary>
    public void AddUpdate(FolderBase node, bool toSubfolders = false)
    {
        if (!IsValidNode(node)) return;
        NodeData nodeData = FindNodeData(node, node.CanonicalPath);
        bool isFilesInSubDirs = (node.Flags & NodeFlags.ShowSubDirs) == NodeFlags.ShowSubDirs;
        // When the subfolder flag is on but not yet stored, only that flag is written, and the
        // method returns without looking at color or icon.
        if (isFilesInSubDirs)
        {
            if (IsEmpty(nodeData) || !nodeData.FilesInSubDirs)
            {
                NodeColorDataDto dto = UpdateSubDirsFlag(node, isFilesInSubDirs, nodeData);
                // A null dto drops the stale cache entry, and RestoreDecoration then redraws the
                // node from what the database actually holds.
                StoreNodeData(nodeData, dto);
                if (dto == null)
                    RestoreDecoration(node);
                return;
            }
        }
        if (IsEmpty(nodeData))
        {
            // With no record and no color there is nothing to store.
            if (node.ColorIndex == 0) return;
            // Passing the color down may first prompt the user to clear existing child colors.
            if(toSubfolders)
                OverrideChildColorData(node);
            NodeColorDataDto dto = AddColor(node, toSubfolders);
            StoreNodeData(nodeData, dto);
            if (dto == null) 
                RestoreDecoration(node);
            return;
        }

        // The desired state is built from the node; UpdateColor keeps path, root index, type and
        // subfolder flag from the existing record.
        var newNodeData = new NodeData();
        newNodeData.ColorToSubFolders = toSubfolders;
        newNodeData.ColorIndex = node.ColorIndex;
        if (long.TryParse(node.ImageKey, out long newImageKey) && newImageKey > 0)
            newNodeData.ImageKey = newImageKey;
        // If the user agreed to override child colors, the node's current state is also written
        // through Add before the update below.
        if (toSubfolders)
        {
            if (OverrideChildColorData(node))
                AddColor(node, true);
        }
        // When all three attributes are gone, the record is deleted instead of being stored empty.
        if (node.ColorIndex == 0 && !nodeData.FilesInSubDirs && nodeData.ImageKey == 0)
        {
            bool dbRemoved = _colorProvider.Remove(nodeData.FullPath, nodeData.DbIndex);
            nodeData.ColorIndex = node.ColorIndex;
            _nodesData.Remove(nodeData);
            if(!dbRemoved)
                RestoreDecoration(node);
            return;
        }
        // On failure the cache entry is dropped and the node is redrawn from whatever the database
        // holds.
        bool updated = UpdateColor(nodeData, newNodeData);
        if (!updated)
        {
            _nodesData.Remove(nodeData);
            RestoreDecoration(node);
            return;
        }
        // The written values are mirrored into the cached object, which is added only if it is not
        // already cached.
        nodeData.ColorIndex = node.ColorIndex;
        nodeData.ColorToSubFolders = toSubfolders;
        nodeData.ImageKey = newNodeData.ImageKey;
        if(_nodesData.Contains(nodeData)) return;
        _nodesData.Add(nodeData);
    }

    /// <summary>
    /// Syncs the cache with a database result. Null removes the entry; a cached entry takes the new
    /// values through Assign; any other result is added as a new NodeData.
    /// </summary>
    private void StoreNodeData(NodeData nodeData, NodeColorDataDto dbData)
    {
        if (dbData == null)
        {
            if (nodeData != null)
                _nodesData.Remove(nodeData);
            return;
        }
        if (nodeData != null && _nodesData.Contains(nodeData))
        {
            nodeData.Assign(dbData);
        }
        else
        {
            var newData = new NodeData(dbData);
            _nodesData.Add(newData);
        }
    }
    
    /// <summary>
    /// Sets or clears a folder's custom icon and keeps its color and subfolder flag. For example,
    /// iconId 0 on a folder with no color and no flag deletes its record, while iconId 12 writes a
    /// record with ImageKey 12.
    /// </summary>
    public void AddUpdate(FolderBase node, long iconId)
    {
        if (!IsValidNode(node)) return;
        NodeData nodeData = FindNodeData(node, node.CanonicalPath);
        AssetCategory treeType = GetTreeType(node);
        long folderDbIndex = node.RootDbIndex;
        if (iconId < 1 && nodeData.ColorIndex == 0 && !nodeData.FilesInSubDirs)
        {
            // When nothing was found, FindNodeData returns a blank NodeData, so the node's own
            // path and root index are used instead.
            bool dbRemoved = _colorProvider.Remove(nodeData.FullPath ?? node.CanonicalPath, nodeData.DbIndex > 0 ? nodeData.DbIndex : folderDbIndex);
            _nodesData.Remove(nodeData);
            if(!dbRemoved)
                RestoreDecoration(node);
            return;
        }
        
        // This record goes through Add for both new and existing records, with DbIndex taken from
        // the node's root rather than from the cached record.
        NodeColorDataDto dbData = new NodeColorDataDto()
        {
            AreFilesInSubDirs = nodeData.FilesInSubDirs,
            ColorIndex = nodeData.ColorIndex,
            IsOverrideColor = nodeData.ColorToSubFolders,
            Path = nodeData.FullPath ?? node.CanonicalPath,
            DbIndex = folderDbIndex,
            TreeType = treeType,
            ImageKey = iconId
        };

        bool updated = _colorProvider.Add(dbData);
        if (updated)
        {
            StoreNodeData(nodeData, dbData);
            return;
        }
        _nodesData.Remove(nodeData);
        RestoreDecoration(node);
    }

    /// <summary>
    /// Brings the node back in line with stored data after a failed write. It clears color, flag
    /// and custom icon, re-reads the node's record from the cache or database, and takes the parent
    /// chain's color if an ancestor passes it down. Finally it reapplies the stored icon.
    /// </summary>
    private void RestoreDecoration(FolderBase node)
    {
        if (!IsValidNode(node)) return;
        node.ColorIndex = 0;
        node.Flags &= ~NodeFlags.ShowSubDirs;
        if (long.TryParse(node.ImageKey, out long _))
            node.ImageKey = node.SelectedImageKey = node.DefaultImageKey;
        var nodeData = GetFlagAndUpdateNode(node);
        if (nodeData.ColorIndex == 0 && node.Parent != null)
        {
            NodeData parentData = FindNodeData(node.Parent, node.Parent.CanonicalPath, true);
            if (parentData.ColorToSubFolders)
            {
                node.ColorIndex = parentData.ColorIndex;
            }
        }
        ApplyNodeImage(node, nodeData.ImageKey);
    }

    /// <summary>
    /// Re-syncs a folder's record with the node's ShowSubDirs flag. It recomputes FilesInSubDirs
    /// from the flag and deletes the record if nothing is left. Otherwise it updates the record and
    /// re-reads it from the database.
    /// </summary>
    public void Remove(FolderBase node)
    {
        if (node == null) return;
        NodeData nodeData = FindNodeData(node, node.CanonicalPath);
        NodeColorDataDto GetNodeColorData(long dbIndex)
        {
            return new NodeColorDataDto()
            {
                AreFilesInSubDirs = nodeData.FilesInSubDirs,
                ColorIndex = nodeData.ColorIndex,
                IsOverrideColor = nodeData.ColorToSubFolders,
                Path = nodeData.FullPath,
                DbIndex = dbIndex,
                TreeType = nodeData.TreeType,
                ImageKey = nodeData.ImageKey
            };
        }

        long folderDbIndex = node.RootDbIndex;
        // The cached object is changed here, before any database call.
        nodeData.FilesInSubDirs = (node.Flags & NodeFlags.ShowSubDirs) == NodeFlags.ShowSubDirs;
        if (IsEmpty(nodeData))
        {
            bool dbRemoved = _colorProvider.Remove(nodeData.FullPath ?? node.CanonicalPath , folderDbIndex);
            _nodesData.Remove(nodeData);
            if(!dbRemoved)
                RestoreDecoration(node);
            return;
        }
        NodeColorDataDto dbData = GetNodeColorData(folderDbIndex);
        bool updated = _colorProvider.Update(nodeData.FullPath, folderDbIndex, dbData);
        if (updated)
        {
            // The record is re-read so the cache holds the stored values; if the record is gone,
            // the entry is dropped.
            NodeColorDataDto colorData = _colorProvider.GetByPath(nodeData.FullPath, folderDbIndex);
            if (colorData != null)
            {
                StoreNodeData(nodeData, colorData);
                return;
            }
            _nodesData.Remove(nodeData);
            return;
        }
        _nodesData.Remove(nodeData);
        RestoreDecoration(node);
    }

    /// <summary>
    /// Copies stored decoration from one path and root to another in the provider only; the cache
    /// is untouched. The same path with the same index does nothing.
    /// </summary>
    public void Copy(string oldPath, long oldDbIndex, string newPath, long newDbIndex)
    {
        if (string.Equals(oldPath, newPath) && oldDbIndex == newDbIndex) return;
        _colorProvider.Copy(oldPath, newPath, oldDbIndex, newDbIndex);
    }

    /// <summary>
    /// Rename used when the node is at hand. The cached entry is repointed, then all cached entries
    /// of the old root index are dropped. The provider renames the record and moves it to the new
    /// root index if that changed, and the whole tree is reloaded with update true.
    /// </summary>
    public void Rename(FolderBase node, long oldDbIndex, string newFullPath, string oldFullPath)
    {
        if (string.Equals(newFullPath, oldFullPath)) return;
        var nodeData = FindNodeData(node, oldFullPath);
        int index = _nodesData.IndexOf(nodeData);
        long folderDbIndex = node?.RootDbIndex ?? 0;
        if (index > -1)
        {
            nodeData.FullPath = newFullPath;
            nodeData.DbIndex = folderDbIndex;
            if (_nodesData.Count > index)
            {
                _nodesData[index] = nodeData;
            }
        }
        // Dropping every entry of the old root index makes those records reload from the database
        // under their new keys.
        _nodesData = _nodesData.Where(d => d.DbIndex != oldDbIndex).ToList();
        _colorProvider.Rename(oldFullPath, oldDbIndex, newFullPath, folderDbIndex);
        if (oldDbIndex != folderDbIndex)
            _colorProvider.UpdateDbIndex(newFullPath, oldDbIndex, folderDbIndex);
        UpdateChildNodesOf(node, true);
        node?.TreeView?.Invalidate(node.TreeView.ClientRectangle);
    }
    
    /// <summary>
    /// Variant that is given the current root index. When node is null, only the cache and database
    /// change. The reload uses update false, so only missing records for this folder are fetched.
    /// </summary>
    public void Rename(FolderBase node, long currentDbIndex, long oldDbIndex, string newFullPath, string oldFullPath)
    {
        if (string.Equals(newFullPath, oldFullPath)) return;
        _nodesData = _nodesData.Where(d => d.DbIndex != oldDbIndex).ToList();
        _colorProvider.Rename(oldFullPath, oldDbIndex, newFullPath, currentDbIndex);
        if (oldDbIndex != currentDbIndex)
            _colorProvider.UpdateDbIndex(newFullPath, oldDbIndex, currentDbIndex);
        if (node != null)
        {
            UpdateChildNodesOf(node, false);
            node.TreeView?.Refresh();
        }
    }

    /// <summary>
    /// Removes the folder's record and, through RemoveCascade, the stored records below it. The
    /// database call runs only when a cache entry was removed. FindNodeData caches any record it
    /// finds in the database, so a stored record for the folder is included.
    /// </summary>
    public void Delete(FolderBase node)
    {
        NodeData nodeData = FindNodeData(node, node.CanonicalPath);
        if (_nodesData.Remove(nodeData))
        {
            long folderDbIndex = node.RootDbIndex;
            _colorProvider.RemoveCascade(node.CanonicalPath, folderDbIndex);
        }
    }

    /// <summary>
    /// Looks up a folder's record in the cache by path, root index and tree type, then in the
    /// database by path and root index, and caches a database hit. It never returns null; a blank
    /// NodeData means no record. With searchParent it walks up until a record has a color that is
    /// passed down. For example, an uncolored folder under a parent with color 3 and
    /// ColorToSubFolders returns the parent's record. If no ancestor qualifies, the topmost node's
    /// record is returned.
    /// </summary>
    public NodeData FindNodeData(FolderBase node, string fullPath = null, bool searchParent = false)
    {
        if (node == null || (node.TreeView == null && fullPath == null)) return new NodeData();

        var nodeType = GetTreeType(node);
        long parentDbIndex = node.RootDbIndex;
        fullPath = fullPath ?? node.CanonicalPath;
        // With a root index of 0 or below, a cached entry matches by path alone, whatever its
        // DbIndex.
        NodeData nodeData = _nodesData.FirstOrDefault(nd => ((parentDbIndex > 0 && nd.DbIndex == parentDbIndex && PathEquals(nd, fullPath)) ||
                                                             (parentDbIndex < 1 && PathEquals(nd, fullPath))) && nd.TreeType == nodeType);
        if (IsEmpty(nodeData))
        {
            var dto = _colorProvider.GetByPath(fullPath, parentDbIndex);
            if (dto != null)
            {
                nodeData = new NodeData(dto);
                _nodesData.Add(nodeData);
            }
        }
        nodeData ??= new NodeData();
        if (searchParent)
        {
            if (nodeData.ColorIndex == 0 || !nodeData.ColorToSubFolders)
            {
                if (node.Parent != null)
                {
                    nodeData = FindNodeData(node.Parent, node.Parent.CanonicalPath, searchParent);
                }
            }
        }
        return nodeData;
    }

    /// <summary>
    /// Same search over a given collection only: there is no database fallback and nothing is added
    /// to the cache.
    /// </summary>
    private static NodeData FindNodeData(FolderBase node, string fullPath, bool searchParent, IEnumerable<NodeData> nodesData)
    {
        if (node == null || (node.TreeView == null && fullPath == null)) return new NodeData();

        var nodeType = GetTreeType(node);
        long parentDbIndex = node.RootDbIndex;
        fullPath = fullPath ?? node.CanonicalPath;
        var nodeData = nodesData.FirstOrDefault(nd => ((parentDbIndex > 0 && nd.DbIndex == parentDbIndex && PathEquals(nd, fullPath)) ||
                                                 (parentDbIndex < 1 && PathEquals(nd, fullPath))) && nd.TreeType == nodeType) ??
                       new NodeData();
        
        if (searchParent)
        {
            if (nodeData.ColorIndex == 0 || !nodeData.ColorToSubFolders)
            {
                if (node.Parent != null)
                {
                    nodeData = FindNodeData(node.Parent, node.Parent.CanonicalPath, searchParent, nodesData);
                }
            }
        }
        return nodeData;
    }
    
    /// <summary>
    /// A node counts only while it is attached to a tree view and not directly under a
    /// SceneMaterialFolder.
    /// </summary>
    public static bool IsValidNode(FolderBase node)
    {
        if (node?.TreeView == null) return false;
        if (node.Parent is SceneMaterialFolder) return false;
        return true;
    }

    /// <summary>
    /// Builds a new record from the node's shown color and numeric ImageKey, with the subfolder
    /// flag off. It returns that record only if Add succeeded, otherwise null.
    /// </summary>
    private NodeColorDataDto AddColor(FolderBase node, bool colorToSubdirs)
    {
        if (node == null) return null;
        long folderDbIndex = node.RootDbIndex;
        NodeColorDataDto dbData = new NodeColorDataDto()
        {
            AreFilesInSubDirs = false,
            ColorIndex = node.ColorIndex,
            DbIndex = folderDbIndex,
            IsOverrideColor = colorToSubdirs,
            Path = node.CanonicalPath,
            TreeType = GetTreeType(node),
            ImageKey = 0
        };
        if (long.TryParse(node.ImageKey, out long imageKey) && imageKey > 0)
            dbData.ImageKey = imageKey;
        bool updated = _colorProvider.Add(dbData);
        if (!updated)
        {
            return null;
        }
        return dbData;
    }

    /// <summary>
    /// Combines the identity of the old record with the color, override and icon of the new one,
    /// and updates the record in place by its old path and root index.
    /// </summary>
    private bool UpdateColor(NodeData oldNodeData, NodeData newNodeDate)
    {
        NodeColorDataDto dbData = new NodeColorDataDto()
        {
            AreFilesInSubDirs = oldNodeData.FilesInSubDirs,
            ColorIndex = newNodeDate.ColorIndex,
            IsOverrideColor = newNodeDate.ColorToSubFolders,
            Path = oldNodeData.FullPath,
            DbIndex =  oldNodeData.DbIndex,
            TreeType = oldNodeData.TreeType,
            ImageKey = newNodeDate.ImageKey
        };
        bool updated = _colorProvider.Update(oldNodeData.FullPath, oldNodeData.DbIndex, dbData);
        return updated;
    }
    
    /// <summary>
    /// Looks for colored records under the folder and, if there are any, asks the user whether to
    /// replace them. On Yes it calls the provider's OverrideColors, drops all cached entries of
    /// this root so they reload, and returns true. Otherwise nothing changes and it returns false.
    /// </summary>
    private bool OverrideChildColorData(FolderBase node)
    {
        if (node == null) return false;
        long parentDbIndex = node.RootDbIndex;
        AssetCategory treeType = GetTreeType(node);
        var childColorData = _colorProvider.GetSubdirs(node.CanonicalPath, parentDbIndex, (int)treeType, false).ToArray().Where(d => d.ColorIndex != 0);
        var enumerable = childColorData as NodeColorDataDto[] ?? childColorData.ToArray();
        if (enumerable.Any())
        {
            var result = new MessageBoxEx(MessageBoxButtons.YesNo, MessageBoxIcon.Question)
            {
                Caption = Resources.TreeNodesData_OverrideColorsCaption,
                Message = Resources.TreeNodesData_OverrideColorsToSubfoldersMessage,
                FitButtons = true,
                Yes = "Override color",
                No = "Keep color"
            }.ShowDialog();
            if (result == DialogResult.Yes)
            {
                _colorProvider.OverrideColors(node.CanonicalPath, parentDbIndex, 0);
                _nodesData = _nodesData.Where(d => d.DbIndex != parentDbIndex).ToList();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes only the subfolder flag. With no existing record it adds one with no color or icon;
    /// otherwise it updates the record and keeps its other fields. It returns the written data, or
    /// null on failure.
    /// </summary>
    private NodeColorDataDto UpdateSubDirsFlag(FolderBase node, bool isFilesInSubDirs, NodeData nodeData)
    {
        NodeColorDataDto dbData;
        bool dbUpdated;
        if (IsEmpty(nodeData))
        {
            if (node == null) return null;
            long folderDbIndex = node.RootDbIndex;
            dbData = new NodeColorDataDto()
            {
                AreFilesInSubDirs = isFilesInSubDirs,
                ColorIndex = 0,
                DbIndex = folderDbIndex,
                IsOverrideColor = false,
                Path = node.CanonicalPath,
                TreeType = GetTreeType(node),
                ImageKey = 0
            };
            dbUpdated = _colorProvider.Add(dbData);
        }
        else
        {
            dbData = new NodeColorDataDto()
            {
                AreFilesInSubDirs = isFilesInSubDirs,
                ColorIndex = nodeData.ColorIndex,
                IsOverrideColor = nodeData.ColorToSubFolders,
                Path = nodeData.FullPath,
                DbIndex = nodeData.DbIndex,
                TreeType = nodeData.TreeType,
                ImageKey = nodeData.ImageKey
            };
            dbUpdated = _colorProvider.Update(nodeData.FullPath, nodeData.DbIndex, dbData);
        }
        if (!dbUpdated)
        {
            return null;
        }
        return dbData;
    }

    /// <summary>
    /// Walks the nodes and applies each one's own record. A node with no color inherits
    /// parentData's color when parentData passes it down. Example: parentData has color 3, passed
    /// down. A child with no color shows 3. A child colored 5 without pass-down shows 5, but its
    /// own children still inherit 3. A child colored 5 with pass-down hands 5 to its children. Only
    /// expanded nodes are descended.
    /// </summary>
    private void UpdateTreeNodesColor(IEnumerable nodes, NodeData parentData, IReadOnlyCollection<NodeData> nodesData = null)
    {
        foreach (TreeNode note in nodes)
        {
            if (note is not FolderBase node) continue;
            if (!IsValidNode(node)) continue;
            NodeData nodeData = GetFlagAndUpdateNode(node, nodesData);
            NodeData parent;
            if (nodeData.ColorIndex == 0)
            {
                node.ColorIndex = parentData.ColorToSubFolders ? parentData.ColorIndex : 0;
                parent = parentData;
            }
            else if (nodeData.ColorToSubFolders)
            {
                node.ColorIndex = nodeData.ColorIndex;
                parent = nodeData;
            }
            else
            {
                node.ColorIndex = nodeData.ColorIndex;
                parent = parentData;
            }
            ApplyNodeImage(node, nodeData.ImageKey);
            if (node.IsExpanded)
            {
                UpdateTreeNodesColor(node.Nodes, parent, nodesData);
            }
        }
    }

    /// <summary>
    /// Nodes outside a TreeviewAsset count as AllTypes.
    /// </summary>
    private static AssetCategory GetTreeType(TreeNode node)
    {
        if (!(node.TreeView is TreeviewAsset treeView)) return AssetCategory.AllTypes;
        return treeView.Type;
    }

    /// <summary>
    /// A record is empty when it has no color, no subfolder flag and no custom icon; null also
    /// counts as empty.
    /// </summary>
    public static bool IsEmpty(NodeData data)
    {
        return data == null || (data.ColorIndex == 0 && 
                                !data.FilesInSubDirs &&
                                data.ImageKey < 1);
    }

    /// <summary>
    /// Returns the topmost ancestor; a null node gives null.
    /// </summary>
    private static FolderBase GetRoot(FolderBase node)
    {
        while (node?.Parent != null)
        {
            node = node.Parent;
        }
        return node;
    }

    /// <summary>
    /// Case-insensitive full-path comparison, used for all path matching on cached records.
    /// </summary>
    private static bool PathEquals(NodeData nodeData, string fullPath)
    {
        return nodeData.FullPath.EqualsIgnoreCase(fullPath);
    }

    /// <summary>
    /// Same parent walk as the cache search, but each step is a single dictionary lookup in
    /// NodeDataLookup.
    /// </summary>
    private static NodeData FindNodeData(FolderBase node, string fullPath, bool searchParent, NodeDataLookup lookup)
    {
        if (node == null || (node.TreeView == null && fullPath == null)) return new NodeData();

        var nodeType = GetTreeType(node);
        long parentDbIndex = node.RootDbIndex;
        fullPath = fullPath ?? node.CanonicalPath;
        var nodeData = lookup.Find(fullPath, parentDbIndex, nodeType);

        if (searchParent)
        {
            if (nodeData.ColorIndex == 0 || !nodeData.ColorToSubFolders)
            {
                if (node.Parent != null)
                {
                    nodeData = FindNodeData(node.Parent, node.Parent.CanonicalPath, searchParent, lookup);
                }
            }
        }

        return nodeData;
    }

    /// <summary>
    /// Lookup-based twin of the public GetFlagAndUpdateNode, with the same changes to the node.
    /// </summary>
    private NodeData GetFlagAndUpdateNode(FolderBase node, NodeDataLookup lookup)
    {
        if (!IsValidNode(node)) return new NodeData();
        NodeData nodeData = FindNodeData(node, node.CanonicalPath, false, lookup);
        if (IsEmpty(nodeData)) return nodeData;
        if (nodeData.FilesInSubDirs)
        {
            if (node is not DemoCatalog || node.Nodes.Count > 0)
                node.Flags |= NodeFlags.ShowSubDirs;
        }
        else
        {
            node.Flags &= ~NodeFlags.ShowSubDirs;
        }

        node.ColorIndex = nodeData.ColorIndex;

        return nodeData;
    }

    /// <summary>
    /// Lookup-based twin of the walk above, used by both UpdateChildNodesOf overloads.
    /// </summary>
    private void UpdateTreeNodesColor(IEnumerable nodes, NodeData parentData, NodeDataLookup lookup)
    {
        foreach (TreeNode note in nodes)
        {
            if (note is not FolderBase node) continue;
            if (!IsValidNode(node)) continue;
            NodeData nodeData = GetFlagAndUpdateNode(node, lookup);
            NodeData parent;
            if (nodeData.ColorIndex == 0)
            {
                node.ColorIndex = parentData.ColorToSubFolders ? parentData.ColorIndex : 0;
                parent = parentData;
            }
            else if (nodeData.ColorToSubFolders)
            {
                node.ColorIndex = nodeData.ColorIndex;
                parent = nodeData;
            }
            else
            {
                node.ColorIndex = nodeData.ColorIndex;
                parent = parentData;
            }
            ApplyNodeImage(node, nodeData.ImageKey);
            if (node.IsExpanded)
            {
                UpdateTreeNodesColor(node.Nodes, parent, lookup);
            }
        }
    }

    /// <summary>
    /// Empties only the cache; the database records stay and are reloaded on demand.
    /// </summary>
    public void Clear()
    {
        _nodesData.Clear();
    }

    /// <summary>
    /// Makes the loader reload its fonts and drops every loaded icon from the local list. It also
    /// removes numeric keys from each given tree's ImageList. ApplyNodeImage fetches the icons
    /// again when nodes are next decorated.
    /// </summary>
    public void RefreshIcons(params TreeView[] trees)
    {
        _colorProvider?.IconsLoader?.GetFonts(true);
        _nodesCustomImageList?.Images?.Clear();
        if (trees == null) return;
        foreach (TreeView tree in trees)
        {
            var treeImageList = tree?.ImageList;
            if (treeImageList == null || treeImageList.Images.Count == 0) continue;
            // ToList takes a snapshot of the keys, because the collection changes while keys are
            // removed.
            foreach (string key in treeImageList.Images.Keys.Cast<string>().Where(key => long.TryParse(key, out _)).ToList())
            {
                treeImageList.Images.RemoveByKey(key);
            }
        }
    }
    
    public void Dispose()
    {
        Clear();
        _colorProvider?.IconsLoader?.Dispose();
    }

    #region Tree nodes hidden

    /// <summary>
    /// Exclusion file of the current category, for example "ExcludeAllTypes.data" in the settings
    /// folder. It changes whenever _categoryFilter does.
    /// </summary>
    private string ExcludeDirsFile =>
        Path.Combine(_rootPath, $"{DIRECTORIES_SECTION}{_categoryFilter.ToString()}.data");

    /// <summary>
    /// Switches to the category if needed, then reads the flag from the file on every call, with
    /// false as the default.
    /// </summary>
    public bool IsShowHiddenDirectories(AssetCategory treeType)
    {
        UpdateFiltersList(treeType);
        _showHiddenDirectories = IniSettings.GetIniSettingType(ExcludeDirsFile, SETTINGS_SECTION, "ShowHiddenDirectories",false);
        return _showHiddenDirectories;
    }

    /// <summary>
    /// The new value is written to the category's file at once.
    /// </summary>
    public void UpdateShowHiddenDirectories(AssetCategory treeType, bool newValue)
    {
        UpdateFiltersList(treeType);
        _showHiddenDirectories = newValue;
        IniSettings.SetIniSetting(ExcludeDirsFile, SETTINGS_SECTION, "ShowHiddenDirectories", _showHiddenDirectories);
    }
    
    /// <summary>
    /// Read from the file on every call, with true as the default.
    /// </summary>
    public bool IsExcludeFromSearch(AssetCategory treeType)
    {
        UpdateFiltersList(treeType);
        _excludeFromSearch = IniSettings.GetIniSettingType(ExcludeDirsFile, SETTINGS_SECTION, "ExcludeFromSearch",true);
        return _excludeFromSearch;
    }

    public void UpdateExcludeFromSearch(AssetCategory treeType, bool newValue)
    {
        UpdateFiltersList(treeType);
        _excludeFromSearch = newValue;
        IniSettings.SetIniSetting(ExcludeDirsFile, SETTINGS_SECTION, "ExcludeFromSearch", _excludeFromSearch);
    }
    
    /// <summary>
    /// Builds list items for the exclusion entries. An entry such as ":42" is looked up as db index
    /// 42 in the given database and shown as "&lt;directory type&gt;: &lt;path&gt;". It shows
    /// "Category: &lt;path&gt;" instead when the type is among the values
    /// EnumExtensions.ToArray&lt;FavoritesType, DirectoryType&gt; yields, and the item Tag then
    /// holds the index. Other entries, or indexes without a row, show their raw text. The item Name
    /// is always the raw entry.
    /// </summary>
    public ListViewItem[] GetHiddenDirectories(AssetCategory treeType, TreeDataBase dataBase)
    {
        UpdateFiltersList(treeType);
        if (_hiddenNodes == null) return [];
        var items = new List<ListViewItem>();
        // The pattern also accepts ":" alone; long.TryParse fails on the empty remainder, so such
        // an entry shows as plain text.
        var indexPattern = new Regex(@"^:\d*$");
        foreach (string nodeName in _hiddenNodes)
        {
            ListViewItem item;
            if (indexPattern.IsMatch(nodeName) && long.TryParse(nodeName.TrimStart(':'), out long nodeIndex))
            {
                using DataTable data = dataBase.GetNodeData(nodeIndex);
                if (data != null && data.Rows.Count > 0)
                {
                    string text = data.Rows[0].Field<string>(Column.Path);
                    var dirType = (DirectoryType)data.Rows[0].Field<long>(Column.DirectoryType);
                    if (EnumExtensions.ToArray<FavoritesType, DirectoryType>().Contains(dirType))
                    {
                        text = $"Category: {text}";
                    }
                    else
                    {
                        text = $"{dirType}: {text}";
                    }
                    item = new ListViewItem(text)
                    {
                        Tag = nodeIndex,
                        Name = nodeName
                    };
                    UpdateItem(item, text);
                    items.Add(item);
                    continue;
                }
            }
            item = new ListViewItem(nodeName)
            {
                Name = nodeName
            };
            UpdateItem(item, nodeName);
            items.Add(item);
        }
        return items.ToArray();
    }

    /// <summary>
    /// Checks for an index entry ":&lt;dbIndex&gt;"; while hidden directories are shown, nothing
    /// counts as hidden.
    /// </summary>
    public bool IsNodeHidden(AssetCategory treeType, long nodeDbIndex)
    {
        bool hidden = false;
        UpdateFiltersList(treeType);
        if (_hiddenNodes == null || _hiddenNodes.Count < 1) return hidden;
        if (_showHiddenDirectories) return hidden;
        return _hiddenNodes.Contains(":" + nodeDbIndex);
    }

    /// <summary>
    /// Catalog nodes match only by db index. Other folders are checked in order by display text, by
    /// name, by tree full path (or by fullPath when the node is detached), and then by the wildcard
    /// patterns against the file-name part of Name. All text comparisons ignore case.
    /// </summary>
    public bool IsNodeHidden(AssetCategory treeType, ShellTreeNode treeNode, string fullPath)
    {
        bool hidden = false;
        if (treeNode is not FolderBase node || !IsNodeValid(node)) return hidden;
        UpdateFiltersList(treeType);
        if (_hiddenNodes == null || _hiddenNodes.Count < 1) return hidden;
        if (_showHiddenDirectories) return hidden;
        if (node is Catalog)
        {
            if (node.DbIndex < 1) return hidden;
            return _hiddenNodes.Contains(":" + node.DbIndex);
        }
        hidden = _hiddenNodes.Contains(node.Text, StringComparer.OrdinalIgnoreCase);
        if (!hidden) hidden = _hiddenNodes.Contains(node.Name, StringComparer.OrdinalIgnoreCase);
        if (!hidden)
        {
            if (node.TreeView != null)
            {
                hidden = _hiddenNodes.Contains(node.FullPath, StringComparer.OrdinalIgnoreCase);
            }
            else if (!string.IsNullOrWhiteSpace(fullPath))
            {
                hidden = _hiddenNodes.Contains(fullPath, StringComparer.OrdinalIgnoreCase);
            }
        }
        if (!hidden && _regexPatterns.Count > 0) hidden = _regexPatterns.Any(regex => regex.IsMatch(node.Name.GetFileName()));
        return hidden;
    }

    /// <summary>
    /// Path check without a node: it tests the file-name part, then the whole path, then the
    /// wildcard patterns against the file-name part.
    /// </summary>
    public bool IsHiddenPath(AssetCategory treeType, string path)
    {
        bool hidden = false;
        if (string.IsNullOrWhiteSpace(path)) return hidden;
        UpdateFiltersList(treeType);
        if (_hiddenNodes == null || _hiddenNodes.Count < 1) return hidden;
        if (_showHiddenDirectories) return hidden;
        hidden = _hiddenNodes.Contains(path.GetFileName(), true);
        if (!hidden) hidden = _hiddenNodes.Contains(path, true);
        if (!hidden && _regexPatterns.Count > 0) hidden = _regexPatterns.Any(regex => regex.IsMatch(path.GetFileName()));
        return hidden;
    }

    /// <summary>
    /// Returns a predicate over a snapshot of the current entries and patterns, so later changes to
    /// the exclusions do not reach it. When hidden directories are shown or there are no entries,
    /// it hides nothing.
    /// </summary>
    public Func<string, bool> CreateHiddenPathPredicate(AssetCategory treeType)
    {
        UpdateFiltersList(treeType);
        if (_showHiddenDirectories || _hiddenNodes == null || _hiddenNodes.Count < 1)
            return _ => false;

        var hiddenNodes = new HashSet<string>(_hiddenNodes, StringComparer.OrdinalIgnoreCase);
        var regexPatterns = _regexPatterns?.ToArray() ?? Array.Empty<Regex>();

        return path =>
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            var fileName = path.GetFileName();
            return hiddenNodes.Contains(fileName) ||
                   hiddenNodes.Contains(path) ||
                   regexPatterns.Any(regex => regex.IsMatch(fileName));
        };
    }
    
    /// <summary>
    /// Adds one trimmed entry. Only a new entry is written to the file, after which the list is
    /// reloaded from that file, which also rebuilds the patterns.
    /// </summary>
    public void ExcludeByText(AssetCategory treeType, string text)
    {
        if(string.IsNullOrWhiteSpace(text)) return;
        UpdateFiltersList(treeType);
        text = text.Trim();
        if (_hiddenNodes.AddUnique(text, true))
        {
            IniSettings.SetIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION, text, string.Empty);
            UpdateFiltersList(treeType, true);
        }
    }

    /// <summary>
    /// Batch add: entries are not trimmed. New ones are written one by one, and the patterns are
    /// rebuilt without reloading the file.
    /// </summary>
    public void ExcludeByText(AssetCategory treeType, IEnumerable<string> textArray)
    {
        if (textArray == null) return;
        var nodes = textArray as string[] ?? textArray.ToArray();
        if (!nodes.Any()) return;
        UpdateFiltersList(treeType);
        List<string> newEntries = [];
        foreach (string text in nodes)
        {
            if(string.IsNullOrWhiteSpace(text)) continue;
            if (_hiddenNodes.AddUnique(text, true))
            {
                newEntries.Add(text);
            }
        }
        foreach (string text in newEntries)
        {
            IniSettings.SetIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION, text, string.Empty);
        }
        UpdateFilterRegex();
    }

    /// <summary>
    /// Index entries use the ":&lt;index&gt;" form that IsNodeHidden checks; indexes of zero or
    /// below are ignored.
    /// </summary>
    public void ExcludeByDbIndex(AssetCategory treeType, long dbIndex)
    {
        if (dbIndex <= 0) return;
        ExcludeByText(treeType, $":{dbIndex}");
    }

    public void ExcludeByDbIndex(AssetCategory treeType, IEnumerable<long> dbIndexes)
    {
        if (dbIndexes == null) return;
        List<long> indexes = dbIndexes.ToList();
        indexes.RemoveAll(dbIndex => dbIndex <= 0);
        if (!indexes.Any()) return;
        var textArray = indexes.Select(dbIndex => $":{dbIndex}");
        ExcludeByText(treeType, textArray);
    }

    /// <summary>
    /// Removes every case-insensitive match from the list and rebuilds the patterns. With
    /// updateFile, the file's section is deleted and each remaining entry is written back. Without
    /// it, the file keeps the entry until UpdateFiltersList writes the list out.
    /// </summary>
    private void RemoveFromExcludes(AssetCategory treeType, string text, bool updateFile = false)
    {
        UpdateFiltersList(treeType);
        if (_hiddenNodes.RemoveAll(data => data.Equals(text, StringComparison.OrdinalIgnoreCase)) > 0)
        {
            UpdateFilterRegex();
        }
        if(!updateFile) return;
        IniSettings.DelIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION);
        foreach (string txt in _hiddenNodes)
        {
            IniSettings.SetIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION, txt, string.Empty);
        }
    }

    public void RemoveFromExcludes(string text, bool updateFile = false)
    {
        RemoveFromExcludes(_categoryFilter, text, updateFile);
    }

    /// <summary>
    /// Loads the exclusion list when the category changes, when forceUpdate is set, or on first
    /// use.
    /// </summary>
    public void UpdateFiltersList(AssetCategory treeType, bool forceUpdate = false)
    {
        if (_categoryFilter != treeType || forceUpdate || _hiddenNodes == null)
        {
            // Before switching, the current list is written back to the old category's file.
            // ExcludeDirsFile still points there because _categoryFilter is reassigned only
            // afterwards. An AllTypes list or an empty list is not written back.
            if (_categoryFilter != AssetCategory.AllTypes && _hiddenNodes != null && _hiddenNodes.Count > 0)
            {
                IniSettings.DelIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION);
                foreach (string txt in _hiddenNodes)
                {
                    IniSettings.SetIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION, txt, string.Empty);
                }
                _hiddenNodes.Clear();
            }
            // All state is reset to defaults, then read from the new category's file if that file
            // exists.
            _categoryFilter = treeType;
            _showHiddenDirectories = false;
            _excludeFromSearch = true;
            _regexPatterns = [];
            _hiddenNodes = [];
            if (File.Exists(ExcludeDirsFile))
            {
                _hiddenNodes = IniSettings.GetIniSetting(ExcludeDirsFile, DIRECTORIES_SECTION, true).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                _showHiddenDirectories = IniSettings.GetIniSettingType(ExcludeDirsFile, SETTINGS_SECTION, "ShowHiddenDirectories",_showHiddenDirectories);
                _excludeFromSearch = IniSettings.GetIniSettingType(ExcludeDirsFile, SETTINGS_SECTION, "ExcludeFromSearch",_excludeFromSearch);
                // Blank entries and a lone "*" are discarded, so a bare wildcard never turns into
                // a pattern.
                _hiddenNodes.RemoveAll(txt => string.IsNullOrWhiteSpace(txt) || txt == "*");
                UpdateFilterRegex();
            }
        }

        if (_hiddenNodes == null)
        {
            _hiddenNodes = [];
            _regexPatterns = [];
        }
    }

    /// <summary>
    /// Turns entries containing "*" into case-insensitive regexes and skips duplicates. Example:
    /// "*.bak" becomes "*.BAK", is escaped to "\*\.BAK" and ends as ".*\.BAK". A ".*" in an entry
    /// is first folded to "*", so "foo.*" gives "FOO.*". The patterns are not anchored, so "temp*"
    /// also matches "mytempdir".
    /// </summary>
    private void UpdateFilterRegex()
    {
        _regexPatterns = [];
        List<string> patterns = [];
        foreach (string text in _hiddenNodes)
        {
            if (text.Contains("*"))
            {
                string pattern = text.Replace(".*", "*").ToUpperInvariant();
                pattern = Regex.Escape(pattern);
                pattern = pattern.Replace("\\*", ".*");
                if (!patterns.Contains(pattern))
                {
                    patterns.Add(pattern);
                    var regex = new Regex(pattern, RegexOptions.IgnoreCase);
                    _regexPatterns.Add(regex);
                }
            }
        }
    }
    
    /// <summary>
    /// Unlike IsValidNode, this does not require the node to be in a tree view, so detached nodes
    /// can still be checked with a path.
    /// </summary>
    private static bool IsNodeValid(FolderBase node)
    {
        if (node == null) return false;
        if (node.Parent is SceneMaterialFolder)
        {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Labels longer than 15 characters get a tooltip with the full text.
    /// </summary>
    private static void UpdateItem(ListViewItem item, string text)
    {
        if(text.Length > 15) item.ToolTipText = text;
    }
    
    /// <summary>
    /// Path index over a snapshot of the cache, used during tree walks. Entries without a path are
    /// skipped, and later cache changes are not seen.
    /// </summary>
    private sealed class NodeDataLookup
    {
        private readonly Dictionary<string, List<NodeData>> _byPath = new(StringComparer.OrdinalIgnoreCase);

        public NodeDataLookup(IEnumerable<NodeData> nodes)
        {
            foreach (NodeData node in nodes)
            {
                if (node.FullPath == null) continue;
                if (!_byPath.TryGetValue(node.FullPath, out var list))
                {
                    _byPath[node.FullPath] = list = new List<NodeData>(1);
                }
                list.Add(node);
            }
        }

        /// <summary>
        /// Returns the first entry for the path with the same tree type and, when parentDbIndex is
        /// positive, the same root index. Otherwise it returns a blank NodeData, never null.
        /// </summary>
        public NodeData Find(string fullPath, long parentDbIndex, AssetCategory treeType)
        {
            if (fullPath == null || !_byPath.TryGetValue(fullPath, out var candidates))
                return new NodeData();

            foreach (NodeData n in candidates)
            {
                if (n.TreeType != treeType) continue;
                if (parentDbIndex > 0 && n.DbIndex != parentDbIndex) continue;
                return n;
            }

            return new NodeData();
        }
    }
    #endregion
}
