/*
 * Computes the folders and files a Prinotix plug-in uses for one 3ds Max version. The settings,
 * log, debug, backup, config and database paths all derive from the settings root fixed in the
 * constructor, and a second root points to the installed plug-in folder. The cache location is
 * static, so every instance shares it. Cache falls back to a folder under local application data
 * until SetPathToCache checks and stores another one. The Ies and Materials subfolders follow
 * whichever cache is current, and CreateCacheDirectory creates them under Cache as it stands when
 * called.
 */
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Prinotix.Shared
{
    using Prinotix.Manager.Localization.Properties;
    using static System.Environment;
    using static System.IO.Path;
    public class PluginPaths
    {
        #region Fields
        // Built with the platform's separator: the AI models under it are opened by native code,
        // which does not map backslashes as Mono's MONO_IOMAP does.
        private static readonly string appDataFolder = Combine(GetFolderPath(SpecialFolder.LocalApplicationData), "Prinotix") + DirectorySeparatorChar;
        public static readonly string AppDataFolder = appDataFolder;
        /// <summary>
        /// Blank until SetDataBasePath receives a non-blank path; while it is blank, DataBasePath
        /// uses the Settings folder.
        /// </summary>
        private string _dataBasePath;
        /// <summary>
        /// Static, so all instances share one cache path even though SetPathToCache is an instance
        /// method; while blank, Cache falls back to DefaultCache.
        /// </summary>
        private static string _cache;
        public readonly Product.Plugin Plugin;
        public readonly string SettingsRoot;
        public readonly string AssembliesRoot;
        #endregion

        #region Constructor
        /// <summary>
        /// Fixes both roots once; every path property below rebuilds from them on each read, so all
        /// of them agree with the plug-in and version given here.
        /// </summary>
        public PluginPaths(Product.Plugin plugin, int maxVersion)
        {
            SettingsRoot = GetSettingsRoot(plugin, maxVersion);
            AssembliesRoot = GetAssembliesRoot(plugin, maxVersion);
            Plugin = plugin;
        }
        #endregion

        #region Methods static
        /// <summary>
        /// For plug-in name N and version 2024 this gives
        /// CommonApplicationData\Autodesk\ApplicationPlugins\Prinotix N 3ds Max 2024, followed by
        /// the separator.
        /// </summary>
        public static string GetAssembliesRoot(Product.Plugin plugin, int maxVersion)
        {
            // Built with the platform's separator: programs of the plug-in's folder are started from it
            // (bin/AssetViewer.exe), and starting a program does not map backslashes as MONO_IOMAP does.
            return Combine(GetFolderPath(SpecialFolder.CommonApplicationData), "Autodesk", "ApplicationPlugins", string.Format("Prinotix {0} 3ds Max {1}", Product.GetName(plugin), maxVersion)) + DirectorySeparatorChar;
        }

        public static string GetSettingsRoot(Product.Plugin plugin, int maxVersion)
        {
            // Uses the enum name rather than Product.GetName: BatchRender with version 2024 gives
            // AppDataFolder plus BatchRender\3ds Max 2024\, ending in a backslash.
            return Combine(AppDataFolder, string.Format("{0}\\3ds Max {1}\\", plugin, maxVersion));
        }
        #endregion
        #region Properties readonly
        public string Settings
        {
            get
            {
                return Combine(SettingsRoot, "Settings");
            }
        }
        public string Logs
        {
            get
            {
                // Trimming the final backslash lets GetDirectoryName drop the version folder, so
                // ...\BatchRender\3ds Max 2024\ gives ...\BatchRender\Logs, which every 3ds Max
                // version of the plug-in shares.
                return Combine(GetDirectoryName(SettingsRoot.TrimEnd(new char[] { '\\' })), "Logs");
            }
        }
        public string Debug
        {
            get
            {
                // Same parent folder as Logs.
                return Combine(GetDirectoryName(SettingsRoot.TrimEnd(new char[] { '\\' })), "Debug");
            }
        }
        public string DbBackup
        {
            get
            {
                return Combine(GetDirectoryName(SettingsRoot.TrimEnd(new char[] { '\\' })), "DbBackup");
            }
        }
        public string ConfigFile
        {
            get
            {
                // None has no config file name, so this throws until a real plug-in is set.
                if (Plugin == Product.Plugin.None)
                {
                    throw new InvalidOperationException("Settings.Config");
                }
                // BatchRender reads the same BatchRenderRelink.config file that GetBatchConfigFile
                // returns for the other plug-ins.
                if (Plugin == Product.Plugin.BatchRender)
                {
                    return Combine(Settings, ("BatchRenderRelink" + ".config"));
                }
                return Combine(Settings, Plugin.ToString() + ".config");
            }
        }
        public string CommonSettingsIniFile
        {
            get
            {
                if (Plugin == Product.Plugin.None)
                {
                    throw new InvalidOperationException("Settings.CommonSettingsIniFile");
                }
                return Combine(Settings, "Settings.ini");
            }
        }
        public string DataBasePath
        {
            get
            {
                // Only a non-blank custom folder overrides the default; either way the file name
                // is the enum name plus .db.
                if (!string.IsNullOrWhiteSpace(_dataBasePath))
                {
                    return Combine(_dataBasePath, Plugin.ToString() + ".db");
                }
                return Combine(Settings, Plugin.ToString() + ".db");
            }
        }
        #endregion

        #region Methods
        public void SetDataBasePath(string path)
        {
            // Blank input is stored as is, which clears the override; any other path is made
            // absolute now, against the current directory, rather than on each later use.
            if (!string.IsNullOrWhiteSpace(path))
            {
                path = GetFullPath(path);
            }

            _dataBasePath = path;
        }
        /// <summary>
        /// Relink plugins share the BatchRender config, and so does every plug-in whose main window
        /// opens the batch window (its config in the plug-in's settings folder); BatchRender itself
        /// gets an empty string.
        /// </summary>
        public string GetBatchConfigFile(Product.Plugin plugin)
        {
            switch (plugin)
            {
                case Product.Plugin.AnyRenderRelink:
                case Product.Plugin.ArnoldRenderRelink:
                case Product.Plugin.VRayRenderRelink:
                default:
                    return Combine(Settings, ("BatchRenderRelink" + ".config"));
                case Product.Plugin.BatchRender:
                    return string.Empty;
                // None throws instead of naming a file.
                case Product.Plugin.None:
                    throw new ArgumentOutOfRangeException("GetBatchConfigFile");
            }
        }        
        /// <summary>
        /// Returns true only when the path passes every check and is stored. A false result also
        /// covers a path equal to the current cache, so false does not always mean an error. The
        /// ref path may already be rewritten, with the cache suffix or the host name, when false is
        /// returned.
        /// </summary>
        public bool SetPathToCache(ref string path, bool silent = false, bool checkIsEquals = true)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            const string ipAddressPath = @"^\\\\([0-9]*\.[0-9]*\.[0-9]*\.[0-9]*)\\";

            // Appends a cache folder unless the trimmed path already ends in cache in any letter
            // case: D:\Assets becomes D:\Assets\cache, while D:\MyCache\ is kept.
            if (!path.ToLowerInvariant().TrimEnd(new char[] { DirectorySeparatorChar }).EndsWith(@"cache", StringComparison.OrdinalIgnoreCase))
                path = Combine(path, "cache");

            Regex regexIpAddress = new Regex(ipAddressPath);

            if (regexIpAddress.IsMatch(path))
            {
                try
                {
                    Match match = regexIpAddress.Match(path);

                    string hostName = null;

                    if (match.Groups.Count > 1)
                    {
                        hostName = GetHostName(match.Groups[1].Value);
                    }

                    if (string.IsNullOrWhiteSpace(hostName))
                    {
                        if (!silent)
                            MessageBox.Show(Resources.PluginPaths_IpAddressForbiddenMessage, Resources.PluginPaths_SetPathToCacheCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return false;
                    }

                    path = regexIpAddress.Replace(path, @"\\" + hostName + @"\");
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex);
                    return false;
                }
            }

            if (checkIsEquals)
            {
                // Compared with Cache, which may be DefaultCache, so choosing the folder already
                // in use returns false and leaves _cache untouched.
                if (AssetPath.IsPathEquals(Cache, path))
                {
                    return false;
                }
            }


            if (!AssetPath.CreateDirectory(path, silent)) { return false; }

            // Adding the separator before GetFullPath makes the stored path end with one.
            path = GetFullPath(path + DirectorySeparatorChar);

            //Проверка доступа
            string testFilePath = Combine(path, TickCount.ToString());
            try
            {
                File.WriteAllBytes(testFilePath, new byte[1] { 1 });

                File.Delete(testFilePath);
            }
            catch (Exception ex)
            {
                if (!silent)
                    MessageBox.Show(ex.Message, Resources.PluginPaths_SetPathToCacheCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }


            // Publishes the new path with one atomic write for other threads that read Cache.
            Interlocked.Exchange(ref _cache, path);

            return true;
        }
        public static void CreateCacheDirectory(bool silent = false)
        {
            // Directory.CreateDirectory does nothing for an existing folder and builds missing
            // parents, so this check only skips work. Failures show a message unless silent and
            // are otherwise dropped, with no result reported to the caller.
            if (Directory.Exists(CacheIes) && Directory.Exists(CacheMaterials))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(CacheIes);
                Directory.CreateDirectory(CacheMaterials);
            }
            catch (Exception ex)
            {
                if (!silent)
                    MessageBox.Show(ex.Message, Resources.PluginPaths_CacheDirectoryCaption);

                return;
            }


        }

        private static string GetHostName(string ipAddress)
        {
            try
            {
                // Given an IP string, GetHostEntry does a reverse lookup. Only SocketException
                // becomes null; other exceptions reach SetPathToCache's catch.
                return Dns.GetHostEntry(ipAddress).HostName;
            }
            catch (SocketException)
            {
            }

            return null;
        }


        #endregion

        #region Properties static
        public static string Cache
        {
            get
            {
                // Fills the shared field with DefaultCache when it is read blank; a later
                // successful SetPathToCache replaces it.
                if (string.IsNullOrWhiteSpace(_cache))
                {
                    _cache = DefaultCache;
                }

                return _cache;
            }
        }


        public static string DefaultCache
        {
            get
            {
                // The default cache, DefaultDatabaseCache and DefaultIconsPath sit under
                // AppDataFolder's data folder rather than a settings root, so every plug-in and
                // version shares them.
                return Path.Combine(appDataFolder, "data\\cache\\");
            }
        }

        public static string DefaultDatabaseCache
        {
            get
            {
                return Path.Combine(appDataFolder, "data\\");
            }
        }

        public static string DefaultIconsPath
        {
            get
            {
                return Path.Combine(appDataFolder, "data\\assets\\");
            }
        }



        public static string CacheIes
        {
            get
            {
                // Rebuilt from Cache on each read, so after SetPathToCache this points into the
                // new folder, which CreateCacheDirectory has to create.
                return Combine(Cache, "Ies");
            }
        }

        public static string CacheMaterials
        {
            get
            {
                return Combine(Cache, "Materials");
            }
        }
        

        #endregion
    }
}
