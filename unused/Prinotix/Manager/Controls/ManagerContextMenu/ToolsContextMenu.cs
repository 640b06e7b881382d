/*
 * Builds a tools context menu in which some entries wrap command objects through
 * ToolStripMenuItemWithCommand and the others start MaxScript dialogs or scripts directly. The
 * constructor hooks Opening, Opened and ItemClicked. AddMenuCommands must then be called once to
 * bind the owning form and create the commands for the list control passed as parent. Each time
 * the menu opens, visibility depends on the current plugin and on whether the current list is an
 * AssetListView. PDF export is enabled only for a shell list that has a current node and items.
 */
namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    #region 参考
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using Prinotix.Forms.WinApi;
    using Prinotix.Forms.ShellControls;
    using Prinotix.Manager.Commands;
    using Prinotix.Manager.Assets;
    using Prinotix.Manager.ShellControls;
    using Prinotix.MaxOps;
    using Prinotix.IO;
    using Prinotix.Pdf;
    using Prinotix.Proxy;
    using Plugin = Prinotix.Product.Plugin;
    #endregion

    public sealed class ToolsContextMenu : CommandsContextMenu
    {
        #region 参考
        private IContainer components;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem makeSummaryReport;
        private ToolStripMenuItem checkNetworkPaths;
        private ToolStripMenuItemWithCommand resolvePaths;
        private ToolStripMenuItemWithCommand zipArchive;
        private ToolStripMenuItem exportToPdfMenuItem;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripMenuItemWithCommand translatePathsToLocal;
        private ToolStripMenuItemWithCommand translatePathsToNetwork;
        private ToolStripMenuItemWithCommand includeOutput;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripMenuItem placeObjectTool;
        private ToolStripMenuItem batchRenderRelink;
        private ToolStripSeparator toolStripSeparator19;
        private ToolStripMenuItemWithCommand refreshListView;
        #endregion

        #region Ctor
        public ToolsContextMenu()
        {
            this.InitializeComponent();

            this.contextMenu.ShowCheckMargin = true;
            this.Menu.Opening += new CancelEventHandler(ContextMenuOpening);
            this.Menu.Opened += new EventHandler(ContextMenuOpened);
            this.Menu.ItemClicked += new ToolStripItemClickedEventHandler(this.Menu_ItemClicked);
        }// Ctor
        public override ContextMenuStrip Menu { get { return this.contextMenu; } }
        /// <summary>
        /// Throws on a second call, when Form is already set. The form is found through
        /// parent.FindForm, and parent is cast to ListView for each command, so a parent that is
        /// not a ListView gives those constructors null. AddCommand gets true for resolve, archive
        /// and refresh, and false for the two path translations and include-output.
        /// </summary>
        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            if (this.Form != null)
                throw new FieldAccessException(this + "总是初始化!");
            base.AddMenuCommands(plugin, parent);
            this.Form = (parent).FindForm() as MainFormBase;

            this.resolvePaths.AddCommand(new ResolvePaths(plugin, parent as ListView), true);//F3
            this.zipArchive.AddCommand(new ZipArchive(plugin, parent as ListView), true);
            this.translatePathsToLocal.AddCommand(new TranslatePathsToLocal(plugin, parent as ListView), false);
            this.translatePathsToNetwork.AddCommand(new TranslatePathsToNetwork(plugin, parent as ListView), false);
            this.includeOutput.AddCommand(new IncludeOutput(plugin, parent as ListView), false);
            refreshListView.AddCommand(new RefreshList(Form), true);
        }
        #endregion

        #region
        /// <summary>
        /// Example: in a plugin other than ProjectManager with an AssetListView current, all three
        /// separators, the report item and the network check show. With ProjectManager, the
        /// separators and batch relink are hidden. PDF export requires a ShellListView with a
        /// non-null CurrentNode and at least one item.
        /// </summary>
        protected override void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            base.ContextMenuOpening(sender, e);
            this.makeSummaryReport.Visible = this.Form.CurrentList is AssetListView;
            this.toolStripSeparator16.Visible =
            this.toolStripSeparator19.Visible =
            this.toolStripSeparator15.Visible = (Form.Plugin != Plugin.ProjectManager) && this.Form.CurrentList is AssetListView;
            this.checkNetworkPaths.Visible = this.Form.CurrentList is AssetListView;
            placeObjectTool.Visible = Product.IsProjectManager(Form.Plugin) || Form.Plugin == Plugin.ManagerExternal;
            this.batchRenderRelink.Visible = Form.Plugin != Plugin.ProjectManager;
            this.exportToPdfMenuItem.Visible = Product.IsProjectManager(Form.Plugin);

            ShellTreeNode shellNode = this.Form.CurrentList is ShellListView ? ((ShellListView)this.Form.CurrentList).CurrentNode : null;
            this.exportToPdfMenuItem.Enabled = shellNode != null && Form.CurrentList.Items.Count > 0;
        } // ContextMenuOpening
        /// <summary>
        /// Every click is logged first. Only the five plain items are dispatched here; any other
        /// click is logged and nothing more.
        /// </summary>
        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Logging.Instance.Info(Name + @" click: " + e.ClickedItem);
            if (e.ClickedItem == makeSummaryReport)
            {
                MaxScript.OnCreateDialog("SummaryReportDialog", unchecked((int)Form.Handle));
            }
            else if (e.ClickedItem == checkNetworkPaths)
            {
                MaxScript.OnUtilityCommand(UtilityCommands.CheckNetworkPaths, null);
            } // checkNetworkPaths
            else if (e.ClickedItem == batchRenderRelink)
            {
                // The window returned by MaxScript.GetMaxHWND is made active before the batch
                // relink script starts.
                User32.SetActiveWindow(MaxScript.GetMaxHWND());
                MaxScript.OnStartScriptFile(AssetPath.Combine(Form.CommonProperties.Paths.Root, "BatchRenderRelink.mse"), Form.Plugin, true);
            }
            else if (e.ClickedItem == placeObjectTool)
            {
                // PlaceObjectsDialog
                MaxScript.OnStartScriptFile(AssetPath.Combine(this.CommonProperties.Paths.Root, "PlaceObjectsDialog.mse"), this.CommonProperties.Plugin, true);
                // The placement settings file ObjectPlace.ini sits next to the main INI file. Its
                // path is escaped before it is put into the MaxScript string literal. The script
                // file started on the line above is expected to define PrinotixPlaceDialog, which
                // this call then uses.
                string placeIni = AssetPath.Combine(AssetPath.GetDirectoryName(this.CommonProperties.Paths.IniFile), "ObjectPlace.ini");
                MaxScript.OnExecuteMaxScript(String.Format("PrinotixPlaceDialog.Show #() \"{0}\";", MaxScript.GetSafePath(placeIni)));
            }
            else if (e.ClickedItem == exportToPdfMenuItem)
            {
                // The item can only be enabled when the current list is a ShellListView, so this
                // cast yields the list the menu was opened over.
                new FormPdfExport(Form.CurrentList as ShellListView).ShowModal(Form);
            } // exportToPdfMenuItem
        }
        #endregion

        #region ContextMenu UI
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Name is assigned twice, so the final name is Menu_Item_Tools. resolvePaths and
        /// placeObjectTool carry the F3 and F7 shortcuts, and includeOutput starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            makeSummaryReport = new ToolStripMenuItem();
            checkNetworkPaths = new ToolStripMenuItem();
            resolvePaths = new ToolStripMenuItemWithCommand();
            zipArchive = new ToolStripMenuItemWithCommand();
            exportToPdfMenuItem = new ToolStripMenuItem();
            toolStripSeparator15 = new ToolStripSeparator();
            translatePathsToLocal = new ToolStripMenuItemWithCommand();
            translatePathsToNetwork = new ToolStripMenuItemWithCommand();
            includeOutput = new ToolStripMenuItemWithCommand();
            toolStripSeparator16 = new ToolStripSeparator();
            placeObjectTool = new ToolStripMenuItem();
            batchRenderRelink = new ToolStripMenuItem();
            toolStripSeparator19 = new ToolStripSeparator();
            refreshListView = new ToolStripMenuItemWithCommand();
            contextMenu = new ContextMenuStrip(this.components);
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // makeSummaryReport
            // 
            this.makeSummaryReport.Name = "makeSummaryReportToolStripMenuItem";
            this.makeSummaryReport.Size = new System.Drawing.Size(216, 22);
            this.makeSummaryReport.Text = "生成报告";
            // 
            // checkNetworkPaths
            // 
            this.checkNetworkPaths.Name = "checkNetworkPathsToolStripMenuItem";
            this.checkNetworkPaths.Size = new System.Drawing.Size(216, 22);
            this.checkNetworkPaths.Text = "检查网络路径";
            // 
            // resolvePaths
            // 
            this.resolvePaths.Name = "resolvePathsToolStripMenuItem";
            this.resolvePaths.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.resolvePaths.Size = new System.Drawing.Size(216, 22);
            this.resolvePaths.Text = "解决路径";
            // 
            // zipArchive
            // 
            this.zipArchive.Name = "zipArchive";
            this.zipArchive.Size = new System.Drawing.Size(216, 22);
            this.zipArchive.Text = "归档场景";
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(213, 6);
            // 
            // translatePathsToLocal
            // 
            this.translatePathsToLocal.Name = "translatePathsToLocalToolStripMenuItem";
            this.translatePathsToLocal.Size = new System.Drawing.Size(216, 22);
            this.translatePathsToLocal.Text = "将路径转换为本地";
            // 
            // translatePathsToNetwork
            // 
            this.translatePathsToNetwork.Name = "translatePathsToNetworkToolStripMenuItem";
            this.translatePathsToNetwork.Size = new System.Drawing.Size(216, 22);
            this.translatePathsToNetwork.Text = "将路径转换为网络";
            // 
            // includeOutput
            // 
            this.includeOutput.Checked = true;
            this.includeOutput.CheckState = System.Windows.Forms.CheckState.Checked;
            this.includeOutput.Name = "includeOutputToolStripMenuItem";
            this.includeOutput.Size = new System.Drawing.Size(216, 22);
            this.includeOutput.Text = "包括输出";
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(213, 6);
            // 
            // placeObjectTool
            // 
            this.placeObjectTool.Name = "placeObjectToolToolStripMenuItem";
            this.placeObjectTool.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.placeObjectTool.Size = new System.Drawing.Size(216, 22);
            this.placeObjectTool.Text = "放置对象工具";
            // 
            // exportToPdfMenuItem
            // 
            this.exportToPdfMenuItem.Name = "exportToPdfMenuItem";
            this.exportToPdfMenuItem.Size = new System.Drawing.Size(216, 22);
            this.exportToPdfMenuItem.Text = "生成PDF";
            // 
            // batchRenderRelink
            // 
            this.batchRenderRelink.Name = "batchRenderRelinkToolStripMenuItem";
            this.batchRenderRelink.Size = new System.Drawing.Size(216, 22);
            this.batchRenderRelink.Text = "批量渲染&&重新链接";
            // 
            // toolStripSeparator19
            // 
            this.toolStripSeparator19.Name = "toolStripSeparator19";
            this.toolStripSeparator19.Size = new System.Drawing.Size(213, 6);
            // 
            // refreshListView
            // 
            this.refreshListView.Name = "RefreshAssetsMenuItem";
            this.refreshListView.Size = new System.Drawing.Size(216, 22);
            this.refreshListView.Text = "刷新资源";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            makeSummaryReport,
            checkNetworkPaths,
            resolvePaths,
            zipArchive,
            exportToPdfMenuItem,
            this.toolStripSeparator15,
            translatePathsToLocal,
            translatePathsToNetwork,
            includeOutput,
            this.toolStripSeparator16,
            placeObjectTool,
            batchRenderRelink,
            toolStripSeparator19,
            refreshListView});
            this.contextMenu.Name = "AssetListViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(217, 242);
            // 
            // Menu_Item_Tools
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ToolsMenu";
            this.Name = "Menu_Item_Tools";
            this.contextMenu.ResumeLayout(false);
            ResumeLayout(performLayout: false);
        }
        #endregion

    }
}
