/*
 * Provides the abstract Windows Forms base for a batch rename dialog. The constructors turn paths
 * or rename items into list rows, sorting paths with FolderSorter and keeping each rename item in
 * a case-insensitive lookup by path. The parameterless constructor does designer set-up and
 * localization before it hooks form events, and it stops before the hooks in design mode. Column
 * widths are fitted through a single queued BeginInvoke call, and automatic fitting pauses once
 * the user drags a column border. On closing, settings and window size are saved; rename items are
 * built only when the stored result is OK, and a build error cancels the close. Derived classes
 * supply settings load and save, Init and list view set-up.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.IO.Shell;

namespace Prinotix.Manager.Forms
{
	public abstract partial class FormAdvancedFileRenamerBase : Prinotix.Forms.MetroForm
	{
		/// <summary>
		/// Set while a FitColumns call is queued through BeginInvoke, so a burst of size changes
		/// queues at most one fit.
		/// </summary>
		private bool _fitColumnsPending;

		/// <summary>
		/// Guards OwnListColumns so its two list view handlers are attached only once.
		/// </summary>
		private bool _listColumnsOwned;

		/// <summary>
		/// Set when the user drags a column border with the left button; FitColumns does nothing
		/// while it is true, until the list view's SizeChanged handler clears it.
		/// </summary>
		private bool _userResizedColumns;

		/// <summary>
		/// True only while FitColumnsCore runs, so width changes made by the code are not counted
		/// as user drags.
		/// </summary>
		private bool _fitting;

		/// <summary>
		/// IsIgnorePath looks for this token after upper-casing the mask, so "[p]" matches as well.
		/// </summary>
		private const string PATH = "[P]";

		private const string COUNTER = "[C]";

		/// <summary>
		/// Lists with more rows than this keep their column widths when the list view is resized.
		/// </summary>
		private const int MaxItemsForAutoFit = 3000;

		protected ListViewBase assetListView;

		/// <summary>
		/// Rows shown in the list; when built from paths they follow FolderSorter order, not the
		/// input order.
		/// </summary>
		protected readonly List<AssetItem> usedFiles;

		protected ListViewColumn columnHeaderOldName;

		protected ListViewColumn columnHeaderNewName;

		protected ListViewColumn columnHeaderStatus;

		protected ListViewColumn columnHeaderPath;

		private System.Windows.Forms.Timer _debounceTimer;

		private CancellationTokenSource _cts;

		private const int DEBOUNCEMS = 500;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Panel panelBottom;

		private System.Windows.Forms.Panel panelTop;

		private Prinotix.Forms.GroupBox groupBoxFileMask;

		protected Prinotix.Forms.TextBoxEx textBoxFileMask;

		private Prinotix.Forms.GroupBox groupBoxOptions;

		protected Prinotix.Forms.CheckBox checkBoxRenameOnHdd;

		protected Prinotix.Forms.CheckBox checkBoxIgnoreExtensions;

		protected Prinotix.Forms.CheckBox checkBoxIgnorePath;

		protected Prinotix.Forms.CheckBox checkBoxIgnoreCase;

		protected Prinotix.Forms.CheckBox checkBoxRegEx;

		private Prinotix.Forms.GroupBox groupBoxFindReplace;

		private Prinotix.Forms.Label labelReplace;

		protected Prinotix.Forms.TextBoxEx textBoxReplace;

		private Prinotix.Forms.Label labelFind;

		protected Prinotix.Forms.TextBoxEx textBoxFind;

		protected Prinotix.Forms.Button buttonExtension;

		private Prinotix.Forms.Button buttonCounter;

		private Prinotix.Forms.Button buttonName;

		private Prinotix.Forms.Button buttonVersion;

		private Prinotix.Forms.Button buttonRenderer;

		private Prinotix.Forms.Button buttonRendererFormat;

		private Prinotix.Forms.Label labelMessage;

		protected Prinotix.Forms.Button buttonPath;

		protected Prinotix.Forms.FlatNumericUpDown numericUpDownCounter;

		private Prinotix.Forms.Button buttonApply;

		private Prinotix.Forms.Button buttonUndo;

		private Prinotix.Forms.Button buttonCancel;

		private Prinotix.Forms.Button buttonResetSettings;

		private Prinotix.Forms.Label label1;

		protected Prinotix.Forms.ComboBoxEx comboBoxUpper;

		private Prinotix.Forms.Button buttonRegexWiki;

		protected Prinotix.Forms.FlatNumericUpDown numericUpDownDigits;

		private Prinotix.Forms.Label labelDigits;

		private Prinotix.Forms.Label labelDiacriticHelp;

		protected Prinotix.Forms.CheckBox checkBoxReplaceDiacritic;

		private Prinotix.Forms.ToolTipAdvanced toolTip1;

		private Prinotix.Forms.TableLayoutPanelEx tableLayoutPanelEx1;

		private Prinotix.Forms.GroupBox groupBoxCounter;

		protected Prinotix.Forms.FlatNumericUpDown numericUpDownStep;

		private Prinotix.Forms.Label label3;

		private Prinotix.Forms.Label label2;

		private Prinotix.Forms.Label labelCyrToLat;

		protected Prinotix.Forms.CheckBox checkBoxCyrillictoLatin;

		private Prinotix.Forms.GroupBox groupBoxCharacterConversion;

		private Prinotix.Forms.FlatTabControl tabsMode;

		private System.Windows.Forms.TabPage tabPageRename;

		private System.Windows.Forms.TabPage tabPageTranslate;

		private System.Windows.Forms.Panel panelTranslate;

		private Prinotix.Forms.GroupBox groupBoxTranslate;

		private System.Windows.Forms.TabPage tabPageAiName;

		private System.Windows.Forms.Panel panelAiName;

		private Prinotix.Forms.GroupBox groupBoxAiName;

		private System.Windows.Forms.Panel panelAiCase;

		private System.Windows.Forms.Panel panelAiProgress;

		private Prinotix.Forms.Label labelAiParts;

		private Prinotix.Forms.CheckBox checkAiStyle;

		private Prinotix.Forms.CheckBox checkAiColor;

		private Prinotix.Forms.CheckBox checkAiMaterial;

		private Prinotix.Forms.CheckBox checkAiObject;

		private Prinotix.Forms.CheckBox checkAiSmart;

		private Prinotix.Forms.RadioButton radioAiClip;

		private Prinotix.Forms.RadioButton radioAiFlorenceFull;

		private Prinotix.Forms.RadioButton radioAiFlorenceShort;

		private Prinotix.Forms.Label labelAiCase;

		private Prinotix.Forms.ComboBoxEx comboAiCase;

		private Prinotix.Forms.Button buttonAiGenerate;

		private Prinotix.Forms.Button buttonAiStop;

		private Prinotix.Forms.ProgressBar progressAi;

		private Prinotix.Forms.GroupBox groupBoxFolderAi;

		private Prinotix.Forms.Label labelFolderMaxCategories;

		private Prinotix.Forms.FlatNumericUpDown numericFolderMaxCategories;

		private Prinotix.Forms.Label labelFolderSampleSize;

		private Prinotix.Forms.FlatNumericUpDown numericFolderSampleSize;

		private Prinotix.Forms.Label labelFolderMinShare;

		private Prinotix.Forms.FlatNumericUpDown numericFolderMinShare;

		private System.Windows.Forms.Panel panelFolderCase;

		private Prinotix.Forms.ComboBoxEx comboFolderCase;

		private Prinotix.Forms.Label labelFolderCase;

		private System.Windows.Forms.Panel panelFolderProgress;

		private Prinotix.Forms.Button buttonFolderStop;

		private Prinotix.Forms.ProgressBar progressFolder;

		private Prinotix.Forms.Button buttonFolderGenerate;

		private Prinotix.Forms.Button buttonTranslateDownload;

		private Prinotix.Forms.Label labelTranslateEditHint;

		private Prinotix.Forms.ComboBoxEx comboTranslateFrom;

		private Prinotix.Forms.Button buttonTranslateSwap;

		private Prinotix.Forms.ComboBoxEx comboTranslateTo;

		private System.Windows.Forms.Label labelTranslateRoute;

		private Prinotix.Forms.Label labelTranslateCase;

		private Prinotix.Forms.ComboBoxEx comboTranslateCase;

		private Prinotix.Forms.Button buttonTranslate;

		private Prinotix.Forms.Button buttonTranslateStop;

		private Prinotix.Forms.CheckBox checkTranslateKeepNumbers;

		private Prinotix.Forms.CheckBox checkTranslateKeepRenderer;

		private Prinotix.Forms.CheckBox checkTranslateSplitCamel;

		private Prinotix.Forms.CheckBox checkTranslateRenameOnDrive;

		private Prinotix.Forms.ProgressBar progressTranslate;

		private System.Windows.Forms.Panel panelTranslateProgress;

		private System.Windows.Forms.Panel panelTranslateCase;

		private Prinotix.Forms.GroupBox groupBox2;

		private System.Windows.Forms.Label labelClipHelp;

		private Prinotix.Forms.Button buttonFlorenceDownload;

		private System.Windows.Forms.Label labelFlorenceShortHelp;

		private System.Windows.Forms.Label labelFlorenceHelp;

		protected System.Windows.Forms.Panel panelListView;

		/// <summary>
		/// Starts as Cancel and is copied into DialogResult on closing, so the form reports Cancel
		/// unless this field has been set to OK first.
		/// </summary>
		private System.Windows.Forms.DialogResult _dialogResult = System.Windows.Forms.DialogResult.Cancel;

		protected abstract void LoadSettings();

		protected abstract void SaveSettings();

		protected bool IsLoading = true;

		protected bool IsPreLoading = true;

		private Dictionary<string, string> _rendererFormats = RendererFormatMap.Create();

		private readonly List<NameMapping> _appliedMappings = new List<NameMapping>();

		/// <summary>
		/// Keys compare case-insensitively, so for paths differing only in case the first rename
		/// item is kept and later ones are dropped.
		/// </summary>
		private readonly Dictionary<string, RenameItem> _renameItems =
			new Dictionary<string, RenameItem>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// When the stored version string differs, pulls values over from earlier settings, ignores
		/// any failure, then stamps the version and saves, so the upgrade runs once per version
		/// change.
		/// </summary>
		private static void SettingsUpgrade()
		{
			if (Properties.Settings.Default.SettingsVersion != "1.02")
			{
				try
				{
					Properties.Settings.Default.Upgrade();
				}
				catch
				{
					// Ignored
				}
				Properties.Settings.Default.SettingsVersion = "1.02";
				Properties.Settings.Default.Save();
			}
		}

		public AssetCategory FolderAssetCategory { get; set; } = AssetCategory.Other;

		private Dictionary<string, string> _folderAiValues =
			new Dictionary<string, string>(StringComparer.Ordinal);

		/// <summary>
		/// Wraps each path in a RenameItem with fixed default arguments; a null sequence is treated
		/// as empty.
		/// </summary>
		protected FormAdvancedFileRenamerBase(IEnumerable<string> files) : this((files ?? Enumerable.Empty<string>())
			.Select(file => new RenameItem(file, 0L, 0, null, false)))
		{
		}

		/// <summary>
		/// Runs the parameterless constructor first, so the controls exist before rows are built.
		/// </summary>
		protected FormAdvancedFileRenamerBase(IEnumerable<RenameItem> items) : this()
		{
			usedFiles = new List<AssetItem>();
			List<string> temp = new List<string>();
			// Every item gives a row, even one with a null path, but only non-null paths enter the
			// lookup.
			foreach (RenameItem item in items ?? Enumerable.Empty<RenameItem>())
			{
				temp.Add(item?.Path);
				if (item?.Path != null && !_renameItems.ContainsKey(item.Path))
					_renameItems.Add(item.Path, item);
			}
			temp.Sort(new FolderSorter());
			foreach (var t in temp)
			{
				var item = new AssetItem(t, t, 1);
				usedFiles.Add(item);
			}
		}

		/// <summary>
		/// Rows are taken as given, with no sorting and no lookup entries; a null sequence is not
		/// replaced here, so the List constructor throws ArgumentNullException.
		/// </summary>
		protected FormAdvancedFileRenamerBase(IEnumerable<AssetFileBase> items) : this()
		{
			usedFiles = new List<AssetItem>(items);
		}

		private protected FormAdvancedFileRenamerBase() : base()
		{
			// CheckSettings runs before InitializeComponent; localization and tooltips need the
			// controls, so they come after it.
			CheckSettings();
			InitializeComponent();

			ApplyLocalization();

			toolTip1.SetToolTip(labelDiacriticHelp, Localization.Properties.Resources.Renamer_TooltipDiacritic);
			toolTip1.SetToolTip(labelCyrToLat, Localization.Properties.Resources.Renamer_TooltipCyrillic);

			// In the designer the form gets no event hooks, debounce timer or locale subscription.
			if (DesignMode || Prinotix.Forms.CustomControls.IsInDesignMode())
			{
				return;
			}

			ShowIcon = false;
			Load += FormAdvancedFileRenamer_Load;
			Shown += FormAdvancedFileRenamerBase_Shown;
			SizeChanged += FormAdvancedFileRenamerBase_SizeChanged;
			FormClosing += FormAdvancedFileRenamer_FormClosing;
			numericUpDownCounter.BindToTarget();
			numericUpDownStep.BindToTarget();
			numericUpDownDigits.BindToTarget();
			InitDebounce();

			Localization.Properties.Resources.LocaleChanged += OnLocaleChanged;
			// LocaleChanged is a static event, so the handler is removed on Dispose; otherwise the
			// event would keep the disposed form reachable and keep calling into it.
			Disposed += (_, __) => Localization.Properties.Resources.LocaleChanged -= OnLocaleChanged;
		}

		private void OnLocaleChanged(object sender, EventArgs e)
		{
			ApplyLocalization();
		}

		/// <summary>
		/// Returns null both for a null path and for a path that is not in the lookup.
		/// </summary>
		protected RenameItem GetRenameItem(string path)
		{
			if (path == null)
				return null;
			_renameItems.TryGetValue(path, out RenameItem re);
			return re;
		}

		private void ApplyLocalization()
		{
			buttonResetSettings.Text = Localization.Properties.Resources.Renamer_ResetSettings;
			buttonApply.Text = Localization.Properties.Resources.Renamer_Apply;
			// The cancel button reads Close when immediate apply is active.
			buttonCancel.Text = UsesImmediateApply
				? Localization.Properties.Resources.Renamer_Close
				: Localization.Properties.Resources.Renamer_Cancel;
			buttonUndo.Text = Localization.Properties.Resources.Renamer_UndoLastRename;

			groupBoxCounter.Text = Localization.Properties.Resources.Renamer_DefineCounter;
			label3.Text = Localization.Properties.Resources.Renamer_StepBy;
			labelDigits.Text = Localization.Properties.Resources.Renamer_Digits;
			label2.Text = Localization.Properties.Resources.Renamer_StartAt;

			groupBoxFileMask.Text = Localization.Properties.Resources.Renamer_FileMask;

			buttonPath.Text = Localization.Properties.Resources.Renamer_PathButton;
			buttonExtension.Text = Localization.Properties.Resources.Renamer_ExtensionButton;
			buttonCounter.Text = Localization.Properties.Resources.Renamer_CounterButton;
			buttonName.Text = Localization.Properties.Resources.Renamer_NameButton;
			buttonVersion.Text = Localization.Properties.Resources.Renamer_VersionButton;
			buttonRenderer.Text = Localization.Properties.Resources.Renamer_RendererButton;
			buttonRendererFormat.Text = Localization.Properties.Resources.Renamer_RendererFormatButton;

			groupBoxOptions.Text = Localization.Properties.Resources.Renamer_Options;
			checkBoxRenameOnHdd.Text = Localization.Properties.Resources.Renamer_RenameOnDrive;
			checkBoxIgnoreExtensions.Text = Localization.Properties.Resources.Renamer_IgnoreExtensions;
			checkBoxIgnorePath.Text = Localization.Properties.Resources.Renamer_IgnorePaths;
			checkBoxIgnoreCase.Text = Localization.Properties.Resources.Renamer_IgnoreCase;
			checkBoxRegEx.Text = Localization.Properties.Resources.Renamer_RegularExpression;

			groupBoxCharacterConversion.Text = Localization.Properties.Resources.Renamer_CharacterConversion;
			checkBoxCyrillictoLatin.Text = Localization.Properties.Resources.Renamer_TransliterateCyrillic;
			checkBoxReplaceDiacritic.Text = Localization.Properties.Resources.Renamer_ReplaceDiacritic;

			groupBoxFindReplace.Text = Localization.Properties.Resources.Renamer_FindReplace;
			label1.Text = Localization.Properties.Resources.Renamer_UpperLowercase;
			labelReplace.Text = Localization.Properties.Resources.Renamer_Replace;
			labelFind.Text = Localization.Properties.Resources.Renamer_Find;
		}

		private void FormAdvancedFileRenamerBase_Shown(object sender, EventArgs e)
		{
			// Shown fires only on the first display, so ColumnClick is attached once; nothing is
			// hooked if no list view has been assigned.
			if (assetListView == null) return;
			assetListView.ColumnClick += ListViewColumnClick;
			ApplyStopIcon();
			ApplyDownloadIcons();
		}

		private void FormAdvancedFileRenamerBase_SizeChanged(object sender, EventArgs e)
		{
			// BeginInvoke needs a window handle, so size changes before the handle exists are
			// ignored.
			if (assetListView == null || _fitColumnsPending || !IsHandleCreated)
				return;
			RequestFitColumns();
		}

		/// <summary>
		/// Switches off the list view's own AutoFitColumns so this form controls the widths.
		/// </summary>
		private void OwnListColumns()
		{
			if (assetListView == null || _listColumnsOwned)
				return;
			_listColumnsOwned = true;
			assetListView.AutoFitColumns = false;
			assetListView.ColumnWidthChanging += delegate (object sender, ColumnWidthChangingEventArgs args)
			{
				// Only left-button drags that happen outside FitColumns mark the columns as
				// user-sized.
				if (!_fitting && MouseButtons == System.Windows.Forms.MouseButtons.Left)
					_userResizedColumns = true;
			};
			assetListView.SizeChanged += delegate (object sender, EventArgs args)
			{
				// The flag is cleared after the fit is queued but before the fit runs, so the
				// queued fit is not skipped.
				if (assetListView.Items.Count <= MaxItemsForAutoFit)
				{
					RequestFitColumns();
					_userResizedColumns = false;
				}
			};
		}

		private void RequestFitColumns()
		{
			if (assetListView == null || _fitColumnsPending || !IsHandleCreated)
				return;
			_fitColumnsPending = true;
			// The pending flag is reset inside the callback, before fitting, so later requests can
			// queue again.
			BeginInvoke((MethodInvoker)(() =>
			{
				_fitColumnsPending = false;
				if (!IsDisposed && assetListView != null)
					FitColumns();
			}));
		}

		protected void FitColumns()
		{
			if (assetListView == null || IsDisposed || _userResizedColumns)
				return;
			_fitting = true;
			try { FitColumnsCore(); }
			finally { _fitting = false; }
		}

		/// <summary>
		/// Content auto-sizing of the old and new name columns is overwritten by the split below;
		/// only the path column keeps its content width. Example: client width 802, path 300,
		/// status 60 gives 800 − 360 = 440, so old = 195 and new = 245.
		/// </summary>
		private void FitColumnsCore()
		{
			assetListView.SuspendDrawing();

			columnHeaderOldName.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			columnHeaderNewName.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			columnHeaderNewName.Width += 50;
			if (assetListView.Columns.Contains(columnHeaderPath))
			{
				columnHeaderPath.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			}


			//status column
			if (assetListView.Columns.Contains(columnHeaderStatus))
			{
				// The status column is sized to the text "Missing" in the list font, plus 5
				// pixels.
				int deskSize = TextRenderer.MeasureText("Missing", assetListView.Font).Width + 5;
				columnHeaderStatus.Width = deskSize;
			}

			int desk1 = assetListView.ClientSize.Width - 2;
			int desk2 = 0;
			if (assetListView.Columns.Contains(columnHeaderPath))
				desk2 += columnHeaderPath.Width;
			if (assetListView.Columns.Contains(columnHeaderStatus))
				desk2 += columnHeaderStatus.Width;
			int deskAvailable = (desk1 - desk2);
			columnHeaderOldName.Width = (deskAvailable / 2) - 25;
			columnHeaderNewName.Width = (deskAvailable / 2) + 25;
			assetListView.ResumeDrawing(false);
		}

		private void FormAdvancedFileRenamer_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Runs before SaveSettings so the saved settings see the mask it restores.
			RestoreRenameMaskBeforeSave();
			SaveSettings();

			// When maximized or minimized, RestoreBounds holds the normal-state size, which is
			// stored instead of the current size.
			if (WindowState != System.Windows.Forms.FormWindowState.Normal)
			{
				Properties.Settings.Default.RenamerFormSize = RestoreBounds.Size;
			}
			else
			{
				Properties.Settings.Default.RenamerFormSize = Size;
			}

			Properties.Settings.Default.Save();

			DialogResult = _dialogResult;

			// Closes that are not OK stop here, leaving Items unchanged.
			if (DialogResult != System.Windows.Forms.DialogResult.OK) return;


			List<ListItemRename> renameItems;
			string name;
			Exception error;

			renameItems = BuildRenameItems(out error, out name);
			// On a build error the close is cancelled, the error goes to the label and a message
			// box, and the result is reset to Cancel; Items is still assigned below.
			if (error != null)
			{
				labelMessage.Text = error.Message + " " + name;
				MessageBox.Show(this, error.Message, Localization.Properties.Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
				DialogResult = System.Windows.Forms.DialogResult.Cancel;
			}
			Items = renameItems.ToArray();
		}


		#region AI non-optional settings

		private bool _aiNameAvailable;
		private bool _aiChecksLoading;
		/// <summary>
		/// Per-path result caches with case-insensitive keys, like the rename item lookup.
		/// </summary>
		private readonly Dictionary<string, NameSuggestionResult> _aiResults =
			new Dictionary<string, NameSuggestionResult>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<string, NameSuggestionResult> _florenceResults =
			new Dictionary<string, NameSuggestionResult>(StringComparer.OrdinalIgnoreCase);

		private const string DefaultAiMask = "[N][E]";
		private CancellationTokenSource _aiCts;
		private string _aiMask = DefaultAiMask;
		private readonly Dictionary<string, string> _aiManual =
			new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private readonly HashSet<string> _aiExcluded =
			new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		private Bitmap _florenceDownloadIcon;
		#endregion

		#region Optional settings
		private bool _maskGroupsOnAiTab;
		private bool _maskSwapping;
		private string _renameMask;
		private Size _fileMaskSize;
		private Size _counterSize;

		protected event EventHandler OnUpdateNewFileName;

		protected virtual bool AllowModelTokens => false;

		protected virtual bool ShowAssetTrackingOptions => false;

		protected virtual bool IsIgnorePath
		{
			get
			{
				// True when either check box is set or the mask has no [P] token. Example: mask
				// "[N][E]" with both boxes clear still returns true.
				return checkBoxIgnorePath.Checked || checkBoxRenameOnHdd.Checked || !textBoxFileMask.Text.ToUpperInvariant().Contains(PATH);
			}
		}

		#endregion

		#region Folder (AI asset-type) mode
		private const int PreviewCandidateCount = 50;
		private bool _folderPreviewsStarted;
		private FolderPreviewStrip _previewStrip;
		private CancellationTokenSource _folderPreviewCts;
		private const string EnglishFlores = "eng_Latn";

		private readonly HashSet<string> _translateExcluded =
			new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		private readonly TranslationEditState _translation = new TranslationEditState();

		#endregion

		#region Check-box to row mapping

		private readonly List<int> _checkSyncIndices = new List<int>();

		#endregion

		private bool _translateAvailable;

		private ContextMenuStrip _translateMenu;

		private ToolStripMenuItem _menuResetEdit;

		private ToolStripMenuItem _menuEdit;

		private ListViewItem _menuItem;

		private ToolStripMenuItem _menuReveal;

		private ToolStripMenuItem _menuOpenViewer;

		private System.Windows.Forms.TextBox _cellEditor;

		private ListViewItem _editedItem;

		private Font _editedFont;

		private bool _translateUiLoading;

		private bool _translateChecksLoading;

		private bool _suppressCheckToggle;

		private ListViewItem _editIconItem;

		private Rectangle _editIconBounds;

		private ListViewItem _editIconPressed;

		private Rectangle _editIconPressedBounds;

		private Font _editIconFont;

		private System.Windows.Forms.Timer _editTipTimer;

		private ListViewItem _editTipItem;

		private Bitmap _downloadIcon;

		private CancellationTokenSource _translateCts;

		private bool _editingReady;

		protected abstract void Init();

		protected abstract void InitListView();

		public ListItemRename[] Items { get; protected set; }

		public Func<RenameRequest, RenameResult> ApplyHandler { get; set; }

		public Func<RenameResult> UndoHandler { get; set; }

		public virtual bool SupportsImmediateApply => false;

		/// <summary>
		/// Needs both an assigned handler and a derived class that opts in.
		/// </summary>
		public bool UsesImmediateApply => ApplyHandler != null && SupportsImmediateApply;

		public List<NameMapping> AppliedMappings => _appliedMappings;

		public bool AllowShellRename
		{
			get
			{
				// A checked but disabled box does not allow shell renaming.
				return checkBoxRenameOnHdd.Checked && checkBoxRenameOnHdd.Enabled;
			}
		}

		/// <summary>
		/// Takes a fresh snapshot of the controls on each call. Case is cast from the combo's
		/// SelectedIndex, so the combo order must match CaseMode. Counter values are decimals cast
		/// to int.
		/// </summary>
		private RenameSettings ReadSettings()
		{
			return new RenameSettings
			{
				Mask = textBoxFileMask.Text,
				Find = textBoxFind.Text,
				Replace = textBoxReplace.Text,
				UseRegex = checkBoxRegEx.Checked,
				IgnoreCase = checkBoxIgnoreCase.Checked,
				IgnoreExtensions = checkBoxIgnoreExtensions.Checked,
				TransliterateCyrillic = checkBoxCyrillictoLatin.Checked,
				ReplaceDiacritic = checkBoxReplaceDiacritic.Checked,
				Case = (CaseMode)comboBoxUpper.SelectedIndex,
				CounterStart = (int)numericUpDownCounter.Value,
				CounterStep = (int)numericUpDownStep.Value,
				CounterDigits = (int)numericUpDownDigits.Value,
				IgnorePath = IsIgnorePath,
				ModelTokens = AllowModelTokens,
				RendererFormats = _rendererFormats,
			};
		}



		/// <summary>
		/// Decodes each stored entry, appends all of them to the custom autocomplete source and
		/// shows the first one, the most recent. A null or empty collection leaves the text box
		/// untouched.
		/// </summary>
		protected void FillTextBoxAutoComplete(System.Windows.Forms.TextBox textBox, StringCollection collection)
		{
			if (collection?.Count > 0)
			{
				List<string> list = new List<string>();
				foreach (string item in collection)
				{
					list.Add(SettingsTextCodec.Decode(item));
				}
				textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
				textBox.AutoCompleteCustomSource.AddRange(list.ToArray());
				textBox.Text = list[0];
			}
		}

		/// <summary>
		/// Moves the current text to the front of the history, removing any earlier copy of the
		/// same encoded value first.
		/// </summary>
		protected void FillAutoComplete(System.Windows.Forms.TextBox textBox, StringCollection collection)
		{
			string value = SettingsTextCodec.Encode(textBox.Text);
			collection.Remove(value);
			if (collection.Count > 0)
			{
				int count = collection.Count;
				// Example: with 20 entries, indices 19 to 16 are removed, which leaves 16; the
				// insert below then makes 17.
				if (collection.Count > 15)
				{
					for (int index = count - 1; index > 15; index--)
					{
						collection.RemoveAt(index);
					}
				}
				collection.Insert(0, value);
			}
			else
			{
				collection.Add(value);
			}
		}
	}
}
