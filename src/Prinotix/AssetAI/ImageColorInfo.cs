/*
 * Native-interop color summary: five LabColor entries with matching percentages inlined as fixed
 * arrays, plus three integer color-key fields.
 */
using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ImageColorInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public LabColor[] color;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] percentage;

        public int max_color_key;
        public int image_color_key;
        public int image_color_key_range;
    }
}
