using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>Tree node helpers of the browser's trees.</summary>
    public static class TreeNodeExtension
    {
        /// <summary>Scrolls the node into view, when it is in a tree.</summary>
        public static void EnsureVisibleFixScrolling(this TreeNode node)
        {
            if (node?.TreeView != null)
            {
                node.EnsureVisible();
            }
        }

        /// <summary>Every node below the node, parents before their children.</summary>
        /// <summary>Whether the node stands for an archive (a .zip, .rar or .7z file shown as a folder).</summary>
        public static bool IsArchive(this ShellTreeNode node) => node?.NodeShell != null && node.NodeShell.IsArchive();

        /// <summary>Whether the shell item is an archive file.</summary>
        public static bool IsArchive(this Microsoft.WindowsAPICodePack.Shell.ShellObject shell) =>
            shell != null && Prinotix.IO.Shell.ArchiveHelper.IsArchive(shell.ParsingName);

        public static IEnumerable<TreeNode> GetAllSubNodes(this TreeNode node)
        {
            foreach (TreeNode child in node.Nodes)
            {
                yield return child;
                foreach (var sub in child.GetAllSubNodes())
                {
                    yield return sub;
                }
            }
        }
    }

    /// <summary>Adding, moving and copying nodes by their key (the node's Name, a path or a category).</summary>
    public static class TreeNodeCollectionExtensions
    {
        /// <summary>
        /// Adds the node, unless one with its key is there already; returns the node that stands in the collection. The
        /// tree's NodesChanged tells of the new node.
        /// </summary>
        public static TreeNode AddNode(this TreeNodeCollection nodes, TreeNode node)
        {
            var existing = Find(nodes, node.Name, node);
            if (existing != null)
            {
                return existing;
            }
            nodes.Add(node);
            (node.TreeView as TreeViewBase)?.RaiseNodesChanged(new NodeCollectionChangedEventArgs(Operation.New, node.Parent, node, null));
            return node;
        }

        /// <summary>Moves the node (with its children) into the collection under <paramref name="name"/>; a node of that key there gives way.</summary>
        public static TreeNode MoveNode(this TreeNodeCollection nodes, TreeNode node, string name)
        {
            Find(nodes, name, node)?.Remove();
            if (node.TreeView != null || node.Parent != null)
            {
                node.Remove();
            }
            node.Name = name;
            nodes.Add(node);
            return node;
        }

        /// <summary>A copy of the node in the collection; an existing node of its key is given instead (<paramref name="added"/> false).</summary>
        public static TreeNode CopyNode(this TreeNodeCollection nodes, TreeNode node, ref bool added)
        {
            var existing = Find(nodes, node.Name, null);
            if (existing != null)
            {
                added = false;
                return existing;
            }
            var copy = (TreeNode)node.Clone();
            nodes.Add(copy);
            added = true;
            return copy;
        }

        /// <summary>Loads the children of each node of the collection (a folder lists its subfolders).</summary>
        /// <summary>Whether <paramref name="node"/> is among the nodes or below one of them.</summary>
        public static bool ContainsRecursive(this TreeNodeCollection nodes, TreeNode node)
        {
            foreach (TreeNode child in nodes)
            {
                if (child == node || child.Nodes.ContainsRecursive(node)) return true;
            }
            return false;
        }

        public static void UpdateSubnodes(this TreeNodeCollection nodes)
        {
            foreach (var node in nodes.OfType<ShellTreeNode>().ToList())
            {
                node.UpdateNodes(false, false);
            }
        }

        /// <summary>Takes the node out of its tree.</summary>
        public static void RemoveNode(this TreeNode node)
        {
            node?.Remove();
        }

        private static TreeNode Find(TreeNodeCollection nodes, string key, TreeNode except)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            return nodes.Cast<TreeNode>().FirstOrDefault(n => n != except && string.Equals(n.Name, key, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
