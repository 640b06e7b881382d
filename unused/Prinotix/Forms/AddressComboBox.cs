/*
 * An address bar whose drop-down holds a shell tree of Desktop, Computer with only its disk
 * drives, and Network, and which raises Navigate with a ShellTreeNode. Opening the drop-down
 * records the typed path, rebuilds the tree and selects the node for that path. Closing it saves
 * the drop-down height and then either raises Navigate for the selected file-system node or puts
 * the recorded text back. Typing an existing directory shows the go button, and that button or
 * Enter raises Navigate for the directory. prevPath carries the text from opening to closing, and
 * every rebuild resets _networkNode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Resources;
using Prinotix.IO;
using Microsoft.WindowsAPICodePack.Shell;

using K = Prinotix.Forms.VisualStyles.ColorTheme;

namespace Prinotix.Forms
{
    public class AddressComboBox : ComboBox
    {
        /// <summary>
        /// Full path taken from the text box when the drop-down opened, or String.Empty; written
        /// back to the text box when closing does not navigate.
        /// </summary>
        private string prevPath;
        /// <summary>
        /// The Network node of the current tree, used by AddNetworkNode; null until the first
        /// FillTreeView.
        /// </summary>
        private ShellTreeNode _networkNode;
        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.ShellControls.ShellTreeView treeView;
        private ComboBox.TextBoxButton buttonGoto;
        private System.Windows.Forms.Panel panelAddressIcon;

        // Properties
        public TextBoxButton ButtonGoto { get; private set; }

        public event EventHandler<NavigateEventArgs> Navigate;

        public Panel PanelAddressIcon { get; private set; }
        public ShellTreeView TreeView { get; private set; }

        public AddressComboBox()
        {
            InitializeComponent();

            try
            {
                // If the setting cannot be read for any reason, the drop-down falls back to 210
                // pixels.
                this.DropDownHeight = Prinotix.Properties.Settings.Default.addressFormHeight;
            }
            catch
            {
                this.DropDownHeight = 210;
            }

            this.buttonGoto.Visible = false;
            this.buttonGoto.Text = "_";
            this.textBoxWrapper.Controls.Add(this.buttonGoto);

            this.TextBox.Size = new Size(200, 20);
            this.textBoxWrapper.Controls.SetChildIndex(this.buttonGoto, 0);
            this.DropDown.MinimumSize = new Size(50, 100);

            this.TreeView = this.treeView;
            this.ButtonGoto = this.buttonGoto;

            this.PanelAddressIcon = panelAddressIcon;

            this.TreeView.ShowRootLines = false;

            this.TreeView.AfterSelect += new TreeViewEventHandler(TreeView_AfterSelect);
            this.TreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(TreeView_NodeMouseClick);
            this.TreeView.BeforeCollapse += new TreeViewCancelEventHandler(TreeView_BeforeCollapse);
            this.TreeView.KeyDown += new KeyEventHandler(TreeView_KeyDown);
            this.KeyDown += new KeyEventHandler(TreeView_KeyDown);
            this.TextBox.KeyDown += new KeyEventHandler(textBox_KeyDown);

            this.AddControl(TreeView);
            this.TextBox.TextChanged += new EventHandler(addressComboBox_TextChanged);
            this.TextBox.ReadOnly = false;
            this.TextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.TextBox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;

            this.DropDown.VisibleChanged += new EventHandler(DropDown_VisibleChanged);
            this.ButtonGoto.Click += new EventHandler(ButtonGoto_Click);
        }

        private void DropDown_VisibleChanged(object sender, EventArgs e)
        {
            this.ButtonGoto.Visible = false;

            if (this.DropDown.Visible)
            {
                // GetFullPath normalises the text, so "C:\Data\..\Work" is stored as "C:\Work"; a
                // path that is not legal stores String.Empty.
                this.prevPath = AssetPath.IsLegalPath(this.TextBox.Text) ? System.IO.Path.GetFullPath(this.TextBox.Text) : String.Empty;

                FillTreeView();

                if (!String.IsNullOrEmpty(this.prevPath) && (System.IO.Directory.Exists(this.prevPath)))
                {
                    var searchShell = ShellObject.FromParsingName(this.prevPath);

                    // Adds the UNC server under Network before the search, so that
                    // FindAncestorNode can reach a network path.
                    this.AddNetworkNode(this.prevPath);

                    ShellTreeNode searchNode = this.TreeView.FindAncestorNode(searchShell, null);
                    if (searchNode != null)
                    {
                        this.TreeView.SelectedNode = searchNode;
                        searchNode.EnsureVisibleFixScrolling();
                    }
                }
            }
            else
            {
                // Stores the height the drop-down was left at; the constructor reads it back the
                // next time.
                Prinotix.Properties.Settings.Default.addressFormHeight = this.DropDown.Height;
                Prinotix.Properties.Settings.Default.Save();

                ShellTreeNode node = (ShellTreeNode)this.TreeView.SelectedNode;

                // Navigating needs a subscriber, a selected node and a file-system shell object;
                // in every other case the text box gets back the text recorded on opening.
                if ((Navigate != null) && (node != null) && node.NodeShell.IsFileSystemObject)
                {
                    Navigate(this, new NavigateEventArgs(node));
                }
                else
                {
                    this.TextBox.Text = this.prevPath;
                }
            }
        }

        /// <summary>
        /// Makes sure the Network node has a child for the server of an existing UNC path. For
        /// "\\server\share\dir" the Uri host is "server", which becomes "\\SERVER" and is compared
        /// case-insensitively with child names; if no child matches, a node is built from that
        /// parsing name and added. Any exception is swallowed, so the method stops at the step that
        /// failed.
        /// </summary>
        private void AddNetworkNode(string path)
        {
            if (path.StartsWith(@"\\") && (this._networkNode!=null) && System.IO.Directory.Exists(path))
            {
                try
                {
                    var uri = new Uri(path);
                    string shareName = uri.Host;

                    if (!String.IsNullOrEmpty(shareName))
                    {
                        _networkNode.UpdateNodes(false);
                        shareName = @"\\" + shareName.ToUpper();

                        ShellTreeNode node = null;
                        foreach (ShellTreeNode n in this._networkNode.Nodes)
                        {
                            if (n.Name.Equals(shareName, StringComparison.OrdinalIgnoreCase))
                            {
                                node = n;
                                break;
                            }
                        }

                        if (node == null)
                        {
                            var so = ShellObject.FromParsingName(shareName);
                            if (so != null)
                            {
                                node = new ShellTreeNode(so);
                                this._networkNode.Nodes.Add(node);
                                node.UpdateNodes(true);
                                this.TreeView.SetImageKey(node, so);
                            }
                        }
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Raises Navigate for a legal, existing directory typed in the box. It reuses the selected
        /// tree node when that node's parsing name matches the path, and otherwise builds a new
        /// node from the path; the button is hidden afterwards either way.
        /// </summary>
        private void ButtonGoto_Click(object sender, EventArgs e)
        {
            if ((this.Navigate != null) && AssetPath.IsLegalPath(this.TextBox.Text) && System.IO.Directory.Exists(this.TextBox.Text))
            {
                ShellTreeNode node = (ShellTreeNode)this.TreeView.SelectedNode;

                var searchPath = System.IO.Path.GetFullPath(this.TextBox.Text);
                
                // Drops trailing separators except on drive roots: "C:\Temp\" becomes "C:\Temp",
                // while "C:\" has length 3 and is kept.
                if (searchPath.Length > 3)
                    searchPath = searchPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                
                if ((node == null) || !AssetPath.IsPathEquals(node.NodeShell.ParsingName, searchPath))
                {
                    var so = ShellObject.FromParsingName(searchPath);
                    node = new ShellTreeNode(so);
                }

                this.Navigate(this, new NavigateEventArgs(node));
            }

            this.ButtonGoto.Visible = false;
        }

        private void addressComboBox_TextChanged(object sender, EventArgs e)
        {
            // Acts only while the text box has focus; text that is not a legal path leaves the
            // button's visibility as it was.
            if (this.TextBox.Focused && AssetPath.IsLegalPath(this.TextBox.Text))
            {
                this.ButtonGoto.Visible = System.IO.Directory.Exists(this.TextBox.Text);
            }
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the text box takes the same path as a click on the go button.
            if (e.KeyCode == Keys.Return)
                this.ButtonGoto.PerformClick();
        }

        private void TreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Escape))
                this.DropDown.Visible = false;
        }

        private void TreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Levels are 0 Desktop, 1 Computer and Network, 2 drives and servers. Only a left
            // click on a deeper node, and not on its plus/minus box, selects the node and closes
            // the drop-down, which runs the closing branch of DropDown_VisibleChanged.
            if ((e.Button == MouseButtons.Left) && (e.Node.Level > 2) && (this.TreeView.HitTest(e.Location).Location != TreeViewHitTestLocations.PlusMinus))
            {
                if (!e.Node.IsSelected)
                    this.TreeView.SelectedNode = e.Node;
                this.DropDown.Visible = false;
            }
        }

        private void TreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // Keeps the Desktop root from collapsing.
            if ((e.Node!=null) && (e.Node.Level==0))
                e.Cancel = true;
        }

        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if ((e.Node!=null) && e.Node.IsSelected)
            {
                ShellTreeNode node = (ShellTreeNode)this.TreeView.SelectedNode;
                // A folder shows its full parsing name in the text; any other node shows its
                // display name.
                this.Text = node.IsFolder ? node.NodeShell.ParsingName : node.DisplayName;
            }
        }

        // Get the drives of the computer and create tree nodes to represent them
        private void FillTreeView()
        {
            // The tree is rebuilt on every opening, so nodes from the previous drop-down are
            // thrown away.
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            this.TreeView.Nodes.Clear();

            var desktopNode = GetKnownFolder(KnownFolders.Desktop);
            this.TreeView.Nodes.Add(desktopNode);

            var computerNode = GetKnownFolder(KnownFolders.Computer);

            _networkNode = GetKnownFolder(KnownFolders.Network);
            _networkNode.Tag = "Network";
            // A placeholder child makes the tree draw an expand button for the Network node.
            _networkNode.Nodes.Add(new ShellTreeNode(" : "));

            desktopNode.Nodes.Add(computerNode);
            desktopNode.Nodes.Add(_networkNode);
            desktopNode.Expand();

            computerNode.UpdateNodes(computerNode.Nodes.Count == 0);
            computerNode.Expand();
            // Walks backwards so that removing a node does not shift the indices still to be
            // visited; every child of Computer that is not a disk is removed.
            for (int i = computerNode.Nodes.Count - 1; i > -1; i--)
            {
                var n = (ShellTreeNode)computerNode.Nodes[i];
                if (!n.IsDisk)
                    n.Remove();
            }

            TreeView.SelectedNode = computerNode;
        }

        /// <summary>
        /// Wraps a known folder in a node whose text and tooltip are its default display name, with
        /// an image key set from the shell object.
        /// </summary>
        private ShellTreeNode GetKnownFolder(IKnownFolder folder)
        {
            var so = (ShellObject)folder;
            var node = new ShellTreeNode(so);
            node.Text = node.ToolTipText = so.GetDisplayName(DisplayNameType.Default);
            this.TreeView.SetImageKey(node, so);
            return node;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.treeView = new Prinotix.Forms.ShellControls.ShellTreeView();
            this.buttonGoto = new Prinotix.Forms.ComboBox.TextBoxButton();
            this.panelAddressIcon = new System.Windows.Forms.Panel();
            this.textBoxWrapper.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxWrapper
            // 
            this.textBoxWrapper.Controls.Add(this.buttonGoto);
            this.textBoxWrapper.Location = new System.Drawing.Point(20, 0);
            this.textBoxWrapper.MinimumSize = new System.Drawing.Size(80, 20);
            this.textBoxWrapper.Size = new System.Drawing.Size(180, 20);
            this.textBoxWrapper.Controls.SetChildIndex(this.buttonGoto, 0);
            // 
            // treeView
            // 
            this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.LineColor = System.Drawing.Color.Empty;
            this.treeView.ShowNodeToolTips = false;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(121, 97);
            this.treeView.TabIndex = 0;
            this.treeView.TabStop = false;
            // 
            // buttonGoto
            // 
            this.buttonGoto.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.buttonGoto.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonGoto.BackgroundImage = global::Prinotix.Resources.ImageResources.go_to_button;
            this.buttonGoto.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonGoto.Location = new System.Drawing.Point(143, 0);
            this.buttonGoto.Name = "buttonGoto";
            this.buttonGoto.Size = new System.Drawing.Size(20, 20);
            this.buttonGoto.TabIndex = 2;
            // 
            // panelAddressIcon
            // 
            this.panelAddressIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelAddressIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelAddressIcon.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelAddressIcon.Location = new System.Drawing.Point(0, 0);
            this.panelAddressIcon.Name = "panelAddressIcon";
            this.panelAddressIcon.Size = new System.Drawing.Size(20, 24);
            this.panelAddressIcon.TabIndex = 2;
            // 
            // AddressComboBox
            // 
            this.Controls.Add(this.panelAddressIcon);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(200, 26);
            this.Size = new System.Drawing.Size(200, 26);
            this.Name = "AddressComboBox";
            this.Controls.SetChildIndex(this.panelAddressIcon, 0);
            this.Controls.SetChildIndex(this.textBoxWrapper, 0);
            this.textBoxWrapper.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

    /// <summary>
    /// Carries the target node, which is either taken from the tree or built from a typed path by
    /// ButtonGoto_Click.
    /// </summary>
    public class NavigateEventArgs : EventArgs
    {
        public readonly ShellTreeNode Node;

        public NavigateEventArgs(ShellTreeNode node)
        {
            this.Node = node;
        }
    }
}
