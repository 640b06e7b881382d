namespace Prinotix.Manager.Controls
{
  partial class TexturesPanel
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.groupBox1 = new Prinotix.Forms.GroupBox();
      this.numericUpDownHeight = new Prinotix.Manager.Controls.DotnetMaxSpinnerExtended();
      this.numericUpDownWidth = new Prinotix.Manager.Controls.DotnetMaxSpinnerExtended();
      this.chkBtnEditLastMaterial = new Prinotix.Forms.CheckBox();
      this.chkProportion = new Prinotix.Forms.CheckBox();
      this.chkRealWorld = new Prinotix.Forms.CheckBox();
      this.SetDefaultMaterialComboBox = new Prinotix.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.mat_default_settings_group = new Prinotix.Forms.GroupBox();
      this.chkUseExistingMat = new Prinotix.Forms.RadioButton();
      this.chkReplaceExistingMat = new Prinotix.Forms.RadioButton();
      this.chkKeepNameNewMat = new Prinotix.Forms.RadioButton();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeight)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWidth)).BeginInit();
      this.mat_default_settings_group.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.numericUpDownHeight);
      this.groupBox1.Controls.Add(this.numericUpDownWidth);
      this.groupBox1.Controls.Add(this.chkBtnEditLastMaterial);
      this.groupBox1.Controls.Add(this.chkProportion);
      this.groupBox1.Controls.Add(this.chkRealWorld);
      this.groupBox1.Controls.Add(this.SetDefaultMaterialComboBox);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Location = new System.Drawing.Point(2, 3);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(308, 82);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "纹理贴图选项:";
      // 
      // numericUpDownHeight
      // 
      this.numericUpDownHeight.DecimalPlaces = 3;
      this.numericUpDownHeight.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});

      this.numericUpDownHeight.Location = new System.Drawing.Point(210, 36);
      this.numericUpDownHeight.Name = "numericUpDownHeight";
      this.numericUpDownHeight.Size = new System.Drawing.Size(92, 20);
      // 
      // numericUpDownWidth
      // 
      this.numericUpDownWidth.DecimalPlaces = 3;
      this.numericUpDownWidth.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
      this.numericUpDownWidth.Location = new System.Drawing.Point(210, 16);
      this.numericUpDownWidth.Name = "numericUpDownWidth";
      this.numericUpDownWidth.Size = new System.Drawing.Size(92, 20);
      this.numericUpDownWidth.UseWorldUnits = false;
      // 
      // chkBtnEditLastMaterial
      // 
      this.chkBtnEditLastMaterial.Appearance = System.Windows.Forms.Appearance.Button;
      this.chkBtnEditLastMaterial.Enabled = false;
      this.chkBtnEditLastMaterial.Location = new System.Drawing.Point(170, 59);
      this.chkBtnEditLastMaterial.Name = "chkBtnEditLastMaterial";
      this.chkBtnEditLastMaterial.Size = new System.Drawing.Size(132, 20);
      this.chkBtnEditLastMaterial.TabIndex = 7;
      this.chkBtnEditLastMaterial.Text = "编辑纹理";
      this.chkBtnEditLastMaterial.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.chkBtnEditLastMaterial.UseCompatibleTextRendering = true;
      this.chkBtnEditLastMaterial.UseVisualStyleBackColor = false;
      this.chkBtnEditLastMaterial.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      this.chkBtnEditLastMaterial.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      // 
      // chkProportion
      // 
      this.chkProportion.AutoSize = true;
      this.chkProportion.Location = new System.Drawing.Point(6, 38);
      this.chkProportion.Name = "chkProportion";
      this.chkProportion.Size = new System.Drawing.Size(126, 17);
      this.chkProportion.TabIndex = 3;
      this.chkProportion.Text = "约束比例";
      this.chkProportion.UseVisualStyleBackColor = false;
      // 
      // chkRealWorld
      // 
      this.chkRealWorld.AutoSize = true;
      this.chkRealWorld.Location = new System.Drawing.Point(6, 18);
      this.chkRealWorld.Name = "chkRealWorld";
      this.chkRealWorld.Size = new System.Drawing.Size(101, 17);
      this.chkRealWorld.TabIndex = 2;
      this.chkRealWorld.Text = "使用真实世界";
      this.chkRealWorld.UseVisualStyleBackColor = false;
      // 
      // SetDefaultMaterialComboBox
      // 
      this.SetDefaultMaterialComboBox.AutoSize = true;
      this.SetDefaultMaterialComboBox.Location = new System.Drawing.Point(6, 59);
      this.SetDefaultMaterialComboBox.Name = "SetDefaultMaterialComboBox";
      this.SetDefaultMaterialComboBox.Size = new System.Drawing.Size(160, 20);
      this.SetDefaultMaterialComboBox.TabIndex = 8;
      this.SetDefaultMaterialComboBox.AutoToolTip = true;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(170, 39);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(41, 13);
      this.label2.TabIndex = 1;
      this.label2.Text = "高:";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(170, 18);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(38, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "宽:";
      // 
      // mat_default_settings_group
      // 
      this.mat_default_settings_group.Controls.Add(this.chkUseExistingMat);
      this.mat_default_settings_group.Controls.Add(this.chkReplaceExistingMat);
      this.mat_default_settings_group.Controls.Add(this.chkKeepNameNewMat);
      this.mat_default_settings_group.Location = new System.Drawing.Point(316, 3);
      this.mat_default_settings_group.Name = "mat_default_settings_group";
      this.mat_default_settings_group.Size = new System.Drawing.Size(186, 82);
      this.mat_default_settings_group.TabIndex = 1;
      this.mat_default_settings_group.TabStop = false;
      this.mat_default_settings_group.Text = "新材质:";
      // 
      // chkUseExistingMat
      // 
      this.chkUseExistingMat.Location = new System.Drawing.Point(6, 16);
      this.chkUseExistingMat.Name = "chkUseExistingMat";
      this.chkUseExistingMat.Size = new System.Drawing.Size(161, 18);
      this.chkUseExistingMat.TabIndex = 0;
      this.chkUseExistingMat.Text = "使用场景材质\\贴图";
      this.chkUseExistingMat.UseVisualStyleBackColor = false;
      // 
      // chkReplaceExistingMat
      // 
      this.chkReplaceExistingMat.Location = new System.Drawing.Point(6, 36);
      this.chkReplaceExistingMat.Name = "chkReplaceExistingMat";
      this.chkReplaceExistingMat.Size = new System.Drawing.Size(175, 18);
      this.chkReplaceExistingMat.TabIndex = 2;
      this.chkReplaceExistingMat.Text = "使用合并材质\\贴图";
      this.chkReplaceExistingMat.UseVisualStyleBackColor = false;
      // 
      // chkKeepNameNewMat
      // 
      this.chkKeepNameNewMat.Location = new System.Drawing.Point(6, 56);
      this.chkKeepNameNewMat.Name = "chkKeepNameNewMat";
      this.chkKeepNameNewMat.Size = new System.Drawing.Size(175, 18);
      this.chkKeepNameNewMat.TabIndex = 0;
      this.chkKeepNameNewMat.Text = "创建新材质\\贴图";
      this.chkKeepNameNewMat.UseVisualStyleBackColor = false;
      // 
      // TexturesPanel
      // 
      this.Controls.Add(this.mat_default_settings_group);
      this.Controls.Add(this.groupBox1);
      this.Name = "TexturesPanel";
      this.Size = new System.Drawing.Size(722, 90);
      this.AutoSize = true;
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeight)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWidth)).EndInit();
      this.mat_default_settings_group.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    private Prinotix.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    private DotnetMaxSpinnerExtended numericUpDownHeight;
    private DotnetMaxSpinnerExtended numericUpDownWidth;
    private Prinotix.Forms.CheckBox chkBtnEditLastMaterial;
    private Prinotix.Forms.CheckBox chkProportion;
    private Prinotix.Forms.CheckBox chkRealWorld;
    private Prinotix.Forms.ComboBox SetDefaultMaterialComboBox;
    private decimal maxTextureValue;
    private decimal minTextureValue;
    private Prinotix.Forms.GroupBox mat_default_settings_group;
    private Prinotix.Forms.RadioButton chkUseExistingMat;
    private Prinotix.Forms.RadioButton chkReplaceExistingMat;
    private Prinotix.Forms.RadioButton chkKeepNameNewMat;
  }
}
