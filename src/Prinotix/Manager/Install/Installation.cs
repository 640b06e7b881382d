using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Settings;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// The installation itself. For each chosen 3ds Max version the plug-in's files (the installer's
    /// package) go into the plug-in's application folder (PluginPaths.AssembliesRoot, its bin
    /// folder for the files, version.ini beside it), and the plug-in's settings get what the wizard
    /// chose: the [install] and [DataBase] options that the plug-in applies at its next start, the
    /// settings of the previous Project Manager, the extra asset libraries found on this machine.
    /// The AI engine, when the package brings one, goes into the AI folder.
    /// </summary>
    internal static class Installation
    {
        private static readonly Lazy<bool> vcRuntimeReady = new Lazy<bool>(VCRuntimeChecker.IsUpToDate);

        /// <summary>
        /// The Visual C++ runtime that the AI classifier and the preview upscaling need is there.
        /// </summary>
        public static bool VCRuntimeReady => vcRuntimeReady.Value;

        private static string TrayExe => Path.Combine(FormWizard.Settings.AIPath, "bin", Constants.ApplicationTrayName + ".exe");

        private static string TrayShortcut => Path.Combine(UserEnvironment.RoamingAppData ?? string.Empty,
            @"Microsoft\Windows\Start Menu\Programs\Startup", Constants.ApplicationTrayName + ".lnk");

        public static void RunInstallation(IntPtr owner, string version)
        {
            var settings = FormWizard.Settings;
            var installer = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? string.Empty);
            // The package's files with its folders (AI, runtimes, data), by their paths in it; the AI engine goes
            // to the AI folder, and the package's bin folder (the asset viewer) joins the assemblies in bin.
            var package = Settings.PackagePath.TrimEnd(Path.DirectorySeparatorChar);
            var files = Directory.GetFiles(package, "*", SearchOption.AllDirectories)
                .Select(file => file.Substring(package.Length + 1))
                .Where(file => !file.StartsWith(installer + ".", StringComparison.OrdinalIgnoreCase)
                               && !string.Equals(file, "version.ini", StringComparison.OrdinalIgnoreCase)
                               && !file.StartsWith(Constants.AIEnginesName + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                .ToList();

            foreach (var year in settings.MaxVersions)
            {
                var root = PluginPaths.GetAssembliesRoot(settings.Plugin, year);
                var bin = Path.Combine(root, "bin");
                Directory.CreateDirectory(bin);
                foreach (var file in files)
                {
                    var target = Path.Combine(bin, file.StartsWith("bin" + Path.DirectorySeparatorChar) ? file.Substring(4) : file);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(Path.Combine(package, file), target, true);
                }

                var versionIni = Path.Combine(root, "version.ini");
                IniSettings.SetIniSetting(versionIni, "Main", "Version", version);
                IniSettings.SetIniSetting(versionIni, "Main", "IsBeta", settings.IsBeta);

                WriteSettings(settings, year);
                Logger.Write($"{settings.PluginName} {version} installed for 3ds Max {year}: {root}", Logger.MessageType.Info);
            }

            InstallDataAssets();

            if (settings.AIEnable)
            {
                InstallAIEngine(settings.AIPath);
            }
        }

        /// <summary>
        /// The renderer and material definitions (data\assets: Renderer.xml, Material.xml) go where
        /// PluginManager reads them: %LOCALAPPDATA%\Prinotix\data\assets.
        /// </summary>
        private static void InstallDataAssets()
        {
            var source = Path.Combine(Settings.PackagePath, "data", "assets");
            if (!Directory.Exists(source))
            {
                return;
            }

            var target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Product.Directory, "data", "assets");
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
        }

        private static void WriteSettings(Settings settings, int year)
        {
            var paths = new PluginPaths(settings.Plugin, year);
            Directory.CreateDirectory(paths.Settings);

            if (settings.Plugin == Product.Plugin.ProjectManager_4)
            {
                new AdvancedInstaller().CopySettings(settings.Plugin, Product.Plugin.ProjectManager_3, year);
            }

            var ini = paths.CommonSettingsIniFile;
            if (settings.OverrideSettings)
            {
                IniSettings.SetIniSetting(ini, "install", "update", true);
                IniSettings.SetIniSetting(ini, "install", "UseDeleteKey", settings.UseDeleteKey);
                IniSettings.SetIniSetting(ini, "install", "MergeRelinkModels", settings.MergeRelinkModels);
                IniSettings.SetIniSetting(ini, "install", "MergeRelinkMaterials", settings.MergeRelinkMaterials);
                IniSettings.SetIniSetting(ini, "FilePathFinder", "AutoCheckUpdates", settings.AutoCheckUpdates);
            }

            if (settings.DbType != null)
            {
                IniSettings.SetIniSetting(ini, "install", "update", true);
                IniSettings.SetIniSetting(ini, "DataBase", "SQLType", settings.DbType);
                if (settings.DbType == CommandLine.DbTypeMySql)
                {
                    IniSettings.SetIniSetting(ini, "DataBase", "Host", settings.DbHost);
                    IniSettings.SetIniSetting(ini, "DataBase", "Port", settings.DbPort);
                    IniSettings.SetIniSetting(ini, "DataBase", "User", settings.DbUser);
                    IniSettings.SetIniSetting(ini, "DataBase", "Password", settings.DbPassword ?? string.Empty);
                }
            }

            var assets = new AdvancedAssets(ini);
            assets.AddChaosCosmos();
            assets.AddVrayMtlLib();
            assets.AddCoronaMtlLib();
        }

        /// <summary>
        /// Copies the package's AI-Engines folder into the AI folder. When that fails, the flag file
        /// that the final page reads marks the engine as not installed.
        /// </summary>
        private static void InstallAIEngine(string aiPath)
        {
            var source = Path.Combine(Settings.PackagePath, Constants.AIEnginesName);
            if (!Directory.Exists(source))
            {
                return;
            }

            try
            {
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(aiPath, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AI engine not installed: " + ex.Message, Logger.MessageType.Error);
                var flags = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinotix");
                Directory.CreateDirectory(flags);
                File.WriteAllText(Path.Combine(flags, "ai_engines_move_failed.flag"), ex.Message);
            }
        }

        /// <summary>
        /// Starts the AI tray with Windows for the target user through a shortcut in that user's
        /// Startup folder, or removes the shortcut. The shortcut is made by the Windows shell.
        /// </summary>
        public static bool SetTrayStartupShortcut(bool enable)
        {
            try
            {
                if (!enable)
                {
                    if (File.Exists(TrayShortcut))
                    {
                        File.Delete(TrayShortcut);
                    }
                    return true;
                }

                var shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null)
                {
                    return false;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(TrayShortcut));
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic link = shell.CreateShortcut(TrayShortcut);
                link.TargetPath = TrayExe;
                link.Save();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write("AI Tray autostart shortcut: " + ex.Message, Logger.MessageType.Error);
                return false;
            }
        }

        public static void LaunchAssetAITray()
        {
            if (File.Exists(TrayExe))
            {
                Process.Start(TrayExe);
            }
        }
    }
}
