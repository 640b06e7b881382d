using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Assets.AssignPreviews.Properties;
using Prinotix.Proxy;
using Prinotix.Forms;
using Prinotix.Manager;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using Prinotix.Manager.Assets.AssignPreviews.Properties;
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    public partial class AutoAssignPreviewForm : MetroForm
    {
        /// <summary>
        /// Icon provider: maps an icon id to an Image tinted with the supplied colour.
        /// Assigned once by the app.
        /// </summary>
        public static Func<long, Color, Image> IconProvider { get; set; }

        /// <summary>Neutral colour used to tint the icons. Assigned once by the app.</summary>
        public static Func<Color> NeutralColorProvider { get; set; }

        // fallback tint when nothing is injected (design-time / standalone)
        private static Color IconColor => NeutralColorProvider?.Invoke() ?? Color.FromArgb(200, 200, 200);

        private static Image GetIcon(long iconId)
        {
            // This returns null when no provider is assigned, so every caller must accept a null
            // Image.
            try { return IconProvider?.Invoke(iconId, IconColor); }
            catch (Exception ex)
            {
                // A provider failure is logged and turned into null, so one bad icon id cannot
                // stop the form from being built.
                Proxy.Logging.Instance.Warn($"[AssignPreviews] Icon {iconId}: {ex.Message}");
                return null;
            }
        }

        private const long ICON_FOLDER = 2465;          // current dir
        private const long ICON_SUBDIRECTORY = 3550;    // subdirs
        private const long ICON_FOLDER_UPLOAD = 2275;   // parent dir
        private const long ICON_FOLDER_COPY = 2466;     // nearest dirs
        private const long ICON_FOLDER_SPECIAL = 2471;  // custom dirs
        private const long ICON_PHOTO_LIBRARY = 3127;   // manage image types
        private const long ICON_INFO_OUTLINE = 2655;    // fallback info

        private void SetIcons()
        {
            checkBoxSameDirectory.Image = GetIcon(ICON_FOLDER);
            checkBoxSubDirectories.Image = GetIcon(ICON_SUBDIRECTORY);
            checkBoxParentDirectory.Image = GetIcon(ICON_FOLDER_UPLOAD);
            checkBoxNearestDirectories.Image = GetIcon(ICON_FOLDER_COPY);
            checkBoxCustomDirectories.Image = GetIcon(ICON_FOLDER_SPECIAL);
            checkBoxSameDirectory.UseCompatibleTextRendering = false;
            checkBoxSubDirectories.UseCompatibleTextRendering = false;
            checkBoxParentDirectory.UseCompatibleTextRendering = false;
            checkBoxNearestDirectories.UseCompatibleTextRendering = false;
            checkBoxCustomDirectories.UseCompatibleTextRendering = false;
            checkBoxSameDirectory.TextAlign = ContentAlignment.MiddleCenter;
            checkBoxSubDirectories.TextAlign = ContentAlignment.MiddleCenter;
            checkBoxParentDirectory.TextAlign = ContentAlignment.MiddleCenter;
            checkBoxNearestDirectories.TextAlign = ContentAlignment.MiddleCenter;
            checkBoxCustomDirectories.TextAlign = ContentAlignment.MiddleCenter;
            buttonImageTypes.Image = GetIcon(ICON_PHOTO_LIBRARY);
            pictureBoxFallbackInfo.Image = GetIcon(ICON_INFO_OUTLINE);
            // The info picture is shown only when an icon was obtained; otherwise it would leave
            // an empty box.
            pictureBoxFallbackInfo.Visible = pictureBoxFallbackInfo.Image != null;
        }

        #region fields
        readonly System.Windows.Forms.CheckBox[] checkBoxSearchDirectories = new System.Windows.Forms.CheckBox[5];
        /// <summary>
        /// Keys are file paths, compared ignoring case like Windows paths.
        /// </summary>
        readonly Dictionary<string, List<string>> _pendingGalleryWrite =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// File paths are compared ignoring case.
        /// </summary>
        readonly HashSet<string> _reclassifyFiles =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        DateTime _galleryWriteStarted = DateTime.UtcNow;
        List<string> _thumbnailExtensions = new List<string>();
        List<string> _customImageExtensions = new List<string>();
        bool _customDirectoriesShown = true;
        /// <summary>
        /// Files without a preview are collected ignoring case, so a path is counted once whatever
        /// its casing.
        /// </summary>
        readonly HashSet<string> _withoutPreviewFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        AssetCategory _galleryCategory = AssetCategory.Materials;
        SearchDirs searchDirsData;
        bool _processing = false;

        private const string DIR_NAME_FILE_NAME = "FileName";
        /// <summary>
        /// This is the default directory filter shown in the tooltips: names matching *preview* or
        /// *thumb*, plus the FileName token.
        /// </summary>
        private const string DIR_NAMES_DEFAULT = "<*preview*><*thumb*>" + DIR_NAME_FILE_NAME;

        private List<string> _directories;

        private bool _processSubdirectories;

        private List<string> _files;

        private List<MaterialLibrary> _matLibraries;
        private List<MaterialListItem> _matItems;
        private IEnumerable<string> _assetExtensions;
        private AssignPreviewFiles _processClassFiles;
        private AssignPreviewMatlibraries _processClassMatlibraries;
        private BasePreviewMatcher _matcher;

        private bool _processMaterials;

        private const int GalleryWriteFiles = 100;
        private Exception _writeFailure;
        private bool _galleryOperationRunning;
        #endregion

        public Product.Plugin Plugin;
        /// <summary>Returns the items to process.</summary>
        private readonly Func<IEnumerable<long>> _getProcessItems;
        private bool _autoStart;
        private bool _autoClose;
        private bool _insertPreviewsFirst;
        private bool _lastRunFailed;

        private int _assignedFiles;
        private int _assignedPreviews;
        private int _withoutPreview;
        private const int MaxShownFilesWithoutPreviews = 10000;
        private int _shownAssignedFiles;
        private const int AssignedLabelStep = 10;

        /// <summary>
        /// With ES_CONTINUOUS, the ES_SYSTEM_REQUIRED state stays in effect until
        /// SetThreadExecutionState is called again, which keeps the system from sleeping during a
        /// long run.
        /// </summary>
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private int _sleepBlockDepth;
        private bool _sleepBlocked;
        private int _lastSleepCheckTick;
        private const int SleepCheckIntervalMs = 10000;
        private const int MaxForcedParentLevel = 2;
        private int _lastLabelUpdateTick;
        private const int LabelUpdateIntervalMs = 200;
        private int _lastCancelPumpTick;

        private GalleryScope _galleryScope;
        private int _galleryScopeCount;

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        #region controls
        private IContainer components;
        private Prinotix.Forms.CheckBox checkBoxSameDirectory;
        private Prinotix.Forms.CheckBox checkBoxSubDirectories;
        private Prinotix.Forms.CheckBox checkBoxNearestDirectories;
        private Prinotix.Forms.CheckBox checkBoxParentDirectory;
        private Prinotix.Forms.GroupBox groupBox1;
        private Prinotix.Forms.CheckBox checkBoxFilterDirs;
        private Prinotix.Forms.Button buttonClose;
        private Prinotix.Forms.Button buttonStart;
        private TableLayoutPanel panelFilterDirs;
        private TableLayoutPanel panelDirsLevel;
        private FlatNumericUpDown SubDirectoriesLevel;
        private FlatNumericUpDown ParentDirectoryLevel;
        private TextBoxEx textBoxFilterDirs;
        private ComboBoxEx comboBoxDirectoryFilter;
        private Panel panel3;
        private Panel panelProgress;
        private Prinotix.Forms.Label labelProgress;
        private LinkLabel labelResult;
        private Prinotix.Forms.ProgressBar progressBar1;
        private ToolTipAdvanced _toolTip1;
        private Prinotix.Forms.Label labelParentDirectoryLevel;
        private Prinotix.Forms.Label labelSubDirectoriesLevel;
        private Panel panelSuffix;
        private Panel panelSmart;
        private TextBoxEx textBoxSuffixSeparators;
        private TextBoxEx textBoxSmart;
        private Prinotix.Forms.Label labelSuffix;
        private Prinotix.Forms.Label labelSmart;
        private Prinotix.Forms.Button buttonAddSuffixSeparators;
        private Prinotix.Forms.Button buttonAddSmart;
        private ComboBoxEx comboBoxSuffixSeparators;
        private ComboBoxEx comboBoxSmart;
        private Panel panelSuffix2;
        private TextBoxEx textBoxSuffix;
        private Prinotix.Forms.Label labelSuffix2;
        private Prinotix.Forms.Button buttonAddSuffix;
        private ComboBoxEx comboBoxSuffix;
        private ComboBoxEx comboBoxSuffixMethod;
        private Prinotix.Forms.GroupBox groupBox2;
        private Prinotix.Forms.GroupBox groupBoxFallback;
        private Prinotix.Forms.CheckBox checkBoxFallbackFreeImages;
        private Prinotix.Forms.CheckBox checkBoxFallbackPdf;
        private Prinotix.Forms.CheckBox checkBoxFallbackSharedProduct;
        private Prinotix.Forms.CheckBox checkBoxFallbackPreferMaskFolders;
        private PictureBox pictureBoxFallbackInfo;
        private Prinotix.Forms.Label labelFallbackNote;
        private Panel panelImageTypes;
        private Prinotix.Forms.Button buttonImageTypes;
        private Prinotix.Forms.Label labelFallbackMask;
        private TextBoxEx textBoxFallbackMask;
        private Panel panelFuzzyDifference;
        private Prinotix.Forms.Label labelFuzzyDifference;
        private ComboBoxEx comboBoxFuzzyDifference;
        private FlatTabControl flatTabControlAssignPreview;
        private TabPage tabPageAssignPreview;
        private TabPage tabPageSorting;
        private Prinotix.Forms.GroupBox groupBoxScope;
        private Prinotix.Forms.RadioButton radioButtonScopeSelection;
        private Prinotix.Forms.RadioButton radioButtonScopeAll;
        private Prinotix.Forms.GroupBox groupBoxSorting;
        private Prinotix.Forms.Label label2;
        private TextBoxEx textBoxLowPriority;
        private Prinotix.Forms.Label label1;
        private TextBoxEx textBoxHighPriority;
        private Prinotix.Forms.Label label3;
        private TextBoxEx textBoxExclude;
        private Prinotix.Forms.Label labelSortingHint;
        private Prinotix.Forms.Button buttonApplySorting;
        private Prinotix.Forms.GroupBox groupBoxClearGallery;
        private Prinotix.Forms.Label labelClearGalleryHint;
        private Prinotix.Forms.Button buttonClearGallery;
        private Panel panelCustomDirectories;
        private Prinotix.Forms.Button buttonRemoveDirectories;
        private Prinotix.Forms.Button buttonAddDirectories;
        private ListViewExtended listViewCustomDirectories;
        private ColumnHeader columnHeader1;
        private Prinotix.Forms.GroupBox groupBoxCustomDirectories;
        private Panel panelSmartComparsion;
        private Prinotix.Forms.Label label4;
        private Prinotix.Forms.Label labelSmartQuality;
        private ComboBoxEx comboBoxSmartQuality;
        private Panel panel1;
        private Panel panel2;
        private Panel panel4;
        private Prinotix.Forms.TrackBar trackBarSmartQuality;
        private Prinotix.Forms.CheckBox checkBoxCustomDirectories;
        #endregion

        /// <summary>If true, assigned previews are inserted as the first file in the gallery.</summary>
        public void SetInsertPreviewsFirst(bool insertFirst)
        {
            _insertPreviewsFirst = insertFirst;
        }

        /// <summary>Starts the assignment as soon as the form is shown; if hidden, the form closes afterwards.</summary>
        public void SetAutoStart(bool hidden)
        {
            _autoStart = true;
            _autoClose = hidden;
            if (hidden)
            {
                // Opacity 0 hides the window while it still counts as Visible, which the
                // auto-start check in OnShown requires.
                Opacity = 0;
                ShowInTaskbar = false;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!_autoStart) return;
            // The flag is cleared before the start is queued, so a later Shown event cannot start
            // a second run.
            _autoStart = false;
            // BeginInvoke queues the start on the message loop, so the run begins after the window
            // has finished showing rather than inside the Shown event.
            BeginInvoke(new Action(() =>
            {
                // The callback runs after OnShown has returned, so the form may already be closed
                // or hidden, or a run may have started from the button. The state is checked again
                // before starting.
                if (IsDisposed || !Visible || _processing) return;
                buttonStart_Click(buttonStart, EventArgs.Empty);
                // Hidden mode closes the form only after a run has returned; if processing is
                // still active or the form is gone, it is left alone.
                if (!_autoClose || _processing || IsDisposed) return;
                // A failed unattended run would otherwise close a form at Opacity 0 without anyone
                // seeing it, so the window is made visible and kept open.
                if (_lastRunFailed)
                {
                    // the reason must stay visible --> show the window
                    Opacity = 1;
                    ShowInTaskbar = true;
                    return;
                }
                Close();
            }));
        }

        #region add dirs/files/MatLibraries
        public void AddDirectories(IList<string> directories, bool processSubdirectories)
        {
            if (processSubdirectories)
            {
                // With subdirectory processing, the list goes through GetOptimizedDirs instead of
                // plain de-duplication.
                directories = GetOptimizedDirs(directories);
            }
            else
            {
                directories = directories.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
            if (_directories == null || _directories.Count == 0)
            {
                _directories = directories.ToList();
            }
            else
            {
                _directories.AddRange(directories);
                // The merged list is de-duplicated again ignoring case, so the same path added
                // twice with different casing is kept once.
                _directories = _directories.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }

            // The last call decides subdirectory processing for every collected directory,
            // including those added by earlier calls.
            _processSubdirectories = processSubdirectories;
        }

        public void AddFiles(IEnumerable<string> files)
        {
            // An empty list is replaced rather than appended to, so the empty lists created in the
            // constructor are simply swapped out.
            if (_files == null || _files.Count == 0)
            {
                _files = files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
            else
            {
                // Incoming files are de-duplicated first, and then the whole list again, so files
                // repeated across calls are kept once.
                _files.AddRange(files.Distinct(StringComparer.OrdinalIgnoreCase));
                _files = _files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public void AddMatLibraries(IEnumerable<MaterialLibrary> matNodes)
        {
            // Any call switches the run into material mode, even one with an empty sequence.
            _processMaterials = true;
            if (_matLibraries == null || _matLibraries.Count == 0)
            {
                // Distinct on MaterialLibrary uses that type's own equality.
                _matLibraries = matNodes.Distinct().ToList();
            }
            else
            {
                _matLibraries.AddRange(matNodes.Distinct());
                _matLibraries = _matLibraries.Distinct().ToList();
            }
        }

        public void AddMaterialItems(IList<MaterialListItem> items)
        {
            _processMaterials = true;
            if (_matItems == null || _matItems.Count == 0)
            {
                _matItems = items.ToList();
            }
            else
            {
                _matItems.AddRange(items.Distinct());
                _matItems = _matItems.Distinct().ToList();
            }
        }
        public void AddAssetExtensions(IEnumerable<string> assetExtensions)
        {
            // The sequence replaces any earlier value and is kept as given rather than copied into
            // a list.
            _assetExtensions = assetExtensions;
        }
        #endregion

        public AutoAssignPreviewForm(Product.Plugin plugin, Func<IEnumerable<long>> getProcessItems, bool processNodes)
        {
            // Settings are checked before any control reads them further down in the constructor.
            CheckSettings();
            InitializeComponent();
            // In the designer the constructor stops after building the layout, so localization,
            // settings, icons and handlers are skipped.
            if (DesignMode || CustomControls.IsInDesignMode()) return;
            ApplyLocalization();

            _directories = new List<string>();
            _files = new List<string>();
            _matLibraries = new List<MaterialLibrary>();
            _matItems = new List<MaterialListItem>();

            ShowIcon = false;
            Plugin = plugin;
            _getProcessItems = getProcessItems;
            // wrap the hint labels (high/low scores, clear gallery) instead of clipping them
            labelSortingHint.FormatFlags = TextFormatFlags.WordBreak;
            labelClearGalleryHint.FormatFlags = TextFormatFlags.WordBreak;
            labelFallbackNote.FormatFlags = TextFormatFlags.WordBreak;
            SetIcons();
            // top scope (not from settings, default "all"): select the nodes,
            // otherwise start directly on all
            _galleryScope = processNodes ? GalleryScope.Nodes : GalleryScope.All;
            UpdateGalleryTexts();
            ColorTheme.SetColor(this, false);

            checkBoxSameDirectory.Tag = SearchDirs.SameDirectory;
            checkBoxSubDirectories.Tag = SearchDirs.SubDirectories;
            checkBoxParentDirectory.Tag = SearchDirs.ParentDirectory;
            checkBoxNearestDirectories.Tag = SearchDirs.NearestDirectories;
            checkBoxCustomDirectories.Tag = SearchDirs.CustomDirectories;

            checkBoxSameDirectory.BackColor = checkBoxSubDirectories.BackColor = checkBoxParentDirectory.BackColor =
                checkBoxNearestDirectories.BackColor = checkBoxCustomDirectories.BackColor = ThemeColors.SplitterColor;
            checkBoxSameDirectory.FlatAppearance.BorderColor = checkBoxSubDirectories.FlatAppearance.BorderColor =
                checkBoxParentDirectory.FlatAppearance.BorderColor = checkBoxNearestDirectories.FlatAppearance.BorderColor =
                    checkBoxCustomDirectories.FlatAppearance.BorderColor = Drawing.Colors.GetOffsetColor(ThemeColors.SplitterColor, 12);

            // These handlers are attached before Checked is loaded from settings below, so
            // restoring the saved flags goes through the same handler as a user click.
            checkBoxSameDirectory.CheckedChanged += CheckBoxSearchDirectory_CheckedChanged;
            checkBoxSubDirectories.CheckedChanged += CheckBoxSearchDirectory_CheckedChanged;
            checkBoxParentDirectory.CheckedChanged += CheckBoxSearchDirectory_CheckedChanged;
            checkBoxNearestDirectories.CheckedChanged += CheckBoxSearchDirectory_CheckedChanged;
            checkBoxCustomDirectories.CheckedChanged += CheckBoxSearchDirectory_CheckedChanged;

            // This replaces the field's initial array. The order matches the SearchDirs tags set
            // above.
            checkBoxSearchDirectories = new System.Windows.Forms.CheckBox[] { checkBoxSameDirectory, checkBoxSubDirectories, checkBoxParentDirectory, checkBoxNearestDirectories, checkBoxCustomDirectories };

            comboBoxDirectoryFilter.Items.AddRange(new object[] { DirectoryFilter.Include, DirectoryFilter.Exclude, DirectoryFilter.Regex });
            comboBoxSuffix.Items.AddRange(new object[] { "<digits>", "<letters>", "<regex:[a-z,1-9]*>" });
            comboBoxSuffixSeparators.Items.AddRange(new object[] { "<whitespace>", "<->", "<_>" });
            comboBoxSmart.Items.AddRange(new object[] { "<whitespace>", "<->", "<_>", "<regex:_mr|_vray|_preview|-|_|\\s|&>" });
            // The chained assignment selects the first entry in all four combo boxes. The
            // directory filter is then replaced from settings.
            comboBoxDirectoryFilter.SelectedIndex = comboBoxSuffix.SelectedIndex = comboBoxSuffixSeparators.SelectedIndex = comboBoxSmart.SelectedIndex = 0;

            labelProgress.Text = string.Empty;

            _toolTip1.SetToolTip(textBoxFilterDirs, string.Format(Resources.AssignPreviews_ExampleTooltip, DIR_NAMES_DEFAULT));
            _toolTip1.SetToolTip(checkBoxFilterDirs, string.Format(Resources.AssignPreviews_ExampleTooltip, DIR_NAMES_DEFAULT));

            // This is attached before the saved value is assigned, so a loaded change updates the
            // filter controls as a click would.
            checkBoxFilterDirs.CheckedChanged += CheckBoxFilterDirs_CheckedChanged;
            checkBoxFilterDirs.Checked = Settings.Default.checkBoxFilterDirs;
            textBoxFilterDirs.Text = Settings.Default.textBoxFilterDirs;
            // CheckedChanged fires only when the value actually changes. If the saved value equals
            // the current one, the handler does not run, so the dependent Enabled states are also
            // set directly further down.
            checkBoxFallbackFreeImages.CheckedChanged += (s, e) =>
            {
                textBoxFallbackMask.Enabled = checkBoxFallbackFreeImages.Checked;
                checkBoxFallbackSharedProduct.Enabled = checkBoxFallbackFreeImages.Checked;
                checkBoxFallbackPreferMaskFolders.Enabled = checkBoxFallbackFreeImages.Checked;
            };
            checkBoxFallbackFreeImages.Checked = Settings.Default.FallbackFreeImages;
            checkBoxFallbackSharedProduct.Checked = Settings.Default.FallbackSharedProduct;
            checkBoxFallbackPreferMaskFolders.Checked = Settings.Default.FallbackPreferMaskFolders;
            checkBoxFallbackPdf.Checked = Settings.Default.FallbackPdfCatalog;
            _toolTip1.SetToolTip(checkBoxFallbackPdf, string.Format(Resources.AssignPreviews_FallbackPdfCatalogTooltip, "pdf-images"));
            textBoxFallbackMask.Text = Settings.Default.FallbackFolderMask;
            // These repeat the handler's work for the case where loading the setting raised no
            // CheckedChanged event.
            textBoxFallbackMask.Enabled = checkBoxFallbackFreeImages.Checked;
            checkBoxFallbackSharedProduct.Enabled = checkBoxFallbackFreeImages.Checked;
            checkBoxFallbackPreferMaskFolders.Enabled = checkBoxFallbackFreeImages.Checked;
            _toolTip1.SetToolTip(checkBoxFallbackFreeImages, Resources.AssignPreviews_FallbackFreeImagesTooltip);
            _toolTip1.SetToolTip(checkBoxFallbackSharedProduct, Resources.AssignPreviews_FallbackSharedProductTooltip);
            _toolTip1.SetToolTip(checkBoxFallbackPreferMaskFolders, Resources.AssignPreviews_FallbackPreferMaskFoldersTooltip);
            _toolTip1.SetToolTip(textBoxFallbackMask, string.Format(Resources.AssignPreviews_ExampleTooltip, "<*preview*><*thumb*><*render*><*image*><*img*>"));

            SubDirectoriesLevel.Value = Settings.Default.SubDirectoriesLevel;
            ParentDirectoryLevel.Value = Settings.Default.ParentDirectoryLevel;
            // The setting is stored as an integer bit mask, and each box reads its own flag. For
            // example, SameDirectory | ParentDirectory checks exactly those two boxes and leaves
            // the other three unchecked.
            var dirs = (SearchDirs)Settings.Default.SearchDirs;
            checkBoxSameDirectory.Checked = dirs.HasFlag(SearchDirs.SameDirectory);
            checkBoxSubDirectories.Checked = dirs.HasFlag(SearchDirs.SubDirectories);
            checkBoxParentDirectory.Checked = dirs.HasFlag(SearchDirs.ParentDirectory);
            checkBoxNearestDirectories.Checked = dirs.HasFlag(SearchDirs.NearestDirectories);
            checkBoxCustomDirectories.Checked = dirs.HasFlag(SearchDirs.CustomDirectories);
            UpdateCustomDirectoriesVisibility();

            // This overwrites the index 0 chosen above. The saved value must be a valid index into
            // the three filter items, 0 to 2.
            comboBoxDirectoryFilter.SelectedIndex = Settings.Default.DirectoryFilter;
            textBoxSuffix.Text = Settings.Default.Suffix;

            Load += AutoAssignPreviewForm_Load;
            // The form is relabelled when the locale changes while it exists.
            Resources.LocaleChanged += (s, e) => ApplyLocalization();
        }
    }
}
