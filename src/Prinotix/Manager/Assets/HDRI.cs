namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Format types for HDRI
    /// </summary>
    internal enum HDRI
    {
        /// <summary>
        /// The lowercase member names match the file extensions.
        /// </summary>
        hdr, exr
    }
}
