/*
 * Runs a file search inside a small modal progress dialog and exposes the results and statistics
 * once it ends. The wrapper builds the nested form, and the form owns the search object. The form
 * starts the search from its Load handler and refreshes its labels and progress bar on each
 * found-items event. The wrapper's Completed handler copies the elapsed time, folder count and
 * cancel flag, then closes the form. Every close passes through FormClosing, which stops the
 * search, asks for confirmation when the user cancels mid-search, and refuses to close while the
 * search is still busy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.IO.WinApi;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Resources;
using Label = Prinotix.Forms.Label;
using ProgressBar = Prinotix.Forms.ProgressBar;
using WindowWrapper = Prinotix.Manager.Install.WindowWrapper;

namespace Prinotix.Manager.Finder
{
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    public class AssetSearch
    {
        readonly SearchForm _searchForm;

        /// <summary>
        /// Completed is subscribed before the dialog can be shown, so the statistics below are
        /// filled in and the form closes even when the search finishes at once inside StartSearch.
        /// </summary>
        public AssetSearch(Plugin plugin, string[] directories, string[] searchFiles, bool includeSubDirs, bool firstFileOnly = true, bool optimizeDirectories = true)
        {
            _searchForm = new SearchForm(plugin, directories.ToList(), searchFiles.ToList(), includeSubDirs, firstFileOnly, optimizeDirectories);
            _searchForm.SearchClass.Completed += _searchClass_Completed;
        }

        public Form Form => _searchForm;

        /// <summary>
        /// Each read copies the current found list into a new array. Start blocks until the dialog
        /// closes, so reading this afterwards gives the final set.
        /// </summary>
        public FileFindData[] FoundFiles => _searchForm.SearchClass.FoundFiles.ToArray();

        public TimeSpan ElapsedTime { get; private set; }

        public long SearchInFolders { get; private set; }

        public bool Cancel { get; private set; }

        /// <summary>
        /// Parents the dialog to the window whose handle MaxScript.GetMaxHWND returns.
        /// </summary>
        public void Start()
        {
            var wnd = new WindowWrapper(MaxScript.GetMaxHWND());
            Start(wnd);
        }

        /// <summary>
        /// ShowDialog blocks until the form closes, either on search completion or after the user
        /// confirms cancelling.
        /// </summary>
        public void Start(IWin32Window parent)
        {
            _searchForm.ShowDialog(parent);
        }

        /// <summary>
        /// The statistics are stored before the close, so they are set by the time ShowDialog
        /// returns. InvokeIfNeeded runs Close on the form's thread even if Completed is raised from
        /// another thread.
        /// </summary>
        void _searchClass_Completed(object sender, AddItemsEventArgs e)
        {
            ElapsedTime = e.ElapsedTime;
            SearchInFolders = e.FoldersCount;
            Cancel = e.Cancel;
            
            _searchForm.InvokeIfNeeded(() =>
            {
                _searchForm.Close();
                return;
            });
        }

        class SearchForm : Form
        {
            readonly System.Collections.Generic.List<string> _directories;
            readonly System.Collections.Generic.List<string> _searchFiles;
            readonly bool _includeSubDirs;
            readonly bool _firstFileOnly;
            readonly bool _optimizeDirectories;
            /// <summary>
            /// Fractional counter that paces the progress bar: it grows by 0.1 per found-items
            /// event, and the bar steps once the counter passes 1.0.
            /// </summary>
            private double _progressBarVal;
            private const bool ShowWithoutActivationValue = true;
            /// <summary>
            /// Level passed to StartSearch when subfolders are included; without them the level is
            /// 1.
            /// </summary>
            private const int SearchAllSubfolders = -1;
            internal readonly Search SearchClass;
            private readonly Plugin _plugin;

            public SearchForm(Plugin plugin, System.Collections.Generic.List<string> directories, System.Collections.Generic.List<string> searchFiles, bool includeSubDirs, bool firstFileOnly = true, bool optimizeDirectories = true)
            {
                InitializeComponent();

                Text = Resources.SearchForm_Title;
                stopButton.Text = Resources.Common_Cancel;

                _plugin = plugin;
                // Defaults to OK so that any close not started by the Cancel button (click or Esc)
                // takes the non-cancel branch of FindForm_FormClosing.
                DialogResult = DialogResult.OK;
                _directories = directories;
                _searchFiles = searchFiles;
                _firstFileOnly = firstFileOnly;
                _optimizeDirectories = optimizeDirectories;
                _includeSubDirs = includeSubDirs;

                SearchClass = new Search(AssetCategory.GeometryAssert);

                _progressBarVal = 0.1;

                SearchClass.FoundItems += searchClass_FoundItemsHandler;

                // Scales the designer height by the DPI factor; the width is left as designed.
                this.Height = (int)((double)Height * Images.GetDpiScaleFactor());

                Disposed += SearchForm_Disposed;
            }

            private void SearchForm_Disposed(object sender, EventArgs e)
            {
            }

            /// <summary>
            /// Shows the current directory, mm:ss elapsed and counts for each batch. Only the
            /// Minutes and Seconds parts are shown, so 1h05m03s displays as 05:03.
            /// </summary>
            private void searchClass_FoundItemsHandler(object sender, AddItemsEventArgs e)
            {
                searchDirectoryLabel.Text = Prinotix.Strings.GetShortPath(e.Directory, searchDirectoryLabel);
                timeLabel.Text = $@"{e.ElapsedTime.Minutes:00}:{e.ElapsedTime.Seconds:00}";
                
                // The FindList format also reports how many names were requested; the other format
                // shows only found and folder counts.
                if (SearchClass.SearchFlag == Prinotix.Configuration.SearchFlags.FindList)
                {
                    labelFound.Text = string.Format(Resources.SearchForm_FindItemsFromFormat, SearchClass.FoundFiles.Count, _searchFiles.Count, e.FoldersCount);
                }
                else
                {
                    labelFound.Text = string.Format(Resources.SearchForm_FindItemsFormat, SearchClass.FoundFiles.Count, e.FoldersCount);
                }

                this._progressBarVal += 0.1;

                // Wraps the bar back to 5 when it is full, so it keeps cycling as an activity
                // indicator instead of stalling at the maximum.
                if ((this.progressBar.Value + 1) > this.progressBar.Maximum)
                {
                    //reset progress bar
                    this.progressBar.Value = 5;
                }

                // Steps only once the counter exceeds 1.0. Starting from 0.1 at +0.1 per event,
                // about ten events pass before the first step. After a step the counter restarts
                // at 0.2, so later steps come slightly sooner.
                if ((!(this._progressBarVal > 1.0)) || ((this.progressBar.Value + 1) > this.progressBar.Maximum))
                {
                    return;
                }

                this.progressBar.Value += 1;
                _progressBarVal = 0.2;
            }

            /// <summary>
            /// Setting Cancel makes FindForm_FormClosing treat this close as a user cancel and ask
            /// before stopping.
            /// </summary>
            private void StopButton_Click(object sender, EventArgs e)
            {
                DialogResult = DialogResult.Cancel;

                Close();
            }

            private void FindForm_FormClosing(object sender, FormClosingEventArgs e)
            {
                // Another handler has already vetoed the close while searching, so that decision
                // is left alone.
                if (e.Cancel && SearchClass.IsBusy)
                {
                    return;
                }

                // The search is paused while the question is shown and resumed whichever answer is
                // given. No keeps the form open and resets the result to OK; Yes stops the search.
                if ((DialogResult == DialogResult.Cancel) && SearchClass.IsBusy)
                {
                    SearchClass.Paused = true;

                    if (MessageBox.Show(this, Resources.SearchForm_CancelOperationQuestion, Resources.Common_Cancel, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                    {
                        e.Cancel = true;

                        DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        SearchClass.Stop();
                    }

                    SearchClass.Paused = false;
                }
                else
                {
                    // Any other close, including the one from the Completed handler, counts as
                    // normal completion and stops the search.
                    DialogResult = DialogResult.OK;

                    SearchClass.Stop();
                }

                // A stopped search may still be winding down, so the close is vetoed while it is
                // busy. A later Close, such as the Completed handler's, finishes it.
                if (SearchClass.IsBusy)
                {
                    e.Cancel = true;
                }
            }

            private void FindForm_Shown(object sender, EventArgs e)
            {
                Invalidate(true);
            }

            private void SearchForm_Load(object sender, EventArgs e)
            {
                // Starting from Load means the search runs only while the dialog is shown; it
                // always uses the FindList flag.
                int level = _includeSubDirs ? SearchAllSubfolders : 1;

                SearchClass.StartSearch(_plugin, _directories.ToArray(), _searchFiles.ToArray(), Prinotix.Configuration.SearchFlags.FindList, level, _firstFileOnly, _optimizeDirectories);
            }

            protected override bool ShowWithoutActivation => ShowWithoutActivationValue;

            #region Windows Form Designer generated code

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            void InitializeComponent()
            {
                stopButton = new Prinotix.Forms.Button();
                progressBar = new ProgressBar();
                searchDirectoryLabel = new Label();
                labelFound = new Label();
                timeLabel = new Label();
                SuspendLayout();
                // 
                // stopButton
                // 
                stopButton.DialogResult = DialogResult.Cancel;
                stopButton.Location = new Point(367, 40);
                stopButton.Name = "stopButton";
                stopButton.Size = new Size(98, 22);
                stopButton.TabIndex = 0;
                stopButton.Text = @"Cancel";
                stopButton.UseCompatibleTextRendering = true;
                stopButton.UseVisualStyleBackColor = false;
                stopButton.Click += StopButton_Click;
                // 
                // progressBar
                // 
                progressBar.Location = new Point(2, 41);
                progressBar.Name = "progressBar";
                progressBar.Size = new Size(359, 19);
                progressBar.TabIndex = 1;
                // 
                // searchDirectoryLabel
                // 
                searchDirectoryLabel.AutoEllipsis = true;
                searchDirectoryLabel.BorderStyle = BorderStyle.FixedSingle;
                searchDirectoryLabel.Location = new Point(3, 9);
                searchDirectoryLabel.Name = "searchDirectoryLabel";
                searchDirectoryLabel.Size = new Size(462, 22);
                searchDirectoryLabel.TextAlign = ContentAlignment.MiddleLeft;
                // 
                // labelFound
                // 
                labelFound.AutoEllipsis = true;
                labelFound.AutoSize = true;
                labelFound.Location = new Point(63, 68);
                labelFound.Name = "labelFound";
                labelFound.Size = new Size(300, 18);
                labelFound.TabIndex = 3;
                labelFound.TextAlign = ContentAlignment.MiddleCenter;
                // 
                // timeLabel
                // 
                timeLabel.AutoEllipsis = true;
                timeLabel.AutoSize = true;
                timeLabel.Location = new Point(369, 68);
                timeLabel.Name = "timeLabel";
                timeLabel.Size = new Size(96, 18);
                timeLabel.TabIndex = 4;
                timeLabel.TextAlign = ContentAlignment.MiddleCenter;
                // 
                // SearchForm
                // 
                AutoScaleDimensions = new SizeF(6F, 13F);
                AutoScaleMode = AutoScaleMode.Font;
                CancelButton = stopButton;
                ClientSize = new Size(468, 92);
                ControlBox = false;
                Controls.Add(timeLabel);
                Controls.Add(labelFound);
                Controls.Add(searchDirectoryLabel);
                Controls.Add(progressBar);
                Controls.Add(stopButton);
                DoubleBuffered = true;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                Name = "SearchForm";
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                Text = @"Please Wait...";
                FormClosing += FindForm_FormClosing;
                Load += SearchForm_Load;
                Shown += FindForm_Shown;
                ResumeLayout(false);
            }

            IContainer components;
            private Prinotix.Forms.Button stopButton;
            private ProgressBar progressBar;
            private Label searchDirectoryLabel;
            private Label labelFound;
            private Label timeLabel;

            #endregion
        }
    }
}
