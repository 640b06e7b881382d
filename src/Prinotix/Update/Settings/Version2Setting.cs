/*
 * Gives typed access to one INI settings file. Every property get or set goes through IniSettings
 * with a section name, a key and, for reads, a fallback value, so nothing is cached in this
 * object. Version2Setting holds the file path and exposes merge, light and bitmap options, mostly
 * in the MergeOptions section. Four nested facades created in the constructor (Prefs, Explorer,
 * FilePathFinder, Search) reach the same path through their owner and each uses its own section.
 * Some properties normalise what they read, mapping undefined enum numbers or too-small sizes to
 * fixed fallbacks, and two pairs of booleans are views of one stored key.
 */
namespace Prinotix.Update.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using Prinotix.Settings;

    public sealed class Version2Setting
    {
        private readonly string _iniFile;
        /// <summary>
        /// Declared const so the DefaultValue attributes below can use them; the same constants are
        /// the fallbacks of the matching getters.
        /// </summary>
        private const double DEFAULT_DISTANCE = 0.22;
        private const double DEFAULT_BRIGHTNESS = 1.57;
        private const double DEFAULT_ZOOM = 1.14;
        private const int WHITE_COLOR_KELVIN = 6300;
        /// <summary>
        /// Each facade receives this instance and reads and writes through its GetSettings and
        /// SaveSettings, so all of them use the same INI file.
        /// </summary>
        public Version2Setting(string iniFile)
        {
            _iniFile = iniFile;
            Prefs = new Preferences(this);
            Explorer = new Explorer3D(this);
            FilePathFinder = new FilePathfinder(this);
            Search = new SearchSettings(this);
        }

        public Preferences Prefs { get; }
        public Explorer3D Explorer { get; }
        public FilePathfinder FilePathFinder { get; }
        public SearchSettings Search { get; }

        /// <summary>
        /// Without a fallback, a missing key yields default(T): false for bool, 0 for numbers, null
        /// for string.
        /// </summary>
        public T GetSettings<T>(string section, string key)
        {
            return IniSettings.GetIniSettingType(_iniFile, section, key, default(T));
        }
        public T GetSettings<T>(string section, string key, T defaultValue)
        {
            return IniSettings.GetIniSettingType(_iniFile, section, key, defaultValue);
        }

        /// <summary>
        /// The struct constraint separates value types such as bool, int, Size and Point from the
        /// string overload below, since string is not a struct.
        /// </summary>
        public void SaveSettings<T>(string section, string key, T newValue) where T : struct
        {
            IniSettings.SetIniSetting(_iniFile, section, key, newValue);
        }
        public void SaveSettings(string section, string key, string newValue)
        {
            IniSettings.SetIniSetting(_iniFile, section, key, newValue);
        }

        /// <summary>
        /// Same reads and writes as GetSettings and SaveSettings, fixed to the MergeOptions
        /// section.
        /// </summary>
        public T GetMergeSetting<T>(string key)
        {
            return IniSettings.GetIniSettingType(_iniFile, "MergeOptions", key, default(T));
        }
        public T GetMergeSetting<T>(string key, T defaultValue)
        {
            return IniSettings.GetIniSettingType(_iniFile, "MergeOptions", key, defaultValue);
        }
        public void SetMergeSetting<T>(string key, T value) where T : struct
        {
            IniSettings.SetIniSetting(_iniFile, "MergeOptions", key, value);
        }
        public void SetMergeSetting(string key, string value)
        {
            IniSettings.SetIniSetting(_iniFile, "MergeOptions", key, value);
        }

        /// <summary>
        /// Shares its key with UseBitmapTexture; a missing key reads false, which makes
        /// UseBitmapTexture true.
        /// </summary>
        public bool UseVrayHDRI
        {
            get { return GetMergeSetting<bool>("UseVrayHDRI"); }
            set { SetMergeSetting("UseVrayHDRI", value); }
        }

        /// <summary>
        /// Inverted view of the UseVrayHDRI key with no key of its own, so setting this to true
        /// stores UseVrayHDRI as false.
        /// </summary>
        public bool UseBitmapTexture
        {
            get { return !UseVrayHDRI; }
            set { SetMergeSetting("UseVrayHDRI", !value); }
        }

        /// <summary>
        /// Stored as decimal under HdriRenderMult; a missing key reads 0.
        /// </summary>
        public decimal RenderMult
        {
            get { return GetMergeSetting<decimal>("HdriRenderMult"); }
            set { SetMergeSetting("HdriRenderMult", value); }
        }

        /// <summary>
        /// Stored as an int; a missing key reads 0, which is Angular.
        /// </summary>
        public HDRIMapType MapType
        {
            get { return (HDRIMapType)GetMergeSetting<int>("HdriMapType"); }
            set { SetMergeSetting("HdriMapType", (int)value); }
        }

        public bool SaveWithMaterials
        {
            get { return GetMergeSetting<bool>("SaveBitmapsWithMaterials"); }
            set { SetMergeSetting("SaveBitmapsWithMaterials", value); }
        }

        public bool UseModifiers
        {
            get { return GetMergeSetting<bool>("useModifiersFromFile"); }
            set { SetMergeSetting("useModifiersFromFile", value); }
        }

        /// <summary>
        /// Casts the stored int without a range check, unlike TextureMaterialMerge and
        /// MergeOptionsModel.
        /// </summary>
        public MaterialMerge MergeOptionsMaterial
        {
            get { return (MaterialMerge)GetMergeSetting<int>("MaterialMerge"); }
            set { SetMergeSetting("MaterialMerge", (int)value); }
        }

        public bool ExcludeShapes
        {
            get { return GetMergeSetting<bool>("ExcludeShapes"); }
            set { SetMergeSetting("ExcludeShapes", value); }
        }

        public bool ExcludeHidden
        {
            get { return GetMergeSetting<bool>("ExcludeHidden"); }
            set { SetMergeSetting("ExcludeHidden", value); }
        }

        public bool ExcludeCameras
        {
            get { return GetMergeSetting<bool>("ExcludeCameras"); }
            set { SetMergeSetting("ExcludeCameras", value); }
        }

        /// <summary>
        /// Objects are stored as keys of the ExcludeObject section with empty values; the getter
        /// drops entries that are null, empty or whitespace.
        /// </summary>
        public List<string> ExcludeObjects
        {
            get
            {
                var objects = IniSettings.GetIniSetting(_iniFile, "ExcludeObject").ToList();
                // ReSharper disable once RedundantDelegateCreation
                objects.RemoveAll(new Predicate<string>(string.IsNullOrWhiteSpace));
                return objects;
            }
            set
            {
                // The whole section is removed first, so the stored list is replaced rather than
                // merged, and an empty list leaves no entries.
                IniSettings.DelIniSetting(_iniFile, "ExcludeObject");
                foreach (var objname in value)
                {
                    IniSettings.SetIniSetting(_iniFile, "ExcludeObject", objname, string.Empty);
                }
            }
        }

        /// <summary>
        /// The key is spelled ExcludEmptyGeometry in the file, so reads and writes must keep that
        /// spelling to find existing values.
        /// </summary>
        public bool ExcludEmptyGeometry
        {
            get { return GetMergeSetting<bool>("ExcludEmptyGeometry"); }
            set { SetMergeSetting("ExcludEmptyGeometry", value); }
        }

        public bool FixTransformation
        {
            get { return GetMergeSetting<bool>("FixTransformation"); }
            set { SetMergeSetting("FixTransformation", value); }
        }

        public bool ProxyPlace
        {
            get { return GetMergeSetting<bool>("ProxyPlace"); }
            set { SetMergeSetting("ProxyPlace", value); }
        }

        public bool ProxyFileUse
        {
            get { return GetMergeSetting<bool>("ProxyFileUse"); }
            set { SetMergeSetting("ProxyFileUse", value); }
        }

        public bool DisplayAsBox
        {
            // Uses the NodePlaceOptions section instead of MergeOptions and defaults to false.
            get { return IniSettings.GetIniSettingType(_iniFile, "NodePlaceOptions", "DisplayAsBox", false); }
            set { IniSettings.SetIniSetting(_iniFile, "NodePlaceOptions", "DisplayAsBox", value); }
        }

        public ModelMerge MergeOptionsModel
        {
            get
            {
                int val = GetMergeSetting<int>("ModelMerge");
                // A number that is not a defined ModelMerge, such as 99, reads as AsXref; the
                // setter stores any value cast to int.
                return Enum.IsDefined(typeof(ModelMerge), val) ? (ModelMerge)val : ModelMerge.AsXref;
            }
            set { SetMergeSetting("ModelMerge", (int)value); }
        }

        public int MaterialMerge
        {
            get
            {
                int value = GetMergeSetting<int>("SceneMaterialMerge");
                // Undefined numbers and UseThis both read as AutoRename. The setter has no check,
                // so storing UseThis still reads back as AutoRename.
                return !Enum.IsDefined(typeof(MaterialMerge), value)
                || value == (int)Update.Settings.MaterialMerge.UseThis
                    ? (int)Update.Settings.MaterialMerge.AutoRename
                    : value;
            }
            set { SetMergeSetting("SceneMaterialMerge", value); }
        }

        /// <summary>
        /// Static accessors for the constants, usable without an instance or INI file.
        /// </summary>
        public static double DefaultBrightness
        {
            get { return DEFAULT_BRIGHTNESS; }
        }
        public static double DefaultDistance
        {
            get { return DEFAULT_DISTANCE; }
        }
        public static double DefaultZoom
        {
            get { return DEFAULT_ZOOM; }
        }
        public static int DefaultKelvin
        {
            get { return WHITE_COLOR_KELVIN; }
        }

        /// <summary>
        /// Shares its key with UseStandard, which stores the inverse.
        /// </summary>
        public bool UseIESbyRenderer
        {
            get { return GetMergeSetting<bool>("UseIESbyRenderer"); }
            set { SetMergeSetting("UseIESbyRenderer", value); }
        }
        public bool UseStandard
        {
            get { return !UseIESbyRenderer; }
            set { SetMergeSetting("UseIESbyRenderer", !value); }
        }

        /// <summary>
        /// The attribute and the getter fallback use the same constant, so a missing IesBrightness
        /// reads 1.57.
        /// </summary>
        [DefaultValue(DEFAULT_BRIGHTNESS)]
        public double Brightness
        {
            get { return GetMergeSetting("IesBrightness", DEFAULT_BRIGHTNESS); }
            set { SetMergeSetting("IesBrightness", value); }
        }

        [DefaultValue(DEFAULT_DISTANCE)]
        public double Distance
        {
            get { return GetMergeSetting("IesDistance", DEFAULT_DISTANCE); }
            set { SetMergeSetting("IesDistance", value); }
        }

        [DefaultValue(DEFAULT_ZOOM)]
        public double Zoom
        {
            get { return GetMergeSetting("IesZoom", DEFAULT_ZOOM); }
            set { SetMergeSetting("IesZoom", value); }
        }

        /// <summary>
        /// A missing Kelvin key reads WHITE_COLOR_KELVIN, 6300.
        /// </summary>
        [DefaultValue(WHITE_COLOR_KELVIN)]
        public int Kelvin
        {
            get { return GetMergeSetting("Kelvin", WHITE_COLOR_KELVIN); }
            set { SetMergeSetting("Kelvin", value); }
        }

        /// <summary>
        /// Defaults to true when IesExposive is missing.
        /// </summary>
        public bool Exposive
        {
            get { return GetMergeSetting("IesExposive", true); }
            set { SetMergeSetting("IesExposive", value); }
        }

        public bool RenderDiagramm
        {
            get { return GetMergeSetting("RenderDiagramm", false); }
            set { SetMergeSetting("RenderDiagramm", value); }
        }

        /// <summary>
        /// Each angle defaults to 0.0 under its own key: IesXangle, IesYangle and IesZangle.
        /// </summary>
        public double Xangle
        {
            get { return GetMergeSetting("IesXangle", 0.0); }
            set { SetMergeSetting("IesXangle", value); }
        }
        public double Yangle
        {
            get { return GetMergeSetting("IesYangle", 0.0); }
            set { SetMergeSetting("IesYangle", value); }
        }
        public double Zangle
        {
            get { return GetMergeSetting("IesZangle", 0.0); }
            set { SetMergeSetting("IesZangle", value); }
        }

        public bool UseRealWorld
        {
            get { return GetMergeSetting<bool>("UseRealWorld"); }
            set { SetMergeSetting("UseRealWorld", value); }
        }

        public bool BitmapProportions
        {
            get { return GetMergeSetting<bool>("BitmapProportions"); }
            set { SetMergeSetting("BitmapProportions", value); }
        }

        /// <summary>
        /// One key per material name in TemplateMatEnable; a material with no key counts as
        /// enabled.
        /// </summary>
        public bool IsEnabledMaterial(string material)
        {
            return IniSettings.GetIniSettingType(_iniFile, "TemplateMatEnable", material, true);
        }

        public string DefaultMaterial
        {
            // A missing key reads null, because default(string) is used.
            get { return GetMergeSetting<string>("DefaultMaterial"); }
            set { SetMergeSetting("DefaultMaterial", value); }
        }

        public float BitmapWidth
        {
            get
            {
                // Which key is read and written depends on UseRealWorld at the moment of the call,
                // so switching that flag switches to a separately stored width.
                float value = UseRealWorld
                                        ? GetMergeSetting<float>("BitmapWidthRealWorld")
                                        : GetMergeSetting<float>("BitmapWidth");
                // Anything under 0.01, including negatives and the 0 read for a missing key,
                // becomes 1. The setter has no such check, so storing 0 reads back as 1.
                if(value < 0.01)
                    value = 1;
                return value;
            }
            set
            {
                if (UseRealWorld)
                    SetMergeSetting("BitmapWidthRealWorld", value);
                else
                    SetMergeSetting("BitmapWidth", value);
            }
        }

        public float BitmapHeight
        {
            get
            {
                // Same key choice and 0.01 floor as BitmapWidth, using the height keys.
                float value = UseRealWorld
                                        ? GetMergeSetting<float>("BitmapHeightRealWorld")
                                        : GetMergeSetting<float>("BitmapHeight");
                if (value < 0.01)
                    value = 1;
                return value;
            }
            set
            {
                if (UseRealWorld)
                    SetMergeSetting("BitmapHeightRealWorld", value);
                else
                    SetMergeSetting("BitmapHeight", value);
            }
        }

        public MaterialMerge TextureMaterialMerge
        {
            get
            {
                int value = GetMergeSetting<int>("TextureMaterialMerge");
                // Only undefined numbers fall back to AutoRename here; UseThis is kept, unlike in
                // MaterialMerge.
                return Enum.IsDefined(typeof(MaterialMerge), value)
                                        ? (MaterialMerge)value
                                        : Update.Settings.MaterialMerge.AutoRename;
            }
            set { SetMergeSetting("TextureMaterialMerge", (int)value); }
        }

        /// <summary>
        /// Facade for the SearchSettings section; it holds only the owner, so every get reads
        /// through it.
        /// </summary>
        public sealed class SearchSettings
        {
            private readonly Version2Setting settings;
            private const string SECTION_NAME = "SearchSettings";
            public SearchSettings(Version2Setting settings)
            {
                this.settings = settings;
            }
            #region SearchForm
            public bool Search
            {
                // Search and SearchInSubDirs default to true, and SearchComments defaults to
                // false.
                get { return settings.GetSettings(SECTION_NAME, "Search", true); }
                set { settings.SaveSettings(SECTION_NAME, "Search", value); }
            }

            public bool SearchInSubDirs
            {
                get { return settings.GetSettings(SECTION_NAME, "SearchInSubDirs", true); }
                set { settings.SaveSettings(SECTION_NAME, "SearchInSubDirs", value); }
            }

            public int SearchFlag
            {
                // Defaults to 1 when the key is missing.
                get { return settings.GetSettings(SECTION_NAME, "SearchFlag", 1); }
                set { settings.SaveSettings(SECTION_NAME, "SearchFlag", value); }
            }

            public bool SearchComments
            {
                get { return settings.GetSettings(SECTION_NAME, "SearchComments", false); }
                set { settings.SaveSettings(SECTION_NAME, "SearchComments", value); }
            }
            #endregion
        }

        /// <summary>
        /// Facade for the FilePathFinder section, holding form layout, page and delete options.
        /// </summary>
        public sealed class FilePathfinder
        {
            private readonly Version2Setting settings;
            private const string SECTION_NAME = "FilePathFinder";
            public FilePathfinder(Version2Setting settings)
            {
                this.settings = settings;
            }
            #region FilePathFinder
            public bool DisableDeleteKey
            {
                // Both delete options default to false.
                get { return settings.GetSettings(SECTION_NAME, "DisableDeleteKey", false); }
                set { settings.SaveSettings(SECTION_NAME, "DisableDeleteKey", value); }
            }

            public bool DisableDeleteFromMenu
            {
                get { return settings.GetSettings(SECTION_NAME, "DisableDeleteFromMenu", false); }
                set { settings.SaveSettings(SECTION_NAME, "DisableDeleteFromMenu", value); }
            }

            public Size FormSize
            {
                // Size is a struct, so it goes through the generic SaveSettings; a missing key
                // gives 628 by 755.
                get { return settings.GetSettings(SECTION_NAME, "FormSize", new Size(628, 755)); }
                set { settings.SaveSettings(SECTION_NAME, "FormSize", value); }
            }

            public Point FormLocation
            {
                get
                {
                    Point value = settings.GetSettings(SECTION_NAME, "FormLocation", new Point(500, 170));
                    // If either coordinate is negative the result is (0, 0), so a stored (-8, 100)
                    // reads as (0, 0), not (0, 100).
                    if (value.X < 0 || value.Y < 0) value = new Point(0, 0);
                    return value;
                }
                set
                {
                    // Negative positions are not written, so the previously stored location stays.
                    if (value.X >= 0 && value.Y >= 0)
                        settings.SaveSettings(SECTION_NAME, "FormLocation", value);
                }
            }

            public int CurrentPage
            {
                get { return settings.GetSettings(SECTION_NAME, "CurrentPage", 0); }
                set { settings.SaveSettings(SECTION_NAME, "CurrentPage", value); }
            }

            public bool CheckMissingPaths
            {
                // No fallback is given, so a missing key reads false, while AutoCheckUpdates below
                // defaults to true.
                get { return settings.GetSettings<bool>(SECTION_NAME, "CheckMissingPaths"); }
                set { settings.SaveSettings(SECTION_NAME, "CheckMissingPaths", value); }
            }

            public bool AutoCheckUpdates
            {
                get { return settings.GetSettings(SECTION_NAME, "AutoCheckUpdates", true); }
                set { settings.SaveSettings(SECTION_NAME, "AutoCheckUpdates", value); }
            }
            #endregion
        }

        /// <summary>
        /// Facade for the 3dExplorer section, with panel, tab and tree layout values.
        /// </summary>
        public sealed class Explorer3D
        {
            private readonly Version2Setting settings;
            private const string SECTION_NAME = "3dExplorer";
            public Explorer3D(Version2Setting settings)
            {
                this.settings = settings;
            }

            #region Prinotix3dExplorer
            public int MaterialTreeViewType
            {
                // A missing key reads 0 through default(int).
                get { return settings.GetSettings<int>(SECTION_NAME, "MaterialTreeViewType"); }
                set { settings.SaveSettings(SECTION_NAME, "MaterialTreeViewType", value); }
            }

            public int ShowSubDirectoriesLevel
            {
                get { return settings.GetSettings(SECTION_NAME, "ShowSubDirectoriesLevel", 0); }
                set { settings.SaveSettings(SECTION_NAME, "ShowSubDirectoriesLevel", value); }
            }

            public int Explorer3DTab
            {
                get { return settings.GetSettings(SECTION_NAME, "Explorer3DTab", 0); }
                set { settings.SaveSettings(SECTION_NAME, "Explorer3DTab", value); }
            }

            public int ExplorerSplitterDistance
            {
                // Splitter distance and material tree width both default to 200.
                get { return settings.GetSettings(SECTION_NAME, "ExplorerSplitterDistance", 200); }
                set { settings.SaveSettings(SECTION_NAME, "ExplorerSplitterDistance", value); }
            }

            public bool OpenExplorerPanel
            {
                get { return settings.GetSettings(SECTION_NAME, "OpenExplorerPanel", true); }
                set { settings.SaveSettings(SECTION_NAME, "OpenExplorerPanel", value); }
            }

            public int MaterialTreeViewWidth
            {
                get { return settings.GetSettings(SECTION_NAME, "MaterialTreeViewWidth", 200); }
                set { settings.SaveSettings(SECTION_NAME, "MaterialTreeViewWidth", value); }
            }

            public bool OpenMaterialTree
            {
                get { return settings.GetSettings(SECTION_NAME, "OpenMaterialTree", true); }
                set { settings.SaveSettings(SECTION_NAME, "OpenMaterialTree", value); }
            }
            #endregion
        }

        /// <summary>
        /// Facade for the Preferences section; the section name is written in each property rather
        /// than held in a constant.
        /// </summary>
        public sealed class Preferences
        {
            private readonly Version2Setting settings;
            public Preferences(Version2Setting settings)
            {
                this.settings = settings;
            }

            #region XXX_Preferences
            public int ImageViewer
            {
                // Defaults to 1 when the key is missing.
                get { return settings.GetSettings("Preferences", "ImageViewer", 1); }
                set { settings.SaveSettings("Preferences", "ImageViewer", value); }
            }

            public bool RefreshStart
            {
                get { return settings.GetSettings("Preferences", "RefreshStart", true); }
                set { settings.SaveSettings("Preferences", "RefreshStart", value); }
            }

            public bool ClearMatEditor
            {
                get { return settings.GetSettings("Preferences", "ClearMatEditor", true); }
                set { settings.SaveSettings("Preferences", "ClearMatEditor", value); }
            }

            public bool ClearMatxRef
            {
                get { return settings.GetSettings("Preferences", "ClearMatxRef", true); }
                set { settings.SaveSettings("Preferences", "ClearMatxRef", value); }
            }

            public bool MakeLog
            {
                get { return settings.GetSettings("Preferences", "MakeLog", true); }
                set { settings.SaveSettings("Preferences", "MakeLog", value); }
            }

            public bool AutoCollapse
            {
                get { return settings.GetSettings("Preferences", "AutoCollapse", false); }
                set { settings.SaveSettings("Preferences", "AutoCollapse", value); }
            }

            public bool FolderSingleClickOpen
            {
                get { return settings.GetSettings("Preferences", "FolderSingleClickOpen", true); }
                set { settings.SaveSettings("Preferences", "FolderSingleClickOpen", value); }
            }

            public bool UseSystemIcons
            {
                get { return settings.GetSettings("Preferences", "UseSystemIcons", false); }
                set { settings.SaveSettings("Preferences", "UseSystemIcons", value); }
            }

            public bool UseDarkTheme
            {
                get { return settings.GetSettings("Preferences", "UseDarkTheme", true); }
                set { settings.SaveSettings("Preferences", "UseDarkTheme", value); }
            }

            public bool DisableMatInteractiveRendering
            {
                get { return settings.GetSettings("Preferences", "DisableMatInteractiveRendering", false); }
                set { settings.SaveSettings("Preferences", "DisableMatInteractiveRendering", value); }
            }

            public bool Disable3dInteractiveRendering
            {
                get { return settings.GetSettings("Preferences", "Disable3dInteractiveRendering", false); }
                set { settings.SaveSettings("Preferences", "Disable3dInteractiveRendering", value); }
            }

            public bool ShowListViewToolTips
            {
                get { return settings.GetSettings("Preferences", "ShowListViewToolTips", true); }
                set { settings.SaveSettings("Preferences", "ShowListViewToolTips", value); }
            }

            public int DuplicateFileCollect
            {
                // The fallback is the Rename member of OverwriteMode stored as an int; the setter
                // accepts any int.
                get { return settings.GetSettings("Preferences", "DuplicateFileCollect", (int)OverwriteMode.Rename); }
                set { settings.SaveSettings("Preferences", "DuplicateFileCollect", value); }
            }

            public string Cache
            {
                // A missing key reads null.
                get { return settings.GetSettings<string>("Preferences", "Cache"); }
                set { settings.SaveSettings("Preferences", "Cache", value); }
            }

            public bool UseTeamWorkCachePath
            {
                get { return settings.GetSettings("Preferences", "UseTeamWorkCachePath", true); }
                set { settings.SaveSettings("Preferences", "UseTeamWorkCachePath", value); }
            }

            public bool BitmapProxyDisable
            {
                get { return settings.GetSettings("Preferences", "BitmapProxyDisable", true); }
                set { settings.SaveSettings("Preferences", "BitmapProxyDisable", value); }
            }

            public bool MakeBackup
            {
                // Both backup options default to false.
                get { return settings.GetSettings("Preferences", "MakeBackup", false); }
                set { settings.SaveSettings("Preferences", "MakeBackup", value); }
            }
            public bool MakeIncBackup
            {
                get { return settings.GetSettings("Preferences", "MakeIncBackup", false); }
                set { settings.SaveSettings("Preferences", "MakeIncBackup", value); }
            }
            #endregion
        }
    }

    /// <summary>
    /// Map types stored as ints through MapType; Description attributes hold display text.
    /// </summary>
    public enum HDRIMapType
    {
        [Description("Angular map")]
        Angular = 0,

        [Description("Cubic environment")]
        Cubic = 1,

        [Description("Spherical environment")]
        Spherical = 2,

        [Description("Mirrored ball")]
        Mirrored = 3
    }
}
