/*
 * Native-interop layout pairing one LabColor with its percentage and color_key values.
 */
using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ColorInfo
    {
        public LabColor color;
        public int percentage;
        public int color_key;
    }
}
