/*
 * Finds, removes and migrates a plugin's installation for one version of the host application,
 * identified by maxVersion. GetPluginInstallPath picks the install folder from one of two places:
 * a recorded startup script under the app-data folder, or the host's Additional Scripts directory.
 * UninstallFromXml runs its uninstall on both candidate folders. Each uninstall deletes the files
 * listed in an XML install log, then files matching name patterns in the host's macro, startup and
 * icon folders, then two ini entries. CopySettings migrates a previous plugin's settings,
 * databases, backups, logs and debug files into the new plugin's folders once. MaxPaths supplies
 * every host directory by reading the host's ini file, which it locates from an environment
 * variable and an install setting.
 */
using Prinotix.IO;
using Prinotix.Settings;
using Prinotix.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// Stateless: every method works only from its arguments, the file system, environment
    /// variables and ini files.
    /// </summary>
    public class AdvancedInstaller
    {
        public AdvancedInstaller()
        {
        }

        /// <summary>
        /// Returns the recorded folder only when fromGinstallPath is true and that folder exists.
        /// Otherwise it returns the Prinotix\&lt;plugin&gt; folder under the user scripts
        /// directory, or null when that directory is unset or missing. The existence of this second
        /// result is not checked.
        /// </summary>
        public string GetPluginInstallPath(Product.Plugin plugin, int maxVersion, bool fromGinstallPath)
        {
            string path;

            if (fromGinstallPath)
            {

                // Example: for maxVersion 2022 this reads
                // <AppDataFolder>\data\startup\2022\PrinotixInstall-<plugin>.ms.
                string loopPath = Path.Combine(PluginPaths.AppDataFolder, string.Format("data\\startup\\{0}", maxVersion), $"PrinotixInstall-{plugin.ToString()}.ms");

                if (File.Exists(loopPath))
                {
                    List<string> lines = File.ReadAllLines(loopPath).ToList();
                    // Blank lines are dropped so that the first line with content is taken as the
                    // assignment holding the path.
                    lines.RemoveAll(string.IsNullOrWhiteSpace);

                    if (lines.Count > 0)
                    {
                        // Worked example: the line `x = @"C:\Tools\P"` splits on '='. Its last
                        // part ` @"C:\Tools\P"` is trimmed of spaces, then '@', then quotes,
                        // giving C:\Tools\P.
                        path = lines.First().Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries).Last().Trim().Trim('@').Trim('"');

                        // A recorded folder that no longer exists falls through to the user
                        // scripts default.
                        if (Directory.Exists(path))
                        {
                            return path;
                        }
                    }
                }
            }

            // GetUserScripts returns an empty string when no host ini file can be found, so the
            // check below covers both that case and an unset ini value.
            path = MaxPaths.GetUserScripts(maxVersion);

            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                return Path.Combine(path, "Prinotix", plugin.ToString());
            }

            return null;
        }

        /// <summary>
        /// Runs the uninstall for both the recorded install path and the default scripts path; the
        /// result is true when either location was processed, and false only when neither had an install
        /// log.
        /// </summary>
        public bool UninstallFromXml(Product.Plugin plugin, int maxVersion)
        {
            // Local helper function
            bool Uninstall(string rootPath)
            {
                // Each install root keeps its own log at <root>\temp\install.log.xml.
                string installLogFile = Path.Combine(rootPath, "temp", "install.log.xml");

                if (!File.Exists(installLogFile))
                {
                    return false;
                }

                XmlDocument installLog = new XmlDocument();
                installLog.Load(installLogFile);

                if (installLog.HasChildNodes)
                {
                    // Each element child of the document's first node is one group of files. The
                    // inner text of each of the group's child nodes is one file path.
                    XmlNodeList nodes = installLog.FirstChild.SelectNodes("*");

                    if (nodes != null)
                    {
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            XmlNode childNode = nodes[i];

                            if (childNode.HasChildNodes)
                            {
                                // skipDelete marks a group whose files are shared with another
                                // installed plugin. skipDelRegex, when present, narrows which of
                                // those files are kept.
                                bool skipDelete = false;
                                List<string> filesPaths = new List<string>();
                                Regex skipDelRegex = null;

                                // Populate filesPaths
                                for (int j = 0; j < childNode.ChildNodes.Count; j++)
                                {
                                    filesPaths.Add(childNode.ChildNodes[j].InnerText);
                                }

                                // Check for skip attribute
                                if (childNode.Attributes != null && childNode.Attributes.Count > 0)
                                {
                                    // The checkFileNames pattern is matched case-insensitively
                                    // against each full path in the group.
                                    XmlAttribute skipAtt = childNode.Attributes["checkFileNames"];

                                    if (skipAtt != null)
                                        skipDelRegex = new Regex(skipAtt.Value, RegexOptions.IgnoreCase);

                                    // checkPlugins is a comma-separated list of plugin names. If
                                    // any listed plugin other than this one still has a
                                    // Prinotix\<name> folder under user scripts, the group counts
                                    // as shared.
                                    XmlAttribute check = childNode.Attributes["checkPlugins"];

                                    if (check != null)
                                    {
                                        string userScripts = MaxPaths.GetUserScripts(maxVersion);
                                        foreach (var value in check.Value.Split(','))
                                        {
                                            string pluginValue = value.Trim();

                                            if (pluginValue != plugin.ToString())
                                            {
                                                // Once one other plugin is found, later names are
                                                // not checked.
                                                if (!skipDelete)
                                                {
                                                    // A null user scripts path combines to a relative
                                                    // Prinotix folder, which normally does not exist, so
                                                    // nothing is kept.
                                                    skipDelete = Directory.Exists(Path.Combine(userScripts ?? "", "Prinotix", pluginValue));
                                                }
                                            }
                                        }
                                    }

                                    // Example: with a shared group and checkFileNames "\.dll$",
                                    // the .dll paths leave the delete list and the rest are
                                    // deleted. With no pattern, the whole group is kept. The loop
                                    // runs backwards so that RemoveAt does not shift entries not
                                    // yet visited.
                                    if (skipDelete && skipDelRegex != null)
                                    {
                                        // Remove paths matching the regex
                                        for (int k = filesPaths.Count - 1; k >= 0; k--)
                                        {
                                            if (skipDelRegex.IsMatch(filesPaths[k]))
                                            {
                                                filesPaths.RemoveAt(k);
                                            }
                                        }
                                    }
                                    else if (skipDelete)
                                    {
                                        filesPaths.Clear();
                                    }
                                }

                                // Delete files
                                foreach (var path in filesPaths)
                                {
                                    try
                                    {
                                        // Each delete is isolated, so one locked or invalid path
                                        // does not stop the remaining deletions.
                                        File.Delete(path);
                                    }
                                    catch { /* ignore */ }
                                }
                            }
                        }
                    }
                }

                // Delete the install log
                try
                {
                    // With the log gone, a later uninstall of this root finds no log and returns
                    // false.
                    File.Delete(installLogFile);
                }
                catch { }

                // Delete known file patterns
                string pluginName = Product.GetName(plugin);
                // Example: a product name "Models Manager" becomes "Models*Manager*", which
                // matches names with other text between or after the words.
                string pattern = string.Join("*", pluginName.Split(' ')) + "*";

                List<string> deleteFiles = new List<string>();

                // These host folders are shared by both install roots. When both roots are
                // uninstalled this cleanup runs twice, and the second pass finds little or
                // nothing.
                string userMacros = AdvancedInstaller.MaxPaths.GetUserMacros(maxVersion);
                if (!string.IsNullOrEmpty(userMacros) && Directory.Exists(userMacros))
                {
                    deleteFiles.AddRange(Directory.GetFiles(userMacros, $"*{pattern}.mcr"));
                }

                string userStartup = AdvancedInstaller.MaxPaths.GetUserStartupScripts(maxVersion);
                if (!string.IsNullOrEmpty(userStartup) && Directory.Exists(userStartup))
                {
                    // The first pattern catches startup scripts containing the name. The others
                    // catch the shared save script, the script named after the enum value, and
                    // Prinotix-prefixed scripts ending in the name.
                    deleteFiles.AddRange(Directory.GetFiles(userStartup, $"*{pattern}*.ms*"));
                    deleteFiles.AddRange(Directory.GetFiles(userStartup, "PrinotixSaveStudioFile.ms*"));
                    deleteFiles.AddRange(Directory.GetFiles(userStartup, $"{plugin.ToString()}.ms*"));
                    deleteFiles.AddRange(Directory.GetFiles(userStartup, $"Prinotix*{pattern}.ms*"));
                }

                string userIcons = AdvancedInstaller.MaxPaths.GetUserIcons(maxVersion);
                if (!string.IsNullOrEmpty(userIcons) && Directory.Exists(userIcons))
                {
                    deleteFiles.AddRange(Directory.GetFiles(userIcons, $"*{pattern}.bmp"));

                    // Only this plugin also owns icons under an extra name.
                    if (plugin == Product.Plugin.ModelsManager_2)
                    {
                        deleteFiles.AddRange(Directory.GetFiles(userIcons, "*TrackScripts3Dmanager*.bmp"));
                    }
                }

                foreach (var file in deleteFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { /* ignore */ }
                }

                // Remove INI settings
                string maxInstallPath = AdvancedInstaller.MaxPaths.GetMaxInstallPath(maxVersion);

                // A null install path leaves a bare relative file name here, resolved against the
                // process's current directory.
                string iniPath = Path.Combine(maxInstallPath ?? "", "Plugin.UserSettings.ini");

                // Removes the callbacks entry and the per-version startup entry from the
                // Directories section, e.g. "Prinotix Startup 2022" for version 2022.
                IniSettings.DelIniSetting(iniPath, "Directories", "Prinotix Callbacks");
                string key = "Prinotix Startup " + maxVersion.ToString();
                IniSettings.DelIniSetting(iniPath, "Directories", key);

                // Reached whenever the log existed, even if some deletions failed.
                return true;
            }

            // Actual logic
            bool success = false;

            // path1 may be null; Directory.Exists then returns false and that root is skipped.
            string path1 = GetPluginInstallPath(plugin, maxVersion, true);

            if (Directory.Exists(path1))
            {
                success = Uninstall(path1);
            }

            string path2 = GetPluginInstallPath(plugin, maxVersion, false);

            // The comparison is an ordinal string check, so the same folder spelled differently is
            // processed twice. The second pass then finds no log and returns false.
            if (Directory.Exists(path2) && path1 != path2)
            {
                // The |= keeps a true result from the first root.
                success |= Uninstall(path2);
            }

            return success;
        }

        /// <summary>
        /// Copies settings from prevVersion's install into plugin's settings folder, then rewrites
        /// config paths and moves backups, logs and debug output. A migration runs at most once per
        /// new settings folder.
        /// </summary>
        public void CopySettings(Product.Plugin plugin, Product.Plugin prevVersion, int maxVersion)
        {
            PluginPaths paths = new PluginPaths(plugin, maxVersion);

            /*
             * RUN ONCE
             */
            string dbPath = Path.Combine(paths.Settings, plugin.ToString() + ".db");
            string configPath = Path.Combine(paths.Settings, plugin.ToString() + ".config");

            // An existing database or config in the new settings folder means settings already
            // exist, so nothing is copied over them.
            if (File.Exists(dbPath) || File.Exists(configPath))
            {
                return;
            }

            // The recorded install is tried first. The fallback to the default scripts location
            // comes later, after the local functions are declared.
            string pluginPath = GetPluginInstallPath(prevVersion, maxVersion, true);
            string oldSettingsPath = pluginPath != null ? Path.Combine(pluginPath, "Settings") : null;

            // This local function captures pluginPath and oldSettingsPath as variables. Because it
            // is called only after the fallback may reassign them, it sees their final values.
            void UpdateConfigPaths()
            {
                string _configPath = Path.Combine(paths.Settings, plugin.ToString() + ".config");

                if (!File.Exists(_configPath))
                {
                    return;
                }

                try
                {
                    XmlDocument xmlSettings = new XmlDocument();
                    xmlSettings.Load(_configPath);

                    XmlNode xmlNode = xmlSettings.SelectSingleNode("//DataBase/BackupDbPath");

                    if (xmlNode != null)
                    {
                        // pluginPath is non-null here, because this function runs only when
                        // oldSettingsPath, which is built from it, exists.
                        string oldTempPath = Path.Combine(pluginPath, @"temp\databaseBackup");

                        // The backup path is moved to the new backup folder when it pointed at the
                        // old install's temp backup folder or no longer exists. An existing folder
                        // chosen elsewhere is kept.
                        if (AssetPath.IsPathEquals(oldTempPath, xmlNode.InnerText?.Trim()) || !Directory.Exists(xmlNode.InnerText?.Trim()))
                        {
                            xmlNode.InnerText = paths.DbBackup;
                        }
                    }

                    xmlNode = xmlSettings.SelectSingleNode("//DataBase/SQLiteDirectory");
                    if (xmlNode != null)
                    {
                        string path = xmlNode.InnerText?.Trim();

                        // A database directory that was the old settings folder, or is missing, is
                        // pointed at the new settings folder, where the database file was just
                        // copied. A custom existing folder is kept, and its database files are
                        // renamed in place.
                        if (AssetPath.IsPathEquals(oldSettingsPath, path) || !Directory.Exists(path))
                        {
                            xmlNode.InnerText = paths.Settings;
                        }
                        else
                        {
                            MoveDatabase(path, plugin, prevVersion);
                        }
                    }

                    xmlNode = xmlSettings.SelectSingleNode("//MergeOptions/Exclude/PathToExcludeExpression");

                    if (xmlNode != null)
                    {
                        // The exclude-expression file is repointed only when it lived directly in
                        // the old settings folder. Its file name is kept.
                        if (AssetPath.IsPathEquals(oldSettingsPath, Path.GetDirectoryName(xmlNode.InnerText?.Trim())))
                        {
                            string filename = Path.GetFileName(xmlNode.InnerText);

                            if (!string.IsNullOrEmpty(filename))
                            {
                                xmlNode.InnerText = Path.Combine(paths.Settings, filename);
                            }
                        }
                    }

                    // Any exception in this block skips the save, leaving the copied config
                    // unchanged.
                    UpdateConfig.MigrateConfig(xmlSettings);
                    xmlSettings.Save(_configPath);
                }
                catch { }
            }

            // Copy-with-overwrite followed by delete acts as a move that replaces same-named
            // backups. Exceptions are not caught here and propagate out of CopySettings.
            void MoveDatabasesBackup()
            {
                string oldTempPath = Path.Combine(pluginPath, @"temp\databaseBackup");

                if (Directory.Exists(oldTempPath))
                {
                    foreach (var file in Directory.GetFiles(oldTempPath, "*"))
                    {
                        string dest = Path.Combine(paths.DbBackup, Path.GetFileName(file));
                        File.Copy(file, dest, true);
                        File.Delete(file);
                    }
                }
            }

            // Directory.Exists(null) is false, so a missing recorded install also falls back to
            // the default scripts location.
            if (!Directory.Exists(oldSettingsPath))
            {
                pluginPath = GetPluginInstallPath(prevVersion, maxVersion, false);
                oldSettingsPath = pluginPath != null ? Path.Combine(pluginPath, "Settings") : null;
            }

            // Names are compared in lower case, so any casing of version.ini is skipped.
            string[] fileExceptions = { "version.ini" };

            if (oldSettingsPath != null && Directory.Exists(oldSettingsPath))
            {
                foreach (var item in Directory.GetFiles(oldSettingsPath, "*"))
                {
                    if (!fileExceptions.Contains(Path.GetFileName(item).ToLowerInvariant()))
                    {
                        string destFile = Path.Combine(paths.Settings, Path.GetFileName(item));
                        // Every occurrence of the old enum name in the destination path is
                        // replaced. For example, <prev>.config is written as <plugin>.config.
                        destFile = destFile.Replace(prevVersion.ToString(), plugin.ToString());
                        File.Copy(item, destFile, true);
                    }
                }

                // The order matters: files are copied first so that the config exists to be
                // rewritten, and backups are moved after the backup path is settled.
                UpdateConfigPaths();
                MoveDatabasesBackup();

                // Old Logs
                string oldTempLog = Path.Combine(pluginPath, @"temp\log");
                // Old log files are moved into the new logs folder, overwriting files with the
                // same name.
                if (Directory.Exists(oldTempLog))
                {
                    foreach (var file in Directory.GetFiles(oldTempLog, "*"))
                    {
                        string dest = Path.Combine(paths.Logs, Path.GetFileName(file));
                        File.Copy(file, dest, true);
                        File.Delete(file);
                    }
                }

                // Old Debug
                string oldTempDebug = Path.Combine(pluginPath, @"temp\Debug");
                // Debug files move the same way into the new debug folder.
                if (Directory.Exists(oldTempDebug))
                {
                    foreach (var file in Directory.GetFiles(oldTempDebug, "*"))
                    {
                        string dest = Path.Combine(paths.Debug, Path.GetFileName(file));
                        File.Copy(file, dest, true);
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the node or its targetPath attribute is missing. Environment variables
        /// are expanded first. A valid specialFolder name, matched case-insensitively, prefixes
        /// that folder. An unrecognised name leaves the path as it is, and a relative path is then
        /// resolved against the current directory.
        /// </summary>
        private string ExpandxmlPaths(XmlNode xmlChild)
        {
            if (xmlChild == null)
            {
                return null;
            }

            string path = xmlChild.Attributes?["targetPath"]?.Value;

            if (path == null)
            {
                return null;
            }

            path = Environment.ExpandEnvironmentVariables(path);
            string folderName = xmlChild.Attributes?["specialFolder"]?.Value;

            if (!string.IsNullOrEmpty(folderName) && Enum.TryParse(folderName, true, out Environment.SpecialFolder folderType))
            {
                path = Path.Combine(Environment.GetFolderPath(folderType), path);
            }

            // Trailing separators of either kind are stripped and exactly one is added. For
            // example, "a\b//" and "a\b" both end as a full path ending in "b\".
            return Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Renames the previous plugin's database files in a custom database directory to the new
        /// plugin's names. Nothing is done when the new .db already exists there.
        /// </summary>
        private static void MoveDatabase(string sqliteDatabaseDirectory, Product.Plugin plugin, Product.Plugin prevVersion)
        {
            if (File.Exists(Path.Combine(sqliteDatabaseDirectory, plugin.ToString() + ".db")))
                return;

            // The main database file plus its shared-memory and write-ahead companions are renamed
            // together, so the pieces stay paired.
            string[] extensions = { ".db", ".db-shm", ".db-wal" };

            foreach (var ext in extensions)
            {
                string oldFile = Path.Combine(sqliteDatabaseDirectory, prevVersion.ToString() + ext);
                if (File.Exists(oldFile))
                {
                    string destFile = Path.Combine(sqliteDatabaseDirectory, plugin.ToString() + ext);
                    try
                    {
                        // An existing destination is deleted first because File.Move does not
                        // overwrite. A failure is logged and the remaining extensions are still
                        // tried.
                        if (File.Exists(destFile)) File.Delete(destFile);
                        File.Move(oldFile, destFile);
                    }
                    catch (Exception ex)
                    {
                        Helpers.Logger.Write(ex.Message, Helpers.Logger.MessageType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Each directory getter returns an empty string when the host ini file cannot be located,
        /// otherwise the value from its Directories section with "" as the default.
        /// </summary>
        public static class MaxPaths
        {
            public static string GetUserScripts(int maxVersion)
            {
                string maxIniFile = GetMaxIniFile(maxVersion);
                if (maxIniFile == null)
                {
                    return string.Empty;
                }
                return IniSettings.GetIniSetting(maxIniFile, "Directories", "Additional Scripts", "");
            }

            public static string GetUserStartupScripts(int maxVersion)
            {
                string maxIniFile = GetMaxIniFile(maxVersion);
                if (maxIniFile == null)
                {
                    return string.Empty;
                }
                return IniSettings.GetIniSetting(maxIniFile, "Directories", "Additional Startup Scripts", "");
            }

            public static string GetUserMacros(int maxVersion)
            {
                string maxIniFile = GetMaxIniFile(maxVersion);
                if (maxIniFile == null)
                {
                    return string.Empty;
                }
                return IniSettings.GetIniSetting(maxIniFile, "Directories", "Additional Macros", "");
            }

            public static string GetUserIcons(int maxVersion)
            {
                string maxIniFile = GetMaxIniFile(maxVersion);
                if (maxIniFile == null)
                {
                    return string.Empty;
                }
                return IniSettings.GetIniSetting(maxIniFile, "Directories", "Additional Icons", "");
            }

            public static string GetMaxInstallPath(int maxVersion)
            {
                // Example: version 2022 reads ADSK_3DSMAX_x64_2022. When the variable is unset the
                // result is null, which the other getters treat as not installed.
                string path = System.Environment.GetEnvironmentVariable(string.Format("ADSK_3DSMAX_x64_{0}", maxVersion));
                if (path == null)
                {
                    return null;
                }
                return path;
            }

            private static string GetMaxIniFile(int maxVersion)
            {
                string maxInstallPath = GetMaxInstallPath(maxVersion);
                if (maxInstallPath == null)
                {
                    return null;
                }

                string maxIniFile;

                // UseUserProfiles defaults to 1 when absent, so the per-user ini under
                // LocalAppData, for example ...\2022 - 64bit\ENU\3dsmax.ini, is used. The ini in
                // the install folder is used only when the setting holds another value.
                if (IniSettings.GetIniSettingType<int>(Path.Combine(maxInstallPath, "InstallSettings.ini"), "Least User Privilege", "UseUserProfiles", 1) == 1)
                {
                    maxIniFile = Path.Combine(UserEnvironment.LocalAppData, "Autodesk", "3dsMax", $"{maxVersion} - 64bit", "ENU", "3dsmax.ini");
                }
                else
                {
                    maxIniFile = Path.Combine(maxInstallPath, "3dsmax.ini");
                }

                return maxIniFile;
            }
        }
    }
}
