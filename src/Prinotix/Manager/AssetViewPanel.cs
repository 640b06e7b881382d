using System;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Prinotix.Drawing;
using Prinotix.Forms;
using static Prinotix.Forms.NativeMethods;
using Prinotix.Resources;
using Label = Prinotix.Forms.Label;

namespace Prinotix.Manager;

public sealed class AssetViewPanel : AssetViewer
{
    private class TransparentPanel : TableLayoutPanel
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            SetStyle(ControlStyles.CacheText | ControlStyles.OptimizedDoubleBuffer, value: true);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, value: false);
        }

        protected override CreateParams CreateParams
        {
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                CreateParams createParams = base.CreateParams;
                // The extra extended styles are OR-ed in, so the base styles are kept.
                createParams.ExStyle |= 33554464;
                return createParams;
            }
        }
    }

    private TransparentPanel panelPrevNext;

    private Panel panel1;

    internal Label labelNext;

    private Label labelPrev;

    /// <summary>
    /// This stays zero until SetListView is called; the click handlers use it as given.
    /// </summary>
    private IntPtr _listViewHandle;

    public AssetViewPanel()
    {
        InitializeComponent();
        labelPrev.Cursor = Cursors.Hand;
        labelNext.Cursor = Cursors.Hand;
        Size maxSize = labelNext.Size;
        // 18x18 minus 2 gives a 16x16 cap, so each arrow stays 2 px under its label's designed
        // size.
        maxSize -= new Size(2, 2);
        labelPrev.BackgroundImageLayout = labelNext.BackgroundImageLayout = ImageLayout.Stretch;
        labelPrev.MaximumSize = (labelNext.MaximumSize = maxSize);
        panelPrevNext.ParentChanged += PanelPrevNext_ParentChanged;
        base.OnViewportChanged += AssetViewPanel_OnViewportChanged;
        SetDefaultMedia(AssetViewer.MediaType.Video);
    }

    private void AssetViewPanel_OnViewportChanged(object sender)
    {
        if (sender is System.Windows.Controls.Grid grid)
        {
            WindowsFormsHost windowsFormsHost = new WindowsFormsHost();
            windowsFormsHost.Child = panelPrevNext;
            windowsFormsHost.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            windowsFormsHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            // This runs after Child is set, so the dimmed images win over any ParentChanged that
            // the assignment raised with the panel, not the host, as sender.
            PanelPrevNext_ParentChanged(windowsFormsHost, EventArgs.Empty);
            grid.Children.Add(windowsFormsHost);
        }
        else if (sender is Control control)
        {
            // Adding the panel to a WinForms parent raises ParentChanged, which takes the non-host
            // branch.
            control.Controls.Add(panelPrevNext);
        }
    }

    public void SetListView(IntPtr handle)
    {
        _listViewHandle = handle;
    }

    /// <summary>
    /// This reuses the click handler so keyboard and mouse stepping behave the same.
    /// </summary>
    public void PreviousItem()
    {
        labelPrev_Click(labelPrev, EventArgs.Empty);
    }

    public void NextItem()
    {
        labelNext_Click(labelNext, EventArgs.Empty);
    }

    private void InitializeComponent()
    {
        panelPrevNext = new TransparentPanel();
        labelPrev = new Label();
        panel1 = new Panel();
        labelNext = new Label();
        panel1.SuspendLayout();
        panelPrevNext.SuspendLayout();
        panelPrevNext.ColumnCount = 3;
        panelPrevNext.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        panelPrevNext.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40f));
        panelPrevNext.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        panelPrevNext.Controls.Add(panel1, 1, 0);
        panelPrevNext.Dock = DockStyle.Bottom;
        panelPrevNext.Location = new Point(0, 446);
        panelPrevNext.Name = "panelPrevNext";
        panelPrevNext.RowCount = 1;
        panelPrevNext.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        panelPrevNext.Size = new Size(560, 24);
        panelPrevNext.TabIndex = 8;
        labelNext.Dock = DockStyle.Right;
        labelNext.Location = new Point(16, 0);
        labelNext.Name = "labelNext";
        labelNext.Size = new Size(18, 18);
        labelNext.TabIndex = 6;
        labelNext.Click += labelNext_Click;
        labelPrev.Dock = DockStyle.Left;
        labelPrev.Location = new Point(0, 0);
        labelPrev.Name = "labelPrev";
        labelPrev.Size = new Size(18, 18);
        labelPrev.TabIndex = 5;
        labelPrev.Click += labelPrev_Click;
        panel1.Controls.Add(labelNext);
        panel1.Controls.Add(labelPrev);
        panel1.Location = new Point(263, 3);
        panel1.Name = "panel1";
        panel1.Size = new Size(34, 18);
        panel1.TabIndex = 6;
        Controls.Add(panelPrevNext);
        panelPrevNext.ResumeLayout(false);
        panel1.ResumeLayout(false);
    }

    private void labelPrev_Click(object sender, EventArgs e)
    {
        RemoteHelper.GetWindowThreadProcessId(_listViewHandle, out int processId);
        // false steps backward and true steps forward, using the process that owns the list view.
        RemoteHelper.SelectNextItem(_listViewHandle, processId, false);
    }

    private void labelNext_Click(object sender, EventArgs e)
    {
        RemoteHelper.GetWindowThreadProcessId(_listViewHandle, out int processId);
        RemoteHelper.SelectNextItem(_listViewHandle, processId, true);
    }

    private void PanelPrevNext_ParentChanged(object sender, EventArgs e)
    {
        panelPrevNext.BackColor = (panel1.BackColor = (labelPrev.BackColor = labelNext.BackColor = Color.Transparent));
        // Only the manual call from the viewport handler passes the host as sender. Normal
        // ParentChanged events pass the panel, and they re-dock it to the bottom.
        if (!(sender is WindowsFormsHost))
        {
            labelPrev.BackgroundImage = ImageResources.previous;
            labelNext.BackgroundImage = ImageResources.next;
            panelPrevNext.Dock = DockStyle.Bottom;
        }
        else
        {
            labelPrev.BackgroundImage = Image(ImageResources.previous);
            labelNext.BackgroundImage = Image(ImageResources.next);
        }
    }

    internal static Image Image(Image source)
    {
        return source.MixColor(Color.Black, 0.2f, true);
    }
}
