using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assimp.Unmanaged;
using Prinotix.Shared;

namespace Prinotix
{
    /// <summary>
    /// The file kinds of the AI indexer: the model formats it classifies (the plug-in's built-in
    /// ones and those its users enabled), files that are their own preview, files that the 3D
    /// renderer draws a preview of, and files that are only listed in the catalogue.
    /// </summary>
    public static partial class Formats
    {
        private static readonly string[] BuiltInModelExtensions = { ".max", ".maxc", ".3ds", ".obj", ".fbx", ".dae" };

        private static string[] _userModelExtensions;

        /// <summary>
        /// The model extensions (with their dot) that the indexer classifies; read on first use.
        /// </summary>
        public static IReadOnlyList<string> UserModelExtensions
        {
            get
            {
                if (_userModelExtensions == null)
                    RefreshUserModelExtensions();
                return _userModelExtensions;
            }
        }

        /// <summary>
        /// Reads again the model formats enabled in the settings of every installed plug-in that
        /// keeps a catalogue (its models filter). True when the list changed.
        /// </summary>
        public static bool RefreshUserModelExtensions()
        {
            var extensions = new List<string>(BuiltInModelExtensions);
            foreach (Product.Plugin plugin in Enum.GetValues(typeof(Product.Plugin)).Cast<Product.Plugin>().Where(Product.SupportDataBase))
            {
                string pluginFolder = Path.Combine(PluginPaths.AppDataFolder, plugin.ToString());
                if (!Directory.Exists(pluginFolder))
                    continue;
                foreach (string maxFolder in Directory.GetDirectories(pluginFolder, "3ds Max *"))
                {
                    if (!int.TryParse(Path.GetFileName(maxFolder).Substring("3ds Max ".Length), out int maxVersion))
                        continue;
                    string configFile = new PluginPaths(plugin, maxVersion).ConfigFile;
                    if (!File.Exists(configFile))
                        continue;
                    extensions.AddRange(Configuration.Settings.Load(configFile).Extensions.ModelsExtensions
                                                     .Where(extension => extension.Value)
                                                     .Select(extension => extension.Key.StartsWith(".") ? extension.Key : "." + extension.Key));
                }
            }

            string[] refreshed = extensions.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            bool changed = _userModelExtensions == null || !refreshed.SequenceEqual(_userModelExtensions, StringComparer.OrdinalIgnoreCase);
            _userModelExtensions = refreshed;
            return changed;
        }

        /// <summary>The file holds its own preview: a picture.</summary>
        public static bool IsEmbeddedPreview(string file) => file.IsDotnetImageFormat() || file.IsFreeImageFormat();

        /// <summary>A 3D file whose preview the renderer draws: a format the 3D importer reads.</summary>
        public static bool IsRenderPreview(string file) => AssimpLibrary.Instance.IsExtensionSupported(GetExtension(file));

        /// <summary>Video and sound: listed in the catalogue, not classified.</summary>
        public static bool IsIndexOnlyFile(string file) => file.IsMediaFormat();
    }
}
