/*
 * Draws a filled field with a one-pixel border, docked to the top of its parent. Subclasses may
 * override the content height and must supply the fill color. The panel's height is the content
 * height plus one pixel of padding on each side, floored at MIN_HEIGHT, and it is recomputed
 * whenever the font changes.
 */
using Prinotix.Forms.VisualStyles;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// フィルタエリアを囲む罫線＋背景を持つパネル
    /// </summary>
    public abstract class FilterBorderPanel : Panel
    {
        private const int MIN_HEIGHT = 16;

        protected abstract Color FieldBackColor { get; }

        protected FilterBorderPanel()
        {
            this.SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            this.Dock = DockStyle.Top;
            this.Padding = new Padding(1);
            this.Size = new Size(223, CalcHeight());
        }

        protected virtual int ContentHeight
        {
            get
            {
                return TextRenderer.MeasureText("HH", this.Font).Height + 3;
            }
        }

        protected int CalcHeight()
        {
            // For example, a content height of 20 plus Padding.Vertical 2 gives 22, while a
            // content height of 12 gives 14, which is raised to 16.
            return Math.Max(ContentHeight + this.Padding.Vertical, MIN_HEIGHT);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // フォント変更時に高さを再計算して追随させる
            this.Height = CalcHeight();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(this.BackColor);

            var surface = FieldBackColor;
            var borderColor = ColorTheme.GetBorderColor(surface);
            using (var fillBrush = new SolidBrush(surface))
            {
                g.FillRectangle(fillBrush, 0, 0, this.Width, this.Height);
            }

            using (var borderPen = new Pen(borderColor))
            {
                // Subtracting one from Width and Height keeps the pen's right and bottom edges
                // inside the client area.
                g.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }
}
