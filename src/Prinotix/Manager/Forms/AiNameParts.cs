using System;

namespace Prinotix.Manager.Forms
{
    /// <summary>The attribute slots an AI suggestion contributes to a name.</summary>
    [Flags]
    public enum AiNameParts
    {
        None = 0,
        Style = 1,
        Color = 2,
        Material = 4,
        Object = 8,
        All = Style | Color | Material | Object
    }
}
