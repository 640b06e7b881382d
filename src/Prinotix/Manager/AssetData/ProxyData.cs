namespace Prinotix.Manager.AssetData
{
    /// <summary>
    /// A struct that hold .proxy file info.
    /// </summary>
    public struct ProxyData
    {
        /// <summary>
        /// .proxy polygons
        /// </summary>
        public int Faces;
        /// <summary>
        /// .proxy vertices
        /// </summary>
        public int Vertices;
        /// <summary>
        /// .proxy frames
        /// </summary>
        public int Frames;
        /// <summary>
        /// .proxy bounding box
        /// </summary>
        public string BoundingBox;
    }
}
