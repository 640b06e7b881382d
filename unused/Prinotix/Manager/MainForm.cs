/*
 * Connects list views, tree views and the shared color theme to the form's status bar, tooltips,
 * sorting, keyboard shortcuts and preview animation. Selection and item-change handlers total
 * shell size properties and write the result to the status label or StatusPanelSize. The cache
 * start and complete handlers switch that panel's display style and redraw the visible rows.
 * Clicking an item's action control drives one shared ImageAnimator, whose frames come back
 * through Animator_UpdateFrame as item thumbnails. The UseDarkTheme setter recolors the form, its
 * menus and a panel list built on first use, and InitCategoryInfo builds the category tree views
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Resources.Properties;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Forms.Extensions;
using Prinotix.Utilities;
using Prinotix.Forms.VisualStyles;
using JetBrains.Annotations;
using Prinotix.Classes.Extensions;
using Control = System.Windows.Forms.Control;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Prinotix.Manager
{

    // Main window and content view
    public sealed partial class MainForm : MainFormBase
    {
        // List view Event Handlers

        ///<summary>Update status label</summary>
        ///<param name="sender">sender object, must be listview.</param>
        ///<param name="e">EventArgs.</param>
        private void ListView_SelectionComplete(object sender, EventArgs e)
        {
            // Stays empty when nothing is selected, so a zero count clears the status label.
            string line = string.Empty;

            // The direct cast throws if the sender is not a ListViewBase, so this handler must
            // only be attached to such lists.
            ListViewBase lv = (ListViewBase)sender;

            if (lv.SelectedIndices.Count == 1)
            {
                // With one item selected, the label is that item's own status description.
                line = ItemDescription.GetStatusLabel((ListItemBase)lv.GetSelectedItem(0));
            }
            else if (lv.SelectedIndices.Count > 1)
            {
                // This can be empty when every selected item is a material or has no size, and
                // then the label shows only the count.
                string size = GetSelectionItemSize(lv);

                // The size text carries its own prefix, so it is appended straight after the
                // count.
                line = $"{lv.SelectedIndices.Count}选择的项目{size}";
            }

            UpdateStatusLabel(line);
        }

        ///<summary>Update tooltip message.</summary>
        ///<param name="sender">sender object, must be ShellListViewS.</param>
        ///<param name="e">ListViewItemMouseHoverEventArgs.</param>
        private void ListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            // A tooltip that is already set is kept, so the description is built only on the first
            // hover over each item.
            if (!string.IsNullOrEmpty(e.Item.ToolTipText))
                return;
            var tooltip = ItemDescription.GetTooltip((ListItemBase)e.Item);

            // The as-cast yields null for other list types, and those get the plain description.
            var slv = sender as ShellListView;
            if (slv != null)
            {
                // With no current node or a Favorites node, the directory of the item's Name is
                // put on its own line above the description.
                if (slv.CurrentNode == null || slv.CurrentNode is Favorites)
                    tooltip = AssetPath.GetDirectoryName(e.Item.Name) + "\n" + tooltip;
            }
            // Storing the text here makes later hovers return at the first check.
            e.Item.ToolTipText = tooltip;
        }


        ///<summary>Update format title and status bar when num of items in the current folder changed, and initliaze item's dependent dictionary.</summary>
        private void ListView_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // A null or empty batch returns before the title or the size panel is touched.
            if (e.Items == null || e.Items.Length == 0)
                return;

            // The title is refreshed for every non-empty change, including removals.
            UpdateFormTitle();
            var lv = (ListViewBase)sender;

            // Initialize dependent files
            if (e.Type != System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // Removed items are skipped, and dependent files are set up only for items that
                // arrive in or stay in the list.
                foreach (var item in e.Items)
                    ((ListItemBase)item).InitDependentFiles(lv);
            }

            // Update selection items size
            if (lv.Equals(ExplorerFilesList))
                StatusPanelSize.Text = FormatItemsSize(ExplorerFilesList);
        }

        ///<summary>Calculated file sizes for listview</summary>
        ///<returns>size string.</returns>
        private static string GetSelectionItemSize(ListView list)
        {
            // An unsigned 64-bit total holds large file sizes without going negative.
            ulong size = 0;
            foreach (int index in list.SelectedIndices)
            {
                var lvitem = ((ListItemBase)list.Items[index]);
                // Items whose dependent asset type includes the Materials flag add nothing, and
                // items with no Shell or no size value add 0.
                if (!lvitem.DependentFiles.AssetType.HasFlag(AssetType.Materials))
                    size += lvitem.Shell?.Properties.System.Size.Value ?? 0;
            }
            // For example, selected files of 1000 and 2000 bytes give the prefix plus
            // FormatSize(3000). A zero total returns an empty string, so the caller shows only the
            // count.
            return size > 0 ? "大小: " + Strings.FormatSize(size) : string.Empty;
        }
        /// <summary>
        /// Totals every item in the list, not just the selection. The result feeds StatusPanelSize
        /// when the explorer list changes.
        /// </summary>
        private static string FormatItemsSize([NotNull] ShellListView listView)
        {
            // Returns empty for a missing, disposed or empty list and for scene material folders,
            // where no size is shown.
            if (listView == null || listView.IsDisposed || listView.Items.Count == 0 || listView.CurrentNode is SceneMaterialFolder)
                return string.Empty;

            ulong size = 0;
            // Under a MaterialLibrary node, the current folder's own size is used instead of
            // summing the items. A null CurrentFolder leaves the total at 0.
            if (listView.CurrentNode is MaterialLibrary)
            {
                if (listView.CurrentFolder != null)
                    size = listView.CurrentFolder.Properties.System.Size.Value ?? 0;
            }
            else
            {
                // Otherwise the size of every item with a shell object is summed, and shell-less
                // items are skipped.
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    var item = (ListItemBase)listView.Items[i];
                    if (item.Shell == null) continue;
                    size += item.Shell.Properties.System.Size.Value ?? 0;
                }
            }
            // A zero total gives an empty panel rather than a formatted zero.
            return size != 0 ? Strings.FormatSize(size) : string.Empty;
        }

        ///<summary>Execute after LoadItemsRange completion.</summary>
        /// <remarks>1. Set statusbar DisplayStyle = Text.</remarks>
        private void ListView_CacheComplete(object sender, EventArgs e)
        {
            // The as-cast gives null for a non-list sender, and the guard below handles that.
            var list = sender as ListViewBase;

            // Invoke below needs a live window handle, so a disposed list, a list being disposed
            // or a list with no handle stops here.
            if (list is null || list.IsDisposed || list.Disposing || !list.IsHandleCreated)
                return;
            // This undoes the ImageAndText style set by ListView_CacheStart, even when the list is
            // hidden.
            StatusPanelSize.DisplayStyle = ToolStripItemDisplayStyle.Text;

            if (!list.Visible)
                return;

            // Invoke runs the delegate on the list's UI thread and waits for it to finish.
            list.Invoke(new MethodInvoker(() =>
            {
                var items = list.GetVisibleItems();
                if (items.Count > 0)
                {
                    try
                    {
                        // Sorting makes the first and last entries bound the visible range. For
                        // example, visible indices 12, 10 and 11 become 10..12, which gives
                        // RedrawItems(10, 12, false).
                        var indices = items.Select(itm => itm.Index).ToList();
                        indices.Sort();
                        // The check below keeps the redraw range inside the current item count.
                        int maxSelectedIndex = indices.Last();

                        // Update only the visible listview items to show resourse icon
                        if (list.Items.Count > maxSelectedIndex)
                            list.RedrawItems(indices[0], maxSelectedIndex, false);
                    }
                    catch { }
                }
            }));
        }


        ///<summary>Listview sub control Event Handlers</summary>
        ///<param name="sender">sender object.</param>
        ///<param name="e">Event arg is ItemControlEventArgs</param>
        private void ListView_ItemSubcontrolClick(object sender, ItemControlEventArgs e)
        {
            // Clicks that carry no item are ignored.
            if (e.Item == null) return;

            // Image and List controls take none of the branches below, so clicking them does
            // nothing here.
            if (!e.ListItemControl.Type.HasAnyFlag(ItemControlType.Image | ItemControlType.List))
            {
                // A Link control opens the IES render form using the brightness, distance, zoom,
                // exposure and Kelvin values from the ini settings.
                if (e.ListItemControl.Type.HasAnyFlag(ItemControlType.Link))
                {
                    var frm = new IesRenderForm(e.Item.Name, CommonProperties.IniSetting.Brightness,
                        CommonProperties.IniSetting.Distance, CommonProperties.IniSetting.Zoom, CommonProperties.IniSetting.Exposive, CommonProperties.IniSetting.Kelvin);
                    // The form is shown modeless, with this form as its owner.
                    frm.Show(this);
                }
                else if (e.ListItemControl.Type == ItemControlType.Action)
                {
                    // Only a control whose type is exactly Action starts or stops the animation.
                    StartPlayBipBvh(e);
                }
                else if (!e.ListItemControl.Type.HasAnyFlag(ItemControlType.TrackBar | ItemControlType.TextBox | ItemControlType.ComboBox))
                {
                    // TrackBar, TextBox and ComboBox controls are passed over, and any other type
                    // reaching this point throws.
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The clip length is frameDuratation times totalFramesCount, in seconds. A clip shorter
        /// than 1 second returns 0, so the caller keeps its current rate. For example, 200 frames
        /// with 0.0333 s per frame and 300 total frames give 9.99 s, floor(20.02) = 20, and 20 ×
        /// 1.25 = 25 fps.
        /// </summary>
        private static double GetBvhFramesPerSecond(int numFrames, double frameDuratation, int totalFramesCount)
        {
            const double opt = 1.25; // fps limit
            double duration = frameDuratation * totalFramesCount;
            if (duration < 1)
                return 0;
            // The rate is floored to a whole number and then scaled by opt, so results are
            // multiples of 1.25.
            double fps = Math.Floor(Math.Abs(numFrames / duration)) * opt;
            // A sub-1 rate, for example 5 frames over 10 s giving floor(0.5) = 0, falls back to 10
            // fps when there are more than 10 total frames, and otherwise to 1 fps.
            if (fps < 1)
                fps = totalFramesCount > 10 ? 10 : 1;
            return fps;
        }

        private void StartPlayBipBvh(ItemControlEventArgs e)
        {
            // The animator is created and subscribed once and then reused, so the UpdateFrame
            // handler is never attached twice. Its starting rate is 3 fps.
            if (animator == null)
            {
                animator = new ImageAnimator();
                animator.UpdateFrame += Animator_UpdateFrame;
                animator.FramesPerSecond = 3;
            }
            else
            {
                // Any running playback is stopped before the toggle logic below.
                animator.Stop();
            }
            // Clicking a button that is already checked works as a stop: the button is unchecked
            // and no new playback starts.
            if (e.ListItemControl.Checked)
            {
                animator.Stop();
                e.ListItemControl.Checked = false;
                return;
            }

            // Set selected item button color
            if (animator.Target is ListItemBase target)
            {
                // The previous target's Action button is unchecked, so only the item now playing
                // shows a checked button.
                var bt = target.ItemControls.FirstOrDefault(itm => itm.Type == ItemControlType.Action);
                if (bt != null)
                    bt.Checked = false;
            }

            // The target must be set before frames arrive, because Animator_UpdateFrame draws into
            // e.Target.
            animator.Target = e.Item;
            e.ListItemControl.Checked = true;

            List<System.Drawing.Image> images = null;
            // BVH files are sampled with a variable frame rate, and all other files are treated as
            // BIP at a fixed 3 fps.
            if (e.Item.Name.EndsIgnoreCase(".bvh", true))
            {
                try
                {
                    if (e.Item.ListView != null && e.Item.ListView.IsHandleCreated)
                    {
                        // Loading happens only when the item's list exists and has a handle.
                        // Otherwise images stays null and playback does not start.
                        e.Item.ListView.InvokeIfNeeded(() =>
                        {
                            // 200 is passed by ref as the requested sample count. The value that
                            // comes back, together with the frame duration and the total frame
                            // count, sets the rate.
                            var numFrames = 200;
                            images = Drawing.Thumbnail.GetBvhAnimation(e.Item.Name, new System.Drawing.Size(256, 256), ref numFrames,
                                out var frameDuratation, out var totalFramesCount);

                            // A result of 0 keeps the animator's previous rate.
                            var fps = GetBvhFramesPerSecond(numFrames, frameDuratation, totalFramesCount);
                            if (fps > 0)
                                animator.FramesPerSecond = fps;
                        });
                    }
                }
                catch (Drawing.BvhException ex)
                {
                    // Failures are logged, BVH errors with their file name and error enum value.
                    // images stays null, so nothing plays, but the button stays checked.
                    Logging.Instance.Error(ex, $"文件:{ex.FileName} 错误代码:{ex.EnumValue} 信息:{ex.Message}");
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }
            else
            {
                // The rate is reset here because an earlier BVH clip may have changed it.
                animator.FramesPerSecond = 3;
                images = Drawing.Thumbnail.GetBipAnimation(e.Item.Name, new System.Drawing.Size(256, 256));
            }

            // A null or empty frame list leaves the animator stopped.
            if (images != null && images.Count > 0)
            {
                animator.AddImages(images);
                animator.Start();
            }
        }

        /// <summary>
        /// Runs for every animator frame and copies the frame into the target item's thumbnail.
        /// </summary>
        private void Animator_UpdateFrame(object sender, Prinotix.Forms.ImageAnimator.ImageAnimatorEventArgs e)
        {
            // Frames that arrive while the form is closing, or before an animator exists, are
            // dropped.
            if (Disposing || IsDisposed || animator is null)
                return;

            // The item is updated only while it is still in ExplorerFilesList and the list is not
            // in Details view.
            if (e.Target is ListItemBase lb && lb.ListView != null && ExplorerFilesList != null &&
                ExplorerFilesList.View != ListViewType.Details && ExplorerFilesList.Items.Contains(lb))
            {
                // Items that are fully or partly inside the client area are updated, and items
                // scrolled out of view are skipped.
                if (ExplorerFilesList.ClientRectangle.Contains(lb.Bounds) || ExplorerFilesList.ClientRectangle.IntersectsWith(lb.Bounds))
                {
                    // A new Bitmap is made from each frame, so the thumbnail holds its own copy
                    // instead of the animator's image.
                    lb.Thumbnail = new System.Drawing.Bitmap(e.Image);
                    lb.Invalidate();
                }
            }
        }

        ///<summary>Execute before LoadItemsRange starts.</summary>
        /// <remarks>1. Set statusbar DisplayStyle = ImageAndText.</remarks>
        private void ListView_CacheStart(object sender, EventArgs e)
        {
            // Shows the panel's image while items load, until ListView_CacheComplete switches it
            // back to text.
            StatusPanelSize.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        }

        ///<summary>Sort Explorer or Asset list view.</summary>
        private void ListViewColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The clicked column comes from CurrentList, whichever list raised the event.
            var clm = (ListViewColumn)CurrentList.Columns[e.Column];

            SortOrder s;
            // Clicking the current sort column again flips the order: Descending becomes
            // Ascending, and Ascending or None becomes Descending.
            if (CurrentList.SortColumn != null && CurrentList.SortColumn == clm)
            {
                s = CurrentList.Sorting == SortOrder.Descending ? SortOrder.Ascending : SortOrder.Descending;
            }
            else
            {
                // A newly clicked column keeps the list's current direction.
                s = CurrentList.Sorting;
            }

            // A list with no order yet sorts ascending.
            if (s == SortOrder.None)
                s = SortOrder.Ascending;

            // Sorting is delegated to the list using the chosen column and direction.
            CurrentList.SortByColumn(clm, s);
        }
        ///<summary>Restore status label when drag leave in the explorer listview.</summary>
        private void ExplorerFilesList_DragLeave(object sender, EventArgs e)
        {
            //Update statusbar
            if (CurrentTreeView != null && CurrentTreeView.Type != TreeViewType.SceneMaterial)
                StatusLabel.Text = "按住Shift键可以使用标准的拖&放方法";
        }

        ///<summary> Handle F5, F3 and F7 keyup.</summary>
        /// <param name="sender">sender object, must be listview or treeview.</param>
        /// <param name="e">the KeyUp Event arg, use KeyData.</param>
        /// <remarks> 
        ///       1. Handle BackSpace explorer back  <br/>
        ///       2. Ctrl+A: Select All, Ctrl+I: Invert Selection, context menu shortcuts, +/-: Thumbnail size, F3: Resolve paths,
        ///          F5: Refresh, F7: Place Objects(Project Mgr only), F10, F11, F12: View style
        /// </remarks>
        private void ControlKeyUp(object sender, KeyEventArgs e)
        {
            //Controls that owned "LabelEdit = false" can't rename if press F2
            if (sender is ListView list && list.LabelEdit)
                return;

            // Disable delete key for shell listview
            if (e.KeyData == Keys.Delete && sender is ShellListView && CommonProperties.IniSetting.FilePathFinder.DisableDeleteKey)
                return;

            // KeyCode plus the Control flag is tested, so Ctrl+A still matches when other
            // modifiers are also held.
            if (e.KeyCode == Keys.A && e.Control)
            {
                // Select All
                CurrentList.BeginUpdateRefresh();
                // The native select-all sits between BeginUpdateRefresh and EndUpdateRefresh,
                // which wrap both bulk selection paths.
                NativeMethods.SelectAllItems(CurrentList);
                CurrentList.EndUpdateRefresh();
            }
            else if (e.KeyCode == Keys.I && e.Control)
            {
                // Invert Selection
                CurrentList.BeginUpdateRefresh();
                // The old selection is copied into a hash set before clearing, so each index
                // lookup in the loop is constant time.
                var selectedIndices = CurrentList.SelectedIndices.Cast<int>().ToList();
                var deselectedIndices = new HashSet<int>(selectedIndices);
                selectedIndices.Clear();
                CurrentList.SelectedIndices.Clear();
                // Every index that was not selected before gets its state set through
                // NativeMethods. For example, 5 items with {1, 3} selected end with 0, 2 and 4
                // selected.
                for (var i = 0; i < CurrentList.Items.Count; i++)
                {
                    if (!deselectedIndices.Contains(i))
                        NativeMethods.SetItemState(CurrentList, i, 2, 2);
                }
                deselectedIndices.Clear();
                CurrentList.EndUpdateRefresh();
            }
            else
            {
                bool handled = false;
                // Context menu shortcuts are checked only when the key came from CurrentList. The
                // first menu item whose ShortcutKeys equals KeyData runs its command.
                if (sender.Equals(CurrentList))
                {
                    // Can't use Ctrl+I
                    foreach (ToolStripItem menuItem in CurrentList.ContextMenuStrip.Items)
                    {
                        var item = menuItem as ToolStripMenuItemWithCommand;
                        if (item != null && e.KeyData == item.ShortcutKeys)
                        {
                            item.Command.Execute();
                            e.Handled = true;
                            handled = true;
                            break;
                        }
                    }
                }
                // A key consumed by a menu command skips the function-key switch.
                if (handled)
                    return;

                // KeyData includes modifiers, so Ctrl+F5, for example, matches none of these
                // cases.
                switch (e.KeyData)
                {
                    case Keys.Back:
                        // Backspace from the tree or the explorer list goes up a level. It selects
                        // the parent tree node when there is one, and otherwise navigates the list
                        // to the parent of its shell folder.
                        if (sender.Equals(CurrentTreeView) || sender.Equals(ExplorerFilesList))
                        {
                            e.Handled = true;
                            if (ExplorerFilesList != null && CurrentTreeView != null && ExplorerFilesList.CurrentNode != null)
                            {
                                if (ExplorerFilesList.CurrentNode.Parent != null)
                                {
                                    CurrentTreeView.SelectedNode = ExplorerFilesList.CurrentNode.Parent;
                                }
                                else if (ExplorerFilesList.CurrentFolder != null && ExplorerFilesList.CurrentFolder.Parent != null)
                                {
                                    ExplorerFilesList.Navigate(new SystemFolder(ExplorerFilesList.CurrentFolder.Parent));
                                }
                            }
                        }
                        break;
                    case Keys.Add:
                    case Keys.Oemplus:
                    {
                        e.Handled = true;
                        // Steps the thumbnail size by 10. A step past Maximum returns without
                        // changing the slider, but the key is already marked handled.
                        int newValue = ImageSizeSlider.Value + 10;
                        if (newValue > ImageSizeSlider.Maximum)
                            return;
                        ImageSizeSlider.Value = newValue;
                        break;
                    }
                    case Keys.Subtract:
                    case Keys.OemMinus:
                    {
                        e.Handled = true;
                        // Same 10-point step downward, bounded by Minimum.
                        int newValue = ImageSizeSlider.Value - 10;
                        if (newValue < ImageSizeSlider.Minimum)
                            return;
                        ImageSizeSlider.Value = newValue;
                        break;
                    }
                    case Keys.F3:
                        e.Handled = true;
                        // A null command from the manager makes F3 do nothing.
                        CommandManager.GetCommand(Plugin, CommandNames.ResolvePaths)?.Execute();
                        break;
                    case Keys.F5:
                        // F5 is handled here only when it comes from the tree view. Other senders
                        // fall through unhandled.
                        if (sender.Equals(CurrentTreeView))
                        {
                            e.Handled = true;
                            CommandManager.GetCommand(Plugin, CommandNames.RefreshTreeView)?.Execute();
                        }
                        break;
                    case Keys.F7:
                        // Place Objects dialog box project mgr only
                        if (Product.IsProjectManager(Plugin) || Plugin == Product.Plugin.Maya)
                        {
                            // The dialog script file is started first, and then the show call runs
                            // with its settings path.
                            MaxScript.OnStartScriptFile(AssetPath.Combine(CommonProperties.Paths.Root, "PlaceObjectsDialog.mse"), Plugin, true);
                            // The dialog's settings file sits in the same directory as the main
                            // ini file.
                            string placeDlgSettingsPath = Path.Combine(Path.GetDirectoryName(CommonProperties.Paths.IniFile), "ObjectPlace.ini");
                            MaxScript.OnExecuteMaxScript($"PrinotixPlaceDialog.Show #() \"{MaxScript.GetSafePath(placeDlgSettingsPath)}\";", Product.Plugin.None, true);
                        }
                        else
                        {
                            e.Handled = true;
                        }
                        break;
                    case Keys.F10:
                    case Keys.F11:
                    case Keys.F12:
                        // In the database plugin, view style keys are swallowed without changing
                        // the view.
                        if (Plugin == Product.Plugin.DataBase)
                        {
                            e.Handled = true;
                            break;
                        }
                        // Only the first view style menu item whose shortcut equals the key is
                        // clicked.
                        foreach (ToolStripMenuItem item in ViewStyleButtons.Cast<ToolStripMenuItem>().Where(item => item.ShortcutKeys == e.KeyData))
                        {
                            this.ViewItemItemClicked(sender, new ToolStripItemClickedEventArgs(item));
                            e.Handled = true;
                            break;
                        }
                        break;
                }
            }
        }

        ///<summary>Handle theme changed event and set colors to whole controls</summary>
        private void ColorTheme_ThemeChanged(object sender, EventArgs e) { UseDarkTheme = ColorTheme.UseDarkTheme; }

        /// <summary>
        /// Gets or sets a value indicating whether the Dark Theme is used.
        /// </summary>
        /// <value><c>true</c> if use dark theme; otherwise, <c>false</c>.</value>
        public override bool UseDarkTheme
        {
            // The value is read from the shared ColorTheme, not from a field, so the getter tracks
            // whatever that object holds.
            get => ColorTheme.UseDarkTheme;
            set
            {
                // Detaching first stops OnThemeChanged below from calling ColorTheme_ThemeChanged,
                // which would set this property again. The handler is attached once more at the
                // end, so there is never more than one subscription.
                ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;

                bool suspended = false;
                // Drawing is suspended only for a visible, loaded form. The flag makes the resume
                // below match the suspend.
                if (Visible && !BeforeLoad)
                {
                    this.SuspendDrawing();
                    suspended = true;
                }

                // Set theme color
                ColorTheme.UseDarkTheme = value;
                // The shared flag is set before SetColor, so the recoloring uses the new theme.
                ColorTheme.SetColor(this);

                // Context menus
                ColorTheme.UpdateContextMenuColor(ToolsMenu.DropDown);
                if (AssetFilesList != null)
                    ColorTheme.UpdateContextMenuColor(AssetFilesList.ContextMenuStrip);
                ColorTheme.UpdateContextMenuColor(CustomizeMenu.DropDown);

                // Custom coloring

                if (_centerGrayPanels == null)
                {
                    //Left bottom panel
                    _centerGrayPanels = new List<Control>();
                    // The panel list is collected on the first call and reused on every later
                    // theme change.
                    _centerGrayPanels.AddRange(ExplorerPanel.OptionPanels);
                    _centerGrayPanels.AddRange(ExplorerPanel.BottomPanel.Controls.Cast<Control>());
                    _centerGrayPanels.Add(ExplorerUtilityToolStrip);
                    //Center bottom panel
                    _centerGrayPanels.AddRange(AssetTabPage.BottomPanels);
                    _centerGrayPanels.Add(AssetTabPage.AssetToolsStrip);
                }

                // Dark mode paints these panels with ThemeColors.DarkColorPanel, and light mode
                // uses the form's own BackColor.
                var dkColor = value ? ThemeColors.DarkColorPanel : BackColor;
                foreach (var ctl in _centerGrayPanels)
                {
                    ctl.ForeColor = ForeColor;
                    ctl.BackColor = dkColor;
                    // Each panel's children are then recolored recursively to match the panel.
                    SetPanelColor(ctl);
                }
                ExplorerPanel.BottomPanel.BackColor = dkColor;

                ExplorerUtilityToolStrip.ExplorerMenuStrip.ForeColor = ForeColor;
                ExplorerUtilityToolStrip.ExplorerMenuStrip.BackColor = dkColor;
                ColorTheme.UpdateContextMenuColor(ExplorerUtilityToolStrip.ExplorerMenuStrip);

                AssetTabPage.AssetToolsStrip.Renderer = ColorTheme.GetToolStripRenderer();
                foreach (ToolStripItem itm in AssetTabPage.AssetToolsStrip.Items)
                {
                    itm.BackColor = dkColor;

                    var menuItem = itm as ToolStripDropDownItem;
                    if (menuItem?.DropDown != null)
                        menuItem.DropDown.Renderer = AssetTabPage.AssetToolsStrip.Renderer;
                }

                // Other ThemeChanged listeners are notified, while this form's handler is still
                // detached.
                ColorTheme.OnThemeChanged(this, EventArgs.Empty);

                // Status bar
                foreach (object obj in BottomStatusStrip.Items)
                {
                    var item = obj as ToolStripItem;
                    if (item != null)
                        item.ForeColor = ForeColor.GetOffsetColor(-40);
                }
                btnFavorities.Image = Resources.Properties.Resources.star_white;
                // UseDarkTheme already reads the updated ColorTheme here, so the inversion follows
                // the new theme.
                btnFavorities.OverImage = Resources.Properties.Resources.star_active.InvertBitmap(!UseDarkTheme);

                // TreeView Colors
                foreach (var kvp in CategoryInfoDictionary)
                {
                    if (kvp.Value != null && kvp.Value.TreeView != null)
                    {
                        // Every category tree reloads its image list and recolors its display
                        // menu. Null entries are skipped.
                        kvp.Value.TreeView.UpdateImageList();
                        ColorTheme.UpdateContextMenuColor(kvp.Value.TreeView.DisplayMenu);
                    }
                }

                // ResumeDrawing runs only when SuspendDrawing ran above.
                if (suspended)
                {
                    this.ResumeDrawing();
                }
                // The base property is set after all recoloring and before the handler is attached
                // again.
                base.UseDarkTheme = value;
                ColorTheme.ThemeChanged += ColorTheme_ThemeChanged;
            }
        }

        /// <summary>
        /// Recursively gives each child the form's fore color and its parent's back color.
        /// </summary>
        private void SetPanelColor(Control parent)
        {
            if (parent is null)
                return;

            foreach (Control ctl in parent.Controls)
            {
                ctl.ForeColor = ForeColor;
                ctl.BackColor = parent.BackColor;

                // A button whose parent is not a TextBox gets a flat style with a gray border and
                // is not searched further. Every other child is searched recursively.
                if (!(parent is TextBox) && ctl is Button bt)
                {
                    bt.FlatStyle = FlatStyle.Flat;
                    bt.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
                }
                else
                {
                    SetPanelColor(ctl);
                }
            }
        }

        ///<summary>Set TreeViewControl and add contextmenu to treeview</summary>
        private void InitCategoryInfo()
        {
            // Runs once. Later calls return while the dictionary exists.
            if (_categoryInfo != null)
                return;

            // Init CategoryInfo
            _categoryInfo = new Dictionary<TreeViewType, CategoryInfo>();

            // Init Tree 
            var mnu = new ManagerContextMenu.TreeViewMenu();
            // Tab i is paired with the i-th TreeViewType value in declaration order, so the tabs
            // must follow that order, and the enum needs at least as many values as there are
            // tabs, or GetValue throws.
            var vals = Enum.GetValues(typeof(TreeViewType));
            for (var i = 0; i < _CategoryTabs.TabPages.Count; i++)
            {
                var type = (TreeViewType)vals.GetValue(i);
                InitTreeView(i, type, mnu);
            }

            // The shared tree menu gets its commands against the tree of the first tab's Tag type,
            // which must already be a key in the dictionary or the lookup throws.
            InitMenu(mnu, _categoryInfo[(TreeViewType)_CategoryTabs.TabPages[0].Tag].TreeView);

            // Materials
            new ManagerContextMenu.MaterialTreeViewMenu().AddMenuCommands(Plugin, ExplorerPanel.MaterialTree);
        }
    }
}
