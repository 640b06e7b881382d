/*
 * Hosts the explorer list view, a material tree beside it, and a bottom area with file labels,
 * editable comment and tags, per-category option panels and an object placement panel. Selection
 * events from the list view drive three paths: SetPanelDescription fills the labels and sets
 * dscItem, SetDescription loads comment and tags, and UpdateMaterialTreeView builds the material
 * tree. Icon views then render node thumbnails on fillMatNodeWorker through FillThumbnails, which
 * reports progress back to the UI. dscItem is shared between the UI thread and that worker,
 * _lockObject guards tree, image list and description changes, and two Interlocked flags
 * coordinate form closing with pending cross-thread invokes. The constructor builds the controls,
 * HandleCreated binds the parent form and applies the saved layout, and HandleDestroyed unhooks
 * everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Threads;
using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.FileMeta;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Thumbnail;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.Settings;
using Prinotix.ShellIcons;
using Microsoft.WindowsAPICodePack.Shell;
using System.Drawing;
using Prinotix.Resources;
using Image = System.Drawing.Image;
using Prinotix.Manager.Assets.Properties;
using Prinotix.Forms.Extensions;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// Most handlers read _properties and explorerListView, so the control only works after the
    /// constructor has run with real CommonProperties. In design mode both are left unset.
    /// </summary>
    public sealed class ExplorerPanel : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Shared lock for MaterialTree node changes, AddImage calls and FileDescription writes.
        /// These happen on both the UI thread and the worker thread.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// The only worker that renders material node thumbnails. It is stopped before the tree is
        /// cleared, and its IsValid check is part of IsValidWorkerItem.
        /// </summary>
        private readonly SingleThreadPool fillMatNodeWorker;
        /// <summary>
        /// True means that leaving edit mode reverts the text. Only btnSaveDescription_Click sets
        /// it to false, just before switching to read-only. Description_ReadOnlyChanged and
        /// SetDescription set it back to true.
        /// </summary>
        private bool _cancelChangeMeta = true;
        /// <summary>
        /// Stays null until CommandManager_OnRegister sees the ManageAssetFiles command. Until then
        /// BtnManageFiles_Click does nothing.
        /// </summary>
        private AbstractCommand manageAssetFilesCommand;

        // 默认文件描述面板的高度.
        private const int PANEL_DESCRIPTION_HEIGHT = 110;

        /// <summary>
        /// Created with the field so InitializeComponent can already add it to BottomPanel. It is
        /// initialized from the ini file in ExplorerPanel_HandleCreated.
        /// </summary>
        internal readonly PlaceObjectsPanel PanelPlaceObjects = new PlaceObjectsPanel();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// The order matters. InitializeComponent creates the designer controls. The list view and
        /// material tree are created here, before InitializeExplorerFilesList configures them and
        /// adds columns.
        /// </summary>
        public ExplorerPanel(CommonProperties properties)
        {
            InitializeComponent();

            // In design mode this returns before _properties and explorerListView are set, which
            // is why the ListView property returns null there.
            if (CustomControls.IsInDesignMode())
                return;

            // Replaces the Fill dock that InitializeComponent assigned to this panel.
            panelUserDescription.Dock = DockStyle.Right;
            // Each resize of the description table recomputes the user description width through
            // FitUserDescriptionPanel.
            tableLayoutPanel1.ClientSizeChanged += tableLayoutPanel1_ClientSizeChanged;
            // This must be assigned before InitializeExplorerFilesList and InitOptionPanels,
            // because both read IniSetting from it.
            _properties = properties;
            explorerListView = new ShellListView(_properties.Plugin);
            // The tree is given the list view at creation, so it is tied to this panel's list.
            MaterialTree = new MaterialTreeView(explorerListView) { Name = "MaterialTree" };

            // 
            // panel1
            // 
            MaterialPanelSplit.Panel1.Padding = new Padding(0, 0, 1, 0);
            // The list view fills the left pane. Panel2 holds the material tree and its toolbar
            // and starts collapsed, as set in InitializeComponent.
            MaterialPanelSplit.Panel1.Controls.Add(this.explorerListView);
            MaterialPanelSplit.Panel2.Controls.Add(MaterialTree);
            MaterialPanelSplit.Panel2.Controls.Add(this.toolStripMaterialTree);
            // Widening the tree pane can fill a tree that was skipped earlier because the pane was
            // too narrow.
            MaterialPanelSplit.SplitterMoved += MaterialPanelSplit_SplitterMoved;

            explorerListView.Text = @"Prinotix";

            // InitializeExplorerFilesList hooks the list view events. InitOptionPanels creates
            // OptionPanels, which MainForm_CategoryChanged needs when the handle is created.
            this.InitializeExplorerFilesList();
            this.InitOptionPanels();
            // Records which Meta fields the user edited since the last load. UpdateMeta writes
            // only these fields.
            _updatedMeta = new List<Meta>();
            // The Tag of each text box holds its Meta value, which metaTextBox_TextChanged casts
            // and records.
            this.tagsTextBox.Tag = Meta.Tags;
            this.commentTextBox.Tag = Meta.Comment;
            // ProgressChanged advances the progress bar. RunWorkerCompleted hides it and may
            // reopen the material editor.
            fillMatNodeWorker = new SingleThreadPool();
            fillMatNodeWorker.ProgressChanged += this.FillMatNodeWorker_ProgressChanged;
            fillMatNodeWorker.RunWorkerCompleted += this.FillMatNodeWorker_RunWorkerCompleted;
            // The control has no parent form yet at construction, so parent-form wiring waits for
            // HandleCreated. HandleDestroyed undoes it.
            HandleCreated += this.ExplorerPanel_HandleCreated;
            HandleDestroyed += this.ExplorerPanel_HandleDestroyed;

            // Example: a scale factor of 1.25 gives floor(110 * 1.25) = 137 px.
            var matLibHeight = (int)Math.Floor(PANEL_DESCRIPTION_HEIGHT * Images.GetDpiScaleFactor());
            // The description panel height scales with DPI. The designer height is replaced here.
            this.panelFileDescription.Height = matLibHeight;

            // Each splitter button saves its panel visibility to the ini settings when toggled.
            this.DescriptionSplitterButton.CheckedChanged += this.DescriptionSplitterButton_CheckedChanged;
            this.OptionSplitterButton.CheckedChanged += this.optionSplitterButton_CheckedChanged;
            this.ObjectPlaceSplitterButton.CheckedChanged += this.ObjectPlaceSplitterButton_CheckedChanged;
            // Removing the handler first keeps a single subscription if the constructor logic runs
            // again.
            CommandManager.OnRegister -= CommandManager_OnRegister;
            CommandManager.OnRegister += CommandManager_OnRegister;
        }

        /// <summary>
        /// A pending cross-thread Invoke in ExplorerListView_ItemChanged cancels this close. That
        /// handler then calls Close again once it finishes, after seeing IsClosingProcess.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            // Another handler has already cancelled the close, so nothing here needs to change.
            if (e.Cancel)
                return;
            
            // This is set before the cancel decision so an in-flight invoke knows it must re-issue
            // the close.
            this.IsClosingProcess = true;
            // A cross-thread Invoke from ExplorerListView_ItemChanged is still pending, so this
            // close is held off until it finishes.
            if (this.IsInvokeProcess)
                e.Cancel = true;
            
            // The list view events are detached as soon as closing starts, so no new selection,
            // item or navigation work begins.
            if (explorerListView != null && !explorerListView.IsDisposed)
            {
                explorerListView.ItemsSelectionCompleted -= this.explorerListView_ItemsSelectionCompleted;
                explorerListView.SelectionComplete -= this.explorerListView_SelectionComplete;
                explorerListView.ItemChanged -= this.ExplorerListView_ItemChanged;
                explorerListView.NavigationComplete -= this.ExplorerListView_NavigationComplete;
            }
        }

        /// <summary>
        /// Handlers are detached and the worker is stopped so no callback reaches a control without
        /// a handle.
        /// </summary>
        private void ExplorerPanel_HandleDestroyed(object sender, EventArgs e)
        {
            // ExplorerListView_ItemChanged checks this flag and stops starting new invokes once
            // the handle is gone.
            this.IsClosingProcess = true;
            // ThemeChanged was added in HandleCreated and RenderIesPreview in InitOptionPanels.
            // Both are removed here.
            ColorTheme.ThemeChanged -= this._parentForm_ThemeChanged;
            // Without this, IES thumbnail requests would still reach this panel and its
            // iesSettingsPanel.
            MaxScript.RenderIesPreview -= this.MaxScript_RenderIesPreview;
            if (explorerListView != null && !explorerListView.IsDisposed)
            {
                explorerListView.ItemsSelectionCompleted -= this.explorerListView_ItemsSelectionCompleted;
                explorerListView.SelectionComplete -= this.explorerListView_SelectionComplete;
                explorerListView.ItemChanged -= this.ExplorerListView_ItemChanged;
                explorerListView.NavigationComplete -= this.ExplorerListView_NavigationComplete;
            }

            // This is removed again here in case the ManageAssetFiles command was never registered
            // and the handler is still attached.
            CommandManager.OnRegister -= CommandManager_OnRegister;
            // The command outlives this panel, so its Changed handler is removed to stop it from
            // touching btnManageFiles.
            if (manageAssetFilesCommand != null)
                manageAssetFilesCommand.Changed -= ManageAssetFilesCommand_Changed;

            // The worker's handlers are detached first so a late progress or completion callback
            // does not reach the progress bar.
            if (fillMatNodeWorker != null)
            {
                fillMatNodeWorker.ProgressChanged -= this.FillMatNodeWorker_ProgressChanged;
                fillMatNodeWorker.RunWorkerCompleted -= this.FillMatNodeWorker_RunWorkerCompleted;
                // A running walk of MaterialTree.Nodes is stopped here.
                if (fillMatNodeWorker.IsBusy)
                    fillMatNodeWorker.Stop();
            }
        }

        /// <summary>
        /// Runs each time a handle is created. This is where the panel first finds its parent form.
        /// </summary>
        private void ExplorerPanel_HandleCreated(object sender, EventArgs e)
        {
            // SetWindowTheme with empty strings turns off the visual style, so the progress bar
            // uses the plain look.
            if (this.MaterialRenderProgressBar.ProgressBar != null)
                User32.SetWindowTheme(MaterialRenderProgressBar.ProgressBar.Handle, string.Empty, string.Empty);
            // Only a MainFormBase parent supplies CategoryChanged and FormClosing. Any other
            // parent leaves the panel without category, theme or close wiring.
            _parentForm = FindForm() as MainFormBase;
            if (_parentForm == null)
                return;

            // The handlers are removed before being added so repeated handle creation does not
            // double-subscribe.
            this._parentForm.CategoryChanged -= this.MainForm_CategoryChanged;
            this._parentForm.CategoryChanged += this.MainForm_CategoryChanged;
            ColorTheme.ThemeChanged -= this._parentForm_ThemeChanged;
            ColorTheme.ThemeChanged += this._parentForm_ThemeChanged;
            // MainForm_Closing is what holds off closing while an ItemChanged invoke is still
            // pending.
            _parentForm.FormClosing += MainForm_Closing;
            // MainForm_CategoryChanged does not read its event args. The Explorer and Unknown
            // values only fill the required argument.
            var info = new TabChangeEventArgs(FormCategory.Explorer, FormCategory.Unknown);
            // Running the category handler directly applies the saved panel layout for the
            // starting tab.
            MainForm_CategoryChanged(explorerListView.TreeView, info);
            // The xref context menu is not a child control, so its colors are set here and again
            // on every theme change.
            ColorTheme.UpdateContextMenuColor(contextMenuStripManageIncludeXref);

            // The placement panel reads its state from the same ini file used for the other panel
            // settings.
            PanelPlaceObjects.Init(_properties.Paths.IniFile, true, true);
        }

        /// <summary>
        /// Calling SetReadOnlyTextBox with the current ReadOnly value re-applies the edit colors.
        /// In edit mode these depend on ColorTheme.UseDarkTheme.
        /// </summary>
        private void _parentForm_ThemeChanged(object sender, EventArgs e)
        {
            this.SetReadOnlyTextBox(commentTextBox.ReadOnly);
            ColorTheme.UpdateContextMenuColor(contextMenuStripManageIncludeXref);
        }

        /// <summary>
        /// This restores the per-category panel visibility from the ini file. It runs at handle
        /// creation and on every category switch.
        /// </summary>
        private void MainForm_CategoryChanged(object sender, TabChangeEventArgs e)
        {
            // Without a tree there is no category type, and every settings key here is built from
            // it.
            if (explorerListView.TreeView == null)
                return;

            // The handler is detached while Checked is set from settings, so restoring does not
            // write the same value back or move focus.
            DescriptionSplitterButton.CheckedChanged -= this.DescriptionSplitterButton_CheckedChanged;
            // The key is the tree type name followed by "Description" in section "3dExplorer",
            // defaulting to false. For example, a MaterialAsset tree reads
            // "MaterialAssetDescription".
            var descriptionVisible = _properties.IniSetting.GetSettings("3dExplorer",
                                                                          explorerListView.TreeView.Type +
                                                                          "Description",
                                                                          false);
            DescriptionSplitterButton.Checked = descriptionVisible;
            panelFileDescription.Visible = descriptionVisible;
            // Comment and tags editing is shown only for ObjectAsset, MotionCapture and MaxScript
            // trees, whatever the saved description setting is.
            panelUserDescription.Visible = IsUserDescriptionSupport(explorerListView.TreeView.Type);

            // The material tree pane is expanded only for MaterialAsset trees. In every other
            // category it is collapsed.
            MaterialPanelSplit.Panel2Collapsed = !IsMaterialTreeSupport(explorerListView.TreeView);
            DescriptionSplitterButton.CheckedChanged += this.DescriptionSplitterButton_CheckedChanged;

            // The key is the tree type plus "PanelVisible". optionSplitterButton_CheckedChanged
            // writes the same key.
            var fileOptionVisible = _properties.IniSetting.GetMergeSetting<bool>(explorerListView.TreeView.Type + "PanelVisible");
            OptionSplitterButton.Checked = fileOptionVisible;
            // Shows at most the one option panel that matches the current tree type, or hides them
            // all when unchecked.
            SetOptionPanelVisibility(fileOptionVisible);

            // The placement panel and its button exist only for the object asset category. In any
            // other category the panel is forced hidden.
            ObjectPlaceSplitterButton.Visible = explorerListView.TreeView.Type == TreeViewType.ObjectAsset;
            if (ObjectPlaceSplitterButton.Visible)
            {
                // This key has no category prefix, so one placement-panel setting applies wherever
                // the button is shown.
                fileOptionVisible = _properties.IniSetting.GetMergeSetting<bool>("ObjectPlacePanelVisible");
                ObjectPlaceSplitterButton.Checked = fileOptionVisible;
                PanelPlaceObjects.Visible = fileOptionVisible;
            }
            else
                PanelPlaceObjects.Visible = false;
        }

        /// <summary>
        /// Saves under the same per-type key that MainForm_CategoryChanged reads. Focus then goes
        /// back to the list view.
        /// </summary>
        private void DescriptionSplitterButton_CheckedChanged(object sender, EventArgs e)
        {
            var checkButton = (SplitterButton)sender;
            panelFileDescription.Visible = checkButton.Checked;
            // Visibility still changes without a tree, but nothing is saved because the key needs
            // the tree type.
            if (explorerListView.TreeView != null)
                _properties.IniSetting.SaveSettings("3dExplorer",
                                                             explorerListView.TreeView.Type + "Description",
                                                             checkButton.Checked);
            explorerListView.Select();
        }

        #endregion Public Constructors

        #region Explorer Files List

        /// <summary>
        ///     初始化3dExplorer的主列表视图.
        /// </summary>
        private void InitializeExplorerFilesList()
        {
            // In design mode MaterialTree and explorerListView do not exist, so nothing here can
            // run.
            if (CustomControls.IsInDesignMode())
                return;

            this.MaterialTree.Dock = DockStyle.Fill;
            this.MaterialTree.Location = new Point(0, 0);
            this.MaterialTree.HideSelection = true;
            this.MaterialTree.Name = @"MaterialTree";

            // 
            // 3dExplorerFilesList
            // 
            this.explorerListView.AllowDrop = true;
            this.explorerListView.ForeColor = Color.Black;
            this.explorerListView.Dock = DockStyle.Fill;
            this.explorerListView.BorderStyle = BorderStyle.None;
            this.explorerListView.Filter = null;
            this.explorerListView.FilterType = FilterType.None;
            this.explorerListView.FullRowSelect = true;
            this.explorerListView.GridLines = true;
            this.explorerListView.HideSelection = false;
            this.explorerListView.ImageSize = 246;
            this.explorerListView.Location = new Point(0, 0);
            this.explorerListView.Name = @"explorerListView";
            this.explorerListView.Text = @"Prinotix";
            this.explorerListView.ShowItemToolTips = true;
            this.explorerListView.Size = new Size(581, 196);
            this.explorerListView.TabIndex = 0;
            this.explorerListView.TileSize = new Size(260, 267);
            // The list starts with no tree. Most handlers in this panel return early while
            // TreeView is null.
            this.explorerListView.TreeView = null;
            this.explorerListView.UseCompatibleStateImageBehavior = false;

            // The FileName column is created hidden. Name, Description, Size and Type are visible
            // with the widths given.
            var column = new ListViewColumn(explorerListView) { ColumnType = ListColumnType.Name, Width = 150 };
            var columnFile = new ListViewColumn(explorerListView) { ColumnType = ListColumnType.FileName, Visible = false };
            var columnDescription = new ListViewColumn(explorerListView) { ColumnType = ListColumnType.Description, Width = 400 };
            var sizeColumn = new ListViewColumn(explorerListView) { ColumnType = ListColumnType.Size, Name = "Size", Width = 50 };
            var typeColumn = new ListViewColumn(explorerListView) { ColumnType = ListColumnType.Type, Width = 50 };

            // The array order sets the initial column order. The list is then sorted by the Name
            // column, ascending.
            this.explorerListView.Columns.AddRange(new[] { column, columnFile, columnDescription, sizeColumn, typeColumn });
            this.explorerListView.SortByColumn(column, SortOrder.Ascending);
            // These four subscriptions are the ones detached in MainForm_Closing and
            // ExplorerPanel_HandleDestroyed.
            this.explorerListView.ItemsSelectionCompleted += this.explorerListView_ItemsSelectionCompleted;
            this.explorerListView.SelectionComplete += this.explorerListView_SelectionComplete;
            this.explorerListView.ItemChanged += this.ExplorerListView_ItemChanged;
            this.explorerListView.NavigationComplete += this.ExplorerListView_NavigationComplete;

            btnManageFiles.Click += BtnManageFiles_Click;
            // The saved value is applied before CheckedChanged is hooked, so loading it does not
            // write it back.
            toolStripMenuItemManageIncludeXref.Checked = _properties.IniSetting.Explorer.ManageIncludeXref;
            toolStripMenuItemManageIncludeXref.CheckedChanged += ToolStripMenuItemManageIncludeXref_CheckedChanged;

            MaterialTreeView.ViewType viewType = MaterialTreeView.ViewType.Details;
            // Below version 2013 the material tree always uses Details, and its view toolbar is
            // hidden.
            if (MaxScript.MaxVersion >= 2013)
                viewType = _properties.IniSetting.Explorer.MaterialTreeViewType;
            else
                toolStripMaterialTree.Visible = false;

            // The drop-down item whose Tag equals the saved view type is checked, and its image
            // becomes the button image. The Tags are ViewType values set in InitializeComponent.
            foreach (ToolStripMenuItem dropItem in buttonMatView.DropDown.Items)
            {
                if (viewType.Equals(dropItem.Tag))
                {
                    dropItem.Checked = true;
                    buttonMatView.Image = dropItem.Image;
                }
            }

            // Setting View after the loop makes the tree match the checked item.
            MaterialTree.View = viewType;
        }

        private static bool IsUserDescriptionSupport(TreeViewType type)
        {
            // These three categories are the ones whose files carry an editable comment and tags.
            return type.HasAnyEnum(TreeViewType.ObjectAsset, TreeViewType.MotionCapture, TreeViewType.MaxScript);
        }

        internal static bool IsMaterialTreeSupport(TreeviewAsset tree)
        {
            // A null tree gives false. Any tree type that includes MaterialAsset gives true.
            return tree != null && tree.Type.HasAnyEnum(TreeViewType.MaterialAsset);
        }

        /// <summary>
        /// Runs after a selection finishes. In categories with user descriptions it drops pending
        /// edits and reloads comment and tags.
        /// </summary>
        private void explorerListView_ItemsSelectionCompleted(object sender, EventArgs e)
        {
            if (explorerListView.TreeView == null)
                return;

            if (IsUserDescriptionSupport(explorerListView.TreeView.Type))
            {
                // Any unsaved field edits are discarded, so a new selection never inherits them.
                _updatedMeta.Clear();
                this.SetDescription();
            }
        }

        private void explorerListView_AfterLabelEdit(object sender, EventArgs e)
        {
            // update is true, so the same-item shortcut is skipped and the labels are rebuilt
            // after a rename.
            this.InvokeIfNeeded(() => SetPanelDescription(true));
        }

        private void explorerListView_SelectionComplete(object sender, EventArgs e)
        {
            if (explorerListView.TreeView == null)
                return;

            // SetPanelDescription runs first and may replace dscItem, which UpdateMaterialTreeView
            // then compares and stores.
            this.InvokeIfNeeded(() => SetPanelDescription());
            lock (_lockObject)
            {
                // The lock is held for the whole rebuild, so worker-side AddImage calls and this
                // rebuild do not interleave.
                UpdateMaterialTreeView();
            }
        }

        /// <summary>
        /// This rebuilds the material tree for the single selected material. It returns early when
        /// the same item and its root node are already shown, so the worker is not restarted.
        /// </summary>
        private void UpdateMaterialTreeView()
        {
            if (explorerListView.TreeView == null)
                return;

            if (IsMaterialTreeSupport(explorerListView.TreeView))
            {
                // For example, clicking the already shown material again finds its cached
                // MaterialNode as tree root 0 and returns with no rebuild.
                if (explorerListView.SelectedIndices.Count == 1 
                    && explorerListView.GetSelectedItem(0) == dscItem && MaterialTree.Nodes.Count > 0)
                {
                    var item = dscItem as MaterialListItem;
                    if (item != null && item.MaterialNode == MaterialTree.Nodes[0])
                        return;
                }

                // dscItem is updated before the width check so later calls compare against the
                // current selection.
                dscItem = explorerListView.GetSelectedItem(0) as ListItemBase;

                // Any previous tree is always removed before a new one is built.
                if (this.MaterialTree.Nodes.Count > 0)
                {
                    // The worker is stopped first because FillThumbnails walks these nodes.
                    if (fillMatNodeWorker != null && fillMatNodeWorker.IsBusy)
                        fillMatNodeWorker.Stop();
                    lock (_lockObject)
                        this.MaterialTree.Nodes.Clear();
                }

                // The tree is only filled when exactly one item is selected and the tree pane is
                // wider than its minimum plus 10 px. MaterialPanelSplit_SplitterMoved fills it
                // later when the pane is widened.
                if (explorerListView.SelectedIndices.Count != 1 || MaterialPanelSplit.Panel2.Width <= MaterialPanelSplit.Panel2MinSize + 10)
                    return;

                // TreeView was checked at the start of this method and is expected to be non-null
                // here as well.
                if (explorerListView.TreeView == null)
                    throw new NullReferenceException("UpdateMaterialTreeView");

                // 不是材质类型.
                var materialLibrary = explorerListView.TreeView.SelectedNode as MaterialLibrary;
                // In a material library view, only scene-material libraries get a tree.
                if (materialLibrary != null && materialLibrary.Type != MaterialLibrary.MatLIbType.SceneMat)
                    return;

                // 不是材质.
                var matListItem = dscItem as MaterialListItem;
                // Only Material and VRayMaterial superclasses get a tree. Other material kinds
                // leave it empty.
                if (matListItem == null || !matListItem.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.Material, MaterialSuperClass.VRayMaterial))
                    return;

                // The first fill asks Max to build the tree and caches the root node on the item.
                // Later selections re-attach the cached node instead.
                if (matListItem.MaterialNode == null)
                {
                    // Max fills MaterialTree for the material identified by its AnimHandle.
                    MaxScript.OnFillMaterial(MaterialTree, matListItem.MaterialInfo.AnimHandle);
                    // The root is kept on the item, so the next selection of the same material can
                    // re-attach it without asking Max again.
                    if (MaterialTree.Nodes.Count > 0)
                        matListItem.MaterialNode = (MaterialNode) MaterialTree.Nodes[0];
                }
                else
                    MaterialTree.Nodes.Add(matListItem.MaterialNode);

                // The Details view needs only the stock image list. The icon views go through
                // FillLargeImageList, which renders thumbnails.
                if (MaterialTree.View == MaterialTreeView.ViewType.Details)
                    MaterialTree.SetupImageList(MaterialTreeView.ViewType.Details);
                else
                    FillLargeImageList(matListItem);
            }
            else
            {
                // Outside material categories the tree and its images are cleared, but only when a
                // tree is actually shown.
                if (MaterialTree != null && MaterialTree.Nodes.Count > 0)
                {
                    // The worker is stopped before clearing, since it still walks
                    // MaterialTree.Nodes.
                    if (fillMatNodeWorker != null && fillMatNodeWorker.IsBusy)
                        fillMatNodeWorker.Stop();
                    MaterialTree.Nodes.Clear();
                    MaterialTree.ClearImageList();
                }
            }
        }

        /// <summary>
        /// With Panel2MinSize at 0, as set in InitializeComponent, the tree is filled once the pane
        /// is wider than 10 px and still empty.
        /// </summary>
        private void MaterialPanelSplit_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (MaterialPanelSplit.Panel2.Width > MaterialPanelSplit.Panel2MinSize + 10 && MaterialTree.Nodes.Count == 0)
                UpdateMaterialTreeView();
        }

        /// <summary>
        /// The flag is read from the worker and UI threads, so it is stored as a long and accessed
        /// through Interlocked.
        /// </summary>
        private bool IsClosingProcess
        {
            // The long holds 1 for true and 0 for false. Interlocked.Read gives an untorn 64-bit
            // read on any platform.
            get { return Interlocked.Read(ref _isClosing) == 1; }
            set
            {
                // For example, assigning true stores 1, and the getter then compares the value to
                // 1.
                var newvalue = value ? 1L : 0L;
                Interlocked.Exchange(ref _isClosing, newvalue);
            }
        }

        /// <summary>
        /// Set while ExplorerListView_ItemChanged updates the panel, and read by MainForm_Closing
        /// to decide whether to cancel.
        /// </summary>
        private bool IsInvokeProcess
        {
            get { return Interlocked.Read(ref _isInvokeProcess) == 1; }
            set
            {
                var newvalue = value ? 1L : 0L;
                Interlocked.Exchange(ref _isInvokeProcess, newvalue);
            }
        }

        /// <summary>
        /// This can be raised off the UI thread, which is why InvokeRequired is checked below.
        /// </summary>
        private void ExplorerListView_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Only newly added items are handled. Once closing has begun, no new invoke is
            // started, so a close is not cancelled again.
            if (IsDisposed || Disposing || e.Item == null || explorerListView.IsDisposed || _isClosing == 1 || e.Type != ItemChangeType.Add)
                return;

            var changedItem = e.Item;
            // The old value is kept so that an unchanged description does not trigger a panel
            // refresh.
            var oldDescription = changedItem.ItemData.FileDescription;
            // Only in Details view, and only when the item has a bitmap name but no description
            // yet, are the labels computed here.
            if (explorerListView.View == ListViewType.Details && string.IsNullOrEmpty(changedItem.ItemData.FileDescription) 
                && !string.IsNullOrEmpty(changedItem.BitmapInfo.Name))
            {
                changedItem.ItemData.FileDescription = changedItem.GetFileLabels();
            }

            // The panel is refreshed only when the changed item is the one on display and its
            // description actually changed.
            if (changedItem != dscItem || oldDescription == changedItem.ItemData.FileDescription)
                return;

            // This flag tells MainForm_Closing to cancel while the UI-thread invoke below is still
            // pending. It is cleared in both the invoked finally block and after the call.
            this.IsInvokeProcess = true;
            if (InvokeRequired)
            {
                // Invoke blocks this thread until the delegate has run on the UI thread. The close
                // check in the finally block re-issues any close that was cancelled in the
                // meantime.
                this.Invoke(new Action(() =>
                {
                    try
                    {
                        // Closing or disposal may have begun while this delegate waited in the UI
                        // queue. In that case the panel is not touched.
                        if (IsDisposed || Disposing || this.IsClosingProcess)
                            return;

                        this.SetPanelDescription(true, changedItem);
                    }
                    finally
                    {
                        this.IsInvokeProcess = false;
                        if (this.IsClosingProcess)
                        {
                            _parentForm.Close();
                        }
                    }
                }));   
            }
            else
                this.SetPanelDescription(true, changedItem);

            // This clears the flag on both paths. On the invoke path the finally block has already
            // cleared it.
            IsInvokeProcess = false;
            // If closing began during the update, the close that MainForm_Closing cancelled is
            // issued again.
            if (this.IsClosingProcess)
            {
                _parentForm.Close();
            }
        }

        private void CommandManager_OnRegister(object sender, EventArgs e)
        {
            // Only the project manager, AssetManager and AssetBrowser plugins bind the
            // manage-files button. Other plugins ignore registrations.
            if (!_properties.Plugin.IsProjectManager() && !_properties.Plugin.HasAnyEnum(Product.Plugin.AssetManager, Product.Plugin.AssetBrowser))
                return;

            var command = sender as AbstractCommand;
            // Registrations of other commands pass through without effect and leave the handler
            // attached.
            if (command != null && command.Name == CommandNames.ManageAssetFiles)
            {
                // The handler unhooks itself after the command is found, so it binds to that
                // command once.
                CommandManager.OnRegister -= CommandManager_OnRegister;
                manageAssetFilesCommand = command;
                command.Changed += ManageAssetFilesCommand_Changed;
                // UpdateState is marshalled to the UI thread, since
                // ManageAssetFilesCommand_Changed, hooked just above, sets btnManageFiles.Visible.
                this.InvokeIfNeeded(() => manageAssetFilesCommand.UpdateState());
            }
        }

        private void ManageAssetFilesCommand_Changed(object sender, EventArgs e)
        {
            var command = sender as AbstractCommand;
            // The button is visible only while the command is both visible and enabled. A sender
            // that is not an AbstractCommand hides it.
            this.btnManageFiles.Visible = command != null && command.Visible && command.Enabled;
        }

        private void BtnManageFiles_Click(object sender, EventArgs e)
        {
            // Does nothing until the command has been bound, or once the parent form is gone.
            if (_parentForm == null || _parentForm.IsDisposed || manageAssetFilesCommand == null)
                return;

            manageAssetFilesCommand.Execute();
        }

        private void btnManageIncludeXrefFiles_Click(object sender, EventArgs e)
        {
            // The menu opens just below the arrow button's left edge, at an offset of the button
            // height.
            contextMenuStripManageIncludeXref.Show(this.btnManageIncludeXrefFiles, 0, this.btnManageIncludeXrefFiles.Height);
        }

        private void ToolStripMenuItemManageIncludeXref_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox writes straight to the Explorer settings. No other state depends on it
            // here.
            _properties.IniSetting.Explorer.ManageIncludeXref = toolStripMenuItemManageIncludeXref.Checked;
        }

        private void buttonMatView_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The button image follows the chosen view, and only the clicked item is left checked.
            this.buttonMatView.Image = e.ClickedItem.Image;

            foreach (var dropDownItem in buttonMatView.DropDown.Items)
            {
                var dropButtonItem = dropDownItem as ToolStripMenuItem;
                if (dropButtonItem != null)
                    dropButtonItem.Checked = dropButtonItem.Equals(e.ClickedItem);
            }

            if (e.ClickedItem.Tag is MaterialTreeView.ViewType)
            {
                var clickSender = (MaterialTreeView.ViewType)e.ClickedItem.Tag;
                // The setting and the tree are updated only when the view actually changes.
                if (MaterialTree.View != clickSender)
                {
                    _properties.IniSetting.Explorer.MaterialTreeViewType = clickSender;
                    this.MaterialTree.View = clickSender;
                }

                // Switching to an icon view with an empty image list renders thumbnails for the
                // selected material.
                var item = explorerListView.GetSelectedItem(0) as MaterialListItem;
                if (item != null && MaterialTree.ImageList.Images.Count == 0)
                    FillLargeImageList(item);
            }
        }

        /// <summary>
        /// This fills the icon views of the material tree. The tree walk and rendering run on
        /// fillMatNodeWorker, and the root thumbnail is reused when the item already has one.
        /// </summary>
        private void FillLargeImageList(MaterialListItem item)
        {
            // The Details view needs no rendered swatches, so nothing is started.
            if (MaterialTree.View == MaterialTreeView.ViewType.Details)
                return;

            if (item == null || item.ListView == null || !item.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.Material, MaterialSuperClass.VRayMaterial))
                return;

            // A null node means the tree was just built by Max rather than re-attached. This
            // decides whether the editor is closed below.
            var node = item.MaterialNode;
            
            if (node != null)
            {
                // The AnimHandle string is the image key, the same one FillThumbnails uses. The
                // worker therefore skips a root whose image is added here.
                var key = item.MaterialInfo.AnimHandle.ToString();
                // The item's own thumbnail is only added as the root image when there is no
                // separate thumb file and the key is not already present.
                if (item.Thumbnail != null && string.IsNullOrEmpty(item.DependentFiles.ThumbFile) && !this.MaterialTree.ImageList.Images.ContainsKey(key))
                {
                    lock (_lockObject)
                        MaterialTree.AddImage(key, item.Thumbnail);
                }
            }

            this.MaterialTree.ExpandAll();
            this.MaterialTree.EndUpdate();
            
            // After ExpandAll the root is scrolled into view.
            if (this.MaterialTree.Nodes.Count > 0)
                this.MaterialTree.Nodes[0].EnsureVisibleFixScrolling();

            // The material editor is only closed when the tree has more than one node and the item
            // had no cached root node. Whether it was open is passed to the worker, and
            // RunWorkerCompleted reopens it.
            var sceneCount = MaterialTree.GetNodeCount(true);
            bool restoreEditor = false;
            if (sceneCount > 1 && node == null)
                restoreEditor = MaxScript.OnExecuteMaxScript<bool>(@"(local isOpenEditor = MatEditor.mode == #basic and MatEditor.isOpen();" +
                                                  "if isOpenEditor do (MatEditor.Close();); isOpenEditor)", Product.Plugin.Explorer);

            // Example: 5 nodes give a maximum of 5 and a visible bar. A single node keeps the bar
            // hidden.
            MaterialRenderProgressBar.Value = 0;
            // The maximum is the node count from GetNodeCount(true). FillThumbnails reports once
            // per node that still needs an image.
            MaterialRenderProgressBar.Maximum = sceneCount;
            MaterialRenderProgressBar.Visible = sceneCount > 1;
            // The item and restoreEditor are handed to the worker. restoreEditor comes back as
            // e.Options in RunWorkerCompleted.
            fillMatNodeWorker.Start(FillMatNodeWorkerDoWork, item, restoreEditor);
        }

        private void FillMatNodeWorkerDoWork(object obj)
        {
            // The argument is not used. The walk always starts at the tree roots and reads dscItem
            // itself.
            FillThumbnails(MaterialTree.Nodes);
        }

        private void FillMatNodeWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress can arrive after the panel is gone, so these updates are dropped then.
            if (IsDisposed || Disposing)
                return;
            if (fillMatNodeWorker.CancellationPending)
                return;

            // The guard stops Value from going past Maximum, which ProgressBar would reject.
            if (MaterialRenderProgressBar.Maximum > MaterialRenderProgressBar.Value)
                MaterialRenderProgressBar.Value++;
        }

        private void FillMatNodeWorker_RunWorkerCompleted(object sender, RunThreadCompletedEventArgs e)
        {
            if (IsDisposed || Disposing)
                return;
            // The bar is hidden however the walk ended, whether it finished, was stopped, or the
            // item changed.
            MaterialRenderProgressBar.Visible = false;
            // The options passed at Start carry the flag for whether the editor was open before
            // rendering.
            if (e.Options is bool && (bool)e.Options)
                MaxScript.OnExecuteMaxScript("MatEditor.Open();", Product.Plugin.Explorer, true);
        }

        /// <summary>
        /// This runs on the worker thread and walks the tree depth-first. It stops as soon as the
        /// displayed item changes or is removed, or when cancellation is requested.
        /// </summary>
        private void FillThumbnails(TreeNodeCollection nodes)
        {
            // dscItem can be replaced from the UI thread while this runs, so it is checked again
            // before every step that touches the tree.
            if (!IsValidWorkerItem(dscItem) || fillMatNodeWorker.CancellationPending)
                return;
            // Read once per call, so a change in missing files during the walk does not affect
            // this level.
            var hasMissingBitmap = dscItem.DependentFiles.HasMissing;
            var item = (MaterialListItem)dscItem;
            string md5File = null;
            string matLibFile = dscItem.DependentFiles.MatLibFile;
            
            // For scene materials the current scene file stands in for the library file, both as
            // the cache source and as the MD5 input.
            if (explorerListView.CurrentNode is SceneMaterialFolder)
                matLibFile = Scene.MaxFileName;

            // Without a library or scene file there is no MD5, and GetCacheFileName returns empty,
            // so nothing is cached.
            if (!string.IsNullOrEmpty(matLibFile))
                md5File = Crypto.GetMD5HashFromFile(matLibFile);

            foreach (MaterialNode node in nodes)
            {
                if (!IsValidWorkerItem(dscItem))
                    return;

                // Images are keyed by AnimHandle, so nodes sharing a handle share one image.
                var key = node.MaterialInfo.AnimHandle.ToString();

                // Nodes already in the image list, such as a root added by FillLargeImageList, are
                // neither rendered nor counted.
                if (!this.MaterialTree.ImageList.Images.ContainsKey(key))
                {
                    Bitmap image = null;
                    // A node is not rendered or cached when it is the root and the item reports
                    // missing dependent files, or when it or any descendant has a missing bitmap.
                    // Such nodes fall back to a stock icon.
                    if (!(ReferenceEquals(node, item.MaterialNode) && hasMissingBitmap || SubNodesHasMissing(node)))
                    {
                        // The cache is tried first. A miss or an unreadable file falls through to
                        // rendering with Max.
                        var cacheMatFileName = GetCacheFileName(node, matLibFile, md5File);
                        if (!string.IsNullOrEmpty(cacheMatFileName) && File.Exists(cacheMatFileName))
                            image = Prinotix.Drawing.Thumbnail.ThumbnailFromFile(cacheMatFileName, null, null, 512);
                        if (image == null)
                        {
                            image = Materials.GetMaterialThumbnail(node.MaterialInfo, 88);
                            // A render is written to the cache only when a cache name exists, so
                            // later selections can load it from disk.
                            if (!string.IsNullOrEmpty(cacheMatFileName) && image != null)
                            {
                                // Cache entries are written at 160x160, whatever size was
                                // rendered.
                                using (var bmp = new Bitmap(image, new Size(160, 160)))
                                    Prinotix.Drawing.Thumbnail.SaveThumbnail(bmp, cacheMatFileName);
                            }
                        }
                    }

                    if (image == null)
                    {
                        // Fallback icon rule: index 1 for Material and MultiMaterial superclasses,
                        // otherwise index 0.
                        int index = node.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.Material, MaterialSuperClass.MultiMaterial) ? 1 : 0;
                        // Node image indexes belong to the UI thread, so the fallback is posted
                        // with BeginInvoke and does not wait.
                        MaterialTree.BeginInvoke(new Action(() => node.ImageIndex = node.SelectedImageIndex = index));
                    }
                    else
                    {
                        // The item may have changed during rendering. In that case the image is
                        // dropped before it reaches the shared list.
                        if (!IsValidWorkerItem(dscItem))
                            return;

                        lock (_lockObject)
                            MaterialTree.AddImage(key, image);
                    }

                    // Progress is reported once per node that had no image yet. This matches the
                    // progress bar maximum, which is the node count.
                    fillMatNodeWorker.ReportProgress(0);
                }

                // This is checked again after progress is reported, since the UI thread may have
                // switched items meanwhile.
                if (!IsValidWorkerItem(dscItem))
                    return;
                
                // This re-syncs the node's index with the image-list position of its key, when the
                // key is present, because its image may have been added after others.
                var nodeOrder = MaterialTree.ImageList.Images.IndexOfKey(key);
                if (nodeOrder >= 0 && (node.ImageIndex != nodeOrder || node.SelectedImageIndex != nodeOrder))
                    node.ImageIndex = node.SelectedImageIndex = nodeOrder;

                // Recursing into the children gives a depth-first walk. Each level re-checks
                // dscItem and cancellation at its start.
                FillThumbnails(node.Nodes);
            }
        }

        /// <summary>
        /// The cache file name is the matlib file name followed by a hash of everything that
        /// affects the rendered swatch: file MD5, node text, localized name, superclass, bitmap
        /// path, medit renderer, slot index, tree path and anim handle. A change to any of these
        /// gives a new file, so a stale image is not reused.
        /// </summary>
        private static string GetCacheFileName(MaterialNode node, string matLibFile, string md5File)
        {
            // With no source file there is no stable key, so an empty name is returned and caching
            // is skipped.
            if (string.IsNullOrEmpty(matLibFile) || node == null || node.MaterialInfo == null)
                return string.Empty;

            var mat = node.MaterialInfo;
            var header = AssetPath.GetFileName(matLibFile) + '.';
            string animHandle = string.Empty;
            // The anim handle is only part of the key for .max scenes. For other files it stays
            // empty.
            if (string.Equals(Path.GetExtension(matLibFile), ".max", StringComparison.OrdinalIgnoreCase))
            {
                // For .max scenes the anim handle separates materials that are otherwise identical
                // in that scene.
                animHandle = mat.AnimHandle.ToString();
            }

            // 多维材质, 将FullPath作为特征之一.
            var matHash = string.Format(".{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}.{8}", md5File, node.Text, mat.Localizedname, 
                mat.SuperClass, mat.BitmapPath, Scene.Renderers.MeditRend, mat.SlotIndex, node.FullPath, animHandle);

            // All cache files sit in PluginPaths.CacheMaterials. Only the file name prefix groups
            // them by source file.
            return AssetPath.Combine(PluginPaths.CacheMaterials, header + matHash.GetHashCode() + ".jpeg");
        }

        private bool IsValidWorkerItem(ListViewItem item)
        {
            // Besides the worker's own IsValid check, the item must still be in a list view at a
            // non-negative index.
            return fillMatNodeWorker.IsValid(item) && item != null && item.Index > -1 && item.ListView != null;
        }

        /// <summary>
        /// Returns true when the node or any descendant, at any depth, has MissingBitmap set.
        /// </summary>
        private static bool SubNodesHasMissing(MaterialNode node)
        {
            // 重命名了纹理文件.
            if (node.MaterialInfo.MissingBitmap)
                return true;

            foreach (MaterialNode subNode in node.Nodes)
            {
                if (subNode.MaterialInfo.MissingBitmap)
                    return true;

                // The recursion re-checks the child itself and then its own children.
                if (SubNodesHasMissing(subNode))
                    return true;
            }
            
            return false;
        }

        private void ExplorerListView_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            // The tree is cleared when the displayed item no longer belongs to a list after
            // navigation.
            if (dscItem == null || dscItem.ListView == null || dscItem.Index < 0)
            {
                // The shown item left the list, so its tree and images no longer belong to the
                // current view.
                MaterialTree.Nodes.Clear();
                MaterialTree.ClearImageList();
            }
            
            // 材质库使用文件夹的图标.
            if (e.CurrentNode is MaterialLibrary && this.explorerListView.View == ListViewType.List && 
                this.explorerListView.SmallImageList != null && this.explorerListView.SmallImageList.Images.Count == 0)
            {
                // The folder bitmap is added once, under the Folder icon key, and only while the
                // small image list is still empty.
                var bmp = CommonProperties.MaterialShell.Thumbnail.GetIconBitmap(DefaultIconSize.Small);
                this.explorerListView.SmallImageList.Images.Add(Icons.Folder.ToString(), bmp);
            }

            // Removing the handler first keeps one subscription across repeated navigations.
            this.explorerListView.AfterLabelEdit -= explorerListView_AfterLabelEdit;
            this.explorerListView.AfterLabelEdit += explorerListView_AfterLabelEdit;
        }

        /// <summary>
        ///     设置当前选中列表项的信息.
        /// </summary>
        /// <param name="update">更新面板状态(无条件).</param>
        /// <param name="item"></param>
        private void SetPanelDescription(bool update = false, ListViewItem item = null)
        {
            // With one item selected and no forced update, reselecting the displayed item does
            // nothing. With several selected, the first one is always re-shown.
            if (!update && explorerListView.SelectedIndices.Count == 1)
            {
                if ((item ?? explorerListView.GetSelectedItem(0)) == dscItem)
                    return;
            }
                
            // Any selected item that is not a ListItemBase makes dscItem null. The worker and the
            // other handlers read this field.
            dscItem = (item ?? explorerListView.GetSelectedItem(0)) as ListItemBase;
            if (dscItem != null)
            {
                // The file-system labels are recomputed every time. The item labels are cached in
                // FileDescription.
                var systemDescription = dscItem.GetFileSystemLabels();
                labelSystemDescription.Text = systemDescription;

                if (string.IsNullOrEmpty(dscItem.ItemData.FileDescription))
                {
                    // ExplorerListView_ItemChanged may set the same FileDescription from another
                    // thread, so the write is locked.
                    lock (_lockObject)
                    {
                        dscItem.ItemData.FileDescription = dscItem.GetFileLabels();
                    }
                }

                // The bitmap list from UseBitmaps, separated by new lines, comes before the item's
                // description text.
                labelItemDescription.Text = dscItem.UseBitmaps(Environment.NewLine) + dscItem.ItemData.FileDescription;
            }
            else
            {
                // With no displayed item, both label areas are cleared.
                labelSystemDescription.Text = labelItemDescription.Text = string.Empty;
            }
            // Label widths have just changed, so the user description panel is resized to fit.
            this.FitUserDescriptionPanel();
        }

        /// <summary>
        /// This limits the user description panel so the two label columns keep their width.
        /// Example: table 600, labels 200+200 give space 200, and 300 &gt; 200, so the panel
        /// becomes 200 wide. With labels 100+150, space is 350 and the width is left alone.
        /// </summary>
        private void FitUserDescriptionPanel()
        {
            if (dscItem != null)
            {
                var space = this.tableLayoutPanel1.Width - (labelItemDescription.Width + labelSystemDescription.Width);
                if (this.tableLayoutPanel1.Width / 2 > space)
                    this.panelUserDescription.Width = space;
            }
            else
                this.panelUserDescription.Width = this.tableLayoutPanel1.Width / 2;
        }

        private void tableLayoutPanel1_ClientSizeChanged(object sender, EventArgs e)
        {
            this.FitUserDescriptionPanel();
        }
        #endregion Description

        #region Properties
        public ShellListView ListView
        {
            // Returns null in the designer, where explorerListView is never created.
            get { return CustomControls.IsInDesignMode() ? null : explorerListView; }
        }

        /// <summary>
        /// These are the selected items whose file type supports metadata: models, supported images
        /// and IES files.
        /// </summary>
        private List<ListItemBase> GetItemsWithMeta()
        {
            // The result is empty when nothing is selected. Selected entries that are not
            // ListItemBase are skipped.
            var items = new List<ListItemBase>();
            if (explorerListView.SelectedIndices.Count > 0)
            {
                foreach (int index in explorerListView.SelectedIndices)
                {
                    var item = explorerListView.Items[index] as ListItemBase;
                    if (item != null)
                    {
                        // The file name alone decides support: a model extension, or a format that
                        // ImageMeta or IesMeta accepts.
                        if (ExtensionsManager.IsModelExtension(item.Name, false)
                            || ImageMeta.IsSupportFormat(item.Name) || IesMeta.IsSupportFormat(item.Name))
                        {
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        #endregion

        #region Description
        private string TemplateFile
        {
            // A single template file in the settings folder. It is written by
            // btnDskSaveAsTemplate_Click and read when editing starts.
            get { return AssetPath.Combine(_properties.Paths.Settings, "DescriptionTemplate.txt"); }
        }

        /// <summary>
        /// Only the first call reads the template setting and hooks the checkbox. Later calls just
        /// switch the file, so the handler is never added twice.
        /// </summary>
        public void SetIniFile(string iniFile)
        {
            // On the first call the checkbox is loaded before its handler is hooked, so loading
            // does not write the setting back.
            if (string.IsNullOrEmpty(_iniFile))
            {
                _iniFile = iniFile;
                useTemplate.Checked = UseDescriptionTemplate;
                useTemplate.CheckedChanged += this.useTemplate_CheckedChanged;
                return;
            }
            _iniFile = iniFile;
        }

        public bool UseDescriptionTemplate
        {
            // Only the exact string "true" counts as enabled.
            get { return _iniFile.GetIniSetting("3dExplorer", "UseDescriptionTemplate", "") == "true"; }
            set
            {
                // Before SetIniFile has given a file, setting the value is ignored.
                if (string.IsNullOrEmpty(_iniFile))
                    return;
                _iniFile.SetIniSetting("3dExplorer", "UseDescriptionTemplate", value, false);
            }
        }

        /// <summary>
        /// Holds the ini path set through SetIniFile. It is read and written by
        /// UseDescriptionTemplate.
        /// </summary>
        private string _iniFile;

        /// <summary>
        /// Description_ReadOnlyChanged treats a comment equal to this text like an empty one when
        /// deciding whether to insert the template.
        /// </summary>
        private const string COMMENT_DEFAULT = "Comments";

        private const string TAG_DEFAULT = "Tags";
        /// <summary>
        /// Holds each edited Meta field at most once, because metaTextBox_TextChanged adds with
        /// AddUnique.
        /// </summary>
        private readonly List<Meta> _updatedMeta;
        private readonly CommonProperties _properties;
        /// <summary>
        /// A clone of the loaded metadata. Cancelling restores from it, and UpdateMeta keeps it in
        /// step after a single-file save.
        /// </summary>
        private FileMetaBase fileMetaSave;
        /// <summary>
        /// The item whose details are shown. It is set on the UI thread and read by the thumbnail
        /// worker.
        /// </summary>
        private ListItemBase dscItem;
        private MainFormBase _parentForm;
        /// <summary>
        /// These are the backing stores for IsClosingProcess and IsInvokeProcess, holding 1 for
        /// true and 0 for false.
        /// </summary>
        private long _isClosing;
        private long _isInvokeProcess;

        /// <summary>
        /// Only fields recorded in _updatedMeta are written. If nothing was edited, nothing is
        /// saved. The bookmark flag shows whether the save succeeded.
        /// </summary>
        private void UpdateMeta(ListItemBase item, bool updateMetaSave)
        {
            try
            {
                var fileMetaBase = Description.GetFileMeta(item.Name);
                // When the file has no metadata, or nothing was edited, it returns before saving
                // and the bookmark flag is left unchanged.
                if (fileMetaBase == null || _updatedMeta.Count == 0)
                    return;

                if (_updatedMeta.Contains(Meta.Comment))
                {
                    fileMetaBase.UpdateMeta(Meta.Comment, commentTextBox.Text);
                    // The snapshot is updated only for a single-file save, so a later cancel
                    // reverts to the saved text rather than the old text.
                    if (updateMetaSave && fileMetaSave != null)
                        fileMetaSave.UpdateMeta(Meta.Comment, this.commentTextBox.Text);
                }
                if (_updatedMeta.Contains(Meta.Tags))
                {
                    fileMetaBase.UpdateMeta(Meta.Tags, tagsTextBox.Text);
                    if (updateMetaSave && fileMetaSave != null)
                        fileMetaSave.UpdateMeta(Meta.Tags, this.tagsTextBox.Text);
                }

                // A successful save shows the bookmark flag as Normal. A failed save hides it.
                if (fileMetaBase.Save())
                    item.ItemData.UpdateFlag(ItemControlType.Bookmark, ItemFlag.Normal);
                else
                    item.ItemData.UpdateFlag(ItemControlType.Bookmark, ItemFlag.Hide);

            }
            catch (Exception ex)
            {
                // The error is logged and shown without being rethrown, so a save over several
                // items goes on with the next one.
                Logging.Instance.Error(ex);
                MessageBox.Show(ex.Message, "错误!");
            }
        }

        /// <summary>
        /// This resets edit state for the new selection. One item loads its metadata, several items
        /// show empty fields, and no selection shows placeholders.
        /// </summary>
        private void SetDescription()
        {
            _updatedMeta.Clear();
            fileMetaSave = null;
            // The boxes are made read-only before new text is loaded, so the loaded text is not
            // recorded as an edit.
            this.SetReadOnlyTextBox(true);
            _cancelChangeMeta = true;
            if (explorerListView.SelectedIndices.Count == 1)
            {
                // The item Name is passed on as the file whose metadata is loaded.
                this.SetDescription(explorerListView.GetSelectedItem(0).Name);
            }
            else if (explorerListView.SelectedIndices.Count > 0)
            {
                // With several items selected the boxes start empty. Editing is still possible,
                // and saving writes to every supported item.
                commentTextBox.Text = tagsTextBox.Text = string.Empty;
            }
            else
            {
                // No selection shows the same placeholder strings that InitializeComponent assigns
                // to the two boxes.
                this.commentTextBox.Text = "注释";
                this.tagsTextBox.Text = "标签";
            }
        }

        /// <summary>
        ///     设置选中文件的描述.
        /// </summary>
        /// <param name="file"></param>
        private void SetDescription(string file)
        {
            this.SetReadOnlyTextBox(true);
            var fileMetaBase = Description.GetFileMeta(file);
            if (fileMetaBase == null)
            {
                // An empty name shows the placeholders. A named file with no metadata shows an
                // unsupported-format message in both boxes.
                if (string.IsNullOrEmpty(file))
                {
                    this.commentTextBox.Text = "注释";
                    this.tagsTextBox.Text = "标签";
                }
                else this.commentTextBox.Text = this.tagsTextBox.Text = "不支持此文件格式.";

                // Clearing the snapshot makes a later cancel fall back to the placeholders.
                fileMetaSave = null;
                return;
            }
            commentTextBox.Text = fileMetaBase.Comment;
            tagsTextBox.Text = fileMetaBase.Tags;
            // The clone is the snapshot used to revert a cancelled edit.
            fileMetaSave = fileMetaBase.Clone();
        }

        /// <summary>
        /// The flag is cleared before switching to read-only so Description_ReadOnlyChanged saves
        /// rather than reverts.
        /// </summary>
        private void btnSaveDescription_Click(object sender, EventArgs e)
        {
            // The order matters: the flag must be false before ReadOnly changes, or the change
            // would take the revert path.
            _cancelChangeMeta = false;
            this.SetReadOnlyTextBox(true);
        }

        /// <summary>
        /// Changes made while read-only come from code, not the user, so they are not recorded as
        /// edits.
        /// </summary>
        private void metaTextBox_TextChanged(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || textBox.ReadOnly)
                return;

            // Only typing while editable counts. The box's Tag decides whether Comment or Tags is
            // recorded.
            _updatedMeta.AddUnique((Meta) textBox.Tag);
        }

        private void btnSaveDescription_DropDownOpening(object sender, EventArgs e)
        {
            // Saving as a template is allowed only when the comment has non-blank text.
            this.btnDskSaveAsTemplate.Enabled = this.commentTextBox.Text.Trim().Length > 0;
        }

        private void btnDskSaveAsTemplate_Click(object sender, EventArgs e)
        {
            // The file is overwritten, not appended, using Encoding.Default, the same encoding
            // used to read it back when editing starts.
            var sw = new StreamWriter(TemplateFile, false, Encoding.Default);
            sw.Write(this.commentTextBox.Text);
            sw.Close();
        }

        /// <summary>
        /// This fires whenever editing ends or starts. _cancelChangeMeta decides whether leaving
        /// edit mode reverts or saves. It is reset to true at the end, so only the save button path
        /// saves.
        /// </summary>
        private void Description_ReadOnlyChanged(object sender, EventArgs e)
        {
            // The save and cancel toolbar is enabled only while the boxes are editable.
            toolStripSaveButtons.Enabled = !this.commentTextBox.ReadOnly;
            if (this.commentTextBox.ReadOnly)
            {
                // Cancel path: the text is restored from the snapshot taken in SetDescription, or
                // the placeholder is shown when there was none.
                if (_cancelChangeMeta)
                {
                    _updatedMeta.Clear();
                    // Text is restored only when some selected file supports metadata. Otherwise
                    // the boxes keep what they show.
                    if (GetItemsWithMeta().Count > 0)
                    {
                        if (fileMetaSave != null)
                        {
                            this.commentTextBox.Text = fileMetaSave.Comment;
                            this.tagsTextBox.Text = fileMetaSave.Tags;
                        }
                        else
                        {
                            this.commentTextBox.Text = "注释";
                            this.tagsTextBox.Text = "标签";
                        }
                    }
                }
                else if (explorerListView != null && !explorerListView.IsDisposed)
                {
                    // Save path: every selected file with supported metadata is written. The
                    // snapshot is updated only when a single file is selected.
                    var items = GetItemsWithMeta();
                    foreach (var item in items)
                    {
                        // Each supported item gets the same edited fields. The snapshot is updated
                        // only when exactly one item is being saved.
                        this.UpdateMeta(item, items.Count == 1);
                    }

                    if (items.Count > 0)
                    {
                        // The list is redrawn so the bookmark flags changed by UpdateMeta show at
                        // once.
                        this.explorerListView.InvokeIfNeeded(() => explorerListView.Invalidate(explorerListView.ClientRectangle));
                    }
                    _updatedMeta.Clear();
                    explorerListView.Select();
                    explorerListView.Focus();
                }

                // After either path the caret goes back to the start and the text scrolls to the
                // top.
                commentTextBox.Select(0, 0);
                commentTextBox.ScrollToCaret();
            }
            else
            {
                // Entering edit mode with an empty or default comment fills in the template when
                // it is enabled and exists. The caret goes to the end.
                if (commentTextBox.Text.Trim() == string.Empty || commentTextBox.Text == COMMENT_DEFAULT)
                {
                    // The template replaces the comment only when template use is checked and the
                    // file exists.
                    if (useTemplate.Checked && FileEx.Exists(TemplateFile))
                    {
                        commentTextBox.Text = File.ReadAllText(TemplateFile, Encoding.Default);
                        commentTextBox.Select(commentTextBox.Text.Length, 0);
                    }
                }
            }
            // Any later switch to read-only reverts by default, unless the save button clears this
            // flag again.
            _cancelChangeMeta = true;
        }

        private void textBoxDescription_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicking a read-only box starts editing, but only when some selected file supports
            // metadata.
            if (this.commentTextBox.ReadOnly && GetItemsWithMeta().Count > 0)
            {
                this.SetReadOnlyTextBox(false);
            }
        }

        private void useTemplate_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the checkbox state in the ini file through UseDescriptionTemplate.
            this.UseDescriptionTemplate = useTemplate.Checked;
        }

        private void btnCancelDescription_Click(object sender, EventArgs e)
        {
            // _cancelChangeMeta is still true here, so this switch to read-only reverts the text.
            this.SetReadOnlyTextBox(true);
        }

        /// <summary>
        /// Enter saves and Escape cancels. This relies on the KeyPress chars '\n' and Escape.
        /// </summary>
        private void Description_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.SetReadOnlyTextBox(true);
            }
            else if (e.KeyChar == '\n')
            {
                this.btnSaveDescription_Click(btnSaveDescription, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Editing ends only when focus has left both text boxes, the bottom panel and the save
        /// toolbar.
        /// </summary>
        private void textBoxDescription_LostFocus(object sender, EventArgs e)
        {
            // The panel and toolbar checks keep a click on the save or cancel buttons from ending
            // the edit before the click is handled.
            if (!BottomPanel.Focused && !commentTextBox.Focused && !tagsTextBox.Focused && !toolStripSaveButtons.Focused)
            {
                this.SetReadOnlyTextBox(true);
            }
        }

        /// <summary>
        ///     文件描述面板的可用作编辑显示.
        /// </summary>
        /// <param name="readOnly"></param>
        private void SetReadOnlyTextBox(bool readOnly)
        {
            // Both boxes switch together. Only commentTextBox has ReadOnlyChanged wired to
            // Description_ReadOnlyChanged.
            if (commentTextBox.ReadOnly != readOnly)
            {
                commentTextBox.ReadOnly = readOnly;
                tagsTextBox.ReadOnly = readOnly;
            }
            if (readOnly)
            {
                // Gray text marks read-only. The back color is copied from the comment box's
                // parent only when the gray is first applied.
                if (commentTextBox.ForeColor != Color.Gray)
                {
                    commentTextBox.ForeColor = tagsTextBox.ForeColor = Color.Gray;
                    if (commentTextBox.Parent != null)
                        commentTextBox.BackColor = tagsTextBox.BackColor = this.commentTextBox.Parent.BackColor;
                }
            }
            else
            {
                // In the dark theme, editable boxes use black text on light gray. Otherwise they
                // use the system window colors.
                if (ColorTheme.UseDarkTheme)
                {
                    commentTextBox.ForeColor = tagsTextBox.ForeColor = Color.Black;
                    commentTextBox.BackColor = tagsTextBox.BackColor = Color.LightGray;
                }
                else
                {
                    commentTextBox.ForeColor = tagsTextBox.ForeColor = SystemColors.WindowText;
                    commentTextBox.BackColor = tagsTextBox.BackColor = SystemColors.Window;
                }
            }
        }
        #endregion

        #region Investigation part

        protected override void Dispose(bool disposing)
        {
            // The components container owns the context menus and the tooltip created in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Container for all controls.
        private IContainer components;

        /// <summary>
        /// BottomPanel is public. textBoxDescription_LostFocus also checks its focus before ending
        /// an edit.
        /// </summary>
        public Panel BottomPanel;

        public SplitContainerAdvanced MaterialPanelSplit;

        public MaterialTreeView MaterialTree;

        private Panel panelUserDescription;
        private ShellListView explorerListView;
        private ToolTipAdvanced toolTip1;
        private ToolStripEx toolStripSaveButtons;
        private ToolStripButton btnCancelDescription;
        private ToolStripSplitButtonEx btnSaveDescription;
        private ToolStripMenuItem btnDskSaveAsTemplate;
        private ToolStripMenuItem useTemplate;
        private ToolStripSeparator toolStripSeparator1;
        private Panel panelTags;
        private Panel panelCommentButtons;
        private ToolStripEx toolStripMaterialTree;
        private ToolStripDropDownButton buttonMatView;
        private ToolStripMenuItem matViewDetails;
        private ToolStripMenuItem matViewSmall;
        private ToolStripMenuItem matViewBig;
        private ContextMenuStrip contextMenuStripMatView;
        private ToolStripProgressBar MaterialRenderProgressBar;
        private WrapperTextBox commentTextBox;
        private WrapperTextBox tagsTextBox;
        private Panel panelFileDescription;
        private SplitterButton OptionSplitterButton;
        private SplitterButton ObjectPlaceSplitterButton;
        private SplitterButton DescriptionSplitterButton;
        private TableLayoutPanelEx tableLayoutPanel1;
        private Panel panelItemSystemDescription;
        private Panel panelItemDescription;
        private Label labelItemDescription;
        private Label labelSystemDescription;
        private Button btnManageFiles;
        private Button btnManageIncludeXrefFiles;
        private ContextMenuStrip contextMenuStripManageIncludeXref;
        private ToolStripMenuItem toolStripMenuItemManageIncludeXref;
        private TexturesPanel textureSettingsPanel;
        private ModelsPanel modelSettingsPanel;
        private MaterialsPanel materialSettingsPanel;
        private HdriPanel hdriSettingsPanel;
        private IesPanel iesSettingsPanel;

        /// <summary>
        /// Builds the designer layout. explorerListView and MaterialTree are not created here.
        /// PanelPlaceObjects already exists as a field initializer, so it can be added to
        /// BottomPanel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExplorerPanel));
            this.contextMenuStripMatView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.matViewDetails = new System.Windows.Forms.ToolStripMenuItem();
            this.matViewSmall = new System.Windows.Forms.ToolStripMenuItem();
            this.matViewBig = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonMatView = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.panelFileDescription = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new Prinotix.Forms.TableLayoutPanelEx();
            this.panelUserDescription = new System.Windows.Forms.Panel();
            this.commentTextBox = new Prinotix.Forms.WrapperTextBox();
            this.panelTags = new System.Windows.Forms.Panel();
            this.tagsTextBox = new Prinotix.Forms.WrapperTextBox();
            this.panelCommentButtons = new System.Windows.Forms.Panel();
            this.toolStripSaveButtons = new Prinotix.Forms.ToolStripEx();
            this.btnSaveDescription = new Prinotix.Forms.ToolStripSplitButtonEx();
            this.btnDskSaveAsTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.useTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCancelDescription = new System.Windows.Forms.ToolStripButton();
            this.panelItemDescription = new System.Windows.Forms.Panel();
            this.labelItemDescription = new Prinotix.Forms.Label();
            this.panelItemSystemDescription = new System.Windows.Forms.Panel();
            this.labelSystemDescription = new Prinotix.Forms.Label();
            this.btnManageFiles = new Prinotix.Forms.Button();
            this.btnManageIncludeXrefFiles = new Prinotix.Forms.Button();
            this.contextMenuStripManageIncludeXref = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemManageIncludeXref = new System.Windows.Forms.ToolStripMenuItem();
            this.DescriptionSplitterButton = new Prinotix.Manager.Controls.SplitterButton();
            this.OptionSplitterButton = new Prinotix.Manager.Controls.SplitterButton();
            this.ObjectPlaceSplitterButton = new Prinotix.Manager.Controls.SplitterButton();
            this.MaterialPanelSplit = new Prinotix.Forms.SplitContainerAdvanced();
            this.toolStripMaterialTree = new Prinotix.Forms.ToolStripEx();
            this.MaterialRenderProgressBar = new System.Windows.Forms.ToolStripProgressBar();

            this.contextMenuStripMatView.SuspendLayout();
            this.contextMenuStripManageIncludeXref.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.panelFileDescription.SuspendLayout();
            this.PanelPlaceObjects.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panelUserDescription.SuspendLayout();
            this.panelTags.SuspendLayout();
            this.tagsTextBox.SuspendLayout();
            this.panelCommentButtons.SuspendLayout();
            this.toolStripSaveButtons.SuspendLayout();
            this.panelItemDescription.SuspendLayout();
            this.panelItemSystemDescription.SuspendLayout();
            this.MaterialPanelSplit.SuspendLayout();
            this.toolStripMaterialTree.SuspendLayout();
            this.SuspendLayout();

            // 
            // contextMenuStripMatView
            // 
            this.contextMenuStripMatView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.matViewDetails, this.matViewSmall, this.matViewBig });
            this.contextMenuStripMatView.MaximumSize = new System.Drawing.Size(55, 0);
            this.contextMenuStripMatView.Name = "contextMenuStripMatView";
            this.contextMenuStripMatView.OwnerItem = this.buttonMatView;
            this.contextMenuStripMatView.RenderMode = ToolStripRenderMode.System;
            this.contextMenuStripMatView.ShowCheckMargin = true;
            this.contextMenuStripMatView.Size = new System.Drawing.Size(55, 70);
            // 
            // matViewDetails
            // 
            this.matViewDetails.Image = Prinotix.Resources.ImageResources.mat_view_details;
            this.matViewDetails.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.matViewDetails.Name = "matViewDetails";
            this.matViewDetails.Size = new System.Drawing.Size(89, 22);
            this.matViewDetails.Tag = Prinotix.Manager.ShellControls.MaterialTreeView.ViewType.Details;
            // 
            // matViewSmall
            // 
            this.matViewSmall.Image = Prinotix.Resources.ImageResources.mat_view_small;
            this.matViewSmall.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.matViewSmall.Name = "matViewSmall";
            this.matViewSmall.Size = new System.Drawing.Size(89, 22);
            this.matViewSmall.Tag = Prinotix.Manager.ShellControls.MaterialTreeView.ViewType.SmallIcon;
            // 
            // matViewBig
            // 
            this.matViewBig.Image = Prinotix.Resources.ImageResources.mat_view_large;
            this.matViewBig.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.matViewBig.Name = "matViewBig";
            this.matViewBig.Size = new System.Drawing.Size(89, 22);
            this.matViewBig.Tag = Prinotix.Manager.ShellControls.MaterialTreeView.ViewType.LargeIcon;
            // 
            // buttonMatView
            // 
            this.buttonMatView.BackColor = System.Drawing.SystemColors.Control;
            this.buttonMatView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonMatView.DropDown = this.contextMenuStripMatView;
            this.buttonMatView.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonMatView.Image = Prinotix.Resources.ImageResources.mat_view_details;
            this.buttonMatView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonMatView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonMatView.Name = "buttonMatView";
            this.buttonMatView.Size = new System.Drawing.Size(29, 27);
            this.buttonMatView.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.buttonMatView_DropDownItemClicked);

            // 
            // BottomPanel
            // 
            this.BottomPanel.AutoSize = true;
            this.BottomPanel.BackColor = System.Drawing.SystemColors.Control;
            this.BottomPanel.Controls.Add(this.panelFileDescription);
            this.BottomPanel.Controls.Add(this.DescriptionSplitterButton);
            this.BottomPanel.Controls.Add(this.ObjectPlaceSplitterButton);
            this.BottomPanel.Controls.Add(this.PanelPlaceObjects);
            this.BottomPanel.Controls.Add(this.OptionSplitterButton);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point(0, 145);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size(585, 112);
            this.BottomPanel.TabIndex = 1;
            this.BottomPanel.TabStop = true;
            // 
            // panelFileDescription
            // 
            this.panelFileDescription.Controls.Add(this.tableLayoutPanel1);
            this.panelFileDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFileDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelFileDescription.Location = new System.Drawing.Point(0, 16);
            this.panelFileDescription.Name = "panelFileDescription";
            this.panelFileDescription.Size = new System.Drawing.Size(585, 80);
            this.panelFileDescription.TabIndex = 0;

            // 
            // PanelPlaceObjects
            // 
            this.PanelPlaceObjects.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelPlaceObjects.ForeColor = System.Drawing.SystemColors.ControlText;
            this.PanelPlaceObjects.Location = new System.Drawing.Point(0, 16);
            this.PanelPlaceObjects.AutoSize = true;
            this.PanelPlaceObjects.Name = "PanelPlaceObjects";
            this.PanelPlaceObjects.Size = new System.Drawing.Size(585, 80);
            this.PanelPlaceObjects.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.panelUserDescription, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panelItemDescription, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panelItemSystemDescription, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(585, 80);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelUserDescription
            // 
            this.panelUserDescription.Controls.Add(this.commentTextBox);
            this.panelUserDescription.Controls.Add(this.panelTags);
            this.panelUserDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelUserDescription.Location = new System.Drawing.Point(15, 5);
            this.panelUserDescription.Name = "panelUserDescription";
            this.panelUserDescription.Size = new System.Drawing.Size(567, 70);
            this.panelUserDescription.TabIndex = 0;
            // 
            // commentTextBox
            // 
            this.commentTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.commentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.commentTextBox.Location = new System.Drawing.Point(0, 0);
            this.commentTextBox.MinimumSize = new System.Drawing.Size(20, 18);
            this.commentTextBox.Multiline = true;
            this.commentTextBox.Name = "commentTextBox";
            this.commentTextBox.ReadOnly = true;
            this.commentTextBox.Size = new System.Drawing.Size(567, 44);
            this.commentTextBox.TabIndex = 5;
            this.commentTextBox.Text = "注释";
            this.commentTextBox.ReadOnlyChanged += new System.EventHandler(this.Description_ReadOnlyChanged);
            this.commentTextBox.TextChanged += new System.EventHandler(this.metaTextBox_TextChanged);
            this.commentTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Description_KeyPress);
            this.commentTextBox.LostFocus += new System.EventHandler(this.textBoxDescription_LostFocus);
            this.commentTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBoxDescription_MouseDown);
            // 
            // panelTags
            // 
            this.panelTags.Controls.Add(this.tagsTextBox);
            this.panelTags.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelTags.Location = new System.Drawing.Point(0, 44);
            this.panelTags.Name = "panelTags";
            this.panelTags.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.panelTags.Size = new System.Drawing.Size(567, 26);
            this.panelTags.TabIndex = 6;
            // 
            // tagsTextBox
            // 
            this.tagsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tagsTextBox.Controls.Add(this.panelCommentButtons);
            this.tagsTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tagsTextBox.Location = new System.Drawing.Point(0, 2);
            this.tagsTextBox.Margin = new System.Windows.Forms.Padding(0);
            this.tagsTextBox.Name = "tagsTextBox";
            this.tagsTextBox.ReadOnly = true;
            this.tagsTextBox.Size = new System.Drawing.Size(567, 20);
            this.tagsTextBox.TabIndex = 5;
            this.tagsTextBox.Text = "标签";
            this.tagsTextBox.TextChanged += new System.EventHandler(this.metaTextBox_TextChanged);
            this.tagsTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Description_KeyPress);
            this.tagsTextBox.LostFocus += new System.EventHandler(this.textBoxDescription_LostFocus);
            this.tagsTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBoxDescription_MouseDown);
            // 
            // panelCommentButtons
            // 
            this.panelCommentButtons.AutoSize = true;
            this.panelCommentButtons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCommentButtons.Controls.Add(this.toolStripSaveButtons);
            this.panelCommentButtons.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelCommentButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelCommentButtons.Location = new System.Drawing.Point(462, 0);
            this.panelCommentButtons.Margin = new System.Windows.Forms.Padding(0);
            this.panelCommentButtons.Name = "panelCommentButtons";
            this.panelCommentButtons.Size = new System.Drawing.Size(105, 20);
            this.panelCommentButtons.TabIndex = 6;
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
            this.btnSaveDescription,
            this.toolStripSeparator1,
            this.btnCancelDescription});
            this.toolStripSaveButtons.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStripSaveButtons.Location = new System.Drawing.Point(0, 0);
            this.toolStripSaveButtons.MaximumSize = new System.Drawing.Size(200, 40);
            this.toolStripSaveButtons.MinimumSize = new System.Drawing.Size(100, 20);
            this.toolStripSaveButtons.Name = "toolStripSaveButtons";
            this.toolStripSaveButtons.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripSaveButtons.Size = new System.Drawing.Size(103, 20);
            this.toolStripSaveButtons.TabIndex = 4;
            // 
            // btnSaveDescription
            // 
            this.btnSaveDescription.AdditionalArrowMode = false;
            this.btnSaveDescription.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnSaveDescription.BackColor = System.Drawing.SystemColors.Control;
            this.btnSaveDescription.CloseByItemClick = true;
            this.btnSaveDescription.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnSaveDescription.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDskSaveAsTemplate,
            this.useTemplate});
            this.btnSaveDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSaveDescription.Name = "btnSaveDescription";
            this.btnSaveDescription.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnSaveDescription.Padding = new System.Windows.Forms.Padding(5, 0, 0, 2);
            this.btnSaveDescription.Size = new System.Drawing.Size(51, 17);
            this.btnSaveDescription.Text = "保存";
            this.btnSaveDescription.AutoToolTip = false;
            this.btnSaveDescription.ButtonClick += new System.EventHandler(this.btnSaveDescription_Click);
            this.btnSaveDescription.DropDownOpening += new System.EventHandler(this.btnSaveDescription_DropDownOpening);
            // 
            // btnDskSaveAsTemplate
            // 
            this.btnDskSaveAsTemplate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnDskSaveAsTemplate.Name = "btnDskSaveAsTemplate";
            this.btnDskSaveAsTemplate.ShowShortcutKeys = false;
            this.btnDskSaveAsTemplate.Size = new System.Drawing.Size(152, 22);
            this.btnDskSaveAsTemplate.Text = "保存为模板";
            this.btnDskSaveAsTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDskSaveAsTemplate.Click += new System.EventHandler(this.btnDskSaveAsTemplate_Click);
            // 
            // useTemplate
            // 
            this.useTemplate.CheckOnClick = true;
            this.useTemplate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.useTemplate.Name = "useTemplate";
            this.useTemplate.ShowShortcutKeys = false;
            this.useTemplate.Size = new System.Drawing.Size(152, 22);
            this.useTemplate.Text = "使用模板";
            this.useTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripSeparator1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
            // 
            // btnCancelDescription
            // 
            this.btnCancelDescription.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnCancelDescription.BackColor = System.Drawing.SystemColors.Control;
            this.btnCancelDescription.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnCancelDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnCancelDescription.Name = "btnCancelDescription";
            this.btnCancelDescription.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnCancelDescription.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.btnCancelDescription.Size = new System.Drawing.Size(45, 19);
            this.btnCancelDescription.Text = "取消";
            this.btnCancelDescription.AutoToolTip = false;
            this.btnCancelDescription.Click += new System.EventHandler(this.btnCancelDescription_Click);
            // 
            // panelItemDescription
            // 
            this.panelItemDescription.AutoSize = true;
            this.panelItemDescription.Controls.Add(this.labelItemDescription);
            this.panelItemDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelItemDescription.Location = new System.Drawing.Point(9, 5);
            this.panelItemDescription.Name = "panelItemDescription";
            this.panelItemDescription.Size = new System.Drawing.Size(1, 70);
            this.panelItemDescription.TabIndex = 1;
            // 
            // labelItemDescription
            // 
            this.labelItemDescription.AutoEllipsis = true;
            this.labelItemDescription.AutoSize = true;
            this.labelItemDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelItemDescription.Location = new System.Drawing.Point(0, 0);
            this.labelItemDescription.Name = "labelItemDescription";
            this.labelItemDescription.Size = new System.Drawing.Size(0, 13);
            this.labelItemDescription.TabIndex = 1;
            // 
            // panelItemSystemDescription
            // 
            this.panelItemSystemDescription.AutoSize = true;
            this.panelItemSystemDescription.Controls.Add(this.labelSystemDescription);
            this.panelItemSystemDescription.Controls.Add(this.btnManageFiles);
            this.panelItemSystemDescription.Controls.Add(this.btnManageIncludeXrefFiles);
            this.panelItemSystemDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelItemSystemDescription.Location = new System.Drawing.Point(3, 5);
            this.panelItemSystemDescription.Name = "panelItemSystemDescription";
            this.panelItemSystemDescription.Size = new System.Drawing.Size(1, 70);
            this.panelItemSystemDescription.TabIndex = 0;
            // 
            // btnManageFiles
            // 
            this.btnManageFiles.AutoSize = true;
            this.btnManageFiles.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnManageFiles.Location = new System.Drawing.Point(4, 50);
            this.btnManageFiles.Name = "btnManageFiles";
            this.btnManageFiles.Size = new System.Drawing.Size(50, 20);
            this.btnManageFiles.Text = "管理资源文件";
            this.btnManageFiles.TabIndex = 0;
            this.btnManageFiles.Visible = false;
            // 
            // btnManageIncludeXrefFiles
            // 
            this.btnManageIncludeXrefFiles.AutoSize = false;
            this.btnManageIncludeXrefFiles.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnManageIncludeXrefFiles.BackgroundImage = global::Prinotix.Resources.Properties.Resources.arrow;
            this.btnManageIncludeXrefFiles.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnManageIncludeXrefFiles.Location = new System.Drawing.Point(56, 50);
            this.btnManageIncludeXrefFiles.Name = "button3dExtension";
            this.btnManageIncludeXrefFiles.Size = new System.Drawing.Size(20, 20);
            this.btnManageIncludeXrefFiles.TabIndex = 7;
            this.btnManageIncludeXrefFiles.Visible = false;
            this.toolTip1.SetToolTip(this.btnManageIncludeXrefFiles, "包括外部参考");
            this.btnManageIncludeXrefFiles.Click += new System.EventHandler(this.btnManageIncludeXrefFiles_Click);
            // 
            // contextMenuStripManageIncludeXref
            // 
            this.contextMenuStripManageIncludeXref.Items.Add(this.toolStripMenuItemManageIncludeXref);
            this.contextMenuStripManageIncludeXref.Name = "contextMenuStrip3dExtension";
            this.contextMenuStripManageIncludeXref.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStripManageIncludeXref.ShowCheckMargin = true;
            this.contextMenuStripManageIncludeXref.ShowImageMargin = false;
            this.contextMenuStripManageIncludeXref.Size = new System.Drawing.Size(95, 32);
            // 
            // toolStripMenuItemManageIncludeXref
            // 
            this.toolStripMenuItemManageIncludeXref.Text = "包括外部参考";
            // 
            // labelSystemDescription
            // 
            this.labelSystemDescription.AutoSize = true;
            this.labelSystemDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSystemDescription.Location = new System.Drawing.Point(0, 0);
            this.labelSystemDescription.Name = "labelSystemDescription";
            this.labelSystemDescription.Size = new System.Drawing.Size(0, 13);
            this.labelSystemDescription.TabIndex = 0;
            // 
            // DescriptionSplitterButton
            // 
            this.DescriptionSplitterButton.Checked = false;
            this.DescriptionSplitterButton.Dock = DockStyle.Top;
            this.DescriptionSplitterButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F);
            this.DescriptionSplitterButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.DescriptionSplitterButton.Location = new System.Drawing.Point(0, 0);
            this.DescriptionSplitterButton.Name = "DescriptionSplitterButton";
            this.DescriptionSplitterButton.Size = new System.Drawing.Size(585, 16);
            this.DescriptionSplitterButton.TabIndex = 1;
            this.DescriptionSplitterButton.TabStop = false;
            this.DescriptionSplitterButton.Text = "信息";
            // 
            // OptionSplitterButton
            // 
            this.OptionSplitterButton.Checked = false;
            this.OptionSplitterButton.Dock = DockStyle.Bottom;
            this.OptionSplitterButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F);
            this.OptionSplitterButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.OptionSplitterButton.Location = new System.Drawing.Point(0, 96);
            this.OptionSplitterButton.Name = "OptionSplitterButton";
            this.OptionSplitterButton.Size = new System.Drawing.Size(585, 16);
            this.OptionSplitterButton.TabIndex = 2;
            this.OptionSplitterButton.TabStop = false;
            this.OptionSplitterButton.Text = "设置";
            // 
            // ObjectPlaceSplitterButton
            // 
            this.ObjectPlaceSplitterButton.Checked = false;
            this.ObjectPlaceSplitterButton.Dock = DockStyle.Bottom;
            this.ObjectPlaceSplitterButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F);
            this.ObjectPlaceSplitterButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ObjectPlaceSplitterButton.Location = new System.Drawing.Point(0, 96);
            this.ObjectPlaceSplitterButton.Name = "ObjectPlaceSplitterButton";
            this.ObjectPlaceSplitterButton.Size = new System.Drawing.Size(585, 16);
            this.ObjectPlaceSplitterButton.TabIndex = 2;
            this.ObjectPlaceSplitterButton.TabStop = false;
            this.ObjectPlaceSplitterButton.Text = "放置选项";
            // 
            // MaterialPanelSplit
            // 
            this.MaterialPanelSplit.ButtonsStyle = Prinotix.Forms.SplitContainerAdvanced.SplitStyle.VS2012Fluent;
            this.MaterialPanelSplit.DefaultDistance = 421;
            this.MaterialPanelSplit.Dock = DockStyle.Fill;
            this.MaterialPanelSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.MaterialPanelSplit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.MaterialPanelSplit.Location = new System.Drawing.Point(0, 0);
            this.MaterialPanelSplit.Name = "MaterialPanelSplit";
            this.MaterialPanelSplit.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.MaterialPanelSplit.Panel2Collapsed = true;
            this.MaterialPanelSplit.Panel2MinSize = 0;
            this.MaterialPanelSplit.Size = new System.Drawing.Size(585, 145);
            this.MaterialPanelSplit.SplitterDistance = 164;
            this.MaterialPanelSplit.SplitterWidth = 14;
            this.MaterialPanelSplit.TabIndex = 0;
            this.MaterialPanelSplit.TabStop = false;
            // 
            // toolStripMaterialTree
            // 
            this.toolStripMaterialTree.AutoSize = false;
            this.toolStripMaterialTree.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripMaterialTree.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolStripMaterialTree.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMaterialTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonMatView,
            this.MaterialRenderProgressBar});
            this.toolStripMaterialTree.Location = new System.Drawing.Point(0, 0);
            this.toolStripMaterialTree.Name = "toolStripMaterialTree";
            this.toolStripMaterialTree.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripMaterialTree.Size = new System.Drawing.Size(284, 30);
            this.toolStripMaterialTree.TabIndex = 1;
            this.toolStripMaterialTree.Text = "toolStrip1";
            // 
            // MaterialRenderProgressBar
            // 
            this.MaterialRenderProgressBar.AutoSize = false;
            this.MaterialRenderProgressBar.BackColor = System.Drawing.SystemColors.Control;
            this.MaterialRenderProgressBar.ForeColor = System.Drawing.SystemColors.ControlText;
            this.MaterialRenderProgressBar.Margin = new System.Windows.Forms.Padding(10, 2, 1, 1);
            this.MaterialRenderProgressBar.Name = "MaterialRenderProgressBar";
            this.MaterialRenderProgressBar.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.MaterialRenderProgressBar.Size = new System.Drawing.Size(100, 10);
            this.MaterialRenderProgressBar.Step = 1;
            this.MaterialRenderProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.MaterialRenderProgressBar.Visible = false;
            // 
            // 3dExplorerPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MaterialPanelSplit);
            this.Controls.Add(this.BottomPanel);
            this.Name = "ExplorerPanel";
            this.Size = new System.Drawing.Size(585, 257);
            this.contextMenuStripMatView.ResumeLayout(false);
            this.contextMenuStripManageIncludeXref.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.panelFileDescription.ResumeLayout(false);
            this.PanelPlaceObjects.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panelUserDescription.ResumeLayout(false);
            this.panelUserDescription.PerformLayout();
            this.panelTags.ResumeLayout(false);
            this.panelTags.PerformLayout();
            this.tagsTextBox.ResumeLayout(false);
            this.tagsTextBox.PerformLayout();
            this.panelCommentButtons.ResumeLayout(false);
            this.panelCommentButtons.PerformLayout();
            this.toolStripSaveButtons.ResumeLayout(false);
            this.toolStripSaveButtons.PerformLayout();
            this.panelItemDescription.ResumeLayout(false);
            this.panelItemDescription.PerformLayout();
            this.panelItemSystemDescription.ResumeLayout(false);
            this.panelItemSystemDescription.PerformLayout();
            this.MaterialPanelSplit.ResumeLayout(false);
            this.toolStripMaterialTree.ResumeLayout(false);
            this.toolStripMaterialTree.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void InitOptionPanels()
        {
            // Each panel is built with the shared ini settings and docked to the bottom of this
            // control, not inside BottomPanel.
            modelSettingsPanel = new ModelsPanel(_properties.IniSetting)
            {
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Bottom,
                Location = new Point(0, 0),
                Name = "modelSettingsPanel",
                Size = new Size(683, 90),
                TabIndex = 0
            };
            materialSettingsPanel = new MaterialsPanel(_properties.IniSetting)
            {
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Bottom,
                Location = new Point(0, 0),
                Name = "materialSettingsPanel",
                Size = new Size(591, 94),
                TabIndex = 0
            };
            hdriSettingsPanel = new HdriPanel(_properties.IniSetting)
            {
                AutoSize = true,
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Bottom,
                Location = new Point(0, 0),
                Name = "hdri_parameters_back",
                Padding = new Padding(4, 3, 3, 3),
                Size = new Size(847, 96),
                TabIndex = 4
            };
            iesSettingsPanel = new IesPanel(_properties.IniSetting)
            {
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Bottom,
                Location = new Point(3, 480),
                Name = "ies_settings_back",
                Padding = new Padding(4, 3, 3, 3),
                Size = new Size(847, 165),
                TabIndex = 5
            };
            textureSettingsPanel = new TexturesPanel(_properties.IniSetting)
            {
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Bottom,
                Location = new Point(0, 0),
                Name = "textures_settings_back",
                Size = new Size(722, 90),
                TabIndex = 0
            };

            // The panels are added directly to this control, and each one's position in Controls
            // decides where it stacks when docked to the bottom.
            this.Controls.Add(modelSettingsPanel);
            this.Controls.Add(materialSettingsPanel);
            this.Controls.Add(iesSettingsPanel);
            this.Controls.Add(textureSettingsPanel);
            this.Controls.Add(hdriSettingsPanel);

            // Either HDRI checkbox changes which texture and V-Ray panels are visible.
            hdriSettingsPanel.UseVRayHDRI.CheckedChanged += Hdri_CheckedChanged;
            hdriSettingsPanel.UseBitmapTexture.CheckedChanged += Hdri_CheckedChanged;

            // 光域渲染的诊断图.
            MaxScript.RenderIesPreview += MaxScript_RenderIesPreview;
            // Changing IES render settings re-renders the list thumbnails through
            // IesRenderSettingsChanged.
            iesSettingsPanel.IesRenderSettingsChanged += this.IesRenderSettingsChanged;

            // All five panels start hidden. SetOptionPanelVisibility later shows at most the one
            // that matches the category.
            OptionPanels = new List<Control>
            {
                modelSettingsPanel, materialSettingsPanel, textureSettingsPanel, hdriSettingsPanel, iesSettingsPanel
            };
            // The panels stay hidden until a category change or the option button shows one.
            foreach (var panel in OptionPanels)
                panel.Visible = false;
        }

        /// <summary>
        /// Iterated by SetOptionPanelVisibility. Only entries implementing ICategoryType are
        /// switched there.
        /// </summary>
        internal IEnumerable<Control> OptionPanels { get; private set; }

        private void optionSplitterButton_CheckedChanged(object sender, EventArgs e)
        {
            var checkButton = (SplitterButton)sender;
            
            if (explorerListView.TreeView == null)
                return;

            this.SetOptionPanelVisibility(checkButton.Checked);
            // The key is the tree type name plus "PanelVisible", so each category keeps its own
            // option panel state.
            _properties.IniSetting.SetMergeSetting<bool>(explorerListView.TreeView.Type + "PanelVisible", checkButton.Checked);
            explorerListView.Select();
        }

        private void ObjectPlaceSplitterButton_CheckedChanged(object sender, EventArgs e)
        {
            var checkButton = (SplitterButton)sender;

            if (explorerListView.TreeView == null)
                return;

            // The global "ObjectPlacePanelVisible" key is shared by every category that shows this
            // button.
            this.PanelPlaceObjects.Visible = checkButton.Checked;
            _properties.IniSetting.SetMergeSetting<bool>("ObjectPlacePanelVisible", checkButton.Checked);
            explorerListView.Select();
        }
        
        /// <summary>
        /// Only the option panel whose category equals the current tree type is shown. All others
        /// are hidden.
        /// </summary>
        private void SetOptionPanelVisibility(bool isChecked)
        {
            // Ends up equal to isChecked only when an HDRI panel is found in OptionPanels, and
            // otherwise stays false.
            var texViewType = false;
            if (explorerListView.TreeView == null)
                throw new NullReferenceException("SetOptionPanelVisibility");

            foreach (var panel in OptionPanels)
            {
                // Controls that do not implement ICategoryType keep whatever visibility they
                // already have.
                var categoryType = panel as ICategoryType;
                if (categoryType != null)
                {
                    panel.Visible = isChecked &&
                                    categoryType.Type == explorerListView.TreeView.Type;

                    if (categoryType.Type == TreeViewType.Hdri)
                        texViewType = isChecked;
                }
            }

            // An HDRI that uses a bitmap texture also shows the texture settings panel, and the
            // V-Ray parameters follow their checkbox.
            if (explorerListView.TreeView.Type == TreeViewType.Hdri && hdriSettingsPanel.UseBitmapTexture.Checked)
            {
                // For example, a checked option button on an HDRI tree with a bitmap texture shows
                // both the HDRI panel and the texture panel.
                textureSettingsPanel.Visible = texViewType;
                hdriSettingsPanel.VrayHDRIParameters.Visible = hdriSettingsPanel.UseVRayHDRI.Checked;
            }
        }

        /// <summary>
        /// This is also stored in the ini file so the HDRI mode persists.
        /// </summary>
        private void Hdri_CheckedChanged(object sender, EventArgs e)
        {
            // Applied at once, whatever the option button state is, and the V-Ray choice is saved
            // to UseVrayHDRI.
            textureSettingsPanel.Visible = hdriSettingsPanel.UseBitmapTexture.Checked;
            hdriSettingsPanel.VrayHDRIParameters.Visible = hdriSettingsPanel.UseVRayHDRI.Checked;
            _properties.IniSetting.UseVrayHDRI = hdriSettingsPanel.UseVRayHDRI.Checked;
        }

        /// <summary>
        /// A change to the IES render settings refreshes every thumbnail in the list.
        /// </summary>
        private void IesRenderSettingsChanged(object sender, IesRenderEventArgs e)
        {
            // Every thumbnail in the list is refreshed, not only IES items.
            explorerListView.UpdateThumbnails(false);
        }
        
        /// <summary>
        /// This raised by MaxScript to render an IES thumbnail. It draws either a diagram or a lit
        /// image, depending on the current IES settings. A null result marks the item as an error.
        /// </summary>
        private void MaxScript_RenderIesPreview(object sender, RenderEventArgs e)
        {
            var item = e.Item as ListItemBase;
            // Items with a name that is not a legal path are left alone, without a thumbnail or an
            // error flag.
            if (item == null || !AssetPath.IsLegalPath(item.Name))
                return;

            Bitmap image;
            // The settings are read from the IES panel at the moment of each render, so a later
            // change needs a new render.
            var settings = iesSettingsPanel.IesSettings;
            if (settings.RenderDiagramm)
            {
                image = Thumbnail.IesRender.GetIesDiagramm(item.Name, e.OutputSize, false);
            }
            else
            {
                image = Thumbnail.IesRender.GetIesImage(item.Name, e.OutputSize, settings.Intensity, settings.Distance,
                    settings.Zoom, settings.Exposive, 0, 0, 0, settings.Kelvin);
            }

            // The error flag is set only on failure and is not cleared here when a render
            // succeeds.
            item.Thumbnail = image;
            if (item.Thumbnail == null)
                item.ErrorBitmap = true;
        }

        #endregion Investigation part
    }
}
