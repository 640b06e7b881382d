using Prinotix.Extensions;

using Prinotix.IO;

using System;

using System.Collections.Generic;

using System.ComponentModel;

using System.Drawing;

using System.Drawing.Drawing2D;

using System.Drawing.Text;

using System.Drawing.Imaging;

using System.IO;

using System.Linq;

using System.Security.AccessControl;

using System.Windows.Forms;



using Prinotix.Forms.ShellControls;



namespace Prinotix.Forms

{

    /// <summary>

    /// Crumb for bread crumb navigation

    /// </summary>

    [DefaultEvent(nameof(CrumbClick))]

    [DefaultProperty(nameof(Text))]

    public sealed class Crumb : System.Windows.Forms.Panel

    {

        private const int RESERVED_SCROLL_WIDHT_PANE = 20;

        private System.Windows.Forms.Control _topParent = null;

        private readonly List<string> _directoriesList = null;

        private struct CrumbData

        {

            public string Path;

            public string Text;

            public bool Visible;

            public ShellTreeNode TreeNode;



            public override string ToString()

            {

                return string.Format("{0} Visible: {1}", Text, Visible);

            }

        }



        /// <summary>

        /// Occurs after crumb el was clicked

        /// </summary>

        public event EventHandler<CrumbClickEventArgs> CrumbClick;



        internal void OnCrumbClick(CrumbClickEventArgs e)

        {

            // Because we raise this event before the control gets "clicked" the "ActiveCrumb" is null when the event handler Click is called.

            this.ActiveCrumb = e.Element;

            CrumbClick?.Invoke(this, e);



            // The default EventHandler executed before the Control event

            if (e.CheckedAfter)

            {

                e.Element.Checked = true;

            }

        }



        /// <summary>

        /// Create Crumb

        /// </summary>

        /// <param name="path">The path</param>

        public Crumb(string path) : this()

        {

            this.Path = path;

            if (string.IsNullOrWhiteSpace(path))

            {

                _directoriesList = new List<string>();

                return;

            }

            // Splitting on the separator with RemoveEmptyEntries drops empty segments, so
            // "C:\Video\" gives ["C:", "Video"], and a path starting with two separators gives the
            // server name as the first entry.
            _directoriesList = path.Split(new[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // A Unix path's root "/" is no segment of the split: it stands first, where a drive would.
            if (System.IO.Path.DirectorySeparatorChar == '/' && path.StartsWith("/") && !path.StartsWith("//"))
                _directoriesList.Insert(0, "/");

            // For a path that starts with a double separator, the first segment (the server name)
            // is dropped, so the list starts at the share. The Count check keeps RemoveAt from
            // throwing when the path is only separators.
            if (path.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString() + System.IO.Path.DirectorySeparatorChar) && _directoriesList.Count > 0)

            {

                // Must be needed if drive is network drive

                _directoriesList.RemoveAt(0);

            }

        }



        /// <summary>

        /// Create Crumb

        /// </summary>

        /// <param name="treeNode">The treeNode</param>

        public Crumb(ShellTreeNode treeNode) : this()

        {

            this.TreeNode = treeNode;

            if (treeNode?.TreeView != null)

            {

                // FullPath is joined with the tree's own PathSeparator, so the segments line up
                // one-to-one with the node chain built later in UpdatePanelExplorerCrumbs.
                _directoriesList = treeNode.FullPath.Split(new string[] { treeNode.TreeView.PathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();

            }

            else

            {

                _directoriesList = new List<string>();

            }

        }



        private Crumb()

        {

            // ResizeRedraw and DoubleBuffered repaint the whole panel on resize without visible
            // flicker.
            this.ResizeRedraw = true;

            this.DoubleBuffered = true;

            this.Dock = DockStyle.Fill;

            this.ParentChanged += Crumb_ParentChanged;

        }



        /// <summary>
        /// Only a non-Crumb parent is tracked as the top parent. The handler is moved from the old
        /// parent to the new one, so a reparented crumb never reacts to the size of a container it
        /// has left.
        /// </summary>
        void Crumb_ParentChanged(object sender, EventArgs e)

        {

            // Subscribe to parents size changed

            if (this.Parent != null && this.Parent != _topParent && !(this.Parent is Crumb))

            {

                if (_topParent != null)

                {

                    _topParent.SizeChanged -= topParent_SizeChanged;

                }

                _topParent = this.Parent;

                if (_topParent != null)

                {

                    _topParent.SizeChanged += topParent_SizeChanged;

                }

            }

            else if (this.Parent == null && _topParent != null)

            {

                _topParent.SizeChanged -= topParent_SizeChanged;

                _topParent = null;

            }

        }



        protected override void Dispose(bool disposing)

        {

            if (disposing && _topParent != null)

            {

                _topParent.SizeChanged -= topParent_SizeChanged;

                _topParent = null;

            }

            base.Dispose(disposing);

        }



        void topParent_SizeChanged(object sender, EventArgs e)

        {

            // Skips the update before any elements exist or once the parent is detached or
            // disposed, because UpdatePanelExplorerCrumbs reads _topParent.ClientSize.
            if (this.Controls.Count == 0 || _topParent == null || _topParent.IsDisposed || _topParent.Parent == null)

            {

                return;

            }

            // Update crumbs controls

            UpdatePanelExplorerCrumbs();

        }



        /// <summary>

        /// Tree node associated with this element

        /// </summary>

        public ShellTreeNode TreeNode

        {

            get;

        }



        /// <summary>

        /// The path

        /// </summary>

        public string Path

        {

            get;

        }



        /// <summary>

        /// The active crumb or null if not active

        /// </summary>

        public CrumbElement ActiveCrumb { get; private set; }



        /// <summary>

        /// Returns a string that represents the crumb

        /// </summary>

        /// <returns>The base text and the crumb text</returns>

        public override string ToString()

        {

            return base.ToString() + " Text:" + this.Text;

        }



        /// <summary>

        /// Checks whether the given path exists in this crumb

        /// </summary>

        /// <param name="path"></param>

        /// <returns></returns>

        public bool Contains(string path)

        {

            // Cast throws if any child is not a CrumbElement. Every child added by
            // UpdateCrumbsControls is one.
            var list = this.Controls.Cast<CrumbElement>().ToList();



            return list.Any(element => AssetPath.IsPathEquals(element.Path, path));

        }



        /// <summary>

        /// Checks whether the given tree node exists in this crumb

        /// </summary>

        /// <param name="node">The tree node</param>

        /// <returns>True if an element holds the node</returns>

        public bool Contains(TreeNode node)

        {

            if (TreeNode == null)

            {

                return false;

            }

            var list = this.Controls.Cast<CrumbElement>().ToList();



            // TreeNode is null for elements built from a plain path, so this relies on the crumb
            // itself having a tree node.
            return list.Any(element => element.TreeNode.Equals(node));

        }



        /// <summary>

        /// Updates explorer crumbs visibility

        /// </summary>

        /// <param name="updateControls">Specifies whether all crumbs should be deleted and redrawn. If true, that could cause some quick crumbs flashing!</param>

        public void UpdatePanelExplorerCrumbs(bool updateControls = false)

        {

            // With no segments there is nothing to lay out, and _topParent is never read on this
            // path.
            if (_directoriesList == null || _directoriesList.Count == 0)

            {

                this.Controls.Clear();

                return;

            }



            // Before this call _topParent must be set, which happens once the crumb is added to a
            // non-Crumb parent.
            int maxCrumbWidth = _topParent.ClientSize.Width - RESERVED_SCROLL_WIDHT_PANE;

            var allElements = new List<CrumbData>();



            List<TreeNode> nodes = new List<TreeNode>();

            TreeNode currentNode = null;

            if (this.TreeNode != null)

            {

                var node = this.TreeNode;

                // Go the top to build bread crumb the full path

                while (node != null)

                {

                    currentNode = node;

                    node = (ShellTreeNode)currentNode.Parent;

                    nodes.Add(currentNode);

                }

            }

            // The walk goes from the leaf up to the root, so reversing puts nodes[0] at the root
            // and lets nodes[i] match _directoriesList[i].
            nodes.Reverse();



            /*

             * The first item could be as following

             * 1. C:\ (Because directory separator in the item was trimmed).

             * 2. Desktop

             * 3. Controlpanel

             */

            string topText = _directoriesList.First().TrimEnd(System.IO.Path.VolumeSeparatorChar);

            // Only for file-system paths does the walk start from the drive root, so elements get
            // real paths that Directory.Exists can check for subfolders.
            bool isPathFileSystem = AssetPath.IsLegalPath(this.Path) && Directory.Exists(Path);

            string fullPath = string.Empty;

            string iterateFullPath = string.Empty;

            // If the node exists

            if (currentNode != null)

            {

                fullPath = currentNode.Name;

            }

            else if (isPathFileSystem)

            {

                // e.G C:Video return Directory exists. But it's not a directory path and AssetPath.EnsureFolderPath fails

                // Why not use Split(System.IO.Path.DirectorySeparatorChar)? Unfortunately the last separator gets always removed in the split function.

                iterateFullPath = fullPath = System.IO.Path.GetPathRoot(this.Path);

            }



            // Don't aim to replicate Windows Explorer exactly. Windows Explorer always displays device name instead of path, but the path could be a network drive path

            var topItem = new CrumbData

            {

                Path = fullPath,

                Text = topText,

                Visible = true,

                TreeNode = (ShellTreeNode)currentNode

            };

            allElements.Add(topItem);



            using (var gfs = this.CreateGraphics())

            {

                // Width budget: the first, last and next-to-last segments are always reserved. For
                // example, a 520 px parent minus 20 reserved gives 500. With widths 60, 80 and 70,
                // 290 px is left for the middle segments.
                int firstWidth = GetElementWidth(allElements.First().Text, CrumbElement.ARROW_WIDTH /*Because display arrow*/, gfs);

                int lastWidth = 0;

                if (_directoriesList.Count > 1)

                {

                    lastWidth = GetElementWidth(_directoriesList.Last(), CrumbElement.ARROW_WIDTH /*Because display arrow*/, gfs);

                }

                // Other width leave fot others crumbs except the "..."

                int preLastWidth = 0;

                if (_directoriesList.Count > 2)

                {

                    preLastWidth = GetElementWidth(_directoriesList[_directoriesList.Count - 2], CrumbElement.ARROW_WIDTH /*Because display arrow*/, gfs);

                }



                // View animation of windows explorer: First the next to last and second next to last __directoriesList elements are hidden and

                // with a wider window 1 element then is shown with... and the last two directory segments. Remaining windows space indicates that the last two segments

                // matches the restriction(panel width)

                maxCrumbWidth = maxCrumbWidth - firstWidth - lastWidth - preLastWidth;

                int lastIter = _directoriesList.Count - 2;

                int usingWidth = firstWidth + lastWidth + preLastWidth;



                // If even the three fixed segments do not fit, the next-to-last one is dropped
                // from the reservation. It then goes into the middle loop and may be hidden like
                // the others.
                if (maxCrumbWidth < 0)

                {

                    maxCrumbWidth = _topParent.ClientSize.Width - RESERVED_SCROLL_WIDHT_PANE;

                    maxCrumbWidth = maxCrumbWidth - firstWidth - lastWidth;

                    lastIter = _directoriesList.Count - 1;

                    // No preLast for last visible

                    usingWidth = usingWidth - preLastWidth;

                }



                if (_directoriesList.Count > 2)

                {

                    // Middle segments are shown left to right while the budget lasts. The first
                    // one that does not fit, and every later one, is marked hidden even if a
                    // shorter later one would fit.
                    for (int i = 1; i < lastIter; i++)

                    {

                        string text = _directoriesList[i];

                        if (string.IsNullOrWhiteSpace(text))

                        {

                            continue;

                        }



                        fullPath = AssetPath.Combine(fullPath, text);



                        int width = GetElementWidth(text, CrumbElement.ARROW_WIDTH /*Because display arrow*/, gfs);



                        bool visible = true;



                        if (maxCrumbWidth - width >= 0)

                        {

                            maxCrumbWidth -= width;

                            usingWidth += width;

                        }

                        else

                        {

                            visible = false;

                        }

                        var element = new CrumbData

                        {

                            Text = text,

                            Visible = visible

                        };



                        // A tree node at the same depth takes precedence: its Name becomes the
                        // path. Otherwise the path is the built-up file-system path.
                        if (i < nodes.Count)

                        {

                            element.TreeNode = (ShellTreeNode)nodes[i];

                            element.Path = element.TreeNode.Name;

                        }

                        else

                        {

                            element.Path = fullPath;

                        }



                        allElements.Add(element);

                    }



                    // View animation of windows explorer: First the next to last and second next to last __directoriesList elements are hidden and

                    // with a wider window 1 element then is shown with... and the last two directory segments. Remaining windows space indicates that the last two segments

                    // matches the restriction(panel width)

                    if (lastIter == _directoriesList.Count - 2 && lastIter >= 0)

                    {

                        int currentIteration = lastIter;

                        // GetFullPath rebuilds the path from the root rather than reusing
                        // fullPath, because the loop above skips blank segments and may not reach
                        // this index.
                        fullPath = GetFullPath(iterateFullPath, lastIter);

                        string directoryName = _directoriesList[currentIteration];

                        var crumb = new CrumbData

                        {

                            Text = directoryName,

                            Visible = true

                        };

                        if (currentIteration < nodes.Count)

                        {

                            crumb.TreeNode = (ShellTreeNode)nodes[currentIteration];

                            crumb.Path = crumb.TreeNode.Name;

                        }

                        else

                        {

                            crumb.Path = fullPath;

                        }

                        allElements.Add(crumb);

                    }

                }



                // Last/pre-last

                if (_directoriesList.Count > 1)

                {

                    int currentIteration = _directoriesList.Count - 1;

                    string directoryName = _directoriesList.Last();

                    fullPath = GetFullPath(iterateFullPath, currentIteration);

                    var crumb = new CrumbData

                    {

                        Text = directoryName,

                        Visible = true,

                    };

                    if (currentIteration < nodes.Count)

                    {

                        crumb.TreeNode = (ShellTreeNode)nodes[currentIteration];

                        crumb.Path = crumb.TreeNode.Name;

                    }

                    else

                    {

                        crumb.Path = fullPath;

                    }

                    allElements.Add(crumb);

                }



                // Prevent flickering

                if (lastIter != allElements.Count - 1)

                {

                    // Resize to last/pre-last

                    if (usingWidth > _topParent.ClientSize.Width - RESERVED_SCROLL_WIDHT_PANE)

                    {

                        var crumb = new CrumbData

                        {

                            Text = allElements[lastIter].Text,

                            Visible = false,

                        };



                        // Because object is a struct we must change the struct in array

                        if (lastIter < nodes.Count)

                        {

                            crumb.TreeNode = (ShellTreeNode)nodes[lastIter];

                            crumb.Path = crumb.TreeNode.Name;

                        }

                        else

                        {

                            fullPath = GetFullPath(iterateFullPath, lastIter);

                            crumb.Path = fullPath;

                        }

                        allElements[lastIter] = crumb;

                    }

                }

            }



            UpdateCrumbsControls(allElements, updateControls);

        }



        /// <summary>
        /// Combines segments 1..endIndex onto the given root. Segment 0 is skipped because the root
        /// (for example from GetPathRoot) already covers it.
        /// </summary>
        private string GetFullPath(string fullPath, int endIndex)

        {

            for (int i = 1; i < _directoriesList.Count && i <= endIndex; i++)

            {

                string text = _directoriesList[i];

                fullPath = AssetPath.Combine(fullPath, text);

            }



            return fullPath;

        }



        /// <summary>
        /// With updateControls true, all elements are recreated. Otherwise the existing controls
        /// are updated by index, which assumes their count and order still match allElements.
        /// </summary>
        private void UpdateCrumbsControls(List<CrumbData> allElements, bool updateControls = false)

        {

            // Determine by path if folder exists

            bool IsDisplayArrow(int index, CrumbElement element)

            {

                if (element.Text == CrumbElement.HIDDEN_LABEL)

                {

                    return false;

                }

                if (element.TreeNode != null)

                {

                    return element.TreeNode?.Nodes.Count > 0;

                }



                // Every element except the last gets an arrow. The last gets one only if its
                // directory has subfolders, which touches the disk on every layout. A folder
                // that cannot be listed gets none.
                try

                {

                    return index < allElements.Count - 1 || Directory.Exists(element.Path)

                        && Directory.GetDirectories(element.Path, "*").Length != 0;

                }

                catch (UnauthorizedAccessException)

                {

                    return false;

                }

            }



            void SetMaxWidth(Control label)

            {

                int maxWidth = _topParent.Width - RESERVED_SCROLL_WIDHT_PANE;

                if (label.Bounds.Right > maxWidth)

                {

                    // Shrinks an element that runs past the parent's right edge, keeping 4 px of
                    // extra margin, so it is clipped instead of overflowing.
                    int toResize = (label.Bounds.Right - maxWidth) + 4;

                    label.MaximumSize = new System.Drawing.Size(label.Bounds.Width - toResize, _topParent.Height);

                }

                else

                {

                    label.MaximumSize = System.Drawing.Size.Empty;

                }

            }



            // Finds the right-most hidden element. Only that one is shown as the ellipsis, and the
            // other hidden ones stay invisible.
            int visibleIndex = -1;

            for (int i = allElements.Count - 1; i >= 0; i--)

            {

                var item = allElements[i];

                if (!item.Visible)

                {

                    visibleIndex = i;

                    break;

                }

            }



            if (updateControls)

            {

                // Remove all controls

                this.Controls.Clear();

                this.SuspendLayout();

                using (var gfs = this.CreateGraphics())

                {

                    for (int i = 0; i < allElements.Count; i++)

                    {

                        var item = allElements[i];

                        // Create new controls

                        var l = new CrumbElement(item.Path, item.TreeNode)

                        {

                            Text = item.Text,

                            Dock = DockStyle.Left,

                            TabStop = false

                        };



                        if (!item.Visible && i == visibleIndex)

                        {

                            l.Text = CrumbElement.HIDDEN_LABEL;

                        }

                        else

                        {

                            l.Visible = item.Visible;

                        }

                        this.Controls.Add(l);



                        // IsDisplayArrow needs l to have a parent, so the width is measured only
                        // after Add.
                        int arrowWidth = IsDisplayArrow(i, l) ? CrumbElement.ARROW_WIDTH : 0;

                        int width = this.GetElementWidth(l.Text, arrowWidth, gfs);



                        l.Size = new Size(width, this.Height);

                        // bring the new controls back because of the layout stack (Dock.Left)

                        l.BringToFront();



                        // Limit bounds

                        SetMaxWidth(l);

                    }

                }

                this.ResumeLayout(false);

                this.PerformLayout();

            }

            else

            {

                // Update existing labels

                var controls = this.Controls.Cast<Control>().ToList();

                // Controls are stored in reverse of the docking order, so reversing maps index i
                // to allElements[i].
                controls.Reverse();



                using (var gfs = this.CreateGraphics())

                {

                    for (int i = 0; i < allElements.Count; i++)

                    {

                        var item = allElements[i];

                        var l = controls[i] as CrumbElement;

                        if (l != null)

                        {

                            // Order is important (First hide than set text because text has to be shortened (...)

                            if (!item.Visible && i == visibleIndex)

                            {

                                l.Visible = true;

                                l.Text = CrumbElement.HIDDEN_LABEL;

                            }

                            else

                            {

                                l.Visible = item.Visible;

                                l.Text = item.Text;

                            }



                            int arrowWidth = IsDisplayArrow(i, l) ? CrumbElement.ARROW_WIDTH : 0;

                            int width = this.GetElementWidth(l.Text, arrowWidth, gfs);

                            l.Size = new Size(width, this.Height);



                            // Limit bounds

                            SetMaxWidth(l);

                        }

                    }

                }

            }

        }



        private int GetElementWidth(string text, int offset, Graphics gfs)

        {

            if (string.IsNullOrWhiteSpace(text))

            {

                return 0;

            }

            var sf = new StringFormat(StringFormatFlags.NoWrap);

            sf.Alignment = System.Drawing.StringAlignment.Near;

            sf.LineAlignment = System.Drawing.StringAlignment.Center;



            // TextRenderer -> GDI

            // Graphics -> GDI+



            // Don't use GDI for variable text cause of flickering.



            return (int)gfs.MeasureString(text, this.Font, this.Width, sf).Width + offset + 2; // For font autohinter. It shouldn't truncate the words.

        }

    }

}
