/*
 * Turns embedded image bytes into GDI+ bitmaps for the pivot-point images: each property reads the
 * byte array from the Resources property of the same name and decodes it on every access. No
 * bitmap is cached, so two reads of one property give two separate Bitmap objects, each with its
 * own MemoryStream and each owned by its caller. The names mirror Resources one for one:
 * pivot_empty plus sphere_1 through sphere_27. Adding an image means adding a byte[] property in
 * Resources and a wrapper here with the same name.
 */
using System.IO;
using System.Drawing;

namespace Prinotix.Manager.Forms.Properties
{
    static partial class ResourceImages
    {
        /// <summary>
        /// The getter runs on every read, so a form that shows this image in several controls gets
        /// independent copies; a caller that keeps one should dispose it when it is no longer
        /// drawn.
        /// </summary>
        public static Bitmap pivot_empty
        {
            get
            {
                // The MemoryStream is not disposed here because GDI+ may read a Bitmap's source
                // stream for as long as the bitmap lives, and closing it early can make later
                // drawing or saving fail. A null byte array makes the MemoryStream constructor
                // throw ArgumentNullException, and bytes that are not a valid image make the
                // Bitmap constructor throw ArgumentException.
                return new Bitmap(new MemoryStream(Properties.Resources.pivot_empty));
            }
        }
        /// <summary>
        /// The sphere number exists only in the property name; nothing here maps an int to an
        /// image, so a caller choosing a sphere by number has to switch over these names itself.
        /// </summary>
        public static Bitmap sphere_1
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_1));
            }
        }
        public static Bitmap sphere_2
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_2));
            }
        }
        public static Bitmap sphere_3
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_3));
            }
        }
        public static Bitmap sphere_4
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_4));
            }
        }
        public static Bitmap sphere_5
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_5));
            }
        }
        public static Bitmap sphere_6
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_6));
            }
        }
        public static Bitmap sphere_7
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_7));
            }
        }
        public static Bitmap sphere_8
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_8));
            }
        }
        public static Bitmap sphere_9
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_9));
            }
        }
        public static Bitmap sphere_10
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_10));
            }
        }
        public static Bitmap sphere_11
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_11));
            }
        }
        public static Bitmap sphere_12
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_12));
            }
        }
        public static Bitmap sphere_13
        {
            get
            {
                // Decoding is paid per read: reading all 27 sphere properties on every paint
                // decodes 27 images each time, so a caller that reads them repeatedly should keep
                // the result.
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_13));
            }
        }
        public static Bitmap sphere_14
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_14));
            }
        }
        public static Bitmap sphere_15
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_15));
            }
        }
        public static Bitmap sphere_16
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_16));
            }
        }
        public static Bitmap sphere_17
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_17));
            }
        }
        public static Bitmap sphere_18
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_18));
            }
        }
        public static Bitmap sphere_19
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_19));
            }
        }
        public static Bitmap sphere_20
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_20));
            }
        }
        public static Bitmap sphere_21
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_21));
            }
        }
        public static Bitmap sphere_22
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_22));
            }
        }
        public static Bitmap sphere_23
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_23));
            }
        }
        public static Bitmap sphere_24
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_24));
            }
        }
        public static Bitmap sphere_25
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_25));
            }
        }
        public static Bitmap sphere_26
        {
            get
            {
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_26));
            }
        }
        public static Bitmap sphere_27
        {
            get
            {
                // sphere_27 is the last numbered image; a sphere_28 wrapper needs a matching
                // Resources.sphere_28, or this line's pattern will not compile.
                return new Bitmap(new MemoryStream(Properties.Resources.sphere_27));
            }
        }
    }
}
