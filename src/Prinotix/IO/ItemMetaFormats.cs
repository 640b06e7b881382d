using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Prinotix.Manager.Settings;

namespace Prinotix.IO
{
    /// <summary>The comment of a picture: the description its EXIF data holds, where System.Drawing reads the format.</summary>
    public class ImageMeta : ItemMeta
    {
        private const int ImageDescriptionTag = 0x010E;

        public ImageMeta(string file) : base(file) { }

        public static bool IsSupportFormat(string file) => !string.IsNullOrWhiteSpace(file) && file.IsDotnetImageFormat();

        protected override string ReadDescription()
        {
            try
            {
                using var stream = File.OpenRead(ItemID);
                using var image = Image.FromStream(stream, false, false);
                if (!image.PropertyIdList.Contains(ImageDescriptionTag))
                {
                    return null;
                }
                var value = image.GetPropertyItem(ImageDescriptionTag).Value;
                return Encoding.UTF8.GetString(value).TrimEnd('\0').Trim();
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException || ex is OutOfMemoryException)
            {
                return null;
            }
        }
    }

    /// <summary>The comment of a photometric (IES, LDT) file.</summary>
    public class IesMeta : ItemMeta
    {
        public IesMeta(string file) : base(file) { }

        public static bool IsSupportFormat(string file) =>
            !string.IsNullOrWhiteSpace(file) && (file.EndsWith(".ies", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".ldt", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The comment of a GrowFX plant file.</summary>
    public class GrowFxMeta : ItemMeta
    {
        public GrowFxMeta(string file) : base(file) { }

        public static bool IsSupportFormat(string file) => !string.IsNullOrWhiteSpace(file) && file.EndsWith(".gfx", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The comment of a scene or model file; a scene's own summary gives it where it was read already.</summary>
    public class ModelMeta : ItemMeta
    {
        public ModelMeta(string file) : base(file) { }

        public ModelMeta(string file, string description) : base(file)
        {
            Source = MetaSource.File;
            Update(description);
        }

        public static bool IsSupportFormat(string file) => ExtensionsManager.IsModelExtension(file, false);
    }
}
