// Stand-in for WPF's WindowsFormsIntegration, loaded only where WPF is missing (Mono on Linux): the
// WinForms control that would host a WPF element (it keeps the element and draws nothing), and the
// WPF element that would host a WinForms control.
namespace System.Windows.Forms.Integration
{
    public class ElementHost : Control
    {
        public System.Windows.UIElement Child { get; set; }
    }

    public class WindowsFormsHost : System.Windows.Interop.HwndHost
    {
        public Control Child { get; set; }
    }
}
