/*
 * Builds the Tools context menu for the asset list and wires each item either to a command object
 * or to a direct action. The constructor creates the items, sets their localized text and hooks
 * the menu events. AddMenuCommands then binds command objects to the command items once and sets
 * Form. Each Opening recomputes visibility from Form.Plugin, Form.CurrentList and checks on disk.
 * Clicks on the plain items are dispatched in Menu_ItemClicked to MaxScript calls or the PDF
 * dialog. AddMenuCommands must run before the menu first opens, because Opening and the click
 * handler read Form without a null check.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Pdf;
using Prinotix.Shared;
using MaxCustomControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Tools menu for the asset list. Its items' visibility is recomputed on every open from the
    /// active plugin and the current list.
    /// </summary>
    public sealed class ToolsContextMenu : CommandsContextMenu
    {
        private System.ComponentModel.IContainer components = null;
        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Items typed ToolStripMenuItemWithCommand get their behaviour from commands bound in
        /// AddMenuCommands. Plain ToolStripMenuItem items are handled by reference in
        /// Menu_ItemClicked.
        /// </summary>
        private ToolStripMenuItem makeReportButton;
        private ToolStripMenuItemWithCommand runAiClassifierMenuItem;
        private ToolStripMenuItemWithCommand massRenameToolMenuItem;
        private ToolStripMenuItemWithCommand convertImageToolStripMenuItem;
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

        public ToolsContextMenu()
        {
            // InitializeComponent must come first, because ApplyLocalization writes Text on the
            // items it creates and would otherwise dereference null fields.
            InitializeComponent();
            ApplyLocalization();
            // The image margin is turned off in the designer, so the check margin is what shows
            // the checked state of the Include Output item.
            contextMenu.ShowCheckMargin = true;
            // Menu is assigned before the handlers are attached, because they are attached through
            // Menu.
            Menu = contextMenu;
            Menu.Opening += ContextMenuOpening;
            Menu.Opened += ContextMenuOpened;
            Menu.Closing += MenuClosing;
            // ItemClicked fires for every item, including command items, but only five plain items
            // get an action. The rest produce only the log line.
            Menu.ItemClicked += Menu_ItemClicked;
        }

        /// <summary>
        /// Each of the 14 menu items has its designer text replaced by a resource string here.
        /// Separators have no text.
        /// </summary>
        protected override void ApplyLocalization()
        {
            makeReportButton.Text = Localization.Properties.Resources.ToolsContextMenu_MakeSummaryReport;
            checkNetworkPaths.Text = Localization.Properties.Resources.Preferences_CheckNetworkPaths;
            resolvePaths.Text = Localization.Properties.Resources.ToolsContextMenu_ResolvePaths;
            zipArchive.Text = Localization.Properties.Resources.ToolsMenu_ArchiveSceneCaption;
            translatePathsToLocal.Text = Localization.Properties.Resources
                .ToolsContextMenu_TranslatePathsToLocal;
            translatePathsToNetwork.Text = Localization.Properties.Resources
                .ToolsContextMenu_TranslatePathsToNetwork;
            includeOutput.Text = Localization.Properties.Resources.ToolsContextMenu_IncludeOutput;
            placeObjectTool.Text = Localization.Properties.Resources
                .ToolsContextMenu_PlaceObjectTool;
            exportToPdfMenuItem.Text = Localization.Properties.Resources
                .ToolsContextMenu_GeneratePdf;
            batchRenderRelink.Text = Localization.Properties.Resources
                .ToolsContextMenu_BatchRenderRelink;
            refreshListView.Text = Localization.Properties.Resources.Commands_RefreshAssets;
            massRenameToolMenuItem.Text =
                Localization.Properties.Resources.EditCommand_BulkAssetRenamerCaption;
            runAiClassifierMenuItem.Text =
                Localization.Properties.Resources.ToolsContextMenu_RunAiClassifier;
            convertImageToolStripMenuItem.Text =
                Localization.Properties.Resources.EditCommand_ConvertImagesCaption;
        }

        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            // This may run only once: Form is assigned below, so a second call throws.
            if (Form != null)
                throw new FieldAccessException(this + " allways is initialized!");

            // The base runs while Form is still null.
            base.AddMenuCommands(plugin, parent);

            // Form is what the Opening and click handlers read for Plugin and CurrentList, and it
            // is what the once-only check above tests.
            Form = parent.FindForm() as MainFormBase;

            // This is null when the parent is not a ListViewBase, and the list-based commands then
            // receive null.
            var listView = parent as ListViewBase;

            resolvePaths.AddCommand(new ResolvePaths(plugin, listView));
            zipArchive.AddCommand(new ZipArchive(plugin, listView));
            translatePathsToLocal.AddCommand(new TranslatePathsToLocal(plugin, listView), false);
            translatePathsToNetwork.AddCommand(new TranslatePathsToNetwork(plugin, listView),
                false);
            includeOutput.AddCommand(new IncludeOutput(plugin, listView), false);
            // RefreshList and RunAiClassifier receive the form instead of the list view captured
            // above.
            refreshListView.AddCommand(new RefreshList(Form));
            // Registered: the explorer menu's Rename and the toolbar hand several items to it by name.
            massRenameToolMenuItem.AddCommand(new MassRename(plugin, listView), true);
            runAiClassifierMenuItem.AddCommand(new RunAiClassifier(Form), false);
            convertImageToolStripMenuItem.AddCommand(new ConvertImages(listView), false);
        }

        /// <summary>
        /// This returns null until AddMenuCommands has assigned Form.
        /// </summary>
        protected override Control GetCommandSourceControl()
        {
            // CurrentList is read on every call, so the source follows the form's current list
            // rather than the list view captured in AddMenuCommands.
            return Form?.CurrentList;
        }

        /// <summary>
        /// This needs Form, so AddMenuCommands must have run before the menu is first opened.
        /// </summary>
        protected override void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            // The base runs first, so for every item this method touches, the values set below are
            // the ones that stay.
            base.ContextMenuOpening(sender, e);

            // The summary report and the network path check apply only to an AssetListView. Any
            // other list type hides them.
            makeReportButton.Visible =
                Form.CurrentList is AssetListView;
            // A chained assignment sets both separators and the local flag, which then drives
            // separator 15 as well.
            bool visible = toolStripSeparator16.Visible = toolStripSeparator19.Visible =
                Form.Plugin != Plugin.ThumbnailReviewTool
                && Form.CurrentList is AssetListView;
            toolStripSeparator15.Visible = visible;
            checkNetworkPaths.Visible =
                Form.CurrentList is AssetListView;
            // Place Object Tool is shown for project-manager plugins and for AssetPackagingTool.
            placeObjectTool.Visible = Product.IsProjectManager(Form.Plugin)
                                      || Form.Plugin == Plugin.AssetPackagingTool;

            // Batch Render/Relink is shown for the listed plugins, or when the plugin's batch
            // config file or its folder exists on disk.
            var renderRelink = false;

            // Because of the short circuit, File.Exists is only evaluated for plugins outside the
            // three listed. The folder test in the else branch also covers a missing file whose
            // folder exists, e.g. X\batch.ini absent but X present gives true. If GetDirectoryName
            // returns null, Directory.Exists returns false.
            if (Form.Plugin.HasAnyEnum(Plugin.BioWorldAssetManager,
                    Plugin.ProductsLibraryManager,
                    Plugin.StudioSketchUpStockManager)
                || File.Exists(PluginContext.Paths.GetBatchConfigFile(Form.Plugin)))
            {
                renderRelink = true;
            }
            else if (Directory.Exists(
                         Path.GetDirectoryName(
                             PluginContext.Paths.GetBatchConfigFile(Form.Plugin))))
            {
                renderRelink = true;
            }

            batchRenderRelink.Visible = renderRelink;
            // PDF export is hidden for ThumbnailReviewTool and StudioSketchUpStockManager and
            // shown for every other plugin.
            exportToPdfMenuItem.Visible = !Form.Plugin.HasAnyEnum(Plugin.ThumbnailReviewTool,
                Plugin.StudioSketchUpStockManager);
            // PDF export needs a shell list with a current node and at least one item. Any other
            // list type leaves it disabled.
            exportToPdfMenuItem.Enabled = (Form.CurrentList as ShellListView)?.CurrentNode != null &&
                                          Form.CurrentList.Items.Count > 0;
        }

        /// <summary>
        /// Starts the placement dialog script inside 3ds Max. For example, with placeFile P and
        /// HideFormAfterMerge true, the executed line is PrinotixPlaceDialog.Show #() "P"
        /// hideForm:True; because bool formats as True or False.
        /// </summary>
        internal void PlaceDialogShow()
        {
            // The script file is started first so that PrinotixPlaceDialog is defined before Show
            // is called below.
            MaxScript.OnStartScriptFile(
                AssetPath.Combine(PluginContext.Paths.AssembliesRoot, "PlaceObjectsDialog.mse"),
                PluginContext.Plugin);
            // The placement ini is expected in the same folder as the plugin's config file.
            string placeFile = AssetPath.Combine(
                AssetPath.GetDirectoryName(PluginContext.Paths.ConfigFile),
                "SceneObjectsPlace.ini");
            // The path goes inside a quoted MaxScript string, so it is passed through GetSafePath
            // before formatting.
            placeFile = MaxScript.GetSafePath(placeFile);
            MaxScript.OnExecuteMaxScript(string.Format(
                    "PrinotixPlaceDialog.Show #() \"{0}\" hideForm:{1};", placeFile,
                    PluginContext.Config.MergeOptions.HideFormAfterMerge),
                PluginContext.Plugin);
        }

        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The log uses Name, which InitializeComponent leaves as "Menu_Item_Tools", and the
            // clicked item's text.
            Prinotix.Proxy.Logging.Instance.Info(Name + " click: " + e.ClickedItem);
            // Items are matched by reference in this if chain. A command item matches none of the
            // branches, so it falls through untouched.
            if (e.ClickedItem == makeReportButton)
            {
                // The summary dialog is given this form's window handle.
                MaxScript.OnCreateDialog("SummaryReportDialog", "", -1, -1,
                    (int)Form.Handle);
            }
            else if (e.ClickedItem == checkNetworkPaths)
            {
                // Only the network path check for materials is run here. Its result is handled by
                // the utility command.
                MaxScript.OnUtilityCommand(UtilityCommands.MtlCheckNetworkPath);
            }
            else if (e.ClickedItem == batchRenderRelink)
            {
                // The 3ds Max main window is made active before any of the relink scripts start.
                User32.SetActiveWindow(MaxScript.GetMaxHWND());
                // This branch is checked first, so for this plugin the script is taken from the
                // assemblies root.
                if (Form.Plugin.HasAnyEnum(Plugin.ProductsLibraryManager))
                {
                    // This branch calls the script by the same name from the assemblies root, not
                    // from the config-relative folder used below.
                    MaxScript.OnStartScriptFile(
                        AssetPath.Combine(PluginContext.Paths.AssembliesRoot,
                            "BatchRenderRelink.mse"), Form.Plugin);
                }
                else if (Form.Plugin.HasAnyEnum(Plugin.BioWorldAssetManager,
                             Plugin.ProductsLibraryManager,
                             Plugin.StudioSketchUpStockManager))
                {
                    // The script sits two folders above the batch config file. For example,
                    // X\A\B\batch.ini gives X\A\BatchRenderRelink.mse.
                    MaxScript.OnStartScriptFile(AssetPath.Combine(
                            AssetPath.GetDirectoryName(
                                AssetPath.GetDirectoryName(
                                    PluginContext.Paths.GetBatchConfigFile(Form.Plugin))),
                            "BatchRenderRelink.mse"),
                        Form.Plugin);
                }
                else
                {
                    // Any other plugin runs the Prinotix macro named after
                    // Plugin.BatchRenderRelink.
                    MaxScript.OnExecuteMaxScript(
                        $@"macros.run ""Prinotix"" ""{Plugin.BatchRenderRelink}""",
                        Form.Plugin);
                }
            }
            else if (e.ClickedItem == placeObjectTool)
            {
                PlaceDialogShow();
            }
            else if (e.ClickedItem == exportToPdfMenuItem)
            {
                // A disabled item raises no click, and Opening enables this item only for a
                // ShellListView, so the cast is non-null when the list has not changed since
                // opening. The dialog is modal and owned by Form.
                new FormPdfExport(Form.CurrentList as ShellListView).ShowDialog(Form);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the ContextMenuStrip, so disposing it also disposes the menu.
            if (disposing && (components != null))
            {
                // Disposing the container disposes the ContextMenuStrip it holds, and with it all
                // the items in that strip.
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The AddRange order sets the display order of the items, and contextMenu
        /// is created inside components so that Dispose can release it. The Text values set here
        /// are placeholders that ApplyLocalization replaces. Name is assigned twice, so the second
        /// value, "Menu_Item_Tools", is the one that remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.makeReportButton = new System.Windows.Forms.ToolStripMenuItem();
            this.checkNetworkPaths = new System.Windows.Forms.ToolStripMenuItem();
            this.resolvePaths = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.zipArchive = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.exportToPdfMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.translatePathsToLocal = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.translatePathsToNetwork = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.includeOutput = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.placeObjectTool = new System.Windows.Forms.ToolStripMenuItem();
            this.batchRenderRelink = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator19 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshListView = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.massRenameToolMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.runAiClassifierMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.convertImageToolStripMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            //
            // makeSummaryReportToolStripMenuItem
            //
            this.makeReportButton.Name = "makeSummaryReportToolStripMenuItem";
            this.makeReportButton.Size = new System.Drawing.Size(216, 22);
            this.makeReportButton.Text = "Make Summary Report";
            //
            // checkNetworkPathsToolStripMenuItem
            //
            this.checkNetworkPaths.Name = "checkNetworkPathsToolStripMenuItem";
            this.checkNetworkPaths.Size = new System.Drawing.Size(216, 22);
            this.checkNetworkPaths.Text = "Check Network Paths";
            //
            // resolvePathsToolStripMenuItem
            //
            this.resolvePaths.Name = "resolvePathsToolStripMenuItem";
            this.resolvePaths.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.resolvePaths.Size = new System.Drawing.Size(216, 22);
            this.resolvePaths.Text = "Resolve Paths";
            //
            // zipArchive
            //
            this.zipArchive.Name = "zipArchive";
            this.zipArchive.Size = new System.Drawing.Size(216, 22);
            this.zipArchive.Text = "Archive scene";
            //
            // toolStripSeparator15
            //
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(213, 6);
            //
            // translatePathsToLocalToolStripMenuItem
            //
            this.translatePathsToLocal.Name = "translatePathsToLocalToolStripMenuItem";
            this.translatePathsToLocal.Size = new System.Drawing.Size(216, 22);
            this.translatePathsToLocal.Text = "Translate Paths to Local";
            //
            // translatePathsToNetworkToolStripMenuItem
            //
            this.translatePathsToNetwork.Name = "translatePathsToNetworkToolStripMenuItem";
            this.translatePathsToNetwork.Size = new System.Drawing.Size(216, 22);
            this.translatePathsToNetwork.Text = "Translate Paths to Network";
            //
            // includeOutputToolStripMenuItem
            //
            this.includeOutput.Checked = true;
            this.includeOutput.CheckState = System.Windows.Forms.CheckState.Checked;
            this.includeOutput.Name = "includeOutputToolStripMenuItem";
            this.includeOutput.Size = new System.Drawing.Size(216, 22);
            this.includeOutput.Text = "Include Output";
            //
            // toolStripSeparator16
            //
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(213, 6);
            //
            // placeObjectToolToolStripMenuItem
            //
            this.placeObjectTool.Name = "placeObjectToolToolStripMenuItem";
            this.placeObjectTool.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.placeObjectTool.Size = new System.Drawing.Size(216, 22);
            this.placeObjectTool.Text = "Place Object Tool";
            //
            // exportToPdfMenuItem
            //
            this.exportToPdfMenuItem.Name = "exportToPdfMenuItem";
            this.exportToPdfMenuItem.Size = new System.Drawing.Size(216, 22);
            this.exportToPdfMenuItem.Text = "Generate PDF";
            //
            // batchRenderRelinkToolStripMenuItem
            //
            this.batchRenderRelink.Name = "batchRenderRelinkToolStripMenuItem";
            this.batchRenderRelink.Size = new System.Drawing.Size(216, 22);
            this.batchRenderRelink.Text = "Batch Render&Relink";
            //
            // toolStripSeparator19
            //
            this.toolStripSeparator19.Name = "toolStripSeparator19";
            this.toolStripSeparator19.Size = new System.Drawing.Size(213, 6);
            //
            // RefreshAssetsMenuItem
            //
            this.refreshListView.Name = "RefreshAssetsMenuItem";
            this.refreshListView.Size = new System.Drawing.Size(216, 22);
            this.refreshListView.Text = "Refresh Assets";
            //
            // massRenameToolMenuItem
            //
            this.massRenameToolMenuItem.Name = "massRenameToolMenuItem";
            this.massRenameToolMenuItem.Size = new System.Drawing.Size(216, 22);
            this.massRenameToolMenuItem.Text = "Bulk Asset Renamer";
            //
            // runAiClassifierMenuItem
            //
            this.runAiClassifierMenuItem.Name = "runAiClassifierMenuItem";
            this.runAiClassifierMenuItem.Size = new System.Drawing.Size(216, 22);
            this.runAiClassifierMenuItem.Text = "Run AI Classifier";
            //
            // convertImageToolStripMenuItem
            //
            this.convertImageToolStripMenuItem.Name = "convertImageToolStripMenuItem";
            this.convertImageToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.convertImageToolStripMenuItem.Text = "Convert Image(s)";
            //
            // contextMenu
            //
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runAiClassifierMenuItem,
            this.massRenameToolMenuItem,
            this.convertImageToolStripMenuItem,
            this.makeReportButton,
            this.checkNetworkPaths,
            this.resolvePaths,
            this.zipArchive,
            this.exportToPdfMenuItem,
            this.toolStripSeparator15,
            this.translatePathsToLocal,
            this.translatePathsToNetwork,
            this.includeOutput,
            this.toolStripSeparator16,
            this.placeObjectTool,
            this.batchRenderRelink,
            this.toolStripSeparator19,
            this.refreshListView});
            this.contextMenu.Name = "AssetListViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(217, 242);
            //
            // ToolsMenu
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ToolsMenu";
            this.Name = "Menu_Item_Tools";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
