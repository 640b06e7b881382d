/*
 * Builds and drives the demo-catalog side of the main form: catalog XML files found beside the
 * tree nodes are deserialized into DemoAssets, pruned to existing folders, and filled with
 * inherited descriptions, messages, covers and rooted paths. Navigation into a DemoCatalog node
 * turns those assets into list items, matching each asset to a file on disk or its thumbnail and
 * starting downloads for missing ones. Merging a demo item is intercepted to show its message in a
 * web view instead, while merging real items first runs the catalog's startup scripts once.
 * Subscription state lives in the catalog XML; when it is stale an asynchronous check rewrites its
 * Active and LastCheck elements.
 */
namespace Prinotix.Manager
{
    using Directory = System.IO.Directory;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Xml;
    using Autodesk.Max;
    using static Configuration;
    using Prinotix;
    using Prinotix.Classes.Extensions;
    using Prinotix.Forms;
    using Prinotix.Forms.ShellControls;
    using Prinotix.Forms.VisualStyles;
    using Prinotix.IO;
    using Prinotix.Manager;
    using Prinotix.Manager.Assets;
    using Prinotix.Manager.Controls;
    using Prinotix.Manager.Forms;
    using Prinotix.Manager.ShellControls;
    using Prinotix.Manager.TreeViewData;
    using Prinotix.MaxOps;
    using static Prinotix.Product;
    using Prinotix.Settings;
    using Microsoft.WindowsAPICodePack.Shell;
    using DownloadDemo = Prinotix.Manager.Install.DownloadDemo;

    public sealed partial class MainForm : MainFormBase
    {
        /// <summary>
        /// Runs before items are merged while a DemoCatalog node is open. A focused demo item
        /// always cancels the merge, and its message is shown only if one is found. Any other item
        /// lets the merge go on after the catalog's startup scripts have run.
        /// </summary>
        private void MaxScript_BeforeMergeItems(object sender, ItemsMergeEventArgs e)
        {
            if (ExplorerFilesList.CurrentNode is DemoCatalog demoCatalog)
            {
                // With nothing selected there is nothing to merge, so neither the message nor the
                // scripts are handled.
                if (ExplorerFilesList.SelectedShellItems.Count == 0)
                {
                    return;
                }

                //This is for the advertising images and videos
                if (ExplorerFilesList.FocusedItem is ListItemBase listItem && listItem is IDemoItem demoItem && listItem.isDemo)
                {
                    // The item's own message wins; the catalog-wide message is only a fallback
                    // when the item has none.
                    string message = demoItem.AssetData.Message;

                    string xmlFile = null;
                    DemoAssets catalogData = GetDemoAssetsData(demoCatalog, ref xmlFile);

                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = catalogData?.Message;
                    }

                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        WebViewForm previewForm = new WebViewForm(message.Trim());

                        int iconSize = 22;
                        // A null SvgIcon or a failed render leaves icon null, and the form then
                        // keeps its default icon.
                        Image icon = GetSVGImage(catalogData?.SvgIcon, iconSize);

                        if (icon != null)
                        {
                            previewForm.Icon = Drawing.ImageUtils.BitmapToIcon(icon);
                            previewForm.ShowIcon = previewForm.Icon != null;
                        }


                        // Positive MessageWidth or MessageHeight values from the catalog override
                        // each side on its own, so one can be set while the other stays at its
                        // default.
                        var size = new Size(900, 1024); // Default
                        if (catalogData?.MessageWidth > 0)
                        {
                            size.Width = catalogData.MessageWidth;
                        }

                        if (catalogData?.MessageHeight > 0)
                        {
                            size.Height = catalogData.MessageHeight;
                        }

                        previewForm.Size = size;

                        ColorTheme.SetColor(previewForm, false);

                        // Lets links that the page opens in a new window go through
                        // Message_NewWindowRequested, which may open them externally.
                        previewForm.NewWindowRequested += Message_NewWindowRequested;

                        // Takes the name of the folder that holds the item: for
                        // "...\Chairs\chair.max", GetDirectoryName gives "...\Chairs" and
                        // GetFileName then gives "Chairs".
                        string name = Path.GetFileName(Path.GetDirectoryName(listItem.Name).TrimEnd(Path.DirectorySeparatorChar));

                        // A report is sent only when the catalog XML could be read, since the
                        // brand ID comes from it.
                        if (catalogData != null)
                        {
                            var downloadData = new DownloadDemo.DownloadData(catalogData.BrandID, (int)Plugin,
                                MaxScript.MaxVersion, demoItem.AssetData.Download, listItem.DisplayText, name, 2);

                            var downloader = new DownloadDemo();
                            downloader.Send(downloadData);
                        }
                        previewForm.ShowDialog(this);
                    }

                    // Set even when no message was found, so a demo item never reaches the real
                    // merge.
                    e.Cancel = true;
                }
                else
                {
                    // Not a demo item: find the catalog XML that governs this node and run its
                    // scripts before the merge goes ahead.
                    string xmlFile = GetXmlFile(demoCatalog);
                    LoadStartupScripts(xmlFile);
                }
            }
        }

        /// <summary>
        /// Runs every MaxScript file under a "scripts" folder beside the catalog XML, at most once
        /// per XML path for the life of _loadedScripts.
        /// </summary>
        private void LoadStartupScripts(string xmlFile)
        {
            if (string.IsNullOrWhiteSpace(xmlFile) || !File.Exists(xmlFile) || _loadedScripts.Contains(xmlFile))
            {
                return;
            }

            // The path is recorded before the folder check, so a catalog with no scripts folder is
            // not looked up again.
            _loadedScripts.Add(xmlFile);

            string baseDir = Path.GetDirectoryName(xmlFile);

            var scriptsFolder = Path.Combine(baseDir, "scripts");

            if (!Directory.Exists(scriptsFolder))
            {
                return;
            }

            // The pattern matches any extension that begins with "ms", and the search goes through
            // all subfolders.
            var scriptFiles = Directory.GetFiles(scriptsFolder, "*.ms*", SearchOption.AllDirectories);

            foreach (var filePath in scriptFiles)
            {
                MaxScript.OnStartScriptFile(filePath, Plugin.None, true);
            }
        }

        /// <summary>
        /// Handles a link that the message page asks to open in a new window. It returns true only
        /// after opening the URL itself with Helpers.OpenUrl, and false in every other case.
        /// </summary>
        private bool Message_NewWindowRequested(string url)
        {
            // Any URL containing "youtube" is left to the caller by returning false at once, with
            // no report and no external open.
            if (url.Contains("youtube"))
            {
                return false;
            }

            // Uses CurrentList here, where MaxScript_BeforeMergeItems uses ExplorerFilesList, to
            // find the focused demo item.
            if (CurrentList.FocusedItem is ListItemBase listItem && ExplorerFilesList.CurrentNode is DemoCatalog)
            {
                if (listItem is IDemoItem demoItem)
                {
                    string xml = null;
                    DemoAssets catalogData = GetDemoAssetsData(ExplorerFilesList.CurrentNode, ref xml);

                    // Folder name of the item, derived the same way as in
                    // MaxScript_BeforeMergeItems.
                    string name = Path.GetFileName(Path.GetDirectoryName(listItem.Name).TrimEnd(Path.DirectorySeparatorChar));
                    if (catalogData != null)
                    {
                        var downloadData = new DownloadDemo.DownloadData(catalogData.BrandID, (int)Plugin,
                            MaxScript.MaxVersion, demoItem.AssetData.Download, listItem.DisplayText, name, 4);

                        var downloader = new DownloadDemo();
                        downloader.Send(downloadData);
                    }
                    Helpers.OpenUrl(url);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the governing XML for a tree node and returns its parsed catalog. The path is
        /// handed back through xmlFile even when the result is null.
        /// </summary>
        private DemoAssets GetDemoAssetsData(TreeNode treeNode, ref string xmlFile)
        {
            xmlFile = GetXmlFile(treeNode);

            if (string.IsNullOrWhiteSpace(xmlFile) || !File.Exists(xmlFile))
            {
                return null;
            }

            return GetDemoAssetsData(xmlFile);
        }
        /// <summary>
        /// Walks up from the node through its parents until a node's Name is an existing file. If
        /// none is, the loop ends with the root's Name, which may not be a file, so callers must
        /// check File.Exists themselves.
        /// </summary>
        private static string GetXmlFile(TreeNode treeNode)
        {
            if (treeNode == null)
            {
                return null;
            }

            TreeNode currentNode = treeNode;
            string xmlFile = currentNode.Name;

            while (!File.Exists(xmlFile) && currentNode != null)
            {
                currentNode = currentNode.Parent;
                if (currentNode != null)
                {
                    xmlFile = currentNode.Name;
                }
            }

            return xmlFile;
        }

        /// <summary>
        /// Deserializes a catalog XML and prepares it for display: it records the file name,
        /// refreshes subscription state, drops entries for missing folders and fills in asset data
        /// through the whole directory tree.
        /// </summary>
        private DemoAssets GetDemoAssetsData(string xmlFile)
        {
            DemoAssets catalogData = null;

            if (File.Exists(xmlFile))
            {
                using (var reader = new StreamReader(xmlFile, Utf8NoBom))
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(DemoAssets));
                    using (var textReader = new XmlTextReader(reader))
                    {
                        // With no resolver, external entities and DTDs named in the file are not
                        // fetched while reading.
                        textReader.XmlResolver = null;
                        catalogData = (DemoAssets)serializer.Deserialize(textReader);
                    }
                }
            }

            if (catalogData == null)
            {
                return null;
            }

            // Kept so Downloader_SubscriptionIsActive can later rewrite this same file.
            catalogData.FileName = xmlFile;

            // Runs before the asset pass because that pass reads IsActive to decide which assets
            // to keep.
            UpdateSubscription(catalogData);

            string rootDirectory = Path.GetDirectoryName(xmlFile);

            //Update catalogs
            for (int i = catalogData.Directories.Count - 1; i >= 0; i--)
            {
                DemoAssets.Directory directory = catalogData.Directories[i];

                if (directory == null || string.IsNullOrWhiteSpace(directory.Name) || !Directory.Exists(Path.Combine(rootDirectory, directory.Name)))
                {
                    catalogData.Directories.RemoveAt(i);
                }
            }

            foreach (DemoAssets.Directory directory in catalogData.Directories)
            {
                UpdateAssetDescriptionsRecursive(directory, catalogData, rootDirectory);
            }

            return catalogData;
        }

        /// <summary>
        /// Once the Active date has passed, either starts a background check, at most one at a time
        /// through isCheckingSubscription and no more than once every five days per LastCheck, or
        /// marks the catalog inactive.
        /// </summary>
        private void UpdateSubscription(DemoAssets catalogData)
        {
            if (catalogData == null)
            {
                return;
            }

            if (DateTime.Now > catalogData.Active)
            {
                if (!isCheckingSubscription)
                {
                    // For example, a LastCheck three days old skips the check and falls through to
                    // the inactive marking below.
                    if (DateTime.Now > catalogData.LastCheck.AddDays(5))
                    {
                        isCheckingSubscription = true;
                        var downloader = new DownloadDemo { Data = catalogData };
                        downloader.DownloadStringCompleted += Downloader_SubscriptionIsActive;
                        downloader.CheckSubscriptionActive(catalogData.BrandID, (int)Plugin);
                        // Returns before the inactive marking, so IsActive keeps its loaded value
                        // while the check is pending.
                        return;
                    }
                }

                // A MinValue Active means no date was ever stored, and then IsActive is left as
                // loaded.
                if (catalogData.Active != DateTime.MinValue)
                {
                    catalogData.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Fills in one directory's assets and then its subdirectories depth-first. Parent links
        /// are set just before each recursion, and the full path used for relative files is built
        /// from them.
        /// </summary>
        private static void UpdateAssetDescriptionsRecursive(DemoAssets.Directory directory, DemoAssets catalogData, string rootDirectory)
        {
            // Joins the names up the Parent chain: "Chairs" under "Furniture" gives
            // "Furniture\Chairs". It depends on Parent having been set, as the subdirectory loop
            // below does.
            string GetFullPath()
            {
                string fullPath = directory.Name;

                DemoAssets.Directory currentParent = directory;
                while (currentParent != null)
                {
                    currentParent = currentParent.Parent;
                    if (currentParent != null)
                    {
                        fullPath = currentParent.Name + "\\" + fullPath;
                    }
                }

                return fullPath;
            }

            string fullPath = GetFullPath();

            // An inactive catalog keeps only assets that have a Download value, and inheritance is
            // skipped for it.
            if (!catalogData.IsActive)
            {
                directory.Assets.RemoveAll(asset => string.IsNullOrWhiteSpace(asset.Download));
            }
            else
            {
                // Assets with an empty Description, Message or Cover take the directory's value;
                // assets that already have one keep it.
                if (!string.IsNullOrWhiteSpace(directory.Description))
                {
                    foreach (DemoAssets.Asset asset in directory.Assets)
                    {
                        if (string.IsNullOrWhiteSpace(asset.Description))
                        {
                            asset.Description = directory.Description;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(directory.Message))
                {
                    foreach (DemoAssets.Asset asset in directory.Assets)
                    {
                        if (string.IsNullOrWhiteSpace(asset.Message))
                        {
                            asset.Message = directory.Message;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(directory.Cover))
                {
                    foreach (DemoAssets.Asset asset in directory.Assets)
                    {
                        if (string.IsNullOrWhiteSpace(asset.Cover))
                        {
                            asset.Cover = directory.Cover;
                        }

                        // Covers are made absolute only inside this branch, which runs when the
                        // directory itself has a Cover.
                        if (!Path.IsPathRooted(asset.Cover))
                        {
                            asset.Cover = Path.Combine(rootDirectory, fullPath, asset.Cover);
                        }
                    }
                }
            }

            //Update asset assets
            foreach (DemoAssets.Asset asset in directory.Assets)
            {
                // A relative path is resolved as root, directory path, file: "chair.max" in
                // "Furniture\Chairs" becomes "<root>\Furniture\Chairs\chair.max". The thumbnail is
                // resolved against the same folder, but only when Path was relative.
                if (!Path.IsPathRooted(asset.Path))
                {
                    asset.Path = Path.Combine(rootDirectory, fullPath, asset.Path);
                    asset.Thumbnail = Path.Combine(rootDirectory, fullPath, asset.Thumbnail);
                }
            }

            //Update subdirectories
            if (directory.Directories != null)
            {
                foreach (DemoAssets.Directory subDirectory in directory.Directories)
                {
                    subDirectory.Parent = directory;
                    UpdateAssetDescriptionsRecursive(subDirectory, catalogData, rootDirectory);
                }
            }
        }

        /// <summary>
        /// Fills the list when navigation lands on a DemoCatalog. Nodes flagged NoSubDirectories or
        /// IsGame that have children show the assets of their children and grandchildren in one
        /// list, sorted by type. Any other node shows its own assets sorted by name.
        /// </summary>
        private void ListView_DemoNavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            if (e.CurrentNode is not DemoCatalog demoCatalog)
            {
                return;
            }

            // Removing before adding keeps a single subscription however many times the user
            // navigates here.
            Prinotix.IO.ItemMeta.GetMeta -= ItemMeta_GetMeta;
            Prinotix.IO.ItemMeta.GetMeta += ItemMeta_GetMeta;

            var listView = (ShellListView)sender;
            listView.ClearItems();

            var listItems = new List<ListItemBase>();

            if (demoCatalog.Nodes.Count > 0
                && (demoCatalog.Flags.HasFlag(NodeFlags.NoSubDirectories) || demoCatalog.Flags.HasFlag(NodeFlags.IsGame)))
            {
                ExplorerFilesList.SetSortColumn(ListColumnType.Type, true);

                foreach (ShellTreeNode node in demoCatalog.Nodes)
                {
                    AddDemoModels(node, listView, listItems);
                    // Items are inserted after each node and the UI gets a chance to repaint, so
                    // large catalogs appear bit by bit. Only two levels below the catalog are
                    // visited.
                    listView.InsertItems(listItems, false, true, true);
                    listItems.Clear();

                    Application.DoEvents();

                    foreach (ShellTreeNode subNode in node.Nodes)
                    {
                        AddDemoModels(subNode, listView, listItems);
                        listView.InsertItems(listItems, false, true, true);
                        listItems.Clear();

                        Application.DoEvents();
                    }
                }
            }
            else
            {
                ExplorerFilesList.SetSortColumn(ListColumnType.Name, true);
                AddDemoModels(demoCatalog, listView, listItems);
                listView.InsertItems(listItems, false, true, true);
                listItems.Clear();
            }
        }

        /// <summary>
        /// Turns the assets of the catalog directory whose name matches treeNode.Name into list
        /// items added to items. It returns false only when no such directory exists, and true
        /// otherwise, including when no catalog XML is found.
        /// </summary>
        private bool AddDemoModels(ShellTreeNode treeNode, ShellListView listView, List<ListItemBase> items)
        {
            string xml = null;
            DemoAssets catalogData = GetDemoAssetsData(treeNode, ref xml);

            if (catalogData != null)
            {
                // Matches on the node's Name, so the first directory anywhere in the catalog with
                // that exact name is used.
                DemoAssets.Directory directory = FindDirectoryByNameRecursive(catalogData.Directories, treeNode.Name);

                if (directory == null)
                {
                    return false;
                }

                if (directory.Assets.Count > 0 && treeNode.NodeShell != null)
                {
                    var folder = (ShellFolder)treeNode.NodeShell;
                    var subFiles = new List<ShellFile>();

                    // Lists only the non-folder files directly in the node's shell folder, once,
                    // so every asset can be matched against them.
                    using (IEnumerator<ShellObject> enumerator = folder.GetEnumerator(ShellFolderEnumerationOptions.FastItems | ShellFolderEnumerationOptions.NonFolders))
                    {
                        while (enumerator.MoveNext())
                        {
                            if (enumerator.Current is ShellFile subFile)
                            {
                                subFiles.Add(subFile);
                            }
                        }
                    }

                    foreach (DemoAssets.Asset asset in directory.Assets)
                    {
                        var item = new MaxFileItemDemo(Path.GetFileName(asset.Path));

                        // An asset whose file exists in the folder is shown with that file's shell
                        // data.
                        ShellFile assetShell = subFiles.FirstOrDefault(shell => AssetPath.IsPathEquals(shell.Path, asset.Path));

                        if (assetShell != null)
                        {
                            item.SetName(asset.Path);
                            item.SetShell(new ShellData(assetShell));
                        }
                        else
                        {
                            // A missing file with an existing thumbnail is still listed and, if it
                            // has a download source, is fetched in the background. Without a
                            // thumbnail the asset is skipped altogether.
                            if (File.Exists(asset.Thumbnail))
                            {
                                //Downloads missing assets
                                if (!string.IsNullOrWhiteSpace(asset.Download))
                                {
                                    var downloadData = new DownloadDemo.DownloadData(catalogData.BrandID, (int)Plugin,
                                        MaxScript.MaxVersion, asset.Download, asset.Path, directory.Name, 1);

                                    var downloader = new DownloadDemo();
                                    downloader.DownloadStart(downloadData);
                                }

                                assetShell = subFiles.FirstOrDefault(shell => AssetPath.IsPathEquals(shell.Path, asset.Thumbnail));
                                if (assetShell != null)
                                {
                                    item.SetShell(new ShellData(assetShell));
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        item.SetFileData(asset);

                        item.SetName(asset.Path);

                        // Adds one empty sub-item per column before setting its text, so each
                        // column index has a sub-item to write to.
                        foreach (ListViewColumn col in listView.Columns)
                        {
                            item.SubItems.Add(string.Empty);
                            listView.SetItemText(item, asset.Path, col);
                        }

                        item.ItemData.ThumbFile = asset.Thumbnail;
                        item.ItemData.UpdateDescription(asset.Description, false);

                        // Stores the asset description under the asset path as data-sourced
                        // metadata, the key ItemMeta_GetMeta looks up.
                        var itemMeta = new Prinotix.IO.ItemMeta(asset.Path)
                        {
                            Source = Prinotix.IO.ItemMeta.MetaSource.Data
                        };

                        itemMeta.Update(asset.Description);

                        items.Add(item);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Depth-first search that returns the first directory whose name equals name exactly
        /// (ordinal, case-sensitive), checking each directory before its children. It returns null
        /// when nothing matches.
        /// </summary>
        private static DemoAssets.Directory FindDirectoryByNameRecursive(List<DemoAssets.Directory> directories, string name)
        {
            foreach (DemoAssets.Directory directory in directories)
            {
                if (directory.Name == name)
                {
                    return directory;
                }

                if (directory.Directories != null && directory.Directories.Count > 0)
                {
                    DemoAssets.Directory subDirectory = FindDirectoryByNameRecursive(directory.Directories, name);
                    if (subDirectory != null)
                    {
                        return subDirectory;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Adds a DemoCatalog tree node for each catalog directory and its subdirectories. Names
        /// already in existsPaths, or already present anywhere under parentNode, are skipped
        /// together with their whole subtree.
        /// </summary>
        private void AddDirectoryNodesRecursive(DemoAssets.Directory directory, DemoCatalog parentNode, string iniFile, List<string> existsPaths)
        {
            if (existsPaths.Contains(directory.Name, true))
            {
                return;
            }

            var root = parentNode.Nodes.Find(directory.Name, true);
            if (root.Length > 0)
            {
                return;
            }

            var node = new DemoCatalog(directory.Name);

            parentNode.Nodes.Add(node);

            // Each new node is stored in the database and recorded as true in the ini file under
            // the current tree view type, keyed by the directory name.
            PluginContext.DataBase.AddNode(node, true);

            IniSettings.SetIniSetting<bool>(iniFile, CurrentTreeView.Type.ToString(), directory.Name, true, false);

            if (directory.Directories != null && directory.Directories.Count > 0)
            {
                // Directories that have children get the NoSubDirectories flag, which makes
                // ListView_DemoNavigationComplete list the children's assets together.
                node.Flags |= NodeFlags.NoSubDirectories;
                TreeNodesData.AddUpdate(node, node.Flags.HasFlag(NodeFlags.NoSubDirectories));
            }

            if (directory.Directories != null)
            {
                foreach (DemoAssets.Directory subDirectory in directory.Directories)
                {
                    AddDirectoryNodesRecursive(subDirectory, node, iniFile, existsPaths);
                }
            }
        }

        /// <summary>
        /// Completion handler for the subscription check. It parses a "yyyy-MM-dd" reply into
        /// Active and writes Active and LastCheck back into the catalog XML.
        /// </summary>
        private void Downloader_SubscriptionIsActive(DownloadDemo downloader, DownloadStringCompletedEventArgs e)
        {
            // On a failed request only the in-memory LastCheck is updated; the file is not
            // rewritten.
            if (e.Error != null)
            {
                if (downloader?.Data != null)
                {
                    downloader.Data.LastCheck = DateTime.Now;
                }
                return;
            }

            var dateTime = DateTime.MinValue;
            if (!string.IsNullOrWhiteSpace(e.Result))
            {
                try
                {
                    // A reply that does not parse leaves dateTime at MinValue, so Active is
                    // neither changed in memory nor written.
                    dateTime = DateTime.ParseExact(e.Result, "yyyy-MM-dd", null);
                }
                catch { }
            }

            if (downloader?.Data != null)
            {
                if (dateTime != DateTime.MinValue)
                {
                    downloader.Data.Active = dateTime;
                }

                downloader.Data.LastCheck = DateTime.Now;

                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(downloader.Data.FileName); // Use Load for files

                if (dateTime != DateTime.MinValue)
                {
                    // The first Active element anywhere in the document is replaced, or a new one
                    // is added under the root element, in round-trip ("o") format.
                    var activeNode = doc.SelectSingleNode("//Active");
                    if (activeNode != null)
                    {
                        activeNode.InnerText = dateTime.ToString("o");
                    }
                    else
                    {
                        var newNode = doc.CreateElement("Active");
                        newNode.InnerText = dateTime.ToString("o");
                        doc.DocumentElement.AppendChild(newNode);
                    }
                }

                // LastCheck is always written, whether or not a date came back, and re-read in
                // GetDemoAssetsData to limit checks to once every five days.
                var lastCheckNode = doc.SelectSingleNode("//LastCheck");
                if (lastCheckNode != null)
                {
                    lastCheckNode.InnerText = DateTime.Now.ToString("o");
                }
                else
                {
                    var newNode = doc.CreateElement("LastCheck");
                    newNode.InnerText = DateTime.Now.ToString("o");
                    doc.DocumentElement.AppendChild(newNode);
                }

                doc.Save(downloader.Data.FileName); // Save directly
            }
        }

        /// <summary>
        /// Supplies a description when a metadata entry has none, taking it from the list item
        /// whose key equals ItemID. When no item matches, an empty description is set.
        /// </summary>
        private void ItemMeta_GetMeta(object sender, EventArgs e)
        {
            var itemMeta = (Prinotix.IO.ItemMeta)sender;

            if (itemMeta == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(itemMeta.Description))
            {
                return;
            }

            if (CurrentList == null)
            {
                return;
            }

            var items = CurrentList.Items.Find(itemMeta.ItemID, false);
            if (items.Length > 0)
            {
                // Only the first matching item is used, and only if it is a demo item.
                if (items[0] is IDemoItem item && itemMeta != null)
                {
                    itemMeta.Update(item.AssetData.Description);
                }
            }
            else if (itemMeta != null)
            {
                itemMeta.Update(string.Empty);
            }
        }

        /// <summary>
        /// Refreshes the demo catalogs in the current tree view. If the root catalog has no tree
        /// nodes and no child directories in the database afterwards, it is removed.
        /// </summary>
        private void AddDemoCatalogs()
        {
            if (CurrentTreeView == null)
            {
                return;
            }

            MigrateDemoBrands();

            ResolveDemoRootCatalog();

            AddDemoCatalogsCore();

            // The root is looked up again after the core step, so the empty check sees its state
            // at this point.
            ShellControls.DemoRootCatalog rootCatalog = ResolveDemoRootCatalog();

            if (rootCatalog != null
                && rootCatalog.Nodes.Count == 0
                && !PluginContext.DataBase.HasChildDirectories(rootCatalog.DbIndex))
            {
                RemoveDemoRootCatalog(rootCatalog);
            }
        }
    }
}
