// Stand-in for WPF's PresentationFramework, loaded only where WPF is missing (Mono on Linux): the
// elements that the plug-in's viewer builds, as plain objects that keep their children and settings.
// Nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace System.Windows
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// Nothing here lays out or sets RenderSize, so ActualWidth and ActualHeight stay 0 unless
        /// code sets it. In WPF, layout sets them.
        /// </summary>
        public double ActualHeight => RenderSize.Height;
        public double ActualWidth => RenderSize.Width;
        public Input.Cursor Cursor { get; set; }
        public double Height { get; set; } = double.NaN;
        public double Width { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public Thickness Margin { get; set; }
        public bool OverridesDefaultStyle { get; set; }
        public object ToolTip { get; set; }

        public virtual void BeginInit() { }

        public virtual void EndInit() { }
    }
}

namespace System.Windows.Controls
{
    public class UIElementCollection : IEnumerable<UIElement>
    {
        private readonly List<UIElement> _items = new List<UIElement>();

        public UIElementCollection(UIElement visualParent, FrameworkElement logicalParent) { }

        public int Count => _items.Count;

        public virtual int Add(UIElement element)
        {
            _items.Add(element);
            return _items.Count - 1;
        }

        public IEnumerator<UIElement> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public abstract class Panel : FrameworkElement
    {
        private UIElementCollection _children;

        public Brush Background { get; set; }
        public UIElementCollection Children => _children ??= new UIElementCollection(this, this);
    }

    public class Grid : Panel { }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Brush Foreground { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class ToolTip : ContentControl { }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Viewport3D : FrameworkElement
    {
        public Visual3DCollection Children { get; } = new Visual3DCollection();
    }
}

namespace System.Windows.Interop
{
    public abstract class HwndHost : FrameworkElement { }
}
