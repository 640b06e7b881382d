/*
 * Turns a TreeView into a tree with grid columns for scene files. ColumnHeaderCollection holds
 * headers that the view draws itself: OnDrawNode paints column 0 from the node text and later
 * columns from TreeListViewSubItem text, which is read from the node's MaxFile by position.
 * OnMouseMove and OnMouseDown share _columnResized, so hovering over a column edge arms a
 * drag-resize and stops a press from changing the selection. OnSizeChanged measures every node to
 * size the columns and gives column 1 the leftover width, and collapse is cancelled so expanded
 * branches stay open.
 */
using Prinotix.Drawing;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Header list with no ListView behind it; each header added gets its list position as
    /// DisplayIndex.
    /// </summary>
    public sealed class ColumnHeaderCollection : System.Collections.CollectionBase
    {
        private TreeView _parent;

        internal ColumnHeaderCollection(TreeView treeView)
        {
            _parent = treeView;
        }

        public ColumnHeader this[int index]
        {
            get
            {
                // Reads never throw: for a negative or too large index, such as -1 or Count, the
                // swallowed exception or failed check leaves this fresh, unattached header as the
                // result. DisplayIndex is rewritten to the requested index on every successful
                // read.
                ColumnHeader result = new ColumnHeader();
                try
                {
                    if (this.List.Count > index)
                    {
                        result = this.List[index] as ColumnHeader;
                    }

                    if (null != result)
                    {
                        result.DisplayIndex = index;
                    }
                }
                catch
                {

                }

                return result;
            }
            set { this.List[index] = value; }
        }

        public int Add(ColumnHeader colhead)
        {
            // IList.Add returns the new position, which becomes both DisplayIndex and the result;
            // the third header added gets 2.
            return colhead.DisplayIndex = this.List.Add(colhead);
        }

        public ColumnHeader Add(string str, int width, HorizontalAlignment textAlign)
        {
            ColumnHeader ch = new ColumnHeader { Text = str, Width = width, TextAlign = textAlign };
            // Locking on SyncRoot serializes this with AddRange, so the position returned by Add
            // belongs to this header.
            lock (this.List.SyncRoot)
            {
                ch.DisplayIndex = this.List.Add(ch);
            }

            return ch;
        }

        public void AddRange(IEnumerable<ColumnHeader> items)
        {
            // The whole range is added under one lock, so its headers get consecutive positions.
            lock (this.List.SyncRoot)
            {
                foreach (ColumnHeader item in items)
                {
                    item.DisplayIndex = this.List.Add(item);
                }
            }
        }
    }

    public class MaxTreeListView : TreeListView
    {
        private ColumnHeaderCollection _columns;
        /// <summary>
        /// Index of the column whose right edge is under the pointer, or -1 for none; hover sets
        /// it, and press and drag read it.
        /// </summary>
        private int _columnResized = -1;

        public MaxTreeListView(Plugin plugin) : base()
        {
            this.Plugin = plugin;

            DoubleBuffered = true;
            // Painting everything in WM_PAINT with double buffering avoids flicker from the
            // owner-drawn rows and grid lines.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public ColumnHeaderCollection Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new ColumnHeaderCollection(this);
                }
                return _columns;
            }
        }

        public TreeListViewNode SelectedNode
        {
            get { return (TreeListViewNode)base.SelectedNode; }
            set { base.SelectedNode = value; }
        }

        /// <summary>
        /// Flattens the tree depth-first in pre-order: a node comes before all its descendants, and
        /// they come before its next sibling. For roots A (children B, C) and D, the result is A,
        /// B, C, D.
        /// </summary>
        public TreeListViewNode[] Items
        {
            get
            {
                List<TreeListViewNode> nodeList = new List<TreeListViewNode>(Nodes.Count);

                foreach (TreeListViewNode node in Nodes)
                {
                    GetAllNodes(node, ref nodeList);
                }

                return nodeList.ToArray();
            }
        }

        private static void GetAllNodes(TreeListViewNode topNode, ref List<TreeListViewNode> nodes)
        {
            nodes.Add(topNode);

            foreach (TreeListViewNode node in topNode.Nodes)
            {
                GetAllNodes(node, ref nodes);
            }
        }

        /// <summary>
        /// Walks every node and descendant for one column. For index 0 it records the widest right
        /// edge (Bounds.X plus width, so indentation counts) in columnMainWidth; twid only ends up
        /// as the last node's text width, and OnSizeChanged overwrites column 0 afterwards. For
        /// later columns it measures subitem index-1, and a wider text sets twid to its width plus
        /// 8, so 100 px against 60 gives 108.
        /// </summary>
        private void AutoSetColWidth(TreeNodeCollection nodes, ref int twid, ref int columnMainWidth, int index)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (index > 0)
                {
                    if (((TreeListViewNode)nodes[i]).SubItems.Count > 0)
                    {
                        int wid = GetStringWidth(((TreeListViewNode)nodes[i]).SubItems[index - 1].Text);
                        if (wid > twid)
                        {
                            twid = wid + 8;
                        }
                    }
                }
                else
                {
                    twid = GetStringWidth(nodes[i].Text);
                    if (nodes[i].Bounds.Width + nodes[i].Bounds.X > columnMainWidth)
                    {
                        columnMainWidth = nodes[i].Bounds.Width + nodes[i].Bounds.X;
                    }
                }

                if (nodes[i].Nodes.Count > 0)
                {
                    AutoSetColWidth(nodes[i].Nodes, ref twid, ref columnMainWidth, index);
                }
            }
        }

        //スクリーン幅の文字列幅を取得する。
        private int GetStringWidth(string s)
        {
            // MeasureText returns whole pixels in the control's Font, so the cast to int loses
            // nothing.
            SizeF sizef = TextRenderer.MeasureText(s, Font);
            return (int)sizef.Width;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // While an edge is armed, a press starts a resize and leaves the selection alone;
            // otherwise the node under the pointer is selected, or null over empty space.
            if (_columnResized == -1)
            {
                SelectedNode = GetNodeAt(e.X, e.Y) as TreeListViewNode;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point point = e.Location;

            // Hover walks the right edges of all columns but the last, and a band 8 px wide,
            // starting 3 px left of each edge, arms resizing. With widths 100 and 150, x from 97
            // to 104 arms column 0 and x from 247 to 254 arms column 1.
            if (e.Button == MouseButtons.None)
            {
                int width = 0;
                for (int i = 0; i < (this.Columns.Count - 1); i++)
                {
                    width += this.Columns[i].Width;
                    Rectangle rectangle = new Rectangle(new Point(width - 3, 0), new Size(8, ClientSize.Height));

                    if (rectangle.Contains(point))
                    {
                        this.Cursor = Cursors.SizeWE;
                        _columnResized = i;
                        break;
                    }

                    this.Cursor = Cursors.Arrow;
                    _columnResized = -1;
                }
            }
            else if ((_columnResized != -1) && (e.Button == MouseButtons.Left))
            {
                // startPos is the armed column's right edge, the sum of widths up to and including
                // it. The pointer's distance past it is added to this column, kept at least 5 px,
                // and taken from the next one. Example: widths 100 and 150 with column 0 armed and
                // the pointer at x=120 become 120 and 130.
                int startPos = 0;
                for (int i = 0; i <= _columnResized; i++)
                {
                    startPos += this.Columns[i].Width;
                }

                int newWidth = this.Columns[_columnResized].Width + (point.X - startPos);
                if (newWidth < 5)
                {
                    newWidth = 5;
                }

                this.Columns[_columnResized].Width = newWidth;
                // next column resize
                if (_columnResized < (this.Columns.Count - 1))
                {
                    int index = _columnResized + 1;
                    this.Columns[index].Width = this.Columns[index].Width - (point.X - startPos);
                }

                // Invalidate followed by Update repaints at once, so the grid lines follow the
                // drag.
                Invalidate();
                Update();
            }
            else
            {
                // Any other button state, such as a left drag with no armed edge or a right drag,
                // disarms resizing.
                this.Cursor = Cursors.Arrow;
                _columnResized = -1;
            }

            base.OnMouseMove(e);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Custom painting runs only when there are columns. base.OnDrawNode runs afterwards in
            // both cases, except when a zero-height node returns early below.
            if (Columns.Count > 0)
            {
                TreeListViewNode node = (TreeListViewNode)e.Node;
                Color lineColor = ColorTheme.GetGridLineColor(BackColor);
                using (Pen pen = new Pen(lineColor, 1))
                {
                    Color backColor = BackColor;
                    Color foreColor = ForeColor;

                    // Color precedence: a current scene gets white on steel blue, a selected row
                    // under full-row select overrides that with the theme highlight, and a
                    // disabled file's text is then blended halfway toward the chosen background.
                    if (node.File != null && node.File.IsCurrent)
                    {
                        foreColor = Color.White;
                        backColor = Color.SteelBlue;
                    }

                    if (e.Node.IsSelected && FullRowSelect)
                    {
                        backColor = ColorTheme.HighlightBack;
                        foreColor = ColorTheme.HighlightFore;
                    }

                    if (node.File != null && node.File.IsDisabled)
                    {
                        foreColor = Colors.Mix(foreColor, backColor, 0.5f);
                    }

                    using (SolidBrush back = new SolidBrush(backColor))
                    {
                        using (SolidBrush fore = new SolidBrush(foreColor))
                        {
                            // Column 0's background starts at x=0, not at the node's indent, while
                            // its text starts 4 px right of Bounds.X.
                            e.Graphics.FillRectangle(back, 0, e.Node.Bounds.Y, Columns[0].Width, e.Node.Bounds.Height);

                            using (StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit))
                            {
                                // Text is placed so its bottom sits 2 px above the row's bottom.
                                // Trimming is set only after the node text is drawn, so path
                                // ellipsis applies to subitems alone.
                                e.Graphics.DrawString(e.Node.Text, Font, fore, e.Node.Bounds.X + 4, e.Node.Bounds.Y + e.Node.Bounds.Height - Font.Height - 2, stringFormat);
                                stringFormat.Trimming = StringTrimming.EllipsisPath;

                                // Subitem i goes in column i+1, whose left edge is the sum of
                                // widths of columns 0..i. With widths 120, 200 and 80, subitem 0
                                // starts at x=120 and subitem 1 at x=320. Each left divider runs
                                // from the row top to past the client bottom, so dividers continue
                                // below the last row.
                                for (int i = 0; i < node.SubItems.Count; i++)
                                {
                                    TreeListViewSubItem item = node.SubItems[i];
                                    int startPos = 0;
                                    for (int j = 0; j <= i; j++)
                                    {
                                        startPos += Columns[j].Width;
                                    }

                                    e.Graphics.FillRectangle(back, startPos, e.Node.Bounds.Y, Columns[i + 1].Width, e.Node.Bounds.Height);
                                    e.Graphics.DrawString(item.Text, Font, fore, startPos + 4, e.Node.Bounds.Y + e.Node.Bounds.Height - Font.Height - 2, stringFormat);

                                    // Draw column lines
                                    e.Graphics.DrawLine(pen, startPos, e.Node.Bounds.Top, startPos, e.Node.Bounds.Bottom + this.ClientSize.Height);
                                }
                            }
                        }
                    }

                    // Draw row lines
                    if (e.Node.Bounds.Height == 0)
                    {
                        return;
                    }

                    // Horizontal lines go from this row's bottom to the client edge, one row
                    // height apart, so the empty area below the nodes still shows a grid. A
                    // zero-height node returns first because the loop would never advance.
                    int bottom = e.Node.Bounds.Bottom;
                    while (bottom < ClientSize.Height)
                    {
                        e.Graphics.DrawLine(pen, 0, bottom, ClientSize.Width, bottom);
                        bottom += e.Node.Bounds.Height;
                    }
                }
            }

            base.OnDrawNode(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Waits for the handle because measuring reads node Bounds from the native control.
            if (this.IsHandleCreated && Columns.Count > 0)
            {
                // Each column first gets its measured content width. Column 0 then becomes the
                // widest right edge (at least 60) plus 18, and with three or more columns, column
                // 1 takes the client width left over. Example: client 800, edge 150 and columns
                // from index 2 summing 200 give column 0 = 168 and column 1 = 800 - (168 + 200) =
                // 432. With exactly two columns, column 1 keeps its measured width.
                int columnMainWidth = 0;
                for (int i = 0; i < Columns.Count; i++)
                {
                    int twid = 0;
                    AutoSetColWidth(Nodes, ref twid, ref columnMainWidth, i);
                    Columns[i].Width = twid;
                }

                if (columnMainWidth < 60)
                {
                    columnMainWidth = 60;
                }

                if (Columns.Count >= 3)
                {
                    int length = 0;
                    for (int j = 2; j < Columns.Count; j++)
                    {
                        length += Columns[j].Width;
                    }

                    Columns[1].Width = ClientSize.Width - (columnMainWidth + 18 + length);
                }

                Columns[0].Width = columnMainWidth + 18;
                Refresh();
            }
            base.OnSizeChanged(e);
        }

        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
        {
            // Every collapse request that reaches this override is cancelled, so expanded branches
            // stay open.
            e.Cancel = true;
        }

        public AssetListView ListView { get; internal set; }
        public Plugin Plugin { get; private set; }
    }

    [Serializable, TypeConverter(typeof(TreeNodeConverter))]
    public class TreeListViewNode : TreeNode
    {
        private TreeListViewSubItemCollection _subitems;

        public TreeListViewNode()
        {

        }

        public TreeListViewNode(string text, bool check) : base(text)
        {
            Checked = check;
        }

        /// <summary>
        /// Binds node and file both ways through file.TreeNode, falls back to a placeholder when
        /// the file name is blank, and reserves three subitems for path, scene type and status. The
        /// checkbox starts checked only when the file is not disabled.
        /// </summary>
        public TreeListViewNode(MaxFile file)
        {
            string name = Prinotix.IO.AssetPath.GetFileName(file.AssetFileName);
            if (string.IsNullOrWhiteSpace(name)) name = "Untitled Scene";
            file.TreeNode = this;
            File = file;
            Text = name;
            SubItems.AddRange(new string[3]);
            this.Checked = !file.IsDisabled;
        }

        public MaxFile File { get; private set; }

        public TreeListViewSubItemCollection SubItems
        {
            get
            {
                if (_subitems == null)
                {
                    _subitems = new TreeListViewSubItemCollection(this);
                }
                return _subitems;
            }
        }

        /// <summary>
        /// State is restored by TreeNode.Deserialize alone, so File stays null on a deserialized
        /// node and its subitems read as empty.
        /// </summary>
        protected TreeListViewNode(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
        {
            Deserialize(serializationInfo, streamingContext);
        }
    }

    public class TreeListViewSubItem
    {
        //This object's Parent List Item
        private readonly TreeListViewNode owner;

        public TreeListViewSubItem(TreeListViewNode parentListItem)
        {
            owner = parentListItem;
        }

        /// <summary>
        /// Nothing is stored: text is read from the owner's File on every access and chosen by this
        /// subitem's position. Position 0 is the asset path, 1 the scene type and 2 the status; a
        /// null file or path gives an empty string.
        /// </summary>
        public string Text
        {
            get
            {
                if (owner.File == null || owner.File.AssetFilePath == null) return string.Empty;
                switch (Index)
                {
                    case 0: return owner.File.AssetFilePath;
                    case 1: return owner.File.SceneType.ToString();
                    case 2: return owner.File.FileStatus.ToString();
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// A linear IndexOf over the owner's subitems on each read; a subitem that is not found
        /// gives -1, which falls to the empty default.
        /// </summary>
        public int Index => owner.SubItems.IndexOf(this);
    }

    public class TreeListViewSubItemCollection : List<TreeListViewSubItem>
    {
        private readonly TreeListViewNode owner;

        public TreeListViewSubItemCollection(TreeListViewNode parentListItem)
        {
            owner = parentListItem;
        }

        /// <summary>
        /// Text comes from the owner node, so only the number of subitems added matters here; the
        /// result is the new Count.
        /// </summary>
        public int Add(string subItem)
        {
            Add(new TreeListViewSubItem(owner));
            return Count;
        }

        public int AddRange(IEnumerable<string> subItems)
        {
            foreach (string item in subItems)
            {
                Add(item);
            }
            return Count;
        }
    }
}
