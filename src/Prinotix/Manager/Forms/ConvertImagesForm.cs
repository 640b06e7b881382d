/*
 * Runs a batch image conversion behind a settings dialog. The constructor builds the controls and
 * loads the saved Convert_Images settings into them. Start checks the inputs, saves the settings
 * and runs ConvertBatch.Run on a worker task. Progress callbacks from the worker are sent back to
 * the UI thread with BeginInvoke, and a continuation shows the summary once the task ends. One
 * volatile stop flag is the only way the UI stops a run: Start pressed again, Close, or closing
 * the window all set it. The dialog stays open until the task is done. After any run it returns
 * OK, so the caller can relink the paths in Items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO.Shell;
using Button = Prinotix.Forms.Button;
using CheckBox = Prinotix.Forms.CheckBox;
using GroupBox = Prinotix.Forms.GroupBox;
using Label = Prinotix.Forms.Label;
using ProgressBar = Prinotix.Forms.ProgressBar;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    using Settings = Prinotix.Manager.Forms.Convert_Images.Properties.Settings;

    /// <summary>
    /// The image conversion dialog (the ConvertImages command): the Convert_Images settings for the
    /// output format, resizing and naming, then a batch run over the given files with progress.
    /// Items holds the old and new paths of the files converted, for the caller to relink.
    /// </summary>
    public partial class ConvertImagesForm : MetroForm
    {
        private readonly string[] _files;
        private readonly ConvertLog _log = new ConvertLog();
        private readonly ImageConverter _converter;
        /// <summary>
        /// The converter's callbacks can run on worker threads, so every read and write of this
        /// list takes its lock.
        /// </summary>
        private readonly List<string> _problems = new List<string>();
        /// <summary>
        /// It is volatile so that the worker's () =&gt; _stop poll sees a write made on the UI
        /// thread.
        /// </summary>
        private volatile bool _stop;
        private Task _run;
        /// <summary>
        /// Set by the first run; it decides between OK and Cancel when the dialog closes.
        /// </summary>
        private bool _hasRun;

        public ConvertImagesForm(string[] files, bool isAssetList)
        {
            _files = files ?? Array.Empty<string>();
            // Both problem callbacks just record the message; the first callback's second argument
            // is ignored.
            _converter = new ImageConverter(_log, (message, _) => { lock (_problems) _problems.Add(message); }, message => { lock (_problems) _problems.Add(message); });
            InitializeComponent();
            checkBoxUpdateScenePaths.Visible = isAssetList;
            // This runs before _loaded is set, so setting comboMode here does not trigger the
            // mode-change handlers; ReadSettings calls ShowModeSize itself instead.
            ReadSettings();
            ColorTheme.SetColor(this, false);
        }

        /// <summary>Whether the scene's paths are pointed at the converted files (asset lists only).</summary>
        public bool UpdateScenePaths => checkBoxUpdateScenePaths.Visible && checkBoxUpdateScenePaths.Checked;

        /// <summary>The old and new path of every file converted.</summary>
        public IEnumerable<NameMapping> Items => _converter.Items;

        /// <summary>The run in progress, if any (finished when the summary shows).</summary>
        internal Task Run => _run;

        private void ReadSettings()
        {
            var settings = Settings.Default;
            checkBoxConvert.Checked = settings.AllowConvert;
            SelectByName(comboFormat, settings.OutFormat);
            // NumericUpDown.Value throws outside Minimum..Maximum, so a stored quality is clamped
            // to 1..100 first.
            numericJpegQuality.Value = Math.Max(numericJpegQuality.Minimum, Math.Min(numericJpegQuality.Maximum, settings.JpegQuality));
            SelectByName(comboPng, settings.PngCompression);
            SelectByName(comboTiff, settings.TiffCompression);
            SelectByName(comboExr, settings.ExrCompression);
            checkBoxRle.Checked = settings.TgaRle;
            checkBoxAlpha.Checked = settings.PreserveAlpha;
            buttonBackColor.BackColor = settings.AlphaBackColor;
            checkBoxGreyscale.Checked = settings.ConvertToGreyscale;
            checkBoxGamma.Checked = settings.ChangeGamma;
            numericGamma.Value = Math.Max(numericGamma.Minimum, Math.Min(numericGamma.Maximum, settings.Gamma));
            checkBoxIcc.Checked = settings.KeepIccProfile;
            textMakeTx.Text = settings.MakeTX;
            checkBoxResize.Checked = settings.AllowResize;
            SelectByName(comboMode, settings.ModePrevSettings);
            checkBoxStretch.Checked = settings.AllowStretch;
            SelectByName(comboResample, settings.Resample);
            textOutputPath.Text = settings.OutputPathSelected;
            checkBoxPrefix.Checked = settings.AllowPrefix;
            textPrefix.Text = settings.Prefix;
            checkBoxSuffix.Checked = settings.AllowSuffix;
            textSuffix.Text = settings.Suffix;
            SelectByName(comboCollision, settings.Collision);
            checkBoxDeleteOriginal.Checked = settings.DeleteOriginal;
            checkBoxRecycle.Checked = settings.DeleteOriginalToRecycle;
            checkBoxWriteLog.Checked = settings.WriteLog;
            // Must come after comboMode is set, because the size shown depends on the selected
            // mode.
            ShowModeSize();
        }

        private void WriteSettings()
        {
            var settings = Settings.Default;
            settings.AllowConvert = checkBoxConvert.Checked;
            // Combo text is the member name, which SelectByName matches again on the next load.
            settings.OutFormat = comboFormat.Text;
            settings.JpegQuality = numericJpegQuality.Value;
            settings.PngCompression = comboPng.Text;
            settings.TiffCompression = comboTiff.Text;
            settings.ExrCompression = comboExr.Text;
            settings.TgaRle = checkBoxRle.Checked;
            settings.PreserveAlpha = checkBoxAlpha.Checked;
            settings.AlphaBackColor = buttonBackColor.BackColor;
            settings.ConvertToGreyscale = checkBoxGreyscale.Checked;
            settings.ChangeGamma = checkBoxGamma.Checked;
            settings.Gamma = numericGamma.Value;
            settings.KeepIccProfile = checkBoxIcc.Checked;
            settings.MakeTX = textMakeTx.Text;
            settings.AllowResize = checkBoxResize.Checked;
            settings.ModePrevSettings = comboMode.Text;
            settings.AllowStretch = checkBoxStretch.Checked;
            settings.Resample = comboResample.Text;
            settings.OutputPathSelected = textOutputPath.Text;
            settings.AllowPrefix = checkBoxPrefix.Checked;
            settings.Prefix = textPrefix.Text;
            settings.AllowSuffix = checkBoxSuffix.Checked;
            settings.Suffix = textSuffix.Text;
            settings.Collision = comboCollision.Text;
            settings.DeleteOriginal = checkBoxDeleteOriginal.Checked;
            settings.DeleteOriginalToRecycle = checkBoxRecycle.Checked;
            settings.WriteLog = checkBoxWriteLog.Checked;
            // Saves the size shown under the current mode before Save writes everything out.
            StoreModeSize();
            settings.Save();
        }

        /// <summary>The size box shows the value the chosen resize mode keeps (two for Pixels).</summary>
        private void ShowModeSize()
        {
            var settings = Settings.Default;
            var mode = SelectedMode();
            // Only Pixels needs a second (height) box.
            numericHeight.Visible = mode == ConvertEnums.ResizeMode.Pixels;
            // For example, Percent shows the stored ModePercent clamped into 1..65536. An unknown
            // mode reads ModeLongest.
            numericSize.Value = Clamp(numericSize, mode switch
            {
                ConvertEnums.ResizeMode.Shortest => settings.ModeShortest,
                ConvertEnums.ResizeMode.Width => settings.ModeWidth,
                ConvertEnums.ResizeMode.Height => settings.ModeHeight,
                ConvertEnums.ResizeMode.Percent => settings.ModePercent,
                ConvertEnums.ResizeMode.Pixels => settings.ModeSizeWidth,
                _ => settings.ModeLongest,
            });
            // The height is loaded even when hidden, so it is ready if the user switches to
            // Pixels.
            numericHeight.Value = Clamp(numericHeight, settings.ModeSizeHeight);
        }

        private void StoreModeSize()
        {
            var settings = Settings.Default;
            var size = (int)numericSize.Value;
            switch (SelectedMode())
            {
                case ConvertEnums.ResizeMode.Shortest: settings.ModeShortest = size; break;
                case ConvertEnums.ResizeMode.Width: settings.ModeWidth = size; break;
                case ConvertEnums.ResizeMode.Height: settings.ModeHeight = size; break;
                case ConvertEnums.ResizeMode.Percent: settings.ModePercent = size; break;
                case ConvertEnums.ResizeMode.Pixels:
                    settings.ModeSizeWidth = size;
                    settings.ModeSizeHeight = (int)numericHeight.Value;
                    break;
                default: settings.ModeLongest = size; break;
            }
        }

        private ConvertEnums.ResizeMode SelectedMode()
        {
            // Text that names no mode gives Longest, which matches the default branches of
            // ShowModeSize and StoreModeSize.
            return Enum.TryParse(comboMode.Text, out ConvertEnums.ResizeMode mode) ? mode : ConvertEnums.ResizeMode.Longest;
        }

        private static decimal Clamp(NumericUpDown numeric, decimal value)
        {
            return Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, value));
        }

        private static void SelectByName(System.Windows.Forms.ComboBox combo, string name)
        {
            // Matches the item text against the name ignoring case. With no match, the first item
            // is selected; for the format combo that is Same.
            var index = combo.Items.Cast<object>().Select(i => i.ToString()).ToList().FindIndex(i => string.Equals(i, name, StringComparison.OrdinalIgnoreCase));
            combo.SelectedIndex = index >= 0 ? index : 0;
        }

        private void comboMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new mode shows its own stored size. For example, switching from Width to Percent
            // swaps 1024 for the saved percent.
            if (_loaded) ShowModeSize();
        }

        private void comboMode_Enter(object sender, EventArgs e)
        {
            // The size shown belongs to the mode chosen before the change.
            if (_loaded) StoreModeSize();
        }

        /// <summary>
        /// False during construction, so selection events raised while loading settings leave the
        /// stored sizes alone.
        /// </summary>
        private bool _loaded;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _loaded = true;
        }

        private void buttonBackColor_Click(object sender, EventArgs e)
        {
            using (var dialog = new ColorDialog { Color = buttonBackColor.BackColor })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) buttonBackColor.BackColor = dialog.Color;
            }
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            // While a run is going the Start button shows Stop. Confirming only sets the flag, and
            // the batch ends after the files it has started.
            if (_run != null && !_run.IsCompleted)
            {
                if (MessageBox.Show(this, Resources.ConvertImages_StopConfirmMessage, Resources.ConvertImages_StopConfirmTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    _stop = true;
                return;
            }

            // The MakeTX path must name an existing file before TX output is allowed.
            if (checkBoxConvert.Checked && comboFormat.Text == nameof(ConvertEnums.OutputImageFormat.TX) && !File.Exists(textMakeTx.Text))
            {
                MessageBox.Show(this, Resources.ConvertImages_SpecifyMaketxMessage, Resources.ConvertImages_SpecifyMaketxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // _confirmedDelete skips this prompt. Answering anything but Yes aborts the start.
            if (checkBoxDeleteOriginal.Checked && !_confirmedDelete
                && MessageBox.Show(this, Resources.ConvertImages_DeleteOriginalConfirmMessage, Resources.ConvertImages_DeleteOriginalConfirmTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            // Settings are saved on every start, including a start after an earlier run.
            WriteSettings();
            StartRun();
        }

        /// <summary>Set by a caller that asked the user already (or by a test).</summary>
        internal bool _confirmedDelete;

        private void StartRun()
        {
            // Each run starts from zero: no stop request, no problems, and a reset converter and
            // log.
            _stop = false;
            _hasRun = true;
            lock (_problems) _problems.Clear();
            _converter.Reset();
            _log.StartRun();
            progressBar.Value = 0;
            // The maximum is kept at least 1, so an empty file list still gets a valid range.
            progressBar.Maximum = Math.Max(1, _files.Length);
            buttonStart.Text = Resources.Common_Stop;
            var watch = Stopwatch.StartNew();
            int started = 0;
            long bytesStarted = 0, bytesDone = 0;
            var files = _files.ToList();
            // The files are copied into a list that the task owns, and the stop flag is read
            // through a lambda on each poll.
            _run = Task.Run(() => ConvertBatch.Run(files, ConvertBatch.GetMaxDegreeOfParallelism(), _converter, () => _stop,
                bytes =>
                {
                    // Start callbacks can run at the same time, so the counters for started files
                    // and bytes use Interlocked.
                    Interlocked.Increment(ref started);
                    Interlocked.Add(ref bytesStarted, bytes);
                },
                (done, bytes) =>
                {
                    // EstimateRemaining gets elapsed time, files done of total, and the bytes done
                    // and started. A null result means no estimate yet, so the label shows elapsed
                    // time only.
                    var doneBytes = Interlocked.Add(ref bytesDone, bytes);
                    var remaining = ConvertBatch.EstimateRemaining(watch.Elapsed, done, files.Count, doneBytes, Volatile.Read(ref started), Interlocked.Read(ref bytesStarted));
                    // The worker does not touch controls. It posts the update to the UI thread and
                    // does not wait for it.
                    BeginInvoke(new Action(() =>
                    {
                        // The value is clamped because the done count could otherwise go past
                        // Maximum.
                        progressBar.Value = Math.Min(progressBar.Maximum, done);
                        labelStatus.Text = remaining == null
                            ? Resources.ConvertImages_TimeElapsed + " " + watch.Elapsed.ToString(@"hh\:mm\:ss")
                            : Resources.ConvertImages_TimeElapsedRemaining + " " + watch.Elapsed.ToString(@"hh\:mm\:ss") + " / " + remaining.Value.ToString(@"hh\:mm\:ss");
                    }));
                }));
            // The continuation runs whether the task finished, faulted or stopped, and the summary
            // is shown on the UI thread.
            _run.ContinueWith(_ => BeginInvoke(new Action(ShowSummary)));
        }

        private void ShowSummary()
        {
            _log.ErrorSummary(_converter.FailedFiles);
            buttonStart.Text = Resources.ConvertImages_Start;
            // The bar shows how many files were processed, which is fewer than the total after a
            // stop.
            progressBar.Value = Math.Min(progressBar.Maximum, _converter.Processed);
            var summary = $"{Resources.ConvertImages_SummaryProcessed}: {_converter.Processed}   {Resources.ConvertImages_SummaryUpdated}: {_converter.Converted}   " +
                          $"{Resources.ConvertImages_SummarySkipped}: {_converter.Skipped}   {Resources.ConvertImages_SummaryErrors}: {_converter.Failed}";
            lock (_problems)
            {
                // Up to three problems are listed, then a "more" line. For example, five problems
                // show three lines plus the more line.
                if (_problems.Count > 0) summary += Environment.NewLine + string.Join(Environment.NewLine, _problems.Take(3)) + (_problems.Count > 3 ? Environment.NewLine + Resources.ConvertImages_SummaryMore : string.Empty);
            }
            labelStatus.Text = summary;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // While a run is going, Close only asks it to stop; the user closes again once the
            // summary is shown.
            if (_run != null && !_run.IsCompleted)
            {
                _stop = true;
                return;
            }
            // After a run the caller relinks what was converted.
            DialogResult = _hasRun ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The batch finishes the files it started before the dialog goes.
            if (_run != null && !_run.IsCompleted)
            {
                // Cancelling keeps the form open while the task finishes, so its callbacks still
                // have a form to post to. Nothing closes the form automatically after the run.
                _stop = true;
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        #region Layout

        private CheckBox checkBoxConvert, checkBoxRle, checkBoxAlpha, checkBoxGreyscale, checkBoxGamma, checkBoxIcc, checkBoxResize, checkBoxStretch,
            checkBoxPrefix, checkBoxSuffix, checkBoxDeleteOriginal, checkBoxRecycle, checkBoxWriteLog, checkBoxUpdateScenePaths;
        /// <summary>
        /// These are drop-down lists, so their Text is always one of the member names.
        /// </summary>
        private ComboBoxEx comboFormat, comboPng, comboTiff, comboExr, comboMode, comboResample, comboCollision;
        private FlatNumericUpDown numericJpegQuality, numericGamma, numericSize, numericHeight;
        private TextBoxEx textMakeTx, textOutputPath, textPrefix, textSuffix;
        private Button buttonBackColor, buttonStart, buttonClose;
        private ProgressBar progressBar;
        private Label labelStatus, labelFiles;

        /// <summary>
        /// Lays the controls out by hand, moving y down one row at a time inside each group box.
        /// Min, max and decimals of each number box are set here.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Text = Resources.ConvertImages_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(760, 470);

            labelFiles = new Label { Location = new Point(12, 12), AutoSize = true, Text = Resources.ConvertImages_OriginalFiles + ": " + _files.Length };

            var image = new GroupBox { Text = Resources.ConvertImages_Image, Location = new Point(12, 36), Size = new Size(360, 300) };
            int y = 22;
            checkBoxConvert = AddCheck(image, Resources.ConvertImages_Convert, 10, y);
            comboFormat = AddCombo(image, Enum.GetNames(typeof(ConvertEnums.OutputImageFormat)), 200, y);
            y += 28;
            AddLabel(image, Resources.ConvertImages_JpegQuality, 10, y);
            numericJpegQuality = AddNumeric(image, 200, y, 1, 100, 0);
            y += 28;
            AddLabel(image, Resources.ConvertImages_Compression + " PNG / TIFF / EXR", 10, y);
            y += 22;
            comboPng = AddCombo(image, Enum.GetNames(typeof(ConvertEnums.PngCompression)), 10, y, 110);
            comboTiff = AddCombo(image, Enum.GetNames(typeof(ConvertEnums.TiffCompression)), 125, y, 110);
            comboExr = AddCombo(image, Enum.GetNames(typeof(ConvertEnums.ExrCompression)), 240, y, 110);
            y += 28;
            checkBoxRle = AddCheck(image, Resources.ConvertImages_RleCompression, 10, y);
            checkBoxAlpha = AddCheck(image, Resources.ConvertImages_PreserveAlpha, 200, y);
            y += 26;
            AddLabel(image, Resources.ConvertImages_BackColor, 10, y);
            buttonBackColor = new Button { Location = new Point(200, y - 2), Size = new Size(60, 22) };
            buttonBackColor.Click += buttonBackColor_Click;
            image.Controls.Add(buttonBackColor);
            y += 26;
            checkBoxGreyscale = AddCheck(image, Resources.ConvertImages_ConvertToGreyscale, 10, y);
            y += 26;
            checkBoxGamma = AddCheck(image, Resources.ConvertImages_ChangeGamma, 10, y);
            numericGamma = AddNumeric(image, 200, y, 0.1m, 10m, 2);
            y += 26;
            checkBoxIcc = AddCheck(image, Resources.ConvertImages_KeepIccProfile, 10, y);
            y += 26;
            AddLabel(image, Resources.ConvertImages_MaketxCaption, 10, y);
            textMakeTx = AddText(image, 120, y, 230);

            var resize = new GroupBox { Text = Resources.ConvertImages_Resize, Location = new Point(384, 36), Size = new Size(364, 112) };
            y = 22;
            checkBoxResize = AddCheck(resize, Resources.ConvertImages_Resize, 10, y);
            AddLabel(resize, Resources.ConvertImages_Mode, 150, y);
            comboMode = AddCombo(resize, Enum.GetNames(typeof(ConvertEnums.ResizeMode)), 230, y, 120);
            comboMode.Enter += comboMode_Enter;
            comboMode.SelectedIndexChanged += comboMode_SelectedIndexChanged;
            y += 28;
            AddLabel(resize, Resources.ConvertImages_Size, 10, y);
            numericSize = AddNumeric(resize, 150, y, 1, 65536, 0);
            numericHeight = AddNumeric(resize, 240, y, 1, 65536, 0);
            y += 28;
            checkBoxStretch = AddCheck(resize, Resources.ConvertImages_AllowStretch, 10, y);
            comboResample = AddCombo(resize, Enum.GetNames(typeof(FreeImageAPI.ResampleFilter)), 200, y, 150);

            var output = new GroupBox { Text = Resources.ConvertImages_Output, Location = new Point(384, 154), Size = new Size(364, 182) };
            y = 22;
            AddLabel(output, Resources.ConvertImages_OutputPath, 10, y);
            textOutputPath = AddText(output, 120, y, 234);
            y += 28;
            checkBoxPrefix = AddCheck(output, Resources.ConvertImages_Prefix, 10, y);
            textPrefix = AddText(output, 120, y, 234);
            y += 28;
            checkBoxSuffix = AddCheck(output, Resources.ConvertImages_Suffix, 10, y);
            textSuffix = AddText(output, 120, y, 234);
            y += 28;
            AddLabel(output, Resources.ConvertImages_NameCollision, 10, y);
            comboCollision = AddCombo(output, Enum.GetNames(typeof(ConvertEnums.NameCollision)), 200, y, 154);
            y += 28;
            checkBoxDeleteOriginal = AddCheck(output, Resources.ConvertImages_DeleteOriginal, 10, y);
            checkBoxRecycle = AddCheck(output, Resources.ConvertImages_UseRecycleBin, 200, y);
            y += 24;
            checkBoxWriteLog = AddCheck(output, Resources.ConvertImages_WriteLog, 10, y);
            checkBoxUpdateScenePaths = AddCheck(output, Resources.ConvertImages_UpdateScenePaths, 200, y);

            progressBar = new ProgressBar { Location = new Point(12, 346), Size = new Size(736, 14) };
            labelStatus = new Label { Location = new Point(12, 366), Size = new Size(736, 64) };
            buttonStart = new Button { Text = Resources.ConvertImages_Start, Location = new Point(556, 436), Size = new Size(92, 26) };
            buttonStart.Click += buttonStart_Click;
            buttonClose = new Button { Text = Resources.Common_Close, Location = new Point(656, 436), Size = new Size(92, 26) };
            buttonClose.Click += buttonClose_Click;
            Controls.AddRange(new Control[] { labelFiles, image, resize, output, progressBar, labelStatus, buttonStart, buttonClose });
            ResumeLayout(false);
        }

        private static CheckBox AddCheck(Control parent, string text, int x, int y)
        {
            var check = new CheckBox { Text = text, Location = new Point(x, y), AutoSize = true };
            parent.Controls.Add(check);
            return check;
        }

        private static void AddLabel(Control parent, string text, int x, int y)
        {
            // The label is placed 3 pixels below y, relative to the other controls that start on
            // the same row.
            parent.Controls.Add(new Label { Text = text, Location = new Point(x, y + 3), AutoSize = true });
        }

        private static ComboBoxEx AddCombo(Control parent, string[] items, int x, int y, int width = 150)
        {
            // DropDownList lets the user pick only listed items, which SelectByName and the
            // Text-based settings rely on.
            var combo = new ComboBoxEx { Location = new Point(x, y), Width = width, DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(items);
            parent.Controls.Add(combo);
            return combo;
        }

        private static FlatNumericUpDown AddNumeric(Control parent, int x, int y, decimal min, decimal max, int decimals)
        {
            // Boxes with decimals step by 0.1 and the others by 1. Gamma runs 0.1 to 10 in steps
            // of 0.1.
            var numeric = new FlatNumericUpDown { Location = new Point(x, y), Width = 80, Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals > 0 ? 0.1m : 1 };
            parent.Controls.Add(numeric);
            return numeric;
        }

        private static TextBoxEx AddText(Control parent, int x, int y, int width)
        {
            var text = new TextBoxEx { Location = new Point(x, y), Width = width };
            parent.Controls.Add(text);
            return text;
        }

        #endregion
    }
}
