/*
 * Decodes embedded preview images into Bitmaps, one property per image, each built from its bytes
 * in Resources on every read.
 */
using System.Drawing;
using System.IO;

namespace Prinotix.Manager.Assets.AssignPreviews.Properties
{
    internal static class ResourceImages
    {
        #region property

        public static Bitmap CustomDirectories
        {
            // Each read allocates a new MemoryStream and Bitmap, so callers get a separate image
            // every time and should dispose it.
            get { return new Bitmap(new MemoryStream(Resources.CustomDirectories)); }
        }

        public static Bitmap NearestDirectories
        {
            get { return new Bitmap(new MemoryStream(Resources.NearestDirectories)); }
        }

        public static Bitmap ParentDirectory
        {
            get { return new Bitmap(new MemoryStream(Resources.ParentDirectory)); }
        }

        public static Bitmap SameDirectory
        {
            get { return new Bitmap(new MemoryStream(Resources.SameDirectory)); }
        }

        public static Bitmap Subdirectory
        {
            // Reading this property follows the same per-read decoding as the others.
            get { return new Bitmap(new MemoryStream(Resources.Subdirectory)); }
        }

        #endregion
    }
}
