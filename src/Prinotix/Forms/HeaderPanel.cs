using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// The strip at the top of a MetroForm. It sizes itself to what it holds: the form's title, shown
    /// when the form has no border of its own and DisplayTitle is set, and the header menu. Dragging
    /// it moves the form.
    /// </summary>
    public class HeaderPanel : Panel
    {
        private readonly System.Windows.Forms.Label _titleLabel;
        private Point _dragStart;

        public HeaderPanel()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _titleLabel = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Dock = DockStyle.Left,
                Padding = new Padding(6, 6, 6, 6),
                UseMnemonic = false,
                Visible = false
            };
            _titleLabel.MouseDown += (s, e) => OnMouseDown(e);
            _titleLabel.MouseMove += (s, e) => OnMouseMove(e);
            _titleLabel.MouseUp += (s, e) => OnMouseUp(e);
            Controls.Add(_titleLabel);
        }

        /// <summary>
        /// Shows the form's title in the header when the form displays it and draws no title bar.
        /// </summary>
        internal void UpdateTitle(MetroForm form)
        {
            _titleLabel.Text = form.Text;
            _titleLabel.Font = form.TitleFont ?? form.Font;
            _titleLabel.Visible = _titleShown = form.DisplayTitle && form.FormBorderStyle == FormBorderStyle.None;
        }

        private bool _titleShown;

        /// <summary>
        /// As high as the tallest thing it shows. .NET counts docked controls in a panel's preferred size,
        /// Mono does not (the strip stayed 0 high there).
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            var size = base.GetPreferredSize(proposedSize);
            foreach (Control control in Controls)
            {
                if (control != _titleLabel || _titleShown)
                    size.Height = Math.Max(size.Height, control.GetPreferredSize(Size.Empty).Height + Padding.Vertical);
            }
            return size;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && FindForm() is MetroForm form)
            {
                _dragStart = e.Location;
                form.IsDragHeader = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (FindForm() is MetroForm form && form.IsDragHeader && form.WindowState == FormWindowState.Normal)
                form.Location = new Point(form.Left + e.X - _dragStart.X, form.Top + e.Y - _dragStart.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (FindForm() is MetroForm form && form.IsDragHeader)
            {
                form.IsDragHeader = false;
                form.OnHeaderDragEnd();
            }
        }
    }
}
