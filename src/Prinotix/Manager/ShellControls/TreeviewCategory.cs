/*
 * A category tree built on TreeviewAsset that attaches its own drag-and-drop handler and, while
 * UpdatingAiCategories is true, skips base handling of both single-node and multi-node selection
 * changes.
 */
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Forms.ShellControls;
using Prinotix.Configuration;
using Prinotix.Manager.Localization;

namespace Prinotix.Manager.ShellControls
{
    public class TreeviewCategory : TreeviewAsset
    {
        /// <summary>
        /// While true, selection events are suppressed so rebuilding the categories does not
        /// trigger selection handling.
        /// </summary>
        internal bool UpdatingAiCategories { get; set; }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            // Skipped selections are not replayed later, so the flag must be cleared before
            // selection handling resumes.
            if (!UpdatingAiCategories)
                base.OnAfterSelect(e);
        }

        protected override void OnSelectedNodesChanged(TreeViewNodesEventArgs e)
        {
            if (!UpdatingAiCategories)
                base.OnSelectedNodesChanged(e);
        }

        public TreeviewCategory(Plugin plugin, AssetCategory type)
            : base(plugin, type)
        {
            // The handler is given this tree, so it is created per tree.
            DragDropHandler = new TreeCategoryDragDropHandler(this);
        }
    }
}
