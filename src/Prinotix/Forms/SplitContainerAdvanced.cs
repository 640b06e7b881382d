using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A split container whose splitter carries a button that closes and reopens a panel (Panel2,
    /// or Panel1 with SplitStyle.MaxBounds) and optionally a caption. It keeps the distance the user
    /// last chose (DefaultDistance) to restore on reopening, and can cap the distance
    /// (SplitterMaximumDistance).
    /// </summary>
    public class SplitContainerAdvanced : SplitContainer
    {
        public enum SplitStyle
        {
            /// <summary>A flat splitter without button.</summary>
            Hide,
            /// <summary>The button shows while the mouse is over the splitter.</summary>
            Button,
            /// <summary>The button always shows.</summary>
            ShowAlways,
            /// <summary>Two grip lines and the button.</summary>
            Double,
            /// <summary>The button closes and opens Panel1.</summary>
            MaxBounds,
            MetroFramework,
            VS2012Fluent
        }

        private const int ButtonLength = 24;

        private SplitStyle _buttonsStyle = SplitStyle.Button;
        private bool _mouseOverSplitter;
        private HorizontalAlignment _textAlign = HorizontalAlignment.Center;
        private Point _mouseDown;
        private bool _dragged;

        public SplitContainerAdvanced()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            SplitterMoving += Splitter_Moving;
            SplitterMoved += Splitter_Moved;
        }

        [DefaultValue(SplitStyle.Button)]
        public SplitStyle ButtonsStyle
        {
            get => _buttonsStyle;
            set
            {
                _buttonsStyle = value;
                Invalidate();
            }
        }

        [DefaultValue(FlatStyle.Standard)]
        public FlatStyle FlatStyle { get; set; } = FlatStyle.Standard;

        /// <summary>
        /// The size the closable panel opens to again: Panel1's width or height (the splitter distance) with
        /// SplitStyle.MaxBounds, else Panel2's, counted from the far edge.
        /// </summary>
        [DefaultValue(0)]
        public int DefaultDistance { get; set; }

        /// <summary>
        /// The largest splitter distance the user can drag to; 0 sets no limit.
        /// </summary>
        [DefaultValue(0)]
        public int SplitterMaximumDistance { get; set; }

        [DefaultValue(HorizontalAlignment.Center)]
        public HorizontalAlignment TextAlign
        {
            get => _textAlign;
            set
            {
                _textAlign = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Whether a click on the splitter's caption also closes or opens the panel.
        /// </summary>
        [DefaultValue(true)]
        public bool TextClickTogglesPanel { get; set; } = true;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public bool Panel1Closed => Panel1Collapsed;

        /// <summary>Panel2 is closed when it is collapsed or the splitter stands at its edge (a panel of a pixel shows nothing).</summary>
        [Browsable(false)]
        public bool Panel2Closed => Panel2Collapsed || SplitterDistance >= Panel2Edge - 1;

        private int Panel2Edge => SplitSize - SplitterWidth - Panel2MinSize;

        private int SplitSize => Orientation == Orientation.Vertical ? Width : Height;

        /// <summary>
        /// Opens or closes Panel1; an open panel gets the distance given, which is kept as
        /// DefaultDistance.
        /// </summary>
        public void RestorePanel1State(bool open, int distance)
        {
            if (distance > 0)
                DefaultDistance = distance;
            Panel1Collapsed = !open;
            if (open && DefaultDistance > 0)
                SetDistance(DefaultDistance);
        }

        /// <summary>
        /// Closes the panel the splitter button works on, or opens it at DefaultDistance.
        /// </summary>
        public void TogglePanel()
        {
            if (ButtonsStyle == SplitStyle.MaxBounds)
            {
                Panel1Collapsed = !Panel1Collapsed;
                if (!Panel1Collapsed && DefaultDistance > 0)
                    SetDistance(DefaultDistance);
            }
            else if (Panel2Closed)
            {
                Panel2Collapsed = false;
                if (DefaultDistance > 0)
                    SetDistance(SplitSize - DefaultDistance);
            }
            else
            {
                // Panel2 closes by moving the splitter to its edge: a collapsed panel would take the splitter, and the
                // button that opens it again, out of sight.
                if (DefaultDistance <= 0)
                    DefaultDistance = SplitSize - SplitterDistance;
                SplitterDistance = Panel2Edge;
            }
        }

        private void SetDistance(int distance)
        {
            int size = Orientation == Orientation.Vertical ? Width : Height;
            int max = size - Panel2MinSize - SplitterWidth;
            if (SplitterMaximumDistance > 0)
                max = Math.Min(max, SplitterMaximumDistance);
            distance = Math.Max(Panel1MinSize, Math.Min(distance, max));
            if (distance > 0 && distance != SplitterDistance)
                SplitterDistance = distance;
        }

        private void Splitter_Moving(object sender, SplitterCancelEventArgs e)
        {
            _dragged = true;
            if (SplitterMaximumDistance > 0)
            {
                if (Orientation == Orientation.Vertical && e.SplitX > SplitterMaximumDistance)
                    e.SplitX = SplitterMaximumDistance;
                else if (Orientation == Orientation.Horizontal && e.SplitY > SplitterMaximumDistance)
                    e.SplitY = SplitterMaximumDistance;
            }
        }

        private void Splitter_Moved(object sender, SplitterEventArgs e)
        {
            // Only a drag of the user's sets the distance kept; the layout's moves leave it.
            if (_dragged && !Panel1Collapsed && !Panel2Closed)
                DefaultDistance = ButtonsStyle == SplitStyle.MaxBounds ? SplitterDistance : SplitSize - SplitterDistance;
            _dragged = false;
            Invalidate();
        }

        private Rectangle GetButtonRectangle()
        {
            var s = SplitterRectangle;
            return Orientation == Orientation.Vertical
                ? new Rectangle(s.X, s.Y + (s.Height - ButtonLength) / 2, s.Width, ButtonLength)
                : new Rectangle(s.X + (s.Width - ButtonLength) / 2, s.Y, ButtonLength, s.Height);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool over = SplitterRectangle.Contains(e.Location);
            if (over != _mouseOverSplitter)
            {
                _mouseOverSplitter = over;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseOverSplitter = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _mouseDown = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // A click (not a drag) on the button, or on the caption, toggles the panel.
            if (e.Button != MouseButtons.Left || Math.Abs(e.X - _mouseDown.X) > 2 || Math.Abs(e.Y - _mouseDown.Y) > 2)
                return;
            bool onButton = ButtonsStyle != SplitStyle.Hide && GetButtonRectangle().Contains(e.Location);
            bool onText = TextClickTogglesPanel && !string.IsNullOrEmpty(Text) && SplitterRectangle.Contains(e.Location);
            if (onButton || onText)
                TogglePanel();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var splitter = SplitterRectangle;
            using (var brush = new SolidBrush(FlatStyle == FlatStyle.Flat ? ThemeColors.SplitterColor : BackColor))
                e.Graphics.FillRectangle(brush, splitter);

            if (!string.IsNullOrEmpty(Text) && Orientation == Orientation.Horizontal)
            {
                var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix
                            | (TextAlign == HorizontalAlignment.Left ? TextFormatFlags.Left : TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.HorizontalCenter);
                TextRenderer.DrawText(e.Graphics, Text, Font, Rectangle.Inflate(splitter, -4, 0), ForeColor, flags);
            }

            bool showButton = ButtonsStyle != SplitStyle.Hide && (ButtonsStyle != SplitStyle.Button || _mouseOverSplitter);
            if (!showButton)
                return;
            var button = GetButtonRectangle();
            if (ButtonsStyle == SplitStyle.Double)
            {
                using (var pen = new Pen(ColorTheme.GetBorderColor(BackColor)))
                {
                    if (Orientation == Orientation.Vertical)
                    {
                        e.Graphics.DrawLine(pen, button.X + 1, button.Y, button.X + 1, button.Bottom);
                        e.Graphics.DrawLine(pen, button.Right - 2, button.Y, button.Right - 2, button.Bottom);
                    }
                    else
                    {
                        e.Graphics.DrawLine(pen, button.X, button.Y + 1, button.Right, button.Y + 1);
                        e.Graphics.DrawLine(pen, button.X, button.Bottom - 2, button.Right, button.Bottom - 2);
                    }
                }
            }
            // The arrow points the way the panel goes: towards its side to close it, away to open.
            bool panel1 = ButtonsStyle == SplitStyle.MaxBounds;
            bool closed = panel1 ? Panel1Collapsed : Panel2Collapsed;
            bool towardsEnd = panel1 ? closed : !closed;
            var c = new Point(button.X + button.Width / 2, button.Y + button.Height / 2);
            int a = Math.Max(2, Math.Min(4, (Orientation == Orientation.Vertical ? button.Width : button.Height) / 2));
            Point[] arrow = Orientation == Orientation.Vertical
                ? (towardsEnd ? new[] { new Point(c.X - a / 2, c.Y - a), new Point(c.X - a / 2, c.Y + a), new Point(c.X + a / 2, c.Y) }
                              : new[] { new Point(c.X + a / 2, c.Y - a), new Point(c.X + a / 2, c.Y + a), new Point(c.X - a / 2, c.Y) })
                : (towardsEnd ? new[] { new Point(c.X - a, c.Y - a / 2), new Point(c.X + a, c.Y - a / 2), new Point(c.X, c.Y + a / 2) }
                              : new[] { new Point(c.X - a, c.Y + a / 2), new Point(c.X + a, c.Y + a / 2), new Point(c.X, c.Y - a / 2) });
            using (var brush = new SolidBrush(ThemeColors.AccentColor))
                e.Graphics.FillPolygon(brush, arrow);
        }
    }
}
