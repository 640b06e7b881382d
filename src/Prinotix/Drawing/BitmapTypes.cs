namespace Prinotix.Drawing
{
    using System.ComponentModel;

    /// <summary>
    /// List of supported bitmap storage types.
    /// </summary>
    public enum BitmapTypes
    {
        /// <summary>
        /// Unknown data type
        /// </summary>
        [Description("")] BMM_NO_TYPE=0,
        /// <summary>
        /// 1-bit per pixel
        /// </summary>
        [Description("1-bit;Monochrome")] BMM_LINE_ART=1,
        /// <summary>
        /// 8-bit lookup table
        /// </summary>
        [Description("8-bit;Paletted")] BMM_PALETTED=2,
        /// <summary>
        /// 8-bit per pixel value
        /// </summary>
        [Description("8-bit;Grayscale")] BMM_GRAY_8=3,
        /// <summary>
        /// 16-bit per pixel value
        /// </summary>
        [Description("16-bit;Grayscale")] BMM_GRAY_16=4,
        /// <summary>
        /// 16-bit per pixel RGB value
        /// </summary>
        [Description("16-bit;True Color")] BMM_TRUE_16=5,
        /// <summary>
        /// 32-bit per pixel RGBA value
        /// </summary>
        [Description("32-bit;RGBA")] BMM_TRUE_32=6,
        /// <summary>
        /// 64-bit per pixel RGBA value
        /// </summary>
        [Description("64-bit;RGBA")] BMM_TRUE_64=7,
        /// <summary>
        /// 24-bit per pixel RGB value
        /// </summary>
        [Description("24-bit;RGB")] BMM_TRUE_24=8,
        /// <summary>
        /// 48-bit per pixel RGBA value
        /// </summary>
        [Description("48-bit;RGB")] BMM_TRUE_48=9,
        /// <summary>
        /// 16-bit per pixel YUV 4:2:2
        /// </summary>
        [Description("16-bit;YUV 4:2:2")] BMM_YUV_422=10,
        /// <summary>
        /// 16-bit per pixel Windows bitmap value
        /// </summary>
        [Description("16-bit;BMP")] BMM_BMP_4=11,
        /// <summary>
        /// 24-bit per pixel RGB uncompressed value
        /// </summary>
        [Description("24-bit;Padded")] BMM_PAD_24=12,
        /// <summary>
        /// 32-bit per pixel LogLuv uncompressed value
        /// </summary>
        [Description("32-bit;LogLuv")] BMM_LOGLUV_32=13,
        /// <summary>
        /// 24-bit per pixel LogLuv RGB with Alpha value
        /// </summary>
        [Description("24-bit;LogLuv with Alpha")] BMM_LOGLUV_24=14,
        /// <summary>
        /// 32-bit per pixel LogLuv RGB with Alpha value
        /// </summary>
        [Description("32-bit;LogLuv with Alpha")] BMM_LOGLUV_24A=15,
        /// <summary>
        /// 32-bit per pixel RealPixel value
        /// </summary>
        [Description("32-bit;Real Pixel")] BMM_REALPIX_32=16,
        /// <summary>
        /// 32-bit per pixel RGB with Alpha floating point value
        /// </summary>
        [Description("32-bit;Float RGBA")] BMM_FLOAT_RGBA_32=17,
        /// <summary>
        /// 32-bit per pixel grayscale floating point value
        /// </summary>
        [Description("32-bit;Float Grayscale")] BMM_FLOAT_GRAY_32=18,
        /// <summary>
        /// 32-bit per pixel RGB floating point value
        /// </summary>
        [Description("32-bit;Float RGB")] BMM_FLOAT_RGB_32=19,
        /// <summary>
        /// 32-bit per pixel Alpha floating point value
        /// </summary>
        [Description("32-bit;Float Alpha")] BMM_FLOAT_A_32=20
    }
}
