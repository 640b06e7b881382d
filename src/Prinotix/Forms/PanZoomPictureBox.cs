/*
 * Paints its image itself. GetImageBounds fits the image into the client area, scales it by Zoom,
 * centres it and shifts it by the pan offset, and OnPaint draws into that rectangle. The wheel
 * changes Zoom in steps of 1.25 or 0.8 within 1 to 16. A left drag while zoomed above 1 moves the
 * offset, and returning to zoom 1 clears it so the image is centred again. The marks and the zoom
 * text are drawn after the image, on top of it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A picture box that fits its image and, with EnableZoom, zooms with the mouse wheel (Zoom 1
    /// is the fitted size) and pans by dragging. It can show the zoom factor as text, a magnifier
    /// mark while zoomed, and an "open in viewer" mark in its corner that raises OpenViewerClick.
    /// </summary>
    public class PanZoomPictureBox : PictureBox
    {
        private const int IconSize = 16;
        private const float MinZoom = 1f, MaxZoom = 16f;

        private float _zoom = 1f;
        private PointF _offset;
        private Point _dragStart;
        private PointF _offsetStart;
        private bool _dragging;

        public event EventHandler OpenViewerClick;

        public PanZoomPictureBox()
        {
            // UserPaint and AllPaintingInWmPaint leave all drawing to OnPaint. Double buffering
            // avoids flicker while panning, and ResizeRedraw repaints when the fitted size
            // changes.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        [DefaultValue(false)]
        public bool EnableZoom { get; set; }

        [DefaultValue(1f)]
        public float Zoom
        {
            get => _zoom;
            set
            {
                // Clamped, e.g. 16 * 1.25 stays 16. At 1 the offset is dropped because a fitted
                // image has nothing to pan.
                _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (_zoom <= MinZoom)
                    _offset = PointF.Empty;
                Invalidate();
            }
        }

        [DefaultValue(false)]
        public bool ShowText { get; set; }

        [DefaultValue(false)]
        public bool ShowZoomIcon { get; set; }

        [DefaultValue(false)]
        public bool ShowOpenViewerIcon { get; set; }

        private Rectangle OpenViewerBounds => new Rectangle(Width - IconSize - 6, 6, IconSize, IconSize);

        /// <summary>
        /// Where the image is drawn: fitted into the control, scaled by Zoom around the centre and
        /// moved by the pan offset.
        /// </summary>
        private RectangleF GetImageBounds()
        {
            if (Image == null || Image.Width == 0 || Image.Height == 0)
                return RectangleF.Empty;
            float fit = Math.Min((float)ClientSize.Width / Image.Width, (float)ClientSize.Height / Image.Height);
            // Normal and CenterImage never enlarge past the image's own size, since fit is capped
            // at 1; other modes scale up to fit. Example: a 400x200 image in a 200x200 client
            // gives fit 0.5, and at Zoom 2 it is drawn 400x200 from x -100, y 0 before the offset.
            if (SizeMode == PictureBoxSizeMode.CenterImage || SizeMode == PictureBoxSizeMode.Normal)
                fit = Math.Min(1f, fit);
            float w = Image.Width * fit * _zoom, h = Image.Height * fit * _zoom;
            return new RectangleF((ClientSize.Width - w) / 2 + _offset.X, (ClientSize.Height - h) / 2 + _offset.Y, w, h);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!EnableZoom || Image == null)
                return;
            // A notch up multiplies by 1.25 and a notch down by 0.8, which roughly undo each
            // other.
            Zoom = _zoom * (e.Delta > 0 ? 1.25f : 0.8f);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus here lets the following wheel messages reach this control.
            Focus();
            if (e.Button == MouseButtons.Left && EnableZoom && _zoom > MinZoom)
            {
                _dragging = true;
                _dragStart = e.Location;
                _offsetStart = _offset;
                Cursor = Cursors.SizeAll;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging)
            {
                // The offset is the one at mouse-down plus the total movement since then, so it
                // does not drift from adding up small steps.
                _offset = new PointF(_offsetStart.X + e.X - _dragStart.X, _offsetStart.Y + e.Y - _dragStart.Y);
                Invalidate();
            }
            else if (ShowOpenViewerIcon)
            {
                Cursor = OpenViewerBounds.Contains(e.Location) ? Cursors.Hand : Cursors.Default;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_dragging)
            {
                _dragging = false;
                Cursor = Cursors.Default;
            }
            else if (ShowOpenViewerIcon && e.Button == MouseButtons.Left && OpenViewerBounds.Contains(e.Location))
            {
                OpenViewerClick?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            var g = pe.Graphics;
            g.Clear(BackColor);
            if (Image != null)
            {
                // Above 2x, nearest-neighbour keeps the pixels sharp instead of blurring them.
                g.InterpolationMode = _zoom > 2 ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                g.DrawImage(Image, GetImageBounds());
            }

            var mark = ColorTheme.ForeColor;
            using (var pen = new Pen(mark, 1.5f))
            {
                if (ShowZoomIcon && EnableZoom && _zoom > MinZoom)
                {
                    // A lens circle with a handle in the bottom-left corner, shown only while
                    // zoomed in.
                    g.DrawEllipse(pen, 6, Height - IconSize - 6, IconSize - 5, IconSize - 5);
                    g.DrawLine(pen, 6 + IconSize - 6, Height - 11, 6 + IconSize, Height - 6);
                }
                if (ShowOpenViewerIcon)
                {
                    var r = OpenViewerBounds;
                    // A box with an arrow pointing out of its top-right corner, drawn inside
                    // OpenViewerBounds so the hit test matches the mark.
                    g.DrawRectangle(pen, r.X, r.Y + 4, r.Width - 4, r.Height - 4);
                    g.DrawLine(pen, r.X + 6, r.Bottom - 6, r.Right, r.Y);
                    g.DrawLine(pen, r.Right - 5, r.Y, r.Right, r.Y);
                    g.DrawLine(pen, r.Right, r.Y, r.Right, r.Y + 5);
                }
            }
            if (ShowText && EnableZoom)
            {
                // The zoom is shown as a whole percentage next to the zoom mark, e.g. 1.5625 as
                // 156%.
                TextRenderer.DrawText(g, $"{_zoom * 100:0}%", Font, new Point(IconSize + 12, Height - IconSize - 6), mark);
            }
        }
    }
}
