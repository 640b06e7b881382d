/*
 * Shows geometry, frame count, bounds and material presence for a render proxy file. Init picks a
 * ProxyInfo reader by file extension, ignoring case, and fills _proxyData; getters run Init on
 * first access. HasMaterial works separately: it checks that the item's dependent material library
 * exists and caches that answer.
 */
using System;
using System.ComponentModel;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.AssetData
{
    public class ProxyDataFile : AssetDataFile, IModelData
    {
        /// <summary>
        /// Null until the library file has been checked; the false returns below are not cached.
        /// </summary>
        private bool? _hasMaterial;
        private ProxyData _proxyData;

        public ProxyDataFile(ListItemBase item) : base(item)
        {

        }

        [Description("Material: ")]
        public bool? HasMaterial
        {
            get
            {
                if (_hasMaterial != null)
                    return _hasMaterial.Value;
                if (item?.DependentFiles == null)
                    return false;
                // Only items whose AssetType includes Proxy and that name a material library are
                // checked on disk.
                if (!item.DependentFiles.AssetType.HasFlag(AssetType.Proxy) || String.IsNullOrWhiteSpace(item.DependentFiles.MatLibFile))
                    return false;
                _hasMaterial = FileEx.Exists(item.DependentFiles.MatLibFile);
                return _hasMaterial.Value;
            }
        }
        
        [Description("Geometry: ")]
        public string Geometry
        {
            get
            {
                // Builds the short faces/vertices text, so 1200 faces and 640 vertices give
                // "1.2K/640".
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
                if (IsInit)
                    return _proxyData.Faces;
                Init();
                return _proxyData.Faces;
            }
        }

        [Description("Vertices: ")]
        public long Vertices
        {
            get
            {
                if (IsInit)
                    return _proxyData.Vertices;
                Init();
                return _proxyData.Vertices;
            }
        }
        
        [Description("Frames: ")]
        public int Frames
        {
            get
            {
                if (IsInit)
                    return _proxyData.Frames;
                Init();
                return _proxyData.Frames;
            }
        }

        [Description("Bounds: ")]
        public string BoundingBox
        {
            get
            {
                if (IsInit)
                    return _proxyData.BoundingBox;
                Init();
                return _proxyData.BoundingBox;
            }
        }

        public override void Init()
        {
            if (!IsExist())
            {
                IsInit = true;
                return;
            }
            // A missing file or an extension with no reader below leaves _proxyData unassigned,
            // while IsInit still becomes true.
            if(item.Name.EndsIgnoreCase(".cproxy") || item.Name.EndsIgnoreCase(".cgeo"))
            {
                // .cproxy and .cgeo share one reader; every other extension has its own.
                ProxyInfo.GetCorona(item.Name, out _proxyData);
            }
            else if (item.Name.EndsIgnoreCase(".vrmesh"))
            {
                ProxyInfo.GetVray(item.Name,out _proxyData);
            }
            else if (item.Name.EndsIgnoreCase(".mib"))
            {
                ProxyInfo.GetMental(item.Name, out _proxyData);
            }
            else if (item.Name.EndsIgnoreCase(".fstormmesh"))
            {
                ProxyInfo.GetFstorm(item.Name, out _proxyData);
            }
            else if (item.Name.EndsIgnoreCase(".octprx"))
            {
                ProxyInfo.GetOctane(item.Name, out _proxyData);
            }

            // Set on every path, so the getters read the file at most once.
            IsInit = true;
        }
    }
    
}
