/*
 * Holds the data for one check entry: text, checked and enabled state, a tag, a tooltip, colors, a
 * view type and an optional context menu and child item list. Bounds, OriginalWidth and MouseOver
 * can be set only from inside the assembly, so code there handles layout and hover state while
 * callers only read or ignore them. Each color property starts as Color.Empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    public class VirtualCheckItem
    {
        public bool Enabled { get; set; } = true;
        public string Text { get; set; }
        public bool Checked { get; set; }
        public object Tag { get; set; }
        public Rectangle Bounds { get; internal set; }
        internal int OriginalWidth { get; set; }
        internal bool MouseOver { get; set; }
        public string ToolTipText { get; set; }
        public Color BorderColor { get; set; } = Color.Empty;
        public Color BorderHoverColor { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
        
        public Color CheckboxColor { get; set; } = Color.Empty;
        // ---------------- VIEW ---------------- //
        public CheckItemViewType ViewType { get; set; }
        public ContextMenuStrip MenuStrip { get; set; }

        // ---------------- SUBEMENU ---------------- //
        public System.Collections.Generic.List<VirtualCheckItem> MenuItems { get; set; }
        /// <summary>
        /// A new item starts enabled and unchecked, and MenuItems stays null until a list is
        /// assigned.
        /// </summary>
        public VirtualCheckItem(string text, object tag = null)
        {
            Text = text;
            Tag = tag;
        }

        public override string ToString()
        {
            // Begins with the type name from base.ToString(), for example
            // "Prinotix.Forms.VirtualCheckItem Save: Checked: True".
            return $"{base.ToString()} {Text}: Checked: {Checked}";
        }
    }
}
