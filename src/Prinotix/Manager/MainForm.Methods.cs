using Autodesk.Max;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using static Prinotix.Helpers;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.TreeViewData;
using Prinotix.Proxy;
using Prinotix.Settings;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using MaxCustomControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using SearchFlags = Prinotix.Configuration.SearchFlags;

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        #region Demo

        private void AddDemoCatalogsCore()
        {
            if (CurrentTreeView == null)
                return;
            TreeDataBase tdb = PluginContext.DataBase;
            // Default location, used only when the ini has no InstallDemo Path.
            string demoSettings = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"Prinotix\\"), $"Demo-Assets\\");
            // demoIniFile ist die zentrale, geteilte DemoAssets.ini (siehe GetDemoIniFile).
            GetDemoIniFile();
            demoSettings = IniSettings.GetIniSetting(demoIniFile, "InstallDemo", "Path", demoSettings);
            bool Uninstall = IniSettings.GetIniSettingType<bool>(demoIniFile, "InstallDemo", "Uninstall", false);
            if (Uninstall)
            {
                // Relation rows are deleted before the catalog rows they reference, in the same
                // batch.
                var sqlitStr = string.Format("DELETE FROM {0} WHERE {1} IN (SELECT {2} FROM {3}  WHERE {4} = {5});", Tables.file, Column.ParentId, Column.ID, Tables.directory, Column.DirectoryType, 6);
                sqlitStr += string.Format("DELETE FROM {0}  WHERE {1} = {2};", Tables.directory, Column.DirectoryType, 6);
                tdb.UpdateTable(sqlitStr);
                // Demo-Catalogs aus dem Tree entfernen, damit die
                // Demo-Migration beim naechsten Installieren neu laufen kann.
                RemoveDemoBrandNodes();
                // Brand-Migrations-Flag verwerfen.
                IniSettings.DelIniSetting(demoIniFile, DEMO_MIGRATED_SECTION);
                // Install is reset and Uninstall deleted, so the uninstall runs only once.
                IniSettings.SetIniSetting<bool>(demoIniFile, "InstallDemo", "Install", false, false);
                IniSettings.DelIniSetting(demoIniFile, "InstallDemo", "Uninstall");
                return;
            }
            else
            {
                string installedPath = IniSettings.GetIniSetting(demoIniFile, "InstallDemo", "PreviousPath", "");
                string newPath = demoSettings;
                // When the demo path has changed and the process is Move, stored node paths are
                // rewritten from the old path to the new one. Both keys are cleared either way, so
                // this happens once.
                if (!AssetPath.IsPathEquals(installedPath, newPath))
                {
                    if (IniSettings.GetIniSetting(demoIniFile, "InstallDemo", "Process", "") == "Move")
                    {
                        long parentId = 0;
                        tdb.GetDbService().UpdateNodeRename(parentId, newPath, installedPath);
                    }
                    IniSettings.DelIniSetting(demoIniFile, "InstallDemo", "Process");
                    IniSettings.DelIniSetting(demoIniFile, "InstallDemo", "PreviousPath");
                }
                bool install = IniSettings.GetIniSettingType<bool>(demoIniFile, "InstallDemo", "Install", false);
                if (install)
                {
                    // Deleting the per-brand Demo-*.ini files forgets which brands were installed,
                    // so every brand is offered again. The Install key is removed so this reset is
                    // one-time.
                    foreach (var file in Directory.GetFiles(PluginContext.Paths.Settings, "Demo-*.ini"))
                    {
                        File.Delete(file);
                    }
                    IniSettings.DelIniSetting(demoIniFile, "InstallDemo", "Install");
                }
            }
            // Demo assets are stored per category, in a subfolder named after the tree type.
            demoSettings = Path.Combine(demoSettings, CurrentTreeView.Type.ToString());
            if (!Directory.Exists(demoSettings))
                return;
            foreach (var dir in Directory.GetDirectories(demoSettings, "*"))
            {
                List<string> installedDir = new List<string>();
                // One INI file per brand/catalog ("Demo-<brand>.ini"), shared by
                // every Demo level. Section = Type, keys = catalog names.
                string savedDir = Path.GetFileName(dir);
                string catalogIniFile = Path.Combine(PluginContext.Paths.Settings, "Demo-" + savedDir + ".ini");
                // Brands listed in the ini were installed before. A brand the user has since
                // removed is not recreated.
                if (File.Exists(catalogIniFile))
                    installedDir = IniSettings.GetIniSetting(catalogIniFile, CurrentTreeView.Type.ToString(), true).ToList();
                string demoAssets = Path.Combine(dir, "assets.xml");
                DemoAssets dac = GetDemoAssetsData(demoAssets);
                if (dac != null)
                {
                    // The icon width is used for both sides, so the icon is square.
                    int Height = CurrentTreeView.ImageList.ImageSize.Width;
                    Image svgImage = GetSVGImage(dac.SvgIcon, Height);
                    if (svgImage != null)
                    {
                        CurrentTreeView.ImageList.Images.Add(dac.Name, svgImage);
                    }
                    DemoCatalog nodeExist = null;
                    // Nodes are keyed by the assets.xml path, so an existing node is refreshed
                    // instead of added twice.
                    foreach (TreeNode node in CurrentTreeView.Nodes.Find(demoAssets, true))
                    {
                        if (node is DemoCatalog)
                        {
                            nodeExist = (DemoCatalog)node;
                            nodeExist.Name = demoAssets;
                            nodeExist.Text = dac.Name;
                            nodeExist.ImageKey = nodeExist.SelectedImageKey = dac.Name;
                        }
                    }
                    bool isNew = false;
                    if (nodeExist == null && !installedDir.Contains(savedDir, true))
                    {
                        // Use the resolved brand root (Demo) instead of CurrentTreeView.
                        DemoRootCatalog nodeParent = GetOrCreateDemoCatalogParentNode(DEMO_CATALOG_NAME);
                        // Without a Demo root this brand is skipped, and the loop continues with
                        // the next one.
                        if (nodeParent == null)
                            continue;
                        nodeExist = new DemoCatalog(dac.Name);
                        nodeExist.Name = demoAssets;
                        nodeExist.Text = dac.Name;
                        nodeExist.ImageKey = nodeExist.SelectedImageKey = dac.Name;
                        nodeParent.Nodes.Add(nodeExist);
                        tdb.AddNode(nodeExist, true);
                        isNew = true;
                        // Recorded right after creation, so a later removal is remembered.
                        IniSettings.SetIniSetting<bool>(catalogIniFile, CurrentTreeView.Type.ToString(), savedDir, true, false);
                    }
                    if (nodeExist == null)
                        continue;
                    foreach (var dirs in dac.Directories)
                    {
                        AddDirectoryNodesRecursive(dirs, nodeExist, catalogIniFile, installedDir);
                    }
                    if (isNew)
                    {
                        TreeNode node = nodeExist;
                        // The new node and all its ancestors are expanded so it is visible.
                        while (node != null)
                        {
                            node.Expand();
                            node = node.Parent;
                        }
                        ShellTreeNode firstNode = nodeExist;
                        if (nodeExist.Nodes.Count > 0)
                            firstNode = (ShellTreeNode)nodeExist.Nodes[0];
                        CurrentCategoryInfo?.UpdateCurrentNode(firstNode);
                        CurrentTreeView.SelectedNode = firstNode;
                    }
                    // Removing the handler before adding it keeps a single subscription across
                    // repeated calls.
                    CurrentTreeView.ListView.NavigationComplete -= new EventHandler<NavigationCompleteEventArgs>(ListView_DemoNavigationComplete);
                    CurrentTreeView.ListView.NavigationComplete += new EventHandler<NavigationCompleteEventArgs>(ListView_DemoNavigationComplete);
                }
            }
        }

        private string GetCategoryKey()
        {
            // The key looks like "LIGHT.00001a2b". Saved demo root ids and migration flags are
            // kept per category and per database, so switching databases never reuses a foreign
            // id. Without a tree view the key starts with ".".
            return (CurrentTreeView == null ? string.Empty : CurrentTreeView.Type.ToString())
                + "." + GetDataBaseFingerprint();
        }

        /// <summary>Short hex hash of the current database connection: Brand ids are
        /// database-local, so saved remembrance must match the very database.</summary>
        private string GetDataBaseFingerprint()
        {
            var db = PluginContext?.Config?.DataBase;
            if (db == null)
                return "0";
            // SQLite databases are told apart by directory only; server databases by type, host,
            // port and user, so two users on one server get different fingerprints.
            string source = string.Equals(db.SQLType, "SQLite", StringComparison.OrdinalIgnoreCase)
                ? "sqlite|" + db.SQLiteDirectory
                : db.SQLType + "|" + db.Host + "|" + db.Port + "|" + db.User;
            // FNV-1a over the lower-cased source string. unchecked lets the multiply wrap modulo
            // 2^32 instead of throwing, and "x8" pads to eight hex digits, so a hash of 0x1a2b
            // becomes "00001a2b".
            unchecked // FNV-1a
            {
                uint hash = 2166136261;
                foreach (char c in source.ToLowerInvariant())
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return hash.ToString("x8");
            }
        }

        private string GetDemoIniFile()
        {
            if (!string.IsNullOrWhiteSpace(demoIniFile))
                return demoIniFile;
            string settingsPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"Prinotix\\"), $"Settings\\");
            demoIniFile = Path.Combine(settingsPath, "DemoAssets.ini");
            return demoIniFile;
        }

        private long GetSavedDemoRootId()
        {
            // 0 means none saved; callers only trust values above 0.
            return IniSettings.GetIniSettingType<int>(GetDemoIniFile(), DEMO_ROOT_SECTION, GetCategoryKey(), 0);
        }

        private void SaveDemoRootId(long dbIndex)
        {
            // Ids below 1 mean the node has no database row yet, so nothing is saved.
            if (dbIndex < 1)
                return;
            IniSettings.SetIniSetting<int>(GetDemoIniFile(), DEMO_ROOT_SECTION, GetCategoryKey(), (int)dbIndex, false);
        }

        private void ClearSavedDemoRootId()
        {
            IniSettings.DelIniSetting(GetDemoIniFile(), DEMO_ROOT_SECTION, GetCategoryKey());
        }

        /// <summary>
        /// Creates the Demo brand root node when it is missing from the tree.
        /// </summary>
        private DemoRootCatalog GetOrCreateDemoCatalogParentNode(string defaultCatalogName = DEMO_CATALOG_NAME)
        {
            if (CurrentTreeView == null)
                return null;

            DemoRootCatalog result = ResolveDemoRootCatalog();
            if (result != null)
            {
                return result;
            }

            // INI reset case: create exactly one generic Demo root.
            result = new DemoRootCatalog(defaultCatalogName);
            // The node is added to the tree before AddNode, and the id is saved only after AddNode
            // has assigned a DbIndex.
            CurrentTreeView.Nodes.Add(result);
            // Write through immediately.
            PluginContext.DataBase.AddNode(result, false);
            SaveDemoRootId(result.DbIndex);
            return result;
        }

        /// <summary>
        /// Single resolver for the Demo root: INI entry, then database fallbacks.
        /// </summary>
        private DemoRootCatalog ResolveDemoRootCatalog()
        {
            if (CurrentTreeView == null)
                return null;

            // Saved id first. A stale id, whose node is gone or is not a catalog, is cleared so
            // the database fallback can run.
            long savedId = GetSavedDemoRootId();
            if (savedId > 0)
            {
                FolderBase node = CurrentTreeView.FindNode(savedId);
                if (node is DemoRootCatalog)
                    return (DemoRootCatalog)node;
                // Still loaded as a plain Catalog - promote it.
                if (node is Catalog && !(node is Favorites))
                    return PromoteToDemoRoot((Catalog)node);
                ClearSavedDemoRootId();
            }

            long parentId;
            List<long> brandIds = GetBrandRootIds(out parentId);
            // The fallback only applies when one common parent holds exactly the brand roots.
            if (!IsBrandOnlyCatalog(parentId, brandIds.Count))
                return null;
            var fallback = CurrentTreeView.FindNode(parentId) as Catalog;
            if (fallback == null || fallback is Favorites)
                return null;
            var promoted = PromoteToDemoRoot(fallback);
            if (promoted != null)
                SaveDemoRootId(promoted.DbIndex);
            return promoted;
        }

        /// <summary>
        /// Moves Brand nodes that were imported as Catalog to the Demo root until
        /// this is done at least once.
        /// </summary>
        private void MigrateDemoBrands()
        {
            // Runs at most once per category and database after a full success.
            if (IniSettings.GetIniSettingType<bool>(GetDemoIniFile(), DEMO_MIGRATED_SECTION, GetCategoryKey(), false))
                return;

            long commonParentId;
            List<long> brandIds = GetBrandRootIds(out commonParentId);
            if (brandIds.Count == 0 || CurrentTreeView == null)
            {
                SetDemoBrandsMigrated();
                return;
            }
            // When the brands already share a parent that holds nothing else, that parent is
            // promoted in place and nothing is moved.
            if (IsBrandOnlyCatalog(commonParentId, brandIds.Count))
            {
                var root = CurrentTreeView.FindNode(commonParentId) as Catalog;
                // Never treat Favorites as the user's Brand root.
                if (root != null && !(root is Favorites))
                {
                    DemoRootCatalog demoRoot = PromoteToDemoRoot(root);
                    if (demoRoot != null)
                    {
                        SaveDemoRootId(demoRoot.DbIndex);
                        SetDemoBrandsMigrated();
                        return;
                    }
                }
            }

            // Otherwise a Demo root is found or created, and each brand is moved under it.
            DemoRootCatalog demoCatalog = GetOrCreateDemoCatalogParentNode(DEMO_CATALOG_NAME);
            if (demoCatalog == null)
                return;

            // Fallback only: a catalog flagged as brand root in the database but
            // missing from the tree still gets its move written to the DB.
            DbService dbService = PluginContext.DataBase?.GetDbService();
            int orphanSortOrder = 0;
            bool allDone = true;

            CurrentTreeView.BeginUpdateRefresh();
            try
            {
                foreach (long brandId in brandIds)
                {
                    FolderBase node = CurrentTreeView.FindNode(brandId);
                    if (node != null)
                    {
                        string oldPath = node.FullPath;
                        // Read before the move; after reparenting, the node's root key would no
                        // longer be the brand id.
                        long oldRootId = node.RootDbIndex; // old root key (brand id), not the new Demo root
                        // The node is detached before it is added under the Demo root. MoveNode
                        // runs after that, so the database write sees the new parent.
                        node.Remove();
                        demoCatalog.Nodes.Add(node);
                        PluginContext.DataBase.MoveNode(node, oldPath);
                        // Owner-scoped subtree re-key (owner == moved root); the
                        // old root is passed explicitly.
                        TreeNodesData.Rename(node, node.DbIndex, oldRootId, node.FullPath, oldPath);

                        // Success is judged by the database parent, not the tree. A failed write
                        // leaves allDone false, so the migration is retried.
                        if (IsMovedUnder(brandId, demoCatalog.DbIndex))
                        {
                            Proxy.Logging.Instance.Info(
                                "Demo catalog: brand " + node.Text
                                + " moved into " + demoCatalog.Text);
                        }
                        else
                        {
                            allDone = false;
                            Proxy.Logging.Instance.Warn(
                                "Demo catalog: brand " + node.Text
                                + " is still not under " + demoCatalog.Text + " in database");
                        }
                    }
                    else
                    {
                        // Without a service or a supported category the move cannot be written.
                        // The brand is left for a later retry.
                        if (dbService == null ||
                            !TryGetDbCategory(out DbCategory dbCategory))
                        {
                            allDone = false;
                            continue;
                        }
                        // Nodes missing from the tree are placed after the tree children, each at
                        // the next position. With 3 children and two such nodes, they get 3 and 4.
                        dbService.MoveNode(brandId, demoCatalog.DbIndex, dbCategory,
                            demoCatalog.Nodes.Count + orphanSortOrder);
                        orphanSortOrder++;
                        if (IsMovedUnder(brandId, demoCatalog.DbIndex))
                        {
                            Proxy.Logging.Instance.Warn(
                                $"Demo catalog: brand id {brandId} has no node in the tree, "
                                + "moved in database only");
                        }
                        else
                        {
                            allDone = false;
                            Proxy.Logging.Instance.Warn(
                                $"Demo catalog: failed to move brand id {brandId} in database");
                        }
                    }
                }
            }
            finally
            {
                CurrentTreeView.EndUpdateRefresh();
            }

            // Saved even when incomplete, so the retry finds the same root instead of creating
            // another.
            SaveDemoRootId(demoCatalog.DbIndex);
            // The migrated flag stays unset, so the next call runs the migration again.
            if (!allDone)
            {
                Proxy.Logging.Instance.Warn(
                    "Demo catalog: brand migration incomplete, will retry");
                return;
            }
            SetDemoBrandsMigrated();
        }

        /// <summary>
        /// True when the brand catalog is physically parented under the
        /// given catalog (verified against the database).
        /// </summary>
        private bool IsMovedUnder(long brandId, long parentId)
        {
            DbService dbService = PluginContext.DataBase?.GetDbService();
            if (dbService?.DbConnector == null || brandId < 1 || parentId < 1)
                return false;
            string select = $"SELECT {Column.ParentId} FROM {Tables.directory} " +
                $"WHERE {Column.ID} = {brandId};";
            object actual = dbService.DbConnector.GetVar(select);
            return actual != null && Convert.ToInt64(actual) == parentId;
        }

        private void SetDemoBrandsMigrated()
        {
            IniSettings.SetIniSetting<bool>(GetDemoIniFile(), DEMO_MIGRATED_SECTION, GetCategoryKey(), true, false);
        }

        /// <summary>
        /// Collects all root catalog ids of the brand catalogs of the current
        /// category, plus their common parent id.
        /// </summary>
        private List<long> GetBrandRootIds(out long commonParentId)
        {
            commonParentId = 0;
            List<long> result = new List<long>();
            DbService dbService = PluginContext.DataBase?.GetDbService();
            if (dbService?.DbConnector == null || CurrentTreeView == null)
                return result;
            if (!TryGetDbCategory(out DbCategory dbCategory))
                return result;

            string select =
                $"SELECT {Column.ID}, {Column.ParentId} FROM {Tables.directory}" +
                $" WHERE {Column.Category} = {(byte)dbCategory}" +
                $" AND {Column.DirectoryType} = {6};";
            // Detect true level-1 roots dynamically: a catalog whose parent is NOT itself
            // a brand-root catalog of this category.
            List<long?> rootParents = new List<long?>();
            using (DataTable dt = dbService.DbConnector.GetTable(select))
            {
                if (dt == null || dt.Rows.Count == 0)
                    return result;

                // Two passes are needed: every candidate id is collected first, so a row's parent
                // can be checked no matter where that parent sits in the table.
                HashSet<long> candidateIds = new HashSet<long>();
                foreach (DataRow row in dt.Rows)
                    candidateIds.Add(row.Field<long>(Column.ID));

                foreach (DataRow row in dt.Rows)
                {
                    // A candidate counts as a root when it has no parent or its parent is not a
                    // candidate. With A under 10 and B under A, only A is returned.
                    long? rowParentId = row.Field<long?>(Column.ParentId);
                    if (!rowParentId.HasValue || !candidateIds.Contains(rowParentId.Value))
                    {
                        result.Add(row.Field<long>(Column.ID));
                        rootParents.Add(rowParentId);
                    }
                }
            }
            // commonParentId stays 0 when the roots have different parents or no parent.
            // IsBrandOnlyCatalog rejects 0, so no promotion happens then.
            var distinctParents = rootParents.Distinct().ToList();
            if (distinctParents.Count == 1 && distinctParents[0].HasValue)
                commonParentId = distinctParents[0].Value;
            return result;
        }

        private bool TryGetDbCategory(out DbCategory dbCategory)
        {
            dbCategory = 0;
            if (CurrentTreeView == null)
                return false;
            switch (CurrentTreeView.Type)
            {
                case AssetCategory.LIGHT:
                case AssetCategory.POST_PROCESS:
                case AssetCategory.CONVERTER:
                case AssetCategory.OSD:
                    dbCategory = TreeDataBase.ConvertToDbCategory(CurrentTreeView.Type);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the given catalog exclusively contains the brand root
        /// catalogs of the current category.
        /// </summary>
        private bool IsBrandOnlyCatalog(long parentId, int brandRootCount)
        {
            if (parentId < 1 || brandRootCount < 1)
                return false;
            DbService dbService = PluginContext.DataBase?.GetDbService();
            if (dbService?.DbConnector == null)
                return false;

            string filesCheck = $"SELECT {Column.DirectoryType} FROM {Tables.directory} " +
                $"WHERE {Column.ID} = {parentId};";
            using (DataTable dt = dbService.DbConnector.GetTable(filesCheck))
            {
                if (dt == null || dt.Rows.Count == 0)
                    return false;
                // The parent must have catalog type 2, or it is not treated as a brand container.
                if ((int)dt.Rows[0].Field<long>(Column.DirectoryType) != 2)
                    return false;
            }

            // Must contain exactly the brand roots and nothing else.
            string childCount = $"SELECT COUNT(*) FROM {Tables.directory} " +
                $"WHERE {Column.ParentId} = {parentId};";
            using (DataTable dt = dbService.DbConnector.GetTable(childCount))
            {
                if (dt == null || dt.Rows.Count == 0)
                    return false;
                // Every child row under the parent is counted, so any extra child makes the count
                // differ and the catalog is not brand-only.
                return Convert.ToInt64(dt.Rows[0][0]) == brandRootCount;
            }
        }

        /// <summary>
        /// Replaces a brand root Catalog instance with a
        /// DemoRootCatalog, keeping TreeView position, children, DbIndex and
        /// flags.
        /// </summary>
        private static DemoRootCatalog PromoteToDemoRoot(Catalog legacy)
        {
            // A top-level node is a child of TreeView.Nodes. A detached node has neither a parent
            // nor a tree, so it is not promoted.
            TreeNodeCollection siblings = (legacy.Parent != null)
                ? legacy.Parent.Nodes
                : (legacy.TreeView != null ? legacy.TreeView.Nodes : null);
            if (siblings == null)
                return null;

            // Captured before Remove, because a removed node no longer has a position among its
            // siblings.
            int index = legacy.Index;

            // The new node keeps DbIndex, so database rows and saved ids stay valid for it.
            DemoRootCatalog demoRoot = new DemoRootCatalog(legacy.Name)
            {
                DbIndex = legacy.DbIndex
            };
            demoRoot.Flags = legacy.Flags;
            demoRoot.ColorIndex = legacy.ColorIndex;

            // Move the children over.
            TreeNode[] children = new TreeNode[legacy.Nodes.Count];
            // The children are copied to an array first, and then cleared from the old parent. A
            // TreeNode can belong to only one collection, so it must leave the old one before
            // AddRange.
            legacy.Nodes.CopyTo(children, 0);
            legacy.Nodes.Clear();
            legacy.Remove();
            demoRoot.Nodes.AddRange(children);
            siblings.Insert(index, demoRoot);

            Proxy.Logging.Instance.Info(
                "Demo catalog: " + demoRoot.Text + " converted to DemoRootCatalog");
            return demoRoot;
        }

        /// <summary>
        /// Removes all DemoCatalog nodes from the tree.
        /// </summary>
        private void RemoveDemoBrandNodes()
        {
            // Descent stops at a DemoCatalog, so a nested one is removed together with its outer
            // node.
            void CollectBrandRoots(TreeNodeCollection nodes, List<DemoCatalog> result)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node is DemoCatalog catalog)
                        result.Add(catalog);
                    else
                        CollectBrandRoots(node.Nodes, result);
                }
            }

            if (CurrentTreeView == null)
                return;
            List<DemoCatalog> brandRoots = new List<DemoCatalog>();
            CollectBrandRoots(CurrentTreeView.Nodes, brandRoots);
            // Nodes are collected first and removed afterwards, because removing while enumerating
            // would change the collection being walked.
            foreach (DemoCatalog catalog in brandRoots)
            {
                catalog.Remove();
            }
        }

        /// <summary>
        /// Removes a DemoRootCatalog and its subtree from the tree and the database.
        /// </summary>
        private void RemoveDemoRootCatalog(DemoRootCatalog demoRoot)
        {
            PluginContext.DataBase.RemoveNode(demoRoot);
            demoRoot.RemoveNode();
            ClearSavedDemoRootId();
            Proxy.Logging.Instance.Info("Demo catalog removed: no brand catalogs left");
        }
        #endregion Demo

        private void DisplaySubdirectories()
        {
            UpdateResetFilters();
            // The search id is cleared first, so completion events from the previous search no
            // longer match and are ignored.
            _searchId = Guid.Empty;
            _debounceTimer?.Stop();
            _allowAddItems = false;
            _isSearchProcessing = true;
            _fitColumns = false;
            _lastInsertTick = 0;
            itemsPortion?.Clear();
            _totalSearchResult = 0;
            if (_explorerSearchClass != null && !_explorerSearchClass.Disposed)
            {
                // Disposal happens under the lock used when the search is created, so it cannot
                // overlap with setting up a new one.
                lock (_lockObject)
                {
                    _explorerSearchClass?.Dispose();
                    _explorerSearchClass = null;
                }
                itemsPortion?.Clear();
            }
            if (ExplorerFilesList?.CurrentNode == null)
            {
                _isSearchProcessing = false;
                UnfreezeListForSearch();
                return;
            }
            UpdateSearch(true, false, false);
            // Favorites use the sub-category depth, and other nodes use the sub-directory depth.
            int levelMax = (ExplorerFilesList.CurrentNode is Favorites) ? PluginContext.Config.Explorer.ShowSubCategoriesLevel : PluginContext.Config.Explorer.ShowSubDirectoriesLevel;
            // Child nodes are reloaded only when none are loaded yet.
            bool update = ExplorerFilesList.CurrentNode.Nodes.Count == 0;
            ExplorerFilesList.CurrentNode.UpdateNodes(update, true);
            var treeNodeCol = ExplorerFilesList.CurrentNode.Nodes.Cast<ShellTreeNode>().ToArray();
            lock (_lockObject)
            {
                _explorerSearchClass = new SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);
                _explorerSearchClass.FoundItems += DisplaySubdirectories_FoundItemsHandler;
                _explorerSearchClass.Completed -= ShowSubDirs_Completed;
                _explorerSearchClass.Completed += ShowSubDirs_Completed;
                _searchId = _explorerSearchClass.SearchId;
            }
            itemsPortion?.Clear();
            var valueArray = new string[] { string.Empty };
            lock (_lockObject)
            {
                // A cancel request left from an earlier run is cleared before starting.
                _explorerSearchClass.Flags &= ~NodeFlags.RequestCancel;
                _explorerSearchClass.Flags |= NodeFlags.Importing;
                
                _explorerSearchClass.StartSearch(Plugin, treeNodeCol, valueArray,
                    SearchFlags.AssetFileNames | SearchFlags.Directories, levelMax, false, true);
                
            }
        }

        private void ShowSubDirs_Completed(object sender, AddItemsEventArgs e)
        {
            var searchClass = (SearchTree)sender;
            // Checked once before marshalling and again on the UI thread, because a new search may
            // replace this one in between.
            if (searchClass != null && !searchClass.Disposed && searchClass.SearchId == _searchId)
            {
                this.BeginInvoke(new Action(() =>
                {
                    if (searchClass != null && !searchClass.Disposed && searchClass.SearchId == _searchId)
                    {
                        FinishDisplaySubdirs(sender, e);
                    }
                    else
                    {
                        // A stale or disposed search still clears the processing flag, so the list
                        // is not left busy.
                        _isSearchProcessing = false;
                    }
                }));
            }
            else
            {
                _isSearchProcessing = false;
            }
        }
    }
}
