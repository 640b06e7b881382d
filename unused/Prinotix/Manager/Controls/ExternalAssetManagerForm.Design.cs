/*
 * Builds and runs the asset relink dialog. It lays out the form, creates a view-style split button
 * on first use, and sets up the asset list view. It filters that list by the status check boxes
 * and stores options in an INI file, in a section named after the tree-view type. Load restores
 * the status boxes, creates the list, fills it from usedFiles and records each item with its
 * original index in assetItemsRelation. Shown then restores the search and collect options and
 * attaches the remaining handlers afterwards, so restoring values does not fire them. Closing
 * saves settings and, on Cancel with pending changes, asks whether to apply, discard or stay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Resources;
using Prinotix.Settings;
using TreeView = Prinotix.Forms.ShellControls.TreeView;
using Button = Prinotix.Forms.Button;
using CheckBox = Prinotix.Forms.CheckBox;
using GroupBox = Prinotix.Forms.GroupBox;
using Label = System.Windows.Forms.Label;

namespace Prinotix.Manager.Controls
{
    public sealed partial class ExternalAssetManagerForm
    {
        /// <summary>
        /// Names the INI section for every setting this form reads or writes, through
        /// _type.ToString(). The Max value also shows the Exclude menu item and changes the default
        /// collect subfolder.
        /// </summary>
        private TreeViewType _type;

        /// <summary>
        /// Contains form options
        /// </summary>
        private string _iniFile;
        /// <summary>
        /// The deduplicated and quick-resolved input list. AssetItemsInfo.Index points into it, so
        /// AssetFiles can still read an item's original name here after the item has been renamed.
        /// </summary>
        private List<AssetItem> usedFiles;
        /// <summary>
        /// Set by label edits and by the current file's path-changed event. It makes FormClosing
        /// ask for confirmation on Cancel even when AssetFiles shows no name differences.
        /// </summary>
        private bool _isUpdated;
        /// <summary>
        /// Passed by ref to the shell copy/move helper, which may update it between files. It is
        /// reset to PromtUser at the end of every search-and-collect run.
        /// </summary>
        private DuplicateFileCollect duplicateOption;
        private bool _includeXref;
        /// <summary>
        /// The scene file path. Its folder is the default search root and replaces the "FilePath"
        /// token; its name builds the default collect subfolder.
        /// </summary>
        private readonly string ParentFile;
        /// <summary>
        /// Holds one entry per list item: the item shown now, an asset name, and the item's index
        /// into usedFiles. The filter handler rewrites entries for merged duplicates and Exclude
        /// removes them. AssetFiles pairs usedFiles[Index] with the current name of Item.
        /// </summary>
        private readonly List<AssetItemsInfo> assetItemsRelation;
        /// <summary>
        /// Cache behind AssetFiles. Exclude sets it to null so the mapping is rebuilt without the
        /// removed items.
        /// </summary>
        private List<NameMapping> _assetFiles;
        private AssetListView assetListView;
        private IContainer components;
        /// <summary>
        /// Hosts the collect path and subfolder boxes and the search directory grid; the alias
        /// properties below return its controls.
        /// </summary>
        internal CollectPanel collectPanel;
        private CommonProperties CommonProperties { get; set; }

        /// <summary>
        /// A value type, so the filter handler replaces a whole list entry with a new one instead
        /// of changing fields in place.
        /// </summary>
        private struct AssetItemsInfo
        {
            public string NewFileName { get; set; }

            public AssetListItem Item { get; private set; }

            public int Index { get; private set; }

            public AssetItemsInfo(ListViewItem item, string originalFileName, int index)
                : this()
            {
                // The cast leaves Item null when the given list item is not an AssetListItem.
                Item = item as AssetListItem;
                Index = index;
                NewFileName = originalFileName;
            }
        }

        #region Объявленные компоненты

        private Button SetRelativePath;
        private ToolTipAdvanced toolTip1;
        private GroupBox groupBoxCollectSettings;
        private Button buttonApply;
        private Button buttonCloseForm;
        private Panel panelBottom;
        private Panel panelList;
        private Panel panelBottomRight;
        private Panel panelTop;
        internal CheckBox checkBoxOkStatus;
        internal CheckBox checkBoxFoundStatus;
        internal CheckBox checkBoxMissingStatus;
        private Forms.ToolStripEx toolsStrip;
        private CheckBox SearchInSubdirs;
        private CheckBox SearchRelink;
        private CheckBox CollectFiles;
        private GroupBox groupBoxSeacrhRelink;
        private Button buttonStartSeacrhRelink;
        /// <summary>
        /// Each alias reads collectPanel on every call, so it can only be used after
        /// InitializeComponent has created collectPanel.
        /// </summary>
        private GridSearchDirs SearchDirsGrid { get { return collectPanel.gridView_search_dir; } }
        private Label SearchDirLabel { get { return collectPanel.search_dir_label; } }
        private Label LabelMapDir { get { return collectPanel.label_map_dir; } }
        private Label CollectLabel { get { return collectPanel.collect_label; } }
        private TextBoxWrapper CollectSubFolder { get { return collectPanel.textBoxCollectSubdirectory; } }
        private System.Windows.Forms.Button SetPath { get { return collectPanel.btnSetCollectPath; } }
        private TextBoxWrapper CollectPathTextBox { get { return collectPanel.textBoxCollectPath; } }
        #endregion
        #region Генерируемый код

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SetRelativePath = new Prinotix.Forms.Button();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.toolsStrip = new Prinotix.Forms.ToolStripEx();
            this.groupBoxCollectSettings = new Prinotix.Forms.GroupBox();
            this.panelBottomRight = new System.Windows.Forms.Panel();
            this.groupBoxSeacrhRelink = new Prinotix.Forms.GroupBox();
            this.buttonStartSeacrhRelink = new Prinotix.Forms.Button();
            this.SearchInSubdirs = new Prinotix.Forms.CheckBox();
            this.SearchRelink = new Prinotix.Forms.CheckBox();
            this.CollectFiles = new Prinotix.Forms.CheckBox();
            this.buttonCloseForm = new Prinotix.Forms.Button();
            this.buttonApply = new Prinotix.Forms.Button();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelList = new System.Windows.Forms.Panel();
            this.panelTop = new System.Windows.Forms.Panel();
            this.checkBoxOkStatus = new Prinotix.Forms.CheckBox();
            this.checkBoxFoundStatus = new Prinotix.Forms.CheckBox();
            this.checkBoxMissingStatus = new Prinotix.Forms.CheckBox();
            this.collectPanel = new Prinotix.Manager.Controls.CollectPanel();
            this.groupBoxCollectSettings.SuspendLayout();
            this.panelBottomRight.SuspendLayout();
            this.groupBoxSeacrhRelink.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // SetRelativePath
            // 
            this.SetRelativePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SetRelativePath.Location = new System.Drawing.Point(350, 0);
            this.SetRelativePath.Name = "SetRelativePath";
            this.SetRelativePath.Size = new System.Drawing.Size(20, 20);
            this.SetRelativePath.TabIndex = 5;
            this.SetRelativePath.Text = "R";
            this.toolTip1.SetToolTip(this.SetRelativePath, "设置相对路径");
            this.SetRelativePath.UseMnemonic = false;
            // 
            // toolsStrip
            // 
            this.toolsStrip.CanOverflow = false;
            this.toolsStrip.Dock = System.Windows.Forms.DockStyle.Right;
            this.toolsStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolsStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolsStrip.Location = new System.Drawing.Point(624, 0);
            this.toolsStrip.Name = "toolsStrip";
            this.toolsStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolsStrip.Size = new System.Drawing.Size(102, 32);
            this.toolsStrip.TabIndex = 0;
            // 
            // groupBoxCollectSettings
            // 
            this.groupBoxCollectSettings.Controls.Add(this.panelBottomRight);
            this.groupBoxCollectSettings.Controls.Add(this.collectPanel);
            this.groupBoxCollectSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCollectSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxCollectSettings.Location = new System.Drawing.Point(1, 1);
            this.groupBoxCollectSettings.Name = "groupBoxCollectSettings";
            this.groupBoxCollectSettings.Size = new System.Drawing.Size(724, 159);
            this.groupBoxCollectSettings.TabIndex = 0;
            this.groupBoxCollectSettings.TabStop = false;
            // 
            // panelBottomRight
            // 
            this.panelBottomRight.Controls.Add(this.groupBoxSeacrhRelink);
            this.panelBottomRight.Controls.Add(this.buttonCloseForm);
            this.panelBottomRight.Controls.Add(this.buttonApply);
            this.panelBottomRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBottomRight.Location = new System.Drawing.Point(391, 16);
            this.panelBottomRight.Name = "panelBottomRight";
            this.panelBottomRight.Size = new System.Drawing.Size(330, 140);
            this.panelBottomRight.TabIndex = 6;
            // 
            // groupBoxSeacrhRelink
            // 
            this.groupBoxSeacrhRelink.Controls.Add(this.buttonStartSeacrhRelink);
            this.groupBoxSeacrhRelink.Controls.Add(this.SearchInSubdirs);
            this.groupBoxSeacrhRelink.Controls.Add(this.SearchRelink);
            this.groupBoxSeacrhRelink.Controls.Add(this.CollectFiles);
            this.groupBoxSeacrhRelink.Location = new System.Drawing.Point(6, 7);
            this.groupBoxSeacrhRelink.Name = "groupBoxSeacrhRelink";
            this.groupBoxSeacrhRelink.Size = new System.Drawing.Size(286, 88);
            this.groupBoxSeacrhRelink.TabIndex = 6;
            this.groupBoxSeacrhRelink.TabStop = false;
            this.groupBoxSeacrhRelink.Text = "搜索&&重新链接:";
            // 
            // buttonStartSeacrhRelink
            // 
            this.buttonStartSeacrhRelink.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonStartSeacrhRelink.Enabled = false;
            this.buttonStartSeacrhRelink.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonStartSeacrhRelink.Location = new System.Drawing.Point(156, 57);
            this.buttonStartSeacrhRelink.Name = "buttonStartSeacrhRelink";
            this.buttonStartSeacrhRelink.Size = new System.Drawing.Size(124, 25);
            this.buttonStartSeacrhRelink.TabIndex = 6;
            this.buttonStartSeacrhRelink.Text = "开始";
            this.buttonStartSeacrhRelink.UseMnemonic = false;
            this.buttonStartSeacrhRelink.UseVisualStyleBackColor = true;
            // 
            // SearchInSubdirs
            // 
            this.SearchInSubdirs.AutoSize = true;
            this.SearchInSubdirs.Location = new System.Drawing.Point(6, 64);
            this.SearchInSubdirs.Name = "SearchInSubdirs";
            this.SearchInSubdirs.Size = new System.Drawing.Size(135, 18);
            this.SearchInSubdirs.TabIndex = 3;
            this.SearchInSubdirs.Text = "递归子文件夹...";
            // 
            // SearchRelink
            // 
            this.SearchRelink.AutoSize = true;
            this.SearchRelink.Location = new System.Drawing.Point(6, 40);
            this.SearchRelink.Name = "SearchRelink";
            this.SearchRelink.Size = new System.Drawing.Size(105, 18);
            this.SearchRelink.TabIndex = 2;
            this.SearchRelink.Text = "搜索和重新链接...";
            this.SearchRelink.UseMnemonic = false;
            // 
            // CollectFiles
            // 
            this.CollectFiles.AutoSize = true;
            this.CollectFiles.Location = new System.Drawing.Point(6, 16);
            this.CollectFiles.Name = "CollectFiles";
            this.CollectFiles.Size = new System.Drawing.Size(88, 18);
            this.CollectFiles.TabIndex = 1;
            this.CollectFiles.Text = "收集文件...";
            // 
            // buttonCloseForm
            // 
            this.buttonCloseForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCloseForm.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonCloseForm.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonCloseForm.Location = new System.Drawing.Point(8, 108);
            this.buttonCloseForm.Name = "buttonCloseForm";
            this.buttonCloseForm.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.buttonCloseForm.Size = new System.Drawing.Size(140, 25);
            this.buttonCloseForm.TabIndex = 5;
            this.buttonCloseForm.Text = "放弃更改&关闭";
            this.buttonCloseForm.UseMnemonic = false;
            this.buttonCloseForm.UseVisualStyleBackColor = true;
            // 
            // buttonApply
            // 
            this.buttonApply.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonApply.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonApply.Location = new System.Drawing.Point(152, 108);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.buttonApply.Size = new System.Drawing.Size(140, 25);
            this.buttonApply.TabIndex = 4;
            this.buttonApply.Text = "应用更改&关闭";
            this.buttonApply.UseMnemonic = false;
            this.buttonApply.UseVisualStyleBackColor = true;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.groupBoxCollectSettings);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(3, 326);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Padding = new System.Windows.Forms.Padding(1);
            this.panelBottom.Size = new System.Drawing.Size(726, 161);
            this.panelBottom.TabIndex = 5;
            // 
            // panelList
            // 
            this.panelList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelList.Location = new System.Drawing.Point(3, 67);
            this.panelList.Name = "panelList";
            this.panelList.Size = new System.Drawing.Size(726, 259);
            this.panelList.TabIndex = 6;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.toolsStrip);
            this.panelTop.Controls.Add(this.checkBoxOkStatus);
            this.panelTop.Controls.Add(this.checkBoxFoundStatus);
            this.panelTop.Controls.Add(this.checkBoxMissingStatus);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(3, 35);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(726, 32);
            this.panelTop.TabIndex = 0;
            // 
            // checkBoxOkStatus
            // 
            this.checkBoxOkStatus.AutoSize = true;
            this.checkBoxOkStatus.Checked = true;
            this.checkBoxOkStatus.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxOkStatus.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxOkStatus.Location = new System.Drawing.Point(180, 0);
            this.checkBoxOkStatus.Name = "checkBoxOkStatus";
            this.checkBoxOkStatus.Size = new System.Drawing.Size(38, 32);
            this.checkBoxOkStatus.TabIndex = 4;
            this.checkBoxOkStatus.Text = "确认:";
            // 
            // checkBoxFoundStatus
            // 
            this.checkBoxFoundStatus.AutoSize = true;
            this.checkBoxFoundStatus.Checked = true;
            this.checkBoxFoundStatus.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFoundStatus.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxFoundStatus.Location = new System.Drawing.Point(90, 0);
            this.checkBoxFoundStatus.MinimumSize = new System.Drawing.Size(90, 0);
            this.checkBoxFoundStatus.Name = "checkBoxFoundStatus";
            this.checkBoxFoundStatus.Size = new System.Drawing.Size(90, 32);
            this.checkBoxFoundStatus.TabIndex = 3;
            this.checkBoxFoundStatus.Text = "找到:";
            // 
            // checkBoxMissingStatus
            // 
            this.checkBoxMissingStatus.AutoSize = true;
            this.checkBoxMissingStatus.Checked = true;
            this.checkBoxMissingStatus.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMissingStatus.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxMissingStatus.Location = new System.Drawing.Point(0, 0);
            this.checkBoxMissingStatus.MinimumSize = new System.Drawing.Size(90, 0);
            this.checkBoxMissingStatus.Name = "checkBoxMissingStatus";
            this.checkBoxMissingStatus.Size = new System.Drawing.Size(90, 32);
            this.checkBoxMissingStatus.TabIndex = 2;
            this.checkBoxMissingStatus.Text = "丢失:";
            // 
            // collectPanel
            // 
            this.collectPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.collectPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.collectPanel.Location = new System.Drawing.Point(3, 16);
            this.collectPanel.MaximumSize = new System.Drawing.Size(388, 167);
            this.collectPanel.Name = "collectPanel";
            this.collectPanel.Padding = new System.Windows.Forms.Padding(2, 4, 2, 6);
            this.collectPanel.Size = new System.Drawing.Size(388, 140);
            this.collectPanel.TabIndex = 4;
            // 
            // ExternalAssetManagerForm
            // 
            this.AcceptButton = this.buttonApply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCloseForm;
            this.ClientSize = new System.Drawing.Size(732, 490);
            this.Controls.Add(this.panelList);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.panelBottom);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(748, 496);
            this.Name = "ExternalAssetManagerForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AssignPathExplorer";
            this.Controls.SetChildIndex(this.panelBottom, 0);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.panelList, 0);
            this.groupBoxCollectSettings.ResumeLayout(false);
            this.panelBottomRight.ResumeLayout(false);
            this.groupBoxSeacrhRelink.ResumeLayout(false);
            this.groupBoxSeacrhRelink.PerformLayout();
            this.panelBottom.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Disposes the designer component container only on the Dispose() path, then lets the base
        /// form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Created on the first ViewStyleButton access and disposed in OnHandleDestroyed.
        /// </summary>
        Forms.ToolStripSplitButtonEx _viewStyleButton;
        /// <summary>
        /// The Details and Tile menu entries, filled in as a side effect of MakeViewStyleButton.
        /// </summary>
        ToolStripItem[] _viewStyleButtons;

        /// <summary>
        /// Builds the split button with a Details entry (F10) and a Tile entry (F11), each holding
        /// its ListViewType in Tag. assetListView must already exist with its View set. DefaultItem
        /// is the entry whose Tag equals that view, and First throws if none matches. Returns the
        /// cached button when one is already stored.
        /// </summary>
        private Forms.ToolStripSplitButtonEx MakeViewStyleButton()
        {
            if (_viewStyleButton != null)
            {
                return _viewStyleButton;
            }

            var detialsView = new ToolStripMenuItem();
            var tilesView = new ToolStripMenuItem();
            // The array is stored before the entries are configured, so ViewStyleButtons and the
            // cycling click handler work on these same item instances.
            _viewStyleButtons = new ToolStripItem[] { detialsView, tilesView };

            detialsView.CheckOnClick = false;
            detialsView.Image = ImageResources.view_details;
            detialsView.ImageScaling = ToolStripItemImageScaling.None;
            detialsView.Name = "DetailsButton";
            detialsView.ShortcutKeys = Keys.F10;
            detialsView.Size = new Size(212, 28);
            detialsView.Text = "详情";
            detialsView.Tag = ListViewType.Details;

            tilesView.CheckOnClick = false;
            tilesView.Image = ImageResources.view_details_thumb;
            tilesView.ImageScaling = ToolStripItemImageScaling.None;
            tilesView.Name = "ThumbnailsDetailsButton";
            tilesView.ShortcutKeys = Keys.F11;
            tilesView.Size = new Size(212, 28);
            tilesView.Text = "缩略图和详细信息";
            tilesView.Tag = ListViewType.Tile;

            var viewStyle = new Forms.ToolStripSplitButtonEx
            {
                DefaultItem = _viewStyleButtons.First(item => item.Tag.Equals(assetListView.View)),
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = Color.Magenta,
                Name = "ViewStyle",
                Size = new Size(37, 28),
                Margin = new Padding(4, 2, 1, 2),
                Text = "改变视图",
                Alignment = ToolStripItemAlignment.Right
            };

            // The button face copies the default entry's icon; ViewItemItemClicked keeps the two
            // in step when the view changes.
            viewStyle.Image = viewStyle.DefaultItem.Image;
            viewStyle.DropDownItems.AddRange(new ToolStripItem[] { detialsView, tilesView });
            toolTip1.SetToolTip(viewStyle);

            // A click on the main part cycles to the next view, while picking from the drop-down
            // sets that view directly.
            viewStyle.ButtonClick += ViewStyle_Click;
            viewStyle.DropDownItemClicked += ViewItemItemClicked;
            viewStyle.DropDownOpening += ViewStyle_DropDownOpening;

            return viewStyle;
        }

        /// <summary>
        /// Applies the chosen view between BeginUpdate and EndUpdate, refits the columns and makes
        /// the chosen entry the button's default and face. It then saves the view as an int under
        /// "ViewType", which InitListView reads on the next opening.
        /// </summary>
        private void ViewItemItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            assetListView.BeginUpdate();
            assetListView.View = (ListViewType)e.ClickedItem.Tag;
            assetListView.EndUpdate();
            assetListView.FitColumns(false);
            assetListView.Select();
            assetListView.Refresh();

            ViewStyleButton.DefaultItem = e.ClickedItem;
            ViewStyleButton.Image = e.ClickedItem.Image;
            IniSettings.SetIniSetting(_iniFile, _type.ToString(), "ViewType", (int)assetListView.View);
        }

        /// <summary>
        /// Steps to the next entry and wraps at the end. With two entries, index 0 goes to 1 and
        /// index 1 goes back to 0. PerformClick routes through ViewItemItemClicked, so the new view
        /// is applied and saved there.
        /// </summary>
        private void ViewStyle_Click(object sender, EventArgs e)
        {
            // Puts the shared entries back on the drop-down before its indices are read, the same
            // step the opening handler takes.
            ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
            int index = ViewStyleButton.DropDownItems.IndexOf(ViewStyleButton.DefaultItem);
            int newIndex = (index == ViewStyleButton.DropDownItems.Count - 1) ? 0 : index + 1;
            ViewStyleButton.DropDownItems[newIndex].PerformClick();
        }

        void ViewStyle_DropDownOpening(object sender, EventArgs e)
        {
            ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
        }

        /// <summary>
        /// Creates and caches the split button lazily. Load reads it only after InitListView and
        /// FillListView, which MakeViewStyleButton needs.
        /// </summary>
        private ToolStripSplitButton ViewStyleButton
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

        /// <summary>
        /// If the entries were never built, building the button creates them as a side effect and
        /// also caches the button.
        /// </summary>
        private ToolStripItem[] ViewStyleButtons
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

        /// <summary>
        /// Creates the list view for the parent file, docks it in panelList and configures it. It
        /// adds four columns in the order name, description, type, status; the status column is
        /// created third but added last. It then restores the saved view type, attaches the context
        /// menu, and hooks the filtering, sorting, key and tooltip handlers.
        /// </summary>
        private void InitListView()
        {
            assetListView = new AssetListView(CommonProperties.Plugin, ParentFile);
            panelList.Controls.Add(assetListView);

            assetListView.AllowDrop = false;
            assetListView.SelectByKeyBoard = true;
            assetListView.Dock = DockStyle.Fill;
            assetListView.Filter = null;
            assetListView.FilterType = FilterType.Used;
            assetListView.FullRowSelect = true;
            assetListView.GridLines = true;
            assetListView.HideSelection = false;
            assetListView.Location = new Point(0, 28);
            assetListView.Name = "AssetFilesList";
            assetListView.ScenesListView = null;
            assetListView.ShowItemToolTips = true;
            assetListView.Size = new Size(783, 200);
            assetListView.TabIndex = 0;
            assetListView.TileSize = new Size(260, 267);
            assetListView.UseCompatibleStateImageBehavior = false;

            var columnHeader = new ListViewColumn(assetListView);
            var columnHeader2 = new ListViewColumn(assetListView);
            var columnHeader3 = new ListViewColumn(assetListView);
            var columnHeader4 = new ListViewColumn(assetListView);
            columnHeader.ColumnType = ListColumnType.FileName;
            columnHeader.Text = "名字";
            columnHeader.Width = 150;

            columnHeader2.ColumnType = ListColumnType.Description;
            columnHeader2.Width = 150;

            columnHeader3.ColumnType = ListColumnType.FileStatus;
            columnHeader3.Text = "状态";
            columnHeader3.Width = 50;

            columnHeader4.ColumnType = ListColumnType.Type;
            columnHeader4.Width = 60;

            assetListView.Columns.AddRange(new ColumnHeader[] { columnHeader, columnHeader2, columnHeader4, columnHeader3 });
            // Starting thumbnail size. The plus and minus keys change it in steps of 10 outside
            // Details view.
            const int defaultImageSize = 128;
            assetListView.ImageSize = defaultImageSize;
            // ViewItemItemClicked saves this value as an int; a missing key falls back to Details.
            var viewType = (ListViewType)IniSettings.GetIniSettingType(_iniFile, _type.ToString(), "ViewType", (int)ListViewType.Details);
            assetListView.View = viewType;

            var menu = new AssignPathExplorerMenu();
            InitMenu(menu, assetListView);

            assetListView.OnFilterItems += AssetListView_OnFilterItems;
            assetListView.ColumnClick += ListViewColumnClick;
            assetListView.KeyUp += ControlKeyUp;
            assetListView.ItemMouseHover += ListView_ItemMouseHover;
        }


        private void ControlKeyUp(object sender, KeyEventArgs e)
        {
            if (assetListView.LabelEdit)
            {
                return;
            }

            if (e.KeyCode == Keys.A && e.Control)
            {
                assetListView.BeginUpdateRefresh();
                NativeMethods.SelectAllItems(assetListView);
                assetListView.EndUpdateRefresh();
                return;
            }

            if (e.KeyCode == Keys.I && e.Control)
            {
                assetListView.BeginUpdateRefresh();
                // Example: with 5 items and items 1 and 3 selected, the set holds {1,3}. After the
                // selection is cleared, the loop selects items 0, 2 and 4.
                var oldSelection = assetListView.SelectedIndices.Cast<int>().ToList();
                var hs = new HashSet<int>(oldSelection);
                oldSelection.Clear();
                assetListView.SelectedIndices.Clear();

                for (var i = 0; i < assetListView.Items.Count; i++)
                {
                    if (!hs.Contains(i))
                    {
                        // Select items
                        NativeMethods.SetItemState(assetListView, i, 2, 2);
                    }
                }
                hs.Clear();
                assetListView.EndUpdateRefresh();
                return;
            }

            bool shortcut = false;
            // KeyData includes modifier keys, so a command fires only when its ShortcutKeys match
            // the exact key combination.
            foreach (object item in assetListView.ContextMenuStrip.Items)
            {
                var toolStripItem = item as ToolStripMenuItemWithCommand;
                if (toolStripItem != null)
                {
                    if (e.KeyData == toolStripItem.ShortcutKeys)
                    {
                        toolStripItem.Command.Execute();
                        e.Handled = true;
                        shortcut = true;
                        break;
                    }
                }
            }

            if (shortcut)
            {
                return;
            }

            switch (e.KeyData)
            {
                case Keys.Oemplus:
                case Keys.Add:
                    // Details view shows no thumbnails, so the size keys are left unhandled there.
                    if (assetListView.View != ListViewType.Details)
                    {
                        e.Handled = true;
                        assetListView.ImageSize += 10;
                    }
                    break;
                case Keys.OemMinus:
                case Keys.Subtract:
                    if (assetListView.View != ListViewType.Details)
                    {
                        e.Handled = true;
                        assetListView.ImageSize -= 10;
                    }
                    break;
            }
        }


        /// <summary>
        /// Builds an item's tooltip only once; a non-empty ToolTipText means it was already built.
        /// When the sender is a ShellListView with no current node or with a Favorites node, the
        /// item's directory goes first, on its own line.
        /// </summary>
        private void ListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Item.ToolTipText))
            {
                return;
            }
            string toolTip = ItemDescription.GetTooltip((ListItemBase)e.Item);
            var listView = sender as ShellListView;
            if (listView != null)
            {
                if (listView.CurrentNode == null || listView.CurrentNode is Favorites)
                {
                    toolTip = AssetPath.GetDirectoryName(e.Item.Name) + "\n" + toolTip;
                }
            }
            e.Item.ToolTipText = toolTip;
        }

        /// <summary>
        /// Registers the plugin's commands on the parent control and copies the theme renderer and
        /// colors when UseDarkTheme is set. Exclude is visible only for the Max tree type.
        /// </summary>
        private void InitMenu(AssignPathExplorerMenu menu, Control parent)
        {
            menu.AddMenuCommands(CommonProperties.Plugin, parent);
            if (UseDarkTheme)
            {
                menu.Menu.Renderer = ColorTheme.GetToolStripRenderer();
                menu.Menu.BackColor = this.BackColor;
                menu.Menu.ForeColor = this.ForeColor;
            }

            menu.excludeToolStripMenuItem.Visible = _type == TreeViewType.Max;
            menu.ExcludeItemClicked += Menu_ExcludeItemClicked;
        }

        /// <summary>
        /// Drops the AssetFiles cache and removes the relation entries of the selected items, so
        /// they leave the returned mapping. Each item is then removed from the list, and its asset
        /// from the current file's dependents. The selection is copied to a list first because
        /// removing items changes SelectedItems.
        /// </summary>
        private void Menu_ExcludeItemClicked(object sender, EventArgs e)
        {
            _assetFiles = null;
            List<AssetListItem> selectedItems = assetListView.SelectedItems.Cast<AssetListItem>().ToList();

            assetItemsRelation.RemoveAll(item => selectedItems.Contains(item.Item));

            foreach (AssetListItem assetListItem in selectedItems)
            {
                assetListView.Remove(assetListItem);
                assetListView.CurrentMaxFile.DependentFiles.Remove(assetListItem.AssetFile);
            }
        }

        /// <summary>
        /// Refilters by the checked statuses and saves this box's state under its Tag name. Load
        /// assigns the tags before it hooks this handler.
        /// </summary>
        private void Status_CheckedChanged(object sender, EventArgs e)
        {
            assetListView.FilterItems();
            var chk = (System.Windows.Forms.CheckBox)sender;
            IniSettings.SetIniSetting(_iniFile, _type.ToString(), chk.Tag.ToString(), chk.Checked);
        }

        private void AssignPathExplorer_SizeChanged(object sender, EventArgs e)
        {
            assetListView.FitColumns(false);
        }


        /// <summary>
        /// Example: after an ascending sort on column A, clicking A sorts it descending. Clicking
        /// column B sorts B in the current order, ascending. If the previous order was None, the
        /// sort starts ascending.
        /// </summary>
        private void ListViewColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Формируем колонку для сортировки из строки, по которой кликнули
            var column = (ListViewColumn)assetListView.Columns[e.Column];

            SortOrder sortOrder;
            // проверяем, не является ли выбранный столбец текущим для сортировки
            if (assetListView.SortColumn != null && assetListView.SortColumn == column)
            {
                // меняем направление сортировки на противоположное
                sortOrder = assetListView.Sorting == SortOrder.Descending ? SortOrder.Ascending : SortOrder.Descending;
            }
            else
            {
                // Запоминаем направление сортировки
                sortOrder = assetListView.Sorting;
            }
            // если сортировка не установлена, то сортируем по возрастанию
            // Такое возможно, если предыдущее направление сортировки равно None
            if (sortOrder == SortOrder.None)
            {
                sortOrder = SortOrder.Ascending;
            }
            assetListView.SortByColumn(column, sortOrder);
        }

        /// <summary>
        /// Fills list view for asset list
        /// </summary>
        private void FillListView()
        {
            // Wraps each used file in an AssetFile tied to the current file, registers all of them
            // as its dependents, and rebuilds the items through SetCurrentMaxFile. Each relation
            // entry stores the item's position in GetAllItems as Index. AssetFiles reads usedFiles
            // at that index, so it relies on items coming back in usedFiles order.
            var listItems = new List<AssetFile>(usedFiles.Count);

            foreach (AssetItem assetItem in usedFiles)
            {
                var data = new AssetFile(assetItem.AssetFileName, assetItem.ResolvedFile, assetItem.FileStatus, assetListView.CurrentMaxFile);
                listItems.Add(data);
            }

            // То что не было добавлено в лист/xref будет удалено
            assetListView.CurrentMaxFile.DependentFiles.AddRange(listItems.ToArray());
            assetListView.SetCurrentMaxFile(assetListView.CurrentMaxFile);

            var newListItems = assetListView.GetAllItems();

            for (var index = 0; index < newListItems.Count; index++)
            {
                assetItemsRelation.Add(new AssetItemsInfo(newListItems[index], ((AssetListItem)newListItems[index]).AssetFile.AssetFileName, index));
            }

            assetListView.Items.AddRange(newListItems.ToArray());

            // Runs the status filter and duplicate merge. UpdateCheckBoxes(false) then only
            // refreshes the counts, so the list is not filtered a second time.
            assetListView.FilterItems();
            UpdateCheckBoxes(false);

            assetListView.FitColumns(false);

            Logging.Instance.Info("Asset Manager. Total items: " + assetListView.GetAllItems().Count +
                                  " Relation items: " + assetItemsRelation.Count);
        }

        /// <summary>
        /// Keeps items whose status is checked and whose asset name is not empty. Items that
        /// AssetListItemResolvedEqualityComparer finds equal collapse onto the first one seen. Each
        /// later duplicate loses its asset from the current file's dependents and is removed from
        /// the list. Its relation entry is pointed at the surviving item but keeps its own
        /// usedFiles index. e.Items becomes the survivors, and IsChanged is set when at least one
        /// distinct item was kept.
        /// </summary>
        private void AssetListView_OnFilterItems(object sender, FilterItemsEventArgs e)
        {

            assetListView.BeginUpdate();
            var comparer = new AssetListItemResolvedEqualityComparer();
            var trackingItems = new HashSet<AssetListItem>(comparer);

            // Each box's Tag holds its Status, set in Load; an unchecked box leaves out that
            // status.
            var statuses =
                new[] { checkBoxMissingStatus, checkBoxFoundStatus, checkBoxOkStatus }.Where(itm => itm.Checked).
                    Select(item => (Status)item.Tag).
                    ToList();

            var removeItems = new List<ListItemBase>();
            foreach (ListItemBase item in e.Items)
            {
                var assetListItem = (AssetListItem)item;
                if (statuses.Contains(assetListItem.AssetFile.FileStatus) && !string.IsNullOrEmpty(assetListItem.AssetFile.AssetFileName))
                {
                    if (!trackingItems.Add(assetListItem))
                    {
                        // если тотже ассет повторяется, удаляемый актив необходимо заменить на первый найденный актив
                        // Это необходимо для корректной работы таймера, при обновлении списка
                        assetListView.CurrentMaxFile.DependentFiles.Remove(assetListItem.AssetFile);
                        int foundBaseItemIndex =
                            assetItemsRelation.FindIndex(item1 => item1.Item == assetListItem);

                        if (foundBaseItemIndex >= 0)
                        {
                            int index = assetItemsRelation[foundBaseItemIndex].Index;
                            AssetListItem existItem =
                                trackingItems.First(itm => comparer.Equals(itm, assetListItem));
                            var newAssetItemInfo = new AssetItemsInfo(
                                existItem, existItem.AssetFile.AssetFileName, index);

                            assetItemsRelation[foundBaseItemIndex] = newAssetItemInfo;
                        }

                        // Duplicates are gathered here and removed only after the loop over
                        // e.Items has finished.
                        removeItems.AddUnique(assetListItem);
                    }
                    else
                    {
                        e.IsChanged = true;
                    }
                }
            }

            foreach (ListItemBase rf in removeItems)
            {
                rf.Remove();
            }

            UpdateCheckBoxes(false);
            e.Items = trackingItems.Cast<ListItemBase>().ToList();
            assetListView.EndUpdate();
        }

        /// <summary>
        /// Occured when form loaded
        /// </summary>
        private void AssignPathExplorer_Load(object sender, EventArgs e)
        {
            // Restores the saved size first and hooks SizeChanged afterwards. The handler calls
            // FitColumns on assetListView, which does not exist until InitListView runs.
            Size = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), "FormSize", Size);
            SizeChanged += AssignPathExplorer_SizeChanged;
            // Tags are set before the saved states are read, because the INI keys are the tag
            // names. The handlers are attached after restoring, so restoring neither writes back
            // nor filters a list that does not exist yet.
            checkBoxOkStatus.Tag = Status.Ok;
            checkBoxFoundStatus.Tag = Status.Found;
            checkBoxMissingStatus.Tag = Status.Missing;

            checkBoxOkStatus.Checked = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), checkBoxOkStatus.Tag.ToString(), true);
            checkBoxFoundStatus.Checked = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), checkBoxFoundStatus.Tag.ToString(), true);
            checkBoxMissingStatus.Checked = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), checkBoxMissingStatus.Tag.ToString(), true);

            checkBoxMissingStatus.CheckedChanged += Status_CheckedChanged;
            checkBoxFoundStatus.CheckedChanged += Status_CheckedChanged;
            checkBoxOkStatus.CheckedChanged += Status_CheckedChanged;

            // The list must be created and filled before ViewStyleButton is first read. The button
            // picks its default entry from the list's current view.
            InitListView();
            FillListView();
            assetListView.AfterLabelEdit += AssetListView_AfterLabelEdit;
            assetListView.CurrentMaxFile.BeforePathChanged += CurrentMaxFile_BeforePathChanged;
            assetListView.CurrentMaxFile.AssetPathChanged += CurrentMaxFile_AssetPathChanged;
            toolsStrip.Items.Add(ViewStyleButton);
            UseDarkTheme = ColorTheme.UseDarkTheme;
            ColorTheme.SetColor(this);
        }

        private void AssignPathExplorer_Shown(object sender, EventArgs e)
        {
            // Defaults are search on, collect off and subfolders on. A saved collect path that is
            // blank or illegal falls back to the FilePath token.
            SearchRelink.Checked = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), "Search", true);
            CollectFiles.Checked = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), "Collect", false);
            SearchInSubdirs.Checked = IniSettings.GetIniSettingType(_iniFile, _type.ToString(), "SearchInSubDirs", true);

            string path = IniSettings.GetIniSetting(_iniFile, _type.ToString(), "CollectPath",
                "FilePath");

            if (path.Trim() == string.Empty || !AssetPath.IsLegalPath(path))
            {
                path = "FilePath";
            }

            collectPanel.textBoxCollectPath.Text = path;
            string subFolder = IniSettings.GetIniSetting(_iniFile, _type.ToString(), "SubFolder",
                "FileName");

            collectPanel.textBoxCollectSubdirectory.Text = subFolder;

            // Handlers are attached only after the saved values are in place, so restoring does
            // not write the same values back to the INI. UpdateCollectPanel then applies the
            // enabled states once.
            CollectFiles.CheckedChanged += SettingsChanged;
            SearchRelink.CheckedChanged += SettingsChanged;
            SearchInSubdirs.CheckedChanged += SettingsChanged;

            collectPanel.textBoxCollectPath.TextChanged += edt_tx_path_TextChanged;
            collectPanel.textBoxCollectSubdirectory.TextChanged += edt_sub_folder_TextChanged;
            collectPanel.btnSetCollectPath.Click += btn_set_path_Click;
            SetRelativePath.Click += SetRelativePath_Click;
            buttonCloseForm.Click += ButtonCloseClick;
            buttonApply.Click += ButtonApplyClick;
            buttonStartSeacrhRelink.Click += StartSeacrhRelinkClick;
            UpdateCollectPanel();
            assetListView.Select();
            // Starting from Cancel means any close that does not go through Apply counts as a
            // cancel in FormClosing.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Refuses a close whose CloseReason is None. Otherwise it saves settings. If the result is
        /// Cancel and something changed, it asks the user. A change is a label edit, a path event,
        /// or any AssetFiles entry whose old and new names differ. Yes keeps Cancel and closes, No
        /// turns the result into OK, and Cancel keeps the dialog open.
        /// </summary>
        private void AssignPathExplorer_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.None)
            {
                e.Cancel = true;
                return;
            }

            SaveSettings();

            if (DialogResult == DialogResult.Cancel)
            {
                if (_isUpdated || AssetFiles.Any(path => path.OldPath != path.NewPath))
                {
                    DialogResult result = new MessageBoxEx(MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)
                    {
                        Caption = "应用或放弃更改",
                        Message = "有些路径已经改变.\n是否放弃这些更改或应用?",
                        FitButtons = true,
                        Yes = "放弃更改",
                        No = "应用更改",
                        Cancel = "返回对话框"
                    }.ShowDialog(this);

                    if (result == DialogResult.No)
                    {
                        DialogResult = DialogResult.OK;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks FormClosing so no confirmation is shown. Settings are saved here because that
        /// handler would otherwise have saved them.
        /// </summary>
        private void ButtonCloseClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            FormClosing -= AssignPathExplorer_FormClosing;
            SaveSettings();
            Close();
        }

        /// <summary>
        /// Setting OK first makes FormClosing skip the prompt, which only runs for Cancel.
        /// </summary>
        private void ButtonApplyClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// After the search/collect run, every item that is not missing is checked again. An
        /// existing resolved file refreshes the item's shell data. Otherwise FindResolvedFile
        /// retries from status Missing and the item takes the result. Counts and filtering are
        /// refreshed last.
        /// </summary>
        private void StartSeacrhRelinkClick(object sender, EventArgs e)
        {
            StartSearchAndCollect();

            foreach (AssetListItem item in assetListView.GetAllItems())
            {
                if (item.AssetFile.FileStatus != Status.Missing)
                {
                    if (FileEx.Exists(item.AssetFile.ResolvedFile))
                    {
                        item.SetShell(item.AssetFile.ResolvedFile);
                    }
                    else
                    {
                        var status = Status.Missing;
                        string assetPath = item.AssetFile.AssetFileName;
                        string resolvedFile = item.AssetFile.ResolvedFile;
                        FindResolvedFile(item.AssetFile, assetPath, ref resolvedFile, ref status);
                        item.AssetFile.Update(assetPath, resolvedFile, status);
                    }
                }
            }

            UpdateCheckBoxes();
        }

        /// <summary>
        /// Shows the saved search directories plus spare rows: at least 4 rows, or one blank row
        /// past the saved count. Example: 2 saved paths give 4 rows, 2 of them blank, and 5 give 6
        /// rows. Every row is first reset to an empty path, an unchecked box and a "..." button
        /// cell. The saved paths and their checked states then go into the first rows.
        /// </summary>
        private void FillSearchGrid()
        {
            string[] searchPath = IniSettings.GetIniSetting(_iniFile, "SearchDirs" + _type, true);

            int rowsCount = searchPath.Length;
            if (rowsCount < 4)
            {
                rowsCount = 4;
            }
            else
            {
                rowsCount++;
            }

            collectPanel.gridView_search_dir.RowCount = rowsCount;

            for (int i = 0; i < collectPanel.gridView_search_dir.RowCount; i++)
            {
                collectPanel.gridView_search_dir[1, i].OwningRow.Height = 19;
                collectPanel.gridView_search_dir[2, i].Value = "...";
                collectPanel.gridView_search_dir[2, i].ToolTipText = "路径设置";
                collectPanel.gridView_search_dir[1, i].Value = string.Empty;
                collectPanel.gridView_search_dir[0, i].Value = false;
            }

            for (int i = 0; i < searchPath.Length; i++)
            {
                var check = IniSettings.GetIniSettingType(_iniFile, "SearchDirs" + _type, searchPath[i], false);
                collectPanel.gridView_search_dir[1, i].Value = searchPath[i];
                collectPanel.gridView_search_dir[0, i].Value = check;
            }
            collectPanel.gridView_search_dir.Rows[0].Selected = false;
        }

        /// <summary>
        /// Commits any pending cell edit, then deletes and rewrites the whole section, so emptied
        /// rows disappear. Only rows whose path passes IsLegalPath are written, each keyed by path
        /// with its check state as value. Duplicate paths share one key, and the last row's state
        /// wins.
        /// </summary>
        private void SaveSearchDirs()
        {
            collectPanel.gridView_search_dir.EndEdit();
            IniSettings.DelIniSetting(_iniFile, "SearchDirs" + _type);
            for (int i = 0; i < collectPanel.gridView_search_dir.RowCount; i++)
            {
                string path = collectPanel.gridView_search_dir.GetFormattedValue(1, i);
                if (AssetPath.IsLegalPath(path))
                {
                    IniSettings.SetIniSetting(_iniFile, "SearchDirs" + _type, path,
                        collectPanel.gridView_search_dir.GetCheckState(0, i));
                }
            }
        }

        /// <summary>
        /// Opens the folder browser at the current text. A cancelled dialog or an empty selection
        /// leaves the text unchanged. Setting the text fires edt_tx_path_TextChanged, which saves
        /// it.
        /// </summary>
        private void btn_set_path_Click(object sender, EventArgs e)
        {
            collectPanel.FolderBrowserDialog.SelectedPath = collectPanel.textBoxCollectPath.Text;

            if (collectPanel.FolderBrowserDialog.ShowDialog(this) == DialogResult.OK &&
                !string.IsNullOrEmpty(collectPanel.FolderBrowserDialog.SelectedPath))
            {
                collectPanel.textBoxCollectPath.Text = collectPanel.FolderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Saves each edit at once and copies the full text into the tooltip.
        /// </summary>
        private void edt_tx_path_TextChanged(object sender, EventArgs e)
        {
            IniSettings.SetIniSetting(_iniFile, _type.ToString(), "CollectPath", collectPanel.textBoxCollectPath.Text);
            toolTip1.SetToolTip(collectPanel.textBoxCollectPath, collectPanel.textBoxCollectPath.Text);
        }

        private void edt_sub_folder_TextChanged(object sender, EventArgs e)
        {
            IniSettings.SetIniSetting(_iniFile, _type.ToString(), "SubFolder",
                                      collectPanel.textBoxCollectSubdirectory.Text);

            toolTip1.SetToolTip(collectPanel.textBoxCollectSubdirectory,
                                      collectPanel.textBoxCollectSubdirectory.Text);
        }

        //установка текстовых({имя файла}/{путь к файлу}) параметров в управляющих элементов
        private void SetRelativePath_Click(object sender, EventArgs e)
        {
            // Resets both boxes to the FilePath and FileName tokens, which GetCollectFullPath
            // later expands from the parent file. Both TextChanged handlers save the tokens.
            collectPanel.textBoxCollectPath.Text = "FilePath";
            collectPanel.textBoxCollectSubdirectory.Text = "FileName";
        }

        /// <summary>
        /// The collect and search toggles rerun UpdateCollectPanel and save their own key; the
        /// subfolder toggle only saves. The start button is enabled whenever collect or search is
        /// checked.
        /// </summary>
        private void SettingsChanged(object sender, EventArgs e)
        {
            if (sender.Equals(CollectFiles) || sender.Equals(SearchRelink))
            {
                UpdateCollectPanel();

                if (sender.Equals(CollectFiles))
                {
                    IniSettings.SetIniSetting(_iniFile, _type.ToString(), "Collect", CollectFiles.Checked);
                }
                else if (sender.Equals(SearchRelink))
                {
                    IniSettings.SetIniSetting(_iniFile, _type.ToString(), "Search", SearchRelink.Checked);
                }
            }

            buttonStartSeacrhRelink.Enabled = CollectFiles.Checked || SearchRelink.Checked;

            if (sender.Equals(SearchInSubdirs))
            {
                IniSettings.SetIniSetting(_iniFile, _type.ToString(), "SearchInSubDirs", SearchInSubdirs.Checked);
            }
        }

        /// <summary>
        /// Saves the search directories and the form size. When the form is maximized or minimized,
        /// RestoreBounds gives the normal-state size, so the next opening does not restore that
        /// size.
        /// </summary>
        private void SaveSettings()
        {
            SaveSearchDirs();

            Size size = Size;
            FormWindowState state = WindowState;

            if (new[] { FormWindowState.Maximized, FormWindowState.Minimized }.Contains(state))
            {
                size = RestoreBounds.Size;
            }

            IniSettings.SetIniSetting(_iniFile, _type.ToString(), "FormSize", size);
        }

        /// <summary>
        /// Enables the collect controls (path box, browse button, subfolder box, labels and
        /// relative-path button) only when collecting. It enables the search grid and its label
        /// only when searching, and the start button when either is on. The path box is resized to
        /// end one pixel before the browse button while the panel's layout is suspended.
        /// </summary>
        private void UpdateCollectPanel()
        {
            collectPanel.SuspendLayout();

            TextBoxWrapper text1 = CollectPathTextBox;
            System.Windows.Forms.Button button1 = SetPath;
            Label label1 = LabelMapDir;
            TextBoxWrapper text2 = CollectSubFolder;
            bool flag;
            bool collectStatus;

            SetRelativePath.Enabled = collectStatus = CollectLabel.Enabled = CollectFiles.Checked;

            var stateChanged = flag = collectStatus;
            text2.Enabled = stateChanged;

            bool enable = label1.Enabled = stateChanged;

            button1.Enabled = enable;
            text1.Enabled = enable;

            Label label = SearchDirLabel;
            var enabled = SearchRelink.Checked;
            SearchDirsGrid.Enabled = enabled;
            label.Enabled = enabled;

            collectPanel.panelCollectTextBox.Enabled = CollectFiles.Checked;
            collectPanel.textBoxCollectPath.Width = collectPanel.btnSetCollectPath.Location.X - 1;

            buttonStartSeacrhRelink.Enabled = CollectFiles.Checked || SearchRelink.Checked;
            collectPanel.ResumeLayout(false);
            collectPanel.PerformLayout();

            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Disposes the cached split button when the handle goes away, unless it is already
        /// disposed.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_viewStyleButton != null && !_viewStyleButton.IsDisposed)
            {
                _viewStyleButton.Dispose();
            }

            base.OnHandleDestroyed(e);
        }
    }
}
