/*
 * Shows details of the selected asset in a status panel. There are nine caption/value label pairs,
 * a categories row, folder counts and sizes, a comment box with save, cancel and template buttons,
 * and a progress bar drawn onto the status line. The owner calls UpdateData with the current item.
 * It picks a fill method by the asset's runtime type; that method writes captions from
 * DescriptionAttribute texts through GetCustomAttribute and values from the asset, and
 * UpdateFavorites then fills the categories row. ResetData clears values and, when given a type,
 * first fills from a blank instance of it so the captions match. Clicks on category names and
 * bitmap values become the AssignCategoryClick and ManageAssetsClick events.
 */
namespace Prinotix.Manager.ToolStripStatus {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Prinotix.Forms;
    using Manager.AssetData;
    using Manager.Assets;
    using ManagedServices;
    using Resources.Properties;
    using _Forms_Extensions = Prinotix.Forms.Extensions.ControlExtensions;
    using TextRenderer = System.Windows.Forms.TextRenderer;
    using Label = System.Windows.Forms.Label;

    public sealed partial class StatusDataPanel : UserControl {
        /// <summary>
        /// Caption labels in slot order 0 to 8, and the fill methods reach a pair by index into
        /// this list. For example, allLabels[2] is the third caption, the Modified row for most
        /// types. Reordering the list moves data to other rows. In the designer, slots 0-2 sit in
        /// layoutPanelData1, 3-5 in layoutPanelData2, and 6, 7 and labelCats in layoutPanelData3.
        /// </summary>
        private readonly List<Label> allLabels;
        /// <summary>
        /// Maps each caption label to the label beside it that shows its value. Every caption in
        /// allLabels is a key, so the dataLabels[lbl] lookup in ResetData's loop finds each one.
        /// </summary>
        private readonly Dictionary<Label, Label> dataLabels;
        /// <summary>
        /// Last recorded panel width; StatusDataPanel_SizeChanged updates it only when the width
        /// moves by 20 pixels or more.
        /// </summary>
        private int _prevWidth;
        private readonly int _prevWidth1;
        private readonly int _prevWidth2;
        private readonly int _prevWidth3;

        /// <summary>
        /// Blank data instances built once in the constructor. ResetData runs the matching fill
        /// method on them so a type's captions appear while its values stay empty.
        /// </summary>
        private AssetDataFile defaultAssetData;
        private MaxDataFile defaultMaxData;
        private ProxyDataFile defaultProxyData;
        private ModelDataFile defaultModelData;
        private VrscanDataFile defaultVrscanData;
        private MaterialDataFile defaultMaterialData;
        private TextureDataFile defaultTextureData;
        private IesDataFile defaultIesData;

        private Prinotix.Forms.Label label3dsMax;
        private Prinotix.Forms.WrapperRichTextBox commentTextBox;
        private Panel panelCommentButtons;
        private Prinotix.Forms.GroupBox groupBoxInformation;
        private Prinotix.Forms.Label labelCameras;
        private Prinotix.Forms.Label labelCategories;
        private Prinotix.Forms.Label labelCats;
        private Prinotix.Forms.Label labelFaces;
        private Prinotix.Forms.Label labelLights;
        private Prinotix.Forms.Label labelModified;
        private Prinotix.Forms.Label labelObjects;
        private Prinotix.Forms.Label labelRenderer;
        private Prinotix.Forms.Label labelVertices;
        private Prinotix.Forms.GroupBox groupBoxDirectoryData;
        private TableLayoutPanelEx tableLayoutPanelEx1;
        private Prinotix.Forms.Label labelItemsNum;
        private Prinotix.Forms.Label labelSelectionSize;
        private Prinotix.Forms.Label labelTotalSize;
        private Prinotix.Forms.Label labelTotSize;
        private Prinotix.Forms.Label labelSelSize;
        private Prinotix.Forms.Label labelItems;
        private TableLayoutPanelEx layoutPanelData1;
        private TableLayoutPanelEx layoutPanelData2;
        private TableLayoutPanelEx layoutPanelData3;
        private TableLayoutPanelEx layoutPanelDataTop;
        private Prinotix.Forms.Label label1;
        private Prinotix.Forms.Label label2;
        private Prinotix.Forms.Label label3;
        private Prinotix.Forms.Label label4;
        private Prinotix.Forms.Label label5;
        private Prinotix.Forms.Label label6;
        private Prinotix.Forms.Label label7;
        private Prinotix.Forms.Label label8;
        private ToolTipAdvanced _toolTip;
        private Panel panelRight;
        public Prinotix.Forms.Label StatusTextLine;
        public Prinotix.Forms.Label ProgrammTextLine;
        private Prinotix.Forms.GroupBox groupBoxAssetButtons;
        private Prinotix.Forms.CheckBox searchCollectBtn;
        private Panel panelAssetButtons;
        private ToolStripEx toolStripSaveButtons;
        private ToolStripSplitButtonEx btnSaveDescription;
        private ToolStripMenuItem btnDskSaveAsTemplate;
        private ToolStripButton btnCancelDescription;
        private ToolStripMenuItem useTemplate;
        private Panel panelCommentTextBox;
        /// <summary>
        /// Construct
        /// </summary>
        public StatusDataPanel() {
            // Must come first, because every control the lines below touch is created inside
            // InitializeComponent.
            InitializeComponent();

            // The designer leaves this caption blank, so its first text is set here;
            // UpdateFavorites later rewrites it as "Categories: ".
            labelCats.Text = "Categories:";
            StatusTextLine.DisplayStyle = ToolStripItemDisplayStyle.Text;
            StatusTextLine.Image = Resources.thread_status;

            // This order fixes the slot indices used by the fill methods. No fill method goes past
            // index 7, so labelCats (slot 8) is written only by UpdateFavorites, ResetData and
            // this constructor.
            allLabels = new List<Label>() {
                label1,
                label2,
                label3,
                label4,
                label5,
                label6,
                label7,
                label8,
                labelCats
            };

            dataLabels = new Dictionary<Label, Label>() {
                {label1, label3dsMax},
                {label2, labelRenderer},
                {label3, labelModified},
                {label4, labelFaces},
                {label5, labelVertices},
                {label6, labelObjects},
                {label7, labelCameras},
                {label8, labelLights},
                {labelCats, labelCategories}
            };

            // Widths are captured after InitializeComponent, so they hold the designer sizes, for
            // example 1081 for the panel.
            _prevWidth = Size.Width;
            _prevWidth1 = layoutPanelData1.Width;
            _prevWidth2 = layoutPanelData2.Width;
            _prevWidth3 = layoutPanelData3.Width;

            // Paints the panel through an off-screen buffer, which keeps the frequent label
            // rewrites from flickering.
            DoubleBuffered = true;

            // Built with null so they carry no file values. The cast on the ModelDataFile argument
            // picks the constructor overload that takes a ListItemBase, since a bare null would
            // not choose between overloads.
            defaultAssetData = new AssetDataFile(null);
            defaultMaxData = new MaxDataFile(null);
            defaultProxyData = new ProxyDataFile(null);
            defaultModelData = new ModelDataFile((Manager.ShellControls.ListItemBase)null);
            defaultVrscanData = new VrscanDataFile(null);
            defaultMaterialData = new MaterialDataFile(null);
            defaultTextureData = new TextureDataFile(null);
            defaultIesData = new IesDataFile(null);
        }

        /// <summary>
        /// Small width changes are ignored. A move from 1081 to 1095 (14 pixels) keeps the old
        /// value, while 1081 to 1110 (29 pixels) stores 1110.
        /// </summary>
        private void StatusDataPanel_SizeChanged(object sender, EventArgs e) {
            if (Math.Abs(_prevWidth - Size.Width) < 20) return;

            _prevWidth = Size.Width;
        }

        #region Properties

        /// <summary>
        /// Get collect panel button
        /// </summary>
        public Prinotix.Forms.CheckBox CollectPanelButton
        {
            // These getters hand out the designer's controls so the owner can wire their events
            // and read their state; each call returns the same instance.
            get { return searchCollectBtn; }
        }

        public WrapperRichTextBox CommentTextBox {
            get { return commentTextBox; }
        }

        /// <summary>
        /// Get save button
        /// </summary>
        public ToolStripSplitButtonEx SaveCommentButton {
            get { return btnSaveDescription; }
        }

        /// <summary>
        /// Written by UpdateData on every call, including the call that falls back to ResetData for
        /// a missing asset.
        /// </summary>
        public bool Multiselection { get; private set; }

        /// <summary>
        /// Get panel with save buttons
        /// </summary>
        public Panel PanelSaveButtons {
            get { return panelCommentButtons; }
        }

        /// <summary>
        /// Get save as template button
        /// </summary>
        public ToolStripMenuItem TemplateCommentButton {
            get { return btnDskSaveAsTemplate; }
        }

        /// <summary>
        /// Get caheckbox for use template
        /// </summary>
        public ToolStripMenuItem UseTemplateCheckbox {
            get { return useTemplate; }
        }

        /// <summary>
        /// Get cancel button
        /// </summary>
        public ToolStripButton CancelCommentButton {
            get { return btnCancelDescription; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Update all data in the panel
        /// </summary>
        /// <param name="itemData">Current element</param>
        /// <param name="defaultData">Flag for default data (for multiselect)</param>
        public void UpdateData(ItemData itemData, bool defaultData = false, bool multiSelection = false) {
            // Recorded before any early return, so the flag follows the latest call even when
            // nothing is shown.
            Multiselection = multiSelection;
            // A null item or a null Asset goes to ResetData with no type. That clears the values
            // and handlers but leaves the captions with their last text. Drawing has not been
            // suspended yet on this path.
            if (itemData?.Asset == null) {
                ResetData();
                return;
            }
            // Drawing is suspended here, and each of the three later exits calls ResumeDrawing, so
            // a new return added below must do the same.
            _Forms_Extensions.SuspendDrawing(this);
            AssetData data;
            bool assignCategory;
            // This path shows the captions of the item's type with blank values and then fills
            // only shared fields: the modified date, the categories, and for five types the file
            // type.
            if (defaultData) {
                // Items flagged IsAsset show only the AssetListItem template, with no date or
                // categories.
                if (itemData.IsAsset) {
                    ResetData(typeof(AssetListItem));
                    _Forms_Extensions.ResumeDrawing(this);
                    return;
                } else {
                    // ResetData compares this runtime type with ==, so a type it does not list
                    // gets no template captions.
                    Type assetType = itemData.Asset.GetType();
                    ResetData(assetType);

                    // The asset is passed as an AssetDataFile, and UpdateDateModified reads
                    // Modified from that argument, so on this path the asset needs to be one.
                    UpdateDateModified(itemData.Asset as AssetDataFile, label3);
                    UpdateFavorites(itemData.Favorites, itemData.Asset != null, itemData.Asset.CanAssignCategory);
                    // These checks use exact type equality, unlike the `is` checks on the normal
                    // path, so a subclass of any of these types matches none of them and its
                    // file-type row stays blank. The caption is set again and the value refilled
                    // because ResetData just cleared the value and its tooltip.
                    if (assetType == typeof(ProxyDataFile)) {
                        ProxyDataFile proxyData = (ProxyDataFile)itemData.Asset;
                        label1.Text = GetCustomAttribute(assetType, "FileType");
                        dataLabels[label1].Text = proxyData.FileType;
                        _toolTip.SetToolTip(dataLabels[label1], proxyData.FileType);
                    } else if (assetType == typeof(ModelDataFile)) {
                        ModelDataFile modelData = (ModelDataFile)itemData.Asset;
                        label1.Text = GetCustomAttribute(assetType, "FileType");
                        dataLabels[label1].Text = modelData.FileType;
                        _toolTip.SetToolTip(dataLabels[label1], modelData.FileType);
                    } else if (assetType == typeof(VrscanDataFile)) {
                        VrscanDataFile vrscanData = (VrscanDataFile)itemData.Asset;
                        label1.Text = GetCustomAttribute(assetType, "FileType");
                        dataLabels[label1].Text = vrscanData.FileType;
                        _toolTip.SetToolTip(dataLabels[label1], vrscanData.FileType);
                    } else if (assetType == typeof(TextureDataFile)) {
                        TextureDataFile textureData = (TextureDataFile)itemData.Asset;
                        label1.Text = GetCustomAttribute(assetType, "FileType");
                        dataLabels[label1].Text = textureData.FileType;
                        _toolTip.SetToolTip(dataLabels[label1], textureData.FileType);
                    } else if (assetType == typeof(AssetDataFile)) {
                        // This local has the same name as the field and hides it inside this
                        // block, so the field's blank template is not touched.
                        AssetDataFile defaultAssetData = (AssetDataFile)itemData.Asset;
                        label1.Text = GetCustomAttribute(assetType, "FileType");
                        dataLabels[label1].Text = defaultAssetData.FileType;
                        _toolTip.SetToolTip(dataLabels[label1], defaultAssetData.FileType);
                    }
                    _Forms_Extensions.ResumeDrawing(this);
                    return;
                }
            }

            // Normal path: the item's own values are shown.
            data = itemData.Asset;

            // Tooltips from the previous item are blanked before the fill methods set new ones, so
            // a value that gets no tooltip in the new fill shows none.
            ClearToolTips();

            (dataLabels[label6] as Prinotix.Forms.Label).Underline = false;
            // Removes the link look that UpdateMaxData gives the bitmaps value of the previous
            // item.
            dataLabels[label6].Cursor = Cursors.Default;

            // The category handlers are detached here, and UpdateFavorites attaches them again at
            // the end if the asset allows categories.
            dataLabels[labelCats].MouseClick -= CategoriesButton_Click;
            labelCats.Cursor = Cursors.Default;
            labelCats.Underline = false;
            labelCats.MouseClick -= CategoriesButton_Click;

            // UpdateMaxData and UpdateMaterialData attach ManageAssetsButton_Click with +=.
            // Removing it first keeps at most one subscription per label, and removing a handler
            // that is not attached has no effect.
            dataLabels[label6].Click -= ManageAssetsButton_Click;
            dataLabels[label3].Click -= ManageAssetsButton_Click;

            // Undo what UpdateMaterialData may have left on the third value and the middle column.
            dataLabels[label3].Enabled = true;
            dataLabels[label3].Cursor = Cursors.Default;
            (dataLabels[label3] as Prinotix.Forms.Label).Underline = false;
            // 100 / 3f gives about 33.33 percent per row, the designer's equal split;
            // UpdateMaterialData changes these rows to 100, 0 and 0.
            foreach (RowStyle row in layoutPanelData2.RowStyles) {
                row.Height = 100 / 3f;
            }
            // Restores the middle alignments that UpdateMaterialData turns into TopRight and
            // TopLeft.
            label4.TextAlign = ContentAlignment.MiddleRight;
            dataLabels[label4].TextAlign = ContentAlignment.MiddleLeft;

            // IsAsset is tested first, so asset-tab items go to UpdateExternalLinkData whatever
            // their data type. The other checks use `is`. The final else casts to AssetDataFile,
            // which throws InvalidCastException for any other type.
            if (itemData.IsAsset) {
                UpdateExternalLinkData(data);
            } else if (data is MaxDataFile) {
                UpdateMaxData(data);
            } else if (data is ProxyDataFile) {
                UpdateProxyData(data);
            } else if (data is ModelDataFile) {
                UpdateModelData(data);
            } else if (data is VrscanDataFile) {
                UpdateVrscanData(data);
            } else if (data is MaterialDataFile) {
                UpdateMaterialData(data);
            } else if (data is TextureDataFile) {
                UpdateTextureData(data);
            } else if (data is IesDataFile) {
                UpdateIesData(data);
            } else {
                UpdateDefaultAssetData(data);
            }

            // UpdateFavorites runs after the type fill, so the categories row is set last and no
            // fill method overwrites it.
            assignCategory = itemData.Asset != null && itemData.Asset.CanAssignCategory;
            UpdateFavorites(itemData.Favorites, itemData.Asset != null,assignCategory);
            _Forms_Extensions.ResumeDrawing(this);
        }

        /// <summary>
        /// Update favorites button
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="hasSelection"></param>
        /// <param name="canAssignCategory"></param>
        public void UpdateFavorites(FavoritesData[] categories, bool hasSelection, bool canAssignCategory = true) {
            // Tag is cleared on each call so that a category array from a previous item is never
            // used in CategoriesButton_Click's hit test.
            labelCats.Text = "Categories: ";
            dataLabels[labelCats].Tag = null;
            // With no categories and nothing selected, the row is blanked, both click handlers are
            // dropped, and the method returns before any tooltip or Tag is set.
            if (categories == null || categories.Length == 0) {
                if (!hasSelection) {
                    dataLabels[labelCats].Text = string.Empty;
                    dataLabels[labelCats].Cursor = Cursors.Default;
                    dataLabels[labelCats].MouseClick -= CategoriesButton_Click;
                    labelCats.Cursor = Cursors.Default;
                    labelCats.Underline = false;
                    labelCats.MouseClick -= CategoriesButton_Click;
                    return;
                }
            }

            string text = string.Empty;

            // The single & evaluates both sides and gives the same result as &&. The else branch
            // is reached only with a non-empty array, because the empty case with no selection
            // returned above. For example, names "Wood" and "Metal" become "Wood, Metal".
            if ((categories == null || categories.Length == 0) & hasSelection) {
                if (canAssignCategory) {
                    text = "Add to Category";
                } else {
                    text = string.Empty;
                }
            } else {
                text = string.Join(", ", categories.Select(cat => cat.Name));
            }

            dataLabels[labelCats].Text = text;
            dataLabels[labelCats].Cursor = Cursors.Default;
            // Detaching here and attaching below means repeated calls leave at most one
            // CategoriesButton_Click subscription on each of the two labels.
            dataLabels[labelCats].MouseClick -= CategoriesButton_Click;
            labelCats.Cursor = Cursors.Default;
            labelCats.Underline = false;

            labelCats.MouseClick -= CategoriesButton_Click;
            // When categories can be assigned, both labels become hand-cursor links. The value
            // label's tooltip shows its full text, which its AutoEllipsis may cut short. Tag
            // carries the array for the click hit test. Tag is null in the "Add to Category" case,
            // so a click there sends an empty FavoritesData.
            if (canAssignCategory) {
                _toolTip.SetToolTip(dataLabels[labelCats], dataLabels[labelCats].Text);
                dataLabels[labelCats].Cursor = Cursors.Hand;
                dataLabels[labelCats].MouseClick += CategoriesButton_Click;
                dataLabels[labelCats].Tag = categories;

                labelCats.Cursor = Cursors.Hand;
                labelCats.Underline = true;

                labelCats.MouseClick += CategoriesButton_Click;
                _toolTip.SetToolTip(labelCats,"Manage Categories");
            } else {
                // Otherwise only the caption's "Manage Categories" tooltip is removed; the value
                // label keeps whatever tooltip it had.
                _toolTip.SetToolTip(labelCats,null);
            }
        }

        /// <summary>
        /// Reset data for selected file type 
        /// </summary>
        /// <param name="type">File type</param>
        public void ResetData(Type type = null, bool allowMatRelink = false) {
            // Re-enables every caption and value. The one value a fill can disable, the material
            // bitmaps slot, is handled after this loop, so a disable from the template fill below
            // survives.
            foreach (Label lbl in allLabels) {
                lbl.Enabled = true;
                dataLabels[lbl].Enabled = true;
            }

            // The template fill sets the captions for the type; the steps after it clear the
            // values, tooltips and handlers it produced.
            if (type != null) {
                if (type == typeof(AssetListItem)) {
                    // AssetListItem is answered with the blank AssetDataFile through
                    // UpdateExternalLinkData, giving the Status, FileType and Modified captions
                    // used on the asset tab.
                    UpdateExternalLinkData(defaultAssetData);
                } else if (type == typeof(MaxDataFile)) {
                    UpdateMaxData(defaultMaxData);
                } else if (type == typeof(ProxyDataFile)) {
                    UpdateProxyData(defaultProxyData);
                } else if (type == typeof(ModelDataFile)) {
                    UpdateModelData(defaultModelData);
                } else if (type == typeof(VrscanDataFile)) {
                    UpdateVrscanData(defaultVrscanData);
                } else if (type == typeof(MaterialDataFile)) {
                    UpdateMaterialData(defaultMaterialData, allowMatRelink);
                } else if (type == typeof(TextureDataFile)) {
                    UpdateTextureData(defaultTextureData);
                } else if (type == typeof(IesDataFile)) {
                    UpdateIesData(defaultIesData);
                }
            }

            // Clears the tooltips the template fill just set, for example the blank file-type
            // tooltip.
            ClearToolTips();

            dataLabels[label1].Text = string.Empty;
            dataLabels[label2].Text = string.Empty;
            // For materials the third value shows the "Manage Assets" text instead of being empty.
            // For Max files the sixth value is cleared and underlined with the default cursor. For
            // every other type, including null, the third and sixth values are plain.
            if (type == typeof(MaterialDataFile)) {
                dataLabels[label3].Text = "Manage Assets";
            } else if (type == typeof(MaxDataFile)) {
                dataLabels[label6].Text = string.Empty;
                (dataLabels[label6] as Prinotix.Forms.Label).Underline = true;
                dataLabels[label6].Cursor = Cursors.Default;
            } else {
                dataLabels[label3].Text = string.Empty;
                (dataLabels[label3] as Prinotix.Forms.Label).Underline = false;
                dataLabels[label3].Cursor = Cursors.Default;

                (dataLabels[label6] as Prinotix.Forms.Label).Underline = false;
                dataLabels[label6].Cursor = Cursors.Default;
            }
            dataLabels[label4].Text = string.Empty;
            dataLabels[label5].Text = string.Empty;
            dataLabels[label6].Text = string.Empty;
            // Restores equal rows after UpdateMaterialData's 100/0/0 split, so even a material
            // reset ends with three equal rows.
            foreach (RowStyle row in layoutPanelData2.RowStyles) {
                row.Height = 100 / 3f;
            }

            label4.TextAlign = ContentAlignment.MiddleRight;
            dataLabels[label4].TextAlign = ContentAlignment.MiddleLeft;
            dataLabels[label7].Text = string.Empty;
            dataLabels[label8].Text = string.Empty;

            // The categories value is cleared without changing its caption; unlike UpdateData,
            // this path does not call UpdateFavorites.
            dataLabels[labelCats].Text = string.Empty;
            dataLabels[labelCats].MouseClick -= CategoriesButton_Click;
            labelCats.Cursor = Cursors.Default;
            labelCats.Underline = false;
            labelCats.MouseClick -= CategoriesButton_Click;

            // Drops the ManageAssetsButton_Click handler that the template fill may have attached
            // to the third or sixth value.
            dataLabels[label6].Click -= ManageAssetsButton_Click;
            dataLabels[label3].Click -= ManageAssetsButton_Click;

            // Relink is applied again after that removal. When allowMatRelink is true,
            // UpdateMaterialData attaches the handler, the removal above detaches it, and
            // UpdateMaterialDataRelink re-enables the label and attaches it once more, leaving one
            // subscription.
            if (allowMatRelink && type == typeof(MaterialDataFile)) {
                UpdateMaterialDataRelink();
            }
        }

        /// <summary>
        /// Update number of items in folder
        /// </summary>
        /// <param name="text"></param>
        public void UpdateItemsData(string text) {
            // Counts and sizes arrive as formatted text and are shown as given; no parsing or unit
            // conversion happens here.
            labelItemsNum.Text = text;
        }

        /// <summary>
        /// Update size of selection
        /// </summary>
        /// <param name="size">Size of selection</param>
        public void UpdateSelectionSize(string size) {
            labelSelectionSize.Text = size;
        }

        /// <summary>
        /// Update total size of folder
        /// </summary>
        /// <param name="size"></param>
        public void UpdateTotalSize(string size) {
            labelTotalSize.Text = size;
        }

        /// <summary>
        /// Refresh and switch panel data for another tabs
        /// </summary>
        /// <param name="assetTab">Is asset tab?</param>
        public void SwitchPanel(bool assetTab) {
            // The asset tab starts from the AssetListItem captions with blank values; other tabs
            // keep what they show.
            if (assetTab) ResetData(typeof(AssetListItem));

            // The categories value is underlined as a link everywhere except on the asset tab.
            labelCategories.Underline = !assetTab;
            (dataLabels[labelCats] as Label).Cursor = Cursors.Default;

            // Layout is suspended during the three visibility changes below so the information
            // group and its table lay out once, on resume.
            groupBoxInformation.SuspendLayout();
            layoutPanelDataTop.SuspendLayout();

            // On the asset tab the Search&Collect button replaces the comment box, and the third
            // column (slots 6-8, including categories) is hidden. That is the column
            // UpdateExternalLinkData leaves unfilled.
            panelAssetButtons.Visible = assetTab;
            panelCommentTextBox.Visible = !assetTab;
            layoutPanelData3.Visible = !assetTab;

            groupBoxInformation.ResumeLayout(true);
            layoutPanelDataTop.ResumeLayout(true);
        }

        /// <summary>
        /// UpdateProgress paints straight onto the label's window and stores nothing. Invalidating
        /// and refreshing makes the label paint itself again, which wipes the bar and its text.
        /// </summary>
        public void ResetProgress() {
            StatusTextLine.Invalidate();
            StatusTextLine.Refresh();
        }
        /// <summary>
        /// Drawing progress line
        /// </summary>
        /// <param name="progressData"></param>
        /// <param name="directory"></param>
        public void UpdateProgress(int progressData, string directory) {
            // GetProgress turns the raw value into a bar width in pixels. A width under 1,
            // including the 0 returned for a zero input or a too-narrow label, draws nothing.
            double progress = GetProgress(progressData);
            if (progress < 1) return;

            // Drawing through a Graphics made from the window handle happens outside the normal
            // paint cycle, so the result lasts only until the label next repaints.
            using (var g = Graphics.FromHwnd(StatusTextLine.Handle)) {
                // Skips drawing when the visible clip has no height, for example while the label
                // is collapsed.
                if (g.VisibleClipBounds.Height < 1.0f) return;
                Rectangle r = StatusTextLine.ClientRectangle;
                // The bar and text start 2 pixels below the top of the label.
                r.Y = 2;

                // The frame is composed in a buffer and copied in one step by Render, so the clear
                // and redraw never show half done.
                using (var buffer = BufferedGraphicsManager.Current.Allocate(g, r))
                using (var e = buffer.Graphics) {
                    RectangleF rect = new RectangleF(r.X, r.Y, (float)progress, r.Height);

                    // Clearing with the label's background first erases the previous bar, so a
                    // shorter bar can replace a longer one.
                    e.Clear(StatusTextLine.BackColor);

                    using (SolidBrush brush = new SolidBrush(Color.DeepSkyBlue)) {
                        e.FillRectangle(brush, rect);
                    }

                    // NoWrap keeps the directory on one line. EllipsisPath shortens a long path by
                    // cutting its middle and keeping the final part visible.
                    using (var format = new StringFormat(StringFormatFlags.NoWrap) {
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Center,
                        Trimming = StringTrimming.EllipsisPath
                    }) {
                        // The text starts 10 pixels in from the left, over the bar, and its width
                        // is reduced by the same amount so it stays inside the label.
                        const int pad = 10;
                        rect = new RectangleF(r.X + pad, r.Y, r.Width - pad, r.Height);

                        using (var brush = new SolidBrush(ForeColor)) {
                            e.DrawString(directory, Font, brush, rect, format);
                        }
                    }
                    buffer.Render(g);
                }
            }
        }
        /// <summary>
        /// Get current progress data
        /// </summary>
        /// <param name="progress">Data for convert progress</param>
        /// <returns>Current progress</returns>
        private double GetProgress(double progress) {
            // The usable length is the label width minus 15; the scale divisor starts at 2.5 and
            // grows on each pass of the loop below.
            double scale = 2.5;
            // Values below the limit are doubled, others divided by 1.51. With a width of 315 the
            // limit is 300: an input of 100 becomes 200, and 400 becomes about 264.9.
            if (StatusTextLine.Width - 15 > progress) {
                progress *= 2;
            } else {
                progress /= 1.51;
            }
            // While the value reaches the limit it is divided by 2.5, then 3.0, 3.5 and so on, so
            // the result ends below the limit. With limit 300, an input of 1000 becomes about
            // 662.3 and then about 264.9 after one pass.
            while (progress >= (StatusTextLine.Width - 15)) {
                progress /= scale;
                scale += 0.5;
                // With a label 15 pixels wide or narrower there is no room for a bar, so 0 is
                // returned and UpdateProgress draws nothing.
                if (StatusTextLine.Width - 15 <= 0) return 0;
            }
            return progress;
        }

        /// <summary>
        /// Sets a blank tooltip on each value label. Caption tooltips, such as "Manage Categories"
        /// on labelCats, are left for UpdateFavorites to manage.
        /// </summary>
        private void ClearToolTips() {
            foreach (KeyValuePair<Label, Label> label in dataLabels) {
                if (label.Value != null) {
                    _toolTip.SetToolTip(label.Value,string.Empty);
                }
            }
        }

        #region UpdateData
        /// <summary>
        /// Updatet data for Default Asset file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateDefaultAssetData(AssetData assetData) {
            // Fallback fill that shows only the file type and the modified date; slots 1 and 3-7
            // have both caption and value blanked. The cast requires an AssetDataFile.
            AssetDataFile defaultAssetData = (AssetDataFile)assetData;
            Type assetType = assetData.GetType();

            var l1 = allLabels[0];
            l1.Text = GetCustomAttribute(assetType, "FileType");
            dataLabels[l1].Text = defaultAssetData.FileType;
            _toolTip.SetToolTip(dataLabels[l1], defaultAssetData.FileType);

            var l2 = allLabels[1];
            l2.Text = string.Empty;
            dataLabels[l2].Text = string.Empty;

            var l3 = allLabels[2];
            UpdateDateModified(defaultAssetData, l3);

            var l4 = allLabels[3];
            l4.Text = string.Empty;
            dataLabels[l4].Text = string.Empty;

            var l5 = allLabels[4];
            l5.Text = string.Empty;
            dataLabels[l5].Text = string.Empty;

            var l6 = allLabels[5];
            l6.Text = string.Empty;
            dataLabels[l6].Text = string.Empty;

            var l7 = allLabels[6];
            l7.Text = string.Empty;
            dataLabels[l7].Text = string.Empty;

            var l8 = allLabels[7];
            l8.Text = string.Empty;
            dataLabels[l8].Text = string.Empty;
        }

        /// <summary>
        /// Updatet data for Max file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateMaxData(AssetData assetData) {
            // Max file fill. Zero counts are shown as blank rather than "0"; this applies to
            // version, faces, vertices, objects and lights.
            MaxDataFile maxData = (MaxDataFile)assetData;
            Type assetType = assetData.GetType();

            var l1 = allLabels[0];
            l1.Text = GetCustomAttribute(assetType, "MaxVersion");
            dataLabels[l1].Text = maxData.MaxVersion == 0 ? string.Empty : maxData.MaxVersion.ToString();

            var l2 = allLabels[1];
            l2.Text = GetCustomAttribute(assetType, "Renderer");
            // The short renderer name is shown in the row, and the full name is in its tooltip.
            dataLabels[l2].Text = maxData.RendererShort;
            _toolTip.SetToolTip(dataLabels[l2], maxData.Renderer);

            var l3 = allLabels[2];
            UpdateDateModified(maxData, l3);

            var l4 = allLabels[3];
            l4.Text = GetCustomAttribute(assetType, "Faces");
            // The n0 format groups thousands and drops decimals using the current culture; for
            // example, 1234567 faces shows as "1,234,567" under en-US.
            dataLabels[l4].Text = maxData.Faces == 0 ? string.Empty : string.Format("{0:n0}", maxData.Faces);

            var l5 = allLabels[4];
            l5.Text = GetCustomAttribute(assetType, "Vertices");
            dataLabels[l5].Text = maxData.Vertices == 0 ? string.Empty : string.Format("{0:n0}", maxData.Vertices);

            var l6 = allLabels[5];
            l6.Text = GetCustomAttribute(assetType, "Bitmaps");
            dataLabels[l6].Text = maxData.Bitmaps;
            // The bitmaps value becomes a link only when HasBitmaps is true, and a click raises
            // ManageAssetsClick. The handler is added with +=, so callers remove it beforehand, as
            // UpdateData and ResetData do.
            dataLabels[l6].Cursor = HasBitmaps(maxData.Bitmaps) ? Cursors.Hand : Cursors.Default;
            (dataLabels[l6] as Prinotix.Forms.Label).Underline = HasBitmaps(maxData.Bitmaps);
            if (HasBitmaps(maxData.Bitmaps)) {
                dataLabels[l6].Click += ManageAssetsButton_Click;
            }

            // Objects goes in slot 6 and Lights in slot 7, and the designer's "Cameras:" and
            // "Lights:" captions are replaced by the attribute texts.
            var l7 = allLabels[6];
            l7.Text = GetCustomAttribute(assetType, "Objects");
            dataLabels[l7].Text = maxData.Objects == 0 ? string.Empty : maxData.Objects.ToString();

            var l8 = allLabels[7];
            l8.Text = GetCustomAttribute(assetType, "Lights");
            dataLabels[l8].Text = maxData.Lights == 0 ? string.Empty : maxData.Lights.ToString();
        }

        /// <summary>
        /// Proxy file fill. The index counter walks slots 0 to 7 in order, and slots 6 and 7 end up
        /// blank.
        /// </summary>
        private void UpdateProxyData(AssetData assetData) {
            ProxyDataFile proxyData = (ProxyDataFile)assetData;

            int index = 0;
            var l1 = allLabels[index];
            l1.Text = GetCustomAttribute(typeof(ProxyDataFile), "FileType");
            dataLabels[l1].Text = proxyData.FileType;
            _toolTip.SetToolTip(dataLabels[l1], proxyData.FileType);

            index++;
            var l2 = allLabels[index];
            l2.Text = GetCustomAttribute(typeof(ProxyDataFile), "HasMaterial");
            // A tri-state flag: null shows blank, true shows "Yes", false shows "No". The model
            // HasMaterial and texture HasAlfa rows work the same way.
            dataLabels[l2].Text = proxyData.HasMaterial.HasValue ? proxyData.HasMaterial.Value ? "Yes" : "No" : string.Empty;

            index++;
            var l3 = allLabels[index];
            UpdateDateModified(proxyData, l3);

            index++;
            var l4 = allLabels[index];
            l4.Text = GetCustomAttribute(typeof(ProxyDataFile), "Faces");
            dataLabels[l4].Text = proxyData.Faces == 0 ? string.Empty : string.Format("{0:n0}", proxyData.Faces);

            index++;
            var l5 = allLabels[index];
            l5.Text = GetCustomAttribute(typeof(ProxyDataFile), "Frames");
            dataLabels[l5].Text = proxyData.Frames == 0 ? string.Empty : string.Format("{0:n0}", proxyData.Frames);

            index++;
            var l6 = allLabels[index];
            l6.Text = GetCustomAttribute(typeof(ProxyDataFile), "BoundingBox");
            dataLabels[l6].Text = proxyData.BoundingBox;

            index++;
            var l7 = allLabels[index];
            l7.Text = string.Empty;
            dataLabels[l7].Text = string.Empty;

            index++;
            var l8 = allLabels[index];
            l8.Text = string.Empty;
            dataLabels[l8].Text = string.Empty;
        }
        /// <summary>
        /// Model file fill. It uses the same rows as the Max fill, except that slot 1 holds
        /// HasMaterial and slot 5 holds the duration.
        /// </summary>
        private void UpdateModelData(AssetData assetData) {
            ModelDataFile modelData = (ModelDataFile)assetData;
            Type assetType = assetData.GetType();

            var l1 = allLabels[0];
            l1.Text = GetCustomAttribute(assetType, "FileType");
            dataLabels[l1].Text = modelData.FileType;
            _toolTip.SetToolTip(dataLabels[l1], modelData.FileType);

            var l2 = allLabels[1];
            l2.Text = GetCustomAttribute(assetType, "HasMaterial");
            dataLabels[l2].Text = modelData.HasMaterial.HasValue ? modelData.HasMaterial.Value ? "Yes" : "No" : string.Empty;

            var l3 = allLabels[2];
            UpdateDateModified(modelData, l3);

            var l4 = allLabels[3];
            l4.Text = GetCustomAttribute(assetType, "Faces");
            dataLabels[l4].Text = modelData.Faces == 0 ? string.Empty : string.Format("{0:n0}", modelData.Faces);

            var l5 = allLabels[4];
            l5.Text = GetCustomAttribute(assetType, "Vertices");
            dataLabels[l5].Text = modelData.Vertices == 0 ? string.Empty : string.Format("{0:n0}", modelData.Vertices);

            var l6 = allLabels[5];
            l6.Text = GetCustomAttribute(assetType, "Duration");
            // The duration gets a " sec" suffix, so 90 shows as "90 sec", while 0 shows blank.
            dataLabels[l6].Text = modelData.Duration == 0 ? string.Empty : string.Format("{0:n0} sec", modelData.Duration);

            var l7 = allLabels[6];
            l7.Text = GetCustomAttribute(assetType, "Objects");
            dataLabels[l7].Text = modelData.Objects == 0 ? string.Empty : modelData.Objects.ToString();

            var l8 = allLabels[7];
            l8.Text = GetCustomAttribute(assetType, "Lights");
            dataLabels[l8].Text = modelData.Lights == 0 ? string.Empty : modelData.Lights.ToString();
        }

        /// <summary>
        /// Turns the material bitmaps value (slot 2) into an enabled link whatever the material's
        /// own relink flag says. Remove-then-add keeps exactly one subscription.
        /// </summary>
        private void UpdateMaterialDataRelink() {
            int index = 2;
            var l3 = allLabels[index];
            dataLabels[l3].Enabled = true;
            dataLabels[l3].Cursor = Cursors.Hand;
            (dataLabels[l3] as Prinotix.Forms.Label).Underline = true;
            dataLabels[l3].Click -= ManageAssetsButton_Click;
            dataLabels[l3].Click += ManageAssetsButton_Click;
        }

        /// <summary>
        /// Updatet data for Material file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateMaterialData(AssetData assetData, bool allowMatRelink = false) {
            // Material fill. Slot 2 holds the bitmaps and not a date, and the middle column is
            // reshaped so the renderer list can take several lines.
            MaterialDataFile materialData = (MaterialDataFile)assetData;
            Type assetType = assetData.GetType();

            int index = 0;
            var l1 = allLabels[index];
            l1.Text = GetCustomAttribute(assetType, "Name");
            dataLabels[l1].Text = materialData.Name;
            _toolTip.SetToolTip(dataLabels[l1], materialData.Name);

            index++;
            var l2 = allLabels[index];
            l2.Text = GetCustomAttribute(assetType, "Type");
            dataLabels[l2].Text = materialData.Type;

            index++;
            var l3 = allLabels[index];
            l3.Text = GetCustomAttribute(assetType, "Bitmaps");
            dataLabels[l3].Text = materialData.Bitmaps;

            // The single | evaluates both flags. A link is made when the material allows relinking
            // or the caller passes allowMatRelink. Otherwise the value is disabled and not
            // underlined; its cursor is reset earlier by UpdateData.
            if (materialData.IsCanRelink | allowMatRelink) {
                dataLabels[l3].Enabled = true;
                dataLabels[l3].Cursor = Cursors.Hand;
                (dataLabels[l3] as Prinotix.Forms.Label).Underline = true;
                dataLabels[l3].Click += ManageAssetsButton_Click;
            } else {
                dataLabels[l3].Enabled = false;
                (dataLabels[l3] as Prinotix.Forms.Label).Underline = false;
            }

            index++;
            // Index 3 is the first slot of the middle column, and l7 names that same label, so the
            // top alignment set below applies to the Renderers row.
            var l4 = allLabels[index];

            var l7 = allLabels[index];
            l4.Text = GetCustomAttribute(assetType, "Renderers");
            // Renderers are joined with line breaks, so {"A","B"} shows on two lines, and the
            // tooltip repeats the full list. An empty array shows blank.
            dataLabels[l4].Text = materialData.Renderers.Length == 0 ? string.Empty : string.Join(Environment.NewLine, materialData.Renderers);
            _toolTip.SetToolTip(dataLabels[l4], dataLabels[l4].Text);

            index++;
            var l5 = allLabels[index];
            // Slots 4 and 5 are cleared, so the middle column shows only the Renderers row.
            l5.Text = string.Empty;
            dataLabels[l5].Text = string.Empty;

            index++;
            var l6 = allLabels[index];
            l6.Text = string.Empty;
            dataLabels[l6].Text = string.Empty;

            (layoutPanelData2.RowStyles[0] as RowStyle).Height = 100;
            (layoutPanelData2.RowStyles[1] as RowStyle).Height = 0;
            (layoutPanelData2.RowStyles[2] as RowStyle).Height = 0;

            // Together with the row heights of 100, 0 and 0 just set, top alignment lets the
            // renderer list fill the column from its top; UpdateData and ResetData undo both.
            l7.TextAlign = ContentAlignment.TopRight;
            dataLabels[l7].TextAlign = ContentAlignment.TopLeft;

            index++;
            // Index 6 clears the first row of the third column. The next step, index 7, writes the
            // modifiers into the Lights row; labelCats is not reached.
            var l8 = allLabels[index];
            l8.Text = string.Empty;
            dataLabels[l8].Text = string.Empty;

            index++;
            var lc = allLabels[index];
            lc.Text = GetCustomAttribute(assetType, "Modifiers");
            // Modifiers are joined with ", " into slot 7.
            dataLabels[lc].Text = string.Join(", ", materialData.Modifiers);
        }

        /// <summary>
        /// Updatet data for Texture file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateTextureData(AssetData assetData) {
            // Texture fill: file type, modified date, dimensions, alpha and bitmap type. Slots 1,
            // 6 and 7 are blank.
            TextureDataFile textureData = (TextureDataFile)assetData;
            Type assetType = assetData.GetType();

            var l1 = allLabels[0];
            l1.Text = GetCustomAttribute(assetType, "FileType");
            dataLabels[l1].Text = textureData.FileType;
            _toolTip.SetToolTip(dataLabels[l1], textureData.FileType);

            var l2 = allLabels[1];
            l2.Text = string.Empty;
            dataLabels[l2].Text = string.Empty;

            var l3 = allLabels[2];
            UpdateDateModified(textureData, l3);

            var l4 = allLabels[3];
            l4.Text = GetCustomAttribute(assetType, "Dimensions");
            dataLabels[l4].Text = textureData.Dimensions;

            var l5 = allLabels[4];
            l5.Text = GetCustomAttribute(assetType, "HasAlfa");
            dataLabels[l5].Text = textureData.HasAlfa.HasValue ? textureData.HasAlfa.Value ? "Yes" : "No" : string.Empty;

            var l6 = allLabels[5];
            l6.Text = GetCustomAttribute(assetType, "BitmapType");
            dataLabels[l6].Text = textureData.BitmapType;

            var l7 = allLabels[6];
            l7.Text = string.Empty;
            dataLabels[l7].Text = string.Empty;

            var l8 = allLabels[7];
            l8.Text = string.Empty;
            dataLabels[l8].Text = string.Empty;
        }

        /// <summary>
        /// Updatet data for VRay proxy/Material file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateVrscanData(AssetData assetData) {
            // VRScan fill. For size and map rows, the first value that is filled in chooses both
            // the caption and the value.
            VrscanDataFile vrscanData = (VrscanDataFile)assetData;
            Type assetType = assetData.GetType();

            var l1 = allLabels[0];
            l1.Text = GetCustomAttribute(assetType, "FileType");
            dataLabels[l1].Text = vrscanData.FileType;
            _toolTip.SetToolTip(dataLabels[l1], vrscanData.FileType);

            var l2 = allLabels[1];
            l2.Text = string.Empty;
            dataLabels[l2].Text = string.Empty;

            var l3 = allLabels[2];
            UpdateDateModified(vrscanData, l3);

            var l4 = allLabels[3];
            // Null, empty and whitespace-only values count as missing. For example, with
            // PhysicalSize blank and SampleSize set, the row shows the SampleSize caption and
            // value. If all three are blank, the PhysicalSize caption appears with an empty value.
            if (!string.IsNullOrWhiteSpace(vrscanData.PhysicalSize)) {
                l4.Text = GetCustomAttribute(assetType, "PhysicalSize");
                dataLabels[l4].Text = vrscanData.PhysicalSize;
            } else if (!string.IsNullOrWhiteSpace(vrscanData.SampleSize)) {
                l4.Text = GetCustomAttribute(assetType, "SampleSize");
                dataLabels[l4].Text = vrscanData.SampleSize;
            } else if (!string.IsNullOrWhiteSpace(vrscanData.EnlargedSize)) {
                l4.Text = GetCustomAttribute(assetType, "EnlargedSize");
                dataLabels[l4].Text = vrscanData.EnlargedSize;
            } else {
                l4.Text = GetCustomAttribute(assetType, "PhysicalSize");
                dataLabels[l4].Text = string.Empty;
            }

            var l5 = allLabels[4];
            l5.Text = GetCustomAttribute(assetType, "HeightMap");
            dataLabels[l5].Text = vrscanData.HeightMap;

            var l6 = allLabels[5];
            // Same choice for the map row: PaintMap, then DiffuseMap, else the PaintMap caption
            // with an empty value.
            if (!string.IsNullOrWhiteSpace(vrscanData.PaintMap)) {
                l6.Text = GetCustomAttribute(assetType, "PaintMap");
                dataLabels[l6].Text = vrscanData.PaintMap;
            } else if (!string.IsNullOrWhiteSpace(vrscanData.DiffuseMap)) {
                l6.Text = GetCustomAttribute(assetType, "DiffuseMap");
                dataLabels[l6].Text = vrscanData.DiffuseMap;
            } else {
                l6.Text = GetCustomAttribute(assetType, "PaintMap");
                dataLabels[l6].Text = string.Empty;
            }

            var l7 = allLabels[6];
            l7.Text = string.Empty;
            dataLabels[l7].Text = string.Empty;

            var l8 = allLabels[7];
            // Flakes goes in slot 7, and slot 6 is left blank.
            l8.Text = GetCustomAttribute(assetType, "Flakes");
            dataLabels[l8].Text = vrscanData.Flakes;
        }

        /// <summary>
        /// Updatet data for Ies file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateIesData(AssetData assetData) {
            // IES fill. It fills all eight slots, with tooltips on the manufacturer and
            // description, which may be longer than their labels.
            IesDataFile iesData = (IesDataFile)assetData;
            Type assetType = assetData.GetType();

            var l1 = allLabels[0];
            l1.Text = GetCustomAttribute(assetType, "Manufacturer");
            dataLabels[l1].Text = iesData.Manufacturer;
            _toolTip.SetToolTip(dataLabels[l1], iesData.Manufacturer);

            var l2 = allLabels[1];
            l2.Text = GetCustomAttribute(assetType, "Type");
            // Type is shown through ToString, so its text depends on how that type formats itself.
            dataLabels[l2].Text = iesData.Type.ToString();

            var l3 = allLabels[2];
            UpdateDateModified(iesData, l3);

            var l4 = allLabels[3];
            l4.Text = GetCustomAttribute(assetType, "Luminous");
            dataLabels[l4].Text = iesData.Luminous;

            var l5 = allLabels[4];
            l5.Text = GetCustomAttribute(assetType, "Power");
            dataLabels[l5].Text = iesData.Power;

            var l6 = allLabels[5];
            l6.Text = GetCustomAttribute(assetType, "Lamps");
            dataLabels[l6].Text = iesData.Lamps;

            var l7 = allLabels[6];
            l7.Text = GetCustomAttribute(assetType, "Description");
            dataLabels[l7].Text = iesData.Description;
            _toolTip.SetToolTip(dataLabels[l7], iesData.Description);

            var l8 = allLabels[7];
            l8.Text = GetCustomAttribute(assetType, "Shape");
            dataLabels[l8].Text = iesData.Shape;
        }

        /// <summary>
        /// Updatet data for Max data XRef/AssetData file
        /// </summary>
        /// <param name="assetData">Asset data</param>
        private void UpdateExternalLinkData(AssetData assetData) {
            // Asset-tab fill. Slot 0 always shows Status, and slots 1-5 depend on the type. Slots
            // 6-8 are not written here; they sit in the third column, which SwitchPanel hides on
            // the asset tab.
            Type assetType = assetData.GetType();

            int index = 0;
            var l1 = allLabels[index];
            l1.Text = GetCustomAttribute(assetType, "Status");
            dataLabels[l1].Text = assetData.Status;

            // Pattern checks run top to bottom. The broad AssetDataFile case is last, and a type
            // matching no case gets only the Status row.
            if (assetData is MaxDataFile maxData) {
                index++;
                var l2 = allLabels[index];
                l2.Text = GetCustomAttribute(assetType, "MaxVersion");
                dataLabels[l2].Text = maxData.MaxVersion == 0 ? string.Empty : maxData.MaxVersion.ToString();

                index++;
                var l3 = allLabels[index];
                UpdateDateModified(maxData, l3);

                index++;
                var l4 = allLabels[index];
                // In this layout the renderer sits in slot 3 and the version in slot 1, unlike
                // UpdateMaxData's order.
                l4.Text = GetCustomAttribute(assetType, "Renderer");
                dataLabels[l4].Text = maxData.RendererShort;
                _toolTip.SetToolTip(dataLabels[l4], maxData.Renderer);

                index++;
                var l5 = allLabels[index];
                l5.Text = GetCustomAttribute(assetType, "Objects");
                dataLabels[l5].Text = maxData.Objects == 0 ? string.Empty : maxData.Objects.ToString();

                index++;
                var l6 = allLabels[index];
                l6.Text = GetCustomAttribute(assetType, "Bitmaps");
                dataLabels[l6].Text = maxData.Bitmaps;
            } else if (assetData is ProxyDataFile proxyData) {
                index++;
                var l2 = allLabels[index];
                l2.Text = GetCustomAttribute(typeof(ProxyDataFile), "FileType");
                dataLabels[l2].Text = proxyData.FileType;
                _toolTip.SetToolTip(dataLabels[l2], proxyData.FileType);

                index++;
                var l3 = allLabels[index];
                UpdateDateModified(proxyData, l3);

                index++;
                var l4 = allLabels[index];
                l4.Text = GetCustomAttribute(typeof(ProxyDataFile), "Faces");
                dataLabels[l4].Text = proxyData.Faces == 0 ? string.Empty : string.Format("{0:n0}", proxyData.Faces);

                index++;
                var l5 = allLabels[index];
                l5.Text = GetCustomAttribute(typeof(ProxyDataFile), "Frames");
                dataLabels[l5].Text = proxyData.Frames == 0 ? string.Empty : string.Format("{0:n0}", proxyData.Frames);

                index++;
                var l6 = allLabels[index];
                l6.Text = GetCustomAttribute(typeof(ProxyDataFile), "BoundingBox");
                dataLabels[l6].Text = proxyData.BoundingBox;
            } else if (assetData is VrscanDataFile vrscanData) {
                index++;
                var l2 = allLabels[index];
                // The file-type caption is read from ProxyDataFile's property for VRScan, texture
                // and IES alike, so all three show the same caption text.
                l2.Text = GetCustomAttribute(typeof(ProxyDataFile), "FileType");
                dataLabels[l2].Text = vrscanData.FileType;
                _toolTip.SetToolTip(dataLabels[l2], vrscanData.FileType);

                index++;
                var l3 = allLabels[index];
                UpdateDateModified(vrscanData, l3);

                index++;
                var l4 = allLabels[index];
                if (!string.IsNullOrWhiteSpace(vrscanData.PhysicalSize)) {
                    l4.Text = GetCustomAttribute(assetType, "PhysicalSize");
                    dataLabels[l4].Text = vrscanData.PhysicalSize;
                } else if (!string.IsNullOrWhiteSpace(vrscanData.SampleSize)) {
                    l4.Text = GetCustomAttribute(assetType, "SampleSize");
                    dataLabels[l4].Text = vrscanData.SampleSize;
                } else if (!string.IsNullOrWhiteSpace(vrscanData.EnlargedSize)) {
                    l4.Text = GetCustomAttribute(assetType, "EnlargedSize");
                    dataLabels[l4].Text = vrscanData.EnlargedSize;
                } else {
                    l4.Text = GetCustomAttribute(assetType, "PhysicalSize");
                    dataLabels[l4].Text = string.Empty;
                }

                index++;
                var l5 = allLabels[index];
                l5.Text = GetCustomAttribute(assetType, "HeightMap");
                dataLabels[l5].Text = vrscanData.HeightMap;

                index++;
                var l6 = allLabels[index];
                if (!string.IsNullOrWhiteSpace(vrscanData.PaintMap)) {
                    l6.Text = GetCustomAttribute(assetType, "PaintMap");
                    dataLabels[l6].Text = vrscanData.PaintMap;
                } else if (!string.IsNullOrWhiteSpace(vrscanData.DiffuseMap)) {
                    l6.Text = GetCustomAttribute(assetType, "DiffuseMap");
                    dataLabels[l6].Text = vrscanData.DiffuseMap;
                } else {
                    l6.Text = GetCustomAttribute(assetType, "PaintMap");
                    dataLabels[l6].Text = string.Empty;
                }
            }  else if (assetData is TextureDataFile textureData) {
                index++;
                var l2 = allLabels[index];
                l2.Text = GetCustomAttribute(typeof(ProxyDataFile), "FileType");
                dataLabels[l2].Text = textureData.FileType;
                _toolTip.SetToolTip(dataLabels[l2], textureData.FileType);

                index++;
                var l3 = allLabels[index];
                UpdateDateModified(textureData, l3);

                index++;
                var l4 = allLabels[index];
                l4.Text = GetCustomAttribute(assetType, "Dimensions");
                dataLabels[l4].Text = textureData.Dimensions;

                index++;
                var l5 = allLabels[index];
                l5.Text = GetCustomAttribute(assetType, "HasAlfa");
                // The same tri-state as elsewhere, written as a null comparison: null shows blank,
                // true "Yes", false "No".
                dataLabels[l5].Text = textureData.HasAlfa == null ? string.Empty: textureData.HasAlfa.Value ? "Yes" : "No";

                index++;
                var l6 = allLabels[index];
                l6.Text = GetCustomAttribute(assetType, "BitmapType");
                dataLabels[l6].Text = textureData.BitmapType;
            }  else if (assetData is IesDataFile iesData) {
                index++;
                var l2 = allLabels[index];
                l2.Text = GetCustomAttribute(typeof(ProxyDataFile), "FileType");
                dataLabels[l2].Text = iesData.FileType;
                _toolTip.SetToolTip(dataLabels[l2], iesData.FileType);

                index++;
                var l3 = allLabels[index];
                UpdateDateModified(iesData, l3);

                index++;
                var l4 = allLabels[index];
                l4.Text = GetCustomAttribute(assetType, "Luminous");
                dataLabels[l4].Text = iesData.Luminous;

                index++;
                var l5 = allLabels[index];
                l5.Text = GetCustomAttribute(assetType, "Power");
                dataLabels[l5].Text = iesData.Power;

                index++;
                var l6 = allLabels[index];
                l6.Text = GetCustomAttribute(assetType, "Lamps");
                dataLabels[l6].Text = iesData.Lamps;
            } else if (assetData is AssetDataFile defaultAssetData) {
                index++;
                var l2 = allLabels[index];
                l2.Text = GetCustomAttribute(assetType, "FileType");
                dataLabels[l2].Text = defaultAssetData.FileType;
                _toolTip.SetToolTip(dataLabels[l2], defaultAssetData.FileType);

                index++;
                var l3 = allLabels[index];
                UpdateDateModified(defaultAssetData, l3);

                index++;
                var l4 = allLabels[index];
                l4.Text = string.Empty;
                dataLabels[l4].Text = string.Empty;

                index++;
                var l5 = allLabels[index];
                l5.Text = string.Empty;
                dataLabels[l5].Text = string.Empty;

                index++;
                var l6 = allLabels[index];
                l6.Text = string.Empty;
                dataLabels[l6].Text = string.Empty;
            }
        }

        /// <summary>
        /// The caption always comes from MaxDataFile's Modified description, whatever type is
        /// passed. The argument must not be null, because Modified is read from it.
        /// </summary>
        private void UpdateDateModified(AssetDataFile maxData, Label label) {
            label.Text = GetCustomAttribute(typeof(MaxDataFile), "Modified");
            // DateTime.MinValue means no date: the value is blanked and the tooltip is not
            // touched. Otherwise the value shows the short date, and the tooltip shows the long
            // date and time, both in the current culture's formats.
            if (maxData.Modified == DateTime.MinValue) {
                dataLabels[label].Text = string.Empty;
            } else {
                dataLabels[label].Text = maxData.Modified.ToShortDateString();
                _toolTip.SetToolTip(dataLabels[label],
                    maxData.Modified.ToLongDateString() + " " + maxData.Modified.ToLongTimeString());
            }
        }
        #endregion

        /// <summary>
        /// Get description of property
        /// </summary>
        /// <param name="type">Object type</param>
        /// <param name="name">Property name</param>
        /// <returns></returns>
        private static string GetCustomAttribute(Type type, string name) {
            // Looks up a public property by name. A missing property, such as a misspelled name,
            // gives an empty caption instead of an error.
            PropertyInfo prop = type.GetProperty(name);

            if (prop == null) return string.Empty;

            object[] attributes = prop.GetCustomAttributes(typeof(DescriptionAttribute), true);

            // Only the first DescriptionAttribute is used, and its text becomes the caption. A
            // property without one also gives an empty caption.
            if (attributes.Length > 0 && attributes[0] is DescriptionAttribute) {
                DescriptionAttribute descr = (DescriptionAttribute)attributes[0];
                return descr.Description;
            }

            return string.Empty;
        }
        #endregion

        #region Events

        private void btnSaveDescription_DropDownOpening(object sender, EventArgs e) {
            // Checked each time the Save drop-down opens: "Save as template" is enabled only when
            // the comment box holds text that is not blank.
            btnDskSaveAsTemplate.Enabled = !string.IsNullOrWhiteSpace(this.commentTextBox.Text);
        }

        public event EventHandler<CategoryClickEventArgs> AssignCategoryClick;
        /// <summary>
        /// Finds which category name was clicked in the comma-separated text by growing a hit
        /// rectangle one name at a time, then raises AssignCategoryClick with that category.
        /// </summary>
        private void CategoriesButton_Click(object sender, MouseEventArgs e) {
            Prinotix.Forms.Label l = (sender as Prinotix.Forms.Label);
            // This empty FavoritesData is sent when no name is hit or Tag holds no array. That
            // happens for the caption label, which never gets a Tag, and for the "Add to Category"
            // text, whose Tag is null.
            FavoritesData favorites = new FavoritesData();

            FavoritesData[] arrFavorites = l.Tag as FavoritesData[];
            if (arrFavorites != null) {
                Size currentSize = Size.Empty;
                foreach (FavoritesData data in arrFavorites) {
                    // Each name is measured in the label's font, limited to the label's size, with
                    // default text flags.
                    Size mesSize = TextRenderer.MeasureText(
                        data.Name
                        , l.Font
                        , l.Size
                        , TextFormatFlags.Default
                    );

                    // The first name sets the width and takes the label's full height, and each
                    // later name only adds its width. Each rectangle therefore spans from the left
                    // edge to the end of the names seen so far, counting name widths only.
                    if (currentSize.IsEmpty) {
                        currentSize = mesSize;
                        currentSize.Height = l.Height;
                    } else {
                        currentSize.Width += mesSize.Width;
                    }

                    // The origin is shifted by the negative margin; labelCategories has zero
                    // margin, so it starts at 0. Example: names 30 and 35 pixels wide and a click
                    // at x=50. The first rectangle (0-30) misses, and the second (0-65) contains
                    // it, so the second category is chosen.
                    Rectangle rect = new Rectangle(-l.Margin.Left, -l.Margin.Top, currentSize.Width, currentSize.Height);
                    if (rect.Contains(e.Location)) {
                        favorites = data;
                        break;
                    }
                }
            }

            var args = new CategoryClickEventArgs(favorites);

            // The clicked label is passed on as the sender, and subscribers get the chosen
            // category through the args.
            AssignCategoryClick?.Invoke(sender, args);
        }

        public event EventHandler ManageAssetsClick;
        /// <summary>
        /// Raise manage assets event on click
        /// </summary>
        private void ManageAssetsButton_Click(object sender, EventArgs e) {
            // Forwards the clicked value label and the original event args unchanged; nothing
            // happens when no one has subscribed.
            ManageAssetsClick?.Invoke(sender, e);
        }
        #endregion

        #region Util
        /// <summary>
        /// Is bitmaps can be opened? (Does Max data contain any bitmaps?
        /// </summary>
        /// <param name="bitmaps">Max bitmaps</param>
        /// <returns></returns>
        private bool HasBitmaps(string bitmaps) {
            // "0" counts as no bitmaps along with null and whitespace, so "3" gives true while "0"
            // or " " gives false.
            return !string.IsNullOrWhiteSpace(bitmaps) && bitmaps != "0";
        }
        #endregion
    }
}
