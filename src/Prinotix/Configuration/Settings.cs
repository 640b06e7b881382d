/*
 * Holds the application's whole preference tree as one XML-serializable object. The root Settings
 * groups twelve sections: preferences, window, asset list, external files, explorer, extensions,
 * filters, database, merge, interface, relink and IES preview. Load hands the file and
 * CONFIG_VERSION to the base loader, which deserializes the file and calls UpdateSettings when the
 * stored version differs. The loader then calls InitializeIfNull, which repairs blank or
 * unwritable values, fills every asset category in the explorer dictionaries and stamps the
 * current version. Some properties correct themselves when read: the window location, the proxy
 * path, the override texture sizes and the database strings.
 */
using Prinotix.Classes;
using Prinotix.Generic;
using Prinotix.Proxy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Prinotix.Configuration
{
  [Serializable]
  public class Settings : SettingsBase, IPreferences
  {
    // Change version for upgrade physically existed setting file, add code to UpdateSettings
    private const int CONFIG_VERSION = 1;
    /// <summary>
    /// XmlSerializer builds Settings through its parameterless constructor, so these initializers
    /// run first and only sections present in the file replace them. A file without an IES element,
    /// for example, keeps brightness 1.57 and 6300 K.
    /// </summary>
    public PreferencesClass Preferences { get; set; } = new PreferencesClass();
    public FormSettingsClass FormSettings { get; set; } = new FormSettingsClass();
    public AssetListClass AssetList { get; set; } = new AssetListClass();
    public ExternalFilesClass ExternalFiles { get; set; } = new ExternalFilesClass();
    public Explorer3dClass Explorer { get; set; } = new Explorer3dClass();
    public ExtensionsClass Extensions { get; set; } = new ExtensionsClass();
    public AssetFilters Filters { get; set; } = new AssetFilters();
    public DataBaseClass DataBase { get; set; } = new DataBaseClass();
    public MergeOptionsClass MergeOptions { get; set; } = new MergeOptionsClass();
    public InterfaceClass Interface { get; set; } = new InterfaceClass();
    public RelinkSettings Relink { get; set; } = new RelinkSettings();
    public IESClass IES { get; set; } = new IESClass();

    /// <summary>
    /// The generic loader creates, repairs or replaces the file as needed, so a missing or
    /// unreadable file still yields a settings object filled with defaults.
    /// </summary>
    public static Settings Load(string file)
    {
      return Load<Settings>(file, CONFIG_VERSION);
    }

    /// <summary>
    /// Load calls this only when the stored version differs from CONFIG_VERSION, passing the old
    /// number. The sole case matches CONFIG_VERSION itself and changes nothing, so a file with any
    /// other version is used as read and then restamped.
    /// </summary>
    protected override void UpdateSettings(int conFigVersion)
    {
      switch(conFigVersion)
      {
        case CONFIG_VERSION:
          break;
      }
    }

    /// <summary>
    /// The base class calls this after every load and before every save, so each rule here must
    /// give the same result when repeated. It only replaces blank or invalid values and leaves
    /// valid ones alone.
    /// </summary>
    protected override void InitializeIfNull(string configFile)
    {
      // A blank or whitespace-only name, as an empty DefaultMaterial element would give, falls
      // back to the same text as the property initializer.
      if(string.IsNullOrWhiteSpace(MergeOptions.DefaultMaterial))
      {
        MergeOptions.DefaultMaterial = "Default Material";
      }
      // default(MaterialViewType) names no member, and XmlSerializer refuses to write it.
      if(!Enum.IsDefined(typeof(MaterialViewType), Explorer.MaterialTreeViewType))
      {
        Explorer.MaterialTreeViewType = MaterialViewType.Details;
      }
      // Per-category dictionaries have no initializers and stay null when the file lacks them, so
      // this call is needed on every load, not just for new files.
      Explorer.InitializeIfNull();
      // Replaced only when null, so the categories read from the file keep their stored open
      // state.
      Interface.OpenOptionByCategory ??= new SerializableDictionary<AssetCategory, bool>();
      // Without this a brand-new object would be saved with Version 0, because Load writes its
      // first file before it stamps anything itself.
      Version = CONFIG_VERSION;
    }

    /// <summary>
    /// Token strings that appear inside path settings; ProxyPath's default and ExtractArchivePath
    /// spell out the same &lt;FilePath&gt; and &lt;FileName&gt; tokens as literals.
    /// </summary>
    public struct Paths
    {
      public const string ProjectFolder = "<ProjectFolder>";
      public const string Proxies = "<Proxies>";
      public const string Scene = "<Scene>";
      public const string FilePath = "<FilePath>";
      public const string FileName = "<FileName>";
      public const string TempDirectory = "<Temp>";
      public const string AssetType = "<Type>";
    }

    /// <summary>
    /// Stored per Renderer in MergeOptions.Proxy. IsDefault is get-only, so XmlSerializer never
    /// writes it; it is recomputed from Name, and a null, empty or whitespace Name counts as
    /// default.
    /// </summary>
    public struct ProxyData
    {
      public string Name;
      public int Index;
      public int PreviewType;
      public int NumElements;
      public bool IsDefault => string.IsNullOrWhiteSpace(Name);
    }

    [Serializable]
    public class FormSettingsClass
    {
      /// <summary>
      /// Starts at (200, 100), the same corner the FormLocation getter falls back to.
      /// </summary>
      private Point _formLocation = new Point(200, 100);
      public bool CheckMissingPaths { get; set; }
      public bool DisableDeleteKey { get; set; }
      public bool DisableDeleteFromMenu { get; set; }
      public List<int> SkipVersions { get; set; } = new List<int>();
      /// <summary>
      /// The getter builds the window rectangle from the stored corner and the current FormSize. If
      /// that rectangle neither lies inside nor overlaps any screen's working area, the field is
      /// reset to (200, 100). Example: corner (4000, 100) with size 1200×1200 on a single 1920×1080
      /// screen spans x 4000 to 5200, touches nothing and reads back as (200, 100). Since the field
      /// itself changes, the next save writes the corrected corner.
      /// </summary>
      public Point FormLocation
      {
        get
        {
          Rectangle formRectangle = new Rectangle(_formLocation, FormSize);
          if(!Screen.AllScreens.Any(scr => scr.WorkingArea.Contains(formRectangle) || scr.WorkingArea.IntersectsWith(formRectangle)))
          {
            _formLocation = new Point(200, 100);
          }

          return _formLocation;
        }
        set
        {
          _formLocation = value;
        }
      }
      /// <summary>
      /// Default 1200×1200; the FormLocation check reads this size, so a changed size can change
      /// whether a stored corner is kept.
      /// </summary>
      public Size FormSize { get; set; } = new Size(1200, 1200);
      public int CurrentPage { get; set; }
    }

    [Serializable]
    public class InterfaceClass
    {
      public bool ObjectPlacePanelVisible { get; set; }
      /// <summary>
      /// Made empty when the settings load if the file holds none (InitializeIfNull): a category
      /// without an entry has its option panel closed.
      /// </summary>
      public SerializableDictionary<AssetCategory, bool> OpenOptionByCategory { get; set; }
      public bool SetFileTypeFilter { get; set; }
      public bool ShowListViewToolTips { get; set; }
    }

    [Serializable]
    public class AssetListClass
    {
      public int ViewType { get; set; }
      public int ImageSize { get; set; }
      public bool OpenFindReplace { get; set; }
      public bool OpenMaxScenesList { get; set; }
      public int MaxScenesListWidth { get; set; }
      public bool OpenSearchCollect { get; set; }
      public SerializableDictionary<int, bool> AssetOptionPanels { get; set; }
    }

    [Serializable]
    public class Explorer3dClass
    {
      public bool AutoCollapse { get; set; }
      public bool FolderSingleClickOpen { get; set; }
      public bool RestoreExpandedFolders { get; set; }
      public bool RestoreLastFolder { get; set; }
      public bool UseSystemIcons { get; set; }
      public bool UseSharedColorsIcons { get; set; }
      public bool UseDescriptionTemplate { get; set; }
      public MaterialViewType MaterialTreeViewType { get; set; }
      public bool DisableMatInteractiveRendering { get; set; }
      public bool Disable3dInteractiveRendering { get; set; }
      public bool UseTeamWorkCachePath { get; set; }
      public string Cache { get; set; }
      public string SubstanceRender { get; set; }
      /// <summary>
      /// Like the other per-category dictionaries here, this stays null until the file supplies it
      /// or InitializeIfNull below creates it.
      /// </summary>
      public SerializableDictionary<AssetCategory, int> ImageSize { get; set; }
      public SerializableDictionary<AssetCategory, int> SortColumn { get; set; }
      public SerializableDictionary<AssetCategory, SortOrder> Sorting { get; set; }
      public SerializableDictionary<AssetCategory, int> ViewType { get; set; }
      public int Explorer3DTab { get; set; }
      public SerializableDictionary<AssetCategory, bool> OpenGallery { get; set; }
      public SerializableDictionary<AssetCategory, int> GalleryWidth { get; set; }
      public bool OpenExplorerPanel { get; set; }
      public int ExplorerSplitterDistance { get; set; }
      public SerializableDictionary<AssetCategory, int> ExplorerSplitterDistances { get; set; }
      public SerializableDictionary<AssetCategory, bool> OpenExplorerPanels { get; set; }
      public int StatusSplitSplitterDistance { get; set; }
      public SerializableDictionary<AssetCategory, int> CategorySplitterDistance { get; set; }
      public SerializableDictionary<AssetCategory, bool> OpenCategoryPanel { get; set; }
      public int ShowSubDirectoriesLevel { get; set; }
      public int ShowSubCategoriesLevel { get; set; }
      public bool CategoriesShowAnd { get; set; }
      public bool ColorPanelPinned { get; set; }
      public SerializableDictionary<AssetCategory, GalleryPanelType> GalleryPanel { get; set; }
      public SerializableDictionary<AssetCategory, int> GalleryColumns { get; set; }
      public CacheType CacheType { get; set; }
      public bool Gallery3dView { get; set; }
      public SearchSort SearchSortMode { get; set; }
      public DragDropDir DragDropDirectory { get; set; }
      public bool DragDropApplyToCategories { get; set; }
      public bool ShowUserCategories { get; set; }
      public bool ShowAiCategories { get; set; }
      public SortCategoriesType SortCategories { get; set; }
      public SortCategoriesType SortMaterials { get; set; }
      public SortCategoriesType SortColorLabels { get; set; }
      public bool FilterCategoriesByFullPath { get; set; }

      /// <summary>
      /// Every kind of asset gets the explorer's defaults where the file holds nothing for it: large previews
      /// (96 pixels) in the thumbnail view, sorted by name, the gallery closed (250 pixels wide when opened), the
      /// category panel open (150 pixels high), the folder and category trees open (200 pixels wide, as in the
      /// older settings files).
      /// </summary>
      internal void InitializeIfNull()
      {
        // Each dictionary is created once by ??= on the first pass and reused afterwards. It then
        // receives only the categories it lacks, so values read from the file survive and any
        // AssetCategory member without an entry gets one.
        foreach (AssetCategory category in Enum.GetValues(typeof(AssetCategory)))
        {
          Add(ImageSize ??= new SerializableDictionary<AssetCategory, int>(), category, 96);
          Add(SortColumn ??= new SerializableDictionary<AssetCategory, int>(), category, (int)Prinotix.Forms.ListColumnType.Name);
          Add(Sorting ??= new SerializableDictionary<AssetCategory, SortOrder>(), category, SortOrder.Ascending);
          Add(ViewType ??= new SerializableDictionary<AssetCategory, int>(), category, (int)Prinotix.Forms.ListViewType.Thumbnails);
          Add(OpenGallery ??= new SerializableDictionary<AssetCategory, bool>(), category, false);
          Add(GalleryWidth ??= new SerializableDictionary<AssetCategory, int>(), category, 250);
          Add(CategorySplitterDistance ??= new SerializableDictionary<AssetCategory, int>(), category, 150);
          Add(OpenCategoryPanel ??= new SerializableDictionary<AssetCategory, bool>(), category, true);
          Add(ExplorerSplitterDistances ??= new SerializableDictionary<AssetCategory, int>(), category, 200);
          Add(OpenExplorerPanels ??= new SerializableDictionary<AssetCategory, bool>(), category, true);
        }
        // These two are only made non-null and get no per-category entries, so a lookup for a
        // category can still find no key.
        GalleryPanel ??= new SerializableDictionary<AssetCategory, GalleryPanelType>();
        GalleryColumns ??= new SerializableDictionary<AssetCategory, int>();

        // Writes only when the key is absent, so it never overwrites a value loaded from the file.
        static void Add<T>(SerializableDictionary<AssetCategory, T> dictionary, AssetCategory key, T value)
        {
          if (!dictionary.ContainsKey(key))
            dictionary[key] = value;
        }
      }
    }

    [Serializable]
    public struct CategorySplitter
    {
      public AssetCategory Category { get; set; }
      public bool IsOpened { get; set; }
      public int DefaultDistance { get; set; }
    }

    [Serializable]
    public class ExternalFilesClass
    {
      public SerializableDictionary<string, bool> CollectExclude { get; set; }
      public SerializableDictionary<int, bool> StatusFilter { get; set; }
    }

    [Serializable]
    public class MergeOptionsClass
    {
      private string _proxyPath;
      public bool UseModifiers { get; set; }
      public bool SaveBitmapsWithMaterials { get; set; }
      public bool ProxyPlace { get; set; }
      /// <summary>
      /// An empty or whitespace path is replaced by the token default and stored back, so the
      /// property never reads as blank. Assigning null or "" simply restores the default on the
      /// next read. The separator comes from Path.DirectorySeparatorChar, giving
      /// "&lt;FilePath&gt;\&lt;FileName&gt;" on Windows.
      /// </summary>
      public string ProxyPath
      {
        get
        {
          if(string.IsNullOrWhiteSpace(_proxyPath))
          {
            _proxyPath = "<FilePath>" + Path.DirectorySeparatorChar + "<FileName>";
          }
          return _proxyPath;
        }
        set
        {
          _proxyPath = value;
        }
      }
      public bool FixTransformation { get; set; }
      public bool MergeActiveLayer { get; set; }
      public bool MergeRelinkModels { get; set; }
      public bool MergeRelinkMaterials { get; set; }
      public bool KeepHierarchy { get; set; }
      public TextureOptions Texture { get; set; } = new TextureOptions();
      public MatOverrideTexture OverrideTexture { get; set; } = new MatOverrideTexture();
      public bool SaveObjectTransformReset { get; set; }
      public bool MoveToDefaultLayer { get; set; }
      public bool RemoveUnusedLayers { get; set; }
      public ModelMerge ModelMerge { get; set; }
      public ExcludeOptions Exclude { get; set; } = new ExcludeOptions();
      public DropMenuOptions DropMenu { get; set; } = new DropMenuOptions();
      public bool UseIESbyRenderer { get; set; } = true;
      public bool ProxyFileUse { get; set; } = true;
      public bool MergeInstance { get; set; } = true;
      public bool MergeProxyInstance { get; set; } = true;
      public bool KeepSelection { get; set; } = true;
      public bool ResetPivotReplace { get; set; } = true;
      public bool PauseInteractiveIes { get; set; }
      public bool SaveObjectMaterialMaps { get; set; } = true;
      public bool SaveObjectClearUnusedAssets { get; set; } = true;
      public string AssetDirectory { get; set; } = string.Empty;
      public List<string> AssetDirectories { get; set; } = new List<string>();
      public int OpenFileInCurrent { get; set; }
      public Overwrite OverwriteFiles { get; set; } = Overwrite.Overwrite;
      public bool MakeScreenshot { get; set; } = true;
      public string DefaultFilename { get; set; } = string.Empty;
      public bool HideFormAfterMerge { get; set; } = true;
      public MaterialMerge MaterialMerge { get; set; } = MaterialMerge.AskUser;
      public int SceneMaterialMerge { get; set; } = 4;
      public MaterialMerge TextureMaterialMerge { get; set; } = MaterialMerge.AskUser;
      public string DefaultMaterial { get; set; } = "Default Material";
      public TemplateMatEnableClass TemplateMatEnable { get; set; } = new TemplateMatEnableClass();
      public bool PauseInteractiveMaterial { get; set; } = true;
      public bool PauseInteractiveModel { get; set; } = true;
      public SerializableDictionary<Renderer, ProxyData> Proxy { get; set; } = new SerializableDictionary<Renderer, ProxyData>();
      public bool DisplayAsBox { get; set; }
      /// <summary>
      /// Same token pair as ProxyPath's default, written with a literal backslash. This property
      /// has no getter fallback, so a blank value stays blank.
      /// </summary>
      public string ExtractArchivePath { get; set; } = "<FilePath>\\<FileName>";
      public ExtractPolicy ExtractArchivePolicy { get; set; } = ExtractPolicy.AskUser;

      public class DropMenuOptions
      {
        public bool OptionsExpanded { get; set; }
        public DropMenuMode Mode { get; set; } = DropMenuMode.Always;
        public bool ApplyExcludeFilters { get; set; } = true;
        public bool ShowPlacePaintDialog { get; set; } = true;
      }

      public class TextureOptions
      {
        public int UseRealWorld { get; set; } = -1;
        public float BitmapWidthRealWorld { get; set; } = 100;
        public float BitmapHeightRealWorld { get; set; } = 100;
        public float BitmapWidth { get; set; } = 1;
        public float BitmapHeight { get; set; } = 1;
        public bool BitmapProportions { get; set; }
        public string HdriMapClass { get; set; } = "Default";
        public decimal HdriRenderMult { get; set; } = 1;
        public int HdriMapType { get; set; } = 2;
      }

      public class ExcludeOptions
      {
        public bool ExcludEmptyGeometry { get; set; }
        public bool ExcludeHidden { get; set; } = true;
        public bool ExcludeShapes { get; set; } = true;
        public string PathToExcludeExpression { get; set; }
        public bool EnableExcludeExpression { get; set; } = true;
        public bool DisableOtherExcludeFilters { get; set; } = true;
      }
      /// <summary>
      /// BitmapWidth and BitmapHeight are views over two stored pairs. UseRealWorld picks
      /// OverrideWidthRealWorld/OverrideHeightRealWorld (default 100) or
      /// OverrideWidth/OverrideHeight (default 1). Reads turn anything below 0.01, zero and
      /// negatives included, into 1. Example: with UseRealWorld false and OverrideWidth 0.005,
      /// BitmapWidth reads as 1.
      /// </summary>
      public class MatOverrideTexture
      {
        public bool Enable { get; set; }
        public bool UseRealWorld { get; set; }
        public float BitmapWidth
        {
          get
          {
            float width = UseRealWorld ? OverrideWidthRealWorld : OverrideWidth;
            if(width < 0.01)
            {
              width = 1;
            }
            return width;
          }
          set
          {
            // Stores the raw value, unclamped, into whichever pair UseRealWorld selects at that
            // moment. Switching UseRealWorld later changes which number is read, and the other
            // pair keeps its own value.
            if(UseRealWorld)
            {
              OverrideWidthRealWorld = value;
            }
            else
            {
              OverrideWidth = value;
            }
          }
        }
        public float BitmapHeight
        {
          get
          {
            float height = UseRealWorld ? OverrideHeightRealWorld : OverrideHeight;
            if(height < 0.01)
            {
              height = 1;
            }
            return height;
          }
          set
          {
            if(UseRealWorld)
            {
              OverrideHeightRealWorld = value;
            }
            else
            {
              OverrideHeight = value;
            }
          }
        }
        public float OverrideWidthRealWorld { get; set; } = 100;
        public float OverrideHeightRealWorld { get; set; } = 100;
        public float OverrideWidth { get; set; } = 1;
        public float OverrideHeight { get; set; } = 1;
        public bool BitmapProportions { get; set; }
      }
    }

    [Serializable]
    public class ExtensionsClass
    {
      /// <summary>
      /// In the instances created here keys compare with OrdinalIgnoreCase, so ".FBX" and ".fbx"
      /// address one entry.
      /// </summary>
      public SerializableDictionary<string, bool> ModelsExtensions { get; set; } = new SerializableDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
      public SerializableDictionary<string, bool> MaterialClasses { get; set; } = new SerializableDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
    }

    [Serializable]
    public class TemplateMatEnableClass
    {
      public SerializableDictionary<string, bool> TemplateMatsEnable { get; set; } =
        new SerializableDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
    }

    [Serializable]
    public class AssetFilters
    {
      public List<int> ColorLabels { get; set; } = new List<int>();
      public FilterSettings.FilterHas Preview { get; set; } = FilterSettings.FilterHas.Any;
      public FilterSettings.FilterHas Description { get; set; } = FilterSettings.FilterHas.Any;
      /// <summary>
      /// XmlIgnore keeps this out of the file in both directions, so every load starts Categories
      /// at Disable.
      /// </summary>
      [XmlIgnore]
      public FilterSettings.FilterHas Categories { get; set; } = FilterSettings.FilterHas.Disable;
      public SerializableDictionary<int, bool> Versions { get; set; }
      public SerializableDictionary<string, bool> Renderers { get; set; }
      public int ColorFilterThreshold { get; set; } = 600;
      public int ColorFilterPercentage { get; set; } = 50;
      public int ColorFilterSearch { get; set; } = 1;
      public int ColorFilterLightness { get; set; } = 1;
      public List<string> CustomSearchColorPalette { get; set; } = new List<string>();
      public bool Enable { get; set; }
      public bool EnableFilterRenderer { get; set; }
      public bool EnableFilterVersion { get; set; }
      /// <summary>
      /// Also never stored, so every load starts it at false whatever was set before saving.
      /// </summary>
      [XmlIgnore]
      public bool EnableFilterColorLabels { get; set; }
      public bool CategoriesFilterAnd { get; set; }
      public int FindSimilarByImageTopK { get; set; } =100;
    }

    [Serializable]
    public class DataBaseClass
    {
      private string _sqlType = "SQLite";
      public string SQLType
      {
        get => _sqlType ?? "SQLite";
        set => _sqlType = value;
      }

      private string _host = "127.0.0.1";
      public string Host
      {
        get => _host ?? string.Empty;
        set => _host = value;
      }

      private string _port = "3306";
      public string Port
      {
        get => _port ?? string.Empty;
        set => _port = value;
      }

      private string _user = string.Empty;
      public string User
      {
        get => _user ?? string.Empty;
        set => _user = value;
      }

      private string _password = string.Empty;
      public string Password
      {
        get => _password ?? string.Empty;
        set => _password = value;
      }

      private string _backupDbPath = string.Empty;
      public string BackupDbPath
      {
        get => _backupDbPath ?? string.Empty;
        set => _backupDbPath = value;
      }

      public bool BackupDbEnable { get; set; } = true;
      public int BackupDbTime { get; set; } = 5;
      public int BackupDbStore { get; set; } = 10;
      public bool AllowAssetCacheUseForRelink { get; set; } = true;

      private string _sqLiteDirectory = string.Empty;
      public string SQLiteDirectory
      {
        get => _sqLiteDirectory ?? string.Empty;
        set => _sqLiteDirectory = value;
      }
      public bool ReadOnly { get; set; }
    }

    [Serializable]
    public class IESClass
    {
      /// <summary>
      /// The static Default* accessors expose these constants, and the instance initializers
      /// below start from them.
      /// </summary>
      private const double DEFAULT_DISTANCE = 0.22;
      private const double DEFAULT_BRIGHTNESS = 1.57;
      private const double DEFAULT_ZOOM = 1.14;
      private const int WHITE_COLOR_KELVIN = 6300;

      public static double DefaultBrightness => DEFAULT_BRIGHTNESS;
      public static double DefaultDistance => DEFAULT_DISTANCE;
      public static double DefaultZoom => DEFAULT_ZOOM;
      public static int DefaultKelvin => WHITE_COLOR_KELVIN;

      public bool RenderDiagramm { get; set; }
      public double Xangle { get; set; }
      public double Yangle { get; set; }
      public double Zangle { get; set; }
      /// <summary>
      /// These start from the same constants the static Default accessors return, so comparing an
      /// instance value with its Default accessor shows whether it still holds the default.
      /// </summary>
      public double Brightness { get; set; } = DEFAULT_BRIGHTNESS;
      public double Distance { get; set; } = DEFAULT_DISTANCE;
      public double Zoom { get; set; } = DEFAULT_ZOOM;
      public int Kelvin { get; set; } = WHITE_COLOR_KELVIN;
      public bool Exposive { get; set; } = true;
    }
  }
}
