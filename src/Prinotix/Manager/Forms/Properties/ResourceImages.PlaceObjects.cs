/*
 * Exposes stored resource data as Bitmap properties, each decoded from a memory stream over that
 * data.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms.Properties
{
    static partial class ResourceImages
    {
        /// <summary>
        /// Every read builds a new Bitmap and stream, so each caller owns and disposes its own
        /// copy; the stream stays open because a Bitmap needs its source stream for its lifetime.
        /// </summary>
        public static Bitmap ButtonSelectNodes => new Bitmap(new MemoryStream(Resources.ButtonSelectNodes));
        public static Bitmap ButtonSelectSurfaces => new Bitmap(new MemoryStream(Resources.ButtonSelectSurfaces));
        public static Bitmap ButtonStopPaint => new Bitmap(new MemoryStream(Resources.ButtonStopPaint));
        public static Bitmap CheckBoxSmartAlign => new Bitmap(new MemoryStream(Resources.CheckBoxSmartAlign));
    }
}
