/*
 * Produces thumbnail images for asset list items and for loose files, drawing on cached images on
 * disk, embedded previews, Windows shell thumbnails and previews rendered through
 * MaxOps.MaxScript. The item-based GetThumbnail tries the specialised sources first (materials,
 * IES, .sbsar, .ifl and 3D formats), then falls back on the preview type reported by the item's
 * data. GetMaxSize decides whether a request counts as large and, if so, redirects a cache path to
 * a size-suffixed file, which OpenThumbnail and CacheLargeImage then read or write. Item results
 * carry a ThumbFlag, and when singleThread is false the render and embedded-preview paths return
 * null right after calling the renderer or reader.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Asset;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using Prinotix.Thumbnail.InteractiveRender;
using Microsoft.WindowsAPICodePack.Shell;
using static Prinotix.Drawing.Thumbnail;
using AssetFile = Prinotix.IO.AssetFile;
using IesRender = Prinotix.Manager.Thumbnail.IesRender;

namespace Prinotix.Manager
{
    public static class ThumbnailsRender
    {
        /// <summary>
        /// Convenience overload that discards the ThumbFlag result.
        /// </summary>
        public static Image GetThumbnail(Size imageSize, ListItemBase item, ListView listView = null, bool singleThread = true)
        {
            return GetThumbnail(imageSize, item, out _, listView, singleThread);
        }

        /// <summary>
        /// Returns the image, or null when none is available in this call; thumbFlag becomes Yes on
        /// success, LimitedFrames when a single-threaded lookup found nothing, DeviceNotReady with
        /// Error for a missing shell or name or a thrown exception, and otherwise stays
        /// SingleFrame.
        /// </summary>
        public static Image GetThumbnail(Size imageSize, ListItemBase item, out ThumbFlag thumbFlag, ListView listView = null, bool singleThread = true)
        {
            // The list view defaults to the item's own and is only passed on to the MaxScript
            // render calls.
            listView = listView ?? item.ListView;

            if (item.Shell == null || item.Name == null)
            {
                thumbFlag = ThumbFlag.DeviceNotReady | ThumbFlag.Error;
                return null;
            }

            // This default is kept on paths that end without a more specific flag, such as a blank
            // preview path or an existing cacheFile.
            thumbFlag = ThumbFlag.SingleFrame;

            Image thumb = null;
            try
            {
                string cacheFile = item.DependentFiles.CacheFile;
                // cacheFile may be rewritten here: for an 800x600 request maxSize becomes 800 and
                // "a.jpg" turns into "a-large-x800.jpg", while a 256x256 request keeps maxSize at
                // 512 and the original name.
                int maxSize = GetMaxSize(imageSize, ref cacheFile);

                // Materials without a usable cached thumbnail are always rendered synchronously;
                // forcing singleThread to true here also applies to every later step of this call.
                if (item is MaterialListItem && !OpenThumbnail(item, imageSize, out thumb))
                {
                    singleThread = true;
                    var materialData = new MaterialData(item, item.DependentFiles.CacheFile, imageSize.Height);
                    thumb = MaxOps.MaxScript.OnRenderMaterialPreview(listView, materialData);
                }

                // IES items are rendered whenever this filter matches, and the render result
                // replaces any thumb obtained above.
                if (ItemsFilter.FilterItem(AssetCategory.IES, item))
                {
                    var renderData = new RenderData(item, imageSize.Height);
                    thumb = MaxOps.MaxScript.OnRenderPreview(listView, renderData, singleThread, false);
                    if (!singleThread)
                        return null;
                }

                // .sbsar items, and 3D formats further down, reuse a cached thumbnail through
                // OpenThumbnail and only render when none exists; on a miss the out parameter
                // resets thumb to null.
                if (item.Name.EndsIgnoreCase(".sbsar") && !OpenThumbnail(item, imageSize, out thumb))
                {
                    var renderData = new RenderData(item, item.Name, cacheFile, maxSize, 0);
                    thumb = MaxOps.MaxScript.OnRenderPreview(listView, renderData, singleThread, false);
                    if (!singleThread)
                        return null;
                }

                var ext = AssetPath.GetExtension(item.Name).ToLowerInvariant();
                // An image-file list only contributes its first frame when no earlier step has
                // produced an image.
                if (ext == ".ifl" && thumb is null)
                {
                    thumb = GetIflFirstFrameThumbnail(item.Name, imageSize);
                }

                if (Extensions.Formats3D.Contains(ext) && !OpenThumbnail(item, imageSize, out thumb))
                {
                    var renderData = new RenderData(item, item.Name, cacheFile, maxSize, 0);
                    thumb = MaxOps.MaxScript.OnRenderPreview(listView, renderData, singleThread, false);
                    if (!singleThread)
                        return null;
                }

                // Any image from the specialised sources wins, so the preview-type switch below is
                // only reached with thumb null.
                if (thumb != null)
                {
                    thumbFlag = ThumbFlag.Yes | ThumbFlag.SingleFrame;
                    return thumb;
                }

                var previewFile = string.Empty;
                // FromNearImage and FromDataBase both read the item's ThumbFile; preview types not
                // listed leave previewFile empty, so the method returns null just below.
                switch (item.ItemData.GetPreviewType(imageSize))
                {
                    case ThumbType.Default:
                        previewFile = item.Name;
                        break;

                    case ThumbType.FromNearImage:
                        previewFile = item.ItemData.ThumbFile;
                        break;

                    case ThumbType.FromDataBase:
                        previewFile = item.ItemData.ThumbFile;
                        break;

                    case ThumbType.FromCache:
                        previewFile = item.DependentFiles.CacheFile;
                        break;

                    // The embedded preview is read in this call either way, but the image is only
                    // handed back in single-threaded mode.
                    case ThumbType.FromEmbded:
                        thumb = GetEmbdedThumbnail(item.Name, imageSize);
                        if (singleThread)
                        {
                            thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.LimitedFrames;
                            return thumb;
                        }

                        return null;

                    case ThumbType.InteractiveRender:
                        var previewData = new RenderData(item, item.Name, cacheFile, maxSize, 0);
                        thumb = MaxOps.MaxScript.OnRenderPreview(listView, previewData, singleThread, true);
                        if (singleThread)
                        {
                            thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.LimitedFrames;
                            return thumb;
                        }

                        return null;
                }

                // A blank preview path ends here with thumbFlag still SingleFrame.
                if (string.IsNullOrWhiteSpace(previewFile))
                    return null;

                // For raster previews, a true cacheLarge means a downscaled copy is kept under a
                // size-suffixed name; it is opened if present and otherwise created from
                // previewFile by CacheLargeImage.
                if (Formats.IsDotnetImageFormat(previewFile) || previewFile.EndsIgnoreCase(".png"))
                {
                    var thumbFile = Dependents.GetThumbCacheFileName(previewFile, out var cacheLarge);
                    if (cacheLarge)
                    {
                        maxSize = GetMaxSize(imageSize, ref thumbFile);
                        
                        if (AssetFile.Exists(thumbFile))
                        {
                            thumb = OpenThumbnail(thumbFile, imageSize);
                        }
                        else
                        {
                            thumb = CacheLargeImage(item, previewFile, thumbFile, maxSize);
                        }
                    }
                    else
                    {
                        // Only when the preview is the item's own media file is the Windows shell
                        // asked for its thumbnail first; a null result falls back to decoding the
                        // file directly.
                        if (item.Name == previewFile && Formats.IsMediaFormat(previewFile) && item.Shell != null)
                        {
                            var dimension = new System.Windows.Size(imageSize.Width, imageSize.Height);
                            thumb = item.Shell.GetImage(dimension, ShellThumbnailFormatOption.ThumbnailOnly);
                        }
                        if (thumb == null)
                        {
                            thumb = OpenThumbnail(previewFile, imageSize);
                        }
                    }

                    if (singleThread)
                    {
                        thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.LimitedFrames;
                        return thumb;
                    }

                    return null;
                }

                // Non-image previews use cacheFile, possibly size-suffixed: an existing file is
                // decoded and returned at the end with thumbFlag left at SingleFrame, otherwise
                // the item is rendered.
                if (AssetFile.Exists(cacheFile))
                {
                    thumb = OpenThumbnail(cacheFile, imageSize);
                }
                else
                {
                    var renderData = new RenderData(item, item.Name, cacheFile, maxSize, 150);
                    thumb = MaxOps.MaxScript.OnRenderPreview(listView, renderData, singleThread, true);
                    if (singleThread)
                    {
                        thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.LimitedFrames;
                        // A rendered image is written to cacheFile here only when the item has
                        // bitmap information, which is first stored in the image as a property
                        // item; without it the render is returned but not saved by this method.
                        if (thumb != null && item.BitmapInfo != default)
                        {
                            var bmpInfo = string.Join(Environment.NewLine, item.BitmapInfo.Format());
                            thumb.SetPropertyItem(bmpInfo);
                            Prinotix.Drawing.Thumbnail.SaveThumbnail(thumb, cacheFile);
                        }
                        return thumb;
                    }

                    return null;
                }

            }
            catch (InvalidOperationException e)
            {
                // Each handler logs the exception; an image obtained before the failure is still
                // returned with flag Yes, otherwise the result is null with DeviceNotReady and
                // Error.
                Logging.Instance.Error(e);
                thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.DeviceNotReady | ThumbFlag.Error;
            }
            catch (NotSupportedException e)
            {
                Logging.Instance.Error(e);
                thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.DeviceNotReady | ThumbFlag.Error;
            }
            catch (ArgumentException e)
            {
                Logging.Instance.Error(e);
                thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.DeviceNotReady | ThumbFlag.Error;
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e);
                thumbFlag = thumb != null ? ThumbFlag.Yes : ThumbFlag.DeviceNotReady | ThumbFlag.Error;
            }

            return thumb;
        }

        /// <summary>
        /// Returns a thumbnail of the first listed frame that exists on disk, or null when the list
        /// file is missing, no frame exists, the frame's format can't be decoded here, or any
        /// exception is raised (which is logged).
        /// </summary>
        internal static Image GetIflFirstFrameThumbnail(string iflFile, Size imageSize)
        {
            try
            {
                if (!System.IO.File.Exists(iflFile))
                    return null;

                var frameFile = IflFileManager.GetFrameFiles(iflFile).FirstOrDefault(System.IO.File.Exists);

                if (frameFile is null)
                    return null;

                if (!Formats.IsDotnetImageFormat(frameFile) &&
                    !Formats.IsFreeImageFormat(frameFile) &&
                    !frameFile.EndsIgnoreCase(".png"))
                    return null;

                // Only the requested width is passed as the target size.
                return Prinotix.Drawing.Thumbnail.ThumbnailFromFile(frameFile, null, null, imageSize.Width);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Get priority of thumbnail preview
        /// </summary>
        public static int GetPreviewPriority(string file)
        {
            // Maps a path to 0 for formats decoded directly (.NET, FreeImage or .png), 1 for
            // extensions with an embedded preview, and 2 for everything else, including blank
            // input.
            if (string.IsNullOrWhiteSpace(file))
                return 2;

            if (Formats.IsDotnetImageFormat(file) || Formats.IsFreeImageFormat(file) || file.EndsIgnoreCase(".png"))
                return 0;

            return ExtensionsManager.IsEmbdedPreviewExtension(file) ? 1 : 2;
        }

        /// <summary>
        /// Builds a thumbnail for a loose file and fills description with its size and, for raster
        /// images, bitmap details; sources are tried in order: direct decode, IES rendering,
        /// embedded preview, then the shell thumbnail and, if allowIcon, the shell icon. A zero
        /// size returns null with description unchanged, and allowShell false stops before the
        /// shell is consulted.
        /// </summary>
        public static Image GetThumbnail(string file, Size imageSize, ref string description, bool allowIcon = true, bool allowShell = true)
        {
            var size = AssetFile.GetFileSize(file);
            if (size == 0)
                return null;

            description = "File size: " + Strings.FormatSize((ulong)size);

            if (Formats.IsDotnetImageFormat(file) || Formats.IsFreeImageFormat(file) || file.EndsIgnoreCase(".png"))
            {
                var thumb = ThumbnailFromFile(file, null, null, imageSize.Width);
                // The line break is appended even when no bitmap info is found, leaving
                // description ending with a newline.
                description += Environment.NewLine;
                var bmpInfo = BitmapInfo.GetBitmapInfo(thumb);
                if (bmpInfo != default)
                    description += string.Join(Environment.NewLine, bmpInfo.Format());

                // A failed decode falls through to the later sources with description already
                // extended.
                if (thumb != null)
                    return thumb;
            }

            if (Extensions.IsPhotometric(file))
            {
                var thumb = IesRender.GetIesImage(file, imageSize.Width);
                if (thumb != null)
                    return thumb;
            }

            if (ExtensionsManager.IsEmbdedPreviewExtension(file))
            {
                var thumb = GetEmbdedThumbnail(file, imageSize);
                if (thumb != null)
                    return thumb;
            }
                

            if (!allowShell)
                return null;

            var shellFormat = ShellThumbnailFormatOption.ThumbnailOnly;
            var size2D = new System.Windows.Size(imageSize.Width, imageSize.Height);
            // The ShellObject is disposed on exit; when ThumbnailOnly yields nothing, the same
            // object is switched to IconOnly if allowIcon permits.
            using (var shellObject = ShellObject.FromParsingName(file))
            {
                if (shellObject?.Thumbnail != null)
                {
                    shellObject.Thumbnail.FormatOption = shellFormat;
                    var image = shellObject.Thumbnail.CustomSizeBitmap(size2D);
                    if (image == null && allowIcon)
                    {
                        shellObject.Thumbnail.FormatOption = ShellThumbnailFormatOption.IconOnly;
                        image = shellObject.Thumbnail.GetIconBitmap(size2D);
                    }
                        

                    if (image != null)
                        return image;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the larger request side, raised to at least 512 so small requests share one
        /// cache size; only above 512 is cacheFile renamed with a "-large-x{maxSize}" suffix before
        /// its extension, and a blank cacheFile is left as is.
        /// </summary>
        private static int GetMaxSize(Size imageSize, ref string cacheFile)
        {
            var maxSize = Math.Max(imageSize.Width, imageSize.Height);
            maxSize = Math.Max(512, maxSize);

            if (maxSize > 512 && !string.IsNullOrWhiteSpace(cacheFile))
                cacheFile = AssetPath.Combine(AssetPath.GetDirectoryName(cacheFile), AssetPath.GetFileNameWithoutExtension(cacheFile) + $"-large-x{maxSize}" + AssetPath.GetExtension(cacheFile));

            return maxSize;
        }

        /// <summary>
        /// Get Embded thumbnail
        /// </summary>
        public static Image GetEmbdedThumbnail(ListItemBase item, Size imageSize)
        {
            // Rejects a null item or blank name before extracting the embedded preview.
            if (item == null || string.IsNullOrWhiteSpace(item.Name))
                return null;

            return GetEmbdedThumbnail(item.Name, imageSize);
        }

        /// <summary>
        /// Get Embded thumbnail
        /// </summary>
        private static Image GetEmbdedThumbnail(string file, Size imageSize)
        {
            if (string.IsNullOrWhiteSpace(file))
                return null;

            // Dispatches on the lowercased extension: .max and .maxc share one reader, .rfa, .skp,
            // .rvt and .gsm share ExtractPngImage, and any other extension returns null.
            var ext = AssetPath.GetExtension(file).ToLowerInvariant();
            Image thumb = null;
            switch (ext)
            {
                case ".max":
                case ".maxc":
                    thumb = Prinotix.Drawing.Thumbnail.GetMaxImage(file, imageSize);
                    break;
                case ".dwg":
                    thumb = Prinotix.Drawing.Thumbnail.GetDwgImage(file, imageSize);
                    break;
                case ".fpx":
                    thumb = Prinotix.Drawing.Thumbnail.GetFrProxyImage(file, imageSize);
                    break;
                case ".gfx":
                    thumb = Prinotix.Drawing.Thumbnail.GetGfxImage(file, imageSize);
                    break;
                case ".rfa":
                case ".skp":
                case ".rvt":
                case ".gsm":
                    thumb = Prinotix.Drawing.Thumbnail.ExtractPngImage(file, imageSize);
                    break;
                case ".bip":
                    thumb = Prinotix.Drawing.Thumbnail.GetBipImage(file, imageSize);
                    break;
                case ".rpc":
                    thumb = Prinotix.Drawing.Thumbnail.GetRPCImage(file, imageSize, out var _, -1);
                    break;

            }

            return thumb;
        }

        /// <summary>
        /// Decodes sourceFile, scales it to fit a maxSize square on white, records its bitmap info
        /// on the item and saves the result to outFile when that info is set; returns null without
        /// work when the item has no shell, outFile already exists or sourceFile is missing.
        /// </summary>
        private static Image CacheLargeImage(ListItemBase item, string sourceFile, string outFile, int maxSize)
        {
            if (item.Shell == null || AssetFile.Exists(outFile) || !AssetFile.Exists(sourceFile))
                return null;

            try
            {
                byte[] imageBinary;
                using (var sourceStream = AssetFile.GetFileStream(sourceFile))
                using (var bufferedStream = new BufferedStream(sourceStream))
                {
                    int remainingLength = (int)sourceStream.Length;
                    var offset = 0;

                    imageBinary = new byte[remainingLength];
                    // The whole file is buffered in memory: files under 7.5 MB (7,864,320 bytes)
                    // use one Read call, larger ones are read in 0x4000 (16,384) byte chunks until
                    // the length is used up or Read returns 0.
                    if (remainingLength < 7.5 * 1024 * 1024)
                    {
                        bufferedStream.Read(imageBinary, offset, remainingLength);
                    }
                    else
                    {
                        while (remainingLength > 0)
                        {
                            var read = bufferedStream.Read(imageBinary, offset, remainingLength >= 0x4000 ? 0x4000 : remainingLength);
                            if (read == 0)
                                break;  // EOF
                            offset += read;
                            remainingLength -= read;
                        }
                    }
                }
                // outFile is checked again after reading, so a file that appeared during the read
                // is not overwritten and the call returns null.
                if (imageBinary.Length == 0 || AssetFile.Exists(outFile))
                    return null;

                using (var inputStream = new MemoryStream(imageBinary))
                {
                    Bitmap bmpSource;
                    // Copying into a new Bitmap, with its property items, keeps the pixels and
                    // metadata after the stream-backed image is disposed at the end of this block.
                    using (var image = new Bitmap(inputStream, false))
                    {
                        bmpSource = new Bitmap(image);
                        foreach (PropertyItem propertyitem in image.PropertyItems)
                            bmpSource.SetPropertyItem(propertyitem);
                    }
                        
                    var thumbBound = new Size(maxSize, maxSize);
                    var size = ImageUtils.GetSizedImageBounds(bmpSource.Size, thumbBound, true);
                    var img = new Bitmap(size.Width, size.Height);
                    using (var g = Graphics.FromImage(img))
                    {
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.Clear(Color.White);
                        g.DrawImage(bmpSource, 0, 0, size.Width, size.Height);
                    }

                    // The info is taken from the full-size source, so it describes the original
                    // image rather than the scaled copy.
                    item.BitmapInfo = new BitmapInfo(bmpSource);
                    bmpSource.Dispose();
                    if (item.BitmapInfo != default)
                    {
                        var bmpInfo = string.Join(Environment.NewLine, item.BitmapInfo.Format());
                        
                        img.SetPropertyItem(bmpInfo);
                        Prinotix.Drawing.Thumbnail.SaveThumbnail(img, outFile);
                    }
                    return img;
                }
            }
            catch (Exception e)
            {
                // On failure the item is marked DeviceNotReady with Error unless HasThumbFlag
                // reports those flags already set, and null is returned.
                if (!item.HasThumbnail.HasThumbFlag(ThumbFlag.DeviceNotReady | ThumbFlag.Error))
                    item.HasThumbnail = ThumbFlag.DeviceNotReady | ThumbFlag.Error;
                Logging.Instance.Error(e);
            }
            
            return null;
        }

        /// <summary>
        /// Looks for a thumbnail already on disk and returns true with the image when one opens; it
        /// never renders, but may create a large cached copy through CacheLargeImage.
        /// </summary>
        private static bool OpenThumbnail(ListItemBase item, Size imageSize, out Image thumbImage)
        {
            try
            {
                if (FileEx.Exists(item.ItemData.ThumbFile))
                {
                    // embdedThumb keeps the name from GetThumbCacheFileName before GetMaxSize may
                    // add the size suffix to thumbFile, so both the large and the normal cached
                    // file can be tried.
                    var thumbFile = Dependents.GetThumbCacheFileName(item.ItemData.ThumbFile, out var needCache);
                    var embdedThumb = thumbFile;
                    var maxSize = GetMaxSize(imageSize, ref thumbFile);
                    if (needCache && !AssetFile.Exists(thumbFile)) // It is preprocessed embded thumbnail
                    {
                        // No large copy is built when the thumb file is the item's own cache file;
                        // the method reports a miss instead.
                        if (item.ItemData.ThumbFile.Equals(item.DependentFiles.CacheFile))
                        {
                            thumbImage = null;
                            return false;
                        }

                        thumbImage = CacheLargeImage(item, item.ItemData.ThumbFile, thumbFile, maxSize);
                        return thumbImage != null;
                    }
                        
                    else if (AssetFile.Exists(thumbFile))
                    {
                        // An existing large file decides the result alone; if it can't be opened,
                        // the normal-size file is not tried.
                        thumbImage = OpenThumbnail(thumbFile, imageSize);
                        return thumbImage != null;
                    }
                    else if (AssetFile.Exists(embdedThumb) && (thumbImage = OpenThumbnail(embdedThumb, imageSize)) != null)
                        return true;
                }
                else
                {
                    // Without a ThumbFile, the size-suffixed cache file is tried first and the
                    // unsuffixed cache file second; the GetMaxSize return value is not needed
                    // here.
                    var thumbFile = item.DependentFiles.CacheFile;
                    GetMaxSize(imageSize, ref thumbFile);
                    if (AssetFile.Exists(thumbFile))
                    {
                        thumbImage = OpenThumbnail(thumbFile, imageSize);
                        return thumbImage != null;
                    }
                    else if (item.DependentFiles.CacheFile != thumbFile && AssetFile.Exists(item.DependentFiles.CacheFile) && (thumbImage = OpenThumbnail(item.DependentFiles.CacheFile, imageSize)) != null)
                        return true;
                }
            }
            catch (Exception)
            {
                // Any exception marks the item as failed and reports a miss; the exception itself
                // is not logged.
                item.HasThumbnail = ThumbFlag.DeviceNotReady | ThumbFlag.Error;
            }

            thumbImage = null;
            return false;
        }


        /// <summary>
        /// Decodes a .NET-readable image file other than .ico and fits it into imageSize; other
        /// formats return null.
        /// </summary>
        private static Image OpenThumbnail(string thumbFile, Size imageSize)
        {
            if (!Formats.IsDotnetImageFormat(thumbFile) || thumbFile.EndsIgnoreCase(".ico"))
                return null;

            using (var stream = AssetFile.GetFileStream(thumbFile))
            using (var original = new Bitmap(stream, false))
            {
                var size = ImageUtils.GetSizedImageBounds(original.Size, imageSize, false);
                // A new canvas is drawn when the fit is narrower than the original or the source
                // has alpha, so transparent areas end up on white.
                if (size.Width < original.Width || Image.IsAlphaPixelFormat(original.PixelFormat))
                {
                    var img = new Bitmap(size.Width, size.Height);
                    using (var g = Graphics.FromImage(img))
                    {
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.Clear(Color.White);
                        g.DrawImage(original, 0, 0, size.Width, size.Height);
                    }

                    return img;
                }

                // Otherwise the pixels are copied to a new Bitmap so the result stays valid after
                // the stream and the decoded original are disposed.
                return new Bitmap(original);
            }
        }
    }
}
