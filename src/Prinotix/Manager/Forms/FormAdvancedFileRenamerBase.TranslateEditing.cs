/*
 * Manages the editable name list of the renamer form. It applies translated or AI-suggested names
 * to the rows, marks edited and changed rows with bold fonts and colours, and provides an inline
 * text box for the NEW NAME cell. It also wires the right-click menu, the check boxes that exclude
 * rows, a hover edit icon, and the stop and download button icons. InitTranslateEditing attaches
 * every handler once. A cell edit runs from BeginCellEdit through CommitCellEdit into the
 * manual-edit store, then ApplyTranslateModeNames rebuilds the names and marks. The shared state
 * is the editor and edited row, the right-clicked row in _menuItem, the icon's item and bounds,
 * and the _translateExcluded path set.
 */
using Prinotix.Proxy;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Manager.Localization;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Forms
{
    public abstract partial class FormAdvancedFileRenamerBase : Prinotix.Forms.MetroForm
    {
        /// <summary>
        /// Background and text colours for rows whose suggested name differs from the current one,
        /// in a light pair and a dark pair; the SuggestedRowBack and SuggestedRowFore properties
        /// choose one pair from the list's background.
        /// </summary>
        private static readonly Color SuggestedRowBackLight = Color.FromArgb(200, 235, 200);
        private static readonly Color SuggestedRowForeLight = Color.FromArgb(30, 30, 30);
        private static readonly Color SuggestedRowBackDark = Color.FromArgb(38, 61, 44);
        private static readonly Color SuggestedRowForeDark = Color.FromArgb(201, 228, 204);
        private static readonly Color EditIconColor = Color.FromArgb(255, 176, 46);

        /// <summary>
        /// Can be called from a worker thread. BeginInvoke needs a window handle, so calls made
        /// before the handle exists or after disposal are dropped.
        /// </summary>
        private void ReportTranslateProgress(int done, int total)
        {
            if (!IsHandleCreated || IsDisposed) return;
            // Progress is reported from the worker thread; the bar is updated on the UI thread.
            BeginInvoke(new MethodInvoker(() =>
            {
                // A total of zero or less leaves the bar unchanged.
                if (progressTranslate == null || total <= 0) return;
                // The value is kept within the new maximum.
                progressTranslate.Maximum = total;
                // Maximum is set before Value because ProgressBar throws when Value lies outside
                // its range. For example, done 12 and total 10 gives 10, and done 3 and total 10
                // gives 3.
                progressTranslate.Value = Math.Min(total, done);
            }));
        }

        /// <summary>
        /// Switches the translate controls between busy and idle: the case panel and the progress
        /// panel swap visibility, and the bar is reset to zero in both directions.
        /// </summary>
        private void SetTranslateBusy(bool busy)
        {
            buttonTranslate.Enabled = !busy;
            panelTranslateCase.Visible = !busy;
            panelTranslateProgress.Visible = busy;
            comboTranslateFrom.Enabled = comboTranslateTo.Enabled = buttonTranslateSwap.Enabled = buttonTranslateDownload.Enabled = !busy;
            // SetApplyEnabled(true) still leaves Apply disabled while _translateCts or _aiCts is
            // non-null, so those must be cleared before the idle call.
            SetApplyEnabled(!busy);
            progressTranslate.Value = 0;
            UseWaitCursor = false;
        }

        /// <summary>Apply stays disabled while a translation or AI naming run is active.</summary>
        private void SetApplyEnabled(bool enabled)
        {
            buttonApply.Enabled = enabled && _translateCts == null && _aiCts == null;
        }

        /// <summary>
        /// Maps the known service error codes to localized messages. Any other code, including
        /// null, is inserted into the generic failure text through string.Format.
        /// </summary>
        private static string TranslateErrorText(string code)
        {
            switch (code)
            {
                case "NO_MODEL": return Manager.Localization.Properties.Resources.Renamer_TranslateNoRoute;
                case "SERVICE_UNAVAILABLE": return Manager.Localization.Properties.Resources.Renamer_TranslateServiceOff;
                case "SERVICE_BUSY": return Manager.Localization.Properties.Resources.Renamer_TranslateBusy;
                default: return string.Format(Manager.Localization.Properties.Resources.Renamer_TranslateFailed, code);
            }
        }

        /// <summary>Reinserts a translated stem between the path's pieces, honouring the selected case mode.</summary>
        private string ComposeTranslatedName(string path, string translatedStem)
        {
            // The NamesHaveExtension and NamesHaveDirectory flags decide which parts Split
            // separates. Only the translated stem gets the case change; the directory and
            // extension are rejoined as they were.
            string dir, ext, stem;
            TranslationNames.Split(path, NamesHaveExtension, NamesHaveDirectory, out dir, out stem, out ext);
            // SelectedIndex is -1 when nothing is selected, so it is clamped to 0, the CaseMode
            // with value 0.
            CaseMode caseMode = (CaseMode)Math.Max(0, comboTranslateCase.SelectedIndex);
            return TranslationNames.Compose(dir, NameComposer.ChangeCase(translatedStem, caseMode), ext, IsIgnorePath);
        }

        private void ApplyTranslateModeNames()
        {
            // names is built in parallel with rows, so index i in both arrays refers to the same
            // row when the names are applied and marked.
            List<ListItemBase> rows = assetListView.GetAllItems(true).ToList();
            string[] names = new string[rows.Count];
            for (int i = 0; i < rows.Count; i++)
            {
                // A row without a Tag uses the empty string as its path, which is also its key in
                // the exclusion set.
                string path = rows[i].Tag?.ToString() ?? string.Empty;
                // Excluded rows keep their current name.
                names[i] = _translateExcluded.Contains(path) ? rows[i].Text : _translation.GetDisplay(path, rows[i].Text, stem => ComposeTranslatedName(path, stem));
            }
            // The names are applied before the rows are marked. MarkEditedRows compares each new
            // name against the row's current text, which decides its colours.
            ApplyNewNamesToListView(names);
            MarkEditedRows(rows, names);
            SyncEditIcons();
        }

        /// <summary>The list background decides the palette of the suggested rows.</summary>
        private bool IsDarkList => assetListView.BackColor.GetBrightness() < 0.5f;
        private Color SuggestedRowBack => IsDarkList ? SuggestedRowBackDark : SuggestedRowBackLight;
        private Color SuggestedRowFore => IsDarkList ? SuggestedRowForeDark : SuggestedRowForeLight;

        /// <summary>Shows manually edited rows in bold, and recolours the rows whose name differs from the current one.</summary>
        private void MarkEditedRows(IReadOnlyList<ListViewItem> rows, IReadOnlyList<string> names = null)
        {
            // The bold font is created once, on first use, and reused. The ReferenceEquals test
            // below then skips rows that already carry the right font.
            if (_editedFont == null) _editedFont = new Font(assetListView.Font, FontStyle.Bold);
            for (int i = 0; i < rows.Count; i++)
            {
                ListViewItem row = rows[i];
                string path = row.Tag?.ToString();
                // An excluded row is never bold, even if it has a manual edit.
                Font font = IsEditedPath(path) && !IsExcludedPath(path) ? _editedFont : assetListView.Font;
                if (!ReferenceEquals(row.Font, font)) row.Font = font;
                // When names is given, it must hold at least rows.Count entries because it is
                // indexed without a bounds check.
                if (names != null) ColorSuggestedRow(row, names[i], skipExcluded: true);
            }
            // Called once after all rows change, not once per row.
            InvalidateVirtualList();
        }

        /// <summary>Colours the rows whose name a rename changed.</summary>
        private void MarkChangedRows(IReadOnlyList<ListViewItem> rows, IReadOnlyList<string> names)
        {
            // The loop stops at the shorter of the two lists. Excluded rows are coloured too,
            // since skipExcluded is false.
            for (int i = 0; i < rows.Count && i < names.Count; i++)
                ColorSuggestedRow(rows[i], names[i], skipExcluded: false);
            InvalidateVirtualList();
        }

        /// <summary>If the new name equals the current one, the row keeps its normal colours.</summary>
        private void ColorSuggestedRow(ListViewItem row, string newName, bool skipExcluded)
        {
            // The comparison is ordinal and case-sensitive, so a rename from "photo" to "Photo"
            // counts as changed. When skipExcluded is set, excluded rows always keep the normal
            // colours.
            bool changed = !(skipExcluded && IsExcludedPath(row.Tag?.ToString())) && !string.Equals(newName, row.Text, StringComparison.Ordinal);
            Color back = changed ? SuggestedRowBack : assetListView.BackColor;
            Color fore = changed ? SuggestedRowFore : assetListView.ForeColor;
            // Each colour is assigned only when it differs, so unchanged rows are not touched.
            if (row.BackColor != back) row.BackColor = back;
            if (row.ForeColor != fore) row.ForeColor = fore;
        }

        /// <summary>
        /// Returns every row to the list's font and colours, removing both the bold marks and the
        /// suggested-row colours.
        /// </summary>
        private void ClearEditedMarks()
        {
            foreach (ListViewItem row in assetListView.GetAllItems(true))
            {
                if (!ReferenceEquals(row.Font, assetListView.Font)) row.Font = assetListView.Font;
                if (row.BackColor != assetListView.BackColor) row.BackColor = assetListView.BackColor;
                if (row.ForeColor != assetListView.ForeColor) row.ForeColor = assetListView.ForeColor;
            }
            InvalidateVirtualList();
        }

        /// <summary>Hosts the context menu's "Open in window" entry; the Manager opens the item in its asset viewer.</summary>
        public Action<ListItemBase> OpenInAssetViewer { get; set; }

        /// <summary>Callback for updating the asset viewer of an item.</summary>
        public Action<ListItemBase> UpdateAssetViewer { get; set; }

        /// <summary>Selects the file in an Explorer window, or opens the folder itself.</summary>
        private static void RevealInExplorer(string path)
        {
            // A null or empty path does nothing.
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                // A folder is opened with /e. A file is passed with /select, so Explorer opens its
                // parent folder with the file highlighted. The quotes keep paths with spaces as
                // one argument.
                string argument = Directory.Exists(path)
                    ? $"/e, \"{path}\""
                    : $"/e, /select, \"{path}\"";
                Process.Start(new ProcessStartInfo("explorer.exe", argument) {UseShellExecute = true});
            }
            catch (Exception ex)
            {
                // Launch failures are logged and not rethrown, so the menu click handler never
                // sees the exception.
                Logging.Instance.Error(ex, Logging.GetCurrentMethod(), null);
            }
        }

        /// <summary>Wires the list editing: context menu, mouse/key editing, check toggle.</summary>
        private void InitTranslateEditing()
        {
            // Guards against attaching the handlers twice; a second subscription would make every
            // click, key and check run its handler twice.
            if (_editingReady) return;
            _editingReady = true;

            // The edit, reset, reveal and viewer entries are kept in fields because the
            // right-click handler updates their Enabled or Visible state each time. The reset-all
            // and check entries stay local because they are always enabled.
            _menuResetEdit = new ToolStripMenuItem(Manager.Localization.Properties.Resources.Renamer_TranslateResetEdit);
            _menuResetEdit.Click += (s, e) =>
            {
                // _menuItem is the row under the pointer at the last right-click, and may be null.
                // Names are reapplied in either case.
                if (_menuItem != null) ResetManualEdit(_menuItem.Tag?.ToString());
                ReapplyEditableNames();
            };
            ToolStripMenuItem menuResetAll = new ToolStripMenuItem(Manager.Localization.Properties.Resources.Renamer_TranslateResetAllEdits);
            menuResetAll.Click += (s, e) =>
            {
                // Resets the manual-edit store of the active mode only: translation edits in
                // translate mode, otherwise the AI edits.
                if (IsTranslateMode) _translation.ResetAllManual();
                else _aiManual.Clear();
                ReapplyEditableNames();
            };
            ToolStripMenuItem menuCheckAll = new ToolStripMenuItem(Manager.Localization.Properties.Resources.Renamer_TranslateCheckAll);
            menuCheckAll.Click += (s, e) => SetAllTranslateChecks(true);
            ToolStripMenuItem menuUncheckAll = new ToolStripMenuItem(Manager.Localization.Properties.Resources.Renamer_TranslateUncheckAll);
            menuUncheckAll.Click += (s, e) => SetAllTranslateChecks(false);
            // ShortcutKeyDisplayString only shows "F2" in the menu; the key itself is handled by
            // the KeyDown handler below.
            _menuEdit = new ToolStripMenuItem(Manager.Localization.Properties.Resources.Renamer_TranslateEditMenu) {ShortcutKeyDisplayString = "F2"};
            _menuEdit.Click += (s, e) =>
            {
                // The row is copied into a local before the deferred call, so the editor opens on
                // the row that was right-clicked even if _menuItem changes in the meantime.
                ListViewItem edited = _menuItem;
                if (edited == null) return;
                BeginInvoke(new MethodInvoker(() => BeginCellEdit(edited)));
            };
            _menuReveal = new ToolStripMenuItem(Manager.Localization.Properties.Resources.MaterialTreeView_RevealInExplorer);
            _menuReveal.Click += (s, e) => RevealInExplorer(_menuItem?.Tag?.ToString());
            _menuOpenViewer = new ToolStripMenuItem(Manager.Localization.Properties.Resources.ImageView_OpenInWindow);
            _menuOpenViewer.Click += (s, e) =>
            {
                // Only items that are ListItemBase are passed to the callback; the call is skipped
                // when no callback is assigned.
                if (_menuItem is ListItemBase target) OpenInAssetViewer?.Invoke(target);
            };
            _translateMenu = new ContextMenuStrip();
            _translateMenu.Items.Add(_menuEdit);
            _translateMenu.Items.Add(_menuResetEdit);
            _translateMenu.Items.Add(menuResetAll);
            _translateMenu.Items.Add(new ToolStripSeparator());
            _translateMenu.Items.Add(_menuReveal);
            _translateMenu.Items.Add(_menuOpenViewer);
            _translateMenu.Items.Add(new ToolStripSeparator());
            _translateMenu.Items.Add(menuCheckAll);
            _translateMenu.Items.Add(menuUncheckAll);
            Prinotix.Forms.VisualStyles.ColorTheme.SetColor(_translateMenu, false);

            // A checked row is removed from _translateExcluded and an unchecked row is added.
            // Changes made while checks are being loaded, or outside translate mode, leave the set
            // alone.
            assetListView.ItemChecked += (s, e) =>
            {
                if (_translateChecksLoading || !IsTranslateMode) return;
                string p = e.Item.Tag?.ToString() ?? string.Empty;
                if (e.Item.Checked) _translateExcluded.Remove(p); else _translateExcluded.Add(p);
                // During a bulk check the names are reapplied once, in BulkCheckCompleted.
                if (assetListView.IsBulkChecking) return;
                ApplyTranslateModeNames();
            };
            assetListView.BulkCheckCompleted += (s, e) =>
            {
                // Ignored while either mode is loading its checks, so restoring saved check states
                // does not trigger a reapply.
                if (_translateChecksLoading || _aiChecksLoading) return;
                ReapplyEditableNames();
            };
            // A click on the check box toggles the checks; other clicks record the row for the check sync, and a double-click suppresses the native toggle.
            assetListView.MouseDown += (s, e) =>
            {
                if (!IsEditableMode || e.Button != MouseButtons.Left) return;
                ListViewHitTestInfo info = assetListView.HitTest(e.Location);
                // A left-click on the check box is handed to ToggleTranslateChecks and goes no
                // further in this handler.
                if (IsTranslateMode && info.Item != null && (info.Location & ListViewHitTestLocations.StateImage) != 0)
                {
                    ToggleTranslateChecks(info.Item);
                    return;
                }
                // In translate mode the clicked row's index is recorded in _checkSyncIndices; the
                // MouseUp handler then calls SyncNativeChecks.
                if (IsTranslateMode && info.Item != null) _checkSyncIndices.Add(info.Item.Index);
                // Single clicks stop here; only a double-click can set the suppress flag.
                if (e.Clicks < 2) return;
                // A checkbox ListView toggles the check on double-click. Setting the flag for a
                // double-click outside the check box makes the ItemCheck handler keep the current
                // value, so double-clicking a name to edit it does not change its check.
                _suppressCheckToggle = info.Item != null && info.Location != ListViewHitTestLocations.StateImage;
            };
            assetListView.MouseUp += (s, e) =>
            {
                // The flag lasts only until the button is released, so later check changes go
                // through normally.
                _suppressCheckToggle = false;
                SyncNativeChecks();
            };
            assetListView.ItemCheck += (s, e) =>
            {
                if (_suppressCheckToggle) e.NewValue = e.CurrentValue;
            };

            // Called inside the once-only guard, so the icon handlers are also attached a single
            // time.
            InitEditIcons();

            // NEW NAME cell only; double-click opens the editor directly.
            assetListView.MouseDoubleClick += (s, e) =>
            {
                if (!IsEditableMode || e.Button != MouseButtons.Left) return;
                ListViewHitTestInfo info = assetListView.HitTest(e.Location);
                // Only the NEW NAME column opens the editor; double-clicks on other columns do
                // nothing here.
                if (info.Item != null && info.SubItem != null && info.Item.SubItems.IndexOf(info.SubItem) == columnHeaderNewName.Index) BeginCellEdit(info.Item);
            };
            assetListView.MouseUp += (s, e) =>
            {
                if (!IsEditableMode || e.Button != MouseButtons.Right) return;
                // A right-click on empty space gives a null _menuItem. The menu still opens, with
                // the row-specific entries disabled.
                _menuItem = assetListView.HitTest(e.Location).Item;
                // Excluded rows cannot be edited, and only a row with a manual edit can reset it.
                _menuEdit.Enabled = _menuItem != null && !IsExcludedPath(_menuItem.Tag?.ToString());
                _menuResetEdit.Enabled = _menuItem != null && IsEditedPath(_menuItem.Tag?.ToString());
                string itemPath = _menuItem?.Tag?.ToString();
                // Reveal needs the path to exist on disk, either as a file or as a folder.
                bool fileExists = !string.IsNullOrEmpty(itemPath) && (File.Exists(itemPath) || Directory.Exists(itemPath));
                _menuReveal.Enabled = fileExists;
                // The viewer entry is hidden when no callback is assigned. It is enabled only for
                // existing files that are ListItemBase, never for folders.
                _menuOpenViewer.Visible = OpenInAssetViewer != null;
                _menuOpenViewer.Enabled = fileExists && _menuItem is ListItemBase && !Directory.Exists(itemPath);
                _translateMenu.Show(assetListView, e.Location);
            };
            assetListView.KeyDown += (s, e) =>
            {
                // F2 edits the first selected row and does nothing when no row is selected.
                if (!IsEditableMode || e.KeyCode != Keys.F2 || assetListView.SelectedIndices.Count == 0) return;
                e.Handled = true;
                BeginCellEdit(assetListView.Items[assetListView.SelectedIndices[0]]);
            };
            // The inline editor is placed on the cell's bounds, so scrolling or resizing columns cancels it.
            assetListView.MouseWheel += (s, e) => CancelCellEdit();
            assetListView.ColumnWidthChanged += (s, e) => CancelCellEdit();
        }

        /// <summary>The editor icon sits at the right edge of the NEW NAME cell's text. Pointer only; keyboard uses F2 / the context menu.</summary>
        private void InitEditIcons()
        {
            // The icon font is disposed in the Disposed handler below.
            _editIconFont = new Font("Segoe UI Symbol", 10f);
            // The tooltip appears only after the pointer has stayed 600 ms on the same editable
            // cell.
            _editTipTimer = new Timer {Interval = 600};
            _editTipTimer.Tick += (s, e) =>
            {
                // Stopping in the Tick handler makes the timer fire once per hover.
                _editTipTimer.Stop();
                // The tooltip is skipped if the hover has ended or an editor has opened in the
                // meantime. The offsets place it below and to the right of the pointer.
                if (_editTipItem != null && IsEditableMode && _cellEditor == null)
                {
                    Point point = assetListView.PointToClient(Cursor.Position);
                    toolTip1.Show(Manager.Localization.Properties.Resources.Renamer_TranslateEditName, assetListView, point.X + 16, point.Y + 20, MaxItemsForAutoFit);
                }
            };

            assetListView.MouseMove += (s, e) =>
            {
                // item stays null unless the pointer is over a non-excluded NEW NAME cell;
                // ShowEditIcon(null) then removes any icon.
                ListViewItem item = null;
                if (IsEditableMode && _cellEditor == null)
                {
                    ListViewHitTestInfo info = assetListView.HitTest(e.Location);
                    if (info.Item != null && info.SubItem != null && info.Item.SubItems.IndexOf(info.SubItem) == columnHeaderNewName.Index)
                    {
                        // Excluded rows get no icon and no tooltip.
                        if (!IsExcludedPath(info.Item.Tag?.ToString())) item = info.Item;
                    }
                }
                ShowEditIcon(item);
                // The hand cursor appears only over the icon's bounds, not over the whole cell.
                bool onIcon = item != null && _editIconBounds.Contains(e.Location);
                assetListView.Cursor = onIcon ? Cursors.Hand : Cursors.Default;
                // The delay is restarted only when the hovered row changes, so moving within the
                // same cell does not postpone the tooltip.
                if (!ReferenceEquals(item, _editTipItem))
                {
                    _editTipItem = item;
                    _editTipTimer.Stop();
                    toolTip1.Hide(assetListView);
                    if (item != null) _editTipTimer.Start();
                }
            };
            assetListView.MouseLeave += (s, e) =>
            {
                HideEditIcon();
                assetListView.Cursor = Cursors.Default;
                _editTipItem = null;
                _editTipTimer.Stop();
                toolTip1.Hide(assetListView);
            };
            assetListView.MouseDown += (s, e) =>
            {
                // Records a left press on the icon, with a copy of its bounds at that moment, so
                // the release can be checked against where the press happened.
                bool pressed = e.Button == MouseButtons.Left && _editIconItem != null && _editIconBounds.Contains(e.Location);
                _editIconPressed = pressed ? _editIconItem : null;
                _editIconPressedBounds = pressed ? _editIconBounds : Rectangle.Empty;
            };
            assetListView.MouseUp += (s, e) =>
            {
                ListViewItem pressedItem = _editIconPressed;
                Rectangle pressedBounds = _editIconPressedBounds;
                _editIconPressed = null;
                // The edit starts only when the left button is released inside the pressed icon's
                // bounds and the row still belongs to a list. Pressing on the icon and releasing
                // elsewhere does nothing.
                if (pressedItem == null || e.Button != MouseButtons.Left || !pressedBounds.Contains(e.Location) || pressedItem.ListView == null) return;
                // Deferred so the mouse-up is handled before the editor opens.
                HideEditIcon();
                BeginInvoke(new MethodInvoker(() => BeginCellEdit(pressedItem)));
            };
            // The icon is painted outside the item's own drawing, so selection changes, resizing,
            // column changes and scrolling remove it before its pixels go stale.
            assetListView.SelectedIndexChanged += (s, e) => HideEditIcon();
            assetListView.Resize += (s, e) => HideEditIcon();
            assetListView.ColumnWidthChanged += (s, e) => HideEditIcon();
            assetListView.MouseWheel += (s, e) => HideEditIcon();
            // Releases the tooltip timer, the icon font and the translate download bitmap when the
            // form is disposed.
            Disposed += (s, e) =>
            {
                _editTipTimer.Dispose();
                _editIconFont.Dispose();
                _downloadIcon?.Dispose();
            };
        }

        private void ShowEditIcon(ListViewItem item)
        {
            // Hovering the same item again draws nothing, so the icon is not repainted on every
            // mouse move.
            if (ReferenceEquals(item, _editIconItem)) return;
            HideEditIcon();
            if (item == null) return;
            ListViewItem.ListViewSubItem subItem = item.SubItems[columnHeaderNewName.Index];
            Rectangle bounds = subItem.Bounds;
            // Cells narrower than 40 px, or with no height, get no icon.
            if (bounds.Width < 40 || bounds.Height <= 0) return;
            Size size = new Size(18, 16);
            // The text is measured at unlimited width without padding, to find where it ends.
            int textWidth = TextRenderer.MeasureText(subItem.Text, item.Font, new Size(int.MaxValue, bounds.Height), TextFormatFlags.NoPadding).Width;
            // In the tile view the text is centered.
            int textLeft = assetListView.View == Prinotix.Forms.ListViewType.TileAutoFit ? bounds.Left + Math.Max(0, (bounds.Width - textWidth) / 2) : bounds.Left + 6;
            // The icon goes 4 px after the text and is clamped inside the cell. For a cell from
            // 100 to 300 in details view, 80 px of text gives 106+80+4 = 190. With 250 px of text,
            // 360 is clamped to 300-18-2 = 280.
            int iconLeft = Math.Max(bounds.Left, Math.Min(textLeft + textWidth + 4, bounds.Right - size.Width - 2));
            // The icon is centred vertically; in a 24 px tall cell it sits 4 px below the cell
            // top.
            _editIconBounds = new Rectangle(iconLeft, bounds.Top + Math.Max(0, (bounds.Height - size.Height) / 2), size.Width, size.Height);
            _editIconItem = item;
            // Painted directly over the cell; invalidating the cell removes it again.
            using (Graphics g = assetListView.CreateGraphics())
                TextRenderer.DrawText(g, "✎", _editIconFont, _editIconBounds,
                    EditIconColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }

        /// <summary>
        /// The fields are cleared before invalidating, and Update repaints at once, so the old icon
        /// disappears immediately.
        /// </summary>
        private void HideEditIcon()
        {
            if (_editIconItem == null) return;
            Rectangle last = _editIconBounds;
            _editIconItem = null;
            _editIconBounds = Rectangle.Empty;
            assetListView.Invalidate(last);
            assetListView.Update();
        }

        /// <summary>
        /// Only hides the icon; the next mouse move draws it again for the row under the pointer.
        /// </summary>
        private void SyncEditIcons()
        {
            HideEditIcon();
        }

        /// <summary>Gives the stop buttons the stop icon.</summary>
        private void ApplyStopIcon()
        {
            if (buttonTranslateStop == null) return;
            // Hover and press only lift the background.
            foreach (Prinotix.Forms.Button button in new[] {buttonTranslateStop, buttonAiStop, buttonFolderStop})
            {
                // Hover and press both use the same colour, 25 away from the button's background.
                button.FlatAppearance.MouseOverBackColor = Colors.GetOffsetColor(button.BackColor, 25);
                button.FlatAppearance.MouseDownBackColor = Colors.GetOffsetColor(button.BackColor, 25);
                button.BackgroundImageLayout = ImageLayout.Center;
                button.BackgroundImage = Resources.ImageResources.stop_play;
            }
        }

        /// <summary>Draws the download arrow into the buttons in their text colour.</summary>
        private void ApplyDownloadIcons()
        {
            // Each button gets a new bitmap in its current ForeColor. The previous bitmap is
            // disposed only after the new one is assigned, so the button never holds a disposed
            // image. Calling this again rebuilds the icons from the current colours.
            if (buttonTranslateDownload != null)
            {
                Bitmap icon = CreateDownloadIcon(buttonTranslateDownload.ForeColor);
                buttonTranslateDownload.Image = icon;
                _downloadIcon?.Dispose();
                _downloadIcon = icon;
            }
            if (buttonFlorenceDownload != null)
            {
                Bitmap icon = CreateDownloadIcon(buttonFlorenceDownload.ForeColor);
                buttonFlorenceDownload.Image = icon;
                _florenceDownloadIcon?.Dispose();
                _florenceDownloadIcon = icon;
            }
        }

        /// <summary>
        /// Returns a new 16x16 bitmap, transparent apart from the strokes, which the caller owns
        /// and must dispose. It holds a vertical shaft, an arrow head whose tip is at (8,10), and
        /// an open tray along the bottom.
        /// </summary>
        private static Bitmap CreateDownloadIcon(Color color)
        {
            Bitmap icon = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(icon))
            using (Pen pen = new Pen(color, 1.8f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(pen, 8, 2, 8, 9.5f);
                g.DrawLines(pen, new[] {new PointF(4.5f, 6.5f), new PointF(8, 10), new PointF(11.5f, 6.5f)});
                g.DrawLines(pen, new[] {new PointF(2.5f, 10.5f), new PointF(2.5f, 13.5f), new PointF(13.5f, 13.5f), new PointF(13.5f, 10.5f)});
            }
            return icon;
        }

        private void BeginCellEdit(ListViewItem item)
        {
            // Any open editor is cancelled, not committed, so its unsaved text is dropped and only
            // one editor exists at a time.
            CancelCellEdit();
            Rectangle bounds = item.SubItems[columnHeaderNewName.Index].Bounds;
            // A cell with no width or height, for example in a collapsed column, gets no editor.
            if (bounds.Width <= 0 || bounds.Height <= 0) return;
            // The editor is placed 1px above the cell bounds so its text lines up with the cell text.
            Point location = bounds.Location;
            location.Y -= 1;
            bounds.Location = location;
            // The row is remembered so CommitCellEdit knows which path the typed text belongs to.
            _editedItem = item;
            _cellEditor = new TextBox
            {
                Font = assetListView.Font,
                Bounds = bounds,
                Text = item.SubItems[columnHeaderNewName.Index].Text,
                BorderStyle = BorderStyle.FixedSingle
            };
            _cellEditor.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    // Enter commits; the key is suppressed so it goes no further.
                    e.SuppressKeyPress = true;
                    CommitCellEdit();
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    CancelCellEdit();
                }
            };
            // Moving focus away commits the text, just as Enter does.
            _cellEditor.LostFocus += (s, e) => CommitCellEdit();
            // The TextBox height follows its font. In a taller cell it is centred: a 24 px cell
            // with a 20 px editor puts it 2 px below the shifted top.
            if (bounds.Height > _cellEditor.Height) _cellEditor.Top = bounds.Top + (bounds.Height - _cellEditor.Height) / 2;
            // Added as a child of the list view, so the cell bounds serve directly as its
            // coordinates.
            assetListView.Controls.Add(_cellEditor);
            _cellEditor.Focus();
            _cellEditor.SelectAll();
        }

        private void CommitCellEdit()
        {
            TextBox editor = _cellEditor;
            ListViewItem item = _editedItem;
            if (editor == null || item == null) return;
            // The fields are cleared before the control is removed. If removing or disposing
            // raises LostFocus, the re-entered call then finds no editor and returns.
            _cellEditor = null;
            _editedItem = null;
            // The text is read before the editor is disposed.
            string value = editor.Text;
            assetListView.Controls.Remove(editor);
            editor.Dispose();
            string path = item.Tag?.ToString() ?? string.Empty;
            // AI mode keeps its own manual edits.
            if (IsAiNameMode)
            {
                CommitAiEdit(path, item, value);
                return;
            }
            string initial = _translation.GetDisplay(path, item.Text, stem => ComposeTranslatedName(path, stem));
            // The manual edit is cleared first, so the display computed next is the name without
            // any earlier manual edit. SetManual receives that name as the baseline for the new
            // value.
            _translation.ResetManual(path);
            initial = _translation.GetDisplay(path, item.Text, stem => ComposeTranslatedName(path, stem));
            _translation.SetManual(path, value, initial);
            ApplyTranslateModeNames();
        }

        /// <summary>
        /// Discards the editor without saving. Clearing the fields before removal keeps the
        /// LostFocus handler from committing the text.
        /// </summary>
        private void CancelCellEdit()
        {
            TextBox editor = _cellEditor;
            if (editor == null) return;
            _cellEditor = null;
            _editedItem = null;
            assetListView.Controls.Remove(editor);
            editor.Dispose();
        }
    }
}
