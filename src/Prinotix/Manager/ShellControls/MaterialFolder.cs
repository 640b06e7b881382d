/*
 * Tree node for a folder of material libraries that shows only the folder's direct files with a
 * .mat or V-Ray library extension, as MaterialLibrary children. UpdateNodes serializes rebuilds
 * with two interlocked flags. UpdateNodesCore enumerates non-folder shell items after a change
 * notification and falls back to a direct disk listing when the shell returns nothing or throws.
 * Whichever source produces the list, UpdateTreeView sorts it and swaps it into Nodes on the
 * tree's thread. An unreadable folder keeps any existing library nodes instead of clearing them.
 */
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Proxy;
using Prinotix.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Configuration;
using Message = System.Windows.Forms.Message;
using Autodesk.Max;
using System.Runtime.InteropServices;
using Prinotix.MaxBindings;
using MatLIbType = Prinotix.Manager.Extensions.MatLIbType;

namespace Prinotix.Manager.ShellControls
{
    public sealed class MaterialFolder : FolderBase, ISystemFolder
    {
        /// <summary>
        /// 1 while a rebuild runs; changed only through Interlocked, so one caller at a time enters
        /// UpdateNodesCore.
        /// </summary>
        private int _updating;
        // Set when UpdateNodes is asked to refresh during a rebuild; replayed before exiting.
        private int _rerunRequested;

        public MaterialFolder() { }
        public MaterialFolder(ShellObject shell) : base(shell){
        }
        public MaterialFolder(string text) : base(text) { }

        /// <summary>
        /// Only the caller that wins the CompareExchange runs; others return at once, and only
        /// their refresh requests survive through _rerunRequested. Example: A is rebuilding when B
        /// calls with refresh=true. B sets the flag and returns. A finishes its pass, releases
        /// _updating, sees the flag, re-acquires and runs again with refresh forced on.
        /// </summary>
        public override void UpdateNodes(bool refresh, bool invalidate = true)
        {
            // A refresh requested while an update is running is replayed once it finishes.
            if (refresh)
                Interlocked.Exchange(ref _rerunRequested, 1);
            if (Interlocked.CompareExchange(ref _updating, 1, 0) != 0)
                return;
            do
            {
                // Clearing the flag here also consumes this caller's own request, so it does not
                // trigger an extra pass.
                if (Interlocked.Exchange(ref _rerunRequested, 0) == 1)
                    refresh = true;
                try { UpdateNodesCore(refresh, invalidate); }
                catch { Interlocked.Exchange(ref _updating, 0); throw; }
                // Every replayed pass rebuilds even when real children already exist.
                refresh = true;
                Interlocked.Exchange(ref _updating, 0);
            } while (Volatile.Read(ref _rerunRequested) != 0
                     && Interlocked.CompareExchange(ref _updating, 1, 0) == 0);
        }

        private void UpdateNodesCore(bool refresh, bool invalidate)
        {
            // With no shell object, an existing directory is listed from disk; a missing one only
            // loses its placeholder.
            if (NodeShell == null)
            {
                if (AssetDirectory.Exists(Name))
                {
                    UpdateNodesFallback(refresh, invalidate);
                    return;
                }
                // Missing node: only the placeholder child is cleared.
                if (IsDefaultSubNode())
                    Nodes.Clear();
                return;
            }
            // A non-refresh call rebuilds only while the node still shows its default sub node.
            if (!refresh && !IsDefaultSubNode())
                return;

            var foundSubNodes = new List<MaterialLibrary>();
            var done = false;
            var diskData = false;
            try
            {
                var sDir = (ShellFolder)NodeShell;

                // The path goes to unmanaged UTF-16 memory for SHChangeNotify and is freed even if
                // the call throws.
                var pathPtr = Marshal.StringToHGlobalUni(sDir.ParsingName);
                try { Prinotix.IO.Shell.ShellApi.SHChangeNotify(0x1000, 5, pathPtr, IntPtr.Zero); }
                finally { Marshal.FreeHGlobal(pathPtr); }

                // A fresh ShellFolder is fetched and disposed at block end; the node's own
                // NodeShell is left open.
                using (sDir = (ShellFolder)ShellObject.FromParsingName(sDir.ParsingName))
                {
                    // NonFolders means subfolders never become children here.
                    var nodeEnumerator = sDir.GetEnumerator(ShellFolderEnumerationOptions.NonFolders |
                                       ShellFolderEnumerationOptions.IncludeHidden);

                    // Matched by the EndUpdate in finally, which runs on every exit path.
                    if (invalidate)
                        TreeView ?.BeginUpdate();
                    using (nodeEnumerator)
                    {
                        while (nodeEnumerator.MoveNext())
                        {
                            if (FilterNode(nodeEnumerator.Current))
                            {
                                var subNode = new MaterialLibrary(nodeEnumerator.Current);
                                foundSubNodes.Add(subNode);
                            }
                        }
                    }
                }

                // The shell count is kept before disk files are appended, so the debug log
                // separates the two sources.
                var shellFound = foundSubNodes.Count;
                // The shell found nothing: check the disk directly.
                if (shellFound == 0)
                {
                    var diskFiles = GetLibraryFilesFromDisk();
                    if (diskFiles == null)
                    {
                        // Unreadable folder — keep existing library nodes.
                        if (HasLibraryNodes())
                        {
                            // Makes finally skip the rebuild, so the current library nodes
                            // survive.
                            diskData = true;
                            Logging.Instance.Warn(
                                "[MaterialFolder] Shell повернув 0, диск нечитабельний — вузли збережено: " + Name);
                        }
                        // else: no libraries to protect — keep empty shell result.
                    }
                    else
                    {
                        foreach (var file in diskFiles)
                            foundSubNodes.Add(new MaterialLibrary(file));

                        if (diskFiles.Count > 0)
                            Logging.Instance.Warn(
                                $"[MaterialFolder] Shell повернув 0 бібліотек, диск знайшов {diskFiles.Count}: {Name} (thread {Thread.CurrentThread.ManagedThreadId})");
                    }
                }
                Logging.Instance.Debug(
                    $"[MaterialFolder] {Name}: shell={shellFound} total={foundSubNodes.Count} refresh={refresh} thread={Thread.CurrentThread.ManagedThreadId}");
                done = true;
            }
            catch (DirectoryNotFoundException ex)
            {
                // The node leaves the tree and done is set, so finally still calls UpdateTreeView
                // on the detached node.
                Remove();
                NodeShell.Dispose();
                Console.WriteLine(ex.Message);
                done = true;
            }
            catch (Exception ex)
            {
                // done stays false, so finally lists the disk if the directory exists, or else
                // drops the placeholder.
                Logging.Instance.Error(ex.Message);
            }
            finally
            {
                if (!diskData)
                {
                if (done)
                {
                    UpdateTreeView(foundSubNodes);
                }
                else if (AssetDirectory.Exists(Name))
                {
                    UpdateNodesFallback(refresh, invalidate);
                }
                else if (IsDefaultSubNode())
                {
                    Nodes.Clear();
                }
                }
                if (invalidate)
                {
                    // The tree view is read once and that reference is used inside the marshalled
                    // EndUpdate call.
                    var treeView = TreeView;
                    treeView?.InvokeIfNeeded(() => { treeView?.EndUpdate(); });
                }
            }
        }

        /// <summary>
        /// Disk-based fallback used when the shell cannot enumerate the library folder.
        /// Only material library files become nodes.
        /// </summary>
        private void UpdateNodesFallback(bool refresh, bool invalidate)
        {
            if (!refresh && !IsDefaultSubNode())
                return;

            var foundSubNodes = new List<MaterialLibrary>();
            var diskNames = GetLibraryFilesFromDisk();
            // null means the folder could not be read, not that it is empty.
            if (diskNames == null)
            {
                if (HasLibraryNodes())
                {
                    Logging.Instance.Warn(
                        "[MaterialFolder] Fallback: диск нечитабельний — вузли збережено: " + Name);
                    return;
                }
                // With no libraries to protect, the empty list clears the node, placeholder
                // included.
                diskNames = new List<string>();
            }
            try
            {
                if (invalidate)
                    TreeView ?.BeginUpdate();
                foreach (var file in diskNames)
                    foundSubNodes.Add(new MaterialLibrary(file));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Runs even if building a node threw, applying whatever nodes were made.
                UpdateTreeView(foundSubNodes);
                if (invalidate)
                {
                    var treeView = TreeView;
                    treeView?.InvokeIfNeeded(() => { treeView?.EndUpdate(); });
                }
            }
        }

        private void UpdateTreeView( List<MaterialLibrary> subNodes)
        {
            // Sorting happens before marshalling, keeping the UI-thread delegate short.
            subNodes.Sort(new TreeNodeSorter<MaterialLibrary>());
            var treeView = TreeView;
            if (treeView != null)
            {
                // Clear and AddRange run in one delegate on the tree's thread, so the node is
                // never left half-filled.
                treeView.InvokeIfNeeded(() =>
                {
                    Nodes.Clear();
                    if (subNodes.Count > 0)
                    {
                        Nodes.AddRange(subNodes.ToArray());
                    }
                });
            }
            else
            {
                // A detached node has no UI thread to marshal to, so its children are replaced
                // directly.
                Nodes.Clear();
                if (subNodes.Count > 0)
                {
                    Nodes.AddRange(subNodes.ToArray());
                }
            }
        }

        /// <summary>Whether this node currently holds material library children.</summary>
        private bool HasLibraryNodes()
        {
            foreach (TreeNode child in Nodes)
            {
                if (child is MaterialLibrary)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Direct-child library files via AssetDirectory.GetFiles, then via
        /// Directory.EnumerateFiles. null means the folder could not be read.
        /// </summary>
        private List<string> GetLibraryFilesFromDisk()
        {
            try
            {
                var directFiles = new List<string>();
                // AssetDirectory is tried first; Directory.EnumerateFiles runs only when that
                // finds no matching file. An empty result means readable but no libraries; any
                // exception yields null.
                foreach (var file in AssetDirectory.GetFiles(Name, "*", SearchOption.TopDirectoryOnly))
                {
                    if (FilterNode(file))
                        directFiles.Add(file);
                }
                if (directFiles.Count > 0)
                    return directFiles;

                var directInfoFiles = new List<string>();
                foreach (var file in Directory.EnumerateFiles(Name, "*", SearchOption.TopDirectoryOnly))
                {
                    if (FilterNode(file))
                        directInfoFiles.Add(file);
                }
                return directInfoFiles;
            }
            catch (Exception ex)
            {
                Logging.Instance.Debug("[MaterialFolder] GetLibraryFilesFromDisk " + Name + ": " + ex.Message);
                return null;
            }
        }

        protected override bool FilterNode(ShellObject shell)
        {
            if (shell == null)
                return false;
            var path = shell.ParsingName;
            return FilterNode(path);
        }

        /// <summary>Does the path look like a material library file (.mat or a V-Ray library)?</summary>
        private static bool FilterNode(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            // The extension is lowercased before comparing; "Oak.MAT" gives ".mat" and "Set.VrMat"
            // gives ".vrmat", both accepted.
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".mat" || ext == "."+MatLIbType.VrMat.ToString().ToLowerInvariant();
        }
    }
}
