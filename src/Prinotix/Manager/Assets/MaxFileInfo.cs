/*
 * Reads a scene file stored as an OLE compound file, through OpenMcdf and MaxStreamData, into
 * summary data (FileData) and a list of referenced asset files. Construction reads only the
 * summary. It marks metadata unsupported when the file can't be opened or its version is below
 * 2010. The asset list is read lazily, on first use of GetAssetFiles or IsMetadataSupport, or on a
 * thread-pool task by the async helpers. Each asset gets Ok, Found or Missing status from its
 * recorded path, then from that path resolved against the scene's folder, and UpdateStatus can
 * retry Missing entries through FileCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using OpenMcdf;

using Prinotix.AssetData;
using Prinotix.IO;
using Prinotix.Classes.Extensions;

namespace Prinotix.Manager.Assets
{
    public class MaxFileInfo
    {
        /// <summary>
        /// Null until the asset metadata has been read; after that it is reused until a refresh.
        /// </summary>
        protected List<AssetItem> _assetFiles;
        /// <summary>
        /// Null means not yet known. FillProperties also sets false for unreadable or pre-2010
        /// files, and that stops any later summary read.
        /// </summary>
        private bool? _isMetadatasupport;

        public MaxFileInfo(string filePath, bool init = true)
        {
            FileData = new MaxFileData();
            FileName = filePath;
            // With init false only the name is stored, and no file is opened here.
            if (init)
            {
                FillProperties(filePath);
            }
        }

        protected MaxFileInfo()
        {
        }

        public MaxFileData FileData { get; protected set; }

        public string FileName { get; protected set; }

        public bool IsAssetFilesCached => _assetFiles is not null;

        public List<AssetItem> GetAssetFiles(bool excludeOutput = true, bool refresh = false)
        {
            // Loads when nothing is cached or when refresh is true.
            if (_assetFiles is null | refresh)
            {
                FillAssetMetadata();
            }

            // Without filtering, the cached list itself is returned, so changes a caller makes to
            // it show up in later calls.
            if (!excludeOutput || FileData.RenderOutputFiles.Count <= 0)
            {
                return _assetFiles;
            }

            var newList = new List<AssetItem>(_assetFiles);
            // Render outputs listed in FileData are removed by path match from a copy, and the
            // cache is left as it is.
            _ = newList.RemoveAll(asset => FileData.RenderOutputFiles.Any(file => AssetPath.IsPathEquals(asset.AssetFileName, file)));

            return newList;
        }

        public bool IsMetadataSupport
        {
            get
            {
                if (_isMetadatasupport.HasValue)
                {
                    return _isMetadatasupport.Value;
                }

                // Each return path of FillAssetMetadata sets a value, so the read below finds one.
                FillAssetMetadata();

                return _isMetadatasupport.Value;
            }

            protected set => _isMetadatasupport = value;
        }

        protected void FillProperties(string filePath)
        {
            // A file already known to lack metadata is not opened again.
            if (_isMetadatasupport.HasValue && !_isMetadatasupport.Value)
            {
                return;
            }

            using var cFile = MaxStreamData.GetCompoundFile(filePath);
            // A file that can't be opened as a compound file is recorded as unsupported with an
            // empty asset list, so GetAssetFiles does not try to load it again.
            if (cFile is null)
            {
                _isMetadatasupport = false;
                _assetFiles = new List<AssetItem>();
                return;
            }

            MaxStreamData.GetSummaryInformation(FileData, cFile);
            // The version comes from the summary just read; versions before 2010 are treated as
            // having no asset metadata.
            if (FileData.Version < 2010)
            {
                _isMetadatasupport = false;
                _assetFiles = new List<AssetItem>();
            }
        }

        private void FillAssetMetadata()
        {
            // Opens the file again on each call and overwrites both cached fields. It can run on
            // the caller's thread or on a thread-pool task started by the async helpers.
            using var cFile = MaxStreamData.GetCompoundFile(FileName);
            if (cFile is null)
            {
                _isMetadatasupport = false;
                _assetFiles = new List<AssetItem>();
                return;
            }

            var isSupported = false;
            _assetFiles = GetAssetMetadata(FileName, cFile, ref isSupported);
            _isMetadatasupport = isSupported;
        }

        public static List<AssetItem> GetAssetMetadata(string filePath, ref bool isMEtadatasupport)
        {
            List<AssetItem> items;
            using (var cFile = MaxStreamData.GetCompoundFile(filePath))
            {
                if (cFile is null)
                {
                    // Returns null when the file can't be opened, unlike the instance path, which
                    // stores an empty list; the flag is left as passed in.
                    return null;
                }

                items = GetAssetMetadata(filePath, cFile, ref isMEtadatasupport);
            }

            return items;
        }

        private static List<AssetItem> GetAssetMetadata(string filePath, CompoundFile cFile, ref bool isMEtadatasupport)
        {
            var metaStream = MaxStreamData.GetAssetMetadataStream(cFile.RootStorage);
            var items = new List<AssetItem>();
            // Check if we got a valid data stream
            if (metaStream is not null)
            {
                // Any exception while reading ends the work quietly, and the items collected so
                // far are returned.
                try
                {
                    var data = metaStream.GetData();
                    // Support means the stream holds non-empty data. A file with no such stream
                    // returns an empty list and leaves the flag as passed in.
                    isMEtadatasupport = data is not null && data.Length != 0;
                    var folder = System.IO.Path.GetDirectoryName(filePath);
                    if (isMEtadatasupport)
                    {
                        var assets = MaxStreamData.ReadAssetsFromStream(metaStream);

                        if (assets is not null)
                        {
                            // Render outputs are marked first, so the loop below can skip them
                            // along with entries that have a blank name.
                            MaxStreamData.MarkRenderOutputs(assets, cFile);

                            foreach (var asset in assets)
                            {
                                if (!asset.IsRenderOutput && !string.IsNullOrWhiteSpace(asset.FileName))
                                {
                                    var status = Status.Ok;
                                    var fileName = asset.FileName;
                                    // For example, if the recorded "maps\wood.jpg" does not exist
                                    // as given, it is resolved against the scene folder
                                    // "D:\scenes" to "D:\scenes\maps\wood.jpg". If that path
                                    // differs from the recorded one and exists, the item is Found,
                                    // keeping both the recorded name and the resolved path;
                                    // otherwise it is Missing.
                                    if (FileEx.Exists(asset.FileName))
                                    {
                                        status = Status.Ok;
                                    }
                                    else
                                    {
                                        var localAsset = AssetPath.ConvertRelativeToAbsolute(folder, asset.FileName);
                                        if (!localAsset.EqualsIgnoreCase(asset.FileName) && FileEx.Exists(localAsset))
                                        {
                                            fileName = localAsset;
                                            status = Status.Found;
                                        }
                                        else
                                        {
                                            status = Status.Missing;
                                        }
                                    }

                                    var item = new AssetItem(asset.FileName, fileName, (int)status);
                                    items.Add(item);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return items;
        }

        public static void UpdateStatus(string maxFile, List<AssetItem> assetItems)
        {
            // Nothing todo, if no missing files
            if (assetItems.All(itm => itm.FileStatus != Status.Missing))
            {
                return;
            }

            // Indexes the scene's folder, subfolders included, into FileCache without checking for
            // updates, then looks up each Missing name relative to that folder.
            var folder = System.IO.Path.GetDirectoryName(maxFile);
            FileCache.Instance.AddDirectory(folder, ignoreSubFolders: false, checkForUpdates: false);
            for (var i = 0; i < assetItems.Count; i++)
            {
                var item = assetItems[i];
                if (item.FileStatus == Status.Missing)
                {
                    var localAsset = FileCache.Instance.GetFullPath(item.AssetFileName, folder);
                    if (!localAsset.EqualsIgnoreCase(item.AssetFileName) && FileEx.Exists(localAsset))
                    {
                        var newItem = new AssetItem(item.AssetFileName, localAsset, (int)Status.Found);
                        // The entry is replaced by index in the caller's list, keeping the
                        // recorded name and storing the found path with Found status.
                        assetItems[i] = newItem;
                    }
                }
            }
        }

        public override string ToString()
        {
            // Placeholders are numbered by argument position, so Version and Renderer (arguments 6
            // and 7) print first, although they are passed last.
            return string.Format("Version:{6} Renderer:{7} Objects:{0} Shapes:{1} Faces:{2} Vertices:{3} Lights:{4} Cameras:{5}",
                FileData.Objects, FileData.Shapes, FileData.Faces, FileData.Vertices, FileData.Lights, FileData.Cameras, FileData.Version, FileData.Renderer);
        }

        /// <summary>
        /// Gets a value indicating whether the current <see cref="MaxFileInfo"/> instance has support for metadata.
        /// </summary>
        /// <param name="fileInfo">The target <see cref="MaxFileInfo"/>.</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// A <see cref="bool"/> result contains true if the metadata is supported, otherwise false.
        /// </returns>
        public static async System.Threading.Tasks.Task<bool> IsMetadataSupportAsync(MaxFileInfo fileInfo, System.Threading.CancellationToken token = default)
        {
            if (fileInfo is null)
            {
                return false;
            }

            // A known value returns without starting a task. Otherwise the load runs on the thread
            // pool, and a token canceled before it starts makes the await throw.
            if (fileInfo._isMetadatasupport.HasValue)
            {
                return fileInfo._isMetadatasupport.Value;
            }

            await System.Threading.Tasks.Task.Run(() => fileInfo.FillAssetMetadata(), token).ConfigureAwait(false);

            // False if the load left no value.
            return fileInfo._isMetadatasupport.GetValueOrDefault();
        }

        /// <summary>
        /// Loads the asset metadata of the <see cref="MaxFileInfo"/> instance in the background, if not already loaded.
        /// </summary>
        /// <param name="fileInfo">The target <see cref="MaxFileInfo"/>.</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        public static async System.Threading.Tasks.Task PreloadAsync(MaxFileInfo fileInfo, System.Threading.CancellationToken token = default)
        {
            if (fileInfo is null)
            {
                return;
            }

            // Nothing is loaded for files known to lack metadata, or when metadata is supported
            // and the list is already cached. An unknown flag always leads to a load.
            if (fileInfo._isMetadatasupport is false)
            {
                return;
            }

            if (fileInfo._isMetadatasupport.GetValueOrDefault() && fileInfo._assetFiles is not null)
            {
                return;
            }
            await System.Threading.Tasks.Task.Run(() => fileInfo.FillAssetMetadata(), token).ConfigureAwait(false);
        }
    }
}
