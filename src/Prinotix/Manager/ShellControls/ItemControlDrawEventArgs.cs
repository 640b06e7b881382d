/*
 * Hands draw handlers the Graphics to paint with and the ListItemControl being drawn.
 */
using Prinotix.Forms;
using System;

namespace Prinotix.Manager.ShellControls
{
    public class ItemControlDrawEventArgs : EventArgs
    {
        public System.Drawing.Graphics Graphics { get; }
        public ListItemControl Item { get; private set; }

        public ItemControlDrawEventArgs(System.Drawing.Graphics graphics, ListItemControl item)
        {
            this.Graphics = graphics;
            this.Item = item;
        }
    }
}
