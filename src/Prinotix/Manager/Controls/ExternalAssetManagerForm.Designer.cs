using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Resources;

namespace Prinotix.Manager.Controls;
using NameMapping = Prinotix.IO.Shell.NameMapping;
using Prinotix.Manager.Localization.Properties;

using Resources = Prinotix.Manager.Localization.Properties.Resources;
using Settings = Prinotix.Manager.ExternalAsset.Configuration.Settings;
using AssetFile = Prinotix.Manager.Assets.AssetFile;

public sealed partial class ExternalAssetManagerForm
{
	private System.ComponentModel.IContainer components = null;

	internal CollectPanel collectPanel;

	private Button SetRelativePath;

	private ToolTipAdvanced toolTip1;

	private GroupBox groupBoxCollectSettings;

	private System.Windows.Forms.Panel panelBottomRight;

	private GroupBox groupBoxSeacrhRelink;

	private Label labelAdvancedAssetRenamer;

	private Button buttonStartSeacrhRelink;

	private CheckBox SearchInSubdirs;

	private CheckBox SearchRelink;

	private CheckBox CollectFiles;

	private Button buttonCloseForm;

	private Button buttonApply;
	private System.Windows.Forms.Panel panelBottom;

	private System.Windows.Forms.Panel panelList;

	private System.Windows.Forms.Panel panelTop;

	internal CheckBox checkBoxOkStatus;

	internal CheckBox checkBoxFoundStatus;

	internal CheckBox checkBoxMissingStatus;

	private ToolStripEx toolsStrip;

	internal Label labelSearchDirsFilter;

	private Label linkLabelSort;

	private StatusStripEx statusStripEx1;

	private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;

	private System.Windows.Forms.ToolStripStatusLabel toolSearchCancel;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.SetRelativePath = new Prinotix.Forms.Button();
		this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
		this.labelSearchDirsFilter = new Prinotix.Forms.Label();
		this.linkLabelSort = new Prinotix.Forms.Label();
		this.toolsStrip = new Prinotix.Forms.ToolStripEx();
		this.groupBoxCollectSettings = new Prinotix.Forms.GroupBox();
		this.panelBottomRight = new System.Windows.Forms.Panel();
		this.groupBoxSeacrhRelink = new Prinotix.Forms.GroupBox();
		this.labelAdvancedAssetRenamer = new Prinotix.Forms.Label();
		this.buttonStartSeacrhRelink = new Prinotix.Forms.Button();
		this.SearchInSubdirs = new Prinotix.Forms.CheckBox();
		this.SearchRelink = new Prinotix.Forms.CheckBox();
		this.CollectFiles = new Prinotix.Forms.CheckBox();
		this.buttonCloseForm = new Prinotix.Forms.Button();
		this.buttonApply = new Prinotix.Forms.Button();
		this.collectPanel = new Prinotix.Manager.Controls.CollectPanel();
		this.panelBottom = new System.Windows.Forms.Panel();
		this.panelList = new System.Windows.Forms.Panel();
		this.statusStripEx1 = new Prinotix.Forms.StatusStripEx();
		this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
		this.toolSearchCancel = new System.Windows.Forms.ToolStripStatusLabel();
		this.panelTop = new System.Windows.Forms.Panel();
		this.checkBoxOkStatus = new Prinotix.Forms.CheckBox();
		this.checkBoxFoundStatus = new Prinotix.Forms.CheckBox();
		this.checkBoxMissingStatus = new Prinotix.Forms.CheckBox();
		this.groupBoxCollectSettings.SuspendLayout();
		this.panelBottomRight.SuspendLayout();
		this.groupBoxSeacrhRelink.SuspendLayout();
		this.panelBottom.SuspendLayout();
		this.statusStripEx1.SuspendLayout();
		this.panelTop.SuspendLayout();
		base.SuspendLayout();
		this.HeaderPanel.Location = new System.Drawing.Point(3, 3);
		this.HeaderPanel.Size = new System.Drawing.Size(822, 0);
		this.SetRelativePath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		this.SetRelativePath.Location = new System.Drawing.Point(350, 0);
		this.SetRelativePath.Name = "SetRelativePath";
		this.SetRelativePath.Size = new System.Drawing.Size(20, 20);
		this.SetRelativePath.TabIndex = 5;
		this.SetRelativePath.Text = "R";
		this.toolTip1.SetToolTip(this.SetRelativePath, "Set relative paths");
		this.SetRelativePath.UseMnemonic = false;
		this.labelSearchDirsFilter.AutoSize = true;
		this.labelSearchDirsFilter.Cursor = System.Windows.Forms.Cursors.Hand;
		this.labelSearchDirsFilter.Location = new System.Drawing.Point(145, 20);
		this.labelSearchDirsFilter.Name = "labelSearchDirsFilter";
		this.labelSearchDirsFilter.Size = new System.Drawing.Size(45, 13);
		this.labelSearchDirsFilter.TabIndex = 15;
		this.labelSearchDirsFilter.TabStop = true;
		this.labelSearchDirsFilter.Text = "Exclude";
		this.toolTip1.SetToolTip(this.labelSearchDirsFilter, "Exclude from collecting operation");
		this.labelSearchDirsFilter.Underline = true;
		this.labelSearchDirsFilter.UnderlineOffset = -0.5f;
		this.linkLabelSort.AutoSize = true;
		this.linkLabelSort.Cursor = System.Windows.Forms.Cursors.Hand;
		this.linkLabelSort.Location = new System.Drawing.Point(193, 20);
		this.linkLabelSort.Name = "linkLabelSort";
		this.linkLabelSort.Size = new System.Drawing.Size(67, 13);
		this.linkLabelSort.TabIndex = 14;
		this.linkLabelSort.TabStop = true;
		this.linkLabelSort.Text = "Sort Settings";
		this.toolTip1.SetToolTip(this.linkLabelSort, "Adjust sorting preferences to better organize your assets");
		this.linkLabelSort.Underline = true;
		this.linkLabelSort.UnderlineOffset = -0.5f;
		this.toolsStrip.CanOverflow = false;
		this.toolsStrip.Dock = System.Windows.Forms.DockStyle.Right;
		this.toolsStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		this.toolsStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
		this.toolsStrip.Location = new System.Drawing.Point(720, 0);
		this.toolsStrip.Name = "toolsStrip";
		this.toolsStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
		this.toolsStrip.Size = new System.Drawing.Size(102, 32);
		this.toolsStrip.TabIndex = 0;
		this.groupBoxCollectSettings.Controls.Add(this.panelBottomRight);
		this.groupBoxCollectSettings.Controls.Add(this.collectPanel);
		this.groupBoxCollectSettings.Dock = System.Windows.Forms.DockStyle.Fill;
		this.groupBoxCollectSettings.ForeColor = System.Drawing.SystemColors.ControlText;
		this.groupBoxCollectSettings.Location = new System.Drawing.Point(1, 1);
		this.groupBoxCollectSettings.Name = "groupBoxCollectSettings";
		this.groupBoxCollectSettings.Size = new System.Drawing.Size(820, 178);
		this.groupBoxCollectSettings.TabIndex = 0;
		this.groupBoxCollectSettings.TabStop = false;
		this.panelBottomRight.Controls.Add(this.groupBoxSeacrhRelink);
		this.panelBottomRight.Controls.Add(this.buttonCloseForm);
		this.panelBottomRight.Controls.Add(this.buttonApply);
		this.panelBottomRight.Dock = System.Windows.Forms.DockStyle.Fill;
		this.panelBottomRight.Location = new System.Drawing.Point(472, 16);
		this.panelBottomRight.Name = "panelBottomRight";
		this.panelBottomRight.Size = new System.Drawing.Size(345, 159);
		this.panelBottomRight.TabIndex = 6;
		this.groupBoxSeacrhRelink.Controls.Add(this.labelAdvancedAssetRenamer);
		this.groupBoxSeacrhRelink.Controls.Add(this.labelSearchDirsFilter);
		this.groupBoxSeacrhRelink.Controls.Add(this.linkLabelSort);
		this.groupBoxSeacrhRelink.Controls.Add(this.buttonStartSeacrhRelink);
		this.groupBoxSeacrhRelink.Controls.Add(this.SearchInSubdirs);
		this.groupBoxSeacrhRelink.Controls.Add(this.SearchRelink);
		this.groupBoxSeacrhRelink.Controls.Add(this.CollectFiles);
		this.groupBoxSeacrhRelink.Location = new System.Drawing.Point(6, 0);
		this.groupBoxSeacrhRelink.Name = "groupBoxSeacrhRelink";
		this.groupBoxSeacrhRelink.Size = new System.Drawing.Size(320, 121);
		this.groupBoxSeacrhRelink.TabIndex = 6;
		this.groupBoxSeacrhRelink.TabStop = false;
		this.groupBoxSeacrhRelink.Text = "Search&Relink:";
		this.labelAdvancedAssetRenamer.AutoSize = true;
		this.labelAdvancedAssetRenamer.Cursor = System.Windows.Forms.Cursors.Hand;
		this.labelAdvancedAssetRenamer.Location = new System.Drawing.Point(160, 44);
		this.labelAdvancedAssetRenamer.Name = "labelAdvancedAssetRenamer";
		this.labelAdvancedAssetRenamer.Size = new System.Drawing.Size(131, 13);
		this.labelAdvancedAssetRenamer.TabIndex = 16;
		this.labelAdvancedAssetRenamer.TabStop = true;
		this.labelAdvancedAssetRenamer.Text = "Advanced Asset Renamer";
		this.labelAdvancedAssetRenamer.Underline = true;
		this.labelAdvancedAssetRenamer.UnderlineOffset = -0.5f;
		this.labelAdvancedAssetRenamer.Click += new System.EventHandler(labelAdvancedAssetRenamer_Click);
		this.buttonStartSeacrhRelink.Enabled = false;
		this.buttonStartSeacrhRelink.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
		this.buttonStartSeacrhRelink.Location = new System.Drawing.Point(6, 87);
		this.buttonStartSeacrhRelink.Name = "buttonStartSeacrhRelink";
		this.buttonStartSeacrhRelink.Size = new System.Drawing.Size(308, 25);
		this.buttonStartSeacrhRelink.TabIndex = 6;
		this.buttonStartSeacrhRelink.Text = "Start";
		this.buttonStartSeacrhRelink.UseMnemonic = false;
		this.buttonStartSeacrhRelink.UseVisualStyleBackColor = true;
		this.SearchInSubdirs.AutoSize = true;
		this.SearchInSubdirs.Location = new System.Drawing.Point(6, 64);
		this.SearchInSubdirs.Name = "SearchInSubdirs";
		this.SearchInSubdirs.Size = new System.Drawing.Size(135, 18);
		this.SearchInSubdirs.TabIndex = 3;
		this.SearchInSubdirs.Text = "Recursive subfolders...";
		this.SearchRelink.AutoSize = true;
		this.SearchRelink.Location = new System.Drawing.Point(6, 41);
		this.SearchRelink.Name = "SearchRelink";
		this.SearchRelink.Size = new System.Drawing.Size(105, 18);
		this.SearchRelink.TabIndex = 2;
		this.SearchRelink.Text = "Search&Relink...";
		this.SearchRelink.UseMnemonic = false;
		this.CollectFiles.AutoSize = true;
		this.CollectFiles.Location = new System.Drawing.Point(6, 17);
		this.CollectFiles.Name = "CollectFiles";
		this.CollectFiles.Size = new System.Drawing.Size(88, 18);
		this.CollectFiles.TabIndex = 1;
		this.CollectFiles.Text = "Collect files...";
		this.buttonCloseForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.buttonCloseForm.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
		this.buttonCloseForm.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
		this.buttonCloseForm.Location = new System.Drawing.Point(6, 126);
		this.buttonCloseForm.Name = "buttonCloseForm";
		this.buttonCloseForm.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.buttonCloseForm.Size = new System.Drawing.Size(158, 25);
		this.buttonCloseForm.TabIndex = 5;
		this.buttonCloseForm.Text = "Discard Changes & Close";
		this.buttonCloseForm.UseMnemonic = false;
		this.buttonCloseForm.UseVisualStyleBackColor = true;
		this.buttonApply.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
		this.buttonApply.Location = new System.Drawing.Point(168, 126);
		this.buttonApply.Name = "buttonApply";
		this.buttonApply.Size = new System.Drawing.Size(158, 25);
		this.buttonApply.TabIndex = 4;
		this.buttonApply.Text = "Apply Changes & Close";
		this.buttonApply.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		this.buttonApply.UseMnemonic = false;
		this.buttonApply.UseVisualStyleBackColor = true;
		this.collectPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.collectPanel.Dock = System.Windows.Forms.DockStyle.Left;
		this.collectPanel.Location = new System.Drawing.Point(3, 16);
		this.collectPanel.Name = "collectPanel";
		this.collectPanel.Padding = new System.Windows.Forms.Padding(2, 4, 2, 6);
		this.collectPanel.Size = new System.Drawing.Size(584, 159);
		this.collectPanel.TabIndex = 4;
		this.panelBottom.Controls.Add(this.groupBoxCollectSettings);
		this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.panelBottom.Location = new System.Drawing.Point(3, 294);
		this.panelBottom.Name = "panelBottom";
		this.panelBottom.Padding = new System.Windows.Forms.Padding(1);
		this.panelBottom.Size = new System.Drawing.Size(822, 180);
		this.panelBottom.TabIndex = 5;
		this.panelList.Dock = System.Windows.Forms.DockStyle.Fill;
		this.panelList.Location = new System.Drawing.Point(3, 35);
		this.panelList.Name = "panelList";
		this.panelList.Size = new System.Drawing.Size(822, 259);
		this.panelList.TabIndex = 6;
		this.statusStripEx1.AutoSize = false;
		this.statusStripEx1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
		{
			this.toolStripProgressBar,
			this.toolSearchCancel
		});
		this.statusStripEx1.Location = new System.Drawing.Point(3, 474);
		this.statusStripEx1.Name = "statusStripEx1";
		this.statusStripEx1.Size = new System.Drawing.Size(822, 26);
		this.statusStripEx1.TabIndex = 0;
		this.statusStripEx1.Text = "statusStripEx1";
		this.toolStripProgressBar.AutoSize = false;
		this.toolStripProgressBar.MarqueeAnimationSpeed = 30;
		this.toolStripProgressBar.Name = "toolStripProgressBar";
		this.toolStripProgressBar.Size = new System.Drawing.Size(400, 20);
		this.toolStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
		this.toolStripProgressBar.Visible = false;
		this.toolSearchCancel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		this.toolSearchCancel.BorderSides = (System.Windows.Forms.ToolStripStatusLabelBorderSides.Top | System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom);
		this.toolSearchCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		this.toolSearchCancel.Name = "toolSearchCancel";
		this.toolSearchCancel.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
		this.toolSearchCancel.Size = new System.Drawing.Size(55, 21);
		this.toolSearchCancel.Text = "Cancel";
		this.toolSearchCancel.Visible = false;
		this.toolSearchCancel.Click += new System.EventHandler(toolStripStatusCancel_Click);
		this.panelTop.Controls.Add(this.toolsStrip);
		this.panelTop.Controls.Add(this.checkBoxOkStatus);
		this.panelTop.Controls.Add(this.checkBoxFoundStatus);
		this.panelTop.Controls.Add(this.checkBoxMissingStatus);
		this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
		this.panelTop.Location = new System.Drawing.Point(3, 3);
		this.panelTop.Name = "panelTop";
		this.panelTop.Size = new System.Drawing.Size(822, 32);
		this.panelTop.TabIndex = 0;
		this.checkBoxOkStatus.AutoSize = true;
		this.checkBoxOkStatus.Checked = true;
		this.checkBoxOkStatus.CheckState = System.Windows.Forms.CheckState.Checked;
		this.checkBoxOkStatus.Dock = System.Windows.Forms.DockStyle.Left;
		this.checkBoxOkStatus.Location = new System.Drawing.Point(180, 0);
		this.checkBoxOkStatus.Name = "checkBoxOkStatus";
		this.checkBoxOkStatus.Size = new System.Drawing.Size(38, 32);
		this.checkBoxOkStatus.TabIndex = 4;
		this.checkBoxOkStatus.Text = "Ok:";
		this.checkBoxFoundStatus.AutoSize = true;
		this.checkBoxFoundStatus.Checked = true;
		this.checkBoxFoundStatus.CheckState = System.Windows.Forms.CheckState.Checked;
		this.checkBoxFoundStatus.Dock = System.Windows.Forms.DockStyle.Left;
		this.checkBoxFoundStatus.Location = new System.Drawing.Point(90, 0);
		this.checkBoxFoundStatus.MinimumSize = new System.Drawing.Size(90, 0);
		this.checkBoxFoundStatus.Name = "checkBoxFoundStatus";
		this.checkBoxFoundStatus.Size = new System.Drawing.Size(90, 32);
		this.checkBoxFoundStatus.TabIndex = 3;
		this.checkBoxFoundStatus.Text = "Found:";
		this.checkBoxMissingStatus.AutoSize = true;
		this.checkBoxMissingStatus.Checked = true;
		this.checkBoxMissingStatus.CheckState = System.Windows.Forms.CheckState.Checked;
		this.checkBoxMissingStatus.Dock = System.Windows.Forms.DockStyle.Left;
		this.checkBoxMissingStatus.Location = new System.Drawing.Point(0, 0);
		this.checkBoxMissingStatus.MinimumSize = new System.Drawing.Size(90, 0);
		this.checkBoxMissingStatus.Name = "checkBoxMissingStatus";
		this.checkBoxMissingStatus.Size = new System.Drawing.Size(90, 32);
		this.checkBoxMissingStatus.TabIndex = 2;
		this.checkBoxMissingStatus.Text = "Missing:";
		base.AcceptButton = this.buttonApply;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.buttonCloseForm;
		base.ClientSize = new System.Drawing.Size(940, 500);
		base.Controls.Add(this.panelList);
		base.Controls.Add(this.panelTop);
		base.Controls.Add(this.panelBottom);
		base.Controls.Add(this.statusStripEx1);
		base.MinimizeBox = false;
		base.MinimumSize = new System.Drawing.Size(940, 500);
		base.Name = "ExternalAssetManagerForm";
		base.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "AssignPathExplorer";
		base.Controls.SetChildIndex(this.statusStripEx1, 0);
		base.Controls.SetChildIndex(this.HeaderPanel, 0);
		base.Controls.SetChildIndex(this.panelBottom, 0);
		base.Controls.SetChildIndex(this.panelTop, 0);
		base.Controls.SetChildIndex(this.panelList, 0);
		this.groupBoxCollectSettings.ResumeLayout(false);
		this.panelBottomRight.ResumeLayout(false);
		this.groupBoxSeacrhRelink.ResumeLayout(false);
		this.groupBoxSeacrhRelink.PerformLayout();
		this.panelBottom.ResumeLayout(false);
		this.statusStripEx1.ResumeLayout(false);
		this.statusStripEx1.PerformLayout();
		this.panelTop.ResumeLayout(false);
		this.panelTop.PerformLayout();
		base.ResumeLayout(false);
	}

	private ToolStripSplitButtonEx MakeViewStyleButton()
	{
		if (_viewStyleButton != null)
		{
			return _viewStyleButton;
		}
		System.Windows.Forms.ToolStripMenuItem detailsItem = new System.Windows.Forms.ToolStripMenuItem();
		System.Windows.Forms.ToolStripMenuItem thumbnailsDetailsItem = new System.Windows.Forms.ToolStripMenuItem();
		_viewStyleButtons = new System.Windows.Forms.ToolStripItem[] { detailsItem, thumbnailsDetailsItem };
		detailsItem.CheckOnClick = false;
		detailsItem.Image = ImageResources.view_details;
		detailsItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		detailsItem.Name = "DetailsButton";
		detailsItem.ShortcutKeys = System.Windows.Forms.Keys.F10;
		detailsItem.Size = new System.Drawing.Size(212, 28);
		detailsItem.Text = Resources.InitCommonControls_Details;
		detailsItem.Tag = ListViewType.Details;
		thumbnailsDetailsItem.CheckOnClick = false;
		thumbnailsDetailsItem.Image = ImageResources.view_details_thumb;
		thumbnailsDetailsItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		thumbnailsDetailsItem.Name = "ThumbnailsDetailsButton";
		thumbnailsDetailsItem.ShortcutKeys = System.Windows.Forms.Keys.F11;
		thumbnailsDetailsItem.Size = new System.Drawing.Size(212, 28);
		thumbnailsDetailsItem.Text = Resources.InitCommonControls_ThumbnailsDetails;
		thumbnailsDetailsItem.Tag = ListViewType.ThumbnailsDetails;
		ToolStripSplitButtonEx toolStripSplitButtonEx = new ToolStripSplitButtonEx
		{
			DefaultItem = _viewStyleButtons.First((System.Windows.Forms.ToolStripItem item) => item.Tag.Equals(assetListView.View)),
			DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image,
			ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None,
			ImageTransparentColor = System.Drawing.Color.Magenta,
			Name = "ViewStyle",
			Size = new System.Drawing.Size(37, 28),
			Margin = new System.Windows.Forms.Padding(4, 2, 1, 2),
			Text = "Change View",
			Alignment = System.Windows.Forms.ToolStripItemAlignment.Right
		};
		toolStripSplitButtonEx.Image = toolStripSplitButtonEx.DefaultItem.Image;
		toolStripSplitButtonEx.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { detailsItem, thumbnailsDetailsItem });
		toolTip1.SetToolTip(toolStripSplitButtonEx);
		toolStripSplitButtonEx.ButtonClick += ViewStyle_Click;
		toolStripSplitButtonEx.DropDownItemClicked += ViewItemItemClicked;
		toolStripSplitButtonEx.DropDownOpening += ViewStyle_DropDownOpening;
		return toolStripSplitButtonEx;
	}

	private void ViewItemItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
	{
		assetListView.BeginUpdate();
		assetListView.View = (ListViewType)e.ClickedItem.Tag;
		assetListView.EndUpdate();
		assetListView.FitColumns();
		assetListView.Select();
		assetListView.Refresh();
		ViewStyleButton.DefaultItem = e.ClickedItem;
		ViewStyleButton.Image = e.ClickedItem.Image;
		Settings.Interface[_assetType].ViewType = assetListView.View;
	}

	private void ViewStyle_Click(object sender, EventArgs e)
	{
		ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
		int defaultIndex = ViewStyleButton.DropDownItems.IndexOf(ViewStyleButton.DefaultItem);
		int index = ((defaultIndex != ViewStyleButton.DropDownItems.Count - 1) ? (defaultIndex + 1) : 0);
		ViewStyleButton.DropDownItems[index].PerformClick();
	}

	private void ViewStyle_DropDownOpening(object sender, EventArgs e)
	{
		ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
	}

	private System.Windows.Forms.ToolStripSplitButton ViewStyleButton
	{
		get
		{
			if (_viewStyleButton == null)
			{
				_viewStyleButton = MakeViewStyleButton();
			}
			return _viewStyleButton;
		}
	}

	private System.Windows.Forms.ToolStripItem[] ViewStyleButtons
	{
		get
		{
			if (_viewStyleButtons == null)
			{
				_viewStyleButton = MakeViewStyleButton();
			}
			return _viewStyleButtons;
		}
	}

	private void InitListView()
	{
		assetListView = new AssetListView(CommonProperties.Plugin, ParentFile);
		panelList.Controls.Add(assetListView);
		assetListView.AllowDrop = false;
		assetListView.SelectByKeyBoard = true;
		assetListView.Dock = System.Windows.Forms.DockStyle.Fill;
		assetListView.AssetCategory = AssetCategory.AssetTracking;
		assetListView.FullRowSelect = true;
		assetListView.GridLines = true;
		assetListView.HideSelection = false;
		assetListView.Location = new System.Drawing.Point(0, 28);
		assetListView.Name = "AssetFilesList";
		assetListView.ScenesListView = null;
		assetListView.ShowItemToolTips = true;
		assetListView.Size = new System.Drawing.Size(783, 200);
		assetListView.TabIndex = 0;
		assetListView.TileSize = new System.Drawing.Size(260, 267);
		assetListView.UseCompatibleStateImageBehavior = false;
		ListViewColumn nameColumn = new ListViewColumn(assetListView);
		ListViewColumn pathColumn = new ListViewColumn(assetListView);
		ListViewColumn statusColumn = new ListViewColumn(assetListView);
		ListViewColumn sizeColumn = new ListViewColumn(assetListView);
		nameColumn.ColumnType = Prinotix.Forms.ListColumnType.Name;
		nameColumn.Text = Resources.Common_Name;
		nameColumn.Width = 150;
		pathColumn.ColumnType = Prinotix.Forms.ListColumnType.AssetPath;
		pathColumn.Width = 150;
		statusColumn.ColumnType = Prinotix.Forms.ListColumnType.AssetLocationType;
		statusColumn.Text = Resources.Renamer_ColumnStatus;
		statusColumn.Width = 50;
		sizeColumn.ColumnType = Prinotix.Forms.ListColumnType.Size;
		sizeColumn.Width = 60;
		assetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { nameColumn, pathColumn, sizeColumn, statusColumn });
		int imageSize = 128;
		assetListView.ImageSize = imageSize;
		if (!Settings.Interface.ContainsKey(_assetType))
		{
			Settings.Interface[_assetType] = new Settings.InterfaceClass();
		}
		assetListView.View = Settings.Interface[_assetType].ViewType;
		Controls.ManagerContextMenu.AssignPathExplorerMenu assignPathExplorerMenu = new Controls.ManagerContextMenu.AssignPathExplorerMenu();
		InitMenu(assignPathExplorerMenu, assetListView);
		assetListView.OnFilterItems -= AssetListView_OnFilterItems;
		assetListView.OnFilterItems += AssetListView_OnFilterItems;
		assetListView.ColumnClick += ListViewColumnClick;
		assetListView.KeyUp += ControlKeyUp;
		assetListView.ItemMouseHover += ListView_ItemMouseHover;
	}

	private void ControlKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (assetListView.LabelEdit)
		{
			return;
		}
		switch (e.KeyCode)
		{
		case System.Windows.Forms.Keys.A:
			if (e.Control)
			{
				assetListView.SelectAllItems();
				return;
			}
			break;
		case System.Windows.Forms.Keys.I:
			if (e.Control)
			{
				assetListView.BeginUpdateRefresh();
				System.Collections.Generic.List<int> selectedIndices = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<int>(assetListView.SelectedIndices));
				System.Collections.Generic.HashSet<int> exceptIndices = new System.Collections.Generic.HashSet<int>(selectedIndices);
				selectedIndices.Clear();
				assetListView.SelectedIndices.Clear();
				for (int i = 0; i < assetListView.Items.Count; i++)
				{
					if (!exceptIndices.Contains(i))
					{
						Prinotix.Forms.NativeMethods.SetItemState(assetListView.Handle, i, 2u, 2u);
					}
				}
				exceptIndices.Clear();
				assetListView.EndUpdateRefresh();
				return;
			}
			break;
		case System.Windows.Forms.Keys.Space:
			if (assetListView.SelectedIndices.Count != 1)
			{
				return;
			}
			new ViewImage3dMax(assetListView.Plugin, assetListView).Execute();
			return;
		}
		bool handled = false;
		foreach (object menuItem in assetListView.ContextMenuStrip.Items)
		{
			if (menuItem is System.Windows.Forms.ToolStripItem toolStripItem && toolStripItem is ToolStripMenuItemWithCommand toolStripMenuItemWithCommand && e.KeyData == toolStripMenuItemWithCommand.ShortcutKeys)
			{
				toolStripMenuItemWithCommand.Command.Execute();
				e.Handled = true;
				handled = true;
				break;
			}
		}
		if (handled)
		{
			return;
		}
		switch (e.KeyData)
		{
		case System.Windows.Forms.Keys.Oemplus:
		case System.Windows.Forms.Keys.Add:
			if (assetListView.View != ListViewType.Details)
			{
				e.Handled = true;
				assetListView.ImageSize += 10;
			}
			return;
		}
		if (e.KeyData != System.Windows.Forms.Keys.OemMinus && e.KeyData != System.Windows.Forms.Keys.Subtract)
		{
			return;
		}
		if (assetListView.View != ListViewType.Details)
		{
			e.Handled = true;
			assetListView.ImageSize -= 10;
		}
	}

	private void ListView_ItemMouseHover(object sender, System.Windows.Forms.ListViewItemMouseHoverEventArgs e)
	{
		if (!string.IsNullOrWhiteSpace(e.Item.ToolTipText))
		{
			return;
		}
		string toolTip = ItemDescription.GetTooltip(e.Item as ListItemBase);
		if (sender is ShellListView shellListView && (shellListView.CurrentNode == null || shellListView.CurrentNode is Favorites))
		{
			toolTip = AssetPath.GetDirectoryName(e.Item.Name) + "\n" + toolTip;
		}
		e.Item.ToolTipText = toolTip;
	}

	private void InitMenu(Controls.ManagerContextMenu.AssignPathExplorerMenu menu, System.Windows.Forms.Control parent)
	{
		menu.AddMenuCommands(CommonProperties.Plugin, parent);
		if (base.UseDarkTheme)
		{
			menu.Menu.Renderer = Prinotix.Forms.VisualStyles.ColorTheme.GetToolStripRenderer();
			menu.Menu.BackColor = BackColor;
			menu.Menu.ForeColor = ForeColor;
		}
		menu.excludeToolStripMenuItem.Visible = _assetType == AssetCategory.Project;
		menu.ExcludeItemClicked += Menu_ExcludeItemClicked;
	}

	private void Menu_ExcludeItemClicked(object sender, EventArgs e)
	{
		_assetFiles = null;
		List<AssetListItem> selectedItems = assetListView.SelectedItems.Cast<AssetListItem>().ToList();
		List<AssetListItem> protectedItems = selectedItems.Where((AssetListItem item) => _pendingMoves.IsUnreverted(item)).ToList();
		if (protectedItems.Count > 0)
		{
			selectedItems.RemoveAll((AssetListItem item) => protectedItems.Contains(item));
			Logging.Instance.Info($"[ManageAssets] exclude blocked for {protectedItems.Count} item(s): file already renamed on drive");
			System.Windows.Forms.MessageBox.Show(this, Resources.ExternalAssetManagerForm_ExcludeBlocked, Resources.InitExternalAssetManager_ApplyOrDiscardCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		}
		assetItemsRelation.RemoveAll((AssetItemsInfo item) => selectedItems.Contains(item.Item));
		foreach (AssetListItem item in selectedItems)
		{
			_pendingMoves.Remove(item);
			assetListView.Remove(item);
			assetListView.CurrentMaxFile.DependentFiles.Remove(item.AssetFile);
		}
	}

	private void Status_CheckedChanged(object sender, EventArgs e)
	{
		assetListView.FilterItems();
		if (!(sender is System.Windows.Forms.CheckBox { Tag: Status status } checkBox))
		{
			return;
		}
		if (!Settings.Interface.ContainsKey(_assetType))
		{
			Settings.Interface[_assetType] = new Settings.InterfaceClass();
		}
		Settings.Interface[_assetType].StatusFilter.AddUnique(status, checkBox.Checked, true);
	}

	private void AssignPathExplorer_SizeChanged(object sender, EventArgs e)
	{
		assetListView.FitColumns();
	}

	private void ListViewColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
	{
		if (!(assetListView.Columns[e.Column] is ListViewColumn column))
		{
			return;
		}
		System.Windows.Forms.SortOrder order;
		if (assetListView.SortColumn != null && assetListView.SortColumn == column)
		{
			order = ((assetListView.Sorting != System.Windows.Forms.SortOrder.Descending) ? System.Windows.Forms.SortOrder.Descending : System.Windows.Forms.SortOrder.Ascending);
		}
		else
		{
			order = assetListView.Sorting;
		}
		if (order == System.Windows.Forms.SortOrder.None)
		{
			order = System.Windows.Forms.SortOrder.Ascending;
		}
		assetListView.SortByColumn(column, order);
	}

	private void FillListView()
	{
		List<AssetFile> dependentFiles = new List<AssetFile>(usedFiles.Count);
		foreach (AssetItem usedFile in usedFiles)
		{
			dependentFiles.Add(new AssetFile(usedFile.AssetFileName, usedFile.ResolvedFile, usedFile.FileStatus, assetListView.CurrentMaxFile));
		}
		assetListView.CurrentMaxFile.DependentFiles.AddRange(dependentFiles.ToArray());
		assetListView.SetCurrentMaxFile(assetListView.CurrentMaxFile);
		ListItemBase[] items = assetListView.GetAllItems(onlyVisible: false).ToList().ToArray();
		for (int index = 0; index < items.Length; index++)
		{
			assetItemsRelation.Add(new AssetItemsInfo(items[index], (items[index] as AssetListItem).AssetFile.AssetFileName, index));
		}
		assetListView.Items.AddRange(items);
		assetListView.FilterItems();
		UpdateCheckBoxes(filter: false);
		assetListView.FitColumns();
		Logging.Instance.Info("Asset Manager. Total items: " + assetListView.GetAllItems(onlyVisible: false).Count().ToString() + " Relation items: " + assetItemsRelation.Count.ToString());
	}

	private void AssetListView_OnFilterItems(object sender, FilterItemsEventArgs e)
	{
		assetListView.BeginUpdate();
		AssetListItemResolvedEqualityComparer comparer = new AssetListItemResolvedEqualityComparer();
		HashSet<AssetListItem> hashSet = new HashSet<AssetListItem>(comparer);
		List<Status> checkedStatuses = new CheckBox[3] { checkBoxMissingStatus, checkBoxFoundStatus, checkBoxOkStatus }.Where((CheckBox itm) => itm.Checked).Select((CheckBox item) => (Status)item.Tag)
			.ToList();
		List<ListItemBase> duplicates = new List<ListItemBase>();
		foreach (ListItemBase listItem in e.Items)
		{
			AssetListItem assetItem = (AssetListItem)listItem;
			if (!checkedStatuses.Contains(assetItem.AssetFile.FileStatus) || string.IsNullOrWhiteSpace(assetItem.AssetFile.AssetFileName))
			{
				continue;
			}
			if (!hashSet.Add(assetItem))
			{
				assetListView.CurrentMaxFile.DependentFiles.Remove(assetItem.AssetFile);
				int relationIndex = assetItemsRelation.FindIndex((AssetItemsInfo item) => item.Item == assetItem);
				if (relationIndex >= 0)
				{
					int index = assetItemsRelation[relationIndex].Index;
					AssetListItem item = hashSet.First((AssetListItem itm) => comparer.Equals(itm, assetItem));
					assetItemsRelation[relationIndex] = new AssetItemsInfo(item, item.AssetFile.AssetFileName, index);
				}
				duplicates.AddUnique(assetItem);
			}
			else
			{
				e.IsChanged = true;
			}
		}
		foreach (ListItemBase duplicate in duplicates)
		{
			if (duplicate is AssetListItem pending)
			{
				_pendingMoves.Remove(pending);
			}
			duplicate.Remove();
		}
		UpdateCheckBoxes(filter: false);
		e.Items = hashSet.Cast<ListItemBase>().ToList();
		assetListView.EndUpdate();
	}

	private void AssignPathExplorer_Load(object sender, EventArgs e)
	{
		if (!Settings.Interface.ContainsKey(_assetType))
		{
			Settings.Interface[_assetType] = new Settings.InterfaceClass();
		}
		base.Size = Settings.Interface[_assetType].FormSize;
		SizeChanged += AssignPathExplorer_SizeChanged;
		checkBoxOkStatus.Tag = Status.Ok;
		checkBoxFoundStatus.Tag = Status.Found;
		checkBoxMissingStatus.Tag = Status.Missing;
		checkBoxOkStatus.Checked = Settings.Interface[_assetType].StatusFilter[Status.Ok];
		checkBoxFoundStatus.Checked = Settings.Interface[_assetType].StatusFilter[Status.Found];
		checkBoxMissingStatus.Checked = Settings.Interface[_assetType].StatusFilter[Status.Missing];
		checkBoxMissingStatus.CheckedChanged += Status_CheckedChanged;
		checkBoxFoundStatus.CheckedChanged += Status_CheckedChanged;
		checkBoxOkStatus.CheckedChanged += Status_CheckedChanged;
		InitListView();
		FillListView();
		assetListView.AfterLabelEdit += AssetListView_AfterLabelEdit;
		assetListView.CurrentMaxFile.BeforePathChanged += CurrentMaxFile_BeforePathChanged;
		assetListView.CurrentMaxFile.AssetPathChanged += CurrentMaxFile_AssetPathChanged;
		toolsStrip.Items.Add(ViewStyleButton);
		base.UseDarkTheme = ColorTheme.UseDarkTheme;
		ColorTheme.SetColor(this);
	}

	private void AssignPathExplorer_Shown(object sender, EventArgs e)
	{
		SearchRelink.Checked = Settings.Relink[_assetType].EnableSearchRelink;
		CollectFiles.Checked = Settings.Relink[_assetType].EnableCollect;
		SearchInSubdirs.Checked = Settings.Relink[_assetType].SearchInSubDirs;
		string collectPath = Settings.Relink[_assetType].CollectPath;
		if (string.IsNullOrWhiteSpace(collectPath) || !AssetPath.IsLegalPath(collectPath))
		{
			collectPath = "<FilePath>";
		}
		collectPanel.TextBoxCollectPath.Text = collectPath;
		collectPanel.CollectSubFolder.Text = Settings.Relink[_assetType].CollectSubFolder;
		CollectFiles.CheckedChanged += SettingsChanged;
		SearchRelink.CheckedChanged += SettingsChanged;
		SearchInSubdirs.CheckedChanged += SettingsChanged;
		collectPanel.TextBoxCollectPath.TextChanged += edt_tx_path_TextChanged;
		collectPanel.CollectSubFolder.TextChanged += edt_sub_folder_TextChanged;
		collectPanel.btnSetCollectPath.Click += btn_set_path_Click;
		SetRelativePath.Click += SetRelativePath_Click;
		buttonCloseForm.Click += ButtonCloseClick;
		buttonApply.Click += ButtonApplyClick;
		buttonStartSeacrhRelink.Click += StartSeacrhRelinkClick;
		UpdateCollectPanel();
		assetListView.Select();
		assetListView.OnEndUpdateRefresh += AssetListView_OnEndUpdateRefresh;
	}

	private void AssignPathExplorer_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		if ((searchClass != null && searchClass.IsBusy) || toolStripProgressBar.Visible)
		{
			e.Cancel = true;
			toolSearchCancel.PerformClick();
			return;
		}
		if (_dialogResult != System.Windows.Forms.DialogResult.OK && IsDiscardBlocked())
		{
			e.Cancel = true;
			return;
		}
		base.DialogResult = _dialogResult;
		SaveSettings();
		if (base.DialogResult == System.Windows.Forms.DialogResult.Cancel && (_isUpdated || AssetFiles.Any((NameMapping path) => path.OldPath != path.NewPath)))
		{
			CustomMessageForm customMessageForm = new CustomMessageForm
			{
				Caption = Resources.InitExternalAssetManager_ApplyOrDiscardCaption,
				Message = Resources.InitExternalAssetManager_PathsChangedQuestion
			};
			List<CustomMessageForm.Buttons> list = new List<CustomMessageForm.Buttons>
			{
				new CustomMessageForm.Buttons(Resources.InitExternalAssetManager_DiscardChanges, System.Windows.Forms.DialogResult.Yes),
				new CustomMessageForm.Buttons(Resources.InitExternalAssetManager_ApplyChanges, System.Windows.Forms.DialogResult.No),
				new CustomMessageForm.Buttons(Resources.InitExternalAssetManager_ReturnToDialog, System.Windows.Forms.DialogResult.Cancel)
			};
			customMessageForm.Show(this, list.ToArray());
			System.Windows.Forms.DialogResult dialogResult = (System.Windows.Forms.DialogResult)customMessageForm.DialogResult;
			if (dialogResult == System.Windows.Forms.DialogResult.No)
			{
				base.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			else if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
			{
				e.Cancel = true;
				return;
			}
		}
		if (!e.Cancel && base.DialogResult == System.Windows.Forms.DialogResult.OK && !CommitPendingMoves())
		{
			_dialogResult = System.Windows.Forms.DialogResult.Cancel;
			e.Cancel = true;
		}
		if (!e.Cancel)
		{
			assetListView.OnEndUpdateRefresh -= AssetListView_OnEndUpdateRefresh;
		}
	}

	private bool IsDiscardBlocked()
	{
		if (_pendingMoves.UnrevertedCount <= 0)
		{
			return false;
		}
		Logging.Instance.Info($"[ManageAssets] discard blocked: {_pendingMoves.UnrevertedCount} file(s) stay renamed on drive");
		System.Windows.Forms.MessageBox.Show(this, Resources.ExternalAssetManagerForm_DiscardBlocked, Resources.InitExternalAssetManager_ApplyOrDiscardCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		return true;
	}

	private void ButtonCloseClick(object sender, EventArgs e)
	{
		if (!IsDiscardBlocked())
		{
			SaveSettings();
			_dialogResult = System.Windows.Forms.DialogResult.Cancel;
			FormClosing -= AssignPathExplorer_FormClosing;
			Close();
		}
	}

	private void ButtonApplyClick(object sender, EventArgs e)
	{
		_dialogResult = System.Windows.Forms.DialogResult.OK;
		Close();
	}

	private void StartSeacrhRelinkClick(object sender, EventArgs e)
	{
		StartSearchAndCollect();
		foreach (AssetListItem item in assetListView.GetAllItems(onlyVisible: false).ToArray())
		{
			if (item.AssetFile.FileStatus != Status.Missing)
			{
				if (FileEx.Exists(item.AssetFile.ResolvedFile))
				{
					item.SetShell(item.AssetFile.ResolvedFile);
					continue;
				}
				string assetFileName = item.AssetFile.AssetFileName;
				string resolvedFile = item.AssetFile.ResolvedFile;
				Status status = Status.Missing;
				FindResolvedFile(item.AssetFile, assetFileName, ref resolvedFile, ref status);
				item.AssetFile.Update(assetFileName, resolvedFile, status);
			}
		}
		UpdateCheckBoxes();
	}

	private void btn_set_path_Click(object sender, EventArgs e)
	{
		collectPanel.FolderBrowserDialog.SelectedPath = collectPanel.TextBoxCollectPath.Text;
		if (collectPanel.FolderBrowserDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(collectPanel.FolderBrowserDialog.SelectedPath))
		{
			collectPanel.TextBoxCollectPath.Text = collectPanel.FolderBrowserDialog.SelectedPath;
		}
	}

	private void edt_tx_path_TextChanged(object sender, EventArgs e)
	{
		Settings.Relink[_assetType].CollectPath = collectPanel.TextBoxCollectPath.Text;
		toolTip1.SetToolTip(collectPanel.TextBoxCollectPath, collectPanel.TextBoxCollectPath.Text);
	}

	private void edt_sub_folder_TextChanged(object sender, EventArgs e)
	{
		Settings.Relink[_assetType].CollectSubFolder = collectPanel.CollectSubFolder.Text;
		toolTip1.SetToolTip(collectPanel.CollectSubFolder, collectPanel.CollectSubFolder.Text);
	}

	private void SetRelativePath_Click(object sender, EventArgs e)
	{
		collectPanel.TextBoxCollectPath.Text = "<FilePath>";
		collectPanel.CollectSubFolder.Text = "<FileName>";
	}

	private void SettingsChanged(object sender, EventArgs e)
	{
		if (sender.Equals(CollectFiles) || sender.Equals(SearchRelink))
		{
			UpdateCollectPanel();
			if (sender.Equals(CollectFiles))
			{
				Settings.Relink[_assetType].EnableCollect = CollectFiles.Checked;
			}
			else if (sender.Equals(SearchRelink))
			{
				Settings.Relink[_assetType].EnableSearchRelink = SearchRelink.Checked;
			}
		}
		buttonStartSeacrhRelink.Enabled = CollectFiles.Checked || SearchRelink.Checked;
		if (sender.Equals(SearchInSubdirs))
		{
			Settings.Relink[_assetType].SearchInSubDirs = SearchInSubdirs.Checked;
		}
	}

	private void SaveSettings()
	{
		collectPanel.GetSearchDirs(Settings.Relink[_assetType].SearchDirs);
		System.Drawing.Size size = base.Size;
		System.Windows.Forms.FormWindowState windowState = base.WindowState;
		if (windowState == System.Windows.Forms.FormWindowState.Minimized || windowState == System.Windows.Forms.FormWindowState.Maximized)
		{
			size = base.RestoreBounds.Size;
		}
		if (!Settings.Interface.ContainsKey(_assetType))
		{
			Settings.Interface[_assetType] = new Settings.InterfaceClass();
		}
		Settings.Interface[_assetType].FormSize = size;
		Settings.Save();
	}

	private void UpdateCollectPanel()
	{
		collectPanel.SuspendLayout();
		TextBoxEx collectPathTextBox = CollectPathTextBox;
		System.Windows.Forms.Button setPath = SetPath;
		System.Windows.Forms.Label labelMapDir = LabelMapDir;
		TextBoxEx collectSubFolder = CollectSubFolder;
		bool collectEnabled = (SetRelativePath.Enabled = (CollectLabel.Enabled = CollectFiles.Checked));
		bool subFolderEnabled = (collectSubFolder.Enabled = collectEnabled);
		bool mapDirEnabled = (labelMapDir.Enabled = subFolderEnabled);
		bool enabledState = (setPath.Enabled = mapDirEnabled);
		collectPathTextBox.Enabled = enabledState;
		System.Windows.Forms.Label searchDirLabel = SearchDirLabel;
		SearchDirsGrid.Enabled = enabledState = SearchRelink.Checked;
		searchDirLabel.Enabled = enabledState;
		collectPanel.panelCollectTextBox.Enabled = CollectFiles.Checked;
		collectPanel.TextBoxCollectPath.Width = collectPanel.btnSetCollectPath.Location.X - 1;
		buttonStartSeacrhRelink.Enabled = CollectFiles.Checked || SearchRelink.Checked;
		collectPanel.ResumeLayout(performLayout: false);
		collectPanel.PerformLayout();
		base.ResumeLayout(performLayout: false);
		base.PerformLayout();
	}

	protected override void OnHandleDestroyed(EventArgs e)
	{
		if (_viewStyleButton != null && !_viewStyleButton.IsDisposed)
		{
			_viewStyleButton.Dispose();
		}
		base.OnHandleDestroyed(e);
	}
}
