/*
 * Carries a file path and optionally a list item; Image is the only settable property, so a
 * handler can supply a picture.
 */
using System;
using System.Windows.Forms;

namespace Prinotix.MaxOps
{
    public class ImageEventArgs : EventArgs
    {
        public string File { get; }
        public System.Drawing.Image Image { get; set; }
        public ListViewItem Item { get; }
        public ImageEventArgs(string file)
        {
            File = file;
        }
        public ImageEventArgs(ListViewItem item, string file)
        {
            Item = item;
            File = file;
        }
    }
}
