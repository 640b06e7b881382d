/*
 * Removes the selected folder nodes from the category database and from the tree, after the user
 * confirms with OK. Demo root parents of the selection are collected first, and any that end up
 * empty are removed once all nodes are gone. Drawing and refresh are suspended for the batch and
 * restored in a finally block. After that, the list view is re-pointed at the tree's selection,
 * and a failure there is only logged. IsEnable also updates Visible, Enabled and the caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Localization;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using DialogResult = System.Windows.Forms.DialogResult;
using XTreeView = Prinotix.Manager.ShellControls.TreeviewAsset;

namespace Prinotix.Manager.Commands
{
    internal class RemoveFolderFromDatabase : TreeViewCommand
    {
        #region Constructors

        public RemoveFolderFromDatabase(Plugin plugin, XTreeView treeView,
            CommandNames name = CommandNames.RemoveFolderFromDatabase)
            : base(plugin, treeView, name)
        {
        }

        #endregion

        public override void Execute()
        {
            UpdateState(false);

            if (!Enabled)
            {
                return;
            }

            var selectedNodes = GetProcessedTreeNodes();
            // LabelEdit is checked again here because the state can change between enabling and
            // executing.
            if (selectedNodes.Count < 1 || LabelEdit)
            {
                return;
            }

            // Nothing is touched if the user cancels the confirmation.
            if (!RemoveMessage(selectedNodes))
            {
                return;
            }

            // Collected before any node is removed, then handed to RemoveEmptyDemoRoots after the
            // loop.
            var demoParents = GetDemoRootParents(selectedNodes);

            TreeView.SuspendDrawing();
            TreeView.Parent?.SuspendDrawing();
            TreeView.BeginUpdateRefresh();
            try
            {
                // The foreach casts each node to FolderBase. The database entry is removed before
                // the tree node.
                foreach (FolderBase node in selectedNodes)
                {
                    PluginContext.DataBase.RemoveNode(node);
                    node.RemoveNode();
                }

                RemoveEmptyDemoRoots(demoParents);
            }
            finally
            {
                // The order is: end the refresh batch, resume the tree, then resume its parent.
                // The list view sync has its own try so that an error there cannot escape the
                // finally block.
                TreeView.EndUpdateRefresh();
                TreeView.ResumeDrawing(false);
                TreeView.Parent?.ResumeDrawing(true);
                try
                {
                    SyncListViewWithSelection();
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Debug(GetType().Name + ": ListView sync after remove failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// If the list view still shows a node other than the tree's selection (for example, one
        /// that was just removed), it navigates to the current selection.
        /// </summary>
        private void SyncListViewWithSelection()
        {
            if (!(TreeView.ListView is null) &&
                TreeView.SelectedNode != TreeView.ListView.CurrentNode)
            {
                TreeView.ListView.Navigate((FolderBase)TreeView.SelectedNode, true, true);
            }
        }

        /// <summary>
        /// A single node is named in the question, while several nodes are counted. In both cases
        /// the category's localized description and a fixed suffix are added, and only OK returns
        /// true.
        /// </summary>
        private bool RemoveMessage(IReadOnlyList<ShellTreeNode> selectedNodes)
        {
            string message;
            if (selectedNodes.Count == 1)
            {
                var nodeName = GetNodeName(selectedNodes[0]);
                message = string.Format(Localization.Properties.Resources.TreeViewCommands_RemoveNodeQuestionFormat, nodeName, Localization.LocalizedEnumExtensions.GetLocalizedDescription(TreeView.Type));
            }
            else
            {
                message = string.Format(Localization.Properties.Resources.TreeViewCommands_RemoveSelectedNodesQuestionFormat, selectedNodes.Count, Localization.LocalizedEnumExtensions.GetLocalizedDescription(TreeView.Type));
            }

            return MessageBox.Show(MainForm,
                       message + Localization.Properties.Resources.TreeViewCommands_RemoveNotAppliedToFoldersSuffix,
                       Caption,
                       MessageBoxButtons.OKCancel,
                       MessageBoxIcon.Question) == DialogResult.OK;
        }

        protected override bool IsEnable()
        {
            // The command is only visible when the tree has a list view or is a category tree.
            Visible = TreeView.ListView != null ||
                TreeView is TreeviewCategory;
            if (!Visible)
            {
                return false;
            }

            if (TreeView.IsFiltered)
            {
                Enabled = false;
                return false;
            }

            var selectedNodes = GetProcessedTreeNodes();
            // The caption is rebuilt on every call, even when the checks below go on to disable
            // the command.
            Caption = string.Format(Localization.Properties.Resources.TreeViewCommands_RemoveFromCategoryCaptionFormat, Localization.LocalizedEnumExtensions.GetLocalizedDescription(TreeView.Type));
            if (selectedNodes.Count < 1 || LabelEdit)
            {
                return false;
            }

            if (PluginContext.DataBase.ReadOnly)
            {
                return false;
            }

            // Special nodes and direct children of system or material folders cannot be removed
            // from the database.
            if (selectedNodes.Any(node => node is SceneMaterialFolder || node is RecentAssets ||
                node is AiFavorites || node.Parent is SystemFolder || node.Parent is MaterialFolder))
            {
                return false;
            }

            return true;
        }
    }
}
