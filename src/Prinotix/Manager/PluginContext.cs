/*
 * Keeps one cached context per plugin value, built on the first Get, holding that plugin's paths,
 * configuration, database type and database. Building a context first adds the assemblies bin
 * folder to the DLL search path and to the process PATH. It then loads the configuration, applies
 * and deletes the one-shot install values from the common settings ini, picks the database type,
 * and fills the models extension lists. When the install flag was set, it also migrates model
 * metadata. Get re-checks the SQLite file on every call, and static members share the
 * clipboard/drag data object and a cached material icon shell across all contexts.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Prinotix.Settings;
using Prinotix.Shared;
using VelroRen.Core.Connectors;
using VelroRen.Core.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DragData = Prinotix.Forms.ShellControls.DragData;
using ShellData = Prinotix.IO.ShellData;

namespace Prinotix.Manager
{
    /// <summary>
    /// The constructor is private, so instances come only from Get, which stores one per Plugin
    /// value in CommonPropertiesList for the life of the process.
    /// </summary>
    public class PluginContext
    {

        /// <summary>
        /// Cache behind MaterialShell; GetShell replaces it only when the icon path changes and the
        /// new file exists.
        /// </summary>
        private static ShellData _matShell;
        private const string PATH_ENVIRONMENT_VARIABLE = "PATH";
        /// <summary>
        /// Windows API import used by AddEnvironmentPaths; since SetLastError is set, a false
        /// result leaves its error code readable as the last Win32 error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetDllDirectory(string lpPathName);
        /// <summary>
        /// Adapts a StringCollection, whose enumerator is the non-generic StringEnumerator, to
        /// IEnumerable&lt;string&gt; so it can feed a List&lt;string&gt; constructor and LINQ, as
        /// the DataObject getter does with the clipboard file list.
        /// </summary>
        public class StringCollectionEnumerable : IEnumerable<string>
        {
            private readonly StringCollection _underlyingCollection;

            public StringCollectionEnumerable(StringCollection underlyingCollection)
            {
                _underlyingCollection = underlyingCollection;
            }

            public IEnumerator<string> GetEnumerator()
            {
                return new StringEnumeratorWrapper(_underlyingCollection.GetEnumerator());
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Forwards Current, MoveNext and Reset to the wrapped StringEnumerator; Dispose has
        /// nothing to release.
        /// </summary>
        private class StringEnumeratorWrapper : IEnumerator<string>
        {
            private readonly StringEnumerator _underlyingEnumerator;
            public StringEnumeratorWrapper(StringEnumerator underlyingEnumerator)
            {
                _underlyingEnumerator = underlyingEnumerator;
            }

            public string Current
            {
                get { return _underlyingEnumerator.Current; }
            }

            public void Dispose()
            {
                // No disposable resources to clean up
            }

            object IEnumerator.Current
            {
                get { return _underlyingEnumerator.Current; }
            }

            public bool MoveNext()
            {
                return _underlyingEnumerator.MoveNext();
            }

            public void Reset()
            {
                _underlyingEnumerator.Reset();
            }
        }
        /// <summary>
        /// Read by EnsureSqliteFileAlive to decide whether the SQLite file check applies; only code
        /// inside the assembly can assign it or DataBase.
        /// </summary>
        public SQLType SQLType { get; internal set; }
        public TreeDataBase DataBase { get; internal set; }

        // update auto install settings
        private void UpdateAutoInstallSettings()
        {
            // Runs only when the ini file exists and install/update is true, so a normal start
            // returns here with nothing changed.
            string iniFile = Paths.CommonSettingsIniFile;
            if (File.Exists(iniFile) == false)
            {
                return;
            }
            if (IniSettings.GetIniSettingType<bool>(iniFile, "install", "update", false) == false)
            {
                return;
            }

            bool boolValue;
            // Each value is copied only when its key is present, so keys the ini omits leave
            // Config as it was; UseDeleteKey is inverted, e.g. UseDeleteKey=true gives
            // DisableDeleteKey=false.
            if (IniSettings.HasIniSetting(iniFile, "install", "UseDeleteKey") == true)
            {
                boolValue = IniSettings.GetIniSettingType<bool>(iniFile, "install", "UseDeleteKey", true);
                Config.FormSettings.DisableDeleteKey = !boolValue;
            }

            if (IniSettings.HasIniSetting(iniFile, "install", "MergeRelinkModels") == true)
            {
                boolValue = IniSettings.GetIniSettingType<bool>(iniFile, "install", "MergeRelinkModels", true);
                Config.MergeOptions.MergeRelinkModels = boolValue;
            }

            if (IniSettings.HasIniSetting(iniFile, "install", "MergeRelinkMaterials") == true)
            {
                boolValue = IniSettings.GetIniSettingType<bool>(iniFile, "install", "MergeRelinkMaterials", true);
                Config.MergeOptions.MergeRelinkMaterials = boolValue;
            }

            #region update database settings
            // hasAutoDBConnect turns true when the ini holds SQLType or Host; Port, User and
            // Password are read only alongside Host, so a DataBase section with only Port changes
            // nothing.
            bool hasAutoDBConnect = false;
            if (IniSettings.HasIniSetting(iniFile, "DataBase", "SQLType") == true)
            {
                Config.DataBase.SQLType = IniSettings.GetIniSetting(iniFile, "DataBase", "SQLType", "");
                hasAutoDBConnect = true;
            }
            if (IniSettings.HasIniSetting(iniFile, "DataBase", "Host") == true)
            {
                Config.DataBase.Host = IniSettings.GetIniSetting(iniFile, "DataBase", "Host", "");
                if (IniSettings.HasIniSetting(iniFile, "DataBase", "Port") == true)
                {
                    Config.DataBase.Port = IniSettings.GetIniSetting(iniFile, "DataBase", "Port", "");
                }
                if (IniSettings.HasIniSetting(iniFile, "DataBase", "User") == true)
                {
                    Config.DataBase.User = IniSettings.GetIniSetting(iniFile, "DataBase", "User", "");
                }
                if (IniSettings.HasIniSetting(iniFile, "DataBase", "Password") == true)
                {
                    Config.DataBase.Password = IniSettings.GetIniSetting(iniFile, "DataBase", "Password", "");
                }
                hasAutoDBConnect = true;
            }

            // The DataBase section is removed only after Save succeeds; if Save throws, the error
            // is logged, that section stays in the ini, and the install section is still deleted
            // below.
            if (hasAutoDBConnect == true)
            {
                try
                {
                    Config.Save();
                    IniSettings.DelIniSetting(iniFile, "DataBase");
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, "[AutoInstall] Failed to save the database settings");
                }
            }
            #endregion
            // Deleting install clears the update flag, so the next start returns at the first
            // check; the constructor reads that flag before calling this method for that reason.
            IniSettings.DelIniSetting(iniFile, "install");
        }

        /// <summary>
        /// Handler run before a database update: backs up the DbService that raised it, passing
        /// true in the slot BackUpCurrentDataBase fills from forceBackup; a sender that is not a
        /// DbService passes null.
        /// </summary>
        internal void DataBase_BeforeUpdateDataBase(object sender, EventArgs e)
        {
            DbService db = sender as DbService;
            // backup database
            DataBaseSettings.BackUpDataBase(this, db, true, false);
        }
        /// <summary>
        /// Order matters: Paths is built first because the environment paths and Configuration come
        /// from it, and the install flag is read before UpdateAutoInstallSettings deletes it.
        /// </summary>
        private PluginContext(Plugin plugin)
        {
            this.Plugin = plugin;
            this.Paths = new PluginPaths(plugin, MaxScript.MaxVersion);
            UpdateEnvironmentPaths();
            this.Config = new Configuration(Paths, plugin);
            
            // DataBase wait 할 수 있게 modal
            string content = "Updating database... \nIt’s usually faster, but if you have a large database, it could take 10 to 20 minutes.\nPlease hang tight and do not close the application or interrupt the process.";
            DatabaseUpdateProgress.Initialize(content);


            bool installed = false;
            // For Plugin.Unknown no install values are read and no database type is chosen here,
            // so installed stays false and no metadata migration runs.
            if (this.Plugin != Plugin.Unknown)
            {
                installed = IniSettings.GetIniSettingType<bool>(Paths.CommonSettingsIniFile, "install", "update", false);
                UpdateAutoInstallSettings();
                SQLType sqlType;
                // The configured text is parsed case-insensitively, so "sqlite" gives SQLite; text
                // naming no SQLType member also falls back to SQLite.
                if (Enum.TryParse<SQLType>(this.Config.DataBase.SQLType, true, out sqlType) == false)
                {
                    sqlType = SQLType.SQLite;
                }
                DataBaseSettings.ChangeDataBaseType(this, sqlType, false);
            }

            // Texture exclusions are reset to an empty, case-insensitive map each time a context
            // is built, before the models extensions are filled.
            ExtensionsManager.TexturesExcludeExtensions = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            InitModelsExtensions();
            ExtensionsManager.RebuildThumbExtensions();
            Prinotix.Manager.Thumbnail.IesRender.UpdatePaths();
            // Runs after the database type has been set, so UpdateModelsMeta can reach a
            // DbService.
            if (installed)
            {
                UpdateModelsMeta();
            }
        }

        /// <summary>
        /// After an install, the comments and tags that the models of the catalogue's folders keep in .dsk sidecars
        /// (the previous versions' store) go into the models and the catalogue, the tags below the tag "Tags".
        /// </summary>
        private void UpdateModelsMeta()
        {
            // Returns without work when neither a database nor its service is available.
            DbService db = DataBase?.GetDbService();
            if (db == null)
            {
                return;
            }
            // Only Models categories of DirectoryType.Directory are read; each row's Path column
            // becomes one directory for the migration, and a non-string value becomes null through
            // the as cast.
            using (System.Data.DataTable folders = db.GetAllCategories(VelroRen.Core.Types.DbCategory.Models, new[] { VelroRen.Core.Types.DirectoryType.Directory }))
            {
                var directories = folders.Rows.Cast<System.Data.DataRow>().Select(row => row[VelroRen.Core.Types.Column.Path.ToString()] as string).ToArray();
                Prinotix.Configuration.Update.UpdateModelsMeta.CommentsAndTags.Run(directories, db, Prinotix.Update.IO.MetaData.Meta.Tags.ToString());
            }
        }

        /// <summary>
        /// Builds the full and enabled models extension lists and publishes both to
        /// ExtensionsManager. Batch settings supply their map as is, while other settings get the
        /// defaults merged in first. Example: saved {max: true, fbx: false} gives full = registered
        /// + max + fbx + proxy extensions, and enabled = max.
        /// </summary>
        private void InitModelsExtensions()
        {
            List<string> allExtensions = new List<string>(ExtensionsManager.AllModelsExtensions);
            List<string> enabledExtensions = new List<string>();

            Dictionary<string, bool> savedExtensions = null;
            try
            {
                // A settings read that throws is logged, and savedExtensions stays null, as if
                // nothing were saved.
                BatchSettings batchSettings = Config.GetSettings() as BatchSettings;
                if (batchSettings != null)
                {
                    savedExtensions = batchSettings.ModelsExtensions;
                }
                else
                {
                    savedExtensions = Config.Extensions.GetExtensions(AssetCategory.Models);
                    if (savedExtensions != null)
                    {
                        MergeDefaultModelsExtensions(savedExtensions);
                    }
                }
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, "[ModelsFilter] Failed to read models extensions from settings");
            }

            // A null or empty map counts as no saved extensions; blank keys are skipped while
            // copying.
            bool hasSavedExtensions = savedExtensions != null && savedExtensions.Count > 0;
            if (hasSavedExtensions == true)
            {
                foreach (var saved in savedExtensions)
                {
                    if (string.IsNullOrWhiteSpace(saved.Key) == true)
                    {
                        continue;
                    }
                    allExtensions.AddUnique(saved.Key, true);
                    if (saved.Value == true)
                    {
                        enabledExtensions.AddUnique(saved.Key, true);
                    }
                }
            }

            try
            {
                // Proxy extensions join only the full list, unless nothing was saved, in which
                // case the whole list, proxies included, is enabled below.
                allExtensions.AddUnique(PluginManager.ProxyExtensions, true);
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, "[ModelsFilter] Failed to get proxy extensions");
            }

            if (hasSavedExtensions == false)
            {
                // Old config without ModelsExtensions: default to all registered extensions.
                enabledExtensions.AddUnique(allExtensions, true);
            }
            else if (enabledExtensions.Count == 0)
            {
                // Count here is the saved map's size, blank keys included.
                Proxy.Logging.Instance.Warn(string.Format("[ModelsFilter] All {0} models extensions are disabled in settings - models panel shows no files while the file type filter is on", savedExtensions.Count));
            }

            // Both are static, so the most recently built context decides the lists for every
            // plugin.
            ExtensionsManager.AllModelsExtensions = allExtensions;
            ExtensionsManager.ModelsExtensions = enabledExtensions;
            Proxy.Logging.Instance.Info(string.Format("[ModelsFilter] Enabled models extensions: {0} of {1} ({2})", enabledExtensions.Count, allExtensions.Count, string.Join(", ", enabledExtensions)));
        }

        /// <summary>
        /// Adds each default extension missing from the saved map as enabled, writing into the
        /// dictionary passed in so the caller sees the additions. Config is saved only when at
        /// least one key was added, and failures are logged, not thrown.
        /// </summary>
        private void MergeDefaultModelsExtensions(Dictionary<string, bool> modelExtensions)
        {
            List<string> defaultExtensions;
            try
            {
                defaultExtensions = ExtensionsManager.GetDefaultModelsExtensions(false);
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, "[ModelsFilter] Failed to get default models extensions");
                return;
            }

            bool changed = false;
            foreach (string ext in defaultExtensions)
            {
                // ContainsKey uses the map's own comparer, so whether a case variant counts as
                // present depends on how the settings built the map.
                if (modelExtensions.ContainsKey(ext) == false)
                {
                    modelExtensions[ext] = true;
                    changed = true;
                }
            }

            if (changed == false)
            {
                return;
            }

            try
            {
                Config.Save();
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, "[ModelsFilter] Failed to save default models extensions");
            }
        }

        /// <summary>
        /// Replaces Config with one freshly read for the same paths and plugin; code that kept the
        /// old Config object keeps the old values.
        /// </summary>
        public void ReloadSetting()
        {
            this.Config = new Configuration(Paths, this.Plugin);
        }

        /// <summary>
        /// Created on first access and never cleared, so a context, once built, stays cached.
        /// </summary>
        private static Dictionary<Plugin, PluginContext> CommonPropertiesList
        {
            get
            {
                if (_commonPropertiesList == null)
                {
                    _commonPropertiesList = new Dictionary<Plugin, PluginContext>();
                }
                return _commonPropertiesList;
            }
        }

        /// <summary>
        /// Builds the context on the first request for a plugin and reuses it afterwards,
        /// re-checking the SQLite file on every call; Plugin.None throws instead of building
        /// anything.
        /// </summary>
        public static PluginContext Get(Plugin plugin)
        {
            if (plugin == Plugin.None)
            {
                throw new NullReferenceException("Product.Plugin");
            }
            if (CommonPropertiesList.ContainsKey(plugin) == false)
            {
                var commonPropertiesClient = new PluginContext(plugin);
                CommonPropertiesList[plugin] = commonPropertiesClient;
            }
            PluginContext result = CommonPropertiesList[plugin];
            result.EnsureSqliteFileAlive();
            return result;
        }

        /// <summary>
        /// Lookup with no side effects: nothing is built and no SQLite check runs; Plugin.None or a
        /// plugin not yet built yields null.
        /// </summary>
        public static PluginContext GetExisting(Plugin plugin)
        {
            if (plugin == Plugin.None)
            {
                return null;
            }
            PluginContext result;
            if (CommonPropertiesList.TryGetValue(plugin, out result) == false)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Acts only when the context uses SQLite with a SQLiteConnector whose DatabasePath file is
        /// gone; the switch to SQLite is then run again.
        /// </summary>
        private void EnsureSqliteFileAlive()
        {
            if (SQLType != SQLType.SQLite)
            {
                return;
            }
            var sqlite = this.DataBase?.GetDbService()?.DbConnector as SQLiteConnector;
            if (sqlite == null)
            {
                return;
            }

            if (File.Exists(sqlite.DatabasePath) == true)
            {
                return;
            }

            DataBaseSettings.ChangeDataBaseType(this, SQLType.SQLite, false);
        }

        /// <summary>
        /// <para>Add a path "max/Plugin/Assemblies/$maxVer/Bin" to environment variable "PATH"</para>
        /// <para>Do not consider invalid paths</para>
        /// <para>어셈블리 사용 전에 dll 경로를 셋팅해야 여기서 추가된 경로에서 dll을 참조 할 수 있음</para>
        /// </summary>
        public void UpdateEnvironmentPaths()
        {
            // AddEnvironmentPaths leaves PATH alone when it already contains this bin path.
            AddEnvironmentPaths(AssetPath.Combine(this.Paths.AssembliesRoot, "bin"));
        }


        public Plugin Plugin { get; private set; }

        public PluginPaths Paths { get; private set; }

        public Configuration Config { get; private set; }

        private static Dictionary<Plugin, PluginContext> _commonPropertiesList;

        /// <summary>
        /// Shared across contexts: _dataObjectFromClipboard is true when the getter built
        /// _dataObject from the clipboard, and false when it came through the setter.
        /// </summary>
        private static IDataObject _dataObject;
        private static bool _dataObjectFromClipboard;
        /// <summary>
        /// Returns the last assigned object while it holds DragData. Otherwise it rebuilds from the
        /// clipboard file drop list, and with no file drop, or when reading throws, returns the
        /// last object or a new empty one.
        /// </summary>
        public static IDataObject DataObject
        {
            get
            {
                // 마지막으로 DataObject 생성한 것이 현재 ShellTreeview를 사용하면 그걸 리턴
                if (_dataObject != null && _dataObjectFromClipboard == false && _dataObject.GetDataPresent(typeof(DragData)) == true)
                {
                    // shell dragdrop button flicker
                    return _dataObject;
                }
                
                // 뷰어/탐색기에서 직접 복사한 경우
                try
                {
                    // UI Thread가 아니라서 아래처럼 시도해도 OLE Error가 발생할 수 있다. 다만 catch에서 걸러지도록
                    if (Clipboard.ContainsData(DataFormats.FileDrop) == true)
                    {

                        StringCollection listCopy = Clipboard.GetFileDropList();
                        List<string> fileCopy = new List<string>(new StringCollectionEnumerable(listCopy));
                        // Only existing files count as assets; when none exist, the first existing
                        // directory is used instead, giving a folder-only DragData.
                        string[] assets = fileCopy.Where(File.Exists).ToArray();
                        // effect starts at None, and anything other than Move counts as copy, so a
                        // clipboard with no preferred effect is treated as copy and gets a copy
                        // drop-effect stream.
                        var effect = DragDropEffects.None;
                        DragDropData.GetPreferredEffect(Clipboard.GetDataObject(), ref effect);
                        bool isCopy = effect != DragDropEffects.Move;
                        MemoryStream dropEffect = null;
                        if (isCopy == true)
                        {
                            dropEffect = DragDropData.GetDropEffectStream(isCopy);
                        }

                        if (assets.Length > 0)
                        {
                            // The first file's folder stands for all of them, e.g. copying
                            // C:\a\x.max and D:\b\y.max gives a DragData rooted at C:\a holding
                            // both items.
                            string dir = AssetPath.GetDirectoryName(assets[0]);

                            List<ListViewItem> tempList = new List<ListViewItem>();

                            foreach (var item in assets)
                            {
                                tempList.Add(new ShellControls.ShellListItem(item));
                            }
                            DragData dragData = new DragData(new ShellControls.SystemFolder(dir), tempList, true);
                            _dataObject = new DataObject();
                            _dataObjectFromClipboard = true;

                            // 원본이 메모리에서 release된 경우 오류 발생
                            _dataObject.SetData(dragData);
                            if (dropEffect != null)
                            {
                                _dataObject.SetData("Preferred DropEffect", dropEffect);
                            }
                        }
                        else
                        {
                            // 폴더가 경우
                            string dir = fileCopy.FirstOrDefault(file => AssetDirectory.Exists(file));
                            if (string.IsNullOrWhiteSpace(dir) == false)
                            {
                                DragData dragData = new DragData(new ShellControls.SystemFolder(dir), null, true);
                                _dataObject = new DataObject();
                                _dataObjectFromClipboard = true;

                                _dataObject.SetData(dragData);
                                // Besides the DragData, every existing directory on the clipboard
                                // is set as FileDrop, not only the one that became the root.
                                assets = fileCopy.Where(file => AssetDirectory.Exists(file)).ToArray();
                                _dataObject.SetData(DataFormats.FileDrop, assets);
                                if (dropEffect != null)
                                {
                                    _dataObject.SetData("Preferred DropEffect", dropEffect);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // An earlier clipboard build is returned as it was when the clipboard now has no
                // file drop or reading failed.
                return _dataObject ?? new DataObject();
            }
            set
            {
                // Marks the value as not from the clipboard, so the getter returns it directly
                // while it holds DragData.
                _dataObject = value;
                _dataObjectFromClipboard = false;
            }
        }

        /// <summary>
        /// Shell data for matIcon.mat in the default icons folder; null until that file exists.
        /// </summary>
        public static ShellData MaterialShell
        {
            get
            {
                string iconFile = AssetPath.Combine(PluginPaths.DefaultIconsPath, "matIcon.mat");
                return GetShell(ref _matShell, iconFile);
            }
        }

        /// <summary>
        /// Rebuilds only when nothing is cached or the cached ParsingName differs from iconFile
        /// (ordinal compare) and the file exists; otherwise the old shell, or null, is returned.
        /// </summary>
        private static ShellData GetShell(ref ShellData iconShell, string iconFile)
        {
            if (iconShell == null || iconShell.ParsingName.Equals(iconFile) == false)
            {
                if (File.Exists(iconFile) == true)
                {
                    iconShell = new ShellData(iconFile);
                }
            }
            return iconShell;
        }

        /// <summary>
        /// On Windows, sets the DLL directory (each SetDllDirectory call replaces the previous one)
        /// and appends newPath to PATH, e.g. "C:\x" becomes "C:\x;" + newPath. The presence check
        /// is a case-insensitive substring match.
        /// </summary>
        private static void AddEnvironmentPaths(string newPath)
        {
            // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setdlldirectorya
            // 이 함수는 프로세스의 기본 DLL 검색 경로에 대한 현재 세트에 디렉터리를 추가합니다. 
            // 이 함수는 DLL 로드 순서를 변경하려고 하기 때문에 중요합니다.
            // kernel32 is there on Windows only; elsewhere the PATH below is the search path.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetDllDirectory(newPath);
            // https://learn.microsoft.com/en-us/windows/win32/dlls/dynamic-link-library-search-order#search-order-for-desktop-applications
            // 1. 현재 디렉터리에서 DLL을 명시적으로 로드하는 애플리케이션의 디렉터리.
            // 2. SetDllDirectory 함수를 호출하여 설정한 디렉터리.
            // 3. 16비트 시스템 디렉터리.
            // 4. GetSystemDirectory 함수의 경로.
            // 5. 32비트 애플리케이션의 경우 GetWindowsDirectory 함수의 경로.
            // 6. 현재 디렉터리.
            // 7. PATH 환경 변수에 나열된 디렉터리.

            string existing = Environment.GetEnvironmentVariable(PATH_ENVIRONMENT_VARIABLE) ?? string.Empty;
            if (existing.IndexOf(newPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }
            string newValue = existing + System.IO.Path.PathSeparator + newPath;
            // The two-argument overload changes only this process's environment and the child
            // processes it starts later.
            Environment.SetEnvironmentVariable(PATH_ENVIRONMENT_VARIABLE, newValue);
        }


        /// <summary>
        /// Backs up the current database service, passing forceBackup through; DataBase must be set
        /// before this is called.
        /// </summary>
        public void BackUpCurrentDataBase(bool forceBackup = false)
        {
            DataBaseSettings.BackUpDataBase(this, this.DataBase.GetDbService(), forceBackup, false);
        }
    }
}
