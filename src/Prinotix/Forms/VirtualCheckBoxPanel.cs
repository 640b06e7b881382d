/*
 * Shows a list of check items as chips flowed left to right into lines, with an optional header
 * and an empty-list text. LayoutItems measures every chip and stores its rectangle in the item's
 * Bounds; painting, hit testing and menu placement all read those stored Bounds. Layout runs only
 * in SetItems and on resize, and it sets the panel's Height to fit its lines unless the panel is
 * docked to fill. Mouse moves track one hot chip. Left clicks toggle a chip or open a menu chip's
 * menu. A right click makes the chip's menu the panel's ContextMenuStrip and keeps the chip hot
 * until that menu closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// An owner-drawn list of <see cref="VirtualCheckItem"/>s laid out as chips that wrap into lines, under an
    /// optional header. A click toggles a chip (or opens the menu of a menu chip); the panel's height follows its
    /// lines.
    /// </summary>
    public class VirtualCheckBoxPanel : Panel
    {
        /// <summary>
        /// Inset of text inside a chip on each side, and half of the extra height a line has over
        /// the font.
        /// </summary>
        private const int ItemPadding = 4;
        /// <summary>
        /// Gap between chips on a line, between lines, and after an inline header.
        /// </summary>
        private const int ItemSpacing = 3;
        private readonly List<VirtualCheckItem> _items = new List<VirtualCheckItem>();
        /// <summary>
        /// Written by LayoutItems and read by OnPaint; it is Empty when there is no header text.
        /// </summary>
        private Rectangle _headerBounds;

        public VirtualCheckBoxPanel()
        {
            DoubleBuffered = true;
            // ResizeRedraw repaints the whole panel after each resize, since every chip may move.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>A chip was checked or unchecked by the user.</summary>
        public event EventHandler<VirtualCheckItem> CheckedChanged;

        /// <summary>
        /// The live list. Items added or changed through it get no Bounds until the next SetItems
        /// or resize.
        /// </summary>
        public List<VirtualCheckItem> Items => _items;

        /// <summary>The chip under the mouse.</summary>
        [Browsable(false)]
        public VirtualCheckItem HotItem { get; private set; }

        /// <summary>
        /// Like the other layout properties, changing it does not lay the panel out again by
        /// itself.
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>The header stands on the first line, before the chips, instead of above them.</summary>
        public bool HeaderInline { get; set; }

        /// <summary>Shown instead of the chips when there are none.</summary>
        public string EmptyText { get; set; }

        /// <summary>The side of a chip's check box; 0 draws none, the chip's colour shows its state.</summary>
        public int CheckboxSize { get; set; }

        /// <summary>Draw the check box as a plain square without a tick.</summary>
        public bool SimpleCheckbox { get; set; }

        /// <summary>
        /// Fill of checked chips; unchecked chips use the panel's BackColor.
        /// </summary>
        public Color CheckedBackColor { get; set; } = SystemColors.Highlight;

        /// <summary>Stretch each line's chips so that the line fills the width.</summary>
        public bool FillWidth { get; set; }

        /// <summary>One chip a line.</summary>
        public bool FillLine { get; set; }

        /// <summary>
        /// Adds ItemSpacing + 1 pixels to the height and draws a line on the bottom row.
        /// </summary>
        public bool BottomSeparator { get; set; }

        /// <summary>
        /// Alignment of each chip's text within the chip.
        /// </summary>
        public HorizontalAlignment TextAlign { get; set; }

        /// <summary>The menu of a right click on a chip.</summary>
        public ContextMenuStrip ItemContextMenu { get; set; }

        /// <summary>Shows <paramref name="items"/>, scrolled to <paramref name="scrollPosition"/>.</summary>
        public void SetItems(List<VirtualCheckItem> items, int scrollPosition = 0)
        {
            _items.Clear();
            // The items are copied into the panel's own list; a null list leaves it empty.
            _items.AddRange(items ?? new List<VirtualCheckItem>());
            // The previous hot chip may not be among the new items.
            HotItem = null;
            // Layout comes first so that every chip has Bounds before the scroll position is set
            // and the panel repaints.
            LayoutItems();
            if (AutoScroll)
            {
                AutoScrollPosition = new Point(0, scrollPosition);
            }
            Invalidate();
        }

        /// <summary>The chips in <paramref name="state"/>: checked, unchecked, or all of them (Indeterminate).</summary>
        public IEnumerable<VirtualCheckItem> GetCheckboxes(CheckState state) =>
            _items.Where(item => state == CheckState.Indeterminate || item.Checked == (state == CheckState.Checked)).ToList();

        public void UncheckAll()
        {
            // Raises no CheckedChanged, unlike a click.
            foreach (var item in _items)
            {
                item.Checked = false;
            }
            Invalidate();
        }

        /// <summary>Colours the text of the chips that <paramref name="match"/> accepts, and of the others (unless Empty).</summary>
        public void HighlightItems(Func<VirtualCheckItem, bool> match, Color matchColor, Color otherColor)
        {
            foreach (var item in _items)
            {
                // Chips that do not match keep their colour when otherColor is Empty.
                if (match(item))
                {
                    item.ForeColor = matchColor;
                }
                else if (!otherColor.IsEmpty)
                {
                    item.ForeColor = otherColor;
                }
            }
            Invalidate();
        }

        /// <summary>Toggles <paramref name="item"/> as a click would, and tells the subscribers.</summary>
        public void OnHotItemClick(VirtualCheckItem item, ContextMenuStrip menu, EventArgs e)
        {
            // Disabled chips and clicks on no chip change nothing.
            if (item == null || !item.Enabled)
            {
                return;
            }
            item.Checked = !item.Checked;
            Invalidate();
            // The panel is invalidated and the state is already flipped, so subscribers see the
            // new Checked value.
            CheckedChanged?.Invoke(this, item);
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // A new width can move the line breaks. Setting Height inside LayoutItems raises
            // OnResize again, but the second pass finds the height already right and stops.
            LayoutItems();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The panel repaints only when the pointer crosses into another chip or off one, not
            // on every move.
            var hot = ItemAt(e.Location);
            if (hot != HotItem)
            {
                foreach (var item in _items)
                {
                    item.MouseOver = item == hot;
                }
                HotItem = hot;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // The pointer leaves for the chip's right-click menu, whose commands act on that chip: it stays hot
            // until the menu has closed.
            if (ContextMenuStrip == null || !ContextMenuStrip.Visible)
            {
                // The chip is dropped only if the pointer really is outside the client area.
                ForgetHotItem();
            }
        }

        private void ForgetHotItem()
        {
            // The pointer's current position is tested, not the event's, so a hot chip the pointer
            // is still over is kept.
            if (HotItem != null && !ClientRectangle.Contains(PointToClient(MousePosition)))
            {
                HotItem.MouseOver = false;
                HotItem = null;
                Invalidate();
            }
        }

        private void ItemMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            ((ToolStripDropDown)sender).Closed -= ItemMenu_Closed;
            // Detaching first means the handler runs once per opening. The check is posted so that
            // it runs after the close has finished.
            BeginInvoke((Action)ForgetHotItem);
        }

        /// <summary>
        /// A right click opens the chip's menu as the panel's own, which tells the menu (SourceControl) where it
        /// was opened; Mono's menu shown by hand does not.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click over a gap leaves the previous hot chip as it is.
                var item = ItemAt(e.Location);
                if (item != null)
                {
                    HotItem = item;
                }
                // The chip's own menu comes first, then ItemContextMenu. Off any chip the panel
                // gets no menu, so a right click on a gap opens none.
                ContextMenuStrip = item == null ? null : item.MenuStrip ?? ItemContextMenu;
                if (ContextMenuStrip != null)
                {
                    // Removing before adding keeps a single subscription however many times the
                    // same menu is chosen.
                    ContextMenuStrip.Closed -= ItemMenu_Closed;
                    ContextMenuStrip.Closed += ItemMenu_Closed;
                }
            }
            // The menu is assigned before the base handler runs, so the right click that follows
            // opens this chip's menu.
            base.OnMouseDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var item = ItemAt(e.Location);
            if (item == null)
            {
                return;
            }
            // Any button makes the chip hot, but only a left click goes on to toggle it or open
            // its menu.
            HotItem = item;
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (item.ViewType == CheckItemViewType.Menu)
            {
                ShowItemMenu(item);
                return;
            }
            OnHotItemClick(item, null, EventArgs.Empty);
        }

        private void ShowItemMenu(VirtualCheckItem item)
        {
            if (item.MenuStrip != null)
            {
                // The chip's own menu opens at its lower left corner.
                item.MenuStrip.Show(this, new Point(item.Bounds.Left, item.Bounds.Bottom));
                return;
            }
            // A menu chip with neither MenuStrip nor MenuItems does nothing when clicked.
            if (item.MenuItems == null)
            {
                return;
            }
            // A new menu is built for each opening. Each entry toggles its own sub-item through
            // OnHotItemClick, so CheckedChanged reports that sub-item rather than the menu chip.
            var menu = new ContextMenuStrip();
            foreach (var sub in item.MenuItems)
            {
                var captured = sub;
                var menuItem = new ToolStripMenuItem(sub.Text) { Checked = sub.Checked, Enabled = sub.Enabled, CheckOnClick = false };
                menuItem.Click += (sender, args) => OnHotItemClick(captured, menu, EventArgs.Empty);
                menu.Items.Add(menuItem);
            }
            // The dispose is posted so the menu is not disposed while it is still raising its
            // Closed event.
            menu.Closed += (sender, args) => BeginInvoke((Action)menu.Dispose);
            menu.Show(this, new Point(item.Bounds.Left, item.Bounds.Bottom));
        }

        /// <summary>
        /// Uses the Bounds from the last layout; the header, gaps and empty space give null.
        /// </summary>
        private VirtualCheckItem ItemAt(Point location) => _items.FirstOrDefault(item => item.Bounds.Contains(location));

        /// <summary>
        /// For example, a Font.Height of 15 gives 15 + 8 = 23 pixels.
        /// </summary>
        private int LineHeight => Font.Height + 2 * ItemPadding;

        /// <summary>Places the chips line by line and sets the panel's height to hold them.</summary>
        private void LayoutItems()
        {
            // At least 1, so padding wider than the client area cannot make the line width zero or
            // negative.
            var width = Math.Max(1, ClientSize.Width - Padding.Horizontal);
            var x = Padding.Left;
            var y = Padding.Top;
            _headerBounds = Rectangle.Empty;
            if (!string.IsNullOrEmpty(HeaderText))
            {
                var headerSize = TextRenderer.MeasureText(HeaderText, Font);
                _headerBounds = new Rectangle(x, y, headerSize.Width, LineHeight);
                if (HeaderInline)
                {
                    // An inline header pushes the first line's chips to the right; otherwise the
                    // chips start one line lower.
                    x += headerSize.Width + ItemSpacing;
                }
                else
                {
                    y += LineHeight;
                }
            }

            var line = new List<VirtualCheckItem>();
            foreach (var item in _items)
            {
                // Text width plus padding on both sides, plus the box and a gap when boxes are
                // drawn. For example, text 40 with box 13 gives 40 + 8 + 17 = 65.
                var itemWidth = TextRenderer.MeasureText(item.Text ?? string.Empty, Font).Width + 2 * ItemPadding
                                + (CheckboxSize > 0 ? CheckboxSize + ItemPadding : 0);
                // Records the measured width before StretchLine can widen the chip.
                item.OriginalWidth = itemWidth;
                // A line is closed only when it already holds a chip, so a chip wider than the
                // line still gets a line of its own. For example, with width 200 and chips of 80,
                // the third would end at 166 + 80 = 246, so it wraps.
                if (line.Count > 0 && (FillLine || x + itemWidth > Padding.Left + width))
                {
                    StretchLine(line, width);
                    line.Clear();
                    x = Padding.Left;
                    y += LineHeight + ItemSpacing;
                }
                // Too-wide chips are cut to the line width; with FillLine every chip takes the
                // whole width.
                item.Bounds = new Rectangle(x, y, FillLine ? width : Math.Min(itemWidth, width), LineHeight);
                line.Add(item);
                x += item.Bounds.Width + ItemSpacing;
            }
            // The last line is stretched too, because the loop only stretches a line when it
            // breaks.
            StretchLine(line, width);

            // With chips, the height reaches the bottom of the last line. Without chips, a line is
            // counted for EmptyText only when there is some and the header is not inline.
            var contentHeight = (_items.Count == 0 ? (string.IsNullOrEmpty(EmptyText) || HeaderInline ? y : y + LineHeight) : y + LineHeight)
                                + Padding.Bottom + (BottomSeparator ? ItemSpacing + 1 : 0);
            // A Fill-docked panel gets its height from its parent. The equality check stops the
            // resize from looping.
            if (Dock != DockStyle.Fill && Height != contentHeight)
            {
                Height = contentHeight;
            }
        }

        private void StretchLine(List<VirtualCheckItem> line, int width)
        {
            // Only FillWidth without FillLine stretches chips; FillLine chips already span the
            // width.
            if (!FillWidth || FillLine || line.Count == 0)
            {
                return;
            }
            var last = line[line.Count - 1].Bounds;
            // Room left between the last chip's right edge and the line's right edge.
            var spare = Padding.Left + width - last.Right;
            if (spare <= 0)
            {
                return;
            }
            // For example, 20 spare pixels over 3 chips gives 6 each. The chips shift by 0, 6 and
            // 12, and the 2 pixels left over from the division stay empty.
            var extra = spare / line.Count;
            var offset = 0;
            foreach (var item in line)
            {
                var bounds = item.Bounds;
                item.Bounds = new Rectangle(bounds.X + offset, bounds.Y, bounds.Width + extra, bounds.Height);
                offset += extra;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            if (!_headerBounds.IsEmpty)
            {
                TextRenderer.DrawText(g, HeaderText, Font, _headerBounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
            }
            if (_items.Count == 0 && !string.IsNullOrEmpty(EmptyText))
            {
                // Beside an inline header, the empty text takes the rest of the header's line;
                // otherwise it goes below the header or at the top padding.
                var emptyBounds = HeaderInline && !_headerBounds.IsEmpty
                    ? new Rectangle(_headerBounds.Right + ItemSpacing, _headerBounds.Y, ClientSize.Width - _headerBounds.Right, LineHeight)
                    : new Rectangle(Padding.Left, _headerBounds.IsEmpty ? Padding.Top : _headerBounds.Bottom, ClientSize.Width - Padding.Horizontal, LineHeight);
                TextRenderer.DrawText(g, EmptyText, Font, emptyBounds, SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
            }
            foreach (var item in _items)
            {
                DrawItem(g, item);
            }
            if (BottomSeparator)
            {
                using (var pen = new Pen(SystemColors.ControlDark))
                {
                    // Drawn on the last pixel row, inside the ItemSpacing + 1 pixels that layout
                    // added.
                    g.DrawLine(pen, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);
                }
            }
        }

        private void DrawItem(Graphics g, VirtualCheckItem item)
        {
            var bounds = item.Bounds;
            var back = item.Checked ? CheckedBackColor : BackColor;
            using (var brush = new SolidBrush(back))
            {
                g.FillRectangle(brush, bounds);
            }
            // The hover colour is used only when the chip is hovered and the colour is set. A
            // hovered chip with no colour gets Highlight, and an unhovered chip with no
            // BorderColor gets no border.
            var border = item.MouseOver && !item.BorderHoverColor.IsEmpty ? item.BorderHoverColor : item.BorderColor;
            if (item.MouseOver && border.IsEmpty)
            {
                border = SystemColors.Highlight;
            }
            if (!border.IsEmpty)
            {
                using (var pen = new Pen(border))
                {
                    g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                }
            }

            var textBounds = Rectangle.Inflate(bounds, -ItemPadding, 0);
            if (CheckboxSize > 0)
            {
                // The box sits at the chip's left inset, centred vertically.
                var box = new Rectangle(textBounds.X, bounds.Y + (bounds.Height - CheckboxSize) / 2, CheckboxSize, CheckboxSize);
                // CheckboxColor fills the square behind the drawn box.
                if (!item.CheckboxColor.IsEmpty)
                {
                    using (var brush = new SolidBrush(item.CheckboxColor))
                    {
                        g.FillRectangle(brush, box);
                    }
                }
                if (SimpleCheckbox)
                {
                    g.DrawRectangle(SystemPens.ControlDark, box);
                }
                else
                {
                    ControlPaint.DrawCheckBox(g, box, item.Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
                }
                // Text starts after the box and a gap; the width is clamped at 0 for chips cut
                // narrower than the box.
                textBounds = new Rectangle(box.Right + ItemPadding, textBounds.Y, Math.Max(0, textBounds.Right - box.Right - ItemPadding), textBounds.Height);
            }
            else if (!item.CheckboxColor.IsEmpty)
            {
                using (var brush = new SolidBrush(item.CheckboxColor))
                {
                    // Without boxes, CheckboxColor shows as a 3-pixel stripe on the chip's left
                    // edge.
                    g.FillRectangle(brush, bounds.X, bounds.Y, 3, bounds.Height);
                }
            }

            var align = TextAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
                : TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
            // Disabled chips are grey whatever colour HighlightItems gave them.
            var fore = !item.Enabled ? SystemColors.GrayText : item.ForeColor.IsEmpty ? ForeColor : item.ForeColor;
            // EndEllipsis shortens text that does not fit, for example in chips cut to the line
            // width.
            TextRenderer.DrawText(g, item.Text, Font, textBounds, fore, align | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
