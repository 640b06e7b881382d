using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A tooltip drawn in the theme's colours, with an optional maximum width at which its text wraps.
    /// With UserDraw the owner paints it in the Draw event. It also carries tooltips for tool strip
    /// items, and tells whether it is showing.
    /// </summary>
    public class ToolTipAdvanced : ToolTip
    {
        private const TextFormatFlags TextFlags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;
        private const int TextPadding = 4;

        private IWin32Window _shownOn;

        public ToolTipAdvanced()
        {
            Init();
        }

        public ToolTipAdvanced(IContainer container) : base(container)
        {
            Init();
        }

        private void Init()
        {
            OwnerDraw = true;
            BackColor = ColorTheme.GetTextBoxColor(ColorTheme.BackColor);
            ForeColor = ColorTheme.ForeColor;
            Popup += ToolTipAdvanced_Popup;
            Draw += ToolTipAdvanced_Draw;
        }

        /// <summary>
        /// Width in pixels at which the text wraps; 0 lets it be as wide as its longest line.
        /// </summary>
        [DefaultValue(0)]
        public int MaxWidth { get; set; }

        /// <summary>
        /// Whether the window casts the system's drop shadow (Windows only).
        /// </summary>
        [DefaultValue(true)]
        public bool ShowShadows { get; set; } = true;

        /// <summary>
        /// When set, the tooltip paints nothing itself: the Draw handlers of its owner do.
        /// </summary>
        [DefaultValue(false)]
        public bool UserDraw { get; set; }

        /// <summary>
        /// True between showing and hiding the tooltip.
        /// </summary>
        [Browsable(false)]
        public bool Visible { get; private set; }

        /// <summary>
        /// The window handle of the tooltip, or IntPtr.Zero before it was created.
        /// </summary>
        [Browsable(false)]
        public IntPtr ToolTipHandle
        {
            get
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                if (typeof(ToolTip).GetProperty("Handle", flags)?.GetValue(this) is IntPtr handle)
                    return handle;
                // Mono keeps the tooltip in a window control of its own.
                if (typeof(ToolTip).GetField("tooltip_window", flags)?.GetValue(this) is Control window && window.IsHandleCreated)
                    return window.Handle;
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Tool strip items show their tooltip through ToolTipText.
        /// </summary>
        public void SetToolTip(ToolStripItem item, string caption)
        {
            if (item != null)
                item.ToolTipText = caption;
        }

        /// <summary>
        /// The item shows the tooltip text it holds (the main window sets it when it localizes).
        /// </summary>
        public void SetToolTip(ToolStripItem item) => SetToolTip(item, item?.ToolTipText);

        public new void Show(string text, IWin32Window window, Point point, int duration)
        {
            _shownOn = window;
            LetPointerThrough();
            Visible = true;
            base.Show(text, window, point, duration);
        }

        public new void Show(string text, IWin32Window window, int x, int y)
        {
            _shownOn = window;
            LetPointerThrough();
            Visible = true;
            base.Show(text, window, x, y);
        }

        /// <summary>Shows the tool strip item's tooltip text below it.</summary>
        public void Show(ToolStripItem item)
        {
            if (item?.Owner != null && !string.IsNullOrEmpty(item.ToolTipText))
                Show(item.ToolTipText, item.Owner, item.Bounds.Left, item.Bounds.Bottom);
        }

        public new void Hide(IWin32Window window)
        {
            Visible = false;
            base.Hide(window);
        }

        /// <summary>
        /// Hides the tooltip wherever it was last shown.
        /// </summary>
        public void Hide()
        {
            Visible = false;
            if (_shownOn != null)
                base.Hide(_shownOn);
        }

        private void ToolTipAdvanced_Popup(object sender, PopupEventArgs e)
        {
            Visible = true;
            _shownOn = e.AssociatedWindow ?? _shownOn;
            if (!ShowShadows)
                RemoveShadow();

            if (UserDraw)
                return;
            var text = e.AssociatedControl != null ? GetToolTip(e.AssociatedControl) : null;
            if (string.IsNullOrEmpty(text))
                return;
            var font = SystemFonts.StatusFont ?? Control.DefaultFont;
            var proposed = MaxWidth > 0 ? new Size(MaxWidth - 2 * TextPadding, int.MaxValue) : new Size(int.MaxValue, int.MaxValue);
            var size = TextRenderer.MeasureText(text, font, proposed, TextFlags);
            e.ToolTipSize = new Size(size.Width + 2 * TextPadding, size.Height + 2 * TextPadding);
        }

        private void ToolTipAdvanced_Draw(object sender, DrawToolTipEventArgs e)
        {
            if (UserDraw)
                return;
            using (var back = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            using (var pen = new Pen(ColorTheme.GetBorderColor(BackColor)))
                e.Graphics.DrawRectangle(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
            var textBounds = Rectangle.Inflate(e.Bounds, -TextPadding, -TextPadding);
            TextRenderer.DrawText(e.Graphics, e.ToolTipText, e.Font ?? Control.DefaultFont, textBounds, ForeColor, TextFlags);
        }

        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        private static extern int GetClassLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetClassLong")]
        private static extern int SetClassLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void RemoveShadow()
        {
            const int GCL_STYLE = -26, CS_DROPSHADOW = 0x00020000;
            var handle = ToolTipHandle;
            if (handle == IntPtr.Zero || Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            SetClassLong(handle, GCL_STYLE, GetClassLong(handle, GCL_STYLE) & ~CS_DROPSHADOW);
        }

        [DllImport("libXext.so.6")]
        private static extern void XShapeCombineRectangles(IntPtr display, IntPtr window, int kind, int x, int y, IntPtr rectangles, int count, int operation, int ordering);

        /// <summary>
        /// Windows' tooltips let the pointer through to the window below (the tree's node tooltip lies over the
        /// node under the pointer). Mono's X11 tooltip window would take it, and the control below would lose
        /// the pointer and hide the tooltip: its window gets an empty input region.
        /// </summary>
        private void LetPointerThrough()
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            const int ShapeInput = 2, ShapeSet = 0, Unsorted = 0;
            var forms = typeof(Control).Assembly;
            if (!(forms.GetType("System.Windows.Forms.XplatUIX11")?.GetField("DisplayHandle", flags)?.GetValue(null) is IntPtr display) || display == IntPtr.Zero
                || !(typeof(ToolTip).GetField("tooltip_window", flags)?.GetValue(this) is Control window))
                return;
            var hwnd = forms.GetType("System.Windows.Forms.Hwnd")?.GetMethod("ObjectFromHandle", flags)?.Invoke(null, new object[] { window.Handle });
            if (hwnd?.GetType().GetProperty("WholeWindow", flags)?.GetValue(hwnd) is IntPtr whole && whole != IntPtr.Zero)
            {
                try
                {
                    XShapeCombineRectangles(display, whole, ShapeInput, 0, 0, IntPtr.Zero, 0, ShapeSet, Unsorted);
                }
                catch (DllNotFoundException)
                {
                    // No shape extension: the tooltip keeps the pointer.
                }
            }
        }
    }
}
