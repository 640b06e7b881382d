using static Prinotix.Manager.Assets.Properties;
using Prinotix.Proxy;
using System;
using System.Drawing;
using System.IO;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Opt-in hook for enlarging material preview thumbnails. Subscribers receive the
    /// original render and can provide an upscaled image.
    /// </summary>
    public static class MaterialPreviewUpscaleHook
    {
        /// <summary>
        /// Written into the EXIF image description of a saved cache file; IsUpscaledImage looks for
        /// this text to recognise previews that were already enlarged.
        /// </summary>
        const string UpscaledMarker = "Prinotix:MaterialPreviewUpscaled";
        const int ExifDescription = 0x010E;

        /// <summary>
        /// Width of an upscaled material preview.
        /// </summary>
        public const int UpscaledPreviewSize = 176;

        /// <summary>
        /// Volatile because these settings are read from thumbnail loading code and may be changed
        /// from another thread; each access is a single read or write with no locking.
        /// </summary>
        static volatile bool _enabled;
        static volatile bool _showUpscaled;
        static volatile int _minimumRenderedPreviewSize;
        static volatile int _renderedPreviewSize;

        /// <summary>
        /// Source image width used for the next global rendered-material preview refresh.
        /// </summary>
        public static int RenderedPreviewSize
        {
            get { return _renderedPreviewSize; }
            set { _renderedPreviewSize = value; }
        }

        /// <summary>
        /// Lowest accepted rendered-material preview width during a global refresh. Narrower
        /// images, and 176 px images when a different width is required, are treated as stale.
        /// </summary>
        public static int MinimumRenderedPreviewSize
        {
            get { return _minimumRenderedPreviewSize; }
            set { _minimumRenderedPreviewSize = value; }
        }

        public static bool IsStaleRenderedPreview(string path)
        {
            // Read once into a local so both the guard and the width test use the same value even
            // if the setting changes meanwhile.
            int minimum = _minimumRenderedPreviewSize;
            // Zero or a negative minimum turns the stale check off, so every preview is accepted.
            if (minimum <= 0 || string.IsNullOrWhiteSpace(path)) return false;
            try
            {
                // Opens with full sharing so a cache file being rewritten or deleted elsewhere
                // does not block the check. Image.FromStream without validation avoids decoding
                // the full pixel data just to read the width.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var image = Image.FromStream(stream, false, false))
                    return IsStaleWidth(image.Width, minimum);
            }
            catch (Exception)
            {
                // An unreadable or missing file is reported as not stale, so a failure here never
                // forces a redraw.
                return false;
            }
        }

        public static bool IsStaleRenderedPreview(Image image)
        {
            int minimum = _minimumRenderedPreviewSize;
            return minimum > 0 && image != null && IsStaleWidth(image.Width, minimum);
        }

        static bool IsStaleWidth(int width, int minimum)
        {
            // Example: with minimum 256, a 128 px image is stale and so is a 176 px upscaled one.
            // With minimum 176, a 176 px image is kept.
            return width < minimum || width == UpscaledPreviewSize && minimum != UpscaledPreviewSize;
        }

        public static bool IsStaleRenderedPreview(Material info, string path)
        {
            return IsRenderedMaterial(info) && IsStaleRenderedPreview(path);
        }

        public static bool IsStaleRenderedPreview(Material info, Image image)
        {
            return IsRenderedMaterial(info) && IsStaleRenderedPreview(image);
        }

        static bool IsRenderedMaterial(Material info)
        {
            // Only items with a nonzero AnimHandle and the Material superclass bit count as
            // rendered materials; other items are never treated as stale.
            return info != null
                   && info.AnimHandle != 0
                   && (info.SuperClass & MaterialSuperClass.Material) != 0;
        }

        /// <summary>
        /// True while a rendered-material preview size is requested and the item is a material.
        /// </summary>
        public static bool IsFullSizeRendered(Material info)
        {
            return _renderedPreviewSize > 0
                   && info != null
                   && (info.SuperClass & MaterialSuperClass.Material) != 0;
        }

        /// <summary>Set false to stop providing upscaled material previews.</summary>
        public static bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>Displays material previews as upscaled images.</summary>
        public static bool ShowUpscaled
        {
            get { return _showUpscaled; }
            set { _showUpscaled = value; }
        }

        /// <summary>Raised when a material preview should be upscaled.</summary>
        public static event EventHandler<MaterialPreviewUpscaleEventArgs> PreviewNeedsUpscale;

        /// <summary>
        /// Stores an already-created preview in the given cache path, marked as upscaled.
        /// </summary>
        public static void SaveUpscaledCacheFile(Image upscaled, string cacheFile)
        {
            if (upscaled == null || string.IsNullOrWhiteSpace(cacheFile)) return;
            try
            {
                // Draws onto a new Bitmap so the caller's image is not changed and the marker is
                // added only to the saved copy.
                using (var clone = new Bitmap(upscaled))
                {
                    Prinotix.Drawing.Thumbnail.SetPropertyItem(clone, UpscaledMarker);
                    Prinotix.Drawing.Thumbnail.SaveThumbnail(clone, cacheFile);
                }
            }
            catch (Exception x)
            {
                // Failures are only logged, so a preview that cannot be saved simply stays
                // unmarked.
                Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {x}", 2, null);
            }
        }

        internal static bool IsUpscaledImage(Image image)
        {
            if (image == null) return false;
            try
            {
                var item = Prinotix.Drawing.ImageUtils.GetPropertyItem(image, ExifDescription);
                if (item?.Value == null) return false;
                // Decodes only item.Len bytes, and uses a substring match because the description
                // may hold other text as well.
                string value = System.Text.Encoding.ASCII.GetString(item.Value, 0, item.Len);
                return value.IndexOf(UpscaledMarker, StringComparison.Ordinal) >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static void Raise(ListThumbnailCache cache, MaterialListItem item, Image source)
        {
            // Copies the delegate first so a subscriber leaving between the null check and the
            // call cannot cause a null invocation.
            var handler = PreviewNeedsUpscale;
            if (handler == null || item == null || source == null) return;
            try
            {
                // Subscriber exceptions are caught and logged so a failing enhancement service
                // cannot break thumbnail loading.
                handler.Invoke(cache, new MaterialPreviewUpscaleEventArgs(cache, item, source));
            }
            catch (Exception x)
            {
                Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {x}", 2, null);
            }
        }
    }

    /// <summary>Source information passed to a material preview enhancement service.</summary>
    public sealed class MaterialPreviewUpscaleEventArgs : EventArgs
    {
        internal MaterialPreviewUpscaleEventArgs(ListThumbnailCache cache, MaterialListItem item, Image source)
        {
            Cache = cache;
            Item = item;
            Source = source;
        }

        /// <summary>Cache whose normal reload action should be used after replacing the image.</summary>
        public ListThumbnailCache Cache { get; }

        /// <summary>Material item whose unmodified preview should be enlarged.</summary>
        public MaterialListItem Item { get; }

        /// <summary>Original preview image. Do not modify or dispose this image.</summary>
        public Image Source { get; }
    }
}
