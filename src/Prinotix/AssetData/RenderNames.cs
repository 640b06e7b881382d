/*
 * Lists renderers, each paired through a Description attribute with a display name that can differ
 * from the member name, as VRay is shown as V-Ray; members take implicit values from 0 in order,
 * so inserting one shifts every later number.
 */
using System.ComponentModel;

namespace Prinotix.AssetData
{
    public enum RenderNames
    {
        [Description("Scanline")]
        Scanline,

        [Description("V-Ray")]
        VRay,

        [Description("Mental Ray")]
        MentalRay,

        [Description("Iray Render")]
        IrayRenderer,

        [Description("Octane")]
        Octane,
        [Description("Corona")]
        Corona,
        [Description("Maxwell")]
        Maxwell,
        [Description("Thea")]
        Thea,
        [Description("Arion")]
        Arion,
        [Description("Indigo")]
        Indigo,
        [Description("Final Render")]
        FinalRender,
        [Description("FStorm")]
        FStorm,
        [Description("Redshift")]
        Redshift,
        [Description("Arnold")]
        Arnold,
        [Description("AMD ProRender")]
        ProRender,
        [Description("D5 Render")]
        D5Render,
    }
}
