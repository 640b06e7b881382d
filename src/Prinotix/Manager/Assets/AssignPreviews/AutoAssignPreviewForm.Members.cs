using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    public partial class AutoAssignPreviewForm
    {
        /// <summary>
        /// What the "Selected" option of the gallery tab applies to. The command names the same
        /// scopes after where it was started (tree, list).
        /// </summary>
        public enum GalleryScope
        {
            All,
            Selected,
            FolderItems,
            SelectedFolders,
            Nodes = SelectedFolders,
            WholeTree = SelectedFolders,
            AllInFolder = FolderItems,
        }

        /// <summary>Queued gallery writes go to the database at least this often.</summary>
        private static readonly TimeSpan GalleryWriteInterval = TimeSpan.FromSeconds(2);

        /// <summary>The image types offered in the image-type menu.</summary>
        private static readonly string[] StandardImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".tga", ".webp" };

        /// <summary>Looked for when no image type is chosen.</summary>
        private static readonly string[] FallbackImageExtensions = { ".jpg", ".jpeg", ".png" };

        private static bool IsAssetExtensionFile(string file, IEnumerable<string> assetExtensions)
        {
            return assetExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase);
        }
    }
}
