using System;
using System.Configuration;
using System.IO;
using Prinotix.Settings;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// The installation as the command line and the wizard's pages choose it. The installer's own
    /// version comes from the version.ini of its package (the folder it runs from), the same file it
    /// installs beside the plug-in.
    /// </summary>
    public class Settings
    {
        public Settings(Product.Plugin plugin, string appGuid)
        {
            Plugin = plugin;
            AppGuid = appGuid;

            var versionIni = Path.Combine(PackagePath, "version.ini");
            Version = IniSettings.GetIniSetting(versionIni, "Main", "Version", "");
            IsBeta = IniSettings.GetIniSettingType(versionIni, "Main", "IsBeta", false);
            AIPath = Path.Combine(UserEnvironment.LocalAppData, "Prinotix", Constants.AIEnginesName) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The folder of the installer: the plug-in's files that it installs.
        /// </summary>
        public static string PackagePath => AppDomain.CurrentDomain.BaseDirectory;

        public Product.Plugin Plugin { get; }
        public string AppGuid { get; }
        public string PluginName => Product.GetName(Plugin);
        public string Version { get; }
        public bool IsBeta { get; }

        /// <summary>
        /// Set for the demo edition of the installer, which activates no licence.
        /// </summary>
        public bool Demo { get; set; }

        public bool SilentMode { get; set; }
        public bool VerySilent { get; set; }
        public bool NoRestart { get; set; }
        public bool Installed { get; set; }
        public bool Cancel { get; set; }

        public int[] MaxVersions { get; set; }
        public string[] SearchLanguages { get; set; }

        public bool AIEnable { get; set; } = true;
        public string AIPath { get; set; }
        public string AiCachePath { get; set; }
        public bool AIStartup { get; set; }

        public string LicenseCode { get; set; }

        /// <summary>
        /// The licence key file; the product's licence library keeps it, and none is written here.
        /// </summary>
        public string LicenseKey { get; set; }
        public bool GenerateID { get; set; }

        public bool OverrideSettings { get; set; }
        public bool UseDeleteKey { get; set; } = true;
        public bool MergeRelinkModels { get; set; } = true;
        public bool MergeRelinkMaterials { get; set; } = true;
        public bool AutoCheckUpdates { get; set; } = true;

        public string DbType { get; set; }
        public string DbHost { get; set; }
        public int DbPort { get; set; }
        public string DbUser { get; set; }
        public string DbPassword { get; set; }

        /// <summary>
        /// Opens a web page, mail link or file in its program.
        /// </summary>
        public static void Start(string target)
        {
            Prinotix.Helpers.OpenFile(target);
        }

        /// <summary>
        /// An address on an outside server. The installer's config points a server elsewhere with a
        /// setting named after its site (e.g. "https://downloads.example/").
        /// </summary>
        internal static string Address(string url)
        {
            var site = new Uri(url).GetLeftPart(UriPartial.Authority) + "/";
            var local = ConfigurationManager.AppSettings[site];
            return local == null ? url : local + url.Substring(site.Length);
        }
    }
}
