#pragma warning disable IDE1006

namespace Prinotix.Manager.AssetForms
{
    sealed partial class IesRenderForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージリソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)

        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            panelControls = new System.Windows.Forms.Panel();
            panel3 = new System.Windows.Forms.Panel();
            groupBoxRenderSettings = new Prinotix.Forms.GroupBox();
            panelRotateY = new System.Windows.Forms.Panel();
            trackBarRotateY = new Prinotix.Forms.TrackBar();
            label10 = new Prinotix.Forms.Label();
            panelRotateX = new System.Windows.Forms.Panel();
            trackBarRotateX = new Prinotix.Forms.TrackBar();
            label9 = new Prinotix.Forms.Label();
            panelExposure = new System.Windows.Forms.Panel();
            checkExposive = new Prinotix.Forms.CheckBox();
            panelDistance = new System.Windows.Forms.Panel();
            trackBarDistance = new Prinotix.Forms.TrackBar();
            label6 = new Prinotix.Forms.Label();
            panelZoom = new System.Windows.Forms.Panel();
            trackBarZoom = new Prinotix.Forms.TrackBar();
            label7 = new Prinotix.Forms.Label();
            panelBrightness = new System.Windows.Forms.Panel();
            trackBarBrightness = new Prinotix.Forms.TrackBar();
            label8 = new Prinotix.Forms.Label();
            panelColor = new System.Windows.Forms.Panel();
            panelColorGradient = new System.Windows.Forms.Panel();
            trackBarColor = new Prinotix.Forms.TrackBar();
            panelColorLeft = new System.Windows.Forms.Panel();
            panelColorBox = new System.Windows.Forms.Panel();
            numericUpDownKelvin = new Prinotix.Forms.FlatNumericUpDownStandard();
            labelKelvin = new Prinotix.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            rbtnDiagramm = new Prinotix.Forms.RadioButton();
            rbtnRender = new Prinotix.Forms.RadioButton();
            openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            pictureBox1 = new Prinotix.Forms.IesVewPictureBox();
            panelControls.SuspendLayout();
            panel3.SuspendLayout();
            groupBoxRenderSettings.SuspendLayout();
            panelRotateY.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarRotateY).BeginInit();
            panelRotateX.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarRotateX).BeginInit();
            panelExposure.SuspendLayout();
            panelDistance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarDistance).BeginInit();
            panelZoom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarZoom).BeginInit();
            panelBrightness.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarBrightness).BeginInit();
            panelColor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarColor).BeginInit();
            panelColorLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDownKelvin).BeginInit();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // panelControls
            // 
            panelControls.Controls.Add(panel3);
            panelControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelControls.Location = new System.Drawing.Point(0, 316);
            panelControls.Name = "panelControls";
            panelControls.Padding = new System.Windows.Forms.Padding(3);
            panelControls.Size = new System.Drawing.Size(420, 339);
            panelControls.TabIndex = 2;
            // 
            // panel3
            // 
            panel3.Controls.Add(groupBoxRenderSettings);
            panel3.Controls.Add(panel2);
            panel3.Dock = System.Windows.Forms.DockStyle.Left;
            panel3.ForeColor = System.Drawing.SystemColors.ControlText;
            panel3.Location = new System.Drawing.Point(3, 3);
            panel3.MinimumSize = new System.Drawing.Size(357, 334);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(398, 334);
            panel3.TabIndex = 0;
            // 
            // groupBoxRenderSettings
            // 
            groupBoxRenderSettings.Controls.Add(panelRotateY);
            groupBoxRenderSettings.Controls.Add(panelRotateX);
            groupBoxRenderSettings.Controls.Add(panelExposure);
            groupBoxRenderSettings.Controls.Add(panelDistance);
            groupBoxRenderSettings.Controls.Add(panelZoom);
            groupBoxRenderSettings.Controls.Add(panelBrightness);
            groupBoxRenderSettings.Controls.Add(panelColor);
            groupBoxRenderSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            groupBoxRenderSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            groupBoxRenderSettings.Location = new System.Drawing.Point(0, 14);
            groupBoxRenderSettings.Name = "groupBoxRenderSettings";
            groupBoxRenderSettings.Padding = new System.Windows.Forms.Padding(5);
            groupBoxRenderSettings.Size = new System.Drawing.Size(398, 290);
            groupBoxRenderSettings.TabIndex = 6;
            groupBoxRenderSettings.TabStop = false;
            groupBoxRenderSettings.Text = "Render Settings:";
            // 
            // panelRotateY
            // 
            panelRotateY.Controls.Add(trackBarRotateY);
            panelRotateY.Controls.Add(label10);
            panelRotateY.Dock = System.Windows.Forms.DockStyle.Top;
            panelRotateY.Location = new System.Drawing.Point(5, 244);
            panelRotateY.Name = "panelRotateY";
            panelRotateY.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            panelRotateY.Size = new System.Drawing.Size(388, 36);
            panelRotateY.TabIndex = 10;
            // 
            // trackBarRotateY
            // 
            trackBarRotateY.AutoSize = false;
            trackBarRotateY.Dock = System.Windows.Forms.DockStyle.Bottom;
            trackBarRotateY.LargeChange = 10;
            trackBarRotateY.Location = new System.Drawing.Point(84, 12);
            trackBarRotateY.Maximum = 180;
            trackBarRotateY.MaximumSize = new System.Drawing.Size(0, 20);
            trackBarRotateY.Minimum = -180;
            trackBarRotateY.Name = "trackBarRotateY";
            trackBarRotateY.Size = new System.Drawing.Size(304, 20);
            trackBarRotateY.TabIndex = 4;
            trackBarRotateY.TickFrequency = 45;
            trackBarRotateY.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            // 
            // label10
            // 
            label10.Dock = System.Windows.Forms.DockStyle.Left;
            label10.Location = new System.Drawing.Point(0, 0);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(84, 32);
            label10.TabIndex = 5;
            label10.Text = "Rotate Y";
            label10.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelRotateX
            // 
            panelRotateX.Controls.Add(trackBarRotateX);
            panelRotateX.Controls.Add(label9);
            panelRotateX.Dock = System.Windows.Forms.DockStyle.Top;
            panelRotateX.Location = new System.Drawing.Point(5, 208);
            panelRotateX.Name = "panelRotateX";
            panelRotateX.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            panelRotateX.Size = new System.Drawing.Size(388, 36);
            panelRotateX.TabIndex = 9;
            // 
            // trackBarRotateX
            // 
            trackBarRotateX.AutoSize = false;
            trackBarRotateX.Dock = System.Windows.Forms.DockStyle.Bottom;
            trackBarRotateX.LargeChange = 10;
            trackBarRotateX.Location = new System.Drawing.Point(84, 12);
            trackBarRotateX.Maximum = 180;
            trackBarRotateX.MaximumSize = new System.Drawing.Size(0, 20);
            trackBarRotateX.Minimum = -180;
            trackBarRotateX.Name = "trackBarRotateX";
            trackBarRotateX.Size = new System.Drawing.Size(304, 20);
            trackBarRotateX.TabIndex = 4;
            trackBarRotateX.TickFrequency = 45;
            trackBarRotateX.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            // 
            // label9
            // 
            label9.Dock = System.Windows.Forms.DockStyle.Left;
            label9.Location = new System.Drawing.Point(0, 0);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(84, 32);
            label9.TabIndex = 5;
            label9.Text = "Rotate X";
            label9.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelExposure
            // 
            panelExposure.AutoSize = true;
            panelExposure.Controls.Add(checkExposive);
            panelExposure.Dock = System.Windows.Forms.DockStyle.Top;
            panelExposure.ForeColor = System.Drawing.SystemColors.ControlText;
            panelExposure.Location = new System.Drawing.Point(5, 178);
            panelExposure.MinimumSize = new System.Drawing.Size(0, 30);
            panelExposure.Name = "panelExposure";
            panelExposure.Size = new System.Drawing.Size(388, 30);
            panelExposure.TabIndex = 8;
            // 
            // checkExposive
            // 
            checkExposive.AutoSize = true;
            checkExposive.Checked = true;
            checkExposive.CheckState = System.Windows.Forms.CheckState.Checked;
            checkExposive.Dock = System.Windows.Forms.DockStyle.Right;
            checkExposive.Location = new System.Drawing.Point(319, 0);
            checkExposive.Name = "checkExposive";
            checkExposive.Size = new System.Drawing.Size(69, 30);
            checkExposive.TabIndex = 7;
            checkExposive.Text = "Explosive";
            checkExposive.UseVisualStyleBackColor = true;
            // 
            // panelDistance
            // 
            panelDistance.Controls.Add(trackBarDistance);
            panelDistance.Controls.Add(label6);
            panelDistance.Dock = System.Windows.Forms.DockStyle.Top;
            panelDistance.Location = new System.Drawing.Point(5, 142);
            panelDistance.Name = "panelDistance";
            panelDistance.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            panelDistance.Size = new System.Drawing.Size(388, 36);
            panelDistance.TabIndex = 6;
            // 
            // trackBarDistance
            // 
            trackBarDistance.AutoSize = false;
            trackBarDistance.Dock = System.Windows.Forms.DockStyle.Bottom;
            trackBarDistance.LargeChange = 100;
            trackBarDistance.Location = new System.Drawing.Point(84, 12);
            trackBarDistance.Maximum = 500;
            trackBarDistance.MaximumSize = new System.Drawing.Size(0, 20);
            trackBarDistance.Minimum = 1;
            trackBarDistance.Name = "trackBarDistance";
            trackBarDistance.Size = new System.Drawing.Size(304, 20);
            trackBarDistance.SmallChange = 10;
            trackBarDistance.TabIndex = 4;
            trackBarDistance.TickFrequency = 50;
            trackBarDistance.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            trackBarDistance.Value = 100;
            // 
            // label6
            // 
            label6.Dock = System.Windows.Forms.DockStyle.Left;
            label6.Location = new System.Drawing.Point(0, 0);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(84, 32);
            label6.TabIndex = 5;
            label6.Text = "Distance";
            label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelZoom
            // 
            panelZoom.Controls.Add(trackBarZoom);
            panelZoom.Controls.Add(label7);
            panelZoom.Dock = System.Windows.Forms.DockStyle.Top;
            panelZoom.Location = new System.Drawing.Point(5, 106);
            panelZoom.Name = "panelZoom";
            panelZoom.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            panelZoom.Size = new System.Drawing.Size(388, 36);
            panelZoom.TabIndex = 5;
            // 
            // trackBarZoom
            // 
            trackBarZoom.AutoSize = false;
            trackBarZoom.Dock = System.Windows.Forms.DockStyle.Bottom;
            trackBarZoom.LargeChange = 100;
            trackBarZoom.Location = new System.Drawing.Point(84, 12);
            trackBarZoom.Maximum = 1000;
            trackBarZoom.MaximumSize = new System.Drawing.Size(0, 20);
            trackBarZoom.Minimum = 1;
            trackBarZoom.Name = "trackBarZoom";
            trackBarZoom.Size = new System.Drawing.Size(304, 20);
            trackBarZoom.SmallChange = 10;
            trackBarZoom.TabIndex = 4;
            trackBarZoom.TickFrequency = 50;
            trackBarZoom.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            trackBarZoom.Value = 500;
            // 
            // label7
            // 
            label7.Dock = System.Windows.Forms.DockStyle.Left;
            label7.Location = new System.Drawing.Point(0, 0);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(84, 32);
            label7.TabIndex = 5;
            label7.Text = "Zoom";
            label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelBrightness
            // 
            panelBrightness.Controls.Add(trackBarBrightness);
            panelBrightness.Controls.Add(label8);
            panelBrightness.Dock = System.Windows.Forms.DockStyle.Top;
            panelBrightness.Location = new System.Drawing.Point(5, 70);
            panelBrightness.Name = "panelBrightness";
            panelBrightness.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            panelBrightness.Size = new System.Drawing.Size(388, 36);
            panelBrightness.TabIndex = 4;
            // 
            // trackBarBrightness
            // 
            trackBarBrightness.AutoSize = false;
            trackBarBrightness.Dock = System.Windows.Forms.DockStyle.Bottom;
            trackBarBrightness.LargeChange = 100;
            trackBarBrightness.Location = new System.Drawing.Point(84, 12);
            trackBarBrightness.Maximum = 500;
            trackBarBrightness.MaximumSize = new System.Drawing.Size(0, 20);
            trackBarBrightness.Minimum = 1;
            trackBarBrightness.Name = "trackBarBrightness";
            trackBarBrightness.Size = new System.Drawing.Size(304, 20);
            trackBarBrightness.SmallChange = 10;
            trackBarBrightness.TabIndex = 4;
            trackBarBrightness.TickFrequency = 50;
            trackBarBrightness.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            trackBarBrightness.Value = 100;
            // 
            // label8
            // 
            label8.Dock = System.Windows.Forms.DockStyle.Left;
            label8.Location = new System.Drawing.Point(0, 0);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(84, 32);
            label8.TabIndex = 5;
            label8.Text = "Brightness";
            label8.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelColor
            // 
            panelColor.Controls.Add(panelColorGradient);
            panelColor.Controls.Add(trackBarColor);
            panelColor.Controls.Add(panelColorLeft);
            panelColor.Dock = System.Windows.Forms.DockStyle.Top;
            panelColor.Location = new System.Drawing.Point(5, 18);
            panelColor.Name = "panelColor";
            panelColor.Size = new System.Drawing.Size(388, 52);
            panelColor.TabIndex = 12;
            // 
            // panelColorGradient
            // 
            panelColorGradient.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelColorGradient.Location = new System.Drawing.Point(118, 30);
            panelColorGradient.Name = "panelColorGradient";
            panelColorGradient.Size = new System.Drawing.Size(270, 22);
            panelColorGradient.TabIndex = 6;
            // 
            // trackBarColor
            // 
            trackBarColor.Dock = System.Windows.Forms.DockStyle.Top;
            trackBarColor.LargeChange = 1000;
            trackBarColor.Location = new System.Drawing.Point(118, 0);
            trackBarColor.Maximum = 15000;
            trackBarColor.MaximumSize = new System.Drawing.Size(0, 20);
            trackBarColor.Minimum = 1000;
            trackBarColor.Name = "trackBarColor";
            trackBarColor.Size = new System.Drawing.Size(270, 20);
            trackBarColor.SmallChange = 100;
            trackBarColor.TabIndex = 4;
            trackBarColor.TickFrequency = 1000;
            trackBarColor.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            trackBarColor.Value = 6300;
            // 
            // panelColorLeft
            // 
            panelColorLeft.Controls.Add(panelColorBox);
            panelColorLeft.Controls.Add(numericUpDownKelvin);
            panelColorLeft.Controls.Add(labelKelvin);
            panelColorLeft.Dock = System.Windows.Forms.DockStyle.Left;
            panelColorLeft.Location = new System.Drawing.Point(0, 0);
            panelColorLeft.Name = "panelColorLeft";
            panelColorLeft.Size = new System.Drawing.Size(118, 52);
            panelColorLeft.TabIndex = 9;
            // 
            // panelColorBox
            // 
            panelColorBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            panelColorBox.BackColor = System.Drawing.Color.White;
            panelColorBox.Location = new System.Drawing.Point(57, 30);
            panelColorBox.Name = "panelColorBox";
            panelColorBox.Size = new System.Drawing.Size(61, 22);
            panelColorBox.TabIndex = 7;
            // 
            // numericUpDownKelvin
            // 
            numericUpDownKelvin.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            numericUpDownKelvin.Increment = new decimal(new int[] { 500, 0, 0, 0 });
            numericUpDownKelvin.Location = new System.Drawing.Point(57, 1);
            numericUpDownKelvin.Maximum = new decimal(new int[] { 30000, 0, 0, 0 });
            numericUpDownKelvin.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
            numericUpDownKelvin.Name = "numericUpDownKelvin";
            numericUpDownKelvin.Size = new System.Drawing.Size(59, 20);
            numericUpDownKelvin.TabIndex = 10;
            numericUpDownKelvin.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // labelKelvin
            // 
            labelKelvin.Location = new System.Drawing.Point(0, 1);
            labelKelvin.Name = "labelKelvin";
            labelKelvin.Size = new System.Drawing.Size(45, 20);
            labelKelvin.TabIndex = 8;
            labelKelvin.Text = "Kelvin:";
            labelKelvin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            panel2.AutoSize = true;
            panel2.Controls.Add(rbtnDiagramm);
            panel2.Controls.Add(rbtnRender);
            panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel2.ForeColor = System.Drawing.SystemColors.ControlText;
            panel2.Location = new System.Drawing.Point(0, 304);
            panel2.MinimumSize = new System.Drawing.Size(0, 30);
            panel2.Name = "panel2";
            panel2.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            panel2.Size = new System.Drawing.Size(398, 30);
            panel2.TabIndex = 11;
            // 
            // rbtnDiagramm
            // 
            rbtnDiagramm.AutoSize = true;
            rbtnDiagramm.Dock = System.Windows.Forms.DockStyle.Left;
            rbtnDiagramm.Location = new System.Drawing.Point(62, 0);
            rbtnDiagramm.Name = "rbtnDiagramm";
            rbtnDiagramm.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            rbtnDiagramm.Size = new System.Drawing.Size(83, 30);
            rbtnDiagramm.TabIndex = 9;
            rbtnDiagramm.Text = "Diagramm";
            rbtnDiagramm.UseVisualStyleBackColor = true;
            rbtnDiagramm.CheckedChanged += rbtnRender_CheckedChanged;
            // 
            // rbtnRender
            // 
            rbtnRender.AutoSize = true;
            rbtnRender.Checked = true;
            rbtnRender.Dock = System.Windows.Forms.DockStyle.Left;
            rbtnRender.Location = new System.Drawing.Point(4, 0);
            rbtnRender.Name = "rbtnRender";
            rbtnRender.Size = new System.Drawing.Size(58, 30);
            rbtnRender.TabIndex = 8;
            rbtnRender.TabStop = true;
            rbtnRender.Text = "Render";
            rbtnRender.UseVisualStyleBackColor = true;
            rbtnRender.CheckedChanged += rbtnRender_CheckedChanged;
            // 
            // openFileDialog1
            // 
            openFileDialog1.DefaultExt = "ies";
            openFileDialog1.FileName = "openFileDialog1";
            openFileDialog1.RestoreDirectory = true;
            // 
            // pictureBox1
            // 
            pictureBox1.BackColor = System.Drawing.Color.FromArgb(10, 10, 10);
            pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            pictureBox1.Location = new System.Drawing.Point(23, 3);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(374, 310);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // IesRenderForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(pictureBox1);
            Controls.Add(panelControls);
            Name = "IesRenderForm";
            Size = new System.Drawing.Size(420, 655);
            panelControls.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            groupBoxRenderSettings.ResumeLayout(false);
            groupBoxRenderSettings.PerformLayout();
            panelRotateY.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBarRotateY).EndInit();
            panelRotateX.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBarRotateX).EndInit();
            panelExposure.ResumeLayout(false);
            panelExposure.PerformLayout();
            panelDistance.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBarDistance).EndInit();
            panelZoom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBarZoom).EndInit();
            panelBrightness.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBarBrightness).EndInit();
            panelColor.ResumeLayout(false);
            panelColor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBarColor).EndInit();
            panelColorLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)numericUpDownKelvin).EndInit();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private Prinotix.Forms.IesVewPictureBox pictureBox1;
        private System.Windows.Forms.Panel panelControls;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private Prinotix.Forms.GroupBox groupBoxRenderSettings;
        private System.Windows.Forms.Panel panelRotateY;
        private Prinotix.Forms.TrackBar trackBarRotateY;
        private Prinotix.Forms.Label label10;
        private System.Windows.Forms.Panel panelRotateX;
        private Prinotix.Forms.TrackBar trackBarRotateX;
        private Prinotix.Forms.Label label9;
        private System.Windows.Forms.Panel panelExposure;
        private Prinotix.Forms.CheckBox checkExposive;
        private System.Windows.Forms.Panel panelDistance;
        private Prinotix.Forms.TrackBar trackBarDistance;
        private Prinotix.Forms.Label label6;
        private System.Windows.Forms.Panel panelZoom;
        private Prinotix.Forms.TrackBar trackBarZoom;
        private Prinotix.Forms.Label label7;
        private System.Windows.Forms.Panel panelBrightness;
        private Prinotix.Forms.TrackBar trackBarBrightness;
        private Prinotix.Forms.Label label8;
        private System.Windows.Forms.Panel panel2;
        private Prinotix.Forms.RadioButton rbtnDiagramm;
        private Prinotix.Forms.RadioButton rbtnRender;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panelColor;
        private Prinotix.Forms.TrackBar trackBarColor;
        private System.Windows.Forms.Panel panelColorGradient;
        private System.Windows.Forms.Panel panelColorBox;
        private System.Windows.Forms.Panel panelColorLeft;
        private Prinotix.Forms.Label labelKelvin;
        private Prinotix.Forms.FlatNumericUpDownStandard numericUpDownKelvin;
    }
}
