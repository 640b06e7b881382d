using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Asset;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Manager.Assets;
using Prinotix.Shared;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using static Prinotix.IO.Shares;
using Prinotix.IO.Shell;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Settings;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using VelroRen.Core;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Microsoft.VisualBasic.FileIO;
using SearchOption = System.IO.SearchOption;
using Button = System.Windows.Forms.Button;
using AssetFile = Prinotix.IO.AssetFile;
using NameMapping = Prinotix.IO.Shell.NameMapping;
using Tables = VelroRen.Core.Types.Tables;
using ApplicationOptions = VelroRen.Core.OptionId;
using ListItemWithControls = Prinotix.Manager.ShellControls.ListItemBase;


namespace Prinotix.Manager
{
    #region "Form Initialization"
    public sealed partial class MainForm : MainFormBase
    {

        #region "Set UI Theme"

        public override bool UseDarkTheme
        {
            get => ColorTheme.UseDarkTheme;
            set
            {
                // The handler is detached while the theme is applied and attached again at the
                // end, so raising OnThemeChanged below does not call back into this setter.
                ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
                #region Preprocessing

                // Drawing is suspended only once the form is shown and loaded, and only if not
                // already suspended; the matching resume is near the end of the setter.
                if (!isSuspended && Visible && !base.BeforeLoad)
                {
                    isSuspended = this.SuspendDrawing();
                }
                ColorTheme.UseDarkTheme = value;
                _PanelSwichTab.BackGroundColor = ThemeColors.DarkColorTab;
                _CategoryTabs.BackGroundColor = ThemeColors.DarkColorPanel;
                ColorTheme.SetColor(this, true);
                _CategoryTabs.HeaderPadding = new Padding(0, treeSettingsPanel.Height, 0, 0);
                treeSettingsPanel.BackColor = ThemeColors.DarkColorPanel;

                foreach (KeyValuePair<AssetCategory, CategoryInfo> item in CategoryInfoDictionary)
                {
                    item.Value.TreeView.BackColor = ThemeColors.DarkColorPanel;
                    item.Value.CatTreeView.BackColor = ThemeColors.DarkColorPanel;
                }

                if (AssetFilesList != null)
                {
                    ColorTheme.UpdateContextMenuColor(AssetFilesList.ContextMenuStrip);
                }

                // The list of centre panels is built once, on the first theme change, and reused
                // afterwards.
                if (_centerGrayPanels == null)
                {
                    _centerGrayPanels =
                    [
                        .. ExplorerPanel.OptionPanels,
                        .. ExplorerPanel.BottomPanel.Controls.Cast<Control>(),
                        ExplorerUtilityToolStrip,
                        .. AssetTabPage.BottomPanels,
                        AssetTabPage.AssetToolsStrip
                    ];
                }

                // In the dark theme the panels take the dark panel colour; in the light theme they
                // take the form's own back colour.
                var inactiveButtonColor = UseDarkTheme ? ThemeColors.DarkColorPanel : BackColor;
                            foreach (var item in _centerGrayPanels)
                            {
                                item.ForeColor = ForeColor;
                                item.BackColor = inactiveButtonColor;
                                SetPanelColor(item);
                            }

                            ExplorerPanel.BottomPanel.BackColor = inactiveButtonColor;
                            ExplorerUtilityToolStrip.ExplorerMenuStrip.ForeColor = ForeColor;
                            ExplorerUtilityToolStrip.ExplorerMenuStrip.BackColor = inactiveButtonColor;
                            ColorTheme.UpdateContextMenuColor(ExplorerUtilityToolStrip.ExplorerMenuStrip);
                            AssetTabPage.AssetToolsStrip.Renderer = ColorTheme.GetToolStripRenderer();
                            foreach (ToolStripItem item in AssetTabPage.AssetToolsStrip.Items)
                            {
                                item.BackColor = inactiveButtonColor;
                                if (item is ToolStripDropDownItem dropDownItem && dropDownItem.DropDown != null)
                                {
                                    dropDownItem.DropDown.Renderer = AssetTabPage.AssetToolsStrip.Renderer;
                                }
                            }

                            // Option panel colours are offset from the theme colours, -10 from the
                            // settings colour in dark and +8 from the dark colour in light.
                            Color panelBackColor = UseDarkTheme
                                ? Colors.GetOffsetColor(ThemeColors.SettingsPanelColor, -10)
                                : Colors.GetOffsetColor(ThemeColors.DarkColor, 8);

                            foreach (var item in ExplorerPanel.OptionPanels)
                            {
                                ColorTheme.SetBackColor(item, panelBackColor);
                            }

                            ColorTheme.SetBackColor(ExplorerPanel.PanelPlaceObjects, panelBackColor);
                            ColorTheme.SetBackColor(ExplorerPanel.PanelPlaceObjects.Parent, panelBackColor);

                            ExplorerPanel.SetOptionHeaderColor(ThemeColors.SettingsPanelColor);



                            if (StatusDataPanel != null)
                            {
                                ColorTheme.SetBackColor(StatusDataPanel, ThemeColors.InspectorPanelColor);
                            }
                            #endregion
                            #region "Rouned Corners Controls"
                            // A radius above zero applies rounded corners; zero or less removes
                            // them.
                            int corner_radius = 5;
                            #region "Explorer Control"
                            List<Control> exp_rouned_controls =
                              [
                                  ExplorerFilesList
                              ];

                            if (StatusDataPanel != null)
                            {
                                exp_rouned_controls.Add(StatusDataPanel);
                            }

                            #region "Category Control"
                            foreach (var item in CategoryInfoDictionary)
                            {
                                exp_rouned_controls.Add(item.Value.TreeView);
                                exp_rouned_controls.Add(item.Value.CatTreeView);
                                Control[] controls = [item.Value.FilterPanel, item.Value.FilterPanelCategory];
                                foreach (var control in controls)
                                {
                                    if (control != null)
                                        control.Invalidate();
                                }
                            }
                            #endregion
                            foreach (var item in exp_rouned_controls)
                            {
                                if (item == null)
                                    continue;
                                if (corner_radius > 0)
                                {
                                    RoundedCorners.Apply(item, corner_radius);
                                }
                                else
                                {
                                    RoundedCorners.Remove(item);
                                }
                            }


        #endregion
                            #endregion

                            // Listeners are told about the new theme only after all colours and
                            // corners are in place.
                            ColorTheme.OnThemeChanged(this, EventArgs.Empty);

                            foreach (var item in CategoryInfoDictionary)
                            {
                                if (item.Value?.TreeView != null)
                                {
                                    item.Value.TreeView.UpdateImageList();
                                    ColorTheme.UpdateContextMenuColor(item.Value.TreeView.DisplayMenu);
                                }
                            }

                            // The header in the dark theme is 20 lighter than the option panels;
                            // in the light theme it is white.
                            if (UseDarkTheme)
                            {
                                panelBackColor = Colors.GetOffsetColor(panelBackColor, 20);
                            }
                            else
                            {
                                panelBackColor = Colors.GetOffsetColor(Color.White, 0);
                            }

                            HeaderPanel.BackColor = panelBackColor;

                            if (isSuspended)
                            {
                                this.ResumeDrawing(true);
                                isSuspended = false;
                            }


                            // The base value is set last, after drawing resumes.
                            base.UseDarkTheme = value;
                            ColorTheme.ThemeChanged += ColorTheme_ThemeChanged;
                        }
                    }


                #region "Colour all panels to indicate active category."


                /// <summary>
                /// Recursively gives every child the parent's back colour and the form's fore
                /// colour; buttons get a flat gray border and are not descended into.
                /// </summary>
                private void SetPanelColor(Control parent)
                {
                    if (parent == null)
                        return;

                    foreach (Control item in parent.Controls)
                    {
                        item.ForeColor = ForeColor;
                        item.BackColor = parent.BackColor;
                        if (parent is not TextBox && item is Button button)
                        {
                            button.FlatStyle = FlatStyle.Flat;
                            button.FlatAppearance.BorderColor = Color.Gray;
                        }
                        else
                        {
                            SetPanelColor(item);
                        }
                    }

                }

                #endregion

                #endregion
                #region "Database"
                #region "Database Changed"

                private void RequestDeferredUpdate(DataBaseListener.DataBaseChangeEventArgs e)
                {
                    // Notices arrive from the database listener on other threads, so the pending
                    // list and the timer are only touched under _debounceLock.
                    lock (_debounceLock)
                    {
                        if (e.DataRows != null)
                            _pendingDataRows.AddRange(e.DataRows);

                                if (_refreshDebounceTimer == null)
                                {
                                    // The timer fires once after 1000 ms and never repeats; each
                                    // new notice pushes the single shot back by another 1000 ms,
                                    // so a burst of changes is handled once, a second after the
                                    // last notice arrives.
                                    _refreshDebounceTimer = new System.Threading.Timer(OnDebounceTimerTick, null, DebounceDelayMs, Timeout.Infinite);
                                }
                                else
                                {
                                    _refreshDebounceTimer.Change(DebounceDelayMs, Timeout.Infinite);
                                }
                            }
                        }
                        /// <summary>
                        /// Runs on a thread-pool thread; the batch is handed to the UI thread
                        /// because the processing touches controls.
                        /// </summary>
                        private void OnDebounceTimerTick(object state)
                        {
                            if (IsClosing || PluginContext.SQLType != SQLType.SQLite) return;

                            List<DataRow> rowsToProcess;
                            lock (_debounceLock)
                            {
                                // An empty batch means an earlier tick already took the rows, so
                                // there is nothing to do.
                                if (_pendingDataRows.Count == 0)
                                    return;

                                // Rows are copied and the list cleared under the lock so notices
                                // that arrive while the batch is processed go into the next batch
                                // instead of being lost or handled twice.
                                rowsToProcess = new List<DataRow>(_pendingDataRows);
                                _pendingDataRows.Clear();
                            }

                            this.InvokeIfNeeded(() => 
                            {
                                // Pending node moves are flushed before the batch is applied so
                                // the trees reflect those moves before categories and favourites
                                // are refreshed.
                                DeferredNodeMove.Flush();
                                ExecuteActualDbLogic(rowsToProcess);
                            });
                        }

                        private void ExecuteActualDbLogic(IEnumerable<DataRow> dataRows)
                        {
                            #region "Process Data Base Changes"
                            if (IsClosing || PluginContext.SQLType != SQLType.SQLite) return;
                            var deletedDirectories = new HashSet<long>();
                            var deletedIndexes = new HashSet<long>();
                            var deletedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            var deletedMaterials = new HashSet<long>();
                            HashSet<long> changedMaterials = [];
                            var updatedIndexes = new HashSet<long>();
                            var updatedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            var changedCategories = new HashSet<AssetCategory>();
                            bool affectsFavorites = false;
                            bool affectsCategories = false;
                            bool favoriteUpdate = false;
                            bool favoriteDeletedUpdate = false;
                            bool materialUpdate = false;
                            bool reloadBrowser = false;
                            // Whether rows carry a path is decided once from the first row's
                            // table; with no rows it is false and the cache move below is skipped.
                            bool hasPathColumn = dataRows.FirstOrDefault()?.Table.Columns.Contains(((int)Column.Path).ToString()) ?? false;
                            foreach (var row in dataRows)
                            {

                                // Rows whose table name does not parse as a known table are
                                // ignored.
                                if (!Enum.TryParse(row.Field<string>((int)Column.Tables), out Tables tableEnum))
                                    continue;

                                var state = (EntityState)row.Field<long>((int)Column.State);
                                var id = row.Field<long>((int)Column.Id);
                                var cat = row.Field<long?>((int)Column.Type);
                                var path = hasPathColumn ? row.Field<string>((int)Column.Path) : null;
                    switch (tableEnum)
                    {
                        
                        // Directories falls through into Categories: a deleted directory is only
                        // recorded for unstaging, any other added or modified directory or
                        // category row is treated as a category change.
                        case Tables.directory:
                            
                        case Tables.directorydata:
                            if (state == EntityState.Deleted && tableEnum == Tables.directory)
                            {
                                deletedDirectories.Add(id);
                                break;
                            }
                            if (state == EntityState.Added || state == EntityState.Updated)
                            {
                                // A row with a category type refreshes just that category; a row
                                // without one refreshes every category.
                                if (cat is not null)
                                {
                                    changedCategories.Add((AssetCategory)cat);
                                }
                                else
                                {
                                    affectsCategories = true;
                                }
                            }
                            break;

                        case Tables.file:
                            switch (state)
                            {
                                case EntityState.Deleted:
                                    deletedIndexes.Add(id);
                                    if (path != null) deletedFiles.Add(path);
                                    break;
                                // Adding and modifying an index both mark it updated, and either
                                // one later reloads the current list view.
                                case EntityState.Added:
                                    updatedIndexes.Add(id);
                                    if (path != null) updatedFiles.Add(path);
                                    favoriteUpdate = true;
                                    break;
                                case EntityState.Updated:
                                    updatedIndexes.Add(id);
                                    if (path != null) updatedFiles.Add(path);
                                    favoriteDeletedUpdate = true;
                                    break;
                            }
                            break;

                        case Tables.material:
                            // Every material row is recorded as changed whatever its state; only
                            // deletions and modifications have further effects.
                            changedMaterials.Add(id);
                            switch (state)
                            {
                                case EntityState.Added:
                                    break;
                                case EntityState.Deleted:
                                    deletedMaterials.Add(id);
                                    break;
                                case EntityState.Updated:
                                    materialUpdate = true;
                                    break;
                            }

                            break;
                        // Custom category rows are deliberately ignored, while any other unlisted
                        // table sets the browser reload flag.
                        case Tables.smartcategory:
                            break;
                        default:
                            reloadBrowser = true;
                            break;
                    }
                }

                // Update data JUST in case

                if (deletedDirectories.Count > 0)
                {
                    this.InvokeIfNeeded(() => UnStageDeleted(deletedDirectories, null));
                }
                if (deletedIndexes.Count > 0)
                {
                    // Deleted index entries are only removed from the view when the current list
                    // is showing favourites.
                    var shellListDeletedIndex = CurrentList as Manager.ShellControls.ShellListView;
                    if (shellListDeletedIndex != null && shellListDeletedIndex.CurrentNode is Manager.ShellControls.Favorites)
                    {
                        this.InvokeIfNeeded(() => UnStageDeleted(null, deletedIndexes));
                    }
                }
                if (deletedMaterials.Count > 0)
                {
                    var shellListDeletedMaterial = CurrentList as Manager.ShellControls.ShellListView;
                    // Deleted materials are only removed when the materials category is active and
                    // favourites are shown.
                    if (shellListDeletedMaterial != null
                        && CurrentCategory == AssetCategory.Materials
                        && shellListDeletedMaterial.CurrentNode is Manager.ShellControls.Favorites)
                    {
                        this.InvokeIfNeeded(() => DeleteFavoriteMaterialItems(deletedMaterials));
                    }
                }


                // A category row without a type wins over typed ones, so every category is
                // refreshed once rather than the listed ones.
                if (affectsCategories)
                {
                    foreach (var cat in CategoryInfoDictionary.Keys)
                    {
                        UpdateCategory(cat);
                    }
                }
                else
                {
                    foreach (var cat in changedCategories)
                    {
                        UpdateCategory(cat);
                    }
                }


                {



                    var currentView = CurrentList;
                    Manager.ShellControls.ShellListView shellList = currentView as Manager.ShellControls.ShellListView;
                    if (shellList != null)
                    {
                        // The list is reloaded once per batch, however many index or material rows
                        // changed.
                        if(favoriteUpdate || favoriteDeletedUpdate|| materialUpdate)
                        {
                            this.InvokeIfNeeded(() => shellList.Reload(true));
                        }
                    }
                }
                if (hasPathColumn)
                {
                    var targetPath = this.PluginContext.DataBase.GetOption(ApplicationOptions.CachePath);



                    // The cache is moved only when the configured cache path differs from the
                    // current one and sits on a fixed or mapped drive.
                    if (!AssetPath.IsPathEquals(targetPath, PluginPaths.Cache) && EnumExtensions.HasAnyEnum(targetPath.GetDriveType(), Drive.Type.Fixed, Drive.Type.Mapped))
                    {
                        if (Directory.Exists(targetPath) || DirectoryEx.CreateDirectory(targetPath, true))
                        {
                            var sourcePath = PluginPaths.Cache;
                            // The new cache path is set before the move; if that fails or the old
                            // folder is missing, nothing is moved.
                            if (!PluginContext.Paths.SetPathToCache(ref targetPath, true, true))
                            {
                                return;
                            }

                            if (!Directory.Exists(sourcePath))
                            {
                                return;
                            }

                            NameMapping[] dirMap =
                            [
                                new NameMapping(sourcePath, targetPath)
                            ];

                            var helper = new FileProcess(dirMap, FileProcess.Options.None);
                            // The move runs on its own thread so the UI is not blocked; it is a
                            // foreground thread so a closing application waits for the move to
                            // finish instead of cutting it off.
                            var task = new Thread(() =>
                            {
                                helper.MoveDirectory();
                            })
                            {
                                IsBackground = false,
                                Priority = ThreadPriority.BelowNormal
                            };
                            task.Start();
                        }
                    }
                }
                #endregion
            }

            private void DbListener_AiCategoriesChanged(object sender, DataBaseListener.AiCategoriesChangedEventArgs e)
            {
                // Events from a listener other than the current database's are ignored, for
                // example one left over after the database was switched.
                if (IsClosing || IsDisposed || sender != PluginContext.DataBase?.DbListener)
                    return;


                this.InvokeIfNeeded(() => 
                {
                    // The relations are applied only while the UI is idle; otherwise the UI is
                    // just returned to its ready state.
                    if (UI_State.GlobalState == UIState.Idle)
                    {
                        var ai = this.PluginContext.DataBase.GetAiRelations()?.RelationsData;
                        if (ai is not null && ai.Count > 0)
                        {
                            TreeSelect(ai);
                        }
                    }
                    else
                    {
                        SetUI_Ready(null);
                        IS_Busy = IsBusy;
                    }
                });
            }

            private void DbListener_DataBaseChanged(object sender, DataBaseListener.DataBaseChangeEventArgs e)
            {
                // Empty notices are dropped here so they never restart the debounce timer.
                if (IsClosing || PluginContext.SQLType != SQLType.SQLite || e.DataRows.Length == 0) return;
                RequestDeferredUpdate(e);
            }
            #endregion

        #endregion
        #region "Update UI"

        #region "Play Animation"

        /// <summary>
        /// Toggles the preview of a list item: clicking the playing item pauses it, clicking its
        /// paused item resumes it, and clicking another item stops the current preview and starts a
        /// new one.
        /// </summary>
        private void StartPlayAnimation(Manager.ShellControls.ItemControlEventArgs e)
        {
            if (e.ListItemControl == null || !e.ListItemControl.Visible)
                return;
            if (animator == null)
            {
                animator = new Prinotix.Forms.ImageAnimator();
                animator.UpdateFrame += Animator_UpdateFrame;
                animator.FramesPerSecond = 3.0;
            }
            // Pause: the frame handler is detached and pause is set so a second click on the same
            // item can resume from the current frame.
            if (e.ListItemControl.Checked && renderItem == e.ListItemControl)
            {
                if (render3D != null)
                    render3D.RenderFrame -= Render3D_RenderFrame;
                pause = true;
                _mediaPlayer?.Pause();
                renderItem.Checked = false;
                animator.Stop();
                return;
            }
            else if (renderItem != null && renderItem.Checked && renderItem != e.ListItemControl)
            {
                if (render3D != null)
                {
                    render3D.RenderFrame -= Render3D_RenderFrame;
                    render3D.Stop();
                }
                pause = false;
                _mediaPlayer?.Pause();
                renderItem.Checked = false;
                animator.Stop();
            }
            animator.Type = Prinotix.Forms.ImageAnimator.AnimationType.Forward;
            // Resume happens only for the item that was paused and is still the animator's target.
            if (pause && renderItem != null && !renderItem.Checked && animator.Target == renderItem.Parent && renderItem == e.ListItemControl && e.Item.ListView != null)
            {
                if (render3D != null)
                {
                    render3D.RenderFrame -= Render3D_RenderFrame;
                    // The handler is removed before adding so it is never attached twice.
                    render3D.RenderFrame += Render3D_RenderFrame;
                }
                renderItem.Checked = true;
                animator.Start(animator.CurrentFrame);
                _mediaPlayer?.Play();
                return;
            }
            pause = false;
            // Target and file are set before any loading so background loaders can detect that the
            // selection changed and stop adding frames.
            animator.Target = e.Item;
            animator.File = e.Item.Name;

            animator.Stop();
            e.ListItemControl.Checked = true;
            renderItem = e.ListItemControl;
            List<Image> images = null;
            if (e.Item.Name.EndsIgnoreCase(".gif"))
            {
                try
                {
                    if (e.Item.ListView != null && e.Item.ListView.IsHandleCreated)
                    {
                        e.Item.ListView.InvokeIfNeeded(() =>
                        {

                            animator?.AddImage(Image.FromFile(e.Item.Name), true, false);
                            if (renderItem != null && renderItem.Checked)
                            {
                                animator?.Start(0);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }


            }
            else if (e.Item.Name.EndsIgnoreCase(".ifl"))
            {
                try
                {
                    if (e.Item.ListView != null && e.Item.ListView.IsHandleCreated)
                    {
                        e.Item.ListView.InvokeIfNeeded(() =>
                        {

                            // The image-list loader thread is created once; later items just wake
                            // it up.
                            if (_threadAnimateImagesRender == null)
                            {
                                InitAnimateImageThread();
                            }
                            else
                            {
                                _waitHandleImage?.Set();
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }
            else if (Prinotix.Drawing.Thumbnail.Formats.IsMediaFormat(e.Item.Name))
            {
                animator.Clear();
                if (MediaPlayer.IsInstalled)
                {
                    MediaPlayer mediaPlayer = new MediaPlayer();
                    const int FPS = 50;
                    int totalFrames;
                    images = mediaPlayer.GetKeyFramesFromVideo(e.Item.Name, new Size(512, 512), out totalFrames, FPS);
                    // A media file with fewer than two frames but with audio is played as sound
                    // through a shared player.
                    if (totalFrames < 2 && mediaPlayer.HasAudio)
                    {
                        _mediaPlayer ??= new MediaPlayer
                        {
                            Volume = 50
                        };
                        _mediaPlayer.OpenMedia(e.Item.Name);
                        _mediaPlayer.Play();
                    }

                    mediaPlayer.Dispose();
                }
                else
                {
                    animator.FramesPerSecond = 2.5;
                    images = ExplorerPanel.RenderMaxBitmap.Render(e.Item, e.Item.Name, 256, FILTER_RESTORE_SCROLL_MIN_POS, 10).ToList();
                }
            }

            else if (e.Item.Name.EndsIgnoreCase(".bvh"))
            {
                try
                {
                    if (e.Item.ListView != null && e.Item.ListView.IsHandleCreated)
                    {
                        e.Item.ListView.InvokeIfNeeded(() =>
                        {

                            if (_thread3DFormatRender == null)
                            {
                                InitRenderThread();

                            }
                            else
                            {
                                _waitHandle?.Set();
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }
            else if (e.Item.Name.EndsIgnoreCase(".rpc"))
            {
                images = Prinotix.Drawing.Thumbnail.GetRPCAnimation(e.Item.Name, new Size(512, 512), 75, out var frameCount);
                // Frame rate scales inversely with frame count and is capped at 15; for example 75
                // frames give 250 but are capped at 15, and 2000 frames give about 9.4; the
                // minimum is 1.
                double FPS = frameCount > 0 ? Math.Min((75 / (double)frameCount) * 250, 15) : 1;
                if (FPS < 1 || frameCount == 1)
                    FPS = 1;
                animator.FramesPerSecond = FPS;
            }
            else if (e.Item.Name.EndsIgnoreCase(".bip"))
            {
                animator.FramesPerSecond = 3;
                images = Prinotix.Drawing.Thumbnail.GetBipAnimation(e.Item.Name, new Size(256, 256));
            }

            // Frames are added only when the item that asked for them is still the animator's
            // target and still in a list, so results for an item the user moved away from are
            // dropped.
            if (images != null
                && images.Count > 0
                && animator != null
                && renderItem != null
                && renderItem.Parent != null
                && renderItem.Parent == animator.Target
                && renderItem.Parent.ListView != null)
            {
                animator.AddImages(images, true, false);
                if (renderItem.Checked)
                    animator.Start(0);
            }
        }


        private void InitAnimateImageThread()
        {
            if (_threadAnimateImagesRender != null)
                return;

                var thread = new Thread(new ThreadStart(RenderAnimatedImage))
                {
                    IsBackground = true
                };
                thread.SetApartmentState(ApartmentState.STA);
                // The field is set only if still null, so a concurrent call that lost the race
                // would not replace the started thread.
                Interlocked.CompareExchange(ref _threadAnimateImagesRender, thread, null);
                _threadAnimateImagesRender.Start();
            }
            /// <summary>
            /// Loader loop: each pass loads frames for the current item, then waits until the
            /// target changes and the wait handle is signalled.
            /// </summary>
            private void RenderAnimatedImage()
            {
                while (!Disposing && !IsDisposed && !IsClosing)
                {
                    var target = renderItem?.Parent; 

                    animator?.Stop();
                    animator?.Clear();

                    if (target is not ListItemWithControls item || animator is null)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    try
                    {
                        
                        animator.FramesPerSecond = 1.5;
                        var iflFileName = item.Name;
                        var iflFiles = GetValidFiles(iflFileName);
                        int frameCount = 0;

                        try
                        {
                            foreach (var file in iflFiles)
                            {
                                // Loading stops as soon as the animator is switched to another
                                // file.
                                if (animator.File != iflFileName)
                                    break;

                                if (!File.Exists(file))
                                {
                                    // Missing frames are shown as a placeholder so frame positions
                                    // stay aligned.
                                    animator?.AddImage(ResourceImages.Missing_File, false, false);
                                    continue;
                                }

                                var serverCacheFileName = Dependents.GetThumbCacheFileName( file, out var isServer);
                                if (isServer && !AssetFile.Exists(serverCacheFileName))
                                {
                                    // When the server cache thumbnail does not exist, the frame
                                    // file itself is used.
                                    serverCacheFileName = file;
                                }
                                var autoName = string.Empty;
                                var size = new Size(512, 512);
                                var bmp = ThumbnailsRender.GetThumbnail(serverCacheFileName, size, ref autoName);
                                if (animator.File == iflFileName)
                                {
                                    animator?.AddImage(bmp, false, false);
                                    // Playback starts once ten frames are loaded, so long
                                    // sequences start before loading finishes; the rest keep being
                                    // appended.
                                    if (frameCount == 10)
                                    {
                                        if (item ==  animator?.Target)
                                        {
                                            if (item?.ListView != null)
                                            {
                                                if (animator.File == iflFileName && renderItem != null && renderItem.Checked)
                                                {
                                                    animator.Start(0);
                                                }
                                            }
                                        }
                                    }

                                }

                                frameCount++;
                            }
                        }
                        catch { }


                        // Playback is started again after loading, covering sequences shorter than
                        // ten frames.
                        if (item == animator?.Target)
                        {
                            if (item?.ListView != null)
                            {
                                if (animator.File == iflFileName && renderItem != null && renderItem.Checked)
                                {
                                    animator.Start(0);
                                }
                            }

                        }
                    }
                    catch
                    {
                    }

                    // The loop waits until the user selects a different item before waiting on the
                    // handle.
                    while (animator != null && item == animator.Target)
                    {
                        Thread.Sleep(100);
                    }

                    _waitHandleImage?.WaitOne();
                    if (animator != null)
                    {
                        _waitHandleImage?.Reset();
                    }
                    
                }
                
                // Frame files that do not exist are searched for in the asset database and matched
                // by file name; files still not found are kept as they are.
                List<string> GetValidFiles(string iflFileName)
                {
                    var files = IflFileManager.GetFrameFiles(iflFileName);

                    var missingAssets = new List<string>();
                    var existAssets = new Dictionary<string, string>();

                    foreach (var file in files)
                    {
                        if (File.Exists(file))
                        {
                            existAssets[Path.GetFileName(file)] = file;
                        }
                        else
                        {
                            missingAssets.Add(file);
                        }
                    }

                    var searchResults = MaxScript.OnSearchDataBaseAssets(
                        [.. missingAssets]);

                    foreach (var result in searchResults)
                    {
                        var fileName = Path.GetFileName(result);
                        existAssets[fileName] = result;
                    }

                    return [.. files.Select(file => existAssets.TryGetValue(Path.GetFileName(file), out var existingFile) ? existingFile : file)];
                }
            }

            private void InitRenderThread()
        {
            if (_thread3DFormatRender != null)
                return;
            bool gotLock = false;
            try
            {
                // A check is done outside the lock for speed and again inside it, so only one
                // render thread is ever created.
                Monitor.Enter(_lockObject, ref gotLock);

                // Ensure only ONE thread can pass this point
                if (_thread3DFormatRender != null) return;

                var thread = new Thread(new ThreadStart(RenderModel))
                {
                    IsBackground = true
                };
                thread.SetApartmentState(ApartmentState.STA);

                // Assign only AFTER configuration is done
                _thread3DFormatRender = thread;
                _thread3DFormatRender.Start();
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(_lockObject);
            }
        }

        #endregion

        #endregion

    }
    #endregion



}
