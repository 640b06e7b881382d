using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A menu bar in a MetroForm's header; each of its items opens a drop-down menu.
    /// </summary>
    public class HeaderMenu
    {
        public HeaderMenu(MetroForm form)
        {
            Form = form;
            MenuStrip = new MenuStrip
            {
                Dock = DockStyle.Left,
                // A strip docked at a side lays its items out top to bottom unless told otherwise.
                LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow,
                AutoSize = true,
                GripStyle = ToolStripGripStyle.Hidden,
                Renderer = ColorTheme.GetToolStripRenderer(),
                BackColor = form.HeaderPanel.BackColor,
                ForeColor = form.HeaderPanel.ForeColor
            };
            form.HeaderPanel.Controls.Add(MenuStrip);
            MenuStrip.BringToFront();
        }

        public MetroForm Form { get; }

        public MenuStrip MenuStrip { get; }

        /// <summary>
        /// Adds the items to the menu, after removing those it had when clear is set.
        /// </summary>
        public void AddItems(IEnumerable<HeaderMenuItem> items, bool clear = true)
        {
            if (clear)
                MenuStrip.Items.Clear();
            foreach (var item in items)
            {
                item.ForeColor = MenuStrip.ForeColor;
                MenuStrip.Items.Add(item);
            }
        }

        /// <summary>
        /// Takes the menu bar out of the header.
        /// </summary>
        internal void Remove()
        {
            Form.HeaderPanel.Controls.Remove(MenuStrip);
            MenuStrip.Dispose();
        }
    }
}
