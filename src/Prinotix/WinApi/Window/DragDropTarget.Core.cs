using System;
using System.Runtime.InteropServices;
using System.Text;
using Product = Prinotix.Product;

namespace Prinotix.WinApi.Window
{
    // The drop target the asset browser's lists ask about besides the others: the Slate material editor's window.
    public static partial class DragDropTarget
    {
        /// <summary>Whether the window is the Slate material editor's main window, whose class names it "NodeJoe".</summary>
        public static bool IsNodeJoeMainWindow(Product.Plugin plugin, IntPtr hwnd, IntPtr list)
        {
            if (hwnd == IntPtr.Zero || hwnd == list)
                return false;
            var name = new StringBuilder(256);
            return GetClassName(hwnd, name, name.Capacity) > 0 && name.ToString().StartsWith("NodeJoe", StringComparison.Ordinal);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);
    }
}
