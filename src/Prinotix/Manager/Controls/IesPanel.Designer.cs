namespace Prinotix.Manager.Controls
{
    partial class IesPanel
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.ScrollPanel = new Prinotix.Forms.TableLayoutPanelEx();
            this.groupBoxRenderSettings = new Prinotix.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.trackBarBrightness = new Prinotix.Forms.TrackBar();
            this.buttonResetBrightness = new Prinotix.Forms.Button();
            this.label1 = new Prinotix.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.trackBarZoom = new Prinotix.Forms.TrackBar();
            this.buttonResetZoom = new Prinotix.Forms.Button();
            this.label2 = new Prinotix.Forms.Label();
            this.panelDistance = new System.Windows.Forms.Panel();
            this.trackBarDistance = new Prinotix.Forms.TrackBar();
            this.buttonResetDistance = new Prinotix.Forms.Button();
            this.label3 = new Prinotix.Forms.Label();
            this.panelRendAdvancedSettings = new System.Windows.Forms.Panel();
            this.rbtnDiagramm = new Prinotix.Forms.RadioButton();
            this.rbtnRender = new Prinotix.Forms.RadioButton();
            this.checkBoxExplosive = new Prinotix.Forms.CheckBox();
            this.groupBoxColorTemperature = new Prinotix.Forms.GroupBox();
            this.panelColor = new System.Windows.Forms.Panel();
            this.buttonApplyColorTemperature = new Prinotix.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.Panel();
            this.labelKelvin = new Prinotix.Forms.Label();
            this.numericUpDownKelvin = new Prinotix.Forms.FlatNumericUpDown();
            this.panelColorTop = new System.Windows.Forms.Panel();
            this.tableColorTop = new System.Windows.Forms.TableLayoutPanel();
            this.panelColorBox = new Prinotix.Manager.Controls.PanelColorBox();
            this.trackBarColor = new Prinotix.Forms.TrackBar();
            this.panelColorGradient = new System.Windows.Forms.Panel();
            this.groupBoxCreateLight = new Prinotix.Forms.GroupBox();
            this.IESbyRenderer = new Prinotix.Forms.RadioButton();
            this.UsePhotometricLight = new Prinotix.Forms.RadioButton();
            this.ScrollPanel.SuspendLayout();
            this.groupBoxRenderSettings.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarZoom)).BeginInit();
            this.panelDistance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarDistance)).BeginInit();
            this.panelRendAdvancedSettings.SuspendLayout();
            this.groupBoxColorTemperature.SuspendLayout();
            this.panelColor.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKelvin)).BeginInit();
            this.panelColorTop.SuspendLayout();
            this.tableColorTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColor)).BeginInit();
            this.groupBoxCreateLight.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTip1
            // 
            this.toolTip1.MaxWidth = 0;
            this.toolTip1.ShowShadows = false;
            // 
            // ScrollPanel
            // 
            this.ScrollPanel.AutoSize = true;
            this.ScrollPanel.ColumnCount = 3;
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 51.53707F));
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 48.46293F));
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.ScrollPanel.Controls.Add(this.groupBoxRenderSettings, 0, 0);
            this.ScrollPanel.Controls.Add(this.groupBoxColorTemperature, 1, 0);
            this.ScrollPanel.Controls.Add(this.groupBoxCreateLight, 2, 0);
            this.ScrollPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.ScrollPanel.Location = new System.Drawing.Point(0, 0);
            this.ScrollPanel.Name = "ScrollPanel";
            this.ScrollPanel.RowCount = 1;
            this.ScrollPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ScrollPanel.Size = new System.Drawing.Size(739, 184);
            this.ScrollPanel.TabIndex = 0;
            // 
            // groupBoxRenderSettings
            // 
            this.groupBoxRenderSettings.Controls.Add(this.panel1);
            this.groupBoxRenderSettings.Controls.Add(this.panel2);
            this.groupBoxRenderSettings.Controls.Add(this.panelDistance);
            this.groupBoxRenderSettings.Controls.Add(this.panelRendAdvancedSettings);
            this.groupBoxRenderSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxRenderSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxRenderSettings.Location = new System.Drawing.Point(6, 6);
            this.groupBoxRenderSettings.Margin = new System.Windows.Forms.Padding(6);
            this.groupBoxRenderSettings.Name = "groupBoxRenderSettings";
            this.groupBoxRenderSettings.Padding = new System.Windows.Forms.Padding(5);
            this.groupBoxRenderSettings.Size = new System.Drawing.Size(265, 172);
            this.groupBoxRenderSettings.TabIndex = 5;
            this.groupBoxRenderSettings.TabStop = false;
            this.groupBoxRenderSettings.Text = "Render Settings:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.trackBarBrightness);
            this.panel1.Controls.Add(this.buttonResetBrightness);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(5, 70);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(255, 26);
            this.panel1.TabIndex = 4;
            // 
            // trackBarBrightness
            // 
            this.trackBarBrightness.AutoSize = false;
            this.trackBarBrightness.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarBrightness.LargeChange = 100;
            this.trackBarBrightness.Location = new System.Drawing.Point(73, 0);
            this.trackBarBrightness.Maximum = 500;
            this.trackBarBrightness.MaximumSize = new System.Drawing.Size(0, 20);
            this.trackBarBrightness.Minimum = 1;
            this.trackBarBrightness.Name = "trackBarBrightness";
            this.trackBarBrightness.Size = new System.Drawing.Size(157, 20);
            this.trackBarBrightness.SmallChange = 10;
            this.trackBarBrightness.TabIndex = 4;
            this.trackBarBrightness.TickFrequency = 50;
            this.trackBarBrightness.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBarBrightness.Value = 100;
            // 
            // buttonResetBrightness
            // 
            this.buttonResetBrightness.AutoSize = true;
            this.buttonResetBrightness.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonResetBrightness.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonResetBrightness.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonResetBrightness.Location = new System.Drawing.Point(230, 0);
            this.buttonResetBrightness.Name = "buttonResetBrightness";
            this.buttonResetBrightness.Size = new System.Drawing.Size(25, 26);
            this.buttonResetBrightness.TabIndex = 6;
            this.buttonResetBrightness.Text = "R";
            this.buttonResetBrightness.UseVisualStyleBackColor = true;
            this.buttonResetBrightness.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 26);
            this.label1.TabIndex = 5;
            this.label1.Text = "Brightness";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.trackBarZoom);
            this.panel2.Controls.Add(this.buttonResetZoom);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(5, 44);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(255, 26);
            this.panel2.TabIndex = 5;
            // 
            // trackBarZoom
            // 
            this.trackBarZoom.AutoSize = false;
            this.trackBarZoom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarZoom.LargeChange = 100;
            this.trackBarZoom.Location = new System.Drawing.Point(73, 0);
            this.trackBarZoom.Maximum = 500;
            this.trackBarZoom.MaximumSize = new System.Drawing.Size(0, 20);
            this.trackBarZoom.Minimum = 1;
            this.trackBarZoom.Name = "trackBarZoom";
            this.trackBarZoom.Size = new System.Drawing.Size(157, 20);
            this.trackBarZoom.SmallChange = 10;
            this.trackBarZoom.TabIndex = 4;
            this.trackBarZoom.TickFrequency = 50;
            this.trackBarZoom.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBarZoom.Value = 500;
            // 
            // buttonResetZoom
            // 
            this.buttonResetZoom.AutoSize = true;
            this.buttonResetZoom.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonResetZoom.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonResetZoom.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonResetZoom.Location = new System.Drawing.Point(230, 0);
            this.buttonResetZoom.Name = "buttonResetZoom";
            this.buttonResetZoom.Size = new System.Drawing.Size(25, 26);
            this.buttonResetZoom.TabIndex = 6;
            this.buttonResetZoom.Text = "R";
            this.buttonResetZoom.UseVisualStyleBackColor = true;
            this.buttonResetZoom.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Left;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 26);
            this.label2.TabIndex = 5;
            this.label2.Text = "Zoom";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelDistance
            // 
            this.panelDistance.Controls.Add(this.trackBarDistance);
            this.panelDistance.Controls.Add(this.buttonResetDistance);
            this.panelDistance.Controls.Add(this.label3);
            this.panelDistance.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDistance.Location = new System.Drawing.Point(5, 18);
            this.panelDistance.Name = "panelDistance";
            this.panelDistance.Size = new System.Drawing.Size(255, 26);
            this.panelDistance.TabIndex = 6;
            // 
            // trackBarDistance
            // 
            this.trackBarDistance.AutoSize = false;
            this.trackBarDistance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarDistance.LargeChange = 100;
            this.trackBarDistance.Location = new System.Drawing.Point(73, 0);
            this.trackBarDistance.Maximum = 500;
            this.trackBarDistance.MaximumSize = new System.Drawing.Size(0, 20);
            this.trackBarDistance.Minimum = 1;
            this.trackBarDistance.Name = "trackBarDistance";
            this.trackBarDistance.Size = new System.Drawing.Size(157, 20);
            this.trackBarDistance.SmallChange = 10;
            this.trackBarDistance.TabIndex = 4;
            this.trackBarDistance.TickFrequency = 50;
            this.trackBarDistance.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBarDistance.Value = 100;
            // 
            // buttonResetDistance
            // 
            this.buttonResetDistance.AutoSize = true;
            this.buttonResetDistance.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonResetDistance.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonResetDistance.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonResetDistance.Location = new System.Drawing.Point(230, 0);
            this.buttonResetDistance.Name = "buttonResetDistance";
            this.buttonResetDistance.Size = new System.Drawing.Size(25, 26);
            this.buttonResetDistance.TabIndex = 6;
            this.buttonResetDistance.Text = "R";
            this.buttonResetDistance.UseVisualStyleBackColor = true;
            this.buttonResetDistance.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Left;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 26);
            this.label3.TabIndex = 5;
            this.label3.Text = "Distance";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelRendAdvancedSettings
            // 
            this.panelRendAdvancedSettings.Controls.Add(this.rbtnDiagramm);
            this.panelRendAdvancedSettings.Controls.Add(this.rbtnRender);
            this.panelRendAdvancedSettings.Controls.Add(this.checkBoxExplosive);
            this.panelRendAdvancedSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelRendAdvancedSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelRendAdvancedSettings.Location = new System.Drawing.Point(5, 143);
            this.panelRendAdvancedSettings.Name = "panelRendAdvancedSettings";
            this.panelRendAdvancedSettings.Size = new System.Drawing.Size(255, 24);
            this.panelRendAdvancedSettings.TabIndex = 8;
            // 
            // rbtnDiagramm
            // 
            this.rbtnDiagramm.AutoSize = true;
            this.rbtnDiagramm.Dock = System.Windows.Forms.DockStyle.Left;
            this.rbtnDiagramm.Location = new System.Drawing.Point(58, 0);
            this.rbtnDiagramm.Name = "rbtnDiagramm";
            this.rbtnDiagramm.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.rbtnDiagramm.Size = new System.Drawing.Size(83, 24);
            this.rbtnDiagramm.TabIndex = 11;
            this.rbtnDiagramm.Text = "Diagramm";
            this.rbtnDiagramm.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rbtnDiagramm.UseVisualStyleBackColor = true;
            // 
            // rbtnRender
            // 
            this.rbtnRender.AutoSize = true;
            this.rbtnRender.Dock = System.Windows.Forms.DockStyle.Left;
            this.rbtnRender.Location = new System.Drawing.Point(0, 0);
            this.rbtnRender.Name = "rbtnRender";
            this.rbtnRender.Size = new System.Drawing.Size(58, 24);
            this.rbtnRender.TabIndex = 10;
            this.rbtnRender.TabStop = true;
            this.rbtnRender.Text = "Render";
            this.rbtnRender.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rbtnRender.UseVisualStyleBackColor = true;
            // 
            // checkBoxExplosive
            // 
            this.checkBoxExplosive.AutoSize = true;
            this.checkBoxExplosive.Checked = true;
            this.checkBoxExplosive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExplosive.Dock = System.Windows.Forms.DockStyle.Right;
            this.checkBoxExplosive.Location = new System.Drawing.Point(186, 0);
            this.checkBoxExplosive.Name = "checkBoxExplosive";
            this.checkBoxExplosive.Size = new System.Drawing.Size(69, 24);
            this.checkBoxExplosive.TabIndex = 7;
            this.checkBoxExplosive.Text = "Explosive";
            this.checkBoxExplosive.UseVisualStyleBackColor = true;
            // 
            // groupBoxColorTemperature
            // 
            this.groupBoxColorTemperature.Controls.Add(this.panelColor);
            this.groupBoxColorTemperature.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxColorTemperature.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxColorTemperature.Location = new System.Drawing.Point(283, 6);
            this.groupBoxColorTemperature.Margin = new System.Windows.Forms.Padding(6);
            this.groupBoxColorTemperature.Name = "groupBoxColorTemperature";
            this.groupBoxColorTemperature.Size = new System.Drawing.Size(249, 172);
            this.groupBoxColorTemperature.TabIndex = 7;
            this.groupBoxColorTemperature.TabStop = false;
            this.groupBoxColorTemperature.Text = "Color temperature:";
            // 
            // panelColor
            // 
            this.panelColor.Controls.Add(this.buttonApplyColorTemperature);
            this.panelColor.Controls.Add(this.tableLayoutPanel2);
            this.panelColor.Controls.Add(this.panelColorTop);
            this.panelColor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelColor.Location = new System.Drawing.Point(3, 16);
            this.panelColor.Name = "panelColor";
            this.panelColor.Size = new System.Drawing.Size(243, 153);
            this.panelColor.TabIndex = 13;
            // 
            // buttonApplyColorTemperature
            // 
            this.buttonApplyColorTemperature.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplyColorTemperature.Location = new System.Drawing.Point(42, 95);
            this.buttonApplyColorTemperature.Name = "buttonApplyColorTemperature";
            this.buttonApplyColorTemperature.Size = new System.Drawing.Size(172, 26);
            this.buttonApplyColorTemperature.TabIndex = 11;
            this.buttonApplyColorTemperature.Text = "Apply to selected light(s)";
            this.buttonApplyColorTemperature.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Controls.Add(this.labelKelvin);
            this.tableLayoutPanel2.Controls.Add(this.numericUpDownKelvin);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 51);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanel2.Size = new System.Drawing.Size(243, 40);
            this.tableLayoutPanel2.TabIndex = 9;
            // 
            // labelKelvin
            // 
            this.labelKelvin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelKelvin.AutoSize = true;
            this.labelKelvin.Location = new System.Drawing.Point(39, 16);
            this.labelKelvin.Name = "labelKelvin";
            this.labelKelvin.Size = new System.Drawing.Size(39, 13);
            this.labelKelvin.TabIndex = 8;
            this.labelKelvin.Text = "Kelvin:";
            this.labelKelvin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDownKelvin
            // 
            this.numericUpDownKelvin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDownKelvin.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericUpDownKelvin.Location = new System.Drawing.Point(122, 14);
            this.numericUpDownKelvin.Maximum = new decimal(new int[] {
            65500,
            0,
            0,
            0});
            this.numericUpDownKelvin.Name = "numericUpDownKelvin";
            this.numericUpDownKelvin.Size = new System.Drawing.Size(92, 20);
            this.numericUpDownKelvin.TabIndex = 10;
            this.numericUpDownKelvin.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // panelColorTop
            // 
            this.panelColorTop.Controls.Add(this.tableColorTop);
            this.panelColorTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelColorTop.Location = new System.Drawing.Point(0, 0);
            this.panelColorTop.Name = "panelColorTop";
            this.panelColorTop.Size = new System.Drawing.Size(243, 51);
            this.panelColorTop.TabIndex = 9;
            // 
            // tableColorTop
            // 
            this.tableColorTop.ColumnCount = 2;
            this.tableColorTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableColorTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableColorTop.Controls.Add(this.panelColorBox, 1, 1);
            this.tableColorTop.Controls.Add(this.trackBarColor, 0, 0);
            this.tableColorTop.Controls.Add(this.panelColorGradient, 0, 1);
            this.tableColorTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableColorTop.Location = new System.Drawing.Point(0, 0);
            this.tableColorTop.Margin = new System.Windows.Forms.Padding(0);
            this.tableColorTop.Name = "tableColorTop";
            this.tableColorTop.RowCount = 2;
            this.tableColorTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableColorTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableColorTop.Size = new System.Drawing.Size(243, 51);
            this.tableColorTop.TabIndex = 9;
            // 
            // panelColorBox
            // 
            this.panelColorBox.Color = System.Drawing.Color.White;
            this.panelColorBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelColorBox.Location = new System.Drawing.Point(220, 28);
            this.panelColorBox.Name = "panelColorBox";
            this.panelColorBox.Size = new System.Drawing.Size(20, 20);
            this.panelColorBox.TabIndex = 11;
            // 
            // trackBarColor
            // 
            this.trackBarColor.AutoSize = false;
            this.trackBarColor.Dock = System.Windows.Forms.DockStyle.Top;
            this.trackBarColor.LargeChange = 1000;
            this.trackBarColor.Location = new System.Drawing.Point(3, 3);
            this.trackBarColor.Maximum = 25000;
            this.trackBarColor.MaximumSize = new System.Drawing.Size(0, 20);
            this.trackBarColor.Minimum = 250;
            this.trackBarColor.Name = "trackBarColor";
            this.trackBarColor.Size = new System.Drawing.Size(211, 19);
            this.trackBarColor.SmallChange = 100;
            this.trackBarColor.TabIndex = 4;
            this.trackBarColor.TickFrequency = 1000;
            this.trackBarColor.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBarColor.Value = 6300;
            // 
            // panelColorGradient
            // 
            this.panelColorGradient.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelColorGradient.Location = new System.Drawing.Point(3, 28);
            this.panelColorGradient.Name = "panelColorGradient";
            this.panelColorGradient.Size = new System.Drawing.Size(211, 20);
            this.panelColorGradient.TabIndex = 6;
            // 
            // groupBoxCreateLight
            // 
            this.groupBoxCreateLight.Controls.Add(this.IESbyRenderer);
            this.groupBoxCreateLight.Controls.Add(this.UsePhotometricLight);
            this.groupBoxCreateLight.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBoxCreateLight.Location = new System.Drawing.Point(544, 103);
            this.groupBoxCreateLight.Margin = new System.Windows.Forms.Padding(6);
            this.groupBoxCreateLight.Name = "groupBoxCreateLight";
            this.groupBoxCreateLight.Padding = new System.Windows.Forms.Padding(6);
            this.groupBoxCreateLight.Size = new System.Drawing.Size(189, 75);
            this.groupBoxCreateLight.TabIndex = 9;
            this.groupBoxCreateLight.TabStop = false;
            this.groupBoxCreateLight.Text = "Create Light:";
            // 
            // IESbyRenderer
            // 
            this.IESbyRenderer.AutoSize = true;
            this.IESbyRenderer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.IESbyRenderer.Location = new System.Drawing.Point(6, 21);
            this.IESbyRenderer.Margin = new System.Windows.Forms.Padding(8);
            this.IESbyRenderer.Name = "IESbyRenderer";
            this.IESbyRenderer.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.IESbyRenderer.Size = new System.Drawing.Size(177, 24);
            this.IESbyRenderer.TabIndex = 0;
            this.IESbyRenderer.TabStop = true;
            this.IESbyRenderer.Text = "Auto (by renderer)";
            // 
            // UsePhotometricLight
            // 
            this.UsePhotometricLight.AutoSize = true;
            this.UsePhotometricLight.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.UsePhotometricLight.Location = new System.Drawing.Point(6, 45);
            this.UsePhotometricLight.Margin = new System.Windows.Forms.Padding(8);
            this.UsePhotometricLight.Name = "UsePhotometricLight";
            this.UsePhotometricLight.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.UsePhotometricLight.Size = new System.Drawing.Size(177, 24);
            this.UsePhotometricLight.TabIndex = 1;
            this.UsePhotometricLight.TabStop = true;
            this.UsePhotometricLight.Text = "Standart Photometric Light";
            // 
            // IesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ScrollPanel);
            this.Name = "IesPanel";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.Size = new System.Drawing.Size(752, 190);
            this.ScrollPanel.ResumeLayout(false);
            this.groupBoxRenderSettings.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarZoom)).EndInit();
            this.panelDistance.ResumeLayout(false);
            this.panelDistance.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarDistance)).EndInit();
            this.panelRendAdvancedSettings.ResumeLayout(false);
            this.panelRendAdvancedSettings.PerformLayout();
            this.groupBoxColorTemperature.ResumeLayout(false);
            this.panelColor.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKelvin)).EndInit();
            this.panelColorTop.ResumeLayout(false);
            this.tableColorTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColor)).EndInit();
            this.groupBoxCreateLight.ResumeLayout(false);
            this.groupBoxCreateLight.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private Prinotix.Forms.RadioButton UsePhotometricLight;
        private Prinotix.Forms.RadioButton IESbyRenderer;
        private System.Windows.Forms.Panel panel1;
        private Prinotix.Forms.TrackBar trackBarBrightness;
        private Prinotix.Forms.Button buttonResetBrightness;
        private Prinotix.Forms.Label label1;
        private Prinotix.Forms.GroupBox groupBoxRenderSettings;
        private System.Windows.Forms.Panel panel2;
        private Prinotix.Forms.TrackBar trackBarZoom;
        private Prinotix.Forms.Button buttonResetZoom;
        private Prinotix.Forms.Label label2;
        private System.Windows.Forms.Panel panelDistance;
        private Prinotix.Forms.TrackBar trackBarDistance;
        private Prinotix.Forms.Button buttonResetDistance;
        private Prinotix.Forms.Label label3;
        private System.Windows.Forms.Panel panelRendAdvancedSettings;
        private Prinotix.Forms.CheckBox checkBoxExplosive;
        private Prinotix.Forms.RadioButton rbtnDiagramm;
        private Prinotix.Forms.RadioButton rbtnRender;
        private Prinotix.Forms.GroupBox groupBoxColorTemperature;
        private System.Windows.Forms.Panel panelColor;
        private System.Windows.Forms.Panel tableLayoutPanel2;
        private Prinotix.Forms.Label labelKelvin;
        private Prinotix.Forms.FlatNumericUpDown numericUpDownKelvin;
        private System.Windows.Forms.Panel panelColorGradient;
        private Prinotix.Forms.TrackBar trackBarColor;
        private Prinotix.Forms.Button buttonApplyColorTemperature;
        private PanelColorBox panelColorBox;
        private System.Windows.Forms.TableLayoutPanel tableColorTop;
        private System.Windows.Forms.Panel panelColorTop;
        public Prinotix.Forms.TableLayoutPanelEx ScrollPanel;
        private Prinotix.Forms.GroupBox groupBoxCreateLight;
    }
}
