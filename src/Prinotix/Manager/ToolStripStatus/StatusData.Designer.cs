using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using VelroRen.Core.Services;

namespace Prinotix.Manager.ToolStripStatus
{
    public partial class StatusData
    {


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.StatusStripExplorer = new System.Windows.Forms.StatusStrip();
            this.StatusSelectedItems = new ToolStripStatusLabelEx();
            this.StatusName = new ToolStripStatusLabelEx();
            this.StatusSize = new ToolStripStatusLabelEx();
            this.StatusLocation = new ToolStripStatusLabelEx();
            this.StatusCommonInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.locationMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.itemCopyPath = new System.Windows.Forms.ToolStripMenuItem();
            this.itemShowInExplorer = new System.Windows.Forms.ToolStripMenuItem();
            this.itemShowInManager = new System.Windows.Forms.ToolStripMenuItem();
            this.panelTop = new System.Windows.Forms.Panel();
            this.LayoutPanelParent = new TableLayoutPanelEx();
            this.panelFileInfo = new System.Windows.Forms.Panel();
            this.labelFileInfo = new Label();
            this.labelFileInfoNames = new Label();
            this.labelFileProps = new Label();
            this.panelAssetInfo = new System.Windows.Forms.Panel();
            this.labelAssetInfo = new Label();
            this.labelAssetInfoNames = new Label();
            this.labelAssetProp = new Label();
            this.categoriesSectionPanel = new CategorySectionPanel();
            this.materialsSectionPanel = new CategorySectionPanel();
            this.colorLabelsSectionPanel = new CategorySectionPanel();
            this.colorsSectionPanel = new CategorySectionPanel();
            this.panelDescriptionTextBox = new System.Windows.Forms.Panel();
            this.DescriptionTextBox = new WrapperRichTextBox();
            this.PanelSaveButtons = new System.Windows.Forms.Panel();
            this.toolStripSaveButtons = new ToolStripEx();
            this.SaveDescriptionButton = new ToolStripSplitButtonEx();
            this.TemplateDescriptionButton = new System.Windows.Forms.ToolStripMenuItem();
            this.UseTemplateCheckbox = new System.Windows.Forms.ToolStripMenuItem();
            this.CancelCommentButton = new System.Windows.Forms.ToolStripButton();
            this.menuColors = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.itemColorsFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorsSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorsSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorsFindBySimilar = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorsFilterOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorsMatchOrItem = new RadioToolStripMenuItem();
            this.itemColorsMatchAndItem = new RadioToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.searchSettingsToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.itemColorsUncheck = new System.Windows.Forms.ToolStripMenuItem();
            this.menuColorLabels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.itemColorLabelsAssign = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.itemColorLabelsFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.itemColorLabelsUncheck = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsSort = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsAlphabetical = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsMostUsed = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsSelection = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsChecked = new System.Windows.Forms.ToolStripMenuItem();
            this.itemColorLabelsEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFilterOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemFilterFullPath = new System.Windows.Forms.ToolStripMenuItem();
            this.menuObjectCategories = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.assignCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.filterCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catsFilterItemOr = new RadioToolStripMenuItem();
            this.catsFilterItemAnd = new RadioToolStripMenuItem();
            this.separatorFilterCats = new System.Windows.Forms.ToolStripSeparator();
            this.filterNoCategories = new RadioToolStripMenuItem();
            this.filterHasCategories = new RadioToolStripMenuItem();
            this.selectMatchingCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findInLibraryCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.navigateToCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.userCategoriesCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aICategoriesCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorAIvisible = new System.Windows.Forms.ToolStripSeparator();
            this.uncheckAllCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alphabeticalCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mostUsedFirstCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectionFirstCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkedFirstCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageCategoriesCatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuMaterialCategories = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.assignMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.filterMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findInLibraryMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorMats = new System.Windows.Forms.ToolStripSeparator();
            this.uncheckAllMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortAlphabetMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortMostMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortSelectionMatsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FilterLine = new Label();
            this.FilterLine2 = new Label();
            this.LabelProgress = new Label();
            this._toolTip = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.StatusStripExplorer.SuspendLayout();
            this.locationMenu.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.LayoutPanelParent.SuspendLayout();
            this.panelFileInfo.SuspendLayout();
            this.panelAssetInfo.SuspendLayout();
            this.panelDescriptionTextBox.SuspendLayout();
            this.PanelSaveButtons.SuspendLayout();
            this.toolStripSaveButtons.SuspendLayout();
            this.menuColors.SuspendLayout();
            this.menuColorLabels.SuspendLayout();
            this.menuFilterOptions.SuspendLayout();
            this.menuObjectCategories.SuspendLayout();
            this.menuMaterialCategories.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatusStripExplorer
            // 
            this.StatusStripExplorer.AutoSize = false;
            this.StatusStripExplorer.GripMargin = new System.Windows.Forms.Padding(0);
            this.StatusStripExplorer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusSelectedItems,
            this.StatusName,
            this.StatusSize,
            this.StatusLocation,
            this.StatusCommonInfo});
            this.StatusStripExplorer.Location = new System.Drawing.Point(0, 113);
            this.StatusStripExplorer.Name = "StatusStripExplorer";
            this.StatusStripExplorer.Size = new System.Drawing.Size(1089, 30);
            this.StatusStripExplorer.SizingGrip = false;
            this.StatusStripExplorer.TabIndex = 13;
            // 
            // StatusSelectedItems
            // 
            this.StatusSelectedItems.AutoEllipsis = ToolStripStatusLabelEx.Ellipsis.Center;
            this.StatusSelectedItems.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.StatusSelectedItems.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.StatusSelectedItems.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.StatusSelectedItems.MinimumWidth = 120;
            this.StatusSelectedItems.Name = "StatusSelectedItems";
            this.StatusSelectedItems.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.StatusSelectedItems.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.StatusSelectedItems.Size = new System.Drawing.Size(120, 25);
            this.StatusSelectedItems.Text = "1/270";
            // 
            // StatusName
            // 
            this.StatusName.AutoEllipsis = ToolStripStatusLabelEx.Ellipsis.Center;
            this.StatusName.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.StatusName.MinimumWidth = 100;
            this.StatusName.Name = "StatusName";
            this.StatusName.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.StatusName.Size = new System.Drawing.Size(100, 25);
            this.StatusName.Text = "008.max";
            // 
            // StatusSize
            // 
            this.StatusSize.AutoEllipsis = ToolStripStatusLabelEx.Ellipsis.Left;
            this.StatusSize.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.StatusSize.MinimumWidth = 120;
            this.StatusSize.Name = "StatusSize";
            this.StatusSize.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.StatusSize.Size = new System.Drawing.Size(120, 25);
            this.StatusSize.Text = "17.52MB/1.42GB";
            // 
            // StatusLocation
            // 
            this.StatusLocation.AutoEllipsis = ToolStripStatusLabelEx.Ellipsis.Path;
            this.StatusLocation.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.StatusLocation.BorderStyle = System.Windows.Forms.Border3DStyle.RaisedOuter;
            this.StatusLocation.IsLink = true;
            this.StatusLocation.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.StatusLocation.LinkColor = System.Drawing.SystemColors.ControlText;
            this.StatusLocation.MinimumWidth = 0;
            this.StatusLocation.Name = "StatusLocation";
            this.StatusLocation.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.StatusLocation.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.StatusLocation.Size = new System.Drawing.Size(585, 25);
            this.StatusLocation.Spring = true;
            this.StatusLocation.Text = "J:\\3D Assets\\3D Models\\Carsmodels v003\\008.max";
            // 
            // StatusCommonInfo
            // 
            this.StatusCommonInfo.Name = "StatusCommonInfo";
            this.StatusCommonInfo.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.StatusCommonInfo.Size = new System.Drawing.Size(149, 25);
            this.StatusCommonInfo.Text = "3.38.60 [teamwork mode]";
            // 
            // locationMenu
            // 
            this.locationMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemCopyPath,
            this.itemShowInExplorer,
            this.itemShowInManager});
            this.locationMenu.Name = "locationMenu";
            this.locationMenu.ShowImageMargin = false;
            this.locationMenu.Size = new System.Drawing.Size(142, 70);
            // 
            // itemCopyPath
            // 
            this.itemCopyPath.Name = "itemCopyPath";
            this.itemCopyPath.Size = new System.Drawing.Size(141, 22);
            this.itemCopyPath.Text = "Copy Path";
            // 
            // itemShowInExplorer
            // 
            this.itemShowInExplorer.Name = "itemShowInExplorer";
            this.itemShowInExplorer.Size = new System.Drawing.Size(141, 22);
            this.itemShowInExplorer.Text = "Show in Explorer";
            // 
            // itemShowInManager
            // 
            this.itemShowInManager.Name = "itemShowInManager";
            this.itemShowInManager.Size = new System.Drawing.Size(141, 22);
            this.itemShowInManager.Text = "Show in Manager";
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.LayoutPanelParent);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTop.Location = new System.Drawing.Point(0, 6);
            this.panelTop.Name = "panelTop";
            this.panelTop.Padding = new System.Windows.Forms.Padding(0, 8, 0, 6);
            this.panelTop.Size = new System.Drawing.Size(1089, 107);
            this.panelTop.TabIndex = 17;
            // 
            // LayoutPanelParent
            // 
            this.LayoutPanelParent.ColumnCount = 7;
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LayoutPanelParent.Controls.Add(this.panelFileInfo, 0, 0);
            this.LayoutPanelParent.Controls.Add(this.panelAssetInfo, 1, 0);
            this.LayoutPanelParent.Controls.Add(this.categoriesSectionPanel, 2, 0);
            this.LayoutPanelParent.Controls.Add(this.materialsSectionPanel, 3, 0);
            this.LayoutPanelParent.Controls.Add(this.colorLabelsSectionPanel, 4, 0);
            this.LayoutPanelParent.Controls.Add(this.colorsSectionPanel, 5, 0);
            this.LayoutPanelParent.Controls.Add(this.panelDescriptionTextBox, 6, 0);
            this.LayoutPanelParent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanelParent.Location = new System.Drawing.Point(0, 8);
            this.LayoutPanelParent.Name = "LayoutPanelParent";
            this.LayoutPanelParent.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.LayoutPanelParent.RowCount = 1;
            this.LayoutPanelParent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanelParent.Size = new System.Drawing.Size(1089, 93);
            this.LayoutPanelParent.TabIndex = 17;
            // 
            // panelFileInfo
            // 
            this.panelFileInfo.Controls.Add(this.labelFileInfo);
            this.panelFileInfo.Controls.Add(this.labelFileInfoNames);
            this.panelFileInfo.Controls.Add(this.labelFileProps);
            this.panelFileInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFileInfo.Location = new System.Drawing.Point(6, 0);
            this.panelFileInfo.Margin = new System.Windows.Forms.Padding(6, 0, 10, 6);
            this.panelFileInfo.Name = "panelFileInfo";
            this.panelFileInfo.Size = new System.Drawing.Size(160, 83);
            this.panelFileInfo.TabIndex = 7;
            // 
            // labelFileInfo
            // 
            this.labelFileInfo.AutoEllipsis = true;
            this.labelFileInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelFileInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelFileInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFileInfo.Location = new System.Drawing.Point(54, 17);
            this.labelFileInfo.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelFileInfo.MinimumSize = new System.Drawing.Size(80, 0);
            this.labelFileInfo.Name = "labelFileInfo";
            this.labelFileInfo.Size = new System.Drawing.Size(106, 66);
            this.labelFileInfo.TabIndex = 0;
            this.labelFileInfo.Text = "BricksOldRed001_GLOSS_6K\r\n17.02.2011 14:15\r\n17.02.2011 14:15\r\n17.76MB";
            // 
            // labelFileInfoNames
            // 
            this.labelFileInfoNames.AutoSize = true;
            this.labelFileInfoNames.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelFileInfoNames.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelFileInfoNames.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFileInfoNames.Location = new System.Drawing.Point(0, 17);
            this.labelFileInfoNames.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelFileInfoNames.Name = "labelFileInfoNames";
            this.labelFileInfoNames.Size = new System.Drawing.Size(54, 83);
            this.labelFileInfoNames.TabIndex = 0;
            this.labelFileInfoNames.Text = "Name:     \r\nCreated:  \r\nModified:\r\nSize:        ";
            // 
            // labelFileProps
            // 
            this.labelFileProps.AutoSize = true;
            this.labelFileProps.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelFileProps.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelFileProps.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelFileProps.Location = new System.Drawing.Point(0, 0);
            this.labelFileProps.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelFileProps.Name = "labelFileProps";
            this.labelFileProps.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelFileProps.Size = new System.Drawing.Size(160, 17);
            this.labelFileProps.TabIndex = 1;
            this.labelFileProps.Text = "FILE PROPERTIES";
            // 
            // panelAssetInfo
            // 
            this.panelAssetInfo.Controls.Add(this.labelAssetInfo);
            this.panelAssetInfo.Controls.Add(this.labelAssetInfoNames);
            this.panelAssetInfo.Controls.Add(this.labelAssetProp);
            this.panelAssetInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAssetInfo.Location = new System.Drawing.Point(182, 0);
            this.panelAssetInfo.Margin = new System.Windows.Forms.Padding(6, 0, 5, 6);
            this.panelAssetInfo.Name = "panelAssetInfo";
            this.panelAssetInfo.Size = new System.Drawing.Size(165, 83);
            this.panelAssetInfo.TabIndex = 8;
            // 
            // labelAssetInfo
            // 
            this.labelAssetInfo.AutoEllipsis = true;
            this.labelAssetInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelAssetInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelAssetInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAssetInfo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelAssetInfo.Location = new System.Drawing.Point(73, 17);
            this.labelAssetInfo.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelAssetInfo.MinimumSize = new System.Drawing.Size(80, 0);
            this.labelAssetInfo.Name = "labelAssetInfo";
            this.labelAssetInfo.Size = new System.Drawing.Size(92, 66);
            this.labelAssetInfo.TabIndex = 0;
            this.labelAssetInfo.Text = "2008\r\nCorona\r\n128.5K/546.2K\r\n4\r\n927 (927 missing)";
            // 
            // labelAssetInfoNames
            // 
            this.labelAssetInfoNames.AutoSize = true;
            this.labelAssetInfoNames.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelAssetInfoNames.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelAssetInfoNames.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelAssetInfoNames.Location = new System.Drawing.Point(0, 17);
            this.labelAssetInfoNames.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelAssetInfoNames.Name = "labelAssetInfoNames";
            this.labelAssetInfoNames.Size = new System.Drawing.Size(73, 83);
            this.labelAssetInfoNames.TabIndex = 0;
            this.labelAssetInfoNames.Text = "3ds Max:     \r\nRenderer:  \r\nGeometry:\r\nObjects:        \r\nLinks:         ";
            // 
            // labelAssetProp
            // 
            this.labelAssetProp.AutoSize = true;
            this.labelAssetProp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelAssetProp.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelAssetProp.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelAssetProp.Location = new System.Drawing.Point(0, 0);
            this.labelAssetProp.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelAssetProp.Name = "labelAssetProp";
            this.labelAssetProp.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelAssetProp.Size = new System.Drawing.Size(165, 17);
            this.labelAssetProp.TabIndex = 2;
            this.labelAssetProp.Text = "ASSET PROPERTIES";
            // 
            // categoriesSectionPanel
            // 
            this.categoriesSectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.categoriesSectionPanel.FilterDotVisible = false;
            this.categoriesSectionPanel.FiltersRowLabelText = "Filters:";
            this.categoriesSectionPanel.Location = new System.Drawing.Point(355, 0);
            this.categoriesSectionPanel.Margin = new System.Windows.Forms.Padding(3, 0, 10, 1);
            this.categoriesSectionPanel.Name = "categoriesSectionPanel";
            this.categoriesSectionPanel.Size = new System.Drawing.Size(190, 88);
            this.categoriesSectionPanel.TabIndex = 2;
            this.categoriesSectionPanel.TitleSelection = "Selection:";
            // 
            // materialsSectionPanel
            // 
            this.materialsSectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.materialsSectionPanel.FilterDotVisible = false;
            this.materialsSectionPanel.FiltersRowLabelText = "Filters:";
            this.materialsSectionPanel.Location = new System.Drawing.Point(561, 0);
            this.materialsSectionPanel.Margin = new System.Windows.Forms.Padding(6, 0, 12, 2);
            this.materialsSectionPanel.Name = "materialsSectionPanel";
            this.materialsSectionPanel.Size = new System.Drawing.Size(100, 87);
            this.materialsSectionPanel.TabIndex = 3;
            this.materialsSectionPanel.TitleSelection = "Selection:";
            // 
            // colorLabelsSectionPanel
            // 
            this.colorLabelsSectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorLabelsSectionPanel.FilterDotVisible = false;
            this.colorLabelsSectionPanel.FiltersRowLabelText = "Filters:";
            this.colorLabelsSectionPanel.Location = new System.Drawing.Point(679, 0);
            this.colorLabelsSectionPanel.Margin = new System.Windows.Forms.Padding(6, 0, 12, 2);
            this.colorLabelsSectionPanel.Name = "colorLabelsSectionPanel";
            this.colorLabelsSectionPanel.Size = new System.Drawing.Size(98, 87);
            this.colorLabelsSectionPanel.TabIndex = 9;
            this.colorLabelsSectionPanel.TitleSelection = "Selection:";
            // 
            // colorsSectionPanel
            // 
            this.colorsSectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorsSectionPanel.FilterDotVisible = false;
            this.colorsSectionPanel.FiltersRowLabelText = "Filters:";
            this.colorsSectionPanel.Location = new System.Drawing.Point(792, 3);
            this.colorsSectionPanel.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            this.colorsSectionPanel.Name = "colorsSectionPanel";
            this.colorsSectionPanel.Size = new System.Drawing.Size(98, 83);
            this.colorsSectionPanel.TabIndex = 10;
            this.colorsSectionPanel.TitleSelection = "Selection:";
            // 
            // panelDescriptionTextBox
            // 
            this.panelDescriptionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelDescriptionTextBox.Controls.Add(this.DescriptionTextBox);
            this.panelDescriptionTextBox.Controls.Add(this.PanelSaveButtons);
            this.panelDescriptionTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDescriptionTextBox.Location = new System.Drawing.Point(904, 2);
            this.panelDescriptionTextBox.Margin = new System.Windows.Forms.Padding(6, 2, 6, 2);
            this.panelDescriptionTextBox.MinimumSize = new System.Drawing.Size(75, 2);
            this.panelDescriptionTextBox.Name = "panelDescriptionTextBox";
            this.panelDescriptionTextBox.Size = new System.Drawing.Size(192, 85);
            this.panelDescriptionTextBox.TabIndex = 5;
            // 
            // DescriptionTextBox
            // 
            this.DescriptionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DescriptionTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DescriptionTextBox.Location = new System.Drawing.Point(0, 0);
            this.DescriptionTextBox.MinimumSize = new System.Drawing.Size(20, 18);
            this.DescriptionTextBox.Name = "DescriptionTextBox";
            this.DescriptionTextBox.ReadOnly = true;
            this.DescriptionTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.DescriptionTextBox.Size = new System.Drawing.Size(134, 83);
            this.DescriptionTextBox.TabIndex = 5;
            this.DescriptionTextBox.Text = "Description";
            // 
            // PanelSaveButtons
            // 
            this.PanelSaveButtons.Controls.Add(this.toolStripSaveButtons);
            this.PanelSaveButtons.Cursor = System.Windows.Forms.Cursors.Default;
            this.PanelSaveButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.PanelSaveButtons.Location = new System.Drawing.Point(134, 0);
            this.PanelSaveButtons.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.PanelSaveButtons.Name = "PanelSaveButtons";
            this.PanelSaveButtons.Size = new System.Drawing.Size(56, 83);
            this.PanelSaveButtons.TabIndex = 6;
            // 
            // toolStripSaveButtons
            // 
            this.toolStripSaveButtons.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripSaveButtons.CanOverflow = false;
            this.toolStripSaveButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripSaveButtons.Enabled = false;
            this.toolStripSaveButtons.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.toolStripSaveButtons.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolStripSaveButtons.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStripSaveButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSaveButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SaveDescriptionButton,
            this.CancelCommentButton});
            this.toolStripSaveButtons.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.toolStripSaveButtons.Location = new System.Drawing.Point(0, 0);
            this.toolStripSaveButtons.MaximumSize = new System.Drawing.Size(200, 40);
            this.toolStripSaveButtons.MinimumSize = new System.Drawing.Size(100, 20);
            this.toolStripSaveButtons.Name = "toolStripSaveButtons";
            this.toolStripSaveButtons.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripSaveButtons.Size = new System.Drawing.Size(100, 40);
            this.toolStripSaveButtons.TabIndex = 4;
            // 
            // SaveDescriptionButton
            // 
            this.SaveDescriptionButton.AdditionalArrowMode = false;
            this.SaveDescriptionButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.SaveDescriptionButton.AutoToolTip = false;
            this.SaveDescriptionButton.BackColor = System.Drawing.SystemColors.Control;
            this.SaveDescriptionButton.Checked = false;
            this.SaveDescriptionButton.CloseByItemClick = true;
            this.SaveDescriptionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.SaveDescriptionButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TemplateDescriptionButton,
            this.UseTemplateCheckbox});
            this.SaveDescriptionButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.SaveDescriptionButton.HoverImage = null;
            this.SaveDescriptionButton.Name = "SaveDescriptionButton";
            this.SaveDescriptionButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.SaveDescriptionButton.Padding = new System.Windows.Forms.Padding(5, 0, 0, 2);
            this.SaveDescriptionButton.Size = new System.Drawing.Size(51, 17);
            this.SaveDescriptionButton.Text = "Save";
            // 
            // TemplateDescriptionButton
            // 
            this.TemplateDescriptionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.TemplateDescriptionButton.Name = "TemplateDescriptionButton";
            this.TemplateDescriptionButton.ShowShortcutKeys = false;
            this.TemplateDescriptionButton.Size = new System.Drawing.Size(152, 22);
            this.TemplateDescriptionButton.Text = "Save as template";
            this.TemplateDescriptionButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UseTemplateCheckbox
            // 
            this.UseTemplateCheckbox.CheckOnClick = true;
            this.UseTemplateCheckbox.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.UseTemplateCheckbox.Name = "UseTemplateCheckbox";
            this.UseTemplateCheckbox.ShowShortcutKeys = false;
            this.UseTemplateCheckbox.Size = new System.Drawing.Size(152, 22);
            this.UseTemplateCheckbox.Text = "Use template";
            this.UseTemplateCheckbox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CancelCommentButton
            // 
            this.CancelCommentButton.AutoToolTip = false;
            this.CancelCommentButton.Name = "CancelCommentButton";
            this.CancelCommentButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.CancelCommentButton.Size = new System.Drawing.Size(45, 17);
            this.CancelCommentButton.Text = "Cancel";
            // 
            // menuColors
            // 
            this.menuColors.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemColorsFilter,
            this.itemColorsSelect,
            this.itemColorsSearch,
            this.itemColorsFindBySimilar,
            this.itemColorsFilterOptions,
            this.toolStripSeparator9,
            this.itemColorsUncheck});
            this.menuColors.Name = "menuObjectCategories";
            this.menuColors.ShowCheckMargin = true;
            this.menuColors.ShowImageMargin = false;
            this.menuColors.ShowItemToolTips = false;
            this.menuColors.Size = new System.Drawing.Size(192, 142);
            // 
            // itemColorsFilter
            // 
            this.itemColorsFilter.Name = "itemColorsFilter";
            this.itemColorsFilter.Size = new System.Drawing.Size(191, 22);
            this.itemColorsFilter.Text = "Filter...";
            this.itemColorsFilter.ToolTipText = "Show only items with checked colors";
            // 
            // itemColorsSelect
            // 
            this.itemColorsSelect.Name = "itemColorsSelect";
            this.itemColorsSelect.Size = new System.Drawing.Size(191, 22);
            this.itemColorsSelect.Text = "Select Matching Items";
            this.itemColorsSelect.ToolTipText = "Select all items with checked colors";
            // 
            // itemColorsSearch
            // 
            this.itemColorsSearch.Name = "itemColorsSearch";
            this.itemColorsSearch.Size = new System.Drawing.Size(191, 22);
            this.itemColorsSearch.Text = "Search...";
            this.itemColorsSearch.ToolTipText = "Find all items with checked colors across entire library";
            // 
            // itemColorsFindBySimilar
            // 
            this.itemColorsFindBySimilar.Name = "itemColorsFindBySimilar";
            this.itemColorsFindBySimilar.Size = new System.Drawing.Size(191, 22);
            this.itemColorsFindBySimilar.Text = "Find by Similar Colors";
            // 
            // itemColorsFilterOptions
            // 
            this.itemColorsFilterOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemColorsMatchOrItem,
            this.itemColorsMatchAndItem,
            this.toolStripSeparator3,
            this.searchSettingsToolMenuItem});
            this.itemColorsFilterOptions.Name = "itemColorsFilterOptions";
            this.itemColorsFilterOptions.Size = new System.Drawing.Size(191, 22);
            this.itemColorsFilterOptions.Text = "Filter&Search Options";
            // 
            // itemColorsMatchOrItem
            // 
            this.itemColorsMatchOrItem.Name = "itemColorsMatchOrItem";
            this.itemColorsMatchOrItem.Size = new System.Drawing.Size(163, 22);
            this.itemColorsMatchOrItem.Text = "Match Any (OR)";
            this.itemColorsMatchOrItem.ToolTipText = "Find items containing at least one of the selected colors";
            // 
            // itemColorsMatchAndItem
            // 
            this.itemColorsMatchAndItem.Name = "itemColorsMatchAndItem";
            this.itemColorsMatchAndItem.Size = new System.Drawing.Size(163, 22);
            this.itemColorsMatchAndItem.Text = "Match All (AND)";
            this.itemColorsMatchAndItem.ToolTipText = "Find items containing all of the selected colors";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(160, 6);
            // 
            // searchSettingsToolMenuItem
            // 
            this.searchSettingsToolMenuItem.Name = "searchSettingsToolMenuItem";
            this.searchSettingsToolMenuItem.Size = new System.Drawing.Size(163, 22);
            this.searchSettingsToolMenuItem.Text = "Settings...";
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(188, 6);
            // 
            // itemColorsUncheck
            // 
            this.itemColorsUncheck.Name = "itemColorsUncheck";
            this.itemColorsUncheck.Size = new System.Drawing.Size(191, 22);
            this.itemColorsUncheck.Text = "Uncheck All";
            // 
            // menuColorLabels
            // 
            this.menuColorLabels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemColorLabelsAssign,
            this.itemColorLabelsRemove,
            this.toolStripSeparator6,
            this.itemColorLabelsFilter,
            this.itemColorLabelsSelect,
            this.itemColorLabelsSearch,
            this.toolStripSeparator7,
            this.itemColorLabelsUncheck,
            this.itemColorLabelsSort,
            this.itemColorLabelsEdit});
            this.menuColorLabels.Name = "menuObjectCategories";
            this.menuColorLabels.ShowCheckMargin = true;
            this.menuColorLabels.ShowImageMargin = false;
            this.menuColorLabels.ShowItemToolTips = false;
            this.menuColorLabels.Size = new System.Drawing.Size(198, 192);
            // 
            // itemColorLabelsAssign
            // 
            this.itemColorLabelsAssign.Name = "itemColorLabelsAssign";
            this.itemColorLabelsAssign.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsAssign.Text = "Assign to Selection";
            this.itemColorLabelsAssign.ToolTipText = "Assign checked categories to selection";
            // 
            // itemColorLabelsRemove
            // 
            this.itemColorLabelsRemove.Name = "itemColorLabelsRemove";
            this.itemColorLabelsRemove.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsRemove.Text = "Remove from Selection";
            this.itemColorLabelsRemove.ToolTipText = "Remove checked categories from selection";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(194, 6);
            // 
            // itemColorLabelsFilter
            // 
            this.itemColorLabelsFilter.Name = "itemColorLabelsFilter";
            this.itemColorLabelsFilter.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsFilter.Text = "Filter...";
            this.itemColorLabelsFilter.ToolTipText = "Show only items with checked categories";
            // 
            // itemColorLabelsSelect
            // 
            this.itemColorLabelsSelect.Name = "itemColorLabelsSelect";
            this.itemColorLabelsSelect.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsSelect.Text = "Select Matching Items";
            this.itemColorLabelsSelect.ToolTipText = "Select all items with checked categories";
            // 
            // itemColorLabelsSearch
            // 
            this.itemColorLabelsSearch.Name = "itemColorLabelsSearch";
            this.itemColorLabelsSearch.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsSearch.Text = "Search..";
            this.itemColorLabelsSearch.ToolTipText = "Find all items with checked labels across entire library";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(194, 6);
            // 
            // itemColorLabelsUncheck
            // 
            this.itemColorLabelsUncheck.Name = "itemColorLabelsUncheck";
            this.itemColorLabelsUncheck.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsUncheck.Text = "Uncheck All";
            // 
            // itemColorLabelsSort
            // 
            this.itemColorLabelsSort.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemColorLabelsDefault,
            this.itemColorLabelsAlphabetical,
            this.itemColorLabelsMostUsed,
            this.itemColorLabelsSelection,
            this.itemColorLabelsChecked});
            this.itemColorLabelsSort.Name = "itemColorLabelsSort";
            this.itemColorLabelsSort.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsSort.Text = "Sort";
            // 
            // itemColorLabelsDefault
            // 
            this.itemColorLabelsDefault.Name = "itemColorLabelsDefault";
            this.itemColorLabelsDefault.Size = new System.Drawing.Size(155, 22);
            this.itemColorLabelsDefault.Text = "Default";
            // 
            // itemColorLabelsAlphabetical
            // 
            this.itemColorLabelsAlphabetical.CheckOnClick = true;
            this.itemColorLabelsAlphabetical.Name = "itemColorLabelsAlphabetical";
            this.itemColorLabelsAlphabetical.Size = new System.Drawing.Size(155, 22);
            this.itemColorLabelsAlphabetical.Text = "Alphabetical";
            // 
            // itemColorLabelsMostUsed
            // 
            this.itemColorLabelsMostUsed.Checked = true;
            this.itemColorLabelsMostUsed.CheckOnClick = true;
            this.itemColorLabelsMostUsed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.itemColorLabelsMostUsed.Name = "itemColorLabelsMostUsed";
            this.itemColorLabelsMostUsed.Size = new System.Drawing.Size(155, 22);
            this.itemColorLabelsMostUsed.Text = "Most Used First";
            // 
            // itemColorLabelsSelection
            // 
            this.itemColorLabelsSelection.CheckOnClick = true;
            this.itemColorLabelsSelection.Name = "itemColorLabelsSelection";
            this.itemColorLabelsSelection.Size = new System.Drawing.Size(155, 22);
            this.itemColorLabelsSelection.Text = "Selection First";
            // 
            // itemColorLabelsChecked
            // 
            this.itemColorLabelsChecked.CheckOnClick = true;
            this.itemColorLabelsChecked.Name = "itemColorLabelsChecked";
            this.itemColorLabelsChecked.Size = new System.Drawing.Size(155, 22);
            this.itemColorLabelsChecked.Text = "Checked First";
            // 
            // itemColorLabelsEdit
            // 
            this.itemColorLabelsEdit.Name = "itemColorLabelsEdit";
            this.itemColorLabelsEdit.Size = new System.Drawing.Size(197, 22);
            this.itemColorLabelsEdit.Text = "Edit Colors";
            // 
            // menuFilterOptions
            // 
            this.menuFilterOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFilterFullPath});
            this.menuFilterOptions.Name = "menuObjectCategories";
            this.menuFilterOptions.ShowCheckMargin = true;
            this.menuFilterOptions.ShowImageMargin = false;
            this.menuFilterOptions.ShowItemToolTips = false;
            this.menuFilterOptions.Size = new System.Drawing.Size(161, 26);
            this.menuFilterOptions.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuFilterOptions_ItemClicked);
            // 
            // menuItemFilterFullPath
            // 
            this.menuItemFilterFullPath.Name = "menuItemFilterFullPath";
            this.menuItemFilterFullPath.Size = new System.Drawing.Size(160, 22);
            this.menuItemFilterFullPath.Text = "Include full path";
            // 
            // menuObjectCategories
            // 
            this.menuObjectCategories.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.assignCatsMenuItem,
            this.removeCatsMenuItem,
            this.toolStripSeparator1,
            this.filterCatsMenuItem,
            this.selectMatchingCatsMenuItem,
            this.findInLibraryCatsMenuItem,
            this.navigateToCatsMenuItem,
            this.toolStripSeparator2,
            this.userCategoriesCatsMenuItem,
            this.aICategoriesCatsMenuItem,
            this.toolStripSeparatorAIvisible,
            this.uncheckAllCatsMenuItem,
            this.sortCatsMenuItem,
            this.manageCategoriesCatsMenuItem});
            this.menuObjectCategories.Name = "menuObjectCategories";
            this.menuObjectCategories.ShowCheckMargin = true;
            this.menuObjectCategories.ShowImageMargin = false;
            this.menuObjectCategories.Size = new System.Drawing.Size(198, 264);
            // 
            // assignCatsMenuItem
            // 
            this.assignCatsMenuItem.Name = "assignCatsMenuItem";
            this.assignCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.assignCatsMenuItem.Text = "Assign to Selection";
            this.assignCatsMenuItem.ToolTipText = "Assign checked categories to selection";
            // 
            // removeCatsMenuItem
            // 
            this.removeCatsMenuItem.Name = "removeCatsMenuItem";
            this.removeCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.removeCatsMenuItem.Text = "Remove from Selection";
            this.removeCatsMenuItem.ToolTipText = "Remove checked categories from selection";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(194, 6);
            // 
            // filterCatsMenuItem
            // 
            this.filterCatsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.catsFilterItemOr,
            this.catsFilterItemAnd,
            this.separatorFilterCats,
            this.filterNoCategories,
            this.filterHasCategories});
            this.filterCatsMenuItem.Name = "filterCatsMenuItem";
            this.filterCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.filterCatsMenuItem.Text = "Filter...";
            this.filterCatsMenuItem.ToolTipText = "Show only items with checked categories";
            // 
            // catsFilterItemOr
            // 
            this.catsFilterItemOr.Name = "catsFilterItemOr";
            this.catsFilterItemOr.Size = new System.Drawing.Size(161, 22);
            this.catsFilterItemOr.Text = "Match Any (OR)";
            this.catsFilterItemOr.ToolTipText = "Filter items containing at least one of the selected categories";
            // 
            // catsFilterItemAnd
            // 
            this.catsFilterItemAnd.Name = "catsFilterItemAnd";
            this.catsFilterItemAnd.Size = new System.Drawing.Size(161, 22);
            this.catsFilterItemAnd.Text = "Match All (AND)";
            this.catsFilterItemAnd.ToolTipText = "Filter items containing all of the selected categories";
            // 
            // separatorFilterCats
            // 
            this.separatorFilterCats.Name = "separatorFilterCats";
            this.separatorFilterCats.Size = new System.Drawing.Size(158, 6);
            // 
            // filterNoCategories
            // 
            this.filterNoCategories.Name = "filterNoCategories";
            this.filterNoCategories.Size = new System.Drawing.Size(161, 22);
            this.filterNoCategories.Text = "Uncategorised";
            this.filterNoCategories.ToolTipText = "Show items that are not assigned to any category";
            // 
            // filterHasCategories
            // 
            this.filterHasCategories.Name = "filterHasCategories";
            this.filterHasCategories.Size = new System.Drawing.Size(161, 22);
            this.filterHasCategories.Text = "Categorised";
            this.filterHasCategories.ToolTipText = "Show items that are assigned to one or more categories";
            // 
            // selectMatchingCatsMenuItem
            // 
            this.selectMatchingCatsMenuItem.Name = "selectMatchingCatsMenuItem";
            this.selectMatchingCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.selectMatchingCatsMenuItem.Text = "Select Matching Items";
            this.selectMatchingCatsMenuItem.ToolTipText = "Select all items with checked categories";
            // 
            // findInLibraryCatsMenuItem
            // 
            this.findInLibraryCatsMenuItem.Name = "findInLibraryCatsMenuItem";
            this.findInLibraryCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.findInLibraryCatsMenuItem.Text = "Find in Library";
            this.findInLibraryCatsMenuItem.ToolTipText = "Find all items with checked categories across entire library";
            // 
            // navigateToCatsMenuItem
            // 
            this.navigateToCatsMenuItem.Name = "navigateToCatsMenuItem";
            this.navigateToCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.navigateToCatsMenuItem.Text = "Navigate to...";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(194, 6);
            // 
            // userCategoriesCatsMenuItem
            // 
            this.userCategoriesCatsMenuItem.Checked = true;
            this.userCategoriesCatsMenuItem.CheckOnClick = true;
            this.userCategoriesCatsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.userCategoriesCatsMenuItem.Name = "userCategoriesCatsMenuItem";
            this.userCategoriesCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.userCategoriesCatsMenuItem.Text = "User Categories";
            this.userCategoriesCatsMenuItem.ToolTipText = "Show/hide user-created categories";
            // 
            // aICategoriesCatsMenuItem
            // 
            this.aICategoriesCatsMenuItem.Checked = true;
            this.aICategoriesCatsMenuItem.CheckOnClick = true;
            this.aICategoriesCatsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.aICategoriesCatsMenuItem.Name = "aICategoriesCatsMenuItem";
            this.aICategoriesCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.aICategoriesCatsMenuItem.Text = "AI Categories";
            this.aICategoriesCatsMenuItem.ToolTipText = "Show/hide AI-detected categories";
            // 
            // toolStripSeparatorAIvisible
            // 
            this.toolStripSeparatorAIvisible.Name = "toolStripSeparatorAIvisible";
            this.toolStripSeparatorAIvisible.Size = new System.Drawing.Size(194, 6);
            // 
            // uncheckAllCatsMenuItem
            // 
            this.uncheckAllCatsMenuItem.Name = "uncheckAllCatsMenuItem";
            this.uncheckAllCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.uncheckAllCatsMenuItem.Text = "Uncheck All";
            // 
            // sortCatsMenuItem
            // 
            this.sortCatsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alphabeticalCatsMenuItem,
            this.mostUsedFirstCatsMenuItem,
            this.selectionFirstCatsMenuItem,
            this.checkedFirstCatsMenuItem});
            this.sortCatsMenuItem.Name = "sortCatsMenuItem";
            this.sortCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.sortCatsMenuItem.Text = "Sort";
            // 
            // alphabeticalCatsMenuItem
            // 
            this.alphabeticalCatsMenuItem.CheckOnClick = true;
            this.alphabeticalCatsMenuItem.Name = "alphabeticalCatsMenuItem";
            this.alphabeticalCatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.alphabeticalCatsMenuItem.Text = "Alphabetical";
            // 
            // mostUsedFirstCatsMenuItem
            // 
            this.mostUsedFirstCatsMenuItem.Checked = true;
            this.mostUsedFirstCatsMenuItem.CheckOnClick = true;
            this.mostUsedFirstCatsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mostUsedFirstCatsMenuItem.Name = "mostUsedFirstCatsMenuItem";
            this.mostUsedFirstCatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.mostUsedFirstCatsMenuItem.Text = "Most Used First";
            // 
            // selectionFirstCatsMenuItem
            // 
            this.selectionFirstCatsMenuItem.CheckOnClick = true;
            this.selectionFirstCatsMenuItem.Name = "selectionFirstCatsMenuItem";
            this.selectionFirstCatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.selectionFirstCatsMenuItem.Text = "Selection First";
            // 
            // checkedFirstCatsMenuItem
            // 
            this.checkedFirstCatsMenuItem.CheckOnClick = true;
            this.checkedFirstCatsMenuItem.Name = "checkedFirstCatsMenuItem";
            this.checkedFirstCatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.checkedFirstCatsMenuItem.Text = "Checked First";
            // 
            // manageCategoriesCatsMenuItem
            // 
            this.manageCategoriesCatsMenuItem.Name = "manageCategoriesCatsMenuItem";
            this.manageCategoriesCatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.manageCategoriesCatsMenuItem.Text = "Manage Categories";
            // 
            // menuMaterialCategories
            // 
            this.menuMaterialCategories.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.assignMatsMenuItem,
            this.removeMatsMenuItem,
            this.toolStripSeparator4,
            this.filterMatsMenuItem,
            this.selectMatsMenuItem,
            this.findInLibraryMatsMenuItem,
            this.toolStripSeparatorMats,
            this.uncheckAllMatsMenuItem,
            this.sortMatsMenuItem});
            this.menuMaterialCategories.Name = "menuCategories";
            this.menuMaterialCategories.ShowCheckMargin = true;
            this.menuMaterialCategories.ShowImageMargin = false;
            this.menuMaterialCategories.Size = new System.Drawing.Size(198, 170);
            // 
            // assignMatsMenuItem
            // 
            this.assignMatsMenuItem.Name = "assignMatsMenuItem";
            this.assignMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.assignMatsMenuItem.Text = "Assign to Selection";
            this.assignMatsMenuItem.ToolTipText = "Assign checked categories to selection";
            // 
            // removeMatsMenuItem
            // 
            this.removeMatsMenuItem.Name = "removeMatsMenuItem";
            this.removeMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.removeMatsMenuItem.Text = "Remove from Selection";
            this.removeMatsMenuItem.ToolTipText = "Remove checked categories from selection";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(194, 6);
            // 
            // filterMatsMenuItem
            // 
            this.filterMatsMenuItem.Name = "filterMatsMenuItem";
            this.filterMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.filterMatsMenuItem.Text = "Filter...";
            this.filterMatsMenuItem.ToolTipText = "Show only items with checked categories";
            // 
            // selectMatsMenuItem
            // 
            this.selectMatsMenuItem.Name = "selectMatsMenuItem";
            this.selectMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.selectMatsMenuItem.Text = "Select Matching Items";
            this.selectMatsMenuItem.ToolTipText = "Select all items with checked categories";
            // 
            // findInLibraryMatsMenuItem
            // 
            this.findInLibraryMatsMenuItem.Name = "findInLibraryMatsMenuItem";
            this.findInLibraryMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.findInLibraryMatsMenuItem.Text = "Find in Library";
            this.findInLibraryMatsMenuItem.ToolTipText = "Find all items with checked categories across entire library";
            // 
            // toolStripSeparatorMats
            // 
            this.toolStripSeparatorMats.Name = "toolStripSeparatorMats";
            this.toolStripSeparatorMats.Size = new System.Drawing.Size(194, 6);
            // 
            // uncheckAllMatsMenuItem
            // 
            this.uncheckAllMatsMenuItem.Name = "uncheckAllMatsMenuItem";
            this.uncheckAllMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.uncheckAllMatsMenuItem.Text = "Uncheck All";
            // 
            // sortMatsMenuItem
            // 
            this.sortMatsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortAlphabetMatsMenuItem,
            this.sortMostMatsMenuItem,
            this.sortSelectionMatsMenuItem});
            this.sortMatsMenuItem.Name = "sortMatsMenuItem";
            this.sortMatsMenuItem.Size = new System.Drawing.Size(197, 22);
            this.sortMatsMenuItem.Text = "Sort";
            // 
            // sortAlphabetMatsMenuItem
            // 
            this.sortAlphabetMatsMenuItem.CheckOnClick = true;
            this.sortAlphabetMatsMenuItem.Name = "sortAlphabetMatsMenuItem";
            this.sortAlphabetMatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.sortAlphabetMatsMenuItem.Text = "Alphabetical";
            // 
            // sortMostMatsMenuItem
            // 
            this.sortMostMatsMenuItem.Checked = true;
            this.sortMostMatsMenuItem.CheckOnClick = true;
            this.sortMostMatsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sortMostMatsMenuItem.Name = "sortMostMatsMenuItem";
            this.sortMostMatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.sortMostMatsMenuItem.Text = "Most Used First";
            // 
            // sortSelectionMatsMenuItem
            // 
            this.sortSelectionMatsMenuItem.CheckOnClick = true;
            this.sortSelectionMatsMenuItem.Name = "sortSelectionMatsMenuItem";
            this.sortSelectionMatsMenuItem.Size = new System.Drawing.Size(155, 22);
            this.sortSelectionMatsMenuItem.Text = "Selection First";
            // 
            // FilterLine
            // 
            this.FilterLine.BackColor = System.Drawing.Color.LightGray;
            this.FilterLine.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.FilterLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.FilterLine.Location = new System.Drawing.Point(0, 111);
            this.FilterLine.Name = "FilterLine";
            this.FilterLine.Size = new System.Drawing.Size(1089, 2);
            this.FilterLine.TabIndex = 16;
            this.FilterLine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FilterLine2
            // 
            this.FilterLine2.BackColor = System.Drawing.Color.LightGray;
            this.FilterLine2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.FilterLine2.Dock = System.Windows.Forms.DockStyle.Top;
            this.FilterLine2.Location = new System.Drawing.Point(0, 4);
            this.FilterLine2.Name = "FilterLine2";
            this.FilterLine2.Size = new System.Drawing.Size(1089, 2);
            this.FilterLine2.TabIndex = 18;
            this.FilterLine2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LabelProgress
            // 
            this.LabelProgress.BackColor = System.Drawing.Color.DimGray;
            this.LabelProgress.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.LabelProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LabelProgress.Location = new System.Drawing.Point(0, 143);
            this.LabelProgress.Name = "LabelProgress";
            this.LabelProgress.Size = new System.Drawing.Size(1089, 3);
            this.LabelProgress.TabIndex = 14;
            this.LabelProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _toolTip
            // 
            this._toolTip.MaxWidth = 0;
            this._toolTip.OwnerDraw = true;
            this._toolTip.ShowShadows = false;
            // 
            // StatusData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.FilterLine);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.FilterLine2);
            this.Controls.Add(this.StatusStripExplorer);
            this.Controls.Add(this.LabelProgress);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.Name = "StatusData";
            this.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.Size = new System.Drawing.Size(1089, 146);
            this.StatusStripExplorer.ResumeLayout(false);
            this.StatusStripExplorer.PerformLayout();
            this.locationMenu.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.LayoutPanelParent.ResumeLayout(false);
            this.panelFileInfo.ResumeLayout(false);
            this.panelFileInfo.PerformLayout();
            this.panelAssetInfo.ResumeLayout(false);
            this.panelAssetInfo.PerformLayout();
            this.panelDescriptionTextBox.ResumeLayout(false);
            this.PanelSaveButtons.ResumeLayout(false);
            this.PanelSaveButtons.PerformLayout();
            this.toolStripSaveButtons.ResumeLayout(false);
            this.toolStripSaveButtons.PerformLayout();
            this.menuColors.ResumeLayout(false);
            this.menuColorLabels.ResumeLayout(false);
            this.menuFilterOptions.ResumeLayout(false);
            this.menuObjectCategories.ResumeLayout(false);
            this.menuMaterialCategories.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
} 
