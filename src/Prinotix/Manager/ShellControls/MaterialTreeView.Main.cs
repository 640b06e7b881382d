using System;
using System.Drawing;
using System.Linq;
using Prinotix.Configuration;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// What the explorer panel and the material commands call on the material tree: the node icons by
    /// animation handle, the list item a node stands for.
    /// </summary>
    public partial class MaterialTreeView
    {
        /// <summary>Raised with the key (animation handle) of an icon that was set.</summary>
        public event EventHandler<string> PreviewImageChanged;

        /// <summary>The node's icon: its material's preview, or none while the preview is missing or when asked to.</summary>
        public void SetupNode(MaterialNode node, bool noPreview)
        {
            string key = node.MaterialInfo?.AnimHandle.ToString();
            node.ImageKey = node.SelectedImageKey = !noPreview && key != null && ImageList.Images.ContainsKey(key) ? key : string.Empty;
        }

        /// <summary>The node's icon in that size.</summary>
        public void SetupNode(MaterialNode node, MaterialViewType view)
        {
            View = view;
            SetupNode(node, false);
        }

        /// <summary>Icons in that size; the nodes are set up again when asked to, else they keep their keys.</summary>
        public void SetupImageList(MaterialViewType view, bool setupNodes)
        {
            View = view;
            if (!setupNodes) return;
            foreach (var node in Nodes.OfType<MaterialNode>()) SetupNode(node, false);
        }

        /// <summary>Drops the icons, and the nodes' keys to them when asked to.</summary>
        public void ClearImageList(bool clearNodes)
        {
            ImageList.Images.Clear();
            if (!clearNodes) return;
            foreach (var node in Nodes.OfType<MaterialNode>()) SetupNode(node, true);
        }

        /// <summary>The icon of that key, or null.</summary>
        public Image GetImage(string key) => ImageList.Images.ContainsKey(key) ? ImageList.Images[key] : null;

        /// <summary>The list's item that the node stands for, or null.</summary>
        public MaterialListItem GetMaterialItem(MaterialNode node) =>
            node == null ? null : ListView?.Items.OfType<MaterialListItem>().FirstOrDefault(item => item.MaterialNode == node
                || item.MaterialInfo?.AnimHandle == node.MaterialInfo?.AnimHandle);
    }
}
