using Prinotix.Shared;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// One installed plug-in for one 3ds Max version, found by its settings file.
    /// </summary>
    public sealed class PluginInstallation
    {
        public PluginInstallation(Product.Plugin plugin, int maxVersion, Prinotix.Configuration.Settings settings)
        {
            Plugin = plugin;
            MaxVersion = maxVersion;
            Paths = new PluginPaths(plugin, maxVersion);
            Settings = settings;
        }

        public Product.Plugin Plugin { get; }

        public int MaxVersion { get; }

        public PluginPaths Paths { get; }

        /// <summary>The plug-in's settings folder, which also holds its local catalogue and mirrors.</summary>
        public string SettingsPath => Paths.Settings;

        public Prinotix.Configuration.Settings Settings { get; }

        public override string ToString() => $"{Plugin} / 3ds Max {MaxVersion}";
    }
}
