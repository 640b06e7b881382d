namespace Prinotix.Thumbnail.Upscale
{
    /// <summary>
    /// Current availability of the local Real-ESRGAN runtime.
    /// </summary>
    public enum UpscaleState
    {
        /// <summary>
        /// No readiness check has completed yet.
        /// </summary>
        NotInitialized,
        /// <summary>
        /// The runtime can service upscaling requests.
        /// </summary>
        Ready,
        /// <summary>
        /// Required files or responses are unavailable or invalid.
        /// </summary>
        Unavailable,
        /// <summary>
        /// Upscaling is disabled by plug-in configuration.
        /// </summary>
        Disabled,
    }
}
