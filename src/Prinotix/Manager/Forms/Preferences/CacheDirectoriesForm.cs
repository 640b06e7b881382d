/*
 * Shows two lists of folders and lets the user edit the second, the custom folders kept in the
 * directoriescache table. Load fills both trees: default folders come from the catalog paths of
 * the TreeDataBase, custom ones from a query on directoriescache, checked against the disk. Add
 * and Remove change the custom tree at once but only record each change in _newPaths or
 * _removePaths, and FormClosing turns those two lists into SQL. Load also fills _defaultPaths and
 * _customPaths, and Add filters each pick against them, so Load has to run before Add is used. A
 * context menu on either tree opens the selected folders in Explorer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;

namespace Prinotix.Manager.Forms.Preferences
{
    using Prinotix.Manager.Localization.Properties;
    using Tables = VelroRen.Core.Types.Tables;
    /// <summary>
    /// The TreeDataBase passed to the constructor is the only data source; it supplies catalog
    /// paths in Load and the SQL connector in Load and FormClosing.
    /// </summary>
    public sealed class CacheDirectoriesForm : MetroForm
    {
        #region Variables

        /// <summary>
        /// Set once in the constructor and used for both reading and writing.
        /// </summary>
        private readonly TreeDataBase _dataBase;
        /// <summary>
        /// Null until Load runs. Holds the unreduced catalog path list, subfolders included, so
        /// filtering in the Add handler covers every catalog path.
        /// </summary>
        private List<string> _defaultPaths;
        /// <summary>
        /// Every custom path that exists on disk, subfolders included, while the tree shows only
        /// the top-level ones. Add and Remove keep it in step with the tree.
        /// </summary>
        private List<string> _customPaths;
        /// <summary>
        /// Folders added in this session, inserted or re-flagged as flag 1 when the form closes.
        /// </summary>
        private readonly List<string> _newPaths;
        /// <summary>
        /// Folders removed in this session, flagged 2 when the form closes.
        /// </summary>
        private readonly List<string> _removePaths;

        /// <summary>
        /// Owns the context menu, which is built with this container, and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.GroupBox groupBox1;
        private Prinotix.Forms.Button buttonClose;
        private Prinotix.Forms.GroupBox groupBox2;
        private Prinotix.Forms.Button buttonRemoveDirectories;
        private Prinotix.Forms.Button buttonAddDirectories;
        private Prinotix.Forms.ShellControls.ShellTreeView treeViewDefaultDirectories;
        private Prinotix.Forms.ShellControls.ShellTreeView treeViewCustomDirectories;
        private Prinotix.Forms.Label label1;
        private Prinotix.Forms.ContextMenuStripEx contextMenuStripEx1;
        private System.Windows.Forms.ToolStripMenuItem exploreToolStripMenuItem;

        #endregion

        #region Constructors

        public CacheDirectoriesForm(TreeDataBase dataBase)
        {
            _dataBase = dataBase;
            // Must come first: ColorTheme, the event subscriptions and ApplyLocalization all use
            // controls created here.
            InitializeComponent();
            ShowIcon = false;
            // Created here rather than in Load because the Add and Remove handlers and FormClosing
            // use these lists.
            _newPaths = new List<string>();
            _removePaths = new List<string>();
            ColorTheme.SetColor(this, false);
            Load += CacheDirectoriesForm_Load;
            FormClosing += CacheDirectoriesForm_FormClosing;
            treeViewDefaultDirectories.BeforeExpand += TreeView_BeforeExpand;
            treeViewCustomDirectories.BeforeExpand += TreeView_BeforeExpand;
            // Runs after InitializeComponent so the resource strings replace the English texts set
            // by the designer.
            ApplyLocalization();
        }

        #endregion

        private void ApplyLocalization()
        {
            Text = Resources.CacheDirectories_Title;
            groupBox1.Text = Resources.CacheDirectories_DefaultDirectories;
            groupBox2.Text = Resources.CacheDirectories_CustomDirectories;
            buttonClose.Text = Resources.Common_Close;
            buttonRemoveDirectories.Text = Resources.Common_Remove;
            buttonAddDirectories.Text = Resources.Common_Add;
            exploreToolStripMenuItem.Text = Resources.CacheDirectories_Explore;
        }

        #region Methods

        /// <summary>
        /// Wired to both trees in InitializeComponent. Only right clicks are handled; they prepare
        /// the selection and then open the shared context menu.
        /// </summary>
        private void TreeView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (!(sender is ShellTreeView treeView))
                {
                    return;
                }
                // Null when the click lands on empty space in the tree.
                TreeNode node = treeView.GetNodeAt(e.X, e.Y);
                // An empty-space click with nothing selected gives the menu nothing to act on, so
                // it is not shown.
                if (treeView.SelectedNodes.Length == 0 && node == null)
                {
                    return;
                }
                // On a right-click with nothing selected, the clicked node becomes the selection,
                // so the menu acts on it.
                if (treeView.SelectedNodes.Length == 0)
                {
                    treeView.ClearSelectedNodes();
                    treeView.SelectedNode = node;
                    treeView.SelectedNodes = new[] { (ShellTreeNode)node };
                }
                // Right-clicking a node outside the current selection replaces the selection.
                // Right-clicking inside it keeps a multi-selection intact.
                if (node != null && !treeView.SelectedNodes.Contains(node))
                {
                    treeView.ClearSelectedNodes();
                    treeView.SelectedNode = node;
                    treeView.SelectedNodes = new[] { (ShellTreeNode)node };
                }
                // Showing the menu on this tree makes it the menu's SourceControl, which is how
                // the Explore handler finds the tree to use.
                contextMenuStripEx1.Show(treeView, e.Location);
            }
        }

        private void TreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Each node stands for one whole folder, so expanding it into subfolders is blocked.
            e.Cancel = true;
        }

        private void CacheDirectoriesForm_Load(object sender, EventArgs e)
        {
            // Kept whole in _defaultPaths; only the reduced set below goes into the tree.
            _defaultPaths = _dataBase.GetPaths(DbItemType.Catalog, 0, -1);
            // Only top-level folders are shown. Duplicates that differ only by letter case are
            // collapsed into one entry.
            IEnumerable<string> directories = _defaultPaths.RemoveSubDirectories().Distinct(StringComparer.OrdinalIgnoreCase);
            // One list builds the nodes for both trees; it is cleared after each AddRange.
            List<TreeNode> treeNodes = new List<TreeNode>();
            foreach (string directory in directories)
            {
                // Name carries the full path; the Remove and Explore handlers read node.Name.
                ShellTreeNode node = new ShellTreeNode(directory) { Name = directory };
                treeNodes.Add(node);
            }
            treeViewDefaultDirectories.Nodes.AddRange(treeNodes.ToArray());
            treeNodes.Clear();
            // Custom folders are directoriescache rows with no items, or rows flagged 1, always leaving out
            // rows flagged 2 (removed).
            string query = $"SELECT {Column.Path} FROM {Tables.directoriescache}" +
                           $"\r\n                                LEFT JOIN {Tables.directory} ON {Tables.directoriescache}.ID = {Tables.directory}.{Column.DirectoryDataId}" +
                           $"\r\n                                WHERE ({Tables.directory}.{Column.DirectoryDataId} IS NULL" +
                           $"\r\n                               OR {Column.CacheState}=1) AND {Column.CacheState}!=2";
            // Starts empty, so a missing db service or a null table leaves no custom folders
            // rather than a null list.
            _customPaths = new List<string>();
            // If GetDbService returns null, the ?. chain yields a null table; a using block
            // accepts null, so the null check below is what keeps the list empty.
            using (DataTable dataTable = _dataBase.GetDbService()?.DbConnector.GetTable(query))
            {
                if (dataTable != null)
                {
                    _customPaths = dataTable.AsEnumerable().Select(row => row.Field<string>(Column.Path)).ToList();
                }
            }
            // Paths that are malformed or no longer exist on disk are left out of both the tree
            // and the overlap checks.
            _customPaths.RemoveAll(path => !path.IsValidPath() || !Directory.Exists(path));
            foreach (string directory in _customPaths.RemoveSubDirectories().Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // A folder already listed among the defaults is not shown again under custom
                // folders.
                if (!_defaultPaths.Contains(directory, true))
                {
                    ShellTreeNode node = new ShellTreeNode(directory) { Name = directory };
                    treeNodes.Add(node);
                }
            }
            treeViewCustomDirectories.Nodes.AddRange(treeNodes.ToArray());
            treeNodes.Clear();
            // Sorting happens once, after both trees are filled; the order comes from NodeSorter.
            treeViewDefaultDirectories.TreeViewNodeSorter = new NodeSorter();
            treeViewDefaultDirectories.Sort();
            treeViewCustomDirectories.TreeViewNodeSorter = new NodeSorter();
            treeViewCustomDirectories.Sort();
        }

        private void buttonAddDirectories_Click(object sender, EventArgs e)
        {
            // The picks are read from FileNames, so more than one folder can come back.
            using (FolderBrowser folderBrowser = new FolderBrowser(string.Empty, true))
            {
                if (folderBrowser.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // A separate copy is filtered below, which leaves FileNames intact for the count
                // comparison at the end.
                List<string> directories = folderBrowser.FileNames.ToList();
                // Each pick is filtered against the default and custom folders before it joins
                // _customPaths, so the list never gains a folder already covered by one of them.
                RemoveSubDirectories(_defaultPaths, directories);
                RemoveSubDirectories(_customPaths, directories);
                // Goes into _customPaths even when empty, before the node and queue updates below.
                _customPaths.AddRange(directories);
                if (directories.Count > 0)
                {
                    List<TreeNode> treeNodes = new List<TreeNode>();
                    foreach (string directory in directories)
                    {
                        ShellTreeNode node = new ShellTreeNode(directory) { Name = directory };
                        treeNodes.Add(node);
                        // Adding a folder again cancels a removal that is still pending for it.
                        _removePaths.RemoveAll(dir => dir.EqualsIgnoreCase(directory));
                    }
                    treeViewCustomDirectories.Nodes.AddRange(treeNodes.ToArray());
                    treeNodes.Clear();
                    // Queued for the INSERT and flag-1 statements that run when the form closes.
                    _newPaths.AddRange(directories);
                }
                // A smaller count means some picks were dropped because they are already covered
                // by a default or custom folder.
                if (directories.Count != folderBrowser.FileNames.Length)
                {
                    MessageBox.Show(this, Resources.CacheDirectories_AlreadyIncludedMessage,
                        Resources.CacheDirectories_CacheCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void buttonRemoveDirectories_Click(object sender, EventArgs e)
        {
            // Only the custom tree is read, so default folders can never be removed. The loop runs
            // over this copy while nodes are taken out of the tree.
            ShellTreeNode[] nodes = treeViewCustomDirectories.SelectedNodes.ToArray();
            if (nodes.Length == 0)
            {
                MessageBox.Show(this, Resources.CacheDirectories_SelectToRemoveMessage, Resources.Common_Remove,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            foreach (ShellTreeNode node in nodes)
            {
                // List.Remove uses ordinal comparison and drops only the first equal entry;
                // subfolder entries of the same folder stay in _customPaths.
                _customPaths.Remove(node.Name);
                // Removing a folder that was added in this session only cancels its pending
                // insert. The folder is still queued in _removePaths.
                _newPaths.RemoveAll(dir => dir.EqualsIgnoreCase(node.Name));
                // Queued for the flag-2 update that runs when the form closes.
                _removePaths.AddUnique(node.Name, true);
                node.Remove();
            }
        }

        /// <summary>
        /// Drops every entry of directories2 that starts with a normalized entry of directories1.
        /// For example, with C:\A in directories1, both C:\A and C:\A\B are removed from
        /// directories2. Both lists get sorted as a side effect.
        /// </summary>
        private static void RemoveSubDirectories(IEnumerable<string> directories1, List<string> directories2)
        {
            // OrderBy builds a new list and rebinds the parameter, so the caller's first list
            // keeps its order.
            directories1 = directories1.OrderBy(x => x).ToList();
            // Sorts the caller's list in place. In the Add handler that list becomes the order in
            // which the new nodes are added.
            directories2.Sort();
            foreach (string dir1 in directories1)
            {
                // An exact match is removed too, because a string always starts with itself.
                directories2.RemoveAll(dir2 => dir2.NormalizeDir().StartsWith(dir1.NormalizeDir(), StringComparison.OrdinalIgnoreCase));
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which writes the pending changes. Closing from the title
            // bar takes the same path.
            Close();
        }

        private void CacheDirectoriesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Pending changes are written only here, on close. Removals are applied before
            // additions, so a folder removed and then added again ends up flagged as a cache
            // folder.
            SQLAbsConnector sqlConnector = _dataBase.GetDbService()?.DbConnector;
            // Without a connector the pending lists are discarded. The close is not cancelled, so
            // the form still closes.
            if (sqlConnector == null)
            {
                return;
            }
            List<DbParameter> parameters = new List<DbParameter>();
            // Gives each removed path its own parameter name. Two removals, for example, give
            // @path0 and @path1, and the WHERE clause becomes IN(@path0,@path1).
            int index = 0;
            // This guard keeps an empty IN() list out of the SQL when nothing was removed.
            if (_removePaths.Count > 0)
            {
                foreach (string path in _removePaths)
                {
                    parameters.Add(sqlConnector.GetDbParameter($"@path{index}", path));
                    index++;
                }
                string placeHolders = string.Join(",", parameters.Select(param => param.ParameterName));
                // Removed folders are flagged 2 rather than deleted, and the load query skips rows
                // flagged 2, so they stay hidden on the next open.
                string query = $"UPDATE {Tables.directoriescache} " +
                               $" SET {Column.CacheState}=2" +
                               $" WHERE {Column.Path} IN({placeHolders})";
                sqlConnector.UpdateTable(query, parameters, true, -1);
            }
            parameters.Clear();
            // Triggers stay off only for the insert loop and are switched back on after it. An
            // exception inside the loop would leave them off.
            sqlConnector.DisableTriggers = true;
            // Each added folder runs as its own two-statement batch with a single parameter.
            foreach (string path in _newPaths)
            {
                // The first statement inserts the path only if no matching row exists. The second
                // flags the row as a cache folder whether it was just inserted or was already
                // there.
                string query =
                    $"INSERT INTO {Tables.directoriescache}({Column.Path},{Column.CacheState})" +
                    $"\r\n                        SELECT @{Column.Path}, 1" +
                    $"\r\n                        WHERE NOT EXISTS(SELECT 1 FROM {Tables.directoriescache} WHERE {sqlConnector.GetLikeQuery(Column.Path, $"@{Column.Path}", true)});" +
                    $"\r\n                        Update {Tables.directoriescache} SET {Column.CacheState}=1 WHERE {sqlConnector.GetLikeQuery(Column.Path, $"@{Column.Path}", true)}";
                // One parameter serves both statements, because both refer to @Path.
                parameters = new List<DbParameter>(new[]
                {
                    sqlConnector.GetDbParameter($"@{Column.Path}", path)
                });
                sqlConnector.UpdateTable(query, parameters, true, -1);
            }
            sqlConnector.DisableTriggers = false;
        }

        private void exploreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the tree the menu was opened from. Without a selection, nothing is started.
            if (!(contextMenuStripEx1.SourceControl is ShellTreeView treeView) || treeView.SelectedNodes.Length == 0)
            {
                return;
            }
            // explorer.exe is looked up in the parent of the system directory.
            string explorerPath = AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
            // Starts one Explorer process for each selected node.
            foreach (ShellTreeNode node in treeView.SelectedNodes)
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = explorerPath,
                    Arguments = $"/e, /select, \"{node.Name}\""
                };
                Process.Start(psi);
            }
        }

        #endregion

        #region Designer

        /// <summary>
        /// Disposing components also disposes the context menu built with that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: two group boxes and a label docked to the top and a Close button
        /// anchored at the bottom right. The tree MouseClick handlers and all Click handlers are
        /// wired here, and ApplyLocalization later overwrites the English texts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new Prinotix.Forms.GroupBox();
            this.treeViewDefaultDirectories = new Prinotix.Forms.ShellControls.ShellTreeView();
            this.buttonClose = new Prinotix.Forms.Button();
            this.groupBox2 = new Prinotix.Forms.GroupBox();
            this.buttonRemoveDirectories = new Prinotix.Forms.Button();
            this.buttonAddDirectories = new Prinotix.Forms.Button();
            this.treeViewCustomDirectories = new Prinotix.Forms.ShellControls.ShellTreeView();
            this.label1 = new Prinotix.Forms.Label();
            this.contextMenuStripEx1 = new Prinotix.Forms.ContextMenuStripEx(this.components);
            this.exploreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.contextMenuStripEx1.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Size = new System.Drawing.Size(584, 0);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.treeViewDefaultDirectories);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(584, 207);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Default Directories:";
            // 
            // treeViewDefaultDirectories
            // 
            this.treeViewDefaultDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewDefaultDirectories.Indent = 16;
            this.treeViewDefaultDirectories.Location = new System.Drawing.Point(6, 19);
            this.treeViewDefaultDirectories.MultiplySelection = true;
            this.treeViewDefaultDirectories.Name = "treeViewDefaultDirectories";
            this.treeViewDefaultDirectories.Size = new System.Drawing.Size(572, 182);
            this.treeViewDefaultDirectories.TabIndex = 1;
            this.treeViewDefaultDirectories.ShowRootLines = false;
            this.treeViewDefaultDirectories.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TreeView_MouseClick);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonClose.Location = new System.Drawing.Point(480, 487);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(104, 37);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonRemoveDirectories);
            this.groupBox2.Controls.Add(this.buttonAddDirectories);
            this.groupBox2.Controls.Add(this.treeViewCustomDirectories);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 224);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox2.Size = new System.Drawing.Size(584, 257);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Custom Directories:";
            // 
            // buttonRemoveDirectories
            // 
            this.buttonRemoveDirectories.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.buttonRemoveDirectories.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonRemoveDirectories.Location = new System.Drawing.Point(379, 221);
            this.buttonRemoveDirectories.Name = "buttonRemoveDirectories";
            this.buttonRemoveDirectories.Size = new System.Drawing.Size(95, 27);
            this.buttonRemoveDirectories.TabIndex = 6;
            this.buttonRemoveDirectories.Text = "Remove";
            this.buttonRemoveDirectories.UseVisualStyleBackColor = true;
            this.buttonRemoveDirectories.Click += new System.EventHandler(this.buttonRemoveDirectories_Click);
            // 
            // buttonAddDirectories
            // 
            this.buttonAddDirectories.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.buttonAddDirectories.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonAddDirectories.Location = new System.Drawing.Point(480, 221);
            this.buttonAddDirectories.Name = "buttonAddDirectories";
            this.buttonAddDirectories.Size = new System.Drawing.Size(95, 27);
            this.buttonAddDirectories.TabIndex = 5;
            this.buttonAddDirectories.Text = "Add";
            this.buttonAddDirectories.UseVisualStyleBackColor = true;
            this.buttonAddDirectories.Click += new System.EventHandler(this.buttonAddDirectories_Click);
            // 
            // treeViewCustomDirectories
            // 
            this.treeViewCustomDirectories.Dock = System.Windows.Forms.DockStyle.Top;
            this.treeViewCustomDirectories.Indent = 16;
            this.treeViewCustomDirectories.Location = new System.Drawing.Point(6, 19);
            this.treeViewCustomDirectories.MultiplySelection = true;
            this.treeViewCustomDirectories.Name = "treeViewCustomDirectories";
            this.treeViewCustomDirectories.Size = new System.Drawing.Size(572, 182);
            this.treeViewCustomDirectories.TabIndex = 1;
            this.treeViewCustomDirectories.ShowRootLines = false;
            this.treeViewCustomDirectories.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TreeView_MouseClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 211);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(600, 13);
            this.label1.TabIndex = 7;
            // 
            // contextMenuStripEx1
            // 
            this.contextMenuStripEx1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                this.exploreToolStripMenuItem
            });
            this.contextMenuStripEx1.Name = "contextMenuStripEx1";
            this.contextMenuStripEx1.Size = new System.Drawing.Size(181, 48);
            // 
            // exploreToolStripMenuItem
            // 
            this.exploreToolStripMenuItem.Name = "exploreToolStripMenuItem";
            this.exploreToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.exploreToolStripMenuItem.Text = "Explore";
            this.exploreToolStripMenuItem.Click += new System.EventHandler(this.exploreToolStripMenuItem_Click);
            // 
            // CacheDirectoriesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 529);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CacheDirectoriesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cache Directories";
            this.UseDarkTheme = true;
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.buttonClose, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.contextMenuStripEx1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
