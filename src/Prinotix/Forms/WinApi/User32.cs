using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Prinotix.Forms.WinApi
{
    /// <summary>
    /// Window messages and hit-test codes sent to forms.
    /// </summary>
    public enum Wm
    {
        HtCaption = 0x2,
        WmNclbuttondown = 0xA1
    }

    /// <summary>
    /// The user32 window functions the forms call. Under Mono, where user32 does not exist, the
    /// functions that a job needs answer from the managed side (see IsAvailable).
    /// </summary>
    public static class User32
    {
        private const string DLL = "user32.dll";
        private const int GWL_EXSTYLE = -20;

        public enum WindowState
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            ShowNoActivate = 4,
            Show = 5,
            Minimize = 6,
            ShowMinNoActive = 7,
            ShowNA = 8,
            Restore = 9
        }

        [Flags]
        public enum WindowExStyleFlags : uint
        {
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_CONTROLPARENT = 0x00010000,
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_COMPOSITED = 0x02000000
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Prinotix.WinApi.Drawing.POINT ptMinPosition;
            public Prinotix.WinApi.Drawing.POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport(DLL)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport(DLL, EntryPoint = "SetActiveWindow")]
        private static extern IntPtr SetActiveWindowNative(IntPtr hWnd);

        /// <summary>Activates the window; where user32 is missing there is no other window to activate.</summary>
        public static IntPtr SetActiveWindow(IntPtr hWnd)
        {
            try
            {
                return SetActiveWindowNative(hWnd);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        [DllImport(DLL)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport(DLL)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport(DLL)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport(DLL)]
        public static extern bool ShowWindow(IntPtr hWnd, WindowState nCmdShow);

        [DllImport(DLL)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport(DLL)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport(DLL)]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport(DLL)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport(DLL, EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport(DLL, EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            return IntPtr.Size == 8
                ? SetWindowLongPtr64(hWnd, nIndex, dwNewLong)
                : new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        [DllImport(DLL)]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport(DLL)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport(DLL)]
        public static extern bool ReleaseCapture();

        [DllImport(DLL)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport(DLL)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        [DllImport(DLL)]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport(DLL)]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport(DLL)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        public static WindowExStyleFlags GetWindowExStyleFlags(IntPtr hWnd)
        {
            return (WindowExStyleFlags)(uint)GetWindowLong(hWnd, GWL_EXSTYLE);
        }

        /// <summary>
        /// The windows of a process: its top-level windows, or the children of parent when given.
        /// </summary>
        public static IntPtr[] GetProcessWindows(int processId, IntPtr parent)
        {
            var windows = new List<IntPtr>();
            bool Collect(IntPtr hWnd, IntPtr lParam)
            {
                GetWindowThreadProcessId(hWnd, out var windowProcessId);
                if (windowProcessId == processId)
                    windows.Add(hWnd);
                return true;
            }

            if (parent == IntPtr.Zero)
                EnumWindows(Collect, IntPtr.Zero);
            else
                EnumChildWindows(parent, Collect, IntPtr.Zero);
            return windows.ToArray();
        }

        public static class NativeMethods
        {
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrCmpLogicalW")]
            private static extern int StrCmpLogicalWNative(string psz1, string psz2);

            private static bool? _native;

            /// <summary>
            /// Compares two names as Explorer sorts them: digit runs by their numeric value, the rest
            /// without regard to case. Falls back to the same rule in managed code where shlwapi is
            /// missing.
            /// </summary>
            public static int StrCmpLogicalW(string psz1, string psz2)
            {
                if (_native != false)
                {
                    try
                    {
                        var result = StrCmpLogicalWNative(psz1, psz2);
                        _native = true;
                        return result;
                    }
                    catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                    {
                        _native = false;
                    }
                }
                return CompareLogical(psz1 ?? string.Empty, psz2 ?? string.Empty);
            }

            private static int CompareLogical(string x, string y)
            {
                int i = 0, j = 0;
                while (i < x.Length && j < y.Length)
                {
                    if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                    {
                        int si = i, sj = j;
                        while (i < x.Length && char.IsDigit(x[i])) i++;
                        while (j < y.Length && char.IsDigit(y[j])) j++;
                        var nx = x.Substring(si, i - si).TrimStart('0');
                        var ny = y.Substring(sj, j - sj).TrimStart('0');
                        if (nx.Length != ny.Length)
                            return nx.Length < ny.Length ? -1 : 1;
                        var digits = string.CompareOrdinal(nx, ny);
                        if (digits != 0)
                            return digits < 0 ? -1 : 1;
                        continue;
                    }
                    var chars = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (chars != 0)
                        return chars < 0 ? -1 : 1;
                    i++;
                    j++;
                }
                return (x.Length - i).CompareTo(y.Length - j);
            }
        }
    }
}
