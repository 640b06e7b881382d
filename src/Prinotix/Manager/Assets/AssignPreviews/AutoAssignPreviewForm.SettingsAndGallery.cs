using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.MaxOps;
using Prinotix.Manager.Assets.AssignPreviews.Properties;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Thumbnail;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using Prinotix.Manager.Assets.AssignPreviews.Properties;
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using Configuration = Prinotix.Configuration;
    public partial class AutoAssignPreviewForm
    {
        /// <summary>
        /// Body of the periodic status report: shortens the directory path and
        /// writes it to the progress label.
        /// </summary>
        private void UpdateProgressLabel(string directory)
        {
            int nowTick = Environment.TickCount;
            // The unsigned difference stays correct when TickCount wraps past int.MaxValue: 10
            // minus 4294967290 as uint is 16, so the 200 ms throttle keeps working across the
            // wrap. An empty or whitespace directory always bypasses the throttle and clears the
            // label at once.
            if ((uint)(nowTick - _lastLabelUpdateTick) < LabelUpdateIntervalMs &&
                string.IsNullOrWhiteSpace(directory) == false)
            {
                // The label is not redrawn this often, but the cancellation is still
                // polled so cancelling lands promptly on long stretches of work.
                IsProcessingCancelled();
                return;
            }
            // Only an actual redraw restarts the 200 ms window, so a steady stream of calls still
            // updates the label about five times a second.
            _lastLabelUpdateTick = nowTick;

            labelProgress.Text = Prinotix.Strings.GetShortPath(directory, labelProgress);
            labelProgress.Refresh();
            // The label is refreshed and the message loop pumped directly here, because the run
            // occupies the UI thread and would otherwise hold back the repaint.
            Application.DoEvents();
        }

        /// <summary>
        /// Enables or disables the settings pages for the duration of a gallery
        /// operation, so the sorting inputs cannot change while the gallery is
        /// being edited.
        /// </summary>
        private void SetSettingsLocked(bool locked)
        {
            flatTabControlAssignPreview.Enabled = !locked;
        }

        /// <summary>
        /// Pumps the message loop so the window and the cancel button stay live
        /// during the long foreach loops, refreshes the keep-awake block
        /// periodically, and reports whether the run has been cancelled.
        /// </summary>
        private bool IsProcessingCancelled()
        {
            int nowTick = Environment.TickCount;
            // Same wrap-safe unsigned comparison as the label throttle; the message loop is pumped
            // at most once every 50 ms so a tight loop is not dominated by DoEvents.
            if ((uint)(nowTick - _lastCancelPumpTick) >= 50u)
            {
                // The keep-awake block is refreshed only while one is held (depth above zero), and
                // at most every 10 seconds.
                if (_sleepBlockDepth > 0 && (uint)(nowTick - _lastSleepCheckTick) >= SleepCheckIntervalMs)
                    UpdateSleepBlock();

                _lastCancelPumpTick = nowTick;

                // DoEvents can run the cancel button's handler, which is what clears _processing
                // before the check below.
                Application.DoEvents();
            }

            // Returns true once _processing has been cleared, that is, once the run should stop.
            return _processing == false;
        }

        #region Custom Directories

        private void CheckBoxSearchDirectory_CheckedChanged(object sender, EventArgs e)
        {
            // The flag set is rebuilt from scratch out of every checkbox's Tag, so a box that has
            // just been unchecked drops its flag.
            searchDirsData = SearchDirs.None;

            foreach (System.Windows.Forms.CheckBox compo in checkBoxSearchDirectories)
            {
                if (compo.Checked == true)
                    searchDirsData |= (SearchDirs)compo.Tag;
            }

            panelFilterDirs.Enabled = searchDirsData.HasFlag(SearchDirs.NearestDirectories) || searchDirsData.HasFlag(SearchDirs.SubDirectories);
            // The level panel is needed whenever any search goes beyond the asset's own folder:
            // parent, sub or custom directories.
            panelDirsLevel.Enabled = searchDirsData.HasAnyEnum(SearchDirs.ParentDirectory, SearchDirs.SubDirectories, SearchDirs.CustomDirectories);

            SubDirectoriesLevel.Enabled = labelSubDirectoriesLevel.Enabled = searchDirsData.HasFlag(SearchDirs.SubDirectories);
            ParentDirectoryLevel.Enabled = labelParentDirectoryLevel.Enabled = searchDirsData.HasFlag(SearchDirs.ParentDirectory);

            // At least one search location must stay selected; clearing the last box turns the
            // same-directory search back on, and the resulting CheckedChanged rebuilds the flags.
            if (checkBoxSearchDirectories.Any(checkBox => checkBox.Checked) == false)
                checkBoxSameDirectory.Checked = true;

            groupBoxCustomDirectories.Enabled = checkBoxCustomDirectories.Checked;
            UpdateCustomDirectoriesVisibility();
        }

        /// <summary>
        /// Shows or hides the custom-directory list by adding or removing its height
        /// from the group box and from the window, so the dialog keeps only the space
        /// it is actually using. Growing the window also relocates it so the list is
        /// never pushed below the bottom of the screen.
        /// </summary>
        private void UpdateCustomDirectoriesVisibility()
        {
            bool shown = checkBoxCustomDirectories.Checked;

            // The height change is applied only on an actual transition; calling this twice with
            // the same state would otherwise add or remove the height twice.
            if (_customDirectoriesShown == shown)
                return;

            _customDirectoriesShown = shown;

            int height = groupBoxCustomDirectories.Height;
            // groupBox1 was sized for the list being shown, so its height -- and the
            // window's, which is exactly fitted to groupBox1 -- drops by the same
            // amount; reversing the operation restores it.
            int delta = shown ? height : -height;

            groupBoxCustomDirectories.Visible = shown;
            groupBox1.Height += delta;
            Height += delta;

            // The window is relocated only once it is on screen; before that it has no meaningful
            // position.
            if (Visible)
            {
                Rectangle screen = Screen.FromControl(this).WorkingArea;
                if (Bottom > screen.Bottom)
                    Top = Math.Max(screen.Top, screen.Bottom - Height);
            }
        }

        #endregion

        #region Supported Images

        private void ButtonImageTypes_Click(object sender, EventArgs e)
        {
            var menu = new ContextMenuStripEx();

            foreach (var extension in StandardImageExtensions)
                menu.Items.Add(CreateImageTypeMenuItem(extension));

            if (_customImageExtensions.Count > 0)
            {
                menu.Items.Add(new ToolStripSeparator());

                foreach (var extension in _customImageExtensions)
                    menu.Items.Add(CreateImageTypeMenuItem(extension));
            }

            var edit = new ToolStripMenuItem(Resources.Common_Edit);

            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(edit);

            menu.ItemClicked += (s, args) =>
            {
                // Separators and the Edit item carry no string Tag, so they toggle nothing here.
                if (args.ClickedItem is not ToolStripMenuItem clickedItem || clickedItem.Tag is not string)
                    return;

                clickedItem.Checked = !clickedItem.Checked;

                // The enabled set is read back from the whole menu after every toggle, so
                // _thumbnailExtensions always mirrors the check marks.
                _thumbnailExtensions = [.. menu.Items
                    .OfType<ToolStripMenuItem>()
                    .Where(menuItem => menuItem.Tag is string && menuItem.Checked)
                    .Select(menuItem => (string)menuItem.Tag)];
            };

            // The drop-down stays open across clicks; it is closed in code
            // once Edit is chosen.
            menu.Closing += (s, args) =>
            {
                if (args.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                    args.Cancel = true;
            };

            // The edit dialog is opened once this menu has closed.
            edit.Click += (s, args) =>
            {
                menu.Close();
                // BeginInvoke defers the modal dialog until the menu's close has finished, so the
                // dialog does not open while the drop-down is still closing.
                BeginInvoke(new Action(EditImageTypes));
            };

            // The menu is disposed once it has closed; while the form is alive
            // the disposal is deferred through the form's message queue.
            menu.Closed += (s, args) =>
            {
                // Unchecking every item would leave no type to search for, so the fallback set is
                // restored as the menu closes.
                EnsureImageExtensionsNotEmpty();

                // BeginInvoke needs a live handle; without one the menu is disposed right away.
                if (IsHandleCreated == false || IsDisposed || Disposing)
                    menu.Dispose();
                else
                    BeginInvoke(new Action(menu.Dispose));
            };

            ColorTheme.SetColor(menu, false);
            menu.Show(buttonImageTypes, new Point(0, buttonImageTypes.Height));
        }

        private ToolStripMenuItem CreateImageTypeMenuItem(string extension)
        {
            return new ToolStripMenuItem(extension)
            {
                Tag = extension,
                Checked = _thumbnailExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase),
                CheckOnClick = false
            };
        }

        private void EditImageTypes()
        {
            if (IsDisposed)
                return;

            // A snapshot taken before editing, used afterwards to tell newly added types from ones
            // that were already listed.
            var initialCustom = _customImageExtensions.ToList();

            using (var extForm = new ExtensionForm(initialCustom, Resources.AssignPreviews_ImageTypesTitle))
            {
                // The window opens below the image types button.
                extForm.StartPosition = FormStartPosition.Manual;
                extForm.Location = buttonImageTypes.PointToScreen(new Point(0, buttonImageTypes.Height));
                extForm.ShowDialog(this);

                // Entries that duplicate a standard type are dropped, because standard types
                // always appear in the menu on their own.
                _customImageExtensions = [.. NormalizeImageExtensions(extForm.TextBoxExtension.Lines)
                    .Where(ext => IsStandardImageExtension(ext) == false)];
            }

            var newCustom = _customImageExtensions;

            // Custom image types are fully under the user's control: an entry
            // that is no longer listed is no longer enabled.
            _thumbnailExtensions.RemoveAll(ext =>
                IsStandardImageExtension(ext) == false && newCustom.Contains(ext, StringComparer.OrdinalIgnoreCase) == false);

            // A newly listed type starts out enabled, so a custom type does not
            // have to be turned on again right after it has been added.
            foreach (var extension in newCustom)
            {
                if (initialCustom.Contains(extension, StringComparer.OrdinalIgnoreCase) == false &&
                    _thumbnailExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase) == false)
                {
                    _thumbnailExtensions.Add(extension);
                }
            }

            // The thumbnail search needs at least one type to look for.
            EnsureImageExtensionsNotEmpty();
        }

        private void EnsureImageExtensionsNotEmpty()
        {
            if (_thumbnailExtensions.Count == 0)
                _thumbnailExtensions.AddRange(FallbackImageExtensions);
        }

        private static bool IsStandardImageExtension(string extension)
        {
            return StandardImageExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Normalizes user-entered extensions into a list of distinct,
        /// dot-prefixed extensions.
        /// </summary>
        private static List<string> NormalizeImageExtensions(IEnumerable<string> extensions)
        {
            var result = new List<string>();

            if (extensions is null)
                return result;

            foreach (var extension in extensions)
            {
                // Input is accepted with or without a leading dot: " .tga ", "tga" and ".tga" all
                // become ".tga".
                var value = extension?.Trim().TrimStart('.');

                if (string.IsNullOrWhiteSpace(value))
                    continue;

                // Duplicates are compared case-insensitively; the first spelling entered wins, so
                // ".TGA" then ".tga" keeps ".TGA".
                if (result.Contains("." + value, StringComparer.OrdinalIgnoreCase))
                    continue;

                result.Add("." + value);
            }

            return result;
        }

        /// <summary>
        /// Extensions used to look for an asset thumbnail: every dot-prefixed
        /// type that is currently enabled.
        /// </summary>
        private string[] GetThumbExtensions()
        {
            var extensions = new List<string>();

            foreach (var extension in _thumbnailExtensions)
            {
                if (string.IsNullOrWhiteSpace(extension))
                    continue;

                // Same normalization as NormalizeImageExtensions, applied again because
                // _thumbnailExtensions also receives items that bypassed it.
                var value = extension.Trim().TrimStart('.');

                if (string.IsNullOrWhiteSpace(value))
                    continue;

                if (extensions.Contains("." + value, StringComparer.OrdinalIgnoreCase))
                    continue;

                extensions.Add("." + value);
            }

            // Never empty: a thumbnail search without extensions matches
            // everything and would pick an arbitrary file.
            if (extensions.Count == 0)
                extensions.AddRange(FallbackImageExtensions);

            return extensions.ToArray();
        }

        #endregion

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Settings are saved before the cancel check, so they are written even when the close
            // is refused.
            SaveSettings();

            // Closing mid-run would dispose the form while the run is still
            // driving it. Until the run has stopped (_processing cleared) and
            // the gallery operation has finished (_galleryOperationRunning
            // cleared), the close is refused.
            if (_processing || _galleryOperationRunning)
            {
                e.Cancel = true;
                return;
            }

            base.OnFormClosing(e);
        }

        private void SaveSettings()
        {
            Settings.Default.SearchDirs = (int)searchDirsData;

            // Custom directory paths that were removed from the displayed list must be removed from the saved list,
            // so only the items that remain in the list are saved

            // Save  all custom directories
            Settings.Default.CustomDirectoriesAll.Clear();
            // Every listed directory is saved, checked or not, so unchecked entries still reappear
            // next session.
            var items = listViewCustomDirectories.Items.Cast<ListViewItem>().Select(item => item.Text);
            Settings.Default.CustomDirectoriesAll.AddRange(items.ToArray());

            // Save checked custom directories
            Settings.Default.CustomDirectories.Clear();
            var itemsChecked = listViewCustomDirectories.CheckedItems.Cast<ListViewItem>().Select(item => item.Text);
            Settings.Default.CustomDirectories.AddRange(itemsChecked.ToArray());

            Settings.Default.checkBoxFilterDirs = checkBoxFilterDirs.Checked;
            Settings.Default.textBoxFilterDirs = textBoxFilterDirs.Text;

            Settings.Default.FallbackFreeImages = checkBoxFallbackFreeImages.Checked;
            Settings.Default.FallbackSharedProduct = checkBoxFallbackSharedProduct.Checked;
            Settings.Default.FallbackPreferMaskFolders = checkBoxFallbackPreferMaskFolders.Checked;
            Settings.Default.FallbackPdfCatalog = checkBoxFallbackPdf.Checked;
            Settings.Default.FallbackFolderMask = textBoxFallbackMask.Text;

            Settings.Default.SubDirectoriesLevel = (int)SubDirectoriesLevel.Value;
            Settings.Default.ParentDirectoryLevel = (int)ParentDirectoryLevel.Value;

            Settings.Default.DirectoryFilter = comboBoxDirectoryFilter.SelectedIndex;

            Settings.Default.Suffix = textBoxSuffix.Text;

            var suffix = GetComboboxValue(comboBoxSuffixMethod, Suffix.Default);
            Settings.Default.SuffixEnum = suffix.ToString();

            var fuzzyDifference = GetComboboxValue(comboBoxFuzzyDifference, FuzzyDifference.VeryDifferent);
            Settings.Default.SmartComparsion = trackBarSmartQuality.Value;
            Settings.Default.FuzzyDifference = fuzzyDifference.ToString();

            Settings.Default.SuffixSeparators = textBoxSuffixSeparators.Text;

            Settings.Default.SuffixSmart = textBoxSmart.Text;

            Settings.Default.ThumbnailExtensions.Clear();
            // GetThumbExtensions never returns an empty array, so the saved list always holds at
            // least the fallback types.
            Settings.Default.ThumbnailExtensions.AddRange(GetThumbExtensions());

            var customImageExtensions = new System.Collections.Specialized.StringCollection();
            customImageExtensions.AddRange(_customImageExtensions.ToArray());
            Settings.Default.CustomThumbnailExtensions = customImageExtensions;

            Settings.Default.PreviewSorting.Clear();
            // The order is positional: index 0 is high priority, 1 is low priority, 2 is
            // exclusions, which is how GetSortingExclusions reads them back.
            Settings.Default.PreviewSorting.Add(textBoxHighPriority.Text.Trim());
            Settings.Default.PreviewSorting.Add(textBoxLowPriority.Text.Trim());
            Settings.Default.PreviewSorting.Add(textBoxExclude.Text.Trim());

            Settings.Default.Save();
        }

        static void GetSortingExclusions(out List<string> sortingHigh, out List<string> sortingLow, out List<string> exclusions)
        {
            void ExtractValue(string input, ICollection<string> list)
            {
                if (string.IsNullOrWhiteSpace(input))
                    return;

                // Only text inside angle brackets counts; "<a> b <c>" yields "a" and "c", and the
                // lazy match stops at the first closing bracket.
                var regularExpression = new Regex(@"\<(.*?)\>");

                foreach (Match match in regularExpression.Matches(input.Trim()))
                {
                    if (match.Groups.Count >= 1)
                    {
                        var items = match.Groups[1].Value.Trim();

                        if (string.IsNullOrWhiteSpace(items) == false)
                            list.Add(items);
                    }
                }
            }

            sortingHigh = [];
            sortingLow = [];
            exclusions = [];

            var previewSorting = Settings.Default.PreviewSorting.Cast<string>().ToArray();

            // Shorter saved lists are tolerated: any missing slot leaves its list empty.
            if (previewSorting.Length > 0)
            {
                ExtractValue(previewSorting[0], sortingHigh);

                if (previewSorting.Length > 1)
                    ExtractValue(previewSorting[1], sortingLow);

                if (previewSorting.Length > 2)
                    ExtractValue(previewSorting[2], exclusions);
            }
        }

        #region AssignGallery

        /// <summary>
        /// True while the dialog drives a models run, which is the only run
        /// that ever writes the item thumbnails.
        /// </summary>
        private bool IsModelsRun => !_processMaterials && _galleryCategory == Configuration.AssetCategory.Models;

        /// <summary>
        /// Tells the dialog which gallery category it is about to act on and what the
        /// <c>Selected</c> option will apply to, then refreshes the labels.
        /// </summary>
        /// <param name="category">Gallery category shown on the Assign tab.</param>
        /// <param name="scope">Scope the <c>Selected</c> option will apply to.</param>
        /// <param name="count">Number of entries of that scope, displayed in the option's label.</param>
        public void SetGalleryScope(Configuration.AssetCategory category, GalleryScope scope, int count)
        {
            _galleryCategory = category;
            _galleryScope = scope;
            _galleryScopeCount = count;

            UpdateGalleryTexts();

            // The fallback sources only ever resolve an item's own thumbnail,
            // and a models run is the only run that writes them, so the whole
            // group is meaningless for every other category.
            groupBoxFallback.Enabled = IsModelsRun;
        }

        /// <summary>
        /// Rebuilds the texts that depend on both the selected scope and the
        /// gallery category, including the hint under the scope options.
        /// </summary>
        private void UpdateGalleryTexts()
        {
            string selected;
            string selectedHint;

            switch (_galleryScope)
            {
                case GalleryScope.FolderItems:
                    selected = Resources.AssignPreviews_GalleryScopeFolderItems;
                    selectedHint = Resources.AssignPreviews_GalleryClearHintFolderItems;
                    break;

                case GalleryScope.SelectedFolders:
                    selected = Resources.AssignPreviews_GalleryScopeSelectedFolders;
                    selectedHint = Resources.AssignPreviews_GalleryClearHintSelectedFolders;
                    break;

                default:
                    selected = Resources.AssignPreviews_GalleryScopeSelectedItems;
                    selectedHint = Resources.AssignPreviews_GalleryClearHintSelectedItems;
                    break;
            }

            string all;
            string allHint;

            // The category decides what "all" covers.
            switch (_galleryCategory)
            {
                case Configuration.AssetCategory.Materials:
                    all = Resources.AssignPreviews_GalleryScopeAllMaterials;
                    allHint = Resources.AssignPreviews_GalleryClearHintAllMaterials;
                    break;

                case Configuration.AssetCategory.IES:
                    all = Resources.AssignPreviews_GalleryScopeAllIES;
                    allHint = Resources.AssignPreviews_GalleryClearHintAllIES;
                    break;

                case Configuration.AssetCategory.Textures:
                    all = Resources.AssignPreviews_GalleryScopeAllTextures;
                    allHint = Resources.AssignPreviews_GalleryClearHintAllTextures;
                    break;

                default:
                    all = Resources.AssignPreviews_GalleryScopeAllModels;
                    allHint = Resources.AssignPreviews_GalleryClearHintAllModels;
                    break;
            }

            radioButtonScopeSelection.Text = string.Format(selected, _galleryScopeCount);
            radioButtonScopeAll.Text = all;
            labelClearGalleryHint.Text = radioButtonScopeAll.Checked ? allHint : selectedHint;
        }

        private void RadioButtonScope_CheckedChanged(object sender, EventArgs e)
        {
            UpdateGalleryTexts();
        }

        private void ButtonApplySorting_Click(object sender, EventArgs e)
        {
            RunGalleryOperation(clearGallery: false);
        }

        private void ButtonClearGallery_Click(object sender, EventArgs e)
        {
            var text = string.Concat(labelClearGalleryHint.Text, Environment.NewLine, Environment.NewLine,
                Resources.AssignPreviews_GalleryClearConfirm);

            var choice = MessageBox.Show(this, text,
                Resources.AssignPreviews_ClearGallery, MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

            if (choice != DialogResult.Yes)
                return;

            RunGalleryOperation(clearGallery: true);
        }

        /// <summary>
        /// Shared driver for the two gallery buttons: resolves the scope, persists the
        /// current sorting settings and hands everything to the engine.
        /// </summary>
        private void RunGalleryOperation(bool clearGallery)
        {
            bool useSelection = radioButtonScopeSelection.Checked;

            // For the "all" scope the item list stays empty and useSelection is false, which is
            // what signals a whole-gallery run.
            var items = useSelection
                ? _getProcessItems?.Invoke()?.ToList() ?? []
                : [];

            if (useSelection && items.Count == 0)
            {
                MessageBox.Show(this, Resources.AssignPreviews_GalleryNothingToProcess, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                return;
            }

            buttonApplySorting.Enabled = false;
            buttonClearGallery.Enabled = false;
            // This flag makes OnFormClosing refuse to close until the finally block below clears
            // it.
            _galleryOperationRunning = true;

            // closing the form while the gallery is being edited would dispose it under the running operation.
            buttonClose.Enabled = false;

            // the sorting patterns and the scope decide what the run does, so they
            // cannot be changed once it has started
            SetSettingsLocked(true);

            // Saved first, because GetSortingExclusions reads the patterns from Settings rather
            // than from the text boxes.
            SaveSettings();

            try
            {
                if (clearGallery)
                {
                    // Clearing is an ordinary sort with no priorities and a single exclusion
                    // pattern ".*", which matches every preview.
                    MaxScript.OnSortGallery([], [], [".*"], items, useSelection, progressBar1);
                }
                else
                {
                    GetSortingExclusions(out var sortingHigh, out var sortingLow, out var exclusions);

                    MaxScript.OnSortGallery(sortingHigh, sortingLow, exclusions, items, useSelection, progressBar1);
                }
            }
            finally
            {
                // The finally block restores the controls even when the operation throws, so the
                // dialog never stays locked.
                _galleryOperationRunning = false;
                SetSettingsLocked(false);
                buttonClose.Enabled = true;
                buttonApplySorting.Enabled = true;
                buttonClearGallery.Enabled = true;
            }
        }

        #endregion

        private void buttonAddSuffixSeparators_Click(object sender, EventArgs e)
        {
            var text = comboBoxSuffixSeparators.Text;
            var textControl = textBoxSuffixSeparators;

            UpdateData(text, textControl, add: true);
        }

        private void buttonAddSuffix_Click(object sender, EventArgs e)
        {
            var text = comboBoxSuffix.Text;
            var textControl = textBoxSuffix;

            // Once either the picked text or the existing field holds a REGEX: entry, the field is
            // replaced instead of appended to, since a regex entry cannot be combined with others.
            var regex = text.Contains("REGEX:", true) == false && textControl.Text.Contains("REGEX:", true) == false;

            UpdateData(text, textControl, add: regex);
        }

        private void buttonAddSmart_Click(object sender, EventArgs e)
        {
            var text = comboBoxSmart.Text;
            var textControl = textBoxSmart;

            var regex = text.Contains("REGEX:", true) == false && textControl.Text.Contains("REGEX:", true) == false;

            UpdateData(text, textControl, add: regex);
        }

        private static void UpdateData(string text, TextBox textControl, bool add = false)
        {
            text = text.Trim();

            if (add == false)
            {
                textControl.Text = text;
                return;
            }

            // A case-insensitive substring check already skips most duplicates; the token scan
            // below also catches entries written with inner spaces, such as "< a >".
            if (string.IsNullOrWhiteSpace(text) == false && textControl.Text.Contains(text, true) == false)
            {
                // Split with a capturing group keeps the "<...>" tokens in the output alongside
                // the text between them.
                var regularExpression = new Regex(@"(\<(?:\<??[^\<]*?\>))");
                var split = regularExpression.Split(textControl.Text);
                var exists = false;

                foreach (var match in split)
                {
                    if (match.StartsWith("<") && match.EndsWith(">"))
                    {
                        var result = match.TrimStart('<').TrimEnd('>').Trim();

                        if (string.IsNullOrWhiteSpace(result) == false)
                        {
                            // The token is rebuilt without inner padding so it compares equal to a
                            // trimmed "<a>" entry.
                            result = "<" + result + ">";

                            if (result.Equals(text, StringComparison.OrdinalIgnoreCase))
                            {
                                exists = true;
                                break;
                            }
                        }
                    }
                }

                if (exists == false)
                    textControl.Text += text;
            }
        }
    }
}
