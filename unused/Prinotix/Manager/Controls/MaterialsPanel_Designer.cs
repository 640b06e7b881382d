/*
 * Creates and lays out the panel's controls: a group of four radio buttons for the merge option, a
 * group of two check boxes, and a tool tip bound to the modifiers check box.
 */
namespace Prinotix.Manager.Controls
{
    partial class MaterialsPanel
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
            // components holds the tool tip. The child controls are disposed through the base
            // class.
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
            this.components = new System.ComponentModel.Container();
            this.mat_default_settings_group = new Prinotix.Forms.GroupBox();
            this.chkRenameNewMat = new Prinotix.Forms.RadioButton();
            this.chkKeepNameNewMat = new Prinotix.Forms.RadioButton();
            this.chkReplaceExistingMat = new Prinotix.Forms.RadioButton();
            this.chkUseExistingMat = new Prinotix.Forms.RadioButton();
            this.mat_apply_group = new Prinotix.Forms.GroupBox();
            this.chkApplyModifiers = new Prinotix.Forms.CheckBox();
            this.chkSaveBitmaps = new Prinotix.Forms.CheckBox();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.mat_default_settings_group.SuspendLayout();
            this.mat_apply_group.SuspendLayout();
            this.SuspendLayout();
            // 
            // mat_default_settings_group
            // 
            this.mat_default_settings_group.Controls.Add(this.chkUseExistingMat);
            this.mat_default_settings_group.Controls.Add(this.chkReplaceExistingMat);
            this.mat_default_settings_group.Controls.Add(this.chkKeepNameNewMat);
            this.mat_default_settings_group.Controls.Add(this.chkRenameNewMat);
            this.mat_default_settings_group.Location = new System.Drawing.Point(3, 4);
            this.mat_default_settings_group.Name = "mat_default_settings_group";
            this.mat_default_settings_group.Size = new System.Drawing.Size(186, 83);
            this.mat_default_settings_group.TabIndex = 0;
            this.mat_default_settings_group.TabStop = false;
            this.mat_default_settings_group.Text = "材质合并选项:";
            // 
            // chkRenameNewMat
            // 
            this.chkRenameNewMat.Location = new System.Drawing.Point(6, 64);
            this.chkRenameNewMat.Name = "chkRenameNewMat";
            this.chkRenameNewMat.Size = new System.Drawing.Size(178, 18);
            this.chkRenameNewMat.TabIndex = 0;
            this.chkRenameNewMat.Text = "自动重命名合并材质";
            this.chkRenameNewMat.UseVisualStyleBackColor = false;
            // 
            // chkKeepNameNewMat
            // 
            this.chkKeepNameNewMat.Location = new System.Drawing.Point(6, 48);
            this.chkKeepNameNewMat.Name = "chkKeepNameNewMat";
            this.chkKeepNameNewMat.Size = new System.Drawing.Size(161, 18);
            this.chkKeepNameNewMat.TabIndex = 1;
            this.chkKeepNameNewMat.Text = "保留名称";
            this.chkKeepNameNewMat.UseVisualStyleBackColor = false;
            // 
            // chkReplaceExistingMat
            // 
            this.chkReplaceExistingMat.Location = new System.Drawing.Point(6, 32);
            this.chkReplaceExistingMat.Name = "chkReplaceExistingMat";
            this.chkReplaceExistingMat.Size = new System.Drawing.Size(175, 18);
            this.chkReplaceExistingMat.TabIndex = 2;
            this.chkReplaceExistingMat.Text = "使用合并材质";
            this.chkReplaceExistingMat.UseVisualStyleBackColor = false;
            // 
            // chkUseExistingMat
            // 
            this.chkUseExistingMat.Location = new System.Drawing.Point(6, 16);
            this.chkUseExistingMat.Name = "chkUseExistingMat";
            this.chkUseExistingMat.Size = new System.Drawing.Size(161, 18);
            this.chkUseExistingMat.TabIndex = 0;
            this.chkUseExistingMat.Text = "使用场景材质";
            this.chkUseExistingMat.UseVisualStyleBackColor = false;
            // 
            // mat_apply_group
            // 
            this.mat_apply_group.AutoSize = true;
            this.mat_apply_group.Controls.Add(this.chkApplyModifiers);
            this.mat_apply_group.Controls.Add(this.chkSaveBitmaps);
            this.mat_apply_group.Location = new System.Drawing.Point(194, 33);
            this.mat_apply_group.MaximumSize = new System.Drawing.Size(0, 54);
            this.mat_apply_group.Name = "mat_apply_group";
            this.mat_apply_group.Size = new System.Drawing.Size(322, 54);
            this.mat_apply_group.TabIndex = 1;
            this.mat_apply_group.TabStop = false;
            this.mat_apply_group.Text = "材质选项:";
            // 
            // chkApplyModifiers
            // 
            this.chkApplyModifiers.AutoSize = true;
            this.chkApplyModifiers.Location = new System.Drawing.Point(6, 33);
            this.chkApplyModifiers.Name = "chkApplyModifiers";
            this.chkApplyModifiers.Size = new System.Drawing.Size(310, 17);
            this.chkApplyModifiers.TabIndex = 1;
            this.chkApplyModifiers.Text = "使用已保存的修改器 (置换, UVW变换, UVW贴图)";
            this.toolTip1.SetToolTip(this.chkApplyModifiers, "所有相同的修改器都将被覆盖.");
            this.chkApplyModifiers.UseVisualStyleBackColor = false;
            // 
            // chkSaveBitmaps
            // 
            this.chkSaveBitmaps.AutoSize = true;
            this.chkSaveBitmaps.Location = new System.Drawing.Point(6, 16);
            this.chkSaveBitmaps.Name = "chkSaveBitmaps";
            this.chkSaveBitmaps.Size = new System.Drawing.Size(187, 17);
            this.chkSaveBitmaps.TabIndex = 0;
            this.chkSaveBitmaps.Text = "使用位图保存\\复制材质";
            this.chkSaveBitmaps.UseVisualStyleBackColor = false;
            // 
            // MaterialsPanel
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Controls.Add(this.mat_apply_group);
            this.Controls.Add(this.mat_default_settings_group);
            this.Name = "MaterialsPanel";
            this.Size = new System.Drawing.Size(591, 94);
            this.AutoSize = true;
            this.mat_default_settings_group.ResumeLayout(false);
            this.mat_apply_group.ResumeLayout(false);
            this.mat_apply_group.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// The order of the Add calls in InitializeComponent sets this group's child order, which
        /// MaterialsPanel reads and writes as the MaterialMerge index. Reordering those calls
        /// changes what stored values mean.
        /// </summary>
        private Prinotix.Forms.GroupBox mat_default_settings_group;
        private Prinotix.Forms.RadioButton chkUseExistingMat;
        private Prinotix.Forms.RadioButton chkRenameNewMat;
        private Prinotix.Forms.RadioButton chkKeepNameNewMat;
        private Prinotix.Forms.RadioButton chkReplaceExistingMat;
        private Prinotix.Forms.GroupBox mat_apply_group;
        private Prinotix.Forms.CheckBox chkApplyModifiers;
        private Prinotix.Forms.CheckBox chkSaveBitmaps;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        #endregion
    }
}
