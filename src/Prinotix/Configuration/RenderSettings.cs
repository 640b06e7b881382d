/*
 * Holds the render configuration and normalizes it after loading: missing dictionaries are
 * created, thumbnail sizes for Models, Materials and IES are raised to at least 512, and Models
 * and Materials each get a CategoryData entry. Every CategoryData has its RootPath set to the
 * folder two levels above the config file. RootPath is excluded from XML, so it comes only from
 * InitializeIfNull. Studios, CustomStudio and SaveConfig all build their file paths from RootPath.
 * Each category's studio list is read lazily from its own XML file, and SaveConfig writes it back.
 */
using System;
using System.Dynamic;
using System.Xml.Serialization;
using System.Collections.Generic;
using Prinotix.Configuration.Render;
using System.IO;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Generic;


namespace Prinotix.Configuration
{
    [Serializable]
    public class RenderSettings : SettingsBase
    {
        /// <summary>
        /// Current settings schema version; it is passed to the loader and written into Version at
        /// the end of InitializeIfNull.
        /// </summary>
        private const int CONFIG_VERSION = 1;

        /// <summary>
        /// Serves as both the default and the minimum thumbnail size for each category.
        /// </summary>
        private const int THUMBNAIL_SIZE_DEFAULT = 512;

        public bool UseDefaultSceneRender { get; set; }
        public bool UseMaterialStudioRender { get; set; }
        public bool UseDefaultSceneView { get; set; }
        public bool OverrideOrthoViews { get; set; }
        public bool FitViewToNodes { get; set; }
        public bool FitToSceneDummy { get; set; }
        public bool IgnoreFitToSceneDummy { get; set; }
        public bool UseAllCameras { get; set; }
        public int ViewPreset { get; set; }
        public bool MessageMissingPresets { get; set; }
        public bool GammaOverride { get; set; }
        public float GammaOut { get; set; }
        public float IesIntensity { get; set; }
        public string ModelFileName { get; set; }
        public int FileType { get; set; }
        public SerializableDictionary<string, string> FileTypes { get; set; }
        public SerializableDictionary<AssetCategory, int> ThumbnailSize { get; set; }
        public SerializableDictionary<AssetCategory, int> ThumbnailSizeHeigth { get; set; }
        public SerializableDictionary<AssetCategory, bool> ThumbnailAspectLock { get; set; }
        public SerializableDictionary<AssetCategory, CategoryData> CategoryRenderData { get; set; }
        public bool ExcludeModelLights { get; set; }
        public int PivotMode { get; set; }
        public string ActivePivot { get; set; }
        public string ActivePivotTitle { get; set; }

        /// <summary>
        /// Delegates to the generic SettingsBase loader with the current schema version.
        /// </summary>
        public static RenderSettings Load(string file)
        {
            RenderSettings settings = Load<RenderSettings>(file, CONFIG_VERSION);
            return settings;
        }

        protected override void InitializeIfNull(string configFile)
        {
            if (CategoryRenderData == null)
            {
                CategoryRenderData = new SerializableDictionary<AssetCategory, CategoryData>();
            }

            if (ThumbnailSize == null)
            {
                ThumbnailSize = new SerializableDictionary<AssetCategory, int>();
            }

            // Only ThumbnailSize is normalized here; ThumbnailSizeHeigth and ThumbnailAspectLock
            // are left as loaded. For example, a stored 256 for Materials becomes 512, and 1024
            // stays 1024.
            AssetCategory[] cats = new AssetCategory[] { AssetCategory.Models, AssetCategory.Materials, AssetCategory.IES };
            foreach (AssetCategory ac in cats)
            {
                // ThumbnailSize is created above when missing, so a file without that element
                // gets default sizes.
                if (!ThumbnailSize.ContainsKey(ac))
                {
                    ThumbnailSize.Add(ac, THUMBNAIL_SIZE_DEFAULT);
                }
                if (ThumbnailSize[ac] < THUMBNAIL_SIZE_DEFAULT)
                {
                    ThumbnailSize[ac] = THUMBNAIL_SIZE_DEFAULT;
                }
            }

            // IES gets a thumbnail size but no CategoryData, so CategoryRenderData has an IES
            // entry only if the file already contained one.
            AssetCategory[] categories = new AssetCategory[] { AssetCategory.Models, AssetCategory.Materials };
            string root = Path.GetDirectoryName(Path.GetDirectoryName(configFile));
            foreach (AssetCategory category in categories)
            {
                if (!CategoryRenderData.ContainsKey(category))
                {
                    CategoryRenderData.Add(category, GetDefault(category, root));
                }
                else
                {
                    // Entries read from the file have no RootPath because it is XmlIgnore, so it
                    // is set again on every load.
                    CategoryRenderData[category].RootPath = root;
                }

                // An entry loaded without PresetByRenderer gets one here, created without the
                // OrdinalIgnoreCase comparer that GetDefault passes.
                if (CategoryRenderData[category].PresetByRenderer == null)
                {
                    CategoryRenderData[category].PresetByRenderer = new SerializableDictionary<string, string>();
                }
            }

            Version = CONFIG_VERSION;
        }

        /// <summary>
        /// No version-specific migration exists, so every version falls through to default and
        /// nothing changes.
        /// </summary>
        protected override void UpdateSettings(int conFigVersion)
        {
            switch (conFigVersion)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh category entry with empty preset collections, no default renderer and the
        /// custom studio turned off.
        /// </summary>
        private static CategoryData GetDefault(AssetCategory category, string rootPath)
        {
            CategoryData data = new CategoryData()
            {
                Category = category,
                Presets = new List<string>(),
                PresetByRenderer = new SerializableDictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                DefaultRenderer = string.Empty,
                UseCustomStudio = false,
                RootPath = rootPath
            };

            return data;
        }

        /// <summary>
        /// Holds render options for one asset category. The public fields go to the settings XML,
        /// while the studio list is kept in a separate per-category file.
        /// </summary>
        public class CategoryData
        {
            /// <summary>
            /// Applies to RootPath, which InitializeIfNull supplies after loading.
            /// </summary>
            [XmlIgnore]
            
            internal string RootPath;
            public AssetCategory Category;
            public List<string> Presets;
            public SerializableDictionary<string, string> PresetByRenderer;
            public string DefaultRenderer;
            public bool UseCustomStudio;

            private List<Studio> _studios;

            /// <summary>
            /// For example, RootPath C:\App with Category Models gives
            /// C:\App\Settings\ModelsStudios.xml.
            /// </summary>
            private string Config
            {
                get
                {
                    return Path.Combine(RootPath, "Settings\\" + Category.ToString() + "Studios.xml");
                }
            }
            /// <summary>
            /// The getter has a side effect. With no studios, it adds one active sample studio for
            /// Models or Materials, in memory only until SaveConfig. For IES it returns empty and
            /// adds nothing. Otherwise it returns the File of the first active studio, or empty if
            /// none is active.
            /// </summary>
            [XmlIgnore]
            public string CustomStudio
            {

                get
                {
                    string strReturn = string.Empty;

                    if(Studios.Count == 0)
                    {
                        switch (Category)
                        {
                            case AssetCategory.Models:
                                strReturn = Path.Combine(RootPath, "presets\\Sample_Studio.max");
                                break;
                            case AssetCategory.Materials:
                                strReturn = Path.Combine(RootPath, "presets\\Material.max");
                                break;
                            case AssetCategory.IES:
                                break;
                        }

                        if(strReturn != string.Empty)
                        {
                            Studio studio = new Studio(strReturn);
                            studio.Active = true;
                            Studios.Add( studio );
                        }
                    }
                    else
                    {
                        Studio st = Studios.FirstOrDefault(studio => studio.Active);
                        if (st != null)
                        {
                            strReturn = st.File;
                        }
                    }

                    return strReturn;
                }
            }

            /// <summary>
            /// Reads from Config on first access and then reuses the same list, so CustomStudio's
            /// additions and other edits persist until SaveConfig writes them.
            /// </summary>
            [XmlIgnore]
            public List<Studio> Studios
            {
                get
                {
                    if (_studios == null)
                    {
                        _studios = Studio.GetStudios( Config ).ToList();
                    }
                    return _studios;
                }
                internal set
                {
                    _studios = value;
                }
            }

            /// <summary>
            /// Requires PresetByRenderer to be non-null, which InitializeIfNull ensures for Models
            /// and Materials.
            /// </summary>
            public void UpdatePresetByRenderer(string render, string pathToPreset)
            {
                  PresetByRenderer.AddUnique(render, pathToPreset, true);
            }

            /// <summary>
            /// Prunes studios with no file, then clears UseCustomPreset wherever the custom preset
            /// is blank or missing on disk at save time. Finally it writes the whole list as a
            /// Studio array to Config.
            /// </summary>
            public void SaveConfig()
            {
                // Remove all empty references first
                Studios.RemoveAll(st => string.IsNullOrWhiteSpace( st.File ));

                // Remove all bindings if the custom preset don't point to anywhere
                foreach(Studio st in Studios)
                {
                    if(st.UseCustomPreset)
                    {
                        if(string.IsNullOrWhiteSpace(st.CustomPreset) || !System.IO.File.Exists(st.CustomPreset))
                        {
                            st.UseCustomPreset = false;
                        }
                    }
                }

                // The false argument overwrites the existing file instead of appending to it.
                using (var writer = new StreamWriter(Config, false, Utf8NoBom))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Studio[]));
                    serializer.Serialize(writer, Studios.ToArray());
                }
            }

            public CategoryData() { }
        }

    }
}
