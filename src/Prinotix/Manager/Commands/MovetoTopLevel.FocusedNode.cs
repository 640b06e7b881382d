/*
 * Moves or copies the focused folder node to top level, inserting it at index 1 just after the
 * first root node, and records the change in the database. IsEnable rejects root-level, Favorites,
 * scene material and material library nodes, and sets the caption to Move when the parent is a
 * Catalog and Copy otherwise. Execute re-runs UpdateState first so it acts only when that check
 * passes.
 */
using System;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Controls;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class MovetoTopLevel : TreeViewCommand
    {
        #region [Public Methods]
        public MovetoTopLevel(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView)
        {
            Name = CommandNames.MovetoTopLevel;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) { return; }

            TreeView.BeginUpdate();

            var selectedNode = TreeView.SelectedNode;
            var focusedNode = GetFocusedNode();

            // A child of a Catalog is detached and moved. Any other node is cloned, so the
            // original stays in place and the clone becomes the new top-level node.
            if (focusedNode.Parent is Catalog)
            {
                focusedNode.Remove();
            }
            else
            {
                focusedNode = (FolderBase)focusedNode.Clone();
            }

            TreeView.Nodes.Insert(1, focusedNode);

            // Keeps the node selected at its new position if it was the selected node before the
            // move.
            if (focusedNode.Equals(selectedNode))
            {
                TreeView.SelectedNode = focusedNode;
            }

            // A DbIndex of 0 takes the AddNode path. Otherwise the stored node is moved with a
            // null parent.
            if (focusedNode.DbIndex == 0)
            {
                PluginContext.DataBase.AddNode(focusedNode, true);
            }
            else
            {
                PluginContext.DataBase.MoveNode(focusedNode, null);
            }

            TreeView.EndUpdate();
        }

        protected override bool IsEnable()
        {
            if (!base.IsEnable())
            {
                return false;
            }

            var focusedNode = GetFocusedNode();
            if (focusedNode == null || focusedNode.Level == 0)
            {
                return false;
            }

            if (focusedNode is Favorites)
            {
                return false;
            }

            if (focusedNode is SceneMaterialFolder)
            {
                return false;
            }

            if (focusedNode is MaterialLibrary)
            {
                return false;
            }

            if (focusedNode.Parent is Catalog)
            {
                Caption = "Move to Top Level";
            }
            else
            {
                Caption = "Copy to Top Level";
            }

            return true;
        }
        #endregion
    }
}
