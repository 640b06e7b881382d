using System.Drawing;
using Prinotix.Thumbnail.InteractiveRender;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>The gallery upscaler's hand-back (the main window's) to a material tile.</summary>
    public sealed partial class MaterialListItem
    {
        /// <summary>Whether the tile still shows a preview (the one the material editor's renderer made) in a list.</summary>
        internal bool IsPreviewInCache(string renderer) => ListView != null && Thumbnail != null && !string.IsNullOrEmpty(renderer);

        /// <summary>The upscaled preview replaces the tile's thumbnail; the original's bytes stay with it.</summary>
        internal void ApplyUpscaledPreview(Bitmap upscaled, bool persisted)
        {
            SetUpscaledThumbnail(upscaled, OriginalPreviewJpeg, persisted);
            UpscaleRequested = false;
            ListView?.Invalidate(Bounds);
        }

        /// <summary>The upscale was dropped: the tile may ask again.</summary>
        internal void OnPreviewUpscaleDropped(UpscaleRequest request) => UpscaleRequested = false;
    }
}
