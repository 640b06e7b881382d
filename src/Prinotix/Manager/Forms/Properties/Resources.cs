namespace Prinotix.Manager.Forms.Properties
{
    /// <summary>
    /// The button pictures of the place dialog (read by ResourceImages.PlaceObjects.cs); the images
    /// are in Resources.resx.
    /// </summary>
    partial class Resources
    {
        internal static byte[] ButtonSelectNodes => (byte[])ResourceManager.GetObject("ButtonSelectNodes", resourceCulture);

        internal static byte[] ButtonSelectSurfaces => (byte[])ResourceManager.GetObject("ButtonSelectSurfaces", resourceCulture);

        internal static byte[] ButtonStopPaint => (byte[])ResourceManager.GetObject("ButtonStopPaint", resourceCulture);

        internal static byte[] CheckBoxSmartAlign => (byte[])ResourceManager.GetObject("CheckBoxSmartAlign", resourceCulture);
    }
}
