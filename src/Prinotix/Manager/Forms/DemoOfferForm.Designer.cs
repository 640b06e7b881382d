namespace Prinotix.Manager.Forms {
    partial class DemoOfferForm {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.Label labelBody;
        private System.Windows.Forms.LinkLabel linkFootnote;
        private System.Windows.Forms.FlowLayoutPanel panelButtons;
        private Prinotix.Forms.Button buttonGetFullVersion;
        private Prinotix.Forms.Button buttonNotNow;

        private void InitializeComponent() {
            tableLayout = new System.Windows.Forms.TableLayoutPanel();
            labelBody = new System.Windows.Forms.Label();
            linkFootnote = new System.Windows.Forms.LinkLabel();
            panelButtons = new System.Windows.Forms.FlowLayoutPanel();
            buttonNotNow = new Prinotix.Forms.Button();
            buttonGetFullVersion = new Prinotix.Forms.Button();
            tableLayout.SuspendLayout();
            panelButtons.SuspendLayout();
            SuspendLayout();

            // HeaderPanel
            HeaderPanel.Location = new System.Drawing.Point(0, 4);
            HeaderPanel.Size = new System.Drawing.Size(444, 0);

            // tableLayout
            tableLayout.AutoSize = true;
            tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayout.ColumnCount = 1;
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayout.Controls.Add(labelBody, 0, 0);
            tableLayout.Controls.Add(linkFootnote, 0, 1);
            tableLayout.Controls.Add(panelButtons, 0, 2);
            tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayout.Location = new System.Drawing.Point(0, 4);
            tableLayout.Name = "tableLayout";
            tableLayout.Padding = new System.Windows.Forms.Padding(12, 14, 12, 12);
            tableLayout.RowCount = 3;
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.Size = new System.Drawing.Size(444, 136);
            tableLayout.TabIndex = 0;

            // labelBody
            labelBody.AutoSize = true;
            labelBody.Location = new System.Drawing.Point(12, 14);
            labelBody.Margin = new System.Windows.Forms.Padding(0, 0, 0, 14);
            labelBody.MaximumSize = new System.Drawing.Size(420, 0);
            labelBody.Name = "labelBody";
            labelBody.Size = new System.Drawing.Size(34, 13);
            labelBody.TabIndex = 0;
            labelBody.Text = "Body";

            // linkFootnote
            linkFootnote.AutoSize = true;
            linkFootnote.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            linkFootnote.Location = new System.Drawing.Point(12, 41);
            linkFootnote.Margin = new System.Windows.Forms.Padding(0, 0, 0, 14);
            linkFootnote.MaximumSize = new System.Drawing.Size(420, 0);
            linkFootnote.Name = "linkFootnote";
            linkFootnote.Size = new System.Drawing.Size(55, 13);
            linkFootnote.TabIndex = 1;
            linkFootnote.TabStop = true;
            linkFootnote.Text = "Footnote";
            linkFootnote.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkFootnote_LinkClicked);

            // panelButtons
            panelButtons.AutoSize = true;
            panelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            panelButtons.Controls.Add(buttonNotNow);
            panelButtons.Controls.Add(buttonGetFullVersion);
            panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            panelButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            panelButtons.Location = new System.Drawing.Point(12, 68);
            panelButtons.Margin = new System.Windows.Forms.Padding(0);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new System.Drawing.Size(420, 26);
            panelButtons.TabIndex = 2;
            panelButtons.WrapContents = false;

            // buttonNotNow
            buttonNotNow.AutoSize = true;
            buttonNotNow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonNotNow.Margin = new System.Windows.Forms.Padding(6, 0, 0, 0);
            buttonNotNow.MinimumSize = new System.Drawing.Size(90, 26);
            buttonNotNow.Name = "buttonNotNow";
            buttonNotNow.Padding = new System.Windows.Forms.Padding(8, 2, 8, 2);
            buttonNotNow.Size = new System.Drawing.Size(90, 26);
            buttonNotNow.TabIndex = 1;
            buttonNotNow.Text = "Not now";
            buttonNotNow.Click += new System.EventHandler(buttonNotNow_Click);

            // buttonGetFullVersion
            buttonGetFullVersion.AutoSize = true;
            buttonGetFullVersion.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonGetFullVersion.Margin = new System.Windows.Forms.Padding(6, 0, 0, 0);
            buttonGetFullVersion.MinimumSize = new System.Drawing.Size(90, 26);
            buttonGetFullVersion.Name = "buttonGetFullVersion";
            buttonGetFullVersion.Padding = new System.Windows.Forms.Padding(8, 2, 8, 2);
            buttonGetFullVersion.Size = new System.Drawing.Size(120, 26);
            buttonGetFullVersion.TabIndex = 0;
            buttonGetFullVersion.Text = "Get the full version";
            buttonGetFullVersion.Click += new System.EventHandler(buttonGetFullVersion_Click);

            // DemoOfferForm
            AcceptButton = buttonGetFullVersion;
            CancelButton = buttonNotNow;
            ClientSize = new System.Drawing.Size(444, 140);
            Controls.Add(tableLayout);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(350, 136);
            Name = "DemoOfferForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "This asset is locked in the demo";

            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(tableLayout, 0);

            tableLayout.ResumeLayout(false);
            tableLayout.PerformLayout();
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
