#nullable enable

using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.MaxBindings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Resources;
using Prinotix.Forms;

namespace Prinotix.Manager.Controls;

/// <summary>
/// Control to display a collection from the model library. Contains model and material gallery panels, as well
/// as option panels and object placement functionality.
/// </summary>
public sealed partial class ExplorerPanel : UserControl
{
    // Control's components, used to manage logic, events, or data handling, must be declared
    // before the initializer, to avoid exceptions when loading controls in design mode.
    private System.ComponentModel.IContainer? components;
    private ManagerContextMenu.CommandsContextMenu galleryContextMenu;
    private ContextMenuStrip contextMenuStripMatView;
    private ToolStripMenuItem matViewDetails;
    private ToolStripMenuItem matViewSmall;
    private ToolStripMenuItem matViewBig;
    private Panel PanelPlaceParent;
    private ToolTipAdvanced toolTip1;
    internal Panel BottomPanel;
    private ToolStripButtonEx button_3d_view;
    internal SplitContainerAdvanced GalleryPanelSplit;
    private SplitContainerAdvanced GalleryParent;
    internal ToolStripDropDownButton materialViewType;
    private ToolStripSplitButtonEx GalleryViewType;
    internal ToolStripProgressBar MaterialRenderProgressBar;
    internal Panel MaterialTreeViewPanel;
    private ToolStripEx toolStripGalleryTop;
    internal AssetViewer assetViewer;
    private SplitterButton ObjectPlaceSplitterButton;
    private SplitterButton OptionSplitterButton;

    /// <summary>
    /// Required method for Designer support - do not modify the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        var componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ExplorerPanel));
        this.galleryContextMenu = new ManagerContextMenu.CommandsContextMenu(this.components);
        this.contextMenuStripMatView = new ContextMenuStrip(this.components);
        this.matViewDetails = new ToolStripMenuItem();
        this.matViewSmall = new ToolStripMenuItem();
        this.matViewBig = new ToolStripMenuItem();
        this.PanelPlaceParent = new Panel();
        this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
        this.BottomPanel = new Panel();
        this.ObjectPlaceSplitterButton = new SplitterButton();
        this.OptionSplitterButton = new SplitterButton();
        this.MaterialTreeViewPanel = new Panel();
        this.GalleryPanelSplit = new Prinotix.Forms.SplitContainerAdvanced();
        this.GalleryParent = new Prinotix.Forms.SplitContainerAdvanced();
        this.assetViewer = new AssetViewer();
        this.toolStripGalleryTop = new Prinotix.Forms.ToolStripEx();
        this.buttonGalleryTab = new Prinotix.Forms.ToolStripButtonEx();
        this.buttonMaterialTreeTab = new Prinotix.Forms.ToolStripButtonEx();
        this.buttonAssetsTab = new Prinotix.Forms.ToolStripButtonEx();
        this.GalleryViewType = new Prinotix.Forms.ToolStripSplitButtonEx();
        this.itemRows1 = new ToolStripMenuItem();
        this.itemRows2 = new ToolStripMenuItem();
        this.itemRows3 = new ToolStripMenuItem();
        this.itemRows4 = new ToolStripMenuItem();
        this.button_3d_view = new Prinotix.Forms.ToolStripButtonEx();
        this.materialViewType = new ToolStripDropDownButton();
        this.MaterialRenderProgressBar = new ToolStripProgressBar();
        this.contextMenuStripMatView.SuspendLayout();
        this.BottomPanel.SuspendLayout();
        this.MaterialTreeViewPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.GalleryPanelSplit)).BeginInit();
        this.GalleryPanelSplit.Panel1.SuspendLayout();
        this.GalleryPanelSplit.Panel2.SuspendLayout();
        this.GalleryPanelSplit.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.GalleryParent)).BeginInit();
        this.GalleryParent.Panel1.SuspendLayout();
        this.GalleryParent.Panel2.SuspendLayout();
        this.GalleryParent.SuspendLayout();
        this.toolStripGalleryTop.SuspendLayout();
        this.SuspendLayout();
        //
        // galleryContextMenu
        //
        this.galleryContextMenu.Location = new System.Drawing.Point(0, 0);
        this.galleryContextMenu.Menu.Name = "";
        this.galleryContextMenu.Name = "galleryContextMenu";
        this.galleryContextMenu.Size = new System.Drawing.Size(150, 150);
        this.galleryContextMenu.TabIndex = 0;
        //
        // contextMenuStripMatView
        //
        this.contextMenuStripMatView.Items.AddRange(new ToolStripItem[] {
            this.matViewDetails,
            this.matViewSmall,
            this.matViewBig});
        this.contextMenuStripMatView.MaximumSize = new System.Drawing.Size(55, 0);
        this.contextMenuStripMatView.Name = "contextMenuStripMatView";
        this.contextMenuStripMatView.OwnerItem = this.materialViewType;
        this.contextMenuStripMatView.RenderMode = ToolStripRenderMode.System;
        this.contextMenuStripMatView.ShowCheckMargin = true;
        this.contextMenuStripMatView.Size = new System.Drawing.Size(55, 76);
        //
        // matViewDetails
        //
        this.matViewDetails.Image = Prinotix.Resources.ImageResources.mat_view_details;
        this.matViewDetails.ImageScaling = ToolStripItemImageScaling.None;
        this.matViewDetails.Name = "matViewDetails";
        this.matViewDetails.Size = new System.Drawing.Size(91, 24);
        this.matViewDetails.Tag = Prinotix.Configuration.MaterialViewType.Details;
        //
        // matViewSmall
        //
        this.matViewSmall.Image = Prinotix.Resources.ImageResources.mat_view_small;
        this.matViewSmall.ImageScaling = ToolStripItemImageScaling.None;
        this.matViewSmall.Name = "matViewSmall";
        this.matViewSmall.Size = new System.Drawing.Size(91, 24);
        this.matViewSmall.Tag = Prinotix.Configuration.MaterialViewType.Small;
        //
        // matViewBig
        //
        this.matViewBig.Image = Prinotix.Resources.ImageResources.mat_view_large;
        this.matViewBig.ImageScaling = ToolStripItemImageScaling.None;
        this.matViewBig.Name = "matViewBig";
        this.matViewBig.Size = new System.Drawing.Size(91, 24);
        this.matViewBig.Tag = Prinotix.Configuration.MaterialViewType.Large;
        //
        // PanelPlaceParent
        //
        this.PanelPlaceParent.Dock = DockStyle.Bottom;
        this.PanelPlaceParent.ForeColor = System.Drawing.SystemColors.ControlText;
        this.PanelPlaceParent.Location = new System.Drawing.Point(0, 23);
        this.PanelPlaceParent.Name = "PanelPlaceParent";
        this.PanelPlaceParent.Size = new System.Drawing.Size(313, 110);
        this.PanelPlaceParent.TabIndex = 0;

        // 
        // toolTip1
        // 
        this.toolTip1.MaxWidth = 0;
        this.toolTip1.ShowShadows = false;
        // 
        // BottomPanel
        // 
        this.BottomPanel.AutoSize = true;
        this.BottomPanel.BackColor = System.Drawing.SystemColors.Control;
        this.BottomPanel.Controls.Add(this.ObjectPlaceSplitterButton);
        this.BottomPanel.Controls.Add(this.PanelPlaceParent);
        this.BottomPanel.Controls.Add(this.OptionSplitterButton);
        this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.BottomPanel.Location = new System.Drawing.Point(0, 444);
        this.BottomPanel.Name = "BottomPanel";
        this.BottomPanel.Size = new System.Drawing.Size(313, 156);
        this.BottomPanel.TabIndex = 1;
        this.BottomPanel.TabStop = true;
        // 
        // ObjectPlaceSplitterButton
        // 
        this.ObjectPlaceSplitterButton.Checked = false;
        this.ObjectPlaceSplitterButton.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.ObjectPlaceSplitterButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
        this.ObjectPlaceSplitterButton.ForeColor = System.Drawing.SystemColors.ControlText;
        this.ObjectPlaceSplitterButton.Location = new System.Drawing.Point(0, 0);
        this.ObjectPlaceSplitterButton.Name = "ObjectPlaceSplitterButton";
        this.ObjectPlaceSplitterButton.Size = new System.Drawing.Size(313, 23);
        this.ObjectPlaceSplitterButton.TabIndex = 2;
        this.ObjectPlaceSplitterButton.TabStop = false;
        this.ObjectPlaceSplitterButton.Text = "Object Paint";
        // 
        // OptionSplitterButton
        // 
        this.OptionSplitterButton.Checked = false;
        this.OptionSplitterButton.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.OptionSplitterButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
        this.OptionSplitterButton.ForeColor = System.Drawing.SystemColors.ControlText;
        this.OptionSplitterButton.Location = new System.Drawing.Point(0, 133);
        this.OptionSplitterButton.Name = "OptionSplitterButton";
        this.OptionSplitterButton.Size = new System.Drawing.Size(313, 23);
        this.OptionSplitterButton.TabIndex = 2;
        this.OptionSplitterButton.TabStop = false;
        this.OptionSplitterButton.Text = "Settings";
        // 
        // MaterialTreeViewPanel
        // 
        this.MaterialTreeViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.MaterialTreeViewPanel.Location = new System.Drawing.Point(0, 0);
        this.MaterialTreeViewPanel.Name = "MaterialTreeViewPanel";
        this.MaterialTreeViewPanel.Size = new System.Drawing.Size(415, 332);
        this.MaterialTreeViewPanel.TabIndex = 0;
        // 
        // GalleryPanelSplit
        // 
        this.GalleryPanelSplit.ButtonsStyle = SplitContainerAdvanced.SplitStyle.ShowAlways;
        this.GalleryPanelSplit.DefaultDistance = 436;
        this.GalleryPanelSplit.Dock = System.Windows.Forms.DockStyle.Fill;
        this.GalleryPanelSplit.FixedPanel = FixedPanel.Panel2;
        this.GalleryPanelSplit.FlatStyle = FlatStyle.Flat;
        this.GalleryPanelSplit.Location = new System.Drawing.Point(0, 0);
        this.GalleryPanelSplit.Name = "GalleryPanelSplit";
        // 
        // GalleryPanelSplit.Panel1
        // 
        this.GalleryPanelSplit.Panel1.Controls.Add(this.BottomPanel);
        this.GalleryPanelSplit.Panel1.Padding = new System.Windows.Forms.Padding(0, 0, 1, 0);
        // 
        // GalleryPanelSplit.Panel2
        // 
        this.GalleryPanelSplit.Panel2.BackColor = System.Drawing.SystemColors.Control;
        this.GalleryPanelSplit.Panel2.Controls.Add(this.GalleryParent);
        this.GalleryPanelSplit.Panel2MinSize = 0;
        this.GalleryPanelSplit.Size = new System.Drawing.Size(750, 600);
        this.GalleryPanelSplit.SplitterDistance = 314;
        this.GalleryPanelSplit.SplitterMaximumDistance = 0;
        this.GalleryPanelSplit.SplitterWidth = 21;
        this.GalleryPanelSplit.TabIndex = 0;
        this.GalleryPanelSplit.TabStop = false;
        // 
        // GalleryParent
        // 
        this.GalleryParent.ButtonsStyle = SplitContainerAdvanced.SplitStyle.Hide;
        this.GalleryParent.DefaultDistance = 217;
        this.GalleryParent.Dock = System.Windows.Forms.DockStyle.Fill;
        this.GalleryParent.FlatStyle = FlatStyle.Flat;
        this.GalleryParent.Location = new System.Drawing.Point(0, 0);
        this.GalleryParent.Name = "GalleryParent";
        this.GalleryParent.Orientation = Orientation.Horizontal;
        this.GalleryParent.Panel1.Controls.Add(assetViewer);
        this.GalleryParent.Panel2.Controls.Add(this.MaterialTreeViewPanel);
        this.GalleryParent.Panel2.Controls.Add(this.toolStripGalleryTop);
        this.GalleryParent.Size = new System.Drawing.Size(415, 600);
        this.GalleryParent.SplitterDistance = 217;
        this.GalleryParent.SplitterMaximumDistance = 0;
        this.GalleryParent.SplitterWidth = 21;
        this.GalleryParent.TabIndex = 2;
        this.GalleryParent.TabStop = false;
        // assetViewer
        this.assetViewer.Dock = DockStyle.Fill;
        this.assetViewer.Location = new Point(0, 0);
        this.assetViewer.Name = "assetViewer";
        this.assetViewer.Size = new Size(415, 217);
        this.assetViewer.TabIndex = 0;
        this.assetViewer.AutoPlay = false;
        // 
        // toolStripGalleryTop
        // 
        this.toolStripGalleryTop.AutoSize = false;
        this.toolStripGalleryTop.CanOverflow = false;
        this.toolStripGalleryTop.BackColor = System.Drawing.SystemColors.Control;
        this.toolStripGalleryTop.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.toolStripGalleryTop.ForeColor = System.Drawing.SystemColors.ControlText;
        this.toolStripGalleryTop.GripStyle = ToolStripGripStyle.Hidden;
        this.toolStripGalleryTop.Items.AddRange(new ToolStripItem[] {
            buttonGalleryTab,
            buttonMaterialTreeTab,
            this.buttonAssetsTab,
            this.GalleryViewType,
            this.button_3d_view,
            this.materialViewType,
            this.MaterialRenderProgressBar});
        this.toolStripGalleryTop.Location = new System.Drawing.Point(0, 332);
        this.toolStripGalleryTop.Name = "toolStripGalleryTop";
        this.toolStripGalleryTop.Padding = new System.Windows.Forms.Padding(6, 1, 1, 4);
        this.toolStripGalleryTop.RenderMode = ToolStripRenderMode.System;
        this.toolStripGalleryTop.Size = new System.Drawing.Size(415, 30);
        this.toolStripGalleryTop.TabIndex = 0;
        // 
        // buttonGalleryTab
        // 
        this.buttonGalleryTab.Checked = true;
        this.buttonGalleryTab.CheckState = CheckState.Checked;
        this.buttonGalleryTab.Image = Prinotix.Resources.ImageResources.tab_gallery;
        this.buttonGalleryTab.ImageScaling = ToolStripItemImageScaling.None;
        this.buttonGalleryTab.Name = "buttonGalleryTab";
        this.buttonGalleryTab.Size = new System.Drawing.Size(23, 22);
        // 
        // buttonMaterialTreeTab
        // 
        this.buttonMaterialTreeTab.Image = Prinotix.Resources.ImageResources.mat_view_large;
        this.buttonMaterialTreeTab.ImageScaling = ToolStripItemImageScaling.None;
        this.buttonMaterialTreeTab.Name = "buttonMaterialTreeTab";
        this.buttonMaterialTreeTab.Size = new System.Drawing.Size(23, 22);
        // 
        // buttonAssetsTab
        // 
        this.buttonAssetsTab.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.buttonAssetsTab.Image = ImageResources.view_details;
        this.buttonAssetsTab.ImageTransparentColor = Color.Magenta;
        this.buttonAssetsTab.Name = "buttonAssetsTab";
        this.buttonAssetsTab.ImageScaling = ToolStripItemImageScaling.None;
        this.buttonAssetsTab.Size = new System.Drawing.Size(23, 22);
        this.buttonAssetsTab.Text = "buttonAssetsTab";
        // 
        // GalleryViewType
        // 
        this.GalleryViewType.AdditionalArrowMode = true;
        this.GalleryViewType.Alignment = ToolStripItemAlignment.Right;
        this.GalleryViewType.ImageScaling = ToolStripItemImageScaling.None;
        this.GalleryViewType.Checked = false;
        this.GalleryViewType.CloseByItemClick = true;
        this.GalleryViewType.DropDownItems.AddRange(new ToolStripItem[] {
            this.itemRows1,
            this.itemRows2,
            this.itemRows3,
            this.itemRows4});
        this.GalleryViewType.HoverImage = null;
        this.GalleryViewType.Image = ImageResources.gallery_view2;
        this.GalleryViewType.Name = "GalleryViewType";
        this.GalleryViewType.Size = new System.Drawing.Size(32, 22);
        this.GalleryViewType.ToolTipText = "Maximum Columns";
        //
        // itemRows1
        //
        this.itemRows1.Image = Prinotix.Resources.ImageResources.gallery_view1;
        this.itemRows1.Name = "itemRows1";
        this.itemRows1.Size = new System.Drawing.Size(153, 22);
        this.itemRows1.Tag = 1;
        this.itemRows1.Text = "Single column";
        //
        // itemRows2
        //
        this.itemRows2.Image = Prinotix.Resources.ImageResources.gallery_view2;
        this.itemRows2.Name = "itemRows2";
        this.itemRows2.Size = new System.Drawing.Size(153, 22);
        this.itemRows2.Tag = 2;
        this.itemRows2.Text = "Two columns";
        //
        // itemRows3
        //
        this.itemRows3.Image = Prinotix.Resources.ImageResources.gallery_view3;
        this.itemRows3.Name = "itemRows3";
        this.itemRows3.Size = new System.Drawing.Size(153, 22);
        this.itemRows3.Tag = 3;
        this.itemRows3.Text = "Three columns";
        //
        // itemRows4
        //
        this.itemRows4.Image = Prinotix.Resources.ImageResources.gallery_view4;
        this.itemRows4.Name = "itemRows4";
        this.itemRows4.Size = new System.Drawing.Size(153, 22);
        this.itemRows4.Tag = 4;
        this.itemRows4.Text = "Four columns";
        //
        // button_3d_view
        //
        this.button_3d_view.Alignment = ToolStripItemAlignment.Right;
        this.button_3d_view.CheckOnClick = true;
        this.button_3d_view.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.button_3d_view.Image = ImageResources.view_3d;
        this.button_3d_view.ImageScaling = ToolStripItemImageScaling.None;
        this.button_3d_view.Name = "button_3d_view";
        this.button_3d_view.Size = new System.Drawing.Size(23, 22);
        // 
        // materialViewType
        //
        this.materialViewType.Alignment = ToolStripItemAlignment.Right;
        this.materialViewType.BackColor = System.Drawing.SystemColors.Control;
        this.materialViewType.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.materialViewType.DropDown = this.contextMenuStripMatView;
        this.materialViewType.ForeColor = System.Drawing.SystemColors.ControlText;
        this.materialViewType.Image = Prinotix.Resources.ImageResources.mat_view_details;
        this.materialViewType.ImageScaling = ToolStripItemImageScaling.None;
        this.materialViewType.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.materialViewType.Name = "materialViewType";
        this.materialViewType.Size = new System.Drawing.Size(31, 22);
        this.materialViewType.DropDownItemClicked += materialViewType_DropDownItemClicked;
        // 
        // MaterialRenderProgressBar
        // 
        this.MaterialRenderProgressBar.AutoSize = false;
        this.MaterialRenderProgressBar.BackColor = System.Drawing.SystemColors.Control;
        this.MaterialRenderProgressBar.ForeColor = System.Drawing.SystemColors.ControlText;
        this.MaterialRenderProgressBar.Margin = new System.Windows.Forms.Padding(10, 2, 1, 1);
        this.MaterialRenderProgressBar.Name = "MaterialRenderProgressBar";
        this.MaterialRenderProgressBar.Overflow = ToolStripItemOverflow.Never;
        this.MaterialRenderProgressBar.Size = new System.Drawing.Size(180, 18);
        this.MaterialRenderProgressBar.Step = 1;
        this.MaterialRenderProgressBar.Style = ProgressBarStyle.Continuous;
        this.MaterialRenderProgressBar.Visible = false;
        //
        // ExplorerPanel
        //
        this.Controls.Add(this.GalleryPanelSplit);
        this.Name = "ExplorerPanel";
        this.Size = new System.Drawing.Size(750, 600);
        this.contextMenuStripMatView.ResumeLayout(false);
        this.BottomPanel.ResumeLayout(false);
        this.BottomPanel.PerformLayout();
        this.MaterialTreeViewPanel.ResumeLayout(false);
        this.GalleryPanelSplit.Panel1.ResumeLayout(false);
        this.GalleryPanelSplit.Panel1.PerformLayout();
        this.GalleryPanelSplit.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.GalleryPanelSplit)).EndInit();
        this.GalleryPanelSplit.ResumeLayout(false);
        this.GalleryParent.Panel1.ResumeLayout(false);
        this.GalleryParent.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.GalleryParent)).EndInit();
        this.GalleryParent.ResumeLayout(false);
        this.toolStripGalleryTop.ResumeLayout(false);
        this.toolStripGalleryTop.PerformLayout();
        this.ResumeLayout(false);
    }

    private void InitOptionPanels()
    {
        // Every settings panel is built from the same plugin instance taken from _properties.
        this.modelSettingsPanel = new ModelsPanel(_properties.Plugin);
        this.materialSettingsPanel = new MaterialsPanel(_properties.Plugin);
        this.textureSettingsPanel = new TexturesPanel(_properties.Plugin);
        this.iesSettingsPanel = new IesPanel(_properties.Plugin);
        // Layout is suspended on each panel, on this control and on Panel1 while they are
        // configured. It is resumed below so layout runs once, in PerformLayout.
        this.modelSettingsPanel.SuspendLayout();
        this.materialSettingsPanel.SuspendLayout();
        this.iesSettingsPanel.SuspendLayout();
        this.textureSettingsPanel.SuspendLayout();
        this.SuspendLayout();
        this.GalleryPanelSplit.Panel1.SuspendLayout();
        // 
        // modelSettingsPanel
        // 
        this.modelSettingsPanel.AutoSize = false;
        // Unlike the other option panels, this one is not AutoSize, so its height stays at the
        // size set here.
        this.modelSettingsPanel.Size = new System.Drawing.Size(640, 124);
        this.modelSettingsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.modelSettingsPanel.Location = new System.Drawing.Point(0, 0);
        this.modelSettingsPanel.Name = "modelSettingsPanel";
        this.modelSettingsPanel.TabIndex = 0;
        // 
        // materialSettingsPanel
        // 
        this.materialSettingsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.materialSettingsPanel.Location = new System.Drawing.Point(0, 0);
        this.materialSettingsPanel.Name = "materialSettingsPanel";
        this.materialSettingsPanel.Size = new System.Drawing.Size(700, 126);
        this.materialSettingsPanel.AutoSize = true;
        // 
        // iesSettingsPanel
        // 
        this.iesSettingsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.iesSettingsPanel.Location = new System.Drawing.Point(3, 480);
        this.iesSettingsPanel.Name = "iesSettingsPanel";
        this.iesSettingsPanel.Size = new System.Drawing.Size(736, 166);
        this.iesSettingsPanel.AutoSize = true;
        // 
        // textureSettingsPanel
        // 
        this.textureSettingsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.textureSettingsPanel.Location = new System.Drawing.Point(0, 0);
        this.textureSettingsPanel.Name = "textureSettingsPanel";
        this.textureSettingsPanel.Size = new System.Drawing.Size(470, 116);
        this.textureSettingsPanel.AutoSize = true;
        // 
        // GalleryPanelSplit.Panel1
        // 
        this.GalleryPanelSplit.Panel1.Controls.Add(this.modelSettingsPanel);
        this.GalleryPanelSplit.Panel1.Controls.Add(this.materialSettingsPanel);
        this.GalleryPanelSplit.Panel1.Controls.Add(this.iesSettingsPanel);
        this.GalleryPanelSplit.Panel1.Controls.Add(this.textureSettingsPanel);
        // Only the IES panel raises a render-settings event; the handler re-marks list thumbnails
        // and notifies RenderIES.
        this.iesSettingsPanel.IesRenderSettingsChanged += IesRenderSettingsChanged;
        // This list fixes the order in which panels are hidden here and reloaded in
        // UpdatePanelOptions.
        this.OptionPanels = new List<UserControl>() { modelSettingsPanel, materialSettingsPanel, textureSettingsPanel, iesSettingsPanel };
        foreach (var panel in this.OptionPanels)
        {
            // Every option panel starts hidden. SetOptionPanelVisibility later shows at most the
            // ones matching the current tree type.
            panel.Visible = false;
            panel.BorderStyle = System.Windows.Forms.BorderStyle.None;
        }
        this.GalleryPanelSplit.Panel1.ResumeLayout(false);
        this.modelSettingsPanel.ResumeLayout(false);
        this.materialSettingsPanel.ResumeLayout(false);
        this.iesSettingsPanel.ResumeLayout(false);
        this.textureSettingsPanel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void MainForm_Shown(object sender, EventArgs e)
    {
        var col = ThemeColors.ScrollHelperColor;
        // This runs on Shown, after the option panels exist and are parented. Each
        // ScrollPanel.Parent is dereferenced here, so a panel created later would have no helper.
        new ScrollHelper(modelSettingsPanel.ScrollPanel.Parent, modelSettingsPanel.ScrollPanel, 4, ScrollOrientation.HorizontalScroll, true) { IndicatorColor = col };
        new ScrollHelper(PanelPlaceObjects.ScrollPanel.Parent, PanelPlaceObjects.ScrollPanel, 4, ScrollOrientation.HorizontalScroll, true) { IndicatorColor = col };
        new ScrollHelper(materialSettingsPanel.ScrollPanel.Parent, materialSettingsPanel.ScrollPanel, 4, ScrollOrientation.HorizontalScroll, true) { IndicatorColor = col };
        new ScrollHelper(textureSettingsPanel.ScrollPanel.Parent, textureSettingsPanel.ScrollPanel, 4, ScrollOrientation.HorizontalScroll, true) { IndicatorColor = col };
        new ScrollHelper(iesSettingsPanel.ScrollPanel.Parent, iesSettingsPanel.ScrollPanel, 4, ScrollOrientation.HorizontalScroll, true) { IndicatorColor = col };
    }

    internal IEnumerable<UserControl> OptionPanels { get; private set; }

    internal void SetOptionHeaderColor(Color color)
    {
        this.ObjectPlaceSplitterButton.BackColor = color;
        this.OptionSplitterButton.BackColor = color;
    }

    internal void UpdatePanelOptions()
    {
        // OptionPanels stays null until InitOptionPanels has run, so a reload before then does
        // nothing.
        if (OptionPanels == null) return;
        foreach (var panel in OptionPanels)
        {
            if (panel is ICategoryType panelct)
            {
                panelct.ReloadOptions();
            }
        }
    }

    private void optionSplitterButton_CheckedChanged(object sender, EventArgs e)
    {
        var button = (SplitterButton)sender;
        // Returning here leaves the button's checked state changed while the panels and the stored
        // config stay as they were.
        if (explorerListView.TreeView == null) return;
        this.SetOptionPanelVisibility(button.Checked);
        // Visibility is stored per tree type, so each category remembers whether its settings
        // section was open.
        _properties.Config.Properties.Interface.UpdatePanelVisible(explorerListView.TreeView.Type, button.Checked);
        // Selection goes back to the list so keyboard input is not left on the splitter button.
        explorerListView.Select();
    }

    private void ObjectPlaceSplitterButton_CheckedChanged(object sender, EventArgs e)
    {
        var button = (SplitterButton)sender;
        if (explorerListView.TreeView == null) return;
        this.PanelPlaceParent.Visible = button.Checked;
        // The object placement panel's visibility is one global setting, not a per-category one.
        _properties.Config.Interface.ObjectPlacePanelVisible = button.Checked;
        explorerListView.Select();
    }

    private void SetOptionPanelVisibility(bool isChecked)
    {
        // This method assumes callers have already checked for a tree view. Both shown callers
        // return early when TreeView is null.
        if (explorerListView.TreeView == null) throw new NullReferenceException(nameof(SetOptionPanelVisibility));
        foreach (var panel in OptionPanels)
        {
            if (panel is ICategoryType ct)
            {
                // Each panel is shown only when the section is checked and the panel's category
                // matches the current tree type. Panels that do not implement ICategoryType keep
                // their visibility.
                panel.Visible = isChecked && ct.Type == explorerListView.TreeView.Type;
            }
        }
    }

    private void IesRenderSettingsChanged(object sender, EventArgs e)
    {
        // BeginUpdate/EndUpdate wrap the loop so resetting many thumbnail flags does not repaint
        // the list once per item. The Invalidate that follows then redraws it once.
        explorerListView.BeginUpdate();
        // ToArray copies the item list before any item's thumbnail flag is changed, so the loop
        // never enumerates a collection it is modifying.
        foreach (var item in explorerListView.GetAllItems(false).ToArray())
        {
            if (!item.HasThumbnail.HasFlag(Prinotix.Thumbnail.ThumbFlag.IsIes))
            {
                item.HasThumbnail = Prinotix.Thumbnail.ThumbFlag.Waiting;
            }
        }
        explorerListView.EndUpdate();
        explorerListView.Invalidate();
        // RenderIES may be null here; the renderer is told about the new settings only after the
        // list items are marked.
        this.RenderIES?.OnSettingsChanged();
    }

    private void ClearGalleryItems()
    {
        // The clear is skipped on an empty gallery; the picture box is cleared in either case.
        if (galleryListView.Items.Count > 0)
        {
            galleryListView.ClearItems();
        }

        this.ClearPictureBox();
    }
}
