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
        // The names the main window sends: activate even when hidden, clear the viewer.
        ActivateAlways = 3,
        Unstatable = 4,
    }
}
