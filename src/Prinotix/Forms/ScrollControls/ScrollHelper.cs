/*
 * Scrolls a content control inside a viewport by moving the content's Left or Top to a negative
 * offset on the mouse wheel. A thin Panel along the viewport's far edge shows the visible share
 * and position. Wheel handlers go on the viewport, the content and every descendant, including
 * ones added later. Resizes, wheel steps, ShowScroll changes and ResetScroll all run Update, which
 * clamps the position and places the indicator.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms.ScrollControls
{
    /// <summary>
    /// Scrolls a content control that is larger than the control it sits in (its viewport) with the
    /// mouse wheel, and shows where it is with a thin indicator bar along the viewport's edge.
    /// </summary>
    public class ScrollHelper
    {
        private readonly Control _viewport;
        private readonly Control _content;
        private readonly int _size;
        private readonly ScrollOrientation _orientation;
        private readonly bool _autoHide;
        private readonly Panel _indicator;
        private bool _showScroll = true;

        /// <summary>
        /// Uses content.Parent as the viewport; content without a parent makes the other
        /// constructor throw ArgumentNullException.
        /// </summary>
        public ScrollHelper(Control content, int indicatorSize, ScrollOrientation orientation, bool autoHide)
            : this(content.Parent, content, indicatorSize, orientation, autoHide)
        {
        }

        /// <summary>
        /// With autoHide the indicator shows only while the content does not fit.
        /// </summary>
        public ScrollHelper(Control viewport, Control content, int indicatorSize, ScrollOrientation orientation, bool autoHide)
        {
            _viewport = viewport ?? throw new ArgumentNullException(nameof(viewport));
            _content = content ?? throw new ArgumentNullException(nameof(content));
            _size = Math.Max(1, indicatorSize);
            _orientation = orientation;
            _autoHide = autoHide;

            _indicator = new Panel { BackColor = IndicatorColor, Size = new Size(_size, _size) };
            _viewport.Controls.Add(_indicator);
            // Keeps the indicator drawn above the viewport's other children.
            _indicator.BringToFront();

            Attach(_viewport);
            Attach(_content);
            _viewport.Resize += (s, e) => Update();
            _content.Resize += (s, e) => Update();
            Update();
        }

        public Color IndicatorColor
        {
            // The constructor reads this before _indicator is assigned, so the indicator starts
            // Gray.
            get => _indicator?.BackColor ?? Color.Gray;
            set
            {
                if (_indicator != null)
                    _indicator.BackColor = value;
            }
        }

        /// <summary>
        /// Whether the indicator is shown at all.
        /// </summary>
        public bool ShowScroll
        {
            get => _showScroll;
            set
            {
                _showScroll = value;
                Update();
            }
        }

        private bool Horizontal => _orientation == ScrollOrientation.HorizontalScroll;

        /// <summary>
        /// Pixels of content beyond the viewport's client area on the scroll axis; zero or less
        /// means it fits.
        /// </summary>
        private int Overflow => Horizontal ? _content.Width - _viewport.ClientSize.Width : _content.Height - _viewport.ClientSize.Height;

        private int Position
        {
            get => Horizontal ? -_content.Left : -_content.Top;
            set
            {
                // Clamped to 0..Overflow. Content 500 high in a 200-pixel client area allows 0 to
                // 300; negative overflow clamps to 0.
                value = Math.Max(0, Math.Min(value, Math.Max(0, Overflow)));
                if (Horizontal)
                    _content.Left = -value;
                else
                    _content.Top = -value;
            }
        }

        /// <summary>
        /// Scrolls back to the start.
        /// </summary>
        public void ResetScroll()
        {
            Position = 0;
            Update();
        }

        private void Attach(Control control)
        {
            control.MouseWheel += (s, e) =>
            {
                if (Overflow <= 0)
                    return;
                // The step is an eighth of the viewport length, at least 16 pixels, so a 400-pixel
                // viewport moves 50 per notch. A positive Delta lowers Position, moving back
                // toward the start.
                Position -= Math.Sign(e.Delta) * Math.Max(16, (Horizontal ? _viewport.Width : _viewport.Height) / 8);
                Update();
            };
            foreach (Control child in control.Controls)
            {
                // The indicator itself is skipped so wheeling over it is not handled twice through
                // the viewport.
                if (child != _indicator)
                    Attach(child);
            }
            control.ControlAdded += (s, e) =>
            {
                if (e.Control != _indicator)
                    Attach(e.Control);
            };
        }

        private void Update()
        {
            int overflow = Overflow;
            // Content that shrinks to fit would otherwise stay offset partly out of view.
            if (overflow <= 0 && Position > 0)
                Position = 0;
            bool visible = _showScroll && (!_autoHide || overflow > 0);
            _indicator.Visible = visible;
            if (!visible)
                return;

            int view = Horizontal ? _viewport.ClientSize.Width : _viewport.ClientSize.Height;
            int total = Math.Max(view, view + overflow);
            // Length is view squared over total, at least 8 pixels. View 200 with overflow 300
            // gives total 500 and length 80. At Position 150 the offset is (200-80)*150/300 = 60.
            int length = Math.Max(8, view * view / Math.Max(1, total));
            int offset = total > view ? (view - length) * Position / (total - view) : 0;
            if (Horizontal)
                _indicator.SetBounds(offset, _viewport.ClientSize.Height - _size, length, _size);
            else
                _indicator.SetBounds(_viewport.ClientSize.Width - _size, offset, _size, length);
            // Keeps the indicator above any children added to the viewport since construction.
            _indicator.BringToFront();
        }
    }
}
