/*
 * Runs a modal dialog that collects up to five images for a similarity search and manages named
 * reference sets of those images. Images arrive by drag-and-drop, clipboard paste, a file dialog
 * or the constructor. Each is turned into bytes and stored through the reference-set store when a
 * set is active, or written to a temp file otherwise, then shown as a tile whose analysis runs on
 * a thread-pool thread. Switching sets clears the tiles, writes the set's stored images back out
 * as files and rebuilds tiles from cached analysis and crop data. After an OK result, the caller
 * reads the checked tiles through the public properties.
 */
using Prinotix.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAIQuery;
using Prinotix.ImageStorage;
using static Prinotix.Drawing.Thumbnail;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Dropzone form for "Find Similar by Image". The user drops (or browses for) up to five images,
    /// then optionally edits a reference set: add, rename, and remove reference images, and switch
    /// between the built-in "Default Set" and user-defined sets. The last selected set and its
    /// images are remembered between sessions.
    /// </summary>
    public class FindSimilarByImageForm : MetroForm
    {
        /// <summary>
        /// Carries one image handed to the constructor as raw encoded bytes, plus the extension and
        /// display name that IngestImage needs to store it.
        /// </summary>
        public sealed class DroppedImage
        {
            public byte[] Data { get; set; }
            public string Ext { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Reads the whole file into memory, so the form keeps no handle on the source path;
            /// the extension keeps its leading dot, as Path.GetExtension returns it.
            /// </summary>
            public static DroppedImage FromFile(string path)
            {
                return new DroppedImage
                {
                    Data = File.ReadAllBytes(path),
                    Ext = Path.GetExtension(path),
                    Name = Path.GetFileName(path)
                };
            }

            /// <summary>
            /// Re-encodes any in-memory image as PNG, so Ext is always ".png" and Name is null,
            /// which leaves the tile to show a name derived from its stored file path.
            /// </summary>
            public static DroppedImage FromImage(Image image)
            {
                using (var bmp = new Bitmap(image))
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return new DroppedImage { Data = ms.ToArray(), Ext = ".png", Name = null };
                }
            }
        }

        /// <summary>
        /// Folder for every file the form writes (temp images, set images and crops), each named
        /// with SetFilePrefix so CleanupAllSetTempFiles can find them again.
        /// </summary>
        private readonly string _storageDir;
        /// <summary>
        /// Re-entrancy guard for LayoutPreviewRow, which changes the panel height and so raises
        /// ClientSizeChanged, which calls it again.
        /// </summary>
        private bool _inPreviewLayout;
        private readonly string _settingsDir;
        private ReferenceSetStore _setStore;
        /// <summary>
        /// Id of the set whose images are shown; 0 means none, and IngestImage then falls back to
        /// temp files instead of the store.
        /// </summary>
        private long _activeSetId;
        private long _defaultSetId;
        /// <summary>
        /// Id of the reserved session-only set that ApplyInitialImages empties and refills; it
        /// stays 0 if the store could not be opened.
        /// </summary>
        private long _searchBySetId;
        private readonly IList<DroppedImage> _initialImages;
        private ToolTipAdvanced _toolTip;
        /// <summary>
        /// Set while the combo box is refilled in code, so the SelectedIndexChanged events this
        /// raises do not call SwitchToSet.
        /// </summary>
        private bool _suppressSetEvents;
        /// <summary>
        /// Set once the user declines the slots-full prompt, so the rest of the same drop, paste or
        /// browse batch is refused without asking again; each batch entry point clears it.
        /// </summary>
        private bool _batchDeclinedFull;
        /// <summary>
        /// Tile placed most recently by the current batch; PromptCropForLastAdded reads and clears
        /// it to open the crop dialog once per batch.
        /// </summary>
        private ImageTile _lastAddedTile;

        private const string DefaultSetName = "Default Set";
        private const string SearchBySetName = "Search by Image";
        private const string ReferenceDbName = "reference_sets.db";
        private const string LastSetStateKey = "last_set_id";
        private const string SimilarityStateKey = "similarity_percent";
        /// <summary>
        /// Every file the form writes starts with this prefix, which is what lets the startup
        /// cleanup delete leftovers with a single wildcard search.
        /// </summary>
        private const string SetFilePrefix = "rset_";
        public const int MaxImages = 5;
        /// <summary>
        /// Longest side, in pixels, of the cropped search image that RenderCropBytes writes.
        /// </summary>
        private const int CropMaxDimension = 1024;
        /// <summary>
        /// Longest side, in pixels, of the darkened preview that RenderOverlayBytes renders for a
        /// tile.
        /// </summary>
        private const int OverlayMaxDimension = 512;
        // Number of "top" categories shown on each tile.
        private const int DisplayCategoriesCount = 2;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel previewsPanel;
        private System.Windows.Forms.Label dropLabel;
        private System.Windows.Forms.Panel bottomPanel;
        private Prinotix.Forms.RadioButton rbColor;
        private Prinotix.Forms.RadioButton rbObjects;
        private Prinotix.Forms.Button btnProcess;
        private Prinotix.Forms.Button btnCancel;
        private Prinotix.Forms.Label labelNumImages;
        private Prinotix.Forms.FlatNumericUpDown numImagesNumeric;
        private Prinotix.Forms.Label labelSimilarity;
        private Prinotix.Forms.FlatNumericUpDown numericSimilarity;
        private System.Windows.Forms.Panel referencesPanel;
        private Prinotix.Forms.Label labelRefSet;
        private Prinotix.Forms.ComboBoxEx cboSets;
        private Prinotix.Forms.Button btnAddSet;
        private Prinotix.Forms.Button btnEditSet;
        private Prinotix.Forms.Button btnRemoveSet;

        private readonly List<ImageTile> _tiles = new List<ImageTile>();
        private readonly List<TilePlaceholder> _placeholders = new List<TilePlaceholder>();

        /// <summary>Search paths of the checked tiles.</summary>
        public List<string> ImagePaths
        {
            // Uses SearchPath, so a cropped tile contributes its crop file rather than the
            // original; unchecked tiles are left out.
            get { return _tiles.Where(t => t.IsChecked).Select(t => t.SearchPath).ToList(); }
        }

        /// <summary>Original file names of the checked tiles, keyed by search path.</summary>
        public Dictionary<string, string> OriginalNames
        {
            // A null original name becomes an empty string, so every checked tile has an entry
            // even when it came from a pasted bitmap.
            get { return _tiles.Where(t => t.IsChecked).ToDictionary(t => t.SearchPath, t => t.OriginalName ?? string.Empty); }
        }

        public bool SearchByColor
        {
            // Reads the radio button directly; false therefore means object search when that
            // option is visible and checked.
            get { return rbColor.Checked; }
        }

        /// <summary>Already computed analysis of the checked tiles, keyed by search path.</summary>
        public Dictionary<string, ExternalImageAnalysis> CachedAnalysis
        {
            get
            {
                // Only tiles that already have an embedding or colors are returned, so the caller
                // can skip re-analysing them; null colors or categories become empty arrays, but a
                // missing embedding stays null.
                return _tiles
                    .Where(t => t.IsChecked
                        && ((t.CachedEmbedding != null && t.CachedEmbedding.Length != 0)
                            || (t.CachedColors != null && t.CachedColors.Length != 0)))
                    .ToDictionary(t => t.SearchPath, t => new ExternalImageAnalysis
                    {
                        Path = t.SearchPath,
                        Success = true,
                        Embedding = t.CachedEmbedding,
                        Colors = t.CachedColors ?? Array.Empty<ColorEntry>(),
                        Categories = t.CachedCategories ?? Array.Empty<CategoryEntry>()
                    });
            }
        }

        public int NumImages
        {
            // The designer limits this to 1 through 5000, so the cast never truncates a fraction.
            get { return (int)numImagesNumeric.Value; }
        }

        public int SimilarityPercent
        {
            get { return (int)numericSimilarity.Value; }
        }

        public FindSimilarByImageForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires up the working form: builds the placeholder row, clamps the requested result
        /// count, chooses the default search mode, opens the reference sets, and registers close
        /// and load handlers. Initial images are held until Load because they may open message
        /// boxes and their analysis needs a window handle.
        /// </summary>
        public FindSimilarByImageForm(bool allowObjectsSearch, string storageDir, string settingsDir, int numImages,
            IList<DroppedImage> initialImages = null) : this()
        {
            _initialImages = initialImages;
            _storageDir = storageDir;
            _settingsDir = settingsDir;

            // Must run before anything calls LayoutPreviewRow, which does nothing while no
            // placeholders exist.
            InitPreviewRow();

            // Clamps the caller's count into the control's range, for example 0 becomes 1 and 9000
            // becomes 5000, since assigning an out-of-range Value to a numeric control throws.
            numImagesNumeric.Value = Math.Min(numImagesNumeric.Maximum, Math.Max(numImagesNumeric.Minimum, numImages));

            // Object search is only offered when allowed, and is then the default; otherwise the
            // designer's color option stays selected.
            rbObjects.Visible = allowObjectsSearch;
            if (allowObjectsSearch)
                rbObjects.Checked = true;
            rbObjects.CheckedChanged += (s, e) => UpdateSimilarityVisibility();
            UpdateSimilarityVisibility();

            // Failure to create the folder or open the store is swallowed, so the dialog still
            // opens and images fall back to temp files.
            try
            {
                Directory.CreateDirectory(_storageDir);
                CleanupAllSetTempFiles();
                InitReferenceSets();
            }
            catch (Exception) { }

            UpdateProcessEnabled();
            ApplyLocalization();
            // Saves the similarity value and releases the store and tooltip on close; the store
            // reference is cleared so later calls skip it.
            FormClosed += (s, e) =>
            {
                PersistSimilarity();
                try { _setStore?.Dispose(); } catch (Exception) { }
                _setStore = null;
                _toolTip?.Dispose();
                _toolTip = null;
            };
            // By Load the handle exists, so the background analysis started for initial images can
            // marshal its results back; the color theme and a final layout are applied after the
            // tiles exist.
            Load += (s, e) =>
            {
                ActiveControl = dropLabel;
                ApplyInitialImages();
                Prinotix.Forms.VisualStyles.ColorTheme.SetColor(this, false);
                LayoutPreviewRow();
            };
        }

        /// <summary>
        /// Replaces the designer's English texts with localized resources; the tooltip is created
        /// here on first use and disposed on close.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Localization.Properties.Resources.FindSimilar_Title;
            dropLabel.Text = Localization.Properties.Resources.FindSimilar_DropLabel;
            labelRefSet.Text = Localization.Properties.Resources.FindSimilar_ReferenceSet;
            btnAddSet.Text = Localization.Properties.Resources.Common_Add;
            btnEditSet.Text = Localization.Properties.Resources.Common_Rename;
            btnRemoveSet.Text = Localization.Properties.Resources.Common_Remove;
            if (_toolTip == null)
                _toolTip = new ToolTipAdvanced();
            _toolTip.SetToolTip(btnAddSet, Localization.Properties.Resources.FindSimilar_AddSetTooltip);
            _toolTip.SetToolTip(btnEditSet, Localization.Properties.Resources.FindSimilar_RenameSetTooltip);
            labelNumImages.Text = Localization.Properties.Resources.FindSimilar_Display;
            labelSimilarity.Text = Localization.Properties.Resources.FindSimilar_SimilarityPercent;
            rbColor.Text = Localization.Properties.Resources.FindSimilar_SimilarColor;
            rbObjects.Text = Localization.Properties.Resources.FindSimilar_SimilarObjects;
            btnProcess.Text = Localization.Properties.Resources.FindSimilar_Process;
            btnCancel.Text = Localization.Properties.Resources.Common_Close;
        }

        private void DropLabel_Click(object sender, EventArgs e)
        {
            BrowseForImages();
        }

        /// <summary>
        /// Accepts file lists and bitmaps as copies; any other data shows the no-drop cursor, so
        /// OnDragDropHandler only ever sees these two formats.
        /// </summary>
        private void OnDragEnterHandler(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Bitmap))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Starts a new add batch: clears the decline flag and last-added tile so the slots-full
        /// prompt and crop prompt apply to this drop only.
        /// </summary>
        private void OnDragDropHandler(object sender, DragEventArgs e)
        {
            _batchDeclinedFull = false;
            _lastAddedTile = null;
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    foreach (string file in files)
                        AddImageFile(file);
                    PromptCropForLastAdded();
                    return;
                }
                else if (e.Data.GetDataPresent(DataFormats.Bitmap))
                {
                    Image img = e.Data.GetData(DataFormats.Bitmap) as Image;
                    if (img != null)
                        AddImage(img);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the batch, but tiles added before it stay, and the crop
                // prompt below still opens for the last of them.
                ShowAddError(ex.Message);
            }
            PromptCropForLastAdded();
        }

        /// <summary>
        /// The form sets KeyPreview, which is what routes keys from child controls through this
        /// handler.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Ctrl+V paste is handled at form level (KeyPreview) so it works regardless of which
            // control currently has focus.
            if (e.Control && e.KeyCode == Keys.V)
            {
                e.Handled = true;
                PasteFromClipboard();
            }
        }

        /// <summary>
        /// Takes the first clipboard format present, in the order image, file list, text, and adds
        /// only that; the finally block opens the crop prompt whichever branch returns.
        /// </summary>
        private void PasteFromClipboard()
        {
            _batchDeclinedFull = false;
            _lastAddedTile = null;
            try
            {
                // Image data first (e.g. screenshots/copied pixels).
                if (Clipboard.ContainsImage())
                {
                    Image img = Clipboard.GetImage();
                    if (img != null)
                        AddImage(img);
                    return;
                }

                // Then files copied from Explorer/File-Explorer-style UIs.
                if (Clipboard.ContainsFileDropList())
                {
                    foreach (string file in Clipboard.GetFileDropList())
                        AddImageFile(file);
                    return;
                }

                // Finally, a plain text path.
                if (Clipboard.ContainsText())
                {
                    // Each non-empty line is treated as a possible path: surrounding spaces and
                    // quotes are stripped, so a line like "C:\a b.png" in quotes resolves, and
                    // lines naming no existing file are ignored silently.
                    foreach (string raw in Clipboard.GetText().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string p = raw.Trim().Trim('"');
                        if (File.Exists(p))
                            AddImageFile(p);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                ShowAddError(ex.Message);
            }
            finally
            {
                PromptCropForLastAdded();
            }
        }

        /// <summary>
        /// Lets the user pick several files; a cancelled dialog returns before the batch state is
        /// reset, so nothing changes.
        /// </summary>
        private void BrowseForImages()
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = Localization.Properties.Resources.FindSimilar_SelectImagesTitle;
                // The first filter lists the common extensions; the second allows any file, which
                // AddImageFile then checks with IsSupportedImageFile.
                ofd.Filter = Localization.Properties.Resources.FindSimilar_ImagesFilterName
                    + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.webp;*.tga;*.psd;*.hdr;*.exr"
                    + "|" + Localization.Properties.Resources.OnlineOffline_AllFilesFilter + "|*.*";
                ofd.Multiselect = true;
                if (ofd.ShowDialog(this) != DialogResult.OK)
                    return;

                _batchDeclinedFull = false;
                _lastAddedTile = null;
                foreach (string f in ofd.FileNames)
                    AddImageFile(f);
            }
            PromptCropForLastAdded();
        }

        /// <summary>
        /// All add failures go through this one warning box, with the detail text placed into the
        /// localized template.
        /// </summary>
        private void ShowAddError(string message)
        {
            MessageBox.Show(this, string.Format(Localization.Properties.Resources.FindSimilar_FailedToAddImage, message),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Silently ignores blank or missing paths, warns on unsupported formats, and otherwise
        /// reads the whole file before handing the bytes on to IngestImage.
        /// </summary>
        private void AddImageFile(string sourcePath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
                return;

            if (!IsSupportedImageFile(sourcePath))
            {
                ShowAddError(string.Format(Localization.Properties.Resources.FindSimilar_UnsupportedImageFile, Path.GetFileName(sourcePath)));
                return;
            }
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(sourcePath);
            }
            catch (Exception ex)
            {
                ShowAddError(ex.Message);
                return;
            }
            IngestImage(bytes, Path.GetExtension(sourcePath), Path.GetFileName(sourcePath));
        }

        /// <summary>
        /// Takes ownership of the image: it is re-encoded to PNG and then disposed in the finally
        /// block whether or not encoding succeeded, so callers must not use it afterwards.
        /// </summary>
        private void AddImage(Image image)
        {
            if (image == null)
                return;
            byte[] bytes;
            try
            {
                using (var bmp = new Bitmap(image))
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    bytes = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                ShowAddError(ex.Message);
                return;
            }
            finally
            {
                image.Dispose();
            }
            IngestImage(bytes, ".png", null);
        }

        /// <summary>
        /// Adds an image to the tile row and to the reference set - persisting it to the database
        /// when a set is active, otherwise storing it as a temp file (no set UI exists).
        /// </summary>
        private void IngestImage(byte[] data, string ext, string originalName)
        {
            // Empty data is dropped before any slot check, so it never triggers the slots-full
            // prompt.
            if (data == null || data.Length == 0)
                return;
            // With all slots taken the user may create a new set; accepting selects that empty set
            // and clears the row, and the count is checked again because the new set's row must
            // actually have room.
            if (_tiles.Count >= MaxImages)
            {
                if (!HandleSlotsFull() || _tiles.Count >= MaxImages)
                    return;
            }
            if (string.IsNullOrWhiteSpace(ext))
                ext = ".png";

            // With an active set, the record is stored first so its id can name the file; the tile
            // then carries that id, which ties later check, crop, analysis and removal changes
            // back to the record.
            if (_setStore != null && _activeSetId > 0)
            {
                long imageId;
                try
                {
                    imageId = _setStore.AddImage(_activeSetId, new ReferenceImageRecord
                    {
                        Name = originalName, Ext = ext, Data = data
                    });
                }
                catch (Exception ex)
                {
                    ShowAddError(ex.Message);
                    return;
                }
                // A failed file write leaves the stored record without a tile until the set is
                // loaded again.
                string dbFile = MaterializeSetImage(imageId, ext, data);
                if (dbFile == null)
                    return;
                _lastAddedTile = AddTile(dbFile, originalName, null, null, null, null,
                    classify: true, setImageId: imageId);
                return;
            }

            // Without a store or active set, the bytes only go to a temp file, which the startup
            // cleanup removes in the next session.
            string path = CreateTempFilePath(ext);
            try
            {
                File.WriteAllBytes(path, data);
            }
            catch (Exception ex)
            {
                ShowAddError(ex.Message);
                return;
            }
            _lastAddedTile = AddTile(path, originalName, null);
        }

        public static bool IsSupportedImageFile(string path)
        {
            // Accepts a path when either the built-in image codecs or the FreeImage loader handle
            // its format.
            return Formats.IsDotnetImageFormat(path) || Formats.IsFreeImageFormat(path);
        }

        /// <summary>
        /// Builds a name from the prefix, "tmp_", the UTC time to the millisecond and the current
        /// tile count, for example rset_tmp_20240101_120000_123_2.png, which keeps names in one
        /// batch distinct.
        /// </summary>
        private string CreateTempFilePath(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                extension = ".png";
            return Path.Combine(_storageDir,
                SetFilePrefix + "tmp_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff") + "_" + _tiles.Count + extension);
        }

        /// <summary>
        /// The name depends only on the record id, so loading the same set again rewrites the same
        /// file rather than creating a new one.
        /// </summary>
        private string CreateSetFilePath(long imageId, string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                extension = ".png";
            return Path.Combine(_storageDir, SetFilePrefix + imageId + extension);
        }

        /// <summary>
        /// Writes the stored bytes to the set file and returns its path; with no data nothing is
        /// written but the path is still returned, and any I/O error yields null.
        /// </summary>
        private string MaterializeSetImage(long imageId, string extension, byte[] data)
        {
            try
            {
                string path = CreateSetFilePath(imageId, extension);
                if (data != null && data.Length > 0)
                    File.WriteAllBytes(path, data);
                return path;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Creates a tile with any provided cached analysis. When <paramref name="classify"/> is
        /// true, analysis runs asynchronously (new images).
        /// </summary>
        private ImageTile AddTile(string filePath, string originalName, string categoriesText,
            ColorEntry[] cachedColors = null, CategoryEntry[] cachedCategories = null, float[] cachedEmbedding = null,
            bool classify = true, long setImageId = 0, bool isChecked = true)
        {
            var tile = new ImageTile(filePath, originalName, categoriesText, cachedColors, cachedCategories, cachedEmbedding, isChecked);
            tile.SetImageId = setImageId;
            tile.RemoveRequested += (s, e) => RemoveTile(tile);
            tile.CropRequested += (s, e) => ShowCropDialog(tile);
            // Toggling the check persists the flag for set images and re-evaluates the Process
            // button, which needs at least one checked tile.
            tile.CheckedChanged += (s, e) =>
            {
                if (tile.SetImageId > 0 && _setStore != null)
                {
                    try { _setStore.UpdateImageChecked(tile.SetImageId, tile.IsChecked); } catch (Exception) { }
                }
                UpdateProcessEnabled();
            };
            _tiles.Add(tile);
            previewsPanel.Controls.Add(tile);
            LayoutPreviewRow();
            UpdateProcessEnabled();
            if (classify)
                ClassifyTileAsync(tile);
            return tile;
        }

        /// <summary>
        /// Removal is permanent for set images: the stored record is deleted together with the
        /// original and crop files.
        /// </summary>
        private void RemoveTile(ImageTile tile)
        {
            _tiles.Remove(tile);
            previewsPanel.Controls.Remove(tile);
            if (tile.SetImageId > 0 && _setStore != null)
            {
                try { _setStore.RemoveImage(tile.SetImageId); } catch (Exception) { }
            }
            TryDelete(tile.FilePath);
            TryDelete(tile.CropFilePath);
            tile.Dispose();
            LayoutPreviewRow();
            UpdateProcessEnabled();
        }

        /// <summary>
        /// Unlike RemoveTile, this keeps the stored records and only discards the on-screen tiles
        /// and their files, which is what switching sets needs; callers update the Process button
        /// afterwards.
        /// </summary>
        private void ClearTiles()
        {
            foreach (var tile in _tiles)
            {
                previewsPanel.Controls.Remove(tile);
                TryDelete(tile.FilePath);
                TryDelete(tile.CropFilePath);
                tile.Dispose();
            }
            _tiles.Clear();
            LayoutPreviewRow();
        }

        // -- Fixed 5-tile preview row: filled slots, placeholders for the rest, all sized to
        //    tile the available width. --------------------------------------------------------

        private void InitPreviewRow()
        {
            // Auto-scroll and wrapping are turned off here, overriding the designer, so the five
            // slots stay in one row sized by LayoutPreviewRow.
            previewsPanel.AutoScroll = false;
            previewsPanel.WrapContents = false;
            for (int i = 0; i < MaxImages; i++)
            {
                var placeholder = new TilePlaceholder();
                // Each empty slot acts as a small drop zone: clicking browses and drops go through
                // the same handlers as the big label.
                placeholder.Click += (s, e) => BrowseForImages();
                placeholder.DragEnter += OnDragEnterHandler;
                placeholder.DragDrop += OnDragDropHandler;
                _placeholders.Add(placeholder);
                previewsPanel.Controls.Add(placeholder);
            }
            previewsPanel.ClientSizeChanged += (s, e) => LayoutPreviewRow();
            LayoutPreviewRow();
        }

        /// <summary>
        /// Sizes every slot (filled tiles and placeholders) so the five slots tile the panel width
        /// exactly, with fixed margins between them, then resizes the panel height to fit.
        /// </summary>
        private void LayoutPreviewRow()
        {
            // Re-entrancy guard: changing the panel height fires ClientSizeChanged, which would
            // re-enter this method and recurse forever. The inner call's work is redundant - the
            // height assignment below re-triggers an outer call with the up-to-date width.
            if (_inPreviewLayout || _placeholders.Count == 0)
                return;
            // Layout is suspended while every slot is resized and resumed in the finally block, so
            // the early return on a too-narrow panel still resumes layout and clears the guard.
            _inPreviewLayout = true;
            previewsPanel.SuspendLayout();
            try
            {
                // Keep the placeholders behind the filled tiles.
                foreach (TilePlaceholder p in _placeholders)
                    previewsPanel.Controls.SetChildIndex(p, previewsPanel.Controls.Count - 1);

                // One placeholder stays visible per free slot, for example three tiles leave two
                // placeholders showing, so the row always shows five slots.
                int visiblePlaceholders = Math.Max(0, MaxImages - _tiles.Count);
                for (int i = 0; i < _placeholders.Count; i++)
                    _placeholders[i].Visible = (i < visiblePlaceholders);

                // Each slot takes a fifth of the usable width minus its own margins: with a client
                // width of 734 and padding of 4 on each side, available is 726, 726 / 5 = 145, and
                // 145 - 8 gives a 137-pixel square.
                int margin = _placeholders[0].Margin.Horizontal;
                int available = previewsPanel.ClientSize.Width - previewsPanel.Padding.Horizontal;
                int imageSide = (available / MaxImages) - margin;
                if (imageSide < 16)
                    return;

                foreach (ImageTile tile in _tiles)
                    tile.SetTileWidth(imageSide);
                foreach (TilePlaceholder p in _placeholders)
                    p.SetTileWidth(imageSide);

                // Panel height is one slot's square plus caption, margins and padding, for example
                // 137 + 44 + 8 + 8 = 197.
                int height = imageSide + ImageTile.CaptionHeight + _placeholders[0].Margin.Vertical
                    + previewsPanel.Padding.Vertical;
                if (previewsPanel.Height != height)
                    previewsPanel.Height = height;
            }
            finally
            {
                previewsPanel.ResumeLayout(true);
                _inPreviewLayout = false;
            }
        }

        /// <summary>
        /// Deletion is best effort: a missing, null or locked file is skipped without an error.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the crop dialog for the most recently added tile whenever an add batch placed at
        /// least one new image. <c>_lastAddedTile</c> is set only when an image is actually added,
        /// so decline/cancel/no-op flows skip the prompt.
        /// </summary>
        private void PromptCropForLastAdded()
        {
            // Reads and clears the field together so the prompt opens at most once per batch; a
            // tile removed meanwhile is skipped.
            ImageTile target = _lastAddedTile;
            _lastAddedTile = null;
            if (target == null || target.IsDisposed || !_tiles.Contains(target))
                return;
            ShowCropDialog(target);
        }

        /// <summary>
        /// Loads a private copy of the full image so the file is not locked while the crop dialog
        /// runs; if the file cannot be read, the dialog is not shown.
        /// </summary>
        private void ShowCropDialog(ImageTile tile)
        {
            Image full = null;
            try
            {
                using (FileStream stream = File.OpenRead(tile.FilePath))
                using (Image src = Image.FromStream(stream))
                    full = new Bitmap(src);
            }
            catch (Exception) { return; }

            try
            {
                Rectangle? result;
                using (var dlg = new CropReferenceImageForm(full, tile.CropRect))
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;
                    result = dlg.CropRect;
                }
                // Nullable equality compares the rectangles by value, so confirming an unchanged
                // selection, or Full on an uncropped tile, skips writing files and re-running
                // analysis.
                if (Equals(result, tile.CropRect))
                    return;
                ApplyCrop(tile, full, result);
            }
            finally
            {
                // The full image is disposed only after ApplyCrop has rendered from it, and even
                // when the dialog was cancelled.
                full.Dispose();
            }
        }

        /// <summary>
        /// Applies a crop choice (null = Full) to a tile and, for sets, persists it, then
        /// re-runs the analysis on the new search image.
        /// </summary>
        private void ApplyCrop(ImageTile tile, Image fullImage, Rectangle? cropRect)
        {
            // Crop-file cleanup below compares the old and new crop paths.
            string oldCropFile = tile.CropFilePath;

            // A null rectangle means Full: stored crop data is cleared, and the tile's search path
            // falls back to the original file.
            if (cropRect == null)
            {
                if (tile.SetImageId > 0 && _setStore != null)
                {
                    try { _setStore.UpdateImageCrop(tile.SetImageId, null, null, null); }
                    catch (Exception) { }
                }
                tile.SetCrop(null, null, null, resetAnalysis: true);
            }
            else
            {
                byte[] cropBytes;
                byte[] overlayBytes;
                Image preview;
                try
                {
                    // Both renders and the preview decode come before any file or store write, so
                    // a rendering error leaves the tile and set unchanged.
                    cropBytes = RenderCropBytes(fullImage, cropRect.Value);
                    overlayBytes = RenderOverlayBytes(fullImage, cropRect.Value);
                    using (var ms = new MemoryStream(overlayBytes))
                    using (Image tmp = Image.FromStream(ms))
                        preview = new Bitmap(tmp);
                }
                catch (Exception ex)
                {
                    ShowAddError(ex.Message);
                    return;
                }

                // The crop file is named after the original, so cropping the same tile again
                // overwrites one file rather than adding new ones.
                string cropFile = tile.FilePath + ".crop.png";
                try
                {
                    File.WriteAllBytes(cropFile, cropBytes);
                }
                catch (Exception ex)
                {
                    preview.Dispose();
                    ShowAddError(ex.Message);
                    return;
                }

                // The store keeps the rectangle as text plus both rendered images, so
                // LoadSetImages can restore the crop without the full image.
                if (tile.SetImageId > 0 && _setStore != null)
                {
                    try { _setStore.UpdateImageCrop(tile.SetImageId, SerializeCropRect(cropRect.Value), cropBytes, overlayBytes); }
                    catch (Exception) { }
                }
                tile.SetCrop(cropRect, cropFile, preview, resetAnalysis: true);
            }

            // Only a path that changed is deleted: switching to Full clears CropFilePath and
            // removes the old crop, while re-cropping reuses the same name and keeps it.
            if (oldCropFile != null && !string.Equals(oldCropFile, tile.CropFilePath, StringComparison.OrdinalIgnoreCase))
                TryDelete(oldCropFile);
            // Any crop change clears the cached analysis, so it is re-run on the new search image.
            ClassifyTileAsync(tile);
        }

        private static string SerializeCropRect(Rectangle rect)
        {
            // Writes "x,y,width,height", for example "10,20,300,200", the form ParseCropRect reads
            // back.
            return rect.X + "," + rect.Y + "," + rect.Width + "," + rect.Height;
        }

        /// <summary>
        /// Returns null for blank text, a wrong field count, non-numeric fields or a zero or
        /// negative size, so "10,20,0,200" restores no crop.
        /// </summary>
        private static Rectangle? ParseCropRect(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;
            string[] parts = raw.Split(',');
            if (parts.Length == 4
                && int.TryParse(parts[0], out int x) && int.TryParse(parts[1], out int y)
                && int.TryParse(parts[2], out int w) && int.TryParse(parts[3], out int h)
                && w > 0 && h > 0)
                return new Rectangle(x, y, w, h);
            return null;
        }

        /// <summary>Renders the selected region (max 1024 on its longest side) to PNG bytes.</summary>
        private static byte[] RenderCropBytes(Image fullImage, Rectangle rect)
        {
            // The selection is first clipped to the image bounds; a selection entirely outside
            // leaves an empty rectangle and raises the exception, which ApplyCrop shows as an add
            // error.
            rect.Intersect(new Rectangle(0, 0, fullImage.Width, fullImage.Height));
            if (rect.Width <= 0 || rect.Height <= 0)
                throw new ArgumentException("Crop rectangle is outside the image.");

            // Only shrinks, never enlarges: a 2048x1536 selection gets scale 0.5 and becomes
            // 1024x768, while a 300x200 one keeps scale 1; Math.Max keeps each side at least one
            // pixel.
            float scale = Math.Min(1f, (float)CropMaxDimension / Math.Max(rect.Width, rect.Height));
            int outW = Math.Max(1, (int)Math.Round(rect.Width * scale));
            int outH = Math.Max(1, (int)Math.Round(rect.Height * scale));

            using (var bmp = new Bitmap(outW, outH))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(fullImage, new Rectangle(0, 0, outW, outH), rect, GraphicsUnit.Pixel);
                }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>Renders the full image (max 512 longest side) with the selection inverse-darkened to PNG bytes.</summary>
        private static byte[] RenderOverlayBytes(Image fullImage, Rectangle rect)
        {
            // The same down-only scaling is applied to the whole image and then to the selection,
            // for example a 4000x3000 image gets scale 0.128 and renders at 512x384, and a
            // selection at (1000,500) of size 2000x1000 maps to (128,64) of size 256x128.
            float scale = Math.Min(1f, (float)OverlayMaxDimension / Math.Max(fullImage.Width, fullImage.Height));
            int outW = Math.Max(1, (int)Math.Round(fullImage.Width * scale));
            int outH = Math.Max(1, (int)Math.Round(fullImage.Height * scale));
            RectangleF sel = new RectangleF(rect.X * scale, rect.Y * scale, rect.Width * scale, rect.Height * scale);

            using (var bmp = new Bitmap(outW, outH))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(fullImage, new Rectangle(0, 0, outW, outH));
                    // Four bands darken everything outside the selection with semi-transparent
                    // black: above it, below it, and to its left and right within its height, so
                    // the selected area keeps its original brightness.
                    using (var dim = new SolidBrush(Color.FromArgb(110, 0, 0, 0)))
                    {
                        g.FillRectangle(dim, new RectangleF(0, 0, outW, sel.Top));
                        g.FillRectangle(dim, new RectangleF(0, sel.Bottom, outW, outH - sel.Bottom));
                        g.FillRectangle(dim, new RectangleF(0, sel.Top, sel.Left, sel.Height));
                        g.FillRectangle(dim, new RectangleF(sel.Right, sel.Top, outW - sel.Right, sel.Height));
                    }
                    // The outline width grows with the output width but never falls below 1.5
                    // pixels; at 512 wide it is 512 / 200 = 2.56.
                    using (var pen = new Pen(Color.FromArgb(0, 0xC0, 0xFF), Math.Max(1.5f, outW / 200f)))
                        g.DrawRectangle(pen, sel.X, sel.Y, sel.Width, sel.Height);
                }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads entries separated by "|", each "L,A,B,Percent" as integers, for example
        /// "50,10,-20,35"; malformed entries are skipped, and a result with no valid entries is
        /// null, which LoadSetImages treats as needing analysis.
        /// </summary>
        private static ColorEntry[] ParseSidecarColors(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;
            var result = new List<ColorEntry>();
            foreach (string part in raw.Split('|'))
            {
                string[] f = part.Split(',');
                if (f.Length == 4
                    && int.TryParse(f[0], out int l) && int.TryParse(f[1], out int a)
                    && int.TryParse(f[2], out int b) && int.TryParse(f[3], out int p))
                {
                    result.Add(new ColorEntry { L = l, A = a, B = b, Percent = p });
                }
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        private static CategoryEntry[] ParseSidecarCategories(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;
            var result = new List<CategoryEntry>();
            foreach (string part in raw.Split('|'))
            {
                // Expected shape: ID:Name:Score (Name can itself contain ':'), so locate the
                // first and the last colon rather than splitting naively.
                int first = part.IndexOf(':');
                if (first < 0)
                    continue;
                int last = part.LastIndexOf(':');
                if (last == first)
                    continue;
                // Ids of zero or below are dropped, which matches SerializeCategories never
                // writing them.
                if (long.TryParse(part.Substring(0, first), out long id) && id > 0
                    && int.TryParse(part.Substring(last + 1), out int score))
                {
                    result.Add(new CategoryEntry
                    {
                        ID = id,
                        Name = part.Substring(first + 1, last - first - 1),
                        Score = score
                    });
                }
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Produces the same "|" and "," layout that ParseSidecarColors reads; an empty array
        /// becomes null instead of an empty string.
        /// </summary>
        private static string SerializeColors(ColorEntry[] colors)
        {
            if (colors == null || colors.Length == 0)
                return null;
            return string.Join("|", colors.Select(c => c.L + "," + c.A + "," + c.B + "," + c.Percent));
        }

        /// <summary>
        /// Entries with no positive id are left out, and null is returned when none remain, so
        /// nothing unparseable is stored.
        /// </summary>
        private static string SerializeCategories(CategoryEntry[] categories)
        {
            if (categories == null)
                return null;
            var entries = categories.Where(c => c.ID > 0).ToList();
            if (entries.Count == 0)
                return null;
            return string.Join("|", entries.Select(c => c.ID + ":" + c.Name + ":" + c.Score));
        }

        /// <summary>
        /// Copies the raw float memory, four bytes per value, so 512 values become 2048 bytes in
        /// the machine's native byte order.
        /// </summary>
        private static byte[] EmbeddingToBytes(float[] embedding)
        {
            if (embedding == null || embedding.Length == 0)
                return null;
            var bytes = new byte[embedding.Length * 4];
            Buffer.BlockCopy(embedding, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Rejects lengths that are not a multiple of four, since they cannot come from
        /// EmbeddingToBytes; 2048 bytes give 512 floats.
        /// </summary>
        private static float[] BytesToEmbedding(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0 || (bytes.Length % 4) != 0)
                return null;
            var result = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return result;
        }

        /// <summary>Classifies the dropped image in the background and fills its category line.</summary>
        private void ClassifyTileAsync(ImageTile tile)
        {
            // The search path is captured now, so the analysis runs on the image the tile showed
            // when queued, crop or original.
            string path = tile.SearchPath;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                ExternalImageAnalysis[] results = null;
                try
                {
                    results = AssetAIQuery.QueryAnalyzeImages(new[] { path }, 1000);
                }
                catch (Exception) { }

                // A failed query and an empty result both give a null analysis; if that or any
                // analysis yields no category text, the method returns without caching anything.
                ExternalImageAnalysis analysis = (results != null && results.Length > 0) ? results[0] : null;
                string categoriesText = BuildCategoriesText(analysis);
                if (string.IsNullOrEmpty(categoriesText))
                    return;

                try
                {
                    // BeginInvoke needs a live handle, and the surrounding catch covers the form
                    // closing between this check and the call.
                    if (IsDisposed || !IsHandleCreated)
                        return;
                    BeginInvoke(new Action(() =>
                    {
                        // Runs on the UI thread; a tile disposed meanwhile, or whose search path
                        // has changed, for example by switching between crop and Full, ignores the
                        // result.
                        if (tile.IsDisposed || !string.Equals(tile.SearchPath, path, StringComparison.OrdinalIgnoreCase))
                            return;
                        tile.SetCategories(categoriesText);
                        tile.SetCachedAnalysis(analysis);
                        // Set images also keep the analysis in the store, so reopening the set
                        // does not need to analyze them again.
                        if (tile.SetImageId > 0 && _setStore != null)
                        {
                            try
                            {
                                _setStore.UpdateImageAnalysis(tile.SetImageId,
                                    SerializeColors(analysis?.Colors),
                                    SerializeCategories(analysis?.Categories),
                                    EmbeddingToBytes(analysis?.Embedding));
                            }
                            catch (Exception) { }
                        }
                    }));
                }
                catch (Exception) { }
            });
        }

        private static string BuildCategoriesText(ExternalImageAnalysis analysis)
        {
            // Shows at most DisplayCategoriesCount categories, built from the analysis's category
            // list; a null analysis passes null through.
            return AssetAIQuery.BuildTopCategoriesText(analysis?.Categories, DisplayCategoriesCount);
        }

        private void UpdateProcessEnabled()
        {
            btnProcess.Enabled = _tiles.Any(t => t.IsChecked);
        }

        private void UpdateSimilarityVisibility()
        {
            // The similarity threshold is only shown in object mode, since color search does not
            // use it.
            bool show = rbObjects.Checked;
            labelSimilarity.Visible = show;
            numericSimilarity.Visible = show;
        }

        // -- Reference sets --------------------------------------------------------------------

        private void InitReferenceSets()
        {
            // Opens the store file in the settings folder and makes sure both reserved sets exist,
            // recording their ids.
            try
            {
                _setStore = new ReferenceSetStore(Path.Combine(_settingsDir, ReferenceDbName));
                _defaultSetId = _setStore.EnsureSet(DefaultSetName);
                _searchBySetId = _setStore.EnsureSet(SearchBySetName);
            }
            catch (Exception)
            {
                _setStore = null;
            }

            // Without a store or a default set the reference panel is disabled, _setStore stays
            // null, and all further images use temp files.
            if (_setStore == null || _defaultSetId <= 0)
            {
                try { _setStore?.Dispose(); } catch (Exception) { }
                _setStore = null;
                referencesPanel.Enabled = false;
                return;
            }

            // The saved threshold is applied before the change handler is hooked, so loading it
            // does not write it straight back.
            LoadSimilarityState();
            numericSimilarity.ValueChanged += (s, e) => PersistSimilarity();
            // Starts from the last set recorded by SwitchToSet, or the default set when none was
            // stored or the stored text is not a positive number.
            long startId = _defaultSetId;
            try
            {
                if (long.TryParse(_setStore.GetState(LastSetStateKey), out long last) && last > 0)
                    startId = last;
            }
            catch (Exception) { }
            ReloadSetsCombo(startId);
        }

        private bool IsReservedSet(long setId)
        {
            // The default set is always reserved; the search set only counts once its id is known.
            return setId == _defaultSetId || (_searchBySetId > 0 && setId == _searchBySetId);
        }

        /// <summary>
        /// Places the constructor's images: with a store they go into the emptied session set,
        /// which is then selected; otherwise they replace the current tiles. At most MaxImages are
        /// taken, and no crop prompt follows.
        /// </summary>
        private void ApplyInitialImages()
        {
            if (_initialImages == null || _initialImages.Count == 0)
                return;

            _batchDeclinedFull = false;
            _lastAddedTile = null;
            // "Search by Image" is session-only: always start empty and load what was dropped/pasted.
            if (_setStore != null && _searchBySetId > 0)
            {
                try { _setStore.ClearImages(_searchBySetId); }
                catch (Exception ex) { ShowAddError(ex.Message); return; }
                ReloadSetsCombo(_searchBySetId);
            }
            else
            {
                ClearTiles();
            }
            foreach (DroppedImage img in _initialImages.Take(MaxImages))
                IngestImage(img.Data, img.Ext, img.Name);
            _lastAddedTile = null;
        }

        private void LoadSimilarityState()
        {
            try
            {
                // A missing or non-numeric value keeps the designer default; a stored 120 is
                // clamped to the maximum of 95, and a stored 10 to the minimum of 30.
                string raw = _setStore.GetState(SimilarityStateKey);
                if (!int.TryParse(raw, out int value))
                    return;
                int min = (int)numericSimilarity.Minimum;
                int max = (int)numericSimilarity.Maximum;
                numericSimilarity.Value = Math.Max(min, Math.Min(max, value));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on every threshold change and again on close; without a store nothing is saved.
        /// </summary>
        private void PersistSimilarity()
        {
            if (_setStore == null)
                return;
            try { _setStore.SetState(SimilarityStateKey, SimilarityPercent.ToString()); }
            catch (Exception) { }
        }

        /// <summary>
        /// Refills the combo box from the store with events suppressed, then selects one entry with
        /// events on, so exactly that selection drives SwitchToSet.
        /// </summary>
        private void ReloadSetsCombo(long selectId)
        {
            if (_setStore == null)
                return;
            _suppressSetEvents = true;
            cboSets.Items.Clear();
            try
            {
                foreach (ReferenceSet set in _setStore.GetSets())
                    cboSets.AddItem(GetSetDisplayName(set.Name), set.Id);
            }
            catch (Exception) { }
            _suppressSetEvents = false;

            // Selection falls back from the requested set to the default set to the first entry,
            // for example after the remembered set has been deleted.
            if (cboSets.SelectItem(selectId) < 0 && cboSets.SelectItem(_defaultSetId) < 0 && cboSets.Items.Count > 0)
                cboSets.SelectedIndex = 0;
        }

        private void CboSets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressSetEvents)
                return;
            // The item data holds the boxed set id added by ReloadSetsCombo; anything else is
            // ignored.
            object data = cboSets.SelectedData;
            if (data is long id)
                SwitchToSet(id);
        }

        /// <summary>
        /// Clears the old tiles before changing the active id, updates the rename and remove
        /// buttons, remembers the new set as the last used, and loads its images.
        /// </summary>
        private void SwitchToSet(long setId)
        {
            ClearTiles();
            _activeSetId = setId;
            UpdateSetButtons();

            if (_setStore != null && setId > 0)
            {
                try { _setStore.SetState(LastSetStateKey, setId.ToString()); }
                catch (Exception) { }
                LoadSetImages(setId);
            }

            UpdateProcessEnabled();
        }

        /// <summary>
        /// Rebuilds tiles for at most MaxImages stored records: each record is written back to its
        /// file, its cached analysis and crop are restored, and analysis is started only where data
        /// is missing.
        /// </summary>
        private void LoadSetImages(long setId)
        {
            List<ReferenceImageRecord> records;
            try { records = _setStore.GetImages(setId); }
            catch (Exception) { return; }

            foreach (ReferenceImageRecord rec in records.Take(MaxImages))
            {
                // Records without an extension are written as ".png", matching the fallback used
                // when adding images.
                string ext = string.IsNullOrWhiteSpace(rec.Ext) ? ".png" : rec.Ext;
                string originalPath = MaterializeSetImage(rec.Id, ext, rec.Data);
                if (originalPath == null)
                    continue;

                ColorEntry[] colors = ParseSidecarColors(rec.Colors);
                CategoryEntry[] categories = ParseSidecarCategories(rec.Categories);
                float[] embedding = BytesToEmbedding(rec.Embedding);
                string categoriesText = AssetAIQuery.BuildTopCategoriesText(categories, DisplayCategoriesCount);

                Rectangle? cropRect = ParseCropRect(rec.CropRect);
                string cropPath = null;
                Image preview = null;
                // A crop is restored only when the rectangle parses and cropped bytes exist; the
                // overlay is optional, and without it SetCrop shows the original image.
                if (cropRect != null && rec.CropData != null && rec.CropData.Length > 0)
                {
                    cropPath = originalPath + ".crop.png";
                    try { File.WriteAllBytes(cropPath, rec.CropData); }
                    catch (Exception) { cropPath = null; }
                    if (cropPath != null && rec.OverlayData != null && rec.OverlayData.Length > 0)
                    {
                        try
                        {
                            using (var ms = new MemoryStream(rec.OverlayData))
                            using (Image tmp = Image.FromStream(ms))
                                preview = new Bitmap(tmp);
                        }
                        catch (Exception) { preview = null; }
                    }
                }
                // If the crop file could not be written the rectangle is dropped too, so the tile
                // never points at a crop file that does not exist.
                if (cropPath == null)
                    cropRect = null;

                // Missing colors or a missing embedding trigger a new analysis; missing categories
                // alone do not.
                bool needsClassification = colors == null || embedding == null;
                ImageTile tile = AddTile(originalPath, rec.Name, categoriesText, colors, categories, embedding,
                    classify: false, setImageId: rec.Id, isChecked: rec.Checked);
                // resetAnalysis false keeps the cached analysis just restored, which already
                // belongs to the cropped image.
                if (cropRect != null)
                    tile.SetCrop(cropRect, cropPath, preview, resetAnalysis: false);
                if (needsClassification)
                    ClassifyTileAsync(tile);
            }
        }

        private void BtnAddSet_Click(object sender, EventArgs e)
        {
            CreateNewSet(seedFromCurrent: true);
        }

        /// <summary>
        /// Prompts for a name and creates a new set. When <paramref name="seedFromCurrent"/> is
        /// true and images are loaded, the new set is seeded with them and selected; otherwise
        /// the new set is selected but left empty (so dropped images land only in the new set).
        /// Returns true when the new set was created and selected.
        /// </summary>
        private bool CreateNewSet(bool seedFromCurrent)
        {
            if (_setStore == null)
                return false;
            using (var naming = new NameForm(string.Empty))
            {
                naming.Text = Localization.Properties.Resources.FindSimilar_NewSetTitle;
                if (naming.ShowDialog(this) != DialogResult.OK)
                    return false;
                string name = naming.ReturnName?.Trim();
                if (!ValidateSetName(name))
                    return false;
                long newId;
                try
                {
                    newId = _setStore.CreateSet(name);
                }
                catch (Exception ex)
                {
                    ShowAddError(ex.Message);
                    return false;
                }
                // A negative id from the store is treated as a name already in use.
                if (newId < 0)
                {
                    MessageBox.Show(this, string.Format(Localization.Properties.Resources.FindSimilar_SetAlreadyExistsMessage, name),
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                if (seedFromCurrent)
                    SeedSetFromCurrentTiles(newId);

                ReloadSetsCombo(newId);
                return true;
            }
        }

        /// <summary>
        /// Called when a new image is about to be added but all five slots are taken. Prompts to
        /// create a new set for further images; on accept the new set is selected (empty) for the
        /// current batch, otherwise further arriving images in the batch are declined silently.
        /// </summary>
        private bool HandleSlotsFull()
        {
            if (_batchDeclinedFull)
                return false;
            if (_setStore == null)
            {
                MessageBox.Show(this, string.Format(Localization.Properties.Resources.FindSimilar_AllSlotsOccupiedMessage, MaxImages), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                _batchDeclinedFull = true;
                return false;
            }
            DialogResult r = MessageBox.Show(this,
                string.Format(Localization.Properties.Resources.FindSimilar_SlotsOccupiedCreateNewMessage, MaxImages),
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r != DialogResult.Yes)
            {
                _batchDeclinedFull = true;
                return false;
            }
            // Creates the set empty and selects it, which clears the row so the rest of the batch
            // goes into the new set only.
            bool created = CreateNewSet(seedFromCurrent: false);
            if (!created)
                _batchDeclinedFull = true;
            return created;
        }

        /// <summary>
        /// Only user-made sets can be renamed; the current display name is offered as the starting
        /// text.
        /// </summary>
        private void BtnEditSet_Click(object sender, EventArgs e)
        {
            if (_setStore == null || _activeSetId <= 0 || IsReservedSet(_activeSetId))
                return;

            using (var naming = new NameForm(cboSets.Text))
            {
                naming.Text = Localization.Properties.Resources.FindSimilar_RenameSetTitle;
                if (naming.ShowDialog(this) != DialogResult.OK)
                    return;
                string newName = naming.ReturnName?.Trim();
                if (!ValidateSetName(newName))
                    return;

                bool ok;
                try
                {
                    ok = _setStore.RenameSet(_activeSetId, newName);
                }
                catch (Exception ex)
                {
                    ShowAddError(ex.Message);
                    return;
                }
                // A false result from the store is reported as a name clash.
                if (!ok)
                {
                    MessageBox.Show(this, string.Format(Localization.Properties.Resources.FindSimilar_SetAlreadyExistsMessage, newName),
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                long id = _activeSetId;
                // Only the names are refreshed, with events suppressed, so re-selecting the
                // renamed set does not clear and reload its tiles.
                _suppressSetEvents = true;
                ReloadSetsComboItemsOnly();
                cboSets.SelectItem(id);
                _suppressSetEvents = false;
            }
        }

        /// <summary>
        /// Rejects blank names and both the stored and the localized display names of the reserved
        /// sets, ignoring case, so "default set" is refused as well.
        /// </summary>
        private bool ValidateSetName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            foreach (string reserved in new[] { DefaultSetName, SearchBySetName })
            {
                if (string.Equals(name, reserved, StringComparison.OrdinalIgnoreCase) || string.Equals(name, GetSetDisplayName(reserved), StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(this, string.Format(Localization.Properties.Resources.FindSimilar_ReservedNameMessage, GetSetDisplayName(reserved)), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the reserved sets get localized names; user sets show the name they were stored
        /// under.
        /// </summary>
        private static string GetSetDisplayName(string storedName)
        {
            if (string.Equals(storedName, DefaultSetName, StringComparison.OrdinalIgnoreCase))
                return Localization.Properties.Resources.FindSimilar_DefaultSetDisplayName;
            if (string.Equals(storedName, SearchBySetName, StringComparison.OrdinalIgnoreCase))
                return Localization.Properties.Resources.FindSimilar_SearchBySetDisplayName;
            return storedName;
        }

        /// <summary>
        /// Unlike ReloadSetsCombo this neither suppresses events nor selects anything, so callers
        /// must do both.
        /// </summary>
        private void ReloadSetsComboItemsOnly()
        {
            cboSets.Items.Clear();
            try
            {
                foreach (ReferenceSet set in _setStore.GetSets())
                    cboSets.AddItem(GetSetDisplayName(set.Name), set.Id);
            }
            catch (Exception) { }
        }

        /// <summary>Copies the current tiles (including computed analysis) into a new set.</summary>
        private void SeedSetFromCurrentTiles(long setId)
        {
            // Each tile's original bytes, cached analysis, checked state and crop are copied; the
            // overlay is rendered again from the original because the tile keeps only the crop
            // file.
            foreach (ImageTile tile in _tiles)
            {
                byte[] data;
                try { data = File.ReadAllBytes(tile.FilePath); }
                catch (Exception) { continue; }
                string cropRectSer = null;
                byte[] cropData = null;
                byte[] overlayData = null;
                if (tile.CropRect != null && tile.CropFilePath != null)
                {
                    try
                    {
                        cropData = File.ReadAllBytes(tile.CropFilePath);
                        using (var ms = new MemoryStream(data))
                        using (Image full = Image.FromStream(ms))
                            overlayData = RenderOverlayBytes(full, tile.CropRect.Value);
                        cropRectSer = SerializeCropRect(tile.CropRect.Value);
                    }
                    catch (Exception) { cropRectSer = null; cropData = null; overlayData = null; }
                }
                try
                {
                    _setStore.AddImage(setId, new ReferenceImageRecord
                    {
                        Name = tile.OriginalName,
                        Ext = Path.GetExtension(tile.FilePath),
                        Data = data,
                        Colors = SerializeColors(tile.CachedColors),
                        Categories = SerializeCategories(tile.CachedCategories),
                        Embedding = EmbeddingToBytes(tile.CachedEmbedding),
                        Checked = tile.IsChecked,
                        CropRect = cropRectSer,
                        CropData = cropData,
                        OverlayData = overlayData
                    });
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reserved sets cannot be deleted; after confirmation the set is removed, and selecting
        /// the default set switches the tiles to it.
        /// </summary>
        private void BtnRemoveSet_Click(object sender, EventArgs e)
        {
            if (_setStore == null || _activeSetId <= 0 || IsReservedSet(_activeSetId))
                return;

            string name = cboSets.Text;
            if (MessageBox.Show(this, string.Format(Localization.Properties.Resources.FindSimilar_DeleteSetConfirmMessage, name),
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            long id = _activeSetId;
            try { _setStore.DeleteSet(id); } catch (Exception) { }
            ReloadSetsCombo(_defaultSetId);
        }

        private void UpdateSetButtons()
        {
            // Rename and remove are available only for a user set while the store is open.
            bool editable = _setStore != null && _activeSetId > 0 && !IsReservedSet(_activeSetId);
            btnEditSet.Enabled = editable;
            btnRemoveSet.Enabled = editable;
        }

        /// <summary>Deletes every file materialized from set storage (files are per-session).</summary>
        private void CleanupAllSetTempFiles()
        {
            // Runs before the sets are opened, so files left by earlier sessions, crop files
            // included since they share the prefix, are gone before set images are written out
            // again.
            try
            {
                if (!Directory.Exists(_storageDir))
                    return;
                foreach (string file in Directory.GetFiles(_storageDir, SetFilePrefix + "*"))
                    TryDelete(file);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The caller reads the public properties after this OK result; the form only closes here.
        /// </summary>
        private void btnProcess_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The z-order set at the end of this method decides docking: later controls dock first, so
        /// the header, bottom, preview and reference panels take their edges and the drop label
        /// fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            previewsPanel = new System.Windows.Forms.FlowLayoutPanel();
            dropLabel = new System.Windows.Forms.Label();
            referencesPanel = new System.Windows.Forms.Panel();
            cboSets = new Prinotix.Forms.ComboBoxEx();
            labelRefSet = new Prinotix.Forms.Label();
            btnAddSet = new Prinotix.Forms.Button();
            btnEditSet = new Prinotix.Forms.Button();
            btnRemoveSet = new Prinotix.Forms.Button();
            bottomPanel = new System.Windows.Forms.Panel();
            labelNumImages = new Prinotix.Forms.Label();
            numImagesNumeric = new Prinotix.Forms.FlatNumericUpDown();
            labelSimilarity = new Prinotix.Forms.Label();
            numericSimilarity = new Prinotix.Forms.FlatNumericUpDown();
            rbColor = new Prinotix.Forms.RadioButton();
            rbObjects = new Prinotix.Forms.RadioButton();
            btnProcess = new Prinotix.Forms.Button();
            btnCancel = new Prinotix.Forms.Button();
            referencesPanel.SuspendLayout();
            bottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numImagesNumeric).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericSimilarity).BeginInit();
            SuspendLayout();
            //
            // HeaderPanel
            //
            HeaderPanel.Location = new Point(0, 4);
            HeaderPanel.Size = new Size(734, 0);
            //
            // previewsPanel
            //
            previewsPanel.AllowDrop = true;
            previewsPanel.AutoScroll = true;
            previewsPanel.Dock = DockStyle.Top;
            previewsPanel.Location = new Point(0, 4);
            previewsPanel.Name = "previewsPanel";
            previewsPanel.Padding = new Padding(4);
            previewsPanel.Size = new Size(734, 188);
            previewsPanel.TabIndex = 0;
            previewsPanel.DragDrop += OnDragDropHandler;
            previewsPanel.DragEnter += OnDragEnterHandler;
            //
            // dropLabel
            //
            dropLabel.AllowDrop = true;
            dropLabel.BorderStyle = BorderStyle.FixedSingle;
            dropLabel.Cursor = Cursors.Hand;
            dropLabel.Dock = DockStyle.Fill;
            dropLabel.Location = new Point(0, 192);
            dropLabel.Name = "dropLabel";
            dropLabel.Size = new Size(734, 129);
            dropLabel.TabIndex = 1;
            dropLabel.Text = "Drag image(s) here\r\npress Ctrl+V to paste an image or path from Clipboard\r\nor click to browse...";
            dropLabel.TextAlign = ContentAlignment.MiddleCenter;
            dropLabel.Click += DropLabel_Click;
            dropLabel.DragDrop += OnDragDropHandler;
            dropLabel.DragEnter += OnDragEnterHandler;
            //
            // referencesPanel
            //
            referencesPanel.Controls.Add(cboSets);
            referencesPanel.Controls.Add(labelRefSet);
            referencesPanel.Controls.Add(btnAddSet);
            referencesPanel.Controls.Add(btnEditSet);
            referencesPanel.Controls.Add(btnRemoveSet);
            referencesPanel.Dock = DockStyle.Bottom;
            referencesPanel.Location = new Point(0, 321);
            referencesPanel.Name = "referencesPanel";
            referencesPanel.Padding = new Padding(8);
            referencesPanel.Size = new Size(734, 42);
            referencesPanel.TabIndex = 3;
            //
            // cboSets
            //
            cboSets.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSets.FormattingEnabled = true;
            cboSets.Location = new Point(100, 10);
            cboSets.Name = "cboSets";
            cboSets.Size = new Size(408, 21);
            cboSets.TabIndex = 1;
            cboSets.SelectedIndexChanged += CboSets_SelectedIndexChanged;
            //
            // labelRefSet
            //
            labelRefSet.AutoSize = true;
            labelRefSet.Location = new Point(10, 14);
            labelRefSet.Name = "labelRefSet";
            labelRefSet.Size = new Size(79, 13);
            labelRefSet.TabIndex = 0;
            labelRefSet.Text = "Reference Set:";
            //
            // btnAddSet
            //
            btnAddSet.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAddSet.Location = new Point(524, 7);
            btnAddSet.Name = "btnAddSet";
            btnAddSet.Size = new Size(64, 26);
            btnAddSet.TabIndex = 2;
            btnAddSet.Text = "Add";
            btnAddSet.Click += BtnAddSet_Click;
            //
            // btnEditSet
            //
            btnEditSet.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnEditSet.Location = new Point(592, 7);
            btnEditSet.Name = "btnEditSet";
            btnEditSet.Size = new Size(64, 26);
            btnEditSet.TabIndex = 3;
            btnEditSet.Text = "Edit";
            btnEditSet.Click += BtnEditSet_Click;
            //
            // btnRemoveSet
            //
            btnRemoveSet.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnRemoveSet.Location = new Point(661, 7);
            btnRemoveSet.Name = "btnRemoveSet";
            btnRemoveSet.Size = new Size(64, 26);
            btnRemoveSet.TabIndex = 4;
            btnRemoveSet.Text = "Remove";
            btnRemoveSet.Click += BtnRemoveSet_Click;
            //
            // bottomPanel
            //
            bottomPanel.Controls.Add(labelNumImages);
            bottomPanel.Controls.Add(numImagesNumeric);
            bottomPanel.Controls.Add(labelSimilarity);
            bottomPanel.Controls.Add(numericSimilarity);
            bottomPanel.Controls.Add(rbColor);
            bottomPanel.Controls.Add(rbObjects);
            bottomPanel.Controls.Add(btnProcess);
            bottomPanel.Controls.Add(btnCancel);
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Location = new Point(0, 363);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Padding = new Padding(8);
            bottomPanel.Size = new Size(734, 38);
            bottomPanel.TabIndex = 2;
            //
            // labelNumImages
            //
            labelNumImages.AutoSize = true;
            labelNumImages.Location = new Point(241, 13);
            labelNumImages.Name = "labelNumImages";
            labelNumImages.Size = new Size(44, 13);
            labelNumImages.TabIndex = 5;
            labelNumImages.Text = "Display:";
            //
            // numImagesNumeric
            //
            numImagesNumeric.Location = new Point(291, 9);
            numImagesNumeric.Maximum = new decimal(new int[] { 5000, 0, 0, 0 });
            numImagesNumeric.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numImagesNumeric.Name = "numImagesNumeric";
            numImagesNumeric.Size = new Size(64, 20);
            numImagesNumeric.TabIndex = 4;
            numImagesNumeric.Value = new decimal(new int[] { 10, 0, 0, 0 });
            //
            // labelSimilarity
            //
            labelSimilarity.AutoSize = true;
            labelSimilarity.Location = new Point(382, 13);
            labelSimilarity.Name = "labelSimilarity";
            labelSimilarity.Size = new Size(61, 13);
            labelSimilarity.TabIndex = 6;
            labelSimilarity.Text = "Similarity %:";
            //
            // numericSimilarity
            //
            numericSimilarity.Location = new Point(450, 9);
            numericSimilarity.Maximum = new decimal(new int[] { 95, 0, 0, 0 });
            numericSimilarity.Minimum = new decimal(new int[] { 30, 0, 0, 0 });
            numericSimilarity.Name = "numericSimilarity";
            numericSimilarity.Size = new Size(58, 20);
            numericSimilarity.TabIndex = 7;
            numericSimilarity.Value = new decimal(new int[] { 70, 0, 0, 0 });
            //
            // rbColor
            //
            rbColor.AutoSize = true;
            rbColor.Checked = true;
            rbColor.Location = new Point(10, 10);
            rbColor.Name = "rbColor";
            rbColor.Size = new Size(86, 18);
            rbColor.TabIndex = 0;
            rbColor.TabStop = true;
            rbColor.Text = "Similar Color";
            //
            // rbObjects
            //
            rbObjects.AutoSize = true;
            rbObjects.Location = new Point(120, 10);
            rbObjects.Name = "rbObjects";
            rbObjects.Size = new Size(97, 18);
            rbObjects.TabIndex = 1;
            rbObjects.Text = "Similar Objects";
            //
            // btnProcess
            //
            btnProcess.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnProcess.DialogResult = DialogResult.OK;
            btnProcess.Enabled = false;
            btnProcess.Location = new Point(524, 6);
            btnProcess.Name = "btnProcess";
            btnProcess.Size = new Size(115, 26);
            btnProcess.TabIndex = 2;
            btnProcess.Text = "Process";
            btnProcess.Click += btnProcess_Click;
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(645, 6);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(80, 26);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Close";
            btnCancel.Click += btnCancel_Click;
            //
            // FindSimilarByImageForm
            //
            AcceptButton = btnProcess;
            AllowDrop = true;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(734, 401);
            Controls.Add(dropLabel);
            Controls.Add(referencesPanel);
            Controls.Add(previewsPanel);
            Controls.Add(bottomPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FindSimilarByImageForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Find Similar by Image";
            DragDrop += OnDragDropHandler;
            DragEnter += OnDragEnterHandler;
            KeyDown += OnKeyDownHandler;
            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(bottomPanel, 0);
            Controls.SetChildIndex(previewsPanel, 0);
            Controls.SetChildIndex(referencesPanel, 0);
            Controls.SetChildIndex(dropLabel, 0);
            referencesPanel.ResumeLayout(false);
            referencesPanel.PerformLayout();
            bottomPanel.ResumeLayout(false);
            bottomPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numImagesNumeric).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericSimilarity).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// A fixed preview slot that still has no image. Dashed border with a plus sign marks it
        /// as a drop zone; filled tiles (ImageTile) are sized/laid out to match.
        /// </summary>
        private sealed class TilePlaceholder : Control
        {
            /// <summary>
            /// Normal and hover colors for the dashed border and the plus sign; _hot selects
            /// between them.
            /// </summary>
            private static readonly Color BorderColor = Color.FromArgb(90, 90, 90);
            private static readonly Color BorderHotColor = Color.FromArgb(0, 170, 255);
            private static readonly Color PlusColor = Color.FromArgb(110, 110, 110);
            private static readonly Color PlusHotColor = Color.FromArgb(120, 210, 255);

            private bool _hot;

            public TilePlaceholder()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                    | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.Selectable, false);
                TabStop = false;
                AllowDrop = true;
                Cursor = Cursors.Hand;
                Margin = new Padding(4);
            }

            /// <summary>Square image size; adds the label/button caption height, matching tiles.</summary>
            public void SetTileWidth(int width)
            {
                // The control is a square plus the tile caption height, so empty slots line up
                // exactly with filled ImageTile slots.
                var newSize = new Size(width, width + ImageTile.CaptionHeight);
                if (Size != newSize)
                    Size = newSize;
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                base.OnMouseEnter(e);
                _hot = true;
                Invalidate();
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                _hot = false;
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                // Paints only the square part, Width by Width; the caption area below stays the
                // parent's color, and below 8 pixels nothing is drawn.
                g.Clear(Parent != null ? Parent.BackColor : BackColor);
                int side = Width;
                if (side < 8)
                    return;

                using (var pen = new Pen(_hot ? BorderHotColor : BorderColor) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    g.DrawRectangle(pen, 0, 0, side - 1, side - 1);

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                float cx = side / 2f;
                float cy = side / 2f;
                // The plus sign scales with the slot: at side 137 each arm is 13.7 pixels and the
                // pen 2.28 pixels wide, with floors of 6 and 2.
                float arm = Math.Max(6f, side / 10f);
                using (var pen = new Pen(_hot ? PlusHotColor : PlusColor, Math.Max(2f, side / 60f))
                {
                    StartCap = System.Drawing.Drawing2D.LineCap.Round,
                    EndCap = System.Drawing.Drawing2D.LineCap.Round
                })
                {
                    g.DrawLine(pen, cx - arm, cy, cx + arm, cy);
                    g.DrawLine(pen, cx, cy - arm, cx, cy + arm);
                }
            }
        }

        /// <summary>
        /// A filled slot: a stretched preview with a check box and remove button drawn on it, a
        /// name line and a category line below, and the cached analysis and crop state that the
        /// form reads when processing and saving.
        /// </summary>
        private sealed class ImageTile : System.Windows.Forms.Panel
        {
            private readonly PictureBox _pictureBox;
            private readonly System.Windows.Forms.Label _catLabel;
            private readonly TileGlyphButton _checkBox;
            private readonly ToolTipAdvanced _toolTip;
            private const int NameLabelHeight = 16;
            private const int CategoriesLabelHeight = 28;
            /// <summary>
            /// Both caption lines sit below the square, 16 + 28 = 44 pixels, a height the
            /// placeholders and the row layout also use.
            /// </summary>
            public const int CaptionHeight = NameLabelHeight + CategoriesLabelHeight; // name + categories, below the square

            public string FilePath { get; }
            public string OriginalName { get; }
            public ColorEntry[] CachedColors { get; private set; }
            public CategoryEntry[] CachedCategories { get; private set; }
            public float[] CachedEmbedding { get; private set; }
            /// <summary>
            /// Id of the stored record; 0 marks a temp-file tile, for which store updates are
            /// skipped.
            /// </summary>
            public long SetImageId { get; set; }

            public bool IsChecked => _checkBox.Checked;

            /// <summary>The crop region, or null when the Full image is used.</summary>
            public Rectangle? CropRect { get; private set; }

            /// <summary>The cropped copy of the file, or null when the Full image is used.</summary>
            public string CropFilePath { get; private set; }

            /// <summary>Path used for AI classification and for the search (crop or original).</summary>
            public string SearchPath => CropFilePath ?? FilePath;

            public event EventHandler RemoveRequested;
            public event EventHandler CheckedChanged;
            public event EventHandler CropRequested;

            /// <summary>Sizes the square portion of the tile; the filename caption is always full width.</summary>
            public void SetTileWidth(int width)
            {
                var newSize = new Size(width, width + CaptionHeight);
                if (Size != newSize)
                    Size = newSize;
            }

            public ImageTile(string filePath, string originalName, string categoriesText,
                ColorEntry[] cachedColors = null, CategoryEntry[] cachedCategories = null,
                float[] cachedEmbedding = null, bool isChecked = true)
            {
                FilePath = filePath;
                OriginalName = originalName;
                CachedColors = cachedColors;
                CachedCategories = cachedCategories;
                CachedEmbedding = cachedEmbedding;
                Margin = new Padding(4);

                // Clicking the preview raises CropRequested, which the form answers with the crop
                // dialog.
                _pictureBox = new PictureBox
                {
                    Dock = DockStyle.Fill,
                    SizeMode = PictureBoxSizeMode.StretchImage,
                    BorderStyle = BorderStyle.FixedSingle,
                    Cursor = Cursors.Hand
                };
                _pictureBox.Click += (s, e) => CropRequested?.Invoke(this, EventArgs.Empty);
                _toolTip = new ToolTipAdvanced();
                _toolTip.SetToolTip(_pictureBox, Localization.Properties.Resources.FindSimilar_CropTooltip);
                // Pasted images have no original name, so the stored file name without extension
                // is shown instead.
                string displayName = !string.IsNullOrWhiteSpace(originalName)
                    ? Path.GetFileNameWithoutExtension(originalName)
                    : Path.GetFileNameWithoutExtension(filePath);
                var label = new System.Windows.Forms.Label
                {
                    Dock = DockStyle.Bottom,
                    Height = NameLabelHeight,
                    AutoEllipsis = true,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Text = displayName
                };
                _catLabel = new System.Windows.Forms.Label
                {
                    Dock = DockStyle.Bottom,
                    Height = CategoriesLabelHeight,
                    AutoEllipsis = true,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font(Font.FontFamily, Font.Size - 1f),
                    ForeColor = SystemColors.GrayText,
                    Text = categoriesText ?? string.Empty
                };

                var buttonSize = new Size(20, 20);
                var removeButton = new TileGlyphButton(TileGlyphButton.GlyphKind.Remove) { Size = buttonSize };
                removeButton.Click += (s, e) => RemoveRequested?.Invoke(this, EventArgs.Empty);
                // Checked is set before the handler is hooked, so building a tile raises no
                // CheckedChanged and writes nothing to the store.
                _checkBox = new TileGlyphButton(TileGlyphButton.GlyphKind.Check) { Checked = isChecked, Size = buttonSize };
                _checkBox.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);

                // Bottom-docked controls added later sit lower, so the category line is at the
                // very bottom, the name line above it, and the preview fills the rest.
                Controls.Add(_pictureBox);
                Controls.Add(label);
                Controls.Add(_catLabel);
                removeButton.Parent = _pictureBox;
                // Placed from the picture box's current width and anchored right, so the button
                // stays in the top-right corner as the tile is resized.
                removeButton.Location = new Point(_pictureBox.Width - removeButton.Width - 3, 3);
                removeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                removeButton.BringToFront();
                _checkBox.Parent = _pictureBox;
                _checkBox.Location = new Point(3, 3);
                _checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                _checkBox.BringToFront();

                _pictureBox.Image = TryLoadImage(filePath);
            }

            public void SetCategories(string categoriesText)
            {
                _catLabel.Text = categoriesText ?? string.Empty;
            }

            /// <summary>Replaces cached analysis values with the provided ones when non-empty.</summary>
            public void SetCachedAnalysis(ExternalImageAnalysis analysis)
            {
                if (analysis == null)
                    return;
                if (analysis.Embedding != null && analysis.Embedding.Length > 0)
                    CachedEmbedding = analysis.Embedding;
                if (analysis.Colors != null && analysis.Colors.Length > 0)
                    CachedColors = analysis.Colors;
                if (analysis.Categories != null && analysis.Categories.Length > 0)
                    CachedCategories = analysis.Categories;
            }

            /// <summary>
            /// Applies a new crop selection (null = Full). Shows the supplied overlay preview, or
            /// the original image when none is supplied.
            /// </summary>
            public void SetCrop(Rectangle? cropRect, string cropFilePath, Image previewImage, bool resetAnalysis)
            {
                CropRect = cropRect;
                // CropFilePath follows the rectangle: a null rectangle always clears it, so
                // SearchPath returns to the original file.
                CropFilePath = cropRect != null ? cropFilePath : null;
                _pictureBox.Image?.Dispose();
                _pictureBox.Image = previewImage ?? TryLoadImage(FilePath);
                if (resetAnalysis)
                {
                    CachedColors = null;
                    CachedCategories = null;
                    CachedEmbedding = null;
                    SetCategories(null);
                }
            }

            // Loads an in-memory copy so the file is not kept locked.
            private static Image TryLoadImage(string path)
            {
                try
                {
                    using (FileStream stream = File.OpenRead(path))
                    using (Image img = Image.FromStream(stream))
                        return new Bitmap(img);
                }
                catch (Exception) { return null; }
            }

            /// <summary>
            /// Disposes the preview image, tooltip and category font, which the base class does not
            /// release.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _pictureBox.Image?.Dispose();
                    _pictureBox.Image = null;
                    _toolTip.Dispose();
                    _catLabel.Font?.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Square 20x20 painted button drawn on top of an image preview: a gray box carrying a
        /// check or remove glyph. Used for both the checkbox and the remove button so the pair
        /// reads as one unified control.
        /// </summary>
        private sealed class TileGlyphButton : Control
        {
            /// <summary>
            /// Check toggles and paints a tick only when checked; Remove only raises Click and
            /// paints an X.
            /// </summary>
            public enum GlyphKind { Check, Remove }

            private static readonly Color FillColor = Color.FromArgb(48, 48, 48);
            private static readonly Color FillHotColor = Color.FromArgb(72, 72, 72);
            private static readonly Color BorderColor = Color.FromArgb(96, 96, 96);
            private static readonly Color CheckColor = Color.FromArgb(235, 235, 235);
            private static readonly Color RemoveColor = Color.FromArgb(0, 170, 255);
            private static readonly Color RemoveHotColor = Color.FromArgb(120, 210, 255);

            private readonly GlyphKind _kind;
            private bool _checked;
            private bool _hot;

            public event EventHandler CheckedChanged;

            public bool Checked
            {
                get { return _checked; }
                // Raises CheckedChanged only on a real change, so setting the same value again
                // does nothing.
                set
                {
                    if (_checked == value)
                        return;
                    _checked = value;
                    Invalidate();
                    CheckedChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public TileGlyphButton(GlyphKind kind)
            {
                _kind = kind;
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable
                    | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.Selectable, false);
                TabStop = false;
                Cursor = Cursors.Hand;
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                base.OnMouseEnter(e);
                _hot = true;
                Invalidate();
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                _hot = false;
                Invalidate();
            }

            /// <summary>
            /// Toggling happens before base.OnClick, so Click handlers already see the new state.
            /// </summary>
            protected override void OnClick(EventArgs e)
            {
                if (_kind == GlyphKind.Check)
                    Checked = !Checked;
                base.OnClick(e);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The box is filled, then outlined without anti-aliasing so the one-pixel border
                // stays sharp, then anti-aliasing returns for the glyph.
                using (var fill = new SolidBrush(_hot ? FillHotColor : FillColor))
                    g.FillRectangle(fill, 0, 0, Width, Height);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                using (var border = new Pen(BorderColor))
                    g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                float cx = Width / 2f;
                float cy = Height / 2f;
                if (_kind == GlyphKind.Check)
                {
                    // An unchecked box shows only the empty gray square.
                    if (!_checked)
                        return;
                    using (var pen = new Pen(CheckColor, 2f)
                    {
                        StartCap = System.Drawing.Drawing2D.LineCap.Round,
                        EndCap = System.Drawing.Drawing2D.LineCap.Round,
                        LineJoin = System.Drawing.Drawing2D.LineJoin.Round
                    })
                    {
                        // The tick is three points relative to the center, so in a 20-pixel box it
                        // spans 9 pixels wide from (5.5,10.5) through (8.5,13.5) to (14.5,6.5).
                        g.DrawLines(pen, new[]
                        {
                            new PointF(cx - 4.5f, cy + 0.5f),
                            new PointF(cx - 1.5f, cy + 3.5f),
                            new PointF(cx + 4.5f, cy - 3.5f)
                        });
                    }
                }
                else
                {
                    using (var pen = new Pen(_hot ? RemoveHotColor : RemoveColor, 1.75f)
                    {
                        StartCap = System.Drawing.Drawing2D.LineCap.Round,
                        EndCap = System.Drawing.Drawing2D.LineCap.Round
                    })
                    {
                        // Two diagonals of 7 pixels through the center form the X, which turns
                        // lighter on hover.
                        g.DrawLine(pen, cx - 3.5f, cy - 3.5f, cx + 3.5f, cy + 3.5f);
                        g.DrawLine(pen, cx - 3.5f, cy + 3.5f, cx + 3.5f, cy - 3.5f);
                    }
                }
            }
        }
    }
}
