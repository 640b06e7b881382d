/*
 * Keeps the set of folder paths whose tree nodes should show subfolders expanded, stored one per
 * line in ShowSubDirectories.ini under the root path. The list loads lazily on first use. Every
 * method that changes it rewrites the whole file straight away. GetFlag mirrors list membership
 * onto a node's ShowSubDirsExpanded flag, and Add and Remove call it after a change so the node
 * stays in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.TreeViewData
{
    public class TreeNodesData
    {
        private List<string> _nodeSubdirs;

        private readonly string ShowSubDirsFile;

        /// <summary>
        /// Loaded once. A missing file caches an empty list and is not read again, and empty lines
        /// are skipped.
        /// </summary>
        private List<string> NodeSubDirs
        {
            get
            {
                if (_nodeSubdirs == null)
                {
                    _nodeSubdirs = new List<string>();
                    if (!FileEx.Exists(ShowSubDirsFile)) { return _nodeSubdirs; }
                    // Read as UTF-8 without a BOM, the same encoding Save writes.
                    string[] lines = File.ReadAllLines(ShowSubDirsFile, new UTF8Encoding(false));
                    foreach (var line in lines)
                    {
                        if (string.IsNullOrEmpty(line)) { continue; }
                        _nodeSubdirs.Add(line);
                    }
                }
                return _nodeSubdirs;
            }
        }

        public TreeNodesData(string rootPath)
        {
            ShowSubDirsFile = Path.Combine(rootPath, "ShowSubDirectories.ini");
        }

        /// <summary>
        /// Walks the whole tree depth-first. Every node must be a ShellTreeNode, or the cast in the
        /// foreach throws.
        /// </summary>
        public void Update(TreeNodeCollection nodes)
        {
            foreach (ShellTreeNode node in nodes)
            {
                GetFlag(node);
                Update(node.Nodes);
            }
        }

        public void GetFlag(ShellTreeNode node)
        {
            if (!IsValidNode(node))
            {
                return;
            }
            // Membership is checked by node name, ignoring case.
            if (NodeSubDirs.Contains(node.Name, StringComparer.OrdinalIgnoreCase)) { node.AdditionalFlags |= NodeFlags.ShowSubDirsExpanded; }
            else { node.AdditionalFlags &= ~NodeFlags.ShowSubDirsExpanded; }
        }

        public void Add(ShellTreeNode node)
        {
            if (!IsValidNode(node))
            {
                return;
            }
            // Saves and refreshes the flag only when AddUnique reports the name as added.
            if (NodeSubDirs.AddUnique(node.Name))
            {
                GetFlag(node);
                Save();
            }
        }

        public void Add(string path)
        {
            // This overload skips IsValidNode and does not update any node's flag.
            if (NodeSubDirs.AddUnique(path))
            {
                Save();
            }
        }

        public void Remove(ShellTreeNode node)
        {
            // Runs without the IsValidNode check. The flag and file update only when a path was
            // actually removed.
            if (Remove(node.Name))
            {
                GetFlag(node);
                Save();
            }
        }

        private bool Remove(string path)
        {
            // Uses string.Equals, which is case-sensitive. An empty match counts as not found.
            var existPath = NodeSubDirs.FirstOrDefault(dir => dir.Equals(path));
            return !string.IsNullOrEmpty(existPath) && NodeSubDirs.Remove(existPath);
        }

        public void Rename(NameMapping mappedName)
        {
            bool changed = false;
            for (int i = 0; i < NodeSubDirs.Count; i++)
            {
                if (NodeSubDirs[i].IsPathAncestorOf(mappedName.OldPath))
                {
                    // The old path is regex-escaped and matched ignoring case. For example, with
                    // old path "C:\Data" and new path "D:\Data", the entry "C:\Data\Proj" becomes
                    // "D:\Data\Proj" when the ancestor check passes.
                    string newSrc = Regex.Replace(NodeSubDirs[i], Regex.Escape(mappedName.OldPath), mappedName.NewPath, RegexOptions.IgnoreCase);

                    NodeSubDirs[i] = newSrc;
                    changed = true;
                }
            }

            if (changed) { Save(); }
        }

        public void UpdateSharePaths(bool network)
        {
            if (NodeSubDirs.Count == 0) { return; }
            // Converts each entry between its share form and its mapped form through
            // Shares.Instance. The file is saved whenever the list is non-empty, even if nothing
            // changed.
            for (var i = 0; i < NodeSubDirs.Count; i++)
            {
                string sp = NodeSubDirs[i];
                if (string.IsNullOrEmpty(sp)) { continue; }
                if (network) { NodeSubDirs[i] = Shares.Instance.PathToMapped(sp); }
                else { NodeSubDirs[i] = Shares.Instance.ShareToPath(sp); }
            }
            Save();
        }

        public void Delete(string path)
        {
            bool changed = false;
            // Walks backwards so that RemoveAt doesn't shift entries that have not been checked
            // yet.
            for (int i = NodeSubDirs.Count - 1; i >= 0; i--)
            {
                if (NodeSubDirs[i].IsPathAncestorOf(path))
                {
                    NodeSubDirs.RemoveAt(i);
                    changed = true;
                }
            }
            if (changed) { Save(); }
        }

        private void Save()
        {
            // The append flag is false, so the file is overwritten with the current list.
            using (var sw = new StreamWriter(ShowSubDirsFile, false, new UTF8Encoding(false)))
            {
                foreach (var str in NodeSubDirs)
                {
                    sw.WriteLine(str);
                }
            }
        }

        public static bool IsValidNode(ShellTreeNode node)
        {
            // Only file-system folders count. Catalogs, material folders and children of a scene
            // material folder are excluded.
            if (node == null || node is Catalog || !(node is ISystemFolder) || node is MaterialFolder || node.Parent is SceneMaterialFolder) { return false; }
            return true;
        }
    }
}
