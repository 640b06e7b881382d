/*
 * Works out which side files belong to an asset list item, and how they map to new paths when the
 * item is renamed or moved. A derived class is chosen by item type (MaterialDependents,
 * MaxFileDependents, or AssetDependents otherwise). It supplies the maps folder, material library,
 * material modifier and thumbnail paths. GetAllDependents builds a second Dependents for the
 * target name and folder, then pairs each existing side file with its counterpart as a NameMapping
 * grouped by DependentsType. It also keeps the maps an item uses, behind one lock shared by all
 * instances, and derives thumbnail cache names under PluginPaths.Cache.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Shared;

namespace Prinotix.Manager.Assets
{
    public abstract class Dependents
    {
        public enum DependentsType
        {
            [Description("Maps directory")]
            MapsFolder,
            [Description("Material Library")]
            MatLibFile,
            [Description("Material Modifiers")]
            MatModifierFile,
            [Description("Preview")]
            ThumbFile,
            [Description("Description")]
            DescriptFile,
        }

        /// <summary>
        /// Identifies the list item a Dependents describes, with an optional folder. When it
        /// describes a rename target, its name can differ from the item's own.
        /// </summary>
        public struct ListItem
        {
            public readonly ListItemBase SourceItem;
            /// <summary>
            /// True only for the target entry built by GetAllDependents, where Name holds the new
            /// name instead of the source item's.
            /// </summary>
            internal readonly bool NewPath;
            public readonly string Name;

            private FolderBase _treeNode;
            public FolderBase TreeNode
            {
                get
                {
                    // With no folder given, falls back to the current node of the owning
                    // ShellListView. It stays null when the item sits in another kind of list.
                    if (_treeNode is null)
                    {
                        var owner = SourceItem.ListView as ShellListView;
                        if (owner is not null)
                        {
                            _treeNode = (FolderBase)owner.CurrentNode;
                        }
                    }

                    return _treeNode;
                }
            }

            internal ListItem(ListItemBase sourceItem, string itemName, FolderBase treeNode, bool newPath)
            {
                SourceItem = sourceItem;
                Name = itemName;
                _treeNode = treeNode;
                NewPath = newPath;
            }

            /// <summary>
            /// Uses the item's own name and marks the entry as an existing path, not a new one.
            /// </summary>
            internal ListItem(ListItemBase sourceItem, FolderBase treeNode) : this(sourceItem, sourceItem.Name, treeNode, false)
            { }

        }

        protected string thumbFile;
        /// <summary>
        /// When set, GetThumbCacheFileName returns it as is; ResetCacheFileName clears it.
        /// </summary>
        protected string cacheFile;
        protected volatile string cacheMeditRend;
        protected string mapsFolder;
        protected AssetType assetType;
        protected volatile List<AssetItem> usedMaps;
        protected volatile List<string> _mapFullPaths;
        /// <summary>
        /// Static, so every Dependents instance of every derived type shares this one lock over its
        /// usedMaps.
        /// </summary>
        protected readonly static object _lockObject = new object();

        protected Dependents(FolderBase treeNode, ListItemBase item)
        {
            Item = new Dependents.ListItem(item, treeNode);
        }
        protected Dependents(Dependents.ListItem item)
        {
            Item = item;
        }

        public Dependents.ListItem Item { get; private set; }
        public string CacheFile => GetThumbCacheFileName();
        public abstract AssetType AssetType { get; }
        public abstract string ThumbFile { get; internal set; }

        public void ResetCacheFileName()
        {
            cacheFile = null;
        }

        public static bool IsCachePath(string path)
        {
            // Case-sensitive prefix test that returns false whenever the path or the cache root is
            // blank.
            return !string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(PluginPaths.Cache) && path.StartsWith(PluginPaths.Cache);
        }

        public virtual List<AssetItem> UsedMaps
        {
            get
            {
                List<AssetItem> maps;
                // Returns a snapshot copied under the lock, so callers can enumerate or change it
                // while SetUsedMaps refills the shared list. A null list gives a new empty list on
                // each call.
                if (usedMaps is not null)
                {
                    lock (_lockObject)
                    {
                        maps = new List<AssetItem>(usedMaps);
                    }
                }
                else
                {
                    return new List<AssetItem>();
                }

                return maps;
            }
        }
        public void SetUsedMaps(AssetItem[] mapFiles)
        {
            // The first call copies the array as given. Later calls drop entries with a blank
            // AssetFileName, then clear and refill the existing list in place under the lock.
            if (usedMaps is null)
            {
                lock (_lockObject)
                {
                    usedMaps = new List<AssetItem>(mapFiles);
                }
            }
            else
            {
                var list = mapFiles.ToList();
                _ = list.RemoveAll(map => string.IsNullOrWhiteSpace(map.AssetFileName));
                lock (_lockObject)
                {
                    usedMaps.Clear();
                    usedMaps.AddRange(list);
                }
            }

            // A non-empty tooltip on the source item is cleared through InvokeIfNeeded on its list
            // view.
            if (Item.SourceItem?.ListView is not null && Item.SourceItem.ToolTipText != string.Empty)
            {
                _ = Item.SourceItem.ListView.InvokeIfNeeded(() => Item.SourceItem.ToolTipText = string.Empty);
            }
        }

        /// <summary>
        /// Works on a fresh snapshot on each call.
        /// </summary>
        public virtual bool HasMissing => UsedMaps.Any(path => path.FileStatus == Status.Missing);

        public abstract string MapsFolder { get; }

        public abstract string MatModifierFile { get; }

        public abstract string MatLibFile { get; }

        public override string ToString()
        {
            return string.Format("{0},{1}[{2}]", Item, Item.TreeNode, AssetType);
        }

        internal static string GetMapsFolder(String file)
        { 
            // Strips only the last extension and any trailing whitespace; for example,
            // "D:\lib\chair.max" gives "D:\lib\chair". A null path gives null.
            return Path.ChangeExtension(file, null)?.TrimEnd();
        }

        protected virtual string GetThumbCacheFileName()
        {
            // A stored cache name wins. Next, a thumbnail that already lies under the cache root
            // is used directly, compared ignoring case.
            if (!string.IsNullOrWhiteSpace(cacheFile))
            {
                return cacheFile;
            }

            if (!string.IsNullOrWhiteSpace(ThumbFile) && ThumbFile.StartsWith(PluginPaths.Cache, StringComparison.OrdinalIgnoreCase))
            {
                return ThumbFile;
            }

            var file = GetThumbCacheFileName(ThumbFile, out var fromCache);
            // When the thumbnail needs no cache copy, an empty string is returned instead of the
            // thumbnail path.
            if (!fromCache)
            {
                return string.Empty;
            }

            return file;
        }

        /// <summary>
        /// Gets a better Thumbnail cache file name for <paramref name="fileName"/>.
        /// </summary>
        /// <param name="fileName">The source file name to find a Thumbnail for.</param>
        /// <param name="fromCache">A value indicating if the <paramref name="fileName"/> is the cached file name.</param>
        /// <returns>A string containing the Thumbnail cached file name.</returns>
        public static string GetThumbCacheFileName(string fileName, out bool fromCache)
        {
            fromCache = false;
            // Blank names come back unchanged, with fromCache false.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            // If the source file is in the cache folder, there is no reason to copy it
            if (fileName.StartsWith(PluginPaths.Cache, StringComparison.OrdinalIgnoreCase))
            {
                fromCache = true;
                return fileName;
            }

            // Files that MaxScript.OnCanImportBitmap rejects are returned unchanged and are not
            // cached.
            if (!MaxScript.OnCanImportBitmap(fileName, true))
            {
                return fileName;
            }

            // Files over 307200 bytes (300 KiB), or in a format IsDotnetImageFormat rejects, get a
            // JPEG name in a cache subfolder named after their extension. Smaller images that .NET
            // can read are used where they are. The name adds the hash and the size, so a
            // 400000-byte "wood.tga" becomes "wood.tga.<hash>.400000.jpeg", and a different hash
            // or size gives a different name.
            var hash = VelroRen.Core.Helpers.Crypto.GetMD5HashFromFile(fileName, 512, 512, out var fileSize);
            if (fileSize > 307200 || !Prinotix.Formats.IsDotnetImageFormat(fileName))
            {
                fromCache = true;
                var cacheFolder = AssetPath.Combine(PluginPaths.Cache, AssetPath.GetExtension(fileName));
                var cacheFile = AssetPath.Combine(cacheFolder, AssetPath.GetFileName(fileName) + "." + hash + "." + fileSize + ".jpeg");
                // Only the folder is created here; the returned path names a file that may not
                // exist yet.
                _ = DirectoryEx.CreateDirectory(cacheFolder, true);

                return cacheFile;
            }

            return fileName;
        }

        public void GetAllDependents(ref ArrayList dependentFiles, ref ArrayList targetDependentList, string newName, FolderBase targetNode, bool delete = false)
        {
            var col = new Dictionary<Dependents.DependentsType, List<NameMapping>>();
            // Gathers the grouped mappings, then appends every group's entries to the flat list.
            // The target Dependents is still added to targetDependentList.
            GetAllDependents(ref col, ref targetDependentList, newName, targetNode, delete);

            foreach (var item in col.Values)
            {
                dependentFiles.AddRange(item);
            }
        }

        public void GetAllDependents(ref Dictionary<Dependents.DependentsType, List<NameMapping>> dependentFiles, ref ArrayList targetDependentList, string newName, FolderBase targetNode, bool delete = false)
        {
            // Default or zero asset types have no side files, so nothing is added, not even a
            // target entry.
            if (AssetType.HasAssetTypeFlag(AssetType.Default) || AssetType == 0)
            {
                return;
            }

            // The target describes the same source item under newName in targetNode, so its path
            // properties give where each side file should go.
            var listViewItem = new Dependents.ListItem(Item.SourceItem, newName, targetNode, true);
            var newDependents = GetDependentsClass(listViewItem);
            targetDependentList.Add(newDependents);

            var thisMapsFolder = MapsFolder;
            // Non-material assets map their whole maps folder, but only when that folder exists.
            if (!AssetType.HasAssetTypeFlag(AssetType.Material) && !string.IsNullOrWhiteSpace(thisMapsFolder) && AssetDirectory.Exists(thisMapsFolder))
            {
                var newMapFile = new NameMapping(thisMapsFolder, newDependents.MapsFolder);
                AddDependents(ref dependentFiles, Dependents.DependentsType.MapsFolder, newMapFile, delete);
            }

            // The material library is mapped only for non-material types, and the modifier file
            // for any type. Both also need CanAddDependents to accept the file.
            if (!AssetType.HasAssetTypeFlag(AssetType.Material) && CanAddDependents(AssetType, MatLibFile, thisMapsFolder))
            {
                var newMapFile = new NameMapping(MatLibFile, newDependents.MatLibFile);
                AddDependents(ref dependentFiles, Dependents.DependentsType.MatLibFile, newMapFile, delete);
            }

            if (CanAddDependents(AssetType, MatModifierFile, thisMapsFolder))
            {
                var newMapFile = new NameMapping(MatModifierFile, newDependents.MatModifierFile);
                AddDependents(ref dependentFiles, Dependents.DependentsType.MatModifierFile, newMapFile, delete);
            }

            // The thumbnail is read from a fresh Dependents built for the same item and folder,
            // not from this instance.
            var thisDepend = GetDependentsClass(Item.TreeNode, Item.SourceItem);
            if (CanAddDependents(AssetType, thisDepend.ThumbFile, thisMapsFolder))
            {
                var newThumbFile = GetTargetThumbnailFile(thisDepend.Item.Name, thisDepend.ThumbFile, newName);
                if (string.IsNullOrWhiteSpace(newThumbFile))
                {
                    newThumbFile = Path.ChangeExtension(newDependents.ThumbFile, AssetPath.GetExtension(thisDepend.ThumbFile));
                }

                var newMapFile = new NameMapping(thisDepend.ThumbFile, newThumbFile);
                AddDependents(ref dependentFiles, Dependents.DependentsType.ThumbFile, newMapFile, delete);
            }
        }

        private static void AddDependents(ref Dictionary<Dependents.DependentsType, List<NameMapping>> dependentFiles, Dependents.DependentsType type, NameMapping newMapFile, bool delete)
        {
            // Unless deleting, a mapping whose old and new paths are equal is dropped. With delete
            // set, every mapping is kept.
            if (!delete && AssetPath.IsPathEquals(newMapFile.NewPath, newMapFile.OldPath))
            {
                return;
            }

            // Mappings are grouped by type, and the list for a type is created on first use.
            if (dependentFiles.ContainsKey(type))
            {
                dependentFiles[type].Add(newMapFile);
            }
            else
            {
                dependentFiles[type] = new List<NameMapping> { newMapFile };
            }
        }

        private static string GetTargetThumbnailFile(string source, string sourceThumb, string target)
        {
            // Any blank input gives an empty string, which makes the caller fall back to the
            // target's own thumbnail path.
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(sourceThumb) || string.IsNullOrWhiteSpace(target))
            {
                return string.Empty;
            }

            var newName = AssetPath.ChangeExtension(source, null);
            var oldName = AssetPath.ChangeExtension(sourceThumb, null);
            var ext = AssetPath.GetExtension(sourceThumb);
            var newThumb = string.Empty;
            // Two naming schemes are recognised, both compared ignoring case. If the thumbnail and
            // the item match without their extensions ("chair.max" and "chair.jpg"), target
            // "table.max" gives "table.jpg". If the thumbnail without its extension equals the
            // whole item name ("chair.max.jpg"), the extension is appended, giving
            // "table.max.jpg". Anything else gives an empty string.
            var hasChanged = oldName.Equals(newName, StringComparison.OrdinalIgnoreCase);
            if (hasChanged)
            {
                newThumb = AssetPath.ChangeExtension(target, null) + ext;
            }
            else
            {
                hasChanged = source.Equals(oldName, StringComparison.OrdinalIgnoreCase);
                if (hasChanged)
                {
                    newThumb = target + ext;
                }
            }

            return newThumb;
        }

        /// <summary>
        /// Gets a <see cref="Dependents"/> based on the supplied <paramref name="item"/>.
        /// </summary>
        /// <param name="treeNode">The folder item associated with <paramref name="item"/>.</param>
        /// <param name="item">The list item to identify the dependent file types.</param>
        /// <returns>A <see cref="Dependents"/> result contains all found dependents.</returns>
        public static Dependents GetDependentsClass(FolderBase treeNode, ListItemBase item)
        {
            // Material items are checked first, then scene file items; any other item gets
            // AssetDependents.
            if (item is MaterialListItem)
            {
                return new MaterialDependents(treeNode, item);
            }

            if (item is MaxFileListItem)
            {
                return new MaxFileDependents(treeNode, item);
            }

            return new AssetDependents(treeNode, item);
        }

        /// <summary>
        /// Makes the same choice as above, but for an entry that carries its own name and folder.
        /// </summary>
        private static Dependents GetDependentsClass(Dependents.ListItem item)
        {
            if (item.SourceItem is MaterialListItem)
            {
                return new MaterialDependents(item);
            }
            
            if (item.SourceItem is MaxFileListItem)
            {
                return new MaxFileDependents(item);
            }

            return new AssetDependents(item);
        }

        // Default assets don't need any dep files
        private static bool CanAddDependents(AssetType assetType, string file, string mapsDir)
        {
            if (assetType.HasAssetTypeFlag(AssetType.Default) || assetType == 0)
            {
                return false;
            }

            // The file must be non-blank, must exist, and must not sit directly in the maps
            // folder. A file in a subfolder of that folder still counts.
            if (!string.IsNullOrWhiteSpace(file) && !AssetPath.IsPathEquals(AssetPath.GetDirectoryName(file), mapsDir) && FileEx.Exists(file))
            {
                return true;
            }

            return false;
        }
    }
}
