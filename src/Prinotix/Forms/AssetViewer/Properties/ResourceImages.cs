using System.Drawing;
using System.IO;

namespace Prinotix.Forms.AssetViewer.Properties
{
    /// <summary>
    /// The asset viewer's images; its missing-frame picture is the manager's Missing_File.
    /// </summary>
    internal static class ResourceImages
    {
        public static Bitmap Missing_File => new Bitmap(new MemoryStream(Prinotix.Manager.Properties.Resources.Missing_File));
    }
}
