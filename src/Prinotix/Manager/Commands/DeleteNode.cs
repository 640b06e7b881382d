using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.WinApi;
using Prinotix.IO.Shell;
using static Prinotix.Manager.Assets.Dependents;
using static Prinotix.Manager.AssetViewer;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Control = System.Windows.Forms.Control;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// delete the node from the Windows drive, will remove the node from database.
    /// </summary>
    /// <seealso cref="Prinotix.Manager.Commands.TreeViewCommand" />
    public class DeleteNode : TreeViewCommand
    {
        /// <summary>
        /// The Delete key is bound only while the setting allows it; otherwise the command runs
        /// from the menu alone.
        /// </summary>
        public DeleteNode(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.DeleteNode)
            : base(plugin, treeView, name)
        {
            if (PluginContext.Config.FormSettings.DisableDeleteKey)
            {
                ShortcutKeys = Keys.None;
            }
            else
            {
                ShortcutKeys = Keys.Delete;
            }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // State is recomputed over every selected node, not the first 15, so a node that
            // cannot be deleted past that cut still disables the command.
            UpdateState(false);// make sure everything is checked.

            if (!Enabled) return;

            var nodes = GetNodes(false);

            // don't allow form remove scene material folder node
            nodes.RemoveAll(node => node is SceneMaterialFolder);

            DeleteTreeNodes(nodes);
        }

        /// <summary>
        /// Updates the state of this command.
        /// </summary>
        /// <param name="fastLook">
        /// Speed up check by checking the maximum of 15 nodes, if some are selected
        /// a performance issues or delay can occur while processing a large amount
        /// of nodes. Will enable command if any selected nodes have changed.
        /// </param>
        public override void UpdateState(bool fastLook = false)
        {
            // Hiding here also stops the state check below, so the command stays disabled for the
            // rest of this call.
            if (PluginContext.Config.FormSettings.DisableDeleteFromMenu)
            {
                Visible = false;
                Enabled = false;
            }

            // Update parent shortcut keys.
            UpdateParentShortcut();

            if (!Visible) return;

            var nodes = GetNodes(fastLook);

            // don't allow form remove scene material folder node
            nodes.RemoveAll(node => node is SceneMaterialFolder);

            if (nodes.Count < 1 || LabelEdit)
            {
                Enabled = false;
                return;
            }

            // Only enable if all selected nodes are
            // allowed to be deleted.
            if (Visible)
            {
                // A filtered tree shows only part of its contents, so deletion is blocked while a
                // filter is active.
                if (TreeView.IsFiltered)
                {
                    Enabled = false;
                    return;
                }

                // Catalog nodes are never removed from disk by this command; one in the selection
                // disables it for all.
                Enabled = nodes.All(nd =>
                    nd != null && !(nd is Catalog) && nd.CanDelete);
            }

            // The caption is only set when the command is enabled or disabled by the all-nodes
            // rule, not on the early returns.
            Caption = Resources.TreeViewCommands_DeleteFromDriveCaption;
        }

        /// <summary>
        /// Deletes the tree view nodes.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        private void DeleteTreeNodes(List<ShellTreeNode> nodes)
        {
            if (nodes == null || nodes.Count < 1) return;

            // don't allow form remove scene material folder node
            nodes.RemoveAll(node => node is SceneMaterialFolder);

            // make new list to save node inside array
            // while process
            var selectedNodes = new List<ShellTreeNode>(nodes);
            if (selectedNodes.Count < 1) return;

            // Parents are captured before anything is removed, because afterwards the nodes no
            // longer link to them.
            var selectionParents = GetDemoRootParents(selectedNodes);

            // The shell's recycle confirmation is forced on for this delete and put back to its
            // old value at the end.
            var confirm = Shell32.GetRecycleConfirm();

            if (!confirm)
            {
                Shell32.SetRecycleConfirm(true);
            }

            ShellSystemDialogManager systemDialogManager = null;
            // Maps each dependent kind to the paths that may be deleted with the selection; today
            // only folders next to material libraries.
            var dictionaryFiles = new Dictionary<DependentsType, List<string>>();
            // The file operation's dialog is owned by the host application's main window.
            var hwndParent = MaxScript.GetMaxHWND();
            var chkOpts = new List<Control>();
            var selected = new List<ShellTreeNode>();

            // Drawing stays suspended while nodes are removed; the finally block resumes it even
            // when deletion throws.
            TreeView.SuspendDrawing();
            TreeView.Parent?.SuspendDrawing();

            TreeView.BeginUpdateRefresh();

            try
            {
                foreach (var nd in selectedNodes)
                {
                    if (nd is MaterialLibrary matLib)
                    {
                        if (nd.CanDelete)
                        {
                            // A material library's asset folder shares its path minus the
                            // extension, for example "Lib.mat" gives "Lib".
                            var matLibDir = System.IO.Path.ChangeExtension(matLib.Name, null);

                            if (System.IO.Directory.Exists(matLibDir))
                            {
                                var dependents = new List<string>
                                {
                                    matLibDir
                                };

                                if (dictionaryFiles.ContainsKey(DependentsType.MapsFolder))
                                {
                                    dictionaryFiles[DependentsType.MapsFolder].AddRange(dependents);
                                }
                                else
                                {
                                    dictionaryFiles.Add(DependentsType.MapsFolder, dependents);
                                }

                                // Each found folder gets a checkbox in the delete dialog, so the
                                // user can keep it.
                                ShellSystemDialogManager.AddControls(new[] { matLibDir }, chkOpts, DependentsType.MapsFolder);
                            }
                        }
                        else
                        {
                            // A library that cannot be deleted from disk is still dropped from the
                            // database and the tree.
                            UpdateDatabase(matLib, Operation.Deleted);

                            nd.RemoveNode();
                        }
                    }
                    else if (nd is FolderBase nodeFolder)
                    {
                        // fixes database update messages for Catalog deletion.
                        if (!nodeFolder.CanDelete)
                        {
                            // Folders that cannot be deleted, such as catalogs, leave the database
                            // and tree without touching the disk.
                            UpdateDatabase(nodeFolder, Operation.Deleted);

                            nd.RemoveNode();
                        }
                    }

                    // Only deletable, non-catalog nodes are passed to the shell delete below.
                    if (nd.CanDelete && !(nd is Catalog))
                    {
                        selected.AddUnique(nd);
                    }
                }

                if (chkOpts.Count > 0)
                {
                    systemDialogManager = new ShellSystemDialogManager(hwndParent, chkOpts);
                }

                if (selected.Count > 0)
                {
                    var fileOperation = new FileOperation();

                    if (systemDialogManager != null)
                    {
                        fileOperation.SetDialogManager(systemDialogManager);
                    }

                    // Demo catalogs are deleted by their shell parsing name; other nodes by their
                    // name, which is their path.
                    var arrayNodes = selected.Select(node =>
                        node is DemoCatalog ? node.NodeShell?.ParsingName : node.Name)
                        .ToArray();

                    // Tree and database are updated only when the shell reports success; a
                    // cancelled or failed delete leaves both as they were.
                    if (fileOperation.Delete(arrayNodes, false))
                    {
                        foreach (var node in selected)
                        {
                            HistoryRemove(node);

                            node.RemoveNode();

                            if (node is FolderBase fb)
                            {
                                UpdateDatabase(fb, Operation.Changed);
                            }
                        }

                        // Dependent folders are removed after the main items and only when a
                        // checkbox dialog was shown.
                        if (systemDialogManager != null)
                        {
                            DeleteDependFiles(systemDialogManager, dictionaryFiles);
                        }

                        // Removes nodes from the original list that are not in the working copy.
                        foreach (var node in nodes)
                        {
                            if (!selectedNodes.Contains(node)) node.RemoveNode();
                        }
                    }
                }

                // If the list view still shows a removed folder, it moves to the folder now
                // selected in the tree.
                if (TreeView.ListView != null && !ReferenceEquals(TreeView.SelectedNode, TreeView.ListView.CurrentNode))
                {
                    TreeView.ListView.Navigate((FolderBase)TreeView.SelectedNode, true, true);
                }

                systemDialogManager?.Dispose();
            }
            finally
            {
                TreeView.EndUpdateRefresh();
                TreeView.ResumeDrawing(false);
                TreeView.Parent?.ResumeDrawing(true);
            }

            // Runs after drawing resumes, so empty demo roots are pruned from the refreshed tree.
            RemoveEmptyDemoRoots(selectionParents);

            // Restores the user's setting only if it was off before this delete.
            if (!confirm)
            {
                Shell32.SetRecycleConfirm(false);
            }
        }

        /// <summary>
        /// Get the selected treenodes, for use in this command.
        /// </summary>
        /// <param name="fastLook">
        /// Speed up check by checking the maximum of 15 nodes, if some are selected
        /// a performance issues or delay can occur while processing a large amount
        /// of nodes. Will enable command if any selected nodes have changed.
        /// </param>
        /// <returns>
        /// The selected tree nodes.
        /// </returns>
        private List<ShellTreeNode> GetNodes(bool fastLook)
        {
            var nodes = GetProcessedTreeNodes();

            nodes.RemoveAll(node =>
                node == null || node is SceneMaterialFolder);

            // The fast check looks at no more than 15 nodes, so a larger selection is judged by
            // its first 15.
            if (fastLook && nodes.Count > 15)
            {
                nodes = nodes.Take(15).ToList();
            }

            var filters = false;

            // Reduces the selection through GetOptimizedDirs before it is returned.
            nodes = GetOptimizedDirs(nodes, ref filters);

            return nodes;
        }

        private void HistoryRemove(ShellTreeNode node)
        {
            if (node is FolderBase)
            {
                MainForm?.CurrentCategoryInfo?.History?.RemoveTreeNode(node);
            }
        }

        /// <summary>
        /// Dependent kinds whose checkbox the user cleared are dropped before anything is deleted.
        /// </summary>
        private static void DeleteDependFiles(ShellSystemDialogManager windowManager, Dictionary<DependentsType, List<string>> dependentFiles)
        {
            if (windowManager != null)
            {
                var controls = windowManager.GetCheckBoxes();

                controls = controls.Where(chk => !chk.Checked).ToList();

                if (controls.Count > 0)
                {
                    foreach (var chk in controls)
                    {
                        // Each checkbox carries its dependent kind in Tag, set when the dialog
                        // controls were built.
                        var type = (DependentsType)chk.Tag;

                        dependentFiles.Remove(type);
                    }
                }
            }

            var dirs = new List<string>();
            foreach (var list in dependentFiles.Values)
            {
                dirs.AddRange(list);
            }

            // Nothing is deleted when every kind was unchecked.
            if (dependentFiles.Count > 0)
            {
                var fileOperation = new FileOperation();

                fileOperation.Delete(dirs, true);
            }
        }

        private void UpdateDatabase(FolderBase node, Operation operation, string oldPath = null)
        {
            var tv = TreeView;

            if (tv == null) return;

            var context = PluginContext.Get(tv.Plugin);

            switch (operation)
            {
                case Operation.Renamed:
                    // With a server database the update runs on a pool thread so the UI does not
                    // wait; local databases update inline, in order.
                    if (context.DataBase.SQLType == DataBase.SQLType.Server)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            context.DataBase.UpdateNodeRename(node, oldPath);
                        });
                    }
                    else
                    {
                        context.DataBase.UpdateNodeRename(node, oldPath);
                    }
                    break;
                case Operation.Deleted:
                    if (context.DataBase.SQLType == DataBase.SQLType.Server)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            context.DataBase.RemoveNode(node);
                        });
                    }
                    else
                    {
                        context.DataBase.RemoveNode(node);
                    }
                    break;
                // A folder deleted from disk is cleared through DeleteNode rather than RemoveNode.
                case Operation.Changed:
                    if (context.DataBase.SQLType == DataBase.SQLType.Server)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            context.DataBase.DeleteNode(node);
                        });
                    }
                    else
                    {
                        context.DataBase.DeleteNode(node);
                    }
                    break;
            }
        }
    }
}
