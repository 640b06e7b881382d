/*
 * Keeps shared static lists of file extensions and uses them to sort asset file names into models,
 * thumbnail candidates, files with embedded previews, and textures excluded per directory. Model
 * extensions live in two lists: AllModelsExtensions holds every known one, and ModelsExtensions
 * holds the enabled subset, where null means all of them. UpdateModelsExtensions edits both lists
 * and then rebuilds the thumbnail list from a fixed base plus every model extension. Texture
 * exclusions map a directory path with no trailing separator to a list of extension suffixes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Settings;

namespace Prinotix.Manager.Settings
{
    [Obsolete("Потрібно оновити логіку классу")]
    public static class ExtensionsManager
    {
        /// <summary>
        /// Replaced whole through Interlocked.Exchange rather than edited in place, so a reader
        /// enumerating the old list is not disturbed.
        /// </summary>
        private static List<string> _thumbExtensions;

        internal static List<string> AllModelsExtensions { get; set; } =
            new List<string> { ".max", ".maxc", ".dwg", ".3ds" };

        /// <summary>
        /// Not created here; the lookup and update methods below dereference it, so it has to be
        /// assigned before they run.
        /// </summary>
        internal static Dictionary<string, List<string>> TexturesExcludeExtensions { get; set; }
        public static bool TexturesFilerEnabled { get; set; } = true;

        /// <summary>
        /// Null makes GetModelsExtensions fall back to AllModelsExtensions.
        /// </summary>
        internal static List<string> ModelsExtensions { get; set; }

        /// <summary>
        /// In IsThumbExtensions every one of these except .sbsar counts as a thumbnail file
        /// straight away.
        /// </summary>
        private static readonly string[] additionalTextureExtensions =
        {
            ".sbsar", ".vrscan", ".dsts", ".osl", ".oso", ".glsl", ".frag", ".pfrag"
        };

        private static readonly string[] BaseThumbExtensions =
        {
            ".ies", ".ldt", ".mat", ".dsts", ".dstc", ".dstp", ".lnk", ".vrscan"
        };

        internal static List<string> ThumbExtensions
        {
            get => _thumbExtensions;
            set => _thumbExtensions = value;
        }

        /// <summary>
        /// A blank name counts as excluded, but only while the filter is enabled.
        /// </summary>
        public static bool IsExcludeTextureExtension(string file)
        {
            if (!TexturesFilerEnabled)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(file))
            {
                return true;
            }

            // The key is the parent folder with any trailing separator trimmed, so
            // "D:\tex\wood.jpg" looks up "D:\tex" and must match how the key was stored.
            var dir = Path.GetDirectoryName(file).TrimEnd(Path.DirectorySeparatorChar);
            if (!TexturesExcludeExtensions.ContainsKey(dir))
            {
                return false;
            }

            // A suffix match, so an entry does not need a leading dot to match.
            return TexturesExcludeExtensions[dir].Any(ext => file.EndsIgnoreCase(ext));
        }

        public static bool IsModelExtension(string file, bool onlyVisible = true)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }

            // With onlyVisible false the file is checked against every known model extension, not
            // just the enabled ones.
            var extensions = GetModelsExtensions(onlyVisible);
            if (extensions.Any(ext => file.EndsIgnoreCase(ext)))
            {
                return true;
            }

            return false;
        }

        public static bool IsEmbdedPreviewExtension(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }

            // An exact lower-case match on the extension, unlike the suffix tests used elsewhere.
            var ext = AssetPath.GetExtension(file).ToLowerInvariant();
            switch (ext)
            {
                case ".max":
                case ".dwg":
                case ".fpx":
                case ".rpc":
                case ".gfx":
                case ".rfa":
                case ".skp":
                case ".rvt":
                case ".gsm":
                case ".bip":
                case ".maxc":
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsThumbExtensions(string file)
        {
            // Stays false until ThumbExtensions is assigned, for example by
            // RebuildThumbExtensions.
            if (string.IsNullOrWhiteSpace(file) || ThumbExtensions == null)
            {
                return false;
            }

            // For example "a.vrscan" returns true here, while "a.sbsar" goes on to the list check.
            if (IsAdditionalExtensions(file) && !file.EndsIgnoreCase(".sbsar"))
            {
                return true;
            }

            var result = ThumbExtensions.Any(ext => file.EndsIgnoreCase(ext));
            // A file that 3ds Max can import as a bitmap is not a thumbnail file, and every
            // extension Max reports as importable is pruned from a copy of the list, so later
            // calls skip that check.
            if (result && MaxScript.OnCanImportBitmap(file, false))
            {
                result = false;
                var list = ThumbExtensions.ToList();
                list.RemoveAll(ext => MaxScript.OnCanImportBitmap(ext, false));
                Interlocked.Exchange(ref _thumbExtensions, list);
            }

            return result;
        }

        public static ReadOnlyCollection<string> GetModelsExtensions(bool onlyVisible = true)
        {
            // Reads as onlyVisible ? (ModelsExtensions ?? AllModelsExtensions) :
            // AllModelsExtensions.
            var list = onlyVisible ? ModelsExtensions ?? AllModelsExtensions : AllModelsExtensions;
            return list.AsReadOnly();
        }

        public static List<string> GetDefaultModelsExtensions(bool batchRender)
        {
            // The list starts from the plugin proxy extensions, and in batch mode only proxies
            // whose class is renderable are kept.
            var list = PluginManager.ProxyExtensions.ToList();

            if (batchRender)
            {
                list.RemoveAll(ext => !PluginManager.Proxy.IsRenderable(PluginManager.Proxy.GetProxyClass(ext)));
            }

            // After .fbx, each insert at index 5 pushes earlier entries right, so non-batch order
            // runs .vrscene, .gfx, .rpc, .bvh, .bip, .dae.
            list.Insert(0, ".max");
            list.Insert(1, ".maxc");
            list.Insert(2, ".3ds");
            list.Insert(3, ".obj");
            list.Insert(4, ".fbx");
            list.Insert(5, ".dae");
            if (!batchRender)
            {
                list.Insert(5, ".bip");
                list.Insert(5, ".bvh");
                list.Insert(5, ".rpc");
                list.Insert(5, ".gfx");
                list.Insert(5, ".vrscene");
            }

            list.Add(".flt");
            list.Add(".usd");
            list.Add(".usda");
            list.Add(".usdc");
            list.Add(".usdz");
            if (!batchRender)
            {
                list.Add(".zip");
                list.Add(".rar");
                list.Add(".7z");
            }

            // Distinct keeps the first occurrence and compares case-sensitively, so a proxy
            // extension repeating a front entry keeps the front position.
            list = list.Distinct().ToList();
            return list;
        }

        public static bool IsAdditionalExtensions(string file)
        {
            return GetAdditionalTextureExtensions().Any(ext => file.EndsIgnoreCase(ext));
        }

        public static IEnumerable<string> GetAdditionalTextureExtensions()
        {
            return additionalTextureExtensions;
        }

        internal enum MatExtensions
        {
            vrscan
        }

        public static void UpdateModelsExtensions(string extension, bool remove, bool enabled)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return;
            }

            // A blank extension is ignored, and the rest are trimmed and lower-cased.
            extension = extension.Trim().ToLowerInvariant();
            // A null enabled list starts empty here, so after the first update it holds only the
            // extensions added explicitly rather than meaning all of them.
            var enabledExtensions = ModelsExtensions == null
                ? new List<string>()
                : new List<string>(ModelsExtensions);

            // Disabling or removing drops the extension from the enabled list, and only enabling
            // without remove adds it. For example (".abc", false, false) leaves it disabled yet
            // still adds it to AllModelsExtensions.
            if (!enabled || remove)
            {
                enabledExtensions.RemoveAll(ext => ext.EqualsIgnoreCase(extension));
            }
            else
            {
                enabledExtensions.AddUnique(extension, true);
            }

            ModelsExtensions = enabledExtensions;

            var extensions = new List<string>(AllModelsExtensions);
            if (remove)
            {
                // Built-in defaults, taken from the wider non-batch set, stay in the known list
                // even when removal is requested.
                if (!GetDefaultModelsExtensions(false).Contains(extension, true))
                {
                    extensions.RemoveAll(ext => ext.EqualsIgnoreCase(extension));
                }
            }
            else
            {
                extensions.AddUnique(extension, true);
            }

            AllModelsExtensions = extensions;
            // Keeps the thumbnail list in step with the known model extensions.
            RebuildThumbExtensions();
        }

        internal static void RebuildThumbExtensions()
        {
            var list = new List<string>(BaseThumbExtensions);
            list.AddUnique(AllModelsExtensions);
            Interlocked.Exchange(ref _thumbExtensions, list);
        }

        public static string[] GeTextureExcludeExtensions(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory) || !TexturesExcludeExtensions.ContainsKey(directory))
            {
                return Array.Empty<string>();
            }

            return TexturesExcludeExtensions[directory].ToArray();
        }

        public static void UpdateTextureExcludeExtensions(string iniFile)
        {
            // The dictionary is cleared before the file check, so a missing ini file leaves no
            // exclusions at all.
            TexturesExcludeExtensions.Clear();
            if (string.IsNullOrWhiteSpace(iniFile) || !File.Exists(iniFile))
            {
                return;
            }

            var sections = IniSettings.GetIniSections(iniFile);
            foreach (var pair in sections)
            {
                if (pair.Value.Count == 0)
                {
                    continue;
                }

                // Each non-empty section name becomes a directory key exactly as written, without
                // trimming its separator.
                TexturesExcludeExtensions[pair.Key] = pair.Value;
            }
        }

        public static void UpdateTextureExcludeExtensions(string directory, string[] extensions)
        {
            // Null or empty extensions remove the directory entry instead of storing an empty
            // list.
            if (extensions == null || extensions.Length == 0)
            {
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    TexturesExcludeExtensions.Remove(directory.TrimEnd(Path.DirectorySeparatorChar));
                }

                return;
            }

            var list = extensions.ToList();
            // Blank entries are dropped, and a blank directory stores nothing.
            list.RemoveAll(string.IsNullOrWhiteSpace);

            if (!string.IsNullOrWhiteSpace(directory))
            {
                directory = directory.TrimEnd(Path.DirectorySeparatorChar);
                TexturesExcludeExtensions[directory] = list;
            }
        }
    }
}
