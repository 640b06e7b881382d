/*
 * Edits a RelinkSettings instance's directory filters: a multiline text box of patterns, a
 * "recently used" list and an include/exclude mode. The constructor copies the current settings
 * into the controls. Recently used entries move into the text box through the ">" button or a
 * double-click, and the Delete key drops them. Settings are written back only in
 * buttonClose_Click, which rebuilds the filter set from the text box lines and merges it into the
 * recently used list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    public sealed partial class SearchDirsFilterForm : Prinotix.Forms.MetroForm
    {
        private readonly RelinkSettings settings;
        /// <summary>
        /// Same HashSet object as settings.FilterDirectories.Filters, so clearing or adding here
        /// changes the settings directly.
        /// </summary>
        private readonly HashSet<string> filters;
        /// <summary>
        /// Working copy of the recently used entries; the settings list is not touched until
        /// buttonClose_Click copies this back.
        /// </summary>
        private readonly List<string> mostUsed;
        public SearchDirsFilterForm(RelinkSettings settings)
        {
            this.settings = settings;
            this.InitializeComponent();
            this.mostUsed = this.settings.FilterDirectories.MostUsed.Distinct().ToList();

            // Ensures a "<FileName>" entry is always offered; it is stored lowercased, like the
            // filters saved in buttonClose_Click.
            if(!this.mostUsed.Any(txt => txt.Contains(@"<FileName>", true)))
                this.mostUsed.Add(@"<FileName>".ToLowerInvariant());

            this.textBoxExcludeList.Text = string.Join(Environment.NewLine, this.settings.FilterDirectories.Filters);
            this.filters = this.settings.FilterDirectories.Filters;

            // Setting Checked from false to true raises checkBoxDisable_CheckedChanged, so the two
            // panels start disabled when the saved setting says so.
            this.checkBoxDisable.Checked = this.settings.FilterDirectories.Disable;
            this.radioButtonExclude.Checked = this.settings.FilterDirectories.FilterType == RelinkSettings.FilterType.Exclude;
            this.radioButtonInclude.Checked = this.settings.FilterDirectories.FilterType == RelinkSettings.FilterType.Include;

            foreach(string item in this.mostUsed)
                this.listViewFilters.Items.Add(item);

            this.listViewFilters.DoubleClick += this.ListViewExtensions_DoubleClick;
            this.listViewFilters.KeyUp += this.ListViewExtensions_KeyPress;
            this.Shown += this.ExcludeCollectReplaceForm_Shown;

            this.ApplyLocalization();
            this.UpdateExcludeIncludeLabel();

            Localization.Properties.Resources.LocaleChanged += (s, e) => this.ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            this.Text = Resources.SearchFilter_Title;
            this.radioButtonInclude.Text = Resources.Forms_Include;
            this.radioButtonExclude.Text = Resources.Forms_Exclude;
            this.buttonClose.Text = Resources.Common_Close;
            this.checkBoxDisable.Text = Resources.Forms_Disable;
            this.label4.Text = Resources.Forms_RecentlyUsed;

            this.toolTip1.SetToolTip(this.label2, Resources.SearchFilter_HelpFilters);
            this.toolTip1.SetToolTip(this.label3, Resources.SearchFilter_HelpMostUsed);
        }

        private void UpdateExcludeIncludeLabel()
        {
            this.labelExcludeInclude.Text = this.radioButtonInclude.Checked
                ? Resources.Forms_Include
                : Resources.Forms_Exclude;
        }

        private void ExcludeCollectReplaceForm_Shown(object sender, EventArgs e)
        {
            ColorTheme.SetColor(this, false);

            // Narrows the column from the designer's 90 to 80 and the list by one pixel once the
            // form is shown and the theme is applied.
            this.columnHeader1.Width = 80;
            this.listViewFilters.Width -= 1;
        }

        private void buttonAddExclude_Click(object sender, EventArgs e)
        {
            // The existing text is trimmed and gets a trailing newline so appended entries start
            // on their own line; the final Trim drops the last newline.
            string filterExcludes = this.textBoxExcludeList.Text.Trim() + Environment.NewLine;

            foreach(ListViewItem item in this.listViewFilters.SelectedItems)
            {
                string txt = item.Text;

                // The test runs against the whole box text, not line by line, and against the text
                // as it was before this click. Example: box "bin", selected "obj" and "bin" gives
                // "bin\r\nobj".
                if(!this.textBoxExcludeList.Text.Contains(txt, true))
                    filterExcludes += txt + Environment.NewLine;
            }

            this.textBoxExcludeList.Text = filterExcludes.Trim();
        }

        private void ListViewExtensions_DoubleClick(object sender, EventArgs e)
        {
            this.buttonAddExclude.PerformClick();
        }

        private void ListViewExtensions_KeyPress(object sender, KeyEventArgs e)
        {
            if(e.KeyCode != Keys.Delete)
                return;

            // Snapshot with ToArray, because item.Remove() changes SelectedItems while the loop is
            // enumerating it.
            foreach(ListViewItem item in this.listViewFilters.SelectedItems.Cast<ListViewItem>().ToArray())
            {
                this.mostUsed.Remove(item.Text);
                item.Remove();
            }

        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Clears the shared set in the settings, so the text box becomes the only source of
            // filters.
            this.filters.Clear();
            var filterLines = this.textBoxExcludeList.Lines.ToList();

            foreach(string txt in filterLines)
            {
                // Lines are trimmed, blank lines skipped and entries lowercased; the set drops
                // repeats. Example: "  Bin ", "", "bin" gives just {"bin"}.
                string item = txt.Trim();

                if(string.IsNullOrWhiteSpace(item))
                    continue;

                this.filters.Add(item.ToLowerInvariant());
            }

            filterLines.Clear();
            // Older recently used entries come first, then the current filters, before duplicates
            // are removed.
            filterLines.AddRange(this.mostUsed);
            filterLines.AddRange(this.filters);

            filterLines = filterLines.Distinct().ToList();

            this.mostUsed.Clear();
            this.mostUsed.AddUnique(filterLines, true);
            this.mostUsed.AddUnique(this.filters, true);


            this.settings.FilterDirectories.MostUsed.Clear();
            foreach(string txt in this.mostUsed)
                this.settings.FilterDirectories.MostUsed.Add(txt);

            this.settings.FilterDirectories.Disable = this.checkBoxDisable.Checked;

            // The two checks set the type from whichever radio button is checked; if neither is
            // checked the stored type stays as it was.
            if(this.radioButtonExclude.Checked)
                this.settings.FilterDirectories.FilterType = RelinkSettings.FilterType.Exclude;

            if(this.radioButtonInclude.Checked)
                this.settings.FilterDirectories.FilterType = RelinkSettings.FilterType.Include;

            this.Close();
        }

        private void checkBoxDisable_CheckedChanged(object sender, EventArgs e)
        {
            this.panelExclude.Enabled = !this.checkBoxDisable.Checked;
            this.panelExtensions.Enabled = !this.checkBoxDisable.Checked;
        }

        private void radioButtonExclude_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateExcludeIncludeLabel();
        }

        private void radioButtonInclude_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateExcludeIncludeLabel();
        }
    }
}
