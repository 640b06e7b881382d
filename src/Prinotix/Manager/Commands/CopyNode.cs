namespace Prinotix.Manager.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    using Prinotix.Forms.ShellControls;
    using Prinotix.IO;
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.ShellControls;
    using Prinotix.Proxy;

    /// <summary>
    /// Represents a command for nodes copying in the passed MaterialTreeView.
    /// </summary>
    public class CopyNode : TreeViewCommand
    {
        // Temporary diagnostics: describe the processes that hold open and own the Windows clipboard.
        [DllImport("user32.dll")]
        private static extern IntPtr GetOpenClipboardWindow();

        /// <summary>
        /// These user32 calls return a window handle, or zero when the clipboard is not open or has
        /// no owner.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetClipboardOwner();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyNode"/> class.
        /// </summary>
        /// <param name="plugin">The parent plugin instance.</param>
        /// <param name="treeView">A treeView on which command will be invoked.</param>
        /// <param name="name">The unique command name.</param>
        public CopyNode(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.Copy)
            : base(plugin, treeView, name)
        {
            this.Caption = Resources.Common_Copy;
            this.ShortcutKeys = Keys.Control | Keys.C;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Executes the node category copy process.
        /// </summary>
        public override void Execute()
        {
            // The state is refreshed before running, because a shortcut key can fire while the
            // cached Enabled value is out of date.
            UpdateState();
            if (!this.Enabled)
            {
                return;
            }

            this.Execute(true);
        }

        /// <summary>
        /// Updates the status of the command according current context.
        /// </summary>
        /// <param name="fastLook">true to perform a quick update. (see longer lookup in SeacrchCategoryMaxLibraries() )</param>
        public override void UpdateState(bool fastLook = false)
        {
            base.UpdateState(fastLook);
            if (!this.Enabled)
            {
                return;
            }

            // Without a ListView the command is hidden as well as disabled, not just greyed out.
            if (this.TreeView.ListView == null)
            {
                this.Enabled = this.Visible = false;
                return;
            }

            this.Visible = true;

            List<ShellTreeNode> nodesToCopy = this.GetNodesForCopy();
            this.Enabled = nodesToCopy.Count > 0;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Gets the Nodes To Copy from the specified source.
        /// </summary>
        /// <returns>The The filtered list of nodes to copy.</returns>
        protected List<ShellTreeNode> GetNodesForCopy()
        {
            List<ShellTreeNode> selNodes = this.GetProcessedTreeNodes();
            // Null entries, scene material folders and Recent nodes are never copied, so they also
            // do not count toward enabling the command.
            selNodes.RemoveAll(node => node == null || node is SceneMaterialFolder || node is RecentAssets);
            return selNodes;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the drag data from the specified nodes.
        /// </summary>
        /// <param name="selNodes">The list of selected nodes to drag.</param>
        /// <param name="dataObject">The extended data from dragging.</param>
        /// <param name="clipBoardDataObject">The extended data for the clipboard.</param>
        private static void GetDataObjects(List<ShellTreeNode> selNodes, out DataObject dataObject, out DataObject clipBoardDataObject)
        {
            dataObject = null;
            clipBoardDataObject = null;

            dataObject = new DataObject();
            dataObject.SetData(typeof(DragData), new DragData(selNodes, null, true));

            GetNodeNames(selNodes, out List<string> nodesNames, out List<string> nodesTextNamesList);

            // FileDrop is set only when at least one node has a rooted path. Catalog-only
            // selections get text alone, and if there are no names at all clipboardBoardDataObject
            // stays null.
            if (nodesNames.Count > 0)
            {
                // Both lists are capped at 1000 entries to bound the clipboard payload. For
                // example, 1500 selected files put only the first 1000 paths on the clipboard.
                string nodesStr = string.Join(Environment.NewLine, nodesTextNamesList.Take(1000).ToArray());
                dataObject.SetData(DataFormats.Text, nodesStr);

                clipBoardDataObject = new DataObject();
                clipBoardDataObject.SetData(DataFormats.FileDrop, nodesNames.Take(1000).ToArray());
                clipBoardDataObject.SetData(DataFormats.Text, nodesStr);
            }
            else if (nodesTextNamesList.Count > 0)
            {
                string nodesStr = string.Join(Environment.NewLine, nodesTextNamesList.Take(1000).ToArray());
                dataObject.SetData(DataFormats.Text, nodesStr);

                clipBoardDataObject = new DataObject();
                clipBoardDataObject.SetData(DataFormats.Text, nodesStr);
            }
        }

        /// <summary>
        /// Gets the node names from specified nodes list.
        /// </summary>
        /// <param name="selNodes">The collection of selected nodes.</param>
        /// <param name="nodesTextNamesList">The list of file paths.</param>
        /// <param name="nodesNames">The list of nodes names.</param>
        private static void GetNodeNames(List<ShellTreeNode> selNodes, out List<string> nodesNames, out List<string> nodesTextNamesList)
        {
            nodesNames = new List<string>();
            nodesTextNamesList = new List<string>();

            foreach (ShellTreeNode node in selNodes)
            {
                if (AssetPath.IsPathRooted(node.Name))
                {
                    nodesNames.Add(node.Name);
                    nodesTextNamesList.Add(node.Name);
                }
                else if (node is Catalog cat)
                {
                    // SLC pick
                    if (cat.TreeView != null)
                    {
                        // A catalog contributes only its tree path as text, never a file path, and
                        // only while it is still attached to a tree.
                        nodesTextNamesList.Add(node.FullPath);
                    }
                }
            }
        }

        // Describes who is holding the Windows clipboard open: process name + pid (+ hwnd).
        private static string DiagDescribeClipboardWindow(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                return "none";
            }

            // If the window has gone, pid may be 0 and GetProcessById throws, which the catch
            // turns into a text description.
            GetWindowThreadProcessId(hWnd, out uint pid);
            try
            {
                using (Process proc = Process.GetProcessById((int)pid))
                {
                    return $"{proc.ProcessName} (pid={pid}, hwnd=0x{hWnd.ToInt64():X})";
                }
            }
            catch (Exception ex)
            {
                return $"pid={pid}, hwnd=0x{hWnd.ToInt64():X}, process unavailable: {ex.GetType().Name}";
            }
        }

        // Temporary diagnostics for the 3ds Max startup clipboard race.
        // Capture the clipboard holder and bridge file info only for a failed copy.
        private static void DiagLogClipboardFailure(string step, long elapsedMs, int nodeCount, DataObject clipboardData, Exception ex)
        {
            // The diagnostics are wrapped in their own try so that a failure while logging cannot
            // replace the original clipboard error.
            try
            {
                string[] fileDrop = clipboardData.GetData(DataFormats.FileDrop) as string[];
                Proxy.Logging.Instance.Error(ex,
                    $"[DIAG] [CopyNode] clipboard failed: step={step}, elapsedMs={elapsedMs}, " +
                    $"type={ex.GetType().FullName}, hresult=0x{ex.HResult:X8}, message={ex.Message}, " +
                    $"nodes={nodeCount}, paths={fileDrop?.Length ?? 0}, " +
                    $"pathChars={fileDrop?.Sum(p => p.Length) ?? 0}, " +
                    $"apartment={Thread.CurrentThread.GetApartmentState()}, " +
                    $"openedBy={DiagDescribeClipboardWindow(GetOpenClipboardWindow())}, " +
                    $"owner={DiagDescribeClipboardWindow(GetClipboardOwner())}");
            }
            catch (Exception diagEx)
            {
                Proxy.Logging.Instance.Error(diagEx, "[DIAG] [CopyNode] clipboard diagnostics failed");
            }
        }

        /// <summary>
        /// Executes the node copy or cut process.
        /// </summary>
        /// <param name="copyEffect">The method type: true to copy node, otherwise false.</param>
        protected void Execute(bool copyEffect)
        {
            List<ShellTreeNode> selNodes = this.GetNodesForCopy();
            bool containsAssetsFromMXPack = false;

            // The ref flag is set when the selection includes assets that cannot be copied
            // together with their subfolders.
            selNodes = GetOptimizedDirs(selNodes, ref containsAssetsFromMXPack);

            DataObject dataObject = new DataObject();
            DataObject clipboardData = new DataObject();

            if (containsAssetsFromMXPack)
            {
                MessageBox.Show(this.MainForm, Resources.TreeViewCommands_CannotCopyCutSubfoldersMessage, this.Caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                // Copy only filenames without any information.
                selNodes = GetNodesForCopy();

                GetNodeNames(selNodes, out List<string> nodesNames, out List<string> nodesTextNamesList);

                if (nodesTextNamesList.Count > 0)
                {
                    string nodesStr = string.Join(Environment.NewLine, nodesTextNamesList.Take(1000).ToArray());
                    dataObject.SetData(DataFormats.Text, nodesStr);

                    clipboardData.SetData(DataFormats.Text, nodesStr);
                    try
                    {
                        Clipboard.Clear();
                        Clipboard.SetDataObject(clipboardData, true);
                    }
                    catch (Exception ex)
                    {
                        Proxy.Logging.Instance.Error(ex, "[CopyNode] clipboard failed");
                    }
                }

                return;
            }

            if (selNodes.Count == 0)
            {
                return;
            }

            // Check the same type.
            Type firstNodeType = selNodes.First().GetType();
            // IsInstanceOfType also accepts subclasses of the first node's type, so mixed derived
            // types can pass this check when the first node is the base type.
            if (!selNodes.All(n => firstNodeType.IsInstanceOfType(n)))
            {
                MessageBox.Show(
                    this.MainForm,
                    Resources.TreeViewCommands_CannotCopyCutDifferentTypesMessage,
                    this.Caption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }

            GetDataObjects(selNodes, out dataObject, out clipboardData);

            // Update clipboard.
            MemoryStream dropEffectStream = DragDropData.GetDropEffectStream(copyEffect);

            // Temporary diagnostics for the 3ds Max startup clipboard race.
            string diagStep = "Clear";
            var diagStopwatch = Stopwatch.StartNew();

            if (clipboardData != null)
            {
                try
                {
                    // Fix for 3ds Max bug: https://forums.autodesk.com/t5/3ds-max-programming-forum/anyone-see-this-error-error-setting-clipboard-failed-0x800401d0/td-p/7593249
                    // Summary: IsClipboardFormatAvailable returns false for Qt application until an external application (Notepad, ect.) opens the clipboard.
                    // We need to clear and then set the clipboard to make IsClipboardFormatAvailable return true in both 3ds Max 2019 and 2020 versions.
                    Clipboard.Clear();
                    diagStep = "SetData";
                    // The drop effect is set only after Clear, because it tells the shell whether
                    // the paste is a copy or a move.
                    clipboardData.SetData("Preferred DropEffect", dropEffectStream);

                    diagStep = "SetDataObject";
                    // Passing true keeps the data on the clipboard after this process exits.
                    Clipboard.SetDataObject(clipboardData, true);
                }
                catch (Exception ex)
                {
                    DiagLogClipboardFailure(diagStep, diagStopwatch.ElapsedMilliseconds, selNodes.Count, clipboardData, ex);
                    MessageBox.Show(Resources.TreeViewCommands_CannotCopyTooManyFilesMessage);

                    // After a clipboard failure the in-app DataObject is still set further down,
                    // so paste inside the app keeps working.
                    clipboardData = null;
                }
            }

            // GetDataObjects always creates dataObject, so in practice this return is taken only
            // if that behaviour changes.
            if (dataObject == null)
            {
                return;
            }

            dataObject.SetData("Preferred DropEffect", dropEffectStream);
            Manager.PluginContext.DataObject = dataObject;

            Manager.PluginContext.DataObject.SetData("Preferred DropEffect", dropEffectStream);
        }

        #endregion
    }
}
