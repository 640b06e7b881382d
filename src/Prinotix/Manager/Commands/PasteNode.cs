using System.Windows.Forms;

using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
    using System;
    using System.Linq;

    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.ShellControls;

    /// <summary>
    /// Represents a command to paste contents of a MaterialTreeView node.
    /// </summary>
    public sealed class PasteNode : TreeViewCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PasteNode"/> class.
        /// </summary>
        /// <param name="plugin">The parent plugin instance.</param>
        /// <param name="treeView">A treeView on which command will be invoked.</param>
        /// <param name="name">The unique command name.</param>
        public PasteNode(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.Paste)
            : base(plugin, treeView, name)
        {
            this.Caption = Resources.TreeViewCommands_PasteCaption;
            this.ShortcutKeys = Keys.Control | Keys.V;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            this.UpdateState();
            if (!this.Enabled)
            {
                return;
            }

            IDataObject dataObject = Manager.PluginContext.DataObject;
            FolderBase focusedNode = this.GetFocusedNode();
            DragDropHandler dragDropObject = DragDropHandler.GetDragDropHandler(this.TreeView, focusedNode);
            if (dragDropObject == null || !dragDropObject.IsValidDropTarget(dataObject))
            {
                return;
            }

            DragDropEffects result = dragDropObject.HandleDrop(dataObject);
            if (result == DragDropEffects.Move)
            {
                // Clear drag data.
                Manager.PluginContext.DataObject = null;
                // After a move, the file list on the clipboard would point at moved sources, so
                // the clipboard is cleared, but only if it holds a file drop list.
                if (Clipboard.ContainsFileDropList())
                {
                    Clipboard.Clear();
                }
            }
        }

        /// <summary>
        /// Updates the status of the command according current context.
        /// </summary>
        /// <param name="fastLook">true to perform a quick update. (see longer lookup in SeacrchCategoryMaxLibraries() )</param>
        public override void UpdateState(bool fastLook = false)
        {
            // While a label is being edited the previous state is kept, so Ctrl+V goes to the text
            // box instead of pasting nodes.
            if (this.TreeView.LabelEdit)
            {
                return;
            }

            if (this.TreeView.ListView == null)
            {
                this.Enabled = this.Visible = false;
                return;
            }

            this.Visible = true;
            if (this.TreeView.IsFiltered)
            {
                this.Enabled = false;
                return;
            }

            IDataObject dataObject = Manager.PluginContext.DataObject;
            // An empty data object, or one with no formats, cannot be pasted.
            if (dataObject == null || dataObject.GetFormats(true).Length == 0)
            {
                this.Enabled = false;
                return;
            }

            if (this.IsSeveralTreeNodesProcessed())
            {
                this.Enabled = false;
                return;
            }

            FolderBase focusedNode = this.GetFocusedNode();
            if (focusedNode is RecentAssets || focusedNode is AiFavorites)
            {
                this.Enabled = false;
                return;
            }

            // Sometimes the nodes are located in different parent catalogs,
            // so we should check if one of them is a parent node for the focused one.
            if (this.TreeView.SelectedNodes.Contains(focusedNode) && this.TreeView.SelectedNodes.Length != 1)
            {
                this.Enabled = false;
                return;
            }

            DragDropHandler dragDropObject = DragDropHandler.GetDragDropHandler(this.TreeView, focusedNode);
            this.Enabled = dragDropObject != null && dragDropObject.IsValidDropTarget(dataObject);
        }

        #endregion
    }
}
