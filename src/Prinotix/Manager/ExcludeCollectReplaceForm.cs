/*
 * Edits one of the two extension filters held in a RelinkSettings object, either the collecting
 * filter or the find-and-replace filter, as chosen by ExcludeType in the constructor. The
 * constructor copies the chosen list, its disable flag and its filter type into the controls, and
 * fills a recently used list from the settings. The user types extensions one per line, or moves
 * selected recent entries into the text box with the arrow button or a double click, and removes
 * recent entries with Delete. Clicking Close, or pressing Escape, normalizes the typed lines into
 * the extension list, merges them into the recently used list, and writes the flag and filter type
 * back for the chosen branch. The radio button and checkbox handlers keep the title, the label and
 * the panels' enabled state in step with the controls.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Edits one extension filter of RelinkSettings, for collecting or for find-and-replace, and
    /// writes it back when Close is clicked.
    /// </summary>
    public sealed class ExcludeCollectReplaceForm : MetroForm
    {
        /// <summary>
        /// Chooses which filter the constructor reads and buttonClose_Click writes; both switches
        /// throw ArgumentOutOfRangeException for any other value.
        /// </summary>
        public enum ExcludeType
        {
            /// <summary>
            /// Selects ExcludeCollectExtensions, DisableExcludeCollectExtensions and
            /// ExcludeCollectType.
            /// </summary>
            Collect = 0,
            /// <summary>
            /// Selects the find-and-replace settings.
            /// </summary>
            Rename = 1
        }

        /// <summary>
        /// The settings object that the constructor reads from and buttonClose_Click writes to.
        /// </summary>
        private readonly RelinkSettings settings = null;
        private readonly ExcludeType type = ExcludeType.Collect;
        /// <summary>
        /// Extension list of the chosen filter. The text box is loaded from it, and on close it is
        /// cleared and refilled from the text box.
        /// </summary>
        private readonly List<string> extensions = null;
        /// <summary>
        /// A new list built by Distinct().ToList(), so Delete in the list view changes only this
        /// list until buttonClose_Click writes it into the settings.
        /// </summary>
        private readonly List<string> mostUsedExtensions = null;
        /// <summary>
        /// Title prefix for the chosen filter, which UpdateTitle joins with the Include or Exclude
        /// text.
        /// </summary>
        private string _baseTitle;

        private IContainer components = null;
        private TextBoxEx textBoxExcludeList;
        private Prinotix.Forms.Label labelExcludeInclude;
        private Prinotix.Forms.Label label2;
        private Panel panelExclude;
        private Panel panel2;
        private Panel panel3;
        private Panel panelExtensions;
        private Prinotix.Forms.Button buttonClose;
        private Prinotix.Forms.CheckBox checkBoxDisable;
        private Prinotix.Forms.Label label3;
        private Prinotix.Forms.Label label4;
        private Panel panel4;
        private Prinotix.Forms.Button buttonAddExclude;
        private ListViewExtended listViewExtensions;
        private ColumnHeader columnHeader1;
        private ToolTipAdvanced toolTip1;
        private Prinotix.Forms.RadioButton radioButtonInclude;
        private Prinotix.Forms.RadioButton radioButtonExclude;

        public ExcludeCollectReplaceForm(RelinkSettings settings, ExcludeType type)
        {
            this.settings = settings;
            this.type = type;

            this.InitializeComponent();

            switch (type)
            {
                case ExcludeType.Collect:
                    // The base title is set before the radio buttons change, because their
                    // CheckedChanged handlers rebuild the title from it.
                    this._baseTitle = Resources.ExcludeCollect_TitleCollection;
                    this.extensions = settings.ExcludeCollectExtensions;
                    this.checkBoxDisable.Checked = settings.DisableExcludeCollectExtensions;
                    // Setting Checked fires the handlers wired in InitializeComponent, so the
                    // panels' enabled state and the title follow the loaded settings.
                    this.radioButtonExclude.Checked = settings.ExcludeCollectType == RelinkSettings.FilterType.Exclude;
                    this.radioButtonInclude.Checked = settings.ExcludeCollectType == RelinkSettings.FilterType.Include;
                    break;

                case ExcludeType.Rename:
                    this._baseTitle = Resources.ExcludeCollect_TitleFindReplace;
                    this.extensions = settings.ExcludeReplaceExtensions;
                    this.checkBoxDisable.Checked = settings.DisableExcludeReplacextensions;
                    this.radioButtonExclude.Checked = settings.ExcludeReplaceType == RelinkSettings.FilterType.Exclude;
                    this.radioButtonInclude.Checked = settings.ExcludeReplaceType == RelinkSettings.FilterType.Include;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            // Duplicates in the stored list are dropped before they are shown.
            this.mostUsedExtensions = settings.MostUsedExtensions.Distinct().ToList();

            // For example [".txt", ".log"] shows as two lines, and an empty list leaves the box
            // empty.
            this.textBoxExcludeList.Text = String.Join(Environment.NewLine, this.extensions);
            foreach (string ext in this.mostUsedExtensions)
                this.listViewExtensions.Items.Add(ext);

            this.listViewExtensions.DoubleClick += this.ListViewExtensions_DoubleClick;
            this.listViewExtensions.KeyUp += this.ListViewExtensions_KeyPress;
            this.Shown += this.ExcludeCollectReplaceForm_Shown;

            // Replaces the designer's fixed English texts and tooltips with the resource strings.
            this.ApplyLocalization();
            // Called here as well, because no CheckedChanged event fires when the stored type
            // matches the designer default of Exclude.
            this.UpdateTitle();
        }

        private void ApplyLocalization()
        {
            this.radioButtonInclude.Text = Resources.Forms_Include;
            this.radioButtonExclude.Text = Resources.Forms_Exclude;
            this.buttonClose.Text = Resources.Common_Close;
            this.checkBoxDisable.Text = Resources.Forms_Disable;
            this.label4.Text = Resources.Forms_RecentlyUsed;
            toolTip1.SetToolTip(label2, Resources.ExcludeCollect_HelpExtensions);
            toolTip1.SetToolTip(label3, Resources.ExcludeCollect_HelpMostUsed);
        }

        /// <summary>
        /// Include wins only when its radio button is checked. In every other case, including
        /// neither being checked, the Exclude text is used, and the title becomes the base title, a
        /// colon and a space, then that text.
        /// </summary>
        private void UpdateTitle()
        {
            string label = this.radioButtonInclude.Checked ? Resources.Forms_Include : Resources.Forms_Exclude;
            this.labelExcludeInclude.Text = label;
            this.Text = this._baseTitle + ": " + label;
        }

        /// <summary>
        /// Applies the color theme once the form is first displayed, after the constructor has
        /// loaded the controls.
        /// </summary>
        private void ExcludeCollectReplaceForm_Shown(object sender, EventArgs e)
        {
            ColorTheme.SetColor(this, false);

            this.columnHeader1.Width = 80;
            this.listViewExtensions.Width -= 1;
        }

        private void buttonAddExclude_Click(object sender, EventArgs e)
        {
            // The text is trimmed before a newline is appended, so new entries always start on a
            // fresh line. The final Trim drops the trailing newline, and the leading one when the
            // box was empty.
            string newText = this.textBoxExcludeList.Text.Trim() + Environment.NewLine;
            // Example: the box holds ".txt" and ".log" and ".txt" are selected; newText becomes
            // ".txt", ".log" on separate lines, and the existing ".txt" is not added twice.
            foreach (ListViewItem item in this.listViewExtensions.SelectedItems)
            {
                string ext = item.Text;
                // The check runs against the whole text box, not against single lines.
                if (!this.textBoxExcludeList.Text.Contains(ext, true))
                    newText += ext + Environment.NewLine;
            }

            this.textBoxExcludeList.Text = newText.Trim();
        }

        /// <summary>
        /// Runs the same path as the arrow button, so every selected item is added, not only the
        /// one double-clicked.
        /// </summary>
        private void ListViewExtensions_DoubleClick(object sender, EventArgs e)
            => this.buttonAddExclude.PerformClick();

        private void ListViewExtensions_KeyPress(object sender, KeyEventArgs e)
        {
            // This runs on KeyUp, and any key other than Delete is ignored.
            if (e.KeyCode != Keys.Delete)
                return;

            // ToArray takes a snapshot first, because removing items while enumerating
            // SelectedItems would change the collection being walked.
            foreach (var item in this.listViewExtensions.SelectedItems.Cast<ListViewItem>().ToArray())
            {
                // The entry is removed from the local list as well as from the view, so
                // buttonClose_Click does not write it back to the settings.
                this.mostUsedExtensions.Remove(item.Text);
                item.Remove();
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // The list is cleared and refilled in place, and nothing assigns it back to the
            // settings, so the saved extensions are whatever this list holds afterwards.
            this.extensions.Clear();
            // Kept as a List because the same variable is reused below as the scratch list for the
            // recently used merge.
            var excludeLines = this.textBoxExcludeList.Lines.ToList();
            foreach (string line in excludeLines)
            {
                // All leading dots are stripped, and one dot is added back after lowercasing, so
                // "Txt", ".TXT" and "..txt" all become ".txt". Blank lines are skipped.
                string ext = line.TrimStart(new []{'.'});
                if (!String.IsNullOrWhiteSpace(ext))
                    this.extensions.AddUnique("." + ext.ToLowerInvariant(), true);
            }

            // The recently used list is rebuilt with the earlier entries first and this dialog's
            // extensions after them. Distinct uses the default comparer, so it only drops exact
            // duplicates.
            excludeLines.Clear();
            // Example: recent [".doc"] and extensions [".txt", ".doc"] give [".doc", ".txt",
            // ".doc"], and Distinct reduces this to [".doc", ".txt"].
            excludeLines.AddRange(this.mostUsedExtensions);
            excludeLines.AddRange(this.extensions);
            excludeLines = excludeLines.Distinct().ToList();
            this.mostUsedExtensions.Clear();

            this.mostUsedExtensions.AddUnique(excludeLines, true);
            this.mostUsedExtensions.AddUnique(this.extensions, true);

            // The settings list is emptied and refilled item by item, so the existing list object
            // is updated rather than replaced.
            this.settings.MostUsedExtensions.Clear();
            foreach (string ext in this.mostUsedExtensions)
                this.settings.MostUsedExtensions.Add(ext);

            switch (this.type)
            {
                case ExcludeType.Collect:
                    this.settings.DisableExcludeCollectExtensions = this.checkBoxDisable.Checked;
                    // If neither radio button is checked, the stored filter type stays as it was.
                    if (this.radioButtonExclude.Checked)
                        this.settings.ExcludeCollectType = RelinkSettings.FilterType.Exclude;
                    if (this.radioButtonInclude.Checked)
                        this.settings.ExcludeCollectType = RelinkSettings.FilterType.Include;
                    break;

                case ExcludeType.Rename:
                    this.settings.DisableExcludeReplacextensions = this.checkBoxDisable.Checked;
                    if (this.radioButtonExclude.Checked)
                        this.settings.ExcludeReplaceType = RelinkSettings.FilterType.Exclude;
                    if (this.radioButtonInclude.Checked)
                        this.settings.ExcludeReplaceType = RelinkSettings.FilterType.Include;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("type", this.type, null);
            }

            // buttonClose is also the form's CancelButton, so pressing Escape runs this same
            // handler and saves too.
            this.Close();
        }

        /// <summary>
        /// This also fires when the constructor sets Checked to true from the settings, so a
        /// disabled filter opens with both panels greyed out.
        /// </summary>
        private void checkBoxDisable_CheckedChanged(object sender, EventArgs e)
        {
            // This only greys out the editors. Their contents are still saved on close.
            this.panelExclude.Enabled = !this.checkBoxDisable.Checked;
            this.panelExtensions.Enabled = !this.checkBoxDisable.Checked;
        }

        /// <summary>
        /// Checking one radio button unchecks the other, so UpdateTitle can run twice for one
        /// switch, and the second call gives the same result.
        /// </summary>
        private void radioButtonExclude_CheckedChanged(object sender, EventArgs e) => this.UpdateTitle();
        private void radioButtonInclude_CheckedChanged(object sender, EventArgs e) => this.UpdateTitle();

        /// <summary>
        /// Builds the designer layout. Because the text box and the list view are docked to the
        /// bottom of left-docked panels, the help labels stay above them. buttonClose returns
        /// DialogResult.OK and also serves as CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.textBoxExcludeList = new Prinotix.Forms.TextBoxEx();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.label2 = new Prinotix.Forms.Label();
            this.label3 = new Prinotix.Forms.Label();
            this.labelExcludeInclude = new Prinotix.Forms.Label();
            this.panelExclude = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.radioButtonInclude = new Prinotix.Forms.RadioButton();
            this.radioButtonExclude = new Prinotix.Forms.RadioButton();
            this.buttonClose = new Prinotix.Forms.Button();
            this.checkBoxDisable = new Prinotix.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.buttonAddExclude = new Prinotix.Forms.Button();
            this.panelExtensions = new System.Windows.Forms.Panel();
            this.listViewExtensions = new Prinotix.Forms.ListViewExtended();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.label4 = new Prinotix.Forms.Label();
            this.panelExclude.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panelExtensions.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(267, 0);
            // 
            // textBoxExcludeList
            // 
            this.textBoxExcludeList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBoxExcludeList.Location = new System.Drawing.Point(3, 23);
            this.textBoxExcludeList.Multiline = true;
            this.textBoxExcludeList.Name = "textBoxExcludeList";
            this.textBoxExcludeList.Size = new System.Drawing.Size(115, 208);
            this.textBoxExcludeList.TabIndex = 1;
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 250;
            this.toolTip1.ShowAlways = true;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Location = new System.Drawing.Point(100, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(15, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "?";
            this.toolTip1.SetToolTip(this.label2, "Type one per line or add from the recently used list");
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label3.Location = new System.Drawing.Point(100, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(15, 15);
            this.label3.TabIndex = 3;
            this.label3.Text = "?";
            this.toolTip1.SetToolTip(this.label3, "List of most used extensions\r\nJust to simplify reusing");
            // 
            // labelExcludeInclude
            // 
            this.labelExcludeInclude.AutoSize = true;
            this.labelExcludeInclude.Location = new System.Drawing.Point(3, 4);
            this.labelExcludeInclude.Name = "labelExcludeInclude";
            this.labelExcludeInclude.Size = new System.Drawing.Size(48, 13);
            this.labelExcludeInclude.TabIndex = 2;
            this.labelExcludeInclude.Text = "Exclude:";
            // 
            // panelExclude
            // 
            this.panelExclude.Controls.Add(this.textBoxExcludeList);
            this.panelExclude.Controls.Add(this.label2);
            this.panelExclude.Controls.Add(this.labelExcludeInclude);
            this.panelExclude.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelExclude.Location = new System.Drawing.Point(144, 0);
            this.panelExclude.Name = "panelExclude";
            this.panelExclude.Padding = new System.Windows.Forms.Padding(3);
            this.panelExclude.Size = new System.Drawing.Size(121, 234);
            this.panelExclude.TabIndex = 4;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.radioButtonInclude);
            this.panel2.Controls.Add(this.radioButtonExclude);
            this.panel2.Controls.Add(this.buttonClose);
            this.panel2.Controls.Add(this.checkBoxDisable);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 238);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(267, 59);
            this.panel2.TabIndex = 5;
            // 
            // radioButtonInclude
            // 
            this.radioButtonInclude.AutoSize = true;
            this.radioButtonInclude.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.radioButtonInclude.Location = new System.Drawing.Point(9, 12);
            this.radioButtonInclude.Name = "radioButtonInclude";
            this.radioButtonInclude.Size = new System.Drawing.Size(58, 18);
            this.radioButtonInclude.TabIndex = 3;
            this.radioButtonInclude.Text = "Include";
            this.radioButtonInclude.UseVisualStyleBackColor = true;
            this.radioButtonInclude.CheckedChanged += new System.EventHandler(this.radioButtonInclude_CheckedChanged);
            // 
            // radioButtonExclude
            // 
            this.radioButtonExclude.AutoSize = true;
            this.radioButtonExclude.Checked = true;
            this.radioButtonExclude.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.radioButtonExclude.Location = new System.Drawing.Point(9, 32);
            this.radioButtonExclude.Name = "radioButtonExclude";
            this.radioButtonExclude.Size = new System.Drawing.Size(62, 18);
            this.radioButtonExclude.TabIndex = 2;
            this.radioButtonExclude.TabStop = true;
            this.radioButtonExclude.Text = "Exclude";
            this.radioButtonExclude.UseVisualStyleBackColor = true;
            this.radioButtonExclude.CheckedChanged += new System.EventHandler(this.radioButtonExclude_CheckedChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonClose.Location = new System.Drawing.Point(141, 27);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(121, 26);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // checkBoxDisable
            // 
            this.checkBoxDisable.AutoSize = true;
            this.checkBoxDisable.Location = new System.Drawing.Point(140, 6);
            this.checkBoxDisable.Name = "checkBoxDisable";
            this.checkBoxDisable.Size = new System.Drawing.Size(58, 18);
            this.checkBoxDisable.TabIndex = 0;
            this.checkBoxDisable.Text = "Disable";
            this.checkBoxDisable.UseVisualStyleBackColor = true;
            this.checkBoxDisable.CheckedChanged += new System.EventHandler(this.checkBoxDisable_CheckedChanged);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panelExclude);
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Controls.Add(this.panelExtensions);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(267, 234);
            this.panel3.TabIndex = 6;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.buttonAddExclude);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(121, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(23, 234);
            this.panel4.TabIndex = 5;
            // 
            // buttonAddExclude
            // 
            this.buttonAddExclude.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonAddExclude.Location = new System.Drawing.Point(4, 111);
            this.buttonAddExclude.Name = "buttonAddExclude";
            this.buttonAddExclude.Size = new System.Drawing.Size(15, 23);
            this.buttonAddExclude.TabIndex = 0;
            this.buttonAddExclude.Text = ">";
            this.buttonAddExclude.UseVisualStyleBackColor = true;
            this.buttonAddExclude.Click += new System.EventHandler(this.buttonAddExclude_Click);
            // 
            // panelExtensions
            // 
            this.panelExtensions.Controls.Add(this.listViewExtensions);
            this.panelExtensions.Controls.Add(this.label3);
            this.panelExtensions.Controls.Add(this.label4);
            this.panelExtensions.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelExtensions.Location = new System.Drawing.Point(0, 0);
            this.panelExtensions.Name = "panelExtensions";
            this.panelExtensions.Padding = new System.Windows.Forms.Padding(3);
            this.panelExtensions.Size = new System.Drawing.Size(121, 234);
            this.panelExtensions.TabIndex = 6;
            // 
            // listViewExtensions
            // 
            this.listViewExtensions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewExtensions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewExtensions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.listViewExtensions.FullRowSelect = true;
            this.listViewExtensions.GridLines = true;
            this.listViewExtensions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewExtensions.HideSelection = false;
            this.listViewExtensions.ImageSize = 0;
            this.listViewExtensions.Location = new System.Drawing.Point(3, 23);
            this.listViewExtensions.Name = "listViewExtensions";
            this.listViewExtensions.Size = new System.Drawing.Size(115, 208);
            this.listViewExtensions.TabIndex = 4;
            this.listViewExtensions.UseCompatibleStateImageBehavior = false;
            this.listViewExtensions.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 90;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0, 4);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Recently used:";
            // 
            // ExcludeCollectReplaceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(267, 297);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExcludeCollectReplaceForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Exclude from Collecting";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.panelExclude.ResumeLayout(false);
            this.panelExclude.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panelExtensions.ResumeLayout(false);
            this.panelExtensions.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The tooltip was created with components as its container, so disposing components here
        /// also disposes the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();

            base.Dispose(disposing);
        }
    }
}
