namespace Prinotix.Manager.Forms
{
    partial class CustomMessageForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelMessage = new System.Windows.Forms.LinkLabel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.CheckBox = new Prinotix.Forms.CheckBox();
            this.labelHelp = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolTipAdvanced1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(334, 0);
            // 
            // labelMessage
            // 
            this.labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelMessage.Location = new System.Drawing.Point(0, 4);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Padding = new System.Windows.Forms.Padding(6, 10, 6, 10);
            this.labelMessage.Size = new System.Drawing.Size(334, 35);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.TabStop = false;
            this.labelMessage.UseCompatibleTextRendering = false;
            this.labelMessage.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelButtons
            // 
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(0, 77);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.panelButtons.Size = new System.Drawing.Size(334, 26);
            this.panelButtons.TabIndex = 2;
            // 
            // CheckBox
            // 
            this.CheckBox.AutoSize = true;
            this.CheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.CheckBox.Location = new System.Drawing.Point(6, 6);
            this.CheckBox.Name = "CheckBox";
            this.CheckBox.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.CheckBox.Size = new System.Drawing.Size(81, 26);
            this.CheckBox.TabIndex = 3;
            this.CheckBox.Text = "Apply To All";
            this.CheckBox.UseVisualStyleBackColor = true;
            this.CheckBox.Visible = false;
            // 
            // labelHelp
            // 
            this.labelHelp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelHelp.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelHelp.Location = new System.Drawing.Point(308, 6);
            this.labelHelp.Name = "labelHelp";
            this.labelHelp.Size = new System.Drawing.Size(20, 26);
            this.labelHelp.TabIndex = 4;
            this.labelHelp.Text = "?";
            this.labelHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelHelp.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.CheckBox);
            this.panel1.Controls.Add(this.labelHelp);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 39);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(6);
            this.panel1.Size = new System.Drawing.Size(334, 38);
            this.panel1.TabIndex = 5;
            // 
            // toolTipAdvanced1
            // 
            this.toolTipAdvanced1.AutoPopDelay = 10000;
            this.toolTipAdvanced1.InitialDelay = 100;
            this.toolTipAdvanced1.MaxWidth = 0;
            this.toolTipAdvanced1.ReshowDelay = 100;
            this.toolTipAdvanced1.ShowAlways = true;
            this.toolTipAdvanced1.ShowShadows = false;
            // 
            // CustomMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(334, 103);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panelButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(350, 136);
            this.Name = "CustomMessageForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.panelButtons, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.labelMessage, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.LinkLabel labelMessage;
        private System.Windows.Forms.Panel panelButtons;
        private Prinotix.Forms.CheckBox CheckBox;
        private System.Windows.Forms.Label labelHelp;
        private System.Windows.Forms.Panel panel1;
        private Prinotix.Forms.ToolTipAdvanced toolTipAdvanced1;
    }
}
