/*
 * Wraps a loaded plugin settings object in typed views and keeps a few option sets in INI files in
 * the configuration directory. The constructor picks a loader by plugin, then LoadConfigurations
 * builds the public properties from that one settings object. Every nested wrapper reads and
 * writes the same object directly, so edits take effect at once, and Save writes them out after
 * AssetFilters syncs its state. Merge exclude presets live in Exclude.ini and texture exclude
 * extensions live in a per-category INI; both sit in the configuration file's directory and are
 * read and written on demand. Some setters report changes through the static PropertyChanged
 * event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Generic;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Settings;
using Prinotix.Shared;
using Thumbnail = Prinotix.Drawing.Thumbnail;
using ModelMerge = Prinotix.Configuration.ModelMerge;
using MaterialMerge = Prinotix.Configuration.MaterialMerge;

namespace Prinotix.Manager
{
    public sealed partial class Configuration
    {
        /// <summary>
        /// Static, so one subscription receives changes from every Configuration instance;
        /// OnPropertyChanged raises it with the affected settings object as sender.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads settings from paths.ConfigFile and then builds the typed views, so the properties
        /// are usable as soon as construction returns.
        /// </summary>
        public Configuration(PluginPaths paths, Plugin plugin)
        {
            // BatchRenderStudio loads BatchSettings. LoadConfigurations fills the properties only
            // from Prinotix.Configuration.Settings, so for that plugin every property below stays
            // null and only GetSettings() returns data.
            settings = plugin switch {
                Plugin.BatchRenderRelink => BatchSettings.Load(paths.ConfigFile),
                _ => Prinotix.Configuration.Settings.Load(paths.ConfigFile)
            };

            // Must run after settings is assigned, because it reads that field to decide what to
            // build.
            LoadConfigurations();
        }

        /// <summary>
        /// Assigns nothing unless the loaded object is the general Settings type, so for any other
        /// type every property keeps its previous value (null after construction). The wrappers
        /// Properties, Extensions and AssetFilters are new objects on each call, so references
        /// taken earlier keep pointing at the old settings object.
        /// </summary>
        private void LoadConfigurations()
        {
            if (settings is Prinotix.Configuration.Settings s2)
            {
                Preferences = s2.Preferences;
                Explorer = s2.Explorer;
                Properties = new PropertiesClass(s2);
                DataBase = s2.DataBase;
                FormSettings = s2.FormSettings;
                Relink = s2.Relink;
                Interface = s2.Interface;
                AssetList = s2.AssetList;
                // Passes the configuration file's directory so the texture exclude INI is created
                // next to it.
                Extensions = new ExtensionsClass(AssetPath.GetDirectoryName(s2.ConfigurationFile), s2);
                AssetFilters = new AssetFilters(s2);
                MergeOptions = s2.MergeOptions;
                IesSettings = s2.IES;
            }
        }

        /// <summary>
        /// Returns the loaded object whatever its type, which makes this the only accessor that
        /// works for BatchSettings.
        /// </summary>
        public SettingsBase GetSettings() { return settings; }

        /// <summary>
        /// Holds the loaded object that Save writes and every wrapper reads; only the constructor
        /// and UpdateSettings replace it.
        /// </summary>
        private SettingsBase settings { get; set; }
        public PreferencesClass Preferences { get; private set; }
        public Prinotix.Configuration.Settings.Explorer3dClass Explorer { get; private set; }
        public PropertiesClass Properties { get; private set; }
        public Prinotix.Configuration.Settings.DataBaseClass DataBase { get; private set; }
        public Prinotix.Configuration.Settings.FormSettingsClass FormSettings { get; private set; }
        public RelinkSettings Relink { get; private set; }
        public Prinotix.Configuration.Settings.InterfaceClass Interface { get; private set; }
        public Prinotix.Configuration.Settings.AssetListClass AssetList { get; private set; }
        public ExtensionsClass Extensions { get; private set; }
        public AssetFilters AssetFilters { get; private set; }
        public Prinotix.Configuration.Settings.MergeOptionsClass MergeOptions { get; private set; }
        public Prinotix.Configuration.Settings.IESClass IesSettings { get; private set; }

        /// <summary>
        /// AssetFilters is synced first so its in-memory state is part of what settings.Save
        /// writes; the null check covers settings types for which no AssetFilters was built.
        /// </summary>
        public void Save()
        {
            AssetFilters?.SyncToSettings();
            settings.Save();
        }

        /// <summary>
        /// Swaps in a new settings object and rebuilds every view from it; wrapper objects handed
        /// out before this call still read and write the old object.
        /// </summary>
        public void UpdateSettings(Prinotix.Configuration.Settings configSettings)
        {
            settings = configSettings;
            LoadConfigurations();
        }

        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the null check and the call
        /// cannot leave a null delegate; with a null settings object nothing is raised.
        /// </summary>
        internal static void OnPropertyChanged(Prinotix.Configuration.Settings settings, string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && settings != null)
                handler(settings, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Groups the per-area wrappers; all of them share the settings object passed here, so
        /// reads and writes go straight to it with no copying or caching of their own.
        /// </summary>
        public class PropertiesClass
        {
            public ExplorerClass Explorer { get; private set; }
            public PreferencesClass Preferences { get; private set; }
            public InterfaceClass Interface { get; private set; }
            public AssetTabClass AssetList { get; private set; }
            public MergeOptionsClass MergeOptions { get; private set; }

            public PropertiesClass(Prinotix.Configuration.Settings settings)
            {
                Explorer = new ExplorerClass(settings);
                Preferences = new PreferencesClass(settings);
                // Unlike its siblings, this wrapper gets only the Interface sub-object, not the
                // whole settings object.
                Interface = new InterfaceClass(settings.Interface);
                AssetList = new AssetTabClass(settings);
                MergeOptions = new MergeOptionsClass(AssetPath.GetDirectoryName(settings.ConfigurationFile), settings);
            }

            /// <summary>
            /// Per-category explorer state kept in settings.Explorer dictionaries keyed by
            /// AssetCategory. The two Get methods for explorer splitter distance and explorer panel
            /// fall back to a global value; the other getters index the dictionary directly with no
            /// fallback, and all updates store through AddUnique.
            /// </summary>
            public class ExplorerClass
            {
                private readonly Prinotix.Configuration.Settings settings;
                public ExplorerClass(Prinotix.Configuration.Settings settings)
                {
                    this.settings = settings;
                }

                public bool ColorPanelPinned {
                    get => settings.Explorer.ColorPanelPinned;
                    set => settings.Explorer.ColorPanelPinned = value;
                }


                public string SubstanceRender {
                    get
                    {
                        // Blank or missing paths are filled lazily from Prinotix.Drawing.Thumbnail.SbsRenderPath
                        // and written back, so the first read also changes the stored settings.
                        if (string.IsNullOrWhiteSpace(settings.Explorer.SubstanceRender))
                        {
                            settings.Explorer.SubstanceRender = Prinotix.Drawing.Thumbnail.SbsRenderPath;
                        }

                        return settings.Explorer.SubstanceRender;
                    }
                    // The trimmed value goes both to the settings and to Prinotix.Drawing.Thumbnail.SbsRenderPath,
                    // which keeps the two in step. A null value stays null.
                    set => settings.Explorer.SubstanceRender = Prinotix.Drawing.Thumbnail.SbsRenderPath = value?.Trim();
                }

                /// <summary>
                /// Same lazy default as SubstanceRender: a blank or missing cache path is replaced
                /// by PluginPaths.Cache and stored, and no change event is raised for that fill-in.
                /// </summary>
                public string GetCache()
                {
                    if (string.IsNullOrWhiteSpace(settings.Explorer.Cache))
                    {
                        settings.Explorer.Cache = PluginPaths.Cache;
                    }

                    return settings.Explorer.Cache;
                }

                /// <summary>
                /// Raises "Cache" only when the value actually differs (ordinal string comparison),
                /// so setting the same path twice notifies once. A null path is stored as is, and
                /// the next GetCache replaces it with the default.
                /// </summary>
                public void SetCache(string path)
                {
                    if (settings.Explorer.Cache != path)
                    {
                        settings.Explorer.Cache = path;
                        OnPropertyChanged(settings, "Cache");
                    }
                }

                /// <summary>
                /// Notifies "UseSystemIcons" only on a real change, the same pattern as SetCache.
                /// </summary>
                public void SetUseSystemIcons(bool set)
                {
                    if (settings.Explorer.UseSystemIcons != set)
                    {
                        settings.Explorer.UseSystemIcons = set;
                        OnPropertyChanged(settings, "UseSystemIcons");
                    }
                }


                /// <summary>
                /// Notifies "UseSharedColorsIcons" only on a real change, the same pattern as
                /// SetCache.
                /// </summary>
                public void SetUseSharedColorsIcons(bool set)
                {
                    if (settings.Explorer.UseSharedColorsIcons != set)
                    {
                        settings.Explorer.UseSharedColorsIcons = set;
                        OnPropertyChanged(settings, "UseSharedColorsIcons");
                    }
                }

                /// <summary>
                /// Stores the view type as an int and casts it back with no range check, so an
                /// unknown stored number comes back as an undefined ListViewType value.
                /// </summary>
                public ListViewType GetListViewType(AssetCategory type) { return (ListViewType)settings.Explorer.ViewType[type]; }
                public void UpdateListViewType(AssetCategory type, ListViewType value) { settings.Explorer.ViewType.AddUnique(type, (int)value); }

                /// <summary>
                /// Gets the size of the image.
                /// </summary>
                /// <param name="type">The type.</param>
                public int GetListImageSize(AssetCategory type) { return settings.Explorer.ImageSize[type]; }

                /// <summary>
                /// Stores the image size for a category through AddUnique; the value is not
                /// validated here.
                /// </summary>
                public void UpdateListImageSize(AssetCategory type, int value) { settings.Explorer.ImageSize.AddUnique(type, value); }

                /// <summary>
                /// The stored int is cast to ListColumnType without a range check, as with the view
                /// type.
                /// </summary>
                public ListColumnType GetSortColumn(AssetCategory type) { return (ListColumnType)settings.Explorer.SortColumn[type]; }

                public void UpdateSortColumn(AssetCategory type, ListColumnType value) { settings.Explorer.SortColumn.AddUnique(type, (int)value); }

                public SortOrder GetSortOrder(AssetCategory type) { return settings.Explorer.Sorting[type]; }

                public void UpdateSortOrder(AssetCategory type, SortOrder value) { settings.Explorer.Sorting.AddUnique(type, value); }

                /// <summary>
                /// Gets the explorer splitter distance.
                /// </summary>
                /// <param name="type">The type.</param>
                public int GetExplorerSplitterDistance(AssetCategory type)
                {
                    // A per-category distance wins; a category with no entry gets the single
                    // global ExplorerSplitterDistance. For example, with Models stored at 320 and
                    // a global 250, Models reads 320 and any other category reads 250.
                    if (settings.Explorer.ExplorerSplitterDistances.TryGetValue(type, out int distance)) {
                        return distance;
                    }

                    return settings.Explorer.ExplorerSplitterDistance;
                }

                public void UpdateExplorerSplitterDistance(AssetCategory type, int value) { settings.Explorer.ExplorerSplitterDistances.AddUnique(type, value); }

                /// <summary>
                /// Same fallback rule as the splitter distance: per-category value first, otherwise
                /// the global OpenExplorerPanel flag.
                /// </summary>
                public bool GetOpenExplorerPanel(AssetCategory type)
                {
                    if (settings.Explorer.OpenExplorerPanels.TryGetValue(type, out bool open)) {
                        return open;
                    }

                    return settings.Explorer.OpenExplorerPanel;
                }

                public void UpdateOpenExplorerPanel(AssetCategory type, bool value) { settings.Explorer.OpenExplorerPanels.AddUnique(type, value); }

                /// <summary>
                /// No fallback here: the category is looked up directly in
                /// CategorySplitterDistance.
                /// </summary>
                public int GetCategorySplitterDistance(AssetCategory type) { return settings.Explorer.CategorySplitterDistance[type]; }

                public void UpdateCategorySplitterDistance(AssetCategory type, int value) { settings.Explorer.CategorySplitterDistance.AddUnique(type, value); }

                public bool GetOpenCategoryPanel(AssetCategory type) { return settings.Explorer.OpenCategoryPanel[type]; }

                public void UpdateOpenCategoryPanel(AssetCategory type, bool value) { settings.Explorer.OpenCategoryPanel.AddUnique(type, value); }

                public int GetGalleryWidth(AssetCategory type) { return settings.Explorer.GalleryWidth[type]; }

                public void UpdateGalleryWidth(AssetCategory type, int value) { settings.Explorer.GalleryWidth.AddUnique(type, value); }

                public bool GetOpenGallery(AssetCategory type) { return settings.Explorer.OpenGallery[type]; }

                public void UpdateGalleryOpen(AssetCategory type, bool value) { settings.Explorer.OpenGallery.AddUnique(type, value); }
            }

            /// <summary>
            /// Preferences stored in the generic key/value store through GetSetting and AddSetting,
            /// plus two flag getters that normalize the stored search and filter flags on every
            /// read without writing them back.
            /// </summary>
            public class PreferencesClass
            {
                private readonly Prinotix.Configuration.Settings settings;

                public PreferencesClass(Prinotix.Configuration.Settings settings)
                {
                    this.settings = settings;
                }

                /// <summary>
                /// Normalizes the stored flags in three steps. For example, a stored 0x21 loses bit
                /// 0x20 to become 0x1 and is then replaced by 0x2; after that FileName is added
                /// only if none of the five listed flags are present.
                /// </summary>
                public SearchFlags GetSearchFlag()
                {
                    SearchFlags flags = settings.Preferences.SearchFlag;
                    // Bit 0x20 is always cleared from the returned value, whatever was stored.
                    flags &= ~(SearchFlags) 0x20;

                    // Both zero and exactly 0x1 are replaced by 0x2. Any other combination that
                    // contains 0x1 passes through unchanged.
                    if (flags is 0 or (SearchFlags) 0x1) {
                        flags = (SearchFlags) 0x2;
                    }

                    // Guarantees the result includes at least one of the five listed search
                    // targets, adding FileName when none of them is set.
                    if (!flags.HasFlag(SearchFlags.FileName) && !flags.HasFlag(SearchFlags.UserComment) && !flags.HasFlag(SearchFlags.DirectoryName) && !flags.HasFlag(SearchFlags.ByColor) && !flags.HasFlag(SearchFlags.Categories)) {
                        flags |= SearchFlags.FileName;
                    }

                    return flags;
                }

                /// <summary>
                /// Same normalization as GetSearchFlag, except that ByColor is not in the check
                /// list, so a filter whose only listed flag is ByColor still gets FileName added.
                /// </summary>
                public SearchFlags GetFilterFlag()
                {
                    SearchFlags flags = settings.Preferences.FilterFlag;
                    flags &= ~(SearchFlags) 0x20;

                    if (flags is 0 or (SearchFlags) 0x1) {
                        flags = (SearchFlags) 0x2;
                    }

                    if (!flags.HasFlag(SearchFlags.FileName) && !flags.HasFlag(SearchFlags.DirectoryName) && !flags.HasFlag(SearchFlags.Categories) && !flags.HasFlag(SearchFlags.UserComment)) {
                        flags |= SearchFlags.FileName;
                    }

                    return flags;
                }

                /// <summary>
                /// Reads with the default 88 when the key is missing, then normalizes the value, so
                /// a stored size outside the allowed list reads back as 88.
                /// </summary>
                [DefaultValue(DefaultMaterialPreviewSize)]
                public int MaterialPreviewSize {
                    get => NormalizeMaterialPreviewSize(settings.Preferences.GetSetting<int>(PrefNames.MaterialPreviewSize, DefaultMaterialPreviewSize));
                    // Normalizes on write as well, so sizes outside the allowed list are stored as
                    // the default. For example, 300 is saved as 88, while 256 is saved unchanged.
                    set => settings.Preferences.AddSetting(PrefNames.MaterialPreviewSize, NormalizeMaterialPreviewSize(value));
                }

                /// <summary>
                /// A fixed size that is independent of MaterialPreviewSize and is not changed by
                /// the user's choice.
                /// </summary>
                public const int PStampPreviewSize = 88;

                /// <summary>
                /// The only sizes accepted by NormalizeMaterialPreviewSize; the default must stay
                /// in this list.
                /// </summary>
                public static readonly int[] MaterialPreviewSizes = { 88, 128, 256, 512 };
                public const           int   DefaultMaterialPreviewSize = 88;

                /// <summary>
                /// Needs an exact match through Array.IndexOf; there is no rounding to the nearest
                /// allowed size, so 100 becomes 88, not 128.
                /// </summary>
                public static int NormalizeMaterialPreviewSize(int size) {
                    return Array.IndexOf(MaterialPreviewSizes, size) < 0 ? DefaultMaterialPreviewSize : size;
                }

                [DefaultValue(true)]
                public bool MaterialPreviewUpscale {
                    get => settings.Preferences.GetSetting<bool>(PrefNames.MaterialPreviewUpscale, true);
                    set => settings.Preferences.AddSetting(PrefNames.MaterialPreviewUpscale, value);
                }

                [DefaultValue(-2)]
                public int MaterialPreviewUpscaleDevice {
                    // -2 is returned when the key is missing; the meaning of the number is left to
                    // the code that reads it.
                    get => settings.Preferences.GetSetting(PrefNames.MaterialPreviewUpscaleDevice, -2);
                    set => settings.Preferences.AddSetting(PrefNames.MaterialPreviewUpscaleDevice, value);
                }

                [DefaultValue(4)]
                public int MaterialPreviewUpscaleBatchSize {
                    get => settings.Preferences.GetSetting(PrefNames.MaterialPreviewUpscaleBatchSize, 4);
                    set => settings.Preferences.AddSetting(PrefNames.MaterialPreviewUpscaleBatchSize, value);
                }

                [DefaultValue(6)]
                public int MaterialPreviewUpscaleAntiRing {
                    get => settings.Preferences.GetSetting(PrefNames.MaterialPreviewUpscaleAntiRing, 6);
                    set => settings.Preferences.AddSetting(PrefNames.MaterialPreviewUpscaleAntiRing, value);
                }

                [DefaultValue(true)]
                public bool RefreshStart {
                    get => settings.Preferences.GetSetting(PrefNames.RefreshStart, false);
                    set => settings.Preferences.AddSetting(PrefNames.RefreshStart, value);
                }

                [DefaultValue(false)]
                public bool ClearMatEditor {
                    get => settings.Preferences.GetSetting<bool>(PrefNames.ClearMatEditor);
                    // The value is written as its ToString text ("True" or "False"), while the
                    // getter reads it back through GetSetting<bool> with no explicit default.
                    set => settings.Preferences.AddSetting(PrefNames.ClearMatEditor, value.ToString());
                }

                [DefaultValue(false)]
                public bool ClearMatxRef {
                    get => settings.Preferences.GetSetting<bool>(PrefNames.ClearMatxRef);
                    // Stored as bool text, the same way as ClearMatEditor.
                    set => settings.Preferences.AddSetting(PrefNames.ClearMatxRef, value.ToString());
                }

                [DefaultValue(true)]
                public bool MakeLog {
                    get => settings.Preferences.GetSetting<bool>(PrefNames.MakeLog);
                    // Stored as bool text, the same way as ClearMatEditor.
                    set => settings.Preferences.AddSetting(PrefNames.MakeLog, value.ToString());
                }

                [DefaultValue(true)]
                public bool BitmapProxyDisable {
                    get => settings.Preferences.GetSetting<bool>(PrefNames.BitmapProxyDisable);
                    // Stored as bool text, the same way as ClearMatEditor.
                    set => settings.Preferences.AddSetting(PrefNames.BitmapProxyDisable, value.ToString());
                }
            }

            /// <summary>
            /// Per-category panel visibility. The getter checks ContainsKey first, so a category
            /// never stored reads as hidden instead of failing the lookup, and UpdatePanelVisible
            /// passes AddUnique's return value through to the caller.
            /// </summary>
            public sealed class InterfaceClass
            {
                private readonly Prinotix.Configuration.Settings.InterfaceClass settings;
                public InterfaceClass(Prinotix.Configuration.Settings.InterfaceClass settings) { this.settings = settings; }

                // get
                public bool GetPanelVisible(AssetCategory type) { return settings.OpenOptionByCategory.ContainsKey(type) && settings.OpenOptionByCategory[type]; }

                // set
                public bool UpdatePanelVisible(AssetCategory type, bool value) { return settings.OpenOptionByCategory.AddUnique(type, value); }
            }

            /// <summary>
            /// State for the asset list tab: view type, open option panels by int id, status
            /// filters and the collect-exclude extension map, all read and written on the shared
            /// settings object.
            /// </summary>
            public sealed class AssetTabClass
            {
                private readonly Prinotix.Configuration.Settings settings;
                public AssetTabClass(Prinotix.Configuration.Settings settings) { this.settings = settings; }

                /// <summary>
                /// Stored as an int and cast both ways with no range check.
                /// </summary>
                public ListViewType ViewType {
                    get => (ListViewType)settings.AssetList.ViewType;
                    set => settings.AssetList.ViewType = (int)value;
                }

                // get
                public bool IsAssetPanelOpen(int panel) { return settings.AssetList.AssetOptionPanels.ContainsKey(panel) && settings.AssetList.AssetOptionPanels[panel]; }

                // set
                public void UpdateAssetPanel(int panel, bool open) { settings.AssetList.AssetOptionPanels.AddUnique(panel, open); }

                // get
                public bool GetStatusFilter(Status status) { return settings.ExternalFiles.StatusFilter[(int)status]; }

                // set
                public void UpdateStatusFilter(Status status, bool value) { settings.ExternalFiles.StatusFilter.AddUnique((int)status, value); }

                #region CollectExclude

                // get
                public string[] GetCollectExclude() { return settings.ExternalFiles.CollectExclude.Keys.ToArray(); }

                // get
                public bool GetCollectExclude(string extension) {
                    // Indexes CollectExclude directly, with no ContainsKey guard like the panel
                    // getters have.
                    return settings.ExternalFiles.CollectExclude[extension];
                }

                // set
                public void AddCollectExclude(string extension, bool value) { UpdateCollectExclude(extension, value); }

                // remove
                public void RemoveCollectExclude(string extension) { UpdateCollectExclude(extension, false, true); }

                /// <summary>
                /// When remove is true the value argument is ignored and the key is removed;
                /// otherwise the extension is stored with its flag through AddUnique.
                /// </summary>
                private void UpdateCollectExclude(string extension, bool value, bool remove = false)
                {
                    if (remove) {
                        settings.ExternalFiles.CollectExclude.Remove(extension);

                        return;
                    }

                    settings.ExternalFiles.CollectExclude.AddUnique(extension, value);
                }

                #endregion
            }

            /// <summary>
            /// Merge options: exclude presets kept as sections of Exclude.ini, where each key in a
            /// section is one excluded name with an empty value, plus proxy preview defaults,
            /// renderer checks and texture mapping values read from settings.MergeOptions.
            /// </summary>
            public sealed class MergeOptionsClass
            {
                /// <summary>
                /// Name of the preset that ExcludeObjects seeds from MaxScript when it is empty.
                /// </summary>
                private const string DEFAULT_PRESET   = "Default Preset";
                /// <summary>
                /// Section whose "Current" key holds the name of the active preset; ExcludePresets
                /// hides it from the preset list.
                /// </summary>
                private const string EXCLUDE_PRESET   = "ExcludePreset";
                /// <summary>
                /// Placeholder name used for a null current preset or a blank preset name;
                /// ExcludePresets hides it as well.
                /// </summary>
                private const string NOT_SAVE_PRESET  = "NotSavePreset";
                private readonly string   _directory;
                private readonly Prinotix.Configuration.Settings settings;

                public MergeOptionsClass(string directory, Prinotix.Configuration.Settings settings)
                {
                    _directory   = directory;
                    this.settings = settings;
                }

                #region ExcludePreset

                public string ExcludePresetIni => Path.Combine(_directory, "Exclude.ini");

                /// <summary>
                /// Reads the "Current" key of the ExcludePreset section and returns an empty string
                /// when it is missing. Setting null stores NOT_SAVE_PRESET, while a blank string is
                /// stored as it is.
                /// </summary>
                public string CurrentExcludePreset {
                    get => IniSettings.GetIniSetting(ExcludePresetIni, EXCLUDE_PRESET, "Current", "");
                    set
                    {
                        if (value == null) {
                            value = NOT_SAVE_PRESET;
                        }

                        IniSettings.SetIniSetting(ExcludePresetIni, EXCLUDE_PRESET, "Current", value, false);
                    }
                }

                /// <summary>
                /// Returns the keys of the current preset's section. Only the default preset is
                /// seeded: when its section is empty, the MaxScript default list is fetched and
                /// written through AddPreset before being returned.
                /// </summary>
                public string[] ExcludeObjects {
                    get
                    {
                        string presetName = CurrentExcludePreset;
                        string[] excludes = IniSettings.GetIniSetting(ExcludePresetIni, presetName);

                        if (presetName == DEFAULT_PRESET && excludes.Length == 0)
                        {
                            excludes = MaxScript.OnExecuteMaxScript<string[]>("PrinotixExcludeList.GetDefaultExcludes()", Plugin.Max);
                            AddPreset(presetName, excludes);
                        }

                        // The null fallback covers a MaxScript call that yields no array, so
                        // callers always get an array.
                        return excludes ?? Array.Empty<string>();
                    }
                    // Rewrites the current preset: its section is deleted and each name is written
                    // as a key with an empty value, so an empty array leaves no section. The value
                    // must not be null, because the loop runs after the section has already been
                    // deleted.
                    set
                    {
                        string presetName = CurrentExcludePreset;
                        RemovePreset(presetName);
                        foreach (string exclude in value) {
                            IniSettings.SetIniSetting(ExcludePresetIni, presetName, exclude, string.Empty, false);
                        }
                    }
                }

                public bool ExcludeHidden {
                    get => settings.MergeOptions.Exclude.ExcludeHidden;
                    set => settings.MergeOptions.Exclude.ExcludeHidden = value;
                }

                public bool ExcludeShapes {
                    get => settings.MergeOptions.Exclude.ExcludeShapes;
                    set => settings.MergeOptions.Exclude.ExcludeShapes = value;
                }

                /// <summary>
                /// True only when the flag is set, the path is not blank, the file exists and its
                /// text is not blank; the whole file is read on every get.
                /// </summary>
                public bool EnableExcludeExpression {
                    get => settings.MergeOptions.Exclude.EnableExcludeExpression
                        && !string.IsNullOrWhiteSpace(settings.MergeOptions.Exclude.PathToExcludeExpression)
                        && File.Exists(settings.MergeOptions.Exclude.PathToExcludeExpression)
                        && !string.IsNullOrWhiteSpace(File.ReadAllText(settings.MergeOptions.Exclude.PathToExcludeExpression));
                    // Stores only the flag, so the getter can still return false right after true
                    // is set if the expression file is missing or empty.
                    set => settings.MergeOptions.Exclude.EnableExcludeExpression = value;
                }

                public bool ExcludEmptyGeometry
                {
                    get => settings.MergeOptions.Exclude.ExcludEmptyGeometry;
                    set => settings.MergeOptions.Exclude.ExcludEmptyGeometry = value;
                }

                /// <summary>
                /// Lists every section name in Exclude.ini except the two internal ones, compared
                /// case-insensitively.
                /// </summary>
                public string[] ExcludePresets {
                    get
                    {
                        List<string> presets = IniSettings.GetIniSetting(ExcludePresetIni).ToList();
                        presets.RemoveAll(preset => preset.EqualsIgnoreCase(EXCLUDE_PRESET) || preset.EqualsIgnoreCase(NOT_SAVE_PRESET));
                        return presets.ToArray();
                    }
                }

                public string[] GetExcludeObjects(string preset) { return IniSettings.GetIniSetting(ExcludePresetIni, preset); }

                public void RemovePreset(string preset) { IniSettings.DelIniSetting(ExcludePresetIni, preset); }

                /// <summary>
                /// Replaces the default preset with a fresh MaxScript list no matter what the
                /// section held.
                /// </summary>
                public void UpdateDefaultPreset()
                {
                    IniSettings.DelIniSetting(ExcludePresetIni, DEFAULT_PRESET);
                    string[] excludes = MaxScript.OnExecuteMaxScript<string[]>("PrinotixExcludeList.GetDefaultExcludes()", Plugin.Max);
                    AddPreset(DEFAULT_PRESET, excludes);
                }

                /// <summary>
                /// Replaces the whole section for the preset. A blank name falls back to
                /// NOT_SAVE_PRESET, which ExcludePresets never lists.
                /// </summary>
                public void AddPreset(string preset, IList<string> excludes)
                {
                    if (string.IsNullOrWhiteSpace(preset)) {
                        preset = NOT_SAVE_PRESET;
                    }

                    IniSettings.DelIniSetting(ExcludePresetIni, preset);

                    // A null or empty list becomes one empty-string entry, so the section still
                    // gets one write.
                    if (excludes == null || excludes.Count < 1) {
                        excludes = new List<string>() { string.Empty };
                    }

                    foreach (string exclude in excludes) {
                        IniSettings.SetIniSetting(ExcludePresetIni, preset, exclude, string.Empty, false);
                    }
                }

                #endregion

                #region ProxyPreview

                /// <summary>
                /// Returns 0 when the proxy has no view data, its default display is Unknown, it
                /// has no preview entries, or no renderer is found. Otherwise a saved ProxyData for
                /// the renderer wins, then the preview default for the renderer proxy's default
                /// display, then the first preview's default. For example, with nothing saved and a
                /// default display preview whose DefaultValue is 1000, the result is 1000.
                /// </summary>
                public int GetDefaultPreviewFaces(Prinotix.MaxBindings.Plugin.Proxy proxy)
                {
                    if (proxy?.ProxyView == null || proxy.ProxyView.Default == ProxyView.Display.Unknown) {
                        return 0;
                    }

                    SerializableDictionary<ProxyView.Display, ProxyView.Preview> viewType = proxy.ProxyView.NumElements;
                    if (viewType.Count == 0) {
                        return 0;
                    }

                    RendererBase renderer = PluginManager.Proxy.GetRenderer(proxy);
                    if (renderer == null) {
                        return 0;
                    }

                    int numElements = 0;
                    // The renderer's RenderFlags value is cast to the Renderer enum and used as
                    // the key for the per-renderer saved preview data.
                    if (settings.MergeOptions.Proxy.TryGetValue((Prinotix.Configuration.Renderer)renderer.RenderFlags, out Prinotix.Configuration.Settings.ProxyData data)) {
                        numElements = data.NumElements;
                    }
                    else if (renderer.Proxy.ProxyView.NumElements.ContainsKey(renderer.Proxy.ProxyView.Default)) {
                        ProxyView.Preview preview = renderer.Proxy.ProxyView.NumElements[renderer.Proxy.ProxyView.Default];
                        numElements = preview.DefaultValue;
                        if (numElements > preview.MaxValue || numElements < preview.MinValue) {
                            numElements = preview.DefaultValue;
                        }
                    }
                    else if (renderer.Proxy.ProxyView.NumElements.Count > 0)
                    {
                        ProxyView.Preview firstPreview = renderer.Proxy.ProxyView.NumElements.Values.FirstOrDefault();
                        if (firstPreview != null)
                        {
                            return firstPreview.DefaultValue;
                        }
                    }

                    return numElements;
                }

                /// <summary>
                /// Returns -1 as the "no value" result; the only non-negative source is a saved
                /// ProxyData.Index for the renderer, and the proxy's ViewType value is only checked
                /// for presence, never returned.
                /// </summary>
                public int GetDefaultPreviewType(Prinotix.MaxBindings.Plugin.Proxy proxy)
                {
                    if (proxy?.ProxyView == null || proxy.ProxyView.Default == ProxyView.Display.Unknown) {
                        return -1;
                    }

                    SerializableDictionary<ProxyView.Display, int> viewType = proxy.ProxyView.ViewType;
                    if (viewType.Count == 0 || !viewType.ContainsKey(proxy.ProxyView.Default)) {
                        return -1;
                    }

                    RendererBase renderer = PluginManager.Proxy.GetRenderer(proxy);
                    if (renderer == null) {
                        return -1;
                    }

                    if (settings.MergeOptions.Proxy.TryGetValue((Prinotix.Configuration.Renderer)renderer.RenderFlags, out Prinotix.Configuration.Settings.ProxyData data)) {
                        return data.Index;
                    }

                    return -1;
                }

                #endregion

                #region Renderer

                /// <summary>
                /// Evaluated on each read against whatever renderer is current at that moment.
                /// </summary>
                public bool RendererSupportProxy { get => PluginManager.Renderer.CurrentRenderer.Proxy != null; }

                public bool RendererCanGenerateProxy {
                    get
                    {
                        Prinotix.MaxBindings.Plugin.Proxy proxy = PluginManager.Renderer.CurrentRenderer.Proxy;
                        return proxy != null && proxy.CanGenerate;
                    }
                }

                /// <summary>
                /// Runs a MaxScript query on every read; the result is not cached.
                /// </summary>
                public bool IsSiniProxSiAvailable { get => MaxScript.OnExecuteMaxScript<bool>("classOf ProxSi == GeometryClass", Plugin.Max); }

                /// <summary>
                /// Runs a MaxScript query on every read; the result is not cached.
                /// </summary>
                public bool IsSmartRefsAvailable { get => MaxScript.OnExecuteMaxScript<bool>("classOf SmartRefs == Interface", Plugin.Max); }

                #endregion

                /// <summary>
                /// A stored AsProxy reads as AsXref while the current renderer has no proxy
                /// support. Only the returned value changes, so switching to a renderer with proxy
                /// support brings AsProxy back.
                /// </summary>
                public ModelMerge ModelMerge {
                    get
                    {
                        // Auto => Import when Renderer not support Proxy
                        return settings.MergeOptions.ModelMerge == ModelMerge.AsProxy && !RendererSupportProxy
                            ? ModelMerge.AsXref
                            : settings.MergeOptions.ModelMerge;
                    }
                    set => settings.MergeOptions.ModelMerge = value;
                }

                public MaterialMerge SceneMaterialMerge {
                    get
                    {
                        // Stored as an int. KeepName is reported as UseMergedMaterial; every other
                        // number is cast with no range check.
                        return settings.MergeOptions.SceneMaterialMerge == (int)MaterialMerge.KeepName
                            ? MaterialMerge.UseMergedMaterial
                            : (MaterialMerge)settings.MergeOptions.SceneMaterialMerge;
                    }
                    set => settings.MergeOptions.SceneMaterialMerge = (int)value;
                }

                /// <summary>
                /// Stored as an int where a negative number means not yet determined, 1 means on
                /// and 0 means off; the getter tries to resolve a negative value first, and
                /// anything other than 1 reads as false.
                /// </summary>
                public bool UseRealWorld {
                    get
                    {
                        UpdateUseRealWorld();
                        return settings.MergeOptions.Texture.UseRealWorld == 1;
                    }
                    set => settings.MergeOptions.Texture.UseRealWorld = value ? 1 : 0;
                }

                /// <summary>
                /// Also triggers the resolution, because UpdateUseRealWorld sets BitmapProportions
                /// together with UseRealWorld.
                /// </summary>
                public bool BitmapProportions {
                    get
                    {
                        UpdateUseRealWorld();
                        return settings.MergeOptions.Texture.BitmapProportions;
                    }
                    set => settings.MergeOptions.Texture.BitmapProportions = value;
                }

                /// <summary>
                /// A material with no entry counts as enabled; only an explicit false disables it.
                /// </summary>
                public bool IsEnabledMaterial(string material)
                {
                    return !settings.MergeOptions.TemplateMatEnable.TemplateMatsEnable.ContainsKey(material) ||
                           settings.MergeOptions.TemplateMatEnable.TemplateMatsEnable[material];
                }

                /// <summary>
                /// Reads the real-world or the plain width depending on UseRealWorld, which may
                /// first query MaxScript. Any value below 0.01, including zero and negatives, reads
                /// as 1; for example, a stored 0.005 returns 1.
                /// </summary>
                public float BitmapWidth {
                    get
                    {
                        float value = UseRealWorld
                            ? settings.MergeOptions.Texture.BitmapWidthRealWorld
                            : settings.MergeOptions.Texture.BitmapWidth;

                        if (value < 0.01) {
                            value = 1;
                        }

                        return value;
                    }
                    // Writes the raw value to whichever field is active right now, with no
                    // clamping, so a stored 0 still reads back as 1.
                    set
                    {
                        if (UseRealWorld)
                        {
                            settings.MergeOptions.Texture.BitmapWidthRealWorld = value;
                        }
                        else
                        {
                            settings.MergeOptions.Texture.BitmapWidth = value;
                        }
                    }
                }

                /// <summary>
                /// Same selection and 0.01 floor as BitmapWidth, applied to the height fields.
                /// </summary>
                public float BitmapHeight {
                    get
                    {
                        float value = UseRealWorld
                            ? settings.MergeOptions.Texture.BitmapHeightRealWorld
                            : settings.MergeOptions.Texture.BitmapHeight;

                        if (value < 0.01) {
                            value = 1;
                        }

                        return value;
                    }
                    // Writes the raw value to the field chosen by UseRealWorld, as BitmapWidth
                    // does.
                    set
                    {
                        if (UseRealWorld)
                        {
                            settings.MergeOptions.Texture.BitmapHeightRealWorld = value;
                        }
                        else
                        {
                            settings.MergeOptions.Texture.BitmapHeight = value;
                        }
                    }
                }

                /// <summary>
                /// Runs only while the stored value is negative. It asks MaxScript for the host ini
                /// path, reads the Directories/Defaults folder from it and looks for
                /// CurrentDefaults.ini there. If that file is missing, nothing is stored, so every
                /// later read repeats the query and UseRealWorld keeps returning false.
                /// </summary>
                private void UpdateUseRealWorld()
                {
                    if (settings.MergeOptions.Texture.UseRealWorld < 0) {
                        string maxini = Maxscript.ExecuteStringMaxscriptQuery("getMAXIniFile()");
                        string defaultsPath = IniSettings.GetIniSetting(maxini, "Directories", "Defaults", "");
                        defaultsPath = Path.Combine(defaultsPath, "CurrentDefaults.ini");

                        if (File.Exists(defaultsPath))
                        {
                            // DisableRealWorldUVs equal to 0, which is also the default for a
                            // missing key, means real-world mapping is on; BitmapProportions is
                            // given the same value.
                            bool useRealWorld = IniSettings.GetIniSettingType<int>(defaultsPath, "UVW Mapping", "DisableRealWorldUVs", 0) == 0;
                            settings.MergeOptions.Texture.UseRealWorld = useRealWorld ? 1 : 0;
                            settings.MergeOptions.Texture.BitmapProportions = useRealWorld;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Model extensions and material classes are kept in the settings object, while texture
        /// exclude extensions are delegated to TexturesClass and its INI file.
        /// </summary>
        public sealed class ExtensionsClass
        {
            private readonly Prinotix.Configuration.Settings settings;

            public ExtensionsClass(string directory, Prinotix.Configuration.Settings settings)
            {
                this.settings = settings;
                TextureExcludes = new TexturesClass(directory);
            }

            public TexturesClass TextureExcludes { get; }

            #region ExtensionType

            /// <summary>
            /// Only Models and Materials have extension maps; any other category throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public Dictionary<string, bool> GetExtensions(AssetCategory type)
            {
                return type switch {
                    AssetCategory.Models    => ModelsExtensions,
                    AssetCategory.Materials => MaterialClasses,
                    _                      => throw new ArgumentOutOfRangeException(nameof(type), type, null)
                };
            }

            public SerializableDictionary<string, bool> ModelsExtensions {
                get => settings.Extensions.ModelsExtensions;
                set => settings.Extensions.ModelsExtensions = value;
            }

            public SerializableDictionary<string, bool> MaterialClasses {
                get => settings.Extensions.MaterialClasses;
                set => settings.Extensions.MaterialClasses = value;
            }

            public void AddExtension(string extension, bool enabled, AssetCategory type)
            {
                // The named argument makes sure enabled is not taken as the remove flag.
                UpdateExtensions(extension, type, enabled: enabled);
            }

            public void RemoveExtension(string extension, AssetCategory type)
            {
                UpdateExtensions(extension, type, true);
            }

            /// <summary>
            /// For Models the change is also passed to ExtensionsManager; for Materials only the
            /// settings dictionary changes. When remove is true the enabled flag is ignored.
            /// </summary>
            private void UpdateExtensions(string extension, AssetCategory type, bool remove = false, bool enabled = false)
            {
                switch (type)
                {
                    case AssetCategory.Models:
                        if (remove) {
                            ModelsExtensions.Remove(extension);
                        }
                        else {
                            ModelsExtensions.AddUnique(extension, enabled);
                        }

                        ExtensionsManager.UpdateModelsExtensions(extension, remove, enabled);
                        break;
                    case AssetCategory.Materials:
                        if (remove) {
                            MaterialClasses.Remove(extension);
                        }
                        else {
                            MaterialClasses.AddUnique(extension, enabled);
                        }
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }

            /// <summary>
            /// Keeps excluded texture extensions per directory in an INI named after
            /// AssetCategory.Bitmap plus "Extension.ini", with directories as sections and
            /// extensions as keys. A one-directory in-memory cache, set by
            /// UpdateExtensions(directory), is what the single-directory methods act on.
            /// </summary>
            [Obsolete("Потрібно оновити логіку классу. Потрібно зробити за аналогом Prinotix.Manager.ColorProvider - Зробити можливість примінити до підкаталогів")]
            public sealed class TexturesClass
            {
                /// <summary>
                /// Extension lists keyed by lowercased directory. After UpdateExtensions(directory)
                /// it holds exactly one entry, and the other methods treat Keys.First() as the
                /// current directory; a null or empty cache means no current directory.
                /// </summary>
                private Dictionary<string, List<string>> _texturesExtensions;
                private readonly string          _excludeTexturesIni;
                /// <summary>
                /// Built from the enum member's name, so renaming AssetCategory.Bitmap changes the
                /// file that is used.
                /// </summary>
                public TexturesClass(string settingsDirectory) { _excludeTexturesIni = Path.Combine(settingsDirectory, $"{AssetCategory.Bitmap}Extension.ini"); }

                #region TextureType

                /// <summary>
                /// Changes one extension for the current cached directory only, after trimming and
                /// lowercasing it. For example, adding " .PNG " while the cache holds "c:\tex"
                /// stores ".png" in that list and as a key in the "c:\tex" section.
                /// </summary>
                public void UpdateExtensions(string extension, bool remove)
                {
                    if (string.IsNullOrWhiteSpace(extension)) {
                        return;
                    }

                    extension = extension.Trim().ToLowerInvariant();
                    string currentPath = null;

                    switch (remove)
                    {
                        // Removal with no current directory returns before ExtensionsManager is
                        // notified.
                        case true when (_texturesExtensions == null || _texturesExtensions.Count == 0):
                            return;
                        case true:
                            currentPath = _texturesExtensions.Keys.First();

                            _texturesExtensions[currentPath].RemoveAll(ext => ext.Equals(extension));

                            break;
                        default:

                            // When adding with no cached directory, only an empty cache is
                            // created; currentPath stays null, so the INI is not written, although
                            // ExtensionsManager is still notified below.
                            if (_texturesExtensions == null || _texturesExtensions.Count == 0) {
                                _texturesExtensions = new Dictionary<string, List<string>>();
                            }
                            else {
                                currentPath = _texturesExtensions.Keys.First();
                                _texturesExtensions[currentPath].AddUnique(extension);
                            }

                            break;
                    }

                    // A blank current path, which is the case when the cache was set for a null or
                    // empty directory, skips the INI write.
                    if (!string.IsNullOrWhiteSpace(currentPath))
                    {
                        List<string> extensions = _texturesExtensions[currentPath];
                        switch (extensions.Count)
                        {
                            // Once the last extension is gone, the whole directory section is
                            // deleted instead of leaving an empty section.
                            case 0:
                                {
                                    IniSettings.DelIniSetting(_excludeTexturesIni, currentPath);

                                    break;
                                }
                            default:
                                if (remove) {
                                    IniSettings.DelIniSetting(_excludeTexturesIni, currentPath, extension);
                                }
                                else {
                                    IniSettings.SetIniSetting(_excludeTexturesIni, currentPath, extension, string.Empty, false);
                                }

                                break;
                        }
                    }

                    // Called on every path that gets this far, so ExtensionsManager re-reads the
                    // INI even when nothing was written.
                    ExtensionsManager.UpdateTextureExcludeExtensions(_excludeTexturesIni);
                }

                /// <summary>
                /// Applies one extension to many directories straight in the INI, without using the
                /// cache. Directories are lowercased, blanks are dropped and duplicates are merged,
                /// and a null directory list returns with no effect.
                /// </summary>
                public void UpdateExtensions(string extension, bool remove, IEnumerable<string> directories)
                {
                    if (string.IsNullOrWhiteSpace(extension) || directories == null) {
                        return;
                    }

                    extension = extension.Trim().ToLowerInvariant();

                    if (!File.Exists(_excludeTexturesIni))
                    {
                        // Opening a StreamWriter with append false creates an empty file, which
                        // the using declaration closes at once, so the INI exists before the
                        // section update.
                        using var _ = new StreamWriter(_excludeTexturesIni, false); // only need create
                    }

                    var directoryList = directories
                            .Where(d => !string.IsNullOrWhiteSpace(d))
                            .Select(d => d.ToLowerInvariant())
                            .Distinct()
                            .ToList();

                    IniSettings.UpdateIniKeyInSections(_excludeTexturesIni, directoryList, extension, string.Empty, remove);

                    // Clean up the cache to prevent inconsistency
                    // Will need to re-read from the INI file later when getting the extension
                    _texturesExtensions = new Dictionary<string, List<string>>();

                    ExtensionsManager.UpdateTextureExcludeExtensions(_excludeTexturesIni);
                }

                /// <summary>
                /// Deletes the sections for the given directories. It returns false for a null or
                /// fully blank list, true when the INI does not exist because there is nothing to
                /// delete, and otherwise the result of DelIniSections.
                /// </summary>
                public bool ResetExtensions(IEnumerable<string> directories)
                {
                    if (directories == null)
                        return false;

                    var directoryList = directories
                            .Where(d => !string.IsNullOrWhiteSpace(d))
                            .Select(d => d.ToLowerInvariant())
                            .Distinct()
                            .ToList();

                    if (directoryList.Count == 0)
                    {
                        return false;
                    }

                    bool result = !File.Exists(_excludeTexturesIni) || IniSettings.DelIniSections(_excludeTexturesIni, directoryList);

                    // Clean up the cache to prevent inconsistency
                    // Will need to re-read from the INI file later when getting the extension
                    _texturesExtensions = new Dictionary<string, List<string>>();

                    ExtensionsManager.UpdateTextureExcludeExtensions(_excludeTexturesIni);
                    return result;
                }
                /// <summary>
                /// Returns a read-only wrapper around the current directory's cached list, or an
                /// empty collection when there is no cache. The wrapper is not a copy, so later
                /// edits to that list show through it.
                /// </summary>
                public ReadOnlyCollection<string> GetExtensions()
                {
                    // Check the status of _texturesExtensions
                    if (_texturesExtensions == null || _texturesExtensions.Count == 0)
                    {
                        return new List<string>().AsReadOnly();
                    }

                    // Get the current path
                    string currentPath = _texturesExtensions.Keys.First();

                    // Safely get extensions
                    return _texturesExtensions.ContainsKey(currentPath)
                        ? _texturesExtensions[currentPath].AsReadOnly()
                        : new List<string>().AsReadOnly();
                }

                /// <summary>
                /// Always deletes the lowercased directory's section and returns true for any
                /// non-blank input; the cache is cleared and ExtensionsManager notified only when
                /// that directory is the cached current one.
                /// </summary>
                public bool ResetExtensions(string directory)
                {
                    if (string.IsNullOrWhiteSpace(directory)) {
                        return false;
                    }
                    directory = directory.ToLowerInvariant();
                    IniSettings.DelIniSetting(_excludeTexturesIni, directory);

                    if (_texturesExtensions != null && _texturesExtensions.Count > 0) {
                        string firstDirectory = _texturesExtensions.Keys.First();
                        if (directory == firstDirectory) {
                            _texturesExtensions.Clear();
                            ExtensionsManager.UpdateTextureExcludeExtensions(directory, null);
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Resets the cached current directory; it returns false when there is none and
                /// changes nothing.
                /// </summary>
                public bool ResetExtensions()
                {
                    if (_texturesExtensions == null || _texturesExtensions.Count == 0) {
                        return false;
                    }

                    string directory = _texturesExtensions.Keys.First();
                    return ResetExtensions(directory);
                }

                /// <summary>
                /// Moves cached directory entries after a folder rename. Both paths are normalized
                /// to full paths ending in a backslash, and every cached key that equals or starts
                /// with the old path is rekeyed, with its INI section rewritten. For example, old
                /// "c:\maps\" and new "d:\tex\" turn a key "c:\maps\wood\" into "d:\tex\wood\".
                /// </summary>
                public void UpdateExtensions(string oldPath, string newPath)
                {
                    // A null cache is only initialized; no rename takes place on this call.
                    if (_texturesExtensions == null) {
                        _texturesExtensions = new Dictionary<string, List<string>>();
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(oldPath) || string.IsNullOrWhiteSpace(newPath) || _texturesExtensions.Count == 0) {
                        return;
                    }

                    if (!File.Exists(_excludeTexturesIni)) {
                        return;
                    }

                    oldPath = AssetPath.GetFullPath(oldPath + '\\');
                    newPath = AssetPath.GetFullPath(newPath + '\\');

                    if (oldPath.EqualsIgnoreCase(newPath)) {
                        return;
                    }

                    // The keys are copied first because the loop adds and removes dictionary
                    // entries, and changing a dictionary while enumerating its Keys throws
                    // InvalidOperationException.
                    List<string> paths = _texturesExtensions.Keys.ToList();
                    foreach (string path in paths)
                    {
                        var currentPath = string.Empty;
                        if (path.EqualsIgnoreCase(oldPath)) {
                            currentPath = newPath;
                        }

                        if (path.StartsWith(oldPath, StringComparison.OrdinalIgnoreCase) || path.EqualsIgnoreCase(oldPath))
                        {
                            // Regex.Escape makes the backslashes in the path literal, and
                            // IgnoreCase matches the case-insensitive StartsWith test above.
                            currentPath = Regex.Replace(path, Regex.Escape(oldPath), newPath, RegexOptions.IgnoreCase);
                        }

                        if (!string.IsNullOrWhiteSpace(currentPath))
                        {
                            // The list is copied to the new key before the old key is removed;
                            // then the old INI section is deleted and each extension is written
                            // under the new section.
                            _texturesExtensions[currentPath] = _texturesExtensions[path];
                            _texturesExtensions.Remove(path);
                            IniSettings.DelIniSetting(_excludeTexturesIni, path);
                            foreach (string ext in _texturesExtensions[currentPath]) {
                                IniSettings.SetIniSetting(_excludeTexturesIni, currentPath, ext, string.Empty, false);
                            }
                        }
                    }

                    // Notifies ExtensionsManager even when no key matched.
                    ExtensionsManager.UpdateTextureExcludeExtensions(_excludeTexturesIni);

                    paths.Clear();
                }

                /// <summary>
                /// Makes the given directory current. A non-blank directory that is already cached
                /// returns at once; otherwise the previous directory's cached list is flushed to
                /// the INI, the new directory's keys are read and the cache is left with that one
                /// entry. A null or blank directory is cached under an empty key and re-read on
                /// every call.
                /// </summary>
                public void UpdateExtensions(string directory)
                {
                    if (_texturesExtensions == null) {
                        _texturesExtensions = new Dictionary<string, List<string>>();
                    }

                    directory = directory ?? string.Empty;
                    directory = directory.ToLowerInvariant();
                    if (!string.IsNullOrWhiteSpace(directory) && _texturesExtensions.ContainsKey(directory)) {
                        return;
                    }

                    string[] exclude = null;

                    // With no INI yet, an empty file is created and the new directory starts with
                    // an empty list.
                    if (!File.Exists(_excludeTexturesIni))
                    {
                        using var _ = new StreamWriter(_excludeTexturesIni, false); // only need create
                    }
                    else
                    {
                        // Flushing rewrites the previous directory's section from memory before it
                        // is dropped from the cache; an empty list just deletes the section.
                        if (_texturesExtensions.Count > 0) {
                            string        firstPath      = _texturesExtensions.Keys.First();
                            List<string> currentExcludes = _texturesExtensions[firstPath];
                            switch (currentExcludes.Count)
                            {
                                case 0:
                                    {
                                        IniSettings.DelIniSetting(_excludeTexturesIni, firstPath);

                                        break;
                                    }
                                default:
                                    IniSettings.DelIniSetting(_excludeTexturesIni, firstPath);
                                    foreach (string ext in currentExcludes) {
                                        IniSettings.SetIniSetting(_excludeTexturesIni, firstPath, ext, string.Empty, false);
                                    }

                                    break;
                            }
                        }

                        exclude = IniSettings.GetIniSetting(_excludeTexturesIni, directory);
                    }

                    // Duplicate keys read from the INI are merged, so each extension appears once
                    // in the cache.
                    List<string> extensions = exclude == null ? new List<string>() : exclude.Distinct().ToList();

                    // Clearing first keeps the cache at one entry, which Keys.First() in the other
                    // methods relies on.
                    _texturesExtensions.Clear();
                    _texturesExtensions[directory] = extensions;
                    ExtensionsManager.UpdateTextureExcludeExtensions(_excludeTexturesIni);
                }


                #endregion TextureType
            }

            #endregion ExtensionType
        }
        
    }
}
