using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// A colour in CIE L*a*b*, as the native colour analysis fills it inside ColorInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LabColor
    {
        public float L;
        public float a;
        public float b;
    }
}
