using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A themed drop-down list whose items carry data beside their text (AddItem, SelectItem,
    /// SelectedData) and can be disabled: a disabled item is drawn greyed and cannot be selected.
    /// </summary>
    public class ComboBoxEx : System.Windows.Forms.ComboBox
    {
        /// <summary>
        /// An item with the text it shows and the data it stands for.
        /// </summary>
        private sealed class DataItem
        {
            public DataItem(string text, object data)
            {
                Text = text;
                Data = data;
            }

            public string Text { get; }
            public object Data { get; }

            public override string ToString() => Text;
        }

        private readonly HashSet<int> _disabled = new HashSet<int>();
        private int _lastEnabledIndex = -1;

        public ComboBoxEx()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            FlatStyle = FlatStyle.Flat;
        }

        /// <summary>
        /// Adds an item showing text that stands for data; returns its index.
        /// </summary>
        public int AddItem(string text, object data)
        {
            return Items.Add(new DataItem(text, data));
        }

        /// <summary>
        /// Selects the first item whose data (or, for plain items, the item itself) equals data;
        /// returns its index, or -1 when there is none.
        /// </summary>
        public int SelectItem(object data)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Equals(GetData(Items[i]), data))
                {
                    SelectedIndex = i;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The data of the selected item, or null when nothing is selected.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedData => SelectedIndex < 0 ? null : GetData(Items[SelectedIndex]);

        /// <summary>
        /// Greys out the item at index; it can no longer be selected.
        /// </summary>
        public void DisableItem(int index)
        {
            _disabled.Add(index);
            if (SelectedIndex == index && _lastEnabledIndex >= 0 && _lastEnabledIndex != index)
                SelectedIndex = _lastEnabledIndex;
            Invalidate();
        }

        public bool IsItemEnabled(int index) => !_disabled.Contains(index);

        private readonly System.Collections.Generic.Dictionary<int, Color> _itemColors = new System.Collections.Generic.Dictionary<int, Color>();

        /// <summary>Draws the item at index on its own back colour (an item that stands apart, like "Edit…").</summary>
        public void SetItemColor(int index, Color color)
        {
            _itemColors[index] = color;
            Invalidate();
        }

        private static object GetData(object item) => item is DataItem dataItem ? dataItem.Data : item;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // A disabled item gives way to the item chosen before it; with none chosen yet (the
            // first value loaded) it stays.
            if (SelectedIndex >= 0 && _disabled.Contains(SelectedIndex) && _lastEnabledIndex >= 0)
            {
                // Going back raises the event again, for the item that stays selected.
                SelectedIndex = _lastEnabledIndex;
                return;
            }
            if (!_disabled.Contains(SelectedIndex))
                _lastEnabledIndex = SelectedIndex;
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var back = ColorTheme.GetComboBoxColor(BackColor);
            bool selected = (e.State & DrawItemState.Selected) != 0 && (e.State & DrawItemState.ComboBoxEdit) == 0;
            bool enabled = Enabled && (e.Index < 0 || !_disabled.Contains(e.Index));
            if (selected && enabled)
                back = ColorTheme.HighlightBack;
            else if (_itemColors.TryGetValue(e.Index, out Color itemColor))
                back = itemColor;

            using (var brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, e.Bounds);

            if (e.Index >= 0)
            {
                var fore = !enabled ? ColorTheme.GetDisabledColor(ForeColor, back)
                    : selected ? ColorTheme.HighlightFore : ForeColor;
                var text = GetItemText(Items[e.Index]);
                TextRenderer.DrawText(e.Graphics, text, Font, e.Bounds, fore,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
            }
            base.OnDrawItem(e);
        }
    }
}
