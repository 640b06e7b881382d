namespace Prinotix.Manager.Forms;

partial class CropReferenceImageForm
{
    /// <summary>Required designer variable.</summary>
    private System.ComponentModel.IContainer components = null;

    private global::System.Windows.Forms.Label subtitleLabel;
    private global::System.Windows.Forms.Panel bottomPanel;
    private global::Prinotix.Forms.Button btnUseFull;
    private global::Prinotix.Forms.Button btnOk;
    private global::Prinotix.Forms.Button btnCancel;
    private global::System.Windows.Forms.Panel cropPanelHost;

    /// <summary>Clean up any resources being used.</summary>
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

    /// <summary>Required method for Designer support - do not modify the contents of this method.</summary>
    private void InitializeComponent()
    {
        subtitleLabel = new global::System.Windows.Forms.Label();
        bottomPanel = new global::System.Windows.Forms.Panel();
        btnUseFull = new global::Prinotix.Forms.Button();
        btnOk = new global::Prinotix.Forms.Button();
        btnCancel = new global::Prinotix.Forms.Button();
        cropPanelHost = new global::System.Windows.Forms.Panel();
        bottomPanel.SuspendLayout();
        SuspendLayout();

        subtitleLabel.AutoEllipsis = true;
        subtitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
        subtitleLabel.ForeColor = global::System.Drawing.SystemColors.GrayText;
        subtitleLabel.Location = new global::System.Drawing.Point(0, 4);
        subtitleLabel.Name = "subtitleLabel";
        subtitleLabel.Padding = new global::System.Windows.Forms.Padding(8, 0, 8, 0);
        subtitleLabel.Size = new global::System.Drawing.Size(820, 22);
        subtitleLabel.TabIndex = 0;
        subtitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;

        bottomPanel.Controls.Add(btnUseFull);
        bottomPanel.Controls.Add(btnOk);
        bottomPanel.Controls.Add(btnCancel);
        bottomPanel.Dock = global::System.Windows.Forms.DockStyle.Bottom;
        bottomPanel.Location = new global::System.Drawing.Point(0, 600);
        bottomPanel.Name = "bottomPanel";
        bottomPanel.Padding = new global::System.Windows.Forms.Padding(8);
        bottomPanel.Size = new global::System.Drawing.Size(820, 40);
        bottomPanel.TabIndex = 2;

        btnUseFull.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left;
        btnUseFull.Location = new global::System.Drawing.Point(8, 7);
        btnUseFull.Name = "btnUseFull";
        btnUseFull.Size = new global::System.Drawing.Size(110, 26);
        btnUseFull.TabIndex = 0;
        btnUseFull.Text = "Use Full Image";
        btnUseFull.Click += new global::System.EventHandler(btnUseFull_Click);

        btnOk.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right;
        btnOk.Location = new global::System.Drawing.Point(646, 7);
        btnOk.Name = "btnOk";
        btnOk.Size = new global::System.Drawing.Size(80, 26);
        btnOk.TabIndex = 1;
        btnOk.Text = "Ok";
        btnOk.Click += new global::System.EventHandler(btnOk_Click);

        btnCancel.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right;
        btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new global::System.Drawing.Point(732, 7);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new global::System.Drawing.Size(80, 26);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Cancel";

        cropPanelHost.Dock = global::System.Windows.Forms.DockStyle.Fill;
        cropPanelHost.Location = new global::System.Drawing.Point(0, 26);
        cropPanelHost.Name = "cropPanelHost";
        cropPanelHost.Size = new global::System.Drawing.Size(820, 574);
        cropPanelHost.TabIndex = 1;

        AcceptButton = btnOk;
        AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new global::System.Drawing.Size(820, 640);
        Controls.Add(cropPanelHost);
        Controls.Add(subtitleLabel);
        Controls.Add(bottomPanel);
        FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
        KeyPreview = true;
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new global::System.Drawing.Size(480, 400);
        Name = "CropReferenceImageForm";
        ShowInTaskbar = false;
        StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Crop Reference Image";
        Load += new global::System.EventHandler(CropReferenceImageForm_Load);

        Controls.SetChildIndex(HeaderPanel, 0);
        Controls.SetChildIndex(bottomPanel, 0);
        Controls.SetChildIndex(subtitleLabel, 0);
        Controls.SetChildIndex(cropPanelHost, 0);
        bottomPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion
}
