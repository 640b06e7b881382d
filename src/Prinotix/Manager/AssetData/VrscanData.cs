namespace Prinotix.Manager.AssetData
{
    /// <summary>
    /// A struct that hold .vrscan file info.
    /// </summary>
    public struct VrscanData
    {
        /// <summary>
        /// vrscan physical size
        /// </summary>
        public string PhysicalSize;
        /// <summary>
        /// vrscan sample size
        /// </summary>
        public string SampleSize;
        /// <summary>
        /// vrscan enlarged size
        /// </summary>
        public string EnlargedSize;
        /// <summary>
        /// vrscan Height map resolution
        /// </summary>
        public string HeightMap;
        /// <summary>
        /// vrscan Paint map resolution
        /// </summary>
        public string PaintMap;
        /// <summary>
        /// vrscan Diffuse map resolution
        /// </summary>
        public string DiffuseMap;
        /// <summary>
        /// vrscan flakes map resolution
        /// </summary>
        public string Flakes;
    }
}
