namespace Prinotix.Manager
{public sealed partial class MainForm : MainFormBase
  {private void InitializeComponent()
      {this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.ExplorerNavigationPanel = new Prinotix.Manager.Controls.ToolMenuStrip.ExplorerNavigation(this.PluginContext);
      this.Explorer3dSplit = new Prinotix.Forms.SplitContainerAdvanced();
      this.StatusSplit = new Prinotix.Forms.SplitContainerAdvanced();
      this._CategoryTabs = new Prinotix.Forms.FlatTabControl();
      this._Models = new System.Windows.Forms.TabPage();
      this._Materials = new System.Windows.Forms.TabPage();
      this._Textures = new System.Windows.Forms.TabPage();
      this._IES = new System.Windows.Forms.TabPage();
      this.ExplorerPanel = new Prinotix.Manager.Controls.ExplorerPanel(this.PluginContext);
      this._PanelSwichTab = new Prinotix.Forms.FlatTabControl();
      this._Tab3DExplorer = new System.Windows.Forms.TabPage();
      this.ExplorerUtilityToolStrip = new Prinotix.Manager.Controls.ToolMenuStrip.ExplorerToolStrip(this.PluginContext.Plugin, UserCustomizeInterface);
      this.treeSettingsPanel = new Prinotix.Manager.Controls.ToolMenuStrip.TreeSettings(this.PluginContext);
      this.treeSettingsPanel.Name = "treeSettingsPanel";
      this.checkBoxRelationOR = new Prinotix.Forms.CheckBox();
      this.checkBoxRelationAnd = new Prinotix.Forms.CheckBox();
      this._TabAssetFiles = new System.Windows.Forms.TabPage();
      this.AssetTabPage = new Prinotix.Manager.Controls.AssetTabPage(Plugin);
      this.columnSceneName = new System.Windows.Forms.ColumnHeader();
      this.columnScenePath = new System.Windows.Forms.ColumnHeader();
      this.columnSceneType = new System.Windows.Forms.ColumnHeader();
      this.columnSceneStatus = new System.Windows.Forms.ColumnHeader();
      this.StatusDataPanel = new Prinotix.Manager.ToolStripStatus.StatusData();
      this.Menu_Item_File = new Prinotix.Forms.ContextMenuStripEx();
      this.ToolsMenu = new Prinotix.Forms.ContextMenuStripEx();
      this.toolsContextMenu = new Prinotix.Manager.Controls.ManagerContextMenu.ToolsContextMenu();
      this.sortToolStripItemsButton = new System.Windows.Forms.ToolStripDropDownButton();
      this.sortMaterialsByDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sortByNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sortByFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sortByDateModifiedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sortByTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sortBySizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sortSearchSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.sortSearchResult = new System.Windows.Forms.ToolStripMenuItem();
      this.sortSearchContinuous = new System.Windows.Forms.ToolStripMenuItem();
      this.sortSearchFinalOnly = new System.Windows.Forms.ToolStripMenuItem();
      this.sortSearchDisabled = new System.Windows.Forms.ToolStripMenuItem();
      this.customizeContextMenu = new Prinotix.Manager.Controls.ManagerContextMenu.CustomizeContextMenu();
      this.Menu_Item_Help = new Prinotix.Forms.ContextMenuStripEx();
      this.HelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.WhatNewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.VideoTutorsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.HotKeysMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
      this.ActivateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
      this.BackupSettings = new System.Windows.Forms.ToolStripMenuItem();
      this.SupportRequestMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
      this.ChekUpdateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
      this.StatusSplit.Panel1.SuspendLayout();
      this.StatusSplit.Panel2.SuspendLayout();
      this.StatusSplit.SuspendLayout();
      this.Explorer3dSplit.Panel1.SuspendLayout();
      this.Explorer3dSplit.Panel2.SuspendLayout();
      this.Explorer3dSplit.SuspendLayout();
      this._CategoryTabs.SuspendLayout();
      this._PanelSwichTab.SuspendLayout();
      this.ExplorerNavigationPanel.SuspendLayout();
      this._Tab3DExplorer.SuspendLayout();
      this.ExplorerUtilityToolStrip.SuspendLayout();
      this.treeSettingsPanel.SuspendLayout();
      this._TabAssetFiles.SuspendLayout();
      this.ExplorerPanel.SuspendLayout();
      this.StatusDataPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // ExplorerNavigationPanel
      // 
      this.ExplorerNavigationPanel.AutoSize = true;
      this.ExplorerNavigationPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.ExplorerNavigationPanel.Location = new System.Drawing.Point(0, 35);
      this.ExplorerNavigationPanel.Name = "ExplorerNavigationPanel";
      this.ExplorerNavigationPanel.MinimumSize = new System.Drawing.Size(0, 44);
      this.ExplorerNavigationPanel.Size = new System.Drawing.Size(607, 44);
      // 
      // Explorer3dSplit
      // 
      this.Explorer3dSplit.Cursor = System.Windows.Forms.Cursors.Default;
      this.Explorer3dSplit.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Explorer3dSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
      this.Explorer3dSplit.Location = new System.Drawing.Point(3, 57);
      this.Explorer3dSplit.Margin = new System.Windows.Forms.Padding(0);
      this.Explorer3dSplit.Name = "Explorer3dSplit";
      // 
      // Explorer3dSplit.Panel1
      // 
      this.Explorer3dSplit.Panel1.Controls.Add(this._CategoryTabs);
      // 
      // Explorer3dSplit.Panel2
      // 
      this.Explorer3dSplit.Panel2.BackColor = System.Drawing.SystemColors.Window;
      this.Explorer3dSplit.Panel2.Controls.Add(this.ExplorerPanel);
      this.Explorer3dSplit.Panel2.Controls.Add(this.ExplorerUtilityToolStrip);
      this.Explorer3dSplit.Panel2.Controls.Add(this.treeSettingsPanel);
      this.Explorer3dSplit.SplitterWidth = 18;
      this.Explorer3dSplit.Size = new System.Drawing.Size(847, 459);
      this.Explorer3dSplit.SplitterDistance = 200;
      this.Explorer3dSplit.TabIndex = 0;
      this.Explorer3dSplit.ButtonsStyle = Prinotix.Forms.SplitContainerAdvanced.SplitStyle.MaxBounds;
      // 
      // StatusSplit
      // 
      this.StatusSplit.Cursor = System.Windows.Forms.Cursors.Default;
      this.StatusSplit.Dock = System.Windows.Forms.DockStyle.Fill;
      this.StatusSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
      this.StatusSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
      this.StatusSplit.Location = new System.Drawing.Point(3, 57);
      this.StatusSplit.Margin = new System.Windows.Forms.Padding(0);
      this.StatusSplit.Name = "StatusSplit";
      this.StatusSplit.Text = "Asset Inspector";
      this.StatusSplit.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
      this.StatusSplit.SplitterWidth = 16;
      // 
      // StatusSplit.Panel1
      // 
      this.StatusSplit.Panel1.Controls.Add(this._PanelSwichTab);
      // 
      // StatusSplit.Panel2
      // 
      this.StatusSplit.Panel2.Controls.Add(this.StatusDataPanel);
      this.StatusSplit.Size = new System.Drawing.Size(847, 459);
      this.StatusSplit.SplitterDistance = 148;
      this.StatusSplit.TabIndex = 0;
      this.StatusSplit.ButtonsStyle = Prinotix.Forms.SplitContainerAdvanced.SplitStyle.Double;
      // 
      // _CategoryTabs
      // 
      this._CategoryTabs.Cursor = System.Windows.Forms.Cursors.Hand;
      this._CategoryTabs.Dock = System.Windows.Forms.DockStyle.Fill;
      this._CategoryTabs.Alignment = System.Windows.Forms.TabAlignment.Left;
      this._CategoryTabs.Location = new System.Drawing.Point(0, 0);
      this._CategoryTabs.Name = "CategoryTabs";
      this._CategoryTabs.SelectedTab = this._Models;
      this._CategoryTabs.Size = new System.Drawing.Size(200, 459);
      this._CategoryTabs.ItemSize = new System.Drawing.Size(0, 22);
      this._CategoryTabs.TabPages.AddRange(new System.Windows.Forms.TabPage[] {
            this._Models,
            this._Materials,
            this._Textures,
            this._IES});
      // 
      // _Models
      // 
      this._Models.Cursor = System.Windows.Forms.Cursors.Default;
      this._Models.Enabled = true;
      this._Models.Name = "Models";
      this._Models.Dock = System.Windows.Forms.DockStyle.Fill;
      this._Models.Location = new System.Drawing.Point(21, 0);
      this._Models.Text = "Models";
      this._Models.Tag = Prinotix.Configuration.AssetCategory.Model;
      // 
      // _Materials
      // 
      this._Materials.Cursor = System.Windows.Forms.Cursors.Default;
      this._Materials.Enabled = true;
      this._Materials.Name = "Materials";
      this._Materials.Text = "Materials";
      this._Materials.Tag = Prinotix.Configuration.AssetCategory.Materials;
      this._Materials.Dock = System.Windows.Forms.DockStyle.Fill;
      this._Materials.Location = new System.Drawing.Point(21, 0);
      // 
      // _Textures
      // 
      this._Textures.Cursor = System.Windows.Forms.Cursors.Default;
      this._Textures.Enabled = true;
      this._Textures.Name = "Textures";
      this._Textures.Text = "Textures";
      this._Textures.Dock = System.Windows.Forms.DockStyle.Fill;
      this._Textures.Location = new System.Drawing.Point(21, 0);
      this._Textures.Tag = Prinotix.Configuration.AssetCategory.Textures;
      // 
      // _IES
      // 
      this._IES.Cursor = System.Windows.Forms.Cursors.Default;
      this._IES.Enabled = true;
      this._IES.Name = "IES";
      this._IES.Text = "IES";
      this._IES.Dock = System.Windows.Forms.DockStyle.Fill;
      this._IES.Location = new System.Drawing.Point(21, 0);
      this._IES.Tag = Prinotix.Configuration.AssetCategory.IES;
      // 
      // ExplorerPanel
      // 
      this.ExplorerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ExplorerPanel.Location = new System.Drawing.Point(0, 0);
      this.ExplorerPanel.Name = "ExplorerPanel";
      this.ExplorerPanel.Size = new System.Drawing.Size(643, 459);
      this.ExplorerPanel.TabIndex = 0;
      // 
      // _PanelSwichTab
      // 
      this._PanelSwichTab.Cursor = System.Windows.Forms.Cursors.Hand;
      this._PanelSwichTab.Location = new System.Drawing.Point(0, 25);
      this._PanelSwichTab.Name = "PanelSwichTab";
      this._PanelSwichTab.Size = new System.Drawing.Size(855, 542);
      this._PanelSwichTab.TabIndex = 0;
      this._PanelSwichTab.ItemSize = new System.Drawing.Size(0, 26);
      this._PanelSwichTab.Dock = System.Windows.Forms.DockStyle.Fill;
      this._PanelSwichTab.TabPages.AddRange(new System.Windows.Forms.TabPage[] {
            this._Tab3DExplorer,
            this._TabAssetFiles});
      this._PanelSwichTab.SelectedTab = this._TabAssetFiles;
      // 
      // _Tab3DExplorer
      // 
      this._Tab3DExplorer.Controls.Add(this.Explorer3dSplit);
      this._Tab3DExplorer.Controls.Add(this.ExplorerNavigationPanel);
      this._Tab3DExplorer.Cursor = System.Windows.Forms.Cursors.Default;
      this._Tab3DExplorer.Enabled = true;
      this._Tab3DExplorer.Name = "_Tab3DExplorer";
      this._Tab3DExplorer.Padding = new System.Windows.Forms.Padding(3);
      this._Tab3DExplorer.Size = new System.Drawing.Size(853, 519);
      this._Tab3DExplorer.Tag = false;
      this._Tab3DExplorer.Text = "Explorer";
      // 
      // ExplorerUtilityToolStrip
      // 
      this.ExplorerUtilityToolStrip.Size = new System.Drawing.Size(847, 28);
      this.ExplorerUtilityToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
      this.ExplorerUtilityToolStrip.TabIndex = 2;
      // 
      // treeSettingsPanel
      // 
      this.treeSettingsPanel.Size = new System.Drawing.Size(300, 33);
      this.treeSettingsPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.treeSettingsPanel.Visible = false;
      this.treeSettingsPanel.ViewSettingsVisibleChanged += new System.EventHandler(this.TreeSettingsPanel_VisibleChanged);
      this.treeSettingsPanel.AssignColorClick += new System.EventHandler<Prinotix.Manager.Controls.ToolMenuStrip.AssignColorEventArgs>(this.TreeSettingsPanel_AssignColorClick);
      // 
      // checkBoxRelationOR
      // 
      this.checkBoxRelationOR.Appearance = System.Windows.Forms.Appearance.Button;
      this.checkBoxRelationOR.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.checkBoxRelationOR.Image = Prinotix.Resources.ImageResources.categories_include;
      this.checkBoxRelationOR.Dock = System.Windows.Forms.DockStyle.Right;
      this.checkBoxRelationOR.Location = new System.Drawing.Point(0, 0);
      this.checkBoxRelationOR.Name = "checkBoxRelationOR";
      this.checkBoxRelationOR.Padding = new System.Windows.Forms.Padding(1);
      this.checkBoxRelationOR.Size = new System.Drawing.Size(22, 22);
      this.checkBoxRelationOR.AutoSize = true;
      this.checkBoxRelationOR.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
      this.checkBoxRelationOR.CheckedChanged += new System.EventHandler(this.CheckBoxRelation_CheckedChanged);
      this.toolTip1.SetToolTip(this.checkBoxRelationOR, "Select multiple categories:\nDisplay All items from selected categories");
      // 
      // checkBoxRelationAnd
      // 
      this.checkBoxRelationAnd.Appearance = System.Windows.Forms.Appearance.Button;
      this.checkBoxRelationAnd.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.checkBoxRelationAnd.Image = Prinotix.Resources.ImageResources.categories_intersection;
      this.checkBoxRelationAnd.Dock = System.Windows.Forms.DockStyle.Right;
      this.checkBoxRelationAnd.Location = new System.Drawing.Point(0, 0);
      this.checkBoxRelationAnd.Name = "checkBoxRelationAnd";
      this.checkBoxRelationAnd.Padding = new System.Windows.Forms.Padding(1);
      this.checkBoxRelationAnd.Size = new System.Drawing.Size(22, 22);
      this.checkBoxRelationAnd.AutoSize = true;
      this.checkBoxRelationAnd.CheckedChanged += new System.EventHandler(this.CheckBoxRelation_CheckedChanged);
      this.checkBoxRelationAnd.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
      this.toolTip1.SetToolTip(this.checkBoxRelationAnd, "Select multiple categories:\nDisplay items that included to all selected categorie" +
        "s.\nExample: for showing all office chairs select categories \'Office\' and \'Chair\'." +
        "\nItems that don\'t have both categories will be ignored");
      // 
      // _TabAssetFiles
      // 
      this._TabAssetFiles.Controls.Add(this.AssetTabPage);
      this._TabAssetFiles.Cursor = System.Windows.Forms.Cursors.Default;
      this._TabAssetFiles.Enabled = true;
      this._TabAssetFiles.Name = "TabAssetFiles";
      this._TabAssetFiles.Padding = new System.Windows.Forms.Padding(3);
      this._TabAssetFiles.Size = new System.Drawing.Size(853, 519);
      this._TabAssetFiles.Text = "Asset Tracking";
      // 
      // AssetTabPage
      // 
      this.AssetTabPage.Dock = System.Windows.Forms.DockStyle.Fill;
      // 
      // columnSceneName
      // 
      this.columnSceneName.DisplayIndex = 0;
      this.columnSceneName.Text = "3ds max scene";
      // 
      // columnScenePath
      // 
      this.columnScenePath.DisplayIndex = 1;
      this.columnScenePath.Text = "Path";
      // 
      // columnSceneType
      // 
      this.columnSceneType.DisplayIndex = 2;
      this.columnSceneType.Text = "Type";
      // 
      // columnSceneStatus
      // 
      this.columnSceneStatus.DisplayIndex = 3;
      this.columnSceneStatus.Text = "Status";
      // 
      // StatusDataPanel
      // 
      this.StatusDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;

      // 
      // Menu_Item_File
      // 
      this.Menu_Item_File.Name = "Menu_Item_File";
      this.Menu_Item_File.Size = new System.Drawing.Size(37, 25);
      this.Menu_Item_File.Text = "&File";
      // 
      // sortToolStripItemsButton
      // 
      this.sortToolStripItemsButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortMaterialsByDefaultToolStripMenuItem,
            this.sortByNameToolStripMenuItem,
            this.sortByFolderToolStripMenuItem,
            this.sortBySizeToolStripMenuItem,
            this.sortByTypeToolStripMenuItem,
            this.sortByDateModifiedToolStripMenuItem,
            this.sortSearchSeparator,
            this.sortSearchResult,
            this.sortSearchContinuous,
            this.sortSearchFinalOnly,
            this.sortSearchDisabled});
      this.sortToolStripItemsButton.Image = Prinotix.Resources.ImageResources.sort;
      this.sortToolStripItemsButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.sortToolStripItemsButton.Name = "_sortItemsButton";
      this.sortToolStripItemsButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.sortToolStripItemsButton.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.sortToolStripItemsButton.Size = new System.Drawing.Size(38, 25);
      this.sortToolStripItemsButton.ToolTipText = "Sort";
      this.toolTip1.SetToolTip(this.sortToolStripItemsButton);
      // 
      // sortMaterialsByDefaultToolStripMenuItem
      // 
      this.sortMaterialsByDefaultToolStripMenuItem.Checked = false;
      this.sortMaterialsByDefaultToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
      this.sortMaterialsByDefaultToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.sortMaterialsByDefaultToolStripMenuItem.Name = "sortMaterialsByDefaultToolStripMenuItem";
      this.sortMaterialsByDefaultToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
      this.sortMaterialsByDefaultToolStripMenuItem.Text = "Default";
      this.sortMaterialsByDefaultToolStripMenuItem.Visible = false;
      this.sortMaterialsByDefaultToolStripMenuItem.Tag = Prinotix.Forms.ListColumnType.MaterialDefaultOrder;
      // 
      // sortByNameToolStripMenuItem
      // 
      this.sortByNameToolStripMenuItem.CheckOnClick = false;
      this.sortByNameToolStripMenuItem.Name = "sortByNameToolStripMenuItem";
      this.sortByNameToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
      this.sortByNameToolStripMenuItem.Text = "Name";
      this.sortByNameToolStripMenuItem.Tag = Prinotix.Forms.ListColumnType.Name;
      this.sortByNameToolStripMenuItem.Image = Prinotix.Resources.ImageResources.sort_asc;
      this.sortByNameToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortByFolderToolStripMenuItem
      // 
      this.sortByFolderToolStripMenuItem.CheckOnClick = false;
      this.sortByFolderToolStripMenuItem.Name = "sortByFolderToolStripMenuItem";
      this.sortByFolderToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
      this.sortByFolderToolStripMenuItem.Text = "Folder";
      this.sortByFolderToolStripMenuItem.Tag = Prinotix.Forms.ListColumnType.Folder;
      this.sortByFolderToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortByDateModifiedToolStripMenuItem
      // 
      this.sortByDateModifiedToolStripMenuItem.CheckOnClick = false;
      this.sortByDateModifiedToolStripMenuItem.Name = "sortByDateModifiedToolStripMenuItem";
      this.sortByDateModifiedToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
      this.sortByDateModifiedToolStripMenuItem.Text = "Date Modified";
      this.sortByDateModifiedToolStripMenuItem.Tag = Prinotix.Forms.ListColumnType.DateModified;
      this.sortByDateModifiedToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortByTypeToolStripMenuItem
      // 
      this.sortByTypeToolStripMenuItem.CheckOnClick = false;
      this.sortByTypeToolStripMenuItem.Name = "sortByTypeToolStripMenuItem";
      this.sortByTypeToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
      this.sortByTypeToolStripMenuItem.Text = "File Type";
      this.sortByTypeToolStripMenuItem.Tag = Prinotix.Forms.ListColumnType.Type;
      this.sortByTypeToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortBySizeToolStripMenuItem
      // 
      this.sortBySizeToolStripMenuItem.CheckOnClick = false;
      this.sortBySizeToolStripMenuItem.Name = "sortBySizeToolStripMenuItem";
      this.sortBySizeToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
      this.sortBySizeToolStripMenuItem.Text = "File Size";
      this.sortBySizeToolStripMenuItem.Tag = Prinotix.Forms.ListColumnType.Size;
      this.sortBySizeToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortSearchResult
      // 
      this.sortSearchResult.CheckOnClick = false;
      this.sortSearchResult.Name = "sortSearchResult";
      this.sortSearchResult.Size = new System.Drawing.Size(146, 22);
      this.sortSearchResult.Text = "Search Sorting:";
      this.sortSearchResult.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortSearchContinuous
      // 
      this.sortSearchContinuous.CheckOnClick = false;
      this.sortSearchContinuous.Name = "sortSearchContinuous";
      this.sortSearchContinuous.Size = new System.Drawing.Size(146, 22);
      this.sortSearchContinuous.Text = "Continuous";
      this.sortSearchContinuous.Tag = Prinotix.Configuration.SearchSort.Continuous;
      this.sortSearchContinuous.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortSearchFinalOnly
      // 
      this.sortSearchFinalOnly.CheckOnClick = false;
      this.sortSearchFinalOnly.Name = "sortSearchFinalOnly";
      this.sortSearchFinalOnly.Size = new System.Drawing.Size(146, 22);
      this.sortSearchFinalOnly.Text = "Final Only";
      this.sortSearchFinalOnly.Tag = Prinotix.Configuration.SearchSort.FinalOnly;
      this.sortSearchFinalOnly.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // sortSearchDisabled
      // 
      this.sortSearchDisabled.CheckOnClick = false;
      this.sortSearchDisabled.Name = "sortSearchDisabled";
      this.sortSearchDisabled.Size = new System.Drawing.Size(146, 22);
      this.sortSearchDisabled.Text = "Disabled";
      this.sortSearchDisabled.Tag = Prinotix.Configuration.SearchSort.Disabled;
      this.sortSearchDisabled.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      // 
      // Menu_Item_Help
      //
      this.Menu_Item_Help.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.HelpMenuItem,
            this.WhatNewMenuItem,
            this.VideoTutorsMenuItem,
            this.HotKeysMenuItem,
            this.toolStripSeparator9,
            this.ActivateMenuItem,
            this.toolStripSeparator10,
            this.BackupSettings,
            this.SupportRequestMenuItem,
            this.toolStripSeparator11,
            this.ChekUpdateMenuItem,
            this.AboutMenuItem});
      this.Menu_Item_Help.Name = "Menu_Item_Help";
      this.Menu_Item_Help.Size = new System.Drawing.Size(44, 25);
      this.Menu_Item_Help.Text = "&Help";
      // 
      // HelpMenuItem
      // 
      this.HelpMenuItem.Name = "HelpMenuItem";
      this.HelpMenuItem.Size = new System.Drawing.Size(207, 22);
      this.HelpMenuItem.Text = "Help";
      // 
      // WhatNewMenuItem
      // 
      this.WhatNewMenuItem.Name = "WhatNewMenuItem";
      this.WhatNewMenuItem.Size = new System.Drawing.Size(207, 22);
      this.WhatNewMenuItem.Text = "What\'s new";
      // 
      // VideoTutorsMenuItem
      // 
      this.VideoTutorsMenuItem.Name = "VideoTutorsMenuItem";
      this.VideoTutorsMenuItem.Size = new System.Drawing.Size(207, 22);
      this.VideoTutorsMenuItem.Text = "Video Tutorials";
      // 
      // HotKeysMenuItem
      // 
      this.HotKeysMenuItem.Name = "HotKeysMenuItem";
      this.HotKeysMenuItem.Size = new System.Drawing.Size(207, 22);
      this.HotKeysMenuItem.Text = "Hot Keys";
      // 
      // toolStripSeparator9
      // 
      this.toolStripSeparator9.Name = "toolStripSeparator9";
      this.toolStripSeparator9.Size = new System.Drawing.Size(204, 6);
      // 
      // ActivateMenuItem
      // 
      this.ActivateMenuItem.Name = "ActivateMenuItem";
      this.ActivateMenuItem.Size = new System.Drawing.Size(207, 22);
      this.ActivateMenuItem.Text = "Activation";
      // 
      // toolStripSeparator10
      // 
      this.toolStripSeparator10.Name = "toolStripSeparator10";
      this.toolStripSeparator10.Size = new System.Drawing.Size(204, 6);
      // 
      // BackupSettings
      // 
      this.BackupSettings.Name = "BackupSettings";
      this.BackupSettings.Size = new System.Drawing.Size(207, 22);
      this.BackupSettings.Text = "Export/Import Settings";
      // 
      // SupportRequestMenuItem
      // 
      this.SupportRequestMenuItem.Name = "SupportRequestMenuItem";
      this.SupportRequestMenuItem.Size = new System.Drawing.Size(207, 22);
      this.SupportRequestMenuItem.Text = "Create Support Request...";
      // 
      // toolStripSeparator11
      // 
      this.toolStripSeparator11.Name = "toolStripSeparator11";
      this.toolStripSeparator11.Size = new System.Drawing.Size(204, 6);
      // 
      // ChekUpdateMenuItem
      //
      this.ChekUpdateMenuItem.Name = "ChekUpdateMenuItem";
      this.ChekUpdateMenuItem.Size = new System.Drawing.Size(207, 22);
      this.ChekUpdateMenuItem.Text = "Check for Updates";
      //
      // AboutMenuItem
      // 
      this.AboutMenuItem.Name = "AboutMenuItem";
      this.AboutMenuItem.Size = new System.Drawing.Size(207, 22);
      this.AboutMenuItem.Text = "About";

      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(855, 592);
      this.Controls.Add(this.StatusSplit);
      this.DoubleBuffered = true;
   
      this.MinimumSize = new System.Drawing.Size(800, ADD_FILES_PORTION);
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Project Manager";
      this.Explorer3dSplit.Panel1.ResumeLayout(false);
      this.Explorer3dSplit.Panel2.ResumeLayout(false);
      this.Explorer3dSplit.ResumeLayout(false);
      this._Models.ResumeLayout(false);
      this._Materials.ResumeLayout(false);
      this._Textures.ResumeLayout(false);
      this._IES.ResumeLayout(false);
      this._CategoryTabs.ResumeLayout(false);
      this._CategoryTabs.ResumeLayout(false);
      this._TabAssetFiles.ResumeLayout(false);
      this.ExplorerPanel.ResumeLayout(false);
      this._Tab3DExplorer.ResumeLayout(false);
      this._PanelSwichTab.ResumeLayout(false);
      this.ExplorerUtilityToolStrip.ResumeLayout(false);
      this.ExplorerUtilityToolStrip.PerformLayout();
      this.treeSettingsPanel.ResumeLayout(false);
      this.treeSettingsPanel.PerformLayout();
      this.ExplorerNavigationPanel.ResumeLayout(false);
      this.ExplorerNavigationPanel.PerformLayout();
      this.StatusDataPanel.ResumeLayout(false);
      this.StatusDataPanel.PerformLayout();
      this.StatusSplit.Panel1.ResumeLayout(false);
      this.StatusSplit.Panel2.ResumeLayout(false);
      this.StatusSplit.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
      }
      }

      
      }
