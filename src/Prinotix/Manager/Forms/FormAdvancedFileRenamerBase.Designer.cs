using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms;
using Button = Prinotix.Forms.Button;
using Label = Prinotix.Forms.Label;
using GroupBox = Prinotix.Forms.GroupBox;
using CheckBox = Prinotix.Forms.CheckBox;
using RadioButton = Prinotix.Forms.RadioButton;
using ProgressBar = Prinotix.Forms.ProgressBar;

namespace Prinotix.Manager.Forms;

public abstract partial class FormAdvancedFileRenamerBase : MetroForm
{
    private void InitializeComponent()
    {
        this.components = new Container();
        this.panelBottom = new Panel();
        this.buttonResetSettings = new Button();
        this.buttonUndo = new Button();
        this.buttonApply = new Button();
        this.buttonCancel = new Button();
        this.labelMessage = new Label();
        this.panelTop = new Panel();
        this.tableLayoutPanelEx1 = new TableLayoutPanelEx();
        this.groupBoxCounter = new GroupBox();
        this.numericUpDownStep = new FlatNumericUpDown();
        this.numericUpDownDigits = new FlatNumericUpDown();
        this.label3 = new Label();
        this.labelDigits = new Label();
        this.label2 = new Label();
        this.numericUpDownCounter = new FlatNumericUpDown();
        this.groupBoxFileMask = new GroupBox();
        this.buttonPath = new Button();
        this.buttonExtension = new Button();
        this.buttonCounter = new Button();
        this.buttonName = new Button();
        this.buttonVersion = new Button();
        this.buttonRenderer = new Button();
        this.buttonRendererFormat = new Button();
        this.textBoxFileMask = new TextBoxEx();
        this.groupBoxOptions = new GroupBox();
        this.buttonRegexWiki = new Button();
        this.checkBoxRenameOnHdd = new CheckBox();
        this.checkBoxIgnoreExtensions = new CheckBox();
        this.checkBoxIgnorePath = new CheckBox();
        this.checkBoxIgnoreCase = new CheckBox();
        this.checkBoxRegEx = new CheckBox();
        this.groupBoxCharacterConversion = new GroupBox();
        this.labelCyrToLat = new Label();
        this.checkBoxCyrillictoLatin = new CheckBox();
        this.checkBoxReplaceDiacritic = new CheckBox();
        this.labelDiacriticHelp = new Label();
        this.groupBoxFindReplace = new GroupBox();
        this.label1 = new Label();
        this.comboBoxUpper = new ComboBoxEx();
        this.labelReplace = new Label();
        this.textBoxReplace = new TextBoxEx();
        this.labelFind = new Label();
        this.textBoxFind = new TextBoxEx();
        this.tabsMode = new FlatTabControl();
        this.tabPageRename = new TabPage();
        this.tabPageAiName = new TabPage();
        this.panelAiName = new Panel();
        this.groupBoxFolderAi = new GroupBox();
        this.labelFolderMaxCategories = new Label();
        this.numericFolderMaxCategories = new FlatNumericUpDown();
        this.labelFolderSampleSize = new Label();
        this.numericFolderSampleSize = new FlatNumericUpDown();
        this.labelFolderMinShare = new Label();
        this.numericFolderMinShare = new FlatNumericUpDown();
        this.panelFolderCase = new Panel();
        this.comboFolderCase = new ComboBoxEx();
        this.labelFolderCase = new Label();
        this.panelFolderProgress = new Panel();
        this.buttonFolderStop = new Button();
        this.progressFolder = new ProgressBar();
        this.buttonFolderGenerate = new Button();
        this.groupBoxAiName = new GroupBox();
        this.groupBox2 = new GroupBox();
        this.labelFlorenceShortHelp = new System.Windows.Forms.Label();
        this.labelFlorenceHelp = new System.Windows.Forms.Label();
        this.buttonFlorenceDownload = new Button();
        this.labelClipHelp = new System.Windows.Forms.Label();
        this.radioAiFlorenceShort = new RadioButton();
        this.radioAiFlorenceFull = new RadioButton();
        this.checkAiSmart = new CheckBox();
        this.radioAiClip = new RadioButton();
        this.labelAiParts = new Label();
        this.checkAiStyle = new CheckBox();
        this.checkAiColor = new CheckBox();
        this.checkAiMaterial = new CheckBox();
        this.checkAiObject = new CheckBox();
        this.panelAiCase = new Panel();
        this.comboAiCase = new ComboBoxEx();
        this.labelAiCase = new Label();
        this.panelAiProgress = new Panel();
        this.buttonAiStop = new Button();
        this.progressAi = new ProgressBar();
        this.buttonAiGenerate = new Button();
        this.tabPageTranslate = new TabPage();
        this.panelTranslate = new Panel();
        this.groupBoxTranslate = new GroupBox();
        this.panelTranslateCase = new Panel();
        this.comboTranslateCase = new ComboBoxEx();
        this.labelTranslateCase = new Label();
        this.panelTranslateProgress = new Panel();
        this.buttonTranslateStop = new Button();
        this.progressTranslate = new ProgressBar();
        this.comboTranslateFrom = new ComboBoxEx();
        this.buttonTranslateSwap = new Button();
        this.comboTranslateTo = new ComboBoxEx();
        this.labelTranslateRoute = new System.Windows.Forms.Label();
        this.buttonTranslate = new Button();
        this.buttonTranslateDownload = new Button();
        this.labelTranslateEditHint = new Label();
        this.checkTranslateKeepNumbers = new CheckBox();
        this.checkTranslateKeepRenderer = new CheckBox();
        this.checkTranslateSplitCamel = new CheckBox();
        this.checkTranslateRenameOnDrive = new CheckBox();
        this.toolTip1 = new ToolTipAdvanced(this.components);
        this.panelListView = new Panel();
        this.panelBottom.SuspendLayout();
        this.panelTop.SuspendLayout();
        this.tableLayoutPanelEx1.SuspendLayout();
        this.groupBoxCounter.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStep)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDigits)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCounter)).BeginInit();
        this.groupBoxFileMask.SuspendLayout();
        this.groupBoxOptions.SuspendLayout();
        this.groupBoxCharacterConversion.SuspendLayout();
        this.groupBoxFindReplace.SuspendLayout();
        this.tabsMode.SuspendLayout();
        this.tabPageRename.SuspendLayout();
        this.tabPageAiName.SuspendLayout();
        this.panelAiName.SuspendLayout();
        this.groupBoxFolderAi.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericFolderMaxCategories)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericFolderSampleSize)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericFolderMinShare)).BeginInit();
        this.panelFolderCase.SuspendLayout();
        this.panelFolderProgress.SuspendLayout();
        this.groupBoxAiName.SuspendLayout();
        this.groupBox2.SuspendLayout();
        this.panelAiCase.SuspendLayout();
        this.panelAiProgress.SuspendLayout();
        this.tabPageTranslate.SuspendLayout();
        this.panelTranslate.SuspendLayout();
        this.groupBoxTranslate.SuspendLayout();
        this.panelTranslateCase.SuspendLayout();
        this.panelTranslateProgress.SuspendLayout();
        this.SuspendLayout();
        // 
        // HeaderPanel
        // 
        this.HeaderPanel.Location = new Point(0, 4);
        this.HeaderPanel.Size = new Size(1184, 0);
        // 
        // panelBottom
        // 
        this.panelBottom.Controls.Add(this.buttonResetSettings);
        this.panelBottom.Controls.Add(this.buttonUndo);
        this.panelBottom.Controls.Add(this.buttonApply);
        this.panelBottom.Controls.Add(this.buttonCancel);
        this.panelBottom.Controls.Add(this.labelMessage);
        this.panelBottom.Dock = DockStyle.Bottom;
        this.panelBottom.Location = new Point(0, 371);
        this.panelBottom.Name = "panelBottom";
        this.panelBottom.Size = new Size(1184, 40);
        this.panelBottom.TabIndex = 0;
        // 
        // buttonResetSettings
        // 
        this.buttonResetSettings.AutoSize = true;
        this.buttonResetSettings.Location = new Point(3, 8);
        this.buttonResetSettings.Name = "buttonResetSettings";
        this.buttonResetSettings.Size = new Size(150, 26);
        this.buttonResetSettings.TabIndex = 10;
        this.buttonResetSettings.Text = "Reset Settings";
        this.buttonResetSettings.UseVisualStyleBackColor = true;
        this.buttonResetSettings.Click += this.buttonResetSettings_Click;
        // 
        // buttonUndo
        // 
        this.buttonUndo.AutoSize = true;
        this.buttonUndo.Location = new Point(155, 8);
        this.buttonUndo.Name = "buttonUndo";
        this.buttonUndo.Size = new Size(150, 26);
        this.buttonUndo.TabIndex = 11;
        this.buttonUndo.Text = "Undo last rename";
        this.buttonUndo.UseVisualStyleBackColor = true;
        this.buttonUndo.Visible = false;
        this.buttonUndo.Click += this.buttonUndo_Click;
        // 
        // buttonApply
        // 
        this.buttonApply.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.buttonApply.DialogResult = DialogResult.OK;
        this.buttonApply.Location = new Point(980, 5);
        this.buttonApply.Name = "buttonApply";
        this.buttonApply.Size = new Size(96, 30);
        this.buttonApply.TabIndex = 9;
        this.buttonApply.Text = "Apply";
        this.buttonApply.UseVisualStyleBackColor = true;
        this.buttonApply.Click += this.buttonApply_Click;
        // 
        // buttonCancel
        // 
        this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.buttonCancel.DialogResult = DialogResult.Cancel;
        this.buttonCancel.Location = new Point(1082, 5);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new Size(96, 30);
        this.buttonCancel.TabIndex = 8;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += this.buttonCancel_Click;
        // 
        // labelMessage
        // 
        this.labelMessage.Dock = DockStyle.Fill;
        this.labelMessage.Location = new Point(0, 0);
        this.labelMessage.Name = "labelMessage";
        this.labelMessage.Size = new Size(1184, 40);
        this.labelMessage.TabIndex = 2;
        this.labelMessage.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // panelTop
        // 
        this.panelTop.Controls.Add(this.tableLayoutPanelEx1);
        this.panelTop.Dock = DockStyle.Fill;
        this.panelTop.Location = new Point(0, 0);
        this.panelTop.Name = "panelTop";
        this.panelTop.Size = new Size(1184, 147);
        this.panelTop.TabIndex = 1;
        // 
        // tableLayoutPanelEx1
        // 
        this.tableLayoutPanelEx1.ColumnCount = 5;
        this.tableLayoutPanelEx1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelEx1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelEx1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelEx1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelEx1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelEx1.Controls.Add(this.groupBoxCounter, 4, 0);
        this.tableLayoutPanelEx1.Controls.Add(this.groupBoxFileMask, 3, 0);
        this.tableLayoutPanelEx1.Controls.Add(this.groupBoxOptions, 2, 0);
        this.tableLayoutPanelEx1.Controls.Add(this.groupBoxCharacterConversion, 1, 0);
        this.tableLayoutPanelEx1.Controls.Add(this.groupBoxFindReplace, 0, 0);
        this.tableLayoutPanelEx1.Dock = DockStyle.Fill;
        this.tableLayoutPanelEx1.Location = new Point(0, 0);
        this.tableLayoutPanelEx1.Name = "tableLayoutPanelEx1";
        this.tableLayoutPanelEx1.RowCount = 1;
        this.tableLayoutPanelEx1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        this.tableLayoutPanelEx1.Size = new Size(1184, 147);
        this.tableLayoutPanelEx1.TabIndex = 3;
        // 
        // groupBoxCounter
        // 
        this.groupBoxCounter.Controls.Add(this.numericUpDownStep);
        this.groupBoxCounter.Controls.Add(this.numericUpDownDigits);
        this.groupBoxCounter.Controls.Add(this.label3);
        this.groupBoxCounter.Controls.Add(this.labelDigits);
        this.groupBoxCounter.Controls.Add(this.label2);
        this.groupBoxCounter.Controls.Add(this.numericUpDownCounter);
        this.groupBoxCounter.Dock = DockStyle.Left;
        this.groupBoxCounter.Location = new Point(1037, 6);
        this.groupBoxCounter.Margin = new Padding(6);
        this.groupBoxCounter.Name = "groupBoxCounter";
        this.groupBoxCounter.Size = new Size(141, 135);
        this.groupBoxCounter.TabIndex = 3;
        this.groupBoxCounter.TabStop = false;
        this.groupBoxCounter.Text = "Define Counter [C]";
        // 
        // numericUpDownStep
        // 
        this.numericUpDownStep.Location = new Point(71, 66);
        this.numericUpDownStep.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
        this.numericUpDownStep.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDownStep.Name = "numericUpDownStep";
        this.numericUpDownStep.Size = new Size(54, 20);
        this.numericUpDownStep.TabIndex = 11;
        this.numericUpDownStep.Value = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDownStep.ValueChanged += this.Counter_ValueChanged;
        // 
        // numericUpDownDigits
        // 
        this.numericUpDownDigits.Location = new Point(71, 101);
        this.numericUpDownDigits.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
        this.numericUpDownDigits.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDownDigits.Name = "numericUpDownDigits";
        this.numericUpDownDigits.Size = new Size(54, 20);
        this.numericUpDownDigits.TabIndex = 10;
        this.numericUpDownDigits.Value = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDownDigits.ValueChanged += this.Counter_ValueChanged;
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new Point(6, 70);
        this.label3.Name = "label3";
        this.label3.Size = new Size(46, 13);
        this.label3.TabIndex = 10;
        this.label3.Text = "Step by:";
        // 
        // labelDigits
        // 
        this.labelDigits.AutoSize = true;
        this.labelDigits.Location = new Point(6, 105);
        this.labelDigits.Name = "labelDigits";
        this.labelDigits.Size = new Size(36, 13);
        this.labelDigits.TabIndex = 9;
        this.labelDigits.Text = "Digits:";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(6, 35);
        this.label2.Name = "label2";
        this.label2.Size = new Size(44, 13);
        this.label2.TabIndex = 9;
        this.label2.Text = "Start at:";
        // 
        // numericUpDownCounter
        // 
        this.numericUpDownCounter.Location = new Point(71, 31);
        this.numericUpDownCounter.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        this.numericUpDownCounter.Name = "numericUpDownCounter";
        this.numericUpDownCounter.Size = new Size(54, 20);
        this.numericUpDownCounter.TabIndex = 8;
        this.numericUpDownCounter.Value = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDownCounter.ValueChanged += this.Counter_ValueChanged;
        // 
        // groupBoxFileMask
        // 
        this.groupBoxFileMask.Controls.Add(this.buttonPath);
        this.groupBoxFileMask.Controls.Add(this.buttonExtension);
        this.groupBoxFileMask.Controls.Add(this.buttonCounter);
        this.groupBoxFileMask.Controls.Add(this.buttonName);
        this.groupBoxFileMask.Controls.Add(this.buttonVersion);
        this.groupBoxFileMask.Controls.Add(this.buttonRenderer);
        this.groupBoxFileMask.Controls.Add(this.buttonRendererFormat);
        this.groupBoxFileMask.Controls.Add(this.textBoxFileMask);
        this.groupBoxFileMask.Dock = DockStyle.Fill;
        this.groupBoxFileMask.Location = new Point(839, 6);
        this.groupBoxFileMask.Margin = new Padding(6);
        this.groupBoxFileMask.Name = "groupBoxFileMask";
        this.groupBoxFileMask.Size = new Size(186, 135);
        this.groupBoxFileMask.TabIndex = 2;
        this.groupBoxFileMask.TabStop = false;
        this.groupBoxFileMask.Text = "File Mask:";
        // 
        // buttonPath
        // 
        this.buttonPath.Location = new Point(6, 48);
        this.buttonPath.Name = "buttonPath";
        this.buttonPath.Size = new Size(84, 21);
        this.buttonPath.TabIndex = 7;
        this.buttonPath.Text = "[P] Path";
        this.buttonPath.UseVisualStyleBackColor = true;
        this.buttonPath.Click += this.buttonFileMask_Click;
        // 
        // buttonExtension
        // 
        this.buttonExtension.Location = new Point(6, 75);
        this.buttonExtension.Name = "buttonExtension";
        this.buttonExtension.Size = new Size(84, 21);
        this.buttonExtension.TabIndex = 6;
        this.buttonExtension.Text = "[E] Extension";
        this.buttonExtension.UseVisualStyleBackColor = true;
        this.buttonExtension.Click += this.buttonFileMask_Click;
        // 
        // buttonCounter
        // 
        this.buttonCounter.Location = new Point(95, 75);
        this.buttonCounter.Name = "buttonCounter";
        this.buttonCounter.Size = new Size(84, 21);
        this.buttonCounter.TabIndex = 5;
        this.buttonCounter.Text = "[C] Counter";
        this.buttonCounter.UseVisualStyleBackColor = true;
        this.buttonCounter.Click += this.buttonFileMask_Click;
        // 
        // buttonName
        // 
        this.buttonName.Location = new Point(95, 48);
        this.buttonName.Name = "buttonName";
        this.buttonName.Size = new Size(84, 21);
        this.buttonName.TabIndex = 4;
        this.buttonName.Text = "[N] Name";
        this.buttonName.UseVisualStyleBackColor = true;
        this.buttonName.Click += this.buttonFileMask_Click;
        // 
        // buttonVersion
        // 
        this.buttonVersion.Location = new Point(6, 102);
        this.buttonVersion.Name = "buttonVersion";
        this.buttonVersion.Size = new Size(84, 21);
        this.buttonVersion.TabIndex = 8;
        this.buttonVersion.Text = "[V] Version";
        this.buttonVersion.UseVisualStyleBackColor = true;
        this.buttonVersion.Visible = false;
        this.buttonVersion.Click += this.buttonFileMask_Click;
        // 
        // buttonRenderer
        // 
        this.buttonRenderer.Location = new Point(95, 102);
        this.buttonRenderer.Name = "buttonRenderer";
        this.buttonRenderer.Size = new Size(84, 21);
        this.buttonRenderer.TabIndex = 9;
        this.buttonRenderer.Text = "[R] Renderer";
        this.buttonRenderer.UseVisualStyleBackColor = true;
        this.buttonRenderer.Visible = false;
        this.buttonRenderer.Click += this.buttonFileMask_Click;
        // 
        // buttonRendererFormat
        // 
        this.buttonRendererFormat.Location = new Point(95, 128);
        this.buttonRendererFormat.Name = "buttonRendererFormat";
        this.buttonRendererFormat.Size = new Size(84, 21);
        this.buttonRendererFormat.TabIndex = 10;
        this.buttonRendererFormat.Text = "Format...";
        this.buttonRendererFormat.UseVisualStyleBackColor = true;
        this.buttonRendererFormat.Visible = false;
        this.buttonRendererFormat.Click += this.buttonRendererFormat_Click;
        // 
        // textBoxFileMask
        // 
        this.textBoxFileMask.Location = new Point(6, 19);
        this.textBoxFileMask.Name = "textBoxFileMask";
        this.textBoxFileMask.Placeholder = "";
        this.textBoxFileMask.Size = new Size(173, 20);
        this.textBoxFileMask.TabIndex = 0;
        this.textBoxFileMask.Text = "[P][N][E]";
        this.textBoxFileMask.TextChanged += this.textBoxFileMask_TextChanged;
        // 
        // groupBoxOptions
        // 
        this.groupBoxOptions.Controls.Add(this.buttonRegexWiki);
        this.groupBoxOptions.Controls.Add(this.checkBoxRenameOnHdd);
        this.groupBoxOptions.Controls.Add(this.checkBoxIgnoreExtensions);
        this.groupBoxOptions.Controls.Add(this.checkBoxIgnorePath);
        this.groupBoxOptions.Controls.Add(this.checkBoxIgnoreCase);
        this.groupBoxOptions.Controls.Add(this.checkBoxRegEx);
        this.groupBoxOptions.Dock = DockStyle.Fill;
        this.groupBoxOptions.Location = new Point(541, 6);
        this.groupBoxOptions.Margin = new Padding(6);
        this.groupBoxOptions.Name = "groupBoxOptions";
        this.groupBoxOptions.Size = new Size(286, 135);
        this.groupBoxOptions.TabIndex = 1;
        this.groupBoxOptions.TabStop = false;
        this.groupBoxOptions.Text = "Options:";
        // 
        // buttonRegexWiki
        // 
        this.buttonRegexWiki.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.buttonRegexWiki.Location = new Point(131, 67);
        this.buttonRegexWiki.Margin = new Padding(0);
        this.buttonRegexWiki.Name = "buttonRegexWiki";
        this.buttonRegexWiki.Size = new Size(18, 18);
        this.buttonRegexWiki.TabIndex = 10;
        this.buttonRegexWiki.Text = "?";
        this.buttonRegexWiki.UseVisualStyleBackColor = true;
        this.buttonRegexWiki.Click += this.ButtonRegexWiki_Click;
        // 
        // checkBoxRenameOnHdd
        // 
        this.checkBoxRenameOnHdd.AutoSize = true;
        this.checkBoxRenameOnHdd.Location = new Point(8, 102);
        this.checkBoxRenameOnHdd.Name = "checkBoxRenameOnHdd";
        this.checkBoxRenameOnHdd.Size = new Size(108, 18);
        this.checkBoxRenameOnHdd.TabIndex = 8;
        this.checkBoxRenameOnHdd.Text = "Rename on Drive";
        this.checkBoxRenameOnHdd.UseVisualStyleBackColor = true;
        this.checkBoxRenameOnHdd.CheckedChanged += this.checkBoxRenameOnHdd_CheckedChanged;
        // 
        // checkBoxIgnoreExtensions
        // 
        this.checkBoxIgnoreExtensions.AutoSize = true;
        this.checkBoxIgnoreExtensions.Location = new Point(165, 67);
        this.checkBoxIgnoreExtensions.Name = "checkBoxIgnoreExtensions";
        this.checkBoxIgnoreExtensions.Size = new Size(111, 18);
        this.checkBoxIgnoreExtensions.TabIndex = 7;
        this.checkBoxIgnoreExtensions.Text = "Ignore Extensions";
        this.checkBoxIgnoreExtensions.UseVisualStyleBackColor = true;
        this.checkBoxIgnoreExtensions.CheckedChanged += this.checkBoxIgnoreExtensions_CheckedChanged;
        // 
        // checkBoxIgnorePath
        // 
        this.checkBoxIgnorePath.AutoSize = true;
        this.checkBoxIgnorePath.Location = new Point(165, 32);
        this.checkBoxIgnorePath.Name = "checkBoxIgnorePath";
        this.checkBoxIgnorePath.Size = new Size(84, 18);
        this.checkBoxIgnorePath.TabIndex = 6;
        this.checkBoxIgnorePath.Text = "Ignore Paths";
        this.checkBoxIgnorePath.UseVisualStyleBackColor = true;
        this.checkBoxIgnorePath.CheckedChanged += this.checkBoxIgnorePath_CheckedChanged;
        // 
        // checkBoxIgnoreCase
        // 
        this.checkBoxIgnoreCase.AutoSize = true;
        this.checkBoxIgnoreCase.Location = new Point(8, 32);
        this.checkBoxIgnoreCase.Name = "checkBoxIgnoreCase";
        this.checkBoxIgnoreCase.Size = new Size(82, 18);
        this.checkBoxIgnoreCase.TabIndex = 5;
        this.checkBoxIgnoreCase.Text = "Ignore Case";
        this.checkBoxIgnoreCase.UseVisualStyleBackColor = true;
        this.checkBoxIgnoreCase.CheckedChanged += this.checkBoxIgnoreCase_CheckedChanged;
        // 
        // checkBoxRegEx
        // 
        this.checkBoxRegEx.AutoSize = true;
        this.checkBoxRegEx.Location = new Point(8, 67);
        this.checkBoxRegEx.Name = "checkBoxRegEx";
        this.checkBoxRegEx.Size = new Size(119, 18);
        this.checkBoxRegEx.TabIndex = 4;
        this.checkBoxRegEx.Text = "Regular Expression";
        this.checkBoxRegEx.UseVisualStyleBackColor = true;
        this.checkBoxRegEx.CheckedChanged += this.checkBoxRegEx_CheckedChanged;
        // 
        // groupBoxCharacterConversion
        // 
        this.groupBoxCharacterConversion.Controls.Add(this.labelCyrToLat);
        this.groupBoxCharacterConversion.Controls.Add(this.checkBoxCyrillictoLatin);
        this.groupBoxCharacterConversion.Controls.Add(this.checkBoxReplaceDiacritic);
        this.groupBoxCharacterConversion.Controls.Add(this.labelDiacriticHelp);
        this.groupBoxCharacterConversion.Dock = DockStyle.Fill;
        this.groupBoxCharacterConversion.Location = new Point(329, 6);
        this.groupBoxCharacterConversion.Margin = new Padding(6);
        this.groupBoxCharacterConversion.Name = "groupBoxCharacterConversion";
        this.groupBoxCharacterConversion.Size = new Size(200, 135);
        this.groupBoxCharacterConversion.TabIndex = 4;
        this.groupBoxCharacterConversion.TabStop = false;
        this.groupBoxCharacterConversion.Text = "Character Conversion:";
        // 
        // labelCyrToLat
        // 
        this.labelCyrToLat.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.labelCyrToLat.BorderStyle = BorderStyle.FixedSingle;
        this.labelCyrToLat.Location = new Point(174, 67);
        this.labelCyrToLat.Margin = new Padding(0);
        this.labelCyrToLat.Name = "labelCyrToLat";
        this.labelCyrToLat.Size = new Size(18, 18);
        this.labelCyrToLat.TabIndex = 13;
        this.labelCyrToLat.Text = "?";
        this.labelCyrToLat.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // checkBoxCyrillictoLatin
        // 
        this.checkBoxCyrillictoLatin.AutoSize = true;
        this.checkBoxCyrillictoLatin.Location = new Point(6, 67);
        this.checkBoxCyrillictoLatin.Name = "checkBoxCyrillictoLatin";
        this.checkBoxCyrillictoLatin.Size = new Size(160, 18);
        this.checkBoxCyrillictoLatin.TabIndex = 12;
        this.checkBoxCyrillictoLatin.Text = "Transliterate Cyrillic to Latin";
        this.checkBoxCyrillictoLatin.UseVisualStyleBackColor = true;
        this.checkBoxCyrillictoLatin.CheckedChanged += this.checkBoxCyrillictoLatin_CheckedChanged;
        // 
        // checkBoxReplaceDiacritic
        // 
        this.checkBoxReplaceDiacritic.AutoSize = true;
        this.checkBoxReplaceDiacritic.Location = new Point(6, 32);
        this.checkBoxReplaceDiacritic.Name = "checkBoxReplaceDiacritic";
        this.checkBoxReplaceDiacritic.Size = new Size(164, 18);
        this.checkBoxReplaceDiacritic.TabIndex = 9;
        this.checkBoxReplaceDiacritic.Text = "Replace Diacritic Characters";
        this.checkBoxReplaceDiacritic.UseVisualStyleBackColor = true;
        this.checkBoxReplaceDiacritic.CheckedChanged += this.checkBoxReplaceDiacritic_CheckedChanged;
        // 
        // labelDiacriticHelp
        // 
        this.labelDiacriticHelp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.labelDiacriticHelp.BorderStyle = BorderStyle.FixedSingle;
        this.labelDiacriticHelp.Location = new Point(174, 32);
        this.labelDiacriticHelp.Margin = new Padding(0);
        this.labelDiacriticHelp.Name = "labelDiacriticHelp";
        this.labelDiacriticHelp.Size = new Size(18, 18);
        this.labelDiacriticHelp.TabIndex = 11;
        this.labelDiacriticHelp.Text = "?";
        this.labelDiacriticHelp.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // groupBoxFindReplace
        // 
        this.groupBoxFindReplace.Controls.Add(this.label1);
        this.groupBoxFindReplace.Controls.Add(this.comboBoxUpper);
        this.groupBoxFindReplace.Controls.Add(this.labelReplace);
        this.groupBoxFindReplace.Controls.Add(this.textBoxReplace);
        this.groupBoxFindReplace.Controls.Add(this.labelFind);
        this.groupBoxFindReplace.Controls.Add(this.textBoxFind);
        this.groupBoxFindReplace.Dock = DockStyle.Fill;
        this.groupBoxFindReplace.Location = new Point(6, 6);
        this.groupBoxFindReplace.Margin = new Padding(6);
        this.groupBoxFindReplace.Name = "groupBoxFindReplace";
        this.groupBoxFindReplace.Size = new Size(311, 135);
        this.groupBoxFindReplace.TabIndex = 0;
        this.groupBoxFindReplace.TabStop = false;
        this.groupBoxFindReplace.Text = "Find && Replace:";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new Point(7, 105);
        this.label1.Name = "label1";
        this.label1.Size = new Size(89, 13);
        this.label1.TabIndex = 5;
        this.label1.Text = "Upper/lowercase";
        // 
        // comboBoxUpper
        // 
        this.comboBoxUpper.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxUpper.Location = new Point(131, 101);
        this.comboBoxUpper.Margin = new Padding(0);
        this.comboBoxUpper.Name = "comboBoxUpper";
        this.comboBoxUpper.Size = new Size(171, 21);
        this.comboBoxUpper.TabIndex = 6;
        this.comboBoxUpper.TabStop = false;
        this.comboBoxUpper.SelectedIndexChanged += this.ComboBoxUpper_TextChanged;
        // 
        // labelReplace
        // 
        this.labelReplace.AutoSize = true;
        this.labelReplace.Location = new Point(7, 70);
        this.labelReplace.Name = "labelReplace";
        this.labelReplace.Size = new Size(PreviewCandidateCount, 13);
        this.labelReplace.TabIndex = 3;
        this.labelReplace.Text = "Replace:";
        // 
        // textBoxReplace
        // 
        this.textBoxReplace.AutoCompleteMode = AutoCompleteMode.Suggest;
        this.textBoxReplace.Location = new Point(131, 66);
        this.textBoxReplace.Name = "textBoxReplace";
        this.textBoxReplace.Placeholder = "";
        this.textBoxReplace.Size = new Size(171, 20);
        this.textBoxReplace.TabIndex = 2;
        this.textBoxReplace.TextChanged += this.textBoxReplace_TextChanged;
        // 
        // labelFind
        // 
        this.labelFind.AutoSize = true;
        this.labelFind.Location = new Point(7, 35);
        this.labelFind.Name = "labelFind";
        this.labelFind.Size = new Size(30, 13);
        this.labelFind.TabIndex = 1;
        this.labelFind.Text = "Find:";
        // 
        // textBoxFind
        // 
        this.textBoxFind.AutoCompleteMode = AutoCompleteMode.Suggest;
        this.textBoxFind.Location = new Point(131, 31);
        this.textBoxFind.Name = "textBoxFind";
        this.textBoxFind.Placeholder = "";
        this.textBoxFind.Size = new Size(171, 20);
        this.textBoxFind.TabIndex = 0;
        this.textBoxFind.TextChanged += this.textBoxFind_TextChanged;
        // 
        // tabsMode
        // 
        this.tabsMode.BackGroundColor = Color.Empty;
        this.tabsMode.BorderColor = Color.Empty;
        this.tabsMode.Controls.Add(this.tabPageRename);
        this.tabsMode.Controls.Add(this.tabPageAiName);
        this.tabsMode.Controls.Add(this.tabPageTranslate);
        this.tabsMode.Dock = DockStyle.Top;
        this.tabsMode.DrawMode = TabDrawMode.Normal;
        this.tabsMode.ItemSize = new Size(389, 27);
        this.tabsMode.Location = new Point(0, 4);
        this.tabsMode.Name = "tabsMode";
        this.tabsMode.SelectedIndex = 0;
        this.tabsMode.Size = new Size(1184, 174);
        this.tabsMode.SizeMode = TabSizeMode.Fixed;
        this.tabsMode.TabIndex = 2;
        this.tabsMode.TabStop = false;
        this.tabsMode.UppercaseTitle = false;
        // 
        // tabPageRename
        // 
        this.tabPageRename.Controls.Add(this.panelTop);
        this.tabPageRename.Cursor = Cursors.Default;
        this.tabPageRename.Dock = DockStyle.Fill;
        this.tabPageRename.Location = new Point(0, 27);
        this.tabPageRename.Name = "tabPageRename";
        this.tabPageRename.Size = new Size(1184, 147);
        this.tabPageRename.TabIndex = 0;
        this.tabPageRename.Text = "Rename";
        // 
        // tabPageAiName
        // 
        this.tabPageAiName.Controls.Add(this.panelAiName);
        this.tabPageAiName.Cursor = Cursors.Default;
        this.tabPageAiName.Dock = DockStyle.Fill;
        this.tabPageAiName.Location = new Point(0, 27);
        this.tabPageAiName.Name = "tabPageAiName";
        this.tabPageAiName.Size = new Size(1184, 147);
        this.tabPageAiName.TabIndex = 2;
        this.tabPageAiName.Text = "AI Name";
        // 
        // panelAiName
        // 
        this.panelAiName.Controls.Add(this.groupBoxFolderAi);
        this.panelAiName.Controls.Add(this.groupBoxAiName);
        this.panelAiName.Dock = DockStyle.Fill;
        this.panelAiName.Location = new Point(0, 0);
        this.panelAiName.Name = "panelAiName";
        this.panelAiName.Padding = new Padding(3, 6, 3, 6);
        this.panelAiName.Size = new Size(1184, 147);
        this.panelAiName.TabIndex = 0;
        // 
        // groupBoxFolderAi
        // 
        this.groupBoxFolderAi.AutoSize = true;
        this.groupBoxFolderAi.Controls.Add(this.labelFolderMaxCategories);
        this.groupBoxFolderAi.Controls.Add(this.numericFolderMaxCategories);
        this.groupBoxFolderAi.Controls.Add(this.labelFolderSampleSize);
        this.groupBoxFolderAi.Controls.Add(this.numericFolderSampleSize);
        this.groupBoxFolderAi.Controls.Add(this.labelFolderMinShare);
        this.groupBoxFolderAi.Controls.Add(this.numericFolderMinShare);
        this.groupBoxFolderAi.Controls.Add(this.panelFolderCase);
        this.groupBoxFolderAi.Controls.Add(this.panelFolderProgress);
        this.groupBoxFolderAi.Controls.Add(this.buttonFolderGenerate);
        this.groupBoxFolderAi.Dock = DockStyle.Left;
        this.groupBoxFolderAi.Location = new Point(625, 6);
        this.groupBoxFolderAi.Name = "groupBoxFolderAi";
        this.groupBoxFolderAi.Size = new Size(341, 135);
        this.groupBoxFolderAi.TabIndex = 1;
        this.groupBoxFolderAi.TabStop = false;
        this.groupBoxFolderAi.Text = "AI Name:";
        this.groupBoxFolderAi.Visible = false;
        // 
        // labelFolderMaxCategories
        // 
        this.labelFolderMaxCategories.AutoSize = true;
        this.labelFolderMaxCategories.Location = new Point(12, 28);
        this.labelFolderMaxCategories.Name = "labelFolderMaxCategories";
        this.labelFolderMaxCategories.Size = new Size(82, 13);
        this.labelFolderMaxCategories.TabIndex = 0;
        this.labelFolderMaxCategories.Text = "Max categories:";
        // 
        // numericFolderMaxCategories
        // 
        this.numericFolderMaxCategories.Location = new Point(160, 25);
        this.numericFolderMaxCategories.Maximum = new decimal(new int[] { 3, 0, 0, 0 });
        this.numericFolderMaxCategories.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericFolderMaxCategories.Name = "numericFolderMaxCategories";
        this.numericFolderMaxCategories.Size = new Size(54, 20);
        this.numericFolderMaxCategories.TabIndex = 1;
        this.numericFolderMaxCategories.Value = new decimal(new int[] { 3, 0, 0, 0 });
        // 
        // labelFolderSampleSize
        // 
        this.labelFolderSampleSize.AutoSize = true;
        this.labelFolderSampleSize.Location = new Point(12, 54);
        this.labelFolderSampleSize.Name = "labelFolderSampleSize";
        this.labelFolderSampleSize.Size = new Size(95, 13);
        this.labelFolderSampleSize.TabIndex = 2;
        this.labelFolderSampleSize.Text = "Files to analyze:";
        // 
        // numericFolderSampleSize
        // 
        this.numericFolderSampleSize.Location = new Point(160, 51);
        this.numericFolderSampleSize.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
        this.numericFolderSampleSize.Name = "numericFolderSampleSize";
        this.numericFolderSampleSize.Size = new Size(54, 20);
        this.numericFolderSampleSize.TabIndex = 3;
        this.numericFolderSampleSize.Value = new decimal(new int[] { PreviewCandidateCount, 0, 0, 0 });
        // 
        // labelFolderMinShare
        // 
        this.labelFolderMinShare.AutoSize = true;
        this.labelFolderMinShare.Location = new Point(12, 80);
        this.labelFolderMinShare.Name = "labelFolderMinShare";
        this.labelFolderMinShare.Size = new Size(73, 13);
        this.labelFolderMinShare.TabIndex = 4;
        this.labelFolderMinShare.Text = "Min. share, %:";
        // 
        // numericFolderMinShare
        // 
        this.numericFolderMinShare.Location = new Point(160, 77);
        this.numericFolderMinShare.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
        this.numericFolderMinShare.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
        this.numericFolderMinShare.Name = "numericFolderMinShare";
        this.numericFolderMinShare.Size = new Size(54, 20);
        this.numericFolderMinShare.TabIndex = 5;
        this.numericFolderMinShare.Value = new decimal(new int[] { 20, 0, 0, 0 });
        // 
        // panelFolderCase
        // 
        this.panelFolderCase.Controls.Add(this.comboFolderCase);
        this.panelFolderCase.Controls.Add(this.labelFolderCase);
        this.panelFolderCase.Location = new Point(12, 104);
        this.panelFolderCase.Name = "panelFolderCase";
        this.panelFolderCase.Size = new Size(202, 25);
        this.panelFolderCase.TabIndex = 6;
        // 
        // comboFolderCase
        // 
        this.comboFolderCase.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboFolderCase.Location = new Point(108, 2);
        this.comboFolderCase.Name = "comboFolderCase";
        this.comboFolderCase.Size = new Size(94, 21);
        this.comboFolderCase.TabIndex = 1;
        // 
        // labelFolderCase
        // 
        this.labelFolderCase.AutoSize = true;
        this.labelFolderCase.Location = new Point(1, 6);
        this.labelFolderCase.Name = "labelFolderCase";
        this.labelFolderCase.Size = new Size(92, 13);
        this.labelFolderCase.TabIndex = 0;
        this.labelFolderCase.Text = "Upper/lowercase:";
        // 
        // panelFolderProgress
        // 
        this.panelFolderProgress.Controls.Add(this.buttonFolderStop);
        this.panelFolderProgress.Controls.Add(this.progressFolder);
        this.panelFolderProgress.Location = new Point(10, 112);
        this.panelFolderProgress.Name = "panelFolderProgress";
        this.panelFolderProgress.Size = new Size(204, 14);
        this.panelFolderProgress.TabIndex = 7;
        // 
        // buttonFolderStop
        // 
        this.buttonFolderStop.Dock = DockStyle.Right;
        this.buttonFolderStop.FlatAppearance.BorderColor = Color.Silver;
        this.buttonFolderStop.FlatAppearance.MouseDownBackColor = SystemColors.Highlight;
        this.buttonFolderStop.FlatAppearance.MouseOverBackColor = SystemColors.Highlight;
        this.buttonFolderStop.Location = new Point(190, 0);
        this.buttonFolderStop.Name = "buttonFolderStop";
        this.buttonFolderStop.Size = new Size(14, 14);
        this.buttonFolderStop.TabIndex = 1;
        this.buttonFolderStop.UseVisualStyleBackColor = true;
        // 
        // progressFolder
        // 
        this.progressFolder.BackColor = SystemColors.Highlight;
        this.progressFolder.Dock = DockStyle.Left;
        this.progressFolder.Location = new Point(0, 0);
        this.progressFolder.Name = "progressFolder";
        this.progressFolder.Size = new Size(296, 14);
        this.progressFolder.Style = ProgressBarStyle.Continuous;
        this.progressFolder.TabIndex = 0;
        // 
        // buttonFolderGenerate
        // 
        this.buttonFolderGenerate.Location = new Point(220, 104);
        this.buttonFolderGenerate.Name = "buttonFolderGenerate";
        this.buttonFolderGenerate.Size = new Size(115, 24);
        this.buttonFolderGenerate.TabIndex = 8;
        this.buttonFolderGenerate.Text = "Suggest names";
        this.buttonFolderGenerate.UseVisualStyleBackColor = true;
        // 
        // groupBoxAiName
        // 
        this.groupBoxAiName.Controls.Add(this.groupBox2);
        this.groupBoxAiName.Controls.Add(this.labelAiParts);
        this.groupBoxAiName.Controls.Add(this.checkAiStyle);
        this.groupBoxAiName.Controls.Add(this.checkAiColor);
        this.groupBoxAiName.Controls.Add(this.checkAiMaterial);
        this.groupBoxAiName.Controls.Add(this.checkAiObject);
        this.groupBoxAiName.Controls.Add(this.panelAiCase);
        this.groupBoxAiName.Controls.Add(this.panelAiProgress);
        this.groupBoxAiName.Controls.Add(this.buttonAiGenerate);
        this.groupBoxAiName.Dock = DockStyle.Left;
        this.groupBoxAiName.Location = new Point(3, 6);
        this.groupBoxAiName.Name = "groupBoxAiName";
        this.groupBoxAiName.Size = new Size(622, 135);
        this.groupBoxAiName.TabIndex = 0;
        this.groupBoxAiName.TabStop = false;
        this.groupBoxAiName.Text = "AI Name:";
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.labelFlorenceShortHelp);
        this.groupBox2.Controls.Add(this.labelFlorenceHelp);
        this.groupBox2.Controls.Add(this.buttonFlorenceDownload);
        this.groupBox2.Controls.Add(this.labelClipHelp);
        this.groupBox2.Controls.Add(this.radioAiFlorenceShort);
        this.groupBox2.Controls.Add(this.radioAiFlorenceFull);
        this.groupBox2.Controls.Add(this.checkAiSmart);
        this.groupBox2.Controls.Add(this.radioAiClip);
        this.groupBox2.Location = new Point(332, 13);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Size = new Size(281, 116);
        this.groupBox2.TabIndex = 17;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "Name source:";
        // 
        // labelFlorenceShortHelp
        // 
        this.labelFlorenceShortHelp.AutoSize = true;
        this.labelFlorenceShortHelp.BorderStyle = BorderStyle.FixedSingle;
        this.labelFlorenceShortHelp.Location = new Point(243, 71);
        this.labelFlorenceShortHelp.Name = "labelFlorenceShortHelp";
        this.labelFlorenceShortHelp.Padding = new Padding(4, 0, 4, 0);
        this.labelFlorenceShortHelp.Size = new Size(23, 15);
        this.labelFlorenceShortHelp.TabIndex = 19;
        this.labelFlorenceShortHelp.Text = "?";
        // 
        // labelFlorenceHelp
        // 
        this.labelFlorenceHelp.AutoSize = true;
        this.labelFlorenceHelp.BorderStyle = BorderStyle.FixedSingle;
        this.labelFlorenceHelp.Location = new Point(243, 47);
        this.labelFlorenceHelp.Name = "labelFlorenceHelp";
        this.labelFlorenceHelp.Padding = new Padding(4, 0, 4, 0);
        this.labelFlorenceHelp.Size = new Size(23, 15);
        this.labelFlorenceHelp.TabIndex = 18;
        this.labelFlorenceHelp.Text = "?";
        // 
        // buttonFlorenceDownload
        // 
        this.buttonFlorenceDownload.Location = new Point(170, 43);
        this.buttonFlorenceDownload.Name = "buttonFlorenceDownload";
        this.buttonFlorenceDownload.Size = new Size(28, 22);
        this.buttonFlorenceDownload.TabIndex = 17;
        this.buttonFlorenceDownload.UseVisualStyleBackColor = true;
        this.buttonFlorenceDownload.Visible = false;
        // 
        // labelClipHelp
        // 
        this.labelClipHelp.AutoSize = true;
        this.labelClipHelp.BorderStyle = BorderStyle.FixedSingle;
        this.labelClipHelp.Location = new Point(243, 23);
        this.labelClipHelp.Name = "labelClipHelp";
        this.labelClipHelp.Padding = new Padding(4, 0, 4, 0);
        this.labelClipHelp.Size = new Size(23, 15);
        this.labelClipHelp.TabIndex = 15;
        this.labelClipHelp.Text = "?";
        // 
        // radioAiFlorenceShort
        // 
        this.radioAiFlorenceShort.AutoSize = true;
        this.radioAiFlorenceShort.Location = new Point(8, 69);
        this.radioAiFlorenceShort.Name = "radioAiFlorenceShort";
        this.radioAiFlorenceShort.Size = new Size(138, 18);
        this.radioAiFlorenceShort.TabIndex = 14;
        this.radioAiFlorenceShort.Text = "Florence-2: short name";
        this.radioAiFlorenceShort.UseVisualStyleBackColor = true;
        // 
        // radioAiFlorenceFull
        // 
        this.radioAiFlorenceFull.AutoSize = true;
        this.radioAiFlorenceFull.Location = new Point(8, 45);
        this.radioAiFlorenceFull.Name = "radioAiFlorenceFull";
        this.radioAiFlorenceFull.Size = new Size(154, 18);
        this.radioAiFlorenceFull.TabIndex = 13;
        this.radioAiFlorenceFull.Text = "Florence-2: full description";
        this.radioAiFlorenceFull.UseVisualStyleBackColor = true;
        // 
        // checkAiSmart
        // 
        this.checkAiSmart.AutoSize = true;
        this.checkAiSmart.Location = new Point(8, 93);
        this.checkAiSmart.Name = "checkAiSmart";
        this.checkAiSmart.Size = new Size(227, 18);
        this.checkAiSmart.TabIndex = 10;
        this.checkAiSmart.Text = "Smart Rename: only meaningless names";
        this.checkAiSmart.UseVisualStyleBackColor = true;
        // 
        // radioAiClip
        // 
        this.radioAiClip.AutoSize = true;
        this.radioAiClip.Checked = true;
        this.radioAiClip.Location = new Point(8, 21);
        this.radioAiClip.Name = "radioAiClip";
        this.radioAiClip.Size = new Size(110, 18);
        this.radioAiClip.TabIndex = 12;
        this.radioAiClip.TabStop = true;
        this.radioAiClip.Text = "CLIP + synonyms";
        this.radioAiClip.UseVisualStyleBackColor = true;
        // 
        // labelAiParts
        // 
        this.labelAiParts.AutoSize = true;
        this.labelAiParts.Location = new Point(12, 28);
        this.labelAiParts.Name = "labelAiParts";
        this.labelAiParts.Size = new Size(64, 13);
        this.labelAiParts.TabIndex = 0;
        this.labelAiParts.Text = "Name parts:";
        // 
        // checkAiStyle
        // 
        this.checkAiStyle.AutoSize = true;
        this.checkAiStyle.Checked = true;
        this.checkAiStyle.CheckState = CheckState.Checked;
        this.checkAiStyle.Location = new Point(87, 26);
        this.checkAiStyle.Name = "checkAiStyle";
        this.checkAiStyle.Size = new Size(45, 18);
        this.checkAiStyle.TabIndex = 1;
        this.checkAiStyle.Text = "Style";
        this.checkAiStyle.UseVisualStyleBackColor = true;
        // 
        // checkAiColor
        // 
        this.checkAiColor.AutoSize = true;
        this.checkAiColor.Checked = true;
        this.checkAiColor.CheckState = CheckState.Checked;
        this.checkAiColor.Location = new Point(143, 26);
        this.checkAiColor.Name = "checkAiColor";
        this.checkAiColor.Size = new Size(47, 18);
        this.checkAiColor.TabIndex = 2;
        this.checkAiColor.Text = "Color";
        this.checkAiColor.UseVisualStyleBackColor = true;
        // 
        // checkAiMaterial
        // 
        this.checkAiMaterial.AutoSize = true;
        this.checkAiMaterial.Checked = true;
        this.checkAiMaterial.CheckState = CheckState.Checked;
        this.checkAiMaterial.Location = new Point(201, 26);
        this.checkAiMaterial.Name = "checkAiMaterial";
        this.checkAiMaterial.Size = new Size(61, 18);
        this.checkAiMaterial.TabIndex = 3;
        this.checkAiMaterial.Text = "Material";
        this.checkAiMaterial.UseVisualStyleBackColor = true;
        // 
        // checkAiObject
        // 
        this.checkAiObject.AutoSize = true;
        this.checkAiObject.Checked = true;
        this.checkAiObject.CheckState = CheckState.Checked;
        this.checkAiObject.Location = new Point(273, 26);
        this.checkAiObject.Name = "checkAiObject";
        this.checkAiObject.Size = new Size(53, 18);
        this.checkAiObject.TabIndex = 4;
        this.checkAiObject.Text = "Object";
        this.checkAiObject.UseVisualStyleBackColor = true;
        // 
        // panelAiCase
        // 
        this.panelAiCase.Controls.Add(this.comboAiCase);
        this.panelAiCase.Controls.Add(this.labelAiCase);
        this.panelAiCase.Location = new Point(12, 104);
        this.panelAiCase.Name = "panelAiCase";
        this.panelAiCase.Size = new Size(309, 25);
        this.panelAiCase.TabIndex = 15;
        // 
        // comboAiCase
        // 
        this.comboAiCase.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboAiCase.Location = new Point(108, 2);
        this.comboAiCase.Name = "comboAiCase";
        this.comboAiCase.Size = new Size(196, 21);
        this.comboAiCase.TabIndex = 6;
        // 
        // labelAiCase
        // 
        this.labelAiCase.AutoSize = true;
        this.labelAiCase.Location = new Point(1, 6);
        this.labelAiCase.Name = "labelAiCase";
        this.labelAiCase.Size = new Size(92, 13);
        this.labelAiCase.TabIndex = 5;
        this.labelAiCase.Text = "Upper/lowercase:";
        // 
        // panelAiProgress
        // 
        this.panelAiProgress.Controls.Add(this.buttonAiStop);
        this.panelAiProgress.Controls.Add(this.progressAi);
        this.panelAiProgress.Location = new Point(10, 112);
        this.panelAiProgress.Name = "panelAiProgress";
        this.panelAiProgress.Size = new Size(306, 14);
        this.panelAiProgress.TabIndex = 16;
        // 
        // buttonAiStop
        // 
        this.buttonAiStop.Dock = DockStyle.Right;
        this.buttonAiStop.FlatAppearance.BorderColor = Color.Silver;
        this.buttonAiStop.FlatAppearance.MouseDownBackColor = SystemColors.Highlight;
        this.buttonAiStop.FlatAppearance.MouseOverBackColor = SystemColors.Highlight;
        this.buttonAiStop.Location = new Point(292, 0);
        this.buttonAiStop.Name = "buttonAiStop";
        this.buttonAiStop.Size = new Size(14, 14);
        this.buttonAiStop.TabIndex = 8;
        this.buttonAiStop.UseVisualStyleBackColor = true;
        // 
        // progressAi
        // 
        this.progressAi.BackColor = SystemColors.Highlight;
        this.progressAi.Dock = DockStyle.Left;
        this.progressAi.Location = new Point(0, 0);
        this.progressAi.Name = "progressAi";
        this.progressAi.Size = new Size(296, 14);
        this.progressAi.Style = ProgressBarStyle.Continuous;
        this.progressAi.TabIndex = 9;
        // 
        // buttonAiGenerate
        // 
        this.buttonAiGenerate.Location = new Point(201, 77);
        this.buttonAiGenerate.Name = "buttonAiGenerate";
        this.buttonAiGenerate.Size = new Size(115, 24);
        this.buttonAiGenerate.TabIndex = 7;
        this.buttonAiGenerate.Text = "Suggest names";
        this.buttonAiGenerate.UseVisualStyleBackColor = true;
        // 
        // tabPageTranslate
        // 
        this.tabPageTranslate.Controls.Add(this.panelTranslate);
        this.tabPageTranslate.Cursor = Cursors.Default;
        this.tabPageTranslate.Dock = DockStyle.Fill;
        this.tabPageTranslate.Location = new Point(4, 31);
        this.tabPageTranslate.Name = "tabPageTranslate";
        this.tabPageTranslate.Size = new Size(1176, 138);
        this.tabPageTranslate.TabIndex = 1;
        this.tabPageTranslate.Text = "Translate";
        // 
        // panelTranslate
        // 
        this.panelTranslate.Controls.Add(this.groupBoxTranslate);
        this.panelTranslate.Dock = DockStyle.Fill;
        this.panelTranslate.Location = new Point(0, 0);
        this.panelTranslate.Name = "panelTranslate";
        this.panelTranslate.Padding = new Padding(3);
        this.panelTranslate.Size = new Size(1176, 138);
        this.panelTranslate.TabIndex = 3;
        // 
        // groupBoxTranslate
        // 
        this.groupBoxTranslate.Controls.Add(this.panelTranslateCase);
        this.groupBoxTranslate.Controls.Add(this.panelTranslateProgress);
        this.groupBoxTranslate.Controls.Add(this.comboTranslateFrom);
        this.groupBoxTranslate.Controls.Add(this.buttonTranslateSwap);
        this.groupBoxTranslate.Controls.Add(this.comboTranslateTo);
        this.groupBoxTranslate.Controls.Add(this.labelTranslateRoute);
        this.groupBoxTranslate.Controls.Add(this.buttonTranslate);
        this.groupBoxTranslate.Controls.Add(this.buttonTranslateDownload);
        this.groupBoxTranslate.Controls.Add(this.labelTranslateEditHint);
        this.groupBoxTranslate.Controls.Add(this.checkTranslateKeepNumbers);
        this.groupBoxTranslate.Controls.Add(this.checkTranslateKeepRenderer);
        this.groupBoxTranslate.Controls.Add(this.checkTranslateSplitCamel);
        this.groupBoxTranslate.Controls.Add(this.checkTranslateRenameOnDrive);
        this.groupBoxTranslate.Dock = DockStyle.Left;
        this.groupBoxTranslate.Location = new Point(3, 3);
        this.groupBoxTranslate.Name = "groupBoxTranslate";
        this.groupBoxTranslate.Size = new Size(524, 132);
        this.groupBoxTranslate.TabIndex = 0;
        this.groupBoxTranslate.TabStop = false;
        this.groupBoxTranslate.Text = "Translate:";
        // 
        // panelTranslateCase
        // 
        this.panelTranslateCase.Controls.Add(this.comboTranslateCase);
        this.panelTranslateCase.Controls.Add(this.labelTranslateCase);
        this.panelTranslateCase.Location = new Point(11, 107);
        this.panelTranslateCase.Name = "panelTranslateCase";
        this.panelTranslateCase.Size = new Size(308, 25);
        this.panelTranslateCase.TabIndex = 18;
        // 
        // comboTranslateCase
        // 
        this.comboTranslateCase.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboTranslateCase.Location = new Point(123, 3);
        this.comboTranslateCase.Name = "comboTranslateCase";
        this.comboTranslateCase.Size = new Size(158, 21);
        this.comboTranslateCase.TabIndex = 7;
        // 
        // labelTranslateCase
        // 
        this.labelTranslateCase.AutoSize = true;
        this.labelTranslateCase.Location = new Point(1, 7);
        this.labelTranslateCase.Name = "labelTranslateCase";
        this.labelTranslateCase.Size = new Size(92, 13);
        this.labelTranslateCase.TabIndex = 0;
        this.labelTranslateCase.Text = "Upper/lowercase:";
        // 
        // panelTranslateProgress
        // 
        this.panelTranslateProgress.Controls.Add(this.buttonTranslateStop);
        this.panelTranslateProgress.Controls.Add(this.progressTranslate);
        this.panelTranslateProgress.Location = new Point(11, 111);
        this.panelTranslateProgress.Name = "panelTranslateProgress";
        this.panelTranslateProgress.Size = new Size(280, 14);
        this.panelTranslateProgress.TabIndex = 3;
        // 
        // buttonTranslateStop
        // 
        this.buttonTranslateStop.Dock = DockStyle.Right;
        this.buttonTranslateStop.FlatAppearance.BorderColor = Color.Silver;
        this.buttonTranslateStop.FlatAppearance.MouseDownBackColor = SystemColors.Highlight;
        this.buttonTranslateStop.FlatAppearance.MouseOverBackColor = SystemColors.Highlight;
        this.buttonTranslateStop.Location = new Point(266, 0);
        this.buttonTranslateStop.Name = "buttonTranslateStop";
        this.buttonTranslateStop.Size = new Size(14, 14);
        this.buttonTranslateStop.TabIndex = 9;
        this.buttonTranslateStop.UseVisualStyleBackColor = true;
        // 
        // progressTranslate
        // 
        this.progressTranslate.BackColor = SystemColors.Highlight;
        this.progressTranslate.Dock = DockStyle.Left;
        this.progressTranslate.Location = new Point(0, 0);
        this.progressTranslate.Name = "progressTranslate";
        this.progressTranslate.Size = new Size(267, 14);
        this.progressTranslate.Style = ProgressBarStyle.Continuous;
        this.progressTranslate.TabIndex = 15;
        // 
        // comboTranslateFrom
        // 
        this.comboTranslateFrom.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboTranslateFrom.Location = new Point(11, 18);
        this.comboTranslateFrom.Name = "comboTranslateFrom";
        this.comboTranslateFrom.Size = new Size(118, 21);
        this.comboTranslateFrom.TabIndex = 1;
        // 
        // buttonTranslateSwap
        // 
        this.buttonTranslateSwap.Location = new Point(134, 18);
        this.buttonTranslateSwap.Name = "buttonTranslateSwap";
        this.buttonTranslateSwap.Size = new Size(34, 22);
        this.buttonTranslateSwap.TabIndex = 2;
        this.buttonTranslateSwap.Text = "⇄";
        this.buttonTranslateSwap.UseVisualStyleBackColor = true;
        // 
        // comboTranslateTo
        // 
        this.comboTranslateTo.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboTranslateTo.Location = new Point(173, 18);
        this.comboTranslateTo.Name = "comboTranslateTo";
        this.comboTranslateTo.Size = new Size(118, 21);
        this.comboTranslateTo.TabIndex = 4;
        // 
        // labelTranslateRoute
        // 
        this.labelTranslateRoute.AutoEllipsis = true;
        this.labelTranslateRoute.Location = new Point(12, 47);
        this.labelTranslateRoute.Name = "labelTranslateRoute";
        this.labelTranslateRoute.Size = new Size(279, 32);
        this.labelTranslateRoute.TabIndex = 5;
        this.labelTranslateRoute.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // buttonTranslate
        // 
        this.buttonTranslate.Location = new Point(173, 84);
        this.buttonTranslate.Name = "buttonTranslate";
        this.buttonTranslate.Size = new Size(118, 22);
        this.buttonTranslate.TabIndex = 8;
        this.buttonTranslate.Text = "Translate";
        this.buttonTranslate.UseVisualStyleBackColor = true;
        // 
        // buttonTranslateDownload
        // 
        this.buttonTranslateDownload.Location = new Point(296, 18);
        this.buttonTranslateDownload.Name = "buttonTranslateDownload";
        this.buttonTranslateDownload.Size = new Size(28, 22);
        this.buttonTranslateDownload.TabIndex = 16;
        this.buttonTranslateDownload.UseVisualStyleBackColor = true;
        this.buttonTranslateDownload.Visible = false;
        // 
        // labelTranslateEditHint
        // 
        this.labelTranslateEditHint.Location = new Point(297, 54);
        this.labelTranslateEditHint.Name = "labelTranslateEditHint";
        this.labelTranslateEditHint.Size = new Size(22, 18);
        this.labelTranslateEditHint.TabIndex = 17;
        this.labelTranslateEditHint.Text = "✎";
        this.labelTranslateEditHint.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // checkTranslateKeepNumbers
        // 
        this.checkTranslateKeepNumbers.AutoSize = true;
        this.checkTranslateKeepNumbers.Location = new Point(338, 19);
        this.checkTranslateKeepNumbers.Name = "checkTranslateKeepNumbers";
        this.checkTranslateKeepNumbers.Size = new Size(149, 18);
        this.checkTranslateKeepNumbers.TabIndex = 11;
        this.checkTranslateKeepNumbers.Text = "Keep numbers and codes";
        this.checkTranslateKeepNumbers.UseVisualStyleBackColor = true;
        // 
        // checkTranslateKeepRenderer
        // 
        this.checkTranslateKeepRenderer.AutoSize = true;
        this.checkTranslateKeepRenderer.Location = new Point(338, 42);
        this.checkTranslateKeepRenderer.Name = "checkTranslateKeepRenderer";
        this.checkTranslateKeepRenderer.Size = new Size(124, 18);
        this.checkTranslateKeepRenderer.TabIndex = 12;
        this.checkTranslateKeepRenderer.Text = "Keep renderer name";
        this.checkTranslateKeepRenderer.UseVisualStyleBackColor = true;
        // 
        // checkTranslateSplitCamel
        // 
        this.checkTranslateSplitCamel.AutoSize = true;
        this.checkTranslateSplitCamel.Location = new Point(338, 65);
        this.checkTranslateSplitCamel.Name = "checkTranslateSplitCamel";
        this.checkTranslateSplitCamel.Size = new Size(138, 18);
        this.checkTranslateSplitCamel.TabIndex = 13;
        this.checkTranslateSplitCamel.Text = "Split CamelCase words";
        this.checkTranslateSplitCamel.UseVisualStyleBackColor = true;
        // 
        // checkTranslateRenameOnDrive
        // 
        this.checkTranslateRenameOnDrive.AutoSize = true;
        this.checkTranslateRenameOnDrive.Location = new Point(338, 88);
        this.checkTranslateRenameOnDrive.Name = "checkTranslateRenameOnDrive";
        this.checkTranslateRenameOnDrive.Size = new Size(106, 18);
        this.checkTranslateRenameOnDrive.TabIndex = 14;
        this.checkTranslateRenameOnDrive.Text = "Rename on drive";
        this.checkTranslateRenameOnDrive.UseVisualStyleBackColor = true;
        // 
        // toolTip1
        // 
        this.toolTip1.MaxWidth = 0;
        this.toolTip1.ShowShadows = false;
        // 
        // panelListView
        // 
        this.panelListView.Dock = DockStyle.Fill;
        this.panelListView.Location = new Point(0, 178);
        this.panelListView.Name = "panelListView";
        this.panelListView.Size = new Size(1184, 193);
        this.panelListView.TabIndex = 3;
        // 
        // FormAdvancedFileRenamerBase
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(1184, 411);
        this.Controls.Add(this.panelListView);
        this.Controls.Add(this.tabsMode);
        this.Controls.Add(this.panelBottom);
        this.MinimumSize = new Size(1200, 450);
        this.Name = "FormAdvancedFileRenamerBase";
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Bulk Asset Renamer";
        this.Controls.SetChildIndex(this.HeaderPanel, 0);
        this.Controls.SetChildIndex(this.panelBottom, 0);
        this.Controls.SetChildIndex(this.tabsMode, 0);
        this.Controls.SetChildIndex(this.panelListView, 0);
        this.panelBottom.ResumeLayout(false);
        this.panelBottom.PerformLayout();
        this.panelTop.ResumeLayout(false);
        this.tableLayoutPanelEx1.ResumeLayout(false);
        this.groupBoxCounter.ResumeLayout(false);
        this.groupBoxCounter.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStep)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDigits)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCounter)).EndInit();
        this.groupBoxFileMask.ResumeLayout(false);
        this.groupBoxFileMask.PerformLayout();
        this.groupBoxOptions.ResumeLayout(false);
        this.groupBoxOptions.PerformLayout();
        this.groupBoxCharacterConversion.ResumeLayout(false);
        this.groupBoxCharacterConversion.PerformLayout();
        this.groupBoxFindReplace.ResumeLayout(false);
        this.groupBoxFindReplace.PerformLayout();
        this.tabsMode.ResumeLayout(false);
        this.tabPageRename.ResumeLayout(false);
        this.tabPageAiName.ResumeLayout(false);
        this.panelAiName.ResumeLayout(false);
        this.panelAiName.PerformLayout();
        this.groupBoxFolderAi.ResumeLayout(false);
        this.groupBoxFolderAi.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericFolderMaxCategories)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericFolderSampleSize)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericFolderMinShare)).EndInit();
        this.panelFolderCase.ResumeLayout(false);
        this.panelFolderCase.PerformLayout();
        this.panelFolderProgress.ResumeLayout(false);
        this.groupBoxAiName.ResumeLayout(false);
        this.groupBoxAiName.PerformLayout();
        this.groupBox2.ResumeLayout(false);
        this.groupBox2.PerformLayout();
        this.panelAiCase.ResumeLayout(false);
        this.panelAiCase.PerformLayout();
        this.panelAiProgress.ResumeLayout(false);
        this.tabPageTranslate.ResumeLayout(false);
        this.panelTranslate.ResumeLayout(false);
        this.groupBoxTranslate.ResumeLayout(false);
        this.groupBoxTranslate.PerformLayout();
        this.panelTranslateCase.ResumeLayout(false);
        this.panelTranslateCase.PerformLayout();
        this.panelTranslateProgress.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
