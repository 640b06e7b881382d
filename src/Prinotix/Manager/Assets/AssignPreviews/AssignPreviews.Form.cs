/*
 * Sets up the automatic preview-assignment dialog: it puts localized text on the controls, loads
 * saved settings into them, and keeps related controls in step as the user edits. The load handler
 * fills the enum combo boxes, image extension lists, sorting text boxes and custom directory list
 * from Settings.Default. The handlers are attached in a set order: the suffix handler is attached
 * before its index is set, so the panel layout is applied on load, while the match-quality
 * handlers are attached only after their initial values are set. The match-quality combo box and
 * trackbar share one score; each handler detaches the other while it writes, so an update never
 * bounces back between them.
 */
#pragma warning disable CS8981
namespace Prinotix.Manager.Assets.AssignPreviews
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using Prinotix.Configuration;
	using Prinotix.Drawing;
	using Prinotix.Extensions;
	using Prinotix.Manager;
	using Prinotix.Manager.Assets;
	using Prinotix.Manager.Localization;
	using Prinotix.Manager.Localization.Properties;
	using Prinotix.Thumbnail;
	using UglyToad.PdfPig;
	using UglyToad.PdfPig.Content;
	using Settings = Prinotix.Manager.Assets.AssignPreviews.Properties.Settings;

	public partial class AutoAssignPreviewForm : Prinotix.Forms.MetroForm {
		/// <summary>
		/// Assigns a localized resource string to each control caption and tooltip; changing a
		/// control name in the designer needs the matching line changed here.
		/// </summary>
		private void ApplyLocalization() {
			Text = Resources.AssignPreviews_Title;
			groupBox1.Text = Resources.AssignPreviews_SearchInDirectories;
			groupBoxCustomDirectories.Text = Resources.AssignPreviews_CustomDirectories;
			buttonRemoveDirectories.Text = Resources.Common_Remove;
			buttonAddDirectories.Text = Resources.AssignPreviews_AddDirectories;
			checkBoxCustomDirectories.Text = Resources.AssignPreviews_ModeCustom;
			checkBoxNearestDirectories.Text = Resources.AssignPreviews_ModeNearest;
			checkBoxParentDirectory.Text = Resources.AssignPreviews_ModeParent;
			checkBoxSubDirectories.Text = Resources.AssignPreviews_ModeSub;
			checkBoxSameDirectory.Text = Resources.AssignPreviews_ModeSame;
			_toolTip1.SetToolTip(checkBoxCustomDirectories, Resources.AssignPreviews_CustomDirectories);
			_toolTip1.SetToolTip(checkBoxNearestDirectories, Resources.AssignPreviews_NearestDirectories);
			_toolTip1.SetToolTip(checkBoxParentDirectory, Resources.AssignPreviews_ParentDirectory);
			_toolTip1.SetToolTip(checkBoxSubDirectories, Resources.AssignPreviews_SubDirectories);
			_toolTip1.SetToolTip(checkBoxSameDirectory, Resources.AssignPreviews_SameDirectory);
			checkBoxFilterDirs.Text = Resources.AssignPreviews_FilterDirectories;
			labelParentDirectoryLevel.Text = Resources.AssignPreviews_ParentDirectoryLevel;
			labelSubDirectoriesLevel.Text = Resources.AssignPreviews_SubDirectoriesLevel;
			buttonClose.Text = Resources.Common_Close;
			buttonStart.Text = Resources.Common_Start;
			labelSuffix.Text = Resources.AssignPreviews_Separators;
			buttonAddSuffixSeparators.Text = Resources.Common_Add;
			labelSmart.Text = Resources.AssignPreviews_Ignore;
			buttonAddSmart.Text = Resources.Common_Add;
			labelFuzzyDifference.Text = Resources.AssignPreviews_Difference;
			buttonImageTypes.Text = Resources.AssignPreviews_ImageTypes;
			_toolTip1.SetToolTip(buttonImageTypes, Resources.AssignPreviews_ImageTypesTooltip);
			labelSuffix2.Text = Resources.AssignPreviews_Suffix;
			buttonAddSuffix.Text = Resources.AssignPreviews_Insert;
			groupBox2.Text = Resources.AssignPreviews_FilenameMatch;
			groupBoxFallback.Text = Resources.AssignPreviews_FallbackTitle;
			labelFallbackNote.Text = Resources.AssignPreviews_FallbackNote;
			checkBoxFallbackFreeImages.Text = Resources.AssignPreviews_FallbackFreeImages;
			checkBoxFallbackSharedProduct.Text = Resources.AssignPreviews_FallbackSharedProduct;
			_toolTip1.SetToolTip(checkBoxFallbackSharedProduct, Resources.AssignPreviews_FallbackSharedProductTooltip);
			checkBoxFallbackPreferMaskFolders.Text = Resources.AssignPreviews_FallbackPreferMaskFolders;
			_toolTip1.SetToolTip(checkBoxFallbackPreferMaskFolders, Resources.AssignPreviews_FallbackPreferMaskFoldersTooltip);
			checkBoxFallbackPdf.Text = Resources.AssignPreviews_FallbackPdfCatalog;
			labelFallbackMask.Text = Resources.AssignPreviews_FallbackFolderMask;
			tabPageAssignPreview.Text = Resources.AssignPreviews_TabAssign;
			tabPageSorting.Text = Resources.AssignPreviews_TabSorting;
			groupBoxScope.Text = Resources.AssignPreviews_GalleryScope;
			groupBoxSorting.Text = Resources.AssignPreviews_GalleryPriorityExclusions;
			label3.Text = Resources.AssignPreviews_GalleryRemoveMatching;
			label2.Text = Resources.AssignPreviews_LowPriority;
			label1.Text = Resources.AssignPreviews_HighPriority;
			labelSortingHint.Text = Resources.AssignPreviews_GalleryMaskHint;
			buttonApplySorting.Text = Resources.AssignPreviews_GalleryApplySorting;
			groupBoxClearGallery.Text = Resources.AssignPreviews_ClearGallery;
			buttonClearGallery.Text = Resources.AssignPreviews_GalleryClearButton;
			label4.Text = Resources.AssignPreviews_MatchQualityThreshold;
		}

		private void AutoAssignPreviewForm_Load(object sender, EventArgs e) {
			// Lists every Suffix value in declaration order, so a combo index and a list index
			// always refer to the same enum value.
			List<Suffix> suffixList = [.. Enum.GetValues(typeof(Suffix)).Cast<Suffix>()];
			foreach (Suffix suffix in suffixList) {
				_ = comboBoxSuffixMethod.AddItem(suffix.GetLocalizedDescription(), suffix);
			}

			// Attached before SelectedIndex is set below, so the assignment fires the handler and
			// the suffix panels are laid out for the saved method at load.
			comboBoxSuffixMethod.SelectedIndexChanged += ComboBoxSuffixMethod_IndexChanged;
			// If the stored text does not parse, TryParse leaves suffixCurrent at the enum's
			// default value, and that value's index is selected.
			_ = Enum.TryParse(Settings.Default.SuffixEnum, true, out Suffix suffixCurrent);
			comboBoxSuffixMethod.SelectedIndex = suffixList.IndexOf(suffixCurrent);

			// Fuzzy
			List<FuzzyDifference> fuzzyDifferences = [.. Enum.GetValues(typeof(FuzzyDifference)).Cast<FuzzyDifference>()];
			foreach (FuzzyDifference fuzzyDifference in fuzzyDifferences) {
				_ = comboBoxFuzzyDifference.AddItem(fuzzyDifference.GetLocalizedDescription(), fuzzyDifference);
			}

			// No change handler is attached to this combo box here, so selecting the saved value
			// has no side effects.
			_ = Enum.TryParse(Settings.Default.FuzzyDifference, true, out FuzzyDifference fuzzyDifferenceCurrent);
			comboBoxFuzzyDifference.SelectedIndex = fuzzyDifferences.IndexOf(fuzzyDifferenceCurrent);

			textBoxSuffixSeparators.Text = Settings.Default.SuffixSeparators;
			textBoxSmart.Text = Settings.Default.SuffixSmart;

			List<SmartComparsion> smartComparsions = [.. Enum.GetValues(typeof(SmartComparsion)).Cast<SmartComparsion>()];
			foreach (SmartComparsion smartComparsion in smartComparsions) {
				_ = comboBoxSmartQuality.AddItem(smartComparsion.GetLocalizedDescription(), smartComparsion);
			}

			// Maps the stored integer score to a preset, or to Custom when it matches none, and
			// also sets the quality label text.
			SmartComparsion smartComparsionCurrent = GetSmartComparsion(Settings.Default.SmartComparsion);
			comboBoxSmartQuality.SelectedIndex = smartComparsions.IndexOf(smartComparsionCurrent);

			// Set before the ValueChanged handler is attached, so loading does not write the same
			// score back into the settings.
			trackBarSmartQuality.Value = Settings.Default.SmartComparsion;
			comboBoxSmartQuality.SelectedIndexChanged += comboBoxSmartQuality_IndexChanged;
			trackBarSmartQuality.ValueChanged += TrackBarSmartQuality_ValueChanged;

			// The custom list is the normalized union of the saved custom and thumbnail
			// extensions, with every standard image extension removed, so only non-standard types
			// remain in it.
			_thumbnailExtensions = NormalizeImageExtensions(Settings.Default.ThumbnailExtensions?.Cast<string>());
			_customImageExtensions = [.. NormalizeImageExtensions(((Settings.Default.CustomThumbnailExtensions?.Cast<string>())
					?? Enumerable.Empty<string>())
				.Concat(_thumbnailExtensions))
			.Where(ext => !IsStandardImageExtension(ext))];

			EnsureImageExtensionsNotEmpty();

			flatTabControlAssignPreview.Selected += FlatTabControlAssignPreview_TabIndexChanged;
			// Holds up to three entries in a fixed order: high priority, low priority, exclusions;
			// a text box with no entry keeps its designer text.
			string[] sortingStrings = Settings.Default.PreviewSorting?.Cast<string>().ToArray();
			if (sortingStrings is not null) {
				if (sortingStrings.Length > 0) {
					textBoxHighPriority.Text = sortingStrings[0];
				}

				if (sortingStrings.Length > 1) {
					textBoxLowPriority.Text = sortingStrings[1];
				}

				if (sortingStrings.Length > 2) {
					textBoxExclude.Text = sortingStrings[2];
				}
			}

			// Null collections are replaced with empty ones so the loop and the Contains check
			// below do not hit null.
			if (Settings.Default.CustomDirectoriesAll == null) {
				Settings.Default.CustomDirectoriesAll = [];
			}

			if (Settings.Default.CustomDirectories == null) {
				Settings.Default.CustomDirectories = [];
			}

			foreach (string customDirectory in Settings.Default.CustomDirectoriesAll) {
				// Items are keyed by the lowercased path, so a directory repeated with a different
				// case is added only once and the first spelling is the one shown.
				ListViewItem[] find = listViewCustomDirectories.Items.Find(customDirectory.ToLowerInvariant(), false);
				if (find.Length == 0) {
					ListViewItem listViewItem = listViewCustomDirectories.Items.Add(customDirectory);
					listViewItem.Name = customDirectory.ToLowerInvariant();
					// A directory is checked only if it also appears in the CustomDirectories
					// subset.
					listViewItem.Checked = Settings.Default.CustomDirectories.Contains(customDirectory);
				}
			}

			Shown += delegate {
				// Sizes the single column to the client width minus the vertical scrollbar width
				// and AssignedLabelStep; the panel handler below repeats this each time the panel
				// becomes visible.
				listViewCustomDirectories.Columns[0].Width = listViewCustomDirectories.ClientSize.Width - (SystemInformation.VerticalScrollBarWidth + AssignedLabelStep);
				_ = buttonStart.Focus();
			};

			panelCustomDirectories.VisibleChanged += delegate {
				if (panelCustomDirectories.Visible) {
					listViewCustomDirectories.Columns[0].Width = listViewCustomDirectories.ClientSize.Width - (SystemInformation.VerticalScrollBarWidth + AssignedLabelStep);
				}
			};

			ParentDirectoryLevel.BindToTarget();
			SubDirectoriesLevel.BindToTarget();
		}

		/// <summary>
		/// Selecting a preset copies its numeric value to the trackbar; Custom leaves the trackbar
		/// where it is.
		/// </summary>
		private void comboBoxSmartQuality_IndexChanged(object sender, EventArgs e) {
			// Detached so that setting Value does not run the trackbar handler and reselect the
			// combo item during this update.
			trackBarSmartQuality.ValueChanged -= TrackBarSmartQuality_ValueChanged;
			if ((SmartComparsion)comboBoxSmartQuality.SelectedData != SmartComparsion.Custom) {
				trackBarSmartQuality.Value = (int)comboBoxSmartQuality.SelectedData;
			}

			// Called only so the quality label is updated; the returned preset is discarded.
			_ = GetSmartComparsion(trackBarSmartQuality.Value);

			trackBarSmartQuality.ValueChanged += TrackBarSmartQuality_ValueChanged;
		}

		/// <summary>
		/// Saves the trackbar score to settings and selects the matching preset, or Custom when the
		/// score equals no preset value.
		/// </summary>
		private void TrackBarSmartQuality_ValueChanged(object sender, EventArgs e) {
			// Detached so that changing SelectedIndex here does not run the combo handler and set
			// the trackbar again.
			comboBoxSmartQuality.SelectedIndexChanged -= comboBoxSmartQuality_IndexChanged;
			int score = trackBarSmartQuality.Value;
			Settings.Default.SmartComparsion = score;
			List<SmartComparsion> smartComparsions = [.. Enum.GetValues(typeof(SmartComparsion)).Cast<SmartComparsion>()];
			SmartComparsion smartComparsionCurrent = GetSmartComparsion(score);
			comboBoxSmartQuality.SelectedIndex = smartComparsions.IndexOf(smartComparsionCurrent);
			comboBoxSmartQuality.SelectedIndexChanged += comboBoxSmartQuality_IndexChanged;
		}

		private SmartComparsion GetSmartComparsion(int score) {
			SmartComparsion result;
			// The enum result depends only on exact equality with a defined value, not on the
			// label ranges below.
			if (Enum.IsDefined(typeof(SmartComparsion), score)) {
				result = (SmartComparsion)score;
			} else {
				result = SmartComparsion.Custom; /*It wasn't any of the enum's elements*/
			}

			// The label is picked by score range: for example 100 gives the more-matches text, 140
			// the balanced text, 200 the better-matches text, and 800 the best-matches text.
			if (score is <= 50 or < 130) {
				labelSmartQuality.Text = Resources.AssignPreviews_QualityMoreMatches;
			} else if (score is <= 150 or < 150) {
				labelSmartQuality.Text = Resources.AssignPreviews_QualityBalanced;
			} else if (score is <= 250 or < 700) {
				labelSmartQuality.Text = Resources.AssignPreviews_QualityBetterMatches;
			} else {
				labelSmartQuality.Text = Resources.AssignPreviews_QualityBestMatches;
			}

			return result;
		}

		private void FlatTabControlAssignPreview_TabIndexChanged(object sender, EventArgs e) {
			// Start and the progress and result labels apply only to the assignment tab, so they
			// are hidden on any other tab.
			bool isAssignPreviewTab = flatTabControlAssignPreview.SelectedTab == tabPageAssignPreview;
			buttonStart.Visible = isAssignPreviewTab;
			labelProgress.Visible = isAssignPreviewTab;
			labelResult.Visible = isAssignPreviewTab;
		}

		private void ComboBoxSuffixMethod_IndexChanged(object sender, EventArgs e) {
			Suffix suffix;
			object selected = comboBoxSuffixMethod.SelectedData;
			// Returns without changes when the selection carries no Suffix value.
			if (selected is Suffix suffix1) {
				suffix = suffix1;
			} else {
				return;
			}

			groupBoxFallback.Enabled = IsModelsRun;

			// Smart mode shows only the comparison panel and returns early, so the tooltip below
			// keeps whatever text it had before.
			if (suffix == Suffix.Smart) {
				panelSuffix.Visible = panelSuffix2.Visible = panelFuzzyDifference.Visible = panelSmart.Visible = false;
				panelSmartComparsion.Visible = true;
				return;
			}

			panelSuffix.Enabled = panelSuffix2.Enabled = suffix != Suffix.Default;

			switch (suffix) {
				case Suffix.Default:
					panelSuffix2.Enabled = panelSuffix.Enabled = false;
					break;
				case Suffix.Include:
				case Suffix.Exclude:
					panelSuffix2.Enabled = panelSuffix.Enabled = true;
					break;
				case Suffix.Fuzzy:
					panelSuffix.Enabled = panelSuffix2.Enabled = false;
					break;
				default:
					// Reached only for a Suffix value with no case above, for example one added to
					// the enum later.
					throw new ArgumentOutOfRangeException();
			}

			// Fuzzy mode swaps the two suffix panels for the ignore and difference panels and
			// hides the comparison panel that Smart mode uses.
			panelSuffix.Visible = suffix != Suffix.Fuzzy;
			panelSuffix2.Visible = suffix != Suffix.Fuzzy;
			panelSmart.Visible = suffix == Suffix.Fuzzy;
			panelFuzzyDifference.Visible = suffix == Suffix.Fuzzy;
			panelSmartComparsion.Visible = false;

			string toolTip = string.Empty;
			// Fuzzy has no case here, so the tooltip is cleared to an empty string in that mode.
			switch (suffix) {
				case Suffix.Default:
					toolTip = "filename.max => filename.jpg";
					break;
				case Suffix.Include:
					toolTip = "filename.max => filename_vray.jpg";
					break;
				case Suffix.Exclude:
					toolTip = "filename_vray.max => filename.jpg";
					break;
			}

			_toolTip1.SetToolTip(comboBoxSuffixMethod, toolTip);
		}
	}
}
#pragma warning restore CS8981
