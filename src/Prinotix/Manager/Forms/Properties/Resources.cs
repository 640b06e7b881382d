namespace Prinotix.Manager.Forms.Properties
{
    /// <summary>
    /// The button pictures of the place dialog (read by this part's ResourceImages); the images are
    /// in Resources.resx beside 010's part of the class.
    /// </summary>
    partial class Resources
    {
        internal static byte[] ButtonSelectNodes => (byte[])ResourceManager.GetObject("ButtonSelectNodes", resourceCulture);

        internal static byte[] ButtonSelectSurfaces => (byte[])ResourceManager.GetObject("ButtonSelectSurfaces", resourceCulture);

        internal static byte[] ButtonStopPaint => (byte[])ResourceManager.GetObject("ButtonStopPaint", resourceCulture);

        internal static byte[] CheckBoxSmartAlign => (byte[])ResourceManager.GetObject("CheckBoxSmartAlign", resourceCulture);
    }
}
