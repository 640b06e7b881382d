// Stand-in for WPF's PresentationCore, loaded only where WPF is missing (Mono on Linux): the types and
// members that the plug-in's viewer calls, as plain objects. Nothing is drawn; a 3D scene or bitmap is
// only held, so that the WinForms parts around it run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }

    [Flags]
    public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = int.MinValue, All = Copy | Move | Scroll }

    public class RoutedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public interface IDataObject
    {
        bool GetDataPresent(string format);
    }

    public static class DataFormats
    {
        public static readonly string FileDrop = "FileDrop";
    }

    public sealed class DataObject : IDataObject
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public DataObject(string format, object data)
        {
            _data[format] = data;
        }

        public bool GetDataPresent(string format) => _data.ContainsKey(format);

        public StringCollection GetFileDropList()
        {
            var list = new StringCollection();
            if (_data.TryGetValue(DataFormats.FileDrop, out var value) && value is string[] files)
                list.AddRange(files);
            return list;
        }
    }

    public sealed class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class UIElement : Media.Visual
    {
        /// <summary>
        /// This stub never raises any of these four events, so handlers can be attached but never
        /// run. In WPF, mouse input and drops raise them.
        /// </summary>
        public event DragEventHandler Drop;
        public event Input.MouseEventHandler MouseEnter;
        public event Input.MouseEventHandler MouseLeave;
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;

        public bool AllowDrop { get; set; }
        public double Opacity { get; set; } = 1.0;
        public Size RenderSize { get; set; }
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
    }
}

namespace System.Windows.Input
{
    public class InputEventArgs : RoutedEventArgs { }

    public class MouseEventArgs : InputEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs { }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor("Arrow");
        public static Cursor Hand { get; } = new Cursor("Hand");
    }
}

namespace System.Windows.Media
{
    public abstract class Visual : DependencyObject { }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

        /// <summary>
        /// This stub scales the stored byte channels directly and truncates the result, so
        /// DarkBlue's blue of 139 times 0.5 gives 69. WPF multiplies its linear scRGB channels
        /// instead, so results for a coefficient other than 1 differ.
        /// </summary>
        public static Color Multiply(Color color, float coefficient) =>
            FromArgb(Scale(color.A, coefficient), Scale(color.R, coefficient), Scale(color.G, coefficient), Scale(color.B, coefficient));

        private static byte Scale(byte value, float coefficient) => (byte)Math.Max(0, Math.Min(255, value * coefficient));

        public static bool operator ==(Color left, Color right) => left.A == right.A && left.R == right.R && left.G == right.G && left.B == right.B;

        public static bool operator !=(Color left, Color right) => !(left == right);

        public override bool Equals(object obj) => obj is Color other && this == other;

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
    }

    public static class Colors
    {
        public static Color Black => Color.FromRgb(0, 0, 0);
        public static Color DarkBlue => Color.FromRgb(0, 0, 139);
        public static Color DarkSlateGray => Color.FromRgb(47, 79, 79);
        public static Color Gray => Color.FromRgb(128, 128, 128);
        public static Color Red => Color.FromRgb(255, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color White => Color.FromRgb(255, 255, 255);
        public static Color WhiteSmoke => Color.FromRgb(245, 245, 245);
    }

    public abstract class Brush : Animation.Animatable { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        protected override Freezable CreateInstanceCore() => new SolidColorBrush();
    }

    public abstract class ImageSource : Animation.Animatable { }

    public sealed class Int32Collection : Freezable, IEnumerable<int>
    {
        private readonly List<int> _items = new List<int>();

        public int Count => _items.Count;

        public void Add(int value) => _items.Add(value);

        public IEnumerator<int> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        protected override Freezable CreateInstanceCore() => new Int32Collection();
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Animatable : Freezable { }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default, OnDemand = 0, OnLoad = 1, None = 2 }

    public abstract class BitmapSource : ImageSource
    {
        public virtual int PixelWidth { get; protected set; }
        public virtual int PixelHeight { get; protected set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Stream StreamSource { get; set; }

        public void BeginInit() { }

        /// <summary>Reads the picture's size with System.Drawing, as WPF would decode it.</summary>
        public void EndInit()
        {
            try
            {
                // Only the width and height are kept. The decoded image is disposed at once, so no
                // pixels are held. WPF's BitmapImage keeps the decoded picture.
                using var image = System.Drawing.Image.FromStream(StreamSource);
                PixelWidth = image.Width;
                PixelHeight = image.Height;
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                throw new NotSupportedException("No imaging component suitable to complete this operation was found.", e);
            }
        }

        protected override Freezable CreateInstanceCore() => new BitmapImage();
    }

    public abstract class BitmapFrame : BitmapSource
    {
        private sealed class Frame : BitmapFrame
        {
            protected override Freezable CreateInstanceCore() => new Frame();
        }

        /// <summary>
        /// Only the pixel size is copied into the frame. WPF's frame carries the source's picture.
        /// </summary>
        public static BitmapFrame Create(BitmapSource source) => new Frame { PixelWidth = source.PixelWidth, PixelHeight = source.PixelHeight };
    }

    public abstract class BitmapEncoder : System.Windows.Threading.DispatcherObject
    {
        public IList<BitmapFrame> Frames { get; set; } = new List<BitmapFrame>();

        /// <summary>No pixels are held, so nothing can be encoded.</summary>
        public virtual void Save(Stream stream)
        {
            // In WPF an encoder writes its frames to the stream. Here every Save, including a
            // PngBitmapEncoder's, fails.
            throw new NotSupportedException("WPF imaging is not available here.");
        }
    }

    public sealed class PngBitmapEncoder : BitmapEncoder { }
}

namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3D operator -(Point3D left, Point3D right) => new Vector3D(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
    }

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public void Normalize()
        {
            var length = Length;
            X /= length;
            Y /= length;
            Z /= length;
        }
    }

    public struct Rect3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double SizeX { get; set; }
        public double SizeY { get; set; }
        public double SizeZ { get; set; }
        public bool IsEmpty => SizeX < 0;
        /// <summary>
        /// X, Y and Z stay 0 in this stub's empty box, while WPF sets them to positive infinity.
        /// This stub also accepts a negative size on any box, which WPF rejects with an exception.
        /// </summary>
        public static Rect3D Empty => new Rect3D { SizeX = double.NegativeInfinity, SizeY = double.NegativeInfinity, SizeZ = double.NegativeInfinity };
    }

    public sealed class Point3DCollection : Freezable, IEnumerable<Point3D>
    {
        private readonly List<Point3D> _items = new List<Point3D>();

        public int Count => _items.Count;

        public void Add(Point3D value) => _items.Add(value);

        public IEnumerator<Point3D> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        protected override Freezable CreateInstanceCore() => new Point3DCollection();
    }

    public abstract class GeneralTransform3D : Animation.Animatable { }

    public abstract class Transform3D : GeneralTransform3D { }

    public abstract class AffineTransform3D : Transform3D { }

    public sealed class TranslateTransform3D : AffineTransform3D
    {
        public TranslateTransform3D() { }

        public TranslateTransform3D(double offsetX, double offsetY, double offsetZ)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            OffsetZ = offsetZ;
        }

        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }

        protected override Freezable CreateInstanceCore() => new TranslateTransform3D();
    }

    public abstract class Material : Animation.Animatable { }

    public sealed class DiffuseMaterial : Material
    {
        public DiffuseMaterial() { }

        public DiffuseMaterial(Brush brush)
        {
            Brush = brush;
        }

        public Color AmbientColor { get; set; }
        public Brush Brush { get; set; }
        public Color Color { get; set; }

        protected override Freezable CreateInstanceCore() => new DiffuseMaterial();
    }

    public sealed class EmissiveMaterial : Material
    {
        public EmissiveMaterial() { }

        public EmissiveMaterial(Brush brush)
        {
            Brush = brush;
        }

        public Brush Brush { get; set; }

        protected override Freezable CreateInstanceCore() => new EmissiveMaterial();
    }

    public abstract class Geometry3D : Animation.Animatable { }

    public sealed class MeshGeometry3D : Geometry3D
    {
        public Point3DCollection Positions { get; set; } = new Point3DCollection();
        public Int32Collection TriangleIndices { get; set; } = new Int32Collection();

        protected override Freezable CreateInstanceCore() => new MeshGeometry3D();
    }

    public abstract class Model3D : Animation.Animatable
    {
        /// <summary>No geometry is measured here: the bounds stay empty.</summary>
        public Rect3D Bounds => Rect3D.Empty;
        public Transform3D Transform { get; set; }
    }

    public sealed class GeometryModel3D : Model3D
    {
        public Material BackMaterial { get; set; }
        public Geometry3D Geometry { get; set; }
        public Material Material { get; set; }

        protected override Freezable CreateInstanceCore() => new GeometryModel3D();
    }

    public abstract class Visual3D : DependencyObject { }

    public sealed class Visual3DCollection : IList<Visual3D>
    {
        private readonly List<Visual3D> _items = new List<Visual3D>();

        public Visual3D this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(Visual3D item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(Visual3D item) => _items.Contains(item);
        public void CopyTo(Visual3D[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<Visual3D> GetEnumerator() => _items.GetEnumerator();
        public int IndexOf(Visual3D item) => _items.IndexOf(item);
        public void Insert(int index, Visual3D item) => _items.Insert(index, item);
        public bool Remove(Visual3D item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class ModelVisual3D : Visual3D
    {
        public Visual3DCollection Children { get; } = new Visual3DCollection();
        public Model3D Content { get; set; }
    }
}
