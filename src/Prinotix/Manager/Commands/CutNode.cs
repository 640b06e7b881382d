using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.ShellControls;

    /// <summary>
    /// Represents a command for nodes cut in the passed MaterialTreeView.
    /// </summary>
    public class CutNode : CopyNode
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CutNode"/> class.
        /// </summary>
        /// <param name="plugin">The parent plugin instance.</param>
        /// <param name="treeView">A treeView on which command will be invoked.</param>
        /// <param name="name">The unique command name.</param>
        public CutNode(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.Cut)
            : base(plugin, treeView, name)
        {
            this.Caption = Resources.MaterialTreeView_Cut;
            this.ShortcutKeys = Keys.Control | Keys.X;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Executes the node category cut process.
        /// </summary>
        public override void Execute()
        {
            UpdateState();
            if (!this.Enabled)
            {
                return;
            }

            // false marks a cut, so the drop effect becomes Move and a later paste removes the
            // source.
            this.Execute(false);
        }

        /// <summary>
        /// Updates the status of the command according current context.
        /// </summary>
        /// <param name="fastLook"> true to perform a quick update. (see longer lookup in SeacrchCategoryMaxLibraries() ).</param>
        public override void UpdateState(bool fastLook = false)
        {
            base.UpdateState(fastLook);
            if (!this.Enabled)
            {
                return;
            }

            List<ShellTreeNode> nodesToCopy = this.GetNodesForCopy();
            // AI favourites can be copied but not cut, so they are filtered out before the
            // enablement test.
            nodesToCopy.RemoveAll(node => node is AiFavorites);
            this.Enabled = nodesToCopy.Count > 0;
        }

        #endregion
    }
}
