/*
 * Renders the application's SVG icons into bitmaps and caches them in one dictionary per DPI
 * bucket, keyed by resource name. GetImage reaches the cache through CurrentImageList, which picks
 * the bucket from the cached DPI and builds an ImageListStruct on first use; that struct fills its
 * dictionary lazily through FillImageList. Switching UseDarkIcons re-renders the current bucket
 * and paints the results into the existing bitmaps under a shared lock, so references already
 * handed out stay valid. Dispose frees every bucket's bitmaps and resets the DPI so the next
 * request renders again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Resources;
using Prinotix.Drawing;
using Prinotix.Resources.Properties;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.Resources
{
    public static class Images
    {
        /// <summary>
        /// Holds the rendered icons for one DPI bucket together with the dark-mode setting they
        /// were rendered with.
        /// </summary>
        private class ImageListStruct
        {
            private bool _useDark;
            private Dictionary<string, Image> _images;
            /// <summary>
            /// Keys whose render ignores dark mode. FillImageList gives them no dark background,
            /// and the UseDark setter skips repainting them.
            /// </summary>
            private readonly List<string> _excludeInvert;

            public ImageListStruct(Dpi dpi)
            {
                Dpi = dpi;
                // Copies the global dark setting at creation, so a bucket created after a toggle
                // starts in the current mode.
                _useDark = _useDarkIcons;
                _excludeInvert = new List<string>()
                {
                    "open_ies_window",
                    "check_mark_hightlight",
                    "check_mark_indeterminate_hightlight",
                    "folder_open_highlight",
                    "folder_closed_highlight",
                    "folder_open_highlight_subdirs",
                    "folder_closed_highlight_subdirs",
                    "description",
                    "star_active",
                    "star_white",
                    "gallery",
                    "close",
                };
            }

            public Dpi Dpi { get; private set; }

            /// <summary>
            /// Renders everything on the first read only. After DisposeImageList sets the field to
            /// null, the next read renders again.
            /// </summary>
            public Dictionary<string, Image> ImageList
            {
                get
                {
                    if (_images != null)
                        return _images;

                    _images = new Dictionary<string, Image>();
                    FillImageList(ref _images, _useDark, _excludeInvert);
                    return _images;
                }
            }

            public bool UseDark
            {
                get => _useDark;
                // Repaints in place instead of swapping dictionaries, so Image objects that
                // callers already hold show the new mode.
                set
                {
                    if (_useDark == value)
                        return;
                    _useDark = value;
                    // Forces the original list to exist before it is painted over. Both lists come
                    // from the same resources, so their keys match.
                    var imageList = ImageList;
                    var imageListNew = new Dictionary<string, Image>();
                    FillImageList(ref imageListNew, _useDark, _excludeInvert);

                    lock (_lockObject)
                    {
                        foreach (var fileMandatory in imageListNew)
                        {
                            if (!_excludeInvert.Contains(fileMandatory.Key))
                            {
                                // Clears the existing pixels first, then paints the new render
                                // onto the old bitmap.
                                var g = Graphics.FromImage(imageList[fileMandatory.Key]);
                                // Clearing to transparent first stops pixels of the old render
                                // from showing through transparent areas of the new one.
                                g.Clear(Color.Transparent);
                                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                g.DrawImage(imageListNew[fileMandatory.Key], Point.Empty);
                            }
                        }
                    }
                    // The new renders serve only as a source for copying pixels, so they are
                    // disposed here.
                    ClearImageList(ref imageListNew);
                }
            }

            public void DisposeImageList()
            {
                ClearImageList(ref _images);
            }

            /// <summary>
            /// Disposes every bitmap and nulls the caller's reference through ref, which makes
            /// ImageList rebuild on its next read.
            /// </summary>
            private void ClearImageList(ref Dictionary<string, Image> images)
            {
                if (images == null)
                    return;
                foreach (var image in images.Values)
                {
                    image?.Dispose();
                }
                images.Clear();
                images = null;
            }
        }

        /// <summary>
        /// Each value is the DPI at the top of its bucket, and GetDpiScaleFactor divides it by 96:
        /// Medium gives 1.25 and Large gives 140/96 ≈ 1.46.
        /// </summary>
        public enum Dpi
        {
            [Description("20")]
            Unknown = 0,
            [Description("20")]
            Small = 96,
            [Description("24")]
            Medium = 120,
            [Description("30")]
            Large = 140,
        }

        /// <summary>
        /// Holds one ImageListStruct per bucket and stays null until CurrentImageList is first
        /// read.
        /// </summary>
        private static Dictionary<Dpi, ImageListStruct> _imageList;
        private static Dpi dpiCurrent = Dpi.Unknown;
        private static bool _useDarkIcons;
        /// <summary>
        /// Serializes the in-place repaint in the UseDark setter.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static string _executablePath;

        public static bool UseDarkIcons
        {
            get => _useDarkIcons;

            // Only the bucket for the current DPI is repainted. Buckets already built for other
            // DPIs keep their old mode.
            set
            {
                if (_useDarkIcons == value)
                    return;

                _useDarkIcons = value;
                CurrentImageList.UseDark = _useDarkIcons;
            }
        }

        public static Image GetImage(string key)
        {
            // A blank or unknown key yields null. The first call for a bucket renders all of its
            // icons.
            if (string.IsNullOrWhiteSpace(key) || !CurrentImageList.ImageList.ContainsKey(key))
                return null;

            return CurrentImageList.ImageList[key];
        }

        public static float GetDpiScaleFactor()
        {
            var dpi = GetCurrentDpi();
            float resolutionScaleFactor = (float)dpi / 96;

            return resolutionScaleFactor;
        }

        /// <summary>
        /// Reads the screen DPI only when nothing is cached or update is true. Up to 96 maps to
        /// Small, above 96 up to 120 to Medium, and above 120 to Large; e.g. 144 gives Large and
        /// 120 gives Medium. Changing the cached value switches which bucket CurrentImageList
        /// serves.
        /// </summary>
        public static Dpi GetCurrentDpi(bool update = false)
        {
            if (!update && dpiCurrent != Dpi.Unknown)
                return dpiCurrent;

            float dpi = ImageUtils.GetCurrentDpiX();

            if (dpi > 96f)
            {
                if (dpi > 120)
                    dpiCurrent = Dpi.Large;
                else
                    dpiCurrent = Dpi.Medium;
            }
            else
                dpiCurrent = Dpi.Small;

            return dpiCurrent;
        }

        private static ImageListStruct CurrentImageList
        {
            get
            {
                // Inside the Visual Studio process the bucket is pinned to Small.
                if (IsInDesignMode())
                {
                    dpiCurrent = Dpi.Small;
                }
                if (dpiCurrent == Dpi.Unknown)
                    GetCurrentDpi();

                if (_imageList != null && _imageList.ContainsKey(dpiCurrent))
                    return _imageList[dpiCurrent];

                if (_imageList == null)
                    _imageList = new Dictionary<Dpi, ImageListStruct>();

                var imageList = new ImageListStruct(dpiCurrent);
                _imageList[dpiCurrent] = imageList;
                return _imageList[dpiCurrent];
            }
        }

        private static void FillImageList(ref Dictionary<string, Image> imageList, bool useDark, List<string> excludeInvert)
        {
            if (imageList == null)
                imageList = new Dictionary<string, Image>();

            // Reads the en-US resource set and sorts the keys case-insensitively, which fixes the
            // processing order. Two keys that differ only by case make Add throw.
            var resourceSet = Properties.Resources.ResourceManager.GetResourceSet(new CultureInfo("en-US"), true, true);

            var files = new SortedDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (System.Collections.DictionaryEntry file in resourceSet)
            {
                if (file.Key == null)
                    continue;
                files.Add(file.Key.ToString(), file.Value);
            }

            var resizeImages = new Dictionary<string, Size>()
            {
                { "next_big", new Size(60, 120) }
            };

            var createNewCopy = new Dictionary<string, string>()
            {
                { "next_big", "prev_big" },
                { "navigate_forward", "navigate_back" },
                { "next", "previous" },
                { "sort_asc", "sort_desc" }
            };

            var createNewCopyTransposate = new Dictionary<string, string>()
            {
                { "sort_asc", "go_to_button" },
            };

            var add1PixelSize = new[] { "refresh" };
            var add2PixelSize = new[] { "filetype_filter", "filter_category", "filter_description", "filter_no_category", "filter_no_description", "filter_no_preview", "filter_preview", "filter_renderer", "filter_version" };

            // The icon size comes from the raw DPI, not from the bucket value. At 96 DPI the
            // factor is 1 and the base size 18. At 144 DPI it is exactly 1.5, which is not
            // reduced, giving 27. At 192 DPI it is 2 / 1.2 ≈ 1.67, giving 30.
            float resolutionScaleFactor = (float)ImageUtils.GetCurrentDpiX() / 96;


            // Let the images not be bigger on HD and 4K monitors
            if (resolutionScaleFactor > 1.5)
            {
                resolutionScaleFactor /= 1.2f;
            }

            var size = (int)(18 * resolutionScaleFactor);
            foreach (var file in files)
            {
                if (file.Key == null || !(file.Value is byte[] fileBytes))
                    continue;

                // Keeps only resources whose bytes start with '<', either directly or after a
                // UTF-8 byte order mark, that is XML text such as SVG.
                if (fileBytes.Length < 4 || fileBytes[0] != 0x3C && !(fileBytes[0] == 0xEF && fileBytes[1] == 0xBB && fileBytes[2] == 0xBF && fileBytes[3] == 0x3C))
                    continue;

                var fileName = file.Key;

                int newSize = size;

                // The size increases are exclusive and checked in this order: "x_" keys get +4,
                // the listed filter keys +2 and refresh +1.
                if (fileName.StartsWith("x_"))
                {
                    newSize = newSize + 4;
                }
                else if (add2PixelSize.Contains(fileName))
                {
                    newSize = newSize + 2;
                }
                else if (add1PixelSize.Contains(fileName))
                {
                    newSize = newSize + 1;
                }
                var useDarkInvert = useDark;
                if (excludeInvert.Contains(fileName))
                    useDarkInvert = false;

                var colorBackground = Color.Empty;
                // Dark mode gets an opaque near-black background (10,10,10). Otherwise Color.Empty
                // is passed.
                if (useDarkInvert)
                {
                    var color = 40;
                    color = 10;
                    colorBackground = Color.FromArgb(255, color, color,color);
                }

                var changeColor = Color.FromArgb(54, 184, 222);

                int newSizeWidth;
                // next_big ignores the DPI size and uses the fixed width 60. Its Height is not
                // read, though the second size argument works out to 120.
                if (resizeImages.Keys.Contains(fileName))
                {
                    newSizeWidth = resizeImages[fileName].Width;
                }
                else
                {
                    newSizeWidth = newSize;
                }
                // The second size argument is always twice the first, e.g. 18 and 36 at 96 DPI.
                Image image = SvgRender.GetImage(fileBytes, newSizeWidth, newSizeWidth * 2, false, false, colorBackground, 0.4f, changeColor);
                
                imageList[fileName] = image;

                // Adds a 180-degree rotated clone under the mapped key, e.g. navigate_forward
                // gives navigate_back. The clone is a separate bitmap, so disposing one leaves the
                // other intact.
                if (createNewCopy.Keys.Contains(fileName))
                {
                    var newFile = createNewCopy[fileName];
                    var copyImage = (Bitmap)image.Clone();
                    copyImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    imageList[newFile] = copyImage;
                }

                // sort_asc also yields go_to_button, rotated 90 degrees.
                if (createNewCopyTransposate.Keys.Contains(fileName))
                {
                    var newFile = createNewCopyTransposate[fileName];
                    var copyImage = (Bitmap)(image.Clone());
                    copyImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    imageList[newFile] = copyImage;
                }
            }
        }

        public static void Dispose()
        {
            // _imageList must already exist. Buckets stay in the dictionary with their lists
            // nulled, so later GetImage calls render again, and resetting dpiCurrent makes the DPI
            // be read again.
            foreach (var imageList in _imageList.Values)
            {
                imageList.DisposeImageList();
            }

            dpiCurrent = Dpi.Unknown;
        }

        private static bool IsInDesignMode()
        {
            // The executable name is cached after the first call.
            _executablePath = _executablePath ?? Path.GetFileName(Application.ExecutablePath).ToLowerInvariant();

            return _executablePath == "devenv.exe";
        }
    }
}
