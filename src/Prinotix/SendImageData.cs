namespace Prinotix
{
    using System;
    using System.Drawing;

    /// <summary>
    /// The structure passed to Asset Viewer.
    /// </summary>
    public struct SendImageData
    {
        /// <summary>
        /// Fields are set by the caller; this struct copies by value when passed.
        /// </summary>
        public Image image;
        public string file;
        public IntPtr parentHandle;
        public AssetViewerShow show;
        /// <summary>
        /// Window handles are raw IntPtr values; zero means no window is given.
        /// </summary>
        public IntPtr listViewHandle;
    }
}
