using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Plugin = Prinotix.Product.Plugin;
using POINT = Prinotix.WinApi.Drawing.POINT;

namespace Prinotix.WinApi.Window
{
    /// <summary>
    /// A top-level or child window of the desktop, found under a screen point: its handle, class name and
    /// process. Where user32 is not there no window is found, and <see cref="IsValid"/> says so.
    /// </summary>
    public class SystemWindow
    {
        private const uint GA_ROOT = 2;

        private SystemWindow(IntPtr hwnd)
        {
            HWnd = hwnd;
        }

        public IntPtr HWnd { get; }

        public string ClassName
        {
            get
            {
                var name = new StringBuilder(256);
                return GetClassName(HWnd, name, name.Capacity) > 0 ? name.ToString() : string.Empty;
            }
        }

        /// <summary>The process that owns the window; null when it is gone.</summary>
        public Process Process
        {
            get
            {
                GetWindowThreadProcessId(HWnd, out var processId);
                try
                {
                    return processId == 0 ? null : Process.GetProcessById((int)processId);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }

        public static bool IsValid(SystemWindow window) => window != null && window.HWnd != IntPtr.Zero && IsWindow(window.HWnd);

        /// <summary>The window under a screen point.</summary>
        public static SystemWindow FromPoint(Point point)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return null;
            }
            var hwnd = WindowFromPoint(new POINT { X = point.X, Y = point.Y });
            return hwnd == IntPtr.Zero ? null : new SystemWindow(hwnd);
        }

        /// <summary>The top-level window under a screen point, for the plug-in's drag and drop.</summary>
        public static SystemWindow FromPointEx(Plugin plugin, Point point)
        {
            var window = FromPoint(point);
            if (window == null)
            {
                return null;
            }
            var root = GetAncestor(window.HWnd, GA_ROOT);
            return root == IntPtr.Zero ? window : new SystemWindow(root);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hwnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);
    }
}
