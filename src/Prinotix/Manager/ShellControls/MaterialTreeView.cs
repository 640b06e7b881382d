using System.Drawing;
using System.Windows.Forms;
using Prinotix.Configuration;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// The tree of the materials in the library a list shows: one node per material, its preview as the node's
    /// icon in the size <see cref="View"/> names.
    /// </summary>
    public partial class MaterialTreeView : TreeView
    {
        private MaterialViewType _view = MaterialViewType.Details;

        public MaterialTreeView(ShellListView listView)
        {
            ListView = listView;
            ImageList = NewImageList(_view);
        }

        /// <summary>The list whose library the tree shows.</summary>
        public ShellListView ListView { get; }

        /// <summary>The size of the icons (the view's value is their edge in pixels); the icons are dropped on a change.</summary>
        public MaterialViewType View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                _view = value;
                var old = ImageList;
                ImageList = NewImageList(value);
                old?.Dispose();
            }
        }

        /// <summary>Sets the icon of that key (a material's animation handle), replacing one it had.</summary>
        public void AddImage(string key, Image image)
        {
            if (ImageList.Images.ContainsKey(key)) ImageList.Images.RemoveByKey(key);
            ImageList.Images.Add(key, image);
            PreviewImageChanged?.Invoke(this, key);
        }

        private static ImageList NewImageList(MaterialViewType view) =>
            new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size((int)view, (int)view) };
    }
}
