/*
 * Builds the lists of file extensions the asset manager accepts for models and material libraries,
 * and tells whether a file's extension belongs to a fixed set. Model extensions come from the
 * proxy plugins plus a built-in list, while material extensions come from an enum;
 * GetAssetExtensions picks one by category, adds caller extras and removes case-insensitive
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.IO;
using Prinotix.MaxBindings.Plugin;
using Prinotix.Configuration;

namespace Prinotix.Manager
{
    internal static class BatchRelink
    {
        public static class ExtensionsManager
        {
            public static List<string> GetDefaultModelsExtensions(bool batchRender)
            {
                List<string> extensions = PluginManager.ProxyExtensions.ToList();

                if (batchRender)
                {
                    // In batch-render mode, only proxy extensions whose proxy class is renderable
                    // are kept.
                    extensions.RemoveAll(ext => PluginManager.Proxy.IsRenderable(PluginManager.Proxy.GetProxyClass(ext)) == false);
                }

                // The built-in formats go in front of the proxy extensions, so they lead the list.
                extensions.Insert(0, ".max");
                extensions.Insert(1, ".maxc");
                extensions.Insert(2, ".3ds");
                extensions.Insert(3, ".obj");
                extensions.Insert(4, ".fbx");
                extensions.Insert(5, ".flt");
                extensions.Insert(6, ".dae");

                if (!batchRender)
                {
                    // Each insert at index 5 pushes the previous one right, giving .max, .maxc,
                    // .3ds, .obj, .fbx, .gfx, .rpc, .bvh, .bip, .flt, .dae before the proxy
                    // entries.
                    extensions.Insert(5, ".bip");
                    extensions.Insert(5, ".bvh");
                    extensions.Insert(5, ".rpc");
                    extensions.Insert(5, ".gfx");
                }

                // Distinct keeps the first occurrence and is case-sensitive, so a proxy extension
                // that repeats a built-in one is dropped and the built-in position is kept.
                extensions = extensions.Distinct().ToList();

                return extensions;
            }

            public static List<string> GetMatlibExtensions()
            {
                // Enum.GetNames returns names in value order, and each name becomes a lowercase
                // dotted extension.
                List<string> extensions = Enum.GetNames(typeof(Extensions.MatLIbType)).ToList();

                for (int i = 0; i < extensions.Count; i++)
                {
                    extensions[i] = "." + extensions[i].ToLowerInvariant();
                }

                return extensions;
            }


            internal static List<string> GetAssetExtensions(AssetCategory type, IEnumerable<string> additionalExtensions, bool batchRender = false)
            {
                // Any category other than Model or Materials returns this empty list, and the
                // extra extensions are ignored.
                List<string> extensions = new List<string>();

                switch (type)
                {
                    case AssetCategory.Model:

                        extensions = GetDefaultModelsExtensions(batchRender);
                        extensions.AddRange(additionalExtensions);
                        // Caller extras that match an existing entry in any casing are dropped,
                        // because the earlier entry wins.
                        extensions = extensions.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

                        break;
                    case AssetCategory.Materials:

                        extensions = GetMatlibExtensions();
                        extensions.AddRange(additionalExtensions);
                        extensions = extensions.Distinct(StringComparer.OrdinalIgnoreCase).ToList();



                        break;
                    default:
                        break;
                }

                return extensions;
            }

            public static bool IsEmbdedPreviewExtension(string file)
            {
                if (string.IsNullOrWhiteSpace(file))
                {
                    return false;
                }

                // The extension is lowercased, so ".MAX" and ".max" both match.
                string ext = AssetPath.GetExtension(file).ToLowerInvariant();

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
                        break;
                }
                return false;
            }
        }
    }
}
