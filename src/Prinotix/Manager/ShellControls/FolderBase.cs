using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Proxy;
using Prinotix.Manager;
using System;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager.ShellControls
{
    [Serializable]
    public abstract class FolderBase : Prinotix.Forms.ShellControls.ShellTreeNode
    {
		#region [Fields]

        // Cached on first use (see DragDropHandler getter).
        [NonSerialized]
        private DragDropHandler _dragDropHandler;

        /// <summary>
        /// Cached root-anchored path string. Set by <see cref="BuildCanonicalPath"/> when the
        /// node is attached to a tree view, or by <see cref="CaptureCanonicalState(FolderBase)"/>.
        /// </summary>
        [NonSerialized]
        private string _canonicalPath;

        /// <summary>
        /// Captured root DbIndex, used by <see cref="RootDbIndex"/> when the node has no parent.
        /// </summary>
        [NonSerialized]
        private long? _rootDbIndex;

        /// <summary>
        /// When true, this node carries a captured canonical path that descendants build upon.
        /// </summary>
        [NonSerialized]
        private bool _canonicalCaptured;

		#endregion

		public FolderBase() { }
        protected FolderBase(ShellObject shell) : base(shell)
        {
        }

        protected FolderBase(string path)
        {
            systemPath = path;
			SetupNode();
        }

		#region [Properties]

        public FolderBase Parent => (FolderBase)base.Parent;

        public virtual long DbIndex { get; set; }

        /// <summary>
        /// Convenience accessor for this node's TreeView's drag-drop handler. Returns null
        /// when the node isn't currently attached to a tree view.
        /// </summary>
        public DragDropHandler DragDropHandler
        {
            get
            {
                if (_dragDropHandler == null && TreeView != null)
                    _dragDropHandler = DragDropHandler.GetDragDropHandler((TreeviewAsset)TreeView, this);
                return _dragDropHandler;
            }
        }

		public override string DisplayName
        {
            get
            {
                var fileName = Path.GetFileName(base.SystemPath);
                string displayName;
                if (ShellItem == null)
                    displayName = string.IsNullOrWhiteSpace(fileName) ? base.SystemPath : fileName;
                else if (base.IsDisk || base.IsFolder)
                    displayName = NodeShell?.Name;
                else
                {
                    fileName = Path.GetFileName(NodeShell?.ParsingName);
                    displayName = string.IsNullOrWhiteSpace(fileName) ? NodeShell?.ParsingName : fileName;
                }
                
                return displayName;
            }
        }
        public virtual string DefaultImageKey => "CloseFolder";

        /// <summary>The display name used by the database for canonical node identity. Defaults to <see cref="TreeNode.Text"/>.</summary>
        public virtual string CanonicalName => Text;

        /// <summary>
        /// Root-anchored path composed of ancestor <see cref="CanonicalName"/>s using the
        /// tree's PathSeparator. Falls back to <see cref="TreeNode.FullPath"/> when the node is
        /// attached and no ancestor carries a captured path.
        /// </summary>
        public virtual string CanonicalPath
        {
            // A cached path always wins, even if ancestors were renamed since it was built.
            get
            {
                if (_canonicalPath != null) return _canonicalPath;
                if (TreeView == null)
                {
                    // Detached node — can't safely cache, walk now and return.
                    return BuildCanonicalPath();
                }
                // Without a captured ancestor the attached node uses the TreeView FullPath, which
                // is made of Text rather than CanonicalName.
                return BuildCapturedCanonicalPath() ?? FullPath;
            }
        }

        /// <summary>
        /// Returns null when no ancestor is captured. Example: captured ancestor path "Lib|A",
        /// parents B then C, this node D, separator "|" gives "Lib|A|B|C|D".
        /// </summary>
        private string BuildCapturedCanonicalPath()
        {
            FolderBase capturedAncestor = null;
            for (TreeNode p = ((TreeNode)this).Parent; p != null; p = p.Parent)
            {
                if (p is FolderBase fb && fb._canonicalCaptured)
                {
                    capturedAncestor = fb;
                    break;
                }
            }
            if (capturedAncestor == null) return null;

            var sep = TreeView.PathSeparator;
            var sb  = new System.Text.StringBuilder(CanonicalName);
            // Walks up to the captured ancestor but does not include it, because its own segment
            // is already inside its _canonicalPath.
            for (TreeNode p = ((TreeNode)this).Parent; p != capturedAncestor; p = p.Parent)
            {
                var seg = p is FolderBase fb2 ? fb2.CanonicalName : p.Text;
                sb.Insert(0, sep).Insert(0, seg);
            }
            sb.Insert(0, sep).Insert(0, capturedAncestor._canonicalPath);
            return sb.ToString();
        }

        /// <summary>
        /// Root node's DbIndex for the tree this node belongs to. A node without a parent
        /// uses its captured root index when one is set.
        /// </summary>
        public long RootDbIndex
        {
            get
            {
                var parent = Parent;
                if (parent != null)
                    return parent.RootDbIndex;
                // For a root, a captured index takes priority over its own DbIndex, so detached
                // copies keep the root identity of the tree they came from.
                return _rootDbIndex ?? DbIndex;
            }
        }

        #endregion
        #region [Methods]

        /// <summary>
        /// Walks the parent chain to compute the canonical path. Uses CanonicalName + TreeView.PathSeparator
        /// and stops at the first ancestor with a captured path.
        /// </summary>
        protected string BuildCanonicalPath()
        {
            // A detached node never caches, so it recomputes on every call until it is attached.
            if (_canonicalPath != null) return _canonicalPath;

            var tree = TreeView;
            // A detached node uses the OS directory separator, so its path can differ from an
            // attached one when the tree uses a different PathSeparator.
            var sep  = tree?.PathSeparator ?? Path.DirectorySeparatorChar.ToString();
            var sb   = new System.Text.StringBuilder(CanonicalName);
            for (var node = Parent; node != null; node = node.Parent)
            {
                // The walk stops here because the captured path already includes every segment
                // above this node.
                if (node._canonicalCaptured)
                {
                    sb.Insert(0, sep).Insert(0, node._canonicalPath);
                    break;
                }
                sb.Insert(0, sep).Insert(0, node.CanonicalName);
            }
            var path = sb.ToString();

            // Cache only when attached to a tree view.
            if (tree != null) _canonicalPath = path;

            return path;
        }

        /// <summary>
        /// Copies the source canonical path and root identity to this node.
        /// </summary>
        public void CaptureCanonicalState(FolderBase source)
        {
            if (source == null) return;

            // Reads the source's CanonicalPath before the flag is set, so the source may compute
            // and cache its path now.
            _canonicalPath = source.CanonicalPath;
            _rootDbIndex = source.RootDbIndex;
            _canonicalCaptured = true;
        }

        /// <summary>
        /// Seeds this node with the given canonical path and root index.
        /// </summary>
        public void CaptureCanonicalState(string canonicalPath, long rootDbIndex)
        {
            // Null or empty input leaves the existing captured state unchanged.
            if (string.IsNullOrEmpty(canonicalPath)) return;

            _canonicalPath = canonicalPath;
            _rootDbIndex = rootDbIndex;
            _canonicalCaptured = true;
        }

        /// <summary>Copies only the root index.</summary>
        public void CaptureRootDbIndex(FolderBase source)
        {
            if (source == null) return;

            _rootDbIndex = source.RootDbIndex;
        }

        internal ShellTreeNode MakeNode(ShellObject shell, AssetCategory type)
        {
            var nodeType = typeof(SystemFolder);
            if (type == AssetCategory.Materials)
            {
                nodeType = typeof(MaterialFolder);
            }
            var node = MakeNode(shell, nodeType);
            return node;
        }
        protected override ShellTreeNode MakeNode(ShellObject shell, Type parentType)
        {
            FolderBase item;
            if (parentType == typeof(MaterialFolder))
            {
                // The extension is compared in lowercase, so ".MAT" also becomes a library node.
                if (AssetPath.GetExtension(shell.ParsingName.ToLowerInvariant()) == ".mat")
                {
                    item = new MaterialLibrary(shell);
                }
                else
                {
                    item = new MaterialFolder(shell);
                    // A placeholder child makes the folder show an expand arrow; UpdateNodes
                    // replaces it when the folder is expanded.
                    item.Nodes.Add(new DefaultNode());
                }
            }
            else
            {
                item = new SystemFolder(shell);
            }
            
            return item;
        }
        public override bool Rename(string newName, bool silent = false)
        {
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(newName))
                return false;

            // Missing folder: the shell can no longer resolve the path, so relink the node by hand.
            if (NodeShell == null)
                return RelinkMissing(newName);

            var newPath = AssetPath.Combine(
                AssetPath.GetDirectoryName(Name), Path.GetFileName(newName));

            // The comparison is case-sensitive, so a case-only rename still goes ahead.
            if (Name.Equals(newPath))
                return false;

            TreeNode[] conflictNode = Array.Empty<TreeNode>();
            if (AssetDirectory.Exists(newPath))
            {
                // Looked up before the rename so that a sibling node that already holds the target
                // path can be dropped afterwards.
                conflictNode = (Parent == null
                        ? TreeView.Nodes.Find(newPath, false)
                        : Parent.Nodes.Find(newPath, false));
            }
            // Windows treats names that differ only in case as the same path.
            var isCaseOnly = AssetPath.IsPathEquals(Name, newPath);

            var saveNewPath = newPath;
            // The base call can change newPath, for example when the file operation picks a
            // different name, so the original target is saved first.
            if (base.Rename(isCaseOnly, Name, ref newPath, silent))
            {
                // The stale conflicting node is removed only when the result really landed on the
                // requested path and the rename was not case-only.
                if (conflictNode.Length > 0 && !isCaseOnly && AssetPath.IsPathEquals(newPath, saveNewPath))
                    conflictNode[0].Remove();
                
                var oldName = Name;
                ShellObject resolved = null;
                // Resolving can fail for a path that is not ready yet; the later SetShell retries
                // without the try.
                try { resolved = ShellObject.FromParsingName(newPath); }
                catch { }
                try { UpdateDatabase(Operation.Rename, oldName, GetCanonicalPath(resolved, newPath)); }
                catch (Exception ex) { Logging.Instance.Error(ex); }
                base.SetShell(resolved ?? ShellObject.FromParsingName(newPath), true);
                TreeView.SelectedNode = null;
                TreeView.SelectedNode = this;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the shell's parsing name when it is a rooted path in the same directory
        /// as the fallback path; otherwise the fallback path.
        /// </summary>
        private static string GetCanonicalPath(ShellObject shell, string fallbackPath)
        {
            try
            {
                var parsingName = shell?.ParsingName;
                if (string.IsNullOrWhiteSpace(parsingName) ||
                    parsingName.StartsWith("::", StringComparison.Ordinal) ||
                    !Path.IsPathRooted(parsingName))
                {
                    return fallbackPath;
                }

                return AssetPath.IsPathEquals(
                    AssetPath.GetDirectoryName(parsingName),
                    AssetPath.GetDirectoryName(fallbackPath))
                    ? parsingName
                    : fallbackPath;
            }
            catch
            {
                return fallbackPath;
            }
        }

        /// <summary>
        /// Relinks a node whose folder has gone missing to the path chosen in the rename
        /// dialog. Fails when another sibling already holds that path.
        /// </summary>
        private bool RelinkMissing(string newName)
        {
            // Relinking needs a stored database row and an asset tree for the update.
            if (DbIndex < 1 || !(TreeView is TreeviewAsset))
                return false;

            var oldPath = Name;

            var newPath = AssetPath.Combine(
                AssetPath.GetDirectoryName(oldPath), Path.GetFileName(newName));

            // Ordinal comparison, so a case-only change is treated as a real relink.
            if (string.Equals(oldPath, newPath, StringComparison.Ordinal))
                return false;

            var siblings = (Parent == null
                ? TreeView.Nodes.Find(newPath, false)
                : Parent.Nodes.Find(newPath, false))
                .Where(sibling => !ReferenceEquals(sibling, this))
                .ToArray();

            if (siblings.Length > 0)
                 return false;

            if (AssetDirectory.Exists(newPath))
            {
                SetShell(ShellObject.FromParsingName(newPath));
                // The node's Name is already the new path at this point; only the old path is
                // passed.
                UpdateDatabase(Operation.Rename, oldPath);
            }
            else
            {
                ChangeMissingPath(this, oldPath, newPath);
                UpdateDatabase(Operation.Rename, oldPath);
            }

            // Reselect the node so the tree picks up its new state.
            TreeView.SelectedNode = null;
            TreeView.SelectedNode = this;
            return true;
        }

        /// <summary>
        /// Swaps the path prefix of a missing node and of its loaded descendants that have
        /// no shell object.
        /// </summary>
        private static void ChangeMissingPath(FolderBase node, string oldPath, string newPath)
        {
            // SetupNode is called again so that Name, Text and the tooltip follow the new path.
            node.systemPath = newPath;
            node.SetupNode();
            foreach (FolderBase child in node.Nodes.OfType<FolderBase>())
            {
                if (child.NodeShell == null && !string.IsNullOrWhiteSpace(child.Name) &&
                    child.Name.StartsWith(oldPath, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: old "D:\A", child "D:\A\x", new "D:\B" gives child "D:\B\x".
                    ChangeMissingPath(child, child.Name, newPath + child.Name.Substring(oldPath.Length));
                }
            }
        }

        public override bool Delete()
        {
            // A node that cannot be deleted is only dropped from the tree and the database; the
            // files on disk stay.
            if (!CanDelete)
            {
                UpdateDatabase(Operation.Delete);
                TreeNodeCollectionExtensions.RemoveNode(this);
                return true;
            }
            var opration = new FileOperation();
            if (opration.Delete(new[] { Name }))
            {
                // Release is used here, rather than Delete, because the files were actually
                // removed.
                UpdateDatabase(Operation.Release);
                TreeNodeCollectionExtensions.RemoveNode(this);
                return true;
            }

            return false;
        }
        public bool Equals(FolderBase other)
        {
            if (other == null)
                return false;
            if (base.Equals(other))
                return true;
            // Two nodes with the same positive DbIndex are equal even when their tree nodes
            // differ; 0 and negative indexes never match this way.
            if (DbIndex > 0 && DbIndex == other.DbIndex)
                return true;
            return false;
        }
        public override bool Equals(TreeNode other)
        {
            if(other is FolderBase db)
                return Equals(db);
            return base.Equals(other);
        }
        protected void UpdateDatabase(Operation operation, string oldPath = null, string newPath = null)
        {
            // Nodes outside an asset tree have no database, so nothing is changed.
            if (!(TreeView is TreeviewAsset assetTreeView))
                return;

            var context = PluginContext.Get(assetTreeView.Plugin);

            switch (operation)
            {
                case Operation.Rename:
                    context.DataBase.UpdateNodeRename(this, oldPath, newPath);
                    break;

                case Operation.Delete:
                    context.DataBase.RemoveNode(this);
                    break;

                case Operation.Release:
                    context.DataBase.DeleteNode(this);
                    break;
            }
        }
		#endregion
		#region [Ctor\Serialize\IDisposable]

		protected FolderBase(SerializationInfo serializationInfo, StreamingContext streamingContext) : base()
        {
            base.Deserialize(serializationInfo, streamingContext);
        }

		#endregion
	}
}
