/*
 * A path-style address bar built on a combo box whose drop-down hosts a shell tree of Desktop, the
 * computer's disks and Network. While the user is not editing, a breadcrumb overlay covers the
 * text box, and a flat "go" button appears while typed text resolves to an existing folder.
 * Callers push the current location in with UpdateNode. User choices from the tree, the go button,
 * crumb clicks or the sub-folder menu all come back out through the Navigate event, which this
 * control also handles itself to rebuild the breadcrumb. The shared state is currentNode,
 * _crumbSignature, _breadCrumb and prevPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.Resources;
using Microsoft.WindowsAPICodePack.Shell;
using Path = System.IO.Path;

namespace Prinotix.Forms
{
    public class AddressComboBox : ComboBoxWithControl
    {
        /// <summary>
        /// Full path of the text box contents captured when the drop-down opens, or empty when that
        /// text is not a legal path. It is written back into the text box if the drop-down closes
        /// without navigating.
        /// </summary>
        private string prevPath;
        /// <summary>
        /// The Network node built by FillTreeView. It stays null until the drop-down first opens,
        /// and AddNetworkNode does nothing while it is null.
        /// </summary>
        private ShellTreeNode _networkNode;
        /// <summary>
        /// Breadcrumb overlay placed over the text box. It is null when breadcrumbs are disabled or
        /// none could be built.
        /// </summary>
        private Crumb _breadCrumb;
        private ShellTreeNode currentNode;
        /// <summary>
        /// FullPath plus "|" plus display text of the node last applied by UpdateNode. It lets a
        /// rename-triggered update be skipped when nothing visible changed.
        /// </summary>
        private string _crumbSignature;
        private readonly ToolTipAdvanced toolTip;
        private IContainer components;
        private ShellTreeView treeView;
        private TextBoxButton buttonGoto;
        private ContextMenuStrip contextMenuStripSubDirectories;

        /// <summary>
        /// Flat, borderless button whose border and every state colour follow its own BackColor,
        /// which in turn follows the parent. Each hook below reapplies them so the button blends
        /// into the text area.
        /// </summary>
        private class TextBoxButton : Button
        {
            public TextBoxButton()
            {
                FlatStyle = FlatStyle.Flat;
            }

            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                FlatAppearance.MouseOverBackColor =
                FlatAppearance.BorderColor =
                FlatAppearance.MouseDownBackColor =
                FlatAppearance.CheckedBackColor = BackColor;
                FlatAppearance.BorderSize = 0;
            }

            protected override void OnParentBackColorChanged(EventArgs e)
            {
                base.OnParentBackColorChanged(e);
                FlatAppearance.MouseOverBackColor =
                FlatAppearance.BorderColor =
                FlatAppearance.MouseDownBackColor =
                FlatAppearance.CheckedBackColor = BackColor;
                FlatAppearance.BorderSize = 0;
            }

            public override Color BackColor
            {
                get
                {
                    // Once parented, the stored value is ignored and the parent's colour is
                    // reported, so the button always matches the control it sits on.
                    return Parent != null ? Parent.BackColor : base.BackColor;
                }

                set
                {
                    base.BackColor = value;
                    FlatAppearance.MouseOverBackColor =
                    FlatAppearance.BorderColor =
                    FlatAppearance.MouseDownBackColor =
                    FlatAppearance.CheckedBackColor = BackColor;
                    FlatAppearance.BorderSize = 0;
                }
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);

                // Ensure that any region underneath the button is also refreshed
                if (!Visible && Parent != null) Parent.Refresh();
            }
        }

        public AddressComboBox()
        {
            InitializeComponent();

            if (DesignMode) return;

            toolTip = new ToolTipAdvanced(components);

            // If the stored drop-down height cannot be read, 210 pixels is used instead.
            try
            {
                DropDownHeight = Prinotix.Manager.Forms.Properties.Settings.Default.addressFormHeight;
            }
            catch
            {
                DropDownHeight = 210;
            }

            buttonGoto.Visible = false;
            buttonGoto.Text = string.Empty;

            // The button is moved to child index 0 so it is drawn above the text box rather than
            // beside it.
            Controls.Add(buttonGoto);
            buttonGoto.Dock = DockStyle.None;
            SetButtonGoLocation();
            Controls.SetChildIndex(buttonGoto, 0);

            TreeView = treeView;
            TreeView.ShowRootLines = false;

            contextMenuStripSubDirectories.Renderer = ColorTheme.GetToolStripRenderer();
            contextMenuStripSubDirectories.ShowCheckMargin = false;
            contextMenuStripSubDirectories.Closed += ContextMenuStripSubDirectories_Closed;
            contextMenuStripSubDirectories.ItemClicked += ContextMenuStripSubDirectories_ItemClicked;
            Navigate += AddressComboBox_Navigate;
            TreeView.AfterSelect += TreeView_AfterSelect;
            TreeView.NodeMouseClick += TreeView_NodeMouseClick;
            TreeView.BeforeCollapse += TreeView_BeforeCollapse;
            TreeView.NodesFilter += TreeView_NodesFilter;
            TreeView.KeyDown += TreeView_KeyDown;

            // The same handler is attached to the combo itself, so Return or Escape closes the
            // drop-down from either control.
            KeyDown += TreeView_KeyDown;
            TextBox.KeyDown += textBox_KeyDown;
            TextBox.MouseClick += TextBox_MouseClick;

            // The tree is handed to the base class through AddControl; AddressComboBox_DropDown
            // repopulates it each time the list opens.
            AddControl(TreeView);
            TextChanged += addressComboBox_TextChanged;
            TextBox.ReadOnly = false;
            TextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            // Typing offers suggestions from existing file-system directories.
            TextBox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
            DropDown += AddressComboBox_DropDown;
            DropDownClosed += AddressComboBox_DropDownClosed;
            BackColorChanged += AddressComboBox_BackColorChanged;
            Padding = new Padding(2);

            buttonGoto.Click += ButtonGoto_Click;
        }

        private void AddressComboBox_BackColorChanged(object sender, EventArgs e)
        {
            // Keeps the inner text box the same colour as the control when the theme changes.
            TextBox.BackColor = BackColor;
        }

        public ShellTreeView TreeView { get; private set; }

        /// <summary>
        /// Applies a new current location. The same node reference is ignored unless afterRename is
        /// set. In that case the signature is compared, and if it differs, the old crumb is dropped
        /// and the field nulled so UpdateBreadCrumb cannot short-circuit on the stale one. For
        /// example, a node renamed from "A" to "B" changes its FullPath and so its signature. A
        /// null node only clears the text and hides the crumb.
        /// </summary>
        public void UpdateNode(ShellTreeNode node, bool afterRename = false)
        {
            if (ReferenceEquals(currentNode, node))
            {
                if (afterRename)
                {
                    if (_breadCrumb != null && _crumbSignature != null && _crumbSignature == GetCrumbSignature(node))
                    {
                        return;
                    }

                    if (_breadCrumb != null)
                    {
                        _breadCrumb.Hide();
                        Controls.Remove(_breadCrumb);
                        _breadCrumb = null;
                    }
                }
                else
                {
                    return;
                }
            }

            currentNode = node;
            _crumbSignature = null;
            UpdateText(node);
            if (node == null) return;

            // System folders whose text is a real path get a path crumb. While the user is typing,
            // only the go button is toggled so the overlay does not cover the edit.
            if (currentNode is ISystemFolder && AssetPath.IsLegalPath(Text))
            {
                if (TextBox.Focused)
                {
                    buttonGoto.Visible = AssetDirectory.Exists(Text);
                }
                else
                {
                    UpdateBreadCrumb();
                }
            }
            else
            {
                // For a node that is not attached to a tree, UpdateBreadCrumb falls back to
                // building the crumb from Text.
                UpdateBreadCrumb(currentNode);
            }

            _crumbSignature = GetCrumbSignature(node);
        }

        /// <summary>
        /// Catalog nodes are shown as "Kind: text". Favorites (exact type) and SmartCategory show
        /// as "Category", so a SmartCategory named "Photos" gives "Category: Photos". Any other
        /// Catalog subtype shows its type name. Other nodes use the shell parsing name when they
        /// have a shell object, otherwise their Text.
        /// </summary>
        private static string GetNodeText(ShellTreeNode node)
        {
            if (node == null) return string.Empty;

            if (node is Catalog)
            {
                string folder = node.GetType() == typeof(Favorites) || node is SmartCategory ? "Category" : node.GetType().Name;
                return string.Format("{0}: {1}", folder, node.Text);
            }

            return node.NodeShell != null ? node.NodeShell.ParsingName : node.Text;
        }

        private static string GetCrumbSignature(ShellTreeNode node)
        {
            if (node == null) return null;
            // TreeNode.FullPath throws when the node is not in a tree, so detached nodes
            // contribute an empty path part, giving "|C:\Data" for example.
            var path = node.TreeView != null ? node.FullPath : string.Empty;
            return path + "|" + GetNodeText(node);
        }

        private void UpdateText(ShellTreeNode node)
        {
            Text = GetNodeText(node);
            if (node == null) _breadCrumb?.Hide();
        }

        private bool _allowBreadCrumb = true;
        /// <summary>
        /// Turning this off stops waiting for focus loss and disposes the overlay. Turning it on
        /// tries to build one from the current Text.
        /// </summary>
        public bool AllowBreadCrumb
        {
            get
            {
                return _allowBreadCrumb;
            }
            set
            {
                _allowBreadCrumb = value;
                if (!_allowBreadCrumb)
                {
                    LostFocus -= TextBox_LostFocus;
                    if (_breadCrumb != null)
                    {
                        _breadCrumb.Hide();
                        Controls.Remove(_breadCrumb);
                        _breadCrumb.Dispose();
                        _breadCrumb = null;
                    }
                }
                else
                {
                    UpdateBreadCrumb();
                }
            }
        }

        /// <summary>
        /// Each opening sizes the list to the control, hides the go button and rebuilds the tree.
        /// If the current text is an existing folder, any UNC host is first added under Network.
        /// Its nearest ancestor node is then selected with AfterSelect detached, so that selecting
        /// an ancestor does not overwrite the typed text.
        /// </summary>
        private void AddressComboBox_DropDown(object sender, EventArgs e)
        {
            DropDownWidth = Width;
            DropDownHeight = Prinotix.Manager.Forms.Properties.Settings.Default.addressFormHeight;
            buttonGoto.Visible = false;

            prevPath = AssetPath.IsLegalPath(TextBox.Text) ? AssetPath.GetFullPath(TextBox.Text) : string.Empty;
            FillTreeView();
            if (!string.IsNullOrWhiteSpace(prevPath) && AssetDirectory.Exists(prevPath))
            {
                ShellObject shell = ShellObject.FromParsingName(prevPath);
                AddNetworkNode(prevPath);
                var node = TreeView.FindAncestorNode(shell, null);
                TreeView.AfterSelect -= TreeView_AfterSelect;
                TreeView.SelectedNode = node;
                if (node != null)
                {
                    node.EnsureVisibleFixScrolling();
                }

                TreeView.AfterSelect += TreeView_AfterSelect;
            }
        }

        /// <summary>
        /// The chosen height is saved for the next opening. If a different file-system node was
        /// selected, Navigate receives a fresh node built from the same shell object, because the
        /// tree's own nodes are cleared on the next opening. Otherwise the text captured at opening
        /// is restored and the crumb reappears unless the user is typing.
        /// </summary>
        private void AddressComboBox_DropDownClosed(object sender, EventArgs e)
        {
            buttonGoto.Visible = false;
            Prinotix.Manager.Forms.Properties.Settings.Default.addressFormHeight = DropDownHeight;
            Prinotix.Manager.Forms.Properties.Settings.Default.Save();

            var node = (ShellTreeNode)TreeView.SelectedNode;
            if (Navigate != null && node != currentNode && node != null && node.NodeShell.IsFileSystemObject)
            {
                node = new ShellTreeNode(node.NodeShell);
                Navigate.Invoke(this, new NavigateEventArgs(node));
            }
            else
            {
                TextBox.Text = prevPath;
                if (!TextBox.Focused)
                {
                    _breadCrumb?.Show();
                }
            }
        }

        /// <summary>
        /// Ensures a UNC host has a child under Network so the drop-down can select into it. Only
        /// paths starting with two backslashes that exist are handled, and only after FillTreeView
        /// has made the Network node. For "\\server\share", the Uri host "server" is matched
        /// against child names "server" or "\\SERVER", ignoring case. A new node is added only when
        /// neither matches. Any exception is swallowed and the tree is left as it stands.
        /// </summary>
        private void AddNetworkNode(string path)
        {
            if (!path.StartsWith("\\\\"))
            {
                return;
            }

            if (_networkNode == null)
            {
                return;
            }

            if (!AssetDirectory.Exists(path))
            {
                return;
            }

            try
            {
                var uri = new Uri(path);
                var host = uri.Host;
                if (string.IsNullOrWhiteSpace(host))
                {
                    return;
                }

                _networkNode.UpdateNodes();
                host = @"\\" + host.ToUpperInvariant();
                ShellTreeNode network = null;
                foreach (ShellTreeNode node in _networkNode.Nodes)
                {
                    if (node.Name.Equals(uri.Host, StringComparison.OrdinalIgnoreCase) ||
                        node.Name.Equals(host, StringComparison.OrdinalIgnoreCase))
                    {
                        network = node;
                        break;
                    }
                }

                if (network != null)
                {
                    return;
                }

                // The host is looked up as "\\" plus the upper-cased name. The new child is
                // expanded at once so its shares exist before the ancestor search.
                var shell = ShellObject.FromParsingName(host);
                if (shell != null)
                {
                    network = new ShellTreeNode(shell);
                    _networkNode.Nodes.Add(network);
                    network.UpdateNodes(true);
                    TreeView.SetImageKey(network, shell);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Trims the typed path back to its nearest existing ancestor while it is rooted and longer
        /// than six characters. For example, "C:\Users\me\typo\x" becomes "C:\Users\me\typo" and
        /// then "C:\Users\me", which exists. The selected tree node is reused only if its parsing
        /// name equals that folder with its trailing separator removed; otherwise a new node is
        /// built. The button is hidden whatever the outcome.
        /// </summary>
        private void ButtonGoto_Click(object sender, EventArgs e)
        {
            var text = Text;
            while (text.Length > 6 && !AssetDirectory.Exists(text) && AssetPath.IsPathRooted(text))
            {
                text = AssetPath.GetDirectoryName(text);
            }

            if (Navigate != null && AssetPath.IsLegalPath(text) && AssetDirectory.Exists(text))
            {
                var node = (ShellTreeNode)TreeView.SelectedNode;
                var directory = AssetPath.RemoveLastSeparator(text);
                if (node == null || !AssetPath.IsPathEquals(node.NodeShell?.ParsingName, directory))
                {
                    node = new ShellTreeNode(ShellObject.FromParsingName(directory));
                }

                Navigate.Invoke(this, new NavigateEventArgs(node));
            }

            buttonGoto.Visible = false;
        }

        /// <summary>
        /// The go button shows only while the user is editing, meaning the text box is focused and
        /// no crumb is visible, and only when the text or one of its ancestors, trimmed as in
        /// ButtonGoto_Click, is an existing folder. Every other path falls through to hiding it.
        /// </summary>
        private void addressComboBox_TextChanged(object sender, EventArgs e)
        {
            if (TextBox.Focused && (_breadCrumb == null || !_breadCrumb.Visible))
            {
                if (AssetPath.IsLegalPath(Text))
                {
                    var text = Text;
                    while (text.Length > 6 && !AssetDirectory.Exists(text) && AssetPath.IsPathRooted(text))
                    {
                        text = AssetPath.GetDirectoryName(text);
                    }

                    if (AssetDirectory.Exists(text))
                    {
                        buttonGoto.Visible = true;
                        return;
                    }
                }
            }

            buttonGoto.Visible = false;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Return behaves like pressing the go button.
                case Keys.Return:
                    ButtonGoto_Click(buttonGoto, EventArgs.Empty);
                    break;

                case Keys.Escape:
                    // Escape abandons the edit: the one-shot focus-loss handler is removed and the
                    // crumb is shown again over the text.
                    LostFocus -= TextBox_LostFocus;
                    _breadCrumb?.Show();
                    break;
            }
        }

        /// <summary>
        /// One-shot handler attached by Panel_Click. It does nothing while the drop-down is open or
        /// the inner text box still has focus. Otherwise it detaches itself and restores the crumb.
        /// </summary>
        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            if (DroppedDown || TextBox.Focused)
            {
                return;
            }

            LostFocus -= TextBox_LostFocus;
            _breadCrumb?.Show();
        }

        private void TreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape)
            {
                DroppedDown = false;
            }
        }

        /// <summary>
        /// Paths ending in ".zip", in any letter case, get Filter set to false; other paths keep
        /// the value the tree supplied.
        /// </summary>
        private void TreeView_NodesFilter(object sender, FilterNodeEventArgs e)
        {
            if (e.Path != null && e.Path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                e.Filter = false;
            }
        }

        /// <summary>
        /// Level 0 is Desktop and level 1 is Computer or Network, so only their children and deeper
        /// nodes count as picks. A left click there selects the node and closes the list, while a
        /// click on the expand glyph only expands it.
        /// </summary>
        private void TreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Node.Level >= 2)
            {
                var test = TreeView.HitTest(e.Location);
                if (test.Location != TreeViewHitTestLocations.PlusMinus)
                {
                    if (!e.Node.IsSelected)
                        TreeView.SelectedNode = e.Node;
                    DroppedDown = false;
                }
            }
        }

        private void TreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // The Desktop root cannot be collapsed, so the list never shrinks to a single line.
            if (e.Node != null && e.Node.Level == 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Mirrors the selection into the text: folders show their parsing name, other nodes their
        /// display name.
        /// </summary>
        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node != null && e.Node.IsSelected)
            {
                var node = (ShellTreeNode)TreeView.SelectedNode;
                Text = node.IsFolder ? node.NodeShell.ParsingName : node.DisplayName;
            }
        }

        /// <summary>
        /// The control listens to its own Navigate event. After any navigation the crumb is rebuilt
        /// from the new Text, except while the list is open, where UpdateBreadCrumb would bail out
        /// anyway.
        /// </summary>
        private void AddressComboBox_Navigate(object sender, NavigateEventArgs e)
        {
            if (DroppedDown)
            {
                return;
            }

            UpdateBreadCrumb();
            _breadCrumb?.Show();
        }

        /// <summary>
        /// Tree-backed items carry their node in Tag, and a node owned by the drop-down tree is
        /// copied before being raised. Path-only items carry the full sub-folder path in Name and
        /// go through the go-button logic instead.
        /// </summary>
        private void ContextMenuStripSubDirectories_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var node = e.ClickedItem.Tag as ShellTreeNode;
            if (node != null)
            {
                if (Navigate != null)
                {
                    if (node.TreeView == TreeView)
                    {
                        node = new ShellTreeNode(node.NodeShell);
                    }

                    Navigate?.Invoke(this, new NavigateEventArgs(node));
                    UpdateNode(node);
                }

                buttonGoto.Visible = false;
            }
            else
            {
                Text = e.ClickedItem.Name;
                ButtonGoto_Click(buttonGoto, EventArgs.Empty);
            }
        }

        private void ContextMenuStripSubDirectories_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // CrumbClick marks the arrow as checked when it opens this menu; closing the menu
            // clears that mark on the crumb that opened it.
            if (contextMenuStripSubDirectories.SourceControl is CrumbElement lastCrumb)
            {
                lastCrumb.Checked = false;
            }
        }

        /// <summary>
        /// Rebuilds the overlay unless crumbs are disabled or the list is open. It also returns
        /// early when the existing crumb already shows the same path as Text or the same node. An
        /// attached, non-system node gives a node crumb; otherwise Text must be an existing folder.
        /// If neither holds, the old crumb is left as it is.
        /// </summary>
        private void UpdateBreadCrumb(ShellTreeNode treeNode = null)
        {
            if (!AllowBreadCrumb)
            {
                return;
            }

            if (DroppedDown)
            {
                return;
            }

            if (_breadCrumb != null)
            {
                if (AssetPath.IsPathEquals(_breadCrumb.Path, Text) || (treeNode != null && ReferenceEquals(_breadCrumb.TreeNode, treeNode)))
                {
                    return;
                }
            }

            Crumb crumb;
            if (treeNode?.TreeView != null && !(treeNode is ISystemFolder))
            {
                crumb = new Crumb(treeNode);
            }
            else if (AssetPath.IsLegalPath(Text) && AssetDirectory.Exists(Text))
            {
                crumb = new Crumb(Path.GetFullPath(Text));
            }
            else
            {
                return;
            }

            // Drawing is suspended while the old crumb is disposed and the new one is inserted on
            // top, sized and filled, so no half-built state flickers.
            this.SuspendDrawing();

            if (_breadCrumb != null)
            {
                Controls.Remove(_breadCrumb);
                _breadCrumb.Dispose();
            }

            crumb.CrumbClick += CrumbClick;
            _breadCrumb = crumb;

            _breadCrumb.Padding = new Padding(2);
            _breadCrumb.BorderStyle = BorderStyle.None;
            _breadCrumb.Dock = DockStyle.None;
            _breadCrumb.Click += Panel_Click;

            Controls.Add(_breadCrumb);
            Controls.SetChildIndex(_breadCrumb, 0);
            UpdatePanelWidth();

            crumb.UpdatePanelExplorerCrumbs(true);
            // Each crumb element gets its path as a tooltip and a right-click handler for the
            // explorer menu.
            foreach (CrumbElement cr in crumb.Controls)
            {
                toolTip.SetToolTip(cr, cr.Path);
                cr.MouseClick += NewCrumb_MouseClick;
            }

            this.ResumeDrawing(true);
            _breadCrumb.PerformLayout();

            ResumeLayout(false);
        }

        /// <summary>
        /// Navigate is detached while the list is closed, so a navigation raised from
        /// DropDownClosed does not rebuild and show the crumb under the user's click. The extra
        /// removal before adding guarantees exactly one subscription afterwards.
        /// </summary>
        private void TextBox_MouseClick(object sender, MouseEventArgs e)
        {
            Navigate -= AddressComboBox_Navigate;
            DroppedDown = false;
            Navigate -= AddressComboBox_Navigate;
            Navigate += AddressComboBox_Navigate;
        }

        /// <summary>
        /// Clicking the crumb switches to edit mode: it focuses the control, selects the full path
        /// and hides the overlay. The one-shot focus-loss handler is removed before being added so
        /// it is never attached twice.
        /// </summary>
        private void Panel_Click(object sender, EventArgs e)
        {
            DroppedDown = false;
            Select();
            Focus();
            TextBox.SelectAll();
            _breadCrumb?.Hide();
            LostFocus -= TextBox_LostFocus;
            LostFocus += TextBox_LostFocus;
            TextBox.SelectAll();
        }

        /// <summary>
        /// An arrow click fills the context menu with at most 50 sub-folder entries and opens it
        /// below the element. A plain click navigates to the element itself. Entries already on the
        /// crumb trail are tinted with the accent colour.
        /// </summary>
        private void CrumbClick(object sender, CrumbClickEventArgs e)
        {
            Crumb crumb = (Crumb)sender;
            CrumbElement element = crumb.ActiveCrumb;

            if (e.ArrowClick)
            {
                e.CheckedAfter = true;
                contextMenuStripSubDirectories.Items.Clear();
                ColorTheme.SetColor(contextMenuStripSubDirectories, false);
                var menuItems = new List<ToolStripItem>();
                // For tree-backed elements the children are refreshed first. System folders
                // without a shell object are skipped. Icons come from the tree's image list by
                // index, then by key, falling back to a plain folder image.
                if (element.TreeNode != null)
                {
                    element.TreeNode.UpdateNodes();
                    foreach (ShellTreeNode node in element.TreeNode.Nodes)
                    {
                        if ((!(node is ISystemFolder) || node.NodeShell != null))
                        {
                            Image bm = null;
                            if (element.TreeNode.TreeView != null)
                            {
                                if (node.ImageIndex >= 0)
                                {
                                    bm = element.TreeNode.TreeView.ImageList.Images[node.ImageIndex];
                                }
                                else if (!string.IsNullOrWhiteSpace(node.ImageKey))
                                {
                                    bm = element.TreeNode.TreeView.ImageList.Images[node.ImageKey];
                                }
                            }

                            if (bm == null)
                            {
                                bm = ImageResources.directory_simple;
                            }

                            if (crumb.Contains(node))
                            {
                                long ifs;
                                // A key that parses as a whole number is recoloured with
                                // ChangeColor; any other key keeps its tone through
                                // ChangeColorPreserveTone.
                                if (!string.IsNullOrWhiteSpace(node.ImageKey) && long.TryParse(node.ImageKey, out ifs))
                                {
                                    bm = ImageUtils.ChangeColor(bm, ThemeColors.AccentColor, true);
                                }
                                else
                                {
                                    bm = ImageUtils.ChangeColorPreserveTone(bm, ThemeColors.AccentColor, true);
                                }
                            }

                            ToolStripMenuItem item = new ToolStripMenuItem(node.Text, bm)
                            {
                                Tag = node,
                            };

                            if (node is ISystemFolder)
                            {
                                toolTip.SetToolTip(item, node.Name);
                            }

                            menuItems.Add(item);
                            if (menuItems.Count >= 50) break;
                        }
                    }
                }
                else
                {
                    var dir = element.Path;
                    if (string.IsNullOrWhiteSpace(dir))
                    {
                        return;
                    }

                    List<string> subDirs;
                    // Paths starting with two separators, such as "\\server\share", are listed
                    // through the shell's folder enumeration. Local paths use
                    // Directory.GetDirectories.
                    if (dir.StartsWith(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar))
                    {
                        subDirs = new List<string>();
                        var shellObj = ShellObject.FromParsingName(dir);
                        if (shellObj != null)
                        {
                            var folder = (ShellFolder)shellObj;
                            using (var subFolders = folder.GetEnumerator(ShellFolderEnumerationOptions.Folders))
                            {
                                if (subFolders != null)
                                {
                                    while (subFolders.MoveNext())
                                    {
                                        if (subFolders.Current != null)
                                        {
                                            subDirs.Add(subFolders.Current.ParsingName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This can throw for folders that cannot be accessed. Such a folder gives
                        // an empty list.
                        try
                        {
                            subDirs = System.IO.Directory.GetDirectories(dir).ToList();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            subDirs = new List<string>();
                        }
                    }

                    // Only folders accepted by IsFilterDirectory are listed. Items have no Tag, so
                    // ItemClicked treats their Name as a path.
                    foreach (var subDir in subDirs)
                    {
                        if (IsFilterDirectory(subDir))
                        {
                            Image bm = ImageResources.directory_simple;
                            if (crumb.Contains(subDir))
                            {
                                bm = ImageUtils.ChangeColor(bm, ThemeColors.AccentColor, true);
                            }

                            ToolStripMenuItem item = new ToolStripMenuItem(Path.GetFileName(subDir), bm)
                            {
                                Name = subDir,
                            };

                            toolTip.SetToolTip(item, subDir);
                            menuItems.Add(item);
                            if (menuItems.Count >= 50) break;
                        }
                    }
                }

                contextMenuStripSubDirectories.Items.AddRange(menuItems.ToArray());

                var offsetY = 20;
                // The menu's left edge sits 20 pixels in from the element's right edge, at its
                // bottom.
                contextMenuStripSubDirectories.Show(element, element.Width - offsetY, element.Bottom);
            }
            else if (e.Click)
            {
                // Tree-backed elements navigate the same way as menu items. Path elements go
                // through ButtonGoto_Click, so a folder that has since vanished resolves to its
                // nearest existing ancestor.
                if (element.TreeNode != null)
                {
                    if (Navigate != null)
                    {
                        var node = element.TreeNode;
                        if (node.TreeView == TreeView)
                        {
                            node = new ShellTreeNode(node.NodeShell);
                        }

                        Navigate?.Invoke(this, new NavigateEventArgs(node));
                        UpdateNode(node);
                    }
                }
                else
                {
                    Text = element.Path;
                    ButtonGoto_Click(buttonGoto, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns true for folders to keep in the sub-folder menu. It drops anything whose path
        /// starts with the Windows directory, compared ignoring case, and any path containing
        /// "$Recycle.Bin" as tested by the Contains extension with its flag.
        /// </summary>
        private static bool IsFilterDirectory(string directory)
        {
            if (directory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Windows), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (directory.Contains(@"$Recycle.Bin", true))
            {
                return false;
            }

            return true;
        }

        private void NewCrumb_MouseClick(object sender, MouseEventArgs e)
        {
            // Only right clicks on a crumb element are handled, and only when some handler is
            // subscribed to ExplorerMenuShow.
            if (!(e.Button == MouseButtons.Right && sender is CrumbElement w && ExplorerMenuShow != null))
            {
                return;
            }

            ShellTreeNode node = null;
            if (w.TreeNode != null && w.TreeNode.NodeShell != null)
            {
                node = w.TreeNode;
            }

            // Path-only elements get a node built from the full path, but only if that folder
            // still exists; otherwise no menu is requested.
            if (node == null && AssetPath.IsLegalPath(w.Path) && AssetDirectory.Exists(w.Path))
            {
                var directory = AssetPath.GetFullPath(w.Path);
                node = new ShellTreeNode(ShellObject.FromParsingName(directory));
            }

            if (node == null)
            {
                return;
            }

            ExplorerMenuShow?.Invoke(this, new NavigateEventArgs(node));
        }

        public event EventHandler<NavigateEventArgs> Navigate;
        public event EventHandler<NavigateEventArgs> ExplorerMenuShow;

        /// <summary>
        /// Rebuilds the drop-down tree on every opening: Desktop as the root, with Computer and
        /// Network beneath it. Network gets only a DefaultNode child here rather than its contents.
        /// Computer is populated and then every child that is not a disk is removed. The loop runs
        /// backwards so removals do not shift indices not yet visited. The wait cursor set here is
        /// not reset in this method.
        /// </summary>
        private void FillTreeView()
        {
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            TreeView.Nodes.Clear();
            ShellTreeNode desktop = GetKnownFolder(KnownFolders.Desktop);
            TreeView.Nodes.Add(desktop);
            ShellTreeNode computer = GetKnownFolder(KnownFolders.Computer);
            _networkNode = GetKnownFolder(KnownFolders.Network);
            _networkNode.Tag = "Network";
            _networkNode.Nodes.Add(new DefaultNode());
            desktop.Nodes.Add(computer);
            desktop.Nodes.Add(_networkNode);
            desktop.Expand();
            computer.UpdateNodes(computer.Nodes.Count == 0);
            computer.Expand();
            for (int i = computer.Nodes.Count - 1; i > -1; i--)
            {
                var cur = (ShellTreeNode)computer.Nodes[i];
                if (!cur.IsDisk)
                {
                    cur.Remove();
                }
            }
        }

        /// <summary>
        /// Wraps a known folder in a node, using its default display name for both the label and
        /// the tooltip, and lets the tree assign its icon key.
        /// </summary>
        private ShellTreeNode GetKnownFolder(IKnownFolder folder)
        {
            ShellObject knownFolder = (ShellObject)folder;
            ShellTreeNode node = new ShellTreeNode(knownFolder);
            node.Text = node.ToolTipText = knownFolder.GetDisplayName(DisplayNameType.Default);
            TreeView.SetImageKey(node, knownFolder);
            return node;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the crumb overlay and go button fitted whenever the control is resized.
            UpdatePanelWidth();
        }

        /// <summary>
        /// The crumb covers the text box with a one-pixel inset. For a text box ending at x = 180
        /// in a control 22 pixels high, the bounds are (1, 1, 179, 20). A height of 0 in
        /// MaximumSize leaves the height unlimited, and both sizes are clamped at zero.
        /// </summary>
        private void UpdatePanelWidth()
        {
            if (_breadCrumb != null)
            {
                var right = Math.Max(0, TextBox.Bounds.Right - 1);
                _breadCrumb.MaximumSize = new Size(right, 0);
                _breadCrumb.Bounds = new Rectangle(1, 1, right, Math.Max(0, ClientSize.Height - 2));
            }

            SetButtonGoLocation();
        }

        /// <summary>
        /// The button is one scroll-arrow wide and sits two arrow widths plus two pixels from the
        /// right edge. With an arrow width of 17 and a width of 200, it lands at x = 164.
        /// </summary>
        private void SetButtonGoLocation()
        {
            buttonGoto.Size = new Size(SystemInformation.HorizontalScrollBarArrowWidth, ClientSize.Height - 2);
            buttonGoto.Location = new Point(Width - ((SystemInformation.HorizontalScrollBarArrowWidth * 2) + 2), 1);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the context menu created in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree fills whatever hosts it and takes no tab stop. MinimumDropDownSize is computed
        /// after Size is set, so it comes to 200 by 80 pixels.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStripSubDirectories = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.treeView = new Prinotix.Forms.ShellControls.ShellTreeView();
            this.buttonGoto = new TextBoxButton();
            this.SuspendLayout();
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
            this.buttonGoto.BackgroundImage = ImageResources.go_to_button;
            this.buttonGoto.BackgroundImageLayout = ImageLayout.Center;
            this.buttonGoto.Location = new System.Drawing.Point(143, 0);
            this.buttonGoto.Name = "buttonGoto";
            this.buttonGoto.Size = new System.Drawing.Size(20, 20);
            this.buttonGoto.TabIndex = 2;
            // 
            // AddressComboBox
            // 
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(200, 20);
            this.Size = new System.Drawing.Size(200, 20);
            this.MinimumDropDownSize = new System.Drawing.Size(this.Width, this.Height * 4);
            this.Name = "AddressComboBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
