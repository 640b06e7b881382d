/*
 * Provides the menu commands that act on whichever control they were built for: an asset tree, a
 * shell list, an asset list or a Max tree list. The abstract EditCommand works out the focused
 * folder and the current selection, and each subclass sets Enabled and Visible in UpdateState and
 * does its work in Execute. Every Execute shown calls UpdateState first and returns when the
 * command is disabled. Focus is held in one static field that SetFocusedNode updates and every
 * instance reads. BrowseInWindowsExplorer turns the selection into Explorer arguments, and
 * OpeninMaterialMapBrowser hands a material library or a .max/.mat file to MaxScript, subject to
 * an ini switch that is read once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets.Properties;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using B = System.Byte;
using D = System.Double;
using F = System.Single;
using I = System.Int32;
using L = System.Linq;
using U = System.UInt32;


namespace Prinotix.Manager.Commands
{
    using System.Diagnostics;
    using System.IO;

    using Prinotix.IO;
    using Prinotix.IO.Shell;

    using MaxManager;

    using Classes.Extensions;
    using Forms;
    using MaxOps.Max;
    using Operations;

    public abstract class EditCommand : AbstractCommand
    {
        /// <summary>
        /// Shared by every EditCommand instance; holds the last object passed to SetFocusedNode,
        /// which the code treats as a FolderBase, a TreeNode or a TreeView.
        /// </summary>
        private static object _node;
        
        public virtual Control Subject { get; set; }
        /// <summary>
        /// Looks up the hosting form from Subject on first use and caches it in _form; while
        /// Subject is null or its form is not a MainFormBase, null is returned and the lookup is
        /// tried again next time.
        /// </summary>
        protected MainFormBase MainForm {
            get
            {
                if (_form == null && Subject != null)
                {
                    _form = Subject.FindForm () as MainFormBase;
                }
                return _form;
            }
        }

        private MainFormBase _form;

        /// <summary>
        /// A FolderBase in _node is returned whatever Subject is. Otherwise the tree is Subject
        /// itself or a ShellListView's TreeView, and the result is that tree's SelectedNode when it
        /// is a FolderBase, or null when there is no tree.
        /// </summary>
        private FolderBase Node {
            get 
            {
                var folderBase = _node as FolderBase;
                if (folderBase != null)
                {
                    return folderBase;
                }
                
                var treeViewBase = Subject as TreeViewBase;
                if (treeViewBase == null)
                {
                    var shellListView = Subject as ShellListView;
                    if (shellListView != null)
                    {
                        treeViewBase = shellListView.TreeView;
                    }
                }
                if (treeViewBase == null)
                {
                    return null;
                }
                // A TreeView stored as the focus yields no folder, even when the tree has a
                // selected node.
                if (_node is TreeView)
                {
                    return null;
                }
                return treeViewBase.SelectedNode as FolderBase;
            }
        }

        protected FolderBase GetFocusedNode()
        {
            return Node;
        }

        /// <summary>
        /// Storing a value equal to the current one does nothing. When the old focus is a TreeNode,
        /// its row is invalidated so it repaints without the focus mark; Rectangle.Inflate by the
        /// tree's width on both sides covers the whole row, e.g. bounds x=20, width=100 on a
        /// 300-wide tree become x=-280, width=700.
        /// </summary>
        internal static void SetFocusedNode(object node)
        {
            if(object.Equals(_node, node))
            {
                return;
            }

            var selectedNode = _node as TreeNode;
            if ((selectedNode != null) && (selectedNode.TreeView != null))
            {
                if (selectedNode.TreeView.IsDisposed)
                {
                    _node = null;
                }
                else
                {
                    selectedNode.TreeView.Invalidate(Rectangle.Inflate(selectedNode.Bounds, selectedNode.TreeView.Width, 0));
                }
            }

            _node = node;
        }

        /// <summary>
        /// Name defaults to Unknown; the subclasses shown overwrite it in their own constructors.
        /// </summary>
        protected EditCommand(Prinotix.Product.Plugin plugin, Control control, CommandNames name = CommandNames.Unknown)
            :base(plugin)
        {
            Subject = control;
            Name = name;
        }

        /// <summary>
        /// True only for a TreeView or ListView subject whose LabelEdit is set; any other subject
        /// gives false.
        /// </summary>
        private bool LabelEdit
        {
            get
            {
                if (Subject is TreeView)
                {
                    return ((TreeView) Subject).LabelEdit;
                }
                return Subject is ListView && ((ListView) Subject).LabelEdit;
            }
        }

        /// <summary>
        /// Reports false whenever label editing is on. A TreeviewAsset subject supplies the focused
        /// folder, and a ListView supplies its first selected item plus, for a ShellListView, its
        /// current folder. The result is true when either out value was found.
        /// </summary>
        protected virtual bool HasSelection
            (out ShellTreeNode node, out ListViewItem item)
        {
            node = null;
            item = null;
            if(LabelEdit)
            {
                return false;
            }
            if (Subject is TreeviewAsset)
            {
                var tree = (TreeviewAsset) Subject;
                node = GetFocusedNode();
                // node keeps the value already assigned even though false is returned here.
                if (tree.LabelEdit)
                {
                    return false;
                }
            }
            else if (Subject is ListView)
            {
                var lv = (ListView) Subject;
                if (lv.SelectedIndices.Count > 0)
                {
                    item = lv.GetSelectedItem(0);
                    if (Subject is ShellListView)
                    {
                        node = ((ShellListView) Subject).CurrentNode;
                    }
                }
            }
                       
            return node != null || item != null;
        }

        
        /// <summary>
        /// Enabled follows HasSelection; the out values are not used.
        /// </summary>
        public override void UpdateState()
        {
            ShellTreeNode node;
            ListViewItem item;
            Enabled = HasSelection(out node, out item);
        }
    }

    public class BrowseInWindowsExplorer : EditCommand
    {
        public BrowseInWindowsExplorer(Prinotix.Product.Plugin plugin, Control control)
            : base(plugin, control)
        {
            Name = CommandNames.BrowseExplorer;
        }

        /// <summary>
        /// Uses the first non-empty value in this order: a process argument string, then a parent
        /// directory with file names, then file names alone.
        /// </summary>
        public override void Execute()
        {
            UpdateState();
            if(!Enabled)
            {
                return;
            }

            var arg = GetArguments();
            
            if (!arg.IsInit)
                return;
            
            try
            {
                if (!string.IsNullOrEmpty(arg.ProcessArguments))
                {
                    // An existing directory is opened through the shell; anything else, such as
                    // the "/e, /select" string, is passed to explorer.exe as its command line.
                    if (Directory.Exists(arg.ProcessArguments))
                    {
                        Process.Start(arg.ProcessArguments);
                    }
                    else
                    {
                        // explorer.exe is taken from the parent of the system directory, e.g.
                        // C:\Windows\System32 gives C:\Windows\explorer.exe.
                        var explorer = AssetPath.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                        Process.Start(new ProcessStartInfo {FileName = explorer, Arguments = arg.ProcessArguments});
                    }
                }
                else if (!string.IsNullOrEmpty(arg.ParentDirectory))
                {
                    ShowSelectedInExplorer.FilesOrFolders(arg.ParentDirectory, arg.FileNames);
                }
                else if (arg.FileNames != null && arg.FileNames.Length > 0)
                {
                    ShowSelectedInExplorer.FilesOrFolders(arg.FileNames);
                }
            }
            catch (Exception ex)
            {
                // Any failure to start Explorer is shown in a message box owned by Subject and is
                // not rethrown.
                MessageBox.Show(Subject, ex.Message, Caption);
            }
        }

        /// <summary>
        /// IsInit is set only once one of the other fields has been filled, and Execute does
        /// nothing without it.
        /// </summary>
        private struct Arguments
        {
            public string ProcessArguments;
            public string ParentDirectory;
            public string[] FileNames;
            public bool IsInit;

            /// <summary>
            /// Keeps only the name part of each path, e.g. "D:\maps\wood.jpg" becomes "wood.jpg".
            /// </summary>
            public void SetFileNames(string[] fileNames)
            {
                FileNames = fileNames.Select(file => Path.GetFileName(file)).ToArray();
            } 
        }

        /// <summary>
        /// Visible and Enabled come from the side effects of GetArguments rather than from
        /// HasSelection.
        /// </summary>
        public override void UpdateState()
        {
            GetArguments();
        }

        /// <summary>
        /// Builds the arguments for the subject's type and sets Visible and Enabled along the way.
        /// A subject of none of the four types leaves Visible unchanged and sets Enabled to false.
        /// </summary>
        private Arguments GetArguments()
        {
            var arg = new Arguments();
            ShellTreeNode node;
            if (Subject is TreeviewAsset)
            {
                node = GetFocusedNode();
                Visible = true;
                // A node with no shell object stays visible but disabled, and no node at all hides
                // the command.
                if ((node == null) || (node.NodeShell == null))
                {
                    Visible = node != null;
                    Enabled = false;
                    return arg;
                }
                // A material library is opened with /e, /select so Explorer highlights the file in
                // its folder, e.g. /e, /select, "D:\libs\metal.mat"; any other folder is opened by
                // its own path.
                if (node is MaterialLibrary)
                {
                    arg.ProcessArguments = string.Format("/e, /select, \"{0}\"", node.NodeShell.ParsingName);
                }
                else
                {
                    arg.ProcessArguments = node.NodeShell.ParsingName;
                }
                arg.IsInit = true;
            }
            else if (Subject is MaxTreeListView)
            {
                var treeListView = (MaxTreeListView) Subject;
                var selection = treeListView.SelectedNode;
                Visible = true;
                // A missing selection or file, an unresolved path or a NotFound status keeps the
                // command visible but disabled.
                if(selection == null || selection.File == null ||
                    string.IsNullOrEmpty(selection.File.ResolvedFile) ||
                    selection.File.FileStatus == Status.NotFound)
                {
                    Enabled = false;
                    return arg;
                }
                arg.ProcessArguments = string.Format("/e, /select, \"{0}\"", selection.File.ResolvedFile);
                arg.IsInit = true;
            }
            else if (Subject is ShellListView)
            {
                var list = (ShellListView) Subject;
                node = list.CurrentNode;
                var viewTypeNode = list.TreeView;
                // Hidden on a material tree, with no tree, or with no current folder; that early
                // return leaves Enabled at its previous value.
                Visible = viewTypeNode != null && viewTypeNode.Type != TreeViewType.Material && node != null;
                if (!Visible)
                {
                    return default(Arguments);
                }
                
                // Selected items become full parsing names in FileNames; with nothing selected,
                // the current folder is opened instead.
                if (list.SelectedIndices.Count > 0)
                {
                    List<ListItemBase> fileList = list.SelectedShellItems;
                    fileList.RemoveAll( item => item.Shell == null);
                    if(fileList.Count == 0)
                    {
                        return arg;
                    }
                    List<string> fileNames = fileList.Select(item => item.Shell.ParsingName).ToList();
                    
                    if(fileNames.Count == 0)
                    {
                        return arg;
                    }

                    arg.FileNames = fileNames.ToArray();                    
                    arg.IsInit = true;
                }
                else if (node != null && node.NodeShell != null)
                {
                    arg.ProcessArguments = node.NodeShell.ParsingName;
                    arg.IsInit = true;
                }
            }
            else if (Subject is AssetListView)
            {
                var list = (AssetListView)Subject;
                Visible = true;
                if (list.SelectedIndices.Count > 0)
                {
                    var fileList = list.SelectedShellItems.Cast<AssetListItem>().ToList();
                    // Only assets whose AssetFile allows copying are kept, and their resolved
                    // paths are used.
                    fileList.RemoveAll(item => item == null || !item.AssetFile.CanCopy);
                    if (fileList.Count == 0)
                    {
                        return arg;
                    }
                    List<string> fileNames = fileList.Select(item => item.AssetFile.ResolvedFile).ToList();
                    
                    if (fileNames.Count == 0)
                    {
                        return arg;
                    }

                    arg.FileNames = fileNames.ToArray();                    
                    arg.IsInit = true;
                }
                
            }
            // Enabled is true exactly when one of the branches above produced usable arguments.
            Enabled = arg.IsInit;
            return arg;
        }

        

    }

    public class WindowsExplorerMenu : BrowseInWindowsExplorer
    {

        public WindowsExplorerMenu (Prinotix.Product.Plugin plugin, Control control)
            : base(plugin, control)
        {
            Name = CommandNames.WindowsExplorerMenu;
        }
        
        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

        }
        
        /// <summary>
        /// Beyond the base checks, a ShellListView must have selected items, so the folder-only
        /// case is disabled.
        /// </summary>
        public override void UpdateState()
        {
            base.UpdateState();
            if(!Enabled)
            {
                return;
            }
            
            var list = Subject as ShellListView;
            
            if (list != null && list.SelectedIndices.Count == 0)
            {
                Enabled = false;
            }
        }
    }

    public sealed class OpeninMaterialMapBrowser : EditCommand
    {
        /// <summary>
        /// Caches the ini switch on the first UpdateState for the life of the instance; true hides
        /// and disables the command.
        /// </summary>
        private bool? globalDisable;

        public OpeninMaterialMapBrowser (Prinotix.Product.Plugin plugin, Control control)
            : base(plugin, control)
        {
            Name = CommandNames.OpeninMaterialMapBrowser;
        }
        
        public override void Execute()
        {
            UpdateState();
            if(!Enabled)
            {
                return;
            }

            ShellTreeNode node;
            ListViewItem item;
            // Called again only to fetch the node or item; the state it sets was already checked
            // above.
            HasSelection(out node, out item);

            
            

            if (Subject is TreeviewAsset && node != null)
            {
                MaxScript.OnOpeninMaterialMapBrowser(CommonProperties.Plugin, node);
            }
            else if (Subject is ShellListView && item != null)
            {
                MaxScript.OnOpeninMaterialMapBrowser(CommonProperties.Plugin, item);
            }
        }

        public override void UpdateState()
        {
            if (!globalDisable.HasValue)
            {
                // The command stays disabled unless the Interface section's
                // allowOpeninMaterialMapBrowser setting reads true; false is passed as the third
                // argument.
                globalDisable = !CommonProperties.IniSetting.GetSettings("Interface", "allowOpeninMaterialMapBrowser", false);
            }

            ShellTreeNode node;
            ListViewItem item;

            if (globalDisable == true) // if not permit in ini file
            {
                Enabled = Visible = false;
                return;
            }
            // Called for its side effects on Visible and Enabled; the return value is ignored.
            HasSelection(out node, out item);

            
        }

        /// <summary>
        /// Unlike the base, ignores label editing and sets Visible and Enabled itself. On a tree it
        /// is visible only for material trees and enabled for an IMaterialLibrary focus, and a
        /// MaterialLibrary must also be of Library type. On a shell list it needs the project
        /// manager product, a non-material tree and exactly one selected .max or .mat ShellListItem
        /// with a shell object.
        /// </summary>
        protected override bool HasSelection(out ShellTreeNode node, out ListViewItem item)
        {
            node = null;
            item = null;
            if (Subject is TreeviewAsset)
            {
                var tree = (TreeviewAsset)Subject;
                node = GetFocusedNode();
                Visible = tree.Type == TreeViewType.Material;
                Enabled = node is IMaterialLibrary;
                if (Enabled && node is MaterialLibrary)
                {
                    var matLib = (MaterialLibrary)node;
                    Enabled = matLib.Type == MaterialLibrary.MatLIbType.Library;
                }
            }
            else if (Subject is ShellListView)
            {
                if (!Prinotix.Product.IsProjectManager(CommonProperties.Plugin))
                {
                    Visible = Enabled = false;
                    return false;                    
                }
                var list = (ShellListView)Subject;
                Visible = list.TreeView != null && !(list.TreeView.Type == TreeViewType.Material);

                ShellListItem selection = null;

                // Two or more selected items leave selection null, so the command is disabled.
                if (list.SelectedIndices.Count == 1)
                {
                   selection = list.GetSelectedItem(0) as ShellListItem;
                }

                Enabled = selection != null && selection.Shell != null &&
                          (selection.Name.EndsIgnoreCase(".max") ||
                           selection.Name.EndsIgnoreCase(".mat"));
                item = selection;
            }
            // On a tree this is true whenever a folder has focus, even when Enabled was set to
            // false above.
            return node != null || item != null;
        }
    }
}
