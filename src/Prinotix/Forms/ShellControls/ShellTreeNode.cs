using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.IO.Shell;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// A tree node over a shell folder: its Name is the folder's path, its children are the subfolders
    /// the shell lists, loaded when the node is first expanded (a <see cref="DefaultNode"/> placeholder
    /// stands in until then).
    /// </summary>
    [Serializable]
    public partial class ShellTreeNode : TreeNode
    {
        /// <summary>The path the node stands for; set before <see cref="SetupNode"/> runs.</summary>
        protected string systemPath;

        [NonSerialized]
        private ShellObject _shell;

        public ShellTreeNode() { }

        public ShellTreeNode(ShellObject shell)
        {
            SetShell(shell);
        }

        public ShellTreeNode(string path)
        {
            systemPath = path;
            SetupNode();
        }

        /// <summary>The shell item the node was made from; null for a node made from a path alone.</summary>
        protected ShellObject ShellItem => _shell;

        public virtual ShellObject NodeShell => _shell;

        public string SystemPath => systemPath;

        public NodeFlags Flags { get; set; }

        /// <summary>The node's colour label as an ARGB value; 0 for none.</summary>
        public int ColorIndex { get; set; }

        public virtual string DisplayName => NodeShell?.Name ?? Path.GetFileName(systemPath?.TrimEnd('\\', '/') ?? string.Empty);

        /// <summary>Whether the node is the root of a drive.</summary>
        public bool IsDisk
        {
            get
            {
                var path = NodeShell?.ParsingName;
                if (string.IsNullOrEmpty(path) || !NodeShell.IsFileSystemObject)
                {
                    return false;
                }
                var root = Path.GetPathRoot(path);
                return !string.IsNullOrEmpty(root) && string.Equals(root.TrimEnd('\\', '/'), path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Whether the node is a folder on the file system (not a drive root).</summary>
        public bool IsFolder => NodeShell is ShellFolder && NodeShell.IsFileSystemObject && !IsDisk;

        public virtual bool CanCopy => IsFolder;

        public virtual bool CanDelete => IsFolder;

        /// <summary>A folder or a file on the file system (such as a material library) takes a new name.</summary>
        public virtual bool CanRename => NodeShell != null && NodeShell.IsFileSystemObject && !IsDisk;

        public virtual bool CanMove => CanDelete;

        /// <summary>Tells the tree that the node was made as a copy of <paramref name="source"/>.</summary>
        public void RaiseNodeCopied(TreeNode source)
        {
            (TreeView as TreeViewBase)?.RaiseNodesChanged(new NodeCollectionChangedEventArgs(Operation.Copy, Parent, this, source));
        }

        /// <summary>
        /// Sets Name, Text, tooltip and image from <see cref="systemPath"/>; a node made from a path takes the shell
        /// item of that path when it exists (a missing folder keeps none).
        /// </summary>
        protected virtual void SetupNode()
        {
            if (_shell == null && !string.IsNullOrEmpty(systemPath) && Path.IsPathRooted(systemPath))
            {
                try
                {
                    _shell = ShellObject.FromParsingName(systemPath);
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
                {
                    // A missing folder: the node stays without a shell.
                }
            }
            Name = systemPath;
            ToolTipText = systemPath;
            Text = DisplayName;
            if (NodeShell is ShellFolder && NodeShell.IsFileSystemObject)
            {
                Flags |= NodeFlags.Directory;
            }
            (TreeView as TreeViewBase)?.SetImageKey(this, NodeShell);
        }

        public virtual void SetShell(ShellObject shell)
        {
            _shell = shell;
            systemPath = shell?.ParsingName ?? systemPath;
            SetupNode();
        }

        /// <summary>
        /// Points the node at <paramref name="shell"/>; with <paramref name="updateSubNodes"/> the loaded
        /// children follow the node's new path.
        /// </summary>
        public void SetShell(ShellObject shell, bool updateSubNodes)
        {
            var oldPath = systemPath;
            SetShell(shell);
            if (!updateSubNodes || string.IsNullOrEmpty(oldPath) || shell == null)
            {
                return;
            }
            foreach (var child in Nodes.OfType<ShellTreeNode>().Where(node => !(node is DefaultNode)).ToList())
            {
                var childPath = child.systemPath;
                if (string.IsNullOrEmpty(childPath) || !childPath.StartsWith(oldPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var newChildPath = shell.ParsingName + childPath.Substring(oldPath.Length);
                try
                {
                    child.SetShell(ShellObject.FromParsingName(newChildPath), true);
                }
                catch (FileNotFoundException)
                {
                    child.systemPath = newChildPath;
                    child.SetupNode();
                }
            }
        }

        /// <summary>Whether the node holds only its placeholder child, i.e. its folders are not loaded yet.</summary>
        protected bool IsDefaultSubNode() => Nodes.Count == 1 && Nodes[0] is DefaultNode;

        /// <summary>Whether a shell item becomes a child node: folders do.</summary>
        protected virtual bool FilterNode(ShellObject shell) => shell is ShellFolder;

        /// <summary>Makes the child node of a shell item; <paramref name="parentType"/> is this node's type.</summary>
        protected virtual ShellTreeNode MakeNode(ShellObject shell, Type parentType) => new ShellTreeNode(shell);

        /// <summary>
        /// Loads the child folders: always with <paramref name="refresh"/>, else only while the placeholder
        /// stands. With <paramref name="invalidate"/> the tree is redrawn once, after the change.
        /// </summary>
        public virtual void UpdateNodes(bool refresh = false, bool invalidate = true)
        {
            if (!(NodeShell is ShellContainer container))
            {
                return;
            }
            if (!refresh && Nodes.Count > 0 && !IsDefaultSubNode())
            {
                return;
            }

            var subNodes = new List<ShellTreeNode>();
            var treeView = TreeView as TreeViewBase;
            try
            {
                using (var children = container.GetEnumerator(ShellFolderEnumerationOptions.Folders | ShellFolderEnumerationOptions.FastItems))
                {
                    while (children.MoveNext())
                    {
                        var shell = children.Current;
                        if (!FilterNode(shell))
                        {
                            continue;
                        }
                        var node = MakeNode(shell, GetType());
                        if (node == null || (treeView != null && !treeView.FilterNode(node, shell.ParsingName)))
                        {
                            continue;
                        }
                        if (node.Nodes.Count == 0 && HasSubFolders(shell))
                        {
                            node.Flags |= NodeFlags.ContainsSubDirectories;
                            node.Nodes.Add(new DefaultNode());
                        }
                        subNodes.Add(node);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // An unreadable folder keeps no children.
            }

            void Fill()
            {
                if (invalidate)
                {
                    TreeView?.BeginUpdate();
                }
                try
                {
                    Nodes.Clear();
                    Nodes.AddRange(subNodes.ToArray<TreeNode>());
                    Flags |= NodeFlags.IsLoaded;
                    if (subNodes.Count > 0)
                    {
                        Flags |= NodeFlags.ContainsSubDirectories;
                    }
                }
                finally
                {
                    if (invalidate)
                    {
                        TreeView?.EndUpdate();
                    }
                }
            }

            if (TreeView != null && TreeView.IsHandleCreated && TreeView.InvokeRequired)
            {
                TreeView.Invoke((Action)Fill);
            }
            else
            {
                Fill();
            }
        }

        private static bool HasSubFolders(ShellObject shell)
        {
            if (!shell.IsFileSystemObject)
            {
                return true;
            }
            try
            {
                return Directory.EnumerateDirectories(shell.ParsingName).Any();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Renames the node's folder within its parent folder.</summary>
        public virtual bool Rename(string newName, bool silent = false)
        {
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(newName) || NodeShell == null)
            {
                return false;
            }
            var newPath = Path.Combine(Path.GetDirectoryName(Name.TrimEnd('\\', '/')) ?? string.Empty, Path.GetFileName(newName));
            var isCaseOnly = string.Equals(Name, newPath, StringComparison.OrdinalIgnoreCase);
            if (Name.Equals(newPath) || !Rename(isCaseOnly, Name, ref newPath, silent))
            {
                return false;
            }
            SetShell(ShellObject.FromParsingName(newPath), true);
            return true;
        }

        /// <summary>
        /// Renames <paramref name="oldPath"/> to <paramref name="newPath"/> on disk; a change of case alone goes
        /// through a temporary name. <paramref name="newPath"/> receives the path the folder got.
        /// </summary>
        protected bool Rename(bool isCaseOnly, string oldPath, ref string newPath, bool silent)
        {
            if (isCaseOnly)
            {
                var temp = oldPath.TrimEnd('\\', '/') + "~" + Guid.NewGuid().ToString("N").Substring(0, 8);
                if (!new FileOperation(new[] { oldPath }, new[] { temp }).Rename(silent))
                {
                    return false;
                }
                oldPath = temp;
            }
            var operation = new FileOperation(new[] { oldPath }, new[] { newPath });
            if (!operation.Rename(silent))
            {
                return false;
            }
            newPath = operation.OperationResult[0].NewPath;
            return true;
        }

        /// <summary>Deletes the node's folder and takes the node out of the tree.</summary>
        public virtual bool Delete()
        {
            if (!CanDelete)
            {
                return false;
            }
            if (!new FileOperation().Delete(new[] { Name }))
            {
                return false;
            }
            Remove();
            return true;
        }

        /// <summary>Two nodes are equal when they are the same node or stand for the same path.</summary>
        public virtual bool Equals(TreeNode other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other is ShellTreeNode shellNode && !string.IsNullOrEmpty(systemPath)
                   && string.Equals(systemPath.TrimEnd('\\', '/'), shellNode.systemPath?.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        public override object Clone()
        {
            var clone = (ShellTreeNode)base.Clone();
            clone._shell = _shell;
            clone.systemPath = systemPath;
            clone.Flags = Flags;
            clone.ColorIndex = ColorIndex;
            return clone;
        }
    }
}
