/*
 * Exposes embedded image resources as Bitmap properties; each read wraps the resource bytes in a
 * new MemoryStream and returns a new Bitmap, so every access yields a separate instance.
 */
using System.Drawing;
using System.IO;
using Prinotix.Manager.Properties;

namespace Prinotix.Manager.Properties
{
    using Prinotix.Manager.Properties;
    internal static partial class ResourceImages
    {
        public static Bitmap Add_File_to_Gallery => new(new MemoryStream(Resources.Add_File_to_Gallery));
        
        public static Bitmap edit => new(new MemoryStream(Resources.edit));
        public static Bitmap Icon_Default => new(new MemoryStream(Resources.Icon_Default));
        
        public static Bitmap next_big => new(new MemoryStream(Resources.next_big));

    }
}
