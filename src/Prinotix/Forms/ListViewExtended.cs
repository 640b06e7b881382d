/*
 * Shows a list view in the theme's colours. When SelectByKeyBoard is on, a typed letter jumps to
 * the next item whose text starts with it, ignoring case. The search starts after the focused
 * item, or else after the first selected one, and wraps round, so pressing the same letter again
 * cycles through the matching items.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A list view in the theme's text box colour; with SelectByKeyBoard typing a letter selects the
    /// next item whose text starts with it.
    /// </summary>
    public class ListViewExtended : ScrollListView
    {
        public ListViewExtended()
        {
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = ColorTheme.GetTextBoxColor(ColorTheme.BackColor);
            ForeColor = ColorTheme.ForeColor;
        }

        [DefaultValue(false)]
        public bool SelectByKeyBoard { get; set; }

        public ListViewItem GetFocusedItem() => FocusedItem;

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!SelectByKeyBoard || e.Handled || char.IsControl(e.KeyChar) || Items.Count == 0)
                return;

            // With nothing focused or selected, start is -1 and the search begins at item 0.
            // Because n runs up to Count, the start item is checked last: start 3 of 5 items
            // visits 4, 0, 1, 2, 3.
            int start = FocusedItem?.Index ?? (SelectedIndices.Count > 0 ? SelectedIndices[0] : -1);
            var prefix = e.KeyChar.ToString();
            for (int n = 1; n <= Items.Count; n++)
            {
                var item = Items[(start + n) % Items.Count];
                if (item.Text.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedItems.Clear();
                    item.Selected = true;
                    item.Focused = true;
                    item.EnsureVisible();
                    e.Handled = true;
                    return;
                }
            }
        }
    }
}
