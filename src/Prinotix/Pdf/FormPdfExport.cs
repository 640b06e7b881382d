/*
 * Exports the items of a shell list view as a PDF contact sheet of thumbnails, with the PDF itself
 * built by a separate ExportToPdf.exe process. When the form loads it fills its controls from
 * saved settings and clamps the column count to the item count. Clicking export asks for a target
 * file and splits the items into chunks of MAXIMUM_ITEMS. For each chunk, SaveThumbnails writes
 * JPEGs into a fresh temp folder and collects their names and captions, and GeneratePdf then
 * writes a list file and starts the external process. The flags isProcessing and isCancel are
 * shared between the click handler and the thumbnail loop. The JPEG codec and encoder parameters
 * must be set before SaveThumbnails runs, because SaveImage reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.Manager;
using Prinotix.Thumbnail;
using ShellControls = Prinotix.Manager.ShellControls;

namespace Prinotix.Pdf
{
    public class FormPdfExport : Forms.MetroForm
    {
        private const int MAXIMUM_ITEMS = 75000; // pdf can have maximum 75,000 pages
        /// <summary>
        /// The list view whose items are exported; Load and the export steps return early or do
        /// nothing when it is null.
        /// </summary>
        private readonly ShellControls.ShellListView _listView;
        /// <summary>
        /// True while an export runs; the button then acts as Cancel and Escape no longer closes
        /// the form.
        /// </summary>
        private bool isProcessing;
        /// <summary>
        /// Set only by a confirmed cancel; the thumbnail loop checks it between items, which it can
        /// see because Application.DoEvents lets the click be handled.
        /// </summary>
        private bool isCancel;
        /// <summary>
        /// JPEG quality settings, created for each export and disposed when the next export starts
        /// or the form closes.
        /// </summary>
        private EncoderParameters encoderParams;
        private ImageCodecInfo jpegCodec;
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Prinotix.Forms.CheckBox checkBoxExportSelected;
        private Prinotix.Forms.Label labelTitle;
        private Prinotix.Forms.TextBoxEx textBoxTitle;
        private Prinotix.Forms.Label labelColumns;
        private Prinotix.Forms.FlatNumericUpDown numericUpDownColumns;
        private Prinotix.Forms.Button buttonExport;
        private Prinotix.Forms.Label labelBottom;
        private Prinotix.Forms.TextBoxEx textBoxBottom;
        private ProgressBar progressBarExport;
        /// <summary>
        /// Cleared when Load lowers the stored column count to fit a short list, so closing does
        /// not overwrite the user's saved value with the clamped one.
        /// </summary>
        private bool updateNumColumns = true;

        public FormPdfExport(ShellControls.ShellListView listView)
        {
            _listView = listView;

            InitializeComponent();

            ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;

            Prinotix.Forms.VisualStyles.ColorTheme.SetColor(this, false);

            Load += FormPdfExport_Load;
            Load += FormPdfExport_Load;
            FormClosing += FormPdfExport_FormClosing;
            KeyDown += FormPdfExport_KeyDown;

            numericUpDownColumns.BindToTarget();

            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            Text = Prinotix.Manager.Localization.Properties.Resources.PdfExport_Title;
            labelBottom.Text = Prinotix.Manager.Localization.Properties.Resources.PdfExport_BottomText;
            buttonExport.Text = Prinotix.Manager.Localization.Properties.Resources.PdfExport_Generate;
            labelColumns.Text = Prinotix.Manager.Localization.Properties.Resources.PdfExport_Columns;
            checkBoxExportSelected.Text = Prinotix.Manager.Localization.Properties.Resources.PdfExport_UseSelectedOnly;
            labelTitle.Text = Prinotix.Manager.Localization.Properties.Resources.PdfExport_DocumentTitle;
        }

        /// <summary>
        /// Settings are read inside a try that swallows errors, so a bad stored value leaves the
        /// designer defaults in place.
        /// </summary>
        private void FormPdfExport_Load(object sender, EventArgs e)
        {
            if (_listView == null)
                return;

            try
            {
                numericUpDownColumns.Value = Prinotix.Manager.Forms.Properties.Settings.Default.Columns;

                string s = Prinotix.Manager.Forms.Properties.Settings.Default.BottomText;
                // The stored bottom text may contain the placeholder "Project Manager", which is
                // replaced with the current product name.
                s = s.Replace("Project Manager", Product.GetName(_listView.Plugin));
                textBoxBottom.Text = s;
            }
            catch
            { }

            // An empty list disables export entirely and skips the column clamping below.
            if (_listView.Items.Count == 0)
            {
                buttonExport.Enabled = false;
                checkBoxExportSelected.Enabled = false;
                return;
            }

            if (_listView.SelectedIndices.Count == 0)
            {
                checkBoxExportSelected.Enabled = false;
            }

            // The designer range is 1 to 10 columns. With 3 items the maximum becomes 3, and a
            // stored value of 5 is lowered to 3.
            if (_listView.Items.Count < numericUpDownColumns.Maximum)
            {
                if (numericUpDownColumns.Value > _listView.Items.Count)
                {
                    numericUpDownColumns.Value = _listView.Items.Count;
                    updateNumColumns = false;
                }

                numericUpDownColumns.Maximum = _listView.Items.Count;
            }

            if (_listView.CurrentNode != null)
                textBoxTitle.Text = _listView.CurrentNode.Text;
        }

        private void FormPdfExport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stays false when Load clamped the value, so the original saved value survives.
            if (updateNumColumns)
                Prinotix.Manager.Forms.Properties.Settings.Default.Columns = (int)numericUpDownColumns.Value;

            Prinotix.Manager.Forms.Properties.Settings.Default.BottomText = textBoxBottom.Text;

            Prinotix.Manager.Forms.Properties.Settings.Default.Save();

            encoderParams?.Dispose();
        }

        /// <summary>
        /// Used both to start an export and, while one is running, to cancel it after confirmation.
        /// Cancelling only sets flags; the running loop notices them and cleans up.
        /// </summary>
        private void ButtonExport_Click(object sender, EventArgs e)
        {
            // Cancel operation
            if (isProcessing)
            {
                if (MessageBox.Show(this, Prinotix.Manager.Localization.Properties.Resources.PdfExport_ConfirmCancelMessage, Prinotix.Manager.Localization.Properties.Resources.PdfExport_ConfirmCancelTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    isProcessing = false;
                    buttonExport.Enabled = false;
                    isCancel = true;
                }

                return;
            }

            // With "selected only" the count covers selected items, and this count sets the
            // progress maximum and the number of PDF files.
            int items = _listView.Items.Count;

            if (checkBoxExportSelected.Checked)
                items = _listView.SelectedIndices.Count;

            if (_listView.CurrentNode == null || items < 1)
                return;

            // multiple pdf if more than 75,000 entries
            int numPdfFiles = 1;
            if (items > MAXIMUM_ITEMS)
            {
                string message = Prinotix.Manager.Localization.Properties.Resources.PdfExport_TooManyFilesMessage;

                // user cancel
                if (MessageBox.Show(this, message, Prinotix.Manager.Localization.Properties.Resources.PdfExport_TooManyFilesTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    return;

                // Example: 160,000 items gives 160000 / 75000 = 2.13, rounded up to 3 PDF files.
                numPdfFiles = (int)Math.Ceiling(items / (MAXIMUM_ITEMS * 1.0f));
            }

            // Save As dialog
            string dir;
            // The dialog starts in the current folder, in its parent directory for a
            // MaterialLibrary node, or in the Personal folder when no folder is open.
            if (_listView.CurrentFolder == null)
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
            {
                dir = _listView.CurrentFolder.ParsingName;
                if (_listView.CurrentNode is ShellControls.MaterialLibrary)
                    dir = AssetPath.GetDirectoryName(dir);
            }

            var dlg = new SaveFileDialog
            {
                InitialDirectory = dir,
                Filter = @"PDF files (*.pdf)|*.pdf",
                DefaultExt = ".pdf",
                FileName = (AssetPath.IsValidFilename(textBoxTitle.Text)) ? textBoxTitle.Text + ".pdf" : String.Empty
            };

            if (dlg.ShowDialog(this) != DialogResult.OK || String.IsNullOrWhiteSpace(dlg.FileName))
                return;

            string pdfFile = dlg.FileName;
            // The extension is removed so that a " - n" suffix can be placed before ".pdf" when
            // the export is split.
            if (pdfFile.EndsIgnoreCase(".pdf"))
                pdfFile = Path.ChangeExtension(dlg.FileName, null);

            if (String.IsNullOrWhiteSpace(pdfFile))
                return;

            // calculate size
            int x = 512 / (int)numericUpDownColumns.Value + 128;
            var size = new Size(x, x);

            int fileNum = 1;
            // When the export is split, matches a trailing "- number" on the chosen name. For "Sheet - 3" the base becomes
            // "Sheet" and fileNum becomes 3, so split files are numbered 3, 4, 5 and so on. For
            // "Sheet -" the match is empty and numbering starts at 1.
            var rx = new Regex(@"(?<=\s*-\s*)[0-9]*\s*$");
            if (numPdfFiles > 1 && rx.IsMatch(pdfFile))
            {
                Match match = rx.Match(pdfFile);
                pdfFile = Regex.Replace(pdfFile, @"\s*-\s*[0-9]*\s*$", String.Empty);
                if (!String.IsNullOrWhiteSpace(match.Value))
                    Int32.TryParse(match.Value, out fileNum);
            }

            // progress
            progressBarExport.Value = 0;
            // The maximum equals the item count; SaveThumbnails stops one step short of it.
            progressBarExport.Visible = true;
            progressBarExport.Maximum = items;
            isProcessing = true;
            buttonExport.Text = Prinotix.Manager.Localization.Properties.Resources.Common_Cancel;
            // All other inputs are locked so settings cannot change mid-export; the button stays
            // enabled because it now cancels.
            foreach (Control c in panel1.Controls)
            {
                if (c != buttonExport && c != progressBarExport)
                    c.Enabled = false;
            }

            // Init JPG encoder params
            encoderParams?.Dispose();

            // JPEG quality 100; SaveImage passes these and jpegCodec to Image.Save.
            encoderParams = new EncoderParameters { Param = { [0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
            jpegCodec = GetEncoder(ImageFormat.Jpeg);

            // Each iteration handles one chunk with its own temp folder and output file. Example:
            // with 3 files and the name "Sheet", the outputs are "Sheet - 1.pdf", "Sheet - 2.pdf"
            // and "Sheet - 3.pdf".
            for (int i = 1; i <= numPdfFiles && isProcessing; i++)
            {
                string tempDir = null;
                var files = new List<string>();
                var filesText = new List<string>();

                string suffix = String.Empty;
                if (numPdfFiles > 1)
                    suffix = @" - " + fileNum;
                fileNum++;

                // First list index of this chunk: 0, 75000, 150000 and so on.
                int itemIndex = MAXIMUM_ITEMS * (i - 1);
                if (isProcessing)
                {
                    if (jpegCodec == null)
                        return;

                    SaveThumbnails(size, files, filesText, out tempDir, itemIndex);

                    if (isCancel || !GeneratePdf(pdfFile + suffix + ".pdf", files, filesText, tempDir))
                        isProcessing = false;
                }

                // On cancel or a failed start, this chunk's temp folder is deleted and the form
                // closes. On success the folder is kept, since its path goes to the external
                // process as -tempDir.
                if (!isProcessing || isCancel)
                {
                    DirectoryEx.Delete(tempDir, true);
                    Close();
                    return;
                }
            }

            buttonExport.Enabled = true;

            isProcessing = false;
            Close();
        }

        /// <summary>
        /// Returns false when there is no temp folder or no saved images. Otherwise it returns true
        /// as soon as the process starts; it does not wait for the PDF to be written.
        /// </summary>
        private bool GeneratePdf(string pdfFile, IList<string> files, IList<string> filesText, string tempDir)
        {
            if (String.IsNullOrWhiteSpace(tempDir) || files.Count < 1 || !Directory.Exists(tempDir))
                return false;

            // files info
            string filesInfo = Path.Combine(tempDir, "files.txt");
            // Writes UTF-8 without a byte order mark, one "imageName::caption" line per image, in
            // list order.
            using (var sw = new StreamWriter(filesInfo, false, new UTF8Encoding(false)))
            {
                for (int i = 0; i < files.Count; i++)
                {
                    string fileName = files[i];
                    sw.WriteLine(fileName + "::" + filesText[i]);
                }
            }

            string arg1 = " -filesInfo:\"" + filesInfo + "\"";
            // Title and bottom text are free user text, so they are escaped by QuoteArgument.
            // Paths and the column number are simply wrapped in quotes.
            string arg2 = " -title:" + QuoteArgument(textBoxTitle.Text);
            string arg3 = " -bottomText:" + QuoteArgument(textBoxBottom.Text);
            string arg4 = " -outfile:\"" + pdfFile + "\"";
            string arg5 = " -columns:\"" + numericUpDownColumns.Value + "\"";
            string arg6 = " -tempDir:\"" + tempDir + "\"";
            string exe = Path.Combine(AssetPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ExportToPdf.exe");
            // Each argument begins with a space, and the arguments are joined with newlines.
            string param = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}", arg1, arg2, arg3, arg4, arg5, arg6);

            var startInfo = new ProcessStartInfo
            {
                FileName = exe,
                Arguments = param,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var proc = new Process { StartInfo = startInfo };
            proc.Start();

            return true;
        }

        /// <summary>
        /// Quotes a string by the usual Windows command-line rules. Backslashes are counted and
        /// written out only when a non-backslash follows. Before a quote they are doubled, plus one
        /// more to escape the quote; at the end they are doubled so the closing quote is not
        /// escaped. Example: C:\dir\ becomes "C:\dir\\" and a"b becomes "a\"b". Null is treated as
        /// empty, giving "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char ch in value ?? String.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);

                backslashes = 0;
                sb.Append(ch);
            }

            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Creates a random folder under the system temp path. It saves one JPEG per exported item
        /// in list indices [startIndex, stopIndex), appending the file name to files and the
        /// caption to filesText at the same position. If the folder cannot be created, tempDir
        /// keeps its path but nothing is written.
        /// </summary>
        private void SaveThumbnails(Size size, List<String> files, ICollection<string> filesText, out string tempDir, int startIndex)
        {
            tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            if (!DirectoryEx.CreateDirectory(tempDir, false))
                return;

            // End of the chunk that contains startIndex: for startIndex 75000 this is 150000.
            int stopIndex = ((startIndex / MAXIMUM_ITEMS) + 1) * MAXIMUM_ITEMS;
            for (int i = startIndex; i < _listView.Items.Count && i < stopIndex && isProcessing; i++)
            {
                var item = _listView.Items[i] as ShellControls.ListItemBase;
                // An item that is not a ListItemBase ends the whole chunk, not just this item.
                if (item == null)
                    return;
                // cancel
                if (isCancel)
                    return;

                if (checkBoxExportSelected.Checked && !item.Selected)
                    continue;

                // Progress stops at Maximum - 1. The UI is pumped every second step so the window
                // repaints and the Cancel click can get through.
                if (progressBarExport.Value + 1 < progressBarExport.Maximum)
                {
                    progressBarExport.Value += 1;

                    // allow GUI painting
                    if (progressBarExport.Value % 2 == 0)
                        Application.DoEvents();
                }

                Image img = item.Thumbnail;

                // A missing or too small cached thumbnail is rendered again at the target size.
                // For 230 pixels the limit is 230 / 1.25 = 184 pixels wide.
                if (img == null || img.Size.Width < size.Width / 1.25)
                {
                    // HasFlag with a combined value is true only when both No and Error are set;
                    // only then is rendering skipped.
                    if (!item.HasThumbnail.HasFlag(ThumbFlag.No | ThumbFlag.Error))
                        img = ThumbnailsRender.GetThumbnail(size, item, _listView, true);
                }

                // failed, create from icon
                if (img == null)
                {
                    var sizeIcon = new System.Windows.Size(size.Width, size.Height);
                    Image icon = item.GetIcon(sizeIcon);
                    if (icon != null)
                    {
                        var image = new Bitmap(size.Width, size.Height);
                        using (Graphics graph = Graphics.FromImage(image))
                        {
                            graph.Clear(Color.White);

                            var rect = new Rectangle(Point.Empty, size);

                            // The icon is drawn centred on a white square at about half its width.
                            // For 230 the inset is 230 - 172 = 58 on each side, giving a 114 pixel
                            // icon area.
                            int inflateBy = size.Width - (int)(size.Width * 0.75);
                            int inflateHeightBy = size.Height - (int)(size.Height * 0.75);
                            rect.Inflate(-inflateBy, -inflateHeightBy);

                            graph.DrawImage(icon, rect);
                        }
                        icon.Dispose();

                        img = image;
                    }
                }

                if (img != null && isProcessing)
                {
                    bool isSuccess = false;
                    string file = SaveImage(tempDir, img, ref isSuccess);
                    if (isSuccess)
                    {
                        files.Add(file);
                        filesText.Add(item.Text);
                    }

                    // The item's own cached thumbnail is never disposed, because the list item
                    // still uses it; only rendered or icon-built images are freed.
                    if (!ReferenceEquals(img, item.Thumbnail))
                        img?.Dispose();

                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Returns only the random file name, not the full path; isSuccess is false if saving
        /// throws, and the caller then drops that name.
        /// </summary>
        private string SaveImage(String tempDir, Image image, ref bool isSuccess)
        {
            string ext = ".jpg";
            string tempFile = Path.GetRandomFileName() + ext;

            try
            {
                string file = Path.Combine(tempDir, tempFile);
                image.Save(file, jpegCodec, encoderParams);

                isSuccess = true;
            }
            catch (Exception)
            {
                isSuccess = false;
            }

            return tempFile;
        }

        /// <summary>
        /// Returns the first codec whose FormatID matches the format's Guid, or null. A null result
        /// makes the export return before any thumbnails are saved.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }

            return null;
        }

        private void FormPdfExport_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so Escape reaches the form even when a
            // child control has focus.
            if (e.KeyCode == Keys.Escape && !isProcessing)
                Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer range of 1 to 10 columns, with 5 as the default, is later overwritten by
        /// the stored setting in Load and may be narrowed there.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            progressBarExport = new ProgressBar();
            labelBottom = new Prinotix.Forms.Label();
            textBoxBottom = new Prinotix.Forms.TextBoxEx();
            buttonExport = new Prinotix.Forms.Button();
            labelColumns = new Prinotix.Forms.Label();
            numericUpDownColumns = new Prinotix.Forms.FlatNumericUpDown();
            checkBoxExportSelected = new Prinotix.Forms.CheckBox();
            labelTitle = new Prinotix.Forms.Label();
            textBoxTitle = new Prinotix.Forms.TextBoxEx();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDownColumns).BeginInit();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Size = new Size(266, 0);
            // 
            // panel1
            // 
            panel1.Controls.Add(progressBarExport);
            panel1.Controls.Add(labelBottom);
            panel1.Controls.Add(textBoxBottom);
            panel1.Controls.Add(buttonExport);
            panel1.Controls.Add(labelColumns);
            panel1.Controls.Add(numericUpDownColumns);
            panel1.Controls.Add(checkBoxExportSelected);
            panel1.Controls.Add(labelTitle);
            panel1.Controls.Add(textBoxTitle);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 4);
            panel1.Name = "panel1";
            panel1.Size = new Size(266, 252);
            panel1.TabIndex = 0;
            // 
            // progressBarExport
            // 
            progressBarExport.Location = new Point(24, 230);
            progressBarExport.Name = "progressBarExport";
            progressBarExport.Size = new Size(218, 10);
            progressBarExport.TabIndex = 8;
            progressBarExport.Visible = false;
            // 
            // labelBottom
            // 
            labelBottom.AutoSize = true;
            labelBottom.Location = new Point(21, 70);
            labelBottom.Margin = new Padding(0);
            labelBottom.Name = "labelBottom";
            labelBottom.Size = new Size(67, 13);
            labelBottom.TabIndex = 7;
            labelBottom.Text = "Bottom Text:";
            // 
            // textBoxBottom
            // 
            textBoxBottom.Location = new Point(24, 86);
            textBoxBottom.Name = "textBoxBottom";
            textBoxBottom.Size = new Size(218, 20);
            textBoxBottom.TabIndex = 6;
            // 
            // buttonExport
            // 
            buttonExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonExport.DialogResult = DialogResult.Cancel;
            buttonExport.Location = new Point(24, 184);
            buttonExport.Name = "buttonExport";
            buttonExport.Size = new Size(218, 30);
            buttonExport.TabIndex = 5;
            buttonExport.Text = "Generate";
            buttonExport.UseVisualStyleBackColor = true;
            buttonExport.Click += ButtonExport_Click;
            // 
            // labelColumns
            // 
            labelColumns.AutoSize = true;
            labelColumns.Location = new Point(21, 134);
            labelColumns.Margin = new Padding(0);
            labelColumns.Name = "labelColumns";
            labelColumns.Size = new Size(50, 13);
            labelColumns.TabIndex = 4;
            labelColumns.Text = "Columns:";
            // 
            // numericUpDownColumns
            // 
            numericUpDownColumns.Location = new Point(166, 129);
            numericUpDownColumns.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            numericUpDownColumns.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownColumns.Name = "numericUpDownColumns";
            numericUpDownColumns.Size = new Size(76, 20);
            numericUpDownColumns.TabIndex = 3;
            numericUpDownColumns.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // checkBoxExportSelected
            // 
            checkBoxExportSelected.AutoSize = true;
            checkBoxExportSelected.Location = new Point(24, 160);
            checkBoxExportSelected.Name = "checkBoxExportSelected";
            checkBoxExportSelected.Size = new Size(140, 18);
            checkBoxExportSelected.TabIndex = 2;
            checkBoxExportSelected.Text = "Use only selected items";
            checkBoxExportSelected.UseVisualStyleBackColor = true;
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Location = new Point(21, 19);
            labelTitle.Margin = new Padding(0);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(82, 13);
            labelTitle.TabIndex = 1;
            labelTitle.Text = "Document Title:";
            // 
            // textBoxTitle
            // 
            textBoxTitle.Location = new Point(24, 35);
            textBoxTitle.Name = "textBoxTitle";
            textBoxTitle.Size = new Size(218, 20);
            textBoxTitle.TabIndex = 0;
            // 
            // FormPdfExport
            // 
            AcceptButton = buttonExport;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(266, 256);
            Controls.Add(panel1);
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormPdfExport";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Export to PDF";
            Controls.SetChildIndex(panel1, 0);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDownColumns).EndInit();
            ResumeLayout(false);
        }
    }
}
