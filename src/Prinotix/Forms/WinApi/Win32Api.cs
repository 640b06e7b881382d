namespace Prinotix.Forms.WinApi
{
    /// <summary>Win32 constants of the tree view and scroll messages.</summary>
    public static class Win32Api
    {
        /// <summary>Tree view style: no native tooltips for the nodes.</summary>
        public const int TVS_NOTOOLTIPS = 0x0080;

        public const int WM_VSCROLL = 0x0115;

        public const int SB_LINEUP = 0;

        public const int SB_LINEDOWN = 1;
    }
}
