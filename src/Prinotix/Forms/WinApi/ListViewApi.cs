using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Forms.WinApi
{
    /// <summary>
    /// Window calls on list views. Where user32 is missing (Mono) they do nothing and the list keeps
    /// its standard scroll bars.
    /// </summary>
    public static class ListViewApi
    {
        private const int SB_HORZ = 0, SB_VERT = 1;

        [DllImport("user32.dll", EntryPoint = "ShowScrollBar")]
        private static extern bool ShowScrollBarNative(IntPtr hWnd, int wBar, bool bShow);

        /// <summary>
        /// Shows or hides the list's horizontal or vertical scroll bar.
        /// </summary>
        public static bool ShowScrollBar(IntPtr handle, bool show, ScrollOrientation orientation)
        {
            try
            {
                return ShowScrollBarNative(handle, orientation == ScrollOrientation.HorizontalScroll ? SB_HORZ : SB_VERT, show);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
