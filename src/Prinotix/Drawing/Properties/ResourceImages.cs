using System.IO;
using System.Drawing;

namespace Prinotix.Drawing.Properties
{
    /// <summary>
    /// Class containing template images.
    /// </summary>
    internal static class ResourceImages
    {
        /// <summary>
        /// Template.
        /// <para>Description</para>
        /// <para>サムネイルイラスト説明文書シート.jpg</para>
        /// <para>72 x 72</para>
        /// </summary>
        public static Bitmap template_description { get { return new Bitmap(new MemoryStream(Resources.template_description)); } }
    }
}
