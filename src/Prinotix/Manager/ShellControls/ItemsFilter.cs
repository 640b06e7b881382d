/*
 * Decides whether a list item or a file path belongs in the list for an AssetCategory flag set. It
 * tests the model, material-library, photometric and texture flags in that order, and the first
 * flag whose test the file passes decides the result. A texture whose extension is excluded raises
 * ExcludeFilter and is hidden. A category that holds none of these four flags accepts any
 * non-blank path.
 */
using System;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.MaxOps;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Which files a category of the browser shows, by their extension: scenes and models, material libraries,
    /// the images the host imports as bitmaps (less those a folder excludes), photometric files. The other
    /// categories show every file.
    /// </summary>
    public static class ItemsFilter
    {
        /// <summary>Raised for a file that a folder's texture exclusions hide.</summary>
        public static event EventHandler<ExcludeFilterEventArgs> ExcludeFilter;

        /// <summary>
        /// A null item is rejected. Material items pass on the Materials flag alone, without any
        /// extension test. Other items are judged by their path: ListItemBase.Name, or the plain
        /// ListViewItem.Name.
        /// </summary>
        public static bool FilterItem(AssetCategory category, ListViewItem item)
        {
            if (item == null)
            {
                return false;
            }
            if (item is MaterialListItem)
            {
                return category.HasFlag(AssetCategory.Materials);
            }
            return FilterItem(category, (item as ListItemBase)?.Name ?? item.Name);
        }

        public static bool FilterItem(AssetCategory category, string file)
        {
            // A blank path is rejected even for categories that otherwise show every file.
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }
            if (category.HasFlag(AssetCategory.Models) && ExtensionsManager.IsModelExtension(file))
            {
                return true;
            }
            if (category.HasFlag(AssetCategory.Materials) && IsMaterialLibrary(file))
            {
                return true;
            }
            if (category.HasFlag(AssetCategory.IES) && IsPhotometric(file))
            {
                return true;
            }
            // A texture that is excluded returns false at once, so the last line below is never
            // reached for it.
            if (category.HasFlag(AssetCategory.Textures) && IsTexture(file))
            {
                if (!ExtensionsManager.IsExcludeTextureExtension(file))
                {
                    return true;
                }
                // The event is static, so the sender is null; handlers learn the hidden path from
                // the arguments.
                ExcludeFilter?.Invoke(null, new ExcludeFilterEventArgs(AssetCategory.Textures, file));
                return false;
            }
            // A file that no flagged test claimed falls through to here. For example, "scene.max"
            // under Textures gives (Textures & fileCategories) != 0, so it is hidden. Under a
            // category with none of the four flags, any file is shown.
            const AssetCategory fileCategories = AssetCategory.Models | AssetCategory.Materials | AssetCategory.IES | AssetCategory.Textures;
            return (category & fileCategories) == 0;
        }

        private static bool IsMaterialLibrary(string file)
        {
            var extension = AssetPath.GetExtension(file);
            // The extension is compared without regard to case, so ".MAT" and ".Vray" match too.
            return extension.Equals(".mat", StringComparison.OrdinalIgnoreCase) || extension.Equals(".vray", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPhotometric(string file)
        {
            var extension = AssetPath.GetExtension(file);
            return extension.Equals(".ies", StringComparison.OrdinalIgnoreCase) || extension.Equals(".ldt", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTexture(string file)
        {
            // A file counts as a texture when the host can import it as a bitmap or when its
            // extension is one of the extra extensions.
            return MaxScript.OnCanImportBitmap(file, false) || ExtensionsManager.IsAdditionalExtensions(file);
        }
    }

    public class ExcludeFilterEventArgs : EventArgs
    {
        public ExcludeFilterEventArgs(AssetCategory filter, string filePath)
        {
            Filter = filter;
            FilePath = filePath;
        }

        public AssetCategory Filter { get; }

        public string FilePath { get; }
    }
}
