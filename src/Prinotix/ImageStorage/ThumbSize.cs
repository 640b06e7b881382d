namespace Prinotix.ImageStorage
{
    /// <summary>
    /// The stored thumbnail sizes: the value is the longer side in pixels.
    /// </summary>
    public enum ThumbSize
    {
        Px256 = 256,
        Px512 = 512,
        Px1024 = 1024
    }
}
