using System;
using System.Windows.Forms;

using Prinotix.Forms;
using Prinotix.Forms.ToolStripControls;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ContainerPanels;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Controls.ThumbnailViewPanels;
using Prinotix.Manager.Controls.ToolMenuStrip;

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        /// <summary>
        /// Releases the components container only on an explicit dispose; on the finalizer path
        /// other managed objects may already be gone, so base disposal alone runs.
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
        /// Controls are built first and layout is suspended until every property is set, so docking
        /// is computed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(MainForm));

            #region System Controls initialisation

            this.ExplorerNavigationPanel = new ExplorerNavigation(this.CommonProperties);
            this.Explorer3dSplit = new SplitContainerAdvanced();
            this._CategoryTabs = new FlatTabControl();
            this._Models = new System.Windows.Forms.TabPage();
            this._Materials = new System.Windows.Forms.TabPage();
            this._Textures = new System.Windows.Forms.TabPage();
            this._HDRI = new System.Windows.Forms.TabPage();
            this._IES = new System.Windows.Forms.TabPage();
            this.ExplorerPanel = new Manager.Controls.ExplorerPanel(this.CommonProperties);
            this._PanelSwichTab = new FlatTabControl();
            this._Tab3DExplorer = new System.Windows.Forms.TabPage();
            this.ExplorerUtilityToolStrip = new ExplorerToolStrip(this.CommonProperties.Plugin, this.UserCustomizeInterface);
            this._TabAssetFiles = new System.Windows.Forms.TabPage();
            this.AssetTabPage = new Controls.AssetTabPage(this.Plugin);
            this.columnSceneName = new System.Windows.Forms.ColumnHeader();
            this.columnScenePath = new System.Windows.Forms.ColumnHeader();
            this.columnSceneType = new System.Windows.Forms.ColumnHeader();
            this.columnSceneStatus = new System.Windows.Forms.ColumnHeader();
            this.BottomStatusStrip = new StatusStripEx();
            this.maxScenesBtn = new ToolStripButton();
            this.findReplaceBtn = new ToolStripButton();
            this.searchCollectBtn = new ToolStripButton();
            this.btnFavorities = new FavorToolStripButton();
            this.StatusLabel = new ToolStripElipsisLabel();
            this.StatusPanelSize = new ToolStripStatusLabel();
            this.TopMenuStrip = new ToolStripEx();
            this.Menu_Item_File = new ToolStripMenuItem();
            this.ToolsMenu = new ToolStripMenuItem();
            this.toolsContextMenu = new ToolsContextMenu();
            this.sortToolStripItemsButton = new ToolStripDropDownButton();
            this.sortMaterialsByDefaultToolStripMenuItem = new ToolStripMenuItem();
            this.sortByNameToolStripMenuItem = new ToolStripMenuItem();
            this.sortByFolderToolStripMenuItem = new ToolStripMenuItem();
            this.sortByDateModifiedToolStripMenuItem = new ToolStripMenuItem();
            this.sortByTypeToolStripMenuItem = new ToolStripMenuItem();
            this.sortBySizeToolStripMenuItem = new ToolStripMenuItem();
            this.CustomizeMenu = new ToolStripMenuItem();
            this.customizeContextMenu = new CustomizeContextMenu();
            this.Menu_Item_Help = new ToolStripMenuItem();
            this.HelpMenuItem = new ToolStripMenuItem();
            this.WhatNewMenuItem = new ToolStripMenuItem();
            this.VideoTutorsMenuItem = new ToolStripMenuItem();
            this.HotKeysMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator9 = new ToolStripSeparator();
            this.ActivateMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator10 = new ToolStripSeparator();
            this.BackupSettings = new ToolStripMenuItem();
            this.SupportRequestMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator11 = new ToolStripSeparator();
            this.ChekUpdateMenuItem = new ToolStripMenuItem();
            this.AboutMenuItem = new ToolStripMenuItem();
            this.toolTip1 = new ToolTipAdvanced(this.components);

            this.Explorer3dSplit.Panel1.SuspendLayout();
            this.Explorer3dSplit.Panel2.SuspendLayout();
            this.Explorer3dSplit.SuspendLayout();
            this._CategoryTabs.SuspendLayout();
            this._PanelSwichTab.SuspendLayout();
            this.ExplorerNavigationPanel.SuspendLayout();
            this._Tab3DExplorer.SuspendLayout();
            this.ExplorerUtilityToolStrip.SuspendLayout();
            this._TabAssetFiles.SuspendLayout();
            this.BottomStatusStrip.SuspendLayout();
            this.TopMenuStrip.SuspendLayout();
            this.SuspendLayout();

            #endregion

            #region ExplorerNavigationPanel Area

            //
            // ExplorerNavigationPanel
            //
            this.ExplorerNavigationPanel.AutoSize = true;
            this.ExplorerNavigationPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ExplorerNavigationPanel.Location = new System.Drawing.Point(0, 35);
            this.ExplorerNavigationPanel.MinimumSize = new System.Drawing.Size(40, 32);
            this.ExplorerNavigationPanel.Name = "ExplorerNavigationPanel";
            this.ExplorerNavigationPanel.Padding = new System.Windows.Forms.Padding(1);
            this.ExplorerNavigationPanel.Size = new System.Drawing.Size(607, 32);

            #endregion

            #region Explorer3D&Sets Area

            //
            // Explorer3dSplit
            //
            this.Explorer3dSplit.Cursor = System.Windows.Forms.Cursors.Default;
            this.Explorer3dSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Explorer3dSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.Explorer3dSplit.Location = new System.Drawing.Point(3, 57);
            this.Explorer3dSplit.Margin = new Padding(0);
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
            this.Explorer3dSplit.Size = new System.Drawing.Size(847, 459);
            this.Explorer3dSplit.SplitterDistance = 200;
            this.Explorer3dSplit.TabIndex = 0;
            this.Explorer3dSplit.ButtonsStyle = SplitContainerAdvanced.SplitStyle.MetroFramework;

            //
            // CategoryTabs
            //
            this._CategoryTabs.Cursor = System.Windows.Forms.Cursors.Hand;
            this._CategoryTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this._CategoryTabs.Alignment = TabAlignment.Left;
            this._CategoryTabs.Location = new System.Drawing.Point(0, 0);
            this._CategoryTabs.Name = "CategoryTabs";
            this._CategoryTabs.SelectedTab = this._Models;
            this._CategoryTabs.Size = new System.Drawing.Size(200, 459);
            this._CategoryTabs.TabIndex = 0;
            this._CategoryTabs.TabPages.AddRange(new System.Windows.Forms.TabPage[]
            {
                this._Models,
                this._Materials,
                this._Textures,
                this._HDRI,
                this._IES
            });
            //
            // _Models
            //
            this._Models.Cursor = System.Windows.Forms.Cursors.Default;
            this._Models.Enabled = true;
            this._Models.Name = "Models";

            this._Models.Dock = DockStyle.Fill;
            this._Models.Location = new System.Drawing.Point(21, 0);

            this._Models.Text = "模型";
            this._Models.Tag = Prinotix.Forms.ShellControls.TreeViewType.Xml;
            //
            // _Materials
            //
            this._Materials.Cursor = System.Windows.Forms.Cursors.Default;
            this._Materials.Enabled = true;
            this._Materials.Name = "Materials";
            this._Materials.Text = "材质";
            this._Materials.Tag = Prinotix.Forms.ShellControls.TreeViewType.Xmats;
            this._Materials.Dock = DockStyle.Fill;
            this._Materials.Location = new System.Drawing.Point(21, 0);
            //
            // _Textures
            //
            this._Textures.Cursor = System.Windows.Forms.Cursors.Default;
            this._Textures.Enabled = true;
            this._Textures.Name = "Textures";
            this._Textures.Text = "贴图纹理";
            this._Textures.Dock = DockStyle.Fill;
            this._Textures.Location = new System.Drawing.Point(21, 0);
            this._Textures.Tag = Prinotix.Forms.ShellControls.TreeViewType.Textures;
            //
            // _HDRI
            //
            this._HDRI.Cursor = System.Windows.Forms.Cursors.Default;
            this._HDRI.Enabled = true;
            this._HDRI.Name = "HDRI";
            this._HDRI.Text = "HDRI";
            this._HDRI.Tag = Prinotix.Forms.ShellControls.TreeViewType.HDRI;
            this._HDRI.Dock = DockStyle.Fill;
            this._HDRI.Location = new System.Drawing.Point(21, 0);
            //
            // _IES
            //
            this._IES.Cursor = System.Windows.Forms.Cursors.Default;
            this._IES.Enabled = true;
            this._IES.Name = "IES";
            this._IES.Text = "IES";
            this._IES.Dock = DockStyle.Fill;
            this._IES.Location = new System.Drawing.Point(21, 0);
            this._IES.Tag = Prinotix.Forms.ShellControls.TreeViewType.Ies;
            //
            // ExplorerPanel
            //
            this.ExplorerPanel.Dock = DockStyle.Fill;
            this.ExplorerPanel.Location = new System.Drawing.Point(0, 0);
            this.ExplorerPanel.Name = "ExplorerPanel";
            this.ExplorerPanel.Size = new System.Drawing.Size(643, 459);
            this.ExplorerPanel.TabIndex = 0;
            this.ExplorerPanel.UseDescriptionTemplate = false;

            #endregion

            #region Tab Area

            //
            // _PanelSwichTab
            //
            this._PanelSwichTab.Cursor = System.Windows.Forms.Cursors.Hand;
            this._PanelSwichTab.Location = new System.Drawing.Point(0, 25);
            this._PanelSwichTab.Name = "PanelSwichTab";
            this._PanelSwichTab.Size = new System.Drawing.Size(855, 542);
            this._PanelSwichTab.TabIndex = 0;
            this._PanelSwichTab.ItemSize = new System.Drawing.Size(0, 21);
            this._PanelSwichTab.Dock = DockStyle.Fill;
            this._PanelSwichTab.TabPages.AddRange(new TabPage[]
            {
                this._Tab3DExplorer,
                this._TabAssetFiles
            });
            this._PanelSwichTab.SelectedTab = this._TabAssetFiles;
            //------------------------------------------------------------------------------------------
            //
            // _Tab3DExplorer
            //
            this._Tab3DExplorer.Controls.Add(Explorer3dSplit);
            this._Tab3DExplorer.Controls.Add(ExplorerNavigationPanel);

            this._Tab3DExplorer.Cursor = System.Windows.Forms.Cursors.Default;
            this._Tab3DExplorer.Enabled = true;
            this._Tab3DExplorer.Name = "_Tab3DExplorer";
            this._Tab3DExplorer.Padding = new Padding(3);
            this._Tab3DExplorer.Size = new System.Drawing.Size(853, 519);
            this._Tab3DExplorer.Tag = false;
            this._Tab3DExplorer.Text = "浏览器";

            //
            // ExplorerUtilityToolStrip
            //
            this.ExplorerUtilityToolStrip.Size = new System.Drawing.Size(847, 28);
            this.ExplorerUtilityToolStrip.Dock = DockStyle.Top;
            this.ExplorerUtilityToolStrip.TabIndex = 2;
            //------------------------------------------------------------------------------------------
            //
            // _TabAssetFiles
            //
            this._TabAssetFiles.Controls.Add(this.AssetTabPage);

            this._TabAssetFiles.Cursor = System.Windows.Forms.Cursors.Default;
            this._TabAssetFiles.Enabled = true;
            this._TabAssetFiles.Name = "TabAssetFiles";
            this._TabAssetFiles.Padding = new Padding(3);
            this._TabAssetFiles.Size = new System.Drawing.Size(853, 519);
            this._TabAssetFiles.Text = "资源文件";

            // 
            // AssetTabPage
            // 
            AssetTabPage.Dock = DockStyle.Fill;

            // Explorer list view columns

            this.columnSceneName.DisplayIndex = 0;
            this.columnSceneName.Text = "3ds max场景";
            this.columnScenePath.DisplayIndex = 1;
            this.columnScenePath.Text = "路径";
            this.columnSceneType.DisplayIndex = 2;
            this.columnSceneType.Text = "类型";
            this.columnSceneStatus.DisplayIndex = 3;
            this.columnSceneStatus.Text = "状态";

            #endregion

            #region panelMainStatus Area

            //
            // BottomStatusStrip
            //
            this.BottomStatusStrip.CanOverflow = false;
            this.BottomStatusStrip.Items.AddRange(new ToolStripItem[]
            {
                this.maxScenesBtn,
                this.findReplaceBtn,
                this.searchCollectBtn,
                this.btnFavorities,
                this.StatusLabel,
                this.StatusPanelSize
            });
            this.BottomStatusStrip.Location = new System.Drawing.Point(1, 2);
            this.BottomStatusStrip.Name = "BottomStatusStrip";
            this.BottomStatusStrip.Padding = new Padding(4, 0, 4, 0);
            this.BottomStatusStrip.Size = new System.Drawing.Size(370, 25);
            this.BottomStatusStrip.SizingGrip = false;
            this.BottomStatusStrip.TabIndex = 0;

            // 
            // maxScenesBtn
            // 
            this.maxScenesBtn.AutoSize = true;
            this.maxScenesBtn.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.maxScenesBtn.Name = "maxScenesBtn";
            this.maxScenesBtn.Size = new System.Drawing.Size(90, 20);
            this.maxScenesBtn.Text = "3ds Max场景";
            this.maxScenesBtn.Tag = AssetOptionPanel.ScenesList;
            // 
            // findReplaceBtn
            // 
            this.findReplaceBtn.AutoSize = true;
            this.findReplaceBtn.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.findReplaceBtn.Name = "findReplaceBtn";
            this.findReplaceBtn.Size = new System.Drawing.Size(90, 20);
            this.findReplaceBtn.Text = "查找&&替换";
            this.findReplaceBtn.Tag = AssetOptionPanel.ReplacePanel;

            // 
            // searchCollectBtn
            // 
            this.searchCollectBtn.AutoSize = true;
            this.searchCollectBtn.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.searchCollectBtn.Name = "searchCollectBtn";
            this.searchCollectBtn.Size = new System.Drawing.Size(90, 20);
            this.searchCollectBtn.Text = "搜索&&收集";
            this.searchCollectBtn.Tag = AssetOptionPanel.CollectPanel;

            // 
            // btnFavorities
            // 
            this.btnFavorities.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFavorities.Name = "btnFavorities";
            this.btnFavorities.Overflow = ToolStripItemOverflow.Never;
            this.btnFavorities.Size = new System.Drawing.Size(23, 23);
            this.btnFavorities.ImageScaling = ToolStripItemImageScaling.None;
            this.btnFavorities.Image = Resources.Properties.Resources.star_white;
            this.btnFavorities.Visible = false;
            this.btnFavorities.Padding = new Padding(0);
            this.btnFavorities.Text = "添加/删除收藏夹";
            this.toolTip1.SetToolTip(this.btnFavorities);

            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = false;
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Overflow = ToolStripItemOverflow.Never;
            this.StatusLabel.Size = new System.Drawing.Size(1, 20);
            this.StatusLabel.Padding = new Padding(10, 0, 10, 0);
            this.StatusLabel.Spring = true;
            //
            // StatusPanelSize
            //
            this.StatusPanelSize.Image = Resources.Properties.Resources.thread_status;
            this.StatusPanelSize.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.StatusPanelSize.Alignment = ToolStripItemAlignment.Right;
            this.StatusPanelSize.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.StatusPanelSize.ImageScaling = ToolStripItemImageScaling.None;
            this.StatusPanelSize.Name = "StatusPanelSize";
            this.StatusPanelSize.Overflow = ToolStripItemOverflow.Never;
            this.StatusPanelSize.Size = new System.Drawing.Size(14, 20);
            // 
            // TopMenuStrip
            // 
            this.TopMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                this.Menu_Item_File,
                this.ToolsMenu,
                this.CustomizeMenu,
                this.Menu_Item_Help
            });
            this.TopMenuStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.TopMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.TopMenuStrip.Name = "TopMenuStrip";
            this.TopMenuStrip.Dock = DockStyle.Left;
            this.TopMenuStrip.CanOverflow = false;
            this.TopMenuStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            this.TopMenuStrip.Padding = new Padding(0, 4, 1, 0);
            this.TopMenuStrip.RenderMode = ToolStripRenderMode.System;
            this.TopMenuStrip.Size = new System.Drawing.Size(855, 25);
            this.TopMenuStrip.TabIndex = 2;
            //
            // Menu_Item_File
            //
            this.Menu_Item_File.Name = "Menu_Item_File";
            this.Menu_Item_File.Size = new System.Drawing.Size(37, 25);
            this.Menu_Item_File.Text = "文件(&F)";
            //
            // ToolsMenu
            //
            this.ToolsMenu.Name = "ToolsMenu";
            this.ToolsMenu.Size = new System.Drawing.Size(48, 25);
            this.ToolsMenu.Text = "工具(&T)";
            this.ToolsMenu.Size = new System.Drawing.Size(150, 150);
            this.ToolsMenu.DropDown = this.toolsContextMenu.Menu;
            //
            // sortToolStripItemsButton
            //
            this.sortToolStripItemsButton.DropDownItems.AddRange(new ToolStripItem[]
            {
                this.sortMaterialsByDefaultToolStripMenuItem,
                this.sortByNameToolStripMenuItem,
                this.sortByFolderToolStripMenuItem,
                this.sortBySizeToolStripMenuItem,
                this.sortByTypeToolStripMenuItem,
                this.sortByDateModifiedToolStripMenuItem
            });
            this.sortToolStripItemsButton.Image = Resources.ImageResources.sort;
            this.sortToolStripItemsButton.ImageScaling = ToolStripItemImageScaling.None;
            this.sortToolStripItemsButton.Name = "_sortItemsButton";
            this.sortToolStripItemsButton.Alignment = ToolStripItemAlignment.Right;
            this.sortToolStripItemsButton.Padding = new Padding(2, 0, 2, 0);
            this.sortToolStripItemsButton.Size = new System.Drawing.Size(38, 25);
            this.sortToolStripItemsButton.ToolTipText = "分类";
            this.toolTip1.SetToolTip(this.sortToolStripItemsButton);
            //
            // sortMaterialsByDefaultToolStripMenuItem
            //
            this.sortMaterialsByDefaultToolStripMenuItem.Checked = false;
            this.sortMaterialsByDefaultToolStripMenuItem.CheckState = CheckState.Checked;
            this.sortMaterialsByDefaultToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.sortMaterialsByDefaultToolStripMenuItem.Name = "sortMaterialsByDefaultToolStripMenuItem";
            this.sortMaterialsByDefaultToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.sortMaterialsByDefaultToolStripMenuItem.Text = "默认";
            this.sortMaterialsByDefaultToolStripMenuItem.Visible = false;
            this.sortMaterialsByDefaultToolStripMenuItem.Tag = ShellControls.ListColumnType.Index;
            //
            // sortByNameToolStripMenuItem
            // 
            this.sortByNameToolStripMenuItem.CheckOnClick = false;
            this.sortByNameToolStripMenuItem.Name = "sortByNameToolStripMenuItem";
            this.sortByNameToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.sortByNameToolStripMenuItem.Text = "名字";
            this.sortByNameToolStripMenuItem.Tag = ShellControls.ListColumnType.Name;
            this.sortByNameToolStripMenuItem.Image = Resources.ImageResources.sort_asc;
            this.sortByNameToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            // 
            // sortByFolderToolStripMenuItem
            // 
            this.sortByFolderToolStripMenuItem.CheckOnClick = false;
            this.sortByFolderToolStripMenuItem.Name = "sortByFolderToolStripMenuItem";
            this.sortByFolderToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.sortByFolderToolStripMenuItem.Text = "文件夹";
            this.sortByFolderToolStripMenuItem.Tag = ShellControls.ListColumnType.Dir;
            this.sortByFolderToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            // 
            // sortByDateModifiedToolStripMenuItem
            // 
            this.sortByDateModifiedToolStripMenuItem.CheckOnClick = false;
            this.sortByDateModifiedToolStripMenuItem.Name = "sortByDateModifiedToolStripMenuItem";
            this.sortByDateModifiedToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.sortByDateModifiedToolStripMenuItem.Text = "修改日期";
            this.sortByDateModifiedToolStripMenuItem.Tag = ShellControls.ListColumnType.DateModified;
            this.sortByDateModifiedToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            // 
            // sortByTypeToolStripMenuItem
            // 
            this.sortByTypeToolStripMenuItem.CheckOnClick = false;
            this.sortByTypeToolStripMenuItem.Name = "sortByTypeToolStripMenuItem";
            this.sortByTypeToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.sortByTypeToolStripMenuItem.Text = "文件类型";

            this.sortByTypeToolStripMenuItem.Tag = ShellControls.ListColumnType.Type;
            this.sortByTypeToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            // 
            // sortBySizeToolStripMenuItem
            // 
            this.sortBySizeToolStripMenuItem.CheckOnClick = false;
            this.sortBySizeToolStripMenuItem.Name = "sortBySizeToolStripMenuItem";
            this.sortBySizeToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.sortBySizeToolStripMenuItem.Text = "文件大小";

            this.sortBySizeToolStripMenuItem.Tag = ShellControls.ListColumnType.Size;
            this.sortBySizeToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            // 
            // CustomizeMenu
            // 
            this.CustomizeMenu.Name = "CustomizeMenu";
            this.CustomizeMenu.Text = "自定义(&C)";
            this.CustomizeMenu.Size = new System.Drawing.Size(150, 150);
            this.CustomizeMenu.DropDown = this.customizeContextMenu.Menu;
            // 
            // Menu_Item_Help
            // 
            this.Menu_Item_Help.DropDownItems.AddRange(new ToolStripItem[]
            {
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
                this.AboutMenuItem
            });
            this.Menu_Item_Help.Name = "Menu_Item_Help";
            this.Menu_Item_Help.Size = new System.Drawing.Size(44, 25);
            this.Menu_Item_Help.Text = "帮助(&H)";
            // 
            // HelpMenuItem
            // 
            this.HelpMenuItem.Name = "HelpMenuItem";
            this.HelpMenuItem.Size = new System.Drawing.Size(207, 22);
            this.HelpMenuItem.Text = "帮助";
            // 
            // WhatNewMenuItem
            // 
            this.WhatNewMenuItem.Name = "WhatNewMenuItem";
            this.WhatNewMenuItem.Size = new System.Drawing.Size(207, 22);
            this.WhatNewMenuItem.Text = "有什么新鲜事";
            // 
            // VideoTutorsMenuItem
            // 
            this.VideoTutorsMenuItem.Name = "VideoTutorsMenuItem";
            this.VideoTutorsMenuItem.Size = new System.Drawing.Size(207, 22);
            this.VideoTutorsMenuItem.Text = "视频教程";
            // 
            // HotKeysMenuItem
            // 
            this.HotKeysMenuItem.Name = "HotKeysMenuItem";
            this.HotKeysMenuItem.Size = new System.Drawing.Size(207, 22);
            this.HotKeysMenuItem.Text = "快捷键";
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
            this.ActivateMenuItem.Text = "激活";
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
            this.BackupSettings.Text = "导出/导入设置";
            // 
            // SupportRequestMenuItem
            // 
            this.SupportRequestMenuItem.Name = "SupportRequestMenuItem";
            this.SupportRequestMenuItem.Size = new System.Drawing.Size(207, 22);
            this.SupportRequestMenuItem.Text = "创建支持请求...";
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
            this.ChekUpdateMenuItem.Text = "检查更新";
            // 
            // AboutMenuItem
            // 
            this.AboutMenuItem.Name = "AboutMenuItem";
            this.AboutMenuItem.Size = new System.Drawing.Size(207, 22);
            this.AboutMenuItem.Text = "关于  汉化 示例译者 QQ000000000";

            #endregion

            #region MainForm

            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(855, 592);
            this.Controls.Add(this._PanelSwichTab);
            this.Controls.Add(this.BottomStatusStrip);
            this.FormMenu = this.TopMenuStrip;
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(700, 360);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "项目管理器";

            #endregion

            #region Resume Layouts

            this.Explorer3dSplit.Panel1.ResumeLayout(false);
            this.Explorer3dSplit.Panel2.ResumeLayout(false);
            this.Explorer3dSplit.ResumeLayout(false);
            this._Models.ResumeLayout(false);
            this._Materials.ResumeLayout(false);
            this._Textures.ResumeLayout(false);
            this._HDRI.ResumeLayout(false);
            this._IES.ResumeLayout(false);
            this._CategoryTabs.ResumeLayout(false);
            this._CategoryTabs.ResumeLayout(false);
            this._TabAssetFiles.ResumeLayout(false);
            this._Tab3DExplorer.ResumeLayout(false);
            this._PanelSwichTab.ResumeLayout(false);
            this.ExplorerUtilityToolStrip.ResumeLayout(false);
            this.ExplorerUtilityToolStrip.PerformLayout();
            this.ExplorerNavigationPanel.ResumeLayout(false);
            this.ExplorerNavigationPanel.PerformLayout();
            this.BottomStatusStrip.ResumeLayout(false);
            this.BottomStatusStrip.PerformLayout();
            this.TopMenuStrip.ResumeLayout(false);
            this.TopMenuStrip.PerformLayout();

            this.ResumeLayout(false);
            this.PerformLayout();

            #endregion
        }
    }
}
