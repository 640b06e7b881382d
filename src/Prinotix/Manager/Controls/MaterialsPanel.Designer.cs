using System;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Controls
{
    public partial class MaterialsPanel
    {
        private Prinotix.Forms.GroupBox mat_default_settings_group;
        private Prinotix.Forms.RadioButton chkUseExistingMat;
        private Prinotix.Forms.RadioButton chkRenameNewMat;
        private Prinotix.Forms.RadioButton chkShowDialog;
        private Prinotix.Forms.RadioButton chkKeepNameNewMat;
        private Prinotix.Forms.RadioButton chkReplaceExistingMat;
        private Prinotix.Forms.GroupBox mat_apply_group;
        private Prinotix.Forms.CheckBox chkApplyModifiers;
        private Prinotix.Forms.Label labelModifierInfo;
        private Prinotix.Forms.CheckBox chkSaveBitmaps;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private Prinotix.Forms.GroupBox groupBoxTextureMap;
        private Prinotix.Manager.Controls.DotnetMaxSpinnerExtended numericUpDownHeight;
        private Prinotix.Manager.Controls.DotnetMaxSpinnerExtended numericUpDownWidth;
        private Prinotix.Forms.CheckBox chkProportion;
        private Prinotix.Forms.CheckBox chkRealWorld;
        private Prinotix.Forms.Label label2;
        private Prinotix.Forms.Label label1;
        private Prinotix.Forms.CheckBox checkBoxOverrideMappingSize;
        public TableLayoutPanelEx ScrollPanel;
        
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
            this.components = new System.ComponentModel.Container();
            this.mat_apply_group = new Prinotix.Forms.GroupBox();
            this.chkApplyModifiers = new Prinotix.Forms.CheckBox();
            this.labelModifierInfo = new Prinotix.Forms.Label();
            this.chkSaveBitmaps = new Prinotix.Forms.CheckBox();
            this.mat_default_settings_group = new Prinotix.Forms.GroupBox();
            this.chkUseExistingMat = new Prinotix.Forms.RadioButton();
            this.chkReplaceExistingMat = new Prinotix.Forms.RadioButton();
            this.chkKeepNameNewMat = new Prinotix.Forms.RadioButton();
            this.chkRenameNewMat = new Prinotix.Forms.RadioButton();
            this.chkShowDialog = new Prinotix.Forms.RadioButton();
            this.groupBoxTextureMap = new Prinotix.Forms.GroupBox();
            this.checkBoxOverrideMappingSize = new Prinotix.Forms.CheckBox();
            this.numericUpDownHeight = new Prinotix.Manager.Controls.DotnetMaxSpinnerExtended();
            this.numericUpDownWidth = new Prinotix.Manager.Controls.DotnetMaxSpinnerExtended();
            this.chkProportion = new Prinotix.Forms.CheckBox();
            this.chkRealWorld = new Prinotix.Forms.CheckBox();
            this.label2 = new Prinotix.Forms.Label();
            this.label1 = new Prinotix.Forms.Label();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.ScrollPanel = new Prinotix.Forms.TableLayoutPanelEx();
            this.mat_apply_group.SuspendLayout();
            this.mat_default_settings_group.SuspendLayout();
            this.groupBoxTextureMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWidth)).BeginInit();
            this.ScrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mat_apply_group
            // 
            this.mat_apply_group.Controls.Add(this.chkApplyModifiers);
            this.mat_apply_group.Controls.Add(this.labelModifierInfo);
            this.mat_apply_group.Controls.Add(this.chkSaveBitmaps);
            this.mat_apply_group.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mat_apply_group.Location = new System.Drawing.Point(508, 36);
            this.mat_apply_group.Margin = new System.Windows.Forms.Padding(6);
            this.mat_apply_group.Name = "mat_apply_group";
            this.mat_apply_group.Size = new System.Drawing.Size(247, 78);
            this.mat_apply_group.TabIndex = 1;
            this.mat_apply_group.TabStop = false;
            this.mat_apply_group.Text = "Material Options:";
            // 
            // chkApplyModifiers
            // 
            this.chkApplyModifiers.AutoSize = true;
            this.chkApplyModifiers.Location = new System.Drawing.Point(10, 24);
            this.chkApplyModifiers.Name = "chkApplyModifiers";
            this.chkApplyModifiers.Size = new System.Drawing.Size(132, 18);
            this.chkApplyModifiers.TabIndex = 0;
            this.chkApplyModifiers.Text = "Restore with Modifiers";
            this.toolTip1.SetToolTip(this.chkApplyModifiers, "Displace, UVW Xform, UVW Map modifiers are supported\nAll identical Modifiers will" +
        " be overwritten.\nModels with material and modifiers must be selected");
            // 
            // labelModifierInfo
            // 
            this.labelModifierInfo.AutoSize = true;
            this.labelModifierInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelModifierInfo.Location = new System.Drawing.Point(179, 27);
            this.labelModifierInfo.Name = "labelModifierInfo";
            this.labelModifierInfo.Size = new System.Drawing.Size(13, 13);
            this.labelModifierInfo.TabIndex = 1;
            this.labelModifierInfo.Text = "?";
            this.toolTip1.SetToolTip(this.labelModifierInfo, "Displace, UVW Xform, UVW Map modifiers are supported\nAll identical Modifiers will" +
        " be overwritten.\nModels with material and modifiers must be selected");
            // 
            // chkSaveBitmaps
            // 
            this.chkSaveBitmaps.AutoSize = true;
            this.chkSaveBitmaps.Location = new System.Drawing.Point(10, 51);
            this.chkSaveBitmaps.Name = "chkSaveBitmaps";
            this.chkSaveBitmaps.Size = new System.Drawing.Size(192, 18);
            this.chkSaveBitmaps.TabIndex = 0;
            this.chkSaveBitmaps.Text = "Save\\Copy Materials with Bitmaps";
            // 
            // mat_default_settings_group
            // 
            this.mat_default_settings_group.Controls.Add(this.chkUseExistingMat);
            this.mat_default_settings_group.Controls.Add(this.chkReplaceExistingMat);
            this.mat_default_settings_group.Controls.Add(this.chkKeepNameNewMat);
            this.mat_default_settings_group.Controls.Add(this.chkRenameNewMat);
            this.mat_default_settings_group.Controls.Add(this.chkShowDialog);
            this.mat_default_settings_group.Controls.Add(this.groupBoxTextureMap);
            this.mat_default_settings_group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mat_default_settings_group.Location = new System.Drawing.Point(6, 6);
            this.mat_default_settings_group.Margin = new System.Windows.Forms.Padding(6);
            this.mat_default_settings_group.Name = "mat_default_settings_group";
            this.mat_default_settings_group.Padding = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.mat_default_settings_group.Size = new System.Drawing.Size(490, 108);
            this.mat_default_settings_group.TabIndex = 0;
            this.mat_default_settings_group.TabStop = false;
            this.mat_default_settings_group.Text = "Material Merge Options:";
            // 
            // chkUseExistingMat
            // 
            this.chkUseExistingMat.Location = new System.Drawing.Point(6, 16);
            this.chkUseExistingMat.Name = "chkUseExistingMat";
            this.chkUseExistingMat.Size = new System.Drawing.Size(161, 18);
            this.chkUseExistingMat.TabIndex = 0;
            this.chkUseExistingMat.Text = "Use Scene Material";
            // 
            // chkReplaceExistingMat
            // 
            this.chkReplaceExistingMat.Location = new System.Drawing.Point(6, 34);
            this.chkReplaceExistingMat.Name = "chkReplaceExistingMat";
            this.chkReplaceExistingMat.Size = new System.Drawing.Size(175, 18);
            this.chkReplaceExistingMat.TabIndex = 2;
            this.chkReplaceExistingMat.Text = "Use Merged Material";
            // 
            // chkKeepNameNewMat
            // 
            this.chkKeepNameNewMat.Location = new System.Drawing.Point(6, 52);
            this.chkKeepNameNewMat.Name = "chkKeepNameNewMat";
            this.chkKeepNameNewMat.Size = new System.Drawing.Size(161, 18);
            this.chkKeepNameNewMat.TabIndex = 1;
            this.chkKeepNameNewMat.Text = "Keep Name";
            // 
            // chkRenameNewMat
            // 
            this.chkRenameNewMat.Location = new System.Drawing.Point(6, 70);
            this.chkRenameNewMat.Name = "chkRenameNewMat";
            this.chkRenameNewMat.Size = new System.Drawing.Size(178, 18);
            this.chkRenameNewMat.TabIndex = 0;
            this.chkRenameNewMat.Text = "Auto-Rename Merged Material";
            // 
            // chkShowDialog
            // 
            this.chkShowDialog.Location = new System.Drawing.Point(6, 88);
            this.chkShowDialog.Name = "chkShowDialog";
            this.chkShowDialog.Size = new System.Drawing.Size(178, 18);
            this.chkShowDialog.TabIndex = 3;
            this.chkShowDialog.Text = "Show Dialog";
            // 
            // groupBoxTextureMap
            // 
            this.groupBoxTextureMap.Controls.Add(this.checkBoxOverrideMappingSize);
            this.groupBoxTextureMap.Controls.Add(this.numericUpDownHeight);
            this.groupBoxTextureMap.Controls.Add(this.numericUpDownWidth);
            this.groupBoxTextureMap.Controls.Add(this.chkProportion);
            this.groupBoxTextureMap.Controls.Add(this.chkRealWorld);
            this.groupBoxTextureMap.Controls.Add(this.label2);
            this.groupBoxTextureMap.Controls.Add(this.label1);
            this.groupBoxTextureMap.Location = new System.Drawing.Point(215, 12);
            this.groupBoxTextureMap.Name = "groupBoxTextureMap";
            this.groupBoxTextureMap.Size = new System.Drawing.Size(261, 74);
            this.groupBoxTextureMap.TabIndex = 3;
            this.groupBoxTextureMap.TabStop = false;
            this.groupBoxTextureMap.Text = "TextureMap";
            // 
            // checkBoxOverrideMappingSize
            // 
            this.checkBoxOverrideMappingSize.AutoSize = true;
            this.checkBoxOverrideMappingSize.Location = new System.Drawing.Point(0, -2);
            this.checkBoxOverrideMappingSize.Name = "checkBoxOverrideMappingSize";
            this.checkBoxOverrideMappingSize.Size = new System.Drawing.Size(138, 18);
            this.checkBoxOverrideMappingSize.TabIndex = 4;
            this.checkBoxOverrideMappingSize.Text = "Override Mapping Size:";
            this.checkBoxOverrideMappingSize.CheckedChanged += new System.EventHandler(this.checkBoxOverrideMappingSize_CheckedChanged);
            // 
            // numericUpDownHeight
            // 
            this.numericUpDownHeight.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.numericUpDownHeight.DecimalPlaces = 3;
            this.numericUpDownHeight.ForeColor = System.Drawing.SystemColors.ControlText;
            this.numericUpDownHeight.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownHeight.Location = new System.Drawing.Point(186, 49);
            this.numericUpDownHeight.Name = "numericUpDownHeight";
            this.numericUpDownHeight.Size = new System.Drawing.Size(68, 20);
            this.numericUpDownHeight.TabIndex = 0;
            // 
            // numericUpDownWidth
            // 
            this.numericUpDownWidth.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.numericUpDownWidth.DecimalPlaces = 3;
            this.numericUpDownWidth.ForeColor = System.Drawing.SystemColors.ControlText;
            this.numericUpDownWidth.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownWidth.Location = new System.Drawing.Point(186, 22);
            this.numericUpDownWidth.Name = "numericUpDownWidth";
            this.numericUpDownWidth.Size = new System.Drawing.Size(68, 20);
            this.numericUpDownWidth.TabIndex = 1;
            // 
            // chkProportion
            // 
            this.chkProportion.AutoSize = true;
            this.chkProportion.Location = new System.Drawing.Point(6, 51);
            this.chkProportion.Name = "chkProportion";
            this.chkProportion.Size = new System.Drawing.Size(130, 18);
            this.chkProportion.TabIndex = 3;
            this.chkProportion.Text = "Constrain Proportions";
            // 
            // chkRealWorld
            // 
            this.chkRealWorld.AutoSize = true;
            this.chkRealWorld.Location = new System.Drawing.Point(6, 24);
            this.chkRealWorld.Name = "chkRealWorld";
            this.chkRealWorld.Size = new System.Drawing.Size(100, 18);
            this.chkRealWorld.TabIndex = 2;
            this.chkRealWorld.Text = "Use Real-World";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(144, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Height:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(144, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Width:";
            // 
            // toolTip1
            // 
            this.toolTip1.MaxWidth = 0;
            this.toolTip1.ShowShadows = false;
            // 
            // ScrollPanel
            // 
            this.ScrollPanel.AutoSize = true;
            this.ScrollPanel.ColumnCount = 2;
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 66F));
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34F));
            this.ScrollPanel.Controls.Add(this.mat_apply_group, 1, 0);
            this.ScrollPanel.Controls.Add(this.mat_default_settings_group, 0, 0);
            this.ScrollPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.ScrollPanel.Location = new System.Drawing.Point(0, 0);
            this.ScrollPanel.Name = "ScrollPanel";
            this.ScrollPanel.RowCount = 1;
            this.ScrollPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ScrollPanel.Size = new System.Drawing.Size(761, 120);
            this.ScrollPanel.TabIndex = 0;
            // 
            // MaterialsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.ScrollPanel);
            this.Name = "MaterialsPanel";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.Size = new System.Drawing.Size(769, 126);
            this.mat_apply_group.ResumeLayout(false);
            this.mat_apply_group.PerformLayout();
            this.mat_default_settings_group.ResumeLayout(false);
            this.groupBoxTextureMap.ResumeLayout(false);
            this.groupBoxTextureMap.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWidth)).EndInit();
            this.ScrollPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
