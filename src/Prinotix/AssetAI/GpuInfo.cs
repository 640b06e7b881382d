/*
 * Native-interop record of one adapter: id, a name inlined as 128 UTF-16 characters, vramMB and
 * luid.
 */
using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct GpuInfo
    {
        public int id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string name;

        public ulong vramMB;
        public LUID luid;
    }
}
