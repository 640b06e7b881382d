using System;
using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ImageData
    {
        // Managed code pointers to the image data buffer, width, and height. (Managed → Native)
        public IntPtr rgbaData;
        public int width;
        public int height;

        public int stride;

        [MarshalAs(UnmanagedType.I1)]
        public bool hasMask;
    }
}
