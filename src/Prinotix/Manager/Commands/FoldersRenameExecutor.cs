/*
 * Renames folder, catalog and material library nodes of the asset tree from a batch of old-to-new
 * path mappings. Execute checks each mapping against the nodes given to the constructor and sorts
 * its paths into per-run sets. It then hands the entries to FolderRenameRunner with callbacks that
 * test whether a path is taken, rename a node, detect disk-only renames, resync nodes, and build
 * numbered and temporary names. Those callbacks read the sets, so every call clears and refills
 * them first. Tree updates and drawing are suspended around the run, and the earlier selection is
 * restored by path afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;

namespace Prinotix.Manager.Commands
{
    internal sealed class FoldersRenameExecutor : IRenameExecutor
    {
        private readonly TreeviewAsset _tree;

        /// <summary>
        /// Holds the nodes that may be renamed, keyed case-insensitively by NodePath. A later node
        /// with the same path replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, ShellTreeNode> _nodes =
            new Dictionary<string, ShellTreeNode>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds paths with nothing real behind them: catalog sources, sources of nodes without a
        /// shell object, and the new paths such nodes are renamed to. IsOccupied reports all of
        /// them as taken.
        /// </summary>
        private readonly HashSet<string> _missingPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds targets of nodes without a shell object. An existing disk path in this set counts
        /// as free in IsOccupied unless it is also a source or an existing target.
        /// </summary>
        private readonly HashSet<string> _missingTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<string> _sourcePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<string> _existingTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds sources and targets of material libraries, so NumberTarget and TempName keep their
        /// extension.
        /// </summary>
        private readonly HashSet<string> _libraryPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds paths of catalogs that share a parent with a catalog in the batch. Catalogs have
        /// no disk entry, so this set is how their names count as taken.
        /// </summary>
        private readonly HashSet<string> _virtualExisting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Counts disk renames whose tree update failed. Any nonzero count shows the
        /// incomplete-update warning.
        /// </summary>
        private int _diskOnlyRenames;

        /// <summary>Catalogs live under the synthetic category root, but are not real shell folders.</summary>
        private const string CategoryRoot = @"C:\Categories\";

        public FoldersRenameExecutor(TreeviewAsset tree, IEnumerable<ShellTreeNode> nodes)
        {
            _tree = tree ?? throw new ArgumentNullException(nameof(tree));
            foreach (var node in nodes ?? throw new ArgumentNullException(nameof(nodes)))
            {
                _nodes[NodePath(node)] = node;
            }
        }

        /// <summary>
        /// Disk/virtual-tree path of a node. Catalog paths are built from the node names and
        /// are rooted at <see cref="CategoryRoot"/>.
        /// </summary>
        internal static string NodePath(ShellTreeNode node)
        {
            // For non-catalog nodes, the path is the node's Name without a trailing separator.
            if (!(node is Catalog catalog))
            {
                return AssetPath.RemoveLastSeparator(node.Name);
            }

            string name = catalog.CanonicalPath;

            // A custom tree separator is converted to a backslash, so with separator "/" a
            // canonical path "Wood/Oak" becomes "Wood\Oak". The last segment is then replaced by
            // the catalog's own Name.
            string separator = catalog.TreeView?.PathSeparator;
            if (!string.IsNullOrEmpty(separator) && separator != "\\")
            {
                name = name.Replace(separator, "\\");
            }

            string parent = AssetPath.GetDirectoryName(name);
            name = parent.Length == 0 ? catalog.Name : parent + "\\" + catalog.Name;

            return Normalize(CategoryRoot + name);
        }

        /// <summary>
        /// When trimming throws one of these path errors, the path is returned unchanged.
        /// </summary>
        private static string Normalize(string path)
        {
            try
            {
                return AssetPath.RemoveLastSeparator(path);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return path;
            }
        }

        private void CollectVirtualSiblings()
        {
            _virtualExisting.Clear();

            foreach (var catalog in _nodes.Values.Where(node => node is Catalog))
            {
                string parent = AssetPath.GetDirectoryName(NodePath(catalog));
                // A root-level catalog is considered only when its path sits directly under
                // CategoryRoot.
                if (catalog.Parent == null && !string.Equals(parent, CategoryRoot.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Root catalogs are compared with the tree's top-level nodes and others with their
                // parent's children. Only Catalog siblings in the same directory are recorded.
                var siblings = catalog.Parent == null ? _tree.Nodes : catalog.Parent.Nodes;
                foreach (var sibling in siblings.OfType<Catalog>())
                {
                    string path = NodePath(sibling);
                    if (AssetPath.IsPathEquals(AssetPath.GetDirectoryName(path), parent))
                    {
                        _virtualExisting.Add(path);
                    }
                }
            }
        }

        public RenameResult Execute(RenameRequest request)
        {
            // The executor keeps state between calls, so every set except _nodes is reset here
            // before the run.
            _diskOnlyRenames = 0;
            _missingPaths.Clear();
            _missingTargets.Clear();
            _sourcePaths.Clear();
            _existingTargets.Clear();
            _libraryPaths.Clear();
            CollectVirtualSiblings();

            var entries = new List<RenameEntry>();
            var nodes = new List<ShellTreeNode>();
            foreach (var mapping in request.Mappings)
            {
                string from;
                string to;
                try
                {
                    from = AssetPath.RemoveLastSeparator(mapping.OldPath);
                    to = AssetPath.RemoveLastSeparator(mapping.NewPath);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
                {
                    Logging.Instance.Error(ex, "[Rename] folder skipped, invalid path: " + mapping.OldPath + " -> " + mapping.NewPath);
                    continue;
                }

                // Mappings whose source is not one of the constructor's nodes are skipped without
                // a log entry.
                if (!_nodes.TryGetValue(from, out var node))
                {
                    continue;
                }

                if (!AssetPath.IsPathEquals(AssetPath.GetDirectoryName(from), AssetPath.GetDirectoryName(to)))
                {
                    Logging.Instance.Error("[Rename] folder skipped, new name changes the parent directory: " + from + " -> " + to);
                    continue;
                }

                if (node is MaterialLibrary && !string.Equals(AssetPath.GetExtension(from), AssetPath.GetExtension(to), StringComparison.OrdinalIgnoreCase))
                {
                    Logging.Instance.Error("[Rename] material library skipped, extension changed: " + from + " -> " + to);
                    continue;
                }

                // The target is rebuilt from the trimmed name, so "Wood " becomes "Wood" in the
                // same directory.
                string name = AssetPath.GetFileName(to).Trim();
                if (name.Length == 0 || !AssetPath.IsValidFilename(name))
                {
                    Logging.Instance.Error("[Rename] folder skipped, invalid name: " + from + " -> " + to);
                    continue;
                }

                string target = AssetPath.Combine(AssetPath.GetDirectoryName(to), name);
                _sourcePaths.Add(from);
                if (node is MaterialLibrary)
                {
                    _libraryPaths.Add(from);
                    _libraryPaths.Add(target);
                }
                // Catalogs and shell-less nodes mark their source as missing. Only shell-less
                // nodes record their target as a missing target, and shell-backed nodes record it
                // as an existing target.
                if (node is Catalog)
                {
                    _missingPaths.Add(from);
                }
                else if (node.NodeShell == null)
                {
                    _missingPaths.Add(from);
                    _missingTargets.Add(target);
                }
                else
                {
                    _existingTargets.Add(target);
                }
                // entries and nodes stay parallel, so the runner's index into one matches the
                // other. SyncNode may replace a node at its index.
                entries.Add(new RenameEntry(from, target));
                nodes.Add(node);
            }

            var cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            // The selection is captured as paths before the run, because renaming changes node
            // names.
            var selected = _tree.SelectedNode as ShellTreeNode;
            string selectedPath = selected == null ? null : NodePath(selected);
            var selectedNodes = _tree.SelectedNodes;
            var selectedPaths = selectedNodes.Select(NodePath).ToList();

            _tree.BeginUpdateRefresh();
            // restore stays true until the in-try EndUpdateRefresh succeeds, so the finally block
            // calls it only when an exception came first.
            bool restore = true;

            var parent = _tree.Parent;
            bool suspended = parent != null && parent.SuspendDrawing();
            FolderRenameRunResult run;
            List<NameMapping> applied;
            try
            {
                // The runner receives the entries and callbacks for occupancy, node rename,
                // disk-only detection, node resync, error logging, numbered names and temporary
                // names.
                run = FolderRenameRunner.Run(
                    entries,
                    IsOccupied,
                    (index, to) => TryRenameNode(nodes[index], to),
                    IsRenamedOnDisk,
                    (index, to) => SyncNode(nodes, index, to),
                    message => Logging.Instance.Error(message),
                    NumberTarget,
                    TempName);
                applied = run.Completed.Select(entry => new NameMapping(entry.OldPath, entry.NewPath)).ToList();

                _tree.EndUpdateRefresh();
                restore = false;
                RestoreSelection(selectedPath, selectedPaths, selectedNodes, applied);
            }
            finally
            {
                if (restore)
                {
                    _tree.EndUpdateRefresh();
                }
                if (suspended)
                {
                    parent.ResumeDrawing(true);
                }
                if (!_tree.IsDisposed)
                {
                    _tree.Invalidate();
                }
                Cursor.Current = cursor;
            }

            int requested = request.Mappings.Count;
            // Mappings skipped during validation also count as not applied. For example, 5
            // requested and 3 applied shows the message with 2 and 5.
            if (applied.Count < requested || run.RollbackFailed > 0)
            {
                MessageBox.Show(_tree.FindForm(),
                    string.Format(Manager.Localization.Properties.Resources.Renamer_FoldersNotRenamed, requested - applied.Count, requested),
                    Manager.Localization.Properties.Resources.Common_Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (_diskOnlyRenames > 0)
            {
                MessageBox.Show(_tree.FindForm(),
                    Manager.Localization.Properties.Resources.Renamer_FoldersUpdateIncomplete,
                    Manager.Localization.Properties.Resources.Common_Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Logging.Instance.Info(string.Format(
                "[Rename] folders requested={0}, planned={1}, numbered={2}, skipped={3}, applied={4}, rollback={5}, rollbackFailed={6}, failed={7}",
                requested, run.Plan.RenameCount, run.Plan.NumberedCount, run.Plan.SkippedCount,
                applied.Count, run.RollbackCount, run.RollbackFailed, run.Failed));
            return new RenameResult(applied, run.Plan.NumberedCount, run.Plan.SkippedCount);
        }

        /// <summary>
        /// For example, a folder "C:\A\Wood" with number 2 becomes "C:\A\Wood 2".
        /// </summary>
        private string NumberTarget(string path, int number)
        {
            // Material libraries keep their extension last.
            return _libraryPaths.Contains(path) ? RenamePlanner.NumberBeforeExtension(path, number) : path + " " + number;
        }

        private string TempName(string source)
        {
            string extension = _libraryPaths.Contains(source) ? AssetPath.GetExtension(source) : ".tmp";
            // Builds a name in the source's directory: "~rn", then the first 8 of the GUID's 32
            // hex digits, then ".tmp" or the library's own extension.
            return AssetPath.Combine(AssetPath.GetDirectoryName(source), "~rn" + Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
        }

        private bool TryRenameNode(ShellTreeNode node, string newPath)
        {
            // The new path of a shell-less node is recorded as missing. IsOccupied then still
            // treats it as taken, and IsRenamedOnDisk ignores it as a later source.
            if (node.NodeShell == null)
            {
                _missingPaths.Add(AssetPath.RemoveLastSeparator(newPath));
            }

            try
            {
                string normalized = AssetPath.RemoveLastSeparator(newPath);
                // Material libraries are renamed by their name without the extension, and other
                // nodes by their full last segment.
                string name = node is MaterialLibrary ? Path.GetFileNameWithoutExtension(normalized) : AssetPath.GetFileName(normalized);
                return _tree.RenameNode(node, name);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "Folder rename failed: " + newPath);
                return false;
            }
        }

        private bool SyncNode(IList<ShellTreeNode> nodes, int index, string to)
        {
            string target = AssetPath.RemoveLastSeparator(to);
            // If the node already carries the target name, it is in sync. Otherwise the node now
            // at that path replaces it in the list, so later callbacks for that index use the
            // current node.
            if (AssetPath.IsPathEquals(AssetPath.RemoveLastSeparator(nodes[index].Name), target))
            {
                return true;
            }

            var found = FindNode(target);
            if (found == null)
            {
                return false;
            }

            nodes[index] = found;
            return true;
        }

        private bool IsRenamedOnDisk(string from, string to)
        {
            // Reports a disk-only rename only when the paths differ, the source was not a
            // shell-less path, the target exists, and the source no longer exists.
            if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase) ||
                _missingPaths.Contains(AssetPath.RemoveLastSeparator(from)) ||
                !PathExists(to) || PathExists(from))
            {
                return false;
            }

            Logging.Instance.Error("[Rename] folder was renamed on disk, but the tree/DB update failed: " + from + " -> " + to);
            _diskOnlyRenames++;
            return true;
        }

        private void RestoreSelection(
            string selectedPath,
            IReadOnlyList<string> selectedPaths,
            ShellTreeNode[] originalNodes,
            IReadOnlyList<NameMapping> applied)
        {
            // The old-to-new map lets each remembered selection path be translated, including
            // through renamed ancestors.
            var renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var mapping in applied)
            {
                renamed[mapping.OldPath] = mapping.NewPath;
            }

            var nodes = new List<ShellTreeNode>();
            ShellTreeNode active = null;
            for (int i = 0; i < selectedPaths.Count; i++)
            {
                // When no node is found at the final path, the original node is kept only if it
                // still belongs to a tree view. selectedPaths and originalNodes come from the same
                // array, so their indexes match.
                var node = FindNode(FinalPath(selectedPaths[i], renamed)) ?? (originalNodes[i].TreeView != null ? originalNodes[i] : null);
                if (node == null)
                {
                    continue;
                }

                nodes.Add(node);
                if (selectedPath != null && string.Equals(selectedPaths[i], selectedPath, StringComparison.OrdinalIgnoreCase))
                {
                    active = node;
                }
            }

            _tree.SelectedNode = null;
            // The node that was active before becomes active again. Failing that, a single
            // restored node is made active.
            _tree.SelectedNode = active ?? (nodes.Count == 1 ? nodes[0] : null);
            _tree.SelectedNodes = nodes.ToArray();
        }

        private ShellTreeNode FindNode(string path)
        {
            // Matches TreeNode.Name at every depth and returns the first ShellTreeNode found.
            return _tree.Nodes.Find(path, true).OfType<ShellTreeNode>().FirstOrDefault();
        }

        /// <summary>
        /// Resolves the directory recursively before applying the entry's own mapping. For example,
        /// with C:\A renamed to C:\B, the path C:\A\X resolves to C:\B\X.
        /// </summary>
        private static string FinalPath(string path, IReadOnlyDictionary<string, string> renamed)
        {
            string directory = AssetPath.GetDirectoryName(path);
            string mapped = renamed.TryGetValue(path, out var current) ? current : null;
            if (string.IsNullOrEmpty(directory))
            {
                return mapped ?? path;
            }

            string name = AssetPath.GetFileName(mapped ?? path);
            return AssetPath.Combine(FinalPath(directory, renamed), name);
        }

        private bool IsOccupied(string path)
        {
            if (_missingPaths.Contains(path) || _virtualExisting.Contains(path))
            {
                return true;
            }

            // Paths under CategoryRoot are not on disk, so they count as taken only through the
            // two sets checked above.
            if (path.StartsWith(CategoryRoot, StringComparison.OrdinalIgnoreCase) || !PathExists(path))
            {
                return false;
            }

            // Only sources and results of this same rename run are identity-aware; anything
            // else already on disk could be another node with extra metadata, so keep it safe.
            return _sourcePaths.Contains(path) || _existingTargets.Contains(path) || !_missingTargets.Contains(path);
        }

        private static bool PathExists(string path)
        {
            // A path counts as existing whether it is a file or a directory.
            return FileEx.Exists(path) || Directory.Exists(path);
        }
    }
}
