/*
 * Specializes the shared renamer form for asset files, with a custom asset list view and its own
 * group of application settings. Each constructor hands the files or items to the base class, then
 * stores the parent file and plugin before InitListView, which needs both to build the
 * AssetListView. LoadSettings and SaveSettings copy the Asset* settings to and from the controls.
 * Init rebuilds the list each time it runs. It replaces the dependent files of the view's current
 * file, lets the view produce its items, and then sets their name, path and tag texts. Init
 * depends on the fields and columns that InitListView creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
	/// <summary>
	///  A form to rename Files.
	/// </summary>
	public sealed partial class AdvancedAssetRenamerForm : FormAdvancedFileRenamerBase
	{
		/// <summary>
		///  Initializes a new instance of the <see cref="AdvancedAssetRenamerForm" /> class.
		/// </summary>
		/// <param name="files"> An array with file names.  </param>
		/// <param name="parentFile">The parent file to display in form.</param>
		/// <param name="plugin">The host plugin.</param>
		public AdvancedAssetRenamerForm(string[] files, string parentFile, Plugin plugin) : base(files)
		{
			InitializeComponent();
			Text = Resources.Renamer_TitleAsset;
			// These two fields must be set before InitListView, because that method passes
			// ParentFile and Plugin to the AssetListView constructor.
			ParentFile = parentFile;
			Plugin = plugin;
			InitListView();
		}

		/// <summary>
		///  Initializes a new instance of the <see cref="AdvancedAssetRenamerForm" /> class.
		/// </summary>
		/// <param name="items">An array with file items.  </param>
		/// <param name="parentFile">The parent file to display in form.</param>
		/// <param name="plugin">The host plugin.</param>
		public AdvancedAssetRenamerForm(AssetFileBase[] items, string parentFile, Plugin plugin) : base(items)
		{
			InitializeComponent();
			Text = Resources.Renamer_TitleAsset;
			ParentFile = parentFile;
			Plugin = plugin;
			InitListView();
		}

		/// <summary>
		///  The parent file to display in form.
		/// </summary>
		private readonly string ParentFile;

		/// <summary>
		///  The host plugin.
		/// </summary>
		private readonly Plugin Plugin;

		/// <summary>
		///  Gets the file list view.
		/// </summary>
		private AssetListView assetList;

		/// <summary>
		/// Gets a value indicating whether allow tracking.
		/// </summary>
		protected override bool ShowAssetTrackingOptions => true;

		/// <summary>
		/// Load Settings
		/// </summary>
		protected override void LoadSettings()
		{
			// A missing collection is replaced with an empty one here. SaveSettings writes into
			// these collections without checking for null, so it depends on LoadSettings having
			// run first.
			if (Properties.Settings.Default.AssetFindAutocomplete == null)
			{
				Properties.Settings.Default.AssetFindAutocomplete = new System.Collections.Specialized.StringCollection();
			}

			FillTextBoxAutoComplete(textBoxFind, Properties.Settings.Default.AssetFindAutocomplete);
			if (Properties.Settings.Default.AssetReplaceAutocomplete == null)
			{
				Properties.Settings.Default.AssetReplaceAutocomplete = new System.Collections.Specialized.StringCollection();
			}

			FillTextBoxAutoComplete(textBoxReplace, Properties.Settings.Default.AssetReplaceAutocomplete);
			textBoxFileMask.Text = Properties.Settings.Default.AssetFileMask;
			// NumericUpDown throws if a stored value lies outside its Minimum..Maximum range, so
			// saved values must fit the designer limits.
			numericUpDownCounter.Value = Properties.Settings.Default.AssetCounterStart;
			numericUpDownStep.Value = Properties.Settings.Default.AssetCounterStep;
			numericUpDownDigits.Value = Properties.Settings.Default.AssetCounterDigits;
			checkBoxIgnoreCase.Checked = Properties.Settings.Default.AssetIgnoreCase;
			checkBoxRegEx.Checked = Properties.Settings.Default.AssetRegex;
			checkBoxIgnorePath.Checked = Properties.Settings.Default.AssetIgnorePaths;
			checkBoxIgnoreExtensions.Checked = Properties.Settings.Default.AssetIgnoreExtensions;
			checkBoxReplaceDiacritic.Checked = Properties.Settings.Default.AssetReplaceDiacritic;
			checkBoxCyrillictoLatin.Checked = Properties.Settings.Default.AssetCyrillictoLatin;
			checkBoxRenameOnHdd.Checked = Properties.Settings.Default.AssetRenameOnHdd;
			// ComboBox.SelectedIndex accepts only -1 or a valid item index; a stored case index
			// beyond the item count throws.
			comboBoxUpper.SelectedIndex = Properties.Settings.Default.AssetFileNameCase;
		}

		/// <summary>
		///  Save settings
		/// </summary>
		protected override void SaveSettings()
		{
			FillAutoComplete(textBoxFind, Properties.Settings.Default.AssetFindAutocomplete);
			FillAutoComplete(textBoxReplace, Properties.Settings.Default.AssetReplaceAutocomplete);
			Properties.Settings.Default.AssetFileMask = textBoxFileMask.Text;
			// The decimal values are cast to int, which drops any fractional part, so 2.7 would be
			// stored as 2.
			Properties.Settings.Default.AssetCounterStart = (int)numericUpDownCounter.Value;
			Properties.Settings.Default.AssetCounterStep = (int)numericUpDownStep.Value;
			Properties.Settings.Default.AssetCounterDigits = (int)numericUpDownDigits.Value;
			Properties.Settings.Default.AssetReplaceDiacritic = checkBoxReplaceDiacritic.Checked;
			Properties.Settings.Default.AssetCyrillictoLatin = checkBoxCyrillictoLatin.Checked;
			Properties.Settings.Default.AssetIgnoreCase = checkBoxIgnoreCase.Checked;
			Properties.Settings.Default.AssetRegex = checkBoxRegEx.Checked;
			Properties.Settings.Default.AssetIgnorePaths = checkBoxIgnorePath.Checked;
			Properties.Settings.Default.AssetIgnoreExtensions = checkBoxIgnoreExtensions.Checked;
			Properties.Settings.Default.AssetRenameOnHdd = checkBoxRenameOnHdd.Checked;
			Properties.Settings.Default.AssetFileNameCase = comboBoxUpper.SelectedIndex;
		}

		/// <summary>
		///  Initialize the form.
		/// </summary>
		protected override void Init()
		{
			// IsLoading stays true for the whole rebuild and is reset only on the last line.
			IsLoading = true;
			assetListView.BeginUpdateRefresh();
			assetListView.Items.Clear();
			// The dependents are cleared so that repeated Init calls do not add the same files a
			// second time.
			assetList.CurrentMaxFile.DependentFiles.Clear();
			// Renaming on disk is offered only when at least one used file has status Ok. With
			// none, the box is both unchecked and disabled. With some, a checked box stays checked
			// and an unchecked box is not forced on.
			var checkingRenameEnabel = usedFiles.Any(itm => itm.FileStatus == Status.Ok);
			if (checkBoxRenameOnHdd.Checked)
			{
				checkBoxRenameOnHdd.Checked = checkingRenameEnabel;
			}
			checkBoxRenameOnHdd.Enabled = checkingRenameEnabel;
			// The Contains checks keep repeated Init calls from inserting the path column twice or
			// removing it when it is absent. The column sits at index 2 whenever it is shown.
			if (IsIgnorePath)
			{
				if (!assetListView.Columns.Contains(columnHeaderPath))
				{
					assetListView.Columns.Insert(2, columnHeaderPath);
				}
			}
			else
			{
				if (assetListView.Columns.Contains(columnHeaderPath))
				{
					assetListView.Columns.Remove(columnHeaderPath);
				}
			}

			List<AssetFileRename> files = new List<AssetFileRename>(usedFiles.Count);
			foreach (var item in usedFiles)
			{
				// With AllowShellRename on, only files whose status is Ok are listed; otherwise
				// every used file is listed.
				if (!AllowShellRename || item.FileStatus == Status.Ok)
				{
					AssetFileRename assetFileBase = new AssetFileRename(item.AssetFileName, item.ResolvedFile, item.FileStatus, assetList.CurrentMaxFile);
					files.Add(assetFileBase);
				}
			}

			assetList.CurrentMaxFile.DependentFiles.AddRange(files.ToArray());
			// The items are not built here. They are read back from the view after this call, and
			// the loop below only adjusts their texts.
			assetList.SetCurrentMaxFile(assetList.CurrentMaxFile);

			var list = assetListView.GetAllItems(false).ToArray();
			foreach (ListItemBase listitem in list)
			{
				// Both casts assume each item is an AssetListItem whose file is an
				// AssetFileRename; any other type throws InvalidCastException.
				AssetListItem item = (AssetListItem) listitem;
				AssetFileRename file = (AssetFileRename) item.AssetFile;
				// When paths are ignored, the name column shows only the file-name part and the
				// path column gets the directory part. Otherwise the full asset name is shown.
				if (IsIgnorePath)
				{
					item.Text = AssetPath.GetFileName(item.AssetFile.AssetFileName);
				}
				else
				{
					item.Text = file.AssetFileName;
				}
				
				// The new-name column starts out equal to the old name.
				item.SubItems[1].Text = item.Text;
				if (IsIgnorePath)
				{
					// SubItems[2] is filled only when the path column was inserted at index 2
					// above.
					item.SubItems[2].Text = AssetPath.GetDirectoryName(file.AssetFileName);
				}

				// Tag always keeps the full asset name, even when the row text shows only the file
				// name.
				item.Tag = file.AssetFileName;
			}
			
			assetListView.Items.AddRange(list);
			if (assetListView.SmallImageList != null)
			{
				// The image width is shrunk to 1 pixel, keeping its height, and then the image
				// list is detached from the view.
				assetListView.SmallImageList.ImageSize = new System.Drawing.Size(1, assetListView.SmallImageList.ImageSize.Height);
				assetListView.SmallImageList = null;
			}

			assetListView.EndUpdateRefresh(false);
			// Columns are fitted after EndUpdateRefresh so that their widths reflect the new
			// texts.
			FitColumns();
			IsLoading = false;
		}

		/// <summary>
		/// Init list view.
		/// </summary>
		protected override void InitListView()
		{
			assetListView = new AssetListView(Plugin, ParentFile);
			// The typed reference gives access to CurrentMaxFile and SetCurrentMaxFile, which Init
			// uses.
			assetList = (AssetListView)assetListView;
			columnHeaderOldName = new ListViewColumn(assetListView);
			columnHeaderNewName = new ListViewColumn(assetListView);
			columnHeaderStatus = new ListViewColumn(assetListView);
			columnHeaderPath = new ListViewColumn(assetListView);
			columnHeaderOldName.ColumnType = ListColumnType.File;
			columnHeaderOldName.Text = Resources.Renamer_ColumnOldName;
			columnHeaderOldName.Width = 143;
			columnHeaderNewName.ColumnType = ListColumnType.File;
			columnHeaderNewName.Text = Resources.Renamer_ColumnNewName;
			columnHeaderNewName.Width = 182;
			columnHeaderStatus.ColumnType = ListColumnType.Status;
			columnHeaderStatus.DisplayIndex = 2;
			columnHeaderStatus.Text = Resources.Renamer_ColumnStatus;
			columnHeaderStatus.Width = 103;
			columnHeaderPath.ColumnType = ListColumnType.Path;
			columnHeaderPath.Text = Resources.Renamer_ColumnPath;
			columnHeaderPath.Width = 308;
			// The columns are added as old name, new name, path, status. Init removes the path
			// column when paths are not ignored and reinserts it at index 2 otherwise.
			assetListView.Columns.AddRange(new[] { columnHeaderOldName, columnHeaderNewName, columnHeaderPath, columnHeaderStatus });
			assetListView.Dock = DockStyle.Fill;
			assetListView.FullRowSelect = true;
			assetListView.AllowDrop = false;
			assetListView.SelectByKeyBoard = true;
			assetListView.HideSelection = false;
			assetListView.UseCompatibleStateImageBehavior = false;
			assetListView.GridLines = true;
			assetListView.Location = new System.Drawing.Point(0, 119);
			assetListView.Name = "listView1";
			assetListView.Size = new System.Drawing.Size(761, 194);
			assetListView.TabIndex = 2;
			assetListView.UseCompatibleStateImageBehavior = false;
			assetListView.View = ListViewType.Details;
			panelListView.Controls.Add(assetListView);
		}
	}
}
