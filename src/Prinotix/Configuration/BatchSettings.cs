using Prinotix.Classes.Extensions;
using Prinotix.Generic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Configuration
{
    /// <summary>
    /// Loaded through SettingsBase with CONFIG_VERSION; the version checks themselves sit in the
    /// base class.
    /// </summary>
    [Serializable]
    public class BatchSettings : SettingsBase, IPreferences
    {
        /// <summary>
        /// Passed to Load and to UpdateSettings; raise it together with upgrade code in
        /// UpdateSettings when the stored layout changes.
        /// </summary>
        private const int CONFIG_VERSION = 1;

        public static BatchSettings Load(string file)
        {
            BatchSettings settings = Load<BatchSettings>(file, CONFIG_VERSION);
            
            return settings;
        }


        public RelinkSettings Relink { get; set; }

        public Settings.FormSettingsClass FormSettings { get; set; }
        
        public PreferencesClass Preferences { get; set; }
        
        public SerializableDictionary<string, bool> ModelsExtensions { get; set; }
        
        
        public bool ProcessSubFolders { get; set; }
        
        public string PostOpenScript { get; set; }
        
        public bool PostOpenScriptEnable { get; set; }
        
        public SerializableDictionary<AssetCategory, bool> ProcessCategory { get; set; }
        
        public bool EnableRender { get; set; }
        
        public bool OverwriteExistingImages { get; set; }

        /// <summary>
        /// A new file, or one that lacks a section, gets that section empty (with its defaults),
        /// as the batch window reads every one of them.
        /// </summary>
        protected override void InitializeIfNull(string configFile)
        {
            Relink ??= new RelinkSettings();
            FormSettings ??= new Settings.FormSettingsClass();
            Preferences ??= new PreferencesClass();
            ModelsExtensions ??= new SerializableDictionary<string, bool>();
            ProcessCategory ??= new SerializableDictionary<AssetCategory, bool>();
        }
        protected override void UpdateSettings(int conFigVersion)
        {
        }
    }

    public class DataEventArgs<T> : EventArgs
    {
        public T Data { get; private set; }

        public DataEventArgs(T data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// The constructor fills defaults before the deserializer runs, so a loaded file replaces these
    /// values only where it holds entries.
    /// </summary>
    [Serializable]
    public class RelinkSettings
    {
        /// <summary>
        /// extensions setting for common used
        /// </summary>
        public HashSet<string>
        MostUsedExtensions { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// SortSettings is set here, so a new instance always starts with the five default sort
        /// rules.
        /// </summary>
        public RelinkSettings()
        {
            SortSettings = GetSortSettingsDefault();

            // Runs after the property initializer, so the set is always empty at this point and
            // the defaults are always applied.
            if (MostUsedExtensions == null || MostUsedExtensions.Count == 0)
            {
                MostUsedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    ".max", ".maxc", ".vrmesh", ".cgeo", ".cproxy", ".hdr"
                };
            }
            
            // FilterDirectories is already set by its initializer at this point, so no null check
            // on it is needed. "<FileName>" is lower-cased, so the stored token is "<filename>".
            if (FilterDirectories.MostUsed == null || FilterDirectories.MostUsed.Count == 0)
            {
                FilterDirectories.MostUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "map*","texture*","preview*", "<FileName>".ToLowerInvariant()
                };
            }
            
            
        }
        private string _archivePath = string.Empty;
        public string CollectPath
        {
            get
            {
                // Empty or whitespace values fall back to the "<FilePath>" token and are written
                // back, so the getter never returns blank.
                if (string.IsNullOrWhiteSpace(_collectPath))
                {
                    _collectPath = "<FilePath>";
                }
                return _collectPath;
            }
            set { _collectPath = value; }
        }
        private string _collectPath = "<FilePath>";
        public bool EnableCollect { get; set; }
        public bool EnableArchive { get; set; }
        public string ArchivePath
        {
            get
            {
                // Same fallback as CollectPath: a blank archive path becomes "<FilePath>".
                if (string.IsNullOrWhiteSpace(_archivePath))
                {
                    _archivePath = "<FilePath>";
                }
                return _archivePath;
            }
            set { _archivePath = value; }
        }

        public bool EnableFindReplace { get; set; }
        public bool UseMetadata { get; set; }
        public bool ProcessXref { get; set; } = true;
        public bool EnableRelocateLinks { get; set; }

        public enum FilterType
        {
            Exclude,
            Include,
            // The asset tracking window's name: only the listed ones.
            Filter = Include
        }

        public FilterType ExcludeCollectType { get; set; }
        public bool DisableExcludeCollectExtensions { get; set; }
        public FilterType ExcludeReplaceType { get; set; }
        public bool DisableExcludeReplacextensions { get; set; }
        public SerializableDictionary<SortData, bool> SortSettings { get; set; }
        /// <summary>
        /// Keeps only enabled entries that have both an asset type and a directory, so a
        /// half-filled row in the settings is skipped. Returns a new dictionary, so SortSettings is
        /// not changed.
        /// </summary>
        public SerializableDictionary<SortData, bool> GetActiveSortSettings()
        {
            var activeSortData = SortSettings
                .Where(item => item.Value && !string.IsNullOrWhiteSpace(item.Key.AssetType) && !string.IsNullOrWhiteSpace(item.Key.Directory));

            SerializableDictionary<SortData, bool> sortSettingsActive = new SerializableDictionary<SortData, bool>();
            foreach (var item in activeSortData)
            {
                sortSettingsActive.Add(item.Key, item.Value);
            }

            return sortSettingsActive;
        }
        /// <summary>
        /// Five rules, all enabled, one folder per category. Each asset token maps to a folder of
        /// the same name without angle brackets.
        /// </summary>
        public SerializableDictionary<SortData, bool> GetSortSettingsDefault()
        {

            SerializableDictionary<SortData, bool> sortSettings = new SerializableDictionary<SortData, bool>();

            sortSettings.Add(new SortData()
            {
                AssetType = "<proxies>",
                Directory = "proxies"
            }, true);
            sortSettings.Add(new SortData()
            {
                AssetType = "<scenes>",
                Directory = "scenes"
            }, true);
            sortSettings.Add(new SortData()
            {
                AssetType = "<photometric>",
                Directory = "photometric"
            }, true);
            sortSettings.Add(new SortData()
            {
                AssetType = "<bitmaps>",
                Directory = "bitmaps"
            }, true);
            sortSettings.Add(new SortData()
            {
                AssetType = "<other>",
                Directory = "other"
            }, true);
            

            return sortSettings;
        }
        public bool EnableSortModels { get; set; }
        public bool EnableSortMaterials { get; set; }
        public string FindText { get; set; } = string.Empty;
        public string ReplaceText { get; set; } = string.Empty;
        public bool FindReplaceIgnoreCase { get; set; } = true;
        public List<string> ExcludeCollectExtensions { get; set; } = new List<string>();
        public List<string> ExcludeReplaceExtensions { get; set; } = new List<string>();
        /// <summary>
        /// Relocation needs both flags, so clearing EnableSearchRelink disables it even when
        /// EnableRelocateLinks is set.
        /// </summary>
        public bool AllowRelocateLinks()
        {
            return EnableRelocateLinks && EnableSearchRelink;
        }
        /// <summary>
        /// Keys ignore case, so "C:\Maps" and "c:\maps" are the same search folder.
        /// </summary>
        public SerializableDictionary<string, bool>
        SearchDirs { get; 
            set; } = new SerializableDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public bool SearchInSubDirs { get; set; } = true;
        public bool AutoSearch { get; set; } = true;
        public DirectoriesFilter FilterDirectories { get; set; } = new DirectoriesFilter();
        public bool EnableAssetTracking { get; set; } = true;
        public bool EnableSearchRelink { get; set; } = true;
        public BackupClass Backup { get; set; } = new BackupClass();


        public Dictionary<string, bool> GetSearchDirs()
        {
            return SearchDirs;
        }

        /// <summary>
        /// A directory not in the dictionary counts as disabled, and the lookup ignores case.
        /// </summary>
        public bool IsSearchDirEnabled(string directory)
        {
            return SearchDirs.ContainsKey(directory) && SearchDirs[directory];
        }
        public Prinotix.Settings.DuplicateFileCollect DuplicateFileCollect { get; set; } = Prinotix.Settings.DuplicateFileCollect.DisplayFileCompareDialog;
        public string CollectSubFolder { get; set; } = "<FileName>";

        public bool AllowAssetCacheUseForRelink { get; set; } = true;

        public class BackupClass
        {
            private const string defaultPath = @"<autoback>/Relink-Backup";

            public bool IncBackup { get; set; }
            public bool Enable { get; set; } = true;
            public int MaxBackups { get; set; } = 20;
            public string Path { get; set; } = defaultPath;

            /// <summary>
            /// Compares the trailing folder name after removing trailing separators. A missing
            /// suffix is appended to Path with no separator and is kept in Path, so "D:\bak"
            /// becomes "D:\bakRelink-Backup".
            /// </summary>
            public string GetFullPath()
            {
                string basePath = Path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                if (!basePath.EndsIgnoreCase(@"Relink-Backup"))
                {
                    Path += @"Relink-Backup";
                }
                return Path;
            }

            public static string GetDefaultPath()
            {
                return defaultPath;
            }
        }

        /// <summary>
        /// Equals is not overridden, so the default struct equality compares both fields while the
        /// hash uses only AssetType. Two rules for one type with different folders are therefore
        /// distinct dictionary keys.
        /// </summary>
        public struct SortData
        {
            public string AssetType { get; set; }
            public string Directory { get; set; }

            public override string ToString()
            {
                return $"{AssetType}: {Directory}";
            }

            public override int GetHashCode()
            {
                // The hash ignores case and treats a null AssetType as an empty string.
                return AssetType?.ToUpperInvariant().GetHashCode() ?? "".GetHashCode();
            }
            
        }
        [Serializable]
        public class DirectoriesFilter
        {
            public bool Disable { get; set; }
            public FilterType FilterType { get; set; } = FilterType.Include;
            public HashSet<string> Filters { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> MostUsed { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
