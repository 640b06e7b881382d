using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Forms.ScrollControls
{
    /// <summary>
    /// What moved a list's scroll position.
    /// </summary>
    public enum ScrollBy
    {
        None,
        MouseWheel,
        ScrollBar,
        Keyboard,
        Other
    }

    public class CustomScrollEventArgs : EventArgs
    {
        public CustomScrollEventArgs(ScrollBy scrollBy, ScrollOrientation orientation, int delta)
        {
            ScrollBy = scrollBy;
            Orientation = orientation;
            Delta = delta;
        }

        public ScrollBy ScrollBy { get; }

        /// <summary>
        /// Above 0 when the view moved up (or left), below 0 when it moved down (or right).
        /// </summary>
        public int Delta { get; }

        public ScrollOrientation Orientation { get; }
    }

    /// <summary>
    /// A list view that reports scrolling (ScrollEvent), reports the end of a burst of selection
    /// changes once (ItemsSelectionCompleted), knows whether it is between BeginUpdate and EndUpdate,
    /// chooses its scroll bars (ScrollType) and sizes its rows to ImageSize.
    /// </summary>
    public class ScrollListView : ListView
    {
        public enum Scroll
        {
            /// <summary>No scroll bars.</summary>
            NoScroll,
            /// <summary>The vertical bar only.</summary>
            Vertical,
            /// <summary>Both bars as needed.</summary>
            Both,
            /// <summary>Both bars as needed, drawn flat where the system can.</summary>
            Flat
        }

        private const int WM_HSCROLL = 0x114, WM_VSCROLL = 0x115, WM_MOUSEWHEEL = 0x20A;
        private const int SB_HORZ = 0;

        private readonly Timer _selectionTimer = new Timer { Interval = 50 };
        private Scroll _scrollType = Scroll.Both;
        private int _imageSize;
        private ImageList _rowHeightList;
        private int _updateLevel;

        public event EventHandler ItemsSelectionCompleted;

        public event EventHandler<CustomScrollEventArgs> ScrollEvent;

        public ScrollListView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            _selectionTimer.Tick += (s, e) =>
            {
                _selectionTimer.Stop();
                ItemsSelectionCompleted?.Invoke(this, EventArgs.Empty);
            };
        }

        [DefaultValue(Scroll.Both)]
        public Scroll ScrollType
        {
            get => _scrollType;
            set
            {
                _scrollType = value;
                Scrollable = value != Scroll.NoScroll;
                HideHorizontalBar();
            }
        }

        /// <summary>
        /// Height in pixels of the item images, and so of the rows; 0 leaves the rows at text height.
        /// </summary>
        [DefaultValue(0)]
        public int ImageSize
        {
            get => _imageSize;
            set
            {
                _imageSize = value;
                if (SmallImageList == null || SmallImageList == _rowHeightList)
                {
                    _rowHeightList?.Dispose();
                    _rowHeightList = value > 0 ? new ImageList { ImageSize = new Size(1, Math.Min(256, value)) } : null;
                    SmallImageList = _rowHeightList;
                }
            }
        }

        /// <summary>
        /// True between BeginUpdate and EndUpdate.
        /// </summary>
        [Browsable(false)]
        public bool InUpdateMode => _updateLevel > 0;

        public new void BeginUpdate()
        {
            _updateLevel++;
            base.BeginUpdate();
        }

        public new void EndUpdate()
        {
            if (_updateLevel > 0)
                _updateLevel--;
            base.EndUpdate();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            _selectionTimer.Stop();
            _selectionTimer.Start();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            OnScrollEvent(new CustomScrollEventArgs(ScrollBy.MouseWheel, ScrollOrientation.VerticalScroll, e.Delta));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                    bool up = e.KeyCode == Keys.Up || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Home;
                    OnScrollEvent(new CustomScrollEventArgs(ScrollBy.Keyboard, ScrollOrientation.VerticalScroll, up ? 1 : -1));
                    break;
            }
        }

        protected virtual void OnScrollEvent(CustomScrollEventArgs e)
        {
            ScrollEvent?.Invoke(this, e);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL)
            {
                // The low word is the scroll request: line, page or top (0, 2, 6) move up or left.
                int request = (int)((long)m.WParam & 0xFFFF);
                bool up = request == 0 || request == 2 || request == 6;
                OnScrollEvent(new CustomScrollEventArgs(ScrollBy.ScrollBar, m.Msg == WM_VSCROLL ? ScrollOrientation.VerticalScroll : ScrollOrientation.HorizontalScroll, up ? 1 : -1));
            }
            if (m.Msg == WM_HSCROLL || m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL)
                HideHorizontalBar();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            HideHorizontalBar();
        }

        [DllImport("user32.dll")]
        private static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);

        /// <summary>
        /// With ScrollType Vertical the horizontal bar is hidden through the window API; where that
        /// is missing (Mono) the list keeps its standard bars.
        /// </summary>
        private void HideHorizontalBar()
        {
            if (_scrollType != Scroll.Vertical || !IsHandleCreated)
                return;
            try
            {
                ShowScrollBar(Handle, SB_HORZ, false);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _selectionTimer.Dispose();
                _rowHeightList?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
