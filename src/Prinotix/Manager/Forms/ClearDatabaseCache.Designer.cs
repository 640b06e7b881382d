namespace Prinotix.Manager.Forms
{
    partial class ClearDatabaseCache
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            flatNumericUpDownDays = new Prinotix.Forms.FlatNumericUpDown();
            label1 = new Prinotix.Forms.Label();
            buttonClearNow = new Prinotix.Forms.Button();
            label2 = new Prinotix.Forms.Label();
            buttonCancel = new Prinotix.Forms.Button();
            buttonRemoveMissing = new Prinotix.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)flatNumericUpDownDays).BeginInit();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Location = new System.Drawing.Point(0, 4);
            HeaderPanel.Size = new System.Drawing.Size(319, 0);
            // 
            // flatNumericUpDownDays
            // 
            flatNumericUpDownDays.Location = new System.Drawing.Point(169, 32);
            flatNumericUpDownDays.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            flatNumericUpDownDays.Name = "flatNumericUpDownDays";
            flatNumericUpDownDays.Size = new System.Drawing.Size(61, 20);
            flatNumericUpDownDays.TabIndex = 1;
            flatNumericUpDownDays.Value = new decimal(new int[] { 30, 0, 0, 0 });
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(241, 34);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(29, 13);
            label1.TabIndex = 3;
            label1.Text = "days";
            // 
            // buttonClearNow
            // 
            buttonClearNow.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonClearNow.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonClearNow.Location = new System.Drawing.Point(135, 73);
            buttonClearNow.Name = "buttonClearNow";
            buttonClearNow.Size = new System.Drawing.Size(80, 23);
            buttonClearNow.TabIndex = 4;
            buttonClearNow.Text = "Clear";
            buttonClearNow.UseVisualStyleBackColor = true;
            buttonClearNow.Click += buttonClearNow_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(29, 34);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(122, 26);
            label2.TabIndex = 5;
            label2.Text = "Clear cache older than:\r\n( 0 = clear entire cache )";
            label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonCancel.Location = new System.Drawing.Point(221, 73);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(80, 23);
            buttonCancel.TabIndex = 6;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // buttonRemoveMissing
            // 
            buttonRemoveMissing.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonRemoveMissing.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            buttonRemoveMissing.Location = new System.Drawing.Point(17, 73);
            buttonRemoveMissing.Name = "buttonRemoveMissing";
            buttonRemoveMissing.Size = new System.Drawing.Size(112, 23);
            buttonRemoveMissing.TabIndex = 7;
            buttonRemoveMissing.Text = "Remove Missing";
            buttonRemoveMissing.UseVisualStyleBackColor = true;
            buttonRemoveMissing.Click += buttonRemoveMissing_Click;
            // 
            // ClearDatabaseCache
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(319, 108);
            Controls.Add(buttonRemoveMissing);
            Controls.Add(buttonCancel);
            Controls.Add(label2);
            Controls.Add(buttonClearNow);
            Controls.Add(label1);
            Controls.Add(flatNumericUpDownDays);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ClearDatabaseCache";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Database Cache";
            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(flatNumericUpDownDays, 0);
            Controls.SetChildIndex(label1, 0);
            Controls.SetChildIndex(buttonClearNow, 0);
            Controls.SetChildIndex(label2, 0);
            Controls.SetChildIndex(buttonCancel, 0);
            Controls.SetChildIndex(buttonRemoveMissing, 0);
            ((System.ComponentModel.ISupportInitialize)flatNumericUpDownDays).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Prinotix.Forms.FlatNumericUpDown flatNumericUpDownDays;
        private Prinotix.Forms.Label label1;
        private Prinotix.Forms.Button buttonClearNow;
        private Prinotix.Forms.Label label2;
        private Prinotix.Forms.Button buttonCancel;
        private Prinotix.Forms.Button buttonRemoveMissing;
    }
}
