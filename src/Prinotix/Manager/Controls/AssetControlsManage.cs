/*
 * Links four caller-owned labels to modal settings dialogs and keeps each label's text and tooltip
 * in step with a shared RelinkSettings object. The constructor subscribes the click handlers and
 * fills every label once. Each handler raises RequireUpdateSettings, opens a dialog over the
 * parent window with the current Settings, then rebuilds that label's text and tooltip from
 * Settings. The three Update methods share one shape: a label showing a count, and a tooltip
 * listing at most five lines, with four entries plus "..." when there are more than five.
 */
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Label = Prinotix.Forms.Label;

namespace Prinotix.Manager.Controls
{
    using SortAssetsForm = Prinotix.Manager.Forms.SortAssetsForm;
    using SortAssetsFormSimple = Prinotix.Manager.Forms.SortAssetsFormSimple;
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Common controls for assets panels
    /// </summary>
    public sealed class AssetControlsManage
    {
        /// <summary>
        /// Chooses which sort dialog opens, whether the sort label is visible, and whether the sort
        /// tooltip gets an "active for" header line.
        /// </summary>
        private readonly AssetCategory _assetType;
        private readonly IWin32Window _parentWindow;
        private readonly ToolTipAdvanced toolTip1;
        private readonly Label linkLabelSort;
        private readonly Label LabelSearchDirsFilter;
        private readonly Label linkLabelExcludeCollect;
        private readonly Label linkLabelExcludeReplace;

        /// <summary>
        /// Read only when a handler or Update method runs, so a value swapped in through
        /// UpdateSettings is what the next dialog receives.
        /// </summary>
        private RelinkSettings Settings { get; set; }

        /// <summary>
        /// Require that a caller update it's settings info
        /// </summary>
        public event EventHandler RequireUpdateSettings;

        /// <summary>
        /// Create 
        /// </summary>
        public AssetControlsManage(RelinkSettings settings, AssetCategory assetType, IWin32Window parent, ToolTipAdvanced toolTip, Label linkLabelSort, Label labelSearchDirsFilter, Label linkLabelExcludeCollect, Label linkLabelExcludeReplace)
        {
            Settings = settings;
            _assetType = assetType;
            _parentWindow = parent;
            toolTip1 = toolTip;
            this.linkLabelSort = linkLabelSort;
            LabelSearchDirsFilter = labelSearchDirsFilter;
            this.linkLabelExcludeCollect = linkLabelExcludeCollect;
            this.linkLabelExcludeReplace = linkLabelExcludeReplace;
            // Only the sort label is hidden; its handler is still subscribed and its tooltip is
            // still built below.
            if (assetType == AssetCategory.Unknown)
            {
                this.linkLabelSort.Hide();
            }
            LabelSearchDirsFilter.Click += LabelSearchDirsFilter_Click;
            this.linkLabelExcludeCollect.Click += linkLabelExclude_LinkClicked;
            this.linkLabelExcludeReplace.Click += linkLabelExcludeReplace_LinkClicked;
            this.linkLabelSort.Click += linkLabelSort_LinkClicked;

            // Setup initial tooltips
            UpdateExcludeTooltips(linkLabelExcludeCollect, this.Settings.ExcludeCollectExtensions, this.Settings.DisableExcludeCollectExtensions, this.Settings.ExcludeCollectType);
            UpdateExcludeTooltips(linkLabelExcludeReplace, this.Settings.ExcludeReplaceExtensions, this.Settings.DisableExcludeReplacextensions, this.Settings.ExcludeReplaceType);
            UpdateSortTooltip();
            UpdateDirectoriesFilterTooltip();
        }

        /// <summary>
        /// Set the settings for this control
        /// </summary>
        public void UpdateSettings(RelinkSettings settings)
        {
            // Only swaps the reference; label text and tooltips keep their old values until the
            // matching label is next clicked.
            Settings = settings;
        }

        private void linkLabelExclude_LinkClicked(object sender, EventArgs e)
        {
            // Raised before the dialog is built, so a subscriber that calls UpdateSettings here
            // has its new Settings passed to the form.
            RequireUpdateSettings?.Invoke(this, EventArgs.Empty);

            // The tooltip is rebuilt after ShowDialog returns, whatever the dialog result, by
            // re-reading Settings.
            var form = new ExcludeCollectReplaceForm(Settings, ExcludeCollectReplaceForm.ExcludeType.Collect);
            form.ShowDialog(_parentWindow);

            UpdateExcludeTooltips(linkLabelExcludeCollect, Settings.ExcludeCollectExtensions, Settings.DisableExcludeCollectExtensions, Settings.ExcludeCollectType);
        }

        private void linkLabelExcludeReplace_LinkClicked(object sender, EventArgs e)
        {
            RequireUpdateSettings?.Invoke(this, EventArgs.Empty);

            // The replace label opens the same dialog in Rename mode and reads the ExcludeReplace
            // settings afterwards.
            var form = new ExcludeCollectReplaceForm(Settings, ExcludeCollectReplaceForm.ExcludeType.Rename);
            form.ShowDialog(_parentWindow);

            UpdateExcludeTooltips(linkLabelExcludeReplace, Settings.ExcludeReplaceExtensions, Settings.DisableExcludeReplacextensions, Settings.ExcludeReplaceType);
        }

        private void linkLabelSort_LinkClicked(object sender, EventArgs e)
        {
            RequireUpdateSettings?.Invoke(this, EventArgs.Empty);

            Form form;
            // Bitmap gets the simple sort dialog; every other category, Unknown included, gets the
            // full one.
            if (_assetType == AssetCategory.Bitmap)
            {
                form = new SortAssetsFormSimple(Settings);
            }
            else
            {
                form = new SortAssetsForm(Settings);
            }
            form.ShowDialog(_parentWindow);

            UpdateSortTooltip();
        }

        private void LabelSearchDirsFilter_Click(object sender, EventArgs e)
        {
            RequireUpdateSettings?.Invoke(this, EventArgs.Empty);

            var form = new SearchDirsFilterForm(Settings);
            form.ShowDialog(_parentWindow);

            UpdateDirectoriesFilterTooltip();
        }

        /// <summary>
        /// Writes "0" into the label when filtering is off, otherwise the filter type and the
        /// number of non-blank directories.
        /// </summary>
        private void UpdateDirectoriesFilterTooltip()
        {
            string tooltipText = Resources.AssetControlsManage_AdjustDirectoriesFiltersTooltip;
            // This check uses the raw list, so a list holding only blank entries reaches the else
            // branch and shows a count of 0.
            if (Settings.FilterDirectories.Disable || Settings.FilterDirectories.Filters.Count == 0)
            {
                tooltipText += Environment.NewLine + Resources.Common_CurrentlyDisabled;
                LabelSearchDirsFilter.Text = string.Format(Resources.AssetControlsManage_SearchDirsFiltersFormat, "0");
            }
            else
            {
                // Blank and whitespace entries are dropped before counting and listing, so the
                // label counts only real directories.
                var directoriesData = Settings.FilterDirectories.Filters.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
                var count = directoriesData.Count;
                // With 7 entries, RemoveRange(4, 3) keeps 4 and "..." is added, giving 5 lines;
                // exactly 5 entries are all shown.
                if (directoriesData.Count > 5)
                {
                    directoriesData.RemoveRange(4, directoriesData.Count - 4);
                    directoriesData.Add("...");
                }

                string type;
                if (Settings.FilterDirectories.FilterType == RelinkSettings.FilterType.Exclude)
                {
                    type = Resources.Forms_Exclude + ":";
                }
                else
                {
                    type = Resources.Forms_Include + ":";
                }

                // The separator goes between items, so the first directory has no tab: ["a","b"]
                // becomes "a", newline, tab, "b".
                tooltipText += Environment.NewLine + type + Environment.NewLine + string.Join(Environment.NewLine + "\t", directoriesData);
                
                // The count is taken before truncation, so the label can read 7 while the tooltip
                // lists 4 plus "...".
                LabelSearchDirsFilter.Text = string.Format(Resources.AssetControlsManage_SearchDirsFiltersFormat, $"{type} {count}");
            }

            toolTip1.SetToolTip(LabelSearchDirsFilter, tooltipText);
        }

        private void UpdateSortTooltip()
        {
            string tooltipText = Resources.AssetControlsManage_AdjustSortingTooltip;
            // Sorting counts as disabled when no sort settings are active or model sorting is off,
            // even if material sorting is on.
            if (Settings.GetActiveSortSettings().Count == 0 || !Settings.EnableSortModels)
            {
                tooltipText += Environment.NewLine + Resources.Common_CurrentlyDisabled;
                linkLabelSort.Text = string.Format(Resources.AssetControlsManage_SortSettingsFormat, 0);
            }
            else
            {
                // Only entries whose Value is true are listed, by their key's AssetType, so count
                // can be 0 even in this branch.
                List<string> sortData = Settings.GetActiveSortSettings().Where(item => item.Value).Select(item => item.Key.AssetType).ToList();
                var count = sortData.Count;
                if (sortData.Count > 5)
                {
                    sortData.RemoveRange(4, sortData.Count - 4);
                    sortData.Add("...");
                }

                var active = Resources.AssetControlsManage_ActiveForColon;
                // Bitmap tooltips list the entries with no header line.
                if (_assetType == AssetCategory.Bitmap)
                {
                    active = string.Empty;
                }
                else
                {
                    // This branch is reached only with EnableSortModels set, so the models word is
                    // always added here; the "and" word is added only when materials are enabled
                    // too.
                    if (Settings.EnableSortModels)
                    {
                        active += " " + Resources.CustomizeInterface_CategoryModels;
                        if (Settings.EnableSortMaterials)
                        {
                            active += " " + Resources.Common_AndWord;
                        }
                    }
                    if (Settings.EnableSortMaterials)
                    {
                        active += " " + Resources.CustomizeInterface_CategoryMaterials;
                    }
                    // Ends the header so the first listed asset type starts on its own line.
                    active += Environment.NewLine;
                }

                tooltipText += Environment.NewLine + active + string.Join(Environment.NewLine + "\t", sortData);

                linkLabelSort.Text = string.Format(Resources.AssetControlsManage_SortSettingsFormat, count);
            }
            toolTip1.SetToolTip(linkLabelSort, tooltipText);
        }

        /// <summary>
        /// Used for both the collect and the replace label; type picks exclusion or inclusion
        /// wording for both the tooltip and the count text.
        /// </summary>
        private void UpdateExcludeTooltips(Control excludeLabel, IReadOnlyCollection<string> excludeExtensions, bool disableExclude, RelinkSettings.FilterType type)
        {
            string tooltipText;
            if (type == RelinkSettings.FilterType.Exclude)
            {
                tooltipText = Resources.AssetControlsManage_ConfigureExclusionTooltip;
            }
            else
            {
                tooltipText = Resources.AssetControlsManage_ConfigureInclusionTooltip;
            }
            // A disable flag or an empty extension list both show a count of 0.
            if (disableExclude || excludeExtensions.Count == 0)
            {
                tooltipText += Environment.NewLine + Resources.Common_CurrentlyDisabled;
                if (type == RelinkSettings.FilterType.Exclude)
                {
                    excludeLabel.Text = string.Format(Resources.AssetControlsManage_ExcludeCountFormat, 0);
                }
                else
                {
                    excludeLabel.Text = string.Format(Resources.AssetControlsManage_IncludeCountFormat, 0);
                }
            }
            else
            {
                // Truncation works on this copy, leaving the settings collection untouched.
                var excludeData = excludeExtensions.ToList();
                if (excludeData.Count > 5)
                {
                    excludeData.RemoveRange(4, excludeData.Count - 4);
                    excludeData.Add("...");
                }

                tooltipText += Environment.NewLine + Resources.AssetControlsManage_ActiveColon + Environment.NewLine + string.Join(Environment.NewLine + "\t", excludeData);

                if (type == RelinkSettings.FilterType.Exclude)
                {
                    // Uses the full collection count, so 9 extensions show as 9 while the tooltip
                    // lists 4 plus "...".
                    excludeLabel.Text = string.Format(Resources.AssetControlsManage_ExcludeCountFormat, excludeExtensions.Count);
                }
                else
                {
                    excludeLabel.Text = string.Format(Resources.AssetControlsManage_IncludeCountFormat, excludeExtensions.Count);
                }
            }

            // Replaces any tooltip set on this label earlier.
            toolTip1.SetToolTip(excludeLabel, tooltipText);
        }
    }
}
