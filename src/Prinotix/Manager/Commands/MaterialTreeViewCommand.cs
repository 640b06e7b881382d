/*
 * Base for commands that act on the material tree. It holds the tree view the command works on and
 * a few shared names. Its helpers drop a list item's cached preview so it renders again, save the
 * selected library through MaxScript, and reselect the selected list item after a change.
 * Subclasses read the selected MaterialNode from TreeView and act on it; RemoveMaterial then calls
 * SaveMaterialLibrary before Refresh.
 */
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal abstract class MaterialTreeViewCommand : AbstractCommand
    {
        /// <summary>
        /// Set once in the constructor. Every helper reaches the list view and the library tree
        /// through it.
        /// </summary>
        protected readonly MaterialTreeView TreeView;
        /// <summary>
        /// Localized class name of a material that the cut and remove commands refuse to act on.
        /// </summary>
        protected const string VRAY_VRMAT_MTL = "VRayVRmatMtl";

        /// <summary>The data format under which a copied material carries its library attribute (its preview's key).</summary>
        protected const string SourceMaterialDataFormat = "Prinotix.SourceMaterialCustAttrib";

        /// <summary>The item's material changed: its preview is dropped, so that it is rendered again; false without an item.</summary>
        protected static bool InvalidateChangedMaterialPreview(MaterialListItem item)
        {
            if (item == null)
                return false;
            item.Thumbnail?.Dispose();
            item.Thumbnail = null;
            item.MaterialNode = null;
            item.Invalidate(false);
            return true;
        }

        #region constructor

        protected MaterialTreeViewCommand(Plugin plugin, MaterialTreeView treeView) : base(plugin)
        {
            TreeView = treeView;
        }

        #endregion

        /// <summary>
        /// Saves only when the library tree's selected node is a MaterialLibrary. With no list
        /// view, no tree or another node type, it does nothing. Without fileName, the library's own
        /// Name is passed as the target, so a null argument saves in place.
        /// </summary>
        protected void SaveMaterialLibrary(string fileName = null)
        {
            if (TreeView.ListView == null || TreeView.ListView.TreeView == null)
                return;
            MaterialLibrary found = TreeView.ListView.TreeView.SelectedNode as MaterialLibrary;
            if (found == null)
                return;
            if (fileName != null)
                MaxScript.OnSaveMaterialLibrary(found.AnimHandle, fileName, false);
            else
                MaxScript.OnSaveMaterialLibrary(found.AnimHandle, found.Name, false);

        }

        protected void Refresh()
        {
            // Throws when no item is selected, so call it only while a list item is selected.
            var item = TreeView.ListView.GetSelectedItem(0) as MaterialListItem;
            if (item == null)
            {
                throw new System.NullReferenceException();
            }
            // BeginUpdate and EndUpdate bracket the disposal and reselection so the tree is not
            // redrawn in between.
            TreeView.BeginUpdate();
            if (item.Thumbnail != null)
            {
                item.Thumbnail.Dispose();
                item.Thumbnail = null;
                item.Invalidate(false);
            }
            // Clearing SelectedIndices and then setting Selected again reselects the same item
            // after its cached thumbnail and MaterialNode are dropped.
            TreeView.ListView.SelectedIndices.Clear();
            item.MaterialNode = null;
            item.Selected = true;
            TreeView.EndUpdate();
        }
    }
}
