/*
 * Typed access to the plugin's INI file, whose path comes from PluginPaths. Each property maps to
 * one key. Most top-level properties use the "MergeOptions" section through
 * GetMergeSetting/SetMergeSetting. The nested groups keep a back-reference and call
 * GetSettings/SaveSettings with their own section names. No values are held in this class: every
 * get calls IniSettings to read, and every set writes straight through. Some getters also validate
 * what they read, or mix in live renderer state from PluginManager.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.Settings;
using Prinotix.Settings;
namespace Prinotix.Manager.Settings
{
    public sealed class IniSetting
    {
        /// <summary>
        /// Supplies IniFile for every read and write, including those made by the nested groups; it
        /// is set once in the constructor.
        /// </summary>
        private readonly PluginPaths Paths;

        /// <summary>
        /// Paths is assigned before the groups are built, because every group property resolves the
        /// file path through this instance. Each group receives this object, not the path.
        /// </summary>
        public IniSetting(PluginPaths paths)
        {
            Paths = paths;
            Preferences = new PreferencesClass(this);
            Explorer = new Explorer3D(this);
            FilePathFinder = new FilePathfinder(this);
            Search = new SearchSettings(this);
        }

        public PreferencesClass Preferences { get; }
        public Explorer3D Explorer { get; }
        public FilePathfinder FilePathFinder { get; }
        public SearchSettings Search { get; }

        #region Reg Key

        /// <summary>
        /// With no explicit fallback, default(T) is passed: false for bool, 0 for numbers, null for
        /// string.
        /// </summary>
        public T GetSettings<T>(string section, string key)
        {
            return IniSettings.GetIniSettingType<T>(Paths.IniFile, section, key, default(T));
        }

        /// <summary>
        /// Overload used by the nested groups so that each key carries its own fallback value.
        /// </summary>
        public T GetSettings<T>(string section, string key, T defaultValue)
        {
            return IniSettings.GetIniSettingType<T>(Paths.IniFile, section, key, defaultValue);
        }

        /// <summary>
        /// The struct constraint limits this overload to value types such as bool, int, Size or
        /// Point. Strings resolve to the overload below, and both forward the same arguments to
        /// SetIniSetting.
        /// </summary>
        public void SaveSettings<T>(string section, string key, T newValue) where T : struct
        {
            IniSettings.SetIniSetting(Paths.IniFile, section, key, newValue, false);
        }
        public void SaveSettings(string section, string key, string newValue)
        {
            IniSettings.SetIniSetting(Paths.IniFile, section, key, newValue, false);
        }
        #endregion

        /// <summary>
        /// Fixes the section to "MergeOptions"; the merge, IES and bitmap properties all read
        /// through these helpers.
        /// </summary>
        public T GetMergeSetting<T>(string key)
        {
            return IniSettings.GetIniSettingType<T>(Paths.IniFile, "MergeOptions", key, default(T));
        }

        public T GetMergeSetting<T>(string key, T defaultValue)
        {
            return IniSettings.GetIniSettingType<T>(Paths.IniFile, "MergeOptions", key, defaultValue);
        }

        /// <summary>
        /// Same split as SaveSettings: value types here, strings in the overload that follows.
        /// </summary>
        public void SetMergeSetting<T>(string key, T value) where T : struct
        {
            IniSettings.SetIniSetting(Paths.IniFile, "MergeOptions", key, value, false);
        }
        public void SetMergeSetting(string key, string value)
        {
            IniSettings.SetIniSetting(Paths.IniFile, "MergeOptions", key, value, false);
        }

        /// <summary>
        /// The stored flag is necessary but not enough. The getter returns true only when the key
        /// is true and at least one renderer in PluginManager both has RenderFlags.UseHDRI and is
        /// creatable. For example, a stored true with no creatable renderer that has the flag reads
        /// as false. The setter stores the raw value without checking renderers.
        /// </summary>
        public bool UseVrayHDRI
        {
            get
            {
                if (GetMergeSetting<bool>("UseVrayHDRI"))
                {
                    return
                        Prinotix.MaxBindings.Plugin.PluginManager.Instance.Renderers.Any(
                            rend => Prinotix.Classes.Extensions.EnumExtensions.HasAnyEnum(((Prinotix.MaxBindings.Plugin.RendererBase)rend).RenderFlags, new Enum[] { Prinotix.MaxBindings.Plugin.RenderFlags.UseHDRI }) && ((Prinotix.MaxBindings.Plugin.PluginBase)rend).IsCreatable);
                }
                return false;
            }
            set => SetMergeSetting("UseVrayHDRI", value);
        }
        /// <summary>
        /// Shares the "UseVrayHDRI" key with the property above and inverts it, so setting this to
        /// true stores false. Because it negates the effective value, it reads true whenever no
        /// renderer qualifies, even if the key is true.
        /// </summary>
        public bool UseBitmapTexture
        {
            get => !UseVrayHDRI;
            set => SetMergeSetting("UseVrayHDRI", !value);
        }
        /// <summary>
        /// Read with default(decimal) as the fallback, so an absent value comes back as 0.
        /// </summary>
        public decimal RenderMult
        {
            get => GetMergeSetting<decimal>("HdriRenderMult");
            set => SetMergeSetting("HdriRenderMult", value);
        }
        /// <summary>
        /// Stored as the enum's integer value; the getter casts whatever integer is read, without a
        /// range check.
        /// </summary>
        public HDRIMapType MapType
        {
            get => (HDRIMapType)GetMergeSetting<int>("HdriMapType");
            set => SetMergeSetting("HdriMapType", (int)value);
        }
        public bool SaveWithMaterials
        {
            get => GetMergeSetting<bool>("SaveBitmapsMaterials");
            set => SetMergeSetting("SaveBitmapsMaterials", value);
        }

        //UseModifiers
        public bool UseModifiers
        {
            get => GetMergeSetting<bool>("useModifiersFromFile");
            set => SetMergeSetting("useModifiersFromFile", value);
        }

        /// <summary>
        /// Uses the key "MaterialMerge", which is not the key behind the MaterialMerge property
        /// further down ("SceneMaterialMerge").
        /// </summary>
        public MaterialMerge MergeOptionsMaterial
        {
            get => (MaterialMerge)GetMergeSetting<int>("MaterialMerge");
            set => SetMergeSetting("MaterialMerge", (int)value);
        }
        public bool ExcludeShapes
        {
            get => GetMergeSetting<bool>("ExcludeShapes");
            set => SetMergeSetting("ExcludeShapes", value);
        }
        public bool ExcludeHidden
        {
            get => GetMergeSetting<bool>("ExcludeHidden");
            set => SetMergeSetting("ExcludeHidden", value);
        }
        public bool ExcludeCameras
        {
            get => GetMergeSetting<bool>("ExcludeCameras");
            set => SetMergeSetting("ExcludeCameras", value);
        }
        /// <summary>
        /// The whole "ExcludeObject" section acts as a list: each name is a key with an empty
        /// value. The setter deletes the section first and then writes every entry, so the new
        /// array replaces the old list, and an empty array leaves the section cleared. A null array
        /// throws in the foreach after the deletion has already happened.
        /// </summary>
        public string[] ExcludeObjects
        {
            get => IniSettings.GetIniSetting(Paths.IniFile, "ExcludeObject", false);
            set
            {
                IniSettings.DelIniSetting(Paths.IniFile, "ExcludeObject");
                foreach (var @str in value)
                {
                    IniSettings.SetIniSetting(Paths.IniFile, "ExcludeObject", @str, string.Empty, false);
                }
            }
        }
        public bool ExcludEmptyGeometry
        {
            get => GetMergeSetting<bool>("ExcludEmptyGeometry");
            set => SetMergeSetting("ExcludEmptyGeometry", value);
        }
        public bool FixTransformation
        {
            get => GetMergeSetting<bool>("FixTransformation");
            set => SetMergeSetting("FixTransformation", value);
        }

        #region ModelOptions

        public bool ProxyPlace
        {
            get => GetMergeSetting<bool>("ProxyPlace");
            set => SetMergeSetting("ProxyPlace", value);
        }

        /// <summary>
        /// A live query, not a stored setting: it is true when the current renderer exposes a
        /// non-null Proxy. The object cast forces a reference comparison, so any == operator on
        /// Proxy's type is bypassed.
        /// </summary>
        public bool RendererSupportProxy => (object)Prinotix.MaxBindings.Plugin.PluginManager.Renderer.CurrentRenderer.Proxy != null;

        public bool ProxyFileUse
        {
            get => GetMergeSetting<bool>("ProxyFileUse");
            set => SetMergeSetting("ProxyFileUse", value);
        }

        /// <summary>
        /// Lives in the "NodePlaceOptions" section rather than "MergeOptions", with false as the
        /// fallback.
        /// </summary>
        public bool DisplayAsBox
        {
            get => IniSettings.GetIniSettingType<bool>(Paths.IniFile, "NodePlaceOptions", "DisplayAsBox", false);
            set => IniSettings.SetIniSetting(Paths.IniFile, "NodePlaceOptions", "DisplayAsBox", value, false);
        }

        /// <summary>
        /// The stored number is returned only if ModelMerge defines it, and it is not 0 while the
        /// renderer lacks proxy support; any other case gives MergeMaxFile. Examples: 0 with no
        /// Proxy gives MergeMaxFile, 0 with a Proxy gives (ModelMerge)0, and 99 gives MergeMaxFile.
        /// Each read queries the current renderer again.
        /// </summary>
        public ModelMerge MergeOptionsModel
        {
            get
            {
                var getType = GetMergeSetting<int>("ModelMerge");
                return Enum.IsDefined(typeof(ModelMerge), getType)
                    && !(getType == 0 && !RendererSupportProxy)
                    ? (ModelMerge)getType
                    : ModelMerge.MergeMaxFile;
            }
            // The write is not checked, so validation happens only on read. A stored 0 is kept and
            // becomes effective once the renderer supports proxies.
            set => SetMergeSetting("ModelMerge", (int)value);
        }
        /// <summary>
        /// A stored value is used only if MaterialMerge defines it and it is not 2. A stored 2
        /// therefore always reads back as XrefMaterial, as does any undefined number.
        /// </summary>
        public MaterialMerge MaterialMerge
        {
            get
            {
                var scmerge = GetMergeSetting<int>("SceneMaterialMerge");
                return Enum.IsDefined(typeof(MaterialMerge), scmerge) && scmerge != 2? (MaterialMerge)scmerge : MaterialMerge.XrefMaterial;
            }
            set => SetMergeSetting("SceneMaterialMerge", (int)value);

        }

        #endregion

        #region IESOptions

        /// <summary>
        /// The [DefaultValue] attributes below repeat these numbers as literals; a changed constant
        /// needs its attribute changed to match.
        /// </summary>
        private const double DEFAULT_DISTANCE = 0.22;
        private const double DEFAULT_BRIGHTNESS = 1.57;
        private const double DEFAULT_ZOOM = 1.14;
        private const int WHITE_COLOR_KELVIN = 6300;

        /// <summary>
        /// Static, so the defaults can be read without an IniSetting instance.
        /// </summary>
        public static double DefaultBrightness => DEFAULT_BRIGHTNESS;
        public static double DefaultDistance => DEFAULT_DISTANCE;
        public static double DefaultZoom => DEFAULT_ZOOM;
        public static int DefaultKelvin => WHITE_COLOR_KELVIN;

        public bool UseIESbyRenderer
        {
            get => GetMergeSetting<bool>("UseIESbyRenderer");
            set => SetMergeSetting("UseIESbyRenderer", value);
        }
        /// <summary>
        /// Inverse view of the "UseIESbyRenderer" key; setting UseStandard to true stores false
        /// there.
        /// </summary>
        public bool UseStandard
        {
            get => !UseIESbyRenderer;
            set => SetMergeSetting("UseIESbyRenderer", !value);
        }

        
        /// <summary>
        /// [DefaultValue] is only component-model metadata and does not affect the getter. The
        /// value used when nothing is read is the constant passed to GetMergeSetting.
        /// </summary>
        [DefaultValue(1.57)]
        public double Brightness
        {
            get => GetMergeSetting<double>("IesBrightness", DEFAULT_BRIGHTNESS);
            set => SetMergeSetting("IesBrightness", value);
        }
        [DefaultValue(0.22)]
        public double Distance
        {
            get => GetMergeSetting<double>("IesDistance", DEFAULT_DISTANCE);
            set => SetMergeSetting("IesDistance", value);
        }
        [DefaultValue(1.14)]
        public double Zoom
        {
            get => GetMergeSetting<double>("IesZoom", DEFAULT_ZOOM);
            set => SetMergeSetting("IesZoom", value);
        }
        [DefaultValue(6300)]
        public int Kelvin
        {
            get => GetMergeSetting<int>("Kelvin", WHITE_COLOR_KELVIN);
            set => SetMergeSetting("Kelvin", value);
        }
        /// <summary>
        /// Falls back to true, unlike most flags here, which fall back to false.
        /// </summary>
        public bool Exposive
        {
            get => GetMergeSetting<bool>("IesExposive", true);
            set => SetMergeSetting("IesExposive", value);
        }
        public bool RenderDiagramm
        {
            get => GetMergeSetting<bool>("RenderDiagramm", false);
            set => SetMergeSetting("RenderDiagramm", value);
        }
        
        /// <summary>
        /// The three angles have no explicit fallback, so they fall back to 0 through
        /// default(double).
        /// </summary>
        public double Xangle
        {
            get => GetMergeSetting<double>("IesXangle");
            set => SetMergeSetting("IesXangle", value);
        }
        public double Yangle
        {
            get => GetMergeSetting<double>("IesYangle");
            set => SetMergeSetting("IesYangle", value);
        }
        public double Zangle
        {
            get => GetMergeSetting<double>("IesZangle");
            set => SetMergeSetting("IesZangle", value);
        }

        #endregion

        #region BitmapTexture

        /// <summary>
        /// Chooses which pair of keys BitmapWidth and BitmapHeight read and write.
        /// </summary>
        public bool UseRealWorld
        {
            get => GetMergeSetting<bool>("UseRealWorld");
            set => SetMergeSetting("UseRealWorld", value);
        }
        public bool BitmapProportions
        {
            get => GetMergeSetting<bool>("BitmapProportions");
            set => SetMergeSetting("BitmapProportions", value);
        }

        /// <summary>
        /// The section "TemplateMatEnable" is keyed by material name, and the fallback is true, so
        /// a material with no entry counts as enabled.
        /// </summary>
        public bool IsEnabledMaterial(string material)
        {
            var result = IniSettings.GetIniSettingType<bool>(Paths.IniFile, "TemplateMatEnable", material, true);
            return result;
        }

        /// <summary>
        /// A string, so the setter resolves to the string overload of SetMergeSetting; the fallback
        /// is the literal "Default Material".
        /// </summary>
        public string DefaultMaterial
        {
            get => GetMergeSetting<string>("DefaultMaterial", "Default Material");
            set => SetMergeSetting("DefaultMaterial", value);
        }

        /// <summary>
        /// The key is chosen by UseRealWorld at the time of the call. Any value below 0.01,
        /// including the 0 fallback and negatives, comes back as 1: a stored 0.005 reads 1, while
        /// 2.5 reads 2.5. Writes are not clamped and go to the key for the current mode, so
        /// toggling UseRealWorld switches to the other stored width.
        /// </summary>
        public float BitmapWidth
        {
            get
            {
                var result = UseRealWorld ?
                    GetMergeSetting<float>("BitmapWidthRealWorld")
                    : GetMergeSetting<float>("BitmapWidth");
                
                return result < 0.01 ? 1 : result;
            }
            set
            {
                if (UseRealWorld)
                {
                    SetMergeSetting("BitmapWidthRealWorld", value);
                    return;
                }
                SetMergeSetting("BitmapWidth", value);
            }
        }
        /// <summary>
        /// Same mode-dependent key choice and 0.01 floor as BitmapWidth, for the height keys.
        /// </summary>
        public float BitmapHeight
        {
            get
            {
                var result = UseRealWorld ? 
                    GetMergeSetting<float>("BitmapHeightRealWorld") 
                    : GetMergeSetting<float>("BitmapHeight");

                return result < 0.01 ? 1 : result;
            }
            set
            {
                if (UseRealWorld)
                {
                    SetMergeSetting("BitmapHeightRealWorld", value);
                    return;
                }
                SetMergeSetting("BitmapHeight", value);
            }
        }
        /// <summary>
        /// Any number that MaterialMerge does not define falls back to XrefMaterial. The key is
        /// read once for the check and again for the cast.
        /// </summary>
        public MaterialMerge TextureMaterialMerge
        {
            get => Enum.IsDefined(typeof(MaterialMerge), GetMergeSetting<int>("TextureMaterialMerge"))
                ? (MaterialMerge)GetMergeSetting<int>("TextureMaterialMerge") 
                : MaterialMerge.XrefMaterial;
            set => SetMergeSetting("TextureMaterialMerge", (int)value);
        }

        #endregion

        /// <summary>
        /// Keys are nameof(property) in the "SearchSettings" section, so renaming a property
        /// changes which key it reads.
        /// </summary>
        public sealed class SearchSettings
        {
            private readonly IniSetting settings;
            private const string SECTION_NAME = "SearchSettings";

            public SearchSettings(IniSetting settings)
            {
                this.settings = settings;
            }

            public bool Search
            {
                get => settings.GetSettings(SECTION_NAME, nameof(Search), true);
                set => settings.SaveSettings(SECTION_NAME, nameof(Search), value);
            }
            public bool SearchInSubDirs
            {
                get => settings.GetSettings(SECTION_NAME, nameof(SearchInSubDirs), true);
                set => settings.SaveSettings(SECTION_NAME, nameof(SearchInSubDirs), value);
            }
            /// <summary>
            /// An integer with fallback 1, stored separately from the SearchComments and SearchTags
            /// flags.
            /// </summary>
            public int SearchFlag
            {
                get => settings.GetSettings(SECTION_NAME, nameof(SearchFlag), 1);
                set => settings.SaveSettings(SECTION_NAME, nameof(SearchFlag), value);
            }
            public bool SearchComments
            {
                get => settings.GetSettings(SECTION_NAME, nameof(SearchComments), false);
                set => settings.SaveSettings(SECTION_NAME, nameof(SearchComments), value);
            }
            public bool SearchTags
            {
                get => settings.GetSettings(SECTION_NAME, nameof(SearchTags), false);
                set => settings.SaveSettings(SECTION_NAME, nameof(SearchTags), value);
            }
        }

        /// <summary>
        /// The section "FilePathFinder" differs in case from the class name; keys again come from
        /// nameof.
        /// </summary>
        public sealed class FilePathfinder
        {
            private readonly IniSetting settings;
            private const string SECTION_NAME = "FilePathFinder";

            public FilePathfinder(IniSetting settings)
            {
                this.settings = settings;
            }

            public bool DisableDeleteKey
            {
                get => settings.GetSettings(SECTION_NAME, nameof(DisableDeleteKey), false);
                set => settings.SaveSettings(SECTION_NAME, nameof(DisableDeleteKey), value);
            }
            public bool DisableDeleteFromMenu
            {
                get => settings.GetSettings(SECTION_NAME, nameof(DisableDeleteFromMenu), false);
                set => settings.SaveSettings(SECTION_NAME, nameof(DisableDeleteFromMenu), value);
            }
            /// <summary>
            /// A Size goes through the struct overload; how it is written as text is decided inside
            /// IniSettings.
            /// </summary>
            public Size FormSize
            {
                get => settings.GetSettings(SECTION_NAME, nameof(FormSize), new Size(628, 755));
                set => settings.SaveSettings(SECTION_NAME, nameof(FormSize), value);
            }
            /// <summary>
            /// The stored point and the current FormSize form a rectangle. If no screen's working
            /// area fully contains it, the getter returns (500, 170). For example, on a single
            /// 1920x1080 screen a stored (3000, 100) with 628x755 falls outside and resets, and so
            /// does a window that is only partly off-screen.
            /// </summary>
            public Point FormLocation
            {
                get
                {
                    var result = settings.GetSettings(SECTION_NAME, nameof(FormLocation), new Point(500, 170));
                    var formRectangle = new Rectangle(result, FormSize);
                    var origin = Screen.AllScreens.Any(scr => scr.WorkingArea.Contains(formRectangle));
                    if (!origin) result = new Point(500, 170);
                    return result;
                }
                // A point with a negative coordinate is not saved, and the previous value stays.
                // This includes positions on a monitor placed left of or above the primary one.
                set
                {
                    if (value.X >= 0 && value.Y >= 0)
                        settings.SaveSettings(SECTION_NAME, nameof(FormLocation), value);
                }
            }
            public int CurrentPage
            {
                get => settings.GetSettings(SECTION_NAME, nameof(CurrentPage), 0);
                set => settings.SaveSettings(SECTION_NAME, nameof(CurrentPage), value);
            }

            /// <summary>
            /// Uses the overload with no fallback, so an absent value reads as false.
            /// </summary>
            public bool CheckMissingPaths
            {
                get => settings.GetSettings<bool>(SECTION_NAME, nameof(CheckMissingPaths));
                set => settings.SaveSettings(SECTION_NAME, nameof(CheckMissingPaths), value);
            }
            public bool AutoCheckUpdates
            {
                get => settings.GetSettings(SECTION_NAME, nameof(AutoCheckUpdates), true);
                set => settings.SaveSettings(SECTION_NAME, nameof(AutoCheckUpdates), value);
            }
        }
        /// <summary>
        /// Keys live in the "3dExplorer" section, named by nameof.
        /// </summary>
        public sealed class Explorer3D
        {
            private readonly IniSetting settings;
            private const string SECTION_NAME = "3dExplorer";

            public Explorer3D(IniSetting settings)
            {
                this.settings = settings;
            }

            /// <summary>
            /// Stored as an int. The fallback 16 makes T infer as int, and the result is cast to
            /// ViewType without a range check.
            /// </summary>
            public ShellControls.MaterialTreeView.ViewType MaterialTreeViewType
            {
                get => (ShellControls.MaterialTreeView.ViewType)settings.GetSettings(SECTION_NAME, nameof(MaterialTreeViewType), 16);
                set => settings.SaveSettings(SECTION_NAME, nameof(MaterialTreeViewType), (int)value);
            }

            /// <summary>
            /// Xref inclusion, the open panel and the open material tree all fall back to true; the
            /// widths and the splitter distance fall back to 200.
            /// </summary>
            public bool ManageIncludeXref
            {
                get => settings.GetSettings<bool>(SECTION_NAME, nameof(ManageIncludeXref), true);
                set => settings.SaveSettings(SECTION_NAME, nameof(ManageIncludeXref), value);
            }

            public int ShowSubDirectoriesLevel
            {
                get => settings.GetSettings<int>(SECTION_NAME, nameof(ShowSubDirectoriesLevel), 0);
                set => settings.SaveSettings(SECTION_NAME, nameof(ShowSubDirectoriesLevel), value);
            }

            public int Explorer3DTab
            {
                get => settings.GetSettings<int>(SECTION_NAME, nameof(Explorer3DTab), 0);
                set => settings.SaveSettings(SECTION_NAME, nameof(Explorer3DTab), value);
            }

            public int ExplorerSplitterDistance
            {
                get => settings.GetSettings<int>(SECTION_NAME, nameof(ExplorerSplitterDistance), 200);
                set => settings.SaveSettings(SECTION_NAME, nameof(ExplorerSplitterDistance), value);
            }

            public bool OpenExplorerPanel
            {
                get => settings.GetSettings<bool>(SECTION_NAME, nameof(OpenExplorerPanel), true);
                set => settings.SaveSettings(SECTION_NAME, nameof(OpenExplorerPanel), value);
            }

            public int MaterialTreeViewWidth
            {
                get => settings.GetSettings<int>(SECTION_NAME, nameof(MaterialTreeViewWidth), 200);
                set => settings.SaveSettings(SECTION_NAME, nameof(MaterialTreeViewWidth), value);
            }
            public bool OpenMaterialTree
            {
                get => settings.GetSettings<bool>(SECTION_NAME, nameof(OpenMaterialTree), true);
                set => settings.SaveSettings(SECTION_NAME, nameof(OpenMaterialTree), value);
            }
            

        }
        /// <summary>
        /// Every key is in a section whose literal name, "PreferencesClass", equals the class name;
        /// the literal is repeated in each accessor.
        /// </summary>
        public sealed class PreferencesClass
        {
            private readonly IniSetting settings;

            public PreferencesClass(IniSetting settings)
            {
                this.settings = settings;
            }

            public int ImageViewer
            {
                get => settings.GetSettings("PreferencesClass", nameof(ImageViewer), 1);
                set => settings.SaveSettings("PreferencesClass", nameof(ImageViewer), value);
            }
            public bool RefreshStart
            {
                get => settings.GetSettings("PreferencesClass", nameof(RefreshStart), true);
                set => settings.SaveSettings("PreferencesClass", nameof(RefreshStart), value);
            }
            public bool ClearMatEditor
            {
                get => settings.GetSettings("PreferencesClass", nameof(ClearMatEditor), true);
                set => settings.SaveSettings("PreferencesClass", nameof(ClearMatEditor), value);
            }
            public bool ClearMatxRef
            {
                get => settings.GetSettings("PreferencesClass", nameof(ClearMatxRef), true);
                set => settings.SaveSettings("PreferencesClass", nameof(ClearMatxRef), value);
            }
            public bool MakeLog
            {
                get => settings.GetSettings("PreferencesClass", nameof(MakeLog), true);
                set => settings.SaveSettings("PreferencesClass", nameof(MakeLog), value);
            }
            public bool AutoCollapse
            {
                get => settings.GetSettings("PreferencesClass", nameof(AutoCollapse), false);
                set => settings.SaveSettings("PreferencesClass", nameof(AutoCollapse), value);
            }
            public bool FolderSingleClickOpen
            {
                get => settings.GetSettings("PreferencesClass", nameof(FolderSingleClickOpen), true);
                set => settings.SaveSettings("PreferencesClass", nameof(FolderSingleClickOpen), value);
            }
            public bool UseSystemIcons
            {
                get => settings.GetSettings("PreferencesClass", nameof(UseSystemIcons), false);
                set => settings.SaveSettings("PreferencesClass", nameof(UseSystemIcons), value);
            }
            public bool UseDarkTheme
            {
                get => settings.GetSettings("PreferencesClass", nameof(UseDarkTheme), true);
                set => settings.SaveSettings("PreferencesClass", nameof(UseDarkTheme), value);
            }
            public bool DisableMatInteractiveRendering
            {
                get => settings.GetSettings("PreferencesClass", nameof(DisableMatInteractiveRendering), false);
                set => settings.SaveSettings("PreferencesClass", nameof(DisableMatInteractiveRendering), value);
            }
            public bool ShowListViewToolTips
            {
                get => settings.GetSettings("PreferencesClass", nameof(ShowListViewToolTips), true);
                set => settings.SaveSettings("PreferencesClass", nameof(ShowListViewToolTips), value);
            }
            /// <summary>
            /// An integer with fallback 4; the number is passed through unchanged to callers.
            /// </summary>
            public int DuplicateFileCollect
            {
                get => settings.GetSettings("PreferencesClass", nameof(DuplicateFileCollect), 4);
                set => settings.SaveSettings("PreferencesClass", nameof(DuplicateFileCollect), value);
            }
            /// <summary>
            /// The fallback is the static PluginPaths.Cache. Because string does not satisfy the
            /// struct constraint, the setter uses the string overload of SaveSettings.
            /// </summary>
            public string Cache
            {
                get => settings.GetSettings("PreferencesClass", nameof(Cache), PluginPaths.Cache);
                set => settings.SaveSettings("PreferencesClass", nameof(Cache), value);
            }
            public bool UseTeamWorkCachePath
            {
                get => settings.GetSettings("PreferencesClass", nameof(UseTeamWorkCachePath), true);
                set => settings.SaveSettings("PreferencesClass", nameof(UseTeamWorkCachePath), value);
            }
            public bool BitmapProxyDisable
            {
                get => settings.GetSettings("PreferencesClass", nameof(BitmapProxyDisable), true);
                set => settings.SaveSettings("PreferencesClass", nameof(BitmapProxyDisable), value);
            }
            /// <summary>
            /// Two independent flags, both falling back to false; setting one does not change the
            /// other.
            /// </summary>
            public bool MakeBackup
            {
                get => settings.GetSettings("PreferencesClass", nameof(MakeBackup), false);
                set => settings.SaveSettings("PreferencesClass", nameof(MakeBackup), value);
            }
            public bool MakeIncBackup
            {
                get => settings.GetSettings("PreferencesClass", nameof(MakeIncBackup), false);
                set => settings.SaveSettings("PreferencesClass", nameof(MakeIncBackup), value);
            }
        }

    }
}
