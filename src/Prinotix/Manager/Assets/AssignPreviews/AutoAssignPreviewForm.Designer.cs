#nullable disable
namespace Prinotix.Manager.Assets.AssignPreviews
{
    partial class AutoAssignPreviewForm
    {
        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            groupBox1 = new Prinotix.Forms.GroupBox();
            panelDirsLevel = new System.Windows.Forms.TableLayoutPanel();
            labelSubDirectoriesLevel = new Prinotix.Forms.Label();
            SubDirectoriesLevel = new Prinotix.Forms.FlatNumericUpDown();
            labelParentDirectoryLevel = new Prinotix.Forms.Label();
            ParentDirectoryLevel = new Prinotix.Forms.FlatNumericUpDown();
            panelFilterDirs = new System.Windows.Forms.TableLayoutPanel();
            checkBoxFilterDirs = new Prinotix.Forms.CheckBox();
            textBoxFilterDirs = new Prinotix.Forms.TextBoxEx();
            comboBoxDirectoryFilter = new Prinotix.Forms.ComboBoxEx();
            groupBoxCustomDirectories = new Prinotix.Forms.GroupBox();
            panelCustomDirectories = new System.Windows.Forms.Panel();
            listViewCustomDirectories = new Prinotix.Forms.ListViewExtended();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            panel2 = new System.Windows.Forms.Panel();
            buttonRemoveDirectories = new Prinotix.Forms.Button();
            buttonAddDirectories = new Prinotix.Forms.Button();
            checkBoxCustomDirectories = new Prinotix.Forms.CheckBox();
            checkBoxNearestDirectories = new Prinotix.Forms.CheckBox();
            checkBoxParentDirectory = new Prinotix.Forms.CheckBox();
            checkBoxSubDirectories = new Prinotix.Forms.CheckBox();
            checkBoxSameDirectory = new Prinotix.Forms.CheckBox();
            _toolTip1 = new Prinotix.Forms.ToolTipAdvanced(components);
            buttonClose = new Prinotix.Forms.Button();
            buttonStart = new Prinotix.Forms.Button();
            panel3 = new System.Windows.Forms.Panel();
            panel1 = new System.Windows.Forms.Panel();
            labelResult = new System.Windows.Forms.LinkLabel();
            panelProgress = new System.Windows.Forms.Panel();
            labelProgress = new Prinotix.Forms.Label();
            progressBar1 = new Prinotix.Forms.ProgressBar();
            panelSuffix = new System.Windows.Forms.Panel();
            textBoxSuffixSeparators = new Prinotix.Forms.TextBoxEx();
            labelSuffix = new Prinotix.Forms.Label();
            buttonAddSuffixSeparators = new Prinotix.Forms.Button();
            comboBoxSuffixSeparators = new Prinotix.Forms.ComboBoxEx();
            panelSmart = new System.Windows.Forms.Panel();
            textBoxSmart = new Prinotix.Forms.TextBoxEx();
            labelSmart = new Prinotix.Forms.Label();
            buttonAddSmart = new Prinotix.Forms.Button();
            comboBoxSmart = new Prinotix.Forms.ComboBoxEx();
            panelFuzzyDifference = new System.Windows.Forms.Panel();
            labelFuzzyDifference = new Prinotix.Forms.Label();
            comboBoxFuzzyDifference = new Prinotix.Forms.ComboBoxEx();
            panelSuffix2 = new System.Windows.Forms.Panel();
            textBoxSuffix = new Prinotix.Forms.TextBoxEx();
            labelSuffix2 = new Prinotix.Forms.Label();
            buttonAddSuffix = new Prinotix.Forms.Button();
            comboBoxSuffix = new Prinotix.Forms.ComboBoxEx();
            comboBoxSuffixMethod = new Prinotix.Forms.ComboBoxEx();
            groupBox2 = new Prinotix.Forms.GroupBox();
            panelSmartComparsion = new System.Windows.Forms.Panel();
            comboBoxSmartQuality = new Prinotix.Forms.ComboBoxEx();
            trackBarSmartQuality = new Prinotix.Forms.TrackBar();
            label4 = new Prinotix.Forms.Label();
            labelSmartQuality = new Prinotix.Forms.Label();
            flatTabControlAssignPreview = new Prinotix.Forms.FlatTabControl();
            tabPageAssignPreview = new System.Windows.Forms.TabPage();
            panelImageTypes = new System.Windows.Forms.Panel();
            buttonImageTypes = new Prinotix.Forms.Button();
            groupBoxFallback = new Prinotix.Forms.GroupBox();
            pictureBoxFallbackInfo = new System.Windows.Forms.PictureBox();
            labelFallbackNote = new Prinotix.Forms.Label();
            textBoxFallbackMask = new Prinotix.Forms.TextBoxEx();
            labelFallbackMask = new Prinotix.Forms.Label();
            checkBoxFallbackPreferMaskFolders = new Prinotix.Forms.CheckBox();
            checkBoxFallbackSharedProduct = new Prinotix.Forms.CheckBox();
            checkBoxFallbackPdf = new Prinotix.Forms.CheckBox();
            checkBoxFallbackFreeImages = new Prinotix.Forms.CheckBox();
            panel4 = new System.Windows.Forms.Panel();
            tabPageSorting = new System.Windows.Forms.TabPage();
            groupBoxClearGallery = new Prinotix.Forms.GroupBox();
            buttonClearGallery = new Prinotix.Forms.Button();
            labelClearGalleryHint = new Prinotix.Forms.Label();
            groupBoxSorting = new Prinotix.Forms.GroupBox();
            buttonApplySorting = new Prinotix.Forms.Button();
            labelSortingHint = new Prinotix.Forms.Label();
            label3 = new Prinotix.Forms.Label();
            textBoxExclude = new Prinotix.Forms.TextBoxEx();
            label2 = new Prinotix.Forms.Label();
            textBoxLowPriority = new Prinotix.Forms.TextBoxEx();
            label1 = new Prinotix.Forms.Label();
            textBoxHighPriority = new Prinotix.Forms.TextBoxEx();
            groupBoxScope = new Prinotix.Forms.GroupBox();
            radioButtonScopeAll = new Prinotix.Forms.RadioButton();
            radioButtonScopeSelection = new Prinotix.Forms.RadioButton();
            groupBox1.SuspendLayout();
            panelDirsLevel.SuspendLayout();
            SubDirectoriesLevel.BeginInit();
            ParentDirectoryLevel.BeginInit();
            panelFilterDirs.SuspendLayout();
            groupBoxCustomDirectories.SuspendLayout();
            panelCustomDirectories.SuspendLayout();
            panel2.SuspendLayout();
            panel3.SuspendLayout();
            panel1.SuspendLayout();
            panelProgress.SuspendLayout();
            panelSuffix.SuspendLayout();
            panelSmart.SuspendLayout();
            panelFuzzyDifference.SuspendLayout();
            panelSuffix2.SuspendLayout();
            groupBox2.SuspendLayout();
            panelSmartComparsion.SuspendLayout();
            trackBarSmartQuality.BeginInit();
            flatTabControlAssignPreview.SuspendLayout();
            tabPageAssignPreview.SuspendLayout();
            panelImageTypes.SuspendLayout();
            groupBoxFallback.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxFallbackInfo).BeginInit();
            tabPageSorting.SuspendLayout();
            groupBoxClearGallery.SuspendLayout();
            groupBoxSorting.SuspendLayout();
            groupBoxScope.SuspendLayout();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Location = new System.Drawing.Point(6, 6);
            HeaderPanel.Size = new System.Drawing.Size(563, 0);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(panelDirsLevel);
            groupBox1.Controls.Add(panelFilterDirs);
            groupBox1.Controls.Add(groupBoxCustomDirectories);
            groupBox1.Controls.Add(checkBoxCustomDirectories);
            groupBox1.Controls.Add(checkBoxNearestDirectories);
            groupBox1.Controls.Add(checkBoxParentDirectory);
            groupBox1.Controls.Add(checkBoxSubDirectories);
            groupBox1.Controls.Add(checkBoxSameDirectory);
            groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            groupBox1.Location = new System.Drawing.Point(0, 8);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(563, 257);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Search Thumbnails in Directories";
            // 
            // panelDirsLevel
            // 
            panelDirsLevel.ColumnCount = 4;
            panelDirsLevel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 135F));
            panelDirsLevel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            panelDirsLevel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 155F));
            panelDirsLevel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 226F));
            panelDirsLevel.Controls.Add(labelSubDirectoriesLevel);
            panelDirsLevel.Controls.Add(SubDirectoriesLevel);
            panelDirsLevel.Controls.Add(labelParentDirectoryLevel);
            panelDirsLevel.Controls.Add(ParentDirectoryLevel, 3, 0);
            panelDirsLevel.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelDirsLevel.Enabled = false;
            panelDirsLevel.Location = new System.Drawing.Point(3, 60);
            panelDirsLevel.Name = "panelDirsLevel";
            panelDirsLevel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            panelDirsLevel.Size = new System.Drawing.Size(557, 26);
            panelDirsLevel.TabIndex = 5;
            // 
            // labelSubDirectoriesLevel
            // 
            labelSubDirectoriesLevel.AutoSize = true;
            labelSubDirectoriesLevel.Location = new System.Drawing.Point(3, 6);
            labelSubDirectoriesLevel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            labelSubDirectoriesLevel.Name = "labelSubDirectoriesLevel";
            labelSubDirectoriesLevel.Size = new System.Drawing.Size(111, 13);
            labelSubDirectoriesLevel.TabIndex = 0;
            labelSubDirectoriesLevel.Text = "Sub Directories Level:";
            labelSubDirectoriesLevel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SubDirectoriesLevel
            // 
            SubDirectoriesLevel.BackColor = System.Drawing.Color.FromArgb(79, 79, 79);
            SubDirectoriesLevel.Dock = System.Windows.Forms.DockStyle.Left;
            SubDirectoriesLevel.ForeColor = System.Drawing.Color.White;
            SubDirectoriesLevel.Location = new System.Drawing.Point(138, 3);
            SubDirectoriesLevel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            SubDirectoriesLevel.Maximum = new decimal(new int[] { AssignedLabelStep, 0, 0, 0 });
            SubDirectoriesLevel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            SubDirectoriesLevel.Name = "SubDirectoriesLevel";
            SubDirectoriesLevel.Size = new System.Drawing.Size(50, 20);
            SubDirectoriesLevel.TabIndex = 1;
            SubDirectoriesLevel.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // labelParentDirectoryLevel
            // 
            labelParentDirectoryLevel.Location = new System.Drawing.Point(208, 6);
            labelParentDirectoryLevel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            labelParentDirectoryLevel.Name = "labelParentDirectoryLevel";
            labelParentDirectoryLevel.Size = new System.Drawing.Size(144, 13);
            labelParentDirectoryLevel.TabIndex = 2;
            labelParentDirectoryLevel.Text = "Parent Directory Level:";
            labelParentDirectoryLevel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ParentDirectoryLevel
            // 
            ParentDirectoryLevel.BackColor = System.Drawing.Color.FromArgb(79, 79, 79);
            ParentDirectoryLevel.Dock = System.Windows.Forms.DockStyle.Left;
            ParentDirectoryLevel.ForeColor = System.Drawing.Color.White;
            ParentDirectoryLevel.Location = new System.Drawing.Point(363, 3);
            ParentDirectoryLevel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            ParentDirectoryLevel.Maximum = new decimal(new int[] { AssignedLabelStep, 0, 0, 0 });
            ParentDirectoryLevel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            ParentDirectoryLevel.Name = "ParentDirectoryLevel";
            ParentDirectoryLevel.Size = new System.Drawing.Size(50, 20);
            ParentDirectoryLevel.TabIndex = 3;
            ParentDirectoryLevel.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // panelFilterDirs
            // 
            panelFilterDirs.ColumnCount = 3;
            panelFilterDirs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            panelFilterDirs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 227F));
            panelFilterDirs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 219F));
            panelFilterDirs.Controls.Add(checkBoxFilterDirs);
            panelFilterDirs.Controls.Add(textBoxFilterDirs);
            panelFilterDirs.Controls.Add(comboBoxDirectoryFilter, 2, 0);
            panelFilterDirs.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelFilterDirs.Enabled = false;
            panelFilterDirs.Location = new System.Drawing.Point(3, 86);
            panelFilterDirs.Name = "panelFilterDirs";
            panelFilterDirs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            panelFilterDirs.Size = new System.Drawing.Size(557, 27);
            panelFilterDirs.TabIndex = 6;
            // 
            // checkBoxFilterDirs
            // 
            checkBoxFilterDirs.AutoSize = true;
            checkBoxFilterDirs.Location = new System.Drawing.Point(3, 4);
            checkBoxFilterDirs.Margin = new System.Windows.Forms.Padding(3, 4, 6, 0);
            checkBoxFilterDirs.Name = "checkBoxFilterDirs";
            checkBoxFilterDirs.Size = new System.Drawing.Size(103, 18);
            checkBoxFilterDirs.TabIndex = 0;
            checkBoxFilterDirs.Text = "Filter Directories";
            checkBoxFilterDirs.UseVisualStyleBackColor = true;
            // 
            // textBoxFilterDirs
            // 
            textBoxFilterDirs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxFilterDirs.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxFilterDirs.Enabled = false;
            textBoxFilterDirs.Location = new System.Drawing.Point(143, 3);
            textBoxFilterDirs.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            textBoxFilterDirs.Name = "textBoxFilterDirs";
            textBoxFilterDirs.Placeholder = "";
            textBoxFilterDirs.Size = new System.Drawing.Size(221, 20);
            textBoxFilterDirs.TabIndex = 1;
            textBoxFilterDirs.Text = "<*preview*><*thumb*>";
            // 
            // comboBoxDirectoryFilter
            // 
            comboBoxDirectoryFilter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxDirectoryFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxDirectoryFilter.Enabled = false;
            comboBoxDirectoryFilter.Location = new System.Drawing.Point(370, 3);
            comboBoxDirectoryFilter.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            comboBoxDirectoryFilter.Name = "comboBoxDirectoryFilter";
            comboBoxDirectoryFilter.Size = new System.Drawing.Size(185, 21);
            comboBoxDirectoryFilter.TabIndex = 2;
            comboBoxDirectoryFilter.TabStop = false;
            // 
            // groupBoxCustomDirectories
            // 
            groupBoxCustomDirectories.Controls.Add(panelCustomDirectories);
            groupBoxCustomDirectories.Dock = System.Windows.Forms.DockStyle.Bottom;
            groupBoxCustomDirectories.Location = new System.Drawing.Point(3, 113);
            groupBoxCustomDirectories.Name = "groupBoxCustomDirectories";
            groupBoxCustomDirectories.Padding = new System.Windows.Forms.Padding(1, 3, 1, 3);
            groupBoxCustomDirectories.Size = new System.Drawing.Size(557, 141);
            groupBoxCustomDirectories.TabIndex = 18;
            groupBoxCustomDirectories.TabStop = false;
            groupBoxCustomDirectories.Text = "Custom Directories";
            // 
            // panelCustomDirectories
            // 
            panelCustomDirectories.Controls.Add(listViewCustomDirectories);
            panelCustomDirectories.Controls.Add(panel2);
            panelCustomDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            panelCustomDirectories.Location = new System.Drawing.Point(1, 16);
            panelCustomDirectories.Name = "panelCustomDirectories";
            panelCustomDirectories.Padding = new System.Windows.Forms.Padding(4);
            panelCustomDirectories.Size = new System.Drawing.Size(555, 122);
            panelCustomDirectories.TabIndex = 17;
            // 
            // listViewCustomDirectories
            // 
            listViewCustomDirectories.BorderStyle = System.Windows.Forms.BorderStyle.None;
            listViewCustomDirectories.CheckBoxes = true;
            listViewCustomDirectories.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeader1 });
            listViewCustomDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            listViewCustomDirectories.FullRowSelect = true;
            listViewCustomDirectories.GridLines = true;
            listViewCustomDirectories.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            listViewCustomDirectories.HideSelection = false;
            listViewCustomDirectories.ImageSize = 0;
            listViewCustomDirectories.Location = new System.Drawing.Point(4, 4);
            listViewCustomDirectories.Name = "listViewCustomDirectories";
            listViewCustomDirectories.ScrollType = Prinotix.Forms.ScrollControls.ScrollListView.Scroll.Flat;
            listViewCustomDirectories.Size = new System.Drawing.Size(547, 84);
            listViewCustomDirectories.TabIndex = 19;
            listViewCustomDirectories.UseCompatibleStateImageBehavior = false;
            listViewCustomDirectories.View = System.Windows.Forms.View.Details;
            // 
            // panel2
            // 
            panel2.Controls.Add(buttonRemoveDirectories);
            panel2.Controls.Add(buttonAddDirectories);
            panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel2.Location = new System.Drawing.Point(4, 88);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(547, 30);
            panel2.TabIndex = 20;
            // 
            // buttonRemoveDirectories
            // 
            buttonRemoveDirectories.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonRemoveDirectories.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonRemoveDirectories.Location = new System.Drawing.Point(370, 3);
            buttonRemoveDirectories.Name = "buttonRemoveDirectories";
            buttonRemoveDirectories.Size = new System.Drawing.Size(86, 21);
            buttonRemoveDirectories.TabIndex = 18;
            buttonRemoveDirectories.Text = "Remove";
            buttonRemoveDirectories.UseVisualStyleBackColor = true;
            buttonRemoveDirectories.Click += buttonRemoveDirectories_Click;
            // 
            // buttonAddDirectories
            // 
            buttonAddDirectories.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonAddDirectories.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonAddDirectories.Location = new System.Drawing.Point(460, 3);
            buttonAddDirectories.Name = "buttonAddDirectories";
            buttonAddDirectories.Size = new System.Drawing.Size(86, 21);
            buttonAddDirectories.TabIndex = 17;
            buttonAddDirectories.Text = "Add Directories";
            buttonAddDirectories.UseVisualStyleBackColor = true;
            buttonAddDirectories.Click += buttonAddDirectories_Click;
            // 
            // checkBoxCustomDirectories
            // 
            checkBoxCustomDirectories.Appearance = System.Windows.Forms.Appearance.Button;
            checkBoxCustomDirectories.AutoEllipsis = true;
            checkBoxCustomDirectories.BackColor = System.Drawing.Color.FromArgb(58, 62, 69);
            checkBoxCustomDirectories.FlatAppearance.CheckedBackColor = System.Drawing.Color.SteelBlue;
            checkBoxCustomDirectories.Location = new System.Drawing.Point(447, 19);
            checkBoxCustomDirectories.Name = "checkBoxCustomDirectories";
            checkBoxCustomDirectories.Size = new System.Drawing.Size(108, 30);
            checkBoxCustomDirectories.TabIndex = 4;
            checkBoxCustomDirectories.Text = "Custom";
            checkBoxCustomDirectories.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            checkBoxCustomDirectories.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // checkBoxNearestDirectories
            // 
            checkBoxNearestDirectories.Appearance = System.Windows.Forms.Appearance.Button;
            checkBoxNearestDirectories.AutoEllipsis = true;
            checkBoxNearestDirectories.BackColor = System.Drawing.Color.FromArgb(58, 62, 69);
            checkBoxNearestDirectories.FlatAppearance.CheckedBackColor = System.Drawing.Color.SteelBlue;
            checkBoxNearestDirectories.Location = new System.Drawing.Point(336, 19);
            checkBoxNearestDirectories.Name = "checkBoxNearestDirectories";
            checkBoxNearestDirectories.Size = new System.Drawing.Size(108, 30);
            checkBoxNearestDirectories.TabIndex = 3;
            checkBoxNearestDirectories.Text = "Nearest";
            checkBoxNearestDirectories.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            checkBoxNearestDirectories.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // checkBoxParentDirectory
            // 
            checkBoxParentDirectory.Appearance = System.Windows.Forms.Appearance.Button;
            checkBoxParentDirectory.AutoEllipsis = true;
            checkBoxParentDirectory.BackColor = System.Drawing.Color.FromArgb(58, 62, 69);
            checkBoxParentDirectory.FlatAppearance.CheckedBackColor = System.Drawing.Color.SteelBlue;
            checkBoxParentDirectory.Location = new System.Drawing.Point(225, 19);
            checkBoxParentDirectory.Name = "checkBoxParentDirectory";
            checkBoxParentDirectory.Size = new System.Drawing.Size(108, 30);
            checkBoxParentDirectory.TabIndex = 2;
            checkBoxParentDirectory.Text = "Parent";
            checkBoxParentDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            checkBoxParentDirectory.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // checkBoxSubDirectories
            // 
            checkBoxSubDirectories.Appearance = System.Windows.Forms.Appearance.Button;
            checkBoxSubDirectories.AutoEllipsis = true;
            checkBoxSubDirectories.BackColor = System.Drawing.Color.FromArgb(58, 62, 69);
            checkBoxSubDirectories.FlatAppearance.CheckedBackColor = System.Drawing.Color.SteelBlue;
            checkBoxSubDirectories.Location = new System.Drawing.Point(114, 19);
            checkBoxSubDirectories.Name = "checkBoxSubDirectories";
            checkBoxSubDirectories.Size = new System.Drawing.Size(108, 30);
            checkBoxSubDirectories.TabIndex = 1;
            checkBoxSubDirectories.Text = "Subfolders";
            checkBoxSubDirectories.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            checkBoxSubDirectories.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // checkBoxSameDirectory
            // 
            checkBoxSameDirectory.Appearance = System.Windows.Forms.Appearance.Button;
            checkBoxSameDirectory.AutoEllipsis = true;
            checkBoxSameDirectory.BackColor = System.Drawing.Color.FromArgb(58, 62, 69);
            checkBoxSameDirectory.FlatAppearance.CheckedBackColor = System.Drawing.Color.SteelBlue;
            checkBoxSameDirectory.Location = new System.Drawing.Point(3, 19);
            checkBoxSameDirectory.Name = "checkBoxSameDirectory";
            checkBoxSameDirectory.Size = new System.Drawing.Size(108, 30);
            checkBoxSameDirectory.TabIndex = 0;
            checkBoxSameDirectory.Text = "Same";
            checkBoxSameDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            checkBoxSameDirectory.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // 
            // _toolTip1
            // 
            _toolTip1.MaxWidth = 0;
            _toolTip1.ShowShadows = true;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonClose.Location = new System.Drawing.Point(469, 13);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(93, 32);
            buttonClose.TabIndex = 8;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // buttonStart
            // 
            buttonStart.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonStart.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonStart.Location = new System.Drawing.Point(366, 13);
            buttonStart.Name = "buttonStart";
            buttonStart.Size = new System.Drawing.Size(102, 32);
            buttonStart.TabIndex = 9;
            buttonStart.Text = "Start";
            buttonStart.UseVisualStyleBackColor = true;
            buttonStart.Click += buttonStart_Click;
            // 
            // panel3
            // 
            panel3.Controls.Add(panel1);
            panel3.Controls.Add(buttonStart);
            panel3.Controls.Add(buttonClose);
            panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel3.Location = new System.Drawing.Point(6, 680);
            panel3.Name = "panel3";
            panel3.Padding = new System.Windows.Forms.Padding(4);
            panel3.Size = new System.Drawing.Size(563, 59);
            panel3.TabIndex = AssignedLabelStep;
            // 
            // panel1
            // 
            panel1.Controls.Add(labelResult);
            panel1.Dock = System.Windows.Forms.DockStyle.Left;
            panel1.Location = new System.Drawing.Point(4, 4);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(351, 51);
            panel1.TabIndex = AssignedLabelStep;
            // 
            // labelResult
            // 
            labelResult.AutoEllipsis = true;
            labelResult.Dock = System.Windows.Forms.DockStyle.Fill;
            labelResult.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            labelResult.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            labelResult.Location = new System.Drawing.Point(0, 0);
            labelResult.Name = "labelResult";
            labelResult.UseMnemonic = false;
            labelResult.LinkClicked += labelResult_LinkClicked;
            labelResult.Size = new System.Drawing.Size(351, 51);
            labelResult.TabIndex = 7;
            labelResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelProgress
            // 
            panelProgress.Controls.Add(labelProgress);
            panelProgress.Controls.Add(progressBar1);
            panelProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelProgress.Location = new System.Drawing.Point(6, 643);
            panelProgress.Name = "panelProgress";
            panelProgress.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            panelProgress.Size = new System.Drawing.Size(563, 37);
            panelProgress.TabIndex = 11;
            // 
            // labelProgress
            // 
            labelProgress.AutoEllipsis = true;
            labelProgress.Dock = System.Windows.Forms.DockStyle.Top;
            labelProgress.Location = new System.Drawing.Point(0, 4);
            labelProgress.Name = "labelProgress";
            labelProgress.Size = new System.Drawing.Size(563, 13);
            labelProgress.TabIndex = 1;
            // 
            // progressBar1
            // 
            progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            progressBar1.Location = new System.Drawing.Point(0, 19);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(563, 18);
            progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            progressBar1.TabIndex = 0;
            // 
            // panelSuffix
            // 
            panelSuffix.Controls.Add(textBoxSuffixSeparators);
            panelSuffix.Controls.Add(labelSuffix);
            panelSuffix.Controls.Add(buttonAddSuffixSeparators);
            panelSuffix.Controls.Add(comboBoxSuffixSeparators);
            panelSuffix.Location = new System.Drawing.Point(4, 40);
            panelSuffix.Name = "panelSuffix";
            panelSuffix.Size = new System.Drawing.Size(230, 68);
            panelSuffix.TabIndex = 11;
            // 
            // textBoxSuffixSeparators
            // 
            textBoxSuffixSeparators.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxSuffixSeparators.Location = new System.Drawing.Point(0, 18);
            textBoxSuffixSeparators.Name = "textBoxSuffixSeparators";
            textBoxSuffixSeparators.Placeholder = "";
            textBoxSuffixSeparators.Size = new System.Drawing.Size(230, 20);
            textBoxSuffixSeparators.TabIndex = 4;
            textBoxSuffixSeparators.Text = "<whitespace><-><_>";
            // 
            // labelSuffix
            // 
            labelSuffix.AutoSize = true;
            labelSuffix.Location = new System.Drawing.Point(0, 0);
            labelSuffix.Name = "labelSuffix";
            labelSuffix.Size = new System.Drawing.Size(58, 13);
            labelSuffix.TabIndex = 5;
            labelSuffix.Text = "Separators";
            // 
            // buttonAddSuffixSeparators
            // 
            buttonAddSuffixSeparators.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonAddSuffixSeparators.Location = new System.Drawing.Point(154, 41);
            buttonAddSuffixSeparators.Name = "buttonAddSuffixSeparators";
            buttonAddSuffixSeparators.Size = new System.Drawing.Size(75, 21);
            buttonAddSuffixSeparators.TabIndex = 7;
            buttonAddSuffixSeparators.Text = "Add";
            buttonAddSuffixSeparators.UseVisualStyleBackColor = true;
            buttonAddSuffixSeparators.Click += buttonAddSuffixSeparators_Click;
            // 
            // comboBoxSuffixSeparators
            // 
            comboBoxSuffixSeparators.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxSuffixSeparators.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxSuffixSeparators.Location = new System.Drawing.Point(0, 41);
            comboBoxSuffixSeparators.Margin = new System.Windows.Forms.Padding(0);
            comboBoxSuffixSeparators.Name = "comboBoxSuffixSeparators";
            comboBoxSuffixSeparators.Size = new System.Drawing.Size(148, 21);
            comboBoxSuffixSeparators.TabIndex = 8;
            comboBoxSuffixSeparators.TabStop = false;
            // 
            // panelSmart
            // 
            panelSmart.Controls.Add(textBoxSmart);
            panelSmart.Controls.Add(labelSmart);
            panelSmart.Controls.Add(buttonAddSmart);
            panelSmart.Controls.Add(comboBoxSmart);
            panelSmart.Location = new System.Drawing.Point(4, 40);
            panelSmart.Name = "panelSmart";
            panelSmart.Size = new System.Drawing.Size(230, 68);
            panelSmart.TabIndex = 11;
            // 
            // textBoxSmart
            // 
            textBoxSmart.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxSmart.Location = new System.Drawing.Point(0, 18);
            textBoxSmart.Name = "textBoxSmart";
            textBoxSmart.Placeholder = "";
            textBoxSmart.Size = new System.Drawing.Size(229, 20);
            textBoxSmart.TabIndex = 4;
            textBoxSmart.Text = "<whitespace><-><_>";
            // 
            // labelSmart
            // 
            labelSmart.AutoSize = true;
            labelSmart.Location = new System.Drawing.Point(0, 0);
            labelSmart.Name = "labelSmart";
            labelSmart.Size = new System.Drawing.Size(37, 13);
            labelSmart.TabIndex = 5;
            labelSmart.Text = "Ignore";
            // 
            // buttonAddSmart
            // 
            buttonAddSmart.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonAddSmart.Location = new System.Drawing.Point(154, 41);
            buttonAddSmart.Name = "buttonAddSmart";
            buttonAddSmart.Size = new System.Drawing.Size(75, 21);
            buttonAddSmart.TabIndex = 7;
            buttonAddSmart.Text = "Add";
            buttonAddSmart.UseVisualStyleBackColor = true;
            buttonAddSmart.Click += buttonAddSmart_Click;
            // 
            // comboBoxSmart
            // 
            comboBoxSmart.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxSmart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxSmart.Location = new System.Drawing.Point(0, 41);
            comboBoxSmart.Margin = new System.Windows.Forms.Padding(0);
            comboBoxSmart.Name = "comboBoxSmart";
            comboBoxSmart.Size = new System.Drawing.Size(148, 21);
            comboBoxSmart.TabIndex = 8;
            comboBoxSmart.TabStop = false;
            // 
            // panelFuzzyDifference
            // 
            panelFuzzyDifference.Controls.Add(labelFuzzyDifference);
            panelFuzzyDifference.Controls.Add(comboBoxFuzzyDifference);
            panelFuzzyDifference.Location = new System.Drawing.Point(243, 40);
            panelFuzzyDifference.Name = "panelFuzzyDifference";
            panelFuzzyDifference.Size = new System.Drawing.Size(230, 68);
            panelFuzzyDifference.TabIndex = 11;
            // 
            // labelFuzzyDifference
            // 
            labelFuzzyDifference.AutoSize = true;
            labelFuzzyDifference.Location = new System.Drawing.Point(0, 18);
            labelFuzzyDifference.Name = "labelFuzzyDifference";
            labelFuzzyDifference.Size = new System.Drawing.Size(56, 13);
            labelFuzzyDifference.TabIndex = 5;
            labelFuzzyDifference.Text = "Difference";
            // 
            // comboBoxFuzzyDifference
            // 
            comboBoxFuzzyDifference.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxFuzzyDifference.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxFuzzyDifference.Location = new System.Drawing.Point(0, 41);
            comboBoxFuzzyDifference.Margin = new System.Windows.Forms.Padding(0);
            comboBoxFuzzyDifference.Name = "comboBoxFuzzyDifference";
            comboBoxFuzzyDifference.Size = new System.Drawing.Size(148, 21);
            comboBoxFuzzyDifference.TabIndex = 8;
            comboBoxFuzzyDifference.TabStop = false;
            // 
            // panelSuffix2
            // 
            panelSuffix2.Controls.Add(textBoxSuffix);
            panelSuffix2.Controls.Add(labelSuffix2);
            panelSuffix2.Controls.Add(buttonAddSuffix);
            panelSuffix2.Controls.Add(comboBoxSuffix);
            panelSuffix2.Location = new System.Drawing.Point(243, 40);
            panelSuffix2.Name = "panelSuffix2";
            panelSuffix2.Size = new System.Drawing.Size(230, 68);
            panelSuffix2.TabIndex = 15;
            // 
            // textBoxSuffix
            // 
            textBoxSuffix.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxSuffix.Location = new System.Drawing.Point(0, 18);
            textBoxSuffix.Name = "textBoxSuffix";
            textBoxSuffix.Placeholder = "";
            textBoxSuffix.Size = new System.Drawing.Size(229, 20);
            textBoxSuffix.TabIndex = 4;
            textBoxSuffix.Text = "<digits>";
            // 
            // labelSuffix2
            // 
            labelSuffix2.AutoSize = true;
            labelSuffix2.Location = new System.Drawing.Point(0, 0);
            labelSuffix2.Name = "labelSuffix2";
            labelSuffix2.Size = new System.Drawing.Size(33, 13);
            labelSuffix2.TabIndex = 5;
            labelSuffix2.Text = "Suffix";
            // 
            // buttonAddSuffix
            // 
            buttonAddSuffix.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonAddSuffix.Location = new System.Drawing.Point(154, 41);
            buttonAddSuffix.Name = "buttonAddSuffix";
            buttonAddSuffix.Size = new System.Drawing.Size(75, 21);
            buttonAddSuffix.TabIndex = 7;
            buttonAddSuffix.Text = "Insert";
            buttonAddSuffix.UseVisualStyleBackColor = true;
            buttonAddSuffix.Click += buttonAddSuffix_Click;
            // 
            // comboBoxSuffix
            // 
            comboBoxSuffix.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxSuffix.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxSuffix.Location = new System.Drawing.Point(0, 41);
            comboBoxSuffix.Margin = new System.Windows.Forms.Padding(0);
            comboBoxSuffix.Name = "comboBoxSuffix";
            comboBoxSuffix.Size = new System.Drawing.Size(148, 21);
            comboBoxSuffix.TabIndex = 8;
            comboBoxSuffix.TabStop = false;
            // 
            // comboBoxSuffixMethod
            // 
            comboBoxSuffixMethod.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxSuffixMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxSuffixMethod.Location = new System.Drawing.Point(4, 16);
            comboBoxSuffixMethod.Margin = new System.Windows.Forms.Padding(0);
            comboBoxSuffixMethod.Name = "comboBoxSuffixMethod";
            comboBoxSuffixMethod.Size = new System.Drawing.Size(218, 21);
            comboBoxSuffixMethod.TabIndex = 18;
            comboBoxSuffixMethod.TabStop = false;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(panelSmartComparsion);
            groupBox2.Controls.Add(comboBoxSuffixMethod);
            groupBox2.Controls.Add(panelSuffix2);
            groupBox2.Controls.Add(panelFuzzyDifference);
            groupBox2.Controls.Add(panelSuffix);
            groupBox2.Controls.Add(panelSmart);
            groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            groupBox2.Location = new System.Drawing.Point(0, 265);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new System.Windows.Forms.Padding(3, 3, 3, 8);
            groupBox2.Size = new System.Drawing.Size(563, 130);
            groupBox2.TabIndex = 2;
            groupBox2.TabStop = false;
            groupBox2.Text = "Filename match:";
            // 
            // panelSmartComparsion
            // 
            panelSmartComparsion.Controls.Add(comboBoxSmartQuality);
            panelSmartComparsion.Controls.Add(trackBarSmartQuality);
            panelSmartComparsion.Controls.Add(label4);
            panelSmartComparsion.Controls.Add(labelSmartQuality);
            panelSmartComparsion.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelSmartComparsion.Location = new System.Drawing.Point(3, 52);
            panelSmartComparsion.Name = "panelSmartComparsion";
            panelSmartComparsion.Size = new System.Drawing.Size(557, 70);
            panelSmartComparsion.TabIndex = 19;
            // 
            // comboBoxSmartQuality
            // 
            comboBoxSmartQuality.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            comboBoxSmartQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxSmartQuality.Location = new System.Drawing.Point(2, 20);
            comboBoxSmartQuality.Margin = new System.Windows.Forms.Padding(0);
            comboBoxSmartQuality.Name = "comboBoxSmartQuality";
            comboBoxSmartQuality.Size = new System.Drawing.Size(218, 21);
            comboBoxSmartQuality.TabIndex = 12;
            comboBoxSmartQuality.TabStop = false;
            // 
            // trackBarSmartQuality
            // 
            trackBarSmartQuality.AutoSize = false;
            trackBarSmartQuality.Location = new System.Drawing.Point(237, 21);
            trackBarSmartQuality.Maximum = 1000;
            trackBarSmartQuality.Minimum = 20;
            trackBarSmartQuality.Name = "trackBarSmartQuality";
            trackBarSmartQuality.Size = new System.Drawing.Size(225, 22);
            trackBarSmartQuality.SmallChange = AssignedLabelStep;
            trackBarSmartQuality.TabIndex = AssignedLabelStep;
            trackBarSmartQuality.TickFrequency = GalleryWriteFiles;
            trackBarSmartQuality.Value = 20;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Dock = System.Windows.Forms.DockStyle.Top;
            label4.Location = new System.Drawing.Point(0, 0);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(556, 13);
            label4.TabIndex = 5;
            label4.Text = "Match Quality Threshold";
            // 
            // labelSmartQuality
            // 
            labelSmartQuality.AutoSize = true;
            labelSmartQuality.Dock = System.Windows.Forms.DockStyle.Bottom;
            labelSmartQuality.Location = new System.Drawing.Point(0, 49);
            labelSmartQuality.Name = "labelSmartQuality";
            labelSmartQuality.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
            labelSmartQuality.Size = new System.Drawing.Size(556, 21);
            labelSmartQuality.TabIndex = 11;
            labelSmartQuality.Text = "More matches: Finds more previews but may include weak matches";
            labelSmartQuality.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // flatTabControlAssignPreview
            // 
            flatTabControlAssignPreview.BackGroundColor = System.Drawing.Color.Empty;
            flatTabControlAssignPreview.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            flatTabControlAssignPreview.Controls.Add(tabPageAssignPreview);
            flatTabControlAssignPreview.Controls.Add(tabPageSorting);
            flatTabControlAssignPreview.Cursor = System.Windows.Forms.Cursors.Hand;
            flatTabControlAssignPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            flatTabControlAssignPreview.DrawMode = System.Windows.Forms.TabDrawMode.Normal;
            flatTabControlAssignPreview.ItemSize = new System.Drawing.Size(276, 27);
            flatTabControlAssignPreview.Location = new System.Drawing.Point(6, 6);
            flatTabControlAssignPreview.Name = "flatTabControlAssignPreview";
            flatTabControlAssignPreview.SelectedIndex = 0;
            flatTabControlAssignPreview.Size = new System.Drawing.Size(563, 637);
            flatTabControlAssignPreview.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            flatTabControlAssignPreview.TabIndex = 15;
            // 
            // tabPageAssignPreview
            // 
            tabPageAssignPreview.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            tabPageAssignPreview.Controls.Add(panelImageTypes);
            tabPageAssignPreview.Controls.Add(groupBoxFallback);
            tabPageAssignPreview.Controls.Add(panel4);
            tabPageAssignPreview.Controls.Add(groupBox2);
            tabPageAssignPreview.Controls.Add(groupBox1);
            tabPageAssignPreview.Cursor = System.Windows.Forms.Cursors.Default;
            tabPageAssignPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            tabPageAssignPreview.Location = new System.Drawing.Point(0, 27);
            tabPageAssignPreview.Name = "tabPageAssignPreview";
            tabPageAssignPreview.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            tabPageAssignPreview.Size = new System.Drawing.Size(563, 610);
            tabPageAssignPreview.TabIndex = 0;
            tabPageAssignPreview.Text = "Assign Preview";
            // 
            // panelImageTypes
            // 
            panelImageTypes.Controls.Add(buttonImageTypes);
            panelImageTypes.Dock = System.Windows.Forms.DockStyle.Top;
            panelImageTypes.Location = new System.Drawing.Point(0, 577);
            panelImageTypes.Name = "panelImageTypes";
            panelImageTypes.Size = new System.Drawing.Size(563, 40);
            panelImageTypes.TabIndex = 4;
            // 
            // buttonImageTypes
            // 
            buttonImageTypes.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonImageTypes.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            buttonImageTypes.Location = new System.Drawing.Point(0, 4);
            buttonImageTypes.Name = "buttonImageTypes";
            buttonImageTypes.Size = new System.Drawing.Size(118, 26);
            buttonImageTypes.TabIndex = 0;
            buttonImageTypes.Text = "Image Types…";
            buttonImageTypes.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            buttonImageTypes.UseVisualStyleBackColor = true;
            buttonImageTypes.Click += ButtonImageTypes_Click;
            // 
            // groupBoxFallback
            // 
            groupBoxFallback.Controls.Add(pictureBoxFallbackInfo);
            groupBoxFallback.Controls.Add(labelFallbackNote);
            groupBoxFallback.Controls.Add(textBoxFallbackMask);
            groupBoxFallback.Controls.Add(labelFallbackMask);
            groupBoxFallback.Controls.Add(checkBoxFallbackPreferMaskFolders);
            groupBoxFallback.Controls.Add(checkBoxFallbackSharedProduct);
            groupBoxFallback.Controls.Add(checkBoxFallbackPdf);
            groupBoxFallback.Controls.Add(checkBoxFallbackFreeImages);
            groupBoxFallback.Dock = System.Windows.Forms.DockStyle.Top;
            groupBoxFallback.Location = new System.Drawing.Point(0, 403);
            groupBoxFallback.Name = "groupBoxFallback";
            groupBoxFallback.Size = new System.Drawing.Size(563, 174);
            groupBoxFallback.TabIndex = 3;
            groupBoxFallback.TabStop = false;
            groupBoxFallback.Text = "If no filename match found:";
            // 
            // pictureBoxFallbackInfo
            // 
            pictureBoxFallbackInfo.Location = new System.Drawing.Point(8, 20);
            pictureBoxFallbackInfo.Name = "pictureBoxFallbackInfo";
            pictureBoxFallbackInfo.Size = new System.Drawing.Size(16, 16);
            pictureBoxFallbackInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            pictureBoxFallbackInfo.TabIndex = 4;
            pictureBoxFallbackInfo.TabStop = false;
            // 
            // labelFallbackNote
            // 
            labelFallbackNote.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelFallbackNote.Location = new System.Drawing.Point(28, 22);
            labelFallbackNote.Name = "labelFallbackNote";
            labelFallbackNote.Size = new System.Drawing.Size(472, 27);
            labelFallbackNote.TabIndex = 5;
            labelFallbackNote.Text = "Directory settings above don't apply here: these options always search from the model's own folder.";
            // 
            // textBoxFallbackMask
            // 
            textBoxFallbackMask.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textBoxFallbackMask.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxFallbackMask.Location = new System.Drawing.Point(135, 75);
            textBoxFallbackMask.Name = "textBoxFallbackMask";
            textBoxFallbackMask.Placeholder = "";
            textBoxFallbackMask.Size = new System.Drawing.Size(419, 20);
            textBoxFallbackMask.TabIndex = 2;
            // 
            // labelFallbackMask
            // 
            labelFallbackMask.AutoSize = true;
            labelFallbackMask.Location = new System.Drawing.Point(26, 78);
            labelFallbackMask.Name = "labelFallbackMask";
            labelFallbackMask.Size = new System.Drawing.Size(110, 13);
            labelFallbackMask.TabIndex = 1;
            labelFallbackMask.Text = "Preview folders mask:";
            labelFallbackMask.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxFallbackPreferMaskFolders
            // 
            checkBoxFallbackPreferMaskFolders.AutoSize = true;
            checkBoxFallbackPreferMaskFolders.Location = new System.Drawing.Point(8, 125);
            checkBoxFallbackPreferMaskFolders.Name = "checkBoxFallbackPreferMaskFolders";
            checkBoxFallbackPreferMaskFolders.Size = new System.Drawing.Size(217, 18);
            checkBoxFallbackPreferMaskFolders.TabIndex = 4;
            checkBoxFallbackPreferMaskFolders.Text = "Prefer preview folders above the model";
            checkBoxFallbackPreferMaskFolders.UseVisualStyleBackColor = true;
            // 
            // checkBoxFallbackSharedProduct
            // 
            checkBoxFallbackSharedProduct.AutoSize = true;
            checkBoxFallbackSharedProduct.Location = new System.Drawing.Point(8, 102);
            checkBoxFallbackSharedProduct.Name = "checkBoxFallbackSharedProduct";
            checkBoxFallbackSharedProduct.Size = new System.Drawing.Size(283, 18);
            checkBoxFallbackSharedProduct.TabIndex = 3;
            checkBoxFallbackSharedProduct.Text = "Share product renders between models in one folder";
            checkBoxFallbackSharedProduct.UseVisualStyleBackColor = true;
            // 
            // checkBoxFallbackPdf
            // 
            checkBoxFallbackPdf.AutoSize = true;
            checkBoxFallbackPdf.Location = new System.Drawing.Point(8, 148);
            checkBoxFallbackPdf.Name = "checkBoxFallbackPdf";
            checkBoxFallbackPdf.Size = new System.Drawing.Size(188, 18);
            checkBoxFallbackPdf.TabIndex = 6;
            checkBoxFallbackPdf.Text = "Use previews from a PDF catalog";
            checkBoxFallbackPdf.UseVisualStyleBackColor = true;
            // 
            // checkBoxFallbackFreeImages
            // 
            checkBoxFallbackFreeImages.AutoSize = true;
            checkBoxFallbackFreeImages.Location = new System.Drawing.Point(8, 52);
            checkBoxFallbackFreeImages.Name = "checkBoxFallbackFreeImages";
            checkBoxFallbackFreeImages.Size = new System.Drawing.Size(289, 18);
            checkBoxFallbackFreeImages.TabIndex = 0;
            checkBoxFallbackFreeImages.Text = "Use images that are not textures (single model folder)";
            checkBoxFallbackFreeImages.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            panel4.Dock = System.Windows.Forms.DockStyle.Top;
            panel4.Location = new System.Drawing.Point(0, 395);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(563, 8);
            panel4.TabIndex = 5;
            // 
            // tabPageSorting
            // 
            tabPageSorting.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            tabPageSorting.Controls.Add(groupBoxClearGallery);
            tabPageSorting.Controls.Add(groupBoxSorting);
            tabPageSorting.Controls.Add(groupBoxScope);
            tabPageSorting.Cursor = System.Windows.Forms.Cursors.Default;
            tabPageSorting.Dock = System.Windows.Forms.DockStyle.Fill;
            tabPageSorting.Location = new System.Drawing.Point(4, 31);
            tabPageSorting.Name = "tabPageSorting";
            tabPageSorting.Padding = new System.Windows.Forms.Padding(3);
            tabPageSorting.Size = new System.Drawing.Size(555, 602);
            tabPageSorting.TabIndex = 1;
            tabPageSorting.Text = "Gallery";
            // 
            // groupBoxClearGallery
            // 
            groupBoxClearGallery.AutoSize = true;
            groupBoxClearGallery.Controls.Add(buttonClearGallery);
            groupBoxClearGallery.Controls.Add(labelClearGalleryHint);
            groupBoxClearGallery.Dock = System.Windows.Forms.DockStyle.Top;
            groupBoxClearGallery.Location = new System.Drawing.Point(3, 212);
            groupBoxClearGallery.Name = "groupBoxClearGallery";
            groupBoxClearGallery.Size = new System.Drawing.Size(549, 65);
            groupBoxClearGallery.TabIndex = 2;
            groupBoxClearGallery.TabStop = false;
            groupBoxClearGallery.Text = "Clear gallery";
            // 
            // buttonClearGallery
            // 
            buttonClearGallery.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonClearGallery.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonClearGallery.Location = new System.Drawing.Point(391, 20);
            buttonClearGallery.Name = "buttonClearGallery";
            buttonClearGallery.Size = new System.Drawing.Size(150, 26);
            buttonClearGallery.TabIndex = 1;
            buttonClearGallery.Text = "Clear gallery…";
            buttonClearGallery.UseVisualStyleBackColor = true;
            buttonClearGallery.Click += ButtonClearGallery_Click;
            // 
            // labelClearGalleryHint
            // 
            labelClearGalleryHint.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelClearGalleryHint.AutoSize = true;
            labelClearGalleryHint.Location = new System.Drawing.Point(7, 20);
            labelClearGalleryHint.Name = "labelClearGalleryHint";
            labelClearGalleryHint.Size = new System.Drawing.Size(238, 13);
            labelClearGalleryHint.TabIndex = 2;
            labelClearGalleryHint.Text = "Unlinks all previews. Image files on disk are kept.";
            // 
            // groupBoxSorting
            // 
            groupBoxSorting.Controls.Add(buttonApplySorting);
            groupBoxSorting.Controls.Add(labelSortingHint);
            groupBoxSorting.Controls.Add(label3);
            groupBoxSorting.Controls.Add(textBoxExclude);
            groupBoxSorting.Controls.Add(label2);
            groupBoxSorting.Controls.Add(textBoxLowPriority);
            groupBoxSorting.Controls.Add(label1);
            groupBoxSorting.Controls.Add(textBoxHighPriority);
            groupBoxSorting.Dock = System.Windows.Forms.DockStyle.Top;
            groupBoxSorting.Location = new System.Drawing.Point(3, 75);
            groupBoxSorting.Name = "groupBoxSorting";
            groupBoxSorting.Size = new System.Drawing.Size(549, 137);
            groupBoxSorting.TabIndex = 1;
            groupBoxSorting.TabStop = false;
            groupBoxSorting.Text = "Priority and exclusions";
            // 
            // buttonApplySorting
            // 
            buttonApplySorting.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonApplySorting.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonApplySorting.Location = new System.Drawing.Point(391, 99);
            buttonApplySorting.Name = "buttonApplySorting";
            buttonApplySorting.Size = new System.Drawing.Size(150, 26);
            buttonApplySorting.TabIndex = 7;
            buttonApplySorting.Text = "Apply sorting";
            buttonApplySorting.UseVisualStyleBackColor = true;
            buttonApplySorting.Click += ButtonApplySorting_Click;
            // 
            // labelSortingHint
            // 
            labelSortingHint.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelSortingHint.Location = new System.Drawing.Point(7, 99);
            labelSortingHint.Name = "labelSortingHint";
            labelSortingHint.Size = new System.Drawing.Size(358, 32);
            labelSortingHint.TabIndex = 6;
            labelSortingHint.Text = "Masks in <> are matched against preview file names.";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(7, 75);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(48, 13);
            label3.TabIndex = 5;
            label3.Text = "Exclude:";
            // 
            // textBoxExclude
            // 
            textBoxExclude.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxExclude.Location = new System.Drawing.Point(135, 71);
            textBoxExclude.Name = "textBoxExclude";
            textBoxExclude.Placeholder = "";
            textBoxExclude.Size = new System.Drawing.Size(414, 20);
            textBoxExclude.TabIndex = 4;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(7, 49);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(63, 13);
            label2.TabIndex = 3;
            label2.Text = "Low priority:";
            // 
            // textBoxLowPriority
            // 
            textBoxLowPriority.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxLowPriority.Location = new System.Drawing.Point(135, 45);
            textBoxLowPriority.Name = "textBoxLowPriority";
            textBoxLowPriority.Placeholder = "";
            textBoxLowPriority.Size = new System.Drawing.Size(414, 20);
            textBoxLowPriority.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(7, 23);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(65, 13);
            label1.TabIndex = 1;
            label1.Text = "High priority:";
            // 
            // textBoxHighPriority
            // 
            textBoxHighPriority.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxHighPriority.Location = new System.Drawing.Point(135, 19);
            textBoxHighPriority.Name = "textBoxHighPriority";
            textBoxHighPriority.Placeholder = "";
            textBoxHighPriority.Size = new System.Drawing.Size(414, 20);
            textBoxHighPriority.TabIndex = 0;
            // 
            // groupBoxScope
            // 
            groupBoxScope.Controls.Add(radioButtonScopeAll);
            groupBoxScope.Controls.Add(radioButtonScopeSelection);
            groupBoxScope.Dock = System.Windows.Forms.DockStyle.Top;
            groupBoxScope.Location = new System.Drawing.Point(3, 3);
            groupBoxScope.Name = "groupBoxScope";
            groupBoxScope.Size = new System.Drawing.Size(549, 72);
            groupBoxScope.TabIndex = 0;
            groupBoxScope.TabStop = false;
            groupBoxScope.Text = "Scope";
            // 
            // radioButtonScopeAll
            // 
            radioButtonScopeAll.AutoSize = true;
            radioButtonScopeAll.Location = new System.Drawing.Point(AssignedLabelStep, 44);
            radioButtonScopeAll.Name = "radioButtonScopeAll";
            radioButtonScopeAll.Size = new System.Drawing.Size(154, 18);
            radioButtonScopeAll.TabIndex = 1;
            radioButtonScopeAll.Text = "All models in the database";
            radioButtonScopeAll.CheckedChanged += RadioButtonScope_CheckedChanged;
            // 
            // radioButtonScopeSelection
            // 
            radioButtonScopeSelection.AutoSize = true;
            radioButtonScopeSelection.Checked = true;
            radioButtonScopeSelection.Location = new System.Drawing.Point(AssignedLabelStep, 20);
            radioButtonScopeSelection.Name = "radioButtonScopeSelection";
            radioButtonScopeSelection.Size = new System.Drawing.Size(95, 18);
            radioButtonScopeSelection.TabIndex = 0;
            radioButtonScopeSelection.TabStop = true;
            radioButtonScopeSelection.Text = "Selected items";
            radioButtonScopeSelection.CheckedChanged += RadioButtonScope_CheckedChanged;
            // 
            // AutoAssignPreviewForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            ClientSize = new System.Drawing.Size(575, 745);
            Controls.Add(flatTabControlAssignPreview);
            Controls.Add(panelProgress);
            Controls.Add(panel3);
            ForeColor = System.Drawing.Color.White;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AutoAssignPreviewForm";
            Padding = new System.Windows.Forms.Padding(6);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Auto-Assign Previews";
            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(panel3, 0);
            Controls.SetChildIndex(panelProgress, 0);
            Controls.SetChildIndex(flatTabControlAssignPreview, 0);
            groupBox1.ResumeLayout(false);
            panelDirsLevel.ResumeLayout(false);
            panelDirsLevel.PerformLayout();
            SubDirectoriesLevel.EndInit();
            ParentDirectoryLevel.EndInit();
            panelFilterDirs.ResumeLayout(false);
            panelFilterDirs.PerformLayout();
            groupBoxCustomDirectories.ResumeLayout(false);
            panelCustomDirectories.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panelProgress.ResumeLayout(false);
            panelSuffix.ResumeLayout(false);
            panelSuffix.PerformLayout();
            panelSmart.ResumeLayout(false);
            panelSmart.PerformLayout();
            panelFuzzyDifference.ResumeLayout(false);
            panelFuzzyDifference.PerformLayout();
            panelSuffix2.ResumeLayout(false);
            panelSuffix2.PerformLayout();
            groupBox2.ResumeLayout(false);
            panelSmartComparsion.ResumeLayout(false);
            panelSmartComparsion.PerformLayout();
            trackBarSmartQuality.EndInit();
            flatTabControlAssignPreview.ResumeLayout(false);
            tabPageAssignPreview.ResumeLayout(false);
            panelImageTypes.ResumeLayout(false);
            groupBoxFallback.ResumeLayout(false);
            groupBoxFallback.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxFallbackInfo).EndInit();
            tabPageSorting.ResumeLayout(false);
            tabPageSorting.PerformLayout();
            groupBoxClearGallery.ResumeLayout(false);
            groupBoxClearGallery.PerformLayout();
            groupBoxSorting.ResumeLayout(false);
            groupBoxSorting.PerformLayout();
            groupBoxScope.ResumeLayout(false);
            groupBoxScope.PerformLayout();
            ResumeLayout(false);
        }
    }
}
