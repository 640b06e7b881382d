/*
 * Maps FreeImage image descriptions to BitmapTypes values and turns FreeImage handles into
 * System.Drawing images. The overloads that take a FreeImageBitmap wrapper or a raw FIBITMAP
 * handle read the image type, color type and bits per pixel, then pass them to the three-value
 * overload, which holds the whole mapping. ConvertToImage is separate from the mapping: it
 * converts a handle to a standard bitmap, encodes it as PNG in memory and decodes that into a
 * standalone Bitmap.
 */
using FreeImageAPI;
using System.Drawing;

namespace Prinotix.Drawing
{
    internal static class BitmapFreeImageWrapper
    {
        /// <summary>
        /// Maps FreeImage type, color type and bit depth to a BitmapTypes value; combinations not
        /// listed give BMM_NO_TYPE.
        /// </summary>
        public static BitmapTypes GetBitmapTypes(FREE_IMAGE_TYPE type, FREE_IMAGE_COLOR_TYPE colorType, uint colorDepth)
        {
            // Grayscale bitmaps are handled first.
            if (colorType == FREE_IMAGE_COLOR_TYPE.FIC_MINISWHITE || colorType == FREE_IMAGE_COLOR_TYPE.FIC_MINISBLACK)
            {
                // Grayscale wins over the image type, so a 16-bit FIT_UINT16 image with a
                // MINISBLACK color type gives BMM_GRAY_16, not BMM_TRUE_16. Grayscale depths with
                // no case here, such as 4, fall through to the type switch below.
                switch (colorDepth)
                {
                    case 1:
                        return BitmapTypes.BMM_LINE_ART;

                    case 8:
                        // 8-Bit Gray
                        return BitmapTypes.BMM_GRAY_8;

                    case 16:
                        return BitmapTypes.BMM_GRAY_16;

                    case 32:
                        return BitmapTypes.BMM_FLOAT_GRAY_32;
                }
            }

            // Outside the FIT_BITMAP case the bit depth is ignored, so the image type alone
            // decides the result.
            switch (type)
            {
                case FREE_IMAGE_TYPE.FIT_UNKNOWN:
                default:
                    return BitmapTypes.BMM_NO_TYPE;

                case FREE_IMAGE_TYPE.FIT_BITMAP:
                    // Grayscale 1-bit and 8-bit data returned above, so an 8-bit image reaching
                    // this point is not grayscale and maps to BMM_PALETTED.
                    switch (colorDepth)
                    {
                        case 1:
                            return BitmapTypes.BMM_LINE_ART;

                        case 8:
                            return BitmapTypes.BMM_PALETTED;

                        // 24-bit data with any other color type breaks out and ends as
                        // BMM_NO_TYPE.
                        case 24:
                            if (colorType == FREE_IMAGE_COLOR_TYPE.FIC_RGB)
                            {
                                return BitmapTypes.BMM_TRUE_24;
                            }

                            break;

                        case 16:
                            return BitmapTypes.BMM_TRUE_16;

                        case 32:
                            return BitmapTypes.BMM_TRUE_32;
                    }
                    // Depths without a case, for example a 4-bit FIT_BITMAP, leave the inner
                    // switch here and end as BMM_NO_TYPE at the end of the method.
                    break;

                case FREE_IMAGE_TYPE.FIT_UINT16:
                    return BitmapTypes.BMM_TRUE_16;

                case FREE_IMAGE_TYPE.FIT_INT16:
                    return BitmapTypes.BMM_TRUE_16;

                case FREE_IMAGE_TYPE.FIT_UINT32:
                    return BitmapTypes.BMM_FLOAT_RGB_32;

                case FREE_IMAGE_TYPE.FIT_INT32:
                    return BitmapTypes.BMM_TRUE_32;

                case FREE_IMAGE_TYPE.FIT_FLOAT:
                    return BitmapTypes.BMM_FLOAT_RGB_32;

                case FREE_IMAGE_TYPE.FIT_DOUBLE:
                    return BitmapTypes.BMM_TRUE_64;

                case FREE_IMAGE_TYPE.FIT_COMPLEX:
                    return BitmapTypes.BMM_TRUE_64;

                case FREE_IMAGE_TYPE.FIT_RGB16:
                    return BitmapTypes.BMM_TRUE_16;

                case FREE_IMAGE_TYPE.FIT_RGBA16:
                    return BitmapTypes.BMM_TRUE_48;

                case FREE_IMAGE_TYPE.FIT_RGBF:
                    return BitmapTypes.BMM_FLOAT_RGB_32;

                case FREE_IMAGE_TYPE.FIT_RGBAF:
                    return BitmapTypes.BMM_FLOAT_RGBA_32;
            }

            // Reached only through the breaks in the FIT_BITMAP case.
            return BitmapTypes.BMM_NO_TYPE;
        }

        /// <summary>
        /// A null wrapper gives BMM_NO_TYPE, the same result as a null handle in the FIBITMAP
        /// overload.
        /// </summary>
        public static BitmapTypes GetBitmapTypes(FreeImageBitmap source)
        {
            if (source == null)
            {
                return BitmapTypes.BMM_NO_TYPE;
            }

            FREE_IMAGE_COLOR_TYPE colorType = source.ColorType;
            FREE_IMAGE_TYPE type = source.ImageType;
            // ColorDepth is cast to uint so it matches the bits-per-pixel value that the handle
            // overload gets from GetBPP.
            uint colorDepth = (uint)source.ColorDepth;

            return GetBitmapTypes(type, colorType, colorDepth);
        }

        public static BitmapTypes GetBitmapTypes(FIBITMAP dib)
        {
            // A null handle gives BMM_NO_TYPE without any FreeImage call.
            if (dib.IsNull)
            {
                return BitmapTypes.BMM_NO_TYPE;
            }

            FREE_IMAGE_COLOR_TYPE colorType = FreeImageAPI.FreeImage.GetColorType(dib);
            FREE_IMAGE_TYPE type = FreeImageAPI.FreeImage.GetImageType(dib);
            uint colorDepth = FreeImageAPI.FreeImage.GetBPP(dib);

            return GetBitmapTypes(type, colorType, colorDepth);
        }

        /// <summary>
        /// Converts to a standard bitmap and round-trips through PNG in memory. The temporary
        /// conversion is unloaded here, while dib itself still belongs to the caller.
        /// </summary>
        public static Image ConvertToImage(FIBITMAP dib)
        {
            // The true argument asks FreeImage to scale source values linearly into the standard
            // bitmap range when it converts.
            var tmp = FreeImageAPI.FreeImage.ConvertToType(dib, FREE_IMAGE_TYPE.FIT_BITMAP, true);
            using (var stream = new System.IO.MemoryStream())
            {
                FreeImageAPI.FreeImage.SaveToStream(tmp, stream, FREE_IMAGE_FORMAT.FIF_PNG);

                // Only the encoded PNG bytes are needed from here on, so the temporary handle is
                // released before decoding.
                FreeImageAPI.FreeImage.Unload(tmp);

                // SaveToStream leaves the position at the end of the data, so the stream is
                // rewound before FromStream reads it.
                stream.Position = 0;
                // The stream is disposed on return, so the decoded image is copied into a bitmap
                // that does not depend on it.
                using (var image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
        }
    }
}
