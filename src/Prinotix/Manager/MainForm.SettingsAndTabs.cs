/*
 * Handles the main form's reaction to settings changes, 3ds Max scene notifications, and switches
 * between its top-level pages and category tabs. It also saves the form's layout to the
 * configuration and refreshes the folder shown in the explorer list. Page and category switches
 * use a drawing freeze: BeginTabSwitchFreeze suspends painting and posts EndTabSwitchFreeze, which
 * resumes it two message-queue passes later so that queued layout work lands first. Category state
 * moves through CurrentCategoryInfo. It is saved when a category tab is left and restored when the
 * new one is shown. SaveIni writes the same per-category values into PluginContext.Config.
 */
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using static Prinotix.Helpers;
using Prinotix.IO;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Shared;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ToolMenuStrip;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.TreeViewData;
using Prinotix.Thumbnail;
using Prinotix.Forms;
using Prinotix;
using Prinotix.Resources;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;


namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        #region Methods

        /// <summary>
        /// Only the "UseSharedColorsIcons" property is acted on; other property names fall through
        /// the switch with no effect.
        /// </summary>
        private void IniSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Resets folder colour and image keys to the defaults after the shared-colour setting
            // flips. Only keys containing a digit count as coloured. Every subfolder is reset too:
            // one with an icon of its own may stand under a folder without one.
            void UpdateImagekeys(TreeNodeCollection nodes)
            {
                var numberRegex = new System.Text.RegularExpressions.Regex(@"\d{1,}");
                foreach (TreeNode treeNode in nodes)
                {
                    if (treeNode is FolderBase folderBase)
                    {
                        // Every folder's colour index goes back to 0, even when its image key
                        // holds no digit and is left as it is.
                        folderBase.ColorIndex = 0;
                        if (!string.IsNullOrWhiteSpace(treeNode.ImageKey) 
                            && numberRegex.IsMatch(treeNode.ImageKey))
                        {
                            treeNode.ImageKey = treeNode.SelectedImageKey = folderBase.DefaultImageKey;
                        }
                    }
                    // Recursion runs for every node, folder or not, so folders below a non-folder
                    // node are reached too.
                    UpdateImagekeys(treeNode.Nodes);
                }
            }

            // The direct cast throws if sender is not a Settings object, so the null check below
            // only catches a null sender.
            global::Prinotix.Configuration.Settings settings = (global::Prinotix.Configuration.Settings)sender;
            if (settings == null)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "UseSharedColorsIcons":
                    // The old node data is disposed before it is replaced, and the settings panel
                    // is given the new instance so both share one store.
                    _treeNodesData?.Dispose();
                    _treeNodesData = new TreeNodesData(PluginContext);
                    treeSettingsPanel?.SetTreeNodesData(_treeNodesData);

                    // Only the currently shown category's two trees are redrawn; other categories
                    // keep their node keys until they are rebuilt.
                    CategoryInfo currentCategoryInfo = TryGetCurrentCategoryInfo();
                    if (currentCategoryInfo?.TreeView != null 
                        && currentCategoryInfo.CatTreeView != null)
                    {
                        var treeView = currentCategoryInfo.TreeView;
                        var categoryTreeView = currentCategoryInfo.CatTreeView;
                        // Both trees hold their refresh until the keys, icons and child nodes are
                        // all updated. The finally block ends the refresh even if one of those
                        // steps throws.
                        treeView.BeginUpdateRefresh();
                        categoryTreeView.BeginUpdateRefresh();
                        try
                        {
                            UpdateImagekeys(treeView.Nodes);
                            UpdateImagekeys(categoryTreeView.Nodes);
                            // The trees' images of the other store's icons go: its icon ids name
                            // other icons in this one.
                            TreeNodesData.RefreshIcons(treeView, categoryTreeView);

                            TreeNodesData.UpdateChildNodesOf(treeView.Nodes.Cast<ShellTreeNode>());
                            TreeNodesData.UpdateChildNodesOf(categoryTreeView.Nodes.Cast<ShellTreeNode>());
                        }
                        finally
                        {
                            treeView.EndUpdateRefresh();
                            categoryTreeView.EndUpdateRefresh();
                        }
                        
                        // A full repaint follows the ended update so the reset icons show at once.
                        treeView.Refresh();
                        categoryTreeView.Refresh();
                    }
                    break;
            }
        }

        /// <summary>
        /// When the explorer list is showing a SelectedMaterialsLibrary node, a change of scene
        /// selection changes what that list holds, so the folder is reloaded. The pending
        /// scene-materials flag is cleared because that reload already covers it.
        /// </summary>
        private void MaxNotifications_SelectionChanged(object sender, EventArgs e)
        {
            if (CurrentList == ExplorerFilesList)
            {
                if (ExplorerFilesList?.CurrentNode is SelectedMaterialsLibrary)
                {
                    _sceneMaterialsUpdated = false;
                    RefreshFolder();
                }
            }
        }

        /// <summary>
        /// Only records that scene materials changed; the reload is done later by
        /// SceneMaterialsChanged, which clears the flag again.
        /// </summary>
        private void MaxNotifications_SceneMaterialsChanged(object sender, EventArgs e)
        {
            _sceneMaterialsUpdated = true;
        }

        /// <summary>
        /// Reloads a scene-material folder while keeping the user's selection and scroll position.
        /// Example: selected indices 3 and 7 and first visible item 5, with 6 items after the
        /// reload, leave item 3 selected, skip 7, and scroll item 5 into view.
        /// </summary>
        private void SceneMaterialsChanged()
        {
            _sceneMaterialsUpdated = false;
            if (CurrentList == ExplorerFilesList && ExplorerFilesList != null)
            {
                if (((TreeNode)ExplorerFilesList.CurrentNode)?.Parent is SceneMaterialFolder)
                {
                    // The visible items and selected indices are captured before RefreshFolder,
                    // because the reload rebuilds the items they come from.
                    var visibleItems = ExplorerFilesList.GetVisibleItems();
                    var indices = ExplorerFilesList.SelectedIndices.Cast<int>().ToArray();
                    if (visibleItems.Count > 0)
                    {
                        var firstIndex = visibleItems[0].Index;
                        RefreshFolder();
                        foreach (var selectedIndex in indices)
                        {
                            // Indices past the new item count are skipped, since the reload may
                            // have removed items.
                            if (ExplorerFilesList.Items.Count > selectedIndex)
                            {
                                ExplorerFilesList.Items[selectedIndex].Selected = true;
                            }
                        }
                        if (ExplorerFilesList.Items.Count > firstIndex)
                        {
                            ExplorerFilesList.Items[firstIndex].EnsureVisible();
                        }
                    }
                    else
                    {
                        RefreshFolder();
                    }
                }
            }
        }

        private void SaveIni()
        {
            Rectangle rectangleBounds;
            // When the form is maximized or minimized, RestoreBounds gives the normal-state size
            // and location, so the saved geometry is the one restored later rather than the full
            // screen.
            if (WindowState != FormWindowState.Normal)
            {
                rectangleBounds = this.RestoreBounds;
            }
            else
            {
                rectangleBounds = this.Bounds;
            }

            PluginContext.Config.FormSettings.FormSize = rectangleBounds.Size;
            PluginContext.Config.FormSettings.FormLocation = rectangleBounds.Location;
            PluginContext.Config.Preferences.UseDarkTheme = this.UseDarkTheme;
            PluginContext.Config.FormSettings.CurrentPage = _PanelSwichTab.SelectedIndex;
            PluginContext.Config.Explorer.Explorer3DTab = _CategoryTabs.SelectedIndex;
            if (AssetFilesList != null)
            {
                PluginContext.Config.Properties.AssetList.ViewType = AssetFilesList.View;
                PluginContext.Config.AssetList.ImageSize = AssetFilesList.ImageSize;
            }
            // The active category's list settings are pushed into its CategoryInfo first, so the
            // loop below writes up-to-date values for it.
            if (CurrentTreeView != null)
            {
                CurrentCategoryInfo.SaveSettings(ExplorerFilesList);
            }
            foreach (var cat in CategoryInfoDictionary)
            {
                var categoryInfo = cat.Value;
                // Categories whose info was never initialized are skipped and keep whatever values
                // the configuration already held.
                if (categoryInfo != null && categoryInfo.IsInitialized)
                {
                    var category = categoryInfo.TreeView.Type;

                    PluginContext.Config.Properties.Explorer.UpdateListImageSize(category, categoryInfo.ImageSize);
                    PluginContext.Config.Properties.Explorer.UpdateListViewType(category, categoryInfo.ListViewType);
                    PluginContext.Config.Properties.Explorer.UpdateGalleryWidth(category, categoryInfo.GalleryWidth);
                    PluginContext.Config.Properties.Explorer.UpdateGalleryOpen(category, categoryInfo.GalleryOpen);
                    PluginContext.Config.Properties.Explorer.UpdateSortColumn(category, categoryInfo.SortColumn);
                    PluginContext.Config.Properties.Explorer.UpdateSortOrder(category, categoryInfo.SortOrder);

                    // The category split is taken to be the category tree's grandparent. When that
                    // control is not a SplitContainerAdvanced, the panel state and splitter
                    // distance for that category are left unsaved.
                    if ((categoryInfo.CatTreeView?.Parent?.Parent as SplitContainerAdvanced) is var categorySplit && categorySplit != null)
                    {
                        PluginContext.Config.Properties.Explorer.UpdateOpenCategoryPanel(category, !categorySplit.Panel2Closed);
                        PluginContext.Config.Properties.Explorer.UpdateCategorySplitterDistance(category, categorySplit.DefaultDistance);
                    }
                }
            }

            PluginContext.Config.Explorer.OpenExplorerPanel = !this.Explorer3dSplit.Panel1Closed;
            var currentCategoryTag = this._CategoryTabs.SelectedTab?.Tag;
            // Only a category tab tagged with an AssetCategory gets its own explorer splitter
            // values. The global splitter distance below is written in every case.
            if (currentCategoryTag is AssetCategory)
            {
                AssetCategory category = (AssetCategory)currentCategoryTag;
                StoreExplorerSplitterDistance(category);
            }
            PluginContext.Config.Explorer.ExplorerSplitterDistance = this.Explorer3dSplit.DefaultDistance;
            PluginContext.Config.Explorer.StatusSplitSplitterDistance = this.StatusSplit.SplitterDistance;

            // All values above are only held in memory until this single save.
            PluginContext.Config.Save();
        }

        /// <summary>
        /// e.TabPage is the page about to be shown, so the list that belongs to the other page is
        /// hidden before the switch paints.
        /// </summary>
        private void PanelSwichTab_SelectedPageChanging(object sender, TabControlCancelEventArgs e)
        {
            if (this.IsClosing)
            {
                return;
            }

            if (e.TabPage == _Tab3DExplorer)
            {
                if (AssetFilesList != null)
                {
                    AssetFilesList.Visible = false;
                }
            }
            else
            {
                if (ExplorerFilesList != null)
                {
                    ExplorerFilesList.Visible = false;
                }
            }
        }

        /// <summary>
        /// The outgoing list is hidden again because this handler can run without the changing
        /// handler. Then CurrentList, which now resolves to the new page's list, is shown and its
        /// toolbar items rebuilt.
        /// </summary>
        private void PanelSwichTab_SelectedPageChanged(object sender, TabControlEventArgs e)
        {
            Logging.Instance.Info($"Change tab {e.TabPage} {e.TabPage.Name}");
            if (this.IsClosing)
            {
                return;
            }

            // freezeStarted is true when drawing is suspended, either by this call or by an
            // earlier freeze or suspension. It decides below whether the form repaints itself or
            // leaves that to EndTabSwitchFreeze.
            bool freezeStarted = BeginTabSwitchFreeze();
            
            if (e.TabPage == _Tab3DExplorer)
            {
                if (AssetFilesList != null)
                {
                    AssetFilesList.Visible = false;
                }
            }
            else
            {
                if (ExplorerFilesList != null)
                {
                    ExplorerFilesList.Visible = false;
                }
            }            
            if (CurrentList != null)
            {
                CurrentList.Visible = true;
                UpdateToolStripItems();
                if (e.TabPage == _Tab3DExplorer)
                {
                    StatusSplit.Text = Localization.Properties.Resources.MainForm_AssetInspector;
                    // Entering the explorer page replays the category-tab change for the selected
                    // category, so its trees, filters and splitters are rebuilt as if that tab had
                    // just been chosen.
                    CategoryTabs_SelectedPageChanged(_CategoryTabs, new TabControlEventArgs(_CategoryTabs.SelectedTab, _CategoryTabs.SelectedIndex, TabControlAction.Selected));
                    if (ExplorerFilesList != null)
                    {
                        // Re-runs the selection-complete handler so status and inspector data
                        // match the list's current selection.
                        ListView_SelectionComplete(ExplorerFilesList, EventArgs.Empty);
                    }
                }
                else
                {
                    StatusSplit.Text = string.Empty;
                    // Leaving the explorer page runs the category-changing handler, so the current
                    // category's settings and splitter state are saved as if its tab were left.
                    CategoryTabs_SelectedPageChanging(_CategoryTabs, new TabControlCancelEventArgs(_CategoryTabs.SelectedTab, _CategoryTabs.SelectedIndex, false, TabControlAction.Selected));
                    // Scene selection and material notifications are stopped while the asset page
                    // is shown.
                    MaxNotifications.Instance.StopCallBack(NotificationCode.Selectionchanged);
                    MaxNotifications.Instance.StopCallBack(NotificationCode.SceneMaterialsChanged);

                    UpdateViewStyleButton();

                    if (freezeStarted)
                    {
                        // Under a freeze, the asset list's own drawing is resumed without a
                        // redraw. The form-level resume posted by BeginTabSwitchFreeze repaints
                        // everything at once.
                        AssetFilesList?.ResumeDrawing(false);
                    }
                    // The asset page's Tag is set to true only the first time it is null.
                    if (_TabAssetFiles.Tag == null)
                    {
                        _TabAssetFiles.Tag = true;
                    }

                    OnAssetTabPageChanged(sender, AssetCategory.Materials, AssetCategory.Scene);

                    if(!freezeStarted)
                    {
                        // Without a freeze, a repaint is queued and pending paints are flushed
                        // now, so the new page does not show stale content.
                        base.BeginInvoke(new Action(() => { this.Refresh(); }));
                        this.Update();
                    }
                }

                CurrentList.FitColumns(true);
                fileHeaderItem.DropDown = CurrentList.ContextMenuStrip;
                UpdateFormTitle();
                // The preceding calls can close the form, so the size fixes and status update
                // below are skipped once it is disposed.
                if (this.IsDisposed)
                {
                    return;
                }
                FixUiElementsSize();

                // The explorer list reports its tree's category; the asset list is always reported
                // as the Scene category.
                AssetCategory category = CurrentList == ExplorerFilesList ? CurrentTreeView.Type : AssetCategory.Scene;
                StatusDataPanel.UpdateCurrentList(CurrentList, category, AssetTabPage.PanelsWidth, !this.BeforeLoad);
            }
        }

        /// <summary>
        /// The sort, view-style and image-size controls are shared items. Adding them to the active
        /// page's strip moves them there, because a ToolStripItem belongs to only one strip at a
        /// time.
        /// </summary>
        private void UpdateToolStripItems()
        {
            ToolStrip menuStrip;
            if (_PanelSwichTab.SelectedTab == _Tab3DExplorer)
            {
                menuStrip = this.ExplorerUtilityToolStrip.ExplorerMenuStrip;
                // On the explorer page the open-file drop-down is disabled only for the
                // MaterialEditorLibrary category. On the asset page it is always enabled and
                // placed first in the strip.
                ExplorerNavigationPanel.OpenFileDropDown.Enabled = CurrentTreeView == null || CurrentTreeView.Type != AssetCategory.MaterialEditorLibrary;
                ExplorerUtilityToolStrip.AddFileDropDown(ExplorerNavigationPanel.OpenFileDropDown);
            }
            else
            {
                menuStrip = this.AssetTabPage.AssetToolsStrip;
                ExplorerNavigationPanel.OpenFileDropDown.Enabled = true;
                AssetTabPage.AssetToolsStrip.Items.Insert(0, ExplorerNavigationPanel.OpenFileDropDown);
            }
            menuStrip.Items.Add(SortItemsButton);
            menuStrip.Items.Add(ViewStyleButton);
            menuStrip.Items.Add(ImageSizeSlider);
            menuStrip.Refresh();
        }

        /// <summary>
        /// Stores, for one category, whether the explorer panel is open and the split's default
        /// distance. RestoreExplorerSplitterDistance reads both back.
        /// </summary>
        private void StoreExplorerSplitterDistance(AssetCategory category)
        {
            bool panel1Closed = this.Explorer3dSplit.Panel1Closed;
            PluginContext.Config.Properties.Explorer.UpdateOpenExplorerPanel(category, !panel1Closed);
            PluginContext.Config.Properties.Explorer.UpdateExplorerSplitterDistance(category, this.Explorer3dSplit.DefaultDistance);
        }

        private void RestoreExplorerSplitterDistance(AssetCategory category)
        {
            // Any failure while reading or applying the stored values is swallowed, so the split
            // keeps its current state.
            try
            {
                int explorerSplitterDistance = PluginContext.Config.Properties.Explorer.GetExplorerSplitterDistance(category);
                bool openExplorerPanel = PluginContext.Config.Properties.Explorer.GetOpenExplorerPanel(category);
                this.Explorer3dSplit.RestorePanel1State(openExplorerPanel, explorerSplitterDistance);
            }
            catch (Exception)
            {

            }
        }

        private void TabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Starts the freeze as early as the Selecting stage, unless another handler has
            // cancelled the switch. The later SelectedPageChanged handlers then see it as already
            // active.
            if (!e.Cancel)
            {
                BeginTabSwitchFreeze();
            }
        }

        /// <summary>
        /// Returns true when painting is suspended, whether by this call or an earlier one. Returns
        /// false when no freeze can start: while closing, before load, when hidden or without a
        /// handle, or when SuspendDrawing fails. Only a new freeze posts its own end, so repeated
        /// calls during one switch add no extra posts.
        /// </summary>
        private bool BeginTabSwitchFreeze()
        {
            if (_tabSwitchFrozen)
            {
                return true;
            }
            if (isSuspended)
            {
                return true;
            }
            if (IsClosing || BeforeLoad || !Visible || !IsHandleCreated)
            {
                return false;
            }
            if (!this.SuspendDrawing())
            {
                return false;
            }
            _tabSwitchFrozen = true;
            // The end is posted rather than run, so it runs only after the tab-change handlers on
            // the current message have finished.
            this.BeginInvoke(new Action(() => EndTabSwitchFreeze(true)));
            return true;
        }

        /// <summary>
        /// Called first with repost true, it queues itself once more with false. Drawing therefore
        /// resumes only after work that was already queued behind the first post, such as posted
        /// refreshes, has run.
        /// </summary>
        private void EndTabSwitchFreeze(bool repost)
        {
            if (!_tabSwitchFrozen)
            {
                return;
            }
            // If the form was disposed or lost its handle, the flag is just cleared, since there
            // is no window left to resume drawing on.
            if (this.IsDisposed || !IsHandleCreated)
            {
                _tabSwitchFrozen = false;
                return;
            }
            if (repost)
            {
                BeginInvoke(new Action(() => EndTabSwitchFreeze(false)));
            }
            else
            {
                _tabSwitchFrozen = false;
                // Resuming with true repaints the form once, covering every change made while
                // drawing was off.
                this.ResumeDrawing(true);
            }
        }

        /// <summary>
        /// Runs before the category tab changes. It saves the outgoing category's splitter state
        /// and list settings and records that category as CategoryPrevious. Its filter text boxes
        /// are suspended; CategoryTabs_SelectedPageChanged resumes the ones of the category it
        /// shows.
        /// </summary>
        private void CategoryTabs_SelectedPageChanging(object sender, TabControlCancelEventArgs e)
        {
            var tagCurrent = _CategoryTabs.SelectedTab?.Tag;
            if (tagCurrent is AssetCategory)
            {
                AssetCategory catCurrent = (AssetCategory)tagCurrent;
                StoreExplorerSplitterDistance(catCurrent);
            }

            CurrentCategoryInfo.SaveSettings(ExplorerFilesList);

            CategoryPrevious = CurrentCategoryInfo;
            CurrentCategoryInfo.FilterPanel?.TextBoxFilter?.Suspend();
            CurrentCategoryInfo.FilterPanelCategory?.TextBoxFilter?.Suspend();
        }

        private void CategoryTabs_SelectedPageChanged(object sender, TabControlEventArgs e)
        {
            bool freezeStarted = BeginTabSwitchFreeze();

            // A running search and pending filter work belong to the old category, so they are
            // stopped before any new data is loaded.
            if (_explorerSearchClass != null && _explorerSearchClass.IsBusy)
            {
                _explorerSearchClass.Stop();
            }

            CancelApplyFilters();

            TreeNodesData?.Clear();

            var currTreeView = CurrentTreeView;

            Logging.Instance.Info($"Change category tab {e.TabPage} {(e.TabPage == null ? "" : e.TabPage.Name)}");

            // With no tree view or no explorer list there is nothing to rebuild. The freeze may
            // already be active and ends through its posted callback.
            if (currTreeView == null || ExplorerFilesList == null)
            {
                return;
            }

            RestoreExplorerSplitterDistance(currTreeView.Type);

            // The scroll handler is detached while the list is reset and refilled and attached
            // again near the end, so it does not fire for the intermediate states.
            ExplorerFilesList.ScrollEvent -= ExplorerFilesList_ScrollEvent;

            FillCategoryTreeView(currTreeView.Type);

            // The add-folder decision is made before the advanced libraries, models and demo
            // catalogs are added, so it reflects the tree as the user left it.
            bool showAddFoderButton = ShowAddFoderButton(currTreeView);
            AdvancedAssets advancedAssets = new AdvancedAssets(currTreeView, PluginContext.Paths.CommonSettingsIniFile);
            advancedAssets.AddAdvancedMtlLibs();
            advancedAssets.AddAdvancedModels();
            AddDemoCatalogs();

            AddNewFolderButton(currTreeView, showAddFoderButton);

            ExplorerFilesList.ResetTreeNode();

            // The explorer list holds its refresh from here until EndUpdateRefresh(true), so the
            // settings restore and category change below apply in one pass.
            ExplorerFilesList.BeginUpdateRefresh();

            ImageSizeSlider.Value = CurrentCategoryInfo.ImageSize;

            ExplorerNavigationPanel.AddressComboBox.Enabled = currTreeView.Type != AssetCategory.MaterialEditorLibrary;
            ExplorerNavigationPanel.AddressComboBox.UpdateNode(null, false);

            CurrentCategoryInfo.RestoreSettings(ExplorerFilesList);

            ExplorerPanel.GalleryListView.SetTreeView(this.CurrentCategoryInfo.TreeView);

            var categoryCurrent = currTreeView.Type;
            OnCategoryChanged(currTreeView, categoryCurrent, AssetCategory.Scene);

            // The tree's parent holds layout while the settings panel is moved into it. Layout
            // resumes once the filter panels are restored.
            currTreeView.Parent.SuspendLayout();

            TreeNodesData.UpdateFiltersList(currTreeView.Type, false);
            treeSettingsPanel.Visible = true;
            currTreeView.Parent.Controls.Add(treeSettingsPanel);

            UpdateViewStyleButton();

            // Enabled unless the category is MaterialEditorLibrary, but the asset list being
            // current re-enables it. Example: MaterialEditorLibrary with the explorer list current
            // gives false.
            ExplorerNavigationPanel.OpenFileDropDown.Enabled = CurrentTreeView == null 
                || CurrentTreeView.Type != AssetCategory.MaterialEditorLibrary
                || CurrentList == AssetFilesList && AssetFilesList != null;

            ExplorerFilesList.EndUpdateRefresh(true);
            ExplorerFilesList.FitColumns(false);

            StatusDataPanel.ResetFileInfoData(null);

            // The shared OR/AND relation check boxes are moved into the new category's filter
            // panel. A control has only one parent, so this takes them out of the previous panel.
            CurrentCategoryInfo.FilterPanelCategory.Controls.Add(checkBoxRelationOR);
            CurrentCategoryInfo.FilterPanelCategory.Controls.Add(checkBoxRelationAnd);

            fileHeaderItem.DropDown = CurrentList.ContextMenuStrip;
            ExplorerFilesList.ScrollEvent += ExplorerFilesList_ScrollEvent;
            InitRecentAssetsNode();

            CurrentCategoryInfo.FilterPanel?.TextBoxFilter?.Resume();
            CurrentCategoryInfo.FilterPanelCategory?.TextBoxFilter?.Resume();
            currTreeView.Parent.ResumeLayout(false);
            currTreeView.Parent.PerformLayout();

            // Under a freeze, both lists resume drawing without a redraw and the posted
            // EndTabSwitchFreeze repaints the form. Otherwise a repaint is queued and forced
            // below.
            if (freezeStarted)
            {
                AssetFilesList?.ResumeDrawing(false);
                ExplorerFilesList?.ResumeDrawing(false);
            }
            // Set again after the restore steps above, which may have changed the combo box state.
            ExplorerNavigationPanel.AddressComboBox.Enabled = currTreeView.Type != AssetCategory.MaterialEditorLibrary;
            StatusDataPanel.UpdateCurrentList(ExplorerFilesList, currTreeView.Type, -1, !this.BeforeLoad);
            ExplorerNavigationPanel.UpdateSearchPlaceholder();
            ExplorerUtilityToolStrip.UpdateFilterPlaceholder();

            if (!freezeStarted)
            {
                base.BeginInvoke(new Action(() => { this.Refresh(); }));
                this.Update();
            }
        }

        /// <summary>
        /// Returns true for an empty tree, and for a MaterialEditorLibrary tree with at most one
        /// node. Example: a MaterialEditorLibrary tree with one root node gives true; any other
        /// category with one node gives false.
        /// </summary>
        private static bool ShowAddFoderButton(TreeviewAsset treeview)
        {
            if (treeview.Nodes.Count == 0)
            {
                return true;
            }

            return treeview.Type == AssetCategory.MaterialEditorLibrary && treeview.Nodes.Count <= 1;
        }

        private void AddNewFolderButton(TreeviewAsset treeCurrent, bool showAddFoderButton)
        {
            // Only the first Forms.Button or add-folder label follows the show flag; any further
            // one is hidden. Once one is shown, no label is created.
            foreach (Control control in treeCurrent.Controls)
            {
                if (control is global::Prinotix.Forms.Button
                    || control is global::Prinotix.Forms.Label && control.Name == "addNewFolderForCategoryButton")
                {
                    if (showAddFoderButton)
                    {
                        control.Show();
                        showAddFoderButton = false;
                    }
                    else
                    {
                        control.Hide();
                    }
                }
            }

            // A new label is created only when no existing button or label took the show flag. It
            // is centred horizontally and placed a third of the way down. Example: a 300x600 tree
            // and a 120x20 label give location (90, 193).
            if (showAddFoderButton)
            {
                var newNodeButton = new global::Prinotix.Forms.Label()
                {
                    Name = "addNewFolderForCategoryButton",
                    Text = string.Format(Localization.Properties.Resources.MainForm_AddFolderWithTypeFormat, treeCurrent.Type.GetLocalizedDescription()),
                    AutoSize = true,
                    Underline = true,
                    UnderlineOffset = -0.5f,
                    ForeColor = ColorTheme.GetLinkColor(),
                    Cursor = Cursors.Hand,
                    TextAlign = ContentAlignment.MiddleCenter,
                };

                treeCurrent.Controls.Add(newNodeButton);
                // Clicking the label starts new-folder creation under the tree's current folder,
                // in the tree's category.
                newNodeButton.Click += (sender, e) => {
                    FolderBase selectedNode = treeCurrent.CurrentNodeFolderBase;
                    NewFolderCreateHandling(selectedNode, treeCurrent.Type);
                };

                UpdateAddFolderButtonPosition();

                // The label is re-centred whenever the tree is resized.
                treeCurrent.Resize += ShowNewFolderButton_Controls;

                void UpdateAddFolderButtonPosition()
                {
                    newNodeButton.Location = new Point((treeCurrent.Width - newNodeButton.Width) / 2,
                                                     (treeCurrent.Height - newNodeButton.Height) / 3);
                }

                void ShowNewFolderButton_Controls(object sender, EventArgs e)
                {
                    UpdateAddFolderButtonPosition();
                }
            }

            // Node changes and the preferences dialog closing both re-check whether the add-folder
            // control should show.
            treeCurrent.NodesChanged -= ShowNewFolderButton_Nodes;
            treeCurrent.NodesChanged += ShowNewFolderButton_Nodes;

            PreferencesForm.AfterPreferencesClose -= ShowNewFolderButton_Nodes;
            PreferencesForm.AfterPreferencesClose += ShowNewFolderButton_Nodes;

            // Events from a different TreeviewAsset are ignored. The preferences-close event has
            // another sender, so it always passes. The flag is recomputed from the tree's current
            // nodes, not taken from the first check.
            void ShowNewFolderButton_Nodes(object sender, EventArgs e)
            {
                if (sender is TreeviewAsset && !sender.Equals(treeCurrent))
                {
                    return;
                }
                showAddFoderButton = ShowAddFoderButton(treeCurrent);

                foreach (Control control in treeCurrent.Controls)
                {
                    if (control is global::Prinotix.Forms.Button button && button.Name == "addNewFolderForCategoryButton")
                    {
                        if (showAddFoderButton)
                        {
                            button.Show();
                        }
                        else
                        {
                            button.Hide();
                        }
                    }
                    else if (control is global::Prinotix.Forms.Label label && label.Name == "addNewFolderForCategoryButton")
                    {
                        label.Visible = showAddFoderButton;
                    }

                    if (control is global::Prinotix.Forms.Button newNodeButtonImage)
                    {
                        newNodeButtonImage.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The teamwork suffix is added only on the explorer page with a MySQL database. The window
        /// title changes only when a current list exists, but the status text is updated in every
        /// case.
        /// </summary>
        private void UpdateFormTitle()
        {
            var postfix = string.Empty;
            if (CurrentList != null)
            {
                if (_PanelSwichTab.SelectedTab == _Tab3DExplorer)
                {
                    if (PluginContext.SQLType == DataBase.SQLType.MySQL)
                    {
                        postfix = " [teamwork mode]";
                    }
                }
                this.Text = _programmName + postfix;
            }

            StatusDataPanel.UpdateCommonInfo(_programmStatusText + postfix);
        }

        /// <summary>
        /// Reloads the explorer list's current folder. Does nothing while the form is closing.
        /// Recent assets are re-initialized even when there is no current folder.
        /// </summary>
        internal override void RefreshFolder(bool clearCache = false, bool byFilters = false)
        {
            if (IsClosing)
            {
                return;
            }

            TreeNode currentNode = ExplorerFilesList?.CurrentNode;
            if (currentNode != null)
            {
                History filesHistory = CurrentCategoryInfo.History;
                // When the list still shows the folder recorded last in history and that entry has
                // selected names, they are replaced by the current selection so the reload can
                // restore it.
                if (filesHistory?.LastPath.SelectedNames != null && filesHistory.LastPath.SelectedNames.Length > 0 &&
                    AssetPath.IsPathEquals(currentNode.Name, filesHistory.LastPath.ShellPath))
                {
                    CurrentCategoryInfo.History.UpdateSelection(CurrentCategoryInfo.History.LastPath,
                        History.GetSelectedItems(ExplorerFilesList));
                }

                FindSimilarObjects.DisableSort = false;
                StopSearh();
                ResetSearchGroups();

                CancelApplyFilters();

                // clearCache drops the list's in-memory thumbnail cache. For a scene-material
                // folder it also deletes cached JPEG files for the current scene. Example: a scene
                // file named room.max gives the pattern "*.room.max*.jpeg".
                if (clearCache)
                {
                    ExplorerFilesList.CacheThread.ImageCache?.ClearCache();
                }

                if (clearCache)
                {
                    if (CurrentTreeView?.SelectedNode is SceneMaterialFolder && !string.IsNullOrWhiteSpace(Scene.MaxFileName))
                    {
                        var files = Directory.GetFiles(PluginPaths.CacheMaterials, "*." + Path.GetFileName(Scene.MaxFileName) + "*.jpeg");
                        foreach (var file in files)
                        {
                            try
                            {
                                // A file that cannot be deleted is skipped, and the remaining
                                // files are still tried.
                                File.Delete(file);
                            }
                            catch { }
                        }
                    }
                }

                // The tree selection is synced to the list's folder only when that folder belongs
                // to the current tree view.
                if (CurrentTreeView != null && CurrentTreeView == ExplorerFilesList.CurrentNode.TreeView)
                {
                    CurrentTreeView.SelectedNode = ExplorerFilesList.CurrentNode;
                }
                // When the active tree is a category tree with several selected nodes, the
                // multi-selection handler is re-run to rebuild the combined list. Otherwise the
                // list navigates to its current folder again.
                if (ActiveTreeView is TreeviewCategory && ActiveTreeView.SelectedNodes.Length > 1)
                {
                    TreeViewNodesEventArgs nodeEvent = new TreeViewNodesEventArgs(ActiveTreeView.SelectedNodes);
                    Categories_SelectedNodesChanged(ActiveTreeView, nodeEvent);
                }
                else
                {
                    ExplorerFilesList.Navigate((FolderBase)ExplorerFilesList.CurrentNode, true, true);
                }
            }

            // Only refreshes started by filters update the reset-filters state.
            if (byFilters)
            {
                UpdateResetFilters();
            }

            InitRecentAssetsNode();
        }

        #endregion Methods
    }
}
