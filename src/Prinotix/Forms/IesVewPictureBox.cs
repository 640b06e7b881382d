using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// The IES preview's picture box: it draws its image fitted (FitAll) or filling the box
    /// (FitMaximum), reports mouse-wheel zoom as ZoomChanged and left-button drags as Pan deltas
    /// (each while enabled), and leaves the rendering to its owner.
    /// </summary>
    public class IesVewPictureBox : PictureBox
    {
        public enum Fill
        {
            FitAll,
            FitMaximum,
        }

        private const double ZoomStep = 1.1;
        private const double MinZoom = 0.1, MaxZoom = 10.0;

        private double _zoom = 1.0;
        private Point _lastMouse;
        private bool _dragging;
        private Fill _fillMode = Fill.FitAll;

        public event EventHandler<ZoomChangedEventArgs> ZoomChanged;
        public event EventHandler<PanEventArgs> Pan;

        public IesVewPictureBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public Fill FillMode
        {
            get => _fillMode;
            set
            {
                _fillMode = value;
                Invalidate();
            }
        }

        public double Zoom => _zoom;

        /// <summary>Left-button drags raise Pan only while this is set.</summary>
        public bool EnablePan { get; set; } = true;

        /// <summary>The mouse wheel raises ZoomChanged only while this is set.</summary>
        public bool EnableZoom { get; set; } = true;

        /// <summary>Sets the zoom without raising ZoomChanged (the owner already knows it).</summary>
        public void UpdateZoom(double zoom)
        {
            _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, zoom));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!EnableZoom)
                return;
            UpdateZoom(e.Delta > 0 ? _zoom * ZoomStep : _zoom / ZoomStep);
            ZoomChanged?.Invoke(this, new ZoomChangedEventArgs(_zoom));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !EnablePan)
                return;
            Focus();
            _dragging = true;
            _lastMouse = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_dragging)
                return;
            var delta = new PointF(e.X - _lastMouse.X, e.Y - _lastMouse.Y);
            _lastMouse = e.Location;
            if (delta.X != 0 || delta.Y != 0)
                Pan?.Invoke(this, new PanEventArgs(delta));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = false;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.Clear(BackColor);
            var image = Image;
            if (image == null || image.Width == 0 || image.Height == 0)
                return;
            var box = ClientRectangle;
            float scaleX = (float)box.Width / image.Width, scaleY = (float)box.Height / image.Height;
            var scale = _fillMode == Fill.FitMaximum ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
            var width = image.Width * scale;
            var height = image.Height * scale;
            pe.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            pe.Graphics.DrawImage(image, (box.Width - width) / 2f, (box.Height - height) / 2f, width, height);
        }
    }

    /// <summary>A drag of the picture by Location pixels since the last move.</summary>
    public class PanEventArgs : EventArgs
    {
        public PanEventArgs(PointF location)
        {
            Location = location;
        }

        public PointF Location { get; }
    }

    /// <summary>The new zoom factor (1 is the fitted size).</summary>
    public class ZoomChangedEventArgs : EventArgs
    {
        public ZoomChangedEventArgs(double zoom)
        {
            Zoom = zoom;
        }

        public double Zoom { get; }
    }
}
