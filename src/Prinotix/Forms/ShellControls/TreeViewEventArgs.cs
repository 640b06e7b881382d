// The event arguments of TreeViewBase: selection of several nodes, the node filter, a node moved by
// drag and drop, nodes added to or removed from the tree.
using System;
using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>The nodes that became selected.</summary>
    public class TreeViewNodesEventArgs : EventArgs
    {
        public TreeViewNodesEventArgs(ShellTreeNode[] newNodes, TreeViewAction action = TreeViewAction.Unknown)
        {
            NewNodes = newNodes ?? Array.Empty<ShellTreeNode>();
            Action = action;
        }

        public ShellTreeNode[] NewNodes { get; }

        /// <summary>The nodes that were selected before and are not any more.</summary>
        public ShellTreeNode[] RemovedNodes { get; internal set; } = Array.Empty<ShellTreeNode>();

        public TreeViewAction Action { get; }
    }

    /// <summary>Asks whether a node, or a path without a node yet, may stand in the tree: a handler clears <see cref="Filter"/> to hide it.</summary>
    public class FilterNodeEventArgs : EventArgs
    {
        public FilterNodeEventArgs(TreeNode node, string path, string fullPath)
        {
            Node = node;
            Path = path;
            FullPath = fullPath;
        }

        public TreeNode Node { get; }

        /// <summary>The file-system path of the node.</summary>
        public string Path { get; }

        /// <summary>The node's path in the tree.</summary>
        public string FullPath { get; }

        public bool Filter { get; set; } = true;
    }

    /// <summary>A node moved to another parent.</summary>
    public class NodeMoveEventArgs : EventArgs
    {
        public NodeMoveEventArgs(TreeNode node, TreeNode prevParent, string oldPath)
        {
            Node = node;
            PrevParent = prevParent;
            OldPath = oldPath;
        }

        public TreeNode Node { get; }

        public TreeNode PrevParent { get; }

        /// <summary>The node's full path before the move.</summary>
        public string OldPath { get; }
    }

    /// <summary>Nodes added to or taken out of the tree.</summary>
    public class NodeCollectionChangedEventArgs : EventArgs
    {
        public NodeCollectionChangedEventArgs(Operation action, TreeNode parent, TreeNode newNode, TreeNode oldNode, TreeNode[] newNodes = null, long dbIndex = 0)
        {
            Action = action;
            Parent = parent;
            NewNode = newNode;
            OldNode = oldNode;
            NewNodes = newNodes;
            DbIndex = dbIndex;
        }

        public Operation Action { get; }

        public TreeNode Parent { get; }

        public TreeNode NewNode { get; }

        public TreeNode OldNode { get; }

        /// <summary>The nodes of a batch addition; null for a single node.</summary>
        public TreeNode[] NewNodes { get; }

        /// <summary>The catalogue index of the node the change is about.</summary>
        public long DbIndex { get; }
    }
}
