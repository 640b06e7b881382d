using System.Runtime.InteropServices;

namespace Prinotix.WinApi.Drawing
{
    /// <summary>
    /// The native POINT: a screen position passed by value to the product's WinApi libraries
    /// (<see cref="Window.DragDropTarget"/>).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
