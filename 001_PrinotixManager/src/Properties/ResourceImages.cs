using System.Drawing;

namespace Prinotix.Manager.Properties
{
    /// <summary>
    /// The batch window's images, under the names its newer copy (017) reads.
    /// </summary>
    internal static partial class ResourceImages
    {
        public static Bitmap arrow => Resources.arrow;

        public static Icon batch_icon => Resources.Batch_Relink_Icon;
    }
}
