namespace Prinotix.Manager.Forms
{
    public sealed partial class PreferencesForm : Prinotix.Forms.MetroForm
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _toolTip1 = new Prinotix.Forms.ToolTipAdvanced(components);
            textSbsrender = new Prinotix.Forms.TextBoxEx();
            tabControl = new Prinotix.Forms.FlatTabControl();
            tabExplorer = new System.Windows.Forms.TabPage();
            groupBoxTexture = new Prinotix.Forms.GroupBox();
            labelHdri = new Prinotix.Forms.Label();
            comboBoxHdriMapClass = new Prinotix.Forms.ComboBoxEx();
            groupBoxMergeAdvanced = new Prinotix.Forms.GroupBox();
            checkBoxMergeInstance = new Prinotix.Forms.CheckBox();
            checkBoxMergeActiveLayer = new Prinotix.Forms.CheckBox();
            checkBoxMergeFixTransformation = new Prinotix.Forms.CheckBox();
            checkBoxMergeExcludEmptyGeometry = new Prinotix.Forms.CheckBox();
            groupBoxMergeRelink = new Prinotix.Forms.GroupBox();
            checkBoxRelinkMissingMaterials = new Prinotix.Forms.CheckBox();
            checkBoxRelinkMissingModels = new Prinotix.Forms.CheckBox();
            groupBoxMerge = new Prinotix.Forms.GroupBox();
            chkHideFormAfterMerge = new Prinotix.Forms.CheckBox();
            chkUsePlacePaintDialog = new Prinotix.Forms.CheckBox();
            comboBoxDropMenu = new Prinotix.Forms.ComboBoxEx();
            labelDropMenu = new Prinotix.Forms.Label();
            groupBoxExtractArchive = new Prinotix.Forms.GroupBox();
            label5 = new Prinotix.Forms.Label();
            comboBoxExtractOverwrite = new Prinotix.Forms.ComboBoxEx();
            comboBoxExtractArchivePath = new Prinotix.Forms.ComboBoxEx();
            label9 = new Prinotix.Forms.Label();
            groupBoxOpenScene = new Prinotix.Forms.GroupBox();
            rbOpenInNew = new Prinotix.Forms.RadioButton();
            rbOpenInCurrent = new Prinotix.Forms.RadioButton();
            rbDisplayDialog = new Prinotix.Forms.RadioButton();
            groupBoxProxyMerge = new Prinotix.Forms.GroupBox();
            labelProxyPreview = new Prinotix.Forms.Label();
            labelProxyPath = new Prinotix.Forms.Label();
            comboBoxProxyPath = new Prinotix.Forms.ComboBoxEx();
            comboBoxProxyRenderer = new Prinotix.Forms.ComboBoxEx();
            labelProxyDetails = new Prinotix.Forms.Label();
            numericUpDownProxyFaces = new Prinotix.Forms.FlatNumericUpDown();
            comboBoxProxyPreview = new Prinotix.Forms.ComboBoxEx();
            tabAssetFiles = new System.Windows.Forms.TabPage();
            groupRelinkCollect = new Prinotix.Forms.GroupBox();
            groupBoxRelinkMiscellaneous = new Prinotix.Forms.GroupBox();
            groupBoxAssetsCache = new Prinotix.Forms.GroupBox();
            labelUseForRelink = new Prinotix.Forms.Label();
            checkBoxUseForRelink = new Prinotix.Forms.CheckBox();
            chkBitmapProxyMgr = new Prinotix.Forms.CheckBox();
            chkMakeLog = new Prinotix.Forms.CheckBox();
            chkRefreshStart = new Prinotix.Forms.CheckBox();
            groupBox4 = new Prinotix.Forms.GroupBox();
            textBoxBackupPath = new Prinotix.Forms.TextBoxEx();
            BackupDelete = new Prinotix.Forms.Button();
            label8 = new Prinotix.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            numBackupFiles = new Prinotix.Forms.FlatNumericUpDown();
            label1 = new Prinotix.Forms.Label();
            label7 = new Prinotix.Forms.Label();
            BackupExplore = new Prinotix.Forms.Button();
            chkIncrementalBackup = new Prinotix.Forms.CheckBox();
            chkUseBackUp = new Prinotix.Forms.CheckBox();
            groupBox3 = new Prinotix.Forms.GroupBox();
            MaterialClear = new Prinotix.Forms.Button();
            chkRemoveMaterials_inxRef = new Prinotix.Forms.CheckBox();
            chkRemoveMaterials = new Prinotix.Forms.CheckBox();
            groupBoxDuplicate = new Prinotix.Forms.GroupBox();
            rbtnKeepOldPath = new Prinotix.Forms.RadioButton();
            rbtnSetNewPath = new Prinotix.Forms.RadioButton();
            rbtnCopyRename = new Prinotix.Forms.RadioButton();
            rbtnDialog = new Prinotix.Forms.RadioButton();
            tabMisc = new System.Windows.Forms.TabPage();
            groupBoxMiscellaneous = new Prinotix.Forms.GroupBox();
            checkBoxRestoreExpandedDirectories = new Prinotix.Forms.CheckBox();
            checkBoxRestoreLastFolder = new Prinotix.Forms.CheckBox();
            checkBoxShowListViewToolTips = new Prinotix.Forms.CheckBox();
            comboBoxDragDropDirectory = new Prinotix.Forms.ComboBoxEx();
            labelDragDropDirectory = new Prinotix.Forms.Label();
            checkBoxDisableDeleteFromMenu = new Prinotix.Forms.CheckBox();
            checkBoxDragDropApplyToCategories = new Prinotix.Forms.CheckBox();
            groupBoxInteractiveRendering = new Prinotix.Forms.GroupBox();
            labelMaterialPreview = new Prinotix.Forms.Label();
            comboBoxMaterialPreview = new Prinotix.Forms.ComboBoxEx();
            checkBoxDisable3dInteractiveRendering = new Prinotix.Forms.CheckBox();
            groupBoxPauseInteractiveRendering = new Prinotix.Forms.GroupBox();
            checkBoxPauseInteractiveForIes = new Prinotix.Forms.CheckBox();
            checkBoxPauseInteractiveForModel = new Prinotix.Forms.CheckBox();
            checkBoxPauseInteractiveForMaterial = new Prinotix.Forms.CheckBox();
            groupBox7 = new Prinotix.Forms.GroupBox();
            chkAutoCheckUpdates = new Prinotix.Forms.CheckBox();
            resetSettingsButton = new Prinotix.Forms.Button();
            ConfigurePaths = new Prinotix.Forms.Button();
            CheckNetworkPaths = new Prinotix.Forms.Button();
            panelMiskBottom = new System.Windows.Forms.Panel();
            groupBoxCache = new Prinotix.Forms.GroupBox();
            tableLayoutPanelImageCache = new System.Windows.Forms.TableLayoutPanel();
            label10 = new Prinotix.Forms.Label();
            buttonSubstanceRender = new Prinotix.Forms.Button();
            labelSubstanceRender = new Prinotix.Forms.Label();
            buttonClearCache = new Prinotix.Forms.Button();
            buttonSetTeamWorkPath = new Prinotix.Forms.Button();
            buttonSetPathCache = new Prinotix.Forms.Button();
            checkBoxTeamWorkCachePath = new Prinotix.Forms.CheckBox();
            textBoxCache = new Prinotix.Forms.TextBoxEx();
            labelCache = new Prinotix.Forms.Label();
            panel4 = new System.Windows.Forms.Panel();
            labelCacheLocation = new Prinotix.Forms.Label();
            comboBoxCacheLocation = new Prinotix.Forms.ComboBoxEx();
            panel5 = new System.Windows.Forms.Panel();
            buttonClearDatabase = new Prinotix.Forms.Button();
            tabPageDataBase = new System.Windows.Forms.TabPage();
            groupBoxDataBase = new Prinotix.Forms.GroupBox();
            panelSQLite = new System.Windows.Forms.Panel();
            groupBoxSQLite = new Prinotix.Forms.GroupBox();
            tableLayoutPanelSQLite = new System.Windows.Forms.TableLayoutPanel();
            buttonSetDataBasePath = new Prinotix.Forms.Button();
            textBoxDataBasePath = new Prinotix.Forms.TextBoxEx();
            buttonDataBasePathReset = new Prinotix.Forms.Button();
            panelMySQL = new System.Windows.Forms.Panel();
            groupBoxMySQL = new Prinotix.Forms.GroupBox();
            tableLayoutPanelMySQL = new System.Windows.Forms.TableLayoutPanel();
            buttonSqlConnectionTest = new Prinotix.Forms.Button();
            textBoxSqlPort = new Prinotix.Forms.TextBoxEx();
            labelSqlPort = new Prinotix.Forms.Label();
            textBoxSqlPassword = new Prinotix.Forms.TextBoxEx();
            labelSqlPassword = new Prinotix.Forms.Label();
            labelSqlUsername = new Prinotix.Forms.Label();
            textBoxSqlUsername = new Prinotix.Forms.TextBoxEx();
            textBoxSqlHost = new Prinotix.Forms.TextBoxEx();
            labelSqlHost = new Prinotix.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            groupBoxBackupDb = new Prinotix.Forms.GroupBox();
            checkBoxBackupDbEnable = new Prinotix.Forms.CheckBox();
            panelBackupDb = new System.Windows.Forms.Panel();
            tableLayoutPanelBackupDb = new System.Windows.Forms.TableLayoutPanel();
            buttonSetDbBackupPath = new Prinotix.Forms.Button();
            textBoxBackupDbPath = new Prinotix.Forms.TextBoxEx();
            label4 = new Prinotix.Forms.Label();
            label2 = new Prinotix.Forms.Label();
            numericBackupDbStore = new Prinotix.Forms.FlatNumericUpDown();
            numericBackupDbTime = new Prinotix.Forms.FlatNumericUpDown();
            labelBackupDbHours = new Prinotix.Forms.Label();
            label3 = new Prinotix.Forms.Label();
            labelPathToBackup = new Prinotix.Forms.Label();
            panelSQLType = new System.Windows.Forms.Panel();
            labelRecommendedVersion = new Prinotix.Forms.Label();
            buttonImportDatabase = new Prinotix.Forms.Button();
            buttonConvertPaths = new Prinotix.Forms.Button();
            radioButtonMySQL = new Prinotix.Forms.RadioButton();
            radioButtonSqlLite = new Prinotix.Forms.RadioButton();
            buttonRestoreDatabase = new Prinotix.Forms.Button();
            buttonOptimizeDatabase = new Prinotix.Forms.Button();
            buttonApplyDbOperations = new Prinotix.Forms.Button();
            panelbottom = new System.Windows.Forms.Panel();
            panelDatabaseProgress = new System.Windows.Forms.Panel();
            buttonDatabaseProgressCancel = new Prinotix.Forms.Button();
            labelDatabaseProgress = new Prinotix.Forms.Label();
            progressBarDatabase = new Prinotix.Forms.ProgressBar();
            labelPrefMessages = new Prinotix.Forms.Label();
            btnClose = new Prinotix.Forms.Button();
            contextMenuCopyDbTable = new System.Windows.Forms.ContextMenuStrip(components);
            contextMenuOptimizeDb = new System.Windows.Forms.ContextMenuStrip(components);
            tabControl.SuspendLayout();
            tabExplorer.SuspendLayout();
            groupBoxTexture.SuspendLayout();
            groupBoxMergeAdvanced.SuspendLayout();
            groupBoxMergeRelink.SuspendLayout();
            groupBoxMerge.SuspendLayout();
            groupBoxExtractArchive.SuspendLayout();
            groupBoxOpenScene.SuspendLayout();
            groupBoxProxyMerge.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDownProxyFaces).BeginInit();
            tabAssetFiles.SuspendLayout();
            groupRelinkCollect.SuspendLayout();
            groupBoxRelinkMiscellaneous.SuspendLayout();
            groupBoxAssetsCache.SuspendLayout();
            groupBox4.SuspendLayout();
            panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numBackupFiles).BeginInit();
            groupBox3.SuspendLayout();
            groupBoxDuplicate.SuspendLayout();
            tabMisc.SuspendLayout();
            groupBoxMiscellaneous.SuspendLayout();
            groupBoxInteractiveRendering.SuspendLayout();
            groupBoxPauseInteractiveRendering.SuspendLayout();
            groupBox7.SuspendLayout();
            panelMiskBottom.SuspendLayout();
            groupBoxCache.SuspendLayout();
            tableLayoutPanelImageCache.SuspendLayout();
            panel4.SuspendLayout();
            panel5.SuspendLayout();
            tabPageDataBase.SuspendLayout();
            groupBoxDataBase.SuspendLayout();
            panelSQLite.SuspendLayout();
            groupBoxSQLite.SuspendLayout();
            tableLayoutPanelSQLite.SuspendLayout();
            panelMySQL.SuspendLayout();
            groupBoxMySQL.SuspendLayout();
            tableLayoutPanelMySQL.SuspendLayout();
            panel1.SuspendLayout();
            groupBoxBackupDb.SuspendLayout();
            panelBackupDb.SuspendLayout();
            tableLayoutPanelBackupDb.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericBackupDbStore).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericBackupDbTime).BeginInit();
            panelSQLType.SuspendLayout();
            panelbottom.SuspendLayout();
            panelDatabaseProgress.SuspendLayout();
            SuspendLayout();

            // HeaderPanel
            HeaderPanel.Location = new System.Drawing.Point(0, 4);
            HeaderPanel.Size = new System.Drawing.Size(842, 0);

            // _toolTip1
            _toolTip1.BackColor = System.Drawing.Color.FromArgb(220, 220, 220);
            _toolTip1.ForeColor = System.Drawing.SystemColors.ControlText;
            _toolTip1.MaxWidth = 0;
            _toolTip1.OwnerDraw = true;
            _toolTip1.ShowShadows = false;

            // textSbsrender
            textSbsrender.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textSbsrender.Dock = System.Windows.Forms.DockStyle.Fill;
            textSbsrender.Location = new System.Drawing.Point(130, 91);
            textSbsrender.Name = "textSbsrender";
            textSbsrender.Placeholder = "";
            textSbsrender.ReadOnly = true;
            textSbsrender.Size = new System.Drawing.Size(399, 20);
            textSbsrender.TabIndex = 2;
            textSbsrender.Tag = PreferencesForm.SettingsGroups.SubstanceRender;
            _toolTip1.SetToolTip(textSbsrender, "Path to sbsrender.exe");

            // tabControl
            tabControl.BackGroundColor = System.Drawing.Color.Empty;
            tabControl.BorderColor = System.Drawing.SystemColors.ControlDark;
            tabControl.Controls.Add(tabExplorer);
            tabControl.Controls.Add(tabAssetFiles);
            tabControl.Controls.Add(tabMisc);
            tabControl.Controls.Add(tabPageDataBase);
            tabControl.Cursor = System.Windows.Forms.Cursors.Hand;
            tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl.DrawMode = System.Windows.Forms.TabDrawMode.Normal;
            tabControl.ItemSize = new System.Drawing.Size(205, 27);
            tabControl.Location = new System.Drawing.Point(0, 4);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new System.Drawing.Size(842, 398);
            tabControl.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            tabControl.TabIndex = 0;

            // tabExplorer
            tabExplorer.Controls.Add(groupBoxTexture);
            tabExplorer.Controls.Add(groupBoxMergeAdvanced);
            tabExplorer.Controls.Add(groupBoxMergeRelink);
            tabExplorer.Controls.Add(groupBoxMerge);
            tabExplorer.Controls.Add(groupBoxExtractArchive);
            tabExplorer.Controls.Add(groupBoxOpenScene);
            tabExplorer.Controls.Add(groupBoxProxyMerge);
            tabExplorer.Cursor = System.Windows.Forms.Cursors.Default;
            tabExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            tabExplorer.Location = new System.Drawing.Point(0, 27);
            tabExplorer.Name = "tabExplorer";
            tabExplorer.Padding = new System.Windows.Forms.Padding(3);
            tabExplorer.Size = new System.Drawing.Size(842, 371);
            tabExplorer.TabIndex = 1;
            tabExplorer.Text = "Merge";

            // groupBoxTexture
            groupBoxTexture.AutoSize = true;
            groupBoxTexture.Controls.Add(labelHdri);
            groupBoxTexture.Controls.Add(comboBoxHdriMapClass);
            groupBoxTexture.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxTexture.Location = new System.Drawing.Point(583, 273);
            groupBoxTexture.Name = "groupBoxTexture";
            groupBoxTexture.Padding = new System.Windows.Forms.Padding(4);
            groupBoxTexture.Size = new System.Drawing.Size(250, 83);
            groupBoxTexture.TabIndex = 16;
            groupBoxTexture.TabStop = false;
            groupBoxTexture.Text = "Textures:";

            // labelHdri
            labelHdri.AutoSize = true;
            labelHdri.Location = new System.Drawing.Point(10, 20);
            labelHdri.Name = "labelHdri";
            labelHdri.Size = new System.Drawing.Size(87, 13);
            labelHdri.TabIndex = 8;
            labelHdri.Text = "HDRI map class:";
            labelHdri.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // comboBoxHdriMapClass
            comboBoxHdriMapClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxHdriMapClass.Location = new System.Drawing.Point(10, 45);
            comboBoxHdriMapClass.Margin = new System.Windows.Forms.Padding(0);
            comboBoxHdriMapClass.Name = "comboBoxHdriMapClass";
            comboBoxHdriMapClass.Size = new System.Drawing.Size(231, 21);
            comboBoxHdriMapClass.TabIndex = 0;
            comboBoxHdriMapClass.TabStop = false;

            // groupBoxMergeAdvanced
            groupBoxMergeAdvanced.Controls.Add(checkBoxMergeInstance);
            groupBoxMergeAdvanced.Controls.Add(checkBoxMergeActiveLayer);
            groupBoxMergeAdvanced.Controls.Add(checkBoxMergeFixTransformation);
            groupBoxMergeAdvanced.Controls.Add(checkBoxMergeExcludEmptyGeometry);
            groupBoxMergeAdvanced.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxMergeAdvanced.Location = new System.Drawing.Point(322, 26);
            groupBoxMergeAdvanced.Name = "groupBoxMergeAdvanced";
            groupBoxMergeAdvanced.Padding = new System.Windows.Forms.Padding(4);
            groupBoxMergeAdvanced.Size = new System.Drawing.Size(246, 105);
            groupBoxMergeAdvanced.TabIndex = 15;
            groupBoxMergeAdvanced.TabStop = false;
            groupBoxMergeAdvanced.Text = "3D Models:";

            // checkBoxMergeInstance
            checkBoxMergeInstance.AutoSize = true;
            checkBoxMergeInstance.Location = new System.Drawing.Point(9, 79);
            checkBoxMergeInstance.Name = "checkBoxMergeInstance";
            checkBoxMergeInstance.Size = new System.Drawing.Size(134, 18);
            checkBoxMergeInstance.TabIndex = 7;
            checkBoxMergeInstance.Text = "Reuse merged models";

            // checkBoxMergeActiveLayer
            checkBoxMergeActiveLayer.AutoSize = true;
            checkBoxMergeActiveLayer.Location = new System.Drawing.Point(9, 59);
            checkBoxMergeActiveLayer.Name = "checkBoxMergeActiveLayer";
            checkBoxMergeActiveLayer.Size = new System.Drawing.Size(125, 18);
            checkBoxMergeActiveLayer.TabIndex = 7;
            checkBoxMergeActiveLayer.Text = "Merge to active layer";

            // checkBoxMergeFixTransformation
            checkBoxMergeFixTransformation.AutoSize = true;
            checkBoxMergeFixTransformation.Location = new System.Drawing.Point(9, 39);
            checkBoxMergeFixTransformation.Name = "checkBoxMergeFixTransformation";
            checkBoxMergeFixTransformation.Size = new System.Drawing.Size(144, 18);
            checkBoxMergeFixTransformation.TabIndex = 7;
            checkBoxMergeFixTransformation.Text = "Fix object transformation";

            // checkBoxMergeExcludEmptyGeometry
            checkBoxMergeExcludEmptyGeometry.AutoSize = true;
            checkBoxMergeExcludEmptyGeometry.Location = new System.Drawing.Point(9, 19);
            checkBoxMergeExcludEmptyGeometry.Name = "checkBoxMergeExcludEmptyGeometry";
            checkBoxMergeExcludEmptyGeometry.Size = new System.Drawing.Size(126, 18);
            checkBoxMergeExcludEmptyGeometry.TabIndex = 6;
            checkBoxMergeExcludEmptyGeometry.Text = "Skip empty geometry";

            // groupBoxMergeRelink
            groupBoxMergeRelink.Controls.Add(checkBoxRelinkMissingMaterials);
            groupBoxMergeRelink.Controls.Add(checkBoxRelinkMissingModels);
            groupBoxMergeRelink.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxMergeRelink.Location = new System.Drawing.Point(322, 273);
            groupBoxMergeRelink.Name = "groupBoxMergeRelink";
            groupBoxMergeRelink.Padding = new System.Windows.Forms.Padding(4);
            groupBoxMergeRelink.Size = new System.Drawing.Size(246, 82);
            groupBoxMergeRelink.TabIndex = 14;
            groupBoxMergeRelink.TabStop = false;
            groupBoxMergeRelink.Text = "Missing Assets after merge:";

            // checkBoxRelinkMissingMaterials
            checkBoxRelinkMissingMaterials.AutoSize = true;
            checkBoxRelinkMissingMaterials.Location = new System.Drawing.Point(10, 41);
            checkBoxRelinkMissingMaterials.Name = "checkBoxRelinkMissingMaterials";
            checkBoxRelinkMissingMaterials.Size = new System.Drawing.Size(144, 18);
            checkBoxRelinkMissingMaterials.TabIndex = 7;
            checkBoxRelinkMissingMaterials.Text = "Auto-Relink for Materials";

            // checkBoxRelinkMissingModels
            checkBoxRelinkMissingModels.AutoSize = true;
            checkBoxRelinkMissingModels.Location = new System.Drawing.Point(10, 20);
            checkBoxRelinkMissingModels.Name = "checkBoxRelinkMissingModels";
            checkBoxRelinkMissingModels.Size = new System.Drawing.Size(135, 18);
            checkBoxRelinkMissingModels.TabIndex = 6;
            checkBoxRelinkMissingModels.Text = "Auto-Relink for Models";

            // groupBoxMerge
            groupBoxMerge.Controls.Add(chkHideFormAfterMerge);
            groupBoxMerge.Controls.Add(chkUsePlacePaintDialog);
            groupBoxMerge.Controls.Add(comboBoxDropMenu);
            groupBoxMerge.Controls.Add(labelDropMenu);
            groupBoxMerge.Location = new System.Drawing.Point(12, 26);
            groupBoxMerge.Name = "groupBoxMerge";
            groupBoxMerge.Padding = new System.Windows.Forms.Padding(10, 6, 8, 3);
            groupBoxMerge.Size = new System.Drawing.Size(304, 105);
            groupBoxMerge.TabIndex = 8;
            groupBoxMerge.TabStop = false;
            groupBoxMerge.Text = "Drop into viewport:";

            // chkHideFormAfterMerge
            chkHideFormAfterMerge.AutoSize = true;
            chkHideFormAfterMerge.Dock = System.Windows.Forms.DockStyle.Top;
            chkHideFormAfterMerge.Location = new System.Drawing.Point(10, 80);
            chkHideFormAfterMerge.Name = "chkHideFormAfterMerge";
            chkHideFormAfterMerge.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            chkHideFormAfterMerge.Size = new System.Drawing.Size(286, 21);
            chkHideFormAfterMerge.TabIndex = 3;
            chkHideFormAfterMerge.Text = "Hide \"Project Manager\" after merging";

            // chkUsePlacePaintDialog
            chkUsePlacePaintDialog.AutoSize = true;
            chkUsePlacePaintDialog.Checked = true;
            chkUsePlacePaintDialog.Dock = System.Windows.Forms.DockStyle.Top;
            chkUsePlacePaintDialog.Location = new System.Drawing.Point(10, 59);
            chkUsePlacePaintDialog.Name = "chkUsePlacePaintDialog";
            chkUsePlacePaintDialog.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            chkUsePlacePaintDialog.Size = new System.Drawing.Size(286, 21);
            chkUsePlacePaintDialog.TabIndex = 2;
            chkUsePlacePaintDialog.UseMnemonic = false;
            chkUsePlacePaintDialog.Text = "Use Place&Paint dialog";

            // comboBoxDropMenu
            comboBoxDropMenu.Dock = System.Windows.Forms.DockStyle.Top;
            comboBoxDropMenu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxDropMenu.Location = new System.Drawing.Point(10, 38);
            comboBoxDropMenu.Margin = new System.Windows.Forms.Padding(0);
            comboBoxDropMenu.Name = "comboBoxDropMenu";
            comboBoxDropMenu.Size = new System.Drawing.Size(286, 21);
            comboBoxDropMenu.TabIndex = 10;
            comboBoxDropMenu.TabStop = false;

            // labelDropMenu
            labelDropMenu.AutoSize = true;
            labelDropMenu.Dock = System.Windows.Forms.DockStyle.Top;
            labelDropMenu.Location = new System.Drawing.Point(10, 19);
            labelDropMenu.Name = "labelDropMenu";
            labelDropMenu.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            labelDropMenu.Size = new System.Drawing.Size(286, 19);
            labelDropMenu.TabIndex = 11;
            labelDropMenu.Text = "Menu on drop into viewport";

            // groupBoxExtractArchive
            groupBoxExtractArchive.Controls.Add(label5);
            groupBoxExtractArchive.Controls.Add(comboBoxExtractOverwrite);
            groupBoxExtractArchive.Controls.Add(comboBoxExtractArchivePath);
            groupBoxExtractArchive.Controls.Add(label9);
            groupBoxExtractArchive.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxExtractArchive.Location = new System.Drawing.Point(322, 144);
            groupBoxExtractArchive.Name = "groupBoxExtractArchive";
            groupBoxExtractArchive.Padding = new System.Windows.Forms.Padding(10, 6, 10, 8);
            groupBoxExtractArchive.Size = new System.Drawing.Size(246, 115);
            groupBoxExtractArchive.TabIndex = 6;
            groupBoxExtractArchive.TabStop = false;
            groupBoxExtractArchive.Text = "Merge from Archive:";

            // label5
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(13, 70);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(54, 13);
            label5.TabIndex = 6;
            label5.Text = "On Exists:";

            // comboBoxExtractOverwrite
            comboBoxExtractOverwrite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxExtractOverwrite.Location = new System.Drawing.Point(78, 67);
            comboBoxExtractOverwrite.Margin = new System.Windows.Forms.Padding(0);
            comboBoxExtractOverwrite.Name = "comboBoxExtractOverwrite";
            comboBoxExtractOverwrite.Size = new System.Drawing.Size(158, 21);
            comboBoxExtractOverwrite.TabIndex = 4;
            comboBoxExtractOverwrite.TabStop = false;

            // comboBoxExtractArchivePath
            comboBoxExtractArchivePath.Dock = System.Windows.Forms.DockStyle.Top;
            comboBoxExtractArchivePath.Location = new System.Drawing.Point(10, 34);
            comboBoxExtractArchivePath.Margin = new System.Windows.Forms.Padding(0);
            comboBoxExtractArchivePath.Name = "comboBoxExtractArchivePath";
            comboBoxExtractArchivePath.Size = new System.Drawing.Size(226, 21);
            comboBoxExtractArchivePath.TabIndex = 0;
            comboBoxExtractArchivePath.TabStop = false;

            // label9
            label9.AutoSize = true;
            label9.Dock = System.Windows.Forms.DockStyle.Top;
            label9.Location = new System.Drawing.Point(10, 19);
            label9.Name = "label9";
            label9.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            label9.Size = new System.Drawing.Size(226, 15);
            label9.TabIndex = 2;
            label9.Text = "Path to Extract:";

            // groupBoxOpenScene
            groupBoxOpenScene.AutoSize = true;
            groupBoxOpenScene.Controls.Add(rbOpenInNew);
            groupBoxOpenScene.Controls.Add(rbOpenInCurrent);
            groupBoxOpenScene.Controls.Add(rbDisplayDialog);
            groupBoxOpenScene.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxOpenScene.Location = new System.Drawing.Point(12, 273);
            groupBoxOpenScene.Name = "groupBoxOpenScene";
            groupBoxOpenScene.Padding = new System.Windows.Forms.Padding(10, 6, 3, 3);
            groupBoxOpenScene.Size = new System.Drawing.Size(304, 82);
            groupBoxOpenScene.TabIndex = 4;
            groupBoxOpenScene.TabStop = false;
            groupBoxOpenScene.Text = "Opening the 3ds Max scene:";

            // rbOpenInNew
            rbOpenInNew.AutoSize = true;
            rbOpenInNew.Dock = System.Windows.Forms.DockStyle.Top;
            rbOpenInNew.Location = new System.Drawing.Point(10, 55);
            rbOpenInNew.Name = "rbOpenInNew";
            rbOpenInNew.Size = new System.Drawing.Size(291, 18);
            rbOpenInNew.TabIndex = 6;
            rbOpenInNew.TabStop = true;
            rbOpenInNew.Tag = 2;
            rbOpenInNew.Text = "Open in new instance of application";

            // rbOpenInCurrent
            rbOpenInCurrent.AutoSize = true;
            rbOpenInCurrent.Dock = System.Windows.Forms.DockStyle.Top;
            rbOpenInCurrent.Location = new System.Drawing.Point(10, 37);
            rbOpenInCurrent.Name = "rbOpenInCurrent";
            rbOpenInCurrent.Size = new System.Drawing.Size(291, 18);
            rbOpenInCurrent.TabIndex = 5;
            rbOpenInCurrent.TabStop = true;
            rbOpenInCurrent.Tag = 1;
            rbOpenInCurrent.Text = "Open in current instance of application";

            // rbDisplayDialog
            rbDisplayDialog.AutoSize = true;
            rbDisplayDialog.Dock = System.Windows.Forms.DockStyle.Top;
            rbDisplayDialog.Location = new System.Drawing.Point(10, 19);
            rbDisplayDialog.Name = "rbDisplayDialog";
            rbDisplayDialog.Size = new System.Drawing.Size(291, 18);
            rbDisplayDialog.TabIndex = 4;
            rbDisplayDialog.TabStop = true;
            rbDisplayDialog.Tag = 0;
            rbDisplayDialog.Text = "Display dialog";

            // groupBoxProxyMerge
            groupBoxProxyMerge.Controls.Add(labelProxyPreview);
            groupBoxProxyMerge.Controls.Add(labelProxyPath);
            groupBoxProxyMerge.Controls.Add(comboBoxProxyPath);
            groupBoxProxyMerge.Controls.Add(comboBoxProxyRenderer);
            groupBoxProxyMerge.Controls.Add(labelProxyDetails);
            groupBoxProxyMerge.Controls.Add(numericUpDownProxyFaces);
            groupBoxProxyMerge.Controls.Add(comboBoxProxyPreview);
            groupBoxProxyMerge.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxProxyMerge.Location = new System.Drawing.Point(12, 144);
            groupBoxProxyMerge.Name = "groupBoxProxyMerge";
            groupBoxProxyMerge.Padding = new System.Windows.Forms.Padding(10, 2, 10, 8);
            groupBoxProxyMerge.Size = new System.Drawing.Size(304, 115);
            groupBoxProxyMerge.TabIndex = 2;
            groupBoxProxyMerge.TabStop = false;
            groupBoxProxyMerge.Text = "Proxy Merge: ";

            // labelProxyPreview
            labelProxyPreview.AutoSize = true;
            labelProxyPreview.Location = new System.Drawing.Point(9, 49);
            labelProxyPreview.Name = "labelProxyPreview";
            labelProxyPreview.Size = new System.Drawing.Size(48, 13);
            labelProxyPreview.TabIndex = 5;
            labelProxyPreview.Text = "Preview:";

            // labelProxyPath
            labelProxyPath.AutoSize = true;
            labelProxyPath.Location = new System.Drawing.Point(9, 77);
            labelProxyPath.Name = "labelProxyPath";
            labelProxyPath.Size = new System.Drawing.Size(73, 13);
            labelProxyPath.TabIndex = 2;
            labelProxyPath.Text = "Path to Proxy:";

            // comboBoxProxyPath
            comboBoxProxyPath.Location = new System.Drawing.Point(89, 73);
            comboBoxProxyPath.Margin = new System.Windows.Forms.Padding(0);
            comboBoxProxyPath.Name = "comboBoxProxyPath";
            comboBoxProxyPath.Size = new System.Drawing.Size(207, 21);
            comboBoxProxyPath.TabIndex = 0;
            comboBoxProxyPath.TabStop = false;

            // comboBoxProxyRenderer
            comboBoxProxyRenderer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxProxyRenderer.Location = new System.Drawing.Point(89, 17);
            comboBoxProxyRenderer.Margin = new System.Windows.Forms.Padding(0);
            comboBoxProxyRenderer.Name = "comboBoxProxyRenderer";
            comboBoxProxyRenderer.Size = new System.Drawing.Size(207, 21);
            comboBoxProxyRenderer.TabIndex = 3;
            comboBoxProxyRenderer.TabStop = false;

            // labelProxyDetails
            labelProxyDetails.AutoSize = true;
            labelProxyDetails.Location = new System.Drawing.Point(9, 21);
            labelProxyDetails.Name = "labelProxyDetails";
            labelProxyDetails.Size = new System.Drawing.Size(54, 13);
            labelProxyDetails.TabIndex = 2;
            labelProxyDetails.Text = "Renderer:";

            // numericUpDownProxyFaces
            numericUpDownProxyFaces.Increment = new decimal(new int[] { 500, 0, 0, 0 });
            numericUpDownProxyFaces.Location = new System.Drawing.Point(230, 45);
            numericUpDownProxyFaces.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            numericUpDownProxyFaces.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            numericUpDownProxyFaces.Name = "numericUpDownProxyFaces";
            numericUpDownProxyFaces.Size = new System.Drawing.Size(66, 20);
            numericUpDownProxyFaces.TabIndex = 1;
            numericUpDownProxyFaces.ThousandsSeparator = true;
            numericUpDownProxyFaces.Value = new decimal(new int[] { 10000, 0, 0, 0 });

            // comboBoxProxyPreview
            comboBoxProxyPreview.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxProxyPreview.Location = new System.Drawing.Point(89, 45);
            comboBoxProxyPreview.Margin = new System.Windows.Forms.Padding(0);
            comboBoxProxyPreview.Name = "comboBoxProxyPreview";
            comboBoxProxyPreview.Size = new System.Drawing.Size(135, 21);
            comboBoxProxyPreview.TabIndex = 3;
            comboBoxProxyPreview.TabStop = false;

            // tabAssetFiles
            tabAssetFiles.Controls.Add(groupRelinkCollect);
            tabAssetFiles.Cursor = System.Windows.Forms.Cursors.Default;
            tabAssetFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            tabAssetFiles.Location = new System.Drawing.Point(0, 27);
            tabAssetFiles.Name = "tabAssetFiles";
            tabAssetFiles.Padding = new System.Windows.Forms.Padding(3);
            tabAssetFiles.Size = new System.Drawing.Size(842, 371);
            tabAssetFiles.TabIndex = 0;
            tabAssetFiles.Text = "Asset Tracking";

            // groupRelinkCollect
            groupRelinkCollect.AutoSize = true;
            groupRelinkCollect.Controls.Add(groupBoxRelinkMiscellaneous);
            groupRelinkCollect.Controls.Add(groupBox4);
            groupRelinkCollect.Controls.Add(groupBox3);
            groupRelinkCollect.Controls.Add(groupBoxDuplicate);
            groupRelinkCollect.Dock = System.Windows.Forms.DockStyle.Fill;
            groupRelinkCollect.ForeColor = System.Drawing.SystemColors.ControlText;
            groupRelinkCollect.Location = new System.Drawing.Point(3, 3);
            groupRelinkCollect.Name = "groupRelinkCollect";
            groupRelinkCollect.Padding = new System.Windows.Forms.Padding(4);
            groupRelinkCollect.Size = new System.Drawing.Size(836, 365);
            groupRelinkCollect.TabIndex = 0;
            groupRelinkCollect.TabStop = false;
            groupRelinkCollect.Text = "Relink&&Collect";

            // groupBoxRelinkMiscellaneous
            groupBoxRelinkMiscellaneous.Controls.Add(groupBoxAssetsCache);
            groupBoxRelinkMiscellaneous.Controls.Add(chkBitmapProxyMgr);
            groupBoxRelinkMiscellaneous.Controls.Add(chkMakeLog);
            groupBoxRelinkMiscellaneous.Controls.Add(chkRefreshStart);
            groupBoxRelinkMiscellaneous.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxRelinkMiscellaneous.Location = new System.Drawing.Point(8, 175);
            groupBoxRelinkMiscellaneous.Name = "groupBoxRelinkMiscellaneous";
            groupBoxRelinkMiscellaneous.Padding = new System.Windows.Forms.Padding(4);
            groupBoxRelinkMiscellaneous.Size = new System.Drawing.Size(363, 121);
            groupBoxRelinkMiscellaneous.TabIndex = 6;
            groupBoxRelinkMiscellaneous.TabStop = false;
            groupBoxRelinkMiscellaneous.Text = "Miscellaneous:";

            // groupBoxAssetsCache
            groupBoxAssetsCache.Controls.Add(labelUseForRelink);
            groupBoxAssetsCache.Controls.Add(checkBoxUseForRelink);
            groupBoxAssetsCache.Location = new System.Drawing.Point(6, 70);
            groupBoxAssetsCache.Margin = new System.Windows.Forms.Padding(3, 14, 3, 3);
            groupBoxAssetsCache.Name = "groupBoxAssetsCache";
            groupBoxAssetsCache.Size = new System.Drawing.Size(217, 44);
            groupBoxAssetsCache.TabIndex = 17;
            groupBoxAssetsCache.TabStop = false;
            groupBoxAssetsCache.Text = "Missing Assets Lookup:";
            groupBoxAssetsCache.Visible = false;

            // labelUseForRelink
            labelUseForRelink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            labelUseForRelink.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            labelUseForRelink.Location = new System.Drawing.Point(190, 19);
            labelUseForRelink.Name = "labelUseForRelink";
            labelUseForRelink.Size = new System.Drawing.Size(18, 18);
            labelUseForRelink.TabIndex = 20;
            labelUseForRelink.Text = "?";
            labelUseForRelink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // checkBoxUseForRelink
            checkBoxUseForRelink.AutoSize = true;
            checkBoxUseForRelink.Checked = true;
            checkBoxUseForRelink.CheckState = System.Windows.Forms.CheckState.Checked;
            checkBoxUseForRelink.Location = new System.Drawing.Point(6, 19);
            checkBoxUseForRelink.Name = "checkBoxUseForRelink";
            checkBoxUseForRelink.Size = new System.Drawing.Size(119, 18);
            checkBoxUseForRelink.TabIndex = 19;
            checkBoxUseForRelink.Text = "Search in Database";
            checkBoxUseForRelink.UseVisualStyleBackColor = true;

            // chkBitmapProxyMgr
            chkBitmapProxyMgr.AutoSize = true;
            chkBitmapProxyMgr.Location = new System.Drawing.Point(6, 39);
            chkBitmapProxyMgr.Name = "chkBitmapProxyMgr";
            chkBitmapProxyMgr.Size = new System.Drawing.Size(225, 18);
            chkBitmapProxyMgr.TabIndex = 6;
            chkBitmapProxyMgr.Text = "Disable Bitmap Proxies (Recommended)";

            // chkMakeLog
            chkMakeLog.AutoSize = true;
            chkMakeLog.Location = new System.Drawing.Point(6, 19);
            chkMakeLog.Name = "chkMakeLog";
            chkMakeLog.Size = new System.Drawing.Size(66, 18);
            chkMakeLog.TabIndex = 5;
            chkMakeLog.Text = "Make log";

            // chkRefreshStart
            chkRefreshStart.AutoSize = true;
            chkRefreshStart.Location = new System.Drawing.Point(82, 19);
            chkRefreshStart.Name = "chkRefreshStart";
            chkRefreshStart.Size = new System.Drawing.Size(99, 18);
            chkRefreshStart.TabIndex = 4;
            chkRefreshStart.Text = "Refresh at Start";

            // groupBox4
            groupBox4.Controls.Add(textBoxBackupPath);
            groupBox4.Controls.Add(BackupDelete);
            groupBox4.Controls.Add(label8);
            groupBox4.Controls.Add(panel2);
            groupBox4.Controls.Add(BackupExplore);
            groupBox4.Controls.Add(chkIncrementalBackup);
            groupBox4.Controls.Add(chkUseBackUp);
            groupBox4.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBox4.Location = new System.Drawing.Point(377, 55);
            groupBox4.Name = "groupBox4";
            groupBox4.Padding = new System.Windows.Forms.Padding(4);
            groupBox4.Size = new System.Drawing.Size(238, 165);
            groupBox4.TabIndex = 2;
            groupBox4.TabStop = false;
            groupBox4.Text = "Backup Before Relink:";

            // textBoxBackupPath
            textBoxBackupPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxBackupPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            textBoxBackupPath.Location = new System.Drawing.Point(4, 110);
            textBoxBackupPath.Name = "textBoxBackupPath";
            textBoxBackupPath.Placeholder = "";
            textBoxBackupPath.Size = new System.Drawing.Size(227, 20);
            textBoxBackupPath.TabIndex = 13;

            // BackupDelete
            BackupDelete.Location = new System.Drawing.Point(135, 136);
            BackupDelete.Name = "BackupDelete";
            BackupDelete.Size = new System.Drawing.Size(96, 22);
            BackupDelete.TabIndex = 9;
            BackupDelete.Text = "Clear";

            // label8
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(1, 94);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(83, 13);
            label8.TabIndex = 12;
            label8.Text = "Path to backup:";
            label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // panel2
            panel2.Controls.Add(numBackupFiles);
            panel2.Controls.Add(label1);
            panel2.Controls.Add(label7);
            panel2.Location = new System.Drawing.Point(4, 64);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(227, 22);
            panel2.TabIndex = 10;

            // numBackupFiles
            numBackupFiles.Location = new System.Drawing.Point(62, 1);
            numBackupFiles.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            numBackupFiles.Name = "numBackupFiles";
            numBackupFiles.Size = new System.Drawing.Size(55, 20);
            numBackupFiles.TabIndex = 8;
            numBackupFiles.ThousandsSeparator = true;
            numBackupFiles.Value = new decimal(new int[] { 50, 0, 0, 0 });

            // label1
            label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(128, 5);
            label1.Name = "label1";
            label1.Padding = new System.Windows.Forms.Padding(4, 0, 2, 0);
            label1.Size = new System.Drawing.Size(54, 13);
            label1.TabIndex = 9;
            label1.Text = "backups";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // label7
            label7.AutoSize = true;
            label7.Dock = System.Windows.Forms.DockStyle.Left;
            label7.Location = new System.Drawing.Point(0, 0);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(35, 22);
            label7.TabIndex = 10;
            label7.Text = "Store:";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // BackupExplore
            BackupExplore.Location = new System.Drawing.Point(7, 136);
            BackupExplore.Name = "BackupExplore";
            BackupExplore.Size = new System.Drawing.Size(91, 22);
            BackupExplore.TabIndex = 8;
            BackupExplore.Text = "Explore";

            // chkIncrementalBackup
            chkIncrementalBackup.AutoSize = true;
            chkIncrementalBackup.Location = new System.Drawing.Point(16, 39);
            chkIncrementalBackup.Name = "chkIncrementalBackup";
            chkIncrementalBackup.Size = new System.Drawing.Size(79, 18);
            chkIncrementalBackup.TabIndex = 2;
            chkIncrementalBackup.Text = "Incremental";

            // chkUseBackUp
            chkUseBackUp.AutoSize = true;
            chkUseBackUp.Location = new System.Drawing.Point(8, 19);
            chkUseBackUp.Name = "chkUseBackUp";
            chkUseBackUp.Size = new System.Drawing.Size(80, 18);
            chkUseBackUp.TabIndex = 1;
            chkUseBackUp.Text = "Use backup";
            chkUseBackUp.CheckedChanged += chkUseBackUp_CheckedChanged;

            // groupBox3
            groupBox3.Controls.Add(MaterialClear);
            groupBox3.Controls.Add(chkRemoveMaterials_inxRef);
            groupBox3.Controls.Add(chkRemoveMaterials);
            groupBox3.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBox3.Location = new System.Drawing.Point(621, 55);
            groupBox3.Name = "groupBox3";
            groupBox3.Padding = new System.Windows.Forms.Padding(4);
            groupBox3.Size = new System.Drawing.Size(208, 114);
            groupBox3.TabIndex = 1;
            groupBox3.TabStop = false;
            groupBox3.Text = "Material Editor:";

            // MaterialClear
            MaterialClear.Location = new System.Drawing.Point(7, 65);
            MaterialClear.Name = "MaterialClear";
            MaterialClear.Size = new System.Drawing.Size(194, 44);
            MaterialClear.TabIndex = 2;
            MaterialClear.Text = "Clear Unused Materials Now";

            // chkRemoveMaterials_inxRef
            chkRemoveMaterials_inxRef.AutoSize = true;
            chkRemoveMaterials_inxRef.Location = new System.Drawing.Point(23, 39);
            chkRemoveMaterials_inxRef.Name = "chkRemoveMaterials_inxRef";
            chkRemoveMaterials_inxRef.Size = new System.Drawing.Size(67, 18);
            chkRemoveMaterials_inxRef.TabIndex = 1;
            chkRemoveMaterials_inxRef.Text = "xRef only";

            // chkRemoveMaterials
            chkRemoveMaterials.AutoSize = true;
            chkRemoveMaterials.Location = new System.Drawing.Point(8, 19);
            chkRemoveMaterials.Name = "chkRemoveMaterials";
            chkRemoveMaterials.Size = new System.Drawing.Size(138, 18);
            chkRemoveMaterials.TabIndex = 0;
            chkRemoveMaterials.Text = "Clear Unused Materials";
            chkRemoveMaterials.CheckedChanged += chkRemoveMaterials_CheckedChanged;

            // groupBoxDuplicate
            groupBoxDuplicate.AutoSize = true;
            groupBoxDuplicate.Controls.Add(rbtnKeepOldPath);
            groupBoxDuplicate.Controls.Add(rbtnSetNewPath);
            groupBoxDuplicate.Controls.Add(rbtnCopyRename);
            groupBoxDuplicate.Controls.Add(rbtnDialog);
            groupBoxDuplicate.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxDuplicate.Location = new System.Drawing.Point(8, 55);
            groupBoxDuplicate.Name = "groupBoxDuplicate";
            groupBoxDuplicate.Padding = new System.Windows.Forms.Padding(4);
            groupBoxDuplicate.Size = new System.Drawing.Size(363, 114);
            groupBoxDuplicate.TabIndex = 0;
            groupBoxDuplicate.TabStop = false;
            groupBoxDuplicate.Text = "Collect when target file exists:";

            // rbtnKeepOldPath
            rbtnKeepOldPath.AutoSize = true;
            rbtnKeepOldPath.Location = new System.Drawing.Point(7, 17);
            rbtnKeepOldPath.Name = "rbtnKeepOldPath";
            rbtnKeepOldPath.Size = new System.Drawing.Size(211, 18);
            rbtnKeepOldPath.TabIndex = 0;
            rbtnKeepOldPath.TabStop = true;
            rbtnKeepOldPath.Tag = Prinotix.Settings.DuplicateFileCollect.KeepExisting;
            rbtnKeepOldPath.Text = "Keep old path (not copy-keep old link)";

            // rbtnSetNewPath
            rbtnSetNewPath.AutoSize = true;
            rbtnSetNewPath.Location = new System.Drawing.Point(7, 36);
            rbtnSetNewPath.MaximumSize = new System.Drawing.Size(227, 18);
            rbtnSetNewPath.MinimumSize = new System.Drawing.Size(0, 18);
            rbtnSetNewPath.Name = "rbtnSetNewPath";
            rbtnSetNewPath.Size = new System.Drawing.Size(216, 18);
            rbtnSetNewPath.TabIndex = 1;
            rbtnSetNewPath.TabStop = true;
            rbtnSetNewPath.Tag = Prinotix.Settings.DuplicateFileCollect.Rename;
            rbtnSetNewPath.Text = "Set new path (not copy-relink to target)";

            // rbtnCopyRename
            rbtnCopyRename.AutoSize = true;
            rbtnCopyRename.Location = new System.Drawing.Point(7, 55);
            rbtnCopyRename.Name = "rbtnCopyRename";
            rbtnCopyRename.Size = new System.Drawing.Size(111, 18);
            rbtnCopyRename.TabIndex = 2;
            rbtnCopyRename.TabStop = true;
            rbtnCopyRename.Tag = Prinotix.Settings.DuplicateFileCollect.CopyRename;
            rbtnCopyRename.Text = "Copy and rename";

            // rbtnDialog
            rbtnDialog.AutoSize = true;
            rbtnDialog.Location = new System.Drawing.Point(7, 74);
            rbtnDialog.Name = "rbtnDialog";
            rbtnDialog.Size = new System.Drawing.Size(216, 18);
            rbtnDialog.TabIndex = 3;
            rbtnDialog.TabStop = true;
            rbtnDialog.Tag = Prinotix.Settings.DuplicateFileCollect.Dialog;
            rbtnDialog.Text = "Display dialog (ask the user each time)";

            // tabMisc
            tabMisc.Controls.Add(groupBoxMiscellaneous);
            tabMisc.Controls.Add(groupBoxInteractiveRendering);
            tabMisc.Controls.Add(groupBox7);
            tabMisc.Controls.Add(panelMiskBottom);
            tabMisc.Cursor = System.Windows.Forms.Cursors.Default;
            tabMisc.Dock = System.Windows.Forms.DockStyle.Fill;
            tabMisc.Location = new System.Drawing.Point(0, 27);
            tabMisc.Name = "tabMisc";
            tabMisc.Padding = new System.Windows.Forms.Padding(4);
            tabMisc.Size = new System.Drawing.Size(842, 371);
            tabMisc.TabIndex = 2;
            tabMisc.Text = "General";

            // groupBoxMiscellaneous
            groupBoxMiscellaneous.Controls.Add(checkBoxRestoreExpandedDirectories);
            groupBoxMiscellaneous.Controls.Add(checkBoxRestoreLastFolder);
            groupBoxMiscellaneous.Controls.Add(checkBoxShowListViewToolTips);
            groupBoxMiscellaneous.Controls.Add(comboBoxDragDropDirectory);
            groupBoxMiscellaneous.Controls.Add(labelDragDropDirectory);
            groupBoxMiscellaneous.Controls.Add(checkBoxDisableDeleteFromMenu);
            groupBoxMiscellaneous.Controls.Add(checkBoxDragDropApplyToCategories);
            groupBoxMiscellaneous.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxMiscellaneous.Location = new System.Drawing.Point(5, 16);
            groupBoxMiscellaneous.Name = "groupBoxMiscellaneous";
            groupBoxMiscellaneous.Padding = new System.Windows.Forms.Padding(10, 6, 8, 3);
            groupBoxMiscellaneous.Size = new System.Drawing.Size(333, 173);
            groupBoxMiscellaneous.TabIndex = 9;
            groupBoxMiscellaneous.TabStop = false;
            groupBoxMiscellaneous.Text = "Interface:";

            // checkBoxRestoreExpandedDirectories
            checkBoxRestoreExpandedDirectories.AutoSize = true;
            checkBoxRestoreExpandedDirectories.Location = new System.Drawing.Point(7, 96);
            checkBoxRestoreExpandedDirectories.Name = "checkBoxRestoreExpandedDirectories";
            checkBoxRestoreExpandedDirectories.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            checkBoxRestoreExpandedDirectories.Size = new System.Drawing.Size(229, 21);
            checkBoxRestoreExpandedDirectories.TabIndex = 9;
            checkBoxRestoreExpandedDirectories.Text = "Keep folders expanded between sessions";
            _toolTip1.SetToolTip(checkBoxRestoreExpandedDirectories, "Restores expanded branches in the folder and category trees");

            // checkBoxRestoreLastFolder
            checkBoxRestoreLastFolder.AutoSize = true;
            checkBoxRestoreLastFolder.Location = new System.Drawing.Point(7, 70);
            checkBoxRestoreLastFolder.Name = "checkBoxRestoreLastFolder";
            checkBoxRestoreLastFolder.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            checkBoxRestoreLastFolder.Size = new System.Drawing.Size(165, 21);
            checkBoxRestoreLastFolder.TabIndex = 8;
            checkBoxRestoreLastFolder.Text = "Reopen last folder on startup";
            _toolTip1.SetToolTip(checkBoxRestoreLastFolder, "Opens the folder you were in when you closed the plugin.");

            // checkBoxShowListViewToolTips
            checkBoxShowListViewToolTips.AutoSize = true;
            checkBoxShowListViewToolTips.Location = new System.Drawing.Point(7, 22);
            checkBoxShowListViewToolTips.Name = "checkBoxShowListViewToolTips";
            checkBoxShowListViewToolTips.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxShowListViewToolTips.Size = new System.Drawing.Size(133, 19);
            checkBoxShowListViewToolTips.TabIndex = 5;
            checkBoxShowListViewToolTips.Text = "Show tooltips on items";
            _toolTip1.SetToolTip(checkBoxShowListViewToolTips, "Shows file info when you hover over an item");

            // comboBoxDragDropDirectory
            comboBoxDragDropDirectory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxDragDropDirectory.Location = new System.Drawing.Point(172, 121);
            comboBoxDragDropDirectory.Margin = new System.Windows.Forms.Padding(0);
            comboBoxDragDropDirectory.Name = "comboBoxDragDropDirectory";
            comboBoxDragDropDirectory.Size = new System.Drawing.Size(153, 21);
            comboBoxDragDropDirectory.TabIndex = 6;
            comboBoxDragDropDirectory.TabStop = false;

            // labelDragDropDirectory
            labelDragDropDirectory.AutoSize = true;
            labelDragDropDirectory.Location = new System.Drawing.Point(7, 122);
            labelDragDropDirectory.Name = "labelDragDropDirectory";
            labelDragDropDirectory.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            labelDragDropDirectory.Size = new System.Drawing.Size(145, 19);
            labelDragDropDirectory.TabIndex = 7;
            labelDragDropDirectory.Text = "When dropping onto a folder:";
            _toolTip1.SetToolTip(labelDragDropDirectory, "Applies to folders and files dragged onto a folder in the tree");

            // checkBoxDisableDeleteFromMenu
            checkBoxDisableDeleteFromMenu.AutoSize = true;
            checkBoxDisableDeleteFromMenu.Location = new System.Drawing.Point(7, 46);
            checkBoxDisableDeleteFromMenu.Name = "checkBoxDisableDeleteFromMenu";
            checkBoxDisableDeleteFromMenu.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxDisableDeleteFromMenu.Size = new System.Drawing.Size(193, 19);
            checkBoxDisableDeleteFromMenu.TabIndex = 3;
            checkBoxDisableDeleteFromMenu.Text = "Hide \"Delete from drive\" command";
            _toolTip1.SetToolTip(checkBoxDisableDeleteFromMenu, "Removes the command from context menus and disables the Delete key for it");

            // checkBoxDragDropApplyToCategories
            checkBoxDragDropApplyToCategories.AutoSize = true;
            checkBoxDragDropApplyToCategories.Location = new System.Drawing.Point(20, 146);
            checkBoxDragDropApplyToCategories.Name = "checkBoxDragDropApplyToCategories";
            checkBoxDragDropApplyToCategories.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxDragDropApplyToCategories.Size = new System.Drawing.Size(121, 19);
            checkBoxDragDropApplyToCategories.TabIndex = 8;
            checkBoxDragDropApplyToCategories.Text = "Apply to categories";
            _toolTip1.SetToolTip(checkBoxDragDropApplyToCategories, "Also applies to items and categories dropped onto a category");

            // groupBoxInteractiveRendering
            groupBoxInteractiveRendering.Controls.Add(comboBoxMaterialPreview);
            groupBoxInteractiveRendering.Controls.Add(labelMaterialPreview);
            groupBoxInteractiveRendering.Controls.Add(checkBoxDisable3dInteractiveRendering);
            groupBoxInteractiveRendering.Controls.Add(groupBoxPauseInteractiveRendering);
            groupBoxInteractiveRendering.Location = new System.Drawing.Point(344, 16);
            groupBoxInteractiveRendering.Name = "groupBoxInteractiveRendering";
            groupBoxInteractiveRendering.Padding = new System.Windows.Forms.Padding(10, 3, 3, 3);
            groupBoxInteractiveRendering.Size = new System.Drawing.Size(284, 168);
            groupBoxInteractiveRendering.TabIndex = 8;
            groupBoxInteractiveRendering.TabStop = false;
            groupBoxInteractiveRendering.Text = "Interactive Rendering:";

            // labelMaterialPreview
            labelMaterialPreview.AutoSize = true;
            labelMaterialPreview.Location = new System.Drawing.Point(13, 42);
            labelMaterialPreview.Name = "labelMaterialPreview";
            labelMaterialPreview.Size = new System.Drawing.Size(97, 13);
            labelMaterialPreview.TabIndex = 5;
            labelMaterialPreview.Text = "Material previews:";

            // comboBoxMaterialPreview
            comboBoxMaterialPreview.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxMaterialPreview.Location = new System.Drawing.Point(13, 58);
            comboBoxMaterialPreview.Margin = new System.Windows.Forms.Padding(0);
            comboBoxMaterialPreview.Name = "comboBoxMaterialPreview";
            comboBoxMaterialPreview.Size = new System.Drawing.Size(260, 21);
            comboBoxMaterialPreview.TabIndex = 6;

            // checkBoxDisable3dInteractiveRendering
            checkBoxDisable3dInteractiveRendering.AutoSize = true;
            checkBoxDisable3dInteractiveRendering.Location = new System.Drawing.Point(13, 21);
            checkBoxDisable3dInteractiveRendering.Name = "checkBoxDisable3dInteractiveRendering";
            checkBoxDisable3dInteractiveRendering.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxDisable3dInteractiveRendering.Size = new System.Drawing.Size(242, 19);
            checkBoxDisable3dInteractiveRendering.TabIndex = 4;
            checkBoxDisable3dInteractiveRendering.Text = "Disable Interactive Rendering for 3D Models";

            // groupBoxPauseInteractiveRendering
            groupBoxPauseInteractiveRendering.Controls.Add(checkBoxPauseInteractiveForIes);
            groupBoxPauseInteractiveRendering.Controls.Add(checkBoxPauseInteractiveForModel);
            groupBoxPauseInteractiveRendering.Controls.Add(checkBoxPauseInteractiveForMaterial);
            groupBoxPauseInteractiveRendering.Location = new System.Drawing.Point(13, 84);
            groupBoxPauseInteractiveRendering.Name = "groupBoxPauseInteractiveRendering";
            groupBoxPauseInteractiveRendering.Padding = new System.Windows.Forms.Padding(10, 3, 3, 3);
            groupBoxPauseInteractiveRendering.Size = new System.Drawing.Size(260, 78);
            groupBoxPauseInteractiveRendering.TabIndex = 5;
            groupBoxPauseInteractiveRendering.TabStop = false;
            groupBoxPauseInteractiveRendering.Text = "Pause Interactive Rendering:";

            // checkBoxPauseInteractiveForIes
            checkBoxPauseInteractiveForIes.AutoSize = true;
            checkBoxPauseInteractiveForIes.Dock = System.Windows.Forms.DockStyle.Top;
            checkBoxPauseInteractiveForIes.Location = new System.Drawing.Point(10, 54);
            checkBoxPauseInteractiveForIes.Name = "checkBoxPauseInteractiveForIes";
            checkBoxPauseInteractiveForIes.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxPauseInteractiveForIes.Size = new System.Drawing.Size(247, 19);
            checkBoxPauseInteractiveForIes.TabIndex = 4;
            checkBoxPauseInteractiveForIes.Text = "On Assign IES";

            // checkBoxPauseInteractiveForModel
            checkBoxPauseInteractiveForModel.AutoSize = true;
            checkBoxPauseInteractiveForModel.Dock = System.Windows.Forms.DockStyle.Top;
            checkBoxPauseInteractiveForModel.Location = new System.Drawing.Point(10, 35);
            checkBoxPauseInteractiveForModel.Name = "checkBoxPauseInteractiveForModel";
            checkBoxPauseInteractiveForModel.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxPauseInteractiveForModel.Size = new System.Drawing.Size(247, 19);
            checkBoxPauseInteractiveForModel.TabIndex = 3;
            checkBoxPauseInteractiveForModel.Text = "On Merge Models";

            // checkBoxPauseInteractiveForMaterial
            checkBoxPauseInteractiveForMaterial.AutoSize = true;
            checkBoxPauseInteractiveForMaterial.Dock = System.Windows.Forms.DockStyle.Top;
            checkBoxPauseInteractiveForMaterial.Location = new System.Drawing.Point(10, 16);
            checkBoxPauseInteractiveForMaterial.Name = "checkBoxPauseInteractiveForMaterial";
            checkBoxPauseInteractiveForMaterial.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            checkBoxPauseInteractiveForMaterial.Size = new System.Drawing.Size(247, 19);
            checkBoxPauseInteractiveForMaterial.TabIndex = 2;
            checkBoxPauseInteractiveForMaterial.Text = "On Assign/Create Material";

            // groupBox7
            groupBox7.Controls.Add(chkAutoCheckUpdates);
            groupBox7.Controls.Add(resetSettingsButton);
            groupBox7.Controls.Add(ConfigurePaths);
            groupBox7.Controls.Add(CheckNetworkPaths);
            groupBox7.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBox7.Location = new System.Drawing.Point(634, 16);
            groupBox7.Name = "groupBox7";
            groupBox7.Padding = new System.Windows.Forms.Padding(4);
            groupBox7.Size = new System.Drawing.Size(196, 124);
            groupBox7.TabIndex = 4;
            groupBox7.TabStop = false;

            // chkAutoCheckUpdates
            chkAutoCheckUpdates.AutoSize = true;
            chkAutoCheckUpdates.Location = new System.Drawing.Point(10, 91);
            chkAutoCheckUpdates.Name = "chkAutoCheckUpdates";
            chkAutoCheckUpdates.Size = new System.Drawing.Size(138, 18);
            chkAutoCheckUpdates.TabIndex = 5;
            chkAutoCheckUpdates.Text = "Auto check for Updates";

            // resetSettingsButton
            resetSettingsButton.Location = new System.Drawing.Point(10, 62);
            resetSettingsButton.Name = "resetSettingsButton";
            resetSettingsButton.Size = new System.Drawing.Size(179, 23);
            resetSettingsButton.TabIndex = 2;
            resetSettingsButton.Text = "Reset Settings";

            // ConfigurePaths
            ConfigurePaths.Location = new System.Drawing.Point(10, 37);
            ConfigurePaths.Name = "ConfigurePaths";
            ConfigurePaths.Size = new System.Drawing.Size(179, 23);
            ConfigurePaths.TabIndex = 1;
            ConfigurePaths.Text = "Configure Paths";

            // CheckNetworkPaths
            CheckNetworkPaths.Location = new System.Drawing.Point(10, 12);
            CheckNetworkPaths.Name = "CheckNetworkPaths";
            CheckNetworkPaths.Size = new System.Drawing.Size(179, 23);
            CheckNetworkPaths.TabIndex = 0;
            CheckNetworkPaths.Text = "Check Network Paths";

            // panelMiskBottom
            panelMiskBottom.Controls.Add(groupBoxCache);
            panelMiskBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelMiskBottom.Location = new System.Drawing.Point(4, 236);
            panelMiskBottom.Name = "panelMiskBottom";
            panelMiskBottom.Size = new System.Drawing.Size(834, 131);
            panelMiskBottom.TabIndex = 2;

            // groupBoxCache
            groupBoxCache.Controls.Add(tableLayoutPanelImageCache);
            groupBoxCache.Dock = System.Windows.Forms.DockStyle.Fill;
            groupBoxCache.Location = new System.Drawing.Point(0, 0);
            groupBoxCache.Name = "groupBoxCache";
            groupBoxCache.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
            groupBoxCache.Size = new System.Drawing.Size(834, 131);
            groupBoxCache.TabIndex = 11;
            groupBoxCache.TabStop = false;
            groupBoxCache.Text = "Image Preview Cache:";

            // tableLayoutPanelImageCache
            tableLayoutPanelImageCache.ColumnCount = 4;
            tableLayoutPanelImageCache.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 24F));
            tableLayoutPanelImageCache.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 76F));
            tableLayoutPanelImageCache.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 73F));
            tableLayoutPanelImageCache.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 222F));
            tableLayoutPanelImageCache.Controls.Add(label10, 0, 0);
            tableLayoutPanelImageCache.Controls.Add(buttonSubstanceRender, 2, 3);
            tableLayoutPanelImageCache.Controls.Add(labelSubstanceRender, 0, 3);
            tableLayoutPanelImageCache.Controls.Add(buttonClearCache, 3, 3);
            tableLayoutPanelImageCache.Controls.Add(textSbsrender, 1, 3);
            tableLayoutPanelImageCache.Controls.Add(buttonSetTeamWorkPath, 3, 1);
            tableLayoutPanelImageCache.Controls.Add(buttonSetPathCache, 2, 1);
            tableLayoutPanelImageCache.Controls.Add(checkBoxTeamWorkCachePath, 3, 2);
            tableLayoutPanelImageCache.Controls.Add(textBoxCache, 1, 1);
            tableLayoutPanelImageCache.Controls.Add(labelCache, 0, 1);
            tableLayoutPanelImageCache.Controls.Add(panel4, 1, 0);
            tableLayoutPanelImageCache.Controls.Add(panel5, 3, 0);
            tableLayoutPanelImageCache.Dock = System.Windows.Forms.DockStyle.Bottom;
            tableLayoutPanelImageCache.Location = new System.Drawing.Point(3, 14);
            tableLayoutPanelImageCache.Name = "tableLayoutPanelImageCache";
            tableLayoutPanelImageCache.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            tableLayoutPanelImageCache.RowCount = 4;
            tableLayoutPanelImageCache.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 29.78723F));
            tableLayoutPanelImageCache.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 23.40425F));
            tableLayoutPanelImageCache.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 23.40425F));
            tableLayoutPanelImageCache.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 23.40425F));
            tableLayoutPanelImageCache.Size = new System.Drawing.Size(828, 114);
            tableLayoutPanelImageCache.TabIndex = 14;

            // label10
            label10.AutoSize = true;
            label10.Dock = System.Windows.Forms.DockStyle.Fill;
            label10.Location = new System.Drawing.Point(3, 6);
            label10.Name = "label10";
            label10.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            label10.Size = new System.Drawing.Size(121, 32);
            label10.TabIndex = 12;
            label10.Text = "Cache Storage Mode:";

            // buttonSubstanceRender
            buttonSubstanceRender.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonSubstanceRender.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonSubstanceRender.Location = new System.Drawing.Point(535, 91);
            buttonSubstanceRender.Name = "buttonSubstanceRender";
            buttonSubstanceRender.Size = new System.Drawing.Size(67, 20);
            buttonSubstanceRender.TabIndex = 3;
            buttonSubstanceRender.Tag = PreferencesForm.SettingsGroups.SubstanceRender;
            buttonSubstanceRender.Text = "...";
            buttonSubstanceRender.Click += buttonSubstanceRender_Click;

            // labelSubstanceRender
            labelSubstanceRender.AutoSize = true;
            labelSubstanceRender.Dock = System.Windows.Forms.DockStyle.Fill;
            labelSubstanceRender.Location = new System.Drawing.Point(3, 88);
            labelSubstanceRender.Name = "labelSubstanceRender";
            labelSubstanceRender.Size = new System.Drawing.Size(121, 26);
            labelSubstanceRender.TabIndex = 8;
            labelSubstanceRender.Tag = PreferencesForm.SettingsGroups.SubstanceRender;
            labelSubstanceRender.Text = "Substance render:";
            labelSubstanceRender.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // buttonClearCache
            buttonClearCache.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonClearCache.Location = new System.Drawing.Point(608, 91);
            buttonClearCache.Name = "buttonClearCache";
            buttonClearCache.Size = new System.Drawing.Size(217, 20);
            buttonClearCache.TabIndex = 2;
            buttonClearCache.Text = "Clear image/materials cache";
            buttonClearCache.Click += buttonClearCache_Click;

            // buttonSetTeamWorkPath
            buttonSetTeamWorkPath.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonSetTeamWorkPath.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonSetTeamWorkPath.Location = new System.Drawing.Point(608, 41);
            buttonSetTeamWorkPath.Name = "buttonSetTeamWorkPath";
            buttonSetTeamWorkPath.Size = new System.Drawing.Size(217, 19);
            buttonSetTeamWorkPath.TabIndex = 9;
            buttonSetTeamWorkPath.Text = "Store Path to DataBase";
            buttonSetTeamWorkPath.Click += buttonSetTeamWorkPath_Click;

            // buttonSetPathCache
            buttonSetPathCache.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonSetPathCache.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonSetPathCache.Location = new System.Drawing.Point(535, 41);
            buttonSetPathCache.Name = "buttonSetPathCache";
            buttonSetPathCache.Size = new System.Drawing.Size(67, 19);
            buttonSetPathCache.TabIndex = 3;
            buttonSetPathCache.Text = "...";
            buttonSetPathCache.Click += buttonSetPathCache_Click;

            // checkBoxTeamWorkCachePath
            checkBoxTeamWorkCachePath.AutoSize = true;
            checkBoxTeamWorkCachePath.Dock = System.Windows.Forms.DockStyle.Fill;
            checkBoxTeamWorkCachePath.Location = new System.Drawing.Point(608, 66);
            checkBoxTeamWorkCachePath.Name = "checkBoxTeamWorkCachePath";
            checkBoxTeamWorkCachePath.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            checkBoxTeamWorkCachePath.Size = new System.Drawing.Size(217, 19);
            checkBoxTeamWorkCachePath.TabIndex = 11;
            checkBoxTeamWorkCachePath.Text = "Use teamwork path for cache";

            // textBoxCache
            textBoxCache.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxCache.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            textBoxCache.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxCache.Location = new System.Drawing.Point(130, 41);
            textBoxCache.Name = "textBoxCache";
            textBoxCache.Placeholder = "";
            textBoxCache.ReadOnly = true;
            textBoxCache.Size = new System.Drawing.Size(399, 20);
            textBoxCache.TabIndex = 2;

            // labelCache
            labelCache.AutoSize = true;
            labelCache.Dock = System.Windows.Forms.DockStyle.Fill;
            labelCache.Location = new System.Drawing.Point(3, 38);
            labelCache.Name = "labelCache";
            labelCache.Size = new System.Drawing.Size(121, 25);
            labelCache.TabIndex = 8;
            labelCache.Text = "Path to cache:";
            labelCache.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // panel4
            panel4.Controls.Add(labelCacheLocation);
            panel4.Controls.Add(comboBoxCacheLocation);
            panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            panel4.Location = new System.Drawing.Point(130, 9);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(399, 26);
            panel4.TabIndex = 15;

            // labelCacheLocation
            labelCacheLocation.Dock = System.Windows.Forms.DockStyle.Fill;
            labelCacheLocation.Location = new System.Drawing.Point(151, 0);
            labelCacheLocation.Name = "labelCacheLocation";
            labelCacheLocation.Padding = new System.Windows.Forms.Padding(6, 4, 0, 0);
            labelCacheLocation.Size = new System.Drawing.Size(248, 26);
            labelCacheLocation.TabIndex = 15;
            labelCacheLocation.Text = ": stores previews as image files on disk";

            // comboBoxCacheLocation
            comboBoxCacheLocation.Dock = System.Windows.Forms.DockStyle.Left;
            comboBoxCacheLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxCacheLocation.Items.AddRange(new object[] { "Disk", "Database" });
            comboBoxCacheLocation.Location = new System.Drawing.Point(0, 0);
            comboBoxCacheLocation.Margin = new System.Windows.Forms.Padding(0);
            comboBoxCacheLocation.Name = "comboBoxCacheLocation";
            comboBoxCacheLocation.Size = new System.Drawing.Size(151, 21);
            comboBoxCacheLocation.TabIndex = 13;
            comboBoxCacheLocation.SelectedIndexChanged += comboBoxCacheLocation_SelectedIndexChanged;

            // panel5
            panel5.Controls.Add(buttonClearDatabase);
            panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            panel5.Location = new System.Drawing.Point(608, 9);
            panel5.Name = "panel5";
            panel5.Size = new System.Drawing.Size(217, 26);
            panel5.TabIndex = 17;

            // buttonClearDatabase
            buttonClearDatabase.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonClearDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonClearDatabase.Location = new System.Drawing.Point(0, 0);
            buttonClearDatabase.Name = "buttonClearDatabase";
            buttonClearDatabase.Size = new System.Drawing.Size(217, 26);
            buttonClearDatabase.TabIndex = 16;
            buttonClearDatabase.Text = "Manage Database Cache";
            buttonClearDatabase.Click += buttonClearDatabase_Click;

            // tabPageDataBase
            tabPageDataBase.Controls.Add(groupBoxDataBase);
            tabPageDataBase.Cursor = System.Windows.Forms.Cursors.Default;
            tabPageDataBase.Dock = System.Windows.Forms.DockStyle.Fill;
            tabPageDataBase.Location = new System.Drawing.Point(4, 31);
            tabPageDataBase.Name = "tabPageDataBase";
            tabPageDataBase.Padding = new System.Windows.Forms.Padding(3);
            tabPageDataBase.Size = new System.Drawing.Size(834, 363);
            tabPageDataBase.TabIndex = 3;
            tabPageDataBase.Text = "DataBase";

            // groupBoxDataBase
            groupBoxDataBase.AutoSize = true;
            groupBoxDataBase.Controls.Add(panelSQLite);
            groupBoxDataBase.Controls.Add(panelMySQL);
            groupBoxDataBase.Controls.Add(panel1);
            groupBoxDataBase.Controls.Add(panelSQLType);
            groupBoxDataBase.Dock = System.Windows.Forms.DockStyle.Fill;
            groupBoxDataBase.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxDataBase.Location = new System.Drawing.Point(3, 3);
            groupBoxDataBase.Name = "groupBoxDataBase";
            groupBoxDataBase.Padding = new System.Windows.Forms.Padding(4);
            groupBoxDataBase.Size = new System.Drawing.Size(828, 357);
            groupBoxDataBase.TabIndex = 3;
            groupBoxDataBase.TabStop = false;
            groupBoxDataBase.Text = "Database:";

            // panelSQLite
            panelSQLite.Controls.Add(groupBoxSQLite);
            panelSQLite.Dock = System.Windows.Forms.DockStyle.Fill;
            panelSQLite.Location = new System.Drawing.Point(207, 17);
            panelSQLite.Name = "panelSQLite";
            panelSQLite.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            panelSQLite.Size = new System.Drawing.Size(617, 93);
            panelSQLite.TabIndex = 9;

            // groupBoxSQLite
            groupBoxSQLite.Controls.Add(tableLayoutPanelSQLite);
            groupBoxSQLite.Dock = System.Windows.Forms.DockStyle.Top;
            groupBoxSQLite.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxSQLite.Location = new System.Drawing.Point(0, 10);
            groupBoxSQLite.Name = "groupBoxSQLite";
            groupBoxSQLite.Padding = new System.Windows.Forms.Padding(3, 6, 3, 10);
            groupBoxSQLite.Size = new System.Drawing.Size(617, 60);
            groupBoxSQLite.TabIndex = 1;
            groupBoxSQLite.TabStop = false;
            groupBoxSQLite.Text = "SQLite:";

            // tableLayoutPanelSQLite
            tableLayoutPanelSQLite.ColumnCount = 3;
            tableLayoutPanelSQLite.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 93.67589F));
            tableLayoutPanelSQLite.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.324111F));
            tableLayoutPanelSQLite.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 113F));
            tableLayoutPanelSQLite.Controls.Add(buttonSetDataBasePath, 1, 0);
            tableLayoutPanelSQLite.Controls.Add(textBoxDataBasePath, 0, 0);
            tableLayoutPanelSQLite.Controls.Add(buttonDataBasePathReset, 2, 0);
            tableLayoutPanelSQLite.Dock = System.Windows.Forms.DockStyle.Bottom;
            tableLayoutPanelSQLite.Location = new System.Drawing.Point(3, 22);
            tableLayoutPanelSQLite.Name = "tableLayoutPanelSQLite";
            tableLayoutPanelSQLite.RowCount = 1;
            tableLayoutPanelSQLite.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanelSQLite.Size = new System.Drawing.Size(611, 28);
            tableLayoutPanelSQLite.TabIndex = 2;

            // buttonSetDataBasePath
            buttonSetDataBasePath.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonSetDataBasePath.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonSetDataBasePath.Location = new System.Drawing.Point(469, 3);
            buttonSetDataBasePath.Name = "buttonSetDataBasePath";
            buttonSetDataBasePath.Size = new System.Drawing.Size(25, 22);
            buttonSetDataBasePath.TabIndex = 1;
            buttonSetDataBasePath.Text = "...";
            buttonSetDataBasePath.Click += buttonSetDataBasePath_Click;

            // textBoxDataBasePath
            textBoxDataBasePath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxDataBasePath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            textBoxDataBasePath.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxDataBasePath.Location = new System.Drawing.Point(3, 3);
            textBoxDataBasePath.Name = "textBoxDataBasePath";
            textBoxDataBasePath.Placeholder = "";
            textBoxDataBasePath.ReadOnly = true;
            textBoxDataBasePath.Size = new System.Drawing.Size(460, 20);
            textBoxDataBasePath.TabIndex = 0;

            // buttonDataBasePathReset
            buttonDataBasePathReset.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonDataBasePathReset.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonDataBasePathReset.Location = new System.Drawing.Point(500, 3);
            buttonDataBasePathReset.Name = "buttonDataBasePathReset";
            buttonDataBasePathReset.Size = new System.Drawing.Size(108, 22);
            buttonDataBasePathReset.TabIndex = 2;
            buttonDataBasePathReset.Text = "Reset path";
            buttonDataBasePathReset.Click += buttonDataBasePathReset_Click;

            // panelMySQL
            panelMySQL.Controls.Add(groupBoxMySQL);
            panelMySQL.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelMySQL.Location = new System.Drawing.Point(207, 110);
            panelMySQL.Name = "panelMySQL";
            panelMySQL.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            panelMySQL.Size = new System.Drawing.Size(617, 117);
            panelMySQL.TabIndex = 10;

            // groupBoxMySQL
            groupBoxMySQL.Controls.Add(tableLayoutPanelMySQL);
            groupBoxMySQL.Dock = System.Windows.Forms.DockStyle.Fill;
            groupBoxMySQL.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxMySQL.Location = new System.Drawing.Point(0, 0);
            groupBoxMySQL.Name = "groupBoxMySQL";
            groupBoxMySQL.Padding = new System.Windows.Forms.Padding(4, 4, 4, 10);
            groupBoxMySQL.Size = new System.Drawing.Size(617, 109);
            groupBoxMySQL.TabIndex = 1;
            groupBoxMySQL.TabStop = false;
            groupBoxMySQL.Text = "MySQL:";

            // tableLayoutPanelMySQL
            tableLayoutPanelMySQL.ColumnCount = 5;
            tableLayoutPanelMySQL.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 119F));
            tableLayoutPanelMySQL.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 134F));
            tableLayoutPanelMySQL.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 76F));
            tableLayoutPanelMySQL.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 144F));
            tableLayoutPanelMySQL.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 134F));
            tableLayoutPanelMySQL.Controls.Add(buttonSqlConnectionTest, 4, 1);
            tableLayoutPanelMySQL.Controls.Add(textBoxSqlPort, 3, 0);
            tableLayoutPanelMySQL.Controls.Add(labelSqlPort, 2, 0);
            tableLayoutPanelMySQL.Controls.Add(textBoxSqlPassword, 3, 1);
            tableLayoutPanelMySQL.Controls.Add(labelSqlPassword, 2, 1);
            tableLayoutPanelMySQL.Controls.Add(labelSqlUsername, 0, 1);
            tableLayoutPanelMySQL.Controls.Add(textBoxSqlUsername, 1, 1);
            tableLayoutPanelMySQL.Controls.Add(textBoxSqlHost, 1, 0);
            tableLayoutPanelMySQL.Controls.Add(labelSqlHost, 0, 0);
            tableLayoutPanelMySQL.Dock = System.Windows.Forms.DockStyle.Bottom;
            tableLayoutPanelMySQL.Location = new System.Drawing.Point(4, 42);
            tableLayoutPanelMySQL.Name = "tableLayoutPanelMySQL";
            tableLayoutPanelMySQL.Padding = new System.Windows.Forms.Padding(4, 4, 6, 4);
            tableLayoutPanelMySQL.RowCount = 2;
            tableLayoutPanelMySQL.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanelMySQL.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanelMySQL.Size = new System.Drawing.Size(609, 57);
            tableLayoutPanelMySQL.TabIndex = 8;

            // buttonSqlConnectionTest
            buttonSqlConnectionTest.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonSqlConnectionTest.Dock = System.Windows.Forms.DockStyle.Top;
            buttonSqlConnectionTest.Location = new System.Drawing.Point(480, 31);
            buttonSqlConnectionTest.Name = "buttonSqlConnectionTest";
            buttonSqlConnectionTest.Size = new System.Drawing.Size(128, 19);
            buttonSqlConnectionTest.TabIndex = 6;
            buttonSqlConnectionTest.Text = "Test connection";
            buttonSqlConnectionTest.Click += buttonSqlConnectionTest_Click;

            // textBoxSqlPort
            textBoxSqlPort.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxSqlPort.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxSqlPort.Location = new System.Drawing.Point(336, 7);
            textBoxSqlPort.Name = "textBoxSqlPort";
            textBoxSqlPort.Placeholder = "";
            textBoxSqlPort.Size = new System.Drawing.Size(138, 20);
            textBoxSqlPort.TabIndex = 11;
            textBoxSqlPort.UseSystemPasswordChar = true;

            // labelSqlPort
            labelSqlPort.AutoSize = true;
            labelSqlPort.Dock = System.Windows.Forms.DockStyle.Fill;
            labelSqlPort.Location = new System.Drawing.Point(260, 4);
            labelSqlPort.Name = "labelSqlPort";
            labelSqlPort.Padding = new System.Windows.Forms.Padding(3);
            labelSqlPort.Size = new System.Drawing.Size(70, 24);
            labelSqlPort.TabIndex = 10;
            labelSqlPort.Text = "Port:";
            labelSqlPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // textBoxSqlPassword
            textBoxSqlPassword.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxSqlPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxSqlPassword.Location = new System.Drawing.Point(336, 31);
            textBoxSqlPassword.Name = "textBoxSqlPassword";
            textBoxSqlPassword.Placeholder = "";
            textBoxSqlPassword.Size = new System.Drawing.Size(138, 20);
            textBoxSqlPassword.TabIndex = 9;
            textBoxSqlPassword.UseSystemPasswordChar = true;

            // labelSqlPassword
            labelSqlPassword.AutoSize = true;
            labelSqlPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            labelSqlPassword.Location = new System.Drawing.Point(260, 28);
            labelSqlPassword.Name = "labelSqlPassword";
            labelSqlPassword.Padding = new System.Windows.Forms.Padding(3);
            labelSqlPassword.Size = new System.Drawing.Size(70, 25);
            labelSqlPassword.TabIndex = 8;
            labelSqlPassword.Text = "Password:";
            labelSqlPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // labelSqlUsername
            labelSqlUsername.AutoSize = true;
            labelSqlUsername.Dock = System.Windows.Forms.DockStyle.Fill;
            labelSqlUsername.Location = new System.Drawing.Point(7, 28);
            labelSqlUsername.Name = "labelSqlUsername";
            labelSqlUsername.Padding = new System.Windows.Forms.Padding(3);
            labelSqlUsername.Size = new System.Drawing.Size(113, 25);
            labelSqlUsername.TabIndex = 7;
            labelSqlUsername.Text = "Username:";
            labelSqlUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // textBoxSqlUsername
            textBoxSqlUsername.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxSqlUsername.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxSqlUsername.Location = new System.Drawing.Point(126, 31);
            textBoxSqlUsername.Name = "textBoxSqlUsername";
            textBoxSqlUsername.Placeholder = "";
            textBoxSqlUsername.Size = new System.Drawing.Size(128, 20);
            textBoxSqlUsername.TabIndex = 6;
            textBoxSqlUsername.UseSystemPasswordChar = true;

            // textBoxSqlHost
            textBoxSqlHost.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxSqlHost.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxSqlHost.Location = new System.Drawing.Point(126, 7);
            textBoxSqlHost.Name = "textBoxSqlHost";
            textBoxSqlHost.Placeholder = "";
            textBoxSqlHost.Size = new System.Drawing.Size(128, 20);
            textBoxSqlHost.TabIndex = 4;
            textBoxSqlHost.UseSystemPasswordChar = true;

            // labelSqlHost
            labelSqlHost.AutoSize = true;
            labelSqlHost.Dock = System.Windows.Forms.DockStyle.Fill;
            labelSqlHost.Location = new System.Drawing.Point(7, 4);
            labelSqlHost.Name = "labelSqlHost";
            labelSqlHost.Padding = new System.Windows.Forms.Padding(3);
            labelSqlHost.Size = new System.Drawing.Size(113, 24);
            labelSqlHost.TabIndex = 5;
            labelSqlHost.Text = "Hostname:";
            labelSqlHost.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // panel1
            panel1.Controls.Add(groupBoxBackupDb);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(207, 227);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(617, 126);
            panel1.TabIndex = 11;

            // groupBoxBackupDb
            groupBoxBackupDb.Controls.Add(checkBoxBackupDbEnable);
            groupBoxBackupDb.Controls.Add(panelBackupDb);
            groupBoxBackupDb.Dock = System.Windows.Forms.DockStyle.Fill;
            groupBoxBackupDb.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxBackupDb.Location = new System.Drawing.Point(0, 0);
            groupBoxBackupDb.Name = "groupBoxBackupDb";
            groupBoxBackupDb.Padding = new System.Windows.Forms.Padding(4);
            groupBoxBackupDb.Size = new System.Drawing.Size(617, 126);
            groupBoxBackupDb.TabIndex = 0;
            groupBoxBackupDb.TabStop = false;
            groupBoxBackupDb.Text = "Backup:";

            // checkBoxBackupDbEnable
            checkBoxBackupDbEnable.AutoSize = true;
            checkBoxBackupDbEnable.Location = new System.Drawing.Point(4, 17);
            checkBoxBackupDbEnable.Name = "checkBoxBackupDbEnable";
            checkBoxBackupDbEnable.Size = new System.Drawing.Size(56, 18);
            checkBoxBackupDbEnable.TabIndex = 0;
            checkBoxBackupDbEnable.Text = "Enable";
            checkBoxBackupDbEnable.UseVisualStyleBackColor = true;

            // panelBackupDb
            panelBackupDb.Controls.Add(tableLayoutPanelBackupDb);
            panelBackupDb.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelBackupDb.Location = new System.Drawing.Point(4, 41);
            panelBackupDb.Name = "panelBackupDb";
            panelBackupDb.Size = new System.Drawing.Size(609, 81);
            panelBackupDb.TabIndex = 1;

            // tableLayoutPanelBackupDb
            tableLayoutPanelBackupDb.ColumnCount = 4;
            tableLayoutPanelBackupDb.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanelBackupDb.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanelBackupDb.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 217F));
            tableLayoutPanelBackupDb.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 142F));
            tableLayoutPanelBackupDb.Controls.Add(buttonSetDbBackupPath, 3, 2);
            tableLayoutPanelBackupDb.Controls.Add(textBoxBackupDbPath, 1, 2);
            tableLayoutPanelBackupDb.Controls.Add(label4, 2, 1);
            tableLayoutPanelBackupDb.Controls.Add(label2, 2, 0);
            tableLayoutPanelBackupDb.Controls.Add(numericBackupDbStore, 1, 1);
            tableLayoutPanelBackupDb.Controls.Add(numericBackupDbTime, 1, 0);
            tableLayoutPanelBackupDb.Controls.Add(labelBackupDbHours, 0, 0);
            tableLayoutPanelBackupDb.Controls.Add(label3, 0, 1);
            tableLayoutPanelBackupDb.Controls.Add(labelPathToBackup, 0, 2);
            tableLayoutPanelBackupDb.Dock = System.Windows.Forms.DockStyle.Bottom;
            tableLayoutPanelBackupDb.Location = new System.Drawing.Point(0, 5);
            tableLayoutPanelBackupDb.Name = "tableLayoutPanelBackupDb";
            tableLayoutPanelBackupDb.RowCount = 3;
            tableLayoutPanelBackupDb.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            tableLayoutPanelBackupDb.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            tableLayoutPanelBackupDb.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            tableLayoutPanelBackupDb.Size = new System.Drawing.Size(609, 76);
            tableLayoutPanelBackupDb.TabIndex = 8;

            // buttonSetDbBackupPath
            buttonSetDbBackupPath.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonSetDbBackupPath.Location = new System.Drawing.Point(470, 53);
            buttonSetDbBackupPath.Name = "buttonSetDbBackupPath";
            buttonSetDbBackupPath.Size = new System.Drawing.Size(136, 20);
            buttonSetDbBackupPath.TabIndex = 3;
            buttonSetDbBackupPath.Text = "...";
            buttonSetDbBackupPath.Click += buttonSetDbBackupPath_Click;

            // textBoxBackupDbPath
            textBoxBackupDbPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            textBoxBackupDbPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            tableLayoutPanelBackupDb.SetColumnSpan(textBoxBackupDbPath, 2);
            textBoxBackupDbPath.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxBackupDbPath.Location = new System.Drawing.Point(128, 53);
            textBoxBackupDbPath.Name = "textBoxBackupDbPath";
            textBoxBackupDbPath.Placeholder = "";
            textBoxBackupDbPath.ReadOnly = true;
            textBoxBackupDbPath.Size = new System.Drawing.Size(336, 20);
            textBoxBackupDbPath.TabIndex = 2;

            // label4
            label4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(253, 31);
            label4.Name = "label4";
            label4.Padding = new System.Windows.Forms.Padding(4, 0, 2, 0);
            label4.Size = new System.Drawing.Size(54, 13);
            label4.TabIndex = 9;
            label4.Text = "backups";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // label2
            label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(253, 6);
            label2.Name = "label2";
            label2.Padding = new System.Windows.Forms.Padding(4, 0, 2, 0);
            label2.Size = new System.Drawing.Size(39, 13);
            label2.TabIndex = 7;
            label2.Text = "hours";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // numericBackupDbStore
            numericBackupDbStore.Dock = System.Windows.Forms.DockStyle.Fill;
            numericBackupDbStore.Location = new System.Drawing.Point(128, 28);
            numericBackupDbStore.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            numericBackupDbStore.Name = "numericBackupDbStore";
            numericBackupDbStore.Size = new System.Drawing.Size(119, 20);
            numericBackupDbStore.TabIndex = 0;
            numericBackupDbStore.ThousandsSeparator = true;
            numericBackupDbStore.Value = new decimal(new int[] { 50, 0, 0, 0 });
            numericBackupDbStore.ValueChanged += numericBackupDbStore_ValueChanged;

            // numericBackupDbTime
            numericBackupDbTime.DecimalPlaces = 2;
            numericBackupDbTime.Dock = System.Windows.Forms.DockStyle.Fill;
            numericBackupDbTime.Location = new System.Drawing.Point(128, 3);
            numericBackupDbTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericBackupDbTime.Name = "numericBackupDbTime";
            numericBackupDbTime.Size = new System.Drawing.Size(119, 20);
            numericBackupDbTime.TabIndex = 0;
            numericBackupDbTime.ThousandsSeparator = true;
            numericBackupDbTime.Value = new decimal(new int[] { 5, 0, 0, 0 });
            numericBackupDbTime.ValueChanged += numericBackupDbTime_ValueChanged;

            // labelBackupDbHours
            labelBackupDbHours.AutoSize = true;
            labelBackupDbHours.Dock = System.Windows.Forms.DockStyle.Fill;
            labelBackupDbHours.Location = new System.Drawing.Point(3, 0);
            labelBackupDbHours.Name = "labelBackupDbHours";
            labelBackupDbHours.Size = new System.Drawing.Size(119, 25);
            labelBackupDbHours.TabIndex = 6;
            labelBackupDbHours.Text = "Backup every:";
            labelBackupDbHours.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // label3
            label3.AutoSize = true;
            label3.Dock = System.Windows.Forms.DockStyle.Fill;
            label3.Location = new System.Drawing.Point(3, 25);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(119, 25);
            label3.TabIndex = 10;
            label3.Text = "Store last:";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // labelPathToBackup
            labelPathToBackup.AutoSize = true;
            labelPathToBackup.Dock = System.Windows.Forms.DockStyle.Fill;
            labelPathToBackup.Location = new System.Drawing.Point(3, 50);
            labelPathToBackup.Name = "labelPathToBackup";
            labelPathToBackup.Size = new System.Drawing.Size(119, 26);
            labelPathToBackup.TabIndex = 8;
            labelPathToBackup.Text = "Path to backup:";
            labelPathToBackup.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // panelSQLType
            panelSQLType.Controls.Add(labelRecommendedVersion);
            panelSQLType.Controls.Add(buttonImportDatabase);
            panelSQLType.Controls.Add(buttonConvertPaths);
            panelSQLType.Controls.Add(radioButtonMySQL);
            panelSQLType.Controls.Add(radioButtonSqlLite);
            panelSQLType.Controls.Add(buttonRestoreDatabase);
            panelSQLType.Controls.Add(buttonOptimizeDatabase);
            panelSQLType.Controls.Add(buttonApplyDbOperations);
            panelSQLType.Dock = System.Windows.Forms.DockStyle.Left;
            panelSQLType.ForeColor = System.Drawing.SystemColors.ControlText;
            panelSQLType.Location = new System.Drawing.Point(4, 17);
            panelSQLType.Name = "panelSQLType";
            panelSQLType.Padding = new System.Windows.Forms.Padding(4, 4, 4, 0);
            panelSQLType.Size = new System.Drawing.Size(203, 336);
            panelSQLType.TabIndex = 8;

            // labelRecommendedVersion
            labelRecommendedVersion.Dock = System.Windows.Forms.DockStyle.Top;
            labelRecommendedVersion.Location = new System.Drawing.Point(4, 42);
            labelRecommendedVersion.Name = "labelRecommendedVersion";
            labelRecommendedVersion.Padding = new System.Windows.Forms.Padding(6, 4, 0, 0);
            labelRecommendedVersion.Size = new System.Drawing.Size(195, 46);
            labelRecommendedVersion.TabIndex = 17;
            labelRecommendedVersion.Text = "Recommended versions:\r\nMySQL\r\nMariaDB";
            labelRecommendedVersion.UseCompatibleTextRendering = true;

            // buttonImportDatabase
            buttonImportDatabase.Dock = System.Windows.Forms.DockStyle.Bottom;
            buttonImportDatabase.Location = new System.Drawing.Point(4, 216);
            buttonImportDatabase.Name = "buttonImportDatabase";
            buttonImportDatabase.Size = new System.Drawing.Size(195, 24);
            buttonImportDatabase.TabIndex = 12;
            buttonImportDatabase.Text = "Import Database...";
            buttonImportDatabase.Click += buttonImportDatabase_Click;

            // buttonConvertPaths
            buttonConvertPaths.Dock = System.Windows.Forms.DockStyle.Bottom;
            buttonConvertPaths.Location = new System.Drawing.Point(4, 240);
            buttonConvertPaths.Name = "buttonConvertPaths";
            buttonConvertPaths.Size = new System.Drawing.Size(195, 24);
            buttonConvertPaths.TabIndex = 6;
            buttonConvertPaths.Text = "Convert Paths";
            buttonConvertPaths.Click += buttonConvertPaths_Click;

            // radioButtonMySQL
            radioButtonMySQL.AutoSize = true;
            radioButtonMySQL.Dock = System.Windows.Forms.DockStyle.Top;
            radioButtonMySQL.Location = new System.Drawing.Point(4, 24);
            radioButtonMySQL.Margin = new System.Windows.Forms.Padding(3, 3, 3, 14);
            radioButtonMySQL.Name = "radioButtonMySQL";
            radioButtonMySQL.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            radioButtonMySQL.Size = new System.Drawing.Size(195, 18);
            radioButtonMySQL.TabIndex = 8;
            radioButtonMySQL.TabStop = true;
            radioButtonMySQL.Text = "MySQL";
            radioButtonMySQL.UseVisualStyleBackColor = true;
            radioButtonMySQL.CheckedChanged += radioSql_CheckedChanged;

            // radioButtonSqlLite
            radioButtonSqlLite.AutoSize = true;
            radioButtonSqlLite.Dock = System.Windows.Forms.DockStyle.Top;
            radioButtonSqlLite.Location = new System.Drawing.Point(4, 4);
            radioButtonSqlLite.Name = "radioButtonSqlLite";
            radioButtonSqlLite.Padding = new System.Windows.Forms.Padding(4, 2, 0, 0);
            radioButtonSqlLite.Size = new System.Drawing.Size(195, 20);
            radioButtonSqlLite.TabIndex = 7;
            radioButtonSqlLite.TabStop = true;
            radioButtonSqlLite.Text = "SQLite";
            radioButtonSqlLite.UseVisualStyleBackColor = true;
            radioButtonSqlLite.CheckedChanged += radioSql_CheckedChanged;

            // buttonRestoreDatabase
            buttonRestoreDatabase.Dock = System.Windows.Forms.DockStyle.Bottom;
            buttonRestoreDatabase.Location = new System.Drawing.Point(4, 264);
            buttonRestoreDatabase.Name = "buttonRestoreDatabase";
            buttonRestoreDatabase.Size = new System.Drawing.Size(195, 24);
            buttonRestoreDatabase.TabIndex = 13;
            buttonRestoreDatabase.Text = "Restore Database";
            buttonRestoreDatabase.Click += ButtonRestoreDatabase_Click;

            // buttonOptimizeDatabase
            buttonOptimizeDatabase.Dock = System.Windows.Forms.DockStyle.Bottom;
            buttonOptimizeDatabase.Location = new System.Drawing.Point(4, 288);
            buttonOptimizeDatabase.Name = "buttonOptimizeDatabase";
            buttonOptimizeDatabase.Size = new System.Drawing.Size(195, 24);
            buttonOptimizeDatabase.TabIndex = 13;
            buttonOptimizeDatabase.Text = "Optimize Database";
            buttonOptimizeDatabase.Click += buttonOptimizeDatabase_Click;

            // buttonApplyDbOperations
            buttonApplyDbOperations.Dock = System.Windows.Forms.DockStyle.Bottom;
            buttonApplyDbOperations.Enabled = false;
            buttonApplyDbOperations.Location = new System.Drawing.Point(4, 312);
            buttonApplyDbOperations.Name = "buttonApplyDbOperations";
            buttonApplyDbOperations.Size = new System.Drawing.Size(195, 24);
            buttonApplyDbOperations.TabIndex = 13;
            buttonApplyDbOperations.Text = "Apply";
            buttonApplyDbOperations.EnabledChanged += ButtonApplyDbOperations_EnabledChanged;
            buttonApplyDbOperations.Click += ButtonApplyDbOperations_Click;

            // panelbottom
            panelbottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panelbottom.Controls.Add(panelDatabaseProgress);
            panelbottom.Controls.Add(labelPrefMessages);
            panelbottom.Controls.Add(btnClose);
            panelbottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelbottom.Location = new System.Drawing.Point(0, 402);
            panelbottom.Name = "panelbottom";
            panelbottom.Size = new System.Drawing.Size(842, 41);
            panelbottom.TabIndex = 5;

            // panelDatabaseProgress
            panelDatabaseProgress.Controls.Add(buttonDatabaseProgressCancel);
            panelDatabaseProgress.Controls.Add(labelDatabaseProgress);
            panelDatabaseProgress.Controls.Add(progressBarDatabase);
            panelDatabaseProgress.Dock = System.Windows.Forms.DockStyle.Left;
            panelDatabaseProgress.Location = new System.Drawing.Point(0, 0);
            panelDatabaseProgress.Name = "panelDatabaseProgress";
            panelDatabaseProgress.Size = new System.Drawing.Size(690, 39);
            panelDatabaseProgress.TabIndex = 6;
            panelDatabaseProgress.Visible = false;

            // buttonDatabaseProgressCancel
            buttonDatabaseProgressCancel.Location = new System.Drawing.Point(609, 12);
            buttonDatabaseProgressCancel.Name = "buttonDatabaseProgressCancel";
            buttonDatabaseProgressCancel.Size = new System.Drawing.Size(75, 20);
            buttonDatabaseProgressCancel.TabIndex = 3;
            buttonDatabaseProgressCancel.Text = "Stop";

            // labelDatabaseProgress
            labelDatabaseProgress.AutoSize = true;
            labelDatabaseProgress.Location = new System.Drawing.Point(7, 16);
            labelDatabaseProgress.Name = "labelDatabaseProgress";
            labelDatabaseProgress.Size = new System.Drawing.Size(47, 13);
            labelDatabaseProgress.TabIndex = 4;
            labelDatabaseProgress.Text = "Optimize";

            // progressBarDatabase
            progressBarDatabase.Location = new System.Drawing.Point(160, 12);
            progressBarDatabase.Name = "progressBarDatabase";
            progressBarDatabase.Size = new System.Drawing.Size(443, 18);
            progressBarDatabase.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            progressBarDatabase.TabIndex = 2;
            progressBarDatabase.Value = 50;

            // labelPrefMessages
            labelPrefMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            labelPrefMessages.Location = new System.Drawing.Point(0, 0);
            labelPrefMessages.Name = "labelPrefMessages";
            labelPrefMessages.Size = new System.Drawing.Size(690, 39);
            labelPrefMessages.TabIndex = 1;
            labelPrefMessages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // btnClose
            btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnClose.Dock = System.Windows.Forms.DockStyle.Right;
            btnClose.Location = new System.Drawing.Point(690, 0);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(150, 39);
            btnClose.TabIndex = 0;
            btnClose.Text = "CLOSE";
            btnClose.Click += btnClose_Click;

            // contextMenuCopyDbTable
            contextMenuCopyDbTable.Name = "menuConvert";
            contextMenuCopyDbTable.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            contextMenuCopyDbTable.Size = new System.Drawing.Size(61, 4);
            contextMenuCopyDbTable.ItemClicked += contextMenuCopyDbTable_ItemClicked;

            // contextMenuOptimizeDb
            contextMenuOptimizeDb.Name = "contextMenuOptimizeDb";
            contextMenuOptimizeDb.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            contextMenuOptimizeDb.Size = new System.Drawing.Size(61, 4);
            contextMenuOptimizeDb.ItemClicked += contextMenuOptimizeDb_ItemClicked;

            // PreferencesForm
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new System.Drawing.Size(842, 443);
            Controls.Add(tabControl);
            Controls.Add(panelbottom);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PreferencesForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(panelbottom, 0);
            Controls.SetChildIndex(tabControl, 0);

            tabControl.ResumeLayout(false);
            tabExplorer.ResumeLayout(false);
            tabExplorer.PerformLayout();
            groupBoxTexture.ResumeLayout(false);
            groupBoxTexture.PerformLayout();
            groupBoxMergeAdvanced.ResumeLayout(false);
            groupBoxMergeAdvanced.PerformLayout();
            groupBoxMergeRelink.ResumeLayout(false);
            groupBoxMergeRelink.PerformLayout();
            groupBoxMerge.ResumeLayout(false);
            groupBoxMerge.PerformLayout();
            groupBoxExtractArchive.ResumeLayout(false);
            groupBoxExtractArchive.PerformLayout();
            groupBoxOpenScene.ResumeLayout(false);
            groupBoxOpenScene.PerformLayout();
            groupBoxProxyMerge.ResumeLayout(false);
            groupBoxProxyMerge.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDownProxyFaces).EndInit();
            tabAssetFiles.ResumeLayout(false);
            tabAssetFiles.PerformLayout();
            groupRelinkCollect.ResumeLayout(false);
            groupRelinkCollect.PerformLayout();
            groupBoxRelinkMiscellaneous.ResumeLayout(false);
            groupBoxRelinkMiscellaneous.PerformLayout();
            groupBoxAssetsCache.ResumeLayout(false);
            groupBoxAssetsCache.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numBackupFiles).EndInit();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBoxDuplicate.ResumeLayout(false);
            groupBoxDuplicate.PerformLayout();
            tabMisc.ResumeLayout(false);
            groupBoxMiscellaneous.ResumeLayout(false);
            groupBoxMiscellaneous.PerformLayout();
            groupBoxInteractiveRendering.ResumeLayout(false);
            groupBoxInteractiveRendering.PerformLayout();
            groupBoxPauseInteractiveRendering.ResumeLayout(false);
            groupBoxPauseInteractiveRendering.PerformLayout();
            groupBox7.ResumeLayout(false);
            groupBox7.PerformLayout();
            panelMiskBottom.ResumeLayout(false);
            groupBoxCache.ResumeLayout(false);
            tableLayoutPanelImageCache.ResumeLayout(false);
            tableLayoutPanelImageCache.PerformLayout();
            panel4.ResumeLayout(false);
            panel5.ResumeLayout(false);
            tabPageDataBase.ResumeLayout(false);
            tabPageDataBase.PerformLayout();
            groupBoxDataBase.ResumeLayout(false);
            panelSQLite.ResumeLayout(false);
            groupBoxSQLite.ResumeLayout(false);
            tableLayoutPanelSQLite.ResumeLayout(false);
            tableLayoutPanelSQLite.PerformLayout();
            panelMySQL.ResumeLayout(false);
            groupBoxMySQL.ResumeLayout(false);
            tableLayoutPanelMySQL.ResumeLayout(false);
            tableLayoutPanelMySQL.PerformLayout();
            panel1.ResumeLayout(false);
            groupBoxBackupDb.ResumeLayout(false);
            groupBoxBackupDb.PerformLayout();
            panelBackupDb.ResumeLayout(false);
            tableLayoutPanelBackupDb.ResumeLayout(false);
            tableLayoutPanelBackupDb.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericBackupDbStore).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericBackupDbTime).EndInit();
            panelSQLType.ResumeLayout(false);
            panelSQLType.PerformLayout();
            panelbottom.ResumeLayout(false);
            panelDatabaseProgress.ResumeLayout(false);
            panelDatabaseProgress.PerformLayout();
            ResumeLayout(false);
        }
    }
}
