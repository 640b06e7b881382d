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
    }
}
