namespace Prinotix.Manager.Forms.Properties
{
    /// <summary>
    /// Provides strongly-typed access to images and icons used by the application.
    /// </summary>
    public static partial class ResourceImages
    {
        /// <summary>
        /// Return main application Icon object
        /// </summary>
        public static System.Drawing.Icon prinotix_main => new System.Drawing.Icon(new System.IO.MemoryStream(Resources.prinotix_main));

        /// <summary>
        /// Returns facebook image resource as Bitmap object.
        /// </summary>
        public static System.Drawing.Bitmap facebook => new System.Drawing.Bitmap(new System.IO.MemoryStream(Resources.facebook));

        /// <summary>
        /// Returns instagram image resource as Bitmap object.
        /// </summary>
        public static System.Drawing.Bitmap instagram => new System.Drawing.Bitmap(new System.IO.MemoryStream(Resources.instagram));

        /// <summary>
        /// Returns prinotix_logo_500x500 image resource as Bitmap object.
        /// </summary>
        public static System.Drawing.Bitmap prinotix_logo_500x500 => new System.Drawing.Bitmap(new System.IO.MemoryStream(Resources.prinotix_logo_500x500));

        /// <summary>
        /// Returns youtube image resource as Bitmap object.
        /// </summary>
        public static System.Drawing.Bitmap youtube => new System.Drawing.Bitmap(new System.IO.MemoryStream(Resources.youtube));

    }
}
