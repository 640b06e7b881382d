using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A flat tab control drawn in the theme's colours: the tab strip on BackGroundColor, the
    /// selected tab in the accent colour, titles upper-case unless UppercaseTitle is off, an
    /// optional frame (BorderColor) and space kept around the tab strip (HeaderPadding).
    /// </summary>
    public class FlatTabControl : TabControl
    {
        private Color _backGroundColor = Color.Empty;
        private Color _borderColor = Color.Empty;
        private Padding _headerPadding = System.Windows.Forms.Padding.Empty;
        private bool _uppercaseTitle = true;

        public FlatTabControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            SizeMode = TabSizeMode.Fixed;
            UpdateHeaders();
        }

        /// <summary>
        /// Colour of the tab strip; Empty takes the theme's panel colour.
        /// </summary>
        [DefaultValue(typeof(Color), "")]
        public Color BackGroundColor
        {
            get => _backGroundColor;
            set
            {
                _backGroundColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Colour of the frame around the pages; Empty draws none.
        /// </summary>
        [DefaultValue(typeof(Color), "")]
        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Space kept free around the tab strip; its top is left for a control placed above the tabs.
        /// </summary>
        public Padding HeaderPadding
        {
            get => _headerPadding;
            set
            {
                _headerPadding = value;
                UpdateHeaders();
            }
        }

        [DefaultValue(true)]
        public bool UppercaseTitle
        {
            get => _uppercaseTitle;
            set
            {
                _uppercaseTitle = value;
                UpdateHeaders();
            }
        }

        private string GetTitle(TabPage page) => UppercaseTitle ? page.Text.ToUpperInvariant() : page.Text;

        /// <summary>
        /// Sizes the tabs to their titles again, after a title or the font changed.
        /// </summary>
        public void UpdateHeaders()
        {
            int width = 40;
            foreach (TabPage page in TabPages)
                width = System.Math.Max(width, TextRenderer.MeasureText(GetTitle(page), Font).Width + 16);
            int height = Font.Height + 10 + HeaderPadding.Vertical;
            var size = new Size(width, height);
            if (ItemSize != size)
                ItemSize = size;
            Invalidate();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Designers name a page after adding it.
            e.Control.TextChanged -= Page_TextChanged;
            e.Control.TextChanged += Page_TextChanged;
            UpdateHeaders();
        }

        private void Page_TextChanged(object sender, System.EventArgs e) => UpdateHeaders();

        protected override void OnFontChanged(System.EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateHeaders();
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var strip = BackGroundColor.IsEmpty ? ThemeColors.DarkColorPanel : BackGroundColor;
            e.Graphics.Clear(strip);
            for (int i = 0; i < TabCount; i++)
            {
                var rect = GetTabRect(i);
                rect = new Rectangle(rect.X, rect.Y + HeaderPadding.Top, rect.Width, rect.Height - HeaderPadding.Vertical);
                bool selected = i == SelectedIndex;
                var back = selected ? (TabPages[i].BackColor.IsEmpty ? ColorTheme.BackColor : TabPages[i].BackColor) : strip;
                using (var brush = new SolidBrush(back))
                    e.Graphics.FillRectangle(brush, rect);
                if (selected)
                {
                    using (var accent = new SolidBrush(ThemeColors.AccentColor))
                        e.Graphics.FillRectangle(accent, rect.X, Alignment == TabAlignment.Bottom ? rect.Bottom - 2 : rect.Y, rect.Width, 2);
                }
                var fore = selected ? ColorTheme.ForeColor : ColorTheme.GetDisabledColor(ColorTheme.ForeColor, strip);
                TextRenderer.DrawText(e.Graphics, GetTitle(TabPages[i]), Font, rect, fore,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            if (!BorderColor.IsEmpty && SelectedTab != null)
            {
                var page = SelectedTab.Bounds;
                using (var pen = new Pen(BorderColor))
                    e.Graphics.DrawRectangle(pen, page.X - 1, page.Y - 1, page.Width + 1, page.Height + 1);
            }
        }
    }
}
