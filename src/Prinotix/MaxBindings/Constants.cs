namespace Prinotix.MaxBindings
{
    /// <summary>
    /// Material editor display modes.
    /// </summary>
    public static class Constants
    {
        // Added to Constants, due to Visibility
        public const int MTL_DLG_MODE_BASIC = 0;

        public const int MTL_DLG_MODE_ADVANCED = 1;
    }
}
