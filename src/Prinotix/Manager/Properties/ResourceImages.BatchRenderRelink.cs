using System.Drawing;

namespace Prinotix.Manager.Properties
{
    /// <summary>
    /// The batch window's images, under the names that BatchRenderRelink reads.
    /// </summary>
    internal static partial class ResourceImages
    {
        public static Bitmap arrow => Resources.arrow;

        public static Icon batch_icon => Resources.Batch_Relink_Icon;

        /// <summary>The picture of a frame whose file is missing (the main window's animated previews).</summary>
        public static Bitmap Missing_File => new Bitmap(new System.IO.MemoryStream(Resources.Missing_File));
    }
}
