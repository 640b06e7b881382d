// Stand-in for 3ds Max's Autodesk.Max assembly: the bitmap manager's bitmaps, held as
// System.Drawing bitmaps. An image file is read with System.Drawing; nothing is rendered.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Autodesk.Max
{
    /// <summary>
    /// Each bitmap is held as a 32-bit ARGB System.Drawing bitmap sized from its info, at least 1
    /// by 1. An opened file is drawn into it scaled with bicubic filtering and kept, so GoTo can
    /// select another frame and draw it again. CopyImage accepts only another bitmap of this kind
    /// and draws that bitmap's pixels scaled to fit.
    /// </summary>
    public interface IBitmapInfo : IDisposable
    {
        string Name { get; }
        string Device { get; }
        int Width { get; }
        int Height { get; }
        float Aspect { get; }
        float Gamma { get; }
        int FirstFrame { get; }
        int LastFrame { get; }
        int NumberFrames { get; }
        int CurrentFrame { get; }
        int Type { get; }
        uint Flags { get; }
        void SetType(int type);
        void SetWidth(ushort width);
        void SetHeight(ushort height);
        void SetGamma(float gamma);
        void SetCurrentFrame(int frame);
        void Copy(IBitmapInfo from);
        void ResetPiData();
    }

    public interface IBitmapStorage
    {
        IBitmapInfo Bi { get; }
    }

    public interface IBitmap : IDisposable
    {
        int Width { get; }
        int Height { get; }
        IBitmapStorage Storage { get; }
        int GetPixels(int x, int y, int count, IBMM_Color_fl color);
        bool CopyImage(IBitmap from, int operation, int fillIndex);
        int GoTo(IBitmapInfo bi);
        int Close(IBitmapInfo bi, int flag = 0);
    }

    public interface IBMM_Color_fl : IDisposable
    {
        float R { get; set; }
        float G { get; set; }
        float B { get; set; }
        float A { get; set; }
    }

    internal sealed class BitmapInfo : IBitmapInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Device { get; set; } = string.Empty;
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Aspect is always 1 in this stub, whatever the image.
        /// </summary>
        public float Aspect => 1f;
        public float Gamma { get; private set; } = 1f;
        public int FirstFrame => 0;
        public int LastFrame => Math.Max(0, NumberFrames - 1);
        public int NumberFrames { get; set; } = 1;
        public int CurrentFrame { get; private set; }
        public int Type { get; set; }
        public uint Flags { get; set; }

        public void SetType(int type) => Type = type;
        public void SetWidth(ushort width) => Width = width;
        public void SetHeight(ushort height) => Height = height;
        public void SetGamma(float gamma) => Gamma = gamma;
        public void SetCurrentFrame(int frame) => CurrentFrame = frame;

        public void Copy(IBitmapInfo from)
        {
            Name = from.Name;
            Device = from.Device;
            Width = from.Width;
            Height = from.Height;
            Gamma = from.Gamma;
            NumberFrames = from.NumberFrames;
            CurrentFrame = from.CurrentFrame;
            Type = from.Type;
            Flags = from.Flags;
        }

        public void ResetPiData()
        {
        }

        public void Dispose()
        {
        }
    }

    internal sealed class MaxBitmap : IBitmap, IBitmapStorage
    {
        private readonly Image _source;
        private Bitmap _pixels;

        private MaxBitmap(BitmapInfo info, Image source)
        {
            Info = info;
            _source = source;
            _pixels = new Bitmap(Math.Max(1, info.Width), Math.Max(1, info.Height), PixelFormat.Format32bppArgb);
            if (source != null)
                Draw(source);
        }

        public BitmapInfo Info { get; }
        public int Width => _pixels.Width;
        public int Height => _pixels.Height;
        public IBitmapStorage Storage => this;
        internal Bitmap Pixels => _pixels;
        public IBitmapInfo Bi => Info;

        public static MaxBitmap Create(IBitmapInfo bi)
        {
            if (bi == null || bi.Width < 1 || bi.Height < 1)
                return null;
            var info = new BitmapInfo();
            info.Copy(bi);
            return new MaxBitmap(info, null);
        }

        /// <summary>Opens an image file, or gives null when it is missing or no image.</summary>
        public static MaxBitmap Load(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            try
            {
                var image = Image.FromFile(file);
                var hasAlpha = Image.IsAlphaPixelFormat(image.PixelFormat);
                var info = new BitmapInfo
                {
                    Name = file,
                    Width = image.Width,
                    Height = image.Height,
                    NumberFrames = image.FrameDimensionsList.Length > 0 ? image.GetFrameCount(new FrameDimension(image.FrameDimensionsList[0])) : 1,
                    Type = hasAlpha ? 6 : 8,
                    Flags = hasAlpha ? 2u : 0u,
                };
                return new MaxBitmap(info, image);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the one pixel at x, y is read in this stub, whatever count is, while 3ds Max fills
        /// count pixels along the row.
        /// </summary>
        public int GetPixels(int x, int y, int count, IBMM_Color_fl color)
        {
            var pixel = _pixels.GetPixel(x, y);
            color.R = pixel.R / 255f;
            color.G = pixel.G / 255f;
            color.B = pixel.B / 255f;
            color.A = pixel.A / 255f;
            return 1;
        }

        public bool CopyImage(IBitmap from, int operation, int fillIndex)
        {
            if (!(from is MaxBitmap source))
                return false;
            Draw(source._pixels);
            return true;
        }

        /// <summary>Moves a multi-frame image to the info's current frame.</summary>
        public int GoTo(IBitmapInfo bi)
        {
            if (_source == null || bi == null || _source.FrameDimensionsList.Length == 0)
                return 0;
            var frame = Math.Max(0, Math.Min(bi.CurrentFrame, Info.NumberFrames - 1));
            _source.SelectActiveFrame(new FrameDimension(_source.FrameDimensionsList[0]), frame);
            Draw(_source);
            return 1;
        }

        /// <summary>
        /// Close does nothing in this stub and always reports success, while in 3ds Max it closes
        /// the bitmap's output.
        /// </summary>
        public int Close(IBitmapInfo bi, int flag = 0) => 1;

        private void Draw(Image image)
        {
            using (var g = Graphics.FromImage(_pixels))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle(0, 0, _pixels.Width, _pixels.Height));
            }
        }

        public void Dispose()
        {
            _pixels?.Dispose();
            _pixels = null;
            _source?.Dispose();
        }
    }

    internal sealed class Color_fl : IBMM_Color_fl
    {
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }

        public void Dispose()
        {
        }
    }
}
