/*
 * Bundles a list view, an asset category and either file paths or list items for a batch render or
 * relink run, with a log builder and a Stop flag the handler can set.
 */
using Prinotix.Configuration;
using System;
using System.Text;
using System.Windows.Forms;

namespace Prinotix.MaxOps
{
    public class BatchRenderRelinkEventArgs : EventArgs
    {
        public BatchRenderRelinkEventArgs(ListView listView, AssetCategory type, string[] files, bool overwriteExistingImages)
        {
            ListView = listView;
            AssetType = type;
            Files = files;
            Log = new StringBuilder();
            OverwriteExistingImages = overwriteExistingImages;
        }

        public BatchRenderRelinkEventArgs(ListView listView, AssetCategory type, ListViewItem[] items, bool overwriteExistingImages)
            : this(listView, type, Array.Empty<string>(), overwriteExistingImages)
        {
            Items = items;
        }
        public ListView ListView { get; }
        public AssetCategory AssetType { get; }
        public string[] Files { get; }
        public ListViewItem[] Items { get; }
        public bool OverwriteExistingImages { get; }
        public StringBuilder Log { get; }
        public bool Stop { get; set; }
    }
}
