using System;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Flags that indicate operational status of a BitmapStorage.
    /// </summary>
    [FlagsAttribute]
    public enum BitmapFlags
    {
        /// <summary>
        /// Values are powers of two so states can be combined; 256 and 512 are left unused here.
        /// </summary>
        MAP_NOFLAGS = 0,
        MAP_READY = 1 ,		/// Bitmap initialized and ready
        MAP_HAS_ALPHA = 2 ,		/// Bitmap data contains alpha info
        MAP_ALPHA_PREMULTIPLIED = 4,		/// Bitmap RGB values pre-multiplied by alpha
        MAP_PALETTED = 8,		/// Bitmap stored as 8-bit pixel values w Bitmap::palette
        MAP_FRAME_SYSTEM_LOCKED = 16,	/// System is holding the framebuffer
        MAP_DITHERED = 32,		/// Data has been dithered for display
        /// <summary>
        /// This flag has no description of its own.
        /// </summary>
        MAP_FLIPPED = 64,		
        MAP_INVERTED = 128,  /// Data has been inverted for display   
        MAP_USE_SCALE_COLORS =  1024, /// Use the "icon colors"
        MAP_PROXY = 2048,		/// Proxy bitmap used by BitmapPager
        MAP_PROXYREQUEST = 4096,	/// Request proxy image creation
        MAP_HAS_BGIMAGE = 536870912,
        MAP_LEGAL_DELETE = 1073741824,
        /// <summary>
        /// This is the sign bit of a 32-bit int, so the enum value is negative, and combined values
        /// that include it are negative as well.
        /// </summary>
        MAP_VIEW_FILTERED = -2147483648,
    }
}
