/*
 * Defines four editor commands that act on the selection in the asset tree and list views: reveal
 * items in Windows Explorer, a menu-level variant of that, open a .max or .mat file in the
 * material/map browser through MaxScript, and queue folders or files for batch render/relink.
 * Every command uses the same protocol: UpdateState inspects Subject, the control the command is
 * bound to, and sets Visible and Enabled, while Execute calls UpdateState first and returns if the
 * command ended up disabled. Selection is re-read on each call rather than cached, so Execute
 * always works from the control's current state. The batch command writes the chosen paths into an
 * INI list beside the batch config file before passing them to MaxScript.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Settings;
using Prinotix.Thumbnail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Reveals the selected node, file or list items in Windows Explorer; the per-control selection
    /// rules live in GetArguments, which also sets Visible and Enabled as a side effect.
    /// </summary>
    public class BrowseInWindowsExplorer : EditCommand
    {
        public BrowseInWindowsExplorer(Product.Plugin plugin, Control control) : base(plugin, control)
        {
            Name = CommandNames.BrowseInWindowsExplorer;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            // Arguments are rebuilt here instead of reused from UpdateState, so the selection is
            // the one current at execution time.
            Arguments args = GetArguments();
            if (args.IsInit == false) return;
            try
            {
                // ProcessArguments wins over file names: it is set for tree nodes, tree-list files
                // and a shell list's current folder, while FileNames holds a multi-selection to be
                // shown selected.
                if (!string.IsNullOrWhiteSpace(args.ProcessArguments))
                {
                    // The explorer.exe path is built from the folder AssetPath.GetDirectoryName
                    // returns for Environment.SystemDirectory, so a system folder such as
                    // C:\Windows\System32 leads to C:\Windows\explorer.exe.
                    string explorer = AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = explorer,
                        Arguments = args.ProcessArguments
                    });
                }
                else if (string.IsNullOrWhiteSpace(args.ParentDirectory) == false)
                {
                    Prinotix.IO.Shell.ShowSelectedInExplorer.FilesOrFolders(args.ParentDirectory, args.FileNames);
                }
                else if (args.FileNames?.Length > 0)
                {
                    Prinotix.IO.Shell.ShowSelectedInExplorer.FilesOrFolders(args.FileNames);
                }

            }
            catch (Exception ex)
            {
                // Launch failures go to a message box owned by the bound control, skipped once
                // that control is disposed so no dead owner is used.
                if (Subject.IsDisposed == false)
                    MessageBox.Show(Subject, ex.Message, Caption);
            }
        }

        /// <summary>
        /// Only forces Enabled off for uninitialised arguments; when they are valid, the Enabled =
        /// true assignment inside GetArguments is what enables the command.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            Arguments args = GetArguments();
            if (args.IsInit == false)
            {
                Enabled = false;
                return;
            }
        }

        /// <summary>
        /// Result of GetArguments; IsInit is false on a default instance, which every early return
        /// relies on to mean "nothing to show".
        /// </summary>
        private struct Arguments
        {
            public string ProcessArguments;
            public string ParentDirectory;
            public string[] FileNames;
            public bool IsInit;

            public void SetFileNames(string[] fileNames)
            {
                FileNames = fileNames.Select(file => System.IO.Path.GetFileName(file)).ToArray();
            }
        }


        /// <summary>
        /// Chooses what to reveal by the concrete type of Subject, testing TreeviewAsset,
        /// MaxTreeListView, GalleryListView, ShellListView and AssetListView in that order; any
        /// other subject falls through with IsInit false and the command disabled.
        /// </summary>
        private Arguments GetArguments()
        {
            Arguments arg = new Arguments();
            ShellTreeNode node = null;
            if (Subject is TreeviewAsset)
            {
                Visible = true;
                // Explorer can select only one tree node target here, so a multi-node operation
                // disables the command.
                if (IsSeveralTreeNodesProcessed())
                {
                    Enabled = false;
                    return arg;
                }

                node = GetFocusedNode();
                Visible = true;
                if (node == null || node.NodeShell == null)
                {
                    Enabled = false;
                    return arg;
                }

                // A material library is a file, so Explorer is opened on its folder with the file
                // selected via the /e, /select switches; other nodes are folders and their parsing
                // name opens them directly.
                if (node is MaterialLibrary)
                {
                    arg.ProcessArguments = $"/e, /select, \"{node.NodeShell.ParsingName}\"";
                }
                else
                {
                    arg.ProcessArguments = node.NodeShell.ParsingName;
                }
                arg.IsInit = true;
                Enabled = arg.IsInit;
                return arg;
            }




            if (Subject is MaxTreeListView listTree)
            {
                TreeListViewNode treeListNode = listTree.SelectedNode;
                Visible = true;
                // Tree-list entries must resolve to an existing file; an unresolved or Missing
                // file disables the command instead of opening Explorer at a bad path.
                if (treeListNode?.File == null || string.IsNullOrWhiteSpace(treeListNode?.File.ResolvedFile) || treeListNode?.File.FileStatus == Assets.Status.Missing)
                {
                    Enabled = false;
                    return arg;
                }
                arg.ProcessArguments = $"/e, /select, \"{treeListNode.File.ResolvedFile}\"";
                arg.IsInit = true;
                Enabled = arg.IsInit;
                return arg;
            }



            if (Subject is GalleryListView gallery)
            {
                if (gallery.SelectedIndices.Count > 0)
                {
                    List<ListItemBase> items = gallery.SelectedShellItems;
                    // Missing items and items without a shell object are dropped so only real
                    // paths reach Explorer; if none remain, IsInit stays false.
                    items.RemoveAll(item => item.ItemStatus == Assets.Status.Missing || item.Shell == null);
                    if (items.Count == 0) return arg;
                    List<string> names = items.Select(item => item.Shell.ParsingName).ToList();
                    if (names.Count == 0) return arg;
                    arg.FileNames = names.ToArray();
                    arg.IsInit = true;
                }
                // With no selected indices the gallery leaves IsInit false, disabling the command.
                Enabled = arg.IsInit;
                return arg;
            }



            if (Subject is ShellListView shellList)
            {
                node = shellList.CurrentNode;
                TreeviewAsset view = shellList.TreeView;
                // In a shell list the command is hidden under a Materials tree or when no tree is
                // attached, and the early return leaves Enabled as it was.
                Visible = view != null && view.Type != Prinotix.Configuration.AssetCategory.Materials;
                if (!Visible)
                {
                    return new Arguments();
                }
                // Selected items take priority; with nothing selected, the list's current folder
                // is opened instead, e.g. an empty selection in a Maps folder opens that folder.
                if (shellList.SelectedIndices.Count > 0)
                {
                    List<ListItemBase> items = shellList.SelectedShellItems;
                    items.RemoveAll(item => item.ItemStatus == Assets.Status.Missing || item.Shell == null);
                    if (items.Count == 0) return arg;
                    List<string> names = items.Select(item => item.Shell.ParsingName).ToList();
                    if (names.Count == 0) return arg;
                    arg.FileNames = names.ToArray();
                    arg.IsInit = true;
                }
                else if (node != null && node.NodeShell != null)
                {
                    arg.ProcessArguments = node.NodeShell.ParsingName;
                    arg.IsInit = true;
                }
                Enabled = arg.IsInit;
                return arg;
            }


            if (Subject is AssetListView asset)
            {
                Visible = true;
                if (asset.SelectedIndices.Count > 0)
                {
                    List<AssetListItem> items = asset.SelectedShellItems.Cast<AssetListItem>().ToList();
                    // Only asset files whose CanCopy is true contribute, and their ResolvedFile is
                    // used rather than the stored reference.
                    items.RemoveAll(item => item == null || item.AssetFile.CanCopy == false);
                    if (items.Count == 0) return arg;
                    List<string> fileNames = items.Select(item => item.AssetFile.ResolvedFile).ToList();
                    if (fileNames.Count == 0) return arg;
                    arg.FileNames = fileNames.ToArray();
                    arg.IsInit = true;
                }
            }


            // Reached by an AssetListView with no usable selection or by an unhandled subject
            // type, both leaving the command disabled.
            Enabled = arg.IsInit;
            return arg;
        }
    }


    /// <summary>
    /// Menu variant of the Explorer command that shares its selection logic but needs stricter
    /// state in shell lists.
    /// </summary>
    public class WindowsExplorerMenu : BrowseInWindowsExplorer
    {
        public WindowsExplorerMenu(Product.Plugin plugin, Control control) : base(plugin, control)
        {
            Name = CommandNames.WindowsExplorerMenu;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
        }

        public override void UpdateState(bool fastLook = false)
        {
            base.UpdateState(fastLook);
            if (!Enabled) return;

            if (!(Subject is ShellListView)) return;

            ShellListView shellList = (ShellListView)Subject;
            // Unlike the base command, an empty shell-list selection disables this one instead of
            // falling back to the current folder.
            if (shellList.SelectedIndices.Count == 0) Enabled = false;
        }
    }



    /// <summary>
    /// Sends a material library node or a single selected .max/.mat file to MaxScript's
    /// material/map browser handler.
    /// </summary>
    public sealed class OpeninMaterialMapBrowser : EditCommand
    {
        public OpeninMaterialMapBrowser(Product.Plugin plugin, Control control) : base(plugin, control)
        {
            Name = CommandNames.OpeninMaterialMapBrowser;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            HasSelection(out ShellTreeNode node, out ListViewItem item);



            // In a tree the focused node is sent; in a shell list the single selected item is
            // sent, and the current folder node found by HasSelection is not used.
            if (Subject is TreeviewAsset && node != null)
            {
                MaxScript.OnOpeninMaterialMapBrowser(PluginContext.Plugin, node); return;
            }

            if (Subject is ShellListView && item != null)
            {
                MaxScript.OnOpeninMaterialMapBrowser(PluginContext.Plugin, item);
            }

        }


        public override void UpdateState(bool fastLook = false)
        {
            // The command is hidden entirely when MaxScript.MaxVersion is below 2021.
            if (MaxScript.MaxVersion < 2021)
            {
                Visible = Enabled = false;
                return;
            }

            HasSelection(out ShellTreeNode node, out ListViewItem item);

            // A selected MaxFileListItem whose name ends in .max forces the command visible and
            // enabled, overriding what HasSelection set.
            if (item is MaxFileListItem && item.Name.EndsWith(".max"))
            {
                Visible = Enabled = true;
                return;
            }

            // In a shell list the selected item decides, as already set by HasSelection.
            if (Subject is ShellListView) return;

            // For tree nodes the state from HasSelection is further narrowed: catalogs, children
            // of a SceneMaterialFolder and nodes whose Name is not an existing file are disabled.
            if (node == null || node is Catalog || node.Parent is SceneMaterialFolder || FileEx.Exists(node.Name) == false)
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Sets Visible and Enabled while locating the focused tree node or the single selected
        /// shell item; the return value only reports whether something was found, not whether it is
        /// usable.
        /// </summary>
        protected override bool HasSelection(out ShellTreeNode node, out ListViewItem item)
        {
            node = null;
            item = null;

            if (Subject is TreeviewAsset)
            {
                TreeviewAsset treeview = TargetTree;
                // In a tree the command appears only under a Materials tree and only for a single
                // processed node.
                Visible = treeview != null && treeview.Type == Prinotix.Configuration.AssetCategory.Materials;
                if (!Visible || IsSeveralTreeNodesProcessed())
                {
                    Enabled = false;
                    return false;
                }
                node = GetFocusedNode();

                // Any IMaterialLibrary enables it, but a concrete MaterialLibrary must also be of
                // type Mat.
                Enabled = node is IMaterialLibrary;
                if (Enabled)
                {
                    MaterialLibrary matLib = node as MaterialLibrary;
                    if (matLib != null)
                    {
                        Enabled = matLib.Type == Extensions.MatLIbType.Mat;
                    }
                }

                return node != null;
            }




            if (Subject is ShellListView)
            {
                // Shell lists support the command only for project-manager plugins, Slate and
                // LightMixer; other plugins hide and disable it.
                if (Product.IsProjectManager(PluginContext.Plugin) == false && PluginContext.Plugin != Product.Plugin.Slate && PluginContext.Plugin != Product.Plugin.LightMixer)
                {
                    Visible = Enabled = false;
                    return false;
                }

                ShellListView shellList = (ShellListView)Subject;
                // Visibility here is the reverse of the tree case: it shows only when the list's
                // tree is not a Materials tree.
                Visible = shellList.TreeView != null && shellList.TreeView.Type != Prinotix.Configuration.AssetCategory.Materials;
                ShellListItem selectedItem = null;
                if (shellList.SelectedIndices.Count == 1)
                {
                    selectedItem = shellList.GetSelectedItem(0) as ShellListItem;
                }
                // Exactly one selected .max or .mat file is required; multiple selections leave
                // selectedItem null and disable the command.
                Enabled = selectedItem != null && selectedItem.Shell != null
                    && (selectedItem.Name.EndsIgnoreCase(".max")
                    || selectedItem.Name.EndsIgnoreCase(".mat"));
                item = selectedItem;
                
                // The current folder is also returned so callers get a non-null result even when
                // no file is selected.
                node = shellList.CurrentNode;
                return node != null || item != null;
            }
            return false;

        }
    }


    /// <summary>
    /// Records selected Materials, Map or post-process folders, or selected renderable files, in
    /// the batch file list and forwards them to MaxScript for batch render and relink.
    /// </summary>
    internal class AddtoBatchRenderRelink : EditCommand
    {
        public AddtoBatchRenderRelink(Product.Plugin plugin, Control control) : base(plugin, control)
        {
            Name = CommandNames.AddtoBatchRenderRelink;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            // Minus one is used as an "unknown category" marker; only the tree path replaces it
            // with the tree's type, since the list path classifies each file later.
            Prinotix.Configuration.AssetCategory category = (Prinotix.Configuration.AssetCategory)(-1);
            List<string> filesToSend = new List<string>();

            if (Subject is TreeviewAsset)
            {
                if (!GetTreeNodes(out List<ShellTreeNode> selectedNodes)) return;
                category = TargetTree.Type;

                foreach (ShellTreeNode node in selectedNodes)
                {
                    // A catalog is expanded so its child folders exist, and its top subfolders are
                    // queued instead of the catalog itself.
                    if (node is Catalog)
                    {
                        node.Expand();

                        List<ShellTreeNode> subFolders = new List<ShellTreeNode>();
                        SearchTree.GetNodeTopSubfolders(node, subFolders);
                        filesToSend.AddRange(subFolders.Select(folder => folder.Name));
                        continue;
                    }

                    // Non-catalog nodes are skipped without a shell object; otherwise their
                    // parsing name is queued.
                    if (node == null || node.NodeShell == null) continue;
                    filesToSend.Add(node.NodeShell.ParsingName);
                }
            }

            else if (Subject is ShellListView shellList)
            {
                foreach (ListItemBase item in shellList.SelectedShellItems)
                {
                    // Material items are never queued from a shell list, even if they are
                    // renderable.
                    if (item is MaterialListItem) continue;
                    if (RenderThumbnail.IsRenderableItem(item)) filesToSend.Add(item.Name);
                }
            }

            if (filesToSend.Count == 0) return;
            // Duplicates are removed case-insensitively, so C:\Maps\a.jpg and c:\maps\A.JPG are
            // sent once, keeping the first spelling.
            filesToSend = filesToSend.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            AddFilestoBatch(Subject, filesToSend, category);
            // The INI list is written before MaxScript is notified, so the handler can read the
            // updated list.
            MaxScript.OnAddtoBatchRenderRelink(Subject, filesToSend);
        }

        /// <summary>
        /// Collects the target tree's selected nodes, excluding nulls and SceneMaterialFolder
        /// nodes; returns true only when the tree type is supported and at least one node remains.
        /// </summary>
        private bool GetTreeNodes(out List<ShellTreeNode> selectedNodes)
        {
            selectedNodes = null;
            // Nothing is collected while a node label is being edited.
            if (Subject is TreeviewAsset && LabelEdit == false)
            {
                TreeCommandTarget targetNode = Target;
                TreeviewAsset targetTree = targetNode?.Tree as TreeviewAsset;
                if (targetTree == null) return false;
                selectedNodes = targetNode.Nodes.ToList();
                selectedNodes.RemoveAll(node => node == null || node is SceneMaterialFolder);

                // Materials, Map and POST_PROCESS trees leave Visible untouched; any other type
                // hides the command.
                switch (targetTree.Type)
                {
                    case Prinotix.Configuration.AssetCategory.Materials:
                    case Prinotix.Configuration.AssetCategory.Map:
                    case Prinotix.Configuration.AssetCategory.POST_PROCESS:
                        break;

                    default:
                        Visible = false;
                        break;
                }
                // Visible also reflects what UpdateState set earlier, so a hidden command yields
                // false here even for a supported tree.
                return Visible && selectedNodes?.Count > 0;
            }
            return false;
        }


        /// <summary>
        /// The command exists only when the plugin's batch config file is on disk; every branch
        /// below first depends on that check.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            string batchConfig = PluginContext.Paths.GetBatchConfigFile(PluginContext.Plugin);
            Visible = FileEx.Exists(batchConfig);
            if (!Visible)
            {
                Enabled = false;
                return;
            }
            ShellListView shellList = Subject as ShellListView;
            if (shellList != null)
            {
                // In shell lists it is limited to Map trees, and enabled when at least one
                // selected item passes the Map filter and is renderable.
                Visible = shellList.TreeView != null && shellList.TreeView.Type == Prinotix.Configuration.AssetCategory.Map;
                if (!Visible)
                {
                    Enabled = false;
                    return;
                }
                bool validSelectedItemsCount =
                    shellList.SelectedShellItems.Count(itm =>
                    ItemsFilter.FilterItem(Prinotix.Configuration.AssetCategory.Map, itm)
                    && RenderThumbnail.IsRenderableItem(itm)
                    ) > 0;
                Enabled = validSelectedItemsCount;
                return;
            }

            if (Subject is TreeviewAsset)
            {
                TreeviewAsset treeView = TargetTree;
                // Trees must be of type Materials or Map as tested by HasAnyEnum; other trees hide
                // and disable the command.
                if (treeView == null || !treeView.Type.HasAnyEnum(Prinotix.Configuration.AssetCategory.Materials, Prinotix.Configuration.AssetCategory.Map))
                {
                    Enabled = false;
                    Visible = false;
                    return;
                }
                // Enabled needs both selected nodes and a still-visible command after GetTreeNodes
                // may have hidden it.
                Enabled = GetTreeNodes(out List<ShellTreeNode> nodes) && Visible;
            }

        }



        /// <summary>
        /// Appends each file as a key under a "&lt;category&gt;Folders" section of the batch list
        /// file, e.g. "MapFolders" for Map or "POST_PROCESSFolders" for POST_PROCESS.
        /// </summary>
        private void AddFilestoBatch(Control sender, IEnumerable<string> files, Prinotix.Configuration.AssetCategory type)
        {
            // The list file sits in the same folder as the plugin's batch config, named by the
            // BatchFilesList resource.
            string batchFileListPath = System.IO.Path.Combine(
                        AssetPath.GetDirectoryName(PluginContext.Paths.GetBatchConfigFile(PluginContext.Plugin)),
                        Resources.Properties.Resources.BatchFilesList);

            if (sender is TreeviewAsset)
            {
                foreach (string file in files)
                {
                    // Tree entries all go under the section of the tree's single category.
                    IniSettings.SetIniSetting(batchFileListPath, type.ToString() + "Folders", file, true, false);
                }
            }

            else if (sender is ShellListView)
            {
                foreach (string file in files)
                {
                    Prinotix.Configuration.AssetCategory fileType = (Prinotix.Configuration.AssetCategory)(-1);

                    // List entries are classified one by one, Map first and POST_PROCESS second,
                    // so a file matching both filters is filed as Map.
                    if (ItemsFilter.FilterItem(Prinotix.Configuration.AssetCategory.Map, file))
                    {
                        fileType = Prinotix.Configuration.AssetCategory.Map;
                    }
                    else if (ItemsFilter.FilterItem(Prinotix.Configuration.AssetCategory.POST_PROCESS, file))
                    {
                        fileType = Prinotix.Configuration.AssetCategory.POST_PROCESS;
                    }

                    // Files matching neither filter keep the minus-one marker and are left out of
                    // the list file.
                    if (fileType == (Prinotix.Configuration.AssetCategory)(-1)) continue;
                    IniSettings.SetIniSetting(batchFileListPath, fileType.ToString() + "Folders", file, true, false);
                }
            }
        }

    }
}
