/*
 * Extends a shell-backed tree view of asset folders with list-view navigation, owner-drawn hover
 * tooltips, icon selection and node drag and drop. Selection changes reach the bound ShellListView
 * through OnAfterSelect and OnSelectedNodesChanged, and AllowNavigate decides whether to navigate,
 * only refresh, or do nothing. Mouse moves go through ReshowToolTip, then a delayed
 * ShowNodeToolTip, then TreeViewToolTip_DrawBackground, and all three share lastHoveredNode,
 * _activateNode and _tooltipNodeHeight. Drag handlers are attached only while AllowDrop is true.
 * They share _dragNode, _targetNode and the two timestamps that pace auto-scroll and auto-expand,
 * and they hand the actual drop to a DragDropHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Microsoft.WindowsAPICodePack.Shell;

using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.MaxBindings;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Shared;
using Prinotix.Thumbnail;
using Prinotix.WinApi;
using Prinotix.Resources.Properties;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Prinotix.Forms.WinApi;

namespace Prinotix.Manager.ShellControls
{
    using Prinotix.Resources.Properties;
    public partial class TreeviewAsset : TreeViewBase
    {
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Backing field for Type. The setter also copies the value into the control's Name.
        /// </summary>
        private AssetCategory _treeViewType;
        private readonly ToolTipAdvanced treeViewToolTip;
        /// <summary>
        /// The node the tooltip belongs to. A delayed show only goes ahead if this still refers to
        /// the same node, and the draw handler reads it to choose colors and text.
        /// </summary>
        private TreeNode lastHoveredNode = null;
        private bool _useSystemIcons = false;
        private bool _showToolTips = false;
        /// <summary>
        /// Set when a click lands while the tooltip is visible, so the tooltip is painted in
        /// selection colors before the selection actually changes. Cleared once the tooltip has
        /// been shown.
        /// </summary>
        private bool _activateNode;
        /// <summary>
        /// Height of the hovered node's row. The draw handler resizes the tooltip window and its
        /// text rectangle to this height.
        /// </summary>
        private int _tooltipNodeHeight;
        /// <summary>
        /// Cancels the delayed show of the tooltip. It is replaced on every reshow and cancelled on
        /// every hide.
        /// </summary>
        private CancellationTokenSource _toolTipCts;

        #region Drag&Drop

        /// <summary>
        /// Зона захвата, при нажатии на которую начинается скроллирование
        /// </summary>
        const float SCROLL_REGION = 10.0F;
        /// <summary>
        /// Объект перетаскивания, на который указывают
        /// </summary>
        FolderBase _targetNode;
        /// <summary>
        /// Объект для перетаскивания
        /// </summary>
        FolderBase _dragNode;
        /// <summary>
        /// Node armed by a left mouse-down outside its label and image. Dragging it starts only
        /// after the pointer moves far enough from _manualDragOrigin.
        /// </summary>
        FolderBase _manualDragNode;
        Point _manualDragOrigin;
        /// <summary>
        /// Время удержания указателя
        /// </summary>
        DateTime _expandTime;
        /// <summary>
        /// Время прокручивания контрола
        /// </summary>
        DateTime _scrollTime;

        #endregion

        /// <summary>
        /// Инициализирует новый экземпляр класса TreeviewAsset.
        /// </summary>
        public TreeviewAsset(Plugin plugin, AssetCategory type)
        {
            // Plugin is assigned before Initialize so that base initialization can read it.
            Plugin = plugin;

            Initialize();
            // Setting Type also sets Name to the enum's text.
            Type = type;
            DragDropHandler = new TreeDragDropHandler(this);
            
            // The field is set directly, not through ShowToolTips, because the handlers below are
            // attached by hand. This keeps the flag and the subscriptions in step.
            _showToolTips = true;
            
            // Owner-drawn tooltip. Its Draw event does the painting, and MaxWidth 0 is passed
            // through as given.
            treeViewToolTip = new ToolTipAdvanced()
            {
                UseAnimation = true,
                UseFading = true,
                UserDraw = true,
                ShowShadows = false,
                MaxWidth = 0
            };
            treeViewToolTip.Draw += TreeViewToolTip_DrawBackground;
	
            MouseMove += TreeviewAsset_MouseMove;
            MouseLeave += TreeviewAsset_MouseLeave;
        }

        /// <summary>
        /// Adds the native no-tooltips style whenever the standard ShowNodeToolTips property is
        /// off. The native tooltip is suppressed, and only the custom ToolTipAdvanced appears.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;

                if (!ShowNodeToolTips)
                {
                    createParams.Style |= Win32Api.TVS_NOTOOLTIPS;
                }

                return createParams;
            }
        }
        
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);

            // Only FolderBase nodes take part in list-view navigation and tooltip refresh.
            if (base.IsDisposed || !(e.Node is FolderBase node))
            {
                return;
            }

            // While a BeginUpdateRefresh/EndUpdateRefresh pair is open, selection changes do not
            // move the list view.
            if (!InUpdateMode && ListView != null)
            {
                if (!_afterMultiSelect || _afterReselect)
                {
                    _afterReselect = false;

                    // AllowNavigate compares the new node with the list view's current node. It
                    // chooses a full navigation, a refresh of the current node only, or nothing.
                    if (AllowNavigate(node
                        , ListView.CurrentNode as FolderBase
                        , out bool updateOnly))
                    {
                        ListView.Navigate(node, true, true);
                    } 
                    else if (updateOnly)
                    {
                        ListView.UpdateCurrentNode(node);
                    }
                }
            }

            // A mouse selection while the tooltip is showing repaints it for the new node right
            // away, so its colors follow the selection.
            if (treeViewToolTip.Visible && e.Action == TreeViewAction.ByMouse)
            {
                lastHoveredNode = node;
                ReshowToolTip(node);
            }
        }

        /// <summary>
        /// Returns true when the list view should navigate to newNode. It sets updateOnly when
        /// newNode stands for the same folder as the current one, so only a refresh is needed.
        /// Example: both nodes are named "X", have the same type, path and DbIndex 5, so the result
        /// is false with updateOnly true. If the DbIndex values were 5 and 6, the result would be
        /// true.
        /// </summary>
        private static bool AllowNavigate(FolderBase newNode, FolderBase currentNode, out bool updateOnly)
        {
            updateOnly = false;

            if (newNode == null || currentNode == newNode)
            {
                return false;
            }

            // A current node that has been removed from its tree cannot be compared meaningfully,
            // so navigation always proceeds.
            if (currentNode?.TreeView == null)
            {
                return true;
            }

            // Nodes with different Names always navigate. Nodes with equal Names go through the
            // finer checks below.
            if (currentNode.Name.Equals(newNode.Name))
            {
                if (currentNode.GetType() != newNode.GetType())
                {
                    return true;
                }

                if (currentNode.DbIndex != newNode.DbIndex || currentNode.FullPath != newNode.FullPath)
                {
                    return true;
                }

                // Reaching here means DbIndex and FullPath both match. A positive index or an
                // equal shell object marks the node as the same folder, so only a refresh is
                // requested.
                if (currentNode.FullPath == newNode.FullPath)
                {
                    if (currentNode.DbIndex > 0 && currentNode.DbIndex == newNode.DbIndex)
                    {
                        updateOnly = true;
                    }

                    if (currentNode.NodeShell != null && currentNode.NodeShell.Equals(newNode.NodeShell))
                    {
                        updateOnly = true;
                    }
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// When the user selects nodes in this tree while the list view is bound to a different
        /// tree, the list view is rebound to this tree. The first new node becomes its current
        /// node.
        /// </summary>
        protected override void OnSelectedNodesChanged(TreeViewNodesEventArgs e)
        {
            if (e.NewNodes.Length > 0 && ListView != null && !ListView.IsDisposed)
            {
                if ((e.Action == TreeViewAction.ByMouse || e.Action == TreeViewAction.ByKeyboard))
                {
                    if (ListView.TreeView == null || !ListView.TreeView.Equals(this))
                    {
                        ListView.UpdateCurrentNode((FolderBase)e.NewNodes.First());
                        ListView.SetTreeView(this);
                    }
                }
            }

            base.OnSelectedNodesChanged(e);
        }

        public event EventHandler BeforeUserClick;

        /// <summary>
        /// For the two mouse-button message codes tested below, the BeforeUserClick handler runs
        /// before the control sees the click. A click while the tooltip is visible also re-targets
        /// the tooltip to the clicked node without delay.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 513 || m.Msg == 516)
            {
                if (BeforeUserClick != null)
                {
                    this.RaiseBeforeUserClick(ref m); 
                }
            }

            // Prefer the node the cursor is over on mouse activation.
            if (m.Msg == 513 && treeViewToolTip.Visible)
            {
                // LParam packs the client point as two signed 16-bit halves: X in the low word and
                // Y in the high word.
                int data = (int)m.LParam.ToInt64();
                Point point = new Point((short)(data & 0xFFFF), (short)((data >> 0x10) & 0xFFFF));
                var info = this.HitTest(point);

                if (info.Node is FolderBase node)
                {
                    _activateNode = true;
                    lastHoveredNode = node;
                    ReshowToolTip(node, false);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Raises BeforeUserClick. If the handler moved the clicked node vertically, the message's
        /// LParam is rewritten so the native control still hits that node. Example: the node's top
        /// is 40 and the click is at Y 47. After the handler the top is 100, so Y becomes 107,
        /// clamped to between Top and Bottom-1 of the node's new bounds.
        /// </summary>
        private void RaiseBeforeUserClick(ref Message m)
        {
            int data = (int)m.LParam.ToInt64();
            Point originalPoint = new Point((short)(data & 0xFFFF), (short)((data >> 0x10) & 0xFFFF));
            TreeNode hitNode = this.HitTest(originalPoint).Node;
            Rectangle hitBoundsBeforeActivation = hitNode != null ? hitNode.Bounds : Rectangle.Empty;

            // Raised right before the tree view processes the click.
            BeforeUserClick?.Invoke(this, EventArgs.Empty);

            // No remapping happens when nothing was hit or the node left this tree during the
            // handler.
            if (hitNode == null || hitNode.TreeView != this)
            {
                return;
            }

            Rectangle hitBoundsAfterActivation = hitNode.Bounds;
            // An unchanged top needs no remapping, and empty bounds give no target row.
            if (hitBoundsAfterActivation.IsEmpty || hitBoundsAfterActivation.Top == hitBoundsBeforeActivation.Top)
            {
                return;
            }

            int adjustedY = hitBoundsAfterActivation.Top + (originalPoint.Y - hitBoundsBeforeActivation.Top);
            adjustedY = Math.Max(hitBoundsAfterActivation.Top, Math.Min(adjustedY, hitBoundsAfterActivation.Bottom - 1));
            // Y is shifted into the high word and X is masked into the low word, mirroring the
            // decode above.
            m.LParam = (IntPtr)((adjustedY << 0x10) | (originalPoint.X & 0xFFFF));
        }

        /// <summary>
        /// Shell-derived image keys are applied only in system-icon mode. Otherwise nodes keep the
        /// keys mapped to the bundled images below.
        /// </summary>
        public override void SetImageKey(ShellTreeNode node, ShellObject shell)
        {
            if (UseSystemIcons)
            {
                base.SetImageKey(node, shell);
            }
        }

        protected override void CreateImagelist()
        {
            // The "CloseFolder" key marks an image list that is already filled, so repeated calls
            // add no duplicate keys. UpdateImageList clears the list first to force a rebuild.
            if (CustomControls.IsInDesignMode()
                || ImageList.Images.ContainsKey("CloseFolder"))
            {
                return;
            }

            // System mode keeps the base shell images and adds the asset-specific keys, with
            // "Catalog" taken from the shell icon of the user's Pictures folder. The other mode
            // registers every key from bundled resources, and the three folder and drive keys
            // share one image.
            if (UseSystemIcons)
            {
                base.CreateImagelist();

                string path = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                ImageList.Images.Add("MaterialLibrary"
                    , ResourceImages.matIco);
                ImageList.Images.Add("VrMaterialLibrary"
                    , ResourceImages.vrMmatIco);
                ImageList.Images.Add("Material"
                    , ResourceImages.material);
                ImageList.Images.Add("Catalog"
                    , GetIconFromShell(pictures));
                ImageList.Images.Add("SmartCategory"
                    , Prinotix.Resources.ImageResources.search);
            }
            else
            {
                ImageList.Images.Add("CloseFolder"
                    , Prinotix.Resources.ImageResources.directory_simple);
                ImageList.Images.Add("OpenFolder"
                    , Prinotix.Resources.ImageResources.directory_simple);
                ImageList.Images.Add("DriveFixed"
                    , Prinotix.Resources.ImageResources.directory_simple);
                ImageList.Images.Add("MaterialLibrary"
                    , ResourceImages.matIco);
                ImageList.Images.Add("VrMaterialLibrary"
                    , ResourceImages.vrMmatIco);
                ImageList.Images.Add("Material"
                    , ResourceImages.material);
                ImageList.Images.Add("Catalog"
                    , Prinotix.Resources.ImageResources.directory_catalog);
                ImageList.Images.Add("ZipFile"
                    , Prinotix.Resources.ImageResources.directory_zip);
                ImageList.Images.Add("Category"
                    , Prinotix.Resources.ImageResources.directory_category);
                ImageList.Images.Add("SmartCategory"
                    , Prinotix.Resources.ImageResources.search);
            }
        }

        /// <summary>
        /// Recolors the base node image when the bundled icon set is in use. ColorIndex 0 or
        /// int.MaxValue means no color is assigned: custom icons are whitened and other icons are
        /// returned as they are. Any other ColorIndex is read as an ARGB value. Custom icons are
        /// fully recolored to it, and other icons keep their shading through
        /// ChangeColorPreserveTone.
        /// </summary>
        protected override Image GetNodeImage(TreeNode node)
        {
            var image = base.GetNodeImage(node);

            if (UseSystemIcons || image == null)
            {
                return image;
            }

            if (node is ShellTreeNode shellNode)
            {
                if (shellNode.ColorIndex == 0 || shellNode.ColorIndex == int.MaxValue)
                {
                    // An image key that parses as a long identifies a custom icon, as opposed to a
                    // named key such as "Material".
                    bool IsCustomIcon(string imageKey)
                    {
                        return !string.IsNullOrWhiteSpace(imageKey) &&
                            long.TryParse(imageKey, out _);
                    }

                    return IsCustomIcon(shellNode.ImageKey) 
                        ? Drawing.ImageUtils.ChangeColor(image, Color.White)
                        : image;
                }

                var newColor = Color.FromArgb(shellNode.ColorIndex);

                bool CustomIconCheck(string imageKey)
                {
                    return !string.IsNullOrWhiteSpace(imageKey) &&
                        long.TryParse(imageKey, out _);
                }

                return CustomIconCheck(shellNode.ImageKey)
                    ? Drawing.ImageUtils.ChangeColor(image, newColor)
                    : Drawing.ImageUtils.ChangeColorPreserveTone(image, newColor);
            }

            return image;
        }

        /// <summary>
        /// Loads the small shell icon for a folder path, which is first expanded by
        /// AssetPath.GetFullPath. Returns null for a blank path.
        /// </summary>
        private static Bitmap GetIconFromShell(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var fullpath = AssetPath.GetFullPath(path);

            var shell = ShellObject.FromParsingName(fullpath);

            if (shell == null)
            {
                return null;
            }

            return shell.Thumbnail.GetIconBitmap(DefaultIconSize.Small);
        }

        protected override void Dispose(bool disposing)
        {
            // The pending tooltip show is cancelled and disposed before the tooltip itself, so a
            // queued show does not reach a disposed window.
            _toolTipCts?.Cancel();
            _toolTipCts?.Dispose();
            _toolTipCts = null;
            treeViewToolTip?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// A tooltip is shown only while no mouse button is held and the pointer is over a node
        /// that is not being edited. Moving within the same node does not restart the delay, and
        /// any other position hides the tooltip.
        /// </summary>
        private void TreeviewAsset_MouseMove(object sender, MouseEventArgs e)
        {
            if (!ShowToolTips)
            {
                return;
            }
            if (e.Button == MouseButtons.None)
            {
                var hitInfo = HitTest(e.Location);
                if (IsNodeHit(hitInfo) && !hitInfo.Node.IsEditing)
                {
                    var node = hitInfo.Node;
                    if (!ReferenceEquals(node, lastHoveredNode))
                    {
                        lastHoveredNode = node;
                        ReshowToolTip(node);
                    }

                    return;
                }
            }

            HideToolTip();
        }

        private void TreeviewAsset_MouseLeave(object sender, EventArgs e)
        {
            HideToolTip();
        }

        /// <summary>
        /// Starting a label edit hides the tooltip unless a handler cancelled the edit.
        /// </summary>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);

            if (!e.CancelEdit)
            {
                HideToolTip();
            }
        }

        /// <summary>
        /// Clearing lastHoveredNode makes the next hover over the same node schedule a fresh show.
        /// </summary>
        private void HideToolTip()
        {
            _toolTipCts?.Cancel();
            treeViewToolTip?.Hide();
            lastHoveredNode = null;
        }
        
        /// <summary>
        /// Schedules the tooltip for node, after 500 ms unless delay is false. Each call cancels
        /// the previous schedule. A cancelled Task.Delay throws, and the catch below absorbs that.
        /// </summary>
        private async void ReshowToolTip(TreeNode node, bool delay = true)
        {
            if (!ShowToolTips || string.IsNullOrWhiteSpace(node.ToolTipText))
            {
                HideToolTip();
                // Remembering a node that has no tooltip text stops MouseMove from retrying it on
                // every move.
                lastHoveredNode = node;
                return;
            }

            try
            {
                _toolTipCts?.Cancel();
                _toolTipCts?.Dispose();
                _toolTipCts = new CancellationTokenSource();
                var token = _toolTipCts.Token;

                if (delay)
                {
                    await Task.Delay(500, token);

                    // The continuation may resume off the UI thread. In that case the show is
                    // marshalled back through BeginInvoke, but only while the handle still exists.
                    if (InvokeRequired)
                    {
                        if (IsDisposed || !IsHandleCreated)
                        {
                            return;
                        }

                        BeginInvoke(new MethodInvoker(() => ShowNodeToolTip(node, token)));
                        return;
                    }
                }

                ShowNodeToolTip(node, token);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the tooltip over the node's own row, one pixel to the left, for 2000 ms, with the
        /// tooltip text in brackets after the node text. It does nothing if the schedule was
        /// cancelled or the hover has moved to another node.
        /// </summary>
        private void ShowNodeToolTip(TreeNode node, CancellationToken token)
        {
            try
            {
                if (token.IsCancellationRequested || IsDisposed)
                {
                    return;
                }
                
                if (!ReferenceEquals(lastHoveredNode, node) || node.IsEditing)
                {
                    if (treeViewToolTip.Visible)
                    {
                        treeViewToolTip.Hide();
                    }
                    return;
                }

                lastHoveredNode = node;
                // Stored for the draw handler, which sizes the tooltip window to exactly one node
                // row.
                _tooltipNodeHeight = node.Bounds.Height;
                var msg = $" [{node.ToolTipText}]";

                var location = node.Bounds.Location;
                location.Offset(-1, 0);
                treeViewToolTip.Show(node.Text + msg, this, location, 2000);
                _activateNode = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Paints the tooltip so it looks like the node row itself. It uses highlight colors when
        /// the node is selected or a click activation is pending, and the tree's own colors
        /// otherwise. It then moves and resizes the tooltip window onto the node.
        /// </summary>
        private void TreeViewToolTip_DrawBackground(object sender, DrawToolTipEventArgs e)
        {
            var node = lastHoveredNode;

            {
                var isSelected = node != null 
                    && (_activateNode || node.IsSelected || SelectedNodes.Contains(node));

                treeViewToolTip.BackColor = isSelected 
                    ? Prinotix.Forms.VisualStyles.ColorTheme.HighlightBack
                    : this.BackColor;

                treeViewToolTip.ForeColor = isSelected
                    ? Prinotix.Forms.VisualStyles.ColorTheme.HighlightFore
                    : this.ForeColor;
            }

            // Without tooltip text only the default background is painted.
            if (string.IsNullOrWhiteSpace(node?.ToolTipText))
            {
                e.DrawBackground();
                return;
            }

            var handle = treeViewToolTip.ToolTipHandle;

            // The window rectangle is read only to keep the tooltip's current width. Position and
            // height are taken from the node, with the same -1 X offset used when showing.
            if (_tooltipNodeHeight > 0 
                && handle != IntPtr.Zero 
                && node != null
                &&  User32.GetWindowRect(handle, out var tooltipRect))
            {
                var tooltipLocation = PointToScreen(node.Bounds.Location);
                var tooltipWidth = tooltipRect.Right - tooltipRect.Left;
                User32.MoveWindow(handle, tooltipLocation.X - 1, tooltipLocation.Y, tooltipWidth, _tooltipNodeHeight, false);
            }

            var BackColor2 = treeViewToolTip.BackColor;

            // While a button is held over an unselected node, the right edge fades toward the
            // tree's background.
            if(Control.MouseButtons != MouseButtons.None && !node.IsSelected)
            {
                BackColor2 = Prinotix.Drawing.Colors.Mix(treeViewToolTip.BackColor, this.BackColor, 0.25F);
            }

            using (var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds
                , treeViewToolTip.BackColor
                , BackColor2
                , System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
            {
                // Solid color for the first 90% of the width, then a blend to BackColor2 over the
                // last 10%.
                var colorBlend = new System.Drawing.Drawing2D.ColorBlend(3);
                colorBlend.Colors = new[] { treeViewToolTip.BackColor, treeViewToolTip.BackColor, BackColor2 };
                colorBlend.Positions = new[] { 0.0F, 0.90F, 1.0F };
                gradient.InterpolationColors = colorBlend;

                e.Graphics.FillRectangle(gradient, e.Bounds);
            }

            var nodeRect = e.Bounds;
            nodeRect.Height = _tooltipNodeHeight;
            // The node text is measured in the tree's font so the bracketed tooltip text can start
            // where it ends.
            var textSize = TextRenderer.MeasureText(node.Text, this.Font);

            TextRenderer.DrawText(
                  e.Graphics
                , node.Text
                , this.Font
                , nodeRect
                , treeViewToolTip.ForeColor
                , treeViewToolTip.BackColor
                , TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);

            // The tooltip text is drawn with the tooltip's own font, e.Font, right after the node
            // text.
            var msg = $" [{node.ToolTipText}]";

            nodeRect.Offset(textSize.Width, 0);
            TextRenderer.DrawText(
                  e.Graphics
                , msg
                , e.Font
                , nodeRect
                , treeViewToolTip.ForeColor
                , treeViewToolTip.BackColor
                , TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
        }

        public ShellListView ListView { get; set; }

        public DragDropHandler DragDropHandler { get; protected set; }

        /// <summary>
        /// Drag handlers are attached or removed only when the value actually changes.
        /// </summary>
        public override bool AllowDrop
        {
            get => base.AllowDrop;

            set
            {
                if (base.AllowDrop == value)
                {
                    return;
                }
                
                TreeViewDragEvents(value);
                base.AllowDrop = value;
            }
        }

        public AssetCategory Type
        {
            get => _treeViewType;
            private set
            {
                _treeViewType = value;
                Name = value.ToString();
            }
        }

        public Plugin Plugin { get; private set; }

        public bool IsFiltered { get; set; }

        /// <summary>
        /// Использовать системные иконки в ветке асетов.
        /// </summary>
        public bool UseSystemIcons
        {
            get => _useSystemIcons;
            set
            {
                if (_useSystemIcons == value)
                {
                    return;
                }

                _useSystemIcons = value;
                UpdateImageList();
            }
        }

        /// <summary>
        /// Turning tooltips on detaches each handler before attaching it, so a handler is never
        /// attached twice. Turning them off detaches the handlers and hides any visible tooltip.
        /// </summary>
        public bool ShowToolTips
        {
            get => _showToolTips;
            set
            {
                if (IsDisposed || value == _showToolTips)
                {
                    return;
                }

                _showToolTips = value;
                if (_showToolTips)
                {
                    treeViewToolTip.Draw -= TreeViewToolTip_DrawBackground;
                    MouseMove -= TreeviewAsset_MouseMove;
                    MouseLeave -= TreeviewAsset_MouseLeave;

                    treeViewToolTip.Draw += TreeViewToolTip_DrawBackground;
                    MouseMove += TreeviewAsset_MouseMove;
                    MouseLeave += TreeviewAsset_MouseLeave;
                }
                else
                {
                    treeViewToolTip.Draw -= TreeViewToolTip_DrawBackground;
                    MouseMove -= TreeviewAsset_MouseMove;
                    MouseLeave -= TreeviewAsset_MouseLeave;
                    HideToolTip();
                }
            }
        }
        
        /// <summary>
        /// Clearing first removes the "CloseFolder" marker, so CreateImagelist fills the list again
        /// for the current icon mode.
        /// </summary>
        public void UpdateImageList()
        {
            ImageList.Images.Clear();
            CreateImagelist();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellTreeNode FindNode(string name, string nodeFullPath, long dbIndex = 0)
        {
            var results = Nodes.Find(name, true);

            if (results.Any())
            {
                foreach (var node in results)
                {
                    if (dbIndex == 0)
                    {
                        if (node.FullPath == nodeFullPath)
                        {
                            return (ShellTreeNode)node;
                        }
                    }
                    else if(node is FolderBase folder && folder.DbIndex == dbIndex)
                    {
                        return folder;
                    }
                }
            }

            return FindNodeByPath(Nodes, nodeFullPath);
        }

        public FolderBase FindNode(long nodeDbIndex)
        {
            return FindNode(Nodes, nodeDbIndex);
        }

        /// <summary>
        /// Points the list view's current node at node, but only when node belongs to this tree.
        /// </summary>
        public void RebindListViewNode(FolderBase node)
        {
            if (node == null || ListView == null || ListView.IsDisposed)
            {
                return;
            }

            if (node.TreeView != this)
            {
                return;
            }

            ListView.UpdateCurrentNode(node);
        }

        /// <summary>
        /// Depth-first, pre-order search for the first FolderBase with the given DbIndex. Indexes
        /// below 1 never match and return null.
        /// </summary>
        private FolderBase FindNode(TreeNodeCollection nodes, long nodeDbIndex)
        {
            if (nodeDbIndex < 1 || nodes == null)
            {
                return null;
            }

            foreach (TreeNode node in nodes)
            {
                if (node is FolderBase folderNode && folderNode.DbIndex == nodeDbIndex)
                {
                    return folderNode;
                }

                if (node.Nodes.Count > 0)
                {
                    FolderBase result = FindNode(node.Nodes, nodeDbIndex);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens an update block in which OnAfterSelect stops driving the list view and painting is
        /// suspended. Each call needs a matching EndUpdateRefresh.
        /// </summary>
        public void BeginUpdateRefresh()
        {
            InUpdateMode = true;
            BeginUpdate();
        }

        public void EndUpdateRefresh()
        {
            InUpdateMode = false;
            // EndUpdate is skipped on a disposed control, but the update flag is still cleared.
            if (!IsDisposed && !Disposing)
            {
                EndUpdate();
            }
        }

        public event EventHandler<DragEventArgs> BeforeDragDrop;

        #region Drag&Drop

        /// <summary>
        /// Every handler is detached first, so calling this repeatedly never attaches any handler
        /// twice.
        /// </summary>
        private void TreeViewDragEvents(bool allowDrop)
        {
            ItemDrag -= TreeViewItemDrag;
            DragOver -= TreeViewDragOver;
            DragDrop -= TreeViewDragDrop;
            DragLeave -= TreeViewDragLeave;
            QueryContinueDrag -= TreeViewQueryContinueDrag;
            MouseDown -= TreeViewDragMouseDown;
            MouseMove -= TreeViewDragMouseMove;
            MouseUp -= TreeViewDragMouseUp;

            if (allowDrop)
            {
                ItemDrag += TreeViewItemDrag;
                DragOver += TreeViewDragOver;
                DragDrop += TreeViewDragDrop;
                DragLeave += TreeViewDragLeave;
                QueryContinueDrag += TreeViewQueryContinueDrag;
                MouseDown += TreeViewDragMouseDown;
                MouseMove += TreeViewDragMouseMove;
                MouseUp += TreeViewDragMouseUp;
            }
        }

        /// <summary>
        /// Clears a node's drag highlight and repaints its row. Its bounds are inflated
        /// horizontally by the tree's width, which covers the whole row.
        /// </summary>
        private static void ResetColor(TreeNode treeNode)
        {
            if (treeNode?.TreeView == null)
            {
                return;
            }

            treeNode.BackColor = Color.Empty;
            treeNode.ForeColor = Color.Empty;
            treeNode.TreeView.Invalidate(Rectangle.Inflate(treeNode.Bounds
                , treeNode.TreeView.Width, 0));
        }

        private void TreeViewDragLeave(object sender, EventArgs e)
        {
            ResetColor(_targetNode);
            ResetColor(_dragNode);
        }

        /// <summary>
        /// Ends or continues a drag. On drop or cancel, highlights are cleared and the scroll and
        /// expand timers are reset. On cancel, the selection goes back to the list view's current
        /// node, or to the dragged node when there is none.
        /// </summary>
        private void TreeViewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            bool dropCanceled = ListViewDragDropHandler.IsDropCancel(e);

            if (dropCanceled)
            {
                // The drop handler's own cancel test is applied before the action is examined.
                e.Action = DragAction.Cancel;
            }

            if (e.Action == DragAction.Cancel || e.Action == DragAction.Drop)
            {
                ResetColor(_targetNode);
                ResetColor(_dragNode);

                _expandTime = DateTime.MinValue;
                _scrollTime = DateTime.MinValue;

                // cancel
                if (e.Action == DragAction.Cancel)
                {
                    var treeview = (TreeviewAsset)sender;

                    if(treeview.ListView?.CurrentNode != null)
                    {
                        treeview.SelectedNode = treeview.ListView.CurrentNode;
                    }
                    else
                    {
                        treeview.SelectedNode = _dragNode;
                    }
                    
                    _targetNode = null;
                }

                _dragNode = null;
            }
            else
            {
                if (_dragNode != null)
                {
                    // While the drag continues, the source node stays marked with the system
                    // control color.
                    _dragNode.BackColor = System.Drawing.SystemColors.Control;
                }
            }
        }
        
        /// <summary>
        /// Native item drags start only with the left button. Any armed manual drag is dropped so
        /// the same drag does not start twice.
        /// </summary>
        private void TreeViewItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            _manualDragNode = null;
            BeginNodeDrag(e.Item as FolderBase);
        }

        /// <summary>
        /// Arms a manual drag for a left-press on a node outside its label and image, since label
        /// and image presses are left to ItemDrag. Nothing is armed while label editing is enabled.
        /// </summary>
        private void TreeViewDragMouseDown(object sender, MouseEventArgs e)
        {
            _manualDragNode = null;

            if (e.Button != MouseButtons.Left || LabelEdit)
            {
                return;
            }

            var hitInfo = HitTest(e.Location);

            if (hitInfo.Location.HasAnyEnum(
                TreeViewHitTestLocations.Label,
                TreeViewHitTestLocations.Image))
            {
                return;
            }

            if (!IsNodeHit(hitInfo))
            {
                return;
            }

            _manualDragNode = hitInfo.Node as FolderBase;
            _manualDragOrigin = e.Location;
        }

        /// <summary>
        /// Starts the armed drag once the pointer moves at least half the system drag size on
        /// either axis. Example: with a 4x4 drag size, moving 2 px horizontally starts it.
        /// Releasing the left button first disarms it.
        /// </summary>
        private void TreeViewDragMouseMove(object sender, MouseEventArgs e)
        {
            if (_manualDragNode == null)
            {
                return;
            }

            if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
            {
                _manualDragNode = null;
                return;
            }

            var dragSize = SystemInformation.DragSize;

            if (Math.Abs(e.X - _manualDragOrigin.X) < dragSize.Width / 2
                && Math.Abs(e.Y - _manualDragOrigin.Y) < dragSize.Height / 2)
            {
                return;
            }

            var dragNode = _manualDragNode;
            _manualDragNode = null;
            BeginNodeDrag(dragNode);
        }

        private void TreeViewDragMouseUp(object sender, MouseEventArgs e)
        {
            _manualDragNode = null;
        }

        /// <summary>
        /// Starts a drag of the node and, when it is selected, of the whole selection. Each dragged
        /// node must have a handler that allows dragging. DoDragDrop does not return until the drag
        /// finishes.
        /// </summary>
        private void BeginNodeDrag(FolderBase dragNode)
        {
            _dragNode = dragNode;

            if (_dragNode == null
                || _dragNode.DragDropHandler == null
                || !_dragNode.DragDropHandler.AllowDrag)
            {
                _dragNode = null;
                return;
            }

            _expandTime = DateTime.MinValue;
            _scrollTime = DateTime.MinValue;

            // Refuses drags of mixed node types and drags that include a node together with its
            // descendant.
            if (!GetNodesForCopy(out var selNodes, _dragNode))
            {
                _dragNode = null;
                return;
            }
            
            bool hasDisabletToDrag = selNodes.Select(node => node as FolderBase)
                .Any(node => node?.DragDropHandler == null || !node.DragDropHandler.AllowDrag);

            if (hasDisabletToDrag)
            {
                return;
            }

            var dragData = new Prinotix.Forms.ShellControls.DragData(selNodes);

            DoDragDrop(dragData
                , (DragDropEffects.Copy 
                 | DragDropEffects.Move
                 | DragDropEffects.Link
                 | DragDropEffects.Scroll));
        }

        /// <summary>
        /// Builds the drag set: the whole selection if the focused node is part of it, otherwise
        /// just that node. SceneMaterialFolder nodes are excluded. The result is false when nothing
        /// remains, when a nested node had to be dropped, or when a node is not an instance of the
        /// first node's runtime type. Example: selecting A and its child A/B removes A/B, so the
        /// drag is refused.
        /// </summary>
        private bool GetNodesForCopy(out List<ShellTreeNode> selNodes, FolderBase focusedNode)
        {
            if (SelectedNodes.Contains(focusedNode))
            {
                selNodes = SelectedNodes.ToList();
            }
            else
            {
                selNodes = new List<ShellTreeNode> { focusedNode };
            }

            selNodes.RemoveAll(node => node == null || node is SceneMaterialFolder);
            
            bool isSubNodesSelected = false;
            selNodes = GetOptimizedDirs(selNodes, ref isSubNodesSelected);
            
            if (selNodes.Count < 1)
            {
                return false;
            }

            Type firstNodeType = selNodes.First().GetType();
            return !isSubNodesSelected && selNodes.All(n => firstNodeType.IsInstanceOfType(n));
        }

        /// <summary>
        /// Removes redundant entries from the nodes. After sorting by level, a node is dropped if
        /// an earlier node contains it in the tree. A node with a shell object is also dropped if
        /// its Name equals, is an ancestor of, or descends from the Name of an earlier node.
        /// isSubnodesSelected reports whether anything was dropped.
        /// </summary>
        private static List<ShellTreeNode> GetOptimizedDirs(
            IReadOnlyCollection<ShellTreeNode> directories, ref bool isSubnodesSelected)
        {
            List<ShellTreeNode> dirs = new List<ShellTreeNode>();

            if (directories == null || directories.Count == 0)
            {
                return dirs;
            }

            dirs.AddRange(directories);
            dirs.RemoveAll(node => node == null);
            // Sorting shallow nodes first lets each outer loop index act as the potential
            // ancestor.
            dirs.Sort(new TreeNodesByLevelSorter());

            HashSet<ShellTreeNode> remPaths = new HashSet<ShellTreeNode>();

            for (int i = 0; i < dirs.Count; i++)
            {
                ShellTreeNode dir1 = dirs[i];
                if (remPaths.Contains(dir1))
                {
                    continue;
                }

                for (int j = i + 1; j < dirs.Count; j++)
                {
                    ShellTreeNode dir2 = dirs[j];

                    if (ReferenceEquals(dir1, dir2) || remPaths.Contains(dir2))
                    {
                        continue;
                    }

                    if (dir1.Level < dir2.Level && dir1.Nodes.ContainsRecursive(dir2))
                    {
                        remPaths.Add(dir2);
                    }
                }
            }

            var dir1s = new List<ShellTreeNode>(dirs);
            // The path comparison only applies to nodes backed by a shell object.
            dir1s.RemoveAll(nd => nd.NodeShell == null);

            for (int i = 0; i < dir1s.Count; i++)
            {
                ShellTreeNode dir1 = dir1s[i];
                if (remPaths.Contains(dir1))
                {
                    continue;
                }

                for (int j = i + 1; j < dir1s.Count; j++)
                {
                    ShellTreeNode dir2 = dir1s[j];

                    if (ReferenceEquals(dir1, dir2) || remPaths.Contains(dir2))
                    {
                        continue;
                    }

                    if (AssetPath.IsPathEquals(dir1.Name, dir2.Name)
                        || AssetPath.IsPathAncestorOf(dir1.Name, dir2.Name)
                        || AssetPath.IsPathAncestorOf(dir2.Name, dir1.Name))
                    {
                        remPaths.Add(dir2);
                    }
                }
            }

            dirs.RemoveAll(remPaths.Contains);
            isSubnodesSelected = remPaths.Count > 0;

            return dirs;
        }

        /// <summary>
        /// Tracks the node under the pointer and asks its DragDropHandler, or the tree's own
        /// handler over empty space, for the effect. A selected archive node forces Copy. Unless
        /// the effect is Scroll, the hover also drives auto-scroll and auto-expand.
        /// </summary>
        private void TreeViewDragOver(object sender, DragEventArgs e)
        {
            TreeviewAsset treeView = sender as TreeviewAsset;
            Point targetPoint = treeView.PointToClient(new Point(e.X, e.Y));
            FolderBase previousTarget = _targetNode;

            var info = treeView.HitTest(targetPoint);
            if (!treeView.IsNodeHit(info))
            {
                _targetNode = null;
            }
            else
            {
                _targetNode = (FolderBase)treeView.GetNodeAt(targetPoint);
            }

            // Highlights are reset when the target changes, and also on every move over empty
            // space.
            if (!ReferenceEquals(previousTarget, _targetNode) || _targetNode == null)
            {
                ResetColor(previousTarget);
                ResetColor(_targetNode);
            }

            DragDropHandler handler = _targetNode != null 
                ? _targetNode.DragDropHandler 
                : DragDropHandler;

            var dragDropEffect = handler.GetDragDropEffect(e.Data);

            if (treeView.SelectedNode is ShellTreeNode selectedItem 
                && selectedItem.IsArchive())
            {
                dragDropEffect = DragDropEffects.Copy;
            }

            e.Effect = dragDropEffect;

            if (dragDropEffect != DragDropEffects.Scroll)
            {
                ScrolExpandNode(treeView, targetPoint, previousTarget);
            }
        }

        /// <summary>
        /// Recomputes whether the drop point is on a node, raises BeforeDragDrop, and then lets the
        /// chosen handler process the data. Subscribers see e first, so setting its Effect to None
        /// skips the drop.
        /// </summary>
        private void TreeViewDragDrop(object sender, DragEventArgs e)
        {
            ResetColor(_dragNode);
            ResetColor(_targetNode);

            if (e.Effect == DragDropEffects.Scroll)
            {
                return;
            }

            TreeviewAsset treeView = sender as TreeviewAsset;
            Point targetPoint = treeView.PointToClient(new Point(e.X, e.Y));

            var info = treeView.HitTest(targetPoint);
            if (!treeView.IsNodeHit(info))
            {
                _targetNode = null;
            }

            DragDropHandler handler = _targetNode != null 
                ? _targetNode.DragDropHandler 
                : DragDropHandler;
            
            BeforeDragDrop?.Invoke(this, e);

            if (e.Effect != DragDropEffects.None && handler != null)
            {
                handler.HandleDrop(e.Data);
            }

            ResetColor(_dragNode);
            ResetColor(_targetNode);
        }

        /// <summary>
        /// Scrolls one line toward the nearer edge when the pointer is within SCROLL_REGION pixels
        /// of the top or bottom, at most once every 250 ms. A collapsed node kept under the pointer
        /// for more than 750 ms, with no scroll on this pass, is expanded.
        /// </summary>
        private void ScrolExpandNode(TreeView treeView, Point targetPoint, FolderBase previousTarget)
        {
            // Если был перемещен указатель на другой узел обновляем счетчик времени удержания
            if (previousTarget != null && !ReferenceEquals(previousTarget, _targetNode))
            {
                _expandTime = DateTime.Now;
            }

            bool isScroll = false;

            if ((DateTime.Now - _scrollTime).TotalMilliseconds > 250)
            {
                if (targetPoint.Y + SCROLL_REGION > treeView.ClientRectangle.Height)
                {
                    SendMessage(treeView.Handle, Win32Api.WM_VSCROLL, Win32Api.SB_LINEDOWN, 0);
                    _scrollTime = DateTime.Now;
                    isScroll = true;
                }
                else if (targetPoint.Y < treeView.ClientRectangle.Top + SCROLL_REGION)
                {
                    SendMessage(treeView.Handle, Win32Api.WM_VSCROLL, Win32Api.SB_LINEUP, 0);
                    _scrollTime = DateTime.Now;
                    isScroll = true;
                }
            }

            // Когда завершена предыдущая прокрутка и указатель в удержании
            if (!isScroll
                && previousTarget != null
                && ReferenceEquals(previousTarget, _targetNode)
                && !_targetNode.IsExpanded
                && _expandTime != DateTime.MinValue)
            {
                if ((DateTime.Now - _expandTime).TotalMilliseconds > 750)
                {
                    // Неофициальное решение.
                    // Переходим к последней коллекции узлов, если узел не прокручен
                    var topNode = _targetNode.TreeView.TopNode;
                    _targetNode.Expand();

                    _expandTime = DateTime.Now;

                    if (_targetNode.IsExpanded)
                    {
                        TreeNodeExtension.EnsureVisibleFixScrolling(topNode);
                    }
                }
            }

            // Timers left at MinValue start counting from this pass, so the first interval is
            // measured from now.
            if (_scrollTime == DateTime.MinValue)
            {
                _scrollTime = DateTime.Now;
            }

            if (_expandTime == DateTime.MinValue)
            {
                _expandTime = DateTime.Now;
            }
        }

        #endregion

        /// <summary>
        /// Returns a new 32-bit ARGB bitmap the same size as inputImage, which the caller must
        /// dispose. A 1-pixel vertical line in the given color runs down column 0, from a quarter
        /// to three quarters of the height. The input image is drawn over it. Example: for a 16 px
        /// high image the line runs from Y 4 to Y 12.
        /// </summary>
        internal static Image ps(Image inputImage, Color color)
        {
            Bitmap temp = new Bitmap(inputImage.Width, inputImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(temp))
            {
                using (Pen black = new Pen(color, +1))
                {
                    PointF begin = new PointF(0f, inputImage.Height / 4f);
                    PointF end = new PointF(0f, inputImage.Height - inputImage.Height / 4f);
                    g.DrawLines(black, new PointF[] { begin, end });
                }
                g.DrawImage(inputImage, 0, 0);
            }
            return temp;
        }
    }
}
