/*
 * Caches one shell icon per file extension in four fixed-size 32-bit image lists, shared through a
 * lazily created singleton. Callers look up an icon with GetImage and, on a miss, store one with
 * AddImage under the same path and size. Both methods map the size to its list and key the entry
 * by the lower-cased extension that AssetPath.GetExtension returns for the path. The static
 * Dispose releases all four lists and clears the singleton, so the next Instance access starts
 * with empty lists.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Prinotix.IO;

namespace Prinotix.Manager.ShellControls
{
    internal class IconsImageList
    {
        private static IconsImageList _instance;
        /// <summary>
        /// If two threads reach an unset instance together, each may build one, but CompareExchange
        /// stores only the first, and both callers return the stored instance rather than their
        /// own.
        /// </summary>
        public static IconsImageList Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                IconsImageList newInstance = new IconsImageList();
                Interlocked.CompareExchange(ref _instance, newInstance, null);

                return _instance;
            }
        }

        /// <summary>
        /// Each member's value is its edge in pixels, so the constructor casts it straight into a
        /// square Size; Small gives 16 by 16 and ExtraLarge gives 256 by 256.
        /// </summary>
        public enum ImageSize
        {
            Unknown = 0,
            Small = 16,
            Medium = 32,
            Large = 48,
            ExtraLarge = 256
        }

        private IconsImageList()
        {
            SmallImageList = new ImageList()
            {
                ImageSize = new Size((int)ImageSize.Small, (int)ImageSize.Small), ColorDepth = ColorDepth.Depth32Bit
            };
            MediumImageList = new ImageList()
            {
                ImageSize = new Size((int)ImageSize.Medium, (int)ImageSize.Medium), ColorDepth = ColorDepth.Depth32Bit
            };
            LargeImageList = new ImageList()
            {
                ImageSize = new Size((int)ImageSize.Large, (int)ImageSize.Large), ColorDepth = ColorDepth.Depth32Bit
            };

            ExtraLargeImageList = new ImageList()
            {
                ImageSize = new Size((int)ImageSize.ExtraLarge, (int)ImageSize.ExtraLarge),
                ColorDepth = ColorDepth.Depth32Bit
            };
        }

        private ImageList SmallImageList { get; }
        private ImageList MediumImageList { get; }
        private ImageList LargeImageList { get; }
        private ImageList ExtraLargeImageList { get; }

        /// <summary>
        /// Returns null for a blank path, for Unknown or any other size that has no list, and when
        /// no icon has been stored yet for the extension.
        /// </summary>
        public Image GetImage(string path, ImageSize size)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            ImageList list;
            switch (size)
            {
                case ImageSize.Small:
                    list = SmallImageList;
                    break;
                case ImageSize.Medium:
                    list = MediumImageList;
                    break;
                case ImageSize.Large:
                    list = LargeImageList;
                    break;
                case ImageSize.ExtraLarge:
                    list = ExtraLargeImageList;
                    break;
                default:
                    return null;
            }

            // Lower-casing builds the key the same way here and in AddImage, whatever the case of
            // the path's extension.
            string key = AssetPath.GetExtension(path)?.ToLowerInvariant();
            if (list != null && list.Images.ContainsKey(key))
            {
                return list.Images[key];
            }

            return null;
        }

        public void AddImage(string path, ImageSize size, Image image)
        {
            if (string.IsNullOrWhiteSpace(path) || image == null)
            {
                return;
            }

            ImageList list;
            switch (size)
            {
                case ImageSize.Small:
                    list = SmallImageList;
                    break;
                case ImageSize.Medium:
                    list = MediumImageList;
                    break;
                case ImageSize.Large:
                    list = LargeImageList;
                    break;
                case ImageSize.ExtraLarge:
                    list = ExtraLargeImageList;
                    break;
                default:
                    return;
            }

            string key = AssetPath.GetExtension(path)?.ToLowerInvariant();
            // The first image stored for an extension and size wins; later adds for that key are
            // ignored, so an icon cannot be replaced through this method.
            if (list != null && !list.Images.ContainsKey(key))
            {
                list.Images.Add(key, image);
            }
        }

        public static void Dispose()
        {
            if (_instance == null)
            {
                return;
            }

            // The field is cleared before the lists are disposed, so a later Instance call builds
            // new lists instead of returning the disposed ones.
            IconsImageList instance = _instance;
            _instance = null;
            instance.SmallImageList?.Dispose();
            instance.MediumImageList?.Dispose();
            instance.LargeImageList?.Dispose();
            instance.ExtraLargeImageList?.Dispose();
            instance = null;
        }
    }
}
