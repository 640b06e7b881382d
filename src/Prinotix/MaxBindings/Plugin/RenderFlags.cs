using System;

namespace Prinotix.MaxBindings.Plugin
{
    /// <summary>
    /// Each renderer owns one bit, so a mask can hold several: VRay | Corona = 4 + 128 = 132. A new
    /// renderer takes the next free bit, 65536; a value that is not a power of two would overlap
    /// renderers already listed.
    /// </summary>
    [Flags]
    public enum RenderFlags
    {
        /// <summary>
        /// Zero means no bit is set, so HasFlag(Unknown) is true for every value; test for it with
        /// == instead.
        /// </summary>
        Unknown = 0,
        Missing_Renderer = 1,
        Scanline = 2,
        VRay = 4,
        VrayRT = 8,
        MentalRay = 16,
        Iray = 32,
        Octane = 64,
        Corona = 128,
        Maxwell = 256,
        Thea_Render = 512,
        Arion = 1024,
        Indigo = 2048,
        FinalRender = 4096,
        FStormRender = 8192,
        Redshift_Renderer = 16384,
        Arnold = 32768,
        None = Unknown,
        Mrax = 65536,
        UseHDRI = 131072,
        RenderGeneration_RenderBuffer = 262144
    }
}
