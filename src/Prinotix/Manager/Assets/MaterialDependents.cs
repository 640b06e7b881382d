/*
 * Works out the files that belong to a material list item: its material library, maps folder,
 * modifier file, thumbnail source and thumbnail cache file. The library comes from the tree node:
 * a library node's own path, or a database lookup for favourites. The maps folder, the .mod file
 * and the thumbnail source are all derived from it. The cache name depends on the library stamp,
 * on the material's properties and on the current material editor renderer. It is hashed with a
 * stable 64-bit FNV-1a, so it stays the same between sessions, and it is dropped when the renderer
 * changes.
 */
using Prinotix.Forms.Extensions;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.ShellControls;
using Prinotix.Shared;
using Prinotix.Proxy;
using System.Globalization;
using System.Threading;
using System.Text;
using Prinotix.IO;

namespace Prinotix.Manager.Assets
{
    public class MaterialDependents : Dependents
    {
        /// <summary>
        /// Remembers a library path found through the favourites database lookup.
        /// </summary>
        private string matlibFile = null;

        internal MaterialDependents(FolderBase treeNode, ListItemBase item) : base(treeNode, item)
        {
        }

        internal MaterialDependents(ListItem item) : base(item)
        {
        }

        public override AssetType AssetType
        {
            get
            {
                // Default is shown as Material; Unknown and any other value are returned
                // unchanged.
                if (this.assetType == AssetType.Default)
                    assetType = AssetType.Material;
                return assetType;
            }
        }

        public override string ThumbFile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.thumbFile))
                {
                    // A blank result isn't remembered, so the lookup runs again on each read until
                    // it finds a file.
                    thumbFile = GetMapThumbSourceFile();
                }
                return thumbFile;
            }
            internal set
            {
                this.thumbFile = value;
                if (string.IsNullOrWhiteSpace(this.thumbFile))
                    cacheFile = this.thumbFile;
            }
        }

        public override string MapsFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mapsFolder))
                {
                    // A blank result from the library leaves the field blank, so it is tried again
                    // on the next read.
                    this.mapsFolder = GetMapsFolder(this.MatLibFile);
                    if (string.IsNullOrWhiteSpace(mapsFolder))
                        return string.Empty;
                    mapsFolder = AssetPath.Combine(mapsFolder, "Maps");
                }
                return mapsFolder;
            }
        }

        public override string MatModifierFile
        {
            get
            {
                // MapsFolder ends in Maps, so the modifier file sits beside it; for example,
                // X\Maps gives X\<name>.mod.
                if (!this.AssetType.HasAssetTypeFlag(AssetType.Material) || string.IsNullOrWhiteSpace(MapsFolder))
                    return string.Empty;
                string directoryName = Prinotix.IO.AssetPath.GetDirectoryName(MapsFolder);
                if (directoryName == null)
                    return string.Empty;
                var fixMatName = GetFixMatName();
                return AssetPath.Combine(directoryName, fixMatName + ".mod");
            }
        }

        public override string MatLibFile
        {
            get
            {
                if (this.Item.TreeNode is SceneMaterialFolder || this.Item.TreeNode == null)
                    return string.Empty;
                string matlibFile = GetMatlibFile();
                if (!string.IsNullOrWhiteSpace(matlibFile))
                    return matlibFile;
                return string.Empty;
            }
        }

        public static string GetCacheMatLibFile(MaterialListItem matItem, long parentDbIndex)
        {
            // A custom attribute of zero, or a database index below 1, means there is nothing to
            // cache. For example, index 12, attribute 7 and stamp S give ...-libs\12-S\7.mat.
            if (matItem.MaterialInfo.CustAttrib == 0 || parentDbIndex < 1L)
                return string.Empty;
            int custAttrib = matItem.MaterialInfo.CustAttrib;
            string myStamp = string.Empty;
            if (Prinotix.IO.AssetFile.Exists(matItem.DependentFiles.MatLibFile))
                myStamp = "-" + MatLibStamp.ForCacheName(matItem.DependentFiles.MatLibFile);
            string cacheMatLibDir = System.IO.Path.Combine(PluginPaths.CacheMaterials + "-libs", parentDbIndex.ToString() + myStamp);
            DirectoryEx.CreateDirectory(cacheMatLibDir);
            return System.IO.Path.Combine(cacheMatLibDir, custAttrib.ToString() + ".mat");
        }

        private string GetMatlibFile()
        {
            if (!string.IsNullOrWhiteSpace(matlibFile))
                return matlibFile;
            if (this.Item.TreeNode is SceneMaterialFolder || this.Item.TreeNode == null)
                return string.Empty;
            // The library node's own path is returned without being stored in matlibFile.
            if (this.Item.TreeNode is Prinotix.Manager.ShellControls.MaterialLibrary)
                return this.Item.TreeNode.NodeShell?.ParsingName;
            if (this.Item.TreeNode is Favorites favorites)
            {
                if (favorites.TreeView is TreeviewAsset && this.Item.SourceItem is MaterialListItem sourceItem)
                {
                    var plugin = ((TreeviewAsset)favorites.TreeView).Plugin;
                    var context = PluginContext.Get(plugin);
                    // Stays null if the plugin context has no database.
                    this.matlibFile = context.DataBase?.GetMatlibFile(sourceItem.DbIndex);
                }
            }
            return this.matlibFile;
        }

        private string GetMapThumbSourceFile()
        {
            MaterialListItem sourceItem = this.Item.SourceItem as MaterialListItem;
            // Materials or texture maps that are missing in the scene get no thumbnail.
            if (sourceItem != null && (sourceItem.MaterialInfo.SuperClass.HasFlag(Properties.MaterialSuperClass.Missing_Mtl) || sourceItem.MaterialInfo.SuperClass.HasFlag(Properties.MaterialSuperClass.Missing_TextureMap)))
                return string.Empty;
            if (string.IsNullOrWhiteSpace(this.Item.Name))
            {
                Prinotix.Proxy.Logging.Instance.Warn(sourceItem + ": Unknown Material Name");
                return string.Empty;
            }
            string matlibFile = GetMatlibFile();
            if (!string.IsNullOrWhiteSpace(matlibFile))
            {
                string mapsFolder = GetMapsFolder(matlibFile);
                string matName = GetFixMatName();
                string matJpg = AssetPath.Combine(mapsFolder, matName + ".mat.jpg");
                if (FileEx.Exists(matJpg))
                    return matJpg;
                string matPng = AssetPath.Combine(mapsFolder, matName + ".mat.png");
                if (FileEx.Exists(matPng))
                    return matPng;
                string imageFile = AssetPath.Combine(mapsFolder, matName + ".jpg");
                if (!FileEx.Exists(imageFile))
                    imageFile = AssetPath.Combine(mapsFolder, matName + ".png");
                return !FileEx.Exists(imageFile) ? matPng : imageFile;
            }
            return string.Empty;
        }

        protected override string GetThumbCacheFileName()
        {
            // A remembered name holds only while the material editor renderer is the one it was
            // built for.
            if (!string.IsNullOrWhiteSpace(cacheFile) && cacheMeditRend == Prinotix.MaxOps.Scene.Renderers.MeditRend)
                return cacheFile;
            if (!string.IsNullOrWhiteSpace(ThumbFile) && Prinotix.IO.AssetFile.Exists(ThumbFile))
                return base.GetThumbCacheFileName();
            MaterialListItem sourceItem = this.Item.SourceItem as MaterialListItem;
            string filename = MatLibFile;
            string animHandle = string.Empty;
            if (sourceItem?.MaterialInfo == null)
                return string.Empty;
            Prinotix.Manager.Assets.Properties.Material materialInfo = sourceItem.MaterialInfo;
            bool readFileStamp = true;
            string fileStamp = string.Empty;
            // Scene materials are keyed by the open scene file and the material's anim handle. An
            // unsaved scene uses undefined.max and skips the file stamp.
            if (this.Item.TreeNode is SceneMaterialFolder)
            {
                filename = Prinotix.MaxOps.Scene.MaxFileName;
                if (string.IsNullOrWhiteSpace(filename) || !Prinotix.IO.AssetFile.Exists(filename))
                {
                    filename = fileStamp = "undefined.max";
                    readFileStamp = false;
                }
                animHandle = materialInfo.AnimHandle.ToString();
            }
            if (string.IsNullOrWhiteSpace(filename))
                return string.Empty;

            cacheMeditRend = Prinotix.MaxOps.Scene.Renderers.MeditRend;
            if (readFileStamp)
                fileStamp = MatLibStamp.ForCacheName(filename);
            string fileName = AssetPath.GetFileName(filename) + ".";
            // Every property that changes how the material looks goes into the key, so any change
            // gives a new cache file.
            string pathPart = $".{fileStamp}.{sourceItem.Text}.{materialInfo.Localizedname}.{materialInfo.SuperClass}.{materialInfo.BitmapPath}.{cacheMeditRend}.{materialInfo.SlotIndex}.{animHandle}";

            if (materialInfo.ParentAnimHandle > 0L)
            {
                // A material with a parent also adds the parent's name and class, read through
                // MaxScript, to the key.
                string maxScriptToEval = $"(local matParent=GetAnimByHandle {materialInfo.ParentAnimHandle};if(matParent != undefined and  isProperty matParent #Name) then matParent.Name + (classof matParent) else \"\" )";
                string parentName = Prinotix.MaxOps.MaxScript.OnExecuteMaxScript<string>(maxScriptToEval);
                pathPart += parentName;
            }
            var stableHash = GetStableHash(pathPart);
            // The result is <library file name>.<16 hex digits>.jpeg, for example
            // Lib.mat.<hash>.jpeg.
            string cacheFileName = AssetPath.Combine(PluginPaths.CacheMaterials, fileName + stableHash + ".jpeg");
            Interlocked.Exchange(ref cacheFile, cacheFileName);
            return cacheFile;
        }

        /// <summary>
        /// 64-bit FNV-1a over the UTF-8 bytes. Unlike string.GetHashCode, it gives the same value
        /// in every process. Null hashes like the empty string, to "cbf29ce484222325". The multiply
        /// wraps modulo 2^64 in the default unchecked context.
        /// </summary>
        private static string GetStableHash(string value)
        {
            if (value == null)
                value = string.Empty;
            var encoded = Encoding.UTF8.GetBytes(value);
            const ulong offsetBasis = 14695981039346656037;
            const ulong prime = 1099511628211;
            ulong hash = offsetBasis;
            foreach (var item in encoded)
            {
                hash ^= item;
                hash *= prime;
            }
            return hash.ToString("x16", CultureInfo.InvariantCulture);
        }

        private string GetFixMatName()
        {
            string name = this.Item.Name;
            // Names with characters not allowed in file names are fixed up, so the derived
            // thumbnail and .mod paths stay valid.
            if (!AssetPath.IsValidFilename(name))
                name = AssetPath.FixPathFileName(name);
            return name;
        }
    }
}
