// Stand-in for the Windows API Code Pack Shell's thumbnails: pictures that System.Drawing reads are
// scaled to the asked size; other items get their associated icon.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>Whether a thumbnail, an icon, or either is wanted.</summary>
    public enum ShellThumbnailFormatOption
    {
        Default = 0,
        ThumbnailOnly = 1,
        IconOnly = 2,
    }

    /// <summary>The usual icon sizes.</summary>
    public static class DefaultIconSize
    {
        public static readonly System.Windows.Size Small = new System.Windows.Size(16, 16);
    }

    /// <summary>The thumbnail and icon of a shell item.</summary>
    public class ShellThumbnail
    {
        private static readonly string[] PictureExtensions = { ".bmp", ".png", ".jpg", ".jpeg", ".gif", ".tif", ".tiff", ".ico" };
        private readonly ShellObject _shell;

        internal ShellThumbnail(ShellObject shell)
        {
            _shell = shell;
        }

        public ShellThumbnailFormatOption FormatOption { get; set; }

        /// <summary>The thumbnail at the largest standard size (1024 x 1024).</summary>
        public Bitmap ExtraLargeBitmap => CustomSizeBitmap(new System.Windows.Size(1024, 1024));

        /// <summary>The item's picture fitted into <paramref name="size"/>; null when it has none and only a thumbnail is wanted.</summary>
        public Bitmap CustomSizeBitmap(System.Windows.Size size)
        {
            if (FormatOption != ShellThumbnailFormatOption.IconOnly)
            {
                var picture = Picture(size);
                if (picture != null || FormatOption == ShellThumbnailFormatOption.ThumbnailOnly)
                {
                    return picture;
                }
            }
            return GetIconBitmap(size);
        }

        /// <summary>The item's associated icon drawn at <paramref name="size"/>.</summary>
        public Bitmap GetIconBitmap(System.Windows.Size size)
        {
            Icon icon = null;
            if (_shell is ShellFile)
            {
                try
                {
                    icon = Icon.ExtractAssociatedIcon(_shell.ParsingName);
                }
                catch (Exception)
                {
                    icon = null;
                }
            }
            icon ??= _shell is ShellContainer ? SystemIcons.WinLogo : SystemIcons.Application;
            using (var source = icon.ToBitmap())
            {
                return Fit(source, size);
            }
        }

        private Bitmap Picture(System.Windows.Size size)
        {
            if (!(_shell is ShellFile) || !PictureExtensions.Contains(Path.GetExtension(_shell.ParsingName).ToLowerInvariant()))
            {
                return null;
            }
            try
            {
                using (var stream = File.OpenRead(_shell.ParsingName))
                using (var source = Image.FromStream(stream))
                {
                    return Fit(source, size);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Bitmap Fit(Image source, System.Windows.Size size)
        {
            var width = Math.Max(1, (int)size.Width);
            var height = Math.Max(1, (int)size.Height);
            var scale = Math.Min((double)width / source.Width, (double)height / source.Height);
            var target = new Size(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)));
            var bitmap = new Bitmap(target.Width, target.Height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(source, 0, 0, target.Width, target.Height);
            }
            return bitmap;
        }
    }
}
