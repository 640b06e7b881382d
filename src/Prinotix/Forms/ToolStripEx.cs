using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A tool strip drawn by the theme's renderer, with borders of chosen widths on each side.
    /// </summary>
    public class ToolStripEx : ToolStrip
    {
        /// <summary>
        /// The widths of the strip's four borders (0: none) and their colour (Empty: the theme's
        /// border colour for the strip's back colour).
        /// </summary>
        public class ToolStripBorders
        {
            public Padding Width { get; set; } = Padding.Empty;
            public Color Color { get; set; } = Color.Empty;
        }

        public ToolStripEx()
        {
            Renderer = ColorTheme.GetToolStripRenderer();
            GripStyle = ToolStripGripStyle.Hidden;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ToolStripBorders Borders { get; } = new ToolStripBorders();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var width = Borders.Width;
            if (width == Padding.Empty)
                return;
            var color = Borders.Color.IsEmpty ? ColorTheme.GetBorderColor(BackColor) : Borders.Color;
            using (var brush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(brush, 0, 0, width.Left, Height);
                e.Graphics.FillRectangle(brush, 0, 0, Width, width.Top);
                e.Graphics.FillRectangle(brush, Width - width.Right, 0, width.Right, Height);
                e.Graphics.FillRectangle(brush, 0, Height - width.Bottom, Width, width.Bottom);
            }
        }
    }
}
