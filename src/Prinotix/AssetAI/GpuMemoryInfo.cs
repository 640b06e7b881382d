using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GpuMemoryInfo
    {
        /// <summary>
        /// This must match GpuInfo.id for the same adapter.
        /// </summary>
        public int deviceId;

        // All values below are MEGABYTES (MB).

        /// <summary>
        /// Memory budget available for the process (adjustable by the OS).
        /// </summary>
        public ulong budgetMB;

        /// <summary>
        /// Current GPU memory usage by the process.
        /// </summary>
        public ulong currentUsageMB;

        /// <summary>
        /// Dedicated video memory (DedicatedBudget).
        /// </summary>
        public ulong dedicatedMB;

        // Whether the adapter is an integrated GPU (1 = yes, 0 = no).
        public int isIntegrated; 
    }
}
