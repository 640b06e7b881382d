namespace Prinotix.Manager.Properties
{
    /// <summary>
    ///   The batch window's images of the Resources class; its resource manager is declared in Resources.Designer.cs.
    /// </summary>
    partial class Resources
    {
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap arrow
        {
            get
            {
                object obj = ResourceManager.GetObject("arrow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon Batch_Relink_Icon
        {
            get
            {
                object obj = ResourceManager.GetObject("Batch_Relink_Icon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
