using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// Locally unique identifier of a display adapter, as DXGI reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }
}
