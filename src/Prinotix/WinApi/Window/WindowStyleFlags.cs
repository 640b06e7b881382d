/*
 * Win32 window style bits as a flags enum, with combined styles built by OR-ing the single bits.
 */
using System;

namespace Prinotix.WinApi.Window
{
        [Flags]
        public enum WindowStyleFlags : int
        {
            OVERLAPPED = 0x00000000,
            /// <summary>
            /// The high bit; unchecked lets 0x80000000 fit a signed int, so POPUP is negative.
            /// </summary>
            POPUP = unchecked((int)0x80000000),
            CHILD = unchecked((int)0x40000000),
            MINIMIZE = unchecked((int)0x20000000),
            VISIBLE = unchecked((int)0x10000000),
            DISABLED = unchecked((int)0x08000000),
            CLIPSIBLINGS = unchecked((int)0x04000000),
            CLIPCHILDREN = unchecked((int)0x02000000),
            MAXIMIZE = unchecked((int)0x01000000),
            BORDER = unchecked((int)0x00800000),
            DLGFRAME = unchecked((int)0x00400000),
            VSCROLL = unchecked((int)0x00200000),
            HSCROLL = unchecked((int)0x00100000),
            SYSMENU = unchecked((int)0x00080000),
            THICKFRAME = unchecked((int)0x00040000),
            GROUP = unchecked((int)0x00020000),
            TABSTOP = unchecked((int)0x00010000),
            /// <summary>
            /// MINIMIZEBOX shares 0x00020000 with GROUP, and MAXIMIZEBOX shares 0x00010000 with
            /// TABSTOP, so ToString and HasFlag cannot tell them apart.
            /// </summary>
            MINIMIZEBOX = unchecked((int)0x00020000),
            MAXIMIZEBOX = unchecked((int)0x00010000),
            CAPTION = BORDER | DLGFRAME,
            TILED = 0x00000000,
            ICONIC = MINIMIZE,
            SIZEBOX = THICKFRAME,
            /// <summary>
            /// OVERLAPPED is 0, so this is 0x00C00000 | 0x00080000 | 0x00040000 | 0x00020000 |
            /// 0x00010000 = 0x00CF0000, the same as OVERLAPPEDWINDOW.
            /// </summary>
            TILEDWINDOW = OVERLAPPED | CAPTION | SYSMENU | THICKFRAME | MINIMIZEBOX | MAXIMIZEBOX,
            OVERLAPPEDWINDOW = OVERLAPPED | CAPTION | SYSMENU | THICKFRAME | MINIMIZEBOX | MAXIMIZEBOX,
            POPUPWINDOW = POPUP | BORDER | SYSMENU,
            CHILDWINDOW = CHILD
        }
}
