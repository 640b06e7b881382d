/*
 * Declares the HDRI map projections, each labelled with Description text, and the material merge
 * choices pinned to the values 0 to 3.
 */
using System.ComponentModel;

namespace Prinotix.Manager.Settings
{
    public enum HDRIMapType
    {
        [Description("Angular map")]
        Angular,
        [Description("Cubic environment")]
        Cubic,
        [Description("Spherical environment")]
        Spherical,
        [Description("Mirrored ball")]
        Mirrored
    }

    public enum MaterialMerge
    {
        UseSceneMaterial = 0,
        UseMergedMaterial = 1,
        KeepName = 2,
        AutoRename = 3
    }
}
