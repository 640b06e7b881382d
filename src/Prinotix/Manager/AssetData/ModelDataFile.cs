/*
 * Shows geometry, material, duration and object counts for a 3D model file. The data is read once
 * through Render3D on first access, or supplied through the second constructor or AddData. Init
 * skips files that do not exist, whose thumbnail flags match Proxy | HasAnimation, or that are
 * quarantined. Quarantined files get those flags on the item, so later checks skip them too.
 */
using System.ComponentModel;
using Prinotix.Drawing;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager;

namespace Prinotix.Manager.AssetData
{
    public class ModelDataFile : AssetDataFile,IModelData
    {
        /// <summary>
        /// Set by Init, AddData or the second constructor; the getters read it after Init whichever
        /// path Init took.
        /// </summary>
        private ModelData _modelData;

        public ModelDataFile(ListItemBase item) : base(item)
        {

        }
        
        /// <summary>
        /// This constructor does not set IsInit, so the first getter still runs Init, which
        /// replaces the data when the file can be read.
        /// </summary>
        public ModelDataFile(ListItemBase item, ModelData modelData) : base(item)
        {
            _modelData = modelData;
        }

        [Description("Material: ")]
        public bool? HasMaterial
        {
            get
            {
                if (IsInit)
                    return _modelData.HasMaterials;
                Init();
                return _modelData.HasMaterials;
            }
        }

        [Description("Geometry: ")]
        public string Geometry
        {
            get
            {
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
                    return _modelData.Faces;
                Init();
                return _modelData.Faces;
            }
        }

        [Description("Vertices: ")]
        public long Vertices
        {
            get
            {
                if (IsInit)
                    return _modelData.Vertices;
                Init();
                return _modelData.Vertices;
            }
        }

        [Description("Duration: ")]
        public int Duration
        {
            get
            {
                if (IsInit)
                    return _modelData.DurationInSeconds;
                Init();
                return _modelData.DurationInSeconds;
            }
        }

        [Description("Objects: ")]
        public int Objects
        {
            get
            {
                if (IsInit)
                    return _modelData.Objects;
                Init();
                return _modelData.Objects;
            }
        }

        [Description("Lights: ")]
        public int Lights
        {
            get
            {
                if (IsInit)
                    return _modelData.Lights;
                Init();
                return _modelData.Lights;
            }
        }

        /// <summary>
        /// Sets the flag first, so getters return the supplied data without running Init.
        /// </summary>
        public void AddData(ModelData modelData)
        {
            IsInit = true;
            _modelData = modelData;
        }

        public override void Init()
        {
            if (!IsExist() || item.HasThumbnail.HasThumbFlag(Prinotix.Thumbnail.ThumbFlag.Proxy | Prinotix.Thumbnail.ThumbFlag.HasAnimation))
            {
                IsInit = true;
                return;
            }

            // A quarantined file is not read; its item gets the Proxy and HasAnimation flags that
            // the first check tests.
            if (Render3D.IsQuarantined(item.Name))
            {
                item.HasThumbnail = Prinotix.Thumbnail.ThumbFlag.Proxy | Prinotix.Thumbnail.ThumbFlag.HasAnimation;
                IsInit = true;
                return;
            }
            _modelData = Render3D.GetModelData(item.Name);
            IsInit = true;
        }

        public override string ToString()
        {
            // A blank Extension falls back to the base object's text.
            if (string.IsNullOrWhiteSpace(_modelData.Extension))
                return base.ToString();
            return _modelData.ToString();
        }
    }
}
