namespace Prinotix
{
    /// <summary>
    /// The asset viewer's window state when the render is finished.
    /// </summary>
    public enum AssetViewerShow
    {
        /// <summary>
        /// Leaves the viewer window state unchanged.
        /// </summary>
        Keep,
        Activate,
        Maximized,
        // The names the main window sends: no change, activate even when hidden, clear the viewer.
        Unknown = Keep,
        ActivateAlways = 3,
        Unstatable = 4,
    }
}
