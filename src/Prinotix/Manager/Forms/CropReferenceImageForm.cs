/*
 * Implements a modal dialog in which the user picks a crop region of an image, and reports it in
 * source-image pixels. The form hosts a nested panel that draws the image aspect-fit inside a
 * 12-pixel margin, shades everything outside the selection, and turns left-button drags into
 * moving, resizing or drawing the selection. Every conversion between screen and source
 * coordinates goes through GetImageDisplayRect, so the selection keeps its place when the panel is
 * resized. Ok copies the panel's selection into CropRect, Use Full Image sets it to null, and
 * Cancel leaves it untouched. Only the image constructor creates the panel; without it, Ok yields
 * null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;

/// <summary>
/// Interactive crop selector for a reference image. Shows the image fit to the panel,
/// lets the user drag a selection rectangle, and exposes the result in
/// SOURCE PIXELS (CropRect is null when the full image should be used).
/// </summary>
public sealed partial class CropReferenceImageForm : MetroForm
{
    /// <summary>
    /// Stays null when only the parameterless constructor runs, which is why btnOk_Click reads it
    /// with a null-conditional.
    /// </summary>
    private readonly CropPanel _cropPanel;

    /// <summary>
    /// Resulting crop in source image pixels. Null when the user chose the
    /// full image or cancelled the dialog.
    /// </summary>
    public Rectangle? CropRect { get; private set; }

    /// <summary>
    /// The image constructor chains here through this(), so both constructors get the localized
    /// texts and the Cancel handler. Localization runs after InitializeComponent so it replaces the
    /// designer's literal button and title texts.
    /// </summary>
    public CropReferenceImageForm()
    {
        // Parameterless ctor is required for the Forms-Designer.
        InitializeComponent();
        ApplyLocalization();
        // The designer sets a Cancel DialogResult on btnCancel but attaches no Click handler; this
        // one sets the result and closes the form explicitly.
        btnCancel.Click += btnCancel_Click;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// Throws for a null image before any panel exists. initialCrop is passed as is and clamped by
    /// the panel, which fills cropPanelHost, the area between the subtitle and the button row.
    /// </summary>
    public CropReferenceImageForm(Image image, Rectangle? initialCrop) : this()
    {
        if (image == null) throw new ArgumentNullException(nameof(image));
        _cropPanel = new CropPanel(image, initialCrop) { Dock = DockStyle.Fill };
        cropPanelHost.Controls.Add(_cropPanel);
    }

    private void ApplyLocalization()
    {
        Text = Resources.FindSimilar_CropTitle;
        subtitleLabel.Text = Resources.FindSimilar_CropSubtitle;
        btnUseFull.Text = Resources.FindSimilar_CropUseFullImage;
        btnOk.Text = Resources.Common_OK;
        btnCancel.Text = Resources.Common_Cancel;
    }

    private void btnUseFull_Click(object sender, EventArgs e)
    {
        // Cleared explicitly so the caller gets null together with OK and can tell this apart from
        // a cancel by DialogResult alone.
        CropRect = null;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
        // GetSelection itself returns null when the selection is within slack of the full image,
        // so Ok can also produce null.
        CropRect = _cropPanel?.GetSelection();
        DialogResult = DialogResult.OK;
        Close();
    }

    private void CropReferenceImageForm_Load(object sender, EventArgs e)
    {
        ColorTheme.SetColor(this, false);
    }

    #region CropPanel

    /// <summary>
    /// Fit-to-panel image editor with a draggable selection rectangle.
    /// Internal geometry is a single aspect-fit transform (src-to-display);
    /// the selection is always stored/reported in source image pixels.
    /// </summary>
    private sealed class CropPanel : Panel
    {
        /// <summary>
        /// HandleSize is the drawn handle side in display pixels; HandleHitRadius is half the side
        /// of each handle's square hit box, giving a 21x21 clickable area.
        /// </summary>
        private const int HandleSize = 8;
        private const int HandleHitRadius = 10;
        /// <summary>
        /// Minimum selection side in source pixels, enforced by ClampToImage and by resizing, and
        /// the threshold under which a new drag falls back to the full image.
        /// </summary>
        private const int MinSelectionSrc = 8;
        private static readonly Color FrameColor = Color.FromArgb(0, 192, 255);

        private readonly Image _image;
        /// <summary>
        /// Source-pixel selection; starts as the whole image and is only below MinSelectionSrc
        /// while a New drag is in progress.
        /// </summary>
        private RectangleF _selectionSrc;

        private enum DragMode { None, Move, Resize, New }
        private DragMode _dragMode;
        private int _dragHandle; // 0=TL, 1=TR, 2=BL, 3=BR
        /// <summary>
        /// Pointer position and selection captured at mouse-down; Move offsets are measured from
        /// these, not accumulated per event.
        /// </summary>
        private PointF _dragStartSrc;
        private RectangleF _dragStartSelection;

        public CropPanel(Image image, Rectangle? initialCrop)
        {
            _image = image;
            // A given crop is clamped into the image; no crop means the whole image is selected.
            _selectionSrc = initialCrop.HasValue
                ? ClampToImage(initialCrop.Value)
                : new RectangleF(0, 0, image.Width, image.Height);
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.Black;
        }

        /// <summary>Selection in source pixels, or null when it covers the full image.</summary>
        public Rectangle? GetSelection()
        {
            // Rounds to whole pixels and intersects with the image bounds; an empty result gives
            // null. Slack is 1% of each side, at least 2 pixels. Example: a 1000x800 image gives
            // slack 10 and 8, so (5,3,990,795), with gaps of 5, 3, 5 and 2, counts as the full
            // image and returns null.
            var rect = Rectangle.Round(_selectionSrc);
            rect.Intersect(new Rectangle(0, 0, _image.Width, _image.Height));
            if (rect.Width <= 0 || rect.Height <= 0) return null;

            var full = new Rectangle(0, 0, _image.Width, _image.Height);
            var slack = Math.Max(2, _image.Width / 100);
            var slackY = Math.Max(2, _image.Height / 100);
            if (rect.X <= slack && rect.Y <= slackY &&
                full.Right - rect.Right <= slack && full.Bottom - rect.Bottom <= slackY)
            {
                return null; // effectively the full image
            }
            return rect;
        }

        private RectangleF GetImageDisplayRect()
        {
            // Area is the client rectangle shrunk by 12 on every side; the smaller ratio makes the
            // whole image fit, centered. Example: client 820x574 gives area 796x550; a 2000x1000
            // image scales by 0.398 to 796x398 with top 12+76=88. Returns Empty if either size is
            // not positive, and callers check for that.
            var area = ClientRectangle;
            area.Inflate(-12, -12);
            if (area.Width <= 0 || area.Height <= 0 || _image.Width <= 0 || _image.Height <= 0)
                return RectangleF.Empty;

            var scale = Math.Min((float)area.Width / _image.Width, (float)area.Height / _image.Height);
            var width = _image.Width * scale;
            var height = _image.Height * scale;
            return new RectangleF(area.Left + (area.Width - width) / 2f,
                                  area.Top + (area.Height - height) / 2f, width, height);
        }

        private PointF DisplayToSrc(Point p)
        {
            // Inverse of the fit transform. The result is clamped to 0..Width and 0..Height, so a
            // pointer outside the image maps to the nearest edge; an empty display rect yields
            // (0,0).
            var disp = GetImageDisplayRect();
            if (disp.Width <= 0 || disp.Height <= 0) return PointF.Empty;
            var x = (p.X - disp.X) * _image.Width / disp.Width;
            var y = (p.Y - disp.Y) * _image.Height / disp.Height;
            return new PointF(Math.Max(0, Math.Min(_image.Width, x)), Math.Max(0, Math.Min(_image.Height, y)));
        }

        private RectangleF SrcToDisplay(RectangleF src)
        {
            var disp = GetImageDisplayRect();
            if (disp.Width <= 0 || disp.Height <= 0) return RectangleF.Empty;
            // Forward transform from source pixels to panel coordinates using the same display
            // rectangle.
            var sx = disp.Width / _image.Width;
            var sy = disp.Height / _image.Height;
            return new RectangleF(disp.X + src.X * sx, disp.Y + src.Y * sy, src.Width * sx, src.Height * sy);
        }

        private RectangleF ClampToImage(RectangleF rect)
        {
            // X stays at most Width-8 so at least MinSelectionSrc pixels remain; the width is
            // limited to what is left but kept at least 8. Example: image width 100, rect X=97
            // W=20 gives x=92, w=8.
            var x = Math.Max(0, Math.Min(_image.Width - MinSelectionSrc, rect.X));
            var y = Math.Max(0, Math.Min(_image.Height - MinSelectionSrc, rect.Y));
            var w = Math.Max(MinSelectionSrc, Math.Min(_image.Width - x, rect.Width));
            var h = Math.Max(MinSelectionSrc, Math.Min(_image.Height - y, rect.Height));
            return new RectangleF(x, y, w, h);
        }

        private PointF[] GetHandleCenters()
        {
            var selection = SrcToDisplay(_selectionSrc);
            // Order TL, TR, BL, BR matches the _dragHandle numbering.
            return new[]
            {
                new PointF(selection.Left, selection.Top),
                new PointF(selection.Right, selection.Top),
                new PointF(selection.Left, selection.Bottom),
                new PointF(selection.Right, selection.Bottom)
            };
        }

        private int HitTestHandle(Point p)
        {
            var centers = GetHandleCenters();
            // Handles are tested in index order, so when hit boxes overlap on a tiny selection the
            // lower index wins; -1 means no handle.
            for (var i = 0; i < centers.Length; i++)
            {
                if (Math.Abs(p.X - centers[i].X) <= HandleHitRadius && Math.Abs(p.Y - centers[i].Y) <= HandleHitRadius)
                    return i;
            }
            return -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;

            // Handles are tested before the selection body because their hit boxes reach outside
            // the selection edge. Clicks outside the image leave the mode at None.
            var handle = HitTestHandle(e.Location);
            if (handle >= 0)
            {
                // Resize keeps no start state; each move recomputes from the current selection.
                _dragMode = DragMode.Resize;
                _dragHandle = handle;
                return;
            }

            var selection = SrcToDisplay(_selectionSrc);
            if (selection.Contains(e.Location))
            {
                _dragMode = DragMode.Move;
                _dragStartSrc = DisplayToSrc(e.Location);
                _dragStartSelection = _selectionSrc;
            }
            else if (GetImageDisplayRect().Contains(e.Location))
            {
                // Start a brand-new selection from the click point.
                _dragMode = DragMode.New;
                _dragStartSrc = DisplayToSrc(e.Location);
                // A zero-size selection anchored at the click point, grown by OnMouseMove.
                _selectionSrc = new RectangleF(_dragStartSrc.X, _dragStartSrc.Y, 0, 0);
                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Without a drag, moving only updates the cursor shape.
            if (_dragMode == DragMode.None)
            {
                UpdateCursor(e.Location);
                return;
            }

            var src = DisplayToSrc(e.Location);
            switch (_dragMode)
            {
                case DragMode.Move:
                    {
                        // Offset from the mouse-down point applied to the saved rectangle, clamped
                        // so the rectangle stays inside the image at its original size.
                        var dx = src.X - _dragStartSrc.X;
                        var dy = src.Y - _dragStartSrc.Y;
                        var moved = _dragStartSelection;
                        moved.X = Math.Max(0, Math.Min(_image.Width - moved.Width, moved.X + dx));
                        moved.Y = Math.Max(0, Math.Min(_image.Height - moved.Height, moved.Y + dy));
                        _selectionSrc = moved;
                    }
                    break;
                case DragMode.Resize:
                    {
                        var rect = _selectionSrc;
                        var left = rect.Left;
                        var top = rect.Top;
                        var right = rect.Right;
                        var bottom = rect.Bottom;
                        // Handles 0 and 2 move the left edge, 1 and 3 the right; 0 and 1 move the
                        // top. A moving edge stays at least MinSelectionSrc from the opposite one,
                        // so the rectangle cannot flip: with right=100, dragging left to 97 gives
                        // left=92.
                        if (_dragHandle == 0 || _dragHandle == 2) left = Math.Min(src.X, right - MinSelectionSrc);
                        else right = Math.Max(src.X, left + MinSelectionSrc);
                        if (_dragHandle == 0 || _dragHandle == 1) top = Math.Min(src.Y, bottom - MinSelectionSrc);
                        else bottom = Math.Max(src.Y, top + MinSelectionSrc);
                        _selectionSrc = ClampToImage(RectangleF.FromLTRB(left, top, right, bottom));
                    }
                    break;
                case DragMode.New:
                    // Normalizes anchor and pointer so dragging in any direction gives positive
                    // width and height; the minimum size is applied only on mouse-up.
                    _selectionSrc = RectangleF.FromLTRB(
                        Math.Min(_dragStartSrc.X, src.X), Math.Min(_dragStartSrc.Y, src.Y),
                        Math.Max(_dragStartSrc.X, src.X), Math.Max(_dragStartSrc.Y, src.Y));
                    break;
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_dragMode == DragMode.New)
            {
                // A New selection under 8 source pixels in either side, such as a plain click,
                // becomes the full image; otherwise it is clamped.
                if (_selectionSrc.Width < MinSelectionSrc || _selectionSrc.Height < MinSelectionSrc)
                    _selectionSrc = new RectangleF(0, 0, _image.Width, _image.Height); // tiny drag = full image
                else
                    _selectionSrc = ClampToImage(_selectionSrc);
                Invalidate();
            }
            // Any button release ends whatever drag was active.
            _dragMode = DragMode.None;
        }

        private void UpdateCursor(Point p)
        {
            var handle = HitTestHandle(p);
            if (handle >= 0)
            {
                // TL and BR share one diagonal, so they get the NW-SE cursor; TR and BL get NE-SW.
                Cursor = handle == 0 || handle == 3 ? Cursors.SizeNWSE : Cursors.SizeNESW;
            }
            else if (SrcToDisplay(_selectionSrc).Contains(p))
            {
                Cursor = Cursors.SizeAll;
            }
            else if (GetImageDisplayRect().Contains(p))
            {
                Cursor = Cursors.Cross;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var dispRect = GetImageDisplayRect();
            // Nothing but the black background is drawn when the panel is too small.
            if (dispRect.Width <= 0 || dispRect.Height <= 0) return;

            var graphics = e.Graphics;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.DrawImage(_image, dispRect);

            var selection = SrcToDisplay(_selectionSrc);
            using (var shade = new SolidBrush(Color.FromArgb(140, 0, 0, 0)))
            {
                // Top and bottom strips span the full width; left and right strips cover only the
                // selection's height, so the strips never overlap and the shading stays even.
                graphics.FillRectangle(shade, dispRect.X, dispRect.Y, dispRect.Width, selection.Top - dispRect.Y);
                graphics.FillRectangle(shade, dispRect.X, selection.Bottom, dispRect.Width, dispRect.Bottom - selection.Bottom);
                graphics.FillRectangle(shade, dispRect.X, selection.Top, selection.Left - dispRect.X, selection.Height);
                graphics.FillRectangle(shade, selection.Right, selection.Top, dispRect.Right - selection.Right, selection.Height);
            }

            using (var pen = new Pen(FrameColor, 2f))
                graphics.DrawRectangle(pen, selection.X, selection.Y, selection.Width, selection.Height);

            using (var handleBrush = new SolidBrush(FrameColor))
            {
                // Each handle square is centered on its corner by offsetting half its size.
                foreach (var c in GetHandleCenters())
                    graphics.FillRectangle(handleBrush, c.X - HandleSize / 2f, c.Y - HandleSize / 2f, HandleSize, HandleSize);
            }
        }
    }

    #endregion
}
