/*
 * Shows details of a scene file item: saved version, renderer, geometry and object counts, bitmap
 * use and referenced scene files. Most values come from the item's ItemData when set, otherwise
 * from the parsed file info, and they read as zero or empty while that info is not loaded. Bitmaps
 * is cached once the item's asset files are cached, and xRefs may also store a zero count there.
 */
using System.ComponentModel;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;

namespace Prinotix.Manager.AssetData
{
    public class MaxDataFile : AssetDataFile, IModelData
    {
        private readonly MaxFileListItem _maxlistItem;
        private (int Total, int Missing)? _usedBitmaps;

        public MaxDataFile(ListItemBase item) : base(item)
        {
            // The cast throws for any item that is not a MaxFileListItem; a null item stays null.
            _maxlistItem = (MaxFileListItem) item;
        }
        
        [Description("3ds Max: ")]
        public int MaxVersion
        {
            get
            {
                // A FileVersion of 0 falls through to the file info, and -1 is reported as 0.
                if (_maxlistItem?.ItemData != null && _maxlistItem.ItemData.FileVersion != 0)
                {
                    return _maxlistItem.ItemData.FileVersion == -1 ? 0 : _maxlistItem.ItemData.FileVersion;
                }
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return 0;
                // A positive SavedAsVersion is returned in place of Version.
                if (_maxlistItem.FileInfo.FileData.SavedAsVersion > 0)
                    return _maxlistItem.FileInfo.FileData.SavedAsVersion;
                return _maxlistItem.FileInfo.FileData.Version;
            }
        }

        [Description("Renderer: ")]
        public string Renderer
        {
            get
            {
                if (_maxlistItem?.ItemData?.FileRenderer != null)
                    return _maxlistItem.ItemData.FileRenderer;
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return string.Empty;
                return _maxlistItem.FileInfo.FileData.Renderer;
            }
        }

        [Description("Renderer: ")]
        public string RendererShort
        {
            get
            {
                // When ItemData holds a renderer name, the short name is derived from it.
                if (_maxlistItem?.ItemData?.FileRenderer != null)
                    return MaxBindings.Plugin.Renderer.GetRendererShort(_maxlistItem.ItemData.FileRenderer);
                // Items implementing IDemoItem return the full renderer name from the file info,
                // and this check runs before the loaded check.
                if (_maxlistItem is IDemoItem)
                    return _maxlistItem.FileInfo.FileData.Renderer;
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return string.Empty;
                return _maxlistItem.FileInfo.FileData.RendererShort;
            }
        }

        [Description("Geometry: ")]
        public string Geometry
        {
            get
            {
                // Init only sets the flag here; Faces and Vertices read the file info directly and
                // give 0 until it is loaded.
                if (IsInit)
                    return FormatGeometry(Faces, Vertices);
                Init();
                return FormatGeometry(Faces, Vertices);
            }
        }

        [Description("Faces: ")]
        public long Faces
        {
            get
            {
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return 0;
                return _maxlistItem.FileInfo.FileData.Faces;
            }
        }

        [Description("Vertices: ")]
        public long Vertices
        {
            get
            {
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return 0;
                return _maxlistItem.FileInfo.FileData.Vertices;
            }
        }

        [Description("Bitmaps: ")]
        public (int Total, int Missing) Bitmaps
        {
            get
            {
                if (_maxlistItem == null)
                    return (0, 0);
                if (_usedBitmaps.HasValue)
                    return _usedBitmaps.Value;
                // Counts are computed only once the file info has cached its asset files. Until
                // then (0, 0) is returned without caching, so a later read tries again.
                var fileInfo = _maxlistItem?.FileInfoIfLoaded;

                if (fileInfo == null || !fileInfo.IsAssetFilesCached)
                    return (0, 0);

                // For example, 4 returned files with 1 missing caches (4, 1).
                var usedMapsDetail = fileInfo.GetAssetFiles(true, false);
                var totalCount = usedMapsDetail.Count;
                if (totalCount == 0)
                {
                    _usedBitmaps = (0, 0);
                    return _usedBitmaps.Value;
                }

                var missedCount = usedMapsDetail.Count(itm =>
                    itm.FileStatus == Assets.Status.Missing);
                _usedBitmaps = (totalCount, missedCount);
                return _usedBitmaps.Value;
            }
        }
        
        [Description("xRefs: ")]
        public string xRefs
        {
            get
            {
                if (_maxlistItem == null)
                    return string.Empty;

                // Counts dependent files whose name ends in .max, ignoring case; an empty
                // dependent list returns "0".
                if (item.DependentFiles.UsedMaps.Count == 0)
                {
                    // Also caches a zero bitmap count when the item has no dependent files and its
                    // asset files are cached.
                    if (_maxlistItem.FileInfoIfLoaded?.IsAssetFilesCached == true)
                        _usedBitmaps = (0, 0);
                    return "0";
                }
                
                var maxMissedCount = 0;
                var maxTotalCount = 0;
                
                if (item.DependentFiles.UsedMaps.Count > 0)
                {
                    maxTotalCount = item.DependentFiles.UsedMaps.Count(itm =>
                        itm.AssetFileName.EndsIgnoreCase(".max"));
                    maxMissedCount = item.DependentFiles.UsedMaps.Count(itm =>
                        itm.AssetFileName.EndsIgnoreCase(".max") && itm.FileStatus == Assets.Status.Missing);
                }

                // For example, 3 .max files with 1 missing give "3 (Missing 1) ", including the
                // trailing space.
                var result = maxTotalCount.ToString();

                if (maxMissedCount > 0)
                {
                    result += $" (Missing {maxMissedCount}) ";
                }
                

                return result;
            }
        }

        [Description("Objects: ")]
        public int Objects
        {
            get
            {
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return 0;
                // Reads GetNumObjects(true); Lights and Cameras read plain counts from the same
                // file info.
                return _maxlistItem.FileInfo.FileData.GetNumObjects(true);
            }
        }

        [Description("Lights: ")]
        public int Lights
        {
            get
            {
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return 0;
                return _maxlistItem.FileInfo.FileData.Lights;
            }
        }

        [Description("Cameras: ")]
        public int Cameras
        {
            get
            {
                if (_maxlistItem?.IsFileInfoLoaded != true)
                    return 0;
                return _maxlistItem.FileInfo.FileData.Cameras;
            }
        }
    }
}
