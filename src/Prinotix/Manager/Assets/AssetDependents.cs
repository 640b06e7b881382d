/*
 * Works out, for a non-material asset list item, what kind of asset it is and which files belong
 * to it: its thumbnail source, its thumbnail cache file, its maps folder and, for proxies, its
 * companion .mat library. AssetType sorts the item by extension into model, proxy, IES or default
 * and caches the result. ThumbFile fills itself once from GetThumbSource, which may reuse a
 * thumbnail named after the item's old file. GetThumbCacheFileName builds an MD5-keyed cache name
 * only for models and for files over 300 KB, and remembers it in cacheFile. Setting ThumbFile to a
 * blank value also clears cacheFile, so the cache name is worked out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.Extensions;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Shared;

namespace Prinotix.Manager.Assets
{
    public class AssetDependents : Dependents
    {

        /// <summary>
        /// Material list items are rejected here; MaterialDependents is the type that casts
        /// SourceItem to MaterialListItem.
        /// </summary>
        public AssetDependents(FolderBase treeNode, ListItemBase item)
          : base(treeNode, item)
        {
            if (Item.SourceItem is MaterialListItem)
                throw new Exception("GetThumbFilePath for MaterialListItem");
        }

        public AssetDependents(ListItem item)
          : base(item)
        {
            if (Item.SourceItem is MaterialListItem)
                throw new Exception("GetThumbFilePath for MaterialListItem");
        }

        public override AssetType AssetType
        {
            get
            {
                // Caches the computed type; Unknown is "not computed yet".
                if (assetType != AssetType.Unknown)
                    return assetType;
                string extension = Prinotix.IO.AssetPath.GetExtension(Item.Name);
                if (extension == null)
                    return assetType;
                // A model extension that 3ds Max can also import as a bitmap fails this test and
                // falls through to the IES check and then to Default.
                if (ExtensionsManager.IsModelExtension(Item.Name) && !Prinotix.MaxOps.MaxScript.OnCanImportBitmap(Item.Name))
                {
                    if (MaxBindings.Plugin.PluginManager.Proxy.IsProxyExtension(Item.Name))
                    {
                        assetType = AssetType.Model | AssetType.Proxy;
                    }
                    else
                    {
                        assetType = AssetType.Model;
                        // A model name that is also a .NET image format gets Model plus Default,
                        // so it matches both model and image filters.
                        if (Prinotix.Formats.IsDotnetImageFormat(Item.Name) || Prinotix.MaxOps.MaxScript.OnCanImportBitmap(Item.Name))
                            assetType |= AssetType.Default;
                    }
                }
                else if (ItemsFilter.FilterItem(Prinotix.Configuration.AssetCategory.IES, Item.SourceItem))
                {
                    assetType = AssetType.IES;
                }
                else
                {
                    assetType = AssetType.Default;
                }
                return assetType;
            }
        }

        public override string ThumbFile
        {
            get
            {
                // Lock-free lazy init: the first non-blank value written by CompareExchange wins,
                // and later callers return it without recomputing.
                string thumbFileRef = System.Threading.Volatile.Read(ref thumbFile);
                if (!string.IsNullOrWhiteSpace(thumbFileRef))
                    return thumbFileRef;


                // GetThumbSource may also write thumbFile directly in its thumb-extension branch.
                // If this result is blank, the field stays blank and the next read computes it
                // again.
                var newThumbFile = GetThumbSource();
                // The swap only succeeds if no other thread has replaced the value read above;
                // otherwise that thread's value is kept and returned.
                System.Threading.Interlocked.CompareExchange(ref thumbFile, newThumbFile, thumbFileRef);

                return thumbFile;
            }
            internal set
            {
                System.Threading.Interlocked.Exchange(ref thumbFile, value);
                if (string.IsNullOrWhiteSpace(thumbFile))
                    cacheFile = thumbFile;
            }
        }

        public override string MapsFolder
        {
            get
            {
                // A name with no extension throws rather than returning an empty folder.
                string fileType = Prinotix.IO.AssetPath.GetExtension(Item.Name);
                if (fileType == null)
                    throw new ArgumentNullException(nameof(fileType));
                string[] names = Enum.GetNames(typeof(MatLIbType));
                // Only .max, .maxc and extensions that match a MatLIbType name, compared without
                // case, have a maps folder; every other asset gets an empty string.
                return fileType.EqualsIgnoreCase(".max")
                         || fileType.EqualsIgnoreCase(".maxc")
                         || names.Any<string>(ext => ("." + ext).EqualsIgnoreCase(fileType))
                         ? GetMapsFolder(Item.Name) : string.Empty;
            }
        }

        protected override string GetThumbCacheFileName()
        {
            // The order is: a remembered name, then a thumbnail that already lives under the
            // plugin cache, then a freshly built hash name.
            if (!string.IsNullOrWhiteSpace(cacheFile))
                return cacheFile;
            if (!string.IsNullOrWhiteSpace(ThumbFile) && ThumbFile.StartsWith(PluginPaths.Cache, StringComparison.OrdinalIgnoreCase))
                return ThumbFile;
            string assetFile = ThumbFile;
            // For models the hash is taken over the model file itself rather than over its
            // thumbnail source.
            if (Item.SourceItem.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Model))
                assetFile = Item.Name;
            long size;
            string hash = VelroRen.Core.Helpers.Crypto.GetMD5HashFromFile(assetFile, 512, 512, out size);
            // 307200 bytes is 300 × 1024. Smaller non-model files get no cache name, and for them
            // cacheFile is not set. For example, a 1048576-byte texture gets
            // Cache\<ext>\<name>.<md5>.1048576.jpeg.
            if (size > 307200L || Item.SourceItem.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Model))
            {
                string directoryName = Prinotix.IO.AssetPath.Combine(PluginPaths.Cache, Prinotix.IO.AssetPath.GetExtension(assetFile));
                cacheFile = Prinotix.IO.AssetPath.Combine(directoryName, Prinotix.IO.AssetPath.GetFileName(assetFile) + "." + hash + "." + size + ".jpeg");
                Prinotix.IO.DirectoryEx.CreateDirectory(directoryName);
                return cacheFile;
            }
            return string.Empty;
        }



        public override string MatModifierFile => string.Empty;

        public override string MatLibFile
        {
            get
            {
                // For a proxy file such as chair.max, the code looks for chair.max.mat first and
                // then chair.mat. If neither exists, it returns chair.max.mat as the path to
                // create.
                if (this.AssetType.HasAssetTypeFlag(AssetType.Proxy))
                {
                    string baseMatPath = Item.Name + ".mat";
                    if (Prinotix.IO.AssetFile.Exists(baseMatPath))
                        return baseMatPath;
                    string matPath = System.IO.Path.ChangeExtension(Item.Name, ".mat");
                    if (Prinotix.IO.AssetFile.Exists(matPath))
                        return matPath;
                    return baseMatPath; // по умолчанию здесь меняем файл.mat на _file.max.mat
                }
                return string.Empty;
            }
        }

        private string GetThumbSource()
        {
            if (!string.IsNullOrWhiteSpace(thumbFile))
                return thumbFile;
            // A renamed or moved item first tries the thumbnail path built from the file name it
            // had before.
            if (Item.NewPath)
            {
                string thumbFromOldFilename = GetThumbFromOldFilename();
                if (!string.IsNullOrWhiteSpace(thumbFromOldFilename))
                    return thumbFromOldFilename;
            }
            bool thumbExtensions = ExtensionsManager.IsThumbExtensions(Item.Name);
            if (thumbExtensions)
            {
                // Thumbnail-type files store their helper-derived path straight into the field, so
                // later reads return it at once.
                thumbFile = Prinotix.ImageStorage.ThumbHelper.GetThumbFilePath(Item.Name);
                return thumbFile;
            }
            if (Item.SourceItem?.Shell != null)
            {
                string extension = Prinotix.IO.AssetPath.GetExtension(Item.Name);
                ulong size = Item.SourceItem.Shell.Size;
                // 5242880 bytes is 5 × 1024 × 1024. .NET-readable images up to that size get no
                // separate thumbnail source.
                if (Prinotix.Formats.IsDotnetImageFormat(extension) && size <= 5242880UL)
                    return string.Empty;
                string cacheDir = Prinotix.IO.AssetPath.Combine(PluginPaths.Cache, extension);
                Prinotix.IO.DirectoryEx.CreateDirectory(cacheDir);
                // Unlike GetThumbCacheFileName, this name is keyed by file name and shell size
                // only, with no hash.
                string cacheFileName = Prinotix.IO.AssetPath.Combine(cacheDir, Prinotix.IO.AssetPath.GetFileName(Item.Name) + "." + size + ".jpeg");
                return cacheFileName;
            }
            return string.Empty;
        }

        private string GetThumbFromOldFilename()
        {
            // Keeps the extension of the stored thumbnail and puts it after the item's current
            // file name, in the item's current folder.
            if (string.IsNullOrWhiteSpace(Item.SourceItem?.ItemData?.ThumbFile))
                return string.Empty;
            string extension = Prinotix.IO.AssetPath.GetExtension(Item.SourceItem.ItemData.ThumbFile);
            string fileName = Prinotix.IO.AssetPath.GetFileName(Item.Name);
            if (!string.IsNullOrWhiteSpace(extension) && !string.IsNullOrWhiteSpace(fileName))
            {
                string directoryName = Prinotix.IO.AssetPath.GetDirectoryName(Item.Name);
                return Prinotix.IO.AssetPath.Combine(directoryName, fileName + extension);
            }
            return string.Empty;
        }
    }
}
